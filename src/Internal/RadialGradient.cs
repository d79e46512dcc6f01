/*
 * Elliptical gradient that reuses the GradientFill colour table. It replaces the base steps with
 * per-axis scales so that the ellipse edge at radii rx and ry maps to index 255.
 */
using System;

namespace ChartDirector.Internal
{
    class RadialGradient : GradientFill
    {
        internal RadialGradient(int[] colorStops, int cx, int cy, int rx, int ry, bool periodic) : base(colorStops, 0, 1, cx, cy, periodic)
        {
            SetRadii(rx, ry);
        }

        /// <summary>
        /// The two-point base call only builds the two-colour table; SetRadii then overwrites the
        /// steps it set.
        /// </summary>
        internal RadialGradient(int cx, int cy, int rx, int ry, int startColor, int endColor, bool periodic) : base(cx, cy, cx + 256, cy, startColor, endColor, periodic)
        {
            SetRadii(rx, ry);
        }

        void SetRadii(int rx, int ry)
        {
            // 1044480 is 255 × 4096, so an offset of rx pixels scales to 255. For example, rx =
            // 100 gives stepX 10445, and an offset of 50 gives 127.
            this.stepX = (int)MathUtil.Round((1044480 / (double)(rx)));
            this.stepY = (int)MathUtil.Round((1044480 / (double)(ry)));
        }

        internal override int GetColor(int x, int y)
        {
            int dx = ((x - this.originX) * this.stepX) >> 12;
            int dy = ((y - this.originY) * this.stepY) >> 12;
            int distSquared = dx * dx + dy * dy;
            // sqrt(64960) is about 254.9, so smaller squares round to at most 255. Beyond it, a
            // periodic fill repeats rings by masking; otherwise the last colour holds.
            if (distSquared >= 64960)
            {
                return this.colors[this.repeat ? ((int)Math.Round(Math.Sqrt(distSquared))) & 255 : 255];
            }
            else
            {
                return this.colors[(int)Math.Round(Math.Sqrt(distSquared))];
            }
        }

    }

}
