/*
 * Turns Roslyn symbols into code-completion list entries. ContainingSymbolInfo walks up from a
 * syntax node and collects the names of the enclosing types and namespaces. CsListMember.Fill
 * reads that record through Info to shorten a symbol's display text when the symbol comes from the
 * same assembly and module. Fill then sets the description, image index and member type through
 * virtual hooks that the method and delegate subclasses override. Those subclasses also fill
 * Parameters, which GetParamText, GetTemplate and Desc render into signatures, override stubs and
 * tooltip text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using VelneNo.Common;
using VelneNo.Syntax;
using VelneNo.Syntax.CodeCompletion;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	#region ContainingSymbolInfo
	struct ContainingSymbolInfo
	{
		public string AssemblyName;
		public string ModuleName;
		public string NamespaceName;
		public string TypeName;
		/// <summary>
		/// Example: a node inside class Inner, nested in Outer in namespace App, gives TypeName
		/// "Outer.Inner" and NamespaceName "App".
		/// </summary>
		public ContainingSymbolInfo(SemanticModel model, SyntaxNode node)
		{
			AssemblyName = string.Empty;
			ModuleName = string.Empty;
			NamespaceName = string.Empty;
			TypeName = string.Empty;

			StringBuilder type_name = new StringBuilder(string.Empty);
			StringBuilder namespace_name = new StringBuilder(string.Empty);

			SyntaxNode this_node = node;
			while (true)
			{
				var symbol = model.GetDeclaredSymbol(this_node);

				this_node = this_node.Parent;
				// The loop breaks before the current symbol is used, so the symbol declared by the
				// topmost node is never recorded.
				if (this_node == null) break;
				if (symbol == null) continue;

				var type_symbol = symbol as INamedTypeSymbol;
				if (type_symbol != null)
					switch (type_symbol.TypeKind)
					{
						case TypeKind.Class:
						case TypeKind.Struct:
						case TypeKind.Interface:
							// Inserting at index 0 puts outer types first. Enums, delegates and
							// other type kinds are not added to the name and fall through to the
							// namespace test, which they fail.
							type_name.Insert(0, type_symbol.Name + ".");
							continue;
					}

				if (symbol is INamespaceSymbol)
				{
					// Every namespace reached overwrites these two names, so the outermost
					// namespace's values win.
					AssemblyName = symbol.ContainingAssembly != null ? symbol.ContainingAssembly.Name : string.Empty;
					ModuleName = symbol.ContainingModule != null ? symbol.ContainingModule.Name : string.Empty;
					namespace_name.Insert(0, symbol.Name + ".");
				}
			}

			// Drops the trailing dot that each Insert added; with no match the result is empty.
			TypeName = type_name.ToString().TrimEnd('.');
			NamespaceName = namespace_name.ToString().TrimEnd('.');
		}
	}
	#endregion

	#region CsListMember
	public class CsListMember : ListMember
	{
		#region Data

		/// <summary>
		/// The caller must assign this before Fill. If it is left at its default, the names are
		/// null, the assembly test in Fill sees a mismatch and the unshortened text is kept.
		/// </summary>
		ContainingSymbolInfo _info;
		internal ContainingSymbolInfo Info
		{
			get { return _info; }
			set { _info = value; }
		}

		DocumentationComment _comment;
		protected DocumentationComment Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}

		/// <summary>
		/// Stays true for entries built with the parameterless constructor.
		/// </summary>
		protected readonly bool fullDescription = true;
		#endregion

		public CsListMember() : base() { }
		public CsListMember(IListMembers owner, bool fullDescription) : base(owner) { this.fullDescription = fullDescription; }

		public virtual void Fill(ISymbol symbol)
		{
			// OriginalDefinition makes a constructed generic show as its definition, e.g. List<T>
			// instead of List<int>.
			string display_text = string.IsNullOrEmpty(symbol.OriginalDefinition.ToDisplayString())
				? string.Empty
				: symbol.OriginalDefinition.ToDisplayString();

			var assembly = symbol.ContainingAssembly;
			var module = symbol.ContainingModule;

			// && binds tighter than ||, so the full text is kept when the symbol's assembly name
			// or module name differs from Info's. A symbol with no containing assembly goes to the
			// shortening branch.
			if (assembly != null && assembly.Name != Info.AssemblyName || assembly != null && module.Name != Info.ModuleName)
			{
				DisplayText = display_text;
			}
			else
			{
				// Only the leading qualifier is stripped, and the type name only after the namespace
				// matched. With NamespaceName "App" and TypeName "Form1", "App.Form1.Foo()" becomes
				// "Form1.Foo()" and then "Foo()"; "App.Form1.ShowApp()" keeps "ShowApp()".
				if (!string.IsNullOrEmpty(Info.NamespaceName) && display_text.StartsWith(Info.NamespaceName + ".", StringComparison.Ordinal))
				{
					display_text = display_text.Substring(Info.NamespaceName.Length + 1);

					if (!string.IsNullOrEmpty(Info.TypeName) && display_text.StartsWith(Info.TypeName + ".", StringComparison.Ordinal))
						display_text = display_text.Substring(Info.TypeName.Length + 1);
				}

				DisplayText = display_text;
			}

			if (symbol.Kind == SymbolKind.Property)
			{
				// A property marked EditorBrowsable(Never) gets the Readonly flag; the constructor
				// argument is compared as an int with the enum value.
				IEnumerable<AttributeData> attributes = symbol.GetAttributes();

				foreach (AttributeData attribute in attributes)
				{
					if (attribute.AttributeClass.Name == "EditorBrowsableAttribute")
					{
						foreach (var item in attribute.ConstructorArguments)
						{
							if ((int)item.Value == (int)System.ComponentModel.EditorBrowsableState.Never)
								Attributes |= MemberAttribute.Readonly;
						}
					}
				}
			}

			// Comment must be set before subclasses call FillParameters, which reads parameter
			// text from it; that is why the subclasses call base.Fill first.
			Comment = symbol.GetDocumentationComment();
			Description = Comment == null ? string.Empty : Comment.SummaryText ?? string.Empty;
			// Both calls go through virtual hooks, so each subclass picks its own image and kind.
			ImageIndex = GetImageIndex(symbol);
			MemberType = GetMemberType(symbol);
		}

		/// <summary>
		/// Uses the simple name, and arrays recurse on their element type, so an int[][] parameter
		/// shows as "Int32[][]".
		/// </summary>
		protected virtual string GetParamTypeName(ITypeSymbol type)
		{
			string result = type.Name;

			if (type is IArrayTypeSymbol)
			{
				var arr = (IArrayTypeSymbol)type;
				result = GetParamTypeName(arr.ElementType) + "[]";
			}

			return result;
		}
		/// <summary>
		/// Joins the parameters with ", ", bolding the one at CurrentParamIndex when formatting is
		/// on. Compact mode uses names only. Functions are wrapped in "()", properties in "[]" only
		/// when there are parameters, and any other kind gets an empty string.
		/// </summary>
		protected virtual string GetParamText(bool useFormatting, bool compact)
		{
			string result = string.Empty;

			if (Parameters != null)
			{
				for (int i = 0; i < Parameters.Count; i++)
				{
					var param = Parameters[i];
					string arg = compact
					                 ? param.Name
					                 : (param.Text != string.Empty ? param.Text : JoinWithSpace(param.Qualifier, param.DataType, param.Name));

					if (useFormatting && i == CurrentParamIndex)
						arg = SyntaxConsts.DefaultBoldTag + arg + SyntaxConsts.DefaultBoldEndTag;

					result = result != string.Empty
								 ? result + ", " + arg
								 : arg;
				}
			}

			switch (MemberType)
			{
				case ListMemberTypes.Function:
					return "(" + result + ")";

				case ListMemberTypes.Property:
					return result != string.Empty
								 ? "[" + result + "]"
								 : result;
			}

			return string.Empty;
		}

		/// <summary>
		/// Lists the parameters with their ref/out/in/params qualifier, type and documentation.
		/// </summary>
		protected void FillParameters(System.Collections.Immutable.ImmutableArray<IParameterSymbol> parameters)
		{
			// Clearing first keeps a repeated fill from piling up duplicate parameters.
			Parameters.Clear();
			foreach (var parameter in parameters)
			{
				// params takes priority over the ref kind, and a ref kind turns into its lowercase
				// name, e.g. RefKind.Out gives "out".
				string qualifier = parameter.IsParams ? "params" : parameter.RefKind == RefKind.None ? string.Empty : parameter.RefKind.ToString().ToLower();
				var modifiers = (parameter.RefKind == RefKind.None ? ParameterModifer.ByVal : ParameterModifer.ByRef) | (parameter.IsOptional ? ParameterModifer.Optional : ParameterModifer.None);
				Parameters.Add(new ParameterMember(parameter.Name, qualifier, GetParamTypeName(parameter.Type), Comment != null ? Comment.GetParameterText(parameter.Name) : null, modifiers));
			}
		}

		protected virtual int GetImageIndex(ISymbol symbol) { return 0; }
		/// <summary>
		/// Public adds 0, Protected, Internal and ProtectedOrInternal add 1, Private adds 2 and
		/// ProtectedAndInternal adds 3. Any other accessibility returns 0 whatever the start, so a
		/// private field with start 31 gets 33.
		/// </summary>
		protected int GetImageIndex(ISymbol symbol, int startIndex)
		{
			switch (symbol.DeclaredAccessibility)
			{
				case Accessibility.Public:
					return startIndex;

				case Accessibility.Protected:
				case Accessibility.Internal:
				case Accessibility.ProtectedOrInternal:
					return startIndex + 1;

				case Accessibility.Private:
					return startIndex + 2;

				case Accessibility.ProtectedAndInternal:
					return startIndex + 3;

				default:
					return 0;
			}
		}

		/// <summary>
		/// -1 means no kind; subclasses return a real one.
		/// </summary>
		protected virtual int GetMemberType(ISymbol symbol) { return -1; }

		#region Description

		protected virtual string Desc
		{
			// Renders as "Qualifier DataType DisplayText" when full descriptions are on;
			// subclasses that override Desc do not check the flag.
			get { return this.fullDescription ? JoinWithSpace(Qualifier, DataType, DisplayText) : string.Empty; }
        }

		/// <summary>
		/// Appends display parts up to and including the first part whose symbol has the same name,
		/// and never the last part. The result is the qualified name without type arguments or a
		/// parameter list.
		/// </summary>
		protected static StringBuilder GetGenericName(ISymbol symbol)
		{
			var display = symbol.ToDisplayParts();
			var s_name = new StringBuilder();

			for (int k = 0; k < display.Length - 1; k++)
			{
				s_name.Append(display[k]);
				if (display[k].Symbol != null && display[k].Symbol.Name == symbol.Name)
					break;
			}

			return s_name;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Builds an override stub. Non-compact mode removes "Property", "virtual" and "abstract"
		/// from the qualifier and adds "override" if it is missing.
		/// </summary>
		public override string GetTemplate(bool compact)
		{
			string q = string.Empty;
			if (!compact)
			{
				q = RemoveStrings(Qualifier, new[] { "Property", "virtual", "abstract" }, true).Trim();
				const string over = "override";

				if (q.IndexOf(over) < 0)
					q = JoinWithSpace(q, over);
			}

			var full_text = JoinWithSpace(q, DataType, Name) + GetParamText(false, false);

			switch (MemberType)
			{
				case ListMemberTypes.Function:
					if (!compact)
					{
						full_text += "\r\n{" + "\r\n" + '\t' + SyntaxConsts.DefaultCaretSymbol;

						// The base call passes the parameter names only, as in "base.Foo(a, b);",
						// after the caret marker.
						full_text = full_text + "base." + Name + GetParamText(false, true) + ";";

						full_text += "\r\n}";
					}
					break;

				case ListMemberTypes.Property:
					// In compact mode a read-write property ends in "{ get; set;}"; the Read and
					// Write flags decide which accessors appear.
					full_text += compact ? "{" : "\r\n{";

					if ((Attributes & MemberAttribute.Read) != MemberAttribute.None)
					{
						if (!compact)
						{
							full_text = full_text + "\r\n" + '\t' + "get";
							full_text = full_text + "\r\n" + '\t' + "{";
							full_text = full_text + "\r\n" + '\t' + SyntaxConsts.DefaultCaretSymbol;
							full_text = full_text + "return" + ' ' + "base." + Name + GetParamText(false, true) + ";";
							full_text = full_text + "\r\n" + '\t' + "}";
						}
						else
							full_text = full_text + ' ' + "get;";
					}

					if ((Attributes & MemberAttribute.Write) != MemberAttribute.None)
					{
						if (!compact)
						{
							full_text = full_text + "\r\n" + '\t' + "set";
							full_text = full_text + "\r\n" + '\t' + "{";
							full_text = full_text + "\r\n" + '\t' + "base." + Name + GetParamText(false, true) + "=value;";
							full_text = full_text + "\r\n" + '\t' + "}";
						}
						else
							full_text = full_text + ' ' + "set;";
					}

					full_text += compact ? "}" : "\r\n}";
					break;
			}

			return full_text;
		}
		public override string GetParamText(bool useFormatting)
		{
			// Falls back to this class's rendering only when the base text is empty, and uses HTML
			// bolding only when there is no owner or the owner wants HTML.
			string result = base.GetParamText(useFormatting);

			return !string.IsNullOrEmpty(result)
				? result
				: GetParamText(useFormatting && (Owner == null || Owner.UseHtmlFormatting), false);
		}
		#endregion

		public override string Description
		{
			get
			{
				// Entries with the Shortkeys flag skip the composed text and return the stored
				// description.
				if ((Attributes & MemberAttribute.Shortkeys) == MemberAttribute.None)
				{
					string d = Desc;

					// Full mode puts Desc first and then the stored description on the next line,
					// using the owner's line-break tag when it uses HTML. Otherwise Desc wins if
					// it is not empty.
					return fullDescription ? (base.Description != string.Empty
						? d + (Owner != null && Owner.UseHtmlFormatting ? SyntaxConsts.DefaultBrTag + base.Description.Replace("\r\n", SyntaxConsts.DefaultBrTag) : "\r\n" + base.Description)
						: d) : (d != string.Empty ? d : base.Description);
				}

				return base.Description;
			}
		}
	}
	#endregion

	#region Method

	class CsMethodListMember : CsListMember
	{
		public CsMethodListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		protected virtual IMethodSymbol GetMethod(ISymbol symbol)
		{
			return symbol as IMethodSymbol;
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);
			// Cuts the parameter list off the display text, e.g. "Foo(int)" becomes "Foo".
			int i = DisplayText.IndexOf('(');
			if (i >= 0) DisplayText = DisplayText.Remove(i, DisplayText.Length - i);

			var method = GetMethod(symbol);
			if (method != null)
			{
				// Forces Function here even for delegate entries whose hook would report a field.
				MemberType = ListMemberTypes.Function;
				DataType = method.ReturnType.ToString();

				FillParameters(method.Parameters);

				if (method.IsGenericMethod)
				{
					var s_name = GetGenericName(symbol);
					// Each entry ends in a comma, so trimming the final comma after the join
					// leaves a comma-separated list inside the angle brackets.
					var types = method.TypeParameters.Select(t => string.Format("{0}{1},", t.Variance == VarianceKind.None ? string.Empty : t.Variance.ToString().ToLower() + " ", t)).ToArray();
					DisplayText = string.Format("{0}<{1}>", s_name, JoinWithSpace(types).TrimEnd(','));
				}
			}

			// Replaces the qualifier set by base.Fill with the lowercase accessibility, e.g.
			// "public".
			Qualifier = symbol.DeclaredAccessibility.ToString().ToLower();
		}

		/// <summary>
		/// Unlike the base version, always wraps the parameters in parentheses, whatever MemberType
		/// is.
		/// </summary>
		protected override string GetParamText(bool useFormatting, bool compact)
		{
			string result = string.Empty;

			if (Parameters != null)
			{
				for (int i = 0; i < Parameters.Count; i++)
				{
					var param = Parameters[i];
					string arg = compact
									 ? param.Name
									 : (param.Text != string.Empty ? param.Text : JoinWithSpace(param.Qualifier, param.DataType, param.Name));

					if (useFormatting && i == CurrentParamIndex)
						arg = SyntaxConsts.DefaultBoldTag + arg + SyntaxConsts.DefaultBoldEndTag;

					result = result != string.Empty
								 ? result + ", " + arg
								 : arg;
				}
			}

			return "(" + result + ")";
		}

		protected override string Desc
		{
			get
			{
				// Picks the generic-overload message format when the name contains "<>", and the
				// plain method one otherwise.
				string result_over = Name.Contains("<>")
					? StringConsts.GenericTypesOverloads
					: StringConsts.MethodOverloads;

                string result = JoinWithSpace(
					DataType,
					DisplayText + ParamText,
					Overloads > 0 ? string.Format(result_over, Overloads) : string.Empty);

				// A current parameter with its own description replaces the whole signature line.
				if (Parameters != null && CurrentParamIndex >= 0 && CurrentParamIndex < Parameters.Count)
				{
					string param_desc = Parameters[CurrentParamIndex].Description;
					if (param_desc != string.Empty)
						return param_desc;
				}

				return result;
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			var method = GetMethod(symbol);
			// Extension methods get one fixed image, whatever their accessibility.
			if (method != null && method.IsExtensionMethod)
				return 41;

			return GetImageIndex(symbol, 42);
		}
		protected override int GetMemberType(ISymbol symbol)
		{
			return ListMemberTypes.Function;
		}
	}
	#endregion

	sealed class CsDelegateListMember : CsMethodListMember
	{
		public CsDelegateListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		/// <summary>
		/// Returns the Invoke method of a delegate-typed field; any other symbol, or a field of
		/// another type, gives null, so the method-specific filling is skipped.
		/// </summary>
		protected override IMethodSymbol GetMethod(ISymbol symbol)
		{
			var field = symbol as IFieldSymbol;
			if (field == null) return null;

			var type = field.Type as INamedTypeSymbol;
			if (type == null) return null;

			return type.DelegateInvokeMethod;
		}
		protected override int GetImageIndex(ISymbol symbol)
		{
			var method = GetMethod(symbol);
			if (method != null && method.IsExtensionMethod)
				return 41;

			if (method != null)
				return GetImageIndex(symbol, 42);

			// A field without a delegate type gets the same start as a public field.
			return 31;
		}
		protected override int GetMemberType(ISymbol symbol)
		{
			var method = GetMethod(symbol);
			return method != null ? ListMemberTypes.Function : (int)ListMemberType.Field;
		}
		#region Description

		private string ReplaceHtmlTag(string s)
		{
			// The & is escaped first so the entities added afterwards are not escaped a second
			// time.
			string replaced = s != null ? s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;") : null;
			return replaced;
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);

			// This applies only when the symbol is itself a type; its simple name then replaces
			// the documentation summary.
			var type = symbol as ITypeSymbol;
			if (type != null)
			{
				Description = type.Name;
			}
		}

		protected override string Desc
		{
			get
			{
				// Builds the summary, escaped when the owner uses HTML, followed by the current
				// parameter's name in bold and its description, both in italics. A line break
				// comes before them only when the summary is not empty. Owner must be set whenever
				// Comment exists.
				var desc = new StringBuilder();

				if (Comment != null)
					desc.Append(Owner.UseHtmlFormatting ? ReplaceHtmlTag(Comment.SummaryText) : Comment.SummaryText);

				if (Parameters != null && CurrentParamIndex >= 0 && CurrentParamIndex < Parameters.Count)
				{
					if (!string.IsNullOrEmpty(Parameters[CurrentParamIndex].Description))
						desc.AppendFormat("{0}{1}{2}{3}:{4} {5}{6}", string.IsNullOrEmpty(Comment.SummaryText)
							? "" : SyntaxConsts.DefaultBrTag, SyntaxConsts.DefaultItalicTag, SyntaxConsts.DefaultBoldTag,
							Parameters[CurrentParamIndex].Name, SyntaxConsts.DefaultBoldEndTag, Parameters[CurrentParamIndex].Description,
							SyntaxConsts.DefaultItalicEndTag); 
	}

				return desc.ToString();
			}
		}
		#endregion
	}
}
