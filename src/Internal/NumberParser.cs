using System;
using System.Globalization;

namespace ChartDirector.Internal
{
    //
    // Evaluates the arithmetic expression of a "{=...}" label template: numbers, the operators + - * /
    // % (remainder) and ^ (power), unary + and -, and parentheses.
    //
    internal class NumberParser
    {
        private string text;
        private int pos;
        private int end;

        // The expression is text from start up to (not including) end
        internal NumberParser(string text, int start, int end)
        {
            this.text = text;
            this.pos = start;
            this.end = Math.Min(end, text.Length);
        }

        // The value of the expression, or NaN if it is not a valid expression
        internal double Evaluate()
        {
            double value = ParseSum();
            SkipSpaces();
            return (pos < end) ? double.NaN : value;
        }

        private void SkipSpaces()
        {
            while ((pos < end) && char.IsWhiteSpace(text[pos]))
                ++pos;
        }

        // The next character that is not a space, or '\0' at the end
        private char Peek()
        {
            SkipSpaces();
            return (pos < end) ? text[pos] : '\0';
        }

        private double ParseSum()
        {
            double value = ParseProduct();
            while (true)
            {
                char op = Peek();
                if (op == '+')
                {
                    ++pos;
                    value += ParseProduct();
                }
                else if (op == '-')
                {
                    ++pos;
                    value -= ParseProduct();
                }
                else
                    return value;
            }
        }

        private double ParseProduct()
        {
            double value = ParseUnary();
            while (true)
            {
                char op = Peek();
                if (op == '*')
                {
                    ++pos;
                    value *= ParseUnary();
                }
                else if (op == '/')
                {
                    ++pos;
                    value /= ParseUnary();
                }
                else if (op == '%')
                {
                    ++pos;
                    value %= ParseUnary();
                }
                else
                    return value;
            }
        }

        private double ParseUnary()
        {
            char op = Peek();
            if (op == '-')
            {
                ++pos;
                return -ParseUnary();
            }
            if (op == '+')
            {
                ++pos;
                return ParseUnary();
            }
            return ParsePower();
        }

        // Power binds tighter than the unary operators and is right associative
        private double ParsePower()
        {
            double value = ParsePrimary();
            if (Peek() == '^')
            {
                ++pos;
                value = Math.Pow(value, ParseUnary());
            }
            return value;
        }

        private double ParsePrimary()
        {
            char c = Peek();
            if (c == '(')
            {
                ++pos;
                double value = ParseSum();
                if (Peek() != ')')
                    return double.NaN;
                ++pos;
                return value;
            }

            // A number: digits with an optional decimal point and exponent
            int start = pos;
            while ((pos < end) && (char.IsDigit(text[pos]) || (text[pos] == '.')))
                ++pos;
            if ((pos > start) && (pos < end) && ((text[pos] == 'e') || (text[pos] == 'E')))
            {
                int mark = pos++;
                if ((pos < end) && ((text[pos] == '+') || (text[pos] == '-')))
                    ++pos;
                if ((pos < end) && char.IsDigit(text[pos]))
                {
                    while ((pos < end) && char.IsDigit(text[pos]))
                        ++pos;
                }
                else
                    pos = mark;
            }
            double result;
            if ((pos == start) || !double.TryParse(text.Substring(start, pos - start), NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out result))
            {
                pos = end;
                return double.NaN;
            }
            return result;
        }
    }
}
