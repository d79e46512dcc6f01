/*
 * Supplies calendar-aware stepping to TickGenerator through ChartTimeMath.AddInterval; AlignStart
 * steps forward until the position is no longer before start.
 */
namespace ChartDirector.Internal
{
	// Tick generator for date/time axes
	internal class TimeTickGenerator : TickGenerator
	{
		internal override double Advance(double position, double step)
		{
			return ChartTimeMath.AddInterval(position, step);
		}

		internal override double AlignStart(double start, double end, double position, double step)
		{
			while (start > position)
				position = ChartTimeMath.AddInterval(position, step);
			return position;
		}
	}

}
