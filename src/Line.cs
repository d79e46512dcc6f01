namespace ChartDirector
{
    /// <summary>
    /// Represents a line within the chart. 
    /// </summary>
    public class Line : DrawObj
    {
        /// <summary>
        /// Set the z-order relative to the entire chart area.
        /// </summary>
        /// <param name="z">The z-order of the line.</param>
        public override void setZOrder(int z)
        {
            // Only forwards to the base class.
            base.setZOrder(z);
        }

        /// <summary>
        /// Sets the position of the line.
        /// </summary>
        /// <param name="x1">X coordinate of start point.</param>
        /// <param name="y1">Y coordinate of start point.</param>
        /// <param name="x2">X coordinate of end point.</param>
        /// <param name="y2">Y coordinate of end point.</param>
        public virtual void setPos(int x1, int y1, int x2, int y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        /// <summary>
        /// Sets the colour of the line.
        /// </summary>
        /// <param name="c">The line colour.</param>
        public virtual void setColor(int c)
        {
            this.color = c;
        }

        /// <summary>
        /// Sets the width of the line.
        /// </summary>
        /// <param name="w">The line width.</param>
        public virtual void setWidth(int w)
        {
            // There is no range check here; the width goes to DrawArea.line unchanged.
            this.lineWidth = w;
        }

        internal override void paint(DrawArea d)
        {
            // Drawing reads the fields at paint time, so setter calls made before painting take
            // effect; unset colour and width fall back to Chart.LineColor and 1.
            d.line(x1, y1, x2, y2, color, lineWidth);
        }

        /// <summary>
        /// Until setPos is called, all four coordinates stay zero, so the line is drawn as a single
        /// point at the origin.
        /// </summary>
        int x1, y1, x2, y2 ;                        // coordinate of the line
        int color = Chart.LineColor ;                   // line color
        int lineWidth = 1 ;                             // line width
    }
}
