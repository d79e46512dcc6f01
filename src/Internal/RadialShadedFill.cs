/*
 * Elliptical form of ShadedBitmapFill. Each pixel's distance from (cx, cy) is scaled so the edge
 * at radii rx and ry reads 255, and that distance picks the shade applied to the layer's existing
 * pixel.
 */
using System;

namespace ChartDirector.Internal
{
    class RadialShadedFill : ShadedBitmapFill
    {
        internal RadialShadedFill(DrawArea area, int[] shadeStops, int[] blendStops, int layerId, int cx, int cy, int rx, int ry) : base(area, shadeStops, blendStops, layerId, 0.0, 1.0, cx, cy)
        {
            SetRadii(rx, ry);
        }

        void SetRadii(int rx, int ry)
        {
            // 1044480 is 255 × 4096, so an offset equal to the radius scales to 255.
            this.stepX = (int)MathUtil.Round((1044480 / (double)(rx)));
            this.stepY = (int)MathUtil.Round((1044480 / (double)(ry)));
        }

        internal override int GetColor(int x, int y)
        {
            int dx = ((x - this.originX) * this.stepX) >> 12;
            int dy = ((y - this.originY) * this.stepY) >> 12;
            int distSquared = dx * dx + dy * dy;
            // Outside the ellipse the last shade holds; this class has no repeating form.
            if (distSquared >= 64960)
            {
                return ShadeAt(x, y, 255);
            }
            else
            {
                return ShadeAt(x, y, (int)Math.Round(Math.Sqrt(distSquared)));
            }
        }

    }

}
