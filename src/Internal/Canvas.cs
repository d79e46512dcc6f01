/*
 * Declares the drawing operations a rendering back end must supply; every member is abstract
 * except DrawPolyline and DrawRoundedBox. Those two virtual defaults are built on DrawPolygon and
 * DrawShapeGrid, so a subclass that implements those two gets polylines and rounded boxes without
 * further code. A subclass may still override either default. Coordinates are int for pixel-level
 * calls such as SetPixel and FillRectangle, and double for shapes such as arcs, ellipses and
 * polygons.
 */
namespace ChartDirector.Internal
{
	internal abstract class Canvas
	{
		public abstract int GetWidth();
		public abstract int GetHeight();

		public abstract void DrawCircle(int x, int y, int color);

		public abstract void MoveTo(int x, int y);

		public abstract void DrawArc(double cx, double cy, double rx, double ry, double startAngle, double endAngle, int edgeColor, int fillColor, double lineWidth);

		public abstract void FillRectangle(int x1, int y1, int x2, int y2);

		public abstract void SetStyle(int style);

		public abstract void DrawRectangle(int x1, int y1, int x2, int y2, int color);

		public abstract void DrawBox(int x1, int y1, int x2, int y2, int color);

		public abstract void DrawEllipse(double cx, double cy, double rx, double ry, int edgeColor, int fillColor);

		public abstract void DrawPolygon(double[] xCoor, double[] yCoor, int edgeColor, int fillColor);

		/// <summary>
		/// The default routes through DrawPolygon, with -16777216 as the edge colour and fillColor
		/// as the fill.
		/// </summary>
		public virtual void DrawPolyline(double[] xCoor, double[] yCoor, int fillColor)
		{
			DrawPolygon(xCoor, yCoor, -16777216, fillColor);
		}

		/// <summary>
		/// All four corners get the same radii: radiusX fills the four horizontal corner parameters
		/// and radiusY the four vertical ones.
		/// </summary>
		public virtual void DrawRoundedBox(double x1, double y1, double x2, double y2, int radiusX, int radiusY, int color)
		{
			DrawShapeGrid(x1, y1, x2, y2, radiusX, radiusX, radiusX, radiusX, radiusY, radiusY, radiusY, radiusY, color);
		}

		/// <summary>
		/// Corner radii come as four X values and then four Y values. Each group runs clockwise
		/// from the top-left: top-left, top-right, bottom-right, bottom-left.
		/// </summary>
		public abstract void DrawShapeGrid(double x1, double y1, double x2, double y2, int topLeftX, int topRightX, int bottomRightX, int bottomLeftX, int topLeftY, int topRightY, int bottomRightY, int bottomLeftY, int color);

		public abstract void DrawSurface(double x0, double y0, double x1, double y1, double x2, double y2, double shade0, double shade1, double shade2, int color);

		public abstract void Reset();

		public abstract void Flush();

		public abstract void SetAlpha(int x, int y, double alpha);

		public abstract void SetPixel(int x, int y, int color);

		public abstract void DrawPie(int id, double startX, double startY, double endX, double endY, int[] colors, bool periodic);

		public abstract void DrawPieIndexed(int id, int cx, int cy, int rx, int ry, int[] colors, bool periodic);

		public abstract void DrawSegmentsPath(int id, double cx, double cy, double rx, double ry, double startAngle, double endAngle, int[] colors);

		public abstract void DrawRing(int id, int color, double m0, double m1, double m2, double m3, double m4, double m5);

		public abstract void DrawBars(int id, int[] pattern, int width, int height, int x, int y);

		public abstract void DrawText(int id, string fileName, int x, int y);

		public abstract void DrawPolyBars(int id, int[] shading, int color, double x1, double y1, double x2, double y2, bool relative);

		public abstract void DrawPolyBarsFilled(int id, int[] shading, int color, double x1, double y1, double x2, double y2, bool relative);

		public abstract void DrawStrip(int id, int[] shading, int color, int cx, int cy, int rx, int ry);

		public abstract void SetOffset(int id, int color, int option);

		public abstract void DrawMarker(int id, bool enabled, int x, int y, int color);

		public abstract void Restore();

		public abstract void DrawLinearRange(double x1, double y1, double x2, double y2, int color);

		public abstract void DrawGridLines(double x1, double y1, double x2, double y2, int color, int width);

		public abstract void DrawLabel(string text, double angle, int x, int y, int color, int alignment, string font);

		public abstract void Save();

		public abstract void DrawGlow(double x1, double y1, double x2, double y2, int color, bool inner);

		public abstract void DrawPanel(double x, double y, int width, int height, double left, double top, double right, double bottom, int color);

		public abstract void DrawPanelFrame(double x, double y, int width, int height, double left, double top, double right, double bottom, double radiusX, double radiusY, int color, bool filled);

		public abstract void SetFlags(int id, bool first, bool second);

		public abstract Canvas ApplyClip(DrawRecorder recorder);

		public abstract void DrawCanvas(Canvas source, int x, int y, int width, int height, int alpha);

		public abstract void DrawCanvasAlpha(Canvas source, double x, double y, double angle);

		public abstract void DrawIndexedImage(int[] pixels, int width, int height, int x);

		public abstract void DrawByteImage(byte[] data, int width, int height, int x);

		public abstract void SetFont(string name);
	} // Canvas
} // ChartDirector.Internal
