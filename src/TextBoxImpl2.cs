/*
 * Concrete text box that keeps each option in a field holding a sentinel until set: Unset for
 * ints, UnsetValue for doubles and -3 for colors. Each getter returns its field or, while unset,
 * asks getDefault(), which returns the shared defaultBox whose options are filled in by the static
 * constructor. Size and position come from an explicit size or from a lazily built TTFText layout
 * plus automatic margins. The layout is cached in textLayout until a setter that changes text,
 * font, margins or truncation calls invalidate. Painting draws the background box and then the
 * layout, and needs a DrawArea from the constructor or the first paint.
 */
using ChartDirector.Internal;

namespace ChartDirector
{

	public class TextBoxImpl2 : TextBox
	{
		//
		// Values that denote an unset option.
		//
		private const int Unset = -2147483647;
		private const double UnsetValue = 1.7e+308;

		private static TextBoxImpl2 defaultBox;

		/// <summary>
		/// Every option a getter can fall back on is set here, since defaultBox's own getDefault
		/// returns defaultBox and an unset field there would make its getter call itself without
		/// end.
		/// </summary>
		static TextBoxImpl2()
		{
			defaultBox = new TextBoxImpl2(null);
			defaultBox.setFontSize(8, 8);
			defaultBox.setFontStyle(null, 0);
			defaultBox.setFontAngle(0);
			defaultBox.setFontColor(ChartDirector.Chart.TextColor);
			defaultBox.setAlignment(ChartDirector.Chart.Center);
			// Edge color -1 makes GetEdgeColor use the fill color.
			defaultBox.setBackground(ChartDirector.Chart.Transparent, -1, 0);
			// A negative margin makes getAdjustedMargin derive the margin from the font and raised
			// effect.
			defaultBox.setMargin(-1);
			defaultBox.setPos(0, 0);
			defaultBox.setSize(0, 0);
			defaultBox.setTruncate(int.MaxValue, int.MaxValue);
		}

		private string text;
		private int posX = Unset;
		private int posY = Unset;
		internal int explicitWidth = Unset;
		internal int explicitHeight = Unset;
		private int offsetX;
		private int offsetY;
		/// <summary>
		/// -1 means no offset alignment; getLeftX and getTopY then use the box's own alignment.
		/// </summary>
		private int offsetAlignment = -1;
		private int leftMargin = Unset;
		private int rightMargin = Unset;
		private int topMargin = Unset;
		private int bottomMargin = Unset;
		private string fontName;
		private int fontIndex = Unset;
		private double fontWidth = UnsetValue;
		/// <summary>
		/// fontHeight starts at 8 rather than a sentinel; whether the font size is set is judged by
		/// fontWidth alone.
		/// </summary>
		private double fontHeight = 8;
		private double fontAngle = UnsetValue;
		private bool vertical;
		private int fontColor = -3;
		private int alignment = Unset;
		internal int maxWidth = Unset;
		internal int maxLines = Unset;
		private int edgeColor = -3;
		private int fillColor = -3;
		private int raisedEffect = Unset;
		private DrawArea drawArea;
		/// <summary>
		/// Cached layout, null until first needed or after invalidate.
		/// </summary>
		private TTFText textLayout;

		internal TextBoxImpl2(DrawArea area)
		{
			drawArea = area;
		}

		//
		// Make a copy
		//
		public TextBoxImpl2 Clone()
		{
			// MemberwiseClone copies fields shallowly, so the copy starts with the same drawArea
			// and cached textLayout as the original.
			var r = this.MemberwiseClone();
			return (TextBoxImpl2)r;
		}

		internal override TextBox makeCopy()
		{
			return Clone();
		}

		//
		// Get the default TextBoxImpl2
		//
		internal virtual TextBoxImpl2 getDefault()
		{
			return defaultBox;
		}

		//
		// Set position.
		//
		public override void setPos(int x, int y)
		{
			posX = x;
			posY = y;
		}

		//
		// Set offset
		//
		internal void SetOffset(int x, int y, int align)
		{
			offsetX = x;
			offsetY = y;
			offsetAlignment = align;
		}

		//
		// Set size.
		//
		public override void setSize(int w, int h)
		{
			explicitWidth = w;
			explicitHeight = h;
		}

		//
		// Set background.
		//
		public override void setBackground(int fillColor, int edgeColor, int raisedEffect)
		{
			this.fillColor = fillColor;
			this.edgeColor = edgeColor;
			this.raisedEffect = raisedEffect;
		}

		//
		// Set text.
		//
		public override void setText(string text)
		{
			this.text = text;
			invalidate();
		}

		//
		// Set alignment.
		//
		public override void setAlignment(int a)
		{
			// Alignment changes placement only, so the cached layout is kept.
			alignment = a;
		}

		//
		// Set font style.
		//
		public override void setFontStyle(string font, int fontIndex)
		{
			fontName = font;
			this.fontIndex = fontIndex;
			invalidate();
		}

		//
		// Set font size.
		//
		public override void setFontSize(double fontHeight, double fontWidth)
		{
			this.fontHeight = fontHeight;
			this.fontWidth = fontWidth;
			invalidate();
		}

		//
		// Set font angle.
		//
		public override void setFontAngle(double angle, bool vertical)
		{
			// Storing any angle also marks the vertical flag as set, because IsVertical checks
			// fontAngle.
			fontAngle = MathUtil.Mod(angle, 360.0);
			this.vertical = vertical;
			invalidate();
		}

		//
		// Set font color.
		//
		public override void setFontColor(int color)
		{
			fontColor = color;
		}

		//
		// Set margins.
		//
		public override void setMargin(int leftMargin, int rightMargin, int topMargin, int bottomMargin)
		{
			this.leftMargin = leftMargin;
			this.rightMargin = rightMargin;
			this.topMargin = topMargin;
			this.bottomMargin = bottomMargin;
			invalidate();
		}

		//
		// Set width.
		//
		public override void setWidth(int width)
		{
			explicitWidth = width;
			// A positive width also becomes the wrap width, and setMaxWidth sets maxLines to
			// int.MaxValue as well; zero or negative returns maxWidth to Unset so the default
			// applies.
			if (width <= 0)
			{
				setMaxWidth(Unset);
			}
			else
			{
				setMaxWidth(width);
			}
		}

		//
		// Set height.
		//
		public override void setHeight(int height)
		{
			// Height does not feed the layout, so the cache is kept.
			explicitHeight = height;
		}

		//
		// Set truncate.
		//
		public override void setTruncate(int maxWidth, int maxLines)
		{
			this.maxWidth = maxWidth;
			this.maxLines = maxLines;
			invalidate();
		}

		//
		// Get font.
		//
		internal override string getFont()
		{
			return (fontIndex == Unset) ? getDefault().getFont() : fontName;
		}

		//
		// Get font index.
		//
		internal override int getFontIndex()
		{
			return (fontIndex == Unset) ? getDefault().getFontIndex() : fontIndex;
		}

		//
		// Get font height.
		//
		internal override double getFontHeight()
		{
			if (fontWidth == UnsetValue)
				return getDefault().getFontHeight();
			// A zero or negative height takes the width and vice versa, so setFontSize(10, 0)
			// gives a 10 by 10 font.
			return (fontHeight > 0) ? fontHeight : fontWidth;
		}

		//
		// Get font width.
		//
		internal override double getFontWidth()
		{
			if (fontWidth == UnsetValue)
				return getDefault().getFontWidth();
			return (fontWidth > 0) ? fontWidth : fontHeight;
		}

		//
		// Get text angle.
		//
		internal override double getTextAngle()
		{
			return (fontAngle == UnsetValue) ? getDefault().getTextAngle() : fontAngle;
		}

		//
		// Should text be laid out vertically?
		//
		internal bool IsVertical()
		{
			return (fontAngle == UnsetValue) ? getDefault().IsVertical() : vertical;
		}

		//
		// Get font color.
		//
		internal override int getTextColor()
		{
			return (fontColor == -3) ? getDefault().getTextColor() : fontColor;
		}

		//
		// Get alignment.
		//
		internal int GetAlignment()
		{
			return (alignment == Unset) ? getDefault().GetAlignment() : alignment;
		}

		//
		// Get maximum width.
		//
		internal virtual int getMaxWidth()
		{
			return (maxWidth == Unset) ? getDefault().getMaxWidth() : maxWidth;
		}

		//
		// Get maximum number of lines.
		//
		internal int GetMaxLines()
		{
			return (maxLines == Unset) ? getDefault().GetMaxLines() : maxLines;
		}

		//
		// Get border color.
		//
		internal int GetEdgeColor()
		{
			// -1 resolves to the fill color, so the border matches the background.
			int color = (edgeColor == -3) ? getDefault().GetEdgeColor() : edgeColor;
			return (color == -1) ? GetFillColor() : color;
		}

		//
		// Get fill color.
		//
		internal int GetFillColor()
		{
			return (fillColor == -3) ? getDefault().GetFillColor() : fillColor;
		}

		//
		// Get raised effect.
		//
		internal override int getRaisedEffect()
		{
			return (raisedEffect == Unset) ? getDefault().getRaisedEffect() : raisedEffect;
		}

		//
		// Get left margin.
		//
		internal int GetLeftMargin()
		{
			return (leftMargin == Unset) ? getDefault().GetLeftMargin() : leftMargin;
		}

		//
		// Get right margin.
		//
		internal int GetRightMargin()
		{
			return (rightMargin == Unset) ? getDefault().GetRightMargin() : rightMargin;
		}

		//
		// Get top margin.
		//
		internal int GetTopMargin()
		{
			return (topMargin == Unset) ? getDefault().GetTopMargin() : topMargin;
		}

		//
		// Get bottom margin.
		//
		internal int GetBottomMargin()
		{
			return (bottomMargin == Unset) ? getDefault().GetBottomMargin() : bottomMargin;
		}

		//
		// Get x position.
		//
		internal int GetPosX()
		{
			return (posX == Unset) ? getDefault().GetPosX() : posX;
		}

		//
		// Get y position.
		//
		internal int GetPosY()
		{
			return (posY == Unset) ? getDefault().GetPosY() : posY;
		}

		//
		// Get width.
		//
		internal int GetExplicitWidth()
		{
			return (explicitWidth == Unset) ? getDefault().GetExplicitWidth() : explicitWidth;
		}

		//
		// Get height.
		//
		internal int GetExplicitHeight()
		{
			return (explicitHeight == Unset) ? getDefault().GetExplicitHeight() : explicitHeight;
		}

		//
		// Get text.
		//
		internal virtual string getText()
		{
			return text;
		}

		//
		// Get the x coordinate of the top-left corner.
		//
		// Returns the x coordinate.
		//
		public override int getLeftX()
		{
			int x = offsetX + GetPosX();
			if (!IsEmpty() && (drawArea != null))
			{
				// The position is an anchor shifted by alignment, unless an explicit width is set
				// and no offset alignment is given, when it is the left edge. Empty text or a
				// missing DrawArea skips the shift.
				if (offsetAlignment != -1 || GetExplicitWidth() <= 0)
					x -= DrawArea.AlignOffsetX(getWidth(), (offsetAlignment != -1) ? offsetAlignment : GetAlignment());
			}
			return x;
		}

		public override int getTopY()
		{
			int y = offsetY + GetPosY();
			if (!IsEmpty() && (drawArea != null))
			{
				if (offsetAlignment != -1 || GetExplicitHeight() <= 0)
					y -= DrawArea.AlignOffsetY(getHeight(), (offsetAlignment != -1) ? offsetAlignment : GetAlignment());
			}
			return y;
		}

		//
		// Get the text width.
		//
		// Returns the text width.
		//
		public override int getWidth()
		{
			int width = GetExplicitWidth();
			// An explicit positive width wins; otherwise it is the measured text plus adjusted
			// margins. IsEmpty is false only with a DrawArea, so GetTextLayout has one to build
			// from.
			if (width > 0)
				return width;
			else if (IsEmpty())
				return 0;
			else
				return GetTextLayout().getWidth() + GetAdjustedLeftMargin() + GetAdjustedRightMargin();
		}

		//
		// Get the text height.
		//
		// Returns the text height.
		//
		public override int getHeight()
		{
			int height = GetExplicitHeight();
			if (height > 0)
				return height;
			else if (IsEmpty())
				return 0;
			else
				return GetTextLayout().getHeight() + GetAdjustedTopMargin() + GetAdjustedBottomMargin();
		}

		//
		// Get image map.
		//
		// offsetX - the x offset of the the link area.
		// offsetY - the y offset of the the link area.
		//
		public override string getImageCoor(int offsetX, int offsetY)
		{
			return ImageMapUtil.a(GetImageCorners(), offsetX, offsetY);
		}

		internal int[] GetImageCorners()
		{
			int width = getWidth();
			int height = getHeight();
			// Returns null for a zero-size box; otherwise four values for an upright rectangle or
			// eight for a rotated one.
			if ((width <= 0) || (height <= 0))
				return null;

			double angle = getTextAngle();
			// Angles whose remainder by 90 lies outside 10..80, and empty text, use the
			// axis-aligned box with inclusive right and bottom edges.
			if (!MathUtil.IsBetween(10, angle % 90, 80) || IsEmpty())
			{
				int boxLeft = getLeftX();
				int boxTop = getTopY();
				return new int[] {boxLeft, boxTop, boxLeft + width - 1, boxTop + height - 1};
			}

			// Rotated Text
			double radians = MathUtil.toRadians(angle);
			double cos = System.Math.Cos(radians);
			double sin = System.Math.Sin(radians);
			int left = GetAdjustedLeftMargin();
			int right = GetAdjustedRightMargin();
			int top = GetAdjustedTopMargin();
			int bottom = GetAdjustedBottomMargin();
			TTFText layout = GetTextLayout();
			int textWidth = layout.getWidth();
			int textHeight = layout.getHeight();
			// textX and textY are the top-left of the text area inside the margins, offset by
			// alignment within the space the text leaves.
			int textX = getLeftX() + left + DrawArea.AlignOffsetX(getWidth() - left - right - textWidth, GetAlignment());
			int textY = getTopY() + top + DrawArea.AlignOffsetY(getHeight() - top - bottom - textHeight, GetAlignment());
			int lineWidth = layout.getLineWidth();
			double lineSin = System.Math.Abs(lineWidth * sin);
			double lineCos = System.Math.Abs(lineWidth * cos);
			double dx0;
			double dy0;
			double dx1;
			double dy1;
			// Each quadrant places the first two corners of the rotated text using lineWidth
			// projected on each axis; the last two corners mirror them from the opposite side of
			// the text area.
			if (MathUtil.IsBetween(0, angle, 90))
			{
				dx0 = 0;
				dy0 = lineSin;
				dx1 = lineCos;
				dy1 = 0;
			}
			else if (MathUtil.IsBetween(90, angle, 180))
			{
				dx0 = lineCos;
				dy0 = textHeight;
				dx1 = 0;
				dy1 = textHeight - lineSin;
			}
			else if (MathUtil.IsBetween(180, angle, 270))
			{
				dx0 = textWidth;
				dy0 = textHeight - lineSin;
				dx1 = textWidth - lineCos;
				dy1 = textHeight;
			}
			else
			{
				dx0 = textWidth - lineCos;
				dy0 = 0;
				dx1 = textWidth;
				dy1 = lineSin;
			}
			// Corners follow the text's own top-left, top-right, bottom-right, bottom-left order,
			// each pushed outward by the margins along the rotated axes.
			return new int[] {
				(int) MathUtil.Round(textX - left * cos - top * sin + dx0),
				(int) MathUtil.Round(textY + left * sin - top * cos + dy0),
				(int) MathUtil.Round(textX + right * cos - top * sin + dx1),
				(int) MathUtil.Round(textY - right * sin - top * cos + dy1),
				(int) MathUtil.Round(textX + right * cos + bottom * sin + textWidth - dx0),
				(int) MathUtil.Round(textY - right * sin + bottom * cos + textHeight - dy0),
				(int) MathUtil.Round(textX - left * cos + bottom * sin + textWidth - dx1),
				(int) MathUtil.Round(textY + left * sin + bottom * cos + textHeight - dy1)
			};
		}

		//
		// Paint the text box on the drawing destination at the specified location.
		//
		// drawArea - the DrawArea object representing the drawing destination
		// x - the x coordinate.
		// y - the y coordinate.
		//
		internal override void paint(DrawArea d, int x, int y)
		{
			// A box built without a DrawArea adopts the first one it is painted on, which lets
			// GetTextLayout build the layout.
			if (drawArea == null)
				drawArea = d;
			if (IsEmpty())
			{
				int boxWidth = GetExplicitWidth();
				int boxHeight = GetExplicitHeight();
				// With no text, a box is drawn only when both explicit dimensions are positive.
				if ((boxWidth > 0) && (boxHeight > 0))
					paintBox(d, x + getLeftX(), y + getTopY(), boxWidth, boxHeight);
			}
			else
			{
				int left = getLeftX();
				int top = getTopY();
				int width = getWidth();
				int height = getHeight();
				// Text sits inside the margins, offset by alignment within the remaining width and
				// height; x and y shift the whole drawing.
				int textX = left + GetAdjustedLeftMargin() + DrawArea.AlignOffsetX(width - GetAdjustedLeftMargin() - GetAdjustedRightMargin(), GetAlignment());
				int textY = top + GetAdjustedTopMargin() + DrawArea.AlignOffsetY(height - GetAdjustedTopMargin() - GetAdjustedBottomMargin(), GetAlignment());
				paintBox(d, x + left, y + top, width, height);
				GetTextLayout().draw(x + textX, y + textY, getTextColor(), GetAlignment());
			}
		}

		internal void PaintAligned(DrawArea area, int align)
		{
			// Alignment is swapped in for one paint and restored; the cached layout is reused
			// since alignment does not invalidate it.
			int previous = alignment;
			alignment = align;
			this.paint(area);
			alignment = previous;
		}

		//
		// Compute the adjusted top margin.
		//
		private int GetAdjustedTopMargin()
		{
			// The second argument is the side's clockwise index: 0 top, 1 right, 2 bottom, 3 left;
			// getAdjustedMargin adds the text rotation to it.
			return getAdjustedMargin(GetTopMargin(), 0);
		}

		//
		// Compute the adjusted right margin.
		//
		private int GetAdjustedRightMargin()
		{
			return getAdjustedMargin(GetRightMargin(), 1);
		}

		//
		// Compute the adjusted bottom margin.
		//
		private int GetAdjustedBottomMargin()
		{
			return getAdjustedMargin(GetBottomMargin(), 2);
		}

		//
		// Compute the adjusted left margin.
		//
		private int GetAdjustedLeftMargin()
		{
			return getAdjustedMargin(GetLeftMargin(), 3);
		}

		//
		// Compute the default margin
		//
		internal override int getDefaultMargin()
		{
			// Average of the four automatic side margins, used for text far from a right angle.
			return (GetMarginForIndex(0) + GetMarginForIndex(1) + GetMarginForIndex(2) + GetMarginForIndex(3)) / 4;
		}

		//
		// Compute the adjusted margin for background raised effect.
		//
		internal override int getRaisedMargin(int r)
		{
			// Raised level 0 needs no extra margin; any other level r needs r + 1, e.g. 3 gives 4.
			return (r == 0) ? 0 : r + 1;
		}

		//
		// Draw the box.
		//
		internal virtual void paintBox(DrawArea d, int leftX, int topY, int width, int height)
		{
			// Right and bottom are inclusive, hence the minus one.
			PaintWithEdge(d, leftX, topY, leftX + width - 1, topY + height - 1, GetEdgeColor(), GetFillColor(), getRaisedEffect(), false);
		}

		//
		// Initialize the internal TTFText object when it is first accessed
		//
		private TTFText GetTextLayout()
		{
			if ((textLayout == null) && (drawArea != null))
				textLayout = drawArea.TextLayout(getText(), getFont(), getFontIndex(), getFontHeight(), getFontWidth(), getTextAngle(), IsVertical(), System.Math.Max(1, getMaxWidth() - GetAdjustedLeftMargin() - GetAdjustedRightMargin()), GetMaxLines());
			return textLayout;
		}

		//
		// Test if there is no text to draw
		//
		internal bool IsEmpty()
		{
			// Without a DrawArea there is nothing to measure, so the box counts as empty.
			return MathUtil.IsNullOrEmpty(getText()) || (drawArea == null);
		}

		//
		// Force a re-compute on the internal TTFText object on next access
		//
		internal virtual void invalidate()
		{
			// The next GetTextLayout call rebuilds the layout from current settings.
			textLayout = null;
		}
	}

}
