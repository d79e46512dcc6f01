/*
 * Paints the area layer as one filled polygon through the laid-out valid points, outlined in the
 * border color.
 */
namespace ChartDirector
{
    /// <summary>
    /// Polar area chart layer.
    /// </summary>
    public class PolarAreaLayer : PolarLayer
    {
        internal override void onPaint()
        {
            double[] xs = new double[pointCount];
			double[] ys = new double[pointCount];
            // Only the first pointCount slots hold valid points, because layoutChart skips NoValue
            // items and leaves the trailing slots at zero.
            System.Array.Copy(xCoords, 0, xs, 0, pointCount);
            System.Array.Copy(yCoords, 0, ys, 0, pointCount);
            Canvas.polygon(xs, ys, borderColor, fillColor);
    }
    }
}
