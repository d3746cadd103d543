/*
 * Supplies Roslyn-based C# editor services on top of RoslynRepository: member completion lists,
 * XML doc-comment templates, parameter and generic-parameter info, quick info, a switch-case
 * snippet body, outline regions and declaration lookup. Most entry points first call GetModel for
 * the semantic model and syntax tree, and return null or false when none is available. They then
 * locate the token or node at the caret and query Roslyn, mainly through Recommender and the
 * semantic model. The results are packed into CsListMembers or CsParameterInfo lists whose entries
 * are built with CreateListMember, Fill and AddMember. Caret ranges come back to the caller
 * through ref position and endPos arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Text;
using VelneNo.Syntax.CodeCompletion;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Recommendations;
using Microsoft.CodeAnalysis.Text;
using SymbolKind = Microsoft.CodeAnalysis.SymbolKind;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// C# specialisation of the shared Roslyn repository; the overrides below supply C#-specific
    /// syntax kinds and completion rules to the base class.
    /// </summary>
    public class CsRepository : RoslynRepository
    {
        private readonly IRoslynSolution roslynSolution;

        /// <summary>
        /// Predicate for narrowing symbol lists by accessibility, static-ness and namespace kind.
        /// </summary>
        protected class Filter
        {
            /// <summary>
            /// Private and initialised to Public, so accessibility matching compares against
            /// Public.
            /// </summary>
            private Accessibility Accessibility = Accessibility.Public;
            public bool MustBeStatic = false;
            public bool MustNotbeStatic = false;
            public bool MustBeNamespace = false;

            public bool CanFilter(ISymbol symbol)
            {
                // A symbol passes only when it can be referenced by name, its declared
                // accessibility equals the Accessibility field (or that field is NotApplicable),
                // and every Must flag that is set holds. An unset flag imposes no constraint. For
                // example, with MustBeStatic set, an instance method fails while a static method
                // passes.
                return
                        symbol.CanBeReferencedByName &&
                        (symbol.DeclaredAccessibility == Accessibility || Accessibility == Accessibility.NotApplicable) &&
                        (!MustBeStatic || (MustBeStatic && symbol.IsStatic)) &&
                        (!MustNotbeStatic || (MustNotbeStatic && !symbol.IsStatic)) &&
                        (!MustBeNamespace || (MustBeNamespace && symbol.Kind == SymbolKind.Namespace));
            }
        }

        /// <summary>
        /// The solution is handed to the base constructor and also kept in a field of this class.
        /// </summary>
        public CsRepository(IRoslynSolution roslynSolution, bool caseSensitive, ISyntaxTree syntaxTree)
            : base(roslynSolution, caseSensitive, syntaxTree)
        {
            this.roslynSolution = roslynSolution;
        }

        /// <summary>
        /// Only brace-delimited statement blocks count here; the broader set is in IsBlockNode.
        /// </summary>
        protected override bool IsBlockSyntax(SyntaxNode node)
        {
            return node is BlockSyntax;
        }

        /// <summary>
        /// Nodes whose braces open a scope: statement blocks, type and namespace declarations,
        /// switch statements and accessor lists.
        /// </summary>
        protected override bool IsBlockNode(SyntaxNode node)
        {
            return node is BlockSyntax || node is BaseTypeDeclarationSyntax || node is NamespaceDeclarationSyntax || node is SwitchStatementSyntax || node is AccessorListSyntax;
        }

        protected override bool IsCloseToken(SyntaxToken token, int pos)
        {
            // Matches only a closing brace that starts exactly at pos; a brace that merely covers
            // pos does not count.
            return token.Span.Start == pos && token.ValueText == "}";
        }

        /// <summary>
        /// When the token is a dot, reports through kind the symbol kind of the expression in front
        /// of it. It returns false for any other token and when nothing binds.
        /// </summary>
        private bool SymbolKindBeforeDot(SemanticModel model, SyntaxToken token, ref SymbolKind kind)
        {
            if (token.Kind() == SyntaxKind.DotToken)
            {
                // Binds the node before the dot speculatively as an expression, at that node's own
                // end offset, so the partly typed text after the dot does not affect the result.
                SymbolInfo info = model.GetSpeculativeSymbolInfo(token.GetPreviousToken().Parent.Span.End, token.GetPreviousToken().Parent, SpeculativeBindingOption.BindAsExpression);
                // Candidate symbols are checked before the resolved symbol, so an ambiguous or
                // failed binding still yields the kind of its first candidate.
                if (info.CandidateSymbols.Length > 0)
                {
                    kind = info.CandidateSymbols[0].Kind;
                    return true;
                }

                if (info.Symbol != null)
                {
                    kind = info.Symbol.Kind;
                    return true;
                }

                return false;
            }
            return false;
        }
        
        /// <summary>
        /// True when the position sits inside a comment or doc comment trivia, or after a
        /// single-line comment on the same line.
        /// </summary>
        private bool IsCommentArea(SyntaxTree tree, int position)
        {
            bool result;
            // Finds the trivia covering the position; a position inside any of the four comment
            // trivia kinds is a comment at once.
            SyntaxTrivia trivia = tree.GetRoot().FindTrivia(position);
            if (trivia.Kind() == SyntaxKind.MultiLineCommentTrivia ||
                trivia.Kind() == SyntaxKind.SingleLineCommentTrivia ||
                trivia.Kind() == SyntaxKind.MultiLineDocumentationCommentTrivia ||
                trivia.Kind() == SyntaxKind.SingleLineDocumentationCommentTrivia)
            {
                return true;
            }
            result = false;
            // The token that owns the found trivia; its trivia lists are walked below.
            SyntaxToken st = trivia.Token;
            // Walks the token's leading and trailing trivia before the found trivia: a line comment
            // turns the flag on and a later end-of-line turns it off, so only a comment on the
            // current line counts. For "// a\r\n  x" at x the result is false; at the end of
            // "x; // a" it is true.
            foreach (var item in st.LeadingTrivia.Concat(st.TrailingTrivia).Where(t => t.SpanStart < trivia.SpanStart))
            {
                switch (item.Kind())
                {
                    case SyntaxKind.EndOfLineTrivia:
                        result = false;
                        break;
                    case SyntaxKind.SingleLineCommentTrivia:
                    case SyntaxKind.DocumentationCommentExteriorTrivia:
                        result = true; 
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        private bool IsXmlCommentArea(SyntaxTrivia trivia)
        {
            if (trivia.Kind() == SyntaxKind.MultiLineDocumentationCommentTrivia || 
                trivia.Kind() == SyntaxKind.SingleLineDocumentationCommentTrivia)
                return true;
            return false;
        }

        /// <summary>
        /// The prefix that triggers a doc-comment template. Derived classes may override it, and an
        /// empty string turns the XmlComment completion off.
        /// </summary>
        public virtual string GetXmlComment()
        {
            return SyntaxParserConsts.XmlCommentStart;
        }

        private bool IsVoidType(TypeSyntax syntax)
        {
            // A predefined void type exposes the void keyword as a direct child token. Named or
            // qualified types have no such token and report false.
            foreach (var token in syntax.ChildTokens())
            {
                if (token.Kind() == SyntaxKind.VoidKeyword)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the doc-comment skeleton as lines joined by CRLF, with no trailing newline. Each
        /// line starts with the comment prefix and a space. The lines are: a summary open tag, a
        /// caret marker line, a summary close tag, one param line per parameter, and a returns line
        /// for non-void methods. For "int Add(int a, int b)" with "///" that gives six lines.
        /// Constructors and destructors get param lines but never a returns line, because only
        /// MethodDeclarationSyntax is checked for a return type.
        /// </summary>
        protected virtual string GetCommentTemplateForNode(CSharpSyntaxNode refNode, string comment)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(comment + ' ' + string.Format(SyntaxParserConsts.XmlTag, "summary"));
            sb.Append("\r\n");
            sb.Append(comment + ' ' + SyntaxConsts.DefaultCaretSymbol);
            sb.Append("\r\n");
            sb.Append(comment + ' ' + string.Format(SyntaxParserConsts.XmlEndTag, "summary".ToLower()));
            if (refNode is BaseMethodDeclarationSyntax)
            {
                var paramList = (refNode as BaseMethodDeclarationSyntax).ParameterList;
                if (paramList != null)
                {
                    var parameters = paramList.Parameters;
                    foreach (var parameter in parameters)
                    {
                        sb.Append("\r\n");
                        // XmlComplexTag is filled with the tag "param", the attribute "name" and
                        // the parameter's identifier.
                        sb.Append(comment + ' ' + string.Format(SyntaxParserConsts.XmlComplexTag,
                                                                "param", "name", parameter.Identifier));
                    }
                }
                
                if (refNode is MethodDeclarationSyntax)
                {
                    var returnType = (refNode as MethodDeclarationSyntax).ReturnType;
                    if (returnType != null && !IsVoidType(returnType))
                    {
                        sb.Append("\r\n");
                        sb.Append(comment + ' ' + string.Format(SyntaxParserConsts.XmlTag, "returns"));
                        // The returns close tag is appended on the same line as its open tag,
                        // leaving an empty element for the user to fill.
                        sb.Append(string.Format(SyntaxParserConsts.XmlEndTag, "returns"));
                    }
                }
            }
            return sb.ToString();
        }        

        public override void CodeCompletion(Point position, CodeCompletionArgs e)
        {
            // Only XmlComment completion is handled here; every other completion type goes to the
            // base implementation.
            switch (e.CompletionType)
            {
                case CodeCompletionType.XmlComment:
                    {
                        if (Document == null)
                            return;
                        // Blocks on the asynchronous text fetch; completion runs synchronously.
                        var sourceText = Document.GetTextAsync().Result;
                        if (sourceText == null)
                            return;

                        // Converts the caret point into a text offset, which is compared with
                        // trivia spans below.
                        int pos = GetPosFromPosition(sourceText, position);                                                
                        SemanticModel semanticModel;
                        SyntaxTree tree;
                        if (!GetModel(out semanticModel, out tree))
                            return;
                        string comment = GetXmlComment();
                        var trivia = tree.GetRoot().FindTrivia(pos);
                        // Acts only when the prefix is non-empty and the caret offset sits exactly
                        // at the start of documentation-comment trivia, i.e. right where the user
                        // began typing the prefix.
                        if (comment != string.Empty && pos >= 0 && pos == trivia.SpanStart &&
                            IsXmlCommentArea(trivia))
                        {
                            var token = tree.GetRoot().FindToken(pos);
                            // The nearest member declaration holding the token (the token's parent
                            // is a type for "void M()") is offered only when the trivia is its own
                            // leading trivia, i.e. the member starts with that token; a statement
                            // inside a body gets nothing.
                            var node = token.Parent?.FirstAncestorOrSelf<MemberDeclarationSyntax>();
                            if (node != null && node.GetFirstToken() == token)
                            {
                                string text = GetCommentTemplateForNode(node, comment);
                                if (text != string.Empty)
                                {
                                    e.EndPosition = position;
                                    // The replaced range starts comment.Length columns left of the
                                    // caret on the same row, clamped at column 0, so the typed
                                    // prefix is overwritten by the template. Example: caret at
                                    // X=11 with "///" gives a start at X=8.
                                    e.StartPosition = new Point(Math.Max(0, position.X - comment.Length), position.Y);
                                    e.Provider = new Syntax.CodeCompletion.CommentInfo();
                                    ((Syntax.CodeCompletion.CommentInfo)e.Provider).Text = text;                                    
                                    e.SelIndex = 0;
                                }
                            }
                        }                        
                    }
                    break;
                default:
                    base.CodeCompletion(position, e);
                    break;
            }
        }

        /// <summary>
        /// Builds an event-handler name from the left side of "+=" by walking member accesses from
        /// right to left, with node being the enclosing type declaration. Inside class Form1,
        /// "button1.Click" first gives "_Click" and then "button1_Click". A bare "Click" gives
        /// "Form1_Click", as does "this.Click". Expression kinds other than these three leave
        /// fullName unchanged.
        /// </summary>
        private void GetFullName(SyntaxNode node, ExpressionSyntax expr, ref string fullName)
        {
            switch (expr.Kind())
            {
                case SyntaxKind.SimpleMemberAccessExpression:
                    var memberExpr = (MemberAccessExpressionSyntax)expr;
                    fullName = '_' + memberExpr.Name.Identifier.Text + fullName;
                    GetFullName(node, memberExpr.Expression, ref fullName);
                    break;
                case SyntaxKind.IdentifierName:
                    var identifier = (IdentifierNameSyntax)expr;
                    // A bare identifier is the whole left side only when nothing has been
                    // accumulated yet, so the enclosing type's name is put in front of it.
                    fullName = fullName == string.Empty ? GetNodeName(node) + '_' + identifier.Identifier.Text : identifier.Identifier.Text + fullName;
                    break;
                case SyntaxKind.ThisExpression:
                    fullName = GetNodeName(node) + fullName;
                    break;
            }
        }
        
        /// <summary>
        /// Only class, struct and interface declarations qualify; enums and other type kinds are
        /// not matched.
        /// </summary>
        private bool IsDeclNode(ref SyntaxNode node)
        {
            switch (node.Kind())
            {
                case SyntaxKind.ClassDeclaration:
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.InterfaceDeclaration:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the completion list at the caret. It first classifies the token just before the
        /// caret by completion type and parent node. That step sets flags and may move position,
        /// endPos and name, which tell the caller the text range being completed. It then fills the
        /// list in one of three modes: virtual base members after "override", a generated handler
        /// name after "+=", or the recommended symbols with keywords. The isDelegate flag is
        /// reported back through its ref argument. The method returns null in comments, when no
        /// model exists, and in the cases below that offer nothing.
        /// </summary>
        protected override IListMembers FillMembers(CodeCompletionType completionType, ref int position, ref int endPos, ref string name, ref bool isDelegate)
        {
                        
            SemanticModel model;
            SyntaxTree compilationUnit;
            if (!GetModel(out model, out compilationUnit))
                return null;

            // position - 1 is used so the token just typed is found rather than the one after the
            // caret; at the start of the document the first token is used.
            SyntaxToken token = compilationUnit.GetRoot().FindToken(Math.Max(position - 1, 0));
            
            // Completion is suppressed inside comments, including after a line comment on the same
            // line.
            if (IsCommentArea(compilationUnit, position))
            {
                return null;
            }
            // isAdd and isDot both cause keywords to be added to the list; isOverride and
            // isDelegate choose which symbols fill it.
            bool isAdd = false;
            bool isDot = false;
            bool isOverride = false;
            string prevName = string.Empty;
            string fullName = string.Empty;
            IEnumerable<ISymbol> delegateSymbols = null;
            if (completionType == CodeCompletionType.EventHandler)
            {
                // After the override keyword the list is filled from virtual base members instead
                // of the recommender.
                if (token.ValueText == "override")
                    isOverride = true;
                else
                    if (token.Parent is ExpressionSyntax && token.Parent.Kind() == SyntaxKind.AddAssignmentExpression)
                    {
                        // Climbs to the nearest class, struct or interface declaration; it stays
                        // null when the assignment has none.
                        SyntaxNode eventDeclNode = token.Parent;
                        while (eventDeclNode != null)
                            if (IsDeclNode(ref eventDeclNode))
                                break;
                            else
                                eventDeclNode = eventDeclNode.Parent;


                        var assignmentExpression = (AssignmentExpressionSyntax) token.Parent;

                        // prevName holds the event name. The recommender is queried at the start
                        // of that name so the returned symbols include the event itself, which
                        // FillDelegate then picks out by name.
                        if (assignmentExpression.Left is IdentifierNameSyntax)
                        {
                            prevName = (assignmentExpression.Left as IdentifierNameSyntax).Identifier.Text;
                            delegateSymbols = Recommender.GetRecommendedSymbolsAtPositionAsync(Document,
                                                                                    (assignmentExpression.Left as IdentifierNameSyntax).Identifier.SpanStart).Result;
                        }
                        else
                        if (assignmentExpression.Left is MemberAccessExpressionSyntax)
                        {
                            prevName = (assignmentExpression.Left as MemberAccessExpressionSyntax).Name.Identifier.Text;
                            delegateSymbols = Recommender.GetRecommendedSymbolsAtPositionAsync(Document,
                                                                                    (assignmentExpression.Left as MemberAccessExpressionSyntax).Name.SpanStart).Result;
                        }

                        GetFullName(eventDeclNode, assignmentExpression.Left, ref fullName);                        
                        
                        isAdd = false;
                        isDot = false;
                        isDelegate = true;
                    }
                    else
                        return null;
            }
            else
            if (token.Parent is ExpressionSyntax)
            {
                var expr = token.Parent as ExpressionSyntax;
                SimpleNameSyntax name1 = null;
                // An expression that forms a whole statement also gets keywords, since a statement
                // may start with one there.
                isAdd = expr.Parent is ExpressionStatementSyntax;
                isDot = isAdd;

                switch (expr.Kind())
                {
                    case SyntaxKind.IdentifierName:
                        name1 = expr as IdentifierNameSyntax;
                        // Dot completion with the caret strictly inside an identifier offers
                        // nothing. Otherwise the range starts at the identifier, except for
                        // ParameterInfo when the caret lies before it.
                        if (!(completionType == CodeCompletionType.Dot && position > name1.Span.Start &&
                             position < name1.Span.End))
                        {                            
                            if (completionType != CodeCompletionType.ParameterInfo || position >= name1.Span.Start)
                                position = name1.Span.Start;
                            // Keywords are dropped when the identifier is part of a qualified name
                            // or member access, where only members make sense.
                            isDot = !(name1.Parent is QualifiedNameSyntax) && !(name1.Parent is MemberAccessExpressionSyntax);
                        }
                        else
                            return null;
                        break;
                    case SyntaxKind.SimpleMemberAccessExpression:
                    case SyntaxKind.PointerMemberAccessExpression:
                        var instance = (expr as MemberAccessExpressionSyntax).Expression;
                        // With the caret inside the instance part of "a.b", the range becomes that
                        // instance expression; Dot completion there returns nothing.
                        if (position >= instance.Span.Start && position <= instance.Span.End)
                        {
                            if (completionType == CodeCompletionType.Dot)
                                return null;
                            position = instance.Span.Start;
                            endPos = instance.Span.End;
                        }
                        isAdd = false;
                        isDot = false;
                        break;
                    case SyntaxKind.QualifiedName:
                        // For a qualified name only its right part is tracked, but name below
                        // receives the full text, e.g. "System.Text".
                        name1 = ((QualifiedNameSyntax) expr).Right;
                        isAdd = false;
                        isDot = false;
                        break;
                    default:
                        // Any other expression kind takes the token itself as the range;
                        // ParameterInfo keeps a caret that lies before the token.
                        if (completionType != CodeCompletionType.ParameterInfo || position >= token.Span.Start)
                        {
                            position = token.Span.Start;
                            endPos = token.Span.End;
                        }
                        break;
                }
                // name is set only for identifier and qualified-name cases, and then holds the
                // expression's full source text.
                if (name1 != null) name = expr.ToString();
            }
            else if (token.Parent is StatementSyntax || token.Parent is MemberDeclarationSyntax)
            {
                SourceText text = compilationUnit.GetText();
                if (text != null)
                    if (IsValidCodeCompletionPosition(text, token.Span, position))
                    {
                        if (completionType != CodeCompletionType.ParameterInfo || position >= token.Span.Start)
                            position = token.Span.Start;
                        endPos = token.Span.End;
                        isAdd = true;
                    }
            }
            // check if override keyword is written
            else if (token.Parent is IncompleteMemberSyntax)
            {
                if (token.ValueText == "override")
                    isOverride = true;
                else
                {
                    position = token.Span.Start;
                    endPos = token.Span.End;
                    isAdd = true;
                }
            }
            else if (token.Parent is BlockSyntax)
            {
                isAdd = true;
                isDot = true;
            }
            else if (token.Parent is ParameterSyntax)
            {
                // Same caret rules as for a plain identifier: no Dot completion inside the token,
                // and the range starts at the token.
                if (!(completionType == CodeCompletionType.Dot && position > token.Span.Start &&
                position < token.Span.End))
                {
                    if (completionType != CodeCompletionType.ParameterInfo || position >= token.Span.Start)
                        position = token.Span.Start;
                    isAdd = true;
                    isDot = false;
                }
                else
                    return null;
            }
            // Recommendations are taken at the possibly moved position, so they describe what may
            // be typed at the start of the range being replaced.
            IEnumerable<ISymbol> symbols = Recommender.GetRecommendedSymbolsAtPositionAsync(Document, position).Result;
            if (symbols == null)
                return null;

            // Keyed by display name, so overloads and same-named symbols collapse into one entry.
            var fastMembers = new Dictionary<string, CsListMember>();
            CsListMembers memberList = new CsListMembers();

            // One containing-symbol context is computed per list and shared by every entry.
            var symbolInfo = new ContainingSymbolInfo(model, token.Parent);

            if (isAdd || isDot)
                memberList.AddKeywords(symbolInfo, model, token);

            if (isOverride)
            {
                // Only base members whose IsVirtual flag is set are offered. Choosing one is
                // finished by CompleteBaseMember when the popup closes.
                var overridesymbols = model.LookupBaseMembers(position).Where(t => t.IsVirtual);
                
                FillSymbols(overridesymbols, fastMembers, symbolInfo, memberList);
                memberList.ClosePopup += CompleteBaseMember;
            }
            else
            if (isDelegate)
                FillDelegate(delegateSymbols, fastMembers, symbolInfo, memberList, fullName, prevName);
            else
                FillSymbols(symbols, fastMembers, symbolInfo, memberList);
          
            memberList.Images = Images;
            // Focus mode is on when the caret sits inside a call to a generic method.
            memberList.FocusMode = IsGeneric(token.Parent, model);
            
            return memberList;
        }

        /// <summary>
        /// Adds one entry per event whose name equals eventName. Each entry inserts the generated
        /// handler name followed by a semicolon, e.g. "button1_Click;", with a hint as its display
        /// text.
        /// </summary>
        private void FillDelegate(IEnumerable<ISymbol> symbols, IDictionary<string, CsListMember> fastMembers, ContainingSymbolInfo symbolInfo, CsListMembers memberList, string fullName, string eventName)
        {
            symbols = symbols.Where(t => t.Name == eventName).Where(t => t.Kind == SymbolKind.Event);                
            foreach (var symbol in symbols)
            {
                CsListMember member = new CsListMember(memberList, true);
                member.Name = fullName + ";";
                member.DisplayText = " (press TAB to insert)";
                AddMember(memberList, member);                                
                fastMembers[fullName] = member;
            }
        }

        /// <summary>
        /// The first symbol with a given display name creates and fills an entry; each later symbol
        /// with the same name only raises that entry's Overloads by one. Several Console.WriteLine
        /// overloads therefore appear as a single item.
        /// </summary>
        private void FillSymbols(IEnumerable<ISymbol> symbols, IDictionary<string, CsListMember> fastMembers, ContainingSymbolInfo symbolInfo, CsListMembers memberList)
        {
            foreach (var symbol in symbols)
            {
                string memberName = GetSymbolFullName(symbol, memberList.UseHtmlFormatting);
                CsListMember member;
                if (fastMembers.TryGetValue(memberName, out member))
                {
                    member.Overloads = member.Overloads + 1;
                }
                else
                {
                    member = memberList.CreateListMember(symbol.Kind);
                    member.Info = symbolInfo;
                    member.Name = memberName;
                    member.Fill(symbol);                    
                    AddMember(memberList, member);                    
                    fastMembers[memberName] = member;
                }
            }
        }

        /// <summary>
        /// Shows the display string of the symbol bound at the position. When the symbol has a
        /// non-empty documentation summary, that summary follows after a DefaultBrTag line break.
        /// Returns null unless the token's parent is an expression that binds to a single symbol.
        /// </summary>
        protected override IQuickInfo QuickInfo(int position)
        {
            SemanticModel model;
            SyntaxTree compilationUnit;
            if (!GetModel(out model, out compilationUnit))
                return null;
            SyntaxToken token = compilationUnit.GetRoot().FindToken(position);
            var expr = token.Parent as ExpressionSyntax;
            if (expr != null)
            {
                var symbol = model.GetSymbolInfo(expr);
                if (symbol.Symbol != null)
                {
                    IQuickInfo info = new QuickInfo();
                    string newLine = SyntaxConsts.DefaultBrTag;
                    string text = symbol.Symbol.ToString();
                    var symbolInfo = symbol.Symbol.GetDocumentationComment();
                    if (symbolInfo != null)
                        if (!string.IsNullOrEmpty(symbolInfo.SummaryText))
                            text = text + newLine + symbolInfo.SummaryText;
                    info.Text = text;
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from the innermost node covering the zero-length span and climbs to the nearest
        /// GenericName. It returns null when no ancestor is generic.
        /// </summary>
        private SyntaxNode GetGenericNode(SyntaxNode root, int position)
        {
            SyntaxNode node = root.FindNode(new TextSpan(position, 0));
            while (node != null)
            {
                if (node.Kind() == SyntaxKind.GenericName)
                    return node;
                node = node.Parent;
            }
            return node;
        }

        private bool IsGeneric(SyntaxNode root, int position)
        {
            SyntaxNode node = GetGenericNode(root, position);
            return node != null;
        }

        /// <summary>
        /// Climbs to the nearest invocation. When the callee is a member access such as
        /// "list.Select(", it looks the name up among the symbols recommended at that name and
        /// reports whether any matching method is generic. Name matching follows CaseSensitive.
        /// Calls through a bare identifier or no enclosing invocation give false.
        /// </summary>
        private bool IsGeneric(SyntaxNode root, SemanticModel model)
        {
            while (root != null)
            {
                if (root.Kind() == SyntaxKind.InvocationExpression)
                    break;
                root = root.Parent;
            }

            if (root != null)
            {
                var invokeExpr = (InvocationExpressionSyntax)root;
                if (invokeExpr.Expression is MemberAccessExpressionSyntax)
                {
                    var memberExpr = (MemberAccessExpressionSyntax) invokeExpr.Expression;
                    int position = memberExpr.Name.SpanStart;
                    var symbols = Recommender.GetRecommendedSymbolsAtPositionAsync(Document, position).Result;
                    string name = memberExpr.Name.ToString();
                    foreach (var symbol in symbols)
                    {
                        if (string.Compare(symbol.Name, name, !CaseSensitive) == 0)
                        {
                            if (symbol is IMethodSymbol && (symbol as IMethodSymbol).IsGenericMethod)
                                return true;
                        }
                        
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lists the single symbol bound to the generic name around the caret, with parameters
        /// shown. position and endPos are left unchanged.
        /// </summary>
        protected override IListMembers GenericParameterInfo(ref int position, ref int endPos)
        {
            SemanticModel model;
            SyntaxTree compilationUnit;
            if (!GetModel(out model, out compilationUnit))
                return null;

            SyntaxNode node = GetGenericNode(compilationUnit.GetRoot(), position);
            if (node != null)
            {
                var info = model.GetSymbolInfo(node);
                if (info.Symbol != null)
                {
                    CsParameterInfo paramInfo = new CsParameterInfo();
                    paramInfo.ShowParams = true;
                    CsListMember member = paramInfo.CreateListMember(info.Symbol.Kind);
                    member.Name = info.Symbol.Name;
                    member.Fill(info.Symbol);
                    AddMember(paramInfo, member);
                    return paramInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the overloads of the call around the caret, selecting the overload that fits the
        /// typed arguments (the first when none does) and the argument the caret is in. The range
        /// is the statement holding the call. Returns null outside a call's argument list.
        /// </summary>
        protected override IListMembers ParameterInfo(ref int position, ref int endPos)
        {
            SemanticModel model;
            SyntaxTree compilationUnit;
            // position must be at least 1 so that the token before the caret can be read below.
            if (!GetModel(out model, out compilationUnit) || position <= 0 || IsCommentArea(compilationUnit, position))
                return null;

            // The token just before the caret is used, so "Foo(|" finds the open parenthesis
            // rather than the token after the caret.
            SyntaxNode node = compilationUnit.GetRoot().FindToken(position - 1).Parent;
            var fullInfo = new CsFullParamInfo(model, node, position);
            if (fullInfo.Symbols.IsDefaultOrEmpty)
                return null;

            CsParameterInfo paramInfo = new CsParameterInfo();
            paramInfo.ShowParams = true;
            var symbolInfo = new ContainingSymbolInfo(model, node);
            foreach (var symbol in fullInfo.Symbols)
            {
                CsListMember member = paramInfo.CreateListMember(symbol.Kind);
                member.Info = symbolInfo;
                member.Name = symbol.Name;
                member.Fill(symbol);
                paramInfo.Add(member);
            }
            paramInfo.SelIndex = Math.Max(fullInfo.SelectedSymbolIndex, 0);
            // The argument index the caret is in, as computed by CsFullParamInfo.
            paramInfo.CurrentParamIndex = fullInfo.SelectedArgumentIndex;
            paramInfo.Images = Images;
            // The reported range comes from CsFullParamInfo rather than from the caret.
            position = fullInfo.StartPosition;
            endPos = fullInfo.EndPosition;
            return paramInfo;
        }

        /// <summary>
        /// Returns the plain symbol name, with "&lt;&gt;" appended for generic symbols
        /// (HTML-escaped when formatting is on). The display parts are scanned from the end for the
        /// last part naming the symbol itself. If the next part is "&lt;", the symbol is generic.
        /// For List&lt;T&gt; the parts end "List", "&lt;", "T", "&gt;"; "T" names a different
        /// symbol, "List" matches, "&lt;" follows, and the result is "List&lt;&gt;".
        /// </summary>
        private string GetSymbolFullName(ISymbol symbol, bool useFormatting)
        {
            ImmutableArray<SymbolDisplayPart> list = symbol.ToDisplayParts();
            string result;
            if (list.Length > 1)
            {                
                int i = list.Length - 1;
                for (; i > -1; i--)
                {
                    if (list[i].Symbol != null)
                        if (list[i].Symbol.Name == symbol.Name)
                            break;
                }
                if (i != list.Length - 1 && list[i + 1].ToString() == "<")
                {
                    result = symbol.Name + (useFormatting ? "&lt;&gt;" : "<>");
                }
                else
                    result = symbol.Name;
            }
            else
                result = symbol.Name;
            return result;
        }

        /// <summary>
        /// Only a variable declarator inside a variable declaration is resolved: the declaration's
        /// type is bound, e.g. the Color symbol for "Color c". Any other node, or no model, gives
        /// an empty SymbolInfo.
        /// </summary>
        private SymbolInfo FindTypeDeclaration(SyntaxNode node)
        {
            SymbolInfo info = new SymbolInfo();
            SemanticModel semanticModel;
            SyntaxTree tree;
            if (!GetModel(out semanticModel, out tree))
                return info;
            if (node != null)
                if (node.Kind() == SyntaxKind.VariableDeclarator)
                {
                    if (node.Parent != null)
                        if (node.Parent.Kind() == SyntaxKind.VariableDeclaration)
                        {
                            var variableDeclSyntax = (VariableDeclarationSyntax)node.Parent;
                            info = semanticModel.GetSymbolInfo(variableDeclSyntax.Type);
                        }
                }
            return info;
        }

        /// <summary>
        /// Rebuilds dotted names recursively, e.g. "System.Drawing" from its qualified-name tree.
        /// Any other name kind, such as generic or alias-qualified, yields an empty string.
        /// </summary>
        private string GetQualifiedNodeName(SyntaxNode node)
        {
            string result = string.Empty;
            switch (node.Kind())
            {
                case SyntaxKind.IdentifierName:
                    result = (node as IdentifierNameSyntax).Identifier.Text;
                    break;
                case SyntaxKind.QualifiedName:
                    var qualifiedName = (node as QualifiedNameSyntax);                    
                    result = string.Format("{0}.{1}", GetQualifiedNodeName(qualifiedName.Left), GetQualifiedNodeName(qualifiedName.Right));
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the symbol's name, qualified with its containing chain unless that chain is
        /// already in scope at node. The chain stops at the first unnamed container, such as the
        /// global namespace, so Color in namespace A.B gives "A.B". It is in scope when an
        /// enclosing declaration's name equals it exactly, or when a top-level using directive
        /// names it. Otherwise the result is "A.B.Color".
        /// </summary>
        private string GetSymbolName(ISymbol symbol, SyntaxNode node)
        {
            string name = symbol.Name;
            string parentName = string.Empty;
            ISymbol parent = symbol.ContainingSymbol;
            while (parent != null)
            {
                if (parent.Name != string.Empty)
                    parentName = parentName == string.Empty ? parent.Name :
                                 string.Format("{0}.{1}", parent.Name, parentName);
                else
                    break;
                parent = parent.ContainingSymbol;
            }
            bool hasNamespace = false;
            SyntaxNode root = node.SyntaxTree.GetRootAsync().Result;
            SyntaxNode defNode = node;
            string defNodeName = string.Empty;
            if (parentName != string.Empty)
            {
                // Each enclosing declaration is compared with the whole dotted chain, so for a
                // nested type only a declaration whose name equals the full chain matches.
                while (defNode != null)
                {
                    if (IsDeclarationNode(ref defNode))
                    {
                        defNodeName = GetNodeName(defNode);
                        if (defNodeName == parentName)
                        {
                            hasNamespace = true;
                            break;
                        }
                    }
                    defNode = defNode.Parent;
                }
                if (!hasNamespace)
                {
                    // Only using directives that are direct children of the root are checked;
                    // usings inside a namespace block are not seen.
                    foreach (SyntaxNode child in root.ChildNodes())
                        if (child is UsingDirectiveSyntax)
                        {
                            var usingDecl = (UsingDirectiveSyntax)child;
                            defNodeName = GetQualifiedNodeName(usingDecl.Name);
                            if (defNodeName == parentName)
                            {
                                hasNamespace = true;
                                break;
                            }
                        }
                }
            }
            if (!hasNamespace && parentName != string.Empty)
                name = string.Format("{0}.{1}", parentName, name);
            return name;
        }

        /// <summary>
        /// Builds switch-case text for the type of the variable declared at the caret. Lookup
        /// starts one column left of the caret, clamped at 0. For "Color c" with members Red and
        /// Green, the code is two "case Color.X: break;" pairs followed by "default: break;", with
        /// CRLF line breaks. Returns true whenever a named type is found, even when no case was
        /// produced.
        /// </summary>
        public override bool ProcessSnippetBody(string text, Point position, out string code)
        {
            code = string.Empty;
            Point startPosition = new Point(Math.Max(position.X - 1, 0), position.Y);
            var decl = FindDeclaration(text, startPosition);
            if (decl != null)
            {
                SymbolInfo info = FindTypeDeclaration(decl);
                if (info.Symbol != null && info.Symbol is INamedTypeSymbol)
                {
                    var type = (INamedTypeSymbol)info.Symbol;
                    string name = GetSymbolName(info.Symbol, decl);
                    foreach (string memberName in type.MemberNames)
                    {
                        // Names starting with a dot (such as ".ctor") and names ending in an
                        // underscore are skipped.
                        if (memberName.StartsWith("."))
                            continue;
                        if (memberName.EndsWith("_"))
                            continue;
                        code = code + string.Format("case {0}.{1}: \r\nbreak;\r\n", name, memberName);                        
                    }
                    // default is added only after at least one case, so code stays empty for a
                    // type with no usable members.
                    if (code != string.Empty)
                        code = code + "default:\r\nbreak;";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Kinds treated as outline blocks. Unlike IsBlockNode, this set includes enums, loops, if,
        /// try and member declarations.
        /// </summary>
        protected override bool IsSyntaxBlockNode(SyntaxNode node)
        {
            switch (node.Kind())
            {
                case SyntaxKind.ClassDeclaration:
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.InterfaceDeclaration:
                case SyntaxKind.EnumDeclaration:
                case SyntaxKind.IfStatement:
                case SyntaxKind.WhileStatement:
                case SyntaxKind.ForStatement:
                case SyntaxKind.ForEachStatement:
                case SyntaxKind.DoStatement:
                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.ConstructorDeclaration:
                case SyntaxKind.DestructorDeclaration:
                case SyntaxKind.SwitchStatement:
                case SyntaxKind.PropertyDeclaration:
                case SyntaxKind.EventDeclaration:
                case SyntaxKind.IndexerDeclaration:
                case SyntaxKind.GetAccessorDeclaration:
                case SyntaxKind.SetAccessorDeclaration:
                case SyntaxKind.AddAccessorDeclaration:
                case SyntaxKind.RemoveAccessorDeclaration:
                case SyntaxKind.TryStatement:
                case SyntaxKind.NamespaceDeclaration:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Computes the fold region of a node. The region runs from the end of its header part
        /// (identifier, base list, keyword or parameter list) to the end of the node, shown as
        /// "...". Loops, if, switch, try and do fold only when checkStatements is set. Returns
        /// whether the node can fold; span falls back to the whole node.
        /// </summary>
        public override bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements)
        {
            outlineText = "...";
            span = node.Span;
            bool canBlock = false;
            TextSpan curSpan = new TextSpan(0, 0);
            // Class declarations get their header span here first; the switch below computes it
            // again for them.
            if (node is ClassDeclarationSyntax)
            {
                var classDecl = (ClassDeclarationSyntax) node;
                curSpan = classDecl.Identifier.Span;
                if (classDecl.BaseList != null)
                    curSpan = classDecl.BaseList.Span;
                canBlock = true;
            }
            switch (node.Kind())
            {
                case SyntaxKind.ClassDeclaration:
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.InterfaceDeclaration:
                case SyntaxKind.EnumDeclaration:
                    if (node is BaseListSyntax)
                    {
                        var baseListSyntax = (BaseListSyntax) node;
                        curSpan = baseListSyntax.Types.Span;
                        canBlock = true;
                    }
                    else
                    {
                        var typeDecl = (BaseTypeDeclarationSyntax) node;
                        curSpan = typeDecl.Identifier.Span;
                        if (typeDecl.BaseList != null)
                            curSpan = typeDecl.BaseList.Span;
                        canBlock = true;
                    }
                    break;

                case SyntaxKind.DoStatement:
                    var doStatement = (DoStatementSyntax)node;
                    curSpan = doStatement.DoKeyword.Span;
                    canBlock = checkStatements;
                    break;

                case SyntaxKind.ForStatement:
                    var forStatement = (ForStatementSyntax)node;
                    curSpan = forStatement.ForKeyword.Span;
                    canBlock = checkStatements;
                    break;

                case SyntaxKind.ForEachStatement:
                    var forEachStatement = (ForEachStatementSyntax)node;
                    curSpan = forEachStatement.ForEachKeyword.Span;
                    canBlock = checkStatements;
                    break;

                case SyntaxKind.SwitchStatement:
                    var switchStatement = (SwitchStatementSyntax)node;
                    curSpan = switchStatement.SwitchKeyword.Span;
                    canBlock = checkStatements;
                    break;

                case SyntaxKind.TryStatement:
                    var tryStatement = (TryStatementSyntax)node;
                    curSpan = tryStatement.TryKeyword.Span;
                    canBlock = checkStatements;
                    break;

                case SyntaxKind.WhileStatement:
                    var whileStatement = (WhileStatementSyntax)node;
                    curSpan = whileStatement.WhileKeyword.Span;
                    canBlock = checkStatements;
                    break;

                case SyntaxKind.IfStatement:
                    var ifStatement = (IfStatementSyntax)node;
                    curSpan = ifStatement.IfKeyword.Span;
                    canBlock = checkStatements;
                    break;

                case SyntaxKind.NamespaceDeclaration:
                    var namespaceDecl = (NamespaceDeclarationSyntax)node;
                    curSpan = namespaceDecl.Name.Span;
                    canBlock = true;
                    break;

                // A base list alone never folds.
                case SyntaxKind.BaseList:
                    var inheritClause = (BaseListSyntax)node;
                    curSpan = inheritClause.Types.Span;
                    canBlock = false;
                    break;

                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.DestructorDeclaration:
                case SyntaxKind.ConstructorDeclaration:
                    var baseMethodSyntax = (BaseMethodDeclarationSyntax)node;
                    // Methods, constructors and destructors fold from just after the closing
                    // parenthesis of their parameter list.
                    curSpan = baseMethodSyntax.ParameterList.Span;
                    canBlock = true;
                    break;

                case SyntaxKind.PropertyDeclaration:
                    var propSyntax = (PropertyDeclarationSyntax)node;
                    curSpan = propSyntax.Identifier.Span;
                    canBlock = true;
                    break;

                case SyntaxKind.IndexerDeclaration:
                    var indexerSyntax = (IndexerDeclarationSyntax)node;
                    curSpan = indexerSyntax.ThisKeyword.Span;
                    // An indexer folds after its bracketed parameter list when present, otherwise
                    // after the this keyword.
                    if (indexerSyntax.ParameterList != null)
                        curSpan = indexerSyntax.ParameterList.Span;
                    canBlock = true;
                    break;

                case SyntaxKind.EventDeclaration:
                    var eventSyntax = (EventDeclarationSyntax)node;
                    curSpan = eventSyntax.Identifier.Span;
                    canBlock = true;
                    break;

                case SyntaxKind.GetAccessorDeclaration:                
                case SyntaxKind.SetAccessorDeclaration:
                case SyntaxKind.AddAccessorDeclaration:
                case SyntaxKind.RemoveAccessorDeclaration:
                    if (node is ParameterListSyntax)
                    {
                        var paramListSyntax = (ParameterListSyntax) node;
                        curSpan = paramListSyntax.Span;
                    }
                    else
                    {
                        var getAccessorSyntax = (AccessorDeclarationSyntax) node;
                        curSpan = getAccessorSyntax.Keyword.Span;
                    }
                    canBlock = true;
                    break;

            }
            if (canBlock)
            {
                // A header at offset 0 or of zero length leaves the whole node span. Otherwise the
                // span starts at the header's end and keeps the node's end. Node [100,160) with
                // header [110,115) gives start 115 and length 60 - 15 = 45.
                if (curSpan.Start != 0 && curSpan.Length != 0)
                span = new TextSpan(curSpan.Start + curSpan.Length, span.Length - (curSpan.Start + curSpan.Length - span.Start));
            }
            return canBlock;
        }

        /// <summary>
        /// Kinds the base class treats as declarations, including variable declarators, enum
        /// members and parameters.
        /// </summary>
        protected override bool IsDeclarationNode(ref SyntaxNode node)
        {
            switch (node.Kind())
            {
                case SyntaxKind.VariableDeclarator:
                case SyntaxKind.NamespaceDeclaration:
                case SyntaxKind.ClassDeclaration:
                case SyntaxKind.InterfaceDeclaration:
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.EnumDeclaration:
                case SyntaxKind.EnumMemberDeclaration:
                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.ConstructorDeclaration:
                case SyntaxKind.DestructorDeclaration:
                case SyntaxKind.PropertyDeclaration:
                case SyntaxKind.EventDeclaration:
                case SyntaxKind.IndexerDeclaration:
                case SyntaxKind.DelegateDeclaration:
                case SyntaxKind.Parameter:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// When the base finds nothing and the node is an argument, falls back to the first
        /// declaring reference of the first child that binds. That node is looked up in the
        /// reference's own tree, which may be another document's.
        /// </summary>
        public override SyntaxNode FindDeclaration(SyntaxNode node, SemanticModel model)
        {
            var result = base.FindDeclaration(node, model);
            if (result == null)
                if (node != null)
                    if (node.Kind() == SyntaxKind.Argument)
                        if (model != null)
                            try
                            {
                                // Any exception during this lookup is caught, and result, which is
                                // null on this path, is returned.
                                var nodeSource = node.SyntaxTree.GetRoot();
                                if (nodeSource != null)
                                    foreach (var child in node.ChildNodes())
                                    {
                                        var symbolInfo = model.GetSymbolInfo(child);
                                        if (symbolInfo.Symbol != null)
                                            if (symbolInfo.Symbol.DeclaringSyntaxReferences.Length > 0)
                                            {
                                                var nodeReference = symbolInfo.Symbol.DeclaringSyntaxReferences[0];
                                                var newNode = nodeReference.SyntaxTree.GetRoot().FindNode(nodeReference.Span);
                                                return newNode;
                                            }
                                    }
                            }
                            catch (Exception)
                            {
                            }

            return result;
        }

        /// <summary>
        /// Returns a node's simple name. Identifiers, declarators and the listed declarations use
        /// their first identifier child token, e.g. "Form1" for a class. Namespaces recurse into
        /// their name, so a dotted one reaches the default branch and returns its trimmed text,
        /// e.g. "A.B". Any other kind returns its trimmed source text. The base implementation is
        /// used only when a listed kind has no identifier token.
        /// </summary>
        protected override string GetNodeName(SyntaxNode node)
        {
            switch (node.Kind())
            {
                case SyntaxKind.IdentifierName:
                case SyntaxKind.VariableDeclarator:
                    foreach (var token in node.ChildTokens())
                    {
                        if (token.RawKind == (int) SyntaxKind.IdentifierToken)
                            return token.Text;
                    }
                    break;
                case SyntaxKind.ClassDeclaration:
                case SyntaxKind.InterfaceDeclaration:
                case SyntaxKind.StructDeclaration:
                case SyntaxKind.EnumDeclaration:
                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.PropertyDeclaration:
                case SyntaxKind.DelegateDeclaration:
                case SyntaxKind.Parameter:
                    foreach (var child in node.ChildTokens())
                        if (child.RawKind == (int)SyntaxKind.IdentifierToken)
                            return child.Text;
                    break;
                case SyntaxKind.NamespaceDeclaration:
                    var namespaceDecl = (NamespaceDeclarationSyntax)node;
                    return GetNodeName(namespaceDecl.Name);
                default:
                    // GetText includes surrounding trivia, hence the Trim.
                    return node.GetText().ToString().Trim();
            }
            return base.GetNodeName(node);
        }        
    }
}
