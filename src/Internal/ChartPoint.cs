namespace ChartDirector.Internal
{
    internal class ChartPoint
    {

        public int X;
        public int Y;
        public BaseChart Chart;

        /// <summary>
        /// Creates a new chart point.
        /// </summary>
        /// <param name="x">X coordinate of the point</param>
        /// <param name="y">Y coordinate of the point</param>
        /// <param name="chart">Chart the point belongs to</param>
        internal ChartPoint(int x, int y, BaseChart chart)
        {
            this.X = x;
            this.Y = y;
            this.Chart = chart;
        }
    }
}
