/*
 * Connects the editor's line-based parser interface to a Roslyn repository. It pushes the current
 * text into the repository as a Roslyn document, turns syntax trees and semantic models into
 * per-line style runs, and forwards completion, outlining, references, diagnostics and formatting
 * to that repository. Highlighting runs in two passes. A syntax pass replaces the tokenizer's
 * Tokens and notifies the editor; after a delay, a semantic pass replaces Symbols. ParseText only
 * reads those lists, and PositionChanged shifts them in place on each edit so colors stay aligned
 * until the next pass. StopParsing cancels both the parse and the completion token sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using VelneNo.Common;
using VelneNo.Syntax;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Syntax.Lexer;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;

namespace VelneNo.Syntax.Parsers.Roslyn
{
	/// <summary>
	/// Base class for Roslyn-backed parsers. Subclasses supply real styling by overriding
	/// CreateTokenizer and the Tokenizer's style hooks.
	/// </summary>
	public class RoslynParser : SyntaxParser
	{
		/// <summary>
		/// Handed to every repository that CreateRepository builds.
		/// </summary>
		protected IRoslynSolution roslynSolution;
		private Tokenizer tokenizer;

		/// <summary>
		/// Token source for the current highlighting pass. FindDeclaration and AsyncFindReferences
		/// also replace it, and StopParsing cancels whichever one is current.
		/// </summary>
		private CancellationTokenSource parseTokenSource;
		/// <summary>
		/// Replaced by CodeCompletion on each request, after the previous one is cancelled.
		/// </summary>
		private CancellationTokenSource completionTokenSource;

		public RoslynParser(IRoslynSolution roslynSolution)
		{
			this.roslynSolution = roslynSolution;
			// CreateTokenizer is virtual and runs from this constructor, so an override executes
			// before a derived constructor body and must not depend on fields that body sets.
			tokenizer = CreateTokenizer();
		}

		/// <summary>
		/// The base Tokenizer styles every syntax span as whitespace and adds no symbol runs, so a
		/// subclass must return its own Tokenizer to get meaningful colors.
		/// </summary>
		protected virtual Tokenizer CreateTokenizer()
		{
			return new Tokenizer(this);
		}

		protected override void InitLexer()
		{
			base.InitLexer();

			InitDefaultStyles();
			AddStyle(ParserConsts.TypeInternalName, ParserConsts.DefaultTypeForeColor);
			AddStyle(ParserConsts.WarningsInternalName, ParserConsts.DefaultWarningsForeColor);
			AddStyle(ParserConsts.XmlParamsInternalName, ParserConsts.DefaultXmlParamsForeColor);
		}

		/// <summary>
		/// Builds the syntax runs synchronously on the calling thread, using the current editor
		/// text.
		/// </summary>
		protected void ReparseSyntax()
		{
			var document = Repository.AddDocument(FileName, Strings.Text);

			tokenizer.ReparseSyntax(document);
		}

		/// <summary>
		/// Returns '\0' for any position outside the text. TokenList.IsStopChar treats '\0' as a
		/// non-stop character.
		/// </summary>
		protected char GetCurrentChar(int x, int y)
		{
			if (Strings != null && y >= 0 && y < Strings.Count)
			{
				string str = Strings[y];
				if (x >= 0 && x < str.Length)
					return str[x];
			}

			return '\0';
		}

		#region Codecompletion

		/// <summary>
		/// When e.NeedReparse is set, this refreshes the document and forces its text, tree and
		/// semantic model to be computed on a pool thread, so the later Repository.CodeCompletion
		/// call finds them ready.
		/// </summary>
		private Task TryCodeCompletion(Point position, CodeCompletionArgs e, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				if (e.NeedReparse)
				{
					var document = Repository.AddDocument(FileName, Strings.Text);

					document.GetTextAsync(cancellationToken).Wait(cancellationToken);
					document.GetSyntaxTreeAsync(cancellationToken).Wait(cancellationToken);
					document.GetSemanticModelAsync(cancellationToken).Wait(cancellationToken);
				}
			}, cancellationToken);
		}

		/// <summary>
		/// async void, so the caller never observes completion or failure. Only cancellation is
		/// swallowed here; any other exception escapes to the synchronization context.
		/// </summary>
		public async void DoCodeCompletion(Point position, CodeCompletionArgs e, CancellationToken cancellationToken, bool async)
		{
			try
			{
				e.CompletionType = GetCompletionType(e);

				if (e.CompletionType != CodeCompletionType.None)
				{
					// The async path yields to the caller at the await. The sync path blocks the
					// caller on the warm-up task and throws OperationCanceledException if the
					// token fires while waiting.
					if (async)
					{
						await TryCodeCompletion(position, e, cancellationToken);
						// Stops a request that was superseded during the await before it fills
						// e.Provider.
						cancellationToken.ThrowIfCancellationRequested();
					}
					else
						TryCodeCompletion(position, e, cancellationToken).Wait(cancellationToken);

					Repository.CodeCompletion(position, e);

					switch (e.CompletionType)
					{
						// The snippet list replaces whatever provider the repository set, and an
						// interval of 0 shows it without delay.
						case CodeCompletionType.SnippetsCompletion:
							e.Provider = CodeSnippets;

							e.Interval = 0;
							break;

						case CodeCompletionType.XmlDocTagCompletion:
							e.Interval = 0;
							break;

						// Word and member lists show descriptions but hide result types and
						// qualifiers.
						case CodeCompletionType.CompleteWord:
						case CodeCompletionType.MembersCompletion:
							var members = e.Provider as IListMembers;
							if (members != null)
							{
								members.ShowDescriptions = true;
								members.ShowResults = false;
								members.ShowQualifiers = false;
							}
							break;

						case CodeCompletionType.ParameterInfo:
							members = e.Provider as IListMembers;
							if (members != null)
							{
								members.ShowParams = true;
								members.ShowQualifiers = false;
							}
							break;

						// Any other completion type keeps the repository's provider and uses the
						// standard popup delay.
						default:
							e.Interval = SyntaxConsts.DefaultCompletionDelay;
							break;
					}

					// Nothing is shown for a null or empty provider. Notify fires only when the
					// caller asked for it through e.Notify.
					e.NeedShow = e.Provider != null && e.Provider.Count > 0;
					if (e.NeedShow && e.Notify)
						Notify(e);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		#endregion

		/// <summary>
		/// The lexer state is passed back unchanged. The tokenizer colors each line independently
		/// from its cached runs.
		/// </summary>
		public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
		{
			#region Structure for faster first text processing

			// The first paint builds syntax runs synchronously so the text is colored before any
			// async pass finishes. If ReparseSyntax cannot get text or a tree, Initialized stays
			// false and this is retried on the next call.
			if (Strings != null && !tokenizer.Initialized)
			{
				ReparseSyntax();
			}

			#endregion

			tokenizer.ParseText(line, ref colorData);

			return state;
		}

		public override ICodeCompletionRepository CreateRepository()
		{
			return new RoslynRepository(roslynSolution, true, SyntaxTree);
		}

		/// <summary>
		/// async void highlighting pass with a syntax phase and a semantic phase. Each phase checks
		/// the token before publishing its run lists, so a newer pass can cancel this one between
		/// phases.
		/// </summary>
		public async void AsyncHighlightText(Document document, int first, int last)
		{
			try
			{
				// The previous pass is cancelled before its source is replaced, so an older pass
				// cannot publish its tokens after a newer one.
				if (parseTokenSource != null)
					parseTokenSource.Cancel();
				parseTokenSource = new CancellationTokenSource();
				var cancellationToken = parseTokenSource.Token;

				var text = await document.GetTextAsync(cancellationToken);
				if (text != null)
				{
					cancellationToken.ThrowIfCancellationRequested();
					var tree = await document.GetSyntaxTreeAsync(cancellationToken);
					if (tree != null)
					{
						cancellationToken.ThrowIfCancellationRequested();
						var tokens = await tokenizer.AsyncGetTokens(text, tree, cancellationToken);

						cancellationToken.ThrowIfCancellationRequested();
						tokenizer.Tokens = tokens;

						// After the syntax phase, the editor is notified only for the requested
						// line range.
						if ((Options & ParserOptions.NeedNotifyTextParsed) != 0)
							Notify(new SyntaxParserEventArgs(false, true, first, last));

						// A newer edit that arrives during this delay cancels the pass, so the
						// costly semantic model is requested only once the text has been stable
						// for the parse interval.
						await Task.Delay(ParserConsts.DefaultParseInterval, cancellationToken);

						cancellationToken.ThrowIfCancellationRequested();
						var model = await document.GetSemanticModelAsync(cancellationToken);
						if (model != null)
						{
							tokens = await tokenizer.AsyncGetTokens(text, model, cancellationToken);

							cancellationToken.ThrowIfCancellationRequested();
							// Symbol runs are overlaid on the syntax runs by Tokenizer.ParseText.
							tokenizer.Symbols = tokens;

							if ((Options & ParserOptions.NeedNotifyTextParsed) != 0)
								Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Starts the highlighting pass without awaiting it, so OnTextParsed fires before the pass
		/// finishes.
		/// </summary>
		public override void ReparseText(bool useThread, int first, int last)
		{
			var document = Repository.AddDocument(FileName, Strings.Text);

			if (document == null)
				return;

			AsyncHighlightText(document, first, last);

			OnTextParsed();
		}

		public override void ReparseText()
		{
			// 0 to int.MaxValue asks for notification over the whole document.
			ReparseText(false, 0, int.MaxValue);

			base.ReparseText();
		}

		public override void StopParsing()
		{
			base.StopParsing();

			// Each field is copied to a local so the null check and Cancel act on the same
			// instance even if another thread replaces the field in between.
			CancellationTokenSource cts = parseTokenSource;
			if (cts != null)
			{
				cts.Cancel();
			}

			cts = completionTokenSource;
			if (cts != null)
			{
				cts.Cancel();
			}
		}

		public override void ReparseText(bool useThread)
		{
			// StopParseException is swallowed only on the threaded path. A synchronous caller
			// receives it.
			if (useThread)
			{
				try
				{
					ReparseText();
				}
				catch (StopParseException)
				{
				}
			}
			else
			{
				ReparseText();
			}
		}

		/// <summary>
		/// The token only prevents the lookup from starting. Once running,
		/// Repository.FindDeclaration is not interrupted.
		/// </summary>
		public virtual Task<SyntaxNode> AsyncFindDeclaration(string text, Point position, CancellationToken cancellationToken)
		{
			return Task.Run(() => Repository.FindDeclaration(text, position), cancellationToken);
		}

		/// <summary>
		/// Blocks the calling thread on the lookup. A fresh parseTokenSource is installed so
		/// StopParsing can cancel this lookup before it starts.
		/// </summary>
		public override object FindDeclaration(string text, Point position)
		{
			parseTokenSource = new CancellationTokenSource();
			var cancellationToken = parseTokenSource.Token;

			return AsyncFindDeclaration(text, position, cancellationToken).Result;
		}

		public virtual int FindReferences(SyntaxNode node, IList<SyntaxNode> references)
		{
			return Repository.FindReferences(node, references);
		}

		/// <summary>
		/// async void counterpart of FindReferences(Point, IRangeList). It publishes the ranges
		/// through HighlightReferencesEventArgs instead of returning them, and the event is raised
		/// with an empty list when no declaration or reference is found.
		/// </summary>
		public virtual async void AsyncFindReferences(Point position)
		{
			try
			{
				parseTokenSource = new CancellationTokenSource();
				var cancellationToken = parseTokenSource.Token;

				var references = new RangeList();

				Document document = Repository.Document;
				if (document != null)
				{
					var text = await document.GetTextAsync(cancellationToken);

					if (text != null)
					{
						var node = await AsyncFindDeclaration(String.Empty, position, cancellationToken);
						if (node != null)
						{
							var refs = new List<SyntaxNode>();
							bool valid = true;

							int pos = Repository.GetPosFromPosition(text, position);
							var span = Repository.GetNodeNameSpan(node);
							// When the declaration has a name span, the caret offset must lie
							// inside both the node and its name, with both ends inclusive. For
							// example, with node 100..150, name 110..115 and caret 120, nothing is
							// highlighted; with the caret at 115, just after the name, the lookup
							// proceeds. An empty name span skips the check.
							if (span.Length > 0 && (pos < node.SpanStart || pos > node.Span.End || pos < span.Start || pos > span.End))
								valid = false;

							if (valid)
							{
								await AsyncFindReferences(node, refs, cancellationToken);

								foreach (SyntaxNode nd in refs)
								{
									span = Repository.GetNodeNameSpan(nd);

									// Each reference is marked by its name when it has one,
									// otherwise by the whole node.
									Point start = span.Length > 0 ? Repository.GetPositionFromPos(text, span.Start) : Repository.GetPositionFromPos(text, nd.SpanStart);
									Point end = span.Length > 0 ? Repository.GetPositionFromPos(text, span.End) : Repository.GetPositionFromPos(text, nd.Span.End);
									var reference = new Range(start, end);

									references.Add(reference);
								}
							}
						}
					}
				}

				Notify(new HighlightReferencesEventArgs(references));
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Returns 0 and adds nothing when the repository has no model. Otherwise the declaration
		/// node is added first, so the returned count includes it.
		/// </summary>
		public virtual Task<int> AsyncFindReferences(SyntaxNode node, IList<SyntaxNode> references, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
				{
					SemanticModel model;
					SyntaxTree tree;
					if (!Repository.GetModel(out model, out tree))
						return 0;

					var text = tree.GetText();
					var root = tree.GetRoot();

					references.Add(node);
					Repository.FindReferences(node, references, root, model);

					return references.Count;
				}, cancellationToken);
		}

		/// <summary>
		/// Synchronous counterpart of AsyncFindReferences(Point). The returned value is the total
		/// size of references, including any entries it already held.
		/// </summary>
		public override int FindReferences(Point position, IRangeList references)
		{
			Document document = Repository.Document;
			if (document == null)
				return 0;

			// Blocks on the document text.
			var text = document.GetTextAsync().Result;
			if (text == null)
				return 0;

			SyntaxNode node = FindDeclaration(String.Empty, position) as SyntaxNode;
			if (node != null)
			{
				IList<SyntaxNode> refs = new List<SyntaxNode>();
				bool valid = true;

				int pos = Repository.GetPosFromPosition(text, position);
				var span = Repository.GetNodeNameSpan(node);
				if (span.Length > 0 && (pos < node.SpanStart || pos > node.Span.End || pos < span.Start || pos > span.End))
					valid = false;

				if (valid)
				{
					FindReferences(node, refs);

					foreach (SyntaxNode nd in refs)
					{
						span = Repository.GetNodeNameSpan(nd);

						Point start = span.Length > 0 ? Repository.GetPositionFromPos(text, span.Start) : Repository.GetPositionFromPos(text, nd.SpanStart);
						Point end = span.Length > 0 ? Repository.GetPositionFromPos(text, span.End) : Repository.GetPositionFromPos(text, nd.Span.End);
						var reference = new Range(start, end);

						references.Add(reference);
					}
				}
			}

			return references.Count;
		}

		public override void FindReferences(Point position)
		{
			AsyncFindReferences(position);
		}

		public override bool IsContentDivider(int index)
		{
			return Repository.IsContentDivider(index);
		}

		/// <summary>
		/// Hook for subclasses. Outline(IList&lt;IRange&gt;) calls it before the syntax walk, so
		/// its ranges come first in the list.
		/// </summary>
		protected virtual void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
		{
		}

		/// <summary>
		/// Depth-first walk. A collapsible node adds a range at the current level, and its
		/// descendants are nested one level deeper; for example, a class gets level 0 and a method
		/// inside it gets level 1. Tokens give a null AsNode and stop at the null check. Points are
		/// (column, line).
		/// </summary>
		protected virtual void Outline(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
		{
			if (node == null)
				return;

			string label;
			TextSpan ts;
			if (Repository.IsCollapsible(node, out label, out ts, (Options & ParserOptions.CollapseRegionsSeparate) != 0))
			{
				var span = resolver.GetLineSpan(ts);
				ranges.Add(new OutlineRange(new Point(span.StartLinePosition.Character, span.StartLinePosition.Line), 
					new Point(span.EndLinePosition.Character, span.EndLinePosition.Line), level, label));

				level++;
			}

			foreach (var child in node.ChildNodesAndTokens())
				Outline(ranges, resolver, child.AsNode(), level);
		}

		public override IRange GetRangeAt(Point position)
		{
			return Repository.GetRangeAt(position);
		}

		/// <summary>
		/// Blocks on the document's text and tree. The count returned includes ranges the caller
		/// had already added.
		/// </summary>
		public override int Outline(IList<IRange> ranges)
		{
			Document document = Repository.Document;
			if (document == null)
				return 0;

			var text = document.GetTextAsync().Result;
			var tree = document.GetSyntaxTreeAsync().Result;

			OutlineRegions(ranges, new SpanResolver(text), tree.GetRoot(), 0);
			Outline(ranges, new SpanResolver(text), tree.GetRoot(), 0);

			return ranges.Count;
		}

		public override void ResetOptions()
		{
			Options = ParserConsts.DefaultSyntaxOptions;
		}

		/// <summary>
		/// '.' opens a member list, '(' and ',' open parameter info, and '&lt;' opens type
		/// completion. Any other character listed in CodeCompletionChars also opens a member list.
		/// </summary>
		public override CodeCompletionType GetCompletionType(char ch)
		{
			switch (ch)
			{
				case '.':
					return CodeCompletionType.MembersCompletion;

				case '(':
				case ',':
					return CodeCompletionType.ParameterInfo;

				case '<':
					return CodeCompletionType.TypeCompletion;

				default:
					if (Array.IndexOf<char>(CodeCompletionChars, ch) >= 0 )
						return CodeCompletionType.MembersCompletion;
					break;
			}

			return base.GetCompletionType(ch);
		}

		/// <summary>
		/// Each request cancels the previous one. When e.AllowAsync is set, DoCodeCompletion
		/// returns at its first await and finishes later.
		/// </summary>
		public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
		{
			if (completionTokenSource != null)
				completionTokenSource.Cancel();

			completionTokenSource = new CancellationTokenSource();
			DoCodeCompletion(position, e, completionTokenSource.Token, e.AllowAsync);
		}

		/// <summary>
		/// Converts the model's diagnostics into editor errors, skipping hidden ones and keeping at
		/// most MaxDiagnosticCount when that limit is positive. The return value counts every entry
		/// in errors, including earlier ones.
		/// </summary>
		public override int GetSyntaxErrors(IList<ISyntaxError> errors)
		{
			SemanticModel model;
			SyntaxTree tree;
			if (!Repository.GetModel(out model, out tree))
				return 0;

			ImmutableArray<Diagnostic> diags = model.GetDiagnostics();
			var resolver = new SpanResolver(tree.GetText());

			var vdiags = from t in diags where t.Severity != DiagnosticSeverity.Hidden select t;
			if (ParserConsts.MaxDiagnosticCount > 0)
				vdiags = vdiags.Take(ParserConsts.MaxDiagnosticCount);

			foreach (Diagnostic diag in vdiags)
			{
				var span = resolver.GetLineSpan(diag.Location.SourceSpan);

				// The diagnostic message is passed for both text arguments. Points are (column,
				// line), computed from the line-relative offsets SpanResolver produces.
				ISyntaxError error = new SyntaxError(new Point(span.StartLinePosition.Character, span.StartLinePosition.Line), diag.GetMessage(), diag.GetMessage());
				error.Range.EndPoint = new Point(span.EndLinePosition.Character, span.EndLinePosition.Line);

				// Hidden diagnostics have already been filtered out, so only these three
				// severities reach this switch.
				switch (diag.Severity)
				{
					case DiagnosticSeverity.Warning:
						error.ErrorType = SyntaxErrorType.Warning;
						break;
					case DiagnosticSeverity.Info:
						error.ErrorType = SyntaxErrorType.Message;
						break;
					case DiagnosticSeverity.Error:
						error.ErrorType = SyntaxErrorType.Error;
						break;
				}

				errors.Add(error);
			}

			return errors.Count;
		}

		#region Smart text formatting

		public override bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList operations)
		{
			// Refreshes the repository's document with the current text so formatting works on
			// what the user sees. pos may move, and capitalization then uses the moved position.
			Repository.AddDocument(FileName, Strings.Text);
			bool retval =  Repository.SmartFormat(ref pos, useSpaces, spacesInTab, operations);

			if ((Options & ParserOptions.SmartCapitalize) != 0)
				SmartCapitalize(pos, operations);

			return retval;
		}

		public override bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
		{
			Repository.AddDocument(FileName, Strings.Text);
			bool retval = Repository.SmartFormat(ref start, ref end, useSpaces, spacesInTab, extended, operations);

			if ((Options & ParserOptions.SmartCapitalize) != 0)
				SmartCapitalize(start, end, operations);

			return retval;
		}

		public void SmartCapitalize(Point pos, ITextUndoList operations)
		{
			Repository.SmartCapitalize(pos, operations);
		}

		public void SmartCapitalize(Point start, Point end, ITextUndoList operations)
		{
			Repository.SmartCapitalize(start, end, operations);
		}

		public override string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
		{
			// Same refresh as SmartFormat, so the indent is computed against current text.
			Repository.AddDocument(FileName, Strings.Text);

			return Repository.GetSmartIndent(index, autoIndent, useSpaces, spacesInTab);
		}
		#endregion

		#region Macro recording

		public override bool ProcessAutoComplete(string text, Point position, out string code)
		{
			return Repository.ProcessAutoComplete(text, position, out code);
		}

		public override bool ProcessSnippetBody(string text, Point position, out string code)
		{
			return Repository.ProcessSnippetBody(text, position, out code);
		}
		#endregion

		/// <summary>
		/// Shifts the cached style runs by the edit deltas so colors stay aligned until the next
		/// highlighting pass. The character at the new caret position decides whether a run grows.
		/// </summary>
		public override void PositionChanged(int x, int y, int deltaX, int deltaY)
		{
			base.PositionChanged(x, y, deltaX, deltaY);
			tokenizer.PositionChanged(x, y, deltaX, deltaY, GetCurrentChar(x, y));
		}

		public override bool SupportsAsyncParsing()
		{
			return true;
		}

		public override string GetSingleLineComment()
		{
			return "//";
		}

		public override void ResetParseInterval()
		{
			ParseInterval = ParserConsts.DefaultSyntaxInterval;
		}

		/// <summary>
		/// null when the completion repository is not an IRoslynRepository. Members of this class
		/// dereference it directly, so the repository must be the one CreateRepository makes.
		/// </summary>
		public IRoslynRepository Repository
		{
			get { return CompletionRepository as IRoslynRepository; }
		}

		#region Nested types

		/// <summary>
		/// One styled run on one line. Start is a column, and a Length of int.MaxValue means the
		/// run continues to the end of the line.
		/// </summary>
		protected internal class LineToken
		{
			public int Line;
			public int Start;
			public int Style;
			public int Length;

			public LineToken(int line, int start, int len, int style)
			{
				Line = line;
				Start = start;
				Length = len;
				Style = style;
			}

			/// <summary>
			/// Runs are mutated in place by PositionChangedX, so lines produced by a split or join
			/// get copies that do not share instances.
			/// </summary>
			public LineToken Clone()
			{
				return new LineToken(Line, Start, Length, Style);
			}
		}

		/// <summary>
		/// One entry per line, indexed by line number. A null entry means the line has no runs.
		/// </summary>
		protected internal class TokenList : List<IList<LineToken>>
		{
			/// <summary>
			/// Returns copies of the runs on line index that start at or before column start.
			/// Returns null when the line has no list.
			/// </summary>
			private IList<LineToken> CopyNextTokens(int index, int start)
			{
				if (this[index] == null)
					return null;

				IList<LineToken> tokens = new List<LineToken>();
				foreach (var token in this[index])
				{
					if (token.Start <= start)
						tokens.Add(token.Clone());
				}

				return tokens;
			}

			/// <summary>
			/// Appends copies of the runs on line index that start at or after column start to
			/// tokens, creating a list when tokens is null. Returns null only when both are null.
			/// </summary>
			private IList<LineToken> CopyPrevTokens(IList<LineToken> tokens, int index, int start)
			{
				IList<LineToken> ltokens = tokens == null ? (this[index] == null ? null : new List<LineToken>()) : tokens;
				if (ltokens != null && this[index] != null)
				{
					foreach (var token in this[index])
					{
						if (token.Start >= start)
							ltokens.Add(token.Clone());
					}
				}

				return ltokens;
			}

			/// <summary>
			/// A run ending exactly at the caret is not extended when the typed character is
			/// punctuation or a separator. For example, with "foo" at 0..3, typing '.' at column 3
			/// leaves the length at 3, while typing 'x' makes it 4.
			/// </summary>
			private bool IsStopChar(char ch)
			{
				return ch == 0 ? false : Char.IsPunctuation(ch) || Char.IsSeparator(ch);
			}

			public TokenList(int capacity)
			{
				Capacity = capacity;
			}

			public void PositionChangedY(int x, int y, int deltaY)
			{
				if (deltaY != 0 && y >= 0 && y < Count)
				{
					// For inserted lines, the tail is shifted down by deltaY, and the new middle
					// lines become null. Line y briefly shares its list with line y+deltaY, so
					// line y is then replaced by copies of the runs up to the caret column, while
					// y+deltaY keeps the original list.
					if (deltaY > 0)
					{
						for (int i = 0; i < deltaY; i++)
							Add(null);

						for (int i = Count - 1; i >= y + deltaY; i--)
							this[i] = this[i - deltaY];

						for (int i = y + 1; i < y + deltaY; i++)
							this[i] = null;

						this[y] = CopyNextTokens(y, x);
					}
					else
					{
						// For removed lines, runs at or after column x on the line being joined
						// are appended to line y, and later lines shift up by -deltaY.
						for (int i = y; i < Count + deltaY; i++)
						{
							if (i == y)
								this[i] = CopyPrevTokens(this[i], i - deltaY, x);
							else
								this[i] = this[i - deltaY];
						}

						// Trims -deltaY entries from the end, stopping early if the list
						// empties.
						for (int i = 0; i < -deltaY; i++)
						{
							if (Count == 0)
								break;

							RemoveAt(Count - 1);
						}
					}
				}
			}

			public void PositionChangedX(int x, int y, int deltaX, char ch)
			{
				// For example, inserting 2 characters at x=7 into a run at 4..10 (Start 4, Length
				// 6) leaves Start at 4 and makes the Length 8. A run that starts at or after x
				// moves by deltaX.
				if (deltaX != 0)
				{
					if (y >= 0 && y < Count)
					{
						var tokens = this[y];
						if (tokens != null)
						{
							foreach (var token in tokens)
							{
								if (token.Start >= x)
								{
									token.Start += deltaX;
									token.Start = Math.Max(token.Start, 0);
								}
								else if (deltaX < 0 && token.Start >= x + deltaX)
								{
									token.Length += deltaX;
									token.Length = Math.Max(token.Length, 0);

									continue;
								}
								else if ((token.Start + token.Length >= x && deltaX > 0) || (token.Start + token.Length > x && deltaX < 0))
								{
									if (token.Start + token.Length == x && deltaX > 0 && IsStopChar(ch))
										continue;

									// A run that reaches the end of the line keeps int.MaxValue,
									// so adding deltaX cannot overflow.
									token.Length += token.Length == int.MaxValue ? 0 : deltaX;
									token.Length = Math.Max(token.Length, 0);
								}
							}
						}
					}
				}
			}

			public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
			{
				if (y < 0 || x < 0)
					return;

				// The order matters. On a split, the line is cut first and then the new line at
				// y+deltaY is shifted. On a join, the lower line is shifted while it is still at
				// index y-deltaY, and then it is merged into y.
				if (deltaY > 0)
				{
					PositionChangedY(x, y, deltaY);
					PositionChangedX(x, y + deltaY, deltaX, ch);
				}
				else if (deltaY < 0)
				{
					PositionChangedX(0, y - deltaY, deltaX, ch);
					PositionChangedY(x, y, deltaY);
				}
				else
					PositionChangedX(x, y, deltaX, ch);
			}

			/// <summary>
			/// Pads the list with null entries up to index even when add is false, so reading a
			/// line also grows the list. Negative indexes return null.
			/// </summary>
			public IList<LineToken> GetTokens(int index, bool add)
			{
				if (index < 0)
					return null;

				while (index >= Count)
					Add(null);

				var tokens = this[index];
				if (tokens == null && add)
				{
					tokens = new List<LineToken>();
					this[index] = tokens;
				}

				return tokens;
			}
		}

		/// <summary>
		/// Maps absolute text offsets to line and column using a sorted list of line spans. The
		/// most recent hit is cached, so consecutive lookups on the same line skip the search.
		/// </summary>
		protected internal class SpanResolver
		{
			public SpanResolver(SourceText text)
			{
				lines = new SortList<LineSpan>();
				spanComparer = new SpanComparer();
				lastSpan = new LineSpan();

				foreach (var line in text.Lines)
					lines.Add(new LineSpan(line.LineNumber, line.Start, line.End + 2));
			}

			private SortList<LineSpan> lines;
			private IComparer<LineSpan> spanComparer;
			private LineSpan lastSpan;

			private LineSpan FindLineSpan(int position)
			{
				// The default lastSpan (0, 0, 0) never matches, because the comparer needs End
				// greater than the probed offset.
				var span = new LineSpan(0, position, 0);
				if (spanComparer.Compare(lastSpan, span) == 0)
					return lastSpan;

				int index;
				if (lines.FindFirst(span, out index, spanComparer))
				{
					lastSpan = lines[index];
					return lastSpan;
				}
				else if (lines.Count > 0)
				{
					lastSpan = lines[lines.Count - 1];
					return lastSpan;
				}
				else
					return new LineSpan(0, 0, int.MaxValue);
			}

			public FileLinePositionSpan GetLineSpan(TextSpan span)
			{
				var start = FindLineSpan(span.Start);
				var end = FindLineSpan(span.End);

				// Columns are the offset minus the start of its line. The file path is left empty.
				return new FileLinePositionSpan(String.Empty,
					new LinePosition(start.Line, span.Start - start.Start),
					new LinePosition(end.Line, span.End - end.Start));
			}

			private struct LineSpan
			{
				public int Line;
				public int Start;
				public int End;

				public LineSpan(int line, int start, int end)
				{
					Line = line;
					Start = start;
					End = end;
				}
			}

			private class SpanComparer : IComparer<LineSpan>
			{
				/// <summary>
				/// Returns 0 when y.Start lies in [x.Start, x.End), so a probe with only an offset
				/// matches the line containing it. Otherwise the difference of the start offsets
				/// orders the spans.
				/// </summary>
				public int Compare(LineSpan x, LineSpan y)
				{
					if (x.Start <= y.Start && x.End > y.Start)
						return 0;

					return x.Start - y.Start;
				}
			}
		}

		/// <summary>
		/// Builds TokenLists from Roslyn output. Tokens holds syntax runs and Symbols holds
		/// semantic runs, and ParseText writes both into the editor's color buffer, symbols last.
		/// </summary>
		protected internal class Tokenizer
		{
			private RoslynParser parser;
			private TokenList tokens = new TokenList(0);
			private TokenList symbols = new TokenList(0);

			private bool initialized = false;

			public Tokenizer(RoslynParser parser)
			{
				this.parser = parser;
			}

			/// <summary>
			/// A negative return from an override skips the span.
			/// </summary>
			protected virtual int GetSyntaxToken(int kind)
			{
				return (int)LexTokenType.WhiteSpace;
			}

			/// <summary>
			/// The base returns -1, so no symbol runs are added. An override may narrow span to
			/// part of the node.
			/// </summary>
			protected virtual int GetSymbolToken(SyntaxNode node, SemanticModel model, out TextSpan span)
			{
				span = node.Span;

				return -1;
			}

			protected void AddSyntaxToken(TokenList tokens, FileLinePositionSpan linePosition, int style)
			{
				for (int i = linePosition.StartLinePosition.Line; i <= linePosition.EndLinePosition.Line; i++)
				{
					var list = tokens.GetTokens(i, true);

					var start = i == linePosition.StartLinePosition.Line ? linePosition.StartLinePosition.Character : 0;
					var end = i == linePosition.EndLinePosition.Line ? linePosition.EndLinePosition.Character : int.MaxValue;

					if (end > start)
						list.Add(new LineToken(i, start, end - start, style));
				}
			}

			protected void AddSyntaxToken(TokenList tokens, SpanResolver resolver, TextSpan span, int kind)
			{
				if (span.Length == 0)
					return;

				int style = GetSyntaxToken(kind);
				if (style >= 0)
				{
					var linePosition = resolver.GetLineSpan(span);
					AddSyntaxToken(tokens, linePosition, style);
				}
			}

			protected void AddSymbolToken(TokenList tokens, SpanResolver resolver, SyntaxNode node, SemanticModel model)
			{
				TextSpan span;
				int style = GetSymbolToken(node, model, out span);
				if (style >= 0)
				{
					var linePosition = resolver.GetLineSpan(span);
					AddSyntaxToken(tokens, linePosition, style);
				}
			}

			protected void AddSymbolTokens(TokenList tokens, SpanResolver resolver, SemanticModel model)
			{
				var tree = model.SyntaxTree;

				// The walk starts at the root's children, so the root node itself is never styled.
				foreach (var node in tree.GetRoot().ChildNodesAndTokens())
					AddSymbolTokens(tokens, resolver, node, model);
			}

			protected virtual void AddSyntaxTokens(TokenList tokens, SpanResolver resolver, SyntaxNodeOrToken nodeOrToken)
			{
				// For a node, AsToken yields a default token with an empty span and no trivia, so
				// only real tokens and their trivia add runs. Structured trivia, such as
				// directives and doc comments, is styled over its full span.
				var token = nodeOrToken.AsToken();
				AddSyntaxToken(tokens, resolver, token.Span, token.RawKind);

				foreach (var trivial in token.GetAllTrivia())
				{
					if (trivial.HasStructure)
						AddSyntaxToken(tokens, resolver, trivial.FullSpan, trivial.RawKind);
					else
						AddSyntaxToken(tokens, resolver, trivial.Span, trivial.RawKind);
				}

				foreach (var child in nodeOrToken.ChildNodesAndTokens())
					AddSyntaxTokens(tokens, resolver, child);
			}

			protected virtual void AddSymbolTokens(TokenList tokens, SpanResolver resolver, SyntaxNodeOrToken nodeOrToken, SemanticModel model)
			{
				var node = nodeOrToken.AsNode();
				if (node != null)
					AddSymbolToken(tokens, resolver, node, model);

				foreach (var child in nodeOrToken.ChildNodesAndTokens())
					AddSymbolTokens(tokens, resolver, child, model);
			}

			public void ParseText(int line, ref StringItemInfo[] colorData)
			{
				int i;
				// Every cell is cleared first, so text without a run is left unstyled.
				for (i = 0; i < colorData.Length; i++)
				{
					colorData[i].Data = 0;
					colorData[i].TextStyle = 0;
				}

				if (tokens == null)
					return;

				var lineTokens = tokens.GetTokens(line, false);
				if (lineTokens != null)
				{
					int len = colorData.Length;
					foreach (var tk in lineTokens)
					{
						// Style is stored as Style + 1 so that 0 keeps meaning unstyled; runs past
						// the line length are cut at the buffer end. The end is summed as long,
						// so a shifted token running to the end of the line cannot overflow.
						for (i = tk.Start; i < Math.Min(len, (long)tk.Start + tk.Length); i++)
							colorData[i].Data = (byte)(tk.Style + 1);
					}
				}

				// Symbol runs are written after syntax runs, so where they overlap the semantic
				// style wins.
				if (symbols != null)
				{
					lineTokens = symbols.GetTokens(line, false);
					if (lineTokens != null)
					{
						int len = colorData.Length;
						foreach (var tk in lineTokens)
						{
							for (i = tk.Start; i < Math.Min(len, (long)tk.Start + tk.Length); i++)
								colorData[i].Data = (byte)(tk.Style + 1);
						}
					}
				}
			}

			public void ReparseSyntax(Document document)
			{
				SourceText text;
				// TryGetText succeeds only when the document's text is already available.
				// Otherwise the method returns with Initialized still false.
				if (!document.TryGetText(out text))
					return;

				// Blocks the calling thread until the tree is parsed.
				SyntaxTree tree = document.GetSyntaxTreeAsync().Result;
				if (tree == null)
					return;

				TokenList toks = new TokenList(text.Lines.Count);

				AddSyntaxTokens(toks, new SpanResolver(text), tree.GetRoot());

				Tokens = toks;
			}

			public Task<TokenList> AsyncGetTokens(SourceText text, SyntaxTree tree, CancellationToken cancellationToken)
			{
				// Builds a new list off the UI thread instead of touching the live one. The token
				// only prevents the task from starting.
				return Task.Run(() =>
				{
					TokenList toks = new TokenList(text.Lines.Count);
					AddSyntaxTokens(toks, new SpanResolver(text), tree.GetRoot());

					return toks;
				}, cancellationToken);
			}

			public Task<TokenList> AsyncGetTokens(SourceText text, SemanticModel model, CancellationToken cancellationToken)
			{
				return Task.Run(() =>
				{
					TokenList toks = new TokenList(text.Lines.Count);
					AddSymbolTokens(toks, new SpanResolver(text), model);

					return toks;
				}, cancellationToken);
			}

			public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
			{
				if (tokens != null)
				{
					// Each list is locked while its runs are shifted.
					lock (tokens)
					{
						tokens.PositionChanged(x, y, deltaX, deltaY, ch);
					}
				}

				if (symbols != null)
				{
					lock (symbols)
					{
						symbols.PositionChanged(x, y, deltaX, deltaY, ch);
					}
				}
			}

			public TokenList Tokens
			{
				get { return tokens; }
				// Assigning either list marks the tokenizer initialized, which stops ParseText
				// from rebuilding synchronously.
				set
				{
					tokens = value;
					initialized = true;
				}
			}

			public TokenList Symbols
			{
				get { return symbols; }
				set
				{
					symbols = value;
					initialized = true;
				}
			}

			public bool Initialized
			{
				get { return initialized; }
			}
		}
		#endregion
	}
}
