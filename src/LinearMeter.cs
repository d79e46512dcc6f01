using System;

namespace ChartDirector
{
    /// <summary>
    /// This class represents a linear meter, also called a thermometer, within a chart.
    /// </summary>
    public class LinearMeter : BaseMeter
    {
        //
        // Meter orientation constants.
        //

        // A linear meter whose axis is along the Y-axis and to the left of the meter.
        private const int LeftScale = 4;

        // A linear meter whose axis is along the X-axis and to the bottom of the meter.
        private const int BottomScale = 2;

        // A linear meter whose axis is along the Y-axis and to the right of the meter.
        private const int RightScale = 6;

        // A linear meter whose axis is along the X-axis and to the top of the meter.
        private const int TopScale = 8;

        //
        // Label alignment constants.
        //
        private const int AlignBottom = 2;
        private const int AlignLeft = 4;
        private const int AlignRight = 6;
        private const int AlignTop = 8;

        //
        // Color constants.
        //
        private const int TransparentColor = -16777216;
        private const int DefaultBackgroundColor = -65536;
        private const int DefaultLineColor = -65535;
        private const int DefaultTextColor = -65534;

        //
        // Automatic tick length constants.
        //
        private const int AutoMajorTickLength = 32767;
        private const int AutoMinorTickLength = 32766;
        private const int AutoMicroTickLength = 32765;


        private int meterLeftX;
        private int meterTopY;
        private int meterWidth;
        private int meterHeight;
        private int axisPos;
        private bool isReversed;

        private int railOffset = 6;
        private int railColor = DefaultLineColor;
        private int railWidth = 2;
        private bool hasRail = false;
        private bool customAxisWidth = false;
        private bool customLabelPos = false;
        private bool hasBar = false;

        // Creates a new LinearMeter.
        public LinearMeter(int width, int height, int bgColor, int edgeColor,
            int raisedEffect) : base(width, height, bgColor, edgeColor, raisedEffect)
        {
            // This is the default label style for LinearMeter.
            setLabelStyle("bold", 8).setAlignment(-1);

            // Tick style for Linear Meter
            setTickLength(AutoMajorTickLength, AutoMinorTickLength, AutoMicroTickLength);
            setLabelPos(false, 0);

            // The default line width
            setLineWidth(2, 2, 1, 1);

            setMeterColors(TransparentColor, DefaultTextColor, DefaultLineColor);

            hasRail = false;
            customAxisWidth = false;
            customLabelPos = false;
            hasBar = false;
        }

        /// <summary>
        /// Constructs a new LinearMeter.
        /// </summary>
        /// <param name="width">The width of the LinearMeter.</param>
        /// <param name="height">The height of the LinearMeter.</param>
        /// <param name="bgColor">The background color of the LinearMeter.</param>
        /// <param name="edgeColor">The border color of the meter.
        /// </param>
        public LinearMeter(int width, int height, int bgColor, int edgeColor) : this(width,
            height, bgColor, edgeColor, 0)
        {
        }

        /// <summary>
        /// Constructs a new LinearMeter without a border.
        /// </summary>
        /// <param name="width">The width of the LinearMeter.</param>
        /// <param name="height">The height of the LinearMeter.</param>
        /// <param name="bgColor">The background color of the LinearMeter.</param>
        public LinearMeter(int width, int height, int bgColor) : this(width, height, bgColor,
            TransparentColor)
        {
        }

        /// <summary>
        /// Constructs a new LinearMeter with the default background color and no border.
        /// </summary>
        /// <param name="width">The width of the LinearMeter.</param>
        /// <param name="height">The height of the LinearMeter.</param>
        public LinearMeter(int width, int height) : this(width, height,
            DefaultBackgroundColor)
        {
        }

        //
        // Line width of the axis and the ticks.
        //
        public override void setLineWidth(int axisWidth, int majorTickWidth,
            int minorTickWidth, int microTickWidth)
        {
            customAxisWidth = true;
            base.setLineWidth(axisWidth, majorTickWidth, minorTickWidth, microTickWidth);
        }

        //
        // Sets position of the labels and offset from the meter.
        //
        public override void setLabelPos(bool labelInside, int labelOffset)
        {
            customLabelPos = true;
            base.setLabelPos(labelInside, labelOffset);
        }

        //
        // Sets the position, dimension, axis position and orientation of the meter scale.
        //
        public virtual void setMeter(int leftX, int topY, int width, int height,
            int axisPos, bool isReversed)
        {
            this.meterLeftX = leftX;
            this.meterTopY = topY;
            this.meterWidth = width;
            this.meterHeight = height;
            this.axisPos = axisPos;
            this.isReversed = isReversed;
        }

        //
        // Sets the position, dimension, axis position and orientation of the meter scale.
        //
        public virtual void setMeter(int leftX, int topY, int width, int height, int axisPos)
        {
            setMeter(leftX, topY, width, height, axisPos, false);
        }

        //
        // Sets the position, dimension, axis position and orientation of the meter scale.
        //
        public virtual void setMeter(int leftX, int topY, int width, int height)
        {
            setMeter(leftX, topY, width, height, LeftScale, false);
        }

        /// <summary>
        /// Gets the left x coordinate of the linear meter.
        /// </summary>
        /// <return>The left x coordinate of the linear meter.</return>
        public virtual int getMeterLeftX()
        {
            return meterLeftX;
        }

        /// <summary>
        /// Gets the top y coordinate of the linear meter.
        /// </summary>
        /// <return>The top y coordinate of the linear meter.</return>
        public virtual int getMeterTopY()
        {
            return meterTopY;
        }

        /// <summary>
        /// Gets the meter width.
        /// </summary>
        /// <return>The meter width.</return>
        public virtual int getMeterWidth()
        {
            return meterWidth;
        }

        /// <summary>
        /// Gets the meter height.
        /// </summary>
        /// <return>The meter height.</return>
        public virtual int getMeterHeight()
        {
            return meterHeight;
        }

        /// <summary>
        /// Gets the right x coordinate of the linear meter.
        /// </summary>
        /// <return>The right x coordinate of the linear meter.</return>
        public virtual int getMeterRightX()
        {
            return meterLeftX + meterWidth;
        }

        /// <summary>
        /// Gets the bottom y coordinate of the linear meter.
        /// </summary>
        /// <return>The bottom y coordinate of the linear meter.</return>
        public virtual int getMeterBottomY()
        {
            return meterTopY + meterHeight;
        }

        //
        // Set the rail to display above and below the linear meter.
        //
        public virtual void setRail(int railColor, int railWidth, int railOffset)
        {
            hasRail = true;
            this.railColor = railColor;
            this.railWidth = railWidth;
            this.railOffset = railOffset;
        }

        //
        // Set the rail to display above and below the linear meter.
        //
        public virtual void setRail(int railColor, int railWidth)
        {
            setRail(railColor, railWidth, 6);
        }

        //
        // Set the rail to display above and below the linear meter.
        //
        public virtual void setRail(int railColor)
        {
            setRail(railColor, 2, 10);
        }

        //
        // Adds a bar covering the region between two values. The region will be filled with
        // the specified color. This works similar to the addZone method. However, the bar
        // will take up the entire width / height of the meter scale. It is mainly useful for
        // creating thermometers.
        //
        public virtual TextBox addBar(double startValue, double endValue, int color, int effect,
            int roundedCorner)
        {
            hasBar = true;
            TextBox t = addZone(startValue, endValue, -1);

            double p1 = getExactCoor(startValue);
            double p2 = getExactCoor(endValue);

            if (Chart.IsBarLightingCode(effect))
            {
                int[] lightingTable = Chart.BuildBarLightingTable(effect, 1.0);
                effect = 0;
                int startPos = Internal.MathUtil.RoundToInt(Math.Min(p1, p2));
                int endPos = Internal.MathUtil.RoundToInt(Math.Max(p1, p2));
                if (isHorizontal())
                    color = drawArea.linearLightingColor(lightingTable, null, color, endPos,
                        0, startPos, 0);
                else
                    color = drawArea.linearLightingColor(lightingTable, null, color, 0,
                        startPos, 0, endPos);
            }
            else
                effect = Chart.ApplyLightingDirection(effect, isHorizontal() ? 4 : 8);

            t.setBackground(color, color, effect);

            if (isHorizontal())
            {
                if (p1 <= p2)
                    t.setRoundedCorners(0, roundedCorner, roundedCorner, 0);
                else
                    t.setRoundedCorners(roundedCorner, 0, 0, roundedCorner);
            }
            else
            {
                if (p1 <= p2)
                    t.setRoundedCorners(0, 0, roundedCorner, roundedCorner);
                else
                    t.setRoundedCorners(roundedCorner, roundedCorner, 0, 0);
            }

            return t;
        }

        //
        // Adds a bar covering the region between two values. The region will be filled with
        // the specified color. This works similar to the addZone method. However, the bar
        // will take up the entire width / height of the meter scale. It is mainly useful for
        // creating thermometers.
        //
        public virtual TextBox addBar(double startValue, double endValue, int color, int effect)
        {
            return addBar(startValue, endValue, color, effect, 0);
        }

        //
        // Adds a bar covering the region between two values. The region will be filled with
        // the specified color. This works similar to the addZone method. However, the bar
        // will take up the entire width / height of the meter scale. It is mainly useful for
        // creating thermometers.
        //
        public virtual TextBox addBar(double startValue, double endValue, int color)
        {
            return addBar(startValue, endValue, color, 0, 0);
        }

        //
        // Adds a zone covering the region between two values, filled with the specified
        // color and showing an optional label.
        //
        public virtual TextBox addZone(double startValue, double endValue, int color,
            string label)
        {
            ZoneBox zone = new ZoneBox(this, startValue, endValue, color, label);
            addDrawObj(zone).setZOrder(4095);
            return zone;
        }

        //
        // Adds a zone covering the region between two values, filled with the specified
        // color.
        //
        public virtual TextBox addZone(double startValue, double endValue, int color)
        {
            return addZone(startValue, endValue, color, (string)null);
        }

        // Whether the meter scale runs horizontally (axis at the top or bottom).
        private bool isHorizontal()
        {
            return axisPos == TopScale || axisPos == BottomScale;
        }

        internal override MeterPointer createPointer(double pos, int fillColor, int edgeColor)
        {
            return new NeedlePointer(this, pos, fillColor, edgeColor);
        }

        internal override BaseMeter.ColorScale createColorScale(double[] colorStops, int startPos,
            int startWidth, int endPos, int endWidth, int edgeColor)
        {
            return new GradientScale(this, colorStops, startPos, startWidth, endPos,
                endWidth, edgeColor);
        }

        // Converts a scale value to an exact axis coordinate.
        internal override double getExactCoor(double v)
        {
            double p = (v - MinValue) / (MaxValue - MinValue);
            if (isReversed ^ !isHorizontal())
                p = 1 - p;

            if (isHorizontal())
                return meterLeftX + p * meterWidth;
            else
                return meterTopY + p * meterHeight;
        }

        // Draw the axis. This is an internal method and should not be called by the user. It
        // is used by the framework when the linear meter is being drawn.
        internal override void drawAxis(DrawArea d, int axisColor, int axisWidth)
        {
            int railColor1 = ((hasRail == false) && hasBar) ? TransparentColor
                : this.railColor;
            switch (axisPos)
            {
                case BottomScale:
                    d.line(meterLeftX, meterTopY + meterHeight, meterLeftX + meterWidth,
                        meterTopY + meterHeight, axisColor, axisWidth);
                    d.line(meterLeftX - 3, meterTopY - railOffset, meterLeftX + meterWidth + 3,
                        meterTopY - railOffset, railColor1, railWidth);
                    break;

                case RightScale:
                    d.line(meterLeftX + meterWidth, meterTopY, meterLeftX + meterWidth,
                        meterTopY + meterHeight, axisColor, axisWidth);
                    d.line(meterLeftX - railOffset, meterTopY - 3, meterLeftX - railOffset,
                        meterTopY + meterHeight + 3, railColor1, railWidth);
                    break;

                case TopScale:
                    d.line(meterLeftX, meterTopY, meterLeftX + meterWidth, meterTopY,
                        axisColor, axisWidth);
                    d.line(meterLeftX - 3, meterTopY + meterHeight + railOffset, meterLeftX
                        + meterWidth + 3, meterTopY + meterHeight + railOffset, railColor1,
                        railWidth);
                    break;

                default:
                    d.line(meterLeftX, meterTopY, meterLeftX, meterTopY + meterHeight,
                        axisColor, axisWidth);
                    d.line(meterLeftX + meterWidth + railOffset, meterTopY - 3, meterLeftX +
                        meterWidth + railOffset, meterTopY + meterHeight + 3, railColor1,
                        railWidth);
                    break;
            }
        }

        // Translates the tick length parameters to pixels.
        internal virtual int translateTickLen(int tickLength)
        {
            if (tickLength == AutoMajorTickLength)
                return isHorizontal() ? -meterHeight : -meterWidth;
            else if (tickLength == AutoMinorTickLength)
                return translateTickLen(AutoMajorTickLength) * 6 / 10;
            else if (tickLength == AutoMicroTickLength)
                return translateTickLen(AutoMajorTickLength) * 3 / 10;
            else
                return tickLength;
        }

        // Draw a tick. This is an internal method and should not be called by the user. It
        // is used by the framework when the linear meter scale is being drawn.
        internal override void drawTick(DrawArea d, double v, int tickLength, int tickWidth,
            int tickColor)
        {
            tickLength = translateTickLen(tickLength);
            if ((tickLength == 0) || (tickWidth <= 0) || (tickColor == TransparentColor))
                return;

            tickWidth = customAxisWidth || !hasBar ? tickWidth : 1;
            double coor = getCoor(v);

            switch (axisPos)
            {
                case BottomScale:
                    d.line(coor, meterTopY + meterHeight, coor, meterTopY + meterHeight
                        + tickLength, tickColor, tickWidth);
                    break;

                case RightScale:
                    d.line(meterLeftX + meterWidth, coor, meterLeftX + meterWidth
                        + tickLength, coor, tickColor, tickWidth);
                    break;

                case TopScale:
                    d.line(coor, meterTopY, coor, meterTopY - tickLength, tickColor, tickWidth);
                    break;

                default:
                    d.line(meterLeftX, coor, meterLeftX - tickLength, coor, tickColor, tickWidth);
                    break;
            }
        }

        // Draw a label. This is an internal method and should not be called by the user. It
        // is used by the framework when the linear meter scale is being drawn.
        internal override void drawLabel(DrawArea d, TextBoxImpl t, double pos)
        {
            int textOffset = customLabelPos || !hasBar ? LabelOffset : 2;
            int tickLength = translateTickLen(MajorTickLength);
            if (LabelInside)
            {
                textOffset = -textOffset;
                if (tickLength < 0)
                    textOffset += tickLength;
            }
            else if (tickLength > 0)
                textOffset += tickLength;

            switch (axisPos)
            {
                case BottomScale:
                    t.setPos(getCoor(pos) + t.PosX, meterTopY + meterHeight + textOffset
                        + t.PosY);
                    if (t.Alignment == -1)
                        t.Alignment = LabelInside ? AlignBottom : AlignTop;
                    break;

                case RightScale:
                    t.setPos(meterLeftX + meterWidth + textOffset + t.PosX, getCoor(pos)
                        + t.PosY);
                    if (t.Alignment == -1)
                        t.Alignment = LabelInside ? AlignRight : AlignLeft;
                    break;

                case TopScale:
                    t.setPos(getCoor(pos) + t.PosX, meterTopY - textOffset + t.PosY);
                    if (t.Alignment == -1)
                        t.Alignment = LabelInside ? AlignTop : AlignBottom;
                    break;

                default:
                    t.setPos(meterLeftX - textOffset + t.PosX, getCoor(pos) + t.PosY);
                    if (t.Alignment == -1)
                        t.Alignment = LabelInside ? AlignLeft : AlignRight;
                    break;
            }

            t.paint(d);
        }


        // A zone drawn as part of the linear meter's scale.
        private class ZoneBox : TextBoxImpl2
        {
            private LinearMeter m;
            private double startValue;
            private double endValue;

            internal ZoneBox(LinearMeter m, double startValue, double endValue, int color,
                string label) : base(m.drawArea)
            {
                this.m = m;
                this.startValue = startValue;
                this.endValue = endValue;
                setBackground(color);
                setText(label);
                setFontStyle("bold", 1);
            }

            // For internal use only. Overrides TextBoxImpl.paint.
            internal override void paint(DrawArea d)
            {
                int p1 = m.getCoor(startValue);
                int p2 = m.getCoor(endValue);
                if (p1 > p2)
                {
                    // Swap them around so that p1 is lesser than p2
                    int t = p1;
                    p1 = p2;
                    p2 = t;
                }

                if (m.isHorizontal())
                {
                    setSize(p2 - p1 + 1, m.meterHeight + 1);
                    base.paint(d, p1, m.meterTopY);
                }
                else
                {
                    setSize(m.meterWidth + 1, p2 - p1 + 1);
                    base.paint(d, m.meterLeftX, p1);
                }
            }

            // For internal use only. Overrides TextBoxImpl.paintBox.
            internal override void paintBox(DrawArea d, int x, int y, int w, int h)
            {
                int actualColor = GetEdgeColor();
                int actualEffect = getRaisedEffect();
                bool softBorder = false;

                if ((actualColor == GetFillColor()) && ChartDirector.Chart.HasGlassOrLighting(actualEffect))
                {
                    // Enlarge the box by one pixel and draw it without a visible edge
                    --x;
                    --y;
                    w += 2;
                    h += 2;
                    actualColor = TransparentColor;
                    softBorder = true;
                }

                PaintWithEdge(d, x, y, x + w - 1, y + h - 1, actualColor, GetFillColor(),
                    actualEffect, softBorder);
            }
        }


        // A ColorScale on the linear meter representing a gradient color containing at
        // least 2 colors.
        private class GradientScale : BaseMeter.ColorScale
        {
            // Marks a position or width that is not specified.
            private const double UnsetPos = -2147483647.0;

            // Limit for the coordinates of the gradient band.
            private const double CoorLimit = 4194303.0;

            private LinearMeter m;
            private double[] colors;
            private double startPos;
            private double startWidth;
            private double endPos;
            private double endWidth;
            private int edgeColor;

            internal GradientScale(LinearMeter m, double[] colors, double startPos,
                double startWidth, double endPos, double endWidth, int edgeColor)
            {
                this.m = m;
                this.colors = (double[])colors.Clone();
                this.startPos = startPos;
                this.startWidth = startWidth;
                this.endPos = endPos;
                this.endWidth = endWidth;
                this.edgeColor = edgeColor;
            }

            internal override void paint(DrawArea d)
            {
                bool isHorizontal = m.isHorizontal();

                double p0 = (startPos == UnsetPos) ? (isHorizontal ? m.meterTopY :
                    m.meterLeftX) : startPos;
                double p1 = p0 + ((startWidth == UnsetPos) ? (isHorizontal ?
                    m.meterHeight : m.meterWidth) : startWidth);
                double p2 = (endPos == UnsetPos) ? p0 : endPos;
                double p3 = p2 + ((endWidth == UnsetPos) ? p1 - p0 : endWidth);

                p0 = Internal.MathUtil.Clamp(-CoorLimit, p0, CoorLimit);
                p1 = Internal.MathUtil.Clamp(-CoorLimit, p1, CoorLimit);
                p2 = Internal.MathUtil.Clamp(-CoorLimit, p2, CoorLimit);
                p3 = Internal.MathUtil.Clamp(-CoorLimit, p3, CoorLimit);

                double v1 = colors[0];
                double v2 = colors[colors.Length - 2];
                int[] c = new int[colors.Length];

                for (int i = 0; i < colors.Length; i += 2)
                {
                    double ratio = Math.Round((colors[i] - v1) / (v2 - v1) * 10000);
                    ratio = Math.Min(10000, Math.Max((i == 0) ? 0 : c[i - 2], ratio));
                    c[i] = (int)ratio;
                    c[i + 1] = Internal.MathUtil.RoundToInt(colors[i + 1]);
                }

                int pt1 = (int)Internal.MathUtil.Round(m.getExactCoor(v1));
                int pt2 = (int)Internal.MathUtil.Round(m.getExactCoor(v2));
                int color = TransparentColor;
                if (m.isHorizontal())
                    color = d.linearGradientColor(pt1, 0, pt2, 0, c, false);
                else
                    color = d.linearGradientColor(0, pt1, 0, pt2, c, false);

                double start = m.getExactCoor(v1);
                double end = m.getExactCoor(v2);

                double[] xPoints = new double[] { p0, p1, p3, p2 };
                double[] yPoints = new double[] { start, start, end, end };
                if (m.isHorizontal())
                {
                    // Swap x and y
                    double[] t = xPoints;
                    xPoints = yPoints;
                    yPoints = t;
                }

                d.polygon(xPoints, yPoints, ((edgeColor == TransparentColor) ||
                    (edgeColor == -1)) ? color : edgeColor, color);
            }
        }


        // A directional pointer on the linear meter represented by a polygon.
        private class NeedlePointer : MeterPointer
        {
            internal LinearMeter meter;

            internal NeedlePointer(LinearMeter m, double pos, int fillColor, int edgeColor)
            {
                this.meter = m;
                this.setPos(pos);
                this.setColor(fillColor, edgeColor);
                this.setShape(5, 0.75);
            }

            internal override void paint(DrawArea d)
            {
                int[] t = PointerCoor;
                if (t == null)
                {
                    switch (PointerType)
                    {
                        case 1:
                            t = leftArrow;
                            break;
                        case 0:
                            t = triangle;
                            break;
                        case 2:
                            t = arrow;
                            break;
                        case 3:
                            t = cannon;
                            break;
                        case 4:
                            t = pencil;
                            break;
                        case 5:
                            t = hline;
                            break;
                        default:
                            t = triangle;
                            break;
                    }
                }

                double p0 = meter.getCoor(Position);
                double[] xPoints = new double[t.Length / 2];
                double[] yPoints = new double[xPoints.Length];

                switch (meter.axisPos)
                {
                    case BottomScale:
                        for (int i = 0; i < xPoints.Length; ++i)
                        {
                            xPoints[i] = p0 - LengthRatio * 0.1 * t[i * 2];
                            yPoints[i] = meter.meterTopY - meter.railOffset + (meter.railOffset
                                + WidthRatio * meter.meterHeight) / 1000.0 * t[i * 2 + 1];
                        }
                        break;

                    case RightScale:
                        for (int i = 0; i < xPoints.Length; ++i)
                        {
                            xPoints[i] = meter.meterLeftX - meter.railOffset + (meter.railOffset
                                + WidthRatio * meter.meterWidth) / 1000.0 * t[i * 2 + 1];
                            yPoints[i] = p0 + LengthRatio * 0.1 * t[i * 2];
                        }
                        break;

                    case TopScale:
                        for (int i = 0; i < xPoints.Length; ++i)
                        {
                            xPoints[i] = p0 + LengthRatio * 0.1 * t[i * 2];
                            yPoints[i] = meter.meterTopY + meter.meterHeight + meter.railOffset
                                - (meter.railOffset + WidthRatio * meter.meterHeight) / 1000.0
                                * t[i * 2 + 1];
                        }
                        break;

                    default:
                        for (int i = 0; i < xPoints.Length; ++i)
                        {
                            xPoints[i] = meter.meterLeftX + meter.meterWidth + meter.railOffset
                                - (meter.railOffset + WidthRatio * meter.meterWidth) / 1000.0
                                * t[i * 2 + 1];
                            yPoints[i] = p0 - LengthRatio * 0.1 * t[i * 2];
                        }
                        break;
                }

                d.polygon(xPoints, yPoints, EdgeColor, FillColor);
            }

            private static readonly int[] leftArrow = { -60, 0, 60, 0, 0, 1000 };
            private static readonly int[] triangle = { 0, -150, -50, 0, 0, 1000, 50, 0 };
            private static readonly int[] arrow = { -20, 0, 20, 0, 20, 650, 50, 650, 0, 1000,
                -50, 650, -20, 700 };
            private static readonly int[] cannon = { -20, 0, 20, 0, 20, 650, 50, 500, 0, 1000,
                -50, 500, -20, 650 };
            private static readonly int[] pencil = { -5, -50, 5, -50, 5, 1000, -5, 1000 };
            private static readonly int[] hline = { -30, 0, 30, 0, 30, 768, 0, 1000, -30, 768 };
        }
    }
}
