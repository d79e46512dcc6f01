using System;
using System.Collections.Generic;
namespace ChartDirector.Internal {
	//! @cond undocumented
	
	internal class ContourTracer : SegmentChainer {
		private double[] raster;
		private int rasterWidth;
		//
		// The size of the square blocks the raster is divided into.
		//
		private const int BlockSize = 16;
		private double[] blockMax;    // the maximum defined value in each block
		private double[] blockMin;    // the minimum defined value in each block
		//
		// The current occupied regions that are already used for text labels.
		//
		private System.Collections.Generic.List<ContourLabel> labels = new System.Collections.Generic.List<ContourLabel>();
		//
		// Internal class representing a polyline.
		//
		private class Polyline {
			private double[] xs;    // the points in the polyline are (xs[0], ys[0]), (xs[1], ys[1]), ..., (xs[n - 1], ys[n - 1])
			private double[] ys;    // the points in the polyline are (xs[0], ys[0]), (xs[1], ys[1]), ..., (xs[n - 1], ys[n - 1])
			private int pointCount;    // the number of points (must be >= 2)
			//
			// Constructor.
			//
			// @param x   the x-coordinates of the points in the polyline.
			// @param y   the y-coordinates of the points in the polyline.
			// @param n   the number of points.
			//
			internal Polyline(double[] x, double[] y, int n) {
				xs = x;
				ys = y;
				pointCount = n;
			}
			//
			// Calculate the location of the point on the polyline with the given distance from a known location.
			//
			// @param start   the known location. 
			// @param dist    the distance from the known location.
			// @return        the position of the point, or a negative value if the polyline ends first.
			//
			internal double AdvanceByLength(double start, double dist) {
				if (dist == 0.0) {
					return start;
				}
				//
				// The portion of the polyline located between pt0 and pt1 is a straight line. Use a straight line
				// formula to compute the point on that line with the given distance from pt0.
				//
				int index = (int)start;
				if (index >= pointCount - 1 || index < 0) {
					return -dist;
				}
				// Check if the point is between pt0 and pt1
				double segLength = SegmentLength(index);
				double remaining = segLength * (index + 1 - start);
				if (remaining >= dist) {
					return start = index + 1 - (remaining - dist) / segLength;
				}
				//
				// Walk along the points until reaching the line segment containing pt.
				//
				dist -= remaining;
				while ((dist > 0.0) && ((index = index + 1) < pointCount - 1)) {
					segLength = SegmentLength(index);
					if (segLength >= dist) {
						return start = index + dist / segLength;
					} else {
						dist -= segLength;
					}
				}
				return -dist;
			}
			//
			// Check if a circle intersects with the polyline or not.
			//
			// @param start   the starting point to search.
			// @param radius  the radius of the circle.
			// @return        the first polyline position where there is an intersection. -1 if there is no intersection.
			//
			internal double FindCircleIntersection(double start, double radius) {
				//
				// Current point data
				//
				double cx = XAt(start);
				double cy = YAt(start);
				double r2 = radius * radius;
				//
				// Walk along the polyline, starting from start
				//
				for (int i = (int)start + 1; i < pointCount; i++) {
					if ((MathUtil.LengthSquared(cx - xs[i], cy - ys[i]) >= r2)) {
						//
						// This point is outside the circle.
						//
						double pos = -1;
						if (i == (int)start + 1) {
							//
							// This beginning line segment of the polyline intersects with the
							// circle.
							//
							pos = Math.Min(i, start + radius / MathUtil.VectorLength(xs[i - 1] - xs[i], ys[i - 1] - ys[i]));
						} else {
							//
							// The point is outside the circle. Need to find the intersection
							// point between this line segment and the circle.
							//
							// We parameterize the segment using t in [0, 1] and solve a quadratic
							// equation for the values of t where the segment meets the circle.
							//
							double px0 = xs[i - 1] - cx;
							double py0 = ys[i - 1] - cy;
							double px1 = xs[i] - cx;
							double py1 = ys[i] - cy;
							double qa = MathUtil.LengthSquared(px1 - px0, py1 - py0);
							double qb = 2 * (px0 * (px1 - px0) + py0 * (py1 - py0));
							double qc = MathUtil.LengthSquared(px0, py0) - r2;
							double disc = qb * qb - 4 * qa * qc;
							disc = Math.Sqrt(Math.Max(0, disc));
							double t1 = (-qb + disc) / (2 * qa);
							double t2 = (-qb - disc) / (2 * qa);
							pos = i - 1 + ((t1 < 0) || (t2 < 0) ? Math.Max(t1, t2) : Math.Min(t1, t2));
						}
						return pos;
					}
				}
				return -1;
			}
			//
			// Check if any part of the polyline is within a straight line segment between start and end.
			//
			// @param start   the starting point to search.
			// @param end     the ending point to search.
			// @param width   the width of the straight line.
			//
			internal bool IsWithinBand(double start, double end, double width) {
				//
				// Values of the starting and ending points
				//
				double x0 = XAt(start);
				double y0 = YAt(start);
				double dx = XAt(end);
				double dy = YAt(end);
				dx -= x0;
				dy -= y0;
				//
				// The squared length of the straight line. The width is scaled by it so that it can
				// be compared directly with cross products.
				//
				double len2 = dx * dx + dy * dy;
				width = width * width * len2;
				//
				// Check every polyline point between the starting and ending points.
				//
				int first = (int)start + 1;
				for (int last = (int)Math.Ceiling(end), i = first; i < last; i++) {
					double px = xs[i] - x0;
					double py = ys[i] - y0;
					//
					// If the (px, py) is not within distance 'width' of the line formed by (0, 0)
					// and (dx, dy), then there is a discrepency.
					//
					double cross = Math.Abs(dx * py - dy * px);
					if ((cross * cross > width)) {
						return false;
					}
					//
					// If the closest point is outside the line segment, then there is a
					// discrepency.
					//
					double dot = dx * (xs[i] - x0) + dy * (ys[i] - y0);
					if ((dot <= 0) || (dot > len2)) {
						return false;
					}
				}
				return true;
			}
			//
			// The x-coordinate of the point at the given fractional position on the polyline.
			//
			internal double XAt(double pos) {
				int index = (int)pos;
				return ((xs[index + 1] - xs[index]) * (pos - index) + xs[index]);
			}
			internal double YAt(double pos) {
				int index = (int)pos;
				return ((ys[index + 1] - ys[index]) * (pos - index) + ys[index]);
			}
			private double SegmentLength(int index) {
				return (MathUtil.VectorLength((xs[index + 1] - xs[index]), (ys[index + 1] - ys[index])));
			}
			//
			// Calculate the distance of the polyline between the start and end points.
			//
			// @param start   the start of the arc length.
			// @param end     the end of the arc length.
			//
			internal double LengthBetween(double start, double end) {
				int first = (int)Math.Ceiling(start);
				int last = (int)Math.Floor(end);
				if (first > last) {
					return SegmentLength(last) * (end - start);
				}
				// Start with remaining portion of line
				double length = 0;
				if (first != start) {
					length += SegmentLength(first - 1) * (first - start);
				}
				// Add complete segments
				for (int i = first; i < last; ++i) {
					length += SegmentLength(i);
				}
				// Add remaining portion of line
				if (last != end) {
					length += SegmentLength(last) * (end - last);
				}
				return length;
			}
		}
		//
		// Internal class to represent a rendered text label.
		//
		private class ContourLabel {
			private double[] corners;
			internal double ArcPosition;       // the starting and ending point of the the polyline
			internal double EndPosition;        // the starting and ending point of the the polyline
			internal int CellX;     // the coordinates of the text
			internal int CellY;     // the coordinates of the text
			internal double Angle;   // the rotation angle of the text
			private double minX, maxX, minY, maxY;  // bounding rectangle of the text
			//
			// Constructor
			//
			// @param startP  the starting point of the line.
			// @param endP    the ending point of the line.
			// @param x       the x-coordinates of the text.
			// @param y       the y-coordinates of the text.
			// @param width   the width of the text.
			// @param height  the height of the text.
			// @param angle   the rotation angle of the text.
			//
			internal ContourLabel(double startP, double endP, int x, int y, int width, int height, double angle) {
				ArcPosition = startP;
				EndPosition = endP;
				CellX = x;
				CellY = y;
				Angle = angle;
				//
				// The corner coordinates of the text (without considering any rotations)
				//
				double sinA = MathUtil.SinDeg(-angle);
				double cosA = MathUtil.CosDeg(-angle);
				double halfW = width / 2d;
				double halfH = height / 2d;
				double wc = (halfW) * cosA;
				double hs = (halfH) * sinA;
				double ws = (halfW) * sinA;
				double hc = (halfH) * cosA;
				//
				// Apply the rotation to the text
				//
				corners = new double[8];
				corners[0] = x + wc + hs;
				corners[1] = y - ws + hc;
				corners[2] = x - wc + hs;
				corners[3] = y + ws + hc;
				corners[4] = x - wc - hs;
				corners[5] = y + ws - hc;
				corners[6] = x + wc - hs;
				corners[7] = y - ws - hc;
				//
				// Compute the bounding rectangle
				//
				minX = maxX = corners[0];
				minY = maxY = corners[1];
				for (int k = 2; k < corners.Length; k += 2) {
					minX = Math.Min(minX, corners[k]);
					maxX = Math.Max(maxX, corners[k]);
					minY = Math.Min(minY, corners[k + 1]);
					maxY = Math.Max(maxY, corners[k + 1]);
				}
			}
			//
			// Check if the text label is entirely inside a clip rectangle.
			//
			// @param clipX         the left edge of the clip rectangle.
			// @param clipY         the top edge of the clip rectangle.
			// @param clipXMax      the right edge of the clip rectangle.
			// @param clipYMax      the bottom edge of the clip rectangle.
			//
			internal bool IsInside(int clipX, int clipY, int clipXMax, int clipYMax) {
				return ((minX >= clipX) && (minY >= clipY) && (maxX <= clipXMax) && (maxY <= clipYMax));
			}
			//
			// Check if this text label overlaps with another text label. This uses the Separating
			// Axis Theorem to determine if the two rectangles are separated or not.
			//
			// @param other   the other text label to check with.
			// @return        true if they overlap, false otherwise.
			//
			internal bool Overlaps(ContourLabel other) {
				// Bounding rect does not overlap
				if ((other.minX > maxX) || (other.maxX < minX) || (other.minY > maxY) || (other.maxY < minY)) {
					return false;
				}
				//
				// The other way of overlapping intervals test is not sufficent. SAT requires 2 tests.
				//
				return SeparatingAxisOverlap(corners, other.corners, true);
			}
			//
			// Separating Axis Theorem (SAT) overlap test for 2D convex objects (which rectangles are).
			//
			private bool SeparatingAxisOverlap(double[] shapeA, double[] shapeB, bool isRectangle) {
				double[][] shapes = { shapeA, shapeB };
				foreach (double[] pts in shapes) {
					//
					// For a rectangle, only half of the edges need to be tested
					//
					int limit = isRectangle ? pts.Length / 2 : pts.Length;
					//
					// Test the separating axis of the edges
					//
					for (int k = 0; k < limit; k += 2) { 
						//
						// Get the normal (nx, ny) of the edge. We only care about the direction, not
						// the normalized length, so we do not divide by the actual length.
						//
						int next = (k + 2) % pts.Length;
						double x0 = pts[k];
						double y0 = pts[k + 1];
						double x1 = pts[next];
						double nx = pts[next + 1] - y0;
						double ny = x0 - x1;
						//
						// Get the intervals formed by projecting points on the separating axis
						//
						double minA = 1.7E308;
						double maxA = -1.7E308;
						//
						// Compare with the A points.
						//
						for (int p = 0; p < shapeA.Length; p += 2) {
							//
							// Project point (px, py) onto (nx, ny). This is the scalar length of
							// (px, py) onto the normal (nx, ny).
							//
							double proj = nx * shapeA[p] + ny * shapeA[p + 1];
							//
							// Update the bounds
							//
							if (proj < minA) {
								minA = proj;
							}
							if (proj > maxA) {
								maxA = proj;
							}
						}
						//
						// Compare with the B points.
						//
						double minB = 1.7E308;
						double maxB = -1.7E308;
						for (int p = 0; p < shapeB.Length; p += 2) {
							double proj = nx * shapeB[p] + ny * shapeB[p + 1];
							if (proj < minB) {
								minB = proj;
							}
							if (proj > maxB) {
								maxB = proj;
							}
						}
						//
						// If intervals do not overlap, they are separated.
						//
						if ((maxA < minB) || (maxB < minA)) {
							return false;
						}
					}
				}
				return true;
			}
			//
			// Draws the text label.
			//
			// @param d       the DrawArea to draw onto.
			// @param text    the text to draw.
			// @param textObj the TextBox object that generated the text.
			//
			internal void Draw(DrawArea d, string text, TextBox textObj) {
				d.text(text, textObj.getFont(), textObj.getFontIndex(), textObj.getFontHeight(), textObj.getFontWidth(), -Angle, false, CellX, CellY, textObj.getTextColor(), Chart.Center);
			}
		}
		//
		// Constructor
		//
		// @param data            the raster image holding the values.
		// @param width           the width of the raster image.
		//
		internal ContourTracer(double[] data, int width) {
			raster = data;
			rasterWidth = width;
			int rasterHeight = data.Length / width;
			int blocksX = (width + BlockSize - 1) / BlockSize;
			int blocksY = (rasterHeight + BlockSize - 1) / BlockSize;
			blockMax = new double[blocksX * blocksY];
			blockMin = new double[blocksX * blocksY];
			for (int by = 0; by < blocksY; by++) {
				int blockRow = by * blocksX;
				int yStart = by * BlockSize;
				int yEnd = Math.Min(rasterHeight, yStart + (BlockSize + 1));
				for (int bx = 0; bx < blocksX; bx++) {
					int xStart = bx * BlockSize;
					int xEnd = Math.Min(width, xStart + (BlockSize + 1));
					//
					// Calculate range.
					//
					double min = 1.7E300;
					double max = -1.7E300;
					for (int y = yStart; y < yEnd; y++) {
						int rowStart = y * width;
						int start = rowStart + xStart;
						for (int end = rowStart + xEnd, k = start; k < end; ++k) {
							double v = data[k];
							if (v != 1.7E308) {
								if (v < min) {
									min = v;
								}
								if (v > max) {
									max = v;
								}
							}
						}
					}
					blockMin[blockRow + bx] = min;
					blockMax[blockRow + bx] = max;
				}
			}
		}
		//
		// Traces the contour lines of the given value in all blocks whose value range contains it.
		//
		// @param value      the contour value.
		// @param condition  the condition used to resolve ambiguous cells.
		//
		internal void TraceContour(double value, double reserved, int condition) {
			Clear();
			//
			// Process each block separately.
			//
			int rasterHeight = raster.Length / rasterWidth;
			int blocksX = (rasterWidth + BlockSize - 1) / BlockSize;
			int blocksY = (rasterHeight + BlockSize - 1) / BlockSize;
			for (int by = 0; by < blocksY; by++) {
				int blockRow = by * blocksX;
				int yStart = by * BlockSize;
				int yEnd = Math.Min(rasterHeight, yStart + (BlockSize + 1));
				for (int bx = 0; bx < blocksX; bx++) {
					if ((blockMin[blockRow + bx] <= value) && (blockMax[blockRow + bx] >= value)) {
						int xStart = bx * BlockSize;
						int xEnd = Math.Min(rasterWidth, xStart + (BlockSize + 1));
						TraceBlock(xStart, yStart, xEnd, yEnd, value, condition);
					}
				}
			}
		}
		private void TraceBlock(int x0, int y0, int x1, int y1, double value, int condition) {
			//
			// Need to draw contouring.
			//
			int prevRow = y0 * rasterWidth;
			for (int y = y0 + 1; y < y1; ++y) {
				int row = y * rasterWidth;
				double c00 = raster[prevRow + x0];
				double c01 = raster[row + x0];
				for (int x = x0 + 1; x < x1; ++x) {
					double c10 = raster[prevRow + x];
					double c11 = raster[row + x];
					if ((c00 == 1.7E308) || (c01 == 1.7E308) || (c10 == 1.7E308) || (c11 == 1.7E308)) {
						//
						// No contouring in current cell.
						//
						c00 = c10;
						c01 = c11;
						continue;
					}
					int equalCount = 0;
					if (c10 == value) {
						++equalCount;
					}
					if (c11 == value) {
						++equalCount;
					}
					if (c00 == value) {
						++equalCount;
					}
					if (c01 == value) {
						++equalCount;
					}
					int aboveCount = 0;
					if (c10 > value) {
						++aboveCount;
					}
					if (c11 > value) {
						++aboveCount;
					}
					if (c00 > value) {
						++aboveCount;
					}
					if (c01 > value) {
						++aboveCount;
					}
					if (equalCount == 0) {
						if (aboveCount != 0 && aboveCount != 4) {
							//
							// 4 line contouring.
							//
							if (MathUtil.IsBetween(c00, value, c10)) {
								if (MathUtil.IsBetween(c10, value, c11)) {
									if (MathUtil.IsBetween(c11, value, c01)) {
										//
										// Draws upper-left, top, and right contours.
										//
										AddSegment(x, y - Interpolate(c11, value, c10), x - Interpolate(c10, value, c00), y - 1);
										AddSegment(x - 1, y - Interpolate(c01, value, c00), x - Interpolate(c11, value, c01), y);
									} else {
										//
										// Draws top and right contours.
										//
										AddSegment(x, y - Interpolate(c11, value, c10), x - Interpolate(c10, value, c00), y - 1);
									}
								} else if (MathUtil.IsBetween(c11, value, c01)) {
									//
									// Draws upper-left and right contours.
									//
									AddSegment(x - Interpolate(c11, value, c01), y, x - Interpolate(c10, value, c00), y - 1);
								} else {
									//
									// Draws bottom and right contours.
									//
									AddSegment(x - 1, y - Interpolate(c01, value, c00), x - Interpolate(c10, value, c00), y - 1);
								}
							} else if (MathUtil.IsBetween(c10, value, c11)) {
								if (MathUtil.IsBetween(c11, value, c01)) {
									//
									// Draws top-left and bottom contours.
									//
									AddSegment(x, y - Interpolate(c11, value, c10), x - Interpolate(c11, value, c01), y);
								} else {
									//
									// Draws upper-left and bottom contours.
									//
									AddSegment(x - 1, y - Interpolate(c01, value, c00), x, y - Interpolate(c11, value, c10));
								}
							} else if (MathUtil.IsBetween(c11, value, c01)) {
								//
								// Draws upper-left diagonal line.
								//
								AddSegment(x - 1, y - Interpolate(c01, value, c00), x - Interpolate(c11, value, c01), y);
							}
						}
					} else if (equalCount == 1) {
						if (aboveCount != 0 && aboveCount != 3) {
							//
							// 3 points intersect. The intexsected points can be in 4 possible orientations.
							//
							int s00 = MathUtil.Sign(c00 - value);
							int s01 = MathUtil.Sign(c01 - value);
							int s10 = MathUtil.Sign(c10 - value);
							int s11 = MathUtil.Sign(c11 - value);
							if (s00 == s10 || s01 == s11) {
								//
								// Draws bottom left contour.
								//
								AddSegment(x - 1, y - Interpolate(c01, value, c00), x, y - Interpolate(c11, value, c10));
							} else if (s00 == s01 || s10 == s11) {
								//
								// Draws top right contour.
								//
								AddSegment(x - Interpolate(c11, value, c01), y, x - Interpolate(c10, value, c00), y - 1);
							} else if (c00 == value) {
								//
								// Draws a bottom line.
								//
								AddSegment(x, y - Interpolate(c11, value, c10), x - Interpolate(c11, value, c01), y);
							} else if (c10 == value) {
								//
								// Draws a left line.
								//
								AddSegment(x - 1, y - Interpolate(c01, value, c00), x - Interpolate(c11, value, c01), y);
							} else if (c01 == value) {
								//
								// Draws a top line.
								//
								AddSegment(x, y - Interpolate(c11, value, c10), x - Interpolate(c10, value, c00), y - 1);
							} else {
								//
								// Draws a right line.
								//
								AddSegment(x - 1, y - Interpolate(c01, value, c00), x - Interpolate(c10, value, c00), y - 1);
							}
						}
					} else if (equalCount == 2) {
						//
						// This represents two possible cases, in which 2 points intersect. First case
						// - the interescting 2 points are on opposite sides. Second case - the two
						// points involves the same corner of the box.
						//
						if (c00 == value) {
							bool forceLine = ((condition != -1 || aboveCount != 0) && (condition != 1 || aboveCount != 2));
							if (c10 == value) {
								if (forceLine || NeedsTopEdge(value, prevRow, x, condition)) {
									//
									// Draws top contour.
									//
									AddSegment(x - 1, y - 1, x, y - 1);
								}
							} else if (c01 == value) {
								if (forceLine || NeedsLeftEdge(value, prevRow, x, condition)) {
									//
									// Draws right contour.
									//
									AddSegment(x - 1, y - 1, x - 1, y);
								}
							}
						}
						if (aboveCount == 1) {
							//
							// Case with only one point different from the others. We can
							// simple draw a line between the intersections.
							//
							if (c00 == value) {
								if (c10 == value) {
									AddSegment(x - Interpolate(c11, value, c01), y, x - 0.5, y - 1);
								} else if (c01 == value) {
									AddSegment(x - 1, y - 0.5, x, y - Interpolate(c11, value, c10));
								} else {
									AddSegment(x - 1, y - 1, x, y);
								}
							} else if (c10 == value) {
								if (c11 == value) {
									AddSegment(x - 1, y - Interpolate(c01, value, c00), x, y - 0.5);
								} else {
									AddSegment(x - 1, y, x, y - 1);
								}
							} else {
								AddSegment(x - 0.5, y, x - Interpolate(c10, value, c00), y - 1);
							}
						}
					} else if (equalCount == 3) {
						//
						// Only one point different from the others. If the different point can be
						// identified uniquly, we can simply draw 2 lines going to the 2 points.
						// Otherwise (not enough information to decide), we can simply draw a line in
						// every possible way.
						//
						bool forceLine = ((condition != -1 || aboveCount != 0) && (condition != 1 || aboveCount == 0));
						if (c00 == c10) {
							if (forceLine || NeedsTopEdge(value, prevRow, x, condition)) {
								//
								// Draws top contour.
								//
								AddSegment(x - 1, y - 1, x, y - 1);
							}
						}
						if (c01 == c00) {
							if (forceLine || NeedsLeftEdge(value, prevRow, x, condition)) {
								//
								// Draws right contour.
								//
								AddSegment(x - 1, y - 1, x - 1, y);
							}
						}
					} else {
						//
						// Ambiguity in assigning points when all 4 points have the contour value. The
						// only solution it to use one of the 2 possible orientation that will draw
						// connected lines across the 4 corners.
						//
						if (NeedsTopEdge(value, prevRow, x, condition)) {
							//
							// Draws top contour.
							//
							AddSegment(x - 1, y - 1, x, y - 1);
						}
						if (NeedsLeftEdge(value, prevRow, x, condition)) {
							//
							// Draws right contour.
							//
							AddSegment(x - 1, y - 1, x - 1, y);
						}
					}
					if (equalCount >= 2) {
						//
						// At this point we have at least 2 points at the contour value, so we may
						// need to connect the contour to the grid edge to the top or the right of
						// the current cell.
						//
						int nextRow = row + rasterWidth;
						if ((nextRow >= raster.Length) || (raster[nextRow + x - 1] == 1.7E308 || raster[nextRow + x] == 1.7E308)) {
							//
							// The points below the current step are undefined, so we have to connect
							// the contour to the top of the cell.
							//
							AddSegment(x - 1, y, x, y);
						}
						if ((x >= (rasterWidth - 1)) || (raster[prevRow + x + 1] == 1.7E308 || raster[row + x + 1] == 1.7E308)) {
							//
							// The points to the right of the current step are undefined, so we have
							// to connect the contour to the right of the cell.
							//
							AddSegment(x, y - 1, x, y);
						}
					}
					c00 = c10;
					c01 = c11;
				}
				prevRow = row;
			}
		}
		private double Interpolate(double from, double value, double to) {
			//
			// Linearlize the contour.
			//
			return ((value - from) / (to - from));
		}
		//
		// Draws all the contour lines together with their text labels.
		//
		// @param layer        the layer providing the drawing area and the plot area.
		// @param lineColor    the color of the contour lines.
		// @param lineWidth    the width of the contour lines.
		// @param tolerance    the tolerance used to simplify the polylines. No simplification if not positive.
		// @param text         the text string to draw.
		// @param textObj      the TextBox object that generated the text.
		// @param labelGap     the preferred gap between neighbouring labels.
		// @param minLength    the minimum length of a polyline to carry labels.
		// @param straightness the maximum deviation of the polyline from a straight line under a label.
		//
		internal void DrawLabels(Layer layer, int lineColor, int lineWidth, double tolerance, string text, TextBox textObj, double labelGap, int minLength = -1, double straightness = -1d) {
			DrawArea d = layer.Drawing;
			int left = layer.PlotX;
			int top = layer.PlotY;
			int right = left + layer.PlotWidth;
			int bottom = top + layer.PlotHeight;
			bool swapXY = layer.SwapXY;

			int textWidth = 0;
			int textHeight = 0;
			if (!string.IsNullOrEmpty(text)) {
				//
				// Measure the text size.
				//
				TTFText measured = d.text(text, textObj.getFont(), textObj.getFontIndex(), textObj.getFontHeight(), textObj.getFontWidth(), 0, false);
				textWidth = measured.getWidth();
				textHeight = measured.getHeight();
				if (minLength < 0) {
					minLength = textWidth * 2;
				}
				if (straightness < 0) {
					straightness = Math.Max(1d, textObj.getFontWidth() * 96d / 288d);
				}
			}
			for (int i = 0; i < segments.Count; i++) {
				PointChain chain = segments[i];
				if (chain.Count() < 2) {
					continue;
				}
				//
				// Get the x and y arrays.
				//
				double[] xs = new double[chain.Count()];
				double[] ys = new double[xs.Length];
				for (int j = chain.Count() - 1; j >= 0; --j) {
					long packed = chain.points[j + chain.startIndex];
					xs[j] = left + (int)((packed >> 32) & 0xffffffff) / 16.0;
					ys[j] = top + (int)(packed & 0xffffffff) / 16.0;
				}
				if (swapXY) {
					//
					// Transpose mode
					//
					double[] tmp = xs;
					xs = ys;
					ys = tmp;
				}
				//
				// Apply the Douglas Peucker algorithm to simplity the polyline.
				//
				int lineLength = ys.Length;
				if (tolerance > 0) {
					ImageMapUtil.a(xs, ys, 0, xs.Length - 1, tolerance);
					lineLength = ImageMapUtil.a(xs, ys, 0, xs.Length - 1);
				}
				// Check if the line is a closed loop.
				bool isClosed = (((lineLength > 2) && (xs[0] == xs[lineLength - 1])) && (ys[0] == ys[lineLength - 1]));
				// The offset in labels where the labels of this contour should start at.
				int firstLabel = labels.Count;
				//
				// Try to center the text labels on straight sections of the polyline.
				// 
				Polyline polyline = null;
				if (textWidth > 0) {
					polyline = new Polyline(xs, ys, lineLength);
					double totalLength = polyline.LengthBetween(0, lineLength - 1);
					if ((!(totalLength < minLength)) && (!(totalLength < textWidth))) {
						//
						// The gap between neighbouring texts.
						//
						double gap = labelGap;
						//
						// First start position to place text.
						//
						double startPos = Math.Max((textWidth / 2d), ((double)(gap - textWidth) / 2));
						if (isClosed) {
							//
							// For a closed loop, spread the labels evenly. The preferred spacing is
							// adjusted to fit the loop length.
							//
							int count = (int)Math.Floor(totalLength / (gap + textWidth));
							if (count > 0) {
								gap = totalLength / count - textWidth;
								startPos = gap / 2;
							}
						} else {
							//
							// For a non-closed loop, remove padding. The preferred spacing is used to
							// adjust the start position.
							//
							int count = MathUtil.RoundToInt(totalLength / (gap + textWidth));
							if (count > 0) {
								startPos = (totalLength - (((gap * (count - 1)) + textWidth))) / 2;
							}
						}
						//
						// Draw the text on the polyline at the specified interval.
						//
						double pos = polyline.AdvanceByLength(0, startPos);
						while (pos >= 0) {
							//
							// Find the first position at or after pos where the label fits.
							//
							ContourLabel label = FindLabelPosition(polyline, pos, lineLength - 1, textWidth, textHeight, straightness, left, top, right, bottom);
							if (label == null) {
								break;
							}
							labels.Add(label);
							//
							// Next point to try placing a label.
							//
							pos = polyline.AdvanceByLength(label.EndPosition, gap);
						}
						//
						// If no suitable location is found at the preferred label locations, we try to
						// find the closest point on the polyline that does fit. This may result in
						// a slightly shorter gap between the labels than preferred gap, but is still
						// better than having no label at all.
						//
						if (labels.Count == firstLabel) {
							double midPos = polyline.AdvanceByLength(0, (totalLength - textWidth) / 2);
							ContourLabel fallback = FindLabelPosition(polyline, midPos, lineLength - 1, textWidth, textHeight, straightness, left, top, right, bottom);
							if (fallback == null) {
								fallback = FindLabelPosition(polyline, isClosed ? 0 : polyline.AdvanceByLength(0, textObj.getFontWidth() * 96d / 72), midPos, textWidth, textHeight, straightness, left, top, right, bottom);
							}
							if (fallback != null) {
								labels.Add(fallback);
							}
						}
						//
						// At this point, the list contains the locations for all labels of the same
						// contour. For a closed polyline, the first and last labels may join together
						// at the ends, which looks untidy, and so we try to avoid that.
						//
						if (isClosed && (labels.Count > firstLabel + 1)) {
							double headLength = polyline.LengthBetween(0, labels[firstLabel].ArcPosition);
							double tailLength = polyline.LengthBetween(labels[labels.Count - 1].EndPosition, lineLength - 1);
							//
							// If the combined length of the last label and the first label is shorter
							// than the gap, then the two labels actually join between the starting
							// and ending points of the polyline.
							//
							if (headLength + tailLength < labelGap) {
								//
								// Remove the last label to avoid the merge.
								//
								labels.RemoveAt(labels.Count - 1);
							}
						}
					}
				}
				//
				// Draw the polyline. It is done by drawing each displayed section of the polyline
				// between the position of the text labels.
				// 
				if (isClosed) {
					d.DrawLineRaw(xs[lineLength - 2], ys[lineLength - 2], xs[0], ys[0], lineWidth);
				} else {
					d.FlushCanvas();
				}
				// the last position (used in the loop below)
				labels.Add(new ContourLabel(lineLength - 1, lineLength - 1, 0, 0, 0, 0, 0));
				double sectionStart = 0;
				for (int k = firstLabel; k < labels.Count; ++k) {
					ContourLabel boundary = labels[k];
					double sectionEnd = boundary.ArcPosition;
					int firstPoint = (int)Math.Ceiling(sectionStart);
					int lastPoint = (int)Math.Floor(sectionEnd);
					if (firstPoint > lastPoint) {
						//
						// the entire section is between 2 points
						//
						d.DrawLineWidth(polyline.XAt(sectionStart), polyline.YAt(sectionStart), polyline.XAt(sectionEnd), polyline.YAt(sectionEnd), lineColor, lineWidth);
					} else {
						if (firstPoint != sectionStart) {
							//
							// line from the start of the section to the first point
							//
							d.DrawLineWidth(polyline.XAt(sectionStart), polyline.YAt(sectionStart), xs[firstPoint], ys[firstPoint], lineColor, lineWidth);
						}
						//
						// midsection
						//
						for (int p = firstPoint; p < lastPoint; ++p) {
							d.DrawLineWidth(xs[p], ys[p], xs[p + 1], ys[p + 1], lineColor, lineWidth);
						}
						if (lastPoint != sectionEnd) {
							//
							// line from the last point to the end of the section
							//
							d.DrawLineWidth(xs[lastPoint], ys[lastPoint], polyline.XAt(sectionEnd), polyline.YAt(sectionEnd), lineColor, lineWidth);
						}
					}
					sectionStart = boundary.EndPosition;
				}

				labels.RemoveAt(labels.Count - 1);
				//
				// Draw the text labels for this contour.
				//
				for (int k = firstLabel; k < labels.Count; ++k) {
					labels[k].Draw(d, text, textObj);
				}
			}
		}
		//
		// Find a location to place the text with a given arc length.
		//
		// @param polyline     the polyline
		// @param start        the starting point
		// @param end          the last point to search
		// @param width        the width of the text
		// @param height       the height of the text
		// @param straightness the maximum deviation of the polyline under the text
		// @param clipX        the left edge of the clip rectangle
		// @param clipY        the top edge of the clip rectangle
		// @param clipXMax     the right edge of the clip rectangle
		// @param clipYMax     the bottom edge of the clip rectangle
		//
		// @return         the new label. <tt>null</tt> if there is no suitable location.
		//
		private ContourLabel FindLabelPosition(Polyline polyline, double start, double end, int width, int height, double straightness, int clipX, int clipY, int clipXMax, int clipYMax) {
			while ((start >= 0) && (start < end)) {
				double endPos = polyline.FindCircleIntersection(start, width);
				if (endPos < 0) {
					break;
				}
				if (!polyline.IsWithinBand(start, endPos, straightness)) {
					start = (int)start + 1;    // The polyline is not straight enough. Try to shift to the next point.
					continue;
				}
				double x0 = polyline.XAt(start);
				double y0 = polyline.YAt(start);
				double x1 = polyline.XAt(endPos);
				double y1 = polyline.YAt(endPos);
				double dx = x1 - x0;
				double dy = y1 - y0;
				if (dx == 0 && (x0 <= clipX || x0 >= clipXMax) || dy == 0 && (y0 <= clipY || y0 >= clipYMax)) {
					A_1_Skip:
					start = (int)start + 1;    // the text is on the edge of the clip rectangle
					continue;
				}
				//
				// Compute rotation angle
				//
				double angle = MathUtil.DirectionAngle(dy, dx);
				if ((angle > 90) && (angle < 270)) {
					//
					// Make all text read from left to right
					//
					angle = ((angle + 180) % 360);
				}
				//
				// Create a new label
				//
				int cx = MathUtil.RoundToInt(x0 + dx / 2);
				int cy = MathUtil.RoundToInt(y0 + dy / 2);
				ContourLabel label = new ContourLabel(start, endPos, cx, cy, width + 2, height + 2, angle);
				//
				// Must not overlap with other labels
				//
				bool blocked = !label.IsInside(clipX, clipY, clipXMax, clipYMax);
				for (int i = 0; i < labels.Count && !blocked; i++) {
					blocked = labels[i].Overlaps(label);
				}
				if (blocked) {
					start = polyline.AdvanceByLength(start, width);
				} else {
					return label;
				}
			}
			return null;
		}
		//
		// Check if a contour line is needed on the top edge of the cell.
		//
		// @param value      the value being tested.
		// @param prevRow    the raster offset of the row above the cell.
		// @param x          the column of the cell.
		// @param condition  the condition to use.
		//
		private bool NeedsTopEdge(double value, int prevRow, int x, int condition) {
			int offset = prevRow - rasterWidth + x;
			if (offset <= 0) {
				return true;
			}
			return EdgeNeedsLine(value, raster[offset - 1], raster[offset], condition);
		}
		//
		// Check if a contour line is needed on the left edge of the cell.
		//
		// @param value      the value being tested.
		// @param prevRow    the raster offset of the row above the cell.
		// @param x          the column of the cell.
		// @param condition  the condition to use.
		//
		private bool NeedsLeftEdge(double value, int prevRow, int x, int condition) {
			if (x <= 1) {
				return true;
			}
			int offset = prevRow + x - 2;
			return EdgeNeedsLine(value, raster[offset], raster[offset + rasterWidth], condition);
		}
		//
		// Check if the neighbouring edge formed by two values requires a line.
		//
		// @param value    the value being tested.
		// @param lineA    the first value of the edge.
		// @param lineB    the second value of the edge.
		// @param cond     the condition to use.
		//
		private bool EdgeNeedsLine(double value, double lineA, double lineB, int cond) {
			if (cond == 0) {
				//
				// Equal
				//
				return ((lineA != value) || (lineB != value));
			}
			if (cond > 0) {
				//
				// Greater
				//
				if (lineA != 1.7E308 && lineB != 1.7E308) {
					//
					// No undefined values
					//
					return (lineA < value && lineB <= value) || (lineA <= value && lineB < value);
				}
				return true;
			}
			//
			// Less
			//
			if (lineA != 1.7E308 && lineB != 1.7E308) {
				//
				// No undefined values
				//
				return (lineA > value && lineB >= value) || (lineA >= value && lineB > value);
			}
			return true;
		}
	}
	//! @endcond
}
