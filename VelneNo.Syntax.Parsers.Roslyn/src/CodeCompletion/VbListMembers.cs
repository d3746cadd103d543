using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using VelneNo.Common;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;
using VelneNo.Syntax.CodeCompletion;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Code completion list for Visual Basic.
    /// </summary>
    public class VbListMembers : ListMembers
    {
        /// <summary>
        /// Maps each symbol kind to the entry type built for it. Kinds not listed fall back to a
        /// plain VbListMember.
        /// </summary>
        private static readonly Dictionary<SymbolKind, Type> memberTypes;
        static VbListMembers() {
            memberTypes = new Dictionary<SymbolKind, Type>();
            memberTypes.Add(SymbolKind.Method, typeof(VbMethodListMember));
            memberTypes.Add(SymbolKind.Property, typeof(VbPropertyListMember));
            memberTypes.Add(SymbolKind.Field, typeof(VbFieldListMember));
            memberTypes.Add(SymbolKind.NamedType, typeof(VbNamedTypeListMember));
            memberTypes.Add(SymbolKind.Namespace, typeof(VbNamespaceListMember));
            memberTypes.Add(SymbolKind.Event, typeof(VbEventListMember));
            memberTypes.Add(SymbolKind.Local, typeof(VbLocalListMember));
            memberTypes.Add(SymbolKind.Parameter, typeof(VbParameterListMember));
        }

        private string StripGenericlTag(string s)
        {
            // With HTML formatting the angle brackets arrive escaped, so the entities are removed
            // instead. Either way "List<T>" ends up as "ListT".
            return UseHtmlFormatting ? s.Replace("&gt;", "").Replace("&lt;", "") : s.Replace("<", "").Replace(">", "");
        }

        /// <summary>
        /// Creates a new list member.
        /// </summary>
        /// <returns>List member.</returns>
        public override IListMember CreateListMember()
        {
            return new VbListMember(this, true);
        }

        /// <summary>
        /// Gets a value indicating wether a column should be visible or not.
        /// </summary>
        /// <param name="column">Column index.</param>
        /// <returns>A value of true is returned if the column should be visible; otherwise a value of false is returned.</returns>
        public override bool ColumnVisible(int column)
        {
            // Column 2 and columns 3 and 4 are shown exclusively of each other, switched by
            // ShowParams. Every other column is always hidden.
            switch (column)
            {
                case 2:
                    return !ShowParams;

                case 3:
                case 4:
                    return ShowParams;
            }
            return false;
        }

        /// <summary>
        /// Creates a new member object.
        /// </summary>
        /// <param name="kind">Symbol kind.</param>
        /// <returns>Member object.</returns>
        public VbListMember CreateListMember(SymbolKind kind)
        {
            Type t;
            if (memberTypes.TryGetValue(kind, out t))
                return (VbListMember)Activator.CreateInstance(t, this, true);

            return new VbListMember(this, true);
        }

        /// <summary>
        /// Equals operator.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns>A value of true is returned if the specified object is equal with this one; otherwise a value of false is returned.</returns>
        public override bool Equals(object obj)
        {
            var info = obj as VbParameterInfo;
            if (info == null)
                return false;

            return GetHashCode() == info.GetHashCode();
        }

        /// <summary>
        /// Converts list class to string.
        /// </summary>
        /// <returns>List class converted as string.</returns>
        public override string ToString()
        {
            if (this.Count == 0)
                return string.Format("Empty {0} list", GetType().Name);

            var builder = new System.Text.StringBuilder();
            // Every item is assumed to be a VbListMember; any other item type makes the cast
            // throw.
            foreach (ICodeCompletionProviderItem item in this)
            {
                var member = (VbListMember)(item);
                builder.AppendFormat("{0}{1}{2}\n", member.Qualifier, member.Name, member.GetParamText(true));
            }
            return (builder.ToString());
        }

        /// <summary>
        /// Gets the hash code for the object.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            if (Count == 0)
                return 0;

            // Only the last entry's parameter text feeds the hash, so lists that differ only in
            // earlier entries hash the same.
            return this[Count - 1].GetParamText(true).GetHashCode();
        }

        internal void AddKeywords(ContainingSymbolInfo symbolInfo, SemanticModel model, SyntaxToken token)
        {
            // Keywords are appended after the existing entries, without merging or removing
            // duplicates.
            AddRange(VbKeywordListMember.GetMembers(this, true, symbolInfo, model, token));
        }

        public override string GetText(int index)
        {
            return StripGenericlTag(this[index].Name);
        }
    }
}
