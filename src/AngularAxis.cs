using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using ChartDirector.Internal;
using System.Text;

namespace ChartDirector
{
    /// <summary>
    /// An angular axis on a PolarChart.
    /// </summary>
    public class AngularAxis
    {
        private PolarChart m_polarChart;
        private DrawArea m_drawArea;
        private NumberFormatter m_formatEvaluator;
        private double m_angularStart;
        private double m_angularEnd;
        private double m_startAngle;
        private bool m_reverse;
        private int m_gap;
        private TextBoxImpl2 m_labelTextBox;
        private SortedList<double, string> m_angularPos = new SortedList<double, string>();
        private SortedList<double, TextBoxImpl2> m_labelBoxCache = new SortedList<double, TextBoxImpl2>();
        private List<AxisZone> m_zone = new List<AxisZone>();

        //
        //Constructor.
        //
        internal AngularAxis(PolarChart c, DrawArea d, NumberFormatter fe)
        {
            //
            // Initializes internal variables
            //
            m_polarChart = c;
            m_drawArea = d;
            m_formatEvaluator = fe;

            // The angular start and end values.
            m_angularStart = 0;
            m_angularEnd = 360;

            // The starting angle of the angular axis.
            m_startAngle = 0;

            // Reverse direction flag
            m_reverse = false;

            // The gap between the axis labels and the axis line.
            m_gap = 10;

            // The Text box object used as template for all axis labels.
            m_labelTextBox = new TextBoxImpl2(d);
            m_labelTextBox.setFontStyle("bold");
            m_labelTextBox.setFontSize(10);
            m_labelTextBox.setText("{value}");
        }


        /// <summary>
        /// <para>Sets the style of the axis labels.</para>
        /// </summary>
        /// <param name="font">Font face if font (a font name or file name) or
        /// generic font family.</param>
        /// <param name="fontSize">Font height in points.</param>
        /// <param name="fontColor">Font color.</param>
        /// <param name="fontAngle">Font rotation angle, in degrees.</param>
        /// <returns>The TextBox object that controls the font of the labels.</returns>
        public virtual TextBox setLabelStyle(String font, double fontSize, int fontColor, double fontAngle)
        {
            m_labelTextBox.setFontStyle(font);
            m_labelTextBox.setFontSize(fontSize);
            m_labelTextBox.setFontColor(fontColor);
            m_labelTextBox.setFontAngle(fontAngle);

            return m_labelTextBox;
        }

        public virtual TextBox setLabelStyle(String font, double fontSize, int fontColor)
        {
            return setLabelStyle(font, fontSize, fontColor, 0);
        }

        public virtual TextBox setLabelStyle(String font, double fontSize)
        {
            return setLabelStyle(font, fontSize, Chart.TextColor, 0);
        }

        public virtual TextBox setLabelStyle(String font)
        {
            return setLabelStyle(font, 10, Chart.TextColor, 0);
        }

        public virtual TextBox setLabelStyle()
        {
            return setLabelStyle("bold", 10, Chart.TextColor, 0);
        }

        /// <summary>
        /// Sets the gap between the axis and the labels.
        /// </summary>
        /// <param name="gap">The gap between the axis and the labels.</param>
        public virtual void setLabelGap(int gap)
        {
            m_gap = gap;
        }

        /// <summary>
        /// Sets the starting angle of the angular axis. This is the angle of the axis position
        /// with value = AngularStart.
        /// </summary>
        /// <param name="angle">The starting angle of the angular axis.</param>
        public virtual void setAngle(double angle)
        {
            m_startAngle = angle;
        }

        /// <summary>
        /// Sets whether the angular axis is reversed.
        /// </summary>
        /// <param name="b">True to reverse the angular axis, false otherwise.</param>
        public virtual void setReverse(bool b)
        {
            m_reverse = b;
        }

        /// <summary>
        /// Reverses the angular axis.
        /// </summary>
        public virtual void setReverse()
        {
            setReverse(true);
        }

        /// <summary>
        /// Sets the angular axis labels at equal spacing. Labels must either be an array of
        /// strings, or an array of numbers formatted using standard C format specifiers.
        /// </summary>
        /// <param name="labels">The array of axis labels.</param>
        /// <returns>A TextBox object that controls the styles of the axis labels.</returns>
        public virtual TextBox setLabels(String[] labels)
        {
            //
            // Only process non-empty array
            //
            if ((null != labels) && (labels.Length != 0))
            {
                //
                // Update the lower and upper limit to fit the entire array.
                //
                m_angularStart = 0;
                m_angularEnd = labels.Length;

                //
                // Clear the existing labels.
                //
                m_angularPos.Clear();

                //
                // Add the new labels.
                //
                for (int i = 0; i < labels.Length; ++i)
                    addLabel(i, labels[i]);
            }

            //
            // Return the TextBox object that controls the styles of the axis labels.
            //
            return m_labelTextBox;
        }

        /// <summary>
        /// Sets the radial axis labels at equal spacing. Labels must either be an array of
        /// strings, or an array of numbers formatted using standard C format specifiers.
        /// </summary>
        /// <param name="formatString">Format specifier in C printf format. If (C printf format is not
        /// supported by the runtime environment, it can also be "precision" or "precision[,Length[,maxLength]]"
        /// in which "precision" is the number of digits after the decimal point, and "Length"
        /// and "maxLength" are the minimum and maximum lengths of the formatted output. If
        /// C formatting is not supported, it can also be "default" to use default formatting.</param>
        /// <param name="labels">The array of axis labels.</param>
        /// <returns>A TextBox object that controls the styles of the axis labels.</returns>
        public virtual TextBox setLabels(double[] labels, String formatString)
        {
            //
            // Only process non-empty array
            //
            if ((null != labels) && (labels.Length != 0))
            {
                //
                // Update the lower and upper limit to fit the entire array.
                //
                m_angularStart = 0;
                m_angularEnd = labels.Length;

                //
                // Format the labels as strings.
                //
                if (MathUtil.IsNullOrEmpty(formatString))
                    formatString = "{value}";

                //
                // Clear the existing labels.
                //
                m_angularPos.Clear();

                //
                // Add the new labels.
                //
                for (int i = 0; i < labels.Length; ++i)
                {
                    if (Chart.NoValue != labels[i])
                        addLabel(i, formatValue(formatString, labels[i], true));
                    else
                        addLabel(i, "");
                }
            }

            //
            // Return the TextBox object that controls the styles of the axis labels.
            //
            return m_labelTextBox;
        }

        /// <summary>
        /// Sets the angular axis labels at equal spacing. Labels must be an array of strings.
        /// </summary>
        /// <param name="labels">The array of axis labels.</param>
        /// <returns>A TextBox object that controls the styles of the axis labels.</returns>
        public virtual TextBox setLabels(double[] labels)
        {
            return setLabels(labels, null);
        }


        /// <summary>
        /// <para>Deprecated. Use setLabels.</para>
        /// <para>Sets the angular axis labels at equal spacing. Labels must either be an array of
        /// strings, or an array of numbers formatted using standard C format specifiers.</para>
        /// </summary>
        /// <param name="formatString">Format specifier in C printf format. If (C printf format is not
        /// supported by the runtime environment, it can also be "precision", or
        /// "precision[,Length[,maxLength]]" in which "precision" is the number of digits
        /// after the decimal point, and "Length" and "maxLength" are the minimum and maximum
        /// lengths of the formatted output. If C formatting is not supported, it can also be
        /// "default" to use default formatting.</param>
        /// <param name="labels">The array of axis labels.</param>
        /// <returns>A TextBox object that controls the styles of the axis labels.</returns>
        public virtual TextBox setLabels2(double[] labels, String formatString)
        {
            return setLabels(labels, formatString);
        }


        /// <summary>
        /// <para>Deprecated. Use setLabels.</para>
        /// <para>Sets the angular axis labels at equal spacing. Labels must either be an array of
        /// strings, or an array of numbers formatted using default formatting.</para>
        /// </summary>
        /// <param name="labels">The array of axis labels.</param>
        /// <returns>A TextBox object that controls the styles of the axis labels.</returns>
        public virtual TextBox setLabels2(double[] labels)
        {
            return setLabels(labels);
        }

        /// <summary>
        /// Adds an axis label at a specified position.
        /// </summary>
        /// <param name="pos">The position of this axis label.</param>
        /// <param name="label">The label text.</param>
        public virtual void addLabel(double pos, String label)
        {
            //
            // Use an empty string if label is NULL
            //
            m_angularPos[pos] = label == null ? "" : label;
        }


        /// <summary>
        /// Sets the angular axis labels at linear scale. Labels must be an array of strings.
        /// </summary>
        /// <param name="lowerLimit">The lower limit of the angular axis scale.</param>
        /// <param name="upperLimit">The upper limit of the angular axis scale.</param>
        /// <param name="labels">The array of axis labels. The labels are placed at equal spacing
        /// between the lower and upper limits of the angular axis. For example, if the scale
        /// goes from 0 to 360, and there are 4 labels, they will be placed at 90 degrees interval.
        /// There must be at least 2 labels.</param>
        public virtual void setLinearScale(double lowerLimit, double upperLimit, String[] labels)
        {
            //
            // Update the lower and upper limit.
            //
            m_angularStart = lowerLimit;
            m_angularEnd = upperLimit;

            //
            // Clear the axis labels
            //
            m_angularPos.Clear();

            //
            // Only process non-empty array
            //
            if ((null != labels) && (labels.Length != 0))
            {
                //
                // Add one label for each position. Equal spacing between positions.
                //
                double step = (upperLimit - lowerLimit) / labels.Length;
                for (int i = 0; i < labels.Length; ++i)
                    addLabel(lowerLimit + step * i, labels[i]);
            }
        }


        /// <summary>
        /// <para>Deprecated. Use setLinearScale.</para>
        /// <para>Sets the angular axis labels at linear scale. Labels must be an array of strings.</para>
        /// </summary>
        /// <param name="lowerLimit">The lower limit of the angular axis scale.</param>
        /// <param name="upperLimit">The upper limit of the angular axis scale.</param>
        /// <param name="labels">The array of axis labels. The labels are placed at equal spacing
        /// between the lower and upper limits of the angular axis. For example, if the scale
        /// goes from 0 to 360, and there are 4 labels, they will be placed at 90 degrees interval.
        /// There must be at least 2 labels.</param>
        public virtual void setLinearScale2(double lowerLimit, double upperLimit, String[] labels)
        {
            setLinearScale(lowerLimit, upperLimit, labels);
        }


        /// <summary>
        /// Sets the angular axis labels at linear scale. Uses automatic labelling if label step is
        /// not specified.
        /// </summary>
        /// <param name="lowerLimit">The lower limit of the angular axis scale.</param>
        /// <param name="upperLimit">The upper limit of the angular axis scale.</param>
        /// <param name="majorTickInc">The increment between major tick marks (labels). Set it to 0
        /// to use automatic labelling.</param>
        /// <param name="minorTickInc">The increment between minor tick marks.</param>
        public virtual void setLinearScale(double lowerLimit, double upperLimit, double majorTickInc, double minorTickInc)
        {
            //
            // Update the lower and upper limit.
            //
            m_angularStart = lowerLimit;
            m_angularEnd = upperLimit;

            //
            // Clear the axis labels
            //
            if ((majorTickInc != 0) && (majorTickInc != Chart.NoValue))
            {
                //
                // Clear all labels
                //
                m_angularPos.Clear();

                //
                // Ensure the lower limit is smaller than the upper limit.
                //
                if (lowerLimit > upperLimit)
                {
                    double tmp = lowerLimit;
                    lowerLimit = upperLimit;
                    upperLimit = tmp;
                }

                //
                // Avoid too many ticks. Use heuristic that minTickInc should at least be 1/2000 of the
                // axis range, and minSubTickInc should be at least 1/10000 of axis range.
                //
                majorTickInc = Math.Max((upperLimit - lowerLimit) / 2000, Math.Abs(majorTickInc));

                if (minorTickInc != 0)
                    minorTickInc = Math.Max((upperLimit - lowerLimit) / 10000, Math.Abs(minorTickInc));

                //
                // Add the increments
                //
                double epsilon = majorTickInc * 0.0001;
                for (double currentValue = lowerLimit; currentValue < upperLimit - epsilon; currentValue += majorTickInc)
                {
                    addLabel(currentValue, "^");

                    if (minorTickInc != 0)
                    {
                        for (double currentSubValue = currentValue + minorTickInc;
                            currentSubValue < currentValue + majorTickInc - epsilon; currentSubValue += minorTickInc)
                            addLabel(currentSubValue, "-");
                    }
                }
            }
        }


        /// <summary>
        /// Sets the angular axis labels at linear scale with automatic labelling.
        /// </summary>
        /// <param name="lowerLimit">The lower limit of the angular axis scale.</param>
        /// <param name="upperLimit">The upper limit of the angular axis scale.</param>
        /// <param name="majorTickInc">The increment between major tick marks (labels). Set it to 0
        /// to use automatic labelling.</param>
        public virtual void setLinearScale(double lowerLimit, double upperLimit, double majorTickInc)
        {
            setLinearScale(lowerLimit, upperLimit, majorTickInc, 0);
        }


        /// <summary>
        /// Sets the angular axis labels at linear scale with automatic labelling.
        /// </summary>
        /// <param name="lowerLimit">The lower limit of the angular axis scale.</param>
        /// <param name="upperLimit">The upper limit of the angular axis scale.</param>
        public virtual void setLinearScale(double lowerLimit, double upperLimit)
        {
            setLinearScale(lowerLimit, upperLimit, 0, 0);
        }


        //
        // Convert from angular axis value to angular pos
        //
        internal int getAngleIndex(double value)
        {
            return (int)MathUtil.Round(valueToAngle(value));
        }

        //
        // Convert from angular axis value to angular pos
        //
        internal double valueToAngle(double value)
        {
            double angle = (value - m_angularStart) / (m_angularEnd - m_angularStart) * 360;
            return m_reverse ? MathUtil.Mod(m_startAngle - angle, 360)
                : MathUtil.Mod(m_startAngle + angle, 360);
        }

        //
        // Convert from screen angle to angular axis value
        //
        internal double angleToValue(double angle)
        {
            angle = m_reverse ? MathUtil.Mod(m_startAngle - angle, 360)
                : MathUtil.Mod(angle - m_startAngle, 360);
            return angle / 360.0 * (m_angularEnd - m_angularStart) + m_angularStart;
        }


        //
        // Whether the axis values run in the descending angular direction
        //
        internal bool isDescending()
        {
            return m_reverse ^ (m_angularStart > m_angularEnd);
        }


        //
        // Get the label of a position
        //
        private String getRawLabel(double pos)
        {
            return MathUtil.lookupValue(m_angularPos as IDictionary<double, string>, pos, null);
        }

        //
        // Get an axis label of a position (formatted as text)
        //
        internal String getTickLabel(double pos)
        {
            return formatRawLabel(getRawLabel(pos), pos, true);
        }

        //
        // Format a raw label (ticks and axis has different formatting options)
        //
        private String formatRawLabel(String format, double value, bool includeHidden)
        {
            if (MathUtil.IsNullOrEmpty(format))
                return null;

            if (format.Equals("^"))
                return formatValue(m_labelTextBox.getText(), value, false);

            char c0 = format[0];
            char c1 = (format.Length > 1) ? format[1] : '\0';


            if ((c0 == '-') || (c0 == '~'))
            {
                //
                // Tick mark starting with "~" or "-" is hidden.
                //

                if (c1 == '~')
                {
                    //
                    // Return null for pattern such as -~~text or ~~text unless hidden text is included.
                    //
                    return includeHidden ? format.Substring(2) : null;
                }
                else if ((c1 == '\\') && (format.Length > 2) && (format[2] == '~'))
                {
                    //
                    // Strip away a "-\~text" to leave "~text" only
                    //
                    return format.Substring(2);
                }
                else
                {
                    //
                    // Strip away the leading "-" or "~"
                    //
                    return format.Substring(1);
                }
            }
            else if (c0 == '\\')
            {
                //
                // This is a token sequence starting with "\-" or "\~". Strip away just the "\".
                //
                if ((c1 == '-') || (c1 == '~'))
                    return format.Substring(1);
            }

            //
            // Other non-empty text represents axis label
            //
            return format;
        }

        /// <summary>
        /// Returns all tick values. Major ticks and minor ticks are included.
        /// </summary>
        /// <returns>An array containing the tick values.</returns>
        public virtual double[] getTicks()
        {
            return getTicks(true, true);
        }

        /// <summary>
        /// Returns all tick values, optionally excluding hidden ticks and minor ticks.
        /// </summary>
        /// <param name="includeMinorTicks">True to include minor tick, false to exclude
        /// minor ticks.</param>
        /// <param name="includeHiddenTicks">True to include hidden ticks, false to exclude
        /// hidden ticks.</param>
        /// <returns>An array containing the tick values.</returns>
        internal virtual double[] getTicks(bool includeMinorTicks, bool includeHiddenTicks)
        {
            double[] ret = new double[m_angularPos.Count];
            int totalTicks = 0;

            foreach (KeyValuePair<double, string> keyValue in m_angularPos)
            {
                string raw = keyValue.Value;
                if (MathUtil.IsNullOrEmpty(raw) || raw.StartsWith("~~"))
                    continue;

                char c = raw[0];
                if (!includeMinorTicks && (c == '-'))
                    continue;

                if (!includeHiddenTicks && (c == '~'))
                    continue;

                ret[totalTicks++] = keyValue.Key;
            }

            if (totalTicks == ret.Length)
                return ret;

            double[] ret2 = new double[totalTicks];
            Array.Copy(ret, 0, ret2, 0, totalTicks);
            return ret2;
        }

        /// <summary>
        /// Adds a highlighted zone from a start value to an end value.
        /// </summary>
        /// <param name="startValue">The start value of the zone.</param>
        /// <param name="endValue">The end value of the zone. If it is less than the start
        /// value, it is wrapped around the axis.</param>
        /// <param name="startRadius">The start radius of the zone.</param>
        /// <param name="endRadius">The end radius of the zone.</param>
        /// <param name="fillColor">Fill color of the zone.</param>
        /// <param name="edgeColor">Edge color of the zone.</param>
        public virtual void addZone(double startValue, double endValue, double startRadius,
            double endRadius, int fillColor, int edgeColor)
        {
            //
            // Add to array of zones
            //
            edgeColor = edgeColor == -1 ? fillColor : edgeColor;
            m_zone.Add(new AxisZone(startValue, endValue, startRadius, endRadius, fillColor, edgeColor));
        }

        /// <summary>
        /// Adds a highlighted zone from a start value to an end value.
        /// </summary>
        /// <param name="startValue">The start value of the zone.</param>
        /// <param name="endValue">The end value of the zone. If it is less than the start
        /// value, it is wrapped around the axis.</param>
        /// <param name="startRadius">The start radius of the zone.</param>
        /// <param name="endRadius">The end radius of the zone.</param>
        /// <param name="color">Fill and edge color of the zone.</param>
        public virtual void addZone(double startValue, double endValue, double startRadius,
            double endRadius, int color)
        {
            addZone(startValue, endValue, startRadius, endRadius, color, -1);
        }

        /// <summary>
        /// Adds a highlighted zone from a start value to an end value.
        /// </summary>
        /// <param name="startValue">The start value of the zone.</param>
        /// <param name="endValue">The end value of the zone. If it is less than the start
        /// value, it is wrapped around the axis.</param>
        /// <param name="fillColor">Fill color of the zone.</param>
        /// <param name="edgeColor">Edge color of the zone.</param>
        public virtual void addZone(double startValue, double endValue, int fillColor, int edgeColor)
        {
            addZone(startValue, endValue, Chart.NoValue, Chart.NoValue, fillColor, edgeColor);
        }

        /// <summary>
        /// Adds a highlighted zone from a start value to an end value.
        /// </summary>
        /// <param name="startValue">The start value of the zone.</param>
        /// <param name="endValue">The end value of the zone. If it is less than the start
        /// value, it is wrapped around the axis.</param>
        /// <param name="color">Fill and edge color of the zone.</param>
        public virtual void addZone(double startValue, double endValue, int color)
        {
            addZone(startValue, endValue, Chart.NoValue, Chart.NoValue, color, -1);
        }

        /// <summary>
        /// Deprecated. Use addZone.
        /// </summary>
        public virtual void addZone2(double startValue, double endValue, int fillColor, int edgeColor)
        {
            addZone(startValue, endValue, Chart.NoValue, Chart.NoValue, fillColor, edgeColor);
        }

        /// <summary>
        /// Deprecated. Use addZone.
        /// </summary>
        public virtual void addZone2(double startValue, double endValue, int color)
        {
            addZone(startValue, endValue, Chart.NoValue, Chart.NoValue, color, -1);
        }

        //
        // Functions for HTML image map
        //

        //
        // Generate the HTML image map of the angular labels
        //
        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="queryFormat">
        /// <para>The query string format of the URI.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="extraAttr">Extra attributes to add to the HTML image map tag
        /// in addition to the standard HREF and ALT attributes.</param>
        /// <param name="offsetX">The x offset used to convert from chart drawing coordinates to
        /// HTML image map coordinates.</param>
        /// <param name="offsetY">The y offset used to convert from chart drawing coordinates to
        /// HTML image map coordinates.</param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getHTMLImageMap(String url, String queryFormat, String extraAttr,
            int offsetX, int offsetY)
        {
            //
            // Check if image map is disabled.
            //
            if ((null != url) && url.Equals("{disable}"))
                return null;

            queryFormat = ImageMapUtil.ValueOrDefault(queryFormat, getDefaultQueryFormat());
            url = ImageMapUtil.AppendQuery(url, queryFormat);

            //
            // Go through the labels to add hotspots for them.
            //
            StringBuilder buffer = new StringBuilder();
            double[] labels = getTicks();
            for (int i = 0; i < labels.Length; ++i)
            {
                TextBoxImpl2 labelBox = MathUtil.lookupValue(m_labelBoxCache as IDictionary<double,TextBoxImpl2>, labels[i], null);
                if (null != labelBox)
                {
                    ImageMapUtil.a(buffer, ImageMapUtil.a(labelBox.GetImageCorners(), offsetX, offsetY),
                        formatQuery(url, labels[i], 2), formatQuery(extraAttr, labels[i], 1));
                }
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="queryFormat">
        /// <para>The query string format of the URI.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="extraAttr">Extra attributes to add to the HTML image map tag
        /// in addition to the standard HREF and ALT attributes.</param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getHTMLImageMap(String url, String queryFormat, String extraAttr)
        {
            return getHTMLImageMap(url, queryFormat, extraAttr, 0, 0);
        }

        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="queryFormat">
        /// <para>The query string format of the URI.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getHTMLImageMap(String url, String queryFormat)
        {
            return getHTMLImageMap(url, queryFormat, null, 0, 0);
        }

        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getHTMLImageMap(String url)
        {
            return getHTMLImageMap(url, null, null, 0, 0);
        }

        //
        // Generate the HTML image map of the axis if it can be clicked
        //
        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="noOfSegments">The number of segments the axis circle is divided into to define the HTML
        /// image map hotspots.</param>
        /// <param name="mapWidth">The width of the image map hotspot.</param>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="queryFormat">
        /// <para>The query string format of the URI.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="extraAttr">Extra attributes to add to the HTML image map tag
        /// in addition to the standard HREF and ALT attributes.</param>
        /// <param name="offsetX">The x offset used to convert from chart drawing coordinates to
        /// HTML image map coordinates.</param>
        /// <param name="offsetY">The y offset used to convert from chart drawing coordinates to
        /// HTML image map coordinates.</param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getAxisImageMap(int noOfSegments, int mapWidth, String url, String queryFormat,
            String extraAttr, int offsetX, int offsetY)
        {
            noOfSegments = Math.Max(2, noOfSegments);
            offsetX += m_polarChart.getCenterX();
            offsetY += m_polarChart.getCenterY();
            //
            // Check if image map is disabled.
            //
            if ((null != url) && url.Equals("{disable}"))
                return null;

            queryFormat = ImageMapUtil.ValueOrDefault(queryFormat, getDefaultQueryFormat());
            url = ImageMapUtil.AppendQuery(url, queryFormat);

            //
            // Add the hotspots
            //
            int radius = m_polarChart.getRadius() + mapWidth / 2;
            int innerRadius = radius - mapWidth;
            StringBuilder buffer = new StringBuilder();

            double maxWidthPerSeg = Math.Abs(m_angularEnd - m_angularStart) / (noOfSegments * 10000);

            for (int i = 0; i < noOfSegments; ++i)
            {
                double startAngle = MathUtil.Mod(m_startAngle + 360 * i / noOfSegments, 360);
                double endAngle = startAngle + 360 / noOfSegments;

                // The label value to use for this hotspot.
                double mapValue = MathUtil.normalized(angleToValue((startAngle + endAngle) / 2),
                        maxWidthPerSeg);

                int[] c = ImageMapUtil.a(radius, radius, innerRadius, innerRadius,
                    MathUtil.toRadians(startAngle), MathUtil.toRadians(endAngle));
                ImageMapUtil.a(buffer, ImageMapUtil.a(c, offsetX, offsetY),
                    formatQuery(url, mapValue, 2), formatQuery(extraAttr, mapValue, 1));
            }

            return buffer.ToString();
        }


        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="noOfSegments">The number of segments the axis circle is divided into to define the HTML
        /// image map hotspots.</param>
        /// <param name="mapWidth">The width of the image map hotspot.</param>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="queryFormat">
        /// <para>The query string format of the URI.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="extraAttr">Extra attributes to add to the HTML image map tag
        /// in addition to the standard HREF and ALT attributes.</param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getAxisImageMap(int noOfSegments, int mapWidth, String url,
            String queryFormat, String extraAttr)
        {
            return getAxisImageMap(noOfSegments, mapWidth, url, queryFormat, extraAttr, 0, 0);
        }

        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="noOfSegments">The number of segments the axis circle is divided into to define the HTML
        /// image map hotspots.</param>
        /// <param name="mapWidth">The width of the image map hotspot.</param>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <param name="queryFormat">
        /// <para>The query string format of the URI.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getAxisImageMap(int noOfSegments, int mapWidth, String url,
            String queryFormat)
        {
            return getAxisImageMap(noOfSegments, mapWidth, url, queryFormat, null, 0, 0);
        }

        /// <summary>
        /// Gets the HTML image map that corresponds to the angular axis.
        /// </summary>
        /// <param name="noOfSegments">The number of segments the axis circle is divided into to define the HTML
        /// image map hotspots.</param>
        /// <param name="mapWidth">The width of the image map hotspot.</param>
        /// <param name="url">
        /// <para>The URI the image map hotspot should link to when the hotspot is clicked.</para>
        /// <para>See ImageMapHandler for details about this parameter.</para>
        /// </param>
        /// <returns>The HTML fragment of the image map. Returns null if the axis is hidden.</returns>
        public virtual String getAxisImageMap(int noOfSegments, int mapWidth, String url)
        {
            return getAxisImageMap(noOfSegments, mapWidth, url, null, null, 0, 0);
        }


        //
        // Internal methods
        //
        internal void drawLabels(int cx, int cy, int r)
        {
            //
            // Cache the angular axis labels.
            //
            m_labelBoxCache.Clear();
            if (m_labelTextBox.getTextColor() != Chart.Transparent)
            {
                double[] ticks = getTicks();
                for (int i = 0; i < ticks.Length; ++i)
                {
                    string str = formatRawLabel(getRawLabel(ticks[i]), ticks[i], false);
                    if (MathUtil.IsNullOrEmpty(str))
                        continue;

                    //
                    // Get label position
                    //
                    double angle = getAngleIndex(ticks[i]);
                    int align;
                    if (angle < 5)
                        align = Chart.Bottom;
                    else if (angle < 60)
                        align = Chart.BottomLeft;
                    else if (angle < 120)
                        align = Chart.Left;
                    else if (angle < 175)
                        align = Chart.TopLeft;
                    else if (angle < 185)
                        align = Chart.Top;
                    else if (angle < 240)
                        align = Chart.TopRight;
                    else if (angle < 300)
                        align = Chart.Right;
                    else if (angle < 355)
                        align = Chart.BottomRight;
                    else
                        align = Chart.Bottom;

                    angle = MathUtil.toRadians(angle);
                    double posX = cx + (r + m_gap) * Math.Sin(angle);
                    double posY = cy - (r + m_gap) * Math.Cos(angle);

                    //
                    // Draw the label.
                    //
                    TextBoxImpl2 t = m_labelTextBox.Clone();
                    t.setText(str);
                    t.setAlignment(align);
                    t.setPos((int)posX, (int)posY);
                    t.paint(m_drawArea);

                    //
                    // Cache the label so that the axis can be clicked later.
                    //
                    m_labelBoxCache[ticks[i]] = t;
                }
            }
        }


        //
        // Draw zones across the regions
        //
        internal void drawZones(int cx, int cy, int r, bool gridOnly)
        {
            //
            // If gridOnly is true, we need to calculate the normalized tick positions.
            //
            double[] normalizedTickPos = null;
            if (gridOnly)
                normalizedTickPos = getTicks(false, false);

            // 
            // Ignore the grid while drawing the zone if the axis has too few tick positions.
            //
            if (MathUtil.ArrayLength(normalizedTickPos) < 3)
            {
                //
                // There is no need to split the axis into small segments.
                //
                for (int i = 0; i < m_zone.Count; ++i)
                {
                    AxisZone z = m_zone[i];

                    // The radius if the region
                    int innerR = (z.startRadius == Chart.NoValue) ? 0 : m_polarChart.radialAxis().ToPixel(z.startRadius);
                    int outerR = (z.endRadius == Chart.NoValue) ? r :
                        m_polarChart.radialAxis().ToPixel(z.endRadius);

                    if (isDescending())
                    {
                        m_drawArea.DrawSectorRaw(cx, cy, innerR, innerR, outerR, outerR, valueToAngle(z.endValue),
                            valueToAngle(z.startValue), z.edgeColor, z.fillColor);
                    }
                    else
                    {
                        m_drawArea.DrawSectorRaw(cx, cy, innerR, innerR, outerR, outerR, valueToAngle(z.startValue),
                            valueToAngle(z.endValue), z.edgeColor, z.fillColor);
                    }
                }
                return;
            }

            for (int i = 0; i < m_zone.Count; ++i)
            {
                AxisZone z = m_zone[i];
                //
                // Normalize the startValue and endValue to between the lower and upper limits of the axis
                //
                double startValue = normalizedPos(z.startValue);
                double endValue = normalizedPos(z.endValue);

                // The normalized zone goes from startValue to endValue. It is possible that
                // endValue < startValue, in this case, the normalized zone wraps around (goes
                // across) the axis.

                // This maintains the vertexes that forms the zone
                int noOfVertexes = 0;
                double[] xArray = new double[normalizedTickPos.Length + 2];
                double[] yArray = new double[normalizedTickPos.Length + 2];


                //
                // Find the index of the tick just after the start of the zone.
                //
                int nextStartIndex = Array.BinarySearch(normalizedTickPos, startValue);
                if (nextStartIndex < 0)
                {
                    //
                    // startValue is not a tick (no exact match with an item in ticks[])
                    //
                    nextStartIndex = (-nextStartIndex - 1) % normalizedTickPos.Length;

                    //
                    // Use interpolation to add the vertex at the start of the zone
                    //
                    noOfVertexes = addInterpolationVertex(valueToAngle(
                        normalizedTickPos[(nextStartIndex + normalizedTickPos.Length - 1) %
                        normalizedTickPos.Length]), valueToAngle(startValue), valueToAngle(
                        normalizedTickPos[nextStartIndex]), xArray, yArray, noOfVertexes);
                }

                //
                // Find the index of the tick just before the end of the zone.
                //
                int nextEndIndex = Array.BinarySearch(normalizedTickPos, endValue);
                bool needEndInterpolation = (nextEndIndex < 0);
                if (needEndInterpolation)
                {
                    //
                    // endValue is not a tick (no exact match with an item in ticks[])
                    //
                    nextEndIndex = (-nextEndIndex - 1) % normalizedTickPos.Length;
                }

                //
                // If the zone is wrap around, we need to add those ticks just after the start of
                // the zone.
                //
                if ((nextStartIndex == nextEndIndex) && (endValue < startValue))
                {
                    double pos = MathUtil.toRadians(valueToAngle(normalizedTickPos[nextStartIndex]));
                    xArray[noOfVertexes] = Math.Sin(pos);
                    yArray[noOfVertexes] = -Math.Cos(pos);
                    ++noOfVertexes;

                    nextStartIndex = (nextStartIndex + 1) % normalizedTickPos.Length;
                }

                //
                // Now, we join all the ticks between nextStartIndex and nextEndIndex to form
                // the zone. If nextStartIndex > nextEndIndex, the ticks will wrap.
                //
                while (nextStartIndex != nextEndIndex)
                {
                    double pos = MathUtil.toRadians(valueToAngle(normalizedTickPos[nextStartIndex]));
                    xArray[noOfVertexes] = Math.Sin(pos);
                    yArray[noOfVertexes] = -Math.Cos(pos);
                    ++noOfVertexes;

                    nextStartIndex = (nextStartIndex + 1) % normalizedTickPos.Length;
                }


                //
                // Add the vertex at the end of the zone.
                //

                if (needEndInterpolation)
                {
                    //
                    // Use interpolation to add the vertex at the end of the zone
                    //
                    noOfVertexes = addInterpolationVertex(valueToAngle(normalizedTickPos[(nextStartIndex +
                        normalizedTickPos.Length - 1) % normalizedTickPos.Length]), valueToAngle(endValue),
                        valueToAngle(normalizedTickPos[nextStartIndex]), xArray, yArray, noOfVertexes);
                }
                else
                {
                    //
                    // Use a vertex that exactly meets the end tick
                    //
                    double pos = MathUtil.toRadians(valueToAngle(normalizedTickPos[nextEndIndex]));

                    xArray[noOfVertexes] = Math.Sin(pos);
                    yArray[noOfVertexes] = -Math.Cos(pos);
                    ++noOfVertexes;
                }

                // The radius of the polygon.
                int innerR = (z.startRadius == Chart.NoValue) ? 0 : m_polarChart.radialAxis().ToPixel(z.startRadius);
                int outerR = (z.endRadius == Chart.NoValue) ? r : m_polarChart.radialAxis().ToPixel(z.endRadius);

                double[] polygonX;
                double[] polygonY;

                if (innerR == 0)
                {
                    //
                    // When using an inner radius of 0, the polygon is closed at the centre of
                    // the chart.
                    //
                    polygonX = new double[noOfVertexes + 1];
                    polygonY = new double[noOfVertexes + 1];
                    for (int i2 = 0; i2 < noOfVertexes; ++i2)
                    {
                        polygonX[i2] = cx + xArray[i2] * outerR;
                        polygonY[i2] = cy + yArray[i2] * outerR;
                    }
                    polygonX[noOfVertexes] = cx;
                    polygonY[noOfVertexes] = cy;
                }
                else
                {
                    //
                    // Compute the polygon that forms the zone.
                    //
                    polygonX = new double[noOfVertexes * 2];
                    polygonY = new double[noOfVertexes * 2];
                    for (int i3 = 0; i3 < noOfVertexes; ++i3)
                    {
                        polygonX[i3] = cx + xArray[i3] * outerR;
                        polygonY[i3] = cy + yArray[i3] * outerR;
                        polygonX[polygonX.Length - i3 - 1] = cx + xArray[i3] * innerR;
                        polygonY[polygonY.Length - i3 - 1] = cy + yArray[i3] * innerR;
                    }
                }
                m_drawArea.polygon(polygonX, polygonY, z.edgeColor, z.fillColor);
            }
        }


        //
        // Get a normalized position within the lower and upper limit of the angular axis. The
        // position will be modulo by the total range of the axis. That is, a position
        // slightly smaller than the lower limit will equal to a position slightly greater than
        // the upper limit.
        //
        private double normalizedPos(double value)
        {
            if (MathUtil.IsBetween(m_angularStart, value, m_angularEnd))
                return value;

            double min = Math.Min(m_angularStart, m_angularEnd);
            double range = Math.Abs(m_angularEnd - m_angularStart);
            return MathUtil.Mod(value - min, range) + min;
        }


        //
        // Add the vertex at the intersection of the zone edge and a tick line by using
        // interpolation.
        //
        private int addInterpolationVertex(double angle1, double angle2, double angle3, double[] xArray,
            double[] yArray, int noOfVertexes)
        {
            double offsetAngle = MathUtil.Mod(isDescending() ? angle2 - angle3 : angle3 - angle2, 360);
            double spanAngle = MathUtil.Mod(isDescending() ? angle1 - angle3 : angle3 - angle1, 360);
            if (spanAngle <= 180)
            {
                double lenFactor = Math.Cos(MathUtil.toRadians(spanAngle / 2)) /
                    Math.Cos(MathUtil.toRadians(spanAngle / 2 - offsetAngle));
                xArray[noOfVertexes] = lenFactor * Math.Sin(MathUtil.toRadians(angle2));
                yArray[noOfVertexes] = -lenFactor * Math.Cos(MathUtil.toRadians(angle2));
                ++noOfVertexes;
            }
            return noOfVertexes;
        }


        //
        // Format a value using a label template. Optionally escape a leading "-" so that
        // the result is not mistaken for a minor tick.
        //
        private string formatValue(String format, double value, bool escapeMinus)
        {
            if (MathUtil.IsNullOrEmpty(format))
                return null;

            TemplateParser parser = new TemplateParser(format, 0);
            String token;

            while ((token = parser.NextDirective()) != null)
            {
                if (token.Equals("value"))
                    parser.ReplaceCurrentTag(m_formatEvaluator.Format(parser.GetValue(), value));
            }

            string ret = parser.ApplyFormat(m_formatEvaluator);
            if (escapeMinus && (ret.Length > 0) && (ret[0] == '-') && (format[0] != '-'))
                ret = "\\" + ret;
            return ret;
        }


        //
        // Format the image map hotspot label.
        //
        private string formatQuery(String format, double value, int valueURLType)
        {
            TemplateParser queryFormat = new TemplateParser(format, valueURLType);
            String token;

            while ((token = queryFormat.NextDirective()) != null)
            {
                if (token.Equals("value"))
                    queryFormat.ReplaceCurrentTag(m_formatEvaluator.Format(queryFormat.GetValue(), value));
                else if (token.Equals("label"))
                    queryFormat.ReplaceCurrentTag(getTickLabel(value));
                else
                    m_polarChart.formatCustomAttr(queryFormat, m_formatEvaluator, 0, (int)MathUtil.Round(value), token);
            }

            return queryFormat.ApplyFormat(m_formatEvaluator);
        }

        //
        // The default query format of the image map hotspots.
        //
        private string getDefaultQueryFormat()
        {
            return "value={value}&label={label}";
        }

        private class AxisZone
        {
            internal AxisZone(double start, double end, double startR, double endR,
                int fill, int edge)
            {
                startValue = start;
                endValue = end;
                startRadius = startR;
                endRadius = endR;
                fillColor = fill;
                edgeColor = edge;
            }

            internal double startValue;
            internal double endValue;
            internal double startRadius;
            internal double endRadius;
            internal int fillColor;
            internal int edgeColor;
        };
    }
}
