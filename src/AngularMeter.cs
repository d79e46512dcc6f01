/*
 * Renders a round or arc-shaped gauge. setMeter fixes the centre, radius and angular span, and
 * getExactCoor maps a data value linearly to an angle in degrees, measured clockwise from straight
 * up; ticks, labels, zones, colour scales and needles all place themselves with that mapping and
 * the shared centre fields. Rings, sectors, zones and scale backgrounds are queued as draw objects
 * at z-order 4095, and these nested classes, like the colour scale and needle classes, keep a
 * reference to the meter and read its fields only when they paint. During painting the back hub
 * disc is drawn with the axis, and the front disc is drawn either after the labels or right after
 * the newest pointer. An optional white glare, bounded by two arcs, is drawn after the base paint.
 * The gradient helpers turn offsets given relative to the meter radius into pixel palettes.
 */
using ChartDirector.Internal;
using System.Collections.Generic;
using System;


namespace ChartDirector
{
    public class AngularMeter : BaseMeter
    {
        /// <summary>
        /// Meter centre in pixels, read directly by the nested shapes at paint time; both stay 0
        /// until setMeter is called.
        /// </summary>
        private int m_cx;
        private int m_cy;
        /// <summary>
        /// Meter radius in pixels. It is also the unit for the ratio-based hub sizes, the relative
        /// gradients, needle scaling and the default glare radius.
        /// </summary>
        private int m_radius;
        /// <summary>
        /// Most recently created pointer, since createPointer overwrites it on each call. Its paint
        /// draws the front hub; while it is null, drawLabels draws the hub instead.
        /// </summary>
        private NeedlePointer m_protoPointer;
        /// <summary>
        /// Set by both setCap and setCap2. addPointer2 checks it and installs a default cap only
        /// when none has been chosen yet.
        /// </summary>
        private bool m_centerHub = false;
        private int m_capEdgeColor;
        private int m_backCapRadius;
        /// <summary>
        /// Selects the ratio-based hub of setCap2 over the fixed pixel sizes of setCap, and turns
        /// on the shading in adjustColor.
        /// </summary>
        private bool m_2DHub;
        private double m_glareIntensity;
        private double m_glareRadius;
        private double m_glareCurveRadius;
        private double m_glareSpan;
        private double m_glareRotate;
        /// <summary>
        /// Scale ends in degrees, where 0 is straight up and positive angles turn clockwise (x
        /// grows with sin, y shrinks with cos). The default runs across the upper half circle, from
        /// 9 o'clock through 12 to 3 o'clock.
        /// </summary>
        private double m_startAngle = -90;
        private double m_endAngle = 90;
        private int m_capRadius = 3;
        private int m_capFillColor = 0xdddddd;
        /// <summary>
        /// Passed unchanged to circleSegment as the edge width when the setCap hub is drawn.
        /// </summary>
        private int m_capEdgeWidth = -1;
        private int m_backHubColor = Chart.Transparent;
        /// <summary>
        /// Lighting factor for the 2D hub. At 1, adjustColor returns colours unchanged.
        /// </summary>
        private double m_2DLighting = 1;
        /// <summary>
        /// Front-disc, back-disc and front-edge sizes as fractions of m_radius, used only when
        /// m_2DHub is set. With a 100-pixel radius the defaults give 11, 15 and 1 pixels.
        /// </summary>
        private double m_capfRatio = 0.11;
        private double m_capbRatio = 0.15;
        private double m_capeRatio = 0.01;
        /// <summary>
        /// Sets the default label style to 10-point bold with no margin and centred alignment.
        /// drawLabel then positions each label from one point on a ray from the centre.
        /// </summary>
        public AngularMeter(int width, int height, int bgColor, int edgeColor, int raisedEffect) : base(width, height, bgColor, edgeColor, raisedEffect)
        {
            TextBox textbox = setLabelStyle("bold", 10);
            textbox.setMargin(0);
            textbox.setAlignment(Chart.Center);
        }
        /// <summary>
        /// The shorter constructors default to no raised effect, a transparent edge and
        /// Chart.BackgroundColor.
        /// </summary>
        public AngularMeter(int width, int height, int bgColor, int edgeColor) : this(width, height, bgColor, edgeColor, 0) {}
        public AngularMeter(int width, int height, int bgColor) : this(width, height, bgColor, Chart.Transparent, 0) {}
        public AngularMeter(int width, int height) : this(width, height, Chart.BackgroundColor, ChartDirector.Chart.Transparent, 0) {}
        /// <summary>
        /// True when the span is within 0.1 degree of a full turn in either direction, for example
        /// -180 to 180 or 0 to -360.
        /// </summary>
        internal override bool isCircular()
        {
            return Math.Abs(Math.Abs(m_endAngle - m_startAngle) - 360) < 0.1;
        }
        /// <summary>
        /// If no cap has been set yet, this first installs a 2D cap with back colour 0x808080,
        /// front colour 0, a transparent front edge, lighting 0.2 and the usual size ratios.
        /// Needles added this way therefore get a hub unless a cap was chosen earlier. The base
        /// addPointer then supplies the pointer, and the shape, start and end offsets and width
        /// ratio are applied to it.
        /// </summary>
        public virtual ChartDirector.MeterPointer addPointer2(double value, int fillColor, int edgeColor, int pointerType, double startOffset,
            double endOffset, double widthRatio)
        {
            if (! m_centerHub)
            {
                setCap2(0x808080, 0, Chart.Transparent, 0.2, 0.15, 0.11, 0.01);
            }
            MeterPointer p = addPointer(value, fillColor, edgeColor);
            p.setShapeAndOffset(pointerType, startOffset, endOffset, widthRatio);
            return p;
        }

        /// <summary>
        /// The overloads fill in Chart.NoValue for omitted offsets and width ratio,
        /// TriangularPointer2 as the shape, and -1 as the edge colour.
        /// </summary>
        public virtual ChartDirector.MeterPointer addPointer2(double value, int fillColor, int edgeColor, int pointerType, double startOffset,
            double endOffset)
        {
            return addPointer2(value, fillColor, edgeColor, pointerType, startOffset, endOffset, Chart.NoValue);
        }

        public virtual ChartDirector.MeterPointer addPointer2(double value, int fillColor, int edgeColor, int pointerType, double startOffset)
        {
            return addPointer2(value, fillColor, edgeColor, pointerType, startOffset, Chart.NoValue);
        }

        public virtual ChartDirector.MeterPointer addPointer2(double value, int fillColor, int edgeColor, int pointerType)
        {
            return addPointer2(value, fillColor, edgeColor, pointerType, Chart.NoValue);
        }

        public virtual ChartDirector.MeterPointer addPointer2(double value, int fillColor, int edgeColor)
        {
            return addPointer2(value, fillColor, edgeColor, Chart.TriangularPointer2);
        }

        public virtual ChartDirector.MeterPointer addPointer2(double value, int fillColor)
        {
            return addPointer2(value, fillColor, -1, Chart.TriangularPointer2);
        }

        /// <summary>
        /// The radii are stored as given and resolved around the meter centre only at paint time,
        /// so a later setMeter still moves the ring.
        /// </summary>
        public virtual void addRing(int startRadius, int endRadius, int fillColor, int edgeColor)
        {
            // Use fillColor for edgeColor if the latter is not specified
            edgeColor = (edgeColor == -1) ? fillColor : edgeColor;

            // Add the ring to the rear layers (z-order = 4095)
            addDrawObj(new RingShape(this, startRadius, endRadius, fillColor, edgeColor)).setZOrder(4095);
        }

        public virtual void addRing(int startRadius, int endRadius, int fillColor)
        {
            addRing(startRadius, endRadius, fillColor, -1);
        }

        /// <summary>
        /// a1 and a2 are meter angles (0 up, clockwise), not data values; addZone takes data values
        /// instead.
        /// </summary>
        public virtual void addRingSector(int startRadius, int endRadius, double a1, double a2, int fillColor,
            int edgeColor)
        {
            // Use fillColor for edgeColor if the latter is not specified
            edgeColor = (edgeColor == -1) ? fillColor : edgeColor;

            // Add the ring sector to the rear layers (z-order = 4095)
            addDrawObj(new RingSectorShape(this, startRadius, endRadius, a1, a2, fillColor, edgeColor)).setZOrder(4095);
        }

        public virtual void addRingSector(int startRadius, int endRadius, double a1, double a2, int fillColor)
        {
            addRingSector(startRadius, endRadius, a1, a2, fillColor, -1);
        }

        /// <summary>
        /// Nothing is queued when bgRadius is not positive, or when both the fill and the resolved
        /// edge are transparent. A scaleRadius of -2147483647, passed by the shorter overloads,
        /// makes ScaleBackgroundShape use the meter radius when painted; those overloads also pass
        /// Chart.NoValue for both angles.
        /// </summary>
        public virtual void addScaleBackground(int bgRadius, int fillColor, int edgeWidth, int edgeColor, int scaleRadius,
            double startAngle, double endAngle)
        {
            // Use fillColor for edgeColor if the latter is not specified
            edgeColor = (edgeColor == -1) ? fillColor : edgeColor;

            // The scale background is actually an arc
            if ((bgRadius > 0) && (! (fillColor == Chart.Transparent && fillColor == edgeColor)))
            {
                addDrawObj(new ScaleBackgroundShape(this, scaleRadius, startAngle, endAngle, bgRadius, fillColor,
                    edgeWidth, edgeColor)).setZOrder(4095);
            }
        }

        public virtual void addScaleBackground(int bgRadius, int fillColor, int edgeWidth, int edgeColor, int scaleRadius)
        {
            addScaleBackground(bgRadius, fillColor, edgeWidth, edgeColor, scaleRadius, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue);
        }

        public virtual void addScaleBackground(int bgRadius, int fillColor, int edgeWidth, int edgeColor)
        {
            addScaleBackground(bgRadius, fillColor, edgeWidth, edgeColor, -2147483647);
        }

        public virtual void addScaleBackground(int bgRadius, int fillColor)
        {
            addScaleBackground(bgRadius, fillColor, 0, -1, -2147483647);
        }

        /// <summary>
        /// Chooses the plain hub: a fixed pixel radius, no shading, and the edge width taken from
        /// m_capEdgeWidth. Because it sets m_centerHub, later addPointer2 calls keep this cap.
        /// </summary>
        public virtual void setCap(int radius, int fillColor, int edgeColor)
        {
            // Specify the metal effect for the cap is not used
            m_centerHub = true;
            m_2DHub = false;

            // Default parameters for the cap
            m_capRadius = radius;
            m_capFillColor = fillColor;
            m_capEdgeColor = edgeColor;
        }

        public virtual void setCap(int radius, int fillColor)
        {
            setCap(radius, fillColor, Chart.LineColor);
        }
        /// <summary>
        /// Chooses the 2D hub, sized as ratios of the meter radius at paint time. The overloads
        /// fill omitted values with Chart.NoValue, use 0x888888 as the front edge colour and 0 as
        /// the front colour; the parameterless form also uses 0x888888 as the back colour.
        /// </summary>
        public virtual void setCap2(int backColor, int frontColor, int frontEdgeColor, double lightingRatio, double backRadiusRatio, double frontRadiusRatio, double frontEdgeWidthRatio)
        {
            // Default parameters for the cap
            m_centerHub = true;
            m_2DHub = true;
            m_backHubColor = backColor;
            m_capFillColor = frontColor;
            m_capEdgeColor = frontEdgeColor;
            m_2DLighting = ImageMapUtil.a(lightingRatio, 0.2);
            m_capbRatio = ImageMapUtil.a(backRadiusRatio, 0.15);
            m_capfRatio = ImageMapUtil.a(frontRadiusRatio, 0.11);
            m_capeRatio = ImageMapUtil.a(frontEdgeWidthRatio, 0.01);
        }

        public virtual void setCap2(int backColor, int frontColor, int frontEdgeColor, double lightingRatio, double backRadiusRatio, double frontRadiusRatio)
        {
            setCap2(backColor, frontColor, frontEdgeColor, lightingRatio, backRadiusRatio, frontRadiusRatio, ChartDirector.Chart.NoValue);
        }

        public virtual void setCap2(int backColor, int frontColor, int frontEdgeColor, double lightingRatio, double backRadiusRatio)
        {
            setCap2(backColor, frontColor, frontEdgeColor, lightingRatio, backRadiusRatio, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue);
        }

        public virtual void setCap2(int backColor, int frontColor, int frontEdgeColor, double lightingRatio)
        {
            setCap2(backColor, frontColor, frontEdgeColor, lightingRatio, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue);
        }

        public virtual void setCap2(int backColor, int frontColor, int frontEdgeColor)
        {
            setCap2(backColor, frontColor, frontEdgeColor, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue);
        }

        public virtual void setCap2(int backColor, int frontColor)
        {
            setCap2(backColor, frontColor, 0x888888, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue);
        }

        public virtual void setCap2(int backColor)
        {
            setCap2(backColor, 0, 0x888888, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue);
        }

        public virtual void setCap2()
        {
            setCap2(0x888888, 0, 0x888888, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue, ChartDirector.Chart.NoValue);
        }

        /// <summary>
        /// Only stores the geometry; everything is computed when the chart paints. An end angle
        /// smaller than the start angle makes increasing values run counter-clockwise, because
        /// getExactCoor interpolates linearly between the two.
        /// </summary>
        public virtual void setMeter(int cx, int cy, int radius, double startAngle, double endAngle)
        {
            // The center position and the radius
            m_cx = cx;
            m_cy = cy;
            m_radius = radius;

            // The start and end angles
            m_startAngle = startAngle;
            m_endAngle = endAngle;
        }

        /// <summary>
        /// A transparent edge colour and -1 both fall back to the fill colour. ZoneShape converts
        /// the start and end values to angles when it paints.
        /// </summary>
        public virtual void addZone(double startValue, double endValue, int outerRadius, int innerRadius, int fillColor,
            int edgeColor)
        {
            // Use fillColor for edgeColor if the latter is not specified
            edgeColor = ((edgeColor == Chart.Transparent) || (edgeColor == -1)) ? fillColor : edgeColor;

            // The zone is actually a ring sector
            addDrawObj(new ZoneShape(this, startValue, endValue, outerRadius, innerRadius, fillColor, edgeColor)).setZOrder(4095);
        }

        public virtual void addZone(double startValue, double endValue, int outerRadius, int innerRadius, int color)
        {
            addZone(startValue, endValue, outerRadius, innerRadius, color, -1);
        }

        /// <summary>
        /// Overloads without radii pass m_radius and m_radius + MajorTickLength as read at this
        /// call. A later setMeter or tick-length change therefore does not move such a zone.
        /// </summary>
        public virtual void addZone(double startValue, double endValue, int fillColor, int edgeColor)
        {
            addZone(startValue, endValue, m_radius, m_radius + MajorTickLength, fillColor, edgeColor);
        }

        public virtual void addZone(double startValue, double endValue, int color)
        {
            addZone(startValue, endValue, m_radius, m_radius + MajorTickLength, color, -1);
        }

        /// <summary>
        /// Behaves the same as the matching addZone overloads.
        /// </summary>
        public virtual void addZone2(double startValue, double endValue, int fillColor, int edgeColor)
        {
            addZone(startValue, endValue, m_radius, m_radius + MajorTickLength, fillColor, edgeColor);
        }

        public virtual void addZone2(double startValue, double endValue, int color)
        {
            addZone(startValue, endValue, m_radius, m_radius + MajorTickLength, color, -1);
        }

        /// <summary>
        /// gradient holds (position, colour) pairs, with positions in units of the radius; an odd
        /// trailing entry is ignored. Example: radius 100 and {0, c0, 0.5, c1, 1, c2} give
        /// squareWidth 1 and width 100. With more than two stops the palette width is Clamp(256,
        /// 200, 4096) = 256, so the stops fall at 0, 128 and 256.
        /// </summary>
        public virtual int relativeRadialGradient(double[] gradient, double radius)
        {
            // Use the meter radius if radius not specified
            if (radius < 0)
            {
                radius = m_radius;
            }

            int data_count = (MathUtil.ArrayLength(gradient) / 2) * 2;
            if ((gradient == null) || (data_count < 2))
            {
                return Chart.Transparent;
            }

            // The range of the radial gradient is 0 to (gradient square width). We need to scale the
            // gradient to the radius of the meter.
            double squareWidth = gradient[data_count - 2];
            // Pixel distance from the centre at which the last stop lies.
            int width = (int)MathUtil.Round(radius * squareWidth);
            // A single pair, or a width under one pixel, returns the last colour as a plain colour
            // instead of a gradient.
            if ((data_count == 2) || (width < 1))
            {
                return MathUtil.RoundToInt(gradient[data_count - 1]);
            }

            // Compute the palette width and the palette ratio.
            int paletteWidth = MathUtil.Clamp(256, (data_count > 4) ? width * 2 : 0, 4096);
            double paletteRatio = paletteWidth / squareWidth;

            // Convert the position in the data form the 0 to squareWidth range to the palette range,
            // and rounded to the nearest integer as a non-negative integer.
            int i = 0;
            int[] paletteData = new int[data_count];
            for (i = 0; i < data_count; i += 2)
            {
                // Each position is clamped to [0, paletteWidth] and truncated; each colour is
                // rounded to an int.
                paletteData[i] = (int)MathUtil.Clamp(0, gradient[i] * paletteRatio, paletteWidth);
                paletteData[i + 1] = MathUtil.RoundToInt(gradient[i + 1]);
            }

            return radialGradientColor(m_cx, m_cy, width, width, paletteData);
        }

        public virtual int relativeRadialGradient(double[] gradient)
        {
            return relativeRadialGradient(gradient, -1);
        }

        /// <summary>
        /// The gradient runs from the meter centre in the direction angle (0 up, clockwise), and
        /// position p lies p × radius pixels along it. Example: angle 0, radius 100 and {0, c0, 1,
        /// c1} give endpoints (cx, cy) and (cx, cy − 100). The palette width is Clamp(256,
        /// ceil(100) + 1, 4096) = 256, so the stops map to 0 and 256.
        /// </summary>
        public virtual int relativeLinearGradient(double[] gradient, double angle, double radius)
        {
            // Use the meter radius if radius not specified
            if (radius < 0)
            {
                radius = m_radius;
            }

            int data_count = (MathUtil.ArrayLength(gradient) / 2) * 2;
            if ((gradient == null) || (data_count < 2))
            {
                return Chart.Transparent;
            }

            // The point (m_cx, m_cy) is the 0 position, and the point (m_cx + radius * sin r, m_cy -
            // radius * cos r) is the 1.0 position where r is the direction of the gradient in radian.
            double rad = MathUtil.toRadians(angle);
            // yOffset is added to x and xOffset to y below, which places offset p at (radius·sin,
            // −radius·cos) × p from the centre.
            double xOffset = -radius * Math.Cos(rad);
            double yOffset = radius * Math.Sin(rad);

            double startOffset = gradient[0];
            double endOffset = gradient[data_count - 2];
            int x1 = (int)MathUtil.Round(m_cx + startOffset * yOffset);
            int y1 = (int)MathUtil.Round(m_cy + startOffset * xOffset);
            int x2 = (int)MathUtil.Round(m_cx + endOffset * yOffset);
            int y2 = (int)MathUtil.Round(m_cy + endOffset * xOffset);

            // A single pair, or both ends rounding to the same pixel, yields a plain colour.
            if ((data_count == 2) || ((x1 == x2) && (y1 == y2)))
            {
                return MathUtil.RoundToInt(gradient[data_count - 1]);
            }

            // Compute the palette width from the gradient length, bounded to the range [256, 4096].
            int paletteWidth = MathUtil.Clamp(256, (int)Math.Ceiling(Math.Abs(endOffset - startOffset) * radius) + 1, 4096);
            // When the offsets decrease, both (gradient[i] − startOffset) and this ratio are
            // negative, so the mapped positions stay non-negative.
            double paletteRatio = paletteWidth / (endOffset - startOffset);

            // Convert the position in the data to the palette range
            int i = 0;
            int[] paletteData = new int[data_count];
            for (i = 0; i < data_count; i += 2)
            {
                paletteData[i] = (int)MathUtil.Clamp(0, (gradient[i] - startOffset) * paletteRatio,
                    paletteWidth);
                paletteData[i + 1] = MathUtil.RoundToInt(gradient[i + 1]);
            }

            return linearGradientColor(x1, y1, x2, y2, paletteData);
        }

        public virtual int relativeLinearGradient(double[] gradient, double angle)
        {
            return relativeLinearGradient(gradient, angle, -1);
        }

        public virtual int relativeLinearGradient(double[] gradient)
        {
            return relativeLinearGradient(gradient, 0, -1);
        }

        /// <summary>
        /// Each call replaces m_protoPointer, so only the latest pointer draws the front hub after
        /// itself.
        /// </summary>
        internal override ChartDirector.MeterPointer createPointer(double pos, int fillColor, int edgeColor)
        {
            return m_protoPointer = new NeedlePointer(this, pos, fillColor, edgeColor);
        }

        internal override BaseMeter.ColorScale createColorScale(double[] colorStops, int startPos, int startWidth, int endPos, int endWidth,
            int edgeColor)
        {
            return new ColorScale(this, colorStops, startPos, startWidth, endPos, endWidth, edgeColor);
        }

        /// <summary>
        /// Example: range 0–100 on the default −90…90 span, v = 25 gives fraction 0.25 and angle
        /// −90 + 0.25 × 180 = −45. Values outside the range are not clamped and give angles beyond
        /// the span.
        /// </summary>
        internal override double getExactCoor(double v)
        {
            // Map the value to an angle on the meter
            double fraction = (v - MinValue) / (MaxValue - MinValue);
            return m_startAngle + fraction * (m_endAngle - m_startAngle);
        }
        /// <summary>
        /// The back hub disc is drawn first, even when the axis itself is hidden, so the axis drawn
        /// here lies on top of it.
        /// </summary>
        internal override void drawAxis(DrawArea d, int axisColor, int axisWidth) {
            // Draw the back of the cap
            drawCap();

            // Is the axis visible?
            if ((axisColor == Chart.Transparent) || (axisWidth <= 0))
            {
                return;
            }

            // Is it a circular meter or not?
            if (Math.Abs(m_endAngle - this.m_startAngle) > 359.9)
            {
                // A wider axis is a band whose outer edge sits at the radius and grows inward. For
                // example, width 3 on a 100-pixel radius covers radii 100 down to 98.
                if (axisWidth == 1)
                {
                    d.circle(m_cx, m_cy, m_radius, m_radius, axisColor, Chart.Transparent);
                }
                else
                {
                    d.DrawBandRing(m_cx, m_cy, m_radius, m_radius, m_radius - axisWidth + 1, m_radius - axisWidth + 1, axisColor,
                        axisColor);
                }
            }
            else
            {
                // Sorting the two angles lets a reversed meter draw the same arc.
                var minAngle = Math.Min(m_startAngle, m_endAngle);
                var maxAngle = Math.Max(m_startAngle, m_endAngle);
                if (axisWidth == 1)
                {
                    d.arc(m_cx, m_cy, m_radius, m_radius, minAngle, maxAngle, axisColor);
                }
                else
                {
                    d.DrawSectorRaw(m_cx, m_cy, m_radius, m_radius, m_radius - axisWidth + 1, m_radius - axisWidth + 1, minAngle, maxAngle, axisColor,
                        axisColor);
                }
            }
        }

        /// <summary>
        /// A zero length, a non-positive width or a transparent colour draws nothing. A negative
        /// length draws the tick inward from the radius.
        /// </summary>
        internal override void drawTick(DrawArea d, double v, int tickLength, int tickWidth, int tickColor)
        {
            // Is the tick visible?
            if ((tickLength == 0) || (tickWidth <= 0) || (tickColor == Chart.Transparent))
            {
                return;
            }

            // Map the value to an angle on the meter
            var mb = getExactCoor(v);

            // Map the angle to inner and outer radius
            var radians = MathUtil.toRadians(mb);
            var dir0 = Math.Sin(radians);
            var dir1 = Math.Cos(radians);

            // Base point of the tick on the meter radius, using the same sin/cos convention as the
            // meter angles.
            var innerx = m_cx + m_radius * dir0;
            var innery = m_cy - m_radius * dir1;

            if (tickWidth == 1)
            {
                var outerx = m_cx + (m_radius + tickLength) * dir0;
                var outery = m_cy - (m_radius + tickLength) * dir1;
                d.line(innerx, innery, outerx, outery, tickColor, tickWidth);
            }
            else
            {
                // For wider ticks, a rectangle in shape units is rotated to the tick angle: x runs
                // from −(w−1) to w−1 and y from 0 to 2·tickLength. The 0.5 factors halve it,
                // leaving a tick tickLength long and w−1 pixels across. Example: width 3 and
                // length 10 give x ±2 and y 0 to 20, which becomes ±1 by 0 to 10.
                tickWidth--;
                var tickShape = new int[]
                {
                    -tickWidth, 0, tickWidth, 0, tickWidth, tickLength * 2, -tickWidth, tickLength * 2
                };
                d.DrawPolyShape(tickShape, innerx, innery, mb, 0.5, 0.5, tickColor, tickColor);
            }
        }

        /// <summary>
        /// With no pointer, the front hub is drawn here after the base labels. Otherwise the latest
        /// pointer draws it right after itself, so the hub sits above that needle.
        /// </summary>
        internal override void drawLabels(DrawArea drawArea) {
            // Draw base class labels
            base.drawLabels(drawArea);

            // The cap is drawn after the ticks and labels, as some ticks and labels may overlay
            // with the cap.
            if (m_protoPointer == null)
            {
                drawCentreHub();
            }
        }

        /// <summary>
        /// baseRadius is where labels start, always LabelOffset beyond the ticks on the label side.
        /// Examples with radius 100 and LabelOffset 2: outward ticks of 10 with outside labels give
        /// 112; inward ticks of −10 with inside labels give 88; inward ticks with outside labels
        /// give 102; outward ticks with inside labels give 98.
        /// </summary>
        internal override void drawLabel(DrawArea drawArea, TextBoxImpl textBox, double pos)
        {
            // Radius at which the labels are anchored, depending on the tick direction
            var baseRadius = m_radius;
            if (LabelInside)
            {
                if (MajorTickLength < 0)
                {
                    baseRadius += MajorTickLength - LabelOffset;
                }
                else
                {
                    baseRadius -= LabelOffset;
                }
            }
            else if (MajorTickLength > 0)
            {
                baseRadius += MajorTickLength + LabelOffset;
            }
            else
            {
                baseRadius += LabelOffset;
            }

            // Find the angle for the value
            var angle = MathUtil.Mod(getExactCoor(pos), 360);

            // Outside the circular position radius
            double lab_r = Math.Max(LabelStyle.FontWidth, LabelStyle.FontHeight);
            double lab_d = (int)(baseRadius + (LabelInside ? -lab_r : lab_r));

            var dir1ang = MathUtil.toRadians(angle);
            var dir0 = Math.Sin(dir1ang);
            var dir1 = Math.Cos(dir1ang);
            var abs0 = Math.Abs(dir0);
            var abs1 = Math.Abs(dir1);

            // Check the text width to see if it would run into another label or the axis.
            textBox.layout(drawArea);
            double ww = textBox.getWidth();
            double hh = textBox.getHeight();
            // For labels near the sides (|cos| below 0.501, roughly 60° to 120° from the top)
            // whose box is wide for that direction, lab_d is recomputed from the text width. The
            // label's centre then sits half its width plus a fifth of a font size past baseRadius.
            // Example: outside labels, baseRadius 110, lab_r 10, angle 90 start with lab_d 120. A
            // three-character label 30 pixels wide exceeds 2 × 10, so lab_d becomes 110 + 2 + 15 =
            // 127.
            if ((textBox.Text != null) && (textBox.Text.Length > 0) && (textBox.Text.Length != 2)
                && (abs1 < 0.501) && (abs1 * ww < abs0 * hh))
            {
                if (((textBox.Text.Length > 2) && (ww > (2 * Math.Abs(dir0 * (lab_d - baseRadius)))))
                    || ((textBox.Text.Length < 2) && (ww + (lab_r / 5) < (2 * Math.Abs(dir0 * (lab_d - baseRadius))))))
                {
                    lab_d = baseRadius + (lab_r / (LabelInside ? -5 : 5)) + ww / (LabelInside ? -2 : 2) / abs0;
                }
            }

            // Position the label relative to its anchor point
            var xx = (int)MathUtil.Round(m_cx + lab_d * dir0);
            var yy = (int)MathUtil.Round(m_cy - lab_d * dir1);
            textBox.setPos(xx + textBox.PosX, yy + textBox.PosY);
            textBox.paint(drawArea);
        }

        /// <summary>
        /// Shades a hub colour only for the 2D hub, and only when the lighting differs from 1 and
        /// the colour is not transparent. The palette runs from 1024 at position 0 to round(1024 ×
        /// m_2DLighting) at 256. It spans a box from 0.7·depth up-left of the centre to 0.35·depth
        /// down-right. Example: depth 20 gives gradRadius 14 and corners (cx − 14, cy − 14) and (cx
        /// + 7, cy + 7).
        /// </summary>
        private int adjustColor(int color, int depth)
        {
            if (!m_2DHub)
            {
                return color;
            }

            int factor = (int)MathUtil.Round(1024.0 * m_2DLighting);
            if (color == Chart.Transparent || factor == 1024)
            {
                return color;
            }

            // Lighten and shade the color by varying levels
            int[] paletteData = {
                0, 1024, 256, factor
            };
            int gradRadius = depth * 7 / 10;
            return drawArea.linearLightingColor(paletteData, null, color, m_cx - gradRadius, m_cy - gradRadius,
                m_cx + gradRadius / 2, m_cy + gradRadius / 2);
        }

        /// <summary>
        /// In 2D mode the result is round(m_radius × ratio), clamped to [1, 10 × (chart width +
        /// height)], or 0 when the ratio is not positive, which suppresses the disc. Otherwise the
        /// given pixel radius is returned unchanged. Example: radius 100 and ratio 0.15 give 15.
        /// </summary>
        private int radius2DtoDepthMetal(int radius, double radiusRatio)
        {
            var r = radius;
            if (m_2DHub)
            {
                r = radiusRatio <= 0 ? 0 : MathUtil.Clamp(1, (int)MathUtil.Round(m_radius * radiusRatio),
                    (chartWidth + chartHeight) * 10);
            }
            return r;
        }

        /// <summary>
        /// The same scaling, used for the front edge width, except that negative results survive
        /// (clamped symmetrically) and a non-positive ratio is not special-cased.
        /// </summary>
        private int radius2DtoDepth(int radius, double radiusRatio)
        {
            var r = radius;
            if (m_2DHub)
            {
                r = MathUtil.Clamp(-(chartWidth + chartHeight) * 10, (int)MathUtil.Round(m_radius * radiusRatio),
                    (chartWidth + chartHeight) * 10);
            }
            return r;
        }

        /// <summary>
        /// Back hub disc, drawn from drawAxis. It needs a positive radius and a non-transparent
        /// back colour; the back colour stays transparent until setCap2 changes it. In setCap mode
        /// its size comes from m_backCapRadius.
        /// </summary>
        private void drawCap() {
            // Must have non-transparent back circle
            var backCircle = radius2DtoDepthMetal(m_backCapRadius, m_capbRatio);
            if ((backCircle > 0) && (m_backHubColor != Chart.Transparent))
            {
                var color = adjustColor(m_backHubColor, backCircle);
                drawArea.circle(m_cx, m_cy, backCircle, backCircle, color, color);
            }
        }

        /// <summary>
        /// Front hub disc with its edge. An edge width of 0 makes the edge transparent. It is
        /// called from drawLabels when no pointer exists, and otherwise from the latest pointer's
        /// paint.
        /// </summary>
        private void drawCentreHub()
        {
            var eRadius = radius2DtoDepthMetal(m_capRadius, m_capfRatio);
            if (eRadius > 0)
            {
                var edgeWidth = radius2DtoDepth(m_capEdgeWidth, m_capeRatio);
                var edgeColor = edgeWidth == 0 ? Chart.Transparent
                    : adjustColor(m_capEdgeColor, eRadius);
                drawArea.circleSegment(m_cx, m_cy, eRadius, 0, 360, m_capFillColor, edgeColor, edgeWidth);
            }
        }

        /// <summary>
        /// The glare is painted after the base paint, so it lies over everything that paint
        /// produced. With the field defaults (span 0, intensity 0), drawGlare returns at once, so
        /// the glare only appears after addGlare.
        /// </summary>
        internal override void onPaint()
        {
            base.onPaint();
            drawGlare(m_glareRadius, m_glareSpan, m_glareRotate, m_glareCurveRadius, m_glareIntensity);
        }

        /// <summary>
        /// Only stores the settings; the glare is built in onPaint from the meter geometry in force
        /// at that time. The overloads default to a span of 135 degrees, no rotation, intensity
        /// 0.13 and NoValue radii.
        /// </summary>
        public virtual void addGlare(double radius, double span, double rotate, double glareRadius, double intensity)
        {
            m_glareRadius = radius;
            m_glareSpan = span;
            m_glareRotate = rotate;
            m_glareCurveRadius = glareRadius;
            m_glareIntensity = intensity;
        }

        public virtual void addGlare(double radius, double span, double rotate, double glareRadius)
        {
            addGlare(radius, span, rotate, glareRadius, 0.13);
        }

        public virtual void addGlare(double radius, double span, double rotate)
        {
            addGlare(radius, span, rotate, ChartDirector.Chart.NoValue, 0.13);
        }

        public virtual void addGlare(double radius, double span)
        {
            addGlare(radius, span, 0, ChartDirector.Chart.NoValue, 0.13);
        }

        public virtual void addGlare(double radius)
        {
            addGlare(radius, 135, 0, ChartDirector.Chart.NoValue, 0.13);
        }

        public virtual void addGlare()
        {
            addGlare(ChartDirector.Chart.NoValue, 135, 0, ChartDirector.Chart.NoValue, 0.13);
        }

        /// <summary>
        /// Builds a shape from two points on the glare circle at rotate ± span/2. They are joined
        /// by an arc of radius glareRadius2, and then by the glare circle's own arc back, and
        /// coloured white with alpha values derived from highlight. Example with defaults on a
        /// 100-pixel meter: glare radius 100, curve radius 150, ends at ±67.5°. Alpha is round(255
        /// × 0.87) = 222, and the inner alpha is 255 − 33/2 = 239 by integer division.
        /// </summary>
        private void drawGlare(double glareRadius, double radSpan, double rotate, double glareRadius2, double highlight)
        {
            // Use the meter radius as default glare radius
            if ((glareRadius == Chart.NoValue) || (glareRadius < 0))
            {
                glareRadius = m_radius;
            }

            // The curve radius defaults to 1.5 times the glare radius
            if ((glareRadius2 == Chart.NoValue) || (glareRadius2 < 0))
            {
                glareRadius2 = glareRadius * 1.5;
            }

            // Transparency of the glare
            var alpha = (int)MathUtil.Clamp(0, MathUtil.Round(255 * (1 - highlight)), 255);

            // No output if zero span or zero radius
            if ((radSpan == 0) || (glareRadius <= 0) || (glareRadius2 <= 0) || (alpha == 255))
            {
                return;
            }

            // Limit the span to the range [0, 360] degrees
            var isClockwise = (radSpan >= 0);
            radSpan = MathUtil.toRadians(MathUtil.Clamp(0, Math.Abs(radSpan), 360));
            rotate = MathUtil.toRadians(rotate);

            // The arc ends of the glare
            var angPos = -0.5 * radSpan;
            var angNeg = -angPos;
            angPos += rotate;
            angNeg += rotate;
            var endX = m_cx + glareRadius * Math.Sin(angPos);
            var endY = m_cy - glareRadius * Math.Cos(angPos);
            var endX2 = m_cx + glareRadius * Math.Sin(angNeg);
            var endY2 = m_cy - glareRadius * Math.Cos(angNeg);

            var pathX = new List<double>();
            bool validPath;
            // For a negative span the curve is computed from the other end and then turned around.
            // List.Reverse on the flat x,y list leaves each pair as y,x, so the loop swaps every
            // pair back.
            if (isClockwise)
            {
                validPath = computeCurvePath(pathX, endX, endY, endX2, endY2, glareRadius2);
            }
            else
            {
                validPath = computeCurvePath(pathX, endX2, endY2, endX, endY, glareRadius2);
                pathX.Reverse();
                for (var i = 0; i < pathX.Count; i += 2)
                {
                    var temp = pathX[i];
                    pathX[i] = pathX[i + 1];
                    pathX[i + 1] = temp;
                }
            }

            // False means no circle of radius glareRadius2 passes through both ends, for example
            // when that radius is shorter than half the chord, so nothing is drawn.
            if (!validPath)
            {
                return;
            }

            // The ellipse segment is added to the path to complete the glare.
            arcPath(pathX, m_cx, m_cy, glareRadius, angNeg, angPos);

            // The inner colour keeps half of the outer colour's opacity. If that leaves 255, the
            // inner colour becomes Chart.Transparent.
            var innerAlpha = 255 - ((255 - alpha) / 2);
            var innerColor = (innerAlpha == 255) ? Chart.Transparent : ((innerAlpha << 24) | 0xffffff);
            var outerColor = ((alpha << 24) | 0xffffff);
            drawArea.DrawPolygonList(pathX, innerColor, outerColor);
        }

        /// <summary>
        /// Samples the arc in steps of at most 5 degrees, adding one extra sample before the start
        /// and one after the end, and hands the samples with path to drawArea.SmoothCurve. Example:
        /// 135 degrees gives 27 steps and 30 samples.
        /// </summary>
        private void arcPath(List<double> path, double cx, double cy, double radius, double startAngle, double endAngle)
        {
            var pathY = new List<double>();

            var steps = (int)Math.Ceiling((Math.Abs(endAngle - startAngle) * 180 / Math.PI) / 5);
            for (var i = -1; i <= (steps + 1); i++)
            {
                var ang = startAngle + ((endAngle - startAngle) * i / steps);
                pathY.Add(cx + radius * Math.Sin(ang));
                pathY.Add(cy - radius * Math.Cos(ang));
            }
            drawArea.SmoothCurve(path, pathY);
        }

        /// <summary>
        /// Works relative to the start point, where the end is (dx, dy). The centre (ox, oy) must
        /// satisfy ox² + oy² = r² and (ox − dx)² + (oy − dy)² = r². Subtracting the two gives ox =
        /// slope·oy + intercept, and substituting that yields qa·oy² + qb·oy + qc = 0. Returns
        /// false when no such circle exists.
        /// </summary>
        private bool computeCurvePath(List<double> path, double startX, double startY, double endX, double endY, double radius)
        {
            // Find the center of a circle with the given radius that passes through both end points,
            // relative to the start point, then add the arc between the end points to the path.
            var dx = endX - startX;
            var dy = endY - startY;
            double ox;
            double oy;
            double angle1;
            double angle2;
            // The quadratic is used unless the chord is almost vertical (|dx| at most a millionth
            // of |dy|), since slope divides by dx.
            if ((dx != 0) && ((Math.Abs(dx) * 1000000) > Math.Abs(dy)))
            {
                var slope = -dy / dx;
                var intercept = (dx * dx + dy * dy) / (dx * 2);
                var qa = slope * slope + 1;
                var qb = 2 * slope * intercept;
                var qc = intercept * intercept - radius * radius;
                var disc = qb * qb - 4 * qa * qc;
                if (disc < 0)
                {
                    return false;
                }
                disc = Math.Sqrt(disc);
                oy = (-qb + disc) / (2 * qa);
                ox = slope * oy + intercept;
                // Of the two possible centres, the one with ox·dy − oy·dx ≥ 0 is kept, which fixes
                // which side of the chord the centre lies on.
                if (!((ox * dy - oy * dx) >= 0))
                {
                    oy = (-qb - disc) / (2 * qa);
                    ox = slope * oy + intercept;
                }
            }
            else
            {
                // Coincident end points define no circle.
                if (dy == 0)
                {
                    return false;
                }
                // With dx treated as 0, the centre is level with the chord's midpoint and ox
                // follows from the radius. Its sign is chosen by the same cross-product rule.
                oy = dy / 2;
                if (radius < oy)
                {
                    return false;
                }
                ox = Math.Sqrt(radius * radius - oy * oy);
                if (!((ox * dy - oy * dx) >= 0))
                {
                    ox = -ox;
                }
            }

            // Angles of the start and end as seen from the centre, in the meter convention, since
            // a point at angle a lies in direction (sin a, −cos a). When they differ by more than
            // π, one of them is raised by 2π so the arc goes the shorter way round.
            angle1 = Math.Atan2(-ox, oy);
            angle2 = Math.Atan2(dx - ox, oy - dy);
            if (Math.Abs(angle2 - angle1) > Math.PI)
            {
                if (angle1 < 0)
                {
                    angle1 += 2 * Math.PI;
                }
                else
                {
                    if (angle2 < 0)
                    {
                        angle2 += 2 * Math.PI;
                    }
                }
            }

            // Adding the start point back turns the relative centre into an absolute one.
            arcPath(path, ox + startX, oy + startY, radius, angle1, angle2);
            return true;
        }

        /// <summary>
        /// Zone between two data values. Because the values are converted when painted, changing
        /// the scale range later moves the zone.
        /// </summary>
        private class ZoneShape : DrawObj
        {
            private AngularMeter meter;
            private double startValue;
            private double endValue;
            private int outerRadius;
            private int innerRadius;
            private int fillColor;
            private int edgeColor;
            internal ZoneShape(AngularMeter meter, double startValue, double endValue, int outerRadius, int innerRadius, int fillColor, int edgeColor)
            {
                this.meter = meter;
                this.startValue = startValue;
                this.endValue = endValue;
                this.outerRadius = outerRadius;
                this.innerRadius = innerRadius;
                this.fillColor = fillColor;
                this.edgeColor = edgeColor;

            }

            internal override void paint(DrawArea drawArea)
            {
                var startAngle = meter.getExactCoor(startValue);
                var endAngle = meter.getExactCoor(endValue);

                // Swapping the angles lets reversed meters and descending values draw the same
                // sector.
                if (startAngle > endAngle)
                {
                    var temp = startAngle;
                    startAngle = endAngle;
                    endAngle = temp;
                }

                drawArea.DrawSectorRaw(meter.m_cx, meter.m_cy, outerRadius, outerRadius, innerRadius, innerRadius, startAngle, endAngle, edgeColor, fillColor);
            }
        }

        /// <summary>
        /// Band along the scale filled with an angular gradient. Positions and widths given as
        /// -2147483647 take their defaults at paint time. The constructor clones colorStops, so
        /// later changes to the caller's array do not affect it.
        /// </summary>
        private class ColorScale : BaseMeter.ColorScale
        {
            private AngularMeter meter;
            private double[] colorStops;
            private double startPos;
            private double startWidth;
            private double endPos;
            private double endWidth;
            private int edgeColor;
            internal ColorScale(AngularMeter meter, double[] colorStops, double startPos, double startWidth, double endPos, double endWidth, int edgeColor)
            {
                this.meter = meter;
                this.colorStops = (double[])colorStops.Clone();
                this.startPos = startPos;
                this.startWidth = startWidth;
                this.endPos = endPos;
                this.endWidth = endWidth;
                this.edgeColor = edgeColor;
            }

            internal override void paint(DrawArea drawArea)
            {
                // Use the meter radius and the major tick length if the positions and widths are not specified
                double startInner = (startPos == -2147483647) ? meter.m_radius : startPos;
                double startOuter = startInner + ((startWidth == -2147483647) ? meter.MajorTickLength : startWidth);
                double endInner = (endPos == -2147483647) ? startInner : endPos;
                double endOuter = endInner + ((endWidth == -2147483647) ? startOuter - startInner : endWidth);

                // Limit the radii to the distance from the center to the farthest chart corner
                var xx = Math.Max(Math.Abs(meter.m_cx), Math.Abs(meter.getWidth() - meter.m_cx));
                var yy = Math.Max(Math.Abs(meter.m_cy), Math.Abs(meter.getHeight() - meter.m_cy));

                var maxRadius = Math.Sqrt(xx * xx + yy * yy) + 5;
                startInner = MathUtil.Clamp(0, startInner, maxRadius);
                startOuter = MathUtil.Clamp(0, startOuter, maxRadius);
                endInner = MathUtil.Clamp(0, endInner, maxRadius);
                endOuter = MathUtil.Clamp(0, endOuter, maxRadius);

                // The data array has 2 values per color in the format {gradientPos, c}. The
                // gradient positions are converted to a 0 - 10000 range.
                var stop1 = colorStops[0];
                var stop2 = colorStops[(colorStops.Length) - 2];

                var palette = new int[colorStops.Length];
                for (var i = 0; i < colorStops.Length; i += 2)
                {
                    var pos = Math.Round((colorStops[i] - stop1) / (stop2 - stop1) * 10000);
                    pos = Math.Min(10000, Math.Max(i == 0 ? 0 : palette[i - 2], pos));
                    palette[i] = (int)pos;
                    palette[i + 1] = MathUtil.RoundToInt(colorStops[i + 1]);
                }

                var startAngle = meter.getExactCoor(stop1);
                var endAngle = meter.getExactCoor(stop2);
                // Nothing is drawn when the first and last stops map to the same angle, or when
                // every radius clamps to 0.
                if (Math.Abs(startAngle - endAngle) < 0.00001)
                {
                    return;
                }

                var maxEdge = Math.Max(startInner, Math.Max(startOuter, Math.Max(endInner, endOuter)));
                var minEdge = Math.Min(startInner, Math.Min(startOuter, Math.Min(endInner, endOuter)));
                if (maxEdge == 0)
                {
                    return;
                }

                // Fill the inside of the ring sector with the angular gradient
                var fillColor = drawArea.angleGradientColor(meter.m_cx, meter.m_cy, startAngle, endAngle, minEdge, maxEdge, palette);

                // Build the outline of the ring sector
                var pathA = new List<double>();
                var pathB = new List<double>();

                var a12 = meter.getExactCoor(stop1);
                var a13 = meter.getExactCoor(stop2);
                // The outline is sampled every 10 degrees or less. pathB first holds the inner
                // edge from the first stop to the last; it is then cleared and refilled with the
                // outer edge in reverse, each edge with one extra point past both ends. Both
                // passes go to drawArea.SmoothCurve together with pathA, and pathA is then drawn
                // as the polygon. Example: −90 to 90 gives 18 steps and 21 points per edge.
                var steps = (int)Math.Abs(Math.Ceiling((a13 - a12) / 10));
                for (var i = -1; i <= steps + 1; i++)
                {
                    var a14 = (a12 + (a13 - a12) * i / steps) * Math.PI / 180;
                    // The radius is interpolated linearly from the start edge to the end edge,
                    // which produces the taper.
                    var a15 = startInner + (endInner - startInner) * i / steps;
                    pathB.Add(meter.m_cx + a15 * Math.Sin(a14));
                    pathB.Add(meter.m_cy - a15 * Math.Cos(a14));
                }
                drawArea.SmoothCurve(pathA, pathB);

                pathB.Clear();
                for (var i = steps + 1; i >= -1; i--)
                {
                    var a14 = (a12 + (a13 - a12) * i / steps) * Math.PI / 180;
                    var a15 = startOuter + (endOuter - startOuter) * i / steps;
                    pathB.Add(meter.m_cx + a15 * Math.Sin(a14));
                    pathB.Add(meter.m_cy - a15 * Math.Cos(a14));
                }
                drawArea.SmoothCurve(pathA, pathB);

                // Fill the path with color and the line with color
                drawArea.DrawPolygonList(pathA, ((edgeColor == Chart.Transparent) || (edgeColor == -1))
                    ? fillColor : edgeColor, fillColor);
            }
        }

        /// <summary>
        /// Full ring between two pixel radii around the meter centre, which is read when painted.
        /// </summary>
        private class RingShape : DrawObj
        {
            private AngularMeter meter;
            private int startRadius;
            private int endRadius;
            private int fillColor;
            private int edgeColor;
            internal RingShape(AngularMeter meter, int startRadius, int endRadius, int fillColor, int edgeColor)
            {
                this.meter = meter;
                this.startRadius = startRadius;
                this.endRadius = endRadius;
                this.fillColor = fillColor;
                this.edgeColor = edgeColor;
            }

            internal override void paint(DrawArea drawArea)
            {
                drawArea.DrawBandRing(meter.m_cx, meter.m_cy, startRadius, startRadius, endRadius, endRadius, edgeColor, fillColor);
            }
        }

        /// <summary>
        /// Ring sector with fixed angles in meter degrees, independent of the value range.
        /// </summary>
        private class RingSectorShape : DrawObj
        {
            private AngularMeter meter;
            private int startRadius;
            private int endRadius;
            private double startAngle;
            private double endAngle;
            private int fillColor;
            private int edgeColor;
            internal RingSectorShape(AngularMeter meter, int startRadius, int endRadius, double startAngle, double endAngle, int fillColor, int edgeColor)
            {
                this.meter = meter;
                this.startRadius = startRadius;
                this.endRadius = endRadius;
                this.startAngle = startAngle;
                this.endAngle = endAngle;
                this.fillColor = fillColor;
                this.edgeColor = edgeColor;
            }

            internal override void paint(DrawArea drawArea)
            {
                drawArea.DrawSectorRaw(meter.m_cx, meter.m_cy, startRadius, startRadius, endRadius, endRadius, startAngle, endAngle, edgeColor, fillColor);
            }
        }

        private class ScaleBackgroundShape : DrawObj
        {
            private AngularMeter meter;
            private int scaleRadius;
            private double startAngle;
            private double endAngle;
            private int bgRadius;
            private int fillColor;
            private int edgeWidth;
            private int edgeColor;

            internal ScaleBackgroundShape(AngularMeter meter, int scaleRadius, double startAngle, double endAngle, int bgRadius, int fillColor, int edgeWidth, int edgeColor)
            {
                this.meter = meter;
                this.scaleRadius = scaleRadius;
                this.startAngle = startAngle;
                this.endAngle = endAngle;
                this.bgRadius = bgRadius;
                this.fillColor = fillColor;
                this.edgeColor = edgeColor;
                this.edgeWidth = edgeWidth;
            }

            /// <summary>
            /// If bgRadius differs from the scale radius, each end of the arc moves by
            /// acos((R·cos(span/2) − d) / (R + d)) − span/2, where R is the scale radius and d is
            /// bgRadius − R. Nothing is drawn when that cosine falls outside [−1, 1]. Example: R
            /// 100, bgRadius 110, span 180 give (0 − 10) / 110 ≈ −0.091 and acos ≈ 95.2°, so each
            /// end moves out by about 5.2°.
            /// </summary>
            internal override void paint(DrawArea drawArea) {
                var actualScaleRadius = (scaleRadius == -2147483647) ? meter.m_radius : scaleRadius;
                var arcStartAngle = ImageMapUtil.a(startAngle, meter.m_startAngle);
                var arcEndAngle = ImageMapUtil.a(endAngle, meter.m_endAngle);

                // Widen the arc so that its edge meets the scale radius
                var radiusDiff = bgRadius - actualScaleRadius;
                if (radiusDiff != 0)
                {
                    // A span that wraps to 0 while the ends differ, as with 0 to 360, counts as a
                    // full turn.
                    var arcSpan = MathUtil.Mod(arcEndAngle - arcStartAngle, 360);
                    if ((arcSpan == 0) && (arcStartAngle != arcEndAngle))
                    {
                        arcSpan = 360;
                    }

                    var cosAngle = (actualScaleRadius * MathUtil.CosDeg(arcSpan / 2) - radiusDiff) / (actualScaleRadius + radiusDiff);
                    if (Math.Abs(cosAngle) > 1.0)
                    {
                        return;
                    }

                    var angleAdjust = MathUtil.ToDegrees(Math.Acos(cosAngle)) - arcSpan / 2;
                    arcStartAngle -= angleAdjust;
                    arcEndAngle += angleAdjust;
                }

                drawArea.circleSegment(meter.m_cx, meter.m_cy, bgRadius, arcStartAngle, arcEndAngle, fillColor, edgeColor, edgeWidth);
            }
        }

        /// <summary>
        /// Needle drawn from a polygon in a 1000-unit frame: x runs across the needle, y along it,
        /// and y = 1000 is the tip. Negative y values extend behind the origin. The polygon is
        /// scaled by WidthRatio·radius/1000 across and LengthRatio·radius/1000 along, so a
        /// LengthRatio of 1 reaches the meter radius.
        /// </summary>
        private class NeedlePointer : ChartDirector.MeterPointer
        {
            static readonly int[] triangularShape = {
                -50, -50, 50, -50, 0, 1000
            };
            static readonly int[] diamondShape = {
                0, -100, -50, -50, 0, 1000, 50, -50
            };
            static readonly int[] arrowShape = {
                -20, -150, 20, -150, 20, 800, 64, 800, 0, 1000, -64, 800, -20, 800
            };
            static readonly int[] arrowShape2 = {
                -75, -250, 0, -100, 75, -250, 20, 750, 75, 650, 0, 1000, -75, 650, -20, 750
            };
            static readonly int[] lineShape = {
                -5, -50, 5, -50, 5, 1000, -5, 1000
            };
            static readonly int[] pencilShape = {
                0, -100, -35, -50, -20, 800, 0, 1000, 20, 800, 35, -50
            };
            static readonly int[] triangularShape2 = {
                -15, 0, 15, 0, 0, 1000
            };
            static readonly int[] lineShape2 = {
                -5, 0, 5, 0, 5, 1000, -5, 1000
            };
            internal AngularMeter meter;
            /// <summary>
            /// New pointers start with the diamond shape until setShape changes it.
            /// </summary>
            internal NeedlePointer(AngularMeter meter, double pos, int fillColor, int edgeColor)
            {
                this.meter = meter;
                this.setPos(pos);
                this.setColor(fillColor, edgeColor);
                this.setShape(ChartDirector.Chart.DiamondPointer);
            }

            internal override void paint(DrawArea drawArea)
            {
                // A custom shape from PointerCoor takes precedence. Otherwise the pointer type
                // selects a table, and any other type, DiamondPointer included, uses
                // triangularShape2 when the pointer starts away from the centre and diamondShape
                // otherwise.
                var shape = PointerCoor;
                if (shape == null)
                {
                    switch (PointerType)
                    {
                        case ChartDirector.Chart.TriangularPointer:
                            {
                                shape = triangularShape;
                                break;
                            }

                        case ChartDirector.Chart.ArrowPointer:
                            {
                                shape = arrowShape;
                                break;
                            }

                        case ChartDirector.Chart.ArrowPointer2:
                            {
                                shape = arrowShape2;
                                break;
                            }

                        case ChartDirector.Chart.LinePointer:
                            {
                                shape = lineShape;
                                break;
                            }

                        case ChartDirector.Chart.PencilPointer:
                            {
                                shape = pencilShape;
                                break;
                            }

                        case ChartDirector.Chart.TriangularPointer2:
                            {
                                shape = triangularShape2;
                                break;
                            }

                        case ChartDirector.Chart.LinePointer2:
                            {
                                shape = lineShape2;
                                break;
                            }

                        default:
                            {
                                shape = (StartOffset != 0) ? triangularShape2 : diamondShape;
                                break;
                            }
                    }
                }

                // The pointer angle and origin
                var angle = meter.getExactCoor(Position);
                var xx = (double)meter.m_cx;
                var yy = (double)meter.m_cy;
                // A non-zero StartOffset moves the origin outward along the needle by that
                // fraction of the radius. For example, 0.5 on a 100-pixel meter starts the needle
                // 50 pixels from the centre.
                if (0 != StartOffset)
                {
                    var radians = MathUtil.toRadians(angle);
                    xx += StartOffset * meter.m_radius * Math.Sin(radians);
                    yy -= StartOffset * meter.m_radius * Math.Cos(radians);
                }

                // Draw the pointer
                drawArea.DrawPolyShape(shape, xx, yy, angle, WidthRatio * meter.m_radius / 1000.0,
                    LengthRatio * meter.m_radius / 1000.0, EdgeColor, FillColor);
                // Only the latest pointer draws the front hub, immediately after itself, so the
                // hub covers that needle's base.
                if (this == meter.m_protoPointer)
                {
                    meter.drawCentreHub();
                }
            }
        }
    }
}
