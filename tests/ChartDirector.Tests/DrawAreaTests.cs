using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // DrawArea: shapes, text and the image formats it writes and loads. Areas are 200 x 150; the
    // bottom 9 rows carry the watermark and are left out of the checks.
    public class DrawAreaTests
    {
        const int White = 0xffffff;

        // A red rectangle, an anti-aliased blue diagonal, a red-to-blue gradient polygon and a text.
        static DrawArea Shapes()
        {
            DrawArea d = new DrawArea();
            d.setSize(200, 150, White);
            d.rect(10, 10, 60, 50, 0x000000, 0xff0000);
            d.line(80, 30, 180, 80, 0x0000ff, 1);
            d.polygon(new int[] { 100, 190, 190, 100 }, new int[] { 90, 90, 130, 130 }, Chart.Transparent,
                d.linearGradientColor(100, 0, 190, 0, 0xff0000, 0x0000ff));
            d.text("Hello", "Arial", 14, 10, 90, 0x000000);
            return d;
        }

        // Whether 0xRRGGBB p is within tolerance of rgb on each channel.
        static bool Near(int p, int rgb, int tolerance)
        {
            for (int shift = 0; shift <= 16; shift += 8)
                if (Math.Abs(((p >> shift) & 0xff) - ((rgb >> shift) & 0xff)) > tolerance)
                    return false;
            return true;
        }

        static bool Dark(int rgb)
        {
            return ((rgb >> 16) & 0xff) < 110 && ((rgb >> 8) & 0xff) < 110 && (rgb & 0xff) < 110;
        }

        // Bounding box {x0, y0, x1, y1} of the dark pixels above the watermark, and their count.
        static int[] DarkBox(Bitmap b)
        {
            int[] r = { int.MaxValue, int.MaxValue, -1, -1, 0 };
            for (int y = 0; y < b.Height - 9; ++y)
                for (int x = 0; x < b.Width; ++x)
                    if (Dark(Render.Rgb(b, x, y)))
                    {
                        r[0] = Math.Min(r[0], x); r[1] = Math.Min(r[1], y);
                        r[2] = Math.Max(r[2], x); r[3] = Math.Max(r[3], y);
                        ++r[4];
                    }
            return r;
        }

        static void ShapesAt(Bitmap b, int tolerance)
        {
            Assert.True(Render.Near(b, 35, 30, 0xff0000, tolerance));         // rectangle inside
            Assert.True(Render.Near(b, 8, 30, White, tolerance));             // left of it
            Assert.True(Render.Near(b, 130, 55, 0x0000ff, tolerance + 40));   // line at its centre
            Assert.True(Render.Near(b, 130, 50, White, tolerance));
            Assert.True(Render.Near(b, 103, 110, 0xff0000, tolerance + 16));  // gradient: red end
            Assert.True(Render.Near(b, 187, 110, 0x0000ff, tolerance + 16));  // blue end
            Assert.True(Render.Near(b, 145, 110, 0x800080, tolerance + 16));  // halfway
            Assert.True(Render.Near(b, 145, 135, White, tolerance));          // below the polygon
            int dark = 0;
            for (int x = 10; x < 70; ++x)
                for (int y = 90; y < 112; ++y)
                    if (Dark(Render.Rgb(b, x, y)))
                        ++dark;
            Assert.True(dark > 30, "text pixels: " + dark);
        }

        [Fact]
        public void Shapes_AtTheirCoordinates_InPngGifAndBmp()
        {
            Bitmap png = Render.Decode(Shapes().outPNG());
            ShapesAt(png, 24);
            // The line at x = 131 passes between rows 55 and 56: both are blended, neither white nor blue.
            int p = Render.Rgb(png, 131, 55);
            Assert.InRange(p >> 16, 40, 215);
            Bitmap bmp = Render.Decode(Shapes().outBMP());
            for (int y = 0; y < 150; ++y)
                for (int x = 0; x < 200; ++x)
                    Assert.Equal(Render.Rgb(png, x, y), Render.Rgb(bmp, x, y));
            ShapesAt(Render.Decode(Shapes().outGIF()), 40);
        }

        [Fact]
        public void Circle_AlphaBlend_FloodFill_RadialGradient()
        {
            DrawArea d = new DrawArea();
            d.setSize(200, 150, White);
            d.circle(50, 50, 30, 30, Chart.Transparent, unchecked((int)0x80ff0000)); // half transparent red
            d.rect(100, 10, 180, 60, 0x000000, Chart.Transparent);
            d.fill(140, 35, 0x00ff00);                                             // inside the outline only
            d.rect(20, 90, 100, 130, Chart.Transparent, d.radialGradientColor(60, 110, 40, 20, White, 0x0000ff));
            Assert.True(Near(d.getPixel(50, 50), 0xff8080, 8));
            Assert.Equal(White, d.getPixel(50, 85) & 0xffffff);                   // below the circle
            Assert.Equal(0x00ff00, d.getPixel(140, 35));
            Assert.Equal(0x000000, d.getPixel(100, 35));
            Assert.Equal(White, d.getPixel(190, 35));
            Assert.True(Near(d.getPixel(60, 110), White, 16));              // gradient centre
            Assert.True(Near(d.getPixel(22, 110), 0x0000ff, 40));           // near its rim
            Bitmap b = Render.Decode(d.outPNG());
            Assert.True(Render.Near(b, 50, 50, 0xff8080, 8));
            Assert.True(Render.Near(b, 140, 35, 0x00ff00, 0));
        }

        [Fact]
        public void Text3_DrawsInsideItsMeasuredBoxAtTheAlignment()
        {
            foreach (int align in new[] { Chart.TopLeft, Chart.BottomRight })
            {
                DrawArea d = new DrawArea();
                d.setSize(200, 150, White);
                TTFText t = d.text3("Hello World", "Arial", 12);
                Assert.InRange(t.getWidth(), 60, 110);
                Assert.InRange(t.getHeight(), 12, 24);
                t.draw(100, 70, 0x000000, align);
                int[] r = DarkBox(Render.Decode(d.outPNG()));
                Assert.True(r[4] > 50);
                int x0 = align == Chart.TopLeft ? 100 : 100 - t.getWidth(), y0 = align == Chart.TopLeft ? 70 : 70 - t.getHeight();
                Assert.InRange(r[0], x0, x0 + 4);
                Assert.InRange(r[2], x0 + t.getWidth() - 6, x0 + t.getWidth());
                Assert.InRange(r[1], y0, y0 + 6);
                Assert.InRange(r[3], y0 + t.getHeight() - 8, y0 + t.getHeight());
            }
        }

        [Fact]
        public void Png_ReadBackBySystemDrawingAndLoadPNG_PlainAndInterlaced()
        {
            foreach (bool interlace in new[] { false, true })
            {
                DrawArea d = Shapes();
                d.setInterlace(interlace);
                byte[] png = d.outPNG();
                Assert.Equal(interlace ? 1 : 0, png[28]); // IHDR interlace method
                Bitmap b = Render.Decode(png);
                DrawArea e = new DrawArea();
                e.loadPNG(new MemoryStream(png));
                Assert.Equal(200, e.getWidth());
                Assert.Equal(150, e.getHeight());
                for (int y = 0; y < 150; ++y)
                    for (int x = 0; x < 200; ++x)
                        Assert.Equal(Render.Rgb(b, x, y), e.getPixel(x, y) & 0xffffff);
            }
        }

        [Fact]
        public void Load_ImagesWrittenBySystemDrawing_AndWbmp()
        {
            Bitmap src = new Bitmap(40, 30);
            using (Graphics g = Graphics.FromImage(src))
            {
                g.Clear(Color.FromArgb(255, 0, 0));
                g.FillRectangle(new SolidBrush(Color.FromArgb(0, 0, 255)), 20, 0, 20, 30);
            }
            ImageFormat[] formats = { ImageFormat.Png, ImageFormat.Gif, ImageFormat.Bmp, ImageFormat.Jpeg };
            string[] ext = { "png", "gif", "bmp", "jpg" };
            for (int i = 0; i < formats.Length; ++i)
            {
                MemoryStream s = new MemoryStream();
                src.Save(s, formats[i]);
                s.Position = 0;
                string file = Path.Combine(Path.GetTempPath(), "cd_draw_test." + ext[i]);
                File.WriteAllBytes(file, s.ToArray());
                DrawArea d = new DrawArea(), byName = new DrawArea();
                switch (i)
                {
                    case 0: d.loadPNG(s); break;
                    case 1: d.loadGIF(s); break;
                    case 2: d.loadBMP(s); break;
                    default: d.loadJPG(s); break;
                }
                Assert.True(byName.load(file));  // type from the file's content
                foreach (DrawArea a in new[] { d, byName })
                {
                    Assert.Equal(40, a.getWidth());
                    Assert.Equal(30, a.getHeight());
                    Assert.True(Math.Abs((a.getPixel(5, 15) >> 16 & 0xff) - 255) < 20, ext[i] + " left");
                    Assert.True(Math.Abs((a.getPixel(35, 15) & 0xff) - 255) < 20, ext[i] + " right");
                    Assert.True((a.getPixel(35, 15) >> 16 & 0xff) < 20, ext[i] + " right red");
                }
                // The wrong type, or no file, is refused.
                Assert.False(new DrawArea().load(s.ToArray(), i == 0 ? 1 : 0));
            }
            Assert.False(new DrawArea().loadPNG(Path.Combine(Path.GetTempPath(), "cd_no_such_file.png")));

            // WBMP written by outWMP: black left half, white right half; loaded back as a pattern.
            DrawArea w = new DrawArea();
            w.setSize(40, 30, White);
            w.rect(0, 0, 19, 29, 0x000000, 0x000000);
            byte[] wbmp = w.outWMP();
            Assert.Equal(new byte[] { 0, 0, 40, 30 }, new[] { wbmp[0], wbmp[1], wbmp[2], wbmp[3] });
            string path = Path.Combine(Path.GetTempPath(), "cd_draw_test.wbmp");
            File.WriteAllBytes(path, wbmp);
            DrawArea f = new DrawArea();
            f.setSize(40, 30, 0x00ff00);
            f.rect(0, 0, 39, 29, Chart.Transparent, f.patternColor(path));
            Bitmap b = Render.Decode(f.outPNG());
            Assert.True(Render.Near(b, 5, 10, 0x000000));
            Assert.True(Render.Near(b, 30, 10, White));
        }

        [Fact]
        public void Text_SizeColourStyleAndAngle()
        {
            // Title: a big red title has red pixels inside its box.
            XYChart c = new XYChart(300, 200, White);
            ChartDirector.TextBox t = c.addTitle("Big Red Title", "Arial Bold", 20, 0xff0000);
            Bitmap b = Render.Png(c);
            int red = 0;
            for (int x = t.getLeftX(); x < t.getLeftX() + t.getWidth(); ++x)
                for (int y = t.getTopY(); y < t.getTopY() + t.getHeight(); ++y)
                    if (Render.Near(b, x, y, 0xff0000, 40))
                        ++red;
            Assert.True(t.getHeight() >= 20 && red > 150, "red pixels " + red + " in height " + t.getHeight());

            Func<string, string, double, double, int[]> box = (s, font, size, angle) =>
            {
                DrawArea d = new DrawArea();
                d.setSize(200, 150, White);
                d.text(s, font, 0, size, size, angle, false, 100, 70, 0x000000, Chart.Center);
                return DarkBox(Render.Decode(d.outPNG()));
            };
            int[] small = box("Hello", "Arial", 10, 0), big = box("Hello", "Arial", 20, 0);
            double ratio = (big[3] - big[1] + 1.0) / (small[3] - small[1] + 1.0);
            Assert.InRange(ratio, 1.6, 2.4);
            Assert.True(box("Hello", "Arial Bold", 20, 0)[4] > big[4] * 1.2, "bold is heavier");
            int[] up = box("Vertical text", "Arial", 12, 90);
            Assert.True(up[3] - up[1] > 3 * (up[2] - up[0]), "rotated text is tall and narrow");

            // Italic slants: the top of an upright stroke lies right of its bottom.
            Func<string, double> slant = font =>
            {
                DrawArea d = new DrawArea();
                d.setSize(200, 150, White);
                d.text("l", font, 0, 40, 40, 0, false, 100, 70, 0x000000, Chart.Center);
                Bitmap bb = Render.Decode(d.outPNG());
                int[] r = DarkBox(bb);
                double top = 0, bottom = 0; int nt = 0, nb = 0;
                for (int y = r[1]; y <= r[3]; ++y)
                    for (int x = r[0]; x <= r[2]; ++x)
                        if (Dark(Render.Rgb(bb, x, y)))
                        {
                            if (y < r[1] + 6) { top += x; ++nt; }
                            if (y > r[3] - 6) { bottom += x; ++nb; }
                        }
                return top / nt - bottom / nb;
            };
            Assert.InRange(slant("Arial"), -1.0, 1.0);
            Assert.True(slant("Arial Italic") > 3, "italic slant");
        }

        [Fact]
        public void Unregistered_ChartCarriesWatermark()
        {
            XYChart c = new XYChart(300, 200, White);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 1, 195, 0xffff00));
            Assert.True(Render.Near(b, 298, 192, 0xffff00));
            Assert.True(Render.Near(b, 150, 189, White));
            int dark = 0;
            for (int x = 0; x < 300; ++x)
                for (int y = 191; y < 200; ++y)
                    if (Dark(Render.Rgb(b, x, y)))
                        ++dark;
            Assert.True(dark > 40, "watermark text pixels: " + dark);
        }
    }
}
