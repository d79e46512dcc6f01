namespace ChartDirector
{
    /// <summary>
    /// This layer fills the region between two lines.
    /// </summary>
    public class InterLineLayer : Layer
    {
        // The two lines bounding the region.
        private LineObj line1;
        private LineObj line2;
        private int lineColor1;
        private int lineColor2;
        private int gapColor1;
        private int gapColor2;

        // Creates the layer. Can only be created by the ChartDirector chart library.
        internal InterLineLayer(LineObj line1, LineObj line2, int lineColor1,
            int lineColor2)
        {
            this.line1 = line1;
            this.line2 = line2;
            this.lineColor1 = lineColor1;
            // A lineColor2 of -1 means "same as the first line", so both lines then use
            // lineColor1.
            this.lineColor2 = lineColor2 == -1 ? lineColor1 : lineColor2;
            // The gap colors start as the two line colors and change only when setGapColor is
            // called.
            this.gapColor1 = lineColor1;
            // This reads the resolved field, not the parameter, so a -1 passed as lineColor2 never
            // becomes a gap color.
            this.gapColor2 = this.lineColor2;
        }

        /// <summary>
        /// Set the gap colors between the two lines.
        /// </summary>
        /// <param name="gapColor12">The color of the gap between the first line and the
        /// second line.</param>
        /// <param name="gapColor21">The color of the gap between the second line and the
        /// first line. The default is -1, which means it is the same as gapColor12.</param>
        public virtual void setGapColor(int gapColor12, int gapColor21)
        {
            this.gapColor1 = gapColor12;
            this.gapColor2 = (gapColor21 == -1) ? gapColor12 : gapColor21;
        }

        /// <summary>
        /// Set the gap colors between the two lines.
        /// </summary>
        /// <param name="gapColor">The color of the gap between the two lines.</param>
        public virtual void setGapColor(int gapColor)
        {
            // Passing -1 gives both gaps the same color.
            setGapColor(gapColor, -1);
        }


        // Fills the region between the two lines within the plot area.
        internal override void paint()
        {
            // If either line is missing there is no region to fill, so nothing is drawn.
            if ((line1 != null) && (line2 != null))
                LineObj.DrawRegionFill(getPainter(), line1, line2, lineColor1, lineColor2,
                    gapColor1, gapColor2, PlotX, PlotY, PlotWidth, PlotHeight);
        }

        // Overrides Layer.getImageMap. This layer does not support image maps,
        // so it just returns null.
        internal override int[] getImageMap(int dataSet, int dataItem)
        {
            return null;
        }
    }
}
