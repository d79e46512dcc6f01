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
		internal MarkupWriter AppendText(string A_0)
		{	// Insert a string with no escaping
			this.buffer.Append(A_0);
			return this;
		}

		internal MarkupWriter AppendChar(char A_0)
		{	// Insert a char with no escaping
			this.buffer.Append(A_0);
			return this;
		}

		internal MarkupWriter AppendInt(int A_0)
		{	// An integer
			this.buffer.Append(A_0);
			return this;
		}

		internal MarkupWriter AppendDouble(double A_0)
		{	// An double or inf or -inf
			return this.AppendText(MathUtil.b(A_0));
		}

		internal MarkupWriter AppendDouble(double A_0, int A_1)
		{	// A double with the specified number of digits
			return this.AppendText(MathUtil.a(A_0, A_1));
		}

		internal MarkupWriter AppendInteger(int A_0)
		{	// Insert an integer
			return this.AppendInt(A_0);
		}

		internal MarkupWriter AppendRounded(double A_0)
		{	// Insert a double rounded to 3 decimal places
			return this.AppendDouble(Math.Round(A_0, 3));
		}

		// Start of element content
		private MarkupWriter AppendContent(string A_0)
		{
			if (this.depth >= 0 && !this.elementHasContent[this.depth])
			{
				this.AppendChar('>');
				this.elementHasContent[this.depth] = true;
			}
			return this.AppendText(A_0);
		}

		internal MarkupWriter AppendEncodedText(string A_0)
		{	// Element content (HTML escaped)
			char[] chars = null;
			char previous = ' ';
			for (int index = 0; index < A_0.Length; index++)
			{
				char current = A_0[index];
				if ((current == ' ') && (previous == ' '))
				{
					if (chars == null)
					{
						chars = A_0.ToCharArray();
					}
					current = chars[index] = (char)160;
				}
				previous = current;
			}
			if (chars != null)
			{
				A_0 = new string(chars);
			}
			return this.AppendContent(System.Web.HttpUtility.HtmlEncode(A_0));
		}

		// Start element
		internal MarkupWriter StartElement(string A_0, string A_1)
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
				this.elementNames[this.depth] = A_0;
				this.elementHasContent[this.depth] = false;

				this.AppendChar('<').AppendText(A_0);
				if (!MathUtil.IsNullOrEmpty(A_1))
				{
					this.AppendAttribute("id", A_1);
				}
			}

			return this;
		}

		internal MarkupWriter StartElement(string A_0, long A_1)
		{	// Using long id for id
			if (A_1 < 0)
			{
				return this.StartElement(A_0);
			}
			return this.StartElement(A_0, ("b" + A_1));
		}

		internal MarkupWriter StartElement(string A_0)
		{	// Element with no ID
			return this.StartElement(A_0, (string)null);
		}

		// Attribute
		internal MarkupWriter AppendAttribute(string A_0, string A_1)
		{
			this.AppendChar(' ').AppendText(A_0).AppendChar('=').AppendChar('\'').AppendText(A_1).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendIntAttribute(string A_0, int A_1)
		{
			this.AppendChar(' ').AppendText(A_0).AppendChar('=').AppendChar('\'').AppendInt(A_1).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendDoubleAttribute(string A_0, double A_1)
		{
			this.AppendChar(' ').AppendText(A_0).AppendChar('=').AppendChar('\'').AppendDouble(A_1).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendDoubleAttribute(string A_0, double A_1, int A_2)
		{
			this.AppendChar(' ').AppendText(A_0).AppendChar('=').AppendChar('\'').AppendDouble(A_1, A_2).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendIntegerAttribute(string A_0, int A_1)
		{
			this.AppendChar(' ').AppendText(A_0).AppendChar('=').AppendChar('\'').AppendInteger(A_1).AppendChar('\'');
			return this;
		}

		internal MarkupWriter AppendRoundedAttribute(string A_0, double A_1)
		{
			this.AppendChar(' ').AppendText(A_0).AppendChar('=').AppendChar('\'').AppendRounded(A_1).AppendChar('\'');
			return this;
		}

		// Href attribute
		internal MarkupWriter AppendHref(string A_0)
		{
			return this.AppendAttribute("xlink:href", A_0);
		}

		// ID for this object
		internal MarkupWriter AppendHref(long A_0)
		{
			return this.AppendHref("#b" + A_0);
		}

		// URL
		internal MarkupWriter AppendUrlAttribute(string A_0, string A_1)
		{
			return this.AppendAttribute(A_0, "url(" + A_1 + ")");
		}

		// URL pointing to an object
		internal MarkupWriter AppendIdAttribute(string A_0, long A_1)
		{
			return this.AppendUrlAttribute(A_0, "#b" + A_1);
		}

		// Rectangle/svg element
		internal MarkupWriter AppendRect(double A_0, double A_1, double A_2, double A_3)
		{
			return this.AppendRoundedAttribute("x", A_0).AppendRoundedAttribute("y", A_1).AppendDoubleAttribute("width", Math.Max(0d, A_2)).AppendDoubleAttribute(
				"height", Math.Max(0d, A_3));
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

		internal abstract void Draw(SvgCanvas A_0, MarkupWriter A_1, long A_2, string A_3);

		internal virtual string GetLink(SvgCanvas A_0)
		{
			return null;
		}

		internal void DrawWithLink(SvgCanvas A_0, MarkupWriter A_1, long A_2, string A_3, string A_4, string A_5)
		{
			long targetId = this.GetId();
			if (A_3 != null)
			{
				targetId = SvgCanvas.NextId();
				MarkupWriter writer = new MarkupWriter();
				writer.StartElement(A_4, targetId).AppendHref(this.GetId()).AppendAttribute(A_5, A_3);
				A_0.AddDefinition(writer);
			}
			A_0.WriteFillStroke(A_1, A_2, targetId);
		}
	}
}
