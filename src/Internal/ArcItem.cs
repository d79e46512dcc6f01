/*
 * Draws one elliptical sector or ring as a depth-sorted item. The constructor stores the geometry
 * (angles in radians) and the colours, and Draw picks a shading routine by shadingStyle. Each
 * routine derives a fill colour, which is flat, a gradient or a radial lighting colour from the
 * DrawArea, and hands it to DrawSector. DrawSector resolves sentinel edge colours and chooses
 * between a full ring and a partial sector. The glass and glare styles call DrawSector more than
 * once, layering bands whose call order decides what ends up on top.
 */
namespace ChartDirector.Internal
{
	internal class ArcItem : DrawItem
	{
		internal const int StyleNone = 0;
		internal const int StyleRound = 1;
		internal const int StyleSoft = 2;
		private int centerX;
		private int centerY;
		private int radiusX;
		private int radiusY;
		private int innerRadiusX;
		private int innerRadiusY;
		private double startAngle;
		private double endAngle;
		private int fillColor;
		private int edgeColor;
		private int edgeWidth;
		private int shadingStyle;
		private int hiddenEdge;

		/// <summary>
		/// Passes priority 2 to DrawItem, so at equal depth an arc sorts ahead of cylinder (1) and
		/// surface (0) items. hidden selects which radial edge, if any, DrawSector colours with
		/// -16777216.
		/// </summary>
		internal ArcItem(int cx, int cy, int rx, int ry, int innerRx, int innerRy, double start, double end, int fill, int edge, int width, int style, double depth, int hidden) : base(2, depth)
		{
			centerX = cx;
			centerY = cy;
			radiusX = rx;
			radiusY = ry;
			innerRadiusX = innerRx;
			innerRadiusY = innerRy;
			startAngle = start;
			endAngle = end;
			fillColor = fill;
			edgeColor = edge;
			edgeWidth = width;
			shadingStyle = style;
			hiddenEdge = hidden;
		}

		internal override void Draw(DrawArea area)
		{
			// Registers fillColor in the area's colour table against -65529 before any shading
			// routine runs.
			area.SetColorTableEntry(fillColor, -65529);
			// Styles 0 and 1, and any value not listed, fall to the flat fill. Styles 5 and 6
			// share the radial routine, which checks for 6 itself.
			switch (shadingStyle)
			{
				case 2:
				{
					DrawArcShading(area);
					break;
				}
				case 3:
				{
					DrawVerticalShading(area);
					break;
				}
				case 4:
				{
					DrawGlassShading(area);
					break;
				}
				case 5:
				case 6:
				{
					DrawRadialShading(area);
					break;
				}
				case 7:
				{
					DrawRingShading(area);
					break;
				}
				case 8:
				{
					DrawBandShading(area);
					break;
				}
				default:
				{
					DrawFlat(area);
					break;
				}
			}
		}

		private void DrawSector(DrawArea area, int rx, int ry, int innerRx, int innerRy, int startEdgeColor, int endEdgeColor, int outerEdgeColor, int innerEdgeColor, int lineWidth, int fill)
		{
			// Any edge colour equal to -65529 takes the fill colour, so that edge is drawn in the
			// fill.
			if (startEdgeColor == -65529)
			{
				startEdgeColor = fill;
			}
			if (endEdgeColor == -65529)
			{
				endEdgeColor = fill;
			}
			if (outerEdgeColor == -65529)
			{
				outerEdgeColor = fill;
			}
			if (innerEdgeColor == -65529)
			{
				innerEdgeColor = fill;
			}
			// A full circle has no radial edges: only the outer and inner edge colours reach
			// DrawBandRingFill, and hiddenEdge is ignored.
			if (IsFullCircle())
			{
				area.DrawBandRingFill(centerX, centerY, rx, ry, innerRx, innerRy, outerEdgeColor, innerEdgeColor, lineWidth, fill, false);
				return;
			}
			// hiddenEdge 1 or 2 swaps the start or end radial edge colour for -16777216, and any
			// other value leaves both. The angles are converted to degrees for DrawSectorFull.
			startEdgeColor = hiddenEdge == 1 ? -16777216 : startEdgeColor;
			endEdgeColor = hiddenEdge == 2 ? -16777216 : endEdgeColor;
			area.DrawSectorFull(centerX, centerY, rx, ry, innerRx, innerRy, MathUtil.ToDegrees(startAngle), MathUtil.ToDegrees(endAngle), startEdgeColor, endEdgeColor, outerEdgeColor, innerEdgeColor, lineWidth, fill);
		}

		private void DrawSector(DrawArea area, int rx, int ry, int innerRx, int innerRy, int edge, int lineWidth, int fill)
		{
			DrawSector(area, rx, ry, innerRx, innerRy, edge, edge, edge, edge, lineWidth, fill);
		}

		/// <summary>
		/// The comparison is exact, so only a sector stored as precisely 0 to 2π counts. For
		/// example, π/2 to 5π/2 is drawn as a sector with radial edges.
		/// </summary>
		private bool IsFullCircle()
		{
			return startAngle == 0 && endAngle == 6.283185307179586;
		}

		private void DrawFlat(DrawArea area)
		{
			DrawSector(area, radiusX, radiusY, innerRadiusX, innerRadiusY, edgeColor, edgeWidth, fillColor);
		}

		private void DrawVerticalShading(DrawArea area)
		{
			int[] shading = new int[]{0, 512, 64, 768, 192, 1440, 256, 2560};
			// The gradient span is the ellipse's full height plus two pixels, scaled by 1/256,
			// starting one pixel above the top. For radiusY 100 that is 202/256, beginning at
			// centerY − 101.
			int color = area.ResolveGradientColor(shading, null, fillColor, 0, (radiusY + radiusY + 2) / 256.0, 0, centerY - radiusY - 1);
			DrawSector(area, radiusX, radiusY, innerRadiusX, innerRadiusY, edgeColor, edgeWidth, color);
		}

		private void DrawArcShading(DrawArea area)
		{
			int[] shading = new int[]{0, 512, 64, 768, 192, 1440, 256, 2560};
			// An endpoint's vertical offset is −radiusY·cos(angle), so angle 0 is at the top. top
			// is the higher of the two endpoints, clamped so it never lies below the centre, which
			// the sector contains.
			int top = centerY - (int) System.Math.Max(radiusY * System.Math.Cos(startAngle), radiusY * System.Math.Cos(endAngle));
			if (top > centerY)
			{
				top = centerY;
			}
			// bottom mirrors top for the lower endpoint and is clamped so it never rises above the
			// centre.
			int bottom = centerY + (int) System.Math.Max(-radiusY * System.Math.Cos(startAngle), -radiusY * System.Math.Cos(endAngle));
			if (bottom < centerY)
			{
				bottom = centerY;
			}
			// A start greater than the end means the sector wraps past angle 0, the top of the
			// ellipse, so it reaches the top rim.
			if (startAngle > endAngle || IsFullCircle())
			{
				top = centerY - radiusY;
			}
			// Shifting both angles by π moves the wrap point to the bottom: if the shifted start
			// exceeds the shifted end, the sector passes angle π and reaches the bottom rim.
			// Example with radiusY 100, start 0 and end π/2: top = centerY − 100 and bottom =
			// centerY. The shifted angles π and 3π/2 do not swap, so the span is 103 pixels
			// starting at top − 1.
			if ((startAngle + 3.141592653589793) % 6.283185307179586 > ((endAngle + 3.141592653589793) % 6.283185307179586) || IsFullCircle())
			{
				bottom = centerY + radiusY;
			}
			int color = area.ResolveGradientColor(shading, null, fillColor, 0, (bottom - top + 3) / 256.0, 0, top - 1);
			DrawSector(area, radiusX, radiusY, innerRadiusX, innerRadiusY, edgeColor, edgeWidth, color);
		}

		private void DrawGlassShading(DrawArea area)
		{
			int[] shading = new int[]{0, 820, 128, 1024, 256, 4096};
			// The shaded band ends at 90% of each radius, truncated, so radiusX 55 gives 49. If
			// the hole already reaches that band there is nothing to shade, and the flat style is
			// used instead.
			int bandRadiusX = radiusX * 9 / 10;
			int bandRadiusY = radiusY * 9 / 10;
			if (innerRadiusX >= bandRadiusX)
			{
				DrawFlat(area);
				return;
			}
			int color = area.ResolveGradientColor(shading, null, fillColor, 0, bandRadiusY / 128.0, 0, centerY - bandRadiusY);
			// For a sentinel or thin edge, the gradient part (hole to band) and the outer ring
			// (band to rim) are each drawn with width-1 edges. Their shared boundary uses each
			// part's own fill.
			if (edgeColor == -65529 || edgeWidth <= 1)
			{
				DrawSector(area, bandRadiusX, bandRadiusY, innerRadiusX, innerRadiusY, edgeColor, edgeColor, color, edgeColor, 1, color);
				DrawSector(area, radiusX, radiusY, bandRadiusX, bandRadiusY, edgeColor, edgeColor, edgeColor, fillColor, 1, fillColor);
				return;
			}
			// For a thick edge, both parts are drawn with -16777216 edges. The whole sector is
			// then stroked last with the real edge colour and width and -16777216 as fill, so the
			// outline lies over both parts.
			DrawSector(area, bandRadiusX, bandRadiusY, System.Math.Min(bandRadiusX, innerRadiusX + 1), System.Math.Min(innerRadiusY, innerRadiusY + 1), -16777216, 1, color);
			DrawSector(area, System.Math.Max(radiusX - 1, bandRadiusX), System.Math.Max(radiusY - 1, bandRadiusY), bandRadiusX, bandRadiusY, -16777216, -16777216, -16777216, fillColor, 1, fillColor);
			DrawSector(area, radiusX, radiusY, innerRadiusX, innerRadiusY, edgeColor, edgeWidth, -16777216);
		}

		private void DrawRadialShading(DrawArea area)
		{
			int[] shading = new int[]{0, 1024, 216, 1024, 236, 1536, 256, 512};
			int color = area.LightingRadial(shading, null, fillColor, centerX, centerY, radiusX, radiusY);
			DrawSector(area, radiusX, radiusY, innerRadiusX, innerRadiusY, edgeColor, edgeWidth, color);
			if (shadingStyle == 6)
			{
				// (236·r + 128)/256 rounds r·236/256 to the nearest integer, and 236 is also a
				// stop in the shading array. radiusY 100 gives 92, so dy is 8 and the glare
				// ellipse's vertical radius is 92.
				int dy = radiusY - (236 * radiusY + 128) / 256;
				int dx = radiusX - (236 * radiusX + 128) / 256;
				// The glare is drawn only while its shrunken ellipse is still larger than the hole
				// in both directions.
				if (radiusX - dx > innerRadiusX && radiusY - dy > innerRadiusY)
				{
					// The glare gradient runs from the glare ellipse's top down to the centre
					// line.
					int glare = area.linearGradientColor(0, centerY - radiusY + dy, 0, centerY, -2130706433, -16777216);
					DrawSector(area, radiusX - dx, radiusY - dy, innerRadiusX, innerRadiusY, -16777216, 1, glare);
				}
			}
		}

		private void DrawRingShading(DrawArea area)
		{
			// The middle stop sits at the hole's relative position: innerRadiusX 40 and radiusX
			// 100 give 102. radiusX must be nonzero, because integer division by zero throws.
			int[] shading = new int[]{0, 1536, innerRadiusX * 256 / radiusX, 1536, 256, 720};
			int color = area.LightingRadial(shading, null, fillColor, centerX, centerY, radiusX, radiusY);
			DrawSector(area, radiusX, radiusY, innerRadiusX, innerRadiusY, edgeColor, edgeWidth, color);
		}

		private void DrawBandShading(DrawArea area)
		{
			// Uses the same relative hole position as the ring style, plus a stop halfway to the
			// rim: 40 of 100 gives 102, and (102 + 256)/2 = 179.
			int innerPos = innerRadiusX * 256 / radiusX;
			int[] shading = new int[]{0, 512, innerPos, 512, (innerPos + 256) / 2, 1280, 256, 512};
			int color = area.LightingRadial(shading, null, fillColor, centerX, centerY, radiusX, radiusY);
			DrawSector(area, radiusX, radiusY, innerRadiusX, innerRadiusY, edgeColor, edgeWidth, color);
		}
	} // ArcItem
} // ChartDirector.Internal
