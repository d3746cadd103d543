/*
 * Works out signature-help data for the call around a caret position. It climbs from a syntax node
 * to the nearest invocation whose argument list opens before the caret, and marks which argument
 * holds the caret. It then binds the called expression. One bound symbol becomes the only entry.
 * Otherwise the method candidates are keyed by parameter type lists and ordered by parameter
 * count, and the first whose count equals the number of written arguments is selected. All work
 * runs once in the constructor, and callers read the results through the properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    internal struct FullParamInfo
    {
        /// <summary>
        /// The this() initializer zeroes every auto-property before they are assigned or FillStruct
        /// is called. When FillStruct returns early, Symbols keeps its default value and both
        /// positions stay zero.
        /// </summary>
        public FullParamInfo(SemanticModel model, SyntaxNode node, int position) : this()
        {
            SelectedSymbolIndex = 0;
            SelectedArgumentIndex = 0;

            FillStruct(model, node, position);
        }

        public ImmutableArray<ISymbol> Symbols { get; private set; }

        /// <summary>
        /// Index into Symbols. It is 0 for a single bound symbol, and -1 when there are candidates
        /// but none has as many parameters as there are written arguments.
        /// </summary>
        public int SelectedSymbolIndex { get; private set; }

        /// <summary>
        /// Zero-based index of the argument holding the caret. It stays 0 when no argument is
        /// marked, as in Foo().
        /// </summary>
        public int SelectedArgumentIndex { get; private set; }

        /// <summary>
        /// Start of the span of the invocation's parent node, such as the enclosing statement,
        /// without trivia.
        /// </summary>
        public int StartPosition { get; private set; }

        public int EndPosition { get; private set; }

        public override string ToString()
        {
            return string.Format("Symbols count: {0}. Selected symbol: {1}. Selected argument: {2}.",
                Symbols.Length, SelectedSymbolIndex, SelectedArgumentIndex);
        }

        private void FillStruct(SemanticModel model, SyntaxNode node, int position)
        {
            ArgumentListSyntax arg;
            InvocationExpressionSyntax invocation;

            if (!GetInvocationExpression(node, position, out arg, out invocation))
            {
                return;
            }

            var argumentList = GetArgumentListInfo(arg, position);
            // The caret lies in at most one child's full span, so at most one entry is marked.
            for (int i = 0, count = argumentList.Length; i < count; i++)
            {
                if (!argumentList[i].IsSelected) continue;
                this.SelectedArgumentIndex = i;
                break;
            }

            // Only the called expression is bound, without its arguments, at the call's start. The
            // branches below handle either one symbol or a set of candidates.
            var symbols = model.GetSpeculativeSymbolInfo(invocation.SpanStart, invocation.Expression, SpeculativeBindingOption.BindAsExpression);

            var name = GetInvocationName(invocation);
            this.StartPosition = invocation.Parent.SpanStart;
            this.EndPosition = invocation.Parent.Span.End;
            if (symbols.Symbol == null)
            {
                var candidateSymbols = symbols.CandidateSymbols;

                if (candidateSymbols.Length > 0)
                {
                    // Worked example: candidates Foo(int,int), Foo() and Foo(string) sort to
                    // Foo(), Foo(string), Foo(int,int). OrderBy is stable, so equal counts keep
                    // the dictionary's enumeration order.
                    var sortedSymbols = FillSymbolInfoList(symbols, name).OrderBy(t => t.Key.Count);

                    this.Symbols = sortedSymbols.Select(t => t.Value).ToImmutableArray();
                    // Indexes must refer to the sorted Symbols, not to the original candidate
                    // order.
                    candidateSymbols = this.Symbols;

                    // With two written arguments this picks Foo(int,int). If no count matches, the
                    // default pair's null Value makes IndexOf return -1.
                    var symbol = sortedSymbols.FirstOrDefault(t => t.Key.Count == argumentList.Length);
                    this.SelectedSymbolIndex = candidateSymbols.IndexOf(symbol.Value);
                }
            }
            else
            {
                // SelectedSymbolIndex keeps the 0 set in the constructor.
                var candidateSymbols = new List<ISymbol>();
                candidateSymbols.Add(symbols.Symbol);

                this.Symbols = candidateSymbols.ToImmutableArray();
            }
        }

        /// <summary>
        /// Stops at the first invocation ancestor and keeps the last argument list met on the way,
        /// which is the one nearest that invocation. A node inside the called name, such as Foo in
        /// Foo(x), meets no list before the invocation, so the result is false.
        /// </summary>
        private static bool GetInvocationExpression(SyntaxNode expression, int position,
            out ArgumentListSyntax arg, out InvocationExpressionSyntax invocation)
        {
            arg = null;
            invocation = null;

            for (; expression != null; expression = expression.Parent)
            {
                var argNode = expression as ArgumentListSyntax;
                if (argNode != null)
                    arg = argNode;

                var inv = expression as InvocationExpressionSyntax;
                // 判断最后一个名字后面的左括号，(|
                if (inv != null)
                {
                    if (arg != null && arg.SpanStart < position)
                        invocation = inv;
                    break;
                }
            }

            return !ReferenceEquals(invocation, null);
        }

        /// <summary>
        /// Returns the rightmost identifier for a.Foo and Foo. Any other callee shape, including a
        /// bare Foo&lt;int&gt;, gives an empty string. The name only feeds
        /// FilterSymbolInfo.ToString.
        /// </summary>
        private string GetInvocationName(InvocationExpressionSyntax expression)
        {
            switch (expression.Expression.Kind())
            {
                case SyntaxKind.SimpleMemberAccessExpression:
                    var memberInvocation = expression.Expression as MemberAccessExpressionSyntax;
                    return memberInvocation != null ? memberInvocation.Name.Identifier.ValueText : string.Empty;
                case SyntaxKind.IdentifierName:
                    var identifierInvocation = expression.Expression as IdentifierNameSyntax;
                    return identifierInvocation != null ? identifierInvocation.Identifier.ValueText : string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Non-method candidates are dropped. A method is added only when its parameter-type key is
        /// not already reported as present.
        /// </summary>
        private static Dictionary<FilterSymbolInfo, ISymbol> FillSymbolInfoList(SymbolInfo symbolSpecInfo, string name)
        {
            var symbolMap = new Dictionary<FilterSymbolInfo, ISymbol>(symbolSpecInfo.CandidateSymbols.Length);

            FilterSymbolInfo filterSymbolInfo;
            foreach (var candidateSymbol in symbolSpecInfo.CandidateSymbols)
            {
                var symbol = candidateSymbol as IMethodSymbol;
                if (symbol == null)
                {
                    continue;
                }

                filterSymbolInfo = new FilterSymbolInfo(symbol.Parameters.Length, name);
                for (var i = 0; i < symbol.Parameters.Length; i++)
                {
                    filterSymbolInfo.ArgumentsType[i] = symbol.Parameters[i].Type.ToDisplayString();
                }

                if (symbolMap.ContainsKey(filterSymbolInfo))
                {
                    continue;
                }

                symbolMap.Add(filterSymbolInfo, candidateSymbol);
            }

            return symbolMap;
        }

        /// <summary>
        /// Equals compares the parameter count and each type string in order, and ignores name. So
        /// Foo(int) and Bar(int) compare equal.
        /// </summary>
        private struct FilterSymbolInfo
        {
            private readonly string name;
            public readonly int Count;
            public readonly string[] ArgumentsType;

            public FilterSymbolInfo(int count, string name) : this()
            {
                this.ArgumentsType = new string[count];
                this.Count = count;
                this.name = name;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;

                if (!(obj is FilterSymbolInfo)) return false;

                var s = (FilterSymbolInfo)obj;
                if (s.Count != this.Count) return false;

                if (this.Count == 0) return true;

                for (var i = 0; i < this.Count; i++)
                {
                    if (s.ArgumentsType[i] != this.ArgumentsType[i]) return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Formats as name(types), for example Foo(int,string), or Foo() when there are no
            /// parameters.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                for (var i = 0; i < this.ArgumentsType.Length; i++)
                {
                    sb.Append(this.ArgumentsType[i]);
                    if (i != this.ArgumentsType.Length - 1) sb.Append(",");
                }

                return string.Format("{0}({1})", this.name, sb);
            }
        }

        /// <summary>
        /// Children are the parentheses, the arguments and the commas. A child whose full span,
        /// trivia included, holds the caret sets a flag, and that flag attaches to the next
        /// argument added. For example, in Foo(a, b) with the caret just before b, the comma's
        /// trailing space puts the caret in the comma's span, so b is marked as index 1.
        /// </summary>
        private ArgumentListInfo[] GetArgumentListInfo(ArgumentListSyntax arg, int occurPosition)
        {
            var result = new List<ArgumentListInfo>();

            if (arg != null && arg.Parent != null)
            {
                bool isSelectedArg = false;
                foreach (var child in arg.ChildNodesAndTokens())
                {
                    // The start is exclusive and the end inclusive, so a caret at a boundary
                    // belongs to the child on its left. In Foo(|) the opening parenthesis matches,
                    // but no argument follows it, so nothing is marked.
                    if (child.FullSpan.Start < occurPosition && occurPosition <= child.FullSpan.End)
                    {
                        isSelectedArg = true;
                    }

                    if (child.IsNode)
                    {
                        var argument = child.AsNode() as ArgumentSyntax;
                        if (argument != null)
                        {
                            // Type holds only the syntax kind name, such as IdentifierName.
                            // FillStruct uses only IsSelected and the array length.
                            result.Add(new ArgumentListInfo
                            {
                                IsSelected = isSelectedArg,
                                Type = argument.Expression.Kind().ToString()
                            });

                            // The reset confines the mark to a single argument.
                            isSelectedArg = false;
                        }
                    }
                }
            }

            return result.ToArray();
        }

        private struct ArgumentListInfo
        {
            public string Type;
            public bool IsSelected;
        }
    }
}
