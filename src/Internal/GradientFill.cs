/*
 * Builds a 256-entry ARGB table from colour stops or from two end colours. It maps each pixel to a
 * table index by projecting the pixel's offset from an origin onto a fixed-point step vector. The
 * constructors set the origin and steps either from an angle and scale or from two points.
 * GetColor then clamps the index to the table ends or wraps it for a repeating pattern. Subclasses
 * in this namespace reuse the table and replace or rescale the steps.
 */
using System;

namespace ChartDirector.Internal
{
    class GradientFill : SamplerBase
    {
        internal int stepX;

        internal int stepY;

        internal int originX;

        internal int originY;

        internal bool repeat;

        /// <summary>
        /// Lookups mask or clamp indices into 0..255 before reading this table.
        /// </summary>
        internal int[] colors = new int[256];

        internal GradientFill(int[] colorStops, double angle, double scale, int x, int y, bool periodic)
        {
            this.BuildColorTable(colorStops);
            this.originX = x;
            this.originY = y;
            // A negative scale falls back to 1. Larger scales shrink the steps, so the gradient
            // stretches over more pixels.
            if (scale < 0)
            {
                scale = 1;
            }
            angle = MathUtil.toRadians(angle);
            // Steps are the direction vector times 4096 over scale, so one pixel along the
            // direction advances the index by 1/scale after the shift in GetColor. Angle 0 gives
            // stepX 0 and stepY 4096.
            this.stepX = (int)MathUtil.Round((4096 * Math.Sin(-angle) / scale));
            this.stepY = (int)MathUtil.Round((4096 * Math.Cos(-angle) / scale));
            this.repeat = periodic;
        }

        internal GradientFill(int x0, int y0, int x1, int y1, int[] colorStops, bool periodic)
        {
            this.BuildColorTable(colorStops);
            this.SetLinear(x0, y0, x1, y1, periodic);
        }

        internal GradientFill(int x0, int y0, int x1, int y1, int startColor, int endColor, bool periodic)
        {
            this.BuildTwoColorTable(startColor, endColor);
            this.SetLinear(x0, y0, x1, y1, periodic);
        }

        void SetLinear(int x0, int y0, int x1, int y1, bool periodic)
        {
            this.originX = x0;
            this.originY = y0;
            // Dividing by the squared length makes (x1, y1) project to index 255. From (0,0) to
            // (255,0), lengthSquared is 65025 and stepX is 4096, so x = 100 maps to index 100.
            int lengthSquared = (x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0);
            this.stepX = (int)MathUtil.Round((x1 - x0) * 4096d * 255d / lengthSquared);
            this.stepY = (int)MathUtil.Round((y1 - y0) * 4096d * 255d / lengthSquared);
            this.repeat = periodic;
        }

        internal override int GetColor(int x, int y)
        {
            // This is the dot product of the offset with the step vector in 12-bit fixed point.
            // The shift floors, so points behind the origin give negative positions.
            int pos = ((x - this.originX) * this.stepX + (y - this.originY) * this.stepY) >> 12;
            if (this.repeat)
            {
                // Masking also wraps negative positions, so -1 becomes 255.
                return this.colors[pos & 255];
            }
            else
            {
                // Clamping holds the end colours beyond either end of the gradient.
                return this.colors[pos < 0 ? 0 : pos > 255 ? 255 : pos];
            }
        }

        /// <summary>
        /// colorStops holds (index, colour) pairs. Each table entry interpolates within the segment
        /// between the consecutive pairs that cover it. With fewer than four entries no segment is
        /// loaded and every entry stays 0.
        /// </summary>
        void BuildColorTable(int[] colorStops)
        {
            int pos = 0;
            int startIndex = 0;
            int endIndex = -1;
            int span = 1;
            int a0 = 0;
            int r0 = 0;
            int g0 = 0;
            int b0 = 0;
            int a1 = 0;
            int r1 = 0;
            int g1 = 0;
            int b1 = 0;
            for (int i = 0; i < 256; ++i)
            {
                // A new segment loads once i passes the current end index and another full pair
                // follows. After the last pair, later entries keep using the last segment.
                if (i > endIndex && pos + 4 <= colorStops.Length)
                {
                    // After advancing, stops[pos - 2] and stops[pos - 1] give the segment start
                    // and stops[pos] and stops[pos + 1] its end. The first segment uses entries 0
                    // to 3.
                    pos += 2;
                    startIndex = colorStops[pos - 2];
                    endIndex = colorStops[pos];
                    // Forcing span to at least 1 avoids division by zero when two stops share an
                    // index.
                    span = Math.Max(1, endIndex - startIndex);
                    int startColor = colorStops[pos - 1];
                    int endColor = colorStops[pos + 1];
                    // A colour equal to -16777216 takes the other end's RGB bits and keeps its own
                    // alpha bits, so only alpha changes across the segment.
                    if (startColor == -16777216)
                    {
                        startColor = -16777216 | (endColor & 16777215);
                    }
                    if (endColor == -16777216)
                    {
                        endColor = -16777216 | (startColor & 16777215);
                    }
                    // The unsigned shift keeps the sign bit from spreading into the alpha value.
                    a0 = (int)((uint)startColor >> 24) & 255;
                    r0 = (startColor >> 16) & 255;
                    g0 = (startColor >> 8) & 255;
                    b0 = startColor & 255;
                    a1 = (int)((uint)endColor >> 24) & 255;
                    r1 = (endColor >> 16) & 255;
                    g1 = (endColor >> 8) & 255;
                    b1 = endColor & 255;
                }
                int offset = i - startIndex;
                int alpha = Interpolate(a0, a1, span, offset);
                int red = Interpolate(r0, r1, span, offset);
                int green = Interpolate(g0, g1, span, offset);
                int blue = Interpolate(b0, b1, span, offset);
                this.colors[i] = (alpha << 24) | (red << 16) | (green << 8) | blue;
            }
        }

        /// <summary>
        /// This is the two-colour form: index 0 holds the start colour and index 255 the end
        /// colour. It uses the same -16777216 substitution as the stop table.
        /// </summary>
        void BuildTwoColorTable(int startColor, int endColor)
        {
            if (startColor == -16777216)
            {
                startColor = -16777216 | (endColor & 16777215);
            }
            if (endColor == -16777216)
            {
                endColor = -16777216 | (startColor & 16777215);
            }
            int a0 = (int)((uint)startColor >> 24) & 255;
            int r0 = (startColor >> 16) & 255;
            int g0 = (startColor >> 8) & 255;
            int b0 = startColor & 255;
            int a1 = (int)((uint)endColor >> 24) & 255;
            int r1 = (endColor >> 16) & 255;
            int g1 = (endColor >> 8) & 255;
            int b1 = endColor & 255;
            for (int i = 0; i < 256; ++i)
            {
                int alpha = Interpolate(a0, a1, 255, i);
                int red = Interpolate(r0, r1, 255, i);
                int green = Interpolate(g0, g1, 255, i);
                int blue = Interpolate(b0, b1, 255, i);
                this.colors[i] = (alpha << 24) | (red << 16) | (green << 8) | blue;
            }
        }

        /// <summary>
        /// Rounded linear interpolation. From 0 to 255 over span 255 at pos 128 gives (32640 + 127)
        /// / 255 = 128.
        /// </summary>
        static int Interpolate(int from, int to, int span, int pos)
        {
            return ((from * (span - pos) + to * pos + span / 2) / span);
        }

    }

}
