namespace ChartDirector.Internal
{
    /// <summary>
    /// A text box whose angle can be set separately. The separate angle is used when the base angle is unset.
    /// </summary>
    class RotatedTextBox : TextBoxImpl2
    {
        /// <summary>
        /// Marks that the base text angle is unset.
        /// </summary>
        internal const double UnsetAngle = 0.000135792468;

        /// <summary>
        /// The separately set angle, reduced to below 360 degrees
        /// </summary>
        double indirectRotationFixedRotationAngle_;

        internal RotatedTextBox(DrawArea d)
            : base(d)
        {
        }

        /// <summary>
        /// Sets the angle, and invalidates the text box if the effective angle changes.
        /// </summary>
        /// <param name="textAngle">the angle in degrees.</param>
        internal void SetAngle(double textAngle)
        {
            double oriAngle = getTextAngle();
            this.indirectRotationFixedRotationAngle_ = MathUtil.Mod(textAngle, 360);

            if (oriAngle != getTextAngle())
            {
                this.invalidate();
            }
        }

        /// <summary>
        /// Returns the base text angle, or the separately set angle if the base angle is unset.
        /// </summary>
        internal override double getTextAngle()
        {
            double angle = base.getTextAngle();
            return (angle != UnsetAngle) ? angle : this.indirectRotationFixedRotationAngle_;
        }
    }

    /// <summary>
    /// A text box whose maximum width falls back to its explicit width.
    /// </summary>
    class WidthLimitedTextBox : TextBoxImpl2
    {
        internal WidthLimitedTextBox(DrawArea d)
            : base(d)
        {
        }

        internal override int getMaxWidth()
        {
            TextBoxImpl2 cur = this;

            while (cur.maxWidth == -2147483647)
            {
                // This textbox does not have a value for the max width. Move to default.
                cur = cur.getDefault();
            }

            if ((cur != cur.getDefault()) && (cur.maxWidth > 0))
            {
                return cur.maxWidth;
            }

            int ret = GetExplicitWidth();
            return (ret > 0) ? ret : int.MaxValue;
        }
    }
}
