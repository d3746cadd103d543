using System.Collections.Generic;
using System.Drawing;

namespace VelneNo.Syntax.Lexer
{
	/// <summary>
	/// The colour data of one character: Data is the style index plus one, 0 meaning unstyled.
	/// </summary>
	public struct StringItemInfo
	{
		public byte Data;
		public byte TextStyle;
	}

	public class LexStyle
	{
		public LexStyle(string name, Color foreColor)
		{
			Name = name;
			ForeColor = foreColor;
		}

		public string Name { get; private set; }
		public Color ForeColor { get; set; }
	}

	/// <summary>
	/// The language and the styles of a parser.
	/// </summary>
	public class LexScheme
	{
		private readonly List<LexStyle> styles = new List<LexStyle>();

		public string FileType { get; set; }

		public IList<LexStyle> Styles
		{
			get { return styles; }
		}
	}
}
