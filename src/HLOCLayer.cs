/*
 * Draws high-low-open-close bars for each data item, reading high, low, open and close from data
 * sets 0 to 3 in that order. drawItem picks one color per item from the settings given to
 * setColorMethod and stores it in a color table entry. It then draws, through the painter passed
 * in, a vertical high-low line, an open tick on one side and a close tick on the other. The legend
 * color and the query and label templates expose the same four values by name.
 */
using ChartDirector.Internal;

namespace ChartDirector {
    public class HLOCLayer : BaseBoxLayer {
        private double leadCloseValue = -Chart.NoValue;
        private int colorMethod = 0;
        private int riseColor = 0;
        private int fallColor = 0;
        /// <summary>
        /// colorMethod 1 compares open with close, 2 compares close with the previous close, and
        /// any other value colors the high-low line with data set 0's color; leadValue is the
        /// previous close used when no earlier item has a close.
        /// </summary>
        public virtual void setColorMethod(int colorMethod, int riseColor, int fallColor, double leadValue) {
            this.colorMethod = colorMethod;
            this.riseColor = riseColor;
            this.fallColor = fallColor;
            leadCloseValue = leadValue;
        }

        public virtual void setColorMethod(int colorMethod, int riseColor, int fallColor) {
            setColorMethod(colorMethod, riseColor, fallColor, -Chart.NoValue);
        }

        internal override void layoutLegend() {
            if (DataSets.Count > 0) {
                // A data color of -1 is replaced by the chart's next automatic color before the
                // base legend layout runs.
                int d = getDataSet(0).DataColor;
                if (d == -1) {
                    d = OwnerChart.autoColor();
                }

                setDefaultColor(d);
            }

            base.layoutLegend();
        }

        internal override void drawItem(BaseBoxLayer.BoxPainter m, int dataItem, int xCoor) {
            DataSet upperSide = getDataSet(0);
            getDataSet(1);
            DataSet boxBottomSide = getDataSet(2);
            DataSet lowerSide = getDataSet(3);
            double high = GetDataValue(0, dataItem);
            double low = GetDataValue(1, dataItem);
            double open = GetDataValue(2, dataItem);
            double close = GetDataValue(3, dataItem);

            int c;
            // Example for method 2: for item 2 with closes 10, missing and 8, the previous close
            // is 10, which is above 8, so the bar gets fallColor; an item with a missing close
            // keeps riseColor.
            switch (colorMethod) {
                case 1:
                    // A missing open or close counts as rising.
                    c = (open != Chart.NoValue && close != Chart.NoValue && open > close) ? fallColor : riseColor;
                    break;
                case 2:
                    c = riseColor;
                    if (close != Chart.NoValue) {
                        double leadClose = leadCloseValue;
                        for (int i = dataItem - 1; i >= 0; --i) {
                            double d = GetDataValue(3, i);
                            if (d != Chart.NoValue) {
                                leadClose = d;
                                break;
                            }
                        }

                        c = (leadClose > close) ? fallColor : riseColor;
                    }
                    break;
                default:
                    c = upperSide.DataColor;
                    break;
            }

            // The chosen color is written to this table entry so the lines below can refer to it
            // by the same id.
            Drawing.SetColorTableEntry(c, -65529);
            if (high != Chart.NoValue && low != Chart.NoValue) {
                int highPos = getYCoor(high, upperSide.YAxis);
                int lowPos = getYCoor(low, upperSide.YAxis);
                // Orders the two ends by screen coordinate, and flips that order when the axes are
                // swapped.
                if ((highPos < lowPos) != SwapXY) {
                    int tmp = highPos;
                    highPos = lowPos;
                    lowPos = tmp;
                }

                m.DrawLine(xCoor, highPos, xCoor, lowPos, -65529, LineWidth);
            }

            if (open != Chart.NoValue) {
                int openPos = getYCoor(open, upperSide.YAxis);
                // The open tick extends to one side of xCoor and the close tick to the other; the
                // side flips when exactly one of axis swapping and a reversed x axis is on.
                int left = xCoor + (SwapXY != OwnerChart.xAxis().IsReversedRange() ? RightHalfWidth : -LeftHalfWidth);
                int right = xCoor;
                if ((left > right) != SwapXY) {
                    int tmp = left;
                    left = right;
                    right = tmp;
                }

                // Only when colorMethod is 0 do the ticks keep the colors of data sets 2 and 3
                // instead of the computed color.
                m.DrawLine(left, openPos, right, openPos, (colorMethod == 0) ? boxBottomSide.DataColor : -65529, LineWidth);
            }

            if (close != Chart.NoValue) {
                int closePos = getYCoor(close, upperSide.YAxis);
                int left = xCoor;
                int right = xCoor + (SwapXY != OwnerChart.xAxis().IsReversedRange() ? -LeftHalfWidth : RightHalfWidth);
                if ((left > right) != SwapXY) {
                    int tmp = left;
                    left = right;
                    right = tmp;
                }

                m.DrawLine(left, closePos, right, closePos, (colorMethod == 0) ? lowerSide.DataColor : -65529, LineWidth);
            }

        }

        internal override string getDefaultQueryString() {
            return "x={x}&xLabel={xLabel}&high={high}&low={low}&open={open}&close={close}";
        }

        internal override string getDefaultDataLabel() {
            return "{open}\n{high}\n{low}\n{close}";
        }

        internal override void formatAttr(TemplateParser t, string attr, int dataSet, int dataItem, double v) {
            // The names high, low, open and close go to formatExtraAttrs first; when it reports
            // the attribute as unhandled, the base layer formats it.
            if (!formatExtraAttrs(t, EXTRA_ATTRS, attr, dataItem)) {
                base.formatAttr(t, attr, dataSet, dataItem, v);
            }
        }

        private static readonly string[] EXTRA_ATTRS = { "high", "low", "open", "close" };

    }
}
