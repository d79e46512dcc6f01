using System.Drawing;
using System.IO;
using ChartDirector;

namespace ChartDirector.Tests
{
    // Reads a chart's output back for the tests.
    internal static class Render
    {
        internal static Bitmap Png(BaseChart c)
        {
            return Decode(c.makeChart(Chart.PNG));
        }

        internal static Bitmap Decode(byte[] image)
        {
            using (MemoryStream s = new MemoryStream(image))
                return new Bitmap(new Bitmap(s));
        }

        // The pixel as 0xRRGGBB.
        internal static int Rgb(Bitmap b, int x, int y)
        {
            return b.GetPixel(x, y).ToArgb() & 0xffffff;
        }

        // Whether the 0xRRGGBB colour p is within tolerance of rgb on each channel.
        internal static bool Near(int p, int rgb, int tolerance = 24)
        {
            for (int shift = 0; shift <= 16; shift += 8)
                if (System.Math.Abs(((p >> shift) & 0xff) - ((rgb >> shift) & 0xff)) > tolerance)
                    return false;
            return true;
        }

        internal static bool Near(Bitmap b, int x, int y, int rgb, int tolerance = 24)
        {
            return Near(Rgb(b, x, y), rgb, tolerance);
        }

        internal static bool Near(Bitmap b, Point p, int rgb)
        {
            return Near(b, p.X, p.Y, rgb);
        }

        // Dark enough to be text.
        internal static bool Dark(int rgb)
        {
            return Near(rgb, 0, 99);
        }

        // Whether some pixel in the box (edges included) is near the colour; Dark: near black.
        internal static bool Any(Bitmap b, int x0, int y0, int x1, int y1, int rgb, int tolerance = 24)
        {
            for (int x = x0; x <= x1; ++x)
                for (int y = y0; y <= y1; ++y)
                    if (Near(b, x, y, rgb, tolerance))
                        return true;
            return false;
        }

        internal static bool Dark(Bitmap b, int x0, int y0, int x1, int y1)
        {
            return Any(b, x0, y0, x1, y1, 0, 99);
        }
    }
}
