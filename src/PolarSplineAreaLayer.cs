namespace ChartDirector
{
    using System.Collections.Generic;

    /// <summary>
    /// Polar area chart layer using Cubic Spline interpolation. A Cubic Spline is a sectionwise
    /// cubic function that connects all data points together with continuity of the first two
    /// derivatives. 
    /// </summary>
    public class PolarSplineAreaLayer : PolarAreaLayer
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
                // Spline requires at least 3 valid points.
                return;
            }

            // Construct a list of interpolation points between the data points     
            List<ChartDirector.Internal.SplinePoint> coors = new List<ChartDirector.Internal.SplinePoint>();
            getInterpolatedPoints(coors);

            // paint the curve
            double[] xs = new double[coors.Count];
            double[] ys = new double[coors.Count];
            for (int i = 0; i < coors.Count; ++i)
            {
                ChartDirector.Internal.SplinePoint point = coors[i];
                xs[i] = point.X;
                ys[i] = point.Y;
            }
            Canvas.polygon(xs, ys, borderColor, fillColor);
        }

        private void getInterpolatedPoints(List<ChartDirector.Internal.SplinePoint> coors)
        {
            double a = (1f - tension) / 2;
            double[] nextMatrix = {-a, 2 - a, a - 2, a, 2 * a, a - 3, 3 - 2 * a, -a, -a, 0, a, 0, 0, 1, 0, 0};

            // The area is always closed, so the segment from the last point back to the first is added
            getSplinePoints(coors, nextMatrix, nextMatrix, nextMatrix);
            getSplinePoints(coors, nextMatrix, xCoords[pointCount - 2], yCoords[pointCount - 2], xCoords[pointCount - 1], yCoords[pointCount - 1], xCoords[0], yCoords[0], xCoords[1], yCoords[1], (sourceIndexes[pointCount - 1] != (values.Length - 1)) || (sourceIndexes[0] != 0));
        }
    }
}
