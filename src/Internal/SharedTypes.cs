/*
 * Declares small internal value types, enums, interfaces and a delegate shared across the chart
 * code; they hold data and contracts only, so their rules live in their users and implementers.
 */
namespace ChartDirector.Internal {
    internal struct Bounds4 {
        internal double Left;
        internal double Top;
        internal double Right;
        internal double Bottom;
    }

    internal enum Level {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9,
    }

    //
    // An interface for regression
    //
    internal interface IRegression {
        /// <summary>
        /// TrendLayer.layoutChart calls this once, with pixel coordinates of axis zero, before
        /// adding points; calcConstants adds points without calling it.
        /// </summary>
        void SetMeans(double x, double y);
        void Add(double x, double y);
        /// <summary>
        /// Callers treat a Chart.NoValue result as undefined for that x.
        /// </summary>
        double Predict(double x);
        /// <summary>
        /// Bands are drawn only when this exceeds zero; it is also the Student t parameter.
        /// </summary>
        int DegreesOfFreedom();
        /// <summary>
        /// Index 0 is read as intercept and 1 as slope; a Chart.NoValue slope makes the intercept
        /// the x of a vertical line.
        /// </summary>
        double GetCoefficient(int index);

        //
        // Correlation coefficient.
        //
        double Correlation();

        //
        // Standard error.
        //
        double StdError();
        /// <summary>
        /// Scaled by a Student t quantile to give a band's half-width; Chart.NoValue leaves that
        /// pixel undefined.
        /// </summary>
        double ConfidenceError(double x);
        double PredictionError(double x);
    }

    internal enum DeflateStrategy {
        Standard = 0,
        Alternate = 1,
        Extended = 2,
    }

    internal interface IFilterKernel {
        double GetValue();
        double Sinc(double x);
    }

    internal interface ISurfaceShader {
        int ComputeColor(Scene3D scene, DrawArea area, SurfacePolygon polygon);
        void ReleaseColor(DrawArea area, int color);
    }

    internal interface IBinaryStream {
        //
        // Get the number of bytes written so far.
        //
        [System.Runtime.CompilerServices.SpecialName]
        long Position();

        void Flush();

        //
        // Writes a single byte.
        //
        void WriteInt(int value);

        //
        // Writes a byte array.
        //
        void Write(byte[] data);

        //
        // Writes a section of a byte array.
        //
        void WriteRange(byte[] data, int offset, int count);
    }

    internal struct ClipFlags {
        internal bool Swapped;
        internal bool Flipped;
        internal int Rotation;
        internal int Offset;
    }

    //
    // A "sprintf" handler for customized format specification
    //
    internal delegate string FormatHandler(string format, object value);
}
