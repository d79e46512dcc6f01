/*
 * Supplies the two pieces of image resampling. IFilterKernel structs give the weight of a source
 * sample at distance t through Sinc, and a radius through GetValue. PointMapper classes map a
 * destination pixel (x, y) back to a source position. Map writes the source coordinate to Left and
 * Top of the reused outPoint, and a per-pixel scale to Right and Bottom. Five of the mappers mark
 * a pixel without a source by a negative Left or Top. Several keep per-row caches or precomputed
 * tables, so their results depend on state held between calls.
 */
using System;
using System.Drawing.Imaging;

namespace ChartDirector.Internal
{
    //
    // The standard filter functions.
    //
    internal struct BoxKernel : IFilterKernel
    {
        /// <summary>
        /// For each kernel whose Sinc cuts off, GetValue returns that cutoff distance; here only
        /// samples within half a pixel count.
        /// </summary>
        public double GetValue()
        {
            //Note -- Nearest Neighbour is a special cases.
            return 0.5;
        }
        public double Sinc( double t )
        {
            // The interval is half-open, so a sample exactly halfway between two pixels counts for
            // only one of them.
            return (t >= -0.5 && t < 0.5) ? 1.0 : 0.0;
        }
    }

    internal struct TriangleKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 1.0;
        }
        public double Sinc( double t )
        {
            if (t < 0)
                t = (-t);
            // Linear falloff: weight 0.75 at distance 0.25 and 0 from distance 1 on.
            return (t < 1) ? (1.0 - t) : 0;
        }
    }

    internal struct QuadraticBSplineKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 1.5;
        }
        public double Sinc( double t )
        {
            if (t < 0)
                t = (-t);

            // Quadratic B-spline. The pieces meet at 0.5 with value 0.5 (0.75 - 0.25, and 0.5 * 1
            // * 1), and the curve reaches 0 at 1.5, the value GetValue reports.
            if (t < 0.5)
                return (0.75 - t * t);

            if (t < 1.5)
            {
                t -= 1.5;
                return (0.5 * t * t);
            }
            else
                return 0;
        }
    }

    internal struct CubicBSplineKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 2;
        }
        public double Sinc( double AValue )
        {
            if (AValue < 0)
                AValue = (-AValue);
            // Cubic B-spline: 2/3 at 0, 1/6 at distance 1 from both pieces, and 0 from 2 on.
            // Because the weight at distance 1 is 1/6 rather than 0, the curve does not pass
            // through the original samples.
            if (AValue < 1)
                return (((0.5 * AValue - 1) * AValue) * AValue + 2.0 / 3.0);
            else if (AValue < 2)
            {
                AValue = 2 - AValue;
                return (AValue * AValue * AValue) / 6.0;
            }
            else
                return 0;
        }
    }

    internal struct SmoothStepKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 1.0;
        }
        public double Sinc( double AValue )
        {
            if (AValue < 0)
                AValue = (-AValue);
            // Smoothstep curve 2t^3 - 3t^2 + 1: 1 at 0, 0.5 at 0.5 and 0 at 1, with zero slope at
            // both ends.
            if (AValue < 1)
                return (2.0 * AValue - 3.0) * AValue * AValue + 1.0;
            else
                return 0;
        }
    }

    internal struct CatmullRomKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 2;
        }
        public double Sinc( double AValue )
        {
            if (AValue < 0)
                AValue = (-AValue);
            // Catmull-Rom spline: 1 at 0 and 0 at distances 1 and 2, so the original samples are
            // reproduced. Between 1 and 2 it dips negative, for example -0.0625 at 1.5.
            if (AValue < 1)
                return 0.5 * (2.0 + AValue * AValue * (-5.0 + AValue * 3.0));
            else if (AValue < 2)
                return 0.5 * (4.0 + AValue * (-8.0 + AValue * (5.0 - AValue)));
            else
                return 0;
        }
    }

    internal struct MitchellKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 2;
        }
        public double Sinc( double AValue )
        {
            if (AValue < 0)
                AValue = (-AValue);
            // Mitchell-Netravali cubic with B = C = 1/3 written out. The first piece simplifies to
            // (7/6 t - 2) t^2 + 8/9 and the second to ((-7/18 t + 2) t - 10/3) t + 16/9; both give
            // 1/18 at distance 1.
            if (AValue < 1)
                return (1.16666666666666665 * AValue - 3.0 + 2.0 / 3.0 + 1.0 / 3.0) * AValue * AValue + 1.0 - 1.0 / 9.0;
            else if (AValue < 2)
                return ((-0.38888888888888884 * AValue + 2) * AValue - 3.3333333333333330) * AValue + 4.0 / 9.0 + 4.0 / 3.0;
            else
                return 0;
        }
    }

    internal struct SincKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 4;
        }
        /// <summary>
        /// The interface member is explicit, so inside this struct the plain name Sinc resolves to
        /// the static helper below.
        /// </summary>
        double IFilterKernel.Sinc( double AValue )
        {
            return this.Evaluate(AValue );
        }
        public double Evaluate(double z)
        {
            //Sinc function: sin(z)/z
            return Sinc( z );
        }

        internal static double Sinc( double z )
        {
            // Normalized sinc, sin(pi z) / (pi z). At z = 0 this would be 0 / 0, so its limit 1 is
            // returned. Elsewhere it is zero, up to rounding, at every nonzero integer.
            if (0.0 == z)
                return 1.0;
            z *= Math.PI;
            return Math.Sin(z) / z;
        }
    }

    internal struct LanczosKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 3;
        }
        public double Sinc( double AValue )
        {
           if (AValue < 0)
                AValue = (-AValue);
            // Lanczos window with a = 3: the sinc is multiplied by a sinc stretched over three
            // units, and both are cut off at 3.
            if (AValue < 3)
                return (SincKernel.Sinc( AValue ) * SincKernel.Sinc( AValue / 3.0 ));
            else
                return 0;
        }
    }

    internal struct GaussianKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 1.25;
        }
        public double Sinc( double t )
        {
            // Normal density with standard deviation 0.5, since sqrt(2/pi) = 1 / (0.5 sqrt(2 pi))
            // and exp(-2 t^2) = exp(-t^2 / (2 * 0.5^2)). It is about 0.798 at 0 and about 0.035 at
            // the radius 1.25, with no cutoff.
            double ScaleFactor = Math.Sqrt(2 / Math.PI);
            return Math.Exp(-2 * t * t) * ScaleFactor;
        }
    }

    internal struct HannKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 1;
        }
        public double Sinc( double t )
        {
            // Raised cosine: 1 at 0, 0.5 at 0.5 and 0 at distance 1.
            return 0.5 + 0.5 * Math.Cos( t * Math.PI );
        }
    }

    internal struct HammingKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 1;
        }
        public double Sinc( double t )
        {
            // Same cosine lifted so the weight stays at 0.08 (0.54 - 0.46) at distance 1.
            return 0.54 + 0.46 * Math.Cos( t * Math.PI );
        }
    }

    internal struct BlackmanKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 1;
        }
        public double Sinc( double t )
        {
            t *= Math.PI;
            // 0.42 + 0.5 + 0.08 = 1 at 0 and 0.42 - 0.5 + 0.08 = 0 at distance 1. Like the two
            // kernels above, t is not clamped, so values past 1 follow the cosines.
            return 0.42 + 0.50 * Math.Cos( t ) + 0.08 * Math.Cos( 2 * t );
        }
    }

    internal struct JincKernel : IFilterKernel
    {
        public double GetValue()
        {
            return 3.2383;
        }
        double IFilterKernel.Sinc( double x )
        {
            return this.Jinc(x);
        }
        /// <summary>
        /// J1(pi z) / (2 z). At z = 0 this is 0 / 0, and since J1(x) is about x / 2 near 0, the
        /// limit is pi / 4 = 0.785398..., the constant returned.
        /// </summary>
        public double Jinc(double z)
        {
            //Jinc function: J1(Pi*z)/(2*z)
            if (0.0 == z)
                return 0.7853981633974483;
            return BesselJ1( Math.PI*z )/(2.0*z);
        }

        /// <summary>
        /// Approximation for |x| below 8: BesselJ1 multiplies x by P(x^2) / Q(x^2), with both
        /// polynomials evaluated by Horner's rule from the highest coefficient. At x = 0 the ratio
        /// is 5.8119935400160610e20 / 1.1623987080032122e21 = 0.5, matching J1(x) ≈ x / 2.
        /// </summary>
        private static double BesselJ1Rational(double x)
        {
            double[] j1_P = new double[]{
            	5.8119935400160610e+20,  -6.6721065689249160e+19,
            	2.3164335806340024e+18,  -3.5888175699101060e+16,
            	2.9087952638347756e+14,  -1.3229834803321265e+12,
            	3.4132341823017006e+9,   -4.6957535306429960e+6,
            	2.7011227108923235e+3};

        	double[] j1_Q = new double[]{
            	1.1623987080032122e+21,   1.1857707121903210e+19,
            	6.0920613989175220e+16,   2.0816612213076075e+14,
            	5.2437102621676495e+11,   1.0138635143586740e+9,
            	1.5017935949985855e+6,    1.6069315734814877e+3,
            	1.0000000000000000};
            
            double P = j1_P[8];
            double Q = j1_Q[8];
            int i;
            for(i=7; i>=0; i--)
            {
                double XX = x*x;
             	P = P*XX+j1_P[i];
             	Q = Q*XX+j1_Q[i];
            }
                
            return (P/Q);
        }

        /// <summary>
        /// Amplitude factor of the large-argument expansion, a ratio of polynomials in 64 / x^2 =
        /// (8 / x)^2. The constant terms are equal, so it tends to 1 as x grows.
        /// </summary>
        private static double BesselJ1AsymptoticP(double x)
        {
            double[] j1_pP = new double[]{ 
            	35224.66491336798,  62758.84524716128,
            	31353.963110915956,  4985.4832060594335,
            	211.15291828539623,     1.2571716929145342};
        	
        	double[] j1_pQ = new double[]{
            	35224.66491336798,  62694.34695935605,
            	31240.406381904104,  4930.396490181089,
            	203.07751891347593,     1.0};

            double P = j1_pP[5];
            double Q = j1_pQ[5];
            int i;
            for(i=4; i>=0; i--)
            {
               double z = 64 / (x * x);
               P = P*z+j1_pP[i];
               Q = Q*z+j1_pQ[i];
            }
                
            return (P/Q);
        }

        /// <summary>
        /// Phase factor of the same expansion. As x grows it tends to 351.17519143035526 /
        /// 7491.737417180912 = 3/64, so after the 8 / x factor in BesselJ1 the term approaches 3 /
        /// (8 x).
        /// </summary>
        private static double BesselJ1AsymptoticQ(double x)
        {
            double[] j1_qP = new double[]{
            	    351.17519143035526, 721.0391804904475,
            	    425.98730116544425,  83.18989576738508,
            	      4.568171629551227,  0.03532840052740124};
        	double[] j1_qQ = new double[]{
            	   7491.737417180912, 15414.177339265098,
            	   9152.231701516992,  1811.1867005523513,
            	    103.81875854621337,   1.0};

            double P = j1_qP[5];
            double Q = j1_qQ[5];
            int i;
            for(i=4; i>=0; i--)
            {
                 double z = 64d / (x * x);
                 P = P*z+j1_qP[i];
                 Q = Q*z+j1_qQ[i];
            }
                
            return (P/Q);
        }

        private static double BesselJ1(double x)
        {
            // J1 is odd and 0 at 0. The magnitude is computed on |x| and the sign is restored:
            // through ox in the small branch, and by negating ans in the large one.
            if (x == 0.0)
                return 0.0;
            
            double ox = x;
            if (x < 0.0)
                x = -x;
            
            if (x < 8.0)
                return (ox*(BesselJ1Rational(x)));
            
            double sin0=Math.Sin(x), cos0=Math.Cos(x);
            
            // Equals sqrt(2 / (pi x)) (P cos(x - 3pi/4) - (8 / x) Q sin(x - 3pi/4)), since cos(x -
            // 3pi/4) = (sin x - cos x) / sqrt 2 and sin(x - 3pi/4) = -(sin x + cos x) / sqrt 2.
            double ans=(BesselJ1AsymptoticP(x)*(sin0-cos0)+(8.0/x)*BesselJ1AsymptoticQ(x)*(sin0+cos0))/(Math.Sqrt(Math.PI*x));
            
            if(ox<0.0) ans = -ans;
            
            return ans;
        }
    }

    /// <summary>
    /// Represents the base class of coordinate transformations used by the image
    /// generation library.
    /// </summary>
    internal abstract class PointMapper
    {
        /// <summary>
        /// Reused by every Map call. Some mappers set Right and Bottom once in the constructor,
        /// others on each call.
        /// </summary>
        internal Bounds4 outPoint;

        internal abstract Bounds4 Map( int x, int y );
    }

    //
    // Derives an affine transformation based on supplied affine transform matrix.
    //
    internal class AffineMapper : PointMapper
    {
        double mXX;
        double mXY;
        double mX0;
        double mYX;
        double mYY;
        double mY0;

        internal AffineMapper(double xx, double xy, double x0, double yx, double yy, double y0)
        {
            mXX = xx;
            this.mXY = xy;
            this.mX0 = x0;
            this.mYX = yx;
            this.mYY = yy;
            this.mY0 = y0;

            // Lengths of the rows (xx, xy) and (yx, yy): the largest change in source x, and in
            // source y, for a one-pixel move in the destination. A uniform 2x scale gives 2 for
            // each.
            outPoint.Right = Math.Sqrt(xx * xx + xy * xy);
            outPoint.Bottom = Math.Sqrt(yx * yx + yy * yy);
        }

        internal override Bounds4 Map( int x, int y )
        {
            // For xx = yy = 1, xy = yx = 0 and offsets 5 and 3, the destination (10, 20) maps to
            // (15, 23).
            outPoint.Left = mXX * x + this.mXY * y + this.mX0;
            outPoint.Top = this.mYX * x + this.mYY * y + this.mY0;
            return outPoint;
        }
    }

    //
    // A coordinate transformation that is equivalent to the sliceAndSpiralZ
    // transformation once the slice height/width ratio and spiral rotation are
    // given.
    //
    internal class EllipticalMapper : PointMapper
    {
        double radiusX;
        double radiusY;
        double centerX;
        double centerY;

        double scaleY;
        double scaleX;

        //
        // The transformation depends on parallels along the y (height) axis. So it is
        // possible to save a lot of computation by detecting when it moves to a new
        // parallel, and precompute the intermediate values of the parallel.
        //
        int lastY;
        /// <summary>
        /// rowY is the source row for lastY, negative when there is none. rowRadius is the
        /// ellipse's horizontal half-width at that row.
        /// </summary>
        double rowRadius;
        double rowY;

        internal EllipticalMapper(double innerRadius, double radiusDiff, int sideX, int sideY )
        {
            radiusX = innerRadius / 2;
            radiusY = radiusDiff / 2;

            centerX = sideX / 2.0;
            centerY = sideY / 2.0;

            // scaleY sends the image edge to source row 0. If radiusY exceeds centerY, row 0 has
            // sine centerY / radiusY, and dividing centerY by its arcsine maps that row to 0:
            // centerY 50 with radiusY 100 gives 50 / (pi/6) ≈ 95.5. Otherwise the arcsine reaches
            // pi/2 inside the image, and 2 centerY / pi maps that row to 0. scaleX follows the
            // same rule.
            if (radiusY > centerY)
                scaleY = centerY / Math.Asin(centerY / radiusY);
            else
                scaleY = 2.0 * centerY / Math.PI;

            if (radiusX > centerX)
                scaleX = centerX / Math.Asin(centerX / radiusX);
            else
                scaleX = 2.0 * centerX / Math.PI;

            // -1 forces the row values to be computed on the first call, for any non-negative y.
            lastY = -1;

            //Parallele to Height is one pixel wide along horizontal axis
            outPoint.Right = 1;

            //Parallel to Width is one pixel tall along the vertical axis
            outPoint.Bottom = 1;
        }

        //
        // Use precomputed values for the position of the parallel along the y axis.
        //
        internal override Bounds4 Map( int x, int y )
        {
            double ratio;
            if (y != lastY)
            {
                //
                // Compute intermediate values for the parallel
                //
                lastY = y;
                // A row farther than radiusY from the center gets rowY = -1. Otherwise the row's
                // arcsine angle gives both the source row and the half-width radiusX cos(angle).
                double sinY = (this.centerY - y) / radiusY;
                if (sinY < -1.0 || sinY > 1.0)
                {
                    this.rowY = -1.0;
                }
                else
                {
                    double angle = Math.Asin(sinY);
                    this.rowY = this.centerY - scaleY * angle;
                    this.rowRadius = radiusX * Math.Cos(angle);
                }
            }

            // A row without a source returns with only Top set. Left is preset to -1 so that a
            // column outside the row's half-width also comes back marked.
            if ((outPoint.Top = this.rowY) < 0)
                return outPoint;

            outPoint.Left = -1.0;

            ratio = (this.centerX - x) / this.rowRadius;
            if (ratio < -1.0 || ratio > 1.0)
                return outPoint;

            // Applies the same arcsine mapping as the rows, to the column's position within this
            // row's half-width.
            outPoint.Left = this.centerX - scaleX * Math.Asin(ratio);

            return outPoint;
        }
    }

    //
    // Compute the transformation for the sliceAndSpiralY coordinate transformation.
    //
    internal class RadialMapper : PointMapper
    {
        double radius;
        double center;
        double scale;
        int lastY;
        double rowY;

        /// <summary>
        /// Rows follow the EllipticalMapper rule with this radius and center, and the column passes
        /// through unchanged.
        /// </summary>
        internal RadialMapper(double innerRadius, int sideY)
        {
            radius = innerRadius / 2.0;
            center = sideY / 2.0;

            if (radius > center)
                scale = center / Math.Asin(center / radius);
            else
                scale = 2.0 * center / Math.PI;

            lastY = -1;

            //Parallele to Height is one pixel wide along horizontal axis
            outPoint.Right = 1;

            //Parallel to Width is one pixel tall along the vertical axis
            outPoint.Bottom = 1;
        }

        internal override Bounds4 Map( int x, int y )
        {
            // Row values are recomputed only when y changes. A row more than radius from the
            // center gets rowY = -1.
            if (y != this.lastY)
            {
                this.lastY = y;
                double i = (center - y) / radius;
                if (i < -1.0 || i > 1.0)
                    this.rowY = -1.0;
                else
                {
                    this.rowY = center - scale * Math.Asin(i);
                }
            }

            if ((outPoint.Top = this.rowY) < 0)
                return outPoint;

            outPoint.Left = x;

            return outPoint;
        }
    }

    //
    // Compute the transformation for the sliceAndSpiral coordinate transformation.
    //
    internal class LookupMapper : PointMapper
    {
        double[] sourceX;

        /// <summary>
        /// The column mapping is computed once for all sideX columns, with the same arcsine rule
        /// RadialMapper uses for rows. Map is then a table read, so x must lie in 0 to sideX - 1.
        /// </summary>
        internal LookupMapper(double innterRadius, int sideX)
        {
            double radiusY = innterRadius / 2.0;
            double sideY2 = sideX / 2.0;
            double b;

            if (radiusY > sideY2)
                b = sideY2 / Math.Asin(sideY2 / radiusY);
            else
                b = 2.0 * sideY2 / Math.PI;

            sourceX = new double[sideX];

            // Calcualte all the coordinate transformations. We shouldn't get any
            // out of bounds values so calculate everything that we need now.
            for (int x = 0; x < sideX; x++)
            {
                double d = (sideY2 - x) / radiusY;
                if (d < -1.0 || d > 1.0)
                    sourceX[x] = -1.0;
                else
                {
                    sourceX[x] = sideY2 - b * Math.Asin(d);
                }
            }

            //Parallele to Height is one pixel wide along horizontal axis
            outPoint.Right = 1;

            //Parallel to Width is one pixel tall along the vertical axis
            outPoint.Bottom = 1;
        }

        internal override Bounds4 Map( int x, int y )
        {
            if ((outPoint.Left = sourceX[x]) < 0)
                return outPoint;

            outPoint.Top = y;

            return outPoint;
        }
    }

    //
    // Represents a transformation for the "slice" coordinate transformation.
    //
    internal class HorizontalWarpMapper : PointMapper
    {
        double depth;
        int width;
        int height;

        internal HorizontalWarpMapper(double depth, int sideX, int sideY)
        {
            this.depth = depth;
            height = sideY;
            width = sideX;
        }

        internal override Bounds4 Map( int x, int y)
        {
            double cos;

            // cos is the width factor for row y. With depth 200 and height 100, a positive depth
            // gives 0.5 at y = 0 rising to 1 at y = 100, so the top is narrowed. A negative depth
            // gives 1 at y = 0 and shrinks as y grows, narrowing the bottom.
            if (depth > 0)
                cos = ((depth - height + y) / depth);
            else
                cos = ((depth +  y) / depth);

            // A negative factor marks the row with Left = -1. A zero factor maps to column width /
            // 2, with Right set to the full width.
            if (cos < 0)
                outPoint.Left = -1;
            else if (cos == 0)
            {
                outPoint.Left = width / 2;
                outPoint.Right = width;
            }
            else
            {
                // Undoes the narrowing around the center. With width 100 and cos 0.5, destination
                // 25 maps to 0 and 75 maps to 100, and Right = 2 is the source step per
                // destination pixel.
                outPoint.Right = 1/cos;
                outPoint.Left = (x - width * (1 - cos) / 2.0) * outPoint.Right;
            }

            outPoint.Top = y;
            outPoint.Bottom = 1;
            return outPoint;
        }
    }

    //
    // Represents a transformation for the "slicy" coordinate transformation.
    //
    internal class VerticalWarpMapper : PointMapper
    {
        double depth;
        int width;
        int height;

        internal VerticalWarpMapper(double depth, int sideX, int AY)
        {
            this.depth = depth;
            height = AY;
            width = sideX;
        }

        internal override Bounds4 Map(int x, int y)
        {
            double cos;

            // Same warp applied per column. Positive depth gives factor 1 at x = 0 and narrows to
            // the right; negative depth gives 1 at x = width and narrows to the left.
            if (depth > 0)
                cos = ((depth - x) / depth);
            else
                cos = ((depth + width - x) / depth);

            if (cos < 0)
                outPoint.Top = -1;
            else if (cos == 0)
            {
                outPoint.Top = height / 2;
                outPoint.Bottom = height;
            }
            else
            {
                outPoint.Bottom = 1/cos;
                outPoint.Top = (y - height * (1 - cos) / 2.0) * outPoint.Bottom;
            }

            outPoint.Left = x;
            outPoint.Right = 1;
            return outPoint;
        }
    }

    //
    // Represents a transformation that maps one (x, y) to another (x - xOffset, y -
    // yOffset).
    //
    internal class TableMapper : PointMapper
    {
        double[] xOffset;
        double[] yOffset;
        bool verticalParallels;

        internal TableMapper(double[] xOffset, double[] yOffset, bool verticalParallels)
        {
            this.xOffset = xOffset;
            this.yOffset = yOffset;
            this.verticalParallels = verticalParallels;

            outPoint.Right = 1;
            outPoint.Bottom = 1;
        }

        internal override Bounds4 Map( int x, int y )
        {
            // Offsets repeat with the table length. With verticalParallels, column x shifts by
            // xOffset[x % n] and row y by yOffset[y % n]. Otherwise a row's horizontal shift is
            // chosen by y and a column's vertical shift by x, so an xOffset of length 4 shifts row
            // 6 by xOffset[2]. Tables must be non-empty, since % by zero throws
            // DivideByZeroException, and x and y must be non-negative.
            if (this.verticalParallels)
            {
                outPoint.Left = x - xOffset[x % xOffset.Length];
                outPoint.Top = y - yOffset[y % yOffset.Length];
            }
            else
            {
                outPoint.Left = x - xOffset[y % xOffset.Length];
                outPoint.Top = y - yOffset[x % yOffset.Length];
            }

            return outPoint;
        }
    }
}
