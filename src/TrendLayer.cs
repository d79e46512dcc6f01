namespace ChartDirector {
    /// <p>A trend layer adds regression lines and confidence bands to a <*link ChartDirector.XYChart*>
    /// XY chart</*link*>.</p>
    ///
    /// <p>For each x-axis, a regression line for a specific <*link regressionType@int.*>regression
    /// type</*link> can be added. The regression types include linear, logarithmic, exponential and
    /// polynomial regressions. The parameters of the regression lines can be obtained with the <*link
    /// getCoefficient@int*>getCoefficient</*link>, <*link getCorrelation@>getCorrelation</*link> and
    /// <*link getStdError@>getStdError</*link> methods.</p>
    ///
    /// <p>Multiple <*link addConfidenceBand@double@int@int@int@int@int@int*>confidence</*link> and
    /// <*link addPredictionBand@double@int@int@int@int@int@int*>prediction</*link> bands can be added,
    /// each specifying a confidence percentage, the band colors and line colors.</p>
    public class TrendLayer : Layer {
        private int regressType;
        private Internal.IRegression regression;
        private Internal.IRegression utilRegress;
        private int imageMapWidth;
        private System.Collections.Generic.List<Band> bands = new System.Collections.Generic.List<Band>();
        private TrendLine line = new TrendLine();

        private class ClipRect {
            internal int x1;
            internal int y1;
            internal int x2;
            internal int y2;

            internal ClipRect(int x1, int y1, int x2, int y2) {
                this.x1 = x1;
                this.y1 = y1;
                this.x2 = x2;
                this.y2 = y2;
            }
        }

        // The confidence/prediction band with a specific confidence level and colors
        private class Band {
            internal bool isConfidence;
            internal double confidence;
            internal int upperFillColor;
            internal int upperEdgeColor;
            internal int upperLineWidth;
            internal int lowerFillColor;
            internal int lowerEdgeColor;
            internal int lowerLineWidth;

            internal Band(bool confidence, double confidenceLevel, int upperFillColor, int upperEdgeColor,
                int upperLineWidth, int lowerFillColor, int lowerEdgeColor, int lowerLineWidth) {
                lowerFillColor = (lowerFillColor == -1) ? upperFillColor : lowerFillColor;
                lowerEdgeColor = (lowerEdgeColor == -1) ? upperEdgeColor : lowerEdgeColor;
                lowerLineWidth = (lowerLineWidth == -1) ? upperLineWidth : lowerLineWidth;

                this.isConfidence = confidence;
                this.confidence = Internal.MathUtil.Clamp(0.00001, confidenceLevel, 99.99999);
                this.upperFillColor = upperFillColor;
                this.upperEdgeColor = upperEdgeColor;
                this.upperLineWidth = upperLineWidth;
                this.lowerFillColor = lowerFillColor;
                this.lowerEdgeColor = lowerEdgeColor;
                this.lowerLineWidth = lowerLineWidth;
            }
        }

        // This is a line object for drawing regression line.
        private class TrendLine : LineObj {
            private int shiftX;
            private int shiftY;
            private Internal.IRegression regress;

            internal void setCoefficient(int shiftX, int shiftY, Internal.IRegression regress) {
                this.shiftX = shiftX;
                this.shiftY = shiftY;
                this.regress = regress;
            }

            internal override double getY(double x) {
                double currentY = regress.Predict(x + shiftX);
                return (currentY == Chart.NoValue) ? Chart.NoValue : currentY - shiftY;
            }
        }

        // This is a line from arrays.
        private class ArrayLine : LineObj {
            private double[] lineData;

            internal ArrayLine(double[] d) {
                lineData = Internal.MathUtil.CloneArray<double>(d);
            }

            internal override double getY(double x) {
                return lineData[(int)x];
            }
        }

        // The legend icon of a data set in this layer.
        private class TrendLegendIcon : Layer.LegendIconSource {
            internal TrendLegendIcon(DataSet d) : base(d) {
            }

            internal override void Render(DrawArea d, int x, int y) {
                GetLegend().DrawKey(d, x, y, Source.DataColor, Source.LineWidth, (Internal.DrawLayer)null, (TTFText)null,
                    unchecked((int)0xff000000));
            }
        }

        internal TrendLayer() {
            regressType = 1;
            regression = null;
            utilRegress = null;
            imageMapWidth = 5;
            DataCombineMethod = 0;
        }

        /**
         * <summary>
         *     <para>This method selects the regression type for a trend layer.</para>
         * </summary>
         *
         * <param name="regressionType">
         *     <para>The following values can be used as regression types:</para>
         *
         *     <list type="bullet">
         *         <item>
         *             <term><see cref="ChartDirector.Chart.LinearRegression" text="LinearRegression"
         *                 /></term>
         *
         *             <description>
         *                 <para>A linear regression (y = a + bx).</para>
         *             </description>
         *         </item>
         *
         *         <item>
         *             <term><see cref="ChartDirector.Chart.LogarithmicRegression"
         *                 text="LogarithmicRegression" /></term>
         *
         *             <description>
         *                 <para>A logarithmic regression.</para>
         *             </description>
         *         </item>
         *
         *         <item>
         *             <term><see cref="ChartDirector.Chart.ExponentialRegression"
         *                 text="ExponentialRegression" /></term>
         *
         *             <description>
         *                 <para>An exponential regression.</para>
         *             </description>
         *         </item>
         *
         *         <item>
         *             <term>2 &lt;= degree &lt;= 255</term>
         *
         *             <description>
         *                 <para>In general, for any degree from 2 to 255, it is a polynomial
         *                 regression.</para>
         *             </description>
         *         </item>
         *     </list>
         * </param>
         */
        public virtual void setRegressionType(int regressionType) {
            regressType = regressionType;
        }

        /**
         * <summary>
         *     <para>This method adds a confidence band to this trend layer.</para>
         * </summary>
         *
         * <param name="confidence">
         *     <para>The confidence percentage.</para>
         * </param>
         */
        public virtual void addConfidenceBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth, int lowerFillColor, int lowerEdgeColor, int lowerLineWidth) {
            bands.Add(new Band(true, confidence, upperFillColor, upperEdgeColor, upperLineWidth,
                lowerFillColor, lowerEdgeColor, lowerLineWidth));
        }

        /**
         * <*hide*>
         */
        public virtual void addConfidenceBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth, int lowerFillColor, int lowerEdgeColor) {
            addConfidenceBand(confidence, upperFillColor, upperEdgeColor, upperLineWidth, lowerFillColor,
                lowerEdgeColor, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addConfidenceBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth, int lowerFillColor) {
            addConfidenceBand(confidence, upperFillColor, upperEdgeColor, upperLineWidth, lowerFillColor,
                -1, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addConfidenceBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth) {
            addConfidenceBand(confidence, upperFillColor, upperEdgeColor, upperLineWidth, -1, -1, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addConfidenceBand(double confidence, int upperFillColor, int upperEdgeColor) {
            addConfidenceBand(confidence, upperFillColor, upperEdgeColor, 1, -1, -1, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addConfidenceBand(double confidence, int upperFillColor) {
            addConfidenceBand(confidence, upperFillColor, unchecked((int)0xff000000), 1, -1, -1, -1);
        }

        /**
         * <summary>
         *     <para>This method adds a prediction band to this trend layer.</para>
         * </summary>
         *
         * <param name="confidence">
         *     <para>The confidence percentage.</para>
         * </param>
         */
        public virtual void addPredictionBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth, int lowerFillColor, int lowerEdgeColor, int lowerLineWidth) {
            bands.Add(new Band(false, confidence, upperFillColor, upperEdgeColor, upperLineWidth,
                lowerFillColor, lowerEdgeColor, lowerLineWidth));
        }

        /**
         * <*hide*>
         */
        public virtual void addPredictionBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth, int lowerFillColor, int lowerEdgeColor) {
            addPredictionBand(confidence, upperFillColor, upperEdgeColor, upperLineWidth, lowerFillColor,
                lowerEdgeColor, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addPredictionBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth, int lowerFillColor) {
            addPredictionBand(confidence, upperFillColor, upperEdgeColor, upperLineWidth, lowerFillColor,
                -1, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addPredictionBand(double confidence, int upperFillColor, int upperEdgeColor,
            int upperLineWidth) {
            addPredictionBand(confidence, upperFillColor, upperEdgeColor, upperLineWidth, -1, -1, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addPredictionBand(double confidence, int upperFillColor, int upperEdgeColor) {
            addPredictionBand(confidence, upperFillColor, upperEdgeColor, 1, -1, -1, -1);
        }

        /**
         * <*hide*>
         */
        public virtual void addPredictionBand(double confidence, int upperFillColor) {
            addPredictionBand(confidence, upperFillColor, unchecked((int)0xff000000), 1, -1, -1, -1);
        }

        /**
         * <summary>
         *     <para>This method returns the coefficients for a polynomial regression.</para>
         * </summary>
         *
         * <param name="i">
         *     <para>A number from 0 to the degree of polynomial of the plyonomial regression.</para>
         *
         *     <para>In general for i=0 to the degree of polynomial regression, the regression formula
         *     is:</para>
         *
         *     <para>f(x) = c0 + c1 * x + c2 * x^2 + ... + cn * x^n, where c0 = getCoefficient(0), c1 =
         *     getCoefficient(1), ..., cn = getCoefficient(n).</para>
         * </param>
         *
         * <return>
         *     <para>The coefficients of the regression.</para>
         */
        public virtual double getCoefficient(int i) {
            calcConstants();
            return utilRegress.GetCoefficient(i);
        }

        /**
         * <summary>
         *     <para>This method returns the slope of the line if it is a linear regression (y = a +
         *     bx).</para>
         * </summary>
         *
         * <return>
         *     <para>The slope of the linear regression.</para>
         */
        public virtual double getSlope() {
            return getCoefficient(1);
        }

        /**
         * <summary>
         *     <para>This method returns the intercept y-coordinate if it is a linear regression (y = a +
         *     bx).</para>
         * </summary>
         *
         * <return>
         *     <para>The intercept y-coordinate of the linear regression.</para>
         */
        public virtual double getIntercept() {
            return getCoefficient(0);
        }

        /**
         * <summary>
         *     <para>This method returns the correlation coefficient of the regression.</para>
         * </summary>
         *
         * <return>
         *     <para>The correlation coeefficient of the regression.</para>
         */
        public virtual double getCorrelation() {
            calcConstants();
            return utilRegress.Correlation();
        }

        /**
         * <summary>
         *     <para>This method returns the standard error of the regression.</para>
         * </summary>
         *
         * <return>
         *     <para>Standard error of the regression.</para>
         */
        public virtual double getStdError() {
            calcConstants();
            return utilRegress.StdError();
        }

        /**
         * <summary>
         *     <para>This method sets the image map layout for the trend layer, if an image map is
         *     necessary.</para>
         * </summary>
         *
         * <param name="width">
         *     <para>The width of the trend layer in the image map.</para>
         * </param>
         */
        public virtual void setImageMapWidth(int width) {
            imageMapWidth = System.Math.Max(0, width);
        }

        /**
         * <*hide*>
         */
        public virtual LineObj getLine() {
            return line;
        }

        //
        // Remap the line from the data to actual pixel coordinates.
        //
        internal override void layoutChart() {
            base.layoutChart();

            // Generate a regression curve based on the data set values.
            regression = createRegression();

            // Select a representative dataset to obtain the scale of the x and y axes.
            Axis xAxis = OwnerChart.xAxis();
            Axis yAxis = ResolveAxis(getDataSet(0).YAxis);
            double xMinValue = xAxis.IsLogScale() ? Internal.MathUtil.Sign(xAxis.getMaxValue()) : 0;
            double yMinValue = yAxis.IsLogScale() ? Internal.MathUtil.Sign(yAxis.getMaxValue()) : 0;

            regression.SetMeans(getExactXCoor(xMinValue), getExactYCoor(yMinValue, yAxis));

            // Iterate as many times as there are data sets.
            for (int j = 0; j < DataSets.Count; ++j) {
                DataSet dataSet = getDataSet(j);
                for (int i = 0; i < ((null == dataSet.Values) ? 0 : dataSet.Values.Length); ++i) {
                    // Remap the back-end points to pixel coordinates.
                    double xValue = getXValue(i);
                    double yValue = dataSet.Values[i];
                    if ((xValue != Chart.NoValue) && (yValue != Chart.NoValue)) {
                        regression.Add(getExactXCoor(xValue), getExactYCoor(yValue, dataSet.YAxis));
                    }
                }
            }

            // Get a regression line with the regression parameters.
            line.setCoefficient(PlotX, PlotY, regression);
        }

        internal override void paint() {
            if (PointCount <= 0) {
                return;
            }

            // Draw the regression band and then the regression line.
            DataSet d = getDataSet(0);
            Drawing.SetColorTableEntry(d.DataColor, -65529);
            Layer.LayerPainter painter = getPainter(DepthX, DepthY);

            // Shift the x and y coordinates by the depth of the layer.
            int clipOffsetX = PlotX + (SwapXY ? -DepthX : DepthX);
            int clipOffsetY = PlotY + (SwapXY ? DepthY : -DepthY);

            if (regression.DegreesOfFreedom() > 0) {
                // Draw the confidence/prediction bands.
                Axis a = ResolveAxis(getDataSet(0).YAxis);
                double yMinValue = getExactYCoor(a.IsLogScale() ? Internal.MathUtil.Sign(a.getMaxValue()) : 0, a);

                double[] upperBand = new double[PlotWidth];
                double[] lowerBand = new double[PlotWidth];
                for (int bandId = bands.Count - 1; bandId >= 0; --bandId) {
                    Band bandData = bands[bandId];
                    double zScore = Internal.MathUtil.StudentTQuantile((1.0 + bandData.confidence) / 2,
                        regression.DegreesOfFreedom());

                    // The upper and lower border is calculated with error = zScore * standard error. The
                    // border is composed of two curves shifted up and down by the error.
                    for (int xPixel = 0; xPixel < PlotWidth; ++xPixel) {
                        double x = regression.Predict(xPixel + PlotX);
                        double r = bandData.isConfidence
                            ? regression.ConfidenceError(xPixel + PlotX)
                            : regression.PredictionError(xPixel + PlotX);
                        if ((x == Chart.NoValue) || (r == Chart.NoValue)) {
                            upperBand[xPixel] = lowerBand[xPixel] = Chart.NoValue;
                        } else {
                            r *= zScore;
                            if (regressType == -1) {
                                double exp = System.Math.Exp(r);
                                upperBand[xPixel] = (x - yMinValue) * exp - clipOffsetY + yMinValue;
                                lowerBand[xPixel] = (x - yMinValue) / exp - clipOffsetY + yMinValue;
                            } else {
                                upperBand[xPixel] = x - r - clipOffsetY;
                                lowerBand[xPixel] = x + r - clipOffsetY;
                            }
                        }
                    }

                    ArrayLine upper = new ArrayLine(upperBand);
                    LineObj.DrawRegion(painter, upper, getLine(), bandData.upperFillColor, bandData.upperFillColor,
                        clipOffsetX, clipOffsetY, PlotWidth, PlotHeight);
                    LineObj.DrawLine(painter, upper, bandData.upperEdgeColor, bandData.upperLineWidth, clipOffsetX,
                        clipOffsetY, PlotWidth, PlotHeight);

                    ArrayLine lower = new ArrayLine(lowerBand);
                    LineObj.DrawRegion(painter, lower, getLine(), bandData.lowerFillColor, bandData.lowerFillColor,
                        clipOffsetX, clipOffsetY, PlotWidth, PlotHeight);
                    LineObj.DrawLine(painter, lower, bandData.lowerEdgeColor, bandData.lowerLineWidth, clipOffsetX,
                        clipOffsetY, PlotWidth, PlotHeight);
                }
            }

            if (useReducedPoints()) {
                // Draw the regression line as a straight line.
                ClipRect drawCoor = calcRegressionLine();
                if (drawCoor == null) {
                    return;
                }

                int startX = drawCoor.x1;
                int startY = drawCoor.y1;
                int endX = drawCoor.x2;
                int endY = drawCoor.y2;

                if ((DepthX == 0) && (DepthY == 0)) {
                    int[] clipRect = painter.SetClipRect(clipOffsetX, clipOffsetY, PlotWidth, PlotHeight);
                    painter.DrawLine(startX, startY, endX, endY, d.DataColor, d.LineWidth);
                    painter.RestoreClipRect(clipRect);
                    return;
                } else {
                    painter.DrawSurface(startX, startY, endX, endY, d.EdgeColor, d.DataColor);
                    return;
                }
            } else {
                LineObj.DrawLine(painter, line, d.DataColor, d.LineWidth, clipOffsetX, clipOffsetY, PlotWidth,
                    PlotHeight);
            }
        }

        //
        // Formats a custom fields for a legend key.
        //
        internal override void formatAttr(Internal.TemplateParser p, string attr, int dataSet, int dataItem, double v) {
            if (attr.Equals("slope")) {
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), getSlope()));
            } else if (attr.Equals("intercept")) {
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), getIntercept()));
            } else if (attr.Equals("corr")) {
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), getCorrelation()));
            } else if (attr.Equals("stderr")) {
                p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), getStdError()));
            } else {
                int coefficientId = Internal.ImageMapUtil.a(attr, "coeff");
                if (coefficientId >= 0) {
                    p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), getCoefficient(coefficientId)));
                } else {
                    base.formatAttr(p, attr, dataSet, dataItem, v);
                }
            }
        }

        //
        // Creates a legend key for a data set in this layer
        //
        internal override void addLegendKey(int dataSetId) {
            DataSet d = getDataSet(dataSetId);
            OwnerChart.getLegend().AddEntry(getLegendZ(dataSetId), new Layer.LegendKeyProvider(this, dataSetId),
                d.DataColor, d.LineWidth);
        }

        //
        // Adds a dummy legend icon so as to reserve the space for a data set in the legend
        //
        internal override void addDummyKey(int dataSetId) {
            DataSet d = getDataSet(dataSetId);
            OwnerChart.getLegend().AddEntry(int.MaxValue, (Internal.TextSource)null, d.DataColor, d.LineWidth,
                (Internal.DrawLayer)null);
        }

        //
        // Draws a legend icon for a data set in this layer
        //
        internal override int onGetIcon(int dataSetNo) {
            return OwnerChart.drawArea.AddRegisteredShape(new TrendLegendIcon(getDataSet(dataSetNo)));
        }

        override internal string getDefaultQueryString() {
            return "dataSetName={dataSetName}";
        }

        override internal bool isDependOnDataSet(string str) {
            return false;
        }

        //
        // Get the image map area for the layers in pixel coordinates.
        //
        internal override int[] getImageMap(int dataSet, int dataItem) {
            if ((imageMapWidth == 0) || (dataSet >= 0) || (dataItem != 0)) {
                return null;
            }

            if (useReducedPoints()) {
                ClipRect drawCoor = calcRegressionLine();
                if (drawCoor == null) {
                    return null;
                }

                int[] rc = Internal.ImageMapUtil.a(drawCoor.x1, drawCoor.y1, drawCoor.x2, drawCoor.y2,
                    imageMapWidth * 2);
                return !SwapXY ? rc : Internal.ImageMapUtil.b(rc);
            }

            // Calculate the line points.
            double[] newX = new double[PlotWidth];
            double[] newY = new double[PlotWidth];
            int yLow = PlotY;
            int yHigh = yLow + PlotHeight - 1;
            for (int xValue0 = 0; xValue0 < PlotWidth; ++xValue0) {
                newX[xValue0] = xValue0;
                newY[xValue0] = Internal.MathUtil.Clamp(yLow, regression.Predict(xValue0 + PlotX), yHigh);
            }

            // Simplify the line.
            Internal.ImageMapUtil.a(newX, newY, 0, PlotWidth - 1, System.Math.Max(2, imageMapWidth * 0.75));

            // Get the new number of points after simplification.
            int len = Internal.ImageMapUtil.a(newX, newY, 0, PlotWidth - 1);

            // Create a zone around each point.
            int[] imageMap = new int[len * 4];
            int imageMapIndex = 0;
            double a = newX[1] - newX[0];
            double b = newY[1] - newY[0];
            double c = System.Math.Sqrt(a * a + b * b);
            a /= c;
            b /= c;
            double lastDx = -a;
            double lastDy = b;
            for (int j = 0; j < len; ++j) {
                // Compute the normal direction as the average of the normals of the two lines adjacent to
                // the point. If this is the first or last point, it is the normal of the line joining the
                // point and its adjacent point.
                double nx = lastDy - b;
                double ny = a - lastDx;
                c = System.Math.Sqrt(nx * nx + ny * ny);
                nx /= c;
                ny /= c;

                // Create a new zone around the point along the normal.
                imageMap[imageMapIndex++] = (int)System.Math.Ceiling(PlotX + newX[j] + nx * imageMapWidth);
                imageMap[imageMapIndex++] = (int)System.Math.Ceiling(newY[j] + ny * imageMapWidth);
                imageMap[imageMap.Length - imageMapIndex] = (int)System.Math.Ceiling(PlotX + newX[j] -
                    nx * imageMapWidth);
                imageMap[imageMap.Length - imageMapIndex + 1] = (int)System.Math.Ceiling(newY[j] -
                    ny * imageMapWidth);

                // Compute the direction of the next line segment for the next iteration.
                lastDx = -a;
                lastDy = -b;

                if (j + 2 < len) {
                    a = newX[j + 2] - newX[j + 1];
                    b = newY[j + 2] - newY[j + 1];
                    c = System.Math.Sqrt(a * a + b * b);
                    a /= c;
                    b /= c;
                } else {
                    // At the second last point, we simply use the negative of the last direction plus
                    // horizontal to be the normal of the last segment.
                    a = -lastDx;
                    b = lastDy;
                }
            }

            return !SwapXY ? imageMap : Internal.ImageMapUtil.b(imageMap);
        }

        // Calculate the start and ending coordinate to draw the regression line based on existing
        // regression.
        private ClipRect calcRegressionLine() {
            double m = regression.GetCoefficient(1);
            double ic = regression.GetCoefficient(0);

            int x1;
            int y1;
            int y2;
            if (m != Chart.NoValue) {
                // We can compute the reduced end points using the slope and intercept.

                // The y coordinate at the left side of the plot area
                y1 = (int)Internal.MathUtil.Round(PlotX * m + ic);

                // The y coordinate at the right side of the plot area
                y2 = (int)Internal.MathUtil.Round((PlotX + PlotWidth) * m + ic);

                if ((y1 < PlotY) && (y2 < PlotY)) {
                    return null; // Entirely above the top side.
                }
                if ((y1 >= PlotY + PlotHeight) && (y2 >= PlotY + PlotHeight)) {
                    return null; // Entirely below the bottom side.
                }

                // The start pixel and the end pixel, initially to be set to be at the left and right side
                // of the plot area.
                int xStart = PlotX;
                int xEnd = PlotX + PlotWidth;

                if (y1 < PlotY) {
                    // The line is above the top side. Clip it so that it just touches the top side.
                    y1 = PlotY;
                    xStart = (int)Internal.MathUtil.Round((y1 - ic) / m);
                }

                if (y1 > PlotY + PlotHeight) {
                    // The line is below the bottom side. Clip it so that it just touches the bottom side.
                    y1 = PlotY + PlotHeight;
                    xStart = (int)Internal.MathUtil.Round((y1 - ic) / m);
                }

                if (y2 < PlotY) {
                    // The line is above the top side. Clip it so that it just touches the top side.
                    y2 = PlotY;
                    xEnd = (int)Internal.MathUtil.Round((y2 - ic) / m);
                }

                if (y2 > PlotY + PlotHeight) {
                    // The line is below the bottom side. Clip it so that it just touches the bottom side.
                    y2 = PlotY + PlotHeight;
                    xEnd = (int)Internal.MathUtil.Round((y2 - ic) / m);
                }

                return new ClipRect(xStart, y1, xEnd, y2);
            } else {
                if ((ic < PlotX) || (ic >= PlotX + PlotWidth)) {
                    return null;
                }
                // The x coordinate to be drawn.
                x1 = (int)Internal.MathUtil.Round(ic);
                return new ClipRect(x1, PlotY, x1, PlotY + PlotHeight);
            }
        }

        // Check if the regression is drawn as a straight line.
        private bool useReducedPoints() {
            return regressType == 1 || regressType == 0;
        }

        //
        // Calculate the various constants of the regression.
        //

        private void calcConstants() {
            if (utilRegress == null) {
                utilRegress = createRegression();

                // Iterate as many times as there are data sets.
                if (DataSets.Count > 0) {
                    // Get the x-axis and y-axis scales.
                    bool isXLog = OwnerChart.xAxis().IsLogScale();
                    bool isYLog = ResolveAxis(getDataSet(0).YAxis).IsLogScale();

                    for (int j = 0; j < DataSets.Count; ++j) {
                        DataSet dataSet = getDataSet(j);
                        for (int i = 0; i < ((null == dataSet.Values) ? 0 : dataSet.Values.Length); ++i) {
                            double xValue = getXValue(i);
                            double yValue = dataSet.Values[i];
                            if ((xValue != Chart.NoValue) && (yValue != Chart.NoValue)) {
                                utilRegress.Add(isXLog ? System.Math.Log(System.Math.Abs(xValue)) : xValue,
                                    isYLog ? System.Math.Log(System.Math.Abs(yValue)) : yValue
                                );
                            }
                        }
                    }
                }
            }
        }

        //
        // Create the regression types.
        //
        private Internal.IRegression createRegression() {
            switch (regressType) {
                case 0:
                return new Internal.LinearRegression();
                case -2:
                return new Internal.LogRegression();
                case -1:
                return new Internal.ExponentialRegression();
            }
            return (regressType > 1) && (regressType < 256) ? new Internal.PolynomialRegression(regressType) :
                (Internal.IRegression)new Internal.RegressionBase();
        }
    }
}
