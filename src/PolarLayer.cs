namespace ChartDirector
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Base class for layers in a PolarChart.
    /// </summary>

    public abstract class PolarLayer
    {
        internal PolarChart PolarChart;
        internal DrawArea Canvas;
        internal ChartDirector.Internal.NumberFormatter valueFormatter;
        internal string dataSetName;
        internal int layerId;

        // Main data
        internal double[] values; // the chart's main data
        internal double[] angles; // the angles of the data points

        // Valid data coordinates for layout (main data with angles)
        internal double[] xCoords;
        internal double[] yCoords;
        internal int[] sourceIndexes;
        internal int pointCount;

        internal abstract void onPaint();

        /// <summary>
        /// The properties of symbols used in the PolarLayer.
        /// </summary>

        private int symbolOffsetX;
        private int symbolOffsetY;
        internal int fillColor = unchecked((int)0xff000000);
        internal int borderColor = unchecked((int)0xffffffff);
        internal int lineWidth = 1;
        internal ChartDirector.Internal.SymbolMarker dataSymbol = new ChartDirector.Internal.SymbolMarker();
        private int symbolScaleType; // 0, 1, 2;
        private double[] scaleData; // the z coors of the data points

        /// <summary>
        /// The TextBox object that is used to actually draw the data labels. All properties
        /// settable in a TextBox objects can also be set in this object.
        /// </summary>
        internal TextBoxImpl dataLabelStyle = new TextBoxImpl();
        internal Dictionary<int, TextBoxImpl> customDataLabels = new Dictionary<int, TextBoxImpl>();

        /// <summary>
        /// HTML Image Map support with the setHTMLImageMap method.
        /// </summary>
        private string imageMapUrl; // with {} params not yet processed
        private string imageMapQueryString; // with {} params not yet processed
        private string imageMapExtraAttr; // with {} params not yet processed
        private int imageMapWidth = 10;

    /// <summary>
    /// Constructor. This constructor is internal as the Layer object is an abstract class.
    /// </summary>
        internal PolarLayer()
        {
            // Data label properties are initially invalid
            dataLabelStyle.FontHeight = 8;
            dataLabelStyle.TextColor = unchecked((int)0xff000000);
            dataLabelStyle.Alignment = 2;

            symbolOffsetX = 0;
            symbolOffsetY = 0;
        }

        internal virtual void init(int id, PolarChart p, DrawArea d, ChartDirector.Internal.NumberFormatter f)
        {
            layerId = id;
            PolarChart = p;
            Canvas = d;
            valueFormatter = f;
        }

        internal virtual void drawLabels()
        {
            for (int i = 0; i < pointCount; ++i)
            {
                //
                // Data Symbol
                //
                int symbolXCoor = (int)ChartDirector.Internal.MathUtil.Round(xCoords[i]) + symbolOffsetX;
                int symbolYCoor = (int)ChartDirector.Internal.MathUtil.Round(yCoords[i]) + symbolOffsetY;
                int realDataItem = sourceIndexes[i];

                PolarLayer.SymbolSize dim = getSymbolDimension(realDataItem);
                int symbolWidth = dim.Width;
                int symbolHeight = dim.Height;
                if ((symbolWidth > 0) && (symbolHeight > 0))
                {
                    dataSymbol.Draw(Canvas, symbolXCoor, symbolYCoor, symbolWidth, symbolHeight);
                }
                
                //
                // Data Label
                //
                TextBoxImpl t = getDataLabelStyle(realDataItem);
                if (t != null)
                {
                    switch (t.Alignment)
                    {
                    case 1: 
                    case 2: // align="bottom"
                    case 3: 
                        symbolYCoor -= symbolHeight / 2;
                        break;
                    case 7: 
                    case 8: 
                    case 9: // align="top"
                        symbolYCoor += symbolHeight / 2;
                        break;
                    }

                    switch (t.Alignment)
                    {
                    case 4: // align="left"
                        symbolXCoor += symbolWidth / 2;
                        break;
                    case 6: // align="right"
                        symbolXCoor -= symbolWidth / 2;
                        break;
                    }

                    drawTextLabel(realDataItem, t, symbolXCoor, symbolYCoor, t.Alignment);
                }
            }
        }

        internal virtual TextBoxImpl getDataLabelStyle(int i)
        {
            TextBoxImpl t = (TextBoxImpl) ChartDirector.Internal.MathUtil.lookupValue(customDataLabels, i, null);
            if (t == null)
            {
                t = dataLabelStyle;
            }
            return (t.TextColor == unchecked((int)0xff000000)) ? null : t;
        }

        internal class SymbolSize
        {
            internal int Width;
            internal int Height;

            internal SymbolSize(int w, int h)
            {
                Width = w;
                Height = h;
            }
        }

        internal virtual ChartDirector.PolarLayer.SymbolSize getSymbolDimension(int i)
        {
            // The dimension is the size of the symbol on the chart. We first assign the dimension
            // to -1 (unspecified), and then attempt to derive it from scaleData. ie. dynamic
            // symbol size can be derived from scaleData.
            int symbolWidth = -1;
            int symbolHeight = -1;

            // Can the symbol dimension be derived from scaleData?
            if ((scaleData != null) && (scaleData.Length > i))
            {
                double @value = scaleData[i];

                switch (symbolScaleType)
                {
                case 1:
                    // Symbol scaling proportional to angle
                    double angle = i;
                    if ((angles != null) && (angles.Length > i))
                    {
                        angle = angles[i];
                    }
                    @value = PolarChart.angularAxis().valueToAngle(angle + @value / 2) - PolarChart.angularAxis().valueToAngle(angle - @value / 2);
                    break;

                case 2:
                    // Symbol scaling proportional to radius
                    double r = values[i];
                    @value = PolarChart.radialAxis().ToCoordinate(r - @value / 2) - PolarChart.radialAxis().ToCoordinate(r + @value / 2);
                    break;
                }
                symbolWidth = (int)ChartDirector.Internal.MathUtil.Round(System.Math.Abs(@value));
            }

            // Use default size for those not set
            if (symbolWidth < 0)
            {
                symbolWidth = symbolHeight;
            }
            if (symbolHeight < 0)
            {
                symbolHeight = symbolWidth;
            }

            // Use symbol size for those not set
            if (symbolWidth < 0)
            {
                DrawArea symbol = dataSymbol.GetArea();
                if (symbol != null)
                {
                    symbolWidth = symbol.getWidth();
                    symbolHeight = symbol.getHeight();
                }
                else
                {
                    symbolWidth = 0;
                    symbolHeight = 0;
                }
            }
            return new ChartDirector.PolarLayer.SymbolSize(symbolWidth, symbolHeight);
        }

        internal virtual void drawTextLabel(int i, TextBoxImpl labelFormat, int xCoor, int yCoor, int align)
        {
            // Prepare the actual label textbox. The textbox initially has the same property as
            // the template textbox.
            TextBoxImpl t = (TextBoxImpl) labelFormat.Clone();

            // The label text is taken from the TextBox object's text if available. 
            // The default is to show the data value.
            t.Text = formatAttr(i, (ChartDirector.Internal.MathUtil.IsNullOrEmpty(t.Text) ? getDefaultDataLabel() : t.Text), 0);

            // Draw the text label at the specified position
            t.PosX += xCoor;
            t.PosY += yCoor;
            t.Alignment = align;
            t.paint(Canvas);
        }

        internal virtual string formatLabel(ChartDirector.Internal.TemplateParser p, int i)
        {
            string attr;
            while ((attr = p.NextDirective()) != null)
            {
                formatAttr(p, i, attr);
            }
            return p.ApplyFormat(valueFormatter);
        }

        internal virtual string formatAttr(int i, string queryFormat, int parserFlags)
        {
            return formatLabel(new ChartDirector.Internal.TemplateParser(queryFormat, parserFlags), i);
        }

        internal virtual void getSplinePoints(List<ChartDirector.Internal.SplinePoint> coors, double[] blendingFirst, double[] blendingMain, double[] blendingLast)
        {
            coors.Clear();

            getSplinePoints(coors, blendingFirst, xCoords[pointCount - 1], yCoords[pointCount - 1], xCoords[0], yCoords[0], xCoords[1], yCoords[1], xCoords[2], yCoords[2], (sourceIndexes[1] != (sourceIndexes[0] + 1)));

            int i;
            for (i = 1; i < (pointCount - 2); ++i)
            {
                getSplinePoints(coors, blendingMain, xCoords[i - 1], yCoords[i - 1], xCoords[i], yCoords[i], xCoords[i + 1], yCoords[i + 1], xCoords[i + 2], yCoords[i + 2], (sourceIndexes[i + 1] != (sourceIndexes[i] + 1)));
            }

            getSplinePoints(coors, blendingLast, xCoords[i - 1], yCoords[i - 1], xCoords[i], yCoords[i], xCoords[i + 1], yCoords[i + 1], xCoords[0], yCoords[0], (sourceIndexes[i + 1] != (sourceIndexes[i] + 1)));
        }

        internal virtual void getSplinePoints(List<ChartDirector.Internal.SplinePoint> coors, double[] blendingMatrix, double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3, bool isolated)
        {
            coors.Add(new ChartDirector.Internal.SplinePoint(x1, y1, isolated));

            // Estimate the segments for cubic spline
            int steps = (int)System.Math.Ceiling(System.Math.Max(System.Math.Abs(x1 - x2), System.Math.Abs(y1 - y2)) / 2);

            if (steps > 1)
            {
                double[] coeffX = new double[4];
                double[] coorX = new double[]{x0, x1, x2, x3};
                matrixMul(coeffX, blendingMatrix, coorX);

                double[] coeffY = new double[4];
                double[] coorY = new double[]{y0, y1, y2, y3};
                matrixMul(coeffY, blendingMatrix, coorY);
        
                // Set points at intermediate pixels
                for (int n = 1; n < steps; ++n)
                {
                    double u = (double)n / (double)steps;
                    double x = ((coeffX[0] * u + coeffX[1]) * u + coeffX[2]) * u + coeffX[3];
                    double y = ((coeffY[0] * u + coeffY[1]) * u + coeffY[2]) * u + coeffY[3];
                    coors.Add(new ChartDirector.Internal.SplinePoint(x, y, isolated));
                }
            }
        }

        internal virtual void matrixMul(double[] a, double[] matrix, double[] coor)
        {
            for (int i = 0; i < 4; ++i)
            {
                // Do a[i] = sum(matrix[i][j] * coor[j])
                a[i] = 0;
                for (int j = 0; j < 4; ++j)
                {
                    a[i] += matrix[i * 4 + j] * coor[j];
                }
            }
        }

        /// <summary>
        /// Set the data for the layer.
        /// </summary>
        /// <param name="data">An array of data points (in radius units). Use Chart.NoValue to indicate
        /// some angles do not have data points (noSection).</param>
        /// <param name="color">The color of the layer. If omitted, the next available color in
        /// the default palette will be used. For color specification, either use the standard
        /// RGB representation, or you may use Chart.dataColor to specify it.</param>
        /// <param name="name">The name of the layer, which will be the label used in the layer's
        /// entry in the legend. If omitted, this layer will not show in the legend.</param>
        public virtual void setData(double[] data, int color, string name)
        {
            this.values = ChartDirector.Internal.MathUtil.ReplaceNaN(ChartDirector.Internal.MathUtil.CloneArray(data), Chart.NoValue);
            this.fillColor = color;
            this.dataSetName = name;
        }

        /// <summary>
        /// Set the data for the layer.
        /// </summary>
        /// <param name="data">An array of data points (in radius units).</param>
        /// <param name="color">The color that the layer should be drawn with.  If omitted, the
        /// next available color in the default palette will be used. For color
        /// specification, either use the standard RGB representation, or you may use
        /// Chart.dataColor to specify it.</param>
        public virtual void setData(double[] data, int color)
        {
            setData(data, color, null);
        }

        /// <summary>
        /// Set the data for the layer.
        /// </summary>
        /// <param name="data">An array of data points (in radius units).</param>
        public virtual void setData(double[] data)
        {
            setData(data, unchecked((int)0xffffffff), null);
        }

        /// <summary>
        /// Set the angles for the data in the layer. This method is used if non-equal angle
        /// between adjacent data points is desired.
        /// </summary>
        /// <param name="angles">The angles for the data points.</param>
        public virtual void setAngles(double[] angles)
        {
            this.angles = ChartDirector.Internal.MathUtil.ReplaceNaN(ChartDirector.Internal.MathUtil.CloneArray(angles), Chart.NoValue);
        }

        /// <summary>
        /// Set the edge color for the symbols used to mark the data points.
        /// </summary>
        /// <param name="edgeColor">The color of the symbol's border.</param>
        public virtual void setBorderColor(int edgeColor)
        {
            this.borderColor = edgeColor;
        }

        /// <summary>
        /// Set the line width.
        /// </summary>
        /// <param name="w">The line width.</param>
        public virtual void setLineWidth(int w)
        {
            this.lineWidth = w;
        }

        /// <summary>
        /// Set the data symbol using an image file as the symbol.
        /// </summary>
        /// <param name="image">The file name of the image file used as symbol. The recommended image
        /// file formats are PNG, TIF, BMP and non-progressive JPEG.</param>
        public virtual void setDataSymbol(string image)
        {
            dataSymbol.SetImagePath(image);
        }

        /// <summary>
        /// Set the data symbol using an image file as the symbol.
        /// </summary>
        /// <param name="image">The file name of the image file used as symbol. The recommended image
        /// file formats are PNG, TIF, BMP and non-progressive JPEG.</param>
        public virtual void setDataSymbol2(string image)
        {
            setDataSymbol(image);
        }

        /// <summary>
        /// Set the data symbol using an image as the symbol.
        /// </summary>
        /// <param name="image">The image used as symbol.</param>
        public virtual void setDataSymbol(DrawArea image)
        {
            dataSymbol.SetSourceArea(image);
        }

        /// <summary>
        /// Set the data symbol using an image as the symbol.
        /// </summary>
        /// <param name="image">The image used as symbol.</param>
        public virtual void setDataSymbol3(DrawArea image)
        {
            setDataSymbol(image);
        }

        /// <summary>
        /// Set the builtin data symbol used for marking the data points.
        /// <para>Available symbols include: Chart.NoSymbol, Chart.SquareSymbol, Chart.DiamondSymbol
        /// Chart.TriangleSymbol, Chart.RightTriangleSymbol, Chart.LeftTriangleSymbol,
        /// Chart.InvertedTriangleSymbol, Chart.CircleSymbol, Chart.StarSymbol(ratio)</para>
        /// </summary>
        /// <param name="symbol">The builtin symbol used to mark the data points. This can also be a
        /// Chart.CircleShape(edgeRatio) or Chart.StarShape(pointRatio) object for circle and
        /// star shapes respectively.</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        /// <param name="fillColor">The fill color for the symbol.</param>
        /// <param name="edgeColor">The border color for the symbol.</param>
        /// <param name="edgeWidth">The border width for the symbol.</param>
        public virtual void setDataSymbol(int symbol, int size, int fillColor, int edgeColor, int edgeWidth)
        {
            dataSymbol.SetSymbol(symbol, size, fillColor, edgeColor, edgeWidth);
        }

        /// <summary>
        /// Set the builtin data symbol used for marking the data points.
        /// <para>Available symbols include: Chart.NoSymbol, Chart.SquareSymbol, Chart.DiamondSymbol
        /// Chart.TriangleSymbol, Chart.RightTriangleSymbol, Chart.LeftTriangleSymbol,
        /// Chart.InvertedTriangleSymbol, Chart.CircleSymbol, Chart.StarSymbol(ratio)</para>
        /// </summary>
        /// <param name="symbol">The builtin symbol used to mark the data points. This can also be a
        /// Chart.CircleShape(edgeRatio) or Chart.StarShape(pointRatio) object for circle and
        /// star shapes respectively.</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        /// <param name="fillColor">The fill color for the symbol.</param>
        /// <param name="edgeColor">The border color for the symbol.</param>
        public virtual void setDataSymbol(int symbol, int size, int fillColor, int edgeColor)
        {
            setDataSymbol(symbol, size, fillColor, edgeColor, 1);
        }

        /// <summary>
        /// Set the builtin data symbol used for marking the data points.
        /// <para>Available symbols include: Chart.NoSymbol, Chart.SquareSymbol, Chart.DiamondSymbol
        /// Chart.TriangleSymbol, Chart.RightTriangleSymbol, Chart.LeftTriangleSymbol,
        /// Chart.InvertedTriangleSymbol, Chart.CircleSymbol, Chart.StarSymbol(ratio)</para>
        /// </summary>
        /// <param name="symbol">The builtin symbol used to mark the data points. This can also be a
        /// Chart.CircleShape(edgeRatio) or Chart.StarShape(pointRatio) object for circle and
        /// star shapes respectively.</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        /// <param name="fillColor">The fill color for the symbol.</param>
        public virtual void setDataSymbol(int symbol, int size, int fillColor)
        {
            setDataSymbol(symbol, size, fillColor, -1, 1);
        }

        /// <summary>
        /// Set the builtin data symbol used for marking the data points.
        /// <para>Available symbols include: Chart.NoSymbol, Chart.SquareSymbol, Chart.DiamondSymbol
        /// Chart.TriangleSymbol, Chart.RightTriangleSymbol, Chart.LeftTriangleSymbol,
        /// Chart.InvertedTriangleSymbol, Chart.CircleSymbol, Chart.StarSymbol(ratio)</para>
        /// </summary>
        /// <param name="symbol">The builtin symbol used to mark the data points. This can also be a
        /// Chart.CircleShape(edgeRatio) or Chart.StarShape(pointRatio) object for circle and
        /// star shapes respectively.</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        public virtual void setDataSymbol(int symbol, int size)
        {
            setDataSymbol(symbol, size, -1, -1, 1);
        }

        /// <summary>
        /// Set the builtin data symbol used for marking the data points.
        /// <para>Available symbols include: Chart.NoSymbol, Chart.SquareSymbol, Chart.DiamondSymbol
        /// Chart.TriangleSymbol, Chart.RightTriangleSymbol, Chart.LeftTriangleSymbol,
        /// Chart.InvertedTriangleSymbol, Chart.CircleSymbol, Chart.StarSymbol(ratio)</para>
        /// </summary>
        /// <param name="symbol">The builtin symbol used to mark the data points. This can also be a
        /// Chart.CircleShape(edgeRatio) or Chart.StarShape(pointRatio) object for circle and
        /// star shapes respectively.</param>
        public virtual void setDataSymbol(int symbol)
        {
            setDataSymbol(symbol, 7, -1, -1, 1);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        /// <param name="fillColor">The fill color for the symbol.</param>
        /// <param name="edgeColor">The border color for the symbol.</param>
        public virtual void setDataSymbol(int[] polygon, int size, int fillColor, int edgeColor)
        {
            dataSymbol.SetPolygon(polygon, size, fillColor, edgeColor);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        /// <param name="fillColor">The fill color for the symbol.</param>
        public virtual void setDataSymbol(int[] polygon, int size, int fillColor)
        {
            setDataSymbol(polygon, size, fillColor, -1);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        public virtual void setDataSymbol(int[] polygon, int size)
        {
            setDataSymbol(polygon, size, -1, -1);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        public virtual void setDataSymbol(int[] polygon)
        {
            setDataSymbol(polygon, 11, -1, -1);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        /// <param name="fillColor">The fill color for the symbol.</param>
        /// <param name="edgeColor">The border color for the symbol.</param>
        public virtual void setDataSymbol4(int[] polygon, int size, int fillColor, int edgeColor)
        {
            setDataSymbol(polygon, size, fillColor, edgeColor);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        /// <param name="fillColor">The fill color for the symbol.</param>
        public virtual void setDataSymbol4(int[] polygon, int size, int fillColor)
        {
            setDataSymbol(polygon, size, fillColor, -1);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        /// <param name="size">The size of the symbol in pixels.</param>
        public virtual void setDataSymbol4(int[] polygon, int size)
        {
            setDataSymbol(polygon, size, -1, -1);
        }

        /// <summary>
        /// Set the data symbol for marking the data points using a polygon.
        /// </summary>
        /// <param name="polygon">The polygon to mark the data points specified as (x0, y0, x1, y1, x2,
        /// y2...).</param>
        public virtual void setDataSymbol4(int[] polygon)
        {
            setDataSymbol(polygon, 11, -1, -1);
        }

        /// <summary>
        /// Set the offset for the symbols used to mark the data points.
        /// </summary>
        /// <param name="xOffset">The x offset of the symbol in pixels.</param>
        /// <param name="yOffset">The y offset of the symbol in pixels.</param>
        public virtual void setSymbolOffset(int xOffset, int yOffset)
        {
            this.symbolOffsetX = xOffset;
            this.symbolOffsetY = yOffset;
        }

        /// <summary>
        /// Set the scale for the symbols used to mark the data points, so that the symbols vary
        /// between different sizes.
        /// </summary>
        /// <param name="zData">The scale data for the symbols.</param>
        /// <param name="scaleType">The type of scaling. If not specified, Chart.SameScale will be used.</param>
        public virtual void setSymbolScale(double[] zData, int scaleType)
        {
            scaleData = ChartDirector.Internal.MathUtil.CloneArray(zData);
            symbolScaleType = scaleType;
        }

        /// <summary>
        /// Set the scale for the symbols used to mark the data points, so that the symbols vary
        /// between different sizes.
        /// </summary>
        /// <param name="zData">The scale data for the symbols.</param>
        public virtual void setSymbolScale(double[] zData)
        {
            setSymbolScale(zData, 0);
        }

        //
        // ImageMap support.
        //

        /// <summary>
        /// Set the width of the hot spot region in pixels.
        /// </summary>
        /// <param name="width">The width of the hot spot region in pixels.</param>
        public virtual void setImageMapWidth(int width)
        {
            imageMapWidth = width;
        }

        /// <summary>
        /// Get the coordinates for the image map hot spot for a given data item.
        /// </summary>
        /// <param name="dataItem">The data item in which its coordinates is a desired</param>
        /// <param name="offsetX">The x offset to be added to the coordinates.</param>
        /// <param name="offsetY">The y offset to be added to the coordinates.</param>
        /// <returns>The area tag for the data item.</returns>
        public virtual string getImageCoor(int dataItem, int offsetX, int offsetY)
        {
            if ((angles != null) && (angles.Length > 0) && ((dataItem >= angles.Length) || (angles[dataItem] == 1.7e308)))
            {
                // additional data series without x-axis values - not used for layout
                return null;
            }

            double angle = dataItem;
            if ((angles != null) && (angles.Length > dataItem))
            {
                angle = angles[dataItem];
            }

            // Reject invalid data - ie. where the data or x-coordinate is invalid
            if ((values == null) || (dataItem >= values.Length) || (values[dataItem] == 1.7e308))
            {
                return null;
            }

            // Get x and y pixel width
            PolarLayer.SymbolSize dim = getSymbolDimension(dataItem);
            int w = dim.Width;
            int h = dim.Height;
            if ((w != 0) && (h != 0))
            {
                offsetX += symbolOffsetX;
                offsetY += symbolOffsetY;
            }

            if (w == 0)
            {
                w = imageMapWidth;
            }
            if (h == 0)
            {
                h = imageMapWidth;
            }

            int[] points = {-w / 2, -h / 2, (w + 1) / 2, (h + 1) / 2};
            return ChartDirector.Internal.ImageMapUtil.a(points, PolarChart.getXCoor(values[dataItem], angle) + offsetX, PolarChart.getYCoor(values[dataItem], angle) + offsetY);
        }

        /// <summary>
        /// Get the coordinates for the image map hot spot for a given data item.
        /// </summary>
        /// <param name="dataItem">The data item in which its coordinates is a desired.</param>
        /// <returns>The area tag for the data item.</returns>
        public virtual string getImageCoor(int dataItem)
        {
            return getImageCoor(dataItem, 0, 0);
        }

        /// <summary>
        /// Set the image map link to use when a hot spot on the layer is clicked.
        /// </summary>
        /// <param name="url">The URL to go to if a data point in the layer is clicked. If a relative
        /// URL is given, the URL will actually be assembled from two parts - \the base URL
        /// defined by ImageMap.URL in the Chart class, and the relative URL.</param>
        /// <param name="queryString">The query string to be included in the URL if a data point in the
        /// layer is clicked.</param>
        /// <param name="extraAttr">The extra HTML attribute for the href anchor tag in the layer. Set to
        /// '*' to put all extra HTML attributes set for the chart (ie. attributes defined
        /// by ImageMap.ExtraAttr in the Chart class and dataSet.ExtraAttr in the data set)
        /// to the anchor tag.</param>
        public virtual void setHTMLImageMap(string url, string queryString, string extraAttr)
        {
            this.imageMapUrl = url;
            this.imageMapQueryString = queryString;
            this.imageMapExtraAttr = extraAttr;
        }
        /// <summary>
        /// Set the image map link to use when a hot spot on the layer is clicked.
        /// </summary>
        /// <param name="url">The URL to go to if a data point in the layer is clicked. If a relative
        /// URL is given, the URL will actually be assembled from two parts - \the base URL
        /// defined by ImageMap.URL in the Chart class, and the relative URL.</param>
        /// <param name="queryString">The query string to be included in the URL if a data point in the
        /// layer is clicked.</param>
        public virtual void setHTMLImageMap(string url, string queryString)
        {
            setHTMLImageMap(url, queryString, null);
        }

        /// <summary>
        /// Set the image map link to use when a hot spot on the layer is clicked.
        /// </summary>
        /// <param name="url">The URL to go to if a data point in the layer is clicked. If a relative
        /// URL is given, the URL will actually be assembled from two parts - \the base URL
        /// defined by ImageMap.URL in the Chart class, and the relative URL.</param>
        public virtual void setHTMLImageMap(string url)
        {
            setHTMLImageMap(url, null, null);
        }

        /// <summary>
        /// Query the HTML for creating an image map for this layer.
        /// </summary>
        /// <param name="url">The URL to go to if a data point in the layer is clicked.</param>
        /// <param name="queryFormat">The query string format.</param>
        /// <param name="extraAttr">The extra HTML attribute for the href anchor tag in the layer.</param>
        /// <param name="offsetX">The x offset to be added to the coordinates.</param>
        /// <param name="offsetY">The y offset to be added to the coordinates.</param>
        /// <returns>The image map HTML for this layer.</returns>
        public virtual string getHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
        {
            if ((values == null) || (values.Length == 0))
            {
                return null;
            }

            url = ChartDirector.Internal.ImageMapUtil.ValueOrDefault(this.imageMapUrl, url);
            if ((url != null) && (url.Equals("{disable}")))
            {
                return null;
            }

            queryFormat = ChartDirector.Internal.ImageMapUtil.ValueOrDefault(this.imageMapQueryString, queryFormat);
            queryFormat = ChartDirector.Internal.ImageMapUtil.ValueOrDefault(queryFormat, getDefaultQueryString());
            extraAttr = ChartDirector.Internal.ImageMapUtil.ValueOrDefault(this.imageMapExtraAttr, extraAttr);
            url = ChartDirector.Internal.ImageMapUtil.a(url, "{none}", "");
            queryFormat = ChartDirector.Internal.ImageMapUtil.a(queryFormat, "{none}", "");
            extraAttr = ChartDirector.Internal.ImageMapUtil.a(extraAttr, "{none}", "");

            url = ChartDirector.Internal.ImageMapUtil.AppendQuery(url, queryFormat);
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            for (int i = 0; i < values.Length; ++i)
            {
                string area = getImageCoor(i, offsetX, offsetY);
                if (area != null)
                {
                    ChartDirector.Internal.ImageMapUtil.a(buffer, area, formatAttr(i, url, 2), formatAttr(i, extraAttr, 1));
                }
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Query the HTML for creating an image map for this layer.
        /// </summary>
        /// <param name="url">The URL to go to if a data point in the layer is clicked.</param>
        /// <param name="queryFormat">The query string format.</param>
        /// <param name="extraAttr">The extra HTML attribute for the href anchor tag in the layer.</param>
        /// <returns>The image map HTML for this layer.</returns>
        public virtual string getHTMLImageMap(string url, string queryFormat, string extraAttr)
        {
            return getHTMLImageMap(url, queryFormat, extraAttr, 0, 0);
        }

        /// <summary>
        /// Query the HTML for creating an image map for this layer.
        /// </summary>
        /// <param name="url">The URL to go to if a data point in the layer is clicked.</param>
        /// <param name="queryFormat">The query string format.</param>
        /// <returns>The image map HTML for this layer.</returns>
        public virtual string getHTMLImageMap(string url, string queryFormat)
        {
            return getHTMLImageMap(url, queryFormat, null, 0, 0);
        }

        /// <summary>
        /// Query the HTML for creating an image map for this layer.
        /// </summary>
        /// <param name="url">The URL to go to if a data point in the layer is clicked.</param>
        /// <returns>The image map HTML for this layer.</returns>
        public virtual string getHTMLImageMap(string url)
        {
            return getHTMLImageMap(url, null, null, 0, 0);
        }

        //
        // Data label support.
        //

        /// <summary>
        /// Set the format to use for showing data label on each data point.
        /// </summary>
        /// <param name="formatString">The format to use.</param>
        public virtual void setDataLabelFormat(string formatString)
        {
            this.dataLabelStyle.Text = formatString;
            if (this.dataLabelStyle.TextColor == unchecked((int)0xff000000))
            {
                this.dataLabelStyle.TextColor = unchecked((int)0xffff0002);
            }
        }


        /// <summary>
        /// Set the font and color for drawing the data labels.
        /// </summary>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <param name="fontSize">The font size in pixels.</param>
        /// <param name="fontColor">The font color.</param>
        /// <param name="fontAngle">The rotation angle to rotate the font. 0 is horizontal,
        /// 90 is rotated 90 degrees counter-clockwise.</param>
        /// <returns>The TextBox object that actually draw the labels.</returns>
        public virtual TextBox setDataLabelStyle(string font, double fontSize, int fontColor, double fontAngle)
        {
            this.dataLabelStyle.FontName = font;
            this.dataLabelStyle.FontHeight = fontSize;
            this.dataLabelStyle.FontWidth = 0;
            this.dataLabelStyle.TextColor = fontColor;
            this.dataLabelStyle.TextAngle = fontAngle;
            return this.dataLabelStyle;
        }

        /// <summary>
        /// Set the font and color for drawing the data labels.
        /// </summary>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <param name="fontSize">The font size in pixels.</param>
        /// <param name="fontColor">The font color.</param>
        /// <returns>The TextBox object that actually draw the labels.</returns>
        public virtual TextBox setDataLabelStyle(string font, double fontSize, int fontColor)
        {
            return setDataLabelStyle(font, fontSize, fontColor, 0);
        }

        /// <summary>
        /// Set the font and color for drawing the data labels.
        /// </summary>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <param name="fontSize">The font size in pixels.</param>
        /// <returns>The TextBox object that actually draw the labels.</returns>
        public virtual TextBox setDataLabelStyle(string font, double fontSize)
        {
            return setDataLabelStyle(font, fontSize, unchecked((int)0xffff0002), 0);
        }

        /// <summary>
        /// Set the font and color for drawing the data labels.
        /// </summary>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <returns>The TextBox object that actually draw the labels.</returns>
        public virtual TextBox setDataLabelStyle(string font)
        {
            return setDataLabelStyle(font, 8, unchecked((int)0xffff0002), 0);
        }

        /// <summary>
        /// Set the font and color for drawing the data labels.
        /// </summary>
        /// <returns>The TextBox object that actually draw the labels.</returns>
        public virtual TextBox setDataLabelStyle()
        {
            return setDataLabelStyle(null, 8, unchecked((int)0xffff0002), 0);
        }

        /// <summary>
        /// Customize the data label position and appearance for a certain layer.
        /// </summary>
        /// <param name="i">The data item.</param>
        /// <param name="label">The text to such to be the data label.</param>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <param name="fontSize">The font size in pixels.</param>
        /// <param name="fontColor">The font color.</param>
        /// <param name="fontAngle">The rotation angle to rotate the font. 0 is horizontal,
        /// 90 is rotated 90 degrees counter-clockwise.</param>
        /// <returns>A TextBox object for specifying the actual text box used to draw the label at
        /// the specified position.</returns>
        public virtual TextBox addCustomDataLabel(int i, string label, string font, double fontSize, int fontColor, double fontAngle)
        {
            TextBoxImpl t = new TextBoxImpl();
            this.customDataLabels[i] = t;
            t.setText(label);
            t.setFontStyle(font);
            t.setFontSize(fontSize);
            t.setFontColor(fontColor);
            t.setFontAngle(fontAngle);
            t.setAlignment(2);
            return t;
        }

        /// <summary>
        /// Customize the data label position and appearance for a certain layer.
        /// </summary>
        /// <param name="i">The data item.</param>
        /// <param name="label">The text to such to be the data label.</param>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <param name="fontSize">The font size in pixels.</param>
        /// <param name="fontColor">The font color.</param>
        /// <returns>A TextBox object for specifying the actual text box used to draw the label at
        /// the specified position.</returns>
        public virtual TextBox addCustomDataLabel(int i, string label, string font, double fontSize, int fontColor)
        {
            return addCustomDataLabel(i, label, font, fontSize, fontColor, 0);
        }

        /// <summary>
        /// Customize the data label position and appearance for a certain layer.
        /// </summary>
        /// <param name="i">The data item.</param>
        /// <param name="label">The text to such to be the data label.</param>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <param name="fontSize">The font size in pixels.</param>
        /// <returns>A TextBox object for specifying the actual text box used to draw the label at
        /// the specified position.</returns>
        public virtual TextBox addCustomDataLabel(int i, string label, string font, double fontSize)
        {
            return addCustomDataLabel(i, label, font, fontSize, unchecked((int)0xffff0002), 0);
        }

        /// <summary>
        /// Customize the data label position and appearance for a certain layer.
        /// </summary>
        /// <param name="i">The data item.</param>
        /// <param name="label">The text to such to be the data label.</param>
        /// <param name="font">The font to draw the data labels. This will normally be a filename of
        /// a TrueType font file. If a relative path is given to a TrueType font (ie. just the
        /// file name alone), then the TrueType font file must be in the same directory as the
        /// chart script file.\n
        /// For platforms with a limited number of basic tru fonts, the font parameter can also
        /// be one of the following "standard" fonts: 'normal', 'vera', 'verab', 'verai',
        /// 'verabi', 'arial', 'arialbd', 'arialit', 'arialbi', 'timesnr', 'timesbd', 'timesi',
        /// 'timesbi', 'cour', 'courbd', 'couri', 'courbi', 'dim', 'bold', 'boldt'.</param>
        /// <returns>A TextBox object for specifying the actual text box used to draw the label at
        /// the specified position.</returns>
        public virtual TextBox addCustomDataLabel(int i, string label, string font)
        {
            return addCustomDataLabel(i, label, font, 8, unchecked((int)0xffff0002), 0);
        }

        /// <summary>
        /// Customize the data label position and appearance for a certain layer.
        /// </summary>
        /// <param name="i">The data item.</param>
        /// <param name="label">The text to such to be the data label.</param>
        /// <returns>A TextBox object for specifying the actual text box used to draw the label at
        /// the specified position.</returns>
        public virtual TextBox addCustomDataLabel(int i, string label)
        {
            return addCustomDataLabel(i, label, null, 8, unchecked((int)0xffff0002), 0);
        }

        /// <summary>
        /// Get the default query string for use with getHTMLImageMap. This method is only
        /// internally used by Layer.
        /// </summary>
        /// <returns>The default query string.</returns>
        internal virtual string getDefaultQueryString()
        {
            return "x={x}&label={label}&name={name}&value={value}";
        }

        /// <summary>
        /// Get the default data label format string. This method is only internally used by
        /// Layer.
        /// </summary>
        /// <returns>The default data label format string.</returns>
        internal virtual string getDefaultDataLabel()
        {
            return "{value}";
        }

        /// <summary>
        /// Perform formatting of a dataset text string by replacing all parameters of the form
        /// "{param}" with the actual parameter values. Parameters not handled here are passed
        /// on to the chart. This method is internally called by formatLabel.
        /// </summary>
        /// <param name="p">A TemplateParser object that is parsing the text string.</param>
        /// <param name="i">The data item number.</param>
        /// <param name="attr">The attribite under parse.</param>
        internal virtual void formatAttr(ChartDirector.Internal.TemplateParser p, int i, string attr)
        {
            if (attr == null)
            {
                return;
            }

            int parentValue = ChartDirector.Internal.ImageMapUtil.a(attr, "value");
            // Is it data field?
            if (parentValue >= -1)
            {
                // {value}
                double value = 1.7e308;
                if (parentValue >= 0)
                {
                    // {value/n}
                    if ((values != null) && (values.Length > parentValue))
                    {
                        value = values[parentValue];
                    }
                }
                else if ((i >= 0) && (values != null) && (i < values.Length))
                {
                    value = values[i];
                }
                p.ReplaceCurrentTag(valueFormatter.Format(p.GetValue(), value));
                return;
            }

            if (attr.Equals("dataSetName") || attr.Equals("name"))
            {
                // {dataSetName}
                p.ReplaceCurrentTag(dataSetName);
                return;
            }

            if (i >= 0)
            {
                if (attr.Equals("radius"))
                {
                    // {radius}
                    double r = 1.7e308;
                    if ((values != null) && (values.Length > i))
                    {
                        r = values[i];
                    }
                    p.ReplaceCurrentTag(valueFormatter.Format(p.GetValue(), r));
                    return;
                }
                else if (attr.Equals("x") || attr.Equals("angle"))
                {
                    // {x} | {angle}
                    double angle = i;
                    if ((angles != null) && (angles.Length != 0))
                    {
                        if (i >= angles.Length)
                        {
                            angle = 1.7e308;
                        }
                        else
                        {
                            angle = angles[i];
                        }
                    }
                    p.ReplaceCurrentTag(valueFormatter.Format(p.GetValue(), angle));
                    return;
                }
                else if (attr.Equals("dataItem") || attr.Equals("i"))
                {
                    // {i}
                    p.ReplaceCurrentTag(valueFormatter.Format(p.GetValue(), i));
                    return;
                }
                else if (attr.Equals("xLabel") || attr.Equals("label"))
                {
                    // {label}
                    double angle = i;
                    if ((angles != null) && (angles.Length != 0))
                    {
                        if (i >= angles.Length)
                        {
                            angle = 1.7e308;
                        }
                        else
                        {
                            angle = angles[i];
                        }
                    }
                    p.ReplaceCurrentTag(PolarChart.angularAxis().getTickLabel(angle));
                    return;
                }
                else if (attr.Equals("z"))
                {
                    // {z}
                    double z = 0;
                    if ((scaleData != null) && (i < scaleData.Length))
                    {
                        z = scaleData[i];
                    }
                    p.ReplaceCurrentTag(valueFormatter.Format(p.GetValue(), z));
                }
            }

            PolarChart.formatExtraField(p, valueFormatter, this, i, attr);
        }

        internal virtual int getLegendZ()
        {
            return (layerId + 1) * 10000;
        }

        internal virtual void layoutLegend()
        {
            // Derive the border color from the fill color if none was given
            if (borderColor == unchecked((int)0xffffffff))
            {
                borderColor = Canvas.halfColor(fillColor);
            }

            dataSymbol.Prepare(Canvas);

            // Add itself to legend if the layer has a name
            if ((PolarChart.getLegend() != null) && (dataSetName != null) && (dataSetName.Length > 0))
            {
                PolarChart.getLegend().AddEntry(getLegendZ(), new LegendLabelFormatter(this), fillColor, lineWidth, dataSymbol.GetArea());
            }
        }

        internal class LegendLabelFormatter : ChartDirector.Internal.TextSource
        {
            private PolarLayer layer;

            internal LegendLabelFormatter(PolarLayer owner)
            {
                layer = owner;
            }

            internal override string ResolveText(string format, int flags)
            {
                return layer.formatLabel(new ChartDirector.Internal.TemplateParser(format, flags), -1);
            }
        }

        /// <summary>
        /// Do chart layout and assign coordinates to valid data points.
        /// </summary>
        internal virtual void layoutChart()
        {
            // Resolve the colors of the data symbol
            dataSymbol.ResolveColors(Canvas, fillColor, borderColor);

            // The number of usable points is limited by the angles if they are given
            int dataLength = values != null ? values.Length : 0;
            if ((angles != null) && (angles.Length != 0))
            {
                dataLength = Math.Min(dataLength, angles.Length);
            }

            xCoords = new double[dataLength];
            yCoords = new double[dataLength];
            sourceIndexes = new int[dataLength];
            pointCount = 0;
            for (int i = 0; i < dataLength; ++i)
            {
                double angle = i;
                if ((angles != null) && (angles.Length > i))
                {
                    angle = angles[i];
                }

                if ((angle != 1.7e308) && (values[i] != 1.7e308))
                {
                    // set valid coor on continuous data
                    xCoords[pointCount] = PolarChart.getExactXCoor(values[i], angle);
                    yCoords[pointCount] = PolarChart.getExactYCoor(values[i], angle);
                    sourceIndexes[pointCount] = i;
                    ++pointCount;
                }
            }
        }

        /// <summary>
        /// Paint the layer onto its DrawArea.
        /// </summary>
        internal virtual void paint()
        {
            if ((values == null) || (values.Length == 0))
            {
                return;
            }

            Canvas.setColorTable(new int[]{fillColor}, unchecked((int)0xffff0007));
            onPaint();
            drawLabels();
        }

        internal virtual double getMaxR()
        {
            double ret = 0;
            if (values == null)
            {
                return ret;
            }
            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i] != 1.7e308)
                {
                    ret = Math.Max(ret, Math.Abs(values[i]));
                }
            }
            return ret;
        }

        internal virtual double getMinR()
        {
            double ret = 1e304;
            if (values == null)
            {
                return ret;
            }
            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i] != 1.7e308)
                {
                    ret = Math.Min(ret, Math.Abs(values[i]));
                }
            }
            return ret;
        }
    }
}
