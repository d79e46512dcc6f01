namespace ChartDirector {
    /// <summary>
    /// Represents a visual object in the chart that can be inserted into a chart.
    /// </summary>
    public abstract class DrawObj : System.IComparable<DrawObj> {
        /// <summary>
        /// An object whose z-order is never set keeps 65535, so it sorts after every object set to
        /// a lower value.
        /// </summary>
        internal int ZOrder=65535;

        /// <summary>
        /// Set the z-order
        /// </summary>
        /// <param name="z">Z-order of the object. The default z-order is 0.</param>
        public virtual void setZOrder(int z) {
            ZOrder=z;
        }
        /// <summary>
        /// (Internal method for implementing generic collection)
        /// </summary>
        public virtual int CompareTo(DrawObj obj) {
            // obj is dereferenced and must not be null. A smaller ZOrder sorts first, and equal
            // values compare as 0.
            int otherZOrder=obj.ZOrder;
            if (ZOrder<otherZOrder) { return -1; }
            else if (ZOrder>otherZOrder) { return 1; }
            else { return 0; }
        }
        internal abstract void paint(DrawArea d);

        //
        // Hide the no parameters constructor
        //
        protected DrawObj() {}
    }
}
