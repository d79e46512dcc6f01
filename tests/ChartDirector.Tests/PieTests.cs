using System;
using System.Drawing;
using System.Text.RegularExpressions;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // Pie charts: pie centred at (200, 150), radius 100; five values with shares 10, 20, 30, 25 and 15 %,
    // so from the 12 o'clock start the sectors end clockwise at 36, 108, 216, 306 and 360 degrees.
    public class PieTests
    {
        const int White = 0xffffff;
        static readonly double[] Data = { 20, 40, 60, 50, 30 };
        static readonly string[] Labels = { "Ant", "Bee", "Cat", "Dog", "Eel" };
        static readonly int[] Colors = { 0xcc0000, 0x00aa00, 0x0000cc, 0xddaa00, 0x00aaaa };
        static readonly double[] Edges = { 0, 36, 108, 216, 306, 360 };

        static PieChart Make()
        {
            PieChart c = new PieChart(400, 300, White);
            c.setPieSize(200, 150, 100);
            c.setData(Data, Labels);
            for (int i = 0; i < Data.Length; ++i)
                c.sector(i).setColor(Colors[i]);
            return c;
        }

        // Point at angle deg (clockwise from 12 o'clock) on the ellipse of radii rx, ry.
        static Point At(double cx, double cy, double rx, double ry, double deg)
        {
            double a = deg * Math.PI / 180;
            return new Point((int) Math.Round(cx + rx * Math.Sin(a)), (int) Math.Round(cy - ry * Math.Cos(a)));
        }

        // Along the ellipse, each sector's colour is found just after its start, at its middle and just
        // before its end; the sectors listed in skip are not checked.
        static void CheckSectors(Bitmap b, double cx, double cy, double rx, double ry, params int[] skip)
        {
            for (int i = 0; i < Data.Length; ++i)
            {
                if (Array.IndexOf(skip, i) >= 0)
                    continue;
                foreach (double deg in new[] { Edges[i] + 5, (Edges[i] + Edges[i + 1]) / 2, Edges[i + 1] - 5 })
                {
                    Point p = At(cx, cy, rx, ry, deg);
                    Assert.True(Render.Near(b, p, Colors[i]), "sector " + i + " at " + deg + " deg: " + Render.Rgb(b, p.X, p.Y).ToString("x6"));
                }
            }
        }

        [Fact]
        public void Pie_SectorAnglesFollowTheSharesAndLabelsShowPercentages()
        {
            PieChart c = Make();
            Bitmap b = Render.Png(c);
            CheckSectors(b, 200, 150, 70, 70);
            Assert.True(Render.Near(b, 200, 150 - 110, White));    // outside the pie

            // The label of "Ant" (centre angle 18 deg) sits beyond the rim, to the upper right.
            Assert.True(Render.Dark(b, 240, 22, 300, 38));
            Assert.False(Render.Dark(b, 320, 40, 390, 90));

            string map = c.getHTMLImageMap("p.aspx", "", "title='{label}: {percent}%'");
            Assert.Contains("href=\"p.aspx?sector=0&label=Ant&value=20&percent=10.00\"", map);
            Assert.Contains("title='Cat: 30.00%'", map);
            Assert.Contains("title='Dog: 25.00%'", map);
        }

        [Fact]
        public void Donut_LeavesTheHoleEmpty()
        {
            PieChart c = Make();
            c.setDonutSize(200, 150, 100, 50);
            Bitmap b = Render.Png(c);
            CheckSectors(b, 200, 150, 75, 75);
            Assert.True(Render.Near(b, 200, 150, White));
            Assert.True(Render.Near(b, 230, 150, White));
        }

        [Fact]
        public void Pie3D_ExplodedSectorMovesOutAlongItsCentreAngle()
        {
            // 45 degree view: the top is an ellipse of radii 100 x 70, 20 pixels deep.
            PieChart c = Make();
            c.set3D();
            c.sector(2).setExplode();
            Bitmap b = Render.Png(c);
            CheckSectors(b, 200, 150, 60, 42, 2);

            // Sector 2 (108..216, centre 162 deg) moves a quarter radius out: its centre is shifted by
            // (25 sin 162, -25 cos 162 * 0.7) = (8, 17).
            Point p = At(208, 167, 90, 63, 162);      // beyond the rim of the unexploded pie
            Assert.True(Render.Near(b, p, Colors[2]));
            p = At(208, 167, 50, 35, 130);
            Assert.True(Render.Near(b, p, Colors[2]));
            p = At(200, 150, 15, 10, 162);            // the gap it leaves at the centre
            Assert.False(Render.Near(b, p, Colors[2]));

            // Shadow mode: the depth goes to the lower right, so the inside wall of a donut shows at the
            // upper left, in the (darkened) colour of the sector there. Sector 0 (45..81 deg) starts just
            // where that wall ends and must not cover it.
            c = Make();
            c.setDonutSize(200, 150, 100, 40);
            c.set3D(20, 45, true);
            c.setStartAngle(45);
            b = Render.Png(c);
            p = At(200, 150, 35, 35, 315);      // sector 3 (261..351 deg)
            Assert.True(Render.Near(b, p, 0x6e5500), Render.Rgb(b, p.X, p.Y).ToString("x6"));
        }

        [Fact]
        public void Pie_StartAngleDirectionAndEmptySectors()
        {
            // Anticlockwise from 90 degrees: sector 0 spans 54..90 deg, sector 1 -18..54 deg.
            PieChart c = Make();
            c.setStartAngle(90, false);
            Bitmap b = Render.Png(c);
            Point p = At(200, 150, 70, 70, 72);
            Assert.True(Render.Near(b, p, Colors[0]));
            p = At(200, 150, 70, 70, 18);
            Assert.True(Render.Near(b, p, Colors[1]));

            // A zero value gets no sector: the others share the whole pie (sector 1 now 0..144 deg).
            c = Make();
            c.setData(new double[] { 0, 40, 60 }, Labels);
            b = Render.Png(c);
            p = At(200, 150, 70, 70, 10);
            Assert.True(Render.Near(b, p, Colors[1]));
            p = At(200, 150, 70, 70, 300);
            Assert.True(Render.Near(b, p, Colors[2]));
            Assert.DoesNotContain("sector=0", c.getHTMLImageMap("p.aspx"));
        }

        [Fact]
        public void Pie_SideLayoutLinesLabelsUpBesideThePie()
        {
            PieChart c = Make();
            for (int i = 0; i < Data.Length; ++i)
                c.sector(i).setLabelLayout(Chart.SideLayout);
            MatchCollection rects = Regex.Matches(c.getHTMLImageMap("p"), "shape=\"rect\" coords=\"(\\d+),(\\d+),(\\d+),(\\d+)\"");
            Assert.Equal(5, rects.Count);
            // sectors 0-2 (right half) start 20 pixels right of the pie, sectors 3-4 end 20 pixels left of it
            for (int i = 0; i < 3; ++i)
                Assert.Equal(320, int.Parse(rects[i].Groups[1].Value));
            for (int i = 3; i < 5; ++i)
                Assert.Equal(80, int.Parse(rects[i].Groups[3].Value));

            // Thin sectors just left of 12 o'clock keep their order up the column (sector 4 on top),
            // though the rounded positions of the labels of sectors 3 and 4 tie.
            c = Make();
            c.setData(new double[] { 100, 1, 1, 1, 1 }, Labels);
            for (int i = 0; i < Data.Length; ++i)
                c.sector(i).setLabelLayout(Chart.SideLayout);
            rects = Regex.Matches(c.getHTMLImageMap("p"), "shape=\"rect\" coords=\"(\\d+),(\\d+),(\\d+),(\\d+)\"");
            for (int i = 1; i < 4; ++i)
                Assert.True(int.Parse(rects[i].Groups[2].Value) > int.Parse(rects[i + 1].Groups[2].Value), "label " + i);
        }
    }
}
