/*
 * Maps numbers to ARGB colors by binary search over ascending stops, paired with a colors array
 * one entry longer: colors[0] applies below the first stop, colors[i] from stops[i-1] up to
 * stops[i], and the last entry from the last stop upward. The first constructor reads knots
 * interleaved with colors, and the second reads bare knots plus a palette. Either one may split
 * segments into about MaxSteps sub-bands. A color of -1 is taken from the palette through
 * InterpolateColor.
 */
using System;

namespace ChartDirector.Internal
{
    class ColorGradient
    {
        const int MaxSteps = 1024;

        private int[] colors;
        private double[]  stops, knots;

        internal ColorGradient(double[] data, int[] palette, int underflowColor, int overflowColor, bool logScale)
        {
            // data alternates knot and color. An odd length gives one color per band between
            // knots, and an even length gives one color per knot, blended between them. Lengths 5
            // and 6 both give 3 knots.
            int knotCount = (data.Length + 1) / 2;
            // Descending knots are reversed on a copy. For an even length, reversing k0,c0,k1,c1
            // gives c1,k1,c0,k0, so each pair is swapped back to k1,c1,k0,c0.
            if (data[0] > data[(knotCount - 1) * 2])
            {
                data = (double[])data.Clone();
                Array.Reverse(data);
                if (data.Length % 2 == 0)
                {
                    for (int i = 0; i < data.Length; i += 2)
                        MathUtil.Swap(ref data[i], ref data[i + 1]);
                }
            }
            knots = new double[knotCount];
            for (int i = 0; i < knotCount; i++)
                knots[i] = data[i * 2];
            if (1 == data.Length % 2)
            {
                stops = knots;
                colors = new int[knotCount + 1];
                double step = knotCount <= 2 ? 0 : 1.0 / (knotCount - 2);
                for (int i = 1; i < knotCount; i++)
                    colors[i] = ResolveColor(data[i * 2 - 1], palette, i - 1, step);
            }
            else
            {
                int segmentCount = knotCount - 1;
                // Each segment gets at least 2 sub-bands; for example, 3 segments give
                // ceil(1024/3) = 342 each. The two extra stops hold the outer knots.
                int stepsPerSegment = Math.Max(2, (MaxSteps + segmentCount - 1) / segmentCount);
                stops = new double[segmentCount * stepsPerSegment + 2];
                colors = new int[stops.Length + 1];
                double paletteStep = 1.0 / segmentCount;
                for (int seg = 0; seg < segmentCount; seg++)
                {
                    double value = knots[seg];
                    int offset = seg * stepsPerSegment + 1;
                    if (logScale)
                    {
                        double ratio = (value == 0) ? 0 : Math.Pow(Math.Abs(knots[seg + 1] / value), 1.0 / stepsPerSegment);
                        value *= Math.Sqrt(ratio);
                        for (int k = 0; k < stepsPerSegment; k++)
                            stops[offset + k] = value *= ratio;
                    }
                    else
                    {
                        // Stops sit half a step past each sample point. Knots 0 and 10 with 4
                        // steps give stops 1.25, 3.75, 6.25 and 8.75, so the middle sub-bands
                        // center on 2.5, 5 and 7.5, and the last half-step up to 10 takes the end
                        // color.
                        double delta = (knots[seg + 1] - value) / stepsPerSegment;
                        value += delta / 2;
                        for (int k = 0; k < stepsPerSegment; k++)
                            stops[offset + k] = value + delta * k;
                    }
                    // Sub-band k blends toward the end color with weight k/steps in 256ths,
                    // rounded, so 4 steps give weights 0, 64, 128 and 192.
                    long startColor = SpreadChannels(ResolveColor(data[seg * 2 + 1], palette, seg, paletteStep));
                    long endColor = SpreadChannels(ResolveColor(data[seg * 2 + 3], palette, seg + 1, paletteStep));
                    for (int k = 0; k < stepsPerSegment; k++)
                        colors[offset + k] = BlendSpread(startColor, endColor, (k * 256 + (stepsPerSegment >> 1)) / stepsPerSegment);
                }
                stops[0] = knots[0];
                stops[stops.Length - 1] = knots[segmentCount];
                colors[stops.Length - 1] = ResolveColor(data[data.Length - 1], palette, 1, 1);
            }
            // Raising the last stop by a relative 1e-12 puts a value equal to a positive top knot
            // in the last band instead of overflow. A zero stop cannot grow that way, so it
            // becomes 1e-300.
            if ((stops[stops.Length - 1] += stops[stops.Length - 1] / 1e12) == 0)
                stops[stops.Length - 1] = 1e-300;
            colors[0] = underflowColor;
            colors[colors.Length - 1] = overflowColor;
            // An underflow or overflow color of -1 repeats the adjacent band's color.
            if (colors[0] == -1)
                colors[0] = colors[1];
            if (colors[colors.Length - 1] == -1)
                colors[colors.Length - 1] = colors[colors.Length - 2];
        }

        private int ResolveColor(double value, int[] palette, int index, double step)
        {
            int color = MathUtil.RoundToInt(value);
            return color != -1 ? color : InterpolateColor(palette, step == 0 ? 0.5 : index * step);
        }

        /// <summary>
        /// Places blue, red, green and the top byte in separate 16-bit lanes of a long, leaving 8
        /// spare bits per lane so BlendSpread can scale all four channels at once.
        /// </summary>
        private static long SpreadChannels(int color) { return (((long)color << 24) | (uint)color) & 0x00ff00ff00ff00ffL; }

        private static int BlendSpread(long startColor, long endColor, int weight)
        {
            // The weights sum to 256, so a lane reaches at most 255*256+128 = 65408 and never
            // spills into the next lane. The 0x80 added per lane rounds before the shift.
            long num = (startColor * (256 - weight) + endColor * weight + 0x0080008000800080L) >> 8 & 0x00ff00ff00ff00ffL;
            // Shifting by 24 returns green and the top byte to bits 8-15 and 24-31, while blue and
            // red are already in place.
            return (int)((num >> 24) | num & 0xff00ffL);
        }

        private static double Interpolate(double[] values, double position, bool logScale)
        {
            if (values == null || values.Length == 0)
                return 0;
            if (position < 0)
                return values[0];
            if (position >= 1)
                return values[values.Length - 1];
            position *= values.Length - 1;
            int index = (int)Math.Floor(position);
            double fraction = position - index;
            if (logScale)
                return (values[index] == 0) ? 0 : values[index] * Math.Pow(Math.Abs(values[index + 1] / values[index]), fraction);
            else
                return values[index] * (1 - fraction) + values[index + 1] * fraction;
        }

        internal ColorGradient(double[] values, int[] palette, bool densify, int underflowColor, int overflowColor, bool logScale)
        {
            // An empty input becomes one zero knot. That leaves no bands, so colors holds only
            // underflow and overflow, and the last stop becomes 1e-300.
            if (MathUtil.ArrayLength(values) == 0)
                values = new double[1];
            knots = (double[])values.Clone();
            int segmentCount = values.Length - 1;
            if (densify && segmentCount < MaxSteps && segmentCount > 0)
            {
                int stepsPerSegment = (MaxSteps + segmentCount - 1) / segmentCount;
                stops = new double[segmentCount * stepsPerSegment + 1];
                for (int seg = 0; seg < segmentCount; seg++)
                {
                    double value = values[seg];
                    int offset = seg * stepsPerSegment;
                    if (logScale)
                    {
                        double ratio = (value == 0) ? 0 : Math.Pow(Math.Abs(values[seg + 1] / value), 1.0 / stepsPerSegment);
                        for (int k = 0; k < stepsPerSegment; k++)
                            stops[offset + k] = value *= ratio;
                    }
                    else
                    {
                        double delta = (values[seg + 1] - value) / stepsPerSegment;
                        for (int k = 0; k < stepsPerSegment; k++)
                            stops[offset + k] = value + delta * k;
                    }
                }
                stops[stops.Length - 1] = values[segmentCount];
                // With a palette, knots is replaced by the value where each palette entry falls,
                // placing entry i at fraction i/(palette.Length-1) along the original values.
                if (palette != null && palette.Length != 0)
                {
                    knots = new double[palette.Length];
                    for (int i = 0; i < palette.Length; i++)
                        knots[i] = Interpolate(values, (double)i / (palette.Length - 1), logScale);
                }
            }
            else
                stops = knots;
            if ((stops[stops.Length - 1] += stops[stops.Length - 1] / 1e12) == 0)
                stops[stops.Length - 1] = 1e-300;
            BuildColors(palette, stops.Length - 1, underflowColor, overflowColor);
        }

        private void BuildColors(int[] palette, int count, int underflowColor, int overflowColor)
        {
            count = Math.Max(0, count);
            colors = new int[count + 2];
            this.colors[0] = underflowColor;
            this.colors[count + 1] = overflowColor;
            if (palette != null && palette.Length != 0)
            {
                if (colors[0] == -1)
                    colors[0] = palette[0];
                if (colors[count + 1] == -1)
                    colors[count + 1] = palette[palette.Length - 1];
                if (count == 1)
                {
                    colors[1] = InterpolateColor(palette, 0.5);
                    return;
                }
                // Bands get evenly spaced palette positions, so 3 bands get 0, 0.5 and 1, while a
                // single band gets the midpoint.
                double step = 1.0 / (count - 1);
                for (int i = 0; i < count; i++)
                    colors[i + 1] = InterpolateColor(palette, i * step);
            }
        }

        private int InterpolateColor(int[] palette, double position)
        {
            position *= palette.Length - 1;
            int index = (int)Math.Floor(position);
            if (index == position)
                return palette[index];
            if (index < 0)
                return palette[0];
            if (index >= palette.Length - 1)
                return palette[palette.Length - 1];
            int color1 = palette[index];
            int color2 = palette[index + 1];
            // A color equal to -16777216 (top byte all ones, RGB zero) borrows the other
            // endpoint's RGB, so only the top byte blends.
            if (color1 == -16777216)
                color1 = -16777216 | color2 & 0xffffff;
            if (color2 == -16777216)
                color2 = -16777216 | color1 & 0xffffff;
            double weight2 = position - index;
            double weight1 = 1 - weight2;
            int a1 = color1 >> 24 & 0xff;
            int r1 = color1 >> 16 & 0xff;
            int g1 = color1 >> 8 & 0xff;
            int b1 = color1 & 0xff;
            int a2 = color2 >> 24 & 0xff;
            int r2 = color2 >> 16 & 0xff;
            int g2 = color2 >> 8 & 0xff;
            int b2 = color2 & 0xff;
            int alpha = (int)(a1 * weight1 + a2 * weight2 + 0.5);
            int red = (int)(r1 * weight1 + r2 * weight2 + 0.5);
            int green = (int)(g1 * weight1 + g2 * weight2 + 0.5);
            int blue = (int)(b1 * weight1 + b2 * weight2 + 0.5);
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }

        /// <summary>
        /// Entries equal to NoValue leave their output as it was. Transposed input holds stride
        /// interleaved rows: with stride 2 and 6 values, output[0..2] gets values 0, 2 and 4, and
        /// output[3..5] gets values 1, 3 and 5.
        /// </summary>
        internal void FillColors(int[] output, double[] values, int stride, bool transposed)
        {
            if (!transposed)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    double num = values[i];
                    if (num != Chart.NoValue)
                        output[i] = FindColor(num);
                }
            }
            else
            {
                int rowLength = values.Length / stride;
                for (int row = 0; row < stride; row++)
                {
                    for (int src = row, dest = row * rowLength; dest < (row + 1) * rowLength; dest++, src += stride)
                    {
                        double num = values[src];
                        if (num != Chart.NoValue)
                            output[dest] = FindColor(num);
                    }
                }
            }
        }

        internal int FindColor(double value)
        {
            // low ends as the count of stops not above value. With stops 0, 10 and 20, the value 5
            // gives 1, -1 gives 0 (underflow), 25 gives 3 (overflow), and 20 gives 2 because the
            // last stop was nudged upward.
            int low = 0;
            int high = stops.Length;
            while (low != high)
            {
                int mid = (low + high) / 2;
                if (value < stops[mid])
                    high = mid;
                else
                    low = mid + 1;
            }
            return colors[low];
        }

        internal double[] GetKnots() { return knots; }

        internal bool IsDensified() { return stops.Length != knots.Length; }
    }
}
