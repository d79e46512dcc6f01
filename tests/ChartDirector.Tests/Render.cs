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

        // Whether the pixel is within tolerance of the 0xRRGGBB colour on each channel.
        internal static bool Near(Bitmap b, int x, int y, int rgb, int tolerance = 24)
        {
            int p = Rgb(b, x, y);
            for (int shift = 0; shift <= 16; shift += 8)
                if (System.Math.Abs(((p >> shift) & 0xff) - ((rgb >> shift) & 0xff)) > tolerance)
                    return false;
            return true;
        }

        internal static string Text(byte[] output)
        {
            return System.Text.Encoding.UTF8.GetString(output);
        }
    }
}
