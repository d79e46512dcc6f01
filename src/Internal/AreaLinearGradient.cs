/*
 * Linear gradient sized to the drawing area. The first lookup rescales the base steps by 256 over
 * the area's width and height, so one pass through the colour table spans the area, and indices
 * wrap after a phase offset.
 */
namespace ChartDirector.Internal
{
    class AreaLinearGradient : GradientFill
    {
        DrawArea drawArea;

        bool scaled;

        int offset;

        internal AreaLinearGradient(DrawArea area, int[] colorStops, double angle, double scale, double phase) : base(colorStops, angle + 180, scale, 0, 0, false)
        {
            this.drawArea = area;
            // Phase is a fraction of one full cycle, so 0.25 shifts the table index by 64.
            this.offset = (int)MathUtil.Round((phase * 256));
        }

        internal override int GetColor(int x, int y)
        {
            if (!this.scaled)
            {
                this.scaled = true;
                stepX = stepX * 256 / drawArea.getWidth();
                stepY = stepY * 256 / drawArea.getHeight();
            }
            return colors[((x * stepX + y * stepY) >> 12) + this.offset & 255];
        }

    }

}
