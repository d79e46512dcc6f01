namespace ChartDirector {
    /// <summary>
    /// An rectangular object with many properties that can be adjusted.
    /// </summary>
    public abstract class Box : DrawObj {
        internal BaseChart Chart;

        /// <summary>
        /// Set the absolute position of the box in the image.
        /// </summary>
        /// <param name="x">The x coordinate of the left side of the box</param>
        /// <param name="y">The y coordinate of the top side of the box</param>
        public abstract void setPos(int x, int y);

        /// <summary>
        /// Set the absolute size of the box
        /// </summary>
        /// <param name="w">The width of the box</param>
        /// <param name="h">The height of the box</param>
        public abstract void setSize(int w, int h);

        /// <summary>
        /// Set the background fill and border color of the box.
        /// </summary>
        /// <param name="color">The background fill color</param>
        /// <param name="edgeColor">The border color</param>
        /// <param name="raisedEffect">The raised effect, -1 if lowered</param>
        public abstract void setBackground(int color, int edgeColor, int raisedEffect);
        /// <summary>
        /// Set the background fill and border color of the box.
        /// </summary>
        /// <param name="color">The background fill color</param>
        /// <param name="edgeColor">The border color</param>
        public virtual void setBackground(int color, int edgeColor) {
            setBackground(color, edgeColor, 0);
        }
        /// <summary>
        /// Set the background fill and border color of the box.
        /// </summary>
        /// <param name="color">The background fill color</param>
        public virtual void setBackground(int color) {
            setBackground(color, -1, 0);
        }
        /// <summary>
        /// Set the z-order of the box.
        /// </summary>
        /// <param name="z">
        /// <para>The z-order of the box. Larger z-order draws on top of smaller z-order.</para>
        /// <para>The default z-order is 0, which is also the z-order for the axis.</para>
        /// </param>
        public override void setZOrder(int z) {
            base.setZOrder(z);
        }
        /// <summary>
        /// Get the x coordinate of the left side of the box.
        /// </summary>
        /// <returns>x coordinate of the left side of the box</returns>
        public abstract int getLeftX();
        /// <summary>
        /// Get the y coordinate of the top side of the box.
        /// </summary>
        /// <returns>y coordinate of the top side of the box</returns>
        public abstract int getTopY();
        /// <summary>
        /// Get the width of the box.
        /// </summary>
        /// <returns>width of the box</returns>
        public abstract int getWidth();
        /// <summary>
        /// Get the height of the box.
        /// </summary>
        /// <returns>height of the box</returns>
        public abstract int getHeight();
        /// <summary>
        /// Get the HTML image map coordinates corresponding to this box.
        /// </summary>
        /// <returns>The HTML image map area tag.</returns>
        public virtual string getImageCoor() {
            return getImageCoor(0, 0);
        }
        /// <summary>
        /// Get the HTML image map coordinates corresponding to this box.
        /// </summary>
        /// <param name="offsetX">Offset the x coordinates in the HTML image map by this value.</param>
        /// <param name="offsetY">Offset the y coordinates in the HTML image map by this value.</param>
        /// <returns>The HTML image map area tag.</returns>
        public abstract string getImageCoor(int offsetX, int offsetY);
        /// <summary>
        /// Until this is called, Chart is null and PaintWithEdge applies no chart corner values.
        /// </summary>
        internal void SetChart(BaseChart chart) {
            Chart = chart;
        }
        /// <summary>
        /// Set rounded corners
        /// </summary>
        /// <param name="r1">radius for top-left corner</param>
        /// <param name="r2">radius for top-right corner</param>
        /// <param name="r3">radius for bottom-right corner</param>
        /// <param name="r4">radius for bottom-left corner</param>
        public virtual void setRoundedCorners(int r1, int r2, int r3, int r4) {
            // Passing -1 for r2, r3 or r4 copies r1, so (8, -1, -1, 0) gives 8, 8, 8, 0. Other
            // negative values are stored as given and later count as unset.
            if (r2 == -1) {
                r2 = r1;
            }
            if (r3 == -1) {
                r3 = r1;
            }
            if (r4 == -1) {
                r4 = r1;
            }
            topLeftRadius = r1;
            topRightRadius = r2;
            bottomRightRadius = r3;
            bottomLeftRadius = r4;
        }
        /// <summary>
        /// Set rounded corners
        /// </summary>
        /// <param name="radius">Radius for rounded corners</param>
        public virtual void setRoundedCorners(int radius) {
            setRoundedCorners(radius, radius, radius, radius);
        }
        /// <summary>
        /// Set rounded corners with the default radius (10 pixels)
        /// </summary>
        public virtual void setRoundedCorners() {
            setRoundedCorners(10, 10, 10, 10);
        }
        /// <summary>
        /// -1 means unset. DrawRoundedRect may replace an unset corner with a chart value, and
        /// otherwise draws it square.
        /// </summary>
        int topLeftRadius = -1;
        int topRightRadius = -1;
        int bottomRightRadius = -1;
        int bottomLeftRadius = -1;
        //
        // Hide the no parameters constructor
        //
        protected Box() {}
        internal void PaintWithEdge(DrawArea drawArea, int left, int top, int right, int bottom, int fillColor, int edgeColor, int raisedEffect, bool enlargeRadius) {
            int topLeft=topLeftRadius;
            int topRight=topRightRadius;
            int bottomRight=bottomRightRadius;
            int bottomLeft=bottomLeftRadius;
            // Only positive radii grow by one, so 10 becomes 11. A zero corner stays square, and a
            // negative one stays unset so it can still take a chart value.
            if (enlargeRadius) {
                if (topLeft>0) { topLeft++; }
                if (topRight>0) { topRight++; }
                if (bottomRight>0) { bottomRight++; }
                if (bottomLeft>0) { bottomLeft++; }
            }
            DrawRoundedRect(drawArea, Chart, left, top, right, bottom, topLeft, topRight, bottomRight, bottomLeft, fillColor, edgeColor, raisedEffect);
        }
        //
        // Paint the rectangular box with rounded corners
        //
        internal static void DrawRoundedRect(DrawArea drawArea, BaseChart chart, int left, int top, int right, int bottom, int topLeft, int topRight, int bottomRight, int bottomLeft, int fillColor, int edgeColor, int raisedEffect) {
            // Negative radii mean the corner is still unset. When a chart is given and the box
            // covers a whole side of the draw area, the unset corners on that side take the
            // chart's value for that corner.
            if (chart != null) {
                // The box spans the full width along the top edge, so its top corners are the
                // image's top corners.
                if ((left == 0) && (right == drawArea.getWidth() - 1) && (top == 0)) {
                    if (topLeft < 0) {
                        topLeft = (int) chart.getProperty(263);
                    }
                    if (topRight < 0) {
                        topRight = (int) chart.getProperty(265);
                    }
                }
                // The box spans the full height along the left edge.
                if ((left == 0) && (top == 0) && (bottom == drawArea.getHeight() - 1)) {
                    if (topLeft < 0) {
                        topLeft = (int) chart.getProperty(263);
                    }
                    if (bottomLeft < 0) {
                        bottomLeft = (int) chart.getProperty(257);
                    }
                }
                // The box spans the full height along the right edge.
                if ((right == drawArea.getWidth() - 1) && (top == 0) && (bottom == drawArea.getHeight() - 1)) {
                    if (topRight < 0) {
                        topRight = (int) chart.getProperty(265);
                    }
                    if (bottomRight < 0) {
                        bottomRight = (int) chart.getProperty(259);
                    }
                }
                // The box spans the full width along the bottom edge.
                if ((left == 0) && (right == drawArea.getWidth() - 1) && (bottom == drawArea.getHeight() - 1)) {
                    if (bottomRight < 0) {
                        bottomRight = (int) chart.getProperty(259);
                    }
                    if (bottomLeft < 0) {
                        bottomLeft = (int) chart.getProperty(257);
                    }
                }
            }
            // Any radius that is still negative is drawn as 0, which gives a square corner. When
            // chart is null, every unset corner ends up here.
            drawArea.DrawRoundRect(left, top, right, bottom, System.Math.Max(topLeft, 0), System.Math.Max(topRight, 0), System.Math.Max(bottomRight, 0), System.Math.Max(bottomLeft, 0), fillColor, edgeColor, raisedEffect);
        }
    }
}
