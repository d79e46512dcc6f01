/*
 * Records chart drawing calls as PDF content-stream operators and writes them out as a one-page
 * PDF document. Each PdfCanvas keeps a list of operator strings, while images, fonts, shadings and
 * graphics states become numbered objects that child canvases hand to their parent, so the root
 * canvas owns the object list, resource names and fonts. Whole canvases are wrapped as form
 * XObjects, either to be moved or scaled or, in WriteDocument, to become the page content; object
 * 1 is the resource dictionary every form shares. Colors in a paint-id range go through PaintStyle
 * subclasses, and TrueType files are parsed, cached and subset for embedding.
 */
namespace ChartDirector.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// This class implements the PDF generation.
    /// </summary>
    internal class PdfCanvas
    {
        /// <summary>
        /// Unique per canvas. A parent uses it as the key in canvasXObjects, so a child drawn
        /// several times is turned into a form XObject once.
        /// </summary>
        private long instanceId;
        /// <summary>
        /// Supplies numeric options (page size, dpi, text precision) and the image decoding and
        /// loading used by DrawImageBytes and AddTextPattern.
        /// </summary>
        private DrawRecorder options;
        /// <summary>
        /// When set, objects, XObjects, ExtGStates, patterns, alpha states and fonts are registered
        /// with the parent instead, so every resource name written in this canvas's content
        /// resolves in the root's shared resource dictionary.
        /// </summary>
        private PdfCanvas parent;
        /// <summary>
        /// Set by Seal. Only a sealed canvas falls back to its parent's paint table in FindPaint.
        /// </summary>
        private bool isSealed;
        /// <summary>
        /// A nonzero "precisetextlength" option (default 1) makes DrawTextRun measure glyph
        /// advances and insert width corrections.
        /// </summary>
        private bool preciseTextLength;
        /// <summary>
        /// Canvas size in pixels, used for bounding boxes, scaling and the default page size. It is
        /// 1 by 1 until a page reset, border, scaling or image sets it.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// True while a "q ... W n" clip opened by ClipRect still needs its matching "Q".
        /// </summary>
        private bool isClipped;
        /// <summary>
        /// End point of the last buffered polyline segment. The 1.7e+308 start value acts as a "no
        /// previous point" sentinel, so the first AddPolylinePoint cannot join an earlier segment.
        /// </summary>
        private double lastX;
        private double lastY;
        /// <summary>
        /// Width and color of the buffered polyline. A change in either forces a flush.
        /// </summary>
        private int lineWidth;
        private int lineColor;
        /// <summary>
        /// Packed dash pattern collected by ApplyColor while one BuildPaintOp runs. BuildPaintOp
        /// resets it to 0 before its paint passes.
        /// </summary>
        private int dashPattern;
        /// <summary>
        /// Select whether the current pass of BuildPaintOp paints the fill, the stroke or both.
        /// Paint styles read them through ApplyColor and ApplyPattern, so nested calls depend on
        /// them being set before dispatch.
        /// </summary>
        private bool fillPass;
        private bool strokePass;

        /// <summary>
        /// Used to create a unique ID that can be included into cachable data.
        /// </summary>
        internal static long NextInstanceId()
        {
            // Locks on the type object so canvases and subset font prefixes created on different
            // threads get distinct ids.
            lock (typeof(PdfCanvas))
            {
                return instanceCounter++;
            }
        }

        /// <summary>
        /// Content-stream fragments in drawing order. Each fragment ends with a space, so they can
        /// be joined without separators.
        /// </summary>
        private List<string> contentOps = new List<string>();
        internal PdfCanvas.PathBuilder CurrentPath = new PdfCanvas.PathBuilder();
        /// <summary>
        /// Object table indexed by PDF object number. Slots 0 and 1 are placeholders: 0 stays null
        /// and is written as the free xref entry, and 1 is replaced by the shared resource
        /// dictionary in WriteDocument.
        /// </summary>
        private List<PdfCanvas.PdfStreamObject> objects = new List<PdfCanvas.PdfStreamObject>();
        /// <summary>
        /// Resource name tables. Position i in xObjectRefs, extGStateRefs or patternRefs becomes
        /// the name /Xi, /Gi or /Pi and holds the object number it refers to.
        /// </summary>
        private List<int> xObjectRefs = new List<int>();
        private List<int> extGStateRefs = new List<int>();
        private List<int> patternRefs = new List<int>();
        /// <summary>
        /// Caches the "/Gn gs " operator for each transparency and fill/stroke combination, so each
        /// alpha level gets one ExtGState.
        /// </summary>
        private Dictionary<int, string> alphaStates = new Dictionary<int, string>();
        /// <summary>
        /// Caches sampled-function object numbers keyed by their short byte sequence; see
        /// GetSampledFunction.
        /// </summary>
        private Dictionary<long, int> functionCache = new Dictionary<long, int>();
        /// <summary>
        /// Form XObject resource index for each child canvas instanceId that has been drawn into
        /// this canvas.
        /// </summary>
        private Dictionary<long, int> canvasXObjects = new Dictionary<long, int>();
        /// <summary>
        /// Fonts keyed "family:style". Each font's id equals the count when it was created, so ids
        /// run 0..n-1 and index the /F resource array.
        /// </summary>
        private Dictionary<string, PdfCanvas.PdfFontBase> fonts = new Dictionary<string, PdfCanvas.PdfFontBase>();
        /// <summary>
        /// Maps a paint id (a color value in the range FindPaint accepts) to its position in
        /// paints. Registering an id again points it at the newer entry.
        /// </summary>
        private Dictionary<int, int> paintIndex = new Dictionary<int, int>();
        private List<PdfCanvas.PaintStyle> paints = new List<PdfCanvas.PaintStyle>();
        /// <summary>
        /// Flat x,y list of the start points of buffered polyline segments. The final end point is
        /// kept in lastX/lastY.
        /// </summary>
        private List<double> polylinePoints = new List<double>();

        /// <summary>
        /// Create a DrawArea for drawing using PDF commands.
        /// </summary>
        /// <param name="options">Drawing parameters</param>
        /// <param name="parent">The parent Builder for this one. The fonts and other
        /// parameters will be shared with the parent. Can be null if none.</param>
        internal PdfCanvas(DrawRecorder options, PdfCanvas parent)
        {
            this.instanceId = NextInstanceId();
            this.options = options;
            this.parent = parent;
            this.isSealed = false;
            this.preciseTextLength = options.GetDoubleOption("precisetextlength", 1.0) != 0.0;
            this.width = 1;
            this.height = 1;
            this.isClipped = false;
            // Reserves object numbers 0 and 1, so the first real object gets number 2 and object 1
            // can later hold the shared resources.
            this.objects.Add(null);
            this.objects.Add(null);
            // Sentinel values that no real point matches, so the first polyline segment always
            // starts a new polyline.
            this.lastX = 1.7e+308;
            this.lastY = 1.7e+308;
            this.dashPattern = 0;
            this.fillPass = false;
            this.strokePass = false;
        }

        internal void Seal()
        {
            this.isSealed = true;
        }

        /// <summary>
        /// Appends a dictionary or stream object and returns its object number. With a parent the
        /// call recurses upward, so numbers from a child index the root's list; the first object
        /// added to a fresh root gets 2.
        /// </summary>
        private int AddObject(string dictionary, byte[] data)
        {
            if (this.parent != null)
            {
                return this.parent.AddObject(dictionary, data);
            }
            this.objects.Add(new PdfCanvas.PdfStreamObject(dictionary, data));
            return this.objects.Count - 1;
        }

        /// <summary>
        /// Stores the content as UTF-8 stream data. Null or empty content yields a dictionary-only
        /// object.
        /// </summary>
        private int AddTextObject(string dictionary, string content)
        {
            return this.AddObject(dictionary, MathUtil.IsNullOrEmpty(content) ? null : Encoding.UTF8.GetBytes(content));
        }

        private int AddDictionary(string dictionary)
        {
            return this.AddObject(dictionary, (byte[])null);
        }

        /// <summary>
        /// Flushes any pending polyline first, so it lands before the new operator and drawing
        /// order is kept.
        /// </summary>
        private void AppendOp(string op)
        {
            this.FlushPolyline();
            this.contentOps.Add(op);
        }

        /// <summary>
        /// Closes an open clip before dropping the operators, so isClipped is false afterwards.
        /// </summary>
        private void ClearContent()
        {
            this.EndClip();
            this.contentOps.Clear();
        }

        /// <summary>
        /// Sets the canvas size. Unless bgColor is -16777216 (the value this code treats as no
        /// color), a full-canvas fill is inserted at index 0, so the background lies under
        /// everything already recorded.
        /// </summary>
        internal void ResetPage(int newWidth, int newHeight, int bgColor)
        {
            this.EndClip();
            this.width = newWidth;
            this.height = newHeight;
            if (bgColor != -16777216)
            {
                PdfCanvas.ContentBuilder path = new PdfCanvas.ContentBuilder();
                // The background rectangle has zero corner radii, and edge color -16777216 means
                // it is filled without a stroke.
                this.AppendRoundRectPath(path, 0.0, 0.0, (double)this.GetWidth(), (double)this.GetHeight(), 0, 0, 0, 0);
                this.contentOps.Insert(0, this.BuildPaintOp(path.ToString(), -16777216, bgColor));
            }
        }

        /// <summary>
        /// Drops all recorded content and starts again at the current size with a new background.
        /// </summary>
        internal void ResetPageWithBackground(int bgColor)
        {
            this.ClearContent();
            this.ResetPage(this.width, this.height, bgColor);
        }

        /// <summary>
        /// Replaces the canvas with a decoded image. If decoding yields fewer pixels than one row
        /// or a nonpositive width, the size stays defaultWidth by defaultHeight and the content
        /// stays empty. Otherwise the size becomes the image's own; for example, 1200 pixels at
        /// width 40 give 40 by 30.
        /// </summary>
        internal void DrawImageBytes(byte[] data, int type, int defaultWidth, int defaultHeight)
        {
            this.ClearContent();
            this.width = defaultWidth;
            this.height = defaultHeight;
            int imageWidth;
            int[] pixels = this.options.DecodeImage(data, type, out imageWidth);
            if (MathUtil.ArrayLength(pixels) < imageWidth || imageWidth <= 0)
            {
                return;
            }
            this.width = imageWidth;
            this.height = pixels.Length / this.width;
            this.DrawPixelImage(pixels, imageWidth, 0, 0);
        }

        /// <summary>
        /// Clips later drawing to an inclusive pixel rectangle. Right and bottom are incremented to
        /// make exclusive bounds, and if the result covers the whole canvas no clip is opened:
        /// 0,0,99,49 on a 100 by 50 canvas gives none. The rectangle's lower-left corner is (left,
        /// -bottom) because MapY negates y.
        /// </summary>
        internal void ClipRect(int left, int top, int right, int bottom)
        {
            this.EndClip();
            right++;
            bottom++;
            this.isClipped = left > 0 || top > 0 || right < this.width || bottom < this.height;
            if (this.isClipped)
            {
                this.AppendOp(string.Format(CultureInfo.InvariantCulture, "q {0} {1} {2} {3} re W n ", new object[] { this.MapX((double)left), this.MapY((double)bottom), this.ScaleX((double)(right - left)), this.ScaleY((double)(bottom - top)) }));
            }
        }

        /// <summary>
        /// Emits the "Q" that restores the graphics state saved by ClipRect, then clears the flag
        /// so the clip is closed once.
        /// </summary>
        private void EndClip()
        {
            if (this.isClipped)
            {
                this.AppendOp("Q ");
            }
            this.isClipped = false;
        }

        /// <summary>
        /// Clips everything recorded so far to the canvas rectangle with the given corner radii.
        /// The save and clip path are inserted at the front and the matching "Q" is appended now,
        /// so drawing added later is not clipped.
        /// </summary>
        internal void ClipRectWithState(int topLeft, int topRight, int bottomRight, int bottomLeft, int state)
        {
            this.EndClip();
            PdfCanvas.ContentBuilder path = new PdfCanvas.ContentBuilder();
            path.AppendToken("q");
            this.AppendRoundRectPath(path, 0.0, 0.0, (double)this.GetWidth(), (double)this.GetHeight(), topLeft, topRight, bottomRight, bottomLeft);
            path.AppendToken("W n");
            this.contentOps.Insert(0, path.ToString());
            this.AppendOp("Q ");
        }

        /// <summary>
        /// Grows the canvas by margins around the content and moves the existing content right and
        /// down. For example, thickness 3 with offset (2,2) gives margins left 1, top 1, right 5
        /// and bottom 5, so width and height grow by 6 and content shifts by (1,1).
        /// </summary>
        internal void DrawBorder(int color, int offsetX, int offsetY, int thickness, int reserved)
        {
            int left = Math.Max(0, thickness - offsetX);
            int top = Math.Max(0, thickness - offsetY);
            int right = Math.Max(0, thickness + offsetX);
            int bottom = Math.Max(0, thickness + offsetY);
            this.width += left + right;
            this.height += top + bottom;
            if (left != 0 || top != 0)
            {
                // A pure translation by (left, top) through DrawTransformedImage. Background
                // -16777216 adds no fill.
                this.DrawTransformedImage(1.0, 0.0, (double)left, 0.0, 1.0, (double)top, -16777216, 1, 1.0);
            }
        }

        internal int GetWidth()
        {
            return this.width;
        }

        internal int GetHeight()
        {
            return this.height;
        }

        /// <summary>
        /// Wraps the current content in a form XObject and redraws it scaled, so the canvas becomes
        /// newWidth by newHeight. For example, 200 by 100 to 100 by 100 emits "q 0.5 0 0 1 0 0 cm".
        /// A canvas with a nonpositive size is left unchanged.
        /// </summary>
        internal void DrawScaledImage(int newWidth, int newHeight)
        {
            if (this.width <= 0 || this.height <= 0)
            {
                return;
            }
            // Closes the clip before the content is captured, so the form holds balanced q/Q and
            // no clip remains open on the new content.
            this.EndClip();
            int xObject = this.BuildContentXObject();
            this.ClearContent();
            double scaleX = (double)newWidth / (double)this.width;
            double scaleY = (double)newHeight / (double)this.height;
            this.AppendOp(string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} 0 0 cm /X{2} Do Q", new object[] { scaleX, scaleY, xObject }));
            this.width = newWidth;
            this.height = newHeight;
        }

        /// <summary>
        /// Applies an affine transform given in pixel space to the whole canvas content. The signs
        /// of b and d are flipped for the negated y axis, and c and f are adjusted by half the
        /// scale change; a scale of a = 2 shifts c by -0.5. A pure translation (1,0,tx,0,1,ty)
        /// becomes "1 0 0 1 tx -ty". The values are written in the order a d b e c f.
        /// </summary>
        internal void DrawTransformedImage(double a, double b, double c, double d, double e, double f, int bgColor, int filter, double blur)
        {
            this.EndClip();
            b = -b;
            c -= 0.5 * (a + b - 1.0);
            d = -d;
            f = -f + 0.5 * (d + e - 1.0);
            int xObject = this.BuildContentXObject();
            this.ClearContent();
            // After the content has moved into the form, ResetPage inserts the background fill
            // ahead of the form draw.
            this.ResetPage(this.width, this.height, bgColor);
            PdfCanvas.ContentBuilder command = new PdfCanvas.ContentBuilder();
            command.AppendCharToken('q').AppendNumber(a).AppendNumber(d).AppendNumber(b).AppendNumber(e).AppendRounded(c).AppendRounded(f).AppendToken("cm /X" + xObject.ToString()).AppendToken("Do Q");
            this.AppendOp(command.ToString());
        }

        /// <summary>
        /// Places a child canvas, as a form XObject, scaled into the w by h box whose top-left is
        /// (x, y). The form is built on the first draw and then reused by instanceId, so later
        /// changes to the child do not reach this canvas. Transparency 255 or more draws nothing;
        /// 1..254 adds an alpha state for both fill and stroke.
        /// </summary>
        internal void DrawCanvas(PdfCanvas canvas, int x, int y, int w, int h, int transparency)
        {
            if (canvas == null || w <= 0 || h <= 0 || canvas.width <= 0 || canvas.height <= 0 || transparency >= 255)
            {
                return;
            }
            int xObject;
            if (!this.canvasXObjects.TryGetValue(canvas.instanceId, out xObject))
            {
                this.canvasXObjects[canvas.instanceId] = xObject = canvas.BuildContentXObject();
            }
            this.AppendOp("q ");
            if (transparency > 0)
            {
                this.AppendOp(this.GetAlphaState(transparency, true, true));
            }
            PdfCanvas.ContentBuilder command = new PdfCanvas.ContentBuilder();
            // The first cm moves the form's origin, which is its top-left because its content lies
            // at negative y, to (x, -y). The second cm scales it; for example, a 200 by 100 child
            // in a 100 by 50 box gets factors 0.5 and 0.5.
            command.AppendToken("1 0 0 1").AppendRounded(this.MapX((double)x)).AppendRounded(this.MapY((double)y)).AppendToken("cm").AppendNumber((double)w / (double)canvas.width).AppendToken("0 0").AppendNumber((double)h / (double)canvas.height).AppendToken("0 0 cm").AppendToken("/X" + xObject.ToString()).AppendToken("Do Q");
            this.AppendOp(command.ToString());
        }

        /// <summary>
        /// Draws a child canvas at its own size, rotated by angle degrees about (x, y). It uses the
        /// same per-child form cache as DrawCanvas.
        /// </summary>
        internal void DrawCanvasRotated(PdfCanvas canvas, double x, double y, double angle)
        {
            if (canvas == null || canvas.width <= 0 || canvas.height <= 0)
            {
                return;
            }
            int xObject;
            if (!this.canvasXObjects.TryGetValue(canvas.instanceId, out xObject))
            {
                this.canvasXObjects[canvas.instanceId] = xObject = canvas.BuildContentXObject();
            }
            angle = MathUtil.toRadians(angle);
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            PdfCanvas.ContentBuilder command = new PdfCanvas.ContentBuilder();
            // The matrix "cos sin -sin cos" rotates counterclockwise in PDF's y-up space, which
            // shows as clockwise in the canvas's y-down pixel coordinates.
            command.AppendToken("q").AppendNumber(cos).AppendNumber(sin).AppendNumber(-sin).AppendNumber(cos).AppendRounded(this.MapX(x)).AppendRounded(this.MapY(y)).AppendToken("cm").AppendToken("/X" + xObject.ToString()).AppendToken("Do Q");
            this.AppendOp(command.ToString());
        }

        /// <summary>
        /// MapX and MapY turn pixel positions into PDF user space: x is unchanged and y is negated,
        /// so pixel rows going down become more negative PDF y. ScaleX and ScaleY turn lengths and
        /// return them unchanged.
        /// </summary>
        private double MapX(double x)
        {
            return this.ScaleX(x);
        }

        private double MapY(double y)
        {
            return this.ScaleY(-y);
        }

        private double ScaleX(double value)
        {
            return value;
        }

        private double ScaleY(double value)
        {
            return value;
        }

        /// <summary>
        /// Draws an ARGB pixel array with its top-left at (x, y). A pixel array shorter than one
        /// row, or a nonpositive width, draws nothing. The image's unit square is scaled to width
        /// by height and moved to (x, -(y + height)), so the first pixel row ends up on top.
        /// </summary>
        internal void DrawPixelImage(int[] pixels, int imageWidth, int x, int y)
        {
            if (MathUtil.ArrayLength(pixels) < imageWidth || imageWidth <= 0)
            {
                return;
            }
            int image = this.AddImage(pixels, imageWidth);
            if (image == -1)
            {
                return;
            }
            image = this.RegisterXObject(image);
            int imageHeight = pixels.Length / imageWidth;
            PdfCanvas.ContentBuilder command = new PdfCanvas.ContentBuilder();
            command.Clear().AppendToken("q 1 0 0 1").AppendRounded(this.MapX((double)x)).AppendRounded(this.MapY((double)(y + imageHeight))).AppendToken("cm").AppendNumber(this.ScaleX((double)imageWidth)).AppendToken("0 0").AppendNumber(this.ScaleY((double)imageHeight)).AppendToken("0 0 cm").AppendToken("/X" + image.ToString()).AppendToken("Do Q");
            this.AppendOp(command.ToString());
        }

        /// <summary>
        /// Turns ARGB pixels into an 8-bit RGB image object and returns its object number, or -1
        /// for zero width or no pixels. The top byte is read as transparency (0 is opaque), and its
        /// inverse becomes a DeviceGray soft mask that is attached only if some pixel has nonzero
        /// transparency.
        /// </summary>
        private int AddImage(int[] pixels, int imageWidth)
        {
            if (imageWidth == 0 || MathUtil.isEmpty(pixels))
            {
                return -1;
            }
            int imageHeight = pixels.Length / imageWidth;
            byte[] rgb = new byte[pixels.Length * 3];
            byte[] alpha = new byte[pixels.Length];
            bool hasAlpha = false;
            for (int i = 0; i < pixels.Length; i++)
            {
                int color = pixels[i];
                int pos = i * 3;
                int transparency = color >> 24 & 255;
                // Example: 0x80FF0000 gives transparency 128, mask value 127 and RGB 255,0,0.
                alpha[i] = (byte)(transparency ^ 255);
                hasAlpha = hasAlpha || transparency != 0;
                rgb[pos++] = (byte)(color >> 16 & 255);
                rgb[pos++] = (byte)(color >> 8 & 255);
                rgb[pos] = (byte)(color & 255);
            }
            string dictionary = "/Subtype/Image/Width " + imageWidth.ToString() + "/Height " + imageHeight.ToString() + "/BitsPerComponent 8/Interpolate true/ColorSpace/DeviceRGB";
            if (hasAlpha)
            {
                string maskDictionary = "/Subtype/Image/Width " + imageWidth.ToString() + "/Height " + imageHeight.ToString() + "/BitsPerComponent 8/Interpolate true/ColorSpace/DeviceGray";
                int mask = this.AddObject(maskDictionary, alpha);
                dictionary = dictionary + "/SMask " + mask.ToString() + " 0 R";
            }
            return this.AddObject(dictionary, rgb);
        }

        /// <summary>
        /// Registers a pattern object and returns its position in patternRefs, the n of /Pn. Like
        /// AddObject, it delegates to the root canvas.
        /// </summary>
        private int AddPattern(string dictionary, byte[] data)
        {
            if (this.parent != null)
            {
                return this.parent.AddPattern(dictionary, data);
            }
            this.patternRefs.Add(this.AddObject(dictionary, data));
            return this.patternRefs.Count - 1;
        }

        private int AddPatternDict(string dictionary)
        {
            return this.AddPattern(dictionary, (byte[])null);
        }

        /// <summary>
        /// Registers an ExtGState dictionary and returns the n of its /Gn resource name, using the
        /// root's table.
        /// </summary>
        private int AddExtGState(string dictionary)
        {
            if (this.parent != null)
            {
                return this.parent.AddExtGState(dictionary);
            }
            this.extGStateRefs.Add(this.AddDictionary(dictionary));
            return this.extGStateRefs.Count - 1;
        }

        /// <summary>
        /// Returns a sampled-function object for samples, reusing an earlier one when there are
        /// fewer than 8 bytes. The key puts the length in front of the bytes, so {0,255} becomes
        /// (2&lt;&lt;16)|(0&lt;&lt;8)|255 = 131327 and sequences of different lengths cannot
        /// collide. Longer arrays are added anew each time.
        /// </summary>
        private int GetSampledFunction(byte[] samples)
        {
            if (samples.Length < 8)
            {
                long key = samples.Length;
                int index;
                for (int i = 0; i < samples.Length; i++)
                {
                    key = key << 8 | (uint)(samples[i] & 255);
                }
                if (this.functionCache.TryGetValue(key, out index))
                {
                    return index;
                }
                return this.functionCache[key] = this.AddSampledFunction(samples);
            }
            return this.AddSampledFunction(samples);
        }

        /// <summary>
        /// Builds a type 0 function that maps [0 1] to [0 1] through the 8-bit samples,
        /// interpolating between them. The samples {0,255} therefore give the identity.
        /// </summary>
        private int AddSampledFunction(byte[] samples)
        {
            PdfCanvas.ContentBuilder dictionary = new PdfCanvas.ContentBuilder();
            dictionary.AppendToken("/FunctionType 0").AppendToken("/Domain[0 1]").AppendToken("/Range[0 1]").AppendToken("/Size[").AppendIntToken(samples.Length).AppendToken("]").AppendToken("/BitsPerSample 8");
            return this.AddObject(dictionary.ToString(), samples);
        }

        /// <summary>
        /// Returns a "/Gn gs " operator that sets the fill opacity (/ca), the stroke opacity (/CA)
        /// or both to 1 - transparency/255, creating the ExtGState once per key. For example,
        /// transparency 128 with fill only gives key 128|256 = 384 and opacity about 0.498. If
        /// neither fill nor stroke is asked for, the result is "".
        /// </summary>
        private string GetAlphaState(int transparency, bool fill, bool stroke)
        {
            if (this.parent != null)
            {
                return this.parent.GetAlphaState(transparency, fill, stroke);
            }
            if (!fill && !stroke)
            {
                return "";
            }
            int key = transparency & 255 | (fill ? 256 : 0) | (stroke ? 512 : 0);
            string state = null;
            if (!this.alphaStates.TryGetValue(key, out state))
            {
                string alpha = MathUtil.b(1.0 - transparency / 255.0);
                if (fill && stroke)
                {
                    alpha = "/CA " + alpha + " /ca " + alpha;
                }
                else if (fill)
                {
                    alpha = "/ca " + alpha;
                }
                else
                {
                    alpha = "/CA " + alpha;
                }
                return this.alphaStates[key] = string.Format("/G{0} gs ", (object)this.AddExtGState(alpha));
            }
            return state;
        }

        /// <summary>
        /// Adds the object and also gives it an /Xn resource name, returning n instead of the
        /// object number.
        /// </summary>
        private int AddXObject(string dictionary, byte[] data)
        {
            return this.RegisterXObject(this.AddObject(dictionary, data));
        }

        /// <summary>
        /// Appends an object number to the root's XObject list and returns its /X index.
        /// </summary>
        private int RegisterXObject(int objectIndex)
        {
            if (this.parent != null)
            {
                return this.parent.RegisterXObject(objectIndex);
            }
            this.xObjectRefs.Add(objectIndex);
            return this.xObjectRefs.Count - 1;
        }

        /// <summary>
        /// Writes "n 0 obj", the object and "endobj", and returns the byte offset where it began. A
        /// null slot writes nothing and returns 0, which WriteDocument lists as a free xref entry.
        /// </summary>
        private int WriteObject(PdfCanvas.PdfOutput output, int index)
        {
            PdfCanvas.PdfStreamObject obj = this.objects[index];
            if (obj == null)
            {
                return 0;
            }
            int position = output.GetPosition();
            output.WriteFormatted("{0} 0 obj\n", (object)index);
            obj.WriteTo(output);
            output.WriteText("endobj\n");
            return position;
        }

        /// <summary>
        /// Writes a resource subdictionary such as "&lt;&lt;/X0 5 0 R /X1 9 0 R&gt;&gt;"; the
        /// position in refs gives each name its number.
        /// </summary>
        private void AppendResourceDict(StringBuilder output, List<int> refs, string prefix)
        {
            output.Append("<<");
            for (int i = 0; i < refs.Count; i++)
            {
                if (i > 0)
                {
                    output.Append(' ');
                }
                output.AppendFormat("/{0}{1} {2} 0 R", (object)prefix, (object)i, (object)refs[i]);
            }
            output.Append(">>");
        }

        /// <summary>
        /// Writes the drawing as a one-page PDF 1.4 file and returns true. It relies on each
        /// dictionary it adds landing in this canvas's own list, which holds on a root canvas, so
        /// that predicted numbers such as pageIndex + 1 are right. Byte offsets come from
        /// stream.Position, so xref offsets match the file when the document starts at position 0.
        /// </summary>
        internal bool WriteDocument(Stream stream)
        {
            // Sizes are in pixels and are later multiplied by scale = 72/dpi. With the default 96
            // dpi, scale is 0.75, so an 800 by 600 canvas makes a 600 by 450 point page.
            double contentWidth = this.options.GetPositiveOption("width", (double)this.width);
            double contentHeight = this.options.GetPositiveOption("height", (double)this.height);
            double pageWidth = this.options.GetPositiveOption("pagewidth", contentWidth);
            double pageHeight = this.options.GetPositiveOption("pageheight", contentHeight);
            // By default the content is centred on the page; for example, pagewidth 1000 with
            // content 800 gives leftx 100.
            double leftX = this.options.GetDoubleOption("leftx", (pageWidth - contentWidth) / 2.0);
            double topY = this.options.GetDoubleOption("topy", (pageHeight - contentHeight) / 2.0);
            double scale = 72.0 / this.options.GetPositiveOption("dpi", 96.0);
            // The page content form must be built before the resource dictionary, because building
            // it flushes pending drawing and registers the form itself in xObjectRefs.
            int content = this.BuildContentXObject();
            StringBuilder resources = new StringBuilder();
            resources.Append("/ProcSet[/PDF /Text /ImageB /ImageC]");
            resources.Append("/XObject");
            this.AppendResourceDict(resources, this.xObjectRefs, "X");
            resources.Append("/ExtGState");
            this.AppendResourceDict(resources, this.extGStateRefs, "G");
            resources.Append("/Pattern");
            this.AppendResourceDict(resources, this.patternRefs, "P");
            // Each font writes its objects now, which can add subset, descriptor, CID font and
            // ToUnicode objects. A font's id picks its slot, giving /F0, /F1 and so on in creation
            // order.
            int[] fontRefs = new int[this.fonts.Count];
            foreach (PdfCanvas.PdfFontBase font in this.fonts.Values)
            {
                fontRefs[font.GetId()] = font.WriteFontObject(this);
            }
            resources.Append("/Font");
            this.AppendResourceDict(resources, new List<int>(fontRefs), "F");
            int resourceIndex = 1;
            // Object 1 now holds the shared resources that every form refers to as "1 0 R".
            this.objects[resourceIndex] = new PdfCanvas.PdfStreamObject(resources.ToString(), (byte[])null);
            // With the identity scale functions, the MediaBox spans x from 0 to pageWidth*scale
            // and y from -pageHeight*scale to 0, matching the negated y of the content; an 800 by
            // 600 page at 96 dpi gives [0 -450 600 0].
            double left = this.MapX(0.0);
            double top = this.MapY(0.0);
            double right = this.MapX(pageWidth * scale);
            double bottom = this.MapY(pageHeight * scale);
            double offsetY = 0.0;
            PdfCanvas.ContentBuilder page = new PdfCanvas.ContentBuilder();
            // The page stream draws the content form once, scaled by contentWidth/width times
            // scale and shifted by leftx and -topy converted to points.
            page.AppendNumber(this.ScaleX(contentWidth / this.width) * scale).AppendToken("0 0").AppendNumber(this.ScaleY(contentHeight / this.height) * scale).AppendRounded(this.ScaleX(leftX * scale)).AppendRounded(this.ScaleY(-topY) * scale + offsetY).AppendToken("cm").AppendToken("/X" + content.ToString() + " Do");
            int contents = this.AddTextObject((string)null, page.ToString());
            // The info dictionary holds the creation time and a creator string whose two numbers
            // are the top two bytes of Chart.getVersion().
            string info = string.Format(CultureInfo.InvariantCulture, "/CreationDate(D:{0:yyyyMMddHHmmss})/Creator(ChartDirector {1}.{2})", new object[] { DateTime.Now, Chart.getVersion() >> 24 & 255, Chart.getVersion() >> 16 & 255 });
            int infoIndex = this.AddDictionary(info);
            // pageIndex predicts the page's object number; the Pages node is added right after it
            // as pageIndex + 1 and the catalog follows, so nothing may be added between these
            // calls.
            int pageIndex = this.objects.Count;
            string pageDictionary = string.Format(CultureInfo.InvariantCulture, "/Type/Page/MediaBox[{0} {1} {2} {3}]/Parent {4} 0 R/Resources {5} 0 R/Contents {6} 0 R/Group<</S/Transparency/CS/DeviceRGB/I true>>", new object[] { Math.Min(left, right), Math.Min(top, bottom) + offsetY, Math.Max(left, right), Math.Max(top, bottom) + offsetY, pageIndex + 1, resourceIndex, contents });
            this.AddDictionary(pageDictionary);
            string pagesDictionary = string.Format(CultureInfo.InvariantCulture, "/Type/Pages/Kids[{0} 0 R]/Count 1", new object[] { pageIndex });
            this.AddDictionary(pagesDictionary);
            // The catalog opens the page with XYZ at zoom 1.
            string catalog = string.Format(CultureInfo.InvariantCulture, "/Type/Catalog/Pages {0} 0 R/OpenAction[{1} 0 R /XYZ 0 0 1]", new object[] { pageIndex + 1, pageIndex });
            int root = this.AddDictionary(catalog);
            PdfCanvas.PdfOutput output = new PdfCanvas.PdfOutput(stream);
            output.WriteText("%PDF-1.4\n");
            // A fixed second header line of bytes.
            output.WriteBytes(new byte[] { 37, 226, 227, 207, 211, 10 });
            int[] offsets = new int[this.objects.Count];
            // Objects are written in number order, so offsets[i] is the position of object i.
            for (int i = 0; i < this.objects.Count; i++)
            {
                offsets[i] = this.WriteObject(output, i);
            }
            int xref = output.GetPosition();
            output.WriteText("xref\n");
            output.WriteFormatted("0 {0}\n", (object)offsets.Length);
            // One xref entry per object number starting at 0. Offsets of 0, from object 0 and any
            // null slot, are written as free entries.
            for (int i = 0; i < offsets.Length; i++)
            {
                if (offsets[i] == 0)
                {
                    output.WriteText("0000000000 65535 f \n");
                }
                else
                {
                    output.WriteFormatted("{0:D10} 00000 n \n", (object)offsets[i]);
                }
            }
            output.WriteText("trailer\n<<\n");
            output.WriteFormatted("/Size {0}\n", (object)offsets.Length);
            output.WriteFormatted("/Root {0} 0 R\n", (object)root);
            if (infoIndex != 0)
            {
                output.WriteFormatted("/Info {0} 0 R\n", (object)infoIndex);
            }
            output.WriteText(">>\nstartxref\n");
            output.WriteInt(xref);
            output.WriteText("\n%%EOF");
            return true;
        }

        /// <summary>
        /// Turns the current content into a form XObject and returns its /X index. The bounding box
        /// lists (width, -height) and (0, 0), which covers the canvas in flipped coordinates, and
        /// the resources point at object 1, which WriteDocument fills in last. The recorded
        /// operators are left in place; callers that replace the content clear it themselves.
        /// </summary>
        private int BuildContentXObject()
        {
            int resources = 1;
            PdfCanvas.ContentBuilder content = new PdfCanvas.ContentBuilder();
            this.WriteContent(content);
            PdfCanvas.ContentBuilder dictionary = new PdfCanvas.ContentBuilder();
            dictionary.Clear().AppendToken("/Subtype/Form").AppendToken("/Resources").AppendReference(resources).AppendToken("/Group<</S/Transparency/CS/DeviceRGB/I true>>").AppendToken("/BBox[").AppendRounded(this.MapX((double)this.width)).AppendRounded(this.MapY((double)this.height)).AppendRounded(this.MapX(0.0)).AppendRounded(this.MapY(0.0)).AppendCharToken(']');
            return this.AddXObject(dictionary.ToString(), Encoding.UTF8.GetBytes(content.ToString()));
        }

        /// <summary>
        /// Writes the content stream: a pending polyline is flushed, line width is set to 1, and
        /// every operator follows. An open clip gets its closing "Q" only in the output, while the
        /// canvas stays clipped, so later drawing still falls under the same clip.
        /// </summary>
        private void WriteContent(PdfCanvas.ContentBuilder output)
        {
            this.FlushPolyline();
            output.AppendToken("").AppendRounded(this.ScaleX(1.0)).AppendCharToken('w');
            // Summing the operator lengths lets the builder reserve capacity once before
            // appending.
            int length = 0;
            foreach (string op in this.contentOps)
            {
                length += op.Length;
            }
            output.EnsureCapacity(length + 100);
            foreach (string op in this.contentOps)
            {
                output.AppendToken(op);
            }
            if (this.isClipped)
            {
                output.AppendToken("Q");
            }
        }

        internal void EmptyHook(string text)
        {
        }

        /// <summary>
        /// Strokes a line between pixel centres by adding 0.5 to each coordinate. For lines thicker
        /// than 1 that are horizontal or vertical, each end is pushed out by half a pixel and butt
        /// caps are set, so thickness 3 from x 10 to 20 is stroked from 10 to 21.
        /// </summary>
        internal void DrawLine(double x1, double y1, double x2, double y2, int color, int thickness)
        {
            x1 += 0.5;
            y1 += 0.5;
            x2 += 0.5;
            y2 += 0.5;
            StringBuilder ops = new StringBuilder();
            if (thickness > 1)
            {
                if (y1 == y2)
                {
                    double extend = x1 <= x2 ? 0.5 : -0.5;
                    x1 -= extend;
                    x2 += extend;
                    ops.Append("0 J ");
                }
                else if (x1 == x2)
                {
                    double extend = y1 <= y2 ? 0.5 : -0.5;
                    y1 -= extend;
                    y2 += extend;
                    ops.Append("0 J ");
                }
            }
            ops.AppendFormat(CultureInfo.InvariantCulture, "{4} w {0} {1} m {2} {3} l ", new object[] { this.MapX(x1), this.MapY(y1), this.MapX(x2), this.MapY(y2), this.ScaleX((double)thickness) });
            // Fill -16777216 means no fill, so BuildPaintOp produces a stroke only.
            this.AppendOp(this.BuildPaintOp(ops.ToString(), color, -16777216));
        }

        internal void EmptyReset()
        {
        }

        internal void DrawEmptyLine(double x1, double y1, double x2, double y2, int color)
        {
        }

        /// <summary>
        /// Buffers one segment into the current polyline instead of emitting it. A new polyline
        /// starts when color or thickness changes or when the segment does not begin where the last
        /// one ended. Only the start point is stored; the end goes to lastX/lastY.
        /// </summary>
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

        /// <summary>
        /// Emits the buffered polyline as one stroked path; with fewer than two stored values there
        /// is nothing to emit. If the last end point equals the first start point, the path is
        /// closed with "h"; otherwise a final lineto reaches lastX/lastY.
        /// </summary>
        private void FlushPolyline()
        {
            if (this.polylinePoints.Count <= 1)
            {
                return;
            }
            bool closed = this.lastX == this.polylinePoints[0] && this.lastY == this.polylinePoints[1];
            StringBuilder ops = new StringBuilder(1024);
            ops.AppendFormat(CultureInfo.InvariantCulture, "{0} w ", new object[] { this.ScaleX((double)this.lineWidth) });
            for (int i = 0; i < this.polylinePoints.Count; i += 2)
            {
                ops.AppendFormat(CultureInfo.InvariantCulture, i == 0 ? "{0} {1} m " : "{0} {1} l ", new object[] { this.MapX(this.polylinePoints[i]), this.MapY(this.polylinePoints[i + 1]) });
            }
            if (closed)
            {
                ops.Append("h ");
            }
            else
            {
                ops.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} l ", new object[] { this.MapX(this.lastX), this.MapY(this.lastY) });
            }
            // The buffer must be cleared before AppendOp, because AppendOp calls FlushPolyline
            // again and would otherwise emit the same points twice.
            this.polylinePoints.Clear();
            this.AppendOp(this.BuildPaintOp(ops.ToString(), this.lineColor, -16777216));
        }

        /// <summary>
        /// Draws a rectangle with optional rounded corners, per-side edge colors and a fill. When
        /// all four edges share a color, one path is painted; otherwise each side is a separate
        /// segment and each rounded corner blends its two neighbouring edge colors through a
        /// gradient paint.
        /// </summary>
        internal void DrawRectBorder(double x1, double y1, double x2, double y2, int topLeft, int topRight, int bottomRight, int bottomLeft, int leftColor, int topColor, int rightColor, int bottomColor, int fillColor)
        {
            x1 += 0.5;
            y1 += 0.5;
            x2 += 0.5;
            y2 += 0.5;
            bool uniformEdge = leftColor == topColor && topColor == rightColor && rightColor == bottomColor;
            // Example with x1 10 and x2 20: when edge and fill are the same color, the path runs
            // from 10 to 21 and is only filled. When there is no edge, the fill runs from 11 to
            // 20, and a range that becomes empty draws nothing. A distinct edge is painted along
            // 10.5 to 20.5.
            if (uniformEdge)
            {
                if (fillColor == leftColor)
                {
                    x1 -= 0.5;
                    y1 -= 0.5;
                    x2 += 0.5;
                    y2 += 0.5;
                    int none = -16777216;
                    bottomColor = none;
                    rightColor = none;
                    topColor = none;
                    leftColor = none;
                }
                else if (leftColor == -16777216)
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
            }
            if (uniformEdge)
            {
                // When both edge and fill are -16777216, nothing is drawn.
                if (leftColor != -16777216 || fillColor != -16777216)
                {
                    PdfCanvas.ContentBuilder path = new PdfCanvas.ContentBuilder();
                    this.AppendRoundRectPath(path, x1, y1, x2, y2, topLeft, topRight, bottomRight, bottomLeft);
                    this.AppendOp(this.BuildPaintOp(path.ToString(), leftColor, fillColor));
                    return;
                }
            }
            else
            {
                // Takes back the 0.5 because PathBuilder adds it again to every segment.
                x1 -= 0.5;
                y1 -= 0.5;
                x2 -= 0.5;
                y2 -= 0.5;
                // cornerColor carries over between corners. The top-right and bottom-left corners
                // reuse the previous corner's paint when the radii and the left and right colors
                // match, since that gradient spans the same y range.
                int cornerColor = 0;
                PdfCanvas.PathBuilder path = new PdfCanvas.PathBuilder();
                path.AddLineSegment(x1, y2 - bottomLeft, x1, y1 + topLeft, leftColor, true);
                if (topLeft > 0)
                {
                    // Corner gradients run vertically over the corner height, here from topColor
                    // at y1 to leftColor at y1 + topLeft. Ids -65552 to -65555 keep the four
                    // corners from replacing one another before DrawPath reads them.
                    cornerColor = topColor == leftColor ? leftColor : this.AddTwoColorGradient(-65552, 0.0, y1, 0.0, y1 + topLeft, topColor, leftColor, false);
                    path.AddCurveSegment(x1 + topLeft, y1 + topLeft, topLeft, topLeft, x1, y1 + topLeft, x1 + topLeft, y1, cornerColor);
                }
                path.AddLineSegment(x1 + topLeft, y1, x2 - topRight, y1, topColor, true);
                if (topRight > 0)
                {
                    if (topLeft != topRight || leftColor != rightColor)
                    {
                        cornerColor = topColor == rightColor ? topColor : this.AddTwoColorGradient(-65553, 0.0, y1, 0.0, y1 + topRight, topColor, rightColor, false);
                    }
                    path.AddCurveSegment(x2 - topRight, y1 + topRight, topRight, topRight, x2 - topRight, y1, x2, y1 + topRight, cornerColor);
                }
                path.AddLineSegment(x2, y1 + topRight, x2, y2 - bottomRight, rightColor, true);
                if (bottomRight > 0)
                {
                    cornerColor = rightColor == bottomColor ? rightColor : this.AddTwoColorGradient(-65554, 0.0, y2, 0.0, y2 - bottomRight, bottomColor, rightColor, false);
                    path.AddCurveSegment(x2 - bottomRight, y2 - bottomRight, bottomRight, bottomRight, x2, y2 - bottomRight, x2 - bottomRight, y2, cornerColor);
                }
                path.AddLineSegment(x2 - bottomRight, y2, x1 + bottomLeft, y2, bottomColor, true);
                if (bottomLeft > 0)
                {
                    if (bottomRight != bottomLeft || leftColor != rightColor)
                    {
                        cornerColor = leftColor == bottomColor ? leftColor : this.AddTwoColorGradient(-65555, 0.0, y2, 0.0, y2 - bottomLeft, bottomColor, leftColor, false);
                    }
                    path.AddCurveSegment(x1 + bottomLeft, y2 - bottomLeft, bottomLeft, bottomLeft, x1 + bottomLeft, y2, x1, y2 - bottomLeft, cornerColor);
                }
                // mergeEdge is true, so when every side has the fill color the path is filled
                // without a separate stroke.
                path.DrawPath(this, fillColor, true, false);
            }
        }

        /// <summary>
        /// Writes a closed rectangle path with optional quarter-circle corners into output. The 0.5
        /// subtracted here is added back by PathBuilder, so the coordinates are used as given; the
        /// segment color is only a placeholder because just the path text is taken.
        /// </summary>
        private void AppendRoundRectPath(PdfCanvas.ContentBuilder output, double x1, double y1, double x2, double y2, int topLeft, int topRight, int bottomRight, int bottomLeft)
        {
            x1 -= 0.5;
            x2 -= 0.5;
            y1 -= 0.5;
            y2 -= 0.5;
            PdfCanvas.PathBuilder path = new PdfCanvas.PathBuilder();
            path.AddLineSegment(x1, y2 - bottomLeft, x1, y1 + topLeft, 16777215, true);
            if (topLeft > 0)
            {
                path.AddCurveSegment(x1 + topLeft, y1 + topLeft, topLeft, topLeft, x1, y1 + topLeft, x1 + topLeft, y1, 16777215);
            }
            path.AddLineSegment(x1 + topLeft, y1, x2 - topRight, y1, 16777215, true);
            if (topRight > 0)
            {
                path.AddCurveSegment(x2 - topRight, y1 + topRight, topRight, topRight, x2 - topRight, y1, x2, y1 + topRight, 16777215);
            }
            path.AddLineSegment(x2, y1 + topRight, x2, y2 - bottomRight, 16777215, true);
            if (bottomRight > 0)
            {
                path.AddCurveSegment(x2 - bottomRight, y2 - bottomRight, bottomRight, bottomRight, x2, y2 - bottomRight, x2 - bottomRight, y2, 16777215);
            }
            path.AddLineSegment(x2 - bottomRight, y2, x1 + bottomLeft, y2, 16777215, true);
            if (bottomLeft > 0)
            {
                path.AddCurveSegment(x1 + bottomLeft, y2 - bottomLeft, bottomLeft, bottomLeft, x1 + bottomLeft, y2, x1, y2 - bottomLeft, 16777215);
            }
            path.WritePath(this, output, true);
        }

        /// <summary>
        /// Splits runs[start..end) into groups that share color, font object, offset and baseline,
        /// and draws each group with DrawTextRun. A run's PaddingLeft serves as its color, with -1
        /// meaning defaultColor. A run without a glyph sets the group color to -16777216, so that
        /// group is not drawn.
        /// </summary>
        internal void DrawTextRuns(List<TextRun> runs, int start, int end, int x, int y, int defaultColor)
        {
            int runStart = 0;
            double offset = 0.0;
            double baseline = 0.0;
            int color = -16777216;
            Font font = null;
            for (int i = start; i < end; i++)
            {
                TextRun run = runs[i];
                int runColor = run.PaddingLeft == -1 ? defaultColor : run.PaddingLeft;
                if (color != runColor || run.CurrentGlyph == null || (object)font != (object)run.CurrentGlyph.FontFace || offset != run.Offset || baseline != run.Y + run.Limit)
                {
                    if (color != -16777216)
                    {
                        this.DrawTextRun(runs, runStart, i, x, y, color);
                    }
                    runStart = i;
                    offset = run.Offset;
                    baseline = run.Y + run.Limit;
                    color = run.CurrentGlyph == null ? -16777216 : runColor;
                    font = run.CurrentGlyph == null ? null : run.CurrentGlyph.FontFace;
                }
            }
            if (runStart < end && color != -16777216)
            {
                this.DrawTextRun(runs, runStart, end, x, y, color);
            }
        }

        /// <summary>
        /// Emits one text object for runs that share a font. The font comes from the first run with
        /// a glyph and the position from the first run. Glyph codes go into one hex string inside a
        /// TJ array, with width corrections inserted between runs.
        /// </summary>
        internal void DrawTextRun(List<TextRun> runs, int start, int end, int x, int y, int color)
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
            // The family name is read with language 1033. Bold adds 1 and italic adds 2 to style,
            // so bold italic is 3.
            string family = font.FontFamily.GetName(1033);
            int style = (font.Italic ? 2 : 0) + (font.Bold ? 1 : 0);
            PdfCanvas.PdfFontBase pdfFont = this.GetFont(family, style);
            PdfCanvas.ContentBuilder text = new PdfCanvas.ContentBuilder();
            TextRun first = runs[start];
            x += (int)MathUtil.Round(first.X + first.Offset);
            y -= (int)MathUtil.Round(first.Y + first.Limit);
            // The text matrix "1 0 k 1 x y Tm" slants glyphs by k = 0.25 when IsSymbolic is true.
            // When IsItalic is true, render mode 2 fills and strokes the glyphs.
            text.AppendToken("BT").AppendToken("1 0").AppendNumber(pdfFont.IsSymbolic() ? 0.25 : 0.0).AppendCharToken('1').AppendNumber(this.MapX((double)x)).AppendNumber(this.MapY((double)y)).AppendToken("Tm").AppendToken(pdfFont.IsItalic() ? "2 Tr" : "").AppendToken("/F" + pdfFont.GetId().ToString()).AppendNumber((double)font.Size).AppendToken("Tf").AppendText("[<");
            // Converts a pixel length at this font size into thousandths of an em, the unit of
            // glyph widths and TJ adjustments.
            double scale = 1000.0 / Math.Max(1f, font.Size);
            for (int i = start; i < end; i++)
            {
                TextRun run = runs[i];
                string str = run.Text;
                // Text whose first character lies in 1424..2303 is shaped with
                // GlyphShapes.ShapeArabic, reversed into display order, and any characters that
                // shaping left as 65535 are dropped.
                if (MathUtil.IsBetween(1424, (int)str[0], 2303))
                {
                    char[] chars = str.ToCharArray();
                    GlyphShapes.ShapeArabic(chars, 0, chars.Length);
                    Array.Reverse(chars);
                    int count = 0;
                    for (int j = 0; j < chars.Length; j++)
                    {
                        if (chars[j] != 65535)
                        {
                            chars[count++] = chars[j];
                        }
                    }
                    str = new string(chars, 0, count);
                }
                int advance = 0;
                // Measurement for a run stops once a glyph width is unknown, which is signalled by
                // a value at or below -1073741823.
                bool measure = this.preciseTextLength;
                for (int j = 0; j < str.Length; j++)
                {
                    int glyph = pdfFont.AppendGlyph(text, str[j]);
                    if (measure)
                    {
                        int glyphWidth = pdfFont.GetGlyphWidth(glyph);
                        if (glyphWidth <= -1073741823)
                        {
                            measure = false;
                        }
                        else
                        {
                            advance += glyphWidth;
                        }
                    }
                }
                if (measure)
                {
                    // Writes the difference between summed glyph advances and the run's expected
                    // width, both in thousandths of an em, between hex strings; a positive TJ
                    // number pulls the following text left. Example: size 10 and
                    // CurrentGlyph.FontSize 50 give 5000; a glyph sum of 5120 inserts 120.
                    // Differences within ±10 are skipped.
                    int adjust = (int)MathUtil.Round(advance - run.CurrentGlyph.FontSize * scale);
                    if (adjust < -10 || adjust > 10)
                    {
                        text.AppendCharToken('>').AppendIntToken(adjust).AppendChar('<');
                    }
                }
            }
            text.AppendToken(">]").AppendToken("TJ").AppendToken("ET");
            // Render mode 2 needs a stroke color, so for IsItalic fonts the color is also passed
            // as the edge; otherwise only the fill is set. The string ends in "ET ", which stops
            // the painting code from adding a path operator.
            this.AppendOp(this.BuildPaintOp(text.ToString(), pdfFont.IsItalic() ? color : -16777216, color));
        }

        /// <summary>
        /// Returns the root canvas's font for a family and style, creating it once per
        /// "family:style" key. A relative file found by FontMapProvider is tried in each FontCache
        /// folder and then as given; the first that loads wins, and errors in a folder are skipped.
        /// If nothing loads, a StandardFont is used and cached as well, so the search is not
        /// repeated for that key.
        /// </summary>
        private PdfCanvas.PdfFontBase GetFont(string family, int style)
        {
            if (this.parent != null)
            {
                return this.parent.GetFont(family, style);
            }
            string key = family + ":" + style.ToString();
            PdfCanvas.PdfFontBase font = null;
            if (this.fonts.TryGetValue(key, out font))
            {
                return font;
            }
            string fileName;
            int fontIndex;
            int flags;
            if (FontMapProvider.FindFontFile(family, style, out fileName, out fontIndex, out flags))
            {
                if (!Path.IsPathRooted(fileName))
                {
                    foreach (string folder in FontCache.FontFolders)
                    {
                        try
                        {
                            string path = Path.Combine(folder, fileName);
                            if (File.Exists(path))
                            {
                                font = new PdfCanvas.EmbeddedFont(this.fonts.Count, path, fontIndex, flags);
                                if (((PdfCanvas.EmbeddedFont)font).IsLoaded())
                                {
                                    break;
                                }
                                font = null;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                if (font == null)
                {
                    font = new PdfCanvas.EmbeddedFont(this.fonts.Count, fileName, fontIndex, flags);
                    if (!((PdfCanvas.EmbeddedFont)font).IsLoaded())
                    {
                        font = null;
                    }
                }
            }
            if (font == null)
            {
                font = new PdfCanvas.StandardFont(this.fonts.Count, family, style);
            }
            this.fonts[key] = font;
            return font;
        }

        /// <summary>
        /// Builds a polygon path whose first edge runs from the last vertex to the first, with
        /// every edge in edgeColor, and returns DrawPath's result.
        /// </summary>
        internal long FillPolygon(double[] xs, double[] ys, int edgeColor, int fillColor)
        {
            PdfCanvas.PathBuilder path = new PdfCanvas.PathBuilder();
            double prevX = xs[xs.Length - 1];
            double prevY = ys[xs.Length - 1];
            for (int i = 0; i < xs.Length; i++)
            {
                path.AddLineSegment(prevX, prevY, xs[i], ys[i], edgeColor, false);
                prevX = xs[i];
                prevY = ys[i];
            }
            return path.DrawPath(this, fillColor, false, false);
        }

        /// <summary>
        /// Paints a triangle whose shading value varies linearly from v0, v1 and v2 at its corners.
        /// The plane value = gradientX*x + gradientY*y + gradientOrigin is solved from the
        /// vertices, and nearly collinear vertices (|det| &lt; 0.001) draw nothing. Example:
        /// (0,0,0), (10,0,1) and (0,10,0) give det 100, gradientX 0.1, gradientY 0 and origin 0.
        /// </summary>
        internal void DrawTriangle(double x0, double y0, double v0, double x1, double y1, double v1, double x2, double y2, double v2, int color)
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
            // A flat value needs one fill: with an opacity paint under id -65552 when v0 is not 1,
            // and with the plain color when it is.
            if (Math.Abs(gradientX) < 1e-09 && Math.Abs(gradientY) < 1e-09)
            {
                if (v0 != 1.0)
                {
                    color = this.AddSolidPattern(-65552, color, v0);
                }
                this.FillPolygon(xs, ys, -16777216, color);
                return;
            }
            double normalX = -gradientY;
            double normalY = gradientX;
            double normalOrigin = 0.0;
            // Otherwise the triangle is filled with color and then filled again with the fade
            // gradient mapped through the plane: the gradient gives one matrix row and its
            // perpendicular normal the other. The 256*4096 factor is divided by 4096 in
            // AddTransformPattern, leaving 256.
            this.FillPolygon(xs, ys, -16777216, color);
            this.AddTransformPattern(-65552, this.GetFadePatternId(), gradientX * 256.0 * 4096.0, gradientY * 256.0 * 4096.0, gradientOrigin * 256.0 * 4096.0, normalX * 256.0 * 4096.0, normalY * 256.0 * 4096.0, normalOrigin * 256.0 * 4096.0);
            this.FillPolygon(xs, ys, -16777216, -65552);
        }

        /// <summary>
        /// Registers, the first time only, an axial gradient from x 0 to 2048 with a fixed stop
        /// table under id -65537, and returns that id.
        /// </summary>
        private int GetFadePatternId()
        {
            if (this.FindPaint(-65537) == null)
            {
                int[] stops = new int[] { 0, 0, 32, -16777216, 64, -2130706433, 96, 1442840575, 128, 1090519039, 160, 872415231, 192, 721420287, 224, 620756991, 256, 553648127 };
                this.RegisterPaint(-65537, new PdfCanvas.AxialGradientPaint(this, 0.0, 0.0, 2048.0, 0.0, stops, false));
            }
            return -65537;
        }

        /// <summary>
        /// Each Add*Pattern method registers a paint under the caller's id and returns the id.
        /// Callers then pass it as a color, which BuildPaintOp recognises through FindPaint.
        /// </summary>
        internal int AddSolidPattern(int id, int color, double factor)
        {
            return this.RegisterPaint(id, new PdfCanvas.OpacityPaint(color, factor));
        }

        internal int AddSolidPatternWithMask(int id, int color, int dash)
        {
            return this.RegisterPaint(id, new PdfCanvas.SolidPaint(color, dash));
        }

        /// <summary>
        /// Two stops at positions 0 and 256, the position scale that BuildColorFunction divides
        /// out.
        /// </summary>
        private int AddTwoColorGradient(int id, double x1, double y1, double x2, double y2, int startColor, int endColor, bool periodic)
        {
            return this.AddAxialGradientPattern(id, x1, y1, x2, y2, new int[] { 0, startColor, 256, endColor }, periodic);
        }

        internal int AddAxialGradientPattern(int id, double x1, double y1, double x2, double y2, int[] stops, bool periodic)
        {
            return this.RegisterPaint(id, new PdfCanvas.AxialGradientPaint(this, x1, y1, x2, y2, stops, periodic));
        }

        internal int AddAxialPatternWithAlpha(int id, double x1, double y1, double x2, double y2, int startColor, int endColor, bool periodic)
        {
            return this.AddAxialGradientPattern(id, x1, y1, x2, y2, new int[] { 0, startColor, 256, endColor }, periodic);
        }

        internal int AddTilePattern(int id, int centerX, int centerY, int radiusX, int radiusY, int[] stops, bool periodic)
        {
            return this.RegisterPaint(id, new PdfCanvas.RadialGradientPaint(this, stops, centerX, centerY, radiusX, radiusY, periodic));
        }

        /// <summary>
        /// Renders an angle gradient ring into a square bitmap and tiles it as an image pattern
        /// centred on the given point. Example: radii 20 and 50 give inner radius 16, outer 54, a
        /// 108 by 108 bitmap and pattern origin (x-54, y-54).
        /// </summary>
        internal int AddRadialPatternInt(int id, double centerX, double centerY, double startAngle, double endAngle, double radius1, double radius2, int[] colors)
        {
            int x = (int)Math.Round(centerX);
            int y = (int)Math.Round(centerY);
            int innerRadius = (int)Math.Max(0.0, Math.Min(radius1, radius2) - 4.0);
            int outerRadius = (int)Math.Ceiling(Math.Max(0.0, Math.Max(radius1, radius2) + 4.0));
            int size = outerRadius * 2;
            DrawArea area = new DrawArea();
            area.setSize(size, size, -16777216);
            int gradient = area.angleGradientColor(outerRadius, outerRadius, startAngle, endAngle, radius1, radius2, colors);
            area.DrawBandRing(outerRadius, outerRadius, innerRadius, innerRadius, outerRadius, outerRadius, -16777216, gradient);
            return this.AddStopPattern(id, area.GetLayerPixels(), area.getWidth(), area.getHeight(), x - outerRadius, y - outerRadius);
        }

        /// <summary>
        /// Registers a paint that draws baseColor through the affine map with rows (a b c) and (d e
        /// f), after all six values are divided by 4096.
        /// </summary>
        internal int AddTransformPattern(int id, int baseColor, double a, double b, double c, double d, double e, double f)
        {
            a /= 4096.0;
            b /= 4096.0;
            c /= 4096.0;
            d /= 4096.0;
            e /= 4096.0;
            f /= 4096.0;
            return this.RegisterPaint(id, new PdfCanvas.TransformPattern(this, baseColor, a, b, c, d, e, f));
        }

        internal int AddStopPattern(int id, int[] pixels, int imageWidth, int imageHeight, int x, int y)
        {
            return this.RegisterPaint(id, new PdfCanvas.TilePattern(this, pixels, imageWidth, imageHeight, x, y));
        }

        /// <summary>
        /// Loads image pixels from a file to tile. An unusable image falls back to one pixel of
        /// -16777216.
        /// </summary>
        internal int AddTextPattern(int id, string file, int x, int y)
        {
            int imageWidth;
            int[] pixels = this.options.LoadImagePixels(file, out imageWidth);
            if (MathUtil.ArrayLength(pixels) < imageWidth || imageWidth <= 0)
            {
                pixels = new int[] { -16777216 };
                imageWidth = 1;
            }
            return this.AddStopPattern(id, pixels, imageWidth, pixels.Length / imageWidth, x, y);
        }

        /// <summary>
        /// Turns an angle in degrees and a length into a linear gradient end point at (x +
        /// length*256*sin, y + length*256*cos), so angle 0 runs along +y and 90 along +x.
        /// </summary>
        internal int AddAngledGradientPattern(int id, int[] stops, int baseColor, double angle, double length, double x, double y, bool periodic)
        {
            angle = MathUtil.toRadians(angle);
            return this.AddLinearGradientPattern(id, stops, baseColor, x, y, x + length * 256.0 * Math.Sin(angle), y + length * 256.0 * Math.Cos(angle), periodic);
        }

        internal int AddLinearGradientPattern(int id, int[] stops, int baseColor, double x1, double y1, double x2, double y2, bool periodic)
        {
            return this.RegisterPaint(id, new PdfCanvas.StopGradientPaint(this, stops, baseColor, x1, y1, x2, y2, periodic));
        }

        private int AddStopGradientPattern(int id, int[] functions, int baseColor, double x1, double y1, double x2, double y2, bool periodic)
        {
            return this.RegisterPaint(id, new PdfCanvas.StopGradientPaint(functions, baseColor, x1, y1, x2, y2, periodic));
        }

        internal int AddRadialStopPattern(int id, int[] stops, int baseColor, int centerX, int centerY, int radiusX, int radiusY)
        {
            return this.RegisterPaint(id, new PdfCanvas.RadialStopPaint(this, stops, baseColor, centerX, centerY, radiusX, radiusY));
        }

        internal int AddOpacityPattern(int id, int color, int reserved)
        {
            return this.RegisterPaint(id, new PdfCanvas.PatternPaint(color, reserved));
        }

        /// <summary>
        /// Registers a paint that splits each shape at position: firstColor beyond it and
        /// secondColor before it, horizontally or vertically.
        /// </summary>
        internal int AddClipPattern(int id, bool horizontal, int position, int firstColor, int secondColor)
        {
            return this.RegisterPaint(id, new PdfCanvas.ClipPaint(horizontal, position, firstColor, secondColor));
        }

        /// <summary>
        /// Appends the paint and points id at it. A repeated id is redirected to the new entry; the
        /// older entry stays in the list, and operators already built with it are unchanged.
        /// </summary>
        private int RegisterPaint(int id, PdfCanvas.PaintStyle paint)
        {
            this.paintIndex[id] = this.paints.Count;
            this.paints.Add(paint);
            return id;
        }

        /// <summary>
        /// Returns the paint for a color value, or null if the value is not a paint id. A value
        /// passes only if its top 16 bits are 0xFFFE: -65537 and -65552 pass, while ordinary ARGB
        /// values such as -16777216 do not. An id not registered here is looked up in the parent
        /// when this canvas is sealed.
        /// </summary>
        private PdfCanvas.PaintStyle FindPaint(int color)
        {
            if ((color & 4294901760L) != 4294836224L)
            {
                return null;
            }
            int index;
            if (this.paintIndex.TryGetValue(color, out index))
            {
                return this.paints[index];
            }
            if (this.isSealed && this.parent != null)
            {
                return this.parent.FindPaint(color);
            }
            return null;
        }

        /// <summary>
        /// Turns a path or text object plus edge and fill colors into painting operators. Plain
        /// colors go straight to AppendSolidPaint. If either color is a paint id, fillPass and
        /// strokePass drive one or two passes: the fill pass also strokes when edge equals fill,
        /// and otherwise a separate stroke pass follows for an edge that is not -16777216.
        /// </summary>
        private string BuildPaintOp(string path, int edgeColor, int fillColor)
        {
            StringBuilder ops = new StringBuilder();
            if (this.FindPaint(fillColor) == null && this.FindPaint(edgeColor) == null)
            {
                this.AppendSolidPaint(ops, path, fillColor, edgeColor, 0);
            }
            else
            {
                this.dashPattern = 0;
                this.fillPass = fillColor != -16777216;
                this.strokePass = edgeColor == fillColor;
                if (this.fillPass)
                {
                    this.ApplyColor(ops, path, fillColor, (string)null, 0);
                }
                if (!this.strokePass && edgeColor != -16777216)
                {
                    this.fillPass = false;
                    this.strokePass = true;
                    this.ApplyColor(ops, path, edgeColor, (string)null, 0);
                }
            }
            return ops.ToString();
        }

        /// <summary>
        /// Paints one color in the current pass. The first nonzero dash seen since BuildPaintOp
        /// began is kept. Paint ids go to their PaintStyle together with the optional matrix; plain
        /// colors paint the fill and/or stroke that fillPass and strokePass select.
        /// </summary>
        private void ApplyColor(StringBuilder ops, string path, int color, string matrix, int dash)
        {
            if (this.dashPattern == 0 && dash != 0)
            {
                this.dashPattern = dash;
            }
            PdfCanvas.PaintStyle paint = this.FindPaint(color);
            if (paint != null)
            {
                paint.ApplyPaint(this, ops, path, matrix);
                return;
            }
            int fill = this.fillPass ? color : -16777216;
            int stroke = this.strokePass ? color : -16777216;
            this.AppendSolidPaint(ops, path, fill, stroke, this.dashPattern);
        }

        /// <summary>
        /// Paints pattern n in the current pass, with -1 marking a side that is not painted.
        /// </summary>
        private void ApplyPattern(StringBuilder ops, string path, int pattern)
        {
            this.AppendPatternPaint(ops, path, this.fillPass ? pattern : -1, this.strokePass ? pattern : -1, this.dashPattern);
        }

        /// <summary>
        /// Emits "q color path operator Q" for plain colors; a top byte of 255 means that side is
        /// not painted, and two 255s emit nothing. Two different partial transparencies are split
        /// into a fill op followed by a stroke op. The operator is S for stroke only, f* (even-odd
        /// fill) for fill only and B* for both, and text ending in "ET " gets none.
        /// </summary>
        private void AppendSolidPaint(StringBuilder ops, string path, int fillColor, int strokeColor, int dash)
        {
            int fillAlpha = fillColor >> 24 & 255;
            int strokeAlpha = strokeColor >> 24 & 255;
            if (fillAlpha == strokeAlpha && fillAlpha == 255)
            {
                return;
            }
            if (fillAlpha != strokeAlpha && MathUtil.IsBetween(1, fillAlpha, 254) && MathUtil.IsBetween(1, strokeAlpha, 254))
            {
                this.AppendSolidPaint(ops, path, fillColor, -16777216, dash);
                this.AppendSolidPaint(ops, path, -16777216, strokeColor, dash);
                return;
            }
            ops.Append("q ");
            if (255 != fillAlpha)
            {
                this.AppendRgbColor(ops, fillColor, false);
            }
            if (255 != strokeAlpha)
            {
                this.AppendRgbColor(ops, strokeColor, true);
                if (dash != 0)
                {
                    this.AppendDashPattern(ops, dash);
                }
            }
            ops.Append(path);
            int last = path.Length - 1;
            if (last < 2 || path[last] != ' ' || path[last - 1] != 'T' || path[last - 2] != 'E')
            {
                if (fillAlpha == 255)
                {
                    ops.Append("S ");
                }
                else if (strokeAlpha == 255)
                {
                    ops.Append("f* ");
                }
                else
                {
                    ops.Append("B* ");
                }
            }
            ops.Append("Q ");
        }

        /// <summary>
        /// Same structure as AppendSolidPaint, but it selects /Pn pattern colors, with -1 meaning
        /// that side is not painted.
        /// </summary>
        private void AppendPatternPaint(StringBuilder ops, string path, int fillPattern, int strokePattern, int dash)
        {
            if (fillPattern == -1 && strokePattern == -1)
            {
                return;
            }
            ops.Append("q ");
            if (-1 != fillPattern)
            {
                AppendPatternColor(ops, fillPattern, false);
            }
            if (-1 != strokePattern)
            {
                AppendPatternColor(ops, strokePattern, true);
                if (dash != 0)
                {
                    this.AppendDashPattern(ops, dash);
                }
            }
            ops.Append(path);
            int last = path.Length - 1;
            if (last < 2 || path[last] != ' ' || path[last - 1] != 'T' || path[last - 2] != 'E')
            {
                if (fillPattern == -1)
                {
                    ops.Append("S ");
                }
                else if (strokePattern == -1)
                {
                    ops.Append("f* ");
                }
                else
                {
                    ops.Append("B* ");
                }
            }
            ops.Append("Q ");
        }

        /// <summary>
        /// Writes RGB components as fractions of 255 with rg or RG. For example, 0x80FF8000 gives
        /// red 1, green about 0.502, blue 0, and an alpha state for transparency 128 on that side
        /// only.
        /// </summary>
        private void AppendRgbColor(StringBuilder ops, int color, bool stroke)
        {
            double red = (color >> 16 & 255) / 255.0;
            double green = (color >> 8 & 255) / 255.0;
            double blue = (color & 255) / 255.0;
            string op = stroke ? "RG" : "rg";
            ops.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2} {3} ", new object[] { red, green, blue, op });
            int transparency = color >> 24 & 255;
            if (transparency != 0)
            {
                ops.Append(this.GetAlphaState(transparency, !stroke, stroke));
            }
        }

        /// <summary>
        /// Selects the Pattern color space and pattern /Pn for the fill (cs/scn) or the stroke
        /// (CS/SCN).
        /// </summary>
        private static void AppendPatternColor(StringBuilder ops, int pattern, bool stroke)
        {
            ops.AppendFormat("/Pattern {0}/P{1} {2} ", (object)(stroke ? "CS" : "cs"), (object)pattern, (object)(stroke ? "SCN" : "scn"));
        }

        /// <summary>
        /// Unpacks the four bytes dash1 gap1 dash2 gap2 into a dash array with butt caps. If any
        /// byte is zero, the two pairs merge into one: 0x05030000 becomes "[5 3] 0 d", while
        /// 0x04020102 stays "[4 2 1 2] 0 d". A zero dash or gap after merging leaves the line
        /// solid.
        /// </summary>
        private void AppendDashPattern(StringBuilder ops, int dash)
        {
            int dash1 = dash >> 24 & 255;
            int gap1 = dash >> 16 & 255;
            int dash2 = dash >> 8 & 255;
            int gap2 = dash & 255;
            if (dash1 == 0 || gap1 == 0 || dash2 == 0 || gap2 == 0)
            {
                dash2 += dash1;
                gap2 += gap1;
                dash1 = 0;
                gap1 = 0;
            }
            if (gap2 == 0 || dash2 == 0)
            {
                return;
            }
            ops.Append("0 J [");
            if (dash1 != 0 && gap1 != 0)
            {
                ops.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} ", new object[] { this.ScaleX((double)dash1), this.ScaleX((double)gap1) });
            }
            ops.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}] 0 d ", new object[] { this.ScaleX((double)dash2), this.ScaleX((double)gap2) });
        }

        /// <summary>
        /// StandardFont.AppendGlyph turns a character found at index i of this table into byte code
        /// 128 + i.
        /// </summary>
        private static int[] winAnsiCodes = new int[] { 8364, 8226, 8218, 402, 8222, 8230, 8224, 8225, 710, 8240, 352, 8249, 338, 8226, 381, 8226, 8226, 8216, 8217, 8220, 8221, 8226, 8211, 8212, 732, 8482, 353, 8250, 339, 8226, 382, 376 };
        /// <summary>
        /// Counter behind NextInstanceId, guarded by the type lock.
        /// </summary>
        private static long instanceCounter = 0L;

        /// <summary>
        /// Writes text as UTF-8 and raw bytes to the target stream, and reports positions that
        /// become xref offsets; positions are truncated to int.
        /// </summary>
        private class PdfOutput
        {
            private Stream stream;
            internal PdfOutput(Stream stream)
            {
                this.stream = stream;
            }

            internal void WriteText(string text)
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                this.stream.Write(bytes, 0, bytes.Length);
            }

            internal void WriteFormatted(string format, object arg0)
            {
                this.WriteText(string.Format(CultureInfo.InvariantCulture, format, new object[] { arg0 }));
            }

            internal void WriteFormattedTwo(string format, object arg0, object arg1)
            {
                this.WriteText(string.Format(CultureInfo.InvariantCulture, format, new object[] { arg0, arg1 }));
            }

            internal void WriteFormattedThree(string format, object arg0, object arg1, object arg2)
            {
                this.WriteText(string.Format(CultureInfo.InvariantCulture, format, new object[] { arg0, arg1, arg2 }));
            }

            internal void WriteFormattedArray(string format, object[] args)
            {
                this.WriteText(string.Format(CultureInfo.InvariantCulture, format, args));
            }

            internal void WriteBytesRange(byte[] data, int offset, int count)
            {
                this.stream.Write(data, offset, count);
            }

            internal void WriteBytes(byte[] data)
            {
                this.stream.Write(data, 0, data.Length);
            }

            internal void WriteInt(int value)
            {
                this.WriteText(value.ToString());
            }

            internal int GetPosition()
            {
                return (int)this.stream.Position;
            }
        }

        /// <summary>
        /// Fluent builder for content and dictionary text. The *Token methods add a trailing space
        /// so tokens never run together, while AppendChar and AppendText add none.
        /// </summary>
        internal class ContentBuilder
        {
            private StringBuilder buffer = new StringBuilder(1024);
            internal ContentBuilder()
            {
            }

            internal PdfCanvas.ContentBuilder Clear()
            {
                this.buffer.Remove(0, this.buffer.Length);
                return this;
            }

            internal void EnsureCapacity(int extra)
            {
                this.buffer.EnsureCapacity(extra + this.buffer.Length);
            }

            internal PdfCanvas.ContentBuilder AppendCharToken(char c)
            {
                this.buffer.Append(c).Append(' ');
                return this;
            }

            internal PdfCanvas.ContentBuilder AppendChar(char c)
            {
                this.buffer.Append(c);
                return this;
            }

            internal PdfCanvas.ContentBuilder AppendToken(string text)
            {
                this.buffer.Append(text).Append(' ');
                return this;
            }

            internal PdfCanvas.ContentBuilder AppendText(string text)
            {
                this.buffer.Append(text);
                return this;
            }

            internal PdfCanvas.ContentBuilder AppendIntToken(int value)
            {
                this.buffer.Append(value).Append(' ');
                return this;
            }

            /// <summary>
            /// Chooses a digit count by magnitude and passes it with the value to MathUtil.a: 10
            /// digits below 1e10, 15 below 1e15, and about log10 + 1 above that. Magnitudes from
            /// 1e-10 to 1e-4 go to MathUtil.b with 10, and anything smaller, including 0, is
            /// written as "0".
            /// </summary>
            internal PdfCanvas.ContentBuilder AppendNumber(double value)
            {
                double magnitude = Math.Abs(value);
                if (magnitude >= 0.0001)
                {
                    if (magnitude < 10000000000.0)
                    {
                        return this.AppendFormatted(value, 10);
                    }
                    if (magnitude < 1E+15)
                    {
                        return this.AppendFormatted(value, 15);
                    }
                    return this.AppendFormatted(value, (int)MathUtil.Round(Math.Log10(value)) + 1);
                }
                else
                {
                    if (magnitude >= 1E-10)
                    {
                        return this.AppendToken(MathUtil.b(value, 10));
                    }
                    return this.AppendCharToken('0');
                }
            }

            private PdfCanvas.ContentBuilder AppendFormatted(double value, int digits)
            {
                return this.AppendToken(MathUtil.a(value, digits));
            }

            internal PdfCanvas.ContentBuilder AppendReference(int objectIndex)
            {
                return this.AppendIntToken(objectIndex).AppendToken("0 R");
            }

            internal PdfCanvas.ContentBuilder AppendInt(int value)
            {
                return this.AppendIntToken(value);
            }

            /// <summary>
            /// Rounds to three decimals before formatting, so 12.34567 is written as 12.346.
            /// </summary>
            internal PdfCanvas.ContentBuilder AppendRounded(double value)
            {
                return this.AppendNumber(Math.Round(value, 3));
            }

            public override string ToString()
            {
                return this.buffer.ToString();
            }
        }

        /// <summary>
        /// A dictionary with optional stream data. Data longer than 30 bytes is deflated, and the
        /// packed form is kept only when it is smaller, so FlateDecode appears only for data that
        /// shrank; if compression throws, the raw bytes are kept.
        /// </summary>
        private class PdfStreamObject
        {
            private string dictionary;
            private byte[] data;
            private bool compressed;
            private PdfStreamObject(string dictionary, byte[] data, bool compressed)
            {
                this.Initialize(dictionary, data, compressed);
            }

            internal PdfStreamObject(string dictionary, byte[] data)
            {
                this.Initialize(dictionary, data, false);
            }

            private void Initialize(string dictionary, byte[] data, bool compressed)
            {
                this.dictionary = ((dictionary != null) ? dictionary : "");
                this.compressed = compressed;
                if (MathUtil.ArrayLength(data) > 30 && !this.compressed)
                {
                    try
                    {
                        // The buffer starts at about 105% of the input length.
                        MemoryStream memoryStream = new MemoryStream((data.Length + 1) * 105 / 100);
                        DeflaterOutputStream deflater = new DeflaterOutputStream(memoryStream);
                        deflater.Write(data, 0, data.Length);
                        deflater.Finish();
                        byte[] packed = memoryStream.ToArray();
                        // The assignment inside the condition records whether the packed form won.
                        if (this.compressed = (packed.Length < data.Length))
                        {
                            data = packed;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                this.data = data;
            }

            /// <summary>
            /// Writes "&lt;&lt;dictionary /Length n&gt;&gt;" and, when there is data, a "stream ...
            /// endstream" section. An object without data is written as the bare dictionary.
            /// </summary>
            internal void WriteTo(PdfCanvas.PdfOutput output)
            {
                output.WriteText("<<");
                output.WriteText(this.dictionary);
                if (MathUtil.ArrayLength(this.data) > 0)
                {
                    if (this.compressed)
                    {
                        output.WriteText("/Filter/FlateDecode");
                    }
                    output.WriteText("/Length ");
                    output.WriteInt(this.data.Length);
                }
                output.WriteText(">>\n");
                if (MathUtil.ArrayLength(this.data) > 0)
                {
                    output.WriteText("stream\n");
                    output.WriteBytes(this.data);
                    output.WriteText("\nendstream\n");
                }
            }

            private bool IsNameChar(char c)
            {
                if ((c < 'A' || c > 'Z') && (c < 'a' || c > 'z') && (c < '0' || c > '9'))
                {
                    return c == '_';
                }
                return true;
            }
        }

        /// <summary>
        /// Common font interface: GetId gives the /Fn number, AppendGlyph writes a character's hex
        /// code and returns its glyph, and WriteFontObject emits the font objects when the document
        /// is written.
        /// </summary>
        private abstract class PdfFontBase
        {
            internal abstract int GetId();
            internal abstract int AppendGlyph(PdfCanvas.ContentBuilder output, char c);

            internal abstract int WriteFontObject(PdfCanvas canvas);

            internal virtual bool IsSymbolic()
            {
                return false;
            }

            internal virtual bool IsItalic()
            {
                return false;
            }

            /// <summary>
            /// -2147483647 means the width is unknown; DrawTextRun stops measuring when it sees it.
            /// </summary>
            internal virtual int GetGlyphWidth(int glyph)
            {
                return -2147483647;
            }
        }

        /// <summary>
        /// A parsed TrueType font or collection member: raw bytes, the table directory, a
        /// 65536-entry character-to-glyph map and horizontal metrics. A process-wide cache shares
        /// loaded files, and the class writes subset font programs and descriptors for
        /// EmbeddedFont.
        /// </summary>
        internal class TrueTypeFile
        {
            private bool isSymbolFont;
            private DateTime fileDate;
            /// <summary>
            /// Offset of the hmtx table and its count of full metric entries; a count of 0 makes
            /// advances unknown.
            /// </summary>
            private int hmtxOffset;
            private int hMetricCount;
            private int locaOffset;
            /// <summary>
            /// Number of loca entries, 0 until GetGlyphOffset first loads them. shortLoca and
            /// glyfOffset are filled in by the same call.
            /// </summary>
            private int glyphCount;
            private bool shortLoca;
            private int glyfOffset;

            /// <summary>
            /// Lists every cache entry with file date, byte size and timestamps, followed by
            /// totals, all while holding the cache lock.
            /// </summary>
            internal static string BuildCacheReport()
            {
                StringWriter writer = new StringWriter();
                writer.WriteLine("=========== PDF Font File Cache Report ============");
                writer.WriteLine("*** Report date: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                writer.WriteLine("*** Format ==> FontFileName, FontFileDate, CacheSize, CreateDate, LastUsed, LastChecked");
                int count = 0;
                long total = 0L;
                lock (typeof(PdfCanvas.TrueTypeFile.FontCacheEntry))
                {
                    count = PdfCanvas.TrueTypeFile.cache.Keys.Count;
                    foreach (string key in PdfCanvas.TrueTypeFile.cache.Keys)
                    {
                        PdfCanvas.TrueTypeFile.FontCacheEntry entry = PdfCanvas.TrueTypeFile.cache[key];
                        PdfCanvas.TrueTypeFile file = entry.file;
                        int size = (file == null || file.data == null) ? 0 : file.data.Length;
                        DateTime date = (file == null) ? PdfCanvas.TrueTypeFile.DefaultDate : file.fileDate;
                        total += (long)size;
                        writer.WriteLine(string.Concat(new string[]
                        {
                            key,
                            ", ",
                            date.ToString("yyyy-MM-dd HH:mm:ss"),
                            ", ",
                            size.ToString(),
                            ", ",
                            entry.created.ToString("yyyy-MM-dd HH:mm:ss"),
                            ", ",
                            entry.lastUsed.ToString("yyyy-MM-dd HH:mm:ss"),
                            ", ",
                            entry.lastChecked.ToString("yyyy-MM-dd HH:mm:ss")
                        }));
                    }
                }
                writer.WriteLine("*** Total: " + total.ToString() + " bytes in " + count.ToString() + " entries");
                writer.WriteLine("========= PDF Font File Cache Report End ==========");
                return writer.ToString();
            }

            /// <summary>
            /// Keeps the most recently used files that fit within maxSize bytes and drops the rest.
            /// Entries are sorted oldest first and walked from the newest; at the first entry that
            /// exceeds the budget, it and every older entry are removed. Example: budget 10 with
            /// newest sizes 4, 5 and 3 keeps 4 and 5 and drops 3 and everything older.
            /// </summary>
            internal static void TrimCache(long maxSize)
            {
                lock (typeof(PdfCanvas.TrueTypeFile.FontCacheEntry))
                {
                    PdfCanvas.TrueTypeFile.FontCacheEntry[] entries = new PdfCanvas.TrueTypeFile.FontCacheEntry[PdfCanvas.TrueTypeFile.cache.Count];
                    PdfCanvas.TrueTypeFile.cache.Values.CopyTo(entries, 0);
                    Array.Sort<PdfCanvas.TrueTypeFile.FontCacheEntry>(entries);
                    for (int i = entries.Length - 1; i >= 0; i--)
                    {
                        PdfCanvas.TrueTypeFile file = entries[i].file;
                        maxSize -= (long)((file == null || file.data == null) ? 0 : file.data.Length);
                        if (maxSize < 0L)
                        {
                            for (int j = i; j >= 0; j--)
                            {
                                PdfCanvas.TrueTypeFile.cache.Remove(entries[j].key);
                            }
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Removes entries whose lastChecked is more than the given seconds away from now.
            /// Math.Abs also counts a clock that has moved backwards.
            /// </summary>
            internal static void ExpireCache(int seconds)
            {
                lock (typeof(PdfCanvas.TrueTypeFile.FontCacheEntry))
                {
                    List<string> expired = new List<string>();
                    foreach (string key in PdfCanvas.TrueTypeFile.cache.Keys)
                    {
                        PdfCanvas.TrueTypeFile.FontCacheEntry entry = PdfCanvas.TrueTypeFile.cache[key];
                        if (Math.Abs(DateTime.Now.Subtract(entry.lastChecked).TotalSeconds) > (double)seconds)
                        {
                            expired.Add(key);
                        }
                    }
                    for (int i = 0; i < expired.Count; i++)
                    {
                        PdfCanvas.TrueTypeFile.cache.Remove(expired[i]);
                    }
                }
            }

            private static long GetCacheSize()
            {
                lock (typeof(PdfCanvas.TrueTypeFile.FontCacheEntry))
                {
                    long total = 0L;
                    foreach (string key in PdfCanvas.TrueTypeFile.cache.Keys)
                    {
                        PdfCanvas.TrueTypeFile file = PdfCanvas.TrueTypeFile.cache[key].file;
                        total += (long)((file == null || file.data == null) ? 0 : file.data.Length);
                    }
                    return total;
                }
            }

            /// <summary>
            /// Returns the cached file for the path and font index, loading it under the lock if
            /// needed. A failed load is cached as null; for 10 seconds after lastChecked it answers
            /// null, and after that it is retried. A hit updates lastUsed. Because loading happens
            /// inside the lock, concurrent loads wait for each other.
            /// </summary>
            internal static PdfCanvas.TrueTypeFile LoadCachedFile(string path, int fontIndex)
            {
                string key = path + "|" + fontIndex.ToString();
                lock (typeof(PdfCanvas.TrueTypeFile.FontCacheEntry))
                {
                    PdfCanvas.TrueTypeFile.FontCacheEntry entry;
                    if (PdfCanvas.TrueTypeFile.cache.TryGetValue(key, out entry))
                    {
                        if (entry.file == null)
                        {
                            if (Math.Abs(DateTime.Now.Subtract(entry.lastChecked).TotalSeconds) < 10.0)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            entry.lastUsed = DateTime.Now;
                            return entry.file;
                        }
                    }
                    entry = new PdfCanvas.TrueTypeFile.FontCacheEntry();
                    DateTime now = DateTime.Now;
                    entry.created = now;
                    entry.lastChecked = now;
                    entry.lastUsed = now;
                    entry.key = key;
                    entry.file = new PdfCanvas.TrueTypeFile(path, fontIndex);
                    if (!entry.file.HasGlyphData())
                    {
                        entry.file = null;
                    }
                    PdfCanvas.TrueTypeFile.cache[key] = entry;
                    return entry.file;
                }
            }

            /// <summary>
            /// Packs the low byte of each of the first length characters big-endian, so Tag("cmap")
            /// equals the 4-byte tag as ReadUInt32 reads it.
            /// </summary>
            private int TagValue(string text, int length)
            {
                int value = 0;
                for (int i = 0; i < length; i++)
                {
                    value = (value << 8) + (int)(text[i] & 'ÿ');
                }
                return value;
            }

            /// <summary>
            /// Reads a big-endian unsigned value of length bytes. A 4-byte value above 0x7FFFFFFF
            /// comes out negative.
            /// </summary>
            private int ReadBytes(byte[] buffer, int offset, int length)
            {
                int value = 0;
                for (int i = 0; i < length; i++)
                {
                    value = (value << 8) + (int)(buffer[offset++] & byte.MaxValue);
                }
                return value;
            }

            private int Tag(string text)
            {
                return this.TagValue(text, 4);
            }

            /// <summary>
            /// Returns int.MaxValue (2147483647) as an out-of-range marker unless offset + length
            /// is below data.Length. Callers compare against it before using values.
            /// </summary>
            private int ReadValue(int offset, int length)
            {
                if (this.data.Length <= offset + length)
                {
                    return int.MaxValue;
                }
                return this.ReadBytes(this.data, offset, length);
            }

            private int ReadUInt32(int offset)
            {
                return this.ReadValue(offset, 4);
            }

            private int ReadUInt16(int offset)
            {
                return this.ReadValue(offset, 2);
            }

            /// <summary>
            /// Sign-extends the 16-bit value while passing the marker through, so 65535 becomes -1.
            /// </summary>
            private int ReadInt16(int offset)
            {
                int value = this.ReadUInt16(offset);
                if (value != 2147483647 && value > 32767)
                {
                    value -= 65536;
                }
                return value;
            }

            /// <summary>
            /// Format 0 holds 256 one-byte glyph ids starting 6 bytes into the subtable.
            /// </summary>
            private void ReadCmapFormat0(int offset)
            {
                offset += 6;
                int end = Math.Min(this.data.Length, offset + 256);
                for (int i = offset; i < end; i++)
                {
                    this.cmap[i - offset] = (int)(this.data[i] & byte.MaxValue);
                }
            }

            /// <summary>
            /// Format 4: segCountX2 at +6, end codes at +14, a 2-byte pad, then start codes,
            /// idDelta and idRangeOffset arrays of segCountX2 bytes each. With idRangeOffset 0 the
            /// glyph is (code + idDelta) mod 65536; otherwise glyph ids are read one per code,
            /// starting idRangeOffset bytes past the segment's own idRangeOffset entry. End codes
            /// are capped at 65534.
            /// </summary>
            private void ReadCmapFormat4(int offset)
            {
                offset += 6;
                int segCountX2 = this.ReadUInt16(offset);
                if (segCountX2 == 2147483647)
                {
                    return;
                }
                int endCodes = offset + 8;
                int startCodes = endCodes + segCountX2 + 2;
                int idDeltas = startCodes + segCountX2;
                int idRangeOffsets = idDeltas + segCountX2;
                for (int i = 0; i < segCountX2; i += 2)
                {
                    int startPos = startCodes + i;
                    int endPos = endCodes + i;
                    int deltaPos = idDeltas + i;
                    int rangePos = idRangeOffsets + i;
                    int startCode = this.ReadUInt16(startPos);
                    int endCode = this.ReadUInt16(endPos);
                    int idDelta = this.ReadUInt16(deltaPos);
                    int idRangeOffset = this.ReadUInt16(rangePos);
                    if (endCode != 2147483647)
                    {
                        endCode = Math.Min(endCode, 65534);
                        if (idRangeOffset == 0)
                        {
                            for (int c = startCode; c <= endCode; c++)
                            {
                                // Example: idDelta 65500 and code 40 give 65540 & 65535 = 4.
                                this.cmap[c] = (idDelta + c & 65535);
                            }
                        }
                        else
                        {
                            int glyphPos = rangePos + idRangeOffset - 2;
                            for (int c = startCode; c <= endCode; c++)
                            {
                                // Pre-incrementing from rangePos + idRangeOffset - 2 makes the
                                // first read land exactly at rangePos + idRangeOffset.
                                this.cmap[c] = this.ReadUInt16(glyphPos += 2);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Format 6 is a dense run starting at firstCode (+6), with the entry count at +8 and
            /// glyph ids from +10. The run is capped at the map length.
            /// </summary>
            private void ReadCmapFormat6(int offset)
            {
                offset += 6;
                int firstCode = this.ReadUInt16(offset);
                int entryCount = this.ReadUInt16(offset + 2);
                if (firstCode == 2147483647 || entryCount == 2147483647)
                {
                    return;
                }
                int end = Math.Min(this.cmap.Length, firstCode + entryCount);
                int glyphPos = offset + 2;
                for (int c = firstCode; c < end; c++)
                {
                    this.cmap[c] = this.ReadUInt16(glyphPos += 2);
                }
            }

            /// <summary>
            /// Format 12: a 32-bit group count at +12 (up to one million accepted), followed by
            /// 12-byte groups of start code, end code and first glyph. Codes past 65534 are not
            /// stored.
            /// </summary>
            private void ReadCmapFormat12(int offset)
            {
                offset += 12;
                int groupCount = this.ReadUInt32(offset);
                if (!MathUtil.IsBetween(0, groupCount, 1000000))
                {
                    return;
                }
                for (int i = 0; i < groupCount; i++)
                {
                    int groupPos = offset + 4 + i * 12;
                    int startCode = this.ReadUInt32(groupPos);
                    int endCode = this.ReadUInt32(groupPos + 4);
                    int glyph = this.ReadUInt32(groupPos + 8);
                    if (startCode != 2147483647 && endCode != 2147483647 && glyph != 2147483647)
                    {
                        endCode = Math.Min(endCode, 65534);
                        for (int c = startCode; c <= endCode; c++)
                        {
                            this.cmap[c] = glyph++;
                        }
                    }
                }
            }

            /// <summary>
            /// Dispatches on the subtable's format word. Any other format leaves the map empty.
            /// </summary>
            private void ReadCmap(int offset)
            {
                switch (this.ReadUInt16(offset))
                {
                    case 0:
                        this.ReadCmapFormat0(offset);
                        return;
                    case 4:
                        this.ReadCmapFormat4(offset);
                        return;
                    case 6:
                        this.ReadCmapFormat6(offset);
                        return;
                    case 12:
                        this.ReadCmapFormat12(offset);
                        return;
                    default:
                        return;
                }
            }

            /// <summary>
            /// Finds the font's table directory and records each table's offset, length and
            /// checksum by tag. For a "ttcf" collection it takes the fontIndex-th offset, falling
            /// back to the first font when the index is too large, and stops if that offset lies
            /// outside the data. Only directories starting with "true" or 0x00010000 are read, up
            /// to 1000 tables; records pointing outside the data or with zero length are skipped.
            /// </summary>
            private void ReadTableDirectory(int fontIndex)
            {
                int offset = 0;
                if (this.ReadUInt32(0) == this.Tag("ttcf"))
                {
                    int fontCount = this.ReadUInt32(8);
                    if (fontIndex >= fontCount)
                    {
                        fontIndex = 0;
                    }
                    offset = 12 + 4 * fontIndex;
                    offset = this.ReadUInt32(offset);
                    if (!MathUtil.IsBetween(4, offset, this.data.Length - 4))
                    {
                        return;
                    }
                }
                int version = this.ReadUInt32(offset);
                if (version == this.Tag("true") || version == this.Tag("\0\u0001\0\0"))
                {
                    int tableCount = this.ReadUInt16(offset + 4);
                    if (!MathUtil.IsBetween(0, tableCount, 1000))
                    {
                        return;
                    }
                    for (int i = 0; i < tableCount; i++)
                    {
                        int entryPos = offset + 12 + i * 16;
                        int tag = this.ReadUInt32(entryPos);
                        PdfCanvas.TrueTypeFile.TableRecord record;
                        record.checksum = this.ReadUInt32(entryPos + 4);
                        record.offset = this.ReadUInt32(entryPos + 8);
                        record.length = this.ReadUInt32(entryPos + 12);
                        if (MathUtil.IsBetween(0, record.offset, this.data.Length) && record.length > 0 && record.length != 2147483647)
                        {
                            this.tables[tag] = record;
                        }
                    }
                }
            }

            /// <summary>
            /// Scans the cmap subtable records, comparing the 32-bit word at each record start with
            /// fixed values: 196609 is preferred, 65536 is used otherwise, and 196608 marks the
            /// font symbolic. ReadCmap then parses whichever was chosen.
            /// </summary>
            private void ReadCmapTable()
            {
                PdfCanvas.TrueTypeFile.TableRecord record;
                if (!this.tables.TryGetValue(this.Tag("cmap"), out record))
                {
                    return;
                }
                int offset = record.offset;
                int subtableCount = this.ReadUInt16(offset + 2);
                if (!MathUtil.IsBetween(0, subtableCount, 10000))
                {
                    return;
                }
                int unicodeTable = 0;
                int windowsTable = 0;
                for (int i = 0; i < subtableCount; i++)
                {
                    int entryPos = offset + 4 + i * 8;
                    int platform = this.ReadUInt32(entryPos);
                    int subtableOffset = this.ReadUInt32(entryPos + 4);
                    if (platform == 196608)
                    {
                        this.isSymbolFont = true;
                    }
                    else if (platform == 196609)
                    {
                        windowsTable = offset + subtableOffset;
                    }
                    else if (platform == 65536)
                    {
                        unicodeTable = offset + subtableOffset;
                    }
                }
                if (windowsTable != 0)
                {
                    this.ReadCmap(windowsTable);
                    return;
                }
                if (unicodeTable != 0)
                {
                    this.ReadCmap(unicodeTable);
                }
            }

            /// <summary>
            /// Reads unitsPerEm from the head table, using 2048 when head is absent. The metric
            /// count comes from hhea and is read only when both hhea and hmtx exist; without it
            /// GetGlyphAdvance reports widths as unknown.
            /// </summary>
            private void ReadMetrics()
            {
                PdfCanvas.TrueTypeFile.TableRecord record;
                bool found = this.tables.TryGetValue(this.Tag("head"), out record);
                this.unitsPerEm = (found ? this.ReadUInt16(record.offset + 18) : 2048);
                found = this.tables.TryGetValue(this.Tag("hhea"), out record);
                int hheaOffset = found ? record.offset : 0;
                found = this.tables.TryGetValue(this.Tag("hmtx"), out record);
                this.hmtxOffset = (found ? record.offset : 0);
                if (hheaOffset != 0 && this.hmtxOffset != 0)
                {
                    this.hMetricCount = this.ReadUInt16(hheaOffset + 34);
                }
            }

            /// <summary>
            /// Looks up a name record by id. The 32-bit word at the record start must equal
            /// platform and the language field must equal language, with -1 accepting any. Records
            /// under 196609 decode as big-endian UTF-16, others as one byte per character, and ""
            /// is returned when nothing fits the data.
            /// </summary>
            private string GetNameString(int platform, int language, int nameId)
            {
                PdfCanvas.TrueTypeFile.TableRecord record;
                if (!this.tables.TryGetValue(this.Tag("name"), out record))
                {
                    return "";
                }
                int offset = record.offset;
                int count = this.ReadUInt16(offset + 2);
                int stringOffset = this.ReadUInt16(offset + 4);
                for (int i = 0; i < count; i++)
                {
                    int entryPos = i * 12 + offset + 6;
                    if (nameId == this.ReadUInt16(entryPos + 6))
                    {
                        if (platform == -1 || platform == this.ReadUInt32(entryPos))
                        {
                            if (language == -1 || language == this.ReadUInt16(entryPos + 4))
                            {
                                int length = this.ReadUInt16(entryPos + 8);
                                int start = offset + stringOffset + this.ReadUInt16(entryPos + 10);
                                if (start >= 0 && start + length <= this.data.Length)
                                {
                                    if (platform == 196609)
                                    {
                                        char[] wide = new char[length / 2];
                                        for (int k = 0; k < wide.Length; k++)
                                        {
                                            int high = ((int)this.data[k * 2 + start] << 8) & 65280;
                                            int low = (int)this.data[k * 2 + 1 + start] & 255;
                                            wide[k] = (char)(high | low);
                                        }
                                        return new string(wide);
                                    }
                                    char[] narrow = new char[length];
                                    for (int l = 0; l < length; l++)
                                    {
                                        narrow[l] = (char)this.data[l + start];
                                    }
                                    return new string(narrow);
                                }
                            }
                        }
                    }
                }
                return "";
            }

            /// <summary>
            /// Tries name id 6 under 65536 with language 0, then under 196609 with language 1033,
            /// and falls back to "Unknown-Font".
            /// </summary>
            private string GetFontName()
            {
                string name = this.GetNameString(65536, 0, 6);
                if (name.Length == 0)
                {
                    name = this.GetNameString(196609, 1033, 6);
                }
                if (name.Length != 0)
                {
                    return name;
                }
                return "Unknown-Font";
            }

            /// <summary>
            /// Returns the file's last write time, or DefaultDate if it cannot be read.
            /// </summary>
            private static DateTime GetFileDate(string path)
            {
                try
                {
                    return File.GetLastWriteTime(path);
                }
                catch (Exception)
                {
                }
                return PdfCanvas.TrueTypeFile.DefaultDate;
            }

            /// <summary>
            /// Reads a signed value in font units and scales it to thousandths of an em, rounding;
            /// 1024 with unitsPerEm 2048 gives 500. The long product keeps large values from
            /// overflowing, and the marker passes through unscaled.
            /// </summary>
            private int ReadScaled(int offset, int unitsPerEm)
            {
                int value = this.ReadInt16(offset);
                if (value != 2147483647)
                {
                    value = (int)MathUtil.Round((double)((long)value * 1000L) / (double)unitsPerEm);
                }
                return value;
            }

            /// <summary>
            /// Date reported for files whose date cannot be read.
            /// </summary>
            private static DateTime DefaultDate = new DateTime(1980, 1, 1);
            /// <summary>
            /// Process-wide cache keyed "path|fontIndex", guarded by locking
            /// typeof(FontCacheEntry).
            /// </summary>
            private static Dictionary<string, PdfCanvas.TrueTypeFile.FontCacheEntry> cache = new Dictionary<string, PdfCanvas.TrueTypeFile.FontCacheEntry>();
            /// <summary>
            /// Sorts by lastUsed, oldest first, for TrimCache. lastChecked is set when an entry is
            /// created and drives both the 10-second retry delay and ExpireCache.
            /// </summary>
            private class FontCacheEntry : IComparable<PdfCanvas.TrueTypeFile.FontCacheEntry>
            {
                internal string key;
                internal PdfCanvas.TrueTypeFile file;
                internal DateTime created;
                internal DateTime lastUsed;
                internal DateTime lastChecked;
                public int CompareTo(PdfCanvas.TrueTypeFile.FontCacheEntry other)
                {
                    return this.lastUsed.CompareTo(other.lastUsed);
                }
            }

            /// <summary>
            /// The whole font file. It stays empty when loading fails, so every read then returns
            /// the out-of-range marker.
            /// </summary>
            private byte[] data = new byte[0];
            /// <summary>
            /// Character code to glyph id, where 0 means no glyph.
            /// </summary>
            private int[] cmap = new int[65536];
            /// <summary>
            /// Tables copied unchanged into each subset; glyf and loca are rebuilt separately.
            /// </summary>
            private static readonly string[] CopiedTables = new string[]
            {
                "head",
                "hhea",
                "maxp",
                "cvt ",
                "prep",
                "hmtx",
                "fpgm"
            };

            private Dictionary<int, PdfCanvas.TrueTypeFile.TableRecord> tables = new Dictionary<int, PdfCanvas.TrueTypeFile.TableRecord>();
            /// <summary>
            /// Units per em, 2048 until ReadMetrics reads the head table.
            /// </summary>
            private int unitsPerEm = 2048;
            /// <summary>
            /// Reads the whole file when it is 10 to 100,000,000 bytes long and parses the
            /// directory, cmap and metrics in that order, since the later steps use the tables the
            /// first one found. Errors are swallowed, which leaves an empty map that HasGlyphData
            /// reports as not loaded.
            /// </summary>
            internal TrueTypeFile(string path, int fontIndex)
            {
                this.isSymbolFont = false;
                if (MathUtil.IsNullOrEmpty(path))
                {
                    return;
                }
                Stream stream = null;
                try
                {
                    this.fileDate = PdfCanvas.TrueTypeFile.GetFileDate(path);
                    stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    int length = (int)stream.Length;
                    if (MathUtil.IsBetween(10, length, 100000000))
                    {
                        this.data = new byte[length];
                        if (stream.Read(this.data, 0, length) == length)
                        {
                            this.ReadTableDirectory(fontIndex);
                            this.ReadCmapTable();
                            this.ReadMetrics();
                        }
                    }
                }
                catch (Exception)
                {
                }
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// True when any character maps to a nonzero glyph.
            /// </summary>
            internal bool HasGlyphData()
            {
                for (int i = 0; i < this.cmap.Length; i++)
                {
                    if (this.cmap[i] != 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            internal int GetCharGlyph(char c)
            {
                return MathUtil.get<int>(this.cmap, (int)c, 0);
            }

            /// <summary>
            /// Returns a glyph's advance in thousandths of an em. Glyphs past the metric count use
            /// the last entry, and a negative scaled result gets 65536 added.
            /// </summary>
            internal int GetGlyphAdvance(int glyph)
            {
                if (this.hMetricCount <= 0)
                {
                    return -2147483647;
                }
                int advance = this.ReadScaled(this.hmtxOffset + Math.Min(glyph, this.hMetricCount - 1) * 4, this.unitsPerEm);
                if (advance >= 0)
                {
                    return advance;
                }
                return advance + 65536;
            }

            /// <summary>
            /// Writes a ToUnicode CMap that maps each used glyph from 1 to lastGlyph to its
            /// character, in bfchar blocks of at most 100 entries; 250 mappings give blocks of 100,
            /// 100 and 50. Returns -1 when no glyph above 0 is used.
            /// </summary>
            private int WriteToUnicode(PdfCanvas canvas, int[] unicodes, int lastGlyph)
            {
                int remaining = 0;
                for (int i = 1; i <= lastGlyph; i++)
                {
                    if (unicodes[i] >= 0)
                    {
                        remaining++;
                    }
                }
                if (remaining <= 0)
                {
                    return -1;
                }
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("/CIDInit /ProcSet findresource begin\n").Append("12 dict begin\n").Append("begincmap\n").Append("/CIDSystemInfo\n").Append("<< /Registry (Adobe)\n").Append("/Ordering (UCS)\n").Append("/Supplement 0\n").Append(">> def\n").Append("/CMapName /Adobe-Identity-UCS def\n").Append("/CMapType 2 def\n").Append("1 begincodespacerange\n").Append("<0000><FFFF>\n").Append("endcodespacerange\n");
                int blockLeft = 0;
                for (int k = 1; k <= lastGlyph; k++)
                {
                    if (blockLeft == 0)
                    {
                        if (remaining == 0)
                        {
                            break;
                        }
                        blockLeft = Math.Min(100, remaining);
                        remaining -= blockLeft;
                        if (k != 1)
                        {
                            stringBuilder.Append("endbfchar\n");
                        }
                        stringBuilder.Append(blockLeft).Append(" beginbfchar\n");
                    }
                    if (unicodes[k] >= 0)
                    {
                        stringBuilder.Append('<').Append(k.ToString("X4")).Append("> <").Append(unicodes[k].ToString("X4")).Append(">\n");
                        blockLeft--;
                    }
                }
                stringBuilder.Append("endbfchar\n");
                stringBuilder.Append("endcmap\n").Append("CMapName currentdict /CMap defineresource pop\n").Append("end\n").Append("end");
                return canvas.AddObject(null, System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString()));
            }

            /// <summary>
            /// Writes the embedded font as a Type0 font with Identity-H encoding over a
            /// CIDFontType2 descendant, so the 4-digit glyph ids written by EmbeddedFont serve as
            /// CIDs. Returns the Type0 object number. Metrics keep fixed default values when the
            /// font lacks the tables they come from.
            /// </summary>
            internal int WriteFontDescriptor(PdfCanvas canvas, int[] unicodes)
            {
                int bboxLeft = 0;
                int bboxBottom = -200;
                int bboxRight = 1000;
                int bboxTop = 1000;
                int ascent = 1000;
                int descent = -200;
                int capHeight = 750;
                int italicAngle = 0;
                bool isItalic = false;
                bool isFixedPitch = false;
                bool embeddable = true;
                int lastGlyph = 0;
                // lastGlyph becomes the highest glyph id that has a recorded character.
                lastGlyph = unicodes.Length - 1;
                while (lastGlyph >= 0 && unicodes[lastGlyph] < 0)
                {
                    lastGlyph--;
                }
                PdfCanvas.TrueTypeFile.TableRecord record;
                int headOffset = this.tables.TryGetValue(this.Tag("head"), out record) ? record.offset : 0;
                int emUnits = (headOffset == 0) ? 2048 : this.ReadUInt16(headOffset + 18);
                bool hasOs2 = this.tables.TryGetValue(this.Tag("OS/2"), out record);
                int os2Offset = hasOs2 ? record.offset : 0;
                int os2Length = hasOs2 ? record.length : 0;
                int hheaOffset = this.tables.TryGetValue(this.Tag("hhea"), out record) ? record.offset : 0;
                int postOffset = this.tables.TryGetValue(this.Tag("post"), out record) ? record.offset : 0;
                // Offsets 36 to 42 of head hold the bounding box, scaled to thousandths of an em.
                if (headOffset != 0)
                {
                    bboxLeft = this.ReadScaled(headOffset + 36, emUnits);
                    bboxBottom = this.ReadScaled(headOffset + 38, emUnits);
                    bboxRight = this.ReadScaled(headOffset + 40, emUnits);
                    bboxTop = this.ReadScaled(headOffset + 42, emUnits);
                }
                // The OS/2 values at 68 and 70 are used when that table is long enough, otherwise
                // hhea's at 4 and 6. Descent is then forced to be negative.
                if (os2Length >= 72)
                {
                    ascent = this.ReadScaled(os2Offset + 68, emUnits);
                    descent = this.ReadScaled(os2Offset + 70, emUnits);
                }
                else if (hheaOffset != 0)
                {
                    ascent = this.ReadScaled(hheaOffset + 4, emUnits);
                    descent = this.ReadScaled(hheaOffset + 6, emUnits);
                }
                if (descent > 0)
                {
                    descent = -descent;
                }
                if (os2Length >= 86)
                {
                    capHeight = this.ReadScaled(os2Offset + 84, emUnits);
                }
                // post holds the italic angle as 16.16 fixed point, rounded here to whole degrees.
                // Without post, the angle comes from hhea's caret slope.
                if (postOffset != 0)
                {
                    italicAngle = (int)MathUtil.Round((double)this.ReadUInt32(postOffset + 4) / 65536.0);
                }
                else if (hheaOffset != 0)
                {
                    double caretRise = (double)this.ReadInt16(hheaOffset + 18);
                    italicAngle = -(int)MathUtil.Round(MathUtil.ToDegrees(Math.Atan2((double)this.ReadInt16(hheaOffset + 20), caretRise)));
                }
                if (headOffset != 0)
                {
                    isItalic = ((this.ReadUInt16(headOffset + 44) & 2) != 0);
                }
                if (postOffset != 0)
                {
                    isFixedPitch = (this.ReadUInt32(postOffset + 12) != 0);
                }
                // The font is not embedded when the OS/2 fsType word masked with 14 equals 2; the
                // descriptor then has no FontFile2 entry.
                if (os2Offset != 0)
                {
                    embeddable = ((this.ReadUInt16(os2Offset + 8) & 14) != 2);
                }
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                int fontFile = 0;
                if (embeddable)
                {
                    byte[] subset = this.BuildSubset(unicodes, lastGlyph);
                    builder.Clear().AppendToken("/Length1").AppendIntToken(subset.Length);
                    fontFile = canvas.AddObject(builder.ToString(), subset);
                }
                // Descriptor flags: 1 for fixed pitch, 64 for italic, and 4 for symbolic or 32 for
                // nonsymbolic.
                int flags = 0;
                if (isFixedPitch)
                {
                    flags |= 1;
                }
                if (isItalic)
                {
                    flags |= 64;
                }
                flags |= (this.isSymbolFont ? 4 : 32);
                string fontFileEntry = "";
                if (fontFile != 0)
                {
                    fontFileEntry = builder.Clear().AppendToken("/FontFile2").AppendReference(fontFile).ToString();
                }
                string fontName = this.GetFontName();
                if (fontFile != 0)
                {
                    // An embedded subset's name gets a prefix of six random capital letters and
                    // "+", seeded from NextInstanceId.
                    char[] prefix = new char[6];
                    Random random = new Random((int)PdfCanvas.NextInstanceId());
                    for (int i = 0; i < prefix.Length; i++)
                    {
                        prefix[i] = (char)random.Next(65, 91);
                    }
                    fontName = new string(prefix) + "+" + fontName;
                }
                builder.Clear().AppendToken("/Type/FontDescriptor").AppendToken("/FontName").AppendToken("/" + fontName).AppendToken("/Flags").AppendIntToken(flags).AppendToken("/FontBBox[").AppendIntToken(bboxLeft).AppendIntToken(bboxBottom).AppendIntToken(bboxRight).AppendIntToken(bboxTop).AppendCharToken(']').AppendToken("/Ascent").AppendIntToken(ascent).AppendToken("/Descent").AppendIntToken(descent).AppendToken("/CapHeight").AppendIntToken(capHeight).AppendToken("/ItalicAngle").AppendIntToken(italicAngle).AppendToken("/StemV 0").AppendToken(fontFileEntry);
                int descriptor = canvas.AddDictionary(builder.ToString());
                builder.Clear().AppendToken("/Type/Font").AppendToken("/Subtype/CIDFontType2").AppendToken("/BaseFont").AppendToken("/" + fontName).AppendToken("/FontDescriptor").AppendReference(descriptor).AppendToken("/CIDSystemInfo<</Registry (Adobe)/Ordering (Identity)/Supplement 0>>");
                int hmtx = this.tables.TryGetValue(this.Tag("hmtx"), out record) ? record.offset : 0;
                // /W lists widths, as "id[width]", only for used glyphs whose width is not 1000,
                // the width a CID font assumes by default.
                if (hheaOffset != 0 && hmtx != 0)
                {
                    int metricCount = this.ReadUInt16(hheaOffset + 34);
                    builder.AppendToken("/W[");
                    for (int j = 0; j < unicodes.Length; j++)
                    {
                        if (unicodes[j] >= 0)
                        {
                            int glyphWidth = this.ReadScaled(hmtx + Math.Min(j, metricCount - 1) * 4, emUnits);
                            if (glyphWidth < 0)
                            {
                                glyphWidth += 65536;
                            }
                            if (glyphWidth != 1000)
                            {
                                builder.AppendToken(j + "[" + glyphWidth + "]");
                            }
                        }
                    }
                    builder.AppendToken("]");
                }
                int cidFont = canvas.AddDictionary(builder.ToString());
                builder.Clear().AppendToken("/Type/Font").AppendToken("/Subtype/Type0").AppendToken("/BaseFont").AppendToken("/" + fontName).AppendToken("/Encoding/Identity-H").AppendToken("/DescendantFonts[").AppendReference(cidFont).AppendCharToken(']');
                int toUnicode = this.WriteToUnicode(canvas, unicodes, lastGlyph);
                if (toUnicode >= 0)
                {
                    builder.AppendToken("/ToUnicode").AppendReference(toUnicode);
                }
                return canvas.AddDictionary(builder.ToString());
            }

            /// <summary>
            /// Returns a glyph's absolute offset into glyf through loca. The first call loads
            /// loca's position and format, where short entries store offset/2. Glyph ids outside
            /// loca return the glyf start, as does a font without head or loca.
            /// </summary>
            private int GetGlyphOffset(int glyph)
            {
                if (this.glyphCount == 0)
                {
                    PdfCanvas.TrueTypeFile.TableRecord record;
                    if (!this.tables.TryGetValue(this.Tag("glyf"), out record))
                    {
                        return 0;
                    }
                    this.glyfOffset = record.offset;
                    if (!this.tables.TryGetValue(this.Tag("head"), out record) || record.length < 52)
                    {
                        return this.glyfOffset;
                    }
                    this.shortLoca = (this.ReadUInt16(record.offset + 50) == 0);
                    if (!this.tables.TryGetValue(this.Tag("loca"), out record))
                    {
                        return this.glyfOffset;
                    }
                    this.locaOffset = record.offset;
                    this.glyphCount = record.length / (this.shortLoca ? 2 : 4);
                }
                if (0 > glyph || glyph >= this.glyphCount)
                {
                    return this.glyfOffset;
                }
                if (this.shortLoca)
                {
                    return this.glyfOffset + this.ReadUInt16(this.locaOffset + glyph * 2) * 2;
                }
                return this.glyfOffset + this.ReadUInt32(this.locaOffset + glyph * 4);
            }

            /// <summary>
            /// Rounds up to a multiple of 4, so 13 becomes 16.
            /// </summary>
            private int Align4(int value)
            {
                return value + 3 & -4;
            }

            /// <summary>
            /// Assembles a standalone TrueType file: the copied tables, then the rebuilt glyf and
            /// loca, each padded to 4 bytes. Copied tables keep their original checksums, while
            /// glyf and loca get fresh ones. The buffer is zero-filled, so the padding is zeros.
            /// </summary>
            private byte[] BuildSubset(int[] unicodes, int lastGlyph)
            {
                byte[] glyf;
                byte[] loca;
                this.BuildGlyphTables(this.CollectGlyphs(unicodes, lastGlyph), out glyf, out loca);
                int tableCount = 2;
                int dataLength = this.Align4(glyf.Length) + this.Align4(loca.Length);
                for (int i = 0; i < PdfCanvas.TrueTypeFile.CopiedTables.Length; i++)
                {
                    PdfCanvas.TrueTypeFile.TableRecord record;
                    if (this.tables.TryGetValue(this.Tag(PdfCanvas.TrueTypeFile.CopiedTables[i]), out record))
                    {
                        if (record.offset >= 0 && record.length >= 0)
                        {
                            tableCount++;
                            dataLength += this.Align4(record.length);
                        }
                    }
                }
                byte[] buffer = new byte[dataLength + 12 + 16 * tableCount];
                MathUtil.Fill<byte>(buffer, (byte)0);
                int pos = 0;
                pos = this.WriteUInt32(buffer, pos, 65536);
                pos = this.WriteUInt16(buffer, pos, tableCount);
                // searchRange, entrySelector and rangeShift come from the largest power of two not
                // above tableCount; 9 tables give 128, 3 and 16.
                for (int j = 0; j < 24; j++)
                {
                    if ((1 << (j + 1)) > tableCount)
                    {
                        pos = this.WriteUInt16(buffer, pos, (1 << j) * 16);
                        pos = this.WriteUInt16(buffer, pos, j);
                        pos = this.WriteUInt16(buffer, pos, (tableCount - (1 << j)) * 16);
                        break;
                    }
                }
                int dataOffset = 12 + 16 * tableCount;
                for (int k = 0; k < PdfCanvas.TrueTypeFile.CopiedTables.Length; k++)
                {
                    PdfCanvas.TrueTypeFile.TableRecord record;
                    if (this.tables.TryGetValue(this.Tag(PdfCanvas.TrueTypeFile.CopiedTables[k]), out record))
                    {
                        if (record.offset >= 0 && record.length >= 0)
                        {
                            pos = this.WriteUInt32(buffer, pos, this.Tag(PdfCanvas.TrueTypeFile.CopiedTables[k]));
                            pos = this.WriteUInt32(buffer, pos, record.checksum);
                            pos = this.WriteUInt32(buffer, pos, dataOffset);
                            pos = this.WriteUInt32(buffer, pos, record.length);
                            dataOffset += this.Align4(record.length);
                        }
                    }
                }
                pos = this.WriteUInt32(buffer, pos, this.Tag("glyf"));
                pos = this.WriteUInt32(buffer, pos, this.Checksum(glyf, 0, glyf.Length));
                pos = this.WriteUInt32(buffer, pos, dataOffset);
                pos = this.WriteUInt32(buffer, pos, glyf.Length);
                dataOffset += this.Align4(glyf.Length);
                pos = this.WriteUInt32(buffer, pos, this.Tag("loca"));
                pos = this.WriteUInt32(buffer, pos, this.Checksum(loca, 0, loca.Length));
                pos = this.WriteUInt32(buffer, pos, dataOffset);
                pos = this.WriteUInt32(buffer, pos, loca.Length);
                dataOffset += this.Align4(loca.Length);
                for (int l = 0; l < PdfCanvas.TrueTypeFile.CopiedTables.Length; l++)
                {
                    PdfCanvas.TrueTypeFile.TableRecord record;
                    if (this.tables.TryGetValue(this.Tag(PdfCanvas.TrueTypeFile.CopiedTables[l]), out record))
                    {
                        if (record.offset >= 0 && record.length >= 0)
                        {
                            Array.Copy(this.data, record.offset, buffer, pos, record.length);
                            pos += this.Align4(record.length);
                        }
                    }
                }
                Array.Copy(glyf, 0, buffer, pos, glyf.Length);
                pos += this.Align4(glyf.Length);
                Array.Copy(loca, 0, buffer, pos, loca.Length);
                pos += this.Align4(loca.Length);
                return buffer;
            }

            /// <summary>
            /// Collects glyph 0, every glyph with a recorded character, and the components that
            /// AddGlyph finds in composites.
            /// </summary>
            private int[] CollectGlyphs(int[] unicodes, int lastGlyph)
            {
                Dictionary<int, int> used = new Dictionary<int, int>();
                this.AddGlyph(0, used);
                for (int i = 1; i <= lastGlyph; i++)
                {
                    if (unicodes[i] >= 0)
                    {
                        this.AddGlyph(i, used);
                    }
                }
                int[] glyphs = new int[used.Count];
                used.Keys.CopyTo(glyphs, 0);
                return glyphs;
            }

            /// <summary>
            /// Marks a glyph as used and, for a composite (negative contour count), each component
            /// it names; empty glyphs stop early. Component records start after the 10-byte header.
            /// Flag 1 selects word arguments (8 bytes with flags and index instead of 6), flags 8,
            /// 64 and 128 add 2, 4 or 8 bytes of scale, and flag 32 means another record follows.
            /// </summary>
            private void AddGlyph(int glyph, Dictionary<int, int> used)
            {
                used[glyph] = 1;
                int offset = this.GetGlyphOffset(glyph);
                if (offset >= this.GetGlyphOffset(glyph + 1))
                {
                    return;
                }
                if (this.ReadInt16(offset) >= 0)
                {
                    return;
                }
                offset += 10;
                int flags;
                do
                {
                    flags = this.ReadUInt16(offset);
                    int component = this.ReadUInt16(offset + 2);
                    used[component] = 1;
                    if ((flags & 32) == 0)
                    {
                        break;
                    }
                    offset += (((flags & 1) != 0) ? 8 : 6);
                    if ((flags & 8) != 0)
                    {
                        offset += 2;
                    }
                    else if ((flags & 64) != 0)
                    {
                        offset += 4;
                    }
                    else if ((flags & 128) != 0)
                    {
                        offset += 8;
                    }
                }
                while (true);
            }

            /// <summary>
            /// Sums big-endian 32-bit words with wraparound, padding a trailing partial word with
            /// zeros.
            /// </summary>
            private int Checksum(byte[] buffer, int offset, int length)
            {
                int sum = 0;
                int end = offset + length / 4 * 4;
                for (int i = offset; i < end; i += 4)
                {
                    sum += this.ReadBytes(buffer, i, 4);
                }
                int rest = offset + length - end;
                if (rest > 0)
                {
                    byte[] tail = new byte[4];
                    for (int j = 0; j < rest; j++)
                    {
                        tail[j] = buffer[end + j];
                    }
                    sum += this.ReadBytes(tail, 0, 4);
                }
                return sum;
            }

            private int WriteUInt16(byte[] buffer, int pos, int value)
            {
                buffer[pos++] = (byte)(value >> 8);
                buffer[pos++] = (byte)value;
                return pos;
            }

            private int WriteUInt32(byte[] buffer, int pos, int value)
            {
                buffer[pos++] = (byte)(value >> 24);
                buffer[pos++] = (byte)(value >> 16);
                buffer[pos++] = (byte)(value >> 8);
                buffer[pos++] = (byte)value;
                return pos;
            }

            /// <summary>
            /// Builds a glyf holding only the kept glyphs' data and a loca covering every glyph id,
            /// so ids stay the same and dropped glyphs have zero length. Example: kept glyphs 0 and
            /// 3 of sizes 10 and 24 in a 6-entry loca give offsets 0,10,10,10,34,34. Short loca
            /// entries store offset/2.
            /// </summary>
            private void BuildGlyphTables(int[] glyphs, out byte[] glyf, out byte[] loca)
            {
                int[] sorted = (int[])glyphs.Clone();
                // The glyphs must be sorted, because the loop below walks glyph ids in order and
                // matches them against the next kept glyph.
                Array.Sort<int>(sorted);
                int[] offsets = new int[this.glyphCount];
                int next = 0;
                int nextGlyph = sorted[next];
                int size = 0;
                for (int i = 0; i < this.glyphCount; i++)
                {
                    offsets[i] = size;
                    if (i == nextGlyph)
                    {
                        size += this.GetGlyphOffset(i + 1) - this.GetGlyphOffset(i);
                        next++;
                        nextGlyph = ((next < sorted.Length) ? sorted[next] : -1);
                    }
                }
                glyf = new byte[size];
                for (int j = 0; j < sorted.Length; j++)
                {
                    int glyph = sorted[j];
                    int source = this.GetGlyphOffset(glyph);
                    int target = offsets[glyph];
                    int length = offsets[glyph + 1] - target;
                    Array.Copy(this.data, source, glyf, target, length);
                }
                if (this.shortLoca)
                {
                    loca = new byte[offsets.Length * 2];
                    for (int k = 0; k < offsets.Length; k++)
                    {
                        this.WriteUInt16(loca, k * 2, offsets[k] / 2);
                    }
                    return;
                }
                loca = new byte[offsets.Length * 4];
                for (int l = 0; l < offsets.Length; l++)
                {
                    this.WriteUInt32(loca, l * 4, offsets[l]);
                }
            }

            private struct TableRecord
            {
                internal int offset;
                internal int length;
                internal int checksum;
            }
        }

        /// <summary>
        /// A PDF font backed by a TrueType file. unicodes records, for each glyph id, the last
        /// character drawn with it, or -1 if unused; that record later selects subset glyphs,
        /// widths and ToUnicode entries. Flag value 2 makes IsSymbolic true and flag value 1 makes
        /// IsItalic true.
        /// </summary>
        private class EmbeddedFont : PdfCanvas.PdfFontBase
        {
            private PdfCanvas.TrueTypeFile file;
            private int id;
            private int flags;
            internal EmbeddedFont(int id, string path, int fontIndex, int flags)
            {
                MathUtil.Fill<int>(this.unicodes, -1);
                this.id = id;
                this.flags = flags;
                this.file = PdfCanvas.TrueTypeFile.LoadCachedFile(path, fontIndex);
            }

            internal override int GetId()
            {
                return this.id;
            }

            internal override bool IsSymbolic()
            {
                return (this.flags & 2) != 0;
            }

            internal override bool IsItalic()
            {
                return (this.flags & 1) != 0;
            }

            internal bool IsLoaded()
            {
                return this.file != null && this.file.HasGlyphData();
            }

            /// <summary>
            /// Writes the glyph id as four hex digits and records the character. Ids outside the
            /// table are written as "0000".
            /// </summary>
            internal override int AppendGlyph(PdfCanvas.ContentBuilder output, char c)
            {
                int glyph = this.file.GetCharGlyph(c);
                if (0 > glyph || glyph >= this.unicodes.Length)
                {
                    output.AppendText("0000");
                }
                else
                {
                    this.unicodes[glyph] = (int)c;
                    output.AppendText(glyph.ToString("X4"));
                }
                return glyph;
            }

            internal override int GetGlyphWidth(int glyph)
            {
                return this.file.GetGlyphAdvance(glyph);
            }

            internal override int WriteFontObject(PdfCanvas canvas)
            {
                return this.file.WriteFontDescriptor(canvas, this.unicodes);
            }

            private int[] unicodes = new int[65536];
        }

        /// <summary>
        /// Falls back to the standard Type1 fonts with WinAnsiEncoding, without embedding any font
        /// program.
        /// </summary>
        private class StandardFont : PdfCanvas.PdfFontBase
        {
            private int id;
            private string baseFont;
            internal StandardFont(int id, string family, int style)
            {
                this.id = id;
                this.baseFont = this.MapFontName(family, style);
            }

            /// <summary>
            /// Picks a base font by a substring of the lowercased family, so "Arial" bold becomes
            /// "Helvetica-Bold". Families that match nothing use Helvetica.
            /// </summary>
            private string MapFontName(string family, int style)
            {
                string text = family.Trim().ToLower();
                if (text.IndexOf("times") >= 0)
                {
                    return "Times" + this.StyleSuffix(style, "Bold", "Italic");
                }
                if (text.IndexOf("courier") >= 0)
                {
                    return "Courier" + this.StyleSuffix(style, "Bold", "Oblique");
                }
                if (text.IndexOf("helvetica") >= 0 || text.IndexOf("arial") >= 0)
                {
                    return "Helvetica" + this.StyleSuffix(style, "Bold", "Oblique");
                }
                if (text.IndexOf("symbol") >= 0)
                {
                    return "Symbol";
                }
                if (text.IndexOf("zapf") >= 0)
                {
                    return "ZapfDingbats";
                }
                return "Helvetica";
            }

            /// <summary>
            /// Builds the style suffix; for example, style 3 with Times gives "-BoldItalic".
            /// </summary>
            private string StyleSuffix(int style, string boldName, string italicName)
            {
                string text = "";
                if ((style & 1) != 0)
                {
                    text += boldName;
                }
                if ((style & 2) != 0)
                {
                    text += italicName;
                }
                if (text.Length > 0)
                {
                    text = "-" + text;
                }
                return text;
            }

            internal override int GetId()
            {
                return this.id;
            }

            /// <summary>
            /// Writes one byte code as two hex digits. Codes below 127 and from 160 to 255 pass
            /// through unchanged; others found in winAnsiCodes become 128 + index, and any other
            /// character becomes 0.
            /// </summary>
            internal override int AppendGlyph(PdfCanvas.ContentBuilder output, char c)
            {
                if (c >= '\u007f' && !MathUtil.IsBetween(160, (int)c, 255))
                {
                    int index;
                    for (index = 0; index < PdfCanvas.winAnsiCodes.Length; index++)
                    {
                        if (PdfCanvas.winAnsiCodes[index] == (int)c)
                        {
                            break;
                        }
                    }
                    c = (char)((index >= PdfCanvas.winAnsiCodes.Length) ? 0 : (index + 128));
                }
                int code = (int)c;
                output.AppendText(code.ToString("X2"));
                return c;
            }

            internal override int WriteFontObject(PdfCanvas canvas)
            {
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                builder.Clear().AppendToken("/Type/Font").AppendToken("/Subtype/Type1").AppendToken("/BaseFont").AppendToken("/" + this.baseFont).AppendToken("/Encoding").AppendToken("/WinAnsiEncoding");
                return canvas.AddDictionary(builder.ToString());
            }
        }

        /// <summary>
        /// The paint behind a paint id. ApplyPaint appends operators that paint path on the sides
        /// selected by the canvas's fillPass and strokePass, with matrix an optional pattern
        /// transform of six space-separated numbers.
        /// </summary>
        private abstract class PaintStyle
        {
            internal abstract void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix);
        }

        /// <summary>
        /// Paints the color, then an overlay that darkens or lightens it. A factor up to 1 lays
        /// black with transparency round(factor*255), so 0.5 gives 128; a factor above 1 lays white
        /// with transparency round(255/factor), so 2 gives 128. A factor of 1 adds no overlay.
        /// </summary>
        private class OpacityPaint : PdfCanvas.PaintStyle
        {
            private int color;
            private int overlay;
            internal OpacityPaint(int color, double factor)
            {
                this.color = color;
                this.overlay = -16777216;
                if (factor > 1.0)
                {
                    int level = (int)MathUtil.Round(255.0 / factor);
                    if (level < 255)
                    {
                        this.overlay = (level << 24 | 16777215);
                        return;
                    }
                }
                else
                {
                    int level = (int)MathUtil.Round(factor * 255.0);
                    if (level < 255)
                    {
                        this.overlay = level << 24;
                    }
                }
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                canvas.ApplyColor(ops, path, this.color, matrix, 0);
                if (this.overlay != -16777216)
                {
                    canvas.ApplyColor(ops, path, this.overlay, matrix, 0);
                }
            }
        }

        /// <summary>
        /// A plain color carrying a dash pattern, which ApplyColor records for the current
        /// BuildPaintOp.
        /// </summary>
        private class SolidPaint : PdfCanvas.PaintStyle
        {
            private int color;
            private int dash;
            internal SolidPaint(int color, int dash)
            {
                this.color = color;
                this.dash = dash;
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                canvas.ApplyColor(ops, path, this.color, matrix, this.dash);
            }
        }

        /// <summary>
        /// Tiles an image as a colored tiling pattern whose cell equals the image size, anchored at
        /// (x, y). The image object and cell content are built once. Without a transform, the
        /// pattern object is created on first use and reused; each transformed use adds a new
        /// pattern whose matrix includes the anchor.
        /// </summary>
        private class TilePattern : PdfCanvas.PaintStyle
        {
            private string dictionary;
            private byte[] content;
            private double offsetX;
            private double offsetY;
            private int patternIndex;
            internal TilePattern(PdfCanvas canvas, int[] pixels, int imageWidth, int imageHeight, int x, int y)
            {
                this.Initialize(canvas, pixels, imageWidth, imageHeight, x, y);
            }

            private void Initialize(PdfCanvas canvas, int[] pixels, int imageWidth, int imageHeight, int x, int y)
            {
                this.patternIndex = -1;
                int image = canvas.AddImage(pixels, imageWidth);
                if (image == -1)
                {
                    return;
                }
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                builder.Clear().AppendToken("/PatternType 1").AppendToken("/PaintType 1").AppendToken("/TilingType 2").AppendToken("/Resources <</ProcSet[/PDF /Text /ImageB /ImageC]/XObject<</X0").AppendReference(image).AppendToken(">>>>").AppendToken("/BBox[0 0").AppendRounded(canvas.ScaleX((double)imageWidth)).AppendRounded(canvas.ScaleY((double)imageHeight)).AppendCharToken(']').AppendToken("/XStep").AppendRounded(canvas.ScaleX((double)imageWidth)).AppendToken("/YStep").AppendRounded(canvas.ScaleY((double)imageHeight));
                this.dictionary = builder.ToString();
                this.offsetX = (double)x;
                this.offsetY = (double)y;
                // The cell content scales the image's unit square to the cell; with identity
                // mapping the translation is 0.
                builder.Clear().AppendCharToken('q').AppendRounded(canvas.ScaleX((double)imageWidth)).AppendToken("0 0").AppendRounded(canvas.ScaleY((double)imageHeight)).AppendNumber(-canvas.MapX(0.0)).AppendNumber(-canvas.MapY(0.0)).AppendToken("cm /X0 Do Q");
                this.content = System.Text.Encoding.UTF8.GetBytes(builder.ToString());
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                if (MathUtil.IsNullOrEmpty(matrix))
                {
                    if (this.patternIndex == -1)
                    {
                        PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                        builder.AppendToken(this.dictionary).AppendToken("/Matrix[1 0 0 1").AppendRounded(canvas.MapX(this.offsetX)).AppendRounded(canvas.MapY(this.offsetY)).AppendCharToken(']');
                        this.patternIndex = canvas.AddPattern(builder.ToString(), this.content);
                    }
                    canvas.ApplyPattern(ops, path, this.patternIndex);
                    return;
                }
                string[] parts = matrix.Split(new char[]
                {
                    ' '
                }, StringSplitOptions.RemoveEmptyEntries);
                double a = MathUtil.ParseLeadingDouble(parts[0]);
                double b = MathUtil.ParseLeadingDouble(parts[1]);
                double c = MathUtil.ParseLeadingDouble(parts[2]);
                double d = MathUtil.ParseLeadingDouble(parts[3]);
                double e = MathUtil.ParseLeadingDouble(parts[4]);
                double f = MathUtil.ParseLeadingDouble(parts[5]);
                PdfCanvas.ContentBuilder transformed = new PdfCanvas.ContentBuilder();
                // The anchor goes through the given matrix: e' = e + a*offsetX + c*offsetY and f'
                // = f + b*offsetX + d*offsetY.
                transformed.AppendToken(this.dictionary).AppendToken("/Matrix[").AppendNumber(a).AppendNumber(b).AppendNumber(c).AppendNumber(d).AppendNumber(e + a * this.offsetX + c * this.offsetY).AppendNumber(f + b * this.offsetX + d * this.offsetY).AppendCharToken(']');
                canvas.ApplyPattern(ops, path, canvas.AddPattern(transformed.ToString(), this.content));
            }
        }

        /// <summary>
        /// Draws baseColor, usually a pattern paint, through an affine transform. The constructor
        /// stores the inverse of the given map as a PDF matrix string, and ApplyPaint combines it
        /// with any outer matrix before delegating.
        /// </summary>
        private class TransformPattern : PdfCanvas.PaintStyle
        {
            private string matrixText;
            private int baseColor;
            internal TransformPattern(PdfCanvas canvas, int baseColor, double a, double b, double c, double d, double e, double f)
            {
                this.matrixText = this.InvertMatrix(canvas, a, b, c, d, e, f);
                this.baseColor = baseColor;
            }

            /// <summary>
            /// Inverts x' = a x + b y + c, y' = d x + e y + f into rows m11 m12 m13 and m21 m22
            /// m23, flips the off-diagonal signs for the negated y axis, and writes them in PDF
            /// order m11 m21 m12 m22 m13 m23. A zero determinant gives "", which ApplyPaint treats
            /// as no matrix. With identity ScaleY the divisor steps keep m13 and negate m23, and
            /// the 1e-100 guard avoids division by zero.
            /// </summary>
            private string InvertMatrix(PdfCanvas canvas, double a, double b, double c, double d, double e, double f)
            {
                double det = a * e - b * d;
                if (det == 0.0)
                {
                    return "";
                }
                double m11 = e / det;
                double m12 = -b / det;
                double m13 = (f * b - c * e) / det;
                double m21 = -d / det;
                double m22 = a / det;
                double m23 = (c * d - f * a) / det;
                m12 = -m12;
                double divisor = (m12 == 0.0) ? 1E-100 : (-m12);
                m13 = divisor * canvas.MapY(-m13 / divisor);
                m21 = -m21;
                divisor = ((1.0 - m22 == 0.0) ? 1E-100 : (1.0 - m22));
                m23 = divisor * canvas.MapY(m23 / divisor);
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                builder.AppendNumber(m11).AppendNumber(m21).AppendNumber(m12).AppendNumber(m22).AppendNumber(m13).AppendNumber(m23);
                return builder.ToString().Trim();
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                if (!MathUtil.IsNullOrEmpty(matrix))
                {
                    matrix = matrix.Trim();
                }
                // With no outer matrix the stored one is used alone; with no stored matrix the
                // outer one passes through unchanged.
                if (MathUtil.IsNullOrEmpty(matrix))
                {
                    canvas.ApplyColor(ops, path, this.baseColor, this.matrixText, 0);
                    return;
                }
                if (MathUtil.IsNullOrEmpty(this.matrixText))
                {
                    canvas.ApplyColor(ops, path, this.baseColor, matrix, 0);
                    return;
                }
                string[] outer = matrix.Split(new char[]
                {
                    ' '
                }, StringSplitOptions.RemoveEmptyEntries);
                double a1 = MathUtil.ParseLeadingDouble(outer[0]);
                double b1 = MathUtil.ParseLeadingDouble(outer[1]);
                double c1 = MathUtil.ParseLeadingDouble(outer[2]);
                double d1 = MathUtil.ParseLeadingDouble(outer[3]);
                double e1 = MathUtil.ParseLeadingDouble(outer[4]);
                double f1 = MathUtil.ParseLeadingDouble(outer[5]);
                string[] inner = this.matrixText.Split(new char[]
                {
                    ' '
                }, StringSplitOptions.RemoveEmptyEntries);
                double a2 = MathUtil.ParseLeadingDouble(inner[0]);
                double b2 = MathUtil.ParseLeadingDouble(inner[1]);
                double c2 = MathUtil.ParseLeadingDouble(inner[2]);
                double d2 = MathUtil.ParseLeadingDouble(inner[3]);
                double e2 = MathUtil.ParseLeadingDouble(inner[4]);
                double f2 = MathUtil.ParseLeadingDouble(inner[5]);
                // Combines the two so that a point goes through the stored matrix first and the
                // outer one second: ra = a1*a2 + c1*b2 and re = a1*e2 + c1*f2 + e1.
                double ra = a1 * a2 + c1 * b2;
                double rc = a1 * c2 + c1 * d2;
                double re = a1 * e2 + c1 * f2 + e1;
                double rb = b1 * a2 + d1 * b2;
                double rd = b1 * c2 + d1 * d2;
                double rf = b1 * e2 + d1 * f2 + f1;
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                builder.AppendNumber(ra).AppendNumber(rb).AppendNumber(rc).AppendNumber(rd).AppendNumber(re).AppendNumber(rf);
                canvas.ApplyColor(ops, path, this.baseColor, builder.ToString(), 0);
            }
        }

        /// <summary>
        /// Shading patterns with alpha support. ShadingBody is the pattern dictionary,
        /// ShadingMaskBody a ready "gs" operator for a constant transparency, and ShadingAlphaBody
        /// a second shading used as a luminosity soft mask. Untransformed patterns are created once
        /// and reused; with a matrix, new pattern objects are added on each call.
        /// </summary>
        private abstract class ShadingPatternBase : PdfCanvas.PaintStyle
        {
            protected string ShadingBody;
            protected string ShadingAlphaBody;
            protected string ShadingMaskBody;
            private int patternIndex;
            private int alphaPatternIndex;
            internal ShadingPatternBase()
            {
                this.ShadingBody = "";
                this.ShadingAlphaBody = "";
                this.ShadingMaskBody = "";
                this.patternIndex = -1;
                this.alphaPatternIndex = -1;
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                if (MathUtil.IsNullOrEmpty(matrix))
                {
                    if (!MathUtil.IsNullOrEmpty(this.ShadingMaskBody))
                    {
                        // The alpha operator is put in front of the path, so it takes effect
                        // inside the q ... Q that AppendPatternPaint wraps around it.
                        path = this.ShadingMaskBody + path;
                    }
                    else if (!MathUtil.IsNullOrEmpty(this.ShadingAlphaBody))
                    {
                        if (this.alphaPatternIndex == -1)
                        {
                            this.alphaPatternIndex = canvas.AddPatternDict(this.ShadingAlphaBody);
                        }
                        path = this.BuildSoftMask(canvas, path, this.alphaPatternIndex) + path;
                    }
                    if (this.patternIndex == -1)
                    {
                        this.patternIndex = canvas.AddPatternDict(this.ShadingBody);
                    }
                    canvas.ApplyPattern(ops, path, this.patternIndex);
                    return;
                }
                if (!MathUtil.IsNullOrEmpty(this.ShadingMaskBody))
                {
                    path = this.ShadingMaskBody + path;
                }
                else if (!MathUtil.IsNullOrEmpty(this.ShadingAlphaBody))
                {
                    string alphaDictionary = this.ShadingAlphaBody + "/Matrix[" + matrix + "]";
                    path = this.BuildSoftMask(canvas, path, canvas.AddPatternDict(alphaDictionary)) + path;
                }
                string dictionary = this.ShadingBody + "/Matrix[" + matrix + "]";
                canvas.ApplyPattern(ops, path, canvas.AddPatternDict(dictionary));
            }

            /// <summary>
            /// Builds a gray transparency-group form that paints the path with the alpha pattern,
            /// wraps it in a luminosity SMask ExtGState, and returns its "/Gn gs" operator.
            /// Brighter mask values leave the shading more opaque.
            /// </summary>
            private string BuildSoftMask(PdfCanvas canvas, string path, int alphaPattern)
            {
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                builder.Clear().AppendToken("/Subtype/Form").AppendToken("/Resources 1 0 R").AppendToken("/BBox[").AppendRounded(canvas.MapX((double)canvas.GetWidth())).AppendRounded(canvas.MapY((double)canvas.GetHeight())).AppendRounded(canvas.MapX(0.0)).AppendRounded(canvas.MapY(0.0)).AppendToken("]").AppendToken("/Group<</S/Transparency/CS/DeviceGray/I true>>");
                string formDictionary = builder.ToString();
                builder.Clear().AppendToken("0 J").AppendNumber(canvas.ScaleX(1.0)).AppendCharToken('w').AppendToken("/Pattern cs").AppendToken("/P" + alphaPattern.ToString()).AppendToken("scn").AppendToken("/Pattern CS").AppendToken("/P" + alphaPattern.ToString()).AppendToken("SCN").AppendToken(path).AppendToken("B*");
                int form = canvas.AddTextObject(formDictionary, builder.ToString());
                builder.Clear().AppendToken("/SMask<</S/Luminosity/G").AppendReference(form).AppendToken(">>");
                int state = canvas.AddExtGState(builder.ToString());
                return builder.Clear().AppendToken("/G" + state.ToString()).AppendToken("gs").ToString();
            }
        }

        /// <summary>
        /// A linear shading between (StartX, StartY) and (EndX, EndY), built on first use.
        /// ShadingColors[0] encodes alpha: a negative value is a constant transparency (negated), 0
        /// means none, and a positive value is an alpha function object. Entries 1 to 3 are RGB
        /// functions; with fewer than four entries, [1] is a single gray function. Extend keeps the
        /// end colors beyond the axis.
        /// </summary>
        private class AxialShading : PdfCanvas.ShadingPatternBase
        {
            protected int[] ShadingColors;
            protected double StartX;
            protected double StartY;
            protected double EndX;
            protected double EndY;
            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                if (MathUtil.IsNullOrEmpty(this.ShadingBody))
                {
                    double x1 = canvas.MapX(this.StartX);
                    double y1 = canvas.MapY(this.StartY);
                    double x2 = canvas.MapX(this.EndX);
                    double y2 = canvas.MapY(this.EndY);
                    PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                    builder.Clear().AppendToken("/ShadingType 2").AppendToken("/Coords[").AppendRounded(x1).AppendRounded(y1).AppendRounded(x2).AppendRounded(y2).AppendToken("]").AppendToken("/Extend[true true]");
                    if (this.ShadingColors.Length < 4)
                    {
                        builder.AppendToken("/ColorSpace/DeviceGray").AppendToken("/Function").AppendReference(this.ShadingColors[1]);
                    }
                    else
                    {
                        builder.AppendToken("/ColorSpace/DeviceRGB").AppendToken("/Function[").AppendReference(this.ShadingColors[1]).AppendReference(this.ShadingColors[2]).AppendReference(this.ShadingColors[3]).AppendCharToken(']');
                    }
                    int shading = canvas.AddDictionary(builder.ToString());
                    builder.Clear().AppendToken("/PatternType 2").AppendToken("/Shading").AppendReference(shading);
                    this.ShadingBody = builder.ToString();
                    int alpha = this.ShadingColors[0];
                    if (alpha < 0)
                    {
                        this.ShadingMaskBody = canvas.GetAlphaState(-alpha, true, true);
                    }
                    if (alpha > 0)
                    {
                        builder.Clear().AppendToken("/ShadingType 2").AppendToken("/Coords[").AppendRounded(x1).AppendRounded(y1).AppendRounded(x2).AppendRounded(y2).AppendToken("]").AppendToken("/ColorSpace/DeviceGray").AppendToken("/Extend[true true]").AppendToken("/Function").AppendReference(alpha);
                        shading = canvas.AddDictionary(builder.ToString());
                        builder.Clear().AppendToken("/PatternType 2").AppendToken("/Shading").AppendReference(shading);
                        this.ShadingAlphaBody = builder.ToString();
                    }
                }
                base.ApplyPaint(canvas, ops, path, matrix);
            }
        }

        private class AxialGradientPaint : PdfCanvas.AxialShading
        {
            /// <summary>
            /// The endpoints are shifted by 0.5 to pixel centres.
            /// </summary>
            internal AxialGradientPaint(PdfCanvas canvas, double x1, double y1, double x2, double y2, int[] stops, bool periodic)
            {
                this.StartX = x1 + 0.5;
                this.StartY = y1 + 0.5;
                this.EndX = x2 + 0.5;
                this.EndY = y2 + 0.5;
                this.ShadingColors = PdfCanvas.AxialGradientPaint.BuildColorFunction(canvas, stops);
            }

            /// <summary>
            /// Turns stops [pos0, color0, pos1, color1, ...] into the ShadingColors layout. An end
            /// of -16777216 borrows the other end's RGB, so only the opacity changes. Two stops
            /// make per-channel two-sample functions; more make a stitching function whose bounds
            /// are positions divided by the last one. Matching transparency yields a constant
            /// -transparency in [0]; otherwise [0] is an opacity function.
            /// </summary>
            internal static int[] BuildColorFunction(PdfCanvas canvas, int[] stops)
            {
                int[] functions = new int[4];
                if (stops.Length <= 4)
                {
                    int startColor = stops[1];
                    int endColor = stops[3];
                    if (endColor == -16777216)
                    {
                        endColor |= (startColor & 16777215);
                    }
                    if (startColor == -16777216)
                    {
                        startColor |= (endColor & 16777215);
                    }
                    functions[1] = PdfCanvas.AxialGradientPaint.BuildChannelFunction(canvas, startColor, endColor, 16);
                    functions[2] = PdfCanvas.AxialGradientPaint.BuildChannelFunction(canvas, startColor, endColor, 8);
                    functions[3] = PdfCanvas.AxialGradientPaint.BuildChannelFunction(canvas, startColor, endColor, 0);
                    if ((startColor & -16777216) == (endColor & -16777216))
                    {
                        functions[0] = -(startColor >> 24 & 255);
                    }
                    else
                    {
                        functions[0] = PdfCanvas.AxialGradientPaint.BuildChannelFunction(canvas, startColor, endColor, 24);
                    }
                    return functions;
                }
                // The samples {0,255} give the identity function, which each stitched piece remaps
                // through Encode.
                int linear = canvas.GetSampledFunction(new byte[]
                {
                    0,
                    255
                });
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                bool sameAlpha = true;
                builder.AppendToken("/FunctionType 3/Domain[0 1]/Functions[");
                for (int i = 2; i < stops.Length; i += 2)
                {
                    sameAlpha = (sameAlpha && (stops[i - 1] & -16777216) == (stops[i + 1] & -16777216));
                    builder.AppendReference(linear);
                }
                builder.AppendToken("]");
                int lastPosition = stops[stops.Length - 2];
                // Positions 0, 64 and 256 give Bounds [0.25]. A last position of 0 or less falls
                // back to 1/256.
                double scale = (lastPosition <= 0) ? 0.00390625 : (1.0 / (double)lastPosition);
                builder.AppendToken("/Bounds[");
                for (int j = 2; j < stops.Length - 2; j += 2)
                {
                    builder.AppendNumber((double)stops[j] * scale);
                }
                builder.AppendToken("]");
                string header = builder.ToString();
                functions[1] = canvas.AddDictionary(header + PdfCanvas.AxialGradientPaint.AppendEncodeArray(builder, stops, 16));
                functions[2] = canvas.AddDictionary(header + PdfCanvas.AxialGradientPaint.AppendEncodeArray(builder, stops, 8));
                functions[3] = canvas.AddDictionary(header + PdfCanvas.AxialGradientPaint.AppendEncodeArray(builder, stops, 0));
                if (sameAlpha)
                {
                    functions[0] = -(stops[1] >> 24 & 255);
                }
                else
                {
                    functions[0] = canvas.AddDictionary(header + PdfCanvas.AxialGradientPaint.AppendEncodeArray(builder, stops, 24));
                }
                return functions;
            }

            /// <summary>
            /// Builds a two-sample function for one byte channel. The top byte is inverted (255 -
            /// t), so the samples are opacities.
            /// </summary>
            private static int BuildChannelFunction(PdfCanvas canvas, int startColor, int endColor, int shift)
            {
                byte[] samples = new byte[]
                {
                    (byte)(startColor >> shift & 255),
                    (byte)(endColor >> shift & 255)
                };
                if (shift == 24)
                {
                    samples[0] = (byte)(255 - samples[0]);
                    samples[1] = (byte)(255 - samples[1]);
                }
                return canvas.GetSampledFunction(samples);
            }

            /// <summary>
            /// Writes the Encode array: for each interval, the channel's start and end values
            /// divided by 255, with ends of -16777216 borrowing RGB as in BuildColorFunction.
            /// </summary>
            internal static string AppendEncodeArray(PdfCanvas.ContentBuilder builder, int[] stops, int shift)
            {
                builder.Clear().AppendToken("/Encode[");
                for (int i = 2; i < stops.Length; i += 2)
                {
                    int startColor = stops[i - 1];
                    int endColor = stops[i + 1];
                    if (endColor == -16777216)
                    {
                        endColor |= (startColor & 16777215);
                    }
                    if (startColor == -16777216)
                    {
                        startColor |= (endColor & 16777215);
                    }
                    int startValue = startColor >> shift & 255;
                    int endValue = endColor >> shift & 255;
                    if (shift == 24)
                    {
                        startValue = 255 - startValue;
                        endValue = 255 - endValue;
                    }
                    builder.AppendNumber((double)startValue / 255.0).AppendNumber((double)endValue / 255.0);
                }
                return builder.AppendToken("]").ToString();
            }
        }

        /// <summary>
        /// A circular shading built on first use and stretched vertically by Aspect through the
        /// pattern matrix. Radius holds the centre x, CenterX the centre y and CenterY the radius.
        /// The centre y is divided by Aspect so that the matrix brings it back to the right place.
        /// ColorStops follows the ShadingColors layout.
        /// </summary>
        private class RadialShading : PdfCanvas.ShadingPatternBase
        {
            protected double Radius;
            protected double CenterX;
            protected double CenterY;
            protected double Aspect;
            protected int[] ColorStops;
            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                if (MathUtil.IsNullOrEmpty(this.ShadingBody))
                {
                    double x = canvas.MapX(this.Radius);
                    double y = canvas.MapY(this.CenterX) / this.Aspect;
                    double radius = canvas.ScaleX(this.CenterY);
                    PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                    builder.Clear().AppendToken("/ShadingType 3").AppendToken("/Coords[").AppendRounded(x).AppendNumber(y).AppendInt(0).AppendRounded(x).AppendNumber(y).AppendRounded(radius).AppendCharToken(']').AppendToken("/Extend[true true]");
                    if (this.ColorStops.Length < 4)
                    {
                        builder.AppendToken("/ColorSpace/DeviceGray").AppendToken("/Function").AppendReference(this.ColorStops[1]);
                    }
                    else
                    {
                        builder.AppendToken("/ColorSpace/DeviceRGB").AppendToken("/Function[").AppendReference(this.ColorStops[1]).AppendReference(this.ColorStops[2]).AppendReference(this.ColorStops[3]).AppendCharToken(']');
                    }
                    int shading = canvas.AddDictionary(builder.ToString());
                    builder.Clear().AppendToken("/PatternType 2").AppendToken("/Shading").AppendReference(shading).AppendToken("/Matrix[1 0 0").AppendNumber(this.Aspect).AppendToken("0 0]");
                    this.ShadingBody = builder.ToString();
                    int alpha = this.ColorStops[0];
                    if (alpha < 0)
                    {
                        this.ShadingMaskBody = canvas.GetAlphaState(-alpha, true, true);
                    }
                    if (alpha > 0)
                    {
                        builder.Clear().AppendToken("/ShadingType 3").AppendToken("/Coords[").AppendRounded(x).AppendNumber(y).AppendInt(0).AppendRounded(x).AppendNumber(y).AppendRounded(radius).AppendCharToken(']').AppendToken("/ColorSpace/DeviceGray").AppendToken("/Extend[true true]").AppendToken("/Function").AppendReference(alpha);
                        shading = canvas.AddDictionary(builder.ToString());
                        builder.Clear().AppendToken("/PatternType 2").AppendToken("/Shading").AppendReference(shading).AppendToken("/Matrix[1 0 0").AppendNumber(this.Aspect).AppendToken("0 0]");
                        this.ShadingAlphaBody = builder.ToString();
                    }
                }
                base.ApplyPaint(canvas, ops, path, matrix);
            }
        }

        private class RadialGradientPaint : PdfCanvas.RadialShading
        {
            internal RadialGradientPaint(PdfCanvas canvas, int[] stops, int centerX, int centerY, int radiusX, int radiusY, bool periodic)
            {
                this.Radius = (double)centerX;
                this.CenterX = (double)centerY;
                this.CenterY = (double)radiusX;
                // Aspect is radiusY/radiusX, with radiusX floored at 0.0001; radii 40 and 20 give
                // 0.5.
                this.Aspect = (double)radiusY / Math.Max(0.0001, (double)radiusX);
                this.ColorStops = PdfCanvas.AxialGradientPaint.BuildColorFunction(canvas, stops);
            }
        }

        /// <summary>
        /// Paints baseColor, then an axial overlay from BuildStopFunction that darkens or lightens
        /// it along the axis.
        /// </summary>
        private class StopGradientPaint : PdfCanvas.AxialShading
        {
            private int baseColor;
            internal StopGradientPaint(PdfCanvas canvas, int[] stops, int baseColor, double x1, double y1, double x2, double y2, bool periodic)
            {
                this.Initialize(PdfCanvas.StopGradientPaint.BuildStopFunction(canvas, stops), baseColor, x1, y1, x2, y2, periodic);
            }

            internal StopGradientPaint(int[] functions, int baseColor, double x1, double y1, double x2, double y2, bool periodic)
            {
                this.Initialize(functions, baseColor, x1, y1, x2, y2, periodic);
            }

            private void Initialize(int[] functions, int baseColor, double x1, double y1, double x2, double y2, bool periodic)
            {
                this.StartX = x1;
                this.StartY = y1;
                this.EndX = x2;
                this.EndY = y2;
                this.baseColor = baseColor;
                this.ShadingColors = functions;
            }

            /// <summary>
            /// Converts stops [position, level], where level 1024 is neutral, into overlay values
            /// through AddStop. Each value packs the overlay opacity in its high byte and white
            /// (255) or black (0) in its low byte. functions[1] shades gray from the low byte, and
            /// functions[0], being positive, becomes the soft mask from the high byte. When the
            /// last position is below 800, positions are multiplied by 1024, which only refines the
            /// +1 steps because bounds are later divided by the last position.
            /// </summary>
            internal static int[] BuildStopFunction(PdfCanvas canvas, int[] stops)
            {
                int[] functions = new int[2];
                int shift = 0;
                if (MathUtil.ArrayLength(stops) >= 2 && stops[stops.Length - 2] < 800)
                {
                    shift = 10;
                }
                List<int> list = new List<int>();
                for (int i = 0; i < stops.Length; i += 2)
                {
                    int level = stops[i + 1];
                    int position = stops[i] << shift;
                    // A neutral stop becomes near-neutral stops matching each non-neutral
                    // neighbour: 0.999 beside a darker one and 1.001 beside a lighter one. The
                    // overlay thus fades to zero opacity in the neighbour's color, with the
                    // following-side stop placed one unit later.
                    if (level == 1024)
                    {
                        if (i > 1)
                        {
                            int previous = stops[i - 1];
                            if (previous > 1024)
                            {
                                PdfCanvas.StopGradientPaint.AddStop(list, position, 1.001);
                            }
                            if (previous < 1024)
                            {
                                PdfCanvas.StopGradientPaint.AddStop(list, position, 0.999);
                            }
                        }
                        if (i + 3 < stops.Length)
                        {
                            int following = stops[i + 3];
                            if (following > 1024)
                            {
                                PdfCanvas.StopGradientPaint.AddStop(list, position + 1, 1.001);
                            }
                            if (following < 1024)
                            {
                                PdfCanvas.StopGradientPaint.AddStop(list, position + 1, 0.999);
                            }
                        }
                    }
                    else
                    {
                        PdfCanvas.StopGradientPaint.AddStop(list, position, (double)level / 1024.0);
                    }
                }
                // With two stops, the low and high bytes each get a two-sample function.
                if (list.Count <= 4)
                {
                    int startValue = list[1];
                    int endValue = list[3];
                    byte[] lowBytes = new byte[]
                    {
                        (byte)(startValue & 255),
                        (byte)(endValue & 255)
                    };
                    functions[1] = canvas.GetSampledFunction(lowBytes);
                    byte[] highBytes = new byte[]
                    {
                        (byte)(startValue >> 8 & 255),
                        (byte)(endValue >> 8 & 255)
                    };
                    functions[0] = canvas.GetSampledFunction(highBytes);
                    return functions;
                }
                int linear = canvas.GetSampledFunction(new byte[]
                {
                    0,
                    255
                });

                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                builder.AppendToken("/FunctionType 3/Domain[0 1]/Functions[");
                for (int j = 2; j < list.Count; j += 2)
                {
                    builder.AppendReference(linear);
                }
                builder.AppendCharToken(']');
                int lastPosition = list[list.Count - 2];
                double scale = (lastPosition <= 0) ? 0.00390625 : (1.0 / (double)lastPosition);
                builder.AppendToken("/Bounds[");
                for (int k = 2; k < list.Count - 2; k += 2)
                {
                    builder.AppendNumber((double)list[k] * scale);
                }
                builder.AppendCharToken(']');
                string header = builder.ToString();
                int[] values = list.ToArray();
                functions[0] = canvas.AddDictionary(header + PdfCanvas.AxialGradientPaint.AppendEncodeArray(builder, values, 8));
                functions[1] = canvas.AddDictionary(header + PdfCanvas.AxialGradientPaint.AppendEncodeArray(builder, values, 0));
                return functions;
            }

            /// <summary>
            /// A factor below 1 gives black with opacity (1 - factor)*255, so 0.5 gives 128; a
            /// factor of 1 or more gives white with (1 - 1/factor)*255, so 2 gives 128. Both 0.999
            /// and 1.001 round to 0.
            /// </summary>
            private static void AddStop(List<int> list, int position, double factor)
            {
                list.Add(position);
                int white = (!(factor >= 1.0)) ? 0 : 255;
                int level = (int)MathUtil.Round(((factor >= 1.0) ? (1.0 - 1.0 / factor) : (1.0 - factor)) * 255.0);
                list.Add(level << 8 | white);
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                canvas.ApplyColor(ops, path, this.baseColor, matrix, 0);
                base.ApplyPaint(canvas, ops, path, matrix);
            }
        }

        /// <summary>
        /// The radial counterpart of StopGradientPaint: baseColor followed by a BuildStopFunction
        /// overlay, with fields in RadialShading's layout.
        /// </summary>
        private class RadialStopPaint : PdfCanvas.RadialShading
        {
            private int baseColor;
            internal RadialStopPaint(PdfCanvas canvas, int[] stops, int baseColor, int centerX, int centerY, int radiusX, int radiusY)
            {
                this.Radius = (double)centerX;
                this.CenterX = (double)centerY;
                this.CenterY = (double)radiusX;
                this.Aspect = (double)radiusY / Math.Max(0.0001, (double)radiusX);
                this.baseColor = baseColor;
                this.ColorStops = PdfCanvas.StopGradientPaint.BuildStopFunction(canvas, stops);
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                canvas.ApplyColor(ops, path, this.baseColor, matrix, 0);
                base.ApplyPaint(canvas, ops, path, matrix);
            }
        }

        /// <summary>
        /// Paints the shape twice under complementary rectangle clips: firstColor over the far
        /// part, from position to the canvas edge, and secondColor over the near part, from 0 to
        /// position. The clip rectangles use the canvas size at first use and are then reused.
        /// </summary>
        private class ClipPaint : PdfCanvas.PaintStyle
        {
            private bool horizontal;
            private int position;
            private int firstColor;
            private int secondColor;
            private string farClip;
            private string nearClip;
            internal ClipPaint(bool horizontal, int position, int firstColor, int secondColor)
            {
                this.horizontal = horizontal;
                this.position = position;
                this.firstColor = firstColor;
                this.secondColor = secondColor;
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                if (MathUtil.IsNullOrEmpty(this.farClip))
                {
                    int w = canvas.GetWidth();
                    int h = canvas.GetHeight();
                    PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                    if (this.horizontal)
                    {
                        builder.Clear().AppendNumber(canvas.MapX(0.0)).AppendNumber(canvas.MapY((double)this.position)).AppendNumber(canvas.ScaleX((double)w)).AppendNumber(canvas.ScaleY((double)this.position)).AppendToken("re W n");
                    }
                    else
                    {
                        builder.Clear().AppendNumber(canvas.MapX(0.0)).AppendNumber(canvas.MapY((double)h)).AppendNumber(canvas.ScaleX((double)this.position)).AppendNumber(canvas.ScaleY((double)h)).AppendToken("re W n");
                    }
                    this.nearClip = builder.ToString();
                    if (this.horizontal)
                    {
                        builder.Clear().AppendNumber(canvas.MapX(0.0)).AppendNumber(canvas.MapY((double)h)).AppendNumber(canvas.ScaleX((double)w)).AppendNumber(canvas.ScaleY((double)Math.Max(0, h - this.position))).AppendToken("re W n");
                    }
                    else
                    {
                        builder.Clear().AppendNumber(canvas.MapX((double)this.position)).AppendNumber(canvas.MapY((double)h)).AppendNumber(canvas.ScaleX((double)Math.Max(0, w - this.position))).AppendNumber(canvas.ScaleY((double)h)).AppendToken("re W n");
                    }
                    this.farClip = builder.ToString();
                }
                canvas.ApplyColor(ops, this.farClip + path, this.firstColor, matrix, 0);
                canvas.ApplyColor(ops, this.nearClip + path, this.secondColor, matrix, 0);
            }
        }

        /// <summary>
        /// Paints a plain color through ApplyColor.
        /// </summary>
        private class PatternPaint : PdfCanvas.PaintStyle
        {
            private int color;
            internal PatternPaint(int color, int reserved)
            {
                this.color = color;
            }

            internal override void ApplyPaint(PdfCanvas canvas, StringBuilder ops, string path, string matrix)
            {
                canvas.ApplyColor(ops, path, this.color, matrix, 0);
            }
        }

        /// <summary>
        /// A path piece in pixel coordinates with its own stroke color. AppendMoveTo skips the
        /// moveto when the segment starts within 1e-5 of the previous end, so consecutive segments
        /// form one subpath.
        /// </summary>
        private abstract class PathSegment
        {
            internal double StartX;
            internal double StartY;
            internal double EndX;
            internal double EndY;
            internal int StrokeColor;
            internal abstract void AppendSegment(PdfCanvas canvas, PdfCanvas.ContentBuilder output);

            internal PathSegment(double startX, double startY, double endX, double endY, int strokeColor)
            {
                this.StartX = startX;
                this.StartY = startY;
                this.EndX = endX;
                this.EndY = endY;
                this.StrokeColor = strokeColor;
            }

            /// <summary>
            /// Start and end are compared after rounding to thousandths.
            /// </summary>
            internal bool IsDegenerate()
            {
                return MathUtil.Round(this.StartX * 1000.0) == MathUtil.Round(this.EndX * 1000.0) && MathUtil.Round(this.StartY * 1000.0) == MathUtil.Round(this.EndY * 1000.0);
            }

            internal void AppendMoveTo(PdfCanvas canvas, PdfCanvas.ContentBuilder output, double prevX, double prevY)
            {
                if (prevX == 1.7e+308 || prevY == 1.7e+308 || Math.Abs(this.StartX - prevX) > 1E-05 || Math.Abs(this.StartY - prevY) > 1E-05)
                {
                    output.AppendRounded(canvas.MapX(this.StartX)).AppendRounded(canvas.MapY(this.StartY)).AppendToken("m");
                }
                this.AppendSegment(canvas, output);
            }

            /// <summary>
            /// Strokes this segment alone in its own color with butt caps. DrawPath uses it when a
            /// path's edges differ in color.
            /// </summary>
            internal void WriteSegment(PdfCanvas canvas)
            {
                PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                builder.AppendToken("0 J");
                this.AppendMoveTo(canvas, builder, 1.7e+308, 1.7e+308);
                canvas.AppendOp(canvas.BuildPaintOp(builder.ToString(), this.StrokeColor, -16777216));
            }
        }

        private class LineSegment : PdfCanvas.PathSegment
        {
            internal LineSegment(double startX, double startY, double endX, double endY, int strokeColor) : base(startX, startY, endX, endY, strokeColor)
            {
            }

            internal override void AppendSegment(PdfCanvas canvas, PdfCanvas.ContentBuilder output)
            {
                // Zero-length lines emit nothing.
                if (this.IsDegenerate())
                {
                    return;
                }
                output.AppendRounded(canvas.MapX(this.EndX)).AppendRounded(canvas.MapY(this.EndY)).AppendCharToken('l');
            }
        }

        /// <summary>
        /// An elliptical arc about a centre, given by start and end angles and written as a chain
        /// of cubic Béziers.
        /// </summary>
        private class CurveSegment : PdfCanvas.PathSegment
        {
            private double centerX;
            private double centerY;
            private double radiusX;
            private double radiusY;
            private double startAngle;
            private double endAngle;
            private bool reversed;
            internal CurveSegment(double centerX, double centerY, double radiusX, double radiusY, double startAngle, double endAngle, double startX, double startY, double endX, double endY, int strokeColor, bool reversed) : base(startX, startY, endX, endY, strokeColor)
            {
                this.centerX = centerX;
                this.centerY = centerY;
                this.radiusX = radiusX;
                this.radiusY = radiusY;
                this.startAngle = startAngle;
                this.endAngle = endAngle;
                this.reversed = reversed;
            }

            /// <summary>
            /// For a unit-circle arc spanning twice halfAngle, symmetric about the x axis, returns
            /// the start point (cos, -sin) and the first control point ((4 - x0)/3, (1 - x0)(3 -
            /// x0)/(3 y0)). The end point and second control point are their mirror images across
            /// the x axis.
            /// </summary>
            private void ComputeArcControl(double halfAngle, out double x0, out double y0, out double x1, out double y1)
            {
                double radians = MathUtil.toRadians(halfAngle);
                x0 = Math.Cos(radians);
                y0 = -Math.Sin(radians);
                x1 = (4.0 - x0) / 3.0;
                y1 = (1.0 - x0) * (3.0 - x0) / (3.0 * y0);
            }

            /// <summary>
            /// Normalizes both angles and the sweep to 0..360. Zero radii or a zero sweep emit a
            /// straight line to the end point, so equal start and end angles do not give a full
            /// circle. Pieces are 30 degrees, with the remainder taken whole once it is below 35,
            /// and remainders under 2.5 degrees dropped after the first piece: 90 gives 30,30,30;
            /// 100 gives 30,30,30,10; 62 gives 30,32.
            /// </summary>
            internal override void AppendSegment(PdfCanvas canvas, PdfCanvas.ContentBuilder output)
            {
                double cx = canvas.MapX(this.centerX);
                double cy = canvas.MapY(this.centerY);
                double rx = canvas.ScaleX(this.radiusX);
                double ry = canvas.ScaleY(this.radiusY);
                this.startAngle = MathUtil.Mod(this.startAngle, 360.0);
                this.endAngle = MathUtil.Mod(this.endAngle, 360.0);
                double sweep = MathUtil.Mod(this.endAngle - this.startAngle, 360.0);
                if ((rx == 0.0 && ry == 0.0) || sweep == 0.0)
                {
                    output.AppendRounded(canvas.MapX(this.EndX)).AppendRounded(canvas.MapY(this.EndY)).AppendCharToken('l');
                    return;
                }
                List<double> points = new List<double>();
                double done = 0.0;
                do
                {
                    double step = (sweep - done >= 35.0) ? 30.0 : (sweep - done);
                    double p0x;
                    double p0y;
                    double p1x;
                    double p1y;
                    this.ComputeArcControl(step / 2.0, out p0x, out p0y, out p1x, out p1y);
                    double p2x = p1x;
                    double p2y = -p1y;
                    double p3x = p0x;
                    double p3y = -p0y;
                    // Each piece is rotated to its mid angle, then x and y are swapped to match
                    // the angle convention, then it is scaled by the radii about the centre.
                    double mid = MathUtil.toRadians(this.startAngle + done + step / 2.0);
                    double cos = Math.Cos(mid);
                    double sin = Math.Sin(mid);
                    double rotated = p0x * cos - p0y * sin;
                    double rotatedY = p0x * sin + p0y * cos;
                    p0x = rotated;
                    p0y = rotatedY;
                    rotated = p1x * cos - p1y * sin;
                    rotatedY = p1x * sin + p1y * cos;
                    p1x = rotated;
                    p1y = rotatedY;
                    rotated = p2x * cos - p2y * sin;
                    rotatedY = p2x * sin + p2y * cos;
                    p2x = rotated;
                    p2y = rotatedY;
                    rotated = p3x * cos - p3y * sin;
                    rotatedY = p3x * sin + p3y * cos;
                    p3x = rotated;
                    p3y = rotatedY;
                    MathUtil.Swap<double>(ref p0x, ref p0y);
                    MathUtil.Swap<double>(ref p1x, ref p1y);
                    MathUtil.Swap<double>(ref p2x, ref p2y);
                    MathUtil.Swap<double>(ref p3x, ref p3y);
                    p0x = cx + rx * p0x;
                    p0y = cy + ry * p0y;
                    p1x = cx + rx * p1x;
                    p1y = cy + ry * p1y;
                    p2x = cx + rx * p2x;
                    p2y = cy + ry * p2y;
                    p3x = cx + rx * p3x;
                    p3y = cy + ry * p3y;
                    // Swapping before the flat list is reversed turns each pair back into x,y
                    // after the reversal, so reversed arcs are written from end to start.
                    if (this.reversed)
                    {
                        MathUtil.Swap<double>(ref p0x, ref p0y);
                        MathUtil.Swap<double>(ref p1x, ref p1y);
                        MathUtil.Swap<double>(ref p2x, ref p2y);
                        MathUtil.Swap<double>(ref p3x, ref p3y);
                    }
                    points.Add(p0x);
                    points.Add(p0y);
                    points.Add(p1x);
                    points.Add(p1y);
                    points.Add(p2x);
                    points.Add(p2y);
                    points.Add(p3x);
                    points.Add(p3y);
                    done += step;
                }
                while (sweep - done >= 2.5);
                if (this.reversed)
                {
                    points.Reverse();
                }
                // Each piece's first point is skipped because the path is already there. i steps
                // by 8 values and writes the two control points and the end point with 'c'.
                for (int i = 2; i < points.Count; i += 8)
                {
                    output.AppendRounded(points[i]).AppendRounded(points[i + 1]).AppendRounded(points[i + 2]).AppendRounded(points[i + 3]).AppendRounded(points[i + 4]).AppendRounded(points[i + 5]).AppendCharToken('c');
                }
            }
        }

        /// <summary>
        /// Stores simple path drawing operations and outputs them as PDF path commands.
        /// </summary>
        internal class PathBuilder
        {
            /// <summary>
            /// uniformColor stays true while every segment has firstColor; DrawPath then paints the
            /// segments as one path.
            /// </summary>
            private bool uniformColor;
            private int firstColor;
            /// <summary>
            /// Clear the buffered data.
            /// </summary>
            internal void Clear()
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
            /// Shifts every coordinate by 0.5 to the pixel centre before storing the segment.
            /// </summary>
            internal void AddLineSegment(double x1, double y1, double x2, double y2, int color, bool reserved)
            {
                x1 += 0.5;
                y1 += 0.5;
                x2 += 0.5;
                y2 += 0.5;
                this.TrackColor(color);
                this.segments.Add(new PdfCanvas.LineSegment(x1, y1, x2, y2, color));
            }

            /// <summary>
            /// Add an arc to this buffer.
            /// </summary>
            internal void AddCurveSegment(double centerX, double centerY, int radiusX, int radiusY, double startX, double startY, double endX, double endY, int color)
            {
                // The angles come from the start and end points relative to the centre, with y
                // flipped; all points are shifted by 0.5.
                centerX += 0.5;
                centerY += 0.5;
                startX += 0.5;
                startY += 0.5;
                endX += 0.5;
                endY += 0.5;
                this.TrackColor(color);
                this.segments.Add(new PdfCanvas.CurveSegment(centerX, centerY, radiusX, radiusY, MathUtil.DirectionAngle(startX - centerX, centerY - startY), MathUtil.DirectionAngle(endX - centerX, centerY - endY), startX, startY, endX, endY, color, false));
            }

            internal void AddArcSegment(double centerX, double centerY, int radiusX, int radiusY, double startAngle, double endAngle, double startX, double startY, double endX, double endY, int color, bool reversed)
            {
                // Uses explicit angles. When reversed is set, the start and end points are
                // swapped, so the stored start is where the drawn path actually begins.
                centerX += 0.5;
                centerY += 0.5;
                startX += 0.5;
                startY += 0.5;
                endX += 0.5;
                endY += 0.5;
                this.TrackColor(color);
                this.segments.Add(new PdfCanvas.CurveSegment(centerX, centerY, radiusX, radiusY, startAngle, endAngle, reversed ? endX : startX, reversed ? endY : startY, reversed ? startX : endX, reversed ? startY : endY, color, reversed));
            }

            /// <summary>
            /// Writes the segments as one subpath with butt caps, closing it with "h" when close is
            /// set or when the last end matches the first start to the thousandth.
            /// </summary>
            internal void WritePath(PdfCanvas canvas, PdfCanvas.ContentBuilder output, bool close)
            {
                output.AppendToken("0 J");
                double prevX = 1.7e+308;
                double prevY = 1.7e+308;
                for (int i = 0; i < this.segments.Count; i++)
                {
                    PdfCanvas.PathSegment segment = this.segments[i];
                    segment.AppendMoveTo(canvas, output, prevX, prevY);
                    prevX = segment.EndX;
                    prevY = segment.EndY;
                }
                if (close || (MathUtil.Round(prevX * 1000.0) == MathUtil.Round(this.segments[0].StartX * 1000.0) && MathUtil.Round(prevY * 1000.0) == MathUtil.Round(this.segments[0].StartY * 1000.0)))
                {
                    output.AppendToken("h");
                }
            }

            /// <summary>
            /// Commit the path to the PDF content.
            /// </summary>
            internal long DrawPath(PdfCanvas canvas, int fillColor, bool mergeEdge, bool fillOnly)
            {
                // Returns -1 for an empty path and 0 otherwise.
                if (this.segments.Count <= 0)
                {
                    return -1L;
                }
                // A fill or a single edge color is painted as one path. The edge is dropped when
                // fillOnly is set, or when mergeEdge is set and the edge color equals the fill.
                if (fillColor != -16777216 || this.uniformColor)
                {
                    PdfCanvas.ContentBuilder builder = new PdfCanvas.ContentBuilder();
                    this.WritePath(canvas, builder, fillColor != -16777216);
                    int edgeColor = this.uniformColor && !fillOnly && (this.firstColor != fillColor || !mergeEdge) ? this.firstColor : -16777216;
                    canvas.AppendOp(canvas.BuildPaintOp(builder.ToString(), edgeColor, fillColor));
                }
                // With mixed edge colors, unless fillOnly is set, each segment is then stroked
                // separately in its own color.
                if (!(this.uniformColor | fillOnly))
                {
                    for (int i = 0; i < this.segments.Count; i++)
                    {
                        this.segments[i].WriteSegment(canvas);
                    }
                }
                return 0L;
            }

            private List<PdfCanvas.PathSegment> segments = new List<PdfCanvas.PathSegment>();
        }
    }
}
