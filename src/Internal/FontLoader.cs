using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Text;

namespace ChartDirector.Internal
{
    /// <summary>
    /// Base class for an opened font.
    /// </summary>
    internal abstract class FontNode
    {
        internal abstract TextFontInfo resolveFont(string text, int renderMode);

        internal int fontId;

        internal int ascender;

        internal int descender;

        protected FontNode()
        {
        }
    }

    internal class FontLoader
    {
        internal static string getOpenLog(string fontName, int fontStyle, double fontHeight, double fontWidth)
        {
            StringBuilder sb = new StringBuilder();
            open(fontName, fontStyle, fontHeight, fontWidth, sb);
            return sb.ToString();
        }

        internal static FontNode openFont(string fontName, int fontStyle, double fontHeight, double fontWidth)
        {
            lock (typeof(FontLoader))
            {
                // The font name may be a semi-colon delimited list of font names

                if (fontName.IndexOf(';') >= 0)
                {
                    // Contain a list. Use a font chain.
                    FontChain layered = new FontChain(fontName, fontStyle, fontHeight, fontWidth);
                    return (layered.hasFonts()) ? layered : null;
                }

                return open(fontName, fontStyle, fontHeight, fontWidth, null);
            }
        }

        private static FontNode open(string fontName, int fontStyle, double fontHeight, double fontWidth, StringBuilder log)
        {
            if (MathUtil.IsNullOrEmpty(fontName))
                fontName = "Arial";
            else
                fontName = fontName.Trim();

            double systemFont = (fontHeight <= 0) ? fontWidth : fontHeight;
            if (systemFont <= 0)
                systemFont = 8;

            // Log the attempt if a log is requested
            if (log != null)
                log.Append("Trying to open font " + fontName + " at " + systemFont.ToString() + " pts.");

            // If font cache size is requested (fontStyle < 0), dump the font cache to the log
            if (log != null && fontStyle < 0)
                log.Append("\nCurrent font cache = " + FontCache.getCacheSize().ToString()
                    + " bytes, number of cached fonts = " + FontCache.getFontCount().ToString() + ".");

            try
            {
                return FontCache.open(fontName, fontStyle, systemFont, log);
            }
            catch (Exception de)
            {
                if (log != null)
                    log.Append("\n" + MathUtil.stacktrace(de));
                return null;
            }
        }

        public FontLoader()
        {
        }

        private class FontChain : FontNode
        {
            internal FontChain(string fontName, int style, double fontHeight, double fontWidth)
            {
                if (MathUtil.IsNullOrEmpty(fontName))
                    fontName = "Arial";

                this.systemFontList = fontName;

                this.fontStyle = style;

                this.requestedSize = fontHeight;
                this.defaultSize = fontWidth;

                // The first font in the list is used to set up the metrics
                FontNode firstFont = this.loadNextFont();
                if (firstFont != null)
                {
                    fontId = firstFont.fontId;
                    ascender = firstFont.ascender;
                    descender = firstFont.descender;
                }
            }

            // A font chain contains multiple layers of fonts.

            internal virtual bool hasFonts()
            {
                return fonts.Count > 0;
            }

            internal override TextFontInfo resolveFont(string text, int renderMode)
            {
                for (int i = 0; i < fonts.Count; ++i)
                    {
                    // Find character in a layer
                    TextFontInfo ret = fonts[i].resolveFont(text, renderMode);
                    if (ret != null)
                        return ret;
                }

                // Expand lazily, and try each layer in sub-font
                FontNode sub;

                while ((sub = loadNextFont()) != null)
                    {
                    // Find character in a layer
                    TextFontInfo ret = sub.resolveFont(text, renderMode);
                    if (ret != null)
                        return ret;
                }

                return null;
            }

            private FontNode loadNextFont()
            {
                while (!MathUtil.IsNullOrEmpty(systemFontList))
                {
                    // Get the name of the first font (separated by semi-colon) in the list
                    int semiColon = systemFontList.IndexOf(";");
                    string name = ((semiColon < 0) ? systemFontList : systemFontList.Substring(0, semiColon));

                    // The rest of the list
                    systemFontList = (semiColon < 0) ? null : systemFontList.Substring(semiColon + 1);

                    // Return the font if successful
                    FontNode sub = FontLoader.open(name, fontStyle, requestedSize, defaultSize, null);
                    if (sub != null)
                    {
                        fonts.Add(sub);
                        return sub;
                    }
                }

                return null;
            }

            private string systemFontList;
            internal int fontStyle;
            internal double requestedSize;
            internal double defaultSize;
            private List<FontNode> fonts = new List<FontNode>();
        }
    }
}
