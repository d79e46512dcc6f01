/*
 * Draws one arrow per polar data point, starting at the point's radius and angle and pointing
 * along a per-point direction for a per-point length. ComputeVector turns a data index into a
 * pixel start point, direction and length, and stores them in shared scratch fields that onPaint,
 * drawLabels and getImageCoor read right after each call. The lengthScale mode sets how lengths
 * are read: used as is (0), converted from radial axis units (other values), or taken as the polar
 * coordinates of the arrow's end point (3). getMaxR and getMinR widen the radial range so arrow
 * tips fit.
 */
namespace ChartDirector {
    public class PolarVectorLayer : PolarLayer {
        /// <summary>
        /// Indexed in parallel with the base values and angles; a missing entry makes that point's
        /// arrow be skipped.
        /// </summary>
        private double[] vectorDirections;
        private double[] vectorLengths;
        private int lengthScale;
        private double startMargin;
        private double endMargin;
        /// <summary>
        /// Scratch outputs of ComputeVector, valid only right after a call to it that returned
        /// true.
        /// </summary>
        private int vectorX;
        private int vectorY;
        private double vectorDir;
        private double vectorLen;
	/// <summary>
	/// Together with minRadius, caches the span of arrow-tip radii; it starts at 0 against
	/// minRadius 1e+304, so the first ComputeRadiusBound call scans, and later calls reuse the
	/// result once any tip has been recorded.
	/// </summary>
	private double maxRadius;
        public virtual void setVector(double[] lengths, double[] directions, int lengthScale) {
            vectorDirections = ChartDirector.Internal.MathUtil.CloneArray<double>(directions);
            vectorLengths = ChartDirector.Internal.MathUtil.CloneArray<double>(lengths);
            this.lengthScale = lengthScale;
        }
        public virtual void setVector(double[] lengths, double[] directions) {
            setVector(lengths, directions, 0);
        }
        public virtual void setArrowHead(int[] polygon) {
            arrowShape.SetUserShape(polygon);
        }
        public virtual void setArrowHead2(int[] polygon) {
            setArrowHead(polygon);
        }
        public virtual void setArrowHead(int width, int height) {
            arrowShape.SetBaseSize(width, height);
        }
        public virtual void setArrowHead(int size) {
            setArrowHead(size, 0);
        }
        public virtual void setArrowStem(int[] polygon) {
            arrowShape.SetUserAlternate(polygon);
        }
        public virtual void setArrowAlignment(int alignment) {
            arrowAlignment = alignment;
        }
        public virtual void setVectorMargin(double startMargin, double endMargin) {
            this.startMargin = startMargin;
            // 1.7e+308 means no end margin was given, so the start margin is used for both ends.
            this.endMargin = endMargin == 1.7e+308 ? startMargin : endMargin;
        }
        public virtual void setVectorMargin(double length) {
            setVectorMargin(length, 1.7e+308);
        }
        public virtual void setIconSize(int height, int width) {
            arrowShape.SetSize(height, width);
        }
        public virtual void setIconSize(int size) {
            setIconSize(size, 0);
        }
        internal override void formatAttr(ChartDirector.Internal.TemplateParser p, int i, string attr) {
            if (attr.Equals("dir")) {
                // The tag's own format string from the template is applied to the direction of
                // point i.
                p.ReplaceCurrentTag(base.valueFormatter.Format(p.GetValue(), GetDirection(i)));
            }
            else if (attr.Equals("len")) {
                p.ReplaceCurrentTag(base.valueFormatter.Format(p.GetValue(), GetLength(i)));
            }
            else {
                base.formatAttr(p, i, attr);
            }
        }
        internal override string getDefaultQueryString() {
            return "x={x}&label={label}&name={name}&value={value}&dir={dir}&len={len}";
        }
        internal override string getDefaultDataLabel() {
            if (lengthScale == 3) {
                return "({x},{value})->({len},{dir})";
            }
            return "({len},{dir|0})";
        }
        internal override double getMaxR() {
            double result = base.getMaxR();
            // In modes other than 0 and 3, the reach of the arrow tips is computed geometrically
            // from each point's radius, angle, length and direction.
            if (lengthScale != 0 && lengthScale != 3) {
                result = System.Math.Max(result, ComputeRadiusBound(true));
            }
            if (lengthScale == 3 && !ChartDirector.Internal.MathUtil.isEmpty((System.Array)vectorLengths)) {
                // In mode 3, lengths are end-point radii, so the largest absolute one bounds the
                // range; for example, lengths {-7, 4} give 7.
                result = System.Math.Max(result, new ArrayMath(vectorLengths).abs().max());
            }
            return result;
        }
        internal override double getMinR() {
            double result = base.getMinR();
            if (lengthScale != 0 && lengthScale != 3) {
                result = System.Math.Min(result, ComputeRadiusBound(false));
            }
            if (lengthScale == 3 && !ChartDirector.Internal.MathUtil.isEmpty((System.Array)vectorLengths)) {
                result = System.Math.Min(result, new ArrayMath(vectorLengths).abs().min());
            }
            return result;
        }
        internal override void layoutLegend() {
            // A border color of -1 falls back to the fill color, so the legend icon and the arrows
            // share one color.
            if (base.borderColor == -1) {
                base.borderColor = base.fillColor;
            }
            dataSymbol.Prepare(Canvas);
            if (base.PolarChart.getLegend() != null && !ChartDirector.Internal.MathUtil.IsNullOrEmpty(base.dataSetName)) {
                AddLegendEntry();
            }
        }
        private void AddLegendEntry() {
            base.PolarChart.getLegend().AddEntry(getLegendZ(), (ChartDirector.Internal.TextSource)new PolarLayer.LegendLabelFormatter(this), base.fillColor, 0, arrowShape.CreateLayer(lineWidth, base.fillColor, base.borderColor, base.fillColor, base.borderColor));
        }
        internal override void onPaint() {
            // Without angles, each point's angle defaults to its index, so only the values count
            // limits the loop.
            int count = ChartDirector.Internal.MathUtil.ArrayLength((System.Array)base.values);
            if (!ChartDirector.Internal.MathUtil.isEmpty((System.Array)base.angles)) {
                count = System.Math.Min(count, base.angles.Length);
            }
            for (int index = 0; index < count; index++) {
                if (ComputeVector(index)) {
                    arrowShape.DrawShape(Canvas, vectorX, vectorY, vectorDir, vectorLen, lineWidth, base.fillColor, base.borderColor, base.fillColor, base.borderColor);
                }
            }
        }
        internal override void drawLabels() {
            int count = ChartDirector.Internal.MathUtil.ArrayLength((System.Array)base.values);
            if (!ChartDirector.Internal.MathUtil.isEmpty((System.Array)base.angles)) {
                count = System.Math.Min(count, base.angles.Length);
            }
            for (int index = 0; index < count; index++) {
                TextBoxImpl style = getDataLabelStyle(index);
                if (style != null && ComputeVector(index)) {
                    // Arrows whose direction, folded into 0-360, points up-ish (270 to 90 through
                    // 0) get alignment 8, and the rest get 2.
                    double angle = ChartDirector.Internal.MathUtil.Mod(vectorDir, 360d);
                    int alignment = angle >= 270d || angle <= 90d ? 8 : 2;
                    int x = vectorX;
                    int y = vectorY;
                    // Mode 3 anchors the label at the arrow's midpoint and replaces the style's
                    // alignment, unless it is 5, with one chosen from the arrow's slope folded
                    // into 0-180; for example, direction 240 gives 60, which picks 7.
                    if (lengthScale == 3) {
                        double radians = ChartDirector.Internal.MathUtil.toRadians(vectorDir);
                        x += (int)ChartDirector.Internal.MathUtil.Round(System.Math.Sin(radians) * vectorLen / 2d);
                        y -= (int)ChartDirector.Internal.MathUtil.Round(System.Math.Cos(radians) * vectorLen / 2d);
                        alignment = style.Alignment;
                        if (alignment != 5) {
                            bool remap = alignment == 8 || ChartDirector.Internal.ImageMapUtil.IsRightAligned(alignment);
                            angle %= 180d;
                            if (angle <= 30d || angle >= 150d) {
                                alignment = 4;
                            }
                            else if (angle <= 85d) {
                                alignment = 7;
                            }
                            else if (angle < 90d) {
                                alignment = 8;
                            }
                            else if (angle < 95d) {
                                alignment = 2;
                            }
                            else {
                                alignment = 1;
                            }
                            // The slope-based alignment goes through ImageMapUtil.a when the
                            // style's original alignment was 8 or right-aligned.
                            if (remap) {
                                alignment = ChartDirector.Internal.ImageMapUtil.a(alignment);
                            }
                        }
                    }
                    drawTextLabel(index, style, x, y, alignment);
                }
            }
        }
        public override string getImageCoor(int dataItem, int offsetX, int offsetY) {
            // Points whose arrow is not drawn get no hotspot.
            if (!ComputeVector(dataItem)) {
                return null;
            }
            return ChartDirector.Internal.ImageMapUtil.a(arrowShape.ComputeCornerPoints(vectorX, vectorY, vectorLen, vectorDir, lineWidth), offsetX, offsetY);
        }
        private double GetDirection(int index) {
            // In mode 3 without directions, each arrow ends at the next data point's angle and
            // radius, which joins consecutive points; the missing-angle default of index+1 matches
            // ComputeVector's default for the next point.
            if (lengthScale == 3 && ChartDirector.Internal.MathUtil.isEmpty((System.Array)vectorDirections)) {
                return ChartDirector.Internal.MathUtil.get<double>(base.angles, index + 1, (double)(index + 1));
            }
            return ChartDirector.Internal.MathUtil.get<double>(vectorDirections, index, 1.7e+308);
        }
        private double GetLength(int index) {
            if (lengthScale == 3 && ChartDirector.Internal.MathUtil.isEmpty((System.Array)vectorLengths)) {
                return ChartDirector.Internal.MathUtil.get<double>(base.values, index + 1, 1.7e+308);
            }
            return ChartDirector.Internal.MathUtil.get<double>(vectorLengths, index, 1.7e+308);
        }
        private bool ComputeVector(int index) {
            // A missing angle defaults to the index; a missing radius is 1.7e+308, the sentinel
            // that makes the method return false.
            double angle = ChartDirector.Internal.MathUtil.get<double>(base.angles, index, (double)index);
            double radius = ChartDirector.Internal.MathUtil.get<double>(base.values, index, 1.7e+308);
            vectorDir = GetDirection(index);
            vectorLen = GetLength(index);
            if (angle == 1.7e+308 || radius == 1.7e+308 || vectorDir == 1.7e+308 || vectorLen == 1.7e+308) {
                return false;
            }
            vectorY = base.PolarChart.getYCoor(radius, angle);
            vectorX = base.PolarChart.getXCoor(radius, angle);
            double offset;
            // Mode 3 converts the end point to pixels and measures from the start; dy is reversed
            // because screen y grows downward.
            if (lengthScale == 3) {
                double dx = base.PolarChart.getXCoor(vectorLen, vectorDir) - vectorX;
                double dy = vectorY - base.PolarChart.getYCoor(vectorLen, vectorDir);
                vectorLen = System.Math.Sqrt(dx * dx + dy * dy);
                vectorDir = ChartDirector.Internal.MathUtil.DirectionAngle(dx, dy);
            }
            else if (vectorLen < 0d) {
                vectorDir = (180d + vectorDir) % 360d;
            }
            // Axis-unit lengths become pixels by measuring between radius and radius+length along
            // the point's own angle; for example, radius 10 and length 5 give the pixel distance
            // from 10 to 15.
            if (lengthScale != 0 && lengthScale != 3) {
                double ex = vectorX - base.PolarChart.getExactXCoor(radius + vectorLen, angle);
                double ey = vectorY - base.PolarChart.getExactYCoor(radius + vectorLen, angle);
                vectorLen = System.Math.Sqrt(ex * ex + ey * ey);
            }
            vectorLen = System.Math.Abs(vectorLen);
            // The start is moved by the start margin, and pulled back by the full length for
            // alignment 8 or half of it for 5; length 50 with margins 5 and 5 under alignment 8
            // gives offset -45, so the 40-pixel arrow ends 5 pixels short of the point.
            offset = startMargin;
            if (arrowAlignment == 8) {
                offset -= vectorLen;
            }
            else if (arrowAlignment == 5) {
                offset -= vectorLen / 2d;
            }
            if (offset != 0d) {
                // Direction 0 moves the start up and 90 moves it right, since x uses sine and y
                // subtracts cosine.
                double radians = ChartDirector.Internal.MathUtil.toRadians(vectorDir);
                vectorX += (int)ChartDirector.Internal.MathUtil.Round(System.Math.Sin(radians) * offset);
                vectorY -= (int)ChartDirector.Internal.MathUtil.Round(System.Math.Cos(radians) * offset);
            }
            // Both margins shorten the arrow; if it is no longer than they are, nothing is drawn.
            vectorLen -= startMargin + endMargin;
            return vectorLen > 0d;
        }
        private double ComputeRadiusBound(bool wantMax) {
            // Rescans only while no tip has been recorded, so the first call does the work and
            // later calls return the cached bounds.
            if (maxRadius < minRadius && base.values != null) {
                for (int index = 0; index < base.values.Length; index++) {
                    double radius = ChartDirector.Internal.MathUtil.get<double>(base.values, index, 1.7e+308);
                    double angle = ChartDirector.Internal.MathUtil.get<double>(base.angles, index, (double)index);
                    double direction = ChartDirector.Internal.MathUtil.get<double>(vectorDirections, index, 1.7e+308);
                    double length = ChartDirector.Internal.MathUtil.get<double>(vectorLengths, index, 1.7e+308);
                    if (angle != 1.7e+308 && radius != 1.7e+308 && direction != 1.7e+308 && length != 1.7e+308) {
                        // Converts the data angle to the axis angle so it can be compared with the
                        // vector direction.
                        angle = base.PolarChart.angularAxis().valueToAngle(angle);
                        // The tip cases follow ComputeVector's alignment rule: alignment 8 reaches
                        // back by the full length, and 5 reaches half the length each way.
                        if (arrowAlignment == 8) {
                            UpdateRadiusRange(radius, angle, -length, direction);
                        }
                        else if (arrowAlignment == 5) {
                            UpdateRadiusRange(radius, angle, length / 2d, direction);
                            UpdateRadiusRange(radius, angle, length / 2d, (direction + 180d) % 360d);
                        }
                        else {
                            UpdateRadiusRange(radius, angle, length, direction);
                        }
                    }
                }
            }
            if (!wantMax) {
                return minRadius;
            }
            return maxRadius;
        }
        private void UpdateRadiusRange(double radius, double angle, double length, double direction) {
            // The law of cosines gives the tip's distance from the center; radius 3 and length 4
            // at a 90-degree difference give 5.
            double reach = System.Math.Sqrt(radius * radius + length * length + 2d * radius * length * System.Math.Cos(ChartDirector.Internal.MathUtil.toRadians(angle - direction)));
            maxRadius = System.Math.Max(maxRadius, reach);
            minRadius = System.Math.Min(minRadius, reach);
        }
        /// <summary>
        /// The default of 2 moves the start by the start margin only, so the arrow starts at the
        /// data point when that margin is zero.
        /// </summary>
        private int arrowAlignment = 2;
	/// <summary>
	/// Holds the arrow head, stem and icon size settings, and draws the arrows, the legend icon and
	/// the hotspot polygon.
	/// </summary>
	private ChartDirector.Internal.ArcLayout arrowShape = new ChartDirector.Internal.ArcLayout();
        private double minRadius = 1e+304;
    }
}
