namespace ChartDirector.Internal {
    //
    // The text box used as the label of a tree map node.
    //
    class TreeMapLabelBox : TextBoxImpl2 {
        //
        // The max widths that the text may occupy when it runs horizontally or
        // at other angles inside the tree map node.
        //
        internal int HorizontalMaxWidth, VerticalMaxWidth;

        //
        // Construct the text box
        //
        internal TreeMapLabelBox() : base(null){ }

        internal override int getMaxWidth() {
            if ((this.maxWidth != -2147483647) && (this.maxWidth > 0))
                return this.maxWidth;
            else if (explicitWidth != -2147483647)
                return explicitWidth;
            else {
                //
                // By default, we compute the max width from the text angle.
                //
                double angle = MathUtil.Mod(this.getTextAngle(), 180);
                if ((angle <= 15) || (angle >= 165)) {
                    //
                    // Horizontal text, use at most the width of the tree map node.
                    //
                    if (this.HorizontalMaxWidth > 0)
                        return this.HorizontalMaxWidth;
                } else if ((angle >= 75) || (angle <= 105)) {
                    //
                    // Other angles, use at most the height of the tree map
                    // node.
                    //
                    if (this.VerticalMaxWidth > 0)
                        return this.VerticalMaxWidth;
                }
            }

            return getDefault().getMaxWidth();
        }
    }
}
