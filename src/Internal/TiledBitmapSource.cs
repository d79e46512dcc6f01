/*
 * Repeats a pixel array as a tile across the plane, with one tile's top-left corner at the given
 * offset.
 */
namespace ChartDirector.Internal
{
    class TiledBitmapSource : SamplerBase
    {
        int[] pixels;

        int height;

        int width;

        int offsetX;

        int offsetY;

        internal TiledBitmapSource(int[] data, int w, int h, int x, int y)
        {
            this.offsetX = x;
            this.offsetY = y;
            // Widths or heights outside 1..65535 leave no pixels, and every lookup then returns
            // -16777216.
            if (w > 0 && (w < 65536) && (h > 0 && h < 65536))
            {
                this.width = w;
                this.height = h;
                this.pixels = MathUtil.CloneArray(data);
            }
            else
            {
                this.width = 0;
                this.height = 0;
                this.pixels = null;
            }
        }

        internal override int GetColor(int x, int y)
        {
            if (this.pixels == null)
            {
                return -16777216;
            }
            x = x - this.offsetX;
            y = y - this.offsetY;
            // Taking the remainder twice keeps both wrapped coordinates non-negative for points
            // left of or above the offset: width 10 and x = -3 give column 7. Rows are stored one
            // after another, width entries each.
            int index = ((y % this.height + this.height) % this.height) * this.width + (x % this.width + this.width) % this.width;
            if (index < 0)
            {
                index = index + (this.width * this.height);
            }
            return pixels[index];
        }

    }

}
