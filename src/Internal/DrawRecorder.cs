/*
 * Records drawing calls as a flat stream of int records and replays that stream onto a bitmap
 * PixelCanvas, a vector SvgCanvas, a document PdfCanvas, or a readable text dump. Each drawing
 * method first resolves its colors through ResolveColor, which may write color-definition records
 * from ColorEffect objects registered per color id, and then appends one record whose first int is
 * its length and whose second is its OpCode. Connected line segments are buffered in
 * PolylineBuilder and shape segments in ShapeWriter until each run is written as one record.
 * Nested recorders, pixel blocks, image bytes and text runs are held in a symbol table and
 * referred to from records by id. Every replay first flushes the polyline buffer and closes the
 * open record, then walks the records in order from a start position, while BeginLayer and
 * EndLayer let a trailing part of the stream be recorded and later discarded.
 */
using System;
using ChartDirector.Internal;

namespace ChartDirector.Internal
{
    /// <summary>
    /// Records drawing commands into a command stream, so that they can be replayed onto
    /// bitmap, vector or document outputs.
    /// </summary>
    internal class DrawRecorder
    {
        // Symbol id allocator
        private static int nextId = 0;
        /// <summary>
        /// Hands out ids from one static counter shared by all recorders, under a lock on the type,
        /// so ids taken on different threads are distinct. Recorder ids, pixel blocks, image
        /// streams and text run lists all draw from this counter, so their symbol-table keys cannot
        /// collide.
        /// </summary>
        private static int generateId()
        {
            lock (typeof(DrawRecorder)) {
                return nextId++;
            }
        }

        internal const int CoordinateLimit = 1000000;

        internal const int DefaultScale = 1;

        internal const int DefaultStep = 1;

        /// <summary>
        /// A deferred color command. It emits the commands that define a dynamic color when the
        /// color is first used.
        /// </summary>
        private abstract class ColorEffect
        {
            /// <summary>
            /// Emits the commands for the color.
            /// </summary>
            /// <param name="recorder">The recorder that receives the commands.</param>
            internal abstract void Apply(DrawRecorder recorder);
            /// <summary>
            /// Subclasses hold all their state themselves; the base type carries nothing but the
            /// Apply contract that ResolveColor calls.
            /// </summary>
            protected ColorEffect() {
            }
        }

        /// <summary>
        /// Resolves a single color.
        /// </summary>
        private class SolidColorEffect : ColorEffect
        {
            /// <summary>
            /// Color to resolve whenever the owning color id is used; resolving it writes that
            /// color's own definition if it has an effect, which keeps a dynamic base defined ahead
            /// of every later use of the id.
            /// </summary>
            private int color;

            internal SolidColorEffect(int color)
            {
                this.color = color;
            }

            internal override void Apply(DrawRecorder recorder)
            {
                // The resolved value is discarded; only the side effect of writing the base
                // color's definition records matters here.
                recorder.ResolveColor(color);
            }
        }

        /// <summary>
        /// Dash line color.
        /// </summary>
        private class DashLineColorEffect : ColorEffect
        {
            private int colorId;
            private int baseColor;
            private int dashPattern;
            /// <summary>
            /// Last resolved base color written to the stream. Starting it at colorId marks the
            /// effect as not yet written, so the first Apply always emits a record.
            /// </summary>
            private int lastColor;

            internal DashLineColorEffect(int colorId, int baseColor, int dashPattern)
            {
                this.colorId = colorId;
                this.baseColor = baseColor;
                this.dashPattern = dashPattern;
                this.lastColor = colorId;
            }

            internal override void Apply(DrawRecorder recorder)
            {
                int resolved = recorder.ResolveColor(baseColor);
                // A record is written on first use and then only when the base resolves to a
                // different ARGB value, so repeated uses with an unchanged base add no further
                // records.
                if (lastColor == colorId || lastColor != resolved) {
                    lastColor = resolved;
                    // Layout: color id, resolved base ARGB, dash pattern. The scaled bitmap replay
                    // rescales each byte of the pattern; the other replays pass it on as stored.
                    recorder.BeginCommand(OpCode.DashLineColor).WriteIntTriple(colorId, resolved, dashPattern);
                }
            }
        }

        /// <summary>
        /// Deferred AdjustBrightness record that derives colorId from baseColor by a brightness
        /// factor; it uses the same first-use and change-only rule as the dash line effect.
        /// </summary>
        private class BrightnessEffect : ColorEffect
        {
            private int colorId;
            private int baseColor;
            private double brightness;
            private int lastColor;

            internal BrightnessEffect(int colorId, int baseColor, double brightness)
            {
                this.colorId = colorId;
                this.baseColor = baseColor;
                this.brightness = brightness;
                this.lastColor = colorId;
            }

            internal override void Apply(DrawRecorder recorder)
            {
                int resolved = recorder.ResolveColor(baseColor);
                if (lastColor == colorId || lastColor != resolved) {
                    lastColor = resolved;
                    // Layout: color id, resolved base, then the factor as two ints holding the
                    // high and low halves of its 64-bit pattern.
                    recorder.BeginCommand(OpCode.AdjustBrightness).WriteIntPair(colorId, resolved).WriteDoubleValue(brightness);
                }
            }
        }

        // Command for rotated gradient fills
        private class RotatedFillEffect : ColorEffect
        {
            /// <summary>
            /// Id under which the gradient is written; the same id the effect is registered under.
            /// </summary>
            private int colorId;
            /// <summary>
            /// Gradient colors, already converted by ResolveColorArray when SetRotatedFillEffect
            /// registered the effect.
            /// </summary>
            private int[] colors;
            /// <summary>
            /// dx and dy form the direction vector computed once in the constructor; Apply only
            /// scales them by offset.
            /// </summary>
            private double dx;
            private double dy;
            /// <summary>
            /// Shift of the gradient along its own direction, in multiples of the vector: 0 starts
            /// at the origin, 0.5 starts half a vector further on.
            /// </summary>
            private double offset;

            /// <summary>
            /// Converts the angle with MathUtil.toRadians and turns it into a vector of the given
            /// length: dx = length·sin(−angle), dy = length·cos(−angle); an angle of π/2 after
            /// conversion with length 1 gives dx = −1, dy = 0.
            /// </summary>
            internal RotatedFillEffect(int colorId, int[] colors, double angle, double length, double offset)
            {
                angle = MathUtil.toRadians(angle);
                this.colorId = colorId;
                this.colors = colors;
                dx = length * System.Math.Sin(-angle);
                dy = length * System.Math.Cos(-angle);
                this.offset = offset;
            }

            internal override void Apply(DrawRecorder recorder)
            {
                // Emits a relative gradient from offset times the vector to (1 + offset) times it;
                // offset 0.5 with vector (0, 1) runs from (0, 0.5) to (0, 1.5).
                // SetRelativeLinearGradient removes this effect from the recorder it is applied
                // to, so there the gradient is written once.
                recorder.SetRelativeLinearGradient(colorId, offset * dx, offset * dy, (1 + offset) * dx, (1 + offset) * dy, colors, false);
            }
        }

        /// <summary>
        /// Deferred relative linear lighting over baseColor, with its direction vector built like
        /// RotatedFillEffect's.
        /// </summary>
        private class ShadedPatternEffect : ColorEffect
        {
            private int colorId;
            private int baseColor;
            private int[] colors;
            private double dx;
            private double dy;
            private double offset;

            internal ShadedPatternEffect(int colorId, int[] colors, int baseColor, double angle, double length, double offset)
            {
                angle = MathUtil.toRadians(angle);
                this.colorId = colorId;
                this.baseColor = baseColor;
                this.colors = colors;
                // Unlike RotatedFillEffect the angle is not negated: angle 0 with length 1 gives
                // dx = 0, dy = 1.
                dx = length * System.Math.Sin(angle);
                dy = length * System.Math.Cos(angle);
                this.offset = offset;
            }

            internal override void Apply(DrawRecorder recorder)
            {
                // Resolving the base first places any definition it needs in the stream ahead of
                // the lighting record that refers to it.
                recorder.ResolveColor(baseColor);
                // SetRelativeLinearLighting replaces this entry with a SolidColorEffect for
                // baseColor on the recorder it is applied to, so the lighting record is written
                // once and later uses there only re-resolve the base.
                recorder.SetRelativeLinearLighting(colorId, colors, baseColor, offset * dx, offset * dy, (1 + offset) * dx, (1 + offset) * dy, false);
            }
        }

        // Command for zone colors
        private class ZoneColorEffect : ColorEffect
        {
            /// <summary>
            /// Id the ZoneColor record defines; also the key this effect is registered under.
            /// </summary>
            private int colorId;
            private XYChart chart;
            private Layer layer;
            /// <summary>
            /// Axis the zone position belongs to; its orientation and reversal are read once, on
            /// the first Apply.
            /// </summary>
            private Axis axis;
            private double position;
            /// <summary>
            /// aboveColor and belowColor hold raw colors and are resolved on every Apply; the first
            /// Apply may exchange them for good.
            /// </summary>
            private int aboveColor;
            private int belowColor;
            /// <summary>
            /// False until the first Apply fixes the coordinate, the orientation and any color
            /// swap; later changes to the axis are not seen.
            /// </summary>
            private bool initialized;
            private bool vertical;
            /// <summary>
            /// Pixel position of the zone boundary, floored to an int.
            /// </summary>
            private int coordinate;
            /// <summary>
            /// lastBelowColor and lastAboveColor are the resolved colors last written, compared on
            /// each Apply to decide whether a fresh ZoneColor record is needed.
            /// </summary>
            private int lastBelowColor;
            private int lastAboveColor;

            /// <summary>
            /// Create the zone color command.
            /// </summary>
            /// <param name="colorId">The id of the color when the created color command is executed.</param>
            /// <param name="chart">The XYChart object containing the data.</param>
            /// <param name="layer">The Layer object containing the data. Typically layer is null for the main
            /// axis, and layer is specified for a secondary axis.</param>
            /// <param name="axis">The axis object to which the zone is associated.</param>
            /// <param name="position">The position of the zone.</param>
            /// <param name="aboveColor">The above side of the zone.</param>
            /// <param name="belowColor">The below side of the zone.</param>
            internal ZoneColorEffect(int colorId, XYChart chart, Layer layer, Axis axis, double position, int aboveColor, int belowColor)
            {
                this.colorId = colorId;
                this.chart = chart;
                this.layer = layer;
                this.axis = axis;
                this.position = position;
                this.aboveColor = aboveColor;
                this.belowColor = belowColor;
                initialized = false;
            }

            internal override void Apply(DrawRecorder recorder)
            {
                int below;
                int above;

                // The geometry block runs once; after it, Apply only re-resolves colors and
                // compares them.
                if (!initialized) {
                    vertical = axis.IsVertical();

                    // Find the coordinate of the zone
                    double coor;
                    // When the axis orientation differs from the chart's y axis the position is
                    // converted as an x value, otherwise as a y value along the given axis; a
                    // non-null layer does the conversion instead of the chart.
                    if (vertical ^ chart.yAxis().IsVertical()) {
                        coor = (layer == null) ? chart.valueToCoord(position) : layer.getExactXCoor(position);
                    } else {
                        coor = (layer == null) ? chart.valueToCoord(position, axis) : layer.getExactYCoor(position, axis);
                    }
                    // Floor rather than round: 12.7 becomes 12 and −0.3 becomes −1.
                    coordinate = (int)System.Math.Floor(coor);

                    // Exchanges the colors when exactly one of "reversed range" and "vertical"
                    // holds: a normal vertical axis or a reversed horizontal axis swaps them, the
                    // other two combinations keep them.
                    if (axis.IsReversedRange() ^ vertical) {
                        // reverse sides
                        MathUtil.Swap(ref belowColor, ref aboveColor);
                    }
                }

                // Both colors are resolved on every Apply, so their own definitions are refreshed
                // even when no new ZoneColor record follows.
                below = recorder.ResolveColor(belowColor);
                above = recorder.ResolveColor(aboveColor);
                // Writes on the first pass and afterwards only when either resolved color differs
                // from what was last written.
                if ((!initialized) || (below != lastBelowColor) || (above != lastAboveColor)) {
                    lastBelowColor = below;
                    lastAboveColor = above;
                    // Layout: id, vertical flag, boundary coordinate, below color, above color;
                    // every replay reads them back in this order, and the scaled bitmap replay
                    // scales only the coordinate.
                    recorder.BeginCommand(OpCode.ZoneColor).WriteInt(colorId).WriteBool(vertical).WriteIntTriple(coordinate, below, above);
                }

                // Set after the first pass so the geometry and swap run once; a second swap would
                // put the colors back in their original order.
                initialized = true;
            }
        }

        /// <summary>
        /// Deferred linear gradient whose color stops follow data values along an axis; values are
        /// converted to pixel coordinates on first use and the gradient is written once.
        /// </summary>
        private class DataPathColorEffect : ColorEffect
        {
            private int colorId;
            private XYChart chart;
            private Layer layer;
            private Axis axis;
            /// <summary>
            /// Either value, color pairs (even length) or values with a color between each
            /// neighbouring pair, value, color, value, …, value (odd length). Colors are stored as
            /// doubles and rounded when read.
            /// </summary>
            private double[] values;
            /// <summary>
            /// Set after the first Apply; nothing in this class resets it, so the stops reflect the
            /// axis as it was at first use.
            /// </summary>
            private bool built;

            internal DataPathColorEffect(int colorId, XYChart chart, Layer layer, Axis axis, double[] values)
            {
                this.chart = chart;
                this.colorId = colorId;
                this.layer = layer;
                this.axis = axis;
                this.values = values;
                built = false;
            }

            internal override void Apply(DrawRecorder recorder)
            {
                if (!built) {
                    Build(recorder);
                }
                built = true;
            }

            private void Build(DrawRecorder recorder)
            {
                // An even length gives one stop per value; an odd length gives two stops of the
                // same color per band, so color changes only at the listed values.
                bool isPairs = ((values.Length % 2) == 0);
                // Index of the final value: length − 2 for pairs, length − 1 for the odd form.
                int lastIndex = values.Length - (isPairs ? 2 : 1);
                // When the first value equals the second, the first entry is dropped from the
                // stops but its color becomes the color below the range at stop 0. Reading
                // values[2] and values[lastIndex − 2] needs at least three entries.
                bool dropFirst = (values[0] == values[2]);
                int startColor = MathUtil.RoundToInt(values[1]);
                // The same rule at the far end: a duplicated last value is dropped and its color
                // kept as the color above the range.
                bool dropLast = (values[lastIndex] == values[lastIndex - 2]);
                // Last color in either layout: index length − 1 for pairs, length − 2 for the odd
                // form.
                int endColor = MathUtil.RoundToInt(values[values.Length - (isPairs ? 1 : 2)]);

                int from = dropFirst ? 2 : 0;
                int to = dropLast ? (values.Length - 2) : values.Length;
                // Only slices when an entry was dropped. Dropping two entries keeps the parity, so
                // isPairs still describes the trimmed array.
                if ((to - from) != values.Length) {
                    values = (double[])Chart.arraySlice(values, from, to - from);
                }

                // The first and last remaining values fix the pixel span of the gradient.
                double startCoor = ToCoor(values[0]);
                double endCoor = ToCoor(values[values.Length - (isPairs ? 2 : 1)]);
                // A zero span is widened to two pixels so the division below stays finite.
                if (startCoor == endCoor) {
                    --startCoor;
                    ++endCoor;
                }
                // Stops run from 0 to 1000000 and the span startCoor..endCoor maps onto stops
                // 1..999999, so one stop unit is 1/scale pixel. For startCoor 100 and endCoor 300,
                // scale ≈ 4999.99 and coordinate 200 maps to stop 1 + 499999 = 500000.
                double scale = 999998 / (endCoor - startCoor);
                int count = values.Length / 2;
                // Room for stop 0 and stop 1000000 (two ints each) plus one stop per pair, or two
                // stops per band in the odd form; count is the number of pairs or bands.
                int[] stops = new int[count * (isPairs ? 2 : 4) + 4];
                stops[0] = 0;
                stops[1] = startColor;
                stops[stops.Length - 2] = 1000000;
                stops[stops.Length - 1] = endColor;
                if (!isPairs) {
                    // Each band i gets two stops with its own color, one just after the previous
                    // band's last stop and one just before the boundary at values[2i + 2], so
                    // colors switch within one unit. For [v0, c0, v1, c1, v2] band 0 covers stops
                    // 1..s1 − 1 in c0 and band 1 covers s1..999999 in c1.
                    for (int i = 0; i < count; ++i) {
                        int stop = 1 + (int)MathUtil.Round((ToCoor(values[i * 2 + 2]) - startCoor) * scale);
                        int color = MathUtil.RoundToInt(values[i * 2 + 1]);
                        int index = (i * 4 + 2);
                        stops[index] = (stops[index - 2] + 1);
                        stops[index + 1] = color;
                        // The last band ends at its boundary itself (999999), one unit short of
                        // the closing stop at 1000000.
                        stops[index + 2] = (stop - ((i == count - 1) ? 0 : 1));
                        stops[index + 3] = color;
                    }
                } else {
                    // Pairs: one stop per value at its mapped position with its rounded color; the
                    // first value lands on 1 and the last on 999999.
                    for (int i = 0; i < values.Length; i += 2) {
                        stops[i + 2] = 1 + (int)MathUtil.Round((ToCoor(values[i]) - startCoor) * scale);
                        stops[i + 3] = MathUtil.RoundToInt(values[i + 1]);
                    }
                }

                // Extending both ends by one stop unit makes the 1000000 units cover exactly
                // (endCoor − startCoor) + 2/scale pixels, so stop 1 sits on startCoor and stop
                // 999999 on endCoor.
                double startMargin = 1 / (double)scale;
                double endMargin = 1 / (double)scale;
                // A vertical axis runs the gradient along y, otherwise along x; the other
                // coordinate is 0 at both ends, and the gradient is not periodic.
                if (axis.IsVertical()) {
                    recorder.SetLinearGradient(colorId, 0d, startCoor - startMargin, 0d, endCoor + endMargin, stops, false);
                } else {
                    recorder.SetLinearGradient(colorId, startCoor - startMargin, 0d, endCoor + endMargin, 0d, stops, false);
                }
            }

            /// <summary>
            /// Same orientation test as ZoneColorEffect, but with getXCoor and getYCoor rather than
            /// the exact variants.
            /// </summary>
            private double ToCoor(double value)
            {
                if (axis.IsVertical() ^ chart.yAxis().IsVertical()) {
                    return (layer == null) ? chart.getXCoor(value) : layer.getXCoor(value);
                } else {
                    return (layer == null) ? chart.getYCoor(value, axis) : layer.getYCoor(value, axis);
                }
            }
        }

        /// <summary>
        /// Serve as the color command for continuous color axis.
        /// </summary>
        private class ColorAxisEffect : ColorEffect
        {
            /// <summary>
            /// Id written by Apply and by ApplyScaled for brightness 1; otherwise the brightness
            /// record's target id.
            /// </summary>
            private int colorId;
            /// <summary>
            /// Source of the scale stops and of the color at any value; read only once, in the
            /// first Build.
            /// </summary>
            private ColorAxis colorAxis;
            /// <summary>
            /// Set by the first Build; the table gradient is written once per effect.
            /// </summary>
            private bool prepared;
            /// <summary>
            /// minValue and maxValue are the ends of the axis scale, widened by one each way when
            /// they are equal; ApplyScaled needs them too.
            /// </summary>
            private double minValue;
            private double maxValue;
            private int tableColor; // the color table of the axis
            private int scaledColor; // the color table adjusted by the brightness
            /// <summary>
            /// Width of the color table in pixels; the same width appears as the literal 0x1000 and
            /// 0xfff below.
            /// </summary>
            private const int TableSize = 0x1000;

            /// <summary>
            ///
            /// </summary>
            /// <param name="colorId">ColorAxis color axis id</param>
            /// <param name="colorAxis">ColorAxis color axis object</param>
            internal ColorAxisEffect(int colorId, ColorAxis colorAxis)
            {
                // scaledColor starts at 0, which ApplyScaled treats as "no intermediate color
                // yet".
                this.colorId = colorId;
                scaledColor = 0;
                this.colorAxis = colorAxis;
            }

            /// <summary>
            /// Plain use of colorId only makes sure the table gradient exists; the per-use
            /// transform comes from ApplyScaled.
            /// </summary>
            internal override void Apply(DrawRecorder recorder)
            {
                Build(recorder);
            }

            /// <summary>
            /// Writes a TransformedColor record over tableColor whose first row is (a, b, c)
            /// converted from value units into table units and whose second row is (−b, a, 0).
            /// Build runs first so tableColor, minValue and maxValue are set.
            /// </summary>
            internal void ApplyScaled(DrawRecorder recorder, double a, double b, double c, double brightness)
            {
                Build(recorder);
                // ft converts stop units (0..1000000) into the 0x1000-pixel table: one stop unit
                // is 0.004096 table pixels.
                double ft = (double)0x1000 / 1000000; // colormap color table length 0x1000
                // With offset, maps a value v to (2 + (v − minValue)·999996/(maxValue −
                // minValue))·ft·0x1000, the stop position Build gave v, taken into table pixels
                // and multiplied by 0x1000. For range 0..10 and v = 5: stop 500000, 2048 table
                // pixels, 8388608.
                double scale = 999996.0 * 0x1000 / (maxValue - minValue) * ft;
                double offset = 0x2000 * ft - minValue * scale;
                // Brightness 1 writes straight into colorId; any other value goes through an
                // intermediate dynamic color followed by an AdjustBrightness record.
                if (brightness == 1) {
                    recorder.EmitTransformedColor(colorId, tableColor, a * scale, b * scale, c * scale + offset, -b, a, 0d);
                } else {
                    // The intermediate color is allocated on first need and reused by every later
                    // call with a brightness other than 1.
                    if (scaledColor == 0) {
                        scaledColor = recorder.NewDynamicColor();
                    }

                    // The transform targets the intermediate color; colorId is then derived from
                    // it by brightness.
                    recorder.EmitTransformedColor(scaledColor, tableColor, a * scale, b * scale, c * scale + offset, -b, a, 0d);

                    // adjust the color by the brightness.
                    recorder.BeginCommand(OpCode.AdjustBrightness).WriteIntPair(colorId, scaledColor).WriteDoubleValue(brightness);
                }
            }

            private void Build(DrawRecorder recorder)
            {
                // Runs once per effect; later calls return at once, even if the color axis has
                // changed since.
                if (prepared) {
                    return;
                }

                prepared = true;

                // Get the range of the color axis
                double[] stops = colorAxis.getScaleStops();
                // The first and last scale stops bound the range, in the order getScaleStops
                // returns them.
                minValue = stops[0];
                maxValue = stops[stops.Length - 1];
                // A single-value scale is widened to ±1 so the scale below is finite.
                if (minValue == maxValue) {
                    --minValue;
                    ++maxValue;
                }

                // Maps the range onto stop units 2..999998, leaving room at both ends for the
                // out-of-range colors at 0 and 1000000.
                double scale = 999996.0 / (maxValue - minValue);

                // Allocate buffer for the color table
                int[] table = new int[stops.Length * (colorAxis.isContinuousScale() ? 2 : 4) + 4];

                // the color at the bottom end of the range.
                table[0] = 0;
                // Color for values below the range, sampled 1% of |minValue| below it, or 0.01
                // below when minValue is 0: for minValue 200 it asks for 198.
                table[1] = colorAxis.getColor(minValue - 0.01 * Math.Abs(minValue == 0d ? 1d : minValue));

                // the color at the top end of the range.
                table[table.Length - 2] = 1000000;
                // Same rule above the range: maxValue 200 samples 202, maxValue 0 samples 0.01.
                table[table.Length - 1] = colorAxis.getColor(maxValue + 0.01 * Math.Abs(maxValue == 0d ? 1d : maxValue));

                // Non-continuous scales get a pair of entries per stop one unit apart, the first
                // repeating the color in force and the second switching to this stop's color,
                // giving a hard step. Range 0..10 with stop 5: scale 99999.6, entries at 499999
                // (old color) and 500000 (new color).
                if (!colorAxis.isContinuousScale()) {
                    for (int i = 0; i < stops.Length; i++) {
                        double value = stops[i];
                        // The −1 puts the step just below the mapped value for every stop except
                        // the last, which steps at the mapped value itself.
                        int position = ((i == stops.Length - 1 ? 0 : -1) + 2 + (int)MathUtil.Round((value - minValue) * scale));
                        // Four ints per stop, starting right after the two below-range ints: stop
                        // i occupies table[4i + 2] to table[4i + 5].
                        int index = (i * 2 + 1) * 2;
                        table[index] = position;
                        // table[index − 1] is the color entry just before this pair, the
                        // below-range color for the first stop, so each step starts from the color
                        // already in force.
                        table[index + 1] = table[index - 1];
                        table[index + 2] = position + 1;
                        table[index + 3] = colorAxis.getColor(stops[i]);
                    }
                } else {
                    for (int i = 0; i < stops.Length; i++) {
                        // Continuous scales get one entry per stop at 2 plus its mapped position,
                        // so minValue lands on 2 and maxValue on 999998.
                        table[i * 2 + 2] = 2 + (int)MathUtil.Round((stops[i] - minValue) * scale);
                        table[i * 2 + 3] = colorAxis.getColor(stops[i]);
                    }
                }

                // Write the color table command to the command stream
                this.tableColor = recorder.NewDynamicColor();
                // Writes the finished table as a horizontal gradient from x = −0.5 to 0xfff + 0.5,
                // 0x1000 pixels wide, under a fresh dynamic color; ApplyScaled addresses it
                // through its transform.
                recorder.SetLinearGradient(tableColor, -0.5, -0.5, 0xfff + 0.5, -0.5, table, false);
            }
        }

        /// <summary>
        /// Growable buffer of ints holding the command records.
        /// </summary>
        private class CommandStream
        {
            /// <summary>
            /// Backing array; replaced by 10000 ints on the first write and grown by
            /// EnsureCapacity.
            /// </summary>
            private int[] data;
            /// <summary>
            /// Read cursor used by every Read method during replay.
            /// </summary>
            private int readPos;
            /// <summary>
            /// recordStart is the first int of the record being read, writePos the next free slot,
            /// and opStart the first int of the record being written, whose length is filled in
            /// when it is closed.
            /// </summary>
            private int recordStart, writePos, opStart;

            // Make sure there are substantial free room in the array for writing
            private void EnsureCapacity(int count)
            {
                // A null or empty array becomes a fresh 10000-int array before anything is
                // written.
                if ((data == null) || (data.Length == 0)) {
                    data = new int[10000];
                }
                // Replaces data with MathUtil.a for twice the current length until writePos +
                // count is strictly below the length, so one slot always stays free: at writePos
                // 9998 with count 2, a 10000-int array asks for 20000.
                while (writePos + count >= data.Length) {
                    data = MathUtil.a(data, data.Length * 2, false);
                }
            }

            // Close off the current opcode
            private void CloseOpCode()
            {
                // Writes the record's length in ints into its first slot, counting the length and
                // opcode slots: a Resize record, with two arguments, gets length 4. With nothing
                // written since the last close, no slot is touched.
                if (opStart != writePos) {
                    data[opStart] = writePos - opStart;
                }
                // Moves opStart to the end so the next record starts here and a second close does
                // nothing.
                opStart = writePos;
            }

            // Set the opcode
            internal CommandStream BeginRecord(OpCode op)
            {
                // close off the last opcode
                CloseOpCode();

                // set the new opcode
                WriteIntPair(0, (int)op);

                // A record thus starts as [0, opcode]; the 0 is the length slot CloseOpCode fills
                // in when the next record begins or CloseRecord is called.
                return this;
            }

            // Read the opcode
            internal OpCode ReadOpCode()
            {
                // Steps over the length slot and returns the opcode; readPos must be at
                // recordStart, which holds after SeekRecord and after the previous record was read
                // to its end.
                readPos++;
                return (OpCode)(data[readPos++]);
            }

            // Writes an int
            internal CommandStream WriteInt(int value)
            {
                EnsureCapacity(1);
                data[writePos++] = value;
                return this;
            }

            // reads an int
            internal int ReadInt()
            {
                // Reads are not bounded by the current record; callers check RemainingInRecord to
                // stay inside it.
                return data[readPos++];
            }

            // Writes 2 ints
            internal CommandStream WriteIntPair(int v0, int v1)
            {
                EnsureCapacity(2);
                data[writePos++] = v0;
                data[writePos++] = v1;
                return this;
            }

            // Writes 3 ints
            internal CommandStream WriteIntTriple(int v0, int v1, int v2)
            {
                EnsureCapacity(3);
                data[writePos++] = v0;
                data[writePos++] = v1;
                data[writePos++] = v2;
                return this;
            }

            // Writes 4 ints
            internal CommandStream WriteIntQuad(int v0, int v1, int v2, int v3)
            {
                EnsureCapacity(4);
                data[writePos++] = v0;
                data[writePos++] = v1;
                data[writePos++] = v2;
                data[writePos++] = v3;
                return this;
            }

            // Writes a double
            private void PutDouble(double value)
            {
                // Stores the 64-bit IEEE pattern as two ints, high half first; the caller must
                // already have reserved both slots.
                long bits = System.BitConverter.DoubleToInt64Bits(value);
                data[writePos++] = (int)(bits >> 32);
                data[writePos++] = (int)(bits & 0xffffffffL);
            }

            // Reads a double
            private double ToDouble(int high, int low)
            {
                // The low half is widened through uint so its sign bit does not spread over the
                // high half; a low word of −1 would otherwise set all 32 high bits.
                return System.BitConverter.Int64BitsToDouble(((long)high << 32) | unchecked((uint)low));
            }

            // Writes a double
            internal CommandStream WriteDoubleValue(double value)
            {
                EnsureCapacity(2);
                PutDouble(value);
                return this;
            }

            // Reads a double
            internal double ReadDouble()
            {
                // high is read before low, matching PutDouble's order.
                int high = data[readPos++];
                int low = data[readPos++];
                return ToDouble(high, low);
            }

            // Writes 2 doubles
            internal CommandStream WriteDoublePair(double v0, double v1)
            {
                EnsureCapacity(4);
                PutDouble(v0);
                PutDouble(v1);
                return this;
            }

            // Writes 3 doubles
            internal CommandStream WriteDoubleTriple(double v0, double v1, double v2)
            {
                EnsureCapacity(6);
                PutDouble(v0);
                PutDouble(v1);
                PutDouble(v2);
                return this;
            }

            // Writes 4 doubles
            internal CommandStream WriteDoubleQuad(double v0, double v1, double v2, double v3)
            {
                EnsureCapacity(8);
                PutDouble(v0);
                PutDouble(v1);
                PutDouble(v2);
                PutDouble(v3);
                return this;
            }

            // Writes a bool
            internal CommandStream WriteBool(bool value)
            {
                // A bool takes a full int, 1 or 0; ReadBool treats any nonzero value as true.
                return WriteInt(value ? 1 : 0);
            }

            // Reads a bool
            internal bool ReadBool()
            {
                return (data[readPos++] != 0);
            }

            // Writes an int array
            internal CommandStream WriteIntArray(int[] values)
            {
                // Length-prefixed: the count, then the values; an empty array writes just 0.
                EnsureCapacity(1 + values.Length);
                data[writePos++] = values.Length;
                for (int i = 0; i < values.Length; ++i) {
                    data[writePos++] = values[i];
                }
                return this;
            }

            // Reads an int array
            internal int[] ReadIntArray()
            {
                // Reads the count prefix, then exactly that many ints.
                int[] values = new int[ReadInt()];
                for (int i = 0; i < values.Length; ++i) {
                    values[i] = ReadInt();
                }
                return values;
            }

            // Writes a double array
            internal CommandStream WriteDoubleArray(double[] values)
            {
                // The prefix counts doubles, not ints: three doubles take 1 + 6 slots.
                EnsureCapacity(1 + values.Length * 2);
                data[writePos++] = values.Length;
                for (int i = 0; i < values.Length; ++i) {
                    PutDouble(values[i]);
                }
                return this;
            }

            // Reads a double array
            internal double[] ReadDoubleArray()
            {
                // Each element takes two ints, read high half first.
                double[] values = new double[ReadInt()];
                for (int i = 0; i < values.Length; ++i) {
                    values[i] = ReadDouble();
                }
                return values;
            }

            // Writes a string
            internal CommandStream WriteString(string text)
            {
                // null is stored as an empty string, so it reads back as "" rather than null.
                if (text == null) {
                    text = "";
                }

                // Two UTF-16 code units per int: the length, then pairs packed as low | high <<
                // 16, then a lone last unit if the length is odd. "abc" takes 3 ints: 3, 'a' | 'b'
                // << 16, 'c'.
                EnsureCapacity(1 + (text.Length + 1) / 2);
                data[writePos++] = text.Length;
                // Length rounded down to even: 5 gives 4, leaving the fifth unit for the
                // single-unit slot below.
                int length = (text.Length & ~1);
                for (int i = 0; i < length; i += 2) {
                    data[writePos++] = text[i] | (text[i + 1] << 16);
                }
                if (length != text.Length) {
                    data[writePos++] = text[length];
                }

                return this;
            }

            // Reads a string
            internal string ReadString()
            {
                // Mirrors WriteString; the casts to char keep the low 16 bits of each half.
                char[] chars = new char[data[readPos++]];
                int length = (chars.Length & ~1);
                for (int i = 0; i < length; i += 2) {
                    int pair = data[readPos++];
                    chars[i] = (char)pair;
                    chars[i + 1] = (char)(pair >> 16);
                }
                if (length != chars.Length) {
                    // An odd length means one more int holding the final unit alone.
                    chars[chars.Length - 1] = (char)(data[readPos++]);
                }
                return new string(chars);
            }

            // Copy from another stream
            internal CommandStream AppendStream(CommandStream other)
            {
                // Copies the other stream's raw ints up to its write position with no record
                // framing of their own; ShapeWriter relies on this to place its segment list
                // inside one Shape record.
                int count = other.writePos;
                EnsureCapacity(count);
                System.Array.Copy(other.data, 0, data, writePos, count);
                writePos += count;
                return this;
            }

            internal void CloseRecord()
            {
                // Fixes the length of the record being written. Every replay calls this first;
                // otherwise the last record's length slot would still hold 0 and SkipRecord could
                // not move past it.
                CloseOpCode();
            }

            internal void Truncate(int position)
            {
                // Discards everything from position on; opStart moves with it, so the next
                // BeginRecord writes no length into discarded space. The record ending at position
                // must already be closed, which BeginRecord ensures for the record before a layer.
                writePos = opStart = position;
            }

            internal int GetRecordStart()
            {
                // After a complete walk this equals the write position, since the walk stops when
                // recordStart reaches it.
                return recordStart;
            }

            internal int GetWritePos()
            {
                return writePos;
            }

            internal void SeekRecord(int position)
            {
                // Starts reading at a record boundary; position must be the start of a record,
                // such as 0 or the position from BeginLayer.
                readPos = recordStart = position;
            }

            internal bool HasMoreRecords()
            {
                // True until the read side's record start reaches the write position.
                return (recordStart < writePos);
            }

            internal int RemainingInRecord()
            {
                // Ints left unread in the current record: its stored length minus how far readPos
                // has moved into it.
                return recordStart + data[recordStart] - readPos;
            }

            internal void SkipRecord()
            {
                // Moves to the next record by adding the stored length. readPos is not changed, so
                // it lines up with the new recordStart only when the record was read to its end,
                // which the replays ensure by draining leftovers first.
                recordStart += data[recordStart];
            }
        }

        /// <summary>
        /// Collects the segments of a shape and writes them as a single Shape command.
        /// </summary>
        internal class ShapeWriter
        {
            /// <summary>
            /// Supplies ResolveColor for segment colors as they are added.
            /// </summary>
            private DrawRecorder owner;
            /// <summary>
            /// Segment list without record framing; each segment is a PathSegmentType tag followed
            /// by its arguments.
            /// </summary>
            private CommandStream segments = new CommandStream();

            internal ShapeWriter(DrawRecorder owner)
            {
                this.owner = owner;
            }

            internal void Reset()
            {
                // Clears the segment list; EmitShape leaves it intact, so a caller starting a new
                // shape must call this first.
                segments.Truncate(0);
            }

            internal void AddLine(double x0, double y0, double x1, double y1, int color, bool option)
            {
                color = owner.ResolveColor(color);
                // Tag 0 (Line2): four doubles, the resolved color, the flag; replays read them
                // back in this order.
                segments.WriteInt(0).WriteDoubleQuad(x0, y0, x1, y1).WriteInt(color).WriteBool(option);
            }

            internal void AddArc(double cx, double cy, int rx, int ry, double a0, double a1, double a2, double a3, int color)
            {
                color = owner.ResolveColor(color);
                // Tag 1 (Arc): cx and cy as doubles, rx and ry as ints, four doubles, the resolved
                // color.
                segments.WriteInt(1).WriteDoublePair(cx, cy).WriteIntPair(rx, ry).WriteDoubleQuad(a0, a1, a2, a3).WriteInt(color);
            }

            internal void AddArc2(double cx, double cy, int rx, int ry, double a0, double a1, double a2, double a3,
                double a4, double a5, int color, bool option)
            {
                color = owner.ResolveColor(color);
                // Tag 2 (Arc2): cx, cy, rx, ry, then six doubles written as a pair and a quad, the
                // color and the flag; readers take the six doubles in the same order.
                segments.WriteInt(2).WriteDoublePair(cx, cy).WriteIntPair(rx, ry).WriteDoublePair(a0, a1)
                    .WriteDoubleQuad(a2, a3, a4, a5).WriteInt(color).WriteBool(option);
            }

            internal void EmitShape(DrawRecorder recorder, int color, bool option1, bool option2)
            {
                // Writes one Shape record: the resolved color, the two flags, then the whole
                // segment list copied in. Segment colors were resolved when added, so any
                // definitions they caused were written before this record begins.
                color = recorder.ResolveColor(color);
                recorder.BeginCommand(OpCode.Shape).WriteInt(color).WriteBool(option1).WriteBool(option2).AppendStream(segments);
            }

            /// <summary>
            /// Tag values shared by the Add methods and the segment switches of all three replays
            /// and the text dump.
            /// </summary>
            internal enum PathSegmentType : int
            {
                Line2 = 0,
                Arc = 1,
                Arc2 = 2,
            }
        }

        /// <summary>
        /// Joins consecutive line segments into polyline commands.
        /// </summary>
        private class PolylineBuilder
        {
            /// <summary>
            /// True once a second style entry is added, meaning color or width changed within the
            /// run; selects a MultiLine record instead of PolyLine.
            /// </summary>
            private bool multiStyle;
            /// <summary>
            /// lastX and lastY are the last point added; a colored segment continues the run only
            /// if it starts exactly there.
            /// </summary>
            private double lastX;
            private double lastY;
            /// <summary>
            /// currentColor and currentWidth are the style in force; a point with a different pair
            /// adds a style entry.
            /// </summary>
            private int currentColor;
            private int currentWidth;
            private DrawRecorder owner;
            /// <summary>
            /// Guards against re-entry: Emit writes through owner.BeginCommand, which itself calls
            /// Flush for the PolyLine and MultiLine opcodes, and without this flag the same points
            /// would be written again before Clear.
            /// </summary>
            private bool flushing;
            /// <summary>
            /// Mixed list of style entries (IsLine false, X = color, Y = width) and points (IsLine
            /// true); the first entry is always a style entry.
            /// </summary>
            private System.Collections.Generic.List<PolylinePoint> points = new System.Collections.Generic.List<PolylinePoint>();

            internal PolylineBuilder(DrawRecorder owner)
            {
                this.owner = owner;
            }

            private void AddPoint(double x, double y, int color, int width)
            {
                // When the third point arrives, the list holds the style entry and DrawSegment's
                // two points; the leading style entry is recolored to the incoming color and
                // currentColor updated, so the opening segment, recorded with color 0, takes the
                // first extension's color and no style change is added for it.
                if (points.Count == 3) {
                    points[0] = new PolylinePoint(points[0].IsLine, currentColor = color, points[0].Y);
                }
                // A style entry is added for the first point and whenever color or width changes;
                // any style entry after the first marks the run as multi-style.
                if (currentColor != color || currentWidth != width || points.Count == 0) {
                    multiStyle = points.Count > 0;
                    points.Add(new PolylinePoint(false, color, width));
                    currentColor = color;
                    currentWidth = width;
                }
                points.Add(new PolylinePoint(true, x, y));
                lastX = x;
                lastY = y;
            }

            /// <summary>
            /// Starts a fresh run whose first two points are this segment, with color 0 and the
            /// given width.
            /// </summary>
            internal void DrawSegment(double x0, double y0, double x1, double y1, int width)
            {
                Flush();
                AddPoint(x0, y0, 0, width);
                AddPoint(x1, y1, 0, width);
            }

            internal void ExtendPolyline(double x0, double y0, double x1, double y1, int color, int width)
            {
                // A segment that does not start exactly at the previous end point closes the
                // current run first.
                if (lastX != x0 || lastY != y0) {
                    Flush();
                }
                // With no run open, a zero-length opening segment at (x0, y0) is inserted; the
                // replays recognise equal first and second points and take a separate branch for
                // them.
                if (points.Count == 0) {
                    DrawSegment(x0, y0, x0, y0, width);
                }
                AddPoint(x1, y1, color, width);
            }

            internal void Flush()
            {
                // Emits the buffered run if long enough and empties the buffer; the flag makes
                // calls made during emission return at once.
                if (!flushing) {
                    flushing = true;
                    Emit();
                    flushing = false;
                }
            }

            private void Emit()
            {
                // Only runs with more than three entries are written: a run holding just the style
                // entry and DrawSegment's two points produces no record and is discarded.
                if (points.Count > 3) {
                    if (multiStyle) {
                        // MultiLine keeps style entries inline: tag 0 with the rounded color and
                        // width, tag 1 with a point's two doubles.
                        CommandStream stream = owner.BeginCommand(OpCode.MultiLine);
                        for (int i = 0; i < points.Count; i++) {
                            PolylinePoint point = points[i];
                            if (point.IsLine) {
                                stream.WriteInt(1).WriteDoublePair(point.X, point.Y);
                            } else {
                                stream.WriteIntTriple(0, MathUtil.RoundToInt(point.X), MathUtil.RoundToInt(point.Y));
                            }
                        }
                    } else {
                        // A single style: the style entry is skipped and the points flattened into
                        // x, y pairs, 2(n − 1) doubles for n entries and at least 6 here; the
                        // replays' PolyLine case reads the first four directly.
                        double[] coords = new double[(points.Count - 1) * 2];
                        int index = 0;
                        for (int i = 1; i < points.Count; i++) {
                            PolylinePoint point = points[i];
                            coords[index++] = point.X;
                            coords[index++] = point.Y;
                        }
                        // currentColor and currentWidth equal the single style entry's values,
                        // including any recolor made by AddPoint.
                        owner.BeginCommand(OpCode.PolyLine).WriteIntPair(currentColor, currentWidth).WriteDoubleArray(coords);
                    }
                }
                // Cleared whether or not a record was written.
                points.Clear();
            }

            /// <summary>
            /// One entry type for both points and styles; for a style the int color and width
            /// travel as doubles in X and Y and are rounded back on output.
            /// </summary>
            private struct PolylinePoint
            {
                internal bool IsLine;
                internal double X;
                internal double Y;

                internal PolylinePoint(bool isLine, double x, double y)
                {
                    IsLine = isLine;
                    X = x;
                    Y = y;
                }
            }
        }

        /// <summary>
        /// Record type tags. Non-negative values are drawing and structural records; the negative
        /// ones, from int.MinValue upward, all have the sign bit set, which BeginCommand tests to
        /// recognise SetSubDrawMode and the color-definition records.
        /// </summary>
        private enum OpCode : int
        {
            SetSize = 0,
            Resize = 1,
            AffineTransform = 2,
            SetClipRect = 3,
            SetBgColor = 4,
            SetBgRoundedClip = 5,
            SetBgDropShadow = 6,
            Line = 7,
            PolyLine = 8,
            MultiLine = 9,
            RoundedRect = 10,
            MultiRoundedRect = 11,
            Polygon = 12,
            ExactPolygon = 13,
            Shape = 14,
            GouraudShadedTriangle = 15,
            CommitSuperPixels = 16,
            Text = 17,
            DefineSymbol = 18,
            MergeWithScaling = 19,
            MergeWithRotation = 20,
            MergeBitMap = 21,
            LoadStream = 22,
            InitDynamicLayer = 23,
            /// <summary>
            /// Equal to int.MinValue, so ANDing any opcode with it isolates the sign bit.
            /// </summary>
            SetSubDrawMode = -2147483648,
            AdjustBrightness = -2147483647,
            TransformedColor = -2147483646,
            PreciseTransformColor = -2147483645,
            BrushedTextureColor = -2147483644,
            DashLineColor = -2147483643,
            LinearGradientColor = -2147483642,
            RadialGradientColor = -2147483641,
            AngleGradientColor = -2147483640,
            RelativeLinearGradientColor = -2147483639,
            LightingColor = -2147483638,
            LinearLightingColor = -2147483637,
            RadialLightingColor = -2147483636,
            RelativeLinearLightingColor = -2147483635,
            PatternColor = -2147483634,
            PatternColor2 = -2147483633,
            ZoneColor = -2147483632,
        }

        // Member variables
        private int symbolId;
        /// <summary>
        /// Color conversion, dynamic color ids, resources and image decoding are delegated to it.
        /// </summary>
        internal DrawArea drawArea;
        /// <summary>
        /// Recorder this one is layered on: effects not found here are looked up there, color
        /// definitions are written into the root of the chain, and options are read through it.
        /// </summary>
        private DrawRecorder baseRecorder;
        /// <summary>
        /// Set only while a parent's bitmap replay prepares this recorder as a symbol, so
        /// FindOption can reach the parent's options during that call; null otherwise.
        /// </summary>
        private DrawRecorder parentRecorder;
        /// <summary>
        /// The record stream; written by the drawing methods and walked by every replay.
        /// </summary>
        private CommandStream commands;
        private PolylineBuilder polyline;
        internal ShapeWriter shapeEmitter;
        /// <summary>
        /// Objects referred to by id from records: nested recorders, pixel arrays, byte arrays and
        /// text run lists, cast back by type according to the opcode that reads them.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, object> symbols;
        /// <summary>
        /// Deferred definitions keyed by color id; ResolveColor applies the entry for a color each
        /// time that color is used.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, ColorEffect> colorEffects;
        /// <summary>
        /// Nesting depth of ResolveColor, capped so effects whose base colors lead back to
        /// themselves cannot recurse without end.
        /// </summary>
        private int colorDepth;

        // Dynamic layer and context variables
        private int layerSymbolCount, contextWidth, contextHeight, parseDepth;
        /// <summary>
        /// Ids in the order they were added, so EndLayer can remove exactly those added since
        /// BeginLayer.
        /// </summary>
        private System.Collections.Generic.List<int> symbolIds = new System.Collections.Generic.List<int>();
        /// <summary>
        /// −1 when no layer is open; otherwise the write position at BeginLayer.
        /// </summary>
        private int layerStart = -1;

        internal DrawRecorder(DrawArea area, DrawRecorder baseRecorder)
        {
            // Each recorder takes a fresh id from the shared counter; recorders that merge this
            // one use it as the symbol id.
            symbolId = generateId();
            drawArea = area;
            this.baseRecorder = baseRecorder;
            parentRecorder = null;
            commands = new CommandStream();
            polyline = new PolylineBuilder(this);
            shapeEmitter = new ShapeWriter(this);
            symbols = new System.Collections.Generic.Dictionary<int, object>();
            colorEffects = new System.Collections.Generic.Dictionary<int, ColorEffect>();
            colorDepth = 0;
            // −1 means no context size, so relative gradients and lightings stay relative until
            // replay.
            contextWidth = contextHeight = -1;
            parseDepth = 0;
            if (this.baseRecorder != null) {
                // A recorder layered on another opens with a SetSubDrawMode record, which each
                // replay hands to its target before any drawing.
                BeginCommand(OpCode.SetSubDrawMode);
            }
        }

        private CommandStream BeginCommand(OpCode op)
        {
            // Any opcode without the sign bit flushes the buffered polyline first, keeping drawing
            // order. Color definitions do not, since AddColoredPolylinePoint resolves colors in
            // the middle of a run and a flush there would split it.
            if ((op & OpCode.SetSubDrawMode) == 0) {
                polyline.Flush();
            }
            return commands.BeginRecord(op);
        }

        private int ToArgb(int color)
        {
            return drawArea.getARGBColor(color);
        }

        private int[] CopyColorArray(int[] colors)
        {
            return drawArea.CopyColors(colors);
        }

        private int[] ResolveColorArray(int[] colors)
        {
            return drawArea.ResolveOddColors(colors);
        }

        // Get a color drawing command
        private ColorEffect FindColorEffect(int color)
        {
            // Use a cached color command if available
            ColorEffect effect;
            if (colorEffects.TryGetValue(color, out effect)) {
                return effect;
            }

            // Inherited color object from the base recorder.
            return (baseRecorder == null) ? null : baseRecorder.FindColorEffect(color);
        }

        // Get the base recorder
        private DrawRecorder GetBase()
        {
            // Follows baseRecorder links to the end; a recorder without a base is its own root.
            return (baseRecorder == null) ? this : baseRecorder.GetBase();
        }

        // Convert a color to its ARGB equivalent as soon as possible
        private int ResolveColor(int color)
        {
            // Converts to ARGB first, so effects are looked up by the converted value; the
            // converted value is returned whether or not an effect exists.
            color = drawArea.getARGBColor(color);

            // To avoid infinite recursion, we only allow maximum 10 levels recursion.
            if (colorDepth <= 10) {
                // Calls at depth 0 through 10 apply effects, eleven nested levels in all; deeper
                // calls return the converted color without applying anything.
                colorDepth++;
                ColorEffect effect = FindColorEffect(color);
                if (effect != null) {
                    // Effects write into the root of the base chain, so definitions found through
                    // a layered recorder still land in the root's stream.
                    effect.Apply(GetBase());
                }
                colorDepth--;
            }
            // Callers store this ARGB value in their records; a dynamic color keeps its id value,
            // and its definition precedes the record.
            return color;
        }

        // Creates a dynamic color
        private int NewDynamicColor()
        {
            return drawArea.dynamicColor();
        }

        // Test if an ARGB color is dynamic or not
        private bool IsDynamicColor(int color)
        {
            return drawArea.IsDynamicColor(color);
        }

        // Returns the value unchanged
        internal int Identity(int value)
        {
             return value;
        }

        // Load the contents of a resource file
        internal System.IO.Stream LoadResource(string name)
        {
            return drawArea.loadResource(name);
        }

        // Load an image from a file
        internal int[] LoadImagePixels(string path, out int width)
        {
            return drawArea.ReadImagePixels(path, out width);
        }

        // Decode an image from a byte array
        internal int[] DecodeImage(byte[] data, int format, out int width)
        {
            return drawArea.DecodeImagePixels(data, format, out width);
        }

        // Set the size and background color of the drawing.
        internal void SetSize2(int width, int height, int bgColor)
        {
            // If we need to use a pattern to fill the background, the context width and height are set
            // to the specified area width and height.
            contextWidth = width;
            contextHeight = height;

            // Resolving the background while the context size is set lets a relative gradient or
            // lighting behind bgColor be written with absolute coordinates: relative (0, 0.5)-(1,
            // 0.5) on 400 × 300 becomes (0, 150)-(400, 150).
            bgColor = ResolveColor(bgColor);

            // Reset the context size. It should only take effect within this method.
            contextWidth = -1;
            // Reset before the SetSize record so later resolutions outside this method stay
            // relative.
            contextHeight = -1;

            // Record: width, height and the resolved background; the scaled bitmap replay scales
            // width and height.
            BeginCommand(OpCode.SetSize).WriteIntTriple(width, height, bgColor);
        }

        // Change the frame size of the command buffer
        internal void Resize2(int width, int height)
        {
            BeginCommand(OpCode.Resize).WriteIntPair(width, height);
        }

        // Apply a transformation to the drawing
        internal void AffineTransform2(double t0, double t1, double t2, double t3, double t4, double t5,
            int option1, int option2, double factor)
        {
            // Layout: six doubles, two ints, one double. The replays read them inline as call
            // arguments, which C# evaluates left to right, matching this write order.
            BeginCommand(OpCode.AffineTransform).WriteDoubleTriple(t0, t1, t2).WriteDoubleTriple(t3, t4, t5).WriteInt(option1).WriteInt(option2).WriteDoubleValue(factor);
        }

        // Set the drawing clip rectangle
        internal void SetClipRect2(int left, int top, int right, int bottom)
        {
            BeginCommand(OpCode.SetClipRect).WriteIntQuad(left, top, right, bottom);
        }

        // Set the background color
        internal void SetBgColor2(int color)
        {
            color = ResolveColor(color);
            // The resolved color's definition, if any, is already in the stream when this record
            // begins.
            BeginCommand(OpCode.SetBgColor).WriteInt(color);
        }

        // Merge another command buffer at a specified position
        internal void MergeWithScaling2(DrawRecorder source, int x, int y, int width, int height, int mode)
        {
            // The first merge of a given recorder also writes a DefineSymbol record ahead of this
            // one, so replay meets the definition before its use.
            int id = GetSymbolId(source);
            // Record: symbol id, x, y, width, height, mode; the scaled bitmap replay scales the
            // block's edges rather than its size.
            BeginCommand(OpCode.MergeWithScaling).WriteIntTriple(id, x, y).WriteIntTriple(width, height, mode);
        }

        // Merge another command buffer at a specified position
        internal void MergeWithRotation2(DrawRecorder source, double x, double y, double angle)
        {
            // Same symbol handling as MergeWithScaling2; position and angle are doubles, and only
            // the position is scaled in the scaled bitmap replay.
            int id = GetSymbolId(source);
            BeginCommand(OpCode.MergeWithRotation).WriteInt(id).WriteDoubleTriple(x, y, angle);
        }

        // Draws a block of pixels
        internal void MergeBitMap2(int[] pixels, int width, int x, int y)
        {
            // Each call takes a fresh id and stores the array object itself in the symbol table
            // until replay reads it.
            int id = generateId();
            AddSymbol(id, pixels);
            // Record: symbol id, row width, x, y; the height is not stored and the scaled replay
            // derives it from the array length.
            BeginCommand(OpCode.MergeBitMap).WriteIntQuad(id, width, x, y);
        }

        // Creates and returns a reference ID for a command buffer object.
        private int GetSymbolId(DrawRecorder recorder)
        {
            // Create a new reference ID (if necessary)
            if (!symbols.ContainsKey(recorder.symbolId)) {
                // Keyed by the other recorder's own id, so merging the same recorder twice reuses
                // one definition; the vector and document replays parse the nested recorder when
                // they meet this record.
                BeginCommand(OpCode.DefineSymbol).WriteInt(recorder.symbolId);
                AddSymbol(recorder.symbolId, recorder);
            }

            // Return the reference ID
            return recorder.symbolId;
        }

        // Defines a symbol
        private void AddSymbol(int id, object value)
        {
            // Overwrites any entry with the same id but still appends the id to symbolIds.
            symbols[id] = value;
            symbolIds.Add(id);
        }

        // Line drawing
        internal void DrawLine(double x0, double y0, double x1, double y1, int color, int width)
        {
            color = ResolveColor(color);
            // Record: four doubles, then the resolved color and the width.
            BeginCommand(OpCode.Line).WriteDoubleQuad(x0, y0, x1, y1).WriteIntPair(color, width);
        }

        // End of a path
        internal void FlushPolyline()
        {
            polyline.Flush();
        }

        // Add a line to a path
        internal void AddPolylinePoint(double x0, double y0, double x1, double y1, int width)
        {
            // Starts a new run from this segment; the width is kept for the run and the color set
            // by the first AddColoredPolylinePoint.
            polyline.DrawSegment(x0, y0, x1, y1, width);
        }

        // Add a line to a path
        internal void AddColoredPolylinePoint(double x0, double y0, double x1, double y1, int color, int width)
        {
            // Resolving before the builder sees the color means style comparisons use ARGB values,
            // and any definition records land in the stream ahead of the eventual PolyLine or
            // MultiLine record without flushing it.
            color = ResolveColor(color);
            polyline.ExtendPolyline(x0, y0, x1, y1, color, width);
        }

        // Rounded rect drawing
        internal void DrawRoundedRect(double x0, double y0, double x1, double y1,
            int radius1, int radius2, int radius3, int radius4, int color1, int color2, int color3, int color4, int fillColor)
        {
            // All five colors are resolved before the record begins, so their definitions precede
            // it.
            color1 = ResolveColor(color1);
            color2 = ResolveColor(color2);
            color3 = ResolveColor(color3);
            color4 = ResolveColor(color4);
            fillColor = ResolveColor(fillColor);

            // When all four radii and all four edge colors match, the shorter RoundedRect record
            // carries one of each; every replay expands it back to four.
            bool sameRadius = (radius1 == radius2) && (radius2 == radius3) && (radius3 == radius4);
            bool sameColor = (color1 == color2) && (color2 == color3) && (color3 == color4);

            if (sameRadius & sameColor) {
                BeginCommand(OpCode.RoundedRect).WriteDoubleQuad(x0, y0, x1, y1).WriteIntTriple(radius1, color1, fillColor);
            } else {
                // Layout: four doubles, four radii, four edge colors, fill color, 13 fields in
                // all.
                BeginCommand(OpCode.MultiRoundedRect).WriteDoubleQuad(x0, y0, x1, y1).WriteIntQuad(radius1, radius2, radius3, radius4)
                    .WriteIntQuad(color1, color2, color3, color4).WriteInt(fillColor);
            }
        }

        // Set background clipping to a rounded rectangle
        internal void SetRoundedClip(int x0, int y0, int x1, int y1, int color)
        {
            // The rounded clip, like the drop shadow below, takes int corners and one resolved
            // color.
            color = ResolveColor(color);
            BeginCommand(OpCode.SetBgRoundedClip).WriteIntQuad(x0, y0, x1, y1).WriteInt(color);
        }

        // Draw drop shadow to the background
        internal void SetDropShadow(int x0, int y0, int x1, int y1, int color)
        {
            color = ResolveColor(color);
            BeginCommand(OpCode.SetBgDropShadow).WriteIntQuad(x0, y0, x1, y1).WriteInt(color);
        }

        // Polygon drawing
        internal void DrawPolygon(double[] xs, double[] ys, int edgeColor, int fillColor)
        {
            edgeColor = ResolveColor(edgeColor);
            fillColor = ResolveColor(fillColor);
            // Record: edge and fill colors, then the x and y arrays, each with its own count
            // prefix.
            BeginCommand(OpCode.Polygon).WriteIntPair(edgeColor, fillColor).WriteDoubleArray(xs).WriteDoubleArray(ys);
        }

        // Polygon drawing
        internal void DrawExactPolygon(double[] xs, double[] ys, int color)
        {
            color = ResolveColor(color);
            // Only one color; the vector and document replays pass it as the fill with a
            // transparent edge.
            BeginCommand(OpCode.ExactPolygon).WriteInt(color).WriteDoubleArray(xs).WriteDoubleArray(ys);
        }

        // Gouraud shaded triangle drawing
        internal void DrawGouraudTriangle(double x0, double y0, double v0, double x1, double y1, double v1, double
            x2, double y2, double v2, int color)
        {
            color = ResolveColor(color);
            // Three (x, y, v) triples, then one color; the scaled bitmap replay scales x and y and
            // passes v unchanged.
            BeginCommand(OpCode.GouraudShadedTriangle).WriteDoubleTriple(x0, y0, v0).WriteDoubleTriple(x1, y1, v1).WriteDoubleTriple(x2, y2, v2).WriteInt(color);
        }

        // Force the drawing to be committed
        internal void CommitPixels()
        {
            // No arguments; the vector and document replays ignore it, the bitmap replays pass it
            // to the target.
            BeginCommand(OpCode.CommitSuperPixels);
        }

        // Draws an image stored in a byte array.
        internal void LoadStream2(byte[] data, int format, int x, int y)
        {
            // Like MergeBitMap2: a fresh id, and the byte array itself is stored in the symbol
            // table until replay.
            int id = generateId();
            AddSymbol(id, data);
            BeginCommand(OpCode.LoadStream).WriteIntQuad(id, format, x, y);
        }

        // Attaches a brightness adjustment to a color so that the color will be treated as
        // a dynamic color.
        internal void SetBrightnessEffect(int colorId, int baseColor, double brightness)
        {
            // Replaces any earlier effect for colorId; nothing is written until the color is first
            // resolved.
            colorEffects[colorId] = new BrightnessEffect(colorId, baseColor, brightness);
        }

        internal void SetDashLineEffect(int colorId, int baseColor, int dashPattern)
        {
            // Deferred like the brightness effect; the DashLineColor record appears on the color's
            // first use.
            colorEffects[colorId] = new DashLineColorEffect(colorId, baseColor, dashPattern);
        }

        // Attaches a rotated gradient to a color so that the color will be treated
        // as a dynamic color
        internal void SetRotatedFillEffect(int colorId, int[] colors, double angle, double length, double offset)
        {
            // Colors are converted now, at registration, so the deferred gradient carries
            // converted values.
            colors = ResolveColorArray(colors);
            colorEffects[colorId] = new RotatedFillEffect(colorId, colors, angle, length, offset);
        }

        internal void SetLinearGradient(int colorId, double x0, double y0, double x1, double y1,
            int[]
            colors, bool periodic)
        {
            // Writing the gradient now supersedes any deferred effect for colorId, so that effect
            // is dropped.
            colorEffects.Remove(colorId);
            colors = ResolveColorArray(colors);
            // Layout: id, x0, y0, x1, y1, periodic flag, color array; the stop tables from
            // DataPathColorEffect and ColorAxisEffect travel as this array.
            BeginCommand(OpCode.LinearGradientColor).WriteInt(colorId).WriteDoubleQuad(x0, y0, x1, y1).WriteBool(periodic).WriteIntArray(colors);
        }

        internal void SetRelativeLinearGradient(int colorId, double x0, double y0, double x1, double y1,
            int[] colors, bool periodic)
        {
            // If the context size is available, the gradient is converted to absolute coordinates.
            // Otherwise, it is kept relative to the size of the area to which it is drawn.
            if ((contextWidth > 0) && (contextHeight > 0)) {
                // Context size known: the fractions become pixels here, e.g. x0 = 0.25 with width
                // 400 gives 100.
                SetLinearGradient(colorId, (x0 * contextWidth), (y0 * contextHeight), (x1 * contextWidth), (y1 * contextHeight), colors, periodic);
            } else {
                // Remove any existing preprocessed dynamic color. Dynamic color may be recomputed.
                colorEffects.Remove(colorId);

                // Kept as fractions; each replay multiplies them by two target values, the width
                // and height for the vector and document canvases.
                BeginCommand(OpCode.RelativeLinearGradientColor).WriteInt(colorId).WriteDoubleQuad(x0, y0, x1, y1).WriteBool(periodic).WriteIntArray(colors);
            }
        }

        internal void SetRadialGradient(int colorId, int cx, int cy, int rx, int ry, int[] colors, bool periodic)
        {
            // Remove any existing preprocessed dynamic color. Dynamic color may be recomputed.
            colorEffects.Remove(colorId);

            colors = ResolveColorArray(colors);
            // Center and radii are ints; the scaled bitmap replay scales all four.
            BeginCommand(OpCode.RadialGradientColor).WriteInt(colorId).WriteIntQuad(cx, cy, rx, ry).WriteBool(periodic).WriteIntArray(colors);
        }

        internal void SetAngleGradient(int colorId, double p0, double p1, double p2, double p3, double p4,
            double p5, int[] colors)
        {
            // Remove any existing preprocessed dynamic color. Dynamic color may be recomputed.
            colorEffects.Remove(colorId);

            colors = ResolveColorArray(colors);
            // Six doubles go out as a quad then a pair; the scaled bitmap replay scales p0, p1, p4
            // and p5 only.
            BeginCommand(OpCode.AngleGradientColor).WriteInt(colorId).WriteDoubleQuad(p0, p1, p2, p3).WriteDoublePair(p4, p5).WriteIntArray(colors);
        }

        internal void SetTransformedColor(int colorId, int baseColor, double m0, double m1, double m2, double m3,
            double m4, double m5)
        {
            // Registering a solid effect for the base means each later use of colorId re-resolves
            // baseColor, writing that color's own definition whenever it has an effect.
            colorEffects[colorId] = new SolidColorEffect(baseColor);
            // The transform is written now, with baseColor as given, not converted.
            EmitTransformedColor(colorId, baseColor, m0, m1, m2, m3, m4, m5);
        }

        internal void EmitTransformedColor(int colorId, int baseColor, double m0, double m1, double m2, double m3,
            double m4, double m5)
        {
            // Writes without touching colorEffects; ColorAxisEffect uses it so its transforms do
            // not replace the registered table effect.
            BeginCommand(OpCode.TransformedColor).WriteIntPair(colorId, baseColor).WriteDoubleTriple(m0, m1, m2).WriteDoubleTriple(m3, m4, m5);
        }

        internal void SetPreciseTransformColor(int colorId, int baseColor, double m0, double m1, double m2, double m3,
            double
            m4, double m5)
        {
            // Unlike SetTransformedColor, the base is resolved now and the effect removed, so
            // later uses of colorId write nothing more.
            baseColor = ResolveColor(baseColor);
            colorEffects.Remove(colorId);
            BeginCommand(OpCode.PreciseTransformColor).WriteIntPair(colorId, baseColor).WriteDoubleTriple(m0, m1, m2).WriteDoubleTriple(m3, m4, m5);
        }

        internal void SetPatternColor(int colorId, int[]
            pixels, int width, int height, int x, int y)
        {
            colorEffects.Remove(colorId);
            // Pixels pass through drawArea.CopyColors before they are written into the record.
            pixels = CopyColorArray(pixels);
            BeginCommand(OpCode.PatternColor).WriteIntTriple(colorId, x, y).WriteIntPair(width, height).WriteIntArray(pixels);
        }

        internal void SetPatternTextureColor(int colorId, string path, int x, int y)
        {
            colorEffects.Remove(colorId);
            // Only the path is recorded; the scaled bitmap replay loads the image itself, the
            // other replays pass the path on.
            BeginCommand(OpCode.PatternColor2).WriteIntTriple(colorId, x, y).WriteString(path);
        }

        internal void SetLightingColor(int colorId, int[] lighting, int baseColor, double x0, double y0, double x1,
            double y1, bool
            periodic)
        {
            // As with SetTransformedColor, the base stays registered for re-resolution on each
            // use, and the lighting record is written now.
            colorEffects[colorId] = new SolidColorEffect(baseColor);
            BeginCommand(OpCode.LightingColor).WriteIntPair(colorId, baseColor).WriteDoubleQuad(x0, y0, x1, y1).WriteBool(periodic).WriteIntArray(lighting);
        }

        internal void SetLinearLightingColor(int colorId, int[] lighting, int baseColor, double x0, double y0, double x1,
            double
            y1, bool periodic)
        {
            // Absolute counterpart of the relative lighting; SetRelativeLinearLighting calls it
            // once the context size is known.
            colorEffects[colorId] = new SolidColorEffect(baseColor);
            BeginCommand(OpCode.LinearLightingColor).WriteIntPair(colorId, baseColor).WriteDoubleQuad(x0, y0, x1, y1).WriteBool(periodic).WriteIntArray(lighting);
        }

        internal void SetShadedPatternEffect(int colorId, int[] colors, int baseColor, double angle, double length, double offset)
        {
            // Deferred; colors are stored as given, where SetRotatedFillEffect converts them
            // first.
            colorEffects[colorId] = new ShadedPatternEffect(colorId, colors, baseColor, angle, length, offset);
        }

        internal void SetRelativeLinearLighting(int colorId, int[] lighting, int baseColor, double x0, double y0, double x1,
            double y1,
            bool periodic)
        {
            // If the context size is available, the lighting is converted to absolute coordinates.
            // Otherwise, it is kept relative to the size of the area to which it is drawn.
            if ((contextWidth > 0) && (contextHeight > 0)) {
                // Same scaling of fractions by the context size as in SetRelativeLinearGradient.
                SetLinearLightingColor(colorId, lighting, baseColor, (x0 * contextWidth), (y0 * contextHeight), (x1 * contextWidth), (y1 * contextHeight), periodic);
            } else {
                // Kept relative: the base is registered for re-resolution and the fractions are
                // written for replay to scale.
                colorEffects[colorId] = new SolidColorEffect(baseColor);
                BeginCommand(OpCode.RelativeLinearLightingColor).WriteIntPair(colorId, baseColor).WriteDoubleQuad(x0, y0, x1, y1).WriteBool(periodic).WriteIntArray(lighting);
            }
        }

        internal void SetRadialLighting(int colorId, int[] lighting, int baseColor, int cx, int cy, int rx, int ry)
        {
            colorEffects[colorId] = new SolidColorEffect(baseColor);
            // Center and radii are ints, and no periodic flag is stored for radial lighting.
            BeginCommand(OpCode.RadialLightingColor).WriteIntPair(colorId, baseColor).WriteIntQuad(cx, cy, rx, ry).WriteIntArray(lighting);
        }

        // Converts the color to a brushed texture color.
        internal void SetBrushedTexture(int colorId, int baseColor, int option)
        {
            // Converted with ToArgb rather than ResolveColor, so no effect of the base runs here.
            baseColor = ToArgb(baseColor);
            // A dynamic base is registered for re-resolution on each use; a static base needs
            // nothing later, so any old effect is dropped.
            if (IsDynamicColor(baseColor)) {
                colorEffects[colorId] = new SolidColorEffect(baseColor);
            } else {
                colorEffects.Remove(colorId);
            }
            BeginCommand(OpCode.BrushedTextureColor).WriteIntTriple(colorId, baseColor, option);
        }

        // A zone color is a color that depends on the position of an axis associated with the color.
        internal void SetZoneColor(int colorId, XYChart chart, Layer layer, Axis axis, double position, int aboveColor,
            int belowColor)
        {
            // Geometry is not read here; ZoneColorEffect reads the axis on first use.
            colorEffects[colorId] = new ZoneColorEffect(colorId, chart, layer, axis, position, aboveColor, belowColor);
        }

        internal void SetDataPathColor(int colorId, XYChart chart, Layer layer, Axis axis, double[] values)
        {
            // The array is read when colorId is first resolved, not now.
            colorEffects[colorId] = new DataPathColorEffect(colorId, chart, layer, axis, values);
        }

        internal void SetColorAxisEffect(int colorId, ColorAxis colorAxis)
        {
            // The table gradient is written on first resolution of colorId or first
            // ApplyColorAxisEffect, whichever comes first.
            colorEffects[colorId] = new ColorAxisEffect(colorId, colorAxis);
        }

        // Modify color axis commands
        internal void ApplyColorAxisEffect(int colorId, double a, double b, double c, double brightness)
        {
            // colorId must have been registered with SetColorAxisEffect, here or on a base
            // recorder, since the found effect is cast to ColorAxisEffect; an id with no effect
            // does nothing. The transform goes into this recorder's stream, not the root's.
            ColorEffect effect = FindColorEffect(colorId);
            if (effect != null) {
                ((ColorAxisEffect)effect).ApplyScaled(this, a, b, c, brightness);
            }
        }

        //
        // Higher level path drawing
        //

        // Fills the area between two lines, with the color depending on which line is above
        internal void DrawBetweenLines(bool swapXY, LineObj line1, LineObj line2, int aboveColor, int belowColor,
            int verticalAboveColor,
            int verticalBelowColor, int offsetX, int offsetY, int count, int height)
        {
            // Both plain colors are resolved before the empty check, so their definitions are
            // written even when nothing is drawn.
            aboveColor = ResolveColor(aboveColor);
            belowColor = ResolveColor(belowColor);
            if (count <= 0) {
                return;
            }

            // ys1 and ys2 hold the two lines' y values per index and colors the fill chosen at
            // each index.
            double[] ys1 = new double[count];
            double[] ys2 = new double[count];
            int[] colors = new int[count];

            for (int i = 0; i < count; ++i) {
                ys1[i] = line1.getY(i);
                ys2[i] = line2.getY(i);

                // Either line being vertical switches to the vertical color pair; the test does
                // not depend on i.
                bool vertical = (line1.IsVertical || line2.IsVertical);
                int color;
                // ys2 ≥ ys1 selects the above color, otherwise the below color; equal values count
                // as above.
                if (ys2[i] >= ys1[i]) {
                    color = vertical ? verticalAboveColor : aboveColor;
                } else {
                    color = vertical ? verticalBelowColor : belowColor;
                }
                colors[i] = color;
            }

            // Splits 0..count into runs of one color with no undefined y. Colors A, A, B, B with
            // no gaps draw [0, 2) in A then [2, 4) in B; a gap at index 1 in A, A, A draws [0, 1)
            // and [2, 3).
            int start = 0;
            for (int i = 0; i < count; ++i) {
                bool gap = IsNoValue(ys1[i]) || IsNoValue(ys2[i]);
                if (gap || ((i > 0) && (colors[i - 1] != colors[i]))) {
                    if (start < i) {
                        DrawBetweenLinesSegment(swapXY, start, i, ys1, ys2, colors[i - 1], offsetX, offsetY, count, height);
                    }
                    // A gap index belongs to no run; a color change starts the new run at the
                    // changing index itself.
                    start = gap ? (i + 1) : i;
                }
            }
            // The final run is drawn with the color of the last index.
            if (start < count) {
                DrawBetweenLinesSegment(swapXY, start, count, ys1, ys2, colors[count - 1], offsetX, offsetY, count, height);
            }
        }

        // Tests if a coordinate has an undefined value
        private bool IsNoValue(double value)
        {
            // Chart.NoValue, NaN and either infinity all count as missing.
            return (value == Chart.NoValue) || double.IsNaN(value) || double.IsInfinity(value);
        }

        // Fills the area between two lines for a range of points with a single color
        private void DrawBetweenLinesSegment(bool swapXY, int start, int end, double[] ys1, double[] ys2, int color,
            int offsetX,
            int offsetY, int count, int height)
        {
            // Room for one lead-in point, the end − start data points, and one lead-out point.
            double[] xs = new double[end - start + 2];
            double[] top = new double[xs.Length];
            double[] bottom = new double[xs.Length];

            // Start point
            int n = 0;
            // x is measured in index units; offsetX is added at the end.
            xs[n] = start;
            top[n] = ys1[start];
            bottom[n] = ys2[start];

            // The position is between 0 to 1 to indicate where the lines cross between the data points. If
            // the value is negative, the lines do not cross.
            double pos = CrossingPosition(top[n], bottom[n], (start > 0) ? ys1[start - 1] : Chart.NoValue, (start > 0) ? ys2[start - 1] : Chart.NoValue);
            // When the lines cross or meet between start − 1 and start, the lead-in moves to the
            // crossing so the fill narrows to a point there.
            if (pos >= 0) {
                // If both lines are flat just before start − 1 and just after start, the lead-in
                // only steps back half an index with y unchanged.
                if (IsFlatAt(start - 1, ys1) && IsFlatAt(start - 1, ys2) && IsFlatAt(start + 1, ys1) && IsFlatAt(start + 1, ys2)) {
                    xs[n] -= 0.5;
                } else if (start > 0) {
                    xs[n] -= pos;
                    top[n] = bottom[n] += pos * (ys2[start - 1] - ys2[start]);
                }
            } else {
                // No crossing: extends half an index outward, continuing each line by half its
                // local slope.
                xs[n] -= 0.5;
                top[n] -= 0.5 * LeadingSlope(start, ys1);
                bottom[n] -= 0.5 * LeadingSlope(start, ys2);
            }

            ++n;

            // Add the points of the lines
            for (int i = start; i < end; ++i) {
                xs[n] = i;
                top[n] = ys1[i];
                bottom[n] = ys2[i];
                ++n;
            }

            // End point
            xs[n] = end - 1;
            // The lead-out starts as a copy of the last data point and is then moved like the
            // lead-in, but forward.
            top[n] = ys1[end - 1];
            bottom[n] = ys2[end - 1];

            // Tests for a crossing between end − 1 and the point after it, if there is one.
            pos = CrossingPosition(top[n], bottom[n], (end < ys1.Length) ? ys1[end] : Chart.NoValue, (end < ys2.Length) ? ys2[end] : Chart.NoValue);
            if (pos >= 0) {
                if (IsFlatAt(end - 1, ys1) && IsFlatAt(end - 1, ys2) && IsFlatAt(end + 1, ys1) && IsFlatAt(end + 1, ys2)) {
                    xs[n] += 0.5;
                } else if (end < ys2.Length) {
                    xs[n] += pos;
                    top[n] = bottom[n] += pos * (ys2[end] - ys2[end - 1]);
                }
            } else {
                // No crossing ahead: half an index further along each line's trailing slope.
                xs[n] += 0.5;
                top[n] += 0.5 * TrailingSlope(end - 1, ys1);
                bottom[n] += 0.5 * TrailingSlope(end - 1, ys2);
            }
            ++n;

            // Shift the points and limit the y coordinates to the drawing height.
            double maxY = height - 0.5;
            // Shifts into drawing coordinates; each y is held between 0.5 and height − 0.5 by
            // MathUtil.Clamp before offsetY is added.
            for (int i = 0; i < n; ++i) {
                xs[i] += offsetX;
                top[i] = MathUtil.Clamp(0.5, top[i], maxY) + offsetY;
                bottom[i] = MathUtil.Clamp(0.5, bottom[i], maxY) + offsetY;
            }

            // The bottom outline works on its own copy of xs, since each outline is processed
            // separately below and may keep a different number of points.
            double[] xs2 = (double[])xs.Clone();

            // Each outline goes through two ImageMapUtil.a calls; the second returns how many
            // leading entries of the arrays are used afterwards.
            ImageMapUtil.a(xs, top, 0, n - 1, 0.3);
            int topCount = ImageMapUtil.a(xs, top, 0, n - 1);

            ImageMapUtil.a(xs2, bottom, 0, n - 1, 0.3);
            int bottomCount = ImageMapUtil.a(xs2, bottom, 0, n - 1);

            // The polygon is the top outline left to right followed by the bottom outline right to
            // left, filled in backwards from the end of the array.
            double[] polyX = new double[topCount + bottomCount];
            double[] polyY = new double[polyX.Length];
            Array.Copy(xs, 0, polyX, 0, topCount);
            Array.Copy(top, 0, polyY, 0, topCount);

            int index = polyX.Length - 1;
            for (int i = 0; i < bottomCount; ++i) {
                polyX[index] = xs2[i];
                polyY[index] = bottom[i];
                --index;
            }

            // swapXY exchanges the coordinate arrays so the same computation serves when the index
            // runs along y; the edge is always transparent.
            if (swapXY) {
                DrawPolygon(polyY, polyX, Chart.Transparent, color);
            } else {
                DrawPolygon(polyX, polyY, Chart.Transparent, color);
            }
        }

        private double LeadingSlope(int index, double[] values)
        {
            // Backward difference when the previous value exists, else forward difference, else 0;
            // only Chart.NoValue counts as missing here.
            double previous = (index > 0) ? values[index - 1] : Chart.NoValue;
            if (previous != Chart.NoValue) {
                return (values[index] - previous);
            }

            double next = (index + 1 < values.Length) ? values[index + 1] : Chart.NoValue;
            return (next != Chart.NoValue) ? (next - values[index]) : 0;
        }

        private double TrailingSlope(int index, double[] values)
        {
            // Mirror of LeadingSlope: forward difference first, then backward, then 0.
            double next = (index + 1 < values.Length) ? values[index + 1] : Chart.NoValue;
            if (next != Chart.NoValue) {
                return (next - values[index]);
            }

            double previous = (index > 0) ? values[index - 1] : Chart.NoValue;
            return (previous != Chart.NoValue) ? (values[index] - previous) : 0;
        }

        private double CrossingPosition(double y1, double y2, double otherY1, double otherY2)
        {
            if (y1 == y2) {
                // The lines meet at this point
                return 0;
            }

            // A missing neighbour means no crossing can be measured on that side.
            if ((otherY1 == Chart.NoValue) || (otherY2 == Chart.NoValue)) {
                // No neighbouring point
                return -1;
            }

            if (otherY1 == otherY2) {
                // The lines meet at the neighbouring point
                return 1;
            }

            // A change of sign in y1 − y2 between the two points means the lines cross; the result
            // is the fraction of the way toward the neighbour found by linear interpolation.
            // Differences 6 here and −3 there give 6/9 ≈ 0.667; equal signs give −1.
            if (((y1 > y2) && (otherY1 < otherY2)) || ((y1 < y2) && (otherY1 > otherY2))) {
                return (y1 - y2) / (otherY2 - otherY1 + y1 - y2);
            } else {
                return -1;
            }
        }

        private bool IsFlatAt(int index, double[] values)
        {
            // False outside 1..length − 1; otherwise true when the value differs from the one
            // before by at most 1e-6.
            return (index < values.Length) && (index >= 1) && (System.Math.Abs(values[index] - values[index - 1]) <= 1e-6);
        }

        // Skips the rest of the record and returns a message about it
        private string SkipWithMessage(string message, int code, CommandStream stream)
        {
            // Reports the unread remainder in bytes at 4 per int, then consumes it so the record
            // can be skipped cleanly; e.g. "Unknown OpCode 99, skipping 12 bytes".
            string text = message + " " + code + ", skipping " + (stream.RemainingInRecord() * 4) + " bytes";

            while (stream.RemainingInRecord() > 0) {
                stream.ReadInt();
            }

            return text;
        }

        // Render the command stream to a vector output stream
        internal void RenderToStream(System.IO.Stream output)
        {
            // A null canvas means this recorder was already being parsed, and nothing is written.
            SvgCanvas canvas = RenderWith(null);
            if (canvas != null) {
                canvas.WriteTo(output);
            }
        }

        // Parse and execute this command stream with a vector target
        internal SvgCanvas RenderWith(SvgCanvas parent)
        {
            // Avoid parse the same command stream multiple times to prevent infinite loop
            if (parseDepth > 0) {
                // Re-entry returns null instead of a canvas, e.g. when a recorder's symbols lead
                // back to itself; the caller stores that null for the symbol.
                return null;
            }

            parseDepth++;
            SvgCanvas canvas = ParseInto(parent);
            parseDepth--;
            return canvas;
        }

        // Parse and execute this command stream with a vector target
        private SvgCanvas ParseInto(SvgCanvas parent)
        {
            // The pending polyline is written and the last record closed so the walk sees a
            // complete stream.
            polyline.Flush();
            commands.CloseRecord();  // close off the stream

            SvgCanvas canvas = new SvgCanvas(this, parent);
            // Canvases of symbols defined so far in this walk; merge records look them up by id,
            // so a merge must follow its DefineSymbol.
            System.Collections.Generic.Dictionary<int, SvgCanvas> symbolCanvases = new System.Collections.Generic.Dictionary<int, SvgCanvas>();

            // The vector walk always starts at the first record.
            commands.SeekRecord(0);

            while (commands.HasMoreRecords()) {
                OpCode op = commands.ReadOpCode();
                // Each case reads exactly the fields its writer stored, in the same order; a
                // mismatch shifts every later read in that record.
                switch ((int)op) {
                    case (int)OpCode.SetSize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int bgColor = commands.ReadInt();
                            canvas.BeginCanvas(width, height, bgColor);
                            break;
                        }
                    case (int)OpCode.Resize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            canvas.ResizeCanvas(width, height);
                            break;
                        }
                    case (int)OpCode.AffineTransform: {
                            // Arguments are read inline; left-to-right evaluation matches the
                            // order AffineTransform2 wrote them.
                            canvas.ApplyAffineTransform(commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble());
                            break;
                        }
                    case (int)OpCode.SetClipRect: {
                            int left = commands.ReadInt();
                            int top = commands.ReadInt();
                            int right = commands.ReadInt();
                            int bottom = commands.ReadInt();
                            canvas.SetClipRect(left, top, right, bottom);
                            break;
                        }
                    case (int)OpCode.SetBgColor: {
                            int color = commands.ReadInt();
                            canvas.ResetBackground(color);
                            break;
                        }
                    case (int)OpCode.SetBgRoundedClip: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            canvas.ClipToRoundedRect(x0, y0, x1, y1, color);
                            break;
                        }
                    case (int)OpCode.SetBgDropShadow: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            canvas.ApplyDropShadow(x0, y0, x1, y1, color);
                            break;
                        }
                    case (int)OpCode.Line: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            canvas.DrawLine(x0, y0, x1, y1, color, width);
                            break;
                        }
                    case (int)OpCode.PolyLine: {
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            double[] coords = commands.ReadDoubleArray();
                            // First two points: equal means the zero-length opening inserted by
                            // ExtendPolyline and the canvas is reset; otherwise they form the
                            // start segment, passed with the width but not the color.
                            if (coords[0] == coords[2] && coords[1] == coords[3]) {
                                canvas.Reset();
                            } else {
                                canvas.FlushPendingPath(coords[0], coords[1], coords[2], coords[3], width);
                            }
                            // Each later point extends the path from the previous one with the
                            // run's color and width.
                            for (int i = 4; i < coords.Length; i += 2) {
                                canvas.AddPolylinePoint(coords[i - 2], coords[i - 1], coords[i], coords[i + 1], color, width);
                            }
                            break;
                        }
                    case (int)OpCode.MultiLine: {
                            int pointCount = 0;
                            int color = 0;
                            int width = 1;
                            double lastX = 0d;
                            double lastY = 0d;
                            // Tag 0 updates the style, tag 1 adds a point; the first point only
                            // sets the position, the second opens the path as in PolyLine, later
                            // ones extend it.
                            while (commands.RemainingInRecord() > 0) {
                                if (commands.ReadInt() == 0) {
                                    color = commands.ReadInt();
                                    width = commands.ReadInt();
                                } else {
                                    double x = commands.ReadDouble();
                                    double y = commands.ReadDouble();
                                    pointCount++;
                                    if (pointCount == 2) {
                                        if (x == lastX && y == lastY) {
                                            canvas.Reset();
                                        } else {
                                            canvas.FlushPendingPath(lastX, lastY, x, y, width);
                                        }
                                    } else if (pointCount > 2) {
                                        canvas.AddPolylinePoint(lastX, lastY, x, y, color, width);
                                    }
                                    lastX = x;
                                    lastY = y;
                                }
                            }
                            break;
                        }
                    case (int)OpCode.Polygon: {
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            canvas.BuildPath(xs, ys, edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.ExactPolygon: {
                            int color = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            // ExactPolygon has no edge color, so a transparent edge is supplied.
                            canvas.BuildPath(xs, ys, Chart.Transparent, color);
                            break;
                        }
                    case (int)OpCode.RoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int radius = commands.ReadInt();
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            // The compact record is expanded to four equal radii and edge colors.
                            canvas.DrawRoundedRect(x0, y0, x1, y1, radius, radius, radius, radius, edgeColor, edgeColor, edgeColor, edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.MultiRoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int r1 = commands.ReadInt();
                            int r2 = commands.ReadInt();
                            int r3 = commands.ReadInt();
                            int r4 = commands.ReadInt();
                            int c1 = commands.ReadInt();
                            int c2 = commands.ReadInt();
                            int c3 = commands.ReadInt();
                            int c4 = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            canvas.DrawRoundedRect(x0, y0, x1, y1, r1, r2, r3, r4, c1, c2, c3, c4, fillColor);
                            break;
                        }
                    case (int)OpCode.GouraudShadedTriangle: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double v0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            double v1 = commands.ReadDouble();
                            double x2 = commands.ReadDouble();
                            double y2 = commands.ReadDouble();
                            double v2 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            canvas.FillTriangleGradient(x0, y0, v0, x1, y1, v1, x2, y2, v2, color);
                            break;
                        }
                    case (int)OpCode.CommitSuperPixels:
                    // These carry no arguments and the vector canvas needs nothing for them.
                    case (int)OpCode.InitDynamicLayer: {
                            break;
                        }
                    case (int)OpCode.SetSubDrawMode: {
                            canvas.EnableParentFallback();
                            break;
                        }
                    case (int)OpCode.AdjustBrightness: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double brightness = commands.ReadDouble();
                            canvas.RegisterAlphaPaint(colorId, baseColor, brightness);
                            break;
                        }
                    case (int)OpCode.DashLineColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int dashPattern = commands.ReadInt();
                            canvas.RegisterColorPaint(colorId, baseColor, dashPattern);
                            break;
                        }
                    case (int)OpCode.LinearGradientColor:
                    case (int)OpCode.RelativeLinearGradientColor: {
                            // Relative coordinates are fractions of the canvas: on an 800-wide
                            // canvas x = 0.25 becomes 200; absolute ones are multiplied by 1.
                            double scaleX = (op == OpCode.RelativeLinearGradientColor) ? canvas.GetWidth() : 1;
                            double scaleY = (op == OpCode.RelativeLinearGradientColor) ? canvas.GetHeight() : 1;
                            int colorId = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            canvas.RegisterLinearGradient(colorId, x0, y0, x1, y1, colors, periodic);
                            break;
                        }
                    case (int)OpCode.RadialGradientColor: {
                            int colorId = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            canvas.RegisterColorStopPaint(colorId, cx, cy, rx, ry, colors, periodic);
                            break;
                        }
                    case (int)OpCode.AngleGradientColor: {
                            int colorId = commands.ReadInt();
                            double p0 = commands.ReadDouble();
                            double p1 = commands.ReadDouble();
                            double p2 = commands.ReadDouble();
                            double p3 = commands.ReadDouble();
                            double p4 = commands.ReadDouble();
                            double p5 = commands.ReadDouble();
                            int[] colors = commands.ReadIntArray();
                            canvas.RegisterRadialGradient(colorId, p0, p1, p2, p3, p4, p5, colors);
                            break;
                        }
                    case (int)OpCode.TransformedColor:
                    // Both transform kinds reach the same canvas call here; only the bitmap
                    // replays tell them apart.
                    case (int)OpCode.PreciseTransformColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double m0 = commands.ReadDouble();
                            double m1 = commands.ReadDouble();
                            double m2 = commands.ReadDouble();
                            double m3 = commands.ReadDouble();
                            double m4 = commands.ReadDouble();
                            double m5 = commands.ReadDouble();
                            canvas.RegisterMatrixPaint(colorId, baseColor, m0, m1, m2, m3, m4, m5);
                            break;
                        }
                    case (int)OpCode.PatternColor: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int[] pixels = commands.ReadIntArray();
                            canvas.RegisterImagePaint(colorId, pixels, width, height, x, y);
                            break;
                        }
                    case (int)OpCode.PatternColor2: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            string path = commands.ReadString();
                            canvas.RegisterImagePaint(colorId, path, x, y);
                            break;
                        }
                    case (int)OpCode.LightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            canvas.RegisterSweepPaint2(colorId, lighting, baseColor, x0, y0, x1, y1, periodic);
                            break;
                        }
                    case (int)OpCode.LinearLightingColor:
                    case (int)OpCode.RelativeLinearLightingColor: {
                            double scaleX = (op == OpCode.RelativeLinearLightingColor) ? canvas.GetWidth() : 1;
                            double scaleY = (op == OpCode.RelativeLinearLightingColor) ? canvas.GetHeight() : 1;
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            canvas.RegisterSweepPaint(colorId, lighting, baseColor, x0, y0, x1, y1, periodic);
                            break;
                        }
                    case (int)OpCode.RadialLightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            int[] lighting = commands.ReadIntArray();
                            canvas.RegisterTilePaint(colorId, lighting, baseColor, cx, cy, rx, ry);
                            break;
                        }
                    case (int)OpCode.BrushedTextureColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int option = commands.ReadInt();
                            canvas.RegisterSolidPaint(colorId, baseColor, option);
                            break;
                        }
                    case (int)OpCode.ZoneColor: {
                            int colorId = commands.ReadInt();
                            bool vertical = commands.ReadBool();
                            int coordinate = commands.ReadInt();
                            int belowColor = commands.ReadInt();
                            int aboveColor = commands.ReadInt();
                            canvas.RegisterPatternPaint(colorId, vertical, coordinate, belowColor, aboveColor);
                            break;
                        }
                    case (int)OpCode.Text: {
                            // The run list comes from the symbol table by id; a null entry draws
                            // nothing, though its fields are still read.
                            System.Collections.Generic.List<TextRun> runs = (System.Collections.Generic.List<TextRun>)symbols[commands.ReadInt()];
                            int start = commands.ReadInt();
                            int end = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int color = commands.ReadInt();
                            if (runs != null) {
                                canvas.DrawTextRuns(runs, start, end, x, y, color);
                            }
                            break;
                        }
                    case (int)OpCode.Shape: {
                            int color = commands.ReadInt();
                            bool option1 = commands.ReadBool();
                            bool option2 = commands.ReadBool();
                            canvas.pathBuilder.a();

                            // Segments run to the end of the record, each beginning with its type
                            // tag.
                            while (commands.RemainingInRecord() > 0) {
                                ShapeWriter.PathSegmentType type = (ShapeWriter.PathSegmentType)commands.ReadInt();
                                switch (type) {
                                    case ShapeWriter.PathSegmentType.Line2: {
                                            canvas.pathBuilder.a(commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc: {
                                            canvas.pathBuilder.a(commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(),
                                                commands.ReadDouble(), commands.ReadInt());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc2: {
                                            canvas.pathBuilder.a(commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(),
                                                commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    default: {
                                            // An unknown tag cannot be sized, so the rest of the
                                            // record is skipped and noted on the canvas.
                                            canvas.SetDescription(SkipWithMessage("Unknown path type", (int)type, commands));
                                            break;
                                        }
                                }
                            }

                            canvas.pathBuilder.a(canvas, color, option1, option2);
                            break;
                        }
                    case (int)OpCode.DefineSymbol: {
                            int symbol = commands.ReadInt();
                            // Parses the nested recorder now with this canvas as its parent; its
                            // own parseDepth guard gives null if it is already being parsed.
                            symbolCanvases[symbol] = ((DrawRecorder)(symbols[symbol])).RenderWith(canvas);
                            break;
                        }
                    case (int)OpCode.MergeWithScaling: {
                            int symbol = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int mode = commands.ReadInt();
                            // Uses the canvas stored by the matching DefineSymbol; an id with no
                            // earlier definition in this walk makes the dictionary indexer throw
                            // KeyNotFoundException.
                            canvas.UseSymbol(symbolCanvases[symbol], x, y, width, height, mode);
                            break;
                        }
                    case (int)OpCode.MergeWithRotation: {
                            int symbol = commands.ReadInt();
                            double x = commands.ReadDouble();
                            double y = commands.ReadDouble();
                            double angle = commands.ReadDouble();
                            canvas.UseSymbolRotated(symbolCanvases[symbol], x, y, angle);
                            break;
                        }
                    case (int)OpCode.MergeBitMap: {
                            int[] pixels = (int[])(symbols[commands.ReadInt()]);
                            int width = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            canvas.DrawPixels(pixels, width, x, y);
                            break;
                        }
                    case (int)OpCode.LoadStream: {
                            byte[] data = (byte[])(symbols[commands.ReadInt()]);
                            int format = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            canvas.DrawEmbeddedImage(data, format, x, y);
                            break;
                        }
                    default: {
                            // Unknown opcodes are described on the canvas and skipped whole.
                            canvas.SetDescription(SkipWithMessage("Unknown OpCode", (int)op, commands));
                            break;
                        }
                }
                // Fields a case left unread are reported and consumed, keeping readPos aligned for
                // SkipRecord.
                if (commands.RemainingInRecord() > 0) {
                    canvas.SetDescription(SkipWithMessage("Extra bytes following OpCode", (int)op, commands));
                }

                commands.SkipRecord();
            }
            return canvas;
        }

        // Parses the configuration options
        internal void ParseOptions(string config)
        {
            // Starts from an empty table, so options are replaced, not merged; a recorder sharing
            // the table through CopyOptionsFrom loses its options as well.
            options.Clear();
            if (MathUtil.IsNullOrEmpty(config)) {
                return;
            }

            // The whole string is trimmed and lower-cased first, so keys and values are stored in
            // lower case: "BmpScale=2; Debug" yields bmpscale → "2" and debug → "".
            string[] entries = config.Trim().ToLower().Split(new char[] { ';' });
            for (int i = 0; i < entries.Length; ++i) {
                // Splits at the first '=' only, so a value may itself contain '='; blank keys are
                // skipped and a later duplicate key overwrites the earlier one.
                string[] pair = entries[i].Split(new char[] { '=' }, 2);
                string key = pair[0].Trim();
                if (!MathUtil.IsNullOrEmpty(key)) {
                    string value = (pair.Length > 1) ? pair[1].Trim() : "";
                    options[key] = value;
                }
            }
        }

        // Share the configuration options of another recorder
        internal void CopyOptionsFrom(DrawRecorder other)
        {
            // Shares the other recorder's dictionary object instead of copying it; later changes
            // through either recorder show in both.
            options = other.options;
        }

        // Paint the commands in the buffer to a bitmap. The commands are scaled by the
        // "bmpscale" option if it is specified.
        internal int RenderToBitmap(PixelCanvas target, int start)
        {
            // Avoid parse the same command stream multiple times to prevent
            // infinite loop
            if (parseDepth > 0) {
                // Re-entry returns 0 without drawing anything.
                return 0;
            }

            parseDepth++;
            int result;
            // bmpscale is read through FindOption, so a layered or nested recorder uses its base's
            // or parent's value; a missing or unparsable option gives 1. The value stays in
            // bitmapScale for the Scale helpers.
            bitmapScale = GetDoubleOption("bmpscale", 1);
            if (bitmapScale == 1) {
                // The bmpscale parameter is not used, so the scaling is a 1:1 copy.
                result = RenderUnscaled(target, start);
            } else {
                result = RenderScaled(target, start);
            }
            parseDepth--;
            return result;
        }

        // Implements the regular 1:1 scaling (no bmpscale param or
        // bmpscale=1)
        private int RenderUnscaled(PixelCanvas target, int start)
        {
            polyline.Flush();
            commands.CloseRecord();  // close off the frame

            // The 1:1 path sets subSampleCount to 1.
            target.subSampleCount = 1;
            // Starts at the given record position, so a replay can begin at a layer start instead
            // of the first record.
            commands.SeekRecord(start);

            while (commands.HasMoreRecords()) {
                OpCode op = commands.ReadOpCode();
                switch ((int)op) {
                    case (int)OpCode.SetSize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int bgColor = commands.ReadInt();
                            target.m(width, height, bgColor);
                            break;
                        }
                    case (int)OpCode.Resize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            target.h(width, height);
                            break;
                        }
                    case (int)OpCode.AffineTransform: {
                            target.b(commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble());
                            break;
                        }
                    case (int)OpCode.SetClipRect: {
                            int left = commands.ReadInt();
                            int top = commands.ReadInt();
                            int right = commands.ReadInt();
                            int bottom = commands.ReadInt();
                            target.i(left, top, right, bottom);
                            break;
                        }
                    case (int)OpCode.SetBgColor: {
                            int color = commands.ReadInt();
                            target.i(color);
                            break;
                        }
                    case (int)OpCode.SetBgRoundedClip: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            target.b(x0, y0, x1, y1, color);
                            break;
                        }
                    case (int)OpCode.SetBgDropShadow: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            target.c(x0, y0, x1, y1, color);
                            break;
                        }
                    case (int)OpCode.Line: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            target.c(x0, y0, x1, y1, color, width);
                            break;
                        }
                    case (int)OpCode.PolyLine: {
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            double[] coords = commands.ReadDoubleArray();
                            if (coords[0] == coords[2] && coords[1] == coords[3]) {
                                target.k();
                            } else {
                                target.b(coords[0], coords[1], coords[2], coords[3], width);
                            }
                            for (int i = 4; i < coords.Length; i += 2) {
                                target.b(coords[i - 2], coords[i - 1], coords[i], coords[i + 1], color, width);
                            }
                            break;
                        }
                    case (int)OpCode.MultiLine: {
                            int pointCount = 0;
                            int color = 0;
                            int width = 1;
                            double lastX = 0d;
                            double lastY = 0d;
                            while (commands.RemainingInRecord() > 0) {
                                if (commands.ReadInt() == 0) {
                                    color = commands.ReadInt();
                                    width = commands.ReadInt();
                                } else {
                                    double x = commands.ReadDouble();
                                    double y = commands.ReadDouble();
                                    pointCount++;
                                    if (pointCount == 2) {
                                        if (x == lastX && y == lastY) {
                                            target.k();
                                        } else {
                                            target.b(lastX, lastY, x, y, width);
                                        }
                                    } else if (pointCount > 2) {
                                        target.b(lastX, lastY, x, y, color, width);
                                    }
                                    lastX = x;
                                    lastY = y;
                                }
                            }
                            break;
                        }
                    case (int)OpCode.Polygon: {
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            target.a(xs, ys, edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.ExactPolygon: {
                            int color = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            target.a(xs, ys, color);
                            break;
                        }
                    case (int)OpCode.RoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int radius = commands.ReadInt();
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            target.a(x0, y0, x1, y1, radius, radius, radius, radius, edgeColor, edgeColor, edgeColor, edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.MultiRoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int r1 = commands.ReadInt();
                            int r2 = commands.ReadInt();
                            int r3 = commands.ReadInt();
                            int r4 = commands.ReadInt();
                            int c1 = commands.ReadInt();
                            int c2 = commands.ReadInt();
                            int c3 = commands.ReadInt();
                            int c4 = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            target.a(x0, y0, x1, y1, r1, r2, r3, r4, c1, c2, c3, c4, fillColor);
                            break;
                        }
                    case (int)OpCode.GouraudShadedTriangle: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double v0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            double v1 = commands.ReadDouble();
                            double x2 = commands.ReadDouble();
                            double y2 = commands.ReadDouble();
                            double v2 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            target.b(x0, y0, v0, x1, y1, v1, x2, y2, v2, color);
                            break;
                        }
                    case (int)OpCode.CommitSuperPixels: {
                            // The bitmap walks pass CommitSuperPixels to the target; the vector
                            // and document walks skip it.
                            target.ResolveDefaultMode();
                            break;
                        }
                    case (int)OpCode.SetSubDrawMode: {
                            target.Freeze();
                            break;
                        }
                    case (int)OpCode.AdjustBrightness: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double brightness = commands.ReadDouble();
                            target.a(colorId, baseColor, brightness);
                            break;
                        }
                    case (int)OpCode.DashLineColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int dashPattern = commands.ReadInt();
                            target.j(colorId, baseColor, dashPattern);
                            break;
                        }
                    case (int)OpCode.LinearGradientColor:
                    case (int)OpCode.RelativeLinearGradientColor: {
                            // In the bitmap walks relative coordinates are multiplied by
                            // target.j() and target.i().
                            double scaleX = (op == OpCode.RelativeLinearGradientColor) ? target.j() : 1;
                            double scaleY = (op == OpCode.RelativeLinearGradientColor) ? target.i() : 1;
                            int colorId = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            target.a(colorId, x0, y0, x1, y1, colors, periodic);
                            break;
                        }
                    case (int)OpCode.RadialGradientColor: {
                            int colorId = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            target.a(colorId, cx, cy, rx, ry, colors, periodic);
                            break;
                        }
                    case (int)OpCode.AngleGradientColor: {
                            int colorId = commands.ReadInt();
                            double p0 = commands.ReadDouble();
                            double p1 = commands.ReadDouble();
                            double p2 = commands.ReadDouble();
                            double p3 = commands.ReadDouble();
                            double p4 = commands.ReadDouble();
                            double p5 = commands.ReadDouble();
                            int[] colors = commands.ReadIntArray();
                            target.a(colorId, p0, p1, p2, p3, p4, p5, colors);
                            break;
                        }
                    case (int)OpCode.TransformedColor:
                    case (int)OpCode.PreciseTransformColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double m0 = commands.ReadDouble();
                            double m1 = commands.ReadDouble();
                            double m2 = commands.ReadDouble();
                            double m3 = commands.ReadDouble();
                            double m4 = commands.ReadDouble();
                            double m5 = commands.ReadDouble();
                            // Here the two transform kinds go to different target overloads.
                            if (op == OpCode.TransformedColor) {
                                target.b(colorId, baseColor, m0, m1, m2, m3, m4, m5);
                            } else {
                                target.a(colorId, baseColor, m0, m1, m2, m3, m4, m5);
                            }
                            break;
                        }
                    case (int)OpCode.PatternColor: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int[] pixels = commands.ReadIntArray();
                            target.a(colorId, pixels, width, height, x, y);
                            break;
                        }
                    case (int)OpCode.PatternColor2: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            string path = commands.ReadString();
                            target.a(colorId, path, x, y);
                            break;
                        }
                    case (int)OpCode.LightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            target.b(colorId, lighting, baseColor, x0, y0, x1, y1, periodic);
                            break;
                        }
                    case (int)OpCode.LinearLightingColor:
                    case (int)OpCode.RelativeLinearLightingColor: {
                            double scaleX = (op == OpCode.RelativeLinearLightingColor) ? target.j() : 1;
                            double scaleY = (op == OpCode.RelativeLinearLightingColor) ? target.i() : 1;
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            target.a(colorId, lighting, baseColor, x0, y0, x1, y1, periodic);
                            break;
                        }
                    case (int)OpCode.RadialLightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            int[] lighting = commands.ReadIntArray();
                            target.a(colorId, lighting, baseColor, cx, cy, rx, ry);
                            break;
                        }
                    case (int)OpCode.BrushedTextureColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int option = commands.ReadInt();
                            target.i(colorId, baseColor, option);
                            break;
                        }
                    case (int)OpCode.ZoneColor: {
                            int colorId = commands.ReadInt();
                            bool vertical = commands.ReadBool();
                            int coordinate = commands.ReadInt();
                            int belowColor = commands.ReadInt();
                            int aboveColor = commands.ReadInt();
                            target.a(colorId, vertical, coordinate, belowColor, aboveColor);
                            break;
                        }
                    case (int)OpCode.Text: {
                            System.Collections.Generic.List<TextRun> runs = (System.Collections.Generic.List<TextRun>)symbols[commands.ReadInt()];
                            int start2 = commands.ReadInt();
                            int end = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int color = commands.ReadInt();
                            if (runs != null) {
                                target.a(runs, start2, end, x, y, color);
                            }
                            break;
                        }
                    case (int)OpCode.Shape: {
                            int color = commands.ReadInt();
                            bool option1 = commands.ReadBool();
                            bool option2 = commands.ReadBool();
                            target.pathBuilder.a();

                            while (commands.RemainingInRecord() > 0) {
                                ShapeWriter.PathSegmentType type = (ShapeWriter.PathSegmentType)commands.ReadInt();
                                switch (type) {
                                    case ShapeWriter.PathSegmentType.Line2: {
                                            target.pathBuilder.a(commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc: {
                                            // Radii are read as ints and widened to double for
                                            // this overload.
                                            target.pathBuilder.a(commands.ReadDouble(), commands.ReadDouble(), (double)commands.ReadInt(), (double)commands.ReadInt(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(),
                                                commands.ReadDouble(), commands.ReadInt());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc2: {
                                            target.pathBuilder.a(commands.ReadDouble(), commands.ReadDouble(), (double)commands.ReadInt(), (double)commands.ReadInt(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(),
                                                commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    default: {
                                            target.b(SkipWithMessage("Unknown path type", (int)type, commands));
                                            break;
                                        }
                                }
                            }

                            target.pathBuilder.a(target, color, option1, option2);
                            break;
                        }
                    case (int)OpCode.DefineSymbol: {
                            int symbol = commands.ReadInt();
                            DrawRecorder recorder = ((DrawRecorder)(symbols[symbol]));
                            // The child's parentRecorder points here only while
                            // drawArea.PrepareCanvas runs, so option lookups made during that
                            // call, bmpscale among them, reach this recorder's options; the
                            // previous value is restored afterwards.
                            DrawRecorder savedParent = recorder.parentRecorder;
                            recorder.parentRecorder = this;
                            // The bitmap walks keep one prepared canvas per symbol in
                            // target.childCanvases, where the merge records look it up.
                            target.childCanvases[symbol] = recorder.drawArea.PrepareCanvas();
                            recorder.parentRecorder = savedParent;
                            break;
                        }
                    case (int)OpCode.MergeWithScaling: {
                            int symbol = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int mode = commands.ReadInt();
                            target.a(target.childCanvases[symbol], x, y, width, height, mode);
                            break;
                        }
                    case (int)OpCode.MergeWithRotation: {
                            int symbol = commands.ReadInt();
                            double x = commands.ReadDouble();
                            double y = commands.ReadDouble();
                            double angle = commands.ReadDouble();
                            target.b(target.childCanvases[symbol], x, y, angle);
                            break;
                        }
                    case (int)OpCode.MergeBitMap: {
                            int[] pixels = (int[])(symbols[commands.ReadInt()]);
                            int width = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            target.b(pixels, width, x, y, 0);
                            break;
                        }
                    case (int)OpCode.LoadStream: {
                            byte[] data = (byte[])(symbols[commands.ReadInt()]);
                            int format = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            target.b(data, format, x, y);
                            break;
                        }
                    case (int)OpCode.InitDynamicLayer: {
                            // Only the bitmap walks act on InitDynamicLayer.
                            target.h();
                            break;
                        }
                    default: {
                            target.b(SkipWithMessage("Unknown OpCode", (int)op, commands));
                            break;
                        }
                }
                if (commands.RemainingInRecord() > 0) {
                    target.b(SkipWithMessage("Extra bytes following OpCode", (int)op, commands));
                }

                commands.SkipRecord();
            }
            // After the loop recordStart equals the write position, so this is the end of the
            // stream as of this render.
            return commands.GetRecordStart();
        }

        // Scales a coordinate by the "bmpscale" option
        private double Scale(double value)
        {
            return MathUtil.normalized(bitmapScale * value, 0.1);
        }

        // Scales a length by the "bmpscale" option
        private int Scale(int value)
        {
            // Integer values are rounded after scaling, so neighbours can round unevenly: at scale
            // 1.6, 1 becomes 2 but 2 becomes 3.
            return MathUtil.RoundToInt(bitmapScale * value);
        }

        // Scales an array of coordinates by the "bmpscale" option
        private double[] Scale(double[] values)
        {
            // Scales in place and returns the same array; the arrays here come fresh from
            // ReadDoubleArray, so no stored data changes.
            for (int i = 0; i < values.Length; i++) {
                values[i] = Scale(values[i]);
            }
            return values;
        }

        // Implements a modified scaling, as the "bmpscale" is not 1
        private int RenderScaled(PixelCanvas target, int start)
        {
            polyline.Flush();
            commands.CloseRecord();  // close off the frame

            // subSampleCount starts as bitmapScale rounded; above 1 it is replaced by the
            // truncated result of Scale(1d).
            target.subSampleCount = Scale(1);
            if (target.subSampleCount > 1) {
                target.subSampleCount = (int)Scale(1d);
            }
            commands.SeekRecord(start);

            while (commands.HasMoreRecords()) {
                OpCode op = commands.ReadOpCode();
                switch ((int)op) {
                    case (int)OpCode.SetSize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int bgColor = commands.ReadInt();
                            // Frame size, clip rectangles and background geometry are scaled;
                            // colors are passed unscaled throughout this walk.
                            target.m(Scale(width), Scale(height), bgColor);
                            break;
                        }
                    case (int)OpCode.Resize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            target.h(Scale(width), Scale(height));
                            break;
                        }
                    case (int)OpCode.AffineTransform: {
                            // The transform arguments are passed unscaled.
                            target.b(commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble());
                            break;
                        }
                    case (int)OpCode.SetClipRect: {
                            int left = commands.ReadInt();
                            int top = commands.ReadInt();
                            int right = commands.ReadInt();
                            int bottom = commands.ReadInt();
                            target.i(Scale(left), Scale(top), Scale(right), Scale(bottom));
                            break;
                        }
                    case (int)OpCode.SetBgColor: {
                            int color = commands.ReadInt();
                            target.i(color);
                            break;
                        }
                    case (int)OpCode.SetBgRoundedClip: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            target.b(Scale(x0), Scale(y0), Scale(x1), Scale(y1), color);
                            break;
                        }
                    case (int)OpCode.SetBgDropShadow: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            target.c(Scale(x0), Scale(y0), Scale(x1), Scale(y1), color);
                            break;
                        }
                    case (int)OpCode.Line: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            target.c(Scale(x0), Scale(y0), Scale(x1), Scale(y1), color, Scale(width));
                            break;
                        }
                    case (int)OpCode.PolyLine: {
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            double[] coords = commands.ReadDoubleArray();
                            // Coordinates and width are scaled before the zero-length test, so the
                            // test compares scaled values.
                            coords = Scale(coords);
                            width = Scale(width);
                            if (coords[0] == coords[2] && coords[1] == coords[3]) {
                                target.k();
                            } else {
                                target.b(coords[0], coords[1], coords[2], coords[3], width);
                            }
                            for (int i = 4; i < coords.Length; i += 2) {
                                target.b(coords[i - 2], coords[i - 1], coords[i], coords[i + 1], color, width);
                            }
                            break;
                        }
                    case (int)OpCode.MultiLine: {
                            int pointCount = 0;
                            int color = 0;
                            int width = 1;
                            double lastX = 0d;
                            double lastY = 0d;
                            while (commands.RemainingInRecord() > 0) {
                                if (commands.ReadInt() == 0) {
                                    color = commands.ReadInt();
                                    width = commands.ReadInt();
                                } else {
                                    double x = commands.ReadDouble();
                                    double y = commands.ReadDouble();
                                    pointCount++;
                                    if (pointCount == 2) {
                                        // Unlike the PolyLine case, the zero-length test here uses
                                        // unscaled values and scaling happens at each call.
                                        if (x == lastX && y == lastY) {
                                            target.k();
                                        } else {
                                            target.b(Scale(lastX), Scale(lastY), Scale(x), Scale(y), Scale(width));
                                        }
                                    } else if (pointCount > 2) {
                                        target.b(Scale(lastX), Scale(lastY), Scale(x), Scale(y), color, Scale(width));
                                    }
                                    lastX = x;
                                    lastY = y;
                                }
                            }
                            break;
                        }
                    case (int)OpCode.Polygon: {
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            target.a(Scale(xs), Scale(ys), edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.ExactPolygon: {
                            int color = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            target.a(Scale(xs), Scale(ys), color);
                            break;
                        }
                    case (int)OpCode.RoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int radius = commands.ReadInt();
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            target.a(Scale(x0), Scale(y0), Scale(x1), Scale(y1), Scale(radius), Scale(radius),
                                Scale(radius), Scale(radius), edgeColor, edgeColor, edgeColor, edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.MultiRoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int r1 = commands.ReadInt();
                            int r2 = commands.ReadInt();
                            int r3 = commands.ReadInt();
                            int r4 = commands.ReadInt();
                            int c1 = commands.ReadInt();
                            int c2 = commands.ReadInt();
                            int c3 = commands.ReadInt();
                            int c4 = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            target.a(Scale(x0), Scale(y0), Scale(x1), Scale(y1), Scale(r1), Scale(r2),
                                Scale(r3), Scale(r4), c1, c2, c3, c4, fillColor);
                            break;
                        }
                    case (int)OpCode.GouraudShadedTriangle: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double v0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            double v1 = commands.ReadDouble();
                            double x2 = commands.ReadDouble();
                            double y2 = commands.ReadDouble();
                            double v2 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            // Shading values v0, v1 and v2 are not scaled.
                            target.b(Scale(x0), Scale(y0), v0, Scale(x1), Scale(y1), v1, Scale(x2),
                                Scale(y2), v2, color);
                            break;
                        }
                    case (int)OpCode.CommitSuperPixels: {
                            target.ResolveDefaultMode();
                            break;
                        }
                    case (int)OpCode.SetSubDrawMode: {
                            target.Freeze();
                            break;
                        }
                    case (int)OpCode.AdjustBrightness: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double brightness = commands.ReadDouble();
                            target.a(colorId, baseColor, brightness);
                            break;
                        }
                    case (int)OpCode.DashLineColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int dashPattern = commands.ReadInt();
                            // Each of the four bytes is scaled separately and capped at 255, so no
                            // byte spills into its neighbour: 0x00000404 at scale 1.5 becomes
                            // 0x00000606.
                            dashPattern = Math.Min(255, Scale(dashPattern & 0xff)) | (Math.Min(255, Scale((dashPattern >> 8) & 0xff)) << 8) | (Math.Min(255, Scale((dashPattern >> 16) & 0xff)) << 16) | (Math.Min(255, Scale((dashPattern >> 24) & 0xff)) << 24);
                            target.j(colorId, baseColor, dashPattern);
                            break;
                        }
                    case (int)OpCode.LinearGradientColor:
                    case (int)OpCode.RelativeLinearGradientColor: {
                            double scaleX = (op == OpCode.RelativeLinearGradientColor) ? target.j() : 1;
                            double scaleY = (op == OpCode.RelativeLinearGradientColor) ? target.i() : 1;
                            int colorId = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            // Scaled after the relative-to-absolute step, so a relative gradient
                            // gets both.
                            x0 = Scale(x0);
                            y0 = Scale(y0);
                            x1 = Scale(x1);
                            y1 = Scale(y1);
                            target.a(colorId, x0, y0, x1, y1, colors, periodic);
                            break;
                        }
                    case (int)OpCode.RadialGradientColor: {
                            int colorId = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            target.a(colorId, Scale(cx), Scale(cy), Scale(rx), Scale(ry), colors, periodic);
                            break;
                        }
                    case (int)OpCode.AngleGradientColor: {
                            int colorId = commands.ReadInt();
                            double p0 = commands.ReadDouble();
                            double p1 = commands.ReadDouble();
                            double p2 = commands.ReadDouble();
                            double p3 = commands.ReadDouble();
                            double p4 = commands.ReadDouble();
                            double p5 = commands.ReadDouble();
                            int[] colors = commands.ReadIntArray();
                            // Only p0, p1, p4 and p5 are scaled; p2 and p3 pass through.
                            target.a(colorId, Scale(p0), Scale(p1), p2, p3, Scale(p4), Scale(p5), colors);
                            break;
                        }
                    case (int)OpCode.TransformedColor:
                    case (int)OpCode.PreciseTransformColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double m0 = commands.ReadDouble();
                            double m1 = commands.ReadDouble();
                            double m2 = commands.ReadDouble();
                            double m3 = commands.ReadDouble();
                            double m4 = commands.ReadDouble();
                            double m5 = commands.ReadDouble();
                            // Only m2 and m5 are scaled; m0, m1, m3 and m4 pass through.
                            m2 = Scale(m2);
                            m5 = Scale(m5);
                            if (op == OpCode.TransformedColor) {
                                target.b(colorId, baseColor, m0, m1, m2, m3, m4, m5);
                            } else {
                                target.a(colorId, baseColor, m0, m1, m2, m3, m4, m5);
                            }
                            break;
                        }
                    case (int)OpCode.PatternColor: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int[] pixels = commands.ReadIntArray();
                            // Pattern sizes are scaled, kept at 1 or more, and the pixels replaced
                            // through PixelCanvas.a when either size changes.
                            if (bitmapScale != 1) {
                                int newWidth = Math.Max(1, Scale(width));
                                int newHeight = Math.Max(1, Scale(height));
                                if (newWidth != width || newHeight != height) {
                                    // Resize the pattern image to the desired width and height.
                                    pixels = PixelCanvas.a(pixels, width, newWidth, newHeight);
                                    width = newWidth;
                                    height = newHeight;
                                }
                            }
                            target.a(colorId, pixels, width, height, Scale(x), Scale(y));
                            break;
                        }
                    case (int)OpCode.PatternColor2: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            string path = commands.ReadString();
                            if (bitmapScale != 1) {
                                // With scaling, the image is loaded into a draw area from
                                // drawArea.CreateRotatedArea(1, 1) and the prepared canvas's
                                // values are passed in place of the path; at scale 1 the path is
                                // passed as is.
                                DrawArea area = drawArea.CreateRotatedArea(1, 1);
                                area.load(path);

                                PixelCanvas image = area.PrepareCanvas();
                                target.a(colorId, image.m(), image.j(), image.i(), Scale(x), Scale(y));
                            } else {
                                target.a(colorId, path, Scale(x), Scale(y));
                            }
                            break;
                        }
                    case (int)OpCode.LightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            target.b(colorId, lighting, baseColor, Scale(x0), Scale(y0), Scale(x1), Scale(y1), periodic);
                            break;
                        }
                    case (int)OpCode.LinearLightingColor:
                    case (int)OpCode.RelativeLinearLightingColor: {
                            double scaleX = (op == OpCode.RelativeLinearLightingColor) ? target.j() : 1;
                            double scaleY = (op == OpCode.RelativeLinearLightingColor) ? target.i() : 1;
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            target.a(colorId, lighting, baseColor, Scale(x0), Scale(y0), Scale(x1), Scale(y1), periodic);
                            break;
                        }
                    case (int)OpCode.RadialLightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            int[] lighting = commands.ReadIntArray();
                            target.a(colorId, lighting, baseColor, Scale(cx), Scale(cy), Scale(rx), Scale(ry));
                            break;
                        }
                    case (int)OpCode.BrushedTextureColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int option = commands.ReadInt();
                            target.i(colorId, baseColor, option);
                            break;
                        }
                    case (int)OpCode.ZoneColor: {
                            int colorId = commands.ReadInt();
                            bool vertical = commands.ReadBool();
                            int coordinate = commands.ReadInt();
                            int belowColor = commands.ReadInt();
                            int aboveColor = commands.ReadInt();
                            // The zone boundary is scaled; its colors are not.
                            target.a(colorId, vertical, Scale(coordinate), belowColor, aboveColor);
                            break;
                        }
                    case (int)OpCode.Text: {
                            System.Collections.Generic.List<TextRun> runs = (System.Collections.Generic.List<TextRun>)symbols[commands.ReadInt()];
                            int first = commands.ReadInt();
                            int end = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int color = commands.ReadInt();
                            // A null run list reads all fields and draws nothing.
                            if (runs == null) {
                                break;
                            }
                            if (bitmapScale != 1) {
                                // Works on a new list so the stored run list keeps its unscaled
                                // runs; entries outside first..end are shared unchanged.
                                runs = new System.Collections.Generic.List<TextRun>(runs);
                                x = Scale(x);
                                y = Scale(y);
                                FontNode lastFont = null;
                                FontNode scaledFont = null;
                                for (int i = first; i < end; i++) {
                                    TextRun run = runs[i];
                                    // Consecutive runs with the same Font object reuse the last
                                    // scaled font instead of opening another.
                                    if (!ReferenceEquals(lastFont, run.Font)) {
                                        lastFont = run.Font;
                                        // A run without a font or current glyph gets a null scaled
                                        // font.
                                        if (lastFont == null || run.CurrentGlyph == null) {
                                            scaledFont = null;
                                        } else {
                                            System.Drawing.Font font = run.CurrentGlyph.FontFace;
                                            // Rebuilds the face name from the family name in
                                            // language 1033 plus " Bold" and " Italic" suffixes,
                                            // for FontLoader.openFont.
                                            string fontName = font.FontFamily.GetName(1033) + (font.Bold ? " Bold" : "") + (font.Italic ? " Italic" : "");
                                            // The size is multiplied by 72/96 before scaling, so
                                            // 16 becomes 12, and the result is held at 1 or more.
                                            double fontSize = Math.Max(1d, Scale(font.Size * 72d / 96d));
                                            scaledFont = FontLoader.openFont(fontName, 0, fontSize, fontSize);
                                        }
                                    }
                                    // PaddingTop, Offset, Limit and the run's bounds are scaled;
                                    // Text, FontSize, PaddingLeft and PaddingRight are copied as
                                    // they are.
                                    TextRun scaledRun = new TextRun(run.Text, scaledFont, run.FontSize, run.PaddingLeft, run.PaddingRight, Scale(run.PaddingTop), Scale(run.Offset), Scale(run.Limit));
                                    scaledRun.X = Scale(run.X);
                                    scaledRun.Y = Scale(run.Y);
                                    scaledRun.Right = Scale(run.Right);
                                    scaledRun.Bottom = Scale(run.Bottom);
                                    runs[i] = scaledRun;
                                }
                            }
                            target.a(runs, first, end, x, y, color);
                            break;
                        }
                    case (int)OpCode.Shape: {
                            int color = commands.ReadInt();
                            bool option1 = commands.ReadBool();
                            bool option2 = commands.ReadBool();
                            target.pathBuilder.a();

                            while (commands.RemainingInRecord() > 0) {
                                ShapeWriter.PathSegmentType type = (ShapeWriter.PathSegmentType)commands.ReadInt();
                                switch (type) {
                                    case ShapeWriter.PathSegmentType.Line2: {
                                            target.pathBuilder.a(Scale(commands.ReadDouble()), Scale(commands.ReadDouble()), Scale(commands.ReadDouble()), Scale(commands.ReadDouble()),
                                                commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc: {
                                            // For Arc all four trailing doubles are scaled along
                                            // with the center and radii.
                                            target.pathBuilder.a(Scale(commands.ReadDouble()), Scale(commands.ReadDouble()), Scale((double)commands.ReadInt()), Scale((double)commands.ReadInt()),
                                                Scale(commands.ReadDouble()), Scale(commands.ReadDouble()), Scale(commands.ReadDouble()), Scale(commands.ReadDouble()),
                                                commands.ReadInt());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc2: {
                                            // For Arc2 the two doubles after the radii pass
                                            // unscaled; the remaining four are scaled.
                                            target.pathBuilder.a(Scale(commands.ReadDouble()), Scale(commands.ReadDouble()), Scale((double)commands.ReadInt()), Scale((double)commands.ReadInt()),
                                                commands.ReadDouble(), commands.ReadDouble(), Scale(commands.ReadDouble()), Scale(commands.ReadDouble()),
                                                Scale(commands.ReadDouble()), Scale(commands.ReadDouble()), commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    default: {
                                            target.b(SkipWithMessage("Unknown path type", (int)type, commands));
                                            break;
                                        }
                                }
                            }

                            target.pathBuilder.a(target, color, option1, option2);
                            break;
                        }
                    case (int)OpCode.DefineSymbol: {
                            int symbol = commands.ReadInt();
                            DrawRecorder recorder = ((DrawRecorder)(symbols[symbol]));
                            DrawRecorder savedParent = recorder.parentRecorder;
                            recorder.parentRecorder = this;
                            target.childCanvases[symbol] = recorder.drawArea.PrepareCanvas();
                            recorder.parentRecorder = savedParent;
                            break;
                        }
                    case (int)OpCode.MergeWithScaling: {
                            int symbol = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int mode = commands.ReadInt();
                            if (bitmapScale != 1) {
                                int scaledX = Scale(x);
                                // Scales both edges and takes the difference, so blocks that
                                // touched before scaling still touch: at scale 1.6 a block at x 1,
                                // width 1 maps to 2..3, and one at x 2 starts at 3.
                                width = Scale(x + width) - scaledX;
                                int scaledY = Scale(y);
                                height = Scale(y + height) - scaledY;
                                x = scaledX;
                                y = scaledY;
                            }
                            target.a(target.childCanvases[symbol], x, y, width, height, mode);
                            break;
                        }
                    case (int)OpCode.MergeWithRotation: {
                            int symbol = commands.ReadInt();
                            double x = commands.ReadDouble();
                            double y = commands.ReadDouble();
                            double angle = commands.ReadDouble();
                            target.b(target.childCanvases[symbol], Scale(x), Scale(y), angle);
                            break;
                        }
                    case (int)OpCode.MergeBitMap: {
                            int[] pixels = (int[])(symbols[commands.ReadInt()]);
                            int width = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            if (bitmapScale != 1) {
                                // Height is derived from the pixel count, so the array must hold
                                // whole rows of width pixels.
                                int height = (pixels.Length / width);
                                int newWidth = Math.Max(1, Scale(width));
                                int newHeight = Math.Max(1, Scale(height));
                                if ((newWidth != width) || (newHeight != height)) {
                                    pixels = PixelCanvas.a(pixels, width, newWidth, newHeight);
                                    // Only width is updated; the call below takes the row width
                                    // and no height.
                                    width = newWidth;
                                }
                            }
                            target.b(pixels, width, Scale(x), Scale(y), 0);
                            break;
                        }
                    case (int)OpCode.LoadStream: {
                            byte[] data = (byte[])(symbols[commands.ReadInt()]);
                            int format = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            target.b(data, format, Scale(x), Scale(y));
                            break;
                        }
                    case (int)OpCode.InitDynamicLayer: {
                            target.h();
                            break;
                        }
                    default: {
                            target.b(SkipWithMessage("Unknown OpCode", (int)op, commands));
                            break;
                        }
                }
                if (commands.RemainingInRecord() > 0) {
                    target.b(SkipWithMessage("Extra bytes following OpCode", (int)op, commands));
                }

                commands.SkipRecord();
            }
            return commands.GetRecordStart();
        }

        //
        // Dynamic layer at the end of the command stream.
        //

        // Start of dynamic layer
        internal int BeginLayer()
        {
            // The layer starts at the current write position; the BeginRecord below writes the
            // previous record's length, so truncating back here later leaves a complete stream.
            layerStart = commands.GetWritePos();
            // Symbols added from now on belong to the layer.
            layerSymbolCount = symbolIds.Count;
            // Uses commands directly, bypassing BeginCommand, so a buffered polyline is not
            // flushed at this point.
            commands.BeginRecord(OpCode.InitDynamicLayer);
            return layerStart;
        }

        // End of dynamic layer
        internal int EndLayer(PixelCanvas target)
        {
            // With no open layer nothing changes and 0 is returned.
            if (layerStart < 0) {
                return 0;
            }

            // Child canvases are removed from the target only when target.l() returns true; a null
            // target leaves them.
            bool clearChildren = ((target != null) && target.l());
            // Drops every record written since BeginLayer, the InitDynamicLayer marker included.
            commands.Truncate(layerStart);

            // Remove any new symbols after the BeginLayer call
            if (symbolIds.Count > layerSymbolCount) {
                // Walks the layer's symbol ids from newest to oldest, removing each from the
                // symbol table.
                for (int i = symbolIds.Count - 1; i >= layerSymbolCount; --i) {
                    int id = symbolIds[i];
                    symbols.Remove(id);
                    if (clearChildren) {
                        target.childCanvases.Remove(id);
                    }
                }
                symbolIds.RemoveRange(layerSymbolCount, symbolIds.Count - layerSymbolCount);
            }

            // Returns the old layer start and closes the layer; a second EndLayer then returns 0.
            int result = layerStart;
            layerStart = -1;
            return result;
        }

        //
        // Get a resolved configuration variable
        //
        // name - config name
        // return - config value
        //
        private System.Collections.Generic.Dictionary<string, string> options = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Base recorder first, then parent, then the own table, so only a recorder with neither
        /// reads its own options; a missing name gives null.
        /// </summary>
        internal string FindOption(string name)
        {
            // If it is a dynamic layer, get it from main layer
            if (baseRecorder != null) {
                return baseRecorder.FindOption(name);
            }

            // If it is a child layer, get it from the parent
            if (parentRecorder != null) {
                return parentRecorder.FindOption(name);
            }
            return MathUtil.lookupValue(options, name, null);
        }

        //
        // Get a configuration variable
        //
        // name - config name
        // defaultValue - default value
        // return - config value
        //
        private double bitmapScale = 1;
        /// <summary>
        /// Parses with the invariant culture and float styles, so "1.5" reads the same under any
        /// current culture; empty or unparsable text gives defaultValue.
        /// </summary>
        internal double GetDoubleOption(string name, double defaultValue)
        {
            string text = FindOption(name);
            double value;
            return (!MathUtil.IsNullOrEmpty(text) && System.Double.TryParse(text,
                System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo,
                out value)) ? value : defaultValue;
        }

        internal double GetPositiveOption(string name, double defaultValue)
        {
            // Zero, negative values and NaN also fall back to defaultValue.
            double value = GetDoubleOption(name, defaultValue);
            return (value > 0) ? value : defaultValue;
        }

        // Render the command stream to a document output stream
        internal void SerializeTo(System.IO.Stream output)
        {
            // A null result means this recorder was already being serialized, and nothing is
            // written.
            PdfCanvas canvas = GetSerializer(null);
            if (canvas != null) {
                canvas.WriteDocument(output);
            }
        }

        // Parse and execute this command stream with a document target
        internal PdfCanvas GetSerializer(PdfCanvas parent)
        {
            // Avoid parse the same command stream multiple times to prevent infinite loop
            if (parseDepth > 0) {
                // Same re-entry guard as RenderWith, returning null for a recorder already being
                // serialized.
                return null;
            }

            parseDepth++;
            PdfCanvas canvas = ParseInto(parent);
            parseDepth--;
            return canvas;
        }

        // Parse and execute this command stream with a document target
        private PdfCanvas ParseInto(PdfCanvas parent)
        {
            // Same preparation and record walk as the vector ParseInto; only the canvas calls
            // differ.
            polyline.Flush();
            commands.CloseRecord();  // close off the stream

            PdfCanvas canvas = new PdfCanvas(this, parent);
            System.Collections.Generic.Dictionary<int, PdfCanvas> symbolCanvases = new System.Collections.Generic.Dictionary<int, PdfCanvas>();

            commands.SeekRecord(0);

            while (commands.HasMoreRecords()) {
                OpCode op = commands.ReadOpCode();
                switch ((int)op) {
                    case (int)OpCode.SetSize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int bgColor = commands.ReadInt();
                            canvas.ResetPage(width, height, bgColor);
                            break;
                        }
                    case (int)OpCode.Resize: {
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            canvas.DrawScaledImage(width, height);
                            break;
                        }
                    case (int)OpCode.AffineTransform: {
                            canvas.DrawTransformedImage(commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble());
                            break;
                        }
                    case (int)OpCode.SetClipRect: {
                            int left = commands.ReadInt();
                            int top = commands.ReadInt();
                            int right = commands.ReadInt();
                            int bottom = commands.ReadInt();
                            canvas.ClipRect(left, top, right, bottom);
                            break;
                        }
                    case (int)OpCode.SetBgColor: {
                            int color = commands.ReadInt();
                            canvas.ResetPageWithBackground(color);
                            break;
                        }
                    case (int)OpCode.SetBgRoundedClip: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            canvas.ClipRectWithState(x0, y0, x1, y1, color);
                            break;
                        }
                    case (int)OpCode.SetBgDropShadow: {
                            int x0 = commands.ReadInt();
                            int y0 = commands.ReadInt();
                            int x1 = commands.ReadInt();
                            int y1 = commands.ReadInt();
                            int color = commands.ReadInt();
                            canvas.DrawBorder(x0, y0, x1, y1, color);
                            break;
                        }
                    case (int)OpCode.Line: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            canvas.DrawLine(x0, y0, x1, y1, color, width);
                            break;
                        }
                    case (int)OpCode.PolyLine: {
                            int color = commands.ReadInt();
                            int width = commands.ReadInt();
                            double[] coords = commands.ReadDoubleArray();
                            if (coords[0] == coords[2] && coords[1] == coords[3]) {
                                // Zero-length opening segment from ExtendPolyline; handled as in
                                // the vector walk.
                                canvas.EmptyReset();
                            } else {
                                canvas.DrawEmptyLine(coords[0], coords[1], coords[2], coords[3], width);
                            }
                            for (int i = 4; i < coords.Length; i += 2) {
                                canvas.AddPolylinePoint(coords[i - 2], coords[i - 1], coords[i], coords[i + 1], color, width);
                            }
                            break;
                        }
                    case (int)OpCode.MultiLine: {
                            int pointCount = 0;
                            int color = 0;
                            int width = 1;
                            double lastX = 0d;
                            double lastY = 0d;
                            while (commands.RemainingInRecord() > 0) {
                                if (commands.ReadInt() == 0) {
                                    color = commands.ReadInt();
                                    width = commands.ReadInt();
                                } else {
                                    double x = commands.ReadDouble();
                                    double y = commands.ReadDouble();
                                    pointCount++;
                                    if (pointCount == 2) {
                                        if (x == lastX && y == lastY) {
                                            canvas.EmptyReset();
                                        } else {
                                            canvas.DrawEmptyLine(lastX, lastY, x, y, width);
                                        }
                                    } else if (pointCount > 2) {
                                        canvas.AddPolylinePoint(lastX, lastY, x, y, color, width);
                                    }
                                    lastX = x;
                                    lastY = y;
                                }
                            }
                            break;
                        }
                    case (int)OpCode.Polygon: {
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            canvas.FillPolygon(xs, ys, edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.ExactPolygon: {
                            int color = commands.ReadInt();
                            double[] xs = commands.ReadDoubleArray();
                            double[] ys = commands.ReadDoubleArray();
                            canvas.FillPolygon(xs, ys, Chart.Transparent, color);
                            break;
                        }
                    case (int)OpCode.RoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int radius = commands.ReadInt();
                            int edgeColor = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            canvas.DrawRectBorder(x0, y0, x1, y1, radius, radius, radius, radius, edgeColor, edgeColor, edgeColor, edgeColor, fillColor);
                            break;
                        }
                    case (int)OpCode.MultiRoundedRect: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            int r1 = commands.ReadInt();
                            int r2 = commands.ReadInt();
                            int r3 = commands.ReadInt();
                            int r4 = commands.ReadInt();
                            int c1 = commands.ReadInt();
                            int c2 = commands.ReadInt();
                            int c3 = commands.ReadInt();
                            int c4 = commands.ReadInt();
                            int fillColor = commands.ReadInt();
                            canvas.DrawRectBorder(x0, y0, x1, y1, r1, r2, r3, r4, c1, c2, c3, c4, fillColor);
                            break;
                        }
                    case (int)OpCode.GouraudShadedTriangle: {
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double v0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            double v1 = commands.ReadDouble();
                            double x2 = commands.ReadDouble();
                            double y2 = commands.ReadDouble();
                            double v2 = commands.ReadDouble();
                            int color = commands.ReadInt();
                            canvas.DrawTriangle(x0, y0, v0, x1, y1, v1, x2, y2, v2, color);
                            break;
                        }
                    case (int)OpCode.CommitSuperPixels:
                    // No arguments and nothing for the document canvas to do.
                    case (int)OpCode.InitDynamicLayer: {
                            break;
                        }
                    case (int)OpCode.SetSubDrawMode: {
                            canvas.Seal();
                            break;
                        }
                    case (int)OpCode.AdjustBrightness: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double brightness = commands.ReadDouble();
                            canvas.AddSolidPattern(colorId, baseColor, brightness);
                            break;
                        }
                    case (int)OpCode.DashLineColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int dashPattern = commands.ReadInt();
                            canvas.AddSolidPatternWithMask(colorId, baseColor, dashPattern);
                            break;
                        }
                    case (int)OpCode.LinearGradientColor:
                    case (int)OpCode.RelativeLinearGradientColor: {
                            double scaleX = (op == OpCode.RelativeLinearGradientColor) ? canvas.GetWidth() : 1;
                            double scaleY = (op == OpCode.RelativeLinearGradientColor) ? canvas.GetHeight() : 1;
                            int colorId = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            canvas.AddAxialGradientPattern(colorId, x0, y0, x1, y1, colors, periodic);
                            break;
                        }
                    case (int)OpCode.RadialGradientColor: {
                            int colorId = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            bool periodic = commands.ReadBool();
                            int[] colors = commands.ReadIntArray();
                            canvas.AddTilePattern(colorId, cx, cy, rx, ry, colors, periodic);
                            break;
                        }
                    case (int)OpCode.AngleGradientColor: {
                            int colorId = commands.ReadInt();
                            double p0 = commands.ReadDouble();
                            double p1 = commands.ReadDouble();
                            double p2 = commands.ReadDouble();
                            double p3 = commands.ReadDouble();
                            double p4 = commands.ReadDouble();
                            double p5 = commands.ReadDouble();
                            int[] colors = commands.ReadIntArray();
                            canvas.AddRadialPatternInt(colorId, p0, p1, p2, p3, p4, p5, colors);
                            break;
                        }
                    case (int)OpCode.TransformedColor:
                    case (int)OpCode.PreciseTransformColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double m0 = commands.ReadDouble();
                            double m1 = commands.ReadDouble();
                            double m2 = commands.ReadDouble();
                            double m3 = commands.ReadDouble();
                            double m4 = commands.ReadDouble();
                            double m5 = commands.ReadDouble();
                            canvas.AddTransformPattern(colorId, baseColor, m0, m1, m2, m3, m4, m5);
                            break;
                        }
                    case (int)OpCode.PatternColor: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int[] pixels = commands.ReadIntArray();
                            canvas.AddStopPattern(colorId, pixels, width, height, x, y);
                            break;
                        }
                    case (int)OpCode.PatternColor2: {
                            int colorId = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            string path = commands.ReadString();
                            canvas.AddTextPattern(colorId, path, x, y);
                            break;
                        }
                    case (int)OpCode.LightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble();
                            double y0 = commands.ReadDouble();
                            double x1 = commands.ReadDouble();
                            double y1 = commands.ReadDouble();
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            canvas.AddAngledGradientPattern(colorId, lighting, baseColor, x0, y0, x1, y1, periodic);
                            break;
                        }
                    case (int)OpCode.LinearLightingColor:
                    case (int)OpCode.RelativeLinearLightingColor: {
                            double scaleX = (op == OpCode.RelativeLinearLightingColor) ? canvas.GetWidth() : 1;
                            double scaleY = (op == OpCode.RelativeLinearLightingColor) ? canvas.GetHeight() : 1;
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            double x0 = commands.ReadDouble() * scaleX;
                            double y0 = commands.ReadDouble() * scaleY;
                            double x1 = commands.ReadDouble() * scaleX;
                            double y1 = commands.ReadDouble() * scaleY;
                            bool periodic = commands.ReadBool();
                            int[] lighting = commands.ReadIntArray();
                            canvas.AddLinearGradientPattern(colorId, lighting, baseColor, x0, y0, x1, y1, periodic);
                            break;
                        }
                    case (int)OpCode.RadialLightingColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int cx = commands.ReadInt();
                            int cy = commands.ReadInt();
                            int rx = commands.ReadInt();
                            int ry = commands.ReadInt();
                            int[] lighting = commands.ReadIntArray();
                            canvas.AddRadialStopPattern(colorId, lighting, baseColor, cx, cy, rx, ry);
                            break;
                        }
                    case (int)OpCode.BrushedTextureColor: {
                            int colorId = commands.ReadInt();
                            int baseColor = commands.ReadInt();
                            int option = commands.ReadInt();
                            canvas.AddOpacityPattern(colorId, baseColor, option);
                            break;
                        }
                    case (int)OpCode.ZoneColor: {
                            int colorId = commands.ReadInt();
                            bool vertical = commands.ReadBool();
                            int coordinate = commands.ReadInt();
                            int belowColor = commands.ReadInt();
                            int aboveColor = commands.ReadInt();
                            canvas.AddClipPattern(colorId, vertical, coordinate, belowColor, aboveColor);
                            break;
                        }
                    case (int)OpCode.Text: {
                            System.Collections.Generic.List<TextRun> runs = (System.Collections.Generic.List<TextRun>)symbols[commands.ReadInt()];
                            int start = commands.ReadInt();
                            int end = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int color = commands.ReadInt();
                            if (runs != null) {
                                canvas.DrawTextRuns(runs, start, end, x, y, color);
                            }
                            break;
                        }
                    case (int)OpCode.Shape: {
                            int color = commands.ReadInt();
                            bool option1 = commands.ReadBool();
                            bool option2 = commands.ReadBool();
                            // The shape is built on canvas.CurrentPath, cleared first and drawn
                            // once every segment has been read.
                            canvas.CurrentPath.Clear();

                            while (commands.RemainingInRecord() > 0) {
                                ShapeWriter.PathSegmentType type = (ShapeWriter.PathSegmentType)commands.ReadInt();
                                switch (type) {
                                    case ShapeWriter.PathSegmentType.Line2: {
                                            canvas.CurrentPath.AddLineSegment(commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc: {
                                            canvas.CurrentPath.AddCurveSegment(commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(),
                                                commands.ReadDouble(), commands.ReadInt());
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc2: {
                                            canvas.CurrentPath.AddArcSegment(commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadInt(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(),
                                                commands.ReadDouble(), commands.ReadDouble(), commands.ReadDouble(), commands.ReadInt(), commands.ReadBool());
                                            break;
                                        }
                                    default: {
                                            canvas.EmptyHook(SkipWithMessage("Unknown path type", (int)type, commands));
                                            break;
                                        }
                                }
                            }

                            canvas.CurrentPath.DrawPath(canvas, color, option1, option2);
                            break;
                        }
                    case (int)OpCode.DefineSymbol: {
                            int symbol = commands.ReadInt();
                            // Nested symbols are serialized with this canvas as parent; re-entry
                            // yields null as in the vector walk.
                            symbolCanvases[symbol] = ((DrawRecorder)(symbols[symbol])).GetSerializer(canvas);
                            break;
                        }
                    case (int)OpCode.MergeWithScaling: {
                            int symbol = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            int width = commands.ReadInt();
                            int height = commands.ReadInt();
                            int mode = commands.ReadInt();
                            canvas.DrawCanvas(symbolCanvases[symbol], x, y, width, height, mode);
                            break;
                        }
                    case (int)OpCode.MergeWithRotation: {
                            int symbol = commands.ReadInt();
                            double x = commands.ReadDouble();
                            double y = commands.ReadDouble();
                            double angle = commands.ReadDouble();
                            canvas.DrawCanvasRotated(symbolCanvases[symbol], x, y, angle);
                            break;
                        }
                    case (int)OpCode.MergeBitMap: {
                            int[] pixels = (int[])(symbols[commands.ReadInt()]);
                            int width = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            canvas.DrawPixelImage(pixels, width, x, y);
                            break;
                        }
                    case (int)OpCode.LoadStream: {
                            byte[] data = (byte[])(symbols[commands.ReadInt()]);
                            int format = commands.ReadInt();
                            int x = commands.ReadInt();
                            int y = commands.ReadInt();
                            canvas.DrawImageBytes(data, format, x, y);
                            break;
                        }
                    default: {
                            canvas.EmptyHook(SkipWithMessage("Unknown OpCode", (int)op, commands));
                            break;
                        }
                }
                if (commands.RemainingInRecord() > 0) {
                    canvas.EmptyHook(SkipWithMessage("Extra bytes following OpCode", (int)op, commands));
                }

                commands.SkipRecord();
            }

            return canvas;
        }

        // Write out the commands with command names and arguments as text.
        internal void DumpToStream(System.IO.Stream output)
        {
            // Guarded like the replays so a symbol cycle cannot recurse forever.
            if (parseDepth > 0) {
                return;
            }

            parseDepth++;
            WriteCommands(output);
            parseDepth--;
        }

        private void WriteCommands(System.IO.Stream output)
        {
            polyline.Flush();
            commands.CloseRecord();  // close off the stream
            // UTF-8 without a byte-order mark and a 64 KB buffer; it is flushed before nested
            // dumps and at the end so everything reaches output in order.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(output, new System.Text.UTF8Encoding(false), 64*1024);

            commands.SeekRecord(0);

            while (commands.HasMoreRecords()) {
                OpCode op = commands.ReadOpCode();
                // Each record prints as Name(args) on its own line, named by Enum.GetName; a value
                // with no enum member prints an empty name.
                writer.Write(Enum.GetName(typeof(OpCode), op));
                writer.Write('(');

                string format = null;
                switch ((int)op) {
                    case (int)OpCode.SetSize: {
                            format = "iix";
                            break;
                        }
                    case (int)OpCode.Resize: {
                            format = "ii";
                            break;
                        }
                    case (int)OpCode.AffineTransform: {
                            format = "ddddddxid";
                            break;
                        }
                    case (int)OpCode.SetClipRect: {
                            format = "iiii";
                            break;
                        }
                    case (int)OpCode.SetBgColor: {
                            format = "x";
                            break;
                        }
                    case (int)OpCode.SetBgRoundedClip:
                    case (int)OpCode.SetBgDropShadow: {
                            format = "iiiix";
                            break;
                        }
                    case (int)OpCode.Line: {
                            format = "ddddxi";
                            break;
                        }
                    case (int)OpCode.PolyLine: {
                            format = "xiD";
                            break;
                        }
                    case (int)OpCode.MultiLine: {
                            // MultiLine prints each entry as "style, color, width" or "coor, x,
                            // y", separated by commas.
                            bool first = true;
                            while (commands.RemainingInRecord() > 0) {
                                if (!first) {
                                    writer.Write(", ");
                                }
                                if (commands.ReadInt() == 0) {
                                    writer.Write("style, ");
                                    WriteArgs(writer, commands, "xi");
                                } else {
                                    writer.Write("coor, ");
                                    WriteArgs(writer, commands, "dd");
                                }
                                first = false;
                            }
                            break;
                        }
                    case (int)OpCode.Polygon: {
                            format = "xxDD";
                            break;
                        }
                    case (int)OpCode.ExactPolygon: {
                            format = "xDD";
                            break;
                        }
                    case (int)OpCode.RoundedRect: {
                            format = "ddddixx";
                            break;
                        }
                    case (int)OpCode.MultiRoundedRect: {
                            format = "ddddiiiixxxxx";
                            break;
                        }
                    case (int)OpCode.GouraudShadedTriangle: {
                            format = "dddddddddx";
                            break;
                        }
                    case (int)OpCode.SetSubDrawMode:
                    case (int)OpCode.CommitSuperPixels: {
                            format = "";
                            break;
                        }
                    case (int)OpCode.AdjustBrightness: {
                            format = "xxd";
                            break;
                        }
                    case (int)OpCode.DashLineColor: {
                            format = "xxi";
                            break;
                        }
                    case (int)OpCode.LinearGradientColor:
                    case (int)OpCode.RelativeLinearGradientColor: {
                            format = "xddddbX";
                            break;
                        }
                    case (int)OpCode.RadialGradientColor: {
                            format = "xiiiibX";
                            break;
                        }
                    case (int)OpCode.AngleGradientColor: {
                            format = "xddddddX";
                            break;
                        }
                    case (int)OpCode.TransformedColor:
                    case (int)OpCode.PreciseTransformColor: {
                            format = "xxdddddd";
                            break;
                        }
                    case (int)OpCode.PatternColor: {
                            format = "xiiiiX";
                            break;
                        }
                    case (int)OpCode.PatternColor2: {
                            format = "xiis";
                            break;
                        }
                    case (int)OpCode.LightingColor:
                    case (int)OpCode.LinearLightingColor:
                    case (int)OpCode.RelativeLinearLightingColor: {
                            format = "xxddddbI";
                            break;
                        }
                    case (int)OpCode.RadialLightingColor: {
                            format = "xxiiiiI";
                            break;
                        }
                    case (int)OpCode.BrushedTextureColor: {
                            format = "xxi";
                            break;
                        }
                    case (int)OpCode.ZoneColor: {
                            format = "xbixx";
                            break;
                        }
                    case (int)OpCode.Text: {
                            // Prints the joined text of runs start..end, then start and end, then
                            // x, y and the color.
                            System.Collections.Generic.List<TextRun> runs = symbols[commands.ReadInt()] as System.Collections.Generic.List<TextRun>;
                            int start = commands.ReadInt();
                            int end = commands.ReadInt();
                            System.Text.StringBuilder text = new System.Text.StringBuilder();
                            for (int i = start; i < end; i++) {
                                text.Append(runs[i].Text);
                            }
                            WriteQuoted(writer, text.ToString());
                            writer.Write(", ");
                            writer.Write(start);
                            writer.Write(", ");
                            writer.Write(end);
                            writer.Write(", ");
                            WriteArgs(writer, commands, "iix");
                            break;
                        }
                    case (int)OpCode.Shape: {
                            // Shape prints the color and both flags, then each segment by name
                            // with its arguments.
                            WriteArgs(writer, commands, "xbb");

                            while (commands.RemainingInRecord() > 0) {
                                writer.Write(", ");
                                ShapeWriter.PathSegmentType type = (ShapeWriter.PathSegmentType)commands.ReadInt();
                                switch (type) {
                                    case ShapeWriter.PathSegmentType.Line2: {
                                            writer.Write("Line, ");
                                            WriteArgs(writer, commands, "ddddxb");
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc: {
                                            writer.Write("Arc, ");
                                            WriteArgs(writer, commands, "ddiiddddx");
                                            break;
                                        }
                                    case ShapeWriter.PathSegmentType.Arc2: {
                                            writer.Write("Arc2, ");
                                            WriteArgs(writer, commands, "ddiiddddddxb");
                                            break;
                                        }
                                    default: {
                                            WriteComment(writer, SkipWithMessage("Unknown path type", (int)type, commands));
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                    case (int)OpCode.DefineSymbol: {
                            int symbol = commands.ReadInt();
                            writer.Write(symbol);
                            // Closes this line and flushes the writer so its text reaches output
                            // before the nested recorder writes to the same stream; after the
                            // nested dump an EndDefineSymbol line opens, closed by the common ")"
                            // below.
                            writer.Write(")\n");
                            writer.Flush();
                            ((DrawRecorder)(symbols[symbol])).DumpToStream(output);
                            writer.Write("EndDefineSymbol(" + symbol.ToString());
                            break;
                        }
                    case (int)OpCode.MergeWithScaling: {
                            format = "iiiiii";
                            break;
                        }
                    case (int)OpCode.MergeWithRotation: {
                            format = "iddd";
                            break;
                        }
                    case (int)OpCode.MergeBitMap: {
                            format = "iiii";
                            break;
                        }
                    case (int)OpCode.LoadStream: {
                            format = "iiii";
                            break;
                        }
                    case (int)OpCode.InitDynamicLayer: {
                            // No arguments are read, so this prints as InitDynamicLayer().
                            break;
                        }
                    default: {
                            // "?" makes WriteArgs report the body's size and skip it.
                            format = "?";
                            break;
                        }
                }

                WriteArgs(writer, commands, format);

                writer.Write(")\n");

                if (commands.RemainingInRecord() > 0) {
                    WriteComment(writer, SkipWithMessage("Extra bytes following OpCode", (int)op, commands));
                }

                commands.SkipRecord();
            }
            // The final flush is needed because the writer buffers; the writer is not closed, so
            // output stays open for the caller.
            writer.Flush();
        }

        private void WriteComment(System.IO.StreamWriter writer, string text)
        {
            writer.Write("/*");
            writer.Write(text);
            writer.Write("*/\n");
        }

        private void WriteArgs(System.IO.StreamWriter writer, CommandStream stream, string format)
        {
            // null prints nothing; "" also prints nothing, since the loop below never runs.
            if (format == null) {
                return;
            }

            // "?" cannot be decoded, so the remaining ints are reported as bytes and consumed.
            if ("?" == format) {
                writer.Write(" *** don't know how to parse - skipping " + stream.RemainingInRecord() * 4 + " bytes ***");
                while (stream.RemainingInRecord() > 0) {
                    stream.ReadInt();
                }
                return;
            }

            // Arguments are comma separated; each letter consumes exactly the ints its kind
            // occupies: one for i, x and b, two for d, prefix plus data for arrays and strings.
            for (int i = 0; i < format.Length; i++) {
                if (i > 0) {
                    writer.Write(", ");
                }

                int kind = format[i];
                switch (kind) {
                    case 'i': {
                            writer.Write(stream.ReadInt());
                            break;
                        }
                    case 'x': {
                            WriteColor(writer, stream.ReadInt());
                            break;
                        }
                    case 'd': {
                            writer.Write(MathUtil.b(stream.ReadDouble()));
                            break;
                        }
                    case 'b': {
                            writer.Write(stream.ReadBool() ? "true" : "false");
                            break;
                        }
                    case 's': {
                            WriteQuoted(writer, stream.ReadString());
                            break;
                        }
                    case 'D':
                    case 'I':
                    case 'X': {
                            writer.Write('[');
                            System.Array values;
                            if (kind == 'D') {
                                values = stream.ReadDoubleArray();
                            } else {
                                values = stream.ReadIntArray();
                            }
                            for (int j = 0; j < values.Length; j++) {
                                if (j != 0) {
                                    writer.Write(", ");
                                }
                                if (kind == 'I') {
                                    writer.Write((int)values.GetValue(j));
                                } else if (kind == 'D') {
                                    writer.Write(MathUtil.b((double)values.GetValue(j)));
                                } else {
                                    WriteColor(writer, (int)values.GetValue(j));
                                }
                            }
                            writer.Write(']');
                            break;
                        }
                    default: {
                            // An unknown letter reads nothing, so the fields it stood for fall to
                            // the leftover check.
                            writer.Write(" ** Unknown argument format '" + kind.ToString() + "' **");
                            break;
                        }
                }
            }
        }

        private void WriteColor(System.IO.StreamWriter writer, int color)
        {
            // Chart.Transparent is matched first; values with no alpha byte then print as 6-digit
            // hex.
            if (color == Chart.Transparent) {
                writer.Write("Chart.Transparent");
            } else if ((color & 0xff000000L) == 0) {
                writer.Write("0x{0:x6}", color);
            } else if ((color & 0xffff0000L) == 0xffff0000L) {
                // Values whose top 16 bits are all set print as hex when bit 0x8000 is set,
                // otherwise by their Chart constant name.
                if ((color & 0x00008000) != 0) {
                    writer.Write("0x{0:x6}", color);
                } else {
                    switch (color) {
                        case unchecked((int)0xffff0000): {
                                writer.Write("Chart.BackgroundColor");
                                break;
                            }
                        case unchecked((int)0xffff0001): {
                                writer.Write("Chart.LineColor");
                                break;
                            }
                        case unchecked((int)0xffff0002): {
                                writer.Write("Chart.TextColor");
                                break;
                            }
                        case unchecked((int)0xffff0004):
                        case unchecked((int)0xffff0005):
                        case unchecked((int)0xffff0006): {
                                // 0xffff0004 to 0xffff0006 print as Chart.ContextColor0 to
                                // Chart.ContextColor2.
                                writer.Write("Chart.ContextColor" + ((color & 0xffff) - 4));
                                break;
                            }
                        case unchecked((int)0xffff0007): {
                                writer.Write("Chart.SameAsMainColor");
                                break;
                            }
                        default: {
                                // Higher values print relative to Chart.DataColor: 0xffff000a
                                // gives "Chart.DataColor + 2".
                                writer.Write("Chart.DataColor + " + ((color & 0xffff) - 8));
                                break;
                            }
                    }
                }
            } else {
                // Every other value, with a nonzero alpha byte, prints as 8-digit hex.
                writer.Write("0x{0:x8}", color);
            }
        }

        private void WriteQuoted(System.IO.StreamWriter writer, string text)
        {
            // null prints the bare word null, distinct from an empty string printed as "".
            if (text == null) {
                writer.Write("null");
                return;
            }

            writer.Write('"');

            // Scans until the first double quote or control character; text without either is
            // written as is.
            bool plain = true;
            for (int i = 0; plain && i < text.Length; ++i) {
                bool printable = ((text[i] != '"') && (((int)(text[i]) & 0xffff) >= 32));
                plain = printable;
            }

            // In this branch quotes become backslash-quote, newlines backslash-n, and other codes
            // below 32 backslash-x with two hex digits.
            if (!plain) {
                for (int i = 0; i < text.Length; i++) {
                    int ch = ((int)(text[i]) & 0xffff);
                    if (ch == '"') {
                        writer.Write("\\\"");
                    } else if (ch == '\n') {
                        writer.Write("\\n");
                    } else if (ch < 32) {
                        writer.Write("\\x{0:x2}", ch);
                    } else {
                        writer.Write(ch);
                    }
                }
            } else {
                writer.Write(text);
            }
            writer.Write('"');
        }

        // Add text runs to the command stream
        internal void RemapTextColors(System.Collections.Generic.List<TextRun> runs, int start, int end, int x, int y,
            int color)
        {
            // An empty range or a null list writes nothing and registers no symbol.
            if ((start >= end) || (runs == null)) {
                return;
            }

            // lastColor and lastResolved form a one-entry cache from raw to resolved color; it
            // starts with the record's own color, so runs using that color reuse its resolved
            // value without another ResolveColor call.
            int lastColor = color;
            color = ResolveColor(color);
            int lastResolved = color;  // cache repeated colors

            for (int i = start; i < end; ++i) {
                // Runs whose PaddingLeft is −1 are left alone; other values are replaced in place
                // by ResolveColor's result, so the caller's run objects change.
                if (runs[i].PaddingLeft != -1) {
                    if (runs[i].PaddingLeft == lastColor) {
                        runs[i].PaddingLeft = lastResolved;
                    } else {
                        lastColor = runs[i].PaddingLeft;
                        lastResolved = runs[i].PaddingLeft = ResolveColor(lastColor);
                    }
                }
            }

            // The run list itself becomes a symbol under a fresh id; the Text record holds that
            // id, the run range, the position and the resolved color.
            int symbol = generateId();
            AddSymbol(symbol, runs);
            BeginCommand(OpCode.Text).WriteInt(symbol).WriteIntPair(start, end).WriteIntTriple(x, y, color);
        }
    }
}
