using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ChartDirector.Internal
{
	// Triangulation (interpolation) function: converts data points given in random coordinates into a Delaunay triangle mesh
	// and then interpolates them onto a closely packed grid.
	internal class Triangulator
	{
		// A constant representing NoValue
		internal const double NoValue = -1e100;

		// The sorted points
		Vertex[] sortedVertices;

		//
		// Create an edge and add it to the set of edges.
		//
		private Edge AddEdge(Vertex start, Vertex end, Edge startPrev, Edge endNext)
		{
			Edge edge = new Edge(start, end, startPrev, endNext);
			edges.Add(edge);
			return edge;
		}

		private void RemoveEdge(Edge edge)
		{
			edges.Remove(edge);
			edge.Detach();
		}

		//
		// Test if a point D is inside the circumscribe circle of a triangle (A, B, C). 
		//
		private bool InCircle(Vertex a, Vertex b, Vertex c, Vertex d)
		{
			long ax = a.X;
			long ay = a.Y;
			long bx = b.X;
			long by = b.Y;
			long cx = c.X;
			long cy = c.Y;
			long dx = d.X;
			long dy = d.Y;
			long aa = ax * ax + ay * ay;
			long bb = bx * bx + by * by;
			long cc = cx * cx + cy * cy;
			long dd = dx * dx + dy * dy;
			double ab = ax * by - ay * bx;
			double ac = ax * cy - ay * cx;
			double ad = ax * dy - ay * dx;
			double bc = bx * cy - by * cx;
			double bd = bx * dy - by * dx;
			double cd = cx * dy - cy * dx;
			return ab * (cc - dd) + ac * (dd - bb) + ad * (bb - cc) + bc * (aa - dd) + bd * (cc - aa) + cd * (aa - bb) > 0.0;
		}

		//
		// Given 3 points A, B and C in 2D space, this function determines whether going from A to B to C is clockwise
		// (>0) or counter-clockwise. (0: collinear)
		//
		private static int Orientation(Vertex a, Vertex b, Vertex c)
		{
			long ay = a.Y;
			long by = b.Y;
			long cy = c.Y;
			long det = a.X * (by - cy) + b.X * (cy - ay) + c.X * (ay - by);
			if(det > 0L)
				return 1;
			if(det < 0L)
				return -1;
			return 0;
		}

		//
		// Triangulate the sorted points from index first to index last. The points are divided into two halves, each half
		// is triangulated recursively, and the two halves are then merged by adding edges along the join.
		//
		private void Triangulate(int first, int last)
		{
			// Special case first = last - 1
			if(first == last - 1)
			{
				this.AddEdge(sortedVertices[first], sortedVertices[last], null, null);
				return;
			}

			// Special case first = last - 2
			if(first == last - 2)
			{
				Vertex p0 = sortedVertices[first];
				Vertex p1 = sortedVertices[first + 1];
				Vertex p2 = sortedVertices[last];
				Edge edge12 = this.AddEdge(p1, p2, null, null);
				Edge edge01 = this.AddEdge(p0, p1, null, edge12);
				if(Orientation(p0, p1, p2) != 0)
					this.AddEdge(p2, p0, edge12, edge01);
				return;
			}

			// Split the points into two halves at the middle index
			int mid;
			mid = (first + last) / 2;
			int rightStart = mid + 1;
			this.Triangulate(first, mid);
			this.Triangulate(rightStart, last);
			Vertex left = sortedVertices[mid];
			Edge leftEdge = left.Edge;
			Edge leftNext;
			for(; ; )
			{
				leftNext = leftEdge.NextAround(left);
				int turn = Orientation(leftNext.OtherEnd(left), left, leftEdge.OtherEnd(left));
				if(turn > 0 || turn == 0 && leftEdge.OtherEnd(left).Y >= leftNext.OtherEnd(left).Y)
					break;
				leftEdge = leftNext;
			}
			Vertex right = sortedVertices[rightStart];
			Edge rightEdge = right.Edge;
			Edge rightPrev;
			for(; ; )
			{
				rightPrev = rightEdge.PrevAround(right);
				int turn = Orientation(rightEdge.OtherEnd(right), right, rightPrev.OtherEnd(right));
				if(turn > 0 || turn == 0 && rightEdge.OtherEnd(right).Y >= rightPrev.OtherEnd(right).Y)
					break;
				rightEdge = rightPrev;
			}

			// Find the base edge that joins the two halves
			bool changed = true;
			while(changed)
			{
				changed = false;
				while(Orientation(leftNext.OtherEnd(left), left, right) < 0)
				{
					changed = true;
					left = leftNext.OtherEnd(left);
					leftEdge = leftNext;
					leftNext = leftEdge.NextAround(left);
				}
				while(Orientation(left, right, rightPrev.OtherEnd(right)) < 0)
				{
					changed = true;
					right = rightPrev.OtherEnd(right);
					rightEdge = rightPrev;
					rightPrev = rightEdge.PrevAround(right);
				}
			}
			this.AddEdge(left, right, leftEdge, rightEdge);

			// Find cutting candidates and remove edges that are no longer needed
			for(; ; )
			{
				Vertex leftCandidate = leftEdge.OtherEnd(left);
				if(Orientation(right, left, leftCandidate) >= 0)
					leftCandidate = null;
				else
				{
					for(; ; )
					{
						Edge nextEdge = leftEdge.PrevAround(left);
						Vertex nextCandidate = nextEdge.OtherEnd(left);
						if(Orientation(right, left, nextCandidate) >= 0 || !this.InCircle(left, right, leftCandidate, nextCandidate))
							break;
						this.RemoveEdge(leftEdge);
						leftEdge = nextEdge;
						leftCandidate = nextCandidate;
					}
				}
				Vertex rightCandidate = rightEdge.OtherEnd(right);
				if(Orientation(rightCandidate, right, left) >= 0)
					rightCandidate = null;
				else
				{
					for(; ; )
					{
						Edge nextEdge = rightEdge.NextAround(right);
						Vertex nextCandidate = nextEdge.OtherEnd(right);
						if(Orientation(nextCandidate, right, left) >= 0 || !this.InCircle(left, right, rightCandidate, nextCandidate))
							break;
						this.RemoveEdge(rightEdge);
						rightEdge = nextEdge;
						rightCandidate = nextCandidate;
					}
				}

				// If neither cutting candidate is valid, we are done.
				if(leftCandidate == null && rightCandidate == null)
					break;

				// determine which triangle will be formed first
				if(leftCandidate == null || rightCandidate != null && this.InCircle(right, leftCandidate, left, rightCandidate))
				{
					// Connect the base edge to the right candidate
					rightEdge = rightEdge.NextAround(rightCandidate);
					right = rightCandidate;
				}
				else
				{
					// Connect the candidate to the left to the base edge
					leftEdge = leftEdge.PrevAround(leftCandidate);
					left = leftCandidate;
				}
				this.AddEdge(left, right, leftEdge, rightEdge);
			}
		}

		//
		// Iteratively estimate the slopes at the points from their neighbours. Returns the largest slope change in the
		// last iteration.
		//
		private double EstimateGradients(Vertex[] vertices, double tolerance, int maxIterations)
		{
			double maxChange = tolerance + 1.0;
			while(maxChange > tolerance && maxIterations-- > 0)
			{
				maxChange = 0.0;
				for(int index = 0; index < vertices.Length; ++index)
				{
					Vertex vertex = vertices[index];
					double x = vertex.X;
					double y = vertex.Y;
					double height = vertex.Height;
					double slopeX = vertex.SlopeX;
					double slopeY = vertex.SlopeY;
					double sumXX = 0.0;
					double sumXY = 0.0;
					double sumYY = 0.0;
					double sumXH = 0.0;
					double sumYH = 0.0;
					Edge edge = vertex.Edge;
					do
					{
						Vertex other = edge.OtherEnd(vertex);
						double dx = other.X - x;
						double dy = other.Y - y;
						double dx2 = dx * dx;
						double dy2 = dy * dy;
						double weight = (dx2 + dy2) * Math.Sqrt(dx2 + dy2);
						sumXX += dx2 / weight;
						sumXY += dx * dy / weight;
						sumYY += dy2 / weight;
						double residual = (1.5 * (other.Height - height) - ((other.SlopeX / 2.0 + slopeX) * dx + (other.SlopeY / 2.0 + slopeY) * dy)) / weight;
						sumXH += residual * dx;
						sumYH += residual * dy;
						edge = edge.NextAround(vertex);
					} while(edge != vertex.Edge);
					double deltaY = (sumXX * sumYH - sumXY * sumXH) / (sumXX * sumYY - sumXY * sumXY);
					double deltaX = (sumXH - sumXY * deltaY) / sumXX;
					maxChange = Math.Max(maxChange, Math.Max(Math.Abs(deltaX), Math.Abs(deltaY)));
					vertex.SlopeX = slopeX + deltaX;
					vertex.SlopeY = slopeY + deltaY;
				}
			}
			return maxChange;
		}

		// A hash set of all edges in the partitioned Delaunay triangles.
		private HashSet<Edge> edges = new HashSet<Edge>();

		// Triangulate the given points.
		internal Triangulator(int[] xCoords, int[] yCoords, int count)
		{
			// No triangulization if < 2 points
			if(count < 2)
				return;

			sortedVertices = new Vertex[count];
			for(int i = 0; i < count; ++i)
				sortedVertices[i] = new Vertex(xCoords[i], yCoords[i], i);

			// Sort the points to avoid degenerate cases.
			Array.Sort(sortedVertices);

			// Remove coincident points (so they will only get one value in the
			// interpolation) 
			for(int i = 1; i < sortedVertices.Length; ++i)
			{
				if(sortedVertices[i - 1].Equals(sortedVertices[i]))
				{
					int newCount = i;
					for(int j = i + 1; j < sortedVertices.Length; ++j)
					{
						if(!sortedVertices[j - 1].Equals(sortedVertices[j]))
							sortedVertices[newCount++] = sortedVertices[j];
					}
					if(newCount < 2)
					{
						sortedVertices = null;
						return;
					}
					sortedVertices = MathUtil.a<Vertex>(sortedVertices, newCount, false);
					break;
				}
			}

			this.Triangulate(0, sortedVertices.Length - 1);
		}

		//
		// Interpolate data onto a grid.
		//
		// <param name="values">The values of the data points.</param>
		// <param name="grid">The array to receive the grid values.</param>
		// <param name="gridWidth">The width of the grid.</param>
		// <param name="gridStep">The distance between grid points.</param>
		// <param name="angularInterpolation">A flag to indicate whether the linear or angular interpolation method
		// should be used.</param>
		//
		// <return>An array of doubles for the interpolated grid values</return>
		//
		internal double[] Interpolate(double[] values, double[] grid, int gridWidth, int gridStep, bool angularInterpolation)
		{
			if(MathUtil.ArrayLength(sortedVertices) <= 0)
				return grid;

			// Populate values into the sorted points
			for(int i = 0; i < sortedVertices.Length; ++i)
			{
				Vertex vertex = sortedVertices[i];
				vertex.SetHeight(values[vertex.Index]);
			}

			if(angularInterpolation)
				this.EstimateGradients(sortedVertices, 0, 4);

			new PatchInterpolator(edges, grid, gridWidth, gridStep, angularInterpolation);

			return grid;
		}

		// A sorted point of the triangulation
		class Vertex : IComparable<Vertex>
		{
			internal readonly int X; // The x-coord of the sample point
			internal readonly int Y; // The y-coord of the sample point
			internal readonly int Index; // the index of this point in the original sample 
			internal double Height; // The value of this point
			internal double SlopeX; // The x-gradient of this point
			internal double SlopeY; // The y-gradient of this point
			internal Edge Edge; // One of the edges
			internal Vertex(int x, int y, int index)
			{
				X = x;
				Y = y;
				Index = index;
				Edge = null;
			}

			public void SetHeight(double height)
			{
				Height = height;

				// The gradients start at zero.
				SlopeX = SlopeY = 0;
			}


			public int CompareTo(Vertex other)
			{
				// Compare the points in lexicographical order - compare by x-coord first and then y-coord if x-coord is the same
				if(X > other.X)
					return 1;
				if(X < other.X)
					return -1;
				if(Y > other.Y)
					return 1;
				if(Y < other.Y)
					return -1;
				return 0;
			}

			public override bool Equals(object obj)
			{
				Vertex other = (Vertex)obj;
				return (X == other.X) && (Y == other.Y);
			}
			public override int GetHashCode()
			{
				return (X << 16) ^ Y;
			}
			public override string ToString() { return "(" + X + "," + Y + ")"; }
		}

		// 
		// A bi-directional edge of a Delaunay triangle. Each end point keeps the edge in a ring of the edges around
		// that point.
		//
		class Edge : IComparable<Edge>
		{
			internal readonly Vertex Start; // One of the two end points
			internal readonly Vertex End; // The other of the two end points
			internal Edge StartNext; // the next edge in the ring around Start
			internal Edge EndNext; // the next edge in the ring around End
			internal Edge StartPrev, EndPrev; // the previous edges in the rings around Start and End

			internal Edge(Vertex start, Vertex end, Edge startPrev, Edge endNext)
			{
				Start = start;
				End = end;

				// Initialize the ring for Start
				if(startPrev == null)
					StartNext = StartPrev = start.Edge = this;
				else
				{
					StartPrev = startPrev;
					StartNext = startPrev.NextAround(start);
					StartNext.SetPrev(start, this);
					StartPrev.SetNext(start, this);
				}

				// Initialize the ring for End
				if(endNext == null)
					EndNext = EndPrev = end.Edge = this;
				else
				{
					EndNext = endNext;
					EndPrev = endNext.PrevAround(end);
					EndNext.SetPrev(end, this);
					EndPrev.SetNext(end, this);
				}
			}

			private void SetNext(Vertex vertex, Edge edge)
			{
				if(vertex == Start)
					StartNext = edge;
				else
					EndNext = edge;
			}

			private void SetPrev(Vertex vertex, Edge edge)
			{
				if(vertex == Start)
					StartPrev = edge;
				else
					EndPrev = edge;
			}

			internal Edge NextAround(Vertex vertex)
			{
				return vertex == Start ? StartNext : EndNext;
			}
			internal Edge PrevAround(Vertex vertex)
			{
				return vertex == Start ? StartPrev : EndPrev;
			}
			internal Vertex OtherEnd(Vertex vertex)
			{
				return vertex == Start ? End : Start;
			}

			internal void Detach()
			{
				if(Start.Edge == this)
					Start.Edge = StartNext;
				if(End.Edge == this)
					End.Edge = EndNext;

				StartNext.SetPrev(Start, StartPrev);
				StartPrev.SetNext(Start, StartNext);
				EndNext.SetPrev(End, EndPrev);
				EndPrev.SetNext(End, EndNext);
			}

			// Sort by bi-directional coordinates
			public int CompareTo(Edge other)
			{
				Vertex mine = Start.CompareTo(End) <= 0 ? Start : End;
				Vertex theirs = other.Start.CompareTo(other.End) <= 0 ? other.Start : other.End;
				int result = mine.CompareTo(theirs);
				if(result != 0)
					return result;
				mine = mine == Start ? End : Start;
				theirs = theirs == other.Start ? other.End : other.Start;
				return mine.CompareTo(theirs);
			}
			public override string ToString() { return Start + "---" + End; }
		}
		//
		// Rasterize the partitioned triangles to generate all the interpolated values on the complete grid.
		//
		class PatchInterpolator
		{
			// Places to avoid repeating a triangle we have processed			
			private HashSet<long> processedTriangles;
			private double[] results; // the results

			// Grid settings
			private int gridWidth; // grid width
			private int gridHeight; // grid height
			private int gridStep;
			private bool linear;
			private Vertex vertexA; // current triangle
			private Vertex vertexB; // neighbour A
			private Vertex vertexC; // neighbour B

			//temporary variables for interpolation
			private double dx1Det;
			private double dx2Det;
			private double dy1Det;
			private double dy2Det;
			private double[] dx = new double[3];
			private double[] dy = new double[3];
			private double[] edgeFactor = new double[3];

			internal PatchInterpolator(ISet<Edge> edges, double[] grid, int gridWidth, int gridStep, bool angularInterpolation)
			{
				processedTriangles = new HashSet<long>();
				results = grid;
				this.gridWidth = gridWidth;
				gridHeight = results.Length / this.gridWidth;
				this.gridStep = gridStep;
				linear = !angularInterpolation;

				foreach(Edge edge in edges)
					this.ProcessEdge(edge);
			}

			//
			// Process an edge and determine the Delaunay triangles on both sides of it to rasterize.
			//
			private void ProcessEdge(Edge edge)
			{
				vertexA = edge.Start;
				vertexB = edge.End;
				Edge neighbour = edge.NextAround(vertexA);

				vertexC = neighbour.OtherEnd(vertexA);
				if((vertexC != vertexA) && (vertexC != vertexB) && (neighbour.NextAround(vertexC).OtherEnd(vertexC) == vertexB))
				{
					long key = ((long)(vertexA.X + vertexB.X + vertexC.X) << 32) + (vertexA.Y + vertexB.Y + vertexC.Y);
					if(!processedTriangles.Contains(key))
					{
						processedTriangles.Add(key);
						if(Triangulator.Orientation(vertexA, vertexB, vertexC) < 0)
							RasterizeTriangle();
					}
				}

				neighbour = edge.PrevAround(vertexA);
				vertexC = neighbour.OtherEnd(vertexA);
				if((vertexC != vertexA) && (vertexC != vertexB) && (neighbour.PrevAround(vertexC).OtherEnd(vertexC) == vertexB))
				{
					long key = ((long)(vertexA.X + vertexB.X + vertexC.X) << 32) + (vertexA.Y + vertexB.Y + vertexC.Y);
					if(!processedTriangles.Contains(key))
					{
						processedTriangles.Add(key);
						if(Triangulator.Orientation(vertexA, vertexB, vertexC) > 0)
							RasterizeTriangle();
					}
				}
			}

			//
			// Rasterize a Delaunay triangle to see if any of the grid points are within the triangle. If so, the grid
			// values are computed to complete the interpolation.
			//
			private void RasterizeTriangle()
			{
				if(!this.PrepareTriangle())
					return;

				int maxCol = Math.Min(gridWidth - 1, (Math.Max(Math.Max(vertexA.X, vertexB.X), vertexC.X) / gridStep));
				int minCol = Math.Max(0, (Math.Min(Math.Min(vertexA.X, vertexB.X), vertexC.X) + gridStep - 1) / gridStep);
				for(int maxRow = Math.Min(gridHeight - 1, (Math.Max(Math.Max(vertexA.Y, vertexB.Y), vertexC.Y) / gridStep)),
						row = Math.Max(0, (Math.Min(Math.Min(vertexA.Y, vertexB.Y), vertexC.Y) + gridStep - 1) / gridStep);
						row <= maxRow; ++row)
				{
					int rowOffset = row * gridWidth;
					int yPos = row * gridStep;
					for(int col = minCol; col <= maxCol; ++col)
					{
						double value = this.InterpolateAt(col * gridStep, yPos);
						if(value != -1e100)
						{
							results[rowOffset + col] = value;
							for(int nextCol = col + 1; nextCol <= maxCol; ++nextCol)
							{
								double nextValue = this.InterpolateAt(nextCol * gridStep, yPos);
								if(nextValue == -1e100)
									break;
								results[rowOffset + nextCol] = nextValue;
							}
							break;
						}
					}
				}
			}

			//
			// If the determinant of the matrix is not zero, then initialize the private variables.
			//
			private bool PrepareTriangle()
			{
				// Constants for the Barycentric coordinates
				dx[0] = vertexC.X - vertexB.X;
				dx[1] = vertexA.X - vertexC.X;
				dx[2] = vertexB.X - vertexA.X;
				dy[0] = vertexC.Y - vertexB.Y;
				dy[1] = vertexA.Y - vertexC.Y;
				dy[2] = vertexB.Y - vertexA.Y;

				// val of the vector (A - C) X (B - C)
				double det = dx[0] * dy[1] - dx[1] * dy[0];

				// If val equals 0, then we cannot compute Barycentric coordinates - the triangle has zero area and cannot be rendered.
				if(det == 0d)
					return false;

				// Precalculate factors of the inverse matrix to save time - note that the first row is omitted because
				// the Barycentric coordinates will always total to 1
				dx1Det = dx[1] / det;
				dx2Det = dx[2] / det;
				dy1Det = dy[1] / det;
				dy2Det = dy[2] / det;

				// Constants for the angular interpolation method.
				double lengthSq0 = dx[0] * dx[0] + dy[0] * dy[0];
				double lengthSq1 = dx[1] * dx[1] + dy[1] * dy[1];
				double lengthSq2 = dx[2] * dx[2] + dy[2] * dy[2];
				edgeFactor[0] = 3 * (lengthSq1 - lengthSq2) / lengthSq0;
				edgeFactor[1] = 3 * (lengthSq2 - lengthSq0) / lengthSq1;
				edgeFactor[2] = 3 * (lengthSq0 - lengthSq1) / lengthSq2;

				return true;
			}

			//
			// Round a value to a numeric precision of 2^(-50) to reduce the effects of round off errors.
			//
			private double RoundPrecision(double value)
			{
				return Math.Round(value * (double)(1L << 50)) / (double)(1L << 50);
			}

			//
			// Get the interpolated value of the point (x, y) 
			//
			// <return>The interpolated value, or NoValue if (x, y) is not contained in the triangle.</return>
			//
			private double InterpolateAt(int x, int y)
			{
				// Calculate the Barycentric coordinates of the point
				double relX = x - vertexA.X;
				double relY = y - vertexA.Y;
				double weightB = this.RoundPrecision(dx1Det * relY - dy1Det * relX);
				if(weightB < -0.000001)
					return -1e100;
				double weightC = this.RoundPrecision(dx2Det * relY - dy2Det * relX);
				if(weightC < -0.000001)
					return -1e100;
				double weightA = 1.0 - weightB - weightC;
				if(weightA < -0.000001)
					return -1e100;

				// If linear is true then use the linear interpolation method.
				if(linear)
				{
					// If the 3 points of the triangle have the same val, then return the val.
					if((vertexA.Height == vertexB.Height) && (vertexB.Height == vertexC.Height))
						return vertexA.Height;

					// If the 3 points do not have the same val, use linear interpolation. Note that the
					// Barycentric coordinates sum to 1.
					return (weightA * vertexA.Height) + (weightB * vertexB.Height) + (weightC * vertexC.Height);
				}

				// Calculate some cached values to speed up computation if the angular interpolation method is used.
				double productBC = weightB * weightC;
				double productCA = weightC * weightA;
				double productAB = weightA * weightB;
				double minWeight = weightA <= weightB ? (weightA <= weightC ? weightA : weightC) : (weightB <= weightC ? weightB : weightC);
				double halfSquare = minWeight * minWeight / 2;
				double third = minWeight / 3;
				double termA, termB, termC;

				// Because of the symmetrical arrangement, the three cases can be derived from a single one by cyclic permutations.
				if(minWeight == weightA)
				{
					termA = ((productBC + 5.0 * halfSquare / 3.0) * weightA) - halfSquare;
					termB = halfSquare * (weightC - third);
					termC = halfSquare * (weightB - third);
				}
				else if(minWeight == weightB)
				{
					termB = ((productCA + 5.0 * halfSquare / 3.0) * weightB) - halfSquare;
					termC = halfSquare * (weightA - third);
					termA = halfSquare * (weightC - third);
				}
				else
				{
					termC = ((productAB + 5.0 * halfSquare / 3.0) * weightC) - halfSquare;
					termA = halfSquare * (weightB - third);
					termB = halfSquare * (weightA - third);
				}

				// Correction terms for the angular interpolation method.
				double corrA = this.RoundPrecision(((weightB - weightC) * productBC) + (edgeFactor[0] * termA) - termB + termC);
				double corrB = this.RoundPrecision(((weightC - weightA) * productCA) + (edgeFactor[1] * termB) - termC + termA);
				double corrC = this.RoundPrecision(((weightA - weightB) * productAB) + (edgeFactor[2] * termC) - termA + termB);
				double sumA = corrA + productBC;
				double diffA = corrA - productBC;
				double sumB = corrB + productCA;
				double diffB = corrB - productCA;
				double sumC = corrC + productAB;
				double diffC = corrC - productAB;
				double coefA = weightA + corrC - corrB;
				double coefB = weightB + corrA - corrC;
				double coefC = weightC + corrB - corrA;
				double slopeXA = (dx[2] * sumC) + (dx[1] * diffB);
				double slopeXB = (dx[0] * sumA) + (dx[2] * diffC);
				double slopeXC = (dx[1] * sumB) + (dx[0] * diffA);
				double slopeYA = (dy[2] * sumC) + (dy[1] * diffB);
				double slopeYB = (dy[0] * sumA) + (dy[2] * diffC);
				double slopeYC = (dy[1] * sumB) + (dy[0] * diffA);

				// Calculate the interpolated value. Note that the Barycentric coordinates sum to 1.
				double slopeTerm = (slopeXA * vertexA.SlopeX + slopeXB * vertexB.SlopeX + slopeXC * vertexC.SlopeX + slopeYA * vertexA.SlopeY + slopeYB * vertexB.SlopeY + slopeYC * vertexC.SlopeY) / 2;
				if((0 == slopeTerm) && (vertexA.Height == vertexB.Height) && (vertexB.Height == vertexC.Height))
					return vertexA.Height;
				return (coefA * vertexA.Height) + (coefB * vertexB.Height) + (coefC * vertexC.Height) + slopeTerm;
			}
		}
	}
}
