/*
 * Draws bar layers: for each x value it works out the bar slot and the width of each sub-bar,
 * either from gap ratios or from fixed pixel widths, and groups datasets per dataset or per stack
 * group. Each group becomes one stacked, 100 percent or overlay bar, built by a painter that
 * stacks value segments from the base and then draws them. ForwardPainter draws vertical bars and
 * ReversePainter draws horizontal ones (SwapXY); each handles flat rounded rectangles, 3D
 * cylinders and extruded custom polygon shapes. Every drawn value leaves a BarCell in barCells,
 * which getImageMap turns into a hotspot outline, so paint must run first. Data labels are queued
 * in pendingLabels and rendered after all bars; legend icons reuse the same shape and color rules.
 */
namespace ChartDirector
{
    using System;
    using System.Collections.Generic;
    using ChartDirector.Internal;

    public class BarLayer : Layer
    {
        /// <summary>
        /// BorderColor starts at -2. layoutLegend passes that value to datasets whose EdgeColor is
        /// still -2 and only then replaces a remaining -2 with -65535, so the value must still be
        /// -2 when legend layout runs.
        /// </summary>
        internal BarLayer()
        {
            BorderColor = -2;
        }

        /// <summary>
        /// New datasets get EdgeColor -2 so that layoutLegend can give them the layer BorderColor.
        /// An edge color set on the dataset afterwards is kept, because layoutLegend only replaces
        /// -2.
        /// </summary>
        public override DataSet addDataSet(double[] data, int color, String name)
        {
            DataSet result = base.addDataSet(data, color, name);
            result.EdgeColor = -2;
            return result;
        }

        private const double externalHighlightAmount = 0.75;
        private const double internalHighlightAmount = 0.85;
        private const double borderLightAmount = 0.85;
        private const double border2LightAmount = 0.75;
        private const double bevelRatio = 1.6;
        /// <summary>
        /// Lighting table cached by the first GetLightingTable call. Later calls return this same
        /// array whatever width and height they pass, and nothing in this class resets it.
        /// </summary>
        private int[] mergeColors;
        /// <summary>
        /// Default bar outline in shape units. x runs from -500 to 500 across the bar and y from 0
        /// to 1000 along the depth direction; the painters' ToX and ToY scale these units to
        /// pixels.
        /// </summary>
        private static readonly int[] defaultBarShape = new int[] {-500, 0, 500, 0, 500,
            1000, -500, 1000};
        /// <summary>
        /// Set by setOverlapRatio. When sub-bars overlap (negative subBarGap) outside miniBar mode,
        /// paint draws them last to first, and reverseImageMapOrder also reads this flag.
        /// </summary>
        private bool reverseOverlap;
        /// <summary>
        /// Fixed bar width in pixels. paint and getDataOffset use it only when barGap is 1.7e+308,
        /// which setBarWidth sets.
        /// </summary>
        private int barWidth;
        /// <summary>
        /// Fixed sub-bar width, used only when subBarGap is 1.7e+308. The -1 passed by
        /// setBarWidth(int) leaves subBarGap unchanged, so sub-bars are still sized from the gap.
        /// </summary>
        private int subBarWidth;
        /// <summary>
        /// Hotspot records indexed [dataset][item]. paint reallocates them on every call and
        /// DrawBar fills them, so getImageMap returns null for every bar until the first paint.
        /// </summary>
        private BarCell[][] barCells;
        /// <summary>
        /// Corner radii from setRoundedCorners. DrawRect puts radii 1 and 2 at the value end of a
        /// bar and 4 and 3 at the base end, and replaces any negative radius with one derived from
        /// the bar thickness.
        /// </summary>
        internal int CornerRadius1;
        internal int CornerRadius2;
        internal int CornerRadius3;
        internal int CornerRadius4;
        /// <summary>
        /// Shape arrays keyed by getBarShapeKey. The dictionary is null until the first non-null
        /// setBarShape, and while it is null GetBarShape returns defaultBarShape.
        /// </summary>
        internal Dictionary<int, int[]> shapeOverrides;
        /// <summary>
        /// Fraction of each x slot left empty; 0.25 on a 30-pixel slot gives 22-pixel bars. The
        /// value 1.7e+308 switches to the fixed barWidth, and paint, getDataOffset and DrawBar each
        /// test for exactly -1.7e-100.
        /// </summary>
        private double barGap = 0.25;
        /// <summary>
        /// Gap between sub-bars as a fraction of one sub-bar width. setOverlapRatio stores a
        /// negative value here to make sub-bars overlap.
        /// </summary>
        private double subBarGap = 0.2;
        /// <summary>
        /// With the default -1, every segment label passes the size test and gets the segment
        /// length as its box size. With 0 or more, labels on shorter segments are dropped and the
        /// rest get -1 as their box size.
        /// </summary>
        private int minLabelSize = -1;
        /// <summary>
        /// Minimum pixel length for the hotspot of the head segment of a flat bar. GetShapePoints
        /// pads shorter ones on one side, chosen by the base direction.
        /// </summary>
        internal int MinImageMapSize = 5;
        /// <summary>
        /// Labels queued while bars are painted. paint clears the list at its start and renders it
        /// after every bar is drawn, so no later bar paints over a label.
        /// </summary>
        private List<PendingLabel> pendingLabels = new List<PendingLabel>();
        /// <summary>
        /// Legend icon size from setIconSize. A value of -1 or less falls back to the other
        /// dimension or to the legend key size; 0 in either disables the icon.
        /// </summary>
        private int iconWidth = -1;
        private int iconHeight = -1;

        /// <summary>
        /// Builds the Phong table from BorderLighting when it is a cylinder-effect code, otherwise
        /// from the default cylinder effect, and keeps the result in mergeColors.
        /// </summary>
        private int[] GetLightingTable(int width, int height)
        {
            if (mergeColors == null)
                mergeColors = Chart.BuildPhongLightingTable(Chart.IsCylinderEffectCode(BorderLighting) ?
                    BorderLighting : Chart.cylinderEffect(), width, height);
            return mergeColors;
        }

        /// <summary>
        /// Unlike GetLightingTable, this builds a new bar lighting table on every call. The color
        /// is graded along the line from (x1,y1) to (x2,y2); the painters pass one segment's span.
        /// </summary>
        private int GetLightingColor(int color, double brightness, int x1, int y1, int x2, int y2)
        {
            int[] table = Chart.BuildBarLightingTable(BorderLighting, brightness);
            return Drawing.linearLightingColor(table, null, color, x1, y1, x2, y2);
        }

        /// <summary>
        /// Resolves an edge or border color. -1 gives -16777216, which callers compare against to
        /// fall back to the fill color. -2 gives baseColor scaled by brightness, and any other
        /// value goes through getARGBColor. With a bar-lighting code and 3D depth, -1 is treated as
        /// -2, so at brightness 0.75 a 3D bar gets an edge darker than its face.
        /// </summary>
        internal int GetBarColor(int color, int baseColor, double brightness)
        {
            if (Chart.IsBarLightingCode(BorderLighting) && color == -1)
            {
                if (DepthX != 0 || DepthY != 0)
                    color = -2;
            }
            if (color == -1)
                return -16777216;
            if (color == -2)
                return Drawing.adjustBrightness(baseColor, brightness);
            return Drawing.getARGBColor(color);
        }

        /// <summary>
        /// A shape array shorter than six entries whose first entry is 0 also counts as empty.
        /// defaultBarShape has eight entries starting with -500, so it fails this test and flat
        /// default bars take the shaped and lit drawing paths.
        /// </summary>
        internal static bool IsEmptyShape(int[] barShape)
        {
            // if it is absent or empty, it is the default shape (a plain rect)
            return (null == barShape) || (0 == barShape.Length) || ((barShape.Length < 6) &&
                (barShape[0] == 0));
        }

        /// <summary>
        /// Passing 1.7e+308 as subBarGap leaves the current sub-bar gap unchanged; the one-argument
        /// overload relies on this to change only barGap.
        /// </summary>
        public virtual void setBarGap(double barGap, double subBarGap)
        {
            this.barGap = barGap;
            if (subBarGap != 1.7e+308)
                this.subBarGap = subBarGap;
        }

        public virtual void setBarGap(double barGap)
        {
            setBarGap(barGap, 1.7e+308);
        }

        /// <summary>
        /// Setting barGap to 1.7e+308 makes paint and getDataOffset use barWidth instead of a
        /// gap-derived width. subBarGap is replaced only when a positive subBarWidth is given, so
        /// setBarWidth(w) still sizes sub-bars from the gap.
        /// </summary>
        public virtual void setBarWidth(int barWidth, int subBarWidth)
        {
            this.barWidth = barWidth;
            barGap = 1.7e+308;
            this.subBarWidth = subBarWidth;
            if (subBarWidth > 0)
                subBarGap = 1.7e+308;
        }

        public virtual void setBarWidth(int barWidth)
        {
            setBarWidth(barWidth, -1);
        }

        /// <summary>
        /// The ratio is stored negated in subBarGap. For 0.3 with two sub-bars in a 22-pixel slot,
        /// paint gives each (int)(22 / 1.7) = 12 pixels, and overlapOffset (22 - 24) / 1 = -2
        /// starts the second bar 10 pixels after the first, so they share two pixels.
        /// </summary>
        public virtual void setOverlapRatio(double overlapRatio, bool firstOnTop)
        {
            subBarGap = -overlapRatio;
            reverseOverlap = firstOnTop;
        }

        public virtual void setOverlapRatio(double overlapRatio)
        {
            setOverlapRatio(overlapRatio, true);
        }

        public virtual void setMinLabelSize(int size)
        {
            minLabelSize = size;
        }

        public virtual void setMinImageMapSize(int size)
        {
            MinImageMapSize = size;
        }

        /// <summary>
        /// Packs the group into the bits from 20 upward and the item into the low 20 bits. Group 2,
        /// item 5 gives 2097152 + 5 = 2097157; group -1, item -1 gives -1048576 + 1048575 = -1.
        /// </summary>
        private int getBarShapeKey(int dataGroup, int dataItem)
        {
            return (dataGroup << 20) + (dataItem & 0xfffff);
        }

        /// <summary>
        /// Converts the built-in shape code into a point array and then stores it exactly like a
        /// custom shape.
        /// </summary>
        public virtual void setBarShape(int shape, int dataGroup, int dataItem)
        {
            setBarShape2(Chart.GetShapePoints(shape), dataGroup, dataItem);
        }

        public virtual void setBarShape(int shape, int dataGroup)
        {
            setBarShape(shape, dataGroup, -1);
        }

        public virtual void setBarShape(int shape)
        {
            setBarShape(shape, -1, -1);
        }

        /// <summary>
        /// A null shape removes the override for that key, so GetBarShape falls back to the next
        /// broader key. A -1 for group or item forms the wildcard keys that GetBarShape looks up.
        /// </summary>
        public virtual void setBarShape(int[] shape, int dataGroup, int dataItem)
        {
            int key = getBarShapeKey(dataGroup, dataItem);
            if (null == shape)
            {
                if (null != shapeOverrides)
                    shapeOverrides.Remove(key);
            }
            else
            {
                if (null == shapeOverrides)
                    shapeOverrides = new Dictionary<int, int[]>();
                shapeOverrides[key] = shape;
            }
        }

        public virtual void setBarShape(int[] shape, int dataGroup)
        {
            setBarShape(shape, dataGroup, -1);
        }

        public virtual void setBarShape(int[] shape)
        {
            setBarShape(shape, -1, -1);
        }

        public virtual void setBarShape2(int[] shape, int dataGroup, int dataItem)
        {
            setBarShape(shape, dataGroup, dataItem);
        }

        public virtual void setBarShape2(int[] shape, int dataGroup)
        {
            setBarShape(shape, dataGroup, -1);
        }

        public virtual void setBarShape2(int[] shape)
        {
            setBarShape(shape, -1, -1);
        }

        /// <summary>
        /// -2147483647 marks an omitted radius, which the four-argument overload fills in.
        /// </summary>
        public virtual void setRoundedCorners()
        {
            setRoundedCorners(-2147483647, -2147483647, -2147483647, -2147483647);
        }

        public virtual void setRoundedCorners(int radius)
        {
            setRoundedCorners(radius, -2147483647, -2147483647, -2147483647);
        }

        public virtual void setRoundedCorners(int r1, int r2)
        {
            setRoundedCorners(r1, r2, -2147483647, -2147483647);
        }

        /// <summary>
        /// One radius r gives r, r, 0, 0, so only the value-end corners are rounded. Two radii (5,
        /// 2) give 5, 5, 2, 2, and four are used as given. With no arguments the value end gets a
        /// negative radius, which DrawRect later replaces with its default, and the base end stays
        /// square.
        /// </summary>
        public virtual void setRoundedCorners(int r1, int r2, int r3, int r4)
        {
            if (r2 == -2147483647)
            {
                r2 = r1;
                r3 = r4 = 0;
            }
            else if (r3 == -2147483647)
            {
                r3 = r4 = r2;
                r2 = r1;
            }
            CornerRadius1 = r1;
            CornerRadius2 = r2;
            CornerRadius3 = r3;
            CornerRadius4 = r4;
        }

        /// <summary>
        /// Average spacing of the x values, used to size the end slots; x from 0 to 10 over 6
        /// points gives 2. Fewer than two points, or a zero span, gives 1.
        /// </summary>
        private double lastBarWidth()
        {
            double dataWidth = GetMaxX() - GetMinX();
            return ((PointCount >= 2) && (dataWidth > 0)) ? dataWidth / (PointCount - 1) :
                1;
        }

        /// <summary>
        /// Returns the pixel offset of a sub-bar's centre from its x-slot centre, using the same
        /// width rules as paint. barNo centres the indices: with 3 bars, datasets 0, 1 and 2 give
        /// -1, 0 and 1. Example: a 300-pixel span over 10 points gives 30 pixels; barGap 0.25 gives
        /// 22; subBarGap 0.2 gives (int)(22 / 3.4) = 6 plus (22 - 18) / 2 = 2, so 8, and dataset 0
        /// is offset by -8.
        /// </summary>
        internal override int getDataOffset(int dataSet)
        {
            int numBars = (DataCombineMethod == 3) ? DataSets.Count : DataGroupNames.Count;

            if ((PointCount == 0) || (numBars < 2))
                return 0;
            double barNo = (2.0 * dataSet - numBars + 1) / 2;

            double lastWidth = lastBarWidth();
            double dataWidth = (double)Math.Abs(getXCoor(GetMaxX() + lastWidth / 2) - getXCoor(
                GetMinX() - lastWidth / 2)) / PointCount;

            // With barGap -1.7e-100 the whole pixel slot is divided evenly among the sub-bars,
            // with no gaps.
            if (-1.7e-100 == barGap)
                return (int)Math.Round(barNo * dataWidth / numBars);

            int maxBarWidth = Math.Max(1, this.barWidth);
            if (1.7e+308 != this.barGap)
                maxBarWidth = Math.Max(1, (int)(dataWidth * (1 - this.barGap)));

            // With subBarGap -1.7e-100 the gap-reduced bar width is divided evenly, which matches
            // the split paint uses in miniBar mode.
            if (-1.7e-100 == subBarGap)
                return (int)Math.Round(barNo * maxBarWidth / numBars);

            int subBarWidth1 = this.subBarWidth;
            if (1.7e+308 != this.subBarGap)
                subBarWidth1 = Math.Max(1, (int)(maxBarWidth / (numBars + subBarGap * (
                    numBars - 1))));

            // Spreads the pixels lost to truncation over the steps between sub-bars, as
            // overlapOffset does in paint. The amount is negative when the sub-bars overlap.
            if ((numBars > 1) && (0 != subBarGap))
                subBarWidth1 += (int)(((double)maxBarWidth - (double)(subBarWidth1 * numBars)) / (
                    numBars - 1));

            return (int)Math.Round(barNo * subBarWidth1);
        }

        /// <summary>
        /// Tries the most specific override first: (group, item), then (any group, item), then
        /// (group, any item), then (any, any), and finally defaultBarShape. The group is the
        /// dataset index when DataCombineMethod is 3, otherwise the dataset's StackGroup.
        /// </summary>
        private int[] GetBarShape(int dataSet, int dataItem)
        {
            int barDataGroup = (DataCombineMethod == 3) ? dataSet : getDataSet(dataSet).
                StackGroup;
            if (null == this.shapeOverrides)
                return defaultBarShape;
            int[] shape = MathUtil.lookupValue<int, int[]>(this.shapeOverrides, getBarShapeKey(
                barDataGroup, dataItem), null);
            if (null == shape)
                shape = MathUtil.lookupValue<int, int[]>(this.shapeOverrides, getBarShapeKey(-1,
                    dataItem), null);
            if (null == shape)
                shape = MathUtil.lookupValue<int, int[]>(this.shapeOverrides, getBarShapeKey(
                    barDataGroup, -1), null);
            if (null == shape)
                shape = MathUtil.lookupValue<int, int[]>(this.shapeOverrides, getBarShapeKey(-1, -1),
                    null);
            if (null == shape)
                shape = defaultBarShape;
            return shape;
        }

        public virtual void setIconSize(int height, int width)
        {
            this.iconHeight = height;
            this.iconWidth = width;
        }

        public virtual void setIconSize(int size)
        {
            setIconSize(size, -1);
        }

        /// <summary>
        /// True when reverseOverlap and SwapXY are equal, and false when exactly one of them is
        /// set.
        /// </summary>
        internal override bool reverseImageMapOrder()
        {
            return !reverseOverlap ^ SwapXY;
        }

        internal override void layoutLegend()
        {
            // Set the legend key border color to the dataset or bar layer border color.
            for (int i = 0; i < DataSets.Count; ++i)
            {
                // A dataset still at -2 takes the layer BorderColor. If that is also -2 and no
                // shape overrides exist, it becomes -1, which GetBarColor turns into -16777216, so
                // plain bars get no separate edge. With overrides it stays -2, and GetBarColor
                // derives the edge from the fill color.
                DataSet d = getDataSet(i);
                if (d.EdgeColor == -2)
                    d.EdgeColor = BorderColor;
                if (d.EdgeColor == -2)
                    if ((null == shapeOverrides) || (0 == shapeOverrides.Count))
                        d.EdgeColor = -1;
            }
            // The layer's own -2 is replaced only after every dataset has copied it, so this step
            // must come after the loop.
            if (BorderColor == -2)
                BorderColor = -65535;

            base.layoutLegend();
        }

        internal override void addLegendKey(int dataSetId)
        {
            // Adds a legend entry at the dataset's legend z position; its icon comes from
            // CreateLegendIcon and may be null.
            OwnerChart.getLegend().AddEntry(getLegendZ(dataSetId), new Layer.LegendKeyProvider(
                this, dataSetId), getDataSet(dataSetId).DataColor, 0, CreateLegendIcon(dataSetId));
        }

        internal override void addDummyKey(int dataSetId)
        {
            // Dummy keys use int.MaxValue as their z value and have no key provider.
            OwnerChart.getLegend().AddEntry(int.MaxValue, null, getDataSet(dataSetId).
                DataColor, 0, CreateLegendIcon(dataSetId));
        }

        internal override int onGetIcon(int dataSetNo)
        {
            // The registered BarIcon rebuilds its icon through CreateLegendIcon each time it
            // renders, so the icon reflects the layer settings at that moment.
            return OwnerChart.drawArea.AddRegisteredShape(new BarIcon(this, dataSetNo));
        }

        /// <summary>
        /// Uses the shape of the first item that has a value. Returns a RectIcon for a flat bar
        /// with an empty shape, an ImageTile of the shape for 3D bars, or null.
        /// </summary>
        internal DrawLayer CreateLegendIcon(int dataSetNo)
        {
            DataSet dataSet = getDataSet(dataSetNo);

            // Puts the dataset color into table entry -65529 before the icon's colors are worked
            // out, as the painting code does before each bar.
            Drawing.SetColorTableEntry(dataSet.DataColor, -65529);

            // Skips leading 1.7e+308 values but stops at the last item, so a dataset with no
            // usable values takes its last item's shape.
            int firstItem = 0;
            while ((null != dataSet.Values) && ((firstItem + 1) < dataSet.Values.Length) &&
                (dataSet.Values[firstItem] == 1.7e+308))
                ++firstItem;

            int[] barShape = GetBarShape(dataSetNo, firstItem);

            bool rectangular = (DepthX == 0) && (DepthY == 0) && IsEmptyShape(barShape);

            // No icon when either size is 0, or when the bar is flat but its shape is not empty.
            // Because defaultBarShape does not count as empty, flat bars with the default shape
            // get no icon from here.
            if ((0 == iconWidth) || (0 == iconHeight) || ((DepthX == 0) && (DepthY == 0) &&
                !rectangular))
                return null;

            LegendBox legendBox = OwnerChart.getLegend();
            // One given size serves for both: setIconSize(12) leaves the width at -1, so the width
            // becomes 12 too. If neither size is positive, the legend key size is used, or 10 when
            // that is not positive either.
            int width = (this.iconWidth <= 0) ? this.iconHeight : this.iconWidth;
            int height = (this.iconHeight <= 0) ? this.iconWidth : this.iconHeight;
            if (height <= 0)
            {
                height = legendBox.GetKeyHeight();
                if (height <= 0)
                    height = 10;

                width = legendBox.GetKeyWidth();
                if (width <= 0)
                    width = 10;

                // Icons for custom shapes are made square from the smaller side plus one; a 10 by
                // 12 key gives 11 by 11.
                if ((null != shapeOverrides) && (0 != shapeOverrides.Count) && !rectangular)
                    height = width = Math.Min(height, width) + 1;
            }

            if (rectangular)
                return new RectIcon(this, width, height, dataSet.DataColor, dataSet.EdgeColor);

            // If the edge resolves to -16777216 while bit 4096 of the lighting code is set and the
            // default shape is in use, the edge is derived from the fill at brightness 0.75
            // instead.
            int edgeColor = GetBarColor(dataSet.EdgeColor, dataSet.DataColor, 0.75);
            if ((edgeColor == -16777216) && ((Math.Abs(BorderLighting) & 4096) != 0) &&
                (barShape == defaultBarShape))
                edgeColor = GetBarColor(-2, dataSet.DataColor, 0.75);
            return new ImageTile(barShape, width, height, dataSet.DataColor, edgeColor);
        }

        internal override void paint()
        {
            if (PointCount <= 0)
                return;

            // Allocates one BarCell slot per data value in every dataset. Slots for missing values
            // or culled bars stay null, and getImageMap reports those as having no hotspot.
            barCells = new BarCell[DataSets.Count][];
            for (int i1 = 0; i1 < DataSets.Count; ++i1)
                barCells[i1] = new BarCell[MathUtil.ArrayLength(getDataSet(i1).Values)];
            pendingLabels.Clear();

            double lastWidth = 1;
            int b = this.barWidth;
            bool miniBarBarGap = false;
            // With a gap, b is the slot width minus the gap: a 300-pixel span with 10 points and
            // barGap 0.25 gives (int)(300 * 0.75 / 10) = 22.
            if (1.7e+308 != barGap)
            {
                lastWidth = lastBarWidth();
                int dataWidth = Math.Abs(getXCoor(GetMaxX() + lastWidth / 2) -
                    getXCoor(GetMinX() - lastWidth / 2));
                b = Math.Max(1, (int)(dataWidth * (1 - barGap) / PointCount));
                // A negative barGap that still leaves b equal to the integer slot width selects
                // touching mode, in which each bar spans from midpoint to midpoint of its
                // neighbours. -1.7e-100 is such a value, because 1 - barGap rounds to exactly 1 in
                // double arithmetic.
                if ((barGap < 0) && (b == (dataWidth / PointCount)))
                {
                    miniBarBarGap = true;
                    b = Math.Max(1, (int)MathUtil.Round((double)(dataWidth / PointCount)));
                }
            }

            if (b <= 0)
                b = 1;

            // Number of side-by-side sub-bars per x: one per dataset when DataCombineMethod is 3,
            // otherwise one per data group.
            int dataSetCount = (DataCombineMethod == 3) ? DataSets.Count : DataGroupNames.Count
                ;

            int s1 = this.subBarWidth;
            bool miniBar = miniBarBarGap;

            // Sub-bar width from the gap: b 22, three sub-bars and subBarGap 0.2 give (int)(22 /
            // 3.4) = 6. A negative gap that leaves s1 equal to b divided by the count, such as
            // -1.7e-100, switches to an exact even split (miniBar).
            if (1.7e+308 != subBarGap)
            {
                s1 = Math.Max(1, (int)(b / (dataSetCount + subBarGap * (dataSetCount -
                    1))));
                if ((subBarGap < 0) && (s1 == (b / dataSetCount)))
                    miniBar = true;
            }

            // Extra step between sub-bars that absorbs pixels lost to truncation: (22 - 18) / 2 =
            // 2, so sub-bars start 8 pixels apart. With subBarGap 0 it stays 0 and sub-bars abut.
            int overlapOffset = 0;
            if (dataSetCount > 1 && 0 != subBarGap)
                overlapOffset = (int)(((double)b - (double)(s1 * dataSetCount)) / (dataSetCount -
                    1));
            bool reverseX = OwnerChart.xAxis().IsReversedRange();

            for (int xIndex = 0; xIndex < PointCount; ++xIndex)
            {
                // On a reversed x axis the x indices are visited from last to first.
                int xLayoutIndex = reverseX ? (PointCount - xIndex - 1) : xIndex;
                double x2 = getXValue(xLayoutIndex);
                if (x2 != 1.7e+308)
                {
                    // middleX starts as the left edge of the slot (centre minus b/2) and endX as
                    // its right edge; later steps move middleX to the first sub-bar's left edge.
                    int middleX = getXCoor(x2) - b / 2;
                    int endX = middleX + b - 1;
                    // In touching mode the slot edges become the midpoints to the neighbouring x
                    // values, so the bars cover the axis without gaps. Under SwapXY the edges are
                    // swapped first, and they are put back in order at the end.
                    if (miniBarBarGap)
                    {
                        if (SwapXY)
                        {
                            int temp = middleX;
                            middleX = endX;
                            endX = temp;
                        }

                        // the start x is the middle of this bar and the previous bar
                        int prev = OwnerChart.xAxis().IsReversedRange() ? xLayoutIndex + 1 :
                            xLayoutIndex - 1;
                        // prev is the neighbour on one side, chosen by axis direction. If that
                        // neighbour's value is 1.7e+308, the b-based edge is kept.
                        if (MathUtil.IsBetween(0, prev, PointCount - 1))
                        {
                            double prevValue = getXValue(prev);
                            if (prevValue != 1.7e+308)
                                middleX = ImageMapUtil.a((getExactXCoor(prevValue) +
                                    getExactXCoor(x2)) / 2);
                        }
                        else
                        {
                            // An end bar has no neighbour, so its edge lies half of lastBarWidth
                            // beyond its x value, and it is snapped to the plot edge when it falls
                            // within b/5 pixels of it.
                            middleX = ImageMapUtil.a(getExactXCoor(x2 + lastWidth / (
                                reverseX ? 2 : -2)));
                            if (SwapXY)
                            {
                                if ((PlotX + PlotWidth - middleX) < b / 5)
                                    middleX = PlotX + PlotWidth;
                            }
                            else if ((middleX - PlotX) < b / 5)
                                middleX = PlotX;
                        }

                        // the end x is the middle of this bar and the next bar
                        int next = xLayoutIndex * 2 - prev;
                        // next is prev mirrored about the current index (next = 2 * index - prev),
                        // so it is the neighbour on the opposite side.
                        if (MathUtil.IsBetween(0, next, PointCount - 1))
                        {
                            double nextValue = getXValue(next);
                            if (nextValue != 1.7e+308)
                                endX = ImageMapUtil.a((getExactXCoor(nextValue) +
                                    getExactXCoor(x2)) / 2);
                        }
                        else
                        {
                            endX = ImageMapUtil.a(getExactXCoor(x2 + lastWidth / (
                                reverseX ? -2 : 2)));
                            if (SwapXY)
                            {
                                if ((endX - PlotX) < b / 5)
                                    endX = PlotX;
                            }
                            else if ((PlotX + PlotWidth - endX) < b / 5)
                                endX = PlotX + PlotWidth;
                        }

                        if (endX < middleX)
                        {
                            int temp = middleX;
                            middleX = endX;
                            endX = temp;
                        }
                    }

                    // the width of this set of bars
                    int totalBarWidth = endX - middleX + 1;
                    // Centres the group of sub-bars in the slot: 3 sub-bars of 6 pixels with a
                    // step offset of 2 take 3*6 + 2*2 = 22 pixels, so a 22-pixel slot needs no
                    // shift. Skipped in miniBar mode, where the slot is split exactly.
                    if ((dataSetCount > 0) && !miniBar)
                    {
                        // center the set of bars within the available width
                        int barWidth1 = dataSetCount * s1 + (dataSetCount - 1) * overlapOffset;
                        middleX += (totalBarWidth - barWidth1) / 2;
                    }

                    // draw each bar
                    for (int j = 0; j < dataSetCount; ++j)
                    {
                        // Sub-bars are drawn in reverse order under SwapXY, or for overlapping
                        // bars with reverseOverlap set, which paints dataset 0 last so it ends up
                        // on top. Because of the XOR, both conditions together restore the normal
                        // order.
                        int barIndex = SwapXY ^ (reverseOverlap && (subBarGap < 0) && !miniBar)
                            ? (dataSetCount - j - 1) : j;
                        int barDataGroup = (DataCombineMethod == 3) ? barIndex : getDataGroupBegin(
                            barIndex);
                        // Sub-bar slots whose group starts beyond the dataset count are left
                        // empty.
                        if (barDataGroup < DataSets.Count)
                        {
                            int barDataGroup2 = (DataCombineMethod == 3) ? (barIndex + 1) :
                                getDataGroupEnd(barIndex);
                            // Offset of this sub-bar within the slot; index 2 with width 6 and
                            // step offset 2 starts 16 pixels in.
                            int width = barIndex * (s1 + overlapOffset);
                            int w = s1;
                            // miniBar mode splits totalBarWidth in proportion: 30 pixels for 3
                            // sub-bars gives starts 0, 10 and 20 with widths 11, 11 and 10, so
                            // adjacent sub-bars share one pixel column.
                            if (miniBar)
                            {
                                width = totalBarWidth * barIndex / dataSetCount;
                                if ((barIndex + 1) < dataSetCount)
                                    w = (totalBarWidth * (barIndex + 1) / dataSetCount) -
                                        width + 1;
                                else
                                    w = totalBarWidth - width;
                            }
                            // Methods 1 and 3 stack, method 4 stacks to 100 percent, and any other
                            // value overlays the group's datasets in one bar.
                            switch (DataCombineMethod)
                            {
                                case 1:
                                case 3:
                                    // Stacked
                                    DrawStacked(barDataGroup, barDataGroup2, xLayoutIndex,
                                        middleX + width, w);
                                    break;

                                case 4:
                                    // 100%
                                    DrawPercentage(barDataGroup, barDataGroup2, xLayoutIndex,
                                        middleX + width, w);
                                    break;

                                default:
                                    // Overlay
                                    DrawOverlay(barDataGroup, barDataGroup2, xLayoutIndex,
                                        middleX + width, w);
                                    break;
                            }
                        }
                    }
                }
            }

            for (int k = 0; k < pendingLabels.Count; ++k)
                pendingLabels[k].Render(this);
        }

        /// <summary>
        /// Returns the stored hotspot outline. For a negative dataSet it returns the bounding box
        /// (minX, minY, maxX, maxY) of every dataset's hotspot at that item.
        /// </summary>
        internal override int[] getImageMap(int dataSet, int dataItem)
        {
            if (dataSet < 0)
            {
                // combined hotspot for all datasets
                int minX = int.MaxValue;
                int minY = int.MaxValue;
                int maxX = -2147483647;
                int maxY = -2147483647;
                for (int extDataSet = 0; extDataSet < MathUtil.ArrayLength(barCells); ++
                    extDataSet)
                {
                    int[] m1 = getImageMap(extDataSet, dataItem);
                    if (MathUtil.ArrayLength(m1) >= 3)
                    {
                        // A three-entry hotspot is read as centre x, centre y and radius, and
                        // enlarged to its bounding square; longer ones are read as x, y pairs.
                        if (m1.Length == 3)
                        {
                            minX = Math.Min(minX, m1[0] - m1[2]);
                            maxX = Math.Max(maxX, m1[0] + m1[2]);
                            minY = Math.Min(minY, m1[1] - m1[2]);
                            maxY = Math.Max(maxY, m1[1] + m1[2]);
                        }
                        else
                        {
                            for (int i2 = 0; i2 < m1.Length; i2 += 2)
                            {
                                minX = Math.Min(minX, m1[i2]);
                                maxX = Math.Max(maxX, m1[i2]);
                                minY = Math.Min(minY, m1[i2 + 1]);
                                maxY = Math.Max(maxY, m1[i2 + 1]);
                            }
                        }
                    }
                }
                // Null when no dataset gave a usable hotspot, because minX then stays above maxX.
                return (minX <= maxX) ? new int[] {minX, minY, maxX, maxY} : null;
            }

            if (!MathUtil.IsValidIndex(this.barCells, dataSet))
                return null;
            BarCell[] dataSetRects = this.barCells[dataSet];
            if (!MathUtil.IsValidIndex(dataSetRects, dataItem))
                return null;
            BarCell m = dataSetRects[dataItem];
            return (null != m) ? m.GetImageMap() : null;
        }

        /// <summary>
        /// Returns null when both ends lie beyond the same side of the plot range, so that bar gets
        /// no cells or labels. Otherwise both ends are clamped into the plot range.
        /// </summary>
        private BarPainter CreatePainter(int start, int end, int dataSet, int dataItem)
        {
            if (start < PlotX && end < PlotX || start > PlotX + PlotWidth && end > PlotX +
                PlotWidth)
                return null;
            start = MathUtil.Clamp(PlotX, start, PlotX + PlotWidth);
            end = MathUtil.Clamp(PlotX, end, PlotX + PlotWidth);
            int[] shape = GetBarShape(dataSet, dataItem);
            double baseCoor;
            bool baseReversed;
            // For per-dataset stacking, or stacking with several groups, the base comes from the y
            // axis of the group's first dataset, so groups on different axes each get their own
            // base. Otherwise the layer-wide base is used.
            if (DataCombineMethod == 3 || DataCombineMethod == 1 && DataGroupNames.Count > 1)
            {
                Axis axis = ResolveAxis(getDataSet(DataCombineMethod == 3 ? dataSet :
                    getDataGroupBegin(getDataSet(dataSet).StackGroup)).YAxis);
                baseCoor = ClampBaseY(axis);
                baseReversed = IsBaseReversed(axis);
            }
            else
            {
                baseCoor = GetBaseYCoor();
                baseReversed = IsBaseInverted();
            }
            // Under SwapXY bars run horizontally and are drawn by ReversePainter.
            if (SwapXY)
                return new ReversePainter(this, shape, start, end, baseCoor, baseReversed);
            return new ForwardPainter(this, shape, start, end, baseCoor, baseReversed);
        }

        private void AddPendingLabel(int dataSet, int dataItem, double value, TextBoxImpl style,
            int x, int y, int alignment, int width, int height)
        {
            // Captures table entry -65529 as ARGB at queue time, because every bar drawn
            // afterwards overwrites that entry.
            pendingLabels.Add(new PendingLabel(dataSet, dataItem, value, style, x, y, alignment,
                width, height, Drawing.getARGBColor(-65529)));
        }

        private void DrawAggregateLabel(int dataSet, int labelGroup, int dataItem, double value,
            LabelPlacement placement)
        {
            // An outside label on a 3D bar is drawn at once; every other label is queued to draw
            // after the bars.
            if (!placement.IsInside)
            {
                if (DepthX != 0 || DepthY != 0)
                {
                    drawTextLabel(dataSet, dataItem, value, getDataLabelStyle(labelGroup, dataItem),
                        placement.LabelX, placement.LabelY, placement.LabelAlign);
                    return;
                }
            }
            AddPendingLabel(dataSet, dataItem, value, getDataLabelStyle(labelGroup, dataItem),
                placement.LabelX, placement.LabelY, placement.LabelAlign, -1, -1);
        }

        private void DrawAggregateLabel(int dataSet, int dataItem, double value,
            LabelPlacement placement)
        {
            // Uses the dataset id as its own label group.
            DrawAggregateLabel(dataSet, dataSet, dataItem, value, placement);
        }

        /// <summary>
        /// Adds the points to one painter in list order, so each segment starts where the previous
        /// one going the same way ended, and records a BarCell per point. It then has the painter
        /// draw and queues the segment labels; it returns null when the bar lies off the plot.
        /// </summary>
        private BarPainter DrawBar(int dataSet, int dataItem, int x, int width,
            List<ValuePoint> points)
        {
            BarPainter painter = CreatePainter(x, x + width - 1, dataSet, dataItem);
            if (painter == null)
                return null;

            for (int i = 0; i < points.Count; i++)
            {
                ValuePoint point = points[i];
                DataSet d = getDataSet(point.DataSetIndex);
                Drawing.SetColorTableEntry(d.DataColor, -65529);
                barCells[point.DataSetIndex][dataItem] = painter.AddValue(point.Position,
                    d.DataColor, d.EdgeColor);
            }

            DataSet first = getDataSet(dataSet);
            Drawing.SetColorTableEntry(first.DataColor, -65529);
            // touching is true when barGap, or for per-dataset stacking subBarGap, is exactly
            // -1.7e-100. It keeps glass or lit flat bars from being widened by a pixel at one side
            // (see DrawSegment).
            painter.Finish(barGap == -1.7e-100 || DataCombineMethod == 3 && subBarGap ==
                -1.7e-100);

            // minPos and maxPos record how far the stack has reached on each side of the base, so
            // each label box covers only its own segment: with base 200 and positions 150 then
            // 100, the boxes run 200 to 150 and 150 to 100.
            double minPos = GetBaseYCoor();
            double maxPos = minPos;
            for (int i = 0; i < points.Count; i++)
            {
                ValuePoint point = points[i];
                DataSet d = getDataSet(point.DataSetIndex);
                Drawing.SetColorTableEntry(d.DataColor, -65529);
                double basePos = point.Position <= minPos ? minPos : maxPos;
                minPos = Math.Min(minPos, point.Position);
                maxPos = Math.Max(maxPos, point.Position);
                TextBoxImpl style = FindLabelStyle(point.DataSetIndex, dataItem);
                // A text color of -16777216 suppresses the label.
                if (style.TextColor != -16777216)
                {
                    int labelWidth = Math.Abs((int)point.Position - (int)basePos);
                    int labelHeight = -1;
                    if (labelWidth >= minLabelSize)
                    {
                        if (minLabelSize >= 0)
                            labelWidth = -1;
                        // Under SwapXY the segment length is passed as the label height instead of
                        // its width.
                        if (SwapXY)
                        {
                            int temp = labelWidth;
                            labelWidth = labelHeight;
                            labelHeight = temp;
                        }
                        LabelPlacement placement = painter.GetLabelPosition(style.Alignment,
                            basePos, point.Position);
                        AddPendingLabel(point.DataSetIndex, dataItem, point.Value, style,
                            placement.LabelX, placement.LabelY, placement.LabelAlign, labelWidth,
                            labelHeight);
                    }
                }
            }
            return painter;
        }

        /// <summary>
        /// Positive and negative values accumulate separately: 3, -2, 4 end at the positions for 3,
        /// -2 and 7, with totals 7 and -2. Values of 1.7e+308 are skipped.
        /// </summary>
        private void DrawStacked(int begin, int end, int dataItem, int x, int width)
        {
            List<ValuePoint> points = new List<ValuePoint>();
            DataSet first = getDataSet(begin);
            double positiveTotal = 0;
            double negativeTotal = 0;
            for (int i = begin; i < end; i++)
            {
                double value = GetDataValue(i, dataItem);
                if (value != 1.7e+308)
                {
                    if (value < 0)
                    {
                        negativeTotal += value;
                        points.Add(new ValuePoint(value, getExactYCoor(negativeTotal, first.YAxis),
                            i));
                    }
                    else
                    {
                        positiveTotal += value;
                        points.Add(new ValuePoint(value, getExactYCoor(positiveTotal, first.YAxis),
                            i));
                    }
                }
            }
            // Nothing is drawn when every value in the group is missing.
            if (points.Count <= 0)
                return;

            BarPainter painter = DrawBar(begin, dataItem, x, width, points);
            if (painter == null)
                return;

            // Aggregate labels use negative ids, -StackGroup - 2: group 0 gives -2 and group 1
            // gives -3. With per-dataset stacking and a single group name, the label style comes
            // from the first dataset instead.
            int labelGroup = getDataSet(begin).StackGroup;
            if (3 == DataCombineMethod && DataGroupNames.Count == 1)
                labelGroup = begin;
            Drawing.SetColorTableEntry(first.DataColor, -65529);
            // The positive total is labelled when it is positive or when there are no negatives,
            // so an all-zero stack still gets a total label. A negative total gets its own label.
            if (positiveTotal > 0 || negativeTotal == 0)
                DrawAggregateLabel(-getDataSet(begin).StackGroup - 2, -labelGroup - 2, dataItem,
                    positiveTotal, painter.GetLabel(getExactYCoor(positiveTotal, first.YAxis)));
            if (negativeTotal < 0)
                DrawAggregateLabel(-getDataSet(begin).StackGroup - 2, -labelGroup - 2, dataItem,
                    negativeTotal, painter.GetLabel(getExactYCoor(negativeTotal, first.YAxis)));
        }

        /// <summary>
        /// Each segment ends at its cumulative share: if SumValues gives 4 for the values 1 and 3,
        /// the segments end at 25 and 100 percent.
        /// </summary>
        private void DrawPercentage(int begin, int end, int dataItem, int x, int width)
        {
            List<ValuePoint> points = new List<ValuePoint>();
            DataSet first = getDataSet(begin);
            double total = SumValues(begin, end, dataItem);
            // A non-positive total is replaced by minus the CountZeroValues result, so a count of
            // 4 gives -4 and four values split evenly at 25, 50, 75 and 100 percent. If the count
            // is 0, the total stays 0 and every point sits at 100.
            if (0 >= total)
                total = -CountZeroValues(begin, end, dataItem);
            double runningTotal = 0;
            int count = 0;
            for (int i = begin; i < end; i++)
            {
                double value = GetDataValue(i, dataItem);
                if (value != 1.7e+308)
                {
                    double percentage;
                    if (total < 0)
                        percentage = 100.0 * ++count / -total;
                    else if (total == 0)
                        percentage = 100;
                    else
                        percentage = (runningTotal += Math.Abs(value)) / total * 100;
                    points.Add(new ValuePoint(value, getExactYCoor(percentage, first.YAxis), i));
                }
            }
            if (points.Count <= 0)
                return;

            BarPainter painter = DrawBar(begin, dataItem, x, width, points);
            if (painter == null)
                return;

            Drawing.SetColorTableEntry(first.DataColor, -65529);
            // The aggregate label shows runningTotal, which stays 0 when the total was replaced,
            // and is placed at the 100 percent position.
            DrawAggregateLabel(-getDataSet(begin).StackGroup - 2, dataItem, runningTotal,
                painter.GetLabel(getExactYCoor(100.0, first.YAxis)));
        }

        /// <summary>
        /// Each value is measured from the base on its own dataset's y axis. Sorting by magnitude
        /// lets the painter stack them: values 2 and 5 become segments from 0 to 2 and from 2 to 5,
        /// so the smaller value stays visible over the larger.
        /// </summary>
        private void DrawOverlay(int begin, int end, int dataItem, int x, int width)
        {
            List<ValuePoint> points = new List<ValuePoint>();
            double minValue = 0;
            double maxValue = 0;
            int minDataSet = -1;
            int maxDataSet = -1;
            for (int i = begin; i < end; i++)
            {
                double value = GetDataValue(i, dataItem);
                if (value != 1.7e+308)
                {
                    // maxValue starts at 0 and uses >=, so a zero value is still recorded as the
                    // maximum; minValue records only negatives.
                    if (value >= maxValue)
                    {
                        maxValue = value;
                        maxDataSet = i;
                    }
                    if (value < minValue)
                    {
                        minValue = value;
                        minDataSet = i;
                    }
                    points.Add(new ValuePoint(value, getExactYCoor(value, getDataSet(i).YAxis), i));
                }
            }
            if (points.Count <= 0)
                return;

            points.Sort();
            BarPainter painter = DrawBar(begin, dataItem, x, width, points);
            if (painter == null)
                return;

            // Labels the largest value and the most negative value, each drawn with its own
            // dataset's color in entry -65529.
            if (maxDataSet >= 0)
            {
                Drawing.SetColorTableEntry(getDataSet(maxDataSet).DataColor, -65529);
                DrawAggregateLabel(-getDataSet(begin).StackGroup - 2, dataItem, maxValue,
                    painter.GetLabel(getExactYCoor(maxValue, getDataSet(maxDataSet).YAxis)));
            }
            if (minDataSet >= 0)
            {
                Drawing.SetColorTableEntry(getDataSet(minDataSet).DataColor, -65529);
                DrawAggregateLabel(-getDataSet(begin).StackGroup - 2, dataItem, minValue,
                    painter.GetLabel(getExactYCoor(minValue, getDataSet(minDataSet).YAxis)));
            }
        }

        /// <summary>
        /// Keeps the painter, the segment's pixel range ordered so v1 &lt;= v2, and its add order.
        /// The hotspot outline is computed only when getImageMap asks for it.
        /// </summary>
        private class BarCell
        {
            internal BarCell() : this(null, 0, 0, 0)
            {
            }

            internal BarCell(BarPainter layout, int v1, int v2, int index)
            {
                this.layout = layout;
                this.v1 = Math.Min(v1, v2);
                this.v2 = Math.Max(v1, v2);
                this.index = index;
            }

            internal int[] GetImageMap()
            {
                return (null != layout) ? layout.GetShapePoints(v1, v2, index) : null;
            }

            private BarPainter layout;

            private int v1;

            private int v2;

            private int index;
        }

        /// <summary>
        /// A painter collects one bar's segments through AddValue and draws them in Finish.
        /// Afterwards it still serves label positions and hotspot outlines, as BarCell and the
        /// label code keep using it.
        /// </summary>
        private abstract class BarPainter
        {
            internal abstract BarCell AddValue(double position, int color, int edgeColor);

            internal abstract void Finish(bool touching);

            internal abstract LabelPlacement GetLabel(double position);

            internal abstract LabelPlacement GetLabelPosition(int alignment, double basePos,
                double position);

            internal abstract int[] GetShapePoints(int v1, int v2, int index);

            /// <summary>
            /// Number of outline segments for an ellipse, from the larger radius: 50 gives 12, 20
            /// gives 10, 5 gives 5 and 2 gives 4.
            /// </summary>
            internal static int GetRadius(int rx, int ry)
            {
                int r = Math.Max(rx, ry);
                if (r >= 44)
                    return r / 4;
                if (r < 10)
                    return Math.Max(4, r);
                return 10;
            }

            /// <summary>
            /// Approximates an ellipse with twice GetRadius points. With vertical true, x is
            /// sheared by the y offset; otherwise y is sheared by the x offset. An edge of
            /// -16777216 falls back to the fill color.
            /// </summary>
            internal static void DrawRoundIcon(DrawArea d, int cx, int cy, int rx, int ry,
                bool vertical, int edgeColor, int fillColor)
            {
                int count = 2 * GetRadius(rx, ry);
                double[] xs = new double[count];
                double[] ys = new double[count];
                for (int i = 0; i < count; i++)
                {
                    double angle = 2 * Math.PI * i / count;
                    double dx = rx * Math.Cos(angle);
                    double dy = ry * Math.Sin(angle);
                    ys[i] = cy - dy - (vertical ? 0 : dx);
                    xs[i] = cx + dx + (vertical ? dy : 0);
                }
                d.polygon(xs, ys, edgeColor == -16777216 ? fillColor : edgeColor, fillColor);
            }

            protected BarPainter()
            {
            }
        }

        /// <summary>
        /// Flat legend icon; GetZOrder reports its width and GetLayerCount its height. Render
        /// grades the fill across the width, or across the height under SwapXY, with the layer's
        /// cylinder table, and draws the border via GetBarColor at brightness 1, falling back to
        /// the fill.
        /// </summary>
        private class RectIcon : DrawLayer
        {
            public RectIcon(BarLayer parent, int iconWidth, int iconHeight, int fillColor, int
                borderColor)
            {
                this.parent = parent;
                this.iconWidth = iconWidth;
                this.iconHeight = iconHeight;
                this.fillColor = fillColor;
                this.borderColor = borderColor;
            }

            internal override int GetZOrder()
            {
                return this.iconWidth;
            }

            internal override int GetLayerCount()
            {
                return this.iconHeight;
            }

            internal override void Render(DrawArea d, int x, int y)
            {
                int colour;
                if (parent.SwapXY)
                    colour = d.linearLightingColor(parent.GetLightingTable(iconHeight, 0), null,
                        this.fillColor, 0, y, 0, y + iconHeight - 1);
                else
                    colour = d.linearLightingColor(parent.GetLightingTable(iconWidth, 0), null,
                        this.fillColor, x, 0, x + iconWidth - 1, 0);
                int borderColour = parent.GetBarColor(this.borderColor, colour, 1);
                if (borderColour == -16777216)
                    borderColour = colour;
                d.rect(x, y, x + iconWidth - 1, y + iconHeight - 1, borderColour, colour);
            }

            private BarLayer parent;

            private int iconWidth;

            private int iconHeight;

            private int fillColor;

            private int borderColor;
        }

        /// <summary>
        /// Where and how to draw a label. IsInside false makes DrawAggregateLabel draw a 3D bar's
        /// label immediately instead of queueing it.
        /// </summary>
        private class LabelPlacement
        {
            internal int LabelX;

            internal int LabelY;

            internal int LabelAlign;

            internal bool IsInside;

            internal LabelPlacement(int labelX, int labelY, int labelAlign, bool isInside)
            {
                LabelX = labelX;
                LabelY = labelY;
                LabelAlign = labelAlign;
                IsInside = isInside;
            }
        }

        /// <summary>
        /// Ordered by absolute value only; sign and dataset are ignored. List.Sort is not stable,
        /// so points of equal magnitude may come out in any order.
        /// </summary>
        private class ValuePoint : IComparable<ValuePoint>
        {
            internal double Value;

            internal double Position;

            internal int DataSetIndex;

            internal ValuePoint(double value, double position, int dataSetIndex)
            {
                Value = value;
                Position = position;
                DataSetIndex = dataSetIndex;
            }

            public virtual int CompareTo(ValuePoint obj)
            {
                double pos = Math.Abs(Value);
                double otherPos = Math.Abs(obj.Value);

                if (pos < otherPos)
                    return -1;
                if (pos > otherPos)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// AddValue stores the inner pixel end in Start, the outer end in Length, the fill color in
        /// DataSetIndex, the edge color in ItemIndex and the add order in Order. Sorting uses Start
        /// + Length, which is twice the segment midpoint.
        /// </summary>
        private struct SegmentKey : IComparable<SegmentKey>
        {
            internal int Start;

            internal int Length;

            internal int DataSetIndex;

            internal int ItemIndex;

            internal int Order;

            internal SegmentKey(int start, int length, int dataSetIndex, int itemIndex, int order)
            {
                Start = start;
                Length = length;
                DataSetIndex = dataSetIndex;
                ItemIndex = itemIndex;
                Order = order;
            }

            public int CompareTo(SegmentKey other)
            {
                int sum = Start + Length;
                int otherSum = other.Start + other.Length;
                if (sum < otherSum)
                    return -1;
                if (sum > otherSum)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Vertical bar painter. Pixel y grows downward, so headPos is the smallest coordinate
        /// reached (the upper end) and tailPos the largest; both start at the base.
        /// </summary>
        private class ForwardPainter : BarPainter
        {
            private BarLayer layer;
            private int[] shape;
            private int start;
            private int end;
            private double baseCoor;
            private bool baseReversed;
            private double headPos;
            private double tailPos;
            private int headColor;
            private int headEdgeColor;
            private int headOrder;
            private int tailOrder;
            private long[] sortedEdges;
            private bool clockwise;
            private double lightFactor;
            private int counter;
            private List<SegmentKey> segments = new List<SegmentKey>();

            internal ForwardPainter(BarLayer layer, int[] shape, int start, int end,
                double baseCoor, bool baseReversed)
            {
                this.layer = layer;
                this.shape = shape;
                this.start = start;
                this.end = end;
                this.baseCoor = baseCoor;
                this.baseReversed = baseReversed;
                this.headPos = baseCoor;
                this.tailPos = baseCoor;
                this.headColor = -1;
                headEdgeColor = -1;
                headOrder = -1;
                tailOrder = -1;
                counter = 0;
            }

            /// <summary>
            /// Trace with base 200: 150 gives the segment 200 to 150 and head 150; 100 gives 150 to
            /// 100 and head 100; 230 gives 200 to 230 and tail 230. A value equal to its starting
            /// point adds no segment but still returns a BarCell.
            /// </summary>
            internal override BarCell AddValue(double position, int color, int edgeColor)
            {
                counter++;
                double other = position <= headPos ? headPos : tailPos;
                int pos1 = ToPixel(position);
                int pos2 = ToPixel(other);
                if (position != other)
                    segments.Add(new SegmentKey(pos2, pos1, color, edgeColor, counter));
                // The head color follows the latest value at or above the head. On an exact tie
                // the later value wins unless the base is reversed.
                if (headColor == -1 || position < headPos || position == headPos && !baseReversed)
                {
                    headColor = color;
                    headEdgeColor = edgeColor;
                    headOrder = counter;
                }
                // tailOrder follows the latest value below the current head, with the tie rule
                // opposite to the head's.
                if (tailOrder == -1 || position > headPos || position == headPos && baseReversed)
                    tailOrder = counter;
                if (position <= headPos)
                    headPos = position;
                else
                    tailPos = position;
                return new BarCell(this, pos2, pos1, counter);
            }

            internal override void Finish(bool touching)
            {
                // Sorting and then reversing puts segments in descending midpoint order, so lower
                // segments draw first and upper ones paint over them. Zero-length segments are
                // skipped, except the last one of a flat bar whose ends coincide, so a zero-height
                // bar is still drawn.
                segments.Sort();
                segments.Reverse();
                int top = ToPixel(headPos);
                int bottom = ToPixel(tailPos);
                bool flat = top == bottom && layer.DepthX == 0 && layer.DepthY == 0;
                for (int i = 0; i < segments.Count; i++)
                {
                    SegmentKey s = segments[i];
                    if (s.Start != s.Length || flat && i == segments.Count - 1)
                        DrawSegment(s.Start, s.Length, s.DataSetIndex, s.ItemIndex, touching,
                            s.Order);
                    // A cap goes at a segment's upper end when the next segment's stored color is
                    // -16777216. The final cap at the head uses the head's colors, and DrawCap
                    // draws nothing for flat bars.
                    if (i != segments.Count - 1 && segments[i + 1].DataSetIndex == -16777216)
                        DrawCap(Math.Min(s.Start, s.Length), s.DataSetIndex, s.ItemIndex);
                }
                DrawCap(top, headColor, headEdgeColor);
            }

            /// <summary>
            /// Values past the base go inside at the tail with alignment 8; all others go above the
            /// head, shifted by the 3D depth, with alignment 2 and IsInside false.
            /// </summary>
            internal override LabelPlacement GetLabel(double position)
            {
                if (IsPastBase(position))
                    return new LabelPlacement((start + end + 1) / 2, (int)MathUtil.Round(tailPos),
                        8, true);
                return new LabelPlacement((start + end + 1) / 2 + layer.DepthX,
                    (int)MathUtil.Round(headPos - layer.DepthY), 2, false);
            }

            internal override LabelPlacement GetLabelPosition(int alignment, double basePos,
                double position)
            {
                // Alignment defaults to 8 and is flipped vertically for segments below the base,
                // or at a reversed base. x is aligned within the bar width and y within the
                // segment's span.
                if (alignment < 0)
                    alignment = 8;
                if (basePos > baseCoor || position > baseCoor || basePos == baseCoor &&
                    position == baseCoor && baseReversed)
                    alignment = ImageMapUtil.FlipVertical(alignment);
                int x = start + DrawArea.AlignOffsetX(end - start + 1, alignment);
                int low = (int)Math.Round(Math.Min(basePos, position));
                int high = (int)Math.Round(Math.Max(basePos, position));
                int y = low + DrawArea.AlignOffsetY(high - low + 1, alignment);
                return new LabelPlacement(x, y, alignment, true);
            }

            internal override int[] GetShapePoints(int v1, int v2, int index)
            {
                int extraX = layer.DepthX;
                int extraY = layer.DepthY;
                bool mirroredBar = index == headOrder;

                if ((extraX != 0) || (extraY != 0))
                {
                    // Cylinder outline: an arc of the top ellipse over half a turn from angle1,
                    // then the same x values in reverse, shifted down by dataX, to close the side.
                    // numSegments is half the larger radius, clamped to 1..12. For the head
                    // segment the arc's y values are reflected about centerY and stored in reverse
                    // order.
                    if ((shape == null) || (shape.Length < 6))
                    {
                        int pixelX = (end - start) / 2;
                        int pixelY = extraY / 2;
                        int centerX = start + pixelX + pixelY;
                        int centerY = v1 - pixelY;
                        int dataX = v2 - v1;

                        int numSegments = MathUtil.Clamp(1, Math.Max(pixelX, pixelY) / 2, 12);

                        int[] points = new int[(numSegments + 1) * 4];
                        double angle1 = Math.Atan2(pixelY, pixelX);
                        for (int i = 0; i <= numSegments; i++)
                        {
                            double angle = angle1 - Math.PI * i / numSegments;
                            int x1 = (int)Math.Round(pixelX * Math.Cos(angle));
                            int y1 = (int)Math.Round(pixelY * Math.Sin(angle));
                            int i2 = i * 2;
                            points[i2] = centerX + x1 + y1;
                            if (mirroredBar)
                                points[numSegments * 2 - i2 + 1] = centerY + y1;
                            else
                                points[i2 + 1] = centerY - y1;

                            points[points.Length - i2 - 2] = points[i2];
                            points[points.Length - i2 - 1] = centerY - y1 + dataX;
                        }
                        return points;
                    }

                    // For custom shapes, the shoelace sum gives the winding (negative means
                    // clockwise) and the loop finds the vertices with the least and greatest
                    // projected x. For defaultBarShape with positive DepthX the sum is 2000000,
                    // the extremes are vertices 0 and 2, and offset comes out as 2.
                    int area = 0;
                    int p = shape.Length / 2;
                    int x2 = shape[shape.Length - 2];
                    int y2 = shape[shape.Length - 1];

                    // these variables record the min and max x values in the polygon
                    int minX = int.MaxValue;
                    int maxX = -2147483647;
                    int minXIndex = -1;
                    int maxXIndex = -1;
                    for (int j = 0; j < p; ++j)
                    {
                        int j2 = j * 2;
                        int x3 = shape[j2];
                        int y3 = shape[j2 + 1];
                        area += x2 * y3 - y2 * x3;
                        x2 = x3;
                        y2 = y3;

                        int mX = ToX(x3, y3);
                        if (mX < minX)
                        {
                            minX = mX;
                            minXIndex = j;
                        }

                        if (mX > maxX)
                        {
                            maxX = mX;
                            maxXIndex = j;
                        }
                    }

                    bool isClockwise = area < 0;
                    // offset counts the vertex steps from the left extreme to the right extreme
                    // along the winding; for clockwise shapes the walk starts at the right extreme
                    // instead.
                    int offset = (maxXIndex - minXIndex + p) % p;
                    if (isClockwise)
                        offset = p - offset;

                    int baseIndex = isClockwise ? maxXIndex : minXIndex;

                    // The head outline walks all p vertices plus two, using the vertex at offset
                    // twice, first at v2 and then at v1, so every vertex of the shape is included.
                    if (mirroredBar)
                    {
                        int[] points = new int[p * 2 + 4];
                        for (int k = 0; k <= (p + 1); ++k)
                        {
                            int idx = (baseIndex + k - (k > offset ? 1 : 0)) % p * 2;
                            int rx = shape[idx];
                            int ry = shape[idx + 1];
                            int movex = ToX(rx, ry);
                            int movey = ToY(rx, ry);
                            int i2 = k * 2;
                            points[i2] = movex;
                            points[i2 + 1] = ((k > offset) ? v1 : v2) - movey;
                        }
                        return points;
                    }
                    else
                    {
                        // Other segments get a band: offset + 1 vertices at v1, then the same
                        // vertices in reverse at v2. For defaultBarShape that is 3 + 3 points in
                        // 12 ints.
                        int[] points = new int[(offset + 1) * 4];
                        for (int k = 0; k <= offset; ++k)
                        {
                            int idx = (baseIndex + k) % p * 2;
                            int rx = shape[idx];
                            int ry = shape[idx + 1];
                            int movex = ToX(rx, ry);
                            int movey = ToY(rx, ry);
                            int i2 = k * 2;
                            points[i2] = movex;
                            points[i2 + 1] = v1 - movey;
                            points[points.Length - i2 - 2] = movex;
                            points[points.Length - i2 - 1] = v2 - movey;
                        }
                        return points;
                    }
                }

                // Flat head segments shorter than MinImageMapSize are lengthened: with size 5 and
                // a segment from 100 to 102 on a normal base, v1 becomes 98.
                if (mirroredBar && (v2 - v1) < layer.MinImageMapSize)
                {
                    if (baseReversed)
                        v2 = v1 + layer.MinImageMapSize + 1;
                    else
                        v1 = v2 - layer.MinImageMapSize + 1;
                }
                return new int[] {start, v1, end, v2};
            }

            /// <summary>
            /// Maps shape units to pixels: x from -500 to 500 spans start to end, and y adds up to
            /// DepthX. With start 100, end 120 and DepthX 10, the point (500, 1000) gives 100 +
            /// 30500/1000 = 130.
            /// </summary>
            private int ToX(int x, int y)
            {
                return start + ((end - start) * (x + 500) + layer.DepthX * y + 500) / 1000;
            }

            /// <summary>
            /// Upward pixel offset along the depth: y 1000 gives DepthY.
            /// </summary>
            private int ToY(int x, int y)
            {
                return (layer.DepthY * y + 500) / 1000;
            }

            /// <summary>
            /// Builds count+1 points of a half ellipse with x sheared by dy, then the same points
            /// shifted by height in reverse order, forming the side face of a cylinder section. The
            /// outline traces count+2 lines, starting where the first arc ends (height &gt; 0) or
            /// at the last point.
            /// </summary>
            private void DrawCylinder(int cx, int cy, int rx, int ry, int height, int edgeColor,
                int fillColor)
            {
                DrawArea d = layer.Drawing;
                int count = GetRadius(rx, ry);
                double[] xs = new double[(count + 1) * 2];
                double[] ys = new double[(count + 1) * 2];
                double startAngle = Math.Atan2(ry, rx);
                for (int i = 0; i <= count; i++)
                {
                    double angle = startAngle - Math.PI * i / count;
                    double dx = rx * Math.Cos(angle);
                    double dy = ry * Math.Sin(angle);
                    ys[i] = cy - dy;
                    xs[i] = cx + dx + dy;
                    xs[xs.Length - i - 1] = xs[i];
                    ys[ys.Length - i - 1] = ys[i] + height;
                }
                // Only empty shapes get the cylinder lighting gradient, taken between the
                // projected left and right ends of the arc.
                if (IsEmptyShape(shape))
                {
                    int left = (int)Math.Ceiling(Math.Min(xs[0], xs[count]));
                    int right = (int)Math.Floor(Math.Max(xs[0], xs[count]));
                    int color = d.linearLightingColor(layer.GetLightingTable(rx, ry), null,
                        fillColor, left, 0, right, 0);
                    d.polygon(xs, ys, color, color);
                }
                else
                    d.polygon(xs, ys, fillColor, fillColor);

                if (edgeColor != -16777216 && edgeColor != fillColor)
                {
                    int next = height > 0 ? count : xs.Length - 1;
                    for (int i = 0; i <= count + 1; i++)
                    {
                        int current = next;
                        next = (next + 1) % xs.Length;
                        d.DrawLineWidth(xs[current], ys[current], xs[next], ys[next], edgeColor, 1);
                    }
                }
            }

            /// <summary>
            /// Chooses a drawing path: a 3D cylinder for shape arrays under six entries, a 3D
            /// extruded polygon for other shapes, or a flat rounded rectangle whose lighting
            /// depends on the shape and the lighting code.
            /// </summary>
            private void DrawSegment(int fromPos, int toPos, int color, int edgeColor,
                bool touching, int order)
            {
                DrawArea d = layer.Drawing;
                int depthX = layer.DepthX;
                int depthY = layer.DepthY;
                int lighting = Chart.ApplyLightingDirection(layer.BorderLighting, 8);
                d.SetColorTableEntry(color, -65529);
                if (depthX != 0 || depthY != 0)
                {
                    if (shape == null || shape.Length < 6)
                    {
                        int rx = (end - start) / 2;
                        int ry = depthY / 2;
                        DrawCylinder(start + rx + ry, toPos - ry, rx, ry, fromPos - toPos,
                            layer.GetBarColor(edgeColor, color, IsEmptyShape(shape) ? 1 : 0.75),
                            color);
                        return;
                    }

                    // Edge order, winding and lightFactor are computed once per painter, and each
                    // painter draws a single bar.
                    if (sortedEdges == null)
                    {
                        int area = 0;
                        sortedEdges = new long[shape.Length / 2];
                        for (int i = 0; i < shape.Length; i += 2)
                        {
                            int x1 = shape[(i + shape.Length - 2) % shape.Length];
                            int y1 = shape[(i + shape.Length - 1) % shape.Length];
                            int x2 = shape[i];
                            int y2 = shape[i + 1];
                            int i2 = i / 2;
                            // the sort key is in the high bits and the shape index in the low 16 bits
                            sortedEdges[i2] = ((65536L - (y2 + y1) / 2) << 16) + (x2 + x1) / 2 *
                                (depthX >= 0 ? 1 : -1);
                            // The key holds 65536 minus the edge's mid y in the highest part, mid
                            // x (negated for negative depthX) below it, and the vertex offset in
                            // the low 16 bits. After sorting, masking keeps only the offset, so
                            // edges further back along the depth draw first.
                            sortedEdges[i2] = (sortedEdges[i2] << 16) + i;
                            area += x1 * y2 - y1 * x2;
                        }
                        Array.Sort(sortedEdges);
                        for (int j = 0; j < sortedEdges.Length; ++j)
                            sortedEdges[j] &= 65535L;
                        clockwise = area < 0;
                        lightFactor = 1 / (0.75 + depthY / Math.Sqrt(8.0 * (depthX * depthX +
                            depthY * depthY)));
                    }

                    for (int j = 0; j < sortedEdges.Length; ++j)
                    {
                        int k = (int)sortedEdges[j];
                        int x1 = shape[(k + shape.Length - 2) % shape.Length];
                        int y1 = shape[(k + shape.Length - 1) % shape.Length];
                        int x2 = shape[k];
                        int y2 = shape[k + 1];
                        int rx1 = ToX(x1, y1);
                        int rx2 = ToX(x2, y2);

                        // draw only surfaces that face the viewer
                        if (rx1 != rx2 && (rx2 > rx1 ^ clockwise))
                        {
                            // Face brightness is lightFactor times 0.75 plus a term from the cross
                            // product of the edge direction and the depth vector, signed by the
                            // winding, so faces turned differently get different shades.
                            double dx = (x2 - x1) / 1000.0;
                            double dy = (y2 - y1) / 1000.0;
                            double brightness = lightFactor * (0.75 + (dx * depthY - dy * depthX) *
                                (clockwise ? -1 : 1) / Math.Sqrt(8.0 * (dx * dx + dy * dy) *
                                (depthX * depthX + depthY * depthY)));
                            int offsetY1 = ToY(x1, y1);
                            int offsetY2 = ToY(x2, y2);
                            int low = Math.Min(toPos, fromPos);
                            int high = Math.Max(toPos, fromPos);
                            int surfaceColor;
                            if (Chart.IsBarLightingCode(lighting))
                                surfaceColor = GetShadedColor(color, brightness, low - offsetY1,
                                    high - offsetY1);
                            else
                                surfaceColor = d.adjustBrightness(color, brightness);
                            int surfaceEdge = layer.GetBarColor(edgeColor, surfaceColor, 0.75);
                            // Edges with equal shape y run parallel to the bar's front and are
                            // drawn as a rectangle; other edges become a slanted slab with three
                            // outline lines.
                            if (y1 == y2)
                            {
                                // With no edge color, the top of the rectangle is raised by one
                                // pixel.
                                int top = low - offsetY1 - (surfaceEdge == -16777216 ? 1 : 0);
                                int bottom = high - offsetY1;
                                d.rect(rx1, top, rx2, bottom, surfaceEdge, surfaceColor,
                                    Chart.IsBarLightingCode(lighting) ? 0 : lighting);
                            }
                            else
                            {
                                d.DrawSurfaceSlab(rx1, low - offsetY1, rx1, high - offsetY1 - 1,
                                    rx2 - rx1, offsetY2 - offsetY1, surfaceColor, surfaceColor, true);
                                d.line((double)rx1, (double)(fromPos - offsetY1), (double)rx1,
                                    (double)(toPos - offsetY1), surfaceEdge);
                                d.line((double)rx2, (double)(fromPos - offsetY2), (double)rx2,
                                    (double)(toPos - offsetY2), surfaceEdge);
                                d.line((double)rx1, (double)(high - offsetY1), (double)rx2,
                                    (double)(high - offsetY2), surfaceEdge);
                            }
                        }
                    }
                    return;
                }

                int fillColor = color;
                // For a flat bar with an empty shape, the fill is graded across the bar using the
                // cylinder table at half the bar width.
                if (IsEmptyShape(shape))
                {
                    int[] table = layer.GetLightingTable((end - start) / 2, 0);
                    fillColor = d.linearLightingColor(table, null, color, start, 0, end, 0);
                    int plainEdge = layer.GetBarColor(edgeColor, fillColor, 1);
                    DrawRect(start, toPos, end, fromPos, plainEdge == -16777216 ? fillColor :
                        plainEdge, fillColor, 0, order, false);
                    return;
                }

                // Bar-lighting codes grade the fill along the segment instead of across it.
                if (Chart.IsBarLightingCode(lighting))
                {
                    fillColor = GetShadedColor(fillColor, 1, fromPos, toPos);
                    int litEdge = layer.GetBarColor(edgeColor, fillColor, 0.75);
                    DrawRect(start, toPos, end, fromPos, litEdge == -16777216 ? fillColor :
                        litEdge, fillColor, 0, order, false);
                    return;
                }

                int barEdge = layer.GetBarColor(edgeColor, fillColor, 0.75);
                // With glass or lighting and no edge, the rectangle grows one pixel past each end
                // and side, and DrawRect enlarges its radii. Example: start 100, end 120, toPos
                // 50, fromPos 200 give 99, 49, 121, 201; when touching, the left edge stays at
                // 100.
                if (barEdge == -16777216 && Chart.HasGlassOrLighting(lighting))
                {
                    int lineDX = end - start >= 0 ? 1 : -1;
                    int lineDY = toPos - fromPos >= 0 ? 1 : -1;
                    int barX = !touching || lineDX < 0 ? start - lineDX : start;
                    int barY = toPos + lineDY;
                    int barX2 = !touching || lineDX > 0 ? end + lineDX : end;
                    int barY2 = fromPos - lineDY;
                    DrawRect(barX, barY, barX2, barY2, barEdge, fillColor, lighting, order, true);
                    return;
                }
                DrawRect(start, toPos, end, fromPos, barEdge == -16777216 ? fillColor : barEdge,
                    fillColor, lighting, order, false);
            }

            /// <summary>
            /// Rounds only a bar's outer corners. y1 &gt; y2 means the segment runs downward: the
            /// tail segment then takes radii 1 and 2 on its lower corners, and the head segment
            /// takes 4 and 3 when the head sits at the base. Upward segments mirror this, and a
            /// reversed x axis swaps left and right.
            /// </summary>
            private void DrawRect(int x1, int y1, int x2, int y2, int edgeColor, int fillColor,
                int lighting, int order, bool extend)
            {
                int radius1 = 0;
                int radius2 = 0;
                int radius3 = 0;
                int radius4 = 0;
                if (y1 > y2)
                {
                    if (order == tailOrder)
                    {
                        radius3 = layer.CornerRadius1;
                        radius4 = layer.CornerRadius2;
                    }
                    if (headPos == baseCoor && order == headOrder)
                    {
                        radius1 = layer.CornerRadius4;
                        radius2 = layer.CornerRadius3;
                    }
                }
                else
                {
                    if (order == headOrder)
                    {
                        radius1 = layer.CornerRadius1;
                        radius2 = layer.CornerRadius2;
                    }
                    if (tailPos == baseCoor && order == tailOrder)
                    {
                        radius3 = layer.CornerRadius4;
                        radius4 = layer.CornerRadius3;
                    }
                }

                if (layer.OwnerChart.xAxis().IsReversedRange())
                {
                    MathUtil.Swap(ref radius1, ref radius2);
                    MathUtil.Swap(ref radius3, ref radius4);
                }

                // automatically set the radius
                int size = Math.Abs(x1 - x2) + 1;
                // Default for negative radii, from the bar width: 40 pixels gives 5, 20 gives 3,
                // 10 gives 2 and 5 gives 1.
                int defaultRadius = (size + 4) / 8;
                if (defaultRadius < 3)
                {
                    if (size > 14)
                        defaultRadius = 3;
                    else if (size > 6)
                        defaultRadius = 2;
                }

                if (radius1 < 0)
                    radius1 = defaultRadius;
                if (radius2 < 0)
                    radius2 = defaultRadius;
                if (radius4 < 0)
                    radius4 = defaultRadius;
                if (radius3 < 0)
                    radius3 = defaultRadius;

                // extend is set when DrawSegment enlarged the rectangle by a pixel, so every
                // non-zero radius grows by one with it.
                if (extend)
                {
                    if (radius1 > 0)
                        radius1++;
                    if (radius2 > 0)
                        radius2++;
                    if (radius4 > 0)
                        radius4++;
                    if (radius3 > 0)
                        radius3++;
                }

                // DrawRoundRect receives the radii in the order 1, 2, 4, 3.
                layer.Drawing.DrawRoundRect(x1, y1, x2, y2, radius1, radius2, radius4, radius3,
                    edgeColor, fillColor, lighting);
            }

            /// <summary>
            /// Draws the top face at pos, for 3D bars only: an ellipse for short shape arrays,
            /// otherwise the shape's vertices projected through ToX and ToY.
            /// </summary>
            private void DrawCap(int pos, int color, int edgeColor)
            {
                DrawArea d = layer.Drawing;
                int depthX = layer.DepthX;
                int depthY = layer.DepthY;
                int lighting = Chart.ApplyLightingDirection(layer.BorderLighting, 8);
                if (depthX != 0 || depthY != 0)
                {
                    if (shape == null || shape.Length < 6)
                    {
                        int rx = (end - start) / 2;
                        int ry = depthY / 2;
                        int capColor = d.adjustBrightness(color, 0.85);
                        int capEdge = layer.GetBarColor(edgeColor, capColor, IsEmptyShape(shape) ?
                            1 : 0.75);
                        DrawRoundIcon(d, start + rx + ry, pos - ry, rx, ry, true, capEdge, capColor);
                        return;
                    }

                    int[] xs = new int[shape.Length / 2];
                    int[] ys = new int[xs.Length];
                    for (int i = 0; i < xs.Length; i++)
                    {
                        int sx = shape[i * 2];
                        int sy = shape[i * 2 + 1];
                        xs[i] = ToX(sx, sy);
                        ys[i] = pos - ToY(sx, sy);
                    }

                    int topColor;
                    if (Chart.IsBarLightingCode(lighting))
                        topColor = GetShadedColor(color, -0.85, pos - depthY, pos);
                    else
                    {
                        // Without a bar-lighting code, bits 18 and 19 of the absolute lighting
                        // code choose brightness 1.6 when they equal 2, and 0.85 otherwise.
                        int code = Math.Abs(lighting) >> 16;
                        topColor = d.adjustBrightness(color, (code >> 2 & 3) == 2 ? 1.6 : 0.85);
                    }
                    int topEdge = layer.GetBarColor(edgeColor, topColor, 0.75);
                    d.polygon(xs, ys, topEdge, topColor);
                }
            }

            /// <summary>
            /// Vertical gradient between pos1 and pos2 at x 0, independent of argument order.
            /// </summary>
            private int GetShadedColor(int color, double brightness, int pos1, int pos2)
            {
                return layer.GetLightingColor(color, brightness, 0, Math.Min(pos1, pos2), 0,
                    Math.Max(pos1, pos2));
            }

            private bool IsPastBase(double position)
            {
                return position > baseCoor || position == baseCoor && baseReversed;
            }

            /// <summary>
            /// Rounds and clamps to -1..height+DepthY+1, so a far off-canvas position such as -5000
            /// becomes -1.
            /// </summary>
            private int ToPixel(double position)
            {
                return MathUtil.Clamp(-1, (int)MathUtil.Round(position), layer.Drawing.getHeight() +
                    layer.DepthY + 1);
            }
        }

        /// <summary>
        /// Horizontal bar painter. headPos is the largest x reached and tailPos the smallest, and
        /// the depth roles are swapped: shape x runs along DepthX and shape y across the bar.
        /// </summary>
        private class ReversePainter : BarPainter
        {
            private BarLayer layer;
            private int[] shape;
            private int start;
            private int end;
            private double baseCoor;
            private bool baseReversed;
            private double headPos;
            private double tailPos;
            private int headColor;
            private int headEdgeColor;
            private int headOrder;
            private int tailOrder;
            private long[] sortedEdges;
            private bool clockwise;
            private double lightFactor;
            private int counter;
            private List<SegmentKey> segments = new List<SegmentKey>();

            internal ReversePainter(BarLayer layer, int[] shape, int start, int end,
                double baseCoor, bool baseReversed)
            {
                this.layer = layer;
                this.shape = shape;
                this.start = start;
                this.end = end;
                this.baseCoor = baseCoor;
                this.baseReversed = baseReversed;
                this.tailPos = baseCoor;
                this.headPos = baseCoor;
                this.headColor = -1;
                headEdgeColor = -1;
                headOrder = -1;
                tailOrder = -1;
                counter = 0;
            }

            /// <summary>
            /// With base 100, positions 150 then 180 give segments 100 to 150 and 150 to 180, and
            /// 60 gives 100 to 60. The BarCell gets pos1 first, and BarCell reorders the pair
            /// itself.
            /// </summary>
            internal override BarCell AddValue(double position, int color, int edgeColor)
            {
                counter++;
                double other = position >= headPos ? headPos : tailPos;
                int pos1 = ToPixel(position);
                int pos2 = ToPixel(other);
                if (position != other)
                    segments.Add(new SegmentKey(pos2, pos1, color, edgeColor, counter));
                if (headColor == -1 || position > headPos || position == headPos && baseReversed)
                {
                    headColor = color;
                    headEdgeColor = edgeColor;
                    headOrder = counter;
                }
                if (tailOrder == -1 || position < headPos || position == headPos && !baseReversed)
                    tailOrder = counter;
                if (position >= headPos)
                    headPos = position;
                else
                    tailPos = position;
                return new BarCell(this, pos1, pos2, counter);
            }

            internal override void Finish(bool touching)
            {
                // Without the reverse used in ForwardPainter, segments draw in ascending midpoint
                // order, leftmost first; caps go at a segment's right end.
                segments.Sort();
                int left = ToPixel(tailPos);
                int right = ToPixel(headPos);
                bool flat = left == right && layer.DepthX == 0 && layer.DepthY == 0;
                for (int i = 0; i < segments.Count; i++)
                {
                    SegmentKey s = segments[i];
                    if (s.Start != s.Length || flat && i == segments.Count - 1)
                        DrawSegment(s.Start, s.Length, s.DataSetIndex, s.ItemIndex, touching,
                            s.Order);
                    if (i != segments.Count - 1 && segments[i + 1].DataSetIndex == -16777216)
                        DrawCap(Math.Max(s.Start, s.Length), s.DataSetIndex, s.ItemIndex);
                }
                DrawCap(right, headColor, headEdgeColor);
            }

            /// <summary>
            /// Draws the end face for 3D bars at pos: an ellipse with horizontal radius depthX/2
            /// for short shape arrays, otherwise the projected shape, at brightness 0.75.
            /// </summary>
            private void DrawCap(int pos, int color, int edgeColor)
            {
                DrawArea d = layer.Drawing;
                int depthX = layer.DepthX;
                int depthY = layer.DepthY;
                int lighting = Chart.ApplyLightingDirection(layer.BorderLighting, 4);
                if (depthX != 0 || depthY != 0)
                {
                    if (shape == null || shape.Length < 6)
                    {
                        int rx = depthX / 2;
                        int ry = (end - start) / 2;
                        int capColor = d.adjustBrightness(color, 0.75);
                        int capEdge = layer.GetBarColor(edgeColor, capColor, IsEmptyShape(shape) ?
                            1 : 0.75);
                        DrawRoundIcon(d, pos + rx, end - ry - rx, rx, ry, false, capEdge, capColor);
                        return;
                    }

                    int[] xs = new int[shape.Length / 2];
                    int[] ys = new int[xs.Length];
                    for (int i = 0; i < xs.Length; i++)
                    {
                        int sx = shape[i * 2];
                        int sy = shape[i * 2 + 1];
                        xs[i] = pos + ToX(sx, sy);
                        ys[i] = ToY(sx, sy);
                    }

                    int topColor;
                    if (Chart.IsBarLightingCode(lighting))
                        topColor = GetShadedColor(color, -0.75, pos + depthX, pos);
                    else
                        topColor = d.adjustBrightness(color, 0.75);
                    int topEdge = layer.GetBarColor(edgeColor, topColor, 0.75);
                    d.polygon(xs, ys, topEdge, topColor);
                }
            }

            /// <summary>
            /// Horizontal gradient from the larger x to the smaller, at y 0.
            /// </summary>
            private int GetShadedColor(int color, double brightness, int pos1, int pos2)
            {
                return layer.GetLightingColor(color, brightness, Math.Max(pos1, pos2), 0,
                    Math.Min(pos1, pos2), 0);
            }

            internal override LabelPlacement GetLabel(double position)
            {
                // Values right of the base, or at a reversed base, go outside past the head,
                // shifted by depth, with alignment 4; all others go inside at the tail with
                // alignment 6.
                if (IsPastBase(position))
                    return new LabelPlacement((int)MathUtil.Round(headPos + layer.DepthX),
                        (start + end) / 2 - layer.DepthY, 4, false);
                return new LabelPlacement((int)MathUtil.Round(tailPos), (start + end) / 2, 6,
                    true);
            }

            internal override LabelPlacement GetLabelPosition(int alignment, double basePos,
                double position)
            {
                // Alignment defaults to 6 and is flipped horizontally for segments left of the
                // base, or at a base that is not reversed.
                if (alignment < 0)
                    alignment = 6;
                if (basePos < baseCoor || position < baseCoor || basePos == baseCoor &&
                    position == baseCoor && !baseReversed)
                    alignment = ImageMapUtil.FlipHorizontal(alignment);
                int y = start + DrawArea.AlignOffsetY(end - start + 1, alignment);
                int low = (int)Math.Round(Math.Min(basePos, position));
                int high = (int)Math.Round(Math.Max(basePos, position));
                return new LabelPlacement(low + DrawArea.AlignOffsetX(high - low + 1, alignment), y,
                    alignment, true);
            }

            /// <summary>
            /// Same outlines as ForwardPainter with the axes swapped: the extremes are taken in
            /// projected y, and the segment ends v1 and v2 shift x.
            /// </summary>
            internal override int[] GetShapePoints(int v1, int v2, int index)
            {
                int extraX = layer.DepthX;
                int extraY = layer.DepthY;
                bool mirroredBar = index == headOrder;

                if ((extraX != 0) || (extraY != 0))
                {
                    if ((shape == null) || (shape.Length < 6))
                    {
                        int pixelX = extraX / 2;
                        int pixelY = (end - start) / 2;
                        int centerX = v1 + pixelX;
                        int centerY = end - pixelX - pixelY;
                        int dataX = v2 - v1;

                        int numSegments = MathUtil.Clamp(1, Math.Max(pixelX, pixelY) / 2, 12);

                        int[] points = new int[(numSegments + 1) * 4];
                        double angle1 = Math.Atan2(pixelY, pixelX);
                        for (int i = 0; i <= numSegments; i++)
                        {
                            double angle = angle1 + Math.PI * i / numSegments;
                            int x1 = (int)Math.Round(pixelX * Math.Cos(angle));
                            int y1 = (int)Math.Round(pixelY * Math.Sin(angle));
                            int i2 = i * 2;
                            points[i2 + 1] = centerY - y1 - x1;
                            if (mirroredBar)
                                points[numSegments * 2 - i2] = centerX - x1 + dataX;
                            else
                                points[i2] = centerX + x1 + dataX;

                            points[points.Length - i2 - 2] = centerX + x1;
                            points[points.Length - i2 - 1] = points[i2 + 1];
                        }
                        return points;
                    }

                    int area = 0;
                    int p = shape.Length / 2;
                    int x2 = shape[shape.Length - 2];
                    int y2 = shape[shape.Length - 1];

                    // these variables record the min and max y values in the polygon
                    int minY = int.MaxValue;
                    int maxY = -2147483647;
                    int minYIndex = -1;
                    int maxYIndex = -1;
                    for (int j = 0; j < p; ++j)
                    {
                        int j2 = j * 2;
                        int x3 = shape[j2];
                        int y3 = shape[j2 + 1];
                        area += x2 * y3 - y2 * x3;
                        x2 = x3;
                        y2 = y3;

                        int mY = ToY(x3, y3);
                        if (mY < minY)
                        {
                            minY = mY;
                            minYIndex = j;
                        }

                        if (mY > maxY)
                        {
                            maxY = mY;
                            maxYIndex = j;
                        }
                    }

                    bool isClockwise = area < 0;
                    int offset = (maxYIndex - minYIndex + p) % p;
                    if (isClockwise)
                        offset = p - offset;

                    int baseIndex = isClockwise ? maxYIndex : minYIndex;

                    if (mirroredBar)
                    {
                        int[] points = new int[p * 2 + 4];
                        for (int k = 0; k <= (p + 1); ++k)
                        {
                            int idx = (baseIndex + k - (k > offset ? 1 : 0)) % p * 2;
                            int rx = shape[idx];
                            int ry = shape[idx + 1];
                            int movex = ToX(rx, ry);
                            int movey = ToY(rx, ry);
                            int i2 = k * 2;
                            points[i2 + 1] = movey;
                            points[i2] = ((k > offset) ? v2 : v1) + movex;
                        }
                        return points;
                    }
                    else
                    {
                        int[] points = new int[(offset + 1) * 4];
                        for (int k = 0; k <= offset; ++k)
                        {
                            int idx = (baseIndex + k) % p * 2;
                            int rx = shape[idx];
                            int ry = shape[idx + 1];
                            int movex = ToX(rx, ry);
                            int movey = ToY(rx, ry);
                            int i2 = k * 2;
                            points[i2 + 1] = movey;
                            points[i2] = v1 + movex;
                            points[points.Length - i2 - 1] = movey;
                            points[points.Length - i2 - 2] = v2 + movex;
                        }
                        return points;
                    }
                }

                if (mirroredBar && (v2 - v1) < layer.MinImageMapSize)
                {
                    if (baseReversed)
                        v2 = v1 + layer.MinImageMapSize + 1;
                    else
                        v1 = v2 - layer.MinImageMapSize + 1;
                }
                return new int[] {v1, start, v2, end};
            }

            /// <summary>
            /// Depth offset only: x from -500 to 500 maps to 0..DepthX, so DepthX 10 and x 500 give
            /// 10500/1000 = 10.
            /// </summary>
            private int ToX(int x, int y)
            {
                return (layer.DepthX * (x + 500) + 500) / 1000;
            }

            /// <summary>
            /// Shape y 0 maps to end and y 1000 to start across the bar, and x lifts the point by
            /// up to DepthY.
            /// </summary>
            private int ToY(int x, int y)
            {
                return end - ((end - start) * y + layer.DepthY * (x + 500) + 500) / 1000;
            }

            /// <summary>
            /// Horizontal counterpart of the vertical DrawCylinder: the second arc is shifted by
            /// length along x rather than along y.
            /// </summary>
            private void DrawCylinder(int cx, int cy, int rx, int ry, int length, int edgeColor,
                int fillColor)
            {
                DrawArea d = layer.Drawing;
                int count = GetRadius(rx, ry);
                double[] xs = new double[(count + 1) * 2];
                double[] ys = new double[(count + 1) * 2];
                double startAngle = Math.Atan2(ry, rx);
                for (int i = 0; i <= count; i++)
                {
                    double angle = startAngle + Math.PI * i / count;
                    double dx = rx * Math.Cos(angle);
                    double dy = ry * Math.Sin(angle);
                    ys[i] = cy - dy - dx;
                    xs[i] = cx + dx;
                    xs[xs.Length - i - 1] = xs[i] + length;
                    ys[ys.Length - i - 1] = ys[i];
                }
                if (IsEmptyShape(shape))
                {
                    int top = (int)Math.Floor(Math.Min(ys[0], ys[count]));
                    int bottom = (int)Math.Ceiling(Math.Max(ys[0], ys[count]));
                    int color = d.linearLightingColor(layer.GetLightingTable(ry, rx), null,
                        fillColor, 0, bottom, 0, top);
                    d.polygon(xs, ys, color, color);
                }
                else
                    d.polygon(xs, ys, fillColor, fillColor);

                if (edgeColor != -16777216 && edgeColor != fillColor)
                {
                    int next = length > 0 ? xs.Length - 1 : count;
                    for (int i = 0; i <= count + 1; i++)
                    {
                        int current = next;
                        next = (next + 1) % xs.Length;
                        d.DrawLineWidth(xs[current], ys[current], xs[next], ys[next], edgeColor, 1);
                    }
                }
            }

            /// <summary>
            /// Same three paths as the vertical DrawSegment, with lighting direction code 4 and
            /// positions running along x.
            /// </summary>
            private void DrawSegment(int fromPos, int toPos, int color, int edgeColor,
                bool touching, int order)
            {
                DrawArea d = layer.Drawing;
                int depthX = layer.DepthX;
                int depthY = layer.DepthY;
                int lighting = Chart.ApplyLightingDirection(layer.BorderLighting, 4);
                d.SetColorTableEntry(color, -65529);
                if (depthX != 0 || depthY != 0)
                {
                    if (shape == null || shape.Length < 6)
                    {
                        int rx = depthX / 2;
                        int ry = (end - start) / 2;
                        DrawCylinder(toPos + rx, end - rx - ry, rx, ry, fromPos - toPos,
                            layer.GetBarColor(edgeColor, color, IsEmptyShape(shape) ? 1 : 0.75),
                            color);
                        return;
                    }

                    if (sortedEdges == null)
                    {
                        int area = 0;
                        sortedEdges = new long[shape.Length / 2];
                        for (int i = 0; i < shape.Length; i += 2)
                        {
                            int x1 = shape[(i + shape.Length - 2) % shape.Length];
                            int y1 = shape[(i + shape.Length - 1) % shape.Length];
                            int x2 = shape[i];
                            int y2 = shape[i + 1];
                            int i2 = i / 2;
                            // the sort key is in the high bits and the shape index in the low 16 bits
                            sortedEdges[i2] = ((65536L - (x2 + x1) / 2) << 16) + (y2 + y1) / 2 *
                                (depthY >= 0 ? -1 : 1);
                            // Sort key of 65536 minus mid x, then mid y negated when depthY is
                            // non-negative, then the vertex offset in the low 16 bits.
                            sortedEdges[i2] = (sortedEdges[i2] << 16) + i;
                            area += x1 * y2 - y1 * x2;
                        }
                        Array.Sort(sortedEdges);
                        for (int j = 0; j < sortedEdges.Length; ++j)
                            sortedEdges[j] &= 65535L;
                        clockwise = area < 0;
                        lightFactor = 1 / (0.75 + depthX / Math.Sqrt(8.0 * (depthX * depthX +
                            depthY * depthY)));
                    }

                    for (int j = 0; j < sortedEdges.Length; ++j)
                    {
                        int k = (int)sortedEdges[j];
                        int x1 = shape[(k + shape.Length - 2) % shape.Length];
                        int y1 = shape[(k + shape.Length - 1) % shape.Length];
                        int x2 = shape[k];
                        int y2 = shape[k + 1];
                        int ry1 = ToY(x1, y1);
                        int ry2 = ToY(x2, y2);

                        // draw only surfaces that face the viewer
                        if (ry1 != ry2 && (ry2 > ry1 ^ clockwise))
                        {
                            double dx = (x2 - x1) / 1000.0;
                            double dy = (y2 - y1) / 1000.0;
                            // Example: an edge with dx 1, dy 0 on a counter-clockwise shape gives
                            // max(0, -0.7) = 0, so brightness 0.5; dx -1 gives 0.5 + 0.35 = 0.85.
                            double brightness = 0.5 + 0.5 * Math.Max(0, (dy + 0.7 * dx) *
                                (clockwise ? 1 : -1)) / Math.Sqrt(dx * dx + dy * dy);
                            int offsetX1 = ToX(x1, y1);
                            int offsetX2 = ToX(x2, y2);
                            int low = Math.Min(toPos, fromPos);
                            int high = Math.Max(toPos, fromPos);
                            int surfaceColor;
                            if (Chart.IsBarLightingCode(lighting))
                                surfaceColor = GetShadedColor(color, brightness, low + offsetX1,
                                    high + offsetX1);
                            else
                                surfaceColor = d.adjustBrightness(color, brightness);
                            int surfaceEdge = layer.GetBarColor(edgeColor, surfaceColor, 0.75);
                            if (x1 == x2)
                            {
                                int left = low + offsetX1;
                                int right = high + offsetX1 + (surfaceEdge == -16777216 ? 1 : 0);
                                d.rect(left, ry1, right, ry2, surfaceEdge, surfaceColor,
                                    Chart.IsBarLightingCode(lighting) ? 0 : lighting);
                            }
                            else
                            {
                                d.DrawSurfaceSlab(low + offsetX1 + 1, ry1, high + offsetX1, ry1,
                                    offsetX2 - offsetX1, ry1 - ry2, surfaceColor, surfaceColor, true);
                                d.line((double)(toPos + offsetX1), (double)ry1, (double)(fromPos +
                                    offsetX1), (double)ry1, surfaceEdge);
                                d.line((double)(toPos + offsetX2), (double)ry2, (double)(fromPos +
                                    offsetX2), (double)ry2, surfaceEdge);
                                d.line((double)(low + offsetX1), (double)ry1, (double)(low +
                                    offsetX2), (double)ry2, surfaceEdge);
                            }
                        }
                    }
                    return;
                }

                int fillColor = color;
                if (IsEmptyShape(shape))
                {
                    int[] table = layer.GetLightingTable((end - start) / 2, 0);
                    fillColor = d.linearLightingColor(table, null, color, 0, start, 0, end);
                    int plainEdge = layer.GetBarColor(edgeColor, fillColor, 1);
                    DrawRect(toPos, start, fromPos, end, plainEdge == -16777216 ? fillColor :
                        plainEdge, fillColor, 0, order, false);
                    return;
                }

                if (Chart.IsBarLightingCode(lighting))
                {
                    fillColor = GetShadedColor(fillColor, 1, fromPos, toPos);
                    int litEdge = layer.GetBarColor(edgeColor, fillColor, 0.75);
                    DrawRect(toPos, start, fromPos, end, litEdge == -16777216 ? fillColor :
                        litEdge, fillColor, 0, order, false);
                    return;
                }

                int barEdge = layer.GetBarColor(edgeColor, fillColor, 0.75);
                if (barEdge == -16777216 && Chart.HasGlassOrLighting(lighting))
                {
                    // Grows the rectangle one pixel past each segment end and across the bar; when
                    // touching, the side at end is kept, as the vertical painter keeps its start
                    // side.
                    int lineDX = toPos - fromPos >= 0 ? 1 : -1;
                    int lineDY = end - start >= 0 ? 1 : -1;
                    int barX = toPos + lineDX;
                    int barY = !touching || lineDY > 0 ? start - lineDY : start;
                    int barX2 = fromPos - lineDX;
                    int barY2 = !touching || lineDY < 0 ? end + lineDY : end;
                    DrawRect(barX, barY, barX2, barY2, barEdge, fillColor, lighting, order, true);
                    return;
                }
                DrawRect(toPos, start, fromPos, end, barEdge == -16777216 ? fillColor : barEdge,
                    fillColor, lighting, order, false);
            }

            /// <summary>
            /// x1 &lt; x2 means the segment runs left of fromPos. The tail segment then takes radii
            /// 1 and 2 in slots 3 and 1, and a head at the base takes 4 and 3 in slots 4 and 2. A
            /// reversed x axis swaps slots 1 with 3 and 2 with 4, and the default radius uses the
            /// bar height.
            /// </summary>
            private void DrawRect(int x1, int y1, int x2, int y2, int edgeColor, int fillColor,
                int lighting, int order, bool extend)
            {
                int radius1 = 0;
                int radius2 = 0;
                int radius3 = 0;
                int radius4 = 0;
                if (x1 < x2)
                {
                    if (order == tailOrder)
                    {
                        radius3 = layer.CornerRadius1;
                        radius1 = layer.CornerRadius2;
                    }
                    if (headPos == baseCoor && order == headOrder)
                    {
                        radius4 = layer.CornerRadius4;
                        radius2 = layer.CornerRadius3;
                    }
                }
                else
                {
                    if (order == headOrder)
                    {
                        radius4 = layer.CornerRadius1;
                        radius2 = layer.CornerRadius2;
                    }
                    if (tailPos == baseCoor && order == tailOrder)
                    {
                        radius3 = layer.CornerRadius4;
                        radius1 = layer.CornerRadius3;
                    }
                }

                if (layer.OwnerChart.xAxis().IsReversedRange())
                {
                    MathUtil.Swap(ref radius1, ref radius3);
                    MathUtil.Swap(ref radius2, ref radius4);
                }

                // automatically set the radius
                int size = Math.Abs(y1 - y2) + 1;
                int defaultRadius = (size + 4) / 8;
                if (defaultRadius < 3)
                {
                    if (size > 14)
                        defaultRadius = 3;
                    else if (size > 6)
                        defaultRadius = 2;
                }

                if (radius1 < 0)
                    radius1 = defaultRadius;
                if (radius2 < 0)
                    radius2 = defaultRadius;
                if (radius4 < 0)
                    radius4 = defaultRadius;
                if (radius3 < 0)
                    radius3 = defaultRadius;

                if (extend)
                {
                    if (radius1 > 0)
                        radius1++;
                    if (radius2 > 0)
                        radius2++;
                    if (radius4 > 0)
                        radius4++;
                    if (radius3 > 0)
                        radius3++;
                }

                layer.Drawing.DrawRoundRect(x1, y1, x2, y2, radius1, radius2, radius4, radius3,
                    edgeColor, fillColor, lighting);
            }

            private bool IsPastBase(double position)
            {
                return position > baseCoor || position == baseCoor && baseReversed;
            }

            private int ToPixel(double position)
            {
                // Rounds and clamps to -DepthX-1..width+1, leaving room for the depth offset on
                // the left.
                return MathUtil.Clamp(-layer.DepthX - 1, (int)MathUtil.Round(position),
                    layer.Drawing.getWidth() + 1);
            }
        }

        /// <summary>
        /// Holds everything needed to draw one data or aggregate label after all bars are painted,
        /// including the color entry value at queue time.
        /// </summary>
        private class PendingLabel
        {
            private int dataSet;
            private int dataItem;
            private double value;
            private TextBoxImpl style;
            private int x;
            private int y;
            private int alignment;
            private int width;
            private int height;
            private int color;

            internal PendingLabel(int dataSet, int dataItem, double value, TextBoxImpl style, int x,
                int y, int alignment, int width, int height, int color)
            {
                this.dataSet = dataSet;
                this.dataItem = dataItem;
                this.value = value;
                this.style = style;
                this.x = x;
                this.y = y;
                this.alignment = alignment;
                this.width = width;
                this.height = height;
                this.color = color;
            }

            internal void Render(Layer layer)
            {
                layer.Drawing.getARGBColor(-65529);
                // Entry -65529 is set to the captured color both before and after drawTextLabel,
                // because bars painted since queueing have changed it.
                layer.Drawing.SetColorTableEntry(color, -65529);
                layer.drawTextLabel(dataSet, dataItem, value, style, x, y, alignment, width, height);
                layer.Drawing.SetColorTableEntry(color, -65529);
            }
        }

        /// <summary>
        /// Legend icon source that builds a new icon through CreateLegendIcon on every render and
        /// passes it to the legend's DrawKey.
        /// </summary>
        internal class BarIcon : Layer.LegendIconSource
        {
            private BarLayer parent;

            private int dataSetNo;

            internal BarIcon(BarLayer parent, int dataSetNo) : base(parent.getDataSet(dataSetNo))
            {
                this.parent = parent;
                this.dataSetNo = dataSetNo;
            }

            internal override void Render(DrawArea d, int x, int y)
            {
                GetLegend().DrawKey(d, x, y, Source.DataColor, 0, parent.CreateLegendIcon(
                    dataSetNo), null, -16777216);
            }
        }
    }
}
