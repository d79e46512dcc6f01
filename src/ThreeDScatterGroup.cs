/*
 * Holds one data series of a 3D scatter chart with its symbol, drop line and legend icon settings,
 * and draws its symbols through one SymbolMarker. The setDataSymbol overloads store fill and edge
 * colors and configure the marker; ApplyStyle then resolves the marker's colors, and PlaceSymbol
 * draws each point. Per-point coloring goes through color table entry -65529. When the fill color
 * is -65529 the marker is given that entry as its color, and SetSymbolColor writes the color axis
 * color for each point's z into it just before drawing.
 */
namespace ChartDirector {
    using System;
    using ChartDirector.Internal;

    //
    // This class is used by ThreeDScatterChart to represent a data group.
    //
    public class ThreeDScatterGroup {
        private int id;             // Data group id
        internal string name;     // Data group name
        internal double[] XData;    // x data series
        internal double[] YData;    // y data series
        internal double[] ZData;    // z data series

        private ThreeDScatterChart chart; // the parent chart
        private int xOffset;                // symbol x offset
        private int yOffset;                // symbol y offset
        private ChartDirector.Internal.SymbolMarker marker = new ChartDirector.Internal.SymbolMarker();    // the data symbol

        private int fillColor = -16777216; // fill color
        private int edgeColor = -65535;      // edge color;
        private int dropLineColor = -16777216;         // drop line color
        private int dropLineWidth;             // drop line width
        /// <summary>
        /// -1 in these three fields means not set: AddToLegend then uses the marker itself as the
        /// icon, a height of -1 follows the width, and SetupSymbolColor picks a color from the
        /// axis.
        /// </summary>
        private int iconWidth = -1;        // legend icon width
        private int iconHeight = -1;        // legend icon height
        private int iconColor = -1;        // legend icon color

        internal ThreeDScatterGroup(ThreeDScatterChart chart, int id,
            string name) {
            this.chart = chart;
            this.id = id;
            this.name = name;

            //
            // Default is no symbol offset
            //
            this.xOffset = this.yOffset = 0;
        }

        internal void SetData(double[] xData, double[] yData, double[] zData) {
            // NaN entries become Chart.NoValue in each stored series.
            this.XData = MathUtil.ReplaceNaN(MathUtil.CloneArray(xData),
                    Chart.NoValue);
            this.YData = MathUtil.ReplaceNaN(MathUtil.CloneArray(yData),
                    Chart.NoValue);
            this.ZData = MathUtil.ReplaceNaN(MathUtil.CloneArray(zData),
                    Chart.NoValue);
        }

        //
        // Prepare the legend for drawing
        //
        internal void AddToLegend() {
            // The marker is prepared before the early return, so this happens even for a group
            // with no name or a chart with no legend.
            this.marker.Prepare(this.chart.drawArea);
            if (chart.getLegend() == null || MathUtil.IsNullOrEmpty(this.name))
                return;

            int width = this.iconWidth;
            int height = this.iconHeight;

            //
            // Omit invisible icons.
            //
            if ((height == 0) || (width == 0)) return;

            // A negative width means no icon size was set, so the prepared marker's own draw area
            // serves as the icon; otherwise a ScatterLegendItem draws the symbol at the chosen
            // size, so setLegendIcon(12) yields a 12 by 12 icon.
            if (width < 0) {
                //
                // Default case - use symbol as legend icon
                //
                chart.getLegend().AddEntry(this.GetLegendKey(), new LegendTextFormatter(this),
                    -16777216, 0, this.marker.GetArea());
            } else {
                //
                // Default height to same as width
                //
                int actualHeight = height < 0 ? width : height;
                chart.getLegend().AddEntry(GetLegendKey(), new LegendTextFormatter(this),
                    -16777216, 0, new ScatterLegendItem(this, width, actualHeight));
            }
        }

        private void SetupSymbolColor() {
            int color = this.iconColor;
            // Without an explicit icon color the symbol takes the color axis color at the middle
            // of the axis range. On a log scale that is the geometric mean, signed like the
            // minimum (min 1, max 100 gives 10); otherwise it is the arithmetic mean (0 to 100
            // gives 50). A log range whose ends have opposite signs falls back to 1.
            if (color == -1) {
                ColorAxis axis = chart.colorAxis();
                double value = 0;
                if (axis.IsLogScale()) {
                    value = axis.getMaxValue() * axis.getMinValue();
                    value = value < 0 ? 1 : Math.Sqrt(value) *
                        MathUtil.Sign(axis.getMinValue());
                } else {
                    value = (axis.getMaxValue() + axis.getMinValue()) / 2;
                }
                this.SetSymbolColor(value);
            } else {
                // An explicit icon color is written directly into entry -65529.
                this.chart.drawArea.SetColorTableEntry(color, -65529);
            }
        }

        internal void ApplyStyle() {
            this.SetupSymbolColor();
            // An unset edge color of -1 is passed on as -65535.
            this.marker.ResolveColors(this.chart.drawArea, fillColor, edgeColor == -1 ? -65535 : edgeColor);
        }

        internal void DrawSymbol(DrawArea d, int x, int y, int width,
            int height) {
            this.SetupSymbolColor();
            // The symbol is centered in the icon box, so an icon at x 100 with width 12 is drawn
            // at x 106.
            this.marker.Draw(d, x + width / 2, y + height / 2, width, height);
        }

        //
        // Get the bounding box of the element. Add symbol x/y offset.
        //
        internal int[] GetSymbolBounds(double x, double y) {
            // The box is centered on the offset point, with an odd leftover pixel on the right and
            // bottom: a 5 pixel wide symbol at x 10.4 spans 8 to 13.
            int cx = (int)Math.Round(x) + this.xOffset;
            int cy = (int)Math.Round(y) + this.yOffset;
            DrawArea area = this.marker.GetArea();
            int width = area.getWidth();
            int height = area.getHeight();
            return new int[] {
                cx - width / 2, cy - height / 2,
                            cx + (width + 1) / 2, cy + (height + 1) / 2 };
        }

        private void SetSymbolColor(double z) {
            // A fill color of -65529 takes the color axis color at z; any other fill color is
            // written into the entry unchanged.
            this.chart.drawArea.SetColorTableEntry(fillColor == -65529 ? this.chart.colorAxis().getColor(z) :
                fillColor, -65529);
        }

        //
        // Draw a symbol at a specified point
        //
        internal void PlaceSymbol(double x, double y, double z) {
            // Refreshes the per-point entry for this z, then draws at the offset position with the
            // symbol's prepared size.
            this.SetSymbolColor(z);
            DrawArea area = this.marker.GetArea();
            this.marker.Draw(this.chart.drawArea,
                (int)MathUtil.Round(x) + this.xOffset, (int)MathUtil.Round(y) + this.yOffset,
                area.getWidth(), area.getHeight());
        }

        /// <summary>
        /// A drop line needs both a color other than -16777216 and a positive width; setDropLine()
        /// supplies -65535 and 1.
        /// </summary>
        internal bool HasDropLine() { return this.dropLineColor != -16777216 && this.dropLineWidth > 0; }

        //
        // Draw a drop line towards the bottom of the chart area
        //
        internal void DrawDropLine(double x0, double y0, double x1, double y1,
            double z) {
            // The color entry is set for z first, and the line then gets the same offsets as the
            // symbol.
            this.SetSymbolColor(z);
            this.chart.drawArea.line(x0 + this.xOffset, y0 + this.yOffset,
                x1 + this.xOffset, y1 + this.yOffset, this.dropLineColor, this.dropLineWidth);
        }

        /// <summary>
        /// Keys are spaced by 10000 per group id: id 0 gives 10000 and id 2 gives 30000.
        /// </summary>
        private int GetLegendKey() { return (this.id + 1) * 10000; }

        /// <summary>
        /// Only the per-point color entry is forwarded to the marker here; any other color becomes
        /// -1, and ApplyStyle later passes the stored colors to ResolveColors.
        /// </summary>
        private int DynamicColorOrDefault(int color) { return color == -65529 ? color : -1; }

        public virtual void setDataSymbol(int symbol, int size, int fillColor
            , int edgeColor, int lineWidth) {
            // A fill color of -1 is stored as -65528 plus the group id, so each group gets its own
            // value; the marker is given the argument, not this replaced value.
            this.fillColor = fillColor == -1 ? -65528 + this.id :
                fillColor;
            this.edgeColor = edgeColor;
            this.marker.SetSymbol(symbol, size, DynamicColorOrDefault(fillColor), DynamicColorOrDefault(edgeColor), lineWidth);
        }

        public virtual void setDataSymbol(int symbol, int size, int fillColor
            , int edgeColor) {
            setDataSymbol(symbol, size, fillColor, edgeColor, 1);
        }

        public virtual void setDataSymbol(int symbol, int size, int fillColor
            ) {
            setDataSymbol(symbol, size, fillColor, -1, 1);
        }

        /// <summary>
        /// Shorter overloads default to size 5, fill and edge colors of -1, and line width 1.
        /// </summary>
        public virtual void setDataSymbol(int symbol, int size) {
            setDataSymbol(symbol, size, -1, -1, 1);
        }

        public virtual void setDataSymbol(int symbol) {
            setDataSymbol(symbol, 5, -1, -1, 1);
        }

        public virtual void setDataSymbol(string image) {
            // Image symbols reset the stored fill and edge colors to fixed defaults, which
            // ApplyStyle still hands to the marker.
            this.fillColor = -16777216;
            this.edgeColor = -65535;
            this.marker.SetImagePath(image);
        }

        public virtual void setDataSymbol2(string image) {
            setDataSymbol(image);
        }

        public virtual void setDataSymbol(DrawArea image) {
            this.fillColor = -16777216;
            this.edgeColor = -65535;
            this.marker.SetSourceArea(image);
        }

        public virtual void setDataSymbol3(DrawArea image) {
            setDataSymbol(image);
        }

        public virtual void setDataSymbol(int[] polygon, int size, int
            fillColor, int edgeColor) {
            this.fillColor = fillColor;
            this.edgeColor = edgeColor;
            // Polygon symbols take no line width, and their shorter overloads default to size 11
            // with both colors -1.
            this.marker.SetPolygon(polygon, size, DynamicColorOrDefault(fillColor), DynamicColorOrDefault(edgeColor));
        }

        public virtual void setDataSymbol(int[] polygon, int size, int
            fillColor) {
            setDataSymbol(polygon, size, fillColor, -1);
        }

        public virtual void setDataSymbol(int[] polygon, int size) {
            setDataSymbol(polygon, size, -1, -1);
        }

        public virtual void setDataSymbol(int[] polygon) {
            setDataSymbol(polygon, 11, -1, -1);
        }

        public virtual void setDataSymbol4(int[] polygon, int size, int
            fillColor, int edgeColor) {
            setDataSymbol(polygon, size, fillColor, edgeColor);
        }

        public virtual void setDataSymbol4(int[] polygon, int size, int
            fillColor) {
            setDataSymbol(polygon, size, fillColor, -1);
        }

        public virtual void setDataSymbol4(int[] polygon, int size) {
            setDataSymbol(polygon, size, -1, -1);
        }

        public virtual void setDataSymbol4(int[] polygon) {
            setDataSymbol(polygon, 11, -1, -1);
        }

        public virtual void setSymbolOffset(int xOffset, int yOffset) {
            // The offsets shift symbols, their bounds and drop lines alike.
            this.xOffset = xOffset;
            this.yOffset = yOffset;
        }

        public virtual void setDropLine(int dropLineColor, int dropLineWidth) {
            this.dropLineColor = dropLineColor;
            this.dropLineWidth = dropLineWidth;
        }

        public virtual void setDropLine(int dropLineColor) {
            setDropLine(dropLineColor, 1);
        }

        public virtual void setDropLine() {
            setDropLine(-65535, 1);
        }

        public virtual void setLegendIcon(int width, int height, int color) {
            // A height of -1 is later replaced by the width, and a color of -1 lets
            // SetupSymbolColor choose one from the color axis.
            this.iconWidth = width;
            this.iconHeight = height;
            this.iconColor = color;
        }

        public virtual void setLegendIcon(int width, int height) {
            setLegendIcon(width, height, -1);
        }

        public virtual void setLegendIcon(int width) { setLegendIcon(width, -1,
            -1); }

        private class LegendTextFormatter : TextSource {
            private ThreeDScatterGroup group;

            internal LegendTextFormatter(ThreeDScatterGroup group) { this.group = group; }

            internal override string ResolveText(string text, int index) {
                // Expands legend text templates through the chart, passing this group's id as the
                // data set.
                return this.group.chart.FormatDataSetText(new TemplateParser(text, index),
                    this.group.id);
            }
        }

    }

}
