/*
 * Colours, folds and drives code completion for C# source using Roslyn syntax trees. It supplies
 * C# defaults for the smart-format and completion trigger characters and builds a completion
 * repository over the current tree. It turns each #region/#endregion pair into an outline range
 * and maps typed characters to completion kinds. The nested tokenizer maps Roslyn kinds to editor
 * styles by walking every token, its trivia and its children, and a semantic pass recolours names
 * that bind to types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Common;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;

namespace VelneNo.Syntax.Parsers.Roslyn {
	[DesignerCategory("Code"), ToolboxBitmap(typeof(RoslynParser), "images.CsParser_Roslyn.bmp")]
	public class CsParser: RoslynParser {
		public CsParser(): this(CsSolution.DefaultSolution) { }
		/// <summary>
		/// Keeps the solution so CreateRepository can hand it, with the current SyntaxTree, to each
		/// new repository.
		/// </summary>
		public CsParser(IRoslynSolution roslynSolution): base(roslynSolution) {
			this.roslynSolution = roslynSolution;
		}
		public override ICodeCompletionRepository CreateRepository() {
			return new CsRepository(roslynSolution, true, SyntaxTree);
		}
		public override void ResetSmartFormatChars() { SmartFormatChars = ParserConsts.DefaultCsSmartFormatChars.ToCharArray(); }
		public override void ResetCodeCompletionChars() { CodeCompletionChars = ParserConsts.DefaultCsCodeCompletionChars.ToCharArray(); }
		/// <summary>
		/// Serialization is skipped while the array still spells the C# default string, and Reset
		/// restores that default, so only customised character sets are persisted.
		/// </summary>
		public override bool ShouldSerializeSmartFormatChars() { return new string(SmartFormatChars) != ParserConsts.DefaultCsSmartFormatChars; }
		public override bool ShouldSerializeCodeCompletionChars() { return new string(CodeCompletionChars) != ParserConsts.DefaultCsCodeCompletionChars; }
		protected override void InitLanguage() { this.Scheme.FileType = "c#"; }
		protected override Tokenizer CreateTokenizer() { return new CsTokenizer(this); }

		/// <summary>
		/// "#region Helpers" yields "Helpers"; a bare "#region" trims to empty and falls back to
		/// the literal "#region" so the fold always has a caption.
		/// </summary>
		private string GetOutlineText(SyntaxTrivia trivia) {
			string result = trivia.ToString().Replace("#region", "").Trim();
			return (result != string.Empty) ? result : "#region";
		}

		/// <summary>
		/// Uses spans and texts as a stack with index as its top, so each #endregion closes the
		/// most recently opened region. Tracing with level L: #region A then #region B gives L+2,
		/// the first #endregion closes B at L+1, the second closes A at L. An #endregion with
		/// nothing open is ignored, and a region never closed adds no range.
		/// </summary>
		protected override void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level) {
			IList<Microsoft.CodeAnalysis.Text.TextSpan> spans = new List<Microsoft.CodeAnalysis.Text.TextSpan>();
			IList<string> texts = new List<string>();
			int index = -1;
			string text = "...";
			foreach (SyntaxTrivia trivia in node.DescendantTrivia()) {
				if (trivia.IsKind(SyntaxKind.RegionDirectiveTrivia)) {
					index++;
					level++;
					spans.Add(trivia.Span);
					text = this.GetOutlineText(trivia);
					texts.Add(text);
				}
				if (trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia) && index >= 0) {
					// The folded span runs from the start of the #region directive to the end of
					// the matching #endregion, covering both directive lines.
					Microsoft.CodeAnalysis.Text.TextSpan span = new Microsoft.CodeAnalysis.Text.TextSpan(spans[index].Start, trivia.Span.End - spans[index].Start);
					text = texts[index];
					spans.RemoveAt(index);
					texts.RemoveAt(index);
					index--;
					level--;
					Microsoft.CodeAnalysis.FileLinePositionSpan line = resolver.GetLineSpan(span);
					// Points are built as (column, line), taking the start and end positions the
					// resolver maps from the span.
					ranges.Add(new OutlineRange(new Point(line.StartLinePosition.Character, line.StartLinePosition.Line),
						new Point(line.EndLinePosition.Character, line.EndLinePosition.Line), level, text));
				}
			}
		}

		/// <summary>
		/// Only these characters get C#-specific handling; everything else falls back to the base
		/// parser's mapping.
		/// </summary>
		public override CodeCompletionType GetCompletionType(char ch) {
			switch (ch) {
				case '>': return CodeCompletionType.TagAutoComplete;
				case ' ':
				case '=': return CodeCompletionType.AttributeListAutoPopup;
				case '/': return CodeCompletionType.CommentAutoComplete;
				case '[': return CodeCompletionType.AttributeAutoComplete;
				default: return base.GetCompletionType(ch);
			}
		}
		#region CsTokenizer
		internal protected class CsTokenizer: Tokenizer {
			public CsTokenizer(RoslynParser parser)
				: base(parser) { }

			/// <summary>
			/// Style code returned for type names by both the syntax pass and the symbol pass,
			/// alongside the LexTokenType values.
			/// </summary>
			private enum CsLexToken { TypeName = 12 }

			/// <summary>
			/// The style argument is a raw SyntaxKind. Keyword and punctuation checks run before
			/// the switch, and any kind left unmatched is styled as whitespace.
			/// </summary>
			protected override int GetSyntaxToken(int style) {
				SyntaxKind kind = (SyntaxKind)style;
				if (SyntaxFacts.IsKeywordKind(kind) || SyntaxFacts.IsQueryContextualKeyword(kind)) return (int)RoslynParser.LexTokenType.BaseKeyword;
				if (SyntaxFacts.IsPunctuation(kind)) return (int)RoslynParser.LexTokenType.Operator;
				switch (kind) {
					case SyntaxKind.IdentifierToken: return (int)RoslynParser.LexTokenType.NoneStyle;
					case SyntaxKind.NumericLiteralToken: return (int)RoslynParser.LexTokenType.NumberLiteral;
					case SyntaxKind.CharacterLiteralToken:
					case SyntaxKind.StringLiteralToken: return (int)RoslynParser.LexTokenType.StringLiteral;
					case SyntaxKind.XmlTextLiteralToken:
					case SyntaxKind.SingleLineCommentTrivia:
					case SyntaxKind.MultiLineCommentTrivia: return (int)RoslynParser.LexTokenType.Comment;
					case SyntaxKind.EndOfDocumentationCommentToken:
					case SyntaxKind.DocumentationCommentExteriorTrivia:
					case SyntaxKind.SingleLineDocumentationCommentTrivia:
					case SyntaxKind.MultiLineDocumentationCommentTrivia:
					case SyntaxKind.DisabledTextTrivia:
					case SyntaxKind.XmlElement:
					case SyntaxKind.XmlComment: return (int)RoslynParser.LexTokenType.XmlComment;
					case SyntaxKind.IfDirectiveTrivia:
					case SyntaxKind.ElifDirectiveTrivia:
					case SyntaxKind.ElseDirectiveTrivia:
					case SyntaxKind.EndIfDirectiveTrivia:
					case SyntaxKind.RegionDirectiveTrivia:
					case SyntaxKind.EndRegionDirectiveTrivia:
					case SyntaxKind.DefineDirectiveTrivia:
					case SyntaxKind.UndefDirectiveTrivia:
					case SyntaxKind.ErrorDirectiveTrivia:
					case SyntaxKind.WarningDirectiveTrivia:
					case SyntaxKind.LineDirectiveTrivia:
					case SyntaxKind.PragmaWarningDirectiveTrivia:
					case SyntaxKind.PragmaChecksumDirectiveTrivia:
					case SyntaxKind.ReferenceDirectiveTrivia:
					case SyntaxKind.BadDirectiveTrivia: return (int)RoslynParser.LexTokenType.Directive;
					// Only reached from the symbol pass, which passes a type declaration's own
					// kind so the declared name gets the type-name style.
					case SyntaxKind.NamespaceDeclaration:
					case SyntaxKind.ClassDeclaration:
					case SyntaxKind.StructDeclaration:
					case SyntaxKind.InterfaceDeclaration:
					case SyntaxKind.EnumDeclaration: return (int)CsLexToken.TypeName;
				}
				return (int)RoslynParser.LexTokenType.WhiteSpace;
			}

			/// <summary>
			/// Named types get the type-name style; any other kind returns the raw IdentifierToken
			/// kind value.
			/// </summary>
			protected virtual int GetSymbolToken(SymbolKind kind) { return kind == SymbolKind.NamedType ? (int)CsLexToken.TypeName : (int)SyntaxKind.IdentifierToken; }

			/// <summary>
			/// Colours the declared name of a type declaration and every name that binds to a type
			/// (a constructor call counts as its type); -1 leaves other nodes to the syntax pass.
			/// </summary>
			protected override int GetSymbolToken(SyntaxNode node, SemanticModel model, out Microsoft.CodeAnalysis.Text.TextSpan span) {
				// Defaults to the whole node and is narrowed to the identifier only when a style
				// is returned.
				span = node.Span;
				var declaration = node as BaseTypeDeclarationSyntax;
				if (declaration != null) {
					span = declaration.Identifier.Span;
					return GetSyntaxToken((int)node.Kind());
				}
				var name = node as SimpleNameSyntax;
				if (name != null) {
					// Symbol is null when binding fails or is ambiguous, so such names fall
					// through to -1.
					var symbol = model.GetSymbolInfo(name).Symbol;
					if (symbol is IMethodSymbol && ((IMethodSymbol)symbol).MethodKind == MethodKind.Constructor) symbol = symbol.ContainingType;
					if (symbol is INamedTypeSymbol) {
						span = name.Identifier.Span;
						return GetSymbolToken(symbol.Kind);
					}
				}
				return -1;
			}

			/// <summary>
			/// Recursion through nested elements emits each start tag, then its inner content, then
			/// its end tag, keeping tokens in document order. Node kinds other than text and full
			/// elements add nothing.
			/// </summary>
			private void ProcessXmlContent(SyntaxList<XmlNodeSyntax> content, TokenList tokens, SpanResolver resolver) {
				foreach (XmlNodeSyntax item in content) {
					if (item != null) {
						if (item is XmlTextSyntax) {
							foreach (SyntaxToken token in (item as XmlTextSyntax).TextTokens) {
								// A text token with leading trivia, such as the /// exterior on a
								// continuation line, is split so the trivia and the text each get
								// their own kind.
								if (!token.HasLeadingTrivia) AddSyntaxToken(tokens, resolver, token.FullSpan, token.RawKind);
								else {
									foreach (SyntaxTrivia trivia in token.LeadingTrivia) AddSyntaxToken(tokens, resolver, trivia.FullSpan, trivia.RawKind);
									AddSyntaxToken(tokens, resolver, token.Span, token.RawKind);
								}
							}
						} else if (item is XmlElementSyntax) {
							// Both tags take the element's kind, which GetSyntaxToken styles as an
							// XML comment.
							AddSyntaxToken(tokens, resolver, (item as XmlElementSyntax).StartTag.FullSpan, item.RawKind);
							ProcessXmlContent((item as XmlElementSyntax).Content, tokens, resolver);
							AddSyntaxToken(tokens, resolver, (item as XmlElementSyntax).EndTag.FullSpan, item.RawKind);
						}
					}
				}
			}

			/// <summary>
			/// Emits the token, then all of its leading and trailing trivia, then recurses into
			/// children. For a node, AsToken gives a default token, so the child recursion does the
			/// real work.
			/// </summary>
			protected override void AddSyntaxTokens(TokenList tokens, SpanResolver resolver, SyntaxNodeOrToken nodeOrToken) {
				SyntaxToken token = nodeOrToken.AsToken();
				AddSyntaxToken(tokens, resolver, token.Span, token.RawKind);
			
				foreach (SyntaxTrivia item in token.GetAllTrivia()) {
					// Documentation comments are walked as XML; other structured trivia, such as
					// directives, are coloured over their full span with their own kind.
					if (item.HasStructure) {
						SyntaxNode node = item.GetStructure();
						if (node is DocumentationCommentTriviaSyntax) ProcessXmlContent((node as DocumentationCommentTriviaSyntax).Content, tokens, resolver);
						else AddSyntaxToken(tokens, resolver, item.FullSpan, item.RawKind);
					} else AddSyntaxToken(tokens, resolver, item.Span, item.RawKind);
				}

				// Recursion depth follows the depth of the syntax tree.
				foreach (SyntaxNodeOrToken item in nodeOrToken.ChildNodesAndTokens()) AddSyntaxTokens(tokens, resolver, item);
			}
		}
		#endregion
	}
}
