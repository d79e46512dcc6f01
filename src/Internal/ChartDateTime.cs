/*
 * Holds a date and time as separate Gregorian fields and converts it to and from a count of
 * seconds, where 1 January of year 1 at midnight is 0. The conversions use the day counts from
 * GetDaysBeforeYear and GetDaysBeforeMonth. Add and Subtract change the fields in place and carry
 * any overflow between units.
 */
using System;
namespace ChartDirector.Internal
{
	internal struct ChartDateTime
	{
		private static readonly int[] monthDays = new int[]{31, 28, 31, 30, 31, 30, 31, 31, 30,
			31, 30, 31};
		private static readonly int[] monthStartDays = new int[]{0, 31, 59, 90, 120, 151, 181, 212,
			243, 273, 304, 334};

		private static bool IsLeapYear(int year)
		{
			return year % 400 == 0 || year % 4 == 0 && year % 100 != 0;
		}

		private static int GetDaysInMonth(int year, int month)
		{
			int days = monthDays[month - 1];
			if (month == 2 && IsLeapYear(year))
				++days;
			return days;
		}

		private static int GetDaysBeforeYear(int year)
		{
			--year;
			// Counts the days in all years before the given one, adding one day per leap year; for
			// year 5 this gives 4 × 365 + 1 = 1461.
			return (year * 365) + year / 4 - year / 100 + year / 400;
		}

		private static int GetDaysBeforeMonth(int year, int month)
		{
			int days = monthStartDays[month - 1];
			if (month > 2 && IsLeapYear(year))
				++days;
			return days;
		}

		private int year;

		private int month;

		private int day;

		private int hour;

		private int minute;

		private int second;

		internal ChartDateTime(int year, int month, int day, int hour, int minute, int second)
		{
			this.year = year;
			this.month = month;
			this.day = day;
			this.hour = hour;
			this.minute = minute;
			this.second = second;
		}

		internal ChartDateTime(int year, int month, int day) : this(year, month, day, 0, 0, 0)
		{
		}

		internal ChartDateTime(long totalSeconds)
		{
			// break into seconds
			this.second = (int)(totalSeconds % 60L);
			totalSeconds /= 60L;

			// break into minutes
			this.minute = (int)(totalSeconds % 60L);
			totalSeconds /= 60L;

			// break into hours
			this.hour = (int)(totalSeconds % 24L);
			totalSeconds /= 24L;

			// other part is number of days
			this.year = (int)(totalSeconds / 365.2425) + 1;
			totalSeconds -= GetDaysBeforeYear(this.year);
			if (IsLeapYear(this.year))
			{
				if (totalSeconds >= 366L)
				{
					++this.year;
					totalSeconds -= 366L;
				}
			}
			else if (totalSeconds >= 365L)
			{
				++this.year;
				totalSeconds -= 365L;
			}

			this.month = 1;
			while (this.month < 12)
			{
				// Stops at the last month whose first day is not after the remaining day offset.
				if (totalSeconds < GetDaysBeforeMonth(this.year, this.month + 1))
					break;
				++this.month;
			}

			this.day = (int)(totalSeconds - GetDaysBeforeMonth(this.year, this.month)) + 1;
		}

		internal int Year() { return this.year; }
		internal int Month() { return this.month; }
		internal int Day() { return this.day; }
		/// <summary>
		/// The day count is shifted by one before taking it modulo 7, so the first day of year 1
		/// gives 1.
		/// </summary>
		internal int DayOfWeek() { return (int)((this.ToTotalSeconds() / 86400L + 1L) % 7L); }
		internal int Hour() { return this.hour; }
		internal int Minute() { return this.minute; }
		internal int Second() { return this.second; }

		internal long ToTotalSeconds()
		{
			return (GetDaysBeforeYear(this.year) + GetDaysBeforeMonth(this.year, this.month) + this.day - 1L) * 86400L + this.hour *
				3600 + this.minute * 60 + this.second;
		}

		internal void Add(int years, int months, int days, int hours, int minutes, int seconds)
		{
			// accumulate the months
			this.month += months;
			if (this.month > 12)
			{
				// Carries whole years out of the month, keeping it in 1 to 12; month 14 becomes
				// year + 1, month 2.
				this.year += (this.month - 1) / 12;
				this.month = (this.month - 1) % 12 + 1;
			}

			// accumulate the years
			this.year += years;

			// accumulate the seconds
			this.second += seconds;
			if (this.second >= 60)
			{
				this.minute += this.second / 60;
				this.second %= 60;
			}

			// accumulate the minutes
			this.minute += minutes;
			if (this.minute >= 60)
			{
				this.hour += this.minute / 60;
				this.minute %= 60;
			}

			// accumulate the hours
			this.hour += hours;
			if (this.hour >= 24)
			{
				this.day += this.hour / 24;
				this.hour %= 24;
			}

			// accumulate the days
			this.day += days;
			// Months are added before days, so a day past the end of the new month rolls forward;
			// one month after 31 January is 3 March in a non-leap year.
			while (this.day > GetDaysInMonth(this.year, this.month))
			{
				// overflow month, adjust year
				this.day -= GetDaysInMonth(this.year, this.month);
				++this.month;
				if (this.month > 12)
				{
					++this.year;
					this.month = 1;
				}
			}
		}

		internal void Add(int years, int months, int days)
		{
			this.Add(years, months, days, 0, 0, 0);
		}

		internal void Subtract(int years, int months, int days, int hours, int minutes, int seconds)
		{
			// accumulate the seconds
			this.second -= seconds;
			if (this.second < 0)
			{
				// Borrows just enough minutes to bring the seconds back into 0 to 59; for second =
				// -61 it borrows 2 minutes and leaves 59.
				this.minute -= (-this.second - 1) / 60 + 1;
				this.second = 59 - (-this.second - 1) % 60;
			}

			// accumulate the minutes
			this.minute -= minutes;
			if (this.minute < 0)
			{
				this.hour -= (-this.minute - 1) / 60 + 1;
				this.minute = 59 - (-this.minute - 1) % 60;
			}

			// accumulate the hours
			this.hour -= hours;
			if (this.hour < 0)
			{
				this.day -= (-this.hour - 1) / 24 + 1;
				this.hour = 23 - (-this.hour - 1) % 24;
			}

			// accumulate the days
			this.day -= days;
			// Days are subtracted before months, the reverse of Add's order; each pass borrows the
			// length of the month before until the day is at least 1.
			while (this.day < 1)
			{
				--this.month;
				if (this.month < 1)
				{
					--this.year;
					this.month = 12;
				}

				this.day += GetDaysInMonth(this.year, this.month);
			}

			// accumulate the months
			this.month -= months;
			if (this.month < 1)
			{
				// For month = 0 this gives year - 1 and month 12; for month = -1 it gives year - 1
				// and month 11.
				this.year -= -this.month / 12 + 1;
				this.month = 12 - -this.month % 12;
			}

			// accumulate the years
			this.year -= years;
		}

		internal void Subtract(int years, int months, int days)
		{
			this.Subtract(years, months, days, 0, 0, 0);
		}
	}

}
