/*
 * Presents an existing DrawArea as a layer that reports the source's width and height, and renders
 * by cloning the source into the target at (x, y).
 */
namespace ChartDirector.Internal
{
	internal class AreaTile : DrawLayer
	{
		private DrawArea source;

		internal AreaTile(DrawArea area)
		{
			source = area;
		}

		internal override int GetZOrder()
		{
			return source.getWidth();
		}

		internal override int GetLayerCount()
		{
			return source.getHeight();
		}

		internal override void Render(DrawArea area, int x, int y)
		{
			source.clone(area, x, y, 7);
		}
	} // AreaTile
} // ChartDirector.Internal
