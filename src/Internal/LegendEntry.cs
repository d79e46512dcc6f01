/*
 * Holds one legend item: a text source, fill and edge colors, an optional shape and the position
 * assigned during layout. LayoutText must run before GetTotalWidth and GetLineHeight can include
 * text, since both count a missing layout as zero text. The owner then places entries with
 * SetOffset or Translate and calls Draw, which passes everything back to the owning LegendBox to
 * render.
 */
namespace ChartDirector.Internal
{
    using System;

    internal class LegendEntry : IComparable<LegendEntry>
    {
        internal LegendBox Legend;

        private int x;
        private int y;
        private int xCoor;
        private DrawLayer shape;
        private int fillColor;
        private int edgeColor;
        private TextSource key;
        private TTFText text;

        internal LegendEntry(LegendBox legend, int sortKey, TextSource textSource, int fillColor, int edgeColor, DrawLayer shape)
        {
            this.Legend = legend;
            // The sort key is kept in xCoor, and CompareTo looks at nothing else, so entries with
            // equal keys compare as equal.
            this.xCoor = sortKey;
            this.key = textSource;
            this.fillColor = fillColor;
            this.edgeColor = edgeColor;
            this.shape = shape;
            this.x = 0;
            this.y = 0;
            this.text = null;
        }

        public int CompareTo(LegendEntry other)
        {
            return MathUtil.Sign((double)(this.xCoor - other.xCoor));
        }

        /// <summary>
        /// An edge color of -999 marks an entry without a key symbol. No key width or gap is
        /// reserved for it, and its line height comes from the text alone.
        /// </summary>
        private bool IsTextOnly()
        {
            return this.edgeColor == -999;
        }

        internal void LayoutText(DrawArea d, int maxWidth, int maxLines)
        {
            // Text wraps in the width left after the key and gap. Math.Max keeps that width at
            // least 1 when maxWidth is smaller than the key area.
            int keyWidth = this.IsTextOnly() ? 0 : this.Legend.KeyWidth + this.Legend.KeyGap;
            this.text = d.TextLayout(this.key.ResolveText(this.Legend.Text, 0), this.Legend.FontName, this.Legend.FontIndex,
                this.Legend.FontHeight, this.Legend.FontWidth, 0, false, Math.Max(1, maxWidth - keyWidth), maxLines);
        }

        internal ClipFlags MeasureItem(DrawArea d)
        {
            ClipFlags flags = new ClipFlags();
            if (this.shape != null)
            {
                flags.Rotation = this.shape.GetZOrder();
                flags.Offset = this.shape.GetLayerCount();
            }
            else
            {
                flags.Rotation = 0;
                flags.Offset = 0;
            }
            // Swapped is set only for positive edge colors, and Flipped can be true only when
            // Swapped is.
            flags.Swapped = this.edgeColor > 0;
            flags.Flipped = flags.Swapped && (d.getARGBColor(this.fillColor) & unchecked((int)0xffff0000)) == unchecked((int)0xfffe0000);
            return flags;
        }

        internal void Draw(DrawArea d, int offsetX, int offsetY, int k, bool flag)
        {
            d.SetColorTableEntry(this.fillColor, -65529);
            this.Legend.DrawKey(d, this.x + offsetX, this.y + offsetY, this.fillColor, this.edgeColor, this.shape, this.text, k);
        }

        internal int GetTotalWidth()
        {
            return (this.text == null ? 0 : this.text.getWidth()) + (this.IsTextOnly() ? 0 : this.Legend.KeyWidth + this.Legend.KeyGap);
        }

        internal int GetLineHeight()
        {
            // Example: key height 10 and text line distance 8 give 11; a text-only entry with no
            // layout gives 1.
            return Math.Max(this.text == null ? 0 : this.text.getLineDistance(), this.IsTextOnly() ? 1 : this.Legend.KeyHeight + 1);
        }

        internal void SetOffset(int offsetX, int offsetY)
        {
            this.x = offsetX;
            this.y = offsetY;
        }

        /// <summary>
        /// Shifts the position set by SetOffset instead of replacing it.
        /// </summary>
        internal void Translate(int dx, int dy)
        {
            this.x += dx;
            this.y += dy;
        }

        internal int GetOffsetX()
        {
            return this.x;
        }

        internal int GetOffsetY()
        {
            return this.y;
        }

        internal string ResolveText(string template, int mode)
        {
            return this.key.ResolveText(template, mode);
        }
    }

    internal abstract class TextSource
    {
        internal abstract string ResolveText(string template, int mode);
    }
}
