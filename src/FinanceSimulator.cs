using System;
using System.Collections.Generic;

namespace ChartDirector
{
    /// <summary>
    /// A tool to simulate financial data. Use to generate random charts for testing or
    /// demonstration purposes.
    /// </summary>
    public class FinanceSimulator
    {
        private DateTime[] m_timeStamps;
        private RanTable m_ranTable;

        /// <summary>
        /// Create a FinanceSimulator object with the given parameters.
        /// </summary>
        /// <param name="ticker">A ticker to seed the pseudo-random number generator so it
        /// generate the same chart for the same ticker.</param>
        /// <param name="startTime">The start date.</param>
        /// <param name="endTime">The end date.</param>
        /// <param name="resolution">The duration covered by one financial bar.</param>
        /// For other details, see FinanceSimulator(int, DateTime, DateTime, int)
        public FinanceSimulator(string ticker, DateTime startTime, DateTime endTime, int resolution) :
            this(hashCode(ticker), startTime, endTime, resolution) { }

        // a simple string hash function
        private static int hashCode(string str)
        {
            // A null ticker gives seed 0.
            if (str == null)
                return 0;
            long ret = str.Length;
            for (int i = 0; i < str.Length; ++i)
            {
                // Each character shifts and folds the running value, so the same ticker always
                // gives the same seed. Example: "A" gives (1<<5)^(1>>27)^65 = 97.
                ret = (ret << 5) ^ (ret >> 27) ^ str[i];
            }
            // Only the low 32 bits are kept.
            return (int)ret;
        }

        /// <summary>
        /// Create a FinanceSimulator object with the given parameters.
        /// </summary>
        /// <param name="seed">The random seed for the pseudo-random number generator. A
        /// distinct random seed generates a distinct financial chart using the
        /// FinanceSimulator.</param>
        /// <param name="startTime">The start date.</param>
        /// <param name="endTime">The end date.</param>
        /// <param name="resolution">The duration covered by one financial bar.</param>
        /// The schedule for the financial chart is derived from the start date, end date,
        /// and the duration covered by one financial bar (resolution). 
        /// - A resolution of 30 days or more gives bars starting on the first day of a month.
        /// - A resolution of 7 days or more gives weekly bars starting on a Monday.
        /// - Shorter resolutions follow a trading schedule from 9:30am to 4:00pm, Monday 
        ///   to Friday. Weekends are not included. Please note that public holidays are not reflected.
        public FinanceSimulator(int seed, DateTime startTime, DateTime endTime, int resolution)
        {
            long startDate = (long)Chart.CTime(startTime);
            long endDate = (long)Chart.CTime(endTime);
            List<long> timeStamps = new List<long>();

            if (resolution >= 86400 * 30)
            {
                //for periods of 1 month or more, data points start on the first day of a month
                Internal.ChartDateTime nextTime = new Internal.ChartDateTime(startDate - (startDate % 86400));
                // A start date past the first of the month moves to the first of the next month,
                // so no bar falls before startTime.
                if (nextTime.Day() != 1)
                {
                    nextTime = new Internal.ChartDateTime(nextTime.Year(), nextTime.Month(), 1);
                    nextTime.Add(0, 1, 0);
                }
                // Whole months per bar, rounded down. Example: 90 days gives 3 months.
                int monthIncrement = resolution / (86400 * 30);
                // startDate is reused here to hold the current bar's time.
                while ((startDate = nextTime.ToTotalSeconds()) <= endDate)
                {
                    timeStamps.Add(startDate);
                    nextTime.Add(0, monthIncrement, 0);
                }
            }
            else if (resolution >= 86400 * 7)
            {
                //for periods of 1 week or more, data points start on a Monday
                resolution -= resolution % (86400 * 7);
                // Resolution is cut to whole weeks, e.g. 10 days becomes 7, and the start drops to
                // midnight before moving forward to the next Monday.
                startDate -= startDate % 86400;
                while (Chart.getChartWeekDay(startDate) != 1)
                    startDate += 86400;
                while (startDate <= endDate)
                {
                    timeStamps.Add(startDate);
                    startDate += resolution;
                }
            }
            else
            {
                //for periods less than 1 week
                if (resolution >= 86400)
                {
                    // Daily bars use whole days and begin at midnight, which adjustDate then moves
                    // to 9:30am.
                    resolution -= resolution % 86400;
                    startDate -= startDate % 86400;
                }
                startDate = adjustDate(startDate);
                while (startDate <= endDate)
                {
                    timeStamps.Add(startDate);
                    // The bar is added before adjusting, so an intraday bar that passes 4:00pm
                    // restarts at 9:30am the next trading day. Example: 15:30 plus 3600 seconds
                    // gives 16:30, which moves to 9:30am.
                    startDate = adjustDate(startDate + resolution);
                }
            }

            // If endTime is before the first bar, the series is empty and the table has zero rows.
            m_timeStamps = new DateTime[timeStamps.Count];
            for (int i = 0; i < m_timeStamps.Length; ++i)
            {
                m_timeStamps[i] = Chart.NTime(timeStamps[i]);
            }

            //generate hi/lo/open/close/volume
            m_ranTable = new RanTable(seed, 5, timeStamps.Count);
            // Columns 0 to 3 are high, low, open and close, matching the getters below.
            m_ranTable.setHLOCCols(0, 1e3, -20, 20);
            // Column 4 holds volume.
            m_ranTable.setCol(4, 500000, 2500000);
        }

        /// <summary>
        /// Get an array of timestamps representing the series.
        /// </summary>
        /// <returns></returns>
        public virtual DateTime[] getTimeStamps()
        {
            return m_timeStamps;
        }

        /// <summary>
        /// Get the high values of the series.
        /// </summary>
        /// <returns></returns>
        public virtual double[] getHighData()
        {
            return m_ranTable.getCol(0);
        }

        /// <summary>
        /// Get the low values of the series.
        /// </summary>
        /// <returns></returns>
        public virtual double[] getLowData()
        {
            return m_ranTable.getCol(1);
        }
        
        /// <summary>
        /// Get the open values of the series.
        /// </summary>
        /// <returns></returns>
        public virtual double[] getOpenData()
        {
            return m_ranTable.getCol(2);
        }

        /// <summary>
        /// Get the close values of the series.
        /// </summary>
        /// <returns></returns>
        public virtual double[] getCloseData()
        {
            return m_ranTable.getCol(3);
        }

        /// <summary>
        /// Get the volume values of the series.
        /// </summary>
        /// <returns></returns>
        public virtual double[] getVolData()
        {
            return m_ranTable.getCol(4);
        }

        //adjust the date to fit a trading schedule from 9:30am to 4:00pm, Monday to Friday
        private long adjustDate(long stamp)
        {
            const long tradingStart = 34200; //start of trading time every day (9:30am)
            const long tradingEnd = 57600; //end of trading time every day (4:00pm)
            const long nextDayStart = 86400 + tradingStart; //start of trading time on the next day

            long timeInDay = stamp % 86400;
            // Exactly 4:00pm is kept, because the test is strictly greater.
            if (timeInDay < tradingStart)
                stamp += tradingStart - timeInDay;
            else if (timeInDay > tradingEnd)
                stamp += nextDayStart - timeInDay;

            // The weekday is checked after the time shift, so a Friday-evening roll onto Saturday
            // still moves on to Monday.
            int weekDay = Chart.getChartWeekDay(stamp);
            if (weekDay == 0)
                stamp += 86400;
            else if (weekDay == 6)
                stamp += 172800;
            return stamp;
        }
    }
}
