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
        /// <param name="A_0">X coordinate of the point</param>
        /// <param name="A_1">Y coordinate of the point</param>
        /// <param name="A_2">Chart the point belongs to</param>
        internal ChartPoint(int A_0, int A_1, BaseChart A_2)
        {
            this.X = A_0;
            this.Y = A_1;
            this.Chart = A_2;
        }
    }
}
