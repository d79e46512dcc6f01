namespace ChartDirector.Internal {
    //
    // A face is a simple polygon.
    //
    class SurfacePolygon {
        internal Segment[] Vertices;
        internal Vector3[] VertexNormals;
        internal int LayerIndex;
        internal int FillColor;
        internal double AmbientCoef;
        internal double DiffuseCoef;
        internal double SpecularCoef;
        internal double ShininessCoef;
        internal ISurfaceShader Shading;
        internal int ShadingStyle;
        private Vector3 normal;
        internal bool IsDrawn;

        //
        // Construct a face.
        //
        internal SurfacePolygon(Segment[] edges, Vector3[] normals, int color) {
            //
            // The edges of the face.
            //
            this.Vertices = (Segment [])edges.Clone();

            //
            // The normal vectors at the vertices. Can be null if the face is flat.
            //
            this.VertexNormals = MathUtil.ArrayLength(normals) == 0 ? null : (Vector3 [])normals.Clone();

            this.LayerIndex = -1;

            //
            // The base color of the face.
            //
            this.FillColor = color;

            //
            // The lighting model is used for plugging in custom lighting effects.
            //
            this.Shading = null;

            //
            // The lighting parameters.
            //
            this.AmbientCoef = 1;
            this.DiffuseCoef = 1;
            this.SpecularCoef = 0;
            this.ShininessCoef = 0;

            this.ShadingStyle = 0;
        }
        //
        // Set the lighting parameters of a facet.
        //
        internal void SetLighting(double ambient, double diffuse, double specular,
            double shininess) {

            if (ambient >= 0) this.AmbientCoef = ambient;
            if (diffuse >= 0) this.DiffuseCoef = diffuse;
            if (specular >= 0) this.SpecularCoef = specular;
            if (shininess >= 0) this.ShininessCoef = shininess;
        }

        //
        // Set a face to use a lighting model.
        //
        internal void SetShading(ISurfaceShader shading) { this.Shading = shading; }

        //
        // Get the normal vector to the face.
        //
        internal Vector3 ComputeNormal() {
            if (this.normal == null) {
                Vector3 previous = this.Vertices[0].SharedPoint(this.Vertices[this.Vertices.Length - 1]);
                double nx = 0;
                double ny = 0;
                double nz = 0;
                for (int i = 0; i < this.Vertices.Length; ++i) {
                    Vector3 current = this.Vertices[i].SharedPoint(this.Vertices[(i + 1) %
                        this.Vertices.Length]);
                    nx += (previous.Y - current.Y) * (previous.Z + current.Z);
                    ny += (previous.Z - current.Z) * (previous.X + current.X);
                    nz += (previous.X - current.X) * (previous.Y + current.Y);
                    previous = current;
                }

                this.normal = new Vector3(nx, ny, nz).Normalize();
            }

            return this.normal;
        }

        //
        // Determine if a face faces to the front.
        //
        internal bool IsFrontFacing() { return this.ComputeNormal().Z > 0.001; }

        //
        // Determine if a face faces to the back.
        //
        internal bool IsBackFacing() { return this.ComputeNormal().Z < 0.001; }

        //
        // Draw the face.
        //
        internal void Draw(Scene3D scene, DrawArea d) {
            this.IsDrawn = true;

            //
            // Project the polygon to screen space
            //
            double[] xCoor = new double[this.Vertices.Length];
            double[] yCoor = new double[xCoor.Length];
            for (int i = 0; i < this.Vertices.Length; ++i) {
                Segment current = this.Vertices[i];
                Segment previous = this.Vertices[i == 0 ? this.Vertices.Length - 1 : i -
                    1];
                Vector3 p = current.SharedPoint(previous);
                xCoor[i] = scene.MapX(p.X);
                yCoor[i] = scene.MapY(p.Y);
            }

            //
            // Find the brightness of the face.
            //
            if (MathUtil.ArrayLength(this.VertexNormals) == this.Vertices.Length) {
                double firstBrightness = 0;
                double previousBrightness = 0;
                for (int i = 0; i < this.Vertices.Length; ++i) {
                    double brightness = scene.ComputeLighting(this.VertexNormals[i], this.AmbientCoef,
                        this.DiffuseCoef, this.SpecularCoef, this.ShininessCoef);
                    if (i >= 2) {
                        //
                        // Draw the face as a fan of triangles with the brightness
                        // interpolated between the vertices.
                        //
                        d.DrawPolygonPoint(xCoor[0], yCoor[0], firstBrightness, xCoor[i - 1], yCoor[i
                            - 1], previousBrightness, xCoor[i], yCoor[i], brightness, this.FillColor);
                    }
                    previousBrightness = brightness;
                    if (i == 0) firstBrightness = brightness;
                }
            } else {
                int color;
                if (this.Shading != null) {
                    color = this.Shading.ComputeColor(scene, d, this);
                } else {
                    double brightness = scene.ComputeLighting(ComputeNormal(), this.AmbientCoef,
                        this.DiffuseCoef, this.SpecularCoef, this.ShininessCoef);
                    color = d.adjustBrightness(this.FillColor, brightness);
                }

                //
                // Draw the face
                //
                d.DrawPolygonRaw(xCoor, yCoor, color);
                if (this.Shading != null) this.Shading.ReleaseColor(d, color);
            }
        }

        //
        // Draw the joining lines
        //
        internal void DrawOutline(SegmentChainer chainer, Scene3D scene) {
            bool smooth = MathUtil.ArrayLength(this.VertexNormals) == this.Vertices.Length &&
                this.LayerIndex > 0;
            bool front = this.IsFrontFacing();
            for (int i = 0; i < this.Vertices.Length; ++i) {
                Segment edge = this.Vertices[i];
                if (edge.index == -16777216 || edge.visited)
                    //
                    // The line is not drawn as it has already been drawn.
                    //
                    continue;

                SurfacePolygon other = ReferenceEquals(edge.leftFace, this) ? edge.rightFace : edge.leftFace;
                if (other != null) {
                    //
                    // Leave the line to the other face unless the other face is
                    // already drawn, or this face faces the front while the
                    // other face does not.
                    //
                    if (!other.IsDrawn && (!front || other.IsFrontFacing())) continue;

                    //
                    // Smoothly shaded faces in the same layer that face the
                    // view point in the same way do not need the lines drawn.
                    //
                    if (smooth && other != null && this.LayerIndex == other.LayerIndex && front ==
                        other.IsFrontFacing()) continue;
                }

                Vector3 p1 = edge.SharedPoint(this.Vertices[(i + 1) % this.Vertices.Length]);
                Vector3 p0 = ReferenceEquals(edge.end, p1) ? edge.start :
                    edge.end;
                chainer.AddSegment(scene.MapX(p0.X), scene.MapY(p0.Y),
                    scene.MapX(p1.X), scene.MapY(p1.Y));

                //
                // Mark the line as already drawn
                //
                edge.visited = true;
            }
        }
    }
}
