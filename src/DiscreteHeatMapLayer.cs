using System;

namespace ChartDirector
{

    // DiscreteHeatMapLayer is a class for drawing a 2D color grid consisting of multiple colored 
    // rectangular blocks. You can use the DiscreteHeatMapLayer class to  create heat map type charts.

    public class DiscreteHeatMapLayer : Layer
    {
        /// <summary>
        /// Initialize the discrete heat map layer. It is an internal method used by XYChart. 
        /// Callers should not use it directly.
        /// </summary>
        internal override void init(int layerId, XYChart c, DrawArea d, ChartDirector.Internal.NumberFormatter f)
        {
            base.init(layerId, c, d, f);

            // Create the color axis
            zColorAxis = new ColorAxis(c, d, f);
        }

        /// <summary>
        /// Sets the values of the cells.
        /// </summary>
        /// <param name="data">The cell values, with the x index varying fastest.</param>
        internal void SetZValues(double[] data)
        {
            cellValues = FilterXValues(data);
        }

        /// <summary>
        /// Sets whether to use the color values directly as colors, or whether to use the color axis to convert
        /// the color values to colors.
        /// </summary>
        /// <param name="b">Whether to use directly coloring.</param>
        /// <remarks>
        /// <para>The color values can be:</para>
        /// <para>&#160; 1. Pixel values encoded in 24-bit 0xrrggbb format/</para>
        /// <para>&#160; 2. DataCombiner.NoValue or NaN indicating the cells should not be plotted.
        /// </para>
        /// <para> 3. Number values  that should be converted to colors via a color axis.</para>
        /// </remarks>
        public virtual void setDirectColoring(bool b)
        {
            directColoring = b;
        }

        /// <summary>
        /// Sets whether to use the color values directly as colors, or whether to use the color axis to convert
        /// the color values to colors.
        /// </summary>
        /// <remarks>
        /// <para>The color values can be:</para>
        /// <para>&#160; 1. Pixel values encoded in 24-bit 0xrrggbb format/</para>
        /// <para>&#160; 2. DataCombiner.NoValue or NaN indicating the cells should not be plotted.
        /// </para>
        /// <para> 3. Number values  that should be converted to colors via a color axis.</para>
        /// </remarks>
        public virtual void setDirectColoring()
        {
            setDirectColoring(true);
        }

        /// <summary>
        /// Sets the gap between cells.
        /// </summary>
        /// <param name="gap">The gap between adjacent cells in pixels. The default value of -1 leaves
        /// the cells unadjusted.</param>
        public virtual void setCellGap(int gap)
        {
            cellGap = gap;
        }

        /// <summary>
        /// Positions the color axis that synchronizes with the discrete heat map layer. 
        /// </summary>
        /// <param name="x">Horizontal position (pixels).</param>
        /// <param name="y">Vertical position (pixels).</param>
        /// <param name="alignment">The alignment of the axis relative to the position.</param>
        /// <param name="length">Length of the colour axis in pixels.</param>
        /// <param name="orientation">Orientation of the colour axis.</param>
        /// <returns>The color axis object.
        /// <br /><i>return</i> = the <see cref="ChartDirector.ColorAxis">ColorAxis</see> 
        /// object.</returns>
        public virtual ColorAxis setColorAxis(int x, int y, int alignment, int length, int orientation)
        {
            ColorAxis axis = colorAxis();
            axis.setAxisPos(x, y, alignment);
            axis.setLength(length);
            axis.SetAlignmentCode(orientation);
            return axis;
        }

        /// <summary>
        /// Obtains the color axis object that synchronizes with this layer.
        /// </summary>
        /// <returns>The ColorAxis object associated with this layer.
        /// <br /><i>return</i> = the <seealso cref="ChartDirector.ColorAxis">ColorAxis</seealso> 
        /// object created.</returns>
        public virtual ColorAxis colorAxis()
        {
            return zColorAxis;
        }

        //
        // Overrides method in Chart
        //
        internal override void layoutChart()
        {
            base.layoutChart();

            // The color axis is only used if not direct coloring
            if (!directColoring)
            {
                // Set the axis scale to match the data
                double maxValue = ArrayMath.MaxOf(cellValues);
                double minValue = ArrayMath.MinOf(cellValues);
                colorAxis().RefreshLabels(minValue, maxValue);

                colorAxis().SyncFromParent();
            }
        }

        //
        // Overrides method in Chart
        //
        internal override void paint()
        {
            DataSet dataSet = getDataSet(0);

            // The y-coordinates of the grid lines
            double[] yValues = dataSet?.Values;

            // The x-coordinates of the grid lines
            double[] xValues = this.XValues;
            if ((ChartDirector.Internal.MathUtil.ArrayLength(cellValues) <= 0) || (ChartDirector.Internal.MathUtil.ArrayLength(xValues) < 2) ||
                (ChartDirector.Internal.MathUtil.ArrayLength(yValues) < 2))
                return;

            //
            // Convert the grid lines to pixel coordinates
            //
            xCoords = new int[xValues.Length];
            for (int i = 0; i < xValues.Length; ++i)
                xCoords[i] = getXCoor(xValues[i]);
            yCoords = new int[yValues.Length];
            for (int i = 0; i < yValues.Length; ++i)
                yCoords[i] = getYCoor(yValues[i], dataSet.YAxis);

            //
            // Convert the colour data to native colors.
            //
            cellColors = new int[cellValues.Length];
            ChartDirector.Internal.MathUtil.Fill(cellColors, -16777216);
            if (directColoring)
                // Direct color - cells without values stay transparent
                for (int i = 0; i < cellColors.Length; ++i)
                    cellColors[i] = (cellValues[i] != 1.7E+308) ? ChartDirector.Internal.MathUtil.RoundToInt(cellValues[i]) : -16777216;
            else
                colorAxis().updateColors(cellColors, cellValues, xValues.Length - 1, false);

            //
            // Draw the rectangles.
            //
            int edgeColor = dataSet.EdgeColor;
            int lighting = BorderLighting;
            int[] rect = new int[4];
            for (int yi = 1; yi < yCoords.Length; ++yi)
                for (int i = (xCoords.Length - 1) * (yi - 1), xi = 1; (xi < xCoords.Length) && (i < cellValues.Length); ++xi, ++i)
                    if (cellValues[i] != 1.7E+308)
                    {
                        rect = getCellRect(rect, xi - 1, yi - 1);
                        int color = cellColors[i];
                        base.Drawing.SetColorTableEntry(color, -65529);
                        base.Drawing.rect(rect[0], rect[1], rect[2], rect[3], edgeColor, color, lighting);
                    }
            //
            // Display the labels.
            //
            drawLabels();
        }

        private void drawLabels()
        {
            //
            // Exit immediately if no labels
            //
            if (!HasVisibleLabel(0))
                return;

            int[] rect = new int[4];
            for (int yi = 1; yi < yCoords.Length; ++yi)
                for (int i = (xCoords.Length - 1) * (yi - 1), xi = 1; (xi < xCoords.Length) && (i < cellValues.Length); ++xi, ++i)
                    if (cellValues[i] != 1.7E+308)
                    {
                        TextBoxImpl style = getDataLabelStyle(0, i);
                        if (style == null)
                            continue; // The cell has no data labels.

                        //
                        // Align the label to the cell according to the specified alignment
                        //
                        rect = getCellRect(rect, xi - 1, yi - 1);
                        int x;
                        switch (style.Alignment)
                        {
                            // Left alignments
                            case 1:
                            case 4:
                            case 7:
                                x = System.Math.Min(rect[0], rect[2]);
                                break;

                            // Right alignments
                            case 3:
                            case 6:
                            case 9:
                                x = System.Math.Max(rect[0], rect[2]);
                                break;

                            // Center alignments
                            default:
                                x = (rect[0] + rect[2]) / 2;
                                break;
                        }

                        int y;
                        switch (style.Alignment)
                        {
                            // Bottom alignments
                            case 1:
                            case 2:
                            case 3:
                                y = System.Math.Max(rect[1], rect[3]);
                                break;

                            // Top alignments
                            case 7:
                            case 8:
                            case 9:
                                y = System.Math.Min(rect[1], rect[3]);
                                break;

                            // Center alignments
                            default:
                                y = (rect[1] + rect[3]) / 2;
                                break;
                        }

                        base.Drawing.SetColorTableEntry(cellColors[i], -65529);
                        drawTextLabel(xi - 1, yi - 1, cellValues[i], style, x, y, style.Alignment);
                    }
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
        internal override int[] getImageMap(int xIndex, int yIndex)
        {
            int xCount = ChartDirector.Internal.MathUtil.ArrayLength(xCoords) - 1;
            int yCount = ChartDirector.Internal.MathUtil.ArrayLength(yCoords) - 1;
            if ((xIndex >= 0) && (xIndex < xCount) && (yIndex >= 0) && (yIndex < yCount) &&
                (ChartDirector.Internal.MathUtil.get(cellValues, yIndex * xCount + xIndex, 1.7E+308) != 1.7E+308))
                return getCellRect(new int[4], xIndex, yIndex);
            else
                // Outside of grid
                return null;
        }

        private int[] getCellRect(int[] rect, int xIndex, int yIndex)
        {
            int left = xCoords[xIndex];
            int top = yCoords[yIndex];
            int right = xCoords[xIndex + 1];
            int bottom = yCoords[yIndex + 1];

            if (cellGap != -1)
            {
                int leadGap = (cellGap + 1) / 2;
                int xSign = ChartDirector.Internal.MathUtil.Sign(right - left);
                int ySign = ChartDirector.Internal.MathUtil.Sign(bottom - top);
                left += leadGap * xSign;
                right -= (cellGap + 1 - leadGap) * xSign;
                top += leadGap * ySign;
                bottom -= (cellGap + 1 - leadGap) * ySign;
            }

            rect[0] = left;
            rect[1] = top;
            rect[2] = right;
            rect[3] = bottom;

            return SwapXY ? ChartDirector.Internal.ImageMapUtil.b(rect) : rect;
        }

        //
        // Overrides method in Chart
        //
        internal override void formatAttr(ChartDirector.Internal.TemplateParser p, string attr, int xi, int yi, double v)
        {
            int cellIndex = yi * (XValues.Length - 1) + xi;

            if (attr.Equals("z") || attr.Equals("value"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), v));
            else if (attr.Equals("x"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), getXValue(xi)));
            else if (attr.Equals("y"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), GetDataValue(0, yi)));
            else if (attr.Equals("x2"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), getXValue(xi + 1)));
            else if (attr.Equals("xMid"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), (getXValue(xi) + getXValue(xi + 1)) / 2));
            else if (attr.Equals("xIndex"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), xi));
            else if (attr.Equals("y2"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), GetDataValue(0, yi + 1)));
            else if (attr.Equals("yMid"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), (GetDataValue(0, yi) + GetDataValue(0, yi + 1)) / 2));
            else if (attr.Equals("yIndex"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), yi));
            else if (attr.Equals("zIndex") || attr.Equals("dataItem"))
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), cellIndex));
            else if (attr.Equals("xLabel") || attr.Equals("x2Label"))
            {
                Axis axis = (attr[1] == 'L') ? OwnerChart.xAxis() : OwnerChart.xAxis2();
                string label = axis.FormatTickLabel(p.GetValue(), getXValue(xi));
                if (label == null)
                    label = axis.FormatTickLabel(p.GetValue(), (getXValue(xi) + getXValue(xi + 1)) / 2);
                p.ReplaceCurrentTag(label);
            }
            else if (attr.Equals("yLabel") || attr.Equals("y2Label"))
            {
                Axis axis = (attr[1] == 'L') ? OwnerChart.yAxis() : OwnerChart.yAxis2();
                string label = axis.FormatTickLabel(p.GetValue(), GetDataValue(0, yi));
                if (label == null)
                    label = axis.FormatTickLabel(p.GetValue(), (GetDataValue(0, yi) + GetDataValue(0, yi + 1)) / 2);
                p.ReplaceCurrentTag(label);
            }
            else
                FormatCustomAttribute(p, attr, 0, cellIndex);
        }

        internal override string getDefaultQueryString() {
            return "x={x}&y={y}&z={z}";
        }

        internal override string getDefaultDataLabel() {
            return "{z}";
        }


        internal override string onGetHTMLImageMap(string url, string extraAttr, int offsetX, int offsetY) {
            if (ChartDirector.Internal.MathUtil.ArrayLength(xCoords) <= 0)
                return "";

            //
            // Include all the cells
            //
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int[] p = new int[4];
            for (int yi = 1; yi < yCoords.Length; ++yi)
            {
                for (int xi = (xCoords.Length - 1) * (yi - 1), xi1 = 1; (xi1 < xCoords.Length) && (xi < cellValues.Length); ++xi1, ++xi)
                {
                    double v = cellValues[xi];
                    if (v != 1.7E+308)
                        ChartDirector.Internal.ImageMapUtil.a(sb, getCellRect(p, xi1 - 1, yi - 1), offsetX, offsetY, formatAttr(url, xi1 - 1, yi - 1, v, 2), formatAttr(extraAttr, xi1 - 1, yi - 1, v, 1));
                }
            }
            return sb.ToString();
        }


        //
        // Private variables
        //
        private int[] xCoords; // x coordinate array (integer)
        private int[] yCoords;   // y coordinate array (integer)
        private double[] cellValues; // color array (double)
        private int[] cellColors;    // color array  (int)
        private bool directColoring = false; // whether to do direct coloring
        private int cellGap = -1; // gap between cells
        private ColorAxis zColorAxis; // the color axis

    }

}
