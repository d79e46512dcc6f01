/*
 * Holds one data-point symbol and draws it into a DrawArea; the symbol is a built-in shape code, a
 * polygon, an image file or another DrawArea. Each setter clears the previous kind through Reset.
 * Prepare creates the symbol's own area, ResolveColors replaces -1 colors with defaults and
 * prerenders a shape into it, and Draw copies the prepared area or renders the shape at the
 * requested size. Prepare and ResolveColors therefore run before Draw. TextFontInfo only holds
 * font settings.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;


namespace ChartDirector.Internal
{
    /// <summary>
    /// Describes a font.
    /// </summary>
    internal class TextFontInfo
    {
        /// <summary>
        /// The font face
        /// </summary>
        internal Font FontFace;

        internal double FontSize;

        internal double Offset;

        internal int Alignment;

        internal int ColorIndex;

        internal int Outline;

        internal int Shadow;

        internal byte[] Image;

        internal int Flags;

        internal double Scale;
    }

    /// <summary>
    /// Draws a data point symbol, which can be a built-in shape, a polygon, an
    /// image file or another DrawArea.
    /// </summary>
    internal class SymbolMarker
    {
        /// <summary>
        /// Only one of sourceArea, imagePath and shape with polygon is active at a time. Reset
        /// clears all of them, while size, colors and line width keep their values until a setter
        /// writes them.
        /// </summary>
        private DrawArea sourceArea;
        private DrawArea symbolArea;
        private string imagePath;
        private int shape;
        private int[] polygon;
        private int width;
        private int height;
        private int fillColor;
        private int edgeColor;
        private int lineWidth;

        private void Reset()
        {
            sourceArea = null;
            symbolArea = null;
            imagePath = null;
            shape = 0;
            polygon = null;
        }

        internal void SetImagePath(string path)
        {
            Reset();
            imagePath = path;
        }

        internal void SetSourceArea(DrawArea area)
        {
            Reset();
            sourceArea = area;
        }

        internal void SetSymbol(int shape, int width, int height, int fillColor, int edgeColor, int lineWidth)
        {
            Reset();
            this.shape = shape;
            this.width = width;
            this.height = height;
            this.fillColor = fillColor;
            this.edgeColor = edgeColor;
            // Negative widths become 0, which later means no separate edge.
            this.lineWidth = Math.Max(0, lineWidth);
        }

        internal void SetSymbol(int shape, int size, int fillColor, int edgeColor, int lineWidth)
        {
            SetSymbol(shape, Chart.GetXySizeWidth(size), Chart.GetXySizeHeight(size), fillColor, edgeColor, lineWidth);
        }

        internal void SetPolygon(int[] points, int width, int height, int fillColor, int edgeColor)
        {
            // Polygons use shape code 14. polygon is assigned after SetSymbol because its Reset
            // clears the field.
            SetSymbol(14, width, height, fillColor, edgeColor, 1);
            polygon = points;
        }

        internal void SetPolygon(int[] points, int size, int fillColor, int edgeColor)
        {
            SetPolygon(points, Chart.GetXySizeWidth(size), Chart.GetXySizeHeight(size), fillColor, edgeColor);
        }

        //
        // Creates the area the symbol is rendered into. Symmetric shapes get odd
        // dimensions so that they have a center pixel.
        //
        internal void Prepare(DrawArea d)
        {
            // Another DrawArea is used as given, so no area is created.
            if (sourceArea != null)
                return;

            if (shape != 0)
            {
                // These shapes get odd sizes so they have a middle pixel: a width of 10 becomes
                // 11, centered at column 5.
                if (shape == 7 || shape == 10 || shape == 8 || shape == 17 || shape == 15 || shape == 16 || shape == 14)
                {
                    if (width % 2 == 0)
                        width++;
                    if (height % 2 == 0)
                        height++;
                }
                symbolArea = d.CreateRotatedArea(width, height);
                return;
            }

            if (imagePath != null && imagePath.Length > 0)
            {
                // A 1 by 1 area is created, then the image file is loaded into it.
                symbolArea = d.CreateRotatedArea(1, 1);
                symbolArea.load(imagePath);
            }
        }

        internal void ResolveColors(DrawArea d, int defaultFill, int defaultEdge)
        {
            // -1 means no color was given, so the default is resolved through d.
            if (fillColor == -1)
                fillColor = d.getARGBColor(defaultFill);
            if (edgeColor == -1)
                edgeColor = d.getARGBColor(defaultEdge);

            // Prerenders the shape at the origin of symbolArea, which Prepare must already have
            // created.
            if (sourceArea == null && shape != 0)
                RenderShape(symbolArea, 0, 0, width, height);
        }

        internal DrawArea GetArea()
        {
            if (sourceArea != null)
                return sourceArea;
            return symbolArea;
        }

        internal void Draw(DrawArea d, int x, int y, int w, int h)
        {
            // Empty or negative sizes draw nothing.
            if (w <= 0 || h <= 0)
                return;

            if (sourceArea != null)
            {
                sourceArea.clone(d, x, y, 5, w, h);
                return;
            }

            if (shape == 0 && symbolArea != null)
            {
                symbolArea.clone(d, x, y, 5, w, h);
                return;
            }

            if (shape != 0)
            {
                //
                // Reuse the prerendered symbol if it has the requested size and
                // uses no dynamic colors.
                //
                if (w == width && h == height && !d.IsDynamicColor(fillColor))
                {
                    // The prerendered copy is reused only at exactly the prepared size with a
                    // non-dynamic fill. An edge color of -65529, the entry RenderShape preserves,
                    // does not block reuse.
                    if (edgeColor == -65529 || !d.IsDynamicColor(edgeColor))
                    {
                        symbolArea.clone(d, x, y, 5);
                        return;
                    }
                }
                // Drawn directly, with (x, y) as the center of the w by h box.
                RenderShape(d, x - w / 2, y - h / 2, w, h);
            }
        }

        //
        // Draws the shape while preserving the color table entry the shape uses
        // for its shading.
        //
        private void RenderShape(DrawArea d, int x, int y, int w, int h)
        {
            // Shapes 15, 16 and 17 overwrite color table entry -65529 with their shading color, so
            // its previous value is saved and then restored.
            int savedColor = d.getARGBColor(-65529);
            DrawShape(d, x, y, w, h);
            d.SetColorTableEntry(savedColor, -65529);
        }

        private void DrawShape(DrawArea d, int x, int y, int w, int h)
        {
            int color = fillColor;
            int edge = edgeColor;

            // Two lines through the center in the fill color. halfW * 2 makes an odd width of 11
            // span x to x + 10.
            if (shape == 8)
            {
                int halfW = w / 2;
                int halfH = h / 2;
                d.line((double)(x + halfW), (double)y, (double)(x + halfW), (double)(y + halfH * 2), color, lineWidth);
                d.line((double)x, (double)(y + halfH), (double)(x + halfW * 2), (double)(y + halfH), color, lineWidth);
                return;
            }

            // Both diagonals, corner to corner, in the fill color.
            if (shape == 9)
            {
                d.line((double)x, (double)y, (double)(x + w - 1), (double)(y + h - 1), color, lineWidth);
                d.line((double)x, (double)(y + h - 1), (double)(x + w - 1), (double)y, color, lineWidth);
                return;
            }

            // Chains two radial lightings: the second starts from the first's result, centered
            // half a radius lower on a smaller ellipse. It becomes the shading entry and the
            // circle's color, and a highlight is added.
            if (shape == 15)
            {
                int rx = w / 2;
                int ry = h / 2;
                int sphereColor = d.LightingRadial(new int[] { 0, 1024, 208, 1024, 256, 640 }, (int[])null, color, x + rx, y + ry, rx, ry);
                int shadeColor = d.LightingRadial(new int[] { 0, 1024, 256, 512 }, (int[])null, sphereColor, x + rx, y + ry + ry / 2, rx * 4 / 5, ry * 3 / 4);
                d.SetColorTableEntry(shadeColor, -65529);
                d.circle(x + rx, y + ry, rx, ry, shadeColor, shadeColor);
                DrawHighlight(d, x + rx, y, rx, ry);
                return;
            }

            // Like shape 15, but the second lighting is centered half a radius above the middle on
            // the full ellipse, with no highlight.
            if (shape == 17)
            {
                int rx = w / 2;
                int ry = h / 2;
                int sphereColor = d.LightingRadial(new int[] { 0, 1024, 208, 1024, 256, 640 }, (int[])null, color, x + rx, y + ry, rx, ry);
                int shadeColor = d.LightingRadial(new int[] { 0, 4096, 256, 512 }, (int[])null, sphereColor, x + rx, y + ry / 2, rx, ry);
                d.SetColorTableEntry(shadeColor, -65529);
                d.circle(x + rx, y + ry, rx, ry, shadeColor, shadeColor);
                return;
            }

            // Radial lighting from the fill, then a vertical linear lighting over the symbol's
            // height, with a highlight on top.
            if (shape == 16)
            {
                int rx = w / 2;
                int ry = h / 2;
                int glassColor = d.LightingRadial(new int[] { 0, 1024, 180, 1024, 200, 980, 220, 930, 240, 800, 256, 384 }, (int[])null, color, x + rx, y + ry, rx, ry);
                int shadeColor = d.linearLightingColor(new int[] { 0, 384, 176, 1000, 256, 1280 }, null, glassColor, 0, y, 0, y + 2 * ry);
                d.SetColorTableEntry(shadeColor, -65529);
                d.circle(x + rx, y + ry, rx, ry, shadeColor, shadeColor);
                DrawHighlight(d, x + rx, y, rx, ry);
                return;
            }

            if (shape == 1)
            {
                int border = Math.Max(0, lineWidth);
                // A zero line width fills with the fill color only, so no edge in another color
                // shows.
                if (border == 0)
                {
                    d.rect(x, y, x + w - 1, y + h - 1, color, color);
                    return;
                }
                d.rect(x, y, x + w - 1, y + h - 1, edge, color, Chart.flatBorder(lineWidth));
                return;
            }

            // Points come from Chart.GetShapePoints and stay cached in polygon until the next
            // Reset.
            if (polygon == null)
                polygon = Chart.GetShapePoints(shape);

            int edgeWidth = Math.Max(0, lineWidth);
            // With no edge width, the outline takes the fill color.
            if (edgeWidth == 0)
                edge = color;

            // Fewer than 6 values are not drawn as a polygon; DrawShapeFillFull gets the box's
            // center and half sizes instead.
            if (polygon == null || polygon.Length < 6)
            {
                int rx = w / 2;
                int ry = h / 2;
                d.DrawShapeFillFull(x + rx, y + ry, rx, ry, 0, 0, edge, edge, edgeWidth, color, false, true);
                return;
            }

            // Points are scaled by (w - 1) / 1000 and (h - 1) / 1000 from an origin at the
            // horizontal center of the bottom row. For w = 11, a coordinate of 500 moves 5 pixels.
            d.DrawPolyShape(polygon, x + (w - 1) / 2d, (double)(y + h - 1), 0d, (w - 1) / 1000d, (h - 1) / 1000d, edge, color);
        }

        //
        // Draws the glossy highlight in the upper part of a spherical symbol.
        //
        private void DrawHighlight(DrawArea d, int centerX, int top, int rx, int ry)
        {
            // The highlight is centered 6/10 of ry below the top, with radii of 13/20 rx and half
            // of ry. For ry = 2 its top edge would fall on top (1 - 1), so it moves down one
            // pixel.
            int highlightY = top + ry * 6 / 10;
            int highlightRx = rx * 13 / 20;
            int highlightRy = ry * 5 / 10;
            if (highlightY - highlightRy == top)
                highlightY++;

            // alpha starts at 64. A fill whose alpha byte is not 255, or a fill of -16777216, uses
            // 255 - 191 (255 - fillAlpha) / 255 instead. A fill alpha of 128 gives 160, and
            // -16777216, whose alpha byte is 255, gives 255.
            int alpha = 64;
            int fillAlpha = fillColor >> 24 & 255;
            if (fillAlpha != 255 || fillColor == -16777216)
                alpha = 255 - (255 - alpha) * (255 - fillAlpha) / 255;

            // The glare gradient runs vertically from the highlight's top edge to half its radius
            // below its center.
            int glareColor = d.linearGradientColor(0, highlightY - highlightRy, 0, highlightY + highlightRy / 2, alpha << 24 | 0xffffff, -16777216);
            d.DrawBandRingFill(centerX, highlightY, highlightRx, highlightRy, 0, 0, glareColor, glareColor, 1, glareColor, true);
        }
    }
}
