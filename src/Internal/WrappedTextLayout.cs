/*
 * Breaks text into runs and lays them out one line at a time, with wrapping at spaces, truncation
 * with "..." and optional reordering by embedding level. It also holds the helpers around that
 * layout: font name and style parsing, GDI+ text measurement, conversion of a rendered string into
 * a trimmed alpha map, and a tail-and-shape drawing helper that can be placed as a draw layer. A
 * WrappedTextLayout built from a TextState fills a shared run list and, when the state reports
 * combining content, a level per run and mirrored brackets. Each startLayout call fixes the end of
 * its line, measures it and reorders its runs in place. getNextLine then uses that end to build
 * the next line's layout over the same runs and levels, so the calls must alternate startLayout,
 * getNextLine and startLayout again.
 */
using System;
using System.Collections.Generic;

namespace ChartDirector.Internal
{
    //
    // A line of text runs that can be wrapped, truncated and reordered for right-to-left text
    //
    internal class WrappedTextLayout : TTFText
    {
        // Color value meaning no background or no underline
        private const int Transparent = -16777216;

        // Underline color value meaning the color of the text characters
        private const int TextColor = -1;

        // Pairs of characters that are swapped in right-to-left runs
        private const string MirroredChars = "()<>[]{}«»‹›≤≥";

        /// <summary>
        /// Supplies fonts while runs are built, and is the surface draw() paints on; drawOn can be
        /// given another one.
        /// </summary>
        private DrawArea drawArea;
        /// <summary>
        /// One list shared by every line layout created through getNextLine; startLayout reorders
        /// it in place and truncation rewrites run text, so all lines see those changes.
        /// </summary>
        private List<TextRun> runs;
        /// <summary>
        /// One entry per position in runs, computed once before any layout; null when no reordering
        /// or mirroring is wanted.
        /// </summary>
        private int[] levels;
        /// <summary>
        /// Together with endIndex this is the half-open range [startIndex, endIndex) of runs on
        /// this line; endIndex is only valid after startLayout.
        /// </summary>
        private int startIndex;
        private int endIndex;
        /// <summary>
        /// These five metrics are reset and recomputed by each startLayout call and stay zero on a
        /// new line object until then.
        /// </summary>
        private int width;
        private int height;
        private int ascender;
        private int descender;
        private int lineDistance;
        /// <summary>
        /// When true the whole text is treated as one line and runs are stacked along Y instead of
        /// X.
        /// </summary>
        private bool isVertical;
        /// <summary>
        /// Only the first line object can have this set; layouts made by getNextLine always pass
        /// false.
        /// </summary>
        private bool fitLastLine;

        // Overrides getWidth/getHeight/getLineDistance/getAscender/getDescender
        public override int getWidth()
        {
            return width;
        }
        public override int getHeight()
        {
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

        /// <summary>
        /// Builds all runs up front; levels and mirroring are done once here so later lines only
        /// reorder positions.
        /// </summary>
        internal WrappedTextLayout(DrawArea drawArea, TextState state, Level baseLevel, bool isVertical,
            bool fitLastLine)
        {
            this.drawArea = drawArea;
            buildRuns(state);
            // Without combining content levels stays null, and startLayout and drawOn then keep
            // the runs in input order.
            if (state.hasCombining)
            {
                resolveLevels(baseLevel);
                mirrorBrackets();
            }
            else
                levels = null;
            startIndex = 0;
            this.isVertical = isVertical;
            this.fitLastLine = fitLastLine;
        }

        /// <summary>
        /// Used by getNextLine: shares the run list and levels of the previous line and starts
        /// after its trailing spaces.
        /// </summary>
        private WrappedTextLayout(DrawArea drawArea, List<TextRun> runs, int[] levels, int startIndex,
            bool isVertical)
        {
            this.drawArea = drawArea;
            this.runs = runs;
            this.levels = levels;
            this.startIndex = startIndex;
            this.isVertical = isVertical;
            this.fitLastLine = false;
        }

        //
        // Split the text into runs
        //
        private void buildRuns(TextState state)
        {
            // Each token becomes one run; a pending advance is flushed first, so an empty
            // positioning run always comes before the token it belongs to.
            runs = new List<TextRun>();
            string token;
            while ((token = state.NextToken()) != null)
            {
                flushAdvance(state);
                addRun(state, token);
            }
            // Catches an advance left after the last token, so trailing movement is not lost.
            flushAdvance(state);
        }

        //
        // Add an empty run for any pending advance
        //
        private void flushAdvance(TextState state)
        {
            // Advances are cleared after use, so each one produces at most one empty run.
            if ((state.advance > 0) || (state.advanceTo > 0))
            {
                // The run has null text and takes the advance values in the positions addRun uses
                // for the offsets.
                runs.Add(new TextRun(null, state.GetFont(drawArea), state.layer, state.color, state.bgColor,
                    state.underline, state.advance, state.advanceTo));
                state.advance = 0;
                state.advanceTo = 0;
            }
        }

        private void addRun(TextState state, string text)
        {
            // Captures the current font, layer, colors, underline and offsets of the state, so
            // later style changes in the state do not affect this run.
            runs.Add(new TextRun(text, state.GetFont(drawArea), state.layer, state.color, state.bgColor,
                state.underline, state.xOffset, state.yOffset));
        }

        //
        // Compute the embedding level of every run
        //
        private void resolveLevels(Level baseLevel)
        {
            // Works on a per-run type array in several left-to-right passes, then maps the final
            // types to numeric levels stored in the levels field.
            Level[] types = new Level[runs.Count];
            for (int i = 0; i < runs.Count; ++i)
                types[i] = runs[i].GetGlyphShape();

            // Determine the base direction from the first strong run
            if ((baseLevel != Level.Level1) && (baseLevel != Level.Level2))
            {
                // With no explicit base, the first run of type Level1, Level2 or Level3 decides
                // it: Level1 stays Level1 and the other two give Level2.
                for (int i = 0; i < types.Length; ++i)
                {
                    Level type = types[i];
                    if ((type == Level.Level1) || (type == Level.Level2) || (type == Level.Level3))
                    {
                        baseLevel = (type == Level.Level1) ? type : Level.Level2;
                        break;
                    }
                }
                // If no such run exists, or the loop did not change it, the base falls back to
                // Level1.
                if (baseLevel != Level.Level2)
                    baseLevel = Level.Level1;
            }

            // Runs of this type take the type of the preceding run
            if ((types.Length != 0) && (types[0] == Level.Level4))
                types[0] = baseLevel;
            // Because the pass runs forwards, a chain of Level4 runs all copy the type just before
            // the chain, for example [Level2, Level4, Level4] becomes three Level2.
            for (int i = 1; i < types.Length; ++i)
            {
                if (types[i] == Level.Level4)
                    types[i] = types[i - 1];
            }

            // A Level5 run searches back for the nearest Level5, Level2, Level1 or Level3; only
            // when that is Level3 does it turn into Level6. Runs already turned into Level6 are
            // skipped by the search.
            for (int i = 1; i < types.Length; ++i)
            {
                if (types[i] == Level.Level5)
                {
                    for (int j = i - 1; j >= 0; --j)
                    {
                        Level type = types[j];
                        if ((type == Level.Level5) || (type == Level.Level2) || (type == Level.Level1) ||
                            (type == Level.Level3))
                        {
                            if (type == Level.Level3)
                                types[i] = Level.Level6;
                            break;
                        }
                    }
                }
            }

            // Level3 has served its purpose for the Level5 pass above and from here on counts as
            // Level2.
            for (int i = 0; i < types.Length; ++i)
            {
                if (types[i] == Level.Level3)
                    types[i] = Level.Level2;
            }

            // Separators between two numbers of the same type take that type
            for (int i = 1; i < types.Length - 1; ++i)
            {
                // Only interior runs are checked, so the first and last runs never change in this
                // pass and both neighbours always exist.
                Level type = types[i];
                if (type == Level.Level7)
                {
                    if ((types[i - 1] == Level.Level5) && (types[i + 1] == Level.Level5))
                        types[i] = Level.Level5;
                }
                else if (type == Level.Level9)
                {
                    // A Level9 run joins its neighbours only if both have the same type and that
                    // type is Level5 or Level6.
                    type = types[i - 1];
                    if ((type == types[i + 1]) && ((type == Level.Level5) || (type == Level.Level6)))
                        types[i] = type;
                }
            }

            // Sequences adjacent to a number become part of the number
            for (int i = 0; i < types.Length; ++i)
            {
                // A whole sequence of Level8 runs becomes Level5 if the run before or after the
                // sequence is Level5; otherwise the sequence is left for the next pass.
                if (types[i] == Level.Level8)
                {
                    int end = i + 1;
                    while ((end < types.Length) && (types[end] == Level.Level8))
                        ++end;
                    if (((i > 0) && (types[i - 1] == Level.Level5)) ||
                        ((end < types.Length) && (types[end] == Level.Level5)))
                    {
                        while (i < end)
                            types[i++] = Level.Level5;
                    }
                    // Skips to the end of the sequence; the loop increment then also steps over
                    // the run at end, which cannot be Level8.
                    i = end;
                }
            }

            // Any Level7, Level8 or Level9 that no rule above absorbed becomes the neutral type
            // Level0.
            for (int i = 0; i < types.Length; ++i)
            {
                Level type = types[i];
                if ((type == Level.Level7) || (type == Level.Level8) || (type == Level.Level9))
                    types[i] = Level.Level0;
            }

            // A Level5 run whose nearest preceding Level1 or Level2 run is Level1, or with none
            // before it when the base is Level1, becomes Level1.
            for (int i = 0; i < types.Length; ++i)
            {
                if (types[i] == Level.Level5)
                {
                    Level strong = baseLevel;
                    for (int j = i - 1; j >= 0; --j)
                    {
                        Level type = types[j];
                        if ((type == Level.Level1) || (type == Level.Level2))
                        {
                            strong = type;
                            break;
                        }
                    }
                    if (strong == Level.Level1)
                        types[i] = Level.Level1;
                }
            }

            // Neutral sequences take the direction of their neighbours if both agree
            for (int i = 0; i < types.Length; ++i)
            {
                // For example [Level2, Level0, Level0, Level5] gives before Level2 and after
                // Level2, since Level5 counts as Level2 here, so both neutrals become Level2; with
                // disagreeing sides they take the base.
                if (types[i] == Level.Level0)
                {
                    int end = i + 1;
                    while ((end < types.Length) && (types[end] == Level.Level0))
                        ++end;
                    // At either end of the text the base stands in for the missing neighbour.
                    Level before = (i > 0) ? types[i - 1] : baseLevel;
                    Level after = (end < types.Length) ? types[end] : baseLevel;
                    if ((before == Level.Level5) || (before == Level.Level6))
                        before = Level.Level2;
                    if ((after == Level.Level5) || (after == Level.Level6))
                        after = Level.Level2;
                    if (before != after)
                        before = baseLevel;
                    while (i < end)
                        types[i++] = before;
                }
            }

            // Level2 maps to level 1, Level5 and Level6 to level 2, and everything else to 0 under
            // a Level1 base or 2 otherwise; only level 1 is odd.
            levels = new int[types.Length];
            int defaultLevel = (baseLevel == Level.Level1) ? 0 : 2;
            for (int i = 0; i < levels.Length; ++i)
            {
                Level type = types[i];
                if (type == Level.Level2)
                    levels[i] = 1;
                else if ((type == Level.Level6) || (type == Level.Level5))
                    levels[i] = 2;
                else
                    levels[i] = defaultLevel;
            }
        }

        //
        // Swap brackets and similar characters in odd level runs
        //
        private void mirrorBrackets()
        {
            // Runs here are still in input order, so levels[i] still belongs to runs[i]; this must
            // run before any startLayout reorders the list.
            for (int i = 0; i < runs.Count; ++i)
            {
                if (levels[i] % 2 == 1)
                {
                    TextRun run = runs[i];
                    string text = run.Text;
                    if ((text != null) && (text.Length == 1))
                    {
                        // Characters are stored in pairs, so pos ^ 1 gives the partner: '(' at 0
                        // maps to 1, ')', and '»' at 9 maps to 8, '«'. Only single-character runs
                        // are changed.
                        int pos = MirroredChars.IndexOf(text[0]);
                        if ((pos != -1) && (MirroredChars[pos] == text[0]))
                            run.SetText(MirroredChars.Substring(pos ^ 1, 1));
                    }
                }
            }
        }

        //
        // Find the end of the runs that fit within the width, optionally truncating the line with
        // an ellipsis
        //
        private int findLineEnd(int startOffset, int maxWidth, bool truncate)
        {
            // Vertical text is never wrapped or truncated; every remaining run goes on this line.
            if (isVertical)
                return runs.Count;

            double currentX = 0;
            // lastBreak is the first space of the most recent group of spaces, and afterSpace is
            // the index just after the most recent space.
            int lastBreak = 0;
            int afterSpace = 0;
            for (int i = startIndex; i < runs.Count; ++i)
            {
                TextRun run = runs[i];
                if (isEmptySpace(run.Text))
                {
                    // Consecutive spaces keep lastBreak at the first of them: with spaces at 1 and
                    // 2, lastBreak stays 1 while afterSpace moves to 3.
                    if (afterSpace != i)
                        lastBreak = i;
                    afterSpace = i + 1;
                }

                // Runs are placed end to end from currentX so that Right gives the line width so
                // far, measured against maxWidth minus the offset.
                run.PositionAt(startOffset, currentX, 0);
                currentX = run.Right;
                // Example with widths 10, 5, 10, 5, 10 for "ab", " ", "cd", " ", "ef" and maxWidth
                // 30: the fifth run reaches 40, lastBreak is 3, so the line ends before the second
                // space.
                if (currentX > maxWidth - startOffset)
                {
                    if (truncate)
                    {
                        // Walks back from the overflowing run, replacing its text with "..." and
                        // keeping its X, until the ellipsis fits; the replaced text stays in the
                        // shared run list.
                        for (int j = i; j > startIndex; --j)
                        {
                            TextRun last = runs[j];
                            last.SetText("...");
                            // If the ellipsis has no glyph in that run's font, the line ends
                            // before that run.
                            if (last.CurrentGlyph == null)
                                return j;
                            last.PositionAt(startOffset, last.X, 0);
                            if (Math.Floor(last.Right) <= maxWidth - startOffset)
                                return j + 1;
                        }
                        // When no ellipsis fits after the first run, the line still holds that
                        // first run so layout always moves forward.
                        return startIndex + 1;
                    }

                    // With a start offset above zero, lastBreak is returned even when it is not
                    // past startIndex, so no run is forced onto the indented line.
                    if ((lastBreak > startIndex) || (startOffset > 0))
                        return lastBreak;
                    // A space at startIndex itself does not set a usable lastBreak, so the line
                    // ends just after it.
                    if (afterSpace > startIndex)
                        return afterSpace;
                    // With no space at all the line breaks before the overflowing run, but holds
                    // at least one run.
                    return Math.Max(i, startIndex + 1);
                }
            }
            // Everything from startIndex fits.
            return runs.Count;
        }

        //
        // Skip the space runs starting from the given index
        //
        private int skipSpaces(int index)
        {
            // Returns runs.Count when only spaces remain, which getNextLine uses to detect the end
            // of the text.
            for (int i = index; i < runs.Count; ++i)
            {
                if (!isEmptySpace(runs[i].Text))
                    return i;
            }
            return runs.Count;
        }

        // Overrides startLayout/getNextLine/draw/drawOn
        internal override bool startLayout(int startOffset, int maxWidth, int extraLines)
        {
            // Reset the size to zero
            width = 0;
            // Clears metrics from any earlier layout of this line, since the Math.Max updates
            // below start from these values.
            height = 0;
            lineDistance = 0;
            ascender = 0;
            descender = 0;

            // Find the runs that fit on this line. The last line is truncated if necessary.
            endIndex = findLineEnd(startOffset, maxWidth, extraLines <= 1);

            // Compute the coordinates and layout the text
            double currentX = 0;
            double currentY = 0;
            // Sentinels for the glyph bounding box; a line whose runs all lack glyphs and skip
            // both branches keeps them.
            int maxX = -32000;
            int minX = 32000;
            int maxY = -32000;
            int minY = 32000;
            // Takes the largest run.Width on the line; it is added to the ascender to get
            // lineDistance.
            int maxHalfLeading = 0;
            for (int i = startIndex; i < endIndex; ++i)
            {
                TextRun run = runs[i];
                run.PositionAt(startOffset, currentX, currentY);

                if (!isVertical)
                    currentX = run.Right;
                else
                    currentY = run.Bottom;

                // The line ascender and descender are the largest run.Left and run.Top over the
                // line.
                ascender = Math.Max(run.Left, ascender);
                descender = Math.Max(run.Top, descender);
                maxHalfLeading = Math.Max(run.Width, maxHalfLeading);

                // The glyph box is X plus ColorIndex to that plus Outline across, and Y plus
                // Alignment down to that minus Shadow; runs without a glyph only add their end
                // point.
                if (run.CurrentGlyph != null)
                {
                    maxX = Math.Max(maxX, (int)run.X + run.CurrentGlyph.ColorIndex + run.CurrentGlyph.Outline);
                    minX = Math.Min(minX, (int)run.X + run.CurrentGlyph.ColorIndex);
                    maxY = Math.Max(maxY, (int)run.Y + run.CurrentGlyph.Alignment);
                    minY = Math.Min(minY, (int)run.Y + run.CurrentGlyph.Alignment - run.CurrentGlyph.Shadow);
                }
                else if (isVertical)
                {
                    maxY = Math.Max(maxY, (int)Math.Floor(run.Bottom));
                    minY = Math.Min(minY, (int)Math.Ceiling(run.Bottom));
                }
                else
                {
                    maxX = Math.Max(maxX, (int)Math.Floor(run.Right));
                    minX = Math.Min(minX, (int)Math.Ceiling(run.Right));
                }
            }

            // Font metrics are used unless this is the first line object with fitLastLine set and
            // nothing but spaces follows it; that last line is sized to its ink instead.
            if (!fitLastLine || (skipSpaces(endIndex) < runs.Count))
            {
                // The line height is determined by the font metrics, so that the lines are stacked
                // evenly.
                maxY = ascender;
                // Setting maxY to the ascender means the shift at the end puts every line's
                // baseline at the same distance from its top.
                minY = -descender;
                if (!isVertical)
                {
                    // Horizontal line: for example ascender 12, descender 4 and largest run.Width
                    // 3 give height 16 and lineDistance 15.
                    width = (int)MathUtil.Round(currentX);
                    height = ascender + descender;
                    lineDistance = ascender + maxHalfLeading;
                }
                else
                {
                    // Vertical text takes its width from the glyph box and its height from the
                    // stacked run positions; ascender is whatever of the height is not descender.
                    width = maxX - minX;
                    height = -(int)MathUtil.Round(currentY);
                    ascender = height - descender;
                    lineDistance = ascender + maxHalfLeading;
                }
            }
            else
            {
                // The last line is determined by the extremities of the text.
                width = maxX - minX;
                // Tight fit example: maxY 10 and minY -3 give height 13, all of it counted as
                // ascender.
                height = maxY - minY;
                lineDistance = height;
                ascender = height;
                descender = 0;
            }

            // Reorder the runs according to their levels
            if ((levels != null) && (endIndex > startIndex))
            {
                // The reversal span is bounded by the highest and lowest level on this line only.
                int maxLevel = -int.MaxValue;
                int minLevel = int.MaxValue;
                for (int i = startIndex; i < endIndex; ++i)
                {
                    int runLevel = levels[i];
                    if (runLevel > maxLevel)
                        maxLevel = runLevel;
                    if (runLevel < minLevel)
                        minLevel = runLevel;
                }

                // From the highest level down to one above the lowest, each maximal range with
                // level at or above the current one is reversed. Example levels [0,1,1,2,0] on A B
                // C D E: level 2 reverses D alone, then level 1 reverses B C D, giving A D C B E.
                for (int level = maxLevel; level > minLevel; --level)
                {
                    for (int i = startIndex; i < endIndex; ++i)
                    {
                        if (levels[i] >= level)
                        {
                            int end = i + 1;
                            while ((end < endIndex) && (levels[end] >= level))
                                ++end;
                            // levels is not permuted with the runs; every range at a lower level
                            // contains whole any range already reversed at a higher level, so the
                            // ranges found stay correct.
                            runs.Reverse(i, end - i);
                            i = end;
                        }
                    }
                }

                // An odd lowest level reverses the whole line once more, so it reads from the far
                // end.
                if (minLevel % 2 != 0)
                    runs.Reverse(startIndex, endIndex - startIndex);

                // Recompute the positions of the reordered runs
                if ((minLevel % 2 != 0) || (maxLevel > minLevel))
                {
                    // Each run keeps the extent it had before the move and runs are packed from
                    // zero in their new order; X alone is rewritten.
                    if (!isVertical)
                    {
                        double pos = 0;
                        for (int i = startIndex; i < endIndex; ++i)
                        {
                            TextRun run = runs[i];
                            double size = run.Right - run.X;
                            run.X = pos;
                            pos += size;
                        }
                    }
                    else
                    {
                        double pos = 0;
                        for (int i = startIndex; i < endIndex; ++i)
                        {
                            TextRun run = runs[i];
                            double size = run.Bottom - run.Y;
                            run.Y = pos;
                            pos += size;
                        }
                    }
                }
            }

            // Make the coordinates relative to the top of the line
            for (int i = startIndex; i < endIndex; ++i)
                runs[i].Y -= maxY;

            // Returns true if there is more text for the next line
            return (endIndex < runs.Count) && (extraLines <= 1);
        }

        /// <summary>
        /// Relies on endIndex from startLayout; calling it first would start from a stale or zero
        /// end.
        /// </summary>
        internal override TTFText getNextLine()
        {
            // Spaces at the break are dropped, so the next line never starts with blanks.
            int nextPos = skipSpaces(endIndex);
            if (nextPos >= runs.Count)
                return null;

            // The new line shares runs and levels and has zero metrics until its own startLayout
            // is called.
            return new WrappedTextLayout(drawArea, runs, levels, nextPos, isVertical);
        }

        private bool isEmptySpace(string s)
        {
            // Accepts only single-character runs that are a space, a tab or in the
            // MathUtil.IsBetween range from 8192 to 8203.
            char ch = s[0];
            return (s.Length == 1) && ((ch == ' ') || (ch == '\t') || MathUtil.IsBetween(8192, ch, 8203));
        }

        public override void draw(int x, int y, int color, int alignment)
        {
            // Draws on the DrawArea that supplied the fonts at construction.
            drawOn(drawArea, x, y, color, alignment);
        }

        internal override void drawOn(DrawArea drawArea, int x, int y, int color, int alignment)
        {
            // Do nothing for an empty line
            if (startIndex >= endIndex)
                return;

            // The color passed in is converted once; it is used for glyphs and for underlines set
            // to TextColor.
            color = drawArea.getARGBColor(color);

            // Move the alignment point to the top left corner
            x -= DrawArea.AlignOffsetX(width, alignment);
            y -= DrawArea.AlignOffsetY(height, alignment);

            // Draw all of the backgrounds first
            for (int j = startIndex; j < endIndex; ++j)
            {
                TextRun run = runs[j];
                // Backgrounds are filled before any glyphs so the text is never covered; runs
                // marked Transparent get none.
                if (run.PaddingRight != Transparent)
                {
                    int rectX1 = x + (int)MathUtil.Round(run.X);
                    // For vertical text each background starts at the run's own position;
                    // horizontal backgrounds all start at the line top.
                    int rectY1 = isVertical ? (y - (int)MathUtil.Round(run.Y) + run.Left) : y;
                    int rectX2 = x + (int)MathUtil.Round(run.Right) - 1;
                    // The bottom edge is the descender below the run's shifted Y, minus one so
                    // adjacent lines do not overlap.
                    int rectY2 = y - (int)MathUtil.Round(run.Y) + descender - 1;
                    drawArea.rect(rectX1, rectY1, rectX2, rectY2, run.PaddingRight, run.PaddingRight);
                }
            }

            // Draw all the characters
            drawArea.RemapTextRunColors(runs, startIndex, endIndex, x, y, color);

            // Draw underline segments. Adjacent segments of the same color and width are joined
            // and drawn together, so the lines look more continuous.
            int lastColor = Transparent;
            // px1 to px2 is the pending underline segment; lastColor equal to Transparent means
            // nothing is pending yet.
            int px1 = 0;
            int px2 = 0;
            int lastY = 0;
            int lastUnderlineWidth = 0;
            for (int k = startIndex; k < endIndex; ++k)
            {
                TextRun run = runs[k];

                // TextColor means it should use the color of the text characters
                int underlineColor = (run.PaddingLeft == TextColor) ? color : run.PaddingLeft;

                // Draw the underline
                if (run.PaddingTop > 0)
                {
                    // The segment spans from X to Right minus one, the same columns as the run
                    // background.
                    int charStartX = x + (int)MathUtil.Round(run.X);
                    int charEndX = x + (int)MathUtil.Round(run.Right) - 1;
                    // Example: height 16, descender 4 and underline width 2 put the line at y + 16
                    // - 4 + 1 + 1, that is y + 14.
                    int charStartY = y + height - descender + 1 + run.PaddingTop / 2;

                    // Runs touching at x 10..19 and 20..29 with the same color, y and width become
                    // one segment from 10 to 29.
                    if ((underlineColor == lastColor) && (charStartX == (px2 + 1)) && (charStartY == lastY) &&
                            (run.PaddingTop == lastUnderlineWidth))
                    {
                        // should aggregate with last drawing operation
                        px2 = charEndX;
                    }
                    else
                    {
                        // output the last drawing operation first
                        if (lastColor != Transparent)
                            drawArea.line((double)px1, (double)lastY, (double)px2, (double)lastY, lastColor,
                                lastUnderlineWidth);

                        // A new segment starts after the pending one has been drawn.
                        px1 = charStartX;
                        px2 = charEndX;
                        lastY = charStartY;

                        // Take note of this drawing operation for potential aggregation
                        lastColor = underlineColor;
                        lastUnderlineWidth = run.PaddingTop;
                    }
                }
            }

            // output the last drawing operation if necessary
            if (lastColor != Transparent)
                drawArea.line((double)px1, (double)lastY, (double)px2, (double)lastY, lastColor,
                    lastUnderlineWidth);
        }

        /// <summary>
        /// Debug text of only this line's runs, in their current order after any reordering; runs
        /// with null text add nothing.
        /// </summary>
        public override string ToString()
        {
            string recompose = "\"";
            for (int i = startIndex; i < endIndex; ++i)
                recompose += runs[i].Text;
            recompose += "\"";
            return recompose;
        }
    }

    //
    // Font name and style string
    //
    internal class FontStyleSpec
    {
        /// <summary>
        /// Name with any " Bold", " Italic" and "|size" parts removed by the constructor.
        /// </summary>
        internal string FontName;
        /// <summary>
        /// Bit 1 is bold and bit 2 is italic, matching what ToString writes back.
        /// </summary>
        internal int styleFlags;
        internal int fontSize;

        /// <summary>
        /// The style passed in is kept and only gains bits from the name; a size after "|" replaces
        /// the size passed in.
        /// </summary>
        internal FontStyleSpec(string name, int size, int style)
        {
            this.fontSize = size;
            this.styleFlags = style;

            //
            // Font style can be post-fixed to the font name
            //
            while (true)
            {
                // Suffixes are matched without case at the very end and stripped repeatedly, so
                // "Arial Bold Italic" gives "Arial" with bits 1 and 2. Suffixes must come after
                // the size part: "Arial|12 Bold" gives bold, then size 12 and name "Arial".
                if ((name.Length > 5) && (string.Compare(name, name.Length - 5, " Bold", 0, 5, true) == 0))
                {
                    name = name.Substring(0, name.Length - 5).Trim();
                    this.styleFlags = this.styleFlags | 1;
                }
                else if ((name.Length > 7) && (string.Compare(name, name.Length - 7, " Italic", 0, 7, true) == 0))
                {
                    name = name.Substring(0, name.Length - 7).Trim();
                    this.styleFlags = this.styleFlags | 2;
                }
                else
                    break;
            }

            // Extract the font size
            int sepPos = name.IndexOf('|');
            // Without "|" the size argument stays in effect.
            if (sepPos != -1)
            {
                this.fontSize = MathUtil.ParseLeadingInt(name.Substring(sepPos + 1), 0);
                name = name.Substring(0, sepPos).Trim();
            }

            this.FontName = name;
        }

        /// <summary>
        /// Style bits are ORed in, so this can add bold or italic but never clear them.
        /// </summary>
        internal virtual void SetNameAndStyle(string name, int style)
        {
            FontName = name;
            styleFlags = styleFlags | style;
        }

        public override string ToString()
        {
            // Writes " Bold" before " Italic", the form the constructor parses back: "Arial" with
            // bits 3 gives "Arial Bold Italic".
            string s = FontName;
            if ((styleFlags & 1) != 0)
                s = s + " Bold";

            if ((styleFlags & 2) != 0)
                s = s + " Italic";

            return s;
        }
    }

    //
    // Text measurement functions
    //
    internal class TextMeasure
    {
        /// <summary>
        /// Shared by measurement and glyph drawing; MeasureTextGdi works on a clone so the shared
        /// instance never gets character ranges set on it.
        /// </summary>
        internal static System.Drawing.StringFormat TextFormat =
            new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.FitBlackBox);

        //
        // Get the bounds of a string.
        //
        internal static System.Drawing.RectangleF MeasureText(System.Drawing.Font font, string text,
            System.Drawing.Text.TextRenderingHint textRenderingHint)
        {
            // Both branches end in MeasureTextGdi.
            if (!FontCache.aah)
                return TextMeasure.MeasureTextGdi(font, text, textRenderingHint);
            else
                return TextMeasure.MeasureTextDefault(font, text, textRenderingHint);
        }

        //
        // Get the bounds of a string using the character ranges measured on a 96 dpi bitmap.
        //
        internal static System.Drawing.RectangleF MeasureTextGdi(System.Drawing.Font font, string text,
            System.Drawing.Text.TextRenderingHint textRenderingHint)
        {
            // A 1x1 bitmap at 96 dpi only serves to get a Graphics with a fixed resolution for
            // measuring.
            System.Drawing.Bitmap tmpBmp = new System.Drawing.Bitmap(1, 1);
            tmpBmp.SetResolution(96, 96);
            System.Drawing.Graphics tmpGfx = System.Drawing.Graphics.FromImage(tmpBmp);
            tmpGfx.TextRenderingHint = textRenderingHint;

            // Only the range of the original text is measured.
            string str = text + "0\n";
            // Cloned because SetMeasurableCharacterRanges changes the format.
            System.Drawing.StringFormat sf = (System.Drawing.StringFormat)TextFormat.Clone();
            sf.SetMeasurableCharacterRanges(new System.Drawing.CharacterRange[] { new
                    System.Drawing.CharacterRange(0, text.Length) });

            // The 10000 by 10000 layout box is large enough that one line of text is not wrapped,
            // and the single range gives a single region.
            System.Drawing.RectangleF r =
                    tmpGfx.MeasureCharacterRanges(str, font, new System.Drawing.RectangleF(0, 0, 10000, 10000),
                    sf)[0].GetBounds(tmpGfx);

            sf.Dispose();
            tmpGfx.Dispose();
            tmpBmp.Dispose();
            return r;
        }

        private static System.Drawing.RectangleF MeasureTextDefault(System.Drawing.Font font, string text,
            System.Drawing.Text.TextRenderingHint textRenderingHint)
        {
            return TextMeasure.MeasureTextGdi(font, text, textRenderingHint);
        }

        //
        // Compute the width of a string more accurately by measuring it at a large size.
        //
        internal static double MeasureTextWidth(System.Drawing.Font font, string text,
            System.Drawing.Text.TextRenderingHint textRenderingHint)
        {
            // Creates a font that is 72 pixel high. This results in a more accurate proportional
            // text width.
            using (System.Drawing.Font dFont = new System.Drawing.Font(font.FontFamily, 72f,
                font.Style, System.Drawing.GraphicsUnit.Pixel))
            {
                // Measures a 72 pixel copy of the font, then scales to the real size: a width of
                // 300 at 72 for a font of size 12 gives 300 * 12 / 72 = 50.
                System.Drawing.RectangleF r = TextMeasure.MeasureText(dFont, text, textRenderingHint);

                // Scale the result proportionally
                return r.Width * font.Size / 72f;
            }
        }
    }

    //
    // The glyph bitmap of a string, stored as an alpha map.
    //
    internal class GlyphBitmap : TextFontInfo
    {
        /// <summary>
        /// Reused for each BMP encoding of this glyph; Seek rewinds it without shrinking it.
        /// </summary>
        private System.IO.MemoryStream bmpStream = new System.IO.MemoryStream();
        private BmpDecoder bmpDecoder = new BmpDecoder();

        /// <summary>
        /// Measures the string, renders it white on black into a bitmap of Outline by Shadow
        /// pixels, reads the pixels as an alpha map, and trims empty edges, adjusting the offsets
        /// to match.
        /// </summary>
        internal GlyphBitmap(System.Drawing.Font font, string text, int penSize, int extraX, int ascender,
            int textRenderingHint)
        {
            FontFace = font;

            // Rendering modes are mapped once so measuring and drawing use the same hint.
            System.Drawing.Text.TextRenderingHint hint = ToTextRenderingHint(textRenderingHint);

            // The ideal width is the same as the string width
            System.Drawing.RectangleF r = TextMeasure.MeasureText(font, text, hint);
            // Starts as the measured width; may be replaced by the more accurate width below.
            FontSize = r.Width;

            Offset = -ascender;
            // The left offset starts at 0, or at minus the pen size when FontCache.aah is off;
            // CondenseGlyph later adds the trimmed columns.
            ColorIndex = FontCache.aah ? 0 : -penSize;
            Alignment = extraX + (int)MathUtil.Round((double)r.Y);
            // Bitmap width is the measured right edge plus a margin of at least extraX / 2: r.X
            // 1.2, width 20 and extraX 4 give 1.2 + 20 + 2, rounded to 23.
            Outline = (int)MathUtil.Round((double)(r.X + r.Width + Math.Max(r.X, (float)(extraX / 2))));
            // Bitmap height is the measured bottom plus at least one row: r.Y 0.4 and height 15
            // round to 15, and extraX 4 adds max(1, 0), so 16.
            Shadow = (int)MathUtil.Round((double)(r.Y + r.Height)) + Math.Max(1, extraX / 8);

            if (FontCache.aai)
            {
                // Use the more accurate string width, and shift the start position by half of the
                // difference.
                FontSize = TextMeasure.MeasureTextWidth(font, text, hint);
                // Scale holds half of the gap between the accurate and measured widths.
                Scale = (FontSize - r.Width) / 2d;
            }

            // Build the bitmap
            Image = null;
            // Image stays null unless CondenseGlyph finds ink; the empty-glyph reset below depends
            // on that.
            Flags = textRenderingHint;
            // GDI+ cannot create a bitmap with a zero or negative side, so empty measurements skip
            // drawing altogether.
            if (Outline > 0 && Shadow > 0)
            {
                System.Drawing.Bitmap tmpBmp = new System.Drawing.Bitmap(Outline, Shadow);
                tmpBmp.SetResolution(96, 96);

                // Create a GDI+ graphics of the image
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(tmpBmp);

                // Set the rendering hints
                graphics.TextRenderingHint = hint;
                // White text on black makes each channel value the coverage of that pixel.
                graphics.Clear(System.Drawing.Color.Black);

                // Make the text "thinner" by setting the contrast to zero.
                graphics.TextContrast = 0;

                // Draw the string onto the image
                System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                // Drawn with the same shared format as used for measuring, so the ink lands where
                // the measured box predicts.
                graphics.DrawString(text + "\n", font, brush, 0, 0, TextMeasure.TextFormat);

                // Convert the image to an alpha map, first by decoding it as a BMP, and otherwise
                // pixel by pixel.
                byte[] glyph = ReadAlphaMapFromBmp(tmpBmp, graphics.TextRenderingHint);
                // The per-pixel reader is the fallback when the BMP decoder rejects the data.
                if (glyph == null)
                    glyph = ReadAlphaMapFromPixels(tmpBmp, graphics.TextRenderingHint);

                // Condense the alpha map by removing all the zero columns and rows from the edges.
                CondenseGlyph(glyph);

                // Dispose all the resources
                brush.Dispose();
                graphics.Dispose();
                tmpBmp.Dispose();
            }

            // If nothing is drawn, the glyph is empty
            if (Image == null)
                Alignment = ColorIndex = Outline = Shadow = 0;
        }

        //
        // Convert a bitmap into the alpha map of a glyph by decoding it as a BMP.
        //
        private byte[] ReadAlphaMapFromBmp(System.Drawing.Bitmap bitmap,
            System.Drawing.Text.TextRenderingHint textRenderingHint)
        {
            // The bitmap is written as BMP into the reused stream and decoded from its buffer.
            bmpStream.Seek(0, System.IO.SeekOrigin.Begin);
            bitmap.Save(bmpStream, System.Drawing.Imaging.ImageFormat.Bmp);
            // Returning null sends the constructor to ReadAlphaMapFromPixels.
            if (!bmpDecoder.LoadBitmap(bmpStream.GetBuffer(), true))
                return null;

            // Get the picture dimensions
            int width = bmpDecoder.Width();
            int height = bmpDecoder.Height();
            int[] colorData = bmpDecoder.Pixels();

            // For ClearType font rendering, we need a 24-bit RGB alpha map.
            int colorDepth = (textRenderingHint == System.Drawing.Text.TextRenderingHint.ClearTypeGridFit) ? 3 : 1;

            // Rows are width * colorDepth bytes with no padding; CondenseGlyph derives the row
            // size and depth from this layout.
            byte[] result = new byte[width * height * colorDepth];

            for (int rowNum = 0; rowNum < height; ++rowNum)
            {
                // srcPtr walks decoder pixels and destPtr walks output bytes, so one pixel is one
                // or three bytes.
                int srcPtr = rowNum * width;
                int destPtr = srcPtr * colorDepth;

                for (int colNum = 0; colNum < width; ++colNum)
                {
                    if (colorDepth == 3)
                    {
                        // Convert the 24-bit RGB to ClearType alpha map
                        int pixel = colorData[srcPtr];
                        // Bits 16-23, 8-15 and 0-7 of each packed pixel are stored in that order;
                        // other modes keep bits 0-7 only, the same component the per-pixel reader
                        // keeps.
                        result[destPtr] = (byte)(pixel >> 16);
                        result[destPtr + 1] = (byte)(pixel >> 8);
                        result[destPtr + 2] = (byte)pixel;
                    }
                    else
                    {
                        // Convert the 24-bit RGB image to an 8-bit alpha image
                        result[destPtr] = (byte)colorData[srcPtr];
                    }
                    ++srcPtr;
                    destPtr += colorDepth;
                }
            }

            return result;
        }

        //
        // Convert a bitmap into the alpha map of a glyph pixel by pixel.
        //
        private byte[] ReadAlphaMapFromPixels(System.Drawing.Bitmap bitmap,
            System.Drawing.Text.TextRenderingHint textRenderingHint)
        {
            // Get the picture dimensions
            int width = bitmap.Width;
            int height = bitmap.Height;

            // For ClearType font rendering, we need a 24-bit RGB alpha map.
            int colorDepth = (textRenderingHint == System.Drawing.Text.TextRenderingHint.ClearTypeGridFit) ? 3 : 1;

            byte[] result = new byte[width * height * colorDepth];

            for (int rowNum = 0; rowNum < height; ++rowNum)
            {
                // Same layout as ReadAlphaMapFromBmp, so CondenseGlyph handles both results alike;
                // each pixel read goes through GetPixel.
                int destPtr = rowNum * width * colorDepth;
                for (int colNum = 0; colNum < width; ++colNum)
                {
                    if (colorDepth == 3)
                    {
                        // Convert the 24-bit RGB to ClearType alpha map
                        System.Drawing.Color color = bitmap.GetPixel(colNum, rowNum);
                        result[destPtr] = color.R;
                        result[destPtr + 1] = color.G;
                        result[destPtr + 2] = color.B;
                    }
                    else
                    {
                        // Convert the 24-bit RGB image to an 8-bit alpha image
                        result[destPtr] = bitmap.GetPixel(colNum, rowNum).B;
                    }
                    destPtr += colorDepth;
                }
            }

            return result;
        }

        //
        // Map the rendering mode to a GDI+ text rendering hint. The values 4 and 5 both mean
        // ClearType.
        //
        private System.Drawing.Text.TextRenderingHint ToTextRenderingHint(int textRenderingHint)
        {
            // Modes 0, 2, 3 and any other value give single-bit rendering.
            if (textRenderingHint == 1)
                return System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            else if ((textRenderingHint == 4) || (textRenderingHint == 5))
                return System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            else
                return System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
        }

        //
        // Condense the alpha map by removing all the zero columns and rows from the edges. Then
        // assign the condensed glyph to Image.
        //
        private void CondenseGlyph(byte[] bitmap)
        {
            // Requires the unpadded layout of the readers: rowBytes is the row length in bytes and
            // colorDepth is 1 or 3 bytes per pixel.
            int length = bitmap.Length;
            int rowBytes = length / Shadow;
            int colorDepth = rowBytes / Outline;

            // Find the last non-zero byte
            int lastPos;
            // If no byte past the first is non-zero the method returns with Image still null, and
            // the constructor then zeroes the glyph metrics.
            for (lastPos = length - 1; (lastPos > 0) && (bitmap[lastPos] == 0); --lastPos) ;
            if (lastPos == 0)
                return;

            // Find the first non-zero byte
            int firstPos;
            // This search ends because a non-zero byte exists at lastPos.
            for (firstPos = 0; bitmap[firstPos] == 0; ++firstPos) ;
            int firstRow = firstPos / rowBytes;
            // Rows come from byte positions: with rows of 10 bytes, non-zero bytes at 23 and 26
            // give firstRow 2 and endRow 3.
            int endRow = lastPos / rowBytes + 1;

            // Find the first column of the bitmap that is not all zero
            int firstCol;
            for (firstCol = 0; firstCol < rowBytes; ++firstCol)
            {
                int pos;
                // Each column is scanned from the bottom row upward; pos stays non-negative only
                // if a non-zero byte is found.
                for (pos = firstCol + length - rowBytes; (pos >= 0) && (bitmap[pos] == 0); pos -= rowBytes) ;
                if (pos >= 0)
                    break;
            }

            // Find the last column of the bitmap that is not all zero
            int lastCol;
            for (lastCol = rowBytes - 1; lastCol >= 0; --lastCol)
            {
                int pos;
                for (pos = lastCol + length - rowBytes; (pos >= 0) && (bitmap[pos] == 0); pos -= rowBytes) ;
                if (pos >= 0)
                    break;
            }
            // Byte columns become pixel columns; with ClearType a byte column 7 is pixel 2.
            firstCol /= colorDepth;
            int endCol = lastCol / colorDepth + 1;

            // The trimmed rows and columns are moved into the offsets so the ink keeps its place
            // relative to the text origin.
            Alignment -= firstRow;
            Shadow = endRow - firstRow;
            ColorIndex += firstCol;
            int srcWidth = Outline;
            Outline = endCol - firstCol;
            int destRowBytes = Outline * colorDepth;
            // Continuing the example, columns 3 to 6 in one row give a 4 by 1 Image.
            Image = new byte[destRowBytes * Shadow];

            // Copy the glyph content
            for (int y = 0; y < Shadow; ++y)
            {
                // Source rows are the full original width, read from pixel firstCol of each kept
                // row.
                int srcPtr = ((y + firstRow) * srcWidth + firstCol) * colorDepth;
                int dstPtr = y * destRowBytes;
                for (int x = 0; x < destRowBytes; ++x)
                {
                    Image[dstPtr++] = bitmap[srcPtr++];
                }
            }
        }
    }

    //
    // A shape drawn at the end of a pointer line or tail, such as the box of a callout label.
    //
    internal class ArcLayout
    {
        /// <summary>
        /// Vertices are x, y pairs in tenths of a unit; null selects the defaults below.
        /// </summary>
        private int[] userShape;
        private int[] userAlternate;

        // The size of the layer
        private int layerLength;
        /// <summary>
        /// Both stay zero unless SetSize is called, and zero means CreateLayer uses baseSize and a
        /// computed length.
        /// </summary>
        private int layerSize;

        // The bounding box of the shape
        private int shapeMaxX;
        private int shapeMinX;
        private int shapeMaxY;
        private int shapeMinY;

        // The bounding box of the tail
        private int altMaxX;
        private int altMinX;
        private int altMaxY;
        private int altMinY;

        /// <summary>
        /// 8 matches the default shape; SetUserShape sets it to 1 for a user shape.
        /// </summary>
        private int baseSize = 8;
        private int scaledSize = 8;

        /// <summary>
        /// Bounds come from the default arrays, so CreateLayer and the drawing methods work with no
        /// setter called.
        /// </summary>
        internal ArcLayout()
        {
            ComputeShapeBounds();
            ComputeAlternateBounds();
        }

        internal virtual void SetUserShape(int[] shape)
        {
            // Fewer than five values means no user shape, and the default size of 8 returns.
            if (shape == null || shape.Length < 5)
            {
                userShape = null;
                SetBaseSize(8, 0);
                return;
            }
            else
            {
                userShape = MathUtil.CloneArray<int>(shape);
            }

            SetBaseSize(1, 0);
        }

        internal virtual void SetBaseSize(int size, int scaled)
        {
            baseSize = size;
            // A scaled size of zero or less follows the base size.
            scaledSize = scaled <= 0 ? baseSize : scaled;
            ComputeShapeBounds();
        }

        internal virtual void SetUserAlternate(int[] shape)
        {
            if (shape == null || shape.Length < 5)
            {
                userAlternate = null;
            }
            else
            {
                userAlternate = MathUtil.CloneArray<int>(shape);
            }

            ComputeAlternateBounds();
        }

        private int[] GetShapeVertices()
        {
            // Six values, three points, are needed here to use a user shape instead of
            // DefaultShape.
            if (userShape != null && userShape.Length >= 6)
                return userShape;
            else
                return DefaultShape;
        }

        private void ComputeShapeBounds()
        {
            int[] vertex = GetShapeVertices();
            shapeMinX = shapeMaxX = vertex[0];
            shapeMinY = shapeMaxY = vertex[1];
            // Stops before the last index, so an odd trailing value is ignored; the default shape
            // gives -5..5 on both axes.
            for (int i = 2; i < vertex.Length - 1; i = i + 2)
            {
                shapeMinX = Math.Min(shapeMinX, vertex[i]);
                shapeMaxX = Math.Max(shapeMaxX, vertex[i]);
                shapeMinY = Math.Min(shapeMinY, vertex[i + 1]);
                shapeMaxY = Math.Max(shapeMaxY, vertex[i + 1]);
            }
        }

        private void ComputeAlternateBounds()
        {
            // The default tail spans x -5..5 and y 0..100.
            int[] bg = userAlternate == null ? DefaultAlternate : userAlternate;
            altMinX = altMaxX = bg[0];
            altMinY = altMaxY = bg[1];
            for (int i = 2; i < bg.Length - 1; i = i + 2)
            {
                altMinX = Math.Min(altMinX, bg[i]);
                altMaxX = Math.Max(altMaxX, bg[i]);
                altMinY = Math.Min(altMinY, bg[i + 1]);
                altMaxY = Math.Max(altMaxY, bg[i + 1]);
            }
        }

        internal virtual void SetSize(int size, int length)
        {
            layerSize = size;
            layerLength = length;
        }

        //
        // Produce a layer that draws the shape
        //
        internal virtual DrawLayer CreateLayer(int tailSize, int shapeEdgeColor, int shapeFillColor,
            int tailEdgeColor, int tailFillColor)
        {
            // With defaults, size 8 and scaled size 8 give scaleFactor 8 * 8 / 8 = 8.
            int size = layerSize <= 0 ? baseSize : layerSize;
            // A base size of zero gives a scale factor of zero instead of a division by zero.
            int scaleFactor = baseSize == 0 ? 0 : size * scaledSize / baseSize;
            // Default length: max(20, 10 * 8 / 4) = 20.
            int length = layerLength <= 0 ? Math.Max(20, (shapeMaxY - shapeMinY) * scaleFactor / 4) : layerLength;
            // The tail length is what remains after the shape's reach: 20 - 5 * 8 / 10 = 16.
            int offY = Math.Max(0, length - shapeMaxY * scaleFactor / 10);
            // Across the tail: offX = min(-40, -5) / 10 = -4 and width = 40 / 10 + 4 = 8.
            int offX = Math.Min(shapeMinX * size, altMinX) / 10;
            int width = Math.Max(shapeMaxX * size, altMaxX) / 10 - offX;
            // Along the tail: min(0 * 16 / 100, -4 + 16) = 0, so the layer origin needs no shift
            // here.
            int culY = Math.Min(altMinY * offY / 100, shapeMinY * scaleFactor / 10 + offY);
            // Values go in by position, so the ArcSegment fields hold them in this order whatever
            // their names: culY and offX shifts, width, length, size, scale factor, tail size,
            // then the four colors.
            return new ArcSegment(this, -culY, -offX, width, length, size, scaleFactor, tailSize, shapeEdgeColor,
                shapeFillColor, tailEdgeColor, tailFillColor);
        }

        //
        // Draw the tail and the shape
        //
        private void DrawShapeScaled(DrawArea drawArea, int x, int y, double angle, double length, int size,
            int scaled, int tailSize, int shapeEdgeColor, int shapeFillColor, int tailEdgeColor, int tailFillColor)
        {
            // Calculate the position of the shape
            double len = Math.Max(0d, length - shapeMaxY * scaled / 10d);
            // Angle 0 points toward smaller y: with len 16 the shape sits at (x, y - 16); at 90
            // degrees it sits at (x + 16, y).
            double rad = MathUtil.toRadians(angle);
            // Rounded so the shape is placed on whole pixels.
            double shapeX = (int)MathUtil.Round(x + len * Math.Sin(rad));
            double shapeY = (int)MathUtil.Round(y - len * Math.Cos(rad));

            // Draw the line or tail (if any)
            if ((len > 0) && (tailSize > 0))
            {
                if (userAlternate == null)
                {
                    // A tail size of 1 with no user tail draws a plain line instead of the tail
                    // polygon.
                    if (tailSize == 1)
                        drawArea.line((double)x, (double)y, shapeX, shapeY, tailEdgeColor);
                    else
                        drawArea.DrawPolyShape(DefaultAlternate, (double)x, (double)y, angle, 0.1 * tailSize,
                            0.01 * len, tailFillColor, tailEdgeColor);
                }
                else
                {
                    drawArea.DrawPolyShape(userAlternate, (double)x, (double)y, angle, 0.1 * tailSize, 0.01 * len,
                        tailFillColor, tailEdgeColor);
                }
            }

            // Draw the shape
            if ((size > 0) && (scaled > 0))
            {
                // Sizes are in tenths, so the default shape with size 8 spans -4..4.
                drawArea.DrawPolyShape(GetShapeVertices(), shapeX, shapeY, angle, 0.1 * size, 0.1 * scaled,
                    shapeFillColor, shapeEdgeColor);
            }
        }

        /// <summary>
        /// Draws with the stored base and scaled sizes instead of layer sizes.
        /// </summary>
        internal virtual void DrawShape(DrawArea drawArea, int x, int y, double angle, double length, int tailSize,
            int shapeEdgeColor, int shapeFillColor, int tailEdgeColor, int tailFillColor)
        {
            // Draw with the default size
            DrawShapeScaled(drawArea, x, y, angle, length, baseSize, scaledSize, tailSize, shapeEdgeColor,
                shapeFillColor, tailEdgeColor, tailFillColor);
        }

        internal virtual int[] ComputeCornerPoints(int x, int y, double length, double angle, int size)
        {
            // Calculate the 4 corners of the bounding box
            double len = length - shapeMaxY * scaledSize / 10d;
            // The corner box spans the shape and tail across the pointer and from the tail start
            // to the shape's far edge along it.
            double xTop = Math.Min(shapeMinX * baseSize, altMinX * size) / 10d;
            double xBottom = Math.Max(shapeMaxX * baseSize, altMaxX * size) / 10d;
            // Defaults at length 20, size 8: len 16, xTop -4, xBottom 4, yLeft 0 and yRight
            // max(16, 20) = 20.
            double yLeft = Math.Min(altMinY * len / 100d, shapeMinY * scaledSize / 10d + len);
            double yRight = Math.Max(altMaxY * len / 100d, shapeMaxY * scaledSize / 10d + len);
            double rad = MathUtil.toRadians(angle);
            double cosA = Math.Cos(rad);
            double sinA = Math.Sin(rad);
            // Corners come in order (xTop, yLeft), (xTop, yRight), (xBottom, yRight), (xBottom,
            // yLeft), rotated by angle; at angle 0 the defaults give (x-4, y), (x-4, y-20), (x+4,
            // y-20), (x+4, y).
            return new int[] { (int)MathUtil.Round(x + cosA * xTop + sinA * yLeft), (int)MathUtil.Round(y + sinA * xTop - cosA * yLeft),
                    (int)MathUtil.Round(x + cosA * xTop + sinA * yRight), (int)MathUtil.Round(y + sinA * xTop - cosA * yRight),
                    (int)MathUtil.Round(x + cosA * xBottom + sinA * yRight), (int)MathUtil.Round(y + sinA * xBottom - cosA * yRight),
                    (int)MathUtil.Round(x + cosA * xBottom + sinA * yLeft), (int)MathUtil.Round(y + sinA * xBottom - cosA * yLeft) };
        }

        // The default tail
        private static readonly int[] DefaultAlternate = new int[] { -5, 0, -5, 100, 5, 100, 5, 0 };

        // The default shape
        private static readonly int[] DefaultShape = new int[] { -5, -5, 0, 0, 5, -5, 0, 5 };

        /// <summary>
        /// Holds the values from CreateLayer and draws them later through the owner.
        /// </summary>
        private class ArcSegment : DrawLayer
        {
            /// <summary>
            /// Through this reference Render reaches the owner's private DrawShapeScaled and sees
            /// its current shape and bounds.
            /// </summary>
            internal ArcLayout owner;
            internal int originX;
            internal int originY;
            internal int sweepLength;
            internal int radius;
            internal int baseSize;
            internal int scaledSize;
            internal int segmentCount;
            internal int fillColor;
            internal int strokeColor;
            internal int gradientColor;
            internal int lineWidth;

            /// <summary>
            /// Each parameter is stored unchanged; Render passes them back in the same order.
            /// </summary>
            internal ArcSegment(ArcLayout owner, int originX, int originY, int sweepLength, int radius, int baseSize,
                int scaledSize, int segmentCount, int fillColor, int strokeColor, int gradientColor, int lineWidth)
            {
                this.owner = owner;
                this.originX = originX;
                this.originY = originY;
                this.sweepLength = sweepLength;
                this.radius = radius;
                this.baseSize = baseSize;
                this.scaledSize = scaledSize;
                this.segmentCount = segmentCount;
                this.fillColor = fillColor;
                this.strokeColor = strokeColor;
                this.gradientColor = gradientColor;
                this.lineWidth = lineWidth;
            }

            /// <summary>
            /// Returns the tail length from CreateLayer plus one.
            /// </summary>
            internal override int GetZOrder()
            {
                return radius + 1;
            }

            /// <summary>
            /// Returns the width from CreateLayer plus one.
            /// </summary>
            internal override int GetLayerCount()
            {
                return sweepLength + 1;
            }

            internal override void Render(DrawArea drawArea, int x, int y)
            {
                // Drawn at 90 degrees, where the tail runs along +x, so the along-tail shift is
                // added to x and the cross-tail shift to y.
                owner.DrawShapeScaled(drawArea, x + originX, y + originY, 90d, (double)radius, baseSize, scaledSize,
                    segmentCount, fillColor, strokeColor, gradientColor, lineWidth);
            }
        }
    }
}
