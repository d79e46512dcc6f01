namespace ChartDirector.Internal
{
    //
    // The base class of a dynamic color, that is a color that depends on the position of the pixel,
    // such as a gradient, a pattern or a threshold color. PixelCanvas keeps one for each dynamic color
    // defined in the command stream, and asks it for the color of every pixel it paints with it.
    //
    abstract class SamplerBase
    {
        //
        // The color (in ARGB format) at the pixel (x, y). The default is the transparent color.
        //
        internal virtual int GetColor(int x, int y)
        {
            return unchecked((int)0xFF000000);
        }

        //
        // The color of the pixel (x, y) when it is painted. PixelCanvas paints the pixels of a row one
        // after another, so a sampler that keeps state along the row (such as a running window) can
        // override this. By default it is the color at the pixel.
        //
        internal virtual int Sample(int x, int y)
        {
            return GetColor(x, y);
        }
    }
}
