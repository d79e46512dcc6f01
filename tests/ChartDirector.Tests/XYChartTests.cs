using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // XY charts: plot area (50, 30) 400 x 200, y scale 0..100, so value v is at y = 230 - 2v.
    public class XYChartTests
    {
        const int White = 0xffffff;

        static XYChart Make(string[] labels = null)
        {
            XYChart c = new XYChart(500, 300, 0xeeeeee);
            c.setPlotArea(50, 30, 400, 200, White, -1, Chart.Transparent, Chart.Transparent, Chart.Transparent);
            c.yAxis().setLinearScale(0, 100);
            if (labels != null)
                c.xAxis().setLabels(labels);
            return c;
        }

        static int Y(double v)
        {
            return (int) Math.Round(230 - 2 * v);
        }

        [Fact]
        public void ExampleBarAndLineChart()
        {
            // The chart of example/Program.cs: bars and a line over 6 months, plot area (60, 50) 500 x 260.
            XYChart c = new XYChart(600, 360);
            c.addTitle("Revenue by month", "Arial Bold", 14);
            c.setPlotArea(60, 50, 500, 260, 0xffffff, -1, 0xcccccc, 0xcccccc, 0xcccccc);
            c.addLegend(60, 28, false, "Arial", 9).setBackground(Chart.Transparent);
            c.addBarLayer(new double[] { 42, 55, 38, 71, 64, 80 }, 0x3366cc, "Revenue");
            c.addLineLayer(new double[] { 45, 50, 55, 60, 65, 70 }, 0xdd4444, "Target").setLineWidth(2);
            c.xAxis().setLabels(new[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun" });
            c.yAxis().setTitle("USD (thousands)");
            c.layoutAxes();
            Bitmap b = Render.Png(c);
            // The June bar (80) is centred on its slot, ends at its value and leaves a gap to the May bar; the
            // line passes through the Jan/Feb midpoint at 47.5 and runs behind the April bar (71 > 60): the
            // layer added first is drawn on top.
            int x5 = c.getXCoor(5);
            Assert.InRange(x5, 60 + 500 * 11 / 12 - 1, 60 + 500 * 11 / 12 + 1);
            Assert.True(Render.Near(b, x5 + 10, c.getYCoor(78), 0x3366cc));
            Assert.True(Render.Near(b, x5 + 10, c.getYCoor(82), White));   // off the grid line at x5
            Assert.True(Render.Near(b, x5 - 37, c.getYCoor(45), White));
            Assert.True(Render.Near(b, (c.getXCoor(0) + c.getXCoor(1)) / 2, c.getYCoor(47.5), 0xdd4444, 60));
            Assert.True(Render.Near(b, c.getXCoor(3), c.getYCoor(60), 0x3366cc));
        }

        [Fact]
        public void BarLayer_StackSideAndPercentage()
        {
            // Scale -50..50: value v at y = Y(v + 50). Slots A, B centred at x = 150, 350.
            XYChart c = Make(new[] { "A", "B" });
            c.yAxis().setLinearScale(-50, 50);
            BarLayer stack = c.addBarLayer2(Chart.Stack);
            stack.addDataSet(new double[] { 20, -10 }, 0xcc0000, "r");
            stack.addDataSet(new double[] { 20, 40 }, 0x00aa00, "g");
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 150, Y(60), 0xcc0000));
            Assert.True(Render.Near(b, 150, Y(85), 0x00aa00));   // stacked on top: 20..40
            Assert.True(Render.Near(b, 150, Y(95), White));
            Assert.True(Render.Near(b, 350, Y(45), 0xcc0000));   // negative value stacks below zero
            Assert.True(Render.Near(b, 350, Y(70), 0x00aa00));   // the positive one starts at zero
            Assert.True(Render.Near(b, 350, Y(35), White));
            // image map area of the green bar at B: 150 px wide (bar gap 0.25) round x 350, y from zero (130) up to 40 (50)
            Assert.Contains("coords=\"275,50,424,130\"", c.getHTMLImageMap("u").Replace(" ", ""));

            c = Make(new[] { "A", "B" });
            BarLayer side = c.addBarLayer2(Chart.Side);
            side.addDataSet(new double[] { 60, 10 }, 0xcc0000);
            side.addDataSet(new double[] { 30, 40 }, 0x00aa00);
            b = Render.Png(c);
            // slot A (x 50..250): bars side by side, red left of centre, green right of it.
            Assert.True(Render.Near(b, 120, Y(50), 0xcc0000));
            Assert.True(Render.Near(b, 180, Y(20), 0x00aa00));
            Assert.True(Render.Near(b, 180, Y(50), White));

            c = Make(new[] { "A", "B" });
            BarLayer pct = c.addBarLayer2(Chart.Percentage);
            pct.addDataSet(new double[] { 1, 3 }, 0xcc0000);
            pct.addDataSet(new double[] { 3, 1 }, 0x00aa00);
            b = Render.Png(c);
            Assert.True(Render.Near(b, 150, Y(20), 0xcc0000));   // 25 %
            Assert.True(Render.Near(b, 150, Y(30), 0x00aa00));
            Assert.True(Render.Near(b, 350, Y(70), 0xcc0000));   // 75 %
            Assert.True(Render.Near(b, 350, Y(95), 0x00aa00));
        }

        [Fact]
        public void SwapXY_DrawsHorizontalBars()
        {
            // x-axis vertical (A at the bottom, slots 100 px high), y-axis 0..100 along x = 50 + 4v.
            XYChart c = Make(new[] { "A", "B" });
            c.swapXY();
            c.addBarLayer(new double[] { 25, 75 }, 0x3366cc);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 50 + 4 * 20, 180, 0x3366cc));
            Assert.True(Render.Near(b, 50 + 4 * 30, 180, White));
            Assert.True(Render.Near(b, 50 + 4 * 70, 80, 0x3366cc));
            Assert.True(Render.Near(b, 50 + 4 * 80, 80, White));
        }

        [Fact]
        public void AutoScale_ExtendsAndRoundsTheDataRange()
        {
            XYChart c = new XYChart(500, 300);
            c.setPlotArea(50, 30, 400, 200);
            c.addLineLayer(new double[] { 50, 80 });
            LineLayer l2 = c.addLineLayer(new double[] { 900, 1000 });
            l2.setUseYAxis2();
            c.layoutAxes();
            // 50..80: starts at zero (near enough), 10 % top headroom, rounded up to a tick.
            Assert.Equal(0, c.yAxis().getMinValue());
            Assert.Equal(90, c.yAxis().getMaxValue());
            // 900..1000 is far from zero: the axis does not start at zero.
            Assert.InRange(c.yAxis2().getMinValue(), 800, 900);
            Assert.InRange(c.yAxis2().getMaxValue(), 1000, 1100);
            Assert.Equal(230, c.getYCoor(0));
            Assert.Equal(50, c.getXCoor(0));
            Assert.Equal(450, c.getXCoor(1));
        }

        [Fact]
        public void SecondYAxis_ScalesItsOwnLayer()
        {
            XYChart c = Make(new[] { "A", "B", "C" });
            c.yAxis2().setLinearScale(0, 1000);
            c.addLineLayer(new double[] { 500, 500, 500 }, 0xcc0000).setLineWidth(3);
            c.getLayer(0).setUseYAxis2();
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 150, Y(50), 0xcc0000));
            Assert.True(Render.Dark(b, 455, 120, 490, 140));   // y2 label "500" right of the plot
        }

        [Fact]
        public void LineLayer_NoValueLeavesGap()
        {
            XYChart c = Make(new[] { "A", "B", "C", "D", "E" });
            c.addLineLayer(new double[] { 50, 50, Chart.NoValue, 50, 50 }, 0xcc0000).setLineWidth(3);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 100, Y(50), 0xcc0000));
            Assert.True(Render.Near(b, 200, Y(50), White));
            Assert.True(Render.Near(b, 400, Y(50), 0xcc0000));

            c = Make(new[] { "A", "B", "C", "D", "E" });
            LineLayer joined = c.addLineLayer(new double[] { 50, 50, Chart.NoValue, 50, 50 }, 0xcc0000);
            joined.setLineWidth(3);
            joined.setGapColor(Chart.SameAsMainColor);   // bridges the missing point
            Assert.True(Render.Near(Render.Png(c), 200, Y(50), 0xcc0000));
        }

        [Fact]
        public void SplineAndStepLineLayers()
        {
            XYChart c = Make(new[] { "A", "B", "C" });
            c.addSplineLayer(new double[] { 20, 80, 20 }, 0xcc0000).setLineWidth(3);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 250, Y(80), 0xcc0000)); // passes through the data point
            Assert.True(Render.Near(b, 250, Y(50), White));

            c = Make(new[] { "A", "B", "C" });
            c.addStepLineLayer(new double[] { 20, 80, 50 }, 0x0000cc).setLineWidth(3);
            b = Render.Png(c);
            Assert.True(Render.Near(b, 150, Y(20), 0x0000cc)); // flat at 20 from A to B
            Assert.True(Render.Near(b, 150, Y(50), White));
            Assert.True(Render.Near(b, 350, Y(80), 0x0000cc)); // flat at 80 from B to C
        }

        [Fact]
        public void AreaLayer_FillsBelowLine()
        {
            XYChart c = Make(new[] { "A", "B", "C" });
            c.addAreaLayer(new double[] { 40, 40, 60 }, 0x66aa66);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 150, Y(20), 0x66aa66));
            Assert.True(Render.Near(b, 150, Y(60), White));
            Assert.True(Render.Near(b, 400, Y(50), 0x66aa66));
            Assert.True(Render.Near(b, 400, Y(70), White));

            // stacked, with data labels, beside a data set that has no values
            c = Make(new[] { "A", "B", "C" });
            AreaLayer stacked = c.addAreaLayer2(Chart.Stack);
            stacked.addDataSet(new double[] { 40, 40, 60 }, 0x66aa66);
            stacked.addDataSet((double[])null, 0xaa6666);
            stacked.setDataLabelStyle();
            b = Render.Png(c);
            Assert.True(Render.Near(b, 150, Y(20), 0x66aa66));
            Assert.True(Render.Near(b, 150, Y(60), White));
        }

        [Fact]
        public void ScatterLayer_SymbolAtDataPosition()
        {
            XYChart c = Make();
            c.xAxis().setLinearScale(0, 100);
            ScatterLayer layer = c.addScatterLayer(new double[] { 20, 70 }, new double[] { 30, 60 }, "", Chart.SquareSymbol, 13, 0xcc0000);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 50 + 80, Y(30), 0xcc0000));
            Assert.True(Render.Near(b, 50 + 280, Y(60), 0xcc0000));
            Assert.True(Render.Near(b, 50 + 280, Y(30), White));
            Assert.Equal(70, layer.getNearestXValue(60));
        }

        [Fact]
        public void InterLineLayer_FillsBetweenLines()
        {
            XYChart c = Make(new[] { "A", "B", "C" });
            LineLayer l1 = c.addLineLayer(new double[] { 20, 20, 20 }, 0x000000);
            LineLayer l2 = c.addLineLayer(new double[] { 60, 60, 60 }, 0x000000);
            c.addInterLineLayer(l1.getLine(), l2.getLine(), 0xffcc00);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 150, Y(40), 0xffcc00));
            Assert.True(Render.Near(b, 150, Y(10), White));
            Assert.True(Render.Near(b, 150, Y(80), White));
        }

        [Fact]
        public void MarksAndZones()
        {
            XYChart c = Make();
            c.xAxis().setLinearScale(0, 100);
            c.yAxis().addMark(50, 0xcc0000).setLineWidth(3);
            c.xAxis().addMark(25, 0x0000cc).setLineWidth(3);
            c.yAxis().addZone(70, 90, 0x99ff99);
            c.xAxis().addZone(60, 80, 0xffcccc);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 300, Y(50), 0xcc0000));   // horizontal mark at y 50
            Assert.True(Render.Near(b, 150, Y(20), 0x0000cc));   // vertical mark at x 25
            Assert.True(Render.Near(b, 130, Y(80), 0x99ff99));   // y zone band
            Assert.True(Render.Near(b, 330, Y(30), 0xffcccc));   // x zone band
            Assert.True(Render.Near(b, 130, Y(30), White));
        }

        [Fact]
        public void ZoneColor_SplitsTheFillAtTheThreshold()
        {
            // Below 50 on the y-axis blue, above it red; on the x-axis below 40 green, above it grey.
            XYChart c = Make(new[] { "A", "B", "C", "D" });
            c.addAreaLayer(new double[] { 90, 90, 90, 90 }, c.yZoneColor(50, 0x0000ff, 0xff0000));
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 250, Y(30), 0x0000ff));
            Assert.True(Render.Near(b, 250, Y(70), 0xff0000));

            c = Make();
            c.xAxis().setLinearScale(0, 100);
            c.addAreaLayer(new double[] { 90, 90 }, c.xZoneColor(40, 0x00cc00, 0x888888)).setXData(0, 100);
            b = Render.Png(c);
            Assert.True(Render.Near(b, 50 + 4 * 20, Y(50), 0x00cc00));
            Assert.True(Render.Near(b, 50 + 4 * 60, Y(50), 0x888888));
        }

        [Fact]
        public void LogScale_PlacesValuesByDecade()
        {
            // log 1..1000 over 200 px: each decade is 66.7 px.
            XYChart c = Make(new[] { "A", "B", "C" });
            c.yAxis().setLogScale(1, 1000);
            c.addLineLayer(new double[] { 10, 10, 100 }, 0xcc0000).setLineWidth(3);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 150, 163, 0xcc0000));
            Assert.True(Render.Near(b, 150, 130, White));
            Assert.True(Render.Near(b, 450 - 2, 97, 0xcc0000));

            // an axis scaled in step with an auto log scale gets decade ticks too
            c = new XYChart(500, 300);
            c.setPlotArea(50, 30, 400, 200);
            c.yAxis().setLogScale();
            c.addLineLayer(new double[] { 1, 10, 1000 }, 0xcc0000);
            c.yAxis2().syncScale(c.yAxis(), 2);
            c.layout();
            Assert.Equal(new double[] { 1, 10, 100, 1000, 10000 }, c.yAxis2().getTicks());
        }

        [Fact]
        public void DateScale_PlacesDatesByTime()
        {
            XYChart c = Make();
            DateTime t0 = new DateTime(2020, 1, 1);
            c.xAxis().setDateScale(t0, t0.AddDays(10));
            LineLayer layer = c.addScatterLayer(null, new double[] { 50, 20 }, "", Chart.SquareSymbol, 13, 0x0000cc);
            layer.setXData(new[] { t0.AddDays(5), t0.AddDays(1) });
            Bitmap b = Render.Png(c);
            Assert.True(Render.Near(b, 250, Y(50), 0x0000cc));
            Assert.True(Render.Near(b, 90, Y(20), 0x0000cc));
            Assert.True(Render.Near(b, 90, Y(50), White));
        }

        [Fact]
        public void DateLabels_TakeTheAxisLabelFormat()
        {
            XYChart c = Make();
            DateTime t0 = new DateTime(2020, 1, 1);
            c.xAxis().setLabels(new[] { t0, t0.AddMonths(1), t0.AddMonths(2) });
            c.xAxis().setLabelFormat("{value|mmm}");
            c.addBarLayer(new double[] { 10, 20, 30 }, 0x3366cc);
            c.makeChart(Chart.PNG);
            string map = c.xAxis().getHTMLImageMap("x");
            Assert.Contains("label=Jan\"", map);
            Assert.Contains("label=Mar\"", map);
        }

        [Fact]
        public void AxisLabelsTitlesAndLegend()
        {
            XYChart c = Make(new[] { "A", "B", "C" });
            c.addTitle("Title");
            c.yAxis().setTitle("Value");
            c.xAxis().setTitle("Month");
            c.addLegend(300, 240, false).setBackground(Chart.Transparent);
            c.addLineLayer(new double[] { 20, 40, 30 }, 0xcc0000, "Sales").setLineWidth(3);
            Bitmap b = Render.Png(c);
            Assert.True(Render.Dark(b, 30, 220, 48, 240));      // y label "0" left of plot bottom
            Assert.True(Render.Dark(b, 30, 20, 48, 40));        // y label "100" left of plot top
            Assert.False(Render.Dark(b, 30, 117, 48, 123));     // no label between ticks at 50 and 60
            Assert.True(Render.Dark(b, 240, 233, 260, 250));    // x label "B"
            Assert.True(Render.Dark(b, 0, 80, 25, 180));        // y-axis title
            Assert.True(Render.Dark(b, 200, 250, 300, 290));    // x-axis title
            Assert.True(Render.Dark(b, 200, 0, 300, 28));       // chart title
            Assert.True(Render.Any(b, 300, 240, 400, 290, 0xcc0000));
        }

        [Fact]
        public void MoveGridBefore_DrawsTheGridInFrontOfTheLayers()
        {
            // A bar up to 80 hides the grid line at 50 unless the grid is moved in front of all layers.
            foreach (bool front in new[] { false, true })
            {
                XYChart c = Make(new[] { "A" });
                c.getPlotArea().setGridColor(0x000000);
                c.addBarLayer(new double[] { 80 }, 0x3366cc);
                if (front)
                    c.getPlotArea().moveGridBefore();
                Assert.True(Render.Near(Render.Png(c), 250, Y(50), front ? 0x000000 : 0x3366cc));
            }
        }
    }
}
