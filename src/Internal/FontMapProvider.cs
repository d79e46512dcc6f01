using System;
using System.Collections.Generic;
using System.Text;

namespace ChartDirector.Internal
{
    //
    // Maps font family names and styles to font files (used to embed fonts in PDF files), and font file
    // names to font families.
    //
    internal static class FontMapProvider
    {
        //
        // A font family with its files. The first name is the family's own name, the others stand for
        // the same font. Files[style] (style 0 = regular, 1 = bold, 2 = italic, 3 = bold italic) lists
        // the Windows file first, then the file of the font with the same metrics that stands in for it
        // on Linux.
        //
        private class FontFiles
        {
            internal string[] Names;
            internal string[][] Files;

            internal FontFiles(string[] names, string[] regular, string[] bold, string[] italic, string[] boldItalic)
            {
                Names = names;
                Files = new string[][] { regular, bold, italic, boldItalic };
            }
        }

        private static readonly FontFiles[] Map = {
            new FontFiles(new string[] { "Arial", "Helvetica", "Liberation Sans" },
                new string[] { "arial.ttf", "LiberationSans-Regular.ttf" },
                new string[] { "arialbd.ttf", "LiberationSans-Bold.ttf" },
                new string[] { "ariali.ttf", "LiberationSans-Italic.ttf" },
                new string[] { "arialbi.ttf", "LiberationSans-BoldItalic.ttf" }),
            new FontFiles(new string[] { "Arial Narrow", "Liberation Sans Narrow" },
                new string[] { "arialn.ttf", "LiberationSansNarrow-Regular.ttf" },
                new string[] { "arialnb.ttf", "LiberationSansNarrow-Bold.ttf" },
                new string[] { "arialni.ttf", "LiberationSansNarrow-Italic.ttf" },
                new string[] { "arialnbi.ttf", "LiberationSansNarrow-BoldItalic.ttf" }),
            new FontFiles(new string[] { "Times New Roman", "Times", "Liberation Serif" },
                new string[] { "times.ttf", "LiberationSerif-Regular.ttf" },
                new string[] { "timesbd.ttf", "LiberationSerif-Bold.ttf" },
                new string[] { "timesi.ttf", "LiberationSerif-Italic.ttf" },
                new string[] { "timesbi.ttf", "LiberationSerif-BoldItalic.ttf" }),
            new FontFiles(new string[] { "Courier New", "Courier", "Liberation Mono" },
                new string[] { "cour.ttf", "LiberationMono-Regular.ttf" },
                new string[] { "courbd.ttf", "LiberationMono-Bold.ttf" },
                new string[] { "couri.ttf", "LiberationMono-Italic.ttf" },
                new string[] { "courbi.ttf", "LiberationMono-BoldItalic.ttf" }),
            new FontFiles(new string[] { "Verdana" },
                new string[] { "verdana.ttf", "DejaVuSans.ttf" },
                new string[] { "verdanab.ttf", "DejaVuSans-Bold.ttf" },
                new string[] { "verdanai.ttf", "DejaVuSans-Oblique.ttf" },
                new string[] { "verdanaz.ttf", "DejaVuSans-BoldOblique.ttf" }),
            new FontFiles(new string[] { "Tahoma" },
                new string[] { "tahoma.ttf", "DejaVuSans.ttf" },
                new string[] { "tahomabd.ttf", "DejaVuSans-Bold.ttf" },
                new string[0],
                new string[0]),
        };

        //
        // Finds the font file for the family and style (1 = bold, 2 = italic). If the family has no
        // file of that style, the file of the nearest style is used, and flags tell what the PDF must
        // simulate: 1 = bold, 2 = italic. Returns false if no file is found.
        //
        internal static bool FindFontFile(string family, int style, out string fileName, out int fontIndex, out int flags)
        {
            fileName = null;
            fontIndex = 0;
            flags = 0;
            style &= 3;
            string[][] files = FilesOf(family);
            int[] choices = { style, style & 1, style & 2, 0 };
            foreach (int choice in choices)
            {
                foreach (string file in files[choice])
                {
                    if (FontCache.FindFontFile(file) != null)
                    {
                        fileName = file;
                        flags = style & ~choice;
                        return true;
                    }
                }
            }
            return false;
        }

        //
        // The font map: the file used for each family and style
        //
        internal static string DescribeFontMap()
        {
            string[] styleNames = { "", " Bold", " Italic", " Bold Italic" };
            StringBuilder map = new StringBuilder();
            map.Append("=========== PDF Font Map ============\n");
            map.Append("*** Font folders: " + string.Join("; ", FontCache.FontFolders) + "\n");
            map.Append("*** Format ==> FontName = FontFileName [simulated style]\n");
            foreach (FontFiles entry in Map)
            {
                foreach (string name in entry.Names)
                {
                    for (int style = 0; style < 4; ++style)
                    {
                        string fileName;
                        int fontIndex;
                        int flags;
                        map.Append(name + styleNames[style] + " = ");
                        if (FindFontFile(name, style, out fileName, out fontIndex, out flags))
                        {
                            map.Append(FontCache.FindFontFile(fileName));
                            if (flags != 0)
                                map.Append(" [simulated" + styleNames[flags] + "]");
                        }
                        else
                            map.Append("(not found, a standard PDF font is used)");
                        map.Append("\n");
                    }
                }
            }
            return map.ToString();
        }

        //
        // The family and style of a known font file (such as "arialbd.ttf"). Only the family's own
        // files count, not the ones that stand in for them.
        //
        internal static bool FindFamily(string fileName, out string family, out int style)
        {
            foreach (FontFiles entry in Map)
            {
                for (int i = 0; i < 4; ++i)
                {
                    string[] files = entry.Files[i];
                    if ((files.Length > 0) && string.Equals(files[0], fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        family = entry.Names[0];
                        style = i;
                        return true;
                    }
                }
            }
            family = null;
            style = 0;
            return false;
        }

        //
        // The style (1 = bold, 2 = italic) that a font file name such as "DejaVuSans-BoldOblique.ttf"
        // tells
        //
        internal static int StyleOfFile(string fileName)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();
            int dash = name.LastIndexOf('-');
            if (dash < 0)
                return 0;
            string suffix = name.Substring(dash + 1);
            int style = 0;
            if (suffix.IndexOf("bold") >= 0)
                style |= 1;
            if ((suffix.IndexOf("italic") >= 0) || (suffix.IndexOf("oblique") >= 0))
                style |= 2;
            return style;
        }

        //
        // The family name followed by the other names of the same font
        //
        internal static List<string> GetFamilyNames(string family)
        {
            List<string> names = new List<string>();
            names.Add(family);
            FontFiles entry = Find(family);
            if (entry != null)
            {
                foreach (string name in entry.Names)
                {
                    if (!names.Contains(name))
                        names.Add(name);
                }
            }
            return names;
        }

        private static FontFiles Find(string family)
        {
            family = family.Trim();
            foreach (FontFiles entry in Map)
            {
                foreach (string name in entry.Names)
                {
                    if (string.Equals(name, family, StringComparison.OrdinalIgnoreCase))
                        return entry;
                }
            }
            return null;
        }

        //
        // The candidate files of each style of the family. Families not in the map are tried with the
        // usual file names: the family name without spaces, with the style appended.
        //
        private static string[][] FilesOf(string family)
        {
            FontFiles entry = Find(family);
            if (entry != null)
                return entry.Files;
            string name = family.Replace(" ", "");
            return new string[][] {
                new string[] { name + ".ttf", name + "-Regular.ttf" },
                new string[] { name + "-Bold.ttf", name + "bd.ttf" },
                new string[] { name + "-Italic.ttf", name + "-Oblique.ttf", name + "i.ttf" },
                new string[] { name + "-BoldItalic.ttf", name + "-BoldOblique.ttf", name + "bi.ttf" }
            };
        }
    }
}
