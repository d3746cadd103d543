using System;
using System.Collections.Generic;
using System.Drawing;
using VelneNo.Common;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Syntax.Lexer;

namespace VelneNo.Syntax
{
	public interface ISyntaxParser
	{
		object FindDeclaration(string text, Point position);
	}

	/// <summary>
	/// The editor-facing base of a language parser: it holds the styles, options, text and
	/// completion repository, and answers the editor's requests through its virtual members.
	/// Listeners added with AddNotifier get the parser's notifications (parse finished, completion
	/// ready, references to highlight).
	/// </summary>
	public class SyntaxParser : ISyntaxParser, ISyntaxTree, INotify
	{
		/// <summary>
		/// The default styles; their values are style indexes, Data - 1 in StringItemInfo.
		/// </summary>
		public enum LexTokenType
		{
			NoneStyle = 0, Identifier = NoneStyle,
			NumberLiteral = 1, Number = NumberLiteral,
			BaseKeyword = 2, Keyword = BaseKeyword,
			Operator = 3,
			StringLiteral = 4, String = StringLiteral,
			Comment = 5,
			WhiteSpace = 6, Text = WhiteSpace,
			Directive = 7, PreProcessor = Directive,
			XmlComment = 8,
			XmlCommentTag = 9,
			Label = 10,
			SyntaxErrors = 11
		}

		/// <summary>
		/// The same styles under their short names.
		/// </summary>
		public enum Token
		{
			Identifier = LexTokenType.Identifier,
			Number = LexTokenType.Number,
			Keyword = LexTokenType.Keyword,
			Operator = LexTokenType.Operator,
			String = LexTokenType.String,
			Comment = LexTokenType.Comment,
			Text = LexTokenType.Text,
			PreProcessor = LexTokenType.PreProcessor,
			XmlComment = LexTokenType.XmlComment,
			XmlCommentTag = LexTokenType.XmlCommentTag,
			Label = LexTokenType.Label,
			SyntaxErrors = LexTokenType.SyntaxErrors
		}

		public const int DefaultParseInterval = 100;

		private readonly LexScheme scheme = new LexScheme();
		private readonly List<INotifier> notifiers = new List<INotifier>();
		private ICodeCompletionRepository repository;
		private string fileName = string.Empty;

		public SyntaxParser()
		{
			InitLexer();
			ResetOptions();
			ResetCodeCompletionChars();
			ResetSmartFormatChars();
			ResetParseInterval();
		}

		public event EventHandler TextParsed;

		#region Properties

		public LexScheme Scheme
		{
			get { return scheme; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value ?? string.Empty; }
		}

		/// <summary>
		/// The lines the parser works on; the editor's text source hands them in.
		/// </summary>
		public IStrings Strings { get; set; }

		public SyntaxOptions Options { get; set; }

		public ISyntaxTree SyntaxTree
		{
			get { return this; }
		}

		public int ParseInterval { get; set; }

		public char[] CodeCompletionChars { get; set; }

		public char[] SmartFormatChars { get; set; }

		/// <summary>
		/// Created on first use, so a derived parser can set up what CreateRepository needs in its
		/// own constructor.
		/// </summary>
		public ICodeCompletionRepository CompletionRepository
		{
			get
			{
				if (repository == null)
					repository = CreateRepository();
				return repository;
			}
		}

		public ICodeSnippetsProvider CodeSnippets
		{
			get
			{
				var repo = CompletionRepository as CodeCompletionRepository;
				return repo != null ? repo.GetCodeSnippets(scheme.FileType) : null;
			}
		}

		public Point Position { get; private set; }

		#endregion

		#region Styles

		protected virtual void InitLexer()
		{
			scheme.Styles.Clear();
			InitLanguage();
		}

		protected virtual void InitLanguage()
		{
		}

		/// <summary>
		/// Adds the twelve default styles, in the order of LexTokenType.
		/// </summary>
		protected void InitDefaultStyles()
		{
			AddStyle("Identifiers", Color.Black);
			AddStyle("Numbers", Color.Black);
			AddStyle("Reserved Words", Color.Blue);
			AddStyle("Operators", Color.Black);
			AddStyle("Strings", Color.Maroon);
			AddStyle("Comments", Color.Green);
			AddStyle("Text", Color.Black);
			AddStyle("PreProcessor", Color.Blue);
			AddStyle("XML Comments", Color.Gray);
			AddStyle("XML Comment Tags", Color.Gray);
			AddStyle("Labels", Color.Black);
			AddStyle("Syntax Errors", Color.Red);
		}

		protected int AddStyle(string name, Color foreColor)
		{
			scheme.Styles.Add(new LexStyle(name, foreColor));
			return scheme.Styles.Count - 1;
		}

		#endregion

		#region Notification

		public void AddNotifier(INotifier sender)
		{
			if (!notifiers.Contains(sender))
				notifiers.Add(sender);
		}

		public void RemoveNotifier(INotifier sender)
		{
			notifiers.Remove(sender);
		}

		protected void Notify(EventArgs e)
		{
			foreach (var notifier in notifiers.ToArray())
				notifier.Notification(this, e);
		}

		protected void OnTextParsed()
		{
			var handler = TextParsed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		#region Parsing

		/// <summary>
		/// Fills the colour data of one line and returns the lexer state at its end.
		/// </summary>
		public virtual int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
		{
			return state;
		}

		public virtual ICodeCompletionRepository CreateRepository()
		{
			return new CodeCompletionRepository(true, SyntaxTree);
		}

		public virtual void ReparseText(bool useThread, int first, int last)
		{
			OnTextParsed();
		}

		public virtual void ReparseText()
		{
		}

		public virtual void ReparseText(bool useThread)
		{
			ReparseText(useThread, 0, int.MaxValue);
		}

		public virtual void StopParsing()
		{
		}

		public virtual bool SupportsAsyncParsing()
		{
			return false;
		}

		public virtual void ResetParseInterval()
		{
			ParseInterval = DefaultParseInterval;
		}

		#endregion

		#region Navigation

		public virtual object FindDeclaration(string text, Point position)
		{
			return null;
		}

		public virtual int FindReferences(Point position, IRangeList references)
		{
			return references.Count;
		}

		public virtual void FindReferences(Point position)
		{
			var references = new RangeList();
			FindReferences(position, references);
			Notify(new HighlightReferencesEventArgs(references));
		}

		public virtual bool IsContentDivider(int index)
		{
			return false;
		}

		public virtual IRange GetRangeAt(Point position)
		{
			return null;
		}

		public virtual int Outline(IList<IRange> ranges)
		{
			return ranges.Count;
		}

		public virtual int GetSyntaxErrors(IList<ISyntaxError> errors)
		{
			return errors.Count;
		}

		#endregion

		#region Code completion

		public virtual void ResetOptions()
		{
			Options = SyntaxOptions.None;
		}

		public virtual void ResetCodeCompletionChars()
		{
			CodeCompletionChars = new char[0];
		}

		public virtual void ResetSmartFormatChars()
		{
			SmartFormatChars = new char[0];
		}

		public virtual bool ShouldSerializeCodeCompletionChars()
		{
			return CodeCompletionChars.Length > 0;
		}

		public virtual bool ShouldSerializeSmartFormatChars()
		{
			return SmartFormatChars.Length > 0;
		}

		public virtual CodeCompletionType GetCompletionType(char ch)
		{
			return CodeCompletionType.None;
		}

		/// <summary>
		/// A type the caller asked for (CompleteWord, QuickInfo...) is kept; otherwise the type
		/// follows from the typed character.
		/// </summary>
		public CodeCompletionType GetCompletionType(CodeCompletionArgs e)
		{
			if (e.CompletionType != CodeCompletionType.None)
				return e.CompletionType;

			return e.KeyChar != '\0' ? GetCompletionType(e.KeyChar) : CodeCompletionType.None;
		}

		public virtual void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
		{
			e.CompletionType = GetCompletionType(e);
		}

		#endregion

		#region Editing

		public virtual bool SmartFormat(ref Point position, bool useSpaces, int spacesInTab, ITextUndoList operations)
		{
			return false;
		}

		public virtual bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
		{
			return false;
		}

		/// <summary>
		/// The base indent is the leading white space of the line above when autoIndent is on.
		/// </summary>
		public virtual string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
		{
			if (!autoIndent || Strings == null || index <= 0 || index > Strings.Count)
				return string.Empty;

			string prev = Strings[index - 1];
			int i = 0;
			while (i < prev.Length && char.IsWhiteSpace(prev[i]))
				i++;
			return prev.Substring(0, i);
		}

		public virtual bool ProcessAutoComplete(string text, Point position, out string code)
		{
			code = string.Empty;
			return false;
		}

		public virtual bool ProcessSnippetBody(string text, Point position, out string code)
		{
			code = string.Empty;
			return false;
		}

		/// <summary>
		/// Told by the editor of the caret position after each move or edit; deltaX/deltaY are the
		/// characters and lines inserted (negative when removed).
		/// </summary>
		public virtual void PositionChanged(int x, int y, int deltaX, int deltaY)
		{
			Position = new Point(x, y);
		}

		public virtual string GetSingleLineComment()
		{
			return string.Empty;
		}

		#endregion

		IStrings ISyntaxTree.Strings
		{
			get { return Strings; }
		}
	}
}
