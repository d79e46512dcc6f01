/*
 * Implements four ways to divide a rectangle among an array of tree map nodes, in proportion to
 * their getValue results, and writes each result through SetBounds. Slice-and-dice cuts bands in
 * one fixed direction or alternates direction from node to node. Squarified repeatedly takes a run
 * of nodes whose worst aspect ratio keeps improving and lays it as a strip across the shorter
 * side. The adaptive variant stacks full-width rows in increasing y and may merge its last two
 * rows. The binary layout splits the node range recursively across the longer side.
 */
using System;

using ChartDirector;



namespace ChartDirector.Internal
{
    //
    // Slice and dice algorithm
    //
    class SliceAndDiceLayout : TreeMapLayout
    {
        private bool horizontal;

        //
        // Set to true if the slicing direction alternates from node to node
        //
        private bool alternate;

        internal SliceAndDiceLayout(int direction, bool alternate) {
            // direction % 2 is 0 only for even values, so 2 gives left-to-right slicing and 3 or
            // -1 gives slicing along y.
            this.horizontal = direction % 2 == 0;
            this.alternate = alternate;
        }

        internal override void Layout(TreeMapNode[] nodes, double x0, double y0,
            double x1, double y1) {

            // Without alternation every node becomes a band spanning the full extent across the
            // slicing direction, with a share of the other side proportional to its value; the
            // last node ends exactly at x1 or y1.
            if (!this.alternate) {
                //
                // Slice all nodes in the same direction
                //
                TreeMapLayout.LayoutSlice(nodes, 0, nodes.Length, x0, y0, x1, y1, this.horizontal);
            } else {
                this.LayoutAlternating(nodes, x0, y0, x1, y1);
            }
        }

        //
        // Same as LayoutSlice, but flip between width and height for each
        // node, in first-come-first-serve ordering.
        //
        public void LayoutAlternating(TreeMapNode[] nodes, double x0, double y0,
            double x1, double y1) {

            double total = TreeMapLayout.SumValues(nodes);
            // The flag starts equal to horizontal, so a horizontal layout first cuts a full-width
            // band from the y0 side, then a full-height band from the x0 side, and so on. For
            // values 2, 1, 1 in a 100 by 100 box, node 0 gets y 0 to 50, node 1 gets x 0 to 50 of
            // the rest, and node 2 gets the remaining 50 by 50 square.
            bool vertical = this.horizontal;
            for (int i = 0; i < nodes.Length && total > 0; ++i) {
                double value = nodes[i].getValue();
                if (vertical) {
                    double height = (y1 - y0) * value / total;
                    nodes[i].SetBounds(x0, y0, x1, y0 + height);
                    y0 += height;
                } else {
                    double width = (x1 - x0) * value / total;
                    nodes[i].SetBounds(x0, y0, x0 + width, y1);
                    x0 += width;
                }
                // Shrinking total makes each share relative to what is still unplaced, so the node
                // holding the last nonzero value takes all remaining space; once total reaches 0
                // the loop stops and later nodes are not given bounds.
                total -= value;
                vertical = !vertical;
            }
        }
    }


    //
    // Squarified algorithm
    //
    class SquarifiedLayout : TreeMapLayout
    {
        internal override void Layout(TreeMapNode[] nodes, double x0, double y0,
            double x1, double y1) {

            int start = 0;
            int count = nodes.Length;

            double total = TreeMapLayout.SumValues(nodes);
            while (start < count && total > 0) {
                double width = x1 - x0;
                double height = y1 - y0;
                // ratioFactor is long side over short side divided by total. This makes
                // ratioFactor * rowSum * rowSum / value the aspect ratio that a node of that value
                // would get in a strip whose values sum to rowSum.
                int end = SquarifiedLayout.FindRowEnd(nodes, start, count, TreeMapLayout.GetAspectRatio(width, height) / total);
                double rowTotal = TreeMapLayout.SumValuesRange(nodes, start, end);

                // When width is at least height the strip is a column whose width is the row's
                // share of the remaining width, sliced along y; otherwise it is a full-width band
                // sliced along x.
                if (TreeMapLayout.IsHorizontal(width, height)) {
                    double rowWidth = width * rowTotal / total;
                    TreeMapLayout.LayoutSlice(nodes, start, end, x0, y0, x0 + rowWidth, y1, false);
                    x0 += rowWidth;
                } else {
                    double rowHeight = height * rowTotal / total;
                    TreeMapLayout.LayoutSlice(nodes, start, end, x0, y0, x1, y0 + rowHeight, true);
                    y0 += rowHeight;
                }

                // Removing the placed row lets the next pass measure ratios against the remaining
                // rectangle and value.
                total -= rowTotal;
                start = end;
            }
        }

        /// <summary>
        /// Returns the index of the first node whose addition makes the row's worst aspect ratio
        /// larger than before, or end if none does; callers use it as an exclusive end. Zero values
        /// are skipped and stay in whichever row the scan passes them in. Example: a 2 by 1
        /// rectangle with values 1 and 1 gives ratioFactor 1; node 0 alone scores 1, adding node 1
        /// gives area 4 and ratio 4, so the row ends at index 1 and node 0 gets a 1 by 1 square.
        /// </summary>
        internal static int FindRowEnd(TreeMapNode[] nodes, int start, int end, double ratioFactor) {
            double sum = 0;
            double bestRatio = 1e+308;
            double minValue = 1e+308;
            double maxValue = -1e+308;

            for (int i = start; i < end; ++i) {
                double value = nodes[i].getValue();
                if (0 == value) continue;

                sum += value;
                double area = ratioFactor * sum * sum;
                minValue = Math.Min(minValue, value);
                maxValue = Math.Max(maxValue, value);
                // A node's ratio falls and then rises as its value passes area, so the worst ratio
                // in the row is found at its smallest or largest value.
                double worstRatio = Math.Max(TreeMapLayout.GetAspectRatio(area, minValue), TreeMapLayout.GetAspectRatio(area, maxValue));
                if (worstRatio > bestRatio) return i;
                bestRatio = worstRatio;
            }
            return end;
        }
    }


    //
    // Same as the Squared algorithm, but visualized as a strip treemap.
    //
    class AdaptiveSquarifiedLayout : TreeMapLayout
    {
        private bool useWorstRatio = true;

        internal AdaptiveSquarifiedLayout(bool useWorstRatio) { this.useWorstRatio = useWorstRatio; }

        internal override void Layout(TreeMapNode[] nodes, double x0, double y0,
            double x1, double y1) {

            int start = 0;
            int count = nodes.Length;
            // scale converts value to height. Every row spans the whole width, so ratioFactor =
            // scale / width makes ratioFactor * rowSum * rowSum / value the aspect ratio of a node
            // in a row summing to rowSum.
            double scale = (y1 - y0) / TreeMapLayout.SumValuesRange(nodes, start, count);
            double ratioFactor = scale / (x1 - x0);
            // next holds the end of the following row found by the look-ahead below, so it is not
            // computed twice; -1 means not yet known.
            int next = -1;
            int end;

            for (; start < count ; start = end) {
                end = next != -1 ? next : this.NextRowEnd(nodes, start, count, ratioFactor);

                double rowTotal = TreeMapLayout.SumValuesRange(nodes, start, end);
                double rowBottom;

                if (end < count) {
                    // When the row after this one would take every remaining node, the average of
                    // the two rows' ratios is compared with the ratio of both combined, and the
                    // rows merge if the combined row scores lower.
                    if ((next = this.NextRowEnd(nodes, end, count, ratioFactor)) >= count) {
                        //
                        // Merge the last two rows if the merged row is more squarish
                        //
                        double firstRatio = this.RowRatio(nodes, start, end, ratioFactor);
                        double lastRatio = this.RowRatio(nodes, end, next, ratioFactor);
                        double mergedRatio = this.RowRatio(nodes, start, next, ratioFactor);
                        if (firstRatio + lastRatio > mergedRatio + mergedRatio) {
                            rowTotal += TreeMapLayout.SumValuesRange(nodes, end, next);
                            // After merging, end equals count; resetting next stops the stale
                            // look-ahead from being reused.
                            end = next;
                            next = -1;
                        }
                    }
                }

                // Each row is a full-width band whose height is proportional to its sum, sliced
                // left to right; y0 then advances to the band's far edge.
                rowBottom = y0 + scale * rowTotal;
                TreeMapLayout.LayoutSlice(nodes, start, end, x0, y0, x1, rowBottom, true);
                y0 = rowBottom;
            }
        }

        /// <summary>
        /// Chooses, per the constructor flag, between the worst-ratio rule shared with
        /// SquarifiedLayout and the average-ratio rule.
        /// </summary>
        private int NextRowEnd(TreeMapNode[] nodes, int start, int end, double ratioFactor) {
            return this.useWorstRatio ? SquarifiedLayout.FindRowEnd(nodes, start, end, ratioFactor) : this.FindRowEndByAverage
                (nodes, start, end, ratioFactor);
        }

        //
        // Tries to aggregate as many nodes until the average ratio goes up.
        //
        private int FindRowEndByAverage(TreeMapNode[] nodes, int start, int end, double ratioFactor) {
            // Works like FindRowEnd but scores each candidate row by the mean aspect ratio of its
            // nodes, ending the row before the first node that raises that mean.
            double sum = 0;
            double bestRatio = 1e+308;
            for (int i = start; i < end; ++i) {
                double value = nodes[i].getValue();
                if (value == 0) continue;
                sum += value;
                double area = ratioFactor * sum * sum;
                double ratio = this.AverageRatio(nodes, start, i + 1, area);
                if (ratio > bestRatio) return i;
                bestRatio = ratio;
            }
            return end;
        }

        /// <summary>
        /// Nodes with zero or negative value are left out of the mean, and a range with none of
        /// them scores 1.
        /// </summary>
        private double AverageRatio(TreeMapNode[] nodes, int start, int end, double area) {
            double total = 0;
            int count = 0;
            for (int i = start; i < end; ++i) {
                double value = nodes[i].getValue();
                if (value > 0) {
                    total += TreeMapLayout.GetAspectRatio(area, value);
                    ++count;
                }
            }
            return count <= 0 ? 1 : total / count;
        }

        private double RowRatio(TreeMapNode[] nodes, int start, int end, double ratioFactor) {
            return this.useWorstRatio ? this.WorstRatio(nodes, start, end, ratioFactor) : this.AverageRowRatio
                (nodes, start, end, ratioFactor);
        }

        /// <summary>
        /// Gives the same score FindRowEnd computes for a complete row; an all-zero row scores 1.
        /// </summary>
        private double WorstRatio(TreeMapNode[] nodes, int start, int end, double ratioFactor) {
            double sum = 0;
            double minValue = 1e+308;
            double maxValue = -1e+308;
            for (int i = start; i < end; ++i) {
                double value = nodes[i].getValue();
                if (value == 0) continue;
                minValue = Math.Min(minValue, value);
                maxValue = Math.Max(maxValue, value);
                sum += value;
            }

            if (0 == sum) return 1;
            double area = ratioFactor * sum * sum;
            return Math.Max(TreeMapLayout.GetAspectRatio(area, minValue), TreeMapLayout.GetAspectRatio(area, maxValue));
        }

        //
        // Compute the average aspect ratio of the rects in a row
        //
        private double AverageRowRatio(TreeMapNode[] nodes, int start, int end, double ratioFactor) {
            // Zero values add nothing to sum, so the area here matches the one FindRowEndByAverage
            // computes for the same range.
            double sum = TreeMapLayout.SumValuesRange(nodes, start, end);
            return this.AverageRatio(nodes, start, end, ratioFactor * sum * sum);
        }
    }


    //
    // A simple binary split algorithm.
    //
    class BinaryTreeLayout : TreeMapLayout
    {
        //
        // If set to true, the split will approximate the sum of weights on
        // both sides of the split as equal as possible. If false, the split
        // will just occur at the mid-point.
        //
        private bool balanceWeights;

        internal BinaryTreeLayout(bool balanceWeights) { this.balanceWeights = balanceWeights; }

        internal override void Layout(TreeMapNode[] nodes, double x0, double y0,
            double x1, double y1) {

            this.LayoutRange(nodes, 0, nodes.Length, x0, y0, x1, y1);
        }

        private void LayoutRange(TreeMapNode[] nodes, int start, int end, double x0,
            double y0, double x1, double y1) {

            if (start >= end) return;
            // A single node takes the whole rectangle, and an empty range does nothing.
            if (start == end - 1) {
                nodes[start].SetBounds(x0, y0, x1, y1);
                return;
            }

            // Without weight balancing the range splits at its middle, with the extra node on the
            // first side: start 0 and end 5 give split 3.
            int split = (start + end + 1) / 2;
            double total = TreeMapLayout.SumValuesRange(nodes, start, end);

            if (this.balanceWeights && total > 0) {
                double half = total / 2;
                double sum = 0;
                // The loop walks the cumulative sum until it reaches half the total, then places
                // the boundary on whichever side of the current node lands closer to half. With
                // values 1, 4, 1 (half 3), the sum reaches 5 at index 1; the boundaries before and
                // after that node are both 2 away, so the tie keeps split at 1.
                for (split = start; split < end - 1; ++split) {
                    double value = nodes[split].getValue();
                    if ((sum = sum + value) >= half) {
                        if (half + value - sum > sum - half) ++split;
                        break;
                    }
                }
                // Stopping the loop at end - 1 and raising a split equal to start keep both parts
                // nonempty, so each recursion shrinks the range.
                if (split == start) ++split;
            }

            // The first part's share of the total sets where the rectangle is cut.
            double ratio = TreeMapLayout.SumValuesRange(nodes, start, split) / total;
            double width = x1 - x0;
            double height = y1 - y0;
            //
            // Split across the longer side.
            //
            if (TreeMapLayout.IsHorizontal(width, height)) {
                this.LayoutRange(nodes, start, split, x0, y0, x0 + width * ratio, y1);
                this.LayoutRange(nodes, split, end, x0 + width * ratio, y0, x1, y1);
            } else {
                this.LayoutRange(nodes, start, split, x0, y0, x1, y0 + height * ratio);
                this.LayoutRange(nodes, split, end, x0, y0 + height * ratio, x1, y1);
            }
        }
    }
}
