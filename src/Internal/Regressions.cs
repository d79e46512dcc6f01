/*
 * Provides least-squares curve fits behind the IRegression interface, plus a text source that puts
 * a fixed label into templates. Where a class uses SetMeans, it must be called before Add, because
 * Add subtracts those means or compares against them. Fits are computed lazily, or taken from a
 * cache, when a coefficient, prediction or error band is requested. LinearRegression fits a slope
 * through a given mean point, and RegressionBase fits a straight line from running sums.
 * LogRegression and ExponentialRegression reuse that line after taking logarithms of distances
 * from an origin, and PolynomialRegression keeps every point and solves with Householder QR.
 * Throughout, 1.7e+308 is returned as the marker for an undefined result.
 */
namespace ChartDirector.Internal
{
    using System;
    using System.Collections.Generic;

    internal class LabelTextSource : TextSource
    {
        private string label;

        internal LabelTextSource(string label)
        {
            this.label = label;
        }

        internal override string ResolveText(string template, int mode)
        {
            // Mode 0 ignores the template and returns the label unchanged; other modes expand the
            // template.
            if (mode == 0)
            {
                return this.label;
            }
            else
            {
                TemplateParser parser = new TemplateParser(template, mode);
                string tag = null;
                while ((tag = parser.NextDirective()) != null)
                {
                    // Both label and dataSetName directives receive the same label; this loop
                    // leaves other directives untouched.
                    if (tag.Equals("label") || tag.Equals("dataSetName"))
                    {
                        parser.ReplaceCurrentTag(this.label);
                    }
                }
                return parser.ApplyFormat(null);
            }
        }
    }

    /// <summary>
    /// Fits y - meanY = b (x - meanX), a line forced through the point given to SetMeans, so only
    /// the slope is estimated. Example: means (2, 3) and points (1, 1) and (3, 5) give centered
    /// sums sumXX = 2 and sumXY = 4. That makes the slope 2 and Predict(4) = 2 * 2 + 3 = 7.
    /// </summary>
    internal class LinearRegression : IRegression
    {
        public void SetMeans(double meanX, double meanY)
        {
            this.meanX = meanX;
            this.meanY = meanY;
        }

        public void Add(double x, double y)
        {
            // Sums are kept on centered values, so changing the means after points were added
            // leaves the earlier sums on the old center.
            x -= this.meanX;
            y -= this.meanY;
            this.sumX += x;
            this.sumY += y;
            this.sumXX += x * x;
            this.sumYY += y * y;
            this.sumXY += x * y;
            this.count++;
        }

        public double Predict(double x)
        {
            x -= this.meanX;
            // With no spread in x the slope is undefined. Only x equal to the mean has an answer,
            // and that answer is the mean y.
            if (this.sumXX == 0.0)
            {
                if (x != 0.0)
                {
                    return 1.7e+308;
                }
                else
                {
                    return this.meanY;
                }
            }
            else
            {
                return x * this.sumXY / this.sumXX + this.meanY;
            }
        }

        double IRegression.Predict(double x)
        {
            return this.Predict(x);
        }

        public int DegreesOfFreedom()
        {
            return this.count - 1;
        }

        int IRegression.DegreesOfFreedom()
        {
            return this.DegreesOfFreedom();
        }

        public double GetCoefficient(int i)
        {
            if (i == 0)
            {
                if (this.sumXX != 0.0)
                {
                    return this.meanY - this.sumXY / this.sumXX * this.meanX;
                }
                else
                {
                    return this.meanX;
                }
            }
            else if (i == 1)
            {
                if (this.sumXX != 0.0)
                {
                    return this.sumXY / this.sumXX;
                }
                else
                {
                    return 1.7e+308;
                }
            }
            else
            {
                return 1.7e+308;
            }
        }

        private double ResidualVariance()
        {
            // Dividing sumXX * sumYY - sumXY^2 by sumXX gives the residual sum of squares about
            // the line, and dividing by count - 1 turns it into a variance. A single point or zero
            // x spread makes the denominator zero and yields the marker.
            double denominator = this.sumXX * (double)this.DegreesOfFreedom();
            if (denominator == 0.0)
            {
                return 1.7e+308;
            }
            else
            {
                return (this.sumXX * this.sumYY - this.sumXY * this.sumXY) / denominator;
            }
        }

        public double Correlation()
        {
            double denominator = this.sumXX * ((double)this.count * this.sumYY - this.sumY * this.sumY);
            if (denominator == 0.0)
            {
                return 1.0;
            }
            else
            {
                return MathUtil.SafeSqrt(((double)this.count * this.sumXY * this.sumXY - this.sumXX * this.sumY * this.sumY) / denominator);
            }
        }

        double IRegression.Correlation()
        {
            return this.Correlation();
        }

        public double StdError()
        {
            double variance = this.ResidualVariance();
            // The marker from ResidualVariance is passed on unchanged instead of having its square
            // root taken.
            if (variance != 1.7e+308)
            {
                return MathUtil.SafeSqrt(variance);
            }
            else
            {
                return 1.7e+308;
            }
        }

        double IRegression.StdError()
        {
            return this.StdError();
        }

        public double ConfidenceError(double x)
        {
            x -= this.meanX;
            double variance = this.ResidualVariance();
            if (variance != 1.7e+308)
            {
                // Multiplies the slope's standard error, sqrt(variance / sumXX), by the distance
                // from the mean x, so the band shrinks to zero at the fixed mean point.
                return MathUtil.SafeSqrt(variance / this.sumXX) * Math.Abs(x);
            }
            else
            {
                return 1.7e+308;
            }
        }

        public double PredictionError(double x)
        {
            x -= this.meanX;
            double variance = this.ResidualVariance();
            if (variance != 1.7e+308)
            {
                // The 1.0 term adds the scatter of one new observation to the line's uncertainty
                // at x.
                return MathUtil.SafeSqrt(variance * (1.0 + x * x / this.sumXX));
            }
            else
            {
                return 1.7e+308;
            }
        }

        double IRegression.PredictionError(double x)
        {
            return this.PredictionError(x);
        }

        private double meanX;
        private double meanY;
        private double sumX;
        private double sumY;
        private double sumXX;
        private double sumYY;
        private double sumXY;
        private int count;
    }

    // COMMENT:
    // --------
    //
    // We wish to estimate the parameters a and b of the linear equation:
    //
    //   Y = a + bX
    //
    // Given n data points (Xi, Yi) for i = 1 .. n
    //
    // Define:
    //
    //   Sx  = sum(Xi)
    //   Sy  = sum(Yi)
    //   Sxx = sum(Xi^2)
    //   Sxy = sum(Xi * Yi)
    //
    // Then
    //
    //   a = (Sy * Sxx - Sx * Sxy) / (n * Sxx - Sx * Sx)
    //   b = (n * Sxy - Sx * Sy) / (n * Sxx - Sx * Sx)
    //
    internal class RegressionBase : IRegression
    {
        public virtual void SetMeans(double meanX, double meanY)
        {
        }

        /// <summary>
        /// Non-finite points are dropped without being counted. Each accepted point resets both
        /// caches so Slope and Intercept recompute from the new sums.
        /// </summary>
        public virtual void Add(double x, double y)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
            {
                return;
            }

            sumX += x;
            sumY += y;
            sumXX += x * x;
            sumYY += y * y;
            sumXY += x * y;
            count++;
            this.cachedSlope = 1.7e+308;
            this.cachedIntercept = 1.7e+308;
        }

        // Compute the y value from a given x value
        public virtual double Predict(double x)
        {
            // When all x values are equal, the slope is undefined and Intercept holds that shared
            // x (sumX / count). In that case a value is returned only at exactly that x.
            double slope = this.Slope();
            double intercept = this.Intercept();
            if (slope != 1.7e+308)
            {
                return slope * x + intercept;
            }
            else if (x == intercept)
            {
                return intercept;
            }
            else
            {
                return 1.7e+308;
            }
        }

        public virtual int DegreesOfFreedom()
        {
            // Two parameters are estimated, so two degrees of freedom are used.
            return this.count - 2;
        }

        int IRegression.DegreesOfFreedom()
        {
            return this.DegreesOfFreedom();
        }

        public virtual double GetCoefficient(int i)
        {
            if (i == 0)
            {
                return this.Intercept();
            }
            else if (i == 1)
            {
                return this.Slope();
            }
            else
            {
                return 1.7e+308;
            }
        }

        // Compute slope (the regression coefficient b)
        private double Slope()
        {
            // The marker also means "not cached": a cache holding it, after Add or when the slope
            // is undefined, forces recomputation.
            if (this.cachedSlope != 1.7e+308)
            {
                return this.cachedSlope;
            }

            double denominator = this.count * this.sumXX - sumX * sumX;
            if (denominator == 0.0)
            {
                return 1.7e+308;
            }
            else
            {
                // Example: points (0,1), (1,3) and (2,5) give count 3, sumX 3, sumY 9, sumXX 5 and
                // sumXY 13. The denominator is 15 - 9 = 6, and the slope is (39 - 27) / 6 = 2.
                return this.cachedSlope = (this.count * this.sumXY - sumX * sumY) / denominator;
            }
        }

        // Compute y-intercept (the regression coefficient a)
        private double Intercept()
        {
            if (this.cachedIntercept != 1.7e+308)
            {
                return this.cachedIntercept;
            }

            double denominator = this.count * this.sumXX - sumX * sumX;
            if (denominator == 0.0)
            {
                // With zero x spread the intercept falls back to the mean x, which Predict and
                // LogRegression treat as the position of a vertical line. With no points it is
                // undefined.
                if (this.count != 0)
                {
                    return this.cachedIntercept = sumX / (double)this.count;
                }
                else
                {
                    return 1.7e+308;
                }
            }
            else
            {
                // Continuing the Slope example: (9 * 5 - 3 * 13) / 6 = 1, giving y = 1 + 2x.
                return this.cachedIntercept = (sumY * this.sumXX - sumX * this.sumXY) / denominator;
            }
        }

        /// <summary>
        /// Returns the signed Pearson correlation r computed from the sums, which is what
        /// IRegression.Correlation exposes. If x or y has no spread it reports 1.0.
        /// </summary>
        public virtual double RSquared()
        {
            double denominator = MathUtil.SafeSqrt((this.count * this.sumXX - sumX * sumX) * (this.count * this.sumYY - sumY * sumY));
            if (denominator == 0.0)
            {
                return 1.0;
            }
            else
            {
                return (this.count * this.sumXY - sumX * sumY) / denominator;
            }
        }

        double IRegression.Correlation()
        {
            return this.RSquared();
        }

        // Compute RMSErr
        public virtual double StdError()
        {
            double denominator = (this.count * this.sumXX - sumX * sumX) * (this.count * this.sumYY - sumY * sumY);
            if (denominator == 0.0)
            {
                return 0.0;
            }

            double residual = this.count * this.sumXY - sumX * sumY;
            // Dividing this by the denominator below gives 1 - r^2, the share of the variation in
            // y left unexplained.
            residual = denominator - residual * residual;
            if (this.count <= 2)
            {
                // Spreads the sum of squares of y about its mean over count - 2 degrees of
                // freedom. With two or fewer points count is used instead, so the divisor stays
                // positive.
                residual *= (this.sumYY - sumY * sumY / this.count) / this.count;
            }
            else
            {
                residual *= (this.sumYY - sumY * sumY / this.count) / (this.count - 2);
            }

            return MathUtil.SafeSqrt(residual / denominator);
        }

        public virtual double ConfidenceError2(double x)
        {
            double spread;
            // The condition also computes spread, the sum of squares of x about its mean. An empty
            // fit or identical x values give the marker.
            if (this.count <= 0 || (spread = this.sumXX - sumX * sumX / this.count) == 0)
            {
                return 1.7e+308;
            }
            else
            {
                // Standard error of the fitted value at x, which grows with the squared distance
                // of x from the mean x.
                return this.StdError() * MathUtil.SafeSqrt(1.0 / this.count + (x - sumX / this.count) * (x - sumX / this.count) / spread);
            }
        }

        double IRegression.ConfidenceError(double x)
        {
            return this.ConfidenceError2(x);
        }

        public virtual double PredictionError2(double x)
        {
            double spread;
            if (this.count <= 0 || (spread = this.sumXX - sumX * sumX / this.count) == 0)
            {
                return 1.7e+308;
            }
            else
            {
                // The extra 1.0 adds one observation's scatter, so a prediction band is never
                // narrower than the confidence band at the same x.
                return this.StdError() * MathUtil.SafeSqrt(1.0 + 1d / this.count + (x - sumX / this.count) * (x - sumX / this.count) / spread);
            }
        }

        double IRegression.PredictionError(double x)
        {
            return this.PredictionError2(x);
        }

        private double sumX;
        private double sumY;
        private double sumXX;
        private double sumYY;
        private double sumXY;
        private int count;
        private double cachedSlope = 1.7e+308;
        private double cachedIntercept = 1.7e+308;
    }

    /// <summary>
    /// Fits y = a + b ln|x - origin| by feeding transformed x values to the straight-line fit. The
    /// origin is the mean x passed to SetMeans.
    /// </summary>
    internal class LogRegression : RegressionBase
    {
        private double origin;
        private int sign;

        private double Transform(double x)
        {
            return Math.Log(Math.Abs(x - this.origin));
        }

        private double InverseTransform(double value)
        {
            if (value != 1.7e+308)
            {
                return this.origin + (double)this.sign * Math.Exp(value);
            }
            else
            {
                return value;
            }
        }

        public override void SetMeans(double meanX, double meanY)
        {
            this.origin = meanX;
        }

        public override void Add(double x, double y)
        {
            // A point at the origin has no logarithm and is skipped.
            if (x == this.origin)
            {
                return;
            }
            // The first accepted point fixes which side of the origin is used. Predictions and
            // error bands are only given for x on that side.
            if (this.sign == 0)
            {
                this.sign = MathUtil.Sign(x - this.origin);
            }

            base.Add(this.Transform(x), y);
        }

        public override double Predict(double x)
        {
            if ((double)this.sign * (x - this.origin) > 0.0)
            {
                return base.Predict(this.Transform(x));
            }
            else
            {
                return 1.7e+308;
            }
        }

        public override double GetCoefficient(int i)
        {
            // If every transformed x is equal, the base intercept is their shared log distance.
            // InverseTransform maps it back to an x coordinate, origin + sign * e^value.
            if (i == 0 && base.GetCoefficient(1) == 1.7e+308)
            {
                return this.InverseTransform(base.GetCoefficient(0));
            }
            else
            {
                return base.GetCoefficient(i);
            }
        }

        public override double ConfidenceError2(double x)
        {
            if ((double)this.sign * (x - this.origin) > 0.0)
            {
                return base.ConfidenceError2(this.Transform(x));
            }
            else
            {
                return 1.7e+308;
            }
        }

        public override double PredictionError2(double x)
        {
            if ((double)this.sign * (x - this.origin) > 0.0)
            {
                return base.PredictionError2(this.Transform(x));
            }
            else
            {
                return 1.7e+308;
            }
        }
    }

    /// <summary>
    /// Fits ln|y - origin| = a + b x, with origin the mean y from SetMeans, so predictions follow y
    /// = origin + sign * e^(a + b x). The coefficients from the inherited GetCoefficient stay on
    /// that log scale.
    /// </summary>
    internal class ExponentialRegression : RegressionBase
    {
        private double origin;
        private int sign;

        private double Transform(double y)
        {
            return Math.Log(Math.Abs(y - this.origin));
        }

        private double InverseTransform(double value)
        {
            if (value != 1.7e+308)
            {
                return this.origin + (double)this.sign * Math.Exp(value);
            }
            else
            {
                return value;
            }
        }

        public override void SetMeans(double meanX, double meanY)
        {
            this.origin = meanY;
        }

        public override void Add(double x, double y)
        {
            // A y equal to the origin has no logarithm and is skipped. The first other point fixes
            // sign, the side of the origin that predictions are mapped back to.
            if (y == this.origin)
            {
                return;
            }

            if (this.sign == 0)
            {
                this.sign = MathUtil.Sign(y - this.origin);
            }

            base.Add(x, this.Transform(y));
        }

        public override double Predict(double x)
        {
            // With an undefined slope the base result is either the shared x coordinate or the
            // marker. Neither is a log value, so it is returned without InverseTransform.
            if (this.GetCoefficient(1) == 1.7e+308)
            {
                return base.Predict(x);
            }
            else
            {
                return this.InverseTransform(base.Predict(x));
            }
        }
    }

    /// <summary>
    /// Householder QR factorisation of an M-by-N matrix, used to solve least-squares systems. The
    /// reflection vectors stay in the lower part of A, R sits above A's diagonal, and R's diagonal
    /// is kept separately in Rdiag.
    /// </summary>
    internal class QrDecomposition
    {
        private double[][] A;
        private int M;
        private int N;
        private double[] Rdiag;

        internal QrDecomposition(double[][] data)
        {
            // The caller's array is used as storage and overwritten in place. There must be at
            // least as many rows as columns, since A[j][j] is read for every column;
            // PolynomialRegression ensures this by capping its order at count - 1.
            this.A = data;
            this.M = data.Length;
            this.N = data[0].Length;
            this.Rdiag = new double[this.N];
            int j;       // for loops index for a particular column
            int k;       // for loops index for subsequent columns
            int i;       // row index

            for (j = 0; j < this.N; j++)
            {
                //
                // Compute the norm of the jth column
                //
                double scale = 0; // the highest value in the column
                double norm; // the normalized norm of the column
                for (i = j; i < this.M; i++)
                {
                    // Dividing by the largest magnitude before squaring keeps the norm from
                    // overflowing or underflowing; the result is scaled back afterwards.
                    scale = Math.Max(scale, Math.Abs(this.A[i][j]));
                }

                norm = 0;
                if (scale > 0)
                {
                    for (i = j; i < this.M; i++)
                    {
                        double ratio = this.A[i][j] / scale;
                        norm += ratio * ratio;
                    }
                    norm = scale * Math.Sqrt(norm);
                }

                //
                // Apply the Householder transformation
                //
                if (norm != 0.0)
                {
                    // Giving the norm the sign of the diagonal entry makes A[j][j] / norm
                    // positive, so adding 1 below cannot cancel.
                    if (this.A[j][j] < 0)
                    {
                        norm = -norm;
                    }

                    for (i = j; i < this.M; i++)
                    {
                        this.A[i][j] /= norm;
                    }

                    // Column j now holds the reflection vector v, with v[j] = 1 + |A[j][j]| /
                    // norm. Each later column k is reflected with s = -(v . a_k) / v[j].
                    this.A[j][j]++;
                    for (k = j + 1; k < this.N; k++)
                    {
                        double s = 0;
                        for (i = j; i < this.M; i++)
                        {
                            s += this.A[i][j] * this.A[i][k];
                        }
                        s = -s / this.A[j][j];

                        for (i = j; i < this.M; i++)
                        {
                            this.A[i][k] += s * this.A[i][j];
                        }
                    }
                }
                // R's diagonal is minus the signed norm; a column that is zero from the diagonal
                // down leaves it at 0.
                this.Rdiag[j] = -norm;
            }
        }

        /// <summary>
        /// A zero on R's diagonal means some column lies in the span of the earlier ones.
        /// </summary>
        internal bool IsFullRank()
        {
            for (int j = 0; j < this.N; j++)
            {
                if (this.Rdiag[j] == 0)
                {
                    return false;
                }
            }

            return true;
        }

        internal double[][] GetHouseholderVectors()
        {
            // Copies the lower trapezoid of A, diagonal included, where the reflection vectors are
            // stored; entries above the diagonal become 0.
            double[][] result = new double[this.M][];

            for (int i = 0; i < this.M; i++)
            {
                double[] row = result[i] = new double[this.N];
                double[] source = this.A[i];

                for (int j = 0; j < this.N; j++)
                {
                    if (i >= j)
                    {
                        row[j] = source[j];
                    }
                    else
                    {
                        row[j] = 0.0;
                    }
                }
            }

            return result;
        }

        internal double[][] GetR()
        {
            // Rebuilds the N-by-N upper triangular R from the entries above A's diagonal together
            // with Rdiag.
            double[][] r = new double[this.N][];
            for (int i = 0; i < this.N; i++)
            {
                double[] row = r[i] = new double[this.N];
                for (int j = 0; j < this.N; j++)
                {
                    if (i < j)
                    {
                        row[j] = this.A[i][j];
                    }
                    else if (i == j)
                    {
                        row[j] = this.Rdiag[i];
                    }
                    else
                    {
                        row[j] = 0.0;
                    }
                }
            }

            return r;
        }

        internal double[][] GetQ()
        {
            //
            // From B = QR, we now calculate Q
            //
            double[][] q = new double[this.M][];
            for (int l = 0; l < this.M; l++)
            {
                // the B matrix has the same size in dimension as the Q matrix
                q[l] = new double[this.N];
            }

            int i;
            int j;
            // Builds Q by applying the stored reflections, in reverse order, to the first N
            // columns of the identity. Any reflection whose vector is zero is skipped.
            for (int k = this.N - 1; k >= 0; k--)
            {
                for (j = 0; j < this.M; j++)
                {
                    q[j][k] = 0.0;
                }

                q[k][k] = 1.0;
                for (j = k; j < this.N; j++)
                {
                    if (this.A[k][k] != 0)
                    {
                        double s = 0;
                        for (i = k; i < this.M; i++)
                        {
                            s += this.A[i][k] * q[i][j];
                        }
                        s = -s / this.A[k][k];

                        for (i = k; i < this.M; i++)
                        {
                            q[i][j] += s * this.A[i][k];
                        }
                    }
                }
            }

            return q;
        }

        /// <summary>
        /// Finds the least-squares solution of A x = values. values must have M entries and is
        /// overwritten. First every reflection is applied to turn it into Q^T values. Then back
        /// substitution on R solves for the N unknowns, which are copied into a new array.
        /// </summary>
        internal double[] Solve(double[] values)
        {
            int i; // row index
            int j; // for loop index on columns

            //
            // Compute Y' * values
            //
            for (j = 0; j < this.N; j++)
            {
                double s = 0.0;
                for (i = j; i < this.M; i++)
                {
                    s += this.A[i][j] * values[i];
                }
                s = -s / this.A[j][j];

                for (i = j; i < this.M; i++)
                {
                    values[i] += s * this.A[i][j];
                }
            }

            //
            // Solve R * X = Y' * values
            //
            for (j = this.N - 1; j >= 0; j--)
            {
                // Back substitution from the last row up: x_j = values_j / R_jj, and its
                // contribution is then removed from every earlier row.
                values[j] /= this.Rdiag[j];

                for (i = 0; i < j; i++)
                {
                    values[i] -= values[j] * this.A[i][j];
                }
            }

            double[] result = new double[this.N];
            for (i = 0; i < this.N; i++)
            {
                result[i] = values[i];
            }

            return result;
        }
    }

    /// <summary>
    /// Fits y = c0 + c1 x + ... + c_degree x^degree by least squares. Every point is kept so the
    /// fit can be rebuilt. A null coefficients array means the fit is stale or undefined, and any
    /// query that needs it calls Fit.
    /// </summary>
    internal class PolynomialRegression : IRegression
    {
        public virtual void SetMeans(double meanX, double meanY)
        {
        }

        public virtual void Add(double x, double y)
        {
            this.sumY += y;
            this.sumYY += y * y;
            this.xValues.Add(x);
            this.yValues.Add(y);
            // Clearing the coefficients marks the fit, the cached residual sum and the inverse of
            // R as stale.
            this.coefficients = null;
        }

        // Compute the y value from a given x value
        public virtual double Predict2(double x)
        {
            this.Fit();
            if (this.coefficients == null)
            {
                return 1.7e+308;
            }

            double y = 0;
            // Horner's rule, with coefficients[i] belonging to x^i. Example: coefficients {1, 2,
            // 3} at x = 2 go 3, then 3 * 2 + 2 = 8, then 8 * 2 + 1 = 17, which is 1 + 2*2 + 3*4.
            for (int i = this.coefficients.Length - 1; i >= 0; i--)
            {
                y = y * x + this.coefficients[i];
            }

            return y;
        }

        double IRegression.Predict(double x)
        {
            return this.Predict2(x);
        }

        public virtual int DegreesOfFreedom()
        {
            // One degree of freedom is used per coefficient, degree + 1 in all, even when Fit
            // solved for fewer.
            return this.xValues.Count - this.degree - 1;
        }

        int IRegression.DegreesOfFreedom()
        {
            return this.DegreesOfFreedom();
        }

        public virtual double GetCoefficient(int i)
        {
            this.Fit();
            if (this.coefficients == null || i < 0 || i >= this.coefficients.Length)
            {
                return 1.7e+308;
            }
            else
            {
                return this.coefficients[i];
            }
        }

        public virtual double RSquared()
        {
            if (this.xValues.Count == 0)
            {
                return 1.0;
            }

            // Total sum of squares of y about its mean. It is zero when all y are equal, which is
            // reported as a perfect fit.
            double total = this.sumYY - this.sumY * this.sumY / this.xValues.Count;
            if (total == 0.0)
            {
                return 1.0;
            }
            else
            {
                double residual = this.ResidualSumOfSquares();
                // sqrt((total - residual) / total) is the multiple correlation R, which is never
                // negative.
                return MathUtil.SafeSqrt((total - residual) / total);
            }
        }

        double IRegression.Correlation()
        {
            return this.RSquared();
        }

        // Compute RMSErr
        public virtual double StdError()
        {
            // With no degrees of freedom left, the error is reported as 0 instead of dividing by
            // zero or a negative count.
            if (this.DegreesOfFreedom() <= 0)
            {
                return 0;
            }
            else
            {
                return MathUtil.SafeSqrt(this.ResidualSumOfSquares() / this.DegreesOfFreedom());
            }
        }

        private double ResidualSumOfSquares()
        {
            //
            // If the regression result is still valid
            //
            if (this.coefficients != null && this.rss != 1.7e+308)
            {
                return this.rss;
            }

            //
            // Otherwise recompute the regression result
            //
            this.Fit();
            if (this.coefficients == null)
            {
                // An undefined fit leaves nothing to measure against, so it counts as zero
                // residual.
                return 0;
            }

            this.rss = 0;
            for (int i = 0; i < this.xValues.Count; i++)
            {
                double diff = this.Predict2(this.xValues[i]) - this.yValues[i];
                this.rss += diff * diff;
            }

            return this.rss;
        }

        public virtual double ConfidenceError(double x)
        {
            // Scales the standard error by the square root of x0^T (R^T R)^-1 x0, the relative
            // variance of the fitted value at x. PredictionError adds 1 inside the root for the
            // scatter of a new point.
            return Math.Sqrt(this.PredictionVariance(x)) * this.StdError();
        }

        double IRegression.ConfidenceError(double x)
        {
            return this.ConfidenceError(x);
        }

        public virtual double PredictionError(double x)
        {
            return Math.Sqrt(this.PredictionVariance(x) + 1) * this.StdError();
        }

        double IRegression.PredictionError(double x)
        {
            return this.PredictionError(x);
        }

        private void Fit()
        {
            // If the result is up to date, do not need to do anything further
            if (this.coefficients != null)
            {
                return;
            }

            // Capping order at count - 1 keeps the system from being under-determined. Fewer than
            // two points, or degree 0, leave the coefficients null and every result undefined.
            int order = Math.Min(this.degree, this.xValues.Count - 1);
            if (order <= 0)
            {
                return;
            }

            //
            // Fill in the Xs
            //
            double[][] xs = new double[this.xValues.Count][];
            int j;
            for (j = 0; j < this.xValues.Count; j++)
            {
                // Each row holds the powers 1, x, x^2, ..., x^order of one point.
                double[] row = xs[j] = new double[order + 1];
                double xValue = this.xValues[j];
                row[0] = 1.0; // Constant term
                for (int k = 1; k <= order; k++)
                {
                    row[k] = row[k - 1] * xValue;
                }
            }

            //
            // Fill in the Ys
            //
            double[] ys = new double[this.yValues.Count];
            for (j = 0; j < this.yValues.Count; j++)
            {
                ys[j] = (double)this.yValues[j];
            }

            //
            // Do the least squares regress analysis for the coefficients
            //
            this.qr = new QrDecomposition(xs);
            double[] solution = this.qr.Solve(ys);


            //
            // Get the result from the regression analysis
            //
            this.coefficients = new double[this.degree + 1];
            for (j = 0; j < this.coefficients.Length; j++)
            {
                // Terms beyond the solved order are zero. Example: degree 2 with two points fits
                // order 1 and stores {c0, c1, 0}.
                this.coefficients[j] = j < solution.Length ? solution[j] : 0;
            }
            // A new fit invalidates the cached residual sum and the inverse of R.
            this.rss = 1.7e+308;
            this.inverseR = null;
        }

        private double sumY;
        private double sumYY;
        private List<double> xValues = new List<double>();
        private List<double> yValues = new List<double>();

        private int degree = 1;
        private double[] coefficients;
        private QrDecomposition qr;
        private double[][] inverseR;
        private double rss;

        internal PolynomialRegression(int degree)
        {
            this.degree = degree;
        }

        private double PredictionVariance(double x)
        {
            // inverseR is rebuilt after any refit, since Fit clears it; if the fit is undefined
            // the variance is 0.
            if (this.coefficients == null || this.inverseR == null)
            {
                this.Fit();
                if (this.coefficients == null)
                {
                    return 0;
                }
                this.inverseR = this.InvertUpperTriangular(this.qr.GetR());
            }

            // Computes terms = (R^-1)^T (1, x, ..., x^order), where terms[i] is the sum over j <=
            // i of inverseR[j][i] x^j, built by Horner's rule. The result is the squared length of
            // terms.
            double[] terms = new double[this.inverseR.Length];
            for (int i = 0; i < this.inverseR.Length; i++)
            {
                terms[i] = 0;
                for (int j = i; j >= 0; j--)
                {
                    terms[i] = terms[i] * x + this.inverseR[j][i];
                }
            }

            double total = 0;
            for (int k = 0; k < terms.Length; k++)
            {
                total += terms[k] * terms[k];
            }

            return total;
        }

        /// <summary>
        /// Inverts an upper triangular matrix row by row from the bottom, since row j needs the
        /// rows below it. The diagonal entry is 1 / r[j][j], and each entry to its right is -(1 /
        /// r[j][j]) times the sum of r[j][l] * inverse[l][k]. Example: {{2, 4}, {0, 1}} gives
        /// {{0.5, -2}, {0, 1}}.
        /// </summary>
        private double[][] InvertUpperTriangular(double[][] r)
        {
            int n = r.Length;
            double[][] inverse = new double[n][];
            int j;
            int k;

            for (j = n - 1; j >= 0; j--)
            {
                double[] row = r[j];
                double[] inverseRow = inverse[j] = new double[n];
                for (k = 0; k < j; k++)
                {
                    inverseRow[k] = 0;
                }

                //
                // Compute the diagonal
                //
                double diagonal = inverseRow[j] = 1 / row[j];

                //
                // Compute the upper right non-diagonal elements
                //
                for (k = j + 1; k < n; k++)
                {
                    double sum = 0;
                    for (int l = j + 1; l <= k; l++)
                    {
                        sum += row[l] * inverse[l][k];
                    }

                    inverseRow[k] = -diagonal * sum;
                }
            }

            return inverse;
        }
    }

}
