/*
 * Wraps a private copy of a double array and transforms it in place through chainable methods that
 * each return the same object, so a chain such as add, then movAvg, then result works on one
 * shared data field. Elementwise arithmetic and the sign-based selections go through ApplyBinary
 * with small IBinaryOp structs. Sliding-window statistics go through ApplyWindow with IWindowOp
 * structs that keep running sums, and time-boundary selection goes through SelectStartOf with
 * ITimeBucketer structs. The value 1.7E+308 marks a missing entry throughout, and IsNoValue also
 * accepts NaN; most operations skip or propagate missing entries rather than compute with them.
 * Scalar statistics, quickselect percentiles, heap-based partial sorting, a LOWESS smoother and
 * group aggregation are built from the same helpers.
 */
using ChartDirector.Internal;

namespace ChartDirector
{
	public class ArrayMath
	{
		/// <summary>
		/// The op structs hold no state beyond an optional fill or zero-by-zero value. ApplyBinary
		/// filters out missing inputs before calling Apply, so Apply only ever sees real numbers
		/// from there.
		/// </summary>
		private struct AddOp : IBinaryOp
		{
			public double Apply(double value, double operand)
			{
				return value + operand;
			}
		}

		private struct SubtractOp : IBinaryOp
		{
			public double Apply(double value, double operand)
			{
				return value - operand;
			}
		}

		private struct MultiplyOp : IBinaryOp
		{
			public double Apply(double value, double operand)
			{
				return value * operand;
			}
		}

		private struct DivideOp : IBinaryOp
		{
			public double Apply(double value, double operand)
			{
				// Plain floating-point division: a zero operand yields infinity or NaN rather than
				// an exception. financeDiv uses DivideOrZeroOp instead to avoid that.
				return value / operand;
			}
		}

		private struct DivideOrZeroOp : IBinaryOp
		{
			private double zeroByZeroValue;

			internal DivideOrZeroOp(double zeroByZeroValue)
			{
				this.zeroByZeroValue = zeroByZeroValue;
			}

			public double Apply(double value, double operand)
			{
				// A zero divisor never reaches the division. 0/0 gives zeroByZeroValue, and any
				// other x/0 gives 1.7E+308, which later steps read as missing. Example: (5,0)
				// gives 1.7E+308 and (6,3) gives 2.
				if (operand == 0.0)
				{
					if (value == 0.0)
					{
						return zeroByZeroValue;
					}
					return 1.7E+308;
				}
				return value / operand;
			}
		}

		/// <summary>
		/// Keeps value when operand is strictly positive and otherwise returns fillValue. The
		/// sibling Select structs differ only in the comparison. Writing the test as !(operand &gt;
		/// 0.0) also sends NaN to the fill branch.
		/// </summary>
		private struct SelectGtzOp : IBinaryOp
		{
			private double fillValue;

			internal SelectGtzOp(double fillValue)
			{
				this.fillValue = fillValue;
			}

			public double Apply(double value, double operand)
			{
				if (!(operand > 0.0))
				{
					return fillValue;
				}
				return value;
			}
		}

		private struct SelectGezOp : IBinaryOp
		{
			private double fillValue;

			internal SelectGezOp(double fillValue)
			{
				this.fillValue = fillValue;
			}

			public double Apply(double value, double operand)
			{
				if (!(operand >= 0.0))
				{
					return fillValue;
				}
				return value;
			}
		}

		private struct SelectLtzOp : IBinaryOp
		{
			private double fillValue;

			internal SelectLtzOp(double fillValue)
			{
				this.fillValue = fillValue;
			}

			public double Apply(double value, double operand)
			{
				if (!(operand < 0.0))
				{
					return fillValue;
				}
				return value;
			}
		}

		private struct SelectLezOp : IBinaryOp
		{
			private double fillValue;

			internal SelectLezOp(double fillValue)
			{
				this.fillValue = fillValue;
			}

			public double Apply(double value, double operand)
			{
				if (!(operand <= 0.0))
				{
					return fillValue;
				}
				return value;
			}
		}

		private struct SelectEqzOp : IBinaryOp
		{
			private double fillValue;

			internal SelectEqzOp(double fillValue)
			{
				this.fillValue = fillValue;
			}

			public double Apply(double value, double operand)
			{
				if (operand != 0.0)
				{
					return fillValue;
				}
				return value;
			}
		}

		private struct SelectNezOp : IBinaryOp
		{
			private double fillValue;

			internal SelectNezOp(double fillValue)
			{
				this.fillValue = fillValue;
			}

			public double Apply(double value, double operand)
			{
				if (operand == 0.0)
				{
					return fillValue;
				}
				return value;
			}
		}

		/// <summary>
		/// Each bucketer maps seconds to an integer that changes when a boundary of its unit is
		/// crossed. SelectStartOf only compares consecutive results for equality, so the numbers
		/// need not start at zero.
		/// </summary>
		private struct SecondBucketer : ITimeBucketer
		{
			public long Bucket(long seconds)
			{
				return seconds;
			}
		}

		private struct MinuteBucketer : ITimeBucketer
		{
			public long Bucket(long seconds)
			{
				return seconds / 60;
			}
		}

		private struct HourBucketer : ITimeBucketer
		{
			public long Bucket(long seconds)
			{
				return seconds / 3600;
			}
		}

		private struct DayBucketer : ITimeBucketer
		{
			public long Bucket(long seconds)
			{
				return seconds / 86400;
			}
		}

		private struct WeekBucketer : ITimeBucketer
		{
			public long Bucket(long seconds)
			{
				// Adding one to the day number before dividing by 7 moves the boundaries. A new
				// bucket starts at day numbers 6, 13, 20 and so on, rather than 0, 7, 14.
				return (seconds / 86400 + 1) / 7;
			}
		}

		private struct MonthBucketer : ITimeBucketer
		{
			public long Bucket(long seconds)
			{
				ChartDateTime date = new ChartDateTime(seconds);
				// Folding year and month into one number lets a change of either show up as a
				// single inequality between consecutive results.
				return date.Year() * 12 + date.Month();
			}
		}

		private struct YearBucketer : ITimeBucketer
		{
			public long Bucket(long seconds)
			{
				return new ChartDateTime(seconds).Year();
			}
		}

		/// <summary>
		/// Keeps a running sum of the window's values. ApplyWindow calls Accumulate for the new
		/// value before Evaluate, so Evaluate divides a sum over exactly interval values and then
		/// subtracts window[oldest], the value the next write will overwrite. The struct is passed
		/// as IWindowOp, so it is boxed once per ApplyWindow call and the sum lives in that boxed
		/// copy across calls.
		/// </summary>
		private struct AverageWindow : IWindowOp
		{
			private double sum;

			public void Accumulate(double value)
			{
				sum += value;
			}

			public double Evaluate(double[] window, int oldest)
			{
				double average = sum / (double)window.Length;
				sum -= window[oldest];
				return average;
			}
		}

		private struct StdDevWindow : IWindowOp
		{
			private double sum;

			private double sumOfSquares;

			public void Accumulate(double value)
			{
				sum += value;
				sumOfSquares += value * value;
			}

			public double Evaluate(double[] window, int oldest)
			{
				// Population standard deviation from running sums: sqrt(n·Σx² − (Σx)²)/n. For a
				// window of 1, 2, 3 this is sqrt(3·14 − 36)/3 = sqrt(6)/3 ≈ 0.816.
				double deviation = MathUtil.SafeSqrt((double)window.Length * sumOfSquares - sum * sum) / (double)window.Length;
				// Removing the oldest value here leaves both sums ready for the next Accumulate,
				// as in AverageWindow.
				sum -= window[oldest];
				sumOfSquares -= window[oldest] * window[oldest];
				return deviation;
			}
		}

		private struct MaxWindow : IWindowOp
		{
			public void Accumulate(double value)
			{
			}

			/// <summary>
			/// Keeps no running state and rescans the whole window on every call, so each output
			/// costs interval comparisons. The ring order does not matter for a maximum or a
			/// minimum.
			/// </summary>
			public double Evaluate(double[] window, int oldest)
			{
				double maximum = window[0];
				for (int i = 1; i < window.Length; i++)
				{
					if (maximum < window[i])
					{
						maximum = window[i];
					}
				}
				return maximum;
			}
		}

		private struct MinWindow : IWindowOp
		{
			public void Accumulate(double value)
			{
			}

			public double Evaluate(double[] window, int oldest)
			{
				double minimum = window[0];
				for (int i = 1; i < window.Length; i++)
				{
					if (minimum > window[i])
					{
						minimum = window[i];
					}
				}
				return minimum;
			}
		}

		private struct CurrentWindow : IWindowOp
		{
			public void Accumulate(double value)
			{
			}

			public double Evaluate(double[] window, int oldest)
			{
				// window[oldest] was written interval−1 valid steps ago. With interval = offset+1
				// this returns the value offset valid entries back, which is what shift relies on.
				return window[oldest];
			}
		}

		private struct DeltaWindow : IWindowOp
		{
			public void Accumulate(double value)
			{
			}

			public double Evaluate(double[] window, int oldest)
			{
				// The slot before oldest, wrapping to the end, holds the newest value, so this
				// returns newest minus the value offset valid entries earlier. Example with offset
				// 1 over 3, 5, 9: outputs missing, 2, 4.
				return window[(oldest != 0) ? (oldest - 1) : (window.Length - 1)] - window[oldest];
			}
		}

		private struct RateWindow : IWindowOp
		{
			public void Accumulate(double value)
			{
			}

			public double Evaluate(double[] window, int oldest)
			{
				// Returns the ratio of the newest value to the older one. A zero older value would
				// divide by zero, so the result is 1.0 when both are zero and 1.7E+308 when only
				// the older one is.
				if (window[oldest] == 0.0)
				{
					if (window[(oldest != 0) ? (oldest - 1) : (window.Length - 1)] != 0.0)
					{
						return 1.7E+308;
					}
					return 1.0;
				}
				return window[(oldest != 0) ? (oldest - 1) : (window.Length - 1)] / window[oldest];
			}
		}

		private struct PercentileWindow : IWindowOp
		{
			private double percentile;

			internal PercentileWindow(double percentile)
			{
				this.percentile = percentile;
			}

			public void Accumulate(double value)
			{
			}

			public double Evaluate(double[] window, int oldest)
			{
				// PercentileOf reorders the array it is given, but window itself must keep its
				// order, because the next value overwrites slot count % interval on the assumption
				// that it holds the oldest value.
				return ArrayMath.PercentileOf(MathUtil.CloneArray(window), window.Length, percentile);
			}
		}

		/// <summary>
		/// Contract used by ApplyWindow. Accumulate runs once for every valid value, and Evaluate
		/// runs once the window is full, with oldest being the slot the next valid value will
		/// overwrite. Evaluate must also remove that value from any running state.
		/// </summary>
		private interface IWindowOp
		{
			void Accumulate(double value);

			double Evaluate(double[] window, int oldest);
		}

		private interface IBinaryOp
		{
			double Apply(double value, double operand);
		}

		private interface ITimeBucketer
		{
			long Bucket(long seconds);
		}

		/// <summary>
		/// The working array that every operation reads and rewrites in place. It is never null
		/// after construction. trim and insert swap in a new array, while most other operations
		/// write into the current one.
		/// </summary>
		private double[] data;

		/// <summary>
		/// Treats both the 1.7E+308 marker and NaN as missing. abs, acc, expAvg, ApplyWindow and
		/// the index searches compare against 1.7E+308 directly instead.
		/// </summary>
		private static bool IsNoValue(double value)
		{
			if (!(value == 1.7E+308))
			{
				return double.IsNaN(value);
			}
			return true;
		}

		private static double Square(double value)
		{
			return value * value;
		}

		private static double Cube(double value)
		{
			return value * value * value;
		}

		/// <summary>
		/// Computes the fitted value at x from the points starting at left, using tricube weights
		/// (1 − (d/radius)³)³, where radius is the distance from x to the farther of xs[left] and
		/// xs[right]. Points within 0.001·radius get weight 1, and points beyond 0.999·radius get
		/// 0. The scan can run past right while points stay within reach, which lets tied x values
		/// join in. It stops at the first point that is too far and lies right of x. weights is
		/// overwritten scratch space.
		/// </summary>
		private static double LocalFit(double[] xs, double[] ys, double[] robustWeights, int count, int left, int right, double x, double[] weights)
		{
			double radius = System.Math.Max(x - xs[left], xs[right] - x);
			double upper = 0.999 * radius;
			double lower = 0.001 * radius;
			double weightSum = 0.0;
			int k;
			for (k = left; k < count; k++)
			{
				weights[k] = 0.0;
				double distance = System.Math.Abs(xs[k] - x);
				if (distance <= upper)
				{
					if (distance <= lower)
					{
						weights[k] = 1.0;
					}
					else
					{
						weights[k] = Cube(1.0 - Cube(distance / radius));
					}
					if (robustWeights != null)
					{
						weights[k] *= robustWeights[k];
					}
					weightSum += weights[k];
				}
				else if (xs[k] > x)
				{
					break;
				}
			}
			// No positive weight, for example when the robustness weights zeroed every nearby
			// point. The 1.7E+308 result tells LowessFit to substitute the raw y value.
			if (weightSum <= 0.0)
			{
				return 1.7E+308;
			}
			// right now marks the last point scanned before the break, or count−1, so the loops
			// below cover every weighted point.
			right = k - 1;
			for (k = left; k <= right; k++)
			{
				weights[k] /= weightSum;
			}
			if (radius > 0.0)
			{
				double mean = 0.0;
				for (k = left; k <= right; k++)
				{
					mean += weights[k] * xs[k];
				}
				double variance = 0.0;
				for (k = left; k <= right; k++)
				{
					variance += weights[k] * Square(xs[k] - mean);
				}
				// When the weighted x values are spread widely enough relative to the whole x
				// range, each weight is scaled by 1 + (x − mean)(xs[k] − mean)/variance. This
				// makes the sum below a local straight-line fit; otherwise it stays a weighted
				// mean.
				if (System.Math.Sqrt(variance) > 0.001 * (xs[count - 1] - xs[0]))
				{
					double slope = (x - mean) / variance;
					for (k = left; k <= right; k++)
					{
						weights[k] *= slope * (xs[k] - mean) + 1.0;
					}
				}
			}
			double result = 0.0;
			for (k = left; k <= right; k++)
			{
				result += weights[k] * ys[k];
			}
			return result;
		}

		/// <summary>
		/// Fills fitted with a LOWESS curve. Iteration 0 is a plain local fit, and each later pass
		/// recomputes robustness weights from the residuals and refits, giving iterations+1 fits in
		/// all. robustWeights and work are caller-supplied buffers of count elements. work serves
		/// both as LocalFit's weight scratch and as the residual store. The neighbour search and
		/// LocalFit's early break assume xs is ascending.
		/// </summary>
		private static void LowessFit(double[] xs, double[] ys, int count, double span, int iterations, double delta, double[] fitted, double[] robustWeights, double[] work)
		{
			// With fewer than two points there is nothing to fit. A single point is copied
			// through, and zero points leave fitted untouched.
			if (count < 2)
			{
				if (count > 0)
				{
					fitted[0] = ys[0];
				}
			}
			else
			{
				// The window size is span·count rounded down, with a 1e-7 nudge so a product such
				// as 2.9999999 still reaches 3, and is then kept between 2 and count. Example:
				// count 20 and span 0.25 give 5 points per local fit.
				int windowSize = System.Math.Max(2, System.Math.Min(count, (int)(span * (double)count + 1E-07)));
				for (int iteration = 0; iteration <= iterations; iteration++)
				{
					int left = 0;
					int right = windowSize - 1;
					int last = -1;
					int current = 0;
					while (last < count - 1)
					{
						// Slides the window right while the point just past it is closer to
						// xs[current] than the leftmost point. This leaves the window holding the
						// windowSize nearest neighbours of xs[current].
						while (right < count - 1 && xs[current] - xs[left] > xs[right + 1] - xs[current])
						{
							left++;
							right++;
						}
						fitted[current] = LocalFit(xs, ys, (iteration <= 0) ? null : robustWeights, count, left, right, xs[current], work);
						if (fitted[current] == 1.7E+308)
						{
							fitted[current] = ys[current];
						}
						// Points skipped by the delta step get values linearly interpolated
						// between the two fitted neighbours. Example: fitted 2 at x=0 and 6 at x=4
						// give 3 at x=1.
						if (last < current - 1)
						{
							double gap = xs[current] - xs[last];
							for (int k = last + 1; k < current; k++)
							{
								double ratio = (xs[k] - xs[last]) / gap;
								fitted[k] = ratio * fitted[current] + (1.0 - ratio) * fitted[last];
							}
						}
						last = current;
						// Skips ahead over points within delta of the last fitted x. Points with
						// exactly the same x copy its fit and advance last. lowess always passes
						// delta 0, so there only ties are skipped.
						double cutoff = xs[last] + delta;
						for (current = last + 1; current < count; current++)
						{
							if (xs[current] > cutoff)
							{
								break;
							}
							if (xs[current] == xs[last])
							{
								fitted[current] = fitted[last];
								last = current;
							}
						}
						// Resumes at the last point not beyond the cutoff, which is fitted next so
						// the skipped ones can be interpolated. It always moves at least one past
						// last, so the outer loop keeps making progress.
						current = System.Math.Max(last + 1, current - 1);
					}
					// The final pass ends here, so no robustness weights are computed from it.
					if (iteration >= iterations)
					{
						break;
					}
					for (int k = 0; k < count; k++)
					{
						// Residuals go to both arrays. robustWeights is partially sorted to find
						// the median, while work keeps them in point order for the weight loop
						// below.
						robustWeights[k] = (work[k] = System.Math.Abs(ys[k] - fitted[k]));
					}
					PartialSort(robustWeights, 0, count / 2 + 1, count);
					// After the partial sort the smallest count/2+1 residuals are ascending, so
					// the two indexed entries are the middle residual or residuals. Their sum
					// times 3 is six times the median. Example: residuals 1, 2, 3, 4 give 3·(3+2)
					// = 15.
					double scale = 3.0 * (robustWeights[count / 2] + robustWeights[count - count / 2 - 1]);
					double upper = 0.999 * scale;
					double lower = 0.001 * scale;
					// Bisquare weights: residuals up to 0.001·scale keep full weight, those beyond
					// 0.999·scale are dropped, and the rest get (1 − (r/scale)²)². A zero scale
					// makes both thresholds zero, so zero residuals keep weight 1 and all others
					// get 0.
					for (int k = 0; k < count; k++)
					{
						double residual = work[k];
						if (residual <= lower)
						{
							robustWeights[k] = 1.0;
						}
						else if (residual <= upper)
						{
							robustWeights[k] = Square(1.0 - Square(residual / scale));
						}
						else
						{
							robustWeights[k] = 0.0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Afterwards values[first..middle) holds the smallest middle−first entries of
		/// values[first..last) in ascending order, and the remaining slots hold the others in no
		/// set order. It builds a max-heap of the first block, lets each later entry smaller than
		/// the heap top replace it, then sorts the heap.
		/// </summary>
		private static void PartialSort(double[] values, int first, int middle, int last)
		{
			MakeHeap(values, first, middle);
			for (int i = middle; i < last; i++)
			{
				if (values[i] < values[first])
				{
					double temp = values[i];
					values[i] = values[first];
					values[first] = temp;
					SiftDown(values, first, first, middle);
				}
			}
			SortHeap(values, first, middle);
		}

		/// <summary>
		/// Restores the max-heap over values[first..last) after the entry at hole changes. The hole
		/// first travels down to a leaf, always taking the larger child, and then the saved value
		/// climbs back past smaller parents. Indices are relative to first, so the children of
		/// relative index h are 2h+1 and 2h+2.
		/// </summary>
		private static void SiftDown(double[] values, int first, int hole, int last)
		{
			double value = values[hole];
			int length = last - first;
			int holeIndex = hole - first;
			int child = 2 * holeIndex + 2;
			while (child < length)
			{
				if (values[first + child] < values[first + (child - 1)])
				{
					child--;
				}
				values[first + holeIndex] = values[first + child];
				holeIndex = child;
				child = 2 * holeIndex + 2;
			}
			// An even length leaves the last parent with only a left child, which the loop above
			// never reaches.
			if (child == length)
			{
				values[first + holeIndex] = values[first + (--child)];
				holeIndex = child;
			}
			int parent = (holeIndex - 1) / 2;
			int top = hole - first;
			while (holeIndex != top && values[first + parent] < value)
			{
				values[first + holeIndex] = values[first + parent];
				holeIndex = parent;
				parent = (holeIndex - 1) / 2;
			}
			values[first + holeIndex] = value;
		}

		/// <summary>
		/// Sifts down each parent from the last one, (n−2)/2, back to the root. Example: 5 elements
		/// sift relative indices 1 and then 0. Ranges under 2 elements are already heaps.
		/// </summary>
		private static void MakeHeap(double[] values, int first, int last)
		{
			if (last - first >= 2)
			{
				int parent = (last - first - 2) / 2;
				int current;
				do
				{
					SiftDown(values, first, first + parent, last);
					current = parent;
					parent = current - 1;
				}
				while (current != 0);
			}
		}

		/// <summary>
		/// Repeatedly swaps the maximum to the end of the shrinking heap and re-sifts, leaving the
		/// range in ascending order.
		/// </summary>
		private static void SortHeap(double[] values, int first, int last)
		{
			while (last - first > 1)
			{
				double top = values[--last];
				values[last] = values[first];
				values[first] = top;
				SiftDown(values, first, first, last);
			}
		}

		/// <summary>
		/// Works on a clone, so the in-place operations never alter the caller's array. A null
		/// input gives an empty array, so every method can assume data is non-null.
		/// </summary>
		public ArrayMath(double[] a)
		{
			if (a == null)
			{
				data = new double[0];
			}
			else
			{
				data = MathUtil.ReplaceNaN((double[])a.Clone(), Chart.NoValue);
			}
		}

		/// <summary>
		/// Converts the dates through Chart.CTime and then behaves like the double[] constructor.
		/// </summary>
		public ArrayMath(System.DateTime[] a)
			: this(Chart.CTime(a))
		{
		}

		/// <summary>
		/// Only the first min(data.Length, operands.Length) entries change; entries past a shorter
		/// operand array keep their values. A null operand array leaves data untouched. If either
		/// side is missing, the result is 1.7E+308.
		/// </summary>
		private ArrayMath ApplyBinary(double[] operands, IBinaryOp op)
		{
			if (operands == null)
			{
				return this;
			}
			int count = System.Math.Min(data.Length, operands.Length);
			for (int i = 0; i < count; i++)
			{
				if (IsNoValue(data[i]) || IsNoValue(operands[i]))
				{
					data[i] = 1.7E+308;
				}
				else
				{
					data[i] = op.Apply(data[i], operands[i]);
				}
			}
			return this;
		}

		/// <summary>
		/// A missing scalar operand turns every entry into 1.7E+308.
		/// </summary>
		private ArrayMath ApplyBinary(double operand, IBinaryOp op)
		{
			for (int i = 0; i < data.Length; i++)
			{
				if (IsNoValue(data[i]) || IsNoValue(operand))
				{
					data[i] = 1.7E+308;
				}
				else
				{
					data[i] = op.Apply(data[i], operand);
				}
			}
			return this;
		}

		/// <summary>
		/// Slides a ring buffer of interval slots over the valid values only; 1.7E+308 entries stay
		/// in place and are not counted. The first interval−1 valid entries become 1.7E+308 because
		/// the window is not yet full, and each later one is replaced by op.Evaluate. An interval
		/// of 1 or less changes nothing. Each value is stored in the buffer before its slot in data
		/// is overwritten.
		/// </summary>
		private ArrayMath ApplyWindow(int interval, IWindowOp op)
		{
			if (interval > 1)
			{
				int count = 0;
				double[] window = new double[interval];
				for (int i = 0; i < data.Length; i++)
				{
					if (data[i] != 1.7E+308)
					{
						op.Accumulate(data[i]);
						window[count % interval] = data[i];
						// After the increment, count % interval points at the slot holding the
						// oldest value in the window.
						if (++count >= interval)
						{
							data[i] = op.Evaluate(window, count % interval);
						}
						else
						{
							data[i] = 1.7E+308;
						}
					}
				}
			}
			return this;
		}

		/// <summary>
		/// Keeps only the first valid timestamp of each new time bucket. Entries in the same bucket
		/// as the previous valid entry become 1.7E+308. Among bucket starts, every majorTickStep-th
		/// keeps its value and the others become −1.7E+308. Entries already equal to ±1.7E+308 are
		/// skipped and do not change the bucket being compared.
		/// </summary>
		private ArrayMath SelectStartOf(int majorTickStep, double initialMargin, ITimeBucketer bucketer)
		{
			long previous = -1L;
			// count starts at majorTickStep, so the first bucket start always keeps its value.
			// Example with majorTickStep 3: starts 1, 4 and 7 keep their values, while starts 2,
			// 3, 5 and 6 become −1.7E+308.
			int count = majorTickStep;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != 1.7E+308 && data[i] != -1.7E+308)
				{
					long bucket = bucketer.Bucket((long)MathUtil.Round(data[i]));
					if (previous == -1)
					{
						// The first valid time is compared with the bucket of a point
						// initialMargin seconds, plus one, earlier. It therefore counts as a
						// bucket start only when a boundary falls within that margin before it.
						// Example with hours and margin 300: a time 200 s past the hour is kept,
						// and one 1000 s past the hour becomes 1.7E+308.
						previous = bucketer.Bucket((long)MathUtil.Round(data[i] - initialMargin) - 1);
					}
					if (previous == bucket)
					{
						data[i] = 1.7E+308;
					}
					else if (++count >= majorTickStep)
					{
						count = 0;
					}
					else
					{
						data[i] = -1.7E+308;
					}
					previous = bucket;
				}
			}
			return this;
		}

		public virtual ArrayMath add(double[] b)
		{
			return ApplyBinary(b, default(AddOp));
		}

		public virtual ArrayMath add(double b)
		{
			return ApplyBinary(b, default(AddOp));
		}

		/// <summary>
		/// add2 and the other ...2 methods simply forward to the overload they wrap.
		/// </summary>
		public virtual ArrayMath add2(double b)
		{
			return add(b);
		}

		public virtual ArrayMath sub(double[] b)
		{
			return ApplyBinary(b, default(SubtractOp));
		}

		public virtual ArrayMath sub(double b)
		{
			return ApplyBinary(b, default(SubtractOp));
		}

		public virtual ArrayMath sub2(double b)
		{
			return sub(b);
		}

		public virtual ArrayMath mul(double[] b)
		{
			return ApplyBinary(b, default(MultiplyOp));
		}

		public virtual ArrayMath mul(double b)
		{
			return ApplyBinary(b, default(MultiplyOp));
		}

		public virtual ArrayMath mul2(double b)
		{
			return mul(b);
		}

		public virtual ArrayMath div(double[] b)
		{
			return ApplyBinary(b, default(DivideOp));
		}

		public virtual ArrayMath div(double b)
		{
			return ApplyBinary(b, default(DivideOp));
		}

		public virtual ArrayMath div2(double b)
		{
			return div(b);
		}

		/// <summary>
		/// Divides element by element like div, but zero divisors go through DivideOrZeroOp instead
		/// of producing infinities.
		/// </summary>
		public virtual ArrayMath financeDiv(double[] b, double zeroByZeroValue)
		{
			zeroByZeroValue = MathUtil.b(zeroByZeroValue, 1.7E+308);
			return ApplyBinary(b, new DivideOrZeroOp(zeroByZeroValue));
		}

		/// <summary>
		/// Moves values offset valid positions later. ApplyWindow with CurrentWindow puts each
		/// entry's predecessor in its place and marks the first offset valid entries missing, and
		/// then the first offset array slots get the fill value. Example with offset 1 over 4, 7,
		/// 9: fill, 4, 7. An offset of 0 leaves data unchanged.
		/// </summary>
		public virtual ArrayMath shift(int offset, double fillValue)
		{
			fillValue = MathUtil.b(fillValue, 1.7E+308);
			ApplyWindow(offset + 1, default(CurrentWindow));
			MathUtil.Fill(data, 0, System.Math.Min(offset, data.Length), fillValue);
			return this;
		}

		public virtual ArrayMath shift(int offset)
		{
			return shift(offset, 1.7E+308);
		}

		public virtual ArrayMath shift()
		{
			return shift(1, 1.7E+308);
		}

		/// <summary>
		/// Each valid value minus the one offset valid entries earlier (see DeltaWindow). The first
		/// offset valid entries become 1.7E+308.
		/// </summary>
		public virtual ArrayMath delta(int offset)
		{
			return ApplyWindow(offset + 1, default(DeltaWindow));
		}

		public virtual ArrayMath delta()
		{
			return delta(1);
		}

		/// <summary>
		/// Ratio of each valid value to the one offset valid entries earlier, with the zero-divisor
		/// rules of RateWindow.
		/// </summary>
		public virtual ArrayMath rate(int offset)
		{
			return ApplyWindow(offset + 1, default(RateWindow));
		}

		public virtual ArrayMath rate()
		{
			return rate(1);
		}

		public virtual ArrayMath abs()
		{
			// Only the 1.7E+308 marker is skipped here.
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != 1.7E+308)
				{
					data[i] = System.Math.Abs(data[i]);
				}
			}
			return this;
		}

		/// <summary>
		/// Running total over the valid entries. Missing entries keep their marker and do not reset
		/// the total. Example: 1, missing, 2, 3 gives 1, missing, 3, 6.
		/// </summary>
		public virtual ArrayMath acc()
		{
			double total = 0.0;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != 1.7E+308)
				{
					total = (data[i] += total);
				}
			}
			return this;
		}

		/// <summary>
		/// Keeps each entry whose matching entry in b is positive and replaces the rest with the
		/// fill value. With b null or empty the test uses data itself; at each index the operand is
		/// read before data[i] is written, so the results are the same. Example with no b: 5, −2, 3
		/// gives 5, fill, 3. The other select methods follow the same pattern with a different
		/// comparison.
		/// </summary>
		public virtual ArrayMath selectGTZ(double[] b, double fillValue)
		{
			fillValue = MathUtil.b(fillValue, 1.7E+308);
			if (b == null || b.Length == 0)
			{
				b = data;
			}
			return ApplyBinary(b, new SelectGtzOp(fillValue));
		}

		public virtual ArrayMath selectGTZ(double[] b)
		{
			return selectGTZ(b, 0.0);
		}

		public virtual ArrayMath selectGTZ()
		{
			return selectGTZ(null, 0.0);
		}

		public virtual ArrayMath selectGEZ(double[] b, double fillValue)
		{
			fillValue = MathUtil.b(fillValue, 1.7E+308);
			if (b == null || b.Length == 0)
			{
				b = data;
			}
			return ApplyBinary(b, new SelectGezOp(fillValue));
		}

		public virtual ArrayMath selectGEZ(double[] b)
		{
			return selectGEZ(b, 0.0);
		}

		public virtual ArrayMath selectGEZ()
		{
			return selectGEZ(null, 0.0);
		}

		public virtual ArrayMath selectLTZ(double[] b, double fillValue)
		{
			fillValue = MathUtil.b(fillValue, 1.7E+308);
			if (b == null || b.Length == 0)
			{
				b = data;
			}
			return ApplyBinary(b, new SelectLtzOp(fillValue));
		}

		public virtual ArrayMath selectLTZ(double[] b)
		{
			return selectLTZ(b, 0.0);
		}

		public virtual ArrayMath selectLTZ()
		{
			return selectLTZ(null, 0.0);
		}

		public virtual ArrayMath selectLEZ(double[] b, double fillValue)
		{
			fillValue = MathUtil.b(fillValue, 1.7E+308);
			if (b == null || b.Length == 0)
			{
				b = data;
			}
			return ApplyBinary(b, new SelectLezOp(fillValue));
		}

		public virtual ArrayMath selectLEZ(double[] b)
		{
			return selectLEZ(b, 0.0);
		}

		public virtual ArrayMath selectLEZ()
		{
			return selectLEZ(null, 0.0);
		}

		public virtual ArrayMath selectEQZ(double[] b, double fillValue)
		{
			fillValue = MathUtil.b(fillValue, 1.7E+308);
			if (b == null || b.Length == 0)
			{
				b = data;
			}
			return ApplyBinary(b, new SelectEqzOp(fillValue));
		}

		public virtual ArrayMath selectEQZ(double[] b)
		{
			return selectEQZ(b, 0.0);
		}

		public virtual ArrayMath selectEQZ()
		{
			return selectEQZ(null, 0.0);
		}

		public virtual ArrayMath selectNEZ(double[] b, double fillValue)
		{
			fillValue = MathUtil.b(fillValue, 1.7E+308);
			if (b == null || b.Length == 0)
			{
				b = data;
			}
			return ApplyBinary(b, new SelectNezOp(fillValue));
		}

		public virtual ArrayMath selectNEZ(double[] b)
		{
			return selectNEZ(b, 0.0);
		}

		public virtual ArrayMath selectNEZ()
		{
			return selectNEZ(null, 0.0);
		}

		public virtual ArrayMath selectStartOfSecond(int majorTickStep, double initialMargin)
		{
			return SelectStartOf(majorTickStep, initialMargin, default(SecondBucketer));
		}

		public virtual ArrayMath selectStartOfSecond(int majorTickStep)
		{
			return selectStartOfSecond(majorTickStep, 0.1);
		}

		public virtual ArrayMath selectStartOfSecond()
		{
			return selectStartOfSecond(1, 0.1);
		}

		public virtual ArrayMath selectStartOfMinute(int majorTickStep, double initialMargin)
		{
			return SelectStartOf(majorTickStep, initialMargin, default(MinuteBucketer));
		}

		public virtual ArrayMath selectStartOfMinute(int majorTickStep)
		{
			return selectStartOfMinute(majorTickStep, 5.0);
		}

		public virtual ArrayMath selectStartOfMinute()
		{
			return selectStartOfMinute(1, 5.0);
		}

		public virtual ArrayMath selectStartOfHour(int majorTickStep, double initialMargin)
		{
			return SelectStartOf(majorTickStep, initialMargin, default(HourBucketer));
		}

		public virtual ArrayMath selectStartOfHour(int majorTickStep)
		{
			return selectStartOfHour(majorTickStep, 300.0);
		}

		public virtual ArrayMath selectStartOfHour()
		{
			return selectStartOfHour(1, 300.0);
		}

		public virtual ArrayMath selectStartOfDay(int majorTickStep, double initialMargin)
		{
			return SelectStartOf(majorTickStep, initialMargin, default(DayBucketer));
		}

		public virtual ArrayMath selectStartOfDay(int majorTickStep)
		{
			return selectStartOfDay(majorTickStep, 10800.0);
		}

		public virtual ArrayMath selectStartOfDay()
		{
			return selectStartOfDay(1, 10800.0);
		}

		public virtual ArrayMath selectStartOfWeek(int majorTickStep, double initialMargin)
		{
			return SelectStartOf(majorTickStep, initialMargin, default(WeekBucketer));
		}

		public virtual ArrayMath selectStartOfWeek(int majorTickStep)
		{
			return selectStartOfWeek(majorTickStep, 172800.0);
		}

		public virtual ArrayMath selectStartOfWeek()
		{
			return selectStartOfWeek(1, 172800.0);
		}

		public virtual ArrayMath selectStartOfMonth(int majorTickStep, double initialMargin)
		{
			return SelectStartOf(majorTickStep, initialMargin, default(MonthBucketer));
		}

		public virtual ArrayMath selectStartOfMonth(int majorTickStep)
		{
			return selectStartOfMonth(majorTickStep, 432000.0);
		}

		public virtual ArrayMath selectStartOfMonth()
		{
			return selectStartOfMonth(1, 432000.0);
		}

		public virtual ArrayMath selectStartOfYear(int majorTickStep, double initialMargin)
		{
			return SelectStartOf(majorTickStep, initialMargin, default(YearBucketer));
		}

		public virtual ArrayMath selectStartOfYear(int majorTickStep)
		{
			return selectStartOfYear(majorTickStep, 5184000.0);
		}

		public virtual ArrayMath selectStartOfYear()
		{
			return selectStartOfYear(1, 5184000.0);
		}

		/// <summary>
		/// Classifies each index by its distance from initialMargin. Multiples of majorTickStep
		/// keep their value, other multiples of minorTickStep become −1.7E+308, and the rest become
		/// 1.7E+308. Example with major 4, minor 2, margin 1: indices 1 and 5 are kept, 3 and 7 get
		/// −1.7E+308, and 0, 2, 4 and 6 get 1.7E+308.
		/// </summary>
		public virtual ArrayMath selectRegularSpacing(int majorTickStep, int minorTickStep, int initialMargin)
		{
			// A non-positive minorTickStep becomes majorTickStep, so no entry gets −1.7E+308.
			if (minorTickStep <= 0)
			{
				minorTickStep = majorTickStep;
			}
			for (int i = 0; i < data.Length; i++)
			{
				int distance = System.Math.Abs(i - initialMargin);
				if (distance % majorTickStep == 0)
				{
					continue;
				}
				if (distance % minorTickStep == 0)
				{
					data[i] = -1.7E+308;
				}
				else
				{
					data[i] = 1.7E+308;
				}
			}
			return this;
		}

		public virtual ArrayMath selectRegularSpacing(int majorTickStep, int minorTickStep)
		{
			return selectRegularSpacing(majorTickStep, minorTickStep, 0);
		}

		public virtual ArrayMath selectRegularSpacing(int majorTickStep)
		{
			return selectRegularSpacing(majorTickStep, 0, 0);
		}

		/// <summary>
		/// Keeps a slice starting at startIndex. A startIndex of 0 or less with a negative len
		/// keeps everything. A startIndex at or past the end empties the array. Otherwise a
		/// negative len means up to the end. The kept length goes through MathUtil.Clamp with the
		/// available element count as its upper bound.
		/// </summary>
		public virtual ArrayMath trim(int startIndex, int len)
		{
			if (startIndex <= 0)
			{
				if (len >= 0)
				{
					double[] trimmed = new double[MathUtil.Clamp(0, len, data.Length)];
					System.Array.Copy(data, 0, trimmed, 0, trimmed.Length);
					data = trimmed;
				}
			}
			else if (startIndex >= data.Length)
			{
				data = new double[0];
			}
			else
			{
				double[] trimmed2 = new double[MathUtil.Clamp(0, (len >= 0) ? len : (data.Length - startIndex), data.Length - startIndex)];
				System.Array.Copy(data, startIndex, trimmed2, 0, trimmed2.Length);
				data = trimmed2;
			}
			return this;
		}

		public virtual ArrayMath trim(int startIndex)
		{
			return trim(startIndex, -1);
		}

		public virtual ArrayMath trim()
		{
			return trim(0, -1);
		}

		/// <summary>
		/// Splices a's elements in before insertPoint; a negative or too-large insertPoint appends
		/// them at the end. A null or empty a changes nothing.
		/// </summary>
		public virtual ArrayMath insert(double[] a, int insertPoint)
		{
			if (a != null && a.Length != 0)
			{
				int length = data.Length + a.Length;
				double[] merged = new double[length];
				if (insertPoint < 0 || insertPoint > data.Length)
				{
					insertPoint = data.Length;
				}
				System.Array.Copy(data, 0, merged, 0, insertPoint);
				System.Array.Copy(a, 0, merged, insertPoint, a.Length);
				System.Array.Copy(data, insertPoint, merged, insertPoint + a.Length, data.Length - insertPoint);
				data = MathUtil.ReplaceNaN(merged, 1.7E+308);
			}
			return this;
		}

		public virtual ArrayMath insert(double[] a)
		{
			return insert(a, -1);
		}

		/// <summary>
		/// Inserts len copies of the value derived from c at insertPoint, with the same
		/// out-of-range rule as the array overload. A len of 0 or less changes nothing.
		/// </summary>
		public virtual ArrayMath insert(double c, int len, int insertPoint)
		{
			c = MathUtil.b(c, 1.7E+308);
			if (len > 0)
			{
				int length = data.Length + len;
				double[] merged = new double[length];
				if (insertPoint < 0 || insertPoint > data.Length)
				{
					insertPoint = data.Length;
				}
				System.Array.Copy(data, 0, merged, 0, insertPoint);
				MathUtil.Fill(merged, insertPoint, insertPoint + len, c);
				System.Array.Copy(data, insertPoint, merged, insertPoint + len, data.Length - insertPoint);
				data = merged;
			}
			return this;
		}

		public virtual ArrayMath insert(double c, int len)
		{
			return insert(c, len, -1);
		}

		public virtual ArrayMath insert2(double c, int len, int insertPoint)
		{
			return insert(c, len, insertPoint);
		}

		public virtual ArrayMath insert2(double c, int len)
		{
			return insert(c, len);
		}

		public virtual ArrayMath replace(double a, double b)
		{
			a = MathUtil.b(a, 1.7E+308);
			b = MathUtil.b(b, 1.7E+308);
			for (int i = 0; i < data.Length; i++)
			{
				// Compares with ==, so only entries exactly equal to the adjusted a are replaced.
				if (data[i] == a)
				{
					data[i] = b;
				}
			}
			return this;
		}

		/// <summary>
		/// Simple moving average over the last interval valid entries (see AverageWindow). Example
		/// with interval 3 over 1, 2, 3, 4: missing, missing, 2, 3.
		/// </summary>
		public virtual ArrayMath movAvg(int interval)
		{
			return ApplyWindow(interval, default(AverageWindow));
		}

		/// <summary>
		/// The first valid value is kept and seeds the average. Each later valid value becomes
		/// smoothingFactor·x + (1 − smoothingFactor)·previous. Example with factor 0.5 over 2, 4,
		/// 8: 2, 3, 5.5.
		/// </summary>
		public virtual ArrayMath expAvg(double smoothingFactor)
		{
			double average = 1.7E+308;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != 1.7E+308)
				{
					if (average == 1.7E+308)
					{
						average = data[i];
					}
					else
					{
						average = (data[i] = data[i] * smoothingFactor + (1.0 - smoothingFactor) * average);
					}
				}
			}
			return this;
		}

		public virtual ArrayMath movMed(int interval)
		{
			return movPercentile(interval, 50.0);
		}

		public virtual ArrayMath movPercentile(int interval, double percentile)
		{
			return ApplyWindow(interval, new PercentileWindow(percentile));
		}

		public virtual ArrayMath movMax(int interval)
		{
			return ApplyWindow(interval, default(MaxWindow));
		}

		public virtual ArrayMath movMin(int interval)
		{
			return ApplyWindow(interval, default(MinWindow));
		}

		public virtual ArrayMath movStdDev(int interval)
		{
			return ApplyWindow(interval, default(StdDevWindow));
		}

		/// <summary>
		/// Rolling Pearson correlation between data and b over the last interval pairs where both
		/// are valid. It keeps running sums of a, b, a², b² and ab, and subtracts the oldest pair
		/// after each output. With no b, it correlates with the indices 0, 1, 2 and so on. Entries
		/// past the shorter array become 1.7E+308. An interval of 1 or less sets every paired entry
		/// to 1.0.
		/// </summary>
		public virtual ArrayMath movCorr(int interval, double[] b)
		{
			if (b == null || b.Length == 0)
			{
				b = new double[data.Length];
				for (int i = 0; i < b.Length; i++)
				{
					b[i] = i;
				}
			}
			int count = System.Math.Min(data.Length, b.Length);
			MathUtil.Fill(data, count, data.Length, 1.7E+308);
			if (interval <= 1)
			{
				MathUtil.Fill(data, 0, count, 1.0);
			}
			else
			{
				int filled = 0;
				double[] aWindow = new double[interval];
				double[] bWindow = new double[interval];
				double sumA = 0.0;
				double sumB = 0.0;
				double sumAA = 0.0;
				double sumBB = 0.0;
				double sumAB = 0.0;
				for (int i = 0; i < count; i++)
				{
					if (IsNoValue(data[i]) || IsNoValue(b[i]))
					{
						data[i] = 1.7E+308;
						continue;
					}
					sumA += data[i];
					sumB += b[i];
					sumAA += data[i] * data[i];
					sumBB += b[i] * b[i];
					sumAB += b[i] * data[i];
					aWindow[filled % interval] = data[i];
					bWindow[filled % interval] = b[i];
					if (++filled >= interval)
					{
						// Example with interval 2 and pairs (1,0), (2,1): (2·2 − 3·1)/sqrt((2·5 −
						// 9)(2·1 − 1)) = 1.
						data[i] = ((double)interval * sumAB - sumA * sumB) / MathUtil.SafeSqrt(((double)interval * sumAA - sumA * sumA) * ((double)interval * sumBB - sumB * sumB));
						int oldest = filled % interval;
						sumA -= aWindow[oldest];
						sumB -= bWindow[oldest];
						sumAA -= aWindow[oldest] * aWindow[oldest];
						sumBB -= bWindow[oldest] * bWindow[oldest];
						sumAB -= bWindow[oldest] * aWindow[oldest];
					}
					else
					{
						data[i] = 1.7E+308;
					}
				}
			}
			return this;
		}

		public virtual ArrayMath movCorr(int interval)
		{
			return movCorr(interval, null);
		}

		/// <summary>
		/// Uses the indices 0..n−1 as x, which are ascending as LowessFit needs. With fewer than
		/// two entries, data is left as it is.
		/// </summary>
		public virtual ArrayMath lowess(double smoothness, int iteration)
		{
			if (data.Length >= 2)
			{
				double[] xs = new double[data.Length];
				for (int i = 0; i < data.Length; i++)
				{
					xs[i] = i;
				}
				lowess(xs, smoothness, iteration);
			}
			return this;
		}

		public virtual ArrayMath lowess(double smoothness)
		{
			return lowess(smoothness, 0);
		}

		public virtual ArrayMath lowess()
		{
			return lowess(0.25, 0);
		}

		/// <summary>
		/// Smooths data as a function of the x values in b. Pairs where neither side is missing are
		/// compacted into xs and ys in order, fitted, and written back to the same positions; every
		/// other position, including those past b's length, becomes 1.7E+308. A null or empty b, or
		/// no valid pair, turns every entry into 1.7E+308.
		/// </summary>
		public virtual ArrayMath lowess(double[] b, double smoothness, int iteration)
		{
			double delta = 0.0;
			int count = (b == null) ? 0 : System.Math.Min(b.Length, data.Length);
			if (count <= 0)
			{
				MathUtil.Fill(data, 1.7E+308);
				return this;
			}
			double[] xs = new double[count];
			double[] ys = new double[count];
			int valid = 0;
			for (int i = 0; i < count; i++)
			{
				if (!IsNoValue(data[i]) && !IsNoValue(b[i]))
				{
					xs[valid] = b[i];
					ys[valid] = data[i];
					valid++;
				}
			}
			if (valid == 0)
			{
				MathUtil.Fill(data, 1.7E+308);
				return this;
			}
			double[] fitted = new double[valid];
			double[] robustWeights = new double[valid];
			double[] work = new double[valid];
			// smoothness becomes the span fraction and iteration the number of robustness passes.
			// Before the fit they go through MathUtil.Clamp with bounds 0..1 and 0..50.
			LowessFit(xs, ys, valid, MathUtil.Clamp(0.0, smoothness, 1.0), MathUtil.Clamp(0, iteration, 50), delta, fitted, robustWeights, work);
			int next = 0;
			// Applying the same validity test as the compaction loop keeps next aligned with
			// fitted, so each valid pair gets back its own fitted value.
			for (int j = 0; j < count; j++)
			{
				if (!IsNoValue(data[j]) && !IsNoValue(b[j]))
				{
					data[j] = fitted[next++];
				}
				else
				{
					data[j] = 1.7E+308;
				}
			}
			MathUtil.Fill(data, count, data.Length, 1.7E+308);
			return this;
		}

		public virtual ArrayMath lowess(double[] b, double smoothness)
		{
			return lowess(b, smoothness, 0);
		}

		public virtual ArrayMath lowess(double[] b)
		{
			return lowess(b, 0.25, 0);
		}

		public virtual ArrayMath lowess2(double[] b, double smoothness, int iteration)
		{
			return lowess(b, smoothness, iteration);
		}

		public virtual ArrayMath lowess2(double[] b, double smoothness)
		{
			return lowess(b, smoothness);
		}

		public virtual ArrayMath lowess2(double[] b)
		{
			return lowess(b);
		}

		/// <summary>
		/// Returns the internal array itself, so later in-place operations on this object also
		/// change an array obtained earlier, unless trim or insert has replaced it.
		/// </summary>
		public virtual double[] result()
		{
			return data;
		}

		public virtual double max()
		{
			return MaxOf(data);
		}

		/// <summary>
		/// A null array gives −1.7E+308, which is also what MaxRange returns when no entry is
		/// valid.
		/// </summary>
		internal static double MaxOf(double[] values)
		{
			if (values == null)
			{
				return -1.7E+308;
			}
			return MaxRange(values, 0, values.Length);
		}

		private static double MaxRange(double[] values, int start, int end)
		{
			double maximum = -1.7E+308;
			for (int i = start; i < end; i++)
			{
				if (!IsNoValue(values[i]))
				{
					maximum = System.Math.Max(maximum, values[i]);
				}
			}
			return maximum;
		}

		public virtual double min()
		{
			return MinRange(data, 0, data.Length);
		}

		internal static double MinOf(double[] values)
		{
			if (values == null)
			{
				return 1.7E+308;
			}
			return MinRange(values, 0, values.Length);
		}

		/// <summary>
		/// Mirrors MaxRange: missing entries are skipped, and 1.7E+308 comes back when none is
		/// valid.
		/// </summary>
		private static double MinRange(double[] values, int start, int end)
		{
			double minimum = 1.7E+308;
			for (int i = start; i < end; i++)
			{
				if (!IsNoValue(values[i]))
				{
					minimum = System.Math.Min(minimum, values[i]);
				}
			}
			return minimum;
		}

		public virtual double avg()
		{
			return AverageRange(data, 0, data.Length);
		}

		/// <summary>
		/// Mean of the valid entries in [start, end). An empty or all-missing range gives 0.
		/// </summary>
		private static double AverageRange(double[] values, int start, int end)
		{
			double total = 0.0;
			int count = 0;
			for (int i = start; i < end; i++)
			{
				if (!IsNoValue(values[i]))
				{
					total += values[i];
					count++;
				}
			}
			if (count == 0)
			{
				return 0.0;
			}
			return total / (double)count;
		}

		public virtual double sum()
		{
			return SumRange(data, 0, data.Length);
		}

		internal static double SumRange(double[] values, int start, int end)
		{
			double total = 0.0;
			for (int i = start; i < end; i++)
			{
				if (!IsNoValue(values[i]))
				{
					total += values[i];
				}
			}
			return total;
		}

		internal static double SumOf(double[] values)
		{
			return SumRange(values, 0, values.Length);
		}

		public virtual double med()
		{
			return percentile(50.0);
		}

		public virtual double percentile(double p)
		{
			return PercentileRange(data, 0, data.Length, p);
		}

		/// <summary>
		/// Copies the valid entries of [start, end) into a fresh array, so PercentileOf can reorder
		/// them without touching values. An empty range gives 0. A one-element range is returned as
		/// it stands, without the IsNoValue check the copy loop applies.
		/// </summary>
		private static double PercentileRange(double[] values, int start, int end, double percentile)
		{
			if (start >= end)
			{
				return 0.0;
			}
			if (start + 1 == end)
			{
				return values[start];
			}
			double[] valid = new double[end - start];
			int count = 0;
			for (int j = start; j < end; j++)
			{
				if (!IsNoValue(values[j]))
				{
					valid[count++] = values[j];
				}
			}
			return PercentileOf(valid, count, percentile);
		}

		/// <summary>
		/// Index of the largest entry other than 1.7E+308. Ties keep the earliest index because the
		/// comparison is strict, and −1 comes back when no such entry exists.
		/// </summary>
		public virtual int maxIndex()
		{
			int index = -1;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != 1.7E+308)
				{
					if (index < 0 || data[index] < data[i])
					{
						index = i;
					}
				}
			}
			return index;
		}

		public virtual int minIndex()
		{
			int index = -1;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != 1.7E+308)
				{
					if (index < 0 || data[index] > data[i])
					{
						index = i;
					}
				}
			}
			return index;
		}

		/// <summary>
		/// Interpolates linearly between the two order statistics around position (count−1)·p/100,
		/// after p passes through MathUtil.Clamp with bounds 0..100. Example: count 5 and p 30 give
		/// position 1.2, so the result is 0.8 × the second smallest plus 0.2 × the third smallest.
		/// values is reordered.
		/// </summary>
		private static double PercentileOf(double[] values, int count, double percentile)
		{
			if (count == 0)
			{
				return 0.0;
			}
			if (count == 1)
			{
				return values[0];
			}
			double position = (double)(count - 1) * MathUtil.Clamp(0.0, percentile, 100.0) / 100.0;
			int index = (int)System.Math.Floor(position);
			NthElement(values, 0, index, count);
			// The lower order statistic is saved because the second NthElement call may move
			// entries around index.
			double lowerValue = values[index];
			if (position == (double)index)
			{
				return values[index];
			}
			NthElement(values, 0, index + 1, count);
			return lowerValue * (1.0 - position + (double)index) + values[index + 1] * (position - (double)index);
		}

		/// <summary>
		/// Quickselect: afterwards values[nth] holds the value a full sort would put there.
		/// Partition narrows [first, last) to the side containing nth until at most three entries
		/// remain, and Array.Sort finishes them.
		/// </summary>
		private static void NthElement(double[] values, int first, int nth, int last)
		{
			while (last - first > 3)
			{
				int cut = Partition(values, first, last);
				if (cut <= nth)
				{
					first = cut;
				}
				else
				{
					last = cut;
				}
			}
			System.Array.Sort(values, first, last - first);
		}

		/// <summary>
		/// Hoare partition around the median of the first, middle and last entries. On return,
		/// every entry before the returned index is no greater than the pivot, and every entry from
		/// it onward is no less. The pivot is one of the range's values, so both scans stop inside
		/// the range without bounds checks.
		/// </summary>
		private static int Partition(double[] values, int first, int last)
		{
			double firstValue = values[first];
			double lastValue = values[last - 1];
			double pivot = values[first + (last - first) / 2];
			if (pivot < firstValue)
			{
				if (firstValue < lastValue)
				{
					pivot = firstValue;
				}
				else if (pivot < lastValue)
				{
					pivot = lastValue;
				}
			}
			else if (lastValue < firstValue)
			{
				pivot = firstValue;
			}
			else if (lastValue < pivot)
			{
				pivot = lastValue;
			}
			first--;
			while (true)
			{
				if (!(values[++first] < pivot))
				{
					do
					{
						last--;
					}
					while (pivot < values[last]);
					if (first >= last)
					{
						break;
					}
					double temp = values[first];
					values[first] = values[last];
					values[last] = temp;
				}
			}
			return first;
		}

		public virtual double stdDev()
		{
			return StdDevRange(data, 0, data.Length);
		}

		/// <summary>
		/// Population standard deviation of the valid entries, sqrt(n·Σx² − (Σx)²)/n, and 0 when
		/// none are valid. Example: 2, 4 gives sqrt(2·20 − 36)/2 = 1.
		/// </summary>
		private static double StdDevRange(double[] values, int start, int end)
		{
			double total = 0.0;
			double totalSquares = 0.0;
			int count = 0;
			for (int i = start; i < end; i++)
			{
				if (!IsNoValue(values[i]))
				{
					total += values[i];
					totalSquares += values[i] * values[i];
					count++;
				}
			}
			if (count <= 0)
			{
				return 0.0;
			}
			return MathUtil.SafeSqrt((double)count * totalSquares - total * total) / (double)count;
		}

		/// <summary>
		/// The DateTime overloads convert through Chart.CTime and Chart.NTime around the double
		/// version, and the percentile parameter defaults to 50.
		/// </summary>
		public virtual System.DateTime[] aggregate(System.DateTime[] srcArray, int aggregateMethod)
		{
			return Chart.NTime(aggregate(Chart.CTime(srcArray), aggregateMethod, 50.0));
		}

		public virtual System.DateTime[] aggregate(System.DateTime[] srcArray, int aggregateMethod, double param)
		{
			return Chart.NTime(aggregate(Chart.CTime(srcArray), aggregateMethod, param));
		}

		public virtual double[] aggregate(double[] srcArray, int aggregateMethod)
		{
			return aggregate(srcArray, aggregateMethod, 50.0);
		}

		/// <summary>
		/// Groups srcArray by this object's data. Index 0 opens the first group, and each later
		/// valid entry of data opens a new one, so runs of missing entries in data join the group
		/// before them. Each group is reduced by the method code, and srcArray entries past data's
		/// length are appended unchanged. Example: data 10, missing, missing, 20, missing with src
		/// 1..5 and code 0 gives 6, 9.
		/// </summary>
		public virtual double[] aggregate(double[] srcArray, int aggregateMethod, double param)
		{
			if (data == null || data.Length == 0 || srcArray == null || srcArray.Length == 0)
			{
				return srcArray;
			}
			int count = System.Math.Min(data.Length, srcArray.Length);
			int extra = System.Math.Max(0, srcArray.Length - data.Length);
			int groups = 1;
			for (int i = 1; i < count; i++)
			{
				if (!IsNoValue(data[i]))
				{
					groups++;
				}
			}
			double[] result = new double[groups + extra];
			groups = 0;
			for (int i = 0; i < count; i++)
			{
				int end;
				for (end = i + 1; end < count && IsNoValue(data[end]); end++)
				{
				}
				int firstValid;
				for (firstValid = i; firstValid < end && IsNoValue(srcArray[firstValid]); firstValid++)
				{
				}
				// A group with no valid source value yields 0 for the counting code 9 and 1.7E+308
				// for any other code.
				if (firstValid >= end)
				{
					if (aggregateMethod == 9)
					{
						result[groups++] = 0.0;
					}
					else
					{
						result[groups++] = 1.7E+308;
					}
					i = end - 1;
					continue;
				}
				// Codes as the switch maps them: 0 sum, 5 max, 3 min, 4 median, 6 percentile
				// param, 8 the group's last element, 7 its first, 2 standard deviation, 9 count of
				// valid entries, and anything else the mean.
				switch (aggregateMethod)
				{
				case 0:
					result[groups++] = SumRange(srcArray, i, end);
					break;
				case 5:
					result[groups++] = MaxRange(srcArray, i, end);
					break;
				case 3:
					result[groups++] = MinRange(srcArray, i, end);
					break;
				case 4:
					result[groups++] = PercentileRange(srcArray, i, end, 50.0);
					break;
				case 6:
					result[groups++] = PercentileRange(srcArray, i, end, param);
					break;
				case 8:
					result[groups++] = MathUtil.b(srcArray[end - 1], 1.7E+308);
					break;
				case 7:
					result[groups++] = MathUtil.b(srcArray[i], 1.7E+308);
					break;
				case 2:
					result[groups++] = StdDevRange(srcArray, i, end);
					break;
				case 9:
				{
					int validCount = 0;
					for (int k = i; k < end; k++)
					{
						if (!IsNoValue(srcArray[k]))
						{
							validCount++;
						}
					}
					result[groups++] = validCount;
					break;
				}
				default:
					result[groups++] = AverageRange(srcArray, i, end);
					break;
				}
				// Jumps to the group's last index, so the loop's increment lands on the next
				// group's start.
				i = end - 1;
			}
			if (extra > 0)
			{
				// Copies the tail from index data.Length, which equals count whenever extra is
				// positive, into the slots after the last group.
				System.Array.Copy(srcArray, data.Length, result, groups, extra);
			}
			return result;
		}
	}
}
