/*
 * Gives a drawing area its own recorded canvas that is later merged into a parent area at an
 * angle. Colors, registered shapes and resources are all taken from the parent, so drawing code
 * cannot tell it apart from the parent area.
 */
using System.IO;

namespace ChartDirector.Internal
{
	internal class RotatedDrawArea : DrawArea
	{
		private DrawArea parent;

		internal RotatedDrawArea(DrawArea parent, int width, int height)
		{
			this.parent = parent;
			chartCanvas = new DrawRecorder(this, parent.chartCanvas);
			// The background of -16777216 leaves unpainted parts transparent when merged.
			setSize(width, height, -16777216);
		}

		internal override PixelCanvas makeCanvas()
		{
			if (canvas == null)
				canvas = new PixelCanvas(chartCanvas, parent.makeCanvas());
			return canvas;
		}

		public override int getARGBColor(int color)
		{
			return parent.getARGBColor(color);
		}

		public override int getARGBColor(int color, int x, int y)
		{
			return parent.getARGBColor(color, x, y);
		}

		public override int adjustBrightness(int color, double brightness)
		{
			return parent.adjustBrightness(color, brightness);
		}

		internal override DrawLayer getRegisteredShape(int id)
		{
			return parent.getRegisteredShape(id);
		}

		internal override object getResource(string name, bool loadIfMissing)
		{
			return parent.getResource(name, loadIfMissing);
		}

		internal override int dynamicColor()
		{
			return parent.dynamicColor();
		}

		internal override void freeColor(int color)
		{
			parent.freeColor(color);
		}

		/// <summary>
		/// Picks the point where this area's top-left corner must land so the rotated rectangle's
		/// bounds start at (x, y). For example, a 100 by 20 area at 90 degrees starts at (x, y +
		/// 100), and at 180 degrees at (x + 100, y + 20).
		/// </summary>
		internal override void mergeParent(int x, int y, double angle)
		{
			angle = MathUtil.Mod(angle, 360);
			double cos = MathUtil.CosDeg(angle);
			double sin = MathUtil.SinDeg(angle);
			double originX, originY;
			if (angle <= 90)
			{
				originX = x;
				originY = y + width * sin;
			}
			else if (angle <= 180)
			{
				originX = x - width * cos;
				originY = y + width * sin - height * cos;
			}
			else if (angle <= 270)
			{
				originX = x - width * cos - height * sin;
				originY = y - height * cos;
			}
			else
			{
				originX = x - height * sin;
				originY = y;
			}
			parent.chartCanvas.MergeWithRotation2(chartCanvas, originX, originY, angle);
		}

		internal override Stream loadResource(string name)
		{
			return parent.loadResource(name);
		}
	}
}
