using System;
using ChartDirector.Internal;
namespace ChartDirector {
    public class ColorAxis : Axis {

        private const int NOT_SET = -0x00ffffff;
        private const int DEFAULT_LEVELS = 16;
        private static readonly int[] defaultColorGradient = new int[] {0xc0, 0xff, 0x30ff, 0x60ff, 0x90ff, 0xc0ff,
            0xffff, 0x30ffc0, 0x60ff90, 0x90ff60, 0xc0ff30, 0xffff00, 0xffcc00, 0xff8800, 
            0xff5500, 0xff0000};	// The default color gradient from blue to red goes through cyan, green and yellow.

        private ColorGradient gradient;
        private int[] colors;
        private bool isContinuous;
        private bool hasBox;
        private int boxRaisedEffect;
        private int raisedEffect;
        private bool labelsReady;
        private DataBounds axisBoundingBox;
        private bool levelFlag;
        private bool compactAxis;
        private int overflowColor = -1;
        private int underflowColor = -1;
        private int xCoor = NOT_SET;
        private int yCoor = NOT_SET;
        private int alignment = 7;
        private int leftMargin = NOT_SET;
        private int rightMargin = NOT_SET;
        private int topMargin = NOT_SET;
        private int bottomMargin = NOT_SET;
        private int cornerRadii_0 = -1;
        private int cornerRadii_1 = -1;
        private int cornerRadii_2 = -1;
        private int cornerRadii_3 = -1;
        private int boxEdgeColor = -0xffff;
        private int boxFillColor = -0x1000000;
        private int edgeColor = -0x1000000;
        private int levels = DEFAULT_LEVELS;

        internal ColorAxis(BaseChart chart, DrawArea area, NumberFormatter formatter) : base(chart, area, formatter) {
            SetLabelDrawn(true);
            setAutoScale(0, 0, 0);
            setWidth(15);
            setLabelGap(3);
            setLength(levels * 50);
            SetAxisVisible(true);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorGradient(bool,int[],int,int)'/>
        public virtual void setColorGradient(bool isContinuous, int[] colors, int underflowColor, int overflowColor) {
            this.isContinuous = isContinuous;
            this.colors = MathUtil.CloneArray(colors);
            this.overflowColor = overflowColor;
            this.underflowColor = underflowColor;
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorGradient'/>
        public virtual void setColorGradient(bool isContinuous, int[] colors, int underflowColor) {
            setColorGradient(isContinuous, colors, underflowColor, -1);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorGradient'/>
        public virtual void setColorGradient(bool isContinuous, int[] colors) {
            setColorGradient(isContinuous, colors, -1, -1);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorGradient(bool)'/>
        public virtual void setColorGradient(bool isContinuous) {
            setColorGradient(isContinuous, null, -1, -1);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorGradient()'/>
        public virtual void setColorGradient() {
            setColorGradient(true, null, -1, -1);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorScale'/>
        public virtual void setColorScale(double[] colorStops, int underflowColor, int overflowColor) {
            this.underflowColor = underflowColor;
            this.overflowColor = overflowColor;

            if (MathUtil.ArrayLength(colorStops) < 3) {
                // The color scale must at least have a startValue and an endValue
                gradient = null;
                return;
            }
            gradient = new ColorGradient(colorStops, (colors == null) ? defaultColorGradient : colors, underflowColor, overflowColor, IsLogScale());
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorScale'/>
        public virtual void setColorScale(double[] colorStops, int underflowColor) {
            setColorScale(colorStops, underflowColor, -1);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setColorScale'/>
        public virtual void setColorScale(double[] colorStops) {
            setColorScale(colorStops, -1, -1);
        }

        public override void setWidth(int width) {
            if (GetLabelSize() != width)
                resetAxisBoundingBox();

            base.setWidth(width);

            // The tick label distance to the axis line is fixed to the axis width.
            setTickLength(width, width);
        }

        public override void setLength(int length) {
            // If the axis length change, reset the axis bounding box
            if (GetLength() != length)
                resetAxisBoundingBox();

            base.setLength(length);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setAxisPos'/>
        public virtual void setAxisPos(int x, int y, int alignment) {
            this.xCoor = x;
            this.yCoor = y;
            this.alignment = alignment;
        }

        private void setLevelCount(int maxLevels, bool flag) {
            levels = maxLevels;
            levelFlag = flag;
        }

        ///<seealso cref='ChartDirector.ColorAxis.setLevels'/>
        public virtual void setLevels(int maxLevels) {
            setLevelCount(maxLevels, false);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setCompactAxis'/>
        public virtual void setCompactAxis(bool b) {
            compactAxis = b;
        }

        ///<seealso cref='ChartDirector.ColorAxis.setCompactAxis()'/>
        public virtual void setCompactAxis() {
            setCompactAxis(true);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setAxisBorder(int,int)'/>
        public virtual void setAxisBorder(int edgeColor, int raisedEffect) {
            this.edgeColor = edgeColor;
            this.raisedEffect = raisedEffect;
        }

        ///<seealso cref='ChartDirector.ColorAxis.setAxisBorder'/>
        public virtual void setAxisBorder(int edgeColor) {
            setAxisBorder(edgeColor, 0);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setBoundingBox(int,int,int)'/>
        public virtual void setBoundingBox(int fillColor, int edgeColor, int raisedEffect) {
            hasBox = true;
            boxFillColor = fillColor;
            boxEdgeColor = edgeColor;
            boxRaisedEffect = raisedEffect;
        }

        ///<seealso cref='ChartDirector.ColorAxis.setBoundingBox'/>
        public virtual void setBoundingBox(int fillColor, int edgeColor) {
            setBoundingBox(fillColor, edgeColor, 0);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setBoundingBox'/>
        public virtual void setBoundingBox(int fillColor) {
            setBoundingBox(fillColor, -0x1000000, 0);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setBoxMargin'/>
        public virtual void setBoxMargin(int m) {
            setBoxMargin(m, m, m, m);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setBoxMargin(int,int,int,int)'/>
        public virtual void setBoxMargin(int leftMargin, int rightMargin, int topMargin, int bottomMargin) {
            // The bounding box is required even when the margin is 0, in order to draw the
            // colors in the box.
            hasBox = true;

            this.leftMargin = leftMargin;
            this.rightMargin = rightMargin;
            this.topMargin = topMargin;
            this.bottomMargin = bottomMargin;
        }

        ///<seealso cref='ChartDirector.ColorAxis.setBoxMargin2'/>
        public virtual void setBoxMargin2(int leftMargin, int rightMargin, int topMargin, int bottomMargin) {
            setBoxMargin(leftMargin, rightMargin, topMargin, bottomMargin);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setRoundedCorners(int,int,int,int)'/>
        public virtual void setRoundedCorners(int r1, int r2, int r3, int r4) {
            // The bounding box is required for rounded corners.
            hasBox = true;
            if (r2 == -1)
                r2 = r1;
            if (r3 == -1)
                r3 = r1;
            if (r4 == -1)
                r4 = r1;

            this.cornerRadii_0 = r1;
            this.cornerRadii_1 = r2;
            this.cornerRadii_2 = r3;
            this.cornerRadii_3 = r4;
        }

        ///<seealso cref='ChartDirector.ColorAxis.setRoundedCorners(int)'/>
        public virtual void setRoundedCorners(int radius) {
            setRoundedCorners(radius, radius, radius, radius);
        }

        ///<seealso cref='ChartDirector.ColorAxis.setRoundedCorners()'/>
        public virtual void setRoundedCorners() {
            setRoundedCorners(10, 10, 10, 10);
        }

        //
        // Get the inner edge margins
        //
        private int getLeftMargin() {
            return computeMargin(leftMargin, GetLabelBox().getFontWidth(), 6);
        }

        private int getRightMargin() {
            return computeMargin(rightMargin, GetLabelBox().getFontWidth(), 4);
        }

        private int getTopMargin() {
            return computeMargin(topMargin, GetLabelBox().getFontHeight(), 2);
        }

        private int getBottomMargin() {
            return computeMargin(bottomMargin, GetLabelBox().getFontHeight(), 8);
        }

        private int computeMargin(int margin, double defaultSize, int side) {
            if (!hasBox)
                return 0;

            if (margin != NOT_SET)
                return margin;
            if (GetAlignmentCode() != side)
                return (int)defaultSize;

            // For the major tick margin, need to reserve space for the extent of the labels.
            int labelXSize = 0;
            DataBounds topLabel = getExtremeLabelSize();
            if (topLabel != null) {
                switch (side) {
                case 4:
                    labelXSize = topLabel.MaxX;
                    break;
                case 6:
                    labelXSize =  - topLabel.MinX;
                    break;
                case 8:
                    labelXSize = topLabel.MaxY;
                    break;
                case 2:
                    labelXSize =  - topLabel.MinY;
                    break;
                }
            }
            return (int)Math.Max(defaultSize, defaultSize * 1.5 - Math.Max(0, labelXSize));
        }

        /// <summary>
        /// Get the label bounds, which are captured once the axis scale has been laid out.
        /// </summary>
        private DataBounds getExtremeLabelSize() {
            if (axisBoundingBox == null && labelsReady) {
                axisBoundingBox = GetBounds();
            }
            return axisBoundingBox;
        }

        /// <summary>
        /// Discard the cached label bounds so that they will be captured again.
        /// </summary>
        private void resetAxisBoundingBox() {
            axisBoundingBox = null;
        }

        /// <summary>
        /// Get the bounding box width of the color axis.
        /// </summary>
        public virtual int getBoxWidth() {
            if (hasBox || IsVertical()) {
                DataBounds topLabel = getExtremeLabelSize();
                return getLeftMargin() + getRightMargin() + ((topLabel != null) ? topLabel.MaxX - topLabel.MinX : 0);
            } else
                return GetLength();
        }

        /// <summary>
        /// Get the bounding box height of the color axis.
        /// </summary>
        public virtual int getBoxHeight() {
            if (hasBox || !IsVertical()) {
                DataBounds topLabel = getExtremeLabelSize();
                return getTopMargin() + getBottomMargin() + ((topLabel != null) ? topLabel.MaxY - topLabel.MinY : 0);
            } else
                return GetLength();
        }

        /// <summary>
        /// Get the x coordinate of the color axis top left corner.
        /// </summary>
        private int getXCoor() {
            return xCoor - DrawArea.AlignOffsetX(getBoxWidth(), alignment);
        }

        /// <summary>
        /// Get the y coordinate of the color axis top left corner.
        /// </summary>
        private int getYCoor() {
            return yCoor - DrawArea.AlignOffsetY(getBoxHeight(), alignment);
        }

        /// <summary>
        /// Get the x coordinate of the color axis area.
        /// </summary>
        internal int getBoxLeft() {
            if (hasBox || IsVertical()) {
                DataBounds topLabel = getExtremeLabelSize();
                return getXCoor() + getLeftMargin() - ((topLabel != null) ? topLabel.MinX : 0);
            } else
                return getXCoor();
        }

        /// <summary>
        /// Get the y coordinate of the color axis area.
        /// </summary>
        internal int getBoxTop() {
            if (hasBox || !IsVertical()) {
                DataBounds topLabel = getExtremeLabelSize();
                return getYCoor() + getTopMargin() - ((topLabel != null) ? topLabel.MinY : 0);
            } else
                return getYCoor() + GetLength();
        }

        internal new void RefreshLabels(double needMin, double needMax) {
            int tickSpacing = GetTickSpacing();
            int minorTickSpacing = GetMinorTickSpacing();
            int levelCount = (levels > 0) ? levels : DEFAULT_LEVELS;
            int levelSpacing = GetLength() / levelCount;
            if (levelSpacing > tickSpacing || minorTickSpacing > 0 && levelSpacing > minorTickSpacing) {
                if (minorTickSpacing > 0)
                    setTickDensity(Math.Max(levelSpacing, tickSpacing), Math.Max(levelSpacing, minorTickSpacing));
                else
                    setTickDensity(Math.Max(levelSpacing, tickSpacing));
            }

            // A user defined color scale also defines the axis scale
            if (gradient != null) {
                if (GetScaleKind() == 0 || GetScaleKind() == 1) {
                    double[] colorStops = gradient.GetKnots();
                    if (MathUtil.ArrayLength(colorStops) >= 1) {
                        if (IsLogScale())
                            setLogScale2(colorStops[0], colorStops[colorStops.Length - 1], null);
                        else
                            setLinearScale2(colorStops[0], colorStops[colorStops.Length - 1], null);
                        AddTicks(colorStops, null);
                    }
                }
            }

            base.RefreshLabels(needMin, needMax);
            SyncFromParent();

            object[] axisScale = GetTickValuesWithFlags();
            double[] axisPos = (double[])axisScale[0];
            bool[] hiddenTicks = (bool[])axisScale[1];

            // If compact axis is user specified, adjust the length based on the actual number of
            // visible labels and tick spacing.
            if (compactAxis) {
                int vis = 0;
                for (int i = 0; i < hiddenTicks.Length; ++i) {
                    if (!hiddenTicks[i])
                        ++vis;
                }
                setLength(Math.Max(1, vis - 1) * tickSpacing);
            }

            // Without a user defined color scale, the colors follow the axis scale
            if (gradient == null)
                gradient = new ColorGradient(axisPos, (colors == null) ? defaultColorGradient : colors, isContinuous, underflowColor, overflowColor, IsLogScale());

            labelsReady = true;
        }

        internal void updateColors(int[] buffer, double[] values, int count, bool flag) {
            if (gradient != null)
                gradient.FillColors(buffer, values, count, flag);
        }

        ///<seealso cref="ChartDirector.ColorAxis.getColor" />
        public virtual int getColor(double z) {
            return (gradient == null) ? -0x1000000 : gradient.FindColor(z);
        }

        ///<seealso cref="ChartDirector.ColorAxis.getColorScale" />
        public virtual double[] getColorScale() {
            if (gradient == null)
                return null;

            double[] colorStops = gradient.GetKnots();
            double[] ret = new double[colorStops.Length * 2 + (gradient.IsDensified() ? 0 : 1) + 4];

            /////////////////////////////////////////////////////////////////////////////
            // If the axis is reversed, go from end to start instead of start to end
            /////////////////////////////////////////////////////////////////////////////
            double realStart = ToCoordinate(colorStops[0]);
            double realEnd = ToCoordinate(colorStops[colorStops.Length - 1]);
            int direction = (realStart <= realEnd) ? 1 : -1;

            // The start color stop is implied, so we must supply the color for the color stop
            // at the start
            ret[0] = colorStops[0];
            ret[1] = getColor(ToValue(realStart - direction));

            // The other color stops
            for (int i = 0; i < colorStops.Length; ++i) {
                int offset = i * 2 + 2;
                ret[offset] = colorStops[i];
                ret[offset + 1] = getColor(colorStops[i]);
            }

            // The end color stop is implied, so we must supply the color for the color stop
            // at the end
            if (gradient.IsDensified()) {
                ret[ret.Length - 2] = colorStops[colorStops.Length - 1];
                ret[ret.Length - 1] = getColor(ToValue(realEnd + direction));
            } else {
                ret[ret.Length - 3] = colorStops[colorStops.Length - 1];
                ret[ret.Length - 2] = getColor(ToValue(realEnd + direction));
                ret[ret.Length - 1] = colorStops[colorStops.Length - 1];
            }
            return ret;
        }

        private int getGradientColor() {
            if (gradient == null)
                return -0x1000000;

            double[] colorStops = gradient.GetKnots();

            ///////////////////////////////////////////////////////////////////////////////
            // Compute the start and end limit of the rendering area
            ///////////////////////////////////////////////////////////////////////////////
            double realStart = ToPixel(colorStops[0]);
            double realEnd = ToPixel(colorStops[colorStops.Length - 1]);

            // to avoid 0-size render area
            if (realStart == realEnd) {
                --realStart;
                ++realEnd;
            }

            double scaleFactor = 999996.0 / (realEnd - realStart);

            // The colors are sampled at a resolution of 1 000 000 points, and the color
            // positions are expressed in these points.
            int[] paletteIndexes = new int[colorStops.Length * ((gradient.IsDensified() ? 2 : 4)) + 4];

            // The underflow and overflow regions are before the start and after the end
            paletteIndexes[0] = 0;
            paletteIndexes[1] = getColor(ToValue(realStart - MathUtil.trunc(scaleFactor)));
            paletteIndexes[paletteIndexes.Length - 2] = 1000000;
            paletteIndexes[paletteIndexes.Length - 1] = getColor(ToValue(realEnd + MathUtil.trunc(scaleFactor)));

            if (!gradient.IsDensified()) {
                // Discrete colors change abruptly at each color stop
                for (int i = 0; i < colorStops.Length; ++i) {
                    double scaled = ToPixel(colorStops[i]);
                    int pixel = (((i == (colorStops.Length - 1)) ? 0 : -1) + 2) + (int)MathUtil
                        .floor((scaled - realStart) * scaleFactor);

                    int pos = (i * 2 + 1) * 2;
                    paletteIndexes[pos] = pixel;
                    paletteIndexes[pos + 1] = paletteIndexes[pos - 1];
                    paletteIndexes[pos + 2] = pixel + 1;
                    paletteIndexes[pos + 3] = getColor(colorStops[i]);
                }
            } else {
                // Continuous colors are interpolated between the color stops
                for (int i = 0; i < colorStops.Length; ++i) {
                    paletteIndexes[i * 2 + 2] = 2 +
                                                (int)MathUtil.floor((ToPixel(colorStops[i]) - realStart) * scaleFactor);
                    paletteIndexes[i * 2 + 3] = getColor(colorStops[i]);
                }
            }

            bool isHorizontal = (!IsVertical());
            int start = (isHorizontal) ? GetLeft() : GetTop();
            double gap = (2 / scaleFactor);
            if (isHorizontal) {
                return Area.LinearGradient(start + realStart - gap, 0, start + realEnd + gap, 0, paletteIndexes,
                    false);
            } else {
                return Area.LinearGradient(0, start - realStart + gap, 0, start - realEnd - gap, paletteIndexes,
                    false);
            }
        }

        internal double[] getScaleStops() {
            return (gradient == null) ? new double[] {1E-300} : gradient.GetKnots();
        }

        internal bool isContinuousScale() {
            return (gradient == null) ? false : gradient.IsDensified();
        }

        internal new void RenderAxis() {
            if (xCoor == NOT_SET || yCoor == NOT_SET)
                return;	

            if (hasBox) {
                // Draw the color axis bounding box
                int leftX = getXCoor();
                int topY = getYCoor();
                Box.DrawRoundedRect(Area, Chart, leftX, topY, leftX + getBoxWidth() - 1, topY + getBoxHeight() - 1, cornerRadii_0,
                    cornerRadii_1, cornerRadii_2, cornerRadii_3, boxEdgeColor, boxFillColor, boxRaisedEffect);
            }

            SetLayoutBoxDefault(getBoxLeft(), getBoxTop());

            int fillColor = getGradientColor();

            int x = GetLeft();
            int y = GetTop();
            int axisAlignment = GetAlignmentCode();
            int thickness = GetLabelSize();

            int dir = (axisAlignment == 6 || axisAlignment == 2) ? 1 : -1;
            if (IsVertical())
                Area.rect(x - dir, y, x + thickness * dir, y - GetLength(), edgeColor, fillColor, raisedEffect);
            else
                Area.rect(x, y - dir, x + GetLength(), y + thickness * dir, edgeColor, fillColor, raisedEffect);

            base.RenderAxis();
        }
    }
}
