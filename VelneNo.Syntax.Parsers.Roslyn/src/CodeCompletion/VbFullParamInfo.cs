/*
 * Finds the Visual Basic call that encloses a caret position and collects data for parameter info:
 * the callee's symbol or overload candidates, which overload has as many parameters as there are
 * typed arguments, which argument holds the caret, and the span to show. The constructor runs
 * FillStruct, which walks up to the nearest invocation, scans its argument list, and binds the
 * callee on its own. Unresolved candidates are reduced to methods with distinct parameter type
 * lists via FilterSymbolInfo and ordered by parameter count.
 */
using System;
using System.Text;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using Microsoft.CodeAnalysis;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis.VisualBasic;
using System.Collections.Generic;
using System.Linq;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    struct VbFullParamInfo
    {
        public VbFullParamInfo(
            SemanticModel model,
            SyntaxNode node,
            int position)
            : this()
        {
            SelectedSymbolIndex = 0;
            SelectedArgumentIndex = 0;

            FillStruct(model, node, position);
        }

        /// <summary>
        /// Remains default when FillStruct finds no call, or finds no symbol and no candidates;
        /// ToString guards against this with IsDefault.
        /// </summary>
        public ImmutableArray<ISymbol> Symbols { get; private set; }
        public int SelectedSymbolIndex { get; private set; }
        public int SelectedArgumentIndex { get; private set; }
        public int StartPosition { get; private set; }
        public int EndPosition { get; private set; }

        public override string ToString()
        {
            return string.Format(
                "Symbols count: {0}. Selected symbol: {1}. Selected argument: {2}.",
                Symbols.IsDefault ? 0 : Symbols.Length,
                SelectedSymbolIndex,
                SelectedArgumentIndex);
        }

        private void FillStruct(
            SemanticModel model,
            SyntaxNode node,
            int position)
        {
            ArgumentListSyntax arg;
            InvocationExpressionSyntax invocation;
            // When no call encloses the caret, everything stays default, including both positions.
            if (!GetInvocationExpression(node, position, out arg, out invocation))
                return;

            var argumentList = GetArgumentListInfo(arg, position);

            // Only one argument can be marked. With none marked, for example with the caret after
            // the closing parenthesis, the index remains 0.
            for (int i = 0; i < argumentList.Length; i++)
            {
                if (!argumentList[i].IsSelected)
                    continue;

                SelectedArgumentIndex = i;
                break;
            }

            // Binding invocation.Expression alone at the call's start leaves the arguments out. An
            // unresolved callee still reports its candidates in CandidateSymbols.
            var symbolSpecInfo = model.GetSpeculativeSymbolInfo(
                invocation.SpanStart,
                invocation.Expression,
                SpeculativeBindingOption.BindAsExpression);

            var name = GetInvocationName(invocation);

            // StartPosition and EndPosition cover the invocation's parent node, not just the call.
            StartPosition = invocation.Parent.SpanStart;
            EndPosition = invocation.Parent.Span.End;

            if (symbolSpecInfo.Symbol == null)
            {
                if (symbolSpecInfo.CandidateSymbols.Length > 0)
                {
                    var orderedTupleList = FillSymbolInfoList(symbolSpecInfo, name).OrderBy(t => t.Key.Count);

                    Symbols = orderedTupleList
                           .Select(t => t.Value)
                           .ToImmutableArray();

                    // Picks the first overload whose parameter count equals the argument count;
                    // for F(a, , c) that count is 3, because the omitted argument is counted. If
                    // none matches, IndexOf receives the null Value of a default pair and yields
                    // -1.
                    SelectedSymbolIndex = Symbols
                        .IndexOf(orderedTupleList
                            .FirstOrDefault(t => t.Key.Count == argumentList.Length)
                            .Value);
                }
            }
            else
            {
                // A resolved callee is the only entry, and SelectedSymbolIndex is left at 0.
                var list = new List<ISymbol>();
                list.Add(symbolSpecInfo.Symbol);
                Symbols = list.ToImmutableArray();
            }
        }

        /// <summary>
        /// Climbs parents until the first InvocationExpressionSyntax, remembering the last
        /// ArgumentListSyntax passed. When the caret sits in an argument, that is the invocation's
        /// own list. A caret on the callee name passes no list, and a list starting at or after the
        /// caret is rejected; both cases return false.
        /// </summary>
        private static bool GetInvocationExpression(
            SyntaxNode expression, 
            int position,
            out ArgumentListSyntax arg, 
            out InvocationExpressionSyntax invocation)
        {
            arg = null;
            invocation = null;

            while (expression != null)
            {
                var argNode = expression as ArgumentListSyntax;
                if (argNode != null)
                    arg = argNode;

                var invNode = expression as InvocationExpressionSyntax;
                if (invNode != null)
                {
                    if (arg != null)
                    {
                        if (arg.SpanStart < position)
                            invocation = invNode;
                    }
                    break;
                }

                expression = expression.Parent;
            };

            return invocation != null;
        }

        /// <summary>
        /// Uses the Visual Basic SyntaxKind. Returns the member or identifier name of the callee,
        /// or an empty string for other forms.
        /// </summary>
        private string GetInvocationName(InvocationExpressionSyntax expression)
        {
            switch (expression.Expression.Kind())
            {
                case SyntaxKind.SimpleMemberAccessExpression:
                    var memberExpression = expression.Expression as MemberAccessExpressionSyntax;
                    return (memberExpression != null) ? memberExpression.Name.Identifier.ValueText : string.Empty;
                case SyntaxKind.IdentifierName:
                    var identExpression = expression.Expression as IdentifierNameSyntax;
                    return (identExpression != null) ? identExpression.Identifier.ValueText : string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only IMethodSymbol candidates become keys, one per count and list of parameter type
        /// display strings. When a key is already present, the later candidate is dropped.
        /// </summary>
        private static Dictionary<FilterSymbolInfo, ISymbol> FillSymbolInfoList(SymbolInfo symbolSpecInfo, string name)
        {
            var dictVal = new Dictionary<FilterSymbolInfo, ISymbol>(symbolSpecInfo.CandidateSymbols.Length);

            foreach (var symbol in symbolSpecInfo.CandidateSymbols)
            {
                var localVal = symbol as IMethodSymbol;
                if (localVal == null)
                    continue;

                var info = new FilterSymbolInfo(localVal.Parameters.Length, name);

                for (int i = 0; i < localVal.Parameters.Length; i++)
                {
                    info.ArgumentsType[i] = localVal.Parameters[i].Type.ToDisplayString();
                }

                if (dictVal.ContainsKey(info))
                    continue;

                dictVal.Add(info, symbol);
            }

            return dictVal;
        }

        /// <summary>
        /// Visits the list's tokens and nodes in order. A child whose full span holds the caret
        /// (Start &lt; position &lt;= End) raises a flag that the next argument node takes, so a
        /// caret after a comma selects the argument behind it. SimpleArgumentSyntax is tested first
        /// because it is also an ArgumentSyntax. It records its expression's kind, while other
        /// arguments, such as the OmittedArgument in F(a, , c), record their own kind.
        /// </summary>
        private ArgumentListInfo[] GetArgumentListInfo(ArgumentListSyntax arg, int occurPosition)
        {
            var retVal = new List<ArgumentListInfo>();

            // A missing or detached list gives an empty array.
            if (arg == null || arg.Parent == null)
                return retVal.ToArray();

            var isSelected = false;

            foreach (var child in arg.ChildNodesAndTokens())
            {
                if (child.FullSpan.Start < occurPosition && occurPosition <= child.FullSpan.End)
                {
                    isSelected = true;
                }

                if (child.IsNode)
                {
                    var simpleArgument = child.AsNode() as SimpleArgumentSyntax;
                    if (simpleArgument != null)
                    {
                        retVal.Add(new ArgumentListInfo()
                        {
                            IsSelected = isSelected,
                            Type = simpleArgument.Expression.Kind().ToString()
                        });
                        // Clearing the flag after each recorded argument keeps at most one
                        // argument marked.
                        isSelected = false;
                    }
                    else
                    {
                        var argument = child.AsNode() as ArgumentSyntax;
                        if (argument != null)
                        {
                            retVal.Add(new ArgumentListInfo()
                            {
                                IsSelected = isSelected,
                                Type = argument.Kind().ToString()
                            });
                            isSelected = false;
                        }
                    }
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Holds, for each argument, a syntax kind name and whether the caret falls in it.
        /// </summary>
        private struct ArgumentListInfo
        {
            public string Type;
            public bool IsSelected;
        }

        /// <summary>
        /// Overload key made of the parameter count and type strings. The name feeds only ToString,
        /// which gives for example M(Integer,String).
        /// </summary>
        private struct FilterSymbolInfo
        {
            public readonly int Count;
            public readonly string[] ArgumentsType;
            private readonly string name;

            public FilterSymbolInfo(
                int count, 
                string name) 
                : this()
            {
                ArgumentsType = new string[count];
                this.Count = count;
                this.name = name;
            }

            /// <summary>
            /// Counts must match, then each type string in order by ordinal comparison; zero-count
            /// keys are equal at once.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (!(obj is FilterSymbolInfo))
                    return false;

                var item = (FilterSymbolInfo)obj;
                if (item.Count != Count)
                    return false;

                if (Count == 0)
                    return true;

                for (int i = 0; i < Count; i++)
                {
                    if (item.ArgumentsType[i] != ArgumentsType[i])
                        return false;
                }

                return true;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            public override string ToString()
            {
                var sb = new StringBuilder();
                for (int i = 0; i < ArgumentsType.Length; i++)
                {
                    sb.Append(ArgumentsType[i]);
                    if (i != ArgumentsType.Length - 1)
                        sb.Append(",");
                }

                return string.Format("{0}({1})", name, sb);
            }
        }
    }
}
