namespace ChartDirector.Internal {
    //
    // A linear face light model.
    //
    class LinearLightingShader : ISurfaceShader {
        private Vector3 lightSource;
        private Vector3 lightTarget;
        private int[] colorTable;

        //
        // Construct the lighting model.
        //
        // source Position of light source.
        // target Point the light is directed at.
        // colors Color table.
        //
        internal LinearLightingShader(Vector3 source, Vector3 target, int[] colors) {
            this.lightSource = source;
            this.lightTarget = target;
            this.colorTable = colors;
        }


        public int ComputeColor(Scene3D scene, DrawArea d, SurfacePolygon face) {
            double dx = lightTarget.X - this.lightSource.X;
            double dy = lightTarget.Y - this.lightSource.Y;
            double dz = lightTarget.Z - this.lightSource.Z;
            Vector3 n = face.ComputeNormal();
            double cx = dy * n.Z - dz * n.Y;
            double cy = dz * n.X - dx * n.Z;

            //
            // Find the nearest point from the light source to the face.
            //
            double dot = dx * cx + dy * cy;
            double cross = dx * cy - dy * cx;
            double lengthD = dx * dx + dy * dy;
            double lengthC = cx * cx + cy * cy;
            double scale = cross / (lengthD * lengthC);
            double offsetX = (dx * cross + dy * dot) * scale;
            double offsetY = (-dx * dot + dy * cross) * scale;

            return d.linearLightingColor(this.colorTable, null, face.FillColor,
                (int)scene.MapX(this.lightSource.X), (int)scene.MapY(this.lightSource.Y),
                (int)scene.MapX(this.lightSource.X + offsetX), (int)scene.MapY(this.lightSource.Y + offsetY));
        }

        public void ReleaseColor(DrawArea d, int color) { d.freeColor(color); }
    }
}
