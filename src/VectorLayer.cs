namespace ChartDirector {
    /// <p>A vector layer adds vector arrows to an <*link ChartDirector.XYChart*>XY chart</*link>.</p>
    public class VectorLayer : Layer {

        // The vector lengths and directions in degrees. Directions are clockwise
        // from north.
        private double[] directions;
        private double[] lengths;

        // Determines how the lengths are measured.
        private int lengthScale;

        // Offset from the start and end of the arrow to exclude from vector drawing.
        private double startMargin;
        private double endMargin;

        // Position, direction and length of the vector being drawn.
        private int xCoor;
        private int yCoor;
        private double direction;
        private double length;

        // Alignment of position vs. actual drawing
        private int arrowAlignment = 2;

        // Arrow head size and shape.
        internal Internal.ArcLayout arrowHead = new Internal.ArcLayout();

        // The legend icon of a data set in this layer.
        private class VectorLegendIcon : Layer.LegendIconSource {
            internal VectorLegendIcon(DataSet d) : base(d) {
            }

            internal override void Render(DrawArea d, int x, int y) {
                VectorLayer layer = (VectorLayer)Source.OwnerLayer;
                GetLegend().DrawKey(d, x, y, Source.DataColor, 0, layer.arrowHead.CreateLayer(Source.LineWidth, Source.DataColor,
                    Source.EdgeColor, Source.DataColor, Source.EdgeColor), (TTFText)null, unchecked((int)0xff000000));
            }
        }

        /**
         * <summary>
         *     <para>Sets the vector lengths and directions.</para>
         * </summary>
         *
         * <param name="lengths">
         *     <para>The vector lengths.</para>
         * </param>
         *
         * <param name="directions">
         *     <para>The vector directions (in degrees, clockwise from north).</para>
         * </param>
         *
         * <param name="lengthScale">
         *     <para>Determines how the lengths are measured. With 0, the lengths are in pixels. With 1,
         *     the lengths are in x-axis units. With 2, the lengths are in y-axis units. With 3, the
         *     lengths and directions are the x and y values of the end points of the vectors.</para>
         * </param>
         */
        public virtual void setVector(double[] lengths, double[] directions, int lengthScale) {
            this.directions = Internal.MathUtil.CloneArray<double>(directions);
            this.lengths = Internal.MathUtil.CloneArray<double>(lengths);
            this.lengthScale = lengthScale;
        }

        /**
         * <*hide*>
         */
        public virtual void setVector(double[] lengths, double[] directions) {
            setVector(lengths, directions, 0);
        }

        /**
         * <summary>
         *     <para>Sets the shape of the arrow head with a polygon. The polygon must be contained
         *     within a square box, such that the center of the square box is at (0, 0), and each edge of
         *     the box has a length 1. The top left corner will thus be at (-0.5, -0.5) while the bottom
         *     right corner will be at (0.5, 0.5).</para>
         * </summary>
         *
         * <param name="polygon">
         *     <para>An array of integers of the form {x1, y1, x2, y2 ... xn, yn} where (xi, yi)
         *     determine the coordinates of the points of the arrow head.</para>
         * </param>
         */
        public virtual void setArrowHead(int[] polygon) {
            arrowHead.SetUserShape(polygon);
        }

        /**
         * <*hide*>
         */
        public virtual void setArrowHead2(int[] polygon) {
            setArrowHead(polygon);
        }

        /**
         * <summary>
         *     <para>Sets the width and height of the current arrow head shape, with the center of the
         *     arrow head always stays at (0, 0) regardless of the size of the arrow head.</para>
         * </summary>
         *
         * <param name="width">
         *     <para>The width of the arrow head.</para>
         * </param>
         *
         * <param name="height">
         *     <para>The height of the arrow head.</para>
         * </param>
         */
        public virtual void setArrowHead(int width, int height) {
            arrowHead.SetBaseSize(width, height);
        }

        /**
         * <*hide*>
         */
        public virtual void setArrowHead(int size) {
            setArrowHead(size, 0);
        }

        /**
         * <summary>
         *     <para>Set the arrow stem with a polygon. The polygon must be contained within a square
         *     box, such that the center of the square box is at (0, 0), and each edge of the box has a
         *     length 1. The top left corner will thus be at (-0.5, -0.5) while the bottom right corner
         *     will be at (0.5, 0.5).</para>
         * </summary>
         *
         * <param name="polygon">
         *     <para>An array of the form {x1, y1, x2, y2 ... xn, yn}, where (x1, y1) to (xn, yn) are
         *     the points of the polygon forming the arrow stem.</para>
         * </param>
         */
        public virtual void setArrowStem(int[] polygon) {
            arrowHead.SetUserAlternate(polygon);
        }

        /**
         * <summary>
         *     <para>Determines how the arrow for each vector is aligned to the data point. It can be
         *     aligned so that the center/base/head point is at the data point.</para>
         * </summary>
         *
         * <param name="alignment">
         *     <para>The alignment. A value of 5 aligns the mid-point of the arrow to the data point, a
         *     value of 8 aligns the head of the arrow to the data point, and other values align the
         *     base of the arrow to the data point.</para>
         * </param>
         */
        public virtual void setArrowAlignment(int alignment) {
            arrowAlignment = alignment;
        }

        /**
         * <summary>
         *     <para>Sets the offset from the data point to draw the start and end of the vector
         *     arrow.</para>
         * </summary>
         *
         * <param name="startMargin">
         *     <para>Number of pixels to exclude at the start of the vector arrow.</para>
         * </param>
         *
         * <param name="endMargin">
         *     <para>Number of pixels to exclude at the end of the vector arrow.</para>
         * </param>
         */
        public virtual void setVectorMargin(double startMargin, double endMargin) {
            this.startMargin = startMargin;
            this.endMargin = (endMargin == Chart.NoValue) ? startMargin : endMargin;
        }

        /**
         * <*hide*>
         */
        public virtual void setVectorMargin(double length) {
            setVectorMargin(length, Chart.NoValue);
        }

        /**
         * <summary>
         *     <para>Sets the icon size in the legend box.</para>
         * </summary>
         *
         * <param name="width">
         *     <para>The width of the icon in the legend box.</para>
         * </param>
         *
         * <param name="height">
         *     <para>The height of the icon in the legend box.</para>
         * </param>
         */
        public virtual void setIconSize(int height, int width) {
            arrowHead.SetSize(height, width);
        }

        /**
         * <*hide*>
         */
        public virtual void setIconSize(int size) {
            setIconSize(size, 0);
        }

        override internal double getReducedX(Layer.Reducer f) {
            double x = base.getReducedX(f);
            return (3 == lengthScale) ? f.Accumulate(lengths, x) : x;
        }

        override internal double getReducedY(Axis a, Layer.Reducer f) {
            double y = base.getReducedY(a, f);
            if (3 == lengthScale) {
                DataSet d = getDataSet(0);
                if ((null != d) && (ResolveAxis(d.YAxis) == ResolveAxis(a))) {
                    y = f.Accumulate(directions, y);
                }
            }
            return y;
        }

        //
        // Overrides Layer::layoutLegend.
        //
        override internal void layoutLegend() {
            // Determine the color first.
            for (int i = 0; i < DataSets.Count; ++i) {
                DataSet d = getDataSet(i);
                if (d.DataColor == -1) {
                    d.DataColor = OwnerChart.autoColor();
                }
                if (d.EdgeColor == -1) {
                    d.EdgeColor = d.DataColor;
                }
            }

            // Add the key for each data set.
            base.layoutLegend();
        }

        //
        // Creates a legend key for a data set in this layer
        //
        override internal void addLegendKey(int dataSetId) {
            DataSet d = getDataSet(dataSetId);
            OwnerChart.getLegend().AddEntry(getLegendZ(dataSetId), new Layer.LegendKeyProvider(this, dataSetId),
                d.DataColor, 0, arrowHead.CreateLayer(d.LineWidth, d.DataColor, d.EdgeColor, d.DataColor,
                d.EdgeColor));
        }

        //
        // Adds a dummy legend icon so as to reserve the space for a data set in the legend
        //
        override internal void addDummyKey(int dataSetId) {
            DataSet d = getDataSet(dataSetId);
            OwnerChart.getLegend().AddEntry(int.MaxValue, (Internal.TextSource)null, d.DataColor, 0,
                arrowHead.CreateLayer(d.LineWidth, d.DataColor, d.EdgeColor, d.DataColor, d.EdgeColor));
        }

        //
        // Draws a legend icon for a data set in this layer.
        //
        override internal int onGetIcon(int dataSetNo) {
            return OwnerChart.drawArea.AddRegisteredShape(new VectorLegendIcon(getDataSet(dataSetNo)));
        }

        //
        // Formats a custom fields for a legend key.
        //
        override internal void formatAttr(Internal.TemplateParser p, string attr, int dataSet, int dataItem, double v) {
            if (dataItem >= 0) {
                if (attr.Equals("dir")) {
                    p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), dir(dataItem)));
                    return;
                } else if (attr.Equals("len")) {
                    p.ReplaceCurrentTag(Formatter.Format(p.GetValue(), len(dataItem)));
                    return;
                }
            }
            base.formatAttr(p, attr, dataSet, dataItem, v);
        }

        override internal string getDefaultQueryString() {
            return "x={x}&xLabel={xLabel}&dataSetName={dataSetName}&value={value}&dir={dir}&len={len}";
        }

        override internal string getDefaultDataLabel() {
            return (3 == lengthScale) ? "({x},{value})->({len},{dir})" : "({len},{dir|0})";
        }

        //
        // Draws the layer.
        //
        override internal void paint() {
            // Draw the vector arrows.
            for (int d = 0; d < DataSets.Count; ++d) {
                DataSet dataSet = getDataSet(d);
                Drawing.SetColorTableEntry(dataSet.DataColor, -65529);
                for (int i = 0; i < Internal.MathUtil.ArrayLength((System.Array)dataSet.Values); ++i) {
                    if (prepareDrawVector(dataSet, i)) {
                        arrowHead.DrawShape(Drawing, xCoor, yCoor, direction, length, dataSet.LineWidth,
                            dataSet.DataColor, dataSet.EdgeColor, dataSet.DataColor, dataSet.EdgeColor);
                    }
                }
            }

            // Draw data labels.
            drawVectorLabels();
        }

        //
        // Draw data labels.
        //
        private void drawVectorLabels() {
            for (int d = 0; d < DataSets.Count; ++d) {
                DataSet dataSet = getDataSet(d);
                Drawing.SetColorTableEntry(dataSet.DataColor, -65529);
                for (int i = 0; i < Internal.MathUtil.ArrayLength((System.Array)dataSet.Values); ++i) {
                    TextBoxImpl text = getDataLabelStyle(d, i);
                    if ((text != null) && prepareDrawVector(dataSet, i)) {
                        double scaledDir = Internal.MathUtil.Mod(direction, 360.0);
                        int alignment = ((scaledDir >= 270) || (scaledDir <= 90)) ? 8 : 2;

                        int labelX = xCoor;
                        int labelY = yCoor;
                        if (3 == lengthScale) {
                            // Centers each label on the middle of the vector.
                            double angle = Internal.MathUtil.toRadians(direction);
                            labelX += (int)Internal.MathUtil.Round(System.Math.Sin(angle) * length / 2);
                            labelY -= (int)Internal.MathUtil.Round(System.Math.Cos(angle) * length / 2);

                            alignment = text.Alignment;
                            if (alignment != 5) {
                                bool mirror = (alignment == 8) || Internal.ImageMapUtil.IsRightAligned(alignment);

                                scaledDir = scaledDir % 180;

                                if ((scaledDir <= 30) || (scaledDir >= 150)) {
                                    alignment = 4;
                                } else if (scaledDir <= 85) {
                                    alignment = 7;
                                } else if (scaledDir < 90) {
                                    alignment = 8;
                                } else if (scaledDir < 95) {
                                    alignment = 2;
                                } else {
                                    alignment = 1;
                                }
                                if (mirror) {
                                    alignment = Internal.ImageMapUtil.a(alignment);
                                }
                            }
                        }

                        drawTextLabel(d, i, dataSet.Values[i], text, labelX, labelY, alignment);
                    }
                }
            }
        }

        //
        // Get the image map area for the layers in pixel coordinates.
        //
        override internal int[] getImageMap(int dataSet, int dataItem) {
            DataSet d = getDataSet(dataSet);
            return prepareDrawVector(d, dataItem) ? arrowHead.ComputeCornerPoints(xCoor, yCoor, length, direction,
                LineWidth) : null;
        }

        //
        // Gets the direction of a vector.
        //
        private double dir(int i) {
            if ((3 == lengthScale) && Internal.MathUtil.isEmpty((System.Array)directions))
                return Internal.MathUtil.get<double>(getDataSet(0).Values, i + 1, Chart.NoValue);

            return Internal.MathUtil.get<double>(directions, i, Chart.NoValue);
        }

        //
        // Gets the length of a vector.
        //
        private double len(int i) {
            if ((3 == lengthScale) && Internal.MathUtil.isEmpty((System.Array)lengths))
                return getXValue(i + 1);

            return Internal.MathUtil.get<double>(lengths, i, Chart.NoValue);
        }

        //
        // Prepare to draw the vector arrow of a data point. Returns false if the item cannot be
        // drawn.
        //
        private bool prepareDrawVector(DataSet d, int i) {
            // Get the value of the data set.
            double yValue = d.Values[i];
            double xValue = getXValue(i);

            // Get the direction and length. The direction will be in degrees, and clockwise
            // rotated from north.
            direction = dir(i);
            length = len(i);

            if ((xValue == Chart.NoValue) || (yValue == Chart.NoValue) || (direction == Chart.NoValue) ||
                (length == Chart.NoValue)) {
                return false;
            }

            // Get the pixel position.
            yCoor = getYCoor(yValue, d.YAxis);
            xCoor = getXCoor(xValue);

            if (3 == lengthScale) {
                // Calculate the pixel length and direction from the end point.
                double dx = getXCoor(length) - xCoor;
                double dy = yCoor - getYCoor(direction, d.YAxis);
                length = System.Math.Sqrt(dx * dx + dy * dy);
                direction = SwapXY ? Internal.MathUtil.DirectionAngle(-dy, -dx) : Internal.MathUtil.DirectionAngle(dx, dy);
            } else if (length < 0) {
                // If the length is a negative value, the direction is reversed and the absolute value
                // is used as the length.
                direction = (180 + direction) % 360;
            }

            // Determine the length
            int dataLengthScale = lengthScale;
            if (dataLengthScale == 1) {
                length = getExactXCoor(xValue + length) - getExactXCoor(xValue);
            } else if (dataLengthScale == 2) {
                length = getExactYCoor(yValue + length, d.YAxis) - getExactYCoor(yValue, d.YAxis);
            }

            length = System.Math.Abs(length);

            if (SwapXY) {
                Internal.MathUtil.Swap<int>(ref xCoor, ref yCoor);
            }

            // The start point may be shifted due to margins and alignment.
            double shift = startMargin;
            if (arrowAlignment == 8) {
                shift -= length;
            } else if (arrowAlignment == 5) {
                shift -= length / 2;
            }

            if (shift != 0) {
                double radian = Internal.MathUtil.toRadians(direction);
                xCoor += (int)Internal.MathUtil.Round(System.Math.Sin(radian) * shift);
                yCoor -= (int)Internal.MathUtil.Round(System.Math.Cos(radian) * shift);
            }

            // The length may be reduced due to margins.
            length -= startMargin + endMargin;
            return length > 0;
        }
    }
}
