/*
 * Draws each dataset of a line layer as a smooth curve through its data points and builds hotspot
 * regions that follow that curve. During layout, SplineLayer hands its tension and a monotonicity
 * mode to a SplineLineObject. The mode is detected from the points when left on auto. The line
 * object's SetOffset replaces the raw points with many short segments sampled from a cubic Hermite
 * curve between each pair of neighbours. It also records in indexByItem which curve point each
 * data item ends at. getImageMap reads that map and FindParameterAtLength to cut out the stretch
 * of curve around one item, then turns it into a band polygon, or into a union of offset strips
 * when the layer has depth.
 */
using System;
using System.Collections.Generic;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// SplineLayer represents a spline drawing layer based on a XY dataset. 
    /// </summary>
    public class SplineLayer : LineLayer
    {
        /// <summary>
        /// Values match the modes documented on setMonotonicity. MonotonicAuto is resolved to one
        /// of the other four in layoutLineObj when the line has more than two points. Otherwise it
        /// reaches the line object unchanged, where it counts as neither X nor Y monotonic.
        /// </summary>
        private const int MonotonicNone = 0;
        private const int MonotonicX = 1;
        private const int MonotonicY = 2;
        private const int MonotonicXY = 3;
        private const int MonotonicAuto = 4;

        /// <summary>
        /// Every tangent computed from a neighbouring point is scaled by (1 - tension). The default
        /// 0 keeps full tangents, and 1 flattens them to zero.
        /// </summary>
        private double m_tension;
        private int m_mono = MonotonicAuto;

        internal SplineLayer()
        {
            //gaps are drawn with the line color
            setGapColor(Chart.SameAsMainColor, -1);
            isStepLine = true;
        }

        /// <summary>
        /// Sets the tension of the spline. The default value is 0.
        /// </summary>
        /// <param name="tension">The spline tension.</param>
        public virtual void setTension(double tension)
        {
            m_tension = tension;
        }

        /// <summary>
        /// Sets the monotonicity of the spline.
        /// </summary>
        /// <param name="monotonicMode">0 for no monotonicity, 1 for monotonic in the x direction,
        /// 2 for monotonic in the y direction, 3 for both directions, and 4 to determine it from
        /// the data (the default).</param>
        public virtual void setMonotonicity(int monotonicMode)
        {
            m_mono = monotonicMode;
        }

        //
        // Create a line object
        //
        internal override LineLayer.PlotLine createLineObj()
        {
            return new SplineLineObject(this);
        }

        //
        // Layout a line object
        //
        internal override void layoutLineObj(int xOffset, int yOffset, LineLayer.PlotLine line)
        {
            SplineLineObject o = (SplineLineObject)line;
            // Both settings are stored on the line object before the base layout runs, so they are
            // in place whenever SetOffset builds the spline.
            o.SetTension(m_tension);

            int mono = m_mono;
            if (mono == MonotonicAuto)
            {
                List<LineLayer.LinePoint> pointList = line.Points;
                // With two or fewer points the mode stays MonotonicAuto, which the line object
                // treats as no monotonicity.
                if ((pointList != null) && (pointList.Count > 2))
                {
                    // A direction stays monotonic while every non-zero step between consecutive
                    // points has the same sign, and zero steps are ignored. For example x values
                    // 1, 2, 2, 5 give signs +, 0, + and stay monotonic, while 1, 3, 2 flip and
                    // clear hDir. The scan stops early once both flags are cleared.
                    bool hDir = true, vDir = true;
                    int hSign = 0, vSign = 0;

                    for (int i = 1; (i < pointList.Count) && (hDir || vDir); ++i)
                    {
                        LineLayer.LinePoint prevPoint = pointList[i - 1];
                        LineLayer.LinePoint curPoint = pointList[i];

                        //horizontal direction
                        if (hDir)
                        {
                            int s = MathUtil.Sign(curPoint.X - prevPoint.X);
                            if (s != 0)
                            {
                                if (hSign == 0)
                                    hSign = s;
                                else if (hSign != s)
                                    hDir = false;
                            }
                        }

                        //vertical direction
                        if (vDir)
                        {
                            int s = MathUtil.Sign(curPoint.Y - prevPoint.Y);
                            if (s != 0)
                            {
                                if (vSign == 0)
                                    vSign = s;
                                else if (vSign != s)
                                    vDir = false;
                            }
                        }
                    }

                    // A direction whose steps are all zero keeps its flag, so a column of equal x
                    // values counts as X-monotonic, and addCtlPoints then draws its segments
                    // straight.
                    if (hDir)
                        mono = vDir ? MonotonicXY : MonotonicX;
                    else
                        mono = vDir ? MonotonicY : MonotonicNone;
                }
            }

            o.SetMonotonicMode(mono);
            base.layoutLineObj(xOffset, yOffset, line);
        }

        //
        // Get the image maps for a dataset
        //
        internal override int[] getImageMap(int dataSet, int dataItem)
        {
            SplineLineObject l = (SplineLineObject)getLine(dataSet);
            if (l == null)
                return base.getImageMap(dataSet, dataItem);

            // indexByItem stays null when the line had too few points to be splined, so the base
            // layer's map is used then.
            int[] indexMap = l.indexByItem;
            if (indexMap == null)
                return base.getImageMap(dataSet, dataItem);

            // Items outside the map, or mapped to -1 because they produced no curve point, get no
            // hotspot.
            if (!MathUtil.IsValidIndex(indexMap, dataItem))
                return null;

            int idx = indexMap[dataItem];
            if (idx < 0)
                return null;

            // Search outward for the nearest neighbour items that have curve points. When gaps are
            // transparent only the immediate neighbour is tried, so the region never spans a gap.
            // With no usable neighbour the item's own index is used, which collapses that side of
            // the region onto the item.
            int leftIndex = -1;
            for (int i = dataItem - 1; i >= 0; --i)
            {
                leftIndex = indexMap[i];
                if ((leftIndex >= 0) || (gapColor == Chart.Transparent))
                    break;
            }
            if (leftIndex == -1)
                leftIndex = idx;

            int rightIndex = -1;
            for (int i = dataItem + 1; i < indexMap.Length; ++i)
            {
                rightIndex = indexMap[i];
                if ((rightIndex >= 0) || (gapColor == Chart.Transparent))
                    break;
            }
            if (rightIndex == -1)
                rightIndex = idx;

            // After this swap leftIndex is never above rightIndex, which covers items whose curve
            // points run in decreasing order.
            if (leftIndex > rightIndex)
                MathUtil.Swap<int>(ref leftIndex, ref rightIndex);

            // Find the spline segment containing the data point
            double leftCoor = l.FindParameterAtLength(idx, leftIndex);
            double rightCoor = l.FindParameterAtLength(idx, rightIndex);
            int leftSegment = (int)Math.Ceiling(leftCoor);
            int rightSegment = (int)Math.Floor(rightCoor);

            // The spline segment may contain more points in between the adjacent left and right points.
            // We add them all to construct the polygon for the imagemap
            int n = rightSegment - leftSegment + 3;
            // Layout: one interpolated start point, the whole points leftSegment..rightSegment,
            // then one interpolated end point. For example leftCoor 6.25 and rightCoor 13.5 give
            // leftSegment 7, rightSegment 13 and n = 9. The start then lies a quarter of the way
            // from Points[6] to Points[7], and the end halfway from Points[13] to Points[14].
            double[] xCoor = new double[n];
            double[] yCoor = new double[n];

            LineLayer.LinePoint p1 = l.Points[(int)Math.Floor(leftCoor)];
            LineLayer.LinePoint p2 = l.Points[leftSegment];
            xCoor[0] = p2.X + (p1.X - p2.X) * (leftSegment - leftCoor);
            yCoor[0] = p2.Y + (p1.Y - p2.Y) * (leftSegment - leftCoor);

            int polyIndex = 1;
            for (int i = leftSegment; i <= rightSegment; ++i)
            {
                LineLayer.LinePoint p = l.Points[i];
                xCoor[polyIndex] = p.X;
                yCoor[polyIndex] = p.Y;
                ++polyIndex;
            }

            LineLayer.LinePoint p3 = l.Points[rightSegment];
            LineLayer.LinePoint p4 = l.Points[(int)Math.Ceiling(rightCoor)];
            xCoor[polyIndex] = p3.X + (p4.X - p3.X) * (rightCoor - rightSegment);
            yCoor[polyIndex] = p3.Y + (p4.Y - p3.Y) * (rightCoor - rightSegment);

            // Without depth the hotspot is a band of hotSpotWidth on each side of the curve. With
            // depth it must also cover the copy of the curve shifted by the depth.
            if ((DepthX == 0) && (DepthY == 0))
                return makeArcImageMap(xCoor, yCoor);
            else
                return makeImageMap(xCoor, yCoor);
        }

        //
        // Generate the image map as a band around the curve.
        //
        private int[] makeArcImageMap(double[] fx, double[] fy)
        {
            ImageMapUtil.a(fx, fy, 0, fx.Length - 1, Math.Max(2d, hotSpotWidth * 0.5));

            // The value returned here is used below as the number of leading fx and fy entries
            // that make up the curve.
            int n = ImageMapUtil.a(fx, fy, 0, fx.Length - 1);
            // A two-point curve whose ends both lie within hotSpotWidth of their midpoint becomes
            // a square of half-size hotSpotWidth. For instance, hotSpotWidth 5 and ends (100,50)
            // and (104,52) give midpoint (102,51) and the square (97,46)-(107,56).
            if (n == 2)
            {
                int x0 = (int)MathUtil.Round(fx[0]);
                int y0 = (int)MathUtil.Round(fy[0]);
                int x1 = (int)MathUtil.Round(fx[1]);
                int y1 = (int)MathUtil.Round(fy[1]);
                int x2 = (x0+x1)/2;
                int y2 = (y0+y1)/2;

                if ((Math.Abs(x0 - x2) < hotSpotWidth) && (Math.Abs(x1 - x2) < hotSpotWidth) && (Math.Abs(y0 - y2) < hotSpotWidth) && (Math.Abs(y1 - y2) < hotSpotWidth))
                {
                    return ClipRectangle(x2 - hotSpotWidth, y2 - hotSpotWidth, x2 + hotSpotWidth, y2 + hotSpotWidth);
                }
            }

            //Generate a band polygon around the curve
            double[] xPoly = new double[n * 4];
            // xPoly holds 2n interleaved x,y pairs. One offset side is written forward from the
            // start and the other backward from the end, so the outline goes out along one side of
            // the curve and returns along the other.
            int xPolyIndex = 0;
            double dx = 0, dy = 0;
            for (int i = 0; i < n; ++i)
            {
                // lastDx/lastDy hold the reversed unit direction of the previous segment, zero at
                // the first point. dx/dy hold the unit direction of the next one, zero at the last
                // point.
                double lastDx = -dx;
                double lastDy = -dy;
                if (i + 1 < n)
                {
                    dx = fx[i + 1] - fx[i];
                    dy = fy[i + 1] - fy[i];
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    dx /= d;
                    dy /= d;
                }
                else
                {
                    dx = 0;
                    dy = 0;
                }

                // This vector is the sum of the incoming and outgoing directions turned by 90
                // degrees, so each point is offset perpendicular to the mean direction there. On a
                // straight run with direction (1,0) it normalises to (0,1), a purely vertical
                // offset.
                double lastVDiff = lastDy - dy;
                double lastHDiff = dx - lastDx;
                double tmp = Math.Sqrt(lastVDiff * lastVDiff + lastHDiff * lastHDiff);
                lastVDiff /= tmp;
                lastHDiff /= tmp;

                xPoly[xPolyIndex++] = fx[i] + lastVDiff * hotSpotWidth;
                xPoly[xPolyIndex++] = fy[i] + lastHDiff * hotSpotWidth;
                xPoly[xPoly.Length - xPolyIndex] = fx[i] - lastVDiff * hotSpotWidth;
                xPoly[xPoly.Length - xPolyIndex + 1] = fy[i] - lastHDiff * hotSpotWidth;
            }

            return ClipPolygon(xPoly);
        }

        //
        // Generate the spline image map for a layer with depth.
        //
        private int[] makeImageMap(double[] fx, double[] fy)
        {
            // The depth is split among the datasets, with at least one pixel each. With swapped
            // axes the offset is exchanged between x and y and negated. The far side of each strip
            // is the curve shifted by (marginX, -marginY).
            int marginX = Math.Max(1, DepthX / DataSets.Count);
            int marginY = Math.Max(1, DepthY / DataSets.Count);
            if (SwapXY)
            {
                int tmp = marginX; marginX = -marginY; marginY=-tmp;
            }
            
            //snap to 1/256 pixel grid and remove duplicated points
            int newSize = 0;
            // Snapping to a 1/256 pixel grid lets nearly equal points compare equal. Consecutive
            // duplicates are dropped in place, leaving newSize distinct points at the front of fx
            // and fy.
            for (int i = 0; i < fx.Length; ++i)
            {
                fx[newSize] = Math.Round(fx[i] * 256d) / 256d;
                fy[newSize] = Math.Round(fy[i] * 256d) / 256d;
                if ((newSize == 0) || (fx[newSize] != fx[newSize - 1]) || (fy[newSize] != fy[newSize - 1]))
                    ++newSize;
            }
            if (newSize == 0)
                return null;

            // A curve that collapsed to one point gets a neighbour one pixel away, so a strip can
            // still be built.
            if ((newSize == 1) && (fx.Length >= 2))
            {
                //force a second point
                fx[1] = fx[0] + MathUtil.Sign((double)marginY);
                fy[1] = fy[0] + MathUtil.Sign((double)marginX);
                ++newSize;
            }

            double[] spanPoly = null;
            int start = 0;
            int lastSign = 0;
            double adjust = 0;
            for (int i = 1; i < newSize; ++i)
            {
                fy[i] += adjust;
                // sign is the sign of the cross product of the segment from i-1 to i with the
                // offset (marginX, -marginY). It tells on which side of the segment the shifted
                // copy lies, and is zero when the segment runs parallel to the offset.
                int sign = MathUtil.Sign((fy[i - 1] - fy[i]) * marginX + (fx[i - 1] - fx[i]) * marginY);

                // Segments parallel to the offset (sign 0) are nudged in y by 1/256 pixel, one
                // snap step, toward the side given by the current sign. When the first non-zero
                // sign appears, the earlier zero-sign points are nudged afterwards. The shift
                // accumulates point by point in adjust and is carried into later points.
                if (lastSign == 0)
                {
                    //the first sign that is not zero
                    lastSign = sign;
                    if (lastSign != 0)
                    {
                        double remedy = -0.5 / 128 * lastSign * MathUtil.Sign((double)marginX);
                        for (int i2 = 1; i2 < i; ++i2)
                        {
                            adjust += remedy;
                            fy[i2] += adjust;
                        }
                        fy[i] += adjust;
                    }
                }
                else if (sign == 0)
                {
                    double remedy = -0.5 / 128 * lastSign * MathUtil.Sign((double)marginX);
                    fy[i] += remedy;
                    adjust += remedy;
                } 

                // A run of points with one sign sweeps a strip that does not fold over itself, so
                // each run becomes one polygon. A sign change or the last point closes the run. On
                // a change, point i starts the next run; otherwise i is advanced so the final
                // point is included.
                if ((lastSign * sign < 0) || (i == newSize - 1))
                {
                    //the segment to consider ends at the current position i
                    if (lastSign * sign >= 0)
                        ++i;
                    else
                    {
                        //The current position starts the next segment, so the adjustment is reset.
                        adjust = 0;
                        fy[i] -= adjust;
                    }

                    //Generate the polygon for the segment
                    int polySize = (i - start) * 4;
                    // The strip lists the run's points forward, then the shifted points in
                    // reverse, closing the outline. A run of (i - start) points gives (i - start)
                    // * 4 coordinates.
                    double[] segmentPoly = new double[polySize];
                    for (int i2 = start; i2 < i; ++i2)
                    {
                        int j = (i2 - start) * 2;
                        segmentPoly[j] = fx[i2];
                        segmentPoly[j + 1] = fy[i2];
                        segmentPoly[polySize - j - 2] = fx[i2] + marginX;
                        segmentPoly[polySize - j - 1] = fy[i2] - marginY;
                    }

                    // The next run starts at this run's last point, so neighbouring strips share
                    // that point and its shifted copy and their union leaves no gap.
                    start = i - 1;
                    lastSign = sign;
                    spanPoly = UnionPolygons(spanPoly, segmentPoly);

                    //Manually generate the segment for the last position as the loop misses it.
                    if (i == newSize - 1)
                    {
                        // When the sign changed exactly at the last point, that final segment is
                        // not covered by any run, so a four-corner box for it is added here.
                        double[] finalBox = { fx[i - 1], fy[i - 1], fx[i], fy[i], fx[i] + marginX, fy[i] - marginY, fx[i - 1] + marginX, fy[i - 1] - marginY };
                        spanPoly = UnionPolygons(spanPoly, finalBox);
                    }
                } //if ((lastSign * sign < 0) || (i == newSize - 1))
            } //for

            return ClipPolygon(spanPoly);
        }



        //
        // SplineLineObject represents a Spline Line. This is a subclass of PlotLine holding info
        // needed for drawing a spline.
        //
        private class SplineLineObject : LineLayer.PlotLine
        {
            private Layer m_layer;
            private double m_tension;
            private int m_mono;
            /// <summary>
            /// Maps a data item index to the Points index where its curve ends, or -1 when the item
            /// has no point. It stays null until makeSpline has run on at least three points.
            /// </summary>
            internal int[] indexByItem;
            /// <summary>
            /// Pixel margin beyond the chart edges. A curve piece lying entirely beyond it on one
            /// side is not subdivided further.
            /// </summary>
            private const int maxIntegralError = 20;
            /// <summary>
            /// Recursion limit for subdivision: one segment is split into at most 2^10 = 1024
            /// pieces.
            /// </summary>
            private const int maxDepth = 10;
            /// <summary>
            /// Sentinel weight and tangent marking a missing neighbouring point at either end of
            /// the line.
            /// </summary>
            private const double noValue = 1.7E308;
            private double rightLimit;
            private double bottomLimit;
            /// <summary>
            /// IsBreak flag of the current segment's start point, stamped onto every curve point
            /// generated for that segment.
            /// </summary>
            private bool segmentGap;
            /// <summary>
            /// Kept parallel to Points: entry k is the data item index of Points[k].
            /// </summary>
            private List<int> m_dataIndex = new List<int>();

            internal SplineLineObject(Layer layer)
            {
                m_layer = layer;
            }

            internal void SetTension(double tension)
            {
                m_tension = tension;
            }

            internal void SetMonotonicMode(int monotonicity)
            {
                m_mono = monotonicity;
            }

            private bool isMonotonicX()
            {
                return ((m_mono == MonotonicX) || (m_mono == MonotonicXY));
            }

            private bool isMonotonicY()
            {
                return ((m_mono == MonotonicY) || (m_mono == MonotonicXY));
            }

            //
            // Add a point to the point list and record its data item index
            //
            internal override void AddPoint(double x1, double y1, int itemIndex)
            {
                base.AddPoint(x1, y1, itemIndex);
                // Each point the base call appends is tagged with itemIndex, keeping m_dataIndex
                // aligned with Points.
                while (m_dataIndex.Count < Points.Count)
                    m_dataIndex.Add(itemIndex);
            }

            //
            // Apply the offset and build the spline
            //
            internal override void SetOffset(int leftx, int topy, int rightx, int bottomy)
            {
                base.SetOffset(leftx, topy, rightx, bottomy);

                // makeSpline must follow the base call, because it replaces Points with curve
                // points computed from the offset coordinates.
                makeSpline();
            }

            //
            // Get the position on the curve half way along its length between the two given
            // point positions.
            //
            internal double FindParameterAtLength(int itemPos, int intervalPos)
            {
                // Argument order does not matter. The result is the fractional Points index at
                // half the polyline length between the two positions. For example, segments of
                // length 2 (3 to 4) and 6 (4 to 5) give mid 4. The first segment leaves 2, which
                // is reached one third along the second, giving 4.333.
                if (itemPos > intervalPos)
                    MathUtil.Swap<int>(ref itemPos, ref intervalPos);
                if (itemPos == intervalPos)
                    return itemPos;
                else if (itemPos + 1 == intervalPos)
                    return ((double)(itemPos + intervalPos)) / 2;

                double totalDistance = 0;
                for (int i = itemPos; i < intervalPos; ++i)
                {
                    LineLayer.LinePoint p = Points[i];
                    LineLayer.LinePoint q = Points[i + 1];
                    double tmp1 = q.X - p.X;
                    double tmp2 = q.Y - p.Y;
                    totalDistance += Math.Sqrt(tmp1 * tmp1 + tmp2 * tmp2);
                }

                // Coincident points have no length, so the lower position is returned.
                if (totalDistance == 0)
                    return itemPos;

                double mid = totalDistance / 2;
                for (int i = itemPos; i < intervalPos; ++i)
                {
                    //compute the length of the curve segment
                    LineLayer.LinePoint p = Points[i];
                    LineLayer.LinePoint q = Points[i + 1];
                    double tmp1 = q.X - p.X;
                    double tmp2 = q.Y - p.Y;
                    double distance = Math.Sqrt(tmp1 * tmp1 + tmp2 * tmp2);

                    if (distance >= mid)
                        return (i * (distance - mid) + (i + 1) * mid) / distance;

                    mid -= distance;
                }

                return intervalPos;
            }

            //
            // Replace the data points with the points on the spline curve
            //
            private void makeSpline()
            {
                // With fewer than three points, Points is left as it is and indexByItem is not
                // set, so getImageMap falls back to the base map.
                if (Points.Count < 3)
                    //too few points - Spline does not make sense
                    return;

                // The curve is clipped against the chart size plus the margin, swapped along with
                // the axes.
                rightLimit = m_layer.OwnerChart.chartWidth + maxIntegralError;
                bottomLimit = m_layer.OwnerChart.chartHeight + maxIntegralError;
                if (m_layer.SwapXY)
                {
                    double bSave = rightLimit;
                    rightLimit = bottomLimit;
                    bottomLimit = bSave;
                }

                // rawPoints is a copy, so Points can be cleared and refilled with curve points.
                LineLayer.LinePoint[] rawPoints = Points.ToArray();
                Points.Clear();

                int indexMapSize = Math.Max(m_dataIndex[0], m_dataIndex[m_dataIndex.Count - 1]);
                indexByItem = new int[indexMapSize + 1];
                MathUtil.Fill<int>(indexByItem, -1);

                // Points is rebuilt from the first raw point, then the curve of every raw segment
                // in order. The first segment has no left neighbour and the last has no right one.
                // After each segment, the item of its end point is mapped to the last curve point
                // added. With 4 raw points the segments are 0-1, 1-2 and 2-3.
                Points.Add(rawPoints[0]);
                indexByItem[m_dataIndex[0]] = Points.Count - 1;
                addCtlPoints(null, rawPoints[0], rawPoints[1], rawPoints[2]);
                indexByItem[m_dataIndex[1]] = Points.Count - 1;
                for (int i = 1; i < rawPoints.Length - 2; ++i)
                {
                    addCtlPoints(rawPoints[i - 1], rawPoints[i], rawPoints[i + 1], rawPoints[i + 2]);
                    indexByItem[m_dataIndex[i+1]] = Points.Count - 1;
                }
                addCtlPoints(rawPoints[rawPoints.Length - 3], rawPoints[rawPoints.Length - 2], rawPoints[rawPoints.Length - 1], null);
                indexByItem[m_dataIndex[rawPoints.Length - 1]] = Points.Count - 1;
            }

            //
            // Add the curve points between z1 and z2. z0 and z3 are the neighbouring points,
            // or null at the ends of the line.
            //
            private void addCtlPoints(LineLayer.LinePoint z0, LineLayer.LinePoint z1, LineLayer.LinePoint z2, LineLayer.LinePoint z3)
            {
                // A segment that is flat in a monotonic direction is drawn straight: equal x under
                // X mode, equal y under Y mode. This also keeps the weight denominators below
                // non-zero.
                if ((!isMonotonicX() || (z1.X != z2.X)) && (!isMonotonicY() || (z1.Y != z2.Y)))
                {
                    // Weights of the neighbouring segments used for the tangents at the end points
                    double cx0 = (z0 == null) ? noValue : 0.5;
                    double cx3 = (z3 == null) ? noValue : 0.5;
                    double cy0 = (z0 == null) ? noValue : 0.5;
                    double cy3 = (z3 == null) ? noValue : 0.5;

                    // Monotonic modes weight each difference by the size of the other. For
                    // differences a and b of one sign this gives the tangent 2ab/(a+b). For x
                    // values 0, 10, 40: cx0 = 10/40 = 0.25, so the tangent is 0.25*30 + 0.75*10 =
                    // 15 instead of 20.
                    if (isMonotonicX())
                    {
                        if (z0 != null)
                            cx0 = cy0 = Math.Abs(z1.X - z0.X) / (Math.Abs(z2.X - z1.X) + Math.Abs(z1.X - z0.X));
                        if (z3 != null)
                            cx3 = cy3 = Math.Abs(z2.X - z1.X) / (Math.Abs(z3.X - z2.X) + Math.Abs(z2.X - z1.X));
                    }

                    if (isMonotonicY())
                    {
                        if (z0 != null)
                            cy0 = Math.Abs(z1.Y - z0.Y) / (Math.Abs(z2.Y - z1.Y) + Math.Abs(z1.Y - z0.Y));
                        if (z3 != null)
                            cy3 = Math.Abs(z2.Y - z1.Y) / (Math.Abs(z3.Y - z2.Y) + Math.Abs(z2.Y - z1.Y));
                        // Under Y-only monotonicity the y-based weights are also used for x, so
                        // both coordinates share one set of weights.
                        if (!isMonotonicX())
                        {
                            cx0 = cy0;
                            cx3 = cy3;
                        }
                    }

                    // Compute the tangents in the x direction
                    double diff1 = 1 - m_tension;
                    double dx01 = (cx0 == noValue) ? noValue : (cx0 * (z2.X - z1.X) + (1 - cx0) * (z1.X - z0.X)) * diff1;
                    double dx23 = (cx3 == noValue) ? noValue : (cx3 * (z3.X - z2.X) + (1 - cx3) * (z2.X - z1.X)) * diff1;
                    if (dx01 == noValue)
                        dx01 = -0.5 * dx23 + 1.5 * z2.X - 1.5 * z1.X;
                    if (dx23 == noValue)
                        dx23 = -0.5 * dx01 + 1.5 * z2.X - 1.5 * z1.X;

                    // Compute the tangents in the y direction
                    double dy01 = (cy0 == noValue) ? noValue : (cy0 * (z2.Y - z1.Y) + (1 - cy0) * (z1.Y - z0.Y)) * diff1;
                    double dy23 = (cy3 == noValue) ? noValue : (cy3 * (z3.Y - z2.Y) + (1 - cy3) * (z2.Y - z1.Y)) * diff1;
                    if (dy01 == noValue)
                        dy01 = -0.5 * dy23 + 1.5 * z2.Y - 1.5 * z1.Y;
                    if (dy23 == noValue)
                        dy23 = -0.5 * dy01 + 1.5 * z2.Y - 1.5 * z1.Y;

                    // Curve points carry the start point's break flag, and the last one takes z2's
                    // own flag, so breaks still land on data points.
                    segmentGap = z1.IsBreak;

                    addCurvePoints(z1.X, z2.X, dx01, dx23, z1.Y, z2.Y, dy01, dy23, maxDepth);
                    if (Points.Count > 0)
                        Points[Points.Count - 1].IsBreak = z2.IsBreak;
                }
                else
                    Points.Add(z2);
            }

            //
            // Add the points of a curve segment, recursively splitting it into two halves until
            // it is close enough to a straight line or lies outside the plot area.
            //
            private void addCurvePoints(double x1, double x2, double dx1, double dx2, double y1, double y2, double dy1, double dy2, int curveDepth)
            {
                double xWidth = x2 - x1;
                double xCurveWidthDiff = xWidth - dx1;
                double xWidthDiff = xWidth - dx2;
                double yHeight = y2 - y1;
                double yCurveHeightDiff = yHeight - dy1;
                double yHeightDiff = yHeight - dy2;

                // Splitting stops when depth is spent, or when both tangents are within about 2
                // pixels (squared sum 4) of the chord. It also stops when all four Bezier control
                // points (the ends plus and minus tangent/3) lie beyond the same edge of the
                // extended chart. The curve stays inside the hull of those points, so such a piece
                // lies off-chart. Only the end point is emitted; the start comes from the previous
                // piece.
                if ((curveDepth <= 0)
                    || (Math.Max(xCurveWidthDiff * xCurveWidthDiff, xWidthDiff * xWidthDiff) + Math.Max(yCurveHeightDiff * yCurveHeightDiff, yHeightDiff * yHeightDiff) <= 4)
                    || (x1 < -maxIntegralError && x2 < -maxIntegralError && x1 + dx1 / 3 < -maxIntegralError && x2 - dx2 / 3 < -maxIntegralError)
                    || (y1 < -maxIntegralError && y2 < -maxIntegralError && y1 + dy1 / 3 < -maxIntegralError && y2 - dy2 / 3 < -maxIntegralError)
                    || (x1 > rightLimit && x2 > rightLimit && x1 + dx1 / 3 > rightLimit && x2 - dx2 / 3 > rightLimit)
                    || (y1 > bottomLimit && y2 > bottomLimit && y1 + dy1 / 3 > bottomLimit && y2 - dy2 / 3 > bottomLimit))
                {
                    Points.Add(new LineLayer.LinePoint(x2, y2, segmentGap));
                    return;
                }

                // Split the curve into 2 sub-curve by computing the coordinates
                // and tangents of the break point.
                double midX = (dx1 - dx2 + 4 * (x2 + x1)) / 8;
                double midDx = (-dx1 - dx2 + 6 * (x2 - x1)) / 4;
                double midY = (dy1 - dy2 + 4 * (y2 + y1)) / 8;
                double midDy = (-dy1 - dy2 + 6 * (y2 - y1)) / 4;

                // render the 2 subcurves
                addCurvePoints(x1, midX, dx1 / 2, midDx / 2, y1, midY, dy1 / 2, midDy / 2, curveDepth - 1);
                addCurvePoints(midX, x2, midDx / 2, dx2 / 2, midY, y2, midDy / 2, dy2 / 2, curveDepth - 1);
            }
        }
    }
}
