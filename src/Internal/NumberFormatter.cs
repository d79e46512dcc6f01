/*
 * Turns a double into text under a compact format string, either as a date/time built field by
 * field from a ChartDateTime or as a number with an optional operator, precision and locale
 * characters. Format picks the path: after an optional leading RawFormatMarker is stripped, a
 * first letter outside "eEgGpP" selects FormatDateTime, and anything else selects FormatNumber.
 * Separators, minus sign and name tables are looked up through a parent chain. A field holding
 * '\xff' or null defers to the parent, and the root falls back to the built-in defaults. Raw mode
 * ignores the locale thousands separator and decimal point, and writes fractional or very large
 * values in scientific form.
 */
using System.Text;

namespace ChartDirector.Internal
{
	internal class NumberFormatter
	{
		//
		// Locale information.
		//
		internal const char RawFormatMarker = '\x1';
		private const char DefaultThousandSeparator = '\0';
		private const char DefaultDecimalPoint = '.';
		private const char DefaultMinusSign = '-';
		//
		// Value that denotes no data.
		//
		private const double NoValue = 1.7e+308;
		//
		// Static
		//
		private static readonly string[] DefaultAmPmNames = new string[] {"am", "pm"};
		private static readonly string[] DefaultWeekdayNames = new string[] {"Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat"};
		private static readonly string[] DefaultMonthNames = new string[] {"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
		//
		// Number format characters.
		//
		private const string NumberFormatOperators = "eEgGpP";
		//
		// Private members
		//
		private char thousandSeparator;
		/// <summary>
		/// Like thousandSeparator, '\xff' here means defer to the parent or, at the root, to the
		/// built-in default.
		/// </summary>
		private char decimalPoint;
		private char minusSign;
		/// <summary>
		/// Null means defer to the parent; once set through PadArray these hold exactly 12, 7 or 2
		/// non-null entries.
		/// </summary>
		private string[] amPmNames;
		private string[] weekdayNames;
		private string[] monthNames;
		/// <summary>
		/// Optional formatter asked for any locale value left unset here; getters recurse up this
		/// link until a value is found or a formatter has no parent.
		/// </summary>
		private NumberFormatter parent;
		/// <summary>
		/// Used when a number format gives '@' as its precision; -1 leaves the precision unset, as
		/// if none had been given.
		/// </summary>
		private int defaultPrecision;

		//
		// Pad the string array to the specified array size
		//
		private string[] PadArray(string[] names, int size)
		{
			// Missing or null entries become empty strings and extra entries are dropped, so
			// indexing by month, weekday or am/pm stays in range; a 10-name array yields 12
			// entries ending in two empty strings.
			string[] result = new string[size];
			for (int index = 0; index < result.Length; index++)
				result[index] = "";
			if (names != null)
				for (int i = 0; i < System.Math.Min(result.Length, names.Length); i++)
					result[i] = (names[i] == null) ? "" : names[i];
			return result;
		}

		//
		// Whether the string contains an unquoted 'a'
		//
		private bool HasUnquotedAmPm(string format)
		{
			// Follows the same backslash and quote rules as FormatDateTime, so an escaped or
			// quoted 'a' does not switch the hour to 12-hour form.
			char quote = '\0';
			for (int pos = 0; pos < format.Length; )
			{
				char c = format[pos++];
				if (c == '\\')
					pos++;
				else if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if ((c == '\'') || (c == '"'))
					quote = c;
				else if (c == 'a')
					return true;
			}
			return false;
		}

		//
		// Skip chars that duplicate.
		//
		private int SkipRepeated(string format, char c, int pos, int end)
		{
			// Callers pass end as pos plus the largest extra repeat they accept, so the result
			// minus pos is a capped repeat count; for "mmmm" with pos 1 and end 3 it returns 3, a
			// count of 2.
			if (end > format.Length)
				end = format.Length;
			while ((pos < end) && (format[pos] == c))
				++pos;
			return pos;
		}

		//
		// Append an integer and optionally pad to at least two digits.
		//
		private int AppendNumber(StringBuilder buffer, int value, string format, int pos, char c)
		{
			// A doubled letter such as "hh" consumes the second letter and uses the width-2 form;
			// a single letter leaves pos unchanged.
			if ((pos < format.Length) && (format[pos] == c))
			{
				buffer.Append(MathUtil.a((long)value, 2));
				pos++;
			}
			else
				buffer.Append(MathUtil.a((long)value));

			return pos;
		}

		//
		// Format the date/time
		//
		private string FormatDateTime(string format, double value)
		{
			// Returns null, not text, for an empty format or the no-data marker.
			if (MathUtil.IsNullOrEmpty(format) || (value == NoValue))
				return null;

			StringBuilder buffer = new StringBuilder();
			long seconds = (long)value;
			ChartDateTime date = new ChartDateTime(seconds);
			// fraction is the part of value below one whole unit, in units of 1/10000, clamped to
			// 0..9999 so rounding cannot reach 10000.
			long fraction = MathUtil.Clamp(0, (int)System.Math.Round((value - seconds) * 10000), 9999);
			// With an unquoted 'a' the hour maps 0..23 onto 1..12: 0 gives 12, 13 gives 1, and 12
			// stays 12.
			int hour = HasUnquotedAmPm(format) ? (date.Hour() + 11) % 12 + 1 : date.Hour();
			char quote = '\0';

			for (int pos = 0; pos < format.Length; )
			{
				char c = format[pos++];
				// A backslash copies the next character literally, even inside quotes; a trailing
				// backslash outputs nothing.
				if (c == '\\')
				{
					if (pos < format.Length)
						buffer.Append(format[pos++]);
				}
				else if (quote != '\0')
				{
					if (c != quote)
						buffer.Append(c);
					else
						quote = '\0';
				}
				else if ((c == '\'') || (c == '"'))
					quote = c;
				else
				{
					switch (c)
					{
					case 'h':
						pos = AppendNumber(buffer, hour, format, pos, c);
						break;
					case 'n':
						pos = AppendNumber(buffer, date.Minute(), format, pos, c);
						break;
					case 's':
						pos = AppendNumber(buffer, date.Second(), format, pos, c);
						break;
					case 'f':
						// One to three 'f' letters give that many fraction digits: with fraction
						// 1234, "ff" has a repeat of 1 and 1234 * 100 / 10000 = 12.
						int fractionRepeat = SkipRepeated(format, c, pos, pos + 2) - pos;
						long fractionDigits = fraction * (long)System.Math.Round(System.Math.Pow(10, fractionRepeat + 1)) / 10000;
						buffer.Append(MathUtil.a(fractionDigits, fractionRepeat + 1));
						pos += fractionRepeat;
						break;
					case 'd':
						pos = AppendNumber(buffer, date.Day(), format, pos, c);
						break;
					case 'm':
						// m is the month number, mm the width-2 form and mmm the name from
						// GetMonthNames; further letters start a new field.
						int monthRepeat = SkipRepeated(format, c, pos, pos + 2) - pos;
						if (monthRepeat == 0)
							buffer.Append(MathUtil.a((long)date.Month()));
						else if (monthRepeat == 1)
							buffer.Append(MathUtil.a((long)date.Month(), 2));
						else if (monthRepeat == 2)
							buffer.Append(GetMonthNames()[date.Month() - 1]);
						pos += monthRepeat;
						break;
					case 'M':
						int nameRepeat = SkipRepeated(format, c, pos, pos + 2) - pos;
						// Each 'M' takes one more leading character of the upper-cased month name,
						// so "MMM" gives three.
						string monthName = GetMonthNames()[date.Month() - 1].ToUpper();
						buffer.Append(monthName.Substring(0, System.Math.Min(monthName.Length, (nameRepeat + 1))));
						pos += nameRepeat;
						break;
					case 'y':
						// y is the full year; yy, yyy and yyyy keep the last 2, 3 or 4 digits,
						// e.g. 2024 with yy gives 2024 % 100 = 24.
						int yearRepeat = SkipRepeated(format, c, pos, pos + 3) - pos;
						if (yearRepeat == 0)
							buffer.Append(MathUtil.a((long)date.Year()));
						else
							buffer.Append(MathUtil.a((long)(date.Year() % (int)MathUtil.Round(System.Math.Pow(10, (yearRepeat + 1)))), (yearRepeat + 1)));
						pos += yearRepeat;
						break;
					case 'w':
						buffer.Append(GetWeekdayNames()[date.DayOfWeek()]);
						break;
					case 'a':
						// Am/pm is chosen from the 24-hour value, not from the converted hour.
						buffer.Append(GetAmPmNames()[(date.Hour() < 12) ? 0 : 1]);
						break;
					default:
						// Unrecognised characters, letters included, are copied as they are.
						buffer.Append(c);
						break;
					}
				}
			}
			return buffer.ToString();
		}

		//
		// Format the number
		//
		private string FormatNumber(string format, double value, bool raw)
		{
			// Returns null for the no-data marker.
			if (value == NoValue)
				return null;

			double intPart;
			double fracPart;
			int exponent = 0;
			bool trimZeros = false;
			int precision = -1;
			char op = '\0';
			// Raw output ignores the locale grouping and decimal point but still uses the locale
			// minus sign.
			char thousandSep = raw ? '\0' : GetThousandSeparator();
			char decimalSep = raw ? '.' : GetDecimalPoint();
			char minus = GetMinusSign();
			char prefix = '\0';
			bool negative;

			// The format is an optional operator from "eEgGpP", then a precision as digits or '@',
			// then up to four characters for thousands separator, decimal point, minus sign and
			// prefix. '?' keeps the current value and '~' clears it, so "2,." gives two decimals
			// with ',' grouping and '.' as the point.
			if (!(MathUtil.IsNullOrEmpty(format)))
			{
				char c = format[0];
				char ch;

				// 1. Extract the format operator
				int pos = 0;
				bool hasMore = true;
				if (NumberFormatOperators.IndexOf(c) != -1)
				{
					op = c;
					pos++;
					if (pos >= format.Length)
						hasMore = false;
					else
						c = format[pos];
				}

				if (hasMore)
				{
					// 2. Extract precision information
					if (c == '@')
					{
						// @ stands for the default precision
						precision = defaultPrecision;
						pos++;
					}
					else if (c >= '0' && c <= '9')
					{
						precision = 0;
						for (; c >= '0' && c <= '9'; )
						{
							precision = precision * 10 + (int)(c - '0');
							pos++;
							// Stops at the end of the format so a trailing precision such as "12"
							// parses without reading past it.
							if (pos >= format.Length)
								break;
							c = format[pos];
						}
					}

					// 3. Extract the locale information
					if (pos < format.Length)
					{
						if ('?' != (ch = format[pos++]))
							thousandSep = ch;
					}
					if (pos < format.Length)
					{
						if ('?' != (ch = format[pos++]))
							decimalSep = ch;
					}
					if (pos < format.Length)
					{
						if ('?' != (ch = format[pos++]))
							minus = ch;
					}
					if (pos < format.Length)
					{
						if ('?' != (ch = format[pos++]))
							prefix = ch;
					}
				}
			}

			// '~' in any slot means none; a cleared decimal point is replaced by '.' if a fraction
			// is printed.
			if ('~' == thousandSep)
				thousandSep = '\0';
			if ('~' == decimalSep)
				decimalSep = '\0';
			if ('~' == minus)
				minus = '\0';
			if ('~' == prefix)
				prefix = '\0';

			// 4. Handle the sign
			negative = value < 0d;
			if (negative)
				value = -value;

			// 5. Use scientific format if the number is large
			if (raw && (op == '\0') && (precision < 0))
			{
				// A raw value with a fraction or above 1e25 is written in 'E' form with 18
				// decimals.
				if ((value != System.Math.Floor(value)) || (value > 1e25))
				{
					op = 'E';
					precision = 18;
				}
			}

			// 6. Apply the n, p and e formats
			if (op != '\0')
			{
				// exponent is the decimal order of magnitude: 0.05 gives -2, 12345 gives 4, and
				// zero gives 0.
				exponent = value > 0 ? (int)System.Math.Floor(System.Math.Log(value) / System.Math.Log(10.0)) : 0;

				switch (op)
				{
				case 'g':
				case 'G':
					{
						trimZeros = true;
						int significant = precision;
						if (significant < 0)
							significant = 4;
						// 'g' switches to scientific form when the exponent is below -3 or at
						// least the significant count. Otherwise it sets decimals to fill that
						// count, e.g. 12.5 with "g3" gets 3 - 1 - 1 = 1 decimal, "12.5". Trailing
						// zeros are trimmed.
						if (exponent >= significant || exponent < -3)
						{
							op = (op == 'g' ? 'e' : 'E');
							precision--;
						}
						else if (exponent >= 0)
							precision = significant - 1 - exponent;
						else
							precision = System.Math.Max(4, precision);
						break;
					}

				case 'p':
				case 'P':
					trimZeros = true;
					if (precision < 0)
						precision = 3;
					// 'p' treats precision as significant digits: 12.3456 with "p3" has exponent
					// 1, leaving 2 decimals and "12.35"; the clamp keeps decimals between 0 and
					// the requested count.
					precision = MathUtil.Clamp(0, precision - exponent, precision);
					break;
				}

				if ((op == 'e') || (op == 'E'))
				{
					// The mantissa is brought into 1..10 before rounding, e.g. 12345 becomes
					// 1.2345.
					value = value / System.Math.Pow(10, (double)exponent);
					if (precision < 0)
						precision = 3;
				}
			}

			// 7. Round or handle default precision
			intPart = System.Math.Floor(value);
			fracPart = value - intPart;
			if (fracPart > 0.999999999999) // double only has 15 significant digits
			{
				fracPart = 0;
				intPart++;
			}
			else if (fracPart < 1e-12)
				fracPart = 0;
			else
			{
				// With no precision, a fraction below intPart / 1e8 is dropped; 123456789.5 prints
				// with no decimals, rounded to 123456790.
				if ((precision < 0) && (intPart >= 1e8 * fracPart))
					precision = 0;

				// The added half unit only detects a carry into the integer part, e.g. 2.9999 at 2
				// decimals becomes 3; the fraction digits themselves are rounded in step 10.
				if (precision >= 0)
					value = value + System.Math.Pow(10, (double)(-precision)) * 0.5;
				else
					value = value + .0000005;

				if (intPart != System.Math.Floor(value))
				{
					intPart = System.Math.Floor(value);
					fracPart = 0;
				}
			}
			// If rounding pushed an e-format mantissa to 10, it becomes 1 and the exponent rises,
			// so 9.9999 at 3 decimals gives "1.000E+1".
			if (intPart == 10.0)
			{
				if (op == 'e' || op == 'E')
				{
					exponent++;
					intPart = 1;
					fracPart /= 10.0;
				}
			}

			// A value that rounds to zero never carries a minus sign.
			if ((intPart == 0) && (fracPart == 0))
				negative = false;

			// 8. Convert the integer part
			StringBuilder buffer = new StringBuilder();
			if (prefix != '\0')
				buffer.Append(prefix);
			buffer.Append(intPart.ToString("F0"));

			// 9. Convert thousands separator
			if (thousandSep != '\0')
			{
				// Separators go in every three digits from the right, never before the first digit
				// or right after a prefix; "1234567" becomes "1,234,567".
				for (int index = buffer.Length - 3; index > (prefix == '\0' ? 0 : 1); index -= 3)
					buffer.Insert(index, thousandSep);
			}

			// 10. Convert the fractional part
			if (((precision > 0) && ((!trimZeros) || (fracPart > 0))) || ((precision < 0) && (fracPart > 0)))
			{
				int digits = (precision > 0) ? precision : 6;
				long scale = (long)MathUtil.Round(System.Math.Pow(10.0, digits));
				// The remainder by scale keeps the digit count at digits when fracPart rounds up
				// to a whole scale.
				string fraction = MathUtil.a((long)MathUtil.Round(fracPart * scale) % scale, digits);

				if ((precision < 0) || trimZeros)
				{
					int last;
					for (last = fraction.Length - 1; (last >= 0) && (fraction[last] == '0'); last--) ;
					fraction = fraction.Substring(0, last + 1);
				}

				if (fraction.Length > 0)
				{
					buffer.Append((decimalSep != '\0') ? decimalSep : '.');
					buffer.Append(fraction);
				}
			}

			// 11. Add the sign
			if (negative && (minus != '\0'))
			{
				// The sign is added only when a digit 1..9 appears, so output such as "0.00" stays
				// unsigned; it goes in front of any prefix.
				for (int index = 0; index < buffer.Length; index++)
				{
					char digit = buffer[index];
					if (digit >= '1' && digit <= '9')
					{
						buffer.Insert(0, minus);
						break;
					}
				}
			}

			// 12. Add the exponent part
			if (op == 'e' || op == 'E')
			{
				buffer.Append(op);
				// Non-trimmed scientific output writes '+' for a non-negative exponent, as "E+3";
				// 'g' output writes "E3".
				if (exponent >= 0 && !trimZeros)
					buffer.Append('+');
				buffer.Append(exponent);
			}

			return buffer.ToString();
		}

		//
		// Constructors
		//
		internal NumberFormatter()
		{
			//
			// Delegation options for locale information.
			//
			thousandSeparator = '\xff';
			decimalPoint = '\xff';
			minusSign = '\xff';

			//
			// Delegation options for day and month names.
			//
			amPmNames = null;
			weekdayNames = null;
			monthNames = null;

			//
			// Delegation option for precision.
			//
			defaultPrecision = -1;

			//
			// Delegation option for the parent formatter.
			//
			parent = null;
		}
		//
		// Format the number or date/time according to the format string.
		//
		internal string Format(string format, double value)
		{
			bool raw = (!MathUtil.IsNullOrEmpty(format)) && ((format[0]) == RawFormatMarker);
			if (raw)
				format = format.Substring(1);
			char first = MathUtil.IsNullOrEmpty(format) ? '\0' : format[0];

			// Number operators take precedence over letters, so "mm/dd" is a date, while "E3", "2"
			// and an empty format are numbers. The raw flag only matters on the number path.
			if ((NumberFormatOperators.IndexOf(first) == -1) && (((first >= 'A') && (first <= 'Z')) || ((first >= 'a') && (first <= 'z'))))
				return FormatDateTime(format, value);
			else
				return FormatNumber(format, value, raw);
		}

		//
		// Apply the Options locale information.
		//
		internal void SetSeparators(char thousandSep, char decimalSep, char minus)
		{
			// Passing '\xff' here restores delegation to the parent for that character.
			thousandSeparator = thousandSep;
			decimalPoint = decimalSep;
			minusSign = minus;
		}

		//
		// Apply the abbreviated month names.
		//
		internal void SetMonthNames(string[] names)
		{
			monthNames = PadArray(names, 12);
		}

		//
		// Apply the abbreviated day names.
		//
		internal void SetWeekdayNames(string[] names)
		{
			weekdayNames = PadArray(names, 7);
		}

		//
		// Apply the am/pm names
		//
		internal void SetAmPmNames(string am, string pm)
		{
			string[] names = new string[] {am, pm};
			amPmNames = PadArray(names, 2);
		}

		//
		// Set the parent formatter for delegation of the current formatter to another.
		//
		internal void SetParent(NumberFormatter formatter)
		{
			// Unset values are looked up through this link, so a formatter must not become its own
			// ancestor.
			parent = formatter;
		}

		//
		// Set the default precision value
		//
		// precision - the new default precision value to use
		//
		// Returns the existing default precision
		//
		internal int SwapArgumentIndex(int precision)
		{
			// Returning the old value lets a caller put it back later.
			int previous = defaultPrecision;
			defaultPrecision = precision;
			return previous;
		}

		//
		// Locale accessors
		//
		private char GetThousandSeparator()
		{
			// The root default here is '\0', which means no grouping.
			if (thousandSeparator != '\xff')
				return thousandSeparator;
			else
				return parent != null ? parent.GetThousandSeparator() : (char)('\0');
		}

		private char GetDecimalPoint()
		{
			if (decimalPoint != '\xff')
				return decimalPoint;
			else
				return parent != null ? parent.GetDecimalPoint() : (char)('.');
		}

		private char GetMinusSign()
		{
			if (minusSign != '\xff')
				return minusSign;
			else
				return parent != null ? parent.GetMinusSign() : (char)('-');
		}

		private string[] GetMonthNames()
		{
			// The stored array itself is returned, not a copy.
			if (monthNames != null)
				return monthNames;
			else if (parent != null)
				return parent.GetMonthNames();
			else
				return DefaultMonthNames;
		}

		private string[] GetWeekdayNames()
		{
			if (weekdayNames != null)
				return weekdayNames;
			else if (parent != null)
				return parent.GetWeekdayNames();
			else
				return DefaultWeekdayNames;
		}

		private string[] GetAmPmNames()
		{
			if (amPmNames != null)
				return amPmNames;
			else if (parent != null)
				return parent.GetAmPmNames();
			else
				return DefaultAmPmNames;
		}
	}
}
