/*
 * Holds a label value with its flags and text. ParseText strips leading '-' or '~' markers and
 * records them as flag bits, and a backslash escapes a marker so that it stays in the text. A
 * value of -1.7E+308 is stored as 1.7E+308 with FlagMinus.
 */
namespace ChartDirector.Internal
{
    /// <summary>
    /// A label value with its text and the flags given by the prefix markers of the text.
    /// </summary>
    class LabelFormat
    {
        internal const int FlagMinus = 1;
        internal const int FlagTilde = 2;
        internal const int FlagSkipTilde = 4;
        internal const int FlagReserved = 8;
        internal const int FlagParsed = 16;

        private double value;
        private string text;
        private int flags;
        private int level;
        private TextBoxImpl2 owner;

        internal LabelFormat(double value, int flags)
        {
            // The negative sentinel becomes the positive one plus FlagMinus, so later checks
            // compare against 1.7E+308 only.
            if (value == -1.7E+308)
            {
                value = 1.7E+308;
                flags |= FlagMinus;
            }

            this.value = value;
            this.text = null;
            this.level = 0;
            this.flags = flags;
            this.owner = null;
        }

        internal bool HasFlag(int flag)
        {
            return (flags & flag) != 0;
        }

        internal bool IsBlank()
        {
            // Blank means no text, the sentinel value and the tilde flag, as ParseText sets for
            // empty input.
            return MathUtil.IsNullOrEmpty(text) && value == 1.7E+308 && HasFlag(FlagTilde);
        }

        internal string GetText()
        {
            return text;
        }

        internal void ParseText(string s)
        {
            if (MathUtil.IsNullOrEmpty(s))
            {
                flags |= FlagTilde;
            }
            else
            {
                char first = s[0];
                // A leading '-' or '~' sets its flag and is removed. Example: "-abc" sets
                // FlagMinus and leaves "abc".
                if (first == '-' || first == '~')
                {
                    flags |= (first == '-') ? FlagMinus : FlagTilde;
                    if (s.Length <= 1)
                    {
                        s = null;
                    }
                    else
                    {
                        char second = s[1];
                        // A marker followed by '~' also sets FlagSkipTilde and drops both
                        // characters, for example "~~x" becomes "x".
                        if (second == '~')
                        {
                            flags |= FlagSkipTilde;
                            s = s.Substring(2);
                        }
                        else if (second == '\\' && s.Length > 2 && s[2] == '~')
                        {
                            // A marker followed by "\~" drops two characters and keeps a literal
                            // tilde, so "-\~x" becomes "~x".
                            s = s.Substring(2);
                        }
                        else
                        {
                            s = s.Substring(1);
                        }
                    }
                }
                else if (first == '\\' && s.Length > 1)
                {
                    char second = s[1];
                    if (second == '-' || second == '~')
                    {
                        s = s.Substring(1);
                    }
                }
            }

            flags |= FlagParsed;
            // Empty text after stripping is stored as null.
            text = MathUtil.IsNullOrEmpty(s) ? null : s;
        }

        internal double GetValue()
        {
            return value;
        }

        internal int GetFlags()
        {
            return flags;
        }

        internal void AddFlags(int flag)
        {
            flags |= flag;
        }

        internal int GetLevel()
        {
            return level;
        }

        internal void SetLevel(int level)
        {
            this.level = level;
        }

        internal void SetOwner(TextBoxImpl2 owner)
        {
            this.owner = owner;
        }

        internal TextBoxImpl2 GetOwner()
        {
            return owner;
        }

        internal LabelFormat Clone()
        {
            // The copy keeps value, flags, text and level but not owner.
            return new LabelFormat(value, flags) { text = this.text, level = this.level };
        }
    }
}
