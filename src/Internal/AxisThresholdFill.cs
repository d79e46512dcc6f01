/*
 * Splits the plot into two colours at the pixel position of a value on an axis. The position is
 * worked out on the first colour request and then reused, so the chart must already map values to
 * pixels by then.
 */
using System;

namespace ChartDirector.Internal
{
    class AxisThresholdFill : SamplerBase
    {
        XYChart chart;

        Layer layer;

        Axis axis;

        double value;

        int lowColor;

        int highColor;

        bool computed;

        bool vertical;

        int threshold;

        internal AxisThresholdFill(XYChart xyChart, Layer dataLayer, Axis thresholdAxis, double thresholdValue, int belowColor, int aboveColor)
        {
            this.chart = xyChart;
            this.layer = dataLayer;
            this.axis = thresholdAxis;
            this.value = thresholdValue;
            this.lowColor = belowColor;
            this.highColor = aboveColor;
            this.computed = false;
        }

        internal override int GetColor(int x, int y)
        {
            if (!this.computed)
            {
                this.computed = true;
                this.Compute();
            }
            // Positions at or before the threshold get lowColor, after Compute may have swapped
            // the two colours.
            return this.threshold >= (this.vertical ? y : x) ? this.lowColor : this.highColor;
        }

        internal virtual void Compute()
        {
            this.vertical = this.axis.IsVertical();
            double coor;
            // An axis whose orientation differs from the chart's y axis maps along x, so
            // x-coordinate conversion is used; otherwise the value is mapped through this axis.
            if (this.vertical ^ this.chart.yAxis().IsVertical())
            {
                coor = this.layer == null ? this.chart.valueToCoord(this.value) : this.layer.getExactXCoor(this.value);
            }
            else
            {
                coor = this.layer == null ? this.chart.valueToCoord(this.value, this.axis) : this.layer.getExactYCoor(this.value, this.axis);
            }
            this.threshold = (int)Math.Floor(coor);
            // A vertical, non-reversed axis swaps the colours, so pixels with y at or below the
            // threshold get the colour passed as aboveColor.
            if (this.axis.IsReversedRange() ^ this.vertical)
            {
                int temp = this.lowColor;
                this.lowColor = this.highColor;
                this.highColor = temp;
            }
        }
    }
}
