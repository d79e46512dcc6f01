/*
 * Stores a text box's position, size, background, font, margins, alignment and truncation through
 * its setters, and renders it on demand. paint first calls layout, which builds the text layout
 * and resolves the margins. When needed, layout also sizes the box from the text and moves its
 * position so the given point becomes the alignment anchor. Because layout changes PosX, PosY,
 * Width, Height and the margins, textObj guards it so it runs once per object once text exists.
 * Clone drops textObj, so a copy lays itself out again.
 */
namespace ChartDirector
{
    using System;

    using ChartDirector.Internal;
    
    public class TextBoxImpl : TextBox, ICloneable
    {
        internal int PosX;
        internal int PosY;
        internal int Width;
        internal int Height;
        internal int RaisedEffect;
        internal bool ForceLayout;
        /// <summary>
        /// -1 means no separate edge color; DrawBackground then uses the background color for the
        /// edge.
        /// </summary>
        internal int EdgeColor = -1;
        internal int BackgroundColor = -16777216;
        private TTFText textObj;
        internal string Text;
        internal string FontName;
        internal int FontIndex;
        internal double FontHeight = 8;
        internal double FontWidth;
        internal int TextColor = -65534;
        internal int Alignment = 5;
        internal double TextAngle;
        internal bool Vertical;
        internal int TruncateWidth;
        internal int MaxLines = int.MaxValue;
        internal int LeftMargin = -1;
        internal int RightMargin = -1;
        internal int TopMargin = -1;
        internal int BottomMargin = -1;

        public override void setPos(int x, int y)
        {
            this.PosX = x;
            this.PosY = y;
        }

        public override void setSize(int w, int h)
        {
            this.Width = w;
            this.Height = h;
        }

        public override void setBackground(int color, int edgeColor, int raisedEffect)
        {
            this.BackgroundColor = color;
            this.EdgeColor = edgeColor;
            this.RaisedEffect = raisedEffect;
        }

        public override int getLeftX()
        {
            return PosX;
        }

        public override int getTopY()
        {
            return PosY;

        }

        public override int getWidth()
        {
            return Width;
        }

        public override int getHeight()
        {
            return Height;
        }

        public override string getImageCoor(int offsetX, int offsetY)
        {
            // Corners are inclusive, so the right and bottom edges are PosX + Width - 1 and PosY +
            // Height - 1.
            return ImageMapUtil.a(new int[] { PosX, PosY, PosX + Width - 1, PosY + Height - 1 }, offsetX, offsetY);
        }

        public object Clone()
        {
            TextBoxImpl t = (TextBoxImpl)MemberwiseClone();
            // The copy has no text layout of its own, so its first paint lays out again from its
            // copied fields.
            t.textObj = null;
            return t;
        }

        internal override TextBox makeCopy()
        {
            return (TextBox)Clone();
        }

        public override void setText(string text)
        {
            this.Text = text;
        }

        public override void setAlignment(int a)
        {
            this.Alignment = a;
        }

        public override void setFontStyle(string font, int fontIndex)
        {
            this.FontName = font;
            this.FontIndex = fontIndex;
        }

        public override void setFontSize(double fontHeight, double fontWidth)
        {
            this.FontHeight = fontHeight;
            this.FontWidth = fontWidth;
        }

        public override void setFontAngle(double angle, bool vertical)
        {
            this.TextAngle = angle;
            this.Vertical = vertical;
        }

        public override void setFontColor(int color)
        {
            this.TextColor = color;
        }

        public override void setMargin(int leftMargin, int rightMargin, int topMargin, int bottomMargin)
        {
            this.LeftMargin = leftMargin;
            this.RightMargin = rightMargin;
            this.TopMargin = topMargin;
            this.BottomMargin = bottomMargin;
        }

        public override void setWidth(int width)
        {
            this.Width = width;
            setMaxWidth(width);
        }

        public override void setHeight(int height)
        {
            this.Height = height;
        }

        public override void setTruncate(int maxWidth, int maxLines)
        {
            TruncateWidth = maxWidth;
            // At least one line is always allowed.
            this.MaxLines = Math.Max(1, maxLines);
        }

        internal override string getFont()
        {
            return FontName;
        }

        internal override int getFontIndex()
        {
            return FontIndex;
        }

        internal override double getFontHeight()
        {
            // A non-positive height falls back to the width and vice versa, so a single size given
            // alone serves for both.
            return (FontHeight <= 0) ? FontWidth
                : FontHeight;
        }

        internal override double getFontWidth()
        {
            return (FontWidth <= 0) ? FontHeight
                : FontWidth;
        }

        internal override int getTextColor()
        {
            return TextColor;
        }

        internal override double getTextAngle()
        {
            return TextAngle;
        }

        internal override int getRaisedEffect()
        {
            return RaisedEffect;
        }

        internal override int getDefaultMargin()
        {
            // Integer average of the four margins, rounded toward zero.
            return (GetMarginForIndex(0) + GetMarginForIndex(1) + GetMarginForIndex(2) + GetMarginForIndex(3)) / 4;
        }

        internal override int getRaisedMargin(int r)
        {
            return r;
        }

        internal virtual void layout(DrawArea d)
        {
            //
            // If the textObj has already been layout before, we do not need to do anything further
            //
            if (textObj != null)
            {
                return;
            }

            // With no text, textObj stays null, so layout is retried on each paint and the box
            // keeps its set size.
            if (MathUtil.IsNullOrEmpty(Text))
            {
                return;
            }

            // Each margin is passed through getAdjustedMargin with its index: 0 top, 1 right, 2
            // bottom, 3 left.
            TopMargin = getAdjustedMargin(TopMargin, 0);
            RightMargin = getAdjustedMargin(RightMargin, 1);
            BottomMargin = getAdjustedMargin(BottomMargin, 2);
            LeftMargin = getAdjustedMargin(LeftMargin, 3);

            //
            // Create the textObj
            //
            int maxWidth = TruncateWidth;
            // A positive truncate width overrides the box width, and the margins are subtracted in
            // both cases. Example: Width 100 with left and right margins 3 gives 94; with no width
            // and no truncate width the text is unlimited.
            if (maxWidth <= 0)
            {
                maxWidth = (Width > 0) ? Width - LeftMargin - RightMargin : int.MaxValue;
            }
            else
            {
                maxWidth -= LeftMargin + RightMargin;
            }

            textObj = d.TextLayout(Text, FontName, FontIndex, FontHeight, FontWidth, TextAngle, Vertical,
                Math.Max(1, maxWidth), MaxLines);

            // Position moves only when the box was sized automatically or ForceLayout asks for it;
            // a box with an explicit size keeps its top-left corner.
            bool flag = (Width <= 0) || ForceLayout;
            if (Width <= 0)
            {
                Width = textObj.getWidth() + LeftMargin + RightMargin;
            }
            if (flag)
            {
                int alignment = this.Alignment;
                switch (alignment)
                {
                    case 2:
                    case 5:
                    case 8:
                        // Example: text 40 wide with margins 3 and 3 gives Width 46, and alignment
                        // 5 moves PosX left by 23. The text then starts 20 left of the given x and
                        // is centred on it. Alignments 3, 6 and 9 move the box by Width - 1, so
                        // its last pixel column lands on the given x.
                        PosX -= (textObj.getWidth() / 2) + LeftMargin;
                        break;

                    case 3:
                    case 6:
                    case 9:
                        PosX -= Width - 1;
                        break;

                    default:
                        break;
                }
            }
            bool flag1 = (Height <= 0) || ForceLayout;
            if (Height <= 0)
            {
                Height = textObj.getHeight() + TopMargin + BottomMargin;
            }
            if (flag1)
            {
                int alignment = this.Alignment;
                switch (alignment)
                {
                    case 4:
                    case 5:
                    case 6:
                        // The same rule applies vertically: 4, 5 and 6 centre the text on the
                        // given y, and 1, 2 and 3 put the bottom row on it.
                        PosY -=
                            (textObj.getHeight() / 2) + TopMargin;
                        break;

                    case 3:
                    case 2:
                    case 1:
                        PosY -= Height - 1;
                        break;

                    default:
                        break;
                }
            }
        }

        internal void DrawBackground(DrawArea d, int i, int j)
        {
            int edge = EdgeColor != -1 ? EdgeColor : BackgroundColor;
            PaintWithEdge(d, PosX + i, PosY + j, PosX + i + Width - 1, PosY + j + Height - 1, edge, BackgroundColor, RaisedEffect, false);
        }

        internal override void paint(DrawArea d, int xCoor, int yCoor)
        {
            //
            // Layout the text
            //
            layout(d);

            // Without text only the background is painted, and only when both sizes are positive.
            if (textObj == null)
            {
                if ((Width > 0) && (Height > 0))
                {
                    // Just paint the background and border
                    DrawBackground(d, xCoor, yCoor);
                }
                return;
            }

            // Text is aligned inside the area left after the margins, using the same alignment
            // code as the box.
            int textX = PosX + LeftMargin + DrawArea.AlignOffsetX(
                Width - LeftMargin - RightMargin,
                Alignment);

            int textY = PosY + TopMargin + DrawArea.AlignOffsetY(
                Height - TopMargin - BottomMargin,
                Alignment);

            // The background goes first so the text is drawn over it.
            DrawBackground(d, xCoor, yCoor);

            // Draw the textObj
            textObj.draw(textX + xCoor, textY + yCoor, TextColor, Alignment);
        }
    };
}
