using System;
using System.Linq;
using System.Text.RegularExpressions;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    public class ImageMapTests
    {
        // 3 bars of 10, 20, 30 in a 300 x 200 plot area at (50, 30), y scale 0 - 40: bar i is centred at
        // x = 100 + 100 * i, its top at y = 230 - 5 * value, its bottom on the x axis at y = 230.
        private static XYChart BarChart(out BarLayer layer)
        {
            XYChart c = new XYChart(400, 300);
            c.setPlotArea(50, 30, 300, 200);
            layer = c.addBarLayer(new double[] { 10, 20, 30 }, 0xff0000, "Sales");
            c.xAxis().setLabels(new string[] { "A", "B", "C" });
            c.yAxis().setLinearScale(0, 40, 10);
            c.addLegend(50, 250, false);
            c.makeChart(Chart.PNG);
            return c;
        }

        private static readonly Regex Area = new Regex(
            "<area shape=\"rect\" coords=\"(\\d+),(\\d+),(\\d+),(\\d+)\"(?: href=\"([^\"]*)\")?(?: (.*))?>");

        [Fact]
        public void BarChartImageMapHasOneRectPerBarWithQuery()
        {
            BarLayer layer;
            XYChart c = BarChart(out layer);
            string map = c.getHTMLImageMap("clickable.aspx", "", "title='{xLabel}: {value|1}'");
            MatchCollection areas = Area.Matches(map);
            Assert.Equal(3, Regex.Matches(map, "<area ").Count);
            Assert.Equal(3, areas.Count);
            string[] labels = { "A", "B", "C" };
            double[] values = { 10, 20, 30 };
            for (int i = 0; i < 3; ++i)
            {
                Match m = areas.Cast<Match>().Single(a => a.Groups[5].Value.Contains("xLabel=" + labels[i] + "&"));
                int x1 = int.Parse(m.Groups[1].Value), y1 = int.Parse(m.Groups[2].Value);
                int x2 = int.Parse(m.Groups[3].Value), y2 = int.Parse(m.Groups[4].Value);
                int centre = 100 + 100 * i;
                Assert.True(x1 < centre - 20 && x2 > centre + 20 && x2 - x1 < 100, map);
                Assert.InRange(x1 + x2 - 2 * centre, -2, 2);
                Assert.InRange(y1, 229 - 5 * values[i], 231 - 5 * values[i]);
                Assert.InRange(y2, 229, 231);
                Assert.Equal("clickable.aspx?x=" + i + "&xLabel=" + labels[i] + "&dataSet=0&dataSetName=Sales&value="
                    + values[i], m.Groups[5].Value);
                Assert.Equal("title='" + labels[i] + ": " + values[i] + ".0'", m.Groups[6].Value);
            }
        }

        [Fact]
        public void ImageMapUrlQueryOffsetAndDisable()
        {
            BarLayer layer;
            XYChart c = BarChart(out layer);
            // A url with a query already joins with "&"; a query format of our own replaces the default;
            // the offsets shift every coordinate.
            string plain = c.getHTMLImageMap("a.aspx");
            string map = c.getHTMLImageMap("a.aspx?id=7", "v={value}", null, 5, 7);
            Assert.Contains("href=\"a.aspx?id=7&v=30\"", map);
            Match p = Area.Matches(plain).Cast<Match>().Single(a => a.Groups[5].Value.Contains("value=30"));
            Match s = Area.Matches(map).Cast<Match>().Single(a => a.Groups[5].Value.EndsWith("v=30"));
            for (int k = 1; k <= 4; ++k)
                Assert.Equal(int.Parse(p.Groups[k].Value) + ((k % 2 == 1) ? 5 : 7), int.Parse(s.Groups[k].Value));

            // "{none}" gives areas without a link; the layer's own "{disable}" removes its areas.
            string none = c.getHTMLImageMap("{none}", "{none}", "title='{value}'");
            Assert.Equal(3, Regex.Matches(none, "<area ").Count);
            Assert.DoesNotContain("href", none);
            layer.setHTMLImageMap("{disable}");
            Assert.DoesNotContain("<area", c.getHTMLImageMap("a.aspx") ?? "");

            // The legend has one area for its one key.
            string legend = c.getLegend().getHTMLImageMap("l.aspx");
            Assert.Single(Regex.Matches(legend, "<area ").Cast<Match>());
            Assert.Contains("href=\"l.aspx?dataSet=0&dataSetName=Sales\"", legend);
        }

        [Fact]
        public void JsChartModelDescribesPlotAreaAxesAndData()
        {
            BarLayer layer;
            XYChart c = BarChart(out layer);
            string json = c.getJsChartModel();
            Assert.StartsWith("{", json);
            Assert.EndsWith("}", json);
            Assert.Contains("\"plotarea\":{\"x\":50,\"y\":30,\"w\":300,\"h\":200}", json);
            Assert.Contains("\"id\":\"Sales\"", json);
            Assert.Contains("\"data\":[10,20,30]", json);
            Assert.Contains("\"minV\":0,\"maxV\":40", json);
            Assert.Equal(json.Count(ch => ch == '{'), json.Count(ch => ch == '}'));
            Assert.Equal(json.Count(ch => ch == '['), json.Count(ch => ch == ']'));
            // The model leaves the axis label areas in place: one per label, under its label.
            string axis = c.xAxis().getHTMLImageMap("x.aspx");
            Assert.Equal(3, Regex.Matches(axis, "<area ").Count);
            Assert.Matches("coords=\"19\\d,2\\d\\d,20\\d,2\\d\\d\" href=\"x.aspx\\?value=1&label=B\"", axis);

            // more points than pixels: the model keeps some of them, a shorter data set given by x position
            c = new XYChart(200, 200);
            c.setPlotArea(20, 20, 50, 150);
            LineLayer line = c.addLineLayer2();
            line.addDataSet(new double[300], 0xcc0000, "Long");
            line.addDataSet(new double[] { 5, 6, 7, 8 }, 0x0000cc, "Short");
            c.layout();
            json = c.getJsChartModel();
            Assert.Contains("\"xValues\":[0,6,12,", json);
            Assert.Contains("\"id\":\"Short\",\"g\":0,\"color\":204,\"axis\":2,\"data\":[5,null,null,", json);
        }
    }
}
