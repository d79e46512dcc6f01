/*
 * Projects a small 3D scene onto a 2D drawing area and shades and outlines its faces. Points are
 * registered in three lists as mutable vectors that callers keep references to. ProcessPoints then
 * rewrites them in place, so the same objects hold projected coordinates afterwards; it should run
 * once, after the origin, transform and focal distance are set. Edges join points, faces join
 * edges, and CreateFace hands each face to its edges so that BuildOutline can walk from face to
 * face across shared edges.
 */
namespace ChartDirector.Internal
{
    using ChartDirector;
    using System;
    using System.Collections.Generic;

    internal class Scene3D
    {
        internal const double Epsilon = 0.001;
        private double originX;
        private double originY;
        private double originZ;
        private Matrix3 transform;
        private Matrix3 normalTransform;
        /// <summary>
        /// Positions that get the origin shift, the transform and the perspective division.
        /// </summary>
        private List<Vector3> primaryPoints;
        /// <summary>
        /// Vectors that get the transform only, without origin shift or perspective.
        /// </summary>
        private List<Vector3> secondaryPoints;
        /// <summary>
        /// Normal vectors, turned by the normal transform and renormalized.
        /// </summary>
        private List<Vector3> tertiaryPoints;
        private double ambientWeight;
        private double lightWeight;
        private Vector3 lightDirection;
        private Vector3 viewDirection;
        private double focalDistance;
        private double scaleX;
        private double scaleY;
        private double offsetX;
        private double offsetY;

        internal Scene3D()
        {
            this.primaryPoints = new List<Vector3>();
            this.secondaryPoints = new List<Vector3>();
            this.tertiaryPoints = new List<Vector3>();
            this.ambientWeight = 0.5;
            this.lightWeight = 0.5;
            this.lightDirection = new Vector3(0.0, 0.0, 1.0).Normalize();
            this.viewDirection = new Vector3(0.0, 0.0, 1.0).Normalize();
            // Far above the 1000000 threshold in ProjectPoint, so no perspective is applied until
            // SetFocalDistance sets a nearer value.
            this.focalDistance = 1E+100;
            this.scaleX = 1.0;
            this.scaleY = 1.0;
        }

        /// <summary>
        /// MapX and MapY apply x * scaleX + offsetX and y * scaleY + offsetY to projected
        /// coordinates.
        /// </summary>
        internal void SetViewport(double scaleX, double scaleY, double offsetX, double offsetY)
        {
            this.scaleX = scaleX;
            this.scaleY = scaleY;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        internal void SetLightDirection(double x, double y, double z)
        {
            this.lightDirection = new Vector3(x, y, z).Normalize();
        }

        internal void SetViewDirection(double x, double y, double z)
        {
            this.viewDirection = new Vector3(x, y, z).Normalize();
        }

        internal Vector3 AddPrimaryPoint(double x, double y, double z)
        {
            Vector3 point = new Vector3(x, y, z);
            this.primaryPoints.Add(point);
            return point;
        }

        internal Vector3 AddSecondaryPoint(double x, double y, double z)
        {
            Vector3 point = new Vector3(x, y, z);
            this.secondaryPoints.Add(point);
            return point;
        }

        internal Vector3 AddTertiaryPoint(double x, double y, double z)
        {
            Vector3 point = new Vector3(x, y, z);
            this.tertiaryPoints.Add(point);
            return point;
        }

        internal Segment CreateEdge(Vector3 start, Vector3 end, int color)
        {
            return new Segment(start, end, color);
        }

        /// <summary>
        /// Builds the face and passes it to each edge's SetFace; normals may be null, as in the
        /// overload below.
        /// </summary>
        internal SurfacePolygon CreateFace(Segment[] edges, Vector3[] normals, int color)
        {
            SurfacePolygon face = new SurfacePolygon(edges, normals, color);
            for (int i = 0; i < edges.Length; i++)
            {
                edges[i].SetFace(face);
            }
            return face;
        }

        internal SurfacePolygon CreateFace(Segment[] edges, int color)
        {
            return this.CreateFace(edges, null, color);
        }

        internal void SetOrigin(double x, double y, double z)
        {
            this.originX = x;
            this.originY = y;
            this.originZ = z;
        }

        /// <summary>
        /// Normals use the inverse transpose of the transform, which keeps them perpendicular to
        /// surfaces under non-uniform scaling.
        /// </summary>
        internal void SetTransform(Matrix3 matrix)
        {
            this.transform = new Matrix3(matrix);
            this.normalTransform = new Matrix3(matrix).Invert().Transpose();
        }

        internal Matrix3 GetTransform()
        {
            return this.transform;
        }

        internal void SetFocalDistance(double distance)
        {
            this.focalDistance = distance;
        }

        internal double GetFocalDistance()
        {
            return this.focalDistance;
        }

        /// <summary>
        /// Mutates every registered vector in place; a second call would shift and transform the
        /// same points again.
        /// </summary>
        internal void ProcessPoints()
        {
            for (int i = 0; i < this.primaryPoints.Count; i++)
            {
                this.ProjectPoint(this.primaryPoints[i]);
            }
            for (int j = 0; j < this.secondaryPoints.Count; j++)
            {
                this.ApplyTransform(this.secondaryPoints[j]);
            }
            for (int k = 0; k < this.tertiaryPoints.Count; k++)
            {
                this.ApplyNormalTransform(this.tertiaryPoints[k]);
            }
        }

        /// <summary>
        /// Shifts by the origin, applies the transform, then scales X and Y by focal / (focal - Z)
        /// when the focal distance is below 1000000.
        /// </summary>
        internal Vector3 ProjectPoint(Vector3 point)
        {
            point.Add(this.originX, this.originY, this.originZ);
            if (this.transform != null)
            {
                this.transform.TransformVector(point);
            }
            if (this.focalDistance < 1000000.0)
            {
                // For example focal 10 and Z 5 give factor 2; a point exactly at the focal plane
                // gets a fixed factor of 100 to avoid dividing by zero.
                double num = (this.focalDistance == point.Z) ? 100.0 : (this.focalDistance / (this.focalDistance - point.Z));
                point.X *= num;
                point.Y *= num;
            }
            return point;
        }

        internal Vector3 ApplyTransform(Vector3 point)
        {
            if (this.transform != null)
            {
                this.transform.TransformVector(point);
            }
            return point;
        }

        internal Vector3 ApplyNormalTransform(Vector3 normal)
        {
            if (this.normalTransform != null)
            {
                // Transforming can change a normal's length, so it is normalized again.
                this.normalTransform.TransformVector(normal).Normalize();
            }
            return normal;
        }

        internal double MapX(double x)
        {
            return ((x * this.scaleX) + this.offsetX);
        }

        internal double MapY(double y)
        {
            return ((y * this.scaleY) + this.offsetY);
        }

        /// <summary>
        /// Uses only X and Y; Z has no effect on the drawn line.
        /// </summary>
        internal void DrawLine(DrawArea area, Vector3 from, Vector3 to, int color, int width)
        {
            area.line(this.MapX(from.X), this.MapY(from.Y), this.MapX(to.X), this.MapY(to.Y), color, width);
        }

        /// <summary>
        /// Phong-style shading: weighted ambient, plus diffuse from normal dot light, plus specular
        /// from the view direction against the mirrored light direction raised to shininess.
        /// </summary>
        internal double ComputeLighting(Vector3 normal, double ambient, double diffuse, double specular, double shininess)
        {
            double num = this.ambientWeight * ambient;
            double num2 = normal.Dot(this.lightDirection);
            // When the sign of normal dot light opposes the sign of diffuse, only the ambient term
            // is returned; a negative diffuse therefore lights surfaces that face away from the
            // light.
            if (((num2 < 0.0) && (diffuse >= 0.0)) || ((num2 > 0.0) && (diffuse < 0.0)))
            {
                return num;
            }
            num += (num2 * diffuse) * this.lightWeight;
            // Reflection of the light direction about the normal is 2(N.L)N - L; with normal,
            // light and view all (0,0,1) this gives reflection 1 and result 0.5a + 0.5d + 0.5s.
            double num3 = 2.0 * num2;
            double reflection = this.viewDirection.Dot((num3 * normal.X) - this.lightDirection.X, (num3 * normal.Y) - this.lightDirection.Y, (num3 * normal.Z) - this.lightDirection.Z);
            if (reflection > 0.0)
            {
                num += ((Math.Pow(reflection, shininess) * specular) * this.lightWeight);
            }
            return num;
        }

        /// <summary>
        /// Merges the front-facing faces that can be reached from the first one across shared edges
        /// into one ordered loop of boundary edges; returns null when no face faces front or fewer
        /// than three edges remain.
        /// </summary>
        internal List<Segment> BuildOutline(List<SurfacePolygon> faces)
        {
            HashSet<SurfacePolygon> pending = new HashSet<SurfacePolygon>();
            for (int i = 0; i < faces.Count; i++)
            {
                SurfacePolygon face = faces[i];
                if (face.IsFrontFacing())
                {
                    pending.Add(face);
                }
            }
            if (pending.Count == 0)
            {
                return null;
            }
            List<Segment> list = null;
            // The loop is seeded with the edges of the first front-facing face in list order.
            for (int j = 0; j < faces.Count; j++)
            {
                SurfacePolygon face2 = faces[j];
                if (pending.Contains(face2))
                {
                    list = new List<Segment>(face2.Vertices);
                    pending.Remove(face2);
                    break;
                }
            }
            // Walks the loop while front faces remain; faces not reachable through edges in the
            // loop stay unmerged.
            for (int k = 0; (k < list.Count) && (0 < pending.Count); k++)
            {
                Segment segment = list[k];
                if ((segment.leftFace != null) && (segment.rightFace != null))
                {
                    SurfacePolygon neighbour = null;
                    if (pending.Contains(segment.leftFace))
                    {
                        neighbour = segment.leftFace;
                    }
                    else if (pending.Contains(segment.rightFace))
                    {
                        neighbour = segment.rightFace;
                    }
                    if (neighbour != null)
                    {
                        pending.Remove(neighbour);
                        Segment[] edges = neighbour.Vertices;
                        // A neighbour that does not list this edge is removed from pending without
                        // merging its edges.
                        int index = Array.IndexOf<Segment>(edges, segment);
                        if (index >= 0)
                        {
                            // Replaces the shared edge with the neighbour's other edges, in the
                            // neighbour's order starting after the shared edge; stepping k back
                            // makes the next pass examine the first inserted edge.
                            list.RemoveAt(k);
                            k--;
                            for (int n = 1; n < edges.Length; n++)
                            {
                                list.Insert(k + n, edges[(index + n) % edges.Length]);
                            }
                        }
                    }
                }
            }
            if (list.Count < 3)
            {
                return null;
            }
            // Two equal edges next to each other, including the last and first, are an interior
            // edge traversed both ways and cancel; for example [a, b, c, c, d] becomes [a, b, d].
            int prev = list.Count - 1;
            int remaining = list.Count;
            for (int i6 = 0; (i6 < list.Count) && (list[i6] != null); i6++)
            {
                if (list[i6] != list[prev])
                {
                    prev = i6;
                    continue;
                }
                list[i6] = null;
                list[prev] = null;
                // Stops once fewer than two edges are left, since no pair can cancel.
                if ((remaining -= 2) < 2)
                {
                    break;
                }
                // Moves prev back, wrapping to the end, to the nearest edge not yet cancelled.
                while (list[prev] == null)
                {
                    prev = (prev <= 0) ? (list.Count - 1) : (prev - 1);
                }
            }
            if (remaining < 3)
            {
                return null;
            }
            // Packs the remaining edges to the front in order and trims the tail to remaining.
            if (remaining != list.Count)
            {
                int count = 0;
                for (int i8 = 0; i8 < list.Count; i8++)
                {
                    if (list[i8] != null)
                    {
                        list[count++] = list[i8];
                    }
                }
                list.RemoveRange(remaining, list.Count - remaining);
            }
            return list;
        }
    }

    /// <summary>
    /// Mutable 3D vector whose operations change the instance and return it for chaining; Clone
    /// gives an independent copy.
    /// </summary>
    internal class Vector3
    {
        internal double X;
        internal double Y;
        internal double Z;

        internal Vector3(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        internal Vector3 Add(double dx, double dy, double dz)
        {
            this.X += dx;
            this.Y += dy;
            this.Z += dz;
            return this;
        }

        internal double Length()
        {
            return Math.Sqrt(this.Dot(this));
        }

        /// <summary>
        /// A zero-length vector is returned unchanged, not divided by zero.
        /// </summary>
        internal Vector3 Normalize()
        {
            double num = this.Length();
            return ((num == 0.0) ? this : this.Scale(1.0 / num));
        }

        internal Vector3 Scale(double factor)
        {
            this.X *= factor;
            this.Y *= factor;
            this.Z *= factor;
            return this;
        }

        internal Vector3 AddScaled(Vector3 v, double factor)
        {
            return this.AddScaled(v.X, v.Y, v.Z, factor);
        }

        internal Vector3 Add(Vector3 v)
        {
            return this.AddScaled(v, 1.0);
        }

        internal Vector3 AddScaled(double dx, double dy, double dz, double factor)
        {
            this.X += dx * factor;
            this.Y += dy * factor;
            this.Z += dz * factor;
            return this;
        }

        internal Vector3 Add2(double dx, double dy, double dz)
        {
            return this.AddScaled(dx, dy, dz, 1.0);
        }

        internal double Dot(Vector3 v)
        {
            return (this.Dot(v.X, v.Y, v.Z));
        }

        internal double Dot(double x, double y, double z)
        {
            return ((this.X * x) + (this.Y * y) + (this.Z * z));
        }

        internal Vector3 Cross(Vector3 v)
        {
            return this.CrossInPlace(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Replaces this vector with its cross product with (x, y, z); new X and Y are held in
        /// locals because the new Z still needs the old X and Y.
        /// </summary>
        internal Vector3 CrossInPlace(double x, double y, double z)
        {
            double newX = this.Y * z - this.Z * y;
            double newY = this.Z * x - this.X * z;
            this.Z = this.X * y - this.Y * x;
            this.X = newX;
            this.Y = newY;
            return this;
        }

        internal Vector3 Clone()
        {
            return new Vector3(X, Y, Z);
        }

        /// <summary>
        /// Formats each component with four decimals, as (x,y,z).
        /// </summary>
        public override string ToString()
        {
            return (("(" + this.X.ToString("F4") + "," + this.Y.ToString("F4") + "," + this.Z.ToString("F4") + ")"));
        }
    }
}
