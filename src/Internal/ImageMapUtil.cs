using System;
using System.Collections.Generic;
using System.Text;

namespace ChartDirector.Internal
{
    //
    // Helpers for HTML image maps (area tags, url and query templates, hot spot shapes), and the small
    // geometry, angle and alignment utilities used by the code that computes the hot spots.
    //
    internal static class ImageMapUtil
    {
        private const double NoValue = 1.7e+308;

        private const double TwoPI = 2 * Math.PI;

        //
        // Returns the value if it is set (not null or empty), otherwise the default. Used for the url,
        // query format and extra attributes, where an empty string means "use the default".
        //
        internal static string ValueOrDefault(string value, string defaultValue)
        {
            return ((value == null) || (value.Length == 0)) ? defaultValue : value;
        }

        //
        // Returns the replacement if the text is exactly the keyword (such as "{none}"), otherwise the text.
        //
        internal static string a(string text, string keyword, string replacement)
        {
            return ((text != null) && text.Equals(keyword)) ? replacement : text;
        }

        //
        // Combines the url and the query format into one url template. No query is added to an empty url
        // (an area without link) or for a blank query format.
        //
        internal static string AppendQuery(string url, string queryFormat)
        {
            if ((url == null) || (url.Length == 0) || (queryFormat == null) || (queryFormat.Trim().Length == 0))
            {
                return url;
            }
            return url + ((url.IndexOf('?') >= 0) ? "&" : "?") + queryFormat;
        }

        //
        // Parses a template field name of the form prefix or prefixN (eg. "value", "value2", "field0").
        // Returns N, -1 if the name is the prefix alone, or -2 if the name is not of that form.
        //
        internal static int a(string name, string prefix)
        {
            if ((name == null) || !name.StartsWith(prefix, StringComparison.Ordinal))
            {
                return -2;
            }
            if (name.Length == prefix.Length)
            {
                return -1;
            }
            for (int i = prefix.Length; i < name.Length; ++i)
            {
                if ((name[i] < '0') || (name[i] > '9'))
                {
                    return -2;
                }
            }
            int index;
            return int.TryParse(name.Substring(prefix.Length), out index) ? index : -2;
        }

        //
        // Appends the shape and coords attributes of an image map area. An array of 4 integers is a
        // rectangle (two opposite corners), otherwise the array is a polygon (x, y pairs). The offsets are
        // added to the coordinates. Returns false if there is no area.
        //
        internal static bool a(StringBuilder buffer, int[] coor, int offsetX, int offsetY)
        {
            if (coor == null)
            {
                return false;
            }
            if (coor.Length == 4)
            {
                buffer.Append("shape=\"rect\" coords=\"");
                buffer.Append(Math.Min(coor[0], coor[2]) + offsetX).Append(',');
                buffer.Append(Math.Min(coor[1], coor[3]) + offsetY).Append(',');
                buffer.Append(Math.Max(coor[0], coor[2]) + offsetX).Append(',');
                buffer.Append(Math.Max(coor[1], coor[3]) + offsetY);
            }
            else
            {
                buffer.Append("shape=\"poly\" coords=\"");
                for (int i = 0; i + 1 < coor.Length; i += 2)
                {
                    if (i > 0)
                    {
                        buffer.Append(',');
                    }
                    buffer.Append(coor[i] + offsetX).Append(',').Append(coor[i + 1] + offsetY);
                }
            }
            buffer.Append('"');
            return true;
        }

        //
        // The shape and coords attributes of an image map area (see above), or null if there is no area.
        //
        internal static string a(int[] coor, int offsetX, int offsetY)
        {
            StringBuilder buffer = new StringBuilder();
            return a(buffer, coor, offsetX, offsetY) ? buffer.ToString() : null;
        }

        //
        // Appends an HTML area tag, given its shape and coords attributes, the resolved url (no href if
        // empty) and the resolved extra attributes.
        //
        internal static void a(StringBuilder buffer, string area, string url, string extraAttr)
        {
            if (area == null)
            {
                return;
            }
            buffer.Append("<area ").Append(area);
            if ((url != null) && (url.Length > 0))
            {
                buffer.Append(" href=\"").Append(url.Replace("\"", "&quot;")).Append('"');
            }
            if ((extraAttr != null) && (extraAttr.Length > 0))
            {
                buffer.Append(' ').Append(extraAttr);
            }
            buffer.Append(">\n");
        }

        //
        // Appends an HTML area tag for the rectangle or polygon with the given offsets.
        //
        internal static void a(StringBuilder buffer, int[] coor, int offsetX, int offsetY, string url, string extraAttr)
        {
            a(buffer, a(coor, offsetX, offsetY), url, extraAttr);
        }

        //
        // The polygon (4 corners) of a line segment drawn with the given thickness, centered on the line.
        //
        internal static int[] a(int x1, int y1, int x2, int y2, int thickness)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double length = Math.Sqrt(dx * dx + dy * dy);
            double nx = 0;
            double ny = thickness / 2.0;
            if (length > 0)
            {
                nx = -dy / length * thickness / 2.0;
                ny = dx / length * thickness / 2.0;
            }
            return new int[] {
                a(x1 + nx), a(y1 + ny), a(x2 + nx), a(y2 + ny),
                a(x2 - nx), a(y2 - ny), a(x1 - nx), a(y1 - ny) };
        }

        //
        // The polygon of a sector (or a ring segment if the inner radii are not 0) relative to its center.
        // Angles are in radians, clockwise from the top, from startAngle to endAngle.
        //
        internal static int[] a(double radiusX, double radiusY, double innerRadiusX, double innerRadiusY,
            double startAngle, double endAngle)
        {
            double span = endAngle - startAngle;
            if (span < 0)
            {
                span = NormalizeAngle(span);
            }
            bool isFull = span >= TwoPI;
            if (isFull)
            {
                span = TwoPI;
            }
            bool hasInner = (innerRadiusX > 0) || (innerRadiusY > 0);

            int steps = Math.Max(1, (int)Math.Ceiling(span / (Math.PI / 36)));
            List<int> points = new List<int>();
            int outerCount = (isFull && !hasInner) ? steps - 1 : steps;
            for (int i = 0; i <= outerCount; ++i)
            {
                double angle = startAngle + span * i / steps;
                points.Add(a(radiusX * Math.Sin(angle)));
                points.Add(a(-radiusY * Math.Cos(angle)));
            }
            if (hasInner)
            {
                for (int i = steps; i >= 0; --i)
                {
                    double angle = startAngle + span * i / steps;
                    points.Add(a(innerRadiusX * Math.Sin(angle)));
                    points.Add(a(-innerRadiusY * Math.Cos(angle)));
                }
            }
            else if (!isFull)
            {
                points.Add(0);
                points.Add(0);
            }
            return points.ToArray();
        }

        //
        // Swaps the x and y coordinates of each point (for charts with swapped x and y axes).
        //
        internal static int[] b(int[] coor)
        {
            if (coor == null)
            {
                return null;
            }
            int[] ret = new int[coor.Length];
            for (int i = 0; i + 1 < coor.Length; i += 2)
            {
                ret[i] = coor[i + 1];
                ret[i + 1] = coor[i];
            }
            return ret;
        }

        //
        // Rounds a coordinate to the nearest pixel.
        //
        internal static int a(double coor)
        {
            return (int)Math.Floor(coor + 0.5);
        }

        //
        // Returns the value, or the default if the value is NoValue.
        //
        internal static double a(double value, double defaultValue)
        {
            return (value == NoValue) ? defaultValue : value;
        }

        //
        // Whether the value is in the range of chart times used for dates (years 1800 to 2200).
        //
        internal static bool IsChartTime(double value)
        {
            return (value >= 5.67709344e+10) && (value <= 6.93937152e+10);
        }

        //
        // Normalizes an angle in radians to the range [0, 2 * PI).
        //
        internal static double NormalizeAngle(double angle)
        {
            return MathUtil.Mod(angle, TwoPI);
        }

        //
        // Whether an angle is on the arc going clockwise from startAngle to endAngle (radians).
        //
        internal static bool a(double startAngle, double angle, double endAngle)
        {
            double span = endAngle - startAngle;
            if (span < 0)
            {
                span = NormalizeAngle(span);
            }
            return NormalizeAngle(angle - startAngle) <= span;
        }

        //
        // The middle angle of the arc going clockwise from startAngle to endAngle (radians), normalized.
        //
        internal static double MiddleAngle(double startAngle, double endAngle)
        {
            double span = endAngle - startAngle;
            if (span < 0)
            {
                span = NormalizeAngle(span);
            }
            return NormalizeAngle(startAngle + span / 2);
        }

        //
        // The opposite alignment (1-9 as on a numeric keypad), eg. TopLeft becomes BottomRight.
        //
        internal static int a(int alignment)
        {
            return ((alignment >= 1) && (alignment <= 9)) ? 10 - alignment : alignment;
        }

        //
        // The alignment flipped vertically (top and bottom exchanged).
        //
        internal static int FlipVertical(int alignment)
        {
            if ((alignment >= 1) && (alignment <= 3))
            {
                return alignment + 6;
            }
            if ((alignment >= 7) && (alignment <= 9))
            {
                return alignment - 6;
            }
            return alignment;
        }

        //
        // The alignment flipped horizontally (left and right exchanged).
        //
        internal static int FlipHorizontal(int alignment)
        {
            if ((alignment >= 1) && (alignment <= 9))
            {
                switch ((alignment - 1) % 3)
                {
                    case 0:
                        return alignment + 2;
                    case 2:
                        return alignment - 2;
                }
            }
            return alignment;
        }

        //
        // Whether the alignment is on the right side (BottomRight, Right or TopRight).
        //
        internal static bool IsRightAligned(int alignment)
        {
            return (alignment == 3) || (alignment == 6) || (alignment == 9);
        }

        //
        // Simplifies the polyline from index start to end (Douglas Peucker). Points within the tolerance
        // of the simplified line are snapped onto the previous kept point, so that they become duplicates
        // that the compaction below removes.
        //
        internal static void a(double[] xs, double[] ys, int start, int end, double tolerance)
        {
            Stack<int> ranges = new Stack<int>();
            ranges.Push(start);
            ranges.Push(end);
            while (ranges.Count > 0)
            {
                int last = ranges.Pop();
                int first = ranges.Pop();
                if (last - first < 2)
                {
                    continue;
                }

                double x0 = xs[first];
                double y0 = ys[first];
                double dx = xs[last] - x0;
                double dy = ys[last] - y0;
                double length2 = dx * dx + dy * dy;
                double maxDistance = -1;
                int farthest = first;
                for (int i = first + 1; i < last; ++i)
                {
                    double t = (length2 > 0) ? ((xs[i] - x0) * dx + (ys[i] - y0) * dy) / length2 : 0;
                    t = Math.Max(0, Math.Min(1, t));
                    double ex = xs[i] - (x0 + t * dx);
                    double ey = ys[i] - (y0 + t * dy);
                    double distance = Math.Sqrt(ex * ex + ey * ey);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        farthest = i;
                    }
                }

                if (maxDistance > tolerance)
                {
                    ranges.Push(first);
                    ranges.Push(farthest);
                    ranges.Push(farthest);
                    ranges.Push(last);
                }
                else
                {
                    for (int i = first + 1; i < last; ++i)
                    {
                        xs[i] = x0;
                        ys[i] = y0;
                    }
                }
            }
        }

        //
        // Removes consecutive duplicated points from index start to end, moving the remaining points to
        // the front of the range. Returns the number of points left.
        //
        internal static int a(double[] xs, double[] ys, int start, int end)
        {
            if (end < start)
            {
                return 0;
            }
            int n = start;
            for (int i = start + 1; i <= end; ++i)
            {
                if ((xs[i] != xs[n]) || (ys[i] != ys[n]))
                {
                    ++n;
                    xs[n] = xs[i];
                    ys[n] = ys[i];
                }
            }
            return n - start + 1;
        }

        //
        // For scattered data (x, y and z in parallel, that is fewer z values than x * y grid points),
        // removes the points that have a missing x, y or z value. Grid data is left as it is.
        //
        internal static void a(ref double[] xData, ref double[] yData, ref double[] zData)
        {
            double[] cData = null;
            a(ref xData, ref yData, ref zData, ref cData);
        }

        //
        // As above, with the color values cData (parallel to z, may be null) filtered along.
        //
        internal static void a(ref double[] xData, ref double[] yData, ref double[] zData, ref double[] cData)
        {
            if ((xData == null) || (yData == null) || (zData == null) ||
                ((long)xData.Length * yData.Length <= zData.Length))
            {
                return;
            }

            int count = Math.Min(zData.Length, Math.Min(xData.Length, yData.Length));
            List<int> kept = new List<int>();
            for (int i = 0; i < count; ++i)
            {
                double x = xData[i];
                double y = yData[i];
                double z = zData[i];
                if ((x != NoValue) && (y != NoValue) && (z != NoValue) && !double.IsNaN(x) && !double.IsNaN(y) &&
                    !double.IsNaN(z))
                {
                    kept.Add(i);
                }
            }

            double[] newX = new double[kept.Count];
            double[] newY = new double[kept.Count];
            double[] newZ = new double[kept.Count];
            double[] newC = (cData == null) ? null : new double[kept.Count];
            for (int j = 0; j < kept.Count; ++j)
            {
                int i = kept[j];
                newX[j] = xData[i];
                newY[j] = yData[i];
                newZ[j] = zData[i];
                if (newC != null)
                {
                    newC[j] = cData[i];
                }
            }
            xData = newX;
            yData = newY;
            zData = newZ;
            cData = newC;
        }
    }
}
