using System;
using System.Collections.Generic;
using ChartDirector.Internal;

namespace ChartDirector
{
    public abstract class BaseMeter : BaseChart
    {
        internal int AxisColor = unchecked((int)(0xffff0001));

        internal int AxisWidth = 1;
        internal double MinValue = 0;
        internal double MaxValue = 100;
        internal SortedList<double, string> Labels = new SortedList<double, string>();
        internal int LabelOffset;
        internal bool LabelInside = true;
        internal TextBoxImpl LabelStyle = new TextBoxImpl();
        internal int MajorTickLength = -10;
        internal int MinorTickLength = -6;
        internal int MicroTickLength = -3;
        internal int MajorTickWidth = 1;
        internal int MinorTickWidth = 1;
        internal int MicroTickWidth = 1;
        internal int MajorTickColor = unchecked((int)(0xffff0001));
        internal int MinorTickColor = unchecked((int)(0xffff0001));
        internal int MicroTickColor = unchecked((int)(0xffff0001));

        internal BaseMeter(int x, int y, int bgColor, int edgeColor, int raisedEffect)
        {
            setSize(x, y);
            setBackground(bgColor, edgeColor, raisedEffect);
        }

        //
        // @desc Add a pointer to the meter. If the edge color is -1, the fill color is used.
        //
        public virtual MeterPointer addPointer(double value, int fillColor, int edgeColor)
        {
            if (edgeColor == -1)
                edgeColor = fillColor;

            MeterPointer m = createPointer(MathUtil.b(value, 0.0), fillColor, edgeColor);
            addDrawObj(m);
            return m;
        }


        //
        // @param2 MeterPointer addPointer(@value, @fillColor)
        //  @value - the pointer value.
        //  @fillColor - the pointer fill color. The outline will be in the same color.
        // @desc Draw a pointer in the meter.
        //
        public virtual MeterPointer addPointer(double value, int fillColor)
        {
            return addPointer(value, fillColor, -1);
        }


        //
        // @param3 MeterPointer addPointer(@value)
        //  @value - the pointer value.
        // @desc Draw a pointer in the meter.
        //
        public virtual MeterPointer addPointer(double value)
        {
            return addPointer(value, unchecked((int)(0xffff0001)), -1);
        }



        //
        // @param5 setScale(@lowerLimit, @upperLimit, @majorTickInc, @minorTickInc, @microTickInc)
        //  @lowerLimit - the lowest value on the meter.
        //  @upperLimit - the highest value on the meter.
        //  @majorTickInc - major tick increment. Use 0 to hide all ticks.
        //  @minorTickInc - minor tick increment. Use 0 to disable minor ticks.
        //  @microTickInc - micro tick increment. Use 0 to disable micro ticks.
        // @desc Set the limits of the meter, and the major, minor and micro tick increments for the meter.
        //
        public virtual void setScale(double lowerLimit, double upperLimit, double majorTickInc, double minorTickInc, double microTickInc)
        {
            // Some non-zero scale range is required.
            if (lowerLimit == upperLimit)
                return;

            MinValue = lowerLimit;
            MaxValue = upperLimit;
            if ((majorTickInc != 0) && (majorTickInc != 1.7e+308))
            {
                Labels.Clear();
                if (lowerLimit > upperLimit)
                {
                    double temp = lowerLimit;
                    lowerLimit = upperLimit;
                    upperLimit = temp;
                }

                majorTickInc = System.Math.Max((upperLimit - lowerLimit) / 2000, System.Math.Abs(majorTickInc));
                if ((minorTickInc != 0) && (minorTickInc != 1.7e+308))
                    minorTickInc = System.Math.Max((upperLimit - lowerLimit) / 10000, System.Math.Abs(minorTickInc));
                if ((microTickInc != 0) && (microTickInc != 1.7e+308))
                    microTickInc = System.Math.Max((upperLimit - lowerLimit) / 50000, System.Math.Abs(microTickInc));

                double epsilon = majorTickInc * 0.0001;
                double inc = upperLimit;
                if (isCircular())
                    inc -= epsilon;
                else
                    inc += epsilon;

                for (double i = lowerLimit; i <= inc; i += majorTickInc)
                {
                    addLabel(i, "^");
                    if ((minorTickInc != 0) && (minorTickInc != 1.7e+308))
                    {
                        for (double j = i; j < System.Math.Min(upperLimit, i + majorTickInc) - epsilon;
                            j += minorTickInc)
                        {
                            if (j != i)
                                addLabel(j, "-");
                            if ((microTickInc != 0) && (microTickInc != 1.7e+308))
                            {
                                for (double k = j + microTickInc;
                                    k < System.Math.Min(upperLimit, j + minorTickInc) - epsilon;
                                    k += microTickInc)
                                {
                                    addLabel(k, ":");
                                }
                            }
                        }
                    }
                }
            }
        }


        //
        // @param4 setScale(@lowerLimit, @upperLimit, @majorTickInc, @minorTickInc)
        //  @param {none} See the version above that takes 5 parameters.
        //
        public virtual void setScale(double lowerLimit, double upperLimit, double majorTickInc, double minorTickInc)
        {
            setScale(lowerLimit, upperLimit, majorTickInc, minorTickInc, 0);
        }


        //
        // @param3 setScale(@lowerLimit, @upperLimit, @majorTickInc)
        //  @param {none} See the version above that takes 5 parameters.
        //
        public virtual void setScale(double lowerLimit, double upperLimit, double majorTickInc)
        {
            setScale(lowerLimit, upperLimit, majorTickInc, 0, 0);
        }


        //
        // @param2 setScale(@lowerLimit, @upperLimit)
        //  @lowerLimit - the lowest value on the meter.
        //  @upperLimit - the highest value on the meter.
        // @desc Set the limits of the meter.
        //
        public virtual void setScale(double lowerLimit, double upperLimit)
        {
            setScale(lowerLimit, upperLimit, 0, 0, 0);
        }


        //
        // @param3 setScale(@lowerLimit, @upperLimit, @labels)
        //  @lowerLimit - the lowest value on the meter.
        //  @upperLimit - the highest value on the meter.
        // @desc Set the limits of the meter. In addition, major tick labels are added at equal
        // intervals between the lower limit and the upper limit.
        //
        public virtual void setScale(double lowerLimit, double upperLimit, string[] labels)
        {
            // Non-zero scale range required.
            if (lowerLimit == upperLimit)
                return;

            MinValue = lowerLimit;
            MaxValue = upperLimit;
            Labels.Clear();
            if (labels != null) {
                double spacing = (upperLimit - lowerLimit) / Math.Max(1, (isCircular() ? labels.Length :
                    labels.Length - 1));
                for (int i = 0; i < labels.Length; ++i)
                    addLabel(lowerLimit + spacing * i, labels[i]);
            }
        }


        //
        // @param4 setScale(@lowerLimit, @upperLimit, @labels, @format)
        // @desc Set the limits of the meter, and add numeric labels at equal intervals, formatted
        // using the format string.
        //
        public virtual void setScale(double lowerLimit, double upperLimit, double[] labels, string formatString)
        {
            // Non-zero scale range required.
            if (lowerLimit == upperLimit)
                return;

            MinValue = lowerLimit;
            MaxValue = upperLimit;
            Labels.Clear();
            if (labels != null) {
                if (MathUtil.IsNullOrEmpty(formatString))
                    formatString = "{value}";

                double spacing = (upperLimit - lowerLimit) / Math.Max(1, (isCircular() ? labels.Length :
                    labels.Length - 1));
                for (int i = 0; i < labels.Length; ++i) {
                    if (labels[i] == -1.7e+308)
                        addLabel(lowerLimit + spacing * i, "-"); //minor tick
                    else if (labels[i] == -1.6e+308)
                        addLabel(lowerLimit + spacing * i, ":"); //micro tick
                    else if (labels[i] != 1.7e+308) {
                        string result = format(formatString, labels[i]);
                        if ((result.Length > 0) && (result[0] == '-') && (formatString[0] != '-'))
                            result = "\\" + result;
                        addLabel(lowerLimit + spacing * i, result);
                    }
                }
            }
        }


        //
        // @param3 setScale(@lowerLimit, @upperLimit, @labels)
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual void setScale(double lowerLimit, double upperLimit, double[] labels)
        {
            setScale(lowerLimit, upperLimit, labels, null);
        }


        //
        // @deprecated setScale2(@lowerLimit, @upperLimit, @labels)
        // @desc Same as setScale().
        //
        public virtual void setScale2(double lowerLimit, double upperLimit, string[] labels)
        {
            setScale(lowerLimit, upperLimit, labels);
        }


        //
        // @deprecated setScale3(@lowerLimit, @upperLimit, @labels, @format)
        // @desc Same as setScale().
        //
        public virtual void setScale3(double lowerLimit, double upperLimit, double[] labels, string formatString)
        {
            setScale(lowerLimit, upperLimit, labels, formatString);
        }


        //
        // @deprecated setScale3(@lowerLimit, @upperLimit, @labels)
        // @desc Same as setScale().
        //
        public virtual void setScale3(double lowerLimit, double upperLimit, double[] labels)
        {
            setScale(lowerLimit, upperLimit, labels, null);
        }


        internal virtual bool isCircular()
        {
            return false;
        }


        //
        // @void addLabel(@pos, @label)
        //  @pos - the position of the label to add.
        //  @label - the text for the new major tick label. An empty label removes the tick.
        // @desc Add a major tick label in the meter.
        //
        public virtual void addLabel(double pos, string label)
        {
            if (MathUtil.IsNullOrEmpty(label))
                Labels.Remove(pos);
            else
                Labels[pos] = label;
        }


        //
        // @String getLabel(@i)
        //  @i - a number.
        // @desc Returns the label for the specified tick position.
        //
        // @return (String) - the label of the tick at the specified position.
        //
        public virtual string getLabel(double i)
        {
            return MathUtil.lookupValue<double, string>(Labels, i, null);
        }


        //
        // @double[] getTicks()
        // @desc Get the list of tick positions configured for the meter.
        //
        // @return (double[]) - an array of tick positions.
        //
        public virtual double[] getTicks()
        {
            double[] result = new double[Labels.Count];
            Labels.Keys.CopyTo(result, 0);
            return result;
        }


        //
        // @param4 TextBox setLabelStyle(@font, @fontSize, @fontColor, @fontAngle)
        // @desc Set the font, size, color and angle of the labels. A negative font size keeps the
        // current size.
        //
        public virtual TextBox setLabelStyle(string font, double fontSize, int fontColor, double fontAngle)
        {
            LabelStyle.FontName = font;
            if (fontSize >= 0)
                LabelStyle.FontHeight = fontSize;
            LabelStyle.TextColor = fontColor;
            LabelStyle.TextAngle = fontAngle;
            return LabelStyle;
        }


        //
        // @param3 TextBox setLabelStyle(@font, @fontSize, @fontColor)
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual TextBox setLabelStyle(string font, double fontSize, int fontColor)
        {
            return setLabelStyle(font, fontSize, fontColor, 0);
        }


        //
        // @param2 TextBox setLabelStyle(@font, @fontSize)
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual TextBox setLabelStyle(string font, double fontSize)
        {
            return setLabelStyle(font, fontSize, unchecked((int)(0xffff0002)), 0);
        }


        //
        // @param1 TextBox setLabelStyle(@font)
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual TextBox setLabelStyle(string font)
        {
            return setLabelStyle(font, -1, unchecked((int)(0xffff0002)), 0);
        }


        //
        // @param0 TextBox setLabelStyle()
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual TextBox setLabelStyle()
        {
            return setLabelStyle("bold", -1, unchecked((int)(0xffff0002)), 0);
        }


        //
        // @void setLabelPos(@labelInside, @labelOffset)
        //  @labelInside - The position of the labels, true = inside, false = outside.
        //  @labelOffset - the extra offset from the standard label position.
        // @desc Set the label positioning for the meter.
        //
        public virtual void setLabelPos(bool labelInside, int labelOffset)
        {
            LabelInside = labelInside;
            LabelOffset = labelOffset;
        }


        //
        // @param1 setLabelPos(@labelInside)
        //  @param {none} See the version above that takes 2 parameters.
        public virtual void setLabelPos(bool labelInside)
        {
            setLabelPos(labelInside, 0);
        }


        //
        // @void setLabelFormat(@formatString)
        //  @formatString - The formatting string for the major tick label format.
        // @desc Set the format of the major tick labels. The tag "{value}" in the format string is
        // replaced by the label value.
        //
        public virtual void setLabelFormat(string formatString)
        {
            LabelStyle.Text = formatString;
        }


        //
        // @void setTickLength(@majorLen, @minorLen, @microLen)
        //  @majorLen - the length of the major tick.
        //  @minorLen - the length of the minor tick.
        //  @microLen - the length of the micro tick.
        // @desc Set the length of the major, minor, and micro ticks.
        //
        public virtual void setTickLength(int majorLen, int minorLen, int microLen)
        {
            MajorTickLength = majorLen;
            MinorTickLength = minorLen;
            MicroTickLength = microLen;
        }


        //
        // @param2 setTickLength(@majorLen, @minorLen)
        //  @param {none} See the version above that takes 3 parameters.
        //
        public virtual void setTickLength(int majorLen, int minorLen)
        {
            setTickLength(majorLen, minorLen, (int)MathUtil.Round(minorLen * 0.5));
        }


        //
        // @param1 setTickLength(@majorLen)
        //  @param {none} See the version above that takes 3 parameters.
        //
        public virtual void setTickLength(int majorLen)
        {
            setTickLength(majorLen, (int)MathUtil.Round(majorLen * 0.6), (int)MathUtil.Round(majorLen * 0.3));
        }


        //
        // @void setLineWidth(@axisWidth, @majorTickWidth, @minorTickWidth, @microTickWidth);
        //  @axisWidth - the line width of the axis.
        //  @majorTickWidth - the line width of the major ticks.
        //  @minorTickWidth - the line width of the minor ticks.
        //  @microTickWidth - the line width of the micro ticks.
        // @desc Sets the width of the axis and the ticks on the meter.
        //
        public virtual void setLineWidth(int axisWidth, int majorTickWidth, int minorTickWidth, int microTickWidth)
        {
            AxisWidth = axisWidth;
            MajorTickWidth = majorTickWidth;
            MinorTickWidth = minorTickWidth;
            MicroTickWidth = microTickWidth;
        }


        //
        // @param3 setLineWidth(@axisWidth, @majorTickWidth, @minorTickWidth)
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual void setLineWidth(int axisWidth, int majorTickWidth, int minorTickWidth)
        {
            setLineWidth(axisWidth, majorTickWidth, minorTickWidth, 1);
        }


        //
        // @param2 setLineWidth(@axisWidth, @majorTickWidth)
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual void setLineWidth(int axisWidth, int majorTickWidth)
        {
            setLineWidth(axisWidth, majorTickWidth, 1, 1);
        }


        //
        // @param1 setLineWidth(@axisWidth)
        //  @param {none} See the version above that takes 4 parameters.
        //
        public virtual void setLineWidth(int axisWidth)
        {
            setLineWidth(axisWidth, 1, 1, 1);
        }


        //
        // @param3 setMeterColors(@axisColor, @labelColor, @tickColor)
        //  @axisColor - the line color of the axis.
        //  @labelColor - the text color of the labels.
        //  @tickColor - the color of the ticks.
        // @desc Sets the line color of the axis, and the text color for labels and ticks.
        //
        public virtual void setMeterColors(int axisColor, int labelColor, int tickColor)
        {
            AxisColor = axisColor;
            if (labelColor != -1)
                LabelStyle.TextColor = labelColor;
            if (tickColor != -1)
                MajorTickColor = MinorTickColor = MicroTickColor = tickColor;
        }


        //
        // @param2 setMeterColors(@axisColor, @labelColor)
        //  @param {none} See the version above that takes 3 parameters.
        //
        public virtual void setMeterColors(int axisColor, int labelColor)
        {
            setMeterColors(axisColor, labelColor, -1);
        }


        //
        // @param1 setMeterColors(@axisColor)
        //  @param {none} See the version above that takes 3 parameters.
        //
        public virtual void setMeterColors(int axisColor)
        {
            setMeterColors(axisColor, -1, -1);
        }


        //
        // @void addColorScale(@colorStops, @startPos, @startWidth, @endPos, @endWidth, @edgeColor)
        //  @colorStops - alternating values and colors.
        //  @startPos - the pos of the start point of the color scale.
        //  @startWidth - the width of the color scale at its starting point.
        //  @endPos - the pos of the end point of the color scale.
        //  @endWidth - the width of the color scale at its end point.
        //  @edgeColor - the border of the color scale.
        // @desc Add a color scale to the meter.
        //
        public virtual void addColorScale(double[] colorStops, int startPos, int startWidth, int endPos, int endWidth, int edgeColor)
        {
            if ((colorStops == null) || (colorStops.Length < 3))
                return;

            // Convert the stops into value/color/value/color segments
            if ((colorStops.Length % 2) == 1)
            {
                int pt = 0;
                double[] newArray = new double[colorStops.Length * 2 - 2];
                for (int i = 0; i < colorStops.Length - 2; i += 2)
                {
                    newArray[pt++] = colorStops[i];
                    newArray[pt++] = colorStops[i + 1];
                    newArray[pt++] = colorStops[i + 2];
                    newArray[pt++] = colorStops[i + 1];
                }

                colorStops = newArray;
            }

            addDrawObj(createColorScale(colorStops, startPos, startWidth, endPos, endWidth, edgeColor)).setZOrder(4095);
        }


        //
        // @param5 addColorScale(@colorStops, @startPos, @startWidth, @endPos, @endWidth)
        //  @param {none} See the version above that takes 6 parameters.
        //
        public virtual void addColorScale(double[] colorStops, int startPos, int startWidth, int endPos, int endWidth)
        {
            addColorScale(colorStops, startPos, startWidth, endPos, endWidth, -1);
        }


        //
        // @param4 addColorScale(@colorStops, @startPos, @startWidth, @endPos)
        //  @param {none} See the version above that takes 6 parameters.
        //
        public virtual void addColorScale(double[] colorStops, int startPos, int startWidth, int endPos)
        {
            addColorScale(colorStops, startPos, startWidth, endPos, ColorScale.NoValue, -1);
        }


        //
        // @param3 addColorScale(@colorStops, @startPos, @startWidth)
        //  @param {none} See the version above that takes 6 parameters.
        //
        public virtual void addColorScale(double[] colorStops, int startPos, int startWidth)
        {
            addColorScale(colorStops, startPos, startWidth, ColorScale.NoValue, ColorScale.NoValue, -1);
        }


        //
        // @param1 addColorScale(@colorStops)
        //  @param {none} See the version above that takes 6 parameters.
        //
        public virtual void addColorScale(double[] colorStops)
        {
            addColorScale(colorStops, ColorScale.NoValue, ColorScale.NoValue, ColorScale.NoValue, ColorScale.NoValue, -1);
        }




        //
        // @int getCoor(@v)
        //  @v - the value.
        // @desc Get the coordinate of a specified value on the meter.
        //
        public virtual int getCoor(double v)
        {
            return (int)MathUtil.Round(getExactCoor(v));
        }


        //
        // @desc Create a pointer object for the meter.
        //
        internal abstract MeterPointer createPointer(double pos, int fillColor, int edgeColor);


        //
        // @desc Create a color scale object for the meter.
        //
        internal abstract ColorScale createColorScale(double[] colorStops, int startPos, int startWidth, int endPos, int endWidth, int edgeColor);


        //
        // @desc Get the exact coordinate of a specified value on the meter.
        //
        internal abstract double getExactCoor(double v);


        //
        // @desc Draw the axis for the meter.
        //
        internal abstract void drawAxis(DrawArea d, int axisColor, int axisWidth);


        //
        // @desc Draw a tick for the meter.
        //
        internal abstract void drawTick(DrawArea d, double v, int tickLength, int tickWidth, int tickColor);


        //
        // @desc Draw the tick label at the specified value.
        //
        internal abstract void drawLabel(DrawArea d, TextBoxImpl t, double pos);


        //
        // @void drawLabels(@d)
        //  @d - DrawArea to collect drawing objects.
        // @desc Draw the ticks and labels for the meter.
        //
        internal virtual void drawLabels(DrawArea d)
        {
            double[] labelPos = getTicks();
            for (int i = 0; i < labelPos.Length; ++i)
            {
                string label = getLabel(labelPos[i]);

                if (!MathUtil.IsNullOrEmpty(label))
                {
                    char first = label[0];
                    if (first == '-')
                        drawTick(d, labelPos[i], MinorTickLength, MinorTickWidth, MinorTickColor);
                    else if (first == ':')
                        drawTick(d, labelPos[i], MicroTickLength, MicroTickWidth, MicroTickColor);
                    else if (first != '~')
                        drawTick(d, labelPos[i], MajorTickLength, MajorTickWidth, MajorTickColor);

                    if (first == '\\' && label.Length >= 2)
                        first = label[1];
                    label = label.Substring((first == '-' || first == '~' || first == ':') ? 1 : 0);

                    if (!MathUtil.IsNullOrEmpty(label))
                    {
                        TextBoxImpl t = (TextBoxImpl)LabelStyle.Clone();
                        t.Text = format(label, labelPos[i]);
                        drawLabel(d, t, labelPos[i]);
                    }
                }
            }
        }


        private string format(string formatString, double value)
        {
            // special handling of single "^"
            if (formatString.Equals("^"))
            {
                formatString = LabelStyle.Text;
                if (MathUtil.IsNullOrEmpty(formatString))
                    formatString = "{value}";
            }

            TemplateParser p = new TemplateParser(formatString, 0);
            for (;;) {
                string id = p.NextDirective();
                if (id == null)
                    return p.ApplyFormat(numberFormat);

                if (id.Equals("value"))
                    p.ReplaceCurrentTag(numberFormat.Format(p.GetValue(), value));
            }
        }


        internal override void onLayoutChart()
        {
        }


        internal override void onLayoutLegend()
        {
        }


        internal override void onPaint()
        {
            drawExtraObjs(8191);
            drawAxis(drawArea, AxisColor, AxisWidth);
            drawLabels(drawArea);
            drawExtraObjs(65534);
        }


        internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
        {
            return null;
        }


        internal abstract class ColorScale : DrawObj
        {
            internal const int NoValue = -2147483647;

            protected ColorScale()
            {
            }
        }
    }
}
