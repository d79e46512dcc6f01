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
        internal abstract TextFontInfo resolveFont(string A_0, int A_1);

        internal int fontId;

        internal int ascender;

        internal int descender;

        protected FontNode()
        {
        }
    }

    internal class FontLoader
    {
        internal static string getOpenLog(string A_0, int A_1, double A_2, double A_3)
        {
            StringBuilder sb = new StringBuilder();
            open(A_0, A_1, A_2, A_3, sb);
            return sb.ToString();
        }

        internal static FontNode openFont(string A_0, int A_1, double A_2, double A_3)
        {
            lock (typeof(FontLoader))
            {
                // The font name may be a semi-colon delimited list of font names

                if (A_0.IndexOf(';') >= 0)
                {
                    // Contain a list. Use a font chain.
                    FontChain layered = new FontChain(A_0, A_1, A_2, A_3);
                    return (layered.hasFonts()) ? layered : null;
                }

                return open(A_0, A_1, A_2, A_3, null);
            }
        }

        private static FontNode open(string A_0, int A_1, double A_2, double A_3, StringBuilder A_4)
        {
            if (MathUtil.IsNullOrEmpty(A_0))
                A_0 = "Arial";
            else
                A_0 = A_0.Trim();

            double systemFont = (A_2 <= 0) ? A_3 : A_2;
            if (systemFont <= 0)
                systemFont = 8;

            // Log the attempt if a log is requested
            if (A_4 != null)
                A_4.Append("Trying to open font " + A_0 + " at " + systemFont.ToString() + " pts.");

            // If font cache size is requested (A_1 < 0), dump the font cache to the log
            if (A_4 != null && A_1 < 0)
                A_4.Append("\nCurrent font cache = " + FontCache.getCacheSize().ToString()
                    + " bytes, number of cached fonts = " + FontCache.getFontCount().ToString() + ".");

            try
            {
                return FontCache.open(A_0, A_1, systemFont, A_4);
            }
            catch (Exception de)
            {
                if (A_4 != null)
                    A_4.Append("\n" + MathUtil.stacktrace(de));
                return null;
            }
        }

        public FontLoader()
        {
        }

        private class FontChain : FontNode
        {
            internal FontChain(string A_0, int A_1, double A_2, double A_3)
            {
                if (MathUtil.IsNullOrEmpty(A_0))
                    A_0 = "Arial";

                this.systemFontList = A_0;

                this.fontStyle = A_1;

                this.requestedSize = A_2;
                this.defaultSize = A_3;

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

            internal override TextFontInfo resolveFont(string A_0, int A_1)
            {
                for (int i = 0; i < fonts.Count; ++i)
                    {
                    // Find character in a layer
                    TextFontInfo ret = fonts[i].resolveFont(A_0, A_1);
                    if (ret != null)
                        return ret;
                }

                // Expand lazily, and try each layer in sub-font
                FontNode sub;

                while ((sub = loadNextFont()) != null)
                    {
                    // Find character in a layer
                    TextFontInfo ret = sub.resolveFont(A_0, A_1);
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
