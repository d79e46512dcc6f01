/*
 * A depth-sorted item with priority 0, so at equal depth it sorts after arcs and cylinders. Draw
 * registers the fill colour, halves the fill and edge colours, and passes the rectangle and depth
 * offsets to DrawArea.surface.
 */
namespace ChartDirector.Internal
{
	internal class SurfaceItem : DrawItem
	{
		private double x1;
		private double y1;
		private double x2;
		private double y2;
		private int depthX;
		private int depthY;
		private int fillColor;
		private int edgeColor;

		internal SurfaceItem(double left, double top, double right, double bottom, int dx, int dy, int fill, int edge, double depth) : base(0, depth)
		{
			x1 = left;
			y1 = top;
			x2 = right;
			y2 = bottom;
			depthX = dx;
			depthY = dy;
			fillColor = fill;
			edgeColor = edge;
		}

		internal override void Draw(DrawArea area)
		{
			area.SetColorTableEntry(fillColor, -65529);
			int fill = area.halfColor(fillColor);
			// An edge of -65529 reuses the fill colour, which is already halved.
			int edge = edgeColor == -65529 ? fill : area.halfColor(edgeColor);
			area.surface(x1, y1, x2, y2, depthX, depthY, edge, fill);
		}
	} // SurfaceItem
} // ChartDirector.Internal
