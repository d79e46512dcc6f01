using System;
using System.Collections.Generic;
using System.Text;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// Represents a pie chart or a donut chart. Each data value becomes a sector of the pie,
    /// with a size proportional to its share of the total.
    /// </summary>
    public class PieChart : BaseChart
    {
        private const double NoValue = 1.7e+308;

        // The default styles used for the sector settings that are left unset (-1) in the Sector objects.
        private const string DefaultLabelFormat = "{label} ({percent}%)";
        private const double DefaultLabelFontSize = 8;
        private const int DefaultLabelPos = 20;
        private const int SameAsMainColor = unchecked((int)0xffff0007);

        // The sectors. A sector is created when it is first referred to, so its settings are kept
        // whether they are made before or after the data.
        private List<Sector> sectors = new List<Sector>();

        // The data values and their total. The total is 0 if there is nothing to draw.
        private double[] data;
        private double totalValue;

        // The pie geometry
        private int pieCX;
        private int pieCY;
        private int pieRadius;
        private int pieInnerRadius;

        // The start angle in degrees, and the direction the sectors follow each other.
        private double startAngle;
        private bool clockwise;

        // The 3D settings. A negative depth or angle means the default is used.
        private bool is3D;
        private int depth3D;
        private double viewAngle3D;
        private bool shadowMode;

        /// <summary>
        /// Creates a PieChart object.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        /// <param name="bgColor">The background color of the chart.</param>
        /// <param name="edgeColor">The border line color of the chart.</param>
        /// <param name="raisedEffect">The width of the 3D raised border effect. 0 means no raised effect.</param>
        public PieChart(int width, int height, int bgColor, int edgeColor, int raisedEffect)
        {
            data = null;
            totalValue = 0;

            // default pie geometry
            pieCX = 150;
            pieCY = 100;
            pieRadius = 70;
            pieInnerRadius = 0;

            // the first sector starts at the 12 o'clock position and the sectors go clockwise
            startAngle = 0;
            clockwise = true;

            // 2D by default
            is3D = false;
            depth3D = -1;
            viewAngle3D = -1;
            shadowMode = false;

            // set the whole chart size
            setSize(width, height);

            // set the background
            setBackground(bgColor, edgeColor, raisedEffect);
        }

        /// <summary>
        /// Creates a PieChart object without raised effect.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        /// <param name="bgColor">The background color of the chart.</param>
        /// <param name="edgeColor">The border line color of the chart.</param>
        public PieChart(int width, int height, int bgColor, int edgeColor) :
            this(width, height, bgColor, edgeColor, 0)
        {
        }

        /// <summary>
        /// Creates a PieChart object without a border.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        /// <param name="bgColor">The background color of the chart.</param>
        public PieChart(int width, int height, int bgColor) :
            this(width, height, bgColor, unchecked((int)0xff000000), 0)
        {
        }

        /// <summary>
        /// Creates a PieChart object using the default background color and no border.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        public PieChart(int width, int height) :
            this(width, height, unchecked((int)0xffff0000), unchecked((int)0xff000000), 0)
        {
        }

        //
        // Setup methods
        //

        /// <summary>
        /// Sets the position and size of the pie.
        /// </summary>
        /// <param name="x">The x-coordinate of the center of the pie.</param>
        /// <param name="y">The y-coordinate of the center of the pie.</param>
        /// <param name="r">The radius of the pie.</param>
        public virtual void setPieSize(int x, int y, int r)
        {
            setDonutSize(x, y, r, 0);
        }

        /// <summary>
        /// Sets the position and size of a donut (a pie with a hole in the middle).
        /// </summary>
        /// <param name="x">The x-coordinate of the center of the donut.</param>
        /// <param name="y">The y-coordinate of the center of the donut.</param>
        /// <param name="r">The outer radius of the donut.</param>
        /// <param name="r2">The inner radius of the donut (the radius of the hole).</param>
        public virtual void setDonutSize(int x, int y, int r, int r2)
        {
            pieCX = x;
            pieCY = y;
            pieRadius = r;
            pieInnerRadius = r2;
        }

        /// <summary>
        /// Sets the angle of the first sector and the direction the sectors follow each other.
        /// </summary>
        /// <param name="startAngle">
        /// The angle in degrees where the first sector starts, measured clockwise from the 12 o'clock position.
        /// </param>
        /// <param name="clockwise">True if the sectors follow each other clockwise, false for anti-clockwise.</param>
        public virtual void setStartAngle(double startAngle, bool clockwise)
        {
            this.startAngle = startAngle;
            this.clockwise = clockwise;
        }

        /// <summary>
        /// Sets the angle of the first sector. The sectors follow each other clockwise.
        /// </summary>
        /// <param name="startAngle">
        /// The angle in degrees where the first sector starts, measured clockwise from the 12 o'clock position.
        /// </param>
        public virtual void setStartAngle(double startAngle)
        {
            setStartAngle(startAngle, true);
        }

        /// <summary>
        /// Draws the pie in 3D.
        /// </summary>
        /// <param name="depth">The 3D depth in pixels. -1 means a fifth of the radius.</param>
        /// <param name="angle">
        /// The view angle in degrees, measured from the axis of the pie. -1 means 45 degrees.
        /// </param>
        /// <param name="shadowMode">
        /// True to keep the pie round and show the depth to the lower right, like a shadow.
        /// </param>
        public virtual void set3D(int depth, double angle, bool shadowMode)
        {
            is3D = true;
            depth3D = depth;
            viewAngle3D = angle;
            this.shadowMode = shadowMode;
        }

        /// <summary>
        /// Draws the pie in 3D.
        /// </summary>
        /// <param name="depth">The 3D depth in pixels. -1 means a fifth of the radius.</param>
        /// <param name="angle">
        /// The view angle in degrees, measured from the axis of the pie. -1 means 45 degrees.
        /// </param>
        public virtual void set3D(int depth, double angle)
        {
            set3D(depth, angle, false);
        }

        /// <summary>
        /// Draws the pie in 3D using the default view angle.
        /// </summary>
        /// <param name="depth">The 3D depth in pixels. -1 means a fifth of the radius.</param>
        public virtual void set3D(int depth)
        {
            set3D(depth, -1, false);
        }

        /// <summary>
        /// Draws the pie in 3D using the default depth and view angle.
        /// </summary>
        public virtual void set3D()
        {
            set3D(-1, -1, false);
        }

        /// <summary>
        /// The main method in specifying the data. Each value becomes a sector of the pie.
        /// </summary>
        /// <param name="data">The data values of the sectors.</param>
        /// <param name="labels">The labels of the sectors. If null, the sectors have no labels.</param>
        public virtual void setData(double[] data, string[] labels)
        {
            this.data = data;
            for (int i = 0; (data != null) && (i < data.Length); ++i)
                sector(i).Text = ((labels != null) && (i < labels.Length)) ? labels[i] : null;

            UpdateTotals();
        }

        /// <summary>
        /// Similar to setData(double[] data, string[] labels), except that labels are not provided.
        /// </summary>
        /// <param name="data">The data values of the sectors.</param>
        public virtual void setData(double[] data)
        {
            setData(data, null);
        }

        /// <summary>
        /// Gets the Sector object of a sector, to configure that sector.
        /// </summary>
        /// <param name="sectorNo">The index of the sector, starting from 0.</param>
        /// <returns>The Sector object of the sector, or null if the index is negative.</returns>
        public virtual Sector sector(int sectorNo)
        {
            if (sectorNo < 0)
                return null;
            while (sectors.Count <= sectorNo)
                sectors.Add(new Sector(sectors.Count));
            return sectors[sectorNo];
        }

        // Recompute the total value
        private void UpdateTotals()
        {
            totalValue = 0;
            for (int i = 0; (data != null) && (i < data.Length); ++i)
                if (!indeterminate(data[i]))
                    totalValue += Math.Abs(data[i]);
        }

        // A sector with no value or a zero value is not drawn.
        private bool indeterminate(double value)
        {
            return (value == 0) || (value == NoValue) || double.IsNaN(value);
        }

        // True if the sector label is shown. Follows the tests Sector uses to lay out and paint the label.
        private bool hasLabel(Sector s)
        {
            return (s.Radius != NoValue) && (s.LabelBox.Text.Length != 0) &&
                (s.LabelBox.TextColor != unchecked((int)0xff000000)) && !s.LabelBox.Text.Equals(" ");
        }

        //
        // Layout and drawing
        //

        // Add a legend entry for each sector that has a label
        internal override void onLayoutLegend()
        {
            if ((legendBox != null) && (data != null))
            {
                for (int i = 0; i < data.Length; ++i)
                {
                    Sector s = sectors[i];
                    if ((data[i] != NoValue) && !MathUtil.IsNullOrEmpty(s.Text))
                        legendBox.AddEntry((i + 1) * 10000, new PieTextResolver(this, i), s.FillColor);
                }
            }
        }

        // Compute the sector geometry and lay out the sector labels
        internal override void onLayoutChart()
        {
            int noOfDrawn = 0;
            for (int i = 0; i < sectors.Count; ++i)
            {
                bool drawn = (totalValue != 0) && (i < data.Length) && !indeterminate(data[i]);
                sectors[i].Radius = drawn ? pieRadius : NoValue;
                if (drawn)
                    ++noOfDrawn;
            }
            if (noOfDrawn == 0)
                return;

            // The shape of the pie. A 3D pie is seen at an angle, so it becomes an ellipse, except in
            // shadow mode, in which the depth is shown to the lower right.
            int depth = !is3D ? 0 : ((depth3D < 0) ? pieRadius / 5 : depth3D);
            double angle = (viewAngle3D < 0) ? 45 : viewAngle3D;
            int radiusX = pieRadius;
            int radiusY = (!is3D || shadowMode) ? pieRadius : (int)MathUtil.Round(pieRadius * Math.Cos(angle * Math.PI / 180));
            int innerRadiusX = pieInnerRadius;
            int innerRadiusY = (radiusX == 0) ? 0 : (int)MathUtil.Round((double)pieInnerRadius * radiusY / radiusX);

            // The depth goes downwards from the top surface. The sides seen are those facing the
            // viewAngle, which is the bottom of the pie, or the lower right in shadow mode.
            int depthX = shadowMode ? depth : 0;
            int depthY = -depth;
            double viewAngle = shadowMode ? 0.75 * Math.PI : Math.PI;

            // Sector angles are in radians, measured clockwise from the 12 o'clock position.
            double start = startAngle * Math.PI / 180;
            double accumulated = 0;
            for (int i = 0; i < sectors.Count; ++i)
            {
                Sector s = sectors[i];
                if (s.Radius == NoValue)
                    continue;

                double span = 2 * Math.PI * Math.Abs(data[i]) / totalValue;
                double angle1 = ImageMapUtil.NormalizeAngle(clockwise ? (start + accumulated) : (start - accumulated - span));
                accumulated += span;

                s.SetGeometry(pieCX, pieCY, radiusX, radiusY, innerRadiusX, innerRadiusY, angle1, angle1 + span,
                    depthX, depthY, viewAngle, depth != 0);

                // Apply the defaults to the settings left unset
                if (s.LabelBox.Text == null)
                    s.LabelBox.Text = DefaultLabelFormat;
                s.LabelBox.Text = GetSectorLabel(i, s.LabelBox.Text, 0);
                if (s.LabelBox.FontHeight < 0)
                    s.LabelBox.FontHeight = DefaultLabelFontSize;
                if (s.LabelLayout == -1)
                    s.LabelLayout = 1;
                if (s.LabelPos == -1)
                    s.LabelPos = DefaultLabelPos;
                if (s.JoinLineColor == -1)
                    s.JoinLineColor = SameAsMainColor;
                if (s.JoinLineWidth == -1)
                    s.JoinLineWidth = 1;
                if (s.EdgeColor == -1)
                    s.EdgeColor = SameAsMainColor;
                if (s.EdgeWidth == -1)
                    s.EdgeWidth = 1;
                if (s.ShadingMethod == -1)
                    s.ShadingMethod = 0;

                s.LayoutLabel(drawArea);
            }

            // Side layout: the labels are lined up on the left and right of the pie.
            layoutSideLabels(true, radiusX);
            layoutSideLabels(false, radiusX);
        }

        // Line up the side layout labels of one side of the pie in a column, and move them up and down
        // so that they do not overlap.
        private void layoutSideLabels(bool leftSide, int radiusX)
        {
            List<Sector> column = new List<Sector>();
            for (int i = 0; i < sectors.Count; ++i)
            {
                Sector s = sectors[i];
                if (hasLabel(s) && (s.LabelLayout == 0) && (s.LabelPos >= 0) && ((s.CenterAngle > Math.PI) == leftSide))
                {
                    // keep the column sorted from top to bottom: the angle grows down the right side and
                    // falls down the left side (the rounded label positions of close sectors may tie)
                    int j = column.Count;
                    while ((j > 0) && ((leftSide ? s.CenterAngle - column[j - 1].CenterAngle : column[j - 1].CenterAngle - s.CenterAngle) > 0))
                        --j;
                    column.Insert(j, s);
                }
            }
            if (column.Count == 0)
                return;

            // The labels are moved downwards to clear the label above them, then upwards to stay inside
            // the chart and clear the label below them.
            int[] tops = new int[column.Count];
            for (int i = 0; i < column.Count; ++i)
            {
                tops[i] = column[i].LabelBox.PosY;
                if (i > 0)
                    tops[i] = Math.Max(tops[i], tops[i - 1] + column[i - 1].LabelBox.Height);
            }
            int limit = chartHeight;
            for (int i = column.Count - 1; i >= 0; --i)
            {
                tops[i] = Math.Min(tops[i], limit - column[i].LabelBox.Height);
                limit = tops[i];
            }

            for (int i = 0; i < column.Count; ++i)
            {
                TextBoxImpl box = column[i].LabelBox;
                int columnX = leftSide ? (pieCX - radiusX - column[i].LabelPos) : (pieCX + radiusX + column[i].LabelPos);
                box.PosX += columnX - (box.PosX + DrawArea.AlignOffsetX(box.Width, box.Alignment));
                box.PosY = tops[i];
            }
        }

        // Draw the pie and the sector labels
        internal override void onPaint()
        {
            int noOfDrawn = 0;
            for (int i = 0; i < sectors.Count; ++i)
                if (sectors[i].Radius != NoValue)
                    ++noOfDrawn;
            if (noOfDrawn == 0)
                return;

            // A sector that is the only one drawn covers the whole pie.
            List<DrawItem> shapes = new List<DrawItem>();
            for (int i = 0; i < sectors.Count; ++i)
            {
                Sector s = sectors[i];
                if (s.Radius == NoValue)
                    continue;
                if (noOfDrawn == 1)
                    s.AddOutlineShapes(drawArea, shapes);
                else
                    s.AddSectorShapes(drawArea, shapes);
            }

            // The shapes sort from the front to the back, so they are drawn in reverse order.
            MathUtil.a<DrawItem>(shapes);
            for (int i = shapes.Count - 1; i >= 0; --i)
                shapes[i].Draw(drawArea);

            for (int i = 0; i < sectors.Count; ++i)
                sectors[i].PaintLabelAndJoinLine(drawArea);
        }

        // Format a sector label, legend entry or image map attribute
        internal string GetSectorLabel(int sectorNo, string format, int mode)
        {
            TemplateParser p = new TemplateParser(format, mode);
            Sector s = sectors[sectorNo];
            double value = data[sectorNo];
            string field;
            while ((field = p.NextDirective()) != null)
            {
                if (field.Equals("label") || field.Equals("dataSetName"))
                    p.ReplaceCurrentTag(s.Text);
                else if (field.Equals("value"))
                    p.ReplaceCurrentTag(numberFormat.Format(p.GetValue(), value));
                else if (field.Equals("percent"))
                {
                    string percentFormat = p.GetValue();
                    if (MathUtil.IsNullOrEmpty(percentFormat))
                        percentFormat = "2";
                    p.ReplaceCurrentTag(numberFormat.Format(percentFormat, Math.Abs(value) * 100 / totalValue));
                }
                else if (field.Equals("sector") || field.Equals("index") || field.Equals("dataSet"))
                    p.ReplaceCurrentTag(numberFormat.Format(p.GetValue(), sectorNo));
                else
                    formatCustomAttr(p, numberFormat, -1, sectorNo, field);
            }
            return p.ApplyFormat(numberFormat);
        }

        internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX,
            int offsetY)
        {
            // Hot spot disabled if url is set to "{disable}"
            if ((url != null) && url.Equals("{disable}"))
                return null;

            // The sectors must have been laid out to know where they are.
            layout();

            queryFormat = ImageMapUtil.ValueOrDefault(queryFormat, "sector={sector}&label={label}&value={value}&percent={percent}");
            url = ImageMapUtil.AppendQuery(url, queryFormat);

            StringBuilder map = new StringBuilder();
            for (int i = 0; i < sectors.Count; ++i)
            {
                Sector s = sectors[i];
                string coor = s.getImageCoor(offsetX, offsetY);
                if (coor == null)
                    continue;

                string href = GetSectorLabel(i, url, 2);
                string extra = GetSectorLabel(i, extraAttr, 1);
                ImageMapUtil.a(map, coor, href, extra);

                string labelCoor = s.getLabelCoor(offsetX, offsetY);
                if (labelCoor != null)
                    ImageMapUtil.a(map, labelCoor, href, extra);
            }
            return map.ToString();
        }
    }
}
