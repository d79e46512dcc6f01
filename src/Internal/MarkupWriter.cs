using System;
using System.Text;
using System.Drawing;

namespace ChartDirector.Internal
{
	/// <summary>
	/// This class is part of the implementation classes of ChartDirector. Do not use.
	/// </summary>
	internal class MarkupWriter
	{
		private StringBuilder buffer = new StringBuilder(1024);

		// Elements for this XML generator
		private const int MaxDepth = 20;
		private string[] elementNames = new string[MaxDepth];
		private bool[] elementHasContent = new bool[MaxDepth];
		private int depth = -1;

		// Internal methods
		internal MarkupWriter AppendText(string text)
		{	// Insert a string with no escaping
			this.buffer.Append(text);
			return this;
		}

		internal MarkupWriter AppendChar(char ch)
		{	// Insert a char with no escaping
			this.buffer.Append(ch);
			return this;
		}

		internal MarkupWriter AppendInt(int value)
		{	// An integer
			this.buffer.Append(value);
			return this;
		}

		internal MarkupWriter AppendDouble(double value)
		{	// An double or inf or -inf
			return this.AppendText(MathUtil.b(value));
		}

		internal MarkupWriter AppendDouble(double value, int digits)
		{	// A double with the specified number of digits
			return this.AppendText(MathUtil.a(value, digits));
		}

		internal MarkupWriter AppendInteger(int value)
		{	// Insert an integer
			return this.AppendInt(value);
		}

		internal MarkupWriter AppendRounded(double value)
		{	// Insert a double rounded to 3 decimal places
			return this.AppendDouble(Math.Round(value, 3));
		}

		// Start of element content
		private MarkupWriter AppendContent(string text)
		{
			if (this.depth >= 0 && !this.elementHasContent[this.depth])
			{
				this.AppendChar('>');
				this.elementHasContent[this.depth] = true;
			}
			return this.AppendText(text);
		}

		internal MarkupWriter AppendEncodedText(string text)
		{	// Element content (HTML escaped)
			char[] chars = null;
			char previous = ' ';
			for (int index = 0; index < text.Length; index++)
			{
				char current = text[index];
				if ((current == ' ') && (previous == ' '))
				{
					if (chars == null)
					{
						chars = text.ToCharArray();
					}
					current = chars[index] = (char)160;
				}
				previous = current;
			}
			if (chars != null)
			{
				text = new string(chars);
			}
			return this.AppendContent(System.Web.HttpUtility.HtmlEncode(text));
		}

		// Start element
		internal MarkupWriter StartElement(string elementName, string elementId)
		{
			// Only store the element for max 20 levels
			if (this.depth >= 0 && !this.elementHasContent[this.depth])
			{
				// Close the start tag of the parent element
				this.AppendChar('>');
				this.elementHasContent[this.depth] = true;
			}

			// Add the element to the stack
			if (this.depth < (MaxDepth - 1))
			{
				this.depth++;
				this.elementNames[this.depth] = elementName;
				this.elementHasContent[this.depth] = false;

				this.AppendChar('<').AppendText(elementName);
				if (!MathUtil.IsNullOrEmpty(elementId))
				{
					this.AppendAttribute("id", elementId);
				}
			}

			return this;
		}

		internal MarkupWriter StartElement(string elementName, long elementId)
		{	// Using long id for id
			if (elementId < 0)
			{
				return this.StartElement(elementName);
			}
			return this.StartElement(elementName, ("b" + elementId));
		}

		internal MarkupWriter StartElement(string elementName)
		{	// Element with no ID
			return this.StartElement(elementName, (string)null);
		}

		// Attribute
		internal MarkupWriter AppendAttribute(string name, string value)
		{
			this.AppendChar(' ').AppendText(name).AppendChar('=').AppendChar('\'').AppendText(value).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendIntAttribute(string name, int value)
		{
			this.AppendChar(' ').AppendText(name).AppendChar('=').AppendChar('\'').AppendInt(value).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendDoubleAttribute(string name, double value)
		{
			this.AppendChar(' ').AppendText(name).AppendChar('=').AppendChar('\'').AppendDouble(value).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendDoubleAttribute(string name, double value, int digits)
		{
			this.AppendChar(' ').AppendText(name).AppendChar('=').AppendChar('\'').AppendDouble(value, digits).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendIntegerAttribute(string name, int value)
		{
			this.AppendChar(' ').AppendText(name).AppendChar('=').AppendChar('\'').AppendInteger(value).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendRoundedAttribute(string name, double value)
		{
			this.AppendChar(' ').AppendText(name).AppendChar('=').AppendChar('\'').AppendRounded(value).AppendChar('\'');
			return this;
		}

		// Href attribute
		internal MarkupWriter AppendHref(string url)
		{
			return this.AppendAttribute("xlink:href", url);
		}

		// ID for this object
		internal MarkupWriter AppendHref(long objectId)
		{
			return this.AppendHref("#b" + objectId);
		}

		// URL
		internal MarkupWriter AppendUrlAttribute(string name, string url)
		{
			return this.AppendAttribute(name, "url(" + url + ")");
		}

		// URL pointing to an object
		internal MarkupWriter AppendIdAttribute(string name, long objectId)
		{
			return this.AppendUrlAttribute(name, "#b" + objectId);
		}

		// Rectangle/svg element
		internal MarkupWriter AppendRect(double x, double y, double width, double height)
		{
			return this.AppendRoundedAttribute("x", x).AppendRoundedAttribute("y", y).AppendDoubleAttribute("width", Math.Max(0d, width)).AppendDoubleAttribute(
				"height", Math.Max(0d, height));
		}

		// Close element
		internal MarkupWriter CloseElement()
		{
			if (this.depth >= 0)
			{
				if (this.elementHasContent[this.depth])
				{
					this.AppendChar('<').AppendChar('/').AppendText(this.elementNames[this.depth]).AppendChar('>');
				}
				else
				{
					this.AppendChar('/').AppendChar('>');
				}
				this.depth--;
			}
			return this;
		}

		// Close all
		internal MarkupWriter CloseAll()
		{
			while (this.depth >= 0)
			{
				this.CloseElement();
			}
			return this;
		}

		// The XML string
		public override string ToString()
		{
			this.CloseAll();
			return this.buffer.ToString();
		}

		internal string GetMarkup()
		{	// Get the string now, without closing all elements
			if (this.depth >= 0 && !this.elementHasContent[this.depth])
			{
				this.AppendChar('>');
				this.elementHasContent[this.depth] = true;
			}
			return this.buffer.ToString();
		}
	}

	/// <summary>
	/// This class is part of the implementation classes of ChartDirector. Do not use.
	/// </summary>
	internal abstract class ChartObject
	{
		private long id; // ID of this element

		internal ChartObject()
		{
			this.id = SvgCanvas.NextId();
		}

		internal long GetId()
		{
			return this.id;
		}

		internal abstract void Draw(SvgCanvas drawArea, MarkupWriter img, long tag, string transform);

		internal virtual string GetLink(SvgCanvas drawArea)
		{
			return null;
		}

		internal void DrawWithLink(SvgCanvas drawArea, MarkupWriter img, long tag, string transform, string elementName, string transformAttribute)
		{
			long targetId = this.GetId();
			if (transform != null)
			{
				targetId = SvgCanvas.NextId();
				MarkupWriter writer = new MarkupWriter();
				writer.StartElement(elementName, targetId).AppendHref(this.GetId()).AppendAttribute(transformAttribute, transform);
				drawArea.AddDefinition(writer);
			}
			drawArea.WriteFillStroke(img, tag, targetId);
		}
	}
}
