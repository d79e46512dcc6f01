namespace ChartDirector.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Security;
    using System.Text;

    /// <summary>
    /// This class implements the SVG generation.
    /// </summary>
    internal class SvgCanvas
    {
        // The color value that means no color
        private const int Transparent = -16777216;

        private long instanceId;
        private DrawRecorder options;
        private SvgCanvas parent;
        private bool useParentPaints;
        private bool preciseTextLength;
        private int width;
        private int height;
        private bool isClipped;
        private double lastX;
        private double lastY;
        private int lineWidth;
        private int lineColor;
        private int dashPattern;
        private bool fillPass;
        private bool strokePass;
        private int[] cornerRadii = new int[4];
        private StringBuilder description;

        private static long idCounter = 0L;

        /// <summary>
        /// Used to create a unique ID for the elements of the SVG document.
        /// </summary>
        internal static long NextId()
        {
            lock (typeof(SvgCanvas))
            {
                return idCounter++;
            }
        }

        internal SvgCanvas.PathBuilder pathBuilder = new SvgCanvas.PathBuilder();
        private List<string> contentOps = new List<string>();
        private List<string> definitions = new List<string>();
        private Dictionary<int, ChartObject> paints = new Dictionary<int, ChartObject>();
        private Dictionary<long, long> symbolIds = new Dictionary<long, long>();
        private List<double> polylinePoints = new List<double>();

        /// <summary>
        /// Create a canvas for drawing using SVG elements.
        /// </summary>
        /// <param name="options">Drawing parameters</param>
        /// <param name="parent">The parent canvas for this one. The definitions and other
        /// parameters will be shared with the parent. Can be null if none.</param>
        internal SvgCanvas(DrawRecorder options, SvgCanvas parent)
        {
            this.instanceId = NextId();
            this.options = options;
            this.parent = parent;
            this.useParentPaints = false;
            this.preciseTextLength = options.GetDoubleOption("precisetextlength", 1.0) != 0.0;
            this.width = 1;
            this.height = 1;
            this.isClipped = false;
            this.lastX = 1.7e+308;
            this.lastY = 1.7e+308;
            this.dashPattern = 0;
            this.fillPass = false;
            this.strokePass = false;
        }

        /// <summary>
        /// Dynamic colors not defined in this canvas are looked up in the parent canvas.
        /// </summary>
        internal void EnableParentFallback()
        {
            this.useParentPaints = true;
        }

        /// <summary>
        /// Adds an element to the &lt;defs&gt; section of the document.
        /// </summary>
        internal void AddDefinition(string markup)
        {
            if (this.parent != null)
            {
                this.parent.AddDefinition(markup);
                return;
            }
            if (!string.IsNullOrEmpty(markup))
            {
                this.definitions.Add(markup);
            }
        }

        internal void AddDefinition(MarkupWriter markup)
        {
            this.AddDefinition(markup.ToString());
        }

        /// <summary>
        /// Notes a message about the drawing. It is written as the description of the document.
        /// </summary>
        internal void SetDescription(string text)
        {
            if (this.parent != null)
            {
                this.parent.SetDescription(text);
                return;
            }
            if (this.description == null)
            {
                this.description = new StringBuilder();
            }
            else
            {
                this.description.Append('\n');
            }
            this.description.Append(text);
        }

        /// <summary>
        /// Opens a resource file, such as an image used as a fill pattern.
        /// </summary>
        internal Stream OpenResource(string name)
        {
            return this.options.LoadResource(name);
        }

        internal int GetWidth()
        {
            return this.width;
        }

        internal int GetHeight()
        {
            return this.height;
        }

        private void AppendContent(string op)
        {
            this.FlushPolyline();
            if (!string.IsNullOrEmpty(op))
            {
                this.contentOps.Add(op);
            }
        }

        private void ClearContent()
        {
            this.EndClip();
            this.contentOps.Clear();
        }

        private void EndClip()
        {
            if (this.isClipped)
            {
                this.AppendContent("</g>");
            }
            this.isClipped = false;
        }

        // The elements drawn so far, with any open clip group closed
        private string BuildContent()
        {
            this.FlushPolyline();
            StringBuilder output = new StringBuilder();
            foreach (string op in this.contentOps)
            {
                output.Append(op).Append('\n');
            }
            if (this.isClipped)
            {
                output.Append("</g>");
            }
            return output.ToString();
        }

        internal void BeginCanvas(int newWidth, int newHeight, int bgColor)
        {
            this.EndClip();
            this.width = newWidth;
            this.height = newHeight;
            if (bgColor != Transparent)
            {
                string background = this.BuildPaintOp(RectShape(0.0, 0.0, this.width, this.height), Transparent, bgColor);
                if (background.Length > 0)
                {
                    this.contentOps.Insert(0, background);
                }
            }
        }

        internal void ResetBackground(int bgColor)
        {
            this.ClearContent();
            this.BeginCanvas(this.width, this.height, bgColor);
        }

        internal void ResizeCanvas(int newWidth, int newHeight)
        {
            if (this.width <= 0 || this.height <= 0)
            {
                return;
            }
            this.EndClip();
            string body = this.BuildContent();
            this.ClearContent();
            double scaleX = (double)newWidth / (double)this.width;
            double scaleY = (double)newHeight / (double)this.height;
            this.AppendContent("<g transform='scale(" + Num(scaleX, 6) + "," + Num(scaleY, 6) + ")'>" + body + "</g>");
            this.width = newWidth;
            this.height = newHeight;
        }

        /// <summary>
        /// Transforms the drawing so far with x' = a * x + b * y + c, y' = d * x + e * y + f, where
        /// (x, y) and (x', y') are pixel positions.
        /// </summary>
        internal void ApplyAffineTransform(double a, double b, double c, double d, double e, double f, int bgColor, int filter, double blur)
        {
            this.EndClip();

            // Pixel (x, y) covers the area from x to x + 1, so its center is at x + 0.5.
            c -= 0.5 * (a + b - 1.0);
            f -= 0.5 * (d + e - 1.0);
            string body = this.BuildContent();
            this.ClearContent();
            this.BeginCanvas(this.width, this.height, bgColor);
            this.AppendContent("<g transform='matrix(" + Num(a, 6) + "," + Num(d, 6) + "," + Num(b, 6) + "," + Num(e, 6) + "," + Num(c, 6) + "," + Num(f, 6) + ")'>" + body + "</g>");
        }

        internal void SetClipRect(int left, int top, int right, int bottom)
        {
            this.FlushPolyline();
            this.EndClip();
            right++;
            bottom++;
            this.isClipped = left > 0 || top > 0 || right < this.width || bottom < this.height;
            if (this.isClipped)
            {
                long clip = this.AddClipPath(RectShape(left, top, right, bottom));
                this.AppendContent("<g clip-path='url(#b" + clip.ToString() + ")'>");
            }
        }

        /// <summary>
        /// Clips the whole drawing to a rectangle with rounded corners. The area outside the
        /// corners is filled with the given color.
        /// </summary>
        internal void ClipToRoundedRect(int topLeft, int topRight, int bottomRight, int bottomLeft, int color)
        {
            this.FlushPolyline();
            this.EndClip();
            this.cornerRadii = new int[] { topLeft, topRight, bottomRight, bottomLeft };
            long clip = this.AddClipPath(RoundRectShape(0.0, 0.0, this.width, this.height, topLeft, topRight, bottomRight, bottomLeft));
            this.contentOps.Insert(0, "<g clip-path='url(#b" + clip.ToString() + ")'>");
            this.AppendContent("</g>");
            if (color != Transparent)
            {
                string outside = this.BuildPaintOp(RectShape(0.0, 0.0, this.width, this.height), Transparent, color);
                if (outside.Length > 0)
                {
                    this.contentOps.Insert(0, outside);
                }
            }
        }

        /// <summary>
        /// Enlarges the drawing to make room for a drop shadow, and draws the shadow of the
        /// drawing area (with the corners of the rounded clip) below the drawing.
        /// </summary>
        internal void ApplyDropShadow(int color, int offsetX, int offsetY, int blur, int extColor)
        {
            int oldWidth = this.width;
            int oldHeight = this.height;
            int left = Math.Max(0, blur - offsetX);
            int top = Math.Max(0, blur - offsetY);
            int right = Math.Max(0, blur + offsetX);
            int bottom = Math.Max(0, blur + offsetY);
            this.width += left + right;
            this.height += top + bottom;
            if (left != 0 || top != 0)
            {
                this.ApplyAffineTransform(1.0, 0.0, (double)left, 0.0, 1.0, (double)top, Transparent, 1, 1.0);
            }
            this.FlushPolyline();
            if (color != Transparent)
            {
                double x = left + offsetX;
                double y = top + offsetY;
                string shadow = this.BuildPaintOp(RoundRectShape(x, y, x + oldWidth, y + oldHeight, this.cornerRadii[0], this.cornerRadii[1], this.cornerRadii[2], this.cornerRadii[3]), Transparent, color);
                if (blur > 0 && shadow.Length > 0)
                {
                    long filter = NextId();
                    MarkupWriter definition = new MarkupWriter();
                    definition.StartElement("filter", filter).AppendAttribute("filterUnits", "userSpaceOnUse").AppendRect(0.0, 0.0, this.width, this.height);
                    definition.StartElement("feGaussianBlur").AppendAttribute("stdDeviation", Num(blur / 2.0, 3)).CloseElement();
                    this.AddDefinition(definition);
                    shadow = "<g filter='url(#b" + filter.ToString() + ")'>" + shadow + "</g>";
                }
                if (shadow.Length > 0)
                {
                    this.contentOps.Insert(0, shadow);
                }
            }
            if (extColor != Transparent)
            {
                string background = this.BuildPaintOp(RectShape(0.0, 0.0, this.width, this.height), Transparent, extColor);
                if (background.Length > 0)
                {
                    this.contentOps.Insert(0, background);
                }
            }
        }

        // Defines a clip path with the given shape and returns its id
        private long AddClipPath(SvgCanvas.Shape shape)
        {
            long id = NextId();
            MarkupWriter definition = new MarkupWriter();
            definition.StartElement("clipPath", id);
            shape.Write(definition, -1L);
            this.AddDefinition(definition);
            return id;
        }

        internal void UseSymbol(SvgCanvas canvas, int x, int y, int w, int h, int transparency)
        {
            if (canvas == null || w <= 0 || h <= 0 || canvas.width <= 0 || canvas.height <= 0 || transparency >= 255)
            {
                return;
            }
            long symbol = this.GetSymbolId(canvas);
            string transform = "translate(" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + ")";
            if (w != canvas.width || h != canvas.height)
            {
                transform += " scale(" + Num((double)w / (double)canvas.width, 6) + "," + Num((double)h / (double)canvas.height, 6) + ")";
            }
            MarkupWriter img = new MarkupWriter();
            img.StartElement("use").AppendHref(symbol).AppendAttribute("transform", transform);
            if (transparency > 0)
            {
                img.AppendAttribute("opacity", Num(1.0 - transparency / 255.0, 3));
            }
            img.CloseElement();
            this.AppendContent(img.ToString());
        }

        internal void UseSymbolRotated(SvgCanvas canvas, double x, double y, double angle)
        {
            if (canvas == null || canvas.width <= 0 || canvas.height <= 0)
            {
                return;
            }
            long symbol = this.GetSymbolId(canvas);

            // Positive angles rotate the symbol counter-clockwise
            angle = angle * Math.PI / 180.0;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            MarkupWriter img = new MarkupWriter();
            img.StartElement("use").AppendHref(symbol).AppendAttribute("transform", "matrix(" + Num(cos, 6) + "," + Num(-sin, 6) + "," + Num(sin, 6) + "," + Num(cos, 6) + "," + Num(x, 3) + "," + Num(y, 3) + ")");
            img.CloseElement();
            this.AppendContent(img.ToString());
        }

        // Defines the drawing of another canvas, clipped to its size, as a group that can be used
        // many times
        private long GetSymbolId(SvgCanvas canvas)
        {
            long id;
            if (!this.symbolIds.TryGetValue(canvas.instanceId, out id))
            {
                long clip = this.AddClipPath(RectShape(0.0, 0.0, canvas.width, canvas.height));
                id = NextId();
                this.AddDefinition("<g id='b" + id.ToString() + "' clip-path='url(#b" + clip.ToString() + ")'>" + canvas.BuildContent() + "</g>");
                this.symbolIds[canvas.instanceId] = id;
            }
            return id;
        }

        internal void DrawPixels(int[] pixels, int imageWidth, int x, int y)
        {
            if (pixels == null || pixels.Length < imageWidth || imageWidth <= 0)
            {
                return;
            }
            MarkupWriter img = new MarkupWriter();
            WriteImageElement(img, x, y, imageWidth, pixels.Length / imageWidth, "image/png", EncodePngBase64(pixels, imageWidth));
            this.AppendContent(img.ToString());
        }

        /// <summary>
        /// Replaces the drawing with an image given as the bytes of an image file.
        /// </summary>
        internal void DrawEmbeddedImage(byte[] data, int type, int defaultWidth, int defaultHeight)
        {
            this.ClearContent();
            this.width = defaultWidth;
            this.height = defaultHeight;
            if (type == 0 || type == 1 || type == 2)
            {
                // PNG, GIF and JPEG images are embedded as they are
                MarkupWriter img = new MarkupWriter();
                WriteImageElement(img, 0, 0, defaultWidth, defaultHeight, DrawArea.FreeBrushIndex(type), Convert.ToBase64String(data));
                this.AppendContent(img.ToString());
                return;
            }
            int imageWidth;
            int[] pixels = this.options.DecodeImage(data, type, out imageWidth);
            if (pixels == null || pixels.Length < imageWidth || imageWidth <= 0)
            {
                return;
            }
            this.width = imageWidth;
            this.height = pixels.Length / this.width;
            this.DrawPixels(pixels, imageWidth, 0, 0);
        }

        /// <summary>
        /// Writes an image element with the image data embedded as a data URL.
        /// </summary>
        internal static void WriteImageElement(MarkupWriter buffer, int x, int y, int imageWidth, int imageHeight, string mimeType, string imageData)
        {
            buffer.StartElement("image").AppendRect(x, y, imageWidth, imageHeight).AppendAttribute("preserveAspectRatio", "none");
            buffer.AppendHref("data:" + mimeType + ";base64," + imageData).CloseElement();
        }

        /// <summary>
        /// Encodes the pixels as a PNG image in base64.
        /// </summary>
        internal static string EncodePngBase64(int[] pixels, int imageWidth)
        {
            int imageHeight = pixels.Length / imageWidth;
            bool hasAlpha = false;
            for (int i = 0; i < imageWidth * imageHeight; i++)
            {
                if ((pixels[i] >> 24 & 255) != 0)
                {
                    hasAlpha = true;
                    break;
                }
            }
            MemoryStream buffer = new MemoryStream();
            PngWriter png = new PngWriter(buffer);
            png.WriteHeader(imageWidth, imageHeight, 8, hasAlpha ? 6 : 2, false);
            png.WriteImage(pixels, 6);
            png.WriteEnd();
            return Convert.ToBase64String(buffer.ToArray());
        }

        internal void DrawLine(double x1, double y1, double x2, double y2, int color, int thickness)
        {
            x1 += 0.5;
            y1 += 0.5;
            x2 += 0.5;
            y2 += 0.5;
            if (thickness > 1)
            {
                // Thick horizontal and vertical lines cover the pixels at both end points
                if (y1 == y2)
                {
                    double extend = x1 <= x2 ? 0.5 : -0.5;
                    x1 -= extend;
                    x2 += extend;
                }
                else if (x1 == x2)
                {
                    double extend = y1 <= y2 ? 0.5 : -0.5;
                    y1 -= extend;
                    y2 += extend;
                }
            }
            string path = "M" + Num(x1, 3) + " " + Num(y1, 3) + " L" + Num(x2, 3) + " " + Num(y2, 3);
            this.AppendContent(this.BuildPaintOp(PathShape(path, thickness), color, Transparent));
        }

        /// <summary>
        /// Starts a polyline that has no segment before it.
        /// </summary>
        internal void Reset()
        {
            this.FlushPolyline();
        }

        /// <summary>
        /// Starts a polyline that continues the segment (x1, y1) - (x2, y2). The pending polyline is
        /// kept only if it ends with this segment, so that the segments are joined.
        /// </summary>
        internal void FlushPendingPath(double x1, double y1, double x2, double y2, int thickness)
        {
            int count = this.polylinePoints.Count;
            if (count < 2 || thickness != this.lineWidth || x2 + 0.5 != this.lastX || y2 + 0.5 != this.lastY || x1 + 0.5 != this.polylinePoints[count - 2] || y1 + 0.5 != this.polylinePoints[count - 1])
            {
                this.FlushPolyline();
            }
        }

        internal void AddPolylinePoint(double x1, double y1, double x2, double y2, int color, int thickness)
        {
            x1 += 0.5;
            y1 += 0.5;
            x2 += 0.5;
            y2 += 0.5;
            if (color != this.lineColor || thickness != this.lineWidth || x1 != this.lastX || y1 != this.lastY)
            {
                this.FlushPolyline();
            }
            this.polylinePoints.Add(x1);
            this.polylinePoints.Add(y1);
            this.lastX = x2;
            this.lastY = y2;
            this.lineWidth = thickness;
            this.lineColor = color;
        }

        private void FlushPolyline()
        {
            if (this.polylinePoints.Count <= 1)
            {
                return;
            }
            bool closed = this.lastX == this.polylinePoints[0] && this.lastY == this.polylinePoints[1];
            StringBuilder path = new StringBuilder(1024);
            for (int i = 0; i < this.polylinePoints.Count; i += 2)
            {
                path.Append(i == 0 ? "M" : " L").Append(Num(this.polylinePoints[i], 3)).Append(' ').Append(Num(this.polylinePoints[i + 1], 3));
            }
            if (closed)
            {
                path.Append(" Z");
            }
            else
            {
                path.Append(" L").Append(Num(this.lastX, 3)).Append(' ').Append(Num(this.lastY, 3));
            }
            this.polylinePoints.Clear();
            this.AppendContent(this.BuildPaintOp(PathShape(path.ToString(), this.lineWidth), this.lineColor, Transparent));
        }

        internal void DrawRoundedRect(double x1, double y1, double x2, double y2, int topLeft, int topRight, int bottomRight, int bottomLeft, int leftColor, int topColor, int rightColor, int bottomColor, int fillColor)
        {
            x1 += 0.5;
            y1 += 0.5;
            x2 += 0.5;
            y2 += 0.5;
            bool uniformEdge = leftColor == topColor && topColor == rightColor && rightColor == bottomColor;
            if (uniformEdge)
            {
                if (fillColor == leftColor)
                {
                    // The edge is part of the fill, which covers the pixels up to the end points
                    x1 -= 0.5;
                    y1 -= 0.5;
                    x2 += 0.5;
                    y2 += 0.5;
                    leftColor = Transparent;
                }
                else if (leftColor == Transparent)
                {
                    x1 += 0.5;
                    y1 += 0.5;
                    x2 -= 0.5;
                    y2 -= 0.5;
                    if (x1 >= x2 || y1 >= y2)
                    {
                        return;
                    }
                }
                if (leftColor != Transparent || fillColor != Transparent)
                {
                    this.AppendContent(this.BuildPaintOp(RoundRectShape(x1, y1, x2, y2, topLeft, topRight, bottomRight, bottomLeft), leftColor, fillColor));
                }
                return;
            }

            // Each edge has its own color. The corners shade from one edge color to the other.
            x1 -= 0.5;
            y1 -= 0.5;
            x2 -= 0.5;
            y2 -= 0.5;
            int cornerColor = 0;
            SvgCanvas.PathBuilder path = new SvgCanvas.PathBuilder();
            path.a(x1, y2 - bottomLeft, x1, y1 + topLeft, leftColor, true);
            if (topLeft > 0)
            {
                cornerColor = topColor == leftColor ? leftColor : this.AddTwoColorGradient(-65552, y1, y1 + topLeft, topColor, leftColor);
                path.a(x1 + topLeft, y1 + topLeft, topLeft, topLeft, x1, y1 + topLeft, x1 + topLeft, y1, cornerColor);
            }
            path.a(x1 + topLeft, y1, x2 - topRight, y1, topColor, true);
            if (topRight > 0)
            {
                if (topLeft != topRight || leftColor != rightColor)
                {
                    cornerColor = topColor == rightColor ? topColor : this.AddTwoColorGradient(-65553, y1, y1 + topRight, topColor, rightColor);
                }
                path.a(x2 - topRight, y1 + topRight, topRight, topRight, x2 - topRight, y1, x2, y1 + topRight, cornerColor);
            }
            path.a(x2, y1 + topRight, x2, y2 - bottomRight, rightColor, true);
            if (bottomRight > 0)
            {
                cornerColor = rightColor == bottomColor ? rightColor : this.AddTwoColorGradient(-65554, y2, y2 - bottomRight, bottomColor, rightColor);
                path.a(x2 - bottomRight, y2 - bottomRight, bottomRight, bottomRight, x2, y2 - bottomRight, x2 - bottomRight, y2, cornerColor);
            }
            path.a(x2 - bottomRight, y2, x1 + bottomLeft, y2, bottomColor, true);
            if (bottomLeft > 0)
            {
                if (bottomRight != bottomLeft || leftColor != rightColor)
                {
                    cornerColor = leftColor == bottomColor ? leftColor : this.AddTwoColorGradient(-65555, y2, y2 - bottomLeft, bottomColor, leftColor);
                }
                path.a(x1 + bottomLeft, y2 - bottomLeft, bottomLeft, bottomLeft, x1 + bottomLeft, y2, x1, y2 - bottomLeft, cornerColor);
            }
            path.a(this, fillColor, true, false);
        }

        // A vertical gradient between two colors, used for the corners of a rectangle
        private int AddTwoColorGradient(int id, double y1, double y2, int startColor, int endColor)
        {
            this.RegisterLinearGradient(id, 0.0, y1, 0.0, y2, new int[] { 0, startColor, 256, endColor }, false);
            return id;
        }

        internal void BuildPath(double[] xs, double[] ys, int edgeColor, int fillColor)
        {
            SvgCanvas.PathBuilder path = new SvgCanvas.PathBuilder();
            double prevX = xs[xs.Length - 1];
            double prevY = ys[xs.Length - 1];
            for (int i = 0; i < xs.Length; i++)
            {
                path.a(prevX, prevY, xs[i], ys[i], edgeColor, false);
                prevX = xs[i];
                prevY = ys[i];
            }
            path.a(this, fillColor, false, false);
        }

        /// <summary>
        /// Fills a triangle with the color adjusted by a brightness that varies linearly from
        /// v0 at (x0, y0) to v1 at (x1, y1) and v2 at (x2, y2).
        /// </summary>
        internal void FillTriangleGradient(double x0, double y0, double v0, double x1, double y1, double v1, double x2, double y2, double v2, int color)
        {
            double dx1 = x1 - x0;
            double dy1 = y1 - y0;
            double dx2 = x2 - x0;
            double dy2 = y2 - y0;
            double det = dx1 * dy2 - dx2 * dy1;
            if (Math.Abs(det) < 0.001)
            {
                return;
            }
            v1 -= v0;
            v2 -= v0;
            double gradientX = (v1 * dy2 - v2 * dy1) / det;
            double gradientY = (v2 * dx1 - v1 * dx2) / det;
            double gradientOrigin = v0 - gradientX * x0 - gradientY * y0;
            double[] xs = new double[] { x0, x1, x2 };
            double[] ys = new double[] { y0, y1, y2 };
            if (Math.Abs(gradientX) < 1e-09 && Math.Abs(gradientY) < 1e-09)
            {
                if (v0 != 1.0)
                {
                    this.RegisterAlphaPaint(-65552, color, v0);
                    color = -65552;
                }
                this.BuildPath(xs, ys, Transparent, color);
                return;
            }

            // The brightness overlay is the fade gradient mapped so that its x-coordinate is
            // 256 times the brightness.
            double normalX = -gradientY;
            double normalY = gradientX;
            double normalOrigin = 0.0;
            this.BuildPath(xs, ys, Transparent, color);
            this.RegisterMatrixPaint(-65552, this.GetFadePaintId(), gradientX * 256.0 * 4096.0, gradientY * 256.0 * 4096.0, gradientOrigin * 256.0 * 4096.0, normalX * 256.0 * 4096.0, normalY * 256.0 * 4096.0, normalOrigin * 256.0 * 4096.0);
            this.BuildPath(xs, ys, Transparent, -65552);
        }

        // A gradient of black or white overlays, from black at x = 0 to transparent at x = 256
        // (brightness 1) and then to increasingly white overlays.
        private int GetFadePaintId()
        {
            if (this.FindPaint(-65537) == null)
            {
                int[] stops = new int[] { 0, 0, 32, -16777216, 64, -2130706433, 96, 1442840575, 128, 1090519039, 160, 872415231, 192, 721420287, 224, 620756991, 256, 553648127 };
                this.RegisterLinearGradient(-65537, 0.0, 0.0, 2048.0, 0.0, stops, false);
            }
            return -65537;
        }

        internal void RegisterAlphaPaint(int id, int color, double brightness)
        {
            this.RegisterPaint(id, new AlphaColorLayer(color, brightness));
        }

        internal void RegisterColorPaint(int id, int color, int dash)
        {
            this.RegisterPaint(id, new OpacityLayer(color, dash));
        }

        internal void RegisterLinearGradient(int id, double x1, double y1, double x2, double y2, int[] stops, bool periodic)
        {
            this.RegisterPaint(id, new LinearGradientLayer(this, x1, y1, x2, y2, stops, periodic));
        }

        internal void RegisterColorStopPaint(int id, int centerX, int centerY, int radiusX, int radiusY, int[] stops, bool periodic)
        {
            this.RegisterPaint(id, new RadialGradientLayer(this, stops, centerX, centerY, radiusX, radiusY, periodic));
        }

        /// <summary>
        /// An angular gradient. It is drawn as a bitmap, which is used as the fill pattern.
        /// </summary>
        internal void RegisterRadialGradient(int id, double centerX, double centerY, double startAngle, double endAngle, double radius1, double radius2, int[] colors)
        {
            int x = (int)Math.Round(centerX);
            int y = (int)Math.Round(centerY);
            int innerRadius = (int)Math.Max(0.0, Math.Min(radius1, radius2) - 4.0);
            int outerRadius = (int)Math.Ceiling(Math.Max(0.0, Math.Max(radius1, radius2) + 4.0));
            int size = outerRadius * 2;
            DrawArea area = new DrawArea();
            area.setSize(size, size, Transparent);
            int gradient = area.angleGradientColor(outerRadius, outerRadius, startAngle, endAngle, radius1, radius2, colors);
            area.DrawBandRing(outerRadius, outerRadius, innerRadius, innerRadius, outerRadius, outerRadius, Transparent, gradient);
            this.RegisterImagePaint(id, area.GetLayerPixels(), area.getWidth(), area.getHeight(), x - outerRadius, y - outerRadius);
        }

        internal void RegisterMatrixPaint(int id, int baseColor, double a, double b, double c, double d, double e, double f)
        {
            // The coefficients are fixed point numbers with 12 fractional bits
            a /= 4096.0;
            b /= 4096.0;
            c /= 4096.0;
            d /= 4096.0;
            e /= 4096.0;
            f /= 4096.0;
            this.RegisterPaint(id, new MatrixLayer(baseColor, a, b, c, d, e, f));
        }

        internal void RegisterImagePaint(int id, int[] pixels, int imageWidth, int imageHeight, int x, int y)
        {
            this.RegisterPaint(id, new PatternLayer(this, pixels, imageWidth, imageHeight, x, y));
        }

        internal void RegisterImagePaint(int id, string file, int x, int y)
        {
            this.RegisterPaint(id, new PatternLayer(this, file, x, y));
        }

        /// <summary>
        /// A lighting gradient along the given angle, starting from (x, y).
        /// </summary>
        internal void RegisterSweepPaint2(int id, int[] stops, int baseColor, double angle, double length, double x, double y, bool periodic)
        {
            angle = angle * Math.PI / 180.0;
            this.RegisterSweepPaint(id, stops, baseColor, x, y, x + length * 256.0 * Math.Sin(angle), y + length * 256.0 * Math.Cos(angle), periodic);
        }

        internal void RegisterSweepPaint(int id, int[] stops, int baseColor, double x1, double y1, double x2, double y2, bool periodic)
        {
            this.RegisterPaint(id, new LinearGradientAlphaLayer(this, stops, baseColor, x1, y1, x2, y2, periodic));
        }

        internal void RegisterTilePaint(int id, int[] stops, int baseColor, int centerX, int centerY, int radiusX, int radiusY)
        {
            this.RegisterPaint(id, new RadialGradientAlphaLayer(this, stops, baseColor, centerX, centerY, radiusX, radiusY));
        }

        internal void RegisterSolidPaint(int id, int color, int option)
        {
            this.RegisterPaint(id, new ColorLayer(color, option));
        }

        internal void RegisterPatternPaint(int id, bool horizontal, int position, int firstColor, int secondColor)
        {
            this.RegisterPaint(id, new ClipLayer(horizontal, position, firstColor, secondColor));
        }

        private void RegisterPaint(int id, ChartObject paint)
        {
            string link = paint.GetLink(this);
            if (link != null)
            {
                this.AddDefinition(link);
            }
            this.paints[id] = paint;
        }

        private ChartObject FindPaint(int color)
        {
            // Dynamic colors are 0xFFFExxxx
            if ((color & -65536) != -131072)
            {
                return null;
            }
            ChartObject paint;
            if (this.paints.TryGetValue(color, out paint))
            {
                return paint;
            }
            if (this.useParentPaints && this.parent != null)
            {
                return this.parent.FindPaint(color);
            }
            return null;
        }

        internal void DrawTextRuns(List<TextRun> runs, int start, int end, int x, int y, int defaultColor)
        {
            int runStart = 0;
            double offset = 0.0;
            double baseline = 0.0;
            int color = Transparent;
            Font font = null;
            for (int i = start; i < end; i++)
            {
                TextRun run = runs[i];
                int runColor = run.PaddingLeft == -1 ? defaultColor : run.PaddingLeft;
                if (color != runColor || run.CurrentGlyph == null || (object)font != (object)run.CurrentGlyph.FontFace || offset != run.Offset || baseline != run.Y + run.Limit)
                {
                    if (color != Transparent)
                    {
                        this.DrawTextRun(runs, runStart, i, x, y, color);
                    }
                    runStart = i;
                    offset = run.Offset;
                    baseline = run.Y + run.Limit;
                    color = run.CurrentGlyph == null ? Transparent : runColor;
                    font = run.CurrentGlyph == null ? null : run.CurrentGlyph.FontFace;
                }
            }
            if (runStart < end && color != Transparent)
            {
                this.DrawTextRun(runs, runStart, end, x, y, color);
            }
        }

        // Draws runs of the same font, color and baseline as one text element
        private void DrawTextRun(List<TextRun> runs, int start, int end, int x, int y, int color)
        {
            Font font = null;
            for (int i = start; i < end; i++)
            {
                TextRun run = runs[i];
                if (run.CurrentGlyph != null)
                {
                    font = run.CurrentGlyph.FontFace;
                    break;
                }
            }
            if ((object)font == null)
            {
                return;
            }

            // The runs of right-to-left text are already in display order. They are drawn one by one
            // at their own positions, so the viewer does not reorder them again.
            if (end - start > 1)
            {
                for (int i = start; i < end; i++)
                {
                    string str = runs[i].Text;
                    if (str.Length > 0 && str[0] >= '\u0590' && str[0] <= '\u08ff')
                    {
                        for (int j = start; j < end; j++)
                        {
                            this.DrawTextRun(runs, j, j + 1, x, y, color);
                        }
                        return;
                    }
                }
            }

            TextRun first = runs[start];
            TextRun last = runs[end - 1];
            double textX = x + Math.Floor(first.X + first.Offset + 0.5);
            double textY = y - Math.Floor(first.Y + first.Limit + 0.5);
            StringBuilder text = new StringBuilder();
            for (int i = start; i < end; i++)
            {
                foreach (char c in runs[i].Text)
                {
                    // Leave out the characters that XML cannot contain
                    if (c >= ' ' && c != '\ufffe' && c != '\uffff')
                    {
                        text.Append(c);
                    }
                }
            }
            if (text.Length == 0)
            {
                return;
            }
            double fontSize = (font.Unit == GraphicsUnit.Pixel || font.Unit == GraphicsUnit.World) ? font.Size : font.SizeInPoints * 96.0 / 72.0;
            StringBuilder attributes = new StringBuilder();
            attributes.Append(" x='").Append(Num(textX, 3)).Append("' y='").Append(Num(textY, 3)).Append('\'');
            attributes.Append(" font-family='").Append(SecurityElement.Escape(font.FontFamily.Name)).Append('\'');
            attributes.Append(" font-size='").Append(Num(fontSize, 3)).Append('\'');
            if (font.Bold)
            {
                attributes.Append(" font-weight='bold'");
            }
            if (font.Italic)
            {
                attributes.Append(" font-style='italic'");
            }
            attributes.Append(" xml:space='preserve'");
            double textLength = last.Right - first.X;
            if (this.preciseTextLength && textLength > 0.0)
            {
                // Keep the text length as measured in the layout
                attributes.Append(" textLength='").Append(Num(textLength, 3)).Append("' lengthAdjust='spacing'");
            }
            this.AppendContent(this.BuildPaintOp(new SvgCanvas.Shape("text", attributes.ToString(), text.ToString()), Transparent, color));
        }

        /// <summary>
        /// Returns the elements that paint a shape with the given edge and fill colors.
        /// </summary>
        private string BuildPaintOp(SvgCanvas.Shape shape, int edgeColor, int fillColor)
        {
            MarkupWriter img = new MarkupWriter();
            if (this.FindPaint(fillColor) == null && this.FindPaint(edgeColor) == null)
            {
                if ((fillColor >> 24 & 255) == 255 && (edgeColor >> 24 & 255) == 255)
                {
                    return "";
                }
                shape.Start(img, -1L);
                WritePaintAttributes(img, fillColor, edgeColor, 0);
                shape.End(img);
                return img.ToString();
            }

            // Dynamic colors paint the shape one or more times, so the shape is defined once and
            // then used for each paint.
            long tag = NextId();
            MarkupWriter definition = new MarkupWriter();
            shape.Write(definition, tag);
            this.AddDefinition(definition);
            this.dashPattern = 0;
            this.fillPass = fillColor != Transparent;
            this.strokePass = edgeColor == fillColor;
            if (this.fillPass)
            {
                this.WritePaintReference(img, tag, fillColor, null, 0);
            }
            if (!this.strokePass && edgeColor != Transparent)
            {
                this.fillPass = false;
                this.strokePass = true;
                this.WritePaintReference(img, tag, edgeColor, null, 0);
            }
            return img.ToString();
        }

        /// <summary>
        /// Paints the shape defined with the given tag with a color. Dynamic colors draw
        /// themselves, and may paint the shape several times.
        /// </summary>
        /// <param name="img">The writer that receives the elements.</param>
        /// <param name="tag">The id of the shape definition.</param>
        /// <param name="color">The color.</param>
        /// <param name="transform">The transform to apply to the paint, or null if none.</param>
        /// <param name="dash">The dash pattern of the edge, or 0 if it is solid.</param>
        internal void WritePaintReference(MarkupWriter img, long tag, int color, string transform, int dash)
        {
            if (this.dashPattern == 0 && dash != 0)
            {
                this.dashPattern = dash;
            }
            ChartObject paint = this.FindPaint(color);
            if (paint != null)
            {
                paint.Draw(this, img, tag, transform);
                return;
            }
            int fill = this.fillPass ? color : Transparent;
            int stroke = this.strokePass ? color : Transparent;
            if ((fill >> 24 & 255) == 255 && (stroke >> 24 & 255) == 255)
            {
                return;
            }
            img.StartElement("use").AppendHref(tag);
            WritePaintAttributes(img, fill, stroke, this.dashPattern);
            img.CloseElement();
        }

        /// <summary>
        /// Paints the shape defined with the given tag with a paint server (a gradient or pattern).
        /// </summary>
        internal void WriteFillStroke(MarkupWriter img, long tag, long paintId)
        {
            img.StartElement("use").AppendHref(tag);
            if (this.fillPass)
            {
                img.AppendIdAttribute("fill", paintId);
            }
            else
            {
                img.AppendAttribute("fill", "none");
            }
            if (this.strokePass)
            {
                img.AppendIdAttribute("stroke", paintId);
                WriteDashPattern(img, this.dashPattern);
            }
            img.CloseElement();
        }

        /// <summary>
        /// Sets the dash pattern for the edges and returns the previous one.
        /// </summary>
        internal int SwapDashPattern(int dash)
        {
            int oldDash = this.dashPattern;
            this.dashPattern = dash;
            return oldDash;
        }

        // The fill and stroke attributes of solid colors. The high byte of a color is its
        // transparency (0 = opaque, 255 = invisible).
        private static void WritePaintAttributes(MarkupWriter img, int fillColor, int strokeColor, int dash)
        {
            int fillTransparency = fillColor >> 24 & 255;
            int strokeTransparency = strokeColor >> 24 & 255;
            if (fillTransparency == 255)
            {
                img.AppendAttribute("fill", "none");
            }
            else
            {
                img.AppendAttribute("fill", ColorText(fillColor));
                if (fillTransparency != 0)
                {
                    img.AppendAttribute("fill-opacity", Num((255 - fillTransparency) / 255.0, 3));
                }
            }
            if (strokeTransparency != 255)
            {
                img.AppendAttribute("stroke", ColorText(strokeColor));
                if (strokeTransparency != 0)
                {
                    img.AppendAttribute("stroke-opacity", Num((255 - strokeTransparency) / 255.0, 3));
                }
                WriteDashPattern(img, dash);
            }
        }

        // The dash pattern has the lengths of dash, gap, dash, gap in its 4 bytes
        private static void WriteDashPattern(MarkupWriter img, int dash)
        {
            double[] pattern = PixelCanvas.DashPattern(dash);
            if (pattern != null)
            {
                img.AppendAttribute("stroke-dasharray", string.Join(",", Array.ConvertAll(pattern, length => length.ToString(CultureInfo.InvariantCulture))));
            }
        }

        private static string ColorText(int color)
        {
            return "#" + (color & 16777215).ToString("x6", CultureInfo.InvariantCulture);
        }

        // A number rounded to the given decimal places
        private static string Num(double value, int digits)
        {
            return Math.Round(value, digits).ToString("0." + new string('#', digits), CultureInfo.InvariantCulture);
        }

        private static SvgCanvas.Shape RectShape(double x1, double y1, double x2, double y2)
        {
            return new SvgCanvas.Shape("rect", " x='" + Num(x1, 3) + "' y='" + Num(y1, 3) + "' width='" + Num(Math.Max(0.0, x2 - x1), 3) + "' height='" + Num(Math.Max(0.0, y2 - y1), 3) + "'", null);
        }

        private static SvgCanvas.Shape RoundRectShape(double x1, double y1, double x2, double y2, int topLeft, int topRight, int bottomRight, int bottomLeft)
        {
            if (topLeft == topRight && topRight == bottomRight && bottomRight == bottomLeft)
            {
                SvgCanvas.Shape rect = RectShape(x1, y1, x2, y2);
                if (topLeft > 0)
                {
                    rect.Attributes += " rx='" + topLeft.ToString(CultureInfo.InvariantCulture) + "' ry='" + topLeft.ToString(CultureInfo.InvariantCulture) + "'";
                }
                return rect;
            }
            StringBuilder path = new StringBuilder();
            path.Append('M').Append(Num(x1, 3)).Append(' ').Append(Num(y2 - bottomLeft, 3));
            path.Append(" L").Append(Num(x1, 3)).Append(' ').Append(Num(y1 + topLeft, 3));
            AppendCorner(path, topLeft, x1 + topLeft, y1);
            path.Append(" L").Append(Num(x2 - topRight, 3)).Append(' ').Append(Num(y1, 3));
            AppendCorner(path, topRight, x2, y1 + topRight);
            path.Append(" L").Append(Num(x2, 3)).Append(' ').Append(Num(y2 - bottomRight, 3));
            AppendCorner(path, bottomRight, x2 - bottomRight, y2);
            path.Append(" L").Append(Num(x1 + bottomLeft, 3)).Append(' ').Append(Num(y2, 3));
            AppendCorner(path, bottomLeft, x1, y2 - bottomLeft);
            path.Append(" Z");
            return PathShape(path.ToString(), 1);
        }

        // A clockwise quarter circle to the given point
        private static void AppendCorner(StringBuilder path, int radius, double x, double y)
        {
            if (radius > 0)
            {
                path.Append(" A").Append(radius).Append(' ').Append(radius).Append(" 0 0 1 ").Append(Num(x, 3)).Append(' ').Append(Num(y, 3));
            }
        }

        private static SvgCanvas.Shape PathShape(string path, int thickness)
        {
            string attributes = " d='" + path + "'";
            if (thickness != 1)
            {
                attributes += " stroke-width='" + thickness.ToString(CultureInfo.InvariantCulture) + "'";
            }
            return new SvgCanvas.Shape("path", attributes, null);
        }

        internal void WriteTo(Stream output)
        {
            string body = this.BuildContent();
            MarkupWriter svg = new MarkupWriter();
            svg.StartElement("svg").AppendAttribute("xmlns", "http://www.w3.org/2000/svg").AppendAttribute("xmlns:xlink", "http://www.w3.org/1999/xlink").AppendAttribute("version", "1.1");
            svg.AppendIntAttribute("width", this.width).AppendIntAttribute("height", this.height);
            svg.AppendAttribute("viewBox", "0 0 " + this.width.ToString(CultureInfo.InvariantCulture) + " " + this.height.ToString(CultureInfo.InvariantCulture));
            svg.AppendAttribute("fill-rule", "evenodd");
            if (this.description != null)
            {
                svg.StartElement("desc").AppendEncodedText(this.description.ToString()).CloseElement();
            }
            StringBuilder document = new StringBuilder(body.Length + 4096);
            document.Append("<?xml version='1.0' encoding='UTF-8'?>\n");
            document.Append(svg.GetMarkup()).Append('\n');
            document.Append("<defs>\n");
            foreach (string definition in this.definitions)
            {
                document.Append(definition).Append('\n');
            }
            document.Append("</defs>\n");
            document.Append(body);
            document.Append("</svg>\n");
            byte[] data = new UTF8Encoding(false).GetBytes(document.ToString());
            output.Write(data, 0, data.Length);
            output.Flush();
        }

        /// <summary>
        /// An SVG element that gives the geometry of a drawing, without its paint.
        /// </summary>
        private class Shape
        {
            internal string Name;
            internal string Attributes;
            internal string Text;

            internal Shape(string name, string attributes, string text)
            {
                this.Name = name;
                this.Attributes = attributes;
                this.Text = text;
            }

            // Starts the element, so that more attributes can be added
            internal void Start(MarkupWriter output, long id)
            {
                output.StartElement(this.Name, id).AppendText(this.Attributes);
            }

            internal void End(MarkupWriter output)
            {
                if (this.Text != null)
                {
                    output.AppendEncodedText(this.Text);
                }
                output.CloseElement();
            }

            internal void Write(MarkupWriter output, long id)
            {
                this.Start(output, id);
                this.End(output);
            }
        }

        private abstract class PathSegment
        {
            internal double StartX;
            internal double StartY;
            internal double EndX;
            internal double EndY;
            internal int StrokeColor;
            internal abstract void AppendSegment(StringBuilder output);

            internal PathSegment(double startX, double startY, double endX, double endY, int strokeColor)
            {
                this.StartX = startX;
                this.StartY = startY;
                this.EndX = endX;
                this.EndY = endY;
                this.StrokeColor = strokeColor;
            }

            internal bool IsDegenerate()
            {
                return SamePoint(this.StartX, this.StartY, this.EndX, this.EndY);
            }

            internal void AppendMoveTo(StringBuilder output, double prevX, double prevY)
            {
                if (prevX == 1.7e+308 || prevY == 1.7e+308 || Math.Abs(this.StartX - prevX) > 1E-05 || Math.Abs(this.StartY - prevY) > 1E-05)
                {
                    output.Append(" M").Append(Num(this.StartX, 3)).Append(' ').Append(Num(this.StartY, 3));
                }
                this.AppendSegment(output);
            }

            // The segment as a path by itself
            internal string BuildSegmentPath()
            {
                StringBuilder output = new StringBuilder();
                this.AppendMoveTo(output, 1.7e+308, 1.7e+308);
                return output.ToString().Trim();
            }
        }

        // Points that are the same to 3 decimal places
        private static bool SamePoint(double x1, double y1, double x2, double y2)
        {
            return Math.Floor(x1 * 1000.0 + 0.5) == Math.Floor(x2 * 1000.0 + 0.5) && Math.Floor(y1 * 1000.0 + 0.5) == Math.Floor(y2 * 1000.0 + 0.5);
        }

        private class LineSegment : SvgCanvas.PathSegment
        {
            internal LineSegment(double startX, double startY, double endX, double endY, int strokeColor) : base(startX, startY, endX, endY, strokeColor)
            {
            }

            internal override void AppendSegment(StringBuilder output)
            {
                if (this.IsDegenerate())
                {
                    return;
                }
                output.Append(" L").Append(Num(this.EndX, 3)).Append(' ').Append(Num(this.EndY, 3));
            }
        }

        /// <summary>
        /// An elliptical arc. Angles are in degrees, clockwise from the 12 o'clock position, so a point
        /// at angle a is at (centerX + radiusX * sin(a), centerY - radiusY * cos(a)).
        /// </summary>
        private class ArcSegment : SvgCanvas.PathSegment
        {
            private double centerX;
            private double centerY;
            private double radiusX;
            private double radiusY;
            private double startAngle;
            private double endAngle;
            private bool reversed;
            internal ArcSegment(double centerX, double centerY, double radiusX, double radiusY, double startAngle, double endAngle, double startX, double startY, double endX, double endY, int strokeColor, bool reversed) : base(startX, startY, endX, endY, strokeColor)
            {
                this.centerX = centerX;
                this.centerY = centerY;
                this.radiusX = radiusX;
                this.radiusY = radiusY;
                this.startAngle = startAngle;
                this.endAngle = endAngle;
                this.reversed = reversed;
            }

            // The arc goes clockwise from the start angle to the end angle, or the other way round
            // if it is reversed.
            internal override void AppendSegment(StringBuilder output)
            {
                double start = MathUtil.Mod(this.startAngle, 360.0);
                double sweep = MathUtil.Mod(MathUtil.Mod(this.endAngle, 360.0) - start, 360.0);
                if ((this.radiusX == 0.0 && this.radiusY == 0.0) || sweep == 0.0)
                {
                    output.Append(" L").Append(Num(this.EndX, 3)).Append(' ').Append(Num(this.EndY, 3));
                    return;
                }
                string arc = " A" + Num(this.radiusX, 3) + " " + Num(this.radiusY, 3) + " 0 0 " + (this.reversed ? "0 " : "1 ");
                if (sweep > 180.0)
                {
                    // Long arcs are drawn in two halves
                    double middle = (start + sweep / 2.0) * Math.PI / 180.0;
                    output.Append(arc).Append(Num(this.centerX + this.radiusX * Math.Sin(middle), 3)).Append(' ').Append(Num(this.centerY - this.radiusY * Math.Cos(middle), 3));
                }
                output.Append(arc).Append(Num(this.EndX, 3)).Append(' ').Append(Num(this.EndY, 3));
            }
        }

        /// <summary>
        /// Stores simple path drawing operations and outputs them as SVG paths.
        /// </summary>
        internal class PathBuilder
        {
            private bool uniformColor;
            private int firstColor;
            private List<SvgCanvas.PathSegment> segments = new List<SvgCanvas.PathSegment>();

            /// <summary>
            /// Clear the buffered segments.
            /// </summary>
            internal void a()
            {
                this.segments.Clear();
            }

            private void TrackColor(int color)
            {
                if (this.segments.Count == 0)
                {
                    this.firstColor = color;
                    this.uniformColor = true;
                }
                this.uniformColor = (this.uniformColor && this.firstColor == color);
            }

            /// <summary>
            /// Add a line to this buffer.
            /// </summary>
            internal void a(double x1, double y1, double x2, double y2, int color, bool reserved)
            {
                x1 += 0.5;
                y1 += 0.5;
                x2 += 0.5;
                y2 += 0.5;
                this.TrackColor(color);
                this.segments.Add(new SvgCanvas.LineSegment(x1, y1, x2, y2, color));
            }

            /// <summary>
            /// Add an arc from (startX, startY) clockwise to (endX, endY) to this buffer.
            /// </summary>
            internal void a(double centerX, double centerY, int radiusX, int radiusY, double startX, double startY, double endX, double endY, int color)
            {
                this.a(centerX, centerY, radiusX, radiusY, ArcAngle(startX - centerX, centerY - startY, radiusX, radiusY), ArcAngle(endX - centerX, centerY - endY, radiusX, radiusY), startX, startY, endX, endY, color, false);
            }

            /// <summary>
            /// Add an arc from startAngle clockwise to endAngle to this buffer. If it is reversed, it
            /// is drawn from the end point back to the start point.
            /// </summary>
            internal void a(double centerX, double centerY, int radiusX, int radiusY, double startAngle, double endAngle, double startX, double startY, double endX, double endY, int color, bool reversed)
            {
                centerX += 0.5;
                centerY += 0.5;
                startX += 0.5;
                startY += 0.5;
                endX += 0.5;
                endY += 0.5;
                this.TrackColor(color);
                this.segments.Add(new SvgCanvas.ArcSegment(centerX, centerY, radiusX, radiusY, startAngle, endAngle, reversed ? endX : startX, reversed ? endY : startY, reversed ? startX : endX, reversed ? startY : endY, color, reversed));
            }

            // The angle of the point (dx, dy) from the center of an ellipse, with dy pointing up
            private static double ArcAngle(double dx, double dy, int radiusX, int radiusY)
            {
                if (radiusX > 0 && radiusY > 0)
                {
                    dx /= radiusX;
                    dy /= radiusY;
                }
                return Math.Atan2(dx, dy) * 180.0 / Math.PI;
            }

            private string BuildPathData(bool close)
            {
                StringBuilder output = new StringBuilder();
                double prevX = 1.7e+308;
                double prevY = 1.7e+308;
                for (int i = 0; i < this.segments.Count; i++)
                {
                    SvgCanvas.PathSegment segment = this.segments[i];
                    segment.AppendMoveTo(output, prevX, prevY);
                    prevX = segment.EndX;
                    prevY = segment.EndY;
                }
                if (close || SamePoint(prevX, prevY, this.segments[0].StartX, this.segments[0].StartY))
                {
                    output.Append(" Z");
                }
                return output.ToString().Trim();
            }

            /// <summary>
            /// Draw the path on the canvas.
            /// </summary>
            /// <param name="canvas">The canvas to draw on.</param>
            /// <param name="fillColor">The fill color.</param>
            /// <param name="mergeEdge">If the edges have the fill color, they are part of the fill.</param>
            /// <param name="fillOnly">The edges are not drawn.</param>
            internal void a(SvgCanvas canvas, int fillColor, bool mergeEdge, bool fillOnly)
            {
                if (this.segments.Count <= 0)
                {
                    return;
                }
                if (fillColor != Transparent || this.uniformColor)
                {
                    int edgeColor = this.uniformColor && !fillOnly && (this.firstColor != fillColor || !mergeEdge) ? this.firstColor : Transparent;
                    canvas.AppendContent(canvas.BuildPaintOp(PathShape(this.BuildPathData(fillColor != Transparent), 1), edgeColor, fillColor));
                }
                if (!(this.uniformColor | fillOnly))
                {
                    // Each edge has its own color
                    for (int i = 0; i < this.segments.Count; i++)
                    {
                        SvgCanvas.PathSegment segment = this.segments[i];
                        canvas.AppendContent(canvas.BuildPaintOp(PathShape(segment.BuildSegmentPath(), 1), segment.StrokeColor, Transparent));
                    }
                }
            }
        }
    }
}
