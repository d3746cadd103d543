/*
 * Completion-list entries for different Roslyn symbol kinds and for keywords, each a CsListMember
 * subclass. The symbol kinds' Fill overrides each call base.Fill first and then overwrite the
 * qualifier, display text or data type shown for that kind. The GetImageIndex and GetMemberType
 * overrides give each kind its own icon and member-type code. CsMethodParameterInfo builds on
 * CsMethodListMember to describe the parameter being typed. CsKeywordListMember keeps a static
 * table of keywords tagged with the syntactic contexts they fit, and GetMembers picks from it the
 * keywords valid at a given token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using VelneNo.Common;
using VelneNo.Syntax.CodeCompletion;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	#region Property

	sealed class CsPropertyListMember : CsListMember
	{
		public CsPropertyListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);

			var property = symbol as IPropertySymbol;
			if (property != null)
			{
				// The qualifier is the lowercased accessibility; for example, Public gives
				// "public" and ProtectedOrInternal gives "protectedorinternal".
				Qualifier = symbol.DeclaredAccessibility.ToString().ToLower();
				MemberType = ListMemberTypes.Property;
				DataType = property.Type.ToString();

				// Indexers list their parameters; the accessors decide what an override template
				// holds.
				FillParameters(property.Parameters);
				// A get-only property gets only Read, a set-only one gets only Write, and a
				// read-write property gets both flags.
				if (property.GetMethod != null)
					Attributes |= MemberAttribute.Read;
				if (property.SetMethod != null)
					Attributes |= MemberAttribute.Write;
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			return GetImageIndex(symbol, 52);
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			return ListMemberTypes.Property;
		}
	}

	#endregion

	#region Named type

	sealed class CsNamedTypeListMember : CsListMember
	{
		public CsNamedTypeListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);

			var type = symbol as INamedTypeSymbol;
			if (type != null)
			{
				// The qualifier is the lowercased type kind, such as "class", "struct",
				// "interface", "enum" or "delegate".
				Qualifier = type.TypeKind.ToString().ToLower();

				if (type.IsGenericType)
				{
					var name = GetGenericName(symbol);
					// Each type parameter becomes its optional variance keyword, its name and a
					// trailing comma; for example, a covariant T gives "out T,". The comma left
					// after the last entry is trimmed when DisplayText is built.
					var types = type.TypeParameters.Select(t => string.Format("{0}{1},", t.Variance == VarianceKind.None ? string.Empty : t.Variance.ToString().ToLower() + " ", t)).ToArray();
					DisplayText = string.Format("{0}<{1}>", name, JoinWithSpace(types).TrimEnd(','));
				}
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			var type = symbol as INamedTypeSymbol;
			// Symbols that are not named types get image index 0 without going through the base
			// overload.
			if (type == null)
				return 0;

			switch (type.TypeKind)
			{
				case TypeKind.Enum:
					return GetImageIndex(symbol, (int)MemberImageIndex.Enum);
				case TypeKind.Delegate:
					return GetImageIndex(symbol, (int)MemberImageIndex.Delegate);
				case TypeKind.Interface:
					return GetImageIndex(symbol, (int)MemberImageIndex.Interface);
				case TypeKind.Struct:
					return GetImageIndex(symbol, (int)MemberImageIndex.Struct);
				// Class, and any kind not matched above, falls back to the class image.
				default:
					return GetImageIndex(symbol, (int)MemberImageIndex.Class);
			}
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			var type = symbol as INamedTypeSymbol;
			// A null type is switched on as TypeKind.Unknown, so it and any unmatched kind defer
			// to the base member type.
			switch (type != null ? type.TypeKind : TypeKind.Unknown)
			{
				case TypeKind.Class:
					return 3;
				case TypeKind.Enum:
					return 6;
				case TypeKind.Delegate:
					return 5;
				case TypeKind.Interface:
					return 9;
				case TypeKind.Struct:
					return 12;
				default:
					return base.GetMemberType(symbol);
			}
		}
	}

	#endregion

	#region Namespace, local and parameter

	sealed class CsNamespaceListMember : CsListMember
	{
		public CsNamespaceListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);
			// The qualifier is the fixed word "namespace", whatever base.Fill set.
			Qualifier = "namespace";
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			return GetImageIndex(symbol, 47);
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			return 2;
		}
	}

	/// <summary>
	/// A local variable or parameter: its name with the qualifier that tells which, and its type.
	/// </summary>
	class CsVariableListMember : CsListMember
	{
		/// <summary>
		/// The label shown as the qualifier, supplied by each subclass constructor.
		/// </summary>
		private readonly string qualifier;

		/// <summary>
		/// The constructor is protected, so only subclasses such as the local and parameter kinds
		/// construct this class.
		/// </summary>
		protected CsVariableListMember(IListMembers owner, bool fullDescription, string qualifier) : base(owner, fullDescription)
		{
			this.qualifier = qualifier;
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);
			Qualifier = qualifier;
			// The display text is the bare symbol name, replacing whatever base.Fill produced.
			DisplayText = symbol.Name;

			// Only locals and parameters carry a type here; for any other symbol, DataType keeps
			// the value base.Fill left.
			var type = symbol is ILocalSymbol ? ((ILocalSymbol)symbol).Type : symbol is IParameterSymbol ? ((IParameterSymbol)symbol).Type : null;
			if (type != null)
				DataType = type.ToString();
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			return 31;
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			return 13;
		}
	}

	sealed class CsLocalListMember : CsVariableListMember
	{
		public CsLocalListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription, "(local variable)") { }
	}

	sealed class CsParameterListMember : CsVariableListMember
	{
		public CsParameterListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription, "(parameter)") { }
	}

	#endregion

	#region Method parameter info

	sealed class CsMethodParameterInfo : CsMethodListMember
	{
		public CsMethodParameterInfo(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		/// <summary>
		/// Escapes &amp; first so that the entities added by the later replacements are not escaped
		/// again; for example, "a &lt; b &amp; c" becomes "a &amp;lt; b &amp;amp; c". Null passes
		/// through as null.
		/// </summary>
		private string ReplaceHtmlTag(string s)
		{
			return s != null ? s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;") : null;
		}

		/// <summary>
		/// The summary, then the current parameter's own description.
		/// </summary>
		protected override string Desc
		{
			get
			{
				var desc = new StringBuilder();
				string summary = Comment != null ? Comment.SummaryText : null;

				// The summary is escaped only when the owner renders HTML.
				if (summary != null)
					desc.Append(Owner.UseHtmlFormatting ? ReplaceHtmlTag(summary) : summary);

				// The parameter part is added only when CurrentParamIndex lies within Parameters
				// and that parameter has a description. DefaultBrTag precedes it only if a summary
				// was written. The colon sits inside the bold tags, and the whole part is italic.
				if (Parameters != null && CurrentParamIndex >= 0 && CurrentParamIndex < Parameters.Count)
				{
					if (!string.IsNullOrEmpty(Parameters[CurrentParamIndex].Description))
						desc.AppendFormat("{0}{1}{2}{3}:{4} {5}{6}", string.IsNullOrEmpty(summary) ? "" : SyntaxConsts.DefaultBrTag,
							SyntaxConsts.DefaultItalicTag, SyntaxConsts.DefaultBoldTag, Parameters[CurrentParamIndex].Name,
							SyntaxConsts.DefaultBoldEndTag, Parameters[CurrentParamIndex].Description, SyntaxConsts.DefaultItalicEndTag);
				}

				return desc.ToString();
			}
		}
	}

	#endregion

	#region Keyword

	sealed class CsKeywordListMember : CsListMember
	{
		/// <summary>
		/// The syntactic places a keyword fits, combined as bit flags so one keyword can belong to
		/// several.
		/// </summary>
		[Flags]
		private enum KeywordContext
		{
			None = 0,
			Namespace = 1 << 0,
			Type = 1 << 1,
			Statement = 1 << 2,
			Expression = 1 << 3,
			Argument = 1 << 4
		}

		/// <summary>
		/// Maps each keyword's text to the contexts it fits; it is built once by the static
		/// constructor.
		/// </summary>
		private static readonly Dictionary<string, KeywordContext> keywords;

		static CsKeywordListMember()
		{
			keywords = new Dictionary<string, KeywordContext>();
			// Every reserved keyword starts as Statement, except predefined types such as int or
			// string, which fit types, statements, expressions and arguments.
			foreach (var kind in SyntaxFacts.GetReservedKeywordKinds())
				keywords[SyntaxFacts.GetText(kind)] = SyntaxFacts.IsPredefinedType(kind)
					? KeywordContext.Type | KeywordContext.Statement | KeywordContext.Expression | KeywordContext.Argument
					: KeywordContext.Statement;

			// The order of these calls matters. For example, "using" becomes Namespace here and
			// Namespace|Statement below, while "ref", "out" and "in" end as Argument only because
			// their Statement default is replaced.
			Set(KeywordContext.Namespace | KeywordContext.Type, "class", "struct", "interface", "enum", "delegate", "public", "internal", "static", "abstract", "sealed", "unsafe", "extern");
			Set(KeywordContext.Namespace, "using", "namespace");
			Set(KeywordContext.Type, "private", "protected", "virtual", "override", "readonly", "event", "new", "volatile", "operator", "implicit", "explicit", "void", "const", "fixed");
			Set(KeywordContext.Statement | KeywordContext.Expression | KeywordContext.Argument, "new", "this", "base", "true", "false", "null", "typeof", "sizeof", "default", "checked", "unchecked", "stackalloc");
			Set(KeywordContext.Statement | KeywordContext.Expression, "is", "as");
			Set(KeywordContext.Statement, "using", "const", "fixed", "unsafe", "var", "yield", "await");
			Set(KeywordContext.Argument, "ref", "out", "in");
		}

		private static void Set(KeywordContext context, params string[] words)
		{
			foreach (string word in words)
				keywords[word] = keywords.ContainsKey(word) && keywords[word] != KeywordContext.Statement ? keywords[word] | context : context;
		}

		public CsKeywordListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription)
		{
			// Keywords have no symbol and Fill does nothing, so the icon and member type are fixed
			// here with a null symbol.
			ImageIndex = GetImageIndex((ISymbol)null);
			MemberType = GetMemberType(null);
		}

		public override void Fill(ISymbol symbol)
		{
		}

		/// <summary>
		/// The keywords that may stand at token: declarations in a namespace, member modifiers and
		/// types in a type, statements in a member body, ref/out/in and values in an argument.
		/// </summary>
		internal static IEnumerable<CsKeywordListMember> GetMembers(IListMembers owner, bool fullDescription, ContainingSymbolInfo symbolInfo, SemanticModel model, SyntaxToken token)
		{
			var context = GetContext(model, token);
			// A None context matches no flag, so nothing is returned after a dot. Matches are
			// sorted ordinally, and each becomes a new entry sharing symbolInfo; the query is
			// lazy, so every enumeration builds fresh instances.
			return keywords.Where(t => (t.Value & context) != 0).OrderBy(t => t.Key, StringComparer.Ordinal)
				.Select(t => new CsKeywordListMember(owner, fullDescription) { Name = t.Key, Info = symbolInfo });
		}

		private static KeywordContext GetContext(SemanticModel model, SyntaxToken token)
		{
			// No keyword fits at a dot token, or at a token whose parent is a member access with a
			// dot before it.
			if (token.IsKind(SyntaxKind.DotToken) || token.Parent is MemberAccessExpressionSyntax && token.Parent.ChildTokens().Any(t => t.IsKind(SyntaxKind.DotToken) && t.SpanStart < token.SpanStart))
				return KeywordContext.None;

			// With no enclosing symbol, the token is treated as being at namespace level.
			var symbol = model.GetEnclosingSymbol(token.SpanStart);
			if (symbol == null)
				return KeywordContext.Namespace;

			switch (symbol.Kind)
			{
				case SymbolKind.Namespace:
					return KeywordContext.Namespace;
				// Directly inside a type body, only member modifiers and types fit.
				case SymbolKind.NamedType:
					return KeywordContext.Type;
				default:
					// Inside a member, an argument list anywhere above the token takes precedence,
					// as after "Math.Max(1, ".
					if (token.Parent != null && token.Parent.AncestorsAndSelf().Any(n => n is ArgumentListSyntax))
						return KeywordContext.Argument;
					// A bare identifier that forms a whole expression statement, such as a word
					// typed at the start of a statement, counts as a statement. One nested in a
					// larger expression, as after "x = ", counts as an expression.
					return token.Parent != null && token.Parent.AncestorsAndSelf().Any(n => n is ExpressionSyntax && !(n is IdentifierNameSyntax && n.Parent is ExpressionStatementSyntax))
						? KeywordContext.Expression : KeywordContext.Statement;
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			return 62;
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			return 14;
		}
	}

	#endregion
}
