using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    // Pyramid charts: pyramid centred at (200, 200), base radius 150, height 300, so it spans
    // y = 50 (apex) .. 350 (base). Values 10, 20, 30, 40 stack from the base up.
    public class PyramidTests
    {
        const int White = 0xffffff;
        static readonly int[] Colors = { 0xcc0000, 0x00aa00, 0x0000cc, 0xddaa00 };

        static PyramidChart Make(bool funnel = false)
        {
            PyramidChart c = new PyramidChart(400, 420, White);
            if (funnel)
                c.setFunnelSize(200, 200, 150, 300);
            else
                c.setPyramidSize(200, 200, 150, 300);
            c.setData(new double[] { 10, 20, 30, 40 }, new[] { "A", "B", "C", "D" });
            c.setGradientShading(1, 1);     // flat colours
            for (int i = 0; i < Colors.Length; ++i)
                c.getLayer(i).setColor(Colors[i]);
            return c;
        }

        [Fact]
        public void Pyramid_LayersAtTheirComputedHeights()
        {
            Bitmap b = Render.Png(Make());
            // layer boundaries at y = 350, 320, 260, 170, 50
            int[][] spans = { new[] { 350, 320 }, new[] { 320, 260 }, new[] { 260, 170 }, new[] { 170, 50 } };
            for (int i = 0; i < 4; ++i)
                foreach (int y in new[] { spans[i][0] - 4, (spans[i][0] + spans[i][1]) / 2, spans[i][1] + 4 })
                    Assert.True(Render.Near(b, 200, y, Colors[i]), "layer " + i + " at y " + y + ": " + Render.Rgb(b, 200, y).ToString("x6"));
            Assert.True(Render.Near(b, 200, 40, White));
            Assert.True(Render.Near(b, 200, 360, White));
            // the sides narrow towards the apex: at y 200 (half way up) the half width is 75
            Assert.True(Render.Near(b, 200 + 65, 200, Colors[2]));
            Assert.True(Render.Near(b, 200 + 85, 200, White));
        }

        [Fact]
        public void Pyramid_LayerGapsAndFunnel()
        {
            // 2% gaps (6 pixels) between the layers; the layers share the other 282 pixels.
            PyramidChart c = Make();
            c.setLayerGap(0.02);
            Bitmap b = Render.Png(c);
            int[] layerYs = { 336, 288, 211, 110 };
            for (int i = 0; i < 4; ++i)
                Assert.True(Render.Near(b, 200, layerYs[i], Colors[i]), "layer " + i);
            foreach (int y in new[] { 319, 256, 166 })
                Assert.True(Render.Near(b, 200, y, White), "gap at " + y);
            Assert.Contains("coords=\"50,350,350,350,336,322,64,322\" href=\"p?index=0&label=A&value=10&percent=10.00\"", c.getHTMLImageMap("p"));

            // A funnel stacks from the top down and ends in a tube of 0.2 the radius and 0.3 the height.
            b = Render.Png(Make(true));
            Assert.True(Render.Near(b, 200, 65, Colors[0]));
            Assert.True(Render.Near(b, 200, 185, Colors[2]));
            Assert.True(Render.Near(b, 200, 300, Colors[3]));
            Assert.True(Render.Near(b, 200 + 50, 300, White));
            Assert.True(Render.Near(b, 200 + 50, 220, Colors[2]));
        }
    }
}
