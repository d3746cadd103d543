/*
 * Turns a Roslyn symbol into a Visual Basic completion entry and renders its text. Fill sets the
 * display name, the documentation-based description, the image index and the member type, with
 * subclasses supplying the last two through GetImageIndex and GetMemberType. The other members
 * format what the base ListMember holds: GetParamText builds a Visual Basic parameter list, Desc
 * and Description compose the tooltip, and GetTemplate emits an Overrides stub that calls MyBase.
 * Fill reads Info to decide how far to shorten local names, so Info should be set before Fill
 * runs.
 */
using System;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using VelneNo.Common;
using VelneNo.Syntax.CodeCompletion;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// VBListMember class.
    /// Represents base member used at code completion auxilary classes.
    /// </summary>
    public class VbListMember : VelneNo.Syntax.CodeCompletion.ListMember
	{
		private ContainingSymbolInfo info;
		private DocumentationComment comment;

		#region Constructors and other

		/// <summary>
		/// Constructor without parameters. Creates minimal list member
		/// </summary>
		public VbListMember()
		{}

		/// <summary>
		/// This constructor allow to create member and assigns member's owner
		/// </summary>
		/// <param name="owner">IListMembers instance owner</param>
		/// <param name="fullDescription">Indicates where to show full details</param>
		public VbListMember(IListMembers owner, bool fullDescription) : base(owner)
		{
			this.fullDescription = fullDescription;
		}

        public virtual void Fill(ISymbol symbol)
        {
            // OriginalDefinition shows a generic member with its type parameters rather than the
            // substituted arguments, for example List(Of T) instead of List(Of Integer).
            var displayString = string.IsNullOrEmpty(symbol.OriginalDefinition.ToDisplayString()) == true ? string.Empty : symbol.OriginalDefinition.ToDisplayString();
            // Symbols from another assembly or module keep their full display name; local ones
            // lose the leading current namespace and then type name, for example N.T.M becomes
            // M.
            if ((symbol.ContainingAssembly != null && symbol.ContainingAssembly.Name != Info.AssemblyName) || 
                (symbol.ContainingAssembly != null && symbol.ContainingModule.Name != Info.ModuleName))
            {
                DisplayText = displayString;
            }
            else
            {
                // Only an exact ordinal prefix followed by a dot is removed, and the type name is
                // tried only after the namespace has matched. With namespace N and type T,
                // N.Inner.T.M becomes Inner.T.M and stays so.
                if (!string.IsNullOrEmpty(Info.NamespaceName) && displayString.StartsWith(Info.NamespaceName + ".", StringComparison.Ordinal))
                {
                    displayString = displayString.Substring(Info.NamespaceName.Length + 1);
                    if (!string.IsNullOrEmpty(Info.TypeName) && displayString.StartsWith(Info.TypeName + ".", StringComparison.Ordinal))
                        displayString = displayString.Substring(Info.TypeName.Length + 1);
                }

                DisplayText = displayString;
            }

            Comment = symbol.GetDocumentationComment();
            // Description is empty when there is no comment or no summary. ImageIndex and
            // MemberType come from the virtual hooks, which return 0 and -1 unless overridden.
            Description = Comment != null ? Comment.SummaryText ?? string.Empty : string.Empty;
            ImageIndex = GetImageIndex(symbol);
            MemberType = GetMemberType(symbol);
        }

        internal ContainingSymbolInfo Info { get { return info; } set { info = value; } }

        protected DocumentationComment Comment { get { return comment; } set { comment = value; } }
		/// <summary>
		/// Chooses between the long and the short form in Desc and Description; the parameterless
		/// constructor keeps this initial true.
		/// </summary>
		protected readonly bool fullDescription = true;
		#endregion
		#region Protected routines
		/// <summary>
		/// Upper-cases only the first character, so byval becomes Byval. An empty string stays
		/// empty, and s must not be null.
		/// </summary>
		protected string Capitalize(string s)
		{
			return s != string.Empty ? s.Substring(0, 1).ToUpper() + s.Substring(1) : string.Empty;
		}
		/// <summary>
		/// Obtains parameter list text.
		/// </summary>
		/// <param name="useFormatting">Indicates where to use tags formatting at current parameter (required HTML-style tags).</param>
		/// <param name="compact">Indicates where to show modifiers (only low visible level without any formatting).</param>
		/// <returns>Returns generated parameter list text.</returns>
		protected virtual string GetParamText(bool useFormatting, bool compact)
		{
			string s = string.Empty;
			if (Parameters != null)
			{
				for (int i = 0; i < Parameters.Count; i++)
				{
					IParameterMember parameter = Parameters[i];
					string text = parameter.Name;
					if (!compact)
					{
						// A non-empty Text is taken as the whole parameter text; otherwise the
						// text is built from qualifier words, the data type and the modifier
						// flags.
						if (parameter.Text != string.Empty)
							text = parameter.Text;
						else
						{
							string qualifier = Capitalize(parameter.Qualifier);
							ParameterModifer modifiers = parameter.Modifiers;
							if (qualifier.IndexOf("ByVal", StringComparison.OrdinalIgnoreCase) >= 0) modifiers |= ParameterModifer.ByVal;
							if (qualifier.IndexOf("ByRef", StringComparison.OrdinalIgnoreCase) >= 0) modifiers |= ParameterModifer.ByRef;
							if (qualifier.IndexOf("Optional", StringComparison.OrdinalIgnoreCase) >= 0) modifiers |= ParameterModifer.Optional;
							string dataType = parameter.DataType;
							if (dataType != string.Empty)
							{
								// A trailing & on the data type marks a by-reference parameter: a
								// parameter count of type Integer& gives ByRef count As Integer.
								if (dataType[dataType.Length - 1] == '&')
								{
									dataType = dataType.Substring(0, dataType.Length - 1);
									modifiers |= ParameterModifer.ByRef;
								}
								text = text + ' ' + "As" + ' ' + dataType;
							}
							// ByVal wins when both ByVal and ByRef are set. Optional adds brackets
							// rather than the keyword, giving for example [ByVal x As Integer].
							if ((modifiers & ParameterModifer.ByVal) != 0)
								text = JoinWithSpace("ByVal", text);
							else if ((modifiers & ParameterModifer.ByRef) != 0 || (modifiers & ParameterModifer.ByRef_ADO) != 0)
								text = JoinWithSpace("ByRef", text);
							if ((modifiers & ParameterModifer.Optional) != 0)
								text = '[' + text + ']';
						}
					}
					if (useFormatting && i == CurrentParamIndex)
						text = SyntaxConsts.DefaultBoldTag + text + SyntaxConsts.DefaultBoldEndTag;
					s = s != string.Empty ? s + ", " + text : text;
				}
			}
			return s != string.Empty ? '(' + s + ')' : s;
		}
		/// <summary>
		/// Function qualifier. Indicates where to show supplement member info (Sub for procedure, Function for function, empty string for others)
		/// Defined at MemberType property.
		/// For properties shows DataType (type of property function).
		/// </summary>
		protected virtual string FunctionQualifier
		{
			get
			{
				if (MemberType == ListMemberTypes.Function)
					return DataType != string.Empty && string.Compare(DataType, "void", true) != 0 ? "Function" : "Sub";
				return string.Empty;
			}
		}

        /// <summary>
        /// Lists the parameters as ByVal or ByRef, Optional when they have a default, with their
        /// type and documentation.
        /// </summary>
        protected void FillParameters(System.Collections.Immutable.ImmutableArray<IParameterSymbol> parameters)
        {
            // Parameters is emptied first, so repeated calls don't accumulate entries. Out and in
            // parameters have a RefKind other than None, so they show as ByRef.
            Parameters.Clear();
            foreach (var parameter in parameters)
            {
                var modifiers = (parameter.RefKind == RefKind.None ? ParameterModifer.ByVal : ParameterModifer.ByRef) | (parameter.IsOptional ? ParameterModifer.Optional : ParameterModifer.None);
                Parameters.Add(new ParameterMember(parameter.Name, string.Empty, parameter.Type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat), Comment != null ? Comment.GetParameterText(parameter.Name) : null, modifiers));
            }
        }

        protected virtual int GetImageIndex(ISymbol symbol)
        {
            return 0;
        }
        /// <summary>
        /// Offsets from startIndex by accessibility: public 0, the friend forms 1, private 2,
        /// protected 3. With startIndex 8, a Friend symbol gets 9; any other accessibility gives 0
        /// itself, not startIndex.
        /// </summary>
        protected int GetImageIndex(ISymbol symbol, int startIndex)
        {
            switch (symbol.DeclaredAccessibility)
            {
                case Accessibility.Public:
                    return startIndex;
                case Accessibility.ProtectedAndInternal:
                case Accessibility.Internal:
                case Accessibility.ProtectedOrInternal:
                    return startIndex + 1;
                case Accessibility.Private:
                    return startIndex + 2;
                case Accessibility.Protected:
                    return startIndex + 3;
            }

            return 0;
        }

        protected virtual int GetMemberType(ISymbol symbol)
        {
            return -1;
        }

        /// <summary>
        /// Obtains member description
        /// </summary>
        protected virtual string Desc
		{
			get
			{
				string s = fullDescription ? JoinWithSpace(new string[] {Capitalize(Qualifier), FunctionQualifier, DisplayText}) : string.Empty;
				switch (MemberType)
				{
					case ListMemberTypes.Function:
					case ListMemberTypes.Property:
						// For functions and properties, a described current parameter replaces the
						// whole text, even in the full form.
						if (Parameters != null && CurrentParamIndex >= 0 && CurrentParamIndex < Parameters.Count && Parameters[CurrentParamIndex].Description != string.Empty)
							return Parameters[CurrentParamIndex].Description;
						if (fullDescription)
							s = JoinWithSpace(s, ParamText);
						break;
				}
				if (fullDescription)
				{
					// Unless the type is empty or void, As and the type follow. Functions and
					// properties with overloads also get the overload note.
					if (DataType != string.Empty && string.Compare(DataType, "void", true) != 0)
						s = s + ' ' + "As" + ' ' + DataType;
					switch (MemberType)
					{
						case ListMemberTypes.Function:
						case ListMemberTypes.Property:
							if (Overloads > 0) s = JoinWithSpace(s, string.Format(StringConsts.MethodOverloads, Overloads));
							break;
					}
				}
				return s;
			}
		}
		#endregion
        #region Private routines
        /// <summary>
        /// Appends display parts until one refers to a symbol with the target's name, and that part
        /// is included. The last part is never appended, even when no part matches.
        /// </summary>
        protected static StringBuilder GetGenericName(ISymbol symbol) {
            var parts = symbol.ToDisplayParts();
            var builder = new StringBuilder();
            for (var i = 0; i < parts.Length - 1; i++)
            {
                builder.Append(parts[i]);
                if (parts[i].Symbol != null && parts[i].Symbol.Name == symbol.Name)
                {
                    break;
                }
            }

            return builder;
        }
        #endregion
        #region Public interface
        /// <summary>
        /// Builds a Visual Basic override stub: overridable-type modifiers are removed, Overrides
        /// is added, and the body calls MyBase (a Function returns its result), with the caret
        /// marker placed before that call.
        /// </summary>
        public override string GetTemplate(bool compact)
		{
			string qualifier = string.Empty;
			if (!compact)
			{
				// The listed words are removed from Qualifier, and a lowercase overrides is added
				// unless it is already present.
				qualifier = RemoveStrings(Qualifier, new string[5] { "Property", "virtual", "abstract", "mustinherit", "overridable" }, true).Trim();
				string overrides = "overrides";
				// VB keywords are case-insensitive, so "Overrides" is found as well.
				if (qualifier.IndexOf(overrides, StringComparison.OrdinalIgnoreCase) < 0) qualifier = JoinWithSpace(qualifier, overrides);
			}
			string s = string.Empty;
			if (!compact)
			{
				switch (MemberType)
				{
					case ListMemberTypes.Function:
						s = DataType != string.Empty && string.Compare(DataType, "void", true) != 0 ? "Function" : "Sub";
						break;
					case ListMemberTypes.Property:
						s = "Property";
						break;
				}
			}
			// The signature always uses the full parameter text, even in compact mode; compact
			// only drops the qualifier, the keyword and the body.
			string t = JoinWithSpace(new string[] { qualifier, s, Name }) + GetParamText(false, false);
			if (DataType != string.Empty && string.Compare(DataType, "void", true) != 0)
				t = t + ' ' + "As" + ' ' + DataType;
			if (!compact)
			{
				switch (MemberType)
				{
					case ListMemberTypes.Function:
						// For a Function Foo of type Integer with a ByVal parameter a, the body
						// line is a tab, the caret marker and Return MyBase.Foo(a), followed by
						// End Function.
						t = t + "\r\n" + '\t' + SyntaxConsts.DefaultCaretSymbol;
						t = t + (s == "Function" ? "Return" + ' ' : string.Empty) + "MyBase" + '.' + Name + GetParamText(false, true);
						t = t + "\r\nEnd" + ' ' + s;
						break;
					case ListMemberTypes.Property:
						// Getter and setter blocks appear only when the matching attribute flag is
						// set. The caret marker goes into the getter only, and a setter with no
						// parameters calls MyBase.Name=value.
						if ((Attributes & PropertyAttributes.HasGetter) != 0)
						{
							t = t + "\r\n" + '\t' + "Get";
							t = t + "\r\n" + '\t' + SyntaxConsts.DefaultCaretSymbol;
							t = t + "Return" + ' ' + "MyBase" + '.' + Name + GetParamText(false, true);
							t = t + "\r\n" + '\t' + "End" + ' ' + "Get";
						}
						if ((Attributes & PropertyAttributes.HasSetter) != 0)
						{
							t = t + "\r\n" + '\t' + "Set";
							t = t + "\r\n" + '\t' + "MyBase" + '.' + Name + GetParamText(false, true) + '=' + "value";
							t = t + "\r\n" + '\t' + "End" + ' ' + "Set";	
						}
						t = t + "\r\nEnd" + ' ' + s;
						break;
				}
			}
			return t;
		}
		/// <summary>
		/// The base text wins when it is non-empty. The fallback bolds the current parameter only
		/// if useFormatting is set and the owner is absent or uses HTML formatting.
		/// </summary>
		public override string GetParamText(bool useFormatting)
		{
			string s = base.GetParamText(useFormatting);
			return !string.IsNullOrEmpty(s) ? s : GetParamText(useFormatting && (Owner == null || Owner.UseHtmlFormatting), false);
		}
		public override string Description
		{
			get
			{
				// RawDescription returns the base text untouched. The full form puts Desc first
				// and the base text below it: under HTML they are joined by a br tag, with the
				// base text's CRLFs turned into br tags, and otherwise by CRLF. The short form
				// puts the base text first and Desc after a br tag.
				if ((Attributes & PropertyAttributes.RawDescription) == 0)
				{
					string s = Desc;
					if (fullDescription)
						return base.Description != string.Empty ? s + (Owner != null && Owner.UseHtmlFormatting ? SyntaxConsts.DefaultBrTag + base.Description.Replace("\r\n", SyntaxConsts.DefaultBrTag) : "\r\n" + base.Description) : s;
					else
						return s != string.Empty ? base.Description + SyntaxConsts.DefaultBrTag + s : base.Description;
				}
				return base.Description;
			}
		}
		#endregion

	}
}
