using System;

namespace ChartDirector
{
    /// <summary>
    /// The DataSet class represents a data series. A data series consists of an array of numbers plus
    /// associated presentation attributes such as color, label format, etc. All plot layers uses DataSet
    /// to hold the data it is plotting.
    /// </summary>
    /// <remarks>
    /// The DataSet object contains a list of numbers (an array of doubles), as well as attributes
    /// controlling how the data set will be displayed. Examples of attributes included line color and width,
    /// label format, and line color.
    /// </remarks>
    public class DataSet
    {
        internal Layer OwnerLayer;         // The layer this data set belongs to
        internal int LayerIndex;            // Data set number
        internal int StackGroup;            // Group number
        internal string DataName;       // Data Set name
        internal double[] Values;     // data values
        internal int DataColor;              // Data color
        internal int EdgeColor;              // Data Line Color
        internal Axis YAxis;  // Use the specified axis
        internal TextBoxImpl LabelBox = new TextBoxImpl();          // For formatting data values when displayed
        internal ChartDirector.Internal.SymbolMarker SymbolStyle = new ChartDirector.Internal.SymbolMarker();              // symbol for legend key
        internal int LineWidth;             // Line width
        internal int SymbolOffsetX;               // Symbol x-offset
        internal int SymbolOffsetY;               // Symbol y-offset
        internal string Icon;

        internal DataSet(Layer layer, int dataSetNo, int group)
        {
            OwnerLayer = layer;
            LayerIndex = dataSetNo;
            StackGroup = group;
            setDataColor(-1);

            YAxis = null;

            LabelBox.FontHeight = 8;           // fontsize
            LabelBox.TextColor = Chart.Transparent;  // fontcolor
            LabelBox.BackgroundColor = -1;         // fillcolor

            LineWidth = -1;
            SymbolOffsetX = 0;
            SymbolOffsetY = 0;
            Icon = null;
        }

        // get the symbol (or legend icon) of the data set
        internal virtual DrawArea getSymbol()
        {
            return SymbolStyle.GetArea();
        }

        // Sets the data for the data set. The data is in the form of an array of floating point
        // numbers.
        public virtual void setData(double[] data)
        {
            Values = OwnerLayer.FilterXValues(data);
        }

        // Get the data in the layer
        public virtual double getValue(int i)
        {
            if ((Values == null) || (i < 0) || (i >= Values.Length))
                return Chart.NoValue;
            return Values[i];
        }

        // Get the position of a data point with respect to the Y axis, taking into consideration the
        // stacking of data sets
        public virtual double getPosition(int i)
        {
            double val = getValue(i);
            if (val == Chart.NoValue)
                return val;
            int cnt;
            double sum;
            int denominator;
            int dataSetNo = OwnerLayer.DataCombineMethod;
            switch (dataSetNo)
            {
                case Chart.Stack:
                    // Add up the values of the previous layers of the same group together
                    for (int j = LayerIndex - 1; ((j >= 0) && (OwnerLayer.getDataSet(j).StackGroup == StackGroup)); --j)
                    {
                        double dataj = OwnerLayer.getDataSet(j).getValue(i);
                        // Only add up the points on the same side of the axis
                        if ((dataj != Chart.NoValue) && ((val >= 0) ^ (dataj < 0)))
                            val += dataj;
                    }

                    return val;

                case Chart.Percentage:
                    val = Math.Abs(val);

                    // Add up this data set and the data sets before it in the same group
                    cnt = 1;
                    for (int j1 = LayerIndex - 1; ((j1 >= 0) && (OwnerLayer.getDataSet(j1).StackGroup == StackGroup)); --j1)
                    {
                        double dataj = OwnerLayer.getDataSet(j1).getValue(i);
                        if (dataj != Chart.NoValue)
                        {
                            ++cnt;
                            val += Math.Abs(dataj);
                        }
                    }

                    // Calculate the sum for all the data sets
                    sum = val;
                    denominator = cnt;
                    for (int j2 = LayerIndex + 1; ((j2 < OwnerLayer.DataSets.Count) && (OwnerLayer.getDataSet(j2).StackGroup == StackGroup)); ++j2)
                    {
                        double dataj = OwnerLayer.getDataSet(j2).getValue(i);
                        if (dataj != Chart.NoValue)
                        {
                            ++denominator;
                            sum += Math.Abs(dataj);
                        }
                    }

                    if (!(sum <= 0))
                        return (val * 100) / sum;
                    else
                        return cnt * 100 / denominator;
            }

            return val;
        }

        // Sets the name of the data set for display in the chart's legend box
        public virtual void setDataName(string name)
        {
            DataName = name;
        }

        // Obtain the name of the data set
        public virtual string getDataName()
        {
            if (DataName != null)
                return DataName;
            return "";
        }

        // Sets the color to use for plotting the data points
        public virtual void setDataColor(int dataColor, int edgeColor, int shadowColor, int shadowEdgeColor)
        {
            DataColor = dataColor;
            EdgeColor = edgeColor;
        }

        // Obtains the color to use for plotting the data points
        public virtual int getDataColor()
        {
            return DataColor;
        }

        // Sets the color to use for plotting the data points
        public virtual void setDataColor(int dataColor, int edgeColor, int shadowColor)
        {
            setDataColor(dataColor, edgeColor, shadowColor, -1);
        }

        // Sets the color to use for plotting the data points
        public virtual void setDataColor(int dataColor, int edgeColor)
        {
            setDataColor(dataColor, edgeColor, -1, -1);
        }

        // Sets the color to use for plotting the data points
        public virtual void setDataColor(int dataColor)
        {
            setDataColor(dataColor, -1, -1, -1);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol(int symbol, int size, int fillColor, int edgeColor, int edgeWidth)
        {
            SymbolStyle.SetSymbol(symbol, size, fillColor, edgeColor, edgeWidth);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol(int symbol, int size, int fillColor, int edgeColor)
        {
            setDataSymbol(symbol, size, fillColor, edgeColor, 1);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol(int symbol, int size, int fillColor)
        {
            setDataSymbol(symbol, size, fillColor, -1, 1);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol(int symbol, int size)
        {
            setDataSymbol(symbol, size, -1, -1, 1);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol(int symbol)
        {
            setDataSymbol(symbol, 5, -1, -1, 1);
        }

        // Sets a user defined image to use to highlight each data point
        public virtual void setDataSymbol(string image)
        {
            SymbolStyle.SetImagePath(image);
        }

        // Sets a user defined image to use to highlight each data point
        public virtual void setDataSymbol2(string image)
        {
            setDataSymbol(image);
        }

        // Sets a user defined image to use to highlight each data point
        public virtual void setDataSymbol(DrawArea image)
        {
            SymbolStyle.SetSourceArea(image);
        }

        // Sets a user defined image to use to highlight each data point
        public virtual void setDataSymbol3(DrawArea image)
        {
            setDataSymbol(image);
        }

        public virtual void setDataSymbol(int[] polygon, int size, int fillColor, int edgeColor)
        {
            SymbolStyle.SetPolygon(polygon, size, fillColor, edgeColor);
        }

        public virtual void setDataSymbol(int[] polygon, int size, int fillColor)
        {
            setDataSymbol(polygon, size, fillColor, -1);
        }

        public virtual void setDataSymbol(int[] polygon, int size)
        {
            setDataSymbol(polygon, size, -1, -1);
        }

        public virtual void setDataSymbol(int[] polygon)
        {
            setDataSymbol(polygon, 11, -1, -1);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol4(int[] polygon, int size, int fillColor, int edgeColor)
        {
            setDataSymbol(polygon, size, fillColor, edgeColor);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol4(int[] polygon, int size, int fillColor)
        {
            setDataSymbol(polygon, size, fillColor, -1);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol4(int[] polygon, int size)
        {
            setDataSymbol(polygon, size, -1, -1);
        }

        // Sets symbol to use to highlight each data point
        public virtual void setDataSymbol4(int[] polygon)
        {
            setDataSymbol(polygon, 11, -1, -1);
        }

        // Sets the symbol offset so that the symbol is offset from the actual position of the data
        // point by "xOffset" pixels horizontally and "yOffset" pixels vertically.
        public virtual void setSymbolOffset(int xOffset, int yOffset)
        {
            SymbolOffsetX = xOffset;
            SymbolOffsetY = yOffset;
        }

        // Sets the width of the line
        public virtual void setLineWidth(int w)
        {
            LineWidth = w;
        }

        // Obtains the legend icon of this data set.
        public virtual string getLegendIcon()
        {
            return OwnerLayer.getLegendIcon(LayerIndex);
        }

        // Specifies the format used to annotate the data points using the actual data value. For
        // example, if you wish to label the data values in the format "xxx Kg" where "xxx" is the data
        // value, you can use "{value} Kg". If the value is 1101, then the data point will be labelled
        // as "1,101 Kg". It may not necessary be an integer, floats or text strings are also
        // applicable.
        public virtual void setDataLabelFormat(string formatString)
        {
            LabelBox.Text = formatString;
            if (LabelBox.TextColor == ChartDirector.Chart.Transparent)
                LabelBox.TextColor = ChartDirector.Chart.TextColor;
        }

        // Sets the font, size, color and angle of the data labels.
        public virtual TextBox setDataLabelStyle(string font, double fontSize, int fontColor, double fontAngle)
        {
            LabelBox.FontName = font;
            LabelBox.FontHeight = fontSize;
            LabelBox.FontWidth = 0;
            LabelBox.TextColor = fontColor;
            LabelBox.TextAngle = fontAngle;
            return LabelBox;
        }

        // Sets the font, size and color of the data labels.
        public virtual TextBox setDataLabelStyle(string font, double fontSize, int fontColor)
        {
            return setDataLabelStyle(font, fontSize, fontColor, 0);
        }

        // Sets the font and size of the data labels.
        public virtual TextBox setDataLabelStyle(string font, double fontSize)
        {
            return setDataLabelStyle(font, fontSize, Chart.TextColor, 0);
        }

        // Sets the font of the data labels.
        public virtual TextBox setDataLabelStyle(string font)
        {
            return setDataLabelStyle(font, 8, ChartDirector.Chart.TextColor, 0);
        }

        // Sets the data labels to the default style.
        public virtual TextBox setDataLabelStyle()
        {
            return setDataLabelStyle(null, 8, ChartDirector.Chart.TextColor, 0);
        }

        // Binds the data set to the first or second Y-axis scale. This method is typically used in dual
        // Y-axis charts where some data sets bind to the left axis, the others bind to the right
        // axis.
        public virtual void setUseYAxis2(bool b)
        {
            setUseYAxis((b == true) ? OwnerLayer.OwnerChart.yAxis2() : OwnerLayer.OwnerChart.yAxis());
        }

        // Binds the data set to the first or second Y-axis scale. This method is typically used in dual
        // Y-axis charts where some data sets bind to the left axis, the others bind to the right
        // axis.
        public virtual void setUseYAxis2()
        {
            setUseYAxis2(true);
        }

        // Binds the data set to the given axis.
        public virtual void setUseYAxis(Axis a)
        {
            YAxis = a;
        }

        // Gets the Y-axis the data set is bound to.
        public virtual Axis getUseYAxis()
        {
            return OwnerLayer.ResolveAxis(YAxis);
        }

        internal void WriteTo(ChartDirector.Internal.JsonWriter writer, int[] indices)
        {
            writer.BeginObject().AddProperty("id", DataName).AddIntProperty("g", StackGroup).AddIntProperty("color", OwnerLayer.Drawing.getARGBColor(DataColor)).AddIntProperty("axis", OwnerLayer.OwnerChart.getPlotArea().GetAxisIndex(getUseYAxis()));

            if (indices == null || Values == null)
            {
                writer.AddArrayProperty("data", Values);
            }
            else
            {
                int count = indices.Length;
                double[] selected = new double[count];
                for (int idx = 0; idx < count; ++idx)
                {
                    selected[idx] = getValue(indices[idx]);
                }
                writer.AddArrayProperty("data", selected);
            }

            writer.EndObject();
        }
    }
}
