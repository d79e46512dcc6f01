using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ChartDirector.Internal
{
    //
    // The bitmap that DrawRecorder replays its drawing commands onto. It holds one int per pixel in the
    // ChartDirector color format 0xTTRRGGBB, in which the high byte is the transparency (0 = opaque,
    // 0xFF = fully transparent), and paints anti-aliased polygons, lines, shapes, text glyphs, images
    // and child layers onto it. A color whose high byte is 0xFF (other than Transparent itself) is a
    // dynamic color: the commands define it (gradient, pattern, lighting ...) before it is used, and
    // the canvas paints it through a SamplerBase.
    //
    // Coordinates are in pixels, with integer coordinates at the centers of the pixels, so the pixel
    // (x, y) spans from x - 0.5 to x + 0.5.
    //
    internal class PixelCanvas
    {
        //
        // A color lookup table for palette based output (GIF and palette PNG).
        //
        internal interface IPalette { int a(int i); int[] ColorCount(); int BuildPalette(); }

        private const int Transparent = unchecked((int)0xFF000000);

        // The number of sub-scanlines per pixel row used for anti-aliasing
        private const int SubScanLines = 16;

        // The number of sub-scanlines (and of sample columns) of the 4 x 4 super pixel masks
        private const int MaskSize = 4;

        // The recorder whose commands are drawn on this canvas, and the canvas of the parent layer
        private DrawRecorder recorder;
        private PixelCanvas parent;

        // The bitmap
        private int width;
        private int height;
        private int[] pixels;

        // The clip rectangle (inclusive pixel coordinates)
        private int clipLeft;
        private int clipTop;
        private int clipRight;
        private int clipBottom;

        // Rendering and output options
        private bool antiAlias = true;
        private int textAntiAlias = 2;
        private bool interlace;
        private int transparentColor = Transparent;
        private int ditherMethod;
        private int paletteMode;

        //
        // The integer scale of the drawing when the commands are replayed with the "bmpscale" option
        // (1 for a 1:1 drawing). The offsets of the affine transformation commands are in unscaled
        // pixels, so they are scaled by it.
        //
        internal int subSampleCount = 1;

        // The path of the current Shape command
        internal PathBuilder pathBuilder;

        // The canvases of the layers (symbols) merged into this canvas, by symbol id
        internal Dictionary<int, PixelCanvas> childCanvases;

        // The dynamic colors defined so far, by color id
        private Dictionary<int, SamplerBase> paints = new Dictionary<int, SamplerBase>();

        // True if the dynamic colors not defined here are looked up in the parent canvas
        private bool frozen;

        // The pending polyline (consecutive segments are drawn as one path, so that the joints are
        // painted once)
        private List<double> linePoints = new List<double>();
        private bool linePending;
        private bool lineLeadIn;
        private int lineColor;
        private int lineWidth;

        //
        // The super pixels: exact polygons (such as the triangles of a surface) are accumulated with a
        // 4 x 4 sample mask per pixel, so that polygons sharing an edge do not leave a seam, and are
        // committed to the bitmap before any other drawing. A pixel covered in one color keeps the
        // color, otherwise it has a block of 16 sample colors in the sample pool (superBlock is the
        // position of the block plus 1, or 0 for none).
        //
        private ushort[] superMask;
        private int[] superColor;
        private int[] superBlock;
        private int[] samplePool = new int[0];
        private int samplePoolCount;
        private int superLeft;
        private int superTop;
        private int superRight;
        private int superBottom;

        // The bitmap saved at the start of the dynamic layer
        private int[] savedPixels;
        private int savedWidth;
        private int savedHeight;
        private int[] savedClip;

        // The scan converter
        private Rasterizer raster = new Rasterizer();

        internal PixelCanvas(DrawRecorder recorder, PixelCanvas parent)
        {
            this.recorder = recorder;
            this.parent = parent;
            pathBuilder = new PathBuilder();
            childCanvases = new Dictionary<int, PixelCanvas>();
            SetBitmap(new int[] { Transparent }, 1, 1);
        }

        //
        // Settings
        //

        // Sets the anti-alias mode of shapes and of text.
        internal void a(bool antiAliasShapes, int antiAliasText)
        {
            antiAlias = antiAliasShapes;
            textAntiAlias = antiAliasText;
        }

        // Sets whether the PNG and GIF output is interlaced.
        internal void b(bool interlace)
        {
            this.interlace = interlace;
        }

        // Sets the color that is output as transparent (-1 for an opaque output).
        internal void h(int transparentColor)
        {
            this.transparentColor = transparentColor;
        }

        // Sets the dither method (0 = quantize, 1 = ordered dither, 2 = error diffusion) used when the
        // colors have to be reduced.
        internal void g(int ditherMethod)
        {
            this.ditherMethod = ditherMethod;
        }

        // Sets the palette mode of the PNG output (0 = palette if possible, 1 = always, 2 = never).
        internal void f(int paletteMode)
        {
            this.paletteMode = paletteMode;
        }

        // The width of the bitmap
        internal int j()
        {
            return width;
        }

        // The height of the bitmap
        internal int i()
        {
            return height;
        }

        // A copy of the pixels of the bitmap
        internal int[] m()
        {
            return (int[])GetPixels().Clone();
        }

        // The pixels of the bitmap with all pending drawing done
        private int[] GetPixels()
        {
            Flush();
            return pixels;
        }

        // Replaces the bitmap and resets the clip rectangle.
        private void SetBitmap(int[] data, int w, int h)
        {
            pixels = data;
            width = w;
            height = h;
            clipLeft = 0;
            clipTop = 0;
            clipRight = w - 1;
            clipBottom = h - 1;
        }

        // A message of the command parser (such as an unknown command that is skipped). A bitmap has
        // no place to show it, so it is dropped.
        internal void b(string message)
        {
        }

        // Makes the dynamic colors not defined in this canvas come from the parent canvas, as the
        // layer shares the colors of its parent.
        internal void Freeze()
        {
            frozen = true;
        }

        // Commits the pending drawing (the super pixels) to the bitmap.
        internal void ResolveDefaultMode()
        {
            Flush();
        }

        // Does all the pending drawing.
        private void Flush()
        {
            FlushPolyline();
            CommitSuperPixels();
        }

        //
        // Dynamic layer
        //

        // Start of the dynamic layer: saves the bitmap, so that the layer can be removed.
        internal void h()
        {
            Flush();
            savedPixels = (int[])pixels.Clone();
            savedWidth = width;
            savedHeight = height;
            savedClip = new int[] { clipLeft, clipTop, clipRight, clipBottom };
        }

        // Removes the dynamic layer by restoring the bitmap saved at its start. Returns false if the
        // layer has not been drawn on this canvas.
        internal bool l()
        {
            if (savedPixels == null)
            {
                return false;
            }
            FlushPolyline();
            ClearSuperPixels();
            SetBitmap(savedPixels, savedWidth, savedHeight);
            clipLeft = savedClip[0];
            clipTop = savedClip[1];
            clipRight = savedClip[2];
            clipBottom = savedClip[3];
            savedPixels = null;
            return true;
        }

        //
        // Colors
        //

        // Tests if a color is a dynamic color (the high byte is 0xFF, but it is not Transparent).
        private static bool IsDynamic(int color)
        {
            return color != Transparent && (color & Transparent) == Transparent;
        }

        // Finds the sampler of a dynamic color.
        private SamplerBase FindPaint(int color)
        {
            SamplerBase paint;
            if (paints.TryGetValue(color, out paint))
            {
                return paint;
            }
            return (frozen && parent != null) ? parent.FindPaint(color) : null;
        }

        // Defines a dynamic color.
        private void SetPaint(int colorId, SamplerBase paint)
        {
            // The pending line may use the previous definition of the color.
            FlushPolyline();
            paints[colorId] = paint;

            // A layer shares the colors of its parent: its DrawArea resolves them in the parent canvas.
            if (frozen && parent != null)
            {
                parent.paints[colorId] = paint;
            }
        }

        //
        // The ARGB color of a (possibly dynamic) color at the pixel (x, y).
        //
        internal int k(int color, int x, int y)
        {
            if (!IsDynamic(color))
            {
                return color;
            }
            SamplerBase paint = FindPaint(color);
            return (paint == null) ? Transparent : paint.Sample(x, y);
        }

        //
        // Resolves a color for painting. Returns false if nothing would be painted. Otherwise either
        // the sampler is not null, or the color is the solid color. The dash pattern is not zero for a
        // dash line color.
        //
        private bool ResolvePaint(int color, out int solid, out SamplerBase sampler, out int dash)
        {
            solid = color;
            sampler = null;
            dash = 0;
            if (color == Transparent)
            {
                return false;
            }
            if (!IsDynamic(color))
            {
                return true;
            }
            sampler = FindPaint(color);
            if (sampler == null)
            {
                return false;
            }
            DashPaint dashPaint = sampler as DashPaint;
            if (dashPaint != null)
            {
                dash = dashPaint.Pattern;
            }
            return true;
        }

        //
        // Blends a color over a pixel. The cover is the fraction (0 - 256) of the pixel covered.
        //
        private static int Blend(int dst, int src, int cover)
        {
            int sa = ((255 - (int)((uint)src >> 24)) * cover) >> 8;
            if (sa <= 0)
            {
                return dst;
            }
            if (sa >= 255)
            {
                return src & 0xFFFFFF;
            }
            int sr = (src >> 16) & 0xFF;
            int sg = (src >> 8) & 0xFF;
            int sb = src & 0xFF;
            int dr = (dst >> 16) & 0xFF;
            int dg = (dst >> 8) & 0xFF;
            int db = dst & 0xFF;
            int dt = (int)((uint)dst >> 24);
            if (dt == 0)
            {
                // Opaque background
                int rest = 255 - sa;
                return (((sr * sa + dr * rest + 127) / 255) << 16) | (((sg * sa + dg * rest + 127) / 255) << 8) | ((sb * sa + db * rest + 127) / 255);
            }
            if (dt == 255)
            {
                return ((255 - sa) << 24) | (src & 0xFFFFFF);
            }
            int dw = (255 - dt) * (255 - sa);
            int total = sa * 255 + dw;
            int oa = (total + 127) / 255;
            int half = total / 2;
            return ((255 - oa) << 24) | (((sr * sa * 255 + dr * dw + half) / total) << 16) | (((sg * sa * 255 + dg * dw + half) / total) << 8) | ((sb * sa * 255 + db * dw + half) / total);
        }

        //
        // Mixes two colors: the result is (weight) of the first color and (1 - weight) of the second,
        // with the transparency taken into account.
        //
        private static int Mix(int first, int second, double weight)
        {
            double a1 = (255 - (int)((uint)first >> 24)) * weight;
            double a2 = (255 - (int)((uint)second >> 24)) * (1 - weight);
            double total = a1 + a2;
            if (total <= 0.5)
            {
                return Transparent;
            }
            int r = (int)((((first >> 16) & 0xFF) * a1 + ((second >> 16) & 0xFF) * a2) / total + 0.5);
            int g = (int)((((first >> 8) & 0xFF) * a1 + ((second >> 8) & 0xFF) * a2) / total + 0.5);
            int b = (int)(((first & 0xFF) * a1 + (second & 0xFF) * a2) / total + 0.5);
            int t = 255 - Math.Min(255, (int)(total + 0.5));
            return (t << 24) | (Math.Min(255, r) << 16) | (Math.Min(255, g) << 8) | Math.Min(255, b);
        }

        // Composes a color over white, giving an opaque color.
        private static int OverWhite(int color)
        {
            int t = (int)((uint)color >> 24);
            if (t == 0)
            {
                return color;
            }
            int r = (color >> 16) & 0xFF;
            int g = (color >> 8) & 0xFF;
            int b = color & 0xFF;
            int a = 255 - t;
            return (((r * a + 255 * t + 127) / 255) << 16) | (((g * a + 255 * t + 127) / 255) << 8) | ((b * a + 255 * t + 127) / 255);
        }

        // The number of bits set
        private static int BitCount(int value)
        {
            value = value - ((value >> 1) & 0x55555555);
            value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
            return (((value + (value >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
        }

        //
        // Builds a table of n colors running from the first to the last color stop. The stops are in
        // pairs of (position, color), and the positions are relative to the last position.
        //
        private static int[] BuildColorRamp(int[] stops, int n)
        {
            int[] table = new int[n];
            int count = stops.Length / 2;
            if (count == 0)
            {
                for (int i = 0; i < n; ++i)
                {
                    table[i] = Transparent;
                }
                return table;
            }
            double last = stops[(count - 1) * 2];
            if (last <= 0)
            {
                last = 256;
            }
            int segment = 0;
            for (int i = 0; i < n; ++i)
            {
                double pos = (n == 1) ? 0 : i * last / (n - 1);

                // The last stop at or before the position
                while (segment < count - 1 && stops[(segment + 1) * 2] <= pos)
                {
                    ++segment;
                }
                if (segment >= count - 1)
                {
                    table[i] = stops[(count - 1) * 2 + 1];
                    continue;
                }
                if (pos <= stops[segment * 2])
                {
                    table[i] = stops[segment * 2 + 1];
                    continue;
                }
                int startColor = stops[segment * 2 + 1];
                int endColor = stops[segment * 2 + 3];
                double span = stops[segment * 2 + 2] - stops[segment * 2];
                double ratio = (span <= 0) ? 1 : (pos - stops[segment * 2]) / span;
                table[i] = Interpolate(startColor, endColor, ratio);
            }
            return table;
        }

        //
        // Interpolates between two colors channel by channel. A transparent end takes the color
        // of the other end, so only the transparency changes.
        //
        private static int Interpolate(int startColor, int endColor, double ratio)
        {
            if (startColor == Transparent)
            {
                startColor = Transparent | (endColor & 0xFFFFFF);
            }
            if (endColor == Transparent)
            {
                endColor = Transparent | (startColor & 0xFFFFFF);
            }
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int from = (int)((uint)startColor >> shift) & 0xFF;
                int to = (int)((uint)endColor >> shift) & 0xFF;
                result |= ((int)(from + (to - from) * ratio + 0.5) & 0xFF) << shift;
            }
            return result;
        }

        // The size of a color table for a gradient of the given length in pixels
        private static int RampSize(double length)
        {
            if (!(length > 0))
            {
                return 256;
            }
            return (int)Math.Max(256, Math.Min(65536, Math.Ceiling(length * 4) + 2));
        }

        //
        // Dynamic color definitions
        //

        // A color with the brightness adjusted
        internal void a(int colorId, int baseColor, double brightness)
        {
            SetPaint(colorId, new BrightnessPaint(this, baseColor, (int)Math.Round(brightness * 1024)));
        }

        // A dash line color: the base color, drawn with a dash pattern when used for lines
        internal void j(int colorId, int baseColor, int dashPattern)
        {
            SetPaint(colorId, new DashPaint(this, baseColor, dashPattern));
        }

        // A linear gradient from (x0, y0) to (x1, y1)
        internal void a(int colorId, double x0, double y0, double x1, double y1, int[] colors, bool periodic)
        {
            SetPaint(colorId, new LinearGradientPaint(x0, y0, x1, y1, colors, periodic));
        }

        // A radial gradient centered at (cx, cy) with the radii (rx, ry)
        internal void a(int colorId, int cx, int cy, int rx, int ry, int[] colors, bool periodic)
        {
            SetPaint(colorId, new RadialGradientPaint(cx, cy, rx, ry, colors, periodic));
        }

        // An angular gradient centered at (cx, cy) from angle a1 to a2, for the ring from radius r1 to r2
        internal void a(int colorId, double cx, double cy, double a1, double a2, double r1, double r2, int[] colors)
        {
            SetPaint(colorId, new AngleGradientPaint(cx, cy, a1, a2, r1, r2, colors));
        }

        //
        // A transformed color: the color of the base color at the position given by the affine
        // transformation. The coefficients are fixed point numbers with 12 fractional bits.
        //
        internal void b(int colorId, int baseColor, double m0, double m1, double m2, double m3, double m4, double m5)
        {
            SetPaint(colorId, new AffineBitmapSource(recorder.drawArea, baseColor, (int)Math.Round(m0), (int)Math.Round(m1), (int)Math.Round(m2),
                (int)Math.Round(m3), (int)Math.Round(m4), (int)Math.Round(m5)));
        }

        // Like the transformed color, but the position is computed in full precision.
        internal void a(int colorId, int baseColor, double m0, double m1, double m2, double m3, double m4, double m5)
        {
            SetPaint(colorId, new PreciseTransformPaint(this, baseColor, m0, m1, m2, m3, m4, m5));
        }

        // A pattern color: the image is tiled with its top left corner at (x, y)
        internal void a(int colorId, int[] pixels, int width, int height, int x, int y)
        {
            SetPaint(colorId, new TiledBitmapSource(pixels, width, height, x, y));
        }

        // A pattern color from an image file
        internal void a(int colorId, string path, int x, int y)
        {
            int imageWidth;
            int[] image = recorder.LoadImagePixels(path, out imageWidth);
            if (image == null || imageWidth <= 0 || image.Length < imageWidth)
            {
                image = new int[] { Transparent };
                imageWidth = 1;
            }
            SetPaint(colorId, new TiledBitmapSource(image, imageWidth, image.Length / imageWidth, x, y));
        }

        //
        // A lighting color: the brightness of the base color changes along the angle, with a period of
        // 256 pixels times the scale, starting from (startX, startY).
        //
        internal void b(int colorId, int[] lighting, int baseColor, double angle, double scale, double startX, double startY, bool periodic)
        {
            ShadedBitmapFill fill = new ShadedBitmapFill(recorder.drawArea, ToByteScale(lighting), null, baseColor, angle, scale,
                (int)Math.Round(startX), (int)Math.Round(startY));
            fill.repeat = periodic;
            SetPaint(colorId, fill);
        }

        // A lighting color in which the brightness changes from (x0, y0) to (x1, y1)
        internal void a(int colorId, int[] lighting, int baseColor, double x0, double y0, double x1, double y1, bool periodic)
        {
            SetPaint(colorId, new ShadedBitmapFill(recorder.drawArea, ToByteScale(lighting), null, baseColor, (int)Math.Round(x0),
                (int)Math.Round(y0), (int)Math.Round(x1), (int)Math.Round(y1), periodic));
        }

        // A lighting color in which the brightness changes from the center (cx, cy) to the radii (rx, ry)
        internal void a(int colorId, int[] lighting, int baseColor, int cx, int cy, int rx, int ry)
        {
            ShadedBitmapFill fill = new ShadedBitmapFill(recorder.drawArea, ToByteScale(lighting), null, baseColor, 0.0, 1.0, 0, 0);
            SetPaint(colorId, new RadialShadePaint(fill, cx, cy, rx, ry));
        }

        // A brushed texture (noise) color
        internal void i(int colorId, int baseColor, int option)
        {
            SetPaint(colorId, new NoiseShader(recorder.drawArea, baseColor, option));
        }

        // A zone color, split at the coordinate as the PDF canvas splits it: the above color before the
        // coordinate, and the below color from it on (the zone effect has already mapped the sides to pixels)
        internal void a(int colorId, bool vertical, int coordinate, int belowColor, int aboveColor)
        {
            SetPaint(colorId, new ZonePaint(this, vertical, coordinate, belowColor, aboveColor));
        }

        //
        // The lighting tables of ShadedBitmapFill have 256 entries. Positions beyond that scale are
        // scaled down to it.
        //
        private static int[] ToByteScale(int[] stops)
        {
            if (stops.Length < 2 || stops[stops.Length - 2] <= 256)
            {
                return stops;
            }
            int[] result = (int[])stops.Clone();
            double last = stops[stops.Length - 2];
            for (int i = 0; i < result.Length; i += 2)
            {
                result[i] = (int)Math.Round(stops[i] * 256.0 / last);
            }
            return result;
        }

        //
        // The dynamic colors that have no sampler of their own in the library
        //

        // The base color, which is drawn with a dash pattern when it is used for lines
        private sealed class DashPaint : SamplerBase
        {
            private PixelCanvas canvas;
            private int baseColor;
            internal int Pattern;

            internal DashPaint(PixelCanvas canvas, int baseColor, int pattern)
            {
                this.canvas = canvas;
                this.baseColor = baseColor;
                Pattern = pattern;
            }

            internal override int GetColor(int x, int y)
            {
                return canvas.k(baseColor, x, y);
            }
        }

        // The base color with the brightness scaled by factor / 1024
        private sealed class BrightnessPaint : SamplerBase
        {
            private PixelCanvas canvas;
            private int baseColor;
            private int factor;

            internal BrightnessPaint(PixelCanvas canvas, int baseColor, int factor)
            {
                this.canvas = canvas;
                this.baseColor = baseColor;
                this.factor = factor;
            }

            internal override int GetColor(int x, int y)
            {
                int color = canvas.k(baseColor, x, y);
                return (factor == 1024) ? color : DrawArea.ScaleColorBrightness(color, factor);
            }
        }

        // A linear gradient. The color stops are relative to the distance from the start to the end point.
        private sealed class LinearGradientPaint : SamplerBase
        {
            private double originX;
            private double originY;
            private double stepX;
            private double stepY;
            private int[] table;
            private bool periodic;

            internal LinearGradientPaint(double x0, double y0, double x1, double y1, int[] stops, bool periodic)
            {
                double dx = x1 - x0;
                double dy = y1 - y0;
                double lengthSquared = dx * dx + dy * dy;
                table = BuildColorRamp(stops, RampSize(Math.Sqrt(lengthSquared)));
                originX = x0;
                originY = y0;
                if (lengthSquared > 0)
                {
                    stepX = dx / lengthSquared * (table.Length - 1);
                    stepY = dy / lengthSquared * (table.Length - 1);
                }
                this.periodic = periodic;
            }

            internal override int GetColor(int x, int y)
            {
                return LookupRamp(table, ((x - originX) * stepX + (y - originY) * stepY) / (table.Length - 1), periodic);
            }
        }

        // A radial gradient. The color stops are relative to the radii.
        private sealed class RadialGradientPaint : SamplerBase
        {
            private double centerX;
            private double centerY;
            private double radiusX;
            private double radiusY;
            private int[] table;
            private bool periodic;

            internal RadialGradientPaint(int cx, int cy, int rx, int ry, int[] stops, bool periodic)
            {
                centerX = cx;
                centerY = cy;
                radiusX = (rx == 0) ? 1 : Math.Abs(rx);
                radiusY = (ry == 0) ? radiusX : Math.Abs(ry);
                table = BuildColorRamp(stops, RampSize(Math.Max(radiusX, radiusY)));
                this.periodic = periodic;
            }

            internal override int GetColor(int x, int y)
            {
                double dx = (x - centerX) / radiusX;
                double dy = (y - centerY) / radiusY;
                return LookupRamp(table, Math.Sqrt(dx * dx + dy * dy), periodic);
            }
        }

        //
        // An angular gradient: the color changes with the angle (0 at the top, clockwise) from the
        // start angle to the end angle. The radii give the size of the ring the gradient is used in.
        //
        private sealed class AngleGradientPaint : SamplerBase
        {
            private double centerX;
            private double centerY;
            private double startAngle;
            private double sweep;
            private int[] table;

            internal AngleGradientPaint(double cx, double cy, double a1, double a2, double r1, double r2, int[] stops)
            {
                centerX = cx;
                centerY = cy;
                startAngle = a1;
                sweep = a2 - a1;
                double radius = Math.Max(1, Math.Max(Math.Abs(r1), Math.Abs(r2)));
                table = BuildColorRamp(stops, RampSize(Math.Abs(sweep) * Math.PI / 180 * radius));
            }

            internal override int GetColor(int x, int y)
            {
                double dx = x - centerX;
                double dy = y - centerY;
                double angle = (dx == 0 && dy == 0) ? startAngle : Math.Atan2(dx, -dy) * 180 / Math.PI;
                double range = Math.Abs(sweep);
                if (range == 0)
                {
                    return table[0];
                }

                // The angle from the start angle in the direction of the gradient
                double offset = (sweep > 0) ? (angle - startAngle) : (startAngle - angle);
                offset -= Math.Floor(offset / 360) * 360;
                if (offset > range)
                {
                    // Outside the range, the color of the nearer end is used.
                    offset = (offset - range < 360 - offset) ? range : 0;
                }
                return LookupRamp(table, offset / range, false);
            }
        }

        // Looks up a color table at the position (0 - 1) along it.
        private static int LookupRamp(int[] table, double position, bool periodic)
        {
            int last = table.Length - 1;
            if (periodic)
            {
                position -= Math.Floor(position);
            }
            if (!(position > 0))
            {
                return table[0];
            }
            if (position >= 1)
            {
                return table[last];
            }
            return table[(int)(position * last + 0.5)];
        }

        //
        // The base color at the position given by an affine transformation, computed in full
        // precision. The coefficients are scaled by 4096.
        //
        private sealed class PreciseTransformPaint : SamplerBase
        {
            private PixelCanvas canvas;
            private int baseColor;
            private double xx;
            private double xy;
            private double x0;
            private double yx;
            private double yy;
            private double y0;

            internal PreciseTransformPaint(PixelCanvas canvas, int baseColor, double xx, double xy, double x0, double yx, double yy, double y0)
            {
                this.canvas = canvas;
                this.baseColor = baseColor;
                this.xx = xx / 4096;
                this.xy = xy / 4096;
                this.x0 = x0 / 4096;
                this.yx = yx / 4096;
                this.yy = yy / 4096;
                this.y0 = y0 / 4096;
            }

            internal override int GetColor(int x, int y)
            {
                double sx = Math.Floor(xx * x + xy * y + x0);
                double sy = Math.Floor(yx * x + yy * y + y0);
                if (!(Math.Abs(sx) < int.MaxValue && Math.Abs(sy) < int.MaxValue))
                {
                    return Transparent;
                }
                return canvas.k(baseColor, (int)sx, (int)sy);
            }
        }

        // The lighting of a ShadedBitmapFill applied along the radius from a center point
        private sealed class RadialShadePaint : SamplerBase
        {
            private ShadedBitmapFill shade;
            private double centerX;
            private double centerY;
            private double radiusX;
            private double radiusY;

            internal RadialShadePaint(ShadedBitmapFill shade, int cx, int cy, int rx, int ry)
            {
                this.shade = shade;
                centerX = cx;
                centerY = cy;
                radiusX = (rx == 0) ? 1 : Math.Abs(rx);
                radiusY = (ry == 0) ? radiusX : Math.Abs(ry);
            }

            internal override int GetColor(int x, int y)
            {
                double dx = (x - centerX) / radiusX;
                double dy = (y - centerY) / radiusY;
                double position = Math.Sqrt(dx * dx + dy * dy) * 256;
                return shade.ShadeAt(x, y, (position >= 255) ? 255 : (int)position);
            }
        }

        // The below color up to a coordinate (inclusive), and the above color after it
        private sealed class ZonePaint : SamplerBase
        {
            private PixelCanvas canvas;
            private bool vertical;
            private int coordinate;
            private int belowColor;
            private int aboveColor;

            internal ZonePaint(PixelCanvas canvas, bool vertical, int coordinate, int belowColor, int aboveColor)
            {
                this.canvas = canvas;
                this.vertical = vertical;
                this.coordinate = coordinate;
                this.belowColor = belowColor;
                this.aboveColor = aboveColor;
            }

            internal override int GetColor(int x, int y)
            {
                return canvas.k((vertical ? y : x) < coordinate ? aboveColor : belowColor, x, y);
            }
        }

        //
        // Scan converter. The polygons are added in pixel center coordinates. Group 0 is filled with the
        // even-odd rule, group 1 with the non-zero rule (with each polygon oriented the same way, so the
        // group is the union of its polygons), and the result is the union of the two groups. The
        // coverage of each pixel is computed from sub-scanlines with exact horizontal coverage, or as
        // a 4 x 4 sample mask.
        //
        private sealed class Rasterizer
        {
            // The edges (in pixel corner coordinates, that is shifted by 0.5)
            private int count;
            private double[] top = new double[256];
            private double[] bottom = new double[256];
            private double[] startX = new double[256];
            private double[] slope = new double[256];
            private int[] direction = new int[256];
            private int[] group = new int[256];
            private double[] sortKeys = new double[256];
            private int[] order = new int[256];
            private double minX;
            private double minY;
            private double maxX;
            private double maxY;

            // The scan state
            private int[] active = new int[64];
            private double[] activeX = new double[64];
            private int activeCount;
            private int nextEdge;
            private int rowFrom;
            private int rowTo;
            private int colFrom;
            private int colTo;
            private int subRows;
            private bool maskMode;
            private int currentRow;
            private int lastStart;
            private int lastEnd;

            // The crossings and spans of a sub-scanline
            private double[] crossX0 = new double[32];
            private int[] crossDir0 = new int[32];
            private double[] crossX1 = new double[32];
            private int[] crossDir1 = new int[32];
            private double[] spans0 = new double[32];
            private double[] spans1 = new double[32];
            private double[] spansMerged = new double[64];

            // The coverage accumulation
            private float[] cover = new float[0];
            private int[] full = new int[0];

            // The output row: the row, the range of the columns and their coverage (0 - 1) or mask,
            // indexed by the column minus Offset
            internal int Row;
            internal int RowStart;
            internal int RowEnd;
            internal int Offset;
            internal float[] Coverage = new float[0];
            internal int[] Mask = new int[0];

            internal void Clear()
            {
                count = 0;
                minX = minY = double.MaxValue;
                maxX = maxY = double.MinValue;
            }

            private void AddEdge(double x0, double y0, double x1, double y1, int g, int sign)
            {
                if (y0 == y1 || double.IsNaN(x0) || double.IsNaN(x1) || double.IsNaN(y0) || double.IsNaN(y1))
                {
                    return;
                }
                if (count == top.Length)
                {
                    int size = count * 2;
                    Array.Resize(ref top, size);
                    Array.Resize(ref bottom, size);
                    Array.Resize(ref startX, size);
                    Array.Resize(ref slope, size);
                    Array.Resize(ref direction, size);
                    Array.Resize(ref group, size);
                    Array.Resize(ref sortKeys, size);
                    Array.Resize(ref order, size);
                }
                if (y0 < y1)
                {
                    top[count] = y0;
                    bottom[count] = y1;
                    startX[count] = x0;
                    direction[count] = sign;
                }
                else
                {
                    top[count] = y1;
                    bottom[count] = y0;
                    startX[count] = x1;
                    direction[count] = -sign;
                }
                slope[count] = (x1 - x0) / (y1 - y0);
                group[count] = g;
                ++count;
                minX = Math.Min(minX, Math.Min(x0, x1));
                maxX = Math.Max(maxX, Math.Max(x0, x1));
                minY = Math.Min(minY, Math.Min(y0, y1));
                maxY = Math.Max(maxY, Math.Max(y0, y1));
            }

            // Adds a closed polygon with the points in separate arrays.
            internal void AddPolygon(double[] xs, double[] ys, int n, int g)
            {
                for (int i = 0; i < n; ++i)
                {
                    int j = (i + 1 == n) ? 0 : i + 1;
                    AddEdge(xs[i] + 0.5, ys[i] + 0.5, xs[j] + 0.5, ys[j] + 0.5, g, 1);
                }
            }

            //
            // Adds a closed polygon with the points as (x, y) pairs. If orient is true, the polygon is
            // oriented so that it adds to the non-zero union.
            //
            internal void AddPolygon(double[] points, int n, int g, bool orient)
            {
                AddPolygon(points, n, g, orient ? 1 : 0);
            }

            //
            // Adds a closed polygon with the points as (x, y) pairs, oriented so that its inside has the
            // winding number of the orientation (1 or -1), or as it is if the orientation is 0.
            //
            internal void AddPolygon(double[] points, int n, int g, int orientation)
            {
                int sign = 1;
                if (orientation != 0)
                {
                    double area = 0;
                    for (int i = 0; i < n; ++i)
                    {
                        int j = (i + 1 == n) ? 0 : i + 1;
                        area += points[i * 2] * points[j * 2 + 1] - points[j * 2] * points[i * 2 + 1];
                    }
                    sign = ((area < 0) == (orientation > 0)) ? -1 : 1;
                }
                for (int i = 0; i < n; ++i)
                {
                    int j = (i + 1 == n) ? 0 : i + 1;
                    AddEdge(points[i * 2] + 0.5, points[i * 2 + 1] + 0.5, points[j * 2] + 0.5, points[j * 2 + 1] + 0.5, g, sign);
                }
            }

            // The integer part of a value, limited to a range
            private static int FloorLimit(double value, int low, int high)
            {
                if (!(value > low))
                {
                    return low;
                }
                if (value >= high)
                {
                    return high;
                }
                return (int)Math.Floor(value);
            }

            //
            // Starts the scan within the clip rectangle. In the mask mode, the rows have 4 x 4 sample
            // masks, otherwise coverage values from the given number of sub-scanlines. Returns false if
            // nothing is inside the clip rectangle.
            //
            internal bool Begin(int left, int top0, int right, int bottom0, int subScanLines, bool mask)
            {
                if (count == 0 || left > right || top0 > bottom0)
                {
                    return false;
                }
                rowFrom = FloorLimit(minY, top0, bottom0 + 1);
                rowTo = FloorLimit(Math.Ceiling(maxY) - 1, top0 - 1, bottom0);
                colFrom = FloorLimit(minX, left, right + 1);
                colTo = FloorLimit(Math.Ceiling(maxX) - 1, left - 1, right);
                if (rowFrom > rowTo || colFrom > colTo)
                {
                    return false;
                }
                subRows = mask ? MaskSize : subScanLines;
                maskMode = mask;
                int size = colTo - colFrom + 3;
                if (cover.Length < size)
                {
                    cover = new float[size];
                    full = new int[size];
                    Coverage = new float[size];
                    Mask = new int[size];
                }
                else if (mask)
                {
                    Array.Clear(Mask, 0, size);
                }
                Offset = colFrom;
                for (int i = 0; i < count; ++i)
                {
                    sortKeys[i] = top[i];
                    order[i] = i;
                }
                SortEdges(sortKeys, order, 0, count - 1);
                activeCount = 0;
                nextEdge = 0;
                currentRow = rowFrom - 1;
                lastStart = 0;
                lastEnd = -1;
                return true;
            }

            // Sorts the edges by their tops (quicksort, with insertion sort for short ranges).
            private static void SortEdges(double[] keys, int[] items, int low, int high)
            {
                while (high - low > 16)
                {
                    double pivot = keys[(low + high) >> 1];
                    int i = low;
                    int j = high;
                    while (i <= j)
                    {
                        while (keys[i] < pivot)
                        {
                            ++i;
                        }
                        while (keys[j] > pivot)
                        {
                            --j;
                        }
                        if (i <= j)
                        {
                            double key = keys[i];
                            keys[i] = keys[j];
                            keys[j] = key;
                            int item = items[i];
                            items[i] = items[j];
                            items[j] = item;
                            ++i;
                            --j;
                        }
                    }

                    // Recurse into the smaller part, loop on the larger one
                    if (j - low < high - i)
                    {
                        SortEdges(keys, items, low, j);
                        low = i;
                    }
                    else
                    {
                        SortEdges(keys, items, i, high);
                        high = j;
                    }
                }
                for (int i = low + 1; i <= high; ++i)
                {
                    double key = keys[i];
                    int item = items[i];
                    int j = i;
                    while (j > low && keys[j - 1] > key)
                    {
                        keys[j] = keys[j - 1];
                        items[j] = items[j - 1];
                        --j;
                    }
                    keys[j] = key;
                    items[j] = item;
                }
            }

            // Scans the next row that has any coverage. Returns false when there is no more row.
            internal bool NextRow()
            {
                if (maskMode)
                {
                    for (int x = lastStart; x <= lastEnd; ++x)
                    {
                        Mask[x - colFrom] = 0;
                    }
                    lastEnd = -1;
                }
                while (++currentRow <= rowTo)
                {
                    if (activeCount == 0)
                    {
                        // Skip the rows above the next edge
                        if (nextEdge >= count)
                        {
                            return false;
                        }
                        double nextTop = top[order[nextEdge]];
                        if (nextTop >= currentRow + 1)
                        {
                            if (nextTop >= rowTo + 1)
                            {
                                return false;
                            }
                            currentRow = (int)Math.Floor(nextTop);
                        }
                    }
                    RowStart = int.MaxValue;
                    RowEnd = int.MinValue;
                    int rowSubRows = RowSubScanLines();
                    for (int s = 0; s < rowSubRows; ++s)
                    {
                        ScanLine(currentRow + (s + 0.5) / rowSubRows, s);
                    }
                    if (RowStart <= RowEnd)
                    {
                        Row = currentRow;
                        if (maskMode)
                        {
                            lastStart = RowStart;
                            lastEnd = RowEnd;
                        }
                        else
                        {
                            float scale = 1f / rowSubRows;
                            int run = 0;
                            for (int x = RowStart; x <= RowEnd; ++x)
                            {
                                int index = x - colFrom;
                                run += full[index];
                                full[index] = 0;
                                Coverage[index] = (cover[index] + run) * scale;
                                cover[index] = 0;
                            }
                        }
                        return true;
                    }
                }
                return false;
            }

            //
            // The number of sub-scanlines for the current row. The horizontal coverage of each
            // sub-scanline is exact, so steep edges need fewer sub-scanlines than flat ones: half of
            // the maximum number is used unless an edge in the row is flatter than 45 degrees.
            //
            private int RowSubScanLines()
            {
                if (maskMode || subRows <= 2)
                {
                    return subRows;
                }
                double rowBottom = currentRow + 1;
                for (int k = 0; k < activeCount; ++k)
                {
                    if (Math.Abs(slope[active[k]]) > 1)
                    {
                        return subRows;
                    }
                }
                for (int k = nextEdge; k < count && top[order[k]] < rowBottom; ++k)
                {
                    if (Math.Abs(slope[order[k]]) > 1)
                    {
                        return subRows;
                    }
                }
                return subRows / 2;
            }

            private void ScanLine(double y, int subRow)
            {
                while (nextEdge < count && top[order[nextEdge]] <= y)
                {
                    if (activeCount == active.Length)
                    {
                        Array.Resize(ref active, activeCount * 2);
                        Array.Resize(ref activeX, activeCount * 2);
                    }
                    active[activeCount++] = order[nextEdge++];
                }

                // The crossings of the active edges, kept in x order. The order changes little from
                // one sub-scanline to the next, so an insertion sort is fast.
                int m = 0;
                int groupCount1 = 0;
                for (int k = 0; k < activeCount; ++k)
                {
                    int e = active[k];
                    if (bottom[e] <= y)
                    {
                        continue;
                    }
                    groupCount1 += group[e];
                    double x = startX[e] + (y - top[e]) * slope[e];
                    int j = m++;
                    while (j > 0 && activeX[j - 1] > x)
                    {
                        active[j] = active[j - 1];
                        activeX[j] = activeX[j - 1];
                        --j;
                    }
                    active[j] = e;
                    activeX[j] = x;
                }
                activeCount = m;
                if (m == 0)
                {
                    return;
                }
                if (groupCount1 == 0)
                {
                    // Group 0 only: even-odd
                    for (int k = 0; k + 1 < m; k += 2)
                    {
                        AddSpan(activeX[k], activeX[k + 1], subRow);
                    }
                    return;
                }
                if (groupCount1 == m)
                {
                    // Group 1 only: non-zero
                    int wind = 0;
                    double from = 0;
                    for (int k = 0; k < m; ++k)
                    {
                        int previous = wind;
                        wind += direction[active[k]];
                        if (previous == 0)
                        {
                            from = activeX[k];
                        }
                        else if (wind == 0)
                        {
                            AddSpan(from, activeX[k], subRow);
                        }
                    }
                    return;
                }

                // Both groups
                if (crossX0.Length < m)
                {
                    crossX0 = new double[m * 2];
                    crossDir0 = new int[m * 2];
                    crossX1 = new double[m * 2];
                    crossDir1 = new int[m * 2];
                }
                int n0 = 0;
                int n1 = 0;
                for (int k = 0; k < m; ++k)
                {
                    int e = active[k];
                    if (group[e] == 0)
                    {
                        crossX0[n0] = activeX[k];
                        crossDir0[n0++] = direction[e];
                    }
                    else
                    {
                        crossX1[n1] = activeX[k];
                        crossDir1[n1++] = direction[e];
                    }
                }

                // Even-odd spans of group 0
                int count0 = 0;
                for (int i = 0; i + 1 < n0; i += 2)
                {
                    EnsureSpans(ref spans0, count0 + 2);
                    spans0[count0++] = crossX0[i];
                    spans0[count0++] = crossX0[i + 1];
                }

                // Non-zero spans of group 1
                int count1 = 0;
                int winding = 0;
                double start = 0;
                for (int i = 0; i < n1; ++i)
                {
                    int previous = winding;
                    winding += crossDir1[i];
                    if (previous == 0 && winding != 0)
                    {
                        start = crossX1[i];
                    }
                    else if (previous != 0 && winding == 0)
                    {
                        EnsureSpans(ref spans1, count1 + 2);
                        spans1[count1++] = start;
                        spans1[count1++] = crossX1[i];
                    }
                }

                if (count1 == 0)
                {
                    AddSpans(spans0, count0, subRow);
                }
                else if (count0 == 0)
                {
                    AddSpans(spans1, count1, subRow);
                }
                else
                {
                    // Union of the two sorted span lists
                    EnsureSpans(ref spansMerged, count0 + count1);
                    int merged = 0;
                    int i0 = 0;
                    int i1 = 0;
                    while (i0 < count0 || i1 < count1)
                    {
                        double a;
                        double b;
                        if (i1 >= count1 || (i0 < count0 && spans0[i0] <= spans1[i1]))
                        {
                            a = spans0[i0];
                            b = spans0[i0 + 1];
                            i0 += 2;
                        }
                        else
                        {
                            a = spans1[i1];
                            b = spans1[i1 + 1];
                            i1 += 2;
                        }
                        if (merged > 0 && a <= spansMerged[merged - 1])
                        {
                            spansMerged[merged - 1] = Math.Max(spansMerged[merged - 1], b);
                        }
                        else
                        {
                            spansMerged[merged++] = a;
                            spansMerged[merged++] = b;
                        }
                    }
                    AddSpans(spansMerged, merged, subRow);
                }
            }

            private static void EnsureSpans(ref double[] spans, int size)
            {
                if (spans.Length < size)
                {
                    Array.Resize(ref spans, Math.Max(size, spans.Length * 2));
                }
            }

            private void AddSpans(double[] spans, int n, int subRow)
            {
                for (int i = 0; i < n; i += 2)
                {
                    AddSpan(spans[i], spans[i + 1], subRow);
                }
            }

            // Adds a span of a sub-scanline, limited to the columns of the scan.
            private void AddSpan(double a, double b, int subRow)
            {
                if (a < colFrom)
                {
                    a = colFrom;
                }
                if (b > colTo + 1)
                {
                    b = colTo + 1;
                }
                if (b > a)
                {
                    if (maskMode)
                    {
                        AddMaskSpan(a, b, subRow);
                    }
                    else
                    {
                        AddCoverSpan(a, b);
                    }
                }
            }

            private void AddCoverSpan(double a, double b)
            {
                int ia = (int)a;
                int ib = (int)b;
                if (ib > colTo)
                {
                    ib = colTo;
                }
                if (ia == ib)
                {
                    cover[ia - colFrom] += (float)(b - a);
                }
                else
                {
                    cover[ia - colFrom] += (float)(ia + 1 - a);
                    full[ia + 1 - colFrom] += 1;
                    full[ib - colFrom] -= 1;
                    cover[ib - colFrom] += (float)(b - ib);
                }
                if (ia < RowStart)
                {
                    RowStart = ia;
                }
                if (ib > RowEnd)
                {
                    RowEnd = ib;
                }
            }

            private void AddMaskSpan(double a, double b, int subRow)
            {
                int ia = (int)a;
                int ib = (int)b;
                if (ib > colTo)
                {
                    ib = colTo;
                }
                int shift = subRow * MaskSize;
                for (int x = ia; x <= ib; ++x)
                {
                    int bits;
                    if (x > ia && x < ib)
                    {
                        bits = 0xF;
                    }
                    else
                    {
                        bits = 0;
                        for (int j = 0; j < MaskSize; ++j)
                        {
                            double sx = x + (j + 0.5) / MaskSize;
                            if (sx >= a && sx < b)
                            {
                                bits |= 1 << j;
                            }
                        }
                    }
                    if (bits != 0)
                    {
                        Mask[x - colFrom] |= bits << shift;
                        if (x < RowStart)
                        {
                            RowStart = x;
                        }
                        if (x > RowEnd)
                        {
                            RowEnd = x;
                        }
                    }
                }
            }
        }

        //
        // Painting the rasterized coverage
        //

        // Paints the polygons in the scan converter with a color.
        private void PaintRaster(int color)
        {
            int solid;
            SamplerBase sampler;
            int dash;
            if (!ResolvePaint(color, out solid, out sampler, out dash))
            {
                return;
            }
            if (!raster.Begin(clipLeft, clipTop, clipRight, clipBottom, antiAlias ? SubScanLines : 1, false))
            {
                return;
            }
            float[] coverage = raster.Coverage;
            while (raster.NextRow())
            {
                int y = raster.Row;
                int offset = raster.Offset;
                int rowStart = y * width;
                for (int x = raster.RowStart; x <= raster.RowEnd; ++x)
                {
                    float c = coverage[x - offset];
                    int cover;
                    if (antiAlias)
                    {
                        cover = (int)(c * 256 + 0.5f);
                        if (cover <= 0)
                        {
                            continue;
                        }
                        if (cover > 256)
                        {
                            cover = 256;
                        }
                    }
                    else
                    {
                        if (c < 0.5f)
                        {
                            continue;
                        }
                        cover = 256;
                    }
                    int src = (sampler == null) ? solid : sampler.Sample(x, y);
                    pixels[rowStart + x] = Blend(pixels[rowStart + x], src, cover);
                }
            }
        }

        //
        // Paints an axis-aligned rectangle (in pixel center coordinates) with exact coverage. If the
        // inner rectangle is not empty, it is left out, so only the frame between them is painted.
        //
        private void PaintBox(double left, double top, double right, double bottom, double innerLeft, double innerTop, double innerRight,
            double innerBottom, int color)
        {
            int solid;
            SamplerBase sampler;
            int dash;
            if (!ResolvePaint(color, out solid, out sampler, out dash) || !(right > left) || !(bottom > top))
            {
                return;
            }
            bool hasInner = innerRight > innerLeft && innerBottom > innerTop;
            int x0 = (int)Math.Max(clipLeft, Math.Min(clipRight + 1, Math.Floor(left + 0.5)));
            int x1 = (int)Math.Min(clipRight, Math.Max(clipLeft - 1, Math.Ceiling(right - 0.5)));
            int y0 = (int)Math.Max(clipTop, Math.Min(clipBottom + 1, Math.Floor(top + 0.5)));
            int y1 = (int)Math.Min(clipBottom, Math.Max(clipTop - 1, Math.Ceiling(bottom - 0.5)));
            for (int y = y0; y <= y1; ++y)
            {
                double coverY = Overlap(y, top, bottom);
                double innerY = hasInner ? Overlap(y, innerTop, innerBottom) : 0;
                int rowStart = y * width;
                for (int x = x0; x <= x1; ++x)
                {
                    double c = coverY * Overlap(x, left, right);
                    if (innerY > 0)
                    {
                        c -= innerY * Overlap(x, innerLeft, innerRight);
                    }
                    int cover;
                    if (antiAlias)
                    {
                        cover = (int)(c * 256 + 0.5);
                        if (cover <= 0)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (c < 0.5)
                        {
                            continue;
                        }
                        cover = 256;
                    }
                    int src = (sampler == null) ? solid : sampler.Sample(x, y);
                    pixels[rowStart + x] = Blend(pixels[rowStart + x], src, Math.Min(256, cover));
                }
            }
        }

        // The length of the part of the pixel from i - 0.5 to i + 0.5 within the range
        private static double Overlap(int i, double low, double high)
        {
            return Math.Max(0, Math.Min(i + 0.5, high) - Math.Max(i - 0.5, low));
        }

        // Tests if a color is painted as a dash line color.
        private bool IsDashColor(int color)
        {
            return IsDynamic(color) && FindPaint(color) is DashPaint;
        }

        //
        // Strokes
        //

        //
        // Adds a line of the given width along a polyline (x, y pairs) to group 1 of the scan
        // converter. The open ends are extended by half a pixel if capStart and capEnd are set, so a
        // line from one pixel to another covers both pixels. If joinStart is set, the line continues a
        // segment that ends at the first point, so the first point is joined like an inner point. A
        // dash pattern cuts the line into dashes.
        //
        private void AddStroke(List<double> points, bool closed, double lineWidth, int dash, bool capStart, bool capEnd, bool joinStart)
        {
            // Remove repeated points
            List<double> p = new List<double>(points.Count);
            for (int i = 0; i + 1 < points.Count; i += 2)
            {
                if (p.Count == 0 || p[p.Count - 2] != points[i] || p[p.Count - 1] != points[i + 1])
                {
                    p.Add(points[i]);
                    p.Add(points[i + 1]);
                }
            }
            int n = p.Count / 2;
            if (n == 0 || !(lineWidth > 0))
            {
                return;
            }
            if (n == 1)
            {
                // A single point
                double half = Math.Max(0.5, lineWidth / 2);
                raster.AddPolygon(new double[] { p[0] - half, p[1] - half, p[0] + half, p[1] - half, p[0] + half, p[1] + half, p[0] - half, p[1] + half }, 4, 1, true);
                return;
            }
            if (closed && n > 2 && p[0] == p[p.Count - 2] && p[1] == p[p.Count - 1])
            {
                p.RemoveRange(p.Count - 2, 2);
                --n;
            }
            closed = closed && n > 2;
            if (!closed)
            {
                if (capStart)
                {
                    ExtendEnd(p, 0, 2, 0.5);
                }
                if (capEnd)
                {
                    ExtendEnd(p, p.Count - 2, p.Count - 4, 0.5);
                }
            }

            double[] pattern = DashPattern(dash);
            if (pattern == null)
            {
                AddStrokePiece(p, closed, lineWidth, joinStart && !closed);
                return;
            }

            // Cut the line into dashes
            int segments = closed ? n : n - 1;
            int patternIndex = 0;
            double remain = pattern[0];
            bool on = true;
            List<double> piece = new List<double>();
            piece.Add(p[0]);
            piece.Add(p[1]);
            for (int i = 0; i < segments; ++i)
            {
                double x0 = p[i * 2];
                double y0 = p[i * 2 + 1];
                int j = (i + 1 == n) ? 0 : i + 1;
                double x1 = p[j * 2];
                double y1 = p[j * 2 + 1];
                double length = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                double pos = 0;
                while (length - pos > remain)
                {
                    pos += remain;
                    double px = x0 + (x1 - x0) * pos / length;
                    double py = y0 + (y1 - y0) * pos / length;
                    if (on)
                    {
                        piece.Add(px);
                        piece.Add(py);
                        AddStrokePiece(piece, false, lineWidth, false);
                        piece.Clear();
                    }
                    else
                    {
                        piece.Add(px);
                        piece.Add(py);
                    }
                    on = !on;
                    patternIndex = (patternIndex + 1) % pattern.Length;
                    remain = pattern[patternIndex];
                }
                remain -= length - pos;
                if (on)
                {
                    piece.Add(x1);
                    piece.Add(y1);
                }
            }
            if (on && piece.Count >= 4)
            {
                AddStrokePiece(piece, false, lineWidth, false);
            }
        }

        // Moves the end point of a polyline outwards by a distance along the end segment.
        private static void ExtendEnd(List<double> p, int end, int other, double distance)
        {
            double dx = p[end] - p[other];
            double dy = p[end + 1] - p[other + 1];
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length > 0)
            {
                p[end] += dx / length * distance;
                p[end + 1] += dy / length * distance;
            }
        }

        //
        // The dash pattern as lengths of alternate dashes and gaps, or null for a solid line. The
        // pattern has 4 bytes: dash, gap, dash, gap (from the high byte). If any of them is zero, it
        // is a single dash and gap.
        //
        internal static double[] DashPattern(int dash)
        {
            if (dash == 0)
            {
                return null;
            }
            int dash1 = (dash >> 24) & 0xFF;
            int gap1 = (dash >> 16) & 0xFF;
            int dash2 = (dash >> 8) & 0xFF;
            int gap2 = dash & 0xFF;
            if (dash1 == 0 || gap1 == 0 || dash2 == 0 || gap2 == 0)
            {
                dash2 += dash1;
                gap2 += gap1;
                dash1 = 0;
                gap1 = 0;
            }
            if (dash2 == 0 || gap2 == 0)
            {
                return null;
            }
            return (dash1 == 0) ? new double[] { dash2, gap2 } : new double[] { dash1, gap1, dash2, gap2 };
        }

        //
        // Adds a polyline of at least 2 points as a line. A thin line has each segment extended by half
        // the line width at the inner points, so the corners are filled. A thick line has round joins.
        //
        private void AddStrokePiece(List<double> p, bool closed, double lineWidth, bool joinStart)
        {
            int n = p.Count / 2;
            if (n < 2)
            {
                return;
            }
            double half = lineWidth / 2;
            bool thin = lineWidth <= 1.5;
            if (AddStrokeOutline(p, closed, half, (thin && joinStart) ? half : 0))
            {
                return;
            }
            int segments = closed ? n : n - 1;
            for (int i = 0; i < segments; ++i)
            {
                int j = (i + 1 == n) ? 0 : i + 1;
                double startExtend = 0;
                double endExtend = 0;
                if (thin)
                {
                    startExtend = (closed || i > 0 || joinStart) ? half : 0;
                    endExtend = (closed || i < segments - 1) ? half : 0;
                }
                AddSegment(p[i * 2], p[i * 2 + 1], p[j * 2], p[j * 2 + 1], half, startExtend, endExtend);
            }
            if (!thin)
            {
                int first = (closed || joinStart) ? 0 : 1;
                int last = closed ? n - 1 : n - 2;
                for (int v = first; v <= last; ++v)
                {
                    AddDisc(p[v * 2], p[v * 2 + 1], half);
                }
            }
        }

        //
        // Adds a line along a polyline whose turns are all small as one polygon (two polygons for a
        // closed polyline, the outer one and the hole), with miter joins. The start is extended by the
        // given distance. Returns false if a turn is too sharp for this.
        //
        private bool AddStrokeOutline(List<double> p, bool closed, double half, double startExtend)
        {
            int n = p.Count / 2;
            int segments = closed ? n : n - 1;
            if (segments < 2)
            {
                return false;
            }
            double[] ux = new double[segments];
            double[] uy = new double[segments];
            for (int i = 0; i < segments; ++i)
            {
                int j = (i + 1 == n) ? 0 : i + 1;
                double dx = p[j * 2] - p[i * 2];
                double dy = p[j * 2 + 1] - p[i * 2 + 1];
                double length = Math.Sqrt(dx * dx + dy * dy);
                if (!(length > 0))
                {
                    return false;
                }
                ux[i] = dx / length;
                uy[i] = dy / length;
            }

            // The turns must be within 30 degrees.
            for (int i = closed ? 0 : 1; i < segments; ++i)
            {
                int previous = (i == 0) ? segments - 1 : i - 1;
                if (ux[previous] * ux[i] + uy[previous] * uy[i] < 0.866)
                {
                    return false;
                }
            }

            double[] left = new double[n * 2];
            double[] right = new double[n * 2];
            for (int v = 0; v < n; ++v)
            {
                double x = p[v * 2];
                double y = p[v * 2 + 1];
                double nx;
                double ny;
                if (!closed && (v == 0 || v == n - 1))
                {
                    int s = (v == 0) ? 0 : segments - 1;
                    nx = -uy[s] * half;
                    ny = ux[s] * half;
                    if (v == 0)
                    {
                        x -= ux[s] * startExtend;
                        y -= uy[s] * startExtend;
                    }
                }
                else
                {
                    // The miter of the two segments at the point
                    int a = (v == 0) ? segments - 1 : v - 1;
                    double mx = -uy[a] - uy[v];
                    double my = ux[a] + ux[v];
                    double scale = half / (mx * -uy[a] + my * ux[a]);
                    nx = mx * scale;
                    ny = my * scale;
                }
                left[v * 2] = x + nx;
                left[v * 2 + 1] = y + ny;
                right[v * 2] = x - nx;
                right[v * 2 + 1] = y - ny;
            }
            if (closed)
            {
                // The ring between the two sides: the larger one is the outside, the other the hole.
                bool leftOuter = Math.Abs(Area(left, n)) >= Math.Abs(Area(right, n));
                raster.AddPolygon(leftOuter ? left : right, n, 1, 1);
                raster.AddPolygon(leftOuter ? right : left, n, 1, -1);
            }
            else
            {
                double[] outline = new double[n * 4];
                Array.Copy(left, outline, n * 2);
                for (int v = 0; v < n; ++v)
                {
                    outline[n * 2 + v * 2] = right[(n - 1 - v) * 2];
                    outline[n * 2 + v * 2 + 1] = right[(n - 1 - v) * 2 + 1];
                }
                raster.AddPolygon(outline, n * 2, 1, 1);
            }
            return true;
        }

        // The signed area (times 2) of a polygon
        private static double Area(double[] points, int n)
        {
            double area = 0;
            for (int i = 0; i < n; ++i)
            {
                int j = (i + 1 == n) ? 0 : i + 1;
                area += points[i * 2] * points[j * 2 + 1] - points[j * 2] * points[i * 2 + 1];
            }
            return area;
        }

        // Adds a rectangle along a segment, with the ends extended by the given distances.
        private void AddSegment(double x0, double y0, double x1, double y1, double half, double startExtend, double endExtend)
        {
            double dx = x1 - x0;
            double dy = y1 - y0;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (!(length > 0))
            {
                return;
            }
            double ux = dx / length;
            double uy = dy / length;
            double nx = -uy * half;
            double ny = ux * half;
            double sx = x0 - ux * startExtend;
            double sy = y0 - uy * startExtend;
            double ex = x1 + ux * endExtend;
            double ey = y1 + uy * endExtend;
            raster.AddPolygon(new double[] { sx + nx, sy + ny, ex + nx, ey + ny, ex - nx, ey - ny, sx - nx, sy - ny }, 4, 1, true);
        }

        // Adds a disc (as a polygon) for a round line join.
        private void AddDisc(double cx, double cy, double radius)
        {
            int n = Math.Max(8, (int)Math.Ceiling(2 * Math.PI * radius / 0.75));
            double[] points = new double[n * 2];
            for (int i = 0; i < n; ++i)
            {
                double angle = 2 * Math.PI * i / n;
                points[i * 2] = cx + radius * Math.Cos(angle);
                points[i * 2 + 1] = cy + radius * Math.Sin(angle);
            }
            raster.AddPolygon(points, n, 1, true);
        }

        //
        // Lines
        //

        // Draws a line of the given width.
        internal void c(double x0, double y0, double x1, double y1, int color, int width)
        {
            Flush();
            int solid;
            SamplerBase sampler;
            int dash;
            if (!ResolvePaint(color, out solid, out sampler, out dash))
            {
                return;
            }

            // A horizontal or vertical line of even width is moved by half a pixel, so that it covers
            // whole pixels.
            if (width % 2 == 0)
            {
                if (y0 == y1)
                {
                    y0 += 0.5;
                    y1 += 0.5;
                }
                else if (x0 == x1)
                {
                    x0 += 0.5;
                    x1 += 0.5;
                }
            }
            if (dash == 0 && (y0 == y1 || x0 == x1))
            {
                // A horizontal or vertical line is a rectangle.
                double half = width / 2.0;
                if (y0 == y1)
                {
                    PaintBox(Math.Min(x0, x1) - 0.5, y0 - half, Math.Max(x0, x1) + 0.5, y0 + half, 0, 0, 0, 0, color);
                }
                else
                {
                    PaintBox(x0 - half, Math.Min(y0, y1) - 0.5, x0 + half, Math.Max(y0, y1) + 0.5, 0, 0, 0, 0, color);
                }
                return;
            }
            raster.Clear();
            AddStroke(new List<double> { x0, y0, x1, y1 }, false, width, dash, true, true, false);
            PaintRaster(color);
        }

        // Starts a new polyline.
        internal void k()
        {
            Flush();
            linePending = false;
        }

        //
        // Starts a new polyline after the segment from (x0, y0) to (x1, y1), which is not drawn, but
        // the polyline is joined to it.
        //
        internal void b(double x0, double y0, double x1, double y1, int width)
        {
            Flush();
            linePoints.Clear();
            linePoints.Add(x1);
            linePoints.Add(y1);
            linePending = true;
            lineLeadIn = true;
            lineColor = Transparent;
            lineWidth = width;
        }

        // Draws a segment of the current polyline.
        internal void b(double x0, double y0, double x1, double y1, int color, int width)
        {
            CommitSuperPixels();
            int n = linePoints.Count;
            bool continues = linePending && n >= 2 && linePoints[n - 2] == x0 && linePoints[n - 1] == y0;
            if (continues && n == 2)
            {
                // The first segment after the start sets the style.
                lineColor = color;
                lineWidth = width;
            }
            else if (!continues || color != lineColor || width != lineWidth)
            {
                FlushPolyline();
                linePoints.Clear();
                linePoints.Add(x0);
                linePoints.Add(y0);
                linePending = true;
                lineLeadIn = false;
                lineColor = color;
                lineWidth = width;
            }
            linePoints.Add(x1);
            linePoints.Add(y1);
        }

        // Draws the pending polyline.
        private void FlushPolyline()
        {
            if (!linePending)
            {
                return;
            }
            if (linePoints.Count >= 4)
            {
                int solid;
                SamplerBase sampler;
                int dash;
                if (ResolvePaint(lineColor, out solid, out sampler, out dash))
                {
                    int n = linePoints.Count;
                    bool closed = n > 4 && linePoints[0] == linePoints[n - 2] && linePoints[1] == linePoints[n - 1];
                    raster.Clear();
                    AddStroke(linePoints, closed, lineWidth, dash, !lineLeadIn, true, lineLeadIn);
                    PaintRaster(lineColor);
                }
                // The polyline goes on from its last point.
                double lastX = linePoints[linePoints.Count - 2];
                double lastY = linePoints[linePoints.Count - 1];
                linePoints.Clear();
                linePoints.Add(lastX);
                linePoints.Add(lastY);
                lineLeadIn = true;
            }
        }

        //
        // Shapes
        //

        //
        // The path of a Shape command: lines and elliptical arcs, each with its edge color. Arc angles
        // are in degrees, 0 at the top and increasing clockwise, so the point at an angle is
        // (cx + rx * sin(angle), cy - ry * cos(angle)).
        //
        internal class PathBuilder
        {
            internal List<double[]> Segments = new List<double[]>();
            internal List<int> Colors = new List<int>();

            // Clears the path.
            internal void a()
            {
                Segments.Clear();
                Colors.Clear();
            }

            // Adds a line from (x0, y0) to (x1, y1).
            internal void a(double x0, double y0, double x1, double y1, int color, bool connected)
            {
                Segments.Add(new double[] { x0, y0, x1, y1 });
                Colors.Add(color);
            }

            // Adds an arc going clockwise from a start point to an end point on an ellipse.
            internal void a(double cx, double cy, double rx, double ry, double startX, double startY, double endX, double endY, int color)
            {
                a(cx, cy, rx, ry, PointAngle(cx, cy, rx, ry, startX, startY), PointAngle(cx, cy, rx, ry, endX, endY), startX, startY, endX, endY, color, false);
            }

            //
            // Adds an arc going clockwise from the start angle to the end angle, which are at the start
            // point and end point. If reversed, the arc is traversed from the end point to the start point.
            //
            internal void a(double cx, double cy, double rx, double ry, double startAngle, double endAngle, double startX, double startY,
                double endX, double endY, int color, bool reversed)
            {
                double[] points = FlattenArc(cx, cy, rx, ry, startAngle, endAngle, startX, startY, endX, endY);
                if (reversed)
                {
                    for (int i = 0, j = points.Length - 2; i < j; i += 2, j -= 2)
                    {
                        double x = points[i];
                        double y = points[i + 1];
                        points[i] = points[j];
                        points[i + 1] = points[j + 1];
                        points[j] = x;
                        points[j + 1] = y;
                    }
                }
                Segments.Add(points);
                Colors.Add(color);
            }

            //
            // Paints the path on the canvas: the inside (even-odd) with the fill color and the segments
            // with their edge colors. If mergeEdge is set, the edges with the fill color are merged
            // with the fill and painted with it. If fillOnly is set, no edges are painted.
            //
            internal void a(PixelCanvas canvas, int color, bool mergeEdge, bool fillOnly)
            {
                canvas.PaintPath(Segments, Colors, color, mergeEdge, fillOnly);
            }

            // The angle of a point on an ellipse
            private static double PointAngle(double cx, double cy, double rx, double ry, double x, double y)
            {
                return MathUtil.DirectionAngle((x - cx) / ((rx == 0) ? 1 : rx), (cy - y) / ((ry == 0) ? 1 : ry));
            }

            // The points of an arc, as (x, y) pairs
            private static double[] FlattenArc(double cx, double cy, double rx, double ry, double startAngle, double endAngle,
                double startX, double startY, double endX, double endY)
            {
                double sweep = endAngle - startAngle;
                sweep -= Math.Floor(sweep / 360) * 360;
                double radius = Math.Max(Math.Abs(rx), Math.Abs(ry));
                if (sweep == 0 || radius == 0 || double.IsNaN(sweep))
                {
                    return new double[] { startX, startY, endX, endY };
                }

                // The step keeps the distance between the arc and the chords within 0.05 pixel.
                double step = Math.Sqrt(0.4 / radius);
                double radians = sweep * Math.PI / 180;
                int n = Math.Max(1, (int)Math.Min(10000, Math.Ceiling(radians / step)));
                double[] points = new double[(n + 1) * 2];
                points[0] = startX;
                points[1] = startY;
                for (int i = 1; i < n; ++i)
                {
                    double angle = (startAngle + sweep * i / n) * Math.PI / 180;
                    points[i * 2] = cx + rx * Math.Sin(angle);
                    points[i * 2 + 1] = cy - ry * Math.Cos(angle);
                }
                points[n * 2] = endX;
                points[n * 2 + 1] = endY;
                return points;
            }
        }

        //
        // Paints a path made of segments (polylines as x, y pairs) with edge colors. The inside is
        // filled with the even-odd rule, each connected run of segments being a closed contour. Edges
        // that are transparent, or that have the fill color when mergeEdge is set, are painted as part
        // of the fill, so the fill covers the pixels on its boundary. The other edges are painted as
        // one pixel lines after the fill.
        //
        private void PaintPath(List<double[]> segments, List<int> colors, int fillColor, bool mergeEdge, bool fillOnly)
        {
            Flush();
            if (segments.Count == 0)
            {
                return;
            }
            if (fillColor != Transparent)
            {
                raster.Clear();
                AddContours(segments);
                if (!fillOnly)
                {
                    for (int i = 0; i < segments.Count; ++i)
                    {
                        int edge = colors[i];
                        if (edge == Transparent || (mergeEdge && edge == fillColor))
                        {
                            AddStroke(new List<double>(segments[i]), false, 1, 0, true, true, false);
                        }
                    }
                }
                PaintRaster(fillColor);
            }
            if (fillOnly)
            {
                return;
            }

            // The edges, one pass per color
            List<int> done = new List<int>();
            for (int i = 0; i < segments.Count; ++i)
            {
                int edge = colors[i];
                if (edge == Transparent || (mergeEdge && edge == fillColor && fillColor != Transparent) || done.Contains(edge))
                {
                    continue;
                }
                done.Add(edge);
                int solid;
                SamplerBase sampler;
                int dash;
                if (!ResolvePaint(edge, out solid, out sampler, out dash))
                {
                    continue;
                }
                raster.Clear();
                for (int j = i; j < segments.Count; ++j)
                {
                    if (colors[j] == edge)
                    {
                        AddStroke(new List<double>(segments[j]), false, 1, dash, true, true, false);
                    }
                }
                PaintRaster(edge);
            }
        }

        // Adds the closed contours formed by the segments to group 0 of the scan converter.
        private void AddContours(List<double[]> segments)
        {
            List<double> contour = new List<double>();
            for (int i = 0; i < segments.Count; ++i)
            {
                double[] points = segments[i];
                int start = 0;
                if (contour.Count >= 2)
                {
                    double lastX = contour[contour.Count - 2];
                    double lastY = contour[contour.Count - 1];
                    if (Math.Abs(points[0] - lastX) <= 1e-6 && Math.Abs(points[1] - lastY) <= 1e-6)
                    {
                        start = 2;
                    }
                    else
                    {
                        AddContour(contour);
                        contour.Clear();
                    }
                }
                for (int k = start; k + 1 < points.Length; k += 2)
                {
                    contour.Add(points[k]);
                    contour.Add(points[k + 1]);
                }
            }
            AddContour(contour);
        }

        private void AddContour(List<double> contour)
        {
            if (contour.Count >= 6)
            {
                raster.AddPolygon(contour.ToArray(), contour.Count / 2, 0, false);
            }
        }

        //
        // Draws a polygon with an edge color and a fill color. A transparent edge leaves the fill
        // covering the pixels on its boundary.
        //
        internal void a(double[] xs, double[] ys, int edgeColor, int fillColor)
        {
            int n = Math.Min(xs.Length, ys.Length);
            if (n == 0)
            {
                return;
            }
            List<double[]> segments = new List<double[]>(n);
            List<int> colors = new List<int>(n);
            for (int i = 0; i < n; ++i)
            {
                int j = (i + 1 == n) ? 0 : i + 1;
                segments.Add(new double[] { xs[i], ys[i], xs[j], ys[j] });
                colors.Add(edgeColor);
            }
            PaintPath(segments, colors, fillColor, false, false);
        }

        //
        // Draws a rectangle with rounded corners. The radii are for the top left, top right, bottom
        // right and bottom left corners, and the edge colors for the left, top, right and bottom sides.
        // With an edge of the fill color, the fill covers all the pixels from (x0, y0) to (x1, y1); with
        // a transparent edge, only the pixels inside the edge.
        //
        internal void a(double x0, double y0, double x1, double y1, int r1, int r2, int r3, int r4, int c1, int c2, int c3, int c4, int fillColor)
        {
            if (x0 > x1)
            {
                MathUtil.Swap(ref x0, ref x1);
            }
            if (y0 > y1)
            {
                MathUtil.Swap(ref y0, ref y1);
            }
            r1 = Math.Max(0, r1);
            r2 = Math.Max(0, r2);
            r3 = Math.Max(0, r3);
            r4 = Math.Max(0, r4);
            bool uniform = c1 == c2 && c2 == c3 && c3 == c4;
            if (uniform && c1 == Transparent)
            {
                x0 += 1;
                y0 += 1;
                x1 -= 1;
                y1 -= 1;
                if (x0 > x1 || y0 > y1)
                {
                    return;
                }
            }
            if (uniform && r1 == 0 && r2 == 0 && r3 == 0 && r4 == 0 && !IsDashColor(c1))
            {
                // A plain rectangle
                Flush();
                if (c1 == fillColor || c1 == Transparent)
                {
                    PaintBox(x0 - 0.5, y0 - 0.5, x1 + 0.5, y1 + 0.5, 0, 0, 0, 0, fillColor);
                }
                else
                {
                    PaintBox(x0, y0, x1, y1, 0, 0, 0, 0, fillColor);
                    PaintBox(x0 - 0.5, y0 - 0.5, x1 + 0.5, y1 + 0.5, x0 + 0.5, y0 + 0.5, x1 - 0.5, y1 - 0.5, c1);
                }
                return;
            }
            // The edge colors c1 - c4 are those of the left, top, right and bottom edges.
            PathBuilder path = RoundRectPath(x0, y0, x1, y1, r1, r2, r3, r4, c2, c1, c4, c3);
            PaintPath(path.Segments, path.Colors, fillColor, !uniform || c1 == fillColor || c1 == Transparent, false);
        }

        //
        // The path of a rectangle with the corner radii r1 - r4 (top left, top right, bottom right,
        // bottom left). The top edge and its corners have the color c1, the left edge c2, the bottom
        // edge and its corners c3, and the right edge c4.
        //
        private static PathBuilder RoundRectPath(double x0, double y0, double x1, double y1, int r1, int r2, int r3, int r4, int c1, int c2, int c3, int c4)
        {
            PathBuilder path = new PathBuilder();
            path.a(x0, y1 - r4, x0, y0 + r1, c2, true);
            if (r1 > 0)
            {
                path.a(x0 + r1, y0 + r1, r1, r1, x0, y0 + r1, x0 + r1, y0, c1);
            }
            path.a(x0 + r1, y0, x1 - r2, y0, c1, true);
            if (r2 > 0)
            {
                path.a(x1 - r2, y0 + r2, r2, r2, x1 - r2, y0, x1, y0 + r2, c1);
            }
            path.a(x1, y0 + r2, x1, y1 - r3, c4, true);
            if (r3 > 0)
            {
                path.a(x1 - r3, y1 - r3, r3, r3, x1, y1 - r3, x1 - r3, y1, c3);
            }
            path.a(x1 - r3, y1, x0 + r4, y1, c3, true);
            if (r4 > 0)
            {
                path.a(x0 + r4, y1 - r4, r4, r4, x0 + r4, y1, x0, y1 - r4, c3);
            }
            return path;
        }

        //
        // Super pixels
        //

        // Draws an exact polygon: it is accumulated with the other exact polygons, so that polygons
        // sharing an edge join without a seam.
        internal void a(double[] xs, double[] ys, int color)
        {
            FillExact(xs, ys, Math.Min(xs.Length, ys.Length), color, null);
        }

        // Draws a triangle with the brightness of the color interpolated from the values at the vertices.
        internal void b(double x0, double y0, double v0, double x1, double y1, double v1, double x2, double y2, double v2, int color)
        {
            FillExact(new double[] { x0, x1, x2 }, new double[] { y0, y1, y2 }, 3, color, new double[] { v0, v1, v2 });
        }

        private void FillExact(double[] xs, double[] ys, int n, int color, double[] shades)
        {
            FlushPolyline();
            int solid;
            SamplerBase sampler;
            int dash;
            if (n < 3 || !ResolvePaint(color, out solid, out sampler, out dash))
            {
                return;
            }
            raster.Clear();
            raster.AddPolygon(xs, ys, n, 0);
            if (!raster.Begin(clipLeft, clipTop, clipRight, clipBottom, MaskSize, true))
            {
                return;
            }

            // The brightness as a plane v = a * x + b * y + c
            double planeA = 0;
            double planeB = 0;
            double planeC = 0;
            double minShade = 0;
            double maxShade = 0;
            if (shades != null)
            {
                double det = (xs[1] - xs[0]) * (ys[2] - ys[0]) - (xs[2] - xs[0]) * (ys[1] - ys[0]);
                if (Math.Abs(det) > 1e-12)
                {
                    planeA = ((shades[1] - shades[0]) * (ys[2] - ys[0]) - (shades[2] - shades[0]) * (ys[1] - ys[0])) / det;
                    planeB = ((shades[2] - shades[0]) * (xs[1] - xs[0]) - (shades[1] - shades[0]) * (xs[2] - xs[0])) / det;
                    planeC = shades[0] - planeA * xs[0] - planeB * ys[0];
                }
                else
                {
                    planeC = (shades[0] + shades[1] + shades[2]) / 3;
                }
                minShade = Math.Min(shades[0], Math.Min(shades[1], shades[2]));
                maxShade = Math.Max(shades[0], Math.Max(shades[1], shades[2]));
            }

            EnsureSuperPixels();
            int[] masks = raster.Mask;
            while (raster.NextRow())
            {
                int y = raster.Row;
                int offset = raster.Offset;
                if (y < superTop)
                {
                    superTop = y;
                }
                if (y > superBottom)
                {
                    superBottom = y;
                }
                superLeft = Math.Min(superLeft, raster.RowStart);
                superRight = Math.Max(superRight, raster.RowEnd);
                for (int x = raster.RowStart; x <= raster.RowEnd; ++x)
                {
                    int mask = masks[x - offset];
                    if (mask == 0)
                    {
                        continue;
                    }
                    if (!antiAlias)
                    {
                        if (BitCount(mask) < 8)
                        {
                            continue;
                        }
                        mask = 0xFFFF;
                    }
                    int c = (sampler == null) ? solid : sampler.Sample(x, y);
                    if (shades != null)
                    {
                        double v = Math.Max(minShade, Math.Min(maxShade, planeA * x + planeB * y + planeC));
                        int factor = (int)Math.Round(v * 1024);
                        if (factor != 1024)
                        {
                            c = DrawArea.ScaleColorBrightness(c, factor);
                        }
                    }
                    AddSuperPixel(y * width + x, mask, c);
                }
            }
        }

        private void EnsureSuperPixels()
        {
            int size = width * height;
            if (superMask == null || superMask.Length != size)
            {
                superMask = new ushort[size];
                superColor = new int[size];
                superBlock = new int[size];
                samplePoolCount = 0;
                superTop = int.MaxValue;
                superBottom = -1;
                superLeft = int.MaxValue;
                superRight = -1;
            }
        }

        //
        // Paints the samples of a super pixel in the mask with a color. The samples already covered
        // take the new color.
        //
        private void AddSuperPixel(int index, int mask, int color)
        {
            int old = superMask[index];
            if ((old & ~mask) == 0)
            {
                // All the covered samples are of the new color.
                superColor[index] = color;
                superBlock[index] = 0;
            }
            else if (superBlock[index] == 0 && superColor[index] == color)
            {
                // Still a single color
            }
            else
            {
                int block = superBlock[index] - 1;
                if (block < 0)
                {
                    // Move to a block of sample colors
                    block = samplePoolCount;
                    samplePoolCount += MaskSize * MaskSize;
                    if (samplePool.Length < samplePoolCount)
                    {
                        Array.Resize(ref samplePool, Math.Max(samplePoolCount, samplePool.Length * 2));
                    }
                    int previous = superColor[index];
                    for (int bit = 0; bit < MaskSize * MaskSize; ++bit)
                    {
                        samplePool[block + bit] = previous;
                    }
                    superBlock[index] = block + 1;
                }
                for (int bit = 0; bit < MaskSize * MaskSize; ++bit)
                {
                    if ((mask & (1 << bit)) != 0)
                    {
                        samplePool[block + bit] = color;
                    }
                }
            }
            superMask[index] = (ushort)(old | mask);
        }

        // Paints the accumulated super pixels on the bitmap.
        private void CommitSuperPixels()
        {
            if (superMask == null || superBottom < superTop)
            {
                return;
            }
            int samples = MaskSize * MaskSize;
            for (int y = superTop; y <= superBottom; ++y)
            {
                for (int x = superLeft; x <= superRight; ++x)
                {
                    int index = y * width + x;
                    int mask = superMask[index];
                    if (mask == 0)
                    {
                        continue;
                    }
                    int block = superBlock[index] - 1;
                    if (block < 0)
                    {
                        int count = BitCount(mask);
                        pixels[index] = Blend(pixels[index], superColor[index], (count * 256 + samples / 2) / samples);
                    }
                    else
                    {
                        // The average of the sample colors
                        int alpha = 0;
                        int red = 0;
                        int green = 0;
                        int blue = 0;
                        for (int bit = 0; bit < samples; ++bit)
                        {
                            if ((mask & (1 << bit)) != 0)
                            {
                                int c = samplePool[block + bit];
                                int opacity = 255 - (int)((uint)c >> 24);
                                alpha += opacity;
                                red += ((c >> 16) & 0xFF) * opacity;
                                green += ((c >> 8) & 0xFF) * opacity;
                                blue += (c & 0xFF) * opacity;
                            }
                        }
                        if (alpha > 0)
                        {
                            int color = ((red / alpha) << 16) | ((green / alpha) << 8) | (blue / alpha);
                            pixels[index] = Blend(pixels[index], color, Math.Min(256, (alpha * 256 + 255 * samples / 2) / (255 * samples)));
                        }
                    }
                    superMask[index] = 0;
                    superBlock[index] = 0;
                }
            }
            samplePoolCount = 0;
            superTop = int.MaxValue;
            superBottom = -1;
            superLeft = int.MaxValue;
            superRight = -1;
        }

        // Discards the accumulated super pixels.
        private void ClearSuperPixels()
        {
            superMask = null;
            superColor = null;
            superBlock = null;
            samplePoolCount = 0;
        }

        //
        // The canvas
        //

        // Sets the size of the bitmap and fills it with the background color.
        internal void m(int width, int height, int bgColor)
        {
            Flush();
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            SetBitmap(new int[width * height], width, height);
            FillAll(bgColor);
        }

        // Fills the whole bitmap with a color, replacing the pixels.
        private void FillAll(int color)
        {
            if (IsDynamic(color))
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        pixels[y * width + x] = k(color, x, y);
                    }
                }
            }
            else
            {
                for (int n = 0; n < pixels.Length; ++n)
                {
                    pixels[n] = color;
                }
            }
        }

        // Resizes the bitmap, scaling the image to the new size.
        internal void h(int width, int height)
        {
            Flush();
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            if (width != this.width || height != this.height)
            {
                SetBitmap(a(pixels, this.width, width, height), width, height);
            }
        }

        // Sets the clip rectangle (inclusive pixel coordinates).
        internal void i(int left, int top, int right, int bottom)
        {
            Flush();
            clipLeft = Math.Max(0, left);
            clipTop = Math.Max(0, top);
            clipRight = Math.Min(width - 1, right);
            clipBottom = Math.Min(height - 1, bottom);
        }

        // Clears the whole bitmap to a color.
        internal void i(int color)
        {
            Flush();
            FillAll(color);
        }

        //
        // Rounds the corners of the bitmap with the given radii (top left, top right, bottom right,
        // bottom left). The pixels outside the corners are set to the color.
        //
        internal void b(int r1, int r2, int r3, int r4, int color)
        {
            Flush();
            PathBuilder path = RoundRectPath(-0.5, -0.5, width - 0.5, height - 0.5, r1, r2, r3, r4, color, color, color, color);
            raster.Clear();
            AddContours(path.Segments);

            // The coverage of the rounded rectangle, 0 for the pixels the scan does not reach
            float[] inside = new float[width * height];
            if (raster.Begin(0, 0, width - 1, height - 1, antiAlias ? SubScanLines : 1, false))
            {
                while (raster.NextRow())
                {
                    for (int x = raster.RowStart; x <= raster.RowEnd; ++x)
                    {
                        inside[raster.Row * width + x] = raster.Coverage[x - raster.Offset];
                    }
                }
            }
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    int index = y * width + x;
                    double c = inside[index];
                    if (!antiAlias)
                    {
                        c = (c < 0.5) ? 0 : 1;
                    }
                    if (c < 0.999)
                    {
                        pixels[index] = Mix(pixels[index], k(color, x, y), Math.Max(0, c));
                    }
                }
            }
        }

        //
        // Adds a drop shadow: the bitmap is enlarged by the margins the shadow needs, the new area is
        // filled with the background color, and the shadow (the shape of the image in the shadow
        // color, offset and blurred) is put below the image.
        //
        internal void c(int color, int offsetX, int offsetY, int blur, int bgColor)
        {
            Flush();
            blur = Math.Max(0, blur);
            int left = Math.Max(0, blur - offsetX);
            int top = Math.Max(0, blur - offsetY);
            int right = Math.Max(0, blur + offsetX);
            int bottom = Math.Max(0, blur + offsetY);
            int w = width + left + right;
            int h = height + top + bottom;

            // The shape of the image at the shadow position
            float[] shadow = new float[w * h];
            for (int y = 0; y < height; ++y)
            {
                int sy = y + top + offsetY;
                if (sy < 0 || sy >= h)
                {
                    continue;
                }
                for (int x = 0; x < width; ++x)
                {
                    int sx = x + left + offsetX;
                    if (sx >= 0 && sx < w)
                    {
                        shadow[sy * w + sx] = (255 - (int)((uint)pixels[y * width + x] >> 24)) / 255f;
                    }
                }
            }
            if (blur > 0)
            {
                BlurPlane(shadow, w, h, blur);
            }

            int[] result = new int[w * h];
            bool dynamicBg = IsDynamic(bgColor);
            bool dynamicShadow = IsDynamic(color);
            for (int y = 0; y < h; ++y)
            {
                for (int x = 0; x < w; ++x)
                {
                    int index = y * w + x;
                    int c = dynamicBg ? k(bgColor, x, y) : bgColor;
                    float s = shadow[index];
                    if (s > 0)
                    {
                        c = Blend(c, dynamicShadow ? k(color, x, y) : color, Math.Min(256, (int)(s * 256 + 0.5f)));
                    }
                    int ix = x - left;
                    int iy = y - top;
                    if (ix >= 0 && ix < width && iy >= 0 && iy < height)
                    {
                        c = Blend(c, pixels[iy * width + ix], 256);
                    }
                    result[index] = c;
                }
            }
            SetBitmap(result, w, h);
        }

        // Blurs a plane of values with a Gaussian filter of the given radius.
        private static void BlurPlane(float[] plane, int w, int h, int radius)
        {
            double sigma = Math.Max(0.5, radius / 2.0);
            float[] weights = new float[radius * 2 + 1];
            double total = 0;
            for (int i = -radius; i <= radius; ++i)
            {
                double wgt = Math.Exp(-i * i / (2 * sigma * sigma));
                weights[i + radius] = (float)wgt;
                total += wgt;
            }
            for (int i = 0; i < weights.Length; ++i)
            {
                weights[i] = (float)(weights[i] / total);
            }
            float[] line = new float[Math.Max(w, h)];
            for (int y = 0; y < h; ++y)
            {
                BlurLine(plane, y * w, 1, w, weights, line);
            }
            for (int x = 0; x < w; ++x)
            {
                BlurLine(plane, x, w, h, weights, line);
            }
        }

        // Blurs the count values of a plane at start, start + step, start + 2 * step ... with the
        // weights (centered on the middle one), using line as the buffer.
        private static void BlurLine(float[] plane, int start, int step, int count, float[] weights, float[] line)
        {
            int radius = weights.Length / 2;
            for (int n = 0; n < count; ++n)
            {
                float sum = 0;
                for (int i = -radius; i <= radius; ++i)
                {
                    int m = n + i;
                    if (m >= 0 && m < count)
                    {
                        sum += plane[start + m * step] * weights[i + radius];
                    }
                }
                line[n] = sum;
            }
            for (int n = 0; n < count; ++n)
            {
                plane[start + n * step] = line[n];
            }
        }

        // Paints a pixel.
        internal void h(int x, int y, int color)
        {
            Flush();
            if (x >= clipLeft && x <= clipRight && y >= clipTop && y <= clipBottom)
            {
                pixels[y * width + x] = Blend(pixels[y * width + x], k(color, x, y), 256);
            }
        }

        // The color of a pixel
        internal int i(int x, int y)
        {
            Flush();
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return Transparent;
            }
            return pixels[y * width + x];
        }

        // Fills the region around (x, y) bounded by the border color.
        internal void h(int x, int y, int color, int borderColor)
        {
            FloodFill(x, y, color, true, borderColor);
        }

        // Fills the region around (x, y) that has the same color as (x, y).
        internal void l(int x, int y, int color)
        {
            FloodFill(x, y, color, false, 0);
        }

        //
        // Fills a 4-connected region within the clip rectangle. The region is made of the pixels that
        // are not of the border color, or the pixels of the color of the seed pixel.
        //
        private void FloodFill(int x, int y, int color, bool toBorder, int borderColor)
        {
            Flush();
            if (x < clipLeft || x > clipRight || y < clipTop || y > clipBottom)
            {
                return;
            }
            int seedColor = pixels[y * width + x];
            bool[] region = new bool[width * height];
            Stack<int> stack = new Stack<int>();
            stack.Push(y * width + x);
            while (stack.Count > 0)
            {
                int index = stack.Pop();
                int py = index / width;
                int px = index % width;
                if (region[index] || !InRegion(pixels[index], toBorder, borderColor, seedColor))
                {
                    continue;
                }

                // The run of the row containing the pixel
                int start = px;
                while (start > clipLeft && !region[index - (px - start) - 1] && InRegion(pixels[index - (px - start) - 1], toBorder, borderColor, seedColor))
                {
                    --start;
                }
                int end = px;
                while (end < clipRight && !region[index + (end - px) + 1] && InRegion(pixels[index + (end - px) + 1], toBorder, borderColor, seedColor))
                {
                    ++end;
                }
                int rowStart = py * width;
                for (int i = start; i <= end; ++i)
                {
                    region[rowStart + i] = true;
                    if (py > clipTop && !region[rowStart - width + i])
                    {
                        stack.Push(rowStart - width + i);
                    }
                    if (py < clipBottom && !region[rowStart + width + i])
                    {
                        stack.Push(rowStart + width + i);
                    }
                }
            }
            for (int py = clipTop; py <= clipBottom; ++py)
            {
                for (int px = clipLeft; px <= clipRight; ++px)
                {
                    int index = py * width + px;
                    if (region[index])
                    {
                        pixels[index] = Blend(pixels[index], k(color, px, py), 256);
                    }
                }
            }
        }

        private static bool InRegion(int pixel, bool toBorder, int borderColor, int seedColor)
        {
            return toBorder ? pixel != borderColor : pixel == seedColor;
        }

        //
        // Text
        //

        //
        // Draws the glyphs of text runs. (x, y) is the top left corner of the line, the runs are
        // positioned relative to it with y upwards, and each run is in its own color, or in the given
        // color if the run color is -1.
        //
        internal void a(List<TextRun> runs, int start, int end, int x, int y, int color)
        {
            Flush();
            for (int n = start; n < end; ++n)
            {
                TextRun run = runs[n];
                TextFontInfo glyph = run.CurrentGlyph;
                if (glyph == null || glyph.Image == null || glyph.Outline <= 0 || glyph.Shadow <= 0)
                {
                    continue;
                }
                int runColor = (run.PaddingLeft == -1) ? color : run.PaddingLeft;
                int solid;
                SamplerBase sampler;
                int dash;
                if (!ResolvePaint(runColor, out solid, out sampler, out dash))
                {
                    continue;
                }
                int glyphWidth = glyph.Outline;
                int glyphHeight = glyph.Shadow;
                int depth = glyph.Image.Length / (glyphWidth * glyphHeight);
                if (depth < 1)
                {
                    continue;
                }
                int left = x + (int)Math.Floor(run.X + run.Offset + glyph.Scale + 0.5) + glyph.ColorIndex;
                int top = y - (int)Math.Floor(run.Y + run.Limit + 0.5) - glyph.Alignment;
                DrawGlyph(glyph.Image, depth, glyphWidth, glyphHeight, left, top, solid, sampler);
            }
        }

        //
        // Draws a glyph alpha map (1 byte per pixel, or 3 bytes per pixel for the red, green and blue
        // coverage of ClearType text).
        //
        private void DrawGlyph(byte[] image, int depth, int glyphWidth, int glyphHeight, int left, int top, int solid, SamplerBase sampler)
        {
            int x0 = Math.Max(clipLeft, left);
            int x1 = Math.Min(clipRight, left + glyphWidth - 1);
            int y0 = Math.Max(clipTop, top);
            int y1 = Math.Min(clipBottom, top + glyphHeight - 1);
            for (int y = y0; y <= y1; ++y)
            {
                int source = ((y - top) * glyphWidth + (x0 - left)) * depth;
                for (int x = x0; x <= x1; ++x, source += depth)
                {
                    int index = y * width + x;
                    if (depth < 3)
                    {
                        int alpha = image[source];
                        if (textAntiAlias == 0)
                        {
                            // No anti-alias: the glyph is drawn with 1 bit per pixel. The threshold is
                            // below the middle, so that the thin strokes of an anti-aliased glyph stay.
                            alpha = (alpha < 96) ? 0 : 255;
                        }
                        if (alpha == 0)
                        {
                            continue;
                        }
                        int src = (sampler == null) ? solid : sampler.Sample(x, y);
                        pixels[index] = Blend(pixels[index], src, alpha + (alpha >> 7));
                    }
                    else
                    {
                        int red = image[source];
                        int green = image[source + 1];
                        int blue = image[source + 2];
                        if ((red | green | blue) == 0)
                        {
                            continue;
                        }
                        int src = (sampler == null) ? solid : sampler.Sample(x, y);
                        pixels[index] = BlendSubpixel(pixels[index], src, red, green, blue);
                    }
                }
            }
        }

        // Blends a color over a pixel with a separate coverage (0 - 255) for each channel.
        private static int BlendSubpixel(int dst, int src, int red, int green, int blue)
        {
            int opacity = 255 - (int)((uint)src >> 24);
            if ((int)((uint)dst >> 24) != 0 || opacity == 0)
            {
                // On a transparent background, the average coverage is used.
                int average = (red + green + blue) / 3;
                return Blend(dst, src, average + (average >> 7));
            }
            red = red * opacity / 255;
            green = green * opacity / 255;
            blue = blue * opacity / 255;
            int r = (((src >> 16) & 0xFF) * red + ((dst >> 16) & 0xFF) * (255 - red) + 127) / 255;
            int g = (((src >> 8) & 0xFF) * green + ((dst >> 8) & 0xFF) * (255 - green) + 127) / 255;
            int b = ((src & 0xFF) * blue + (dst & 0xFF) * (255 - blue) + 127) / 255;
            return (r << 16) | (g << 8) | b;
        }

        //
        // Images and layers
        //

        // Draws a block of pixels with the top left corner at (x, y), with an extra transparency.
        internal void b(int[] pixels, int width, int x, int y, int transparency)
        {
            Flush();
            if (pixels == null || width <= 0)
            {
                return;
            }
            DrawImage(pixels, width, pixels.Length / width, x, y, transparency);
        }

        private void DrawImage(int[] image, int imageWidth, int imageHeight, int x, int y, int transparency)
        {
            int cover = Math.Max(0, 255 - transparency);
            cover += cover >> 7;
            if (cover <= 0)
            {
                return;
            }
            int x0 = Math.Max(clipLeft, x);
            int x1 = Math.Min(clipRight, x + imageWidth - 1);
            int y0 = Math.Max(clipTop, y);
            int y1 = Math.Min(clipBottom, y + imageHeight - 1);
            for (int py = y0; py <= y1; ++py)
            {
                int source = (py - y) * imageWidth - x;
                int target = py * width;
                for (int px = x0; px <= x1; ++px)
                {
                    pixels[target + px] = Blend(pixels[target + px], image[source + px], cover);
                }
            }
        }

        //
        // Loads an image (in PNG, GIF, JPEG, BMP or WBMP format) as the bitmap, scaled to the given size
        // if it is of another size.
        //
        internal void b(byte[] data, int format, int width, int height)
        {
            Flush();
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            int imageWidth;
            int[] image = recorder.DecodeImage(data, format, out imageWidth);
            if (image == null || imageWidth <= 0 || image.Length < imageWidth)
            {
                SetBitmap(new int[width * height], width, height);
                FillAll(Transparent);
                return;
            }
            int imageHeight = image.Length / imageWidth;
            if (image.Length != imageWidth * imageHeight)
            {
                Array.Resize(ref image, imageWidth * imageHeight);
            }
            if (imageWidth != width || imageHeight != height)
            {
                image = a(image, imageWidth, width, height);
            }
            else
            {
                image = (int[])image.Clone();
            }
            SetBitmap(image, width, height);
        }

        //
        // Draws the bitmap of a layer scaled to the rectangle at (x, y) of the given width and height,
        // with an extra transparency (0 - 255).
        //
        internal void a(PixelCanvas child, int x, int y, int width, int height, int transparency)
        {
            Flush();
            if (child == null || width <= 0 || height <= 0 || transparency >= 255)
            {
                return;
            }
            int[] image = child.GetPixels();
            if (width != child.width || height != child.height)
            {
                image = a(image, child.width, width, height);
            }
            DrawImage(image, width, height, x, y, transparency);
        }

        //
        // Draws the bitmap of a layer rotated by an angle (in degrees, counterclockwise) about its top
        // left corner, which is put at (x, y).
        //
        internal void b(PixelCanvas child, double x, double y, double angle)
        {
            Flush();
            if (child == null)
            {
                return;
            }
            int[] image = child.GetPixels();
            int w = child.width;
            int h = child.height;
            double radians = angle * Math.PI / 180;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);

            // The child x axis goes along (cos, -sin), and the y axis along (sin, cos).
            double[] cornersX = { x, x + w * cos, x + h * sin, x + w * cos + h * sin };
            double[] cornersY = { y, y - w * sin, y + h * cos, y - w * sin + h * cos };
            double minX = Math.Min(Math.Min(cornersX[0], cornersX[1]), Math.Min(cornersX[2], cornersX[3]));
            double maxX = Math.Max(Math.Max(cornersX[0], cornersX[1]), Math.Max(cornersX[2], cornersX[3]));
            double minY = Math.Min(Math.Min(cornersY[0], cornersY[1]), Math.Min(cornersY[2], cornersY[3]));
            double maxY = Math.Max(Math.Max(cornersY[0], cornersY[1]), Math.Max(cornersY[2], cornersY[3]));
            int x0 = (int)Math.Max(clipLeft, Math.Floor(minX));
            int x1 = (int)Math.Min(clipRight, Math.Ceiling(maxX));
            int y0 = (int)Math.Max(clipTop, Math.Floor(minY));
            int y1 = (int)Math.Min(clipBottom, Math.Ceiling(maxY));
            for (int py = y0; py <= y1; ++py)
            {
                for (int px = x0; px <= x1; ++px)
                {
                    // The pixel center in the child bitmap
                    double dx = px + 0.5 - x;
                    double dy = py + 0.5 - y;
                    double u = dx * cos - dy * sin - 0.5;
                    double v = dx * sin + dy * cos - 0.5;
                    if (u <= -1 || v <= -1 || u >= w || v >= h)
                    {
                        continue;
                    }
                    int c = SampleBilinear(image, w, h, u, v);
                    if (c != Transparent)
                    {
                        pixels[py * width + px] = Blend(pixels[py * width + px], c, 256);
                    }
                }
            }
        }

        // The color at a point of a bitmap, interpolated from the 4 nearest pixels (transparent outside).
        private static int SampleBilinear(int[] image, int w, int h, double u, double v)
        {
            int ix = (int)Math.Floor(u);
            int iy = (int)Math.Floor(v);
            double fx = u - ix;
            double fy = v - iy;
            double a = 0;
            double r = 0;
            double g = 0;
            double b = 0;
            for (int j = 0; j < 2; ++j)
            {
                int yy = iy + j;
                double wy = (j == 0) ? 1 - fy : fy;
                if (yy < 0 || yy >= h || wy == 0)
                {
                    continue;
                }
                for (int i = 0; i < 2; ++i)
                {
                    int xx = ix + i;
                    double wgt = wy * ((i == 0) ? 1 - fx : fx);
                    if (xx < 0 || xx >= w || wgt == 0)
                    {
                        continue;
                    }
                    int c = image[yy * w + xx];
                    double o = (255 - (int)((uint)c >> 24)) * wgt;
                    a += o;
                    r += ((c >> 16) & 0xFF) * o;
                    g += ((c >> 8) & 0xFF) * o;
                    b += (c & 0xFF) * o;
                }
            }
            return ToColor(a, r, g, b);
        }

        // A color from a total opacity (0 - 255) and color channels premultiplied by it
        private static int ToColor(double a, double r, double g, double b)
        {
            if (a < 0.5)
            {
                return Transparent;
            }
            int red = (int)Math.Max(0, Math.Min(255, r / a + 0.5));
            int green = (int)Math.Max(0, Math.Min(255, g / a + 0.5));
            int blue = (int)Math.Max(0, Math.Min(255, b / a + 0.5));
            int opacity = (int)Math.Min(255, a + 0.5);
            return ((255 - opacity) << 24) | (red << 16) | (green << 8) | blue;
        }

        //
        // Image transformations
        //

        //
        // Transforms the image with the affine transformation that maps (x, y) in the image to
        // (xx * x + xy * y + x0, yx * x + yy * y + y0). The pixels that come from outside the image get the
        // background color. The filter and the blur factor are those of the resampling.
        //
        internal void b(double xx, double xy, double x0, double yx, double yy, double y0, int bgColor, int filter, double blur)
        {
            double det = xx * yy - xy * yx;
            if (det == 0)
            {
                return;
            }
            x0 *= subSampleCount;
            y0 *= subSampleCount;

            // The inverse transformation maps each pixel of the result to the source image.
            Transform(new AffineMapper(yy / det, -xy / det, (xy * y0 - x0 * yy) / det, -yx / det, xx / det, (x0 * yx - xx * y0) / det), bgColor, filter, blur);
        }

        // Sphere transformation with the given diameters
        internal void a(int xDiameter, int yDiameter, int bgColor, int filter, double blur)
        {
            Transform(new EllipticalMapper(xDiameter, yDiameter, width, height), bgColor, filter, blur);
        }

        // Horizontal cylinder transformation with the given diameter
        internal void e(int yDiameter, int bgColor, int filter, double blur)
        {
            Transform(new RadialMapper(yDiameter, height), bgColor, filter, blur);
        }

        // Vertical cylinder transformation with the given diameter
        internal void b(int xDiameter, int bgColor, int filter, double blur)
        {
            Transform(new LookupMapper(xDiameter, width), bgColor, filter, blur);
        }

        // Vertical triangle transformation: the image narrows to a point at the given height.
        internal void d(int triangleHeight, int bgColor, int filter, double blur)
        {
            Transform(new HorizontalWarpMapper(triangleHeight, width, height), bgColor, filter, blur);
        }

        // Horizontal triangle transformation: the image narrows to a point at the given width.
        internal void c(int triangleWidth, int bgColor, int filter, double blur)
        {
            Transform(new VerticalWarpMapper(triangleWidth, width, height), bgColor, filter, blur);
        }

        //
        // Wave transformation: the pixels are displaced along the direction (in degrees, 0 is up) by a
        // sine wave of the given period and amplitude (in pixels) starting at the start angle. In a
        // longitudinal wave, the displacement changes along the direction of the displacement;
        // otherwise it changes across it.
        //
        internal void a(int period, double amplitude, double direction, double startAngle, bool longitudinal, int bgColor, int filter, double blur)
        {
            int n = Math.Max(1, period);
            double[] xOffsets = new double[n];
            double[] yOffsets = new double[n];
            double directionRadians = direction * Math.PI / 180;
            double start = startAngle * Math.PI / 180;
            for (int i = 0; i < n; ++i)
            {
                double displacement = amplitude * Math.Sin(2 * Math.PI * i / n + start);
                xOffsets[i] = displacement * Math.Sin(directionRadians);
                yOffsets[i] = displacement * Math.Cos(directionRadians);
            }
            Transform(new TableMapper(xOffsets, yOffsets, longitudinal), bgColor, filter, blur);
        }

        // The resampling filter of a filter constant (Chart.BoxFilter ... Chart.BesselFilter)
        private static IFilterKernel FilterKernel(int filter)
        {
            switch (filter)
            {
                case 0:
                    return new BoxKernel();
                case 2:
                    return new QuadraticBSplineKernel();
                case 3:
                    return new CubicBSplineKernel();
                case 4:
                    return new SmoothStepKernel();
                case 5:
                    return new CatmullRomKernel();
                case 6:
                    return new MitchellKernel();
                case 7:
                    return new SincKernel();
                case 8:
                    return new LanczosKernel();
                case 9:
                    return new GaussianKernel();
                case 10:
                    return new HannKernel();
                case 11:
                    return new HammingKernel();
                case 12:
                    return new BlackmanKernel();
                case 13:
                    return new JincKernel();
                default:
                    return new TriangleKernel();
            }
        }

        //
        // Replaces the image by resampling it through a mapper, which gives for each pixel of the
        // result the point of the source image and the size of the source area per pixel.
        //
        private void Transform(PointMapper mapper, int bgColor, int filter, double blur)
        {
            Flush();
            if (!(blur > 0))
            {
                blur = 1;
            }
            IFilterKernel kernel = FilterKernel(filter);
            double support = kernel.GetValue();
            double limit = Math.Max(width, height);
            int[] source = pixels;
            int[] result = new int[width * height];
            bool dynamicBg = IsDynamic(bgColor);
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    int bg = dynamicBg ? k(bgColor, x, y) : bgColor;
                    Bounds4 point = mapper.Map(x, y);
                    double sx = point.Left;
                    double sy = point.Top;
                    if (!(sx >= -0.5 && sy >= -0.5 && sx <= width - 0.5 && sy <= height - 0.5))
                    {
                        result[y * width + x] = bg;
                        continue;
                    }
                    double scaleX = Math.Min(limit, Math.Max(1, point.Right)) * blur;
                    double scaleY = Math.Min(limit, Math.Max(1, point.Bottom)) * blur;
                    result[y * width + x] = FilterAt(source, width, height, sx, sy, scaleX, scaleY, kernel, support, bg);
                }
            }
            pixels = result;
        }

        //
        // The color at a point of an image, filtered with a kernel scaled by the given factors. The
        // pixels outside the image have the background color.
        //
        private static int FilterAt(int[] image, int w, int h, double sx, double sy, double scaleX, double scaleY, IFilterKernel kernel,
            double support, int bg)
        {
            int x0 = (int)Math.Ceiling(sx - support * scaleX);
            int x1 = (int)Math.Floor(sx + support * scaleX);
            int y0 = (int)Math.Ceiling(sy - support * scaleY);
            int y1 = (int)Math.Floor(sy + support * scaleY);
            double a = 0;
            double r = 0;
            double g = 0;
            double b = 0;
            double total = 0;
            for (int yy = y0; yy <= y1; ++yy)
            {
                double wy = kernel.Sinc((yy - sy) / scaleY);
                if (wy == 0)
                {
                    continue;
                }
                for (int xx = x0; xx <= x1; ++xx)
                {
                    double wgt = wy * kernel.Sinc((xx - sx) / scaleX);
                    if (wgt == 0)
                    {
                        continue;
                    }
                    int c = (xx >= 0 && yy >= 0 && xx < w && yy < h) ? image[yy * w + xx] : bg;
                    double o = (255 - (int)((uint)c >> 24)) * wgt;
                    a += o;
                    r += ((c >> 16) & 0xFF) * o;
                    g += ((c >> 8) & 0xFF) * o;
                    b += (c & 0xFF) * o;
                    total += wgt;
                }
            }
            if (Math.Abs(total) < 1e-9)
            {
                // The kernel has no weight here, so the nearest pixel is used.
                int nx = (int)Math.Floor(sx + 0.5);
                int ny = (int)Math.Floor(sy + 0.5);
                return (nx >= 0 && ny >= 0 && nx < w && ny < h) ? image[ny * w + nx] : bg;
            }
            return ToColor(a / total, r / total, g / total, b / total);
        }

        //
        // Resizes an image (rows of the given width) to a new width and height, with a linear filter
        // (which averages the pixels when the image is made smaller).
        //
        internal static int[] a(int[] pixels, int width, int newWidth, int newHeight)
        {
            int height = pixels.Length / width;
            IFilterKernel kernel = new TriangleKernel();
            int[] xStart;
            double[][] xWeights;
            int[] yStart;
            double[][] yWeights;
            ResampleWeights(width, newWidth, kernel, out xStart, out xWeights);
            ResampleWeights(height, newHeight, kernel, out yStart, out yWeights);

            // Horizontal pass into premultiplied planes
            int size = newWidth * height;
            double[] planeA = new double[size];
            double[] planeR = new double[size];
            double[] planeG = new double[size];
            double[] planeB = new double[size];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < newWidth; ++x)
                {
                    double[] weights = xWeights[x];
                    double ta = 0;
                    double tr = 0;
                    double tg = 0;
                    double tb = 0;
                    int source = y * width + xStart[x];
                    for (int i = 0; i < weights.Length; ++i)
                    {
                        int c = pixels[source + i];
                        double o = (255 - (int)((uint)c >> 24)) * weights[i];
                        ta += o;
                        tr += ((c >> 16) & 0xFF) * o;
                        tg += ((c >> 8) & 0xFF) * o;
                        tb += (c & 0xFF) * o;
                    }
                    int index = y * newWidth + x;
                    planeA[index] = ta;
                    planeR[index] = tr;
                    planeG[index] = tg;
                    planeB[index] = tb;
                }
            }

            // Vertical pass
            int[] result = new int[newWidth * newHeight];
            for (int y = 0; y < newHeight; ++y)
            {
                double[] weights = yWeights[y];
                for (int x = 0; x < newWidth; ++x)
                {
                    double ta = 0;
                    double tr = 0;
                    double tg = 0;
                    double tb = 0;
                    int index = yStart[y] * newWidth + x;
                    for (int i = 0; i < weights.Length; ++i, index += newWidth)
                    {
                        ta += planeA[index] * weights[i];
                        tr += planeR[index] * weights[i];
                        tg += planeG[index] * weights[i];
                        tb += planeB[index] * weights[i];
                    }
                    result[y * newWidth + x] = ToColor(ta, tr, tg, tb);
                }
            }
            return result;
        }

        //
        // The weights of the source pixels for each pixel of a resized line. The kernel is widened when
        // the line is made smaller, and the pixels beyond the ends repeat the end pixels.
        //
        private static void ResampleWeights(int size, int newSize, IFilterKernel kernel, out int[] starts, out double[][] weights)
        {
            starts = new int[newSize];
            weights = new double[newSize][];
            double scale = (double)size / newSize;
            double filterScale = Math.Max(1, scale);
            double support = kernel.GetValue() * filterScale;
            for (int i = 0; i < newSize; ++i)
            {
                double center = (i + 0.5) * scale - 0.5;
                int low = (int)Math.Ceiling(center - support);
                int high = (int)Math.Floor(center + support);
                int first = Math.Max(0, Math.Min(size - 1, low));
                int last = Math.Max(0, Math.Min(size - 1, high));
                double[] w = new double[last - first + 1];
                double total = 0;
                for (int j = low; j <= high; ++j)
                {
                    double wgt = kernel.Sinc((j - center) / filterScale);
                    w[Math.Max(first, Math.Min(last, j)) - first] += wgt;
                    total += wgt;
                }
                if (Math.Abs(total) < 1e-9)
                {
                    // Use the nearest pixel
                    first = Math.Max(0, Math.Min(size - 1, (int)Math.Floor(center + 0.5)));
                    w = new double[] { 1 };
                }
                else
                {
                    for (int j = 0; j < w.Length; ++j)
                    {
                        w[j] /= total;
                    }
                }
                starts[i] = first;
                weights[i] = w;
            }
        }

        //
        // Output
        //

        //
        // The pixels to output: a fully transparent pixel becomes Transparent, the pixels of the
        // transparent color (if one is set) become transparent, and for an opaque output (or when the
        // transparent color is -1) the image is put on a white background.
        //
        private int[] OutputPixels(bool opaque)
        {
            int[] result = (int[])GetPixels().Clone();
            bool noAlpha = opaque || transparentColor == -1;
            bool colorKey = !noAlpha && transparentColor != Transparent;
            int key = transparentColor & 0xFFFFFF;
            for (int n = 0; n < result.Length; ++n)
            {
                int c = result[n];
                int t = (int)((uint)c >> 24);
                if (noAlpha)
                {
                    result[n] = OverWhite(c);
                }
                else if (t == 255 || (colorKey && t == 0 && (c & 0xFFFFFF) == key))
                {
                    result[n] = Transparent;
                }
            }
            return result;
        }

        // The image as a Bitmap, with the alpha channel if alpha is set.
        internal Bitmap c(bool alpha)
        {
            return ToBitmap(OutputPixels(!alpha), alpha);
        }

        private Bitmap ToBitmap(int[] image, bool alpha)
        {
            Bitmap bitmap = new Bitmap(width, height, alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            try
            {
                int[] argbRow = new int[width];
                byte[] rgbRow = new byte[width * 3];
                for (int y = 0; y < height; ++y)
                {
                    IntPtr row = new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride);
                    if (alpha)
                    {
                        for (int x = 0; x < width; ++x)
                        {
                            int c = image[y * width + x];
                            argbRow[x] = ((255 - (int)((uint)c >> 24)) << 24) | (c & 0xFFFFFF);
                        }
                        Marshal.Copy(argbRow, 0, row, width);
                    }
                    else
                    {
                        for (int x = 0; x < width; ++x)
                        {
                            int c = image[y * width + x];
                            rgbRow[x * 3] = (byte)c;
                            rgbRow[x * 3 + 1] = (byte)(c >> 8);
                            rgbRow[x * 3 + 2] = (byte)(c >> 16);
                        }
                        Marshal.Copy(rgbRow, 0, row, width * 3);
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        // Writes the image in PNG format.
        internal void b(Stream output)
        {
            int[] image = OutputPixels(false);
            bool hasAlpha = false;
            for (int n = 0; n < image.Length && !hasAlpha; ++n)
            {
                hasAlpha = image[n] < 0 || (image[n] & Transparent) != 0;
            }
            IndexedImage indexed = (paletteMode == 2) ? null : ToIndexed(image, 256, paletteMode == 1);
            PngWriter writer = new PngWriter(output);
            if (indexed != null)
            {
                int count = Math.Max(1, indexed.Count);
                int depth = (count <= 2) ? 1 : (count <= 4) ? 2 : (count <= 16) ? 4 : 8;
                writer.WriteHeader(width, height, depth, 3, interlace);
                writer.WritePalette(indexed.Palette, count);
                int lastAlpha = -1;
                for (int n = 0; n < count; ++n)
                {
                    if ((indexed.Palette[n] & Transparent) != 0)
                    {
                        lastAlpha = n;
                    }
                }
                if (lastAlpha >= 0)
                {
                    byte[] alphas = new byte[lastAlpha + 1];
                    for (int n = 0; n <= lastAlpha; ++n)
                    {
                        alphas[n] = (byte)(255 - (int)((uint)indexed.Palette[n] >> 24));
                    }
                    writer.WriteTransparencyData(alphas);
                }
                writer.WriteImage(indexed.Indexes, DeflateParams.DefaultCompression);
            }
            else
            {
                writer.WriteHeader(width, height, 8, hasAlpha ? 6 : 2, interlace);
                writer.WriteImage(image, DeflateParams.DefaultCompression);
            }
            writer.WriteEnd();
        }

        // Writes the image in GIF format.
        internal void d(Stream output)
        {
            int[] image = OutputPixels(false);

            // GIF has only fully transparent or opaque pixels.
            for (int n = 0; n < image.Length; ++n)
            {
                int c = image[n];
                image[n] = ((int)((uint)c >> 24) >= 128) ? Transparent : (c & 0xFFFFFF);
            }
            IndexedImage indexed = ToIndexed(image, 256, true);
            int transparentIndex = -1;
            for (int n = 0; n < indexed.Count; ++n)
            {
                if (indexed.Palette[n] == Transparent)
                {
                    transparentIndex = n;
                }
            }
            new GifEncoder(output).Encode(indexed.Indexes, width, height, indexed.Palette, Math.Max(2, indexed.Count), interlace, 0, transparentIndex);
        }

        // Writes the image in JPEG format with the given quality (0 - 100).
        internal void b(Stream output, int quality)
        {
            using (Bitmap bitmap = ToBitmap(OutputPixels(true), false))
            {
                ImageCodecInfo encoder = null;
                foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                {
                    if (codec.MimeType == "image/jpeg")
                    {
                        encoder = codec;
                    }
                }
                if (encoder == null)
                {
                    bitmap.Save(output, ImageFormat.Jpeg);
                    return;
                }
                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Max(0, Math.Min(100, quality)));
                bitmap.Save(output, encoder, parameters);
            }
        }

        // Writes the image in WAP bitmap (WBMP) format: black and white.
        internal void a(Stream output)
        {
            int[] image = OutputPixels(true);
            byte[] bits = new byte[image.Length];
            for (int n = 0; n < image.Length; ++n)
            {
                int c = image[n];
                int luminance = (((c >> 16) & 0xFF) * 299 + ((c >> 8) & 0xFF) * 587 + (c & 0xFF) * 114) / 1000;
                bits[n] = (byte)((luminance >= 128) ? 1 : 0);
            }
            BitmaskWriter.WriteBitmask(output, bits, width);
        }

        // Writes the image in BMP format (24 bits per pixel).
        internal void c(Stream output)
        {
            int[] image = OutputPixels(true);
            int rowSize = (width * 3 + 3) & ~3;
            int dataSize = rowSize * height;
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + dataSize);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(dataSize);
            writer.Write(3780);
            writer.Write(3780);
            writer.Write(0);
            writer.Write(0);
            byte[] row = new byte[rowSize];
            for (int y = height - 1; y >= 0; --y)
            {
                for (int x = 0; x < width; ++x)
                {
                    int c = image[y * width + x];
                    row[x * 3] = (byte)c;
                    row[x * 3 + 1] = (byte)(c >> 8);
                    row[x * 3 + 2] = (byte)(c >> 16);
                }
                writer.Write(row);
            }
            writer.Flush();
        }

        //
        // Palette
        //

        // An image as palette indexes
        private sealed class IndexedImage
        {
            internal byte[] Indexes;
            internal int[] Palette = new int[256];
            internal int Count;
        }

        //
        // Converts an image to palette indexes. If the image has more than the maximum number of
        // colors, the colors are reduced (with the dither method) if quantize is set; otherwise null
        // is returned. A transparent pixel keeps the Transparent color.
        //
        private IndexedImage ToIndexed(int[] image, int maxColors, bool quantize)
        {
            IndexedImage result = new IndexedImage();
            result.Indexes = new byte[image.Length];
            Dictionary<int, int> map = new Dictionary<int, int>();
            int lastColor = 0;
            int lastIndex = -1;
            for (int n = 0; n < image.Length; ++n)
            {
                int c = image[n];
                if (c != lastColor || lastIndex < 0)
                {
                    if (!map.TryGetValue(c, out lastIndex))
                    {
                        if (map.Count >= maxColors)
                        {
                            return quantize ? Quantize(image, maxColors) : null;
                        }
                        lastIndex = map.Count;
                        map[c] = lastIndex;
                        result.Palette[lastIndex] = c;
                    }
                    lastColor = c;
                }
                result.Indexes[n] = (byte)lastIndex;
            }
            result.Count = map.Count;
            return result;
        }

        //
        // Reduces the colors of an image to a palette built by an octree quantizer. The transparent
        // pixels get the palette entry 0, and the other pixels are mapped to the palette opaque.
        //
        private IndexedImage Quantize(int[] image, int maxColors)
        {
            bool hasTransparent = false;
            for (int n = 0; n < image.Length && !hasTransparent; ++n)
            {
                hasTransparent = image[n] == Transparent;
            }
            int offset = hasTransparent ? 1 : 0;
            OctreeQuantizer quantizer = new OctreeQuantizer(maxColors - offset, offset);
            for (int n = 0; n < image.Length; ++n)
            {
                if (image[n] != Transparent)
                {
                    quantizer.AddColor(image[n] & 0xFFFFFF);
                }
            }
            IPalette palette = quantizer;
            int[] colors = palette.ColorCount();
            IndexedImage result = new IndexedImage();
            result.Count = Math.Max(1, palette.BuildPalette());
            Array.Copy(colors, result.Palette, Math.Min(256, colors.Length));
            if (hasTransparent)
            {
                result.Palette[0] = Transparent;
            }
            result.Indexes = MapToPalette(image, palette, result.Palette);
            return result;
        }

        // The 4 x 4 ordered dither matrix
        private static readonly int[] BayerMatrix = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };

        // Maps the pixels to a palette with the dither method. Transparent pixels map to entry 0.
        private byte[] MapToPalette(int[] image, IPalette palette, int[] colors)
        {
            byte[] indexes = new byte[image.Length];
            int[] errors = new int[(width + 2) * 3];
            int[] nextErrors = new int[(width + 2) * 3];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    int n = y * width + x;
                    int c = image[n];
                    if (c == Transparent)
                    {
                        indexes[n] = 0;
                        continue;
                    }
                    int r = (c >> 16) & 0xFF;
                    int g = (c >> 8) & 0xFF;
                    int b = c & 0xFF;
                    if (ditherMethod == 1)
                    {
                        int offset = (BayerMatrix[(y & 3) * 4 + (x & 3)] * 2 - 15) * 3 / 2;
                        r = MathUtil.Clamp(0, r + offset, 255);
                        g = MathUtil.Clamp(0, g + offset, 255);
                        b = MathUtil.Clamp(0, b + offset, 255);
                    }
                    else if (ditherMethod == 2)
                    {
                        int e = (x + 1) * 3;
                        r = MathUtil.Clamp(0, r + errors[e] / 16, 255);
                        g = MathUtil.Clamp(0, g + errors[e + 1] / 16, 255);
                        b = MathUtil.Clamp(0, b + errors[e + 2] / 16, 255);
                    }
                    int index = palette.a((r << 16) | (g << 8) | b);
                    indexes[n] = (byte)index;
                    if (ditherMethod == 2)
                    {
                        // Floyd-Steinberg error diffusion
                        int chosen = colors[index];
                        int[] diff = { r - ((chosen >> 16) & 0xFF), g - ((chosen >> 8) & 0xFF), b - (chosen & 0xFF) };
                        for (int ch = 0; ch < 3; ++ch)
                        {
                            errors[(x + 2) * 3 + ch] += diff[ch] * 7;
                            nextErrors[x * 3 + ch] += diff[ch] * 3;
                            nextErrors[(x + 1) * 3 + ch] += diff[ch] * 5;
                            nextErrors[(x + 2) * 3 + ch] += diff[ch];
                        }
                    }
                }
                int[] swap = errors;
                errors = nextErrors;
                nextErrors = swap;
                Array.Clear(nextErrors, 0, nextErrors.Length);
            }
            return indexes;
        }

        //
        // Reduces the colors of the image to the given number of colors (or to shades of gray if
        // blackAndWhite is set), keeping the transparency of the pixels. Returns the number of colors.
        //
        internal int a(int colorCount, bool blackAndWhite)
        {
            Flush();
            colorCount = Math.Max(2, Math.Min(256, colorCount));
            int[] colors = new int[pixels.Length];
            for (int n = 0; n < pixels.Length; ++n)
            {
                int c = pixels[n] & 0xFFFFFF;
                if (blackAndWhite)
                {
                    int gray = (((c >> 16) & 0xFF) * 299 + ((c >> 8) & 0xFF) * 587 + (c & 0xFF) * 114 + 500) / 1000;
                    c = (gray << 16) | (gray << 8) | gray;
                }
                colors[n] = c;
            }
            IndexedImage indexed = ToIndexed(colors, colorCount, true);
            for (int n = 0; n < pixels.Length; ++n)
            {
                pixels[n] = (pixels[n] & Transparent) | (indexed.Palette[indexed.Indexes[n]] & 0xFFFFFF);
            }
            return indexed.Count;
        }
    }
}
