using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// Represents a CandleStick layer.
    /// </summary>
    public class CandleStickLayer : BaseBoxLayer
    {
        /// <summary>
        /// Sets the colors of the boxes.
        /// </summary>
        /// <param name="upFillColor">The fill color of up boxes.</param>
        /// <param name="upLineColor">The outline color of up boxes.</param>
        /// <param name="downFillColor">The fill color of down boxes.</param>
        /// <param name="downLineColor">The outline color of down boxes.</param>
        public virtual void setColors(int upFillColor, int upLineColor, int downFillColor, int downLineColor)
        {
            this.upBoxFillColor = upFillColor ;
            this.upBoxLineColor = upLineColor ;
            this.dnBoxFillColor = downFillColor ;
            this.dnBoxLineColor = downLineColor ;
        }

        private int upBoxFillColor = -1;
        private int upBoxLineColor = -1;
        private int dnBoxFillColor = -1;
        private int dnBoxLineColor = -1;

        /// <summary>
        /// Sets the extra colors and trend change threshold.
        /// </summary>
        /// <param name="upDownFillColor">The fill color of up-down boxes.</param>
        /// <param name="upDownLineColor">The outline color of up-down boxes.</param>
        /// <param name="downDownFillColor">The fill color of down-down boxes.</param>
        /// <param name="downDownLineColor">The outline color of down-down boxes.</param>
        /// <param name="leadValue">The value to compare with when there is no previous close.</param>
        public virtual void setExtraColors(int upDownFillColor, int upDownLineColor, int downDownFillColor, 
            int downDownLineColor, double leadValue)
        {
            upDnBoxFillColor = upDownFillColor ;
            upDnBoxLineColor = upDownLineColor ;
            dnDnBoxFillColor = downDownFillColor ;
            dnDnBoxLineColor = downDownLineColor ;
            trendChangeThreshold = leadValue ;
        }

        /// <ignore></ignore>
        public virtual void setExtraColors(int upDownFillColor, int upDownLineColor, int downDownFillColor, 
            int downDownLineColor)
        {
            setExtraColors(upDownFillColor, upDownLineColor, downDownFillColor, downDownLineColor, -Chart.NoValue);
        }

        /// <summary>
        /// Determines whether the close value is not below the previous close value.
        /// </summary>
        /// <param name="index">The data item.</param>
        /// <param name="boxClose">The close value of the current box.</param>
        /// <returns>True if the close value is not below the previous close value, or the lead value
        /// if there is no previous close value.</returns>
        private bool isUpDnOrDnDn(int index, double boxClose)
        {
            if (boxClose == Chart.NoValue)
                return  true;

            double threshold = trendChangeThreshold;
            for (int n = index - 1; n >= 0; --n)
            {
                double v = GetDataValue(3, n);
                if (v != Chart.NoValue)
                {
                    threshold = v;
                    break;
                }
            }
            return  threshold <= boxClose;
        }

        /// <summary>
        /// Draws a single box.
        /// </summary>
        internal override void drawItem(BoxPainter p, int dataItem, int xCoor)
        {
            DataSet openCloseDataSet = getDataSet(0);
            DataSet highLowData = getDataSet(1);
            double high = GetDataValue(0, dataItem);
            double low  = GetDataValue(1, dataItem);
            double open = GetDataValue(2, dataItem);
            double close = GetDataValue(3, dataItem);

            if (open == Chart.NoValue)
                open = close;
            if (close == Chart.NoValue)
                close = open;
                
            int lineColor = -1;
            int fillColor = -1;
            if (open <= close)
            {
                // Up-move in price when close >= open
                if ((this.upDnBoxFillColor != -1) || (this.upDnBoxLineColor != -1))
                {
                    if (!isUpDnOrDnDn(dataItem, close))
                    {
                        // Use special up-down colors
                        fillColor = upDnBoxFillColor;
                        lineColor = upDnBoxLineColor;
                    }
                }

                // Use default colors if special colors are not defined
                if (fillColor == -1)
                    fillColor = upBoxFillColor == -1 ? openCloseDataSet.DataColor : upBoxFillColor;
                if (lineColor == -1)
                    lineColor = upBoxLineColor;
            }
            else
            {
                // Down-move in price when close < open
                if ((this.dnDnBoxFillColor != -1) || (this.dnDnBoxLineColor != -1))
                {
                    if (!isUpDnOrDnDn(dataItem, close))
                    {
                        // Use special down-down colors
                        fillColor = dnDnBoxFillColor;
                        lineColor = dnDnBoxLineColor;
                    }
                }

                // Use default colors if special colors are not defined
                if (fillColor == -1)
                    fillColor = dnBoxFillColor == -1 ? highLowData.DataColor : dnBoxFillColor;
                if (lineColor == -1)
                    lineColor = dnBoxLineColor;
            }

            Drawing.SetColorTableEntry(fillColor, Chart.SameAsMainColor);

            // draw the high-low line
            if (high != Chart.NoValue && low != Chart.NoValue)
            {
                int y1 = getYCoor(high, openCloseDataSet.YAxis);
                int y2 = getYCoor(low, openCloseDataSet.YAxis);
                if ((y1 < y2) ^ SwapXY)
                {
                    int temp = y1;
                    y1 = y2;
                    y2 = temp;
                }

                p.DrawLine(xCoor, y1, xCoor, y2, lineColor == -1 ? highLowData.EdgeColor : lineColor, LineWidth);
            }

            // draw the open-close box
            if (open != Chart.NoValue && close != Chart.NoValue)
                p.DrawBox(xCoor - LeftHalfWidth, getYCoor(open, openCloseDataSet.YAxis), xCoor + RightHalfWidth,
                    getYCoor(close, openCloseDataSet.YAxis), 
                    (LeftHalfWidth != 0 && RightHalfWidth != 0) ? ( (lineColor == -1) ? openCloseDataSet.EdgeColor : lineColor) : 
                        Chart.SameAsMainColor, Chart.SameAsMainColor, BorderLighting);
        }

        /// <summary>
        /// Returns the default query string of the CandleStick layer
        /// </summary>
        /// <returns>The default query string.</returns>
        internal override string getDefaultQueryString()
        {
            return "x={x}&xLabel={xLabel}&high={high}&low={low}&open={open}&close={close}";
        }

        /// <summary>
        /// Returns the default data label format of the CandleStick layer
        /// </summary>
        /// <returns>The default data label format.</returns>
        internal override string getDefaultDataLabel()
        {
            return "{open}\n{high}\n{low}\n{close}";
        }

        //
        // Dataset names
        //
        private static readonly string[] dsNames = { "high", "low", "open", "close" };

        /// <ignore></ignore>
        internal override void formatAttr(TemplateParser p, string attr, int dataSet, int dataItem, double v)
        {
            if (!formatExtraAttrs(p, dsNames, attr, dataItem))
                base.formatAttr(p, attr, dataSet, dataItem, v);
        }

        private int upDnBoxFillColor = -1; // -1 means no special up-down/down-down colors
        private int upDnBoxLineColor = -1;
        private int dnDnBoxFillColor = -1;
        private int dnDnBoxLineColor = -1;
        private double trendChangeThreshold = -Chart.NoValue;
    }
}
