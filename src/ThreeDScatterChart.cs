namespace ChartDirector
{
    /// <summary>
    /// Represents a 3D scatter or bubble chart.
    /// </summary>
    public class ThreeDScatterChart : ThreeDChart
    {
        private ScatterPoint[] points;
        private int pointCount;
        private System.Collections.Generic.List<ThreeDScatterGroup> groups = new System.Collections.Generic.List<ThreeDScatterGroup>();

        /// <summary>
        /// Creates a ThreeDScatterChart object.
        /// </summary>
        /// <param name="width">The width of the 3D scatter chart in pixels.</param>
        /// <param name="height">The height of the 3D scatter chart in pixels.</param>
        /// <param name="bgColor">The background color of the 3D scatter chart.</param>
        /// <param name="edgeColor">The border color of the 3D scatter chart.</param>
        /// <param name="raisedEffect">The 3D raised effect to apply to the 3D scatter chart.</param>
        public ThreeDScatterChart(int width, int height, int bgColor, int edgeColor, int raisedEffect)
            : base(width, height, bgColor, edgeColor, raisedEffect)
        {
        }

        /// <summary>
        /// Creates a ThreeDScatterChart object.
        /// </summary>
        /// <param name="width">The width of the 3D scatter chart in pixels.</param>
        /// <param name="height">The height of the 3D scatter chart in pixels.</param>
        /// <param name="bgColor">The background color of the 3D scatter chart.</param>
        /// <param name="edgeColor">The border color of the 3D scatter chart.</param>
        public ThreeDScatterChart(int width, int height, int bgColor, int edgeColor)
            : this(width, height, bgColor, edgeColor, 0)
        {
        }

        /// <summary>
        /// Creates a ThreeDScatterChart object.
        /// </summary>
        /// <param name="width">The width of the 3D scatter chart in pixels.</param>
        /// <param name="height">The height of the 3D scatter chart in pixels.</param>
        /// <param name="bgColor">The background color of the 3D scatter chart.</param>
        public ThreeDScatterChart(int width, int height, int bgColor)
            : this(width, height, bgColor, Chart.Transparent, 0)
        {
        }

        /// <summary>
        /// Creates a ThreeDScatterChart object.
        /// </summary>
        /// <param name="width">The width of the 3D scatter chart in pixels.</param>
        /// <param name="height">The height of the 3D scatter chart in pixels.</param>
        public ThreeDScatterChart(int width, int height)
            : this(width, height, -65536, Chart.Transparent, 0)
        {
        }

        /// <summary>
        /// Adds a scatter group to this 3D scatter chart.
        /// </summary>
        /// <param name="name">The name of the scatter group.</param>
        /// <param name="xData">The x-coordinates of the data points of the scatter group.</param>
        /// <param name="yData">The y-coordinates of the data points of the scatter group.</param>
        /// <param name="zData">The z-coordinates of the data points of the scatter group.</param>
        /// <param name="symbol">The symbol to represent the data points in this scatter group.</param>
        /// <param name="symbolSize">The size of the data point symbols in pixels.</param>
        /// <param name="fillColor">The color used to fill the data point symbols.</param>
        /// <param name="edgeColor">The edge color of the data point symbol.</param>
        /// <returns>The scatter <see cref="ThreeDScatterGroup"/> object representing the scatter group just added.</returns>
        public virtual ThreeDScatterGroup addScatterGroup(double[] xData, double[] yData, double[] zData, string name,
            int symbol, int symbolSize, int fillColor, int edgeColor)
        {
            ThreeDScatterGroup group = new ThreeDScatterGroup(this, groups.Count, name);
            group.setDataSymbol(symbol, symbolSize, fillColor, edgeColor);
            group.SetData(xData, yData, zData);
            groups.Add(group);
            return group;
        }

        /// <summary>
        /// Adds a scatter group to this 3D scatter chart.
        /// </summary>
        /// <param name="name">The name of the scatter group.</param>
        /// <param name="xData">The x-coordinates of the data points of the scatter group.</param>
        /// <param name="yData">The y-coordinates of the data points of the scatter group.</param>
        /// <param name="zData">The z-coordinates of the data points of the scatter group.</param>
        /// <param name="symbol">The symbol to represent the data points in this scatter group.</param>
        /// <param name="symbolSize">The size of the data point symbols in pixels.</param>
        /// <param name="fillColor">The color used to fill the data point symbols.</param>
        /// <returns>The scatter <see cref="ThreeDScatterGroup"/> object representing the scatter group just added.</returns>
        public virtual ThreeDScatterGroup addScatterGroup(double[] xData, double[] yData, double[] zData, string name,
            int symbol, int symbolSize, int fillColor)
        {
            return addScatterGroup(xData, yData, zData, name, symbol, symbolSize, fillColor, -1);
        }

        /// <summary>
        /// Adds a scatter group to this 3D scatter chart.
        /// </summary>
        /// <param name="name">The name of the scatter group.</param>
        /// <param name="xData">The x-coordinates of the data points of the scatter group.</param>
        /// <param name="yData">The y-coordinates of the data points of the scatter group.</param>
        /// <param name="zData">The z-coordinates of the data points of the scatter group.</param>
        /// <param name="symbol">The symbol to represent the data points in this scatter group.</param>
        /// <param name="symbolSize">The size of the data point symbols in pixels.</param>
        /// <returns>The scatter <see cref="ThreeDScatterGroup"/> object representing the scatter group just added.</returns>
        public virtual ThreeDScatterGroup addScatterGroup(double[] xData, double[] yData, double[] zData, string name,
            int symbol, int symbolSize)
        {
            return addScatterGroup(xData, yData, zData, name, symbol, symbolSize, -1, -1);
        }

        /// <summary>
        /// Adds a scatter group to this 3D scatter chart.
        /// </summary>
        /// <param name="name">The name of the scatter group.</param>
        /// <param name="xData">The x-coordinates of the data points of the scatter group.</param>
        /// <param name="yData">The y-coordinates of the data points of the scatter group.</param>
        /// <param name="zData">The z-coordinates of the data points of the scatter group.</param>
        /// <param name="symbol">The symbol to represent the data points in this scatter group.</param>
        /// <returns>The scatter <see cref="ThreeDScatterGroup"/> object representing the scatter group just added.</returns>
        public virtual ThreeDScatterGroup addScatterGroup(double[] xData, double[] yData, double[] zData, string name,
            int symbol)
        {
            return addScatterGroup(xData, yData, zData, name, symbol, 5, -1, -1);
        }

        /// <summary>
        /// Adds a scatter group to this 3D scatter chart.
        /// </summary>
        /// <param name="name">The name of the scatter group.</param>
        /// <param name="xData">The x-coordinates of the data points of the scatter group.</param>
        /// <param name="yData">The y-coordinates of the data points of the scatter group.</param>
        /// <param name="zData">The z-coordinates of the data points of the scatter group.</param>
        /// <returns>The scatter <see cref="ThreeDScatterGroup"/> object representing the scatter group just added.</returns>
        public virtual ThreeDScatterGroup addScatterGroup(double[] xData, double[] yData, double[] zData, string name)
        {
            return addScatterGroup(xData, yData, zData, name, 7, 5, -1, -1);
        }

        /// <summary>
        /// Adds a scatter group to this 3D scatter chart.
        /// </summary>
        /// <param name="xData">The x-coordinates of the data points of the scatter group.</param>
        /// <param name="yData">The y-coordinates of the data points of the scatter group.</param>
        /// <param name="zData">The z-coordinates of the data points of the scatter group.</param>
        /// <returns>The scatter <see cref="ThreeDScatterGroup"/> object representing the scatter group just added.</returns>
        public virtual ThreeDScatterGroup addScatterGroup(double[] xData, double[] yData, double[] zData)
        {
            return addScatterGroup(xData, yData, zData, null, 7, 5, -1, -1);
        }

        internal override void onLayoutLegend()
        {
            for (int i = 0; i < groups.Count; ++i)
                groups[i].AddToLegend();
        }

        internal override void onLayoutContents()
        {
            //
            // Get the data range
            //
            double xMin = 1.7e+308;
            double xMax = -1.7e+308;
            double yMin = 1.7e+308;
            double yMax = -1.7e+308;
            double zMin = 1.7e+308;
            double zMax = -1.7e+308;
            for (int layerIndex = 0; layerIndex < groups.Count; ++layerIndex)
            {
                ThreeDScatterGroup layer = groups[layerIndex];
                double xDataLen = ChartDirector.Internal.MathUtil.ArrayLength(layer.XData);
                double yDataLen = ChartDirector.Internal.MathUtil.ArrayLength(layer.YData);
                double zDataLen = ChartDirector.Internal.MathUtil.ArrayLength(layer.ZData);
                if (xDataLen > 0)
                {
                    xMin = System.Math.Min(xMin, ArrayMath.MinOf(layer.XData));
                    xMax = System.Math.Max(xMax, ArrayMath.MaxOf(layer.XData));
                }
                else if ((yDataLen > 0) && (zDataLen >= yDataLen))
                {
                    xMin = System.Math.Min(xMin, 0);
                    xMax = System.Math.Max(xMax, zDataLen / yDataLen - 1);
                }
                if (yDataLen > 0)
                {
                    yMin = System.Math.Min(yMin, ArrayMath.MinOf(layer.YData));
                    yMax = System.Math.Max(yMax, ArrayMath.MaxOf(layer.YData));
                }
                else if ((xDataLen > 0) && (zDataLen >= xDataLen))
                {
                    yMin = System.Math.Min(yMin, 0);
                    yMax = System.Math.Max(yMax, zDataLen / xDataLen - 1);
                }
                zMin = System.Math.Min(zMin, ArrayMath.MinOf(layer.ZData));
                zMax = System.Math.Max(zMax, ArrayMath.MaxOf(layer.ZData));
            }

            //
            // Set up the axes and the scatter groups
            //
            xAxis().RefreshLabels(xMin, xMax);
            yAxis().RefreshLabels(yMin, yMax);
            zAxis().RefreshLabels(zMin, zMax);
            colorAxis().RefreshLabels(zMin, zMax);

            xAxis().SyncFromParent();
            yAxis().SyncFromParent();
            zAxis().SyncFromParent();

            for (int i = 0; i < groups.Count; ++i)
                groups[i].ApplyStyle();
        }

        private void addPoints(int dataSetNo, double[] xData, double[] yData, double[] zData, int origin)
        {
            //
            // Get the actual data size
            //
            int yCount = ChartDirector.Internal.MathUtil.ArrayLength(yData);
            int zCount = ChartDirector.Internal.MathUtil.ArrayLength(zData);
            int xCount = ChartDirector.Internal.MathUtil.ArrayLength(xData);
            bool isTriplets = ((long)xCount) * ((long)yCount) > zCount;
            if (isTriplets)
            {
                //
                // The x,y,z arrays contain the dataset as x,y,z triplets
                //
                zCount = System.Math.Min(zCount, System.Math.Min(xCount, yCount));
            }
            else
            {
                //
                // The x,y,z contains x[],y[] and z[][] arrays. 
                //
                if ((xCount == 0) && (yCount != 0))
                    xCount = zCount / yCount;
                if ((yCount == 0) && (xCount != 0))
                    yCount = zCount / xCount;
                zCount = xCount * yCount;
            }

            //
            // No data to plot
            //
            if (zCount <= 0)
                return;

            //
            // Collect the data points within the axis ranges
            //
            double xMin = xAxis().getMinValue();
            double xMax = xAxis().getMaxValue();
            double yMin = yAxis().getMinValue();
            double yMax = yAxis().getMaxValue();
            double zMin = zAxis().getMinValue();
            double zMax = zAxis().getMaxValue();
            if (isTriplets)
            {
                //
                // The x,y,z arrays contain the dataset as x,y,z triplets
                //
                for (int i = 0; i < zCount; ++i)
                {
                    double x = xData[i];
                    if ((x != Chart.NoValue) && ChartDirector.Internal.MathUtil.a(xMin, x, xMax, 0.0001))
                    {
                        double y = yData[i];
                        if ((y != Chart.NoValue) && ChartDirector.Internal.MathUtil.a(yMin, y, yMax, 0.0001))
                        {
                            double z = zData[i];
                            if ((z != Chart.NoValue) && ChartDirector.Internal.MathUtil.a(zMin, z, zMax, 0.0001))
                                addPoint(dataSetNo, i, x, y, z, origin);
                        }
                    }
                }
            }
            else
            {
                //
                // The x,y,z contains x[],y[] and z[][] arrays. 
                //
                for (int j = 0; j < yCount; ++j)
                {
                    int index0 = j * xCount;
                    double y = ChartDirector.Internal.MathUtil.get(yData, j, (double)j);
                    if ((y != Chart.NoValue) && ChartDirector.Internal.MathUtil.a(yMin, y, yMax, 0.0001))
                    {
                        for (int i = 0; i < xCount; ++i)
                        {
                            double x = ChartDirector.Internal.MathUtil.get(xData, i, (double)i);
                            if ((x != Chart.NoValue) && ChartDirector.Internal.MathUtil.a(xMin, x, xMax, 0.0001))
                            {
                                double z = zData[index0 + i];
                                if ((z != Chart.NoValue) && ChartDirector.Internal.MathUtil.a(zMin, z, zMax, 0.0001))
                                    addPoint(dataSetNo, index0 + i, x, y, z, origin);
                            }
                        }
                    }
                }
            }
        }

        private void addPoint(int dataSetNo, int dataItemNo, double xValue, double yValue, double zValue, int origin)
        {

            //
            // Map data value to coordinates
            //
            double x = xAxis().ToCoordinate(xValue);
            double y = PlotDepth - yAxis().ToCoordinate(yValue);
            double z = zAxis().ToCoordinate(zValue);

            //
            // Store the plot point for later rendering.
            // 
            ChartDirector.Internal.Vector3 screenPoint = (origin >= 0) ?
                Projector.ProjectPoint(new ChartDirector.Internal.Vector3(x, (origin % 2) * PlotHeight, y)) : null;
            points[pointCount++] = (ScatterPoint)Projector.ProjectPoint(new ScatterPoint(dataSetNo, dataItemNo, xValue, yValue, zValue, x, z, y, screenPoint));
        }

        internal override void onPaintContents(int origin)
        {
            //
            // Get the maximum number of points
            //
            int maxPoints = 0;
            bool hasDropLine = false;
            for (int i = 0; i < groups.Count; ++i)
            {
                ThreeDScatterGroup layer = groups[i];
                hasDropLine = hasDropLine || layer.HasDropLine();
                maxPoints += ChartDirector.Internal.MathUtil.ArrayLength(layer.ZData);
            }
            //
            // Allocate points
            //
            points = new ScatterPoint[maxPoints];
            pointCount = 0;
            //
            // Convert all plot points into 3D plot points.
            //
            for (int i = 0; i < groups.Count; ++i)
            {
                ThreeDScatterGroup layer = groups[i];
                addPoints(i, layer.XData, layer.YData, layer.ZData, hasDropLine ? origin : -1);
            }

            //
            // Sort the plot points in the correct z-order for drawing.
            //
            System.Array.Sort(points, 0, pointCount);

            //
            // Order the points by the depth of their drop line base points.
            //
            int[] scatterIndex = hasDropLine ? new int[pointCount] : null;
            ScatterPointIndexComparer comparator = null;
            if (scatterIndex != null)
            {
                //
                // The unsorted index (natural order)
                //
                for (int i = 0; i < pointCount; ++i)
                    scatterIndex[i] = i;

                //
                // Sort in depth order
                //
                comparator = new ScatterPointIndexComparer(points);
                System.Array.Sort(scatterIndex, comparator);
            }

            int index = 0;
            for (int i = 0; i < pointCount; ++i)
            {
                if (scatterIndex != null)
                {
                    //
                    // Draw the drop lines that are behind this data point.
                    // 
                    int backwardNeighbour = System.Array.BinarySearch(scatterIndex, i, comparator);
                    for (int j = index; j <= backwardNeighbour; ++j)
                    {
                        ScatterPoint plotPoint = points[scatterIndex[j]];
                        ThreeDScatterGroup layer = groups[plotPoint.DataSetNo];
                        if (layer.HasDropLine())
                        {
                            double x = Projector.MapX(plotPoint.ScreenPoint.X);
                            double y = Projector.MapY(plotPoint.ScreenPoint.Y);
                            double x2 = Projector.MapX(plotPoint.X);
                            double y2 = Projector.MapY(plotPoint.Y);
                            layer.DrawDropLine(x2, y2, x, y, plotPoint.ZValue);
                        }
                    }

                    //
                    // Reset the search starting point.
                    // 
                    index = System.Math.Max(index, backwardNeighbour + 1);
                }

                //
                // Draw scatter symbol
                //
                ScatterPoint plotPoint2 = points[i];
                double centerX = Projector.MapX(plotPoint2.X);
                double centerY = Projector.MapY(plotPoint2.Y);
                groups[plotPoint2.DataSetNo].PlaceSymbol(centerX, centerY, plotPoint2.ZValue);
            }
        }

        private string getDefaultQueryFormat()
        {
            return "x={x}&y={y}&z={z}&dataSet={dataSet}&dataSetName={name}";
        }


        ///<exclude/>
        internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
        {
            if ((url != null) && url.Equals("{disable}")) return null;

            queryFormat = ChartDirector.Internal.ImageMapUtil.ValueOrDefault(queryFormat, getDefaultQueryFormat());
            url = ChartDirector.Internal.ImageMapUtil.a(url, "{none}", "");
            queryFormat = ChartDirector.Internal.ImageMapUtil.a(queryFormat, "{none}", "");
            extraAttr = ChartDirector.Internal.ImageMapUtil.a(extraAttr, "{none}", "");
            url = ChartDirector.Internal.ImageMapUtil.AppendQuery(url, queryFormat);

            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            ChartDirector.Internal.TemplateParser urlExp = new ChartDirector.Internal.TemplateParser(null, 0);
            for (int i = pointCount - 1; i >= 0; --i)
            {
                ScatterPoint plotPoint = points[i];

                int[] shape = groups[plotPoint.DataSetNo].GetSymbolBounds(Projector.MapX(plotPoint.X),
                    Projector.MapY(plotPoint.Y));

                if (shape != null)
                    ChartDirector.Internal.ImageMapUtil.a(ret, shape, offsetX, offsetY, formatPointText(urlExp, url, plotPoint, 2),
                        formatPointText(urlExp, extraAttr, plotPoint, 1));
            }
            return ret.ToString();
        }

        private string formatPointText(ChartDirector.Internal.TemplateParser parser, string text, ScatterPoint point, int mode)
        {
            parser.Reset(text, mode);
            return formatPoint(parser, point);
        }

        ///<exclude/>
        internal string FormatDataSetText(ChartDirector.Internal.TemplateParser parser, int dataSetNo)
        {
            return formatPoint(parser, new ScatterPoint(dataSetNo, 0, 0, 0, 0, 0, 0, 0, null));
        }

        private string formatPoint(ChartDirector.Internal.TemplateParser parser, ScatterPoint point)
        {
            string s;
            while ((s = parser.NextDirective()) != null)
                formatPointAttr(parser, point, s);
            return parser.ApplyFormat(numberFormat);

        }

        private void formatPointAttr(ChartDirector.Internal.TemplateParser parser, ScatterPoint point, string key)
        {
            if (key == null) return;

            //
            // Fields of the data point
            //
            if (point != null)
            {
                if (formatValue(parser, key, "z", point.ZValue)) return;
                if (formatValue(parser, key, "x", point.XValue)) return;
                if (formatValue(parser, key, "y", point.YValue)) return;
                if (formatAxisLabel(parser, key, "xLabel", xAxis(), point.XValue)) return;
                if (formatAxisLabel(parser, key, "yLabel", yAxis(), point.YValue)) return;
                if (formatAxisLabel(parser, key, "zLabel", zAxis(), point.ZValue)) return;
                if (key.Equals("dataSetName") || key.Equals("name"))
                {
                    parser.ReplaceCurrentTag(groups[point.DataSetNo].name);
                    return;
                }
                if (formatValue(parser, key, "dataItem", point.DataItemNo)) return;
                if (formatValue(parser, key, "dataSet", point.DataSetNo) || formatValue(parser, key, "dataSetNo", point.DataSetNo)) return;
            }

            formatCustomAttr(parser, numberFormat, point.DataSetNo, point.DataItemNo, key);
        }



        private bool formatValue(ChartDirector.Internal.TemplateParser parser, string key, string name, double value)
        {
            if (!key.Equals(name)) return false;
            parser.ReplaceCurrentTag(numberFormat.Format(parser.GetValue(), value));
            return true;
        }


        private bool formatAxisLabel(ChartDirector.Internal.TemplateParser parser, string key, string name, Axis axis, double value)
        {
            if (!key.Equals(name)) return false;
            parser.ReplaceCurrentTag(axis.FormatTickLabel(parser.GetValue(), value));
            return true;
        }


        // A data point with its projected position
        private class ScatterPoint : ChartDirector.Internal.Vector3, System.IComparable<ScatterPoint>
        {
            internal int DataSetNo;
            internal int DataItemNo;
            internal double XValue;
            internal double YValue;
            internal double ZValue;
            internal ChartDirector.Internal.Vector3 ScreenPoint;

            internal ScatterPoint(int dataSetNo, int dataItemNo, double xValue, double yValue, double zValue, double x, double y, double z, ChartDirector.Internal.Vector3 screenPoint)
                : base(x, y, z)
            {
                DataSetNo = dataSetNo;
                DataItemNo = dataItemNo;
                XValue = xValue;
                YValue = yValue;
                ZValue = zValue;
                ScreenPoint = screenPoint;
            }

            public int CompareTo(ScatterPoint other)
            {
                double otherZ = other.Z;
                if (Z < otherZ) return -1;
                if (Z > otherZ) return 1;

                //
                // Break ties using the data item index.
                //
                int otherItemNo = other.DataItemNo;
                if (DataItemNo < otherItemNo) return -1;
                if (DataItemNo > otherItemNo) return 1;
                return 0;
            }
        }

        private class ScatterPointIndexComparer : System.Collections.Generic.IComparer<int>
        {
            private ScatterPoint[] points;
            internal ScatterPointIndexComparer(ScatterPoint[] points)
            {
                this.points = points;
            }

            public int Compare(int x, int y)
            {
                double xScreenZ = points[x].ScreenPoint.Z;
                double yScreenZ = points[y].ScreenPoint.Z;
                if (xScreenZ < yScreenZ) return -1;
                if (xScreenZ > yScreenZ) return 1;

                //
                // Break ties using the data item index, then the array index.
                //
                int xItemNo = points[x].DataItemNo;
                int yItemNo = points[y].DataItemNo;
                if (xItemNo < yItemNo) return -1;
                if (xItemNo > yItemNo) return 1;
                if (x < y) return -1;
                if (x > y) return 1;
                return 0;
            }
        }
    }
}
