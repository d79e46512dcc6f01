namespace ChartDirector
{
    using System;
    using System.Resources;
    using System.Text;
    using ChartDirector.Internal;

    /// <summary>
    /// The Chart class holds the constants and utility functions shared by all ChartDirector charts.
    /// </summary>
    public class Chart
    {
        //
        // Axis label and scale constants.
        //

        /// <summary>
        /// Represents an axis label tick at a logarithmic position. Normally used in axis.addLabel.
        /// </summary>

        public const double LogTick = 1.6e+308;

        /// <summary>
        /// Represents an axis label tick at a linear position. Normally used in axis.addLabel.
        /// </summary>

        public const double LinearTick = 1.5e+308;

        /// <summary>
        /// Represents an axis tick that has no label in the major tick level. Normally used in axis.addLabel.
        /// </summary>

        public const double MinorTickOnly = -1.7e+308;

        /// <summary>
        /// Represents an axis tick that has no label in the micro tick level. Normally used in axis.addLabel.
        /// </summary>

        public const double MicroTickOnly = -1.6e+308;

        /// <summary>
        /// When used together with LogTick or LinearTick, specify the major tick interval.
        /// Normally used in axis.addLabel.
        /// </summary>

        public const double TickInc = 1e+200;

        /// <summary>
        /// When used as an argument in grid line functions, the tick spacing is determined automatically.
        /// </summary>

        public const int AutoGrid = -2;

        /// <summary>
        /// Represents a bar depth that extends to touch the previous stacked layer.
        /// </summary>

        public const double TouchBar = -1.7e-100;

        /// <summary>
        /// Represents a value in axis.addZone to indicate the zone fill to the bounds of the axis.
        /// </summary>

        public const double DataBound = -1.7e-100;

        /// <summary>
        /// Represents a missing data value.
        /// </summary>

        public const double NoValue = 1.7e+308;

        internal const int DrawModeOff = 0;
        internal const int DrawModeOn = 1;
        internal const int DrawModeAuto = 2;
        internal const int DrawModeForced = 3;
        internal const int AlignModeFour = 4;
        internal const int AlignModeFive = 5;
        internal const int AlignModeSix = 6;
        internal const int AlignModeSeven = 7;

        //
        // Location constants. The following constants are used to represent locations in various methods.
        //

        /// <summary>
        /// Represents the bottom left position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int BottomLeft = 1;

        /// <summary>
        /// Represents the bottom center position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int BottomCenter = 2;

        /// <summary>
        /// Represents the bottom right position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int BottomRight = 3;

        /// <summary>
        /// Represents the middle left position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int Left = 4;

        /// <summary>
        /// Represents the centered position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int Center = 5;

        /// <summary>
        /// Represents the middle right position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int Right = 6;

        /// <summary>
        /// Represents the top left position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int TopLeft = 7;

        /// <summary>
        /// Represents the top center position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int TopCenter = 8;

        /// <summary>
        /// Represents the top right position of a box, such as a plot area, legend box, text box, etc.
        /// </summary>

        public const int TopRight = 9;

        /// <summary>
        /// Alternative name for TopCenter.
        /// </summary>

        public const int Top = 8;

        /// <summary>
        /// Alternative name for BottomCenter.
        /// </summary>

        public const int Bottom = 2;

        /// <summary>
        /// Represents the top left corner of a box.
        /// </summary>

        public const int TopLeft2 = 10;

        /// <summary>
        /// Represents the top right corner of a box.
        /// </summary>

        public const int TopRight2 = 11;

        /// <summary>
        /// Represents the bottom left corner of a box.
        /// </summary>

        public const int BottomLeft2 = 12;

        /// <summary>
        /// Represents the bottom right corner of a box.
        /// </summary>

        public const int BottomRight2 = 13;

        //
        // Anti-alias constants.
        //

        /// <summary>
        /// Disable anti-alias for text and lines.
        /// </summary>

        public const int NoAntiAlias = 0;

        /// <summary>
        /// Normal anti-alias output.
        /// </summary>

        public const int AntiAlias = 1;

        /// <summary>
        /// Select anti-alias automatically.
        /// </summary>

        public const int AutoAntiAlias = 2;

        /// <summary>
        /// Represents ClearType anti-alias.
        /// </summary>

        public const int ClearType = 3;

        internal const int TextRenderMode = 4;
        internal const int TextRenderModeAlt = 5;

        private const int CompatAntiAliasWidth = 140;

        /// <summary>
        /// For backward compatibility with earlier versions of ChartDirector.
        /// </summary>

        public const int CompatAntiAlias = 6;

        //
        // Image coloring methods
        //

        /// <summary>
        /// Use the palette colors as much as possible, creating new colors only when no close match exists.
        /// </summary>

        public const int TryPalette = 0;

        /// <summary>
        /// Use all colors in the palette.
        /// </summary>

        public const int ForcePalette = 1;

        /// <summary>
        /// Ignore the palette and create new colors.
        /// </summary>

        public const int NoPalette = 2;

        //
        // Dithering methods
        //

        /// <summary>
        /// Represents using a simple nearest color approximation without using dithering.
        /// </summary>

        public const int Quantize = 0;

        /// <summary>
        /// Represents using the ordered dither algorithm.
        /// </summary>

        public const int OrderedDither = 1;

        /// <summary>
        /// Represents using the error-diffusion algorithm.
        /// </summary>

        public const int ErrorDiffusion = 2;

        //
        // Resampling filter methods
        //

        /// <summary>
        /// Represents the box filter.
        /// </summary>

        public const int BoxFilter = 0;

        /// <summary>
        /// Represents the linear filter.
        /// </summary>

        public const int LinearFilter = 1;

        /// <summary>
        /// Represents the quadratic filter.
        /// </summary>

        public const int QuadraticFilter = 2;

        /// <summary>
        /// Represents the B-Spline filter.
        /// </summary>

        public const int BSplineFilter = 3;

        /// <summary>
        /// Represents the Hermite filter.
        /// </summary>

        public const int HermiteFilter = 4;

        /// <summary>
        /// Represents the Catmull-Rom filter.
        /// </summary>

        public const int CatromFilter = 5;

        /// <summary>
        /// Represents the Mitchell filter.
        /// </summary>

        public const int MitchellFilter = 6;

        /// <summary>
        /// Represents the sinc filter.
        /// </summary>

        public const int SincFilter = 7;

        /// <summary>
        /// Represents the Lanczos filter.
        /// </summary>

        public const int LanczosFilter = 8;

        /// <summary>
        /// Represents the Gaussian filter.
        /// </summary>

        public const int GaussianFilter = 9;

        /// <summary>
        /// Represents the Hanning filter.
        /// </summary>

        public const int HanningFilter = 10;

        /// <summary>
        /// Represents the Hamming filter.
        /// </summary>

        public const int HammingFilter = 11;

        /// <summary>
        /// Represents the Blackman filter.
        /// </summary>

        public const int BlackmanFilter = 12;

        /// <summary>
        /// Represents the Bessel filter.
        /// </summary>

        public const int BesselFilter = 13;

        //
        // Special colors. These constants are used as arguments to set the various colors of the
        // chart.
        //

        /// <summary>
        /// Represents complete transparency.
        /// </summary>

        public const int Transparent = unchecked((int)0xFF000000);

        /// <summary>
        /// Represents the color at palette position 0.
        /// </summary>

        public const int Palette = unchecked((int)0xFFFF0000);

        /// <summary>
        /// Represents the background color.
        /// </summary>

        public const int BackgroundColor = unchecked((int)0xFFFF0000);

        /// <summary>
        /// Represents the default line color.
        /// </summary>

        public const int LineColor = unchecked((int)0xFFFF0001);

        /// <summary>
        /// Represents the default text color.
        /// </summary>

        public const int TextColor = unchecked((int)0xFFFF0002);

        /// <summary>
        /// Represents the color of a data series.
        /// </summary>

        public const int DataColor = unchecked((int)0xFFFF0008);

        /// <summary>
        /// Represents the same color as the main color.
        /// </summary>

        public const int SameAsMainColor = unchecked((int)0xFFFF0007);

        internal const int GlowLevelPrimary = 4;
        internal const int GlowLevelSecondary = 4;

        //
        // Image file formats. Constants used to specify the various image file formats supported.
        //

        /// <summary>
        /// Represents the PNG file format.
        /// </summary>

        public const int PNG = 0;

        /// <summary>
        /// Represents the GIF file format.
        /// </summary>

        public const int GIF = 1;

        /// <summary>
        /// Represents the JPG (or JPEG) file format.
        /// </summary>

        public const int JPG = 2;

        /// <summary>
        /// Represents the WMP file format.
        /// </summary>

        public const int WMP = 3;

        /// <summary>
        /// Represents the BMP file format.
        /// </summary>

        public const int BMP = 4;

        /// <summary>
        /// Represents the SVG file format.
        /// </summary>

        public const int SVG = 0x5;

        /// <summary>
        /// Represents the SVGZ file format.
        /// </summary>

        public const int SVGZ = 0x6;

        /// <summary>
        /// Represents the PDF file format.
        /// </summary>

        public const int PDF = 0x7;

        /// <summary>
        /// Represents the AGF file format.
        /// </summary>

        public const int AGF = 0x8;

        //
        // Multi-chart overlap methods
        //

        /// <summary>
        /// Represents overlaying layers on top of each other.
        /// </summary>

        public const int Overlay = 0;

        /// <summary>
        /// Represents stacking layers on top of each other.
        /// </summary>

        public const int Stack = 1;

        /// <summary>
        /// Represents layers placed one behind another in depth.
        /// </summary>

        public const int Depth = 2;

        /// <summary>
        /// Represents layers placed side by side.
        /// </summary>

        public const int Side = 3;

        /// <summary>
        /// Represents layers combined as percentages.
        /// </summary>

        public const int Percentage = 4;

        //
        // View port update modes.
        //

        /// <summary>
        /// The auto-scale axis scaling does not update when the view port changes.
        /// </summary>

        public const int ViewPortNoUpdate = 0;

        /// <summary>
        /// The auto-scale axis scaling is re-calculated to fit the visible range.
        /// </summary>

        public const int KeepVisibleRange = 1;

        /// <summary>
        /// The auto-scale axis scaling follows the upper end of the data range.
        /// </summary>

        public const int ScrollWithMax = 0x2;

        /// <summary>
        /// The auto-scale axis scaling follows the lower end of the data range.
        /// </summary>

        public const int ScrollWithMin = 0x3;

        //
        // Line style constants. Constants used to specify various line styles.
        //

        /// <summary>
        /// Represents a dashed line.
        /// </summary>

        public const int DashLine = 0x0505;

        /// <summary>
        /// Represents a dotted line.
        /// </summary>

        public const int DotLine = 0x0202;

        /// <summary>
        /// Represents a dash-dotted line.
        /// </summary>

        public const int DotDashLine = 0x05050205;

        /// <summary>
        /// Represents an alternative dashed line.
        /// </summary>

        public const int AltDashLine = 0x0A050505;

        private const int DefaultTexture = 2;
        private const int DefaultAngle = 90;
        private const int SilverBaseColor = 0xDDDDDD;
        private const int GoldBaseColor = 0xFFEE44;

        //
        // Constants used in Layer::setGlareParams.
        //

        public const int NormalGlare = 3;
        public const int ReducedGlare = 2;
        public const int NoGlare = 1;

        private const int LightingTypeMask = unchecked((int)0xF0000000);
        private const int BarLightingFlag = 0x10000000;
        private const int CylinderOrientationMask = unchecked((int)0xE0000000);
        private const int CylinderHorizontalFlag = 0x20000000;
        private const int CylinderVerticalFlag = 0x40000000;

        //
        // Bar shading constants.
        //

        public const int DefaultShading = 0;
        public const int FlatShading = 1;
        public const int LocalGradientShading = 2;
        public const int GlobalGradientShading = 3;
        public const int ConcaveShading = 4;
        public const int RoundedEdgeNoGlareShading = 5;
        public const int RoundedEdgeShading = 6;
        public const int RadialShading = 7;
        public const int RingShading = 8;

        //
        // Surface shading and frame constants.
        //

        public const int SmoothShading = 0;
        public const int TriangularShading = 1;
        public const int RectangularShading = 2;
        public const int TriangularFrame = 3;
        public const int RectangularFrame = 4;

        //
        // Mark shape constants
        //

        /// <summary>
        /// Specifies no marker symbol is to be displayed.
        /// </summary>

        public const int NoSymbol = 0;

        public const int SquareSymbol = 1;
        public const int DiamondSymbol = 2;
        public const int TriangleSymbol = 3;
        public const int RightTriangleSymbol = 4;
        public const int LeftTriangleSymbol = 5;
        public const int InvertedTriangleSymbol = 6;

        /// <summary>
        /// Specifies a circle symbol with the coordinates given at the center.
        /// </summary>

        public const int CircleSymbol = 7;

        /// <summary>
        /// Specifies a cross symbol with the coordinates given at the center.
        /// </summary>

        public const int CrossSymbol = 8;

        /// <summary>
        /// Specifies a thin cross (+) symbol with the coordinates given at the center.
        /// </summary>

        public const int Cross2Symbol = 9;

        private const int PolygonShapeCode = 0xB;

        private const int Polygon2ShapeCode = 12;

        private const int StarShapeCode = 13;

        internal const int ArrowStemShift = 14;

        private const int ArrowShapeCode = 0x12;

        public const int NoShape = 0;

        /// <summary>
        /// Specifies square shapes. Used in Mark::setMarkShape.
        /// </summary>

        public const int SquareShape = 1;

        /// <summary>
        /// Specifies diamond shapes. Used in Mark::setMarkShape.
        /// </summary>

        public const int DiamondShape = 2;

        /// <summary>
        /// Specifies triangle shapes. Used in Mark::setMarkShape.
        /// </summary>

        public const int TriangleShape = 3;

        /// <summary>
        /// Specifies right triangle shapes. Used in Mark::setMarkShape.
        /// </summary>

        public const int RightTriangleShape = 4;

        /// <summary>
        /// Specifies left triangle shapes. Used in Mark::setMarkShape.
        /// </summary>

        public const int LeftTriangleShape = 5;

        /// <summary>
        /// Specifies inverted triangle shapes. Used in Mark::setMarkShape.
        /// </summary>

        public const int InvertedTriangleShape = 6;

        /// <summary>
        /// Specifies circle shapes. Used in Mark::setMarkShape.
        /// </summary>

        public const int CircleShape = 7;

        /// <summary>
        /// Specifies circle shapes without shading effect. Used in Mark::setMarkShape.
        /// </summary>

        public const int CircleShapeNoShading = 10;

        /// <summary>
        /// Represents glass sphere marks.
        /// </summary>

        public const int GlassSphereShape = 15;

        /// <summary>
        /// Represents an alternative glass sphere mark.
        /// </summary>

        public const int GlassSphere2Shape = 16;

        /// <summary>
        /// Represents solid color sphere marks.
        /// </summary>

        public const int SolidSphereShape = 17;

        //
        // Legend constants.
        //

        public const int NormalLegend = 0;
        public const int ReverseLegend = 1;
        public const int NoLegend = 2;

        internal const int NoLabelStep = -999;

        //
        // Layout constants.
        //

        public const int SideLayout = 0;
        public const int CircleLayout = 1;

        //
        // Scale constants.
        //

        public const int PixelScale = 0;
        public const int XAxisScale = 1;
        public const int YAxisScale = 2;
        public const int AngularAxisScale = 1;
        public const int RadialAxisScale = 2;
        public const int EndPoints = 3;

        //
        // HLOC representation methods
        //

        public const int HLOCDefault = 0;
        public const int HLOCOpenClose = 1;
        public const int HLOCUpDown = 2;

        //
        // Meter pointer shapes.
        //

        public const int DiamondPointer = 0;
        public const int TriangularPointer = 1;
        public const int ArrowPointer = 2;
        public const int ArrowPointer2 = 3;
        public const int LinePointer = 4;
        public const int PencilPointer = 5;
        public const int TriangularPointer2 = 6;
        public const int LinePointer2 = 7;

        //
        // Z-order constants.
        //

        public const int ChartBackZ = 0x100;
        public const int ChartFrontZ = 0xFFFF;
        public const int PlotAreaZ = 0x1000;
        public const int GridLinesZ = 0x2000;

        //
        // Constants used in Axis::syncAxis.
        //

        public const int XAxisSymmetric = 1;
        public const int XAxisSymmetricIfNeeded = 2;
        public const int YAxisSymmetric = 4;
        public const int YAxisSymmetricIfNeeded = 8;
        public const int XYAxisSymmetric = 16;
        public const int XYAxisSymmetricIfNeeded = 32;

        //
        // Constants used in BaseChart::setAxisAtOrigin.
        //

        public const int XAxisAtOrigin = 1;
        public const int YAxisAtOrigin = 2;
        public const int XYAxisAtOrigin = 3;

        //
        // Constants used in Axis::setMonotonic.
        //

        public const int MonotonicNone = 0;
        public const int MonotonicX = 1;
        public const int MonotonicY = 2;
        public const int MonotonicXY = 3;
        public const int MonotonicAuto = 4;

        //
        // Regression constants.
        //

        public const int ConstrainedLinearRegression = 0;
        public const int LinearRegression = 1;
        public const int ExponentialRegression = -1;
        public const int LogarithmicRegression = -2;

        //
        // Aggregation constants.
        //

        public const int AggregateSum = 0;
        public const int AggregateAvg = 1;
        public const int AggregateStdDev = 2;
        public const int AggregateMin = 3;
        public const int AggregateMed = 4;
        public const int AggregateMax = 5;
        public const int AggregatePercentile = 6;
        public const int AggregateFirst = 7;
        public const int AggregateLast = 8;
        public const int AggregateCount = 9;

        //
        // Constants used in TreeMap::setLayout.
        //

        internal const int TreeMapOrderBySize = 256;
        internal const int TreeMapOrderByValue = 512;
        internal const int TreeMapOrderAuto = 768;

        public const int TreeMapSliceAndDice = 1;
        public const int TreeMapSquarify = 2;
        public const int TreeMapStrip = 3;
        public const int TreeMapBinaryBySize = 4;
        public const int TreeMapBinaryByMid = 5;
        public const int TreeMapNoLayout = 6;

        private const string CopyrightText = "Copyright (c) 2019 Northwind Labs";
        private const string ProductName = "ChartDirector";

        //=================================================================================
        // Functions
        //=================================================================================

        private static int encodeGamma(double gamma) {
            return (int)MathUtil.Clamp(0.0, MathUtil.Round(gamma * 100.0), 1023.0) << 6;
        }

        public static int ClearTypeMono(double gamma) {
            return encodeGamma(gamma) | 4;
        }

        public static int ClearTypeMono() {
            return ClearTypeMono(0.0);
        }

        public static int ClearTypeColor(double gamma) {
            return encodeGamma(gamma) | 5;
        }

        public static int ClearTypeColor() {
            return ClearTypeColor(0.0);
        }

        internal static int NormalizeAntiAlias(int m) {
            int mm = m & 63;
            return (mm == 3) ? 4 : mm;
        }

        internal static int ExtractGammaCode(int m) {
            int r = (m >> 6) & 1023;
            return (r != 0) ? r : CompatAntiAliasWidth;
        }

        /// <summary>
        /// Convert a true color into a Metal color.
        /// </summary>

        public static int metalColor(int c, int angle) {
            angle = (MathUtil.b(angle, 180) + 22) / 45;
            int kind = c & unchecked((int)0xFFFF0000);
            if (kind == unchecked((int)0xFFFE0000)) {
                return unchecked((int)0xFF800000) | angle << 16 | 0xF000 | (c & 0x7FF);
            }

            if (kind == unchecked((int)0xFFFF0000)) {
                c &= 0xFFFF;
                if (c == 0xFFFF) {
                    return Transparent;
                }

                if ((c & 0x8000) == 0) {
                    return unchecked((int)0xFF800000) | angle << 16 | 0xF800 | (c & 0x7FF);
                }

                c &= 0xFFFF;
            }

            int alpha = (((c >> 24) & 0xFF) + 8) / 17;
            if (alpha == 15) {
                return Transparent;
            }

            int red = (((c >> 16) & 0xFF) + 8) / 17;
            int green = (((c >> 8) & 0xFF) + 8) / 17;
            int blue = ((c & 0xFF) + 8) / 17;

            return unchecked((int)0xFF800000) | angle << 16 | alpha << 12 | red << 8 | green << 4 | blue;
        }

        /// <summary>
        /// Convert a true color into a Metal color.
        /// </summary>

        public static int metalColor(System.Drawing.Color c, int angle) {
            return metalColor(Chart.CColor(c), angle);
        }

        /// <summary>
        /// Convert a true color into a Metal color.
        /// </summary>

        public static int metalColor(int c) {
            return metalColor(c, DefaultAngle);
        }

        /// <summary>
        /// Convert a true color into a Metal color.
        /// </summary>

        public static int metalColor(System.Drawing.Color c) {
            return metalColor(Chart.CColor(c));
        }

        /// <summary>
        /// Defines a metallic gold color with color accent.
        /// </summary>
        /// <param name="angle">The direction that the accent points to, measured in degrees.</param>

        public static int goldColor(int angle) {
            return metalColor(GoldBaseColor, angle);
        }

        /// <summary>
        /// Defines a metallic gold color with color accent.
        /// </summary>

        public static int goldColor() {
            return goldColor(DefaultAngle);
        }

        /// <summary>
        /// Defines a metallic silver color with color accent.
        /// </summary>
        /// <param name="angle">The direction that the accent points to, measured in degrees.</param>

        public static int silverColor(int angle) {
            return metalColor(SilverBaseColor, angle);
        }

        /// <summary>
        /// Defines a metallic silver color with color accent.
        /// </summary>

        public static int silverColor() {
            return silverColor(DefaultAngle);
        }

        /// <summary>
        /// Convert a true color into a Brushed Metal color.
        /// </summary>

        public static int brushedMetalColor(int c, int texture, int angle) {
            return metalColor(c, angle) | ((texture & 3) << 18);
        }

        /// <summary>
        /// Convert a true color into a Brushed Metal color.
        /// </summary>

        public static int brushedMetalColor(System.Drawing.Color c, int texture, int angle) {
            return brushedMetalColor(Chart.CColor(c), texture, angle);
        }

        /// <summary>
        /// Convert a true color into a Brushed Metal color.
        /// </summary>

        public static int brushedMetalColor(int c, int texture) {
            return brushedMetalColor(c, texture, DefaultAngle);
        }

        /// <summary>
        /// Convert a true color into a Brushed Metal color.
        /// </summary>

        public static int brushedMetalColor(System.Drawing.Color c, int texture) {
            return brushedMetalColor(Chart.CColor(c), texture);
        }

        /// <summary>
        /// Convert a true color into a Brushed Metal color.
        /// </summary>

        public static int brushedMetalColor(int c) {
            return brushedMetalColor(c, DefaultTexture, DefaultAngle);
        }

        /// <summary>
        /// Convert a true color into a Brushed Metal color.
        /// </summary>

        public static int brushedMetalColor(System.Drawing.Color c) {
            return brushedMetalColor(Chart.CColor(c));
        }

        /// <summary>
        /// Defines a brushed metallic gold color with color accent.
        /// </summary>

        public static int brushedGoldColor(int texture, int angle) {
            return brushedMetalColor(GoldBaseColor, texture, angle);
        }

        /// <summary>
        /// Defines a brushed metallic gold color with color accent.
        /// </summary>

        public static int brushedGoldColor(int texture) {
            return brushedGoldColor(texture, DefaultAngle);
        }

        /// <summary>
        /// Defines a brushed metallic gold color with color accent.
        /// </summary>

        public static int brushedGoldColor() {
            return brushedGoldColor(DefaultTexture, DefaultAngle);
        }

        /// <summary>
        /// Defines a brushed metallic silver color with color accent.
        /// </summary>

        public static int brushedSilverColor(int texture, int angle) {
            return brushedMetalColor(SilverBaseColor, texture, angle);
        }

        /// <summary>
        /// Defines a brushed metallic silver color with color accent.
        /// </summary>

        public static int brushedSilverColor(int texture) {
            return brushedSilverColor(texture, DefaultAngle);
        }

        /// <summary>
        /// Defines a brushed metallic silver color with color accent.
        /// </summary>

        public static int brushedSilverColor() {
            return brushedSilverColor(DefaultTexture, DefaultAngle);
        }

        internal static int FillBrushedMetal(DrawArea d, int color) {
            int texture = (color >> 18) & 3;
            switch (texture) {
                case 1:
                    texture = 24;
                    break;
                case 2:
                    texture = 36;
                    break;
                case 3:
                    texture = 48;
                    break;
            }

            return d.BrushedColor(d.ResolveGradientColorScaled(brushedMetalGradient, null, getBaseColor(d, color & 0xFFFF),
                45 * ((color >> 16) & 3), 1.0, 0.0), texture);
        }

        private static int getBaseColor(DrawArea d, int color) {
            int alpha = (color & 0xF000) >> 12;
            if (alpha == 15) {
                return ((color & 0x800) != 0) ? d.getARGBColor(unchecked((int)0xFFFF0000) | (
                    color & 0x7FF)) : unchecked((int)0xFFFE0000) | (color & 0x7FF);
            } else {
                int red = (color & 0xF00) >> 8;
                int green = (color & 0xF0) >> 4;
                int blue = color & 0xF;
                alpha = alpha << 4 | alpha;
                red = red << 4 | red;
                green = green << 4 | green;
                blue = blue << 4 | blue;

                return alpha << 24 | red << 16 | green << 8 | blue;
            }
        }

        /// <summary>
        /// Creates a glass lighting effect.
        /// </summary>
        /// <param name="glareSize">See Layer::setGlareParams.</param>
        /// <param name="glareDirection">See Layer::setGlareParams.</param>
        /// <param name="raisedEffect">See Layer::setGlareParams.</param>
        /// <returns>The glassEffect.</returns>

        public static int glassEffect(int glareSize, int glareDirection, int raisedEffect) {
            int ge = 0;
            if (glareDirection == 4) {
                ge = 1;
            } else if (glareDirection == 2) {
                ge = 2;
            } else if (glareDirection == 6) {
                ge = 3;
            }

            if (raisedEffect <= 0) {
                raisedEffect = MathUtil.Clamp(0, -raisedEffect, 50);
            } else {
                raisedEffect = MathUtil.Clamp(50, 50 + raisedEffect, 4095);
            }

            return (MathUtil.Clamp(0, glareSize, 3) + (ge << 2)) << 16 | 0x2000 |
                0x1000 | 0x00100000 | 0x00800000 | raisedEffect;
        }

        /// <summary>
        /// Creates a glass lighting effect.
        /// </summary>

        public static int glassEffect(int glareSize, int glareDirection) {
            return glassEffect(glareSize, glareDirection, 5);
        }

        /// <summary>
        /// Creates a glass lighting effect.
        /// </summary>

        public static int glassEffect(int glareSize) {
            return glassEffect(glareSize, 8, 5);
        }

        /// <summary>
        /// Creates a glass lighting effect.
        /// </summary>

        public static int glassEffect() {
            return glassEffect(3, 8, 5);
        }

        internal static bool HasGlassOrLighting(int effect) {
            return (IsCylinderEffectCode(effect) || (((Math.Abs(effect) >> 16) & 0x3) != 0));
        }

        /// <summary>
        /// Convert soft lighting parameters to glass effect parameters.
        /// </summary>
        /// <param name="direction">See Layer::setDefaultBorderParams.</param>
        /// <param name="raisedEffect">See Layer::setDefaultBorderParams.</param>
        /// <returns>The equivalent glassEffect value.</returns>

        public static int softLighting(int direction, int raisedEffect) {
            if (direction == 4) {
                direction = 6;
            } else if (direction == 2) {
                direction = 8;
            } else if (direction == 6) {
                direction = 4;
            } else {
                direction = 2;
            }

            return glassEffect(1, direction, raisedEffect);
        }

        /// <summary>
        /// Convert soft lighting parameters to glass effect parameters.
        /// </summary>
        /// <param name="direction">See Layer::setDefaultBorderParams.</param>
        /// <returns>The equivalent glassEffect value.</returns>

        public static int softLighting(int direction) {
            return softLighting(direction, 4);
        }

        /// <summary>
        /// Convert soft lighting parameters to glass effect parameters.
        /// </summary>
        /// <returns>The equivalent glassEffect value.</returns>

        public static int softLighting() {
            return softLighting(8, 4);
        }

        /// <summary>
        /// Specifies a flat border. A negative thickness gives the negated border value.
        /// </summary>
        /// <param name="thickness">The thickness of the border.</param>
        /// <returns>The flat border value.</returns>

        public static int flatBorder(int thickness) {
            int borderValue = MathUtil.Clamp(0, Math.Abs(thickness), 4095) | 4194304 | 2097152;
            return (thickness >= 0) ? borderValue : -borderValue;
        }

        internal static bool isFlatLighting(int effect) {
            return ((Math.Abs(effect) & 0xF02000) == 0x600000);
        }

        private static int encodeFloating(double value) {
            return (value > 1) ? 100 + (int)Math.Round(128 - 128 / value)
                : (int)Math.Round(Math.Max(0.0, value) * 100);
        }

        private static double decodeFloating(int code) {
            return (code <= 100) ? code / 100.0 : 128 / (Math.Max(0.1, (double)(228 - code)));
        }

        /// <summary>
        /// Specifies a bar lighting effect.
        /// </summary>
        /// <param name="startBrightness">The brightness at the start of the bar.</param>
        /// <param name="endBrightness">The brightness at the end of the bar.</param>
        /// <returns>The bar lighting value.</returns>

        public static int barLighting(double startBrightness, double endBrightness) {
            return BarLightingFlag | (encodeFloating(endBrightness) << 8) |
                encodeFloating(startBrightness);
        }

        /// <summary>
        /// Specifies a bar lighting effect with default brightness values of 0.75 and 1.5.
        /// </summary>
        /// <returns>The bar lighting value.</returns>

        public static int barLighting() {
            return barLighting(0.75, 1.5);
        }

        internal static bool IsBarLightingCode(int effect) {
            return ((effect & LightingTypeMask) == BarLightingFlag);
        }

        internal static int[] BuildBarLightingTable(int effect, double scale) {
            scale *= 1024.0;
            double start = decodeFloating(effect & 255);
            double end = decodeFloating((effect >> 8) & 255);
            if (scale < 0) {
                scale = -scale;
                start = (start * 2.0 + end) / 3.0;
                end = (start + end) / 2.0;
            }

            return (new int[] { 0, (int)Math.Round(end * scale), 256, (int)Math.Round(start * scale) });
        }

        private static int getPhongOrientationParam(int orientation) {
            switch (orientation) {
                case 4:     // left
                case 6:     // right
                    return CylinderHorizontalFlag;
                case 2:     // bottom
                case 8:     // top
                    return CylinderVerticalFlag;
            }

            return 0x60000000;
        }

        /// <summary>
        /// Specifies a cylindrical Phong lighting effect.
        /// </summary>
        /// <param name="orientation">The orientation of the cylinder.</param>
        /// <param name="ambientIntensity">The ambient reflection coefficient.</param>
        /// <param name="diffuseIntensity">The diffuse reflection coefficient.</param>
        /// <param name="specularIntensity">The specular reflection coefficient.</param>
        /// <param name="shininess">The specular color concentration.</param>

        public static int cylinderEffect(int orientation, double ambientIntensity,
            double diffuseIntensity, double specularIntensity, int shininess) {
            return getPhongOrientationParam(orientation) | encodeFloating(ambientIntensity) |
                (encodeFloating(diffuseIntensity) << 8) |
                (encodeFloating(specularIntensity) << 16) | (MathUtil.Clamp(0,
                    shininess - 1, 31) << 24);
        }

        /// <summary>
        /// Defines a cylindrical Phong lighting effect with default parameters.
        /// </summary>
        /// <param name="orientation">The orientation of the cylinder.</param>
        /// <returns>The cylinderEffect value.</returns>

        public static int cylinderEffect(int orientation) {
            return cylinderEffect(orientation, 0.5, 0.5, 0.75, 8);
        }

        /// <summary>
        /// Defines a cylindrical Phong lighting effect with default parameters.
        /// </summary>
        /// <returns>The cylinderEffect value.</returns>

        public static int cylinderEffect() {
            return cylinderEffect(5, 0.5, 0.5, 0.75, 8);
        }

        internal static bool IsCylinderEffectCode(int effect) {
            return (effect > 0) && ((effect & CylinderOrientationMask) != 0);
        }

        internal static int CylinderDirectionCode(int effect) {
            switch (effect & CylinderOrientationMask) {
                case CylinderHorizontalFlag: return 4;
                case CylinderVerticalFlag: return 8;
            }

            return 5;
        }

        internal static int ApplyLightingDirection(int effect, int orientation) {
            return (IsCylinderEffectCode(effect) && (CylinderDirectionCode(effect) == 5)) ? (
                (effect & 0x1FFFFFFF) | getPhongOrientationParam(orientation)) : effect;
        }

        internal static int[] BuildPhongLightingTable(int effect, int dx, int dy) {
            int lengthSquared = dx * dx + dy * dy;
            if (lengthSquared == 0) {
                return null;
            }

            double length = Math.Sqrt((double)lengthSquared);
            int steps = Math.Max(16, 2 * (int)Math.Ceiling(length));
            int divisor = steps / 128 + 1;
            steps /= divisor;
            double lightY = dy / length;
            double lightX = dx / length;
            double stepSize = 2.0 / steps;
            double ambient = decodeFloating(effect & 255);
            double diffuse = decodeFloating((effect >> 8) & 255);
            double specular = decodeFloating((effect >> 16) & 255);
            int shininess = ((effect >> 24) & 31) + 1;

            int[] table = new int[(steps + 1) * 2];

            for (int i = 0; i <= steps; ++i) {
                double n = 1 - stepSize * i;
                double cosAngle = lightY * n + lightX * MathUtil.SafeSqrt(1 - n * n);
                double brightness = ambient;
                if (cosAngle > 0) {
                    brightness += diffuse * cosAngle;
                    if (cosAngle > 0.707) {
                        brightness += specular * Math.Pow(2 * cosAngle * cosAngle - 1, shininess);
                    }
                }

                table[i * 2] = i * 256 / steps;
                table[i * 2 + 1] = (int)Math.Round(1024 * brightness);
            }

            return table;
        }

        /// <summary>
        /// Specifies a spherical Phong lighting effect.
        /// </summary>
        /// <param name="ambientIntensity">The ambient reflection coefficient.</param>
        /// <param name="diffuseIntensity">The diffuse reflection coefficient.</param>
        /// <param name="specularIntensity">The specular reflection coefficient.</param>
        /// <param name="shininess">The specular color concentration.</param>

        public static int phongLighting(double ambientIntensity, double diffuseIntensity,
            double specularIntensity, int shininess) {
            return cylinderEffect(5, ambientIntensity, diffuseIntensity, specularIntensity,
                shininess);
        }

        /// <summary>
        /// Specifies a spherical Phong lighting effect with default parameters.
        /// </summary>

        public static int phongLighting() {
            return phongLighting(0.5, 0.5, 0.75, 8);
        }

        internal static double[] DecodeLightingParams(int effect) {
            return (new double[] { decodeFloating(effect & 255), decodeFloating((effect >> 8) & 255),
                decodeFloating((effect >> 16) & 255), ((effect >> 24) & 0x1F) + 1 });
        }

        //
        // Marker shape functions
        //

        /// <summary>
        /// Specifies a cross (X) shape with the given arm width (0 - 1).
        /// </summary>

        public static int CrossShape(double width) {
            return 8 | (int)(((width < 0) ? 0 : (width > 1) ? 1 : width) * 4095 + 0.5) << 12;
        }

        /// <summary>
        /// Specifies a cross (X) shape with the default arm width.
        /// </summary>

        public static int CrossShape() {
            return CrossShape(0.5);
        }

        /// <summary>
        /// Specifies a cross (+) shape with the given arm width (0 - 1).
        /// </summary>

        public static int Cross2Shape(double width) {
            return 9 | (int)(((width < 0) ? 0 : (width > 1) ? 1 : width) * 4095 + 0.5) << 12;
        }

        /// <summary>
        /// Specifies a cross (+) shape with the default arm width.
        /// </summary>

        public static int Cross2Shape() {
            return Cross2Shape(0.5);
        }

        /// <summary>
        /// Specifies a regular polygon shape with the given number of sides.
        /// </summary>

        public static int PolygonShape(int side) {
            return PolygonShapeCode | ((side < 0) ? 0 : (side > 100) ? 100 : side) << 12;
        }

        /// <summary>
        /// Specifies a rotated regular polygon shape with the given number of sides.
        /// </summary>

        public static int Polygon2Shape(int side) {
            return Polygon2ShapeCode | ((side < 0) ? 0 : (side > 100) ? 100 : side) << 12;
        }

        /// <summary>
        /// Specifies a star shape with the given number of points.
        /// </summary>

        public static int StarShape(int side) {
            return StarShapeCode | ((side < 0) ? 0 : (side > 100) ? 100 : side) << 12;
        }

        /// <summary>
        /// Specifies an arrow shape.
        /// </summary>

        public static int ArrowShape(double angle, double widthRatio, double stemWidthRatio, double stemLengthRatio) {
            return ArrowShapeCode | encodePercentage(MathUtil.Mod(angle, 360.0) / 360.0, 60, 26) |
                encodePercentage(widthRatio, 50, 20) | encodePercentage(stemWidthRatio, 50, ArrowStemShift) |
                encodePercentage(stemLengthRatio, 50, 8);
        }

        /// <summary>
        /// Specifies an arrow shape.
        /// </summary>

        public static int ArrowShape(double angle, double widthRatio, double stemWidthRatio) {
            return ArrowShape(angle, widthRatio, stemWidthRatio, 0.5);
        }

        /// <summary>
        /// Specifies an arrow shape.
        /// </summary>

        public static int ArrowShape(double angle, double widthRatio) {
            return ArrowShape(angle, widthRatio, 0.5, 0.5);
        }

        /// <summary>
        /// Specifies an arrow shape.
        /// </summary>

        public static int ArrowShape(double angle) {
            return ArrowShape(angle, 1.0, 0.5, 0.5);
        }

        /// <summary>
        /// Specifies an arrow shape.
        /// </summary>

        public static int ArrowShape() {
            return ArrowShape(0.0, 1.0, 0.5, 0.5);
        }

        private static int encodePercentage(double value, int scale, int shift) {
            return (int)MathUtil.Round(MathUtil.Clamp(0.0, value, 1.0) * scale) << shift;
        }

        private static double decodePercentage(int code, int scale, int shift) {
            return ((code >> shift) & 0x3F) / (double)scale;
        }

        /// <summary>
        /// Defines a 2D XY size.
        /// </summary>
        /// <param name="width">The width. Between 0 - 32767.</param>
        /// <param name="height">The height. Between 0 - 32767.</param>
        /// <returns>Integer representation of the size.</returns>

        public static int xySize(int width, int height) {
            return (width & 32767) << 15 | height & 32767 | -1073741824;
        }

        internal static int GetXySizeWidth(int size) {
            return ((size & -1073741824) != -1073741824) ? size : (size >> 15) & 32767;
        }

        internal static int GetXySizeHeight(int size) {
            return ((size & -1073741824) != -1073741824) ? size : (size & 32767);
        }

        private static int[] getPolygon(int sides, double startAngle, double radius) {
            if (sides < 3) {
                return circlePoints;
            }

            radius *= 500;
            int[] points = new int[sides * 2];
            for (int i = 0; i < points.Length; i += 2) {
                double angle = Math.PI * i / sides + startAngle;
                points[i] = (int)MathUtil.Round(radius * Math.Sin(angle));
                points[i + 1] = 500 + (int)MathUtil.Round(radius * Math.Cos(angle));
            }

            return points;
        }

        private static int[] getNgon(int sides) {
            switch (sides) {
                case 3: return trianglePoints;
                case 4: return diamondPoints;
            }

            return getPolygon(sides, 0, 1.0);
        }

        private static int[] getRotatedNgon(int sides) {
            switch (sides) {
                case 3: return invertedTrianglePoints;
                case 4: return squarePoints;
            }

            double startAngle = Math.PI / sides;
            return getPolygon(sides, startAngle, 1.0);
        }

        private static int[] getStarPolygon(int points, double innerRadius) {
            if (points < 3) {
                return circlePoints;
            }

            innerRadius *= 500;
            int[] coords = new int[points * 4];
            for (int i = 0; i < coords.Length; i += 4) {
                double angle = (Math.PI * i) / points / 2;
                coords[i] = (int)MathUtil.Round(500 * Math.Sin(angle));
                coords[i + 1] = 500 + (int)MathUtil.Round(500 * Math.Cos(angle));

                angle += Math.PI / points;
                coords[i + 2] = (int)MathUtil.Round(innerRadius * Math.Sin(angle));
                coords[i + 3] = 500 + (int)MathUtil.Round(innerRadius * Math.Cos(angle));
            }

            return (coords);
        }

        private static int[] getStar(int points) {
            switch (points) {
                case 3: return star3Points;
                case 4: return star4Points;
                case 5: return star5Points;
                case 6: return star6Points;
                case 8: return star8Points;
            }

            return getStarPolygon(points, 0.75);
        }

        private static int[] getCross(int width) {
            int halfWidth = width * 500 / 4095;
            int armStart = 500 - halfWidth;
            int armEnd = 500 + halfWidth;

            return (new int[] { -halfWidth, 0, halfWidth, 0, halfWidth, armStart, 500, armStart, 500, armEnd, halfWidth, armEnd, halfWidth, 1000,
                -halfWidth, 1000, -halfWidth, armEnd, -500, armEnd, -500, armStart, -halfWidth, armStart });
        }

        private static int[] getCross2(int width) {
            int halfWidth = width * 500 / 4095;
            int bc = 500 - halfWidth;

            return (new int[] { -bc, 0, 0, bc, bc, 0, 500, halfWidth, halfWidth, 500, 500, 500 + bc, bc,
                1000, 0, 1000 - bc, -bc, 1000, -500, 500 + bc, -halfWidth, 500, -500, halfWidth });
        }

        private static int[] getArrow(double angle, double widthRatio, double stemWidthRatio, double stemLengthRatio) {
            double headHalfWidth = widthRatio * 500;
            double stemLength = 1000 - ((1 - stemLengthRatio) * 1000);
            double stemHalfWidth = stemWidthRatio * headHalfWidth;
            double[] coords;
            if (headHalfWidth == 0) {
                if (stemWidthRatio == 0) {
                    coords = (new double[] { 0, stemLength, 0, stemLength, 0, stemLength, 0, stemLength });
                } else {
                    coords = (new double[] { stemHalfWidth, stemLength, stemHalfWidth, 0, -stemHalfWidth, 0, -stemHalfWidth, stemLength });
                }
            } else if (stemWidthRatio == 0) {
                coords = (new double[] { 0, 1000, headHalfWidth, stemLength, -headHalfWidth, stemLength });
            } else {
                coords = (new double[] { 0, 1000, headHalfWidth, stemLength, stemHalfWidth, stemLength, stemHalfWidth, 0, -stemHalfWidth, 0, -stemHalfWidth, stemLength,
                    -headHalfWidth, stemLength });
            }

            if (angle != 0) {
                angle = MathUtil.toRadians(angle);
                double cosAngle = Math.Cos(angle);
                double sinAngle = Math.Sin(angle);

                double maxExtent = 0;
                for (int xIndex = 0; xIndex < coords.Length; xIndex += 2) {
                    double x = coords[xIndex];
                    double y = coords[xIndex + 1] - 500;
                    double rotatedX = cosAngle * x + sinAngle * y;
                    y = -sinAngle * x + cosAngle * y;
                    x = rotatedX;
                    maxExtent = Math.Max(maxExtent, Math.Max(Math.Abs(x), Math.Abs(y)));
                    coords[xIndex] = x;
                    coords[xIndex + 1] = y;
                }

                if (maxExtent > 500) {
                    double scale = 500 / maxExtent;
                    for (int index = 0; index < coords.Length; index++) {
                        coords[index] *= scale;
                    }
                }

                for (int yIndex = 1; yIndex < coords.Length; yIndex += 2) {
                    coords[yIndex] += 500;
                }
            }

            int[] points = new int[coords.Length];
            for (int ip = 0; ip < points.Length; ip++) {
                points[ip] = (int)MathUtil.Round(coords[ip]);
            }

            return (points);
        }

        internal static int[] GetShapePoints(int shape) {
            int sa = shape & 127;
            int j = (shape >> 12) & 4095;

            switch (sa) {
                case 1:
                    return squarePoints;
                case 2:
                    return diamondPoints;
                case 3:
                    return trianglePoints;
                case 4:
                    return rightTrianglePoints;
                case 5:
                    return leftTrianglePoints;
                case 6:
                    return invertedTrianglePoints;
                case 7:
                    return circlePoints;
                case 0xA:
                    return circleNoShadingPoints;
                case 8:
                    return getCross(j);
                case 9:
                    return getCross2(j);
                case 11:
                    return getNgon(j);
                case 12:
                    return getRotatedNgon(j);
                case 13:
                    return getStar(j);
                case 18:
                    return getArrow(decodePercentage(shape, 60, 26) * 360,
                        decodePercentage(shape, 50, 20), decodePercentage(shape, 50, ArrowStemShift),
                        decodePercentage(shape, 50, 8));
            }

            return null;
        }

        private static int encodeFilter(int type, int step, double margin) {
            int scaledMargin = (int)MathUtil.Round(MathUtil.Clamp(0.0, margin, 1.0) * 4095);
            return (type << 28) | (scaledMargin << 16) | (step & 0xFFFF);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of seconds.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">Proportion of initial margin to avoid clutter.</param>

        public static int StartOfSecondFilter(int labelStep, double initialMargin) {
            return encodeFilter(11, labelStep, initialMargin);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of seconds.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int StartOfSecondFilter(int labelStep) {
            return StartOfSecondFilter(labelStep, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of seconds.
        /// </summary>

        public static int StartOfSecondFilter() {
            return StartOfSecondFilter(1, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of minutes.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">Proportion of initial margin to avoid clutter.</param>

        public static int StartOfMinuteFilter(int labelStep, double initialMargin) {
            return encodeFilter(10, labelStep, initialMargin);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of minutes.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int StartOfMinuteFilter(int labelStep) {
            return StartOfMinuteFilter(labelStep, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of minutes.
        /// </summary>

        public static int StartOfMinuteFilter() {
            return StartOfMinuteFilter(1, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of hours.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">Proportion of initial margin to avoid clutter.</param>

        public static int StartOfHourFilter(int labelStep, double initialMargin) {
            return encodeFilter(1, labelStep, initialMargin);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of hours.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int StartOfHourFilter(int labelStep) {
            return StartOfHourFilter(labelStep, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of hours.
        /// </summary>

        public static int StartOfHourFilter() {
            return StartOfHourFilter(1, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of days.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">Proportion of initial margin to avoid clutter.</param>

        public static int StartOfDayFilter(int labelStep, double initialMargin) {
            return encodeFilter(2, labelStep, initialMargin);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of days.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int StartOfDayFilter(int labelStep) {
            return StartOfDayFilter(labelStep, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of days.
        /// </summary>

        public static int StartOfDayFilter() {
            return StartOfDayFilter(1, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of weeks.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">Proportion of initial margin to avoid clutter.</param>

        public static int StartOfWeekFilter(int labelStep, double initialMargin) {
            return encodeFilter(3, labelStep, initialMargin);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of weeks.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int StartOfWeekFilter(int labelStep) {
            return StartOfWeekFilter(labelStep, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of weeks.
        /// </summary>

        public static int StartOfWeekFilter() {
            return StartOfWeekFilter(1, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of months.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">Proportion of initial margin to avoid clutter.</param>

        public static int StartOfMonthFilter(int labelStep, double initialMargin) {
            return encodeFilter(4, labelStep, initialMargin);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of months.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int StartOfMonthFilter(int labelStep) {
            return StartOfMonthFilter(labelStep, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of months.
        /// </summary>

        public static int StartOfMonthFilter() {
            return StartOfMonthFilter(1, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of years.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">Proportion of initial margin to avoid clutter.</param>

        public static int StartOfYearFilter(int labelStep, double initialMargin) {
            return encodeFilter(5, labelStep, initialMargin);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of years.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int StartOfYearFilter(int labelStep) {
            return StartOfYearFilter(labelStep, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at the start of years.
        /// </summary>

        public static int StartOfYearFilter() {
            return StartOfYearFilter(1, 0.05);
        }

        /// <summary>
        /// Creates a label filter that selects labels at regular spacing.
        /// </summary>
        /// <param name="labelStep">The label step.</param>
        /// <param name="initialMargin">The index of the first selected label.</param>

        public static int RegularSpacingFilter(int labelStep, double initialMargin) {
            return encodeFilter(6, labelStep, initialMargin / 4095);
        }

        /// <summary>
        /// Creates a label filter that selects labels at regular spacing.
        /// </summary>
        /// <param name="labelStep">The label step.</param>

        public static int RegularSpacingFilter(int labelStep) {
            return RegularSpacingFilter(labelStep, 0);
        }

        /// <summary>
        /// Creates a label filter that selects labels at regular spacing.
        /// </summary>

        public static int RegularSpacingFilter() {
            return RegularSpacingFilter(1, 0);
        }

        /// <summary>
        /// Create a label filter that allows all labels to appear.
        /// </summary>

        public static int AllPassFilter() {
            return encodeFilter(7, 0, 0);
        }

        /// <summary>
        /// Create a label filter that allows none of the labels to appear.
        /// </summary>

        public static int NonePassFilter() {
            return encodeFilter(8, 0, 0);
        }

        /// <summary>
        /// Create a label filter that selects a single item by its position.
        /// </summary>

        public static int SelectItemFilter(int item) {
            return encodeFilter(9, item, 0);
        }

        internal static double[] FilterValues(int filter, double[] values) {
            int type = (filter >> 28) & 15;
            double margin = ((filter >> 16) & 4095) / 4095.0;
            int step = filter & 0xFFFF;

            switch (type) {
                case 11: {
                        // Filter by start of seconds.
                        if ((step <= 1) || (60 / step * step != 60)) {
                            return new ArrayMath(values).selectStartOfSecond(step, margin)
                                .replace(MinorTickOnly, NoValue).result();
                        }

                        double[] ret = new ArrayMath(values).selectStartOfSecond(1, margin)
                            .replace(MinorTickOnly, NoValue).result();
                        for (int i = 0; i < ret.Length; ++i) {
                            if ((ret[i] != NoValue) && (new ChartDateTime((long)ret[i]).Second() % step != 0)) {
                                ret[i] = NoValue;
                            }
                        }

                        return ret;
                    }

                case 10: {
                        // Filter by start of minutes.
                        double offset = (int)MathUtil.Round(margin * 60);
                        if ((step <= 1) || (60 / step * step != 60)) {
                            return new ArrayMath(values).selectStartOfMinute(step, offset)
                                .replace(MinorTickOnly, NoValue).result();
                        }

                        double[] ret = new ArrayMath(values).selectStartOfMinute(1, offset)
                            .replace(MinorTickOnly, NoValue).result();
                        for (int i = 0; i < ret.Length; ++i) {
                            if ((ret[i] != NoValue) && (new ChartDateTime((long)ret[i]).Minute() % step != 0)) {
                                ret[i] = NoValue;
                            }
                        }

                        return ret;
                    }

                case 1: {
                        // Filter by start of hours.
                        double offset = (int)MathUtil.Round(margin * 3600);
                        if ((step <= 1) || (24 / step * step != 24)) {
                            return new ArrayMath(values).selectStartOfHour(step, offset)
                                .replace(MinorTickOnly, NoValue).result();
                        }

                        double[] ret = new ArrayMath(values).selectStartOfHour(1, offset)
                            .replace(MinorTickOnly, NoValue).result();
                        for (int i = 0; i < ret.Length; ++i) {
                            if ((ret[i] != NoValue) && (new ChartDateTime((long)ret[i]).Hour() % step != 0)) {
                                ret[i] = NoValue;
                            }
                        }

                        return ret;
                    }

                case 2:
                    // Filter by start of days.
                    return new ArrayMath(values).selectStartOfDay(step, (int)MathUtil.Round(margin * 86400))
                        .replace(MinorTickOnly, NoValue).result();

                case 3:
                    // Filter by start of weeks.
                    return new ArrayMath(values).selectStartOfWeek(step, (int)MathUtil.Round(margin * 7 * 86400))
                        .replace(MinorTickOnly, NoValue).result();

                case 4: {
                        // Filter by start of months.
                        double offset = (int)MathUtil.Round(margin * 31 * 86400);
                        if ((step <= 1) || (12 / step * step != 12)) {
                            return new ArrayMath(values).selectStartOfMonth(step, offset)
                                .replace(MinorTickOnly, NoValue).result();
                        }

                        double[] ret = new ArrayMath(values).selectStartOfMonth(1, offset)
                            .replace(MinorTickOnly, NoValue).result();
                        for (int i = 0; i < ret.Length; ++i) {
                            if ((ret[i] != NoValue) && ((new ChartDateTime((long)ret[i]).Month() - 1) % step != 0)) {
                                ret[i] = NoValue;
                            }
                        }

                        return ret;
                    }

                case 5:
                    // Filter by start of years.
                    return new ArrayMath(values).selectStartOfYear(step, (int)MathUtil.Round(margin * 366 * 86400))
                        .replace(MinorTickOnly, NoValue).result();

                case 6: {
                        // Filter by regular spacing.
                        double[] ret = new double[values.Length];
                        MathUtil.Fill<double>(ret, NoValue);

                        int i = (int)MathUtil.Round(margin * 4095);
                        while (i < values.Length) {
                            ret[i] = values[i];
                            i += Math.Max(1, step);
                        }

                        return ret;
                    }

                case 7:
                    // All pass through filter.
                    return values;

                case 8: {
                        // None pass filter.
                        double[] ret = new double[values.Length];
                        MathUtil.Fill<double>(ret, NoValue);
                        return ret;
                    }

                case 9: {
                        // Select one item filter.
                        double[] ret = new double[values.Length];
                        MathUtil.Fill<double>(ret, NoValue);
                        if (MathUtil.IsBetween(0, step, ret.Length - 1)) {
                            ret[step] = values[step];
                        }

                        return ret;
                    }
            }

            return null;
        }

        public static int PolynomialRegression(int n) {
            return n;
        }

        //
        // Version info
        //

        /// <summary>
        /// Get the version number of ChartDirector.
        /// </summary>

        public static int getVersion() {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major << 24 | version.Minor << 16 | version.Build;
        }

        /// <summary>
        /// Get version description in ASCII text.
        /// </summary>

        public static string getDescription() {
            return ProductName;
        }

        /// <summary>
        /// Get the copyright message in ASCII text.
        /// </summary>

        public static string getCopyright() {
            return CopyrightText;
        }

        /// <summary>
        /// Test a font.
        /// </summary>
        /// <param name="font">The font file name.</param>
        /// <param name="fontIndex">The index of the font in the file.</param>
        /// <param name="fontHeight">Test font height.</param>
        /// <param name="fontWidth">Test font width.</param>
        /// <param name="angle">Test font rotation angle.</param>
        /// <returns>The font analysis information.</returns>

        public static string testFont(string font, int fontIndex, double fontHeight,
            double fontWidth, double angle) {
            return TTFText.WrapText(font, fontIndex, fontHeight, fontWidth, angle);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string testFont(string font, int fontIndex, double fontHeight,
            double fontWidth) {
            return testFont(font, fontIndex, fontHeight, fontWidth, 0);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string testFont(string font, int fontIndex, double fontHeight) {
            return testFont(font, fontIndex, fontHeight, 8, 0);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string testFont(string font, int fontIndex) {
            return testFont(font, fontIndex, 8, 8, 0);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string testFont(string font) {
            return testFont(font, 0, 8, 8, 0);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string testFont() {
            return testFont(null, 0, 8, 8, 0);
        }

        //
        // These functions are retained for backward compatibility.
        //

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string libgTTFTest(string font, int fontIndex, double fontHeight,
            double fontWidth, double angle) {
            return testFont(font, fontIndex, fontHeight, fontWidth, angle);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string libgTTFTest(string font, int fontIndex, double fontHeight,
            double fontWidth) {
            return testFont(font, fontIndex, fontHeight, fontWidth);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string libgTTFTest(string font, int fontIndex, double fontHeight) {
            return testFont(font, fontIndex, fontHeight);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string libgTTFTest(string font, int fontIndex) {
            return testFont(font, fontIndex);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string libgTTFTest(string font) {
            return testFont(font);
        }

        /// <summary>
        /// Test a font.
        /// </summary>

        public static string libgTTFTest() {
            return testFont();
        }

        /// <summary>
        /// Specify a product license code.
        /// </summary>
        /// <param name="licCode">The product license code.</param>
        /// <returns>A debug string describing the license code verification.</returns>

        public static string setLicenseCode(string licCode) {
            StringBuilder log = new StringBuilder(1024);
            DrawArea.ValidateLicenseKey(licCode, log);
            return log.ToString();
        }

        /// <summary>
        /// Tests if the component has been licensed.
        /// </summary>
        /// <returns>true if licensed, false if it is in evaluation mode.</returns>

        public static bool getLicensed() {
            return DrawArea.IsLicensed();
        }

        /// <summary>
        /// Returns the debug log captured during startup.
        /// </summary>

        public static string getBootLog() {
            return DrawArea.GetLicenseLog();
        }

        /// <summary>
        /// Converts a date and time to an internal chart time value.
        /// </summary>
        /// <param name="y">The year.</param>
        /// <param name="m">The month (1 - 12).</param>
        /// <param name="d">The day (1 - 31).</param>
        /// <param name="h">The hour (0 - 23).</param>
        /// <param name="n">The minute (0 - 59).</param>
        /// <param name="s">The second (0 - 59).</param>
        /// <returns>The internal chart time value.</returns>

        public static double chartTime(int y, int m, int d, int h, int n, int s) {
            return new ChartDateTime(y, m, d, h, n, s).ToTotalSeconds();
        }

        /// <summary>
        /// Converts a date to an internal chart time value.
        /// </summary>
        /// <param name="y">The year.</param>
        /// <param name="m">The month (1 - 12).</param>
        /// <param name="d">The day (1 - 31).</param>
        /// <returns>The internal chart time value.</returns>

        public static double chartTime(int y, int m, int d) {
            return chartTime(y, m, d, 0, 0, 0);
        }

        /// <summary>
        /// Converts a time_t value to an internal chart time value.
        /// </summary>
        /// <param name="t">The time_t value.</param>
        /// <returns>The internal chart time value.</returns>

        public static double chartTime2(int t) {
            DateTime epoch = new DateTime(1970, 1, 1);
            epoch = epoch.AddSeconds(t);
            return CTime(epoch.ToLocalTime());
        }

        /// <summary>
        /// Converts a time_t value to an internal chart time value.
        /// </summary>
        /// <param name="t">The time_t value.</param>
        /// <returns>The internal chart time value.</returns>

        public static double chartTime(int t) {
            return chartTime2(t);
        }

        /// <summary>
        /// Gets the weekday of a chart time value. 0 = Sunday, 1 = Monday, ..., 6 = Saturday.
        /// </summary>

        public static int getChartWeekDay(double t) {
            return (int)((long)((t / 86400.0) + 1) % 7);
        }

        /// <summary>
        /// Gets the year-month-day of a chart time value as yyyymmdd.
        /// </summary>

        public static int getChartYMD(double t) {
            ChartDateTime date = new ChartDateTime((long)t);
            return date.Year() * 10000 + date.Month() * 100 + date.Day();
        }

        //
        // Date/Time conversion
        //

        /// <summary>
        /// Converts a DateTime value to an internal chart time.
        /// </summary>
        /// <param name="dt">The DateTime value.</param>
        /// <returns>The internal chart time value.</returns>

        public static double CTime(DateTime dt) {
            return (dt == DateTime.MinValue) ? NoValue : chartTime(dt.Year,
                dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) + dt.Millisecond / 1000.0;
        }

        /// <summary>
        /// Converts an array of DateTime values to an array of internal chart time.
        /// </summary>
        /// <param name="dt">An array of DateTime values.</param>
        /// <returns>An array of internal chart time values.</returns>

        public static double[] CTime(DateTime[] dt) {
            if (dt == null) {
                return null;
            }

            double[] ret = new double[dt.Length];
            for (int i = 0; i < dt.Length; ++i) {
                ret[i] = CTime(dt[i]);
            }

            return ret;
        }

        /// <summary>
        /// Converts an array of DateTime values to an array of internal chart time.
        /// </summary>
        /// <param name="dt">An array of DateTime values.</param>
        /// <returns>An array of internal chart time values.</returns>

        public static double[] CTime2(DateTime[] dt) {
            return CTime(dt);
        }

        /// <summary>
        /// Converts internal chart time to a DateTime instance, rounded to the nearest millisecond.
        /// </summary>
        /// <param name="time">The internal chart time value.</param>
        /// <returns>A DateTime instance.</returns>

        public static DateTime NTime(double time) {
            long seconds = (long)time;
            int ms = MathUtil.RoundToInt((time - Math.Floor(time)) * 1000);
            if (ms >= 1000) {
                ++seconds;
                ms = 0;
            }

            ChartDateTime date = new ChartDateTime(seconds);
            return new DateTime(date.Year(), date.Month(), date.Day(), date.Hour(), date.Minute(),
                date.Second(), ms);
        }

        /// <summary>
        /// Converts an array of internal chart time to an array of DateTime values.
        /// </summary>
        /// <param name="dt">An array of internal chart time values.</param>
        /// <returns>An array of DateTime values.</returns>

        public static DateTime[] NTime(double[] dt) {
            if (dt == null) {
                return null;
            }

            DateTime[] ret = new DateTime[dt.Length];
            for (int i = 0; i < dt.Length; ++i) {
                ret[i] = NTime(dt[i]);
            }

            return ret;
        }

        /// <summary>
        /// Converts an array of internal chart time to an array of DateTime values.
        /// </summary>
        /// <param name="dt">An array of internal chart time values.</param>
        /// <returns>An array of DateTime values.</returns>

        public static DateTime[] NTime2(double[] dt) {
            return NTime(dt);
        }

        //
        // Color conversion
        //

        /// <summary>
        /// Converts a .NET Color value to an internal color value.
        /// </summary>
        /// <param name="c">A .NET color value.</param>
        /// <returns>The equivalent internal color value.</returns>

        public static int CColor(System.Drawing.Color c) {
            return c.ToArgb() ^ Transparent;
        }

        /// <summary>
        /// Converts an array of .NET Color values to an array of internal color values.
        /// </summary>
        /// <param name="c">An array of the .NET color values.</param>

        public static int[] CColor(System.Drawing.Color[] c) {
            if (c == null) {
                return null;
            }

            int[] ret = new int[c.Length];
            for (int i = 0; i < c.Length; ++i) {
                ret[i] = CColor(c[i]);
            }

            return ret;
        }

        /// <summary>
        /// Converts an array of .NET Color values to an array of internal color values.
        /// </summary>
        /// <param name="c">An array of the .NET color values.</param>

        public static int[] CColor2(System.Drawing.Color[] c) {
            return CColor(c);
        }

        /// <summary>
        /// Converts an internal color value to a .NET Color value.
        /// </summary>
        /// <param name="c">The internal color value.</param>
        /// <returns>The equivalent .NET Color value.</returns>

        public static System.Drawing.Color NColor(int c) {
            return System.Drawing.Color.FromArgb(c ^ Transparent);
        }

        /// <summary>
        /// Converts an array of internal color values to an array of .NET Color values.
        /// </summary>
        /// <param name="c">The array of internal color values.</param>
        /// <returns>An array of the equivalent .NET Color values.</returns>

        public static System.Drawing.Color[] NColor(int[] c) {
            if (c == null) {
                return null;
            }

            System.Drawing.Color[] ret = new System.Drawing.Color[c.Length];
            for (int i = 0; i < c.Length; ++i) {
                ret[i] = NColor(c[i]);
            }

            return ret;
        }

        /// <summary>
        /// Converts an array of internal color values to an array of .NET Color values.
        /// </summary>
        /// <param name="c">The array of internal color values.</param>
        /// <returns>An array of the equivalent .NET Color values.</returns>

        public static System.Drawing.Color[] NColor2(int[] c) {
            return NColor(c);
        }

        //
        // bsearch
        //

        /// <summary>
        /// Locates a value in a sorted array, returning a fractional index.
        /// </summary>
        /// <param name="a">The sorted array.</param>
        /// <param name="v">The value to be located.</param>
        /// <returns>The fractional index of the value, or -1 if the array is null or empty.</returns>

        public static double bSearch(Array a, object v) {
            return bSearch2(a, 0, a == null ? 0 : a.Length, v);
        }

        /// <summary>
        /// Locates a value in a range of a sorted array, returning a fractional index.
        /// </summary>
        /// <param name="a">The sorted array.</param>
        /// <param name="startIndex">The starting index of the search.</param>
        /// <param name="len">The length of the search.</param>
        /// <param name="v">The value to be located.</param>
        /// <returns>The fractional index of the value, or -1 if the range is empty.</returns>

        public static double bSearch(Array a, int startIndex, int len, object v) {
            return bSearch2(a, startIndex, len, v);
        }

        /// <summary>
        /// Locates a value in a range of a sorted array, returning a fractional index.
        /// </summary>
        /// <param name="a">The sorted array.</param>
        /// <param name="startIndex">The starting index of the search.</param>
        /// <param name="len">The length of the search.</param>
        /// <param name="v">The value to be located.</param>
        /// <returns>The fractional index of the value, or -1 if the range is empty.</returns>

        public static double bSearch2(Array a, int startIndex, int len, object v) {
            if (a == null) {
                return -1;
            }

            startIndex = Math.Max(0, startIndex);
            if ((len = Math.Min(len, a.Length - startIndex)) <= 0) {
                return -1;
            }

            if (!(v is string) && !(v is DateTime)) {
                v = Convert.ChangeType(v, a.GetType().GetElementType());
            }

            int k = Array.BinarySearch(a, startIndex, len, v);
            if (k >= 0) {
                return k;
            }

            k = ~k;
            if (k >= (startIndex + len)) {
                return (startIndex + len) - 1;
            }

            if (k <= startIndex) {
                return startIndex;
            }

            if (v is DateTime) {
                return k - ((double)((DateTime)a.GetValue(k)).Ticks -
                    (double)((DateTime)v).Ticks) /
                    (((DateTime)a.GetValue(k)).Ticks - ((DateTime)a.GetValue(k - 1)).Ticks);
            } else {
                return (v is string) ? (k - 0.5) : (k - (Convert.ToDouble(
                    a.GetValue(k)) - Convert.ToDouble(v)) / (Convert.ToDouble(a.GetValue(k)) - Convert.ToDouble(
                    a.GetValue(k - 1))));
            }
        }

        /// <summary>
        /// Make a subset copy of an array.
        /// </summary>
        /// <param name="a">The array to be subsetted.</param>
        /// <param name="startIndex">The starting index of the subset.</param>
        /// <param name="len">The length of the subset.</param>
        /// <returns>The subset copy of the array.</returns>

        public static Array arraySlice(Array a, int startIndex, int len) {
            startIndex = Math.Max(0, startIndex);
            len = Math.Max(0, Math.Min(len, a.Length - startIndex));
            Array a2 = Array.CreateInstance(a.GetType().GetElementType(), len);
            if (len > 0) {
                Array.Copy(a, startIndex, a2, 0, len);
            }

            return a2;
        }

        /// <summary>
        /// <para>Internal commands. For ChartDirector internal use only.</para>
        /// </summary>

        public static string internalCmd(string cmd, double param) {
            if (cmd == "PDFFontMap") {
                return FontMapProvider.DescribeFontMap();
            } else if (cmd == "PDFFontCache") {
                return PdfCanvas.TrueTypeFile.BuildCacheReport();
            } else if (cmd == "PDFFlushFontCache") {
                PdfCanvas.TrueTypeFile.TrimCache((long)param);
                return "Done";
            } else if (cmd == "PDFFlushOldFontCache") {
                PdfCanvas.TrueTypeFile.ExpireCache((int)param);
                return "Done";
            } else if (cmd == "GDI") {
                FontCache.aah = param != 0;
                return "Done";
            } else if (cmd == "ExactMetrics") {
                FontCache.aai = param != 0;
                return "Done";
            } else {
                return "Unknown Command";
            }
        }

        //
        // ChartDirector resource management
        //

        /// <summary>
        /// Sets a DrawArea content as a resource.
        /// </summary>
        /// <param name="id">The id of the resource.</param>
        /// <param name="d">The DrawArea that contains the resource content. Null withdraws the resource.</param>

        public static void setResource(string id, DrawArea d) {
            setResourceInternal(id, d);
        }

        /// <summary>
        /// Sets a binary content as a resource.
        /// </summary>
        /// <param name="id">The id of the resource.</param>
        /// <param name="b">The binary content of the resource. Null withdraws the resource.</param>

        public static void setResource(string id, byte[] b) {
            setResourceInternal(id, b);
        }

        private static void setResourceInternal(string id, object content) {
            if (!string.IsNullOrEmpty(id)) {
                lock(resources) {
                    if (content == null) {
                        resources.Remove(id);
                    } else {
                        resources[id] = content;
                    }
                }
            }
        }

        internal static object FindResource(string id, bool searchAssembly) {
            object o = null;

            if (string.IsNullOrEmpty(id)) {
                return o;
            }

            lock(resources) {
                o = MathUtil.lookupValue<string, object>(resources, id, null);
                if ((o != null) || !searchAssembly) {
                    return o;
                }
            }

            System.Reflection.Assembly assembly = null;

            if (id[0] == '/') {
                // The id has the form "/library_name/resource_id". Attempt to extract the
                // library name and resource id.
                int i = id.IndexOf('/', 1);
                if (i < 1) {
                    return null;
                }

                string s = id.Substring(1, i - 1);
                id = id.Substring(i + 1);
                if (string.IsNullOrEmpty(id)) {
                    return null;
                }

                if (!string.IsNullOrEmpty(s)) {
                    try {
                        assembly = System.Reflection.Assembly.Load(s);
                    } catch {
                        return null;
                    }
                }
            }

            if (null == assembly) {
                assembly = System.Reflection.Assembly.GetEntryAssembly();
                if (null == assembly) {
                    return null;
                }
            }

            // A resource name or folder like "abc/xyz" or "abc\\xyz" maps to
            // "abc.xyz". Conversion is done if needed.
            string s2 = id;
            int j = s2.IndexOf('/');
            if (j >= 0) {
                s2 = s2.Replace('/', '.');
            }

            int j2 = s2.IndexOf('\\');
            if (j2 >= 0) {
                s2 = s2.Replace('\\', '.');
            }

            if (j2 >= 0) {
                j = (j < 0) ? j2 : Math.Min(j, j2);
            }

            string s3 = (j > 0) ? s2.Substring(0, j) : "";
            string s4 = (null == assembly.EntryPoint || null == assembly.EntryPoint.DeclaringType) ?
                null : assembly.EntryPoint.DeclaringType.Namespace;
            string s5 = null;
            if ((s4 != null) && s4.EndsWith(".My",
                System.StringComparison.InvariantCultureIgnoreCase)) {
                // Handle VB My namespace
                s5 = s4;
                s4 = s4.Substring(0, s5.Length - 3);
            }

            if (!string.IsNullOrEmpty(s4) && !(s3.Equals(s4))) {
                o = assembly.GetManifestResourceStream(s4 + "." + s2);
            }

            if (o == null) {
                o = assembly.GetManifestResourceStream(s2);
            }

            if ((o == null) && !string.IsNullOrEmpty(s5) && !(s3.Equals(s5))) {
                o = assembly.GetManifestResourceStream(s5 + "." + s2);
            }

            if (o != null) {
                return o;
            }

            // Try with /
            string s6 = id;
            if (s6.IndexOf('\\') >= 0) {
                s6 = s6.Replace('\\', '/');
            }

            try
            {
                return getGeneratedResource(assembly, s6);
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        private static object getGeneratedResource(System.Reflection.Assembly assembly, string name)
        {
            ResourceManager rm = null;
            lock (reManagers)
            {
                string fullName = assembly.GetName().FullName;
                if (!reManagers.TryGetValue(fullName, out rm))
                {
                    if (assembly.GetManifestResourceInfo(assembly.GetName().Name + ".g.resources") != null)
                    {
                        rm = new ResourceManager(assembly.GetName().Name + ".g", assembly);
                    }
                    reManagers[fullName] = rm;
                }
            }

            return rm != null ? rm.GetObject(name) : null;
        }

        //
        // Predefined palettes
        //

        /// <summary>
        /// The default color palette.
        /// </summary>

        public static readonly int[] defaultPalette = new int[] { 16777215, 0, 0, 8421504, 8421504, 8421504, 8421504, 8421504, 16724787, 3407667, 6711039, 16776960, 16738047, 10092543,
            16763955, 13421772, 13408665, 3381606, 10066176, 13382400, 6723993, 10040115, 26112, 10027161, 16750950, 10092441, 10066431, 13395456, 3394611, 13408767, 16737894, 10079334, 39321, 13382451, 10040319, 16711680,
            255, 65280, 16764057, 10066329 };

        /// <summary>
        /// A palette with a black background and white foreground.
        /// </summary>

        public static readonly int[] whiteOnBlackPalette = new int[] { 0, 16777215, 16777215, 8421504, 8421504, 8421504, 8421504, 8421504, 16711680, 65280, 255, 16776960, 16711935, 6750207, 16763955, 13421772,
            10053375, 3381606, 10066176, 13382400, 10079436, 26112, 6684774, 13408665, 16750950, 10092441, 10066431, 13395456, 3394611, 13408767, 16737894, 10079334, 39321, 13382451, 10040319, 16711680, 255, 65280, 16764057, 10066329 };

        /// <summary>
        /// A palette with semi-transparent data colors.
        /// </summary>

        public static readonly int[] transparentPalette = new int[] { 16777215, 0, 0, 8421504, 8421504, 8421504, 8421504, 8421504, -2130771968, -2147418368, -2147483393, -2130706688, -2130771713, -2140733441,
            -2130719693, -2134061876, -2137430273, -2144102042, -2137417472, -2134101248, -2137404212, -2147457536, -2140798874, -2134074983, -2130732698, -2137391207, -2137417217, -2134088192, -2144089037, -2134074881,
            -2130745754, -2137404314, -2147444327, -2134101197, -2137443329, -2130771968, -2147483393, -2147418368, -2130719591, -2137417319 };

        /// <summary>
        /// Represents a metallic gold color gradient.
        /// </summary>

        public static readonly int[] goldGradient = new int[] { 0, 16770883, 96, 16777184, 176, 16773296, 256, 16770883 };

        /// <summary>
        /// Represents a metallic silver color gradient.
        /// </summary>

        public static readonly int[] silverGradient = new int[] { 0, 13158600, 96, 16316664, 176, 14737632, 256, 13158600 };

        /// <summary>
        /// Represents a red color gradient that resemble metal.
        /// </summary>

        public static readonly int[] redMetalGradient = new int[] { 0, 14719128, 96, 16773360, 176, 15784152, 256, 14719128 };

        /// <summary>
        /// Represents a blue color gradient that resemble metal.
        /// </summary>

        public static readonly int[] blueMetalGradient = new int[] { 0, 10000608, 96, 15790335, 176, 14211312, 256, 10000608 };

        /// <summary>
        /// Represents a green color gradient that resemble metal.
        /// </summary>

        public static readonly int[] greenMetalGradient = new int[] { 0, 10018968, 96, 15794160, 176, 14217432, 256, 10018968 };

        private static readonly int[] brushedMetalGradient = new int[] { 0, 1024, 48, 2048, 128, 4096, 208, 2048, 256, 1024 };

        public static int NewShape = -1342177279;

        //
        // Predefined shape coordinates
        //

        private static readonly int[] circlePoints = new int[] { 0, 0, 0, 1000 };
        private static readonly int[] circleNoShadingPoints = new int[] { -500, 500, 500, 500 };
        private static readonly int[] trianglePoints = new int[] { -500, 0, 500, 0, 0, 1000 };
        private static readonly int[] rightTrianglePoints = new int[] { -500, 0, 500, 500, -500, 1000 };
        private static readonly int[] leftTrianglePoints = new int[] { -500, 500, 500, 0, 500, 1000 };
        private static readonly int[] invertedTrianglePoints = new int[] { 0, 0, 500, 1000, -500, 1000 };
        private static readonly int[] squarePoints = new int[] { -500, 0, 500, 0, 500, 1000, -500, 1000 };
        private static readonly int[] diamondPoints = new int[] { 0, 0, 500, 500, 0, 1000, -500, 500 };
        private static readonly int[] star3Points = new int[] { 0, 1000, 125, 440, 500, 0, 0, 200, -500, 0, -125, 440 };
        private static readonly int[] star4Points = new int[] { 0, 1000, 125, 625, 500, 500, 125, 375, 0, 0, -125, 375, -500, 500, -125, 625 };
        private static readonly int[] star5Points = new int[] { 0, 1000, 118, 637, 500, 637, 191, 412, 309, 50, 0, 274, -309, 50, -191, 412, -500, 637, -118, 637 };
        private static readonly int[] star6Points = new int[] { 0, 1000, 133, 750, 500, 750, 367, 500, 500, 250, 133, 250, 0, 0, -133, 250, -500, 250, -367, 500, -500, 750, -133, 750 };
        private static readonly int[] star8Points = new int[] { 0, 1000, 104, 750, 354, 854, 250, 604, 500, 500, 250, 396, 354, 146, 104, 250, 0, 0, -104, 250, -354, 146, -250, 396, -500, 500, -250, 604, -354, 854, -104, 750 };

        private static System.Collections.Generic.Dictionary<string, object> resources = new System.Collections.Generic.Dictionary<string, object>();

        private static System.Collections.Generic.Dictionary<string, System.Resources.ResourceManager> reManagers = new System.Collections.Generic.Dictionary<string, System.Resources.ResourceManager>();
    }
}
