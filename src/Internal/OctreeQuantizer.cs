/*
 * Builds a palette of at most 256 colors from the colors fed to AddColor, then maps colors to
 * palette indexes. Each color walks an octree, one bit of red, green and blue per level choosing
 * among eight children, and its channels are summed into the leaf it reaches. When leaves
 * outnumber mMaxColors, the deepest non-leaf nodes are merged and the depth limit moves up.
 * BuildPalette numbers the leaves depth-first from mPaletteOffset and stores each index in its
 * node. LookupIndex reads that index back, so all colors go in and the palette is built before any
 * lookup.
 */
using System;

namespace ChartDirector.Internal
{
    /// <summary>
    /// Creates a color lookup table of up to 256 colors based on an octree hierarchy.
    /// </summary>
    internal class OctreeQuantizer : PixelCanvas.IPalette
    {

        /// <summary>
        /// Stores the Octree
        /// </summary>
        private int mLeafCount = 0;
        private int mMaxColors;
        private int[] mColors;
        private int mPaletteOffset;
        /// <summary>
        /// One list per depth of the non-leaf nodes created there, newest first and linked through
        /// parent. Reduction pops from the deepest list.
        /// </summary>
        private ColorNode[] mLevels = new ColorNode[8];
        /// <summary>
        /// mLastColor and mPixelNode let a run of one color skip the tree walk in AddColor. mPixel
        /// and mPixelIndex do the same for LookupIndex.
        /// </summary>
        private int mLastColor = -1;
        private int mPixel = -1;
        private ColorNode mPixelNode;
        private int mPixelIndex;
        private int mBestDistance;
        /// <summary>
        /// Deepest depth that still gets non-leaf nodes; nodes created below it are leaves.
        /// </summary>
        private int mMaxLevel = 7;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="colorResolution">Maximum number of colors</param>
        /// <param name="paletteOffset">Index of the first palette entry to use</param>
        internal OctreeQuantizer(int colorResolution, int paletteOffset)
        {
            // Values above 256 are capped. The palette array has 256 entries, so mPaletteOffset
            // plus the leaf count must also stay within 256.
            mMaxColors = Math.Min(colorResolution, 256);
            this.mPaletteOffset = paletteOffset;
            CreateNode(0);
        }

        private ColorNode CreateNode(int level)
        {
            // With mMaxLevel at 7, leaves sit at depth 8, one level for each bit of an 8-bit
            // channel.
            bool leaf = level > mMaxLevel;
            ColorNode node = new ColorNode(leaf);
            if (leaf)
                mLeafCount++;
            else
            {
                node.parent = mLevels[level];
                mLevels[level] = node;
            }
            return node;
        }

        internal void AddColor(int argb)
        {
            // mPixelNode is set to null after any reduction, so this shortcut only reuses a leaf
            // reached since the last merge.
            if (argb == this.mLastColor && this.mPixelNode != null)
            {
                this.mPixelNode.redSum += argb >> 16 & 255;
                this.mPixelNode.greenSum += argb >> 8 & 255;
                this.mPixelNode.blueSum += argb & 255;
                this.mPixelNode.pixelCount++;
                return;
            }

            int depth = 0;
            ColorNode node = this.mLevels[0];
            ColorNode[] level;
            while ((level = node.children) != null)
            {
                // Takes bit 7 - depth of each channel and places red in bit 2, green in bit 1 and
                // blue in bit 0. At depth 0 the color 0xFF0080 has red bit 1, green 0 and blue 1,
                // so the index is 5. Alpha bits land above bit 16 and are masked off.
                int index = argb >> 7 - depth & 0x010101;
                index |= index >> 7;
                index |= index >> 14;
                index &= 7;
                ColorNode child = level[index];
                if (child == null)
                {
                    child = this.CreateNode(depth + 1);
                    level[index] = child;
                }
                node = child;
                depth++;
            }
            node.redSum += argb >> 16 & 255;
            node.greenSum += argb >> 8 & 255;
            node.blueSum += argb & 255;
            node.pixelCount++;

            //
            // Too many leaf nodes - reduce the resolution.
            //
            if (this.mLeafCount > mMaxColors)
            {
                // Merges the newest node at the deepest non-empty level until the leaf count fits,
                // subtracting what mergeChildren returns. When a level's list runs empty,
                // mMaxLevel moves up.
                while (this.mLeafCount > mMaxColors)
                {
                    ColorNode reduced;
                    while ((reduced = mLevels[mMaxLevel]) == null)
                    {
                        mMaxLevel--;
                    }
                    this.mLeafCount -= reduced.mergeChildren();
                    this.mLevels[mMaxLevel] = reduced.parent;
                }
                this.mPixelNode = null;
                return;
            }

            mLastColor = argb;
            this.mPixelNode = node;
        }

        public int LookupIndex(int rgb)
        {
            if (rgb == this.mPixel)
            {
                return this.mPixelIndex;
            }
            int depth = 0;
            ColorNode node = mLevels[0];
            ColorNode[] level;
            while ((level = node.children) != null)
            {
                int index = rgb >> 7 - depth & 0x010101;
                index |= index >> 7;
                index |= index >> 14;
                index &= 7;
                ColorNode child = level[index];
                // A missing child means this color was never added, so the nearest leaf over the
                // whole tree is used. 262144 exceeds the largest squared distance, 3 * 255 * 255 =
                // 195075, so the first leaf visited replaces the starting node.
                if (child == null)
                {
                    mBestDistance = 262144;
                    node = this.FindClosest(mLevels[0], rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255, node);
                    break;
                }
                node = child;
                depth++;
            }
            this.mPixel = rgb;
            // level holds the palette index that FillPalette assigned, which is why BuildPalette
            // must run first.
            this.mPixelIndex = node.level;
            return this.mPixelIndex;
        }

        int PixelCanvas.IPalette.a(int rgb)
        {
            return this.LookupIndex(rgb);
        }

        public int LookupRgb(int r, int g, int b)
        {
            return this.LookupIndex((r << 16) | (g << 8) | b);
        }

        /// <summary>
        /// Visits every leaf depth-first, keeping the smallest squared RGB distance in
        /// mBestDistance. Ties keep the earlier leaf.
        /// </summary>
        private ColorNode FindClosest(ColorNode of, int r, int g, int b, ColorNode closest)
        {
            for (int i = 0; i < 8; i++)
            {
                ColorNode node = of.children[i];
                if (node != null)
                {
                    if (node.children != null)
                    {
                        closest = this.FindClosest(node, r, g, b, closest);
                    }
                    else
                    {
                        int color = node.getAverageColor();
                        int rdist = r - (color >> 16);
                        int gdist = g - (color >> 8 & 255);
                        int bdist = b - (color & 255);
                        int distance = rdist * rdist + gdist * gdist + bdist * bdist;
                        if (distance < this.mBestDistance)
                        {
                            this.mBestDistance = distance;
                            closest = node;
                        }
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// Built once and cached, so colors added afterwards do not change the returned array.
        /// Entries below mPaletteOffset stay 0.
        /// </summary>
        public int[] BuildPalette()
        {
            if (this.mColors == null)
            {
                this.mColors = new int[256];
                this.FillPalette(mLevels[0], mPaletteOffset);
            }
            return this.mColors;
        }

        /// <summary>
        /// The interface member returning an array is served by BuildPalette, and the int member
        /// just below by ColorCount.
        /// </summary>
        int[] PixelCanvas.IPalette.ColorCount()
        {
            return this.BuildPalette();
        }

        public int ColorCount()
        {
            // Counts the reserved entries below the offset too: an offset of 1 with 15 leaves
            // gives 16.
            return mPaletteOffset + mLeafCount;
        }

        int PixelCanvas.IPalette.BuildPalette()
        {
            return this.ColorCount();
        }

        /// <summary>
        /// Numbers this subtree's leaves in child order 0 to 7 and returns the next free index.
        /// </summary>
        private int FillPalette(ColorNode node, int n)
        {
            if (node.children == null)
            {
                this.mColors[n] = node.getAverageColor();
                node.level = n;
                n++;
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    ColorNode child = node.children[i];
                    if (child != null)
                    {
                        n = this.FillPalette(child, n);
                    }
                }
            }
            return n;
        }
    }
}
