/*
 * Abstract base whose subclasses supply two integer queries and render onto a DrawArea at x, y.
 */
namespace ChartDirector.Internal
{
	internal abstract class DrawLayer
	{
		internal abstract int GetZOrder();

		internal abstract int GetLayerCount();

		internal abstract void Render(DrawArea area, int x, int y);

		protected DrawLayer()
		{
		}
	}
}
