namespace ChartDirector.Internal {
    using System;

    //
    // The abstract class for all algorithms
    //
    abstract class TreeMapLayout {

        internal int Level;
        internal abstract void Layout(TreeMapNode[] nodes, double x0, double y0,
            double x1, double y1);

        internal void SetLevel(int level) { this.Level = level; }

        /// <summary>
        /// A square counts as horizontal. Signs are ignored, so rectangles given with reversed
        /// corners are classified the same way.
        /// </summary>
        internal static bool IsHorizontal(double width, double height) {
            return Math.Abs(width) >= Math.Abs(height);
        }

        /// <summary>
        /// Always at least 1, whatever the order of the arguments: (2, 8) and (8, 2) both give 4. A
        /// zero in only one argument gives infinity.
        /// </summary>
        internal static double GetAspectRatio(double a, double b) {
            a = Math.Abs(a);
            b = Math.Abs(b);
            return a < b ? b / a : a / b;
        }

        //
        // Find the sum of the size of the nodes
        //
        internal static double SumValues(TreeMapNode[] nodes) {
            return SumValuesRange(nodes, 0, nodes.Length);
        }

        internal static double SumValuesRange(TreeMapNode[] nodes, int start, int end) {
            double sum = 0;
            for (int i = start; i < end; ++i)
                sum += nodes[i].getValue();

            return sum;
        }

        //
        // Layout nodes between index start and end (i.e. end is not included).
        // x0 - x1 and y0 - y1 define the bounding rect available. Layout
        // direction is left to right if horizontal is true, bottom to top if
        // false.
        //
        internal static void LayoutSlice(TreeMapNode[] nodes, int start, int end,
            double x0, double y0, double x1, double y1, bool horizontal) {

            //
            // Compute the sum of the nodes
            //
            double total = SumValuesRange(nodes, start, end);
            // With a zero or negative total, the nodes in the range get no bounds set.
            if (total <= 0) return;

            if (horizontal) {
                //
                // Layout the nodes in left to right direction
                //
                double scale = (x1 - x0) / total;
                for (int i = start; i < end; ++i) {
                    // The last node is snapped to x1, so rounding in scale never leaves a gap or
                    // overshoot. For example, values 1, 2 and 3 across 0..100 give edges at 16.67,
                    // 50 and exactly 100.
                    double next = i == end - 1 ? x1 : x0 +
                        nodes[i].getValue() * scale;
                    nodes[i].SetBounds(x0, y0, next, y1);
                    // Each slice starts where the previous one ended, so the slices are
                    // contiguous.
                    x0 = next;
                }
            } else {
                //
                // Layout the nodes in bottom to top direction
                //
                double scale = (y1 - y0) / total;
                for (int i = start; i < end; ++i) {
                    double next = i == end - 1 ? y1 : y0 +
                        nodes[i].getValue() * scale;
                    nodes[i].SetBounds(x0, y0, x1, next);
                    y0 = next;
                }
            }
        }
    }
}
