namespace ChartDirector.Internal
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Represents a solid fill with an optional white or black overlay.
    /// </summary>
    internal class AlphaColorLayer : ChartObject
    {
        private int m_color;
        private int m_dynColor;

        /**
         * <summary>Creates a new AlphaColorLayer object.</summary>
         *
         * <param name="color">The solid fill color.</param>
         * <param name="reduceOpacity">If greater than 1, a white overlay with alpha 255 / reduceOpacity is added.
         * Otherwise a black overlay with alpha reduceOpacity * 255 is added. No overlay is added if the resulting
         * alpha is 255 or more.</param>
         */
        internal AlphaColorLayer(int color, double reduceOpacity)
        {
            // The overlay color, if any
            m_color = color;
            m_dynColor = -0x1000000;

            if (reduceOpacity > 1) {
                int newAlpha = (int)MathUtil.Round(255 / reduceOpacity);
                if (newAlpha < 255) {
                    m_dynColor = (newAlpha << 24) | 0xffffff;
                }
            } else {
                int newAlpha = (int)MathUtil.Round(reduceOpacity * 255);
                if (newAlpha < 255)
                    m_dynColor = newAlpha << 24;
            }
        }

        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            drawArea.WritePaintReference(img, tag, m_color, keyAttr, 0);

            if (m_dynColor != -0x1000000)
                drawArea.WritePaintReference(img, tag, m_dynColor, keyAttr, 0);
        }
    }

    ///
    /// <summary>
    /// Represents a color drawn with an additional effect parameter.
    /// </summary>
    ///
    internal class OpacityLayer : ChartObject
    {
        private int m_color;
        private int m_raisedEffect;

        /**
         * <summary>Constructor</summary>.
         */
        internal OpacityLayer(int color, int effect)
        {
            m_color = color;
            m_raisedEffect = effect;
        }

        /// <summary>
        /// This virtual function is used internally by ChartDirector to draw the object.
        /// </summary>
        ///
        /// <param name="drawArea">The canvas to draw the object on.</param>
        /// <param name="img">The XML image to draw the object on.</param>
        /// <param name="tag">The mouse usage tag.</param>
        /// <param name="keyAttr">Additional attributes for the SVG or HTML element.</param>
        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            drawArea.WritePaintReference(img, tag, m_color, keyAttr, m_raisedEffect);
        }
    }

    ///
    /// <summary>
    /// Represents a user-defined bitmap fill style.
    /// </summary>
    ///
    internal class PatternLayer : ChartObject
    {

        /**
         * <summary>
         * Creates a fill using a bitmap as the fill pattern.
         * </summary>
         *
         * <param name="pixelData">The pixels for drawing the image.</param>
         * <param name="width">The width of the bitmap in pixels.</param>
         * <param name="height">The height of the bitmap in pixels.</param>
         * <param name="dx">The x-offset of the fill pattern.</param>
         * <param name="dy">The y-offset of the fill pattern.</param>
         */
        internal PatternLayer(SvgCanvas drawArea, int[] pixelData, int width, int height, int dx, int dy)
        {
            if (MathUtil.IsBetween(1, width, 65536) && MathUtil.IsBetween(1, height, 65536))
                drawArea.AddDefinition(BuildPatternMarkup(GetId(), dx, dy, width, height, "image/png", SvgCanvas.EncodePngBase64(pixelData, width)));
        }
        /// <summary>
        /// Creates a fill using an image resource as the fill pattern.
        /// </summary>
        /// <param name="imageId">The id of the image resource.</param>
        /// <param name="dx">The x-offset of the fill pattern.</param>
        /// <param name="dy">The y-offset of the fill pattern.</param>
        internal PatternLayer(SvgCanvas drawArea, string imageId, int dx, int dy)
        {
            byte[] imageData;
            int width, height;
            try
            {
                // Load the image
                Stream istream = drawArea.OpenResource(imageId);
                if (istream == null) return;
                imageData = new byte[istream.Length];
                istream.Read(imageData, 0, imageData.Length);
                istream.Close();
            }
            catch (Exception)
            {
                return;
            }
            // Get the image width and height
            long dim = DrawArea.ReadImageSize(imageData);
            width = (int)((dim >> 32) & 0xffffffffL);
            height = (int)(dim & 0xffffffffL);
            if (width == 0 || height == 0) return;
            drawArea.AddDefinition(BuildPatternMarkup(GetId(), dx, dy, width, height, DrawArea.FreeBrushIndex(DrawArea.DetectImageType(imageData)),
                Convert.ToBase64String(imageData)));
        }

        private static string BuildPatternMarkup(long id, int dx, int dy, int width, int height, string mimeType,
            string imageData)
        {
            MarkupWriter buffer = new MarkupWriter();
            buffer.StartElement("pattern", id).AppendAttribute("patternUnits", "userSpaceOnUse").AppendRect(dx, dy, width, height);
            SvgCanvas.WriteImageElement(buffer, 0, 0, width, height, mimeType, imageData);
            return buffer.ToString();
        }

        /// <summary>
        /// This virtual function is used internally by ChartDirector to draw the object.
        /// </summary>
        ///
        /// <param name="drawArea">The canvas to draw the object on.</param>
        /// <param name="img">The XML image to draw the object on.</param>
        /// <param name="tag">The mouse usage tag.</param>
        /// <param name="keyAttr">Additional attributes for the SVG or HTML element.</param>
        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            DrawWithLink(drawArea, img, tag, keyAttr, "pattern", "patternTransform");
        }
    }

    /**
     * <summary>
     * Represents a color whose paint is mapped through the inverse of an affine transform.
     * </summary>
     */
    internal class MatrixLayer : ChartObject
    {
        private string m_transform;
        private int m_effectColor;

        /**
         * <summary>Constructor</summary>
         * <remarks>The transform is x' = xx * x + xy * y + dx, y' = yx * x + yy * y + dy.</remarks>
         */
        internal MatrixLayer(int color, double xx, double xy, double dx, double yx, double yy, double dy)
        {
            m_transform = BuildInverseTransform(xx, xy, dx, yx, yy, dy);
            m_effectColor = color;
        }

        private string BuildInverseTransform(double xx, double xy, double dx, double yx, double yy, double dy)
        {
            // Invert the affine transform
            double denominator = xx * yy - xy * yx;
            if (denominator == 0) return null; // Cannot find transform
            double a = yy / denominator;
            double c = -xy / denominator;
            double e = (dy * xy - dx * yy) / denominator;
            double b = -yx / denominator;
            double d = xx / denominator;
            double f = (dx * yx - dy * xx) / denominator;
            // Return the 6 matrix components
            MarkupWriter buffer = new MarkupWriter();
            buffer.AppendText("matrix(").AppendDouble(a, 4).AppendChar(',').AppendDouble(b, 4).AppendChar(',').AppendDouble(c, 4).AppendChar(',');
            buffer.AppendDouble(d, 4).AppendChar(',').AppendDouble(e, 4).AppendChar(',').AppendDouble(f, 4).AppendChar(')');
            return buffer.ToString();
        }

        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            string attr = m_transform;
            if (keyAttr != null) attr = attr + " " + keyAttr;
            drawArea.WritePaintReference(img, tag, m_effectColor, attr, 0);
        }
    }

    /**
     * <summary>
     * Represents a linear gradient constructed by two endpoints and the colors along the line.
     * </summary>
     */
    internal class LinearGradientLayer : ChartObject
    {
        /**
         * <summary>
         * Creates a linear gradient given by a color table.
         * </summary>
         *
         * <param name="x0">The X-coordinate of the first end point.</param>
         * <param name="y0">The Y-coordinate of the first end point.</param>
         * <param name="x1">The X-coordinate of the second end point.</param>
         * <param name="y1">The Y-coordinate of the second end point.</param>
         *
         * <param name="colorAndPosArray">
         * A list of position and color pairs in the format [pos1, color1, pos2, color2, ..., posN, colorN]. The
         * positions are relative to the last position in the list.
         * </param>
         *
         * <param name="periodic">
         * If true, the fill will repeat the same gradient at both sides of the gradient. If false, the fill will fill
         * the area before the gradient start with the first color in the list, and fill the area after the gradient end
         * with the last color in the list.</param>
         */
        internal LinearGradientLayer(SvgCanvas drawArea, double x0, double y0, double x1, double y1, int[] colorAndPosArray,
                bool periodic)
        {
            x0 += 0.5;
            y0 += 0.5;
            x1 += 0.5;
            y1 += 0.5;
            drawArea.AddDefinition(BuildGradient(GetId(), x0, y0, x1, y1, colorAndPosArray, periodic));
        }

        internal static string BuildGradient(long id, double x0, double y0, double x1, double y1, int[] colorAndPosArray, bool periodic)
        {
            return BuildGradientWithStops(id, x0, y0, x1, y1, ScalePositions(colorAndPosArray), periodic);
        }

        internal static string BuildGradientWithStops(long id, double x0, double y0, double x1, double y1, double[] colorAndPosArray, bool periodic)
        {
            if (colorAndPosArray == null) return null;
            MarkupWriter buffer = new MarkupWriter();
            WriteGradientHeader(buffer, id, x0, y0, x1, y1, periodic);
            WriteScaledStops(buffer, colorAndPosArray);
            return buffer.ToString();
        }

        internal static void WriteGradientHeader(MarkupWriter b, long id, double x0, double y0, double x1, double y1, bool periodic)
        {
            b.StartElement("linearGradient", id);
            b.AppendRoundedAttribute("x1", x0).AppendRoundedAttribute("y1", y0).AppendRoundedAttribute("x2", x1).AppendRoundedAttribute("y2", y1);
            b.AppendAttribute("spreadMethod", periodic ? "repeat" : "pad");
            b.AppendAttribute("gradientUnits", "userSpaceOnUse");
        }

        internal static void WriteStops(MarkupWriter b, int[] colorAndPosArray)
        {
            WriteScaledStops(b, ScalePositions(colorAndPosArray));
        }

        private static void WriteScaledStops(MarkupWriter b, double[] colorAndPosArray)
        {
            for (int i = 0; i < colorAndPosArray.Length; i += 2)
            {
                int color = MathUtil.RoundToInt(colorAndPosArray[i + 1]);
                if (color == -0x1000000)
                {
                    // alpha==0xff means it is a discontinuous jump in color. Need to set the jump on both the
                    // previous end and this new start of the gradient.
                    if (i > 1)
                    {
                        int oldColor = MathUtil.RoundToInt(colorAndPosArray[i - 1]);
                        if (oldColor != -0x1000000)
                            WriteStop(b, colorAndPosArray[i] / 2.56, color | (oldColor & 0xffffff));
                    }
                    if (i + 3 < colorAndPosArray.Length)
                    {
                        int newColor = MathUtil.RoundToInt(colorAndPosArray[i + 3]);
                        if (newColor != -0x1000000)
                            WriteStop(b, colorAndPosArray[i] / 2.56 + 0.001, color | (newColor & 0xffffff));
                    }
                }
                else
                    WriteStop(b, colorAndPosArray[i] / 2.56, color);
            }
        }
        // Add a color stop point (stop position, stop color and opacity)
        private static void WriteStop(MarkupWriter b, double pos, int color)
        {
            WriteStopColor(b, pos, color & 0xffffff, (255 - ((color >> 24) & 0xff)) / (double)255);
        }

        internal static void WriteStopColor(MarkupWriter b, double pos, int color, double opacity)
        {
            b.StartElement("stop").AppendDoubleAttribute("offset", pos / 100.0, 6).AppendAttribute("stop-color", "#" + color.ToString("x6"));
            if (opacity < 1.0) b.AppendDoubleAttribute("stop-opacity", opacity, 3);
            b.CloseElement();
        }

        //
        // Scale the positions so that the last position becomes 256.
        //
        private static double[] ScalePositions(int[] colorAndPosArray)
        {
            // Duplicate original array
            double[] scaledArray = new double[colorAndPosArray.Length];
            if (colorAndPosArray.Length > 1)
            {
                // The total is the last position in the list
                int total = colorAndPosArray[colorAndPosArray.Length - 2];
                // If total is <= 0 then the positions are not scaled
                double scale = (total <= 0) ? 1 : 256d / total;

                // For each position value, adjust it
                for (int i = 0; i < scaledArray.Length; i += 2)
                {
                    scaledArray[i + 0] = colorAndPosArray[i + 0] * scale;
                    scaledArray[i + 1] = colorAndPosArray[i + 1];
                }
            }

            return scaledArray;
        }

        /**
         * <summary>This method is used internally by ChartDirector to draw the object on an XML image.</summary>
         *
         * <param name="drawArea">The canvas to draw the object on.</param>
         * <param name="img">The XML image to draw the object on.</param>
         * <param name="tag">The mouse usage tag.</param>
         * <param name="keyAttr">Additional attributes for the SVG or HTML element.</param>
         */
        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            DrawWithLink(drawArea, img, tag, keyAttr, "linearGradient", "gradientTransform");
        }
    }

    /**
     * <summary>
     * Represents a radial gradient centered at (x, y), stretched vertically so that its vertical radius is
     * "height".
     * </summary>
     */
    internal class RadialGradientLayer : ChartObject
    {
        /**
         * <summary>Creates a radial gradient given by a color table.</summary>
         *
         * <param name="colors">A list of position and color pairs, as for the linear gradient.</param>
         * <param name="x">The center x-coordinate of the gradient.</param>
         * <param name="y">The center y-coordinate of the gradient.</param>
         * <param name="radius">The horizontal radius of the gradient.</param>
         * <param name="height">The vertical radius of the gradient.</param>
         *
         * <param name="periodic">
         * If true, the fill will repeat the same gradient beyond the gradient end. If false, the fill will
         * fill the area beyond the gradient end with the last color on the scale.
         * </param>
         */
        internal RadialGradientLayer(SvgCanvas drawArea, int[] colors, int x, int y, int radius, int height, bool periodic)
        {
            if (MathUtil.ArrayLength(colors) == 0 || height <= 0 || radius <= 0) return;
            MarkupWriter buffer = new MarkupWriter();
            WriteRadialHeader(buffer, GetId(), x, y, radius, height, periodic);
            LinearGradientLayer.WriteStops(buffer, colors);
            drawArea.AddDefinition(buffer);
        }

        internal static void WriteRadialHeader(MarkupWriter buffer, long id, int x, int y, int radius, int height,
            bool periodic)
        {
            double ar = (double)height / (double)radius;
            buffer.StartElement("radialGradient", id).AppendIntegerAttribute("cx", x).AppendRoundedAttribute("cy", y / ar).AppendIntAttribute("r", radius);
            buffer.AppendAttribute("spreadMethod", periodic ? "repeat" : "pad");
            buffer.AppendAttribute("gradientUnits", "userSpaceOnUse");
            if (1 != ar) buffer.AppendText(" gradientTransform='scale(1,").AppendDouble(ar, 6).AppendText(")'");
        }

        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            DrawWithLink(drawArea, img, tag, keyAttr, "radialGradient", "gradientTransform");
        }
    }

    /**
     * <summary>
     * Represents a base color overlaid with a linear gradient of white or black of varying opacity.
     * </summary>
     */
    internal class LinearGradientAlphaLayer : ChartObject
    {
        private int m_baseColor;

        /**
         * <summary>Constructor</summary>
         *
         * <param name="x0">The X-coordinate of the first end point.</param>
         * <param name="y0">The Y-coordinate of the first end point.</param>
         * <param name="x1">The X-coordinate of the second end point.</param>
         * <param name="y1">The Y-coordinate of the second end point.</param>
         */
        internal LinearGradientAlphaLayer(SvgCanvas drawArea, int[] colors, int baseColor, double x0, double y0, double x1, double y1,
            bool periodic)
        {
            m_baseColor = baseColor;

            if (MathUtil.ArrayLength(colors) > 0)
                drawArea.AddDefinition(BuildAlphaGradient(GetId(), x0, y0, x1, y1, colors, periodic));
        }

        internal static string BuildAlphaGradient(long id, double x0, double y0, double x1, double y1, int[] colors, bool periodic)
        {
            MarkupWriter buffer = new MarkupWriter();
            LinearGradientLayer.WriteGradientHeader(buffer, id, x0, y0, x1, y1, periodic);
            WriteAlphaStops(buffer, colors);
            return buffer.ToString();
        }

        internal static void WriteAlphaStops(MarkupWriter b, int[] colorAndPosArray)
        {
            for (int i = 0; i < colorAndPosArray.Length; i += 2)
            {
                int reduceOpacity = colorAndPosArray[i + 1];
                if (reduceOpacity == (1 << 10))
                {
                    // reduceOpacity==1024 means it is a discontinuous jump in opacity. Need to set the jump on both the
                    // previous end and this new start of the gradient.
                    if (i > 1)
                    {
                        int oldReduceOpacity = colorAndPosArray[i - 1];
                        if (oldReduceOpacity > (1 << 10))
                            WriteOpacityStop(b, colorAndPosArray[i] / 2.56, 1.001);
                        if (oldReduceOpacity < (1 << 10))
                            WriteOpacityStop(b, colorAndPosArray[i] / 2.56, 0.999);
                    }
                    if (i + 3 < colorAndPosArray.Length)
                    {
                        int newReduceOpacity = colorAndPosArray[i + 3];
                        if (newReduceOpacity > (1 << 10))
                            WriteOpacityStop(b, colorAndPosArray[i] / 2.56 + 0.001, 1.001);
                        if (newReduceOpacity < (1 << 10))
                            WriteOpacityStop(b, colorAndPosArray[i] / 2.56 + 0.001, 0.999);
                    }
                }
                else
                    WriteOpacityStop(b, colorAndPosArray[i] / 2.56, reduceOpacity / (double)(1 << 10));
            }
        }

        // Add a color stop point (stop position, stop color and opacity)
        private static void WriteOpacityStop(MarkupWriter b, double pos, double reduceOpacity) {
            LinearGradientLayer.WriteStopColor(b, pos, reduceOpacity > 1 ? 0xffffff : 0, reduceOpacity >= 1 ? (1 - 1 / reduceOpacity)
                : (1 - reduceOpacity));
        }

        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            drawArea.WritePaintReference(img, tag, m_baseColor, keyAttr, 0);

            DrawWithLink(drawArea, img, tag, keyAttr, "linearGradient", "gradientTransform");
        }
    }

    /**
     * <summary>
     * Represents a base color overlaid with a radial gradient of white or black of varying opacity.
     * </summary>
     */
    internal class RadialGradientAlphaLayer : ChartObject
    {
        private int m_baseColor;

        /**
         * <summary>Constructor</summary>
         *
         * <param name="dx">The center x-coordinate of the gradient.</param>
         * <param name="dy">The center y-coordinate of the gradient.</param>
         * <param name="radius">The horizontal radius of the gradient.</param>
         * <param name="height">The vertical radius of the gradient.</param>
         */
        internal RadialGradientAlphaLayer(SvgCanvas drawArea, int[] radialFill, int color, int dx, int dy, int radius, int height)
        {
            m_baseColor = color;
            if (MathUtil.ArrayLength(radialFill) <= 0 || height <= 0 || radius <= 0) return;
            MarkupWriter buffer = new MarkupWriter();
            RadialGradientLayer.WriteRadialHeader(buffer, GetId(), dx, dy, radius, height, false);
            LinearGradientAlphaLayer.WriteAlphaStops(buffer, radialFill);
            drawArea.AddDefinition(buffer);
        }

        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            drawArea.WritePaintReference(img, tag, m_baseColor, keyAttr, 0);

            DrawWithLink(drawArea, img, tag, keyAttr, "radialGradient", "gradientTransform");
        }
    }

    /// <summary>
    /// Represents a region drawn with two colors split at a mid point.
    /// </summary>
    internal class ClipLayer : ChartObject
    {
        private bool m_splitHorizontal;
        private int m_midPoint;
        private int m_upperColor;
        private int m_lowerColor;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ClipLayer(bool splitHorizontal, int midPoint, int upperColor, int lowerColor)
        {
            m_splitHorizontal = splitHorizontal;
            m_midPoint = midPoint;
            m_upperColor = upperColor;
            m_lowerColor = lowerColor;
        }

        internal override string GetLink(SvgCanvas drawArea)
        {
            // Render with two clip paths
            int width = drawArea.GetWidth();
            int height = drawArea.GetHeight();
            MarkupWriter buffer = new MarkupWriter();
            buffer.StartElement("clipPath", ("lcp" + GetId().ToString()));
            if (m_splitHorizontal)
                buffer.StartElement("rect").AppendRect(0, 0, width, Math.Max(0, m_midPoint)).CloseElement();
            else
                buffer.StartElement("rect").AppendRect(0, 0, Math.Max(0, m_midPoint), height).CloseElement();
            buffer.CloseElement();
            buffer.StartElement("clipPath", ("ucp" + GetId().ToString()));
            if (m_splitHorizontal)
                buffer.StartElement("rect").AppendRect(0, m_midPoint, width, Math.Max(0, height - m_midPoint)).CloseElement();
            else
                buffer.StartElement("rect").AppendRect(m_midPoint, 0, Math.Max(0, width - m_midPoint), height).CloseElement();
            buffer.CloseElement();
            return buffer.ToString();
        }

        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            int oldClipLayer = drawArea.SwapDashPattern(0);

            drawArea.SwapDashPattern(oldClipLayer);

            // render with upper clip path
            img.StartElement("g").AppendUrlAttribute("clip-path", "#ucp" + GetId().ToString());
            drawArea.WritePaintReference(img, tag, m_upperColor, keyAttr, 0);
            img.CloseElement();

            // render with the lower clip path
            drawArea.SwapDashPattern(oldClipLayer);
            img.StartElement("g").AppendUrlAttribute("clip-path", "#lcp" + GetId().ToString());
            drawArea.WritePaintReference(img, tag, m_lowerColor, keyAttr, 0);
            img.CloseElement();
        }
    }

    /**
     * <summary>
     * Represents a plain color fill.
     * </summary>
     */
    internal class ColorLayer : ChartObject
    {
        private int m_transparentColor;

        /**
         * <summary>Constructor</summary>.
         */
        internal ColorLayer(int transparentColor, int dummy)
        {
            m_transparentColor = transparentColor;
        }

        internal override void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string keyAttr)
        {
            drawArea.WritePaintReference(img, tag, m_transparentColor, keyAttr, 0);
        }
    }

    /**
     * <summary>Supplies field and variable values for template substitution.</summary>
     */
    internal class DataBinder
    {
        private Dictionary<string, BindingEntry> m_varTable;
        private List<Array> m_dataArray;
        private static readonly object m_NotDefined = new object();

        /**
         * <summary>Add a column of data</summary>
         */
        internal void AddColumn(Array array)
        {
            if (this.m_dataArray == null)
                this.m_dataArray = new List<Array>();

            if ((array == null) || (array.Length == 0))
                this.m_dataArray.Add(null);
            else
                this.m_dataArray.Add(array.Clone() as Array);
        }

        // Get a field from the data array
        private Object GetDataField(string fieldName, int n, int i)
        {
            if (this.m_dataArray == null)
                return m_NotDefined;

            int colNum = -1;
            int rowNum = 0;
            if ((colNum = ImageMapUtil.a(fieldName, "dsField")) >= 0)
                rowNum = n; // dsField means a dataset data column. Can only use dsIndex as index.
            else if ((colNum = ImageMapUtil.a(fieldName, "diField")) >= 0)
                rowNum = i; // diField means a data item data column. Can only use i as index.
            else if ((colNum = ImageMapUtil.a(fieldName, "field")) >= 0)
                rowNum = i; // field means a data item data column (for backward compatibility).
            else if ((colNum = ImageMapUtil.a(fieldName, "dsdiField")) >= 0)
            {
                colNum += n;
                rowNum = i; // dsdiField means the column is offset by the dataset index, indexed by the data item.
            }
            if ((colNum < 0) || (colNum >= this.m_dataArray.Count))
                return m_NotDefined;
            Array data = this.m_dataArray[colNum];
            return ((data != null) && (rowNum >= 0) && (rowNum < data.Length)) ? data.GetValue(rowNum) : null;
        }

        /**
         * <summary>Set a named variable</summary>
         */
        internal void SetBinding<T>(string name, T[] array, T value)
        {
            if (this.m_varTable == null)
                this.m_varTable = new Dictionary<string, BindingEntry>();

            BindingEntry v = new BindingEntry();
            v.values = array;
            v.fallback = value;
            this.m_varTable[name] = v;
        }

        // Get a field from the variable table
        private object GetVariable(string rowField, int i)
        {
            BindingEntry var = MathUtil.lookupValue<string, BindingEntry>(this.m_varTable, rowField, (BindingEntry)null);
            if (var == null)
                return m_NotDefined;
            return (var.values == null) || (i < 0) || (i >= var.values.Length) ? var.fallback : var.values.GetValue(i);
        }

        internal bool WriteField(TemplateParser substituteObj, NumberFormatter anotherFormat, int n, int i, string fieldName)
        {
            object v = this.GetVariable(fieldName, i);
            if (v == m_NotDefined) v = this.GetDataField(fieldName, n, i);
            if (v == m_NotDefined)
                return false;
            if (v == null || v is string)
                substituteObj.ReplaceCurrentTag(v as string);
            else if (v is double)
            {
                double d = (double)v;
                string fmt = substituteObj.GetValue();
                if (MathUtil.IsNullOrEmpty(fmt) && ImageMapUtil.IsChartTime(d)) fmt = d % 86400 == 0 ? "mmm dd, yyyy" : "mmm dd, yyyy hh:nn:ss";
                substituteObj.ReplaceCurrentTag(anotherFormat.Format(fmt, d));
            }
            return true;
        }

        //
        // An entry in the variable mapping table
        //
        private class BindingEntry
        {
            internal Array values;
            internal object fallback;
        }
    }

    /**
     * <summary>
     * Interpolates gridded data onto a regular grid.
     * </summary>
     */
    internal class CurveInterpolator
    {
        private const double NoValue = 1.7e+308;
        private const int NoPosition = -2147483647;

        //
        // The data is flipped so that the X coordinates increase and the Y coordinates decrease.
        //
        private void FlipToIncreasing(int[] xAxis, int[] yAxis, double[] data)
        {
            bool xFlip = xAxis[xAxis.Length - 1] < xAxis[0];
            bool yFlip = yAxis[yAxis.Length - 1] > yAxis[0];
            if (xFlip && yFlip)
            {
                Array.Reverse(xAxis); Array.Reverse(yAxis); Array.Reverse(data);
            }
            else if (xFlip)
            {
                Array.Reverse(xAxis);
                int flipWidth = xAxis.Length / 2;
                for (int row = 0; row < yAxis.Length; ++row)
                {
                    int p = row * xAxis.Length;
                    int q = p + xAxis.Length - 1;
                    for (int col = 0; col < flipWidth; ++col)
                        MathUtil.Swap<double>(ref data[p++], ref data[q--]);
                }
            }
            else if (yFlip)
            {
                Array.Reverse(yAxis);
                int flipHeight = yAxis.Length / 2;
                for (int row = 0; row < flipHeight; ++row)
                {
                    int p = row * xAxis.Length;
                    int q = (yAxis.Length - 1 - row) * xAxis.Length;
                    for (int col = 0; col < xAxis.Length; ++col)
                        MathUtil.Swap<double>(ref data[p++], ref data[q++]);
                }
            }
        }

        /**
         * <summary>Interpolate the rows and columns of the data onto the output grid.</summary>
         */
        internal double[] Interpolate(int[] xAxis, int[] yAxis, double[] data, double[] interpolated, int newWidth, int gridSize,
            bool noCorner)
        {
            // Reverse data if x and/or y axes are in the opposite direction.
            this.FlipToIncreasing(xAxis, yAxis, data);

            if (noCorner)
                this.InterpolateCubic(xAxis, yAxis, data, interpolated, newWidth, gridSize);
            else
                this.InterpolateLinear(xAxis, yAxis, data, interpolated, newWidth, gridSize);

            return interpolated;
        }

        // Piecewise linear interpolation along the rows, then along the columns
        private void InterpolateLinear(int[] xAxis, int[] yAxis, double[] data, double[] interpolated, int newWidth, int gridSize)
        {
            int maxY = (interpolated.Length / newWidth - 1) * gridSize;
            int maxX = (newWidth - 1) * gridSize;

            // To be safe, xRangeL/R are clamped to the columns of the output grid.
            int xRangeL = Math.Max(0, (xAxis[0] + gridSize - 1) / gridSize);
            int xRangeR = Math.Min(newWidth - 1, xAxis[xAxis.Length - 1] / gridSize);
            if (xAxis.Length < 2)
                xRangeL = xRangeR = (xAxis[0] + gridSize / 2) / gridSize;
            if ((yAxis[0] < 0) || (yAxis[yAxis.Length - 1] > maxY) || (xAxis[0] > maxX) || (xAxis[xAxis.Length - 1] < 0))
                return;  // nothing to draw

            // Define the scan lines: upper and lower
            double[] scanLineU = new double[newWidth];
            double[] scanLineL = new double[newWidth];

            // Seek for range
            int i = 0;
            while (yAxis[i] > maxY) ++i;
            if ((i > 0) && (yAxis[i] != maxY)) i--;

            // prepare for interpolation
            this.FillScanLineLinear(xAxis, data, i * xAxis.Length, scanLineU, gridSize);
            for (int j = i + 1; (yAxis[i] >= 0) && (j < yAxis.Length); ++j)
            {
                this.FillScanLineLinear(xAxis, data, j * xAxis.Length, scanLineL, gridSize);
                this.InterpolateRowsLinear(yAxis[j], yAxis[i], scanLineL, scanLineU, interpolated, xRangeL, xRangeR, newWidth, gridSize);
                i = j;
                double[] tmp = scanLineU;
                scanLineU = scanLineL;
                scanLineL = tmp;
            }

            // The last sample row
            if ((yAxis.Length < 2) || ((yAxis[i] >= 0) && (yAxis[i] % gridSize == 0)))
                Array.Copy(scanLineU, xRangeL, interpolated, (yAxis[i] + gridSize / 2) / gridSize * newWidth + xRangeL,
                    xRangeR - xRangeL + 1);
        }

        private void FillScanLineLinear(int[] xAxis, double[] data, int dataOffset, double[] scanLine, int gridSize)
        {
            int width = (scanLine.Length - 1) * gridSize;
            int i = 0;
            while ((xAxis[i] <= width) && (i < (xAxis.Length - 1)))
            {
                this.InterpolateSegmentLinear(xAxis[i], xAxis[i + 1], data[dataOffset + i], data[dataOffset + i + 1], scanLine, 0, 1,
                    scanLine.Length, gridSize);
                ++i;
            }

            // If x axis is only one sample point, interpolate with one sample, or else, it is the last end point of the
            // axis and just assign value directly
            if ((xAxis.Length < 2) || ((xAxis[i] <= width) && (xAxis[i] % gridSize == 0)))
                scanLine[(xAxis[i] + gridSize / 2) / gridSize] = data[dataOffset + i];
        }

        private void InterpolateSegmentLinear(int x0, int x1, double y0, double y1, double[] interpolated, int offset, int stride, int width,
            int dX)
        {
            if (x0 == x1 || x1 <= 0)
                return;
            double deltaY = (y1 - y0) / (x1 - x0);
            int from = Math.Max(0, (x0 + dX - 1) / dX);
            int to = Math.Min(width, (x1 + dX - 1) / dX);
            offset += from * stride;

            // Interpolation formula: y = f(x) = a + bx
            y0 -= x0 * deltaY;
            deltaY *= dX;

            // Step along the line
            for (int i = from; i < to; ++i)
            {
                interpolated[offset] = y0 + deltaY * i;
                offset += stride;
            }
        }

        // Scanning the rectangle along Y direction and perform vertical interpolation.
        private void InterpolateRowsLinear(int x0, int x1, double[] y0, double[] y1, double[] interpolated, int xRangeL, int xRangeR,
            int newWidth, int gridSize)
        {
            int newHeight = interpolated.Length / newWidth;
            for (int i = xRangeL; i <= xRangeR; ++i)
            {
                this.InterpolateSegmentLinear(x0, x1, y0[i], y1[i], interpolated, i, newWidth, newHeight, gridSize);
                if ((x1 % gridSize == 0) && ((x1 / gridSize) < newHeight))
                    interpolated[(x1 / gridSize) * newWidth + i] = y1[i];
            }
        }

        // Piecewise cubic interpolation along the rows, then along the columns
        private void InterpolateCubic(int[] xAxis, int[] yAxis, double[] data, double[] interpolated, int newWidth, int gridSize)
        {
            int maxY = (interpolated.Length / newWidth - 1) * gridSize;
            int maxX = (newWidth - 1) * gridSize;

            // To be safe, xRangeL/R are clamped to the columns of the output grid.
            int xRangeL = Math.Max(0, (xAxis[0] + gridSize - 1) / gridSize);
            int xRangeR = Math.Min(newWidth - 1, xAxis[xAxis.Length - 1] / gridSize);
            if ((yAxis[0] < 0) || (yAxis[yAxis.Length - 1] > maxY) || (xAxis[0] > maxX) || (xAxis[xAxis.Length - 1] < 0))
                return;

            //
            // Define the four scan lines: upper, lower, next and prefetched
            //

            double[] scanIdU = new double[newWidth];
            double[] scanIdL = new double[newWidth];
            double[] scanIdP = new double[newWidth];
            double[] scanIdN = new double[newWidth];
            int yP = -1;

            // seek for range
            int yU = 0;
            while (yAxis[yU] > maxY) ++yU;
            if ((yU > 0) && (yAxis[yU] != maxY)) yU--;

            // prepare for interpolation
            this.FillScanLineCubic(xAxis, data, yU * xAxis.Length, scanIdL, gridSize);
            int yL = yU + 1;
            if (yL < yAxis.Length)
                this.FillScanLineCubic(xAxis, data, yL * xAxis.Length, scanIdN, gridSize);

            for (int yN = yL + 1; (yAxis[yU] >= 0) && (yN <= yAxis.Length); ++yN)
            {
                if (yN < yAxis.Length)
                    this.FillScanLineCubic(xAxis, data, yN * xAxis.Length, scanIdP, gridSize);

                this.InterpolateRowsCubic((yN < yAxis.Length) ? yAxis[yN] : NoPosition, yAxis[yL], yAxis[yU], (yP >= 0) ? yAxis[yP] : NoPosition,
                    scanIdP, scanIdN, scanIdL, scanIdU, interpolated, xRangeL, xRangeR, newWidth, gridSize);

                yP = yU; yU = yL; yL = yN;
                double[] tmp = scanIdU; scanIdU = scanIdL; scanIdL = scanIdN; scanIdN = scanIdP; scanIdP = tmp;
            }

            // The last sample row
            if ((yAxis.Length < 2) || ((yAxis[yU] >= 0) && (yAxis[yU] % gridSize == 0)))
                Array.Copy(scanIdL, xRangeL, interpolated, (yAxis[yU] + gridSize / 2) / gridSize * newWidth + xRangeL,
                    xRangeR - xRangeL + 1);
        }

        private void FillScanLineCubic(int[] xAxis, double[] data, int dataOffset, double[] scanLine, int gridSize)
        {
            int width = (scanLine.Length - 1) * gridSize;
            int i = 0;
            while ((xAxis[i] <= width) && (i < xAxis.Length - 1))
            {
                int iM = (i > 0) ? xAxis[i - 1] : NoPosition;
                int i0 = xAxis[i];
                int i1 = xAxis[i + 1];
                int iP = ((i + 2) < xAxis.Length) ? xAxis[i + 2] : NoPosition;
                double dM = (iM == NoPosition) ? NoValue : data[dataOffset + i - 1];
                double d0 = data[dataOffset + i];
                double d1 = data[dataOffset + i + 1];
                double dP = (iP == NoPosition) ? NoValue : data[dataOffset + i + 2];
                this.InterpolateSegmentCubic(iM, i0, i1, iP, dM, d0, d1, dP, scanLine, 0, 1, scanLine.Length, gridSize);
                ++i;
            }

            // If x axis is only one sample point, interpolate with one sample, or else, it is the last end point of the
            // axis and just assign value directly
            if ((xAxis.Length < 2) || ((xAxis[i] <= width) && (xAxis[i] % gridSize == 0)))
                scanLine[(xAxis[i] + gridSize / 2) / gridSize] = data[dataOffset + i];
        }

        private void InterpolateSegmentCubic(int x0, int x1, int x2, int x3, double y0, double y1, double y2, double y3, double[] interpolated,
            int offset, int stride, int width, int dX)
        {
            if (x1 == x2 || x2 <= 0)
                return;
            double d1 = x2 - x1;
            double d2 = y2 - y1;
            double k1 = NoValue;
            double p1, p2, p3;

            // Compute the gradient at x1
            if ((y0 != NoValue) && (x1 != x0))
            {
                double ratio = Math.Abs(d1) / (Math.Abs(d1) + Math.Abs(x1 - x0));
                k1 = ratio * ((y1 - y0) / (x1 - x0)) * d1 + (1 - ratio) * d2;
            }

            // Compute the gradient at x2
            double k2 = NoValue;
            if ((y3 != NoValue) && (x3 != x2))
            {
                double ratio = Math.Abs(d1) / (Math.Abs(x3 - x2) + Math.Abs(d1));
                k2 = (1 - ratio) * d2 + ratio * ((y3 - y2) / (x3 - x2)) * d1;
            }

            // Convert from Hermite form to standard cubic form: y = f(x) = ax^3 + bx^2 + cx + d (0 <= x <= 1) <==>
            // y = f^ (x') = a^x'^3 + b^x'^2 + c^x' + d^ (x1 <= x' <= x2)
            if (k1 == NoValue)
            {
                if (k2 == NoValue)
                {
                    p1 = 0.0; p2 = 0.0; p3 = d2;
                }
                else
                {
                    p1 = (k2 - d2) * 0.5;
                    p2 = 0.0;
                    p3 = k2 - 3.0 * p1;
                }
            }
            else if (k2 == NoValue)
            {
                p1 = (k1 - d2) * 0.5;
                p2 = -3.0 * p1;
                p3 = k1;
            }
            else
            {
                p1 = k2 + k1 - 2.0 * d2;
                p2 = 3.0 * d2 - 2.0 * k1 - k2;
                p3 = k1;
            }

            // Perform the cubic interpolation
            int from = Math.Max(0, (x1 + dX - 1) / dX);
            int to = Math.Min(width, (x2 + dX - 1) / dX);
            offset += from * stride;
            double ix = -x1 / d1, iStep = (double)dX / (double)d1;
            for (int i = from; i < to; ++i)
            {
                double xx = ix + i * iStep;
                interpolated[offset] = y1 + ((p1 * xx + p2) * xx + p3) * xx;
                offset += stride;
            }
        }

        // Scanning the rectangle along Y direction and perform vertical interpolation.
        private void InterpolateRowsCubic(int y0, int y1, int y2, int y3, double[] scanId0, double[] scanId1, double[] scanId2, double[]
            scanId3, double[] interpolated, int xRangeL, int xRangeR, int newWidth, int gridSize)
        {
            int newHeight = interpolated.Length / newWidth;

            for (int i = xRangeL; i <= xRangeR; ++i)
            {
                this.InterpolateSegmentCubic(y0, y1, y2, y3, (y0 == NoPosition) ? NoValue : scanId0[i], scanId1[i], scanId2[i],
                (y3 == NoPosition) ? NoValue : scanId3[i], interpolated, i, newWidth, newHeight, gridSize);
                if ((y2 % gridSize == 0) && ((y2 / gridSize) < newHeight))
                    interpolated[(y2 / gridSize) * newWidth + i] = scanId2[i];
            }
        }
    }

    /**
     * <summary>Internal JSON generation</summary>
     */
    internal class JsonWriter
    {
        private bool isFirst = true;
        private System.Text.StringBuilder buffer = new System.Text.StringBuilder(65536);

        private JsonWriter AppendRaw(string value)
        {
            this.buffer.Append((value != null) ? value : "null");
            return this;
        }

        private char HexDigit(int n)
        {
            return n < 10 ? (char)('0' + n) : (char)('a' + (n - 10));
        }

        private JsonWriter AppendQuoted(string value)
        {
            if (value == null)
                return this.AppendRaw(null);

            this.AppendChar('"');
            int from = 0;

            for (int i = 0; i < value.Length; ++i)
            {
                char ch = value[i];
                if ((ch < ' ') || (ch > 127) || (ch == '"') || (ch == '\\'))
                {
                    this.buffer.Append(value, from, i - from);
                    if ((ch == '\\') || (ch == '"'))
                        this.buffer.Append('\\').Append(ch);
                    else if (ch == '\n')
                        this.buffer.Append('\\').Append('n');
                    else
                        this.buffer.Append('\\').Append('u').
                            Append(this.HexDigit((ch >> 12) & 0xf)).
                            Append(this.HexDigit((ch >> 8) & 0xf)).
                            Append(this.HexDigit((ch >> 4) & 0xf)).
                            Append(this.HexDigit(ch & 0xf));
                    from = i + 1;
                }
            }
            this.buffer.Append(value, from, value.Length - from);

            return this.AppendChar('"');
        }

        private JsonWriter AppendChar(char value)
        {
            this.buffer.Append(value);
            return this;
        }

        private JsonWriter AppendInt(int value)
        {
            this.buffer.Append(value);
            return this;
        }

        private JsonWriter AppendNumber(double value) {
            if ((value == Chart.NoValue) || double.IsNaN(value) || double.IsInfinity(value))
                this.buffer.Append("null");
            else
                this.buffer.Append(MathUtil.b(value));
            return this;
        }

        private JsonWriter BeginItem()
        {
            if (this.isFirst)
                this.isFirst = false;
            else
                this.AppendChar(',');
            return this;
        }

        private JsonWriter ExpectFirst()
        {
            this.isFirst = true;
            return this;
        }

        private JsonWriter ExpectNext()
        {
            this.isFirst = false;
            return this;
        }

        internal JsonWriter BeginArray()
        {
            return this.BeginItem().AppendChar('[').ExpectFirst();
        }

        internal JsonWriter AddString(string value)
        {
            return this.BeginItem().AppendQuoted(value);
        }

        internal JsonWriter AddInt(int value)
        {
            return this.BeginItem().AppendInt(value);
        }

        internal JsonWriter AddNumber(double value)
        {
            return this.BeginItem().AppendNumber(value);
        }

        internal JsonWriter AddArray(double[] values)
        {
            this.BeginArray();
            if (values != null)
                for (int i = 0; i < values.Length; ++i)
                    this.AddNumber(values[i]);
            return this.EndArray();
        }

        internal JsonWriter EndArray()
        {
            return this.AppendChar(']').ExpectNext();
        }

        internal JsonWriter BeginObject()
        {
            return this.BeginItem().AppendChar('{').ExpectFirst();
        }

        internal JsonWriter WriteKey(string key)
        {
            return this.BeginItem().AppendChar('"').AppendRaw(key).AppendChar('"').AppendChar(':').ExpectFirst();
        }

        internal JsonWriter WriteNumberKey(double key)
        {
            return this.WriteKey(MathUtil.b(key));
        }

        internal JsonWriter AddProperty(string key, string value)
        {
            return this.WriteKey(key).AddString(value);
        }

        internal JsonWriter AddIntProperty(string key, int value)
        {
            return this.WriteKey(key).AddInt(value);
        }

        internal JsonWriter AddNumberProperty(string key, double value)
        {
            return this.WriteKey(key).AddNumber(value);
        }

        internal JsonWriter AddArrayProperty(string key, double[] values)
        {
            return this.WriteKey(key).AddArray(values);
        }

        internal JsonWriter EndObject() {
            return this.AppendChar('}').ExpectNext();
        }

        public override string ToString()
        {
            return this.buffer.ToString();
        }
    }
}
