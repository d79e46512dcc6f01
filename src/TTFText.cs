using ChartDirector.Internal;

namespace ChartDirector
{
	/*! \class TTFText
	 *  \brief A laid out text string that can be drawn on a DrawArea
	 */
	public abstract class TTFText
	{
		internal const int InvalidPosition = -3600000;

		/*! \fn int getWidth()
		 *  \brief Gets the width of the text string (in pixels)
		 *
		 *  \returns the width of the text string
		 *
		 */
		public abstract int getWidth();

		/*! \fn int getHeight()
		 *  \brief Gets the height of the text string (in pixels)
		 *
		 *  \returns the height of the text string
		 *
		 */
		public abstract int getHeight();

		/*! \fn int getLineDistance()
		 *  \brief Gets the line distance for a multi-line text layout
		 *
		 *  \returns the line distance
		 *
		 */
		public abstract int getLineDistance();

		/*! \fn int getAscender()
		 *  \brief Gets the ascender (height of text above baseline) of the text string (in pixels)
		 *
		 *  \returns the ascender
		 *
		 */
		public abstract int getAscender();

		/*! \fn int getDescender()
		 *  \brief Gets the descender (height of text below baseline) of the text string (in pixels)
		 *
		 *  \returns the descender
		 *
		 */
		public abstract int getDescender();

		/*! \fn int getLineWidth()
		 *  \brief Gets the line width of the text string (in pixels)
		 *
		 *  \returns the line width of the text string
		 *
		 */
		internal virtual int getLineWidth() { return getWidth(); }


		/*! \fn int getLineHeight()
		 *  \brief Gets the line height of the text string (in pixels)
		 *
		 *  \returns the line height of the text string
		 *
		 */
		public virtual int getLineHeight() { return getHeight(); }

		/*! \fn draw(int x, int y, int color)
		 *  \brief Draws the text string on a DrawArea at a given position
		 *
		 *  @param x the x coordinates of the insertion point
		 *  @param y the y coordinates of the insertion point
		 *  @param color the color of the text string
		 *
		 */
		public virtual void draw(int x, int y, int color) { draw(x, y, color, 7); }

		/*! \fn draw(int x, int y, int color, int alignment)
		 *  \brief Draws the text string on a DrawArea at a given position with a given alignment
		 *
		 *  @param x the x coordinates to pin the text to
		 *  @param y the y coordinates to pin the text to
		 *  @param color the color of the text string
		 *  @param alignment the alignment of the text to the point
		 *
		 */
		public abstract void draw(int x, int y, int color, int alignment);

		// Used internally by ChartDirector
		internal abstract void drawOn(DrawArea d, int x, int y, int color, int alignment);

		// Used internally by ChartDirector
		internal static TTFText CreateLayout(DrawArea d, string text, string fontName, int fontIndex, double fontWidth,
			double fontHeight, double rotation, bool rightToLeft, int angle, int maxWidth, int maxLines)
		{
			// A zero or negative maxWidth means the width is unlimited.
			maxWidth = (maxWidth <= 0) ? int.MaxValue : maxWidth;
			TextBlock r = new TextBlock(d, text, fontName, fontIndex, fontWidth, fontHeight,
				rotation, rightToLeft, angle);
			// Layout starts at cursor 0 before the block is returned, so callers get it with
			// layout already begun.
			r.startLayout(0, maxWidth, maxLines);
			return r;
		}

		// Used internally by ChartDirector
		internal static string WrapText(string fontName, int fontIndex, double fontWidth, double fontHeight, double angle)
		{
			return FontLoader.getOpenLog(fontName, fontIndex, fontWidth, fontHeight);
		}

		// Used internally by ChartDirector
		internal abstract bool startLayout(int cursor, int maxWidth, int maxLines);

		// Used internally by ChartDirector
		internal abstract TTFText getNextLine();
	}
}
