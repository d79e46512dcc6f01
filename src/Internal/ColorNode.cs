/*
 * Holds one octree node's running color sums and pixel count: the averaged color is read back from
 * the totals, and a node's children can be folded into it to reduce leaves.
 */
using System;

namespace ChartDirector.Internal
{
    ///<summary>
    /// Octree node used for color quantization.
    ///</summary>
    internal class ColorNode
    {

        internal Int32 redSum;
        internal Int32 greenSum;
        internal Int32 blueSum;
        internal Int32 pixelCount;
        internal ColorNode[] children;
        internal ColorNode parent;
        internal Int32 level;

        internal ColorNode(bool isLeaf)
        {
            // Only inner nodes get the eight child slots; a leaf keeps children null.
            if (!isLeaf)
                this.children = new ColorNode[8];
        }

        internal int getAverageColor()
        {
            // Adding half the count rounds to nearest; e.g. redSum 510 over 4 pixels gives
            // (510+2)/4 = 128. Needs a nonzero pixelCount.
            int red = (redSum + this.pixelCount / 2) / this.pixelCount & 255;
            int green = (greenSum + this.pixelCount / 2) / this.pixelCount & 255;
            int blue = (blueSum + this.pixelCount / 2) / this.pixelCount & 255;
            return red << 16 | green << 8 | blue;
        }

        internal int mergeChildren()
        {
            int merged = 0;
            for (int i = 0; i < 8; i++)
            {
                ColorNode child = this.children[i];
                if (child != null)
                {
                    merged++;
                    redSum += child.redSum;
                    greenSum += child.greenSum;
                    blueSum += child.blueSum;
                    this.pixelCount += child.pixelCount;
                }
            }
            this.children = null;
            // This node replaces its merged children as one leaf, so the result is the net drop in
            // leaf count.
            return merged - 1;
        }
    }
}
