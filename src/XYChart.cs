using System;
using System.Drawing;
using ChartDirector.Internal;

namespace ChartDirector
{
    public class XYChart : BaseChart
    {
        private PlotArea plotArea;
        private int trimStart = 0;
        private int trimLength = int.MaxValue;

        /// <summary>
        /// Create a XYChart object of the given size.
        /// </summary>
        /// <param name="width">Width of the XYChart in pixels.</param>
        /// <param name="height">Height of the XYChart in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xffff0000).</param>
        /// <param name="edgeColor">Border color (default = 0xff000000).</param>
        /// <param name="raisedEffect">Set to 0 for normal border, 1 for raised border (default = 0).</param>
        /// <returns>a XYChart object.</returns>
        public XYChart(int width, int height, int bgColor, int edgeColor, int raisedEffect)
        {
            /*
			    Constructor
			    allocate the PlotArea object
			*/
            plotArea = new PlotArea(this, drawArea, numberFormat);

            setSize(width, height);
            setBackground(bgColor, edgeColor, raisedEffect);
        }

        /// <summary>
        /// Create a XYChart object of the given size.
        /// </summary>
        /// <param name="width">Width of the XYChart in pixels.</param>
        /// <param name="height">Height of the XYChart in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xffff0000).</param>
        /// <param name="edgeColor">Border color (default = 0xff000000).</param>
        /// <returns>a XYChart object.</returns>
        public XYChart(int width, int height, int bgColor, int edgeColor) : this(width, height, bgColor, edgeColor, 0)
        { }

        /// <summary>
        /// Create a XYChart object of the given size.
        /// </summary>
        /// <param name="width">Width of the XYChart in pixels.</param>
        /// <param name="height">Height of the XYChart in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xffff0000). Border color is 0xff000000.</param>
        /// <returns>a XYChart object.</returns>
        public XYChart(int width, int height, int bgColor) : this(width, height, bgColor, unchecked((int) 0xff000000), 0)
        { }

        /// <summary>
        /// Create a XYChart object of the given size. The chart has a 0xffff0000
        /// background color, and a 0xff000000 border color.
        /// </summary>
        /// <param name="width">Width of the XYChart in pixels.</param>
        /// <param name="height">Height of the XYChart in pixels.</param>
        /// <returns>a XYChart object.</returns>
        public XYChart(int width, int height) : this(width, height, unchecked((int) 0xffff0000), unchecked((int) 0xff000000), 0)
        { }

        //
        // Obtains properties
        //
        internal override double getProperty(int propertyId)
        {
            /*
			    Get properties
			*/
            if ((propertyId & ~0xff) == 0x200)
                // (0x200 <= propertyId && propertyId < 0x300)
                return plotArea.GetAxisValue((int) propertyId);

            // other properties
            return base.getProperty(propertyId);
        }

        /// <summary>
        /// Add an axis at the side of the plot area.
        /// </summary>
        /// <param name="align">The align of the axis. Can be Chart.Left, Chart.Right,
        /// Chart.Top or Chart.Bottom.</param>
        /// <param name="offset">Additional offset paramter to shift axis away from the plot
        /// area.</param>
        /// <returns>a new Axis object.</returns>
        public virtual Axis addAxis(int align, int offset)
        {
            /*
			    Add Axis
			*/
            if (align != Chart.Left && align != Chart.Right && align != Chart.Top && align != Chart.Bottom)
                return null;
            Axis axis = plotArea.AddAxis();
            axis.SetAlignmentCode((int) align);
            switch (align)
            {
                case Chart.Left:
                    axis.setOffset(-offset, 0);
                    break;
                case Chart.Right:
                    axis.setOffset(offset, 0);
                    break;
                case Chart.Top:
                    axis.setOffset(0, -offset);
                    break;
                case Chart.Bottom:
                    axis.setOffset(0, offset);
                    break;
            }
            return axis;
        }

        /// <summary>
        /// Obtains the primary y-axis (the y-axis on the left) of the plot area. See
        /// PlotArea::getYAxis.
        /// </summary>
        /// <returns>the Axis object representing the primary y-axis of the plot
        /// area.</returns>
        public virtual Axis yAxis()
        {
            return plotArea.GetXAxis();
        }

        /// <summary>
        /// Obtains the secondary y-axis (the y-axis on the right) of the plot area. See
        /// PlotArea::getYAxis2.
        /// </summary>
        /// <returns>the Axis object representing the secondary y-axis of the plot
        /// area.</returns>
        public virtual Axis yAxis2()
        {
            return plotArea.GetSecondXAxis();
        }

        /// <summary>
        /// Synchronize the primary y-axis and secondary y-axes using a linear
        /// relationship. The scale and tick positions of the secondary y-axis will
        /// be adjusted to align with the primary y-axis according to the specified
        /// linear relationship.
        /// </summary>
        /// <param name="slope">The ratio of the primary y-axis unit to the secondary
        /// y-axis unit.</param>
        /// <param name="intercept">The offset between corresponding values on the primary and
        /// secondary y-axes. The intercept is the value on the primay y-axis that
        /// corresponds to zero on the seocndary y-axis.</param>
        public virtual void syncYAxis(double slope, double intercept)
        {
            /*
			    Synchronize primary and secondary y-axes
			*/
            yAxis2().syncAxis(yAxis(), slope, intercept);
        }

        /// <summary>
        /// Synchronize the primary y-axis and secondary y-axes using a linear
        /// relationship. The scale and tick positions of the secondary y-axis will
        /// be adjusted to align with the primary y-axis according to the specified
        /// ratio of the primary to secondary axes, and with a zero offset.
        /// </summary>
        /// <param name="slope">The ratio of the primary y-axis unit to the secondary
        /// y-axis unit.</param>
        public virtual void syncYAxis(double slope)
        {
            syncYAxis(slope, 0);
        }

        /// <summary>
        /// Synchronize the primary y-axis and secondary y-axes using a linear
        /// relationship. The scale and tick positions of the secondary y-axis will
        /// be adjusted to be the same as the primary y-axis.
        /// </summary>
        public virtual void syncYAxis()
        {
            syncYAxis(1, 0);
        }

        /// <summary>
        /// Put the primary y-axis and the secondary y-axis on the right side or the
        /// left side of the plot area.
        /// </summary>
        /// <param name="b">true to put the y-axes on the right, false to put the y-axes on
        /// the left. (By default, the primary y-axis is on the left and the
        /// secondary y-axis is on the right.)</param>
        public virtual void setYAxisOnRight(bool b)
        {
            /*
			    Place the Y axes left right
			*/
            plotArea.SetSwapXAxes(b);
        }

        /// <summary>
        /// Put the primary y-axis and the secondary y-axis on the right side of the
        /// plot area.
        /// See ChartDirector::XYChart::setYAxisOnRight.
        /// </summary>
        public virtual void setYAxisOnRight()
        {
            setYAxisOnRight(true);
        }

        /// <summary>
        /// Obtains the primary x-axis (the x-axis at the bottom) of the plot area. See
        /// PlotArea::getXAxis.
        /// </summary>
        /// <returns>the Axis object representing the primary x-axis of the plot
        /// area.</returns>
        public virtual Axis xAxis()
        {
            return plotArea.GetYAxis();
        }

        /// <summary>
        /// Obtains the secondary x-axis (the x-axis at the top) of the plot area. See
        /// PlotArea::getXAxis2.
        /// </summary>
        /// <returns>the Axis object representing the secondary x-axis of the plot
        /// area.</returns>
        public virtual Axis xAxis2()
        {
            return plotArea.GetSecondYAxis();
        }

        /// <summary>
        /// Put the primary x-axis and the secondary x-axis on the top side or the
        /// bottom side of the plot area.
        /// </summary>
        /// <param name="b">true to put the x-axes on the top, false to put the x-axes on
        /// the bottom. (By default, the primary x-axis is at the bottom and the
        /// secondary x-axis is at the top.)</param>
        public virtual void setXAxisOnTop(bool b)
        {
            /*
			    Place the X axes at bottom top
			*/
            plotArea.SetSwapYAxes(b);
        }

        /// <summary>
        /// Put the primary x-axis and the secondary x-axis on the top side of the
        /// plot area.
        /// See ChartDirector::XYChart::setXAxisOnTop.
        /// </summary>
        public virtual void setXAxisOnTop()
        {
            setXAxisOnTop(true);
        }

        /// <summary>
        /// Swap the x-axis and the y-axis. By default, the x-axis is horizontal and
        /// the y-axis is vertical. After swapping the axes, the x-axis will be
        /// vertical and the y-axis will be horizontal.
        /// </summary>
        /// <param name="b">true to swap the axes, false to use the normal orientation where
        /// the x-axis is horinzontal and the y-axis is vertical (default).</param>
        public virtual void swapXY(bool b)
        {
            plotArea.SetHorizontalLayout(b);
        }

        /// <summary>
        /// Swap the x-axis and the y-axis. By default, the x-axis is horizontal and
        /// the y-axis is vertical. After swapping the axes, the x-axis will be
        /// vertical and the y-axis will be horizontal.
        /// </summary>
        public virtual void swapXY()
        {
            swapXY(true);
        }

        /// <summary>
        /// Position the axes at the origin.
        /// </summary>
        /// <param name="originMode">Specified how to position the x and y-axis accross the plot area.</param>
        /// <param name="symmetryMode">The symmetric mode of the y-axis, if Y-axis is at origin.</param>
        public virtual void setAxisAtOrigin(int originMode, int symmetryMode)
        {
            plotArea.SetFlags(originMode, symmetryMode);
        }

        /// <summary>
        /// Position the axes at the origin.
        /// </summary>
        /// <param name="originMode">Specified how to position the x and y-axis accross the plot area.</param>
        public virtual void setAxisAtOrigin(int originMode)
        {
            setAxisAtOrigin(originMode, 0);
        }

        /// <summary>
        /// Position the axes at the origin.
        /// </summary>
        public virtual void setAxisAtOrigin()
        {
            setAxisAtOrigin(3, 0);
        }

        /// <summary>
        /// Get the x coordinate on the plot area given an x axis value. Only valid
        /// after BaseChart::layout is invoked.
        /// </summary>
        /// <param name="v">The x axis value.</param>
        /// <returns>The x coordinate of the given value on the plot area.</returns>
        public virtual int getXCoor(double v)
        {
            return v == Chart.NoValue ? -2147483647 : (int) MathUtil.Round(valueToCoord(v));
        }

        /// <summary>
        /// Get the y coordinate on the plot area given a y axis value. Only valid
        /// after BaseChart::layout is invoked.
        /// </summary>
        /// <param name="v">The y axis value.</param>
        /// <returns>The y coordinate of the given value on the plot area.</returns>
        public virtual int getYCoor(double v, Axis yAxis)
        {
            return v == Chart.NoValue ? -2147483647 : (int) MathUtil.Round(valueToCoord(v, yAxis));
        }

        /// <summary>
        /// Get the y coordinate on the plot area given a y axis value. Only valid
        /// after BaseChart::layout is invoked.
        /// </summary>
        /// <param name="v">The y axis value.</param>
        /// <returns>The y coordinate of the given value on the plot area.</returns>
        public virtual int getYCoor(double v)
        {
            return getYCoor(v, null);
        }

        /// <summary>
        /// Get the axis value given a x coordinate on the plot area. Only valid
        /// after BaseChart.layout is invoked.
        /// </summary>
        /// <param name="xCoor">The x coordinates.</param>
        /// <returns>The x axis value of the given point on the plot area.</returns>
        public virtual double getXValue(int xCoor)
        {
            return coordToValue(xCoor);
        }

        /// <summary>
        /// Get the axis value given a y coordinate on the plot area. Only valid
        /// after BaseChart.layout is invoked.
        /// </summary>
        /// <param name="yCoor">The y coordinates.</param>
        /// <returns>The y axis value of the given point on the plot area.</returns>
        public virtual double getYValue(int yCoor, Axis yAxis)
        {
            return coordToValue(yCoor, yAxis);
        }

        /// <summary>
        /// Get the axis value given a y coordinate on the plot area. Only valid
        /// after BaseChart.layout is invoked.
        /// </summary>
        /// <param name="yCoor">The y coordinates.</param>
        /// <returns>The y axis value of the given point on the plot area.</returns>
        public virtual double getYValue(int yCoor)
        {
            return getYValue(yCoor, null);
        }

        // Obtains the x coordinate given an x-axis value
        internal double valueToCoord(double v)
        {
            return plotArea.GetYCoordinate(v);
        }

        // Obtains the y coordinate given a y-axis value
        internal double valueToCoord(double v, Axis yAxis)
        {
            return plotArea.GetAxisCoordinate(v, yAxis);
        }

        // Obtains the x-value given the x coordinate
        internal double coordToValue(double x)
        {
            return plotArea.GetYValueCoordinate(x);
        }

        // Obtains the y-value given the y coordinate
        internal double coordToValue(double y, Axis yAxis)
        {
            return plotArea.GetAxisValueCoordinate(y, yAxis);
        }

        /// <summary>
        /// Create a zone color such that one color is used for regions below a given
        /// x-axis position, and another color is used for regions above that axis
        /// position.
        /// </summary>
        /// <param name="threshold">axis position for threshold.</param>
        /// <param name="belowColor">color used for regions below the threshold.</param>
        /// <param name="aboveColor">color used for regions above the threshold.</param>
        /// <returns>a dynamic color object encapsulating the information specified. It can
        /// be used as fillColor or edgeColor by many layer methods.</returns>
        public virtual int xZoneColor(double threshold, int belowColor, int aboveColor)
        {
            return zoneColor(null, xAxis(), threshold, belowColor, aboveColor);
        }

        /// <summary>
        /// Create a zone color such that one color is used for regions below a given
        /// y-axis position, and another color is used for regions above that axis
        /// position.
        /// </summary>
        /// <param name="threshold">axis position for threshold.</param>
        /// <param name="belowColor">color used for regions below the threshold.</param>
        /// <param name="aboveColor">color used for regions above the threshold.</param>
        /// <param name="axis">the Axis object representing the y-axis for the threshold.
        /// If Null, the primary y-axis is used.</param>
        /// <returns>a dynamic color object encapsulating the information specified. It can
        /// be used as fillColor or edgeColor by many layer methods.</returns>
        public virtual int yZoneColor(double threshold, int belowColor, int aboveColor, Axis axis)
        {
            return zoneColor(null, axis == null ? yAxis() : axis, threshold, belowColor, aboveColor);
        }

        /// <summary>
        /// Create a zone color such that one color is used for regions below a given
        /// y-axis position, and another color is used for regions above that axis
        /// position.
        /// </summary>
        /// <param name="threshold">axis position for threshold.</param>
        /// <param name="belowColor">color used for regions below the threshold.</param>
        /// <param name="aboveColor">color used for regions above the threshold.</param>
        /// <returns>a dynamic color object encapsulating the information specified. It can
        /// be used as fillColor or edgeColor by many layer methods.</returns>
        public virtual int yZoneColor(double threshold, int belowColor, int aboveColor)
        {
            return yZoneColor(threshold, belowColor, aboveColor, null);
        }

        // Zone color object
        internal int zoneColor(Layer layer, Axis axis, double threshold, int belowColor, int aboveColor)
        {
            int color = drawArea.dynamicColor();
            drawArea.chartCanvas.SetZoneColor(color, this, layer, axis, threshold, belowColor, aboveColor);
            return color;
        }

        /// <summary>
        /// Create a color scale such that colors change continuously in a
        /// colour scale according to the x-axis.
        /// </summary>
        /// <param name="colorScale">an array of color and x-axis position pairs that
        /// represents the color scale. For example,
        /// {0x770000, 0.0, 0x777700, 0.5, 0x007700, 1000.0, 0x000077, 10000.0,
        /// 0x770077} represents a color scale of red (0x770000) to yellow
        /// (0x777700) to green (0x007700) to blue (0x000077) to purple (0x770077)
        /// that will cover the range of 0.0 to 10000.0 on the x-axis. The
        /// x-axis position can be in any order, and can extend beyond the axis
        /// range. If the x-axis position of several points are the same, a zone
        /// color will be used.</param>
        /// <returns>a dynamic color object encapsulating the information specified. It can
        /// be used as fillColor or edgeColor by many layer methods.</returns>
        public virtual int xScaleColor(double[] colorScale)
        {
            return scaleColor(null, xAxis(), colorScale);
        }

        /// <summary>
        /// Create a color scale such that colors change continuously in a
        /// colour scale according to a given y-axis.
        /// </summary>
        /// <param name="colorScale">an array of color and y-axis position pairs that
        /// represents the color scale. For example,
        /// {0x770000, 0.0, 0x777700, 0.5, 0x007700, 1000.0, 0x000077, 10000.0,
        /// 0x770077} represents a color scale of red (0x770000) to yellow
        /// (0x777700) to green (0x007700) to blue (0x000077) to purple (0x770077)
        /// that will cover the range of 0.0 to 10000.0 on the y-axis. The
        /// y-axis position can be in any order, and can extend beyond the axis
        /// range. If the y-axis position of several points are the same, a zone
        /// color will be used.</param>
        /// <param name="axis">the Axis object representing the y-axis for the threshold.
        /// If Null, the primary y-axis is used.</param>
        /// <returns>a dynamic color object encapsulating the information specified. It can
        /// be used as fillColor or edgeColor by many layer methods.</returns>
        public virtual int yScaleColor(double[] colorScale, Axis axis)
        {
            return scaleColor(null, axis == null ? yAxis() : axis, colorScale);
        }

        /// <summary>
        /// Create a color scale such that colors change continuously in a
        /// colour scale according to the y-axis.
        /// </summary>
        /// <param name="colorScale">an array of color and y-axis position pairs that
        /// represents the color scale. For example,
        /// {0x770000, 0.0, 0x777700, 0.5, 0x007700, 1000.0, 0x000077, 10000.0,
        /// 0x770077} represents a color scale of red (0x770000) to yellow
        /// (0x777700) to green (0x007700) to blue (0x000077) to purple (0x770077)
        /// that will cover the range of 0.0 to 10000.0 on the y-axis. The
        /// y-axis position can be in any order, and can extend beyond the axis
        /// range. If the y-axis position of several points are the same, a zone
        /// color will be used.</param>
        /// <returns>a dynamic color object encapsulating the information specified. It can
        /// be used as fillColor or edgeColor by many layer methods.</returns>
        public virtual int yScaleColor(double[] colorScale)
        {
            return yScaleColor(colorScale, null);
        }

        // Color scale object
        internal int scaleColor(Layer layer, Axis axis, double[] colorScale)
        {
            if (MathUtil.ArrayLength(colorScale) < 2) return unchecked((int) 0xff000000);
            if (colorScale.Length < 4) return MathUtil.RoundToInt(colorScale[1]);
            int color = drawArea.dynamicColor();
            drawArea.chartCanvas.SetDataPathColor(color, this, layer, axis, colorScale);
            return color;
        }

        /// <summary>
        /// Set the area used for plotting data in the XY chart.
        /// </summary>
        /// <param name="x">X coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="y">Y coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="width">Width of the plot area in pixels.</param>
        /// <param name="height">Height of the plot area in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xff000000).</param>
        /// <param name="altBgColor">Alternative background color (default = 0xffffffff).</param>
        /// <param name="edgeColor">Border color (default = 0xffffffff).</param>
        /// <param name="hGridColor">Horizontal grid color (default = 0xC0C0C0).</param>
        /// <param name="vGridColor">Vertical grid color (default = 0xff000000).</param>
        /// <returns>the PlotArea.</returns>
        public virtual PlotArea setPlotArea(int x, int y, int width, int height, int bgColor, int altBgColor,
            int edgeColor, int hGridColor, int vGridColor)
        {
            /*
			    Set the PlotArea
			*/
            plotArea.setPos(x, y, width, height);
            plotArea.setBackground(bgColor, altBgColor, edgeColor);
            plotArea.setGridColor(hGridColor, vGridColor);
            return plotArea;
        }

        /// <summary>
        /// Set the area used for plotting data in the XY chart.
        /// </summary>
        /// <param name="x">X coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="y">Y coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="width">Width of the plot area in pixels.</param>
        /// <param name="height">Height of the plot area in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xff000000).</param>
        /// <param name="altBgColor">Alternative background color (default = 0xffffffff).</param>
        /// <param name="edgeColor">Border color (default = 0xffffffff).</param>
        /// <param name="hGridColor">Horizontal grid color (default = 0xC0C0C0).</param>
        /// <returns>the PlotArea.</returns>
        public virtual PlotArea setPlotArea(int x, int y, int width, int height, int bgColor, int altBgColor, int edgeColor,
            int hGridColor)
        {
            return setPlotArea(x, y, width, height, bgColor, altBgColor, edgeColor, hGridColor,
                unchecked((int) 0xff000000));
        }

        /// <summary>
        /// Set the area used for plotting data in the XY chart.
        /// </summary>
        /// <param name="x">X coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="y">Y coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="width">Width of the plot area in pixels.</param>
        /// <param name="height">Height of the plot area in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xff000000).</param>
        /// <param name="altBgColor">Alternative background color (default = 0xffffffff).</param>
        /// <param name="edgeColor">Border color (default = 0xffffffff).</param>
        /// <returns>the PlotArea.</returns>
        public virtual PlotArea setPlotArea(int x, int y, int width, int height, int bgColor, int altBgColor, int edgeColor)
        {
            return setPlotArea(x, y, width, height, bgColor, altBgColor, edgeColor, unchecked((int) 0xc0c0c0),
                unchecked((int) 0xff000000));
        }

        /// <summary>
        /// Set the area used for plotting data in the XY chart.
        /// </summary>
        /// <param name="x">X coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="y">Y coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="width">Width of the plot area in pixels.</param>
        /// <param name="height">Height of the plot area in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xff000000).</param>
        /// <param name="altBgColor">Alternative background color (default = 0xffffffff).</param>
        /// <returns>the PlotArea.</returns>
        public virtual PlotArea setPlotArea(int x, int y, int width, int height, int bgColor, int altBgColor)
        {
            return setPlotArea(x, y, width, height, bgColor, altBgColor, unchecked((int) 0xffffffff),
                unchecked((int) 0xc0c0c0), unchecked((int) 0xff000000));
        }

        /// <summary>
        /// Set the area used for plotting data in the XY chart.
        /// </summary>
        /// <param name="x">X coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="y">Y coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="width">Width of the plot area in pixels.</param>
        /// <param name="height">Height of the plot area in pixels.</param>
        /// <param name="bgColor">Background color (default = 0xff000000).</param>
        /// <returns>the PlotArea.</returns>
        public virtual PlotArea setPlotArea(int x, int y, int width, int height, int bgColor)
        {
            return setPlotArea(x, y, width, height, bgColor, unchecked((int) 0xffffffff), unchecked((int) 0xffffffff),
                unchecked((int) 0xc0c0c0), unchecked((int) 0xff000000));
        }

        /// <summary>
        /// Set the area used for plotting data in the XY chart.
        /// </summary>
        /// <param name="x">X coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="y">Y coordinate of the top-left corner of the plot area in pixels.</param>
        /// <param name="width">Width of the plot area in pixels.</param>
        /// <param name="height">Height of the plot area in pixels.</param>
        /// <returns>the PlotArea.</returns>
        public virtual PlotArea setPlotArea(int x, int y, int width, int height)
        {
            return setPlotArea(x, y, width, height, unchecked((int) 0xff000000), unchecked((int) 0xffffffff),
                unchecked((int) 0xffffffff), unchecked((int) 0xc0c0c0), unchecked((int) 0xff000000));
        }

        /// <summary>
        /// Obtains the PlotArea object used in this XY chart.
        /// </summary>
        /// <returns>the PlotArea object.</returns>
        public virtual PlotArea getPlotArea()
        {
            return plotArea;
        }

        /// <summary>
        /// Automatically size the plot area to fit more compactly with the rest of the
        /// chart.
        /// </summary>
        /// <param name="leftX">The minimum x gap between the left of the chart image and the
        /// plot area.</param>
        /// <param name="topY">The minimum y gap between the top of the chart image and the plot
        /// area.</param>
        /// <param name="rightX">The minimum x gap between the right of the chart image and the
        /// plot area.</param>
        /// <param name="bottomY">The minimum y gap between the bottom of the chart image and the
        /// plot area.</param>
        /// <param name="minWidth">The minimum width of the plot area.</param>
        /// <param name="minHeight">The minimum height of the plot area.</param>
        public virtual void packPlotArea(int leftX, int topY, int rightX, int bottomY, int minWidth, int minHeight)
        {
            /*
			    Set the adjustable plot area to auto-size
			*/
            plotArea.SetLayout(leftX, topY, rightX, bottomY, minWidth, minHeight);
        }

        /// <summary>
        /// Automatically size the plot area to fit more compactly with the rest of the
        /// chart.
        /// </summary>
        /// <param name="leftX">The minimum x gap between the left of the chart image and the
        /// plot area.</param>
        /// <param name="topY">The minimum y gap between the top of the chart image and the plot
        /// area.</param>
        /// <param name="rightX">The minimum x gap between the right of the chart image and the
        /// plot area.</param>
        /// <param name="bottomY">The minimum y gap between the bottom of the chart image and the
        /// plot area.</param>
        /// <param name="minWidth">The minimum width of the plot area.</param>
        public virtual void packPlotArea(int leftX, int topY, int rightX, int bottomY, int minWidth)
        {
            packPlotArea(leftX, topY, rightX, bottomY, minWidth, 0);
        }

        /// <summary>
        /// Automatically size the plot area to fit more compactly with the rest of the
        /// chart.
        /// </summary>
        /// <param name="leftX">The minimum x gap between the left of the chart image and the
        /// plot area.</param>
        /// <param name="topY">The minimum y gap between the top of the chart image and the plot
        /// area.</param>
        /// <param name="rightX">The minimum x gap between the right of the chart image and the
        /// plot area.</param>
        /// <param name="bottomY">The minimum y gap between the bottom of the chart image and the
        /// plot area.</param>
        public virtual void packPlotArea(int leftX, int topY, int rightX, int bottomY)
        {
            packPlotArea(leftX, topY, rightX, bottomY, 0, 0);
        }

        /// <summary>
        /// Specify whether to clip data to the plot area. By default, data may exceed
        /// the x-axis range at either end, and data represented by lines and areas
        /// may exceed the y-axis range.
        /// </summary>
        /// <param name="margin">The top, bottom, left and right margins allowed.</param>
        public virtual void setClipping(int margin)
        {
            plotArea.SetClipMargin(margin);
        }

        /// <summary>
        /// Specify whether to clip data to the plot area. By default, data may exceed
        /// the x-axis range at either end, and data represented by lines and areas
        /// may exceed the y-axis range.
        /// </summary>
        public virtual void setClipping()
        {
            setClipping(0);
        }

        //
        // Set trimming range for the charts
        //

        /// <summary>
        /// Display a portion of data only.
        /// </summary>
        /// <param name="startPos">The array index for the first data item to display.</param>
        /// <param name="len">Number of data item to display.</param>
        public virtual void setTrimData(int startPos, int len)
        {
            /*
			    Trim data
			*/
            trimStart = Math.Max(0, startPos);
            trimLength = Math.Max(0, len);
        }

        /// <summary>
        /// Display a portion of data only.
        /// </summary>
        /// <param name="startPos">The array index for the first data item to display.</param>
        public virtual void setTrimData(int startPos)
        {
            /*
			    Trim data
			*/
            setTrimData(startPos, int.MaxValue);
        }

        //
        // Filter the data
        //
        internal override double[] filterData(double[] data)
        {
            /*
			    Filter a data array according to trimming range
			*/
            if (data == null) return null;
            int count = Math.Min(data.Length - trimStart, trimLength);
            if (count <= 0) return null;
            if (count == data.Length) return data;
            double[] result = new double[count];
            Array.Copy(data, trimStart, result, 0, count);
            return result;
        }

        internal override string[] filterData(string[] data)
        {
            if (data == null) return null;
            int count = Math.Min(data.Length - trimStart, trimLength);
            if (count <= 0) return null;
            if (count == data.Length) return data;
            string[] result = new string[count];
            Array.Copy(data, trimStart, result, 0, count);
            return result;
        }

        //
        // Fit a layer to resizable objects
        //
        internal Layer registerLayer(Layer layer)
        {
            return plotArea.AddLayer(layer);
        }

        // BarLayer methods

        /// <summary>
        /// Add a bar layer, which is a set of bars to the chart. Typically, there is one
        /// data set in the layer. If there is one data set in the layer, the one bar
        /// is drawn for each x-axis position, using the corresponding data in the
        /// data set. If there are multiple data sets, each additional data set will
        /// result in one additional bar per x-axis position.
        /// </summary>
        /// <param name="data">The data set for the layer.</param>
        /// <param name="color">The bar color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <param name="name">The name of the data set. If NoValue is passed, the data set will
        /// be unnamed. Unnamed data sets will not appear in the legend box.</param>
        /// <param name="depth">The depth of the layer. Non-zero values can be used to add a 3D
        /// effect. Larger values result in a thicker 3D depth.</param>
        /// <returns>A new BarLayer object.</returns>
        public virtual BarLayer addBarLayer(double[] data, int color, string name, int depth)
        {
            BarLayer layer = addBarLayer(Chart.Overlay, depth);
            layer.addDataSet(data, color, name);
            return layer;
        }

        /// <summary>
        /// Add a bar layer, which is a set of bars to the chart. Typically, there is one
        /// data set in the layer. If there is one data set in the layer, the one bar
        /// is drawn for each x-axis position, using the corresponding data in the
        /// data set. If there are multiple data sets, each additional data set will
        /// result in one additional bar per x-axis position.
        /// </summary>
        /// <param name="data">The data set for the layer.</param>
        /// <param name="color">The bar color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <param name="name">The name of the data set. If NoValue is passed, the data set will
        /// be unnamed. Unnamed data sets will not appear in the legend box.</param>
        /// <returns>A new BarLayer object.</returns>
        public virtual BarLayer addBarLayer(double[] data, int color, string name)
        {
            return addBarLayer(data, color, name, 0);
        }

        /// <summary>
        /// Add a bar layer, which is a set of bars to the chart. Typically, there is one
        /// data set in the layer. If there is one data set in the layer, the one bar
        /// is drawn for each x-axis position, using the corresponding data in the
        /// data set. If there are multiple data sets, each additional data set will
        /// result in one additional bar per x-axis position.
        /// </summary>
        /// <param name="data">The data set for the layer.</param>
        /// <param name="color">The bar color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <returns>A new BarLayer object.</returns>
        public virtual BarLayer addBarLayer(double[] data, int color)
        {
            return addBarLayer(data, color, null, 0);
        }

        /// <summary>
        /// Add a bar layer, which is a set of bars to the chart. Typically, there is one
        /// data set in the layer. If there is one data set in the layer, the one bar
        /// is drawn for each x-axis position, using the corresponding data in the
        /// data set. If there are multiple data sets, each additional data set will
        /// result in one additional bar per x-axis position.
        /// </summary>
        /// <param name="data">The data set for the layer.</param>
        /// <returns>A new BarLayer object.</returns>
        public virtual BarLayer addBarLayer(double[] data)
        {
            return addBarLayer(data, unchecked((int) 0xffffffff), null, 0);
        }

        /// <summary>
        /// Add a bar layer with multiple datasets, where each dataset is used for a
        /// different color.
        /// </summary>
        /// <param name="data">The data for the bar layer.</param>
        /// <param name="colors">The colors for the bars. Typically, each one is a constant
        /// color, though it can also be a dynamic color. You may set it to
        /// Chart.Transparent to make the bar invisible.</param>
        /// <param name="names">The names for the datasets. Unnamed datasets (those with the
        /// name set to NoValue) will not appear in the legend.</param>
        /// <param name="depth">The depth of the layer. The depth is non-zero when the chart
        /// is 3D, and it controls the 3D thickness.</param>
        /// <returns>The new BarLayer object created.</returns>
        public virtual BarLayer addBarLayer(double[] data, int[] colors, string[] names, int depth)
        {
            /*
			    Add multi-color Bar Layer
			*/
            BarLayer layer = addBarLayer(Chart.Overlay, depth);
            if (data != null)
            {
                double[] values = new double[data.Length];
                for (int i = 0; i < ((values).Length); i++)
                {
                    values[i] = Chart.NoValue;
                }

                for (int j = 0; j < data.Length; ++j)
                {
                    values[j] = data[j];
                    int color = -1;
                    if (colors != null && j < colors.Length) color = colors[j];
                    string name = null;
                    if (names != null && j < names.Length) name = names[j];
                    layer.addDataSet(values, color, name);
                    values[j] = Chart.NoValue;
                }
            }
            return layer;
        }

        /// <summary>
        /// Add a bar layer with multiple datasets, where each dataset is used for a
        /// different color.
        /// </summary>
        /// <param name="data">The data for the bar layer.</param>
        /// <param name="colors">The colors for the bars. Typically, each one is a constant
        /// color, though it can also be a dynamic color. You may set it to
        /// Chart.Transparent to make the bar invisible.</param>
        /// <param name="names">The names for the datasets. Unnamed datasets (those with the
        /// name set to NoValue) will not appear in the legend.</param>
        /// <returns>The new BarLayer object created.</returns>
        public virtual BarLayer addBarLayer(double[] data, int[] colors, string[] names)
        {
            return addBarLayer(data, colors, names, 0);
        }

        /// <summary>
        /// Add a bar layer with multiple datasets, where each dataset is used for a
        /// different color.
        /// </summary>
        /// <param name="data">The data for the bar layer.</param>
        /// <param name="colors">The colors for the bars. Typically, each one is a constant
        /// color, though it can also be a dynamic color. You may set it to
        /// Chart.Transparent to make the bar invisible.</param>
        /// <returns>The new BarLayer object created.</returns>
        public virtual BarLayer addBarLayer(double[] data, int[] colors)
        {
            return addBarLayer(data, colors, null, 0);
        }

        /// <summary>
        /// Creates a bar layer, which is a set of bars to the chart. Typically, there
        /// is one data set in the layer. There is one bar drawn per x-axis
        /// position at any time, using the corresponding data in the data set.
        /// If there are multiple data sets, each additional data set will result in
        /// one additional bar drawn per x-axis position.
        /// </summary>
        /// <param name="data">The data for the bar layer.</param>
        /// <param name="colors">The colors for the bars. Typically, each one is a constant color, though it can also
        /// be a dynamic color. You may set it to Chart.Transparent to make the bar
        /// invisible.</param>
        /// <param name="names">The names for the datasets. Unnamed datasets (those with the name set
        /// to NoValue) will not appear in the legend.</param>
        /// <param name="depth">The depth of the layer. The depth is non-zero when the chart is
        /// 3D, and it controls the 3D thickness.</param>
        /// <returns>The new BarLayer object created.</returns>
        public virtual BarLayer addBarLayer3(double[] data, int[] colors, string[] names, int depth)
        {
            return addBarLayer(data, colors, names, depth);
        }

        /// <summary>
        /// Creates a bar layer, which is a set of bars to the chart. Typically, there
        /// is one data set in the layer. There is one bar drawn per x-axis
        /// position at any time, using the corresponding data in the data set.
        /// If there are multiple data sets, each additional data set will result in
        /// one additional bar drawn per x-axis position.
        /// </summary>
        /// <param name="data">The data for the bar layer.</param>
        /// <param name="colors">The colors for the bars. Typically, each one is a constant color, though it can also
        /// be a dynamic color. You may set it to Chart.Transparent to make the bar
        /// invisible.</param>
        /// <param name="names">The names for the datasets. Unnamed datasets (those with the name set
        /// to NoValue) will not appear in the legend.</param>
        /// <returns>The new BarLayer object created.</returns>
        public virtual BarLayer addBarLayer3(double[] data, int[] colors, string[] names)
        {
            return addBarLayer(data, colors, names);
        }

        /// <summary>
        /// Creates a bar layer, which is a set of bars to the chart. Typically, there
        /// is one data set in the layer. There is one bar drawn per x-axis
        /// position at any time, using the corresponding data in the data set.
        /// If there are multiple data sets, each additional data set will result in
        /// one additional bar drawn per x-axis position.
        /// </summary>
        /// <param name="data">The data for the bar layer.</param>
        /// <param name="colors">The colors for the bars. Typically, each one is a constant color, though it can also
        /// be a dynamic color. You may set it to Chart.Transparent to make the bar
        /// invisible.</param>
        /// <returns>The new BarLayer object created.</returns>
        public virtual BarLayer addBarLayer3(double[] data, int[] colors)
        {
            return addBarLayer(data, colors);
        }

        /// <summary>
        /// Creates a bar layer, which is a set of bars to the chart. Typically, there
        /// is one data set in the layer. There is one bar drawn per x-axis
        /// position at any time, using the corresponding data in the data set.
        /// If there are multiple data sets, each additional data set will result in
        /// one additional bar drawn per x-axis position.
        /// </summary>
        /// <param name="data">The data for the bar layer.</param>
        /// <returns>The new BarLayer object created.</returns>
        public virtual BarLayer addBarLayer3(double[] data)
        {
            return addBarLayer(data, (int[]) null);
        }

        /// <summary>
        /// Create a BarLayer object to represent a bar layer in the XYChart.
        /// A bar layer is a set of vertical or horizontal bars, which could appear
        /// in a 2D, 3D or stacked fashion. Each data set forms a bar in the layer.
        /// </summary>
        /// <param name="dataCombineMethod">How the bars are drawn.</param>
        /// <param name="depth">The depth of the layer. Non-zero when the chart is 3D.</param>
        /// <returns>A new BarLayer object.</returns>
        public virtual BarLayer addBarLayer(int dataCombineMethod, int depth)
        {
            BarLayer layer = new BarLayer();
            initLayer((Layer) layer, (int) dataCombineMethod, (int) depth);
            if (xAxis().GetIndentFlag() == -1) xAxis().setIndent(true);
            return layer;
        }

        /// <summary>
        /// Create a BarLayer object to represent a bar layer in the XYChart.
        /// A bar layer is a set of vertical or horizontal bars, which could appear
        /// in a 2D, 3D or stacked fashion. Each data set forms a bar in the layer.
        /// </summary>
        /// <param name="dataCombineMethod">How the bars are drawn.</param>
        /// <returns>A new BarLayer object.</returns>
        public virtual BarLayer addBarLayer(int dataCombineMethod)
        {
            return addBarLayer(dataCombineMethod, 0);
        }

        /// <summary>
        /// Create a BarLayer object to represent a bar layer in the XYChart.
        /// A bar layer is a set of vertical or horizontal bars, which could appear
        /// in a 2D, 3D or stacked fashion. Each data set forms a bar in the layer.
        /// </summary>
        /// <returns>A new BarLayer object.</returns>
        public virtual BarLayer addBarLayer()
        {
            return addBarLayer(Chart.Side, 0);
        }

        public virtual BarLayer addBarLayer2(int dataCombineMethod, int depth)
        {
            return addBarLayer(dataCombineMethod, depth);
        }

        public virtual BarLayer addBarLayer2(int dataCombineMethod)
        {
            return addBarLayer(dataCombineMethod);
        }

        public virtual BarLayer addBarLayer2()
        {
            return addBarLayer();
        }

        // LineLayer methods

        /// <summary>
        /// Add a line layer, which is a set of lines to the chart. Typically, there is
        /// one data set in the layer and each data set is represented as a line.
        /// </summary>
        /// <param name="data">The data set for the layer.</param>
        /// <param name="color">The line color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <param name="name">The name for the data set. If NoValue is given, the data set
        /// will be unnamed, and will not appear in the legend box.</param>
        /// <param name="depth">The depth of the layer. Non-zero values add 45-degrees 3D effects
        /// to the chart. Larger values result in a larger depth.</param>
        /// <returns>A new LineLayer object representing the line layer created.</returns>
        public virtual LineLayer addLineLayer(double[] data, int color, string name, int depth)
        {
            LineLayer layer = addLineLayer(Chart.Overlay, depth);
            layer.addDataSet(data, color, name);
            return layer;
        }

        /// <summary>
        /// Add a line layer, which is a set of lines to the chart. Typically, there is
        /// one data set in the layer and each data set is represented as a line.
        /// </summary>
        /// <param name="data">The data set for the layer.</param>
        /// <param name="color">The line color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <param name="name">The name for the data set. If NoValue is given, the data set
        /// will be unnamed, and will not appear in the legend box.</param>
        /// <returns>A new LineLayer object representing the line layer created.</returns>
        public virtual LineLayer addLineLayer(double[] data, int color, string name)
        {
            return addLineLayer(data, color, name, 0);
        }

        /// <summary>
        /// Add a line layer, which is a set of lines to the chart. Typically, there is
        /// one data set in the layer and each data set is represented as a line.
        /// </summary>
        /// <param name="data">The data set for the layer.</param>
        /// <param name="color">The line color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <returns>A new LineLayer object representing the line layer created.</returns>
        public virtual LineLayer addLineLayer(double[] data, int color)
        {
            return addLineLayer(data, color, null, 0);
        }

        /// <summary>
        /// Add a line layer, which is a set of lines to the chart. Typically, there is
        /// one data set in the layer and each data set is represented as a line.
        /// </summary>
        /// <returns>A new LineLayer object representing the line layer created.</returns>
        public virtual LineLayer addLineLayer(double[] data)
        {
            return addLineLayer(data, unchecked((int) 0xffffffff), null, 0);
        }

        /// <summary>
        /// Create a LineLayer object to represent a line layer in the XYChart.
        /// A line layer is a set of lines on the plot area. Each data set forms a
        /// line in the layer.
        /// </summary>
        /// <param name="dataCombineMethod">How multiple data sets are combined.</param>
        /// <param name="depth">Non-zero values result in 45-degree 3D effects.</param>
        /// <returns>A new LineLayer object.</returns>
        public virtual LineLayer addLineLayer(int dataCombineMethod, int depth)
        {
            LineLayer layer = new LineLayer();
            initLayer((Layer) layer, dataCombineMethod, depth);
            return layer;
        }

        internal void initLayer(Layer layer, int dataCombineMethod, int depth)
        {
            registerLayer(layer);
            layer.setDataCombineMethod(dataCombineMethod);
            layer.set3D(depth);
        }

        /// <summary>
        /// Create a LineLayer object to represent a line layer in the XYChart.
        /// A line layer is a set of lines on the plot area. Each data set forms a
        /// line in the layer.
        /// </summary>
        /// <param name="dataCombineMethod">How multiple data sets are combined.</param>
        /// <returns>A new LineLayer object.</returns>
        public virtual LineLayer addLineLayer(int dataCombineMethod)
        {
            return addLineLayer(dataCombineMethod, 0);
        }

        /// <summary>
        /// Create a LineLayer object to represent a line layer in the XYChart.
        /// A line layer is a set of lines on the plot area. Each data set forms a
        /// line in the layer.
        /// </summary>
        /// <returns>A new LineLayer object.</returns>
        public virtual LineLayer addLineLayer()
        {
            return addLineLayer(Chart.Overlay, 0);
        }

        public virtual LineLayer addLineLayer2(int dataCombineMethod, int depth)
        {
            return addLineLayer(dataCombineMethod, depth);
        }

        public virtual LineLayer addLineLayer2(int dataCombineMethod)
        {
            return addLineLayer(dataCombineMethod);
        }

        public virtual LineLayer addLineLayer2()
        {
            return addLineLayer();
        }

        // AreaLayer methods

        /// <summary>
        /// Add an area layer, which is a set of filled areas to the chart. Typically,
        /// there is one data set in the layer and each data set is represented as
        /// a filled area.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The area color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <param name="name">The name for the data set. If NoValue is given, the data set
        /// will be unnamed, and will not appear in the legend box.</param>
        /// <param name="depth">The depth of the layer. Non-zero values add 45-degrees 3D effects
        /// to the chart. Larger values result in a larger depth.</param>
        /// <returns>A new AreaLayer object representing the area layer created.</returns>
        public virtual AreaLayer addAreaLayer(double[] data, int color, string name, int depth)
        {
            AreaLayer layer = addAreaLayer(Chart.Overlay, depth);
            layer.addDataSet(data, color, name);
            return layer;
        }

        /// <summary>
        /// Add an area layer, which is a set of filled areas to the chart. Typically,
        /// there is one data set in the layer and each data set is represented as
        /// a filled area.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The area color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <param name="name">The name for the data set. If NoValue is given, the data set
        /// will be unnamed, and will not appear in the legend box.</param>
        /// <returns>A new AreaLayer object representing the area layer created.</returns>
        public virtual AreaLayer addAreaLayer(double[] data, int color, string name)
        {
            return addAreaLayer(data, color, name, 0);
        }

        /// <summary>
        /// Add an area layer, which is a set of filled areas to the chart. Typically,
        /// there is one data set in the layer and each data set is represented as
        /// a filled area.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The area color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <returns>A new AreaLayer object representing the area layer created.</returns>
        public virtual AreaLayer addAreaLayer(double[] data, int color)
        {
            return addAreaLayer(data, color, null, 0);
        }

        /// <summary>
        /// Add an area layer, which is a set of filled areas to the chart. Typically,
        /// there is one data set in the layer and each data set is represented as
        /// a filled area.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <returns>A new AreaLayer object representing the area layer created.</returns>
        public virtual AreaLayer addAreaLayer(double[] data)
        {
            return addAreaLayer(data, unchecked((int) 0xffffffff), null, 0);
        }

        /// <summary>
        /// Create a AreaLayer object to represent a area layer in the XYChart.
        /// A area layer is a set of filled area on the plot area. Each data set forms a
        /// filled area in the layer.
        /// </summary>
        /// <param name="dataCombineMethod">How multiple data sets are combined.</param>
        /// <param name="depth">Non-zero values result in 45-degree 3D effects.</param>
        /// <returns>A new AreaLayer object.</returns>
        public virtual AreaLayer addAreaLayer(int dataCombineMethod, int depth)
        {
            AreaLayer layer = new AreaLayer();
            initLayer((Layer) layer, dataCombineMethod, depth);
            return layer;
        }

        /// <summary>
        /// Create a AreaLayer object to represent a area layer in the XYChart.
        /// A area layer is a set of filled area on the plot area. Each data set forms a
        /// filled area in the layer.
        /// </summary>
        /// <param name="dataCombineMethod">How multiple data sets are combined.</param>
        /// <returns>A new AreaLayer object.</returns>
        public virtual AreaLayer addAreaLayer(int dataCombineMethod)
        {
            return addAreaLayer(dataCombineMethod, 0);
        }

        /// <summary>
        /// Create a AreaLayer object to represent a area layer in the XYChart.
        /// A area layer is a set of filled area on the plot area. Each data set forms a
        /// filled area in the layer.
        /// </summary>
        /// <returns>A new AreaLayer object.</returns>
        public virtual AreaLayer addAreaLayer()
        {
            return addAreaLayer(Chart.Stack, 0);
        }

        public virtual AreaLayer addAreaLayer2(int dataCombineMethod, int depth)
        {
            return addAreaLayer(dataCombineMethod, depth);
        }

        public virtual AreaLayer addAreaLayer2(int dataCombineMethod)
        {
            return addAreaLayer(dataCombineMethod);
        }

        public virtual AreaLayer addAreaLayer2()
        {
            return addAreaLayer();
        }

        // HLOCLayer methods

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer()
        {
            HLOCLayer layer = new HLOCLayer();
            initBoxLayer((BaseBoxLayer) layer);
            plotArea.SetLayoutMode(3);
            return layer;
        }

        public virtual HLOCLayer addHLOCLayer2()
        {
            return addHLOCLayer();
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer(double[] highData, double[] lowData, double[] openData,
                                              double[] closeData, int upColor, int downColor, int colorMode, double leadValue)
        {
            /*
			    HLOC Layer
			*/
            if (colorMode == -1) colorMode = (downColor == -1) ? 0 : 2;
            downColor = (downColor == -1) ? upColor : downColor;
            HLOCLayer layer = new HLOCLayer();
            initBoxLayer((BaseBoxLayer) layer, highData, lowData, openData, closeData,(int) upColor);
            if (colorMode != 0) layer.setColorMethod((int) colorMode,(int) upColor,(int) downColor, leadValue);
            plotArea.SetLayoutMode(3);
            return layer;
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer(double[] highData, double[] lowData, double[] openData,
                                              double[] closeData, int upColor, int downColor, int colorMode)
        {
            return addHLOCLayer(highData, lowData, openData, closeData,(int) upColor,(int) downColor,
                                colorMode, -Chart.NoValue);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer(double[] highData, double[] lowData, double[] openData,
                                              double[] closeData, int upColor, int downColor)
        {
            return addHLOCLayer(highData, lowData, openData, closeData,(int) upColor,(int) downColor,
                                -1, -Chart.NoValue);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer(double[] highData, double[] lowData, double[] openData, double[] closeData, int color)
        {
            return addHLOCLayer(highData, lowData, openData, closeData,(int) color, -1,
                                -1, -Chart.NoValue);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer(double[] highData, double[] lowData, double[] openData, double[] closeData)
        {
            return addHLOCLayer(highData, lowData, openData, closeData, -1);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer(double[] highData, double[] lowData, double[] openData)
        {
            return addHLOCLayer(highData, lowData, openData, null, -1);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer(double[] highData, double[] lowData)
        {
            return addHLOCLayer(highData, lowData, null, null, -1);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer3(double[] highData, double[] lowData, double[] openData,
                                               double[] closeData, int upColor, int downColor, int colorMode, double leadValue)
        {
            return addHLOCLayer(highData, lowData, openData, closeData, upColor, downColor, colorMode, leadValue);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer3(double[] highData, double[] lowData, double[] openData,
                                               double[] closeData, int upColor, int downColor, int colorMode)
        {
            return addHLOCLayer(highData, lowData, openData, closeData, upColor, downColor, colorMode, -Chart.NoValue);
        }

        /// <summary>
        /// Add a HLOC layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// 
        /// You may may optionally set the 4 data series to NULL if those are not available.
        /// </summary>
        public virtual HLOCLayer addHLOCLayer3(double[] highData, double[] lowData, double[] openData,
                                               double[] closeData, int upColor, int downColor)
        {
            return addHLOCLayer(highData, lowData, openData, closeData, upColor, downColor, -1, -Chart.NoValue);
        }

        private void initBoxLayer(BaseBoxLayer layer)
        {
            /*
			    Initialize BaseBoxLayer (used by HLOCLayer, CandleStick)
			*/
            initLayer((Layer) layer, 0, 0);
            if (xAxis().GetIndentFlag() == -1) xAxis().setIndent(true);
        }

        private void initBoxLayer(BaseBoxLayer layer, double[] data1, double[] data2, double[] data3, double[] data4, int color)
        {
            /*
			    Initialize the BaseBoxLayer using HLOC-like data
			*/
            initBoxLayer(layer);
            layer.addDataSet(data1, color);
            layer.addDataSet(data2, color);
            layer.addDataSet(data3, color);
            layer.addDataSet(data4, color);
        }

        // CandleStickLayer Methods

        /// <summary>
        /// Add a candlestick layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// </summary>
        public virtual CandleStickLayer addCandleStickLayer(double[] highData, double[] lowData, double[] openData,
                                                            double[] closeData, int riseColor, int fallColor, int edgeColor)
        {
            /*
			    CandleStick Layer
			*/
            CandleStickLayer layer = new CandleStickLayer();
            initBoxLayer((BaseBoxLayer) layer, highData, lowData, openData, closeData, -1);
            layer.setDataGap(0.1);
            layer.getDataSet(0).setDataColor(riseColor, edgeColor);
            layer.getDataSet(1).setDataColor(fallColor, edgeColor);
            plotArea.SetLayoutMode(3);
            return layer;
        }

        /// <summary>
        /// Add a candlestick layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// </summary>
        public virtual CandleStickLayer addCandleStickLayer(double[] highData, double[] lowData, double[] openData,
                                                            double[] closeData, int riseColor, int fallColor)
        {
            return addCandleStickLayer(highData, lowData, openData, closeData, (int) riseColor, (int) fallColor, unchecked((int) 0xffff0001));
        }

        /// <summary>
        /// Add a candlestick layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// </summary>
        public virtual CandleStickLayer addCandleStickLayer(double[] highData, double[] lowData, double[] openData,
                                                            double[] closeData, int riseColor)
        {
            return addCandleStickLayer(highData, lowData, openData, closeData, riseColor, 0,
                                       unchecked((int) 0xffff0001));
        }

        /// <summary>
        /// Add a candlestick layer to represent High-Low-Open-Close (HLOC) data.
        /// 
        /// A HLOC layer displays the high, low, open and closing values of a metric. It is typically used to
        /// represents the change of stock prices over time. In this case, the high, low, open and closing
        /// values are the high, low, opening and closing prices of a stock for the day.
        /// </summary>
        public virtual CandleStickLayer addCandleStickLayer(double[] highData, double[] lowData, double[] openData,
                                                            double[] closeData)
        {
            return addCandleStickLayer(highData, lowData, openData, closeData, (int) ((0xffffff)), 0,
                                       unchecked((int) 0xffff0001));
        }

        // Box-Whisker Layer methods

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData, int fillColor, int whiskerColor, int edgeColor)
        {
            /*
			    Add BoxWhisker layer consisting of vertical boxes with whiskers
			*/
            BoxWhiskerLayer layer = new BoxWhiskerLayer();
            initBoxLayer((BaseBoxLayer) layer, boxTop, boxBottom, maxData, minData, -1);
            layer.addDataSet(midData);
            layer.setDataGap(0.2);
            layer.getDataSet(0).setDataColor(fillColor, edgeColor);
            layer.getDataSet(1).setDataColor(whiskerColor);
            return layer;
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData, int fillColor, int whiskerColor)
        {
            return addBoxWhiskerLayer(boxTop, boxBottom, maxData, minData, midData, fillColor, whiskerColor, -1);
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData, int fillColor)
        {
            return addBoxWhiskerLayer(boxTop, boxBottom, maxData, minData, midData, fillColor, unchecked((int) 0xffff0001),
                                      unchecked((int) 0xffffffff));
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData)
        {
            return addBoxWhiskerLayer(boxTop, boxBottom, maxData, minData, midData, unchecked((int) 0xffffffff),
                                      unchecked((int) 0xffff0001), unchecked((int) 0xffffffff));
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer(double[] boxTop, double[] boxBottom, double[] maxData,
                                                          double[] minData)
        {
            return addBoxWhiskerLayer(boxTop, boxBottom, maxData, minData, null, unchecked((int) 0xffffffff),
                                      unchecked((int) 0xffff0001), unchecked((int) 0xffffffff));
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer(double[] boxTop, double[] boxBottom, double[] maxData)
        {
            return addBoxWhiskerLayer(boxTop, boxBottom, maxData, null, null, unchecked((int) 0xffffffff), unchecked((int) 0xffff0001),
                                      unchecked((int) 0xffffffff));
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer(double[] boxTop, double[] boxBottom)
        {
            return addBoxWhiskerLayer(boxTop, boxBottom, null, null, null, unchecked((int) 0xffffffff), unchecked((int) 0xffff0001),
                                      unchecked((int) 0xffffffff));
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer2(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData, int[] fillColors, double whiskerBrightness, string[] names)
        {
            /*
			    Add multi-color BoxWhisker layer consisting of vertical boxes with whiskers
			*/
            BoxWhiskerLayer layer = new BoxWhiskerLayer();
            initBoxLayer((BaseBoxLayer) layer, boxTop, boxBottom, maxData, minData, -1);
            layer.addDataSet(midData);
            layer.setDataGap(0.2);
            layer.setBoxColors(fillColors, names);
            layer.setWhiskerBrightness(whiskerBrightness);
            return layer;
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer2(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData, int[] fillColors, double whiskerBrightness)
        {
            return addBoxWhiskerLayer2(boxTop, boxBottom, maxData, minData, midData, fillColors, whiskerBrightness, null);
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer2(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData, int[] fillColors)
        {
            return addBoxWhiskerLayer2(boxTop, boxBottom, maxData, minData, midData, fillColors, 0.5, null);
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer2(double[] boxTop, double[] boxBottom, double[] maxData,
            double[] minData, double[] midData)
        {
            return addBoxWhiskerLayer2(boxTop, boxBottom, maxData, minData, midData, null, 0.5, null);
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer2(double[] boxTop, double[] boxBottom, double[] maxData,
                                                           double[] minData)
        {
            return addBoxWhiskerLayer2(boxTop, boxBottom, maxData, minData, null, null, 0.5, null);
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer2(double[] boxTop, double[] boxBottom, double[] maxData)
        {
            return addBoxWhiskerLayer2(boxTop, boxBottom, maxData, null, null, null, 0.5, null);
        }

        /// <summary>
        /// Add a box-whisker layer to represent (maximium, boxTop, middle, box-bottom, minimum)
        /// data.
        /// </summary>
        public virtual BoxWhiskerLayer addBoxWhiskerLayer2(double[] boxTop, double[] boxBottom)
        {
            return addBoxWhiskerLayer2(boxTop, boxBottom, null, null, null, null, 0.5, null);
        }

        /// <summary>
        /// Convenient method to add a box layer (boxTop, box-bottom).
        /// </summary>
        public virtual BoxWhiskerLayer addBoxLayer(double[] boxTop, double[] boxBottom, int color, string name)
        {
            BoxWhiskerLayer layer = addBoxWhiskerLayer(boxTop, boxBottom, null, null, null, color, color,
                                                   unchecked((int) 0xffffffff));
            layer.getDataSet(0).setDataName(name);
            return layer;
        }

        /// <summary>
        /// Convenient method to add a box layer (boxTop, box-bottom).
        /// </summary>
        public virtual BoxWhiskerLayer addBoxLayer(double[] boxTop, double[] boxBottom, int color)
        {
            return addBoxLayer(boxTop, boxBottom, color, null);
        }

        /// <summary>
        /// Convenient method to add a box layer (boxTop, box-bottom).
        /// </summary>
        public virtual BoxWhiskerLayer addBoxLayer(double[] boxTop, double[] boxBottom)
        {
            return addBoxLayer(boxTop, boxBottom, unchecked((int) 0xffffffff), null);
        }

        // ScatterLayer Methods
        public virtual ScatterLayer addScatterLayer(double[] xData, double[] yData, string name, int symbol,
                                                    int symbolSize, int fillColor, int edgeColor)
        {
            /*
			    Add a XY Scatter Layer
			*/
            ScatterLayer layer = new ScatterLayer();
            initLayer((Layer) layer, 0, 0);
            if (xData != null && xData.Length != 0) layer.setXData(xData);
            plotArea.SetLayoutMode(1);
            layer.addDataSet(yData, fillColor, name).setDataSymbol(symbol, symbolSize, unchecked((int) 0xffffffff), edgeColor);
            layer.setLineWidth(0);
            layer.setImageMapWidth(0);
            return layer;
        }

        public virtual ScatterLayer addScatterLayer(double[] xData, double[] yData, string name, int symbol,
                                                    int symbolSize, int fillColor)
        {
            return addScatterLayer(xData, yData, name, symbol, symbolSize, fillColor, unchecked((int) 0xffffffff));
        }

        public virtual ScatterLayer addScatterLayer(double[] xData, double[] yData, string name, int symbol,
                                                    int symbolSize)
        {
            return addScatterLayer(xData, yData, name, symbol, symbolSize, unchecked((int) 0xffffffff),
                                   unchecked((int) 0xffffffff));
        }

        public virtual ScatterLayer addScatterLayer(double[] xData, double[] yData, string name, int symbol)
        {
            return addScatterLayer(xData, yData, name, symbol, 5, unchecked((int) 0xffffffff),
                                   unchecked((int) 0xffffffff));
        }

        public virtual ScatterLayer addScatterLayer(double[] xData, double[] yData, string name)
        {
            return addScatterLayer(xData, yData, name, 1, 5, unchecked((int) 0xffffffff), unchecked((int) 0xffffffff));
        }

        public virtual ScatterLayer addScatterLayer(double[] xData, double[] yData)
        {
            return addScatterLayer(xData, yData, null, 1, 5, unchecked((int) 0xffffffff), unchecked((int) 0xffffffff));
        }

        // TrendLayer methods

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The colour of the trend line.</param>
        /// <param name="name">The name of the data series. If this is NoValue, it will be
        /// unnamed and will not appear in the legend box.</param>
        /// <param name="depth">The depth of the layer. Non-zero values result in 45-degree 3D
        /// effects.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] data, int color, string name, int depth)
        {
            TrendLayer layer = new TrendLayer();
            registerLayer((Layer) layer);
            layer.addDataSet(data, color, name);
            layer.set3D(depth);
            return layer;
        }

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The colour of the trend line.</param>
        /// <param name="name">The name of the data series. If this is NoValue, it will be
        /// unnamed and will not appear in the legend box.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] data, int color, string name)
        {
            return addTrendLayer(data, color, name, 0);
        }

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The colour of the trend line.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] data, int color)
        {
            return addTrendLayer(data, color, null, 0);
        }

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] data)
        {
            return addTrendLayer(data, unchecked((int) 0xffffffff), null, 0);
        }

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="xData">The x-axis position of the layer.</param>
        /// <param name="yData">The y-axis position of the layer.</param>
        /// <param name="color">The colour of the trend line.</param>
        /// <param name="name">The name of the data series. If this is NoValue, it will be
        /// unnamed and will not appear in the legend box.</param>
        /// <param name="depth">The depth of the layer. Non-zero values result in 45-degree 3D
        /// effects.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] xData, double[] yData, int color, string name, int depth)
        {
            TrendLayer layer = addTrendLayer(yData, color, name, depth);
            if (xData != null && xData.Length != 0) layer.setXData(xData);
            return layer;
        }

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="xData">The x-axis position of the layer.</param>
        /// <param name="yData">The y-axis position of the layer.</param>
        /// <param name="color">The colour of the trend line.</param>
        /// <param name="name">The name of the data series. If this is NoValue, it will be
        /// unnamed and will not appear in the legend box.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] xData, double[] yData, int color, string name)
        {
            return addTrendLayer(xData, yData, color, name, 0);
        }

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="xData">The x-axis position of the layer.</param>
        /// <param name="yData">The y-axis position of the layer.</param>
        /// <param name="color">The colour of the trend line.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] xData, double[] yData, int color)
        {
            return addTrendLayer(xData, yData, color, null, 0);
        }

        /// <summary>
        /// Add a trend layer, which is a set of straight lines connecting data points
        /// one by one.
        /// </summary>
        /// <param name="xData">The x-axis position of the layer.</param>
        /// <param name="yData">The y-axis position of the layer.</param>
        /// <returns>A new TrendLayer object.</returns>
        public virtual TrendLayer addTrendLayer(double[] xData, double[] yData)
        {
            return addTrendLayer(xData, yData, unchecked((int) 0xffffffff), null, 0);
        }

        public virtual TrendLayer addTrendLayer2(double[] xData, double[] yData, int color, string name, int depth)
        {
            return addTrendLayer(xData, yData, color, name, depth);
        }

        public virtual TrendLayer addTrendLayer2(double[] xData, double[] yData, int color, string name)
        {
            return addTrendLayer(xData, yData, color, name);
        }

        public virtual TrendLayer addTrendLayer2(double[] xData, double[] yData, int color)
        {
            return addTrendLayer(xData, yData, color);
        }

        public virtual TrendLayer addTrendLayer2(double[] xData, double[] yData)
        {
            return addTrendLayer(xData, yData);
        }

        // SplineLayer methods

        /// <summary>
        /// Add a spline layer, which is a set of spline curves that passes through all
        /// points in the data set.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The colour of the spline curve.</param>
        /// <param name="name">The name of the data series. If this is NoValue, it will be
        /// unnamed and will not appear in the legend box.</param>
        /// <returns>A new SplineLayer object.</returns>
        public virtual SplineLayer addSplineLayer(double[] data, int color, string name)
        {
            /*
			    Add a spline layer - spline curve line representing data points
			*/
            SplineLayer layer = new SplineLayer();
            registerLayer((Layer) layer);
            if (data != null && data.Length != 0) layer.addDataSet(data, color, name);
            return layer;
        }

        /// <summary>
        /// Add a spline layer, which is a set of spline curves that passes through all
        /// points in the data set.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The colour of the spline curve.</param>
        /// <returns>A new SplineLayer object.</returns>
        public virtual SplineLayer addSplineLayer(double[] data, int color)
        {
            return addSplineLayer(data, color, null);
        }

        /// <summary>
        /// Add a spline layer, which is a set of spline curves that passes through all
        /// points in the data set.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <returns>A new SplineLayer object.</returns>
        public virtual SplineLayer addSplineLayer(double[] data)
        {
            return addSplineLayer(data, unchecked((int) 0xffffffff), null);
        }

        /// <summary>
        /// Add a spline layer, which is a set of spline curves that passes through all
        /// points in the data set.
        /// </summary>
        /// <returns>A new SplineLayer object.</returns>
        public virtual SplineLayer addSplineLayer()
        {
            return addSplineLayer(null, unchecked((int) 0xffffffff), null);
        }

        // StepLineLayer methods

        /// <summary>
        /// Add a step line laye, , which is a set of step line, within which every data
        /// point is represented as a step in the line.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The line color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <param name="name">The name for the data set. If NoValue is given, the data set
        /// will be unnamed, and will not appear in the legend box.</param>
        /// <returns>A new StepLineLayer object representing the step line layer created.</returns>
        public virtual StepLineLayer addStepLineLayer(double[] data, int color, string name)
        {
            /*
			    Add a step line layer
			*/
            StepLineLayer layer = new StepLineLayer();
            registerLayer((Layer) layer);
            if (data != null && data.Length != 0) layer.addDataSet(data, color, name);
            return layer;
        }

        /// <summary>
        /// Add a step line laye, , which is a set of step line, within which every data
        /// point is represented as a step in the line.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <param name="color">The line color. Can be a constant color or a dynamic
        /// color. If NoColor is given, a color from the
        /// current palette is used.</param>
        /// <returns>A new StepLineLayer object representing the step line layer created.</returns>
        public virtual StepLineLayer addStepLineLayer(double[] data, int color)
        {
            return addStepLineLayer(data, color, null);
        }

        /// <summary>
        /// Add a step line laye, , which is a set of step line, within which every data
        /// point is represented as a step in the line.
        /// </summary>
        /// <param name="data">The data for the layer.</param>
        /// <returns>A new StepLineLayer object representing the step line layer created.</returns>
        public virtual StepLineLayer addStepLineLayer(double[] data)
        {
            return addStepLineLayer(data, unchecked((int) 0xffffffff), null);
        }

        /// <summary>
        /// Add a step line laye, , which is a set of step line, within which every data
        /// point is represented as a step in the line.
        /// </summary>
        /// <returns>A new StepLineLayer object representing the step line layer created.</returns>
        public virtual StepLineLayer addStepLineLayer()
        {
            return addStepLineLayer(null, unchecked((int) 0xffffffff), null);
        }

        // InterLineLayer methods

        /// <summary>
        /// Add an inter-line layer, which fills the areas between the the 2 lines with
        /// the given colors.
        /// </summary>
        /// <param name="line1">a LineObj representing a line already created.</param>
        /// <param name="line2">a LineObj representing a line already created.</param>
        /// <param name="color12">the fill color for regions where Line2 is above Line1.</param>
        /// <param name="color21">the fill color for regions where Line1 is above Line2.</param>
        /// <returns>a new InterLineLayer object representing the inter-line layer
        /// created.</returns>
        public virtual InterLineLayer addInterLineLayer(LineObj line1, LineObj line2, int color12, int color21)
        {
            /*
			    Add InterLine layer
			*/
            InterLineLayer layer = new InterLineLayer(line1, line2, color12, color21);
            registerLayer(layer);
            return layer;
        }

        /// <summary>
        /// Add an inter-line layer, which fills the areas between the the 2 lines with
        /// the given colors.
        /// </summary>
        /// <param name="line1">a LineObj representing a line already created.</param>
        /// <param name="line2">a LineObj representing a line already created.</param>
        /// <param name="color12">the fill color for regions where Line2 is above Line1.</param>
        /// <returns>a new InterLineLayer object representing the inter-line layer
        /// created.</returns>
        public virtual InterLineLayer addInterLineLayer(LineObj line1, LineObj line2, int color12)
        {
            return addInterLineLayer(line1, line2, color12, unchecked((int) 0xffffffff));
        }

        // VectorLayer methods

        /// <summary>
        /// Add a vector layer to represent vector data.
        /// </summary>
        /// <param name="xData">The x-coordinates of the vector arrow origins.</param>
        /// <param name="yData">The y-coordinates of the vector arrow origins.</param>
        /// <param name="lengths">The lengths of the vectors</param>
        /// <param name="directions">The directions of the vectors in degrees.</param>
        /// <param name="lengthScale">The axis to use for the vector lengths.</param>
        /// <param name="color">The colour of the vector lines.</param>
        /// <param name="name">The name for the data series.</param>
        /// <returns>a new VectorLayer object representing the vector layer created.</returns>
        public virtual VectorLayer addVectorLayer(double[] xData, double[] yData, double[] lengths, double[] directions,
                                                  int lengthScale, int color, string name)
        {
            /*
			    Add a vector layer
			*/
            VectorLayer layer = new VectorLayer();
            registerLayer((Layer) layer);
            layer.addDataSet(yData, unchecked((int) 0xffffffff), name).setDataColor(color, color, color, color);
            if (xData != null && xData.Length != 0) layer.setXData(xData);
            layer.setVector(lengths, directions, lengthScale);
            if (lengthScale != 3) plotArea.SetLayoutMode(2);
            return layer;
        }

        /// <summary>
        /// Add a vector layer to represent vector data.
        /// </summary>
        /// <param name="xData">The x-coordinates of the vector arrow origins.</param>
        /// <param name="yData">The y-coordinates of the vector arrow origins.</param>
        /// <param name="lengths">The lengths of the vectors</param>
        /// <param name="directions">The directions of the vectors in degrees.</param>
        /// <param name="lengthScale">The axis to use for the vector lengths.</param>
        /// <param name="color">The colour of the vector lines.</param>
        /// <returns>a new VectorLayer object representing the vector layer created.</returns>
        public virtual VectorLayer addVectorLayer(double[] xData, double[] yData, double[] lengths, double[] directions,
                                                  int lengthScale, int color)
        {
            return addVectorLayer(xData, yData, lengths, directions, lengthScale, color, null);
        }

        /// <summary>
        /// Add a vector layer to represent vector data.
        /// </summary>
        /// <param name="xData">The x-coordinates of the vector arrow origins.</param>
        /// <param name="yData">The y-coordinates of the vector arrow origins.</param>
        /// <param name="lengths">The lengths of the vectors</param>
        /// <param name="directions">The directions of the vectors in degrees.</param>
        /// <param name="lengthScale">The axis to use for the vector lengths.</param>
        /// <returns>a new VectorLayer object representing the vector layer created.</returns>
        public virtual VectorLayer addVectorLayer(double[] xData, double[] yData, double[] lengths, double[] directions,
                                                  int lengthScale)
        {
            return addVectorLayer(xData, yData, lengths, directions, lengthScale, unchecked((int) 0xffffffff), null);
        }

        /// <summary>
        /// Add a vector layer to represent vector data.
        /// </summary>
        /// <param name="xData">The x-coordinates of the vector arrow origins.</param>
        /// <param name="yData">The y-coordinates of the vector arrow origins.</param>
        /// <param name="lengths">The lengths of the vectors</param>
        /// <param name="directions">The directions of the vectors in degrees.</param>
        /// <returns>a new VectorLayer object representing the vector layer created.</returns>
        public virtual VectorLayer addVectorLayer(double[] xData, double[] yData, double[] lengths, double[] directions)
        {
            return addVectorLayer(xData, yData, lengths, directions, 0, unchecked((int) 0xffffffff), null);
        }

        // ContourLayer methods

        /// <summary>
        /// Creates a contour layer.
        /// 
        /// A contour layer draws a set of contour regions and bounday lines using a given
        /// dataset of x, y and z values.
        /// </summary>
        /// <param name="xData">The x-coordinates of the dataset.</param>
        /// <param name="yData">The y-coordinates of the dataset.</param>
        /// <param name="zData">The z-coordinates of the dataset.</param>
        /// <returns>a ContourLayer to represent the contour layer
        /// created.</returns>
        public virtual ContourLayer addContourLayer(double[] xData, double[] yData, double[] zData)
        {
            ContourLayer layer = new ContourLayer();
            initLayer((Layer) layer, 0, 0);
            layer.addDataSet(yData);
            layer.setXData(xData);
            layer.setZData(zData);
            plotArea.SetLayoutMode(4);
            return layer;
        }

        private double[] makeIndexArray(int count)
        {
            double[] result = new double[count];
            for (int i = 0; i < count; i++)
                result[i] = i;

            return result;
        }

        // DiscreteHeatMapLayer methods

        /// <summary>
        /// Creates a discrete heat map layer.
        /// 
        /// If the x or y grid has fewer than 2 values, the grid is generated from the
        /// number of z values.
        /// </summary>
        public virtual DiscreteHeatMapLayer addDiscreteHeatMap(double[] xGrid, double[] yGrid, double[] zData)
        {
            DiscreteHeatMapLayer layer = new DiscreteHeatMapLayer();
            initLayer((Layer) layer, 0, 0);
            if (MathUtil.ArrayLength(zData) > 0)
            {
                if (MathUtil.ArrayLength(xGrid) < 2)
                {
                    if (MathUtil.ArrayLength(yGrid) < 2)
                        yGrid = makeIndexArray((int) Math.Floor(Math.Sqrt(zData.Length)) + 1);
                    xGrid = makeIndexArray((zData.Length + yGrid.Length - 2) / (yGrid.Length - 1) + 1);
                }

                if (MathUtil.ArrayLength(yGrid) < 2) yGrid = makeIndexArray((zData.Length + xGrid.Length - 2) / (xGrid.Length - 1) + 1);
            }

            layer.addDataSet(yGrid);
            layer.setXData(xGrid);
            layer.SetZValues(zData);
            foreach (TextBox textBox in new[] {layer.setDataLabelStyle(), layer.getDataSet(0).setDataLabelStyle()})
            {
                textBox.setFontColor(unchecked((int) 0xff000000));
                textBox.setAlignment(Chart.Center);
            }

            plotArea.SetLayoutMode(5);
            return layer;
        }

        // Layout axes methods

        /// <summary>
        /// Lays out the axes of the chart.
        /// </summary>
        public virtual void layoutAxes()
        {
            plotArea.LayoutPlotArea();
        }

        //
        // Obtainis a Layer at the specified index
        //

        /// <summary>
        /// Get the i-th layer of the chart.
        /// </summary>
        /// <param name="i">The index of the layer.</param>
        /// <returns>A Layer object.</returns>
        public virtual Layer getLayer(int i)
        {
            return plotArea.GetLayerByIndex(i);
        }

        /// <summary>
        /// Get the i-th layer by depth order of the chart.
        /// </summary>
        /// <param name="i">The depth index of the layer.</param>
        /// <returns>A Layer object.</returns>
        public virtual Layer getLayerByZ(int i)
        {
            return plotArea.GetLayerFromTop(i);
        }

        /// <summary>
        /// Get the total number of layers in this chart.
        /// </summary>
        /// <returns>The total number of layers in this chart.</returns>
        public virtual int getLayerCount()
        {
            return plotArea.GetLayerCount();
        }

        /// <summary>
        /// Find the closest x-axis value of the points on all layers to a given value.
        /// </summary>
        /// <param name="xCoor">The x coordinate.</param>
        /// <returns>The x-axis value on any layers that is closest to.</returns>
        public virtual double getNearestXValue(double xCoor)
        {
            double nearestValue = Chart.NoValue;
            double minDistance = Chart.NoValue;
            Layer layer = null;
            for (int i = 0; (layer = getLayer(i)) != null; ++i)
            {
                double value = layer.getNearestXValue(xCoor);
                if (Chart.NoValue != value)
                {
                    double distance = Math.Abs(valueToCoord(value) - xCoor);
                    if (Chart.NoValue == minDistance || minDistance > distance)
                    {
                        nearestValue = value;
                        minDistance = distance;
                    }
                }
            }

            return nearestValue;
        }

        //
        // Obtains the HTML image map for this chart
        //
        internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX,
                                                   int offsetY)
        {
            return plotArea.GetImageMap(url, queryFormat, extraAttr, offsetX, offsetY);
        }

        // Jsonize.
        internal override void onJSONize(JsonWriter writer)
        {
            base.onJSONize(writer);
            getPlotArea().WriteJson(writer);
        }

        //
        // Layout and draws the legend box
        //
        internal override void onLayoutLegend()
        {
            plotArea.LayoutLegends();
        }

        //
        // Layout the chart
        //
        internal override void onLayoutChart()
        {
            plotArea.LayoutAll();
        }

        //
        // Draws the chart into an image
        //
        internal override void onPaint()
        {
            plotArea.DrawBackground();

            drawExtraObjs(8191);

            plotArea.PaintLayers(false);

            plotArea.DrawFrame();

            drawExtraObjs(65534);

            plotArea.PaintLayers(true);

            plotArea.DrawPlotFrame();
        }
    }
}
