using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // Chart output formats. The chart: 400 x 300, plot area (50, 50) 300 x 200, y 0..100, two bars.
    public class OutputTests
    {
        const string Title = "Sales Report";

        static XYChart Make()
        {
            XYChart c = new XYChart(400, 300);
            c.setBackground(c.linearGradientColor(0, 0, 0, 300, 0xffffff, 0x8080ff));
            c.addTitle(Title, "Arial Bold", 16, 0xcc0000);
            c.setPlotArea(50, 50, 300, 200, 0xffffff, -1, Chart.Transparent, Chart.Transparent, Chart.Transparent);
            c.yAxis().setLinearScale(0, 100);
            c.xAxis().setLabels(new[] { "A", "B" });
            c.addBarLayer(new double[] { 50, 80 }, 0x3366cc);
            return c;
        }

        static string Latin1(byte[] data)
        {
            return Encoding.GetEncoding(28591).GetString(data);
        }

        [Fact]
        public void MakeChart_FormatByCodeAndByExtension()
        {
            string[] ext = { "png", "gif", "jpg", "bmp", "wbmp", "svg", "svgz", "pdf", "xyz" };
            int[] code = { Chart.PNG, Chart.GIF, Chart.JPG, Chart.BMP, Chart.WMP, Chart.SVG, Chart.SVGZ, Chart.PDF, -1 };
            string[] magic = { "\x89PNG", "GIF8", "\xff\xd8\xff", "BM", "\0\0\x83\x10", "<?xm", "\x1f\x8b", "%PDF", "\x89PNG" };
            for (int i = 0; i < ext.Length; ++i)
            {
                string path = Path.Combine(Path.GetTempPath(), "cd_output_test." + ext[i]);
                Assert.True(Make().makeChart(path), ext[i]);
                byte[] file = File.ReadAllBytes(path);
                byte[] mem = Make().makeChart(code[i]);
                foreach (byte[] data in new[] { file, mem })
                    Assert.Equal(magic[i], Latin1(data).Substring(0, magic[i].Length));
            }
        }

        static void Svg(byte[] svg, out XmlDocument doc, out XmlNamespaceManager ns)
        {
            doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(svg));
            ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", "http://www.w3.org/2000/svg");
            Assert.Equal("svg", doc.DocumentElement.LocalName);
        }

        static double Num(XmlNode n, string attribute)
        {
            return double.Parse(n.Attributes[attribute].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void Svg_OfChartAndOfDrawAreaText()
        {
            XmlDocument doc;
            XmlNamespaceManager ns;
            Svg(Make().makeChart(Chart.SVG), out doc, out ns);
            Assert.Equal("400", doc.DocumentElement.GetAttribute("width").Replace("px", ""));
            XmlNode title = doc.SelectSingleNode("//s:text[.='" + Title + "']", ns);
            Assert.NotNull(title);
            Assert.Equal("#cc0000", title.Attributes["fill"].Value);
            Assert.InRange(Num(title, "y"), 5, 40);
            // Bar A: a shape filled with the bar colour spanning y 150..250.
            bool bar = false;
            foreach (XmlNode n in doc.SelectNodes("//*[@fill='#3366cc']", ns))
            {
                string s = n.OuterXml;
                if (n.LocalName == "rect")
                    bar |= Math.Abs(Num(n, "y") - 150) <= 1 && Math.Abs(Num(n, "y") + Num(n, "height") - 250) <= 1;
                else if (n.LocalName == "path" || n.LocalName == "polygon")
                    bar |= s.Contains("150") && s.Contains("250");
            }
            Assert.True(bar, "bar shape");
            // The background gradient: a linear gradient from white to 0x8080ff.
            XmlNode g = doc.SelectSingleNode("//s:linearGradient", ns);
            Assert.NotNull(g);
            string stops = g.OuterXml.ToLowerInvariant();
            Assert.Contains("#ffffff", stops);
            Assert.Contains("#8080ff", stops);

            DrawArea d = new DrawArea();
            d.setSize(200, 100, 0xffffff);
            d.text("A & B <text>", "Arial", 12, 30, 40, 0x00aa00);
            Svg(d.outSVG2(), out doc, out ns);
            XmlNode t = doc.SelectSingleNode("//s:text[.='A & B <text>']", ns);
            Assert.NotNull(t);
            Assert.Equal("#00aa00", t.Attributes["fill"].Value);
            Assert.InRange(Num(t, "x"), 29, 33);
            Assert.InRange(Num(t, "y"), 41, 60); // baseline below the top

            // A y zone colour: the lower part of the plot (below the threshold) blue, the upper part red.
            XYChart z = Make();
            z.addAreaLayer(new double[] { 90, 90 }, z.yZoneColor(50, 0x0000ff, 0xff0000));
            Svg(z.makeChart(Chart.SVG), out doc, out ns);
            Assert.Equal("#0000ff", doc.SelectSingleNode("//s:g[starts-with(@clip-path, 'url(#ucp')]/s:use", ns).Attributes["fill"].Value);
            Assert.Equal("#ff0000", doc.SelectSingleNode("//s:g[starts-with(@clip-path, 'url(#lcp')]/s:use", ns).Attributes["fill"].Value);
        }

        // Checks the file structure and the drawing operators; returns the streams, inflated where compressed.
        static List<string> Pdf(byte[] pdf)
        {
            string s = Latin1(pdf);
            Assert.StartsWith("%PDF-1.", s);
            Assert.EndsWith("%%EOF", s.TrimEnd());
            int xref = int.Parse(Regex.Match(s, @"startxref\s+(\d+)").Groups[1].Value);
            Assert.Equal("xref", s.Substring(xref, 4));
            int count = int.Parse(Regex.Match(s.Substring(xref), @"xref\s+0 (\d+)\s+").Groups[1].Value);
            MatchCollection entries = Regex.Matches(s.Substring(xref), @"(\d{10}) \d{5} n");
            Assert.True(entries.Count >= count - 1 && count > 3);
            foreach (Match e in entries)
                Assert.Matches(@"^\d+ 0 obj", s.Substring(int.Parse(e.Groups[1].Value), 12));
            Assert.Matches(@"trailer\s*<<[^>]*/Root \d+ 0 R", s);

            List<string> streams = new List<string>();
            foreach (Match m in Regex.Matches(s, @">>\nstream\n"))
            {
                int start = m.Index + m.Length;
                string dict = s.Substring(s.LastIndexOf("obj", m.Index), m.Index - s.LastIndexOf("obj", m.Index));
                int length = int.Parse(Regex.Match(dict, @".*/Length (\d+)", RegexOptions.Singleline).Groups[1].Value);
                Assert.Equal("\nendstream", s.Substring(start + length, 10));
                byte[] data = new byte[length];
                Array.Copy(pdf, start, data, 0, length);
                if (dict.Contains("/FlateDecode"))
                {
                    MemoryStream o = new MemoryStream();
                    using (DeflateStream z = new DeflateStream(new MemoryStream(data, 2, length - 2), CompressionMode.Decompress))
                        z.CopyTo(o);
                    data = o.ToArray();
                }
                string text = Latin1(data);
                streams.Add(text);
                if (dict.Contains("/Length1") || dict.Contains("/Image") || dict.Contains("/FunctionType") || text.Contains("beginbfchar"))
                    continue;
                // Content: q and Q pair up, each cm has its six numbers, and no w stands inside a path.
                string[] tokens = Regex.Split(text.Trim(), @"\s+");
                int depth = 0;
                bool inPath = false;
                for (int i = 0; i < tokens.Length; ++i)
                {
                    depth += tokens[i] == "q" ? 1 : tokens[i] == "Q" ? -1 : 0;
                    inPath = tokens[i] == "m" || tokens[i] == "re" || (inPath && !Regex.IsMatch(tokens[i], @"^([SsfBbn]\*?|W)$"));
                    Assert.False(inPath && tokens[i] == "w", "w inside a path");
                    Assert.True(depth >= 0, "Q without q");
                    if (tokens[i] == "cm")
                        for (int j = i - 6; j < i; ++j)
                            Assert.Matches(@"^-?[\d.]+$", j < 0 ? "" : tokens[j]);
                }
                Assert.Equal(0, depth);
            }
            return streams;
        }

        [Fact]
        public void Pdf_IsValidEmbedsFontAndCarriesTitle()
        {
            byte[] pdf = Make().makeChart(Chart.PDF);
            List<string> streams = Pdf(pdf);
            Assert.Contains("/FontFile2", Latin1(pdf));
            Assert.Contains("/Creator(ChartDirector 6.0)", Latin1(pdf));

            // The text is glyph ids (Identity-H) in TJ arrays; the ToUnicode maps turn them back to characters.
            List<string> runs = new List<string>();
            foreach (string st in streams)
                foreach (Match m in Regex.Matches(st, @"\[<([^\]]*)>\]\s*TJ"))
                    runs.Add(Regex.Replace(m.Groups[1].Value, @">\s*-?\d+\s*<|\s", ""));
            bool found = false;
            foreach (string st in streams)
            {
                if (!st.Contains("beginbfchar"))
                    continue;
                Dictionary<string, char> map = new Dictionary<string, char>();
                foreach (Match m in Regex.Matches(st, @"<([0-9A-F]{4})> <([0-9A-F]{4})>"))
                    map[m.Groups[1].Value] = (char)Convert.ToInt32(m.Groups[2].Value, 16);
                foreach (string run in runs)
                {
                    StringBuilder text = new StringBuilder();
                    for (int i = 0; i + 4 <= run.Length; i += 4)
                    {
                        char ch;
                        text.Append(map.TryGetValue(run.Substring(i, 4).ToUpperInvariant(), out ch) ? ch : '?');
                    }
                    found |= text.ToString() == Title;
                }
            }
            Assert.True(found, "title in the page content");

            // As a bitmap: one image drawn to the page size.
            XYChart c = Make();
            c.setOutputOptions("bitmap");
            pdf = c.makeChart(Chart.PDF);
            Pdf(pdf);
            Assert.Matches(@"/Subtype/Image/Width 400/Height 300", Latin1(pdf));

            // A pattern colour: the tile draws its image. A y zone colour: the part from the threshold
            // down to the bottom of the page (y = -300) is blue, the part above it red.
            c = Make();
            c.setBackground(c.patternColor(new[] { 0xff0000, 0x00ff00, 0x0000ff, 0xffffff }, 2));
            c.addAreaLayer(new double[] { 90, 90 }, c.yZoneColor(50, 0x0000ff, 0xff0000));
            streams = Pdf(c.makeChart(Chart.PDF));
            Assert.Contains(streams, st => st.StartsWith("q 2 0 0 2 0 0 cm /X0 Do Q"));
            Assert.Contains(streams, st => Regex.IsMatch(st, @"0 0 1 rg 0 -300 400 \d+ re W n"));
            Assert.Contains(streams, st => Regex.IsMatch(st, @"1 0 0 rg 0 -\d+ 400 \d+ re W n"));

            // A font with no bold file: the simulated bold strokes the glyphs in the text colour. The
            // character on the font's last glyph is embedded too.
            c = new XYChart(200, 100);
            c.addTitle("Sales\u2064", "DejaVu Math TeX Gyre Bold", 16, 0xcc0000);
            streams = Pdf(c.makeChart(Chart.PDF));
            Assert.Contains(streams, st => Regex.IsMatch(st, @"0\.8 0 0 rg 0\.8 0 0 RG BT [^Q]* 2 Tr "));
        }

        [Fact]
        public void Png_DrawsLikeTheVectorOutputs()
        {
            // A glass box with no edge colour: the edge pixels keep the background, and the shading
            // inside the edge darkens the left and the right side alike.
            DrawArea d = new DrawArea();
            d.setSize(60, 50, 0xffffff);
            d.rect(10, 10, 50, 40, Chart.Transparent, 0xffcc00, Chart.glassEffect());
            Bitmap b = Render.Decode(d.outPNG());
            Assert.True(Render.Near(b, 10, 35, 0xffffff, 2) && Render.Near(b, 50, 35, 0xffffff, 2), "edge");
            Assert.True(Render.Near(b, 11, 35, Render.Rgb(b, 49, 35), 4), "left and right shading");
            Assert.True(((Render.Rgb(b, 11, 35) >> 8) & 0xff) < ((Render.Rgb(b, 30, 35) >> 8) & 0xff) - 40, "darkened");

            // A glass sphere symbol (its lighting is based on another dynamic colour of the symbol).
            XYChart c = new XYChart(100, 100, 0xffffff);
            c.setPlotArea(0, 0, 100, 100, 0xffffff, -1, Chart.Transparent, Chart.Transparent, Chart.Transparent);
            c.xAxis().setLinearScale(0, 2);
            c.yAxis().setLinearScale(0, 2);
            c.addScatterLayer(new double[] { 1 }, new double[] { 1 }, "", Chart.GlassSphere2Shape, 31, 0x00aa00);
            b = Render.Png(c);
            Assert.True(Render.Near(b, 50, 56, 0x00aa00, 40), Render.Rgb(b, 50, 56).ToString("x6"));
        }
    }
}
