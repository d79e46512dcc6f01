using ChartDirector.Internal;

namespace ChartDirector
{

	public abstract class TextBox : Box
	{
		//
		// Make a copy
		//
		internal abstract TextBox makeCopy();

		public abstract void setText(string text);
		public abstract void setAlignment(int a);
		public abstract void setFontStyle(string font, int fontIndex);
		public abstract void setFontSize(double fontHeight, double fontWidth);
		public abstract void setFontAngle(double angle, bool vertical);
		public abstract void setFontColor(int color);
		public abstract void setMargin(int leftMargin, int rightMargin, int topMargin, int bottomMargin);
		public abstract void setWidth(int width);
		public abstract void setHeight(int height);
		public abstract void setTruncate(int maxWidth, int maxLines);

		//
		// Set font.
		//
		public virtual void setFontStyle(string font)
		{
			setFontStyle(font, 0);
		}

		//
		// Set font height.
		//
		public virtual void setFontSize(double fontHeight)
		{
			setFontSize(fontHeight, 0);
		}

		//
		// Set font angle.
		//
		public virtual void setFontAngle(double angle)
		{
			setFontAngle(angle, false);
		}

		//
		// Set margins.
		//
		public virtual void setMargin2(int leftMargin, int rightMargin, int topMargin, int bottomMargin)
		{
			setMargin(leftMargin, rightMargin, topMargin, bottomMargin);
		}

		//
		// Set margins.
		//
		public virtual void setMargin(int m)
		{
			setMargin(m, m, m, m);
		}

		//
		// Set maxWidth.
		//
		public virtual void setMaxWidth(int maxWidth)
		{
			setTruncate(maxWidth, int.MaxValue);
		}

		//
		// Set max width & line.
		//
		public virtual void setTruncate(int maxWidth)
		{
			setTruncate(maxWidth, 1);
		}

		//
		// Get font.
		//
		internal abstract string getFont();

		//
		// Get font index.
		//
		internal abstract int getFontIndex();

		//
		// Get font height.
		//
		internal abstract double getFontHeight();

		//
		// Get font width.
		//
		internal abstract double getFontWidth();

		//
		// Get font color.
		//
		internal abstract int getTextColor();

		//
		// Get text angle.
		//
		internal abstract double getTextAngle();

		//
		// Get raised effect.
		//
		internal abstract int getRaisedEffect();

		internal override void paint(DrawArea d)
		{
			this.paint(d, 0, 0);
		}

		//
		// Paint the text box on the drawing destination at the specified location.
		//
		// drawArea - the DrawArea object representing the drawing destination
		// x - the x coordinate.
		// y - the y coordinate.
		//
		internal abstract void paint(DrawArea d, int x, int y);

		//
		// Compute the adjusted margin for a given margin the text rotation and clock wise index
		//
		// givenMargin - the margin as specified
		// positionIndex - the clock wise index
		//
		internal virtual int getAdjustedMargin(int givenMargin, int clockWiseIndex)
		{
			if (givenMargin >= 0)
				return givenMargin;

			int bgColor = getRaisedEffect();
			// the sign of the raised effect gives its direction
			int dir = MathUtil.Sign((double)bgColor);
			bgColor = System.Math.Abs(bgColor);
			// lower 12 bits amount contain the raised effect level
			int raisedLevel = bgColor & 0xFFF;
			bool needAdjustment = ((bgColor & 0x1000) == 0);

			// amount of _extra margin required for the raised effect
			int extraMargin = 0;
			if (needAdjustment)
			{
				if (ChartDirector.Chart.isFlatLighting(bgColor))
					extraMargin = System.Math.Max(0, (dir * raisedLevel) - 1);
				else
					extraMargin = getRaisedMargin(raisedLevel);
			}

			// rotation angle in clockwise increments of 90 degrees
			double angle = getTextAngle();
			int cwiseIncr = ((int)angle + 45) / 90;

			// Non right angle texts use oversized default margins as the margins depend on
			// the text dimensions and can be hard to compute.
			if (System.Math.Abs(cwiseIncr * 90 - angle) > 15)
				return getDefaultMargin() + extraMargin;

			// determine % of font horizontal and vertical height to uses for margins
			if (needAdjustment)
				return GetMarginForIndex(clockWiseIndex + cwiseIncr) + extraMargin;
			else
				return GetLargeMarginForIndex(clockWiseIndex + cwiseIncr);
		}

		internal int GetMarginForIndex(int index)
		{
			switch (index % 4)
			{
			case 0:
				return (int)getFontHeight() / 12 + 1;
			case 2:
				return (int)getFontHeight() / 12;
			case 1:
				return ((int)getFontWidth() + 2) / 4;
			default:
				return ((int)getFontWidth() + 2) / 4 + 1;
			}
		}

		private int GetLargeMarginForIndex(int index)
		{
			switch (index % 4)
			{
			case 0:
				return ((int)getFontHeight() + 4) / 6 + 2;
			case 2:
				return ((int)getFontHeight() + 4) / 6 + 1;
			case 1:
				return ((int)getFontWidth() + 1) / 2 + 2;
			default:
				return ((int)getFontWidth() + 1) / 2 + 3;
			}
		}

		//
		// Compute the default margin
		//
		internal abstract int getDefaultMargin();

		//
		// Compute the adjusted margin for background raised effect.
		//
		internal abstract int getRaisedMargin(int r);

		protected TextBox()
		{
		}
	}
}
