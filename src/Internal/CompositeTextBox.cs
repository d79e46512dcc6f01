/*
 * Groups text boxes so they act as one. Invalidation is forwarded to every child, and the reported
 * width and height are the largest among the children, or 0 when there are none. Children join and
 * leave through AddChild and RemoveChild.
 */
namespace ChartDirector.Internal
{
	internal class CompositeTextBox : TextBoxImpl2
	{
		internal CompositeTextBox(DrawArea area) : base(area)
		{
		}

		/// <summary>
		/// There is no duplicate check, so a box added twice is invalidated twice and must be
		/// removed twice.
		/// </summary>
		internal void AddChild(TextBoxImpl2 child)
		{
			children.Add(child);
		}

		internal void RemoveChild(TextBoxImpl2 child)
		{
			children.Remove(child);
		}

		internal override void invalidate()
		{
			for (int i = 0; i < children.Count; ++i)
			{
				children[i].invalidate();
			}
		}

		public override int getWidth()
		{
			int width = 0;
			for (int i = 0; i < children.Count; ++i)
			{
				width = System.Math.Max(width, children[i].getWidth());
			}
			return width;
		}

		public override int getHeight()
		{
			int height = 0;
			for (int i = 0; i < children.Count; ++i)
			{
				height = System.Math.Max(height, children[i].getHeight());
			}
			return height;
		}

		/// <summary>
		/// Field initializers run before the base constructor, so this list already exists while
		/// base(area) runs.
		/// </summary>
		private System.Collections.Generic.List<TextBoxImpl2> children = 
			new System.Collections.Generic.List<TextBoxImpl2>();
	} // CompositeTextBox
} // ChartDirector.Internal
