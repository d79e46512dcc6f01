using System;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// The radial axis of a PolarChart. It maps data values to the distance from the center of the
    /// chart, and draws its labels along a line from the center. The scale, labels and styles are set
    /// as on the other axes.
    /// </summary>
    public class RadialAxis : Axis
    {
        internal RadialAxis(PolarChart chart, DrawArea drawArea, NumberFormatter numberFormat)
            : base(chart, drawArea, numberFormat)
        {
            // The center of the chart is the value 0, so the auto scale always starts from zero.
            SetScaleParams(0.1, 0.1, 1);
        }

        //
        // Fill the band between the radii r1 and r2. The band is a ring, or a polygonal ring if the
        // angles (in degrees) of the polygon vertices are given.
        //
        internal static void plotGrid(DrawArea d, int cx, int cy, int r1, int r2, double[] angles, int color)
        {
            if (angles == null)
            {
                d.DrawBandRing(cx, cy, r2, r2, r1, r1, color, color);
                return;
            }

            int n = angles.Length;
            if (r1 == 0)
            {
                double[] x = new double[n];
                double[] y = new double[n];
                for (int i = 0; i < n; ++i)
                {
                    double angle = angles[i] * Math.PI / 180;
                    x[i] = cx + r2 * Math.Sin(angle);
                    y[i] = cy - r2 * Math.Cos(angle);
                }
                d.polygon(x, y, color, color);
                return;
            }

            //
            // The outer polygon goes round one way and the inner polygon the other way, joined at the
            // first vertex, so the inner polygon becomes a hole.
            //
            double[] ringX = new double[2 * n + 2];
            double[] ringY = new double[2 * n + 2];
            for (int i = 0; i <= n; ++i)
            {
                double angle = angles[i % n] * Math.PI / 180;
                double sin = Math.Sin(angle);
                double cos = Math.Cos(angle);
                ringX[i] = cx + r2 * sin;
                ringY[i] = cy - r2 * cos;
                ringX[2 * n + 1 - i] = cx + r1 * sin;
                ringY[2 * n + 1 - i] = cy - r1 * cos;
            }
            d.polygon(ringX, ringY, color, color);
        }

        //
        // Draw the circle of radius r, or the polygon if the angles (in degrees) of its vertices are
        // given, using the given line color and width.
        //
        internal static void plotGrid(DrawArea d, int cx, int cy, int r, double[] angles, int color, int width)
        {
            if (r <= 0)
                return;

            if (angles == null)
            {
                d.DrawBandRingFill(cx, cy, r, r, 0, 0, color, color, width, unchecked((int)0xff000000), false);
                return;
            }

            int n = angles.Length;
            double angle = angles[n - 1] * Math.PI / 180;
            double x0 = cx + r * Math.Sin(angle);
            double y0 = cy - r * Math.Cos(angle);
            for (int i = 0; i < n; ++i)
            {
                angle = angles[i] * Math.PI / 180;
                double x1 = cx + r * Math.Sin(angle);
                double y1 = cy - r * Math.Cos(angle);
                d.line(x0, y0, x1, y1, color, width);
                x0 = x1;
                y0 = y1;
            }
        }
    }
}
