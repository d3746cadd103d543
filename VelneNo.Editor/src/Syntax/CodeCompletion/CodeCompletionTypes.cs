using System;
using System.Drawing;

namespace VelneNo.Syntax.CodeCompletion
{
	/// <summary>
	/// The kind of a completion request. The parsers name a request by what triggered it, the
	/// repositories by what they answer with, so names that lead to the same answer share a value.
	/// </summary>
	public enum CodeCompletionType
	{
		None = 0,
		Dynamic = 1, MembersCompletion = Dynamic, Dot = Dynamic, SmartListMembers = Dynamic,
		Class = 2, CompleteWord = Class,
		Snippets = 3, EventHandler = Snippets, OverrideMethods = Snippets, AttributeListAutoPopup = Snippets, Automatic = Snippets,
		Parameter = 4, ParameterInfo = Parameter,
		QuickInfo = 5,
		GenericParameter = 6, TypeCompletion = GenericParameter, GenericBegin = GenericParameter,
		XmlComment = 7, XmlDocTagCompletion = XmlComment, CommentAutoComplete = XmlComment, Comment = XmlComment,
		SnippetsCompletion = 8,
		TagAutoComplete = 9,
		AttributeAutoComplete = 10,
		GenericEnd = 11
	}

	/// <summary>
	/// Content of a completion popup or tooltip.
	/// </summary>
	public interface ICodeCompletionProvider
	{
		int Count { get; }
		int SelIndex { get; set; }
		object this[int index] { get; }
	}

	public interface ICodeCompletionProviderItem
	{
	}

	public interface ICodeCompletionRepository
	{
	}

	/// <summary>
	/// One completion request and its result. The caller sets KeyChar (the typed character) or
	/// CompletionType; the parser sets Provider and the text range it applies to.
	/// </summary>
	public class CodeCompletionArgs : EventArgs
	{
		public CodeCompletionArgs()
		{
			SelIndex = -1;
			Interval = SyntaxConsts.DefaultCompletionDelay;
		}

		public char KeyChar { get; set; }
		public CodeCompletionType CompletionType { get; set; }
		public ICodeCompletionProvider Provider { get; set; }
		public bool NeedReparse { get; set; }
		public int Interval { get; set; }
		public bool NeedShow { get; set; }
		public bool Notify { get; set; }
		public bool AllowAsync { get; set; }
		public bool ToolTip { get; set; }
		public Point StartPosition { get; set; }
		public Point EndPosition { get; set; }
		public int SelIndex { get; set; }
	}

	/// <summary>
	/// Raised when a popup closes on a chosen item: the handler sets the text to insert, the
	/// range it replaces and whether it is formatted afterwards.
	/// </summary>
	public class ClosingEventArgs : EventArgs
	{
		public ClosingEventArgs(ICodeCompletionProvider provider, string text, Point startPosition, Point endPosition)
		{
			Provider = provider;
			Text = text;
			StartPosition = startPosition;
			EndPosition = endPosition;
		}

		public ICodeCompletionProvider Provider { get; private set; }
		public string Text { get; set; }
		public Point StartPosition { get; set; }
		public Point EndPosition { get; set; }
		public bool UseFormat { get; set; }
	}

	public delegate void ClosePopupEvent(object sender, ClosingEventArgs e);

	/// <summary>
	/// A tooltip text.
	/// </summary>
	public interface IQuickInfo : ICodeCompletionProvider
	{
		string Text { get; set; }
	}

	public class QuickInfo : IQuickInfo
	{
		public string Text { get; set; }

		public int Count
		{
			get { return string.IsNullOrEmpty(Text) ? 0 : 1; }
		}

		public int SelIndex { get; set; }

		public object this[int index]
		{
			get { return Text; }
		}
	}

	/// <summary>
	/// A documentation comment template to insert.
	/// </summary>
	public class CommentInfo : QuickInfo
	{
	}

	/// <summary>
	/// The language-neutral completion back end; language repositories derive from it.
	/// </summary>
	public class CodeCompletionRepository : ICodeCompletionRepository
	{
		public CodeCompletionRepository(bool caseSensitive, ISyntaxTree syntaxTree)
		{
			CaseSensitive = caseSensitive;
			SyntaxTree = syntaxTree;
		}

		public bool CaseSensitive { get; private set; }

		public ISyntaxTree SyntaxTree { get; private set; }

		public virtual ICodeSnippetsProvider GetCodeSnippets(string language)
		{
			return new CodeSnippets();
		}

		/// <summary>
		/// Adds member unless the list already holds one of that name (compared as the repository's
		/// language compares names).
		/// </summary>
		public void AddMember(IListMembers members, IListMember member)
		{
			var comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			foreach (IListMember item in members)
			{
				if (string.Equals(item.Name, member.Name, comparison))
					return;
			}
			members.Add(member);
		}
	}
}
