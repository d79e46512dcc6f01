namespace ChartDirector
{
    using System.Collections.Generic;

    /// <summary>
    /// Polar line chart layer using Cubic Spline interpolation. A Cubic Spline is a sectionwise
    /// cubic function that connects all data points together with continuity of the first two
    /// derivatives. 
    /// </summary>
    public class PolarSplineLineLayer : PolarLineLayer
    {
        private double tension;

        /// <summary>
        /// Set the tension of the Spline curves.
        /// </summary>
        /// <param name="tension">The tension of the curves.</param>
        public virtual void setTension(double tension)
        {
            this.tension = tension;
        }

        internal override void onPaint()
        {
            if (pointCount < 3)
            {
                // Spline requires at least 3 points. Otherwise performs linear interpolation.
                base.onPaint();
                return;
            }

            // Construct a list of interpolation points between the data points     
            List<ChartDirector.Internal.SplinePoint> coors = new List<ChartDirector.Internal.SplinePoint>();
            getInterpolatedPoints(coors);

            // Now draw the lines between the interpolation points
            Canvas.FlushCanvas();
            for (int i = 0; i < coors.Count - 1; ++i)
            {
                ChartDirector.Internal.SplinePoint p0 = coors[i];
                ChartDirector.Internal.SplinePoint p1 = coors[i + 1];
                if (p0.IsGap)
                {
                    Canvas.DrawLineWidth(p0.X, p0.Y, p1.X, p1.Y, gapColor, gapWidth != -1 ? gapWidth : lineWidth);
                }
                else
                {
                    Canvas.DrawLineWidth(p0.X, p0.Y, p1.X, p1.Y, fillColor, lineWidth);
                }
            }
        }

        private void getInterpolatedPoints(List<ChartDirector.Internal.SplinePoint> coors)
        {
            double n = (1 - tension) / 2f;
            double[] nextMatrix = {-n, 2 - n, n - 2, n, 2 * n, n - 3, 3 - 2 * n, -n, -n, 0, n, 0, 0, 1, 0, 0};

            if (closeLoop)
            {
                getSplinePoints(coors, nextMatrix, nextMatrix, nextMatrix);
                getSplinePoints(coors, nextMatrix, xCoords[pointCount - 2], yCoords[pointCount - 2], xCoords[pointCount - 1], yCoords[pointCount - 1], xCoords[0], yCoords[0], xCoords[1], yCoords[1], (sourceIndexes[pointCount - 1] != (values.Length - 1)) || (sourceIndexes[0] != 0));
                coors.Add(new ChartDirector.Internal.SplinePoint(xCoords[0], yCoords[0], true)); // end the curve at the first point
            }
            else
            {
                getSplinePoints(coors, nextMatrix, nextMatrix, nextMatrix);
                coors.Add(new ChartDirector.Internal.SplinePoint(xCoords[pointCount - 1], yCoords[pointCount - 1], true)); // end the curve at the last point
            }
        }
    }
}
