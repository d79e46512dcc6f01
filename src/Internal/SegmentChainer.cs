/*
 * Joins line segments into polylines by matching endpoints. AddSegment quantizes each endpoint to
 * 1/16 unit and packs it into a long key, then uses endpoints to find the chain, if any, that
 * currently ends there; segments lists every chain. Chains grow at either end, merge when a
 * segment links two of them, and close when a segment links both ends of one. DrawPolylines then
 * decodes each chain's keys and draws it with the given offsets.
 */
using System;
using System.Collections.Generic;

namespace ChartDirector.Internal
{
    class SegmentChainer
    {
        protected List<PointChain> segments = new List<PointChain>();
        /// <summary>
        /// Maps each open chain's end keys to that chain. Interior points and the ends of closed
        /// chains have no entry.
        /// </summary>
        Dictionary<long, PointChain> endpoints = new Dictionary<long, PointChain>();

        internal SegmentChainer() { }

        internal void Clear()
        {
            segments.Clear();
            endpoints.Clear();
        }

        internal void AddSegment(double x1, double y1, double x2, double y2)
        {
            // x*16 and y*16 are rounded and packed with x in the high 32 bits, so the point 1.5, 2
            // becomes 24 << 32 plus 32.
            long startKey = ((long)MathUtil.Round(x1 * 16) << 32) + (long)MathUtil.Round(y1 * 16);
            long endKey = ((long)MathUtil.Round(x2 * 16) << 32) + (long)MathUtil.Round(y2 * 16);
            PointChain startChain = MathUtil.lookupValue<long, PointChain>(endpoints, startKey, null);
            PointChain endChain = MathUtil.lookupValue<long, PointChain>(endpoints, endKey, null);
            // Both matched keys leave the map because they usually become interior points; the
            // cases that keep one as an end add it back.
            if (startChain != null)
                endpoints.Remove(startKey);
            if (endChain != null)
            {
                endpoints.Remove(endKey);
                // The longer found chain becomes startChain, so a merge copies the shorter chain,
                // and a lone match on the end side is handled as a start match.
                if (startChain == null || startChain.Count() < endChain.Count())
                {
                    MathUtil.Swap(ref startKey, ref endKey);
                    MathUtil.Swap(ref startChain, ref endChain);
                }
            }
            // A segment shorter than the quantum becomes a one-point chain, registered under its
            // single key.
            if (startKey == endKey)
            {
                if (startChain == null)
                {
                    startChain = new PointChain();
                    startChain.AppendPoint(startKey);
                    segments.Add(startChain);
                }
                endpoints.Add(startKey, startChain);
            }
            else if (startChain == null)
            {
                startChain = new PointChain();
                startChain.AppendPoint(startKey);
                startChain.AppendPoint(endKey);
                segments.Add(startChain);
                endpoints.Add(startKey, startChain);
                endpoints.Add(endKey, startChain);
            }
            else if (endChain == null)
            {
                endpoints.Add(endKey, startChain);
                if (startChain.FirstPoint() == startKey)
                    startChain.PrependPoint(endKey);
                else
                    startChain.AppendPoint(endKey);
                // A one-point chain that was just extended still ends at startKey, so that key
                // goes back into the map; longer chains keep it as an interior point.
                if (startChain.Count() == 2)
                    endpoints.Add(startKey, startChain);
            }
            else if (startChain == endChain)
            {
                // When both ends lie on the same chain, the segment closes it into a loop whose
                // first and last points are equal, and neither key stays registered.
                if (startChain.FirstPoint() == startKey)
                    startChain.PrependPoint(endKey);
                else
                    startChain.AppendPoint(endKey);
            }
            else
            {
                // A one-point startChain keeps startKey as its far end after the merge, so that
                // key is registered again.
                if (startChain.Count() == 1)
                    endpoints.Add(startKey, startChain);
                if (startChain.FirstPoint() == startKey)
                {
                    // Prepending in forward order reverses endChain. Whichever way endChain ran,
                    // endKey lands next to startKey and endChain's far end becomes the new first
                    // point, which is remapped to startChain below.
                    if (endChain.FirstPoint() == endKey)
                        for (int i = endChain.startIndex; i < endChain.endIndex; i++)
                            startChain.PrependPoint(endChain.points[i]);
                    else
                        for (int i = endChain.endIndex - 1; i >= endChain.startIndex; i--)
                            startChain.PrependPoint(endChain.points[i]);
                    endpoints[startChain.FirstPoint()] = startChain;
                }
                else
                {
                    if (endChain.FirstPoint() == endKey)
                        for (int i = endChain.startIndex; i < endChain.endIndex; i++)
                            startChain.AppendPoint(endChain.points[i]);
                    else
                        for (int i = endChain.endIndex - 1; i >= endChain.startIndex; i--)
                            startChain.AppendPoint(endChain.points[i]);
                    endpoints[startChain.LastPoint()] = startChain;
                }
                segments.Remove(endChain);
            }
        }

        internal void DrawPolylines(DrawArea area, double offsetX, double offsetY, int lineColor, int lineWidth, double tolerance, bool swapXY, bool reverse)
        {
            for (int i = 0; i < segments.Count; i++)
            {
                PointChain _item = segments[i];
                if (_item.Count() >= 2)
                {
                    double[] _array1 = new double[_item.Count()];
                    double[] _array2 = new double[_array1.Length];
                    // Keys decode back to coordinates by dividing each packed half by 16 and
                    // adding the offsets.
                    for (int j = _item.Count() - 1; j >= 0; j--)
                    {
                        long _t = _item.points[j + _item.startIndex];
                        _array1[j] = offsetX + (int)((_t >> 32) & 0xffffffffL) / 16.0;
                        _array2[j] = offsetY + (int)(_t & 0xffffffffL) / 16.0;
                    }
                    if (swapXY)
                    {
                        double[] temp = _array1;
                        _array1 = _array2;
                        _array2 = temp;
                    }
                    if (reverse)
                    {
                        Array.Reverse(_array1);
                        Array.Reverse(_array2);
                    }
                    int length;
                    // With a positive tolerance, the count of drawn points comes from
                    // ImageMapUtil.a; otherwise every point is drawn. A closed chain first gets
                    // DrawLineRaw over its closing segment, and other chains get FlushCanvas,
                    // before each consecutive pair goes to DrawLineWidth.
                    if (tolerance > 0)
                    {
                        ImageMapUtil.a(_array1, _array2, 0, _array1.Length - 1, tolerance);
                        length = ImageMapUtil.a(_array1, _array2, 0, _array1.Length - 1);
                    }
                    else
                        length = _array2.Length;
                    if (length > 2 && _array1[0] == _array1[length - 1] && _array2[0] == _array2[length - 1])
                        area.DrawLineRaw(_array1[length - 2], _array2[length - 2], _array1[0], _array2[0], lineWidth);
                    else
                        area.FlushCanvas();
                    for (int j = 1; j < length; j++)
                        area.DrawLineWidth(_array1[j - 1], _array2[j - 1], _array1[j], _array2[j], lineColor, lineWidth);
                }
            }
        }

        protected class PointChain
        {
            /// <summary>
            /// Points start in the middle of 100 slots so a chain can grow at both ends. Grow
            /// doubles the array and recenters the points; for example, 100 points in 200 slots
            /// start at index 50.
            /// </summary>
            internal long[] points = new long[50 * 2];
            internal int startIndex = 50;
            internal int endIndex = 50;

            internal void PrependPoint(long point)
            {
                if (startIndex <= 0)
                    this.Grow();
                points[--startIndex] = point;
            }

            internal void AppendPoint(long point)
            {
                if (endIndex >= points.Length)
                    this.Grow();
                points[endIndex++] = point;
            }

            internal long FirstPoint() { return points[startIndex]; }

            internal long LastPoint() { return points[endIndex - 1]; }

            internal int Count() { return endIndex - startIndex; }

            private void Grow()
            {
                long[] _tmp = new long[points.Length * 2];
                int offset = (_tmp.Length - Count()) / 2;
                Array.Copy(points, startIndex, _tmp, offset, Count());
                endIndex = offset + Count();
                startIndex = offset;
                points = _tmp;
            }
        }
    }
}
