/*
 * A text box that joins a CompositeTextBox on construction and falls back to it for text. getText
 * uses its own text, else the composite's, and passes it through the formatter with the stored
 * context. Detach takes it back out of the composite.
 */
namespace ChartDirector.Internal
{
	internal class FormattedTextBox : TextBoxImpl2
	{
		internal FormattedTextBox(DrawArea area, CompositeTextBox box, FormatHandler handler, object context) : base(area)
		{
			defaultBox = box;
			formatter = handler;
			formatContext = context;
			box.AddChild(this);
		}

		internal void Detach()
		{
			defaultBox.RemoveChild(this);
		}

		internal override TextBoxImpl2 getDefault()
		{
			return defaultBox;
		}

		internal override string getText()
		{
			string text = base.getText();
			if (MathUtil.IsNullOrEmpty(text))
			{
				text = defaultBox.getText();
			}
			// Empty text or the literal "{none}" yields null, and the formatter is not called.
			if (MathUtil.IsNullOrEmpty(text) || text == "{none}")
			{
				return null;
			}
			return formatter(text, formatContext);
		}

		private CompositeTextBox defaultBox;
		private FormatHandler formatter;
		private object formatContext;
	} // FormattedTextBox
} // ChartDirector.Internal
