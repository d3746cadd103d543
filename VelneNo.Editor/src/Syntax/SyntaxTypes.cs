using System;
using System.Drawing;
using VelneNo.Common;

namespace VelneNo.Syntax
{
	[Flags]
	public enum SyntaxOptions
	{
		None = 0,
		Nodes = 0x1,
		SyntaxTokens = 0x2,
		SemanticTokens = 0x4,
		RelatedTokens = 0x8,
		UsageElements = 0x10,
		SemanticElements = 0x20,
		RelatedElements = 0x40,
		WspaceElements = 0x80,
		LineContElements = 0x100,
		NeedNotifyTextParsed = 0x200,
		CollapseRegionsSeparate = 0x400,
		SmartCapitalize = 0x800
	}

	/// <summary>
	/// The parser-behaviour flags of SyntaxOptions under the names the parsers test them by.
	/// </summary>
	public static class ParserOptions
	{
		public const SyntaxOptions NeedNotifyTextParsed = SyntaxOptions.NeedNotifyTextParsed;
		public const SyntaxOptions CollapseRegionsSeparate = SyntaxOptions.CollapseRegionsSeparate;
		public const SyntaxOptions SmartCapitalize = SyntaxOptions.SmartCapitalize;
	}

	public static class SyntaxConsts
	{
		public static int DefaultCompletionDelay = 500;
		public static Color DefaultTransparentColor = Color.Fuchsia;
		public static string DefaultCaretSymbol = "|";
		public static string DefaultBrTag = "<br>";
		public static string DefaultBoldTag = "<b>";
		public static string DefaultBoldEndTag = "</b>";
		public static string DefaultItalicTag = "<i>";
		public static string DefaultItalicEndTag = "</i>";
	}

	/// <summary>
	/// The structure a parser builds over its text; the parser itself is the tree's owner.
	/// </summary>
	public interface ISyntaxTree
	{
		IStrings Strings { get; }
	}

	/// <summary>
	/// The lines a parser works on (the editor's text).
	/// </summary>
	public interface IStrings
	{
		string Text { get; }
		int Count { get; }
		string this[int index] { get; }
	}

	public enum SyntaxErrorType
	{
		Error,
		Warning,
		Message
	}

	public interface ISyntaxError
	{
		IRange Range { get; }
		string Description { get; }
		string Hint { get; }
		SyntaxErrorType ErrorType { get; set; }
	}

	public class SyntaxError : ISyntaxError
	{
		public SyntaxError(Point position, string message, string hint)
		{
			Range = new Range(position, position);
			Description = message;
			Hint = hint;
		}

		public IRange Range { get; private set; }
		public string Description { get; private set; }
		public string Hint { get; private set; }
		public SyntaxErrorType ErrorType { get; set; }
	}

	/// <summary>
	/// A foldable region with its nesting level and caption.
	/// </summary>
	public class OutlineRange : Range
	{
		public OutlineRange(Point start, Point end, int level, string text)
			: base(start, end)
		{
			Level = level;
			Text = text;
		}

		public int Level { get; private set; }
		public string Text { get; private set; }
	}

	/// <summary>
	/// Tells the editor which lines a finished parse changed.
	/// </summary>
	public class SyntaxParserEventArgs : EventArgs
	{
		public SyntaxParserEventArgs(bool semantic, bool textChanged, int first, int last)
		{
			Semantic = semantic;
			TextChanged = textChanged;
			First = first;
			Last = last;
		}

		public bool Semantic { get; private set; }
		public bool TextChanged { get; private set; }
		public int First { get; private set; }
		public int Last { get; private set; }
	}

	/// <summary>
	/// Asks the editor to highlight the given references.
	/// </summary>
	public class HighlightReferencesEventArgs : EventArgs
	{
		public HighlightReferencesEventArgs(IRangeList references)
		{
			References = references;
		}

		public IRangeList References { get; private set; }
	}

	public class StopParseException : Exception
	{
	}
}
