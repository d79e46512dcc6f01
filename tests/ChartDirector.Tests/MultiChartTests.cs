using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    public class MultiChartTests
    {
        const int White = 0xffffff;

        static TreeMapChart Block(int color)
        {
            // 100 x 100 tree map whose single cell covers (1, 1) to (98, 98)
            TreeMapChart t = new TreeMapChart(100, 100, 0xcccccc);
            t.setPlotArea(1, 1, 98, 98);
            t.getRootNode().setData(new double[] { 1 }, new[] { "cell" }, new[] { color });
            return t;
        }

        [Fact]
        public void MultiChart_DrawsEachChartAtItsOffset()
        {
            MultiChart m = new MultiChart(400, 250, White);
            m.addChart(20, 30, Block(0xff0000));
            m.addChart(250, 60, Block(0x0000ff));
            AngularMeter meter = new AngularMeter(120, 120, 0xeeeeee);
            meter.setMeter(60, 60, 50, -90, 90);
            meter.setScale(0, 100);
            meter.addPointer(0, 0x00aa00);        // points left from (60, 60)
            m.addChart(130, 100, meter);
            Bitmap b = Render.Png(m);
            Assert.True(Render.Near(b, 70, 80, 0xff0000));
            Assert.True(Render.Near(b, 300, 110, 0x0000ff));
            Assert.True(Render.Near(b, 70, 150, White));
            Assert.True(Render.Near(b, 200, 80, White));
            Assert.True(Render.Near(b, 130 + 60 - 30, 100 + 60, 0x00aa00));
            Assert.True(Render.Near(b, 130 + 60 + 30, 100 + 60, 0xeeeeee));

            // the image map areas of the children are moved by their offsets
            string map = m.getHTMLImageMap("x");
            Assert.Contains("coords=\"21,31,118,128\"", map);
            Assert.Contains("coords=\"251,61,348,158\"", map);
        }
    }
}
