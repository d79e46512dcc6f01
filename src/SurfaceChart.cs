/*
 * Builds and draws a shaded 3D surface from x, y and z arrays plus optional color values, using
 * 1.7e+308 as the no-value marker that every later step tests for. onLayoutContents fits the data
 * to the axis ranges, either keeps the data points as the grid or resamples them onto a regular
 * grid through smoothSurface, and projects each defined grid point into m_points, leaving null
 * where a value is missing. onPaintContents sorts the cells from farthest to nearest, fills each
 * cell as two triangles with lighting and color-axis or texture brushes, and records in depth
 * buffers which triangle covers each pixel. It then draws contours, axis grid lines, marks and
 * surface lines, hiding their covered parts by depth tests. Layout must run before painting,
 * because painting returns at once while m_points is null, and getValuesAtPixel reads the cell
 * order and viewer position stored by the last paint.
 */
using System;
using System.Collections.Generic;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// <para>A SurfaceChart represents a chart where data are plotted as a surface in a 3D space.</para>
    ///
    /// <para>The data consist of x coordinates, y coordinates and a grid of z values stored row by row,
    /// so that for N x coordinates the z value at (xData[i], yData[j]) is zData[j * N + i]. An optional
    /// color data array of the same size as the z data can be used to color the surface.</para>
    /// </summary>
    public partial class SurfaceChart : ThreeDChart
    {
        /// <summary>
        /// Marks a color as absent: isVisible treats it as not drawn, the grid and contour colors
        /// start at it, and m_texture or m_textureBrush equal to it means no texture or no brush
        /// built yet.
        /// </summary>
        private const int TransparentColor = -16777216;
        /// <summary>
        /// Shininess given to both the front and the back lighting until setLighting or
        /// setBackSideLighting changes it.
        /// </summary>
        private const int DefaultShininess = 8;
        /// <summary>
        /// Upper bound on the automatic grid size per axis when scattered data are resampled
        /// without an explicit resolution; see the clamp in onLayoutContents.
        /// </summary>
        private const int MaxSmoothResolution = 100;
        /// <summary>
        /// Key stored in m_cellOrder for a cell with a missing corner. Being next to long.MinValue
        /// it sorts before the keys of real cells, so after Array.Sort and Array.Reverse the empty
        /// cells sit at the end, and every loop over m_cellOrder skips it.
        /// </summary>
        private const long EmptyCell = long.MinValue + 1;

        //front side lighting
        private double m_ambient;
        /// <summary>
        /// Front lighting values; lightingShade doubles them before Projector.ComputeLighting, and
        /// backSideColor compares ambient plus 0.7 times diffuse against the same sum for the back
        /// side.
        /// </summary>
        private double m_diffuse;
        private double m_specular;
        private double m_shininess;

        //shading mode: 0 - smooth surface, 1 - triangle flat, 2 - triangle detail, 3 - wireframe with diagonals,
        //4 - wireframe along x and y only
        private int m_shadingMode;
        /// <summary>
        /// Line width for the wireframe modes 3 and 4, passed to each drawWireSegment call.
        /// </summary>
        private int m_wireWidth;

        //back side brightness, color or lighting
        private double m_backAmbient;
        /// <summary>
        /// m_backAmbient and m_backDiffuse double as a mode switch: m_backAmbient equal to 1.7e+308
        /// means a fixed back color whose 32-bit value is kept in m_backDiffuse; otherwise
        /// m_backDiffuse equal to 1.7e+308 means the front lighting scaled by the brightness in
        /// m_backAmbient; otherwise both are real back-side intensities. lightingShade and
        /// backSideColor decode them in that order.
        /// </summary>
        private double m_backDiffuse;
        private double m_backSpecular;
        private double m_backShininess;

        private double[] m_xData;     // x data series
        private double[] m_yData;     // y data series
        /// <summary>
        /// Row by row, the z value for grid point (x index i, y index j) is at j * (x count) + i;
        /// 1.7e+308 marks a missing value. onLayoutContents may replace the array with a resampled
        /// or reordered grid.
        /// </summary>
        private double[] m_zData;     // z data series
        /// <summary>
        /// When present it has the same length and layout as m_zData; layout reorders or resamples
        /// both together.
        /// </summary>
        private double[] m_cData;     // color data series (may be null)
        private double[] m_xCoor;     // x pixel coordinates of the grid
        /// <summary>
        /// m_xCoor and m_yCoor are filled in onLayoutContents or smoothSurface; m_yCoor is
        /// afterwards flipped to PlotDepth minus the coordinate.
        /// </summary>
        private double[] m_yCoor;     // y pixel coordinates of the grid
        /// <summary>
        /// Indexed [x index][y index]; a null entry means the grid point has no z value, and every
        /// cell touching it is skipped when filling, contouring and hit testing.
        /// </summary>
        private Vector3[][] m_points;       // matrix of 3D coordinates

        /// <summary>
        /// Viewer position in plot x and depth, saved by onPaintContents and reused by
        /// getValuesAtPixel to pick which triangle of a cell is nearer.
        /// </summary>
        private double m_viewCenterX;       // viewer position x
        private double m_viewCenterZ;       // viewer position z

        /// <summary>
        /// Each key packs the rounded squared distance into the high 32 bits, the x index into bits
        /// 16 to 31 and the y index into bits 0 to 15, so both indexes must stay below 65536.
        /// </summary>
        private long[] m_cellOrder; // surface cells sorted from back to front
        /// <summary>
        /// A value above 1 forces resampling to that many grid points; 0, the default, leaves the
        /// grid size to the data.
        /// </summary>
        private int m_xSamples;      // x smoothing resolution
        private int m_ySamples;      // y smoothing resolution
        /// <summary>
        /// m_smooth and m_colorSmooth are passed as the last argument of the z and color
        /// interpolation calls respectively.
        /// </summary>
        private bool m_smooth;    // smooth interpolation of the surface
        private bool m_colorSmooth;    // smooth interpolation of the colors

        /// <summary>
        /// These overlay colors start as TransparentColor, which isVisible reports as not drawn,
        /// until a setter replaces them.
        /// </summary>
        private int m_majorXGridColor;
        private int m_majorYGridColor;
        private int m_contourColor;
        private int m_wContourColor;
        private int m_minorXGridColor;
        private int m_minorYGridColor;
        private int m_minorContourColor;
        private int m_minorWContourColor;
        private int m_xDataGridColor;
        private int m_yDataGridColor;
        /// <summary>
        /// Zero until getDynamicColor first allocates the dynamic color; that one handle is then
        /// passed to ApplyColorAxisEffect for every gradient triangle and line.
        /// </summary>
        private int m_dynamicColor;
        /// <summary>
        /// Texture pattern, or TransparentColor for none; fillTriangle and drawWireSegment test it
        /// before building texture brushes.
        /// </summary>
        private int m_texture;
        /// <summary>
        /// Brush last built from the texture, or TransparentColor when none has been built since
        /// setSurfaceTexture; textureBrush and lineTextureBrush hand the old one to
        /// drawArea.reuseBrush before making a new one.
        /// </summary>
        private int m_textureBrush;
        /// <summary>
        /// For filled triangles a negative value paints the value color under the texture and a
        /// positive one paints it over the texture; for wire segments the values 2 and 8 play those
        /// roles; any other value draws the texture only.
        /// </summary>
        private int m_texturePaintOrder;
        /// <summary>
        /// When true, onPaintContents draws the flattened surface on a horizontal plane before
        /// drawing the surface itself.
        /// </summary>
        private bool m_xyProjection;

        //Lines superimposed on the surface.
        private List<SurfaceLine> m_surfaceLines = new List<SurfaceLine>();

        /// <summary>
        /// Create a SurfaceChart object of the specified size.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        /// <param name="bgColor">The background color of the chart.</param>
        /// <param name="edgeColor">The border color of the chart.</param>
        /// <param name="raisedEffect">Specify non-zero to get a raised border effect.</param>
        public SurfaceChart(int width, int height, int bgColor, int edgeColor, int raisedEffect) :
            base(width, height, bgColor, edgeColor, raisedEffect)
        {
            // Defaults: front ambient and diffuse 0.5, specular 1, smooth shading, back side in
            // brightness mode at 0.5, no data, no resolution forced and every overlay color off.
            m_ambient = 0.5;
            m_diffuse = 0.5;
            m_specular = 1;
            m_shininess = DefaultShininess;
            m_shadingMode = 0;
            m_wireWidth = 1;
            m_backAmbient = 0.5;
            m_backDiffuse = 1.7e+308;
            m_backSpecular = 0;
            m_backShininess = DefaultShininess;
            m_xData = null;
            m_yData = null;
            m_zData = null;
            m_cData = null;
            m_xCoor = null;
            m_yCoor = null;
            m_points = null;
            m_viewCenterX = 0;
            m_viewCenterZ = 0;
            m_cellOrder = null;
            m_xSamples = 0;
            m_ySamples = 0;
            m_smooth = true;
            m_colorSmooth = true;
            m_dynamicColor = 0;
            m_texture = TransparentColor;
            m_textureBrush = TransparentColor;
            m_majorXGridColor = TransparentColor;
            m_minorXGridColor = TransparentColor;
            m_majorYGridColor = TransparentColor;
            m_minorYGridColor = TransparentColor;
            m_contourColor = TransparentColor;
            m_minorContourColor = TransparentColor;
            m_wContourColor = TransparentColor;
            m_minorWContourColor = TransparentColor;
            m_xDataGridColor = TransparentColor;
            m_yDataGridColor = TransparentColor;
            m_xyProjection = false;
        }

        /// <summary>
        /// Create a SurfaceChart object of the specified size.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        /// <param name="bgColor">The background color of the chart.</param>
        /// <param name="edgeColor">The border color of the chart.</param>
        public SurfaceChart(int width, int height, int bgColor, int edgeColor)
            : this(width, height, bgColor, edgeColor, 0)
        {
        }

        /// <summary>
        /// Create a SurfaceChart object of the specified size.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        /// <param name="bgColor">The background color of the chart.</param>
        public SurfaceChart(int width, int height, int bgColor)
            : this(width, height, bgColor, TransparentColor, 0)
        {
        }

        /// <summary>
        /// Create a SurfaceChart object of the specified size.
        /// </summary>
        /// <param name="width">The width of the chart in pixels.</param>
        /// <param name="height">The height of the chart in pixels.</param>
        public SurfaceChart(int width, int height)
            : this(width, height, -65536, TransparentColor, 0)
        {
        }

        /// <summary>
        /// <para>Set up the lighting conditions of the scene.</para>
        ///
        /// <para>The default values are 0.5, 0.5, 1 and 8. Negative arguments leave the
        /// corresponding setting unchanged.</para>
        /// </summary>
        /// <param name="ambientIntensity">The ambient light intensity.</param>
        /// <param name="diffuseIntensity">The diffuse light intensity.</param>
        /// <param name="specularIntensity">The specular light intensity.</param>
        /// <param name="shininess">
        /// The shininess of the material. The larger the value, the shinier the
        /// material is. The default value is 8.
        /// </param>
        public virtual void setLighting(double ambientIntensity, double diffuseIntensity, double specularIntensity,
            double shininess)
        {
            // Each argument is tested on its own, so one call can change some settings and keep
            // the rest; for example setLighting(-1, 0.8, -1, -1) alters only the diffuse
            // intensity.
            if (ambientIntensity >= 0)
                m_ambient = ambientIntensity;

            if (diffuseIntensity >= 0)
                m_diffuse = diffuseIntensity;

            if (specularIntensity >= 0)
                m_specular = specularIntensity;

            if (shininess >= 0)
                m_shininess = shininess;
        }

        /// <summary>
        /// <para>Set the shading mode and wireframe width.</para>
        /// </summary>
        /// <param name="shadingMode">
        /// <para>The shading mode where:</para>
        ///
        /// <para>0 - draws a smoothly shaded 3D surface.</para>
        ///
        /// <para>1 - draws each triangle in constant color (triangle flat shading).</para>
        ///
        /// <para>2 - shades each cell in constant color, or each triangle if its two triangles
        /// face different sides (triangle detail shading).</para>
        ///
        /// <para>3 - draws a wire frame including the cell diagonals.</para>
        ///
        /// <para>4 - draws a wire frame along the x and y directions only.</para>
        /// </param>
        /// <param name="wireWidth">
        /// The width of the wire frame, in pixel units, when the shading mode is 3 or 4. It is
        /// ignored for shading modes 0, 1 or 2.
        /// </param>
        public virtual void setShadingMode(int shadingMode, int wireWidth)
        {
            // Both values are stored unchecked. Painting treats 3 and 4 as wireframe, 1 and 2 as
            // the flat modes, and any other value as smooth shading.
            m_shadingMode = shadingMode;
            m_wireWidth = wireWidth;
        }
        /// <summary>
        /// <para>Set the shading mode.</para>
        /// </summary>
        /// <param name="shadingMode">
        /// <para>The shading mode where:</para>
        ///
        /// <para>0 - draws a smoothly shaded 3D surface.</para>
        ///
        /// <para>1 - draws each triangle in constant color (triangle flat shading).</para>
        ///
        /// <para>2 - shades each cell in constant color, or each triangle if its two triangles
        /// face different sides (triangle detail shading).</para>
        ///
        /// <para>3 - draws a wire frame including the cell diagonals.</para>
        ///
        /// <para>4 - draws a wire frame along the x and y directions only.</para>
        /// </param>
        public virtual void setShadingMode(int shadingMode)
        {
            setShadingMode(shadingMode, 1);
        }

        /// <summary>
        /// <para>Adds a line superimposed on the surface with the same coordinate
        /// system as the surface.</para>
        /// </summary>
        /// <param name="x0">The starting x axis coordinate of the line.</param>
        /// <param name="y0">The starting y axis coordinate of the line.</param>
        /// <param name="x1">The ending x axis coordinate of the line.</param>
        /// <param name="y1">The ending y axis coordinate of the line.</param>
        /// <param name="color">The color of the line.</param>
        /// <param name="lineWidth">The width of the line in pixels.</param>
        /// <param name="side">The side of the surface the line belongs to.</param>
        public virtual void addSurfaceLine(double x0, double y0, double x1, double y1, int color, int lineWidth, int side)
        {
            // Lines are kept in the order added; drawSurfaceLines walks that order and can join a
            // line with the following one into one polyline.
            m_surfaceLines.Add(new SurfaceLine
            {
                StartX = x0,
                StartY = y0,
                EndX = x1,
                EndY = y1,
                LineColor = color,
                LineWidth = lineWidth,
                LineSide = side
            });
        }

        /// <summary>
        /// <para>Adds a line superimposed on the surface with the same coordinate
        /// system as the surface.</para>
        /// </summary>
        /// <param name="x0">The starting x axis coordinate of the line.</param>
        /// <param name="y0">The starting y axis coordinate of the line.</param>
        /// <param name="x1">The ending x axis coordinate of the line.</param>
        /// <param name="y1">The ending y axis coordinate of the line.</param>
        /// <param name="color">The color of the line.</param>
        /// <param name="lineWidth">The width of the line in pixels.</param>
        public virtual void addSurfaceLine(double x0, double y0, double x1, double y1, int color, int lineWidth)
        {
            addSurfaceLine(x0, y0, x1, y1, color, lineWidth, 0);
        }
        /// <summary>
        /// <para>Adds a line superimposed on the surface with the same coordinate
        /// system as the surface.</para>
        /// </summary>
        /// <param name="x0">The starting x axis coordinate of the line.</param>
        /// <param name="y0">The starting y axis coordinate of the line.</param>
        /// <param name="x1">The ending x axis coordinate of the line.</param>
        /// <param name="y1">The ending y axis coordinate of the line.</param>
        /// <param name="color">The color of the line.</param>
        public virtual void addSurfaceLine(double x0, double y0, double x1, double y1, int color)
        {
            addSurfaceLine(x0, y0, x1, y1, color, 1, 0);
        }

        /// <summary>
        /// <para>Apply a texture to the surface.</para>
        /// </summary>
        public virtual void setSurfaceTexture(int texture, int paintOrder = 0)
        {
            // Clearing m_textureBrush makes the next textureBrush call skip reuseBrush for a brush
            // made from the previous texture and build a fresh one.
            m_texture = texture;
            m_textureBrush = TransparentColor;
            m_texturePaintOrder = paintOrder;
        }
        /// <summary>
        /// <para>Apply a texture to the surface.</para>
        /// </summary>
        public virtual void setSurfaceTexture(int texture)
        {
            setSurfaceTexture(texture, 0);
        }
        /// <summary>
        /// <para>Enable or disable drawing the projection of the surface on the xy plane.</para>
        /// </summary>
        public virtual void addXYProjection(bool b = true)
        {
            // Only stored; onPaintContents reads it on each paint.
            m_xyProjection = b;
        }
        /// <summary>
        /// Set the colors of the axis grid lines drawn on the surface along the x and y axes.
        /// </summary>
        public virtual void setSurfaceAxisGrid(int majorXGridColor, int majorYGridColor, int minorXGridColor,
            int minorYGridColor)
        {
            // -1 means not given. Missing colors are filled in a chain: major y from major x,
            // minor x from major x, minor y from the resulting major y. For example (c, -1, -1,
            // -1) sets all four to c, and (c, d, -1, -1) gives minor x c and minor y d. A field
            // stays unchanged only when its chain ends at -1.
            if (majorYGridColor == -1)
                majorYGridColor = majorXGridColor;

            if (minorXGridColor == -1)
                minorXGridColor = majorXGridColor;

            if (minorYGridColor == -1)
                minorYGridColor = majorYGridColor;

            if (majorXGridColor != -1)
                m_majorXGridColor = majorXGridColor;

            if (majorYGridColor != -1)
                m_majorYGridColor = majorYGridColor;

            if (minorXGridColor != -1)
                m_minorXGridColor = minorXGridColor;

            if (minorYGridColor != -1)
                m_minorYGridColor = minorYGridColor;
        }

        /// <summary>
        /// Set the colors of the axis grid lines drawn on the surface along the x and y axes.
        /// </summary>
        public virtual void setSurfaceAxisGrid(int majorXGridColor, int majorYGridColor, int minorXGridColor)
        {
            setSurfaceAxisGrid(majorXGridColor, majorYGridColor, minorXGridColor, -1);
        }

        /// <summary>
        /// Set the colors of the axis grid lines drawn on the surface along the x and y axes.
        /// </summary>
        public virtual void setSurfaceAxisGrid(int majorXGridColor, int majorYGridColor)
        {
            setSurfaceAxisGrid(majorXGridColor, majorYGridColor, -1, -1);
        }

        /// <summary>
        /// Set the colors of the axis grid lines drawn on the surface along the x and y axes.
        /// </summary>
        public virtual void setSurfaceAxisGrid(int majorXGridColor)
        {
            setSurfaceAxisGrid(majorXGridColor, -1, -1, -1);
        }

        /// <summary>
        /// Set the colors of the grid lines joining the data points of the surface.
        /// </summary>
        public virtual void setSurfaceDataGrid(int xGridColor, int yGridColor)
        {
            // As in setSurfaceAxisGrid, -1 means not given; a missing y color copies the x color,
            // and a field stays unchanged only if its final value is still -1.
            if (yGridColor == -1)
                yGridColor = xGridColor;

            if (xGridColor != -1)
                m_xDataGridColor = xGridColor;

            if (yGridColor != -1)
                m_yDataGridColor = yGridColor;
        }

        /// <summary>
        /// Set the colors of the grid lines joining the data points of the surface.
        /// </summary>
        public virtual void setSurfaceDataGrid(int xGridColor)
        {
            setSurfaceDataGrid(xGridColor, -1);
        }

        /// <summary>
        /// Set the z contour color of the surface chart.
        /// </summary>
        public virtual void setContourColor(int contourColor, int minorContourColor)
        {
            // A missing minor color copies the major color, so setContourColor(c) sets both; -1
            // for both leaves both unchanged.
            if (minorContourColor == -1)
                minorContourColor = contourColor;

            if (contourColor != -1)
                m_contourColor = contourColor;

            if (minorContourColor != -1)
                m_minorContourColor = minorContourColor;
        }

        /// <summary>
        /// Set the z contour color of the surface chart.
        /// </summary>
        public virtual void setContourColor(int contourColor)
        {
            setContourColor(contourColor, -1);
        }

        /// <summary>
        /// Set the color contour color of the surface chart.
        /// </summary>
        public virtual void setWContourColor(int contourColor, int minorContourColor)
        {
            // Same fallback as setContourColor, applied to the contours of the color data, which
            // painting draws only when color data are present.
            if (minorContourColor == -1)
                minorContourColor = contourColor;

            if (contourColor != -1)
                m_wContourColor = contourColor;

            if (minorContourColor != -1)
                m_minorWContourColor = minorContourColor;
        }

        /// <summary>
        /// Set the color contour color of the surface chart.
        /// </summary>
        public virtual void setWContourColor(int contourColor)
        {
            setWContourColor(contourColor, -1);
        }

        /// <summary>
        /// Set the brightness level of the back side.
        /// </summary>
        public virtual void setBackSideBrightness(double brightness)
        {
            // Switches to brightness mode by putting the 1.7e+308 marker in m_backDiffuse;
            // lightingShade then lights the back with the front parameters scaled by this
            // brightness, and backSideColor adjusts line colors by it.
            m_backAmbient = brightness;
            m_backDiffuse = 1.7e+308;
        }

        /// <summary>
        /// Set the color of the back side.
        /// </summary>
        public virtual void setBackSideColor(int color)
        {
            // Switches to fixed-color mode: the marker goes into m_backAmbient and the color,
            // masked to its unsigned 32-bit value, is kept in m_backDiffuse. backSideColor and
            // fillTriangle read it back through long and the same mask, so a color of -1 is stored
            // as 4294967295 and comes back as -1.
            m_backAmbient = 1.7e+308;
            m_backDiffuse = color & 4294967295L;
        }

        /// <summary>
        /// Set the lighting parameters on the back side of the surface.
        /// </summary>
        public virtual void setBackSideLighting(double ambientLight, double diffuseLight, double specularLight,
            double shininess)
        {
            // Negative arguments keep the current field, so leaving ambientLight negative also
            // keeps whatever mode marker m_backAmbient holds. With real values in both fields,
            // lightingShade uses the back parameters directly and backSideColor scales line colors
            // by the ratio of back to front intensity.
            if (ambientLight >= 0)
                m_backAmbient = ambientLight;

            if (diffuseLight >= 0)
                m_backDiffuse = diffuseLight;

            if (specularLight >= 0)
                m_backSpecular = specularLight;

            if (shininess >= 0)
                m_backShininess = shininess;
        }

        /// <summary>
        /// <para>Set the 3D surface data.</para>
        /// </summary>
        public virtual void setData(double[] xData, double[] yData, double[] zData)
        {
            setData(xData, yData, zData, null);
        }

        /// <summary>
        /// <para>Set the 3D surface data, with an additional data series used to color the surface.</para>
        /// </summary>
        public virtual void setData(double[] xData, double[] yData, double[] zData, double[] cData)
        {
            // The x, y and z fields are rebuilt from the arguments on every call, with 1.7e+308
            // given as the replacement for NaN so that missing entries carry the same marker the
            // layout code tests for.
            m_xData = MathUtil.ReplaceNaN(MathUtil.CloneArray<double>(xData), 1.7e+308);
            m_yData = MathUtil.ReplaceNaN(MathUtil.CloneArray<double>(yData), 1.7e+308);
            m_zData = MathUtil.ReplaceNaN(MathUtil.CloneArray<double>(zData), 1.7e+308);
            m_cData = null;

            // m_cData is cleared first, so a call without color data drops the color of an earlier
            // call; color is kept only when the argument is non-empty.
            if (MathUtil.ArrayLength(cData) > 0)
            {
                m_cData = MathUtil.a<double>(cData, MathUtil.ArrayLength(zData), true);

                for (int i = 0; i < m_cData.Length; i++)
                {
                    // Missing or NaN color values become 0 rather than the no-value marker, so
                    // every grid point keeps a usable color value.
                    if (double.IsNaN(m_cData[i]) || (m_cData[i] == 1.7e+308))
                        m_cData[i] = 0;
                }

                colorAxis().syncAxis(null);
            }

            ImageMapUtil.a(ref m_xData, ref m_yData, ref m_zData, ref m_cData);
        }

        /// <summary>
        /// <para>Set the resolution and type of interpolation used to build the 3D surface.</para>
        /// </summary>
        /// <param name="xSamples">The number of grid points in the x direction. Interpolation is
        /// performed when both the x and y resolutions are greater than 1.</param>
        /// <param name="ySamples">The number of grid points in the y direction. A value of 1 or
        /// less means the same as <paramref name="xSamples"/>.</param>
        /// <param name="isSmooth">Whether the surface is interpolated smoothly.</param>
        /// <param name="isColorSmooth">Whether the color data are interpolated smoothly.</param>
        public virtual void setInterpolation(int xSamples, int ySamples, bool isSmooth, bool isColorSmooth)
        {
            // A ySamples of 1 or less reuses xSamples, so setInterpolation(40) asks for a 40 by 40
            // grid.
            m_xSamples = xSamples;
            m_ySamples = ((ySamples <= 1) ? xSamples : ySamples);
            m_smooth = isSmooth;
            m_colorSmooth = isColorSmooth;
        }
        /// <summary>
        /// <para>Set the resolution and type of interpolation used to build the 3D surface.</para>
        /// </summary>
        /// <param name="xSamples">The number of grid points in the x direction.</param>
        /// <param name="ySamples">The number of grid points in the y direction.</param>
        /// <param name="isSmooth">Whether the surface and the colors are interpolated smoothly.</param>
        public virtual void setInterpolation(int xSamples, int ySamples, bool isSmooth)
        {
            setInterpolation(xSamples, ySamples, isSmooth, isSmooth);
        }
        /// <summary>
        /// <para>Set the resolution of the smooth interpolation used to build the 3D surface.</para>
        /// </summary>
        /// <param name="xSamples">The number of grid points in the x direction.</param>
        /// <param name="ySamples">The number of grid points in the y direction.</param>
        public virtual void setInterpolation(int xSamples, int ySamples)
        {
            setInterpolation(xSamples, ySamples, true, true);
        }
        /// <summary>
        /// <para>Set the resolution of the smooth interpolation used to build the 3D surface. The
        /// same resolution is used in the x and y directions.</para>
        /// </summary>
        /// <param name="xSamples">The number of grid points in each direction.</param>
        public virtual void setInterpolation(int xSamples)
        {
            setInterpolation(xSamples, -1, true, true);
        }

        internal override void onLayoutContents()
        {
            // Clearing m_points first means any early return below leaves nothing to paint, since
            // onPaintContents returns while m_points is null.
            m_points = null;

            int y_size = MathUtil.ArrayLength(m_yData);
            int z_size = MathUtil.ArrayLength(m_zData);
            int x_size = MathUtil.ArrayLength(m_xData);

            // At least one axis needs two or more values and z needs three or more; a missing axis
            // array is rebuilt below from the z count.
            if (((x_size < 2) && (y_size < 2)) || (z_size < 3))
                return;

            // With no x values, y has at least two entries here because of the check above, so the
            // division is by a count of 2 or more; x becomes 0, 1, 2, ... For example 12 z values
            // and 3 y values give x = 0 to 3.
            if (x_size == 0)
            {
                x_size = z_size / y_size;
                if (x_size < 2)
                    return;

                m_xData = new double[x_size];
                for (int i = 0; i < x_size; ++i)
                    m_xData[i] = i;
            }

            // Same for missing y, dividing by the x count, which is at least 2 by this point.
            if (y_size == 0)
            {
                y_size = z_size / x_size;
                if (y_size < 2)
                    return;

                m_yData = new double[y_size];
                for (int i = 0; i < y_size; ++i)
                    m_yData[i] = i;
            }

            // The data extent is given to the axes first, and the range the axes settle on is read
            // back as new_x_min and the rest.
            double old_x_min = ArrayMath.MinOf(m_xData);
            double old_x_max = ArrayMath.MaxOf(m_xData);
            double old_y_min = ArrayMath.MinOf(m_yData);
            double old_y_max = ArrayMath.MaxOf(m_yData);
            xAxis().RefreshLabels(old_x_min, old_x_max);
            yAxis().RefreshLabels(old_y_min, old_y_max);

            double new_x_min = xAxis().getMinValue();
            double new_x_max = xAxis().getMaxValue();
            double new_y_min = yAxis().getMinValue();
            double new_y_max = yAxis().getMaxValue();

            // When either old x bound fails the MathUtil.a test against the new x range, each
            // present x value that also fails it is set to the no-value marker, which keeps it out
            // of the grid or point list later.
            if (!MathUtil.a(new_x_min, old_x_min, new_x_max, 0.0001) ||
                !MathUtil.a(new_x_min, old_x_max, new_x_max, 0.0001)) {
                for (int i = 0; i < m_xData.Length; ++i) {
                    if ((m_xData[i] != 1.7e+308) && !MathUtil.a(new_x_min, m_xData[i], new_x_max, 0.0001))
                        m_xData[i] = 1.7e+308;
                }
            }

            // Same treatment for y values against the y axis range.
            if (!MathUtil.a(new_y_min, old_y_min, new_y_max, 0.0001) ||
                !MathUtil.a(new_y_min, old_y_max, new_y_max, 0.0001)) {
                for (int i = 0; i < m_yData.Length; ++i) {
                    if ((m_yData[i] != 1.7e+308) && !MathUtil.a(new_y_min, m_yData[i], new_y_max, 0.0001))
                        m_yData[i] = 1.7e+308;
                }
            }

            // More grid positions than z values means the arrays are parallel point lists rather
            // than a full grid, so the data must be resampled; the long cast keeps the product
            // from overflowing int. For example 100 x, 100 y and 100 z values are scattered
            // points, while 4 x, 3 y and 12 z form a grid.
            bool sample_over_range = ((long)x_size * y_size > z_size);
            bool need_interpolation = sample_over_range;
            // For a full grid every x or y failing the range test is marked missing, and
            // normalizeData then removes those columns and rows and sorts the rest.
            if (!need_interpolation) {
                for (int i = 0; i < m_xData.Length; ++i) {
                    if (!MathUtil.a(new_x_min, m_xData[i], new_x_max, 0.0001))
                        m_xData[i] = 1.7e+308;
                }

                for (int i = 0; i < m_yData.Length; ++i) {
                    if (!MathUtil.a(new_y_min, m_yData[i], new_y_max, 0.0001))
                        m_yData[i] = 1.7e+308;
                }

                normalizeData();

                // Sizes are read again because normalizeData may replace the arrays with smaller
                // ones or clear them.
                y_size = MathUtil.ArrayLength(m_yData);
                z_size = MathUtil.ArrayLength(m_zData);
                x_size = MathUtil.ArrayLength(m_xData);
                if ((x_size < 2) || (y_size < 2) || (z_size < 3))
                    return;
                // A grid with any missing z still needs interpolation to fill the holes.
                need_interpolation = Array.IndexOf(m_zData, 1.7e+308) != -1;
            }

            // Resampling happens when both resolutions were set above 1, or when the data require
            // it as point lists or as a grid with holes.
            if (((m_xSamples > 1) && (m_ySamples > 1)) | need_interpolation) {
                // the automatic resolution cannot exceed MaxSmoothResolution in each axis
                if (m_xSamples > 1)
                    x_size = m_xSamples;
                else if (sample_over_range)
                    x_size = MathUtil.Clamp(2, PlotWidth / 8, MaxSmoothResolution);

                if (m_ySamples > 1)
                    y_size = m_ySamples;
                else if (sample_over_range)
                    y_size = MathUtil.Clamp(2, PlotDepth / 8, MaxSmoothResolution);

                // Interpolate the data set onto the sample grid
                double[] new_z_buf = new double[x_size * y_size];
                // The scale of 256 gives smoothSurface sub-cell precision. It fills new_z_buf row
                // by row, sets m_xCoor and m_yCoor, and replaces m_cData when color data exist; on
                // failure layout stops with m_points still null.
                if (!smoothSurface(new_z_buf, x_size, 256))
                    return;

                // From here on m_zData is the x_size by y_size sample grid.
                m_zData = new_z_buf;
            } else {
                // No interpolation - the sample points are the data points
                m_xCoor = new double[x_size];
                // Without resampling the grid points are the data points, mapped to pixels by the
                // axes.
                m_yCoor = new double[y_size];
                for (int j = 0; j < x_size; ++j)
                    m_xCoor[j] = xAxis().ToCoordinate(m_xData[j]);

                for (int i = 0; i < y_size; ++i)
                    m_yCoor[i] = yAxis().ToCoordinate(m_yData[i]);
            }

            // One array per x position, each with an entry per y position; entries stay null until
            // the projection step below.
            m_points = new Vector3[x_size][];
            for (int j0 = 0; j0 < m_points.Length; ++j0)
                m_points[j0] = new Vector3[y_size];

            // Calculate the z range
            double zMin = ArrayMath.MinOf(m_zData);
            // The z axis labels are refreshed from the data extent, and the color axis from the
            // color data or, when there are none, from z.
            double zMax = ArrayMath.MaxOf(m_zData);
            zAxis().RefreshLabels(zMin, zMax);

            // Calculate the color range
            bool hasColor = (MathUtil.ArrayLength(m_cData) > 0);
            if (hasColor) {
                double colorMin = ArrayMath.MinOf(m_cData);
                double colorMax = ArrayMath.MaxOf(m_cData);
                colorAxis().RefreshLabels(colorMin, colorMax);
            }
            else
                colorAxis().RefreshLabels(zMin, zMax);

            // Called after the label ranges are refreshed and before getMinValue and ToCoordinate
            // are used for clipping and projection below.
            xAxis().SyncFromParent();
            yAxis().SyncFromParent();
            zAxis().SyncFromParent();
            if (hasColor)
                colorAxis().SyncFromParent();

            //clip data values to lie within the axis ranges
            double new_z_min = zAxis().getMinValue();
            double new_z_max = zAxis().getMaxValue();
            // If the data extent fails the test against the final z range, present z values are
            // clamped into it, so a surface rising above the axis top is flattened there instead
            // of cut away.
            if (!MathUtil.a(new_z_min, zMin, new_z_max, 0.0001) ||
                !MathUtil.a(new_z_min, zMax, new_z_max, 0.0001)) {
                for (int i = 0; i < m_zData.Length; ++i) {
                    double v = m_zData[i];
                    if (v != 1.7e+308)
                        m_zData[i] = MathUtil.Clamp(new_z_min, v, new_z_max);
                }
            }

            //reverse the y coordinates
            for (int i = 0; i < y_size; ++i)
                m_yCoor[i] = PlotDepth - m_yCoor[i];

            // After the flip, if exactly one of the x and y coordinate arrays runs downward, the y
            // order is reversed: y coordinates, y values and whole rows of z and color are swapped
            // end to end, so both coordinate arrays then run in the same direction.
            if (m_yCoor[0] > m_yCoor[y_size - 1] ^ m_xCoor[0] > m_xCoor[x_size - 1]) {
                Array.Reverse(m_yCoor);
                Array.Reverse(m_yData);
                // Row i is swapped with row y_size - 1 - i element by element, and with an odd
                // count the middle row stays. The color swap uses index1 and index2 before the z
                // swap increments them.
                for (int i = 0; i < y_size / 2; ++i) {
                    int index1 = i * x_size;
                    int index2 = (y_size - i - 1) * x_size;
                    for (int j = 0; j < x_size; ++j) {
                        if (hasColor)
                            MathUtil.Swap<double>(ref m_cData[index1], ref m_cData[index2]);
                        MathUtil.Swap<double>(ref m_zData[index1++], ref m_zData[index2++]);
                    }
                }
            }

            // Project the 3D points
            for (int i = 0; i < y_size; ++i) {
                // Missing z values leave their m_points entry null; every other point is projected
                // with x from m_xCoor, height from the z axis and depth from m_yCoor.
                int realOffset = i * x_size;
                for (int j = 0; j < x_size; ++j) {
                    double zValue = m_zData[realOffset + j];
                    if (zValue != 1.7e+308)
                        m_points[j][i] = Projector.AddPrimaryPoint(m_xCoor[j], zAxis().ToCoordinate(zValue), m_yCoor[i]);
                }
            }
        }

        /// <summary>
        /// Painting runs in layers: the optional xy projection, the cells from far to near, then
        /// contours, axis grid, marks and surface lines. The later layers read the depth buffers
        /// filled while the cells are drawn, so this order must be kept.
        /// </summary>
        internal override void onPaintContents(int origin)
        {
            // Do not need to draw if it is not initialized
            if (m_points == null)
                return;

            // A successful layout leaves at least two columns and two rows of points, so both
            // values are at least 1.
            int x_size_minus_1 = m_points.Length - 1;
            int y_size_minus_1 = m_points[0].Length - 1;

            // Find the viewer position so that the cells can be drawn from the farthest to the nearest
            Matrix3 grView = Projector.GetTransform();
            // The view direction is the transformed y unit vector; with a focal distance of 0, 100
            // times the plot depth is used instead.
            Vector3 view_dir = grView.TransformVector(new Vector3(0, 1, 0));

            double viewDist = Projector.GetFocalDistance();
            if (0 == viewDist)
                viewDist = PlotDepth * 100;

            // A viewer position is built from the view direction and distance, passed through the
            // inverted view transform, and offset by half the plot width and depth to match the
            // grid's pixel coordinates.
            double viewPort = viewDist * view_dir.Z;

            Vector3 center = new Vector3(-viewPort * view_dir.X, -viewPort * view_dir.Y,
                viewDist - viewPort * view_dir.Z);
            new Matrix3(grView).Invert().TransformVector(center);
            m_viewCenterX = center.X + PlotWidth / 2d;
            m_viewCenterZ = center.Z + PlotDepth / 2d;

            // Sort the cells by distance from the viewer, from back to front
            double center_x = MathUtil.Clamp(0d, m_viewCenterX, (double)PlotWidth);
            // Clamped into the plot so nearSideOffset and the distances below work from a position
            // over the grid.
            double center_y = MathUtil.Clamp(0d, m_viewCenterZ, (double)PlotDepth);
            // One offset per axis chooses whether each cell's distance is measured at grid line
            // index or index + 1 on that axis.
            int x_offset = nearSideOffset(m_xCoor, center_x);
            int y_offset = nearSideOffset(m_yCoor, center_y);
            // One key per cell, stored at y * (cells per row) + x before sorting.
            m_cellOrder = new long[x_size_minus_1 * y_size_minus_1];
            for (int x_index = 0; x_index < x_size_minus_1; ++x_index)
                for (int y_index = 0; y_index < y_size_minus_1; ++y_index) {
                    Vector3 p1 = m_points[x_index][y_index];
                    Vector3 p2 = m_points[x_index][y_index + 1];
                    Vector3 p3 = m_points[x_index + 1][y_index];
                    Vector3 p4 = m_points[x_index + 1][y_index + 1];

                    // Cells with any missing corner get EmptyCell and are not drawn.
                    if ((p1 != null) && (p2 != null) && (p3 != null) && (p4 != null)) {
                        // The squared distance is sufficient for sorting.
                        double dx = center_x - m_xCoor[x_index + x_offset];
                        double dy = center_y - m_yCoor[y_index + y_offset];
                        // Rounded squared pixel distance from the viewer to the chosen cell
                        // corner; for example dx 30 and dy 40 give 2500.
                        long dist = (long)MathUtil.Round(dx * dx + dy * dy);

                        // Merge the distance, x index and y index into a sortable key
                        m_cellOrder[y_index * x_size_minus_1 + x_index] = (dist << 32) | (uint)(x_index << 16) | (uint)y_index;
                    } else
                        m_cellOrder[y_index * x_size_minus_1 + x_index] = EmptyCell;
                }

            // Ascending sort followed by reverse yields farthest first, so nearer cells are
            // painted over farther ones.
            Array.Sort(m_cellOrder);
            Array.Reverse(m_cellOrder);

            // The projection is painted before the surface so the surface covers it; bit 0 of
            // origin places the plane at height 0 or at PlotHeight, and the color values are
            // m_cData when present, else z.
            if (m_xyProjection)
                drawXYProjection(m_cellOrder, m_zData, (m_cData == null) ? m_zData : m_cData, (origin & 1) == 0 ? 0 : PlotHeight, 1);

            int width = drawArea.getWidth();
            int height = drawArea.getHeight();

            // Depth buffers for the lines drawn on the surface
            int[] primaryDepth = null;
            int[] secondaryDepth = null;
            int[] cellDepth = null;
            // Depth buffers are needed only when something is drawn over the filled surface: axis
            // grid lines, contours, on-top marks, surface lines, or color contours when color data
            // exist.
            bool useDepth = isVisible(m_majorXGridColor, 1) || isVisible(m_minorXGridColor, 1) || isVisible(m_majorYGridColor, 1) ||
                isVisible(m_minorYGridColor, 1) || isVisible(m_contourColor, 1) || isVisible(m_minorContourColor, 1) ||
                hasGridMarks(xAxis()) || hasGridMarks(yAxis()) || hasGridMarks(zAxis()) || m_surfaceLines.Count > 0
                || ((MathUtil.ArrayLength(m_cData) > 0) && (isVisible(m_wContourColor, 1) || isVisible(m_minorWContourColor, 1) || hasGridMarks(colorAxis())));

            if (useDepth) {
                // One int per pixel of the draw area, starting at 0. Depth values grow with paint
                // order, so a larger value means painted later, nearer in the sort.
                primaryDepth = new int[width * height];
                secondaryDepth = new int[width * height];
                cellDepth = new int[x_size_minus_1 * y_size_minus_1];
                // Cells that are never painted keep depth 2, whose partner depth for the other
                // triangle is 1.
                MathUtil.Fill<int>(cellDepth, 2);
            }

            // m_xDataGridColor draws the data grid edges that run along y and m_yDataGridColor
            // those that run along x.
            int gridCol = drawArea.getARGBColor(m_xDataGridColor);
            int sideGridCol = drawArea.getARGBColor(m_yDataGridColor);

            // Edges along the x direction. The outermost edges are marked so they are drawn the first time.
            bool[] sideDrawn = null;
            // Each inner edge is shared by two cells and drawSharedEdge draws it on its second
            // visit, after both cells are filled. Edges on the outline have one cell only, so they
            // are marked beforehand and drawn on their single visit. The index is x + y * (cells
            // per row) for the edge between points (x, y) and (x + 1, y).
            if (sideGridCol != TransparentColor) {
                sideDrawn = new bool[x_size_minus_1 * (y_size_minus_1 + 1)];

                // For each column, the lowest y with both points present gives the first outline
                // edge.
                for (int x_index = 0; x_index < x_size_minus_1; ++x_index) {
                    int y_index = 0;
                    for (; y_index < y_size_minus_1; ++y_index)
                        if ((m_points[x_index][y_index] != null) && (m_points[x_index + 1][y_index] != null)) {
                            sideDrawn[x_index + y_index * x_size_minus_1] = true;
                            break;
                        }

                    // If such an edge was found, the highest one, searched from the top, gives the
                    // other outline edge.
                    if (y_index != y_size_minus_1) {
                        for (y_index = y_size_minus_1; y_index > 0; --y_index)
                            if ((m_points[x_index][y_index] != null) && (m_points[x_index + 1][y_index] != null)) {
                                sideDrawn[x_index + y_index * x_size_minus_1] = true;
                                break;
                            }
                    }
                }
            }

            // Edges along the y direction. The outermost edges are marked so they are drawn the first time.
            bool[] gridDrawn = null;
            if (gridCol != TransparentColor) {
                // Same marking for the edges between (x, y) and (x, y + 1), indexed x + y *
                // (points per row).
                gridDrawn = new bool[(x_size_minus_1 + 1) * y_size_minus_1];

                for (int y_index = 0; y_index < y_size_minus_1; ++y_index) {
                    int x_index = 0;
                    for (; x_index < x_size_minus_1; ++x_index)
                        if ((m_points[x_index][y_index] != null) && (m_points[x_index][y_index + 1] != null)) {
                            gridDrawn[x_index + y_index * (x_size_minus_1 + 1)] = true;
                            break;
                        }

                    if (x_index != x_size_minus_1) {
                        for (x_index = x_size_minus_1; x_index > 0; --x_index)
                            if ((m_points[x_index][y_index] != null) && (m_points[x_index][y_index + 1] != null)) {
                                gridDrawn[x_index + y_index * (x_size_minus_1 + 1)] = true;
                                break;
                            }
                    }
                }
            }

            // Cell colors come from the color data when present, otherwise from z; either array is
            // indexed y * (x point count) + x.
            double[] sortZ = ((MathUtil.ArrayLength(m_cData) > 0) ? m_cData : m_zData);

            // Scan the sorted cells from far to near, drawing them one by one to render the surface.
            for (int j1 = 0; j1 < m_cellOrder.Length; ++j1) {
                long idx = m_cellOrder[j1];
                if (idx != EmptyCell) {
                    // Unpack the x index from bits 16 to 31 and the y index from bits 0 to 15 of
                    // the key.
                    int x_index = (int)((idx >> 16) & 0xffff);
                    int y_index = (int)(idx & 0xffff);

                    Vector3 p1 = m_points[x_index][y_index];
                    Vector3 p2 = m_points[x_index][y_index + 1];
                    Vector3 p3 = m_points[x_index + 1][y_index];
                    Vector3 p4 = m_points[x_index + 1][y_index + 1];

                    // Corners p1 to p4 are (x, y), (x, y + 1), (x + 1, y) and (x + 1, y + 1). The
                    // cell is split along the p1 to p4 diagonal into the triangle p1 p2 p4 and the
                    // triangle p1 p4 p3.
                    double x0 = Projector.MapX(p1.X);
                    double y0 = Projector.MapY(p1.Y);
                    double x1 = Projector.MapX(p2.X);
                    double y1 = Projector.MapY(p2.Y);
                    double x2 = Projector.MapX(p3.X);
                    double y2 = Projector.MapY(p3.Y);
                    double x3 = Projector.MapX(p4.X);
                    double y3 = Projector.MapY(p4.Y);
                    // z0 to z3 hold the values at p1, p2, p3 and p4 in that order: z1 comes from
                    // the next row and z2 from the next column.
                    double z0 = sortZ[y_index * (x_size_minus_1 + 1) + x_index];
                    double z2 = sortZ[y_index * (x_size_minus_1 + 1) + x_index + 1];
                    double z1 = sortZ[(y_index + 1) * (x_size_minus_1 + 1) + x_index];
                    double z3 = sortZ[(y_index + 1) * (x_size_minus_1 + 1) + x_index + 1];
                    // rx and ry are the cell's grid pixel coordinates, used to place textures.
                    double rx0 = m_xCoor[x_index];
                    double rx1 = m_xCoor[x_index + 1];
                    double ry0 = m_yCoor[y_index];
                    double ry1 = m_yCoor[y_index + 1];

                    // Mode 3 shades each triangle separately and draws the diagonal; mode 4 uses
                    // one quad normal for the whole cell.
                    if ((m_shadingMode == 3) || (m_shadingMode == 4)) {
                        //wireframe shading
                        double shade = lightingShade(m_shadingMode == 3 ? triangleNormal(p1, p2, p4) : quadNormal(p1, p2, p4, p3), false);

                        // Each cell draws its p1 to p2 and p1 to p3 edges, so neighbouring cells
                        // supply the rest; the far edges are added below only on the outline.
                        drawWireSegment(x0, y0, rx0, ry0, z0, x1, y1, rx0, ry1, z1, shade, m_wireWidth);

                        // Diagonal
                        if (m_shadingMode == 3) {
                            // The p1 to p4 diagonal takes the first triangle's shade; the shade
                            // then switches to the second triangle for the p1 to p3 edge.
                            drawWireSegment(x0, y0, rx0, ry0, z0, x3, y3, rx1, ry1, z3, shade, m_wireWidth);
                            shade = lightingShade(triangleNormal(p1, p4, p3), false);
                        }

                        drawWireSegment(x0, y0, rx0, ry0, z0, x2, y2, rx1, ry0, z2, shade, m_wireWidth);

                        // Outlines
                        if ((y_index == m_points[x_index].Length - 2)
                            || ((y_index < m_points[x_index].Length - 2) && ((m_points[x_index][y_index + 2] == null) || (m_points[x_index + 1][y_index + 2] == null))))
                            drawWireSegment(x1, y1, rx0, ry0, z1, x3, y3, rx1, ry1, z3, shade, m_wireWidth);

                        // The p3 to p4 edge is drawn when this is the last column or the next
                        // column has a missing point beside this cell; the check above does the
                        // same for the p2 to p4 edge along y.
                        if ((x_index == m_points.Length - 2)
                            || ((x_index < m_points.Length - 2) && ((m_points[x_index + 2][y_index] == null) || (m_points[x_index + 2][y_index + 1] == null))))
                            drawWireSegment(x2, y2, rx1, ry0, z2, x3, y3, rx1, ry1, z3, shade, m_wireWidth);

                    } else {
                        double shade0L;
                        double shade0R;
                        double shade1;
                        double shade2;
                        double shade3L;
                        double shade3R;

                        // sl and sr are the normals of the two triangles; a negative Z marks that
                        // triangle as a back face for lighting and selects its depth buffer.
                        Vector3 sl = triangleNormal(p1, p2, p4);
                        Vector3 sr = triangleNormal(p1, p4, p3);
                        bool leftBack = sl.Z < 0;
                        bool rightBack = sr.Z < 0;
                        // Mode 1 always shades per triangle; mode 2 does so only when the two
                        // triangles face opposite sides.
                        if ((m_shadingMode == 1) || ((m_shadingMode == 2) && (leftBack != rightBack))) {
                            // constant color for each triangle
                            double leftShade = lightingShade(sl, leftBack);
                            shade3L = leftShade;
                            shade1 = leftShade;
                            shade0L = leftShade;
                            double rightShade = lightingShade(sr, rightBack);
                            shade3R = rightShade;
                            shade2 = rightShade;
                            shade0R = rightShade;
                        } else if (m_shadingMode == 2) {
                            // constant color for the cell
                            double cellShade = lightingShade(quadNormal(p1, p2, p4, p3), leftBack);
                            // Mode 2 with both triangles on one side lights the whole cell from
                            // its quad normal, using leftBack for both.
                            shade3R = cellShade;
                            shade3L = cellShade;
                            shade2 = cellShade;
                            shade1 = cellShade;
                            shade0R = cellShade;
                            shade0L = cellShade;
                        } else {
                            // smooth shading using the normals at the vertices
                            Vector3 n1 = vertexNormal(x_index, y_index);
                            // Smooth mode lights each vertex from its neighbour-based normal; p1
                            // and p4 lie on both triangles, so their shades are recomputed for the
                            // right triangle only when it faces the other side.
                            Vector3 n4 = vertexNormal(x_index + 1, y_index + 1);
                            shade0L = lightingShade(n1, leftBack);
                            shade3L = lightingShade(n4, leftBack);
                            shade1 = lightingShade(vertexNormal(x_index, y_index + 1), leftBack);
                            shade0R = rightBack == leftBack ? shade0L : lightingShade(n1, rightBack);
                            shade3R = rightBack == leftBack ? shade3L : lightingShade(n4, rightBack);
                            shade2 = lightingShade(vertexNormal(x_index + 1, y_index), rightBack);
                        }

                        // Compare the viewer's distance to p2's corner (rx0, ry1), which only the
                        // left triangle has, with that to p3's corner (rx1, ry0), which only the
                        // right one has. When p2 is at least as far, the left triangle is painted
                        // first; for example a viewer at (0, 0) with corners (0, 10) and (10, 0)
                        // is a tie, so left goes first.
                        if (squaredLength(m_viewCenterX - rx0, m_viewCenterZ - ry1) >= squaredLength(m_viewCenterX - rx1, m_viewCenterZ - ry0)) {
                            fillTriangle(x0, y0, rx0, ry0, z0, shade0L, x1, y1, rx0, ry1, z1, shade1, x3, y3, rx1, ry1, z3, shade3L);

                            // Grid edges are offered right after the triangle beside them is
                            // filled; drawSharedEdge draws an edge only on its second visit, so a
                            // line lands after both its cells.
                            if (gridDrawn != null)
                                drawSharedEdge(gridDrawn, x_index + y_index * (x_size_minus_1 + 1), x0, y0, x1, y1, gridCol);

                            if (sideDrawn != null)
                                drawSharedEdge(sideDrawn, x_index + (y_index + 1) * x_size_minus_1, x1, y1, x3, y3, sideGridCol);

                            fillTriangle(x0, y0, rx0, ry0, z0, shade0R, x3, y3, rx1, ry1, z3, shade3R, x2, y2, rx1, ry0, z2, shade2);

                            if (gridDrawn != null)
                                drawSharedEdge(gridDrawn, 1 + x_index + y_index * (x_size_minus_1 + 1), x3, y3, x2, y2, gridCol);

                            if (sideDrawn != null)
                                drawSharedEdge(sideDrawn, x_index + y_index * x_size_minus_1, x2, y2, x0, y0, sideGridCol);

                            // The first-painted triangle gets depth j1 * 2 + 1 and the second j1 *
                            // 2 + 2, so depth grows with paint order. cellDepth keeps the depth of
                            // the p1 p2 p4 triangle in either branch, and the other triangle has
                            // its odd/even partner.
                            if (useDepth) {
                                cellDepth[x_index + y_index * x_size_minus_1] = j1 * 2 + 1;
                                // Triangles whose normal has a negative Z write to primaryDepth
                                // and the others to secondaryDepth, keeping the two sides in
                                // separate buffers.
                                fillTriangleDepth(x0, y0, x1, y1, x3, y3, leftBack ? primaryDepth : secondaryDepth, width, j1 * 2 + 1);
                                fillTriangleDepth(x0, y0, x3, y3, x2, y2, rightBack ? primaryDepth : secondaryDepth, width, j1 * 2 + 2);
                            }
                        } else {
                            // Mirror of the branch above, with the right triangle painted first.
                            fillTriangle(x0, y0, rx0, ry0, z0, shade0R, x3, y3, rx1, ry1, z3, shade3R, x2, y2, rx1, ry0, z2, shade2);

                            if (gridDrawn != null)
                                drawSharedEdge(gridDrawn, 1 + x_index + y_index * (x_size_minus_1 + 1), x3, y3, x2, y2, gridCol);

                            if (sideDrawn != null)
                                drawSharedEdge(sideDrawn, x_index + y_index * x_size_minus_1, x2, y2, x0, y0, sideGridCol);

                            fillTriangle(x0, y0, rx0, ry0, z0, shade0L, x1, y1, rx0, ry1, z1, shade1, x3, y3, rx1, ry1, z3, shade3L);

                            if (gridDrawn != null)
                                drawSharedEdge(gridDrawn, x_index + y_index * (x_size_minus_1 + 1), x0, y0, x1, y1, gridCol);

                            if (sideDrawn != null)
                                drawSharedEdge(sideDrawn, x_index + (y_index + 1) * x_size_minus_1, x1, y1, x3, y3, sideGridCol);

                            if (useDepth) {
                                // Here the p1 p2 p4 triangle is painted second, so cellDepth holds
                                // the even value j1 * 2 + 2.
                                cellDepth[x_index + y_index * x_size_minus_1] = j1 * 2 + 2;
                                fillTriangleDepth(x0, y0, x3, y3, x2, y2, rightBack ? primaryDepth : secondaryDepth, width, j1 * 2 + 1);
                                fillTriangleDepth(x0, y0, x1, y1, x3, y3, leftBack ? primaryDepth : secondaryDepth, width, j1 * 2 + 2);
                            }
                        }
                    }
                }
            }

            drawArea.ResetCanvas();

            // Contours of z are drawn first, then color contours when color data exist, each
            // hidden where later triangles cover them.
            drawContours(m_points, zAxis(), m_zData, m_contourColor, m_minorContourColor, 1, 1, cellDepth, primaryDepth, secondaryDepth, width);
            if (m_cData != null)
                drawContours(m_points, colorAxis(), m_cData, m_wContourColor, m_minorWContourColor, 1, 1, cellDepth, primaryDepth, secondaryDepth, width);

            // Overlays placed by axis coordinates need the grid coordinates in ascending order; a
            // descending array is replaced by a reversed copy so m_xCoor and m_yCoor themselves
            // stay as they are.
            if (useDepth && MathUtil.ArrayLength(m_xCoor) > 0 && MathUtil.ArrayLength(m_yCoor) > 0) {
                // Sort the coordinates in ascending order
                double[] sorted_x = m_xCoor;
                if (sorted_x[0] > sorted_x[m_xCoor.Length - 1]) {
                    sorted_x = (double[])m_xCoor.Clone();
                    Array.Reverse(sorted_x);
                }

                double[] sorted_y = m_yCoor;
                if (sorted_y[0] > sorted_y[m_yCoor.Length - 1]) {
                    sorted_y = (double[])m_yCoor.Clone();
                    Array.Reverse(sorted_y);
                }

                // x grid lines step across the y coordinates and y grid lines across the x
                // coordinates; the bool tells drawGridLineOnSurface which axis the line belongs
                // to.
                drawAxisGridOnSurface(false, xAxis(), sorted_x, sorted_y, m_points, cellDepth, m_majorXGridColor, 1, m_minorXGridColor, 1,
                    primaryDepth, secondaryDepth, width);
                drawAxisGridOnSurface(true, yAxis(), sorted_y, sorted_x, m_points, cellDepth, m_majorYGridColor, 1, m_minorYGridColor, 1,
                    primaryDepth, secondaryDepth, width);

                // Mark lines are drawn after the grid and surface lines last, so they appear over
                // both.
                drawMarksOnSurface(false, xAxis(), sorted_x, sorted_y, cellDepth, primaryDepth, secondaryDepth, width);
                drawMarksOnSurface(true, yAxis(), sorted_y, sorted_x, cellDepth, primaryDepth, secondaryDepth, width);
                drawSurfaceLines(sorted_x, sorted_y, m_points, cellDepth, primaryDepth, secondaryDepth, width);
            }
        }

        /// <summary>
        /// Get the x, y, z and color values of the surface at the given pixel, or null if the pixel
        /// is not on the surface.
        /// </summary>
        public virtual double[] getValuesAtPixel(int pixelX, int pixelY) {
            // With no cell order from a paint there is nothing to hit.
            if (MathUtil.ArrayLength(m_cellOrder) <= 0)
                return null;

            // Scan from the nearest cell to the farthest
            for (int i = m_cellOrder.Length - 1; i >= 0; --i) {
                // Walking the far-to-near order backwards tests nearer cells first, so the first
                // hit is the visible one; EmptyCell keys are skipped.
                long idx = m_cellOrder[i];
                if (idx != EmptyCell) {
                    int x_index = (int)((idx >> 16) & 0xffff);
                    int y_index = (int)(idx & 0xffff);

                    Vector3 p1 = m_points[x_index][y_index];
                    Vector3 p2 = m_points[x_index][y_index + 1];
                    Vector3 p3 = m_points[x_index + 1][y_index];
                    Vector3 p4 = m_points[x_index + 1][y_index + 1];

                    // Screen positions of the four corners in the order p1, p2, p3, p4, which the
                    // indexes 0 to 3 below refer to.
                    double[] x = { Projector.MapX(p1.X), Projector.MapX(p2.X),
                        Projector.MapX(p3.X), Projector.MapX(p4.X) };
                    double[] y = { Projector.MapY(p1.Y), Projector.MapY(p2.Y),
                        Projector.MapY(p3.Y), Projector.MapY(p4.Y) };

                    // Skip the cell if the pixel is outside its bounding box
                    bool is_max = true;
                    bool is_min = true;
                    bool is_max_y = true;
                    bool is_min_y = true;
                    for (int j = 0; j < x.Length; ++j) {
                        is_max = is_max && (pixelX > x[j]);
                        is_min = is_min && (pixelX < x[j]);
                        is_max_y = is_max_y && (pixelY > y[j]);
                        is_min_y = is_min_y && (pixelY < y[j]);
                    }

                    // is_max is true when the pixel lies right of all four corners, is_min when
                    // left of all, and likewise for y; any of them puts the pixel outside the
                    // cell's bounding box.
                    if (!(is_max | is_min | is_max_y | is_min_y)) {
                        double rx0 = m_xCoor[x_index];
                        double rx1 = m_xCoor[x_index + 1];
                        double ry0 = m_yCoor[y_index];
                        double ry1 = m_yCoor[y_index + 1];

                        // Try the nearer triangle of the cell first, then the other one.
                        int[] tri1 = { 0, 1, 3 };
                        int[] tri2 = { 0, 3, 2 };
                        // Same nearer-triangle rule as painting: when p2's corner is at least as
                        // far from the viewer, the left triangle was painted first, so the right
                        // one {0, 3, 2} is tested first.
                        int[] order = squaredLength(m_viewCenterX - rx0, m_viewCenterZ - ry1) >= squaredLength(m_viewCenterX - rx1, m_viewCenterZ - ry0) ? tri2 : tri1;

                        for (int t = 0; t < 2; ++t) {
                            double x0 = x[order[0]];
                            double x1 = x[order[1]];
                            double x2 = x[order[2]];
                            double y0 = y[order[0]];
                            double y1 = y[order[1]];
                            double y2 = y[order[2]];

                            // Twice the signed screen area of the triangle; zero means it
                            // collapsed to a line and it is skipped.
                            double det = (y1 - y2) * (x0 - x2) + (x2 - x1) * (y0 - y2);
                            if (0 != det) {
                                // Barycentric coordinates of the pixel
                                double x_f = ((y1 - y2) * (pixelX - x2) + (x2 - x1) * (pixelY - y2)) / det;
                                // x_f, y_f and z_f weight the vertices order[0], order[1] and
                                // order[2]; all three are at least 0 exactly when the pixel lies
                                // inside or on the triangle. For example the pixel at vertex
                                // order[0] gives 1, 0, 0.
                                double y_f = ((y2 - y0) * (pixelX - x2) + (x0 - x2) * (pixelY - y2)) / det;
                                double z_f = 1 - x_f - y_f;

                                if (!(x_f < 0) && !(y_f < 0) && !(z_f < 0)) {
                                    // The rx and ry for the 4 corners.
                                    double[] rxs = { rx0, rx0, rx1, rx1 };
                                    // Grid pixel coordinates of the corners in the same p1 to p4
                                    // order.
                                    double[] rys = { ry0, ry1, ry0, ry1 };

                                    // The data indexes for the 4 corners.
                                    int base_index = y_index * m_points.Length + x_index;
                                    // Data index of each corner in the row-by-row layout, with
                                    // m_points.Length as the row width: p2 is one row on and p3
                                    // one column on.
                                    int[] data_indexes = { base_index, base_index + m_points.Length,
                                        base_index + 1, base_index + 1 + m_points.Length };

                                    int di1 = data_indexes[order[0]];
                                    int di2 = data_indexes[order[1]];
                                    int di3 = data_indexes[order[2]];

                                    // The same weights interpolate the grid pixel coordinates,
                                    // which the axes turn back into values; y is flipped by
                                    // PlotDepth to undo the flip made in layout.
                                    double xx = xAxis().ToValue(x_f * rxs[order[0]] + y_f * rxs[order[1]] + z_f * rxs[order[2]]);
                                    double yy = yAxis().ToValue(PlotDepth - (x_f * rys[order[0]] + y_f * rys[order[1]] + z_f * rys[order[2]]));
                                    // z and color are interpolated from the stored grid values,
                                    // which are already clamped and, when resampled, interpolated;
                                    // without color data the color equals z.
                                    double zz = x_f * m_zData[di1] + y_f * m_zData[di2] + z_f * m_zData[di3];
                                    double cc = MathUtil.ArrayLength(m_cData) <= 0 ? zz : x_f * m_cData[di1] + y_f * m_cData[di2] + z_f * m_cData[di3];

                                    return new double[] { xx, yy, zz, cc };
                                }
                            }
                            // Switch to the other triangle for the second pass.
                            order = (order == tri2) ? tri1 : tri2;
                        }
                    }
                }
            }

            // No cell contains the pixel.
            return null;
        }

        //Render the projection of the surface on the xy plane
        private void drawXYProjection(long[] cellOrder, double[] zValues, double[] colorValues, double planeY, double shade)
        {
            // The plane uses the surface's grid and the cell order passed in, so its cells are
            // drawn in the same far-to-near order.
            int xCount = m_xCoor.Length;
            int yCount = m_yCoor.Length;

            // Project the points
            Vector3[][] plane = new Vector3[xCount][];
            for (int i = 0; i < plane.Length; ++i)
                plane[i] = new Vector3[yCount];

            // Grid points with a missing value stay null; the rest are projected at height planeY
            // with their own x and depth.
            for (int y = 0; y < yCount; ++y)
            {
                int row = y * xCount;
                for (int x = 0; x < xCount; ++x)
                {
                    if (zValues[row + x] != 1.7e+308)
                        plane[x][y] = Projector.ProjectPoint(new Vector3(m_xCoor[x], planeY, m_yCoor[y]));
                }
            }

            for (int k = 0; k < cellOrder.Length; ++k)
            {
                long idx = cellOrder[k];
                if (idx != EmptyCell)
                {
                    int x = (int)((idx >> 16) & 0xffff);
                    int y = (int)(idx & 0xffff);

                    Vector3 p1 = plane[x][y];
                    Vector3 p2 = plane[x][y + 1];
                    Vector3 p3 = plane[x + 1][y];
                    Vector3 p4 = plane[x + 1][y + 1];
                    double x0 = Projector.MapX(p1.X);
                    double y0 = Projector.MapY(p1.Y);
                    double x1 = Projector.MapX(p2.X);
                    double y1 = Projector.MapY(p2.Y);
                    double x2 = Projector.MapX(p3.X);
                    double y2 = Projector.MapY(p3.Y);
                    double x3 = Projector.MapX(p4.X);
                    double y3 = Projector.MapY(p4.Y);
                    // v0 to v3 follow the same corner order as the surface: v1 is the next row and
                    // v2 the next column.
                    int index = y * xCount + x;
                    double v0 = colorValues[index];
                    double v2 = colorValues[index + 1];
                    double v1 = colorValues[index + xCount];
                    double v3 = colorValues[index + xCount + 1];
                    double rx0 = m_xCoor[x];
                    double rx1 = m_xCoor[x + 1];
                    double ry0 = m_yCoor[y];
                    double ry1 = m_yCoor[y + 1];

                    // A negative shade asks for lighting from the cell's quad normal;
                    // onPaintContents passes 1, which is used as given.
                    if (shade < 0)
                        shade = lightingShade(quadNormal(p1, p2, p4, p3), false);

                    // Wire modes draw the same edge pattern as the surface; the outline checks
                    // read m_points, whose null entries match the plane's when zValues is m_zData.
                    if ((m_shadingMode == 3) || (m_shadingMode == 4))
                    {
                        drawWireSegment(x0, y0, rx0, ry0, v0, x1, y1, rx0, ry1, v1, shade, m_wireWidth);
                        if (m_shadingMode == 3)
                            drawWireSegment(x0, y0, rx0, ry0, v0, x3, y3, rx1, ry1, v3, shade, m_wireWidth);

                        drawWireSegment(x0, y0, rx0, ry0, v0, x2, y2, rx1, ry0, v2, shade, m_wireWidth);

                        if ((y == m_points[x].Length - 2)
                            || ((y < m_points[x].Length - 2) && ((m_points[x][y + 2] == null) || (m_points[x + 1][y + 2] == null))))
                            drawWireSegment(x1, y1, rx0, ry0, v1, x3, y3, rx1, ry1, v3, shade, m_wireWidth);

                        if ((x == m_points.Length - 2)
                            || ((x < m_points.Length - 2) && ((m_points[x + 2][y] == null) || (m_points[x + 2][y + 1] == null))))
                            drawWireSegment(x2, y2, rx1, ry0, v2, x3, y3, rx1, ry1, v3, shade, m_wireWidth);
                    }
                    else
                    {
                        // Both triangles of the cell get the same shade; colors follow the values
                        // through planeColor inside fillTriangle.
                        fillTriangle(x0, y0, rx0, ry0, v0, shade,
                            x1, y1, rx0, ry1, v1, shade,
                            x3, y3, rx1, ry1, v3, shade);

                        fillTriangle(x0, y0, rx0, ry0, v0, shade,
                            x3, y3, rx1, ry1, v3, shade,
                            x2, y2, rx1, ry0, v2, shade);
                    }
                }
            }

            drawArea.ResetCanvas();

            // Data grid lines on the flat plane: each run of consecutive defined points in a row
            // becomes one straight line from its first to its last point, since points on one row
            // of the plane are collinear. A run needs at least two points.
            if (TransparentColor != m_yDataGridColor)
                for (int y = 0; y < yCount; ++y)
                {
                    int start = -1;
                    // start holds the first x of the current run or -1; letting x run one past the
                    // end closes a final run.
                    for (int x = 0; x <= m_points.Length; ++x)
                    {
                        if ((x == m_points.Length) || (m_points[x][y] == null))
                        {
                            if ((start >= 0) && (x > start + 1))
                                Projector.DrawLine(drawArea, plane[start][y], plane[x - 1][y], m_yDataGridColor, 1);

                            start = -1;
                        }
                        else if (start < 0)
                            start = x;
                    }
                }

            // Same per column for the x data grid color.
            if (TransparentColor != m_xDataGridColor)
                for (int x = 0; x < xCount; ++x)
                {
                    int start = -1;
                    for (int y = 0; y <= m_points[0].Length; ++y)
                    {
                        if ((y == m_points[0].Length) || (m_points[x][y] == null))
                        {
                            if ((start >= 0) && (y > start + 1))
                                Projector.DrawLine(drawArea, plane[x][start], plane[x][y - 1], m_xDataGridColor, 1);

                            start = -1;
                        }
                        else if (start < 0)
                            start = y;
                    }
                }

            // Contours and overlays on the plane pass no depth buffers, so they are drawn whole;
            // the surface painted afterwards covers what lies behind it.
            drawContours(plane, zAxis(), zValues, m_contourColor, m_minorContourColor, 1, 1, null, null, null, 0);
            if (m_cData != null)
                drawContours(plane, colorAxis(), m_cData, m_wContourColor, m_minorWContourColor, 1, 1, null, null, null, 0);

            // Same ascending copies as in onPaintContents.
            if (MathUtil.ArrayLength(m_xCoor) > 0 && MathUtil.ArrayLength(m_yCoor) > 0) {
                // Sort the coordinates in ascending order
                double[] sorted_x = m_xCoor;
                if (sorted_x[0] > sorted_x[m_xCoor.Length - 1]) {
                    sorted_x = (double[])m_xCoor.Clone();
                    Array.Reverse(sorted_x);
                }

                double[] sorted_y = m_yCoor;
                if (sorted_y[0] > sorted_y[m_yCoor.Length - 1]) {
                    sorted_y = (double[])m_yCoor.Clone();
                    Array.Reverse(sorted_y);
                }

                drawAxisGridOnProjection(false, xAxis(), sorted_x, plane, m_majorXGridColor, 1, m_minorXGridColor, 1);
                drawAxisGridOnProjection(true, yAxis(), sorted_y, plane, m_majorYGridColor, 1, m_minorYGridColor, 1);

                drawMarksOnProjection(false, xAxis(), sorted_x, plane);
                drawMarksOnProjection(true, yAxis(), sorted_y, plane);
                drawSurfaceLines(sorted_x, sorted_y, plane, null, null, null, 0);
            }
        }

        // Are there mark lines to be drawn on top
        private bool hasGridMarks(Axis axis)
        {
            // Marks are read by index until GetMarkAt returns null; the answer is true as soon as
            // one mark lies in the axis range, has a line and is drawn on top.
            Mark mark;
            int index = 0;
            while ((mark = axis.GetMarkAt(index)) != null) {
                if (mark.IsInAxisRange() && mark.HasLine() && mark.drawOnTop)
                    return true;

                ++index;
            }

            return false;
        }

        private bool isVisible(int color, int width)
        {
            // A line counts as drawn only with a real color and a positive width.
            return (color != TransparentColor) && (width > 0);
        }

        // Draw an edge shared by two cells the second time it is visited
        private void drawSharedEdge(bool[] visited, int index, double x0, double y0, double x1, double y1, int color)
        {
            // The first visit only records the edge; the second, which comes after the
            // neighbouring cell has been filled, draws it with width 1. Outline edges marked in
            // advance are drawn on their first visit.
            if (visited[index]) {
                drawArea.line(x0, y0, x1, y1, color, 1);
                return;
            }
            visited[index] = true;
        }

        // Returns 1 if the corner of the cells on the side nearer to the given coordinate should be
        // measured from the next grid line, otherwise 0.
        private int nearSideOffset(double[] coords, double value)
        {
            // Fewer than two coordinates means no cell, so the offset is 0.
            if (MathUtil.ArrayLength(coords) < 2)
                return 0;

            // Step forward while the next coordinate is at least as close; for a monotonic array
            // this stops at the coordinate nearest to value. For example {0, 10, 20} with 12 stops
            // at index 1, and with 8 also at index 1.
            int nearest = 0;
            for (; nearest < coords.Length - 1; ++nearest) {
                if (Math.Abs(value - coords[nearest]) < Math.Abs(value - coords[nearest + 1]))
                    break;
            }

            // Returns 1 when value lies before the nearest coordinate in the array's own
            // direction: for ascending {0, 10, 20}, 8 gives 1 and 12 gives 0; for a descending
            // array the xor inverts the comparison.
            if (!((value >= coords[nearest]) ^ (coords[coords.Length - 1] < coords[0])))
                return 1;

            return 0;
        }

        // Squared length of a 2D vector
        private double squaredLength(double dx, double dy)
        {
            return dx * dx + dy * dy;
        }

        // Normal at a grid vertex, computed from its neighbours
        private Vector3 vertexNormal(int xIndex, int yIndex)
        {
            // Neighbours one step each way in x and y, held at the border by reusing the vertex
            // itself; x_pre is the x + 1 neighbour and x_post the x - 1 one.
            Vector3 x_pre = m_points[(xIndex < m_points.Length - 1) ? xIndex + 1 : xIndex][yIndex];
            Vector3 x_post = m_points[(xIndex > 0) ? xIndex - 1 : xIndex][yIndex];
            Vector3 y_pre = m_points[xIndex][(yIndex > 0) ? yIndex - 1 : yIndex];
            Vector3 y_post = m_points[xIndex][(yIndex < m_points[xIndex].Length - 1) ? yIndex + 1 : yIndex];
            // A missing neighbour falls back to the vertex itself, so that difference becomes a
            // one-sided step.
            if (x_pre == null)
                x_pre = m_points[xIndex][yIndex];

            if (x_post == null)
                x_post = m_points[xIndex][yIndex];

            if (y_pre == null)
                y_pre = m_points[xIndex][yIndex];

            if (y_post == null)
                y_post = m_points[xIndex][yIndex];

            // Cross product of the x difference (point x - 1 minus point x + 1) and the y
            // difference (point y + 1 minus point y - 1), normalised.
            return new Vector3(x_post.X - x_pre.X, x_post.Y - x_pre.Y, x_post.Z - x_pre.Z)
                .CrossInPlace(y_post.X - y_pre.X, y_post.Y - y_pre.Y, y_post.Z - y_pre.Z).Normalize();
        }

        // Normal of a triangle
        private Vector3 triangleNormal(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Cross product of edge p1 to p2 and edge p2 to p3, normalised; its direction depends
            // on vertex order, and callers pass the triangles as p1 p2 p4 and p1 p4 p3.
            return new Vector3(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z)
                .CrossInPlace(p3.X - p2.X, p3.Y - p2.Y, p3.Z - p2.Z).Normalize();
        }

        // Newell normal of a quadrilateral
        private Vector3 quadNormal(Vector3 p1, Vector3 p2, Vector3 p4, Vector3 p3)
        {
            // Newell's sums over the loop p1, p2, p4, p3, which walks round the cell; each
            // component adds a coordinate difference times a coordinate sum for each edge, giving
            // a normal even when the four points are not coplanar.
            double x = (p1.Y - p2.Y) * (p1.Z + p2.Z) +
                (p2.Y - p4.Y) * (p2.Z + p4.Z) +
                (p4.Y - p3.Y) * (p4.Z + p3.Z) +
                (p3.Y - p1.Y) * (p3.Z + p1.Z);

            double y = (p1.Z - p2.Z) * (p1.X + p2.X) +
                (p2.Z - p4.Z) * (p2.X + p4.X) +
                (p4.Z - p3.Z) * (p4.X + p3.X) +
                (p3.Z - p1.Z) * (p3.X + p1.X);

            double z = (p1.X - p2.X) * (p1.Y + p2.Y) +
                (p2.X - p4.X) * (p2.Y + p4.Y) +
                (p4.X - p3.X) * (p4.Y + p3.Y) +
                (p3.X - p1.X) * (p3.Y + p1.Y);

            return new Vector3(x, y, z).Normalize();
        }

        // Check if points are in counterclockwise order by checking the sign of the triangle
        private bool isFrontFacing(Vector3 p0, Vector3 p1, Vector3 p2)
        {
            // Sign of the 2D cross product of edges p0 to p1 and p1 to p2, using only X and Y; a
            // collapsed triangle, with product zero, counts as front facing.
            return (p1.X - p0.X) * (p2.Y - p1.Y) - (p1.Y - p0.Y) * (p2.X - p1.X) >= 0;
        }

        // Fill a triangle in the depth buffer with the given depth
        private void fillTriangleDepth(double x0, double y0, double x1, double y1, double x2, double y2,
            int[] depthBuffer, int width, int depth)
        {
            // Sort the points by y
            if (y0 > y1) {
                MathUtil.Swap<double>(ref x1, ref x0);
                MathUtil.Swap<double>(ref y1, ref y0);
            }

            if (y1 > y2) {
                MathUtil.Swap<double>(ref x2, ref x1);
                MathUtil.Swap<double>(ref y2, ref y1);
            }

            if (y0 > y1) {
                MathUtil.Swap<double>(ref x1, ref x0);
                MathUtil.Swap<double>(ref y1, ref y0);
            }

            // After the three swaps y0 <= y1 <= y2. middleOnLeft is true when the middle vertex
            // lies left of, or on, the long edge from vertex 0 to vertex 2; for (0, 0), (0, 5),
            // (10, 10), 5 * 10 >= 0 * 10, so it is on the left.
            bool middleOnLeft = ((y1 - y0) * (x2 - x0) >= (x1 - x0) * (y2 - y0));

            // Inverse slopes of the edges, clipped to +/-10000000.
            double slope01 = (y1 == y0) ? (x1 - x0) * 1000 : (x1 - x0) / (y1 - y0);
            // A horizontal edge has no inverse slope, so its x change times 1000 is used, and each
            // slope is clamped to plus or minus 10000000 to keep the spans finite.
            double slope02 = (y2 == y0) ? (x2 - x0) * 1000 : (x2 - x0) / (y2 - y0);
            slope01 = MathUtil.Clamp(-1e+07, slope01, 1e+07);
            slope02 = MathUtil.Clamp(-1e+07, slope02, 1e+07);

            // slope01 walks the left edge and slope02 the right one, so they are swapped when the
            // middle vertex is on the right.
            if (!middleOnLeft)
                MathUtil.Swap<double>(ref slope01, ref slope02);

            // Rows run from floor(y0) up to but not including ceil(y2), clipped to the buffer
            // height; mid_index is the row where the edge from vertex 1 takes over.
            int start_index = Math.Max(0, (int)Math.Floor(y0));
            int mid_index = Math.Max(0, (int)Math.Ceiling(y1));
            int end_index = Math.Min(depthBuffer.Length / width, (int)Math.Ceiling(y2));

            // The 0.5 shifts x by half a pixel so that the int truncation below rounds
            // non-negative span ends to the nearest pixel.
            double min_x = x0 + 0.5 + (start_index - y0) * slope01;
            double max_x = x0 + 0.5 + (start_index - y0) * slope02;

            for (int line = start_index; line < end_index; ++line) {
                // At the middle row the edge ending at vertex 1 is replaced by the edge from
                // vertex 1 to vertex 2 on whichever side it lies; if y1 is above the first row,
                // mid_index is 0 and the switch happens on the first row.
                if (line == mid_index) {
                    // Switch to the third edge at the middle point
                    if (middleOnLeft) {
                        slope01 = (y2 == y1) ? (x2 - x1) * 1000 : (x2 - x1) / (y2 - y1);
                        slope01 = MathUtil.Clamp(-1e+07, slope01, 1e+07);
                        min_x = x1 + 0.5 + (line - y1) * slope01;
                    } else {
                        slope02 = (y2 == y1) ? (x2 - x1) * 1000 : (x2 - x1) / (y2 - y1);
                        slope02 = MathUtil.Clamp(-1e+07, slope02, 1e+07);
                        max_x = x1 + 0.5 + (line - y1) * slope02;
                    }
                }

                int lineOffset = width * line;
                // Span ends are limited to plus or minus 1000000 before the int cast and then
                // clipped to the row, so a span off the buffer writes nothing.
                int x_begin = lineOffset + Math.Max(0, (int)MathUtil.ClampMagnitude(min_x, 1e+06));
                int x_end = lineOffset + Math.Min(width, (int)MathUtil.ClampMagnitude(max_x, 1e+06));

                for (int j = x_begin; j < x_end; ++j)
                    depthBuffer[j] = depth;

                min_x += slope01;
                max_x += slope02;
            }
        }

        // Returns true if the pixel or any of its 4 neighbours is covered by something with a larger depth,
        // or if the pixel is outside the buffer.
        private bool isPixelHidden(int[] depthBuffer, int width, int height, double x, double y, int depth)
        {
            // The pixel is hidden when it is off the buffer, or when it or any of its four
            // neighbours holds a greater depth, meaning a triangle painted later. The neighbour
            // test trims a line by about a pixel where it meets such a triangle.
            int int_x = (int)MathUtil.Round(x);
            int int_y = (int)MathUtil.Round(y);
            if ((int_x < 0) || (int_y < 0) || (int_x >= width) || (int_y >= height))
                return true;

            int point_index = int_y * width + int_x;
            if (depthBuffer[point_index] > depth)
                return true;

            if ((int_y > 0) && (depthBuffer[point_index - width] > depth))
                return true;

            if ((int_y < height - 1) && (depthBuffer[point_index + width] > depth))
                return true;

            if ((int_x > 0) && (depthBuffer[point_index - 1] > depth))
                return true;

            if ((int_x < width - 1) && (depthBuffer[point_index + 1] > depth))
                return true;

            return false;
        }

        // Draw a line, leaving out the parts hidden according to the depth buffer
        private void drawDepthTestedLine(double x0, double y0, double x1, double y1,
            int[] depthBuffer, int bufferWidth, int depth, int color, int lineWidth, SegmentChainer chainer)
        {
            // The ends arrive in projector coordinates and are mapped to draw-area pixels first.
            x0 = Projector.MapX(x0);
            y0 = Projector.MapY(y0);
            x1 = Projector.MapX(x1);
            y1 = Projector.MapY(y1);

            // Without depth buffer, simply draw the line
            if (depthBuffer == null) {
                // Without a depth buffer the whole line is drawn, or handed to the chainer when
                // one is given; contour and surface-line segments go to a chainer, grid lines are
                // drawn directly.
                if (chainer == null) {
                    drawArea.DrawLineWidth(x0, y0, x1, y1, color, lineWidth);
                    return;
                }
                chainer.AddSegment(x0, y0, x1, y1);
                return;
            }

            double dx = x1 - x0;
            double dy = y1 - y0;
            // A zero-length line, a non-positive buffer width or an empty buffer draws nothing.
            if ((dx == 0) && (dy == 0))
                return;

            if (bufferWidth <= 0)
                return;

            int height = MathUtil.ArrayLength(depthBuffer) / bufferWidth;
            if (height <= 0)
                return;

            // Scan along the direction with the larger delta
            bool swap = Math.Abs(dx) < Math.Abs(dy);
            // The walk steps one pixel at a time along the longer axis; for a steep line x and y
            // are swapped so the loop variable is still x, and swap later picks the buffer
            // dimension and restores the axes.
            if (swap) {
                MathUtil.Swap<double>(ref x0, ref y0);
                MathUtil.Swap<double>(ref x1, ref y1);
                MathUtil.Swap<double>(ref dx, ref dy);
            }

            // The endpoints are put in increasing order along the walk while dx keeps its sign, so
            // the drawn pieces are flipped back below to keep the caller's direction; the slope is
            // unaffected by the swap.
            if (dx < 0) {
                MathUtil.Swap<double>(ref x0, ref x1);
                MathUtil.Swap<double>(ref y0, ref y1);
            }

            double slope = dy / dx;
            double intercept = y0 - slope * x0;
            int x_begin = Math.Max(0, (int)Math.Floor(x0));
            // Pixel range along the walk, clipped to the buffer; for example a line from x 10.3 to
            // 20.6 walks x 10 to 21 on a wide buffer.
            int x_end = Math.Min((swap ? height : bufferWidth) - 1, (int)Math.Ceiling(x1));

            int x = x_begin;
            // Alternate between skipping hidden pixels and collecting a visible run; each visible
            // run becomes one drawn piece.
            while (x <= x_end) {
                // Skip the hidden part
                do {
                    double y = intercept + slope * x;
                    if (!isPixelHidden(depthBuffer, bufferWidth, height, swap ? y : x, swap ? x : y, depth))
                        break;
                    ++x;
                } while (x <= x_end);

                // Find the end of the visible part
                int last = x + 1;
                // last scans on to the first hidden pixel and then steps back, ending on the last
                // visible pixel.
                for (; last <= x_end; ++last) {
                    double y = intercept + slope * last;
                    if (isPixelHidden(depthBuffer, bufferWidth, height, swap ? y : last, swap ? last : y, depth))
                        break;
                }
                --last;

                // The run is clipped to the real endpoints, and where it reaches them their exact
                // coordinates are used, so a line with nothing hidden comes out exactly as given.
                double start_x = Math.Max((double)x, x0);
                double end_x = Math.Min((double)last, x1);
                if (start_x <= end_x) {
                    double start_sub_x = (start_x == x0) ? y0 : intercept + slope * start_x;
                    double end_sub_x = (end_x == x1) ? y1 : intercept + slope * end_x;

                    if (dx < 0) {
                        MathUtil.Swap<double>(ref start_x, ref end_x);
                        MathUtil.Swap<double>(ref start_sub_x, ref end_sub_x);
                    }

                    // For steep lines the coordinates are swapped back to (x, y) before drawing.
                    if (swap) {
                        MathUtil.Swap<double>(ref start_x, ref start_sub_x);
                        MathUtil.Swap<double>(ref end_x, ref end_sub_x);
                    }

                    if (chainer == null)
                        drawArea.DrawLineWidth(start_x, start_sub_x, end_x, end_sub_x, color, lineWidth);
                    else
                        chainer.AddSegment(start_x, start_sub_x, end_x, end_sub_x);
                }

                // Resume after the run; the next pixel is hidden, so the skip loop passes over it.
                x = last + 1;
            }
        }

        // Draw the axis grid lines on the surface
        private void drawAxisGridOnSurface(bool isYAxis, Axis axis, double[] coords, double[] otherCoords, Vector3[][] points,
            int[] cellDepth, int majorColor, int majorWidth, int minorColor, int minorWidth,
            int[] primaryDepth, int[] secondaryDepth, int bufferWidth)
        {
            // Nothing to do when neither the major nor the minor lines would show.
            if (!isVisible(majorColor, majorWidth) && !isVisible(minorColor, minorWidth))
                return;

            // ticks[0] holds the tick values and ticks[1] flags each as minor; both colors are
            // converted to their back-side colors once, outside the loop.
            object[] ticks = axis.GetTickValuesWithFlags();
            double[] values = (double[])ticks[0];
            bool[] isMinor = (bool[])ticks[1];
            int majorBackColor = backSideColor(majorColor);
            int minorBackColor = backSideColor(minorColor);
            for (int i = 0; i < values.Length; ++i) {
                double coor = axis.ToCoordinate(values[i]);
                // The y axis coordinate is flipped by the axis length to match the flipped
                // m_yCoor.
                if (axis == yAxis())
                    coor = yAxis().GetLength() - coor;

                drawGridLineOnSurface(isYAxis, coor, coords, otherCoords, points, cellDepth,
                    isMinor[i] ? minorColor : majorColor, isMinor[i] ? minorBackColor : majorBackColor,
                    isMinor[i] ? minorWidth : majorWidth, primaryDepth, secondaryDepth, bufferWidth);
            }
        }

        // Draw a grid line at the given coordinate on the surface
        private void drawGridLineOnSurface(bool isYAxis, double coor, double[] coords, double[] otherCoords, Vector3[][] points,
            int[] cellDepth, int color, int backColor, int lineWidth, int[] primaryDepth, int[] secondaryDepth, int bufferWidth)
        {
            // index comes from MathUtil.b; at or past the end the line lies beyond the grid and is
            // skipped, and at 0 it is skipped when coor is before the first coordinate. Otherwise
            // index steps back by one so the line lies between coords[index] and coords[index +
            // 1].
            int index = MathUtil.b(coords, coor);
            if (index >= coords.Length)
                return;

            if (index == 0) {
                if (coords[0] > coor)
                    return;
            } else
                --index;

            // frac is the position across that strip: coordinates 100 and 120 with coor 105 give
            // frac 0.25 and rest 0.75; a zero-width strip uses 0.
            double span = coords[index + 1] - coords[index];
            double frac = span == 0 ? 0 : (coor - coords[index]) / span;
            double rest = 1 - frac;

            // The line crosses one cell per step along the other axis, in two pieces, one in each
            // triangle, meeting at the diagonal.
            for (int k = 0; k < otherCoords.Length - 1; ++k) {
                int xi = isYAxis ? k : index;
                int yi = isYAxis ? index : k;
                Vector3 p1 = points[xi][yi];
                Vector3 p2 = points[xi][yi + 1];
                Vector3 p3 = points[xi + 1][yi];
                Vector3 p4 = points[xi + 1][yi + 1];
                if ((p1 != null) && (p2 != null) && (p3 != null) && (p4 != null)) {
                    // Each piece is tested against the buffer chosen by its triangle's facing, at
                    // that triangle's depth, and a piece tested in the secondary buffer gets the
                    // back-side color.
                    int[] upperBuffer = isFrontFacing(p1, p2, p4) ? primaryDepth : secondaryDepth;
                    int[] lowerBuffer = isFrontFacing(p1, p4, p3) ? primaryDepth : secondaryDepth;
                    int depth = cellDepth[xi + yi * (points.Length - 1)];
                    // Partner depth of the cell's other triangle: odd depths pair with the next
                    // even value and even ones with the previous odd value, matching the j1 * 2 +
                    // 1 and j1 * 2 + 2 pair written when the cell was painted; 7 pairs with 8 and
                    // 8 with 7.
                    int otherDepth = depth + ((depth & 1) == 0 ? -1 : 1);
                    // For a y grid line the axes swap roles: p2 and p3 exchange places, and so do
                    // the two triangles' buffers and depths, so the formulas below serve both
                    // axes.
                    if (isYAxis) {
                        MathUtil.Swap<int>(ref depth, ref otherDepth);
                        MathUtil.Swap<int[]>(ref upperBuffer, ref lowerBuffer);
                        MathUtil.Swap<Vector3>(ref p2, ref p3);
                    }

                    if (lowerBuffer != null) {
                        // Lower piece: from frac along edge p1 to p3 to frac along the diagonal p1
                        // to p4, inside the triangle p1 p4 p3.
                        double ax = rest * p1.X + frac * p3.X;
                        double ay = rest * p1.Y + frac * p3.Y;
                        double bx = rest * p1.X + frac * p4.X;
                        double by = rest * p1.Y + frac * p4.Y;
                        int c = lowerBuffer == secondaryDepth ? backColor : color;
                        drawDepthTestedLine(ax, ay, bx, by, lowerBuffer, bufferWidth, otherDepth, c, lineWidth, null);
                    }

                    if (upperBuffer != null) {
                        // Upper piece: from the diagonal to frac along edge p2 to p4, inside the
                        // triangle p1 p2 p4.
                        double ax = rest * p1.X + frac * p4.X;
                        double ay = rest * p1.Y + frac * p4.Y;
                        double bx = rest * p2.X + frac * p4.X;
                        double by = rest * p2.Y + frac * p4.Y;
                        int c = upperBuffer == secondaryDepth ? backColor : color;
                        drawDepthTestedLine(ax, ay, bx, by, upperBuffer, bufferWidth, depth, c, lineWidth, null);
                    }
                }
            }
        }

        // Draw the axis grid lines on the xy projection
        private void drawAxisGridOnProjection(bool isYAxis, Axis axis, double[] coords, Vector3[][] points,
            int majorColor, int majorWidth, int minorColor, int minorWidth)
        {
            if (!isVisible(majorColor, majorWidth) && !isVisible(minorColor, minorWidth))
                return;

            // Like drawAxisGridOnSurface but on the flat plane, with no depth test and no
            // back-side colors.
            object[] ticks = axis.GetTickValuesWithFlags();
            double[] values = (double[])ticks[0];
            bool[] isMinor = (bool[])ticks[1];
            for (int i = 0; i < values.Length; ++i) {
                double coor = axis.ToCoordinate(values[i]);
                if (axis == yAxis())
                    coor = yAxis().GetLength() - coor;

                drawGridLineOnProjection(isYAxis, coor, coords, points, isMinor[i] ? minorColor : majorColor,
                    isMinor[i] ? minorWidth : majorWidth);
            }
        }

        // Draw the axis mark lines on the xy projection
        private void drawMarksOnProjection(bool isYAxis, Axis axis, double[] coords, Vector3[][] points)
        {
            Mark mark;
            int index = 0;
            // Only marks drawn on top, inside the axis range and with a line are drawn, using the
            // mark's own color and width.
            while ((mark = axis.GetMarkAt(index)) != null) {
                if (mark.drawOnTop && mark.IsInAxisRange() && mark.HasLine()) {
                    double coor = axis.ToCoordinate(mark.value);
                    if (axis == yAxis())
                        coor = yAxis().GetLength() - coor;

                    drawGridLineOnProjection(isYAxis, coor, coords, points, mark.lineColor, mark.lineWidth);
                }
                ++index;
            }
        }

        // Draw a grid line at the given coordinate on the xy projection
        private void drawGridLineOnProjection(bool isYAxis, double coor, double[] coords, Vector3[][] points, int color, int lineWidth)
        {
            // Same strip lookup as drawGridLineOnSurface.
            int index = MathUtil.b(coords, coor);
            if (index >= coords.Length)
                return;

            if (index == 0) {
                if (coords[0] > coor)
                    return;
            } else
                --index;

            double span = coords[index + 1] - coords[index];
            double frac = span == 0 ? 0 : (coor - coords[index]) / span;
            double rest = 1 - frac;

            // On the flat plane a grid line over a run of defined points is straight, so each run
            // is drawn as one line from its first to its last point, placed by frac across the
            // strip. A y line runs along x; a run needs at least two points, and a missing point
            // on either side of the strip ends it.
            if (isYAxis) {
                int start = -1;
                for (int i = 0; i <= points.Length; ++i) {
                    if ((i == points.Length) || (points[i][index] == null) || (points[i][index + 1] == null)) {
                        if ((start >= 0) && (i > start + 1)) {
                            double x0 = Projector.MapX(rest * points[start][index].X + frac * points[start][index + 1].X);
                            double y0 = Projector.MapY(rest * points[start][index].Y + frac * points[start][index + 1].Y);
                            double x1 = Projector.MapX(rest * points[i - 1][index].X + frac * points[i - 1][index + 1].X);
                            double y1 = Projector.MapY(rest * points[i - 1][index].Y + frac * points[i - 1][index + 1].Y);
                            drawArea.line(x0, y0, x1, y1, color, lineWidth);
                        }
                        start = -1;
                    } else if (start < 0)
                        start = i;
                }
                return;
            }

            // Same for an x line, running along y through column index.
            int first = -1;
            for (int j = 0; j <= points[0].Length; ++j) {
                if ((j == points[0].Length) || (points[index][j] == null) || (points[index + 1][j] == null)) {
                    if ((first >= 0) && (j > first + 1)) {
                        double x0 = Projector.MapX(rest * points[index][first].X + frac * points[index + 1][first].X);
                        double y0 = Projector.MapY(rest * points[index][first].Y + frac * points[index + 1][first].Y);
                        double x1 = Projector.MapX(rest * points[index][j - 1].X + frac * points[index + 1][j - 1].X);
                        double y1 = Projector.MapY(rest * points[index][j - 1].Y + frac * points[index + 1][j - 1].Y);
                        drawArea.line(x0, y0, x1, y1, color, lineWidth);
                    }
                    first = -1;
                } else if (first < 0)
                    first = j;
            }
        }

        // Draw the axis mark lines on the surface
        private void drawMarksOnSurface(bool isYAxis, Axis axis, double[] coords, double[] otherCoords,
            int[] cellDepth, int[] primaryDepth, int[] secondaryDepth, int bufferWidth)
        {
            Mark mark;
            int index = 0;
            while ((mark = axis.GetMarkAt(index)) != null) {
                if (mark.drawOnTop && mark.IsInAxisRange() && mark.HasLine()) {
                    double coor = axis.ToCoordinate(mark.value);
                    if (axis == yAxis())
                        coor = yAxis().GetLength() - coor;

                    // Marks use their own color and width, back-side parts get the mark color
                    // through backSideColor, and the lines are placed on m_points.
                    drawGridLineOnSurface(isYAxis, coor, coords, otherCoords, m_points, cellDepth, mark.lineColor,
                        backSideColor(mark.lineColor), mark.lineWidth, primaryDepth, secondaryDepth, bufferWidth);
                }
                ++index;
            }
        }

        // The color used for a line on the back side of the surface
        private int backSideColor(int color)
        {
            // Fixed-color mode: the stored color, or 0 when the stored value is outside the 32-bit
            // range.
            if (m_backAmbient == 1.7e+308) {
                if (Math.Abs(m_backDiffuse) > 4.294967295e+09)
                    return 0;
                return (int)((long)m_backDiffuse & 4294967295L);
            }

            // Brightness mode: the front color adjusted by the back brightness.
            if (m_backDiffuse == 1.7e+308)
                return drawArea.adjustBrightness(color, m_backAmbient);

            // Lighting mode: the color is scaled by back intensity over front intensity, each
            // taken as ambient plus 0.7 times diffuse. With front 0.5 and 0.5 the front is 0.85;
            // back 0.3 and 0.5 give 0.65, a factor of about 0.76.
            double front = m_ambient + m_diffuse * 0.7;
            double back = m_backAmbient + m_backDiffuse * 0.7;
            // A back intensity of 0 gives 0, while a front intensity of 0 or one equal to the back
            // leaves the color unchanged.
            if (back == 0)
                return 0;

            if (front == 0 || front == back)
                return color;

            return drawArea.adjustBrightness(color, back / front);
        }

        /// <summary>
        /// Draw the contour lines of the given data on the surface, followed by the mark lines of the axis.
        /// </summary>
        private void drawContours(Vector3[][] points, Axis axis, double[] data, int majorColor, int minorColor,
            int majorWidth, int minorWidth, int[] cellDepth = null, int[] primaryDepth = null, int[] secondaryDepth = null,
            int bufferWidth = 0)
        {
            // Two chainers collect the segments of one level at a time, split by facing;
            // buildContourSegments clears them before each level.
            SegmentChainer frontLines = new SegmentChainer();
            SegmentChainer backLines = new SegmentChainer();

            if (isVisible(majorColor, majorWidth) || isVisible(minorColor, minorWidth)) {
                object[] ticks = axis.GetTickValuesWithFlags();
                double[] values = (double[])ticks[0];
                bool[] isMinorFlags = (bool[])ticks[1];

                // No tick values means no contour levels; this return also skips the mark lines
                // below.
                if (MathUtil.isEmpty(values))
                    return;

                int majorBackColor = backSideColor(majorColor);
                int minorBackColor = backSideColor(minorColor);
                // The highest tick, which buildContourSegments treats specially so that data
                // merely touching it draw no contour.
                double topLevel = Math.Max(values[0], values[values.Length - 1]);

                for (int i = 0; i < values.Length; ++i) {
                    double level = values[i];
                    buildContourSegments(frontLines, backLines, level, topLevel, data, points, cellDepth, primaryDepth, secondaryDepth, bufferWidth);

                    bool isMinor = isMinorFlags[i];
                    int color = isMinor ? minorColor : majorColor;
                    int backColor = isMinor ? minorBackColor : majorBackColor;
                    // When contouring the data that drive the surface color, each level takes its
                    // color from the color axis; contours of z over separate color data use a
                    // fixed value instead.
                    int levelColor = (m_cData == null || data == m_cData) ? colorAxis().getColor(level) : 2130706432;

                    // The level color is written into a color table entry before each
                    // DrawPolylines call, the back lines getting its back-side version.
                    drawArea.SetColorTableEntry(levelColor, -65529);
                    frontLines.DrawPolylines(drawArea, 0, 0, color, 1, 0, false, false);
                    drawArea.SetColorTableEntry(backSideColor(levelColor), -65529);
                    backLines.DrawPolylines(drawArea, 0, 0, backColor, 1, 0, false, false);
                }
            }

            // Mark lines on top of this axis are drawn as extra contours at the mark value; a top
            // level of 1.7e+308 turns off the top-level adjustment.
            Mark mark;
            int index = 0;
            while ((mark = axis.GetMarkAt(index)) != null) {
                if (mark.drawOnTop && mark.IsInAxisRange() && mark.HasLine()) {
                    buildContourSegments(frontLines, backLines, mark.value, 1.7e+308, data, points, cellDepth, primaryDepth, secondaryDepth, bufferWidth);
                    frontLines.DrawPolylines(drawArea, 0, 0, mark.lineColor, mark.lineWidth, 0, false, false);
                    backLines.DrawPolylines(drawArea, 0, 0, backSideColor(mark.lineColor), mark.lineWidth, 0, false, false);
                }

                ++index;
            }
        }

        // Collect the contour segments at the given level
        private void buildContourSegments(SegmentChainer frontLines, SegmentChainer backLines, double level,
            double topLevel, double[] data, Vector3[][] points,
            int[] cellDepth, int[] primaryDepth, int[] secondaryDepth, int bufferWidth)
        {
            // Segments of the previous level are discarded first.
            frontLines.Clear();
            backLines.Clear();

            int xCount = MathUtil.ArrayLength(points);
            int yCount = xCount <= 0 ? 0 : MathUtil.ArrayLength(points[0]);

            for (int x = 0; x < xCount - 1; ++x) {
                for (int y = 0; y < yCount - 1; ++y) {
                    Vector3 P1 = points[x][y];
                    Vector3 P2 = points[x][y + 1];
                    Vector3 P3 = points[x + 1][y];
                    Vector3 P4 = points[x + 1][y + 1];

                    // Cells with a missing corner draw no contour.
                    if ((P1 != null) && (P2 != null) && (P3 != null) && (P4 != null)) {
                        // Value minus level at the 4 corners
                        double d1 = data[x + y * xCount] - level;
                        double d2 = data[x + (y + 1) * xCount] - level;
                        double d3 = data[x + 1 + y * xCount] - level;
                        double d4 = data[x + 1 + (y + 1) * xCount] - level;
                        // At the top level a corner exactly on it counts as slightly below, so a
                        // peak or plateau that only reaches the top tick gets no contour around
                        // it.
                        if (level == topLevel) {
                            if (d1 == 0) d1 = -1e-100;
                            if (d2 == 0) d2 = -1e-100;
                            if (d3 == 0) d3 = -1e-100;
                            if (d4 == 0) d4 = -1e-100;
                        }

                        // Zero counts as positive, so a level passing through a corner puts that
                        // corner above it.
                        int sign1 = (d1 >= 0) ? 1 : -1;
                        int sign2 = (d2 >= 0) ? 1 : -1;
                        int sign3 = (d3 >= 0) ? 1 : -1;
                        int sign4 = (d4 >= 0) ? 1 : -1;

                        // Depth of the cell's p1 p2 p4 triangle, or 2 without buffers; otherDepth
                        // is its partner for the p1 p4 p3 triangle.
                        int depth = (cellDepth != null) ? cellDepth[x + y * (xCount - 1)] : 2;
                        int otherDepth = depth + ((depth & 1) == 0 ? -1 : 1);

                        // A sum of plus or minus 3 means all three corners lie on one side, so the
                        // level does not cross this triangle.
                        if (Math.Abs(sign1 + sign2 + sign4) != 3) {
                            // When the level runs exactly along an edge, only one side adds it:
                            // edge p1 p2 is skipped when the point at x - 1 in this row exists,
                            // and edge p2 p4 when the point at y + 2 in this column exists.
                            if ((d2 != 0) || (d1 != 0) || (x != 0 && points[x - 1][y] != null)) {
                                if ((d2 != 0) || (d4 != 0) || (y + 2 < yCount && points[x][y + 2] != null)) {
                                    bool isFront = (cellDepth == null) || isFrontFacing(P1, P2, P4);
                                    addContourSegment(isFront ? frontLines : backLines,
                                        P1.X, P1.Y, d1,
                                        P2.X, P2.Y, d2,
                                        P4.X, P4.Y, d4,
                                        isFront ? primaryDepth : secondaryDepth, bufferWidth,
                                        depth);
                                }
                            }
                        }

                        if (Math.Abs(sign1 + sign4 + sign3) != 3) {
                            // Same rule for the other triangle: edge p1 p3 defers to the point at
                            // y - 1, and edge p3 p4 to the point at x + 2.
                            if ((d3 != 0) || (d1 != 0) || ((y != 0) && (points[x][y - 1] != null))) {
                                if ((d3 != 0) || (d4 != 0) || (x + 2 < xCount && points[x + 2][y] != null)) {
                                    bool isFront = (cellDepth == null) || isFrontFacing(P1, P4, P3);
                                    addContourSegment(isFront ? frontLines : backLines,
                                        P1.X, P1.Y, d1,
                                        P4.X, P4.Y, d4,
                                        P3.X, P3.Y, d3,
                                        isFront ? primaryDepth : secondaryDepth, bufferWidth,
                                        otherDepth);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Draw the lines added with addSurfaceLine
        private void drawSurfaceLines(double[] xCoords, double[] yCoords, Vector3[][] points,
            int[] cellDepth, int[] primaryDepth, int[] secondaryDepth, int bufferWidth)
        {
            SegmentChainer frontLines = new SegmentChainer();
            SegmentChainer backLines = new SegmentChainer();

            for (int i = 0; i < m_surfaceLines.Count; ++i) {
                // Consecutive lines with the same color and width are drawn together.
                SurfaceLine line = m_surfaceLines[i];
                // Each line is split into segments lying on the surface and collected by facing.
                addSurfaceLineSegments(frontLines, backLines, line.StartX, line.StartY, line.EndX, line.EndY, xCoords, yCoords, points,
                    cellDepth, primaryDepth, secondaryDepth, bufferWidth);
                SurfaceLine next = (i + 1 < m_surfaceLines.Count) ? m_surfaceLines[i + 1] : null;

                // The collected polylines are flushed unless the next line ends where this one
                // starts and has the same color and width, in which case its segments join the
                // same polylines; the last line always flushes.
                if ((next == null) || (next.EndX != line.StartX) || (next.EndY != line.StartY) || (next.LineColor != line.LineColor) || (next.LineWidth != line.LineWidth)) {
                    frontLines.DrawPolylines(drawArea, 0, 0, line.LineColor, line.LineWidth, 0, false, false);
                    backLines.DrawPolylines(drawArea, 0, 0, backSideColor(line.LineColor), line.LineWidth, 0, false, false);
                    frontLines.Clear();
                    backLines.Clear();
                }
            }
        }

        // Split a line given in data values into segments lying on the surface
        private void addSurfaceLineSegments(SegmentChainer frontLines, SegmentChainer backLines, double x0,
            double y0, double x1, double y1,
            double[] xCoords, double[] yCoords, Vector3[][] points,
            int[] cellDepth, int[] primaryDepth, int[] secondaryDepth, int bufferWidth)
        {
            // Ends are converted to pixel coordinates, with y flipped by PlotDepth like m_yCoor.
            x0 = xAxis().ToCoordinate(x0);
            y0 = PlotDepth - yAxis().ToCoordinate(y0);
            x1 = xAxis().ToCoordinate(x1);
            y1 = PlotDepth - yAxis().ToCoordinate(y1);

            // Endpoints are ordered by x; min_y and max_y are the y values at those ends, not a y
            // range, so delta_y may be negative.
            double min_x = Math.Min(x0, x1);
            double max_x = Math.Max(x0, x1);
            double min_y = (min_x == x0) ? y0 : y1;
            double max_y = (max_x == x1) ? y1 : y0;
            double delta_x = max_x - min_x;
            double delta_y = max_y - min_y;

            // The columns spanned come from the floor and ceiling of the Chart.bSearch results;
            // when both land on one index the range is widened to one column.
            int start_index = (int)Math.Floor(Chart.bSearch(xCoords, min_x));
            int end_index = (int)Math.Ceiling(Chart.bSearch(xCoords, max_x));

            if (start_index == end_index) {
                if (start_index > 0)
                    --start_index;
                else
                    ++end_index;
            }

            // A line lying wholly outside the grid in x adds nothing.
            if ((min_x > xCoords[end_index]) || (max_x < xCoords[start_index]))
                return;

            for (int x = start_index; x < end_index; ++x) {
                // The part of the line within the current column
                double curMinX = Math.Max(min_x, xCoords[x]);
                // Clip the line to the current column, find its y at both column edges, then the y
                // range inside the column and the x at each end of that range.
                double curMaxX = Math.Min(max_x, xCoords[x + 1]);
                double curY0 = (delta_x == 0) ? min_y : min_y + delta_y / delta_x * (curMinX - min_x);
                double curY1 = (delta_x == 0) ? max_y : min_y + delta_y / delta_x * (curMaxX - min_x);
                double minY2 = Math.Min(curY0, curY1);
                double maxY2 = Math.Max(curY0, curY1);
                double xAtMinY = (minY2 == curY0) ? curMinX : curMaxX;
                double xAtMaxY = (maxY2 == curY1) ? curMaxX : curMinX;

                // Rows are found the same way for the y range within this column.
                int start_index2 = (int)Math.Floor(Chart.bSearch(yCoords, minY2));
                int end_index2 = (int)Math.Ceiling(Chart.bSearch(yCoords, maxY2));
                if (start_index2 == end_index2) {
                    if (start_index2 > 0)
                        --start_index2;
                    else
                        ++end_index2;
                }

                // The column is skipped when its clipped piece lies outside the grid in y.
                if (!(minY2 > yCoords[end_index2]) && !(maxY2 < yCoords[start_index2])) {
                    for (int y = start_index2; y < end_index2; ++y) {
                        Vector3 P1 = points[x][y];
                        Vector3 P2 = points[x][y + 1];
                        Vector3 P3 = points[x + 1][y];
                        Vector3 P4 = points[x + 1][y + 1];

                        // Cells with a missing corner get no segment.
                        if ((P1 != null) && (P2 != null) && (P3 != null) && (P4 != null)) {
                            double curMinY = Math.Max(minY2, yCoords[y]);
                            double curMaxY = Math.Min(maxY2, yCoords[y + 1]);

                            if (!(curMinY > curMaxY)) {
                                // Clip the piece to the row and find its x at both row edges.
                                double cellX0 = (delta_y == 0) ? xAtMinY : xAtMinY + delta_x / delta_y * (curMinY - minY2);
                                double cellX1 = (delta_y == 0) ? xAtMaxY : xAtMinY + delta_x / delta_y * (curMaxY - minY2);
                                double xStride = xCoords[x + 1] - xCoords[x];
                                double yStride = yCoords[y + 1] - yCoords[y];

                                // Parametric location of the end points within the cell
                                double paraMinX = MathUtil.ClampMagnitude((cellX0 - xCoords[x]) / xStride, 1e+06);
                                // Position inside the cell as parameters: 0 at the lower grid line
                                // and 1 at the upper one in each direction.
                                double paraMinY = MathUtil.ClampMagnitude((curMinY - yCoords[y]) / yStride, 1e+06);
                                double paraMaxX = MathUtil.ClampMagnitude((cellX1 - xCoords[x]) / xStride, 1e+06);
                                double paraMaxY = MathUtil.ClampMagnitude((curMaxY - yCoords[y]) / yStride, 1e+06);

                                // Which triangle of the cell each end point lies in
                                bool startUpper = (paraMinY > paraMinX) || ((paraMinY == paraMinX) && (paraMaxY > paraMaxX));
                                // A point lies in the upper triangle p1 p2 p4 when its y parameter
                                // exceeds its x parameter, as p2 sits at (0, 1) and the diagonal
                                // runs from p1 (0, 0) to p4 (1, 1). A point on the diagonal
                                // follows the other end, so a piece lying along it stays in one
                                // triangle.
                                bool endUpper = (paraMaxY > paraMaxX) || ((paraMaxY == paraMaxX) & startUpper);
                                // Without a diagonal crossing the piece ends at its max point.
                                double splitX = paraMaxX;
                                double splitY = paraMaxY;
                                if (startUpper != endUpper) {
                                    // The line crosses the diagonal
                                    double deno = paraMaxX + paraMinY - paraMinX - paraMaxY;
                                    // Where the piece crosses the diagonal x = y: solving the line
                                    // from (minX, minY) to (maxX, maxY) for x = y gives (maxX *
                                    // minY - minX * maxY) / (maxX + minY - minX - maxY). For
                                    // example (0, 0.5) to (1, 0.5) gives 0.5 / 1 = 0.5.
                                    if (deno != 0)
                                        splitY = splitX = MathUtil.ClampMagnitude((paraMaxX * paraMinY - paraMinX * paraMaxY) / deno, 1e+06);
                                }

                                // Barycentric weights from the parameters (x, y): in the upper
                                // triangle p1 gets 1 - y, p2 gets y - x and p4 the rest, x; in the
                                // lower one p1 gets 1 - x, p4 gets y and p3 the rest, x - y. Each
                                // cell corner maps to its own point, so (0, 1) gives p2.
                                Vector3 curMin = startUpper ?
                                    interpolatePoint(P1, P2, P4, 1 - paraMinY, paraMinY - paraMinX) :
                                    interpolatePoint(P1, P4, P3, 1 - paraMinX, paraMinY);
                                Vector3 curSplit = startUpper ?
                                    interpolatePoint(P1, P2, P4, 1 - splitY, splitY - splitX) :
                                    interpolatePoint(P1, P4, P3, 1 - splitX, splitY);

                                // Depth of the p1 p2 p4 triangle, or 2 without buffers; pieces in
                                // the lower triangle use the partner depth.
                                int depth = (cellDepth != null) ? cellDepth[x + y * (xCoords.Length - 1)] : 2;
                                int otherDepth = depth + ((depth & 1) == 0 ? -1 : 1);
                                // Without buffers every piece counts as front.
                                bool isFront = (cellDepth == null) ||
                                    (startUpper && isFrontFacing(P1, P2, P4)) ||
                                    (!startUpper && isFrontFacing(P1, P4, P3));
                                // Color 0 and width 1 are not used here because the piece goes to
                                // a chainer, which drawSurfaceLines later draws with the line's
                                // own color and width.
                                drawDepthTestedLine(curMin.X, curMin.Y, curSplit.X, curSplit.Y,
                                    isFront ? primaryDepth : secondaryDepth, bufferWidth,
                                    startUpper ? depth : otherDepth, 0, 1,
                                    isFront ? frontLines : backLines);

                                // A second piece, from the split point to the max point, is added
                                // only when the piece crossed the diagonal.
                                if ((splitX != paraMaxX) || (splitY != paraMaxY)) {
                                    Vector3 curMax = endUpper ?
                                        interpolatePoint(P1, P2, P4, 1 - paraMaxY, paraMaxY - paraMaxX) :
                                        interpolatePoint(P1, P4, P3, 1 - paraMaxX, paraMaxY);
                                    bool isFront2 = (cellDepth == null) ||
                                        (endUpper && isFrontFacing(P1, P2, P4)) ||
                                        (!endUpper && isFrontFacing(P1, P4, P3));
                                    drawDepthTestedLine(curSplit.X, curSplit.Y, curMax.X, curMax.Y,
                                        isFront2 ? primaryDepth : secondaryDepth, bufferWidth,
                                        endUpper ? depth : otherDepth, 0, 1,
                                        isFront2 ? frontLines : backLines);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Weighted combination of the x and y of three points
        private Vector3 interpolatePoint(Vector3 p1, Vector3 p2, Vector3 p3,
            double p1Weight, double p2Weight)
        {
            // p1 and p2 get the given weights and p3 the rest, so the three sum to 1; callers read
            // only X and Y, and Z is set to 0.
            double x = p1.X * p1Weight + p2.X * p2Weight + p3.X * (1 - p1Weight - p2Weight);
            double y = p1.Y * p1Weight + p2.Y * p2Weight + p3.Y * (1 - p1Weight - p2Weight);
            return new Vector3(x, y, 0);
        }

        private bool isMonotonic(double[] values)
        {
            // The direction comes from the first and last values, then every neighbouring pair
            // must follow it, with equal neighbours allowed: {3, 2, 2, 1} passes and {1, 3, 2}
            // fails.
            if ((values == null) || (values.Length < 2))
                return true;

            bool nonDescending = values[0] <= values[values.Length - 1];
            for (int i = 1; i < values.Length; ++i) {
                if (nonDescending) {
                    if (values[i - 1] > values[i])
                        return false;
                } else if (values[i - 1] < values[i])
                    return false;
            }
            return true;
        }

        private int countNoValue(double[] values)
        {
            // Counts entries equal to the 1.7e+308 no-value marker; a null array counts 0.
            int count = 0;
            if (values != null) {
                for (int j = 0; j < values.Length; ++j)
                {
                    if (values[j] == 1.7e+308)
                        count++;
                }
            }
            return count;
        }

        // Returns the indexes of the valid values, sorted by value
        private int[] sortedValidIndexes(double[] values)
        {
            // null when nothing is valid; otherwise the indexes of present values sorted by value,
            // so {5, no value, 2} gives {2, 0}.
            int count = MathUtil.ArrayLength(values) - countNoValue(values);
            if (count == 0)
                return null;

            int[] result = new int[count];
            int i = 0;
            int next = 0;

            for (; i < values.Length; ++i) {
                if (values[i] != 1.7e+308)
                    result[next++] = i;
            }

            // Array.Sort is not stable, so indexes of equal values may come in any order.
            Array.Sort(result, new ValueIndexComparer<double>(values));
            return result;
        }

        // Remove missing x and y values and sort the data by x and y
        private void normalizeData()
        {
            int zCount = MathUtil.ArrayLength(m_zData);

            // Nothing changes when both coordinate arrays are complete and monotonic in either
            // direction, or when there is no z.
            if (((countNoValue(m_xData) == 0) && isMonotonic(m_xData) && (countNoValue(m_yData) == 0) && isMonotonic(m_yData)) || (zCount == 0))
                return;

            int[] idx_x = sortedValidIndexes(m_xData);
            int[] idx_y = sortedValidIndexes(m_yData);

            // If every x or every y is missing, the whole data set is cleared.
            if ((MathUtil.ArrayLength(idx_x) == 0) || (MathUtil.ArrayLength(idx_y) == 0)) {
                // The data set is empty.
                m_xData = null;
                m_yData = null;
                m_zData = null;
                m_cData = null;
                return;
            }

            bool hasColor = MathUtil.ArrayLength(m_cData) > 0;
            double[] new_x = new double[idx_x.Length];
            double[] new_y = new double[idx_y.Length];
            double[] new_z = new double[idx_x.Length * idx_y.Length];
            double[] new_c = hasColor ? new double[new_z.Length] : null;

            // Copy z, and color when present, for each kept row and column in sorted order; the
            // old row starts at idx_y[y] times the old x count. For example x {20, no value, 10}
            // keeps indexes {2, 0}, so each new row holds the old values at positions 2 and 0.
            for (int y = 0; y < idx_y.Length; ++y) {
                new_y[y] = m_yData[idx_y[y]];
                int org_row = idx_y[y] * m_xData.Length;
                int new_row = y * idx_x.Length;
                for (int x = 0; x < idx_x.Length; ++x) {
                    new_z[new_row + x] = m_zData[org_row + idx_x[x]];

                    if (hasColor)
                        new_c[new_row + x] = m_cData[org_row + idx_x[x]];
                }
            }

            for (int x = 0; x < idx_x.Length; ++x)
                new_x[x] = m_xData[idx_x[x]];

            m_xData = new_x;
            m_yData = new_y;
            m_zData = new_z;
            m_cData = new_c;
        }

        // Interpolate the data onto a regular grid
        private bool smoothSurface(double[] grid, int columns, int scale)
        {
            // Returns false, leaving grid untouched, when any input is empty or there are no
            // columns.
            if ((MathUtil.ArrayLength(m_xData) == 0) || (MathUtil.ArrayLength(m_yData) == 0) || (MathUtil.ArrayLength(m_zData) == 0) || (MathUtil.ArrayLength(grid) == 0) || (columns == 0))
                return false;

            // rows follows from the buffer size, so the caller fixes both sizes through grid and
            // columns.
            int rows = grid.Length / columns;

            double OrgMinX = ArrayMath.MinOf(m_xData);
            double OrgMaxX = ArrayMath.MaxOf(m_xData);
            if (OrgMinX > OrgMaxX)
                return false;

            // The pixel extent of the data is mapped to integer sample positions scaled by scale,
            // giving sub-cell precision: xScale = (columns - 1) * scale / pixel span. With 50
            // columns over 400 pixels and scale 256, xScale is 49 * 256 / 400 = 31.36, and the far
            // edge maps to 12544 = 49 * 256.
            OrgMinX = xAxis().ToCoordinate(OrgMinX);
            OrgMaxX = xAxis().ToCoordinate(OrgMaxX);
            double xScale = (OrgMinX == OrgMaxX) ? 1 : (columns - 1) * scale / Math.Abs(OrgMaxX - OrgMinX);
            // xMin is the smaller pixel end, whichever data end maps to it.
            double xMin = Math.Min(OrgMinX, OrgMaxX);

            double OrgMinY = ArrayMath.MinOf(m_yData);
            double OrgMaxY = ArrayMath.MaxOf(m_yData);
            if (OrgMinY > OrgMaxY)
                return false;

            OrgMinY = yAxis().ToCoordinate(OrgMinY);
            OrgMaxY = yAxis().ToCoordinate(OrgMaxY);
            // A single y position spans no pixels, so a scale of 1 is used instead of dividing by
            // zero; x is handled the same way above.
            double yScale = (OrgMinY == OrgMaxY) ? 1 : (rows - 1) * scale / Math.Abs(OrgMaxY - OrgMinY);
            double yMin = Math.Min(OrgMinY, OrgMaxY);

            // Erase the grid to undefined
            MathUtil.Fill<double>(grid, 1.7e+308);
            bool hasColor = MathUtil.ArrayLength(m_cData) > 0;

            // Same test as in onLayoutContents: more grid positions than z values means parallel
            // point lists (x[i], y[i], z[i]).
            if ((long)MathUtil.ArrayLength(m_xData) * m_yData.Length > m_zData.Length) {
                // Scattered data - the x, y and z arrays are point lists
                int fieldSize = Math.Min(m_xData.Length, Math.Min(m_yData.Length, m_zData.Length));
                int[] x_index = new int[fieldSize];
                int[] y_index = new int[fieldSize];
                double[] z_value = new double[fieldSize];
                double[] c_value = hasColor ? new double[fieldSize] : null;
                // Only points with x, y and z all present are kept, and index counts them.
                int index = 0;
                for (int i = 0; i < fieldSize; ++i) {
                    if ((m_xData[i] != 1.7e+308) && (m_yData[i] != 1.7e+308) && (m_zData[i] != 1.7e+308)) {
                        // Each point's pixel position becomes an integer sample position measured
                        // from xMin and yMin.
                        x_index[index] = (int)MathUtil.Round(xScale * (xAxis().ToCoordinate(m_xData[i]) - xMin));
                        y_index[index] = (int)MathUtil.Round(yScale * (yAxis().ToCoordinate(m_yData[i]) - yMin));
                        z_value[index] = m_zData[i];
                        if (hasColor)
                            c_value[index] = m_cData[i];
                        ++index;
                    }
                }

                // Only the first index entries of the arrays were filled, and that count is passed
                // along.
                Triangulator triangulator = new Triangulator(x_index, y_index, index);

                // Color is interpolated onto its own copy of the no-value-filled grid and replaces
                // m_cData, so color takes the new grid layout; z is interpolated with grid as its
                // target.
                if (hasColor)
                    m_cData = triangulator.Interpolate(c_value, (double[])grid.Clone(), columns, scale, m_colorSmooth);

                triangulator.Interpolate(z_value, grid, columns, scale, m_smooth);
            } else {
                // Gridded data
                int x_size = m_xData.Length;
                // Gridded data: the row count is limited by both the y count and the rows z can
                // fill, so a short z array trims y.
                int y_size = Math.Min(m_yData.Length, m_zData.Length / x_size);
                if ((x_size == 0) || (y_size == 0))
                    return false;

                int[] x_index = new int[x_size];
                int[] y_index = new int[y_size];
                // Sample positions per column and per row are computed once and shared by all
                // points.
                for (int x = 0; x < x_size; ++x)
                    x_index[x] = (int)MathUtil.Round(xScale * (xAxis().ToCoordinate(m_xData[x]) - xMin));

                for (int y = 0; y < y_size; ++y)
                    y_index[y] = (int)MathUtil.Round(yScale * (yAxis().ToCoordinate(m_yData[y]) - yMin));

                // Any missing z turns the grid into a point list of its present values so the
                // triangulator can fill the holes.
                int undefined_count = countNoValue(m_zData);
                if (undefined_count > 0) {
                    // There are undefined points. Compact the defined points into point lists.
                    int compact_size = x_size * y_size - undefined_count;
                    int[] compact_x_index = new int[compact_size];
                    int[] compact_y_index = new int[compact_size];
                    double[] compact_z = new double[compact_size];
                    double[] compact_c = hasColor ? new double[compact_z.Length] : null;
                    // next_slot counts the present values and ends at compact_size.
                    int next_slot = 0;
                    for (int y = 0; y < y_size; ++y) {
                        int base_index = y * x_size;
                        for (int x = 0; x < x_size; ++x) {
                            double v = m_zData[base_index + x];
                            if (v != 1.7e+308) {
                                compact_x_index[next_slot] = x_index[x];
                                compact_y_index[next_slot] = y_index[y];
                                compact_z[next_slot] = v;
                                if (hasColor)
                                    compact_c[next_slot] = m_cData[base_index + x];
                                ++next_slot;
                            }
                        }
                    }

                    Triangulator triangulator = new Triangulator(compact_x_index, compact_y_index, compact_size);

                    if (hasColor)
                        m_cData = triangulator.Interpolate(compact_c, (double[])grid.Clone(), columns, scale, m_colorSmooth);

                    triangulator.Interpolate(compact_z, grid, columns, scale, m_smooth);
                } else {
                    // No undefined points. Can simply pass them in.
                    CurveInterpolator interpolator = new CurveInterpolator();

                    // A complete grid goes to the curve interpolator; the color call gets copies
                    // of the index arrays and of grid, so the z call receives its arrays as they
                    // were.
                    if (hasColor)
                        m_cData = interpolator.Interpolate((int[])x_index.Clone(), (int[])y_index.Clone(), m_cData, (double[])grid.Clone(), columns, scale, m_colorSmooth);

                    interpolator.Interpolate(x_index, y_index, m_zData, grid, columns, scale, m_smooth);
                }
            }

            // Derive the pixel coordinates of the grid
            m_xCoor = new double[columns];
            m_yCoor = new double[rows];
            // Grid pixel coordinates invert the scaling, i / xScale * scale past xMin; with the
            // numbers above, i = 49 gives 49 / 31.36 * 256 = 400 pixels past xMin.
            for (int i = 0; i < columns; ++i)
                m_xCoor[i] = xMin + i / xScale * scale;

            for (int i = 0; i < rows; ++i)
                m_yCoor[i] = yMin + i / yScale * scale;

            return true;
        }

        // The dynamic color used to fill the surface with the color axis gradient
        private int getDynamicColor()
        {
            // 0 means not yet allocated; the color is allocated once, linked to the color axis,
            // and returned unchanged by later calls.
            if (m_dynamicColor == 0) {
                m_dynamicColor = drawArea.dynamicColor();
                drawArea.chartCanvas.SetColorAxisEffect(m_dynamicColor, colorAxis());
            }

            return m_dynamicColor;
        }

        // Color for a triangle, using a linear gradient of the value across the triangle
        private int planeColor(double x0, double y0, double v0, double x1, double y1, double v1,
            double x2, double y2, double v2)
        {
            double gradX;
            double gradY;
            double offset;
            // Fit value = gradX * x + gradY * y + offset through the three screen points.
            solvePlane(x0, y0, v0, x1, y1, v1, x2, y2, v2, out gradX, out gradY, out offset);
            // A flat value gives the plain color axis color at that value.
            if ((0 == gradX) && (0 == gradY))
                return colorAxis().getColor(offset);

            // Otherwise the shared dynamic color is given this triangle's gradient and returned.
            drawArea.chartCanvas.ApplyColorAxisEffect(getDynamicColor(), gradX, gradY, offset, 1);
            return m_dynamicColor;
        }

        // Color for a line, using a linear gradient of the value along the line
        private int lineColor(double x0, double y0, double v0, double x1, double y1,
            double v1, double alpha)
        {
            double maxValue = Math.Max(v0, v1);
            double minValue = Math.Min(v0, v1);

            double dx = x1 - x0;
            double dy = y1 - y0;
            double dv = v1 - v0;

            // When both end values map to the same color axis color, the line is one color.
            int minColor = colorAxis().getColor(minValue);
            int maxColor = colorAxis().getColor(maxValue);
            bool isConstant = minColor == maxColor;
            double absDx = Math.Abs(dx);
            double absDy = Math.Abs(dy);

            // A line shorter than half a pixel in both directions takes the color of its middle
            // value; values 10 and 30 use the color at 20.
            if (!isConstant && absDx < 0.5 && absDy < 0.5) {
                isConstant = true;
                minColor = colorAxis().getColor((minValue + maxValue) / 2);
            }

            // A constant color is returned as is for alpha 1, otherwise passed to
            // ScaleColorBrightness with alpha times 1024 rounded, so alpha 0.5 gives 512.
            if (isConstant) {
                if (alpha == 1)
                    return minColor;
                return DrawArea.ScaleColorBrightness(minColor, (int)MathUtil.Round(alpha * 1024));
            }

            // Otherwise the gradient runs along the longer screen axis only. For value 10 at x 100
            // and 30 at x 120, gradX is 1 and the offset -90, so x 120 maps to 30.
            if (absDx >= absDy) {
                double gradX = dv / dx;
                drawArea.chartCanvas.ApplyColorAxisEffect(getDynamicColor(), gradX, 0, v0 - gradX * x0, alpha);
                return m_dynamicColor;
            }

            double gradY = dv / dy;
            drawArea.chartCanvas.ApplyColorAxisEffect(getDynamicColor(), 0, gradY, v0 - gradY * y0, alpha);
            return m_dynamicColor;
        }

        // Texture brush for a triangle, mapping the texture by the x and y coordinates of the surface
        private int textureBrush(double x0, double y0, double rx0, double ry0, double x1, double y1, double rx1, double ry1,
            double x2, double y2, double rx2, double ry2)
        {
            double ux;
            double uy;
            double u0;
            // Two plane fits map screen position to grid x and grid y; their six coefficients,
            // scaled by 4096, place the texture on the triangle.
            solvePlane(x0, y0, rx0, x1, y1, rx1, x2, y2, rx2, out ux, out uy, out u0);
            double vx;
            double vy;
            double v0;
            solvePlane(x0, y0, ry0, x1, y1, ry1, x2, y2, ry2, out vx, out vy, out v0);
            // The previous brush goes to drawArea.reuseBrush before a new one is created.
            if (m_textureBrush != TransparentColor)
                drawArea.reuseBrush(m_textureBrush);

            m_textureBrush = drawArea.DynamicColorFromPattern(m_texture, ux * 4096, uy * 4096, u0 * 4096, vx * 4096, vy * 4096, v0 * 4096);
            return m_textureBrush;
        }

        // Texture brush for a line, mapping the texture by the x and y coordinates of the surface
        private int lineTextureBrush(double x0, double y0, double rx0, double ry0, double x1, double y1, double rx1, double ry1)
        {
            double ux;
            double uy;
            double u0;
            // Same as textureBrush, with the mapping fitted along the line's longer axis by
            // solveLine.
            solveLine(x0, y0, rx0, x1, y1, rx1, out ux, out uy, out u0);
            double vx;
            double vy;
            double v0;
            solveLine(x0, y0, ry0, x1, y1, ry1, out vx, out vy, out v0);
            if (m_textureBrush != TransparentColor)
                drawArea.reuseBrush(m_textureBrush);

            m_textureBrush = drawArea.DynamicColorFromPattern(m_texture, ux * 4096, uy * 4096, u0 * 4096, vx * 4096, vy * 4096, v0 * 4096);
            return m_textureBrush;
        }

        // Find the linear function v = gradX * x + gradY * y + offset through three points
        private void solvePlane(double x0, double y0, double v0, double x1, double y1, double v1,
            double x2, double y2, double v2, out double gradX, out double gradY, out double offset)
        {
            // Edge vectors a and b from point 0; det is their 2D cross product, twice the signed
            // area of the triangle.
            double ax = x1 - x0;
            double ay = y1 - y0;
            double bx = x2 - x0;
            double by = y2 - y0;
            double det = ax * by - bx * ay;
            // Near-zero area: the triangle is widened by 0.2 pixel across its main direction so
            // the fit stays defined.
            if (Math.Abs(det) < 1e-09) {
                // Degenerated triangle - widen it slightly
                if (Math.Abs(ax) + Math.Abs(bx) > Math.Abs(ay) + Math.Abs(by)) {
                    ay += MathUtil.Sign(bx) * 0.2;
                    by -= MathUtil.Sign(ax) * 0.2;
                } else {
                    ax += MathUtil.Sign(by) * 0.2;
                    bx -= MathUtil.Sign(ay) * 0.2;
                }

                det = ax * by - bx * ay;
                // Still degenerate: the fit becomes a constant at the average of the three values,
                // with det set to 1 so the gradients below come out 0.
                if (Math.Abs(det) < 1e-09) {
                    det = 1;
                    double average = (v0 + v1 + v2) / 3;
                    v2 = average;
                    v1 = average;
                    v0 = average;
                }
            }

            // Cramer's rule on the value differences. For (0, 0, 0), (10, 0, 10), (0, 10, 5): det
            // is 100, gradX (10 * 10 - 5 * 0) / 100 = 1, gradY (5 * 10 - 10 * 0) / 100 = 0.5,
            // offset 0.
            v1 -= v0;
            v2 -= v0;
            gradX = (v1 * by - v2 * ay) / det;
            gradY = (v2 * ax - v1 * bx) / det;
            offset = v0 - gradX * x0 - gradY * y0;
        }

        // Find a linear function v = gradX * x + gradY * y + offset through two points
        private void solveLine(double x0, double y0, double v0, double x1, double y1, double v1,
            out double gradX, out double gradY, out double offset)
        {
            double dx = x1 - x0;
            double dy = y1 - y0;
            double dv = v1 - v0;
            // Coincident points give a constant at the mean of the two values.
            if (dx == 0 && dy == 0) {
                gradX = 0;
                gradY = 0;
                offset = (v0 + v1) / 2;
                return;
            }

            // Otherwise the gradient uses only the axis with the larger change, and the other
            // gradient is 0.
            if (Math.Abs(dx) >= Math.Abs(dy)) {
                gradX = dv / dx;
                gradY = 0;
                offset = v0 - gradX * x0;
                return;
            }

            gradY = dv / dy;
            gradX = 0;
            offset = v0 - gradY * y0;
        }

        // Fill a triangle of the surface. Each vertex has its pixel coordinates, grid coordinates,
        // value and shade.
        private void fillTriangle(double x0, double y0, double rx0, double ry0, double v0, double shade0,
            double x1, double y1, double rx1, double ry1, double v1, double shade1,
            double x2, double y2, double rx2, double ry2, double v2, double shade2)
        {
            int color;
            // A shade of 1.7e+308 is what lightingShade returns for a back face in fixed-color
            // mode, so the stored back color is used with neutral shades of 1. Only shade0 is
            // tested; in that mode each shade of a back triangle carries the marker.
            if (shade0 == 1.7e+308) {
                // Back side drawn in a fixed color
                if (Math.Abs(m_backDiffuse) > 4.294967295e+09)
                    color = 0;
                else
                    color = (int)((long)m_backDiffuse & 4294967295L);

                double noShade = 1;
                shade2 = noShade;
                shade1 = noShade;
                shade0 = noShade;
            } else if (m_texture != TransparentColor) {
                // Texture path, layered by m_texturePaintOrder: a negative order paints the value
                // gradient first so the texture lands over it.
                if (m_texturePaintOrder < 0) {
                    color = planeColor(x0, y0, v0, x1, y1, v1, x2, y2, v2);
                    drawArea.DrawPolygonPoint(x0, y0, shade0, x1, y1, shade1, x2, y2, shade2, color);
                }

                color = textureBrush(x0, y0, rx0, ry0, x1, y1, rx1, ry1, x2, y2, rx2, ry2);
                // A positive order paints the texture first and the value gradient over it; zero
                // paints the texture only.
                if (m_texturePaintOrder > 0) {
                    drawArea.DrawPolygonPoint(x0, y0, shade0, x1, y1, shade1, x2, y2, shade2, color);
                    color = planeColor(x0, y0, v0, x1, y1, v1, x2, y2, v2);
                }
            } else
                color = planeColor(x0, y0, v0, x1, y1, v1, x2, y2, v2);

            // The final fill uses whichever color was chosen last.
            drawArea.DrawPolygonPoint(x0, y0, shade0, x1, y1, shade1, x2, y2, shade2, color);
        }

        // Draw a wire frame segment
        private void drawWireSegment(double x0, double y0, double rx0, double ry0, double v0,
            double x1, double y1, double rx1, double ry1, double v1,
            double shade, int wireWidth)
        {
            int color;

            // Same layering as fillTriangle, with order 2 putting the value color under the
            // texture and 8 over it; shade is passed as the alpha of lineColor.
            if (m_texture != TransparentColor) {
                if (m_texturePaintOrder == 2) {
                    color = lineColor(x0, y0, v0, x1, y1, v1, shade);
                    drawArea.line(x0, y0, x1, y1, color, wireWidth);
                }

                color = lineTextureBrush(x0, y0, rx0, ry0, x1, y1, rx1, ry1);
                if (m_texturePaintOrder == 8) {
                    drawArea.line(x0, y0, x1, y1, color, wireWidth);
                    color = lineColor(x0, y0, v0, x1, y1, v1, shade);
                }
            } else
                color = lineColor(x0, y0, v0, x1, y1, v1, shade);

            drawArea.line(x0, y0, x1, y1, color, wireWidth);
        }

        // Add the contour segment crossing a triangle. Each vertex has its coordinates and its value
        // relative to the contour level.
        private void addContourSegment(SegmentChainer chainer, double x0, double y0, double d0,
            double x1, double y1, double d1, double x2, double y2, double d2,
            int[] depthBuffer, int bufferWidth, int depth)
        {
            int sign0 = d0 >= 0 ? 1 : -1;
            int sign1 = d1 >= 0 ? 1 : -1;
            int sign2 = d2 >= 0 ? 1 : -1;
            // The sum of signs is plus or minus 3 when no edge crosses the level. Otherwise the
            // one vertex whose sign differs from the sum is alone on its side and is moved to
            // position 0, so the crossing edges are 0 to 1 and 0 to 2; signs +, -, - give sum -1
            // and vertex 0 is already the lone one.
            int sum = sign0 + sign1 + sign2;
            if (sum == 3 || sum == -3)
                return;

            // Move the vertex on its own side of the contour to the first position
            if (sign1 != sum) {
                MathUtil.Swap<double>(ref x0, ref x1);
                MathUtil.Swap<double>(ref y0, ref y1);
                MathUtil.Swap<double>(ref d0, ref d1);
            } else if (sign2 != sum) {
                MathUtil.Swap<double>(ref x0, ref x2);
                MathUtil.Swap<double>(ref y0, ref y2);
                MathUtil.Swap<double>(ref d0, ref d2);
            }

            // t is the fraction along each edge where the value reaches the level, d0 / (d0 - d);
            // d0 = -2 and d1 = 6 give 0.25.
            double t1 = d0 / (d0 - d1);
            double t2 = d0 / (d0 - d2);
            drawDepthTestedLine(x0 * (1 - t1) + x1 * t1, y0 * (1 - t1) + y1 * t1, x0 * (1 - t2) + x2 * t2, y0 * (1 - t2) + y2 * t2,
                depthBuffer, bufferWidth, depth, 0, 1, chainer);
        }

        // The shade of a surface with the given normal
        private double lightingShade(Vector3 normal, bool isBackFace)
        {
            // Back faces: fixed-color mode returns the marker that fillTriangle recognises;
            // brightness mode lights with the front parameters scaled by twice the back
            // brightness; lighting mode uses the back parameters doubled. Diffuse is passed
            // negated for back faces.
            if (isBackFace) {
                if (m_backAmbient == 1.7e+308)
                    return 1.7e+308;

                if (m_backDiffuse == 1.7e+308) {
                    double bright = 2 * m_backAmbient;
                    return Projector.ComputeLighting(normal, m_ambient * bright, -m_diffuse * bright, m_specular * bright, m_shininess);
                }

                return Projector.ComputeLighting(normal, m_backAmbient * 2, -m_backDiffuse * 2, m_backSpecular * 2, m_backShininess);
            }

            // Front faces use the front parameters doubled, so the defaults 0.5, 0.5 and 1 become
            // 1, 1 and 2.
            return Projector.ComputeLighting(normal, m_ambient * 2, m_diffuse * 2, m_specular * 2, m_shininess);
        }

        /// <summary>
        /// Record of one addSurfaceLine call; its ends are in axis values and are converted to
        /// pixels when drawn.
        /// </summary>
        private class SurfaceLine {
            internal double StartX;
            internal double StartY;
            internal double EndX;
            internal double EndY;
            internal int LineColor;
            internal int LineWidth;
            internal int LineSide;

            public SurfaceLine() {
            }
        }

        private partial class ValueIndexComparer<T0> : IComparer<int> where T0 : IComparable<T0> {
            /// <summary>
            /// Compares two indexes by the values they point to, letting Array.Sort order an index
            /// array without moving the values themselves.
            /// </summary>
            private T0[] values;

            internal ValueIndexComparer(T0[] values)
            {
                this.values = values;
            }

            public int Compare(int x, int y)
            {
                return values[x].CompareTo(values[y]);
            }
        }
    }
}
