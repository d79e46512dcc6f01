using System;
namespace ChartDirector.Internal
{
	// Tick generator for logarithmic axes, working on the log10 of the values
	internal class LogTickGenerator : TickGenerator
	{
		internal static readonly double Log10Of2 = System.Math.Log10(2.0);

		internal static readonly double Log10Of5 = System.Math.Log10(5.0);

		internal override double Advance(double position, double step)
		{
			// 1.6e308 and 1.5e308 are sentinel steps, not increments. The 0.0001 slack stops a
			// position already at log10(2) or log10(5), after rounding, from mapping to itself.
			if (step == 1.6e308)
			{
				// ticks at 1, 2 and 5 within each power of 10
				double fraction = position - System.Math.Floor(position);
				return fraction < Log10Of2 - 0.0001 ? (Log10Of2 + System.Math.Floor(position)) : fraction < Log10Of5 - 0.0001 ? (Log10Of5
					 + System.Math.Floor(position)) : System.Math.Ceiling(position);
			}
			else if (step == 1.5e308)
			{
				// ticks at every integer multiple within each power of 10,
				// for example 1, 2, 3, ... 9 then 10
				int mantissa = (int)System.Math.Round(System.Math.Pow(10.0, position - System.Math.Floor(
					position))) + 1;
				// Rounding absorbs error such as 10^log10(3) giving 2.9999. After 9 the next tick
				// is the next power of ten.
				return mantissa < 10 ? (System.Math.Log10(mantissa) + System.Math.Floor(position)) : System.Math
					.Ceiling(position);
			}
			else
			{
				// a normal single increment
				return position + step;
			}
		}

		internal override double AlignStart(double start, double end, double position, double step)
		{
			// For the sentinel steps, ticks start at the power of ten at or below start.
			if (step != 1.6e308 && step != 1.5e308)
				return position - System.Math.Ceiling((position - start) / step) * step;
			else
				return System.Math.Floor(start);
		}
	}

}
