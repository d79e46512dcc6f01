using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// 极坐标图
    /// </summary>
    public class PolarChart : BaseChart
    {
        private int m_edgeWidth;
        private AngularAxis m_angularAxis;
        private RadialAxis m_radialAxis;
        private int m_centerX = 150;
        private int m_centerY = 100;
        private int m_radius = 70;
        private int m_plotAreaEdgeColor = unchecked((int)0xff000000);
        private int m_plotAreaBgColor = unchecked((int)0xff000000);
        private int m_plotAreaBgColor2 = unchecked((int)0xffffffff);
        private bool m_altBgRings = true;
        private int m_rGridColor = Int32.MinValue;
        private int m_rGridWidth = 1;
        private int m_aGridColor = Int32.MinValue;
        private int m_aGridWidth = 1;
        private bool m_polygonGrid = true;
        private bool m_gridOnTop = true;
        private List<PolarLayer> m_layers = new List<PolarLayer>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="bgColor">背景色</param>
        /// <param name="edgeColor">边框色</param>
        /// <param name="raisedEffect">峭边效果</param>
        public PolarChart(int width, int height, int bgColor, int edgeColor, int raisedEffect)
        {
            m_angularAxis = new AngularAxis(this, drawArea, numberFormat);
            m_radialAxis = new RadialAxis(this, drawArea, numberFormat);
            setSize(width, height);
            setBackground(bgColor, edgeColor, raisedEffect);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="bgColor">背景色</param>
        /// <param name="edgeColor">边框色</param>
        public PolarChart(int width, int height, int bgColor, int edgeColor)
            : this(width, height, bgColor, edgeColor, 0)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="bgColor">背景色</param>
        public PolarChart(int width, int height, int bgColor) : this(width, height, bgColor, unchecked((int)0xff000000), 0)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        public PolarChart(int width, int height) : this(width, height, unchecked((int)0xffff0000), unchecked((int)0xff000000), 0)
        {
        }

        //
        // Set the plot area
        //
        public virtual void setPlotArea(int x, int y, int r, int bgColor, int edgeColor, int edgeWidth)
        {
            m_centerX = x;
            m_centerY = y;
            m_radius = Math.Max(1, r);
            m_plotAreaBgColor = bgColor;
            m_plotAreaEdgeColor = edgeColor;
            m_edgeWidth = edgeWidth;
        }

        //
        // Set the plot area
        //
        public virtual void setPlotArea(int x, int y, int r, int bgColor, int edgeColor)
        {
            setPlotArea(x, y, r, bgColor, edgeColor, 1);
        }

        //
        // Set the plot area
        //
        public virtual void setPlotArea(int x, int y, int r, int bgColor)
        {
            setPlotArea(x, y, r, bgColor, unchecked((int)0xff000000), 1);
        }

        //
        // Set the plot area
        //
        public virtual void setPlotArea(int x, int y, int r)
        {
            setPlotArea(x, y, r, unchecked((int)0xff000000), unchecked((int)0xff000000), 1);
        }

        //
        // Set the Plot Area Background color
        //
        public virtual void setPlotAreaBg(int bgColor1, int bgColor2, bool altRings)
        {
            m_plotAreaBgColor = bgColor1;
            m_plotAreaBgColor2 = bgColor2;
            m_altBgRings = altRings;
        }

        //
        // Set the Plot Area Background color
        //
        public virtual void setPlotAreaBg(int bgColor1, int bgColor2)
        {
            setPlotAreaBg(bgColor1, bgColor2, true);
        }

        //
        // Set the Plot Area Background color
        //
        public virtual void setPlotAreaBg(int bgColor1)
        {
            setPlotAreaBg(bgColor1, unchecked((int)0xffffffff), true);
        }

        //
        // Set the grid color
        //
        public virtual void setGridColor(int rGridColor, int rGridWidth, int aGridColor, int aGridWidth)
        {
            m_rGridColor = rGridColor;
            m_rGridWidth = rGridWidth;
            m_aGridColor = aGridColor;
            m_aGridWidth = aGridWidth;
        }

        //
        // Set the grid color
        //
        public virtual void setGridColor(int rGridColor, int rGridWidth, int aGridColor)
        {
            setGridColor(rGridColor, rGridWidth, aGridColor, 1);
        }

        //
        // Set the Grid Color
        //
        public virtual void setGridColor(int rGridColor, int rGridWidth)
        {
            setGridColor(rGridColor, rGridWidth, Int32.MinValue, 1);
        }

        //
        // Set the Grid Color
        //
        public virtual void setGridColor(int rGridColor)
        {
            setGridColor(rGridColor, 1, Int32.MinValue, 1);
        }

        //
        // Set the grid color
        //
        public virtual void setGridColor()
        {
            setGridColor(Int32.MinValue, 1, Int32.MinValue, 1);
        }

        //
        // Set the grid style (polygon or circular)
        //
        public virtual void setGridStyle(bool polygonGrid, bool gridOnTop)
        {
            m_polygonGrid = polygonGrid;
            m_gridOnTop = gridOnTop;
        }

        //
        // Set the grid style (polygon or circular)
        //
        public virtual void setGridStyle(bool polygonGrid)
        {
            setGridStyle(polygonGrid, true);
        }

        //
        // Set the start angle of the axis.
        //
        /// <summary>
        /// 设置刻度角度。
        /// </summary>
        /// <param name="startAngle"></param>
        /// <param name="clockwise"></param>
        public virtual void setStartAngle(double startAngle, bool clockwise)
        {
            m_radialAxis.SetTickPosition(startAngle);
            m_angularAxis.setAngle(startAngle);
            m_angularAxis.setReverse(!clockwise);
        }

        //
        // Set the start angle of the axis.
        //
        public virtual void setStartAngle(double startAngle)
        {
            setStartAngle(startAngle, true);
        }

        //
        // Get the angular axis of the chart
        //
        /// <summary>
        /// 取得周围坐标轴对象。
        /// </summary>
        /// <returns>
        /// 周围坐标轴对象。
        /// </returns>
        public virtual AngularAxis angularAxis()
        {
            return m_angularAxis;
        }

        //
        // Get the radial axis of the chart
        //
        /// <summary>
        /// 取得中心坐标轴对象。
        /// </summary>
        /// <returns>
        /// 中心坐标轴对象。
        /// </returns>
        public virtual RadialAxis radialAxis()
        {
            return m_radialAxis;
        }

        //
        // Get the image coordinate of a point given by a radius and an angle.
        //
        public virtual int getXCoor(double r, double a)
        {
            return (int)MathUtil.trunc(getExactXCoor(r, a));
        }

        //
        // Get the image coordinate of a point given by a radius and an angle.
        //
        public virtual int getYCoor(double r, double a)
        {
            return (int)MathUtil.trunc(getExactYCoor(r, a));
        }

        internal virtual double getExactXCoor(double r, double a)
        {
            return m_centerX + m_radialAxis.ToCoordinate(r) * Math.Sin(MathUtil.toRadians(m_angularAxis.valueToAngle(a)));
        }

        internal virtual double getExactYCoor(double r, double a)
        {
            return m_centerY - m_radialAxis.ToCoordinate(r) * Math.Cos(MathUtil.toRadians(m_angularAxis.valueToAngle(a)));
        }

        internal virtual int getCenterX()
        {
            return m_centerX;
        }

        internal virtual int getCenterY()
        {
            return m_centerY;
        }

        internal virtual int getRadius()
        {
            return m_radius;
        }

        internal virtual void formatExtraField(TemplateParser p, NumberFormatter f, PolarLayer layer, int i, string attr)
        {
            int layerIndex = 0;
            while (layerIndex < m_layers.Count && m_layers[layerIndex] != layer)
            {
                ++layerIndex;
            }
            formatCustomAttr(p, f, layerIndex, i, attr);
        }

        //
        // Add an area layer to the chart.
        //
        // @param data the data points of the layer
        // @param color the color of the layer
        // @param name the data set name of the layer
        //
        // @return an PolarAreaLayer object representing the newly created layer.
        //
        /// <summary>
        /// 增加区域图层。
        /// </summary>
        /// <param name="data">数据。</param>
        /// <param name="color">颜色。</param>
        /// <param name="name">数据集的名称。</param>
        /// <returns>一个 区域图层 对象。</returns>
        public virtual PolarAreaLayer addAreaLayer(double[] data, int color, string name)
        {
            PolarAreaLayer layer = new PolarAreaLayer();
            addLayer(layer, data, color, name);
            return layer;
        }

        //
        // Add an area layer to the chart.
        //
        public virtual PolarAreaLayer addAreaLayer(double[] data, int color)
        {
            return addAreaLayer(data, color, null);
        }

        //
        // Add an area layer to the chart.
        //
        public virtual PolarAreaLayer addAreaLayer(double[] data)
        {
            return addAreaLayer(data, unchecked((int)0xffffffff), null);
        }

        //
        // Add a line layer to the chart.
        //
        // @param data the data points of the layer
        // @param color the color of the layer
        // @param name the data set name of the layer
        //
        // @return an PolarLineLayer object representing the newly created layer.
        //
        /// <summary>
        /// 增加线条图层。
        /// </summary>
        /// <param name="data">数据。</param>
        /// <param name="color">颜色。</param>
        /// <param name="name">数据集名称。</param>
        /// <returns>一个 线条图层 对象。</returns>
        public virtual PolarLineLayer addLineLayer(double[] data, int color, string name)
        {
            PolarLineLayer layer = new PolarLineLayer();
            addLayer(layer, data, color, name);
            return layer;
        }

        //
        // Add a line layer to the chart.
        //
        public virtual PolarLineLayer addLineLayer(double[] data, int color)
        {
            return addLineLayer(data, color, null);
        }

        //
        // Add a line layer to the chart.
        //
        public virtual PolarLineLayer addLineLayer(double[] data)
        {
            return addLineLayer(data, unchecked((int)0xffffffff), null);
        }

        //
        // Add a spline line layer to the chart.
        //
        /// <summary>
        /// 增加样条线条图层。
        /// </summary>
        /// <param name="data">数据。</param>
        /// <param name="color">颜色。</param>
        /// <param name="name">数据集名称。</param>
        /// <returns>一个 样条线条图层 对象。</returns>
        public virtual PolarSplineLineLayer addSplineLineLayer(double[] data, int color, string name)
        {
            PolarSplineLineLayer layer = new PolarSplineLineLayer();
            addLayer(layer, data, color, name);
            return layer;
        }

        //
        // Add a spline line layer to the chart.
        //
        public virtual PolarSplineLineLayer addSplineLineLayer(double[] data, int color)
        {
            return addSplineLineLayer(data, color, null);
        }

        //
        // Add a spline line layer to the chart.
        //
        public virtual PolarSplineLineLayer addSplineLineLayer(double[] data)
        {
            return addSplineLineLayer(data, unchecked((int)0xffffffff), null);
        }

        //
        // Add a spline area layer to the chart.
        //
        /// <summary>
        /// 增加样条区域图层
        /// </summary>
        /// <param name="data">数据。</param>
        /// <param name="color">颜色。</param>
        /// <param name="name">数据集名称。</param>
        /// <returns>一个 样条区域图层 对象。</returns>
        public virtual PolarSplineAreaLayer addSplineAreaLayer(double[] data, int color, string name)
        {
            PolarSplineAreaLayer layer = new PolarSplineAreaLayer();
            addLayer(layer, data, color, name);
            return layer;
        }

        //
        // Add a spline area layer to the chart.
        //
        public virtual PolarSplineAreaLayer addSplineAreaLayer(double[] data, int color)
        {
            return addSplineAreaLayer(data, color, null);
        }

        //
        // Add a spline area layer to the chart.
        //
        public virtual PolarSplineAreaLayer addSplineAreaLayer(double[] data)
        {
            return addSplineAreaLayer(data, unchecked((int)0xffffffff), null);
        }

        //
        // Add a vector layer to the chart.
        //
        // @param rData the array of radial coorinates. Can be NULL if there are only
        // one vector.
        // @param aData the array of angular coordinates. Can u NULL to use a
        // zero-based index.
        // @param lengths the variable vector length array.
        // @param directions the variable vector direction array.
        // @param lengthScale the vector length for a vector length of 1.
        // @param color the color of the layer
        // @param name the data set name of the layer
        //
        // @return an PolarVectorLayer object representing the newly created layer.
        //
        /// <summary>
        /// 增加向量图层。
        /// </summary>
        /// <param name="rData">半径数据。</param>
        /// <param name="aData">角度数据。</param>
        /// <param name="lengths">长度数据。</param>
        /// <param name="directions">方向数据。</param>
        /// <param name="lengthScale">常量长度。经过换算后的长度。</param>
        /// <param name="color">颜色。</param>
        /// <param name="name">数据集名称。</param>
        /// <returns>一个 向量图层 对象。</returns>
        public virtual PolarVectorLayer addVectorLayer(double[] rData, double[] aData, double[] lengths, double[] directions, int lengthScale, int color, string name)
        {
            PolarVectorLayer layer = new PolarVectorLayer();
            addLayer(layer, rData, color, name);
            if ((aData != null) && (aData.Length > 0))
            {
                layer.setAngles(aData);
            }
            layer.setVector(lengths, directions, lengthScale);
            return layer;
        }

        //
        // Add a vector layer to the chart.
        //
        public virtual PolarVectorLayer addVectorLayer(double[] xData, double[] yData, double[] lengths, double[] directions, int lengthScale, int color)
        {
            return addVectorLayer(xData, yData, lengths, directions, lengthScale, color, null);
        }

        //
        // Add a vector layer to the chart.
        //
        public virtual PolarVectorLayer addVectorLayer(double[] xData, double[] yData, double[] lengths, double[] directions, int lengthScale)
        {
            return addVectorLayer(xData, yData, lengths, directions, lengthScale, unchecked((int)0xffffffff), null);
        }

        //
        // Add a vector layer to the chart.
        //
        public virtual PolarVectorLayer addVectorLayer(double[] xData, double[] yData, double[] lengths, double[] directions)
        {
            return addVectorLayer(xData, yData, lengths, directions, 0, unchecked((int)0xffffffff), null);
        }

        //
        // Add a layer to the chart
        //
        private void addLayer(PolarLayer layer, double[] data, int color, string name)
        {
            if (color == -1)
            {
                color = autoColor();
            }

            layer.setData(data, color, name);
            layer.init(m_layers.Count, this, drawArea, numberFormat);
            m_layers.Add(layer);
        }

        internal override void onLayoutLegend()
        {
            for (int i = 0; i < m_layers.Count; ++i)
            {
                (m_layers[i]).layoutLegend();
            }
        }

        internal override void onLayoutChart()
        {
            //
            // Store the RadialAxis structure
            //
            m_radialAxis.SetLayoutBoxDefault(m_centerX, m_centerY);
            m_radialAxis.SetAlignmentCode(5);
            m_radialAxis.setLength(m_radius);
            //
            // Store the data range of the RadialAxis
            //
            double minR = 1E+304;
            double maxR = 0;
            for (int i = 0; i < m_layers.Count; ++i)
            {
                PolarLayer layer = m_layers[i];
                minR = Math.Min(minR, layer.getMinR());
                maxR = Math.Max(maxR, layer.getMaxR());
            }
            m_radialAxis.RefreshLabels(minR, maxR);

            //
            // Give each layer the chance to layout the objects before the axis are
            // completed
            //
            for (int i = 0; i < m_layers.Count; ++i)
            {
                (m_layers[i]).layoutChart();
            }
        }

        internal override void onPaint()
        {
            double[] angularTicks = m_angularAxis.getTicks(false, false);
            if (angularTicks != null)
            {
                angularTicks = MathUtil.CloneArray<double>(angularTicks);
                for (int i = 0; i < angularTicks.Length; ++i)
                {
                    angularTicks[i] = m_angularAxis.valueToAngle(angularTicks[i]);
                }
            }

            drawPlotarea(angularTicks);

            //
            // Draw the layers
            //
            for (int i = 0; i < m_layers.Count; ++i)
            {
                (m_layers[i]).paint();
            }

            drawGrid(angularTicks);
        }

        internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
        {
            if (m_layers.Count == 0)
            {
                return null;
            }
            if (m_layers.Count == 1)
            {
                return (m_layers[0]).getHTMLImageMap(url, queryFormat, extraAttr, offsetX, offsetY);
            }

            StringBuilder area0 = new StringBuilder();
            for (int i = 0; i < m_layers.Count; ++i)
            {
                string area = (m_layers[i]).getHTMLImageMap(url, queryFormat, extraAttr, offsetX, offsetY);
                if (area != null)
                {
                    area0.Append(area);
                }
            }
            return area0.ToString();
        }

        //
        // Draw the plot area
        private void drawPlotarea(double[] angularTicks)
        {
            //
            // Will use polygon grid
            //
            bool usePolygonGrid = m_polygonGrid && (MathUtil.ArrayLength(angularTicks) >= 3);

            //
            // The actual grid to use
            //
            double[] usedGrid = usePolygonGrid ? angularTicks : null;

            //
            // Draw the back end of the grid
            //
            if ((m_plotAreaBgColor2 == unchecked((int)0xffffffff)) || (m_plotAreaBgColor == m_plotAreaBgColor2))
            {
                RadialAxis.plotGrid(drawArea, m_centerX, m_centerY, 0, m_radius, usedGrid, m_plotAreaBgColor);
            }
            else if (m_altBgRings)
            {
                int[] radialTicks = m_radialAxis.GetTickPixels(false);
                if ((radialTicks == null) || (radialTicks.Length < 2))
                {
                    RadialAxis.plotGrid(drawArea, m_centerX, m_centerY, 0, m_radius, usedGrid, m_plotAreaBgColor);
                }
                else
                {
                    for (int i = 1; i < radialTicks.Length; ++i)
                    {
                        RadialAxis.plotGrid(drawArea, m_centerX, m_centerY, radialTicks[i - 1], radialTicks[i], usedGrid,
                            (i % 2 != 0) ? m_plotAreaBgColor : m_plotAreaBgColor2);
                    }
                }
            }
            else if ((angularTicks == null) || (angularTicks.Length < 2))
            {
                RadialAxis.plotGrid(drawArea, m_centerX, m_centerY, 0, m_radius, usedGrid, m_plotAreaBgColor);
            }
            else if (!usePolygonGrid)
            {
                for (int i = 0; i < angularTicks.Length; ++i)
                {
                    int bgColor = ((i % 2) != 0) ? m_plotAreaBgColor : m_plotAreaBgColor2;
                    if (m_angularAxis.isDescending())
                    {
                        drawArea.sector(m_centerX, m_centerY, m_radius, m_radius, angularTicks[i], angularTicks[
                            (i == 0) ? (angularTicks.Length - 1) : (i - 1)], bgColor, bgColor);
                    }
                    else
                    {
                        drawArea.sector(m_centerX, m_centerY, m_radius, m_radius, angularTicks[
                            (i == 0) ? (angularTicks.Length - 1) : (i - 1)], angularTicks[i], bgColor, bgColor);
                    }
                }
            }
            else
            //
            // Create a polygonGrid
            //
            {
                double[] pointsX0 = new double[3];
                double[] pointsY0 = new double[3];

                pointsX0[0] = m_centerX + m_radius *Math.Sin(MathUtil.toRadians(angularTicks[angularTicks.Length - 1]));
                pointsY0[0] = m_centerY - m_radius *Math.Cos(MathUtil.toRadians(angularTicks[angularTicks.Length - 1]));
                pointsX0[2] = m_centerX;
                pointsY0[2] = m_centerY;

                for (int i = 0; i < angularTicks.Length; ++i)
                {
                    pointsX0[1] = m_centerX + m_radius * Math.Sin(MathUtil.toRadians(angularTicks[i]));
                    pointsY0[1] = m_centerY - m_radius * Math.Cos(MathUtil.toRadians(angularTicks[i]));
                    int bgColor = ((i % 2) != 0) ? m_plotAreaBgColor : m_plotAreaBgColor2;
                    drawArea.polygon(pointsX0, pointsY0, bgColor, bgColor);
                    pointsX0[0] = pointsX0[1];
                    pointsY0[0] = pointsY0[1];
                }
            }

            //
            // Draw the grids
            //
            m_radialAxis.DrawDataBars(m_centerX, m_centerY, usedGrid);
            m_angularAxis.drawZones(m_centerX, m_centerY, m_radius, usePolygonGrid);

            drawExtraObjs(0x1fff);

            if (!m_gridOnTop)
            {
                drawGrid0(angularTicks);
                drawArc0(usedGrid);
            }

            //
            // Draw the front end of the axis
            //
            m_radialAxis.DrawZoneBands(m_centerX, m_centerY, usedGrid, false);
            drawExtraObjs(0xfffe);
        }

        //
        // Draw the grids
        private void drawGrid(double[] angularTicks)
        {
            //
            // Will use polygon grid
            //
            bool usePolygonGrid = m_polygonGrid && (MathUtil.ArrayLength(angularTicks) >= 3);

            //
            // The actual grid to use
            //
            double[] usedGrid = usePolygonGrid ? angularTicks : null;

            if (m_gridOnTop)
            {
                drawGrid0(angularTicks);
                drawArc0(usedGrid);
            }

            m_radialAxis.DrawZoneBands(m_centerX, m_centerY, usedGrid, true);
            m_angularAxis.drawLabels(m_centerX, m_centerY, m_radius);
            m_radialAxis.RenderAxis();
        }

        //
        // Draw the grids
        private void drawGrid0(double[] usedGrid)
        {
            //
            // Draw the spokes
            //
            if ((m_rGridColor != unchecked((int)0xff000000)) && (m_rGridWidth > 0))
            {
                for (int i = 0; (usedGrid != null) && (i < usedGrid.Length); ++i)
                {
                    double angle = MathUtil.toRadians(usedGrid[i]);
                    double endX = m_centerX + m_radius * Math.Sin(angle);
                    double endY = m_centerY - m_radius * Math.Cos(angle);
                    drawArea.line(m_centerX, m_centerY, endX, endY, m_rGridColor, m_rGridWidth);
                }
            }
        }

        //
        // Draw the grids
        private void drawArc0(double[] usedGrid)
        {
            //
            // Draw the circles
            //
            if ((m_aGridColor != unchecked((int)0xff000000)) && (m_aGridWidth > 0))
            {
                int[] radialTicks = m_radialAxis.GetTickPixels(false);
                for (int j = 0; (radialTicks != null) && (j < radialTicks.Length); ++j)
                {
                    RadialAxis.plotGrid(drawArea, m_centerX, m_centerY, radialTicks[j], usedGrid, m_aGridColor,
                        m_aGridWidth);
                }
            }
            RadialAxis.plotGrid(drawArea, m_centerX, m_centerY, m_radius, usedGrid, m_plotAreaEdgeColor, m_edgeWidth);
        }
    }
}
