/*
 * Draws the curved side of a cylinder as a depth-sorted item with priority 1. Draw picks one
 * colour for the whole side. Certain styles, or any horizontal depth, get a halved colour;
 * otherwise the colour is a horizontal gradient chosen by which way the start angle faces. The
 * colour is then passed, with the centre, radii, angles in degrees and depth offsets, to
 * DrawArea.cylinder.
 */
namespace ChartDirector.Internal
{
	internal class CylinderItem : DrawItem
	{
		private int centerX;
		private int centerY;
		private int radiusX;
		private int radiusY;
		private double startAngle;
		private double endAngle;
		private int depthX;
		private int depthY;
		private int fillColor;
		private int edgeColor;
		private int shadingStyle;
		private static readonly int[] ShadingProfile = new int[]{0, 205, 4, 306, 8, 347, 12, 378, 16, 403, 20, 425, 24, 444, 28, 461, 32, 476, 36, 490, 40, 503, 44, 516, 48, 528, 52, 541, 56, 553, 60, 566, 64, 580, 68, 595, 72, 611, 76, 627, 80, 645, 84, 664, 88, 684, 92, 704, 96, 724, 100, 743, 104, 761, 108, 777, 112, 792, 116, 803, 120, 812, 124, 817, 128, 819, 132, 817, 136, 812, 140, 803, 144, 792, 148, 777, 152, 761, 156, 743, 160, 724, 164, 704, 168, 684, 172, 664, 176, 645, 180, 627, 184, 611, 188, 595, 192, 580, 196, 566, 200, 553, 204, 541, 208, 528, 212, 516, 216, 503, 220, 490, 224, 476, 228, 461, 232, 444, 236, 425, 240, 403, 244, 378, 248, 347, 252, 306, 256, 205};

		internal CylinderItem(int cx, int cy, int rx, int ry, double start, double end, int dx, int dy, int fill, int edge, int style, double depth) : base(1, depth)
		{
			centerX = cx;
			centerY = cy;
			radiusX = rx;
			radiusY = ry;
			startAngle = start;
			endAngle = end;
			depthX = dx;
			depthY = dy;
			fillColor = fill;
			edgeColor = edge;
			shadingStyle = style;
		}

		internal override void Draw(DrawArea area)
		{
			area.SetColorTableEntry(fillColor, -65529);
			int fill, edge;
			// Styles 1, 5, 6 and 8, and any nonzero depthX, take the halfColor path. An edge of
			// -65529 reuses the fill.
			if (shadingStyle == 1 || shadingStyle == 6 || shadingStyle == 5 || shadingStyle == 8 || depthX != 0)
			{
				fill = area.halfColor(fillColor);
				edge = edgeColor == -65529 ? fill : area.halfColor(edgeColor);
			}
			else
			{
				// The start angle is reduced modulo 360 degrees. Below 90, or from 270 upward,
				// counts as facing right; for example, π (180°) does not.
				double angle = MathUtil.Mod(MathUtil.ToDegrees(startAngle), 360);
				bool facingRight = angle < 90 || angle >= 270;
				fill = GetShadedColor(area, fillColor, facingRight);
				edge = edgeColor == -65529 ? fill : GetShadedColor(area, edgeColor, facingRight);
			}
			// depthY is negated here, unlike depthX.
			area.cylinder(centerX, centerY, radiusX, radiusY, MathUtil.ToDegrees(startAngle), MathUtil.ToDegrees(endAngle), depthX, -depthY, edge, fill);
		}

		private int GetShadedColor(DrawArea area, int color, bool facingRight)
		{
			if (facingRight)
			{
				// The gradient runs at 270 or 90, starting one pixel outside the right or left
				// rim, with scale (radiusX + 2)/128. The two calls differ only in direction and
				// starting side.
				return area.ResolveGradientColor(ShadingProfile, null, color, 270, (radiusX + 2) / 128.0, centerX + radiusX + 1, centerY);
			}
			return area.ResolveGradientColor(ShadingProfile, null, color, 90, (radiusX + 2) / 128.0, centerX - radiusX - 1, centerY);
		}
	} // CylinderItem
} // ChartDirector.Internal
