/*
 * Base for curves defined per column by getY, with static helpers that draw one line or the region
 * between two lines inside a clip rectangle.
 */
using ChartDirector.Internal;

namespace ChartDirector
{
	public abstract class LineObj
	{
		internal bool IsVertical;

		internal abstract double getY(double xCoor);

		internal static void DrawLine(Layer.LayerPainter painter, LineObj line, int color, int lineWidth,
			int x, int y, int width, int height)
		{
			DrawTwoColorLine(painter, line, color, color, lineWidth, x, y, width, height);
		}

		private static void DrawTwoColorLine(Layer.LayerPainter painter, LineObj line, int color, int verticalColor,
			int lineWidth, int x, int y, int width, int height)
		{
			// A negative width or -16777216 for both colors means nothing is drawn.
			if (lineWidth < 0 || (color == -16777216 && verticalColor == -16777216))
				return;

			int[] savedClip = painter.SetClipRect(x, y, width, height);
			double[] xs = new double[width];
			double[] ys = new double[width];
			int count = 0;
			int currentColor = -16777216;
			painter.Flush();

			// Each column step is sampled at i and i + 1, and IsVertical is read between the
			// samples to choose the color. Steps with an undefined 1.7e308 value or lying wholly
			// outside the band are skipped.
			for (int i = 0; i < width - 1; i++)
			{
				double y0 = line.getY(i);
				bool vertical = line.IsVertical;
				double y1 = line.getY(i + 1);
				int c = vertical ? verticalColor : color;
				if (y0 == 1.7e308 || y1 == 1.7e308 || c == -16777216)
					continue;
				if (y0 < 1 && y1 < 1)
					continue;
				if (y0 > height - 1 && y1 > height - 1)
					continue;

				// A run of joined steps is drawn when the color changes or a gap appears, since
				// the last point then differs from i + x. Only a gap also flushes the painter.
				if (count > 0 && (c != currentColor || xs[count - 1] != i + x))
				{
					DrawSegments(painter, xs, ys, count, currentColor, lineWidth);
					if (xs[count - 1] != i + x)
						painter.Flush();
					count = 0;
				}
				if (count == 0)
				{
					xs[0] = i + x;
					ys[0] = y0 + y;
					count = 1;
					currentColor = c;
				}
				xs[count] = i + x + 1;
				ys[count] = y1 + y;
				count++;
			}

			if (count > 0)
				DrawSegments(painter, xs, ys, count, currentColor, lineWidth);
			painter.RestoreClipRect(savedClip);
		}

		private static void DrawSegments(Layer.LayerPainter painter, double[] xs, double[] ys, int count, int color,
			int lineWidth)
		{
			// The second ImageMapUtil.a call returns the point count that is drawn.
			ImageMapUtil.a(xs, ys, 0, count - 1, 0.3);
			count = ImageMapUtil.a(xs, ys, 0, count - 1);
			for (int i = 1; i < count; i++)
				painter.DrawLineWidth(xs[i - 1], ys[i - 1], xs[i], ys[i], color, lineWidth);
		}

		internal static void DrawRegion(Layer.LayerPainter painter, LineObj line1, LineObj line2, int fillColor,
			int edgeColor, int x, int y, int width, int height)
		{
			DrawRegionFill(painter, line1, line2, fillColor, edgeColor, fillColor, edgeColor, x, y, width, height);
		}

		internal static void DrawRegionFill(Layer.LayerPainter painter, LineObj line1, LineObj line2, int fillColor,
			int edgeColor, int altFillColor, int altEdgeColor, int x, int y, int width, int height)
		{
			painter.DrawLineObject(line1, line2, fillColor, edgeColor, altFillColor, altEdgeColor, x, y, width, height);
		}
	}
}
