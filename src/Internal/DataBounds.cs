namespace ChartDirector.Internal
{
	// A bounding box that can be expanded to include points.
	internal class DataBounds
	{
		/// <summary>
		/// The bounds start inverted so the first Include sets all four. With no points, MinX stays
		/// above MaxX.
		/// </summary>
		internal int MinX = int.MaxValue;
		internal int MinY = int.MaxValue;
		internal int MaxX = -int.MaxValue;
		internal int MaxY = -int.MaxValue;

		internal void Include(int x, int y)
		{
			if (this.MinX > x)
				this.MinX = x;
			if (this.MaxX < x)
				this.MaxX = x;

			if (this.MinY > y)
				this.MinY = y;
			if (this.MaxY < y)
				this.MaxY = y;
		}
	}
}
