/*
 * Renders a line chart layer by first laying out each data set as pixel points and then painting
 * them, followed by symbols and data labels. layoutChart fills one PlotLine per data set with
 * those points, and in fast mode it reduces runs of points in the same pixel column to a few
 * extremes. paint draws the stored points as plain lines, as 3D ribbons with optional lighting and
 * edge outlines, or as surfaces with depth. Data sets are staggered by DepthX and DepthY divided
 * by the data set count, and layout, painting, symbol drawing and image maps each recompute this
 * offset, so they must stay in agreement. getImageMap builds clickable regions around each point
 * from segment outlines, joined outlines or polygon unions. It clips them through a cached chain
 * of four boundary clippers that feed one shared point buffer.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace ChartDirector
{
    //
    //	LineLayer base class
    //
    public class LineLayer : Layer
    {
        //
        // Half width of the hot spot
        //
        internal int hotSpotWidth = 5;
        /// <summary>
        /// Per-point size values from setSymbolScale. getSymbolSize uses them for symbol width, and
        /// formatAttr uses them for the z and zx fields. A null array, or one shorter than the
        /// data, leaves the uncovered points unscaled in that dimension.
        /// </summary>
        private double[] symbolScaleX;
        private double[] symbolScaleY;
        /// <summary>
        /// Scale type for symbolScaleX as getSymbolSize reads it: 1 converts the value from x-axis
        /// units, 2 from y-axis units, and any other value is used as pixels directly.
        /// </summary>
        private int symbolScaleTypeX;
        private int symbolScaleTypeY;
        /// <summary>
        /// Built once by getClipArea and shared by every hot-spot clip. Each clip overwrites its
        /// output buffer, so results must be copied out before the next clip, which ClipAndConvert
        /// does.
        /// </summary>
        private LineLayer.LineClipArea clipArea;
        /// <summary>
        /// Both arrays pass through FilterXValues before they are stored. A null zDataY, which the
        /// shorter overloads pass, makes getSymbolSize copy the width into the height, so symbols
        /// take the X-derived size in both dimensions.
        /// </summary>
        public virtual void  setSymbolScale(double[] zDataX, int scaleTypeX, double[] zDataY, int scaleTypeY)
        {
            symbolScaleX = FilterXValues(zDataX);
            symbolScaleTypeX = scaleTypeX;
            symbolScaleY = FilterXValues(zDataY);
            symbolScaleTypeY = scaleTypeY;
        }
        public virtual void  setSymbolScale(double[] zDataX, int scaleTypeX, double[] zDataY)
        {
            setSymbolScale(zDataX, scaleTypeX, zDataY, 0);
        }
        public virtual void  setSymbolScale(double[] zDataX, int scaleTypeX)
        {
            setSymbolScale(zDataX, scaleTypeX, null, 0);
        }
        public virtual void  setSymbolScale(double[] zDataX)
        {
            setSymbolScale(zDataX, 0, null, 0);
        }
        /// <summary>
        /// Color for segments that start at a point followed by a missing value. paint and
        /// getImageMap test for the initial value: with it, such gap segments are skipped and hot
        /// spots stop at the gap.
        /// </summary>
        internal int gapColor = unchecked((int) 0xFF000000);
        /// <summary>
        /// -1 means gap segments use the data set's own LineWidth; any other value replaces that
        /// width for gap segments only.
        /// </summary>
        private int gapLineWidth = - 1;
        public virtual void  setGapColor(int lineColor, int lineWidth)
        {
            gapColor = lineColor;
            gapLineWidth = lineWidth;
        }
        /// <summary>
        /// Passes -1 as the width, so gap segments fall back to the data set line width.
        /// </summary>
        public virtual void  setGapColor(int lineColor)
        {
            setGapColor(lineColor, - 1);
        }
        /// <summary>
        /// Stores half of the requested full width, rounded up: w = 9 or 10 gives 5, w = 1 gives 1,
        /// and zero or negative w gives 0. A value of 0 makes getImageMap use only the symbol
        /// bounding box for every point.
        /// </summary>
        public virtual void  setImageMapWidth(int w)
        {
            hotSpotWidth = Math.Max(0, (w + 1) / 2);
        }
        /// <summary>
        /// When set on a chart with depth, paint draws every segment as a DrawBar3D ribbon even
        /// without lighting. The lighting pass then takes its direction vectors from the
        /// neighbouring points instead of from the segment alone.
        /// </summary>
        internal bool isStepLine;
        /// <summary>
        /// Even when true, layoutChart merges points only if PointCount is at least three times the
        /// pixel span of the x-axis. Turning it off always adds every point.
        /// </summary>
        private bool fastLineMode = true;
        public virtual void  setFastLineMode(bool b)
        {
            fastLineMode = b;
        }
        public virtual void  setFastLineMode()
        {
            setFastLineMode(true);
        }
        /// <summary>
        /// One PlotLine per data set, indexed by data set number and created lazily by getLine.
        /// layoutChart adds points to them, and paint reads them back.
        /// </summary>
        private List<LineObj> lines = new List<LineObj>();
        /// <summary>
        /// Returns null for an index outside the data sets instead of throwing. Otherwise it
        /// appends createLineObj results until the list reaches the index, so entry i always
        /// belongs to data set i and repeated calls return the same object.
        /// </summary>
        public virtual LineObj getLine(int dataSet)
        {
            if (dataSet < 0 || dataSet >= DataSets.Count)
                return null;
            while (lines.Count <= dataSet)
                lines.Add((LineObj) createLineObj());
            return lines[dataSet];
        }
        public virtual LineObj getLine()
        {
            return getLine(0);
        }
        /// <summary>
        /// Sets DataCombineMethod to 0; the setDataCombineMethod override below ignores its
        /// argument, so this value stays in place.
        /// </summary>
        internal LineLayer()
        {
            DataCombineMethod = 0;
        }
        /// <summary>
        /// Converts every data set into pixel-space points in its PlotLine, shifted by that data
        /// set's depth offset, then passes each line to layoutLineObj. Points are either all added
        /// or merged per pixel column, depending on fast mode and point density.
        /// </summary>
        internal override void  layoutChart()
        {
            //
            // Call the method in the super class first
            //
            base.layoutChart();

            // With no data sets there is nothing to lay out, and returning here also keeps the
            // integer divisions by DataSets.Count below from dividing by zero.
            if (DataSets.Count <= 0)
                return;

            //
            // The x and y offsets between adjacent lines.
            //
            int lineXOffset = DepthX / DataSets.Count;
            // Integer division: DepthX = 10 with 3 data sets gives 3 pixels per line, so data set
            // 2 sits 6 pixels over and the leftover pixel of depth goes unused.
            int lineYOffset = DepthY / DataSets.Count;

            //
            // In rotated charts, we need to invert the offsets as they are actually advancing along the -ve x-axis
            // and -ve y axis to make the first line prominent.
            //
            if (SwapXY)
            {
                lineXOffset = - lineXOffset;
                lineYOffset = - lineYOffset;
            }

            // Read once per layout. Both branches use it to choose the source index, so on a
            // reversed axis the PlotLine receives values from the last to the first. getY handles
            // either order by checking whether Points run up or down in X.
            bool xAxisReversed = OwnerChart.xAxis().IsReversedRange();
            //
            // Prepare the points for each line
            //
            for (int i = 0; i < DataSets.Count; ++i)
            {
                // The cast relies on createLineObj returning a PlotLine; getLine cannot return
                // null here because i is within range.
                LineLayer.PlotLine currentLine = (LineLayer.PlotLine) getLine(i);

                //
                // The point offset for various depths
                //
                int xOffset = lineXOffset * i;
                // xOffset is added to pixel x and yOffset subtracted from pixel y.
                // paintSymbolsAndLabels and getImageMap apply the same signs, so symbols and hot
                // spots land on the shifted line.
                int yOffset = lineYOffset * i;

                DataSet ds = getDataSet(i);
                int noOfPoints = ChartDirector.Internal.MathUtil.ArrayLength( ds.Values);

                // If fast line mode is disabled or if datapoints are expected to be too close for it
                // to be useful, we add all the data points without doing any optimization.
                if ((! fastLineMode) || (PointCount < Math.Abs(getXCoor(OwnerChart.xAxis().getMaxValue()) -
                    getXCoor(OwnerChart.xAxis().getMinValue())) * 3))
                {
                    // Unmerged path. With an x-axis spanning 400 pixels, any PointCount below 1200
                    // lands here even in fast mode. A missing x or y stays Chart.NoValue, and
                    // AddPoint turns it into a break flag on the previous point instead of storing
                    // it.
                    for (int j = 0; j < noOfPoints; ++j)
                    {
                        // On a reversed X-Axis, the points are reversed.
                        int srcIndex = xAxisReversed ? (ds.Values.Length - j - 1) : j;

                        // Get the point from the data series
                        double yValue = ds.Values[srcIndex];
                        double xValue = getXValue(srcIndex);

                        // Convert to pixel coordinates
                        if (xValue != Chart.NoValue)
                            xValue = getExactXCoor(xValue) + xOffset;
                        if (yValue != Chart.NoValue)
                            yValue = getExactYCoor(yValue, ds.YAxis) - yOffset;
                        currentLine.AddPoint(xValue, yValue, srcIndex);
                    }
                }
                else
                {
                    //
                    // Fast line mode - merge adjacent datapoints that fall on the same horizontal pixel.
                    //

                    //
                    // minY is the minimum y value for the current horizontal pixel, minYAtX is its x coordinate.
                    // minYIndex is the data index for the data that has the minimum y pixel value. Similarly, maxXxxx is for the maximum y pixel value.
                    //
                    double minYAtX = Chart.NoValue;
                    double minY = Chart.NoValue;
                    double maxYAtX = Chart.NoValue;
                    double maxY = Chart.NoValue;
                    double firstY = Chart.NoValue;
                    double lastY = Chart.NoValue;
                    double firstYAtX = Chart.NoValue;
                    double lastYAtX = Chart.NoValue;
                    // -Int32.MaxValue marks that no point has been recorded yet. firstYIndex is
                    // also set to -1 to suppress the first point of a group, and both values fail
                    // the firstYIndex >= 0 check.
                    int minYIndex = -Int32.MaxValue;
                    int maxYIndex = -Int32.MaxValue;
                    int firstYIndex = -Int32.MaxValue;
                    int lastYIndex = -Int32.MaxValue;
                    // curX is the x pixel of the points currently being merged.
                    int curX = -Int32.MaxValue; 
                    // Runs one pass past the data. The j == noOfPoints pass feeds a missing point,
                    // which differs from every real pixel column and so flushes the last group. On
                    // a reversed axis srcIndex is -1 in that pass, but no value is read with it.
                    for (int j = 0; j <= noOfPoints; ++j)
                    {
                        // On a reversed X-Axis, the points are reversed.
                        int srcIndex = xAxisReversed ? (noOfPoints - j - 1) : j;
                        double yValue;
                        double xValue;
                        if (j == noOfPoints)
                        {
                            // Special case - add a gap at the end so that the last points are flushed
                            yValue = Chart.NoValue;
                            xValue = Chart.NoValue;
                        }
                        else
                        {
                            // Get the point from the data series
                            yValue = ds.Values[srcIndex];
                            xValue = getXValue(srcIndex);
                        }

                        // Convert to pixel coordinates
                        if (xValue != Chart.NoValue)
                            xValue = getExactXCoor(xValue) + xOffset;
                        if (yValue != Chart.NoValue)
                            yValue = getExactYCoor(yValue, ds.YAxis) - yOffset;
                        // Rounded pixel column of the point, or the -Int32.MaxValue sentinel when
                        // x or y is missing. Consecutive missing points therefore form one group,
                        // which adds a single NoValue point and so marks one break.
                        int newX = (xValue != Chart.NoValue && yValue != Chart.NoValue) ?
                            (int)ChartDirector.Internal.MathUtil.Round(xValue) : -Int32.MaxValue;

                        // Same column as the open group, so only the extremes and the latest point
                        // are tracked. Any number of points in one pixel column therefore reduce
                        // to at most four output points: first, two extremes and last.
                        if (newX == curX)
                        {
                            //
                            // Same pixel - track the extreme and the last points.
                            //
                            if (newX != -Int32.MaxValue)
                            {
                                // The comparisons are on pixel y, so max and min refer to the
                                // largest and smallest pixel coordinates, not to data values.
                                if (yValue > maxY)
                                {
                                    maxY = yValue;
                                    maxYAtX = xValue;
                                    maxYIndex = srcIndex;
                                }
                                if (yValue < minY)
                                {
                                    minY = yValue;
                                    minYAtX = xValue;
                                    minYIndex = srcIndex;
                                }
                                lastY = yValue;
                                lastYAtX = xValue;
                                lastYIndex = srcIndex;
                            }
                        }
                        else
                        {
                            //
                            // A new pixel is reached. So points at X coordinate corresponding to curX have been processed.
                            //
                            bool joinVerticalGap = ((newX != -Int32.MaxValue) && (curX != -Int32.MaxValue) &&
                                ! (Math.Abs(newX - curX) > 1));

                            //
                            // First add the first point of the previous pixel.
                            //
                            if (firstYIndex >= 0)
                                currentLine.AddPoint(firstYAtX, firstY, firstYIndex);

                            // Flushes the finished group. Example: pixel x 10.2, 10.4 and 10.1
                            // with pixel y 5, 9 and 3 all round to column 10. When column 15
                            // arrives, the line above emits (10.2, 5), and this block adds (10.4,
                            // 9) and (10.1, 3). The last point equals the minimum, so it is not
                            // repeated.
                            if (curX != -Int32.MaxValue)
                            {
                                //
                                // Order the two extreme points by their position in the data series.
                                //
                                if ((! xAxisReversed) ? minYIndex < maxYIndex : (minYIndex > maxYIndex))
                                {
                                    // After the swap, the max variables hold whichever extreme
                                    // comes first in traversal order: the lower index normally,
                                    // the higher index on a reversed axis. The two extremes are
                                    // therefore added in data order, even though their names refer
                                    // to pixel y.
                                    ChartDirector.Internal.MathUtil.Swap(ref maxYAtX, ref minYAtX);
                                    ChartDirector.Internal.MathUtil.Swap(ref maxY, ref minY);
                                    ChartDirector.Internal.MathUtil.Swap(ref maxYIndex, ref minYIndex);
                                }

                                //
                                // Add the extreme points and the last point
                                //
                                if (firstYIndex == -1 || maxYAtX != firstYAtX || maxY != firstY)
                                    currentLine.AddPoint(maxYAtX, maxY, maxYIndex);
                                // For a one-point group, first, max, min and last are the same
                                // point, so nothing beyond the first point is added. The exception
                                // is a first point suppressed by a join, which the max slot
                                // supplies through the firstYIndex == -1 test.
                                if (minYAtX != maxYAtX || minY != maxY)
                                    currentLine.AddPoint(minYAtX, minY, minYIndex);
                                // joinVerticalGap is true when the new column is at most 1 pixel
                                // away and both columns hold real points. In that case the last
                                // point here and the first point of the new column are both
                                // dropped, so the line runs from this group's extremes straight to
                                // the next group's extremes.
                                if (! joinVerticalGap)
                                {
                                    if (lastYAtX != minYAtX || lastY != minY)
                                        currentLine.AddPoint(lastYAtX, lastY, lastYIndex);
                                }
                            }

                            //
                            // Start a new pixel.
                            //
                            maxYAtX = minYAtX = lastYAtX = firstYAtX = xValue;
                            maxY = minY = lastY = firstY = yValue;
                            // The new group starts with every slot on the current point. A missing
                            // point still gets a real srcIndex here, which lets the next flush
                            // emit its NoValue first point as a break.
                            maxYIndex = minYIndex = lastYIndex = firstYIndex = srcIndex;

                            //
                            // Will not draw the first point of the current pixel if we join a vertical gap to the previous
                            // pixel, since the extreme points will be drawn anyway.
                            //
                            if (joinVerticalGap)
                                firstYIndex = -1;
                            // Assigned after the flush so that the next iteration compares against
                            // the new column.
                            curX = newX;
                        }
                    }
                }

                //
                // Layout the line with the current points
                //
                layoutLineObj(xOffset, yOffset, currentLine);
            }
        }

        /// <summary>
        /// Factory used by getLine. layoutChart and paint cast its result to PlotLine, so an
        /// override must return a PlotLine or a subclass of it.
        /// </summary>
        internal virtual LineLayer.PlotLine createLineObj()
        {
            return new LineLayer.PlotLine();
        }

        /// <summary>
        /// Records the plot origin shifted by this line's depth offset. getY adds OffsetX to its
        /// input and subtracts OffsetY from its result, so callers work in coordinates relative to
        /// that shifted origin.
        /// </summary>
        internal virtual void  layoutLineObj(int xOffset, int yOffset, LineLayer.PlotLine line)
        {
            line.SetOffset(PlotX + xOffset, PlotY - yOffset, PlotWidth, PlotHeight);
        }

        /// <summary>
        /// One stored pixel point. IsBreak on a point means the segment from it to the following
        /// point spans a missing value, and paint draws that segment with the gap color and width.
        /// </summary>
        internal class LinePoint
        {
            internal double X;
            internal double Y;
            internal bool IsBreak;
            internal LinePoint(double x, double y, bool isBreak)
            {
                X = x;
                Y = y;
                IsBreak = isBreak;
            }

            internal LinePoint(double x, double y)                : this(x, y, false)
            {
            }
        }

        /// <summary>
        /// Holds the pixel points of one data set as layoutChart built them, and answers lookups of
        /// the line's y at a given x.
        /// </summary>
        internal class PlotLine : LineObj
        {
            internal int OffsetX;
            internal int OffsetY;
            /// <summary>
            /// Binary search for the first index whose X is not less than x, or Points.Count if
            /// there is none; it assumes X ascending. Example: X = 0, 10, 20 and x = 15 returns 2.
            /// </summary>
            private int findAscending(double x)
            {
                int low = 0;
                int count = Points.Count;
                while (0 < count)
                {
                    int half = count / 2;
                    int mid = low + half;
                    if (Points[mid].X < x)
                    {
                        low = mid + 1;
                        count -= (half + 1);
                    }
                    else
                        count = half;
                }
                return low;
            }

            /// <summary>
            /// Mirror of findAscending for X descending: it returns the first index whose X is not
            /// greater than x. Example: X = 20, 10, 0 and x = 15 returns 1.
            /// </summary>
            private int findDescending(double x)
            {
                int low = 0;
                int count = Points.Count;
                while (0 < count)
                {
                    int half = count / 2;
                    int mid = low + half;
                    if (Points[mid].X > x)
                    {
                        low = mid + 1;
                        count -= (half + 1);
                    }
                    else
                        count = half;
                }
                return low;
            }

            /// <summary>
            /// Filled only through AddPoint during layout. Missing values never appear here; they
            /// survive only as IsBreak flags.
            /// </summary>
            internal List<LinePoint> Points = new List<LinePoint>();

            /// <summary>
            /// A missing x or y sets IsBreak on the last stored point. Missing values before any
            /// stored point are dropped, and several in a row just set the same flag again.
            /// </summary>
            internal virtual void  AddPoint(double x, double y, int index)
            {
                if (x == Chart.NoValue || y == Chart.NoValue)
                {
                    if (Points.Count > 0)
                        Points[Points.Count - 1].IsBreak = true;
                }
                else 
                    Points.Add(new LineLayer.LinePoint(x, y));
            }

            /// <summary>
            /// Only the origin is kept; getY uses it to convert between layer-relative and stored
            /// coordinates.
            /// </summary>
            internal virtual void  SetOffset(int x, int y, int width, int height)
            {
                OffsetX = x;
                OffsetY = y;
            }

            /// <summary>
            /// Returns the line's y at layer-relative x, or Chart.NoValue when there are no points
            /// or x lies outside them. IsVertical is set from the IsBreak flag of the point that
            /// starts the segment found.
            /// </summary>
            internal override double getY(double x)
            {
                IsVertical = false;
                if (Points.Count <= 0)
                    return Chart.NoValue;
                x += OffsetX;
                int index;
                // The order is judged from the two end points, which covers both the normal and
                // the reversed data order that layoutChart produces.
                if (Points[0].X <= Points[Points.Count - 1].X)
                    index = findAscending(x);
                else
                    index = findDescending(x);
                // x lies beyond the last point in search order, so there is no segment to
                // interpolate on.
                if (index == Points.Count)
                    return Chart.NoValue;
                LinePoint p = Points[index];
                if (p.X == x)
                {
                    IsVertical = p.IsBreak;
                    return p.Y - OffsetY;
                }
                // x lies before the first point, so no segment contains it.
                if (index == 0)
                    return Chart.NoValue;
                LinePoint prev = Points[index - 1];
                IsVertical = prev.IsBreak;
                // Linear interpolation between prev and p. Example: prev (0, 10), p (10, 30) and x
                // = 4 give ratio 0.6 and y = 0.4 * 30 + 0.6 * 10 = 18, before OffsetY is removed.
                double ratio = (p.X - x) / (p.X - prev.X);
                return (1 - ratio) * p.Y + ratio * prev.Y - OffsetY;
            }
        }

        /// <summary>
        /// Draws the lines of every data set from its stored Points, back to front, and then
        /// symbols and labels. With no depth each segment is a plain line. With depth, step lines
        /// and lit borders become 3D bars with optional edge outlines, and other lines become
        /// surfaces between the front and back edges.
        /// </summary>
        internal override void  paint()
        {
            if (DataSets.Count <= 0)
                return;

            //
            // The x and y offsets between adjacent lines.
            //
            int lineXOffset = DepthX / DataSets.Count;
            int lineYOffset = DepthY / DataSets.Count;

            // One painter, built with the per-line depth step, serves all data sets and is flushed
            // between them.
            Layer.LayerPainter painter = getPainter(lineXOffset, lineYOffset);
            // Half-brightness colors computed on first need, with -1 meaning not yet computed.
            // darkGapColor lasts for the whole paint, while the other two are reset for each data
            // set because they derive from its colors.
            int darkGapColor = - 1;
            int darkLineColor = - 1;
            int fillColor = - 1;

            // Lighting parameters
            double stiffness = 1;
            double cp1 = 0;
            double cp2 = 0;
            double cp3 = 0;

            // Get the light source parameters
            bool isLightSource = Chart.IsCylinderEffectCode(BorderLighting);
            // When BorderLighting encodes a cylinder effect, its four decoded parameters drive the
            // brightness formula used for ribbons below; otherwise brightness stays 1.
            if (isLightSource)
            {
                double[] lightSource = Chart.DecodeLightingParams(BorderLighting);
                stiffness = lightSource[0];
                cp1 = lightSource[1];
                cp2 = lightSource[2];
                cp3 = (int)lightSource[3];
            }

            //
            // In rotated charts, we need to invert the offsets as they are actually advancing along the -ve x-axis
            // and -ve y axis to make the first line prominent.
            //
            int depthX = SwapXY ?
                - lineYOffset : lineXOffset;
            // depthX and depthY form the vector from a front point to its back point, used by
            // DrawEdge and the far-side edge lines. In rotated charts the two offsets swap and
            // flip sign.
            int depthY = SwapXY ?
                - lineXOffset : lineYOffset;
            //
            // Go backwards so the lines nearer the front are drawn last.
            //
            for (int i = DataSets.Count - 1; i >= 0; --i)
            {
                DataSet ds = getDataSet(i);
                Drawing.SetColorTableEntry(ds.DataColor, unchecked((int) 0xFFFF0007));
                darkLineColor = - 1;
                fillColor = - 1;
                List<LineLayer.LinePoint> pts = ((LineLayer.PlotLine) getLine(i)).Points;
                painter.Flush();

                int segmentStart = - 1;
                // Each pass handles the segment from pts[j] to pts[j + 1], so a line with fewer
                // than two points draws nothing.
                for (int j = 0; j < pts.Count - 1; ++j)
                {
                    LineLayer.LinePoint p1 = pts[j];
                    LineLayer.LinePoint p2 = pts[j + 1];

                    //
                    // Gaps use the gap color and width. Skip segments that are not drawn.
                    //
                    int lineColor = p1.IsBreak ? gapColor : ds.DataColor;
                    // A segment whose start point has IsBreak is a gap segment. It takes gapColor,
                    // and also gapLineWidth unless that is -1.
                    int lineWidth = (p1.IsBreak && gapLineWidth != - 1) ?
                    gapLineWidth : ds.LineWidth;
                    // A zero or negative width skips the segment. A gapLineWidth of 0 therefore
                    // hides gap segments, while a gapColor other than the undrawn value still lets
                    // hot spots reach across the gap.
                    if (lineWidth <= 0)
                        continue;
                    // A gap segment in the undrawn-gap color is skipped, and the ribbon edge logic
                    // below treats the same condition as a break between runs.
                    if (p1.IsBreak && (lineColor == unchecked((int) 0xFF000000)))
                        continue;

                    // Without depth no 3D shape is needed, so shading, lighting and edges are all
                    // skipped for this segment.
                    if (lineXOffset == 0 && lineYOffset == 0)
                    {
                        //
                        // No depth - just draw the line.
                        //
                        painter.DrawLineWidth(p1.X, p1.Y, p2.X, p2.Y, lineColor, lineWidth);
                        continue;
                    }
                    // sparse is the sign of the cross product of the segment with the depth
                    // direction, inverted for rotated charts. It decides which face of the 3D
                    // shape is shaded and selects the half-brightness colors below. The same test
                    // applied to the next segment gives reverseShading.
                    bool sparse = ((p1.Y - p2.Y) * DepthX > (p2.X - p1.X) * DepthY) ^ SwapXY;

                    // Use half brightness colors for the shaded side if there is no lighting effect
                    if (sparse & !isLightSource)
                    {
                        if (p1.IsBreak)
                        {
                            if (darkGapColor == - 1)
                                darkGapColor = Drawing.halfColor(gapColor);
                            lineColor = darkGapColor;
                        }
                        else
                        {
                            if (darkLineColor == - 1)
                                darkLineColor = Drawing.halfColor(ds.DataColor);
                            lineColor = darkLineColor;
                        }
                    }

                    // Step lines and lit borders are drawn as one 3D bar per segment; every other
                    // case goes to DrawSurface.
                    if (isStepLine | isLightSource)
                    {
                        //
                        // 3D ribbon with optional lighting
                        //
                        LineLayer.LinePoint prevPre = (j > 0) ? pts[j - 1] : p1;
                        // At the ends of the line the neighbours fall back to the segment's own
                        // end points, so the first and last segments use their own direction.
                        LineLayer.LinePoint nextPost = (j < pts.Count - 2) ? pts[j + 2] : p2;
                        int edgeColor = ds.EdgeColor;

                        // 3D light source effect
                        double brightness1 = 1;
                        double brightness2 = 1;
                        if (isLightSource)
                        {
                            if (sparse)
                            {
                                // A segment on the shaded side gets only the base stiffness,
                                // without the directional terms.
                                brightness1 = stiffness;
                                brightness2 = stiffness;
                            }
                            else
                            {
                                // For step lines the two brightness values come from the
                                // directions prevPre-to-p2 and p1-to-nextPost, which take in the
                                // adjoining segments. Other lines use the segment direction for
                                // both ends.
                                double lx1 = p2.X - (isStepLine ? prevPre.X: p1.X);
                                double ly1 = p2.Y - (isStepLine ? prevPre.Y: p1.Y);
                                double lx2 = nextPost.X - p1.X;
                                double ly2 = nextPost.Y - p1.Y;
                                if (SwapXY)
                                {
                                    lx1 = - lx1;
                                    ly1 = - ly1;
                                    lx2 = - lx2;
                                    ly2 = - ly2;
                                }
                                // inner is the cosine between the direction and the (1, 1)
                                // diagonal, clamped at 0, computed as (lx + ly) / (sqrt(2) *
                                // length). Example: lx = 10, ly = 0 gives 10 / sqrt(200), about
                                // 0.707, so brightness is stiffness + cp1 * 0.707 + cp2 *
                                // 0.707^cp3.
                                double inner = Math.Max(0, lx1 + ly1) / Math.Sqrt((lx1 * lx1 + ly1 * ly1) * 2);
                                brightness1 = stiffness + cp1 * inner + cp2 *
                                    Math.Pow(inner, cp3);
                                if (isStepLine)
                                {
                                    inner = Math.Max(0, lx2 + ly2) / Math.Sqrt((lx2 * lx2 + ly2 * ly2) * 2);
                                    brightness2 = stiffness + cp1 * inner + cp2 *
                                        Math.Pow(inner, cp3);
                                }
                                else
                                {
                                    brightness2 = brightness1;
                                }
                            }
                        }

                        painter.DrawBar3D(p1.X, p1.Y, brightness1, p2.X, p2.Y, brightness2, lineColor);

                        //
                        // Sort out shading
                        //
                        bool reverseShading = ((p2.Y - nextPost.Y) * DepthX > (nextPost.X - p2.X) * DepthY) ^ SwapXY;
                        // Edges are outlined only when the data set's edge color differs from the
                        // value this code treats as not drawn. reverseShading tells whether the
                        // next segment is shaded on the other side.
                        if (edgeColor != unchecked((int) 0xFF000000))
                        {
                            // A run of outlined segments starts at the first segment or right
                            // after an undrawn gap. Its opening depth edge is drawn here, and
                            // segmentStart records where the run begins.
                            if ((j == 0) || (prevPre.IsBreak && (gapColor == unchecked((int) 0xFF000000))))
                            {
                                painter.DrawEdge(p1.X, p1.Y, p1.X + depthX, p1.Y - depthY, edgeColor);
                                segmentStart = j;
                            }

                            // The run ends at the final segment or just before an undrawn gap.
                            bool isLastSegment = (j == pts.Count - 2) || (p2.IsBreak && (gapColor == unchecked((int) 0xFF000000)));
                            // The front and back outlines of the batch from segmentStart to j are
                            // drawn when the run ends, or when the next segment is shaded on the
                            // other side.
                            if (isLastSegment || (sparse != reverseShading))
                            {
                                if (segmentStart >= 0)
                                {
                                    painter.Flush();

                                    //
                                    // Draw all the far side edges in the range first, then the near side edges,
                                    // so that the near side edges are not covered.
                                    //
                                    for (int k = segmentStart; k <= j; ++k)
                                    {
                                        LineLayer.LinePoint p3 = pts[k];
                                        LineLayer.LinePoint p4 = pts[k + 1];

                                        painter.DrawLineWidth(p3.X + depthX, p3.Y - depthY, p4.X + depthX, p4.Y - depthY, edgeColor, 1);
                                    }
                                    for (int k = segmentStart; k <= j; ++k)
                                    {
                                        LineLayer.LinePoint p3 = pts[k];
                                        LineLayer.LinePoint p4 = pts[k + 1];
                                        painter.DrawLineWidth(p3.X, p3.Y, p4.X, p4.Y, edgeColor, 1);
                                    }
                                }

                                // The next batch starts with the following segment, so a run that
                                // continues past a shading change outlines its later segments in a
                                // new batch.
                                segmentStart = j + 1;
                            }

                            if (isLastSegment)
                            {
                                // Closing depth edge at the end of the run. segmentStart = -1
                                // means no run is open until j == 0 or an undrawn gap opens a new
                                // one.
                                painter.DrawEdge(p2.X, p2.Y, p2.X + depthX, p2.Y - depthY, edgeColor);
                                segmentStart = - 1;
                            }
                        }
                    }
                    else
                    {
                        //
                        // Straight lines
                        //
                        int edgeColor = ds.EdgeColor;
                        // Surfaces on the shaded side use a half-brightness edge color, computed
                        // once per data set.
                        if (sparse)
                        {
                            if (fillColor == - 1)
                                fillColor = Drawing.halfColor(edgeColor);
                            edgeColor = fillColor;
                        }

                        //
                        // The coordinates are cast to integer and limited to 1073741823 in absolute
                        // values to avoid runtime errors.
                        // 
                        int x1 = (int)ChartDirector.Internal.MathUtil.Clamp(- 1073741823, p1.X, 1073741823);
                        int y1 = (int)ChartDirector.Internal.MathUtil.Clamp(- 1073741823, p1.Y, 1073741823);
                        int x2 = (int)ChartDirector.Internal.MathUtil.Clamp(- 1073741823, p2.X, 1073741823);
                        int y2 = (int)ChartDirector.Internal.MathUtil.Clamp(- 1073741823, p2.Y, 1073741823);
                        
                        // The clamped integer coordinates of both segment ends go to DrawSurface,
                        // together with the edge color (possibly darkened) and the line color.
                        painter.DrawSurface(x1, y1, x2, y2, edgeColor, lineColor);
                    }
                }
            }
            // Runs once, after the lines of all data sets and before symbols and labels are
            // painted.
            Drawing.ResetCanvas();

            //
            // Draw the symbols and data labels
            // 
            paintSymbolsAndLabels();
        }

        /// <summary>
        /// Returns the clickable region for one point as integer coordinates. For dataSet &lt; 0 it
        /// returns the bounding box of that point across all data sets. A point with a missing or
        /// unplottable value has no region and returns null.
        /// </summary>
        internal override int[] getImageMap(int dataSet, int dataItem)
        {
            if (dataSet >= 0)
            {
                //
                // The hot spot covers the line halfway to the neighbouring points.
                //
                DataSet ds = getDataSet(dataSet);

                double xValue = getXValue(dataItem);
                double yValue = ds.Values[dataItem];
                if ((xValue == Chart.NoValue) || (yValue == Chart.NoValue))
                    return null;

                // An Int32.MinValue from getXCoor or getYCoor is treated as an unplottable
                // coordinate, both here and for the neighbours below.
                int currentX = getXCoor(xValue);
                int currentY = getYCoor(yValue, ds.YAxis);
                if ((currentX == Int32.MinValue) || (currentY == Int32.MinValue))
                    return null;

                int prevX = currentX;
                int prevY = currentY;
                int nextX = currentX;
                int nextY = currentY;

                if (hotSpotWidth != 0)
                {
                    // Searches backwards for the nearest usable previous point. With an undrawn
                    // gap the search stops at the first missing value; with a drawn gap it skips
                    // missing values, so the hot spot follows the gap line.
                    for (int i = dataItem - 1; i >= 0; --i)
                    {
                        double prevXValue = getXValue(i);
                        double prevYValue = ds.Values[i];
                        if ((prevXValue == Chart.NoValue) || (prevYValue == Chart.NoValue))
                        {
                            //
                            // Gap in the data series. Skip it only if the gap is drawn.
                            //
                            if (gapColor == unchecked((int) 0xFF000000))
                                break;
                            else
                                continue;
                        }
                        int prevXCoor = getXCoor(prevXValue);
                        int prevYCoor = getYCoor(prevYValue, ds.YAxis);

                        if ((prevXCoor == Int32.MinValue) || (prevYCoor == Int32.MinValue))
                            break;
                        // Midpoint using integer division: current (100, 50) and previous (80, 71)
                        // give (90, 60), truncated toward zero.
                        prevX = (currentX + prevXCoor) / 2;
                        prevY = (currentY + prevYCoor) / 2;
                        break;
                    }
                    // The same search forwards for the next usable point, with the same gap rules.
                    for (int i = dataItem + 1; i < (ds.Values.Length); ++i)
                    {
                        double nextXValue = getXValue(i);
                        double nextYValue = ds.Values[i];
                        if ((nextXValue == Chart.NoValue) || (nextYValue == Chart.NoValue))
                        {
                            //
                            // Gap in the data series. Skip it only if the gap is drawn.
                            //
                            if (gapColor == unchecked((int) 0xFF000000))
                                break;
                            else
                                continue;
                        }
                        int nextXCoor = getXCoor(nextXValue);
                        int nextYCoor = getYCoor(nextYValue, ds.YAxis);

                        if ((nextXCoor == Int32.MinValue) || (nextYCoor == Int32.MinValue))
                            break;
                        nextX = (currentX + nextXCoor) / 2;
                        nextY = (currentY + nextYCoor) / 2;
                        break;
                    }
                }
                //
                // Compute the line offset of the data set
                //
                int lineXOffset = (DepthX / DataSets.Count) * dataSet;
                int lineYOffset = (DepthY / DataSets.Count) * dataSet;

                //
                // In rotated charts, we need to invert the offsets as they are actually advancing along the x-axis
                // and y axis to make the first line prominent.
                //
                if (SwapXY)
                {
                    lineXOffset = - lineXOffset;
                    lineYOffset = - lineYOffset;
                }

                currentX += lineXOffset;
                nextX += lineXOffset;
                prevX += lineXOffset;
                currentY -= lineYOffset;
                nextY -= lineYOffset;
                prevY -= lineYOffset;

                // An isolated point, or a hot-spot width of 0, gets a box around its symbol
                // instead of a region along the line.
                if ((hotSpotWidth == 0) || ((prevX == currentX) && (prevY == currentY) && (nextX == currentX) && (nextY == currentY)))
                {
                    // No lines
                    // The hot spot is the bounding box of the symbol
                    LineLayer.SymbolSize symbolSize = getSymbolSize(ds, dataItem);
                    int dotWidth = symbolSize.Width;
                    int dotHeight = symbolSize.Height;

                    // A symbol with no size falls back to a square of side 2 * hotSpotWidth. That
                    // side is 0 when hotSpotWidth is 0.
                    if (dotWidth == 0)
                        dotWidth = hotSpotWidth * 2;
                    if (dotHeight == 0)
                        dotHeight = hotSpotWidth * 2;
                    // Width and height are swapped for rotated charts because ClipRectangle later
                    // swaps x and y. Symbol offsets are added only when hotSpotWidth is 0, and are
                    // swapped in the same way.
                    if (SwapXY)
                    {
                        int tempC = dotWidth;
                        dotWidth = dotHeight;
                        dotHeight = tempC;
                        if (hotSpotWidth == 0)
                        {
                            currentY += ds.SymbolOffsetX;
                            currentX += ds.SymbolOffsetY;
                        }
                    }
                    else if (hotSpotWidth == 0)
                    {
                        currentX += ds.SymbolOffsetX;
                        currentY += ds.SymbolOffsetY;
                    }
                    // Odd sizes put the extra pixel on the right and bottom: a width of 7 spans
                    // currentX - 3 to currentX + 4.
                    return ClipRectangle(currentX - dotWidth / 2, currentY - dotHeight / 2, currentX + (dotWidth + 1) / 2, currentY + (dotHeight + 1) / 2);
                }
                else
                {
                    //
                    // With Lines
                    //

                    return makeImageMap(prevX, prevY, currentX, currentY, nextX, nextY);
                }
            }
            else
            {
                //
                // Use the bounding box of the hot spots of all data sets
                //
                int left = System.Int32.MaxValue;
                // The extremes start inverted so that the first corner found replaces them. If no
                // corner is found, left stays greater than right and null is returned.
                int bottom = System.Int32.MaxValue;
                int right = -System.Int32.MaxValue;
                int top = -System.Int32.MaxValue;
                for (int i = 0; i < DataSets.Count; ++i)
                {
                    // Data sets with no values, or too short to hold dataItem, are skipped rather
                    // than indexed out of range.
                    if ((getDataSet(i).Values != null) && (dataItem < getDataSet(i).Values.Length))
                    {
                        int[] p = getImageMap(i, dataItem);
                        if (p != null)
                        {
                            //
                            // Continually update the extremeties
                            //
                            for (int j = 0; j < p.Length; j += 2)
                            {
                                // Scans every x, y pair of the region, whether it is a rectangle
                                // or a polygon. The result is ordered left, minimum y, right,
                                // maximum y.
                                left = Math.Min(left, p[j]);
                                right = Math.Max(right, p[j]);
                                bottom = Math.Min(bottom, p[j + 1]);
                                top = Math.Max(top, p[j + 1]);
                            }
                        }
                    }
                }

                if (left > right)
                    return null;
                return new int[] {left, bottom, right, top};
            }
        }

        /// <summary>
        /// Tests if hot spot a is covered by hot spot b, allowing b to be expanded by up to the hot spot width.
        /// </summary>	
        internal override bool isAinB(int[] a, int[] b)
        {
            if (b == null)
                return false;

            // The allowed expansion is capped by hotSpotWidth and by half the smaller of the two
            // extents. Example: hotSpotWidth 5, b 4 wide and a 20 wide give min(4, 20) / 2 = 2
            // pixels of slack in x. Only the first two coordinate pairs of each array are read, as
            // opposite corners.
            int expandX = Math.Min(hotSpotWidth, Math.Min(Math.Abs(b[0] - b[2]), Math.Abs(a[0] - a[2])) / 2);
            int expandY = Math.Min(hotSpotWidth, Math.Min(Math.Abs(b[1] - b[3]), Math.Abs(a[1] - a[3])) / 2);

            return (System.Math.Min(b[0], b[2]) - expandX <= System.Math.Min(a[0], a[2])) &&
                   (System.Math.Min(b[1], b[3]) - expandY <= System.Math.Min(a[1], a[3])) &&
                   (System.Math.Max(b[0], b[2]) + expandX >= System.Math.Max(a[0], a[2])) &&
                   (System.Math.Max(b[1], b[3]) + expandY >= System.Math.Max(a[1], a[3]));
        }
        /// <summary>
        /// The z field is the X scale value for the point, or the Y scale value when no X value
        /// covers it, or else 0. zx and zy each read only their own array and also default to 0.
        /// Any other attribute, or a negative dataItem, goes to the base class.
        /// </summary>
        internal override void  formatAttr(ChartDirector.Internal.TemplateParser p, System.String attr, int dataSet, int dataItem, double v)
        {
            if (dataItem >= 0)
            {
                if (attr.Equals("z"))
                {
                    v = 0;
                    if ((symbolScaleX != null) && (symbolScaleX.Length > dataItem))
                        v = symbolScaleX[dataItem];
                    else if ((symbolScaleY != null) && (symbolScaleY.Length > dataItem))
                        v = symbolScaleY[dataItem];
                    // The passed-in v is replaced, so the field shows the symbol scale value
                    // rather than the data value.
                    p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), v));
                    return ;
                }

                if (attr.Equals("zx"))
                {
                    v = 0;
                    if ((symbolScaleX != null) && (symbolScaleX.Length > dataItem))
                        v = symbolScaleX[dataItem];
                    p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), v));
                    return ;
                }

                if (attr.Equals("zy"))
                {
                    v = 0;
                    if ((symbolScaleY != null) && (symbolScaleY.Length > dataItem))
                        v = symbolScaleY[dataItem];
                    p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), v));
                    return ;
                }
            }
            base.formatAttr(p, attr, dataSet, dataItem, v);
        }

        /// <summary>
        /// Builds the region for the path from the previous midpoint through the current point to
        /// the next midpoint. Flat charts get a widened outline; charts with depth get the swept
        /// depth face.
        /// </summary>
        internal virtual int[] makeImageMap(int x1, int y1, int x2, int y2, int x3, int y3)
        {
            if ((DepthX == 0) && (DepthY == 0))
                return makeFlatImageMap(x1, y1, x2, y2, x3, y3);
            else 
                return makeDepthImageMap(x1, y1, x2, y2, x3, y3);
        }

        /// <summary>
        /// Region around the segment from x0 toward x1, 2 * hotSpotWidth wide, extended
        /// hotSpotWidth behind x0 but not past x1. Example: (0, 0) to (20, 0) with width 5 gives
        /// corners (-5, -5), (-5, 5), (20, 5), (20, -5). A segment no longer than hotSpotWidth
        /// gives a square around x0.
        /// </summary>
        private int[] makeFlatSegmentMap(int x0, int y0, int x1, int y1)
        {
            double dx = x1 - x0;
            double dy = y1 - y0;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len <= hotSpotWidth)
            {
                return ClipRectangle(x0 - hotSpotWidth, y0 - hotSpotWidth, x0 + hotSpotWidth, y0 + hotSpotWidth);
            }
            double scale = hotSpotWidth / len;
            dx *= scale;
            dy *= scale;
            double[] polygon = new double[] {x0 - dx + dy, y0 - dy - dx, x0 - dx - dy, y0 - dy + dx, x1 - dy, y1 + dx, x1 + dy, y1 - dx};
            return ClipPolygon(polygon);
        }

        /// <summary>
        /// Builds an outline hotSpotWidth wide along the bent path x0, x1, x2, where x1 is the
        /// current point. When either half is no longer than hotSpotWidth, only the other half is
        /// used, starting from x1.
        /// </summary>
        private int[] makeFlatImageMap(int x0, int y0, int x1, int y1, int x2, int y2)
        {
            double dx1 = x1 - x0;
            double dy1 = y1 - y0;
            double len1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
            if (len1 <= hotSpotWidth)
                return makeFlatSegmentMap(x1, y1, x2, y2);
            double dx2 = x2 - x1;
            double dy2 = y2 - y1;
            double len2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
            if (len2 <= hotSpotWidth)
                return makeFlatSegmentMap(x1, y1, x0, y0);
            // The two directions become unit vectors, and their sum bisects the bend. A near-zero
            // sum means the path doubles back on itself; then only the longer half is used.
            dx1 /= len1;
            dy1 /= len1;
            dx2 /= len2;
            dy2 /= len2;
            double bisX = dx2 + dx1;
            double bisY = dy2 + dy1;
            double bisLen = Math.Sqrt(bisX * bisX + bisY * bisY);
            if (bisLen <= 1E-10)
            {
                if (len1 >= len2)
                    return makeFlatSegmentMap(x1, y1, x0, y0);
                else 
                    return makeFlatSegmentMap(x1, y1, x2, y2);
            }
            bisX /= bisLen;
            bisY /= bisLen;
            double[] points = new double[20];
            int count = 0;
            // cross is the sine of the angle between the first direction and the bisector. When it
            // is negative, all vectors are negated, which moves the first offset edge to the other
            // side so that it lies on the outer side of the bend. cross keeps its sign, hence
            // Math.Abs(cross) below.
            double cross = dx1 * bisY - dy1 * bisX;
            if (cross < 0)
            {
                dx1 = - dx1;
                dy1 = - dy1;
                dx2 = - dx2;
                dy2 = - dy2;
                bisX = - bisX;
                bisY = - bisY;
            }
            // First vertex: x0 offset sideways by hotSpotWidth on the outer side of the bend.
            points[count++] = x0 + dy1 * hotSpotWidth;
            points[count++] = y0 - dx1 * hotSpotWidth;
            double cosine = dx1 * bisX + dy1 * bisY;
            // cosine is between the first direction and the bisector, and miter = hotSpotWidth /
            // cosine is how far the outer corner lies from x1.
            double miter = cosine != 0 ? hotSpotWidth / cosine : 1E10;
            bool closeSecond;
            // A cosine of at least 0.7 means a bend of up to about 90 degrees, so a single outer
            // corner is used. Sharper bends, where that corner would move far out, get two corners
            // instead.
            if (Math.Abs(cosine) >= 0.7)
            {
                points[count++] = x1 + bisY * miter;
                points[count++] = y1 - bisX * miter;
            }
            else
            {
                // nx1, ny1 and nx2, ny2 are built from each segment's direction and the bisector,
                // both divided by the first one's length. A zero length or a zero d returns null,
                // so the point then gets no region.
                double nx1 = - dy1 + bisY;
                double ny1 = dx1 - bisX;
                double nLen = Math.Sqrt(nx1 * nx1 + ny1 * ny1);
                if (0 == nLen)
                    return null;
                nx1 /= nLen;
                ny1 /= nLen;
                double nx2 = - bisY + dy2;
                double ny2 = bisX - dx2;
                nx2 /= nLen;
                ny2 /= nLen;
                double d = bisY * ny1 + bisX * nx1;
                if (0 == d)
                    return null;
                double dist = hotSpotWidth / d;
                points[count++] = x1 + ny1 * dist;
                points[count++] = y1 - nx1 * dist;
                points[count++] = x1 + ny2 * dist;
                points[count++] = y1 - nx2 * dist;
            }
            points[count++] = x2 + dy2 * hotSpotWidth;
            points[count++] = y2 - dx2 * hotSpotWidth;
            // The inner miter point lies miter * |cross| along each segment from x1. closeFirst
            // and closeSecond test whether it falls within that segment; if not, the inner side
            // stops at reach = len / |cross| instead. Example: path (0, 0), (10, 0), (10, 10) with
            // width 5 passes both tests and yields (0, -5), (15, -5), (15, 10), (5, 10), (5, 5),
            // (0, 5).
            bool closeFirst = miter * Math.Abs(cross) <= len1;
            closeSecond = miter * Math.Abs(cross) <= len2;
            if (closeSecond)
            {
                points[count++] = x2 - dy2 * hotSpotWidth;
                points[count++] = y2 + dx2 * hotSpotWidth;
                points[count++] = x1 - bisY * miter;
                points[count++] = y1 + bisX * miter;
            }
            else
            {
                double reach = len2 / Math.Abs(cross);
                points[count++] = x1 - bisY * reach;
                points[count++] = y1 + bisX * reach;
            }
            if (closeFirst)
            {
                if (! closeSecond)
                {
                    points[count++] = x1 - bisY * miter;
                    points[count++] = y1 + bisX * miter;
                }
                points[count++] = x0 - dy1 * hotSpotWidth;
                points[count++] = y0 + dx1 * hotSpotWidth;
            }
            else if (len1 != len2)
            {
                double reach = len1 / Math.Abs(cross);
                points[count++] = x1 - bisY * reach;
                points[count++] = y1 + bisX * reach;
            }
            // At most seven vertices, 14 values, are written into the 20-value array, and count
            // tells ClipAndConvert how many are used.
            return ClipAndConvert(points, count);
        }

        /// <summary>
        /// Parallelogram swept by moving the segment one line's depth step, at least 1 pixel each
        /// way. A zero-length segment is widened by 1 pixel on each side in x so that the region
        /// has area.
        /// </summary>
        internal int[] BuildSegmentMap(int x0, int y0, int x1, int y1)
        {
            if ((x0 == x1) && (y0 == y1))
            {
                --x0;
                ++x1;
            }
            int dx = Math.Max(1, DepthX / DataSets.Count);
            int dy = Math.Max(1, DepthY / DataSets.Count);
            // Rotated charts swap the depth components and flip their signs, matching the depth
            // vector paint uses, before ClipPolygon swaps x and y.
            if (SwapXY)
            {
                int temp = dx;
                dx = - dy;
                dy = - temp;
            }
            double[] polygon = new double[] {x0, y0, x1, y1, x1 + dx, y1 - dy, x0 + dx, y0 - dy};
            return ClipPolygon(polygon);
        }

        /// <summary>
        /// Depth-chart region for the path x0, x1, x2. Repeated points reduce it to a single
        /// segment, and collinear points use the longest of the three possible segments.
        /// </summary>
        private int[] makeDepthImageMap(int x0, int y0, int x1, int y1, int x2, int y2)
        {
            if (((x0 == x1) && (y0 == y1)) || ((x1 == x2) && (y1 == y2)))
                return BuildSegmentMap(x0, y0, x2, y2);
            if ((x0 == x2) && (y0 == y2))
                return BuildSegmentMap(x0, y0, x1, y1);
            int dx;
            int dy;
            double[] polygon;
            int side2;
            // Cross-product collinearity test on integer pixels. The segment lengths are then
            // compared by Manhattan distance, computed in long.
            if (((x0 - x1) * (y1 - y2)) == ((x1 - x2) * (y0 - y1)))
            {
                //
                // The points are on a straight line, so use the longest segment.
                //
                long len02 = Math.Abs((long) x0 - (long) x2) + Math.Abs((long) y0 - (long) y2);
                long len01 = Math.Abs((long) x0 - (long) x1) + Math.Abs((long) y0 - (long) y1);
                long len12 = Math.Abs((long) x1 - (long) x2) + Math.Abs((long) y1 - (long) y2);
                if ((len02 >= len01) && (len02 >= len12))
                    return BuildSegmentMap(x0, y0, x2, y2);
                else if (len01 >= len12)
                    return BuildSegmentMap(x0, y0, x1, y1);
                else
                    return BuildSegmentMap(x1, y1, x2, y2);
            }
            dx = Math.Max(1, DepthX / DataSets.Count);
            dy = Math.Max(1, DepthY / DataSets.Count);
            if (SwapXY)
            {
                int temp = dx;
                dx = - dy;
                dy = - temp;
            }
            // side1 and side2 tell on which side of the depth direction each segment lies. When
            // the signs differ, the two parallelograms are merged with UnionPolygons; otherwise
            // one six-vertex outline of front edge, end cap, back edge and end cap covers both
            // segments.
            int side1 = ChartDirector.Internal.MathUtil.Sign((double)((y0 - y1) * dx + (x0 - x1) * dy));
            side2 = ChartDirector.Internal.MathUtil.Sign((double)((y1 - y2) * dx + (x1 - x2) * dy));
            if ((side1 * side2) < 0)
            {
                double[] poly1 = new double[] {x0, y0, x1, y1, x1 + dx, y1 - dy, x0 + dx, y0 - dy}
                ;
                double[] poly2 = new double[] {x1, y1, x2, y2, x2 + dx, y2 - dy, x1 + dx, y1 - dy}
                ;
                polygon = UnionPolygons(poly1, poly2);
            }
            else
            {
                polygon = new double[] {x0, y0, x1, y1, x2, y2, x2 + dx, y2 - dy, x1 + dx, y1 - dy, x0 + dx, y0 - dy}
                ;
            }
            return ClipPolygon(polygon);
        }

        /// <summary>
        /// Computes the turning direction of the three points (x0, y0), (x1, y1) and (x2, y2).
        /// </summary>
        private double turnDirection(double x0, double y0, double x1, double y1, double x2, double y2)
        {
            // Cross product of the edges (p0 - p1) and (p1 - p2). Positive and negative values
            // mark the two turning senses, and 0 means the points are collinear.
            return (x0 - x1) * (y1 - y2) - (x1 - x2) * (y0 - y1);
        }

        /// <summary>
        /// Computes the union of two polygons by tracing their outer boundary.
        /// </summary>
        /// <param name="poly0">The first polygon. The points are specified as (x0, y0, x1, y1, ...)</param>
        /// <param name="poly1">The second polygon. The points are specified as (x0, y0, x1, y1, ...)</param>
        internal double[] UnionPolygons(double[] poly0, double[] poly1)
        {
            // A null or empty input returns the other polygon array as it is.
            if ((poly0 == null) || (poly0.Length == 0))
                return poly1;

            if ((poly1 == null) || (poly1.Length == 0))
                return poly0;

            //
            // Start from the lowest leftmost vertex of each polygon.
            //
            int start0 = 0;
            // Finds the vertex with the smallest x, breaking ties by smallest y. Whichever
            // polygon's such vertex is further out lies on the union's boundary, and tracing
            // starts there.
            for (int i = 2; i < poly0.Length; i += 2)
            {
                if ((poly0[i] < poly0[start0]) || ((poly0[i] == poly0[start0]) && (poly0[i + 1] < poly0[start0 + 1])))
                    start0 = i;
            }
            int start1 = 0;
            for (int i = 2; i < poly1.Length; i += 2)
            {
                if ((poly1[i] < poly1[start1]) || ((poly1[i] == poly1[start1]) && (poly1[i + 1] < poly1[start1 + 1])))
                    start1 = i;
            }

            //
            // Choose the step for each polygon so that both are traversed in the same direction.
            //
            int prev0 = (start0 + poly0.Length - 2) % poly0.Length;
            int next0 = (start0 + 2) % poly0.Length;
            // The sign of the turn at each start vertex gives the polygon's orientation. A step of
            // Length - 2 walks backwards modulo Length, so both polygons are traced in the same
            // rotational sense.
            int step0 = turnDirection(poly0[prev0], poly0[prev0 + 1], poly0[start0], poly0[start0 + 1],
                poly0[next0], poly0[next0 + 1]) < 0 ? poly0.Length - 2 : 2;
            int prev1 = (start1 + poly1.Length - 2) % poly1.Length;
            int next1 = (start1 + 2) % poly1.Length;
            int step1 = turnDirection(poly1[prev1], poly1[prev1 + 1], poly1[start1], poly1[start1 + 1],
                poly1[next1], poly1[next1 + 1]) < 0 ? poly1.Length - 2 : 2;

            // Tracing begins on the polygon whose start vertex is further left, or lower on a tie,
            // because that vertex cannot lie in the other polygon's interior.
            bool startWith1 = (poly0[start0] > poly1[start1]) || ((poly0[start0] == poly1[start1]) && (poly0[start0 + 1]
                 > poly1[start1 + 1]));

            int skipEdge = - 1;
            // When both start vertices coincide, the cross product of the two first edges picks
            // which polygon to trace from. skipEdge makes the first search ignore the other
            // polygon's coincident starting edge.
            if ((poly0[start0] == poly1[start1]) && (poly0[start0 + 1] == poly1[start1 + 1]))
            {
                //
                // In the special case where both starting points are the same, pick the polygon whose
                // first edge is further out.
                //
                int n0 = (start0 + step0) % poly0.Length;
                int n1 = (start1 + step1) % poly1.Length;
                startWith1 = ((poly0[n0] - poly0[start0]) * (poly1[n1 + 1] - poly1[start1 + 1])) -
                    ((poly0[n0 + 1] - poly0[start0 + 1]) * (poly1[n1] - poly1[start1])) < 0;
                skipEdge = startWith1 ? start0 : start1;
            }

            double[] current = startWith1 ? poly1 : poly0;
            int currentIndex = startWith1 ? start1 : start0;
            double startParam = 0;
            double startX = current[currentIndex];
            double startY = current[currentIndex + 1];
            List<double> result = new List<double>();
            //
            // Limit the number of iterations in case of co-inciding vertices.
            //
            int iterCount = poly0.Length * poly1.Length;
            // The loop is capped at the product of the two array lengths, for example 64 passes
            // for two 8-value quadrilaterals, so coinciding vertices cannot make the trace run
            // forever.
            do
            {
                // Each pass walks one edge of the current polygon from parameter startParam and
                // looks for the earliest crossing with any edge of the other polygon.
                double[] other = (current == poly0) ? poly1 : poly0;
                int otherStep = (other == poly0) ? step0 : step1;
                int currentStep = (current == poly0) ? step0 : step1;
                int nextIndex = (currentIndex + currentStep) % current.Length;
                double x0 = current[currentIndex];
                double y0 = current[currentIndex + 1];
                double x1 = current[nextIndex];
                double y1 = current[nextIndex + 1];
                double maxX = Math.Max(x0, x1);
                double minX = Math.Min(x0, x1);
                double maxY = Math.Max(y0, y1);
                double minY = Math.Min(y0, y1);
                double dx = x1 - x0;
                double dy = y1 - y0;
                double bestParam = 1;
                int bestEdge = 0;
                double bestOtherParam = 0;
                for (int k = 0; k < other.Length; k += 2)
                {
                    if (k == skipEdge)
                        continue;
                    int k2 = (k + otherStep) % other.Length;
                    double ox0 = other[k];
                    double oy0 = other[k + 1];
                    double ox1 = other[k2];
                    double oy1 = other[k2 + 1];
                    // Bounding-box rejection before solving for the crossing.
                    if ((ox0 < minX) && (ox1 < minX))
                        continue;
                    if ((ox0 > maxX) && (ox1 > maxX))
                        continue;
                    if ((oy0 < minY) && (oy1 < minY))
                        continue;
                    if ((oy0 > maxY) && (oy1 > maxY))
                        continue;

                    double odx = ox1 - ox0;
                    double ody = oy1 - oy0;
                    double rx = ox0 - x0;
                    double ry = oy0 - y0;
                    double denom = dx * ody - dy * odx;
                    double t;
                    double s;
                    // Parallel edges count only when they are collinear and run in opposite
                    // directions. The crossing is then placed at the start of the current edge,
                    // and s is the other edge's parameter at that point.
                    if (denom == 0)
                    {
                        if ((ody * rx - odx * ry) != 0 || dx * odx + dy * ody >= 0)
                            continue;
                        t = 0;
                        if (Math.Abs(odx) >= Math.Abs(ody))
                            s = - rx / odx;
                        else
                            s = - ry / ody;
                    }
                    else
                    {
                        // t is the parameter along the current edge and s the parameter along the
                        // other edge, each 0 at the edge start and 1 at its end.
                        t = (ody * rx - odx * ry) / denom;
                        s = (dy * rx - dx * ry) / denom;
                    }
                    // A crossing is kept only if it lies at or after startParam, before the best
                    // one found so far, and on the other edge from its start up to but not
                    // including its end.
                    if ((t < startParam) || (t >= bestParam) || (s < 0) || (s >= 1))
                        continue;

                    // A crossing at the very start of the current edge is accepted or skipped by
                    // comparing the incoming edge with both edges, using the cross products side1
                    // and side2 and the sign of denom.
                    if (0 == t)
                    {
                        int prevIndex = (currentIndex + current.Length - currentStep) % current.Length;
                        double px = x0 - current[prevIndex];
                        double py = y0 - current[prevIndex + 1];
                        double side1 = px * dy - py * dx;
                        double side2 = px * ody - py * odx;
                        if (side1 <= 0 && side2 >= 0)
                            continue;
                        if (((side1 < 0 && side2 < 0) || (side1 > 0 && side2 > 0)) && denom >= 0)
                            continue;
                    }
                    else if (startParam == t || (0 == s && denom >= 0))
                    {
                        //
                        // The intersection coincides with the previous one.
                        //
                        continue;
                    }
                    bestParam = t;
                    bestEdge = k;
                    bestOtherParam = s;

                    //
                    // An intersection at the start of the edge cannot be improved.
                    //
                    if (0 == t)
                        break;
                }
                // On a crossing, the crossing point is added unless t is 0, and tracing moves to
                // the other polygon's edge at parameter s. skipEdge keeps the next search from
                // crossing straight back over the edge it came from.
                if (bestParam < 1)
                {
                    //
                    // There is an intersection
                    //
                    if (0 != bestParam)
                    {
                        result.Add(x0 + bestParam * dx);
                        result.Add(y0 + bestParam * dy);
                    }

                    //
                    // Continue the search on the other polygon.
                    //
                    current = other;
                    skipEdge = currentIndex;
                    currentIndex = bestEdge;
                    startParam = bestOtherParam;
                }
                else
                {
                    //
                    // No intersection. Include the whole edge in the result.
                    //
                    result.Add(current[nextIndex]);
                    result.Add(current[nextIndex + 1]);
                    skipEdge = - 1;

                    //
                    // Continue the search with the next edge of the same polygon.
                    //
                    currentIndex = nextIndex;
                    startParam = 0;
                }
            } while (0 < (--iterCount) && ((startParam != 0) || (startX != current[currentIndex]) ||
                (startY != current[currentIndex + 1])));
            // The loop ends when it is back at the start vertex with startParam 0, or when
            // iterCount runs out, in which case the outline traced so far is returned.
            return result.ToArray();
        }

        /// <summary>
        /// Ignores the requested method, so the 0 set by the constructor stays in place.
        /// </summary>
        public override void  setDataCombineMethod(int m)
        {
        }

        /// <summary>
        /// The legend entry uses the same color, line width and symbol as the painted line.
        /// </summary>
        internal override void  addLegendKey(int dataSetId)
        {
            DataSet ds = getDataSet(dataSetId);
            OwnerChart.getLegend().AddEntry(getLegendZ(dataSetId), new Layer.LegendKeyProvider(this, dataSetId
                ), ds.DataColor, ds.LineWidth, ds.getSymbol());
        }

        /// <summary>
        /// Entry with Int32.MaxValue as its first argument and no text source, but the data set's
        /// color, width and symbol.
        /// </summary>
        internal override void  addDummyKey(int dataSetId)
        {
            DataSet ds = getDataSet(dataSetId);
            OwnerChart.getLegend().AddEntry(System.Int32.MaxValue, (ChartDirector.Internal.TextSource) null, ds.DataColor, ds.LineWidth, ds.getSymbol());
        }

        /// <summary>
        /// Registers a SymbolIcon for the data set with the chart's draw area and returns the
        /// result of that registration; the icon's Render draws the legend key.
        /// </summary>
        internal override int onGetIcon(int dataSetNo)
        {
            return OwnerChart.drawArea.AddRegisteredShape(new LineLayer.SymbolIcon(getDataSet(dataSetNo)));
        }
        /// <summary>
        /// Draws each point's symbol and data label at its pixel position, back to front, using the
        /// same depth offsets as the lines.
        /// </summary>
        private void paintSymbolsAndLabels()
        {
            // The x and y offsets between adjacent lines.
            int lineXOffset = DepthX / DataSets.Count;
            int lineYOffset = DepthY / DataSets.Count;

            //
            // In rotated charts, we need to invert the offsets as they are actually advancing along the -ve x-axis
            // and -ve y axis to make the first line prominent.
            //
            if (SwapXY)
            {
                lineXOffset = - lineXOffset;
                lineYOffset = - lineYOffset;
            }
            //
            // Go backwards so the lines nearer the front are drawn last.
            //
            for (int dataSet = DataSets.Count - 1; dataSet >= 0; --dataSet)
            {
                DataSet ds = getDataSet(dataSet);
                Drawing.SetColorTableEntry(ds.DataColor, unchecked((int) 0xFFFF0007));

                DrawArea symbol = ds.getSymbol();
                if (ds.Values != null)
                {
                    // Iterates in the same order as layoutChart, starting from the last index on a
                    // reversed axis.
                    for (int j = 0; j < ds.Values.Length; ++j)
                    {
                        //
                        // The index into the data series
                        //
                        int i = OwnerChart.xAxis().IsReversedRange() ? ds.Values.Length - j - 1 : j;
                        //
                        // Compute the data label
                        //
                        TextBoxImpl label = getDataLabelStyle(dataSet, i);
                        //
                        // Get the data point
                        //
                        double yValue = ds.Values[i];
                        double xValue = getXValue(i);

                        // Points that have neither a symbol nor a label are skipped before any
                        // coordinate work.
                        if ((symbol == null) && (label == null))
                            continue;

                        //
                        // Only draw valid data points
                        //
                        if ((xValue != Chart.NoValue) && (yValue != Chart.NoValue))
                        {
                            // Pixel position plus this data set's depth offset, the same shift
                            // that layoutChart applies.
                            int xCoor = getXCoor(xValue) + dataSet * lineXOffset;
                            int yCoor = getYCoor(yValue, ds.YAxis) - dataSet * lineYOffset;

                            // Rotated charts swap the computed coordinates before the symbol
                            // offsets are applied, so SymbolOffsetX always moves along the image's
                            // x.
                            if (SwapXY)
                            {
                                int tempC = xCoor;
                                xCoor = yCoor;
                                yCoor = tempC;
                            }

                            // Adjust the point by the offset
                            xCoor += ds.SymbolOffsetX;
                            yCoor += ds.SymbolOffsetY;

                            // Paint the symbol
                            LineLayer.SymbolSize symbolSize = getSymbolSize(ds, i);
                            int width = symbolSize.Width;
                            int height = symbolSize.Height;
                            // A symbol is drawn only when both dimensions are positive;
                            // getSymbolSize returns 0 for missing scale values.
                            if ((width > 0) && (height > 0))
                                ds.SymbolStyle.Draw(Drawing, xCoor, yCoor, width, height);

                            // Draw the data labels if any
                            if (label != null)
                            {
                                // When there is a symbol, bottom-aligned labels have y reduced by
                                // half the symbol height and top-aligned labels have it increased.
                                // Left and Right alignments move x by half the width.
                                int labelPos = label.Alignment;
                                if (symbol != null)
                                {
                                    // Shift the text label by half of the symbol size
                                    switch (labelPos)
                                    {
                                        case Chart.BottomLeft:
                                        case Chart.BottomCenter:
                                        case Chart.BottomRight:
                                            yCoor -= height / 2;
                                            break;
                                        case Chart.TopLeft:
                                        case Chart.TopCenter:
                                        case Chart.TopRight:
                                            yCoor += height / 2;
                                            break;
                                    }

                                    switch (labelPos)
                                    {
                                        case Chart.Left:
                                            xCoor += width / 2;
                                            break;
                                        case Chart.Right:
                                            xCoor -= width / 2;
                                            break;
                                    }
                                }

                                // Check the plot area and adjust the text position accordingly
                                int plotAreaLeft = SwapXY ? PlotY : PlotX;
                                // In rotated charts the horizontal plot extent comes from PlotY
                                // and PlotHeight, because xCoor has already been swapped.
                                int plotAreaRight = SwapXY ? PlotY + PlotHeight : PlotX + PlotWidth;
                                // Within 1 pixel of the left edge, centred or right-aligned labels
                                // switch to left alignment. Within 2 pixels of the right edge,
                                // centred or left-aligned labels switch to right alignment. All
                                // other alignments are kept.
                                if (xCoor <= plotAreaLeft + 1)
                                {
                                    // Label too close to left side, align its left side to the point if can
                                    switch (labelPos)
                                    {
                                        case Chart.BottomCenter:
                                        case Chart.BottomRight:
                                            labelPos = Chart.BottomLeft;
                                            break;
                                        case Chart.TopCenter:
                                        case Chart.TopRight:
                                            labelPos = Chart.TopLeft;
                                            break;
                                    }
                                }
                                else if (xCoor >= plotAreaRight - 2)
                                {
                                    // Label too close to right side, align its right side to the point if can
                                    switch (labelPos)
                                    {
                                        case Chart.BottomLeft:
                                        case Chart.BottomCenter:
                                            labelPos = Chart.BottomRight;
                                            break;
                                        case Chart.TopLeft:
                                        case Chart.TopCenter:
                                            labelPos = Chart.TopRight;
                                            break;
                                    }
                                }
                                drawTextLabel(dataSet, i, yValue, label, xCoor, yCoor, labelPos);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The bounds come from the plot area's clip rectangle when it has one, and otherwise from
        /// the whole chart. They are read only on the first call.
        /// </summary>
        private LineLayer.LineClipArea getClipArea()
        {
            //
            // The clip area is cached after it is first created.
            //
            if (clipArea == null)
            {
                clipArea = new LineLayer.LineClipArea();
                int[] plotArea = OwnerChart.getPlotArea().GetClipRect();
                if (plotArea == null)
                    clipArea.SetClipBounds(0, 0, OwnerChart.getWidth(), OwnerChart.getHeight());
                else
                    clipArea.SetClipBounds(plotArea[0], plotArea[1], plotArea[2], plotArea[3]);
            }
            return clipArea;
        }

        /// <summary>
        /// The rectangle's corners are swapped for rotated charts and clamped to the clip bounds.
        /// The result is null when both corners lie beyond the same boundary.
        /// </summary>
        internal int[] ClipRectangle(int x1, int y1, int x2, int y2)
        {
            if (SwapXY)
            {
                ChartDirector.Internal.MathUtil.Swap(ref x1, ref y1);
                ChartDirector.Internal.MathUtil.Swap(ref x2, ref y2);
            }
            return getClipArea().ClipSegment(x1, y1, x2, y2);
        }

        /// <summary>
        /// A null polygon gives a null region.
        /// </summary>
        internal int[] ClipPolygon(double[] points)
        {
            if (points != null)
                return ClipAndConvert(points, points.Length);
            else
                return null;
        }
        /// <summary>
        /// For rotated charts, swaps x and y in place in the caller's array, then runs the points
        /// through the clip chain and rounds them to integers. The returned int array is separate
        /// from the shared buffer, so it stays valid after later clips.
        /// </summary>
        internal int[] ClipAndConvert(double[] points, int count)
        {
            if ((points == null) || (count == 0))
                return null;

            if (SwapXY)
            {
                //
                // Swap the x and y coordinates
                //
                for (int i = 0; i < count; i += 2)
                    ChartDirector.Internal.MathUtil.Swap(ref points[i], ref points[i + 1]);
            }
            //
            // Clip polygon
            //
            int[] arry;
            LineLayer.LineClipArea clipper = getClipArea();
            clipper.AddPoints(points, count);
            points = clipper.GetPoints();
            count = clipper.GetCount();
            arry = new int[count];
            for (int j = 0; j < count; ++j)
                arry[j] = (int)ChartDirector.Internal.MathUtil.Round(points[j]);
            return arry;
        }

        private struct SymbolSize
        {
            internal int Width;
            internal int Height;
            internal SymbolSize(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }

        /// <summary>
        /// Width comes from the X scale and height from the Y scale, each -1 when no value covers
        /// the point. After the rotated-chart swap, a missing side copies the other. With neither,
        /// the symbol's own size is used, or 0 by 0 when there is no symbol.
        /// </summary>
        private LineLayer.SymbolSize getSymbolSize(DataSet ds, int index)
        {
            //
            // The width and height of the symbol.
            //
            int width = (ChartDirector.Internal.MathUtil.ArrayLength( symbolScaleX) <= index) ?
                - 1 : getSymbolSize(ds, index, symbolScaleX[index], symbolScaleTypeX);
            int height = (ChartDirector.Internal.MathUtil.ArrayLength( symbolScaleY) <= index) ?
                - 1 : getSymbolSize(ds, index, symbolScaleY[index], symbolScaleTypeY);
            if (SwapXY)
            {
                int tempC = width;
                width = height;
                height = tempC;
            }

            if (width < 0)
                width = height;
            if (height < 0)
                height = width;
            if (width < 0)
            {
                //
                // No scaling, so use the intrinsic size of the symbol
                //
                DrawArea symbol = ds.getSymbol();
                if (symbol != null)
                {
                    width = symbol.getWidth();
                    height = symbol.getHeight();
                }
                else
                {
                    return new LineLayer.SymbolSize(0, 0);
                }
            }
            return new LineLayer.SymbolSize(width, height);
        }

        /// <summary>
        /// Converts one scale value to pixels. NoValue gives 0, type 1 treats the value as an
        /// x-axis span centred on the point, type 2 as a y-axis span, and any other type as pixels.
        /// Example: type 1, x value 10 and size 4 measure getXCoor(12) - getXCoor(8). The result is
        /// rounded and made non-negative.
        /// </summary>
        private int getSymbolSize(DataSet ds, int index, double size, int scaleType)
        {
            //
            // Get the symbol size for the value
            //
            if (Chart.NoValue == size)
                return 0;
            else if (scaleType == 1)
            {
                //
                // Size in x-axis units
                //
                double xValue = getXValue(index);
                size = getXCoor(xValue + size / 2) - getXCoor(xValue - size / 2);
            }
            else if (scaleType == 2)
            {
                //
                // Size in y-axis units
                //
                double yValue = ds.Values[index];
                size = getYCoor(yValue - size / 2, ds.YAxis) - getYCoor(yValue + size / 2, ds.YAxis);
            }
            return (int)ChartDirector.Internal.MathUtil.Round(Math.Abs(size));
        }

        /// <summary>
        /// Last stage of the clip chain; it collects output points as x, y pairs in an array that
        /// grows as needed.
        /// </summary>
        private class PointBuffer : LineLayer.IPointSink
        {
            private double[] buffer;

            private int count;

            public void  AddPoint(double x, double y)
            {
                // Starts at 64 values and doubles when full. Values arrive in pairs and lengths
                // stay even, so checking for a full buffer before each pair is enough.
                if (buffer == null)
                    buffer = new double[64];
                else if (buffer.Length == count)
                {
                    double[] newBuffer = new double[buffer.Length * 2];
                    buffer.CopyTo(newBuffer, 0);
                    buffer = newBuffer;
                }
                buffer[count++] = x;
                buffer[count++] = y;
            }

            public void  Finish()
            {
            }

            /// <summary>
            /// Flush from the clipper chain needs no work here, because the points are already
            /// stored.
            /// </summary>
            void  LineLayer.IPointSink.Flush()
            {
                this.Finish();
            }

            /// <summary>
            /// Resets the count but keeps the array, so the next clip overwrites the earlier
            /// contents.
            /// </summary>
            internal void  Reset()
            {
                count = 0;
            }

            internal double[] GetBuffer()
            {
                return buffer;
            }

            internal int GetCount()
            {
                return count;
            }
        }

        /// <summary>
        /// Clips a polygon against one vertical line, keeping the side chosen by keepGreater, and
        /// forwards the result to the next sink. With swapXY it swaps each incoming pair first, so
        /// the same x test clips against a horizontal line; the pairs it forwards stay swapped.
        /// </summary>
        private class LineClipper : LineLayer.IPointSink
        {
            private double firstX;

            private double firstY;

            private double lastX;

            private double lastY;

            private double boundary;

            private bool keepGreater;

            private bool swapXY;

            private LineLayer.IPointSink next;

            internal void  Initialize(double boundary, bool keepGreater, bool swapXY, 

                             LineLayer.IPointSink next)
            {
                this.boundary = boundary;
                this.keepGreater = keepGreater;
                this.swapXY = swapXY;
                this.next = next;
                // NaN in firstX means no point has been received yet, so the next AddPoint starts
                // a new polygon.
                firstX = double.NaN;
            }

            public void  AddPoint(double x, double y)
            {
                if (this.swapXY)
                    ChartDirector.Internal.MathUtil.Swap(ref x, ref y);
                // Each point is forwarded only when the next one arrives: a kept previous point is
                // emitted, and a boundary crossing adds the intersection. Stretches beyond the
                // boundary are thus replaced by points on it.
                if (!double.IsNaN(firstX))
                {
                    //
                    // Test which side of the boundary the points are on
                    //
                    bool lastInside = this.keepGreater ? (lastX >= this.boundary) : (lastX <= this.boundary);
                    bool inside = this.keepGreater ? (x >= this.boundary) : (x <= this.boundary);
                    if (lastInside)
                    {
                        this.next.AddPoint(lastX, lastY);
                        // Intersection y by linear interpolation at the boundary. Example:
                        // previous (0, 0), current (10, 20) and boundary 5 give ((5 - 10) * 0 + (0
                        // - 5) * 20) / (0 - 10) = 10. Skipping the case where the previous point
                        // lies on the boundary avoids emitting that point twice.
                        if ((!inside) && (lastX != this.boundary))
                            this.next.AddPoint(this.boundary, ((this.boundary - x) * lastY + (lastX - this.boundary) * y) / (lastX - x));
                    }
                    else if (inside && (x != this.boundary))
                    {
                        this.next.AddPoint(this.boundary, ((this.boundary - x) * lastY + (lastX - this.boundary) * y) / (lastX - x));
                    }
                }
                else
                {
                    //
                    // First point so far
                    //
                    firstX = this.swapXY ? y : x;
                    // The first point is stored in the caller's orientation, undoing the swap
                    // above, because FlushPending feeds it back through AddPoint, which swaps it
                    // again.
                    firstY = this.swapXY ? x : y;
                }
                lastX = x;
                lastY = y;
            }

            internal double GetBoundary()
            {
                return this.boundary;
            }

            /// <summary>
            /// Closes the polygon by replaying the first point, which emits the pending last vertex
            /// and any closing crossing. It then flushes the next stage, so every stage closes in
            /// turn. With no points received it does nothing.
            /// </summary>
            public void  FlushPending()
            {
                if (!double.IsNaN(firstX))
                {
                    this.AddPoint(firstX, firstY);
                    this.next.Flush();
                }
                firstX = double.NaN;
            }

            void  LineLayer.IPointSink.Flush()
            {
                this.FlushPending();
            }
        }

        /// <summary>
        /// Four clippers chained left, top, bottom and right into one PointBuffer. SetClipBounds
        /// must run before AddPoints, as getClipArea ensures.
        /// </summary>
        private class LineClipArea
        {
            private LineLayer.LineClipper leftClipper = new LineLayer.LineClipper();

            private LineLayer.LineClipper topClipper = new LineLayer.LineClipper();

            private LineLayer.LineClipper bottomClipper = new LineLayer.LineClipper();

            private LineLayer.LineClipper rightClipper = new LineLayer.LineClipper();

            private LineLayer.PointBuffer output = new LineLayer.PointBuffer();

            internal void  SetClipBounds(double left, double top, double right, 
                             double bottom)
            {
                // Orientation alternates along the chain: the top clipper swaps pairs to test y,
                // the bottom clipper receives them already swapped, and the right clipper swaps
                // them back before the buffer.
                leftClipper.Initialize(left, true, false, topClipper);
                topClipper.Initialize(top, true, true, bottomClipper);
                bottomClipper.Initialize(bottom, false, false, rightClipper);
                rightClipper.Initialize(right, false, true, output);
            }

            /// <summary>
            /// Clears the buffer, pushes all the points and flushes, leaving the clipped polygon in
            /// the buffer for GetPoints and GetCount.
            /// </summary>
            internal void  AddPoints(double[] points, int count)
            {
                output.Reset();
                for (int i = 0; i < count; i += 2)
                    leftClipper.AddPoint(points[i], points[i + 1]);
                leftClipper.FlushPending();
            }

            /// <summary>
            /// Clips a rectangle given by two corners without using the chain. It rejects the
            /// rectangle only when both corners lie beyond the same boundary; otherwise it clamps
            /// each corner into the bounds.
            /// </summary>
            internal int[] ClipSegment(int x1, int y1, int x2, int y2)
            {
                int left = (int) leftClipper.GetBoundary();
                int right = (int) rightClipper.GetBoundary();
                int top = (int) topClipper.GetBoundary();
                int bottom = (int) bottomClipper.GetBoundary();
                if (((x1 < left) && (x2 < left)) || ((x1 > right) && (x2 > right)) || ((y1 < top) && (y2 < top)) || ((y1 > bottom) && (y2 > bottom)))
                {
                    return null;
                }
                return new int[] {ChartDirector.Internal.MathUtil.Clamp(left, x1, right), ChartDirector.Internal.MathUtil.Clamp(top, y1, bottom), ChartDirector.Internal.MathUtil.Clamp(left, x2, right), ChartDirector.Internal.MathUtil.Clamp(top, y2, bottom)}
                ;
            }

            internal double[] GetPoints()
            {
                return output.GetBuffer();
            }

            internal int GetCount()
            {
                return output.GetCount();
            }
        }

        /// <summary>
        /// Legend icon that draws the data set's key with its color and line width, plus its symbol
        /// when there is one.
        /// </summary>
        private class SymbolIcon : Layer.LegendIconSource
        {
            internal SymbolIcon(DataSet dataSet)                : base(dataSet)
            {
            }

            internal override void  Render(DrawArea d, int x, int y)
            {
                DrawArea symbol = this.Source.getSymbol();
                this.GetLegend().DrawKey(d, x, y, this.Source.DataColor, this.Source.LineWidth, symbol
                     == null ?		(ChartDirector.Internal.DrawLayer) null : new ChartDirector.Internal.AreaTile(symbol)
                    , (TTFText) null, unchecked((int) 0xFF000000));
            }
        }

        /// <summary>
        /// Stage interface for the clip chain: points arrive one at a time, and Flush ends the
        /// current polygon.
        /// </summary>
        private interface IPointSink
        {
            void  AddPoint(double x, double y);
            void  Flush();
        }
    }
}
