/*
 * Specializes the Roslyn parser for Visual Basic. It binds to a VB solution, resets options,
 * smart-format and completion characters to the VB defaults, creates a VB completion repository
 * over the current syntax tree, turns #Region blocks into outline ranges and maps typed characters
 * to completion triggers. The nested tokenizer walks the tree recursively, emitting a span and
 * kind for each token and piece of trivia and descending into documentation comments element by
 * element. It then translates VB syntax kinds and resolved symbols into the token values used for
 * highlighting.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;
using VelneNo.Common;

namespace VelneNo.Syntax.Parsers.Roslyn
{
    [ToolboxBitmap(typeof(RoslynParser), "images.VbParser_Roslyn.bmp")]
    [DesignerCategory("Code")]
    public class VbParser : RoslynParser
    {
        #region Public constructors

        public VbParser()
            : this(VbSolution.DefaultSolution)
        {
        }

        public VbParser(IRoslynSolution roslynSolution)
            : base(roslynSolution)
        {
            this.roslynSolution = roslynSolution;
        }

        #endregion

        #region Public methods

        public override void ResetOptions()
        {
            this.Options = SyntaxParserConsts.DefaultVbSyntaxOptions;
        }

        public override ICodeCompletionRepository CreateRepository()
        {
            return new VbRepository(this.roslynSolution, false, this.SyntaxTree);
        }

        #endregion

        #region Protected methods

        public override void ResetSmartFormatChars()
        {
            this.SmartFormatChars = ParserConsts.DefaultVbSmartFormatChars.ToCharArray();
        }

        public override void ResetCodeCompletionChars()
        {
            this.CodeCompletionChars = ParserConsts.DefaultVbCodeCompletionChars.ToCharArray();
        }

        /// <summary>
        /// Designer serialization hook: true only when the characters differ from the VB default
        /// string, so after ResetSmartFormatChars the empty array matches the empty default and
        /// nothing is written.
        /// </summary>
        public override bool ShouldSerializeSmartFormatChars()
        {
            return new string(this.SmartFormatChars) != ParserConsts.DefaultVbSmartFormatChars;
        }

        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(this.CodeCompletionChars) != ParserConsts.DefaultVbCodeCompletionChars;
        }

        protected override void InitLanguage()
        {
            this.Scheme.FileType = "vb";
        }

        protected override Tokenizer CreateTokenizer()
        {
            return new VbTokenizer(this);
        }

        /// <summary>
        /// Token value the tokenizer returns for type declarations and type names, alongside the
        /// RoslynParser.Token values.
        /// </summary>
        private enum VbLexToken
        {
            TypeName = 12,
        }

        /// <summary>
        /// For #Region "Helpers" the keyword is removed case-insensitively, the rest trimmed and
        /// the quotes dropped, giving Helpers; if nothing remains the label is #region.
        /// </summary>
        private string GetOutlineText(SyntaxTrivia trivia)
        {
            var res = Regex.Replace(trivia.ToString(), "#region", "", RegexOptions.IgnoreCase).Trim().Replace("\"", "");
            return res != string.Empty ? res : "#region";
        }

        /// <summary>
        /// Uses a stack of open regions so nested regions pair correctly: each #End Region closes
        /// the most recently opened #Region. The level is taken after it is decremented, so it is
        /// the outer depth. An #End Region with nothing open is skipped.
        /// </summary>
        protected override void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
            var textSpans = new List<TextSpan>();
            var texts = new List<string>();

            // Index of the innermost open region in the two parallel lists; -1 means none is open.
            int startIndex = -1;
            var text = "...";

            foreach (var trivia in node.DescendantTrivia())
            {
                if (trivia.IsKind(SyntaxKind.RegionDirectiveTrivia))
                {
                    startIndex++;
                    level++;

                    textSpans.Add(trivia.Span);
                    text = this.GetOutlineText(trivia);
                    texts.Add(text);
                }

                // Example starting at level 0: #Region A raises level to 1 and #Region B to 2; the
                // first #End Region closes B and records it at level 1, the second closes A at
                // level 0. A #Region never closed yields no range.
                if (trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia) && startIndex >= 0)
                {
                    // The fold runs from the start of the #Region directive to the end of its
                    // matching #End Region.
                    var typeSpan = new TextSpan(textSpans[startIndex].Start, trivia.Span.End - textSpans[startIndex].Start);
                    text = texts[startIndex];

                    textSpans.RemoveAt(startIndex);
                    texts.RemoveAt(startIndex);

                    startIndex--;
                    level--;

                    var typeLineSpan = resolver.GetLineSpan(typeSpan);
                    // Points are built as column, then line, from Roslyn's zero-based line
                    // positions.
                    ranges.Add(new OutlineRange(new Point(typeLineSpan.StartLinePosition.Character, typeLineSpan.StartLinePosition.Line), new Point(typeLineSpan.EndLinePosition.Character, typeLineSpan.EndLinePosition.Line), level, text));
                }
            }
        }

        internal protected class VbTokenizer : Tokenizer
        {
            public VbTokenizer(RoslynParser parser) : base(parser) { }


            /// <summary>
            /// Keyword and punctuation tests run before the switch, so those kinds map to Keyword
            /// or Operator whatever the cases list. Type statements map to TypeName; inactive
            /// conditional text and documentation XML share XmlComment; directives map to
            /// PreProcessor; any unlisted kind falls back to Text.
            /// </summary>
            protected override int GetSyntaxToken(int style)
            {
                var syntaxKind = (SyntaxKind)style;

                if (SyntaxFacts.IsKeywordKind(syntaxKind) || SyntaxFacts.IsContextualKeyword(syntaxKind))
                    return (int)RoslynParser.Token.Keyword;

                if (SyntaxFacts.IsPunctuation(syntaxKind))
                    return (int)RoslynParser.Token.Operator;

                switch (syntaxKind)
                {
                    case SyntaxKind.IdentifierToken:
                        return (int)RoslynParser.Token.Identifier;

                    case SyntaxKind.NamespaceStatement:
                    case SyntaxKind.ClassStatement:
                    case SyntaxKind.InterfaceStatement:
                    case SyntaxKind.StructureStatement:
                    case SyntaxKind.EnumStatement:
                        return (int)VbLexToken.TypeName;

                    case SyntaxKind.CommentTrivia:
                    case SyntaxKind.XmlTextLiteralToken:
                        return (int)RoslynParser.Token.Comment;

                    case SyntaxKind.IntegerLiteralToken: case SyntaxKind.FloatingLiteralToken: case SyntaxKind.DecimalLiteralToken:
                        return (int)RoslynParser.Token.Number;

                    case SyntaxKind.XmlElement:
                    case SyntaxKind.XmlComment:
                    case SyntaxKind.DocumentationCommentTrivia:
                    case SyntaxKind.DocumentationCommentExteriorTrivia:
                    case SyntaxKind.DisabledTextTrivia:
                        return (int)RoslynParser.Token.XmlComment;

                    case SyntaxKind.StringLiteralToken:
                    case SyntaxKind.CharacterLiteralToken:
                        return (int)RoslynParser.Token.String;

                    case SyntaxKind.IfDirectiveTrivia:
                    case SyntaxKind.ElseIfDirectiveTrivia:
                    case SyntaxKind.ElseDirectiveTrivia:
                    case SyntaxKind.EndIfDirectiveTrivia:
                    case SyntaxKind.RegionDirectiveTrivia:
                    case SyntaxKind.EndRegionDirectiveTrivia:
                    case SyntaxKind.ReferenceDirectiveTrivia:
                    case SyntaxKind.BadDirectiveTrivia:
                        return (int)RoslynParser.Token.PreProcessor;
                }

                return (int)RoslynParser.Token.Text;
            }

            protected virtual int GetSymbolToken(SymbolKind kind)
            {
                if (kind == SymbolKind.NamedType)
                    return (int)VbLexToken.TypeName;
                
                return (int)SyntaxKind.IdentifierToken;
            }

            /// <summary>
            /// Declarations narrow the span to the name: for Class Foo only Foo is marked, while a
            /// namespace marks its whole name, such as A.B. Other simple or generic names, but not
            /// qualified ones, are bound through the model; a definition that is a constructor or a
            /// named type becomes TypeName. A generic name bound to a constructed type, which is
            /// not a definition, e.g. List(Of Integer), has its span cut to the identifier so only
            /// List is marked. Anything else returns -1.
            /// </summary>
            protected override int GetSymbolToken(SyntaxNode node, SemanticModel model, out TextSpan span)
            {
                span = node.Span;

                switch (node.Kind())
                {
                    case SyntaxKind.NamespaceStatement:
                        span = ((NamespaceStatementSyntax)node).Name.Span;
                        return GetSyntaxToken((int)SyntaxKind.NamespaceStatement);

                    case SyntaxKind.ClassStatement:
                        span = ((ClassStatementSyntax)node).Identifier.Span;
                        return GetSyntaxToken((int)SyntaxKind.ClassStatement);

                    case SyntaxKind.StructureStatement:
                        span = ((StructureStatementSyntax)node).Identifier.Span;
                        return GetSyntaxToken((int)SyntaxKind.StructureStatement);

                    case SyntaxKind.InterfaceStatement:
                        span = ((InterfaceStatementSyntax)node).Identifier.Span;
                        return GetSyntaxToken((int)SyntaxKind.InterfaceStatement);

                    case SyntaxKind.EnumStatement:
                        span = ((EnumStatementSyntax)node).Identifier.Span;
                        return GetSyntaxToken((int)SyntaxKind.EnumStatement);
                }

                if (node is NameSyntax && !(node is QualifiedNameSyntax))
                {
                    var info = model.GetSymbolInfo(node);
                    if (info.Symbol != null && info.Symbol.IsDefinition)
                    {
                        if ((info.Symbol is IMethodSymbol) && ((IMethodSymbol)info.Symbol).MethodKind == MethodKind.Constructor)
                            return this.GetSymbolToken(SymbolKind.NamedType);
                        
                        if (info.Symbol is INamedTypeSymbol)
                            return this.GetSymbolToken(info.Symbol.Kind);
                    }
                    else if (node is GenericNameSyntax && info.Symbol != null && info.Symbol is INamedTypeSymbol)
                    {
                        var children = node.ChildNodesAndTokens();
                        if (children.Count > 0 && children[0].Kind() == SyntaxKind.IdentifierToken)
                            span = children[0].Span;

                        return this.GetSymbolToken(info.Symbol.Kind);
                    }
                }

                return -1;
            }

            /// <summary>
            /// Handles text nodes and full elements. A text token with leading trivia, such as a
            /// documentation comment exterior, emits each trivia piece and then the token
            /// separately. An element emits its start tag, recurses into its content, then emits
            /// its end tag, with both tags given the element's kind so GetSyntaxToken maps them to
            /// XmlComment.
            /// </summary>
            void ProcessXmlContent(SyntaxList<XmlNodeSyntax> content, TokenList tokens, SpanResolver resolver)
            {
                foreach (var n in content)
                {
                    if (n is XmlTextSyntax)
                    {
                        foreach (var t in (n as XmlTextSyntax).TextTokens)
                        {
                            if (t.HasLeadingTrivia)
                            {
                                foreach (var trivia in t.LeadingTrivia)
                                    AddSyntaxToken(tokens, resolver, trivia.FullSpan, trivia.RawKind);
                                AddSyntaxToken(tokens, resolver, t.Span, t.RawKind);
                            }
                            else
                                AddSyntaxToken(tokens, resolver, t.FullSpan, t.RawKind);
                        }
                    }
                    else if (n is XmlElementSyntax)
                    {
                        AddSyntaxToken(tokens, resolver, ((XmlElementSyntax)n).StartTag.FullSpan, n.RawKind);
                        ProcessXmlContent(((XmlElementSyntax)n).Content, tokens, resolver);
                        AddSyntaxToken(tokens, resolver, ((XmlElementSyntax)n).EndTag.FullSpan, n.RawKind);
                    }
                }
            }

            /// <summary>
            /// Pre-order walk: the current token and its leading and trailing trivia are emitted,
            /// then every child node or token is visited recursively. Documentation comments are
            /// split into XML parts through ProcessXmlContent; other structured trivia, such as
            /// directives, is emitted whole with its full span, and plain trivia with its span.
            /// </summary>
            protected override void AddSyntaxTokens(TokenList tokens, SpanResolver resolver, SyntaxNodeOrToken nodeOrToken)
            {
                var token = nodeOrToken.AsToken();
                AddSyntaxToken(tokens, resolver, token.Span, token.RawKind);

                foreach (var trivia in token.GetAllTrivia())
                {
                    if (trivia.HasStructure)
                    {
                        var struc = trivia.GetStructure();
                        if (struc is DocumentationCommentTriviaSyntax)
                            ProcessXmlContent(((DocumentationCommentTriviaSyntax)struc).Content, tokens, resolver);
                        else
                            AddSyntaxToken(tokens, resolver, trivia.FullSpan, trivia.RawKind);
                    }
                    else
                        AddSyntaxToken(tokens, resolver, trivia.Span, trivia.RawKind);
                }

                var children = nodeOrToken.ChildNodesAndTokens();
                foreach (var child in children)
                    AddSyntaxTokens(tokens, resolver, child);
            }
        }
        
        #endregion

        /// <summary>
        /// The apostrophe starts a VB comment, hence the Comment trigger; characters not listed,
        /// including '.' and '(' from the VB completion list, fall through to the base class.
        /// </summary>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            switch (ch)
            {
                case ' ':
                case '=':
                    return CodeCompletionType.Automatic;
                case ',':
                    return CodeCompletionType.Parameter;
                case '<':
                    return CodeCompletionType.GenericBegin;
                case '>':
                    return CodeCompletionType.GenericEnd;
                case '\'':
                    return CodeCompletionType.Comment;
                default:
                    return base.GetCompletionType(ch);
            }
        }
    }
}
