using System;
using System.Drawing.Text;
using System.Drawing.Drawing2D;

namespace ChartDirector.Internal
{
	// Enhanced font state
	internal class TextState : ICloneable
	{
		internal TextState parentState; // The previous state variable
		private String text;
		private int index;

		// Fields in font and text styles
		private String fontName;
		private int fontStyle;
		private double fontHeight;
		private double fontWidth;
		internal FontNode font;

		// fields in font and mark styles
		internal int color, bgColor;
		internal int underline, layer, advance, advanceTo, xOffset, yOffset;
		internal bool hasCombining; // whether the last character stepped in is complex text

		internal TextState(String name, int style, double height, double width, int layer)
		{
			parentState = null;

			fontName = name;
			fontStyle = style;
			fontHeight = height;
			this.fontWidth = width;
			this.font = null;
			this.layer = layer;

			this.color = -1;
			this.bgColor = unchecked((int)0xff000000);
			this.underline = 0;

			this.advance = this.advanceTo = this.xOffset = this.yOffset = 0; // advance and offsets
			hasCombining = false;
		}

		// Copy of the current state
		public object Clone()
		{
			return MemberwiseClone();
		}

		// push the current font state
		private void PushState()
		{
			parentState = (TextState)Clone();
		}

		// pop font states
		private void PopState()
		{
			if(parentState == null)
				return;

			fontName = parentState.fontName;
			fontStyle = parentState.fontStyle;
			fontHeight = parentState.fontHeight;
			this.fontWidth = parentState.fontWidth;
			this.font = parentState.font;

			this.color = parentState.color;
			this.bgColor = parentState.bgColor;
			this.underline = parentState.underline;
			this.layer = parentState.layer;

			this.advance = parentState.advance; this.advanceTo = parentState.advanceTo; this.xOffset = parentState.xOffset; this.yOffset = parentState.yOffset;
			parentState = parentState.parentState;
		}

		//
		// Subscript and superscript atttributes
		//
		private int ShrinkForScript()
		{
			//the subscript/superscrips glyphs are about 2/3 of of normal glyphs
			fontHeight *= 0.6666666666666666;
			if(fontHeight >= 7) 
				fontHeight = (long)MathUtil.Round(fontHeight);
			else
				fontHeight = ((long)MathUtil.Round(fontHeight * 2.0)) / 2.0;

			this.fontWidth *= 0.6666666666666666;
			if(this.fontWidth >= 7)
				this.fontWidth = (long)MathUtil.Round(this.fontWidth);
			else
				this.fontWidth = ((long)MathUtil.Round(this.fontWidth * 2.0)) / 2.0;
			this.font = null;
			return (int)MathUtil.Round(((fontHeight <= 0) ? this.fontWidth : fontHeight) * 0.4);
		}

		//
		// Prepare to step through a string from start-index
		//
		internal void SetText(String value)
		{
			text = value;
			index = 0;
			hasCombining = false;
		}

		//
		// Step through a formatted string. At each step, extract a character or an enhanced font
		// sequence starting with "<*". Then process any enhanced font sequence found. If a character is
		// found. return it. Otherwise return null.
		//
		internal String NextToken()
		{
			if((null == text) || (index >= text.Length))
				return null;

			while((index + 1 < text.Length) && ((int)'<' == text[index]) && ((int)'*' == text[index + 1]))
				ParseFontSequence(); // is an enhanced font charcter

			if(index >= text.Length)
				return null; // end of string

			String token = System.Globalization.StringInfo.GetNextTextElement(text,index);
			if(MathUtil.IsNullOrEmpty(token))
				return text[index++] + ""; // ascii charcter

			if(("<" == token) && (index + 2 < text.Length) && ((int)'<' == text[index + 1]) && ((int)'*' == text[index + 2]))
				++index; // opening "<<*" is a single "<*", as "<<" escapes "<".

			index += token.Length;
			if(index < text.Length && text[index] == '\u0E33') // Thai diacritcs - put this and the preceeding character into the same glyph
			{ 
				token += text[index++] + "";
			}
			else if(MathUtil.IsBetween('\u0590', (int)(token[token.Length - 1]), '\u08ff')) // some right-to-left-scripts must have diacritics
			{ 
				hasCombining = true; // the last character is complex text
				while(index < text.Length && MathUtil.IsBetween('\u0590', (int)(text[index]), '\u08ff')) // add any following diacritics
				{
					token += text[index++] + "";
				}
			}
			return token;
		}

		//
		// Get the font to use
		//
		internal FontNode GetFont(DrawArea area)
		{
			if(null == this.font)
				this.font = ((fontHeight <= 0) ? null : FontLoader.openFont(area.ResolveFontName(fontName), fontStyle, fontHeight, this.fontWidth));

			return this.font;
		}

		//
		// Look for a enhanced font sequence starting at 'index'. On return 'index' is the index to the
		// sequence immediately after the enhanced font sequence. If there is no enhanced font sequence
		// at all, do nothing.
		//
		private void ParseFontSequence()
		{
			int start = index + 2; // skip "<*"
			int end = text.IndexOf("*>", start);
			if(-1 == end)
				index = end = text.Length; // no closing "*>"
			else
				index = end + 2; // skip the closing "*>"


			// Process the enhanced font if there is any
			AttributeParser parser = new AttributeParser(text.Substring(start, end - start));
			while(parser.ReadPair())
			{
				String key = parser.Key().Trim().ToLower();
				String value = parser.Value().Trim();

				if(key.Equals("color"))
					this.color = MathUtil.ParseLeadingInt(value,16);
				else if(key.Equals("bgcolor"))
					this.bgColor = MathUtil.ParseLeadingInt(value,16);
				else if(key.Equals("size"))
				{
					fontHeight = MathUtil.ParseLeadingDouble(value);
					this.fontWidth = 0;
					this.font = null;
				}
				else if(key.Equals("height"))
				{
					fontHeight = MathUtil.ParseLeadingDouble(value);
					this.font = null;
				}
				else if(key.Equals("width"))
				{
					this.fontWidth = MathUtil.ParseLeadingDouble(value);
					this.font = null;
				}
				else if(key.Equals("font"))
				{
					// push the font state
					this.PushState();

					if(value.Length > 0)
					{
						fontName = value;
						font = null;
					}
				}
				else if(key.Equals("/font"))
				{
					// pop the font state
					this.PopState();
				}
				else if(key.Equals("underline"))
					underline = MathUtil.ParseLeadingInt(value,0);
				else if(key.Equals("advance"))
					advance = MathUtil.ParseLeadingInt(value,0);
				else if(key.Equals("advanceto"))
					advanceTo = MathUtil.ParseLeadingInt(value,0);
				else if(key.Equals("xoffset"))
					this.xOffset = MathUtil.ParseLeadingInt(value,0);
				else if(key.Equals("yoffset"))
					this.yOffset = MathUtil.ParseLeadingInt(value,0);
				else if(key.Equals("sub"))
					yOffset = -ShrinkForScript();
				else if(key.Equals("super"))
					yOffset = +ShrinkForScript();
			}
		}

	}
}
