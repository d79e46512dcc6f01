/*
 * Draws box-whisker items on top of BaseBoxLayer: datasets 0 and 1 give the box ends, datasets 2
 * and 3 give the whisker ends, and every dataset from index 2 on also draws a horizontal line
 * across the box. Colors come either from the datasets or, after setBoxColors, from a per-box
 * color array. layoutLegend fills in unset colors and, in per-box mode, marks later datasets with
 * -2 so their lines take a brightness-adjusted copy of each box's color. In per-box mode the
 * legend gets one entry per named box, with text formatted by LegendKey and an icon from a
 * registered BoxIconSource cached in legendIcons.
 */
using System;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// Represents the Box-Whisker layer.
    /// </summary>
    public class BoxWhiskerLayer : BaseBoxLayer
    {
        /// <summary>
        /// Set by setBoxColors; switches coloring, legend entries and legend icons to per-box mode.
        /// </summary>
        private bool alignmentStyle ;

        //
        // The colors of the boxes. 
        //
        private int[] boxColor ;

        //
        // The names of the boxes
        //
        private string[] boxUrl ;

        /// <summary>
        /// Legend icon markup per box, grown to PointCount on demand by getLegendIcon.
        /// </summary>
        private string[] legendIcons ;

        /// <summary>
        /// Sets the colors and names of the boxes.
        /// </summary>
        /// <param name="colors">The box colors.</param>
        /// <param name="names">The box names.</param>
        public virtual void setBoxColors(int[] colors, string[] names)
        {
            // Calling this turns on per-box mode even when names is null.
            alignmentStyle = true ;
            boxColor = MathUtil.CloneArray(colors) ;
            boxUrl = MathUtil.CloneArray(names) ;
        }

        /// <ignore></ignore>
        public virtual void setBoxColors(int[] colors)
        {
            setBoxColors(colors, null) ;
        }

        /// <summary>
        /// Sets the color of a box.
        /// </summary>
        /// <param name="item">The number of the box.</param>
        /// <param name="boxColor">The color of the box.</param>
        public virtual void setBoxColor(int item, int boxColor)
        {
            // Items at or beyond the current point count are ignored; otherwise the array is grown
            // to PointCount with -1 (unset) before the entry is written.
            if (item >= PointCount)
                return ;
            this.boxColor = fillArray(this.boxColor, PointCount, -1) ;
            this.boxColor[ item ] = boxColor ;
        }

        /// <summary>
        /// Sets the brightness of the whiskers.
        /// </summary>
        /// <param name="whiskerBrightness">The brightness of the whiskers. 
        /// The default value is 0.5.</param>
        public virtual void setWhiskerBrightness(double whiskerBrightness)
        {
            this.whiskerBrightness = whiskerBrightness;
        }

        /// <summary>
        /// Returns an array of at least len entries that keeps a's values and puts value in new
        /// slots, so {c} with len 3 and value -1 gives {c, -1, -1}. An array longer than len is
        /// returned as it is; one of exactly len is copied into a new array.
        /// </summary>
        private int[ ] fillArray(int[ ] a, int len, int value)
        {
            if (a == null)
            {
                a = new int[len] ;
                MathUtil.Fill(a, value) ;
                return a ;
            }
            if ( a.Length > len )
                return a ;
            int[ ] b = new int[len] ;
            MathUtil.Fill(b, a.Length, b.Length, value) ;
            Array.Copy(a, 0, b, 0, a.Length) ; 
            return b ;
        }

        internal int GetBoxColor(int itemNo)
        {
            // A -1 entry, a missing entry or no array at all falls back to dataset 0's color.
            if ((this.boxColor == null) || (this.boxColor.Length <= itemNo) || (this.boxColor[itemNo] == -1))
                return getDataSet(0).DataColor;
            else
                return this.boxColor[itemNo] ;
        }

        private int getLineColor(int itemNo)
        {
            // Dataset mode uses dataset 1's color. Per-box mode adjusts the box's own color by
            // whiskerBrightness and indexes boxColor directly, so it relies on layoutLegend having
            // grown the array to PointCount.
            if (!alignmentStyle)
                return this.getDataSet(1).DataColor ;
            else
                return Drawing.adjustBrightness(boxColor[itemNo], whiskerBrightness) ;
        }

        private int getLineColor(int dataset, int itemNo)
        {
            int lineColor = this.getDataSet(dataset).DataColor ;
            // A value of -2 marks a dataset whose line follows the per-item color from
            // getLineColor(itemNo).
            return (lineColor != -2) ? lineColor : getLineColor(itemNo) ;
        }

        internal override void layoutLegend()
        {
            // Per-box mode gives unset boxes automatic colors. Dataset 0 defaults to the first
            // box's color, or transparent with no points, and unset later datasets are marked -2
            // so their lines follow each box.
            if (alignmentStyle)
            {
                boxColor = fillArray(boxColor, PointCount, -1) ;
                for (int i = 0; i < boxColor.Length; ++i)
                    if (boxColor[i] == -1)
                        boxColor[i] = OwnerChart.autoColor() ;
                DataSet d = getDataSet(0);
                if ((d != null) && (d.DataColor == -1) )
                    d.DataColor = (PointCount > 0) ? boxColor[0] : Chart.Transparent;
                for (int i = 1; i < DataSets.Count; ++i) {
                    d = DataSets[i] ;
                    if (d.DataColor == -1)
                        d.DataColor = -2;
                }
            } 
            else if (this.DataSets.Count > 1)
            {
                // if the colors are not set, use auto color for the 2 datasets in the group. 
                if (this.getDataSet(0).DataColor == -1)
                    this.getDataSet(0).DataColor = OwnerChart.autoColor();
                // Dataset 1 defaults to a half color of dataset 0; setDefaultColor then passes its
                // color to every later dataset still unset.
                if (this.getDataSet(1).DataColor == -1)
                    this.getDataSet(1).DataColor = Drawing.halfColor(this.getDataSet(0).DataColor);

                setDefaultColor(this.getDataSet(1).DataColor);
            }
            // The base layout runs after colors are settled in both modes.
            base.layoutLegend();
        }

        internal override void addLegendKeys()
        {
            if (alignmentStyle)
            {
                LegendBox legendBox = OwnerChart.getLegend() ;
                // Only boxes with a non-empty name get a legend entry, and each entry's text is
                // resolved for its box by LegendKey.
                for( int i=0 ; i<boxColor.Length ; ++i )
                {
                    if( boxUrl != null && i<boxUrl.Length && boxUrl[i] != null && boxUrl[i].Length>0)
                        legendBox.AddEntry( getLegendZ(i), new LegendKey(this, i), GetBoxColor(i) ) ;
                }
            }
            else
                base.addLegendKeys();
        }

        /// <ignore></ignore>
        public override string getLegendIcon(int dataSetNo)
        {
            // In per-box mode the argument is a box index, not a dataset index, and an
            // out-of-range index gives null.
            if (!alignmentStyle)
                return base.getLegendIcon(dataSetNo);

            if ((dataSetNo < 0) || (dataSetNo >= PointCount))
                return null ;

            if ((legendIcons != null) && (dataSetNo < legendIcons.Length) && (legendIcons[dataSetNo] != null))
                return legendIcons[dataSetNo] ;

            // The cache is created or grown to PointCount, keeping icons already built.
            if (legendIcons == null)
                legendIcons = new string[PointCount];
            else if (legendIcons.Length <= dataSetNo)
            {
                string[]  a = new string[PointCount];
                Array.Copy(legendIcons, 0, a, 0, legendIcons.Length);
                legendIcons = a ;
            } 
            // The icon is a BoxIconSource registered as a shape with the chart's draw area; the
            // returned markup refers to it by the registered id and is cached for later calls.
            int imgId = OwnerChart.drawArea.AddRegisteredShape(new BoxIconSource(getDataSet(0), dataSetNo)) ;
            return legendIcons[dataSetNo] = "<*img=@@" + imgId.ToString() + "*>";
        }

        //
        // Dataset names
        //
        private static readonly string[] dsNames = { "top", "bottom", "max", "min", "med" };

        //
        // Formats the legend text for a box
        //
        private string formatExtraAttrs(TemplateParser p, int itemNo)
        {
            // Each template directive is replaced: label and dataSetName become the box name, or
            // empty when there is none, and any other field goes through formatAttr with dataset
            // 0's value for the item.
            String s;
            while ((s = p.NextDirective()) != null)
            {
                if (s.Equals("label") || s.Equals("dataSetName"))
                    p.ReplaceCurrentTag((this.boxUrl != null) && (this.boxUrl.Length > itemNo) ? boxUrl[itemNo] : "") ;
                else
                    formatAttr(p, s, 0, itemNo, GetDataValue(0, itemNo));
            }
            return p.ApplyFormat(Formatter);
        }

        //
        // Draws the box and whiskers of a data item
        //
        internal override void drawItem(BoxPainter p, int itemNo, int xCoor)
        {
            double upper, lower, topV, bottomV ;

            upper = GetDataValue(0, itemNo);
            lower = GetDataValue(1, itemNo);
            topV = GetDataValue(2, itemNo);
            bottomV = GetDataValue(3, itemNo);

            DataSet mainDataSet = getDataSet(0);
            // The box fill is passed as Chart.SameAsMainColor below, so this item's box color is
            // put in that color table entry first.
            Drawing.SetColorTableEntry(GetBoxColor(itemNo), Chart.SameAsMainColor);

            if ((topV != Chart.NoValue) && (bottomV != Chart.NoValue))
            {
                int topY = getYCoor(topV, mainDataSet.YAxis) ;
                int bottomY = getYCoor(bottomV, mainDataSet.YAxis) ;
                // Orders the whisker ends so topY is the larger coordinate, or the smaller one
                // with swapped axes, before drawing along the item's x.
                if ((topY < bottomY) ^ SwapXY)
                {
                    int tmp = topY ;
                    topY = bottomY ;
                    bottomY = tmp ;
                }
                p.DrawLine(xCoor, topY, xCoor, bottomY, getLineColor(itemNo), LineWidth);
            }

            // The box spans the half widths around xCoor and only appears when both box values
            // exist; its edge uses dataset 0's edge color.
            if ((upper != Chart.NoValue) && (lower != Chart.NoValue))
                p.DrawBox(xCoor - LeftHalfWidth, getYCoor(upper, mainDataSet.YAxis),
                     xCoor + RightHalfWidth, getYCoor(lower, mainDataSet.YAxis), mainDataSet.EdgeColor, 
                    Chart.SameAsMainColor, BorderLighting);

            // Every dataset from index 2 on, including the whisker ends and med, gets a horizontal
            // line across the box width in its own line color.
            for (int j = 2; j < this.DataSets.Count; ++j) {
                double v = GetDataValue(j, itemNo) ;
                if (v != Chart.NoValue) 
                {
                    int y = getYCoor(v, mainDataSet.YAxis) ;
                    int x0 = xCoor - LeftHalfWidth ;
                    int x1 = xCoor + RightHalfWidth ;
                    if ((x0 > x1) ^ SwapXY)
                    {
                        int tmp = x0 ;
                        x0 = x1 ;
                        x1 = tmp ;
                    }
                    p.DrawLine(x0, y, x1, y, getLineColor(j, itemNo), LineWidth);
                }
            }
        }

        //
        // Returns the default query string of the Box-Whisker layer
        //
        internal override string getDefaultQueryString()
        {
            return "x={x}&xLabel={xLabel}&top={top}&bottom={bottom}&max={max}&min={min}&med={med}";
        }

        //
        // Returns the default data label format of the Box-Whisker layer
        //
        internal override string getDefaultDataLabel()
        {
            return "{value}";
        }

        /// <ignore></ignore>
        internal override void formatAttr(TemplateParser p, string attr, int dataSet, int dataItem, double v)
        {
            // Fields top, bottom, max, min and med map to datasets 0 to 4 for this item; other
            // fields go to the base formatter.
            if (!formatExtraAttrs(p, dsNames, attr, dataItem))
                base.formatAttr(p, attr, dataSet, dataItem, v);
        }

        /// <summary>
        /// Default 0.5; only per-box mode reads it, in getLineColor(itemNo).
        /// </summary>
        private double whiskerBrightness = 0.5;     // brightness of the whisker

        /// <summary>
        /// Legend text source for one named box; it formats the legend template through the layer's
        /// per-box formatExtraAttrs.
        /// </summary>
        internal class LegendKey : TextSource
        {
            private BoxWhiskerLayer layer;
            private int itemNo;

            internal LegendKey(BoxWhiskerLayer layer, int itemNo)
            {
                this.layer = layer;
                this.itemNo = itemNo;
            }

            internal override string ResolveText(string text, int index)
            {
                return layer.formatExtraAttrs(new TemplateParser(text, index), itemNo);
            }
        }

        /// <summary>
        /// Legend icon that draws a key in one box's color, looked up from the owning layer when it
        /// renders.
        /// </summary>
        private class BoxIconSource : Layer.LegendIconSource
        {
            private int itemNo;

            internal BoxIconSource(DataSet dataSet, int itemNo) : base(dataSet)
            {
                this.itemNo = itemNo;
            }

            internal override void Render(DrawArea d, int x, int y)
            {
                BoxWhiskerLayer layer = (BoxWhiskerLayer)Source.OwnerLayer;
                GetLegend().DrawKey(d, x, y, layer.GetBoxColor(itemNo), 0, null, null, Chart.Transparent);
            }
        }
    }
}
