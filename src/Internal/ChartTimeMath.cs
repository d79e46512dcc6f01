/*
 * Adds intervals to times and rounds times down to interval boundaries, with times in
 * ChartDateTime seconds. Short intervals use plain arithmetic. Longer ones go through
 * ChartDateTime, so months and years follow the calendar.
 */
using System;
namespace ChartDirector.Internal
{
	internal class ChartTimeMath
	{
		internal static double AddInterval(double time, double interval)
		{
			if (interval < 2592000.0 && interval > -2592000.0)
				return System.Math.Round((time + interval) * 10000.0) / 10000.0;
			// Splits the interval into units using 30-day months and 12-month years, then applies
			// them field by field so real month lengths apply.
			long remain = (long)MathUtil.Round(interval);
			bool isPositive = remain >= 0L;
			if (!isPositive)
				remain = -remain;

			// sec per min
			int seconds = (int)(remain % 60L);
			remain /= 60L;

			// min per hour
			int minutes = (int)(remain % 60L);
			remain /= 60L;

			// hour per day
			int hours = (int)(remain % 24L);
			remain /= 24L;

			// day per month
			int days = (int)(remain % 30L);
			remain /= 30L;

			// month per year
			int months = (int)(remain % 12L);

			// year
			int years = (int)(remain / 12L);

			ChartDateTime date = new ChartDateTime((long)MathUtil.Round(time));
			if (isPositive)
				date.Add(years, months, days, hours, minutes, seconds);
			else
				date.Subtract(years, months, days, hours, minutes, seconds);

			return date.ToTotalSeconds();
		}

		internal static double FloorToInterval(double time, double interval)
		{
			long seconds = (long)time;
			long step = System.Math.Abs((long)interval);
			if (step == 0L)
				return time;
			if (step <= 86400L)
				return seconds - seconds % step;
			if (step < 2592000L || step % 2592000L != 0L)
				return seconds - seconds % 86400L;
			ChartDateTime date = new ChartDateTime(seconds);
			long months = step / 2592000L;
			// Steps that are whole multiples of 12 months snap to 1 January; other month steps
			// snap to the first of the current month.
			return (new ChartDateTime(date.Year(), months < 12L || months % 12L != 0L ? date.Month() : 1, 1)).ToTotalSeconds();
		}
	}

}
