using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ChartDirector.Internal
{
    //
    // Small numeric, array and string utilities shared by the whole library.
    //
    internal static class MathUtil
    {
        //
        // Arrays and collections
        //

        // Swaps two variables.
        internal static void Swap<T>(ref T x, ref T y)
        {
            T temp = x;
            x = y;
            y = temp;
        }

        // Reads count bytes into buffer, calling Read until they have all come or the stream ends (a
        // stream may deliver its data in chunks). Returns the number of bytes read.
        internal static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0, n;
            while (total < count && (n = stream.Read(buffer, total, count - total)) > 0)
                total += n;
            return total;
        }

        // The length of an array, 0 for null.
        internal static int ArrayLength(Array array)
        {
            return (array == null) ? 0 : array.Length;
        }

        // Whether the array is null or has no elements.
        internal static bool isEmpty(Array array)
        {
            return (array == null) || (array.Length == 0);
        }

        // A copy of an array (null stays null).
        internal static T[] CloneArray<T>(T[] array)
        {
            return (array == null) ? null : (T[])array.Clone();
        }

        // An array of the given length holding the leading elements of the array. The array itself is
        // returned if it already has that length, unless alwaysCopy is set.
        internal static T[] a<T>(T[] array, int length, bool alwaysCopy)
        {
            if (!alwaysCopy && array != null && array.Length == length)
            {
                return array;
            }
            T[] result = new T[length];
            if (array != null)
            {
                Array.Copy(array, result, Math.Min(array.Length, length));
            }
            return result;
        }

        // Fills the whole array with a value.
        internal static void Fill<T>(T[] array, T value)
        {
            Fill(array, 0, array.Length, value);
        }

        // Fills the elements from start (inclusive) to end (exclusive) with a value.
        internal static void Fill<T>(T[] array, int start, int end, T value)
        {
            for (int i = start; i < end; i++)
            {
                array[i] = value;
            }
        }

        // Whether the index is a valid index of the array.
        internal static bool IsValidIndex(Array array, int index)
        {
            return a(ArrayLength(array), index);
        }

        // Whether the index is in the range 0 to count - 1.
        internal static bool a(int count, int index)
        {
            return (index >= 0) && (index < count);
        }

        // The element at the index, or the default value if the array is null or the index is out of range.
        internal static T get<T>(T[] array, int index, T defaultValue)
        {
            return IsValidIndex(array, index) ? array[index] : defaultValue;
        }

        // The value stored under the key, or the default value if there is none.
        internal static V lookupValue<K, V>(IDictionary<K, V> map, K key, V defaultValue)
        {
            V value;
            return ((map != null) && map.TryGetValue(key, out value)) ? value : defaultValue;
        }

        // Whether two byte arrays have the same content.
        internal static bool a(byte[] x, byte[] y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            if (x.Length != y.Length)
            {
                return false;
            }
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }
            return true;
        }

        // Replaces the NaN values in the array by the given value. Returns the same array.
        internal static double[] ReplaceNaN(double[] data, double replacement)
        {
            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = b(data[i], replacement);
                }
            }
            return data;
        }

        //
        // Sorting and searching
        //

        // The indexes of the values sorted by value, with the NoValue entries placed first.
        internal static int[] a(double[] values)
        {
            int[] indexes = new int[ArrayLength(values)];
            for (int i = 0; i < indexes.Length; i++)
            {
                indexes[i] = i;
            }
            Comparison<int> order = delegate (int x, int y)
            {
                bool xMissing = values[x] == 1.7e308;
                bool yMissing = values[y] == 1.7e308;
                if (xMissing != yMissing)
                {
                    return xMissing ? -1 : 1;
                }
                int result = xMissing ? 0 : values[x].CompareTo(values[y]);
                return (result != 0) ? result : x.CompareTo(y);
            };
            Array.Sort(indexes, order);
            return indexes;
        }

        // Sorts a list by the natural order of its items, keeping equal items in their original order.
        internal static void a<T>(List<T> list)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            for (int i = 1; i < list.Count; i++)
            {
                T item = list[i];
                int j = i - 1;
                while (j >= 0 && comparer.Compare(list[j], item) > 0)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = item;
            }
        }

        // The index of the first element of the ascending array that is not less than value (the array
        // length if there is none).
        internal static int b(double[] sortedArray, double value)
        {
            int lo = 0;
            int hi = sortedArray.Length;
            while (lo < hi)
            {
                int mid = (lo + hi) >> 1;
                if (sortedArray[mid] < value)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        //
        // Ranges
        //

        // Whether the value is between the two bounds (inclusive, in either order).
        internal static bool IsBetween(double bound1, double value, double bound2)
        {
            return ((bound1 <= value) && (value <= bound2)) || ((bound2 <= value) && (value <= bound1));
        }

        // Whether the value is between the two bounds (in either order), allowing an error of tolerance
        // times the size of the range.
        internal static bool a(double bound1, double value, double bound2, double tolerance)
        {
            double lower = Math.Min(bound1, bound2);
            double upper = Math.Max(bound1, bound2);
            double margin = (upper - lower) * tolerance;
            return (value >= lower - margin) && (value <= upper + margin);
        }

        // The value limited to the range min to max.
        internal static int Clamp(int min, int value, int max)
        {
            return (value < min) ? min : ((value > max) ? max : value);
        }

        // The value limited to the range min to max.
        internal static double Clamp(double min, double value, double max)
        {
            return (value < min) ? min : ((value > max) ? max : value);
        }

        // The value limited to the range -limit to limit.
        internal static double ClampMagnitude(double value, double limit)
        {
            return Clamp(-limit, value, limit);
        }

        // The remainder of value / modulus, in the range 0 to modulus (e.g. an angle normalized to 0 - 360).
        internal static double Mod(double value, double modulus)
        {
            double result = value % modulus;
            return (result < 0) ? (result + modulus) : result;
        }

        // The remainder of value / divisor, in the range 0 to divisor - 1.
        internal static int b(int value, int divisor)
        {
            int result = value % divisor;
            return (result < 0) ? (result + divisor) : result;
        }

        //
        // Arithmetic
        //

        // The sign of the value: 1, -1 or 0.
        internal static int Sign(double value)
        {
            return (value > 0) ? 1 : ((value < 0) ? -1 : 0);
        }

        // The value, or the default value if the value is NaN.
        internal static double b(double value, double defaultValue)
        {
            return double.IsNaN(value) ? defaultValue : value;
        }

        // The value rounded to the nearest integral value (halves round up).
        internal static double Round(double value)
        {
            return Math.Floor(value + 0.5);
        }

        // The value rounded to the nearest integer (halves round up).
        internal static int RoundToInt(double value)
        {
            return (int)(long)Round(value);
        }

        // The value rounded up to an integral value.
        internal static double ceil(double value)
        {
            return Math.Ceiling(value);
        }

        // The value rounded down to an integral value.
        internal static double floor(double value)
        {
            return Math.Floor(value);
        }

        // The integral part of the value (rounded towards 0).
        internal static double trunc(double value)
        {
            return Math.Truncate(value);
        }

        // The value rounded to the nearest multiple of step (unchanged if step is 0).
        internal static double normalized(double value, double step)
        {
            return (step == 0) ? value : (Round(value / step) * step);
        }

        // Whether the value is an integral multiple of step, within the given tolerance of the ratio
        // value / step.
        internal static bool compareDouble(double value, double step, double tolerance)
        {
            double ratio = value / step;
            return Math.Abs(ratio - Round(ratio)) <= tolerance;
        }

        // The square root, 0 for values that are not positive (as rounding errors can make them).
        internal static double SafeSqrt(double value)
        {
            return (value <= 0) ? 0 : Math.Sqrt(value);
        }

        // The square of the length of the vector (x, y).
        internal static double LengthSquared(double x, double y)
        {
            return x * x + y * y;
        }

        // The length of the vector (x, y).
        internal static double VectorLength(double x, double y)
        {
            return Math.Sqrt(LengthSquared(x, y));
        }

        // The value t of the Student's t distribution with the given degrees of freedom such that the
        // probability of a value below t is p (Hill's approximation, CACM Algorithm 396).
        internal static double StudentTQuantile(double p, int degreesOfFreedom)
        {
            if (p == 0.5)
            {
                return 0;
            }
            double sign = (p < 0.5) ? -1 : 1;
            double tail = 2 * ((p < 0.5) ? p : (1 - p));
            double n = degreesOfFreedom;
            double t;
            if (degreesOfFreedom == 1)
            {
                double angle = tail * Math.PI / 2;
                t = Math.Cos(angle) / Math.Sin(angle);
            }
            else if (degreesOfFreedom == 2)
            {
                t = Math.Sqrt(2 / (tail * (2 - tail)) - 2);
            }
            else
            {
                double ha = 1 / (n - 0.5);
                double hb = 48 / (ha * ha);
                double hc = ((20700 * ha / hb - 98) * ha - 16) * ha + 96.36;
                double hd = ((94.5 / (hb + hc) - 3) / hb + 1) * Math.Sqrt(ha * Math.PI / 2) * n;
                double x = hd * tail;
                double y = Math.Pow(x, 2 / n);
                if (y > 0.05 + ha)
                {
                    x = -NormalQuantile(tail / 2);
                    y = x * x;
                    if (degreesOfFreedom < 5)
                    {
                        hc += 0.3 * (n - 4.5) * (x + 0.6);
                    }
                    hc = (((0.05 * hd * x - 5) * x - 7) * x - 2) * x + hb + hc;
                    y = (((((0.4 * y + 6.3) * y + 36) * y + 94.5) / hc - y - 3) / hb + 1) * x;
                    y = ha * y * y;
                    y = (y > 0.002) ? (Math.Exp(y) - 1) : (0.5 * y * y + y);
                }
                else
                {
                    y = ((1 / (((n + 6) / (n * y) - 0.089 * hd - 0.822) * (n + 2) * 3) + 0.5 / (n + 4)) * y - 1) * (n + 1) / (n + 2) + 1 / y;
                }
                t = Math.Sqrt(n * y);
            }
            return sign * t;
        }

        // The value z of the standard normal distribution such that the probability of a value below z
        // is p (Acklam's rational approximation).
        private static double NormalQuantile(double p)
        {
            double[] a1 = { -39.69683028665376, 220.9460984245205, -275.9285104469687, 138.3577518672690, -30.66479806614716, 2.506628277459239 };
            double[] b1 = { -54.47609879822406, 161.5858368580409, -155.6989798598866, 66.80131188771972, -13.28068155288572 };
            double[] c1 = { -0.007784894002430293, -0.3223964580411365, -2.400758277161838, -2.549732539343734, 4.374664141464968, 2.938163982698783 };
            double[] d1 = { 0.007784695709041462, 0.3224671290700398, 2.445134137142996, 3.754408661907416 };
            double low = 0.02425;
            if (p < low)
            {
                double q = Math.Sqrt(-2 * Math.Log(p));
                return (((((c1[0] * q + c1[1]) * q + c1[2]) * q + c1[3]) * q + c1[4]) * q + c1[5]) / ((((d1[0] * q + d1[1]) * q + d1[2]) * q + d1[3]) * q + 1);
            }
            if (p > 1 - low)
            {
                double q = Math.Sqrt(-2 * Math.Log(1 - p));
                return -(((((c1[0] * q + c1[1]) * q + c1[2]) * q + c1[3]) * q + c1[4]) * q + c1[5]) / ((((d1[0] * q + d1[1]) * q + d1[2]) * q + d1[3]) * q + 1);
            }
            double r = p - 0.5;
            double s = r * r;
            return (((((a1[0] * s + a1[1]) * s + a1[2]) * s + a1[3]) * s + a1[4]) * s + a1[5]) * r / (((((b1[0] * s + b1[1]) * s + b1[2]) * s + b1[3]) * s + b1[4]) * s + 1);
        }

        //
        // Angles (in degrees unless said otherwise)
        //

        // Degrees to radians.
        internal static double toRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        // Radians to degrees.
        internal static double ToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }

        // The cosine of an angle in degrees.
        internal static double CosDeg(double degrees)
        {
            return Math.Cos(toRadians(degrees));
        }

        // The sine of an angle in degrees.
        internal static double SinDeg(double degrees)
        {
            return Math.Sin(toRadians(degrees));
        }

        // The angle (0 - 360 degrees) of the direction (x, y), measured from the y axis towards the x axis.
        internal static double DirectionAngle(double x, double y)
        {
            return Mod(ToDegrees(Math.Atan2(x, y)), 360);
        }

        //
        // Strings
        //

        // Whether the text is null or empty.
        internal static bool IsNullOrEmpty(string text)
        {
            return (text == null) || (text.Length == 0);
        }

        // A number as the shortest text that reads back as the same number ("inf" or "-inf" for
        // infinities).
        internal static string b(double value)
        {
            if (double.IsInfinity(value))
            {
                return (value > 0) ? "inf" : "-inf";
            }
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        // A number as text with at most the given number of significant digits, without exponent and
        // without trailing zeros.
        internal static string a(double value, int digits)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return b(value);
            }
            int decimals = digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(value)));
            if (decimals < 0)
            {
                double unit = Math.Pow(10, -decimals);
                value = Round(value / unit) * unit;
                decimals = 0;
            }
            string text = value.ToString("F" + decimals, CultureInfo.InvariantCulture);
            if (text.IndexOf('.') >= 0)
            {
                text = text.TrimEnd('0').TrimEnd('.');
            }
            return (text == "-0") ? "0" : text;
        }

        // A number as text in fixed point notation with the given number of decimal places.
        internal static string b(double value, int decimals)
        {
            return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        // An integer as text.
        internal static string a(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        // An integer as text, padded with leading zeros to at least the given number of digits.
        internal static string a(long value, int digits)
        {
            return value.ToString("D" + digits, CultureInfo.InvariantCulture);
        }

        // The message of an exception.
        internal static string a(Exception ex)
        {
            return ex.Message;
        }

        // The full description of an exception, with its stack trace.
        internal static string stacktrace(Exception ex)
        {
            return ex.ToString();
        }

        // The bytes of a text (UTF-8).
        internal static byte[] a(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        // The text in a range of bytes (UTF-8).
        internal static string a(byte[] bytes, int offset, int count)
        {
            return Encoding.UTF8.GetString(bytes, offset, count);
        }

        // The position of the character in the text at or after start, -1 if not found.
        internal static int a(string text, char ch, int start)
        {
            return text.IndexOf(ch, start);
        }

        // The position of the substring in the text at or after start, -1 if not found.
        internal static int a(string text, string value, int start)
        {
            return text.IndexOf(value, start, StringComparison.Ordinal);
        }

        // The position of the first of the characters in the text at or after start, -1 if none.
        internal static int a(string text, int start, string chars)
        {
            return text.IndexOfAny(chars.ToCharArray(), start);
        }

        // The position of the first non-blank character in the text at or after start, -1 if none.
        internal static int b(string text, int start)
        {
            for (int i = Math.Max(0, start); i < text.Length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        // The number at the start of the text (like atof: leading spaces are skipped, parsing stops at the
        // first character that does not fit, 0 if there is no number).
        internal static double ParseLeadingDouble(string text)
        {
            int pos = 0;
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
            int start = pos;
            if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
            {
                pos++;
            }
            int digits = 0;
            while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
            {
                pos++;
                digits++;
            }
            if (pos < text.Length && text[pos] == '.')
            {
                pos++;
                while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
                {
                    pos++;
                    digits++;
                }
            }
            if (digits == 0)
            {
                return 0;
            }
            int end = pos;
            if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
            {
                pos++;
                if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                {
                    pos++;
                }
                if (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
                {
                    while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
                    {
                        pos++;
                    }
                    end = pos;
                }
            }
            return double.Parse(text.Substring(start, end - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // The integer at the start of the text in the given radix (like strtol: leading spaces are skipped,
        // a "0x" prefix is allowed for radix 16, radix 0 means 16 with a "0x" prefix and 10 otherwise,
        // parsing stops at the first character that is not a digit, 0 if there is no number). Values
        // beyond the int range wrap around, so that 8-digit hex colors give their ARGB value.
        internal static int ParseLeadingInt(string text, int radix)
        {
            int pos = 0;
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
            bool negative = false;
            if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
            {
                negative = text[pos] == '-';
                pos++;
            }
            bool hexPrefix = pos + 1 < text.Length && text[pos] == '0' && (text[pos + 1] == 'x' || text[pos + 1] == 'X');
            if (radix == 0)
            {
                radix = hexPrefix ? 16 : 10;
            }
            if (radix == 16 && hexPrefix)
            {
                pos += 2;
            }
            long result = 0;
            for (; pos < text.Length; pos++)
            {
                char ch = text[pos];
                int digit = (ch >= '0' && ch <= '9') ? (ch - '0') : ((ch >= 'a' && ch <= 'z') ? (ch - 'a' + 10) : ((ch >= 'A' && ch <= 'Z') ? (ch - 'A' + 10) : radix));
                if (digit >= radix)
                {
                    break;
                }
                result = unchecked(result * radix + digit);
            }
            return unchecked((int)(negative ? -result : result));
        }

        //
        // Nested helpers
        //

        // Collects bytes and computes their MD5 digest.
        internal class HashBuilder
        {
            private MemoryStream data = new MemoryStream();

            // Adds all the bytes of the array.
            internal void a(byte[] bytes)
            {
                a(bytes, 0, bytes.Length);
            }

            // Adds count bytes of the array starting at offset.
            internal void a(byte[] bytes, int offset, int count)
            {
                data.Write(bytes, offset, count);
            }

            // The digest of all the bytes added so far.
            internal byte[] a()
            {
                using (MD5 md5 = MD5.Create())
                {
                    return md5.ComputeHash(data.ToArray());
                }
            }
        }

        // Splits a text into tokens separated by a delimiter.
        internal class TokenReader
        {
            private string text;
            private int pos;

            internal TokenReader(string text)
            {
                this.text = text;
            }

            // The next non-empty token (trimmed) before the delimiter, or null if there is none left.
            internal string a(char delimiter)
            {
                while (text != null && pos <= text.Length)
                {
                    int end = text.IndexOf(delimiter, pos);
                    if (end < 0)
                    {
                        end = text.Length;
                    }
                    string token = text.Substring(pos, end - pos).Trim();
                    pos = end + 1;
                    if (token.Length > 0)
                    {
                        return token;
                    }
                }
                return null;
            }
        }
    }
}
