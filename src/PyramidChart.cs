using System;
using System.Collections.Generic;
using System.Text;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// This class represents pyramid charts. It also provide support for
    /// funnel charts and cone charts as subtypes.
    /// </summary>
    public class PyramidChart : BaseChart
    {
        private const int globalMinGap = 1;

        // Array of PyramidLayer. Null if there are no layers.
        private PyramidLayer[] layers;

        // The total value of all the layers. Invalid if there are no layers.
        private double totalValue;

        // The 3D scene used to project the pyramid.
        private Scene3D transMatrix;

        // The number of sides of the pyramid.
        private int noOfSides;

        // The pyramid viewing angle, measured in degree.
        private double elevation;
        private double rotation;
        private double twist;

        // The perspective distance. No perspective if it is 0.
        private double perspective;

        // A pyramid is drawn as a combination of a cone and a tube. These are the
        // parameters that define these two solids.
        private int pyramidCX;
        private int pyramidCY;
        private int pyramidRadius;
        private int pyramidHeight;
        private double pyramidTubeRadius;
        private double pyramidTubeHeight;

        //
        // The styles
        //
        internal double layerGap;
        internal int layerBorderColor;
        internal int layerBorderWidth;
        internal int joinLineColor;
        internal int joinLineWidth;
        internal int pyramidGap;
        internal int pyramidMargin;
        internal int textGap;

        //
        // The shading
        //
        private ShadingMode shadingType;
        private double startBrightness;
        private double endBrightness;
        private double ambientIntensity;
        private double diffuseIntensity;
        private double specularIntensity;
        private double shininess;

        // The center labels
        internal CompositeTextBox centerLabel;

        // The left labels
        internal CompositeTextBox leftLabel;

        // The right labels
        internal CompositeTextBox rightLabel;

        // The up direction of the pyramid after projection.
        private Vector3 upVector;

        /// <summary>
        /// Creates a PyramidChart object of the specified size. Use setConeSize or
        /// setFunnelSize to create a cone or a funnel chart.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        /// <param name="bgColor">The background color of the chart.</param>
        /// <param name="edgeColor">The border line color of the chart.</param>
        /// <param name="raisedEffect">Whether 3D raised effect should be used or not.</param>
        public PyramidChart(int width, int height, int bgColor, int edgeColor,
            int raisedEffect)
        {
            // no layers
            layers = null;
            totalValue = 0;

            // default pyramid size and geometry
            noOfSides = 4;
            elevation = 0;
            rotation = 0;
            twist = 0;
            perspective = 0;
            transMatrix = null;
            pyramidCX = 100;
            pyramidCY = 100;
            pyramidRadius = 100;
            pyramidHeight = 150;
            pyramidTubeRadius = 0;
            pyramidTubeHeight = 0;

            // default layer style
            layerGap = 0;
            layerBorderColor = unchecked((int)0xff000000);
            layerBorderWidth = 1;

            // default join line style
            joinLineColor = unchecked((int)0xffff0001);
            joinLineWidth = 1;

            // default join line geometry
            pyramidGap = 3;
            pyramidMargin = 10;
            textGap = 3;

            // default shading
            shadingType = ShadingMode.Solid;
            startBrightness = 0.75;
            endBrightness = 2;
            ambientIntensity = 0.5;
            diffuseIntensity = 0.5;
            specularIntensity = 1;
            shininess = 8;

            // the texts
            centerLabel = new CompositeTextBox(drawArea);
            centerLabel.setAlignment(5);
            leftLabel = new CompositeTextBox(drawArea);
            leftLabel.setAlignment(6);
            rightLabel = new CompositeTextBox(drawArea);
            rightLabel.setAlignment(4);

            upVector = null;

            // set the whole chart size
            setSize(width, height);

            // set the background
            setBackground(bgColor, edgeColor, raisedEffect);
        }

        /// <summary>
        /// Creates a PyramidChart object of the specified size without raised effect.
        /// </summary>
        /// <param name="width">The width of the chart in pixels</param>
        /// <param name="height">The height of the chart in pixels</param>
        /// <param name="bgColor">The background color of the chart</param>
        /// <param name="edgeColor">The border line color of the chart</param>
        public PyramidChart(int width, int height, int bgColor, int edgeColor) :
            this(width, height, bgColor, edgeColor, 0)
        {
        }

        /// <summary>
        /// Creates a PyramidChart object of the specified size without a border.
        /// </summary>
        /// <param name="width">The width of the chart in pixels</param>
        /// <param name="height">The height of the chart in pixels</param>
        /// <param name="bgColor">The background color of the chart</param>
        public PyramidChart(int width, int height, int bgColor) :
            this(width, height, bgColor, unchecked((int)0xff000000), 0)
        {
        }

        /// <summary>
        /// Creates a PyramidChart object of the specified size using the default
        /// background color and no border.
        /// </summary>
        /// <param name="width">The width of the chart in pixels</param>
        /// <param name="height">The height of the chart in pixels</param>
        public PyramidChart(int width, int height) :
            this(width, height, unchecked((int)0xffff0000), unchecked((int)0xff000000), 0)
        {
        }

        //
        // Setup methods
        //

        /// <summary>
        /// Sets the dimension of the pyramid.
        /// </summary>
        /// <param name="cx">The center x-coordinate.</param>
        /// <param name="cy">The center y-coordinate.</param>
        /// <param name="radius">The radius of the base of the pyramid.</param>
        /// <param name="height">The height of the pyramid.</param>
        public virtual void setPyramidSize(int cx, int cy, int radius, int height)
        {
            pyramidCX = cx;
            pyramidCY = cy;
            pyramidRadius = radius;
            pyramidHeight = height;
        }

        /// <summary>
        /// Sets the dimension of the cone.
        /// </summary>
        /// <param name="cx">The center x-coordinate.</param>
        /// <param name="cy">The center y-coordinate.</param>
        /// <param name="radius">The radius of the base of the cone.</param>
        /// <param name="height">The height of the cone.</param>
        public virtual void setConeSize(int cx, int cy, int radius, int height)
        {
            setPyramidSize(cx, cy, radius, height);
            setPyramidSides(0);
        }

        /// <summary>
        /// Sets the dimension of the funnel.
        /// </summary>
        /// <param name="cx">The center x-coordinate.</param>
        /// <param name="cy">The center y-coordinate.</param>
        /// <param name="radius">The radius of the base of the funnel.</param>
        /// <param name="height">The height of the funnel.</param>
        /// <param name="tubeRadius">
        /// The relative radius of the cylindrical tubular part (a value between 0 and 1).
        /// </param>
        /// <param name="tubeHeight">
        /// The relative height of the cylindrical tubular part (a value between 0 and 1).
        /// </param>
        public virtual void setFunnelSize(int cx, int cy, int radius, int height, double tubeRadius, double tubeHeight)
        {
            setPyramidSize(cx, cy, radius, height);
            setPyramidSides(0);
            pyramidTubeRadius = tubeRadius;
            pyramidTubeHeight = tubeHeight;
        }

        /// <summary>
        /// Sets the dimension of the funnel.
        /// </summary>
        /// <param name="cx">The center x-coordinate</param>
        /// <param name="cy">The center y-coordinate</param>
        /// <param name="radius">The radius of the base of the funnel</param>
        /// <param name="height">The height of the funnel</param>
        /// <param name="tubeRadius">
        /// The relative radius of the cylindrical tubular part (a value between 0 and 1).
        /// </param>
        public virtual void setFunnelSize(int cx, int cy, int radius, int height, double tubeRadius)
        {
            setFunnelSize(cx, cy, radius, height, tubeRadius, 0.3);
        }

        /// <summary>
        /// Sets the dimension of the funnel.
        /// </summary>
        /// <param name="cx">The center x-coordinate</param>
        /// <param name="cy">The center y-coordinate</param>
        /// <param name="radius">The radius of the base of the funnel</param>
        /// <param name="height">The height of the funnel</param>
        public virtual void setFunnelSize(int cx, int cy, int radius, int height)
        {
            setFunnelSize(cx, cy, radius, height, 0.2, 0.3);
        }

        /// <summary>
        /// The main method in specifying the data. Each value becomes a layer of the pyramid.
        /// </summary>
        /// <param name="data">
        /// The data to plot the chart.
        /// </param>
        /// <param name="labels">
        /// The labels for the layers. If the argument is null, the layers have no labels.
        /// </param>
        public virtual void setData(double[] data, string[] labels)
        {
            // free old layers
            if (this.layers != null)
            {
                for (int i = 0; i < this.layers.Length; ++i)
                    this.layers[i].ReleaseLabels();
                this.layers = null;
            }

            // new layers
            if (!MathUtil.isEmpty(data))
            {
                layers = new PyramidLayer[data.Length];
                for (int i = 0; i < data.Length; ++i)
                    layers[i] = new PyramidLayer(this, i, data[i], MathUtil.get<string>(labels, i, null));
            }

            UpdateTotals();
        }

        /// <summary>
        /// Similar to setData(double[] data, String[] labels), except that labels are not provided.
        /// </summary>
        /// <param name="data">The data to plot the chart.</param>
        public virtual void setData(double[] data)
        {
            setData(data, null);
        }

        /// <summary>
        /// Sets the center-region label.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <param name="fontSize">
        /// Specifies the font size.
        /// </param>
        /// <param name="fontColor">
        /// Specifies the font color.
        /// </param>
        /// <returns>
        /// The new label.
        /// </returns>
        public virtual TextBox setCenterLabel(string template, string font, double fontSize, int fontColor)
        {
            if ("{skip}" != template)
                centerLabel.setText(template);

            if ((null != font) && ("{skip}" != font))
                centerLabel.setFontStyle(font);

            if ((fontSize >= 0) && (1.7e+308 != fontSize))
                centerLabel.setFontSize(fontSize);

            if (-1 != fontColor)
                centerLabel.setFontColor(fontColor);

            return centerLabel;
        }

        /// <summary>
        /// Sets the center label.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <param name="fontSize">
        /// Specifies the font size.
        /// </param>
        /// <returns>
        /// The new label.
        /// </returns>
        public virtual TextBox setCenterLabel(string template, string font, double fontSize)
        {
            return setCenterLabel(template, font, fontSize, -1);
        }

        /// <summary>
        /// Sets the center label.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <returns>
        /// The new label.
        /// </returns>
        public virtual TextBox setCenterLabel(string template, string font)
        {
            return setCenterLabel(template, font, -1, -1);
        }

        /// <summary>
        /// Sets the center label.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <returns>
        /// The new label.
        /// </returns>
        public virtual TextBox setCenterLabel(string template)
        {
            return setCenterLabel(template, null, -1, -1);
        }

        /// <summary>
        /// Sets the center label.
        /// </summary>
        /// <returns>
        /// The new label.
        /// </returns>
        public virtual TextBox setCenterLabel()
        {
            return setCenterLabel("{skip}", null, -1, -1);
        }

        /// <summary>
        /// Sets the right-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <param name="fontSize">
        /// Specifies the font size.
        /// </param>
        /// <param name="fontColor">
        /// Specifies the font color.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setRightLabel(string template, string font, double fontSize, int fontColor)
        {
            if ("{skip}" != template)
                rightLabel.setText(template);

            if ((null != font) && ("{skip}" != font))
                rightLabel.setFontStyle(font);

            if ((fontSize >= 0) && (1.7e+308 != fontSize))
                rightLabel.setFontSize(fontSize);

            if (-1 != fontColor)
                rightLabel.setFontColor(fontColor);

            return rightLabel;
        }

        /// <summary>
        /// Sets the right-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <param name="fontSize">
        /// Specifies the font size.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setRightLabel(string template, string font, double fontSize)
        {
            return setRightLabel(template, font, fontSize, -1);
        }

        /// <summary>
        /// Sets the right-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setRightLabel(string template, string font)
        {
            return setRightLabel(template, font, -1, -1);
        }

        /// <summary>
        /// Sets the right-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setRightLabel(string template)
        {
            return setRightLabel(template, null, -1, -1);
        }

        /// <summary>
        /// Sets the right-side labels.
        /// </summary>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setRightLabel()
        {
            return setRightLabel("{skip}", null, -1, -1);
        }

        /// <summary>
        /// Sets the left-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <param name="fontSize">
        /// Specifies the font size.
        /// </param>
        /// <param name="fontColor">
        /// Specifies the font color.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setLeftLabel(string template, string font, double fontSize, int fontColor)
        {
            if ("{skip}" != template)
                leftLabel.setText(template);

            if ((null != font) && ("{skip}" != font))
                leftLabel.setFontStyle(font);

            if ((fontSize >= 0) && (1.7e+308 != fontSize))
                leftLabel.setFontSize(fontSize);

            if (-1 != fontColor)
                leftLabel.setFontColor(fontColor);

            return leftLabel;
        }

        /// <summary>
        /// Sets the left-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <param name="fontSize">
        /// Specifies the font size.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setLeftLabel(string template, string font, double fontSize)
        {
            return setLeftLabel(template, font, fontSize, -1);
        }

        /// <summary>
        /// Sets the left-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <param name="font">
        /// Specifies the font.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setLeftLabel(string template, string font)
        {
            return setLeftLabel(template, font, -1, -1);
        }

        /// <summary>
        /// Sets the left-side labels.
        /// </summary>
        /// <param name="template">
        /// Specifies the template.
        /// </param>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setLeftLabel(string template)
        {
            return setLeftLabel(template, null, -1, -1);
        }

        /// <summary>
        /// Sets the left-side labels.
        /// </summary>
        /// <returns>
        /// The modified label box.
        /// </returns>
        public virtual TextBox setLeftLabel()
        {
            return setLeftLabel("{skip}", null, -1, -1);
        }

        /// <summary>
        /// Sets the geometry of the joining lines to the side labels.
        /// </summary>
        /// <param name="pyramidGap">The gap between the pyramid and the start of the joining line.</param>
        /// <param name="pyramidMargin">The distance between the widest part of the pyramid and the end of the joining line.</param>
        /// <param name="textGap">The gap between the end of the joining line and the label.</param>
        public virtual void setJoinLineGap(int pyramidGap, int pyramidMargin, int textGap)
        {
            if (pyramidGap > -9999)
                this.pyramidGap = pyramidGap;
            if (pyramidMargin > -9999)
                this.pyramidMargin = pyramidMargin;
            if (textGap > -9999)
                this.textGap = textGap;
        }

        /// <summary>
        /// Sets the geometry of the joining lines to the side labels.
        /// </summary>
        /// <param name="pyramidGap">The gap between the pyramid and the start of the joining line.</param>
        /// <param name="pyramidMargin">The distance between the widest part of the pyramid and the end of the joining line.</param>
        public virtual void setJoinLineGap(int pyramidGap, int pyramidMargin)
        {
            setJoinLineGap(pyramidGap, pyramidMargin, -2147483647);
        }

        /// <summary>
        /// Sets the geometry of the joining lines to the side labels.
        /// </summary>
        /// <param name="pyramidGap">The gap between the pyramid and the start of the joining line.</param>
        public virtual void setJoinLineGap(int pyramidGap)
        {
            setJoinLineGap(pyramidGap, -2147483647, -2147483647);
        }

        /// <summary>
        /// Sets the number of sides the pyramid should have. The default is 4, meaning the pyramid has
        /// four sides. Use 0 to create a cone, and use 3, 5, 6, etc. to create various polyhedrons.
        /// </summary>
        /// <param name="noOfSides">
        /// The number of sides the pyramid should have. 0 or 1 creates a round cone.
        /// </param>
        public virtual void setPyramidSides(int noOfSides)
        {
            this.noOfSides = noOfSides;
        }

        /// <summary>
        /// Sets the view angle.
        /// </summary>
        /// <param name="elevation">
        /// The up-down direction the viewer is looking at, in degrees.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the pyramid about its vertical axis, in degrees.
        /// </param>
        /// <param name="twist">
        /// The rotation of the pyramid about the viewing direction, in degrees.
        /// </param>
        public virtual void setViewAngle(double elevation, double rotation, double twist)
        {
            if (1.7e+308 != elevation)
                this.elevation = elevation;
            if (1.7e+308 != rotation)
                this.rotation = -rotation;
            if (1.7e+308 != twist)
                this.twist = twist;
        }

        /// <summary>
        /// Sets the view angle.
        /// </summary>
        /// <param name="elevation">
        /// The up-down direction the viewer is looking at, in degrees.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the pyramid about its vertical axis, in degrees.
        /// </param>
        public virtual void setViewAngle(double elevation, double rotation)
        {
            setViewAngle(elevation, rotation, 0);
        }

        /// <summary>
        /// Sets the view angle.
        /// </summary>
        /// <param name="elevation">
        /// The up-down direction the viewer is looking at, in degrees.
        /// </param>
        public virtual void setViewAngle(double elevation)
        {
            setViewAngle(elevation, 0, 0);
        }

        /// <summary>
        /// Sets gradient shading.
        /// </summary>
        /// <param name="startBrightness">
        /// The brightness at the start of the gradient. 1 is normal brightness. Smaller value
        /// makes it darker (minimum value is 0, which is black). Larger value makes it
        /// brighter.
        /// </param>
        /// <param name="endBrightness">
        /// The brightness at the end of the gradient.
        /// </param>
        public virtual void setGradientShading(double startBrightness, double endBrightness)
        {
            shadingType = ShadingMode.Gradient;
            if (startBrightness >= 0)
                this.startBrightness = startBrightness;
            if (endBrightness >= 0)
                this.endBrightness = endBrightness;
        }

        /// <summary>
        /// Use a lighting model for simulating light-source shading.
        /// </summary>
        /// <param name="ambientIntensity">
        /// Intensity of the ambient component.
        /// </param>
        /// <param name="diffuseIntensity">
        /// Intensity of the diffuse component.
        /// </param>
        /// <param name="specularIntensity">
        /// Intensity of the specular component.
        /// </param>
        /// <param name="shininess">
        /// This constant determines how shiny (reflective) the surface is. The higher the value,
        /// the shinier the surface.
        /// </param>
        public virtual void setLighting(double ambientIntensity, double diffuseIntensity, double specularIntensity,
            double shininess)
        {
            shadingType = ShadingMode.Lighting;
            if (ambientIntensity >= 0)
                this.ambientIntensity = ambientIntensity;
            if (diffuseIntensity >= 0)
                this.diffuseIntensity = diffuseIntensity;
            if (specularIntensity >= 0)
                this.specularIntensity = specularIntensity;
            if (shininess >= 0)
                this.shininess = shininess;
        }

        /// <summary>
        /// Use a lighting model for simulating light-source shading with the default parameters.
        /// </summary>
        public virtual void setLighting()
        {
            setLighting(0.5, 0.5, 1, 8);
        }

        /// <summary>
        /// Sets the color and line width of the joining lines to the side labels.
        /// </summary>
        /// <param name="color">
        /// The color of the line.
        /// </param>
        /// <param name="width">
        /// The width of the joining line.
        /// </param>
        public virtual void setJoinLine(int color, int width)
        {
            if (color != -1)
                joinLineColor = color;
            if (width >= 0)
                joinLineWidth = width;
        }

        /// <summary>
        /// Sets the color of the joining lines to the side labels.
        /// </summary>
        /// <param name="color">
        /// The color of the line.
        /// </param>
        public virtual void setJoinLine(int color)
        {
            setJoinLine(color, -1);
        }

        /// <summary>
        /// Sets the distance between the pyramid layers. The default is no gap between the layers.
        /// </summary>
        /// <param name="layerGap">The gap between the pyramid layers.</param>
        public virtual void setLayerGap(double layerGap)
        {
            if (layerGap == 1.7e+308)
                layerGap = 0;
            this.layerGap = Math.Max(0.0, layerGap);
        }

        /// <summary>
        /// Sets the border line color and width of the pyramid layers.
        /// </summary>
        /// <param name="color">The color of the line.</param>
        /// <param name="width">The width of the line in pixels.</param>
        public virtual void setLayerBorder(int color, int width)
        {
            if (color != -1)
                layerBorderColor = color;
            if (width >= 0)
                layerBorderWidth = width;
        }

        /// <summary>
        /// Sets the border line color of the pyramid layers.
        /// </summary>
        /// <param name="color">The color of the line.</param>
        public virtual void setLayerBorder(int color)
        {
            setLayerBorder(color, -1);
        }

        /// <summary>
        /// Gets the Layer with the specified index.
        /// </summary>
        /// <param name="layerNo">The index of the Layer to get.</param>
        /// <returns>The Layer with the specified index.</returns>
        public virtual PyramidLayer getLayer(int layerNo)
        {
            if ((layerNo < 0) || (MathUtil.ArrayLength(layers) <= layerNo))
                return null;
            return layers[layerNo];
        }

        // Recompute the total value
        internal void UpdateTotals()
        {
            totalValue = 0;
            if (layers != null)
            {
                for (int i = 0; i < layers.Length; ++i)
                    if (!indeterminate(layers[i]))
                        totalValue += Math.Abs(layers[i].Value);
            }
            centerLabel.invalidate();
            leftLabel.invalidate();
            rightLabel.invalidate();
        }

        // Layout the legend box
        internal override void onLayoutLegend()
        {
            if ((legendBox != null) && (layers != null))
            {
                for (int i = 0; i < layers.Length; ++i)
                {
                    PyramidLayer layer = layers[i];
                    if ((layer.Value != 1.7e+308) && !MathUtil.IsNullOrEmpty(layer.Name))
                        legendBox.AddEntry(((i + 1) * 10000), new PyramidLayerText(this, i),
                            layer.GetFillColor());
                }
            }
        }

        // The perspective rendering algorithm doesn't really support chart size layout.
        internal override void onLayoutChart()
        {
        }

        private int getNoOfSides()
        {
            if (noOfSides <= 1)
            {
                if (noOfSides >= -1)
                    return 120;
                return -noOfSides;
            }
            return Math.Min(1024, noOfSides);
        }

        // True if the pyramid has a round base
        private bool isStdPyramid()
        {
            return noOfSides <= 1;
        }

        //
        // Internal method for drawing the pyramid
        //

        internal override void onPaint()
        {
            if ((layers == null) || (totalValue == 0))
                return;

            // The elevation angle
            double matrixElevation = elevation;
            if (elevation == 1.7e+308)
                matrixElevation = (is3D() ? 5 : 15);
            if (is3D())
                matrixElevation += 180;

            // The rotation angle
            double matrixRotation = rotation;
            if (isStdPyramid())
                matrixRotation = 0;

            // The number of slices the 3D pyramid is made up of. A front view only needs two slices.
            int noOfSides = getNoOfSides();
            if ((isStdPyramid() && isStructuredPyramid() && (shadingType == ShadingMode.Gradient)) ||
                (!isStdPyramid() && isStructuredPyramid()))
                noOfSides = 2;

            // The edge colors to use for gradient shading
            int[] shadingEdgeColors = null;
            if ((!isStdPyramid() && (shadingType != ShadingMode.Lighting)) || (isStdPyramid() && (noOfSides == 2)))
                shadingEdgeColors = new int[]
                {
                    0, (int)(1024 * endBrightness), 256, (int)(1024 * startBrightness)
                };

            // Find the first layer to draw and the total relative gap between the layers
            int firstSectorNo = -1;
            double totalGap = 0;
            for (int i = 0; i < layers.Length; ++i)
            {
                if (!indeterminate(layers[i]))
                {
                    if (firstSectorNo == -1) firstSectorNo = i;
                    if (i != layers.Length - 1) totalGap += layers[i].GetLayerGap();
                }
            }
            if ((firstSectorNo < 0) || (totalGap >= 1))
                return;

            // The polygon structure of the pyramid.
            transMatrix = new Scene3D();
            Vector3[] allPoints0 = new Vector3[noOfSides];
            Vector3[] allPoints1 = isStdPyramid() ? new Vector3[noOfSides] : null;
            Segment[] oldPolygons = new Segment[noOfSides];
            Segment[] newPolygons = new Segment[noOfSides];

            // Create the base of the first layer
            for (int i = 0; i < noOfSides; ++i)
            {
                double a = sliceToAngle(i, noOfSides);
                allPoints0[i] = transMatrix.AddPrimaryPoint(Math.Cos(a), 0, Math.Sin(a));
                if (allPoints1 != null)
                    allPoints1[i] = transMatrix.AddTertiaryPoint(allPoints0[i].X, 0.5, allPoints0[i].Z).Normalize();
            }

            PyramidLayer bottomLayer = layers[firstSectorNo];
            for (int i = 0; i < noOfSides; ++i)
                oldPolygons[i] = transMatrix.CreateEdge(allPoints0[i], allPoints0[(i + 1) % noOfSides],
                    bottomLayer.GetBorderColor());

            if (!isStructuredPyramid())
            {
                bottomLayer.BottomElement = transMatrix.CreateFace(oldPolygons, bottomLayer.GetFillColor());
                bottomLayer.BottomElement.SetLighting(ambientIntensity * 2, diffuseIntensity * 2, 0, 0);
            }

            double layerHeight = 0;
            double layerWidth = totalValue / (1 - totalGap);
            double layerRelRadius = 1;
            double relRadius = pyramidTubeRadius;
            double layerDecrement = (1 - relRadius) / (1 - pyramidTubeHeight);
            Vector3 topPoint = transMatrix.AddSecondaryPoint(0, 0, 0);
            upVector = transMatrix.AddSecondaryPoint(0, 1, 0);
            int topLayerNo = -1;

            for (int i = firstSectorNo; i < layers.Length; ++i)
            {
                PyramidLayer layer = layers[i];
                if (!indeterminate(layer))
                {
                    layerHeight += Math.Abs(layer.Value);

                    // If this is the last layer, it forms the apex of the pyramid.
                    double layerRelY = layerHeight / layerWidth;
                    if ((layerRelY == 1) || (i == layers.Length - 1))
                    {
                        if (!is3D())
                        {
                            Vector3 topY = transMatrix.AddPrimaryPoint(0, 2, 0);
                            Segment[] sidePolygons = new Segment[3];
                            Vector3[] sideShadingPoints = isStdPyramid() ? new Vector3[3] : null;

                            for (int j = 0; j < noOfSides; ++j)
                            {
                                newPolygons[j] = transMatrix.CreateEdge(allPoints0[j], topY, layer.GetBorderColor());
                                newPolygons[j].mark |= 1;
                            }

                            for (int j = 0; j < noOfSides; ++j)
                            {
                                int j2 = (j + 1) % noOfSides;

                                sidePolygons[0] = oldPolygons[j];
                                sidePolygons[1] = newPolygons[j];
                                sidePolygons[2] = newPolygons[j2];
                                if (sideShadingPoints != null)
                                {
                                    sideShadingPoints[0] = allPoints1[j2];
                                    sideShadingPoints[1] = allPoints1[j];
                                    sideShadingPoints[2] =
                                        transMatrix.AddTertiaryPoint(sideShadingPoints[0].X + sideShadingPoints[1].X,
                                            sideShadingPoints[0].Y + sideShadingPoints[1].Y,
                                            sideShadingPoints[0].Z + sideShadingPoints[1].Z).Normalize();
                                }

                                SurfacePolygon polygon;
                                if (isStdPyramid() && (noOfSides > 2))
                                {
                                    polygon = transMatrix.CreateFace(sidePolygons, sideShadingPoints, layer.GetFillColor());
                                    polygon.SetLighting(ambientIntensity * 2, diffuseIntensity * 2.8,
                                        specularIntensity * 2, shininess);
                                }
                                else
                                {
                                    polygon = transMatrix.CreateFace(sidePolygons, layer.GetFillColor());
                                    if ((shadingType == ShadingMode.Lighting) ||
                                        (MathUtil.ArrayLength(shadingEdgeColors) == 0))
                                        polygon.SetLighting(ambientIntensity * 2, diffuseIntensity * 2, 0, 0);
                                    else
                                        polygon.SetShading(new LinearLightingShader(oldPolygons[j].start,
                                            oldPolygons[j].end, shadingEdgeColors));
                                }

                                polygon.ShadingStyle |= 1;
                                polygon.LayerIndex = i + 1;
                                layer.Elements.Add(polygon);
                            }
                            break;
                        }
                    }

                    double relLayerRadius = Math.Max(relRadius, 1 - layerRelY * layerDecrement);

                    // If the layer crosses the start of the tube, split it into two parts.
                    if ((1.00001 - layerRelY * layerDecrement < relRadius) &&
                        (layerRelRadius > relRadius + 0.00001))
                    {
                        double halfLayerHeight = Math.Abs(layer.Value) / layerWidth / 2;
                        double layerHeightFix = layerRelY - (1 - relRadius) / layerDecrement - halfLayerHeight;
                        bool topHalfFlag = layerHeightFix < 0;
                        double adjustedHalfLayerHeight = halfLayerHeight - Math.Abs(layerHeightFix);
                        topPoint.Y += topHalfFlag ? adjustedHalfLayerHeight : -adjustedHalfLayerHeight;

                        // Create the cone part
                        topLayerNo = i;
                        createLayer(relRadius, (1 - relRadius) / layerDecrement * 2, false, layer,
                            i + 1, oldPolygons, allPoints1, allPoints0, newPolygons,
                            shadingEdgeColors, topHalfFlag);

                        // Create the tube part next
                        for (int j = 0; j < oldPolygons.Length; ++j)
                            oldPolygons[j].index = unchecked((int)0xff000000);
                        createLayer(relRadius, layerRelY * 2, true, layer,
                            i + 10000000, oldPolygons, allPoints1, allPoints0, newPolygons,
                            shadingEdgeColors, !topHalfFlag);

                        layer.SliceCount = 2;
                    }
                    else
                    {
                        createLayer(relLayerRadius, layerRelY * 2, false, layer, i + 1, oldPolygons,
                            allPoints1, allPoints0, newPolygons, shadingEdgeColors, true);
                    }

                    layerRelRadius = relLayerRadius;

                    int nextLayerNo = nextNonEmptyLayerNo(i);
                    if (nextLayerNo < 0)
                    {
                        if (isStructuredPyramid())
                            break;

                        Array.Reverse(oldPolygons);
                        layer.TopElement = transMatrix.CreateFace(oldPolygons, layer.GetFillColor());
                        layer.TopElement.SetLighting(ambientIntensity * 2, diffuseIntensity * 2, 0, 0);
                        break;
                    }

                    if (layer.GetLayerGap() != 0)
                    {
                        if (!isStructuredPyramid())
                        {
                            Array.Reverse(oldPolygons);
                            layer.TopElement = transMatrix.CreateFace(oldPolygons, layer.GetFillColor());
                            layer.TopElement.SetLighting(ambientIntensity * 2 * 1, 0, 0, 0);
                        }
                        layerHeight += layer.GetLayerGap() * layerWidth;
                        layerRelY = layerHeight / layerWidth;
                        layerRelRadius = Math.Max(relRadius, 1 - layerRelY * layerDecrement);
                        for (int j = 0; j < noOfSides; ++j)
                        {
                            double a = sliceToAngle(j, noOfSides);
                            allPoints0[j] = transMatrix.AddPrimaryPoint(Math.Cos(a) * layerRelRadius, layerRelY * 2,
                                Math.Sin(a) * layerRelRadius);
                        }

                        PyramidLayer nextLayer = layers[nextLayerNo];
                        for (int j = 0; j < noOfSides; ++j)
                            oldPolygons[j] = transMatrix.CreateEdge(allPoints0[j], allPoints0[(j + 1) % noOfSides],
                                nextLayer.GetBorderColor());

                        if (!isStructuredPyramid())
                        {
                            nextLayer.BottomElement = transMatrix.CreateFace(oldPolygons, nextLayer.GetFillColor());
                            nextLayer.BottomElement.SetLighting(ambientIntensity * 2 * 1, 0, 0, 0);
                        }
                    }
                }
            }

            // Center the pyramid vertically
            transMatrix.SetOrigin(0, -1, 0);

            // Make the pyramid fit inside the surrounding circle.
            double scaleRatio = 1;
            if (noOfSides == 4)
                scaleRatio = Math.Sqrt(2);

            // This is the view transform matrix
            Matrix3 viewMatrix = new Matrix3().RotateZ(MathUtil.toRadians(-twist))
                .RotateX(MathUtil.toRadians(-matrixElevation))
                .RotateY(isStdPyramid() ? 0 : MathUtil.toRadians(-matrixRotation))
                .Scale(scaleRatio, pyramidHeight / (2.0 * pyramidRadius), scaleRatio);
            transMatrix.SetTransform(viewMatrix);
            if (perspective > 0)
                transMatrix.SetFocalDistance(perspective + 2);
            transMatrix.SetViewport(pyramidRadius, -pyramidRadius, pyramidCX, pyramidCY);
            transMatrix.ProcessPoints();

            // Find the face of the bottom layer that is facing the viewer most
            SurfacePolygon frontFace = null;
            int frontFaceNo = -1;
            for (int i = firstSectorNo; i < layers.Length; ++i)
            {
                bottomLayer = layers[i];
                if ((bottomLayer.Value != 0) && (bottomLayer.Value != 1.7e+308))
                    break;
            }

            int faceCount = Math.Min(bottomLayer.Elements.Count, noOfSides);
            for (int j = 0; j < faceCount; ++j)
            {
                SurfacePolygon face = bottomLayer.Elements[j];
                Vector3 normal = face.ComputeNormal();
                if (normal.Z > 0)
                {
                    double extraMarginFix = normal.Y * 1e-05;
                    if ((frontFace == null) || (normal.Z + extraMarginFix > frontFace.ComputeNormal().Z))
                    {
                        frontFace = face;
                        frontFaceNo = j;
                    }
                }
            }

            // The light and view direction is the normal of the front face
            if (frontFace != null)
            {
                double sumX = 0;
                double sumY = 0;
                double sumZ = 0;
                if (MathUtil.ArrayLength(frontFace.VertexNormals) != 0)
                {
                    Vector3[] normals = frontFace.VertexNormals;
                    foreach (Vector3 pp in normals)
                    {
                        sumX += pp.X;
                        sumY += pp.Y;
                        sumZ += pp.Z;
                    }
                    sumX /= normals.Length;
                    sumY /= normals.Length;
                    sumZ /= normals.Length;
                }
                else
                {
                    Vector3 pp = frontFace.ComputeNormal();
                    sumX = pp.X;
                    sumY = pp.Y;
                    sumZ = pp.Z;
                }
                transMatrix.SetLightDirection(sumX, sumY, sumZ);
                transMatrix.SetViewDirection(sumX, sumY, sumZ);
            }

            bool leftHalfFlag = upVector.Z >= 0;
            bool allTransparent = true;
            if (!isStructuredPyramid())
            {
                for (int i = 0; i < layers.Length; ++i)
                {
                    if (!drawArea.IsTransparentColor(layers[i].GetFillColor()))
                    {
                        allTransparent = false;
                        break;
                    }
                }
            }

            // Draw the back faces first
            if (!allTransparent)
            {
                if (leftHalfFlag)
                {
                    if ((bottomLayer != null) && (bottomLayer.BottomElement != null))
                        bottomLayer.BottomElement.SetLighting(ambientIntensity * 2 * 1, 0, 0, 0);
                }
                else
                {
                    for (int i = layers.Length - 1; i >= 0; --i)
                    {
                        PyramidLayer layer = layers[i];
                        if (!indeterminate(layer))
                        {
                            if (layer.TopElement == null)
                                break;
                            layer.TopElement.SetLighting(ambientIntensity * 2 * 1, 0, 0, 0);
                            break;
                        }
                    }
                }

                for (int i = 0; i < layers.Length; ++i)
                {
                    PyramidLayer layer = layers[leftHalfFlag ? i : (layers.Length - i - 1)];
                    if (!indeterminate(layer))
                        layer.Draw(transMatrix, drawArea, leftHalfFlag, true);
                }
            }

            for (int i = 0; i < layers.Length; ++i)
            {
                PyramidLayer layer = layers[leftHalfFlag ? i : (layers.Length - i - 1)];
                if (!indeterminate(layer))
                    layer.Draw(transMatrix, drawArea, leftHalfFlag, false);
            }

            drawArea.FlushCanvas();

            // The horizontal extent of the pyramid
            double polygonMinX = 1.7e+300;
            double polygonMaxX = -1.7e+300;
            for (int i = firstSectorNo; i < layers.Length; ++i)
            {
                PyramidLayer layer = layers[i];
                if (!indeterminate(layer))
                {
                    for (int j = 0; j < layer.Elements.Count; ++j)
                        foreach (Segment side in layer.Elements[j].Vertices)
                        {
                            polygonMinX = Math.Min(polygonMinX, Math.Min(side.start.X, side.end.X));
                            polygonMaxX = Math.Max(polygonMaxX, Math.Max(side.start.X, side.end.X));
                        }
                }
            }

            if (frontFaceNo != -1) frontFaceNo %= noOfSides;

            int rightMinTopY = 1073741823;
            int rightMaxBottomY = -1073741823;
            int leftMinTopY = 1073741823;
            int leftMaxBottomY = -1073741823;

            for (int i = firstSectorNo; i < layers.Length; ++i)
            {
                PyramidLayer layer = layers[i];
                if (!indeterminate(layer))
                {
                    drawArea.SetColorTableEntry(layer.GetFillColor(), unchecked((int)0xffff0007));

                    // The center label is drawn on the front face of the layer
                    if (MathUtil.IsBetween(0, frontFaceNo, layer.Elements.Count - 1) && isValid(layer.CenterLabel))
                    {
                        SurfacePolygon polygon = layer.Elements[frontFaceNo];
                        if (((polygon.ShadingStyle & 1) == 0) &&
                            MathUtil.IsBetween(0, frontFaceNo + noOfSides, layer.Elements.Count - 1))
                            polygon = layer.Elements[frontFaceNo + noOfSides];

                        if ((polygon.ShadingStyle & 1) != 0)
                        {
                            Vector3 pp = getNormalCenter(polygon, (topLayerNo == i) ? topPoint : null);
                            int polygonX = (int)transMatrix.MapX(pp.X);
                            int polygonY = (int)transMatrix.MapY(pp.Y);
                            layer.CenterLabel.SetOffset(polygonX, polygonY, 5);
                            layer.CenterLabel.paint(drawArea);
                        }
                    }

                    // Find the leftmost and rightmost visible edges of the layer
                    Segment leftEdge = null;
                    Segment rightEdge = null;
                    double leftPolygonX = 1.7e+300;
                    double rightPolygonX = -1.7e+300;

                    for (int j = 0; j < layer.Elements.Count; ++j)
                    {
                        SurfacePolygon polygon = layer.Elements[j];
                        if (((polygon.ShadingStyle & 1) == 0) || (polygon.ComputeNormal().Z <= 0)) continue;

                        foreach (Segment side in polygon.Vertices)
                        {
                            if ((side.mark & 1) == 0) continue;

                            double polygonX = (side.start.X + side.end.X) / 2;
                            double polygonY = (side.start.Y + side.end.Y) / 2;
                            double extraMarginFix = ((side.leftFace.ComputeNormal().Z > 0) &&
                                (side.rightFace.ComputeNormal().Z > 0))
                                ? Math.Abs(polygonX) * (-0.25)
                                : 0;
                            extraMarginFix += polygonY * 1e-06;

                            if (polygonX - extraMarginFix < leftPolygonX)
                            {
                                leftPolygonX = polygonX - extraMarginFix;
                                leftEdge = side;
                            }
                            if (polygonX + extraMarginFix > rightPolygonX)
                            {
                                rightPolygonX = polygonX + extraMarginFix;
                                rightEdge = side;
                            }
                        }
                    }

                    // *** Right-side labels connected to the side of the pyramid by a line ***
                    if (isValid(layer.RightLabel) && (rightEdge != null))
                    {
                        Vector3 normalRightLabel = (topLayerNo == i) ? topPoint : null;
                        Vector3 rightLabelPoint = getDetailCenter(rightEdge, normalRightLabel);
                        int polygonX = (int)transMatrix.MapX(rightLabelPoint.X);
                        int polygonY = (int)transMatrix.MapY(rightLabelPoint.Y);
                        int rightLabelX = polygonX + layer.GetPyramidGap();
                        int baseX = (int)transMatrix.MapX(polygonMaxX) + layer.GetPyramidMargin();
                        layer.RightLabel.SetOffset(baseX + layer.GetTextGap(), polygonY, 4);

                        // avoid collision with previously drawn labels
                        int rightLabelTop = layer.RightLabel.getTopY();
                        int rightLabelBottom = rightLabelTop + layer.RightLabel.getHeight() - 1;

                        int deltaY = 0;
                        if ((upVector.Y >= 0) && (rightLabelBottom > rightMinTopY))
                            deltaY = rightMinTopY - rightLabelBottom;
                        if ((upVector.Y < 0) && (rightLabelTop < rightMaxBottomY))
                            deltaY = rightMaxBottomY - rightLabelTop;

                        layer.RightLabel.SetOffset(baseX + layer.GetTextGap(), polygonY + deltaY, 4);

                        rightLabelTop = layer.RightLabel.getTopY();
                        rightLabelBottom = rightLabelTop + layer.RightLabel.getHeight() - 1;

                        rightMinTopY = Math.Min(rightMinTopY, rightLabelTop);
                        rightMaxBottomY = Math.Max(rightMaxBottomY, rightLabelBottom);

                        // Draw the joining line and label
                        drawArea.line(rightLabelX, polygonY, baseX, polygonY + deltaY, layer.GetJoinLineColor(),
                            layer.GetJoinLineWidth());
                        layer.RightLabel.paint(drawArea);
                    }

                    // *** Left-side labels connected to the side of the pyramid by a line ***
                    if (isValid(layer.LeftLabel) && (leftEdge != null))
                    {
                        Vector3 normalLeftLabel = (topLayerNo == i) ? topPoint : null;
                        Vector3 leftLabelPoint = getDetailCenter(leftEdge, normalLeftLabel);
                        int polygonX = (int)transMatrix.MapX(leftLabelPoint.X);
                        int polygonY = (int)transMatrix.MapY(leftLabelPoint.Y);
                        int leftLabelX = polygonX - layer.GetPyramidGap();
                        int baseX = (int)transMatrix.MapX(polygonMinX) - layer.GetPyramidMargin();
                        layer.LeftLabel.SetOffset(baseX - layer.GetTextGap(), polygonY, 6);

                        // avoid collision with previously drawn labels
                        int leftLabelTop = layer.LeftLabel.getTopY();
                        int leftLabelBottom = leftLabelTop + layer.LeftLabel.getHeight() - 1;

                        int deltaY = 0;
                        if ((upVector.Y >= 0) && (leftLabelBottom > leftMinTopY))
                            deltaY = leftMinTopY - leftLabelBottom;
                        if ((upVector.Y < 0) && (leftLabelTop < leftMaxBottomY))
                            deltaY = leftMaxBottomY - leftLabelTop;

                        layer.LeftLabel.SetOffset(baseX - layer.GetTextGap(), polygonY + deltaY, 6);

                        leftLabelTop = layer.LeftLabel.getTopY();
                        leftLabelBottom = leftLabelTop + layer.LeftLabel.getHeight() - 1;

                        leftMinTopY = Math.Min(leftMinTopY, leftLabelTop);
                        leftMaxBottomY = Math.Max(leftMaxBottomY, leftLabelBottom);

                        // Draw the joining line and label
                        drawArea.line(leftLabelX, polygonY, baseX, polygonY + deltaY, layer.GetJoinLineColor(),
                            layer.GetJoinLineWidth());
                        layer.LeftLabel.paint(drawArea);
                    }
                }
            }
        }

        // Private methods
        private double sliceToAngle(int i, int slices)
        {
            return 2 * Math.PI * ((i - 0.5) / slices + 0.25);
        }

        private int nextNonEmptyLayerNo(int layerNo)
        {
            for (int i = layerNo + 1; i < layers.Length; ++i)
                if (!indeterminate(layers[i])) return i;
            return -1;
        }

        private bool isValid(TextBoxImpl2 box)
        {
            return !MathUtil.IsNullOrEmpty(box.getText()) && (box.getTextColor() != unchecked((int)0xff000000));
        }

        private bool indeterminate(PyramidLayer layer)
        {
            return (layer.Value == 0) || (layer.Value == 1.7e+308) || double.IsNaN(layer.Value);
        }

        // True if the shape has a tubular part
        private bool is3D()
        {
            return (pyramidTubeRadius > 0) || (pyramidTubeHeight > 0);
        }

        // True if the view is a front view
        private bool isStructuredPyramid()
        {
            return (elevation != 1.7e+308) && ((elevation % 180) == 0) &&
                   (isStdPyramid() || ((rotation % (360 / getNoOfSides())) == 0));
        }

        // Create a layer
        private void createLayer(double radius, double height, bool darker, PyramidLayer layer, int layerNo,
            Segment[] oldPolygons, Vector3[] basePoints, Vector3[] allPoints0, Segment[] newPolygons,
            int[] shadingEdgeColors, bool knifeEdge)
        {
            int slices = oldPolygons.Length;
            int borderColor = layer.GetBorderColor();
            int color = darker ? drawArea.adjustBrightness(layer.GetFillColor(), 0.9) : layer.GetFillColor();

            // Create the new top of the layer
            for (int j = 0; j < slices; ++j)
            {
                double a = sliceToAngle(j, slices);
                Vector3 pp = transMatrix.AddPrimaryPoint(Math.Cos(a) * radius, height, Math.Sin(a) * radius);
                newPolygons[j] = transMatrix.CreateEdge(allPoints0[j], pp, borderColor);
                if (knifeEdge)
                    newPolygons[j].mark |= 1;
                allPoints0[j] = pp;
            }

            Segment[] sidePolygons = new Segment[4];
            Vector3[] sideShadingPoints = (MathUtil.ArrayLength(basePoints) == slices) ? new Vector3[4] : null;
            for (int j = 0; j < slices; ++j)
            {
                int j2 = (j + 1) % slices;
                sidePolygons[0] = oldPolygons[j];
                sidePolygons[1] = newPolygons[j];
                oldPolygons[j] = transMatrix.CreateEdge(allPoints0[j], allPoints0[j2], borderColor);
                sidePolygons[2] = oldPolygons[j];
                sidePolygons[3] = newPolygons[j2];

                if (sideShadingPoints != null)
                {
                    sideShadingPoints[0] = basePoints[j2];
                    sideShadingPoints[1] = basePoints[j];
                    sideShadingPoints[2] = basePoints[j];
                    sideShadingPoints[3] = basePoints[j2];
                }

                SurfacePolygon polygon;
                if (isStdPyramid() && (slices > 2))
                {
                    polygon = transMatrix.CreateFace(sidePolygons, sideShadingPoints, color);
                    polygon.SetLighting(ambientIntensity * 2, diffuseIntensity * 2.8, specularIntensity * 2, shininess);
                }
                else
                {
                    polygon = transMatrix.CreateFace(sidePolygons, color);
                    if ((shadingType == ShadingMode.Lighting) || (MathUtil.ArrayLength(shadingEdgeColors) == 0))
                        polygon.SetLighting(ambientIntensity * 2, diffuseIntensity * 2, 0, 0);
                    else
                        polygon.SetShading(new LinearLightingShader(newPolygons[j].start,
                            newPolygons[j2].start, shadingEdgeColors));
                }

                if (knifeEdge)
                    polygon.ShadingStyle |= 1;
                polygon.LayerIndex = layerNo;
                layer.Elements.Add(polygon);
            }
        }

        // Compute the mid point of an edge, moved along the edge by the given offset
        private Vector3 getDetailCenter(Segment side, Vector3 normalCenter)
        {
            Vector3 begin = side.start;
            Vector3 end = side.end;
            Vector3 result = new Vector3((begin.X + end.X) / 2, (begin.Y + end.Y) / 2, (begin.Z + end.Z) / 2);
            if (normalCenter != null)
            {
                double v = normalCenter.Dot(end.X - begin.X, end.Y - begin.Y, end.Z - begin.Z);
                if (Math.Abs(v) > 1e-06)
                    v = normalCenter.Dot(normalCenter) / v;
                else
                    v = 0;
                result.X += v * (end.X - begin.X);
                result.Y += v * (end.Y - begin.Y);
                result.Z += v * (end.Z - begin.Z);
            }
            return result;
        }

        // Compute the center of a face, moved across the face by the given offset
        private Vector3 getNormalCenter(SurfacePolygon polygon, Vector3 normalCenter)
        {
            double dispX = 0;
            double dispY = 0;
            double dispZ = 0;

            Segment[] sides = polygon.Vertices;
            Vector3 point = sides[0].SharedPoint(sides[sides.Length - 1]);
            for (int i = 0; i < sides.Length; ++i)
            {
                Segment side = sides[i];
                point = ReferenceEquals(side.start, point) ? side.end : side.start;
                dispX += point.X;
                dispY += point.Y;
                dispZ += point.Z;
            }
            Vector3 result = new Vector3(dispX / sides.Length, dispY / sides.Length, dispZ / sides.Length);
            if (normalCenter == null)
                return result;

            Vector3 normal = polygon.ComputeNormal();
            Vector3 axis = new Vector3(normal.X, normal.Y, normal.Z).Cross(normalCenter);
            double v = axis.Dot(axis);
            if (Math.Abs(v) > 1e-06)
                v = normalCenter.Dot(normalCenter) / v;

            Vector3 common = axis.Cross(normal);
            result.X += v * common.X;
            result.Y += v * common.Y;
            result.Z += v * common.Z;

            return result;
        }

        internal string FormatDataLabel(int layerNo, string formatString, int defaultDataMode)
        {
            TemplateParser p = new TemplateParser(formatString, defaultDataMode);
            PyramidLayer layer = layers[layerNo];
            string field;
            while ((field = p.NextDirective()) != null)
            {
                if (field.Equals("label") || field.Equals("dataSetName"))
                    p.ReplaceCurrentTag(layer.Name);
                else if (field.Equals("value"))
                    p.ReplaceCurrentTag(numberFormat.Format(p.GetValue(), layer.Value));
                else if (field.Equals("percent"))
                {
                    string format = p.GetValue();
                    if (MathUtil.IsNullOrEmpty(format))
                        format = "2";
                    p.ReplaceCurrentTag(numberFormat.Format(format, layer.Value * 100 / totalValue));
                }
                else if (field.Equals("index") || field.Equals("dataSet"))
                    p.ReplaceCurrentTag(numberFormat.Format(p.GetValue(), layerNo));
                else
                    formatCustomAttr(p, numberFormat, -1, layerNo, field);
            }
            return p.ApplyFormat(numberFormat);
        }

        internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX,
            int offsetY)
        {
            if (MathUtil.isEmpty(layers) || (transMatrix == null) || (0 == totalValue))
                return null;

            // Hot spot disabled if url is set to "{disable}"
            if ((url != null) && url.Equals("{disable}"))
                return null;
            queryFormat = ImageMapUtil.ValueOrDefault(queryFormat, "index={index}&label={label}&value={value}&percent={percent}");

            // Combine the url and the queryFormat into a url format.
            url = ImageMapUtil.AppendQuery(url, queryFormat);

            // Find the first non-indeterminate layer
            int bottomLayerNo = 0;
            for (; (bottomLayerNo < layers.Length) && indeterminate(layers[bottomLayerNo]); ++bottomLayerNo)
            {
            }

            bool leftHalfFlag = upVector.Z >= 0;

            StringBuilder map = new StringBuilder();
            for (int i = 0; i < layers.Length; ++i)
            {
                int layerNo = leftHalfFlag ? (layers.Length - i - 1) : i;
                PyramidLayer layer = layers[layerNo];
                if (!indeterminate(layer))
                {
                    string url2 = FormatDataLabel(layerNo, url, 2);
                    string extraAttr2 = FormatDataLabel(layerNo, extraAttr, 1);
                    List<SurfacePolygon> polygons = layer.Elements;
                    bool drawBottom = (layerNo == bottomLayerNo) && (layer.BottomElement != null);
                    bool drawTop = (layer.TopElement != null) && (nextNonEmptyLayerNo(layerNo) < 0);
                    int noOfSides = getNoOfSides();

                    if (polygons.Count == 2 * noOfSides)
                    {
                        List<SurfacePolygon> polygons2 = polygons.GetRange(0, noOfSides);
                        if (drawBottom)
                            polygons2.Add(layer.BottomElement);
                        drawPolygons(map, polygons2, offsetX, offsetY, url2, extraAttr2);
                        polygons2.Clear();
                        polygons2.AddRange(polygons.GetRange(noOfSides, noOfSides));
                        if (drawTop)
                            polygons2.Add(layer.TopElement);
                        drawPolygons(map, polygons2, offsetX, offsetY, url2, extraAttr2);
                    }
                    else
                    {
                        if (drawBottom || drawTop)
                            polygons = polygons.GetRange(0, polygons.Count);
                        if (drawBottom)
                            polygons.Insert(0, layer.BottomElement);
                        if (drawTop)
                            polygons.Add(layer.TopElement);
                        drawPolygons(map, polygons, offsetX, offsetY, url2, extraAttr2);
                    }

                    if (isValid(layer.LeftLabel))
                        ImageMapUtil.a(map, layer.LeftLabel.GetImageCorners(), offsetX, offsetY, url2, extraAttr2);
                    if (isValid(layer.RightLabel))
                        ImageMapUtil.a(map, layer.RightLabel.GetImageCorners(), offsetX, offsetY, url2, extraAttr2);
                }
            }
            return map.ToString();
        }

        private void drawPolygons(StringBuilder map, List<SurfacePolygon> polygons, int offsetX, int offsetY,
            string url2, string extraAttr2)
        {
            // Need at least one edge to plot the hot spot
            List<Segment> outline = transMatrix.BuildOutline(polygons);
            if ((outline == null) || (outline.Count == 0)) return;

            // The corners of the outline are the points shared by adjacent edges.
            int[] points = new int[outline.Count * 2];
            for (int i = 0; i < outline.Count; ++i)
            {
                Segment side = outline[i];
                Segment previous = outline[(i == 0) ? (outline.Count - 1) : (i - 1)];
                Vector3 point = side.SharedPoint(previous);
                points[i * 2] = (int)MathUtil.Round(transMatrix.MapX(point.X));
                points[i * 2 + 1] = (int)MathUtil.Round(transMatrix.MapY(point.Y));
            }

            ImageMapUtil.a(map, points, offsetX, offsetY, url2, extraAttr2);
        }

        private enum ShadingMode
        {
            Solid = 0,
            Gradient = 1,
            Lighting = 2
        }
    }
}
