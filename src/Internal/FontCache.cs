using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Text;

namespace ChartDirector.Internal
{
    //
    // Opens the fonts used for drawing text (as System.Drawing fonts), and keeps them, with the glyph
    // bitmaps made from them, for reuse.
    //
    internal static class FontCache
    {
        // Internal option "GDI": place glyphs as GDI does, without the leading padding of GDI+
        internal static bool aah = false;

        // Internal option "ExactMetrics": use the more accurate string width measured at a large size
        internal static bool aai = false;

        // The folders that are searched for font files
        internal static readonly string[] FontFolders = FindFontFolders();

        // Limits of the cache. When one is reached, the cache is emptied.
        private const long MaxCacheSize = 16 * 1024 * 1024;
        private const int MaxFontCount = 256;

        private static Dictionary<string, CachedFont> fonts = new Dictionary<string, CachedFont>();
        private static long cacheSize = 0;

        // Font collections of fonts loaded from files, kept alive as long as their fonts may be used
        private static List<PrivateFontCollection> loadedFiles = new List<PrivateFontCollection>();

        // The number of bytes of glyph bitmaps in the cache
        internal static long getCacheSize()
        {
            lock (fonts)
            {
                return cacheSize;
            }
        }

        // The number of fonts in the cache
        internal static int getFontCount()
        {
            lock (fonts)
            {
                return fonts.Count;
            }
        }

        //
        // Opens a font at the given size (in points). The name is a font family name (such as "Arial"
        // or "Arial Bold") or a font file name (such as "arialbd.ttf"); index selects the font in a
        // TrueType collection file. Returns null if the font cannot be opened. If log is not null, the
        // steps taken are appended to it.
        //
        internal static FontNode open(string name, int index, double size, StringBuilder log)
        {
            FontStyleSpec spec = new FontStyleSpec(name, 0, 0);
            if (spec.fontSize > 0)
                size = spec.fontSize;
            index = Math.Max(0, index);
            string key = spec.ToString() + "|" + index.ToString() + "|" + size.ToString(CultureInfo.InvariantCulture);

            lock (fonts)
            {
                CachedFont cached;
                if (fonts.TryGetValue(key, out cached))
                {
                    if (log != null)
                        log.Append("\nUsing cached font " + Describe(cached.Font) + ".");
                    return cached;
                }

                FontFamily family = FindFamily(spec, index, log);
                if (family == null)
                    return null;

                FontStyle style = ChooseStyle(family, spec.styleFlags);
                float pixels = (float)(size * 96 / 72);
                Font font = new Font(family, pixels, style, GraphicsUnit.Pixel);
                CachedFont result = new CachedFont(font);
                if (log != null)
                    log.Append("\nOpened font " + Describe(font) + ": ascent " + result.fontId.ToString() + ", descent "
                        + result.ascender.ToString() + ", line spacing " + result.descender.ToString() + " pixels.");

                if (fonts.Count >= MaxFontCount)
                    Clear();
                result.IsCached = true;
                fonts[key] = result;
                return result;
            }
        }

        //
        // The full path of a font file, found as given if rooted, or else in the font folders. Null if
        // the file does not exist.
        //
        internal static string FindFontFile(string fileName)
        {
            if (Path.IsPathRooted(fileName))
                return File.Exists(fileName) ? fileName : null;
            foreach (string folder in FontFolders)
            {
                string path = Path.Combine(folder, fileName);
                if (File.Exists(path))
                    return path;
            }
            return null;
        }

        private static string Describe(Font font)
        {
            return "'" + font.FontFamily.Name + "'" + (font.Bold ? " Bold" : "") + (font.Italic ? " Italic" : "")
                + " at " + font.Size.ToString("0.##", CultureInfo.InvariantCulture) + " pixels";
        }

        //
        // Find the font family for the font name. A file name is mapped to its family and style.
        //
        private static FontFamily FindFamily(FontStyleSpec spec, int index, StringBuilder log)
        {
            string name = spec.FontName;
            string extension = Path.GetExtension(name).ToLowerInvariant();
            if ((extension == ".ttf") || (extension == ".ttc") || (extension == ".otf"))
            {
                string fileName = Path.GetFileName(name);
                string familyName;
                int style;
                if (FontMapProvider.FindFamily(fileName, out familyName, out style))
                {
                    if (log != null)
                        log.Append("\nFont file " + fileName + " is font family " + familyName + ".");
                    spec.SetNameAndStyle(familyName, style);
                }
                else
                {
                    string path = FindFontFile(name);
                    if (path != null)
                    {
                        FontFamily loaded = LoadFontFile(path, index, log);
                        if (loaded != null)
                        {
                            spec.SetNameAndStyle(loaded.Name, FontMapProvider.StyleOfFile(fileName));
                            return loaded;
                        }
                    }
                    else if (log != null)
                        log.Append("\nFont file " + name + " is not found in " + string.Join("; ", FontFolders) + ".");
                    spec.SetNameAndStyle(Path.GetFileNameWithoutExtension(fileName), FontMapProvider.StyleOfFile(fileName));
                }
            }

            // The family itself, or else a family that stands for it
            foreach (string familyName in FontMapProvider.GetFamilyNames(spec.FontName))
            {
                FontFamily family = InstalledFamily(familyName);
                if (family != null)
                {
                    if (log != null)
                        log.Append("\nFont family " + familyName + " is found as " + family.Name + ".");
                    return family;
                }
            }
            if (log != null)
                log.Append("\nFont family " + spec.FontName + " is not found.");
            return null;
        }

        private static FontFamily InstalledFamily(string name)
        {
            try
            {
                return new FontFamily(name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        //
        // Load the font file. The installed family of the same name is used if there is one.
        //
        private static FontFamily LoadFontFile(string path, int index, StringBuilder log)
        {
            try
            {
                PrivateFontCollection collection = new PrivateFontCollection();
                collection.AddFontFile(path);
                FontFamily[] families = collection.Families;
                if (families.Length == 0)
                    return null;
                FontFamily family = families[Math.Min(index, families.Length - 1)];
                if (log != null)
                    log.Append("\nLoaded font file " + path + ": font family " + family.Name + ".");
                FontFamily installed = InstalledFamily(family.Name);
                if ((installed != null) && string.Equals(installed.Name, family.Name, StringComparison.OrdinalIgnoreCase))
                    return installed;
                loadedFiles.Add(collection);
                return family;
            }
            catch (Exception e)
            {
                if (log != null)
                    log.Append("\nCannot load font file " + path + ": " + e.Message);
                return null;
            }
        }

        //
        // The style for the style flags (1 = bold, 2 = italic), or the nearest style the family has
        //
        private static FontStyle ChooseStyle(FontFamily family, int styleFlags)
        {
            FontStyle style = (((styleFlags & 1) != 0) ? FontStyle.Bold : FontStyle.Regular)
                | (((styleFlags & 2) != 0) ? FontStyle.Italic : FontStyle.Regular);
            FontStyle[] choices = { style, style & ~FontStyle.Italic, style & ~FontStyle.Bold, FontStyle.Regular,
                FontStyle.Bold, FontStyle.Italic, FontStyle.Bold | FontStyle.Italic };
            foreach (FontStyle choice in choices)
            {
                if (family.IsStyleAvailable(choice))
                    return choice;
            }
            return style;
        }

        private static void Clear()
        {
            foreach (CachedFont font in fonts.Values)
                font.IsCached = false;
            fonts.Clear();
            cacheSize = 0;
        }

        private static string[] FindFontFolders()
        {
            List<string> folders = new List<string>();
            try
            {
                AddFolder(folders, Environment.GetFolderPath(Environment.SpecialFolder.Fonts), false);
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (!string.IsNullOrEmpty(home))
                {
                    AddFolder(folders, Path.Combine(home, ".fonts"), true);
                    AddFolder(folders, Path.Combine(Path.Combine(Path.Combine(home, ".local"), "share"), "fonts"), true);
                }
            }
            catch (Exception)
            {
            }
            AddFolder(folders, "/usr/share/fonts", true);
            AddFolder(folders, "/usr/local/share/fonts", true);
            AddFolder(folders, "/Library/Fonts", true);
            AddFolder(folders, "/System/Library/Fonts", true);
            return folders.ToArray();
        }

        // Add the folder if it exists, and optionally all its subfolders
        private static void AddFolder(List<string> folders, string folder, bool withSubfolders)
        {
            try
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder) || folders.Contains(folder))
                    return;
                folders.Add(folder);
                if (withSubfolders)
                {
                    string[] subfolders = Directory.GetDirectories(folder);
                    Array.Sort(subfolders, StringComparer.Ordinal);
                    foreach (string subfolder in subfolders)
                        AddFolder(folders, subfolder, true);
                }
            }
            catch (Exception)
            {
            }
        }

        //
        // An opened font. The glyph bitmaps of the text drawn with it are cached.
        //
        private class CachedFont : FontNode
        {
            internal Font Font;
            internal bool IsCached;

            // The padding GDI+ puts before the text, and the row of its baseline, in pixels
            private int leadingPadding;
            private int baseline;

            // The height of a character cell (ascent + descent), the advance of vertical text
            private int cellHeight;

            private Dictionary<string, TextFontInfo> glyphs = new Dictionary<string, TextFontInfo>();

            internal CachedFont(Font font)
            {
                Font = font;
                FontFamily family = font.FontFamily;
                FontStyle style = font.Style;
                double scale = font.Size / family.GetEmHeight(style);
                double ascent = family.GetCellAscent(style) * scale;
                double descent = family.GetCellDescent(style) * scale;

                // The metrics of the font (ascent, descent and line spacing) as WrappedTextLayout reads
                // them
                fontId = (int)Math.Round(ascent);
                ascender = (int)Math.Round(descent);
                descender = Math.Max(fontId + ascender, (int)Math.Round(family.GetLineSpacing(style) * scale));

                cellHeight = fontId + ascender;

                // Where GDI+ draws the text, measured on the glyph "H" (which sits on the baseline)
                // against its outline. If nothing is drawn, the padding of the measured character range
                // and the ascent are used.
                leadingPadding = (int)Math.Round(TextMeasure.MeasureText(font, "0",
                    TextRenderingHint.AntiAliasGridFit).X);
                baseline = fontId;
                int size = (int)Math.Ceiling(font.Size * 2) + 8;
                using (Bitmap bitmap = new Bitmap(size, size))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (GraphicsPath outline = new GraphicsPath())
                {
                    graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    graphics.Clear(Color.Black);
                    graphics.DrawString("H\n", font, Brushes.White, 0, 0, TextMeasure.TextFormat);
                    int left = size;
                    int bottom = -1;
                    for (int y = 0; y < size; ++y)
                    {
                        for (int x = 0; x < size; ++x)
                        {
                            if (bitmap.GetPixel(x, y).G >= 128)
                            {
                                left = Math.Min(left, x);
                                bottom = y;
                            }
                        }
                    }
                    if (bottom >= 0)
                    {
                        outline.AddString("H", family, (int)style, font.Size, PointF.Empty, StringFormat.GenericTypographic);
                        leadingPadding = left - (int)Math.Round(outline.GetBounds().X);
                        baseline = bottom + 1;
                    }
                }
            }

            //
            // The glyph bitmap of the text, rendered in the given mode (1 = anti-alias, 4 and 5 =
            // ClearType, others = no anti-alias)
            //
            internal override TextFontInfo resolveFont(string text, int renderMode)
            {
                lock (fonts)
                {
                    string key = renderMode.ToString() + ":" + text;
                    TextFontInfo glyph;
                    if (glyphs.TryGetValue(key, out glyph))
                        return glyph;

                    glyph = new GlyphBitmap(Font, text, leadingPadding, baseline, cellHeight, renderMode);
                    if (IsCached)
                    {
                        if (cacheSize > MaxCacheSize)
                        {
                            foreach (CachedFont font in fonts.Values)
                                font.glyphs.Clear();
                            cacheSize = 0;
                        }
                        glyphs[key] = glyph;
                        cacheSize += ((glyph.Image == null) ? 0 : glyph.Image.Length) + text.Length * 2 + 64;
                    }
                    return glyph;
                }
            }
        }
    }
}
