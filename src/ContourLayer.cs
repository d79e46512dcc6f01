/*
 * Turns a set of z values into a per-pixel color field with contour lines. setZData stores the z
 * values. layoutChart calls buildGrid, which interpolates a z value at every pixel boundary of the
 * plot area into gridZ, then clamps those values to the z bounds and scales the color axis to
 * them. paint colors each grid pixel through the color axis and traces contours at the axis ticks
 * and marks, and postPaint draws the axis. getZAtPixel, getCrossSection and getZAtValue read
 * gridZ, so they only give values after layoutChart has run.
 */
using System;

namespace ChartDirector
{

    // ContourLayer is a class for drawing contour charts, in which the z values are interpolated
    // over the plot area and shown as colors and contour lines.

    public class ContourLayer : Layer
    {
        /// <summary>
        /// Initialize the contour layer. It is an internal method used by XYChart. 
        /// Callers should not use it directly.
        /// </summary>
        internal override void init(int layerId, XYChart c, DrawArea d, ChartDirector.Internal.NumberFormatter f)
        {
            base.init(layerId, c, d, f);

            // Create the color axis
            zColorAxis = new ColorAxis(c, d, f);
        }

        /// <summary>
        /// Sets the z values of the data points.
        /// </summary>
        public virtual void setZData(double[] zData)
        {
            // The z values go through the same FilterXValues step as the x data. The grid is
            // rebuilt from them only at the next layoutChart.
            zValues = FilterXValues(zData);
        }

        /// <summary>
        /// Sets the lower and upper bounds of the z values.
        /// </summary>
        public virtual void setZBounds(double minZ, double maxZ)
        {
            minZBound = minZ;
            maxZBound = maxZ;
            // Two markers are in use: 1.7e+308 leaves that side unbounded in layoutChart, and
            // -1.7e-100 makes it follow the z data's own minimum or maximum. Only two explicit
            // bounds are reordered, so setZBounds(10, 2) stores min 2 and max 10.
            if ((minZBound != 1.7e+308) && (maxZBound != 1.7e+308) && (minZBound != -1.7e-100) &&
                (maxZBound != -1.7e-100) && (maxZBound < minZBound))
                ChartDirector.Internal.MathUtil.Swap(ref minZBound, ref maxZBound);
        }

        public virtual void setZBounds(double minZ)
        {
            // Fixes the lower bound and gives the upper bound the -1.7e-100 marker, so layoutChart
            // uses the largest z value as the upper bound.
            setZBounds(minZ, -1.7e-100);
        }

        public virtual void setZBounds()
        {
            // Both bounds get the -1.7e-100 marker, so layoutChart clamps grid values to the range
            // of the z data.
            setZBounds(-1.7e-100, -1.7e-100);
        }

        /// <summary>
        /// Sets whether to use smooth interpolation.
        /// </summary>
        public virtual void setSmoothInterpolation(bool b)
        {
            smoothInterpolation = b;
        }

        /// <summary>
        /// Sets the colors of the major and minor contour lines.
        /// </summary>
        public virtual void setContourColor(int contourColor, int minorContourColor)
        {
            // A minor color of -1 copies the major color, and any -1 that remains leaves the
            // stored color unchanged, so setContourColor(-1) changes nothing.
            if (minorContourColor == -1)
                minorContourColor = contourColor;
            if (contourColor != -1)
                majorColor = contourColor;
            if (minorContourColor != -1)
                minorColor = minorContourColor;
        }

        public virtual void setContourColor(int contourColor)
        {
            setContourColor(contourColor, -1);
        }

        /// <summary>
        /// Sets the widths of the major and minor contour lines.
        /// </summary>
        public virtual void setContourWidth(int contourWidth, int minorContourWidth)
        {
            // A minor width of -1 copies the major width, and negative widths keep the stored
            // value. For example, setContourWidth(2) sets both widths to 2.
            if (minorContourWidth == -1)
                minorContourWidth = contourWidth;
            if (contourWidth >= 0)
                majorWidth = contourWidth;
            if (minorContourWidth >= 0)
                minorWidth = minorContourWidth;
        }

        public virtual void setContourWidth(int contourWidth)
        {
            setContourWidth(contourWidth, -1);
        }

        /// <summary>
        /// Sets whether the contours and the mark contours are traced exactly.
        /// </summary>
        public virtual void setExactContour(bool contour, bool markContour)
        {
            // In drawContours, a false flag makes TraceContour get a direction of 1, or -1 for the
            // last tick. A true flag passes 0.
            exactContour = contour;
            exactMarkContour = markContour;
        }

        public virtual void setExactContour(bool contour)
        {
            setExactContour(contour, contour);
        }

        public virtual void setExactContour()
        {
            setExactContour(true, true);
        }

        /// <summary>
        /// Sets the spacing of the contour labels.
        /// </summary>
        public virtual void setContourLabelSpacing(int labelGap, int leadGap, int minContourLen)
        {
            // labelSpacing and minContourLength are passed to ContourTracer.DrawLabels for every
            // labelled contour.
            labelSpacing = labelGap;
            labelLeadGap = leadGap;
            minContourLength = minContourLen;
        }

        // The z value of a grid point
        private double gridValue(int x, int y)
        {
            // gridZ is stored row by row, with PlotWidth+1 values per row, because it holds a
            // sample on both edges of the plot. With PlotWidth 100, point (3,2) is at index 3 +
            // 2*101 = 205.
            return gridZ[x + y * (PlotWidth + 1)];
        }

        // Whether a position relative to the plot area is inside the grid
        private bool isInGrid(double x, double y)
        {
            // The gridZ length test makes every lookup fail on an empty grid, for example when
            // buildGrid found no data.
            return ChartDirector.Internal.MathUtil.IsBetween(0d, x, PlotWidth) && ChartDirector.Internal.MathUtil.IsBetween(0d, y, PlotHeight) &&
                (ChartDirector.Internal.MathUtil.ArrayLength(gridZ) > 0);
        }

        /// <summary>
        /// Gets the z value at the given pixel.
        /// </summary>
        public virtual double getZAtPixel(int pixelX, int pixelY)
        {
            // With SwapXY, screen x runs along the grid's y direction, so the pixel is swapped
            // before it is made relative to the plot origin. Points off the grid return the
            // 1.7e+308 marker.
            if (SwapXY)
                ChartDirector.Internal.MathUtil.Swap(ref pixelX, ref pixelY);
            pixelX -= PlotX;
            pixelY -= PlotY;
            if (!isInGrid(pixelX, pixelY))
                return 1.7e+308;
            return gridValue(pixelX, pixelY);
        }

        /// <summary>
        /// Gets the z values along the line between two pixels.
        /// </summary>
        public virtual double[] getCrossSection(int x0, int y0, int x1, int y1)
        {
            // Samples one point per pixel along the longer span. The coordinates are swapped so
            // that x always steps by one. For (0,0)-(3,9) the line is steep, so x runs 0..9 with
            // yStep 1/3 and 10 values are returned.
            bool isSteep = Math.Abs(y0 - y1) > Math.Abs(x0 - x1);
            if (isSteep)
            {
                ChartDirector.Internal.MathUtil.Swap(ref x0, ref y0);
                ChartDirector.Internal.MathUtil.Swap(ref x1, ref y1);
            }

            double[] ret = new double[Math.Abs(x1 - x0) + 1];
            double xStep = ChartDirector.Internal.MathUtil.Sign(x1 - x0);
            // When both endpoints are the same pixel, xStep is 0, the division is skipped and a
            // single value is returned.
            double yStep = (xStep == 0d) ? 0d : xStep * (y1 - y0) / (x1 - x0);
            double x = x0;
            double y = y0;
            for (int i = 0; i < ret.Length; ++i)
            {
                // Swapping back is needed when exactly one of the steep swap and SwapXY applies.
                // When both apply, the two swaps cancel and the coordinates already match the
                // grid's frame.
                ret[i] = (isSteep != SwapXY) ? interpolateAt(y, x) : interpolateAt(x, y);
                x += xStep;
                y += yStep;
            }
            return ret;
        }

        /// <summary>
        /// Gets the z value at the given x and y data values.
        /// </summary>
        public virtual double getZAtValue(double x, double y)
        {
            // The y value is mapped through the y axis of the first data set, the same axis
            // buildGrid uses, so the lookup lands on the grid built from that data.
            return interpolateAt(getExactXCoor(x), getExactYCoor(y, ResolveAxis(getDataSet(0).YAxis)));
        }

        // Interpolates the z value at a pixel position
        private double interpolateAt(double x, double y)
        {
            // Works in fractional plot-relative pixels. Any position that cannot be resolved gives
            // the 1.7e+308 marker.
            x -= PlotX;
            y -= PlotY;
            if (!isInGrid(x, y))
            {
                // Allow for rounding errors at the edges
                if ((x < 0d) && (x >= -0.001))
                    x = 0d;
                else if ((x > PlotWidth) && (x <= PlotWidth + 0.001))
                    x = PlotWidth;
                if ((y < 0d) && (y >= -0.001))
                    y = 0d;
                else if ((y > PlotHeight) && (y <= PlotHeight + 0.001))
                    y = PlotHeight;
                // Positions more than 0.001 pixel outside the plot still fail here and yield the
                // marker.
                if (!isInGrid(x, y))
                    return 1.7e+308;
            }

            // (ix,iy) is the top-left grid point of the enclosing cell, and fx and fy, each in
            // [0,1), give the position inside that cell.
            int ix = (int)Math.Floor(x);
            int iy = (int)Math.Floor(y);
            double fx = x - ix;
            double fy = y - iy;
            double z00 = gridValue(ix, iy);
            // An exact grid point returns its stored value directly, so the right or bottom edge
            // never needs neighbours beyond the grid.
            if ((fx == 0d) && (fy == 0d))
                return z00;

            // On the last column or row the neighbours do not exist. They are treated as missing,
            // which also keeps gridValue from reading past the end of the row.
            double z10 = (ix >= PlotWidth) ? 1.7e+308 : gridValue(ix + 1, iy);
            double z01 = (iy >= PlotHeight) ? 1.7e+308 : gridValue(ix, iy + 1);
            double z11 = ((ix >= PlotWidth) || (iy >= PlotHeight)) ? 1.7e+308 : gridValue(ix + 1, iy + 1);

            // Keep only the corners that have values
            int[] corners = new int[] { 0, 1, 2, 3 };
            // The compaction keeps corner order. Corner k sits at x offset k%2 and y offset k/2,
            // so 0 is (0,0), 1 is (1,0), 2 is (0,1) and 3 is (1,1).
            double[] values = new double[] { z00, z10, z01, z11 };
            int count = 0;
            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i] != 1.7e+308)
                {
                    values[count] = values[i];
                    corners[count++] = corners[i];
                }
            }

            // Bilinear interpolation
            if (count == 4)
                return fx * fy * (z00 - z01 - z10 + z11) + fx * (z10 - z00) + fy * (z01 - z00) + z00;

            // Interpolation within a triangle
            if (count == 3)
            {
                // Barycentric weights over the three corners that have values. If z01 is missing
                // (corners 0, 1, 3), det is 1, and at fx=0.5, fy=0.25 the weights are w0=0.5,
                // w1=0.25, w2=0.25.
                double x0 = corners[0] % 2;
                double x1 = corners[1] % 2;
                double x2 = corners[2] % 2;
                double y0 = corners[0] / 2;
                double y1 = corners[1] / 2;
                double y2 = corners[2] / 2;
                double det = (y1 - y2) * (x0 - x2) + (x2 - x1) * (y0 - y2);
                double w0 = ((y1 - y2) * (fx - x2) + (x2 - x1) * (fy - y2)) / det;
                double w1 = ((y2 - y0) * (fx - x2) + (x0 - x2) * (fy - y2)) / det;
                double w2 = 1d - w0 - w1;
                // A negative weight means the point lies in the missing corner's half of the cell,
                // where no value is defined.
                if ((w0 < 0d) || (w1 < 0d) || (w2 < 0d))
                    return 1.7e+308;
                return w0 * values[0] + w1 * values[1] + w2 * values[2];
            }

            // Interpolation along an edge
            if (count == 2)
            {
                // With two corners, a value exists only on the top edge (corners 0 and 1, with fy
                // 0) or the left edge (corners 0 and 2, with fx 0). Other pairs fall through to
                // the marker.
                if ((corners[0] == 0) && (corners[1] == 1) && (fy == 0d))
                    return values[0] * (1d - fx) + values[1] * fx;
                if ((corners[0] == 0) && (corners[1] == 2) && (fx == 0d))
                    return values[0] * (1d - fy) + values[1] * fy;
            }

            if ((count == 1) && (fx == 0d) && (fy == 0d))
                return values[0];

            return 1.7e+308;
        }

        /// <summary>
        /// Positions the color axis that synchronizes with the contour layer.
        /// </summary>
        public virtual ColorAxis setColorAxis(int x, int y, int alignment, int length, int orientation)
        {
            // Returns the same object as colorAxis(), so callers can go on configuring it.
            ColorAxis axis = colorAxis();
            axis.setAxisPos(x, y, alignment);
            axis.setLength(length);
            axis.SetAlignmentCode(orientation);
            return axis;
        }

        /// <summary>
        /// Obtains the color axis object that synchronizes with this layer.
        /// </summary>
        public virtual ColorAxis colorAxis()
        {
            return zColorAxis;
        }

        //
        // Overrides method in Chart
        //
        internal override void layoutChart()
        {
            // buildGrid runs after the base layout and sizes gridZ from PlotWidth and PlotHeight.
            base.layoutChart();

            buildGrid();
            gridMaxZ = ArrayMath.MaxOf(gridZ);
            gridMinZ = ArrayMath.MinOf(gridZ);

            bool isFlat = false;
            // Bounds are applied only when the grid extremes form a range, that is, when the
            // maximum is not below the minimum.
            if (gridMaxZ >= gridMinZ)
            {
                // Apply the z bounds
                double upper = 1.69e+308;
                // The ±1.69e+308 defaults act as "no bound", and explicit bounds are held inside
                // them. With setZBounds(0), lower is 0 and upper is the largest z value.
                double lower = -1.69e+308;
                if (maxZBound != 1.7e+308)
                    upper = (maxZBound == -1.7e-100) ? ArrayMath.MaxOf(zValues) : Math.Max(-1.69e+308, maxZBound);
                if (minZBound != 1.7e+308)
                    lower = (minZBound == -1.7e-100) ? ArrayMath.MinOf(zValues) : Math.Min(1.69e+308, minZBound);
                // An inverted pair gives way to the explicit side. With an explicit lower bound of
                // 50 and a data maximum of 40, upper becomes 50. When the upper bound is explicit,
                // lower is set to it instead.
                if (upper < lower)
                {
                    if (maxZBound == -1.7e-100)
                        upper = lower;
                    else
                        lower = upper;
                }

                // Cells are rewritten only if some value lies outside the bounds, and cells
                // holding the 1.7e+308 marker are skipped, so missing areas stay uncolored.
                if ((gridMaxZ > upper) || (gridMinZ < lower))
                {
                    for (int i = 0; i < gridZ.Length; ++i)
                    {
                        double z = gridZ[i];
                        if (z != 1.7e+308)
                        {
                            if (z > upper)
                                gridZ[i] = upper;
                            else if (z < lower)
                                gridZ[i] = lower;
                        }
                    }
                    // If clamping collapses the grid to one value, the axis is scaled to the full
                    // bounds instead of to a zero-width range. With bounds 0..100 and every value
                    // at 120, gridMinZ and gridMaxZ both become 100 and the axis spans 0..100.
                    gridMinZ = ChartDirector.Internal.MathUtil.Clamp(lower, gridMinZ, upper);
                    gridMaxZ = ChartDirector.Internal.MathUtil.Clamp(lower, gridMaxZ, upper);
                    isFlat = gridMinZ == gridMaxZ;
                    if (isFlat)
                        colorAxis().RefreshLabels(lower, upper);
                }
            }

            if (!isFlat)
                colorAxis().RefreshLabels(gridMinZ, gridMaxZ);
            colorAxis().SyncFromParent();
        }

        // Interpolates the data into a z value for each pixel of the plot area
        private void buildGrid()
        {
            // The early returns leave gridZ as it was.
            DataSet dataSet = getDataSet(0);
            if (dataSet == null)
                return;

            double[] yValues = dataSet.Values;
            if ((ChartDirector.Internal.MathUtil.ArrayLength(yValues) == 0) || (ChartDirector.Internal.MathUtil.ArrayLength(zValues) == 0))
                return;

            ChartDirector.Internal.ImageMapUtil.a(ref XValues, ref yValues, ref zValues);
            // The grid starts with every point set to the 1.7e+308 marker, and the interpolators
            // fill in only the points they can reach.
            gridZ = new double[(PlotWidth + 1) * (PlotHeight + 1)];
            ChartDirector.Internal.MathUtil.Fill(gridZ, 1.7e+308);

            //
            // Scattered data points
            //
            if ((long)ChartDirector.Internal.MathUtil.ArrayLength(XValues) * (long)yValues.Length > zValues.Length)
            {
                // Only the first count entries are used, where count is the shortest array length,
                // and any triple with a marker value is dropped.
                int count = Math.Min(XValues.Length, Math.Min(yValues.Length, zValues.Length));
                int[] xs = new int[count];
                int[] ys = new int[count];
                double[] zs = new double[count];
                int pointCount = 0;
                for (int i = 0; i < count; ++i)
                {
                    if ((XValues[i] != 1.7e+308) && (yValues[i] != 1.7e+308) && (zValues[i] != 1.7e+308))
                    {
                        // Positions are kept as integers in 1/16-pixel units relative to the plot
                        // origin. A point at PlotX+12.34 becomes Round(197.44) = 197, and the 16
                        // passed to Interpolate matches this scale.
                        xs[pointCount] = (int)Math.Round(16d * (getExactXCoor(XValues[i]) - PlotX));
                        ys[pointCount] = (int)Math.Round(16d * (getExactYCoor(yValues[i], dataSet.YAxis) - PlotY));
                        zs[pointCount] = zValues[i];
                        ++pointCount;
                    }
                }
                ChartDirector.Internal.Triangulator triangulator = new ChartDirector.Internal.Triangulator(xs, ys, pointCount);
                triangulator.Interpolate(zs, gridZ, PlotWidth + 1, 16, smoothInterpolation);
                return;
            }

            //
            // Grid data points
            //
            bool noXData = ChartDirector.Internal.MathUtil.ArrayLength(XValues) == 0;
            // Without x data, the columns sit at x = 0..n-1 and their count comes from the z
            // length. Five y values and 20 z values give 4 columns. Integer division drops any
            // leftover z values.
            int xCount = noXData ? zValues.Length / yValues.Length : XValues.Length;
            int yCount = (xCount == 0) ? 0 : Math.Min(yValues.Length, zValues.Length / xCount);
            if ((xCount == 0) || (yCount == 0))
                return;

            int[] xCoords = new int[xCount];
            int[] yCoords = new int[yCount];
            bool hasMissing = false;
            for (int i = 0; i < xCount; ++i)
            {
                double x = noXData ? i : XValues[i];
                if (x != 1.7e+308)
                    xCoords[i] = (int)Math.Round(16d * (getExactXCoor(x) - PlotX));
                else
                {
                    hasMissing = true;
                    // This value marks a coordinate whose x or y data is missing, so its whole
                    // column or row is skipped later.
                    xCoords[i] = -2147483647;
                }
            }
            for (int i = 0; i < yCount; ++i)
            {
                if (yValues[i] != 1.7e+308)
                    yCoords[i] = (int)Math.Round(16d * (getExactYCoor(yValues[i], dataSet.YAxis) - PlotY));
                else
                {
                    hasMissing = true;
                    yCoords[i] = -2147483647;
                }
            }

            int cellCount = xCount * yCount;
            // z values are laid out row by row, at yi*xCount+xi, and are scanned only if the
            // coordinates were all present.
            if (!hasMissing)
            {
                for (int i = 0; i < cellCount; ++i)
                {
                    if (zValues[i] == 1.7e+308)
                    {
                        hasMissing = true;
                        break;
                    }
                }
            }

            // Grids with missing or unordered points are treated as scattered points
            if (hasMissing || !isMonotonic(XValues) || !isMonotonic(yValues))
            {
                int[] xs = new int[cellCount];
                int[] ys = new int[cellCount];
                double[] zs = new double[cellCount];
                int pointCount = 0;
                // Only rows and columns with coordinates, and cells with a z value, become points
                // for the triangulator.
                for (int yi = 0; yi < yCount; ++yi)
                {
                    if (yCoords[yi] != -2147483647)
                    {
                        int rowStart = yi * xCount;
                        for (int xi = 0; xi < xCount; ++xi)
                        {
                            if ((xCoords[xi] != -2147483647) && (zValues[rowStart + xi] != 1.7e+308))
                            {
                                xs[pointCount] = xCoords[xi];
                                ys[pointCount] = yCoords[yi];
                                zs[pointCount] = zValues[rowStart + xi];
                                ++pointCount;
                            }
                        }
                    }
                }
                ChartDirector.Internal.Triangulator triangulator = new ChartDirector.Internal.Triangulator(xs, ys, pointCount);
                triangulator.Interpolate(zs, gridZ, PlotWidth + 1, 16, smoothInterpolation);
                return;
            }

            // A complete grid with ordered axes goes to the curve interpolator, which takes the
            // 1/16-pixel row and column positions directly.
            ChartDirector.Internal.CurveInterpolator interpolator = new ChartDirector.Internal.CurveInterpolator();
            interpolator.Interpolate(xCoords, yCoords, zValues, gridZ, PlotWidth + 1, 16, smoothInterpolation);
        }

        //
        // Overrides method in Chart
        //
        internal override void paint()
        {
            // Without data the layer draws nothing. Otherwise gridZ is expected to have been built
            // by layoutChart.
            if ((PointCount <= 0) || (zValues == null) || (zValues.Length == 0))
                return;

            //
            // Convert the z values to colors and draw them
            //
            ColorAxis axis = colorAxis();
            // Colors start at -16777216 before updateColors fills them from gridZ. With SwapXY,
            // each pixel row is PlotHeight+1 wide and starts at (PlotY, PlotX), matching the swap
            // flag given to updateColors.
            int[] colors = new int[gridZ.Length];
            ChartDirector.Internal.MathUtil.Fill(colors, -16777216);
            axis.updateColors(colors, gridZ, PlotWidth + 1, SwapXY);
            Drawing.DrawPixelRows(colors, (SwapXY ? PlotHeight : PlotWidth) + 1, SwapXY ? PlotY : PlotX, SwapXY ? PlotX : PlotY);

            //
            // Draw the contour lines
            //
            drawContours();
        }

        //
        // Overrides method in Chart
        //
        internal override void postPaint()
        {
            //
            // Draw the color axis
            //
            colorAxis().RenderAxis();
        }

        //
        // Overrides method in Chart
        //
        internal override int[] getImageMap(int dataSet, int dataItem)
        {
            // The layer gives no image map regions for any data item.
            return null;
        }

        // Whether the values are in ascending or descending order
        private bool isMonotonic(double[] values)
        {
            // The direction comes from comparing the first and last values, and equal neighbours
            // are allowed. {1,2,2,5} passes, while {3,1,2} is read as descending and fails at 1 <
            // 2.
            if ((values == null) || (values.Length < 2))
                return true;

            bool isAscending = values[0] <= values[values.Length - 1];
            for (int i = 1; i < values.Length; ++i)
            {
                if (isAscending)
                {
                    if (values[i - 1] > values[i])
                        return false;
                }
                else if (values[i - 1] < values[i])
                    return false;
            }
            return true;
        }

        private void drawContours()
        {
            ColorAxis axis = colorAxis();
            // Marks are counted by probing GetMarkAt with rising indexes until it returns null.
            int markCount = 0;
            while (colorAxis().GetMarkAt(markCount) != null)
                ++markCount;

            double[] markValues = new double[markCount];
            // Tracing is skipped entirely unless some major or minor line has a color other than
            // -16777216 and a positive width, or some mark with a line lies inside the grid's z
            // range.
            bool hasLines = ((majorColor != -16777216) && (majorWidth > 0)) || ((minorColor != -16777216) && (minorWidth > 0));
            for (int i = 0; i < markCount; ++i)
            {
                Mark mark = axis.GetMarkAt(i);
                hasLines = hasLines || (mark.HasLine() && ChartDirector.Internal.MathUtil.IsBetween(gridMinZ, mark.value, gridMaxZ));
                markValues[i] = mark.value;
            }

            if (hasLines)
            {
                ChartDirector.Internal.ContourTracer tracer = new ChartDirector.Internal.ContourTracer(gridZ, PlotWidth + 1);

                // Clip to the plot area
                int[] clip = Drawing.GetClipRect();
                // Contours are clipped to the intersection of the current clip and the plot area,
                // with axes swapped under SwapXY. The original clip is restored at the end.
                if (SwapXY)
                    Drawing.setClipRect(Math.Max(clip[0], PlotY), Math.Max(clip[1], PlotX),
                        Math.Min(clip[2], PlotY + PlotHeight - 1), Math.Min(clip[3], PlotX + PlotWidth - 1));
                else
                    Drawing.setClipRect(Math.Max(clip[0], PlotX), Math.Max(clip[1], PlotY),
                        Math.Min(clip[2], PlotX + PlotWidth - 1), Math.Min(clip[3], PlotY + PlotHeight - 1));

                //
                // Contours at the axis ticks
                //
                object[] ticks = axis.GetTickValuesWithFlags();
                double[] tickValues = (double[])ticks[0];
                bool[] isMinor = (bool[])ticks[1];
                TextBoxImpl labelStyle = getDataLabelStyle(0, -1);
                // With no label style the contours are drawn as plain polylines. A style with
                // empty text falls back to the "{label}" template.
                string labelFormat = (labelStyle == null) ? null :
                    (ChartDirector.Internal.MathUtil.IsNullOrEmpty(labelStyle.Text) ? "{label}" : labelStyle.Text);
                ChartDirector.Internal.TemplateParser parser = new ChartDirector.Internal.TemplateParser("", 0);
                for (int i = 0; i < tickValues.Length; ++i)
                {
                    double level = tickValues[i];
                    bool minor = isMinor[i];
                    int color = minor ? minorColor : majorColor;
                    int width = minor ? minorWidth : majorWidth;
                    // A tick that equals a mark value is left to the mark loop, so that level is
                    // not drawn twice.
                    if ((Array.IndexOf(markValues, level) == -1) && (color != -16777216) && (width > 0))
                    {
                        // Table entry -65529 is set to the axis color of each level before that
                        // level is drawn.
                        Drawing.SetColorTableEntry(axis.getColor(level), -65529);
                        int direction = 0;
                        if (!exactContour)
                            direction = (i == tickValues.Length - 1) ? -1 : 1;
                        // The tolerance scales with the level, with a floor: level 200 gives
                        // 2e-13, and level 0 gives 1e-300.
                        tracer.TraceContour(level, Math.Max(1e-300, Math.Abs(level) / 1e+15), direction);
                        if (ChartDirector.Internal.MathUtil.IsNullOrEmpty(labelFormat))
                            tracer.DrawPolylines(Drawing, PlotX, PlotY, color, width, 0.33, SwapXY, false);
                        else
                        {
                            // The parser is reset for each level because formatContourLabel
                            // consumes its directives.
                            parser.Reset(labelFormat, 0);
                            tracer.DrawLabels(this, color, width, 0.33, formatContourLabel(parser, level), labelStyle, labelSpacing, minContourLength, -1d);
                        }
                    }
                }

                //
                // Contours at the axis marks
                //
                for (int i = 0; i < markCount; ++i)
                {
                    Mark mark = axis.GetMarkAt(i);
                    double level = mark.value;
                    if (mark.HasLine() && ChartDirector.Internal.MathUtil.IsBetween(gridMinZ, level, gridMaxZ))
                    {
                        Drawing.SetColorTableEntry(axis.getColor(level), -65529);
                        int direction = 0;
                        if (!exactMarkContour)
                            direction = ((tickValues.Length != 0) && (level == tickValues[tickValues.Length - 1])) ? -1 : 1;
                        tracer.TraceContour(level, Math.Max(1e-300, Math.Abs(level) / 1e+15), direction);
                        if (ChartDirector.Internal.MathUtil.IsNullOrEmpty(mark.getText()))
                            tracer.DrawPolylines(Drawing, PlotX, PlotY, mark.lineColor, mark.lineWidth, 0.33, SwapXY, false);
                        else
                            tracer.DrawLabels(this, mark.lineColor, mark.lineWidth, 0.33, mark.getText(), mark, labelSpacing, minContourLength, -1d);
                    }
                }

                // Restores the clip saved before tracing, so later drawing is not limited to the
                // plot area.
                Drawing.setClipRect(clip[0], clip[1], clip[2], clip[3]);
            }
        }

        /// <summary>
        /// The {label} directive becomes the color axis label for the value, and {value} is
        /// formatted with the directive's own format. ApplyFormat then finishes the rest of the
        /// template.
        /// </summary>
        private string formatContourLabel(ChartDirector.Internal.TemplateParser parser, double value)
        {
            string tag;
            while ((tag = parser.NextDirective()) != null)
            {
                if (tag.Equals("label"))
                    parser.ReplaceCurrentTag(colorAxis().getLabel(value));
                else if (tag.Equals("value"))
                    parser.ReplaceCurrentTag(Formatter.Format(parser.GetValue(), value));
            }
            return parser.ApplyFormat(Formatter);
        }

        //
        // Private variables
        //
        private double[] zValues;   // the z data
        private ColorAxis zColorAxis; // the color axis
        private double[] gridZ;     // the z value at each pixel
        private bool exactContour;  // whether to trace the contours exactly
        private bool exactMarkContour; // whether to trace the mark contours exactly
        /// <summary>
        /// These start inverted, so until layoutChart sets them, the mark range check in
        /// drawContours matches no level.
        /// </summary>
        private double gridMaxZ = -1.5e+308;
        private double gridMinZ = 1.5e+308;
        /// <summary>
        /// 1.7e+308 leaves a side unbounded, and this is the state until setZBounds is called.
        /// </summary>
        private double maxZBound = 1.7e+308;
        private double minZBound = 1.7e+308;
        private bool smoothInterpolation = true;
        private int majorColor = -2147483648;
        private int majorWidth = 1;
        private int minorColor = -2147483648;
        private int minorWidth = 1;
        /// <summary>
        /// Passed to DrawLabels as the spacing between contour labels.
        /// </summary>
        private int labelSpacing = 300;
        private int labelLeadGap = -1;
        private int minContourLength = -1;
    }

}
