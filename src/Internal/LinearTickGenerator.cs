/*
 * Supplies linear stepping to TickGenerator: ticks advance by a fixed step, and AlignStart moves
 * back whole steps to reach start.
 */
using System;
namespace ChartDirector.Internal
{
	// Tick generator for linear axes
	internal class LinearTickGenerator : TickGenerator
	{
		internal override double Advance(double position, double step)
		{
			return position + step;
		}

		internal override double AlignStart(double start, double end, double position, double step)
		{
			return position - System.Math.Ceiling((position - start) / step) * step;
		}
	}

}
