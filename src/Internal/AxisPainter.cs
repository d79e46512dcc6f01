/*
 * Lays out and paints one chart axis (line, ticks, tick labels, marks, coloured bands and title)
 * for straight, angled and 3D axes, and builds image-map areas for its labels. LayoutAxis sends
 * angled axes to LayoutAngledAxis and the rest to LayoutClassicAxis, which passes axes with a
 * label table to LayoutTableAxis. With a null DrawArea these methods only measure and return a
 * DataBounds relative to the axis origin. With a DrawArea they also paint, and they record on each
 * tick's LabelFormat the box that was painted, which FormatLabels reads afterwards. The setters
 * (origin, offset, direction, view angle, tick sizes and colours, excluded range) fill the shared
 * state that all layout steps read, so they must run before layout. For 3D, LayoutAxisLabels3D
 * places the title without painting it and DrawAxis3D paints it later, while the DrawMarkGrid,
 * DrawBands and radial methods paint marks and bands across the plot area.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ChartDirector.Internal
{
    /// <summary>
    /// Lays out and paints the line, ticks, labels, marks, bands and title of an axis
    /// </summary>
    internal class AxisPainter
    {
        /// <summary>
        /// Fallback query string handed to ImageMapUtil.ValueOrDefault by FormatLabels and
        /// FormatLabelSteps before it is appended to the URL.
        /// </summary>
        private const String DefaultQueryFormat = "value={value}&label={label}";

        /// <summary>
        /// When true, the axis line is not drawn, the one-pixel step in DrawTick moves to the far
        /// end of the tick, marks that are not left-aligned are laid out and drawn, labels sit at
        /// labelDist, and the default title side is mirrored.
        /// </summary>
        internal bool Inverted = false;
        private int originX;
        private int originY;
        private int originZ;
        private int offsetX;
        private int offsetY;
        private int offsetZ;
        /// <summary>
        /// Read as a code: 4 or 6 gives a vertical axis (IsReversedAxis), 5 an angled axis
        /// (IsAngled), and anything else a horizontal axis. Codes 4 and 8 also make ticks and
        /// labels extend toward negative coordinates. The 3D helpers read the absolute value
        /// differently. Because the default is 5, an axis stays angled until SetDirection is
        /// called.
        /// </summary>
        private int direction = 5;
        /// <summary>
        /// Kept in [0, 360) by SetViewAngle. An angled axis runs along (sin, -cos) on screen, so 0
        /// points up, 90 right and 180 down.
        /// </summary>
        private double viewAngle;
        /// <summary>
        /// Filled by AddMark. Layout places the mark boxes and the Draw methods paint them. A
        /// mark's isLeftAligned flag decides whether its label sits beside the axis or inside the
        /// plot area.
        /// </summary>
        private List<Mark> marks = new List<Mark>();
        private List<BandSpan> bands = new List<BandSpan>();
        /// <summary>
        /// Makes HasContent true, so classic and 3D layout keep going even with no marks or title.
        /// </summary>
        private bool alwaysDraw = false;

        private int lineColor = -65535;
        private int lineWidth = 1;
        /// <summary>
        /// Absolute pixel coordinates near which a zero label may be dropped or moved. While both
        /// are Int32.MaxValue no range is set, and the title placement checks for that to choose
        /// its default side.
        /// </summary>
        private int excludedStart = Int32.MaxValue;
        private int excludedEnd = Int32.MaxValue;
        /// <summary>
        /// Pixel gap between the axis line and the labels. Its sign together with dirSign decides
        /// whether labels go on the "upper" side.
        /// </summary>
        private int tickOffset = 1;
        private int titleGap = 3;
        /// <summary>
        /// labelShift moves labels along the axis by this many pixels. A shifted label is dropped
        /// when it would come within labelEdgeMargin pixels of either end.
        /// </summary>
        private int labelShift;
        private int labelEdgeMargin;
        /// <summary>
        /// Template for tick labels. Each visible label is a Clone of this box, so changes to it
        /// affect every later layout.
        /// </summary>
        private TextBoxImpl2 labelBox;
        /// <summary>
        /// Lengths may be negative, which turns ticks to the other side. A minor colour or width of
        /// -1 means the major value is used.
        /// </summary>
        private int majorTickLength = 4;
        private int minorTickLength = 3;
        private int majorTickColor = -65535;
        private int minorTickColor = -1;
        private int majorTickWidth = 1;
        private int minorTickWidth = -1;

        private RotatedTextBox titleBox;

        // a coloured band between two axis values
        private class BandSpan
        {
            internal double Start;
            internal double End;
            internal int Color;

            internal BandSpan(double start, double end, int color)
            {
                Start = start;
                End = end;
                Color = color;
            }
        }

        /// <summary>
        /// Draw a major or minor tick at the given pixel position along the axis.
        /// </summary>
        private void DrawTick(DrawArea drawArea, int pos, bool minor)
        {
            // A minor tick uses its own colour and width only when they are not -1. Otherwise it
            // falls back to the major settings.
            int length = minor ? minorTickLength : majorTickLength;
            int color = ((minor) && (minorTickColor != -1)) ? minorTickColor : majorTickColor;
            int width = ((minor) && (minorTickWidth != -1)) ? minorTickWidth : majorTickWidth;
            DrawTick(drawArea, pos, length, color, width);
        }

        /// <summary>
        /// Draw a tick at the given pixel position along the axis.
        /// </summary>
        private void DrawTick(DrawArea drawArea, int pos, int length, int color, int width)
        {
            // A transparent colour, a zero length or a zero width draws nothing, so tick lengths
            // of 0 hide ticks entirely.
            if ((color == Chart.Transparent) || (length == 0) || (width == 0))
            {
                return;
            }

            // For directions 4 and 8 the tick grows toward negative x or y.
            int sign = (direction == 4) || (direction == 8) ? -1 : 1;
            int start;
            int end;

            // Vertical axis: the tick is a horizontal segment at y = GetY() - pos, because pixel
            // positions grow upward from the origin. Unless inverted, the start steps one pixel
            // off the line so the tick does not overdraw it. Example: GetX() 100, length 4, sign 1
            // draws from 101 to 104. When inverted it draws from 100 to 103 instead.
            if (IsReversedAxis())
            {
                start = GetX();
                if (!Inverted)
                {
                    start += (length > 0) ? sign : -sign;
                }

                end = GetX() + (length * sign);
                if (Inverted)
                {
                    end -= (length > 0) ? sign : -sign;
                }

                drawArea.line((double)Math.Min(start, end), GetY() - pos, (double)Math.Max(start, end), GetY() - pos, color, width);
            }
            else
            {
                // Horizontal axis: the same one-pixel rules, applied to a vertical segment at x =
                // GetX() + pos.
                start = GetY();
                if (!Inverted)
                {
                    start += (length > 0) ? sign : -sign;
                }

                end = GetY() + (length * sign);
                if (Inverted)
                {
                    end -= (length > 0) ? sign : -sign;
                }

                drawArea.line(GetX() + pos, (double)Math.Max(start, end), GetX() + pos, (double)Math.Min(start, end), color, width);
            }
        }

        /// <summary>
        /// Draw a major or minor tick of an angled axis.
        /// </summary>
        private void DrawAngledTick(DrawArea drawArea, double pos, double sin, double cos, bool minor)
        {
            int length = minor ? minorTickLength : majorTickLength;
            int color = ((minor) && (minorTickColor != -1)) ? minorTickColor : majorTickColor;
            int width = ((minor) && (minorTickWidth != -1)) ? minorTickWidth : majorTickWidth;
            DrawAngledTick(drawArea, pos, sin, cos, length, color, width);
        }

        /// <summary>
        /// Draw a tick of an angled axis.
        /// </summary>
        private void DrawAngledTick(DrawArea drawArea, double pos, double sin, double cos, int length, int color, int width)
        {
            if ((color == Chart.Transparent) || (length == 0) || (width == 0))
            {
                return;
            }

            // The tick's foot lies pos pixels along the axis direction (sin, -cos). The tick runs
            // along the perpendicular (cos, sin). Example: view angle 90 gives sin 1 and cos 0, so
            // the foot is at (GetX()+pos, GetY()) and the tick goes straight down by length
            // pixels.
            double x = GetX() + (pos * sin);
            double y = GetY() - (pos * cos);
            drawArea.line(x, y, (double)(x + (length * cos)), y + (length * sin), color, width);
        }

        /// <summary>
        /// Draw a major or minor tick of a 3D axis.
        /// </summary>
        private void DrawTick3D(Scene3D scene, DrawArea drawArea, double pos, bool minor, int extraLength)
        {
            // Minor ticks grow by half the extra length, using integer division. Example:
            // extraLength 5 adds 5 to major ticks and 2 to minor ticks.
            int majorLength = majorTickLength + extraLength;
            int minorLength = minorTickLength + (extraLength / 2);
            int length = minor ? minorLength : majorLength;
            int color = ((minor) && (minorTickColor != -1)) ? minorTickColor : majorTickColor;
            int width = ((minor) && (minorTickWidth != -1)) ? minorTickWidth : majorTickWidth;
            DrawTick3D(scene, drawArea, pos, length, color, width);
        }

        /// <summary>
        /// Draw a tick of a 3D axis.
        /// </summary>
        private void DrawTick3D(Scene3D scene, DrawArea drawArea, double pos, int length, int color, int width)
        {
            if ((color == Chart.Transparent) || (length == 0) || (width == 0))
            {
                return;
            }

            // Both ends are offsets in the axis' own 3D space. DrawLine3D adds the origin and
            // projects them to the screen.
            Vector3 start = GetAxisDirection3D().Scale(pos);
            Vector3 end = GetUpDirection3D().Scale(length).AddScaled(start, 1);

            DrawLine3D(scene, drawArea, start, end, color, width);
        }

        /// <summary>
        /// Get the axis direction in 3D space
        /// </summary>
        private Vector3 GetAxisDirection3D()
        {
            // The 3D axis vector comes from the absolute direction code: 1 gives +x, 4 gives -z,
            // and 2 or 3 give +y. Any other code gives the zero vector, which collapses lines and
            // ticks onto the origin.
            switch (Math.Abs(direction))
            {
                case 1:
                    return new Vector3(1, 0, 0);
                case 4:
                    return new Vector3(0, 0, -1);
                case 2:
                case 3:
                    return new Vector3(0, 1, 0);
                default:
                    return new Vector3(0, 0, 0);
            }
        }

        /// <summary>
        /// Get the vertical direction of the axis in 3D space
        /// </summary>
        private Vector3 GetUpDirection3D()
        {
            // Ticks point to the negative side when the origin's coordinate on the perpendicular
            // axis is 0, and to the positive side otherwise. Example: an x axis with originY 0 has
            // ticks along -y.
            switch (Math.Abs(direction))
            {
                case 1:
                case 4:
                    return new Vector3(0, (originY == 0) ? -1 : 1, 0);

                case 2:
                    return new Vector3((originX == 0) ? -1 : 1, 0, 0);

                case 3:
                    return new Vector3(0, 0, (originZ == 0) ? -1 : 1);

                default:
                    return new Vector3(0, 0, 0);
            }
        }

        /// <summary>
        /// Draw ticks and labels of the marks of a parallel axis
        /// </summary>
        private void DrawMarkTicks(DrawArea drawArea, Axis axis, bool upper, bool horizontal)
        {
            // Only left-aligned marks are handled here, or every mark when inverted. The tick uses
            // the major length with the mark's own colour and width. The label is painted at the
            // position LayoutClassicAxis gave it earlier, with its own alignment or the default
            // for this side.
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.isLeftAligned || Inverted)
                {
                    if (mark.IsInAxisRange())
                    {
                        DrawTick(drawArea, axis.ToPixel(mark.value), majorTickLength, mark.tickColor, mark.lineWidth);
                        if (mark.HasText())
                        {
                            mark.PaintAligned(drawArea, GetEffectiveAlignment(mark, upper, horizontal));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draw ticks and labels of the marks of an angled axis
        /// </summary>
        private void DrawMarkTicksAngled(DrawArea drawArea, Axis axis, double sin, double cos, int offset)
        {
            // Every in-range mark gets a tick here. The labels are painted with GetAngledAlignment
            // at the positions set in LayoutAngledAxis.
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.IsInAxisRange())
                {
                    DrawAngledTick(drawArea, axis.ToCoordinate(mark.value), sin, cos, majorTickLength, mark.tickColor, mark.lineWidth);
                    if (mark.HasText())
                    {
                        mark.PaintAligned(drawArea, GetAngledAlignment(mark, offset));
                    }
                }
            }
        }

        /// <summary>
        /// Draw ticks and labels of the marks of a 3D axis
        /// </summary>
        private void DrawMarkTicks3D(Scene3D scene, DrawArea drawArea, Axis axis)
        {
            // Only marks that have text get a tick. Their labels are painted at the offsets
            // PlaceLabel3D set during LayoutAxisLabels3D.
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.IsInAxisRange() && mark.HasText())
                {
                    DrawTick3D(scene, drawArea, (double)axis.ToPixel(mark.value), majorTickLength, mark.tickColor, mark.lineWidth);
                    mark.paint(drawArea);
                }
            }
        }

        /// <summary>
        /// Place a text box relative to the axis origin
        /// </summary>
        /// <param name="box">The text box to place</param>
        /// <param name="dx">The x offset from the axis origin</param>
        /// <param name="dy">The y offset from the axis origin</param>
        /// <param name="alignment">The alignment of the text box</param>
        private void PlaceBox(TextBoxImpl2 box, int dx, int dy, int alignment)
        {
            // dx and dy are relative to GetX() and GetY(), so the origin offset set by
            // SetOriginOffset is included.
            box.SetOffset(GetX() + dx, GetY() + dy, alignment);
        }

        /// <summary>
        /// Choose one of three alignments depending on the text angle
        /// </summary>
        private int PickAlignmentByAngle(double angle, int normal, int rising, int falling)
        {
            // The angle is reduced modulo 180, so 200 degrees counts as 20. Angles strictly
            // between 15 and 75 give the rising choice, strictly between 105 and 165 the falling
            // choice, and everything else the normal one. Examples: 45 gives rising, 120 gives
            // falling, and 90 or exactly 15 give normal.
            angle = MathUtil.Mod(angle, 180);
            if ((angle > 15) && (angle < 75))
            {
                return rising;
            }

            if ((angle > 105) && (angle < 165))
            {
                return falling;
            }

            return normal;
        }

        /// <summary>
        /// Choose a side alignment depending on the angle and a quadrant offset
        /// </summary>
        private int PickAlignmentByQuadrant(double angle, int quadrant)
        {
            // Each angle threshold passed adds one to the quadrant, and quadrant % 4 picks 8, 6, 2
            // or 4. Examples with quadrant 0: 10 degrees gives 8, 100 gives 6, 180 gives 2, and
            // 350 (all four thresholds) gives 8. A negative quadrant leaves a negative remainder,
            // which falls to 4.
            angle = MathUtil.Mod(angle, 360);
            if (angle > 15)
            {
                quadrant++;
            }

            if (angle >= 165)
            {
                quadrant++;
            }

            if (angle > 195)
            {
                quadrant++;
            }

            if (angle >= 345)
            {
                quadrant++;
            }

            switch (quadrant % 4)
            {
                case 0:
                    return 8;
                case 1:
                    return 6;
                case 2:
                    return 2;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Whether the coordinate is next to one of the excluded positions
        /// </summary>
        private bool IsNearExcluded(int coord)
        {
            // Near means within about one pixel of either excluded coordinate. The subtraction is
            // done in double, so subtracting the Int32.MaxValue defaults cannot overflow.
            return (Math.Abs((double)coord - excludedStart) <= 1.001) || (Math.Abs((double)coord - excludedEnd) <= 1.001);
        }

        /// <summary>
        /// x is the distance from the axis and y is -pos, so positions above the origin are
        /// negative. Corner alignments 7 and 9 move up half the font height, rounded up (font 11
        /// gives 6), and 1 and 3 move down by the same amount. Side alignments become corner
        /// alignments when shifted. A label near the excluded range then moves by half its height:
        /// down when it sits at the top end (y == -length) and up otherwise. Example: height 14 at
        /// the top end adds 7.
        /// </summary>
        private void PlaceVerticalLabel(Axis axis, TextBoxImpl2 box, int x, int y, bool upper, int shift)
        {
            int alignment = GetDefaultAlignment(box, upper, false);
            int dy = 0;
            int halfFont = ((int)box.getFontHeight() + 1) / 2;
            switch (alignment)
            {
                case 7:
                case 9:
                    dy -= halfFont;
                    break;
                case 1:
                case 3:
                    dy += halfFont;
                    break;
                case 4:
                case 6:
                    if (shift > 0)
                    {
                        // A positive shift changes the side alignment to a corner, and the label
                        // moves by shift - 1.
                        alignment = alignment == 6 ? 9 : 7;
                        dy += shift - 1;
                    }
                    else if (shift < 0)
                    {
                        alignment = alignment == 6 ? 3 : 1;
                        dy += shift + 1;
                    }

                    if (IsNearExcluded(y + GetY()))
                    {
                        dy += ((y == -axis.GetLength()) ? box.getHeight() : -box.getHeight()) / 2;
                    }
                    break;
            }
            PlaceBox(box, x, y + dy, alignment);
        }

        /// <summary>
        /// Mirror of PlaceVerticalLabel along x. Corners 3 and 9 move right by half the font height
        /// and 1 and 7 move left. Centred alignments 2 and 8 take the shift, or, only when the
        /// shift is zero, move half the box width inward near the excluded range: left at x ==
        /// length, right elsewhere.
        /// </summary>
        private void PlaceHorizontalLabel(Axis axis, TextBoxImpl2 box, int x, int y, bool upper, int shift)
        {
            int alignment = GetDefaultAlignment(box, upper, true);
            int dx = 0;
            int halfFont = ((int)box.getFontHeight() + 1) / 2;
            switch (alignment)
            {
                case 3:
                case 9:
                    dx += halfFont;
                    break;
                case 1:
                case 7:
                    dx -= halfFont;
                    break;
                case 2:
                case 8:
                    if (shift > 0)
                    {
                        alignment = alignment == 8 ? 7 : 1;
                        dx += shift - 1;
                    }
                    else if (shift < 0)
                    {
                        alignment = alignment == 8 ? 9 : 3;
                        dx += shift + 1;
                    }
                    else if (IsNearExcluded(x + GetX()))
                    {
                        dx += ((x == axis.GetLength()) ? -box.getWidth() : box.getWidth()) / 2;
                    }
                    break;
            }
            PlaceBox(box, x + dx, y, alignment);
        }

        /// <summary>
        /// An offset of 0 centres the label on its point. Otherwise an axis within 45 degrees of
        /// straight up or down is treated as vertical, and any other axis as horizontal. The upper
        /// side is flipped when the axis points down, or for horizontal treatment when it points
        /// left (225 to 315 degrees). Example: view angle 90 with offset 3 uses horizontal
        /// placement with upper true.
        /// </summary>
        private void PlaceAngledLabel(Axis axis, TextBoxImpl2 box, int x, int y, int offset)
        {
            if (offset == 0)
            {
                PlaceBox(box, x, y, 5);
                return;
            }

            bool pointsUp = (viewAngle >= 315) || (viewAngle <= 45);
            bool pointsDown = (viewAngle >= 135) && (viewAngle <= 225);
            if (pointsUp || pointsDown)
            {
                PlaceVerticalLabel(axis, box, x, y, (offset > 0) ^ pointsDown, 0);
            }
            else
            {
                PlaceHorizontalLabel(axis, box, x, y, (offset > 0) ^ ((viewAngle > 225) && (viewAngle < 315)), 0);
            }
        }

        /// <summary>
        /// Places a label of a 3D axis in screen coordinates. For an x or z axis it picks among
        /// centred, side and corner placement from how horizontal the projected axis is. For a y
        /// axis it picks left or right from the projected side vector. The offset argument is not
        /// read.
        /// </summary>
        private void PlaceLabel3D(Scene3D scene, Axis axis, TextBoxImpl2 box, double pos, double offset, int extraLength)
        {
            int tickLength = majorTickLength + extraLength;

            switch (Math.Abs(direction))
            {
                case 1:
                case 4: // x or z axis, the labels are placed along the vertical direction
                {
                    // The anchor is the tick tip at this position. axisX is the horizontal part of
                    // the projected axis direction, and axisY is derived as if that direction had
                    // unit length. The threshold is sin 80 degrees, about 0.985.
                    Vector3 anchor = ToScreen(scene, GetUpDirection3D().Scale(tickLength).AddScaled(GetAxisDirection3D(), pos));
                    double axisX = Math.Abs(scene.ApplyTransform(GetAxisDirection3D()).X);
                    double axisY = Math.Sqrt(1 - axisX * axisX);
                    double threshold = Math.Sin(MathUtil.toRadians(80));
                    bool upward = scene.ApplyTransform(GetUpDirection3D()).Y > 0;

                    // Nearly horizontal on screen: the label is centred under or over the tick tip
                    // and pushed a further tickOffset pixels away.
                    if (axisX >= threshold)
                    {
                        int x = (int)MathUtil.Round(scene.MapX(anchor.X));
                        int y = (int)MathUtil.Round(scene.MapY(anchor.Y) + tickOffset * (upward ? -1 : 1));
                        int alignment = upward ? 2 : 8;
                        box.SetOffset(x, y, alignment);
                        return;
                    }

                    // Nearly vertical on screen: side alignment 1 or 3, chosen by the sign of the
                    // direction and flipped vertically when up points down-screen. The label is
                    // moved sideways by tickOffset.
                    if (axisY >= threshold)
                    {
                        int sideAlignment = (direction >= 0) ? 1 : 3;
                        if (upward)
                        {
                            sideAlignment = ImageMapUtil.FlipVertical(sideAlignment);
                        }
                        box.SetOffset((int)MathUtil.Round(scene.MapX(anchor.X) + MathUtil.Sign((double)direction) * tickOffset), (int)MathUtil.Round(scene.MapY(anchor.Y)), sideAlignment);
                        return;
                    }

                    // Diagonal axis: the offsets blend both cases. Example: axisX 0.6, axisY 0.8,
                    // font height 10, tickOffset 1, not upward gives dy = round(5.4 - 0.6) = 5 and
                    // dx = round(2.88 + 0.8) = 4.
                    int dy = (int)MathUtil.Round((1 - axisX) * 1.35 * box.getFontHeight() - tickOffset * axisX) * (upward ? -1 : 1);
                    int dx = (int)MathUtil.Round(6 * axisX * axisY + tickOffset * axisY);
                    int cornerAlignment = (direction >= 0) ? 7 : 9;
                    if (upward)
                    {
                        cornerAlignment = ImageMapUtil.FlipVertical(cornerAlignment);
                    }
                    box.SetOffset((int)MathUtil.Round(scene.MapX(anchor.X) + MathUtil.Sign((double)direction) * dx), (int)MathUtil.Round(scene.MapY(anchor.Y) - dy), cornerAlignment);
                    return;
                }

                case 2:
                case 3: // y axis, the labels are placed along the x direction
                {
                    // Direction 3 puts labels along ±x and direction 2 along ±z. Each points to
                    // the positive side when the origin's coordinate there is non-zero.
                    Vector3 side = (Math.Abs(direction) == 3) ? new Vector3((originX != 0) ? 1 : -1, 0, 0) : new Vector3(0, 0, (originZ != 0) ? 1 : -1);
                    Vector3 screenSide = scene.ApplyTransform(side.Clone());
                    bool toRight = screenSide.X >= 0;
                    // When the projected side vector has almost no x component, its depth and the
                    // screen x of the up vector settle the left or right choice instead.
                    if (Math.Abs(screenSide.X) < 0.000001)
                    {
                        toRight = (screenSide.Z >= 0) ^ (scene.ApplyTransform(GetUpDirection3D()).X < 0);
                    }

                    Vector3 sideOffset = side.Clone().Scale(tickOffset);
                    Vector3 upOffset = GetUpDirection3D().Scale(tickLength + tickOffset);
                    // The anchor uses whichever of the side offset and the up offset lies in the
                    // label's direction on screen. Alignment 4 is used when labels go right and 6
                    // otherwise.
                    bool upIsLeft = scene.MapX(ToScreen(scene, sideOffset).X) > scene.MapX(ToScreen(scene, upOffset).X);
                    Vector3 anchor = ToScreen(scene, GetAxisDirection3D().Scale(pos).Add(toRight ^ upIsLeft ? upOffset : sideOffset));
                    box.SetOffset((int)MathUtil.Round(scene.MapX(anchor.X)), (int)MathUtil.Round(scene.MapY(anchor.Y)), toRight ? 4 : 6);
                    return;
                }

                default:
                    return;
            }
        }


        #region inner class: LabelExtent
        /// <summary>
        /// Inclusive pixel range a label takes up along the axis. Used to test labels against marks
        /// and against each other.
        /// </summary>
        private class LabelExtent
        {
            internal int Min;
            internal int Max;

            internal LabelExtent(int min, int max)
            {
                Min = min;
                Max = max;
            }
        }
        #endregion

        /// <summary>
        /// Resolve the y-coordinate range of a textbox
        /// </summary>
        private LabelExtent GetVerticalExtent(TextBoxImpl2 box, bool upper)
        {
            // Bottom-aligned boxes reserve only their last font-height of rows, and top-aligned
            // boxes only their first. This lets a tall or rotated label count only the part next
            // to its anchor. Example: top 100, height 40, font 12, alignment 1 gives 127 to 139.
            // An empty box is clamped to a single pixel.
            int min, max;
            switch (GetDefaultAlignment(box, upper, false))
            {
                case (1): // bottom aligned
                case (3):
                    max = (box.getTopY() + box.getHeight()) - 1;
                    min = max - (int)(box.getFontHeight());
                    break;
                case (7): // top aligned
                case (9):
                    min = box.getTopY();
                    max = min + (int)(box.getFontHeight());
                    break;
                default: // other
                    min = box.getTopY();
                    max = min + box.getHeight() - 1;
                    break;
            }

            if (max < min)
            {
                max = min;
            }

            return new LabelExtent(min, max);
        }

        /// <summary>
        /// Resolve the x-coordinate range of a textbox
        /// </summary>
        private LabelExtent GetHorizontalExtent(TextBoxImpl2 box, bool upper)
        {
            // The x counterpart: left-aligned boxes reserve the first font width and right-aligned
            // boxes the last.
            int min, max;
            switch (GetDefaultAlignment(box, upper, true))
            {
                case (1): // left aligned
                case (7):
                    min = box.getLeftX();
                    max = min + (int)(box.getFontWidth());
                    break;
                case (3): // right aligned
                case (9):
                    max = (box.getLeftX() + box.getWidth()) - 1;
                    min = max - (int)(box.getFontWidth());
                    break;
                default: // other
                    min = box.getLeftX();
                    max = min + box.getWidth() - 1;
                    break;
            }

            if (max < min)
            {
                max = min;
            }

            return new LabelExtent(min, max);
        }

        /// <summary>
        /// Resolve the extent of a textbox on an angled axis
        /// </summary>
        private LabelExtent GetAngledExtent(TextBoxImpl2 box, int offset)
        {
            // Uses the same orientation and side test as PlaceAngledLabel, so the extent is
            // measured along the direction the label was placed in.
            bool pointsUp = (viewAngle >= 315) || (viewAngle <= 45);
            bool pointsDown = (viewAngle >= 135) && (viewAngle <= 225);

            if (pointsUp || pointsDown)
            {
                return GetVerticalExtent(box, ((offset > 0) ^ pointsDown));
            }
            else
            {
                return GetHorizontalExtent(box, ((offset > 0) ^ ((viewAngle > 225) && (viewAngle < 315))));
            }
        }

        // whether the title should rather go to the low side of the axis
        private bool PreferLowSide(Axis axis)
        {
            // When the range crosses zero, the result is true if zero's pixel lies in the last
            // stretch of the axis, whichever of a fifth of the length or 20 (vertical) / 50
            // (horizontal) pixels is shorter. Example: a horizontal axis of length 300 gives
            // max(240, 250) = 250. Otherwise the result is true when |min| >= |max|, for example
            // with a range of -100 to -10.
            double min = axis.getMinValue();
            double max = axis.getMaxValue();

            if (min * max < 0)
            {
                return axis.ToPixel(0) >= Math.Max((axis.GetLength() * 4) / 5, axis.GetLength() - (axis.IsVertical() ? 20 : 50));
            }
            else
            {
                return Math.Abs(min) >= Math.Abs(max);
            }
        }

        // place the axis title of a vertical axis
        private void PlaceVerticalAxisTitle(DrawArea drawArea, Axis axis, DataBounds bounds)
        {
            // An alignment of -1 means none was set. With no excluded range the default follows
            // the axis direction, mirrored when inverted. Otherwise PreferLowSide chooses 2 or 8.
            int alignment = titleBox.GetAlignment();
            if (alignment == -1)
            {
                if ((excludedStart == Int32.MaxValue) && (excludedEnd == Int32.MaxValue))
                {
                    alignment = (Inverted) ? ImageMapUtil.FlipHorizontal(direction) : direction;
                }
                else
                {
                    alignment = (PreferLowSide(axis)) ? 2 : 8;
                }
            }

            // Codes 2, 8 and 10 to 13 keep the title horizontal. Every other code rotates it by 90
            // degrees.
            switch (alignment)
            {
                case (2):
                case (8):
                case (10):
                case (11):
                case (12):
                case (13):
                    titleBox.SetAngle(0);
                    break;
                default:
                    titleBox.SetAngle(90);
                    break;
            }

            // y is relative to the origin, and -length is the top end. Codes 8, 10 and 11 sit
            // above the top end by titleGap plus three quarters of the label font height, and 2,
            // 12 and 13 sit below the origin by the same amount. Example: length 200, gap 3, font
            // 12 gives -212.
            int y = 0;
            switch (alignment)
            {
                case (7):
                case (9):
                    y = -axis.GetLength();
                    break;
                case (8):
                case (10):
                case (11):
                    y = (-axis.GetLength()) - titleGap - (int)(labelBox.getFontHeight() * 3 / 4);
                    break;
                case (4):
                case (5):
                case (6):
                    y = (-axis.GetLength()) / 2;
                    break;
                case (1):
                case (3):
                    y = 0;
                    break;
                case (2):
                case (12):
                case (13):
                    y = titleGap + (int)(labelBox.getFontHeight() * 3 / 4);
                    break;
            }

            // The side positions use bounds.MinX and MaxX. This is why the title is placed only
            // after the ticks, labels and marks have been added to the bounds.
            int x = 0;
            switch (alignment)
            {
                case (1):
                case (4):
                case (7):
                    x = bounds.MinX - titleGap;
                    break;
                case (2):
                case (5):
                case (8):
                case (10):
                case (11):
                case (12):
                case (13):
                    x = 0;
                    break;
                case (3):
                case (6):
                case (9):
                    x = bounds.MaxX + titleGap;
                    break;
            }

            // The requested side becomes the box's anchor on the opposite edge, so the box extends
            // away from the axis. Example: 7 puts the point left of the labels and anchors the box
            // by alignment 9. Codes 2 and 8 swap, and 5 stays.
            switch (alignment)
            {
                case (7):
                case (12):
                    alignment = 9;
                    break;
                case (4):
                    alignment = 6;
                    break;
                case (1):
                case (10):
                    alignment = 3;
                    break;
                case (8):
                    alignment = 2;
                    break;
                case (5):
                    alignment = 5;
                    break;
                case (2):
                    alignment = 8;
                    break;
                case (9):
                case (13):
                    alignment = 7;
                    break;
                case (6):
                    alignment = 4;
                    break;
                case (3):
                case (11):
                    alignment = 1;
                    break;
            }

            PlaceBox(titleBox, x, y, alignment);
            // With a null DrawArea the title is only positioned, so the caller can add it to the
            // bounds.
            if (drawArea != null)
            {
                titleBox.PaintAligned(drawArea, alignment);
            }
        }

        // place the axis title of a horizontal axis
        private void PlaceHorizontalAxisTitle(DrawArea drawArea, Axis axis, DataBounds bounds)
        {
            // Same default rule as for vertical axes, but the mirror is vertical and PreferLowSide
            // chooses between 1 and 3.
            int alignment = titleBox.GetAlignment();
            if (alignment == -1)
            {
                if ((excludedStart == Int32.MaxValue) && (excludedEnd == Int32.MaxValue))
                {
                    alignment = (Inverted) ? ImageMapUtil.FlipVertical(direction) : direction;
                }
                else
                {
                    alignment = PreferLowSide(axis) ? 1 : 3;
                }
            }

            titleBox.SetAngle(0);

            // Codes 7 to 9 sit above the top of the content, 1 to 3 below its bottom, and the rest
            // on the axis line.
            int y = 0;
            switch (alignment)
            {
                case (7):
                case (8):
                case (9):
                    y = bounds.MinY - titleGap;
                    break;
                case (4):
                case (5):
                case (6):
                case (10):
                case (11):
                case (12):
                case (13):
                    y = 0;
                    break;
                case (1):
                case (2):
                case (3):
                    y = bounds.MaxY + titleGap;
                    break;
            }

            // Codes 1 and 7 start at the origin, 4, 10 and 12 end just before it, 2, 5 and 8 are
            // centred, 3 and 9 end at the far end, and 6, 11 and 13 start past it.
            int x = 0;
            switch (alignment)
            {
                case (1):
                case (7):
                    x = 0;
                    break;
                case (4):
                case (10):
                case (12):
                    x = -titleGap;
                    break;
                case (2):
                case (5):
                case (8):
                    x = axis.GetLength() / 2;
                    break;
                case (3):
                case (9):
                    x = axis.GetLength();
                    break;
                case (6):
                case (11):
                case (13):
                    x = axis.GetLength() + titleGap;
                    break;
            }

            // The side becomes the anchor on the opposite edge. Example: 1 (below, start) anchors
            // the box at 7, so it hangs down and to the right of the point.
            switch (alignment)
            {
                case (7):
                case (11):
                    alignment = 1;
                    break;
                case (4):
                    alignment = 6;
                    break;
                case (1):
                case (13):
                    alignment = 7;
                    break;
                case (8):
                    alignment = 2;
                    break;
                case (5):
                    alignment = 5;
                    break;
                case (2):
                    alignment = 8;
                    break;
                case (9):
                case (10):
                    alignment = 3;
                    break;
                case (6):
                    alignment = 4;
                    break;
                case (3):
                case (12):
                    alignment = 9;
                    break;
            }

            PlaceBox(titleBox, x, y, alignment);
            if (drawArea != null)
            {
                titleBox.PaintAligned(drawArea, alignment);
            }
        }

        /// <summary>
        /// Place and optionally paint the title of a 3D axis.
        /// </summary>
        private void PlaceTitle3D(Scene3D scene, DrawArea drawArea, Axis axis, int distance, double sin, double cos)
        {
            // distance is the furthest projected label extent found by LayoutAxisLabels3D. For x
            // and z axes its sign comes from the screen slope, or, when the axis is level on
            // screen, from cos and whether up points down-screen. The title sits that far from the
            // axis midpoint along the perpendicular (-sin, cos).
            distance = distance + titleGap;
            int alignment = titleBox.GetAlignment();
            int x = 0;
            int y = 0;
            switch (Math.Abs(direction))
            {
                case 1:
                case 4:
                {
                    if (Math.Abs(sin) > 0.0001)
                    {
                        distance *= MathUtil.Sign((double)direction) * ((sin <= 0) ? 1 : -1);
                    }
                    else
                    {
                        distance *= MathUtil.Sign(cos) * ((scene.ApplyTransform(GetUpDirection3D()).Y >= 0) ? -1 : 1);
                    }

                    double dx = -distance * sin;
                    double dy = distance * cos;

                    // Nearly level axes (|sin| at most cos 80, about 0.17) use 8. Steep ones
                    // (|cos| at most 0.5) use 4 or 6 with the full distance moved sideways.
                    // Anything between uses 7 or 9. Each is flipped vertically when the offset
                    // points up.
                    if (Math.Abs(sin) <= Math.Cos(MathUtil.toRadians(80)))
                    {
                        alignment = 8;
                    }
                    else if (Math.Abs(cos) <= Math.Sin(MathUtil.toRadians(30)))
                    {
                        alignment = (direction >= 0) ? 4 : 6;
                        dx = MathUtil.Sign(dx) * Math.Abs(distance);
                    }
                    else
                    {
                        alignment = (direction >= 0) ? 7 : 9;
                    }

                    if (dy < 0)
                    {
                        alignment = ImageMapUtil.FlipVertical(alignment);
                    }

                    Vector3 start = ToScreen(scene, new Vector3(0, 0, 0));
                    Vector3 end = ToScreen(scene, GetAxisDirection3D().Scale(axis.GetLength()));
                    x = (int)MathUtil.Round(scene.MapX((start.X + end.X) / 2) + dx);
                    y = (int)MathUtil.Round(scene.MapY((start.Y + end.Y) / 2) + dy);
                    break;
                }
                case 2:
                case 3:
                    // A y-axis title set to 4 or 6 is rotated and placed that far to the side of
                    // the axis start, centred on the axis height. Any other y-axis title stays
                    // horizontal at the axis end whose projected depth is non-negative, two label
                    // font heights above or below it.
                    if ((alignment == 4) || (alignment == 6))
                    {
                        titleBox.SetAngle(90);
                        alignment = (scene.ApplyTransform(GetUpDirection3D()).X >= 0) ? 4 : 6;
                        Vector3 start = ToScreen(scene, new Vector3(0, 0, 0));
                        Vector3 end = ToScreen(scene, GetAxisDirection3D().Scale(axis.GetLength()));
                        x = (int)MathUtil.Round(scene.MapX(start.X) + ((alignment == 4) ? 1 : -1) * distance);
                        y = (int)MathUtil.Round(scene.MapY((start.Y + end.Y) / 2));
                    }
                    else
                    {
                        titleBox.SetAngle(0);
                        Vector3 axisDir = scene.ApplyTransform(GetAxisDirection3D());
                        bool below = (axisDir.Y <= 0) ^ (axisDir.Z < 0);
                        alignment = (scene.ApplyTransform(GetUpDirection3D()).X >= 0) ? 1 : 3;
                        if (below)
                        {
                            alignment = ImageMapUtil.FlipVertical(alignment);
                        }

                        Vector3 anchor = ToScreen(scene, GetAxisDirection3D().Scale((axisDir.Z >= 0) ? (double)axis.GetLength() : (double)0));
                        x = (int)scene.MapX(anchor.X);
                        y = (int)scene.MapY(anchor.Y);
                        int shift = (int)MathUtil.Round(labelBox.getFontHeight() * 2);
                        y = y + (shift * ((below) ? 1 : -1));
                    }
                    break;
            }

            titleBox.SetOffset(x, y, alignment);
            if (drawArea != null)
            {
                titleBox.paint(drawArea);
            }
        }

        /// <summary>
        /// Draw the axis line
        /// </summary>
        private void DrawAxisLine(DrawArea drawArea, Axis axis, bool horizontal)
        {
            // A vertical axis is drawn upward from the origin, since screen y grows downward.
            int x = GetX();
            int y = GetY();
            int length = axis.GetLength();
            int width = lineWidth;

            if (horizontal)
            {
                drawArea.line(x, y, x + length, y, lineColor, width);
            }
            else
            {
                drawArea.line(x, y, x, y - length, lineColor, width);
            }
        }

        private void PlaceTitle(DrawArea drawArea, Axis axis, DataBounds bounds, bool horizontal)
        {
            if (horizontal)
            {
                PlaceHorizontalAxisTitle(drawArea, axis, bounds);
            }
            else
            {
                PlaceVerticalAxisTitle(drawArea, axis, bounds);
            }
        }

        private void PlaceLabel(Axis axis, TextBoxImpl2 box, int pos, int offset, bool upper, bool horizontal, int shift)
        {
            if (horizontal)
            {
                PlaceHorizontalLabel(axis, box, pos, offset, upper, shift);
            }
            else
            {
                // Vertical labels take the perpendicular offset as x, and the negated pixel
                // position as y.
                PlaceVerticalLabel(axis, box, offset, -(pos), upper, shift);
            }
        }

        /// <summary>
        /// Converts the box's absolute corners to origin-relative coordinates. The second corner is
        /// one past the last pixel.
        /// </summary>
        private void IncludeBox(DataBounds bounds, TextBoxImpl2 box)
        {
            bounds.Include(box.getLeftX() - GetX(), box.getTopY() - GetY());
            bounds.Include((box.getLeftX() + box.getWidth()) - GetX(), (box.getTopY() + box.getHeight()) - GetY());
        }

        /// <summary>
        /// Records how far the box reaches from the projected axis line. The distance is
        /// perpendicular to the screen direction (cos, sin) for x and z axes, and plain horizontal
        /// for y axes (sin 1, cos 0). The largest corner distance is stored as an x value, which
        /// LayoutAxisLabels3D later passes to PlaceTitle3D through MaxX. Example: a level axis (sin
        /// 0, cos 1) gives |y| of each corner.
        /// </summary>
        private void IncludeBoxProjected(DataBounds bounds, TextBoxImpl2 box, double originScreenX, double originScreenY, double sin, double cos)
        {
            if ((Math.Abs(direction) == 3) || (Math.Abs(direction) == 2))
            {
                sin = 1;
                cos = 0;
            }

            double left = box.getLeftX() - originScreenX;
            double top = box.getTopY() - originScreenY;
            double right = left + box.getWidth();
            double bottom = top + box.getHeight();
            double distance = Math.Abs(left * sin - top * cos);
            distance = Math.Max(distance, Math.Abs(left * sin - bottom * cos));
            distance = Math.Max(distance, Math.Abs(right * sin - top * cos));
            distance = Math.Max(distance, Math.Abs(right * sin - bottom * cos));

            bounds.Include((int)Math.Ceiling(distance), 0);
        }

        /// <summary>
        /// Resolve the extent of the specified textbox along the axis
        /// </summary>
        private LabelExtent GetExtent(TextBoxImpl2 box, bool upper, bool horizontal)
        {
            if (!horizontal)
            {
                return GetVerticalExtent(box, upper);
            }
            else
            {
                return GetHorizontalExtent(box, upper);
            }
        }

        /// <summary>
        /// Get the textbox's alignment, using the default one if none is set
        /// </summary>
        private int GetEffectiveAlignment(TextBoxImpl2 box, bool upper, bool horizontal)
        {
            // An alignment of -1 on the box means none was set, so the default for the side is
            // used.
            if (box.GetAlignment() == -1)
            {
                return GetDefaultAlignment(box, upper, horizontal);
            }
            else
            {
                return box.GetAlignment();
            }
        }

        /// <summary>
        /// Horizontal axes use 8, 9 and 7 on the upper side and 2, 1 and 3 on the lower side, for
        /// flat, rising and falling text. Vertical axes use 4, 1 and 7 versus 6, 9 and 3.
        /// </summary>
        private int GetDefaultAlignment(TextBoxImpl2 box, bool upper, bool horizontal)
        {
            if (horizontal)
            {
                return PickAlignmentByAngle(box.getTextAngle(), upper ? 8 : 2, upper ? 9 : 1, upper ? 7 : 3);
            }
            else
            {
                return PickAlignmentByAngle(box.getTextAngle(), upper ? 4 : 6, upper ? 1 : 9, upper ? 7 : 3);
            }
        }

        private int GetAngledAlignment(TextBoxImpl2 box, int offset)
        {
            if (box.GetAlignment() != -1)
            {
                return box.GetAlignment();
            }

            // An offset of 0 centres angled labels, matching PlaceAngledLabel.
            if (offset == 0)
            {
                return 5;
            }

            bool pointsUp = (viewAngle >= 315) || (viewAngle <= 45);
            bool pointsDown = (viewAngle >= 135) && (viewAngle <= 225);

            if (pointsUp || pointsDown)
            {
                return GetEffectiveAlignment(box, ((offset > 0) ^ pointsDown), false);
            }
            else
            {
                return GetEffectiveAlignment(box, ((offset > 0) ^ ((viewAngle > 225) && (viewAngle < 315))), true);
            }
        }

        /// <summary>
        /// Lay out and optionally paint a horizontal or vertical axis
        /// </summary>
        private DataBounds LayoutClassicAxis(Axis axis, DrawArea drawArea, bool horizontal)
        {
            // An axis with a label table is handled entirely by LayoutTableAxis.
            if (axis.getLabelTable() != null)
            {
                return LayoutTableAxis(axis, drawArea, horizontal);
            }

            // The bounding box
            DataBounds bounds = new DataBounds();
            // The bounds start with the axis line in origin-relative coordinates. A vertical axis
            // reaches to -length.
            bounds.Include(0, 0);
            if (horizontal)
            {
                bounds.Include(axis.GetLength(), 0);
            }
            else
            {
                bounds.Include(0, -axis.GetLength());
            }

            double[] ticks = axis.getTicks();
            // Without marks, title or alwaysDraw, and without ticks, only the line's extent is
            // returned.
            if (!HasContent())
            {
                if ((ticks == null) || (ticks.Length == 0))
                {
                    return bounds;
                }
            }

            // Owners are cleared only when painting, so afterwards FormatLabels sees only the
            // labels painted in this pass.
            for (int i = 0; (drawArea != null) && (i < ticks.Length); i++)
            {
                axis.FindTick(ticks[i]).SetOwner(null);
            }

            if ((drawArea != null) && (!Inverted))
            {
                DrawAxisLine(drawArea, axis, horizontal);
            }

            // upper equals dirSign * (2 * tickOffset + 1) > 0. Examples: dirSign 1 with tickOffset
            // 0 gives true, tickOffset -1 gives false, and dirSign -1 with tickOffset 0 gives
            // false.
            int dirSign = ((direction == 4) || (direction == 8)) ? -1 : 1;
            bool upper = ((tickOffset) * ((dirSign) * 2) + dirSign) > 0;
            // The tick length is added when the ticks point to the same side as the offset, so
            // labels clear them. Examples: tickOffset 1 with tick length 4 gives 5, and with tick
            // length -4 gives 1. The result is then signed by dirSign.
            int labelDist = tickOffset;
            if ((((tickOffset) >= 0) && (majorTickLength >= 0)) || (((tickOffset) < 0) && (majorTickLength < 0)))
            {
                labelDist += majorTickLength;
            }

            labelDist = (labelDist) * dirSign;
            double labelOffset = axis.GetLabelOffsetPx();
            double tickOffsetPx = axis.GetTickOffsetPx();

            // labels shifted away from the ticks are placed next to the axis line
            int labelPos = ((tickOffsetPx != labelOffset) || (labelShift != 0)) && !Inverted ? tickOffset * dirSign : labelDist;
            // The bounds cover both tick lengths across the axis, whichever side they point to.
            int minTick = Math.Min(dirSign * majorTickLength, dirSign * minorTickLength);
            int maxTick = Math.Max(dirSign * majorTickLength, dirSign * minorTickLength);
            bounds.Include((horizontal ? 0 : minTick), (horizontal ? minTick : 0));
            bounds.Include((horizontal ? 0 : maxTick), (horizontal ? maxTick : 0));

            // place the marks
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if ((mark.isLeftAligned) || (Inverted))
                {
                    if (mark.IsInAxisRange() && mark.HasText())
                    {
                        if (mark.isLeftAligned)
                        {
                            PlaceLabel(axis, mark, axis.ToPixel(mark.value), labelDist, upper, horizontal, 0);
                        }
                        else
                        {
                            // A mark that is not left-aligned (reached only when inverted) is
                            // placed against the axis line. By default it goes on the outer of 0,
                            // the line width and labelDist. Alignments on one side use the inner
                            // one, and centred ones the middle of the line. Example: line width 3,
                            // dirSign 1, labelDist 5 gives x = 5, 0 or 1.
                            int lineSpan = lineWidth * dirSign;
                            int alignment = mark.GetAlignment();
                            if (!horizontal)
                            {
                                int x = Math.Max(Math.Max(0, lineSpan), labelDist);
                                int y = -axis.ToPixel(mark.value);

                                switch (alignment)
                                {
                                    case 1:
                                    case 4:
                                    case 7:
                                        x = Math.Min(Math.Min(0, lineSpan), labelDist);
                                        break;
                                    case 2:
                                    case 5:
                                    case 8:
                                        x = lineSpan / 2;
                                        break;
                                }
                                PlaceBox(mark, x, y, ImageMapUtil.a(alignment));
                            }
                            else
                            {
                                int x = axis.ToPixel(mark.value);
                                int y = Math.Max(Math.Max(0, lineSpan), labelDist);
                                switch (alignment)
                                {
                                    case 4:
                                    case 5:
                                    case 6:
                                        y = lineSpan / 2;
                                        break;
                                    case 7:
                                    case 8:
                                    case 9:
                                        y = Math.Min(Math.Min(0, lineSpan), labelDist);
                                        break;
                                }

                                PlaceBox(mark, x, y, ImageMapUtil.a(alignment));
                            }
                        }

                        // Every placed mark label is added to the bounds, whatever its alignment.
                        IncludeBox(bounds, mark);
                    }
                }
            }

            // place the labels
            double firstTick = axis.GetIndentEdgeValue();
            // Ticks are painted inside this loop, so a transparent label colour skips the ticks as
            // well as the labels.
            if (labelBox.getTextColor() != Chart.Transparent)
            {
                int labelAlignment = GetEffectiveAlignment(labelBox, upper, horizontal);
                // step 1: calc the coordinates of all text boxes.
                TextBoxImpl2[] boxes = new TextBoxImpl2[ticks.Length];
                LabelExtent[] extents = new LabelExtent[ticks.Length];
                int[] levels = new int[ticks.Length];
                MathUtil.Fill(levels, -1);
                for (int i = 0; i < ticks.Length; i++)
                {
                    double value = ticks[i];
                    LabelFormat format = axis.FindTick(value);
                    // Flag 2 suppresses the tick and flag 1 makes it minor. Tick positions are
                    // moved by tickOffsetPx, and a moved tick outside the axis range is skipped.
                    if ((drawArea != null) && (!format.HasFlag(2)))
                    {
                        // paint the ticks
                        if (value == firstTick)
                        {
                            DrawTick(drawArea, axis.ToPixel(value - tickOffsetPx), false);
                        }

                        if (axis.InRange(value + tickOffsetPx))
                        {
                            DrawTick(drawArea, axis.ToPixel(value + tickOffsetPx), format.HasFlag(1));
                        }
                    }

                    // A label needs no flag 4, non-empty text, and a moved position inside the
                    // axis range.
                    if ((!format.HasFlag(4)) && (!MathUtil.IsNullOrEmpty(format.GetText())) && (axis.InRange(value + labelOffset)))
                    {
                        int pos = axis.ToPixel(value + labelOffset);
                        // A label is dropped only when every test fails. That means it sits at the
                        // excluded coordinate, its value is 0, it has flag 8, and the axis is
                        // vertical or the label is at either end.
                        if ((!IsNearExcluded(horizontal ? GetX() + pos : GetY() - pos)) || (value != 0) || (!format.HasFlag(8)) || ((horizontal) && (pos != 0) && (pos != axis.GetLength())))
                        {
                            // Shifted labels that would pass the far end minus labelEdgeMargin, or
                            // come before labelEdgeMargin, are dropped. Example: length 400,
                            // margin 10, shift 5 drops a label at 396, since 400 > 390.
                            int shift = axis.IsReversedRange() ? -labelShift : labelShift;
                            if ((shift <= 0) || (pos + shift - 1 <= (axis.GetLength() - labelEdgeMargin)))
                            {
                                if ((shift >= 0) || (pos + shift + 1 >= labelEdgeMargin))
                                {
                                    TextBoxImpl2 box = labelBox.Clone();
                                    box.setAlignment(labelAlignment);
                                    box.setText(format.GetText());
                                    // The sign is flipped again for vertical axes, because
                                    // PlaceVerticalLabel adds the shift to a screen y that grows
                                    // downward.
                                    int boxShift = (axis.IsReversedRange() ^ axis.IsVertical()) ? -labelShift : labelShift;
                                    PlaceLabel(axis, box, pos, labelPos, upper, horizontal, boxShift);
                                    LabelExtent extent = GetExtent(box, upper, horizontal);
                                    // A label clashing with any left-aligned mark label is
                                    // discarded. Both sides get one pixel of slack. Example: a
                                    // label at 100 to 120 survives a mark at 119 to 130, but not
                                    // one starting at 118.
                                    bool overlaps = false;
                                    for (int j = 0; j < marks.Count; j++)
                                    {
                                        Mark mark = marks[j];
                                        if ((mark.isLeftAligned) && (mark.IsInAxisRange()) && (mark.HasText()))
                                        {
                                            LabelExtent markExtent = GetExtent(mark, upper, horizontal);
                                            if ((markExtent.Min < (extent.Max - 1)) && (markExtent.Max > (extent.Min + 1)))
                                            {
                                                overlaps = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!overlaps)
                                    {
                                        // Labels without flag 8 get Int32.MaxValue, which gives
                                        // them the highest priority in RemoveOverlaps.
                                        levels[i] = format.HasFlag(8) ? format.GetLevel() : Int32.MaxValue;
                                        extents[i] = extent;
                                        boxes[i] = box;
                                    }
                                }
                            }
                        }
                    }
                }

                //step 2: remove overlaps
                if (horizontal)
                {
                    // Only horizontal axes thin out overlapping labels. Every surviving vertical
                    // label is drawn.
                    RemoveOverlaps(levels, extents);
                }

                //step 3: Draw the remaining textboxes
                for (int i = 0; i < levels.Length; i++)
                {
                    // Kept labels always count toward the bounds. They are painted and recorded as
                    // tick owners only when painting.
                    if (levels[i] >= 0)
                    {
                        TextBoxImpl2 box = boxes[i];
                        IncludeBox(bounds, box);
                        if (drawArea != null)
                        {
                            box.paint(drawArea);
                            axis.FindTick(ticks[i]).SetOwner(box);
                        }
                    }
                }
            }

            // draw ticks of the marks
            if (drawArea != null)
            {
                // Mark ticks and labels go after the tick labels, so they are drawn over them.
                DrawMarkTicks(drawArea, axis, upper, horizontal);
            }

            // update the bounding box for the axis line
            if (!Inverted)
            {
                // A thick line is split around the axis: width 4 gives 1 pixel before it and 2
                // after.
                int before = (lineWidth - 1) / 2;
                int after = lineWidth - 1 - before;
                if (horizontal)
                {
                    bounds.Include(0, before);
                    bounds.Include(axis.GetLength(), after);
                }
                else
                {
                    bounds.Include(before, 0);
                    bounds.Include(after, -axis.GetLength());
                }
            }

            // draw the title
            if (!titleBox.IsEmpty())
            {
                // The title comes last because its position depends on the bounds collected so
                // far.
                PlaceTitle(drawArea, axis, bounds, horizontal);
                IncludeBox(bounds, titleBox);
            }

            return bounds;
        }

        /// <summary>
        /// Resolve label overlapping for horizontal axis
        /// </summary>
        private void RemoveOverlaps(int[] levels, LabelExtent[] extents)
        {
            // Finds the range of finite levels, ignoring -1 (no label) and Int32.MaxValue. It
            // prunes the Int32.MaxValue level first and then each level from highest to lowest, so
            // higher levels keep their labels.
            if (MathUtil.isEmpty(levels))
            {
                return;
            }

            int minLevel = 99999999;
            int maxLevel = -1;
            bool hasTop = false;
            for (int i = 0; i < levels.Length; i++)
            {
                int level = levels[i];
                if (level == Int32.MaxValue)
                {
                    hasTop = true;
                }
                else if (level != -1)
                {
                    if (level < minLevel)
                    {
                        minLevel = level;
                    }

                    if (level > maxLevel)
                    {
                        maxLevel = level;
                    }
                }
            }

            // labels of higher levels take precedence
            if (hasTop)
            {
                PruneLevel(levels, extents, Int32.MaxValue);
            }

            while (maxLevel >= minLevel)
            {
                PruneLevel(levels, extents, maxLevel--);
            }
        }

        /// <summary>
        /// Remove the labels that overlap with the labels of the given level
        /// </summary>
        private void PruneLevel(int[] levels, LabelExtent[] extents, int level)
        {
            // For each live label of this level, scans forward over the live labels it overlaps.
            // If any of them has a higher level, this label is removed. Otherwise every later
            // label up to the first non-overlapping one is removed. It then removes earlier labels
            // back to the first live one that does not overlap or has a level at least as high.
            // Example: extents 0–20, 15–35, 40–60 with levels 1, 2, 1 leave -1, 2, 1 after pruning
            // level 2.
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i] == level)
                {
                    LabelExtent extent = extents[i];
                    int end = i + 1;
                    for (; end < levels.Length; end++)
                    {
                        if (0 <= levels[end])
                        {
                            // Stopping at the first label clear of this one treats the labels as
                            // ordered along the axis. Two Int32.MaxValue labels never remove each
                            // other.
                            if ((extents[end].Min >= (extent.Max - 1)) || (extents[end].Max <= (extent.Min + 1)) || ((level == Int32.MaxValue) && (levels[end] == Int32.MaxValue)))
                            {
                                break;
                            }

                            if (level < levels[end])
                            {
                                levels[i] = -1;
                                break;
                            }
                        }
                    }

                    if (levels[i] == -1)
                    {
                        continue;
                    }

                    for (int j = i + 1; j < end; j++)
                    {
                        levels[j] = -1;
                    }

                    int start = i - 1;
                    for (; start >= 0; start--)
                    {
                        if ((0 <= levels[start]) && ((level <= levels[start]) || (extents[start].Min >= (extent.Max - 1)) || (extents[start].Max <= (extent.Min + 1))))
                        {
                            break;
                        }
                    }

                    for (int j = start + 1; j < i; j++)
                    {
                        levels[j] = -1;
                    }
                }
            }
        }

        // lay out and paint an axis that uses a label table
        private DataBounds LayoutTableAxis(Axis axis, DrawArea drawArea, bool horizontal)
        {
            // On the measuring pass the chart's legend is laid out first.
            if (drawArea == null)
            {
                axis.Chart.layoutLegend();
            }

            // The bounding box
            DataBounds bounds = new DataBounds();
            bounds.Include(0, 0);
            if (horizontal)
            {
                bounds.Include(axis.GetLength(), 0);
            }
            else
            {
                bounds.Include(0, -axis.GetLength());
            }

            if ((drawArea != null) && (!Inverted))
            {
                DrawAxisLine(drawArea, axis, horizontal);
            }

            CDMLTable table = axis.getLabelTable();
            double tickOffsetPx = axis.GetTickOffsetPx();

            if (horizontal)
            {
                // Columns whose style text is a "*!value" marker map to axis positions. Leading
                // columns without one are skipped here, and their widths are subtracted from the
                // offset later.
                int colCount = table.getColCount();
                int firstCol = 0;

                // skip the columns at the front that carry no position
                for (; (firstCol < colCount) && (!IsPositionMarker(((TextBoxImpl2)table.getColStyle(firstCol)).getText())); ++firstCol)
                {
                }

                int prevPos = 0;
                for (int col = firstCol; col < colCount; col++)
                {
                    String text = ((TextBoxImpl2)table.getColStyle(col)).getText();

                    if (!IsPositionMarker(text))
                    {
                        break;
                    }

                    int pos;
                    // With no tick offset, or an offset pointing the same way as the range
                    // reversal, a column ends at its own value plus the offset. Otherwise it ends
                    // at the next marker column's value, and the last marker column runs to the
                    // axis end. Each width is the distance from the previous edge. Example: values
                    // 0, 10, 20 at pixels 0, 100, 200 with offset 0 give widths 0, 100, 100.
                    if ((tickOffsetPx == 0) || ((axis.IsReversedRange()) ^ (tickOffsetPx > 0)))
                    {
                        pos = axis.ToPixel(MathUtil.ParseLeadingDouble(text.Substring(2)) + tickOffsetPx);
                    }
                    else
                    {
                        text = (col < (colCount - 1)) ? ((TextBoxImpl2)table.getColStyle(col + 1)).getText() : null;

                        if (!IsPositionMarker(text))
                        {
                            pos = axis.GetLength();
                        }
                        else
                        {
                            pos = axis.ToPixel(MathUtil.ParseLeadingDouble(text.Substring(2)) + tickOffsetPx);
                        }
                    }

                    // the column widths follow the axis scale, so they are set here
                    table.getColStyle(col).setWidth(Math.Abs(pos - prevPos));
                    prevPos = pos;
                }

                // After layout, the table is moved left by the skipped columns, so the first
                // marker column's edge sits at the origin. Direction 2 places it below the axis
                // line and any other direction above, separated by about half the label size.
                table.layout();
                int skipped = 0;
                for (int i = 0; i < firstCol; i++)
                {
                    skipped += table.getColWidth(i);
                }

                if (direction == 2)
                {
                    table.SetOffset(GetX() - skipped, GetY() + ((axis.GetLabelSize() - 1) / 2));
                }
                else
                {
                    table.SetOffset(GetX() - skipped, GetY() - (axis.GetLabelSize() / 2) - table.getHeight());
                }
            }
            else
            {
                // Vertical tables work from the top: prevPos starts at the axis length and each
                // row height is its distance down to the next position. In the offset case the
                // last marker row runs to 0.
                int rowCount = table.getRowCount();
                int firstRow = 0;

                // skip the rows at the front that carry no position
                for (; (firstRow < rowCount) && (!IsPositionMarker(((TextBoxImpl2)table.getRowStyle(firstRow)).getText())); ++firstRow)
                {
                }

                int prevPos = axis.GetLength();
                for (int row = firstRow; row < rowCount; row++)
                {
                    String text = ((TextBoxImpl2)table.getRowStyle(row)).getText();
                    if (!IsPositionMarker(text))
                    {
                        break;
                    }

                    int pos;
                    if ((tickOffsetPx == 0) || ((axis.IsReversedRange()) ^ (tickOffsetPx < 0)))
                    {
                        pos = axis.ToPixel(MathUtil.ParseLeadingDouble(text.Substring(2)) + tickOffsetPx);
                    }
                    else
                    {
                        text = (row < (rowCount - 1)) ? ((TextBoxImpl2)table.getRowStyle(row + 1)).getText() : null;
                        if (!IsPositionMarker(text))
                        {
                            pos = 0;
                        }
                        else
                        {
                            pos = axis.ToPixel(MathUtil.ParseLeadingDouble(text.Substring(2)) + tickOffsetPx);
                        }
                    }

                    // the row heights follow the axis scale, so they are set here
                    table.getRowStyle(row).setHeight(Math.Abs(pos - prevPos));

                    prevPos = pos;
                }

                table.layout();

                int skipped = 0;
                for (int i = 0; i < firstRow; i++)
                {
                    skipped += table.getRowHeight(i);
                }

                // Direction 6 puts the table right of the line and any other direction left of it.
                // The table is moved up by the skipped rows.
                if (direction == 6)
                {
                    table.SetOffset(GetX() + ((axis.GetLabelSize() - 1) / 2), GetY() - axis.GetLength() - skipped);
                }
                else
                {
                    table.SetOffset(GetX() - (axis.GetLabelSize() / 2) - table.getWidth(), GetY() - axis.GetLength() - skipped);
                }
            }

            if (drawArea != null)
            {
                table.paint(drawArea);
            }

            // update bounding box 
            switch (axis.GetAlignmentCode())
            {
                case (8):
                    bounds.Include(0, -table.getHeight());
                    break;
                case (2):
                    bounds.Include(0, table.getHeight());
                    break;
                case (4):
                    bounds.Include(-table.getWidth(), 0);
                    break;
                case (6):
                    bounds.Include(table.getWidth(), 0);
                    break;
            }

            // draw the axis title
            if (!titleBox.IsEmpty())
            {
                PlaceTitle(drawArea, axis, bounds, horizontal);
                IncludeBox(bounds, titleBox);
            }

            return bounds;
        }

        // a label table column or row whose text starts with "*!" carries an axis position
        private bool IsPositionMarker(String text)
        {
            // A marker needs at least one character after "*!", and that tail is what
            // ParseLeadingDouble reads. "*!" alone is not a marker.
            return (text != null) && (text.Length > 2) && (text[0] == '*') && (text[1] == '!');
        }

        // paint an axis drawn at an arbitrary angle
        private DataBounds LayoutAngledAxis(Axis axis, DrawArea drawArea)
        {
            // Angled axes always return null, both when measuring and after painting. They are
            // drawn only on the painting pass.
            if (drawArea == null)
            {
                return null;
            }

            double[] ticks = axis.getTicks();
            if ((ticks == null) || (ticks.Length == 0))
            {
                if (marks.Count == 0)
                {
                    return null;
                }
            }

            // Null ticks become an empty array, so only marks are processed below.
            if (ticks == null)
            {
                ticks = new double[0];
            }

            for (int i = 0; i < ticks.Length; i++)
            {
                axis.FindTick(ticks[i]).SetOwner(null);
            }

            // The axis runs from the origin toward (sin, -cos) times its length: 0 degrees points
            // up, 90 right.
            double radians = MathUtil.toRadians(viewAngle);
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            double endX = axis.GetLength() * sin;
            double endY = -axis.GetLength() * cos;
            drawArea.line(GetX(), GetY(), GetX() + endX, GetY() + endY, lineColor, lineWidth);

            // Unlike LayoutClassicAxis, a tickOffset of exactly 0 does not add the tick length
            // here.
            int labelDist = tickOffset;
            if (((tickOffset > 0) && (majorTickLength >= 0)) || ((tickOffset < 0) && (majorTickLength < 0)))
            {
                labelDist += majorTickLength;
            }

            // Labels are pushed off the axis along its perpendicular (cos, sin) by labelDist
            // pixels.
            double shiftX = labelDist * cos;
            double shiftY = labelDist * sin;

            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.isLeftAligned && mark.IsInAxisRange() && mark.HasText())
                {
                    double pos = axis.ToCoordinate(mark.value);
                    // Only left-aligned marks are placed. tickOffset's sign picks the side, and 0
                    // centres them.
                    PlaceAngledLabel(axis, mark, (int)(pos * sin + shiftX), (int)(-pos * cos + shiftY), tickOffset);
                }
            }

            if (labelBox.getTextColor() != Chart.Transparent)
            {
                for (int i = 0; i < ticks.Length; i++)
                {
                    LabelFormat format = axis.FindTick(ticks[i]);
                    double pos = axis.ToCoordinate(ticks[i]);
                    if (!format.HasFlag(2))
                    {
                        DrawAngledTick(drawArea, pos, sin, cos, format.HasFlag(1));
                    }

                    if (!format.HasFlag(4) && !MathUtil.IsNullOrEmpty(format.GetText()))
                    {
                        TextBoxImpl2 box = labelBox.Clone();
                        box.setText(format.GetText());
                        double x = pos * sin;
                        double y = -pos * cos;
                        PlaceAngledLabel(axis, box, (int)(x + shiftX), (int)(y + shiftY), tickOffset);
                        LabelExtent extent = GetAngledExtent(box, tickOffset);
                        bool overlaps = false;
                        for (int j = 0; j < marks.Count; j++)
                        {
                            Mark mark = marks[j];
                            if (mark.isLeftAligned && mark.IsInAxisRange() && mark.HasText())
                            {
                                LabelExtent markExtent = GetAngledExtent(mark, tickOffset);
                                // This overlap test has no one-pixel slack, unlike the classic and
                                // 3D ones.
                                if ((markExtent.Min < extent.Max) && (markExtent.Max > extent.Min))
                                {
                                    overlaps = true;
                                    break;
                                }
                            }
                        }

                        if (!overlaps)
                        {
                            // The paint alignment is set after placement. Placement itself used
                            // the default alignment for the chosen side.
                            box.setAlignment(GetAngledAlignment(box, tickOffset));
                            box.paint(drawArea);
                            format.SetOwner(box);
                        }
                    }
                }
            }

            DrawMarkTicksAngled(drawArea, axis, sin, cos, tickOffset);
            return null;
        }

        /// <summary>
        /// The returned bounds hold perpendicular distances as x values, not box coordinates. The
        /// title uses them as its distance from the axis. The screen direction (cos, sin) comes
        /// from the projected ends of the axis.
        /// </summary>
        internal DataBounds LayoutAxisLabels3D(Axis axis, DrawArea drawArea, Scene3D scene, int extraLength)
        {
            DataBounds bounds = new DataBounds();
            double[] ticks = axis.getTicks();
            if (!HasContent())
            {
                if ((ticks == null) || (ticks.Length == 0))
                {
                    return bounds;
                }
            }

            for (int i = 0; (drawArea != null) && (i < ticks.Length); i++)
            {
                axis.FindTick(ticks[i]).SetOwner(null);
            }

            Vector3 start = ToScreen(scene, new Vector3(0, 0, 0));
            Vector3 end = ToScreen(scene, GetAxisDirection3D().Scale(axis.GetLength()));
            double startX = scene.MapX(start.X);
            double startY = scene.MapY(start.Y);
            bounds.Include(0, 0);
            double dx = scene.MapX(end.X) - startX;
            double dy = scene.MapY(end.Y) - startY;
            double length = Math.Sqrt(dx * dx + dy * dy);
            double sin = dy / length;
            double cos = dx / length;

            int tickLength = majorTickLength + extraLength;
            int dirSign = ((direction == 4) || (direction == 8)) ? -1 : 1;
            bool upper = tickOffset * dirSign * 2 + dirSign > 0;
            int labelDist = tickOffset;
            if (((tickOffset >= 0) && (tickLength >= 0)) || ((tickOffset < 0) && (tickLength < 0)))
            {
                labelDist += tickLength;
            }

            labelDist *= dirSign;
            double labelOffset = axis.GetLabelOffsetPx();
            double tickOffsetPx = axis.GetTickOffsetPx();
            // Unlike the classic layout, labelShift has no effect on where labels sit.
            int labelPos = (tickOffsetPx != labelOffset) && !Inverted ? tickOffset * dirSign : labelDist;

            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.IsInAxisRange() && mark.HasText())
                {
                    // Every in-range mark with text is placed here, whether or not it is
                    // left-aligned.
                    PlaceLabel3D(scene, axis, mark, (double)axis.ToPixel(mark.value), (double)labelPos, extraLength);
                    IncludeBoxProjected(bounds, mark, startX, startY, sin, cos);
                }
            }

            double firstTick = axis.GetIndentEdgeValue();
            if (labelBox.getTextColor() != Chart.Transparent)
            {
                // One clone is reused while measuring, since nothing keeps it. When painting, a
                // kept box is handed to its LabelFormat as owner and a fresh clone is made for the
                // next label.
                TextBoxImpl2 box = null;
                int labelAlignment = GetEffectiveAlignment(labelBox, upper, true);
                for (int i = 0; i < ticks.Length; i++)
                {
                    double value = ticks[i];
                    LabelFormat format = axis.FindTick(value);
                    if ((drawArea != null) && (!format.HasFlag(2)))
                    {
                        if (value == firstTick)
                        {
                            DrawTick3D(scene, drawArea, axis.ToCoordinate(value - tickOffsetPx), false, extraLength);
                        }

                        if (axis.InRange(value + tickOffsetPx))
                        {
                            DrawTick3D(scene, drawArea, axis.ToCoordinate(value + tickOffsetPx), format.HasFlag(1), extraLength);
                        }
                    }

                    if (!format.HasFlag(4) && !MathUtil.IsNullOrEmpty(format.GetText()) && axis.InRange(value + labelOffset))
                    {
                        double pos = axis.ToCoordinate(value + labelOffset);
                        if (box == null)
                        {
                            box = labelBox.Clone();
                        }

                        box.setAlignment(labelAlignment);
                        box.setText(format.GetText());
                        PlaceLabel3D(scene, axis, box, pos, (double)labelPos, extraLength);
                        int left = box.getLeftX();
                        int right = left + box.getWidth() - 1;
                        int top = box.getTopY();
                        int bottom = top + box.getHeight() - 1;
                        bool overlaps = false;
                        for (int j = 0; j < marks.Count; j++)
                        {
                            Mark mark = marks[j];
                            if (mark.IsInAxisRange() && mark.HasText())
                            {
                                int markLeft = mark.getLeftX();
                                int markRight = markLeft + mark.getWidth() - 1;
                                int markTop = mark.getTopY();
                                int markBottom = markTop + mark.getHeight() - 1;
                                // The overlap test is a rectangle intersection on both screen
                                // axes, with one pixel of slack on each side.
                                if ((markLeft < right - 1) && (markRight > left + 1) && (markTop < bottom - 1) && (markBottom > top + 1))
                                {
                                    overlaps = true;
                                    break;
                                }
                            }
                        }

                        if (!overlaps)
                        {
                            if (drawArea != null)
                            {
                                box.paint(drawArea);
                            }

                            IncludeBoxProjected(bounds, box, startX, startY, sin, cos);
                            if (drawArea != null)
                            {
                                format.SetOwner(box);
                                box = null;
                            }
                        }
                    }
                }
            }

            if (drawArea != null)
            {
                DrawMarkTicks3D(scene, drawArea, axis);
            }

            if (!titleBox.IsEmpty())
            {
                // The title is only positioned here, at the furthest label distance plus titleGap.
                // DrawAxis3D paints it later, so this layout has to run first.
                PlaceTitle3D(scene, null, axis, bounds.MaxX, sin, cos);
            }

            return bounds;
        }

        /// <summary>
        /// Paints the line and the title that the last LayoutAxisLabels3D positioned. Ticks and
        /// labels are painted by LayoutAxisLabels3D itself.
        /// </summary>
        internal void DrawAxis3D(Axis axis, DrawArea drawArea, Scene3D scene)
        {
            DrawLine3D(scene, drawArea, new Vector3(0, 0, 0), GetAxisDirection3D().Scale(axis.GetLength()), lineColor, lineWidth);
            if (!titleBox.IsEmpty())
            {
                titleBox.paint(drawArea);
            }
        }

        // move a coordinate from the axis' 3D space to screen coordinates
        private Vector3 ToScreen(Scene3D scene, Vector3 point)
        {
            // Adds the axis origin, offsets included, before projecting, so every 3D helper works
            // with offsets from the origin.
            return scene.ProjectPoint(GetOrigin3D().Add(point));
        }

        private void DrawLine3D(Scene3D scene, DrawArea drawArea, Vector3 start, Vector3 end, int color, int width)
        {
            scene.DrawLine(drawArea, ToScreen(scene, start), ToScreen(scene, end), color, width);
        }

        internal AxisPainter(DrawArea drawArea)
        {
            // Both boxes start with alignment -1, so the default alignment rules apply until a
            // caller sets one.
            labelBox = new WidthLimitedTextBox(drawArea);
            labelBox.setAlignment(-1);
            titleBox = new RotatedTextBox(drawArea);
            titleBox.setFontStyle("bold");
            titleBox.setFontSize(8);
            titleBox.setAlignment(-1);
            titleBox.setFontAngle(0.000135792468);
        }

        internal void SetInverted(bool inverted)
        {
            Inverted = inverted;
        }

        internal void SetAlwaysDraw(bool value)
        {
            alwaysDraw = value;
        }

        /// <summary>
        /// True when something other than ticks needs drawing. Layout uses it to decide whether an
        /// axis without ticks can be skipped.
        /// </summary>
        internal bool HasContent()
        {
            return alwaysDraw || marks.Count > 0 || !titleBox.IsEmpty();
        }

        internal void SetOrigin(int x, int y, int z)
        {
            originX = x;
            originY = y;
            originZ = z;
        }

        /// <summary>
        /// GetX and GetY add these to the origin, and every placement and projection goes through
        /// them.
        /// </summary>
        internal void SetOriginOffset(int dx, int dy)
        {
            offsetX = dx;
            offsetY = dy;
        }

        internal int GetX()
        {
            return originX + offsetX;
        }

        internal int GetY()
        {
            return originY + offsetY;
        }

        private Vector3 GetOrigin3D()
        {
            return new Vector3(GetX(), GetY(), originZ + offsetZ);
        }

        internal void SetDirection(int value)
        {
            direction = value;
        }

        internal int GetDirection()
        {
            return direction;
        }

        /// <summary>
        /// Directions 4 and 6 are the ones the painting code treats as vertical axes.
        /// </summary>
        internal bool IsReversedAxis()
        {
            return (direction == 4) || (direction == 6);
        }

        /// <summary>
        /// is a horizontal axis
        /// </summary>
        private bool IsHorizontal()
        {
            return (!IsReversedAxis()) && (!IsAngled());
        }

        private bool IsAngled()
        {
            return direction == 5;
        }

        /// <summary>
        /// Absolute pixel coordinates. They are compared with GetX()+pos or GetY()-pos, not with
        /// axis values.
        /// </summary>
        internal void SetExcludedRange(int start, int end)
        {
            excludedStart = start;
            excludedEnd = end;
        }

        internal void SetViewAngle(double angle)
        {
            // Kept in [0, 360), which the 45- and 60-degree orientation tests elsewhere rely on.
            viewAngle = MathUtil.Mod(angle, 360);
        }

        internal void SetColors(int axisColor, int labelColor, int titleColor, int tickColor)
        {
            // A title colour of -1 follows the label colour and a tick colour of -1 follows the
            // axis colour. Only the major tick colour is set, so minor ticks keep their own colour
            // or the -1 fallback.
            if (titleColor == -1)
            {
                titleColor = labelColor;
            }

            if (tickColor == -1)
            {
                tickColor = axisColor;
            }

            lineColor = axisColor;
            labelBox.setFontColor(labelColor);
            titleBox.setFontColor(titleColor);
            majorTickColor = tickColor;
        }

        internal void SetLineWidth(int width)
        {
            lineWidth = width;
        }

        internal int GetLineWidth()
        {
            return lineWidth;
        }

        /// <summary>
        /// The minor length is half the major, rounded away from zero for odd values. Examples: 5
        /// gives 3, 4 gives 2, -5 gives -3 and -4 gives -2, since integer division truncates.
        /// </summary>
        internal void SetTickLength(int length)
        {
            majorTickLength = length;
            if (length >= 0)
            {
                minorTickLength = (length + 1) / 2;
            }
            else
            {
                minorTickLength = (length - 1) / 2;
            }
        }

        internal void SetTickLengths(int majorLength, int minorLength)
        {
            majorTickLength = majorLength;
            minorTickLength = minorLength;
        }

        /// <summary>
        /// Sets the tick widths. A minor width of -1 makes minor ticks use the major width.
        /// </summary>
        internal void SetInnerTickLengths(int majorWidth, int minorWidth)
        {
            majorTickWidth = majorWidth;
            minorTickWidth = minorWidth;
        }

        /// <summary>
        /// A minor colour of -1 makes minor ticks use the major colour.
        /// </summary>
        internal void SetMajorTickColors(int majorColor, int minorColor)
        {
            majorTickColor = majorColor;
            minorTickColor = minorColor;
        }

        internal void SetTickOffset(int offset)
        {
            tickOffset = offset;
        }

        internal void SetMinLabelGap(int shift, int margin)
        {
            labelShift = shift;
            labelEdgeMargin = margin;
        }

        /// <summary>
        /// Returns the template box so callers can configure it further. Every label cloned later
        /// picks up these settings.
        /// </summary>
        internal TextBox ConfigureLabelFont(string font, double fontSize, int fontColor, double fontAngle)
        {
            labelBox.setFontStyle(font);
            labelBox.setFontSize(fontSize);
            labelBox.setFontColor(fontColor);
            labelBox.setFontAngle(fontAngle);
            return labelBox;
        }

        internal TextBox GetLabelBox()
        {
            return labelBox;
        }

        /// <summary>
        /// Vertical axes, and angled ones within 60 degrees of up or down, return 50 for nearly
        /// upright text (75.1 to 104.9 degrees) and 20 otherwise. Other axes return 20 for slanted
        /// or upright text (15 to 165) and 50 for flat text. Example: a horizontal axis with flat
        /// labels gives 50.
        /// </summary>
        internal int GetLabelSpacing()
        {
            double angle = Math.Abs(labelBox.getTextAngle()) % 180;
            if ((IsReversedAxis()) || ((IsAngled()) && ((viewAngle >= 300) || (viewAngle <= 60) || ((viewAngle >= 120) && (viewAngle <= 240)))))
            {
                return (MathUtil.IsBetween(75.1, angle, 104.9)) ? 50 : 20;
            }
            else
            {
                return (MathUtil.IsBetween(15, angle, 165)) ? 20 : 50;
            }
        }

        internal TextBox ConfigureTitle(string text, string font, double fontSize, int fontColor)
        {
            titleBox.setText(text);
            // An empty or null font falls back to bold.
            titleBox.setFontStyle(MathUtil.IsNullOrEmpty(font) ? "bold" : font);
            titleBox.setFontSize(fontSize);
            titleBox.setFontColor(fontColor);

            return titleBox;
        }

        internal void SetTitleAlignment(int alignment, int gap)
        {
            // The alignment goes on the title box. The title placement methods read it there, and
            // -1 means the default for the side.
            titleBox.setAlignment(alignment);
            titleGap = gap;
        }

        /// <summary>
        /// Add a mark at the given axis value
        /// </summary>
        internal Mark AddMark(DrawArea drawArea, Axis axis, double value, int color, string text, string font, double fontSize)
        {
            // Marks keep the order they were added in, and GetMark indexes them in that order.
            Mark mark = new Mark(drawArea, axis);

            mark.value = value;
            mark.setMarkColor(color);
            mark.setText(text);
            mark.setFontStyle(font);
            mark.setFontSize(fontSize);
            marks.Add(mark);

            return mark;
        }

        // returns null for an index out of range
        internal Mark GetMark(int index)
        {
            if ((index < 0) || (index >= marks.Count))
            {
                return null;
            }
            else
            {
                return marks[index];
            }
        }

        internal void AddBand(double start, double end, int color)
        {
            bands.Add(new BandSpan(start, end, color));
        }

        internal DataBounds LayoutAxis(Axis axis, DrawArea drawArea)
        {
            if (IsAngled())
            {
                return LayoutAngledAxis(axis, drawArea);
            }
            else
            {
                // Every direction other than 5 goes through the classic layout, with 4 and 6 as
                // vertical.
                return LayoutClassicAxis(axis, drawArea, IsHorizontal());
            }
        }

        /// <summary>
        /// Draws marks of a vertical axis as horizontal lines across the plot at y - pixel, with
        /// their labels. Behind the plot (onTop false) the line lies on the back plane moved by the
        /// depth, joined to the front edge. On top, the line either runs through the depth or ends
        /// with a diagonal at the far end when depthAtEnd is set.
        /// </summary>
        internal void DrawMarkGridX(DrawArea drawArea, Axis axis, int x, int y, int length, int depthX, int depthY, bool onTop, bool depthAtEnd)
        {
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if ((mark.drawOnTop == onTop) && mark.IsInAxisRange())
                {
                    int pos = y - axis.ToPixel(mark.value);
                    if (mark.HasLine())
                    {
                        if (!onTop)
                        {
                            drawArea.line(x + depthX, pos - depthY, x + depthX + length, pos - depthY, mark.lineColor, mark.lineWidth);
                            if ((depthX > 0) || (depthY > 0))
                            {
                                drawArea.line(x, pos, x + depthX, pos - depthY, mark.lineColor, mark.lineWidth);
                            }
                        }
                        else if (!depthAtEnd)
                        {
                            drawArea.line(x, pos, x + length + depthX, pos, mark.lineColor, mark.lineWidth);
                        }
                        else
                        {
                            drawArea.line(x, pos, x + length, pos, mark.lineColor, mark.lineWidth);
                            if ((depthX > 0) || (depthY > 0))
                            {
                                drawArea.line(x + length, pos, x + length + depthX, pos - depthY, mark.lineColor, mark.lineWidth);
                            }
                        }
                    }

                    // Labels go inside the plot for marks that are not left-aligned, and for every
                    // mark when a label table is used. In that case left-aligned marks are forced
                    // to 9 or 7 depending on whether the axis alignment code is 6.
                    if (!mark.isLeftAligned || axis.getLabelTable() != null)
                    {
                        int alignment = mark.GetAlignment();
                        if (mark.isLeftAligned)
                        {
                            if (axis.GetAlignmentCode() == 6)
                            {
                                alignment = 9;
                            }
                            else
                            {
                                alignment = 7;
                            }
                        }

                        // The label is anchored within the plot length and the line thickness
                        // according to its alignment. The alignment is then mirrored vertically
                        // before the offset and painting.
                        int labelX = x + 1 + DrawArea.AlignOffsetX(length - 1, alignment);
                        int labelY = pos - mark.lineWidth / 2 + DrawArea.AlignOffsetY(mark.lineWidth, alignment);

                        if (!onTop)
                        {
                            labelX = labelX + depthX;
                            labelY = labelY + depthY;
                        }

                        alignment = ImageMapUtil.FlipVertical(alignment);
                        mark.SetOffset(labelX, labelY, alignment);
                        mark.PaintAligned(drawArea, alignment);
                    }
                }
            }
        }

        /// <summary>
        /// The horizontal-axis counterpart: vertical lines at x + pixel with the same three depth
        /// modes. Labels for left-aligned marks become 7 or 1 depending on whether the axis
        /// alignment code is 8, and the alignment is mirrored horizontally.
        /// </summary>
        internal void DrawMarkGridY(DrawArea drawArea, Axis axis, int x, int y, int length, int depthX, int depthY, bool onTop, bool depthAtEnd)
        {
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.drawOnTop == onTop && mark.IsInAxisRange())
                {
                    int pos = x + axis.ToPixel(mark.value);
                    if (mark.HasLine())
                    {
                        if (!onTop)
                        {
                            drawArea.line(pos + depthX, (double)(y - depthY), (double)(pos + depthX), (double)(y - depthY - length), mark.lineColor, mark.lineWidth);
                            if (depthX > 0 || depthY > 0)
                            {
                                drawArea.line(pos, (double)y, (double)(pos + depthX), (double)(y - depthY), mark.lineColor, mark.lineWidth);
                            }
                        }
                        else if (!depthAtEnd)
                        {
                            drawArea.line(pos, (double)y, (double)pos, (double)(y - depthY - length), mark.lineColor, mark.lineWidth);
                        }
                        else
                        {
                            drawArea.line(pos, (double)y, (double)pos, (double)(y - length), mark.lineColor, mark.lineWidth);
                            if (depthX > 0 || depthY > 0)
                            {
                                drawArea.line(pos, (double)(y - length), (double)(pos + depthX), (double)(y - length - depthY), mark.lineColor, mark.lineWidth);
                            }
                        }
                    }

                    if (!mark.isLeftAligned || axis.getLabelTable() != null)
                    {
                        int alignment = mark.GetAlignment();
                        if (mark.isLeftAligned)
                        {
                            if (axis.GetAlignmentCode() == 8)
                            {
                                alignment = 7;
                            }
                            else
                            {
                                alignment = 1;
                            }
                        }

                        int labelX = pos - mark.lineWidth / 2 + DrawArea.AlignOffsetX(mark.lineWidth, alignment);
                        int labelY = y - length + 1 + DrawArea.AlignOffsetY(length - 1, alignment);

                        if (!onTop)
                        {
                            labelX = labelX + depthX;
                            labelY = labelY - depthY;
                        }

                        alignment = ImageMapUtil.FlipHorizontal(alignment);
                        mark.SetOffset(labelX, labelY, alignment);
                        mark.PaintAligned(drawArea, alignment);
                    }
                }
            }
        }

        /// <summary>
        /// Each in-range mark on the requested layer becomes a grid ring at its pixel radius.
        /// </summary>
        internal void DrawRadialMarks(DrawArea drawArea, Axis axis, int centerX, int centerY, double[] angles, bool onTop)
        {
            for (int i = 0; i < marks.Count; i++)
            {
                Mark mark = marks[i];
                if (mark.drawOnTop == onTop && mark.IsInAxisRange())
                {
                    RadialAxis.plotGrid(drawArea, centerX, centerY, axis.ToPixel(mark.value), angles, mark.lineColor, mark.lineWidth);
                }
            }
        }

        internal void DrawBandsX(DrawArea drawArea, Axis axis, int x, int y, int length, int depthX, int depthY)
        {
            for (int i = 0; i < bands.Count; i++)
            {
                BandSpan band = bands[i];
                // The band ends are clamped by MathUtil.Clamp with 0 and the axis length as
                // bounds, so bands partly off the axis are cut at the edge. The rectangle spans
                // the plot on the back plane, and a side surface fills the depth.
                int start = MathUtil.Clamp(0, axis.ToPixel(band.Start), axis.GetLength());
                int end = MathUtil.Clamp(0, axis.ToPixel(band.End), axis.GetLength());
                drawArea.rect(x + depthX, y - end - depthY, x + depthX + length, y - depthY - start, band.Color, band.Color);
                if (depthX > 0 || depthY > 0)
                {
                    drawArea.surface(x, y - start, x, y - end, depthX, depthY, band.Color, band.Color);
                }
            }
        }

        internal void DrawBandsY(DrawArea drawArea, Axis axis, int x, int y, int length, int depthX, int depthY)
        {
            for (int i = 0; i < bands.Count; i++)
            {
                BandSpan band = bands[i];
                // Same as DrawBandsX, but the band runs vertically across the plot at x positions.
                int start = MathUtil.Clamp(0, axis.ToPixel(band.Start), axis.GetLength());
                int end = MathUtil.Clamp(0, axis.ToPixel(band.End), axis.GetLength());
                drawArea.rect(x + depthX + start, y - depthY, x + depthX + end, y - depthY - length, band.Color, band.Color);
                if (depthX > 0 || depthY > 0)
                {
                    drawArea.surface(x + start, y, x + end, y, depthX, depthY, band.Color, band.Color);
                }
            }
        }

        internal void DrawRadialBands(DrawArea drawArea, Axis axis, int centerX, int centerY, double[] angles)
        {
            for (int i = 0; i < bands.Count; i++)
            {
                BandSpan band = bands[i];
                // Bands are clamped the same way and drawn as rings between the two radii.
                int start = MathUtil.Clamp(0, axis.ToPixel(band.Start), axis.GetLength());
                int end = MathUtil.Clamp(0, axis.ToPixel(band.End), axis.GetLength());
                RadialAxis.plotGrid(drawArea, centerX, centerY, start, end, angles, band.Color);
            }
        }

        /// <summary>
        /// format labels
        /// </summary>
        internal string FormatLabels(Axis axis, string url, string queryFormat, string extraAttr, int dx, int dy)
        {
            // The URL "{disable}" turns off image-map output and returns null.
            if ((url != null) && (url.Equals("{disable}")))
            {
                return null;
            }

            queryFormat = ImageMapUtil.ValueOrDefault(queryFormat, DefaultQueryFormat);
            url = ImageMapUtil.AppendQuery(url, queryFormat);
            if (axis.getLabelTable() != null)
            {
                return FormatTableLabels(axis, url, extraAttr, dx, dy);
            }
            else
            {
                // Only ticks whose label was painted have an owner, so a painting layout must run
                // first. The area is the box's corners moved by dx and dy.
                System.Text.StringBuilder result = new System.Text.StringBuilder();
                double[] ticks = axis.getTicks();
                for (int i = 0; i < ticks.Length; ++i)
                {
                    TextBoxImpl2 box = axis.FindTick(ticks[i]).GetOwner();
                    if (box != null)
                    {
                        ImageMapUtil.a(result, ImageMapUtil.a(box.GetImageCorners(), dx, dy), axis.FormatCustom(url, ticks[i], 2), axis.FormatCustom(extraAttr, ticks[i], 1));
                    }
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// format the labels of a label table
        /// </summary>
        private string FormatTableLabels(Axis axis, string url, string extraAttr, int dx, int dy)
        {
            // Horizontal axes read the cells of the first row that carries a marker, one per
            // marker column. Vertical axes read the first marker column, one cell per marker row.
            // Each area uses the value parsed from its marker.
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            CDMLTable table = axis.getLabelTable();
            int rowCount = table.getRowCount();
            int colCount = table.getColCount();
            if (!IsReversedAxis())
            {
                // find the first row that carries positions
                int row = 0;
                for (; (row < rowCount) && (!IsPositionMarker(((TextBoxImpl2)table.getRowStyle(row)).getText())); ++row)
                {
                }

                if (row < rowCount)
                {
                    for (int col = 0; col < colCount; ++col)
                    {
                        String text = ((TextBoxImpl2)table.getColStyle(col)).getText();
                        if (IsPositionMarker(text))
                        {
                            double value = MathUtil.ParseLeadingDouble(text.Substring(2));
                            TextBoxImpl2 cell = (TextBoxImpl2)table.getCell(col, row);
                            ImageMapUtil.a(result, ImageMapUtil.a(cell.GetImageCorners(), dx, dy), axis.FormatCustom(url, value, 2), axis.FormatCustom(extraAttr, value, 1));
                        }
                    }
                }
            }
            else
            {
                // find the first column that carries positions
                int col = 0;
                for (; (col < colCount) && (!IsPositionMarker(((TextBoxImpl2)table.getColStyle(col)).getText())); ++col)
                {
                }

                if (col < colCount)
                {
                    for (int row = 0; row < rowCount; ++row)
                    {
                        String text = ((TextBoxImpl2)table.getRowStyle(row)).getText();
                        if (IsPositionMarker(text))
                        {
                            double value = MathUtil.ParseLeadingDouble(text.Substring(2));
                            TextBoxImpl2 cell = (TextBoxImpl2)table.getCell(col, row);
                            ImageMapUtil.a(result, ImageMapUtil.a(cell.GetImageCorners(), dx, dy), axis.FormatCustom(url, value, 2), axis.FormatCustom(extraAttr, value, 1));
                        }
                    }
                }
            }

            return result.ToString();
        }

        internal string FormatLabelSteps(Axis axis, int count, int thickness, string url, string queryFormat, string extraAttr, int x, int y)
        {
            // Splits the axis into count equal segments (at least 1). Each gets an area whose
            // value is the axis value at the segment's midpoint. Example: length 300, count 3
            // gives midpoints 50, 150 and 250.
            count = Math.Max(1, count);
            x += GetX();
            y += GetY();
            if ((url != null) && (url.Equals("{disable}")))
            {
                return null;
            }

            queryFormat = ImageMapUtil.ValueOrDefault(queryFormat, DefaultQueryFormat);
            url = ImageMapUtil.AppendQuery(url, queryFormat);
            double length = axis.GetLength();
            // For scale kind 2 the value is normalised to a hundredth of a segment's share of the
            // range. Example: a range of 0 to 600 with 3 segments gives 2. Other scale kinds use
            // 0.
            double precision = axis.GetScaleKind() == 2 ? Math.Abs(axis.getMaxValue() - axis.getMinValue()) / (count * 100) : 0;
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            for (int i = 0; i < count; i++)
            {
                double start = length * i / count;
                double end = length * (i + 1) / count;
                double value = MathUtil.normalized(axis.ToValue((start + end) / 2), precision);
                ImageMapUtil.a(result, ImageMapUtil.a(GetSegmentCoords(start, end, thickness), x, y), axis.FormatCustom(url, value, 2), axis.FormatCustom(extraAttr, value, 1));
            }

            return result.ToString();
        }

        /// <summary>
        /// Straight axes, and angles that are multiples of 90, use rounded axis-aligned ends.
        /// Vertical axes and 0 degrees go up, horizontal axes and 90 go right, 180 goes down, and
        /// the rest go left. Any other angle follows (sin, -cos). Example: 45 degrees from 0 to 100
        /// ends near (71, -71).
        /// </summary>
        private int[] GetSegmentCoords(double start, double end, int thickness)
        {
            double angle = MathUtil.Mod(viewAngle, 360);
            int startPx, endPx;
            if (!IsAngled() || angle % 90 == 0)
            {
                startPx = (int)MathUtil.Round(start);
                endPx = (int)MathUtil.Round(end);
                if ((IsReversedAxis()) || ((IsAngled()) && (angle == 0)))
                {
                    // up
                    return ImageMapUtil.a(0, -startPx, 0, -endPx, thickness);
                }
                else if ((IsHorizontal()) || ((IsAngled()) && (angle == 90)))
                {
                    // right
                    return ImageMapUtil.a(startPx, 0, endPx, 0, thickness);
                }
                else if (angle == 180)
                {
                    // down
                    return ImageMapUtil.a(0, startPx, 0, endPx, thickness);
                }
                else
                {
                    // left
                    return ImageMapUtil.a(-startPx, 0, -endPx, 0, thickness);
                }
            }
            else
            {
                // other angle
                angle = MathUtil.toRadians(angle);
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                int x1 = (int)(MathUtil.Round(start * sin));
                int y1 = (int)(MathUtil.Round(-start * cos));
                int x2 = (int)(MathUtil.Round(end * sin));
                int y2 = (int)(MathUtil.Round(-end * cos));

                return ImageMapUtil.a(x1, y1, x2, y2, thickness);
            }
        }
    }
}
