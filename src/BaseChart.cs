/*
 * Holds the chart-wide state of a chart: size, background, frame, drop shadow, palette, fonts,
 * number formatting, titles, legend, and free-standing text, lines and tables. It also turns that
 * state into output. Most setters only record values or forward them to the shared DrawArea. The
 * chart body, extra objects and frame are painted by paintChart, which every makeChart, makeImage,
 * makeTmpFile and makeWebImage call reaches. paintChart runs layout once (legend first, then the
 * subclass's onLayoutChart), paints extra objects around onPaint by z-order, then draws the frame
 * and sets the shadow margins. Subclasses supply layout, painting and image-map text through the
 * four abstract hooks.
 */
namespace ChartDirector
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.IO;

    public abstract class BaseChart
    {
        /// <summary>
        /// Chart size in pixels, 480 by 360 unless setSize is called. resetDrawArea copies it into
        /// the DrawArea, and getProperty derives the view extents from it.
        /// </summary>
        internal int chartWidth = 480, chartHeight = 360;
        internal DrawArea drawArea = new DrawArea();
        internal ChartDirector.Internal.NumberFormatter numberFormat = new ChartDirector.Internal.NumberFormatter();
        /// <summary>
        /// Created lazily by getLegend and replaced by addLegend2. When non-null it is laid out in
        /// layoutLegend and painted in paintChart right after onPaint.
        /// </summary>
        internal LegendBox legendBox;
        /// <summary>
        /// Set through setParentChart. When null, getAbsOffsetX and getAbsOffsetY report 0;
        /// otherwise the parent supplies this chart's position.
        /// </summary>
        internal MultiChart parentChart = null;
        /// <summary>
        /// Each -1 here means "not set". The value -16777216 in shadowColor acts as the
        /// no-drop-shadow sentinel tested by getProperty and paintChart.
        /// </summary>
        private int transparentBgColor = -1, borderColor = -16777216, bgImageAlign = -1, frameExtColor = 0x00ffffff,
            frameColor = unchecked((int)0xffff0001), frameInnerEdgeColor = -16777216,
            shadowColor = -16777216, shadowOffsetX = 10, shadowOffsetY = 10, shadowBlurRadius = 10;
        /// <summary>
        /// Guards that make layout and layoutLegend run at most once per chart. Nothing in this
        /// class clears them, so changes made after the first layout are not laid out again.
        /// </summary>
        private bool layoutDone, legendLayoutDone;
        private string bgImage;
        /// <summary>
        /// False until the first initDrawArea. While false, setSize and setBackground only store
        /// values, and the canvas is built later on first use.
        /// </summary>
        private bool drawAreaInitialized;
        private int frameRaisedEffect, cornerRadius1, cornerRadius2, cornerRadius3, cornerRadius4, frameThickness;

        private const int DefaultRadius = 10;
        /// <summary>
        /// Extra objects added by addText, addTitle, addLine and addTable, painted by drawExtraObjs
        /// in list order.
        /// </summary>
        private System.Collections.Generic.List<DrawObj> drawObjs = new System.Collections.Generic.List<DrawObj>();
        /// <summary>
        /// Paint cursor into drawObjs. -1 means the chart has not been painted yet, which
        /// paintChart uses to choose between a full paint and only painting objects added since.
        /// </summary>
        private int drawObjIndex = -1;
        /// <summary>
        /// Next value handed out by autoColor. It increments on every call, so the first two calls
        /// return 0xffff0008 and then 0xffff0009.
        /// </summary>
        private int nextAutoColor = unchecked((int)0xffff0008);
        private ChartDirector.Internal.DataBinder extraFields = new ChartDirector.Internal.DataBinder();
        /// <summary>
        /// Shared by all charts in the process and read and written under a lock on the BaseChart
        /// type, so temp-file cleanup in makeTmpFile is throttled globally, not per chart.
        /// </summary>
        private static DateTime lastTmpCleanup = DateTime.MinValue;
        private const string TmpFilePrefix = "chart";

        internal abstract string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY);

        internal abstract void onLayoutLegend();

        internal abstract void onLayoutChart();

        internal abstract void onPaint();

        internal BaseChart()
        {
            // Loads the default palette starting at entry 0 before any other setter runs, so later
            // setColor or setColors calls override individual entries.
            setColors(Chart.defaultPalette);
        }

        internal void setParentChart(MultiChart chart)
        {
            parentChart = chart;
        }

        public virtual int getAbsOffsetX()
        {
            return (parentChart == null) ? 0 : parentChart.GetChartX(this);
        }

        public virtual int getAbsOffsetY()
        {
            return (parentChart == null) ? 0 : parentChart.GetChartY(this);
        }

        public virtual void enableVectorOutput()
        {
        }

        /// <summary>
        /// If the canvas already exists it is rebuilt at once at the new size, including the
        /// background image. Otherwise the size is only stored until initDrawArea.
        /// </summary>
        public virtual void setSize(int width, int height)
        {
            chartWidth = width;
            chartHeight = height;
            if (drawAreaInitialized)
                resetDrawArea();
        }

        public virtual int getWidth()
        {
            return chartWidth;
        }

        public virtual int getHeight()
        {
            return chartHeight;
        }

        /// <summary>
        /// bgColor equal to -65536 leaves the palette untouched and only updates the border and
        /// raised effect. Any other value is written into palette entry -65536, the same value
        /// resetDrawArea passes to setBgColor and setSize.
        /// </summary>
        public virtual void setBackground(int bgColor, int edgeColor, int raisedEffect)
        {
            if (bgColor != -65536)
            {
                setColor(-65536, bgColor);
                // transparentBgColor keeps the color only when no chartCanvas exists yet and its
                // top 12 bits equal those of 0xff800000. Otherwise it is reset to -1.
                if ((drawArea.chartCanvas == null) && ((bgColor & unchecked((int)0xfff00000)) == unchecked((int)0xff800000)))
                    transparentBgColor = bgColor;
                else
                    transparentBgColor = -1;
            }
            borderColor = edgeColor;
            frameRaisedEffect = raisedEffect;
            // Rebuilds an already-created canvas so the new background applies. Before
            // initialization the setting is simply picked up on first use.
            if (drawAreaInitialized)
                resetDrawArea();
        }

        public virtual void setBackground(int bgColor, int edgeColor)
        {
            setBackground(bgColor, edgeColor, 0);
        }

        public virtual void setBackground(int bgColor)
        {
            // The edge color defaults to -1 here. paintChart swaps a -1 border color for -16777216
            // when it draws the plain frame.
            setBackground(bgColor, -1, 0);
        }

        public virtual void setBorder(int color)
        {
            borderColor = color;
        }

        /// <summary>
        /// The four radii are stored as given. paintChart clamps them against the canvas size at
        /// paint time, and frameExtColor is passed to SetShadow only when no drop shadow is set.
        /// </summary>
        public virtual void setRoundedFrame(int extColor, int r1, int r2, int r3, int r4)
        {
            frameExtColor = extColor;
            cornerRadius1 = r1;
            cornerRadius2 = r2;
            cornerRadius3 = r3;
            cornerRadius4 = r4;
        }

        public virtual void setRoundedFrame(int extColor, int radius)
        {
            setRoundedFrame(extColor, radius, radius, radius, radius);
        }

        public virtual void setRoundedFrame(int extColor)
        {
            setRoundedFrame(extColor, DefaultRadius, DefaultRadius, DefaultRadius, DefaultRadius);
        }

        public virtual void setRoundedFrame()
        {
            setRoundedFrame(0x00ffffff, DefaultRadius, DefaultRadius, DefaultRadius, DefaultRadius);
        }

        /// <summary>
        /// A negative thickness becomes 0. Each -1 color falls back along a chain: the outer edge
        /// keeps the current borderColor, the frame color takes the border color, and the inner
        /// edge takes the frame color. For example, setThickFrame(4) gives a 4-pixel frame drawn
        /// entirely in the existing border color.
        /// </summary>
        public virtual void setThickFrame(int thickness, int frameColor, int outerEdgeColor, int innerEdgeColor)
        {
            frameThickness = Math.Max(0, thickness);
            borderColor = (outerEdgeColor == -1) ? borderColor : outerEdgeColor;
            this.frameColor = (frameColor == -1) ? borderColor : frameColor;
            frameInnerEdgeColor = (innerEdgeColor == -1) ? this.frameColor : innerEdgeColor;
        }

        public virtual void setThickFrame(int thickness, int frameColor, int outerEdgeColor)
        {
            setThickFrame(thickness, frameColor, outerEdgeColor, -1);
        }

        public virtual void setThickFrame(int thickness, int frameColor)
        {
            setThickFrame(thickness, frameColor, -1, -1);
        }

        public virtual void setThickFrame(int thickness)
        {
            setThickFrame(thickness, -1, -1, -1);
        }

        public virtual void setDropShadow(int color, int offsetX, int offsetY, int blurRadius)
        {
            // Int32.MaxValue is the overloads' marker for "same as offsetX". For example,
            // setDropShadow(c, 8) stores offsets 8 and 8 with blur 5.
            if (offsetY == Int32.MaxValue)
                offsetY = offsetX;
            shadowColor = color;
            shadowOffsetX = offsetX;
            shadowOffsetY = offsetY;
            shadowBlurRadius = blurRadius;
        }

        public virtual void setDropShadow(int color, int offsetX, int offsetY)
        {
            setDropShadow(color, offsetX, offsetY, 5);
        }

        public virtual void setDropShadow(int color, int offsetX)
        {
            setDropShadow(color, offsetX, Int32.MaxValue, 5);
        }

        public virtual void setDropShadow(int color)
        {
            setDropShadow(color, 5, Int32.MaxValue, 5);
        }

        public virtual void setDropShadow()
        {
            setDropShadow(unchecked((int)0xaaaaaa), 5, Int32.MaxValue, 5);
        }

        /// <summary>
        /// The high bits of propertyId select a group and the low byte selects the item. Group
        /// 0x100 returns a raw corner radius (unclamped, unlike in paintChart). Group 0x200 returns
        /// view bounds. Group 0x300 returns drop-shadow margins. Any other id, or any unlisted low
        /// byte, yields 0.
        /// </summary>
        internal virtual double getProperty(int propertyId)
        {
            switch (propertyId & 0xffffff00L)
            {
                case 0x100:
                    switch (propertyId & 0xff)
                    {
                        case 7:
                            return cornerRadius1;
                        case 9:
                            return cornerRadius2;
                        case 3:
                            return cornerRadius3;
                        case 1:
                            return cornerRadius4;
                        default:
                            return 0;
                    }

                // View bounds are always the full chart. With the default 480 by 360 size, 0x206
                // gives 479, 0x202 gives 359, and 0x204 and 0x208 give 0.
                case 0x200:
                    switch (propertyId & 0xff)
                    {
                        case 4:
                        case 8:
                            return 0;
                        case 6:
                            return chartWidth - 1;
                        case 2:
                            return chartHeight - 1;
                        default:
                            return 0;
                    }

                case 0x300:
                    // With no drop shadow every margin is 0. Otherwise a margin is blur minus or
                    // plus the offset, floored at 0. For setDropShadow() (offset 5, blur 5), the
                    // low bytes 4 and 8 give 0, and 6 and 2 give 10.
                    if (shadowColor == -16777216)
                        return 0;
                    else
                        switch (propertyId & 0xff)
                        {
                            case 4:
                                return Math.Max(0, shadowBlurRadius - shadowOffsetX);
                            case 6:
                                return Math.Max(0, shadowBlurRadius + shadowOffsetX);
                            case 8:
                                return Math.Max(0, shadowBlurRadius - shadowOffsetY);
                            case 2:
                                return Math.Max(0, shadowBlurRadius + shadowOffsetY);
                            default:
                                return 0;
                        }

                default:
                    return 0;
            }
        }

        public virtual void setWallpaper(string img)
        {
            // An alignment of -1 is outside 1..9, so resetDrawArea tiles the image instead of
            // placing it once.
            bgImage = img;
            bgImageAlign = -1;
        }

        public virtual void setBgImage(string img, int align)
        {
            bgImage = img;
            bgImageAlign = align;
        }

        public virtual void setBgImage(string img)
        {
            setBgImage(img, 5);
        }

        public virtual void setTransparentColor(int c)
        {
            drawArea.setTransparentColor(c);
        }

        public virtual void setAntiAlias(bool antiAliasShape, int antiAliasText)
        {
            drawArea.setAntiAlias(antiAliasShape, antiAliasText);
        }

        public virtual void setAntiAlias(bool antiAliasShape)
        {
            setAntiAlias(antiAliasShape, 2);
        }

        public virtual void setAntiAlias()
        {
            setAntiAlias(true, 2);
        }

        public virtual void setSearchPath(string path)
        {
            drawArea.setSearchPath(path);
        }

        public virtual void setResource(string id, DrawArea d)
        {
            drawArea.setResource(id, d);
        }

        public virtual void setResource(string id, byte[] b)
        {
            drawArea.setResource(id, b);
        }

        public virtual TextBox addTitle(int alignment, string text, string font, double fontSize, int fontColor, int bgColor, int edgeColor)
        {
            // A null or empty font falls back to the "bold" style.
            if ((font == null) || (font.Length == 0))
                font = "bold";
            TextBox title = new AlignedTitleBox(drawArea, alignment);
            // Position and extent depend on alignment. 4 and 6 sit at the left edge (x 0) and at x
            // chartWidth-1, rotated 90 degrees and spanning the full height. 5 is centred on the
            // chart. 1 to 3 sit at y chartHeight-1 spanning the width. 7 to 9 and any unknown
            // value sit at the origin spanning the width.
            switch (alignment)
            {
                case 4:
                    title = setupTextBox(title, 0, 0, text, font, fontSize, fontColor, 4, 90, false);
                    title.setSize(0, chartHeight);
                    break;

                case 6:
                    title = setupTextBox(title, chartWidth - 1, 0, text, font, fontSize, fontColor, 6, 90, false);
                    title.setSize(0, chartHeight);
                    break;

                case 5:
                    title = setupTextBox(title, chartWidth / 2, chartHeight / 2, text, font, fontSize, fontColor, 5, 0, false);
                    break;

                case 1:
                case 2:
                case 3:
                    title = setupTextBox(title, 0, chartHeight - 1, text, font, fontSize, fontColor, alignment, 0, false);
                    title.setSize(chartWidth, 0);
                    break;

                default:
                case 7:
                case 8:
                case 9:
                    title = setupTextBox(title, 0, 0, text, font, fontSize, fontColor, alignment, 0, false);
                    title.setSize(chartWidth, 0);
                    break;


            }

            title.setBackground(bgColor, edgeColor);
            // Only titles with alignment other than 5 are passed to SetChart.
            // AlignedTitleBox.getAdjustedMargin returns the base margin whenever Chart is null.
            if (alignment != 5)
                title.SetChart(this);
            return title;
        }

        public virtual TextBox addTitle(int alignment, string text, string font, double fontSize, int fontColor, int bgColor)
        {
            // The shorter overloads fill the missing colors with 0xff000000 and the font color
            // with 0xffff0002. addTitle without an alignment uses alignment 8.
            return addTitle(alignment, text, font, fontSize, fontColor, bgColor, unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(int alignment, string text, string font, double fontSize, int fontColor)
        {
            return addTitle(alignment, text, font, fontSize, fontColor,
                unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(int alignment, string text, string font, double fontSize)
        {
            return addTitle(alignment, text, font, fontSize, unchecked((int)0xffff0002),
                unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(int alignment, string text, string font)
        {
            return addTitle(alignment, text, font, 12, unchecked((int)0xffff0002),
                unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(int alignment, string text)
        {
            return addTitle(alignment, text, null, 12, unchecked((int)0xffff0002),
                unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle2(int alignment, string text, string font, double fontSize,
    int fontColor, int bgColor, int edgeColor)
        {
            return this.addTitle(alignment, text, font, fontSize, fontColor, bgColor, edgeColor);
        }

        public virtual TextBox addTitle2(int alignment, string text, string font, double fontSize, int fontColor, int bgColor)
        {
            return this.addTitle(alignment, text, font, fontSize, fontColor, bgColor);
        }

        public virtual TextBox addTitle2(int alignment, string text, string font, double fontSize, int fontColor)
        {
            return this.addTitle(alignment, text, font, fontSize, fontColor);
        }

        public virtual TextBox addTitle2(int alignment, string text, string font, double fontSize)
        {
            return this.addTitle(alignment, text, font, fontSize);
        }

        public virtual TextBox addTitle2(int alignment, string text, string font)
        {
            return this.addTitle(alignment, text, font);
        }

        public virtual TextBox addTitle2(int alignment, string text)
        {
            return this.addTitle(alignment, text);
        }

        public virtual TextBox addTitle(string text, string font, double fontSize, int fontColor, int bgColor, int edgeColor)
        {
            return addTitle(8, text, font, fontSize, fontColor, bgColor, edgeColor);
        }

        public virtual TextBox addTitle(string text, string font, double fontSize, int fontColor, int bgColor)
        {
            return addTitle(text, font, fontSize, fontColor, bgColor, unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(string text, string font, double fontSize, int fontColor)
        {
            return addTitle(text, font, fontSize, fontColor, unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(string text, string font, double fontSize)
        {
            return addTitle(text, font, fontSize, unchecked((int)0xffff0002), unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(string text, string font)
        {
            return addTitle(text, font, 12, unchecked((int)0xffff0002), unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual TextBox addTitle(string text)
        {
            return addTitle(text, null, 12, unchecked((int)0xffff0002), unchecked((int)0xff000000), unchecked((int)0xff000000));
        }

        public virtual LegendBox addLegend2(int x, int y, int noOfCols, string font, double fontSize)
        {
            // Column counts not accepted by IsBetween(0, noOfCols, 1000) are reset to 1, except
            // -2, which passes through unchanged.
            if (!ChartDirector.Internal.MathUtil.IsBetween(0, noOfCols, 1000) && (noOfCols != -2))
                noOfCols = 1;
            // Reuses the existing legend if there is one, so repeated calls reconfigure the same
            // LegendBox rather than adding a second one.
            legendBox = getLegend();
            legendBox.setPos(x, y);
            legendBox.setCols(noOfCols);
            legendBox.setFontStyle(font);
            legendBox.setFontSize(fontSize);
            legendBox.setBackground(-16777216, -65535);
            return legendBox;
        }

        public virtual LegendBox addLegend2(int x, int y, int noOfCols, string font)
        {
            return addLegend2(x, y, noOfCols, font, 10);
        }

        public virtual LegendBox addLegend2(int x, int y, int noOfCols)
        {
            return addLegend2(x, y, noOfCols, null, 10);
        }

        public virtual LegendBox addLegend(int x, int y, bool vertical, string font, double fontSize)
        {
            // vertical true becomes one column and false becomes 0 columns, then the call goes
            // through addLegend2's column check.
            return addLegend2(x, y, vertical ? 1 : 0, font, fontSize);
        }

        public virtual LegendBox addLegend(int x, int y, bool vertical, string font)
        {
            return addLegend(x, y, vertical, font, 10);
        }

        public virtual LegendBox addLegend(int x, int y, bool vertical)
        {
            return addLegend(x, y, vertical, null, 10);
        }

        public virtual LegendBox addLegend(int x, int y)
        {
            return addLegend(x, y, true, null, 10);
        }

        public virtual LegendBox getLegend()
        {
            if (legendBox == null)
            {
                legendBox = new LegendBox();
                // A fresh legend gets 0xff800001 as both coordinates until addLegend2 or the
                // caller sets a position.
                legendBox.setPos(unchecked((int)0xff800001), unchecked((int)0xff800001));
            }
            return legendBox;
        }

        public virtual DrawArea getDrawArea()
        {
            // Building the canvas on first access means callers drawing directly on it see the
            // background and size already applied.
            initDrawArea();
            return drawArea;
        }

        public virtual DrawArea initDynamicLayer()
        {
            // Paints the whole chart first through makeChart, so the dynamic layer is set up on
            // top of a finished image.
            makeChart().initDynamicLayer();
            return drawArea;
        }

        public virtual void removeDynamicLayer()
        {
            drawArea.removeDynamicLayer();
        }

        public virtual TextBox addText(int x, int y, string text, string font, double fontSize,
            int fontColor, int alignment, double angle, bool vertical)
        {
            return setupTextBox(new TextBoxImpl2(drawArea), x, y, text, font, fontSize, fontColor, alignment, angle, vertical);
        }

        public virtual TextBox addText(int x, int y, string text, string font, double fontSize,
            int fontColor, int alignment, double angle)
        {
            return addText(x, y, text, font, fontSize, fontColor, alignment, angle, false);
        }

        public virtual TextBox addText(int x, int y, string text, string font, double fontSize,
            int fontColor, int alignment)
        {
            return addText(x, y, text, font, fontSize, fontColor, alignment, 0.0, false);
        }

        public virtual TextBox addText(int x, int y, string text, string font, double fontSize,
            int fontColor)
        {
            return addText(x, y, text, font, fontSize, fontColor, 7, 0.0, false);
        }

        public virtual TextBox addText(int x, int y, string text, string font, double fontSize)
        {
            return addText(x, y, text, font, fontSize, unchecked((int)0xffff0002), 7, 0.0, false);
        }

        public virtual TextBox addText(int x, int y, string text, string font)
        {
            return addText(x, y, text, font, 8, unchecked((int)0xffff0002), 7, 0.0, false);
        }

        public virtual TextBox addText(int x, int y, string text)
        {
            return addText(x, y, text, null, 8, unchecked((int)0xffff0002), 7, 0.0, false);
        }

        /// <summary>
        /// Applies all text settings, then registers the box in drawObjs, so every text and title
        /// created here is painted by drawExtraObjs according to its ZOrder.
        /// </summary>
        private TextBox setupTextBox(TextBox box, int x, int y, string text, string font, double fontSize, int fontColor, int alignment, double angle, bool vertical)
        {
            box.setPos(x, y);
            box.setFontAngle(angle, vertical);
            box.setFontSize(fontSize);
            box.setAlignment(alignment);
            box.setFontColor(fontColor);
            box.setText(text);
            box.setFontStyle(font);
            addDrawObj(box);
            return box;
        }

        public virtual Line addLine(int x1, int y1, int x2, int y2, int color, int lineWidth)
        {
            Line line = new Line();
            line.setPos(x1, y1, x2, y2);
            line.setColor(color);
            line.setWidth(lineWidth);
            addDrawObj(line);
            return line;
        }

        public virtual Line addLine(int x1, int y1, int x2, int y2, int color)
        {
            return addLine(x1, y1, x2, y2, color, 1);
        }

        public virtual Line addLine(int x1, int y1, int x2, int y2)
        {
            return addLine(x1, y1, x2, y2, unchecked((int)0xffff0001), 1);
        }

        public virtual CDMLTable addTable(int x, int y, int alignment, int col, int row)
        {
            CDMLTable table = new CDMLTable(drawArea, col, row);
            table.setPos(x, y, alignment);
            addDrawObj(table);
            return table;
        }

        public virtual void addExtraField(string[] texts)
        {
            extraFields.AddColumn(texts);
        }

        public virtual void addExtraField(double[] numbers)
        {
            extraFields.AddColumn(numbers);
        }

        public virtual void addExtraField(DateTime[] dates)
        {
            addExtraField(Chart.CTime(dates));
        }

        public virtual void addExtraField2(double[] numbers)
        {
            addExtraField(numbers);
        }

        public virtual void addExtraField2(DateTime[] dates)
        {
            addExtraField(dates);
        }

        internal virtual bool formatCustomAttr(ChartDirector.Internal.TemplateParser p, ChartDirector.Internal.NumberFormatter f, int index1, int index2, string attr)
        {
            return extraFields.WriteField(p, f, index1, index2, attr);
        }

        /// <summary>
        /// The argument order is swapped for the DrawArea call: the color comes first and the
        /// palette entry second.
        /// </summary>
        public virtual void setColor(int paletteEntry, int color)
        {
            drawArea.SetColorTableEntry(color, paletteEntry);
        }

        public virtual void setColors(int paletteEntry, int[] colors)
        {
            drawArea.setColorTable(colors, paletteEntry);
        }

        public virtual void setColors2(int paletteEntry, int[] colors)
        {
            setColors(paletteEntry, colors);
        }

        public virtual void setColors(int[] colors)
        {
            setColors(0, colors);
        }

        public virtual int getColor(int paletteEntry)
        {
            return drawArea.getARGBColor(paletteEntry);
        }

        public virtual int adjustBrightness(int c, double brightness)
        {
            return drawArea.adjustBrightness(c, brightness);
        }

        public virtual int halfColor(int c)
        {
            return drawArea.halfColor(c);
        }

        public virtual int autoColor()
        {
            // Post-increment returns the current value and then advances it, so no two calls on
            // the same chart return the same value.
            return nextAutoColor++;
        }

        public virtual int dashLineColor(int color, int patternCode)
        {
            return drawArea.dashLineColor(color, patternCode);
        }

        public virtual int dashLineColor(int color)
        {
            // The default pattern code is 5*256+5, which is 1285.
            return dashLineColor(color, 5 * 256 + 5);
        }

        public virtual int patternColor(int[] c, int h, int startX, int startY)
        {
            return drawArea.patternColor(c, h, startX, startY);
        }

        public virtual int patternColor(int[] c, int h)
        {
            return patternColor(c, h, 0, 0);
        }

        public virtual int patternColor(string filename, int startX, int startY)
        {
            return drawArea.patternColor(filename, startX, startY);
        }

        public virtual int patternColor(string filename)
        {
            return patternColor(filename, 0, 0);
        }

        public virtual int patternColor(DrawArea d, int startX, int startY)
        {
            return drawArea.patternColor(d, startX, startY);
        }

        public virtual int patternColor(DrawArea d)
        {
            return patternColor(d, 0, 0);
        }

        public virtual int patternColor2(string filename, int startX, int startY)
        {
            return patternColor(filename, startX, startY);
        }

        public virtual int patternColor2(string filename)
        {
            return patternColor(filename);
        }

        public virtual int patternColor3(DrawArea d, int startX, int startY)
        {
            return patternColor(d, startX, startY);
        }

        public virtual int patternColor3(DrawArea d)
        {
            return patternColor(d);
        }

        public virtual int gradientColor(int[] c, double angle, double scale, int startX, int startY)
        {
            return drawArea.gradientColor(c, angle, scale, startX, startY);
        }

        public virtual int gradientColor(int[] c, double angle, double scale)
        {
            return gradientColor(c, angle, scale, 0, 0);
        }

        public virtual int gradientColor(int[] c, double angle)
        {
            return gradientColor(c, angle, 1.0, 0, 0);
        }

        public virtual int gradientColor(int[] c)
        {
            return gradientColor(c, 90.0, 1.0, 0, 0);
        }

        public virtual int gradientColor2(int[] c, double angle, double scale, int startX, int startY)
        {
            return gradientColor(c, angle, scale, startX, startY);
        }

        public virtual int gradientColor2(int[] c, double angle, double scale)
        {
            return gradientColor(c, angle, scale);
        }

        public virtual int gradientColor2(int[] c, double angle)
        {
            return gradientColor(c, angle);
        }

        public virtual int gradientColor2(int[] c)
        {
            return gradientColor(c);
        }

        public virtual int gradientColor(int startX, int startY, int endX, int endY, int startColor, int endColor)
        {
            return drawArea.gradientColor(startX, startY, endX, endY, startColor, endColor);
        }

        public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int startColor, int endColor, bool periodic)
        {
            return drawArea.linearGradientColor(startX, startY, endX, endY, startColor, endColor, periodic);
        }

        public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int startColor, int endColor)
        {
            return linearGradientColor(startX, startY, endX, endY, startColor, endColor, false);
        }

        public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int[] c, bool periodic)
        {
            return drawArea.linearGradientColor(startX, startY, endX, endY, c, periodic);
        }

        public virtual int linearGradientColor(int startX, int startY, int endX, int endY, int[] c)
        {
            return linearGradientColor(startX, startY, endX, endY, c, false);
        }

        public virtual int linearGradientColor2(int startX, int startY, int endX, int endY, int[] c, bool periodic)
        {
            return linearGradientColor(startX, startY, endX, endY, c, periodic);
        }

        public virtual int linearGradientColor2(int startX, int startY, int endX, int endY, int[] c)
        {
            return linearGradientColor(startX, startY, endX, endY, c);
        }

        public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int startColor, int endColor, bool periodic)
        {
            return drawArea.radialGradientColor(cx, cy, rx, ry, startColor, endColor, periodic);
        }

        public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int startColor, int endColor)
        {
            return radialGradientColor(cx, cy, rx, ry, startColor, endColor, false);
        }

        public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int[] c, bool periodic)
        {
            return drawArea.radialGradientColor(cx, cy, rx, ry, c, periodic);
        }

        public virtual int radialGradientColor(int cx, int cy, int rx, int ry, int[] c)
        {
            return radialGradientColor(cx, cy, rx, ry, c, false);
        }

        public virtual int radialGradientColor2(int cx, int cy, int rx, int ry, int[] c, bool periodic)
        {
            return radialGradientColor(cx, cy, rx, ry, c, periodic);
        }

        public virtual int radialGradientColor2(int cx, int cy, int rx, int ry, int[] c)
        {
            return radialGradientColor(cx, cy, rx, ry, c);
        }

        public virtual void setDefaultFonts(string normal, string bold, string italic, string boldItalic)
        {
            drawArea.setDefaultFonts(normal, bold, italic, boldItalic);
        }

        public virtual void setDefaultFonts(string normal, string bold, string italic)
        {
            setDefaultFonts(normal, bold, italic, null);
        }

        public virtual void setDefaultFonts(string normal, string bold)
        {
            setDefaultFonts(normal, bold, null, null);
        }

        public virtual void setDefaultFonts(string normal)
        {
            setDefaultFonts(normal, null, null, null);
        }

        public virtual void setFontTable(int index, string font)
        {
            drawArea.setFontTable(index, font);
        }

        public virtual void setNumberFormat(char thousandSeparator, char decimalPointChar, char signChar)
        {
            numberFormat.SetSeparators(thousandSeparator, decimalPointChar, signChar);
        }

        public virtual void setNumberFormat(char thousandSeparator, char decimalPointChar)
        {
            setNumberFormat(thousandSeparator, decimalPointChar, '-');
        }

        public virtual void setNumberFormat(char thousandSeparator)
        {
            setNumberFormat(thousandSeparator, '.', '-');
        }

        public virtual void setNumberFormat()
        {
            // The no-argument form passes '~' as the thousands separator, with '.' for the decimal
            // point and '-' for the sign.
            setNumberFormat('~', '.', '-');
        }

        public virtual void setMonthNames(string[] names)
        {
            numberFormat.SetMonthNames(names);
        }

        public virtual void setWeekDayNames(string[] names)
        {
            numberFormat.SetWeekdayNames(names);
        }

        public virtual void setAMPM(string AM, string PM)
        {
            numberFormat.SetAmPmNames(AM, PM);
        }

        public virtual string formatValue(double value, string formatString)
        {
            // Without any '{' the whole string is treated as a plain number format. Otherwise each
            // {value...} directive is replaced by the value formatted with that directive's own
            // format text, and ApplyFormat handles whatever remains.
            if ((formatString == null) || (formatString.IndexOf('{') == -1))
                return numberFormat.Format(formatString, value);

            ChartDirector.Internal.TemplateParser p = new ChartDirector.Internal.TemplateParser(formatString, 4);
            string key;
            while ((key = p.NextDirective()) != null)
            {
                if (key.Equals("value"))
                    p.ReplaceCurrentTag(numberFormat.Format(p.GetValue(), value));
            }
            return p.ApplyFormat(numberFormat);
        }

        public virtual string formatValue(DateTime value, string formatString)
        {
            return formatValue(Chart.CTime(value), formatString);
        }

        /// <summary>
        /// The legend is laid out before onLayoutChart, so the subclass can size its plot area
        /// around an already measured legend. The flag is set before the work, so a re-entrant call
        /// returns immediately.
        /// </summary>
        public virtual void layout()
        {
            if (!layoutDone)
            {
                layoutDone = true;
                layoutLegend();
                onLayoutChart();
            }
        }

        public virtual LegendBox layoutLegend()
        {
            if (!legendLayoutDone)
            {
                legendLayoutDone = true;
                // The canvas must exist before onLayoutLegend and legendBox.layout measure text on
                // it.
                initDrawArea();
                onLayoutLegend();
                if (legendBox != null)
                    legendBox.layout(drawArea);
            }
            return legendBox;
        }

        public virtual void setOutputOptions(string options)
        {
            drawArea.setOutputOptions(options);
        }

        public virtual void setEnableExceptions(bool b)
        {
            drawArea.setEnableExceptions(b);
        }

        public virtual bool makeChart(string filename)
        {
            paintChart();
            // A null or empty filename still paints the chart but writes nothing and reports
            // success.
            return ((filename == null) || (filename.Length == 0)) || drawArea.outImage(filename);
        }

        public virtual byte[] makeChart(int format)
        {
            paintChart();
            // Codes 1 to 8 select GIF, JPG, WMP, BMP, SVG, compressed SVG, PDF or AGF output. Any
            // other code, including 0, produces PNG.
            switch (format)
            {
                case 1:
                    return drawArea.outGIF();

                case 2:
                    return drawArea.outJPG();

                case 3:
                    return drawArea.outWMP();

                case 4:
                    return drawArea.outBMP();

                case 5:
                    return drawArea.outSVG2();

                case 6:
                    return drawArea.outSVG2("compress");

                case 8:
                    return drawArea.outAGF2();

                case 7:
                    return drawArea.outPDF2();
            }
            return drawArea.outPNG();
        }

        public virtual byte[] makeChart2(int format)
        {
            return makeChart(format);
        }

        public virtual DrawArea makeChart()
        {
            paintChart();
            return drawArea;
        }

        public virtual DrawArea makeChart3()
        {
            return makeChart();
        }

        public virtual string makeTmpFile(string dirname, int imageFormat, int lifeTime)
        {
            // Cleanup runs only for a positive lifeTime and at most once every min(10, lifeTime)
            // seconds across all charts. With the default 600 it runs at most every 10 seconds.
            // The timestamp is updated under the lock so only one caller per interval proceeds.
            bool flag = lifeTime > 0;
            if (flag)
            {
                lock (typeof(BaseChart))
                {
                    flag = (Math.Abs(DateTime.Now.Subtract(lastTmpCleanup).TotalSeconds) > Math.Min(DefaultRadius, lifeTime));
                    if (flag)
                        lastTmpCleanup = DateTime.Now;
                }
            }
            if (flag)
            {
                try
                {
                    string[] strArray = Directory.GetFiles(dirname);
                    foreach (string str in strArray)
                    {
                        // Deletes files in dirname whose names start with "chart" and whose
                        // creation time is more than lifeTime seconds away from now. Any I/O error
                        // simply abandons the sweep for this call.
                        if (Path.GetFileName(str).StartsWith(TmpFilePrefix) &&
                            (Math.Abs(DateTime.Now.Subtract(File.GetCreationTime(str)).TotalSeconds) > lifeTime))
                        {
                            File.Delete(str);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // The name is "chart" plus the 32 hex digits of a new GUID, so concurrent calls do not
            // collide, and the cleanup prefix test matches it.
            string destFileName = TmpFilePrefix + Guid.NewGuid().ToString().Replace("-", "");
            if (destFileName == null)
                return "";
            else if (imageFormat == 1) //gif
                destFileName += ".gif";
            else if (imageFormat == 2) //jpg
                destFileName += ".jpg";
            else if (imageFormat == 4) //bmp
                destFileName += ".bmp";
            else if (imageFormat == 3) //wbmp
                destFileName += ".wbmp";
            else if (imageFormat == 5) //svg
                destFileName += ".svg";
            else if (imageFormat == 6) //svgz
                destFileName += ".svgz";
            else
                destFileName += ".png";
            // Returns only the bare file name, not the combined path, or "" when writing fails.
            return (makeChart(Path.Combine(dirname, destFileName))) ? destFileName : "";
        }

        public virtual string makeTmpFile(string dirname, int imageFormat)
        {
            return makeTmpFile(dirname, imageFormat, 600);
        }

        public virtual string makeTmpFile(string dirname)
        {
            return makeTmpFile(dirname, 0, 600);
        }

        public virtual Image makeImage()
        {
            paintChart();
            return drawArea.outImage();
        }

        public virtual string getChartMetrics()
        {
            StringBuilder builder = new StringBuilder(1024);
            DrawArea area = getDrawArea();
            builder.Append("w=").Append(area.getWidth());
            builder.Append("&h=").Append(area.getHeight());
            // Uses getProperty view bounds, so for a 480 by 360 chart this yields
            // w=480&h=360&vl=0&vt=0&vw=479&vh=359.
            int x = (int)getProperty(516);
            int y = (int)getProperty(520);
            builder.Append("&vl=").Append(x);
            builder.Append("&vt=").Append(y);
            builder.Append("&vw=").Append((int)getProperty(518) - x);
            builder.Append("&vh=").Append((int)getProperty(514) - y);
            return builder.ToString();
        }

        public virtual WebImage makeWebImage(int imgFormat)
        {
            return makeWebImage(imgFormat, 60);
        }

        public virtual WebImage makeWebImage(int imgFormat, int timeout)
        {
            WebImage image = new WebImage();
            image.id = Guid.NewGuid().ToString().Replace("-", "");
            // Ticks divided by 10,000,000 is whole seconds, so timeStamp is the creation time in
            // seconds plus timeout seconds.
            image.timeStamp = (DateTime.Now.Ticks / 10000000L) + timeout;
            // The chart is painted by makeChart2 before the canvas size is read, so width and
            // height reflect the finished image.
            image.image = makeChart2(imgFormat);
            DrawArea area = getDrawArea();
            image.width = area.getWidth();
            image.height = area.getHeight();
            image.ViewLeft = (int)getProperty(516);
            image.ViewTop = (int)getProperty(520);
            image.ViewWidth = ((int)getProperty(518)) - image.ViewLeft;
            image.ViewHeight = ((int)getProperty(514)) - image.ViewTop;
            return image;
        }

        public virtual WebImage makeWebImage(string url)
        {
            return null;
        }

        public virtual string getHTMLImageMap(string url, string queryFormat,
            string extraAttr, int offsetX, int offsetY)
        {
            // The left and top shadow margins (blur minus offset, floored at 0) are added to the
            // caller's offsets, so image-map coordinates shift with the shadow. With blur 10 and
            // offset 3 both offsets grow by 7, while the default 10 and 10 adds nothing.
            int num = Math.Max(0, shadowBlurRadius - shadowOffsetX);
            int num2 = Math.Max(0, shadowBlurRadius - shadowOffsetY);
            return onGetHTMLImageMap(url, queryFormat, extraAttr,
                offsetX + num, offsetY + num2);
        }

        public virtual string getHTMLImageMap(string url, string queryFormat, string extraAttr)
        {
            return getHTMLImageMap(url, queryFormat, extraAttr, 0, 0);
        }

        public virtual string getHTMLImageMap(string url, string queryFormat)
        {
            return getHTMLImageMap(url, queryFormat, null, 0, 0);
        }

        public virtual string getHTMLImageMap(string url)
        {
            return getHTMLImageMap(url, null, null, 0, 0);
        }

        internal virtual void onJSONize(ChartDirector.Internal.JsonWriter b)
        {
        }

        public virtual string getJsChartModel(string options)
        {
            // Wraps whatever onJSONize writes in a single JSON object. The base hook writes
            // nothing, which gives an empty object.
            ChartDirector.Internal.JsonWriter builder = new ChartDirector.Internal.JsonWriter();
            builder.BeginObject();
            onJSONize(builder);
            builder.EndObject();
            return builder.ToString();
        }

        public virtual string getJsChartModel()
        {
            return getJsChartModel(null);
        }

        internal virtual double[] filterData(double[] data)
        {
            return data;
        }

        internal virtual string[] filterData(string[] data)
        {
            return data;
        }

        /// <summary>
        /// Returns its argument, so callers can register and keep the object in one expression.
        /// </summary>
        internal virtual DrawObj addDrawObj(DrawObj obj)
        {
            drawObjs.Add(obj);
            return obj;
        }

        /// <summary>
        /// Paints objects from the current cursor onward until it reaches one whose ZOrder is above
        /// z. An object placed after a higher-z object therefore waits for a later pass even if its
        /// own ZOrder is low. The cursor persists, so each object is painted at most once.
        /// </summary>
        internal virtual void drawExtraObjs(int z)
        {
            drawObjIndex = Math.Max(0, drawObjIndex);
            while (drawObjIndex < drawObjs.Count)
            {
                DrawObj obj = drawObjs[drawObjIndex];
                if (obj.ZOrder > z)
                    break;

                obj.paint(drawArea);
                drawObjIndex++;
            }
        }

        private void paintChart()
        {
            // On the first call the full pipeline runs. On later calls only objects appended since
            // the last paint are drawn, on top of the existing image.
            if (drawObjIndex < 0)
            {
                // The object count is taken before layout. If layout adds objects, MathUtil.a is
                // applied to the list a second time.
                int count = drawObjs.Count;
                ChartDirector.Internal.MathUtil.a<DrawObj>(drawObjs);
                layout();
                if (count < drawObjs.Count)
                    ChartDirector.Internal.MathUtil.a<DrawObj>(drawObjs);

                // Objects with ZOrder up to 0xfff are drawn before the subclass's onPaint, and all
                // others after it and after the legend.
                drawExtraObjs(0xfff);
                onPaint();

                if (legendBox != null)
                    legendBox.paint(drawArea);

                drawExtraObjs(0x7fffffff);

                int num3 = this.cornerRadius1;
                int num4 = this.cornerRadius2;
                int num5 = this.cornerRadius3;
                int num6 = this.cornerRadius4;
                int width = this.drawArea.getWidth();
                int height = this.drawArea.getHeight();
                // Each radius is clamped to [0, min(height limit, width limit)]. A limit is half
                // the dimension when the neighbouring corner has a positive radius, else the full
                // dimension. Later corners use the already clamped earlier ones. For 480 by 360
                // with all radii 300, every corner becomes min(180, 240) = 180.
                num3 = ChartDirector.Internal.MathUtil.Clamp((int)0, (int)num3, (int)Math.Min((int)((num6 <= 0) ? height : (height / 2)),
                    (int)((num4 <= 0) ? width : (width / 2))));
                num4 = ChartDirector.Internal.MathUtil.Clamp((int)0, (int)num4, (int)Math.Min((int)((num5 <= 0) ? height : (height / 2)),
                    (int)((num3 <= 0) ? width : (width / 2))));
                num5 = ChartDirector.Internal.MathUtil.Clamp((int)0, (int)num5, (int)Math.Min((int)((num4 <= 0) ? height : (height / 2)),
                    (int)((num6 <= 0) ? width : (width / 2))));
                num6 = ChartDirector.Internal.MathUtil.Clamp((int)0, (int)num6, (int)Math.Min((int)((num3 <= 0) ? height : (height / 2)),
                    (int)((num5 <= 0) ? width : (width / 2))));

                // A thick frame draws its edges with -16777216 as the outer color when a raised
                // effect is set, otherwise with the border color.
                if (frameThickness > 0)
                    this.drawArea.DrawRoundRectEdges(0,0, width - 1, height - 1, num3, num4, num5, num6,
                        this.frameThickness, frameColor, (frameRaisedEffect != 0) ? -16777216 : this.borderColor,this.frameInnerEdgeColor);

                // The plain rounded border is drawn when there is no thick frame, and also on top
                // of a thick frame when a raised effect is set.
                if ((frameThickness <= 0) || (frameRaisedEffect != 0))
                    this.drawArea.DrawRoundRect(0, 0, width - 1, height - 1, num3, num4, num5, num6,
                        (((int)borderColor) == -1) ? -16777216 : borderColor, -16777216, this.frameRaisedEffect);

                // Without a drop shadow SetShadow receives frameExtColor and SetMargins is
                // skipped. With one, SetShadow gets -16777216 and SetMargins receives the shadow
                // settings plus frameExtColor.
                this.drawArea.SetShadow(num3, num4, num5, num6, (this.shadowColor == -16777216) ? this.frameExtColor : -16777216);
                if (this.shadowColor != -16777216)
                    this.drawArea.SetMargins(this.shadowColor, this.shadowOffsetX, this.shadowOffsetY, this.shadowBlurRadius, this.frameExtColor);
            }
            else
                drawExtraObjs(0x7fffffff);
        }

        private void initDrawArea()
        {
            // Makes the first build happen once. Later rebuilds go through resetDrawArea directly
            // from setSize and setBackground.
            if (drawAreaInitialized)
                return;

            resetDrawArea();
            drawAreaInitialized = true;
        }

        private void resetDrawArea()
        {
            // Only a rebuild resets the background color first. The very first build relies on
            // setSize's third argument alone.
            if (drawAreaInitialized)
                drawArea.setBgColor(-65536);

            drawArea.setSize(chartWidth, chartHeight, -65536);
            if ((bgImage != null) && (0 < bgImage.Length))
            {
                // The image is loaded into a separate area. If loading fails, the canvas keeps its
                // plain background.
                DrawArea image = drawArea.CreateRotatedArea(1, 1);
                if (image.load(bgImage))
                {
                    // For alignments 1 to 9 the image is merged once at the offset that alignment
                    // gives for the chart size, and the method returns. Any other alignment, such
                    // as -1 from setWallpaper, tiles the image across the canvas.
                    if (ChartDirector.Internal.MathUtil.IsBetween(1, bgImageAlign, 9))
                    {
                        drawArea.merge(image, DrawArea.AlignOffsetX(chartWidth, bgImageAlign), DrawArea.AlignOffsetY(chartHeight, bgImageAlign), bgImageAlign, 0);
                        return;
                    }
                    drawArea.tile(image, 0);
                }
            }
        }

        /// <summary>
        /// Title box that widens its margins by the chart's frame thickness, so titles created by
        /// addTitle do not sit under a thick frame.
        /// </summary>
        private class AlignedTitleBox : TextBoxImpl2
        {
            private int alignment;

            internal AlignedTitleBox(DrawArea area, int alignment) : base (area)
            {
                this.alignment = alignment;
            }

            internal override int getAdjustedMargin(int margin, int side)
            {
                int num = base.getAdjustedMargin(margin, side);
                // Only negative requested margins are adjusted, and only when the box has a chart
                // with a non-zero frame thickness.
                if ((margin >= 0) || ((Chart == null) || (Chart.frameThickness == 0)))
                    return num;
                
                // Each alignment leaves one side unadjusted and adds frameThickness to the others.
                // Alignments 1 to 3 skip side 0, 4 skips side 1, and 6 skips side 3. Alignments 7
                // to 9 add only 1 on side 2. Alignment 5 and unknown values keep the base margin.
                switch (alignment)
                {
                    case 1:
                        return ((side != 0) ? (num + Chart.frameThickness) : num);

                    case 3:
                        return ((side != 0) ? (num + Chart.frameThickness) : num);

                    case 4:
                        return ((side != 1) ? (num + Chart.frameThickness) : num);

                    case 6:
                        return ((side != 3) ? (num + Chart.frameThickness) : num);

                    case 7:
                    case 8:
                    case 9:
                        return ((side != 2) ? (num + Chart.frameThickness) : (num + 1));

                    case 2:
                        return ((side != 0) ? (num + Chart.frameThickness) : num);
                }
                return num;
            }
        }
    }
}
