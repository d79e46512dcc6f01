using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    public class TextTests
    {
        // Red and blue pixels in the rectangle: the range of x of each (min, max), or null if none.
        private static int[] Find(Bitmap b, int x0, int y0, int x1, int y1, int rgb)
        {
            int[] r = null;
            for (int y = y0; y < y1; ++y)
                for (int x = x0; x < x1; ++x)
                    if (Render.Near(b, x, y, rgb, 60))
                        r = (r == null) ? new[] { x, x } : new[] { Math.Min(r[0], x), Math.Max(r[1], x) };
            return r;
        }

        [Fact]
        public void CdmlTitleRendersBothColoursAndLineBreak()
        {
            XYChart c = new XYChart(300, 120);
            TextBox t = c.addTitle("<*font=Arial Bold,size=20,color=FF0000*>Red <*color=0000FF*>Blue");
            TextBox one = c.addText(20, 60, "<*size=12*>Hello");
            TextBox two = c.addText(150, 60, "<*font=Arial Bold,size=12,color=FF0000*>Hello<*br*>World");
            Bitmap b = Render.Png(c);
            int[] red = Find(b, 0, 0, 300, 50, 0xff0000);
            int[] blue = Find(b, 0, 0, 300, 50, 0x0000ff);
            Assert.NotNull(red);
            Assert.NotNull(blue);
            Assert.True(red[1] < blue[0], "red text before blue text");
            Assert.True(blue[1] - red[0] > 60);
            // The line break makes the second box two lines high, and its text is red.
            Assert.InRange(two.getHeight(), one.getHeight() * 17 / 10, one.getHeight() * 25 / 10);
            Assert.NotNull(Find(b, 150, 60, 299, 60 + two.getHeight(), 0xff0000));
        }

        [Fact]
        public void CdmlTableDrawsTextInItsCells()
        {
            XYChart c = new XYChart(300, 150);
            CDMLTable table = c.addTable(20, 20, Chart.TopLeft, 3, 2);
            table.setText(0, 0, "<*size=14*>AAA");
            table.setText(1, 1, "<*size=14*>BBB");
            table.setText(2, 0, "<*size=14*>CCC");
            Bitmap b = Render.Png(c);
            int[] xs = new int[4], ys = new int[3];
            xs[0] = 20;
            ys[0] = 20;
            for (int i = 0; i < 3; ++i)
            {
                Assert.True(table.getColWidth(i) > 20);
                xs[i + 1] = xs[i] + table.getColWidth(i);
            }
            for (int j = 0; j < 2; ++j)
                ys[j + 1] = ys[j] + table.getRowHeight(j);
            Assert.Equal(xs[3] - 20, table.getWidth());
            bool[,] text = { { true, false, true }, { false, true, false } };
            for (int j = 0; j < 2; ++j)
                for (int i = 0; i < 3; ++i)
                {
                    int dark = 0;
                    for (int y = ys[j] + 3; y < ys[j + 1] - 2; ++y)
                        for (int x = xs[i] + 3; x < xs[i + 1] - 2; ++x)
                            if (Render.Dark(Render.Rgb(b, x, y)))
                                ++dark;
                    Assert.True(text[j, i] ? dark > 10 : dark == 0, "cell " + i + "," + j + ": " + dark);
                }
            // The cell borders are drawn (left edge of the table, between the rows).
            Assert.True(Render.Dark(b, 20, (ys[0] + ys[1]) / 2, 21, (ys[0] + ys[1]) / 2));
        }

        [Fact]
        public void LabelTemplatesFormatNumbersDatesAndPercents()
        {
            XYChart c = new XYChart(400, 300);
            Assert.Equal("1234.57", c.formatValue(1234.567, "{value|2}"));
            Assert.Equal("1,234.6", c.formatValue(1234.567, "{value|1,.}"));
            Assert.Equal("x=-3", c.formatValue(-3, "x={value}"));
            double t = Chart.chartTime(2024, 3, 5, 14, 7, 9);
            Assert.Equal("2024-03-05", c.formatValue(t, "{value|yyyy-mm-dd}"));
            Assert.Equal("Mar 5, 2024 14:07:09", c.formatValue(t, "{value|mmm d, yyyy hh:nn:ss}"));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), Chart.NTime(t));
            Assert.Equal(t, Chart.CTime(new DateTime(2024, 3, 5, 14, 7, 9)));
            Assert.Equal(2, Chart.getChartWeekDay(t)); // a Tuesday
            Assert.Equal(86400, Chart.chartTime(2024, 3, 1) - Chart.chartTime(2024, 2, 29));

            // Axis labels with number and date templates, read back from the chart model.
            c.setPlotArea(50, 30, 300, 200);
            BarLayer layer = c.addBarLayer2(Chart.Stack);
            layer.addDataSet(new double[] { 10, 20 }, 0xff0000, "P");
            layer.addDataSet(new double[] { 30, 20 }, 0x00ff00, "Q");
            layer.setXData(Chart.chartTime(2024, 1, 2), Chart.chartTime(2024, 1, 4));
            c.xAxis().setDateScale(Chart.chartTime(2024, 1, 1), Chart.chartTime(2024, 1, 5), 86400);
            c.xAxis().setLabelFormat("{value|yyyy-mm-dd}");
            c.yAxis().setLinearScale(0, 40, 10);
            c.yAxis().setLabelFormat("{value|2}%");
            c.makeChart(Chart.PNG);
            string json = c.getJsChartModel();
            Assert.Contains("\"2024-01-03\"", json);
            Assert.Contains("\"20.00%\"", json);

            // {percent|1}: the share of the item in its stack.
            string map = c.getHTMLImageMap("u", "p={percent|1}&t={totalValue}&v={value|2}");
            Assert.Contains("u?p=25.0&t=40&v=10.00", map);
            Assert.Contains("u?p=75.0&t=40&v=30.00", map);

            // Default date labels of a span within the first hour of a day show the time of day.
            XYChart m = new XYChart(400, 200);
            m.setPlotArea(50, 20, 300, 150);
            m.addLineLayer(new double[] { 1, 2 }).setXData(Chart.chartTime(2024, 1, 1), Chart.chartTime(2024, 1, 1, 0, 10, 0));
            m.layoutAxes();
            Assert.Contains("00:00:00", m.xAxis().getLabel(Chart.chartTime(2024, 1, 1)));
        }
    }
}
