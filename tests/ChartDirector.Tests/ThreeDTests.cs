using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // Surface and 3D scatter charts; pixel positions come from the chart's own projection (getXCoor/getYCoor).
    public class ThreeDTests
    {
        const int White = 0xffffff;

        static int R(int rgb) { return (rgb >> 16) & 0xff; }
        static int B(int rgb) { return rgb & 0xff; }

        static int Pixel(Bitmap b, ThreeDChart c, double x, double y, double z)
        {
            return Render.Rgb(b, c.getXCoor(x, y, z), c.getYCoor(x, y, z));
        }

        [Fact]
        public void SurfaceChart_ColoursFollowTheHeight()
        {
            SurfaceChart c = new SurfaceChart(400, 400, White);
            c.setPlotRegion(200, 190, 240, 240, 120);
            c.setViewAngle(60, 30);
            c.setLighting(1, 0, 0, 8);      // ambient light only: the surface shows the colour axis colours
            double[] x = { 0, 10, 20, 30, 40 };
            double[] y = { 0, 10, 20, 30, 40 };
            double[] z = new double[25];
            for (int i = 0; i < 5; ++i)
                for (int j = 0; j < 5; ++j)
                    z[i * 5 + j] = x[j];        // z[yIndex * xCount + xIndex]: the surface rises along x only
            c.setData(x, y, z);
            Bitmap b = Render.Png(c);

            int low = Pixel(b, c, 4, 20, 4), high = Pixel(b, c, 36, 4, 36);
            Assert.True(B(low) > 150 && R(low) < 80, low.ToString("x6"));
            Assert.True(R(high) > 150 && B(high) < 80, high.ToString("x6"));
            foreach (double v in new double[] { 5, 15, 25, 35 })   // inside the colour bands
                Assert.True(Render.Near(b, c.getXCoor(v, 20, v), c.getYCoor(v, 20, v), c.colorAxis().getColor(v), 40));

            // the pixel maps back to the surface point
            double[] p = c.getValuesAtPixel(c.getXCoor(15, 25, 15), c.getYCoor(15, 25, 15));
            Assert.InRange(p[0], 14, 16);
            Assert.InRange(p[1], 24, 26);
            Assert.InRange(p[2], 14, 16);
            Assert.Null(c.getValuesAtPixel(5, 5));
        }

        [Fact]
        public void ThreeDChart_WallsTakeTheirColoursAndCanBeHidden()
        {
            // Default view: the floor (xy wall) is at z = 0, the yz wall at x = 0, the zx wall at y = 10.
            foreach (bool visible in new[] { true, false })
            {
                ThreeDScatterChart c = new ThreeDScatterChart(400, 400, White);
                c.setPlotRegion(200, 200, 200, 200, 200);
                c.addScatterGroup(new double[] { 5 }, new double[] { 5 }, new double[] { 5 }, "", Chart.CircleSymbol, 9, 0xff0000);
                c.xAxis().setLinearScale(0, 10);
                c.yAxis().setLinearScale(0, 10);
                c.zAxis().setLinearScale(0, 10);
                c.setWallGrid(Chart.Transparent);
                c.setWallColor(0xffcc99, 0x99ff99, 0x9999ff);
                c.setWallVisibility(visible, visible, visible);
                Bitmap b = Render.Png(c);
                Assert.True(Render.Near(b, c.getXCoor(3, 3, 0), c.getYCoor(3, 3, 0), visible ? 0xffcc99 : White));
                Assert.True(Render.Near(b, c.getXCoor(0, 3, 3), c.getYCoor(0, 3, 3), visible ? 0x99ff99 : White));
                Assert.True(Render.Near(b, c.getXCoor(3, 10, 3), c.getYCoor(3, 10, 3), visible ? 0x9999ff : White));
            }
        }

        [Fact]
        public void ThreeDScatterChart_SymbolsAtTheirPoints()
        {
            ThreeDScatterChart c = new ThreeDScatterChart(400, 400, White);
            c.setPlotRegion(200, 200, 200, 200, 200);
            c.addScatterGroup(new double[] { 1, 9 }, new double[] { 1, 9 }, new double[] { 1, 9 }, "", Chart.CircleSymbol, 15, 0xff0000);
            c.addScatterGroup(new double[] { 9 }, new double[] { 1 }, new double[] { 5 }, "", Chart.SquareSymbol, 15, 0x0000ff);
            // colour taken from the colour axis for each point's z
            c.addScatterGroup(new double[] { 1, 9 }, new double[] { 9, 9 }, new double[] { 0, 10 }, "", Chart.CircleSymbol, 15, Chart.SameAsMainColor);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, c.getXCoor(1, 1, 1), c.getYCoor(1, 1, 1), 0xff0000));
            Assert.True(Render.Near(b, c.getXCoor(9, 9, 9), c.getYCoor(9, 9, 9), 0xff0000));
            Assert.True(Render.Near(b, c.getXCoor(9, 1, 5), c.getYCoor(9, 1, 5), 0x0000ff));
            Assert.False(Render.Near(b, c.getXCoor(9, 1, 5) + 15, c.getYCoor(9, 1, 5), 0x0000ff));
            int low = Pixel(b, c, 1, 9, 0), high = Pixel(b, c, 9, 9, 10);
            Assert.True(B(low) > 150 && R(low) < 80, low.ToString("x6"));
            Assert.True(R(high) > 150 && B(high) < 80, high.ToString("x6"));
        }
    }
}
