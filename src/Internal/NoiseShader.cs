/*
 * Brightens or darkens a base color per pixel by smooth noise. Each pixel's offset comes from the
 * sum of 100 hashed 16-bit values for the seeds of x-99 through x on its row. Sample keeps that
 * window, the last x and y, and the running sum between calls, so moving one pixel along a row
 * costs one hash instead of 100.
 */
using System;

namespace ChartDirector.Internal
{
    class NoiseShader : SamplerBase 
    {
        private DrawArea area;
        private int color;
        private int noiseDivisor;
        private const int WindowSize = 100;
        /// <summary>
        /// These start values make the first Sample normally take the full refill.
        /// </summary>
        private int lastX = int.MinValue + 1;
        private int lastY = int.MinValue + 1;
        private int windowSum = 0;
        private int[] windowValues = new int[WindowSize];

        internal NoiseShader(DrawArea area, int color, int noise)
        {
            this.area = area;
            this.color = color;
            // The spread of the sum grows with the square root of the window size, hence the
            // factor sqrt(100). For example, noise 50 gives a divisor of 2000*10 = 20000, while
            // noise 0 gives a divisor so large that every offset is 0.
            noiseDivisor = (noise == 0) ? int.MaxValue : (int)MathUtil.Round(100000 / noise * Math.Sqrt(100.0));
        }

        private uint Hash(uint value)
        {
            value = ~value + (value << 15);
            value ^= value >> 12;
            value += value << 2;
            value ^= value >> 4;
            value *= 2057;
            value ^= value >> 16;
            return value;
        }

        private int Brighten(int argb, int delta)
        {
            return argb & ~0xffffff | MathUtil.Clamp(0, (argb & 0xff0000) + (delta << 16), 0xff0000) | MathUtil.Clamp(0, (argb & 0xff00) + (delta << 8), 0xff00) | MathUtil.Clamp(0, (argb & 0xff) + delta, 0xff);
        }

        internal override int Sample(int x, int y)
        {
            // Slot x % 100 holds the hash for whichever x in the window is congruent to it, so a
            // one-pixel step replaces exactly the value that leaves the window.
            int slot = x % WindowSize;
            uint seed = (uint)((y << 16) + x);
            int step;
            if (y == lastY)
            {
                if ((step = x - lastX) == 1)
                {
                    windowSum -= windowValues[slot];
                    windowSum += windowValues[slot] = (int)(Hash(seed) & 0xffff);
                }
                else if (step == -1)
                {
                    int lastSlot = lastX % WindowSize;
                    windowSum -= windowValues[lastSlot];
                    windowSum += windowValues[lastSlot] = (int)(Hash(seed - WindowSize + 1) & 0xffff);
                }
                else if (step > 1 && step < 50)
                {
                    int lastSlot = lastX % WindowSize;
                    while (slot != lastSlot)
                    {
                        windowSum -= windowValues[slot];
                        windowSum += windowValues[slot] = (int)(Hash(seed--) & 0xffff);
                        if (--slot < 0)
                            slot = WindowSize - 1;
                    }
                }
                else if (step < -1 && step > -50)
                {
                    int lastSlot = lastX % WindowSize;
                    seed -= WindowSize;
                    do
                    {
                        if (++slot >= WindowSize)
                            slot = 0;
                        windowSum -= windowValues[slot];
                        windowSum += windowValues[slot] = (int)(Hash(seed++) & 0xffff);
                    }
                    while (slot != lastSlot);
                }
                else
                    lastY = y - 1;
            }
            if (lastY != y)
            {
                lastY = y;
                int startSlot = slot;
                windowSum = 0;
                do
                {
                    windowSum += windowValues[slot] = (int)(Hash(seed--) & 0xffff);
                    if (--slot < 0)
                        slot = WindowSize - 1;
                }
                while (slot != startSlot);
            }
            lastX = x;
            // Subtracting 100*32768 centers the sum near zero, so the offset is about as often
            // negative as positive. Brighten then clamps each RGB channel and keeps the top byte.
            return Brighten(area.getARGBColor(color, x, y), (windowSum - 100 * 32768) / noiseDivisor);
        }
    }
}
