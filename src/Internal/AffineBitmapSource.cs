/*
 * Supplies fill colours by reading pixels from one layer of a DrawArea at the position given by an
 * integer affine transform of each requested coordinate.
 */
namespace ChartDirector.Internal
{
    class AffineBitmapSource : SamplerBase
    {
        DrawArea drawArea;

        int layer;

        int xx;

        int xy;

        int x0;

        int yx;

        int yy;

        int y0;

        internal AffineBitmapSource(DrawArea area, int layerId, int xxCoef, int xyCoef, int xOffset, int yxCoef, int yyCoef, int yOffset)
        {
            this.drawArea = area;
            this.layer = layerId;
            this.xx = xxCoef;
            this.xy = xyCoef;
            this.x0 = xOffset;
            this.yx = yxCoef;
            this.yy = yyCoef;
            this.y0 = yOffset;
        }

        internal override int GetColor(int x, int y)
        {
            // Coefficients and offsets are fixed point with 12 fractional bits, so xx = 8192, xy =
            // 0, x0 = 0 reads source column 2x.
            return drawArea.getARGBColor(layer, (xx * x + xy * y + x0) >> 12, (yx * x + yy * y + y0) >> 12);
        }

    }

}
