using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // Polar charts: centre (200, 200), radius 150, radial scale 0..100 step 25 (1.5 pixels per unit,
    // grid rings every 37.5 pixels); five angular labels, so data point i is at 72 i degrees.
    public class PolarTests
    {
        const int White = 0xffffff;
        static readonly double[] Data = { 50, 80, 30, 60, 90 };

        static PolarChart Make()
        {
            PolarChart c = new PolarChart(400, 420, White);
            c.setPlotArea(200, 200, 150, White);
            c.radialAxis().setLinearScale(0, 100, 25);
            c.angularAxis().setLabels(new[] { "N", "B", "C", "D", "E" });
            return c;
        }

        // Pixel position of radius value v at angle deg.
        static Point P(double v, double deg)
        {
            double a = deg * Math.PI / 180;
            return new Point((int) Math.Round(200 + 1.5 * v * Math.Sin(a)), (int) Math.Round(200 - 1.5 * v * Math.Cos(a)));
        }

        [Fact]
        public void LineLayer_PointsAtTheirRadiusWithGridAndLabels()
        {
            PolarChart c = Make();
            c.setGridColor(0x888888, 1, 0x888888, 1);
            c.setGridStyle(true, false);                     // grid below the layer: spokes do not cross the points
            PolarLineLayer layer = c.addLineLayer(Data, 0xcc0000);
            layer.setLineWidth(3);
            layer.setDataSymbol(Chart.SquareSymbol, 9, 0x0000cc);
            Bitmap b = Render.Png(c);

            Assert.True(Render.Near(b, P(80, 72), 0x0000cc));        // value 80 at 0.8 of the radius
            Assert.True(Render.Near(b, P(30, 144), 0x0000cc));
            Assert.True(Render.Near(b, P(90, 288), 0x0000cc));
            Assert.True(Render.Near(b, P(65, 36), White));
            // the line from (50 at 0 deg) to (80 at 72 deg), at its middle
            Point p0 = P(50, 0), p1 = P(80, 72);
            Assert.True(Render.Near(b, (p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2, 0xcc0000));

            // polygon grid at the ticks: the ring of 50 crosses 36 deg at 75 cos 36 = 60.7 pixels
            int gx = (int) Math.Round(200 + 60.7 * Math.Sin(Math.PI / 5)), gy = (int) Math.Round(200 - 60.7 * Math.Cos(Math.PI / 5));
            Assert.True(Render.Any(b, gx - 1, gy - 1, gx + 1, gy + 1, 0x888888, 40));
            Assert.True(Render.Near(b, P(36, 36), White));

            // tick labels beside the radial axis and angular labels outside the plot area
            Assert.True(Render.Dark(b, 207, 82, 225, 96));     // "75" at 112.5 pixels up
            Assert.True(Render.Dark(b, 195, 30, 208, 42));     // "N" above the top
            Assert.False(Render.Dark(b, 207, 100, 225, 118));  // no label between the ticks
        }

        [Fact]
        public void AreaLayers_FillInsideThePolygon()
        {
            // the edge from (50 at 0 deg) to (80 at 72 deg) crosses 8 deg at the value 48.2
            PolarChart c = Make();
            c.addAreaLayer(Data, 0x00aa00);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, P(40, 8), 0x00aa00));
            Assert.True(Render.Near(b, P(58, 8), White));
            Assert.True(Render.Near(b, P(85, 286), 0x00aa00));
            Assert.True(Render.Near(b, P(95, 286), White));

            c = Make();
            c.addSplineAreaLayer(Data, 0x00aa00);
            b = Render.Png(c);
            Assert.True(Render.Near(b, P(40, 8), 0x00aa00));
            Assert.True(Render.Near(b, P(85, 286), 0x00aa00));
            Assert.True(Render.Near(b, P(95, 286), White));
        }

        [Fact]
        public void SplineLineLayer_PassesThroughThePoints()
        {
            PolarChart c = Make();
            c.setGridStyle(true, false);
            c.addSplineLineLayer(Data, 0xcc0000).setLineWidth(3);
            Bitmap b = Render.Png(c);
            for (int i = 1; i < Data.Length; ++i)
                Assert.True(Render.Near(b, P(Data[i], 72 * i), 0xcc0000), "point " + i);
            Assert.True(Render.Near(b, P(40, 8), White));
        }

        [Fact]
        public void VectorLayer_DrawsArrowFromThePoint()
        {
            // One vector at radius 50, angle 0 (the point (200, 125)), 60 pixels long pointing right.
            PolarChart c = Make();
            c.addVectorLayer(new double[] { 50 }, new double[] { 0 }, new double[] { 60 }, new double[] { 90 },
                Chart.PixelScale, 0xcc0000).setLineWidth(3);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 225, 125, 0xcc0000));
            Assert.True(Render.Near(b, 175, 125, White));
            Assert.True(Render.Near(b, 225, 140, White));
        }

        [Fact]
        public void RadialScaleVectorStaysInsideAndGapColorTakesTheLineWidth()
        {
            // At angle 90, radius 50, a vector 50 long pointing down (180) ends at radius 70.7: the
            // radial scale reaches it, so the whole arrow lies within the plot circle.
            PolarChart c = new PolarChart(400, 420, White);
            c.setPlotArea(200, 200, 150, White);
            c.angularAxis().setLinearScale(0, 360, 30);
            c.addVectorLayer(new double[] { 50 }, new double[] { 90 }, new double[] { 50 }, new double[] { 180 },
                Chart.RadialAxisScale, 0xcc0000);
            Bitmap b = Render.Png(c);
            double reach = 0;
            for (int x = 0; x < b.Width; ++x)
                for (int y = 0; y < b.Height; ++y)
                    if (Render.Near(b, x, y, 0xcc0000))
                        reach = Math.Max(reach, Math.Sqrt((x - 200) * (x - 200) + (y - 200) * (y - 200)));
            Assert.InRange(reach, 100, 151);

            // setGapColor(color) draws the gap (point 1 to point 3, 200 pixels apart) at the line's own width.
            foreach (bool spline in new[] { false, true })
            {
                c = Make();
                c.setGridStyle(true, false);
                double[] data = { 50, 80, Chart.NoValue, 60, 90 };
                PolarLineLayer layer = spline ? c.addSplineLineLayer(data, 0xcc0000) : c.addLineLayer(data, 0xcc0000);
                layer.setLineWidth(3);
                layer.setGapColor(0x0000ff);
                b = Render.Png(c);
                int blue = 0;
                for (int x = 0; x < b.Width; ++x)
                    for (int y = 0; y < b.Height; ++y)
                        blue += Render.Near(b, x, y, 0x0000ff) ? 1 : 0;
                Assert.True(blue > 400, "spline " + spline + ": " + blue);
            }
        }

        [Fact]
        public void StartAngleAnglesGapAndRingBackground()
        {
            // Anticlockwise from 3 o'clock over an angular scale 0..360: angle a is drawn at 90 - a degrees.
            PolarChart c = new PolarChart(400, 420, White);
            c.setPlotArea(200, 200, 150);
            c.setPlotAreaBg(0xffeeee, 0xeeffee);       // rings alternate between the radial ticks
            c.setGridStyle(false);
            c.radialAxis().setLinearScale(0, 100, 25);
            c.angularAxis().setLinearScale(0, 360, 45);
            c.setStartAngle(90, false);
            PolarLineLayer layer = c.addLineLayer(new double[] { 50, 80, Chart.NoValue, 60 }, 0xcc0000);
            layer.setAngles(new double[] { 0, 45, 90, 135 });
            layer.setLineWidth(3);
            Bitmap b = Render.Png(c);

            Point p0 = P(50, 90), p1 = P(80, 45), p3 = P(60, -45);
            Assert.True(Render.Near(b, (p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2, 0xcc0000));
            Assert.True(Render.Near(b, (3 * p1.X + p3.X) / 4, (3 * p1.Y + p3.Y) / 4, 0xffeeee));   // no line over the gap
            Assert.Contains("coords=\"270,195,280,205\"", c.getHTMLImageMap("p"));                // point 0 at (275, 200)

            Assert.True(Render.Near(b, P(12, 200), 0xffeeee));
            Assert.True(Render.Near(b, P(37, 200), 0xeeffee));
            Assert.True(Render.Near(b, P(62, 200), 0xffeeee));
            Assert.True(Render.Dark(b, 352, 207, 360, 216));     // the radial axis points right: "100" below it
            string axisMap = c.angularAxis().getAxisImageMap(4, 10, "a");   // quarters from 3 o'clock, anticlockwise
            Assert.Equal(new[] { "315", "225", "135", "45" },
                Regex.Matches(axisMap, "value=(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
        }
    }
}
