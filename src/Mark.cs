/*
 * Marks one value on an axis with a label, a line and a tick. The label behaviour comes from the
 * text box base, and the class adds the value and the drawing settings. HasText, HasLine and
 * IsInAxisRange report whether each part should be drawn, and getLine exposes the mark's axis
 * position as a line.
 */
namespace ChartDirector
{
    using ChartDirector.Internal;

    public class Mark : TextBoxImpl2
    {
        private Axis axis;
        internal double value;
        internal int lineColor = -65535;
        internal int tickColor = -65535;
        internal int lineWidth = 1;
        internal bool drawOnTop = true;
        internal bool isLeftAligned = true;

        internal Mark(DrawArea finalDrawArea, Axis axis1) : base(finalDrawArea)
        {
            this.axis = axis1;
            this.setAlignment(-1);
        }

        public virtual void setValue(double v)
        {
            this.value = v;
        }

        /// <summary>
        /// A text or tick color of -1 means the line color is used for that part.
        /// </summary>
        public virtual void setMarkColor(int lineColor, int textColor, int tickColor)
        {
            this.lineColor = lineColor;
            this.setFontColor((textColor == -1) ? lineColor : textColor);
            this.tickColor = (tickColor == -1) ? lineColor : tickColor;
        }

        public virtual void setMarkColor(int lineColor, int textColor)
        {
            this.setMarkColor(lineColor, textColor, -1);
        }

        public virtual void setMarkColor(int lineColor)
        {
            this.setMarkColor(lineColor, -1, -1);
        }

        public virtual void setLineWidth(int w)
        {
            this.lineWidth = w;
        }

        public virtual void setDrawOnTop(bool b)
        {
            this.drawOnTop = b;
        }

        public override void setAlignment(int a)
        {
            // isLeftAligned is true only for alignment -1, which the constructor also sets.
            this.isLeftAligned = a == -1;
            base.setAlignment(a);
        }

        internal bool HasText()
        {
            return !IsEmpty() && !(this.getTextColor() == -16777216);
        }

        internal bool HasLine()
        {
            return this.lineWidth > 0 && this.lineColor != -16777216;
        }

        internal bool IsInAxisRange()
        {
            return this.axis.InRange(this.value);
        }

        public virtual LineObj getLine()
        {
            return new MarkLine(this);
        }

        /// <summary>
        /// Converts the value to a pixel on the axis; for a vertical axis it is counted from the
        /// opposite end by subtracting it from the axis length.
        /// </summary>
        private double GetPosition()
        {
            return this.axis.IsVertical() ? (this.axis.GetLength() - this.axis.ToPixel(this.value)) : this.axis.ToPixel(this.value);
        }

        public override string getImageCoor(int offsetX, int offsetY)
        {
            // Marks outside the axis range report coordinates built from an all-zero rectangle
            // rather than the text box's own.
            return this.IsInAxisRange() ? base.getImageCoor(offsetX, offsetY) : ImageMapUtil.a(new int[] { 0, 0, 0, 0 }, 0, 0);
        }

        private class MarkLine : LineObj
        {
            private Mark mark;

            internal MarkLine(Mark mark)
            {
                this.mark = mark;
            }

            /// <summary>
            /// Returns the same position for every x, so the line is constant along the axis it
            /// crosses.
            /// </summary>
            internal override double getY(double x)
            {
                return this.mark.GetPosition();
            }
        }
    }
}
