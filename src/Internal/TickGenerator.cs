using System;
using System.Collections.Generic;

namespace ChartDirector.Internal
{
	// Generates the major and minor tick positions between a start and an end value, given a
	// starting tick position, a tick increment and a minor tick increment.
	internal abstract class TickGenerator
	{
		private List<double> majorTicks = new List<double>();
		private List<double> minorTicks = new List<double>();
		
		/// <summary>
		/// Returns false for a zero step or a step heading away from end. Ticks accumulate across
		/// calls; nothing here clears the lists.
		/// </summary>
		internal bool GenerateTicks(double start, double end, double position, double tickInc, double minorInc)
		{
			// handle invalid cases not handled by the gen method
			if (tickInc == 0.0 || (start > end && tickInc > 0.0) || (start < end && tickInc < 0.0))
				return false;

			// ensure start <= end
			if (start > end)
			{
				// A descending range is swapped and both steps are negated, so collection always
				// runs upward. Sentinel steps are positive, so they never reach this point.
				double temp = start;
				start = end;
				end = temp;
				tickInc = -tickInc;
				minorInc = -minorInc;
				position = AlignStart(start, end, position, tickInc);
			}

			// adjust the position to the start of work range
			if (position > start)
			{
				if (tickInc != 1.6e308 && tickInc != 1.5e308)
					position -= System.Math.Ceiling((position - start) / tickInc) * tickInc;
				else
					position = System.Math.Floor(start);
			}

			// ensure gap >= 0
			if (minorInc < 0.0)
				minorInc = 0.0;

			// okay, do it
			CollectTicks(start, end, position, tickInc, minorInc);
			return true;
		}

		// increments tick position to next
		internal abstract double Advance(double position, double step);
		internal abstract double AlignStart(double start, double end, double position, double step);

		internal double[] MajorTicks()
		{
			return majorTicks.ToArray();
		}

		internal double[] MinorTicks()
		{
			return minorTicks.ToArray();
		}

		private void CollectTicks(double start, double end, double position, double tickInc, double minorInc)
		{
			// Ends are tolerated within 1e-7 of the range and snapped within 1e-10 of it; for
			// 0..100 that is 1e-5 and 1e-8. Near-zero ticks are written as exactly 0.
			double margin = (end - start) * 0.0000001;
			double snap = margin * 0.001;
			int count = 0;
			// Alignment leaves position at or below start, so the first pass may fall before the
			// range. That tick is not recorded but still seeds minor ticks, which pass the same
			// bounds check. The 10000 cap counts major and minor ticks together.
			while (position <= end + margin)
			{
				// prevents infinite loop.
				if (++count > 10000)
					break;

				// snap to the exact end if close, and to the exact start if close
				if (System.Math.Abs(end - position) < snap)
					position = end;
				else if (System.Math.Abs(position - start) < snap)
					position = start;

				// set the tick
				if (position >= start - margin && position <= end + margin)
					majorTicks.Add(System.Math.Abs(position) < snap ? 0.0 : position);

				// next position is tick
				double minor = position;
				position = Advance(position, tickInc);

				// minor ticks
				if (minorInc == 1.6e308 || minorInc == 1.5e308 || (minorInc > 0.0 && minorInc <
					 tickInc))
				{
					// Minor ticks restart from each major tick. One is kept only if its gap from
					// the previous tick is under twice its gap to the next major. With majors 0
					// and 10 and step 3, ticks 3 and 6 are kept and 9 is dropped.
					for (double next = Advance(minor, minorInc); next < position && next - minor < (position - next) * 2.0; next =
						 Advance(minor, minorInc))
					{
						// prevents infinite loop.
						if (++count > 10000)
							break;
						minor = next;
						if (minor >= start - margin && minor <= end + margin)
							minorTicks.Add(System.Math.Abs(minor) < snap ? 0.0 : minor);
					}
				}
			}
		}
	}
}
