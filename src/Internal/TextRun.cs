/*
 * Holds a text string with its font and the glyph resolved for it, and works out the run's extent
 * from either that glyph or its offset and limit. GetGlyphShape picks a shape level from the first
 * character.
 */
using System;

namespace ChartDirector.Internal
{
	internal class TextRun
	{
		internal string Text;
		internal FontNode Font;
		internal int FontSize;
		internal TextFontInfo CurrentGlyph;
		internal int Left;
		internal int Top;
		internal int Width;
		internal int PaddingLeft;
		internal int PaddingRight;
		internal int PaddingTop;
		internal double X;
		internal double Y;
		internal double Right;
		internal double Bottom;
		internal int Offset;
		internal int Limit;

		/// <summary>
		/// Left, Top and Width are seeded from the font's fontId, ascender and descender, or 0
		/// without a font.
		/// </summary>
		internal TextRun(string text, FontNode font, int fontSize, int paddingLeft, int paddingRight, int paddingTop,
			int offset, int limit)
		{
			Left = (font == null) ? 0 : font.fontId;
			Top = (font == null) ? 0 : font.ascender;
			Width = ((font == null) ? 0 : font.descender) - Left;
			Text = MathUtil.IsNullOrEmpty(text) ? "\0" : text;
			Font = font;
			FontSize = fontSize;
			CurrentGlyph = null;
			// SetText runs before Offset and Limit are assigned, so the constructor's values
			// replace the zeros it may set.
			SetText(text);
			PaddingLeft = paddingLeft;
			PaddingRight = paddingRight;
			PaddingTop = paddingTop;
			Offset = offset;
			Limit = limit;
		}

		internal void SetText(string text)
		{
			if (Font != null && text != null && text.Length > 0)
			{
				Text = text;
				if (CurrentGlyph == null)
				{
					Offset = 0;
					Limit = 0;
				}
				// A text that resolves to no glyph falls back to the glyph for "\0".
				if ((CurrentGlyph = Font.resolveFont(text, FontSize)) == null)
					CurrentGlyph = Font.resolveFont("\0", FontSize);
			}
		}

		internal void PositionAt(int lineWidth, double x, double y)
		{
			if (CurrentGlyph != null)
			{
				X = x;
				Y = y;
				Right = x + CurrentGlyph.FontSize;
				Bottom = y + CurrentGlyph.Offset;
				return;
			}
			// Without a glyph the extent comes from the offset and limit. For example, x 10, y 5,
			// Offset 4, Limit 20 and lineWidth 8 give Right max(14, 12) = 14 and Bottom min(1,
			// -20) = -20.
			X = x;
			Y = y;
			Right = Offset + x;
			Bottom = y - Offset;
			Right = Math.Max(Right, (double)(Limit - lineWidth));
			Bottom = Math.Min(Bottom, (double)(-Limit));
		}

		internal Level GetGlyphShape()
		{
			if (CurrentGlyph == null)
				return Level.Level0;
			return GlyphShapes.GetShape(Text[0]);
		}
	}
}
