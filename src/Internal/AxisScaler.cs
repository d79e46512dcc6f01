/*
 * Computes an axis range and its major and minor tick positions for linear, log or date scales
 * from a data range. ComputeRange normalizes the input: step counts become at least one, log
 * ranges are kept off zero, dates are kept non-negative, all-negative log ranges are negated and
 * reversed ranges are swapped. For the chosen scale it first widens the range by margins, then
 * picks a step and rounds the ends to ticks when the rounding modes ask. applyScales then stores
 * the tick arrays in fields that GetMajorTicks and GetMinorTicks read back, and each ComputeRange
 * call overwrites them. The setters take effect only on later ComputeRange calls, and 1.7E+308
 * marks a margin or zero affinity as unset.
 */
using System;

namespace ChartDirector.Internal
{
    class AxisScaler
    {
        /// <summary>
        /// ComputeRange handles LogScale and DateScale separately, and every other value, AutoScale
        /// included, falls to the linear path of its switch.
        /// </summary>
        internal const int AutoScale = 0;
        internal const int LinearScale = 1;
        internal const int DateScale = 2;
        internal const int LogScale = 3;

        /// <summary>
        /// Holds a tick step and the spacing of the finer ticks within it.
        /// </summary>
        private class AxisStep
        {
            /// <summary>
            /// Value is the major step and Spacing the finer spacing within it; selectNiceStep
            /// returns them equal when span2 is 1 or less.
            /// </summary>
            internal double Value;
            internal double Spacing;

            internal AxisStep(double value, double spacing)
            {
                Value = value;
                Spacing = spacing;
            }
        }

        /// <summary>
        /// Holds the aligned starting point and the interval of date ticks.
        /// </summary>
        private class DateTick
        {
            /// <summary>
            /// Start is a calendar-aligned time in seconds and Interval the finer stepping that
            /// fixDateAxisScale uses to walk the first tick back toward axis.Min.
            /// </summary>
            internal double Start;
            internal double Interval;

            internal DateTick(double start, double interval)
            {
                Start = start;
                Interval = interval;
            }
        }

        /// <summary>
        /// The value range of an axis.
        /// </summary>
        internal class AxisRange
        {
            /// <summary>
            /// The margin and scale methods change Min and Max of one instance in place, and
            /// ComputeRange returns that same instance.
            /// </summary>
            internal double Min;
            internal double Max;

            internal AxisRange(double min, double max)
            {
                Min = min;
                Max = max;
            }
        }

        /// <summary>
        /// Rounds a log value to a nice step (1, 2, 5 or 10 times a power of ten).
        /// </summary>
        private AxisStep selectNiceStep(double span, int span2)
        {
            double tickStep;

            // The span is split into a power of ten and a mantissa in [1,10), and the mantissa is
            // rounded up to 1, 2, 5 or 10, with a small slack so that values a hair above a
            // boundary stay on it. Example: span 37 gives exponent 1 and mantissa 3.7, so the
            // mantissa becomes 5 and the major step 50.
            double mantissa = Math.Log10(span);
            int exponent = (int)Math.Floor(mantissa);
            mantissa = Math.Pow(10, mantissa - exponent);
            if (mantissa <= 1.0000001)
            {
                mantissa = 1;
            }
            else if (mantissa <= 2.0000001)
            {
                mantissa = 2;
            }
            else if (mantissa <= 5.0000001)
            {
                mantissa = 5;
            }
            else
            {
                mantissa = 10;
            }

            double majorTickStep = mantissa * Math.Pow(10, exponent);

            // With span2 1 or less there is one spacing per step; a step of 5 with fewer than 5
            // parts is halved (50 with span2 2 gives 25). Otherwise the step is divided by span2
            // and rounded again.
            if (span2 <= 1)
            {
                tickStep = majorTickStep;
            }
            else if (5 == mantissa && span2 < 5)
            {
                tickStep = majorTickStep / 2;
            }
            else
            {
                // The recursive call passes 0 for span2, so it takes the first branch and does not
                // recurse further. Example: major step 50 with span2 10 rounds 5 to a spacing of
                // 5.
                tickStep = selectNiceStep(majorTickStep / span2, 0).Spacing;
            }

            return new AxisStep(majorTickStep, tickStep);
        }

        /// <summary>
        /// Selects a linear step. If the range spans zero and an end is rounded to ticks, the step is chosen so
        /// that zero falls on a tick.
        /// </summary>
        private AxisStep selectLinearStep(double max, double min, int stepCount, int minorCount)
        {
            // The zero-aligning search runs only when the range strictly crosses zero and at least
            // one end-rounding mode is not 0; otherwise the span is simply divided evenly.
            if (min >= 0 || max <= 0 || (maxZigZagMode() == 0 && minZigZagMode() == 0))
            {
                return selectNiceStep((max - min) / stepCount, minorCount);
            }

            // At least two steps are needed so that both the positive and the negative side can
            // receive one.
            if (stepCount < 2)
            {
                stepCount = 2;
            }

            // Splits the steps between the two sides in proportion to the positive share of the
            // range. Example: max 80, min -20 and 5 steps give ceil(0.8 * 5) = 4 positive steps
            // and 1 negative step.
            int positiveSteps = (int)MathUtil.ceil(max / (max - min) * stepCount);
            // Each side keeps at least one step, which also keeps stepCount - positiveSteps above
            // zero for the division below.
            if (positiveSteps == 0)
            {
                positiveSteps = 1;
            }
            else if (positiveSteps == stepCount)
            {
                positiveSteps--;
            }

            // The larger per-step size is taken so that both sides fit in their steps. Example:
            // max(80/4, 20/1) = 20, so ticks at multiples of 20 include zero.
            return selectNiceStep(Math.Max(max / positiveSteps, -min / (stepCount - positiveSteps)), minorCount);
        }

        /// <summary>
        /// Extends the value range of a linear axis using the margins
        /// </summary>
        private void fixLinearScaleMargin(AxisRange axis)
        {
            // An empty range is widened by half the magnitude of its value on each side. A value
            // of 0 gives the range 0 to 100.
            if (axis.Min == axis.Max)
            {
                axis.Max += Math.Abs(axis.Min / 2.0);
                axis.Min -= Math.Abs(axis.Min / 2.0);

                if (axis.Min == 0)
                {
                    axis.Max = 100;
                }
            }

            // get axis margin
            double lowMargin = (topMargin == 1.7E+308) ? defaultTopMargin : topMargin;
            // Margins left at the 1.7E+308 sentinel use the defaults. The value read from
            // topMargin is added at Max and the one from bottomMargin is taken off Min.
            double highMargin = (bottomMargin == 1.7E+308) ? defaultBottomMargin : bottomMargin;
            // This multiplier is the zero affinity. With the default defaultMargin of 0, the zero
            // test below can only pull an end to zero once a positive multiplier is set.
            double axisMargin = (marginMultiplier == 1.7E+308) ? defaultMargin : marginMultiplier;

            // Start the axis from zero if the data is close enough to zero.
            if (axis.Min > 0 && axis.Max * axisMargin >= axis.Min)
            {
                // Example: min 80, max 100 and multiplier 0.8 give 100 * 0.8 = 80 >= 80, so the
                // axis starts at 0.
                axis.Min = 0;
            }
            else if (axis.Max < 0 && axis.Min * axisMargin <= axis.Max)
            {
                axis.Max = 0;
            }

            // No margin is added beyond an end that sits at zero.
            if (axis.Min == 0)
            {
                highMargin = 0;
            }

            if (axis.Max == 0)
            {
                lowMargin = 0;
            }

            // Extends the axis range
            if (lowMargin != 0 || highMargin != 0)
            {
                // A margin sum of 1 or more is ignored, since the divisor 1 - lowMargin -
                // highMargin would be zero or negative.
                if ((highMargin + lowMargin) < 1)
                {
                    // Each margin is a share of the widened range. Example: range 0 to 100 with
                    // lowMargin 0.1 and highMargin 0 gives 100 * 0.1 / 0.9 = 11.1, so Max becomes
                    // 111.1.
                    double newMin = (axis.Max - axis.Min) * lowMargin / (1 - lowMargin - highMargin);
                    double newMax = (axis.Max - axis.Min) * highMargin / (1 - lowMargin - highMargin);

                    // A range that does not cross zero is not pushed across it by the margin, so
                    // Min stays at or above 0 and Max at or below 0.
                    if (axis.Min >= 0)
                    {
                        axis.Max += newMin;
                        axis.Min = Math.Max(0, axis.Min - newMax);
                    }
                    else if (axis.Max <= 0)
                    {
                        axis.Max = Math.Min(0, axis.Max + newMin);
                        axis.Min -= newMax;
                    }
                    else
                    {
                        axis.Max += newMin;
                        axis.Min -= newMax;
                    }
                }
            }
        }

        /// <summary>
        /// Do auto linear scaling
        /// </summary>
        private void fixLinearAxisScale(AxisRange axis, int majorSteps, int minorSteps)
        {
            double calculated_min;
            double tickStep;
            double alignment;

            // With one major step or fewer, the minor count alone sets a spacing, and the range is
            // spanned by a single step from the floored Min to the ceiled Max. Example: 3 to 47
            // with 5 minor steps gives 8.8, rounded up to 10, so calculated_min is 0 and tickStep
            // is 50.
            if (majorSteps <= 1)
            {
                alignment = selectLinearStep(axis.Max, axis.Min, minorSteps, 1).Spacing;
                // minIncrement is a floor on the spacing, and it is rounded up to a nice step when
                // it is used.
                if (alignment < minIncrement)
                {
                    alignment = selectNiceStep(minIncrement, 1).Value;
                }

                calculated_min = Math.Floor(axis.Min / alignment) * alignment;
                tickStep = Math.Ceiling(axis.Max / alignment) * alignment - calculated_min;
                // With a single minor step the spacing equals the whole step, so no finer ticks
                // fall inside it.
                if (minorSteps == 1)
                {
                    alignment = tickStep;
                }
            }
            else
            {
                // Example: 3 to 47 with 5 major steps and 1 minor step gives a step and spacing of
                // 10.
                AxisStep step = selectLinearStep(axis.Max, axis.Min, majorSteps, minorSteps);
                tickStep = step.Value;
                alignment = step.Spacing;

                // A step below minIncrement is replaced by nice(minIncrement) for both step and
                // spacing. If only the spacing is too small, it is raised to minIncrement or to
                // nice(minIncrement), and the code falls back to the whole step depending on the
                // compareDouble result.
                if (tickStep < minIncrement)
                {
                    tickStep = selectNiceStep(minIncrement, 1).Value;
                    alignment = tickStep;
                }
                else if (alignment < minIncrement)
                {
                    if (MathUtil.compareDouble(tickStep, minIncrement, 0.0001))
                    {
                        alignment = minIncrement;
                    }
                    else
                    {
                        alignment = selectNiceStep(minIncrement, 1).Value;
                        if (!MathUtil.compareDouble(tickStep, alignment, 0.0001))
                        {
                            alignment = tickStep;
                        }
                    }
                }

                // The first tick is Min floored to a multiple of the step, for example 3 floored
                // to 0.
                calculated_min = Math.Floor(axis.Min / tickStep) * tickStep;
            }

            // Any mode other than 0 rounds the end here, so the unset value -1 counts as rounding.
            // fixDateAxisScale instead tests for 1.
            if (minZigZagMode() != 0)
            {
                axis.Min = calculated_min;
            }

            if (maxZigZagMode() != 0)
            {
                // Max is raised to the next tick. The 1e-10 keeps a Max that already sits on a
                // tick, within rounding error, from moving one step further. Example: 47 with step
                // 10 from 0 becomes 50.
                axis.Max = calculated_min + Math.Ceiling((axis.Max - calculated_min) / tickStep - 1e-10) * tickStep;
            }

            // Minor ticks are generated at alignment, which can differ from tickStep when the
            // major step spans several spacings.
            applyScales(new LinearTickGenerator(), axis.Min, axis.Max, calculated_min, tickStep, alignment);
        }

        /// <summary>
        /// Extends the value range of a log axis using the margins
        /// </summary>
        private void fixLogScaleMargin(AxisRange axis)
        {
            // Same empty-range widening as the linear margin: half the value on each side, or 0 to
            // 100 for zero.
            if (axis.Min == axis.Max)
            {
                axis.Max += Math.Abs(axis.Min / 2.0);
                axis.Min -= Math.Abs(axis.Min / 2.0);

                if (axis.Min == 0)
                {
                    axis.Max = 100;
                }
            }

            // A logarithm needs a positive Min, so a non-positive one is set to four decades below
            // Max.
            if (axis.Min <= 0)
            {
                axis.Min = axis.Max / 10000;
            }

            double lowMargin = (topMargin == 1.7E+308) ? defaultTopMargin : topMargin;
            double highMargin = (bottomMargin == 1.7E+308) ? defaultBottomMargin : bottomMargin;

            // The margins are applied to the logarithm of the range, so they scale Max and Min by
            // a factor. Example: 1 to 100 with both margins 0.1 gives 100^(0.1/0.8), about 1.78,
            // so the range becomes about 0.56 to 178.
            if (lowMargin != 0 || highMargin != 0)
            {
                if ((highMargin + lowMargin) < 1)
                {
                    double logMax = Math.Log(axis.Max);
                    double logMin = Math.Log(axis.Min);
                    double newMax = (logMax - logMin) * lowMargin / (1 - lowMargin - highMargin);
                    double newMin = (logMax - logMin) * highMargin / (1 - lowMargin - highMargin);
                    logMax += newMax;
                    logMin -= newMin;
                    axis.Max = Math.Exp(logMax);
                    axis.Min = Math.Exp(logMin);
                }
            }
        }

        /// <summary>
        /// Rounds a log value down to 1, 2 or 5 in its decade.
        /// </summary>
        private double floorLog125Tick(double value, double tolerance)
        {
            // Rounds down within a decade to the decade start or to the two marks given by
            // LogTickGenerator's constants. A fraction within tolerance of the next decade rounds
            // up to it.
            double decade = Math.Floor(value);
            double fraction = value - decade;
            if (fraction > 1 - tolerance)
            {
                return decade + 1;
            }

            if (fraction > LogTickGenerator.Log10Of5 - tolerance)
            {
                return decade + LogTickGenerator.Log10Of5;
            }

            if (fraction > LogTickGenerator.Log10Of2 - tolerance)
            {
                return decade + LogTickGenerator.Log10Of2;
            }

            return decade;
        }

        /// <summary>
        /// Rounds a log value up to 1, 2 or 5 in its decade.
        /// </summary>
        private double ceilLog125Tick(double value, double tolerance)
        {
            // The mirror of floorLog125Tick. A fraction just above a mark, within tolerance, stays
            // on that mark instead of moving up.
            double decade = Math.Floor(value);
            double fraction = value - decade;
            if (fraction > LogTickGenerator.Log10Of5 + tolerance)
            {
                return decade + 1;
            }

            if (fraction > LogTickGenerator.Log10Of2 + tolerance)
            {
                return decade + LogTickGenerator.Log10Of5;
            }

            if (fraction > tolerance)
            {
                return decade + LogTickGenerator.Log10Of2;
            }

            return decade;
        }

        /// <summary>
        /// Rounds a log value down to a whole mantissa.
        /// </summary>
        private double floorLogTick(double value, double tolerance)
        {
            // Rounds the mantissa down to a whole number. The tolerance keeps a value that sits on
            // a whole mantissa from dropping below it. Example: 2.5 gives floor(10^0.5) = 3, which
            // is 2 + log10(3), or 300.
            double decade = Math.Floor(value);
            return decade + Math.Log10(Math.Floor(Math.Pow(10, value - decade + tolerance)));
        }

        /// <summary>
        /// Rounds a log value up to a whole mantissa.
        /// </summary>
        private double ceilLogTick(double value, double tolerance)
        {
            // Rounds the mantissa up to a whole number. Example: 2.5 gives ceil(3.162) = 4, which
            // is 2 + log10(4), or 400.
            double decade = Math.Floor(value);
            return decade + Math.Log10(Math.Ceiling(Math.Pow(10, value - decade - tolerance)));
        }

        /// <summary>
        /// Do auto log scaling. Narrow ranges are scaled linearly.
        /// </summary>
        private void fixLogAxisScale(AxisRange axis, int logNoOfDecades, int linearNoOfSteps)
        {
            // ft and id are the base-10 logarithms of Max and Min, and scaling works on these
            // until the ticks are converted back.
            double ft = Math.Log10(axis.Max);
            double id = Math.Log10(axis.Min);

            // A range under 0.8 decades, a ratio below about 6.3, is scaled linearly, with
            // logNoOfDecades used as the major step count.
            if (ft - id < 0.8)
            {
                fixLinearAxisScale(axis, logNoOfDecades, linearNoOfSteps);
                // Log scaling continues only if linear scaling moved Min to 0. It then uses the ft
                // and id computed before the call.
                if (axis.Min != 0)
                {
                    return;
                }
            }

            double tickStep;
            double minTickInc;
            double scaledStep;
            double @base;

            // stepCount is the number of decades per major step and chooses one of three regimes.
            // Below 0.05 ticks fall on whole mantissas, below 0.3 on the 1-2-5 marks, and
            // otherwise on whole decades.
            double stepCount = (ft - id) / logNoOfDecades;
            if (stepCount < 0.05)
            {
                // The first tick is Min rounded down to a whole mantissa. When minIncrement is
                // set, the first tick is raised to at least its log, rounded up.
                @base = floorLogTick(id, 1e-06);
                if (minIncrement > 0)
                {
                    double minInc1 = Math.Log10(minIncrement);
                    if (@base < minInc1)
                    {
                        @base = ceilLogTick(minInc1, 1e-06);
                    }
                }

                // These sentinel values of tickStep tell the max-rounding below which rounding to
                // use: 1.5E+308 for whole mantissas and 1.6E+308 for 1-2-5 marks.
                tickStep = 1.5E+308;
                minTickInc = 0;
            }
            else if (stepCount < 0.3)
            {
                @base = floorLog125Tick(id, 1e-06);

                if (minIncrement > 0)
                {
                    double minInc2 = Math.Log10(minIncrement);
                    if (@base < minInc2)
                    {
                        @base = ceilLog125Tick(minInc2, 1e-06);
                    }
                }

                tickStep = 1.6E+308;

                // The minor spacing becomes the 1.5E+308 sentinel only when linearNoOfSteps * 0.3
                // / stepCount is at least 6, and 0 otherwise.
                minTickInc = (linearNoOfSteps * 0.3) / stepCount >= 6 ? 1.5E+308 : 0;
            }
            else
            {
                // Ticks start at a whole decade, raised to the decade of minIncrement, rounded up,
                // when that is larger.
                @base = Math.Floor(id);
                if (minIncrement > 0)
                {
                    @base = Math.Max(@base, Math.Ceiling(Math.Log10(minIncrement) - 1e-06));
                }

                // The major step is a whole number of decades. Example: 1 to 1e6 with 3 steps
                // gives stepCount 2 and a tick every 2 decades.
                tickStep = Math.Ceiling(stepCount);
                scaledStep = tickStep;

                if (tickStep > 1)
                {
                    for (int ii = 1; ii < (tickStep / 2); ++ii)
                    {
                        if (MathUtil.compareDouble(tickStep, ii, 1e-05)
                            && ((tickStep / ii) < linearNoOfSteps))
                        {
                            scaledStep = (long)MathUtil.ceil(tickStep / ii);
                            break;
                        }
                    }
                }
                else
                {
                    // With at most one decade per step, the ratio of linear steps to decades
                    // chooses the minor sentinel: 20 or more gives 1.5E+308, and 3 or more with
                    // several steps gives 1.6E+308.
                    double logstep = linearNoOfSteps / stepCount;
                    if (logstep >= 20)
                    {
                        scaledStep = 1.5E+308;
                    }
                    else if (logstep >= 3 && linearNoOfSteps > 1)
                    {
                        scaledStep = 1.6E+308;
                    }
                }

                // scaledStep becomes the minor spacing passed to applyScales.
                minTickInc = scaledStep;
            }

            // Min is rounded to the first tick and id moves with it, so the tick range starts
            // there.
            if (minZigZagMode() != 0)
            {
                id = @base;
                axis.Min = Math.Pow(10, id);
            }

            if (maxZigZagMode() != 0)
            {
                // Max is raised to the next tick of the regime. Example: base 0, ft 5.3 and step 2
                // give 0 + ceil(2.65) * 2 = 6, so Max becomes 1e6.
                if (tickStep == 1.6E+308)
                {
                    ft = ceilLog125Tick(ft, 1e-06);
                }
                else if (tickStep == 1.5E+308)
                {
                    ft = ceilLogTick(ft, 1e-06);
                }
                else
                {
                    ft = @base + Math.Ceiling((ft - @base) / tickStep) * tickStep;
                }
                axis.Max = Math.Pow(10, ft);
            }

            // The ticks are generated in log space, and applyScales' fallback of the two ends is
            // in log space too.
            applyScales(new LogTickGenerator(), id, ft, @base, tickStep, minTickInc);

            // Each position is turned back into a value with 10^x, so both tick arrays hold values
            // on return.
            for (int ii = 0; ii < majorTickPositons.Length; ++ii)
            {
                majorTickPositons[ii] = Math.Pow(10, majorTickPositons[ii]);
            }

            // convert the minor positions into actual values.
            for (int ii = 0; ii < helperTickPositons.Length; ++ii)
            {
                helperTickPositons[ii] = Math.Pow(10, helperTickPositons[ii]);
            }
        }

        /// <summary>
        /// Selects a date step in seconds and the spacing of the finer ticks within it.
        /// </summary>
        private AxisStep selectTickPara(double effectiveStep, int stepCount)
        {
            // Steps shorter than the smallest table entry use the plain 1-2-5 rounding on seconds.
            if (effectiveStep < dateStepTable[0][0])
            {
                return selectNiceStep(effectiveStep, stepCount);
            }

            // 31104000 is 360 * 86400, so years are rounded as numbers and scaled back to seconds.
            if (effectiveStep > dateStepTable[dateStepTable.Length - 1][0])
            {
                // scale in units of 360-day years
                double years = effectiveStep / 360 / 86400;
                AxisStep val = selectNiceStep(years, stepCount);
                val.Value *= 31104000;
                val.Spacing *= 31104000;
                return val;
            }

            // The rows are in ascending order of their first entry, so the first row at or above
            // effectiveStep gives the smallest preferred step that is large enough.
            for (int ii = 0; ii < dateStepTable.Length; ++ii)
            {
                // Each row holds a preferred step followed by the finer spacings that can be used with it.
                int[] linearStepArray = dateStepTable[ii];

                if (effectiveStep <= linearStepArray[0])
                {
                    double tickStep = linearStepArray[0];

                    // Pick the first spacing that is larger than the wanted minor spacing.
                    double tickInc = tickStep / stepCount * effectiveStep
                        / linearStepArray[0];
                    // tickInc works out to effectiveStep / stepCount. Example: 700 with 4 steps
                    // picks row 1200 and tickInc 175, and the first entry above it is 300. With 1
                    // step no entry exceeds 700, so the spacing stays 1200.
                    for (int jj = 1; jj < linearStepArray.Length; ++jj)
                    {
                        // A 0 fills an unused slot in a row and is skipped.
                        if (linearStepArray[jj] != 0 && tickInc < linearStepArray[jj])
                        {
                            tickStep = linearStepArray[jj];
                            break;
                        }
                    }

                    return new AxisStep(linearStepArray[0], tickStep);
                }
            }

            return new AxisStep(effectiveStep, effectiveStep);
        }

        /// <summary>
        /// Extends the value range of a date axis using the margins
        /// </summary>
        private void fixDateScaleMargin(AxisRange axis)
        {
            // An empty date range is widened by a minute each way. If that would go below time 0,
            // the range is set to 0 to 120 instead.
            if (axis.Min == axis.Max)
            {
                axis.Max += 60;
                axis.Min -= 60;
                if (axis.Min < 0)
                {
                    axis.Min = 0;
                    axis.Max = 120;
                }
            }

            // Unlike the linear and log margins, unset date margins default to 0.
            double lowMargin = (topMargin == 1.7E+308) ? 0 : topMargin;
            double highMargin = (bottomMargin == 1.7E+308) ? 0 : bottomMargin;

            if (lowMargin != 0 || highMargin != 0)
            {
                if ((highMargin + lowMargin) < 1)
                {
                    // Max is widened first, so Min's share is computed from the widened span.
                    // Example: 0 to 1000 with both margins 0.1 moves Max to 1125, and Min is then
                    // clamped at 0.
                    axis.Max += (axis.Max - axis.Min) * lowMargin / (1 - lowMargin - highMargin);
                    axis.Min -= (axis.Max - axis.Min) * highMargin / (1 - lowMargin - highMargin);
                    axis.Min = Math.Max(0, axis.Min);
                }
            }
        }

        /// <summary>
        /// Aligns the start of date ticks to a calendar boundary that suits the step.
        /// </summary>
        private DateTick adjustIntervalBasedOnTimeStep(double start, double step, double span)
        {
            // start is rounded up to whole seconds and split into calendar fields, and each branch
            // builds a boundary from some of these fields.
            ChartDateTime dt = new ChartDateTime((long)MathUtil.ceil(start));
            int year = dt.Year();
            int month = dt.Month();
            int day = dt.Day();
            int hour = dt.Hour();
            int minute = dt.Minute();

            // Steps of a 360-day year or longer start at 1 January and step by a year.
            if (step >= 31104000)
            {
                return new DateTick(
                    new ChartDateTime(year, 1, 1).ToTotalSeconds(),
                    31104000);
            }

            if (step >= 2592000)
            {
                // Month-range steps start at the year when the span covers at least three steps
                // and a 360-day year. Otherwise they start at the month with a finer interval of
                // 30 days.
                if (span >= 3 * step && span >= 31104000)
                {
                    return new DateTick(
                        new ChartDateTime(year, 1, 1).ToTotalSeconds(),
                        step);
                }

                return new DateTick(
                    new ChartDateTime(year, month, 1).ToTotalSeconds(),
                    2592000);
            }

            // Day-range steps start at midnight of the start day and step by 86400.
            if (step >= 86400)
            {
                return new DateTick(
                        new ChartDateTime(year, month, day).ToTotalSeconds(),
                        86400);
            }
            else if (step >= 3600)
            {
                // Hour-range steps start at the day when the span covers three steps and a day.
                // Otherwise they start at the hour, stepping by 3600.
                if (span >= 3 * step && span >= 86400)
                {
                    return new DateTick(
                        new ChartDateTime(year, month, day).ToTotalSeconds(),
                        step);
                }

                return new DateTick(
                        new ChartDateTime(year, month, day, hour, 0, 0).ToTotalSeconds(),
                        3600);
            }
            else if (step >= 60)
            {
                // Minute-range steps follow the same rule one level down, aligning to the hour or
                // to the minute.
                if (span >= 3 * step && span >= 3600)
                {
                    return new DateTick(
                        new ChartDateTime(year, month, day, hour, 0, 0).ToTotalSeconds(),
                        step);
                }

                return new DateTick(
                        new ChartDateTime(year, month, day, hour, minute, 0).ToTotalSeconds(),
                        60);
            }
            else
            {
                // Sub-minute steps above one second align to the minute. Steps of one second or
                // less just floor the start.
                if (step > 1)
                {
                    return new DateTick(
                        new ChartDateTime(year, month, day, hour, minute, 0).ToTotalSeconds(),
                        step);
                }

                return new DateTick(Math.Floor(start), step);
            }
        }

        /// <summary>
        /// Do auto date scaling
        /// </summary>
        private void fixDateAxisScale(AxisRange axis, int majorSteps, int minorSteps)
        {
            // majorSteps is at least 1 after ComputeRange, so the division is defined.
            double tickSpan = axis.Max - axis.Min;
            AxisStep tickPara = selectTickPara(tickSpan / majorSteps, minorSteps);

            double tickStep = tickPara.Value;
            double alignment = tickPara.Spacing;

            // Some table steps are promoted on long spans: 180 days becomes a year on spans of 3
            // years or more, 10 or 15 days becomes 30 days on spans of 90 days or more, and 12
            // hours becomes a day on spans of 2 days or more.
            if (tickStep == 15552000 && tickSpan >= 93312000)
            {
                tickStep = 31104000;
            }
            else if (tickStep == 864000 && tickSpan >= (7776000))
            {
                tickStep = 2592000;
            }
            else if (tickStep == 1296000 && tickSpan >= 7776000)
            {
                tickStep = 2592000;
            }
            else if (tickStep == 43200 && tickSpan >= 172800)
            {
                tickStep = 86400;
            }
            else if (tickStep <= 0)
            {
                // A non-positive step, which an empty span gives, is replaced by the whole span.
                tickStep = axis.Max - axis.Min;
            }

            // Same minIncrement handling as the linear case, but using date steps; a spacing equal
            // to the step is left alone.
            if (tickStep < minIncrement)
            {
                tickStep = selectTickPara(minIncrement, 1).Value;
                alignment = tickStep;
            }
            else if (!(alignment == tickStep) && alignment < minIncrement)
            {
                if (MathUtil.compareDouble(tickStep, minIncrement, 0.0001))
                {
                    alignment = minIncrement;
                }
                else
                {
                    alignment = selectTickPara(minIncrement, 1).Value;
                    if (!MathUtil.compareDouble(tickStep, alignment, 0.0001))
                    {
                        alignment = tickStep;
                    }
                }
            }

            // effectiveStep holds the calendar-aligned first tick, and scaledStep the finer
            // interval for the walk-back below.
            DateTick stepPara = adjustIntervalBasedOnTimeStep(axis.Min, tickStep, tickSpan);
            double effectiveStep = stepPara.Start;
            double scaledStep = stepPara.Interval;

            double calculated_max;
            // Moves the start forward by whole steps while the next tick still lies at or before
            // axis.Min.
            while ((calculated_max = ChartTimeMath.AddInterval(effectiveStep, tickStep)) <= axis.Min)
            {
                effectiveStep = calculated_max;
            }

            // Min snaps to the first tick when rounding is set to 1, or when the mode is -1 and an
            // explicit non-zero bottomMargin is set.
            if ((minZigZagMode() == 1) ||
                    ((minZigZagMode() == -1) && bottomMargin != 0 && bottomMargin != 1.7E+308))
            {
                axis.Min = effectiveStep;
            }

            // if the first tick is not on axis.Min, move it back towards axis.Min in finer intervals
            if (!(effectiveStep == axis.Min) && tickStep > scaledStep)
            {
                // Steps back by the finer interval while a major step from the candidate still
                // reaches axis.Min, so the ticks shift onto a finer boundary nearer Min.
                calculated_max = ChartTimeMath.AddInterval(effectiveStep, -scaledStep);

                while (ChartTimeMath.AddInterval(calculated_max, tickStep) >= axis.Min)
                {
                    effectiveStep = calculated_max;
                    calculated_max = ChartTimeMath.AddInterval(calculated_max, -scaledStep);
                }
            }

            // Max is raised to the first tick at or beyond it, under the same rule as Min but with
            // topMargin.
            if ((maxZigZagMode() == 1) || ((maxZigZagMode() == -1) &&
                   (topMargin != 0 && topMargin != 1.7E+308)))
            {
                calculated_max = effectiveStep;
                while (calculated_max < axis.Max)
                {
                    calculated_max = ChartTimeMath.AddInterval(calculated_max, tickStep);
                }

                axis.Max = calculated_max;
            }

            // Ticks start at effectiveStep rather than axis.Min, so they stay on calendar
            // boundaries.
            applyScales(new TimeTickGenerator(), axis.Min, axis.Max, effectiveStep,
                tickStep, alignment);
        }

        /// <summary>
        /// Generates the tick positions
        /// </summary>
        private void applyScales(TickGenerator generator, double min, double max, double start, double tickStep,
            double minorStep)
        {
            // The generator computes the ticks from the range, start, step and minor step, and
            // both arrays are read from it afterwards.
            generator.GenerateTicks(min, max, start, tickStep, minorStep);
            // When the generator gives fewer than two major ticks and no minor ticks, the two
            // range ends are used as major ticks so that the axis is still labelled.
            if (generator.MajorTicks().Length < 2 && generator.MinorTicks().Length == 0)
            {
                majorTickPositons = new double[] { min, max };
            }
            else
            {
                majorTickPositons = generator.MajorTicks();
            }

            // The minor ticks always come from the generator, even when the major ticks fall back
            // to the ends.
            helperTickPositons = generator.MinorTicks();
        }

        /// <summary>
        /// Set the top and bottom margins and the zero affinity
        /// </summary>
        internal void SetGaps(double min, double max, double zeroAffinity)
        {
            // The prior margins are kept so that the change can be undone if the new pair is
            // rejected.
            double originalMin = this.topMargin;
            double originalMax = this.bottomMargin;

            // 1.7E+308 leaves a margin unchanged, and a negative margin becomes 0.
            if (min != 1.7E+308)
            {
                this.topMargin = Math.Max(min, 0);
            }

            if (max != 1.7E+308)
            {
                this.bottomMargin = Math.Max(max, 0);
            }

            // A pair whose explicit margins add up to 1 or more is rejected and both margins
            // revert, since the margin methods would ignore such a pair.
            if (((this.topMargin == 1.7E+308 ? 0 : this.topMargin) + (this.bottomMargin == 1.7E+308 ? 0
                : this.bottomMargin) >= 1))
            {
                this.topMargin = originalMin;
                this.bottomMargin = originalMax;
            }

            // The zero affinity is set even when the margins revert.
            if (zeroAffinity != 1.7E+308)
            {
                this.marginMultiplier = MathUtil.Clamp(0, zeroAffinity, 1);
            }
        }

        /// <summary>
        /// Set whether the axis ends are rounded to ticks.
        /// </summary>
        internal void SetOverrides(bool roundMin, bool roundMax)
        {
            // The override modes take priority over the defaults set by SetDefaults.
            minZigZagMode_ = roundMin ? 1 : 0;
            maxZigZagMode_ = roundMax ? 1 : 0;
        }

        /// <summary>
        /// Set the default for rounding the axis ends to ticks.
        /// </summary>
        internal void SetDefaults(bool roundMin, bool roundMax)
        {
            // Used only while the matching override is still -1.
            minWrapMode_ = roundMin ? 1 : 0;
            maxWrapMode_ = roundMax ? 1 : 0;
        }

        private int minZigZagMode()
        {
            // Returns the override unless it is -1, and otherwise the default, which is itself -1
            // until SetDefaults is called.
            return minZigZagMode_ != -1 ? minZigZagMode_ : minWrapMode_;
        }

        private int maxZigZagMode()
        {
            return maxZigZagMode_ != -1 ? maxZigZagMode_ : maxWrapMode_;
        }

        internal bool ResolveFlag(bool isMin, bool defaultValue)
        {
            int ft = isMin ? minZigZagMode() : maxZigZagMode();
            // defaultValue is returned only when neither the override nor the default is set.
            return (ft != -1) ? ft == 1 : defaultValue;
        }

        /// <summary>
        /// Set the minimum tick increment
        /// </summary>
        /// <param name="minInc">minimum tick increment</param>
        internal void SetMinValue(double minInc)
        {
            // Read by the linear, log and date scaling as a lower bound on step and spacing.
            minIncrement = minInc;
        }

        /// <summary>
        /// Set the scale type
        /// </summary>
        internal void SetScaleType(int type)
        {
            // Only LogScale and DateScale select their own paths; every other value scales
            // linearly.
            autoScaling = type;
        }

        /// <summary>
        /// Set the default top margin, bottom margin and zero affinity
        /// </summary>
        internal void SetDefaultGaps(double topMargin, double bottomMargin,
            double marginMultiplier)
        {
            // These defaults apply when the matching explicit value is 1.7E+308. defaultMargin
            // starts at 0, which turns off zero affinity until it is set.
            defaultTopMargin = topMargin;
            defaultBottomMargin = bottomMargin;
            defaultMargin = marginMultiplier;
        }

        internal int GetScaleType()
        {
            return autoScaling;
        }

        /// <summary>
        /// Computes the axis range and the tick positions for the given data range
        /// </summary>
        internal AxisRange ComputeRange(double min, double max, int majorSteps, int minorSteps)
        {
            // The step counts are raised to at least 1 so that divisions by them are defined.
            AxisRange axis = new AxisRange(min, max);
            majorSteps = Math.Max(1, majorSteps);
            minorSteps = Math.Max(1, minorSteps);

            if (autoScaling == LogScale)
            {
                // A log range that includes zero has its smaller-magnitude end replaced by 1/10000
                // of the other end, with the same sign. Example: -5 to 100 becomes 0.01 to 100,
                // and -100 to 5 becomes -100 to -0.01.
                if ((axis.Min < 0 && axis.Max >= 0) || (axis.Max < 0 && axis.Min >= 0))
                {
                    if (Math.Abs(axis.Min) > Math.Abs(axis.Max))
                    {
                        axis.Max = axis.Min / 10000;
                    }
                    else
                    {
                        axis.Min = axis.Max / 10000;
                    }
                }
            }

            if (autoScaling == DateScale)
            {
                // Negative date inputs are clamped to time 0.
                axis.Min = Math.Max(0, axis.Min);
                axis.Max = Math.Max(0, axis.Max);
            }

            // An all-negative log range is scaled as its positive mirror and negated back
            // afterwards.
            bool negated = autoScaling == LogScale && axis.Min < 0 && axis.Max < 0;
            if (negated)
            {
                axis.Min = -axis.Min;
                axis.Max = -axis.Max;
            }

            // A descending range is swapped so that the scaling methods always see Min <= Max.
            bool reversed = axis.Max < axis.Min;
            if (reversed)
            {
                double temp = axis.Max;
                axis.Max = axis.Min;
                axis.Min = temp;
            }

            switch (autoScaling)
            {
                case LogScale:
                    fixLogScaleMargin(axis);
                    fixLogAxisScale(axis, majorSteps, minorSteps);
                    break;
                case DateScale:
                    fixDateScaleMargin(axis);
                    fixDateAxisScale(axis, majorSteps, minorSteps);
                    break;
                default:
                    fixLinearScaleMargin(axis);
                    fixLinearAxisScale(axis, majorSteps, minorSteps);
                    break;
            }

            // The undo runs in reverse order of the setup, swapping first and then negating.
            if (reversed)
            {
                double temp = axis.Max;
                axis.Max = axis.Min;
                axis.Min = temp;
            }

            // The tick arrays are negated along with the range. The null guards cover arrays that
            // were never assigned.
            if (negated)
            {
                axis.Min = -axis.Min;
                axis.Max = -axis.Max;

                for (int ii = 0; ii < (majorTickPositons == null ? 0 : majorTickPositons.Length); ++ii)
                {
                    majorTickPositons[ii] = -majorTickPositons[ii];
                }

                for (int ii = 0; ii < (helperTickPositons == null ? 0 : helperTickPositons.Length); ++ii)
                {
                    helperTickPositons[ii] = -helperTickPositons[ii];
                }
            }

            return axis;
        }

        internal double[] GetMajorTicks()
        {
            return majorTickPositons;
        }

        internal double[] GetMinorTicks()
        {
            return helperTickPositons;
        }

        /// <summary>
        /// The scale type
        /// </summary>
        private int autoScaling;

        /// <summary>
        /// Zero affinity default, 0 unless SetDefaultGaps sets it.
        /// </summary>
        private double defaultMargin;
        private double minIncrement;
        /// <summary>
        /// Both tick arrays are null until the first ComputeRange and are replaced on every call.
        /// </summary>
        private double[] majorTickPositons;
        private double[] helperTickPositons;

        /// <summary>
        /// 1.7E+308 marks these as unset, so the defaults or, for dates, 0 apply.
        /// </summary>
        private double topMargin = 1.7E+308;
        private double bottomMargin = 1.7E+308;
        private double marginMultiplier = 1.7E+308;
        /// <summary>
        /// Used when topMargin or bottomMargin is unset, for linear and log scales only.
        /// </summary>
        private double defaultTopMargin = 0.1;
        private double defaultBottomMargin = 0.1;
        /// <summary>
        /// -1 means unset for both override and default modes.
        /// </summary>
        private int maxZigZagMode_ = -1;
        private int minZigZagMode_ = -1;
        private int maxWrapMode_ = -1;
        private int minWrapMode_ = -1;

        public AxisScaler()
        {
        }

        /// <summary>
        /// The preferred date steps in seconds, each followed by the finer spacings that can be used with it
        /// </summary>
        static readonly int[][] dateStepTable = new int[][]{
                new int[] {15, 1, 5, 0},
                new int[] {20,1,5,10},
                new int[] {30,5,10,15},
                new int[] {60,10,15,30},
                new int[] {120,20,30,60},

                new int[] {300,60,150,0},
                new int[] {600,60,120,300},
                new int[] {1200,120,300,600},
                new int[] {1800,300,600,900},
                new int[] {3600,300,900,1800},
                new int[] {7200,900,1800,3600},
                new int[] {10800,900,1800,3600},
    
                new int[] {21600,3600,7200,10800},
                new int[] {43200,7200,10800,21600},
                new int[] {86400,10800,21600,43200},
                new int[] {172800,21600,43200,86400},
                new int[] {259200,21600,43200,86400},
                new int[] {345600,43200,86400,172800},
                new int[] {432000,21600,43200,86400},
                new int[] {864000,86400,172800,432000},

                new int[] {1296000,86400,259200,432000},
                new int[] {2592000,432000,864000,1296000},
                new int[] {5184000,864000,1296000,2592000},
                new int[] {7776000,864000,1296000,2592000},
                new int[] {15552000,2592000,5184000,7776000},
                new int[] {31104000,5184000,7776000,15552000},
                new int[] {62208000,15552000,31104000,0},

                new int[] {93312000,31104000,0,0},
                new int[] {124416000,31104000,62208000,0},
                new int[] {155520000,31104000,0,0},
                new int[] {311040000,31104000,62208000,155520000} };
    }
}
