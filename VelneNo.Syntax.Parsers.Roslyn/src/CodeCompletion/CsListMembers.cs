/*
 * Builds the C# member list shown during code completion. A static table maps each Roslyn symbol
 * kind to the entry class that displays it, and CreateListMember(kind) creates that class or a
 * plain CsListMember for any other kind. Keywords are added in one batch through
 * CsKeywordListMember. The text returned for an entry has its generic angle brackets removed.
 * Equality and hashing both rest on the text ToString builds from the entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelneNo.Common;
using VelneNo.Syntax.Parsers.Roslyn;
using System.Windows.Forms;
using VelneNo.Syntax.CodeCompletion;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Project = Microsoft.CodeAnalysis.Project;
using Document = Microsoft.CodeAnalysis.Document;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    public class CsListMembers : ListMembers
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterward. Each mapped type needs a
        /// constructor that takes this list and a bool, because CreateListMember passes both
        /// through Activator and it throws if no such constructor exists.
        /// </summary>
        static readonly Dictionary<SymbolKind, Type> memberTypes;

        static CsListMembers()
        {
            memberTypes = new Dictionary<SymbolKind, Type>();
            memberTypes.Add(SymbolKind.Method, typeof(CsMethodListMember));
            memberTypes.Add(SymbolKind.Property, typeof(CsPropertyListMember));
            memberTypes.Add(SymbolKind.Field, typeof(CsFieldListMember));
            memberTypes.Add(SymbolKind.NamedType, typeof(CsNamedTypeListMember));
            memberTypes.Add(SymbolKind.Namespace, typeof(CsNamespaceListMember));
            memberTypes.Add(SymbolKind.Event, typeof(CsEventListMember));
            memberTypes.Add(SymbolKind.Local, typeof(CsLocalListMember));
            memberTypes.Add(SymbolKind.Parameter, typeof(CsParameterListMember));
        }

        private string StripGenericlTag(string s)
        {
            // The mode decides whether escaped or literal brackets are removed, so "List<T>"
            // becomes "ListT". Every bracket in the string is removed, not only a trailing generic
            // tag.
            return UseHtmlFormatting ? s.Replace("&gt;", "").Replace("&lt;", "") : s.Replace("<", "").Replace(">", "");
        }

        public override IListMember CreateListMember()
        {
            return new CsListMember(this, true);
        }

        public override bool ColumnVisible(int column)
        {
            // ShowParams switches between column 2 and columns 3–4, so only one of those two
            // groups is visible at a time. Any other column reports false here.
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

        public CsListMember CreateListMember(SymbolKind kind)
        {
            Type memberType;

            // Kinds with no entry in the table, such as SymbolKind.Label, fall back to the base
            // entry type. The true argument matches what the parameterless overload passes.
            if (memberTypes.TryGetValue(kind, out memberType))
                return (CsListMember)Activator.CreateInstance(memberType, this, true);
            else
                return new CsListMember(this, true);
        }

        /// <summary>
        /// Two lists count as equal when every entry's qualifier, name and parameter text match,
        /// as ToString lists them.
        /// </summary>
        public override bool Equals(object obj)
        {
            CsListMembers item = obj as CsListMembers;

            if (item == null)
                return false;
            else
                return ToString() == item.ToString();
        }

        public override string ToString()
        {
            if (Count == 0)
                return string.Format("Empty {0} list", GetType().Name);
            else
            {
                StringBuilder sb = new StringBuilder();

                foreach (ICodeCompletionProviderItem i in this)
                {
                    CsListMember li = (CsListMember)i;

                    // Each entry gives one line: its qualifier, name and parameter text joined
                    // with nothing between them, followed by a newline.
                    sb.AppendFormat("{0}{1}{2}\n", li.Qualifier, li.Name, li.GetParamText(true));
                }

                return sb.ToString();
            }
        }

        public override int GetHashCode()
        {
            // Only the last entry's parameter text is hashed. Lists that Equals treats as equal
            // have the same ToString, so they end with the same entry text and their hashes agree.
            if (Count == 0)
                return 0;
            else
                return this[Count - 1].GetParamText(true).GetHashCode();
        }

        internal void AddKeywords(ContainingSymbolInfo symbolInfo, SemanticModel model, SyntaxToken token)
        {
            AddRange(CsKeywordListMember.GetMembers(this, true, symbolInfo, model, token));
        }

        public override string GetText(int index)
        {
            // Used for the entry's text, so a generic name is returned with its brackets removed.
            return StripGenericlTag(this[index].Name);
        }
    }
}
