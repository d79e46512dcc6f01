using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // XY layers: plot area (50, 20) 300 x 240, x scale 0..4, y scale 0..100 (y = 260 - 2.4 v). Without
    // indentation x = 50 + 75 v; box layers (HLOC, candlestick, box-whisker) indent the x axis by half a
    // unit at each end, so there x = 80 + 60 v.
    public class XYLayerTests
    {
        const int White = 0xffffff;

        static XYChart Make()
        {
            XYChart c = new XYChart(400, 300, 0xeeeeee);
            c.setPlotArea(50, 20, 300, 240, White, -1, Chart.Transparent, Chart.Transparent, Chart.Transparent);
            c.xAxis().setLinearScale(0, 4, 1);
            c.yAxis().setLinearScale(0, 100, 10);
            return c;
        }

        static int X(double v) { return (int) Math.Round(50 + 75 * v); }
        static int XI(double v) { return (int) Math.Round(80 + 60 * v); }
        static int Y(double v) { return (int) Math.Round(260 - 2.4 * v); }

        static readonly double[] High = { 80, 70, 90 }, Low = { 20, 30, 10 }, Open = { 40, 60, 30 }, Close = { 60, 40, 70 };
        static readonly double[] Items = { 1, 2, 3 };

        [Fact]
        public void HLOCLayer_DrawsHighLowBarWithOpenTickLeftAndCloseTickRight()
        {
            XYChart c = Make();
            HLOCLayer l = c.addHLOCLayer(High, Low, Open, Close, 0x008000);
            l.setXData(Items);
            l.setLineWidth(3);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, XI(1), Y(25), 0x008000));       // high-low bar 20..80
            Assert.True(Render.Near(b, XI(1), Y(75), 0x008000));
            Assert.True(Render.Near(b, XI(1), Y(85), White));
            Assert.True(Render.Near(b, XI(1) - 15, Y(40), 0x008000));  // open tick on the left
            Assert.True(Render.Near(b, XI(1) + 15, Y(40), White));
            Assert.True(Render.Near(b, XI(1) + 15, Y(60), 0x008000));  // close tick on the right
            Assert.True(Render.Near(b, XI(1) - 15, Y(60), White));
        }

        [Fact]
        public void CandleStickLayer_FillsBodyBetweenOpenAndClose()
        {
            XYChart c = Make();
            c.addCandleStickLayer(High, Low, Open, Close, 0x00ff00, 0xff0000).setXData(Items);
            Bitmap b = Render.Png(c);
            int x = XI(1) + 10;                                        // off the wick
            Assert.True(Render.Near(b, x, Y(42), 0x00ff00));           // up day: body 40..60 in rise colour
            Assert.True(Render.Near(b, x, Y(58), 0x00ff00));
            Assert.True(Render.Near(b, x, Y(37), White));
            Assert.True(Render.Near(b, x, Y(63), White));
            Assert.True(Render.Near(b, XI(1), Y(75), 0x000000));       // wick up to the high
            Assert.True(Render.Near(b, XI(1), Y(85), White));
            Assert.True(Render.Near(b, XI(2) + 10, Y(50), 0xff0000));  // down day: fall colour
            Assert.True(Render.Near(b, XI(3) + 10, Y(35), 0x00ff00));
        }

        [Fact]
        public void BoxWhiskerLayer_DrawsBoxMedianAndWhiskers()
        {
            XYChart c = Make();
            c.addBoxWhiskerLayer(new double[] { 60, 70, 50 }, new double[] { 30, 40, 20 }, new double[] { 80, 90, 70 },
                new double[] { 10, 20, 5 }, new double[] { 45, 50, 35 }, 0x9999ff, 0x0000cc, 0x000000).setXData(Items);
            Bitmap b = Render.Png(c);
            int x = XI(1) + 10;
            Assert.True(Render.Near(b, x, Y(35), 0x9999ff));           // box 30..60
            Assert.True(Render.Near(b, x, Y(55), 0x9999ff));
            Assert.True(Render.Near(b, x, Y(45), 0x0000cc));           // median line
            Assert.True(Render.Near(b, x, Y(25), White));
            Assert.True(Render.Near(b, x, Y(65), White));
            Assert.True(Render.Near(b, XI(1), Y(20), 0x0000cc));       // whiskers to 10 and 80
            Assert.True(Render.Near(b, XI(1), Y(75), 0x0000cc));
            Assert.True(Render.Near(b, XI(1), Y(5), White));
            Assert.True(Render.Near(b, x, Y(80), 0x0000cc));           // max and min marks
            Assert.True(Render.Near(b, x, Y(10), 0x0000cc));

            // addBoxLayer: boxes only
            c = Make();
            c.addBoxLayer(new double[] { 60 }, new double[] { 30 }, 0xff8800).setXData(new double[] { 2 });
            b = Render.Png(c);
            Assert.True(Render.Near(b, XI(2), Y(45), 0xff8800));
            Assert.True(Render.Near(b, XI(2), Y(25), White));
        }

        static readonly double[] TX = { 0.5, 1, 1.5, 2, 2.5, 3, 3.5 }, TY = { 22, 28, 41, 47, 58, 61, 75 };

        [Fact]
        public void TrendLayer_DrawsLeastSquaresLine()
        {
            // least squares of (TX, TY): y = 12.857 + 17.286 x
            XYChart c = Make();
            TrendLayer t = c.addTrendLayer(TX, TY, 0xcc0000);
            t.setLineWidth(3);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, X(1), Y(12.857 + 17.286), 0xcc0000));
            Assert.True(Render.Near(b, X(3), Y(12.857 + 17.286 * 3), 0xcc0000));
            Assert.True(Render.Near(b, X(1), Y(12.857 + 17.286) - 8, White));
            Assert.True(Render.Near(b, X(3), Y(12.857 + 17.286 * 3) + 8, White));
        }

        [Fact]
        public void VectorLayer_DrawsArrowAlongItsDirection()
        {
            // (1, 30) pointing east, 60 pixels long; (3, 70) pointing north, 40 pixels long. Arrow head 16 pixels:
            // it spans the last 16 pixels, 16 pixels wide at its back.
            XYChart c = Make();
            VectorLayer v = c.addVectorLayer(new double[] { 1, 3 }, new double[] { 30, 70 }, new double[] { 60, 40 },
                new double[] { 90, 0 }, Chart.PixelScale, 0x0000cc);
            v.setLineWidth(3);
            v.setArrowHead(16);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, X(1) + 20, Y(30), 0x0000cc));
            Assert.True(Render.Near(b, X(1) + 50, Y(30) - 4, 0x0000cc));   // arrow head at the end
            Assert.True(Render.Near(b, X(1) + 50, Y(30) + 4, 0x0000cc));
            Assert.True(Render.Near(b, X(1) + 66, Y(30), White));
            Assert.True(Render.Near(b, X(1) + 20, Y(30) - 8, White));
            Assert.True(Render.Near(b, X(3), Y(70) - 20, 0x0000cc));
            Assert.True(Render.Near(b, X(3), Y(70) - 46, White));
        }

        [Fact]
        public void ContourLayer_ColoursMatchColorAxis()
        {
            // z = 10 x + y / 5 on a 5 x 5 grid; colour axis (0..60) at x 360, from y = 260 (0) up to 20 (60)
            XYChart c = Make();
            double[] z = new double[25];
            for (int j = 0; j < 5; ++j)
                for (int i = 0; i < 5; ++i)
                    z[j * 5 + i] = i * 10 + j * 5;
            ContourLayer l = c.addContourLayer(new double[] { 0, 1, 2, 3, 4 }, new double[] { 0, 25, 50, 75, 100 }, z);
            l.setColorAxis(360, 20, Chart.TopLeft, 240, Chart.Right);
            Bitmap b = Render.Png(c);
            foreach (double[] p in new[] { new double[] { 1, 12.5, 12.5 }, new[] { 2, 62.5, 32.5 } })   // x, y, z
            {
                int color = l.colorAxis().getColor(p[2]);
                Assert.True(Render.Near(b, X(p[0]), Y(p[1]), color, 8));
                Assert.True(Render.Near(b, 368, (int) Math.Round(260 - 4 * p[2]), color, 8));   // colour axis bar
            }
            Assert.NotEqual(l.colorAxis().getColor(12.5), l.colorAxis().getColor(32.5));

            // z at chart pixels, also with swapped axes (x value v at y = 260 - 60 v, y value w at x = 50 + 3 w)
            Assert.Equal(12, l.getZAtPixel(X(1), Y(10)), 1);
            c = Make();
            c.swapXY();
            l = c.addContourLayer(new double[] { 0, 1, 2, 3, 4 }, new double[] { 0, 25, 50, 75, 100 }, z);
            Render.Png(c);
            Assert.Equal(12, l.getZAtPixel(80, 200), 1);
            double[] section = l.getCrossSection(80, 200, 110, 200);   // along y from 10 to 20 at x 1
            Assert.Equal(12, section[0], 1);
            Assert.Equal(14, section[section.Length - 1], 1);
        }

        [Fact]
        public void DiscreteHeatMapLayer_ColoursCellsByColorAxis()
        {
            // cells 2 x 2: x 0..2..4, y 0..50..100, z = 1, 2 (bottom row), 3, 4 (top row)
            XYChart c = Make();
            DiscreteHeatMapLayer l = c.addDiscreteHeatMap(new double[] { 0, 2, 4 }, new double[] { 0, 50, 100 },
                new double[] { 1, 2, 3, 4 });
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, X(1), Y(25), l.colorAxis().getColor(1), 8));
            Assert.True(Render.Near(b, X(3), Y(25), l.colorAxis().getColor(2), 8));
            Assert.True(Render.Near(b, X(1), Y(75), l.colorAxis().getColor(3), 8));
            Assert.True(Render.Near(b, X(3), Y(75), l.colorAxis().getColor(4), 8));
            Assert.NotEqual(l.colorAxis().getColor(1), l.colorAxis().getColor(4));
        }

        [Fact]
        public void TrendLayer_RegressionTypesFitTheirCurves()
        {
            double[] x = { 0.5, 1, 1.5, 2, 2.5, 3, 3.5 };
            Func<double, double>[] curves = {
                v => 10 + 5 * v + 3 * v * v, v => 10 * Math.Exp(0.5 * v), v => 20 + 30 * Math.Log(v), v => 10 + 15 * v };
            int[] types = { 2, Chart.ExponentialRegression, Chart.LogarithmicRegression, Chart.ConstrainedLinearRegression };
            // the constrained line passes through the origin: y = bx with b = sum(xy) / sum(xx) = 665 / 35
            Func<double, double>[] fits = { curves[0], curves[1], curves[2], v => 19 * v };
            for (int k = 0; k < types.Length; ++k)
            {
                XYChart c = Make();
                TrendLayer t = c.addTrendLayer(x, Array.ConvertAll(x, v => curves[k](v)), 0xcc0000);
                t.setRegressionType(types[k]);
                t.setLineWidth(3);
                Bitmap b = Render.Png(c);
                foreach (double v in new[] { 1.0, 3.0 })
                {
                    Assert.True(Render.Near(b, X(v), Y(fits[k](v)), 0xcc0000), "type " + types[k] + " at " + v);
                    Assert.True(Render.Near(b, X(v), Y(fits[k](v)) - 8, White), "type " + types[k] + " at " + v);
                }
                if (k == 0)
                    Assert.Equal(3, t.getCoefficient(2), 6);
            }
        }

        [Fact]
        public void TrendLayer_BandsWidenAwayFromTheMean()
        {
            // y = 12.857 + 17.286 x, standard error s = 2.4553, t(0.975, 5 df) = 2.5706, n = 7, sum((x - 2)^2) = 7.
            // half widths: confidence t s sqrt(1/n + (x-2)^2/7), prediction t s sqrt(1 + 1/n + (x-2)^2/7):
            // at x = 2: 2.39 and 6.75 (5.7 and 16.2 pixels); at x = 0.5: 4.30 and 7.64 (10.3 and 18.3 pixels)
            XYChart c = Make();
            TrendLayer t = c.addTrendLayer(TX, TY, 0xcc0000);
            t.addConfidenceBand(0.95, 0x6666ff);
            t.addPredictionBand(0.95, 0x66ff66);
            Bitmap b = Render.Png(c);
            int y = Y(12.857 + 17.286 * 2);
            foreach (int d in new[] { -1, 1 })
            {
                Assert.True(Render.Near(b, X(2), y + 3 * d, 0x6666ff));
                Assert.True(Render.Near(b, X(2), y + 9 * d, 0x66ff66));
                Assert.True(Render.Near(b, X(2), y + 20 * d, White));
                Assert.True(Render.Near(b, X(0.5), Y(12.857 + 17.286 * 0.5) + 8 * d, 0x6666ff));
            }
        }

        [Fact]
        public void BoxLayers_ColourByRiseAndFall()
        {
            // HLOC: colour mode 1 compares close with open, mode 2 with the previous close (or the lead value).
            // Item 2 rises from its open (30 -> 50) but closes below item 1 (60); item 1 closes below the lead 70.
            double[] high = { 80, 80 }, low = { 20, 20 }, open = { 40, 30 }, close = { 60, 50 };
            foreach (int mode in new[] { 1, 2 })
            {
                XYChart c = Make();
                c.addHLOCLayer(high, low, open, close, 0x008000, 0xcc0000, mode, 70).setXData(Items);
                Bitmap b = Render.Png(c);
                Assert.True(Render.Near(b, XI(1), Y(30), mode == 1 ? 0x008000 : 0xcc0000));
                Assert.True(Render.Near(b, XI(2), Y(30), mode == 1 ? 0x008000 : 0xcc0000));
            }

            // Candlestick extra colours: rising below the previous close (item 2), falling below it (item 4)
            XYChart c2 = Make();
            c2.addCandleStickLayer(new double[] { 90, 90, 90, 90 }, new double[] { 10, 10, 10, 10 },
                new double[] { 40, 30, 70, 60 }, new double[] { 60, 50, 55, 45 }, 0x00ff00, 0xff0000)
                .setExtraColors(0x0000ff, -1, 0xff00ff, -1);
            Bitmap b2 = Render.Png(c2);   // items 0..3, x scale 0..4 indented: x = 80 + 60 v
            Assert.True(Render.Near(b2, XI(0) + 10, Y(50), 0x00ff00));
            Assert.True(Render.Near(b2, XI(1) + 10, Y(40), 0x0000ff));
            Assert.True(Render.Near(b2, XI(2) + 10, Y(62), 0xff0000));
            Assert.True(Render.Near(b2, XI(3) + 10, Y(52), 0xff00ff));
        }

        [Fact]
        public void SwapXY_BoxWhiskerWithBoxColoursAndHeatMap()
        {
            // swapped: x axis vertical, 0..4 indented from y = 236 up (y = 236 - 48 v); values horizontal x = 50 + 3 v
            XYChart c = Make();
            c.swapXY();
            c.addBoxWhiskerLayer2(new double[] { 60, 70 }, new double[] { 30, 40 }, new double[] { 80, 90 },
                new double[] { 10, 20 }, new double[] { 45, 50 }, new int[] { 0xff0000, 0x00ff00 }).setXData(new double[] { 1, 2 });
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 50 + 3 * 35, 188 + 8, 0xff0000));   // box 30..60 of item 1
            Assert.True(Render.Near(b, 50 + 3 * 55, 188 - 8, 0xff0000));
            Assert.True(Render.Near(b, 50 + 3 * 25, 188 + 8, White));
            Assert.True(Render.Near(b, 50 + 3 * 20, 188, 0x800000, 40));    // whisker: box colour at brightness 0.5
            Assert.True(Render.Near(b, 50 + 3 * 65, 140 + 8, 0x00ff00));   // box 40..70 of item 2
            Assert.True(Render.Near(b, 50 + 3 * 35, 140 + 8, White));

            // heat map (no indent: x value v at y = 260 - 60 v): z 2 is the cell x 2..4, y 0..50; z 3 is x 0..2, y 50..100
            c = Make();
            c.swapXY();
            DiscreteHeatMapLayer h = c.addDiscreteHeatMap(new double[] { 0, 2, 4 }, new double[] { 0, 50, 100 },
                new double[] { 1, 2, 3, 4 });
            b = Render.Png(c);
            Assert.True(Render.Near(b, 50 + 3 * 25, 260 - 60 * 3, h.colorAxis().getColor(2), 8));
            Assert.True(Render.Near(b, 50 + 3 * 75, 260 - 60 * 1, h.colorAxis().getColor(3), 8));
        }

        [Fact]
        public void VectorLayer_LengthScales()
        {
            XYChart c = Make();
            c.addVectorLayer(new double[] { 1 }, new double[] { 20 }, new double[] { 1 }, new double[] { 90 },
                Chart.XAxisScale, 0x0000cc).setLineWidth(3);                    // (1, 20) -> (2, 20)
            c.addVectorLayer(new double[] { 1 }, new double[] { 50 }, new double[] { 3 }, new double[] { 50 },
                Chart.EndPoints, 0x00aa00).setLineWidth(3);                     // (1, 50) -> (3, 50)
            c.addVectorLayer(new double[] { 3 }, new double[] { 80 }, new double[] { -40 }, new double[] { 90 },
                Chart.PixelScale, 0xcc0000).setLineWidth(3);                    // negative length points west
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, X(1.9), Y(20), 0x0000cc));
            Assert.True(Render.Near(b, X(2.2), Y(20), White));
            Assert.True(Render.Near(b, X(2.9), Y(50), 0x00aa00));
            Assert.True(Render.Near(b, X(3.2), Y(50), White));
            Assert.True(Render.Near(b, X(3) - 30, Y(80), 0xcc0000));
            Assert.True(Render.Near(b, X(3) + 10, Y(80), White));
        }

        [Fact]
        public void ContourAndHeatMap_ScatteredPointsAndDirectColours()
        {
            // scattered points: the colour near each point is the colour of its z; outside their hull nothing is drawn
            XYChart c = Make();
            double[] x = { 0.5, 3.5, 2, 1, 3 }, y = { 10, 20, 90, 50, 60 }, z = { 2.5, 12.5, 22.5, 32.5, 42.5 };
            ContourLayer l = c.addContourLayer(x, y, z);
            Bitmap b = Render.Png(c);
            for (int i = 0; i < x.Length; ++i)   // 3 pixels inwards, towards (2, 50)
                Assert.True(Render.Near(b, X(x[i]) + 3 * Math.Sign(2 - x[i]), Y(y[i]) + 3 * Math.Sign(y[i] - 50),
                    l.colorAxis().getColor(z[i]), 8), "point " + i);
            Assert.True(Render.Near(b, X(3.5), Y(90), White));

            // direct colours, a missing cell and a cell gap of 4 pixels
            c = Make();
            DiscreteHeatMapLayer h = c.addDiscreteHeatMap(new double[] { 0, 2, 4 }, new double[] { 0, 50, 100 },
                new double[] { 0xff0000, 0x00ff00, 0x0000ff, Chart.NoValue });
            h.setDirectColoring(true);
            h.setCellGap(4);
            b = Render.Png(c);
            Assert.True(Render.Near(b, X(1), Y(25), 0xff0000));
            Assert.True(Render.Near(b, X(3), Y(25), 0x00ff00));
            Assert.True(Render.Near(b, X(1), Y(75), 0x0000ff));
            Assert.True(Render.Near(b, X(3), Y(75), White));
            Assert.True(Render.Near(b, X(2), Y(25), White));   // gap between cells
        }
    }
}
