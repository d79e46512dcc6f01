namespace ChartDirector.Internal
{
	internal class TemplateParser
	{
		////////////////////////////////////////////////////////////////////////
		// Flags for encoding
		////////////////////////////////////////////////////////////////////////
		internal const int HtmlEscape = 0x0001;		// HTML encoding generic
		internal const int UrlEscape = 0x0002;		// encoding for URLs
		internal const int ScanAhead = 0x0004;		// allows old style "&name&" fields
		internal const int JsEscape = 0x0008;		// mode for encoding Javascript strings

		////////////////////////////////////////////////////////////////////////
		// instance variables
		////////////////////////////////////////////////////////////////////////
		private string text;			// the expression string
		private int encodingFlags;		// the encoding mode
		private bool stripMarkup;		// whether to remove "<*...*>" markup from inserted values
		private int tagStart;			// start index of the variable
		private int nextIndex;			// start index of the next variable
		private string fillString;		// fill string of current variable
		private bool inExpression;		// whether we are inside a "{=" and "}" expression

		////////////////////////////////////////////////////////////////////////
		// Constructs a parser object
		////////////////////////////////////////////////////////////////////////
		internal TemplateParser(string text, int flags)
		{
			this.Reset(text, flags);
		}

		////////////////////////////////////////////////////////////////////////
		// Resets the parser object to use new parameters
		////////////////////////////////////////////////////////////////////////
		internal void Reset(string text, int flags)
		{
			// reset the instance variables
			this.text = (text == null ? "" : text);
			this.encodingFlags = flags;
			this.tagStart = 0;
			this.nextIndex = 0;
			this.stripMarkup = (flags & HtmlEscape) != 0 || (flags & UrlEscape) != 0 || (flags & JsEscape) != 0;
			this.fillString = null;
			this.inExpression = false;

			// compat with old versions - if URLs start with Javascript, it means Javascript is always encoded
			if ((flags & UrlEscape) != 0 && this.text.Length >= 11 && this.text.Substring(0, 11).ToLower().Equals("javascript:"))
			{
				this.encodingFlags = (flags & ~UrlEscape) | HtmlEscape;
			}
		}

		////////////////////////////////////////////////////////////////////////
		// Finds the next "&" delimiter.
		////////////////////////////////////////////////////////////////////////
		private int FindAmpersandTag(int startIndex)
		{
			int first;	// index of the nearest "&" delimiter

			// find the next "&"
			first = MathUtil.a(this.text, '&', startIndex);
			if (first == -1 || first + 1 >= this.text.Length)
				return -1;

			// must have another "&"
			int second = MathUtil.a(this.text, '&', first + 1);
			if (second == -1)
				return -1;

			// there must be no "{" between the two "&"
			int brace = MathUtil.a(this.text, '{', first + 1);
			if (brace != -1 && brace < second)
				return -1;

			return first;
		}

		////////////////////////////////////////////////////////////////////////
		// Gets next label
		////////////////////////////////////////////////////////////////////////
		private string NextTag()
		{
			// return null at end
			if (this.nextIndex == -1) return null;

			char endDelimiter;	// the end delimiter
			int barIndex;		// the '|' index inside the "{" and "}"
			int markerIndex;	// next variable name marker index

			// Next variable can start at either '{' or '&' (if old format is allowed)
			// Depending on the relative location of '{' and '&', the next variable can start with either.
			// However, labels "{=" representing expression cannot start with '&'.
			for (;;)
			{
				this.tagStart = MathUtil.a(this.text, '{', this.nextIndex);
				if (this.tagStart == -1)
				{
				if ((this.encodingFlags & TemplateParser.ScanAhead) != 0) this.tagStart = this.FindAmpersandTag(nextIndex);
				}
                else if ((this.encodingFlags & TemplateParser.ScanAhead) != 0)
                {
                    int ampIndex = this.FindAmpersandTag(this.nextIndex);
                    if (ampIndex != -1) this.tagStart = System.Math.Min(this.tagStart, ampIndex);
                }

				// check for end condition - no (more) tag
				if ((this.tagStart == -1) || (this.tagStart >= this.text.Length - 1))
				{
					this.inExpression = false;
					this.nextIndex = -1;
					return null;
				}

				// turn off expression flag when encountering a new "{"
				if (this.inExpression && (MathUtil.a(this.text, '}', this.nextIndex) < this.tagStart))
					this.inExpression = false;

				// get the first non-blank character after the start and check if it is "=" (expression marker). We need to
                // skip blanks as they may be inserted after "{" by BaseChart.setNumberFormat.
				markerIndex = MathUtil.b(this.text, this.tagStart + 1);
				if ((markerIndex == -1) || (this.text[markerIndex] != '='))
					break;

                // Remove the blank
                if (markerIndex != this.tagStart + 1)
                {
                    System.Text.StringBuilder buffer = new System.Text.StringBuilder(this.text);
                    buffer[this.tagStart + 1] = '=';
                    buffer[markerIndex] = ' ';
                    this.text = buffer.ToString();
                }

				// This is an expression - skip it and mark the flag
				this.inExpression = true;
				this.nextIndex = this.tagStart + 1;		// advance to before "="
			}

			// find out how the field is delimitered - using "{" to "}", or using "&" to "&"
			endDelimiter = (this.text[this.tagStart] == '{') ? '}' : '&';
			this.nextIndex = MathUtil.a(this.text, endDelimiter, this.tagStart + 1);
			if (this.nextIndex == -1) return null;

			// get the position of "|", if any
			barIndex = MathUtil.a(this.text, '|', this.tagStart);
			if ((barIndex == -1) || (barIndex > this.nextIndex))
				barIndex = this.nextIndex;

			// if there is no fill string, this.fillString is null
			if (this.nextIndex > barIndex + 1)
			{
				this.fillString = this.text.Substring(barIndex + 1, (this.nextIndex - (barIndex + 1)));

				// if there is an expression and fill string, we append an
				// expression related escape symbol (0x0001) to this.fillString so
				// subclass implementation can know this.fillString is not a user fill string,
				// but is based on some expression
				if (this.inExpression) this.fillString = "\x0001" + this.fillString;
			}
			else
			{
				this.fillString = this.inExpression ? "\x0001" : null;
			}

			// this.nextIndex is left as the next delimiter. Advance to next so next
			// propagation does not end up with the same result
			if (this.nextIndex >= this.text.Length - 1)
				this.nextIndex = -1;
			else
				++this.nextIndex;

			if (barIndex > this.tagStart + 1)
				return this.text.Substring(this.tagStart + 1, (barIndex - (this.tagStart + 1)));

			return null;
		}

		////////////////////////////////////////////////////////////////////////
		// Encoding the input string
		////////////////////////////////////////////////////////////////////////
		internal static string EncodeChars(string source, string charsToEncode, int encoding)
		{
			// the index in source of the first character to be encoded
			int pos = MathUtil.a(source, 0, charsToEncode);
			if (pos == -1) return source;

			// A StringBuilder object will be used to build the encoded string
			System.Text.StringBuilder buffer = new System.Text.StringBuilder();

			// the first segment of source (the segment that has not been encoded)
			int segmentStart = 0;

			// continue encoding until all occurrences of characters in charsToEncode are encoded
			while (pos != -1)
			{
				// append the unencoded segment to the buffer
				buffer.Append(source.Substring(segmentStart, (pos - segmentStart)));

				// the character to be encoded
				int ch = source[pos];

				// encode the character
				switch (encoding)
				{
				case 0:
					// convert the character to decimal
					buffer.Append('&');
					buffer.Append('#');
					buffer.Append(System.Convert.ToString(ch));
					buffer.Append(';');
					break;

				case 1:
					// convert the character to hexadecimal
					buffer.Append('%');
					if (ch < 16) buffer.Append('0');
					buffer.Append(System.Convert.ToString(ch, 16));
					break;

				case 2:
					// escaped quotes for Javascript
					buffer.Append('\\');
					buffer.Append((char)(ch == '\n' ? 'n' : ch));
					break;
				}

				// next segment to start from
				segmentStart = pos + 1;

				// find next character to be encoded
				pos = MathUtil.a(source, segmentStart, charsToEncode);
			}

			// append the last unmatched segment to the buffer
			buffer.Append(source.Substring(segmentStart));

			return buffer.ToString();
		}

		////////////////////////////////////////////////////////////////////////
		// Gets and return next label
		////////////////////////////////////////////////////////////////////////
		internal string NextDirective()
		{
			string name = this.NextTag();

			// Skip formatting labels
			while((name != null) && (this.fillString == null))
			{
				if (name.Equals("escape_html"))
				{
					this.encodingFlags |= TemplateParser.HtmlEscape;
				}
                else if (name.Equals("noescape_html"))
                {
                    this.encodingFlags &= ~TemplateParser.HtmlEscape;
                    this.encodingFlags &= ~TemplateParser.JsEscape;
                }
                else if (name.Equals("escape_url"))
                {
                    this.encodingFlags |= TemplateParser.UrlEscape;
                }
                else if (name.Equals("noescape_url"))
                {
                    this.encodingFlags &= ~TemplateParser.UrlEscape;
                }
                else if (name.Equals("escape_cdml"))
                {
                    this.stripMarkup = false;
                }
                else if (name.Equals("noescape_cdml"))
                {
                    this.stripMarkup = true;
                }
                else if (name.Equals("escape_js"))
                {
                    this.encodingFlags |= TemplateParser.JsEscape;
                }
                else if (name.Equals("noescape_js"))
                {
                    this.encodingFlags &= ~TemplateParser.JsEscape;
                }
				else
				{
					break;
				}

				// remove the formatting label from the text
				this.ReplaceCurrentTag(null);

				name = this.NextTag();
			}

			return name;
		}

		////////////////////////////////////////////////////////////////////////
		// returns the fill string of the current variable
		////////////////////////////////////////////////////////////////////////
		internal string GetValue()
		{
			return this.fillString;
		}

		////////////////////////////////////////////////////////////////////////
		// Evaluates the expressions of the expression string
		////////////////////////////////////////////////////////////////////////
		internal string ApplyFormat(NumberFormatter formatter)
        {
            if (formatter != null)
            {
                int start = 0;		// the index of the next "{=...}" expression

                // find out the next expression
                while ((start = MathUtil.a(this.text, "{=", start)) != -1)
                {
                    // the end of the expression
                    int end = MathUtil.a(this.text, '}', start);
                    if (end == -1) break;		// end of string

                    // get the index of the '|' (fill-string delimiter) just after the expression
                    int bar = MathUtil.a(this.text, '|', start);
                    if ((bar == -1) || (bar > end)) bar = end;

                    // extract the fill-string in the expression (if any)
                    if (end > bar + 1)
                        this.fillString = this.text.Substring(bar + 1, (end - (bar + 1)));
                    else
                        this.fillString = null;

                    // evaluate the expression
                    NumberParser parser = new NumberParser(this.text, start + 2, bar);
                    double value = parser.Evaluate();
                    string formatted = formatter.Format(this.fillString, value);

                    // continue from after the expression
                    if ((start = this.ReplaceRange(formatted, start, (end >= this.text.Length - 1) ? -1 : (end + 1))) < 0)
                        break;		// end of string
                }
            }

            return this.text;
        }

		////////////////////////////////////////////////////////////////////////
		// Replaces the current variable with the given value
		////////////////////////////////////////////////////////////////////////
		internal void ReplaceCurrentTag(string value)
		{
			this.nextIndex = this.ReplaceRange(value, this.tagStart, this.nextIndex);
		}

		////////////////////////////////////////////////////////////////////////
		// Replace the characters between start and end with value (encoding as needed)
		////////////////////////////////////////////////////////////////////////
		internal int ReplaceRange(string value, int start, int end)
        {
            if (value == null) value = "";

            // no encoding inside expressions
            if (!this.inExpression)
            {
                // Remove optional escape information
                if ((-1 != value.IndexOf("<*")) && this.stripMarkup)
                {
                    System.Text.StringBuilder buffer = new System.Text.StringBuilder(value.Length);
                    int index = 0;
                    while (index < value.Length)
                    {
                        char c = value[index++];
                        if ((c == '<') && (index < value.Length) && (value[index] == '*'))
                        {
                            // skip forward to "*>"
                            if ((index + 4 < value.Length) && (value[index + 1] == 'b') && (value[index + 2] == 'r') && (value[index + 3] == '*') && (value[index + 4] == '>'))
                                buffer.Append(' ');
                            if ((index = MathUtil.a(value, "*>", index + 1)) == -1)
                                break;
                            index += 2;
                        }
                        else
                        {
                            // can treat "<<*" as "<*"
                            if ((c == '<') && (index + 1 < value.Length) && (value[index] == '<') && (value[index + 1] == '*'))
                                index++;
                            buffer.Append(c);
                        }
                    }
                    value = buffer.ToString();
                }

                // escape as needed
                if ((this.encodingFlags & TemplateParser.UrlEscape) != 0) value = TemplateParser.EncodeChars(value, " %?&+=#", 1);
                if ((this.encodingFlags & TemplateParser.JsEscape) != 0) value = TemplateParser.EncodeChars(value, "'\"\n\\", 2);
                if (((this.encodingFlags & TemplateParser.HtmlEscape) != 0) || ((this.encodingFlags & TemplateParser.UrlEscape) != 0))
                    value = TemplateParser.EncodeChars(value, "'\">", 0);
            }

            // insert to document's current position
            if (end == -1)
            {
                this.text = this.text.Substring(0, start) + value;
            }
            else
            {
                this.text = this.text.Substring(0, start) + value + this.text.Substring(end);
                end = start + value.Length;
            }
            return end;
        }
    }
}
