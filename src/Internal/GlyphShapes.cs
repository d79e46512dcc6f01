using System;
using System.Globalization;

namespace ChartDirector.Internal
{
    //
    // Character properties for right-to-left text: the bidirectional type of a character, and the
    // shaping of Arabic letters into their contextual forms.
    //
    internal static class GlyphShapes
    {
        //
        // The bidirectional type of a character, as WrappedTextLayout uses it:
        // Level0 = neutral, Level1 = left-to-right, Level2 = right-to-left, Level3 = Arabic letter,
        // Level4 = non-spacing mark, Level5 = European number, Level6 = Arabic number,
        // Level7 = European separator, Level8 = European terminator, Level9 = common separator.
        //
        internal static Level GetShape(char c)
        {
            if ((c >= '0') && (c <= '9'))
                return Level.Level5;
            if (c < 128)
            {
                if (((c >= 'A') && (c <= 'Z')) || ((c >= 'a') && (c <= 'z')))
                    return Level.Level1;
                if ((c == '+') || (c == '-'))
                    return Level.Level7;
                if ((c == '#') || (c == '$') || (c == '%'))
                    return Level.Level8;
                if ((c == ',') || (c == '.') || (c == '/') || (c == ':'))
                    return Level.Level9;
                return Level.Level0;
            }

            UnicodeCategory category = char.GetUnicodeCategory(c);
            if ((category == UnicodeCategory.NonSpacingMark) || (category == UnicodeCategory.EnclosingMark))
                return Level.Level4;

            // Numbers and their separators and terminators
            if ((c == '\u00B2') || (c == '\u00B3') || (c == '\u00B9') || InRange(c, '\u06F0', '\u06F9') ||
                (c == '\u2070') || InRange(c, '\u2074', '\u2079') || InRange(c, '\u2080', '\u2089') ||
                InRange(c, '\u2488', '\u249B') || InRange(c, '\uFF10', '\uFF19'))
                return Level.Level5;
            if (InRange(c, '\u0600', '\u0605') || InRange(c, '\u0660', '\u0669') || (c == '\u066B') ||
                (c == '\u066C') || (c == '\u06DD') || (c == '\u08E2'))
                return Level.Level6;
            if ((c == '\u207A') || (c == '\u207B') || (c == '\u208A') || (c == '\u208B') || (c == '\u2212') ||
                (c == '\uFB29') || (c == '\uFE62') || (c == '\uFE63') || (c == '\uFF0B') || (c == '\uFF0D'))
                return Level.Level7;
            if (InRange(c, '\u00A2', '\u00A5') || (c == '\u00B0') || (c == '\u00B1') || (c == '\u0609') ||
                (c == '\u060A') || (c == '\u066A') || (c == '\u09F2') || (c == '\u09F3') || (c == '\u0AF1') ||
                (c == '\u0BF9') || (c == '\u0E3F') || (c == '\u17DB') || InRange(c, '\u2030', '\u2034') ||
                InRange(c, '\u20A0', '\u20CF') || (c == '\u212E') || (c == '\u2213') || (c == '\uFE5F') ||
                (c == '\uFE69') || (c == '\uFE6A') || InRange(c, '\uFF03', '\uFF05') || (c == '\uFFE0') ||
                (c == '\uFFE1') || (c == '\uFFE5') || (c == '\uFFE6'))
                return Level.Level8;
            if ((c == '\u00A0') || (c == '\u060C') || (c == '\u202F') || (c == '\u2044') || (c == '\uFE50') ||
                (c == '\uFE52') || (c == '\uFE55') || (c == '\uFF0C') || (c == '\uFF0E') || (c == '\uFF0F') ||
                (c == '\uFF1A'))
                return Level.Level9;

            // Directional marks
            if (c == '\u200E')
                return Level.Level1;
            if (c == '\u200F')
                return Level.Level2;

            // Right-to-left scripts: Hebrew, NKo, Samaritan, Mandaic and the Hebrew presentation forms
            if (InRange(c, '\u0590', '\u05FF') || InRange(c, '\u07C0', '\u085F') || InRange(c, '\uFB1D', '\uFB4F'))
                return Level.Level2;

            // Arabic, Syriac, Thaana and the Arabic presentation forms
            if (InRange(c, '\u0600', '\u07BF') || InRange(c, '\u0860', '\u08FF') || InRange(c, '\uFB50', '\uFDCF') ||
                InRange(c, '\uFDF0', '\uFDFF') || InRange(c, '\uFE70', '\uFEFE'))
                return Level.Level3;

            switch (category)
            {
                case UnicodeCategory.UppercaseLetter:
                case UnicodeCategory.LowercaseLetter:
                case UnicodeCategory.TitlecaseLetter:
                case UnicodeCategory.ModifierLetter:
                case UnicodeCategory.OtherLetter:
                case UnicodeCategory.SpacingCombiningMark:
                case UnicodeCategory.DecimalDigitNumber:
                case UnicodeCategory.LetterNumber:
                case UnicodeCategory.PrivateUse:
                case UnicodeCategory.Surrogate:
                    return Level.Level1;
                default:
                    return Level.Level0;
            }
        }

        private static bool InRange(char c, char first, char last)
        {
            return (c >= first) && (c <= last);
        }

        // The joining types of Arabic letters
        private const int NonJoining = 0;
        private const int RightJoining = 1;
        private const int DualJoining = 2;
        private const int Transparent = 3;

        //
        // The presentation forms (isolated, final, initial, medial) of the Arabic letters U+0621 to
        // U+064A. Letters with only two forms join to the preceding letter only.
        //
        private static readonly char[][] ArabicForms = {
            new char[] { '\uFE80' },                                  // 0621 hamza
            new char[] { '\uFE81', '\uFE82' },                        // 0622 alef with madda above
            new char[] { '\uFE83', '\uFE84' },                        // 0623 alef with hamza above
            new char[] { '\uFE85', '\uFE86' },                        // 0624 waw with hamza above
            new char[] { '\uFE87', '\uFE88' },                        // 0625 alef with hamza below
            new char[] { '\uFE89', '\uFE8A', '\uFE8B', '\uFE8C' },    // 0626 yeh with hamza above
            new char[] { '\uFE8D', '\uFE8E' },                        // 0627 alef
            new char[] { '\uFE8F', '\uFE90', '\uFE91', '\uFE92' },    // 0628 beh
            new char[] { '\uFE93', '\uFE94' },                        // 0629 teh marbuta
            new char[] { '\uFE95', '\uFE96', '\uFE97', '\uFE98' },    // 062A teh
            new char[] { '\uFE99', '\uFE9A', '\uFE9B', '\uFE9C' },    // 062B theh
            new char[] { '\uFE9D', '\uFE9E', '\uFE9F', '\uFEA0' },    // 062C jeem
            new char[] { '\uFEA1', '\uFEA2', '\uFEA3', '\uFEA4' },    // 062D hah
            new char[] { '\uFEA5', '\uFEA6', '\uFEA7', '\uFEA8' },    // 062E khah
            new char[] { '\uFEA9', '\uFEAA' },                        // 062F dal
            new char[] { '\uFEAB', '\uFEAC' },                        // 0630 thal
            new char[] { '\uFEAD', '\uFEAE' },                        // 0631 reh
            new char[] { '\uFEAF', '\uFEB0' },                        // 0632 zain
            new char[] { '\uFEB1', '\uFEB2', '\uFEB3', '\uFEB4' },    // 0633 seen
            new char[] { '\uFEB5', '\uFEB6', '\uFEB7', '\uFEB8' },    // 0634 sheen
            new char[] { '\uFEB9', '\uFEBA', '\uFEBB', '\uFEBC' },    // 0635 sad
            new char[] { '\uFEBD', '\uFEBE', '\uFEBF', '\uFEC0' },    // 0636 dad
            new char[] { '\uFEC1', '\uFEC2', '\uFEC3', '\uFEC4' },    // 0637 tah
            new char[] { '\uFEC5', '\uFEC6', '\uFEC7', '\uFEC8' },    // 0638 zah
            new char[] { '\uFEC9', '\uFECA', '\uFECB', '\uFECC' },    // 0639 ain
            new char[] { '\uFECD', '\uFECE', '\uFECF', '\uFED0' },    // 063A ghain
            null, null, null, null, null,                             // 063B - 063F
            null,                                                     // 0640 tatweel
            new char[] { '\uFED1', '\uFED2', '\uFED3', '\uFED4' },    // 0641 feh
            new char[] { '\uFED5', '\uFED6', '\uFED7', '\uFED8' },    // 0642 qaf
            new char[] { '\uFED9', '\uFEDA', '\uFEDB', '\uFEDC' },    // 0643 kaf
            new char[] { '\uFEDD', '\uFEDE', '\uFEDF', '\uFEE0' },    // 0644 lam
            new char[] { '\uFEE1', '\uFEE2', '\uFEE3', '\uFEE4' },    // 0645 meem
            new char[] { '\uFEE5', '\uFEE6', '\uFEE7', '\uFEE8' },    // 0646 noon
            new char[] { '\uFEE9', '\uFEEA', '\uFEEB', '\uFEEC' },    // 0647 heh
            new char[] { '\uFEED', '\uFEEE' },                        // 0648 waw
            new char[] { '\uFEEF', '\uFEF0' },                        // 0649 alef maksura
            new char[] { '\uFEF1', '\uFEF2', '\uFEF3', '\uFEF4' },    // 064A yeh
        };

        // The forms of the letters used for Persian and Urdu
        private static readonly char[] ExtraLetters = { '\u067E', '\u0686', '\u0698', '\u06A9', '\u06AF', '\u06CC' };
        private static readonly char[][] ExtraForms = {
            new char[] { '\uFB56', '\uFB57', '\uFB58', '\uFB59' },    // 067E peh
            new char[] { '\uFB7A', '\uFB7B', '\uFB7C', '\uFB7D' },    // 0686 tcheh
            new char[] { '\uFB8A', '\uFB8B' },                        // 0698 jeh
            new char[] { '\uFB8E', '\uFB8F', '\uFB90', '\uFB91' },    // 06A9 keheh
            new char[] { '\uFB92', '\uFB93', '\uFB94', '\uFB95' },    // 06AF gaf
            new char[] { '\uFBFC', '\uFBFD', '\uFBFE', '\uFBFF' },    // 06CC farsi yeh
        };

        private const char Lam = '\u0644';
        private const char Tatweel = '\u0640';

        // The forms (isolated, final) of the ligatures of lam with alef with madda above, alef with
        // hamza above, alef with hamza below and alef
        private static readonly char[][] LamAlefForms = {
            new char[] { '\uFEF5', '\uFEF6' }, new char[] { '\uFEF7', '\uFEF8' },
            new char[] { '\uFEF9', '\uFEFA' }, new char[] { '\uFEFB', '\uFEFC' }
        };

        private static char[] FormsOf(char c)
        {
            if ((c >= '\u0621') && (c <= '\u064A'))
                return ArabicForms[c - '\u0621'];
            int index = Array.IndexOf(ExtraLetters, c);
            return (index < 0) ? null : ExtraForms[index];
        }

        private static int JoiningType(char c)
        {
            if (c == Tatweel)
                return DualJoining;
            char[] forms = FormsOf(c);
            if (forms != null)
                return (forms.Length == 4) ? DualJoining : ((forms.Length == 2) ? RightJoining : NonJoining);
            UnicodeCategory category = char.GetUnicodeCategory(c);
            if ((category == UnicodeCategory.NonSpacingMark) || (category == UnicodeCategory.EnclosingMark) ||
                (category == UnicodeCategory.Format))
                return Transparent;
            return NonJoining;
        }

        // The index of the lam-alef ligature for the alef, or -1 if the character is not an alef
        private static int LamAlefIndex(char c)
        {
            switch (c)
            {
                case '\u0622': return 0;
                case '\u0623': return 1;
                case '\u0625': return 2;
                case '\u0627': return 3;
                default: return -1;
            }
        }

        //
        // Replaces the Arabic letters among count characters of chars starting at start (in logical
        // order) with the presentation forms for their positions: isolated, final, initial or medial.
        // Lam followed by alef becomes one ligature; the place of the alef is then set to '\uFFFF'.
        //
        internal static void ShapeArabic(char[] chars, int start, int count)
        {
            char[] source = new char[count];
            Array.Copy(chars, start, source, 0, count);
            for (int i = 0; i < count; ++i)
            {
                char c = source[i];
                char[] forms = FormsOf(c);
                if (forms == null)
                    continue;

                // The neighbouring letters, skipping the transparent marks
                int prev = i - 1;
                while ((prev >= 0) && (JoiningType(source[prev]) == Transparent))
                    --prev;
                int next = i + 1;
                while ((next < count) && (JoiningType(source[next]) == Transparent))
                    ++next;
                bool joinsPrev = (forms.Length > 1) && (prev >= 0) && (JoiningType(source[prev]) == DualJoining);

                if ((c == Lam) && (next < count) && (LamAlefIndex(source[next]) >= 0))
                {
                    chars[start + i] = LamAlefForms[LamAlefIndex(source[next])][joinsPrev ? 1 : 0];
                    chars[start + next] = '\uFFFF';
                    i = next;
                    continue;
                }

                bool joinsNext = (forms.Length == 4) && (next < count) && (JoiningType(source[next]) != NonJoining) &&
                    (JoiningType(source[next]) != Transparent);
                int form;
                if (joinsPrev)
                    form = joinsNext ? 3 : 1;
                else
                    form = joinsNext ? 2 : 0;
                chars[start + i] = forms[form];
            }
        }
    }
}
