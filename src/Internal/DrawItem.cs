/*
 * Base for drawable items that are sorted before drawing. CompareTo orders items by ascending
 * depth. Depths within 1e-10 of each other fall back to priority, with the higher priority first.
 */
namespace ChartDirector.Internal
{
	internal abstract class DrawItem : System.IComparable<DrawItem>
	{
		internal const int LayerBack = 0;
		internal const int LayerMiddle = 1;
		internal const int LayerFront = 2;
		private int priority;
		private double depth;

		internal DrawItem(int itemPriority, double itemDepth)
		{
			priority = itemPriority;
			depth = itemDepth;
		}

		internal abstract void Draw(DrawArea area);

		private bool IsBefore(DrawItem other)
		{
			// Example: for two items at depth 5.0 with priorities 2 and 0, the priority-2 item is
			// before the other, so its CompareTo returns -1.
			if (System.Math.Abs(depth - other.depth) < 0.0000000001)
			{
				return other.priority < this.priority;
			}
			return depth < other.depth;
		}

		public virtual int CompareTo(DrawItem other)
		{
			if (IsBefore(other))
			{
				return -1;
			}
			if (other.IsBefore(this))
			{
				return 1;
			}
			return 0;
		}
	} // DrawItem
} // ChartDirector.Internal
