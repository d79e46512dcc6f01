using System;

// ReSharper disable CheckNamespace

namespace ChartDirector
{
    /// <summary>
    /// RanSeries generates series of pseudo-random numbers and series of date/time values.
    /// It is mainly used to create test and demonstration data.
    /// </summary>
    public class RanSeries
    {
        private Internal.RandomGenerator randGen;

        /// <summary>
        /// Create a RanSeries object using the given seed for the pseudo random number generator.
        /// The same seed produces the same sequence of series.
        /// </summary>
        /// <param name="seed">The seed to initialize the random number generator.</param>
        public RanSeries(int seed)
        {
            randGen = new Internal.RandomGenerator(seed);
        }

        /// <summary>
        /// Create a series using uniform random number distribution.
        /// </summary>
        /// <param name="len">The length of the series.</param>
        /// <param name="minValue">The minimum vaule for the series.</param>
        /// <param name="maxValue">The maximum value for the series.</param>
        /// <returns></returns>
        public virtual double[] getSeries(int len, double minValue, double maxValue)
        {
            double[] results = new double[len];
            for (int i = 0; i < len; ++i)
            {
                results[i] = randGen.NextDouble(maxValue - minValue) + minValue;
            }
            return results;
        }

        /// <summary>
        /// Create a random walk series.
        ///
        /// The first number in the series is the start value. Each subsequent number is the
        /// previous number plus a random difference between minDelta and maxDelta. The
        /// numbers are kept within the lower and upper limits.
        /// </summary>
        /// <param name="len">The length of the series.</param>
        /// <param name="startValue">The first value of the series.</param>
        /// <param name="minDelta">The minimum difference between two adjacent values.</param>
        /// <param name="maxDelta">The maximum difference between two adjacent values.</param>
        /// <param name="lowerLimit">The lower limit of the values in the series.</param>
        /// <param name="upperLimit">The upper limit of the values in the series.</param>
        /// <returns></returns>
        public virtual double[] getSeries2(int len, double startValue, double minDelta, double maxDelta, double lowerLimit, double upperLimit)
        {
            double[] results = new double[len];
            for (int i = 0; i < len; ++i)
            {
                results[i] = startValue;
                startValue = randNextValue(startValue, minDelta, maxDelta, lowerLimit, upperLimit);
            }
            return results;
        }

        /// <summary>
        /// getSeries2(int, double, double, double, double, double)
        /// </summary>
        public virtual double[] getSeries2(int len, double startValue, double minDelta, double maxDelta, double lowerLimit)
        {
            return getSeries2(len, startValue, minDelta, maxDelta, lowerLimit, 1E308);
        }

        /// <summary>
        /// getSeries2(int, double, double, double, double)
        /// </summary>
        public virtual double[] getSeries2(int len, double startValue, double minDelta, double maxDelta)
        {
            return getSeries2(len, startValue, minDelta, maxDelta, -1E308, 1E308);
        }

        /// <summary>
        /// getSeries2(int, double, double, double, double, double)
        /// </summary>
        /// <returns></returns>
        public virtual double[] getSeries(int len, double startValue, double minDelta, double maxDelta, double lowerLimit,
            double upperLimit)
        {
            return getSeries2(len, startValue, minDelta, maxDelta, lowerLimit, upperLimit);
        }

        /// <summary>
        /// getSeries2(int, double, double, double, double)
        /// </summary>
        public virtual double[] getSeries(int len, double startValue, double minDelta, double maxDelta, double lowerLimit)
        {
            return getSeries2(len, startValue, minDelta, maxDelta, lowerLimit);
        }

        /// <summary>
        /// getSeries2(int, double, double, double)
        /// </summary>
        public virtual double[] getSeries(int len, double startValue, double minDelta, double maxDelta)
        {
            return getSeries2(len, startValue, minDelta, maxDelta);
        }

        private double randNextValue(double currentValue, double minDelta, double maxDelta, double lowerLimit, double upperLimit)
        {
            double ret = 0;
            for (int i = 0; i < 10; ++i)
            {
                ret = currentValue + randGen.NextDouble(maxDelta - minDelta) + minDelta;
                if ((ret >= lowerLimit) && (ret <= upperLimit))
                    break;
            }
            if (ret < lowerLimit)
                return lowerLimit;
            if (ret > upperLimit)
                return upperLimit;
            return ret;
        }

        /// <summary>
        /// Create a series representing date/time values.
        ///
        /// If the time increment is less than 30 days and weekDayOnly is false, the values are
        /// evenly spaced by the time increment. Otherwise, the increment is applied as a
        /// calendar increment of years, months, days, hours, minutes and seconds, where 30 days
        /// count as one month and 12 months as one year.
        /// </summary>
        /// <param name="len">The length of the series.</param>
        /// <param name="startTime">The date/time of the first element of the series specified as 
        /// a chart time.</param>
        /// <param name="tickInc">The time increment between two adjacent items in the series. If negative, 
        /// the series will go backwards in time.</param>
        /// <param name="weekDayOnly">If true, the series will not contain any Saturday or 
        /// Sunday.</param>
        /// <returns></returns>
        public virtual double[] getDateSeries(int len, double startTime, double tickInc, bool weekDayOnly)
        {
            double[] results = new double[len];
            if ((tickInc < 86400 * 30) && !weekDayOnly)
            {
                //evenly spaced values
                for (int i = 0; i < len; ++i)
                {
                    results[i] = startTime;
                    startTime += tickInc;
                }
                return results;
            }

            //split the increment into years, months, days, hours, minutes and seconds
            long t = (long)Internal.MathUtil.Round(tickInc);
            bool increaseMode = (t >= 0);
            if (!increaseMode)
                t = -t;

            int secondInc = (int)(t % 60);
            t /= 60;
            int minuteInc = (int)(t % 60);
            t /= 60;
            int hourInc = (int)(t % 24);
            t /= 24;
            int dayInc = (int)(t % 30);
            t /= 30;
            int monthInc = (int)(t % 12);
            int yearInc = (int)(t / 12);

            Internal.ChartDateTime dateTime = new Internal.ChartDateTime((long)Internal.MathUtil.Round(startTime));

            //create date/time series
            for (int i = 0; i < len; ++i)
            {
                results[i] = dateTime.ToTotalSeconds();

                do
                {
                    if (increaseMode)
                        dateTime.Add(yearInc, monthInc, dayInc, hourInc, minuteInc, secondInc);
                    else
                        dateTime.Subtract(yearInc, monthInc, dayInc, hourInc, minuteInc, secondInc);
                } while (weekDayOnly && ((dateTime.DayOfWeek() == 0) || (dateTime.DayOfWeek() == 6)));
            }

            return results;
        }

        /// <summary>
        /// getDateSeries(int, double, double, bool)
        /// </summary>
        public virtual double[] getDateSeries(int len, double startTime, double tickInc)
        {
            return getDateSeries(len, startTime, tickInc, false);
        }

        /// <summary>
        /// getDateSeries(int, double, double, bool)
        /// </summary>
        public virtual System.DateTime[] getDateSeries(int len, System.DateTime startTime, double tickInc, bool weekDayOnly)
        {
            return Chart.NTime(getDateSeries(len, Chart.CTime(startTime), tickInc, weekDayOnly));
        }

        /// <summary>
        /// getDateSeries(int, double, double, bool)
        /// </summary>
        public virtual System.DateTime[] getDateSeries(int len, System.DateTime startTime, double tickInc)
        {
            return getDateSeries(len, startTime, tickInc, false);
        }

        /// <summary>
        /// Create a 2D series using uniform random number distribution.
        ///
        /// The 2D series is a random surface where adjacent values are correlated. The 2D 
        /// series is normalized to the given range.
        /// </summary>
        /// <param name="xLen">The number of items in the X-axis.</param>
        /// <param name="yLen">The number of items in the Y-axis.</param>
        /// <param name="minValue">The minimum vaule for the series.</param>
        /// <param name="maxValue">The maximum value for the series.</param>
        /// <returns></returns>
        public virtual double[] get2DSeries(int xLen, int yLen, double minValue, double maxValue)
        {
            double[] ret = getSeries(xLen * yLen, -1, 1);
            if ((ret == null) || (ret.Length == 0))
                return ret;

            //calculate cumulative sums to produce a correlated series
            double minVal = ret[0];
            double maxVal = ret[0];
            for (int yPos = 0; yPos < yLen; yPos++)
            {
                int offset = yPos * xLen;
                for (int xPos = 0; xPos < xLen; xPos++)
                {
                    int pos = offset + xPos;
                    if (pos != 0)
                    {
                        if (yPos == 0)
                            ret[pos] += ret[pos - 1];
                        else if (xPos == 0)
                            ret[pos] += ret[pos - xLen];
                        else
                            ret[pos] += (ret[pos - 1] + ret[pos - xLen]) / 2;

                        minVal = Math.Min(minVal, ret[pos]);
                        maxVal = Math.Max(maxVal, ret[pos]);
                    }
                }
            }

            //normalize to range given
            double rangeVal = maxVal - minVal;
            if (rangeVal == 0)
            {
                double v = (maxValue + minValue) / 2;
                for (int i = 0; i < ret.Length; ++i)
                {
                    ret[i] = v;
                }
            }
            else
            {
                double k = (maxValue - minValue) / rangeVal;
                double d = minValue - minVal * k;
                for (int i = 0; i < ret.Length; ++i)
                {
                    ret[i] = ret[i] * k + d;
                }
            }

            return ret;
        }

        /// <summary>
        /// Create a series using Gaussian distribution.
        /// </summary>
        /// <param name="len">The length of the series.</param>
        /// <param name="mean">The mean of the distribution.</param>
        /// <param name="stdDev">The standard deviation of the distribution.</param>
        /// <returns></returns>
        public virtual double[] getGaussianSeries(int len, double mean, double stdDev)
        {
            double[] ret = new double[len];

            //Use Box-Muller algorithm to generate a pair of independent, standard, normally distributed random numbers
            for (int i = 0; i < len; i += 2)
            {
                double x1, x2, w;
                do
                {
                    x1 = randGen.NextDouble(2.0) - 1;
                    x2 = randGen.NextDouble(2.0) - 1;
                    w = x1 * x1 + x2 * x2;
                } while ((w > 1.0) || (w == 0));

                //adjust the numbers with mean and standard deviation
                w = Math.Sqrt(-2 * Math.Log(w) / w) * stdDev;
                ret[i] = x1 * w + mean;
                if (i + 1 < len)
                    ret[i + 1] = x2 * w + mean;
            }

            return ret;
        }
    }
}
