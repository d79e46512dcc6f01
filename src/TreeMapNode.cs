/*
 * Represents one tree map node: a value, a label, colors, layout settings, an optional label box
 * and child nodes, plus the bounds a layout algorithm assigns through SetBounds. A node with no
 * value of its own reports the sum of its children's values, which is computed once and cached
 * until SetOrder resets it. CompareTo orders nodes by that value and then by their original index.
 * The public getters turn the unrounded bounds into rounded integer edges, whichever corner was
 * stored first.
 */
namespace ChartDirector {
    using System;
    using System.Collections.Generic;

    //
    // Represents a node in the treemap.
    //
    public class TreeMapNode : System.IComparable < TreeMapNode > {
        internal TreeMapNode parent;
        private string label;

        private List < TreeMapNode > children;
        internal ChartDirector.Internal.TreeMapLabelBox LabelBox;
        internal int fillColor = -1, edgeColor = -1, raisedEffect =
            -2147483647;
        /// <summary>
        /// Chart.NoValue means the node has no value of its own and takes its size from its
        /// children.
        /// </summary>
        private double nodeValue = ChartDirector.Chart.NoValue;
        internal ChartDirector.Internal.DataBinder ExtraFields;
        internal int LayoutMethod, LayoutDirection, SwapXY;
        /// <summary>
        /// Holds a ratio (stored as given), a multiplier (stored negated), or Chart.NoValue.
        /// </summary>
        internal double AspectRatio = ChartDirector.Chart.NoValue;
        internal int SortMode = -2;
        private double left, top, right, bottom;
        internal int order; // The original index of this node in the parent node
        /// <summary>
        /// Chart.NoValue marks the sum of child values as not yet computed; only SetOrder resets
        /// it.
        /// </summary>
        private double cachedValue = ChartDirector.Chart.NoValue;

        /// <summary>
        /// Dropped by SetOrder together with the cached value.
        /// </summary>
        internal TreeMapNode[] childCache;

        internal TreeMapNode(TreeMapNode parent, double value) {
            this.parent = parent;
            this.nodeValue = value;
        }

        internal void SetOrder(int order) {
            // Reassigning the index also resets both caches, so the value is recomputed on the
            // next request.
            this.order = order;
            this.cachedValue = ChartDirector.Chart.NoValue;
            this.childCache = null;
        }

        //
        // Implementation of IComparable
        //
        public int CompareTo(TreeMapNode rhs) {
            // Sorts ascending by getValue, so negative own values compare by magnitude. Equal
            // values fall back to order, which keeps the sort stable: two nodes of value 5 at
            // orders 2 and 1 sort with order 1 first.
            double value = getValue();
            double otherValue = rhs.getValue();
            if (value > otherValue) return 1;
            if (value < otherValue) return -1;

            //
            // Preserve input order
            //
            if (this.order > rhs.order) return 1;
            if (this.order < rhs.order) return -1;
            return 0;
        }

        public override string ToString() {
            // Prints the stored value, which is Chart.NoValue for a node sized by its children,
            // together with the unrounded bounds.
            return "[" + (string.ReferenceEquals(this.label, null) ? "null" :
                this.label) + "] = " + this.nodeValue.ToString() + " => (" + GetLeft().
                    ToString() + ", " + GetTop().ToString() + ") to (" + GetRight().ToString
                    () + ", " + GetBottom().ToString() + ")";
        }

        //
        // Get a child node
        //
        public virtual TreeMapNode getNode(int i) {
            // Out-of-range indexes, and any index on a node without children, give null.
            return i < 0 || i >= this.getNodeCount() ? null : this.children
                [i];
        }

        public virtual int getNodeCount() {
            return this.children == null ? 0 : this.children.Count;
        }

        public virtual void setData(double[] data, string[] labels,
            int[] colors) {
            // Replaces all children. The child count is the longer of data and labels: missing
            // values become Chart.NoValue and missing labels become null. Colors repeat
            // cyclically, so two colors over five children give c0, c1, c0, c1, c0, and no colors
            // give -1. Index 1073741823 is clamped to the child count, appending each child in
            // turn.
            this.children?.Clear();

            int count = Math.Max(ChartDirector.Internal.MathUtil.ArrayLength(data),
                ChartDirector.Internal.MathUtil.ArrayLength(labels));
            for (int i = 0; i < count; ++i) {
                int color = ChartDirector.Internal.MathUtil.ArrayLength(colors) > 0 ?
                    colors[i % colors.Length] : -1;
                AddChild(1073741823, ChartDirector.Internal.MathUtil.get < double > (data, i,
                    ChartDirector.Chart.NoValue), ChartDirector.Internal.MathUtil.get <
                    string > (labels, i, null), color);
            }
        }

        public virtual void setData(double[] value, string[] label) {
            setData(value, label, null);
        }

        public virtual void setData(double[] value) {
            setData(value, null, null);
        }

        private ChartDirector.Internal.DataBinder GetOrCreateExtraFields() {
            // Created on first use by any addExtraField overload.
            return this.ExtraFields ?? (this.ExtraFields = new ChartDirector.Internal.DataBinder());
        }

        public virtual void addExtraField(string[] texts) {
            GetOrCreateExtraFields().AddColumn(texts);
        }

        public virtual void addExtraField(double[] numbers) {
            GetOrCreateExtraFields().AddColumn(numbers);
        }

        public virtual void addExtraField(System.DateTime[] dates) {
            // Dates are converted with Chart.CTime and stored as a numeric column.
            addExtraField(ChartDirector.Chart.CTime(dates));
        }

        public virtual void addExtraField2(double[] numbers) {
            addExtraField(numbers);
        }

        public virtual void addExtraField2(System.DateTime[] dates) {
            addExtraField(dates);
        }

        public virtual void setColors(int fillColor, int edgeColor, int
            raisedEffect) {
            this.fillColor = fillColor;
            this.edgeColor = edgeColor;
            this.raisedEffect = raisedEffect;
        }

        public virtual void setColors(int fillColor, int edgeColor) {
            // -2147483647 is the same value the field starts with.
            setColors(fillColor, edgeColor, -2147483647);
        }

        public virtual void setColors(int fillColor) {
            setColors(fillColor, -1, -2147483647);
        }

        public virtual void setLayoutMethod(int layoutMethod, int
            layoutDirection, int swapXY) {
            this.LayoutMethod = layoutMethod;
            this.LayoutDirection = layoutDirection;
            this.SwapXY = swapXY;
        }

        public virtual void setLayoutMethod(int layoutMethod, int
            layoutDirection) {
            setLayoutMethod(layoutMethod, layoutDirection, 0);
        }

        public virtual void setLayoutMethod(int layoutMethod) {
            // Missing arguments default to direction 7 and swapXY 0.
            setLayoutMethod(layoutMethod, 7, 0);
        }

        public virtual void setLayoutAspectRatio(double ratio) {
            // A negative ratio clears the setting; 0 and positive ratios are stored unchanged.
            this.AspectRatio = ratio < 0 ? ChartDirector.Chart.NoValue : ratio;
        }

        public virtual void setLayoutAspectMultiplier(double multiplier) {
            // The multiplier is stored negated so its sign tells it apart from a ratio: 1.5 is
            // stored as -1.5, and 0 or less clears the setting.
            this.AspectRatio = multiplier <= 0 ? ChartDirector.Chart.NoValue :
                -multiplier;
        }

        public virtual TextBox setLabelFormat(string format, string font, int
            fontSize, int fontColor, int alignment) {
            // Each call creates a new label box that replaces any earlier one, and returns it so
            // the caller can style it further.
            this.LabelBox = new ChartDirector.Internal.TreeMapLabelBox();
            this.LabelBox.setText(format);
            this.LabelBox.setFontStyle(font);
            this.LabelBox.setFontSize(fontSize);
            this.LabelBox.setFontColor(fontColor);
            this.LabelBox.setAlignment(alignment);
            return this.LabelBox;
        }

        public virtual TextBox setLabelFormat(string format, string font, int
            fontSize, int fontColor) {
            return setLabelFormat(format, font, fontSize, fontColor,
                7);
        }

        public virtual TextBox setLabelFormat(string format, string font, int
            fontSize) {
            return setLabelFormat(format, font, fontSize,
                -65534, 7);
        }

        public virtual TextBox setLabelFormat(string format, string font) {
            return setLabelFormat(format, font, 10,
                -65534, 7);
        }

        public virtual TextBox setLabelFormat(string format) {
            return setLabelFormat(format, "Arial", 10,
                -65534, 7);
        }

        public virtual TextBox setLabelFormat() {
            // Shorter overloads default to alignment 7, font color -65534, Arial at size 10, and
            // the template {label}.
            return setLabelFormat("{label}", "Arial", 10,
                -65534, 7);
        }

        //
        // The bounding rect as a real number
        //
        internal double GetWidthValue() { return this.GetRight() - this.GetLeft(); }

        /// <summary>
        /// Both extents are signed and unrounded, so a layout that stored the edges in reverse
        /// order yields a negative value.
        /// </summary>
        internal double GetHeightValue() { return this.GetBottom() - this.GetTop(); }

        //
        // Get the rounded bounding box.
        //
        public virtual int getLeftX() {
            // Uses the smaller of the two x edges, so reversed bounds still give a proper
            // rectangle: left 30 and right 10 give getLeftX 10, getRightX 30 and getWidth 20.
            return ChartDirector.Internal.MathUtil.RoundToInt(Math.Min(this.GetLeft(), this.GetRight()));
        }

        public virtual int getTopY() {
            return ChartDirector.Internal.MathUtil.RoundToInt(Math.Min(this.GetTop(), this.GetBottom()));
        }

        public virtual int getWidth() {
            // Width comes from the rounded edges rather than from rounding the extent, so two
            // nodes that share an edge value also share the rounded edge, with no gap or overlap.
            return getRightX() - getLeftX();
        }

        public virtual int getHeight() {
            return getBottomY() - getTopY();
        }

        public virtual int getRightX() {
            return ChartDirector.Internal.MathUtil.RoundToInt(Math.Max(this.GetLeft(), this.GetRight()));
        }

        public virtual int getBottomY() {
            return ChartDirector.Internal.MathUtil.RoundToInt(Math.Max(this.GetTop(), this.GetBottom()));
        }

        public virtual void setPos(int x, int y, int w, int h) {
            // Converts position and size to corner coordinates, so x 10 and w 20 give edges 10 and
            // 30.
            this.SetBounds(x, y, x + w, y + h);
        }

        internal TreeMapNode AddChild(int index, double value, string label, int color) {
            if (this.children == null) this.children = new List < TreeMapNode > ();
            TreeMapNode node = new TreeMapNode(this, value);
            node.label = label;
            node.fillColor = color;
            // Clamp is given 0 and the current child count as limits, which is the range
            // List.Insert accepts.
            this.children.Insert(ChartDirector.Internal.MathUtil.Clamp(0, index, this.children.Count),
                node);

            return node;
        }

        internal TreeMapNode[] GetChildArray() {
            // Gives null when no child was ever added, and an empty array when setData cleared the
            // children and added none.
            return this.children == null ? null : this.children.ToArray();
        }

        //
        // Get the value of the node
        //
        public virtual double getValue() {
            // An own value is used as its magnitude, so -3 counts as 3.
            if (this.nodeValue != ChartDirector.Chart.NoValue)
                return Math.Abs(this.nodeValue);

            //
            // Compute the size for this node
            //
            if (this.cachedValue == ChartDirector.Chart.NoValue) {
                // The child sum is computed once and reused; a node with neither a value nor
                // children is worth 0.
                this.cachedValue = 0;
                if (this.children != null) {
                    for (int i = 0; i < this.children.Count; ++i)
                        this.cachedValue += this.children[i].getValue();
                }
            }

            return this.cachedValue;
        }

        public virtual string getLabel() {
            return this.label;
        }

        //
        // Set sorting of nodes
        //
        public virtual void setSorting(int mode) {
            this.SortMode = mode;
        }

        //
        // Specify the boundaries.
        //
        internal void SetBounds(double x0, double y0, double x1, double y1) {
            // Stores the corners exactly as given, without reordering; the layout algorithms pass
            // unrounded doubles here.
            this.left = x0;
            this.top = y0;
            this.right = x1;
            this.bottom = y1;
        }

        //
        // Get the bounding rect before rounding
        //
        internal double GetLeft() { return this.left; }

        internal double GetTop() { return this.top; }

        internal double GetRight() { return this.right; }

        internal double GetBottom() { return this.bottom; }
    }
}
