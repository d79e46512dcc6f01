namespace ChartDirector
{
    using System;
    using System.Collections.Generic;
    using ChartDirector.Internal;

    public class AreaLayer : Layer
    {
        private const double NoValue = 1.7e+308;
        private const int NoCoor = -2147483647;
        private const int TransparentColor = unchecked((int) 0xff000000);
        private const int SameAsMainColor = unchecked((int) 0xffff0007);

        private HotSpotShape[][] areaData;
        private int minLabelSize = -1;
        private int gapColor = SameAsMainColor;

        //
        // Constructor
        //
        public AreaLayer() {}

        //
        // Set the minimum spacing between two labels.
        //
        public virtual void setMinLabelSize(int s)
        {
            minLabelSize = s;
        }

        //
        // Set the area gap color
        //
        public virtual void setGapColor(int fillColor)
        {
            gapColor = fillColor;
        }

        //
        // Paint the layer
        //
        internal override void paint()
        {
            if (PointCount <= 0)
                return;

            areaData = new HotSpotShape[DataSets.Count][];
            for (int i = 0; i < DataSets.Count; ++i)
            {
                DataSet dataSet = getDataSet(i);
                HotSpotShape[] shapes = new HotSpotShape[dataSet.Values == null ? 0 : dataSet.Values.Length];
                areaData[i] = shapes;
                for (int j = 0; j < shapes.Length; ++j)
                    shapes[j] = new HotSpotShape();
            }

            if (DataCombineMethod == Chart.Percentage || DataCombineMethod == Chart.Stack && DataSets.Count > 1)
            {
                stackedAreaLayer();
                return;
            }
            nonStackedAreaLayer();
        }

        //
        // Get the internal image map.
        //
        internal override int[] getImageMap(int dataSet, int dataItem)
        {
            int[] result;
            if (dataSet < 0)
            {
                HotSpotShape d = new HotSpotShape();
                int n = areaData == null ? 0 : areaData.Length;
                for (int i = 0; i < n; ++i)
                {
                    HotSpotShape[] shapes = areaData[i];
                    if (shapes != null && dataItem < shapes.Length)
                        d.Merge(shapes[dataItem]);
                }
                result = d.ToPolygon();
            }
            else
            {
                int n = areaData == null ? 0 : areaData.Length;
                if (dataSet >= n)
                    return null;
                
                HotSpotShape[] shapes = areaData[dataSet];
                if (shapes == null || dataItem >= shapes.Length)
                    return null;
                
                result = shapes[dataItem].ToPolygon();
            }

            return SwapXY ? ChartDirector.Internal.ImageMapUtil.b(result) : result;
        }

        //
        // Draw the edges around the areas
        //
        private void drawEdge(Layer.LayerPainter painter, List<AreaVertex> dataPoints, int edgeColor, int edgeWidth)
        {
            painter.Flush();
            for (int i = 1; dataPoints != null && i < dataPoints.Count; ++i)
            {
                AreaVertex p = dataPoints[i - 1];
                if (p.IsBreak && gapColor == TransparentColor)
                    continue;

                AreaVertex q = dataPoints[i];
                painter.DrawLineWidth(p.X, p.Y, q.X, q.Y, edgeColor, edgeWidth);
            }
        }

        //
        // Draw the text labels
        //
        private void drawLabels(List<AreaVertex> dataPoints0, List<AreaVertex> dataPoints1, int dataSetIndex, double[] stackableValues, int baseY, bool isStacked, int deltaX, int deltaY)
        {
            for (int i = 0; dataPoints0 != null && i < dataPoints0.Count; ++i)
            {
                AreaVertex p = dataPoints0[i];
                double value = (stackableValues != null && stackableValues.Length > p.Index) ? stackableValues[p.Index] : NoValue;

                if (value == NoValue) continue;
                TextBoxImpl textStyle = getDataLabelStyle(dataSetIndex, i);
                if (textStyle == null) continue;

                // We can skip the label if it is too near to the previous label
                int distance0 = -1;
                int distance1 = -1;
                if (isStacked)
                {
                    if ((dataPoints1 != null) && (dataPoints1.Count > i))
                        distance0 = Math.Abs((p.Y - dataPoints1[i].Y));
                    else
                        distance0 = Math.Abs((p.Y - baseY));

                    if (distance0 < minLabelSize) continue;
                    
                    if (minLabelSize >= 0)
                        distance0 = -1;
                }

                int x = p.X;
                int y = p.Y;
                int alignment;

                if (SwapXY)
                    alignment = p.Y >= baseY ^ isStacked ? Chart.Left : Chart.Right;
                else
                    alignment = p.Y <= baseY ^ isStacked ? Chart.BottomCenter : Chart.TopCenter;

                // Center alignment places the label in the middle of the stacked band
                if (isStacked && (textStyle.Alignment == Chart.Center))
                {
                    alignment = Chart.Center;
                    if (dataPoints1 != null && dataPoints1.Count > i)
                        y = (p.Y + dataPoints1[i].Y) / 2;
                    else
                        y = (p.Y + baseY) / 2;
                }
                
                if (p.X <= PlotX)
                {
                    if (SwapXY)
                    {
                        switch (alignment)
                        {
                            case Chart.Left :
                                alignment = Chart.TopLeft;
                                break;
                            case Chart.Center :
                                alignment = Chart.TopCenter;
                                break;
                            case Chart.Right :
                                alignment = Chart.TopRight;
                                break;
                        }                        
                    }
                    else
                    {
                        switch (alignment)
                        {
                            case Chart.Center:
                                alignment = Chart.Left;
                                break;
                            case Chart.BottomCenter:
                                alignment = Chart.BottomLeft;
                                break;
                            case Chart.TopCenter:
                                alignment = Chart.TopLeft;
                                break;
                        }                        
                    }
                }

                if (p.X >= (PlotX + PlotWidth))
                {
                    if (SwapXY)
                    {
                        switch (alignment)
                        {
                            case Chart.Left:
                                alignment = Chart.BottomLeft;
                                break;
                            case Chart.Center:
                                alignment = Chart.BottomCenter;
                                break;
                            case Chart.Right:
                                alignment = Chart.BottomRight;
                                break;
                        }
                    }
                    else
                    {
                        switch (alignment)
                        {
                            case Chart.Center:
                                alignment = Chart.Right;
                                break;
                            case Chart.BottomCenter:
                                alignment = Chart.BottomRight;
                                break;
                            case Chart.TopCenter:
                                alignment = Chart.TopRight;
                                break;
                        }                        
                    }
                }

                // Labels outside the area are moved by the 3D depth so that they line up with
                // the front of the area.
                if (!isStacked)
                {
                    if (SwapXY && (p.Y >= baseY))
                    {
                        x -= deltaX;
                        y += deltaY;
                    }
                    else if (!SwapXY && (p.Y <= baseY))
                    {
                        x += deltaX;
                        y -= deltaY;
                    }
                }

                if (SwapXY)
                {
                    int tmp = x; x = y; y = tmp;
                    tmp = distance0; distance0 = distance1; distance1 = tmp;
                }

                // Draw the label
                drawTextLabel(dataSetIndex, p.Index, value, getDataLabelStyle(dataSetIndex, p.Index),
                              x, y, alignment, distance0, distance1);
            }
        }

        //
        // The non-stacked area layer algorithm. Each data set is drawn as a separate area, from
        // back to front, with the 3D depth divided among the data sets.
        //
        private void nonStackedAreaLayer()
        {
            int deltaX = DepthX / DataSets.Count;
            int deltaY = DepthY / DataSets.Count;
            int baseY = (int)GetBaseYCoor();
            Layer.LayerPainter painter = getPainter(deltaX, deltaY);
            AreaPainter areaPainter = new AreaPainter();
            List<AreaVertex> points = new List<AreaVertex>();

            if (SwapXY)
            {
                deltaX = -deltaX;
                deltaY = -deltaY;
            }

            for (int i = DataSets.Count - 1; i >= 0; --i)
            {
                DataSet dataSet = getDataSet(i);
                int offsetX = deltaX * i;
                int offsetY = deltaY * i;
                int layerBaseY = baseY - offsetY;
                bool isGap = false;

                points.Clear();
                points.Capacity = dataSet.Values == null ? 0 : dataSet.Values.Length;

                //
                // Set the color used for the data set.
                //
                Drawing.SetColorTableEntry(dataSet.DataColor, SameAsMainColor);

                areaPainter.Begin(painter, deltaX, -deltaY, layerBaseY);
                HotSpotShape[] areaDataList = areaData[i];
                for (int j = 0; dataSet.Values != null && j < dataSet.Values.Length; ++j)
                {
                    int j1 = OwnerChart.xAxis().IsReversedRange() ? dataSet.Values.Length - 1 - j : j;
                    double yValue = dataSet.Values[j1];
                    double xValue = getXValue(j1);

                    if ((xValue == NoValue) || (yValue == NoValue))
                    {
                        if (points.Count > 0)
                            points[points.Count - 1].IsBreak = true;

                        if (gapColor == TransparentColor)
                        {
                            // No fill in the gap, so the current area must be closed.
                            areaPainter.CloseTo(dataSet.DataColor, dataSet.EdgeColor);
                            areaPainter.Reset();
                        }
                        isGap = true;
                    }
                    else
                    {
                        int y1 = getYCoor(yValue, dataSet.YAxis) - offsetY;
                        int x1 = getXCoor(xValue) + offsetX;

                        //
                        // Draw the filled area
                        //
                        int[] poly = areaPainter.AddSegment(x1, y1, isGap ? gapColor : dataSet.DataColor, dataSet.EdgeColor);

                        //
                        // Record the filled area for hot spot processing.
                        //
                        if (poly != null)
                        {
                            areaDataList[j1].SetUpperEdge(poly);
                            if (points.Count > 0)
                                areaDataList[points[points.Count - 1].Index].SetLowerEdge(poly);
                        }

                        points.Add(new AreaVertex(x1, y1, j1));
                        isGap = false;
                    }
                }

                // Finished the contour.
                areaPainter.CloseTo(isGap ? gapColor : dataSet.DataColor, dataSet.EdgeColor);

                if (points.Count > 0)
                {
                    drawEdge(painter, points, dataSet.EdgeColor, dataSet.LineWidth);
                    drawLabels(points, null, i, dataSet.Values, layerBaseY, false, deltaX, deltaY);
                }
            }
        }

        //
        // Checks if all data sets have no value at the given index.
        //
        private bool isAllMissing(int index)
        {
            for (int i = 0; i < DataSets.Count; ++i)
            {
                DataSet dataSet = getDataSet(i);
                if (dataSet.Values != null && dataSet.Values.Length > index && dataSet.Values[index] != NoValue)
                    return false;
            }
            return true;
        }

        //
        // The stacked area layer algorithm
        //
        private void stackedAreaLayer()
        {
            double[] sumValues = new double[PointCount];
            ChartDirector.Internal.MathUtil.Fill<double>(sumValues, NoValue);

            //
            // For percentage layers, compute the total at each position. If the total is not positive,
            // the negated number of zero values is used instead.
            //
            double[] totals = null;
            if (DataCombineMethod == Chart.Percentage)
            {
                totals = new double[PointCount];
                for (int j = 0; j < PointCount; ++j)
                {
                    totals[j] = SumValues(0, DataSets.Count, j);
                    if (totals[j] <= 0)
                        totals[j] = -CountZeroValues(0, DataSets.Count, j);
                }
            }

            int deltaX = SwapXY ? -DepthX : DepthX;
            int deltaY = SwapXY ? -DepthY : DepthY;
            int baseY = (int)GetBaseYCoor();
            Axis axis = getDataSet(0).YAxis;

            //
            // Compute the x/y coordinates of all data points. A position is skipped if it has no
            // x value or if no data set has a value there. Missing values in a single data set
            // just do not add to the cumulative sum.
            //
            List<AreaVertex>[] dataSetPoints = new List<AreaVertex>[DataSets.Count];
            for (int i = 0; i < DataSets.Count; ++i)
            {
                DataSet dataSet = getDataSet(i);
                List<AreaVertex> points = new List<AreaVertex>(PointCount);
                dataSetPoints[i] = points;

                for (int j = 0; j < PointCount; ++j)
                {
                    int j1 = OwnerChart.xAxis().IsReversedRange() ? (PointCount - 1 - j) : j;
                    double xValue = getXValue(j1);
                    double yValue = (dataSet.Values != null && dataSet.Values.Length > j1) ? dataSet.Values[j1] : NoValue;

                    if ((xValue == NoValue) || ((yValue == NoValue) && isAllMissing(j1)))
                    {
                        if (points.Count > 0)
                        {
                            points[points.Count - 1].IsBreak = true;
                        }
                        continue;
                    }

                    // If percentage is enabled, convert it to positive number first.
                    if ((yValue != NoValue) && (DataCombineMethod == Chart.Percentage))
                        yValue = Math.Abs(yValue);

                    // Accumulate the data values to compute the cumulative sum
                    if (sumValues[j1] == NoValue)
                        sumValues[j1] = yValue;
                    else if (yValue != NoValue)
                        sumValues[j1] += yValue;
                    yValue = sumValues[j1];

                    // If percentage is enabled, normalizes the cumulative sum scale to construct a percentage
                    // representation.
                    if (yValue != NoValue && DataCombineMethod == Chart.Percentage)
                    {
                        if (totals[j1] < 0)
                            yValue = 100 * CountZeroValues(0, i + 1, j1) / -totals[j1];
                        else if (totals[j1] == 0)
                            yValue = 100;
                        else
                            yValue = yValue / totals[j1] * 100;
                    }

                    int x1 = getXCoor(xValue);
                    int y1 = (yValue == NoValue) ? baseY : getYCoor(yValue, axis);
                    points.Add(new AreaVertex(x1, y1, j1));
                }
            }

            //
            // If there is no data at all, just return.
            //
            int numPoints = dataSetPoints[0].Count;
            if (numPoints <= 0)
                return;
            
            Layer.LayerPainter painter = getPainter(DepthX, DepthY);

            //
            // Draw the 3D depth of the areas first.
            //
            if ((DepthX != 0) || (DepthY != 0))
            {
                AreaPainter[] fillers = new AreaPainter[DataSets.Count];
                for (int j = 0; j < DataSets.Count; ++j)
                {
                    fillers[j] = new AreaPainter();
                    fillers[j].Begin(painter, deltaX, -deltaY, (j == 0) ? baseY : NoCoor);
                }

                //
                // Each dataPoint is a point on the curve. Note that the curve in each DataSet may
                // be discontiguous.
                //
                for (int j = 0; j < numPoints; ++j)
                {
                    for (int i = 0; i < DataSets.Count; ++i)
                    {
                        DataSet dataSet = getDataSet(i);

                        //
                        // Set the color used for the data set.
                        // 
                        Drawing.SetColorTableEntry(dataSet.DataColor, SameAsMainColor);

                        // The area on the dataSet[i] layer
                        List<AreaVertex> layer = dataSetPoints[i];
                        AreaVertex point = layer[j];

                        bool beginNewContour = (j != 0) && layer[j - 1].IsBreak;

                        // begin new contour
                        if (beginNewContour && (gapColor == TransparentColor))
                        {
                            // The lower border. No lower border for the lowest area layer.
                            fillers[i].DrawPendingSegment((i == 0) ? baseY : dataSetPoints[i - 1][j - 1].Y,
                                                 dataSet.DataColor, dataSet.EdgeColor);

                            // Finish the previous contour
                            fillers[i].Reset();
                        }

                        fillers[i].Draw(point.X, point.Y, (beginNewContour) ? gapColor : dataSet.DataColor,
                                            dataSet.EdgeColor);
                    }
                }

                // The last layer's lower border
                for (int i = 0; i < DataSets.Count; ++i)
                {
                    DataSet dataSet = getDataSet(i);
                    fillers[i].DrawPendingSegment((i == 0) ? baseY : dataSetPoints[i - 1][dataSetPoints[i - 1].Count - 1].Y,
                                         (dataSetPoints[i][dataSetPoints[i].Count - 1].IsBreak) ? gapColor : dataSet.DataColor, dataSet.EdgeColor);
                }
            }

            //
            // Now draw the front faces of the areas.
            //
            AreaPainter filler = new AreaPainter();
            for (int i = 0; i < DataSets.Count; ++i)
            {
                DataSet dataSet = getDataSet(i);
                //
                // Set the color used for the data set.
                // 
                Drawing.SetColorTableEntry(dataSet.DataColor, SameAsMainColor);

                // The y coord of the bottom border of an area layer is the top border of the previous area layer
                bool beginNewContour = false;
                filler.Begin(painter, deltaX, -deltaY, baseY);
                List<AreaVertex> layer = dataSetPoints[i];
                List<AreaVertex> previousLayer = (i == 0) ? null : dataSetPoints[i - 1];
                HotSpotShape[] areaDataList = areaData[i];
                for (int j = 0; j < layer.Count; ++j)
                {
                    AreaVertex point = layer[j];

                    int prevY = (previousLayer == null) ? baseY : previousLayer[j].Y;

                    if (beginNewContour && (gapColor == TransparentColor))
                    {
                        filler.DrawTopEdge(beginNewContour ? gapColor : dataSet.DataColor, dataSet.EdgeColor);
                        filler.Reset();
                    }

                    //
                    // Draw the filled area
                    //
                    int[] poly = filler.ExtendPolygon(point.X,
                                    point.Y, prevY, beginNewContour ? gapColor : dataSet.DataColor, dataSet.EdgeColor);

                    //
                    // Record the filled area for future processing, such as hotspot testing.
                    // 
                    if (poly != null)
                    {
                        if (areaDataList.Length > point.Index)
                            areaDataList[point.Index].SetUpperEdge(poly);
                        int i2 = layer[j - 1].Index;
                        if ((j > 0) && (areaDataList.Length > i2))
                            areaDataList[i2].SetLowerEdge(poly);
                    }

                    beginNewContour = point.IsBreak;
                }

                // Close the last contour
                filler.DrawTopEdge(beginNewContour ? gapColor : dataSet.DataColor, dataSet.EdgeColor);
            }

            //
            // Draw the edge lines
            //
            for (int i = 0; i < DataSets.Count; ++i)
            {
                DataSet dataSet = getDataSet(i);
                Drawing.SetColorTableEntry(dataSet.DataColor, SameAsMainColor);
                drawEdge(painter, dataSetPoints[i], dataSet.EdgeColor, dataSet.LineWidth);
            }

            //
            // Draw the dataset labels
            //
            for (int i = 0; i < DataSets.Count; ++i)
            {
                DataSet dataSet = getDataSet(i);
                Drawing.SetColorTableEntry(dataSet.DataColor, SameAsMainColor);
                drawLabels(dataSetPoints[i], ((i > 0) ? dataSetPoints[i - 1] : null), i, dataSet.Values, baseY, true, DepthX, DepthY);
            }

            //
            // Draw the data label on the top area layer
            //
            Drawing.SetColorTableEntry(getDataSet(DataSets.Count - 1).DataColor, SameAsMainColor);
            drawLabels(dataSetPoints[dataSetPoints.Length - 1], null, -1, sumValues, baseY, false, DepthX, DepthY);
        }

        //
        // A point on the area contour.
        //
        private class AreaVertex
        {
            internal int X;
            internal int Y;
            internal int Index;
            internal bool IsBreak;

            internal AreaVertex(int x, int y, int index)
            {
                X = x;
                Y = y;
                Index = index;
                IsBreak = false;
            }
        }

        //
        // This class records the pixel areas corresponding to a data point so as to support
        // hot spot tooltips.
        //
        private class HotSpotShape
        {
            private int leftX = -1;
            private int leftTop;
            private int leftBottom;

            private int centerX = -1;
            private int centerTop;
            private int centerBottom;

            private int rightX = -1;
            private int rightTop;
            private int rightBottom;

            //
            // Set the part of the area from the previous point to this point.
            //
            internal virtual void SetUpperEdge(int[] polygon)
            {
                leftX = (polygon[0] + polygon[2] + 1) / 2;
                leftTop = (polygon[1] + polygon[3] + 1) / 2;
                leftBottom = (polygon[5] + polygon[7] + 1) / 2;
                if (leftTop > leftBottom)
                {
                    int tmp = leftTop;
                    leftTop = leftBottom;
                    leftBottom = tmp;
                }

                centerX = polygon[2];
                centerTop = polygon[3];
                centerBottom = polygon[5];
                if (centerTop > centerBottom)
                {
                    int tmp = centerTop;
                    centerTop = centerBottom;
                    centerBottom = tmp;
                }
            }

            //
            // Set the part of the area from this point to the next point.
            //
            internal virtual void SetLowerEdge(int[] polygon)
            {
                if (centerX == -1)
                {
                    centerX = polygon[0];
                    centerTop = polygon[1];
                    centerBottom = polygon[7];
                    if (centerTop > centerBottom)
                    {
                        int tmp = centerTop;
                        centerTop = centerBottom;
                        centerBottom = tmp;
                    }
                }

                rightX = (polygon[0] + polygon[2]) / 2;
                rightTop = (polygon[1] + polygon[3]) / 2;
                rightBottom = (polygon[5] + polygon[7]) / 2;
                if (rightTop > rightBottom)
                {
                    int tmp = rightTop;
                    rightTop = rightBottom;
                    rightBottom = tmp;
                }
            }

            //
            // Generate the polygon
            //
            internal virtual int[] ToPolygon()
            {
                if (centerX == -1)
                    return null;

                if (leftX == -1)
                    return new int[] {centerX, centerTop, centerX, centerBottom, rightX, rightBottom, rightX, rightTop};

                if (rightX == -1)
                    return new int[] {leftX, leftTop, leftX, leftBottom, centerX, centerBottom, centerX, centerTop};

                return new int[] {leftX, leftTop, leftX, leftBottom, centerX, centerBottom, rightX, rightBottom,
                    rightX, rightTop, centerX, centerTop};
            }

            //
            // Extends this shape to cover both other and this.
            //
            internal virtual HotSpotShape Merge(HotSpotShape other)
            {
                if (other == null)
                    return this;
                
                if (leftX == -1)
                {
                    leftX = other.leftX;
                    leftTop = other.leftTop;
                    leftBottom = other.leftBottom;
                }
                else if (other.leftX != -1)
                {
                    leftX = Math.Min(leftX, other.leftX);
                    leftTop = Math.Min(leftTop, other.leftTop);
                    leftBottom = Math.Max(leftBottom, other.leftBottom);
                }

                if (centerX == -1)
                {
                    centerX = other.centerX;
                    centerTop = other.centerTop;
                    centerBottom = other.centerBottom;
                }
                else if (other.centerX != -1)
                {
                    centerTop = Math.Min(centerTop, other.centerTop);
                    centerBottom = Math.Max(centerBottom, other.centerBottom);
                }

                if (rightX == -1)
                {
                    rightX = other.rightX;
                    rightTop = other.rightTop;
                    rightBottom = other.rightBottom;
                }
                else if (other.rightX != -1)
                {
                    rightX = Math.Max(rightX, other.rightX);
                    rightTop = Math.Min(rightTop, other.rightTop);
                    rightBottom = Math.Max(rightBottom, other.rightBottom);
                }

                return this;
            }
        }

        private class LinearSegment : LineObj
        {
            private double slope;
            private double intercept;

            internal LinearSegment(double x1, double y1, double x2, double y2)
            {
                if (x1 == x2)
                {
                    slope = NoValue;
                    intercept = x1;
                }
                else
                {
                    slope = (y1 - y2)/(x1 - x2);
                    intercept = y1 - slope*x1;
                }
            }

            internal override double getY(double x)
            {
                return slope == NoValue ? intercept : slope*x + intercept;
            }
        }

        //
        // This class is used to fill the polygons in an area layer. The polygons are filled in
        // a piece-wise manner by: poly(x1, y1, x2, y2), poly(x2, y2, x3, y3) etc. It also draws
        // the 3D depth of the areas.
        //
        private class AreaPainter
        {
            private System.Collections.Generic.List<int> areaPoints = new System.Collections.Generic.List<int>(2000);
            private Layer.LayerPainter painter;
            private int bottomY;
            private int deltaX;
            private int deltaY;
            private int firstX;
            private int prevX;
            private int prevYHi;
            private int prevYLo;
            private int edgeColor;
            private int fillColor;
            private int crossX;
            private int surfaceColor;
            private int surfaceX;
            private int count;

            //
            // Initializes the filler so that it can fill area until the y-axis position of bottomY
            //
            internal virtual void Begin(Layer.LayerPainter painter, int deltaX, int deltaY, int bottomY)
            {
                this.painter = painter;
                this.deltaX = deltaX;
                this.deltaY = deltaY;
                this.bottomY = bottomY;
                Reset();
            }

            //
            // Reset the filler
            //
            internal virtual void Reset()
            {
                count = 0;
                areaPoints.Clear();
                crossX = NoCoor;
            }

            //
            // Record a point in the filler. There is an area between this point and the previous point.
            //
            private void recordPoint(int x, int yHi, int yLo)
            {
                ++count;
                if (count == 1) firstX = x;
                prevX = x;
                prevYHi = yHi;
                prevYLo = yLo;
            }

            //
            // Add a point with the area extending to the bottom, drawing its 3D depth, and returns the
            // coordinates of the area between the point and the previously added point.
            //
            internal virtual int[] AddSegment(int x, int y, int fillColor, int edgeColor)
            {
                drawDepthFace(x, y, fillColor, edgeColor);
                drawBaseFace(x, y, fillColor, edgeColor);
                int[] result = appendPoint(x, y, bottomY, fillColor, edgeColor);
                recordPoint(x, y, bottomY);
                return result;
            }

            //
            // Close the area at the lower border of the last point.
            //
            internal virtual void CloseTo(int fillColor, int edgeColor)
            {
                DrawPendingSegment(prevYLo, fillColor, edgeColor);
                DrawTopEdge(fillColor, edgeColor);
            }

            //
            // Add a point drawing only its 3D depth.
            //
            internal virtual void Draw(int x, int y, int fillColor, int edgeColor)
            {
                drawDepthFace(x, y, fillColor, edgeColor);
                drawBaseFace(x, y, fillColor, edgeColor);
                recordPoint(x, y, bottomY);
            }

            //
            // Draw the 3D depth of the vertical border down to y at the last point.
            //
            internal virtual void DrawPendingSegment(int y, int fillColor, int edgeColor)
            {
                if (count <= 0)
                    return;
                drawDepthFace(prevX, y, fillColor, edgeColor);

                if (count > 0)
                {
                    if ((deltaX != 0) || (deltaY != 0))
                        painter.DrawEdge(prevX, y, prevX + deltaX, y + deltaY, edgeColor);
                }

                drawBaseFace(prevX, bottomY, fillColor, edgeColor);
            }

            //
            // Add a point and returns the coordinates of the area between the point and the previously
            // added point.
            //
            internal virtual int[] ExtendPolygon(int x, int yHi, int yLo, int fillColor, int edgeColor)
            {
                int[] result = appendPoint(x, yHi, yLo, fillColor, edgeColor);
                recordPoint(x, yHi, yLo);
                return result;
            }

            //
            // Fill the pending area and draw its closing vertical border and its base line.
            //
            internal virtual void DrawTopEdge(int fillColor, int edgeColor)
            {
                if (count <= 0)
                    return;

                flushPolySegments();
                painter.DrawEdge(prevX, prevYLo, prevX, prevYHi, edgeColor);
                if (bottomY != NoCoor)
                    painter.DrawEdge(firstX, bottomY, prevX, bottomY, edgeColor);
            }

            //
            // Draw the 3D surface between the last point and the given point.
            //
            private void drawDepthFace(int x, int y, int fillColor, int edgeColor)
            {
                if (count <= 0 || deltaX == 0 && deltaY == 0)
                    return;

                painter.DrawSurface(prevX, prevYHi, x, y, TransparentColor, fillColor);
                painter.DrawEdge(prevX + deltaX, prevYHi + deltaY, x + deltaX, y + deltaY, edgeColor);
                painter.DrawEdge(prevX, prevYHi, prevX + deltaX, prevYHi + deltaY, edgeColor);
            }

            //
            // Draw the 3D surface along the base line where the area crosses to the visible side.
            //
            private void drawBaseFace(int x, int y, int fillColor, int edgeColor)
            {
                if (bottomY == NoCoor)
                    return;

                if (count == 0)
                {
                    if (deltaY > 0 && y < bottomY || deltaY < 0 && y > bottomY)
                        crossX = surfaceX = x;
                }
                else if (deltaY > 0 && y < bottomY && prevYHi >= bottomY || deltaY < 0 && y > bottomY && prevYHi <= bottomY)
                {
                    crossX = surfaceX = (int)ChartDirector.Internal.MathUtil.Round((x - prevX) * ((double)prevYHi - (double)bottomY) / (prevYHi - y)) + prevX;
                }
                else if (deltaY > 0 && y >= bottomY && prevYHi < bottomY || deltaY < 0 && y <= bottomY && prevYHi > bottomY)
                {
                    int endX = (int)ChartDirector.Internal.MathUtil.Round((x - prevX) * ((double)prevYHi - (double)bottomY) / (prevYHi - y)) + prevX;
                    if (crossX != endX)
                    {
                        if (surfaceX != prevX && painter.IsDistinctColor(surfaceColor, fillColor))
                        {
                            painter.DrawSurface(surfaceX, bottomY, prevX, bottomY, TransparentColor, surfaceColor);
                            surfaceX = prevX;
                        }
                        painter.DrawSurface(surfaceX, bottomY, endX, bottomY, TransparentColor, fillColor);
                        painter.DrawEdge(crossX, bottomY, crossX + deltaX, bottomY + deltaY, edgeColor);
                        painter.DrawEdge(endX, bottomY, endX + deltaX, bottomY + deltaY, edgeColor);
                        painter.DrawEdge(crossX + deltaX, bottomY + deltaY, endX + deltaX, bottomY + deltaY, edgeColor);
                    }
                    else
                    {
                        painter.DrawEdge(crossX, bottomY, crossX + deltaX, bottomY + deltaY, edgeColor);
                    }
                    crossX = NoCoor;
                }
                else if (deltaY != 0 && crossX != NoCoor && surfaceX != prevX && painter.IsDistinctColor(surfaceColor, fillColor))
                {
                    painter.DrawSurface(surfaceX, bottomY, prevX, bottomY, TransparentColor, surfaceColor);
                    surfaceX = prevX;
                }

                surfaceColor = fillColor;
            }

            //
            // Add a point and returns the coordinates necessary to fill the area between the point and
            // the previously added point.
            //
            private int[] appendPoint(int x1, int yHi, int yLo, int fillColor, int edgeColor)
            {
                if (count <= 0)
                    return null;

                if (count == 1)
                    this.edgeColor = edgeColor;

                //
                // Fill the pending polygon if the fill color changes
                //
                if (painter.IsDistinctColor(this.fillColor, fillColor))
                    flushPolySegments();

                this.fillColor = fillColor;

                //
                // Only extend the fence if the new x is different
                //
                if (prevX != x1)
                {
                    int size = areaPoints.Count - 3;
                    if (size < 0)
                    {
                        areaPoints.Add(prevX);
                        areaPoints.Add(prevYHi);
                        areaPoints.Add(prevYLo);
                    }
                    else if ((prevX != (int)areaPoints[size]) || (prevYHi != (int)areaPoints[size + 1]) ||
                        (prevYLo != (int)areaPoints[size + 2]))
                    {
                        if (prevX != (int)areaPoints[size])
                            flushPolySegments();

                        areaPoints.Add(prevX);
                        areaPoints.Add(prevYHi);
                        areaPoints.Add(prevYLo);
                    }

                    areaPoints.Add(x1);
                    areaPoints.Add(yHi);
                    areaPoints.Add(yLo);
                }

                return new int[] {prevX, prevYHi, x1, yHi, x1, yLo, prevX, prevYLo};
            }

            //
            // Fills the pending area as a closed polygon using the current fill color.
            //
            private void flushPolySegments()
            {
                if (areaPoints.Count == 0)
                    return;

                if (fillColor != TransparentColor)
                {
                    int numOfPoints = areaPoints.Count / 3; //number of points on the X axis
                    int numOfPolyPoints = numOfPoints * 2; //each point has 2 Y Coordinates on the polygon

                    double[] polyXArray = new double[numOfPolyPoints];
                    double[] polyYArray = new double[numOfPolyPoints];

                    //counter for the areaPoints.
                    int counter = 0;

                    //index for the polyArrays. Begin with from tail. index is reduced by 1 as assignment comes with preincrement.
                    int index = numOfPolyPoints;
                    for (int i = 0; i < numOfPoints; ++i)
                    {
                        polyXArray[i] = polyXArray[--index] = areaPoints[counter++];
                        polyYArray[i] = (int)areaPoints[counter++];
                        polyYArray[index] = (int)areaPoints[counter++];
                    }

                    //perform approximation
                    ChartDirector.Internal.ImageMapUtil.a(polyXArray, polyYArray, 0, numOfPoints - 1, 0.25);
                    ChartDirector.Internal.ImageMapUtil.a(polyXArray, polyYArray, numOfPoints, numOfPolyPoints - 1, 0.25);

                    //
                    //remove the duplicated points
                    //
                    // find number of new points using this.
                    int newNumOfPolyPoints = ChartDirector.Internal.ImageMapUtil.a(polyXArray, polyYArray, 0, numOfPolyPoints - 1);

                    if (newNumOfPolyPoints != numOfPolyPoints)
                    {
                        //resize arrays
                        double[] tempPolyXArray = new double[newNumOfPolyPoints];
                        double[] tempPolyYArray = new double[newNumOfPolyPoints];
                        System.Array.Copy(polyXArray, tempPolyXArray, newNumOfPolyPoints);
                        System.Array.Copy(polyYArray, tempPolyYArray, newNumOfPolyPoints);
                        polyXArray = tempPolyXArray;
                        polyYArray = tempPolyYArray;
                    }
                    painter.DrawPolygon(polyXArray, polyYArray, TransparentColor, fillColor);
                }

                if ((areaPoints.Count >= 3) && (edgeColor != TransparentColor))
                {
                    //
                    // Draw the vertical line that closes the fence. Draw the line base on the first
                    // point.
                    //
                    painter.DrawEdge(areaPoints[0], areaPoints[1], areaPoints[0], areaPoints[2], edgeColor);
                    edgeColor = TransparentColor;
                }

                //
                // Reset for the next polygon
                //
                areaPoints.Clear();
            }
        }
    }
}
