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

        // Bounding box {x0, y0, x1, y1} of the dark pixels above the watermark, and their count.
        static int[] DarkBox(Bitmap b)
        {
            int[] r = { int.MaxValue, int.MaxValue, -1, -1, 0 };
            for (int y = 0; y < b.Height - 9; ++y)
                for (int x = 0; x < b.Width; ++x)
                    if (Render.Dark(Render.Rgb(b, x, y)))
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
                    if (Render.Dark(Render.Rgb(b, x, y)))
                        ++dark;
            Assert.True(dark > 30, "text pixels: " + dark);
        }

        [Fact]
        public void Shapes_AtTheirCoordinates_InPngGifBmpAndJpg()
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
            Bitmap jpg = Render.Decode(Shapes().outJPG());   // lossy: the large areas only
            Assert.True(Render.Near(jpg, 35, 30, 0xff0000) && Render.Near(jpg, 145, 110, 0x800080) && Render.Near(jpg, 8, 30, White));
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
            Assert.True(Render.Near(d.getPixel(50, 50), 0xff8080, 8));
            Assert.Equal(White, d.getPixel(50, 85) & 0xffffff);                   // below the circle
            Assert.Equal(0x00ff00, d.getPixel(140, 35));
            Assert.Equal(0x000000, d.getPixel(100, 35));
            Assert.Equal(White, d.getPixel(190, 35));
            Assert.True(Render.Near(d.getPixel(60, 110), White, 16));              // gradient centre
            Assert.True(Render.Near(d.getPixel(22, 110), 0x0000ff, 40));    // near its rim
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

            // The ink sits where the layout says: "H" stands on the baseline (the ascender below the top)
            // at its left side bearing (about 0.08 em in Arial), and the descenders of "gjy" end in the box.
            foreach (double size in new[] { 8.0, 20.0, 30.0 })
            {
                Func<string, int[]> ink = s =>
                {
                    DrawArea d = new DrawArea();
                    d.setSize(200, 150, White);
                    TTFText t = d.text3(s, "Arial", size);
                    t.draw(100, 70, 0x000000, Chart.TopLeft);
                    int[] r = DarkBox(Render.Decode(d.outPNG()));
                    return new[] { r[0] - 100, r[3] - 70, t.getAscender(), t.getHeight() };
                };
                int[] h = ink("H"), g = ink("Hgjy");
                Assert.Equal(h[2] - 1, h[1]);
                Assert.InRange((double)h[0], 0.0, size * 4 / 3 * 0.08 + 0.5);
                Assert.InRange(g[1], g[2], g[3] - 1);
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
                        if (Render.Dark(Render.Rgb(bb, x, y)))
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
                    if (Render.Dark(Render.Rgb(b, x, y)))
                        ++dark;
            Assert.True(dark > 40, "watermark text pixels: " + dark);
        }

        // Left half red, right half blue, a green 20 x 20 square at the centre (90 - 109, 65 - 84).
        static DrawArea Halves()
        {
            DrawArea d = new DrawArea();
            d.setSize(200, 150, White);
            d.rect(0, 0, 99, 149, 0xff0000, 0xff0000);
            d.rect(100, 0, 199, 149, 0x0000ff, 0x0000ff);
            d.rect(90, 65, 109, 84, 0x00ff00, 0x00ff00);
            return d;
        }

        [Fact]
        public void Resize_KeepsTheColoursAtTheScaledPlaces()
        {
            DrawArea d = Halves();
            d.resize(100, 75);
            Assert.Equal(new[] { 100, 75 }, new[] { d.getWidth(), d.getHeight() });
            Assert.Equal(new[] { 0xff0000, 0x00ff00, 0x0000ff }, new[] { d.getPixel(25, 20), d.getPixel(50, 37), d.getPixel(75, 20) });
            d = Halves();
            d.resize(400, 300, Chart.LinearFilter);
            Assert.Equal(new[] { 0xff0000, 0x00ff00, 0x0000ff }, new[] { d.getPixel(100, 60), d.getPixel(200, 150), d.getPixel(300, 60) });
        }

        [Fact]
        public void Zoom_FilterSetsTheWidthOfTheBlendedEdge()
        {
            // Zoomed 4 times about the red-blue edge (source x 99.5 goes to x 98): a row has pure red,
            // pure blue and the pixels whose source point lies within the kernel's reach of the edge.
            int[] filters = { Chart.BoxFilter, Chart.LinearFilter, Chart.GaussianFilter, Chart.BSplineFilter };
            int[] blended = { 0, 3, 7, 9 };
            for (int i = 0; i < filters.Length; ++i)
            {
                DrawArea d = Halves();
                d.affineTransform(4, 0, -300, 0, 4, 0, White, filters[i]);
                int n = 0;
                for (int x = 80; x < 120; ++x)
                    if (!Render.Near(d.getPixel(x, 20), 0xff0000, 2) && !Render.Near(d.getPixel(x, 20), 0x0000ff, 2))
                        ++n;
                Assert.True(blended[i] == n, "filter " + filters[i] + ": " + n);
                Assert.True(Render.Near(d.getPixel(96, 20), 0xff0000, 2) == (i < 2), "source x 99: pure for the short kernels");
            }
        }

        [Fact]
        public void AffineFamily_PutsAMarkedBlockAtItsMappedPlace()
        {
            // A green 7 x 7 block centred at (150, 40) on white; where each transformation puts it.
            Action<DrawArea>[] moves =
            {
                d => d.rotate(90), d => d.move(30, 20), d => d.affineTransform(2, 0, -200, 0, 2, -20),
                d => d.rAffineTransform(0.5, 0, 100, 0, 0.5, 10), d => d.shearTransform(0.5), d => d.shearTransform(0, 0.5),
                d => d.hFlip(), d => d.vFlip()
            };
            int[,] to = { { 65, 24 }, { 180, 60 }, { 100, 60 }, { 100, 60 }, { 170, 40 }, { 150, 115 }, { 49, 40 }, { 150, 109 } };
            for (int i = 0; i < moves.Length; ++i)
            {
                DrawArea d = new DrawArea();
                d.setSize(200, 150, White);
                d.rect(147, 37, 153, 43, Chart.Transparent, 0x00ff00);
                moves[i](d);
                Assert.True(Render.Near(d.getPixel(to[i, 0], to[i, 1]), 0x00ff00, 8), "transformation " + i);
                Assert.True(Render.Near(d.getPixel(150, 40), White, 8), "transformation " + i + " leaves no block behind");
            }
        }

        [Fact]
        public void Warps_TakeEachPixelFromTheirMappedSourcePoint()
        {
            // {x, y, colour} after each warp of Halves(), with a yellow background where the source is outside.
            const int R = 0xff0000, G = 0x00ff00, B = 0x0000ff, Y = 0xffff00;
            Action<DrawArea>[] warps =
            {
                d => d.sphereTransform(200, 150, Y), d => d.hCylinderTransform(150, Y), d => d.vCylinderTransform(200, Y),
                d => d.vTriangleTransform(-1, Y), d => d.hTriangleTransform(-1, Y), d => d.waveTransform(40, 8, 0, 0, false, Y)
            };
            int[][] points =
            {
                new[] { 99, 74, G, 3, 3, Y, 30, 74, R, 170, 74, B },
                new[] { 99, 62, G, 88, 74, R, 150, 3, B },      // rows near the centre stretched
                new[] { 86, 74, G, 95, 62, R, 150, 3, B },      // columns likewise
                new[] { 99, 74, G, 3, 3, Y, 60, 140, R },      // narrowing to the top centre
                new[] { 99, 74, G, 196, 3, Y, 150, 140, Y },   // narrowing to the right middle
                new[] { 91, 88, G, 91, 68, R, 108, 60, G, 108, 80, B, 10, 3, Y }  // rows shifted by 8 sin(2 pi x / 40)
            };
            for (int i = 0; i < warps.Length; ++i)
            {
                DrawArea d = Halves();
                warps[i](d);
                for (int k = 0; k < points[i].Length; k += 3)
                    Assert.True(Render.Near(d.getPixel(points[i][k], points[i][k + 1]), points[i][k + 2], 12),
                        "warp " + i + " at " + points[i][k] + "," + points[i][k + 1] + ": " + d.getPixel(points[i][k], points[i][k + 1]).ToString("x"));
            }
        }

        [Fact]
        public void MergeAndTile_PlaceTheOtherAreaWithItsTransparency()
        {
            DrawArea d = new DrawArea(), s = new DrawArea(), t = new DrawArea();
            d.setSize(200, 150, White);
            s.setSize(40, 30, 0x0000ff);
            d.merge(s, 50, 50, Chart.TopLeft, 128);      // half transparent at 50 - 89, 50 - 79
            d.merge(s, 150, 100, Chart.Center, 0);       // opaque at 130 - 169, 85 - 114
            d.merge(s, 10, 100, Chart.TopLeft, 255);     // fully transparent: nothing
            Assert.True(Render.Near(d.getPixel(60, 60), 0x8080ff, 4));
            Assert.Equal(new[] { White, 0x0000ff, 0x0000ff, White, White }, new[] { d.getPixel(49, 60),
                d.getPixel(131, 86), d.getPixel(168, 113), d.getPixel(129, 100), d.getPixel(20, 110) });
            t.setSize(20, 20, 0xffff00);
            t.rect(0, 0, 9, 9, Chart.Transparent, 0xff0000);
            d.tile(t, 0);
            Assert.Equal(new[] { 0xff0000, 0xffff00, 0xff0000, 0xffff00 }, new[] { d.getPixel(5, 5),
                d.getPixel(15, 5), d.getPixel(185, 125), d.getPixel(195, 135) });
        }

        [Fact]
        public void BmpScale_DrawsTheChartAtTwiceItsSize()
        {
            Func<string, Bitmap> chart = options =>
            {
                XYChart c = new XYChart(200, 150, White);
                c.setPlotArea(20, 10, 160, 110, White, -1, Chart.Transparent, Chart.Transparent);
                c.addBarLayer(new double[] { 1, 3, 2 }, 0xff0000);
                c.yAxis().setLinearScale(0, 4);
                if (options != null)
                    c.setOutputOptions(options);
                return Render.Png(c);
            };
            Bitmap one = chart(null), two = chart("bmpscale=2");
            Assert.Equal(new[] { 400, 300 }, new[] { two.Width, two.Height });
            // The middle bar (centre x 100, top edge at y 38) and the plot above it: drawn anew at
            // twice the size, so the top edge stays sharp.
            Assert.True(Render.Near(one, 100, 80, 0xff0000) && Render.Near(two, 200, 160, 0xff0000));
            Assert.True(Render.Near(one, 100, 36, White) && Render.Near(one, 100, 40, 0xff0000, 0));
            Assert.True(Render.Near(two, 200, 74, White, 0) && Render.Near(two, 200, 78, 0xff0000, 0));
            Assert.True(Render.Near(two, 2, 296, 0xffff00));
        }

        [Fact]
        public void GifOrderedDither_KeepsTheMeanColour()
        {
            // Over 256 colours: a red ramp on blue 80, with green lines in the top rows. The dithered
            // colours map to their nearest palette colour, so the blue of the ramp stays about 128.
            DrawArea d = new DrawArea();
            d.setSize(400, 300, White);
            for (int y = 0; y < 300; ++y)
                d.hline(0, 399, y, (y * 255 / 299) << 16 | 0x80);
            for (int x = 0; x < 400; x += 2)
                d.vline(0, 100, x, x * 255 / 399 << 8);
            d.setDitherMethod(Chart.OrderedDither);
            Bitmap b = Render.Decode(d.outGIF());
            int blue = 0;
            for (int y = 120; y < 200; ++y)
                for (int x = 0; x < 100; ++x)
                    blue += Render.Rgb(b, x, y) & 0xff;
            Assert.InRange(blue / 8000, 120, 136);
        }

        [Fact]
        public void CircleShapeNoShading_OfEvenSize_IsNotCut()
        {
            XYChart c = new XYChart(200, 150, White);
            c.setPlotArea(20, 10, 160, 110, White, -1, Chart.Transparent, Chart.Transparent);
            c.addScatterLayer(new double[] { 1 }, new double[] { 1 }, "", Chart.CircleShapeNoShading, 30, 0xff0000, 0x000000);
            c.xAxis().setLinearScale(0, 2);
            c.yAxis().setLinearScale(0, 2);
            Bitmap b = Render.Png(c);
            int x = c.getXCoor(1), y = c.getYCoor(1);
            Assert.True(Render.Dark(Render.Rgb(b, x - 15, y)) && Render.Dark(Render.Rgb(b, x + 15, y)), "edges at both sides");
        }
    }
}
