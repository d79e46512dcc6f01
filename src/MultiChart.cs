using System;
using System.Text;
using System.Collections.Generic;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// Represents a multi-chart. A multi-chart contains multiple charts within the same image.
    /// 
    /// <para>After constructing each child chart separately, the <*link ChartDirector.MultiChart.addChart*> 
    /// method can be used to position the child charts within the multi-chart to form the
    /// final chart image.</para>
    /// </summary>
    public class MultiChart : BaseChart
    {
        BaseChart mainChart = null;
        bool inRecurse = false;
        List<ChartPoint> charts = new List<ChartPoint>();

        public MultiChart(int width, int height, int bgColor, int edgeColor, int raisedEffect)
        {
            setSize(width, height);
            setBackground(bgColor, edgeColor, raisedEffect);
        }

        /// <ignore></ignore>
        public MultiChart(int width, int height, int bgColor, int edgeColor) : this(width, height, bgColor, edgeColor, 0)
        {
        }

        /// <ignore></ignore>
        public MultiChart(int width, int height, int bgColor) : this(width, height, bgColor, Chart.Transparent, 0)
        {
        }

        /// <ignore></ignore>
        public MultiChart(int width, int height) : this(width, height, Chart.BackgroundColor, Chart.Transparent, 0)
        {
        }

        /// <summary>
        /// Adds a chart at the specified position of the multi-chart.
        /// </summary>
        /// <param name="x">The x-coordinate of the top-left corner of the child chart.</param>
        /// <param name="y">The y-coordinate of the top-left corner of the child chart.</param>
        /// <param name="c">The child chart to be added.</param>
        public virtual void addChart(int x, int y, BaseChart c)
        {
            if (c != null)
            {
                charts.Add(new ChartPoint(x, y, c));
                c.setParentChart(this);
            }
        }

        /// <summary>
        /// Gets one child chart within the multi-chart.
        /// </summary>
        /// <returns>The first child chart in the multi-chart, or null if there is no child chart.</returns>
        public virtual BaseChart getChart()
        {
            return getChart(0);
        }

        /// <summary>
        /// Gets one child chart within the multi-chart.
        /// </summary>
        /// <param name="i">index of the child chart within the multi-chart, or -1 for the main chart.</param>
        /// <returns>The specified child chart, or null if the index is out of range.</returns>
        public virtual BaseChart getChart(int i)
        {
            if (i == -1)
                return mainChart;
            return ((i >= 0) && (i < charts.Count)) ? charts[i].Chart : null;
        }

        /// <summary>
        /// Gets the child chart count.
        /// </summary>
        /// <returns>The number of child charts in the multi-chart.</returns>
        public virtual int getChartCount()
        {
            return charts.Count;
        }

        /// <summary>
        /// Set the main chart.
        /// </summary>
        /// <param name="c">The main chart. When there is a main chart, the coordinate properties of 
        /// the multi-chart are obtained from the main chart.</param>
        public virtual void setMainChart(BaseChart c)
        {
            mainChart = c;
        }
 
        //
        // Internal function for looking for a child chart. Returns -1 for the multi-chart
        // itself, -2 if the chart is not found, or a non-negative value for the index of the chart.
        //
        private int findChart(BaseChart c)
        {
            if (object.ReferenceEquals(c, this))
                return -1;
            for (int i = 0; i < charts.Count; ++i)
                if (object.ReferenceEquals(charts[i].Chart, c))
                    return i;
            return -2;
        }

        //
        // Internal function for getting the offset of a child chart.
        //
        private ChartPoint getChartDelta(BaseChart c)
        {
            ChartPoint ret = new ChartPoint(0, 0, c);
            if (!inRecurse)
            {
                inRecurse = true;
                int i = findChart(c);
                if (i >= 0)
                {
                    // the chart is a child chart's position, offset by the position of the multi-chart
                    ChartPoint pos = charts[i];
                    ret.X += pos.X;
                    ret.Y += pos.Y;

                    // offset the result by the parent chart position
                    if (parentChart != null)
                    {
                        pos = parentChart.getChartDelta(this);
                        ret.X += pos.X;
                        ret.Y += pos.Y;
                    }
                }
                inRecurse = false;
            }
            return ret;
        }

        internal int GetChartX(BaseChart c)
        {
            return getChartDelta(c).X;            
        }

        internal int GetChartY(BaseChart c)
        {
            return getChartDelta(c).Y;            
        }

        internal override double getProperty(int propertyId)
        {
            if (((propertyId & ~0xff) == 0x200) && (mainChart != null))
            {
                int i = findChart(mainChart);
                if (i >= 0)
                {
                    // Offset the property of the main chart by the position of the main chart
                    ChartPoint delta = charts[i];
                    int modifier = propertyId & 0xff;
                    return mainChart.getProperty(propertyId) +
                        ((modifier == 8) || (modifier == 2) ? delta.Y : delta.X);
                }
                else if (object.ReferenceEquals(this, mainChart))
                {
                    if (charts.Count == 0)
                        return base.getProperty(propertyId);

                    int modifier = propertyId & 0xff;
                    bool factor = (modifier == 8) || (modifier == 4);
                    bool isMax = (modifier == 4) || (modifier == 6);
                    double ret = factor ? 1e+308 : -1e+308;

                    // Combine the properties of the child charts
                    for (int j = 0; j < charts.Count; ++j)
                    {
                        ChartPoint delta = charts[j];
                        double tmp = delta.Chart.getProperty(propertyId) + (isMax ? delta.X : delta.Y);
                        ret = factor ? Math.Min(ret, tmp) : Math.Max(ret, tmp);
                    }

                    return ret;
                }
                else
                    // Use the main chart
                    return mainChart.getProperty(propertyId);
            }
            else
                return base.getProperty(propertyId);

        }

        internal override String onGetHTMLImageMap(String url, String queryFormat, String extraAttr, int offsetX, int offsetY)
        {
            // Scan through all child charts to get their image maps.
            StringBuilder ret = new StringBuilder();
            for (int i = 0; i < charts.Count; ++i)
            {
                ChartPoint delta = charts[i];
                String s = delta.Chart.getHTMLImageMap(url, queryFormat, extraAttr, offsetX + delta.X, offsetY + delta.Y);
                if (!(MathUtil.IsNullOrEmpty(s)))
                    ret.Append(s);
            }

            return ret.ToString();
        }

        internal override void onJSONize(JsonWriter b)
        {
            base.onJSONize(b);
            b.WriteKey("charts").BeginArray();
            for (int i = 0; i < charts.Count; ++i) {
                ChartPoint node = getChartDelta(charts[i].Chart);
                b.BeginObject().AddIntProperty("x", node.X).AddIntProperty("y", node.Y).WriteKey("c").BeginObject();
                node.Chart.onJSONize(b);
                b.EndObject().EndObject();
            }
            b.EndArray();
        }

        internal override void onLayoutLegend()
        {
            for(int i = 0; i < charts.Count; ++i)
                charts[i].Chart.layoutLegend();
        }

        internal override void onLayoutChart()
        {
            for(int i = 0; i < charts.Count; ++i)
                charts[i].Chart.layout();
        }

        internal override void onPaint()
        {
            // Draw all the child charts (from first to last)
            for(int i = 0; i < charts.Count; ++i)
            {
                ChartPoint delta = charts[i];
                DrawArea d = delta.Chart.makeChart();
                drawArea.merge(d, delta.X, delta.Y, Chart.TopLeft, 0);
            }
        }
    }
}
