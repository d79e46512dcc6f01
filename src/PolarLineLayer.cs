namespace ChartDirector
{
    /// <summary>
    /// Polar line chart layer.
    /// </summary>

    public class PolarLineLayer : PolarLayer
    {
        internal bool closeLoop = true;
        internal int gapColor = unchecked((int)0xff000000);
        internal int gapWidth = -1;

        /// <summary>
        /// Set whether the last point should be connected to the first point.
        /// </summary>
        /// <param name="b">Whether we should close the chart by connecting the last point to the
        /// first point.</param>
        public virtual void setCloseLoop(bool b)
        {
            this.closeLoop = b;
        }

        /// <summary>
        /// Set the line color and width that should be drawn to mark a gap in the line chart
        /// when a NoValue data point is encountered.
        /// </summary>
        /// <param name="lineColor">The color of the gap.</param>
        /// <param name="lineWidth">The line width of the gap.</param>
        public virtual void setGapColor(int lineColor, int lineWidth)
        {
            this.gapColor = lineColor;
            this.gapWidth = lineWidth;
        }

        public virtual void setGapColor(int lineColor)
        {
            setGapColor(lineColor, -1);
        }

        internal override void onPaint()
        {
            Canvas.FlushCanvas();
            for (int i = 0; i < pointCount - 1; ++i)
            {
                if (sourceIndexes[i] + 1 != sourceIndexes[i + 1])
                {
                    // Not adjacent in data item, draw gap line
                    Canvas.DrawLineWidth(xCoords[i], yCoords[i], xCoords[i + 1], yCoords[i + 1], gapColor, gapWidth != -1 ? gapWidth : lineWidth);
                }
                else
                {
                    // Adjacent in data item, draw regular line
                    Canvas.DrawLineWidth(xCoords[i], yCoords[i], xCoords[i + 1], yCoords[i + 1], fillColor, lineWidth);
                }
            }

            if ((pointCount > 1) && closeLoop)
            {
                if ((sourceIndexes[0] != 0) || (sourceIndexes[pointCount - 1] != (values.Length - 1)))
                {
                    Canvas.DrawLineWidth(xCoords[pointCount - 1], yCoords[pointCount - 1], xCoords[0], yCoords[0], gapColor, gapWidth != -1 ? gapWidth : lineWidth);
                }
                else
                {
                    Canvas.DrawLineWidth(xCoords[pointCount - 1], yCoords[pointCount - 1], xCoords[0], yCoords[0], fillColor, lineWidth);
                }
            }
        }
    }
}
