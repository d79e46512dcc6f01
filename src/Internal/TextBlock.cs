/*
 * Parses rich-text markup into a tree of text items, lays them out and draws them. MarkupReader
 * walks the markup string and cuts text segments at newlines and at "<*...*>" tags. It also parses
 * the attributes of block and img tags into its public fields. TextBlock pulls segments from one
 * shared reader and builds a WrappedTextLayout for each text run, a nested TextBlock for each
 * block tag and an InlineImage for each img tag, each tagged with its source line number.
 * startLayout must run before drawing: it wraps or lines up the items, gives each one an X and Y,
 * then computes the block's size and metrics, using the bounding box when the block is rotated.
 * drawOn paints the background and every item, mirroring lines for right-to-left blocks and going
 * through a temporary area when the block has an angle.
 */
namespace ChartDirector.Internal
{
    /// <summary> Drawing parameters of text</summary>
    internal class MarkupReader
    {
        /// <summary>
        /// Alignment codes shared by VAlign and HAlign. ParseAlignment maps attribute words onto
        /// these numbers, and TextBlock.startLayout switches on the raw values, so renumbering one
        /// side breaks the other.
        /// </summary>
        internal const int AlignBaseline = 0;
        internal const int AlignTop = 1;
        internal const int AlignBottom = 2;
        internal const int AlignCenter = 3;
        internal const int AlignAbsCenter = 4;
        internal const int AlignLeft = 5;
        internal const int AlignRight = 6;

        /// <summary> Vertical Alignment</summary>
        internal int VAlign;

        /// <summary> Horizontal Alignment</summary>
        internal int HAlign = 5;

        /// <summary> Angle</summary>
        internal double Angle;

        /// <summary>
        /// Size requested by a block or img tag; -1 means not given. For a block it becomes the
        /// fixed width, and for an img it sizes the picture or symbol.
        /// </summary>
        internal int Width = -1;

        /// <summary>
        /// Vertical counterpart of Width; the "size" attribute sets both at once.
        /// </summary>
        internal int Height = -1;

        /// <summary>
        /// Wrapping limit for a block. ParseAttributes copies Width into it when no maxwidth is
        /// given, so a fixed-width block also wraps at that width.
        /// </summary>
        internal int MaxWidth = -1;

        /// <summary>
        /// Line limit from the "truncate" attribute, copied into TextBlock.maxLines; -1 or 0 leaves
        /// the limit to the caller.
        /// </summary>
        internal int Truncate = -1;

        /// <summary>
        /// Source string from the img attribute; it is reset to null whenever a block or img tag is
        /// parsed.
        /// </summary>
        internal string ImageSource;

        /// <summary>specifies wether text is LTR or RTL or depends on text</summary>
        internal Level Direction;

        /// <summary> Background Color</summary>
        internal int BackgroundColor = -16777216;

        /// <summary> Edge Color</summary>
        internal int EdgeColor = -1;

        /// <summary> Raised Effect</summary>
        internal int RaisedEffect;

        /// <summary>
        /// Corner radii for the block background, filled by "cornerradius" and passed unchanged to
        /// DrawRoundRect.
        /// </summary>
        internal int CornerRadiusTopLeft;

        internal int CornerRadiusTopRight;

        internal int CornerRadiusBottomRight;

        internal int CornerRadiusBottomLeft;

        /// <summary>
        /// Inner padding from "margin". startLayout adds it around the laid-out content, and
        /// DrawContent applies it as an offset to every item.
        /// </summary>
        internal int MarginTop;

        internal int MarginBottom;

        internal int MarginLeft;

        internal int MarginRight;

        /// <summary>
        /// Multiplier applied to each item's line distance when startLayout advances to the next
        /// line; 1.0 keeps the font's own spacing.
        /// </summary>
        internal double LineSpacing = 1.0;

        /// <summary>
        /// Whole markup string. It may be null, in which case NextSegment returns null at once.
        /// </summary>
        private string text;

        /// <summary>
        /// Index where the next NextSegment call resumes; it moves past each consumed newline or
        /// tag and never goes backwards.
        /// </summary>
        private int position;

        /// <summary>
        /// Records why the last segment ended: '&gt;' for end of text or a closing tag, '\n' for a
        /// line break, '&lt;' for a nested block and 'i' for an image. TextBlock.Initialize reads
        /// it after each call and also writes ' ' to keep its loop going.
        /// </summary>
        internal char Terminator = '>';

        internal MarkupReader(string markup)
        {
            text = markup;
        }

        /// <summary>
        /// Returns the text from the current position up to the next newline, closing tag, br,
        /// block or img tag, and sets Terminator to the one that stopped it; other tags stay inside
        /// the returned text. Example "ab\ncd": the first call returns "ab" with '\n' and position
        /// 3, the second returns "cd" with '&gt;', and a third returns null.
        /// </summary>
        internal virtual string NextSegment()
        {
            // Starts as '>' so that running out of text ends the block.
            Terminator = '>';
            int start = position;
            int end = position;
            while (text != null && text.Length > position)
            {
                // A tag opener preceded by '<' is read as literal text, and the search resumes two
                // characters later; this does not apply when the opener sits right at the segment
                // start.
                end = text.IndexOf("<*", position);
                while (end != -1 && end != start && text[end - 1] == '<')
                {
                    end = text.IndexOf("<*", end + 2);
                }
                if (end == -1)
                {
                    end = text.Length;
                }
                // Finds the nearest newline so it can be compared with the next tag to see which
                // comes first.
                position = text.IndexOf('\n', position);
                if (position == -1)
                {
                    position = text.Length;
                }
                // Neither a tag nor a newline remains, so the rest of the text is the final
                // segment.
                if (text.Length == end && text.Length == position)
                {
                    break;
                }
                // The newline comes before any tag, so the segment stops at it and position steps
                // past the newline character.
                if (end >= position)
                {
                    end = position++;
                    Terminator = '\n';
                    break;
                }
                // Moves position past the closing "*>", or to the end when the tag is unclosed, so
                // the tag never becomes part of a later segment.
                position = text.IndexOf("*>", end);
                if (position == -1)
                {
                    position = text.Length;
                }
                else
                {
                    position += 2;
                }
                int tagStart = MathUtil.b(text, end + 2);
                // When MathUtil.b gives -1 for the tag body, the whole remainder is taken as text
                // and the block ends.
                if (-1 == tagStart)
                {
                    position = end = text.Length;
                    break;
                }
                // A tag body that starts with '/' and is followed by end of text, 'b', space, tab
                // or '*' closes the current block. Terminator stays '>', so the enclosing
                // Initialize loop finishes.
                if (text[tagStart] == '/' && (text.Length <= tagStart + 1 || "b \t*".IndexOf(text[tagStart + 1]) != -1))
                {
                    break;
                }
                if (MatchesTag(tagStart, "br"))
                {
                    Terminator = '\n';
                    break;
                }
                // Block and img tags parse their attributes here, so the caller can read the new
                // values right after this call returns.
                if (MatchesTag(tagStart, "block"))
                {
                    Terminator = '<';
                    ParseAttributes(tagStart, position);
                    break;
                }
                if (MatchesTag(tagStart, "img"))
                {
                    Terminator = 'i';
                    ParseAttributes(tagStart, position);
                    break;
                }
                // Any other tag stays in the segment text: the search continues after the tag
                // while start stays the same.
                end = position;
            }
            // Returns null once start has reached the end, which is how callers detect that the
            // text is used up; an empty string is possible when a tag sits at the segment start.
            if (text != null && start < text.Length)
            {
                return text.Substring(start, end - start);
            }
            return null;
        }

        /// <summary>
        /// Parses the attribute list of a block or img tag between start and end into the public
        /// fields.
        /// </summary>
        private void ParseAttributes(int start, int end)
        {
            // Every field is reset first, so a tag carries only the attributes it names and values
            // from an earlier tag never leak into the next one.
            Angle = 0.0;
            HAlign = 5;
            VAlign = 0;
            LineSpacing = 1.0;
            ImageSource = null;
            Width = -1;
            Height = -1;
            MaxWidth = -1;
            Truncate = -1;
            BackgroundColor = -16777216;
            EdgeColor = -1;
            RaisedEffect = 0;
            CornerRadiusTopLeft = 0;
            CornerRadiusTopRight = 0;
            CornerRadiusBottomRight = 0;
            CornerRadiusBottomLeft = 0;
            MarginTop = 0;
            MarginBottom = 0;
            MarginLeft = 0;
            MarginRight = 0;
            Direction = Level.Level0;
            // Drops the closing "*>" that position was moved past, leaving only the tag name and
            // its attributes for the parser.
            if (end - start > 1 && text[end - 2] == '*' && text[end - 1] == '>')
            {
                end -= 2;
            }
            AttributeParser parser = new AttributeParser(text.Substring(start, end - start));
            while (parser.ReadPair())
            {
                // Keys are trimmed and lowercased so matching ignores case; unknown keys are
                // skipped.
                string key = parser.Key().Trim().ToLower();
                string value = parser.Value();
                if (key.Equals("halign"))
                {
                    HAlign = ParseAlignment(value);
                }
                else if (key.Equals("valign"))
                {
                    VAlign = ParseAlignment(value);
                }
                else if (key.Equals("angle"))
                {
                    Angle = MathUtil.ParseLeadingDouble(value);
                }
                else if (key.Equals("linespacing"))
                {
                    LineSpacing = MathUtil.ParseLeadingDouble(value);
                }
                else if (key.Equals("img"))
                {
                    ImageSource = value;
                    // When the value is a "@name(" shape spec whose ')' has not appeared yet, the
                    // parser is asked for the rest up to ')'. That text is appended after a comma,
                    // so InlineImage gets the name and all arguments in one string. "@@"
                    // registered shapes and resource ids are left alone.
                    if (ImageSource.Length > 2 && ImageSource[0] == '@' && ImageSource[1] != '@' && string.IsNullOrEmpty(DrawArea.ExtractResourceId(ImageSource)))
                    {
                        int openParen = ImageSource.IndexOf('(');
                        if (openParen > 0 && ImageSource.IndexOf(')', openParen) <= openParen)
                        {
                            ImageSource = ImageSource + "," + parser.ReadUntil(')') + ")";
                        }
                    }
                }
                else if (key.Equals("width"))
                {
                    // Takes the leading decimal integer of the value; width, height and size also
                    // size images.
                    Width = MathUtil.ParseLeadingInt(value, 10);
                }
                else if (key.Equals("height"))
                {
                    Height = MathUtil.ParseLeadingInt(value, 10);
                }
                else if (key.Equals("size"))
                {
                    Width = (Height = MathUtil.ParseLeadingInt(value, 10));
                }
                else if (key.Equals("maxwidth"))
                {
                    MaxWidth = MathUtil.ParseLeadingInt(value, 10);
                }
                else if (key.Equals("truncate"))
                {
                    Truncate = MathUtil.ParseLeadingInt(value, 10);
                }
                else if (key.Equals("bgcolor") || key.Equals("color"))
                {
                    // Colors are read as hexadecimal; "color" is an alias that sets the same
                    // field.
                    BackgroundColor = MathUtil.ParseLeadingInt(value, 16);
                }
                else if (key.Equals("edgecolor"))
                {
                    EdgeColor = MathUtil.ParseLeadingInt(value, 16);
                }
                else if (key.Equals("margin"))
                {
                    // One number sets all four margins; two or more go left, right, top, bottom.
                    // "3 4" gives left 3, right 4, top 0, bottom 0, and an empty value gives all
                    // zero.
                    double[] margins = ParseNumbers(value);
                    if (MathUtil.ArrayLength((System.Array)margins) <= 1)
                    {
                        int margin = ((MathUtil.ArrayLength((System.Array)margins) != 1) ? 0 : ((int)MathUtil.Round(margins[0])));
                        MarginBottom = margin;
                        MarginLeft = (MarginRight = (MarginTop = margin));
                    }
                    else
                    {
                        MarginLeft = (int)MathUtil.Round(margins[0]);
                        MarginRight = (int)MathUtil.Round(margins[1]);
                        MarginTop = ((margins.Length <= 2) ? 0 : ((int)MathUtil.Round(margins[2])));
                        MarginBottom = ((margins.Length <= 3) ? 0 : ((int)MathUtil.Round(margins[3])));
                    }
                }
                else if (key.Equals("cornerradius"))
                {
                    // Up to three numbers apply the first one to all corners and ignore the rest;
                    // four or more give top-left, top-right, bottom-right and bottom-left in
                    // order.
                    double[] radii = ParseNumbers(value);
                    if (MathUtil.ArrayLength((System.Array)radii) <= 3)
                    {
                        int radius = ((MathUtil.ArrayLength((System.Array)radii) >= 1) ? ((int)MathUtil.Round(radii[0])) : 0);
                        CornerRadiusBottomLeft = radius;
                        CornerRadiusTopLeft = (CornerRadiusTopRight = (CornerRadiusBottomRight = radius));
                    }
                    else
                    {
                        CornerRadiusTopLeft = (int)MathUtil.Round(radii[0]);
                        CornerRadiusTopRight = (int)MathUtil.Round(radii[1]);
                        CornerRadiusBottomRight = (int)MathUtil.Round(radii[2]);
                        CornerRadiusBottomLeft = (int)MathUtil.Round(radii[3]);
                    }
                }
                else if (key.Equals("raisedeffect"))
                {
                    RaisedEffect = MathUtil.ParseLeadingInt(value, 10);
                }
                else if (key.Equals("rtl"))
                {
                    // Direction by sign: 0 gives Level1, a positive number gives Level2 (drawn
                    // right to left by TextBlock), and a negative one gives Level0.
                    int rtl = MathUtil.ParseLeadingInt(value, 10);
                    if (rtl == 0)
                    {
                        Direction = Level.Level1;
                    }
                    else if (rtl > 0)
                    {
                        Direction = Level.Level2;
                    }
                    else
                    {
                        Direction = Level.Level0;
                    }
                }
            }
            // Without a maxwidth the block wraps at its fixed width; both stay -1 when neither is
            // given.
            if (MaxWidth == -1)
            {
                MaxWidth = Width;
            }
        }

        /// <summary>
        /// True when the name at start equals tag, ignoring case, and is followed by end of text,
        /// space, tab, '*', ',' or '='. So "br*" matches "br" but "bright" does not.
        /// </summary>
        private bool MatchesTag(int start, string tag)
        {
            return string.Compare(text, start, tag, 0, tag.Length, true) == 0 && (text.Length <= start + tag.Length || !(" \t*,=".IndexOf(text[start + tag.Length]) == -1));
        }

        /// <summary>
        /// Case-insensitive prefix test, so for ParseAlignment "Center" and "centered" both count
        /// as center.
        /// </summary>
        private bool StartsWith(string value, string prefix)
        {
            return string.Compare(value, 0, prefix, 0, prefix.Length, true) == 0;
        }

        /// <summary>
        /// Splits a space-separated list into numbers, skipping the empty pieces that repeated
        /// spaces produce; "2  5" fills two slots. The filled count is passed with the buffer to
        /// MathUtil.a.
        /// </summary>
        private double[] ParseNumbers(string value)
        {
            if (MathUtil.IsNullOrEmpty(value))
            {
                return new double[0];
            }
            string[] parts = value.Split(new char[1] { ' ' });
            double[] numbers = new double[parts.Length];
            int count = 0;
            for (int index = 0; index < parts.Length; index++)
            {
                if (!MathUtil.IsNullOrEmpty(parts[index]))
                {
                    numbers[count++] = MathUtil.ParseLeadingDouble(parts[index]);
                }
            }
            return MathUtil.a(numbers, count, false);
        }

        /// <summary>
        /// Maps an alignment word to the Align constants by prefix, ignoring case. "middle" equals
        /// "center" and "absmiddle" equals "abscenter"; any unknown word gives 0, the baseline
        /// code, even for halign.
        /// </summary>
        private int ParseAlignment(string value)
        {
            if (StartsWith(value, "top"))
            {
                return 1;
            }
            if (StartsWith(value, "bottom"))
            {
                return 2;
            }
            if (StartsWith(value, "center"))
            {
                return 3;
            }
            if (StartsWith(value, "middle"))
            {
                return 3;
            }
            if (StartsWith(value, "abscenter"))
            {
                return 4;
            }
            if (StartsWith(value, "absmiddle"))
            {
                return 4;
            }
            if (StartsWith(value, "baseline"))
            {
                return 0;
            }
            if (StartsWith(value, "left"))
            {
                return 5;
            }
            if (StartsWith(value, "right"))
            {
                return 6;
            }
            return 0;
        }
    }

    /// <summary> A TTFText that represents an image.</summary>
    internal class InlineImage : TTFText
    {
        /// <summary>
        /// DrawArea the item was built for; draw without an explicit target paints here.
        /// </summary>
        private DrawArea owner;

        /// <summary>
        /// Bitmap drawn by merge: a loaded picture, a symbol rendered by SymbolMarker, or a blank
        /// area.
        /// </summary>
        private DrawArea image;

        private DrawLayer shape;

        internal InlineImage(DrawArea area, string source, int width, int height, int color, int edgeColor)
        {
            owner = area;
            image = null;
            shape = null;
            if (!MathUtil.IsNullOrEmpty(source))
            {
                bool resolved = false;
                if (source.Length > 2 && source[0] == '@' && string.IsNullOrEmpty(DrawArea.ExtractResourceId(source)))
                {
                    if (source[1] == '@')
                    {
                        shape = area.getRegisteredShape((int)MathUtil.ParseLeadingDouble(source.Substring(2)));
                        resolved = true;
                    }
                    else
                    {
                        // The symbol name is lowercased, and its arguments follow either '(' or a
                        // space; "@Star(7)" gives name "star" and arguments {7}.
                        string name = source.Substring(1).Trim().ToLower();
                        double[] args = null;
                        int argStart = name.IndexOf('(', 1);
                        if (argStart == -1)
                        {
                            argStart = name.IndexOf(' ', 1);
                        }
                        if (argStart != -1)
                        {
                            string argText = ((name[name.Length - 1] == ')') ? name.Substring(argStart + 1, name.Length - argStart - 2) : name.Substring(argStart + 1));
                            name = name.Substring(0, argStart);
                            if (!MathUtil.IsNullOrEmpty(argText))
                            {
                                string[] argParts = argText.Split(new char[1] { ',' });
                                if (MathUtil.ArrayLength((System.Array)argParts) > 0)
                                {
                                    args = new double[argParts.Length];
                                    for (int index = 0; index < argParts.Length; index++)
                                    {
                                        args[index] = MathUtil.ParseLeadingDouble(argParts[index]);
                                    }
                                }
                            }
                        }
                        // 1.7E+308 marks a missing first argument, and each shape then falls back
                        // to its own default, such as 5 points for star and polygon.
                        double firstArg = ((MathUtil.ArrayLength((System.Array)args) > 0) ? args[0] : 1.7E+308);
                        int symbol = 0;
                        if (name.Equals("square"))
                        {
                            symbol = 1;
                        }
                        else if (name.Equals("diamond"))
                        {
                            symbol = 2;
                        }
                        else if (name.Equals("triangle"))
                        {
                            symbol = 3;
                        }
                        else if (name.Equals("righttriangle"))
                        {
                            symbol = 4;
                        }
                        else if (name.Equals("lefttriangle"))
                        {
                            symbol = 5;
                        }
                        else if (name.Equals("invertedtriangle"))
                        {
                            symbol = 6;
                        }
                        else if (name.Equals("circle"))
                        {
                            symbol = 7;
                        }
                        else if (name.Equals("glasssphere"))
                        {
                            symbol = 15;
                        }
                        else if (name.Equals("glasssphere2"))
                        {
                            symbol = 16;
                        }
                        else if (name.Equals("solidsphere"))
                        {
                            symbol = 17;
                        }
                        else if (name.Equals("star"))
                        {
                            symbol = Chart.StarShape((firstArg == 1.7E+308) ? 5 : ((int)firstArg));
                        }
                        else if (name.Equals("polygon"))
                        {
                            // Six or more arguments are read as explicit polygon coordinates (code
                            // 14) rather than a side count.
                            symbol = ((MathUtil.ArrayLength((System.Array)args) >= 6) ? 14 : Chart.PolygonShape((firstArg == 1.7E+308) ? 5 : ((int)firstArg)));
                        }
                        else if (name.Equals("polygon2"))
                        {
                            symbol = Chart.Polygon2Shape((firstArg == 1.7E+308) ? 5 : ((int)firstArg));
                        }
                        else if (name.Equals("cross"))
                        {
                            symbol = ((firstArg == 1.7E+308) ? Chart.CrossShape() : Chart.CrossShape(firstArg));
                        }
                        else if (name.Equals("cross2"))
                        {
                            symbol = ((firstArg == 1.7E+308) ? Chart.Cross2Shape() : Chart.Cross2Shape(firstArg));
                        }
                        else if (name.Equals("arrow"))
                        {
                            // Arrow arguments default to 0, 1, 0.5 and 0.5 when absent, through
                            // MathUtil.get.
                            double arrowArg0 = MathUtil.get(args, 0, 0.0);
                            double arrowArg1 = MathUtil.get(args, 1, 1.0);
                            double arrowArg2 = MathUtil.get(args, 2, 0.5);
                            double arrowArg3 = MathUtil.get(args, 3, 0.5);
                            symbol = Chart.ArrowShape(arrowArg0, arrowArg1, arrowArg2, arrowArg3);
                        }
                        // Symbol code 0 means the name was not recognized, so the source is looked
                        // up as a resource or file below.
                        if (symbol != 0)
                        {
                            resolved = true;
                            // A missing dimension copies the other one, and with both missing the
                            // symbol is 7 by 7. A width of 0 or less leaves image null, so the
                            // blank area at the end is used.
                            int symbolWidth = ((width == -1) ? height : width);
                            int symbolHeight = ((height == -1) ? width : height);
                            if (symbolWidth == -1)
                            {
                                symbolWidth = (symbolHeight = 7);
                            }
                            if (symbolWidth > 0)
                            {
                                SymbolMarker marker = new SymbolMarker();
                                if (symbol == 14)
                                {
                                    // Each argument is rounded into the coordinate list that
                                    // SetPolygon receives together with the symbol size.
                                    int[] coordinates = new int[args.Length];
                                    for (int index = 0; index < args.Length; index++)
                                    {
                                        coordinates[index] = MathUtil.RoundToInt(args[index]);
                                    }
                                    // A missing edge color (-1) outlines the symbol in its fill
                                    // color.
                                    marker.SetPolygon(coordinates, symbolWidth, symbolHeight, color, (edgeColor == -1) ? color : edgeColor);
                                }
                                else
                                {
                                    marker.SetSymbol(symbol, symbolWidth, symbolHeight, color, (edgeColor == -1) ? color : edgeColor, 1);
                                }
                                marker.Prepare(area);
                                marker.ResolveColors(area, color, edgeColor);
                                image = marker.GetArea();
                            }
                        }
                    }
                }
                if (!resolved)
                {
                    // Resource ids are tried first. Images loaded by path are cached per source
                    // and requested size, except sources starting with '*', which are loaded each
                    // time.
                    image = (area.getResource(DrawArea.ExtractResourceId(source), false) as DrawArea);
                    if (image == null)
                    {
                        string cacheKey = null;
                        if (source[0] != '*')
                        {
                            cacheKey = source + ":" + width + "," + height;
                            image = area.FindNamedArea(cacheKey);
                        }
                        if (image == null)
                        {
                            image = area.CreateRotatedArea(1, 1);
                            image.load(source);
                            // When only one dimension is requested, the other keeps the aspect
                            // ratio: a 200x100 picture requested at height 50 becomes 100x50.
                            if ((width != -1 && width != image.getWidth()) || (height != -1 && height != image.getHeight()))
                            {
                                if (width == -1)
                                {
                                    width = (int)MathUtil.Round((double)image.getWidth() * height / image.getHeight());
                                }
                                if (height == -1)
                                {
                                    height = (int)MathUtil.Round((double)image.getHeight() * width / image.getWidth());
                                }
                                image.resize(width, height);
                            }
                            if (cacheKey != null)
                            {
                                area.RegisterNamedArea(cacheKey, image);
                            }
                        }
                    }
                }
            }
            // When nothing above produced an image or a shape, a blank area of the requested size,
            // at least 1 by 1, is created so getWidth and getHeight have something to query.
            if (image == null && shape == null)
            {
                image = area.CreateRotatedArea(System.Math.Max(1, width), System.Math.Max(1, height));
            }
        }

        /// <summary>
        /// With a registered shape the width comes from its GetZOrder and the height from
        /// GetLayerCount; otherwise both come from the image.
        /// </summary>
        public override int getWidth()
        {
            if (shape != null)
            {
                return shape.GetZOrder();
            }
            return image.getWidth();
        }

        public override int getHeight()
        {
            if (shape != null)
            {
                return shape.GetLayerCount();
            }
            return image.getHeight();
        }

        public override int getLineDistance()
        {
            return getHeight();
        }

        /// <summary>
        /// Ascender equals height and descender is 0, so with baseline alignment the image's bottom
        /// rests on the baseline.
        /// </summary>
        public override int getAscender()
        {
            return getHeight();
        }

        public override int getDescender()
        {
            return 0;
        }

        public override void draw(int x, int y, int color, int alignment)
        {
            drawOn(owner, x, y, color, alignment);
        }

        /// <summary>
        /// Images are merged with the caller's alignment. Shapes are rendered at the top-left
        /// corner found by subtracting the alignment offsets from x and y.
        /// </summary>
        internal override void drawOn(DrawArea area, int x, int y, int color, int alignment)
        {
            if (shape == null)
            {
                area.merge(image, x, y, alignment, 0);
            }
            else
            {
                shape.Render(area, x - DrawArea.AlignOffsetX(getWidth(), alignment), y - DrawArea.AlignOffsetY(getHeight(), alignment));
            }
        }

        /// <summary>
        /// An image never wraps or splits: layout always reports no truncation, and there is no
        /// continuation line.
        /// </summary>
        internal override bool startLayout(int startX, int maxWidth, int maxLines)
        {
            return false;
        }

        internal override TTFText getNextLine()
        {
            return null;
        }

        public override string ToString()
        {
            return "(Image, w=" + getWidth() + ", h=" + getHeight() + ")";
        }
    }

    /// <summary> A TTFText that represents a drawing block.</summary>
    internal class TextBlock : TTFText
    {
        /// <summary> Target DrawArea</summary>
        private DrawArea target;

        /// <summary> Block width</summary>
        private int fixedWidth;

        /// <summary> Block Height</summary>
        private int fixedHeight;

        /// <summary> Block Max Width</summary>
        private int maxWidth;

        /// <summary> Maximum number of lines</summary>
        private int maxLines;

        /// <summary> Horizontal Alignment</summary>
        private int hAlign;

        /// <summary> Vertical Alignment</summary>
        private int vAlign;

        /// <summary> Rotate Angle</summary>
        private double angle;

        /// <summary>
        /// Background fill. The default -16777216, together with an edge of -16777216 or -1, means
        /// no rounded rectangle is drawn.
        /// </summary>
        private int bgColor;

        /// <summary>
        /// Border color; -1 means the fill color is used for the border.
        /// </summary>
        private int edgeColor;

        private int raisedEffect;

        private int radiusTopLeft;

        private int radiusTopRight;

        private int radiusBottomRight;

        private int radiusBottomLeft;

        /// <summary>
        /// Margins are added to width and height in startLayout and offset every item in
        /// DrawContent.
        /// </summary>
        private int marginTop;

        private int marginBottom;

        private int marginLeft;

        private int marginRight;

        /// <summary>
        /// Multiplies each item's line distance when startLayout advances lines.
        /// </summary>
        private double lineSpacing;

        /// <summary>
        /// Level2 mirrors each line for right-to-left drawing; the value is also passed to every
        /// WrappedTextLayout.
        /// </summary>
        private Level direction;

        /// <summary> Block Width + Margins</summary>
        private int width;

        /// <summary> Block Height + Margins</summary>
        private int height;

        /// <summary> Block Ascender</summary>
        private int ascender;

        /// <summary> Block Descender</summary>
        private int descender;

        /// <summary> Unrotated block width</summary>
        private int innerWidth;

        /// <summary>
        /// Unrotated block height including margins; the background rectangle and the temporary
        /// area for rotation use it.
        /// </summary>
        private int innerHeight;

        /// <summary> Line distance</summary>
        private int lineDistance;

        /// <summary>
        /// Items in drawing order with positions from the last layout. After a single-line layout
        /// this is the items list itself; after wrapping it is a separate list that also holds
        /// continuation lines. It is null until startLayout runs.
        /// </summary>
        private System.Collections.Generic.List<LineItem> layoutItems;

        /// <summary>
        /// Items in markup order, built once by Initialize: one per text run, nested block or
        /// image, each tagged with its source line number.
        /// </summary>
        private System.Collections.Generic.List<LineItem> items = new System.Collections.Generic.List<LineItem>();

        public override int getWidth()
        {
            return width;
        }

        public override int getHeight()
        {
            return height;
        }

        internal override int getLineWidth()
        {
            return innerWidth;
        }

        /// <summary>
        /// Reports the first laid-out item's line height, or the block height when there are no
        /// items; it needs a prior startLayout.
        /// </summary>
        public override int getLineHeight()
        {
            if (layoutItems.Count > 0)
            {
                return layoutItems[0].Text.getLineHeight();
            }
            return height;
        }

        public override int getLineDistance()
        {
            return lineDistance;
        }

        public override int getAscender()
        {
            return ascender;
        }

        public override int getDescender()
        {
            return descender;
        }

        public override void draw(int x, int y, int color, int alignment)
        {
            drawOn(target, x, y, color, alignment);
        }

        /// <summary>
        /// Moves x and y to the block's top-left by the alignment offsets. It then draws directly
        /// when unrotated, or through a padded temporary area that is merged back at the angle.
        /// </summary>
        internal override void drawOn(DrawArea area, int x, int y, int color, int alignment)
        {
            x -= DrawArea.AlignOffsetX(width, alignment);
            y -= DrawArea.AlignOffsetY(height, alignment);
            if (0.0 != angle)
            {
                // Adds 5 pixels of padding on each side of the temporary area around the content.
                int padLeft = 5;
                int padRight = 5;
                int padTop = 5;
                int padBottom = 5;
                DrawArea d = area.CreateRotatedArea(innerWidth + padLeft + padRight, innerHeight + padTop + padBottom);
                DrawContent(d, padLeft, padTop, color, alignment);
                double arc = MathUtil.toRadians(angle);
                double sin = System.Math.Sin(arc);
                double cos = System.Math.Cos(arc);
                // Each pad counts toward the X or Y offset only when the sign of sin or cos turns
                // it that way. At 90 degrees sin is 1 and cos is 0, so offsetX = padTop = 5 and
                // offsetY = padRight = 5.
                double offsetX = padLeft * System.Math.Max(0.0, cos) + padRight * System.Math.Max(0.0, 0.0 - cos);
                double offsetY = padLeft * System.Math.Max(0.0, 0.0 - sin) + padRight * System.Math.Max(0.0, sin);
                offsetY += padTop * System.Math.Max(0.0, cos) + padBottom * System.Math.Max(0.0, 0.0 - cos);
                offsetX += padTop * System.Math.Max(0.0, sin) + padBottom * System.Math.Max(0.0, 0.0 - sin);
                d.mergeParent(x - (int)MathUtil.Round(offsetX), y - (int)MathUtil.Round(offsetY), angle);
            }
            else
            {
                DrawContent(area, x, y, color, alignment);
            }
        }

        /// <summary>
        /// Draws the background rectangle, then every laid-out item at its layout position plus the
        /// margins, each with alignment 7. For any other alignment, each line is shifted by
        /// AlignOffsetX of its free space inside innerWidth.
        /// </summary>
        private void DrawContent(DrawArea area, int x, int y, int color, int alignment)
        {
            bool rightToLeft = direction == Level.Level2;
            bool realign = alignment != 7;
            int currentLine = 0;
            int lineOffset = 0;
            int lineSpan = 0;
            // The rectangle is drawn only when a fill other than the default or a real edge color
            // is set.
            if (bgColor != -16777216 || (edgeColor != -16777216 && edgeColor != -1))
            {
                area.DrawRoundRect(x, y, x + innerWidth - 1, y + innerHeight - 1, radiusTopLeft, radiusTopRight, radiusBottomRight, radiusBottomLeft, (edgeColor == -1) ? bgColor : edgeColor, bgColor, raisedEffect);
            }
            for (int index = 0; index < layoutItems.Count; index++)
            {
                LineItem item = layoutItems[index];
                // Line numbers start at 1, so currentLine = 0 forces the per-line computation for
                // the first item. The line's total width is summed from its items before any of
                // them is drawn.
                if ((realign || rightToLeft) && item.LineNumber != currentLine)
                {
                    currentLine = item.LineNumber;
                    int lineWidth = 0;
                    for (int next = index; next < layoutItems.Count; next++)
                    {
                        LineItem nextItem = layoutItems[next];
                        if (nextItem.LineNumber != item.LineNumber)
                        {
                            break;
                        }
                        lineWidth += nextItem.Text.getWidth();
                    }
                    if (realign)
                    {
                        lineOffset = DrawArea.AlignOffsetX(innerWidth - lineWidth + 1, alignment);
                    }
                    if (rightToLeft)
                    {
                        // Right-to-left mirrors items inside the line's own span. For a line
                        // starting at X 10 with widths 30 and 20, lineSpan is 70, so the first
                        // item is drawn at 30 and the second at 10.
                        lineSpan = (item.X << 1) + lineWidth;
                    }
                }
                int itemX = x + lineOffset + ((!rightToLeft) ? item.X : (lineSpan - item.X - item.Text.getWidth()));
                item.Text.drawOn(area, itemX + marginLeft, y + item.Y + marginTop, color, 7);
            }
        }

        /// <summary>
        /// Lays out the items, then assigns their positions and computes the block metrics. It
        /// returns true only when the caller's line limit cut the content, not when the block's own
        /// truncate setting did.
        /// </summary>
        internal override bool startLayout(int startX, int availableWidth, int availableLines)
        {
            bool truncated = false;
            // Wraps when the block has its own maxwidth or the caller offers a width between 1 and
            // 268435456; otherwise every item goes on one line.
            if (maxWidth > 0 || MathUtil.IsBetween(1, availableWidth, 268435456))
            {
                truncated = LayoutWrapped((maxWidth > 0) ? maxWidth : availableWidth, (maxLines > 0) ? maxLines : availableLines) && !(maxLines > 0);
            }
            else
            {
                LayoutSingleLine();
            }
            // Starts from the fixed size, or 0 when none is set, before the content is measured.
            width = ((fixedWidth <= 0) ? 0 : fixedWidth);
            height = ((fixedHeight <= 0) ? 0 : fixedHeight);
            ascender = 0;
            descender = 0;
            lineDistance = 0;
            innerWidth = 0;
            innerHeight = 0;
            int minX = 0;
            int maxX = 0;
            int contentHeight = 0;
            int lineEnd;
            for (int lineStart = 0; lineStart < layoutItems.Count; lineStart = lineEnd)
            {
                int lineNo = layoutItems[lineStart].LineNumber;
                int lineWidth = 0;
                lineEnd = lineStart;
                for (; lineEnd < layoutItems.Count; lineEnd++)
                {
                    LineItem lineItem = layoutItems[lineEnd];
                    if (lineItem.LineNumber != lineNo)
                    {
                        break;
                    }
                    lineWidth += lineItem.Text.getWidth();
                }
                int itemX;
                // Each line is placed relative to x 0: right-aligned lines end at 0, centered
                // lines straddle it, and others start at it. minX and maxX record the overall
                // extent.
                switch (hAlign)
                {
                    case 6:
                        itemX = -lineWidth;
                        break;
                    case 3:
                        itemX = -lineWidth / 2;
                        break;
                    default:
                        itemX = 0;
                        break;
                }
                minX = System.Math.Min(minX, itemX);
                maxX = System.Math.Max(maxX, itemX + lineWidth);
                int lineTop = 0;
                int lineBottom = 0;
                int lineAdvance = 0;
                for (int index = lineStart; index < lineEnd; index++)
                {
                    LineItem item = layoutItems[index];
                    TTFText itemText = item.Text;
                    item.X = itemX;
                    itemX += itemText.getWidth();
                    // Each item's Y is first set relative to the line's reference: top puts its
                    // top there, bottom its bottom, center half its ascender above, abscenter half
                    // its height above, and baseline its whole ascender above.
                    switch (vAlign)
                    {
                        case 1:
                            item.Y = 0;
                            break;
                        case 2:
                            item.Y = -itemText.getHeight();
                            break;
                        case 3:
                            item.Y = (-itemText.getAscender()) / 2;
                            break;
                        case 4:
                            item.Y = -itemText.getHeight() / 2;
                            break;
                        default:
                            item.Y = -itemText.getAscender();
                            break;
                    }
                    lineTop = System.Math.Min(lineTop, item.Y);
                    lineBottom = System.Math.Max(lineBottom, item.Y + itemText.getHeight());
                    // The next line starts below the largest item Y plus that item's scaled line
                    // distance.
                    lineAdvance = System.Math.Max(lineAdvance, item.Y + (int)System.Math.Round(itemText.getLineDistance() * lineSpacing));
                }
                // Moves the line down so its topmost item starts at the running lineDistance.
                // Example with one baseline item of ascender 10, height 13 and line distance 15: Y
                // goes from -10 to 0, contentHeight is 13, lineDistance is 15 and descender is 3.
                for (int index = lineStart; index < lineEnd; index++)
                {
                    layoutItems[index].Y += lineDistance - lineTop;
                }
                contentHeight = lineDistance + lineBottom - lineTop;
                lineDistance += lineAdvance - lineTop;
                // The descender comes from the last line only and is 0 unless baseline alignment
                // is used.
                descender = ((vAlign == 0) ? lineBottom : 0);
            }
            // An automatic width is the measured extent, shifted so the leftmost line starts at 0.
            // With a fixed width, the lines placed around 0 are moved to the centre or the right
            // edge.
            int shiftX = 0;
            if (fixedWidth <= 0)
            {
                shiftX = -minX;
                width = maxX - minX;
            }
            else if (hAlign == 3)
            {
                shiftX = width / 2;
            }
            else if (hAlign == 6)
            {
                shiftX = width;
            }

            // With a fixed height, the content moves down for bottom or center alignment, while
            // top and baseline keep it at the top. Content taller than the box gives a negative
            // shift.
            int shiftY = 0;
            if (fixedHeight <= 0)
            {
                height = contentHeight;
            }
            else if (vAlign == 2)
            {
                shiftY = height - contentHeight;
            }
            else if (vAlign == 3 || vAlign == 4)
            {
                shiftY = (height - contentHeight) / 2;
            }
            for (int index = 0; index < layoutItems.Count; index++)
            {
                LineItem item = layoutItems[index];
                item.X += shiftX;
                item.Y += shiftY;
            }
            // ascender is computed before margins are added, as height minus the last line's
            // descender.
            ascender = height - descender;
            width += marginLeft + marginRight;
            height += marginTop + marginBottom;
            innerWidth = width;
            innerHeight = height;
            // A rotated block reports the bounding box of the rotated rectangle as its size and
            // behaves as one line with no descender. 0.1 is subtracted before rounding up so
            // floating error does not add a pixel; at 90 degrees the width becomes innerHeight.
            if (0.0 != angle)
            {
                double radians = MathUtil.toRadians(angle);
                double cos = System.Math.Cos(radians);
                double sin = System.Math.Sin(radians);
                width = (int)System.Math.Ceiling(System.Math.Abs(innerHeight * sin) + System.Math.Abs(cos * innerWidth) - 0.1);
                height = (int)System.Math.Ceiling(System.Math.Abs(innerHeight * cos) + System.Math.Abs(sin * innerWidth) - 0.1);
                ascender = height;
                lineDistance = height;
                descender = 0;
            }
            return truncated;
        }

        internal override TTFText getNextLine()
        {
            return null;
        }

        /// <summary>
        /// Root block constructor. renderMode 2 drops to 1 unless the angle is a multiple of 90,
        /// and 5 drops to 4 unless it is a multiple of 360. The rotated-layout flag is set for
        /// angles above -3600000 whose remainder mod 90 lies between 0.1 and 89.9, so 45 sets it
        /// while 90 or 89.95 do not.
        /// </summary>
        internal TextBlock(DrawArea area, string markup, string font, int fontIndex, double fontHeight, double fontWidth, double textAngle, bool vertical, int renderMode)
        {
            MarkupReader reader = new MarkupReader(markup);
            reader.Angle = textAngle;
            if (renderMode == 2 && textAngle % 90.0 != 0.0)
            {
                renderMode = 1;
            }
            if (renderMode == 5 && textAngle % 360.0 != 0.0)
            {
                renderMode = 4;
            }
            TextState state = new TextState(font, fontIndex, fontHeight, fontWidth, renderMode);
            double residue = MathUtil.Mod(textAngle, 90.0);
            Initialize(area, reader, state, vertical, textAngle > -3600000.0 && residue > 0.1 && residue < 89.9);
        }

        /// <summary>
        /// Nested block for a block tag: it takes the reader's current attributes and keeps reading
        /// from the same reader until its own closing tag.
        /// </summary>
        private TextBlock(DrawArea area, MarkupReader reader, TextState state, bool vertical)
        {
            Initialize(area, reader, state, vertical, false);
        }

        /// <summary>
        /// Settings are copied from the reader before any segment is read, because NextSegment
        /// overwrites them on every later block or img tag.
        /// </summary>
        private void Initialize(DrawArea area, MarkupReader reader, TextState state, bool vertical, bool rotatedLayout)
        {
            target = area;
            fixedWidth = reader.Width;
            fixedHeight = reader.Height;
            maxWidth = reader.MaxWidth;
            maxLines = reader.Truncate;
            angle = MathUtil.Mod(reader.Angle, 360.0);
            vAlign = reader.VAlign;
            hAlign = reader.HAlign;
            bgColor = reader.BackgroundColor;
            edgeColor = reader.EdgeColor;
            raisedEffect = reader.RaisedEffect;
            radiusTopLeft = reader.CornerRadiusTopLeft;
            radiusTopRight = reader.CornerRadiusTopRight;
            radiusBottomRight = reader.CornerRadiusBottomRight;
            radiusBottomLeft = reader.CornerRadiusBottomLeft;
            marginTop = reader.MarginTop;
            marginBottom = reader.MarginBottom;
            marginLeft = reader.MarginLeft;
            marginRight = reader.MarginRight;
            lineSpacing = reader.LineSpacing;
            direction = reader.Direction;
            // Line numbers start at 1. lineStartCount holds the item count at the start of the
            // current line, which is used to detect empty lines.
            int lineNo = 1;
            int lineStartCount = items.Count;
            do
            {
                string segment = reader.NextSegment();
                if (!MathUtil.IsNullOrEmpty(segment))
                {
                    state.SetText(segment);
                    // Only the segment that ends the block gets the rotated-layout flag.
                    items.Add(new LineItem(lineNo, new WrappedTextLayout(area, state, direction, vertical, rotatedLayout && reader.Terminator == '>')));
                }
                if (reader.Terminator == '<')
                {
                    // The nested block consumes the reader up to its own closing tag, and the
                    // cloned state keeps its font changes from reaching this block. Terminator
                    // then becomes ' ', so this loop neither starts a new line nor stops.
                    items.Add(new LineItem(lineNo, new TextBlock(area, reader, (TextState)state.Clone(), vertical)));
                    reader.Terminator = ' ';
                }
                else if (reader.Terminator == 'i')
                {
                    // The image uses the img tag's size, and its bgcolor and edgecolor serve as
                    // symbol colors.
                    items.Add(new LineItem(lineNo, new InlineImage(area, reader.ImageSource, reader.Width, reader.Height, reader.BackgroundColor, reader.EdgeColor)));
                }
                else if (reader.Terminator == '\n' || reader.Terminator == '>')
                {
                    // A line with no items gets a single space so that empty lines still take
                    // vertical room.
                    if (lineStartCount == items.Count)
                    {
                        state.SetText(" ");
                        items.Add(new LineItem(lineNo, new WrappedTextLayout(area, state, direction, vertical, false)));
                    }
                    lineNo++;
                    lineStartCount = items.Count;
                }
            }
            while (reader.Terminator != '>');
        }

        /// <summary>
        /// Rebuilds layoutItems, numbering output lines from 1. It stops when lineLimit is exceeded
        /// or an item reports truncation, and returns true in either case.
        /// </summary>
        private bool LayoutWrapped(int widthLimit, int lineLimit)
        {
            // After a single-line layout, layoutItems is the items list itself, so a new list is
            // made instead of clearing it.
            if (layoutItems == null || layoutItems == items)
            {
                layoutItems = new System.Collections.Generic.List<LineItem>();
            }
            else
            {
                layoutItems.Clear();
            }
            int lineNo = 0;
            int sourceLine = -1;
            int lineX = 0;
            int index;
            for (index = 0; index < items.Count; index++)
            {
                LineItem item = items[index];
                // Every new source line starts a new output line.
                if (item.LineNumber != sourceLine)
                {
                    if (++lineNo > lineLimit)
                    {
                        break;
                    }
                    sourceLine = item.LineNumber;
                    lineX = 0;
                }
                // Each item is laid out at the current x with the number of lines still allowed,
                // counting the current one.
                bool truncated = item.Text.startLayout(lineX, widthLimit, lineLimit - lineNo + 1);
                int itemWidth = item.Text.getWidth();
                // An item that overflows a non-empty line moves as a whole to the next line; an
                // item at the start of a line stays even when it is too wide.
                if (lineX != 0 && lineX + itemWidth > widthLimit)
                {
                    if (++lineNo > lineLimit)
                    {
                        break;
                    }
                    lineX = 0;
                }
                // Replaces the item's source line number with its output line number.
                item.LineNumber = lineNo;
                lineX += itemWidth;
                layoutItems.Add(item);
                TTFText nextLine = item.Text;
                // Each continuation line from wrapping takes a new output line, starting at x 0
                // with the lines left after the current one. The next item continues after the
                // last continuation.
                while (!truncated && (nextLine = nextLine.getNextLine()) != null)
                {
                    truncated = nextLine.startLayout(0, widthLimit, lineLimit - lineNo);
                    LineItem wrapped = new LineItem(++lineNo, nextLine);
                    layoutItems.Add(wrapped);
                    lineX = wrapped.Text.getWidth();
                }
                if (truncated)
                {
                    break;
                }
            }
            return index < items.Count;
        }

        /// <summary>
        /// Places each item after the previous one with no width or line limit, and uses items
        /// directly as the layout list.
        /// </summary>
        private void LayoutSingleLine()
        {
            int lineX = 0;
            for (int index = 0; index < items.Count; index++)
            {
                TTFText itemText = items[index].Text;
                itemText.startLayout(lineX, int.MaxValue, int.MaxValue);
                lineX += itemText.getWidth();
            }
            layoutItems = items;
        }

        /// <summary>
        /// Lists the laid-out items; it needs a prior startLayout.
        /// </summary>
        public override string ToString()
        {
            string result = "[";
            for (int index = 0; index < layoutItems.Count; index++)
            {
                result += layoutItems[index].ToString();
                if (index != layoutItems.Count - 1)
                {
                    result += ", ";
                }
            }
            return result + "]";
        }

        /// <summary> An item that is rendered within a Block.</summary>
        private class LineItem
        {
            internal TTFText Text;

            /// <summary>
            /// X and Y are relative to the block's content origin as set by startLayout;
            /// DrawContent adds the margins and the draw position.
            /// </summary>
            internal int X;

            internal int Y;

            /// <summary>
            /// Source line number from Initialize, replaced by the output line number during
            /// wrapped layout.
            /// </summary>
            internal int LineNumber;

            internal LineItem(int lineNumber, TTFText text)
            {
                LineNumber = lineNumber;
                Text = text;
            }

            public string ToString3()
            {
                return "(lineNo=" + LineNumber + ", x=" + X + ", y=" + Y + ", text=" + Text + ")";
            }
        }
    }
}
