/*
 * Recolours the pixels already on one layer of a DrawArea instead of painting new colours. Two
 * 256-entry tables, built from shade stops and optional blend stops, hold a multiplier in 1/1024
 * units and an additive term for each index. A pixel's index comes from projecting its offset from
 * an origin onto a fixed-point step vector, set from an angle and scale or from two points.
 * ShadeAt applies the table entry to the pixel at the same position, and subclasses supply their
 * own index.
 */
using System;

namespace ChartDirector.Internal
{
    class ShadedBitmapFill : SamplerBase
    {
        internal DrawArea drawArea;

        internal int layer;

        /// <summary>
        /// This term is added to each RGB channel after scaling, in 0..255 units.
        /// </summary>
        internal int[] shadeAdd = new int[256];

        /// <summary>
        /// Channel multiplier in 1/1024 units: 1024 leaves a channel unchanged and 512 halves it.
        /// </summary>
        internal int[] shadeMul = new int[256];

        internal int stepX;

        internal int stepY;

        internal int originX;

        internal int originY;

        internal bool repeat;

        internal ShadedBitmapFill(DrawArea area, int[] shadeStops, int[] blendStops, int layerId, double angle, double scale, int x, int y)
        {
            this.BuildShadeTables(shadeStops, blendStops);
            this.drawArea = area;
            this.layer = layerId;
            this.originX = x;
            this.originY = y;
            // A negative scale falls back to 1. Unlike GradientFill, the angle is not negated, and
            // this constructor never repeats, so GetColor clamps.
            if (scale < 0)
            {
                scale = 1;
            }
            angle = MathUtil.toRadians(angle);
            this.stepX = (int)MathUtil.Round((4096 * Math.Sin(angle) / scale));
            this.stepY = (int)MathUtil.Round((4096 * Math.Cos(angle) / scale));
            this.repeat = false;
        }

        internal ShadedBitmapFill(DrawArea area, int[] shadeStops, int[] blendStops, int layerId, int x0, int y0, int x1, int y1, bool periodic)
        {
            this.BuildShadeTables(shadeStops, blendStops);
            this.drawArea = area;
            this.layer = layerId;
            this.originX = x0;
            this.originY = y0;
            int lengthSquared = (x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0);
            // This uses the same two-point scaling as GradientFill, so (x1, y1) projects to index
            // 255.
            this.stepX = (int)MathUtil.Round((x1 - x0) * 4096d * 255d / lengthSquared);
            this.stepY = (int)MathUtil.Round((y1 - y0) * 4096d * 255d / lengthSquared);
            this.repeat = periodic;
        }

        internal override int GetColor(int x, int y)
        {
            // 12-bit fixed-point projection; the shift floors negative offsets.
            int pos = ((x - this.originX) * this.stepX + (y - this.originY) * this.stepY) >> 12;
            if (this.repeat)
            {
                return this.ShadeAt(x, y, pos & 255);
            }
            else
            {
                return this.ShadeAt(x, y, pos < 0 ? 0 : pos > 255 ? 255 : pos);
            }
        }

        internal int ShadeAt(int x, int y, int index)
        {
            int color = drawArea.getARGBColor(this.layer, x, y);
            int alpha = color & unchecked((int)(0xFF000000));
            // Pixels whose alpha byte is 0xFF are returned unchanged. All others keep their alpha
            // and have their RGB shaded.
            if (alpha == unchecked((int)(0xFF000000)))
            {
                return color;
            }
            int red = (color >> 16) & 255;
            int green = (color >> 8) & 255;
            int blue = color & 255;
            int add = this.shadeAdd[index];
            int mul = this.shadeMul[index];
            // Each channel becomes c × mul / 1024 + add, clamped. With mul 512 and add 128, 0
            // becomes 128 and 255 stays 255.
            red = MathUtil.Clamp(0, ((red * mul >> 10) + add), 255);
            green = MathUtil.Clamp(0, ((green * mul >> 10) + add), 255);
            blue = MathUtil.Clamp(0, ((blue * mul >> 10) + add), 255);
            return alpha | (red << 16) | (green << 8) | blue;
        }

        /// <summary>
        /// shadeStops holds (index, factor) pairs, read segment by segment as in GradientFill's
        /// colour table. When blendStops is long enough for a segment, it is read at the same
        /// positions as the factors.
        /// </summary>
        void BuildShadeTables(int[] shadeStops, int[] blendStops)
        {
            int pos = 0;
            int startIndex = 0;
            int endIndex = -1;
            int span = 1;
            int mul0 = 0;
            int add0 = 0;
            int mul1 = 0;
            int add1 = 0;
            for (int i = 0; i < 256; ++i)
            {
                if (i > endIndex && pos + 4 <= shadeStops.Length)
                {
                    pos += 2;
                    startIndex = shadeStops[pos - 2];
                    endIndex = shadeStops[pos];
                    span = Math.Max(1, endIndex - startIndex);
                    // Without blend values, a factor up to 1024 only scales the channels. A larger
                    // factor f becomes mul = 1024 × 1024 / f and add = 255 − 255 × 1024 / f. So f
                    // = 2048 gives mul 512 and add 128, lifting channels toward 255.
                    if ((blendStops == null) || (blendStops.Length < pos + 2))
                    {
                        mul0 = shadeStops[pos - 1];
                        if (mul0 <= 1024)
                        {
                            add0 = 0;
                        }
                        else
                        {
                            add0 = 255 - 255 * 1024 / mul0;
                            mul0 = 1024 * 1024 / mul0;
                        }
                        mul1 = shadeStops[pos + 1];
                        if (mul1 <= 1024)
                        {
                            add1 = 0;
                        }
                        else
                        {
                            add1 = 255 - 255 * 1024 / mul1;
                            mul1 = 1024 * 1024 / mul1;
                        }
                    }
                    else
                    {
                        // A blend value b in 1/1024 units scales the factor by (1024 − b)/1024 and
                        // adds 255 × b / 1024. Factor 1024 with b = 512 gives mul 512 and add 127.
                        mul0 = (shadeStops[pos - 1] * (1024 - blendStops[pos - 1])) >> 10;
                        add0 = (255 * blendStops[pos - 1]) >> 10;
                        mul1 = (shadeStops[pos + 1] * (1024 - blendStops[pos + 1])) >> 10;
                        add1 = (255 * blendStops[pos + 1]) >> 10;
                    }
                }
                // Add and multiplier are interpolated separately across the segment. Entries after
                // the last pair keep using the last segment.
                this.shadeAdd[i] = Interpolate(add0, add1, span, i - startIndex);
                this.shadeMul[i] = Interpolate(mul0, mul1, span, i - startIndex);
            }
        }

        /// <summary>
        /// Rounded linear interpolation, computed the same way as in GradientFill.
        /// </summary>
        static int Interpolate(int from, int to, int span, int pos)
        {
            return ((from * (span - pos) + to * pos + span / 2) / span);
        }

    }

}
