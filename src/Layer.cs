/*
 * Defines the abstract base for a chart's data layers: it holds the data sets, data groups, x
 * data, extra fields and label styles, and turns them into plot coordinates, axis extents, legend
 * entries, data labels, HTML image maps and a JSON summary. Subclasses supply paint and
 * getImageMap, while the shared logic here reads OwnerChart, Drawing and Formatter, so init has to
 * run before almost anything else. The value 1.7e308 marks a missing or not-yet-computed value
 * throughout and is skipped in sums and extremes. Several results (alignedOffset, layerTotal,
 * xCoordinates, sortedIndexes) are computed on first use and kept, so they reflect the axes and
 * data at that moment. With SwapXY set, the layer works in an unswapped frame and LayerPainter
 * swaps x and y at draw time.
 */
namespace ChartDirector
{
    using System;
    using System.Text;
    using ChartDirector.Internal;

    /// <summary>
    /// Base class for one layer of an XY chart: stores the data sets and the settings shared by
    /// every layer type, and provides coordinate mapping, extent reduction, label templating and
    /// image map output on top of the abstract paint and getImageMap.
    /// </summary>
    public abstract class Layer
    {
        /// <summary>
        /// Legend ordering of data sets: 0 lists them by ascending index in getLegendZ, any other
        /// value reverses them, and 2 also stops layoutLegend from adding keys.
        /// </summary>
        private int legendDataSetOrder;

        /// <summary>
        /// Explicit legend z base; -1 means derive it from LayerId in getLegendZ.
        /// </summary>
        private int legendLayerOrder;

        /// <summary>
        /// Index assigned by init; used for the default legend z and the {layerId} template field.
        /// </summary>
        internal int LayerId;

        internal XYChart OwnerChart;

        internal DrawArea Drawing;

        internal NumberFormatter Formatter;

        /// <summary>
        /// Plot rectangle in the layer's unswapped frame: setSize exchanges x/y and width/height
        /// when SwapXY is on.
        /// </summary>
        internal int PlotX;

        internal int PlotY;

        internal int PlotWidth;

        internal int PlotHeight;

        /// <summary>
        /// 3D depth in pixels; -1 asks setSize to compute it from the plot size.
        /// </summary>
        internal int DepthX;

        internal int DepthY;

        internal bool SwapXY;

        internal int LineWidth;

        internal int BorderColor;

        internal int BorderLighting;

        /// <summary>
        /// How data sets combine: 1 is handled as stacking in getReducedY and GetBaseAxis, 4 sums
        /// absolute values and gives percent-based defaults; other values take the plain paths.
        /// </summary>
        internal int DataCombineMethod;

        /// <summary>
        /// Either XValues or this Min/Max pair describes the x data; setXData resets the other
        /// form, and 1.7e308 here means no range was given.
        /// </summary>
        internal double MinXValue;

        internal double MaxXValue;

        /// <summary>
        /// Largest Values length across data sets, kept up by addDataSet.
        /// </summary>
        internal int PointCount;

        internal double[] XValues;

        /// <summary>
        /// Stack group names; a data set's StackGroup indexes this list and formatAttr uses it for
        /// {dataGroupName}.
        /// </summary>
        internal System.Collections.Generic.List<string> DataGroupNames;

        internal DataBinder ExtraFields;

        internal System.Collections.Generic.List<DataSet> DataSets;

        /// <summary>
        /// Per-slice offset in 3D (depth plus gap); -1 is resolved to the depth in setSize.
        /// </summary>
        private int depthStepX;

        private int depthStepY;

        /// <summary>
        /// Layer whose getDataOffset shifts this layer's x coordinates; see getExactXCoor.
        /// </summary>
        private Layer alignedLayer;

        private int alignedDataSet;

        private TextBoxImpl aggregateLabelStyle;

        private TextBoxImpl dataLabelStyle;

        /// <summary>
        /// Custom label styles keyed by (dataSet &lt;&lt; 20) | dataItem, with aggregate labels
        /// under data set -1 and group labels under -group - 2.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, TextBoxImpl> customLabels;

        /// <summary>
        /// Y axis used by data sets that name none; null falls back to the chart's primary y axis.
        /// </summary>
        private Axis yAxisOverride;

        private double baseLine;

        /// <summary>
        /// Cached x shift from alignedLayer; 1.7e308 means not yet fetched.
        /// </summary>
        private double alignedOffset;

        private string imageMapUrl;

        private string imageMapQuery;

        private string imageMapExtraAttr;

        /// <summary>
        /// Cached sum of all values for {gpercent}; 1.7e308 means not yet computed.
        /// </summary>
        private double layerTotal;

        /// <summary>
        /// Cached plot x coordinate per point index, built by GetXCoordinates and searched by
        /// FindNearestIndex.
        /// </summary>
        private double[] xCoordinates;

        /// <summary>
        /// Point indexes arranged for the binary search in FindNearestIndex, built once from
        /// xCoordinates.
        /// </summary>
        private int[] sortedIndexes;

        /// <summary>
        /// Sets defaults; 1.7e308 leaves x range, aligned offset and layer total unset, and both
        /// label styles start with the text color that getDataLabelStyle treats as hidden.
        /// </summary>
        internal Layer()
        {
            this.LayerId = 0;
            this.Drawing = null;
            this.OwnerChart = null;
            this.Formatter = null;
            this.PlotX = 0;
            this.PlotY = 0;
            this.PlotWidth = 384;
            this.PlotHeight = 252;
            this.DepthX = 0;
            this.DepthY = 0;
            this.LineWidth = 1;
            this.DataGroupNames = new System.Collections.Generic.List<string>();
            this.ExtraFields = new DataBinder();
            this.DataSets = new System.Collections.Generic.List<DataSet>();
            this.depthStepX = 0;
            this.depthStepY = 0;
            this.alignedLayer = null;
            this.alignedDataSet = 0;
            this.DataCombineMethod = 1;
            this.customLabels = new System.Collections.Generic.Dictionary<int, TextBoxImpl>();
            this.yAxisOverride = null;
            this.baseLine = 0d;
            this.aggregateLabelStyle = new TextBoxImpl();
            this.aggregateLabelStyle.FontHeight = 8d;
            this.aggregateLabelStyle.TextColor = unchecked((int)0xff000000);
            // 0xffffffff alignment is the "not chosen yet" marker that getDataLabelStyle replaces
            // by an orientation-dependent value.
            this.aggregateLabelStyle.Alignment = unchecked((int)0xffffffff);
            this.dataLabelStyle = new TextBoxImpl();
            this.dataLabelStyle.FontHeight = 8d;
            this.dataLabelStyle.TextColor = unchecked((int)0xff000000);
            this.dataLabelStyle.Alignment = unchecked((int)0xffffffff);
            this.BorderColor = -65535;
            this.BorderLighting = 0;
            this.alignedOffset = 1.7e308;
            this.MinXValue = 1.7e308;
            this.MaxXValue = 1.7e308;
            this.PointCount = 0;
            this.SwapXY = false;
            this.legendDataSetOrder = 0;
            this.legendLayerOrder = -1;
            this.layerTotal = 1.7e308;
        }

        /// <summary>
        /// Returns the hot-spot coordinates for one data item, or for the aggregate when dataSet is
        /// negative; GetClippedImageMap treats null or two or fewer numbers as no map.
        /// </summary>
        internal abstract int[] getImageMap(int dataSet, int dataItem);

        /// <summary>
        /// True if any custom label exists at all, or if the effective style for this data set has
        /// a color other than the hidden marker.
        /// </summary>
        internal bool HasVisibleLabel(int dataSetIndex)
        {
            if (0 < this.customLabels.Count)
            {
                return true;
            }
            TextBoxImpl style = this.GetDataLabelBase(dataSetIndex);
            return style != null && style.TextColor != unchecked((int)0xff000000);
        }

        /// <summary>
        /// Prefers the data set's own LabelBox once its color has been set; an empty text there is
        /// filled in from the layer-wide format, so the data set inherits setDataLabelFormat.
        /// Out-of-range indexes and uncolored boxes fall back to the layer style.
        /// </summary>
        private TextBoxImpl GetDataLabelBase(int dataSetIndex)
        {
            if (dataSetIndex < this.DataSets.Count)
            {
                TextBoxImpl style = this.getDataSet(dataSetIndex).LabelBox;
                if (style.TextColor != unchecked((int)0xff000000))
                {
                    if (MathUtil.IsNullOrEmpty(style.Text))
                    {
                        style.Text = this.dataLabelStyle.Text;
                    }
                    return style;
                }
            }
            return this.dataLabelStyle;
        }

        /// <summary>
        /// Lookup order: an exact custom label for the pair, then for negative data sets the custom
        /// aggregate label for the item (else the aggregate style), otherwise the data set or layer
        /// style.
        /// </summary>
        internal TextBoxImpl FindLabelStyle(int dataSetIndex, int dataItem)
        {
            // The key packs the data set into the bits above 20, so dataItem must stay below
            // 1048576 to keep keys apart; e.g. data set 2, item 5 gives 2097157.
            TextBoxImpl style = MathUtil.lookupValue<int, TextBoxImpl>(this.customLabels, (dataSetIndex << 20) | dataItem, (TextBoxImpl)null);
            if (style == null)
            {
                if (dataSetIndex < 0)
                {
                    // -1048576 is -1 << 20, the aggregate key, so group labels without their own
                    // entry fall back to the item's aggregate label.
                    style = MathUtil.lookupValue<int, TextBoxImpl>(this.customLabels, -1048576 | dataItem, this.aggregateLabelStyle);
                }
                else
                {
                    style = this.GetDataLabelBase(dataSetIndex);
                }
            }
            return style;
        }

        /// <summary>
        /// The painter carries SwapXY so subclasses can draw in the unswapped frame.
        /// </summary>
        internal virtual Layer.LayerPainter getPainter(int depthX, int depthY)
        {
            return new Layer.LayerPainter(this.Drawing, this.SwapXY, depthX, depthY);
        }

        internal virtual Layer.LayerPainter getPainter()
        {
            return this.getPainter(0, 0);
        }

        /// <summary>
        /// Binds the layer to its chart, drawing surface and number formatter; must precede any
        /// call that reads OwnerChart, Drawing or Formatter.
        /// </summary>
        internal virtual void init(int layerId, XYChart c, DrawArea d, NumberFormatter f)
        {
            this.LayerId = layerId;
            this.OwnerChart = c;
            this.Drawing = d;
            this.Formatter = f;
        }

        internal abstract void paint();

        /// <summary>
        /// Reduces the x data with f: the explicit XValues, else the two ends of the Min/Max range,
        /// else the index range 0..PointCount-1.
        /// </summary>
        internal virtual double getReducedX(Layer.Reducer f)
        {
            // Start value that the reducer treats as empty: 1.7e308 for a minimum, -1.7e308 for a
            // maximum; it is returned unchanged when the layer has no x data.
            double result = -f.Combine(-1.7e308, 1.7e308);
            if (!MathUtil.isEmpty(this.XValues))
            {
                return f.Accumulate(this.XValues, result);
            }
            else if (this.MinXValue != 1.7e308 && this.MaxXValue != 1.7e308)
            {
                return f.Combine(this.MinXValue, this.MaxXValue);
            }
            else if (0 < this.PointCount)
            {
                return f.Combine(0d, this.PointCount - 1);
            }
            return result;
        }

        /// <summary>
        /// Missing data set, out-of-range item or null Values all read as 1.7e308.
        /// </summary>
        internal double GetDataValue(int dataSetIndex, int dataItem)
        {
            DataSet dataSet = this.getDataSet(dataSetIndex);
            return MathUtil.get<double>(dataSet == null ? null : dataSet.Values, dataItem, 1.7e308);
        }

        /// <summary>
        /// Legend z: LayerId 2 with default order gives base 30000; data set 0 of 3 then gets
        /// 30010, or 30030 with reversed order.
        /// </summary>
        internal virtual int getLegendZ(int dataSetId)
        {
            int baseZ = this.legendLayerOrder == -1 ? (this.LayerId + 1) * 10000 : this.legendLayerOrder;
            if (0 == this.legendDataSetOrder)
            {
                return baseZ + (dataSetId + 1) * 10;
            }
            else
            {
                return baseZ + (this.DataSets.Count - dataSetId) * 10;
            }
        }

        /// <summary>
        /// Named data sets get a real legend key; unnamed ones with an icon get addDummyKey, which
        /// does nothing here; others get none.
        /// </summary>
        internal virtual void addLegendKeys()
        {
            for (int i = 0; i < this.DataSets.Count; ++i)
            {
                DataSet dataSet = this.getDataSet(i);
                if (!MathUtil.IsNullOrEmpty(dataSet.DataName))
                {
                    this.addLegendKey(i);
                }
                else if (!MathUtil.IsNullOrEmpty(dataSet.Icon))
                {
                    this.addDummyKey(i);
                }
            }
        }

        internal virtual void addLegendKey(int dataSetId)
        {
            this.OwnerChart.getLegend().AddEntry(this.getLegendZ(dataSetId), new Layer.LegendKeyProvider(this, dataSetId), this.getDataSet(dataSetId).DataColor);
        }

        internal virtual void addDummyKey(int dataSetId)
        {
        }

        /// <summary>
        /// Builds the icon tag from a newly registered shape id the first time and stores it on the
        /// data set, so later calls return the same tag.
        /// </summary>
        public virtual string getLegendIcon(int dataSetNo)
        {
            DataSet dataSet = this.getDataSet(dataSetNo);
            if (dataSet == null)
            {
                return null;
            }
            if (MathUtil.IsNullOrEmpty(dataSet.Icon))
            {
                int iconId = this.onGetIcon(dataSetNo);
                dataSet.Icon = "<*img=@@" + iconId.ToString() + "*>";
            }
            return dataSet.Icon;
        }

        internal virtual int onGetIcon(int dataSetNo)
        {
            return this.OwnerChart.drawArea.AddRegisteredShape(new Layer.LegendIconSource(this.getDataSet(dataSetNo)));
        }

        /// <summary>
        /// Resolves the "not chosen" alignment in place on the shared style object, then hides the
        /// label by returning null when its color is still the hidden marker.
        /// </summary>
        internal virtual TextBoxImpl getDataLabelStyle(int dataSetNo, int dataItem)
        {
            TextBoxImpl style = this.FindLabelStyle(dataSetNo, dataItem);
            if (style.Alignment == unchecked((int)0xffffffff))
            {
                style.Alignment = this.SwapXY ? 4 : 2;
            }
            return style.TextColor != unchecked((int)0xff000000) ? style : null;
        }

        /// <summary>
        /// Baseline coordinate on the axis, clamped to the plot's vertical span.
        /// </summary>
        internal double ClampBaseY(Axis axis)
        {
            return MathUtil.Clamp(this.PlotY, this.getExactYCoor(this.baseLine, axis), this.PlotY + this.PlotHeight);
        }

        /// <summary>
        /// When the baseline sits inside the plot, scans values on this axis: any value above the
        /// baseline returns the axis orientation at once, and only values at or below it flip that
        /// orientation. A baseline clamped to the top or bottom edge decides directly.
        /// </summary>
        internal bool IsBaseReversed(Axis axis)
        {
            double baseCoor = this.ClampBaseY(axis);
            if (baseCoor <= this.PlotY)
            {
                return true;
            }
            if (baseCoor >= this.PlotY + this.PlotHeight)
            {
                return false;
            }

            // The orientation starts as true when exactly one of SwapXY and a reversed axis range
            // holds.
            bool reversed = this.SwapXY ^ axis.IsReversedRange();
            bool hasBelow = false;
            for (int i = 0; i < this.DataSets.Count; ++i)
            {
                DataSet dataSet = this.getDataSet(i);
                if (this.ResolveAxis(dataSet.YAxis) == axis)
                {
                    double[] values = dataSet.Values;
                    if (values != null)
                    {
                        for (int j = 0; j < values.Length; ++j)
                        {
                            double value = values[j];
                            if (value != 1.7e308 && value != this.baseLine)
                            {
                                if (value > this.baseLine)
                                {
                                    return reversed;
                                }
                                hasBelow = true;
                            }
                        }
                    }
                }
            }
            return reversed ^ hasBelow;
        }

        /// <summary>
        /// Axis that carries the baseline: the first data set's axis, except that non-stacking
        /// layers pick the chart's primary axis if any data set uses it.
        /// </summary>
        private Axis GetBaseAxis()
        {
            Axis primary = this.OwnerChart.yAxis();
            if (0 < this.DataSets.Count)
            {
                Axis first = this.ResolveAxis(this.getDataSet(0).YAxis);
                if (this.DataCombineMethod != 1)
                {
                    for (int i = 0; i < this.DataSets.Count; ++i)
                    {
                        if (this.ResolveAxis(this.getDataSet(i).YAxis) == primary)
                        {
                            return primary;
                        }
                    }
                }
                return first;
            }
            return primary;
        }

        internal double GetBaseYCoor()
        {
            return this.ClampBaseY(this.GetBaseAxis());
        }

        internal bool IsBaseInverted()
        {
            return this.IsBaseReversed(this.GetBaseAxis());
        }

        /// <summary>
        /// Precedence: the data set's own axis, then the layer override from setUseYAxis, then the
        /// chart's primary y axis.
        /// </summary>
        internal Axis ResolveAxis(Axis axis)
        {
            return axis != null ? axis : (this.yAxisOverride != null ? this.yAxisOverride : this.OwnerChart.yAxis());
        }

        /// <summary>
        /// Adds the aligned layer's offset, fetched once on first call. Swapped layers measure from
        /// the far end: PlotX 50, PlotWidth 300, axis coordinate 100 give 150 normally and 250 when
        /// swapped.
        /// </summary>
        internal virtual double getExactXCoor(double v)
        {
            double offset = this.alignedLayer == null ? 0d : this.alignedOffset;
            if (offset == 1.7e308)
            {
                offset = this.alignedOffset = this.alignedLayer.getDataOffset(this.alignedDataSet);
            }
            if (!this.SwapXY)
            {
                return this.PlotX + this.OwnerChart.xAxis().ToCoordinate(v) + offset;
            }
            else
            {
                return this.PlotX + this.PlotWidth - this.OwnerChart.xAxis().ToCoordinate(v) + offset;
            }
        }

        /// <summary>
        /// Negative indexes and missing x values map to 1.7e308; otherwise the chart converts the
        /// value to a pixel.
        /// </summary>
        internal double GetScaledX(int index)
        {
            if (index < 0)
            {
                return 1.7e308;
            }
            double xValue = this.getXValue(index);
            if (1.7e308 != xValue)
            {
                return this.OwnerChart.valueToCoord(xValue);
            }
            else
            {
                return 1.7e308;
            }
        }

        /// <summary>
        /// Screen y grows downward, so the axis coordinate is subtracted from the plot bottom;
        /// swapped layers add it to PlotY instead.
        /// </summary>
        internal virtual double getExactYCoor(double v, Axis a)
        {
            a = this.ResolveAxis(a);
            if (!this.SwapXY)
            {
                return this.PlotY + this.PlotHeight - a.ToCoordinate(v);
            }
            else
            {
                return this.PlotY + a.ToCoordinate(v);
            }
        }

        /// <summary>
        /// Combine method 4 also exposes {percent} in the default query.
        /// </summary>
        internal virtual string getDefaultQueryString()
        {
            if (this.DataCombineMethod != 4)
            {
                return "x={x}&xLabel={xLabel}&dataSet={dataSet}&dataSetName={dataSetName}&value={value}";
            }
            else
            {
                return "x={x}&xLabel={xLabel}&dataSet={dataSet}&dataSetName={dataSetName}&value={value}&percent={percent}";
            }
        }

        internal virtual string getDefaultDataLabel()
        {
            if (this.DataCombineMethod != 4)
            {
                return "{value}";
            }
            else
            {
                return "{percent}%";
            }
        }

        /// <summary>
        /// Always true here, which makes onGetHTMLImageMap emit one map per data set per item.
        /// </summary>
        internal virtual bool isDependOnDataSet(string str)
        {
            return true;
        }

        internal virtual void postPaint()
        {
        }

        /// <summary>
        /// Group -1 means all data sets; otherwise the first index whose StackGroup matches, or
        /// Count when none does, giving an empty range with getDataGroupEnd.
        /// </summary>
        internal virtual int getDataGroupBegin(int group)
        {
            if (group == -1)
            {
                return 0;
            }

            for (int i = 0; i < this.DataSets.Count; ++i)
            {
                if (this.getDataSet(i).StackGroup == group)
                {
                    return i;
                }
            }

            return this.DataSets.Count;
        }

        /// <summary>
        /// One past the last data set of the group, scanning from the end; -1 covers all data sets
        /// and no match yields Count.
        /// </summary>
        internal virtual int getDataGroupEnd(int group)
        {
            if (group == -1)
            {
                return this.DataSets.Count;
            }

            for (int i = this.DataSets.Count; i > 0; --i)
            {
                if (this.getDataSet(i - 1).StackGroup == group)
                {
                    return i;
                }
            }
            return this.DataSets.Count;
        }

        /// <summary>
        /// Fills one template directive for a data item. Data set indexes below -1 encode a group
        /// as -dataSet - 2 (so -2 is group 0), and -1 means the aggregate over all data sets.
        /// Fields are tried in order: value, data set fields, item fields, group fields, then
        /// {dataSetName} or custom fields.
        /// </summary>
        internal virtual void formatAttr(TemplateParser p, string attr, int dataSet, int dataItem, double v)
        {
            int valueIndex;

            // A result of 0 or more selects another data set whose value for this item replaces v
            // before formatting.
            if ((valueIndex = ImageMapUtil.a(attr, "value")) >= -1)
            {
                if (valueIndex >= 0)
                {
                    v = this.GetDataValue(valueIndex, dataItem);
                }
                p.ReplaceCurrentTag(this.Formatter.Format(p.GetValue(), v));
            }

            // For a real data set this is overwritten by its StackGroup; for -1 it stays -1, which
            // the group range helpers read as all data sets.
            int group = -dataSet - 2;
            if (0 <= dataSet && dataSet < this.DataSets.Count)
            {
                group = this.getDataSet(dataSet).StackGroup;

                if (attr.Equals("dataSet"))
                {
                    p.ReplaceCurrentTag(this.Formatter.Format(p.GetValue(), dataSet));
                    return;
                }
                else if (attr.Equals("dataSetName"))
                {
                    p.ReplaceCurrentTag(this.getDataSet(dataSet).DataName);
                    return;
                }
                else if (0 <= dataItem && attr.Equals("accValue"))
                {
                    // Running total from the group's first data set through this one, inclusive.
                    p.ReplaceCurrentTag(this.Formatter.Format(p.GetValue(), this.SumValues(this.getDataGroupBegin(group), dataSet + 1, dataItem)));
                    return;
                }
                else if (0 <= dataItem && attr.Equals("accPercent"))
                {
                    // Example: group values 10, 30, 60 at data set 1 give (10 + 30) / 100 * 100 =
                    // 40.
                    int begin = this.getDataGroupBegin(group);
                    int end = this.getDataGroupEnd(group);
                    double percent = this.SumValues(begin, end, dataItem);
                    if (percent != 0)
                    {
                        // any accPercent = accValuex / Total value x 100%
                        percent = this.SumValues(begin, dataSet + 1, dataItem) / percent * 100;
                    }
                    else
                    {
                        // The sum is zero: -1 means some value is non-zero, 0 means every value is
                        // missing, otherwise the count of zeros.
                        int zeroCount = this.CountZeroValues(begin, end, dataItem);
                        if (zeroCount < 0)
                        {
                            p.ReplaceCurrentTag("[undef]"); // Total value is zero
                            return;
                        }
                        if (zeroCount == 0)
                        {
                            percent = 100d; // zero divided by zero while accumluation is zero
                        }
                        else
                        {
                            // All zeros are shared evenly: 3 zeros and data set 1 give 100 * 2 /
                            // 3, about 66.67.
                            percent = 100d * this.CountZeroValues(begin, dataSet + 1, dataItem) / zeroCount;
                        }
                    }
                    // An empty format falls back to "2".
                    string format = p.GetValue();
                    if (MathUtil.IsNullOrEmpty(format))
                    {
                        format = "2";
                    }
                    p.ReplaceCurrentTag(this.Formatter.Format(format, percent));
                    return;
                }
            }

            if (0 <= dataItem)
            {
                if (attr.Equals("x"))
                {
                    p.ReplaceCurrentTag(this.Formatter.Format(p.GetValue(), this.getXValue(dataItem)));
                    return;
                }
                else if (attr.Equals("dataItem"))
                {
                    p.ReplaceCurrentTag(this.Formatter.Format(p.GetValue(), dataItem));
                    return;
                }
                else if (attr.Equals("xLabel") || attr.Equals("x2Label"))
                {
                    Axis axis = (attr[1] == 'L') ? this.OwnerChart.xAxis() : this.OwnerChart.xAxis2();
                    p.ReplaceCurrentTag(axis.FormatTickLabel(p.GetValue(), this.getXValue(dataItem)));
                    return;
                }
                else if (attr.Equals("totalValue"))
                {
                    p.ReplaceCurrentTag(this.Formatter.Format(p.GetValue(), this.SumValues(this.getDataGroupBegin(group), this.getDataGroupEnd(group), dataItem)));
                    return;
                }
                else if (attr.Equals("percent"))
                {
                    // Share of this item's value in its group total, using absolute values for
                    // combine method 4; a missing v stays 1.7e308.
                    int begin = this.getDataGroupBegin(group);
                    int end = this.getDataGroupEnd(group);
                    double percent = this.SumValues(begin, end, dataItem);
                    if (percent != 0)
                    {
                        if (v == 1.7e308)
                        {
                            percent = 1.7e308;
                        }
                        else if (this.DataCombineMethod == 4)
                        {
                            percent = System.Math.Abs(v) / percent * 100;
                        }
                        else
                        {
                            percent = v / percent * 100;
                        }
                    }
                    else
                    {
                        // With a zero total, a non-zero v or any non-zero value in the group
                        // cannot be expressed as a share.
                        int zeroCount = this.CountZeroValues(begin, end, dataItem);
                        if ((v != 0) || (zeroCount < 0))
                        {
                            p.ReplaceCurrentTag("[undef]");
                            return;
                        }

                        // If all values are missing or this is an aggregate, the share is 100;
                        // otherwise zeros split evenly, e.g. 4 zeros give 25.
                        if ((zeroCount == 0) || (dataSet < 0))
                        {
                            percent = 100;
                        }
                        else
                        {
                            percent = 100d / zeroCount;
                        }
                    }

                    string format = p.GetValue();
                    if (MathUtil.IsNullOrEmpty(format))
                    {
                        format = "2";
                    }
                    p.ReplaceCurrentTag(this.Formatter.Format(format, percent));
                    return;
                }
                else if (attr.Equals("gpercent"))
                {
                    // Percentage of current layer
                    if (this.layerTotal == 1.7e308)
                    {
                        this.layerTotal = 0d;
                        for (int i = 0; i < this.DataSets.Count; ++i)
                        {
                            double[] values = this.getDataSet(i).Values;
                            if (values == null)
                            {
                                continue;
                            }
                            for (int j = 0; j < values.Length; ++j)
                            {
                                if (values[j] != 1.7e308)
                                {
                                    if (this.DataCombineMethod == 4)
                                    {
                                        this.layerTotal += System.Math.Abs(values[j]);
                                    }
                                    else
                                    {
                                        this.layerTotal += values[j];
                                    }
                                }
                            }
                        }
                    }

                    // A zero layer total leaves no defined share.
                    if (this.layerTotal == 0d)
                    {
                        p.ReplaceCurrentTag("[undef]");
                        return;
                    }

                    double percent;
                    if (v == 1.7e308)
                    {
                        percent = 1.7e308;
                    }
                    else if (this.DataCombineMethod == 4)
                    {
                        percent = System.Math.Abs(v) / this.layerTotal * 100;
                    }
                    else
                    {
                        percent = v / this.layerTotal * 100;
                    }

                    string format = p.GetValue();
                    if (null == format || 0 == format.Length)
                    {
                        format = "2";
                    }
                    p.ReplaceCurrentTag(this.Formatter.Format(format, percent));
                    return;
                }
            }

            // Group fields only resolve when the group index has a name entry.
            if (0 <= group && group < this.DataGroupNames.Count)
            {
                if (attr.Equals("dataGroup"))
                {
                    p.ReplaceCurrentTag(this.Formatter.Format(p.GetValue(), group));
                    return;
                }
                else if (attr.Equals("dataGroupName"))
                {
                    p.ReplaceCurrentTag(this.DataGroupNames[group]);
                    return;
                }
            }

            // Without a usable data set, {dataSetName} takes the first non-empty name in the
            // layer, or an empty string.
            if (attr.Equals("dataSetName"))
            {
                for (int i = 0; i < this.DataSets.Count; ++i)
                {
                    string name = this.getDataSet(i).DataName;
                    if (!MathUtil.IsNullOrEmpty(name))
                    {
                        p.ReplaceCurrentTag(name);
                        return;
                    }
                }
                p.ReplaceCurrentTag("");
            }
            else
            {
                this.FormatCustomAttribute(p, attr, dataSet, dataItem);
            }
        }

        /// <summary>
        /// {layerId} first; then extra fields bound to the layer; whatever those don't handle is
        /// passed to the chart.
        /// </summary>
        internal void FormatCustomAttribute(TemplateParser parser, string attr, int dataSet, int dataItem)
        {
            if (attr.Equals("layerId"))
            {
                parser.ReplaceCurrentTag(this.Formatter.Format(parser.GetValue(), this.LayerId));
                return;
            }

            if (!this.ExtraFields.WriteField(parser, this.Formatter, dataSet, dataItem, attr))
            {
                this.OwnerChart.formatCustomAttr(parser, this.Formatter, dataSet, dataItem, attr);
            }
        }

        /// <summary>
        /// From XValues when given, else spaced evenly across Min/Max, else the index itself.
        /// Example: range 0..10 with 5 points puts index 2 at 10 * 2 / 4 = 5.
        /// </summary>
        internal virtual double getXValue(int pos)
        {
            if ((this.XValues != null) && (this.XValues.Length != 0))
            {
                if ((0 <= pos) && (pos < this.XValues.Length))
                {
                    return this.XValues[pos];
                }
                else
                {
                    return 1.7e308;
                }
            }
            else if (this.MinXValue != 1.7e308 && this.MaxXValue != 1.7e308)
            {
                if (this.PointCount == 1)
                {
                    // A single point sits at the middle of the range; other indexes are missing.
                    return (pos == 0) ? ((this.MinXValue + this.MaxXValue) / 2) : 1.7e308;
                }
                else
                {
                    return (this.MaxXValue - this.MinXValue) * pos / (this.PointCount - 1) + this.MinXValue;
                }
            }
            else
            {
                return pos;
            }
        }

        public virtual double getXPosition(int i)
        {
            return this.getXValue(i);
        }

        /// <summary>
        /// Runs every directive of the template through formatAttr, then lets the parser apply the
        /// formatter to the result.
        /// </summary>
        internal virtual string formatAttr(string queryFormat, int dataSet, int dataItem, double v, int parserFlags)
        {
            TemplateParser parser = new TemplateParser(queryFormat, parserFlags);
            string attr;
            while ((attr = parser.NextDirective()) != null)
            {
                this.formatAttr(parser, attr, dataSet, dataItem, v);
            }
            return parser.ApplyFormat(this.Formatter);
        }

        /// <summary>
        /// Works on a clone so the shared style is untouched; drops the label when laid out taller
        /// than maxHeight plus vertical margins, or at least as wide as maxWidth plus horizontal
        /// margins. Negative limits turn the checks off.
        /// </summary>
        internal virtual void drawTextLabel(int dataSet, int dataItem, double v, TextBoxImpl labelFormat, int xCoor, int yCoor, int align, int maxHeight, int maxWidth)
        {
            if (labelFormat == null)
            {
                return;
            }
            TextBoxImpl label = (TextBoxImpl)labelFormat.Clone();
            label.Text = this.formatAttr(MathUtil.IsNullOrEmpty(label.Text) ? this.getDefaultDataLabel() : label.Text, dataSet, dataItem, v, 4);
            label.PosX += xCoor;
            label.PosY += yCoor;
            label.Alignment = align;
            label.layout(this.Drawing);
            if ((0 <= maxHeight) && (label.Height > (maxHeight + label.TopMargin + label.BottomMargin)))
            {
                return;
            }
            if ((0 <= maxWidth) && (label.Width >= (maxWidth + label.LeftMargin + label.RightMargin)))
            {
                return;
            }
            label.paint(this.Drawing);
        }

        internal virtual void drawTextLabel(int dataSet, int dataItem, double v, TextBoxImpl labelFormat, int xCoor, int yCoor, int align)
        {
            this.drawTextLabel(dataSet, dataItem, v, labelFormat, xCoor, yCoor, align, -1, -1);
        }

        /// <summary>
        /// Sums values of data sets in [begin, end) for one item, skipping missing ones; combine
        /// method 4 adds absolute values.
        /// </summary>
        internal double SumValues(int begin, int end, int dataItem)
        {
            double total = 0;
            for (int i = begin; i < end; ++i)
            {
                double value = this.GetDataValue(i, dataItem);
                if (value != 1.7e308)
                {
                    total += (this.DataCombineMethod == 4) ? Math.Abs(value) : value;
                }
            }
            return total;
        }

        /// <summary>
        /// Returns -1 as soon as a present value is non-zero; otherwise the number of present
        /// zeros, 0 when all are missing.
        /// </summary>
        internal int CountZeroValues(int begin, int end, int dataItem)
        {
            int count = 0;
            for (int i = begin; i < end; ++i)
            {
                double value = this.GetDataValue(i, dataItem);
                if (value != 1.7e308)
                {
                    if (value != 0)
                    {
                        return -1;
                    }
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Stores the rectangle in the unswapped frame by exchanging x/y and width/height when
        /// swapXY is set, then resolves -1 depths and steps.
        /// </summary>
        internal virtual void setSize(int x, int y, int w, int h, bool swapXY)
        {
            if (swapXY)
            {
                int tempPos = x;
                x = y;
                y = tempPos;

                int tempSize = w;
                w = h;
                h = tempSize;
            }

            this.PlotX = x;
            this.PlotY = y;
            this.PlotWidth = w;
            this.PlotHeight = h;
            this.SwapXY = swapXY;

            if (this.DepthX == -1)
            {
                // Auto depth tries min(width, height) / 40, then / 30, then / 20 until it reaches
                // 4: for 120x100 that is 2, then 3, then 5.
                this.DepthX = Math.Max(Math.Min(this.PlotWidth, this.PlotHeight) / 40, 1);
                if (this.DepthX < 4)
                {
                    this.DepthX = Math.Max(Math.Min(this.PlotWidth, this.PlotHeight) / 30, 1);
                }
                if (this.DepthX < 4)
                {
                    this.DepthX = Math.Max(Math.Min(this.PlotWidth, this.PlotHeight) / 20, 1);
                }
            }

            if (this.DepthY == -1)
            {
                // depthStep values of -1 come from set3D() and are settled here, so set3D() must
                // be called before setSize for auto depth to work.
                this.DepthY = this.DepthX;
            }

            if (this.depthStepX == -1)
            {
                this.depthStepX = this.DepthX;
            }

            if (this.depthStepY == -1)
            {
                this.depthStepY = this.DepthY;
            }
        }

        internal virtual void setSize(int x, int y, int w, int h)
        {
            this.setSize(x, y, w, h, false);
        }

        /// <summary>
        /// Swaps the arguments when SwapXY is already on, so the stored depth matches the frame
        /// setSize uses; the step is depth plus gap.
        /// </summary>
        internal virtual void set3D(int xDepth, int yDepth, int xGap, int yGap)
        {
            if (this.SwapXY)
            {
                int tempDepth = xDepth;
                xDepth = yDepth;
                yDepth = tempDepth;

                int tempGap = xGap;
                xGap = yGap;
                yGap = tempGap;
            }

            this.DepthX = xDepth;
            this.DepthY = yDepth;
            this.depthStepX = xDepth + xGap;
            this.depthStepY = yDepth + yGap;
        }

        public virtual void set3D(int d, int zGap)
        {
            this.set3D(d, d, zGap, zGap);
        }

        public virtual void set3D(int d)
        {
            this.set3D(d, 0);
        }

        /// <summary>
        /// Passes -1 so setSize derives the depth from the plot size.
        /// </summary>
        public virtual void set3D()
        {
            this.set3D(-1, 0);
        }

        /// <summary>
        /// With null the move is relative to the plot area's own choice of reference layer; the
        /// order lives in the plot area, not here.
        /// </summary>
        public virtual void moveFront(Layer layer)
        {
            this.OwnerChart.getPlotArea().MoveLayerBefore(this, layer);
        }

        public virtual void moveFront()
        {
            this.moveFront(null);
        }

        public virtual void moveBack(Layer layer)
        {
            this.OwnerChart.getPlotArea().MoveLayerAfter(this, layer);
        }

        public virtual void moveBack()
        {
            this.moveBack(null);
        }

        public virtual void setLineWidth(int w)
        {
            this.LineWidth = w;
        }

        public virtual void setBorderColor(int color, int lightingEffect)
        {
            this.BorderColor = color;
            this.BorderLighting = lightingEffect;
        }

        public virtual void setBorderColor(int color)
        {
            this.setBorderColor(color, 0);
        }

        /// <summary>
        /// The mode value is stored as the data set legend order.
        /// </summary>
        public virtual void setLegend(int legendMode)
        {
            this.setLegendOrder(legendMode);
        }

        public virtual void setLegendOrder(int dataSetOrder)
        {
            this.setLegendOrder(dataSetOrder, -1);
        }

        public virtual void setLegendOrder(int dataSetOrder, int layerOrder)
        {
            this.legendDataSetOrder = dataSetOrder;
            this.legendLayerOrder = layerOrder;
        }

        public virtual void setDataCombineMethod(int m)
        {
            this.DataCombineMethod = m;
        }

        /// <summary>
        /// The new data set joins the last group added; group 0 is created on demand, so calls to
        /// addDataGroup between addDataSet calls start new stack groups.
        /// </summary>
        public virtual DataSet addDataSet(double[] data, int color, string name)
        {
            // Ensure group 0 is created if not already done
            if (this.DataGroupNames.Count <= 0)
            {
                this.addDataGroup("");
            }

            DataSet dataSet = new DataSet(this, this.DataSets.Count, this.DataGroupNames.Count - 1);
            this.DataSets.Add(dataSet);

            dataSet.setData(data);
            dataSet.setDataColor(color);
            dataSet.setDataName(name);
            // Keeps PointCount as the longest data set seen; null data counts as 0.
            this.PointCount = Math.Max(this.PointCount, dataSet.Values == null ? 0 : dataSet.Values.Length);

            return dataSet;
        }

        public virtual DataSet addDataSet(double[] data, int color)
        {
            return this.addDataSet(data, color, null);
        }

        public virtual DataSet addDataSet(double[] data)
        {
            return this.addDataSet(data, -1, null);
        }

        public virtual void addDataGroup(string name)
        {
            this.DataGroupNames.Add(name);
        }

        public virtual void addDataGroup()
        {
            this.addDataGroup(null);
        }

        public virtual void addExtraField(string[] texts)
        {
            this.ExtraFields.AddColumn(texts);
        }

        public virtual void addExtraField(double[] numbers)
        {
            this.ExtraFields.AddColumn(numbers);
        }

        public virtual void addExtraField(DateTime[] dates)
        {
            this.addExtraField(Chart.CTime(dates));
        }

        public virtual void addExtraField2(double[] numbers)
        {
            this.addExtraField(numbers);
        }

        public virtual void addExtraField2(DateTime[] dates)
        {
            this.addExtraField(dates);
        }

        /// <summary>
        /// Out-of-range indexes return null instead of throwing, which WriteChartData relies on to
        /// stop its loop.
        /// </summary>
        public virtual DataSet getDataSet(int i)
        {
            if ((i < 0) || (i >= this.DataSets.Count))
            {
                return null;
            }
            return this.DataSets[i];
        }

        /// <summary>
        /// Index 0 here is the last data set added.
        /// </summary>
        public virtual DataSet getDataSetByZ(int i)
        {
            return this.getDataSet(this.DataSets.Count - i - 1);
        }

        public virtual int getDataSetCount()
        {
            return this.DataSets.Count;
        }

        public virtual void setUseYAxis2(bool b)
        {
            this.setUseYAxis(b ? this.OwnerChart.yAxis2() : this.OwnerChart.yAxis());
        }

        public virtual void setUseYAxis2()
        {
            this.setUseYAxis2(true);
        }

        public virtual void setUseYAxis(Axis a)
        {
            this.yAxisOverride = a;
        }

        /// <summary>
        /// Switching to explicit x values clears any Min/Max range.
        /// </summary>
        public virtual void setXData(double[] xData)
        {
            this.MinXValue = 1.7e308;
            this.MaxXValue = 1.7e308;
            this.XValues = this.FilterXValues(xData);
        }

        public virtual void setXData(DateTime[] xData)
        {
            this.setXData(Chart.CTime(xData));
        }

        /// <summary>
        /// Switching to a range clears any explicit x values; getXValue spreads PointCount points
        /// over it.
        /// </summary>
        public virtual void setXData(double minValue, double maxValue)
        {
            this.MinXValue = minValue;
            this.MaxXValue = maxValue;
            this.XValues = null;
        }

        public virtual void setXData2(double minValue, double maxValue)
        {
            this.setXData(minValue, maxValue);
        }

        public virtual void setXData(DateTime minValue, DateTime maxValue)
        {
            this.setXData(Chart.CTime(minValue), Chart.CTime(maxValue));
        }

        public virtual void setXData2(DateTime minValue, DateTime maxValue)
        {
            this.setXData(minValue, maxValue);
        }

        /// <summary>
        /// The aligned layer's offset is fetched lazily in getExactXCoor, so later changes to it
        /// after the first coordinate query are not seen.
        /// </summary>
        public virtual void alignLayer(Layer layer, int dataSet)
        {
            this.alignedLayer = layer;
            this.alignedDataSet = dataSet;
        }
        public virtual void setBaseLine(double baseLine)
        {
            this.baseLine = baseLine;
        }

        internal virtual int getDataOffset(int dataSet)
        {
            return 0;
        }

        internal double GetMinX()
        {
            return this.getReducedX(new Layer.MinReducer());
        }

        internal double GetMaxX()
        {
            return this.getReducedX(new Layer.MaxReducer());
        }

        /// <summary>
        /// A non-positive result means no positive x value exists and becomes 1.7e308.
        /// </summary>
        internal double GetMinPositiveX()
        {
            double result = this.getReducedX(new Layer.PositiveMinReducer());
            return result <= 0 ? 1.7e308 : result;
        }

        /// <summary>
        /// A non-negative result means no negative x value exists and becomes -1.7e308.
        /// </summary>
        internal double GetMaxNegativeX()
        {
            double result = this.getReducedX(new Layer.NegativeMaxReducer());
            return result >= 0 ? -1.7e308 : result;
        }

        internal bool HasNoXData()
        {
            return ((this.XValues == null) || (this.XValues.Length == 0)) && (this.MinXValue == 1.7e308) && (this.MaxXValue == 1.7e308);
        }

        internal double GetMaxY(Axis axis)
        {
            return this.getReducedY(axis, new Layer.MaxReducer());
        }

        internal double GetMinY(Axis axis)
        {
            return this.getReducedY(axis, new Layer.MinReducer());
        }

        internal double GetPositiveMinY(Axis axis)
        {
            double result = this.getReducedY(axis, new Layer.PositiveMinReducer());
            return result <= 0 ? 1.7e308 : result;
        }

        internal double GetNegativeMaxY(Axis axis)
        {
            double result = this.getReducedY(axis, new Layer.NegativeMaxReducer());
            return result >= 0 ? -1.7e308 : result;
        }

        /// <summary>
        /// Y extents on axis a: stacked layers include running sums per group, combine method 4
        /// reports 0..100 for axes with a stacked group, and other layers reduce raw values of data
        /// sets on the axis.
        /// </summary>
        internal virtual double getReducedY(Axis a, Layer.Reducer f)
        {
            a = this.ResolveAxis(a);
            double result = -f.Combine(-1.7e308, 1.7e308);
            if (1 == this.DataCombineMethod)
            {
                // Stacked data - get a reduction first within datagroups to get the positive and negative
                // cumulative sums.
                for (int item = 0; item < this.PointCount; ++item)
                {
                    // Groups are taken as contiguous runs of data sets in StackGroup order, and
                    // only the first data set of a run decides which axis the run belongs to.
                    int groupStart = 0;
                    for (int groupEnd = 0, group = 0; group < this.DataGroupNames.Count; ++group)
                    {
                        while ((groupEnd < this.DataSets.Count) && (this.getDataSet(groupEnd).StackGroup == group))
                        {
                            ++groupEnd;
                        }
                        if (groupStart < groupEnd)
                        {
                            if (this.ResolveAxis(this.getDataSet(groupStart).YAxis) == a)
                            {
                                double positiveSum = 0;
                                double negativeSum = 0;
                                for (int i = groupStart; i < groupEnd; ++i)
                                {
                                    double value = this.GetDataValue(i, item);
                                    if (value != 1.7e308)
                                    {
                                        result = f.Combine(result, value);
                                        if (value >= 0)
                                        {
                                            positiveSum += value;
                                        }
                                        else
                                        {
                                            negativeSum += value;
                                        }
                                    }
                                }

                                // Once a value exists, the extent also considers the positive and
                                // negative totals: for a maximum with values 3, 4, -2 the result
                                // becomes 7; for a minimum with 3, -1, -2 it becomes -3.
                                if (result != -f.Combine(-1.7e308, 1.7e308))
                                {
                                    if (result > 0)
                                    {
                                        result = f.Combine(result, positiveSum);
                                    }
                                    if (result < 0)
                                    {
                                        result = f.Combine(result, negativeSum);
                                    }
                                }
                            }
                            groupStart = groupEnd;
                        }
                    }
                }
            }
            else if (this.IsStackedOnAxis(a))
            {
                result = f.Combine(0, 100);
            }
            else
            {
                for (int i = 0; i < this.DataSets.Count; ++i)
                {
                    DataSet dataSet = this.getDataSet(i);
                    if (this.ResolveAxis(dataSet.YAxis) == a)
                    {
                        result = f.Accumulate(dataSet.Values, result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True only for combine method 4 when some group's first data set uses this axis.
        /// </summary>
        internal bool IsStackedOnAxis(Axis axis)
        {
            if ((4 == this.DataCombineMethod) && (0 < this.DataSets.Count))
            {
                axis = this.ResolveAxis(axis);
                for (int groupStart = 0, groupEnd = 0, group = 0; group < this.DataGroupNames.Count; ++group)
                {
                    while ((groupEnd < this.DataSets.Count) && (this.getDataSet(groupEnd).StackGroup == group))
                    {
                        ++groupEnd;
                    }
                    if (groupStart < groupEnd)
                    {
                        if (this.ResolveAxis(this.getDataSet(groupStart).YAxis) == axis)
                        {
                            return true;
                        }
                        groupStart = groupEnd;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the stored steps back to screen axes for swapped layers.
        /// </summary>
        internal int GetGapX()
        {
            return !this.SwapXY ? this.depthStepX : this.depthStepY;
        }

        internal int GetGapY()
        {
            return !this.SwapXY ? this.depthStepY : this.depthStepX;
        }

        public virtual int getXCoor(double v)
        {
            return ImageMapUtil.a(this.getExactXCoor(v));
        }

        public virtual int getYCoor(double v, Axis yAxis)
        {
            return ImageMapUtil.a(this.getExactYCoor(v, yAxis));
        }

        public virtual int getYCoor(double v, bool yAxis)
        {
            return this.getYCoor(v, yAxis ? this.OwnerChart.yAxis() : this.OwnerChart.yAxis2());
        }

        public virtual int getYCoor(double v)
        {
            return this.getYCoor(v, null);
        }

        public virtual int xZoneColor(double threshold, int belowColor, int aboveColor)
        {
            return this.OwnerChart.zoneColor(this, this.OwnerChart.xAxis(), threshold, belowColor, aboveColor);
        }

        public virtual int yZoneColor(double threshold, int belowColor, int aboveColor, bool mainAxis)
        {
            return this.yZoneColor(threshold, belowColor, aboveColor, mainAxis ? this.OwnerChart.yAxis() : this.OwnerChart.yAxis2());
        }

        public virtual int yZoneColor(double threshold, int belowColor, int aboveColor, Axis yAxis)
        {
            return this.OwnerChart.zoneColor(this, this.ResolveAxis(yAxis), threshold, belowColor, aboveColor);
        }

        public virtual int yZoneColor(double threshold, int belowColor, int aboveColor)
        {
            return this.yZoneColor(threshold, belowColor, aboveColor, (Axis)null);
        }

        public virtual int xScaleColor(double[] colorScale)
        {
            return this.OwnerChart.scaleColor(this, this.OwnerChart.xAxis(), colorScale);
        }

        public virtual int yScaleColor(double[] colorScale, Axis yAxis)
        {
            return this.OwnerChart.scaleColor(this, this.ResolveAxis(yAxis), colorScale);
        }

        public virtual int yScaleColor(double[] colorScale)
        {
            return this.yScaleColor(colorScale, (Axis)null);
        }

        /// <summary>
        /// Validates the pair first: aggregates need an item below PointCount, data sets need an
        /// existing data set and an item inside its Values. Maps with more than four numbers are
        /// reduced to a bounding box when that box is two pixels or less across in either
        /// direction.
        /// </summary>
        private int[] GetClippedImageMap(int dataSet, int dataItem)
        {
            if ((dataSet < 0) && ((dataItem < 0) || (dataItem >= this.PointCount)))
            {
                return null;
            }
            if ((0 <= dataSet) && ((dataSet >= this.DataSets.Count) || (dataItem < 0) || (this.getDataSet(dataSet).Values == null) || (dataItem >= this.getDataSet(dataSet).Values.Length)))
            {
                return null;
            }

            int[] map = this.getImageMap(dataSet, dataItem);

            // Our image map has at least 3 numbers. (the shape plus one point)
            if ((map == null) || (2 >= map.Length))
            {
                // no image map
                return null;
            }

            if (map.Length > 4)
            {
                // Compute the bounding box
                int minX = map[0];
                int maxX = minX;
                int minY = map[1];
                int maxY = minY;

                // Walks coordinate pairs from the last complete pair down to index 2; the pair at
                // 0 and 1 seeded the box. For length 9 that visits (6,7), (4,5), (2,3).
                for (int i = (map.Length & 0x7ffffffe) - 2; i > 0; i -= 2)
                {
                    int px = map[i];
                    int py = map[i + 1];
                    if (px < minX)
                    {
                        minX = px;
                    }
                    if (py < minY)
                    {
                        minY = py;
                    }
                    if (px > maxX)
                    {
                        maxX = px;
                    }
                    if (py > maxY)
                    {
                        maxY = py;
                    }
                }

                // Entirely out-of-range points
                if ((maxX == 0) && (maxY == 0))
                {
                    // A box whose maximum corner is the origin produces no map.
                    return null;
                }

                // Clip the boundaries to fit the window
                if (minX < 0)
                {
                    minX = 0;
                }
                if (minY < 0)
                {
                    minY = 0;
                }

                // Example: x from 10 to 11 gives width 1, so the four-number box {minX, minY,
                // maxX, maxY} replaces the polygon.
                return ((maxX - minX <= 2) || (maxY - minY <= 2)) ? new int[] { minX, minY, maxX, maxY } : map;
            }
            else
            {
                // No bounding box needed, can just use the polygon as the image map.
                return map;
            }
        }

        internal virtual bool reverseImageMapOrder()
        {
            return false;
        }

        public virtual string getImageCoor(int dataSet, int dataItem, int offsetX, int offsetY)
        {
            StringBuilder builder = new StringBuilder();
            return ImageMapUtil.a(builder, this.GetClippedImageMap(dataSet, dataItem), offsetX, offsetY) ? builder.ToString() : null;
        }

        public virtual string getImageCoor(int dataSet, int dataItem)
        {
            return this.getImageCoor(dataSet, dataItem, 0, 0);
        }

        public virtual string getImageCoor(int dataSet)
        {
            // Passes int.MinValue + 1 as the item index.
            return this.getImageCoor(dataSet, int.MinValue + 1, 0, 0);
        }

        /// <summary>
        /// Data set -1 asks for the aggregate map of an item.
        /// </summary>
        public virtual string getImageCoor2(int dataItem, int offsetX, int offsetY)
        {
            return this.getImageCoor(-1, dataItem, offsetX, offsetY);
        }

        public virtual string getImageCoor2(int dataItem)
        {
            return this.getImageCoor2(dataItem, 0, 0);
        }

        public virtual void setHTMLImageMap(string url, string queryString, string extraAttr)
        {
            this.imageMapUrl = url;
            this.imageMapQuery = queryString;
            this.imageMapExtraAttr = extraAttr;
        }

        public virtual void setHTMLImageMap(string url, string queryString)
        {
            this.setHTMLImageMap(url, queryString, null);
        }

        public virtual void setHTMLImageMap(string url)
        {
            this.setHTMLImageMap(url, null, null);
        }

        /// <summary>
        /// Stored settings from setHTMLImageMap are passed ahead of the arguments to
        /// ImageMapUtil.ValueOrDefault, and the query falls back to getDefaultQueryString; a url of
        /// "{disable}" yields null.
        /// </summary>
        public virtual string getHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
        {
            url = ImageMapUtil.ValueOrDefault(this.imageMapUrl, url);
            if ((url != null) && url.Equals("{disable}"))
            {
                return null;
            }

            queryFormat = ImageMapUtil.ValueOrDefault(this.imageMapQuery, queryFormat);
            queryFormat = ImageMapUtil.ValueOrDefault(queryFormat, this.getDefaultQueryString());
            extraAttr = ImageMapUtil.ValueOrDefault(this.imageMapExtraAttr, extraAttr);

            url = ImageMapUtil.a(url, "{none}", "");
            queryFormat = ImageMapUtil.a(queryFormat, "{none}", "");
            extraAttr = ImageMapUtil.a(extraAttr, "{none}", "");

            url = ImageMapUtil.AppendQuery(url, queryFormat);
            return this.onGetHTMLImageMap(url, extraAttr, offsetX, offsetY);
        }

        /// <summary>
        /// Emits areas item by item, from the last item to the first unless the x axis range is
        /// reversed, so the output order follows that traversal. Each area's url and extra
        /// attributes are the templates filled for that data set and item.
        /// </summary>
        internal virtual string onGetHTMLImageMap(string url, string extraAttr, int offsetX, int offsetY)
        {
            bool isDataSetLevelImageMap = this.isDependOnDataSet(url) || this.isDependOnDataSet(extraAttr);

            StringBuilder builder = new StringBuilder();

            int maxPoints = 0;
            for (int i = 0; i < this.DataSets.Count; ++i)
            {
                maxPoints = Math.Max(maxPoints, this.getDataSet(i).Values == null ? 0 : this.getDataSet(i).Values.Length);
            }

            // Bounding box for each dataset (used for removing nested ImageMaps)
            int[][] boxes = new int[this.DataSets.Count][];
            for (int i = 0; i < boxes.Length; ++i)
            {
                boxes[i] = null;
            }

            for (int n = 0; n < maxPoints; ++n)
            {
                int item = this.OwnerChart.xAxis().IsReversedRange() ? n : maxPoints - n - 1;
                // Data-set level maps loop over every data set; otherwise only k = -1, the
                // aggregate.
                int first = isDataSetLevelImageMap ? 0 : -1;
                for (int last = isDataSetLevelImageMap ? this.DataSets.Count : 0, k = first; k < last; ++k)
                {
                    // Subclasses can reverse data set order within an item through
                    // reverseImageMapOrder.
                    int dataSetIndex = this.reverseImageMapOrder() ? (first + last - 1 - k) : k;
                    double value = this.GetDataValue(dataSetIndex, item);
                    int[] map = this.GetClippedImageMap(dataSetIndex, item);

                    if (map != null)
                    {
                        if (4 == map.Length)
                        {
                            // A box lying fully inside the previous box of the same data set is
                            // skipped.
                            if (this.isAinB(map, boxes[Math.Max(0, dataSetIndex)]))
                            {
                                // The image map is inside another image map.
                                continue;
                            }
                            boxes[Math.Max(0, dataSetIndex)] = map;
                        }

                        // We have an image map to add
                        ImageMapUtil.a(builder, map, offsetX, offsetY, this.formatAttr(url, dataSetIndex, item, value, 2),
                                this.formatAttr(extraAttr, dataSetIndex, item, value, 1));
                    }
                }
            }

            return builder.ToString();
        }

        public virtual string getHTMLImageMap(string url, string queryFormat, string extraAttr)
        {
            return this.getHTMLImageMap(url, queryFormat, extraAttr, 0, 0);
        }

        public virtual string getHTMLImageMap(string url, string queryFormat)
        {
            return this.getHTMLImageMap(url, queryFormat, null, 0, 0);
        }

        public virtual string getHTMLImageMap(string url)
        {
            return this.getHTMLImageMap(url, null, null, 0, 0);
        }

        /// <summary>
        /// Tests containment of rectangle a in b, normalising each corner pair with Min/Max; a null
        /// b contains nothing.
        /// </summary>
        internal virtual bool isAinB(int[] a, int[] b)
        {
            return (b != null) && (Math.Min(b[0], b[2]) <= Math.Min(a[0], a[2])) && (Math.Min(b[1], b[3]) <= Math.Min(a[1], a[3])) && (Math.Max(b[0], b[2]) >= Math.Max(a[0], a[2])) && (Math.Max(b[1], b[3]) >= Math.Max(a[1], a[3]));
        }

        /// <summary>
        /// Built once: points with missing x or outside the current x axis range become 1.7e308, so
        /// axis scaling must be final before the first nearest-point query.
        /// </summary>
        private double[] GetXCoordinates()
        {
            if (this.xCoordinates == null)
            {
                Axis axis = this.OwnerChart.xAxis();
                double lower = Math.Min(axis.getMinValue(), axis.getMaxValue());
                double upper = Math.Max(axis.getMinValue(), axis.getMaxValue());
                this.xCoordinates = new double[this.PointCount];
                for (int i = 0; i < this.PointCount; ++i)
                {
                    double xValue = this.getXValue(i);
                    if ((xValue == 1.7e308) || (xValue > upper) || (xValue < lower))
                    {
                        this.xCoordinates[i] = 1.7e308;
                    }
                    else
                    {
                        this.xCoordinates[i] = this.OwnerChart.valueToCoord(xValue);
                    }
                }
            }
            return this.xCoordinates;
        }

        /// <summary>
        /// Maps the target to a pixel and returns the x value of the nearest point, or 1.7e308 when
        /// none is found.
        /// </summary>
        public virtual double getNearestXValue(double target)
        {
            int index = this.FindNearestIndex(this.OwnerChart.valueToCoord(target));
            return (index >= 0) ? this.getXValue(index) : 1.7e308;
        }

        /// <summary>
        /// Same nearest-point search, accepted only when its x value lies within tolerance of
        /// xValue; with tolerance 0 the match must be exact.
        /// </summary>
        public virtual int getXIndexOf(double xValue, double tolerance)
        {
            int index = this.FindNearestIndex(this.OwnerChart.valueToCoord(xValue));
            return ((index >= 0) && (Math.Abs(this.getXValue(index) - xValue) <= tolerance)) ? index : -1;
        }

        public virtual int getXIndexOf(double xValue)
        {
            return this.getXIndexOf(xValue, 0);
        }

        /// <summary>
        /// Binary search needs sortedIndexes ordered under XValueComparer; the search key is the
        /// sentinel index, which the comparer reads as the target coordinate.
        /// </summary>
        private int FindNearestIndex(double coordinate)
        {
            double[] coords = this.GetXCoordinates();
            if ((coordinate == 1.7e308) || (MathUtil.isEmpty(coords)))
            {
                return -1;
            }

            if (this.sortedIndexes == null)
            {
                this.sortedIndexes = MathUtil.a(coords);
            }
            int pos = Array.BinarySearch(this.sortedIndexes, Layer.XValueComparer.SentinelIndex, new Layer.XValueComparer(coords, coordinate));
            if (0 <= pos)
            {
                return this.sortedIndexes[pos];
            }
            // Not found: ~pos is the insertion point, and past either end the outermost index is
            // returned.
            pos = ~pos;
            if (pos >= this.sortedIndexes.Length)
            {
                return this.sortedIndexes[this.sortedIndexes.Length - 1];
            }
            if (0 == pos)
            {
                return this.sortedIndexes[0];
            }

            int before = this.sortedIndexes[pos - 1];
            int after = this.sortedIndexes[pos];
            // Between two neighbours the closer one wins, ties going to the left; a missing left
            // coordinate always yields the right one.
            if ((coords[before] == 1.7e308) || ((coordinate - coords[before]) > (coords[after] - coordinate)))
            {
                return after;
            }
            else
            {
                return before;
            }
        }

        /// <summary>
        /// Writes the layer as a JSON object: id, x data (filtered, explicit, or as a range with
        /// point count), the data sets under the same filter, and the combine method.
        /// </summary>
        internal void WriteChartData(JsonWriter writer)
        {
            writer.BeginObject().AddIntProperty("id", this.LayerId);

            // Output X-coords
            int[] filter = null;
            int dataSize = MathUtil.isEmpty(this.XValues) ? this.PointCount : this.XValues.Length;
            int plotWidth = this.OwnerChart.getPlotArea().getWidth();

            // Only if data size is > 150% of available width will the data reduction algorithm
            // be effective enough to warrant an output
            if ((0 < plotWidth) && (dataSize * 2 > plotWidth * 3))
            {
                // Result will be based on first, last, and extremities in each pixel
                int left = this.OwnerChart.getPlotArea().getLeftX();
                int right = left + plotWidth;
                // Per pixel slot: the point closest to the pixel centre, the farthest point left
                // of it and the farthest right; -1 means unset and -2 blocks that side from being
                // recorded.
                int[] lowerIdx = new int[plotWidth + 1];
                int[] centerIdx = new int[plotWidth + 1];
                int[] upperIdx = new int[plotWidth + 1];

                MathUtil.Fill<int>(lowerIdx, -1);
                MathUtil.Fill<int>(centerIdx, -1);
                MathUtil.Fill<int>(upperIdx, -1);

                // Mark the min, max and extremities in each pixel (here, NONE values are treated
                // as undef gaps.)
                for (int i = 0; i < dataSize; ++i)
                {
                    double coor = this.GetScaledX(i);
                    if (1.7e308 != coor)
                    {
                        int pixel = (int)MathUtil.Round(coor);
                        if ((pixel >= left) && (pixel <= right))
                        {
                            int slot = pixel - left;
                            int current = centerIdx[slot];
                            if (0 > current)
                            {
                                // When a slot first gets a point, the facing sides of both
                                // neighbouring slots are set to -2.
                                centerIdx[slot] = i; // This is the first data point that hits the pixel
                                if (0 < slot)
                                {
                                    upperIdx[slot - 1] = -2; // Left adjacent pixel is undef (i.e. gap)
                                }
                                if (slot + 1 < upperIdx.Length)
                                {
                                    lowerIdx[slot + 1] = -2; // Right adjacent pixel is undef (i.e. gap)
                                }
                            }
                            else
                            {
                                // Example at pixel 100: 99.8 becomes centre, then 100.1 is closer
                                // and takes over while 99.8 moves to lower, and 100.4 becomes
                                // upper.
                                double offset = coor - pixel;
                                double currentOffset = this.GetScaledX(current) - pixel;
                                if (offset != currentOffset)
                                {
                                    if (Math.Abs(offset) < Math.Abs(currentOffset))
                                    {
                                        centerIdx[slot] = i;
                                        if (currentOffset > 0)
                                        {
                                            if (upperIdx[slot] == -1)
                                            {
                                                upperIdx[slot] = current;
                                            }
                                        }
                                        else if (lowerIdx[slot] == -1)
                                        {
                                            lowerIdx[slot] = current;
                                        }
                                    }
                                    else if (offset > 0)
                                    {
                                        int upper = upperIdx[slot];
                                        if (-2 != upper)
                                        {
                                            if ((0 > upper) || ((this.GetScaledX(upper) - pixel) < offset))
                                            {
                                                upperIdx[slot] = i;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int lower = lowerIdx[slot];
                                        if (-2 != lower)
                                        {
                                            if ((0 > lower) || ((this.GetScaledX(lower) - pixel) > offset))
                                            {
                                                lowerIdx[slot] = i;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Counts the kept indexes so the filter array can be sized exactly before filling
                // it.
                int count = 0;
                for (int i = 0; i < centerIdx.Length; ++i)
                {
                    if (lowerIdx[i] >= 0)
                    {
                        ++count;
                    }
                    if (centerIdx[i] >= 0)
                    {
                        ++count;
                    }
                    if (upperIdx[i] >= 0)
                    {
                        ++count;
                    }
                }

                // Construct the filter
                filter = new int[count];
                count = 0;
                for (int i = 0; i < centerIdx.Length; ++i)
                {
                    if (lowerIdx[i] >= 0)
                    {
                        filter[count++] = lowerIdx[i];
                    }
                    if (centerIdx[i] >= 0)
                    {
                        filter[count++] = centerIdx[i];
                    }
                    if (upperIdx[i] >= 0)
                    {
                        filter[count++] = upperIdx[i];
                    }
                }
                // Sorted so the filtered x values and data set values stay in point order.
                Array.Sort(filter);
            }

            if (filter != null)
            {
                double[] filteredX = new double[filter.Length];
                for (int i = 0; i < filter.Length; ++i)
                {
                    filteredX[i] = this.getXValue(filter[i]);
                }
                writer.AddArrayProperty("xValues", filteredX);
            }
            else if (!MathUtil.isEmpty(this.XValues))
            {
                writer.AddArrayProperty("xValues", this.XValues);
            }
            else if ((this.MinXValue != 1.7e308) && (this.MaxXValue != 1.7e308))
            {
                writer.AddNumberProperty("minX", this.MinXValue).AddNumberProperty("maxX", this.MaxXValue).AddIntProperty("dss", this.PointCount);
            }

            // DataSets - need to be defined after computing filtered xValues
            writer.WriteKey("dataSets").BeginArray();
            DataSet dataSet;
            for (int i = 0; (dataSet = this.getDataSet(i)) != null; ++i)
            {
                dataSet.WriteTo(writer, filter);
            }
            writer.EndArray();

            writer.AddIntProperty("dcm", this.DataCombineMethod);

            writer.EndObject();
        }

        /// <summary>
        /// Setting a format also gives the style a visible color if it still has the hidden marker.
        /// </summary>
        public virtual void setDataLabelFormat(string formatString)
        {
            this.dataLabelStyle.Text = formatString;
            if (this.dataLabelStyle.TextColor == unchecked((int)0xff000000))
            {
                this.dataLabelStyle.TextColor = -65534;
            }
        }

        /// <summary>
        /// Returns the layer style itself, so later changes through the returned box affect every
        /// data set without its own label style.
        /// </summary>
        public virtual TextBox setDataLabelStyle(string font, double fontSize, int fontColor, double fontAngle)
        {
            this.dataLabelStyle.FontName = font;
            this.dataLabelStyle.FontHeight = fontSize;
            this.dataLabelStyle.FontWidth = 0;
            this.dataLabelStyle.TextColor = fontColor;
            this.dataLabelStyle.TextAngle = fontAngle;
            return this.dataLabelStyle;
        }

        public virtual TextBox setDataLabelStyle(string font, double fontSize, int fontColor)
        {
            return this.setDataLabelStyle(font, fontSize, fontColor, 0);
        }

        public virtual TextBox setDataLabelStyle(string font, double fontSize)
        {
            return this.setDataLabelStyle(font, fontSize, -65534, 0);
        }

        public virtual TextBox setDataLabelStyle(string font)
        {
            return this.setDataLabelStyle(font, 8d, -65534, 0);
        }

        public virtual TextBox setDataLabelStyle()
        {
            return this.setDataLabelStyle(null, 8d, -65534, 0);
        }

        /// <summary>
        /// Same as setDataLabelFormat, for labels with a negative data set index.
        /// </summary>
        public virtual void setAggregateLabelFormat(string formatString)
        {
            this.aggregateLabelStyle.Text = formatString;
            if (this.aggregateLabelStyle.TextColor == unchecked((int)0xff000000))
            {
                this.aggregateLabelStyle.TextColor = -65534;
            }
        }

        public virtual TextBox setAggregateLabelStyle(string font, double fontSize, int fontColor, double fontAngle)
        {
            this.aggregateLabelStyle.FontName = font;
            this.aggregateLabelStyle.FontHeight = fontSize;
            this.aggregateLabelStyle.FontWidth = 0;
            this.aggregateLabelStyle.TextColor = fontColor;
            this.aggregateLabelStyle.TextAngle = fontAngle;
            return this.aggregateLabelStyle;
        }

        public virtual TextBox setAggregateLabelStyle(string font, double fontSize, int fontColor)
        {
            return this.setAggregateLabelStyle(font, fontSize, fontColor, 0);
        }

        public virtual TextBox setAggregateLabelStyle(string font, double fontSize)
        {
            return this.setAggregateLabelStyle(font, fontSize, -65534, 0);
        }

        public virtual TextBox setAggregateLabelStyle(string font)
        {
            return this.setAggregateLabelStyle(font, 8d, -65534, 0);
        }

        public virtual TextBox setAggregateLabelStyle()
        {
            return this.setAggregateLabelStyle(null, 8d, -65534, 0);
        }

        /// <summary>
        /// Assigning through the indexer replaces any earlier custom label for the same pair;
        /// alignment -1 equals the 0xffffffff marker and is resolved in getDataLabelStyle.
        /// </summary>
        public virtual TextBox addCustomDataLabel(int dataSet, int dataItem, string label, string font, double fontSize, int fontColor, double fontAngle)
        {
            TextBoxImpl box = new TextBoxImpl();
            this.customLabels[(dataSet << 20) | dataItem] = box;

            box.setText(label);
            box.setFontStyle(font);
            box.setFontSize(fontSize);
            box.setFontColor(fontColor);
            box.setFontAngle(fontAngle);
            box.setAlignment(-1);

            return box;
        }

        public virtual TextBox addCustomDataLabel(int dataSet, int dataItem, string label, string font, double fontSize, int fontColor)
        {
            return this.addCustomDataLabel(dataSet, dataItem, label, font, fontSize, fontColor, 0);
        }

        public virtual TextBox addCustomDataLabel(int dataSet, int dataItem, string label, string font, double fontSize)
        {
            return this.addCustomDataLabel(dataSet, dataItem, label, font, fontSize, -65534, 0);
        }

        public virtual TextBox addCustomDataLabel(int dataSet, int dataItem, string label, string font)
        {
            return this.addCustomDataLabel(dataSet, dataItem, label, font, 8d, -65534, 0);
        }

        public virtual TextBox addCustomDataLabel(int dataSet, int dataItem, string label)
        {
            return this.addCustomDataLabel(dataSet, dataItem, label, null, 8d, -65534, 0);
        }

        public virtual TextBox addCustomGroupLabel(int dataGroup, int dataItem, string label, string font, double fontSize, int fontColor, double fontAngle)
        {
            // Groups are stored as data set -group - 2, so group 0 uses -2 and never meets the
            // aggregate index -1.
            return this.addCustomDataLabel(-dataGroup - 2, dataItem, label, font, fontSize, fontColor, fontAngle);
        }

        public virtual TextBox addCustomGroupLabel(int dataGroup, int dataItem, string label, string font, double fontSize, int fontColor)
        {
            return this.addCustomGroupLabel(dataGroup, dataItem, label, font, fontSize, fontColor, 0);
        }

        public virtual TextBox addCustomGroupLabel(int dataGroup, int dataItem, string label, string font, double fontSize)
        {
            return this.addCustomGroupLabel(dataGroup, dataItem, label, font, fontSize, -65534, 0);
        }

        public virtual TextBox addCustomGroupLabel(int dataGroup, int dataItem, string label, string font)
        {
            return this.addCustomGroupLabel(dataGroup, dataItem, label, font, 8d, -65534, 0);
        }

        public virtual TextBox addCustomGroupLabel(int dataGroup, int dataItem, string label)
        {
            return this.addCustomGroupLabel(dataGroup, dataItem, label, null, 8d, -65534, 0);
        }

        public virtual TextBox addCustomAggregateLabel(int dataItem, string label, string font, double fontSize, int fontColor, double fontAngle)
        {
            // Aggregate labels use data set -1.
            return this.addCustomDataLabel(-1, dataItem, label, font, fontSize, fontColor, fontAngle);
        }

        public virtual TextBox addCustomAggregateLabel(int dataItem, string label, string font, double fontSize, int fontColor)
        {
            return this.addCustomAggregateLabel(dataItem, label, font, fontSize, fontColor, 0);
        }

        public virtual TextBox addCustomAggregateLabel(int dataItem, string label, string font, double fontSize)
        {
            return this.addCustomAggregateLabel(dataItem, label, font, fontSize, -65534, 0);
        }

        public virtual TextBox addCustomAggregateLabel(int dataItem, string label, string font)
        {
            return this.addCustomAggregateLabel(dataItem, label, font, 8d, -65534, 0);
        }

        public virtual TextBox addCustomAggregateLabel(int dataItem, string label)
        {
            return this.addCustomAggregateLabel(dataItem, label, null, 8d, -65534, 0);
        }

        /// <summary>
        /// Fills data set defaults (-1 color from the chart's auto colors, -1 edge color from
        /// BorderColor, -1 line width from LineWidth) before adding legend keys, so keys see the
        /// final colors.
        /// </summary>
        internal virtual void layoutLegend()
        {
            for (int i = 0; i < this.DataSets.Count; ++i)
            {
                DataSet dataSet = this.getDataSet(i);
                if (dataSet.DataColor == -1)
                {
                    dataSet.DataColor = this.OwnerChart.autoColor();
                }

                this.OwnerChart.setColor(-65529, dataSet.DataColor);
                if (dataSet.EdgeColor == -1)
                {
                    dataSet.EdgeColor = this.BorderColor;
                }

                if (dataSet.LineWidth == -1)
                {
                    dataSet.LineWidth = this.LineWidth;
                }

                dataSet.SymbolStyle.Prepare(this.Drawing);
            }

            // Add the legend areas of each datasets (if all layers and datasets are masked
            // by empty legend text.)
            if ((this.legendDataSetOrder != 2) && (this.OwnerChart.getLegend() != null))
            {
                this.addLegendKeys();
            }
        }

        /// <summary>
        /// Resolves symbol colors against each data set's final data and edge colors.
        /// </summary>
        internal virtual void layoutChart()
        {
            for (int i = 0; i < this.DataSets.Count; ++i)
            {
                DataSet dataSet = this.getDataSet(i);
                this.OwnerChart.setColor(-65529, dataSet.DataColor);
                dataSet.SymbolStyle.ResolveColors(this.Drawing, dataSet.DataColor, dataSet.EdgeColor);
            }
        }

        /// <summary>
        /// Runs x data through the chart's filter; when the filter hands back the very same array
        /// it is cloned, then NaN entries are turned into 1.7e308.
        /// </summary>
        internal double[] FilterXValues(double[] xData)
        {
            // data filter
            double[] filtered = this.OwnerChart.filterData(xData);
            if (filtered != null && filtered == xData)
            {
                // make a copy if no filter installed
                filtered = MathUtil.CloneArray<double>(xData);
            }

            return MathUtil.ReplaceNaN(filtered, 1.7e308);
        }

        /// <summary>
        /// Legend text uses dataItem -1, so only data set, group and custom fields resolve.
        /// </summary>
        private string FormatLegendText(TemplateParser parser, int dataSetIndex)
        {
            string attr;
            while ((attr = parser.NextDirective()) != null)
            {
                this.formatAttr(parser, attr, dataSetIndex, -1, 0);
            }
            return parser.ApplyFormat(this.Formatter);
        }

        /// <summary>
        /// Draws in the layer's unswapped frame: every method exchanges x and y (and the two
        /// depths) when swapXY is set, before calling the drawing area.
        /// </summary>
        internal class LayerPainter
        {
            private DrawArea area;

            private bool swapXY;

            private int depthX;

            private int depthY;

            internal LayerPainter(DrawArea area, bool swapXY, int depthX, int depthY)
            {
                this.area = area;
                this.swapXY = swapXY;
                this.depthX = depthX;
                this.depthY = depthY;
            }

            /// <summary>
            /// Intersects the current clip with the rectangle, whose right and bottom edges are
            /// inclusive (x + width - 1); returns the previous clip, which must be handed to
            /// RestoreClipRect afterwards.
            /// </summary>
            internal virtual int[] SetClipRect(int x, int y, int width, int height)
            {
                int[] saved = this.area.GetClipRect();
                if (this.swapXY)
                {
                    this.area.setClipRect(Math.Max(saved[0], y), Math.Max(saved[1], x), Math.Min(saved[2], y + height - 1), Math.Min(saved[3], x + width - 1));
                }
                else
                {
                    this.area.setClipRect(Math.Max(saved[0], x), Math.Max(saved[1], y), Math.Min(saved[2], x + width - 1), Math.Min(saved[3], y + height - 1));
                }
                return saved;
            }

            internal virtual void RestoreClipRect(int[] clip)
            {
                this.area.setClipRect(clip[0], clip[1], clip[2], clip[3]);
            }

            internal virtual void DrawLine(double x1, double y1, double x2, double y2, int color, int width)
            {
                if (this.swapXY)
                {
                    double temp1 = x1;
                    x1 = y1;
                    y1 = temp1;
                    double temp2 = x2;
                    x2 = y2;
                    y2 = temp2;
                }
                this.area.line(x1, y1, x2, y2, color, width);
            }

            internal virtual void Flush()
            {
                this.area.FlushCanvas();
            }

            internal virtual void DrawLineWidth(double x1, double y1, double x2, double y2, int color, int width)
            {
                if (this.swapXY)
                {
                    double temp1 = x1;
                    x1 = y1;
                    y1 = temp1;
                    double temp2 = x2;
                    x2 = y2;
                    y2 = temp2;
                }
                this.area.DrawLineWidth(x1, y1, x2, y2, color, width);
            }

            internal virtual void DrawEdge(double x1, double y1, double x2, double y2, int color)
            {
                this.DrawLine(x1, y1, x2, y2, color, 1);
            }

            internal virtual void DrawPolygon(double[] xCoors, double[] yCoors, int edgeColor, int fillColor)
            {
                if (this.swapXY)
                {
                    this.area.polygon(yCoors, xCoors, edgeColor, fillColor);
                }
                else
                {
                    this.area.polygon(xCoors, yCoors, edgeColor, fillColor);
                }
            }

            internal void DrawLineObject(LineObj line1, LineObj line2, int value1, int value2, int value3, int value4, int value5, int value6, int value7, int value8)
            {
                this.area.DrawLayerLine(this.swapXY, line1, line2, value1, value2, value3, value4, value5, value6, value7, value8);
            }

            internal virtual void DrawRect(int x1, int y1, int x2, int y2, int edgeColor, int fillColor, int raisedEffect)
            {
                if (this.swapXY)
                {
                    int temp1 = x1;
                    x1 = y1;
                    y1 = temp1;
                    int temp2 = x2;
                    x2 = y2;
                    y2 = temp2;
                }
                this.area.rect(x1, y1, x2, y2, edgeColor, fillColor, raisedEffect);
            }

            internal virtual void DrawSurface(int x1, int y1, int x2, int y2, int edgeColor, int fillColor)
            {
                if (this.swapXY)
                {
                    int temp1 = x1;
                    x1 = y1;
                    y1 = temp1;
                    int temp2 = x2;
                    x2 = y2;
                    y2 = temp2;
                }
                // Depths are swapped along with the coordinates so the extrusion keeps its screen
                // direction.
                int dx = this.swapXY ? this.depthY : this.depthX;
                int dy = this.swapXY ? this.depthX : this.depthY;
                this.area.surface(x1, y1, x2, y2, dx, dy, edgeColor, fillColor);
            }

            /// <summary>
            /// Extrudes the edge (x1,y1)-(x2,y2) by the depth into a quadrilateral. Equal shades
            /// draw one polygon in an adjusted color; different shades draw two triangles, (0,1,2)
            /// and (0,2,3), each with shade values per vertex.
            /// </summary>
            internal void DrawBar3D(double x1, double y1, double shade1, double x2, double y2, double shade2, int color)
            {
                if (this.swapXY)
                {
                    double temp1 = x1;
                    x1 = y1;
                    y1 = temp1;
                    double temp2 = x2;
                    x2 = y2;
                    y2 = temp2;
                }
                int dx = this.swapXY ? this.depthY : this.depthX;
                int dy = this.swapXY ? this.depthX : this.depthY;
                double[] xs = new double[4];
                double[] ys = new double[4];
                xs[0] = x1;
                ys[0] = y1;
                xs[1] = x1 + dx;
                ys[1] = y1 - dy;
                xs[2] = x2 + dx;
                ys[2] = y2 - dy;
                xs[3] = x2;
                ys[3] = y2;

                if (shade1 == shade2)
                {
                    int shadedColor = this.area.adjustBrightness(this.area.getARGBColor(color), shade1);
                    this.area.DrawPolygonRaw(xs, ys, shadedColor);
                    if ((color != shadedColor) && ((shadedColor & 0xffff0000L) == 0xfffe0000L))
                    {
                        this.area.freeColor(shadedColor);
                    }
                }
                else
                {
                    this.area.DrawPolygonPoint(xs[0], ys[0], shade1, xs[1], ys[1], shade1, xs[2], ys[2], shade2, color);
                    this.area.DrawPolygonPoint(xs[0], ys[0], shade1, xs[2], ys[2], shade2, xs[3], ys[3], shade2, color);
                }
            }

            /// <summary>
            /// Equal ids are never distinct; otherwise the resolved ARGB values are compared.
            /// </summary>
            internal bool IsDistinctColor(int color1, int color2)
            {
                return (color1 != color2) && this.area.getARGBColor(color1) != this.area.getARGBColor(color2);
            }
        }

        /// <summary>
        /// Registered drawing for a data set's legend icon: its GetZOrder returns the legend key
        /// width, GetLayerCount the key height, and Render draws a key in the data set color.
        /// </summary>
        internal class LegendIconSource : DrawLayer
        {
            internal DataSet Source;

            internal LegendIconSource(DataSet source)
            {
                this.Source = source;
            }

            internal LegendBox GetLegend()
            {
                return this.Source.OwnerLayer.OwnerChart.getLegend();
            }

            internal override int GetZOrder()
            {
                return this.GetLegend().GetKeyWidth();
            }

            internal override int GetLayerCount()
            {
                return this.GetLegend().GetKeyHeight();
            }

            internal override void Render(DrawArea area, int x, int y)
            {
                this.GetLegend().DrawKey(area, x, y, this.Source.DataColor, 0, null, null, unchecked((int)0xff000000));
            }
        }

        /// <summary>
        /// Folds values into a running result; Accumulate skips 1.7e308 and returns current
        /// unchanged for null or empty arrays.
        /// </summary>
        internal abstract class Reducer
        {
            internal abstract double Combine(double current, double value);

            internal double Accumulate(double[] values, double current)
            {
                if (!MathUtil.isEmpty(values))
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        if (values[i] != 1.7e308)
                        {
                            current = this.Combine(current, values[i]);
                        }
                    }
                }
                return current;
            }
        }

        private class MinReducer : Layer.Reducer
        {
            internal override double Combine(double current, double value)
            {
                return Math.Min(current, value);
            }
        }

        private class MaxReducer : Layer.Reducer
        {
            internal override double Combine(double current, double value)
            {
                return Math.Max(current, value);
            }
        }

        /// <summary>
        /// Smallest positive value; a non-positive current counts as empty, so the first positive
        /// value replaces it and non-positive values are ignored.
        /// </summary>
        private class PositiveMinReducer : Layer.Reducer
        {
            internal override double Combine(double current, double value)
            {
                if (current <= 0)
                {
                    return (value <= 0) ? 1.7e308 : value;
                }
                return (value <= 0) ? current : Math.Min(current, value);
            }
        }

        /// <summary>
        /// Largest negative value; a non-negative current counts as empty, so the first negative
        /// value replaces it and non-negative values are ignored.
        /// </summary>
        private class NegativeMaxReducer : Layer.Reducer
        {
            internal override double Combine(double current, double value)
            {
                if (current >= 0)
                {
                    return (value >= 0) ? -1.7e308 : value;
                }
                return (value >= 0) ? current : Math.Max(current, value);
            }
        }

        /// <summary>
        /// Resolves legend text for one data set through the layer's template fields.
        /// </summary>
        internal class LegendKeyProvider : TextSource
        {
            private Layer layer;

            private int dataSetIndex;

            internal LegendKeyProvider(Layer layer, int dataSetIndex)
            {
                this.layer = layer;
                this.dataSetIndex = dataSetIndex;
            }

            internal override string ResolveText(string text, int flags)
            {
                return this.layer.FormatLegendText(new TemplateParser(text, flags), this.dataSetIndex);
            }
        }

        /// <summary>
        /// Orders point indexes by their pixel coordinate against a target: missing coordinates
        /// sort below every real target, and Array.BinarySearch passes the sentinel as the second
        /// argument, so the coordinate comes from the first.
        /// </summary>
        private class XValueComparer : System.Collections.Generic.IComparer<int>
        {
            // Stands in for the searched coordinate in place of an array index.
            internal const int SentinelIndex = -1073741823;

            private double[] coordinates;

            private double target;

            internal XValueComparer(double[] coordinates, double target)
            {
                this.coordinates = coordinates;
                this.target = target;
            }

            public int Compare(int x, int y)
            {
                double value = (x != SentinelIndex) ? this.coordinates[x] : this.coordinates[y];
                if (value == 1.7e308)
                {
                    return (this.target != 1.7e308) ? -1 : 0;
                }

                return (this.target != 1.7e308) ? Math.Sign(value - this.target) : 1;
            }
        }
    }
}
