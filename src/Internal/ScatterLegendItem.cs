/*
 * Wraps a 3D scatter data group as a fixed-size legend icon. Rendering hands the given position
 * and the stored width and height to the group's DrawSymbol.
 */
namespace ChartDirector.Internal {
    //
    // A legend icon that draws the symbol of a 3D scatter data group.
    //
    class ScatterLegendItem : DrawLayer {
        private ThreeDScatterGroup group;
        private int width;
        private int height;

        internal ScatterLegendItem(ThreeDScatterGroup group, int width, int height) {
            this.group = group;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// These two overrides return the stored icon width and height respectively.
        /// </summary>
        internal override int GetZOrder() { return this.width; }

        internal override int GetLayerCount() { return this.height; }

        internal override void Render(DrawArea d, int x, int y) {
            this.group.DrawSymbol(d, x, y, this.width, this.height);
        }
    }
}
