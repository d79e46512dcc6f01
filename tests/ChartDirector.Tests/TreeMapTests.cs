using System;
using System.Drawing;
using ChartDirector;
using Xunit;

namespace ChartDirector.Tests
{
    public class TreeMapTests
    {
        const int White = 0xffffff;
        static readonly int[] Colors = { 0xff0000, 0x00cc00, 0x0000ff, 0xffcc00, 0x00cccc, 0xcc00cc, 0x888888 };

        // Each cell has an area proportional to its value, fills the plot area together with the others,
        // and is painted in its colour.
        static void CheckCells(TreeMapChart c, double[] values, int plotArea)
        {
            Bitmap b = Render.Png(c);
            TreeMapNode root = c.getRootNode();
            Assert.Equal(values.Length, root.getNodeCount());
            double total = 0, sum = 0;
            foreach (double v in values)
                total += v;
            for (int i = 0; i < values.Length; ++i)
            {
                TreeMapNode n = root.getNode(i);
                double area = (double)n.getWidth() * n.getHeight();
                sum += area;
                Assert.InRange(area / plotArea, values[i] / total - 0.02, values[i] / total + 0.02);
                Assert.True(Render.Near(b, (n.getLeftX() + n.getRightX()) / 2, (n.getTopY() + n.getBottomY()) / 2, Colors[i]),
                    "cell " + i);
            }
            Assert.InRange(sum / plotArea, 0.97, 1.0);
        }

        [Fact]
        public void TreeMap_SliceAndDice()
        {
            // Plot area (1, 1) to (400, 150).
            TreeMapChart c = new TreeMapChart(402, 152, White);
            double[] values = { 50, 30, 20 };
            c.getRootNode().setData(values, null, Colors);
            c.getRootNode().setLayoutMethod(Chart.TreeMapSliceAndDice);
            CheckCells(c, values, 399 * 149);
            // slices side by side in data order
            Assert.True(c.getRootNode().getNode(0).getRightX() <= c.getRootNode().getNode(1).getLeftX() + 1);
            Assert.Equal(150, c.getRootNode().getNode(0).getHeight() + 1);
        }

        [Fact]
        public void TreeMap_SquarifyAndBinaryLayouts()
        {
            double[] values = { 6, 6, 4, 3, 2, 2, 1 };
            foreach (int method in new[] { Chart.TreeMapSquarify, Chart.TreeMapStrip, Chart.TreeMapBinaryBySize, Chart.TreeMapBinaryByMid })
            {
                TreeMapChart c = new TreeMapChart(302, 202, White);
                c.getRootNode().setData(values, null, Colors);
                c.getRootNode().setLayoutMethod(method);
                CheckCells(c, values, 299 * 199);
            }
        }

        [Fact]
        public void TreeMap_ChildNodesFillTheirParentInTheLevelColours()
        {
            // Plot area (1, 1) to (400, 200); the level 2 prototype gives fill and edge colours only.
            TreeMapChart c = new TreeMapChart(402, 202, White);
            TreeMapNode root = c.getRootNode();
            root.setData(new double[] { 30, 10 });
            root.setLayoutMethod(Chart.TreeMapSliceAndDice);
            root.getNode(0).setData(new double[] { 20, 10 });
            root.getNode(1).setData(new double[] { 5, 5 });
            c.getLevelPrototype(2).setColors(0x77ff77, 0x008800);
            Bitmap b = Render.Png(c);
            for (int i = 0; i < 2; ++i)
            {
                TreeMapNode parent = root.getNode(i);
                double parentArea = (double)parent.getWidth() * parent.getHeight();
                for (int j = 0; j < 2; ++j)
                {
                    TreeMapNode n = parent.getNode(j);
                    Assert.True(n.getLeftX() >= parent.getLeftX() && n.getRightX() <= parent.getRightX());
                    Assert.True(n.getTopY() >= parent.getTopY() && n.getBottomY() <= parent.getBottomY());
                    Assert.InRange(n.getWidth() * n.getHeight() / parentArea, n.getValue() / parent.getValue() - 0.03,
                        n.getValue() / parent.getValue() + 0.03);
                    // flat fill: the same colour at the centre and near the corner
                    Assert.True(Render.Near(b, (n.getLeftX() + n.getRightX()) / 2, (n.getTopY() + n.getBottomY()) / 2, 0x77ff77));
                    Assert.True(Render.Near(b, n.getLeftX() + 5, n.getTopY() + 5, 0x77ff77));
                }
            }
            Assert.InRange(root.getNode(0).getWidth() * root.getNode(0).getHeight() / (399.0 * 199), 0.73, 0.77);
        }
    }
}
