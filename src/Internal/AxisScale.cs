/*
 * Maps axis values to fractions of the axis range and back, on a linear or logarithmic scale.
 * SetLinear or SetLogarithmic stores origin and scale, which ToFraction and FromFraction both
 * read; the constructor starts at linear 0 to 100.
 */
using System;
namespace ChartDirector.Internal
{
	internal class AxisScale
	{
		private bool isLog;

		private double min;

		private double max;

		private double origin;

		private double scale;

		internal AxisScale()
		{
			this.SetLinear(0.0, 100.0);
		}

		internal void SetLinear(double minValue, double maxValue)
		{
			// A zero-width range is widened slightly, so the scale below never divides by zero.
			if (minValue == maxValue)
			{
				minValue -= 0.00001;
				maxValue += 0.00001;
			}

			this.min = minValue;
			this.max = maxValue;
			this.isLog = false;
			this.origin = minValue;
			this.scale = 1.0 / (maxValue - minValue);
		}

		internal void SetLogarithmic(double minValue, double maxValue)
		{
			if (minValue == maxValue)
			{
				minValue *= 0.99999;
				maxValue *= 1.00001;
			}

			this.min = minValue;
			this.max = maxValue;
			this.isLog = true;
			this.origin = minValue;
			this.scale = 1.0 / System.Math.Log(maxValue / minValue);
		}

		internal double ToFraction(double value)
		{
			// A zero or negative ratio to the origin has no logarithm, so the value is clamped to
			// an end of the range.
			if (this.isLog && value / this.origin <= 0.0)
				return this.scale >= 0.0 ? 0 : 1;
			if (this.isLog)
				return System.Math.Log(value / this.origin) * this.scale;
			return (value - this.origin) * this.scale;
		}

		internal double FromFraction(double fraction)
		{
			if (this.isLog)
				return System.Math.Exp(fraction / this.scale) * this.origin;
			return fraction / this.scale + this.origin;
		}

		internal double Max() { return this.max; }
		internal double Min() { return this.min; }
	}

}
