/*
 * Supplies the Visual Basic side of a Roslyn-backed editor repository: classifying block and
 * declaration nodes, finding names and outline spans, building completion lists, parameter and
 * quick info, generating XML documentation templates, capitalizing keywords, and proposing closing
 * statements for unfinished blocks. Most entry points first obtain a semantic model and tree
 * through GetModel, or read the Document synchronously through .Result, and convert between editor
 * Points and text offsets with the base class helpers. FillMembers picks the replacement range and
 * keyword filtering from the token before the caret, asks Roslyn's Recommender for symbols, and
 * passes them to FillSymbols, which merges overloads under one display name. ProcessAutoComplete
 * climbs to the nearest node carrying diagnostics and, when a single error remains, GetCode turns
 * its id into text to insert.
 */
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.Recommendations;
    using Microsoft.CodeAnalysis.Text;
    using Microsoft.CodeAnalysis.VisualBasic;
    using Microsoft.CodeAnalysis.VisualBasic.Syntax;
    using VelneNo.Common;
    using VelneNo.Syntax;
    using VelneNo.Syntax.CodeCompletion;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Drawing;
    using System.Linq;
    using System.Text;

    public class VbRepository : RoslynRepository
    {
        #region Assemply readonly fields:
        private readonly IRoslynSolution roslynSolution;
        #endregion
        //--------------------------------------------------------------------------------------------

        #region constructors, destructor:
        public VbRepository(IRoslynSolution roslynSolution, bool caseSensitive, ISyntaxTree syntaxTree)
            : base(roslynSolution, caseSensitive, syntaxTree)
        {
            this.roslynSolution = roslynSolution;
        }
        #endregion
        //--------------------------------------------------------------------------------------------
        #region ProtectedFunctions:
        protected override bool IsBlockSyntax(SyntaxNode node)
        {
            // Matches by CLR type, so one test covers several kinds: MethodBlockBaseSyntax also
            // takes Sub, Function, constructor, operator and accessor blocks, TypeBlockSyntax
            // takes class, structure, interface and module blocks, and DoLoopBlockSyntax takes
            // every Do loop form. EndBlockStatementSyntax matches the closing "End ..." statement
            // nodes themselves, not only whole blocks.
            return (node is AccessorBlockSyntax) || (node is CaseBlockSyntax) || (node is ClassBlockSyntax) ||
                    (node is ConstructorBlockSyntax) || (node is DoLoopBlockSyntax) || (node is EndBlockStatementSyntax) ||
                    (node is EnumBlockSyntax) || (node is EventBlockSyntax) || (node is ForBlockSyntax) ||
                    (node is InterfaceBlockSyntax) || (node is MethodBlockBaseSyntax) || (node is MethodBlockSyntax) ||
                    (node is ModuleBlockSyntax) || (node is MultiLineIfBlockSyntax) || (node is NamespaceBlockSyntax) ||
                    (node is OperatorBlockSyntax) || (node is PropertyBlockSyntax) || (node is SelectBlockSyntax) ||
                    (node is StructureBlockSyntax) || (node is SyncLockBlockSyntax) || (node is TryBlockSyntax) ||
                    (node is TypeBlockSyntax) || (node is UsingBlockSyntax) || (node is WhileBlockSyntax) ||
                    (node is WithBlockSyntax);
        }

        protected override bool IsBlockNode(SyntaxNode node)
        {
            // Kind-based and narrower than IsBlockSyntax: module, Using, With, SyncLock and
            // accessor blocks are absent, only three Do loop kinds are listed (SimpleDoLoopBlock
            // and DoUntilLoopBlock return false), while ElseIfBlock, CaseBlock and the bare
            // IfStatement count. The range form of SmartCapitalize climbs to the first node this
            // accepts.
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.WhileBlock:
                case SyntaxKind.MultiLineIfBlock:
                case SyntaxKind.ElseIfBlock:
                case SyntaxKind.IfStatement:
                case SyntaxKind.TryBlock:
                case SyntaxKind.SelectBlock:
                case SyntaxKind.CaseBlock:
                case SyntaxKind.ForBlock:
                case SyntaxKind.ForEachBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reports the kind of whatever stands before a dot. It does nothing unless the token is
        /// the dot itself; kind is written only on a true result, so on false the caller's value
        /// survives.
        /// </summary>
        private bool SymbolKindBeforeDot(SemanticModel model, SyntaxToken token, ref SymbolKind kind)
        {
            if (token.Kind() != SyntaxKind.DotToken)
                return false;
            // The node before the dot is bound speculatively as an expression at its own end. For
            // "Console." the previous token is "Console", its parent is the identifier name, and a
            // resolved type gives SymbolKind.NamedType. Candidate symbols, present when binding
            // was ambiguous or failed, take precedence and the first one decides.
            SymbolInfo symbol = model.GetSpeculativeSymbolInfo(token.GetPreviousToken().Parent.Span.End, token.GetPreviousToken().Parent, SpeculativeBindingOption.BindAsExpression);
            if (symbol.CandidateSymbols.Length > 0)
            {
                kind = symbol.CandidateSymbols[0].Kind;
                return true;
            }
            if (symbol.Symbol != null)
            {
                kind = symbol.Symbol.Kind;
                return true;
            }
            return false;            
        }

        /// <summary>
        /// Decides whether position lies inside a comment, so FillMembers and ParameterInfo can
        /// offer nothing there. A comment or documentation trivia found directly at the position
        /// settles it at once.
        /// </summary>
        private bool IsCommentArea(SyntaxTree tree, int position)
        {
            // When position falls inside a token rather than trivia, FindTrivia yields an empty
            // trivia whose token has no trivia lists, so the loop below finds nothing and the
            // result is false.
            var trivia = tree.GetRoot().FindTrivia(position);
            if (trivia.Kind() == SyntaxKind.CommentTrivia || trivia.Kind() == SyntaxKind.DocumentationCommentTrivia)
                return true;
            bool res = false;
            SyntaxToken tokens = trivia.Token;
            // The token's leading and trailing trivia before the found trivia are scanned, in
            // order. An end of line resets the state and a comment marker sets it, so the last of
            // these before the position decides the result.
            foreach (var comment in tokens.LeadingTrivia.Concat(tokens.TrailingTrivia).Where(ct => ct.SpanStart < trivia.SpanStart))
            {
                switch (comment.Kind())
                {
                    case SyntaxKind.EndOfLineTrivia:
                        res = false;
                        break;
                    case SyntaxKind.CommentTrivia:
                    case SyntaxKind.DocumentationCommentExteriorTrivia:
                        res = true;
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// Only the whole documentation comment trivia counts here; CodeCompletion pairs this with
        /// a check that the caret sits exactly at that trivia's start.
        /// </summary>
        private bool IsXmlCommentArea(SyntaxTrivia trivia)
        {
            if (trivia.Kind() == SyntaxKind.DocumentationCommentTrivia)
                return true;
            return false;
        }

        /// <summary>
        /// The Visual Basic documentation comment marker. CodeCompletion offers no template when
        /// this returns an empty string, and its length sets how many columns before the caret the
        /// replaced range starts.
        /// </summary>
        public virtual string GetXmlComment()
        {     
            return "'''";
        }

        /// <summary>
        /// Builds the key and caption for a completion entry: the plain symbol name, with
        /// "&lt;&gt;" (or its HTML escape) appended when the display parts show type parameters
        /// right after the name.
        /// </summary>
        private string GetSymbolFullName(ISymbol symbol, bool useFormatting)
        {
            ImmutableArray<SymbolDisplayPart> parts = symbol.ToDisplayParts(null);
            // With one display part or none, nothing can follow the name, so no generic check is
            // needed.
            if (parts.Length <= 1)
                return symbol.Name;
            int index = parts.Length - 1;
            // Scanning from the end picks the name part nearest the end, past any containing
            // namespace or type parts. For "List(Of T)" the parts run "List", "(", "Of", " ", "T",
            // ")", the scan stops on "List", and the following "(" and "Of" yield "List<>".
            while (index > -1)
            {
                if (parts[index].Symbol != null && parts[index].Symbol.Name == symbol.Name)
                {
                    break;
                }
                index--;
            }
            // The "<>" suffix keeps a generic entry apart from a non-generic one of the same name,
            // because FillSymbols keys its entries by this string. With HTML formatting the
            // brackets are escaped so they render as text. VB shows type parameters as "(Of T)".
            if (index != parts.Length - 1 && (parts[index + 1].ToString() == "<" ||
                index + 2 < parts.Length && parts[index + 1].ToString() == "(" && parts[index + 2].ToString() == "Of"))
                if (useFormatting)
                    return symbol.Name + "&lt;&gt;";
                else
                    return symbol.Name + "<>";
            return symbol.Name;
        }

        /// <summary>
        /// Tells whether the caret is inside a call to a generic method. It climbs to the nearest
        /// invocation and, only when its callee is a member access such as "items.Select(", asks
        /// the Recommender for the symbols at the member name; a plain call such as "Foo(x)" gives
        /// false. FillMembers stores the result in FocusMode.
        /// </summary>
        private bool IsGeneric(SyntaxNode root, SemanticModel model)
        {
            while (root != null)
            {
                if (root.Kind() == SyntaxKind.InvocationExpression)
                {
                    break;
                }
                root = root.Parent;
            }
            if (root != null)
            {
                InvocationExpressionSyntax node = (InvocationExpressionSyntax)root;
                if (node.Expression is MemberAccessExpressionSyntax)
                {
                    MemberAccessExpressionSyntax memberAccess = (MemberAccessExpressionSyntax)node.Expression;
                    int position = memberAccess.Name.SpanStart;
                    // Blocks on the asynchronous recommendation query through .Result.
                    IEnumerable<ISymbol> symbols = Recommender.GetRecommendedSymbolsAtPositionAsync(Document, position).Result;
                    string methodName = memberAccess.Name.ToString();
                    foreach (ISymbol symbol in symbols)
                    {
                        // The comparison ignores case unless CaseSensitive is set, so "select"
                        // matches a generic "Select" in a case-insensitive repository. Any one
                        // generic overload with the name is enough.
                        if (String.Compare(symbol.Name, methodName, !CaseSensitive) == 0)
                        {
                            if (symbol is IMethodSymbol && ((IMethodSymbol)symbol).IsGenericMethod)
                                return true;
                        }
                    }   
                }                
            }
            return false;
        }


        /// <summary>
        /// True when the node at position or any ancestor is a GenericName.
        /// </summary>
        private bool IsGeneric(SyntaxNode root, int position)
        {
            return (GetGenericNode(root, position) != null);
        }

        /// <summary>
        /// FindNode with an empty span at position gives the innermost node there, and the walk
        /// climbs until a GenericName appears. With the caret inside "List(Of Integer)" that
        /// generic name node is returned; otherwise the walk runs off the root and null comes back.
        /// Position must lie within the root's full span, or FindNode throws.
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


        /// <summary>
        /// Builds the documentation template as lines each starting with the marker and a space:
        /// the summary open tag, a line holding the caret placeholder, the summary close tag, one
        /// param line per parameter, and a returns line when the method body has a Return. Lines
        /// are joined with CRLF and there is no trailing newline. For "Function Add(a As Integer, b
        /// As Integer)" with a Return the result has six lines.
        /// </summary>
        protected virtual string GetCommentTemplateForNode(VisualBasicSyntaxNode refNode, string comment)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(comment + ' ' + string.Format(SyntaxParserConsts.XmlTag, "summary"));
            sb.Append("\r\n");
            sb.Append(comment + ' ' + SyntaxConsts.DefaultCaretSymbol);
            sb.Append("\r\n" + comment + ' ' + string.Format(SyntaxParserConsts.XmlEndTag, "summary"));
            // Declarations that are not MethodBaseSyntax, such as class statements, get only the
            // three summary lines; a MethodBaseSyntax with no parameter list gets no param lines.
            if (refNode is MethodBaseSyntax)
            {
                ParameterListSyntax paramList = ((MethodBaseSyntax)refNode).ParameterList;
                if (paramList != null)
                {
                    foreach (ParameterSyntax param in paramList.Parameters)
                    {
                        sb.Append("\r\n" + comment + ' ' + string.Format(SyntaxParserConsts.XmlComplexTag, "param",
                              "name", param.Identifier));
                    }
                }

                // Only Sub and Function statements whose parent is a method block are examined,
                // and only the block's direct Statements are scanned, so a Return nested in an If
                // or a loop adds no returns line while a bare Return in a Sub does add one.
                if (refNode is MethodStatementSyntax && refNode.Parent is MethodBlockSyntax)
                {
                    foreach (var statement in ((MethodBlockSyntax)refNode.Parent).Statements)
                    {
                        if (statement is ReturnStatementSyntax)
                        {
                            // The returns open and close tags share one line with nothing between
                            // them.
                            sb.Append("\r\n" + comment + ' ' + string.Format(SyntaxParserConsts.XmlTag, "returns"));
                            sb.Append(string.Format(SyntaxParserConsts.XmlEndTag, "returns"));
                            break;
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decides whether a node declares something and may move the caller's node to the
        /// declaration it belongs to. A type header statement is replaced by its parent block
        /// before the recursive check; a parameter's identifier is replaced by the Parameter node.
        /// </summary>
        protected override bool IsDeclarationNode(ref SyntaxNode node)
        {
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.EnumMemberDeclaration:
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.SubStatement:
                case SyntaxKind.FunctionStatement:
                case SyntaxKind.SubNewStatement:
                case SyntaxKind.DelegateSubStatement:
                case SyntaxKind.DelegateFunctionStatement:
                case SyntaxKind.EventStatement:
                case SyntaxKind.PropertyStatement:
                case SyntaxKind.VariableDeclarator:
                case SyntaxKind.Parameter:
                    return true;
                case SyntaxKind.StructureStatement:
                case SyntaxKind.InterfaceStatement:
                case SyntaxKind.ClassStatement:
                case SyntaxKind.EnumStatement:
                    // node is reassigned before recursing, so it stays on the parent block even
                    // when that check returns false.
                    if (node.Parent != null)
                    {
                        node = node.Parent;
                        return IsDeclarationNode(ref node);
                    }
                    return false;
                case SyntaxKind.ModifiedIdentifier:
                    if (node.Parent != null)
                    {
                        // For "ByVal count As Integer" the identifier "count" sits in a Parameter,
                        // and node becomes that Parameter.
                        if (node.Parent.Kind() == SyntaxKind.Parameter)
                        {
                            node = node.Parent;
                            return true;
                        }
                        // The parent is checked through a copy, so for an identifier inside a
                        // Dim's VariableDeclarator the result is true while the caller's node
                        // stays the identifier.
                        SyntaxNode parent = node.Parent;
                        return IsDeclarationNode(ref parent);
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the name token when one is found; otherwise the node's full text, trimmed, stands
        /// as its name.
        /// </summary>
        protected override string GetNodeName(SyntaxNode node)
        {
            SyntaxToken nameToken = new SyntaxToken();
            if (FindNameToken(node, ref nameToken))
                return nameToken.Text;
            return node.GetText().ToString().Trim();
        }

        /// <summary>
        /// Locates the token naming a declaration. Block kinds defer to their header statement
        /// child, declarators and parameters defer to their identifier child, header statements and
        /// identifiers take their first direct IdentifierToken, and a constructor header takes its
        /// New keyword. For any other kind it returns false and leaves token untouched.
        /// </summary>
        bool FindNameToken(SyntaxNode node, ref SyntaxToken token)
        {
            bool res = false;
            switch (node.Kind())
            {
                case SyntaxKind.ClassBlock:
                    foreach (SyntaxNode nested in node.ChildNodes())
                    {
                        if (nested.Kind() == SyntaxKind.ClassStatement)
                        {
                            res = FindNameToken(nested, ref token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.StructureBlock:
                    foreach (SyntaxNode nested in node.ChildNodes())
                    {
                        if (nested.Kind() == SyntaxKind.StructureStatement)
                        {
                            res = FindNameToken(nested, ref token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.InterfaceBlock:
                    foreach (SyntaxNode nested in node.ChildNodes())
                    {
                        if (nested.Kind() == SyntaxKind.InterfaceStatement)
                        {
                            res = FindNameToken(nested, ref token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.EnumBlock:
                    foreach (SyntaxNode nested in node.ChildNodes())
                    {
                        if (nested.Kind() == SyntaxKind.EnumStatement)
                        {
                            res = FindNameToken(nested, ref token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.PropertyBlock:
                    foreach (SyntaxNode nested in node.ChildNodes())
                    {
                        if (nested.Kind() == SyntaxKind.PropertyStatement)
                        {
                            res = FindNameToken(nested, ref token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.VariableDeclarator:
                case SyntaxKind.Parameter:
                    foreach (SyntaxNode nested in node.ChildNodes())
                    {
                        if (nested.Kind() == SyntaxKind.ModifiedIdentifier)
                        {
                            res = FindNameToken(nested, ref token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                    // Here the break leaves only the inner switch, so every matching header child
                    // is visited and the last one wins; a method block has a single header, so the
                    // outcome matches the other cases.
                    foreach (SyntaxNode nested in node.ChildNodes())
                    {
                        switch (nested.Kind())
                        {
                            case SyntaxKind.SubStatement:
                            case SyntaxKind.FunctionStatement:
                            case SyntaxKind.SubNewStatement:
                                res = FindNameToken(nested, ref token);
                                break;
                        }
                    }
                    break;
                case SyntaxKind.StructureStatement:
                case SyntaxKind.InterfaceStatement:
                case SyntaxKind.ClassStatement:
                case SyntaxKind.EnumStatement:
                case SyntaxKind.SubStatement:
                case SyntaxKind.FunctionStatement:
                case SyntaxKind.DelegateSubStatement:
                case SyntaxKind.DelegateFunctionStatement:
                case SyntaxKind.EventStatement:
                case SyntaxKind.PropertyStatement:
                case SyntaxKind.ModifiedIdentifier:
                    // Only direct child tokens are inspected; keywords and modifiers are keyword
                    // tokens, so in "Public Sub Foo()" the first IdentifierToken is "Foo".
                    foreach (SyntaxToken nameT in node.ChildTokens())
                    {
                        if (nameT.RawKind == (int)SyntaxKind.IdentifierToken)
                        {
                            res = true;
                            token = nameT;
                            break;
                        }
                    }
                    break;
                case SyntaxKind.SubNewStatement:
                    foreach (SyntaxToken nameT in node.ChildTokens())
                    {
                        if (nameT.RawKind == (int)SyntaxKind.NewKeyword)
                        {
                            res = true;
                            token = nameT;
                            break;
                        }
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// Returns the span of the name token, or the base class's span when no name token is
        /// found.
        /// </summary>
        public override TextSpan GetNodeNameSpan(SyntaxNode node)
        {
            SyntaxToken nameToken = new SyntaxToken();
            if (FindNameToken(node, ref nameToken))
                return nameToken.Span;
            return base.GetNodeNameSpan(node);
        }

        /// <summary>
        /// Handles only XML comment completion and passes every other completion type to the base
        /// class. A template is produced only when the caret offset is valid, the marker is
        /// non-empty, the caret sits exactly at the start of a documentation comment trivia, and
        /// that trivia belongs to a declaration statement.
        /// </summary>
        public override void CodeCompletion(Point position, CodeCompletionArgs e)
        {
            if (e.CompletionType == CodeCompletionType.XmlComment)
            {
                if (Document == null)
                    return;
                SourceText text = Document.GetTextAsync().Result;
                if (text == null)
                    return;
                string s = String.Empty;
                int pos = base.GetPosFromPosition(text, position);
                SemanticModel model;
                SyntaxTree tree;
                if (!GetModel(out model, out tree))
                     return;
                string comment = GetXmlComment();
                var trivia = tree.GetRoot().FindTrivia(pos);
                if ((comment != String.Empty) && (pos >= 0) && (pos == trivia.SpanStart) && IsXmlCommentArea(trivia))
                {
                    // The documentation comment is leading trivia, so FindToken returns the
                    // declaration's first token. With "Public Sub" that is "Public", whose parent
                    // is the Sub statement; when an attribute list comes first, the token's parent
                    // is the attribute list and no template is offered.
                    SyntaxToken token = tree.GetRoot().FindToken(pos);
                    DeclarationStatementSyntax node = token.Parent as DeclarationStatementSyntax;
                    if (node != null)
                    {
                        string template = GetCommentTemplateForNode(node, comment);
                        if (template != String.Empty)
                        {
                            e.EndPosition = position;
                            // The replaced range starts the marker's length before the caret on
                            // the same row, clamped at column 0: with the caret at column 11 after
                            // "'''", it starts at column 8, so the typed marker is replaced by the
                            // template.
                            e.StartPosition = new Point(Math.Max(0, position.X - comment.Length), position.Y);
                            e.Provider = new CommentInfo();
                            ((CommentInfo)e.Provider).Text = template;
                            e.SelIndex = 0;
                        }
                    }
                }
            }
            else
                base.CodeCompletion(position, e);
        }

        /// <summary>
        /// Capitalizes keywords in the innermost node at the caret and all its descendants. Edits
        /// are only recorded in operations, not applied here; a negative offset means nothing is
        /// done.
        /// </summary>
        public override void SmartCapitalize(Point pos, ITextUndoList operations)
        {
            if (Document != null)
            {
                SyntaxTree syntaxTree = Document.GetSyntaxTreeAsync().Result;
                SourceText sourceText = Document.GetTextAsync().Result;
                if (syntaxTree != null && sourceText != null)
                {
                    SyntaxNode root = syntaxTree.GetRootAsync().Result;
                    int nPos = base.GetPosFromPosition(sourceText, pos);
                    if (nPos < 0)
                        return;
                    TextSpan span = new TextSpan(nPos, 0);
                    SyntaxNode node = root.FindNode(span);
                    CapitilizeNode(sourceText, node, operations);
                }
            }
        }

        /// <summary>
        /// Walks a node or token and its whole subtree, recording a replacement for each listed
        /// keyword whose text differs from its canonical spelling. The Points are computed for
        /// every visited element, though only keyword tokens use them.
        /// </summary>
        private void CapitilizeNode(SourceText text, SyntaxNodeOrToken node, ITextUndoList operations)
        {
            Point pStart = GetPositionFromPos(text, node.Span.Start);
            Point pEnd = GetPositionFromPos(text, node.Span.End);
            switch (node.Kind())
            {
                // An empty node or token ends the walk for that branch.
                case SyntaxKind.None:
                    return;
                case SyntaxKind.AliasKeyword:
                case SyntaxKind.AsKeyword:
                case SyntaxKind.BooleanKeyword:
                case SyntaxKind.ByRefKeyword:
                case SyntaxKind.ByteKeyword:
                case SyntaxKind.ByValKeyword:
                case SyntaxKind.CaseKeyword:
                case SyntaxKind.CatchKeyword:
                case SyntaxKind.CharKeyword:
                case SyntaxKind.ClassKeyword:
                case SyntaxKind.ConstKeyword:
                case SyntaxKind.ReferenceKeyword:
                case SyntaxKind.ContinueKeyword:
                case SyntaxKind.DecimalKeyword:
                case SyntaxKind.DefaultKeyword:
                case SyntaxKind.DelegateKeyword:
                case SyntaxKind.DimKeyword:
                case SyntaxKind.DoKeyword:
                case SyntaxKind.DoubleKeyword:
                case SyntaxKind.EachKeyword:
                case SyntaxKind.ElseKeyword:
                case SyntaxKind.ElseIfKeyword:
                case SyntaxKind.EndKeyword:
                case SyntaxKind.EnumKeyword:
                case SyntaxKind.ErrorKeyword:
                case SyntaxKind.EventKeyword:
                case SyntaxKind.FalseKeyword:
                case SyntaxKind.FinallyKeyword:
                case SyntaxKind.ForKeyword:
                case SyntaxKind.FunctionKeyword:
                case SyntaxKind.GetKeyword:
                case SyntaxKind.GlobalKeyword:
                case SyntaxKind.GoToKeyword:
                case SyntaxKind.IfKeyword:
                case SyntaxKind.InKeyword:
                case SyntaxKind.InheritsKeyword:
                case SyntaxKind.IntegerKeyword:
                case SyntaxKind.InterfaceKeyword:
                case SyntaxKind.IsKeyword:
                case SyntaxKind.LetKeyword:
                case SyntaxKind.LongKeyword:
                case SyntaxKind.MeKeyword:
                case SyntaxKind.ModuleKeyword:
                case SyntaxKind.MustOverrideKeyword:
                case SyntaxKind.MyBaseKeyword:
                case SyntaxKind.NamespaceKeyword:
                case SyntaxKind.NewKeyword:
                case SyntaxKind.NothingKeyword:
                case SyntaxKind.NotOverridableKeyword:
                case SyntaxKind.ObjectKeyword:
                case SyntaxKind.OnKeyword:
                case SyntaxKind.OperatorKeyword:
                case SyntaxKind.OverridableKeyword:
                case SyntaxKind.OverridesKeyword:
                case SyntaxKind.PartialKeyword:
                case SyntaxKind.PrivateKeyword:
                case SyntaxKind.PropertyKeyword:
                case SyntaxKind.ProtectedKeyword:
                case SyntaxKind.PublicKeyword:
                case SyntaxKind.ReadOnlyKeyword:
                case SyntaxKind.ReDimKeyword:
                case SyntaxKind.ReturnKeyword:
                case SyntaxKind.SByteKeyword:
                case SyntaxKind.SelectKeyword:
                case SyntaxKind.SetKeyword:
                case SyntaxKind.ShortKeyword:
                case SyntaxKind.StaticKeyword:
                case SyntaxKind.StringKeyword:
                case SyntaxKind.StructureKeyword:
                case SyntaxKind.SubKeyword:
                case SyntaxKind.SyncLockKeyword:
                case SyntaxKind.ThrowKeyword:
                case SyntaxKind.TrueKeyword:
                case SyntaxKind.TryKeyword:
                case SyntaxKind.TypeOfKeyword:
                case SyntaxKind.UIntegerKeyword:
                case SyntaxKind.ULongKeyword:
                case SyntaxKind.UShortKeyword:
                case SyntaxKind.UsingKeyword:
                case SyntaxKind.WhileKeyword:
                case SyntaxKind.EndIfKeyword:
                case SyntaxKind.GosubKeyword:
                case SyntaxKind.AscendingKeyword:
                case SyntaxKind.AssemblyKeyword:
                case SyntaxKind.ByKeyword:
                case SyntaxKind.DescendingKeyword:
                case SyntaxKind.DisableKeyword:
                case SyntaxKind.EqualsKeyword:
                case SyntaxKind.ExplicitKeyword:
                case SyntaxKind.FromKeyword:
                case SyntaxKind.GroupKeyword:
                case SyntaxKind.IntoKeyword:
                case SyntaxKind.JoinKeyword:
                case SyntaxKind.OutKeyword:
                case SyntaxKind.RegionKeyword:
                case SyntaxKind.WarningKeyword:
                case SyntaxKind.WhereKeyword:
                case SyntaxKind.TypeKeyword:
                case SyntaxKind.AsyncKeyword:
                case SyntaxKind.AwaitKeyword:
                case SyntaxKind.YieldKeyword:
                    // The canonical spelling is the enum member name with "Keyword" removed:
                    // DimKeyword gives "Dim", so "dim" or "DIM" is replaced. Names with inner
                    // capitals keep them, as UIntegerKeyword gives "UInteger".
                    string text1 = node.Kind().ToString();
                    text1 = text1.Replace("Keyword", String.Empty);
                    // Only real tokens are edited; a missing token has no text in the source, so
                    // editing it would insert a keyword the user never typed.
                    if (node.IsToken && !node.IsMissing && text1 != node.AsToken().Text)
                        operations.Add(new TextUndo(pStart, pEnd, text1));
                    break;
            }
            // A token has no children, so recursion stops at the leaves.
            foreach (var child in node.ChildNodesAndTokens())
            {
                CapitilizeNode(text, child, operations);
            }        
        }

        /// <summary>
        /// Capitalizes keywords for a selection by widening it to the enclosing block. A negative
        /// or reversed range does nothing. With a selection inside a For loop body, FindNode gives
        /// the smallest covering node and the climb reaches the ForBlock, so the whole loop is
        /// processed.
        /// </summary>
        public override void SmartCapitalize(Point start, Point end, ITextUndoList operations)
        {
            if (Document != null)
            {
                SyntaxTree syntaxTree = Document.GetSyntaxTreeAsync().Result;
                SourceText sourceText = Document.GetTextAsync().Result;
                if (syntaxTree != null && sourceText != null)
                {
                    SyntaxNode root = syntaxTree.GetRootAsync().Result;
                    int startPos = base.GetPosFromPosition(sourceText, start);
                    int endPos = base.GetPosFromPosition(sourceText, end);
                    if (startPos < 0 || endPos < 0 || startPos > endPos)
                        return;
                    TextSpan span = new TextSpan(startPos, endPos - startPos);
                    SyntaxNode node = root.FindNode(span);
                    while (node != null && !IsBlockNode(node))
                    {
                        // Stopping at the root keeps node non-null when no block encloses the
                        // range.
                        if (node.Kind() == SyntaxKind.CompilationUnit)
                            break;
                        node = node.Parent;
                    }
                    CapitilizeNode(sourceText, node, operations);
                }
            }
        }

        /// <summary>
        /// The base formatter may move end even when it records no edits; in that case the caller's
        /// original end is restored so a no-op format leaves the range as it was.
        /// </summary>
        public override bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            Point end1 = end;
            bool res = base.SmartFormat(ref start, ref end, useSpaces, spacesInTab, extended, operations);
            if (operations.Count == 0)
                end = end1;
            return res;
        }

        /// <summary>
        /// True when the token is Overrides or its parent's first child is Overrides. In "Overrides
        /// Sub Fo" the token "Fo" belongs to the Sub statement whose first child is Overrides, so
        /// it counts; in "Public Overrides Sub Fo" the first child is Public, so only the Overrides
        /// token itself would.
        /// </summary>
        private bool IsOverrides(SyntaxToken token)
        {
            if (token.Kind() == SyntaxKind.OverridesKeyword)
                return true;
            if (token.Parent != null && token.Parent.ChildNodesAndTokens().First().Kind() == SyntaxKind.OverridesKeyword)
                return true;
            return false;
        }

        /// <summary>
        /// Snippet members are reported for every language value.
        /// </summary>
        protected override bool HasSnippetMembers(string language)
        {
            return true;
        }

        /// <summary>
        /// Builds the completion list for the caret. Through the ref parameters it reports where
        /// the replaced word starts and ends and, in some cases, the text already typed; a null
        /// result means no list is shown.
        /// </summary>
        protected override IListMembers FillMembers(CodeCompletionType completionType, ref int position, ref int endPos, ref string name, ref bool isDelegate)
        {
            SemanticModel model;
            SyntaxTree tree;
            if (!GetModel(out model, out tree))
                return null;

            // The token just before the caret is used, so completion works on the word being
            // typed. For example, with the caret after "Con", the token "Con" is returned, not
            // whatever follows it. At the start of the document the first token is used.
            SyntaxToken token = tree.GetRoot().FindToken(Math.Max(position - 1, 0));

            SyntaxNode node = token.Parent;
            // The comment test uses the caret offset as given, before any adjustment below.
            if (IsCommentArea(tree, position))
            {
                return null;
            }

            // Within this method the two hide flags only decide whether keywords are added to the
            // list ahead of the symbols.
            bool hideList = false;
            bool hideMethods = false;
            bool overrides = false;
            // Override completion is offered only right at an Overrides keyword or in the
            // statement it starts; anywhere else gives no list.
            if (completionType == CodeCompletionType.OverrideMethods)
            {
                if (IsOverrides(token))
                    overrides = true;
                else
                    return null;
            }
            else if (token.IsKind(SyntaxKind.EmptyToken) || (token.Parent.Span.Start > position || position > token.Parent.Span.End))
            { 
                // Reached when the token is empty or the caret lies outside its parent's span, as
                // with text the parser skipped. The first skipped-tokens trivia becomes the word:
                // its span is the range and its text the name.
                if (token.HasTrailingTrivia)
                {
                    foreach(var trivia in token.TrailingTrivia)
                    {
                        if (trivia.IsKind(SyntaxKind.SkippedTokensTrivia))
                        {
                            // For SmartListMembers the skipped text is taken only when the caret
                            // is at or after its start; every other completion type always takes
                            // it.
                            if (completionType != CodeCompletionType.SmartListMembers || position >= trivia.Span.Start)
                            {
                                position = trivia.Span.Start;
                                endPos = trivia.Span.End;
                                name = trivia.ToString();
                                hideList = true;
                                hideMethods = hideList;
                            }
                            break;
                        }
                    }
                }
            }            
            else if (node is SimpleAsClauseSyntax)
            {
                // In an As clause the token's own span becomes the replaced range, under the same
                // SmartListMembers rule, and keywords are added.
                if (completionType != CodeCompletionType.SmartListMembers || position >= token.Span.Start)
                {
                    position = token.Span.Start;
                    endPos = token.Span.End;
                    hideList = true;
                }
            }
            else if (node is ExpressionSyntax)
            {
                ExpressionSyntax expression = node as ExpressionSyntax;
                ExpressionSyntax member = null;
                // Keywords are added when the expression makes up a whole statement on its own.
                hideList = expression.Parent is ExpressionStatementSyntax;
                hideMethods = hideList;
                switch (expression.Kind())
                {
                    case SyntaxKind.PredefinedType:
                    // A simple name is the word being typed: the range starts at its beginning and
                    // name receives its text so the list can preselect it. In "Dim a = Con" the
                    // name "Con" is not part of a member access, so keywords are added; for
                    // "Console.Wr" they are not. CompleteWord with the caret strictly inside the
                    // word gives no list.
                    case SyntaxKind.IdentifierName:
                        member = expression;
                        if (completionType == CodeCompletionType.CompleteWord && position > member.Span.Start && position < member.Span.End)
                            return null;
                        position = member.Span.Start;
                        hideMethods = !(member.Parent is QualifiedNameSyntax) && !(member.Parent is MemberAccessExpressionSyntax);
                        break;
                    case SyntaxKind.SimpleMemberAccessExpression:
                        // Reached for the dot or name of "x.y". When the caret lies within the
                        // left expression, that expression becomes the range, and CompleteWord
                        // gives no list. Inside a With block ".Fo" has no left expression, and
                        // null is returned.
                        SyntaxNode expressionNode = ((MemberAccessExpressionSyntax)expression).Expression;
                        if (expressionNode != null)
                        {
                            if (position >= expressionNode.Span.Start && position <= expressionNode.Span.End)
                            {
                                if (completionType == CodeCompletionType.CompleteWord)
                                    return null;
                                position = expressionNode.Span.Start;
                                endPos = expressionNode.Span.End;
                            }
                        }
                        else
                            return null;
                        hideList = false;
                        hideMethods = false;
                        break;
                    case SyntaxKind.QualifiedName:
                        // For a qualified name no keywords are added and position is kept, while
                        // name receives the whole text, such as "System.Coll".
                        member = ((QualifiedNameSyntax)expression).Right;
                        hideList = false;
                        hideMethods = false;
                        break;
                    default:
                        // Other expressions use the token's span as the range, under the same
                        // SmartListMembers rule.
                        if (completionType != CodeCompletionType.SmartListMembers || position >= token.Span.Start)
                        {
                            position = token.Span.Start;
                            endPos = token.Span.End;
                        }
                        break;
                }
                if (member != null)
                    name = expression.ToString();
            }
            else if (node is StatementSyntax)
            {
                // Inside a statement the token's span is used only when the base class accepts the
                // position for completion.
                SourceText text = tree.GetText();
                if (text != null && IsValidCodeCompletionPosition(text, token.Span, position))
                {
                    if (completionType != CodeCompletionType.SmartListMembers || position >= token.Span.Start)
                        position = token.Span.Start;
                    endPos = token.Span.End;
                    hideList = true;
                }
            }

            // Symbols are requested at the possibly moved position, usually the start of the word,
            // so they reflect the scope before the typed text.
            var symbols = Recommender.GetRecommendedSymbolsAtPositionAsync(Document, position).Result;
            if (symbols == null)
                return null;
            // Entries are keyed by display name so overloads of one member share a single entry.
            Dictionary<string, VbListMember> fastMembers = new Dictionary<string, VbListMember>();
            var memberList = new VbListMembers();
            var symbolInfo = new ContainingSymbolInfo(model, node);
            // Keywords are added before any symbols.
            if (hideMethods || hideList)
                memberList.AddKeywords(symbolInfo, model, token);            
            if (overrides)
            {
                // Override completion offers the base members visible at the position that report
                // IsVirtual, and CompleteBaseMember is subscribed to the list's ClosePopup event.
                var baseSymbols = model.LookupBaseMembers(position).Where(t => t.IsVirtual);
                FillSymbols(baseSymbols, fastMembers, symbolInfo, memberList);
                memberList.ClosePopup += CompleteBaseMember;
            }
            else
                FillSymbols(symbols, fastMembers, symbolInfo, memberList);
            memberList.Images = Images;
            // FocusMode is set when the caret sits inside a member-access call to a generic
            // method.
            memberList.FocusMode = IsGeneric(token.Parent, model);
            return memberList;
        }

        /// <summary>
        /// Merges symbols into list entries keyed by GetSymbolFullName. The first symbol with a key
        /// creates the entry, whose kind comes from that symbol; each later one increments
        /// Overloads and is filled into the same entry. Three WriteLine overloads yield one entry
        /// with Overloads raised by two, while a generic and a non-generic List yield
        /// "List&lt;&gt;" and "List" as separate entries.
        /// </summary>
        void FillSymbols(IEnumerable<ISymbol> symbols, IDictionary<string, VbListMember> fastMembers, ContainingSymbolInfo symbolInfo, VbListMembers memberList)
        {
            VbListMember member;
            foreach (ISymbol symbol in symbols)
            {   
                string name = GetSymbolFullName(symbol, memberList.UseHtmlFormatting);
                if (!fastMembers.TryGetValue(name, out member))
                {
                    member = memberList.CreateListMember(symbol.Kind);
                    member.Info = symbolInfo;
                    member.Name = name;
                    member.Fill(symbol);
                    AddMember(memberList, member);
                    fastMembers[name] = member;
                }
                else
                {
                    member.Overloads = member.Overloads + 1;
                    member.Fill(symbol);
                }                
            }
        }

        /// <summary>
        /// Shows the symbol bound to the expression at the position: its display string, followed
        /// by the summary of its documentation after a break tag when one exists. When the token's
        /// parent is no expression or binding yields no single symbol, as with only candidate
        /// symbols, the result is null.
        /// </summary>
        protected override IQuickInfo QuickInfo(int position)
        {
            SemanticModel model;
            SyntaxTree tree;
            if (!GetModel(out model, out tree))
                return null;
            SyntaxToken token = tree.GetRoot().FindToken(position);
            ExpressionSyntax node = token.Parent as ExpressionSyntax;
            if (node != null)
            {
                SymbolInfo nodeSymbol = model.GetSymbolInfo(node);
                if (nodeSymbol.Symbol != null)
                {
                    QuickInfo quickInfo = new QuickInfo();
                    string text = nodeSymbol.Symbol.ToString();
                    var comment = nodeSymbol.Symbol.GetDocumentationComment();
                    if (comment != null && !String.IsNullOrEmpty(comment.SummaryText))
                        text += SyntaxConsts.DefaultBrTag + comment.SummaryText;
                    quickInfo.Text = text;
                    return quickInfo;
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
            SyntaxTree tree;
            // position must be positive because the token before the caret is read at position -
            // 1.
            if (!GetModel(out model, out tree) || position <= 0 || IsCommentArea(tree, position))
                return null;
            // With the caret just after "(", the token before it is the open parenthesis and its
            // parent is the argument list.
            SyntaxNode node = tree.GetRoot().FindToken(position - 1).Parent;
            var fullInfo = new VbFullParamInfo(model, node, position);
            if (fullInfo.Symbols.IsDefaultOrEmpty)
                return null;
            var memberList = new VbParameterInfo();
            memberList.ShowParams = true;
            var symbolInfo = new ContainingSymbolInfo(model, node);
            foreach (ISymbol symbol in fullInfo.Symbols)
            {
                // Unlike FillMembers, each overload becomes its own entry under its plain name and
                // is added directly, so none are merged.
                VbListMember member = memberList.CreateListMember(symbol.Kind);
                member.Info = symbolInfo;
                member.Name = symbol.Name;
                member.Fill(symbol);
                memberList.Add(member);
            }
            memberList.SelIndex = Math.Max(fullInfo.SelectedSymbolIndex, 0);
            memberList.CurrentParamIndex = fullInfo.SelectedArgumentIndex;
            memberList.Images = Images;
            position = fullInfo.StartPosition;
            endPos = fullInfo.EndPosition;
            return memberList;
        }

        /// <summary>
        /// Shows the generic type or method whose type argument list holds the caret, as a single
        /// entry. For "Dim l As List(Of " the GenericName binds to List(Of T). The ref positions
        /// are left as given, and null is returned when no generic name encloses the caret or it
        /// does not bind to a single symbol.
        /// </summary>
        protected override IListMembers GenericParameterInfo(ref int position, ref int endPos)
        {
            SemanticModel model;
            SyntaxTree tree;
            if (!GetModel(out model, out tree))
                return null;            
            SyntaxNode node = GetGenericNode(tree.GetRoot(), position);
            if (node != null)
            {
                SymbolInfo nodeSymbol = model.GetSymbolInfo(node);
                if (nodeSymbol.Symbol != null)
                {
                    var memberList = new VbParameterInfo();
                    memberList.ShowParams = true;
                    VbListMember member = memberList.CreateListMember(nodeSymbol.Symbol.Kind);
                    member.Name = nodeSymbol.Symbol.Name;
                    member.Fill(nodeSymbol.Symbol);
                    AddMember(memberList, member);
                    return memberList;
                }
            }            
            return null;
        }

        /// <summary>
        /// The kind list differs from IsBlockNode: Get and Set accessor blocks are included, while
        /// ElseIf, Case, the bare If statement and DoWhileLoopBlock are not.
        /// </summary>
        protected override bool IsSyntaxBlockNode(SyntaxNode node)
        {   
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.WhileBlock:
                case SyntaxKind.MultiLineIfBlock:
                case SyntaxKind.TryBlock:
                case SyntaxKind.SelectBlock:
                case SyntaxKind.ForBlock:
                case SyntaxKind.ForEachBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gives a node's outline region and placeholder text. Type and member blocks are always
        /// collapsible; statement blocks only when checkStatements is set. The region normally
        /// starts right after a header part so that part stays visible.
        /// </summary>
        public override bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements)
        {
            outlineText = "...";
            span = node.Span;
            bool res = false;
            TextSpan nameToken = new TextSpan(0,0);
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                    NamespaceBlockSyntax namespaceBlock = (NamespaceBlockSyntax)node;
                    // The part kept visible differs by kind: namespaces keep only the name,
                    // properties and events only the identifier, and type, method, accessor, For,
                    // Try and If blocks their whole header statement. Select, While and Do keep
                    // only their keyword, so the collapsed region begins after "Select" and also
                    // hides " Case x".
                    nameToken = namespaceBlock.NamespaceStatement.Name.Span;
                    res = true;
                    break;
                case SyntaxKind.EnumBlock:
                    EnumBlockSyntax enumBlock = (EnumBlockSyntax)node;
                    nameToken = enumBlock.EnumStatement.Span;
                    res = true;
                    break;
                case SyntaxKind.ClassBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                    TypeBlockSyntax typeBlock = (TypeBlockSyntax)node;
                    nameToken = typeBlock.BlockStatement.Span;
                    res = true;
                    break;
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.SubBlock:
                    MethodBlockBaseSyntax methodBlock = (MethodBlockBaseSyntax)node;
                    nameToken = methodBlock.BlockStatement.Span;
                    res = true;
                    break;
                case SyntaxKind.PropertyBlock:
                    PropertyBlockSyntax propertyBlock = (PropertyBlockSyntax)node;
                    nameToken = propertyBlock.PropertyStatement.Identifier.Span;
                    res = true;
                    break;
                case SyntaxKind.EventBlock:
                    EventBlockSyntax eventBlock = (EventBlockSyntax)node;
                    nameToken = eventBlock.EventStatement.Identifier.Span;
                    res = true;
                    break;
                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                    AccessorBlockSyntax methodBlock2 = (AccessorBlockSyntax)node;
                    nameToken = methodBlock2.BlockStatement.Span;
                    res = true;
                    break;
                case SyntaxKind.ForBlock:
                    ForBlockSyntax forBlock = (ForBlockSyntax)node;
                    nameToken = forBlock.ForStatement.Span;
                    res = checkStatements;
                    break;
                case SyntaxKind.SelectBlock:
                    SelectBlockSyntax selectBlock = (SelectBlockSyntax)node;
                    nameToken = selectBlock.SelectStatement.SelectKeyword.Span;
                    res = checkStatements;
                    break;
                case SyntaxKind.TryBlock:
                    TryBlockSyntax tryBlock = (TryBlockSyntax)node;
                    nameToken = tryBlock.TryStatement.Span;
                    res = checkStatements;
                    break;
                case SyntaxKind.WhileBlock:
                    WhileBlockSyntax whileBlock = (WhileBlockSyntax)node;
                    nameToken = whileBlock.WhileStatement.WhileKeyword.Span;
                    res = checkStatements;
                    break;
                case SyntaxKind.MultiLineIfBlock:
                    MultiLineIfBlockSyntax ifBlock = (MultiLineIfBlockSyntax)node;
                    nameToken = ifBlock.IfStatement.Span;
                    res = checkStatements;
                    break;
                case SyntaxKind.SimpleDoLoopBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.DoUntilLoopBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                    DoStatementSyntax doStatement = ((DoLoopBlockSyntax)node).DoStatement;
                    nameToken = doStatement.DoKeyword.Span;
                    res = checkStatements;
                    break;
              }
            // The new span runs from the end of the header part to the end of the node. A class
            // spanning 100 to 300 with header "Class Foo" at 100 to 109 gives start 109 and length
            // 200 - 9 = 191, ending at 300. A header part starting at offset 0 or empty leaves the
            // whole node span.
            if (res && nameToken.Start != 0 && nameToken.Length != 0)
                span = new TextSpan(nameToken.Start + nameToken.Length, span.Length - (nameToken.Start + nameToken.Length - span.Start));
            return res;
        }
        #endregion
        //--------------------------------------------------------------------------------------------
        #region AutoComplete:
        SyntaxNode GetIncompleteNode(Point position)
        {
            // Returns the innermost node at the position whose subtree carries diagnostics.
            // ContainsDiagnostics also holds for ancestors of an erroneous node, so the first
            // match on the way up is the lowest; null means no error anywhere on the path.
            for (SyntaxNode node = GetNodeAt(position); node != null; node = node.Parent)
            {
                if (node.ContainsDiagnostics)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Maps a diagnostic id to the closing statement to insert and returns false with an empty
        /// code for any id not listed.
        /// </summary>
        bool GetCode(Diagnostic diagnostic, out string code)
        {
            code = String.Empty;
            switch (diagnostic.Id)
            {
                case "BC30026":
                    code += "End Sub";
                    break;
                case "BC30027":
                    code += "End Function";
                    break;
                case "BC30081":
                    SourceText text = diagnostic.Location.SourceTree.GetText();
                    text = text.GetSubText(diagnostic.Location.SourceSpan);
                    // If the span the diagnostic covers lacks "then" in any case, the result is "
                    // Then", a blank line and "End If", without the leading line breaks so "Then"
                    // lands on the caret's line: "If x > 0" gains " Then" followed by an empty
                    // line and "End If".
                    if (!text.ToString().ToLower().Contains("then"))
                    {
                        code = " Then\r\n\r\nEnd If";
                        return true;
                    }
                    code += "End If";
                    break;
                case "BC30082":
                    code += "End While";
                    break;
                case "BC30083":
                    code += "Loop";
                    break;
                case "BC30084":
                    code += "Next";
                    break;
                case "BC30095":
                    code += "End Select";
                    break;
                case "BC30185":
                    code += "End Enum";
                    break;
                case "BC30195":
                case "BC30624":
                    code += "End Structure";
                    break;
                case "BC30253":
                    code += "End Interface";
                    break;
                case "BC30384":
                    code += "End Try";
                    break;
                case "BC30481":
                    code += "End Class";
                    break;
                case "BC30626":
                    code += "End Namespace";
                    break;
                case "BC30631":
                    code += "End Get";
                    break;
                case "BC30633":
                    code += "End Set";
                    break;
                case "BC36008":
                    code += "End Using";
                    break;
                default:
                    break;
            }
            // The closer is placed two line breaks below the caret, leaving an empty line between:
            // "End Sub" becomes "\r\n\r\nEnd Sub".
            code = code != string.Empty ? "\r\n\r\n" + code : code;
            return code != string.Empty;
        }
        #endregion

        //--------------------------------------------------------------------------------------------
        #region public virtual properties and functions.
        public override bool IsContentDivider(int index)
        {
            return base.IsContentDivider(index);
        }
        
        /// <summary>
        /// Proposes text to complete an unfinished block at the position. It succeeds only when the
        /// incomplete node has exactly one non-hidden diagnostic left after the optional cap, that
        /// diagnostic is an error, and GetCode knows its id; warnings and informational entries
        /// yield false.
        /// </summary>
        public override bool ProcessAutoComplete(string text, Point position, out string code)
        {         
            code = String.Empty;
            SyntaxNode node = GetIncompleteNode(position);
            if (node != null)
            {
                IEnumerable<Diagnostic> errors = node.GetDiagnostics().Where(t => t.Severity != DiagnosticSeverity.Hidden);
                // A positive MaxDiagnosticCount trims the list first; with a cap of 1, a node
                // holding three errors still passes the single-diagnostic test and the first of
                // them is used.
                if (ParserConsts.MaxDiagnosticCount > 0)
                    errors = errors.Take(ParserConsts.MaxDiagnosticCount);
                // Without a cap, a node holding two or more diagnostics gives false, so nothing is
                // inserted.
                if (errors.Count() == 1)
                {
                    foreach (var diagnostic in errors)
                    {
                        string message = VisualBasicDiagnosticFormatter.Instance.Format(diagnostic);
                        if (diagnostic.Severity == DiagnosticSeverity.Error)
                            return GetCode(diagnostic, out code);
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
