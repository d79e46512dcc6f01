namespace ChartDirector.Internal
{
    /// <summary>
    /// A point on an interpolated spline curve.
    /// </summary>
    internal class SplinePoint
    {
        // The x and y pixel coordinates of the point
        internal double X;
        internal double Y;

        // True if the curve from this point to the next one crosses a gap in the data
        internal bool IsGap;

        internal SplinePoint(double x, double y, bool isGap)
        {
            X = x;
            Y = y;
            IsGap = isGap;
        }
    }
}
