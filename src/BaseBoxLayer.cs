/*
 * Provides the shared drawing, labelling and image-map logic for layers that draw one box per x
 * position from several parallel datasets. paint computes the box half widths, then, for each item
 * that has an x value, resets a BoxPainter and calls the subclass drawItem, which draws lines and
 * boxes through that painter. The painter converts coordinates when axes are swapped, applies the
 * rounded-corner and lighting rules, and tracks the pixel bounds of everything drawn since its
 * last reset. Those bounds then place the item's data label. getImageMap builds a hot-spot
 * rectangle from the smallest and largest values across the datasets and the same half widths.
 */
using System;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// The base class for layers that draw a box for each data item.
    /// </summary>
    public abstract class BaseBoxLayer : Layer
    {
        /// <summary>
        /// Sentinel for a radius left out by the shorter setRoundedCorners overloads; being
        /// negative, any radius still holding it when a box is drawn is replaced by the automatic
        /// radius in BoxPainter.DrawBox.
        /// </summary>
        private const int Unspecified = -2147483647;

        /// <summary>
        /// Ratio of each item's slot left empty; Chart.NoValue here means the fixed dataWidth is
        /// used instead, which is how setDataWidth switches modes.
        /// </summary>
        private double dataGap;
        private int dataWidth;
        /// <summary>
        /// Minimum extent in pixels, along the value axis, of an item's image-map rectangle.
        /// </summary>
        private int minImageMapSize;
        /// <summary>
        /// Corner radii; 0 gives square corners, and a negative value makes DrawBox derive a radius
        /// from the box width.
        /// </summary>
        private int radius2;
        private int radius3;
        private int radius1;
        private int radius4;
        /// <summary>
        /// Pixels drawn left and right of the item's x coordinate, not counting the centre pixel;
        /// computeBoxWidth sets them, and paint and getImageMap each call it before these are read.
        /// </summary>
        internal int LeftHalfWidth;
        internal int RightHalfWidth;

        /// <summary>
        /// Draws one item; everything must go through p so its bounds can place the data label
        /// afterwards.
        /// </summary>
        internal abstract void drawItem(BoxPainter p, int dataItem, int xCoor);

        internal BaseBoxLayer()
        {
            dataGap = 0;
            dataWidth = 1;
            minImageMapSize = 5;
            radius2 = 0;
            radius3 = 0;
            radius1 = 0;
            radius4 = 0;
        }

        /// <summary>
        /// Sets the gap between the boxes as a ratio of the space available per box.
        /// </summary>
        public virtual void setDataGap(double gap)
        {
            dataGap = gap;
        }

        /// <summary>
        /// Sets the width of the boxes in pixels.
        /// </summary>
        public virtual void setDataWidth(int width)
        {
            dataWidth = width;
            // Clearing the gap makes computeBoxWidth use the fixed width; a later setDataGap call
            // switches back to gap-based widths.
            dataGap = Chart.NoValue;
        }

        /// <summary>
        /// Sets the minimum height of the image map area of a box.
        /// </summary>
        public virtual void setMinImageMapSize(int size)
        {
            minImageMapSize = size;
        }

        /// <summary>
        /// Uses rounded corners of the default radius for the boxes.
        /// </summary>
        public virtual void setRoundedCorners()
        {
            setRoundedCorners(Unspecified, Unspecified, Unspecified, Unspecified);
        }

        /// <summary>
        /// Uses rounded corners of the given radius for the boxes.
        /// </summary>
        public virtual void setRoundedCorners(int radius)
        {
            setRoundedCorners(radius, Unspecified, Unspecified, Unspecified);
        }

        /// <ignore></ignore>
        public virtual void setRoundedCorners(int r1, int r2)
        {
            setRoundedCorners(r1, r2, Unspecified, Unspecified);
        }

        /// <summary>
        /// Sets the radius of each of the 4 corners of the boxes.
        /// </summary>
        public virtual void setRoundedCorners(int r1, int r2, int r3, int r4)
        {
            // One radius given means all four corners use it. Two given (r1, r2) puts r1 on
            // corners 1 and 2 and r2 on corners 3 and 4, so (5, 2) stores 5, 5, 2, 2. When all
            // four are given they are stored unchanged.
            if (r2 == Unspecified)
            {
                int r = r1;
                r2 = r;
                r4 = r;
                r3 = r;
            }
            else if (r3 == Unspecified)
            {
                r3 = r4 = r2;
                r2 = r1;
            }
            radius1 = r1;
            radius2 = r2;
            radius3 = r3;
            radius4 = r4;
        }

        internal virtual void setDefaultColor(int color)
        {
            // Only datasets whose color is still -1 take the supplied color; colors already set
            // are left alone.
            for (int i = 0; i < DataSets.Count; i++)
            {
                if (getDataSet(i).DataColor == -1)
                    getDataSet(i).DataColor = color;
            }
        }

        internal override void paint()
        {
            // Nothing is drawn unless there are data points and at least two datasets.
            if (PointCount <= 0 || DataSets.Count < 2)
                return;

            int r1 = radius1;
            int r2 = radius2;
            int r3 = radius3;
            int r4 = radius4;
            // A reversed x axis mirrors the corners, so radii 1 and 2, and 4 and 3, trade places
            // to follow the mirrored layout.
            if (OwnerChart.xAxis().IsReversedRange())
            {
                MathUtil.Swap(ref r1, ref r2);
                MathUtil.Swap(ref r4, ref r3);
            }

            // Half widths must be current before drawItem reads them.
            computeBoxWidth();
            BoxPainter painter = new BoxPainter(Drawing, SwapXY, r1, r2, r3, r4);
            for (int i = 0; i < PointCount; i++)
            {
                double x = getXValue(i);
                if (x == Chart.NoValue)
                    continue;

                int xCoor = getXCoor(x);
                // Bounds are cleared per item so the label anchor reflects only this item's
                // shapes.
                painter.ResetBounds();
                drawItem(painter, i, xCoor);

                TextBoxImpl labelStyle = getDataLabelStyle(0, i);
                if (labelStyle == null)
                    continue;

                // X starts at the item's x coordinate; FindLabelAnchor overwrites what it needs
                // and uses this X as the screen y when axes are swapped.
                LabelAnchor anchor = new LabelAnchor(xCoor, 0);
                if (painter.FindLabelAnchor(anchor, labelStyle.Alignment))
                {
                    int labelX = anchor.X;
                    int labelY = anchor.Y;
                    // The label is drawn once per item, using the value of the first dataset that
                    // has one at this item.
                    for (int j = 0; j < DataSets.Count; j++)
                    {
                        double v = GetDataValue(j, i);
                        if (v != Chart.NoValue)
                        {
                            drawTextLabel(j, i, v, labelStyle, labelX, labelY, labelStyle.Alignment);
                            break;
                        }
                    }
                }
            }
        }

        internal override bool isDependOnDataSet(string str)
        {
            return false;
        }

        internal override int[] getImageMap(int dataSet, int dataItem)
        {
            double x = getXValue(dataItem);
            if (x == Chart.NoValue)
                return null;

            // Starting from opposite extremes lets the first real value set both bounds.
            double maxValue = -Chart.NoValue;
            double minValue = Chart.NoValue;
            for (int i = 0; i < DataSets.Count; i++)
            {
                double v = GetDataValue(i, dataItem);
                if (v != Chart.NoValue)
                {
                    maxValue = Math.Max(maxValue, v);
                    minValue = Math.Min(minValue, v);
                }
            }
            // If no dataset has a value, neither sentinel is replaced and minValue stays above
            // maxValue.
            if (minValue > maxValue)
                return null;

            int xCoor = getXCoor(x);
            // Both ends are mapped on dataset 0's y axis.
            int topY = getYCoor(maxValue, getDataSet(0).YAxis);
            int bottomY = getYCoor(minValue, getDataSet(0).YAxis);

            // enlarge the area to the minimum size
            int extra = minImageMapSize - Math.Abs(topY - bottomY);
            // Example: minImageMapSize 5 with topY 100 and bottomY 102 gives extra 3, so topY
            // moves to 99 and bottomY to 104, a span of 5; the odd pixel always goes to the larger
            // coordinate.
            if (extra > 0)
            {
                if (topY >= bottomY)
                {
                    bottomY -= extra / 2;
                    topY += extra - extra / 2;
                }
                else
                {
                    topY -= extra / 2;
                    bottomY += extra - extra / 2;
                }
            }

            computeBoxWidth();
            // The rectangle is clipped horizontally to the plot area; with swapped axes it is
            // passed through ImageMapUtil.b before being returned.
            int[] coor = new int[] { Math.Max(PlotX, xCoor - LeftHalfWidth), topY,
                Math.Min(PlotX + PlotWidth, xCoor + RightHalfWidth), bottomY };
            if (!SwapXY)
                return coor;
            return ImageMapUtil.b(coor);
        }

        /// <summary>
        /// Handles a template field named after a dataset: the name's position in dsNames selects
        /// the dataset, and that dataset's value at this item is formatted with the tag's format.
        /// Any other name returns false so the caller can fall back.
        /// </summary>
        internal virtual bool formatExtraAttrs(TemplateParser p, string[] dsNames, string attr, int dataItem)
        {
            for (int i = 0; i < dsNames.Length; i++)
            {
                if (attr.Equals(dsNames[i]))
                {
                    p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), GetDataValue(i, dataItem)));
                    return true;
                }
            }
            return false;
        }

        //
        // Computes the half widths of the boxes on the left and right of the x coordinate
        //
        private void computeBoxWidth()
        {
            if (Chart.NoValue != dataGap)
            {
                // Gap mode spreads the pixel span from half a unit before the smallest x to half a
                // unit after the largest, times the share not left as gap, over the items. For
                // example, a 400-pixel span with gap 0.2 and 10 items gives width 32: 15 pixels on
                // each side, plus one more on the left when LineWidth is even.
                int width = (int)(Math.Abs(getXCoor(GetMaxX() + 0.5) - getXCoor(GetMinX() - 0.5)) * (1 - dataGap) / PointCount);
                // Keeping width at least 1 stops the half widths from going negative.
                if (width <= 0)
                    width = 1;
                LeftHalfWidth = (width - 1) / 2;
                RightHalfWidth = LeftHalfWidth;
                if ((LineWidth & 1) == 0 && (width & 1) == 0)
                    LeftHalfWidth++;
            }
            else
            {
                // Fixed mode: width 10 gives 5 on the left and 4 on the right, which together with
                // the centre pixel spans 10.
                int width = dataWidth;
                LeftHalfWidth = width / 2;
                RightHalfWidth = width - LeftHalfWidth - 1;
            }
        }

        /// <summary>
        /// Mutable anchor point filled in by BoxPainter.FindLabelAnchor.
        /// </summary>
        internal class LabelAnchor
        {
            internal int X;
            internal int Y;

            internal LabelAnchor(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Draws lines and boxes given with x along the item axis and y along the value axis,
        /// swapping them into screen coordinates when axes are swapped. It tracks the bounding box
        /// of everything drawn since the last ResetBounds.
        /// </summary>
        internal class BoxPainter
        {
            private DrawArea drawArea;
            private bool swapXY;
            private int radius1;
            private int radius2;
            private int radius3;
            private int radius4;
            private int minX;
            private int maxX;
            private int minY;
            private int maxY;

            /// <summary>
            /// Bounds are recorded after any axis swap, so they are in screen pixels.
            /// </summary>
            private void UpdateBounds(int x, int y)
            {
                maxX = Math.Max(maxX, x);
                minX = Math.Min(minX, x);
                maxY = Math.Max(maxY, y);
                minY = Math.Min(minY, y);
            }

            internal BoxPainter(DrawArea d, bool swapXY, int r1, int r2, int r3, int r4)
            {
                drawArea = d;
                this.swapXY = swapXY;
                radius1 = r1;
                radius2 = r2;
                radius3 = r3;
                radius4 = r4;
                ResetBounds();
            }

            internal void ResetBounds()
            {
                // Min above max marks empty bounds, which FindLabelAnchor reports as no anchor.
                minX = int.MaxValue;
                maxX = -int.MaxValue;
                minY = int.MaxValue;
                maxY = -int.MaxValue;
            }

            internal virtual void DrawLine(int x0, int y0, int x1, int y1, int color, int width)
            {
                if (swapXY)
                {
                    MathUtil.Swap(ref x0, ref y0);
                    MathUtil.Swap(ref x1, ref y1);
                }
                drawArea.line(x0, y0, x1, y1, color, width);
                UpdateBounds(x0, y0);
                UpdateBounds(x1, y1);
            }

            internal virtual void DrawBox(int x0, int y0, int x1, int y1, int edgeColor, int fillColor, int effect)
            {
                int r1 = radius1;
                int r2 = radius2;
                int r3 = radius3;
                int r4 = radius4;

                // default radius depends on the box width
                int size = Math.Abs(swapXY ? y0 - y1 : x0 - x1) + 1;
                // For example, size 20 gives 3, size 40 gives 5, and size 10 gives 1, which is
                // raised to 2; boxes of 6 pixels or less keep (size + 4) / 8, which is 1 or 0.
                int autoRadius = (size + 4) / 8;
                if (autoRadius < 3)
                {
                    if (size > 14)
                        autoRadius = 3;
                    else if (size > 6)
                        autoRadius = 2;
                }
                // Only negative radii, such as the Unspecified sentinel, take the automatic value,
                // so 0 keeps a square corner.
                if (r1 < 0)
                    r1 = autoRadius;
                if (r2 < 0)
                    r2 = autoRadius;
                if (r3 < 0)
                    r3 = autoRadius;
                if (r4 < 0)
                    r4 = autoRadius;

                // When the box's y order is inverted, taking swapped axes into account, radii 1
                // and 4 and radii 2 and 3 trade places so they follow the flipped box.
                if ((y0 > y1) ^ swapXY)
                {
                    MathUtil.Swap(ref r1, ref r4);
                    MathUtil.Swap(ref r2, ref r3);
                }
                // With swapped axes the coordinates become screen x and y, and radii 1 and 3 are
                // exchanged to match the rotated box.
                if (swapXY)
                {
                    MathUtil.Swap(ref x0, ref y0);
                    MathUtil.Swap(ref x1, ref y1);
                    MathUtil.Swap(ref r1, ref r3);
                }

                if (effect != 0)
                {
                    // The edge is dropped only for lighting or glass effects whose edge is
                    // transparent, or is SameAsMainColor and resolves to the fill's color.
                    bool noEdge = (Chart.IsBarLightingCode(effect) || Chart.HasGlassOrLighting(effect)) &&
                        (edgeColor == Chart.Transparent || edgeColor == Chart.SameAsMainColor &&
                        drawArea.getARGBColor(edgeColor) == drawArea.getARGBColor(fillColor));

                    if (Chart.IsBarLightingCode(effect))
                    {
                        // Bar lighting becomes a linear lighting fill along the box's value
                        // direction, and the effect passed on to DrawRoundRect becomes 0.
                        int[] lighting = Chart.BuildBarLightingTable(effect, 1);
                        effect = 0;
                        if (swapXY)
                            fillColor = drawArea.linearLightingColor(lighting, null, fillColor, Math.Max(x0, x1), 0, Math.Min(x0, x1), 0);
                        else
                            fillColor = drawArea.linearLightingColor(lighting, null, fillColor, 0, Math.Min(y0, y1), 0, Math.Max(y0, y1));
                    }
                    else
                        effect = Chart.ApplyLightingDirection(effect, swapXY ? 4 : 8);

                    if (noEdge)
                    {
                        // A box with extent in both directions grows one pixel outward on every
                        // side, and its positive radii grow with it. A flat box instead takes its
                        // fill color as its edge color.
                        if (x0 != x1 && y0 != y1)
                        {
                            // enlarge the box by one pixel to cover the omitted edge
                            x0 += MathUtil.Sign(x0 - x1);
                            x1 += MathUtil.Sign(x1 - x0);
                            y0 += MathUtil.Sign(y0 - y1);
                            y1 += MathUtil.Sign(y1 - y0);
                            edgeColor = Chart.Transparent;
                            if (r1 > 0)
                                r1++;
                            if (r2 > 0)
                                r2++;
                            if (r3 > 0)
                                r3++;
                            if (r4 > 0)
                                r4++;
                        }
                        else
                            edgeColor = fillColor;
                    }
                }

                drawArea.DrawRoundRect(x0, y0, x1, y1, r1, r2, r3, r4, edgeColor, fillColor, effect);
                UpdateBounds(x0, y0);
                UpdateBounds(x1, y1);
            }

            internal bool FindLabelAnchor(LabelAnchor anchor, int alignment)
            {
                // No shapes since the last reset leaves nowhere to place a label.
                if (minX > maxX || minY > maxY)
                    return false;

                // With swapped axes the item position, passed in as X, becomes the screen y and
                // the label is centred horizontally on the drawn bounds; otherwise it is centred
                // vertically.
                if (swapXY)
                {
                    anchor.Y = anchor.X;
                    anchor.X = (maxX + minX) / 2;
                }
                else
                    anchor.Y = (maxY + minY) / 2;

                // Alignments 1 to 3 snap to the smallest screen y of the bounds and 7 to 9 to the
                // largest; 4 and 6 snap X to the left or right bound.
                if (alignment >= 1 && alignment <= 3)
                    anchor.Y = minY;
                else if (alignment >= 7 && alignment <= 9)
                    anchor.Y = maxY;

                switch (alignment)
                {
                    case 4:
                        anchor.X = minX;
                        break;
                    case 6:
                        anchor.X = maxX;
                        break;
                }
                return true;
            }
        }
    }
}
