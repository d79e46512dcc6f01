 
/*
 * Shades a layer's existing pixels along a direction sized to the drawing area. The first lookup
 * rescales the base steps by 256 over width and height, and the shade index wraps after a phase
 * offset.
 */
namespace ChartDirector.Internal
{
    class AreaShadedFill : ShadedBitmapFill
    {
        bool scaled;

        int offset;

        internal AreaShadedFill(DrawArea area, int[] shadeStops, int[] blendStops, int layerId, double angle, double scale, double phase) : base(area, shadeStops, blendStops, layerId, angle, scale, 0, 0)
        {
            this.offset = (int)MathUtil.Round((phase * 256));
        }

        internal override int GetColor(int x, int y)
        {
            if (!this.scaled)
            {
                this.scaled = true;
                base.stepX = base.stepX * 256 / base.drawArea.getWidth();
                base.stepY = base.stepY * 256 / base.drawArea.getHeight();
            }
            // The index is (projection >> 12) plus the offset, taken modulo 256 by the mask.
            return this.ShadeAt(x, y, ((x * base.stepX + y * base.stepY) >> 12) + this.offset & 255);
        }

    }

}
