/*
 * Builds the C# parameter-info list on the same plan as the member list. A static table chooses
 * the entry class for a Roslyn symbol kind, and CreateListMember falls back to CsListMember for
 * any other kind. Entries get false as their second constructor argument, where the member list
 * passes true. Columns follow ShowParams in the same way, column 4 is drawn without spacing, and
 * equality and hashing rest on ToString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelneNo.Common;
using VelneNo.Syntax.Parsers.Roslyn;
using VelneNo.Syntax.CodeCompletion;
using System.Windows.Forms;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    public class CsParameterInfo : ParameterInfo
    {
        /// <summary>
        /// Only four kinds are mapped, and fields map to CsDelegateListMember rather than a field
        /// entry. Every other kind gets a plain CsListMember.
        /// </summary>
        static readonly Dictionary<SymbolKind, Type> memberTypes;

        static CsParameterInfo()
        {
            memberTypes = new Dictionary<SymbolKind, Type>();
            memberTypes.Add(SymbolKind.Method, typeof(CsMethodParameterInfo));
            memberTypes.Add(SymbolKind.Property, typeof(CsPropertyListMember));
            memberTypes.Add(SymbolKind.NamedType, typeof(CsNamedTypeListMember));
            memberTypes.Add(SymbolKind.Field, typeof(CsDelegateListMember));
        }

        public override IListMember CreateListMember()
        {
            return new CsListMember(this, false);
        }

        public CsListMember CreateListMember(SymbolKind kind)
        {
            Type memberType;

            if (memberTypes.TryGetValue(kind, out memberType))
                return (CsListMember)Activator.CreateInstance(memberType, this, false);
            else
                return new CsListMember(this, false);
        }

        /// <summary>
        /// Column 2 is shown when ShowParams is off, columns 3 and 4 when it is on, and any other
        /// column reports false.
        /// </summary>
        public override bool ColumnVisible(int column)
        {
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

        public override bool ColumnSpace(int column)
        {
            // Only column 4 reports no space. Every other column reports true, including columns
            // that ColumnVisible hides.
            switch (column)
            {
                case 4:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Equality compares every entry's qualifier, name and parameter text, as ToString lists
        /// them.
        /// </summary>
        public override bool Equals(object obj)
        {
            CsParameterInfo item = obj as CsParameterInfo;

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

                    sb.AppendFormat("{0}{1}{2}\n", li.Qualifier, li.Name, li.GetParamText(true));
                }

                return sb.ToString();
            }
        }

        public override int GetHashCode()
        {
            // The last entry's name and parameter text are hashed together. Equal lists produce
            // the same ToString, so they end with the same line and their hashes match.
            if (Count == 0)
                return 0;
            else
                return (this[Count - 1].Name + this[Count - 1].GetParamText(true)).GetHashCode();
        }
    }
}
