/*
 * A fixed-size layer that draws either an ellipse or a polygon shape inside a width × height tile
 * whose top-left corner is (x, y).
 */
namespace ChartDirector.Internal
{
	internal class ImageTile : DrawLayer
	{
		private int[] shape;
		private int width;
		private int height;
		private int fillColor;
		private int edgeColor;

		internal ImageTile(int[] shapeData, int tileWidth, int tileHeight, int fill, int edge)
		{
			shape = shapeData;
			width = tileWidth;
			height = tileHeight;
			fillColor = fill;
			edgeColor = edge;
		}

		internal override int GetZOrder()
		{
			return width;
		}

		internal override int GetLayerCount()
		{
			return height;
		}

		internal override void Render(DrawArea area, int x, int y)
		{
			// A missing shape, or one with fewer than six values, gives an ellipse inscribed in
			// the tile. For width 11 and height 9, the ellipse is centred at (x+5, y+4) with radii
			// 5 and 4.
			if (shape == null || shape.Length < 6)
			{
				area.circle(x + (width - 1) / 2, y + (height - 1) / 2, (width - 1) / 2, (height - 1) / 2, edgeColor, fillColor);
				return;
			}
			// The shape is anchored at the horizontal middle of the tile's bottom row and scaled
			// by (width−1)/1000 and (height−1)/1000.
			area.DrawPolyShape(shape, x + (width - 1) * 0.5, y + height - 1, 0, (width - 1) / 1000.0, (height - 1) / 1000.0, edgeColor, fillColor);
		}
	} // ImageTile
} // ChartDirector.Internal
