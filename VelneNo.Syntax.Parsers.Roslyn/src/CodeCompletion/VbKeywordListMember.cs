/*
 * Offers Visual Basic keywords as completion entries, filtered by where the caret token sits. A
 * static table maps each keyword kind from Roslyn to a lowercase name and a set of context bits.
 * GetMembers asks SetFilter for the bits that match the symbol enclosing the token. It then yields
 * one entry per keyword whose bits overlap that filter, plus every keyword with no bits at all.
 * The table is filled once in the static constructor and only read afterwards, so all calls share
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// A completion entry that stands for a keyword rather than a symbol; its name and shared
    /// context come from GetMembers, not from Fill.
    /// </summary>
    internal sealed class VbKeywordListMember : VbListMember
    {
        /// <summary>
        /// Keyed by syntax kind, with one KeywordsInfo per distinct keyword kind; the dictionary is
        /// never changed after the static constructor builds it.
        /// </summary>
        private static readonly Dictionary<SyntaxKind, KeywordsInfo> keywords;
        static VbKeywordListMember()
        {
            // Built once for the type: every keyword kind Roslyn reports gets a display name and
            // context flags, and all later lookups read from this table. Roslyn lists some kinds
            // twice (ReferenceKeyword), so repeats are dropped.
            keywords = SyntaxFacts.GetKeywordKinds().Distinct().ToDictionary(t => t, t => new KeywordsInfo(t));
        }
        /// <summary>
        /// Value type pairing a keyword's display name with the contexts it is offered in; the
        /// setters are private, so both are fixed once the constructor returns.
        /// </summary>
        private struct KeywordsInfo
        {
            public string Name { get; private set; }
            public KeywordTypes Flags { get; private set; }

            /// <summary>
            /// Chaining to this() zero-initializes the struct first, which lets the constructor
            /// assign the auto-properties and call the instance method SetFlags.
            /// </summary>
            public KeywordsInfo(SyntaxKind kind) : this()
            {
                // Every occurrence of "Keyword" is removed and the rest lowercased, so
                // ByRefKeyword gives "byref" and ExternalSourceKeyword gives "externalsource".
                Name = kind.ToString().Replace("Keyword", "").ToLower();
                // Starting from None matters because SetFlags only ORs bits in; a kind without its
                // own case keeps this value.
                Flags = KeywordTypes.None;
                SetFlags(kind);
            }
            /// <summary>
            /// Reads as the name, then the flag names, for instance "as Type, Method" for
            /// AsKeyword, or "alias None" for a kind with no bits.
            /// </summary>
            public override string ToString()
            {
                return $"{Name} {Flags}";
            }
            /// <summary>
            /// Each case ORs its bits into Flags and returns at once, so a kind gets exactly the
            /// bits of its one case. Kinds with no case, and cases that return without ORing, leave
            /// Flags at None, which GetMembers treats as valid in every context.
            /// </summary>
            private void SetFlags(SyntaxKind keyword)
            {
                switch (keyword)
                {
                    case SyntaxKind.None: return;
                    case SyntaxKind.AliasKeyword: return;
                    // AsKeyword gets Type | Method = 4 | 8 = 12, so it passes a Type filter inside
                    // a class and a Method filter inside a method body.
                    case SyntaxKind.AsKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.BooleanKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    // ByRef carries only Argument (32). A plain method-body filter of Method (8)
                    // gives 32 & 8 = 0 and drops it, while an argument position with Method |
                    // Argument (40) gives 32 and keeps it.
                    case SyntaxKind.ByRefKeyword: Flags |= KeywordTypes.Argument; return;
                    case SyntaxKind.ByteKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.ByValKeyword: Flags |= KeywordTypes.Argument; return;
                    case SyntaxKind.CaseKeyword: Flags |= KeywordTypes.Select; return;
                    case SyntaxKind.CatchKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.CharKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.ClassKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.ConstKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace | KeywordTypes.Method; return;
                    case SyntaxKind.ReferenceKeyword: Flags |= KeywordTypes.Preprocessor; return;
                    case SyntaxKind.ContinueKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.DecimalKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.DefaultKeyword: Flags |= KeywordTypes.Select; return;
                    case SyntaxKind.DelegateKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.DoKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.DoubleKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.EachKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.ElseKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.ElseIfKeyword: Flags |= KeywordTypes.Preprocessor; return;
                    case SyntaxKind.EnumKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.ErrorKeyword: Flags |= KeywordTypes.Preprocessor; return;
                    case SyntaxKind.EventKeyword: Flags |= KeywordTypes.Type; return;
                    case SyntaxKind.FalseKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.FinallyKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.ForKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.FunctionKeyword: return;
                    case SyntaxKind.GetKeyword: Flags |= KeywordTypes.AccessorDeclarationKeyword; return;
                    case SyntaxKind.GlobalKeyword: return;
                    case SyntaxKind.GoToKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.IfKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.InKeyword: return;
                    case SyntaxKind.IntegerKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.InterfaceKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.IsKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.LikeKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.MeKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.ModuleKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method | KeywordTypes.Argument; return;
                    case SyntaxKind.MustOverrideKeyword: return;
                    case SyntaxKind.MyClassKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.NamespaceKeyword: Flags |= KeywordTypes.Namespace | KeywordTypes.GlobalNamespace; return;
                    case SyntaxKind.NextKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.NothingKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.NotOverridableKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.OperatorKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.OptionKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.OrKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.OrElseKeyword: Flags |= KeywordTypes.Type; return;
                    case SyntaxKind.PrivateKeyword: Flags |= KeywordTypes.Type; return;
                    case SyntaxKind.PropertyKeyword: Flags |= KeywordTypes.Type; return;
                    case SyntaxKind.PublicKeyword: Flags |= KeywordTypes.Namespace | KeywordTypes.Type; return;
                    case SyntaxKind.RaiseEventKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace | KeywordTypes.AccessorDeclarationKeyword; return;
                    case SyntaxKind.ReadOnlyKeyword: return;
                    case SyntaxKind.ReDimKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.REMKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace | KeywordTypes.AccessorDeclarationKeyword; return;
                    case SyntaxKind.SByteKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.ShortKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.SingleKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.StaticKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.StepKeyword: Flags |= KeywordTypes.AccessorDeclarationKeyword; return;
                    case SyntaxKind.StructureKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.SyncLockKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.ToKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.TrueKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace; return;
                    case SyntaxKind.TypeOfKeyword: return;
                    case SyntaxKind.UIntegerKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.UShortKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.WhenKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.WhileKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.WithKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.WithEventsKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.WriteOnlyKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.XorKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.EndIfKeyword: Flags |= KeywordTypes.Type | KeywordTypes.Namespace | KeywordTypes.GlobalNamespace; return;
                    case SyntaxKind.VariantKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.BinaryKeyword: Flags |= KeywordTypes.Preprocessor; return;
                    case SyntaxKind.ByKeyword: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.EnableKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.EqualsKeyword: return;
                    case SyntaxKind.ExplicitKeyword: return;
                    case SyntaxKind.ExternalSourceKeyword: return;
                    case SyntaxKind.ExternalChecksumKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.FromKeyword: return;
                    case SyntaxKind.GroupKeyword: return;
                    case SyntaxKind.InferKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.IntoKeyword: Flags |= KeywordTypes.Preprocessor; return;
                    case SyntaxKind.MidKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.OffKeyword: Flags |= KeywordTypes.Type; return;
                    case SyntaxKind.OrderKeyword: return;
                    case SyntaxKind.OutKeyword: return;
                    case SyntaxKind.PreserveKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.RegionKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.SkipKeyword: return;
                    case SyntaxKind.StrictKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.TakeKeyword: return;
                    case SyntaxKind.TextKeyword: return;
                    case SyntaxKind.UnicodeKeyword: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.XmlKeyword: Flags |= KeywordTypes.Argument; return;
                    case SyntaxKind.AsyncKeyword: return;
                    case SyntaxKind.AwaitKeyword: Flags |= KeywordTypes.Preprocessor; return;
                    // These token kinds receive flags only if GetKeywordKinds returns them, since
                    // SetFlags runs just for the kinds in that list.
                    case SyntaxKind.OpenParenToken: Flags |= KeywordTypes.Preprocessor; return;
                    case SyntaxKind.CloseParenToken: Flags |= KeywordTypes.QueryContextualKeyword; return;
                    case SyntaxKind.OpenBraceToken: return;
                    case SyntaxKind.CloseBraceToken: return;
                    case SyntaxKind.SemicolonToken: Flags |= KeywordTypes.Type | KeywordTypes.Method; return;
                    case SyntaxKind.AsteriskToken: Flags |= KeywordTypes.Method; return;
                    case SyntaxKind.PlusToken: return;
                    case SyntaxKind.MinusToken: Flags |= KeywordTypes.Method; return;
                }
            }
        }
        /// <summary>
        /// Context bits for the places a keyword may appear; each member has its own bit, so
        /// several combine with | and a filter is tested against them with &amp;.
        /// </summary>
        [System.Flags]
        private enum KeywordTypes
        {
            /// <summary>
            /// Zero means the keyword has no context bits; GetMembers lists such keywords whatever
            /// the filter is.
            /// </summary>
            None = 0,
            GlobalNamespace = 1 << 0,
            Namespace = 1 << 1,
            Type = 1 << 2,
            Method = 1 << 3,
            Select = 1 << 4,
            Argument = 1 << 5,
            AccessorDeclarationKeyword = 1 << 6,
            QueryContextualKeyword = 1 << 7,
            Preprocessor = 1 << 8,
        }
        /// <summary>
        /// Starts with empty texts; Name and Info are assigned afterwards by the object initializer
        /// in GetMembers.
        /// </summary>
        public VbKeywordListMember(VelneNo.Syntax.CodeCompletion.IListMembers owner, bool fullDescription) : base(owner, fullDescription)
        {
            DisplayText = string.Empty;
            DataType = string.Empty;
            Description = string.Empty;
            // The overrides below return fixed values, so the null argument has no effect on the
            // result.
            ImageIndex = GetImageIndex((ISymbol)null);
            MemberType = GetMemberType(null);
        }
        /// <summary>
        /// Left empty: keyword entries are not built from a symbol, and base.Fill is not called.
        /// </summary>
        public override void Fill(ISymbol symbol)
        {
        }

        /// <summary>
        /// The filter is computed eagerly, once per call. The returned sequence is lazy, so each
        /// enumeration creates fresh entries, in the dictionary's enumeration order with no
        /// sorting.
        /// </summary>
        public static IEnumerable<VbKeywordListMember> GetMembers(VelneNo.Syntax.CodeCompletion.IListMembers owner,  bool fullDescription, ContainingSymbolInfo symbolInfo, SemanticModel model, SyntaxToken token)
        {
            var filter = SetFilter(model, token);
            // With a filter of None, as when no enclosing symbol is found, Flags & filter is
            // always 0, and only the keywords whose own Flags are None remain.
            return keywords.Where(t => (t.Value.Flags & filter) != 0  || t.Value.Flags == KeywordTypes.None).Select(t => new VbKeywordListMember(owner, fullDescription) { Name = t.Value.Name, Info =  symbolInfo});
        }
        /// <summary>
        /// Keyword entries use one fixed image and one fixed member type whatever symbol is passed.
        /// </summary>
        protected override int GetImageIndex(ISymbol symbol)
        {
            return 62;
        }
        protected override int GetMemberType(ISymbol symbol)
        {
            return 14;
        }
        /// <summary>
        /// Maps the symbol enclosing the token, and in some cases the token's syntax parents, to
        /// one filter value. Symbol kinds not handled here keep None.
        /// </summary>
        private static KeywordTypes SetFilter(SemanticModel model, SyntaxToken token)
        {
            var filter = KeywordTypes.None;
            // Asked at the token's start position; when the model returns null, the switch is
            // skipped entirely.
            var symbol = model.GetEnclosingSymbol(token.SpanStart);
            if (symbol != null)
                switch (symbol.Kind)
                {
                    // The global namespace and named namespaces get different bits.
                    // NamespaceKeyword (Namespace | GlobalNamespace) shows in both, while
                    // ClassKeyword (Type | Namespace = 6) gives 6 & 1 = 0 at the global level and
                    // shows only inside a named namespace.
                    case SymbolKind.Namespace:
                        filter = ((INamespaceSymbol) symbol).IsGlobalNamespace ?
                            KeywordTypes.GlobalNamespace : KeywordTypes.Namespace;
                        break;
                    case SymbolKind.NamedType:
                        // Inside a type, a token whose parent is an accessor statement or a
                        // parameter list gets the accessor bit. Get and Step carry only that bit,
                        // so they appear here and not in a plain type body.
                        if (token.Parent is Microsoft.CodeAnalysis.VisualBasic.Syntax.AccessorStatementSyntax)
                        {
                            filter = KeywordTypes.AccessorDeclarationKeyword;
                        }
                        else if (token.Parent is Microsoft.CodeAnalysis.VisualBasic.Syntax
                            .ParameterListSyntax)
                        {
                            filter = KeywordTypes.AccessorDeclarationKeyword;
                        }
                        else
                        {
                            filter = KeywordTypes.Type;
                        }
                        break;
                    // Only the token's direct parent is checked for a Select statement, while an
                    // argument is recognized through the grandparent; the null-conditional sends a
                    // parentless token to the plain Method branch.
                    case SymbolKind.Method:
                    {
                        if (token.Parent is Microsoft.CodeAnalysis.VisualBasic.Syntax.SelectStatementSyntax)
                        {
                            // Of the table's entries only Case and Default carry Select, so this
                            // filter lists them together with the keywords that have no bits.
                            filter = KeywordTypes.Select;
                        }
                        else if (token.Parent?.Parent is Microsoft.CodeAnalysis.VisualBasic.Syntax.ArgumentSyntax)
                        {
                            filter = KeywordTypes.Method | KeywordTypes.Argument;
                        }
                        else
                        {
                            filter = KeywordTypes.Method;
                        }
                        break;
                    }
                }

            // None when the symbol is null or of a kind not matched above.
            return filter;
        }
    }
}
