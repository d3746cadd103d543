/*
 * A VB parameter-info list that creates its entries by symbol kind, shows columns according to
 * ShowParams, and defines equality by comparing a text rendering of its entries.
 */
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using Microsoft.CodeAnalysis;
	using VelneNo.Syntax.CodeCompletion;

	public class VbParameterInfo : VelneNo.Syntax.CodeCompletion.ParameterInfo
	{
		/// <summary>
		/// Kinds that are not in this map fall back to a plain VbListMember.
		/// </summary>
		private static readonly Dictionary<SymbolKind, Type> memberTypes = new Dictionary<SymbolKind, Type>();

		static VbParameterInfo()
		{
			memberTypes.Add(SymbolKind.Method, typeof(VbMethodParameterInfo));
			memberTypes.Add(SymbolKind.Property, typeof(VbPropertyListMember));
			memberTypes.Add(SymbolKind.NamedType, typeof(VbNamedTypeListMember));
		}

		public override IListMember CreateListMember()
		{
			return new VbListMember(this, false);
		}

		public VbListMember CreateListMember(SymbolKind kind)
		{
			Type memberType;

			if (memberTypes.TryGetValue(kind, out memberType))
				return (VbListMember)Activator.CreateInstance(memberType, new object[] { this, false });

			return new VbListMember(this, false);

		}

		/// <summary>
		/// Column 2 shows only while parameters are hidden, columns 3 and 4 show only while they
		/// are shown, and every other column is hidden.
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
				default:
					return false;
			}
		}

		public override bool ColumnSpace(int column)
		{
			switch (column)
			{
				case 4:
					return false;
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			VbParameterInfo item = obj as VbParameterInfo;

			if (item == null)
				return false;

			// Two lists are equal when every entry's qualifier, name and parameter text match.
			return ToString() == item.ToString();
		}

		public override string ToString()
		{
			// Two empty lists render the same text, so they compare equal.
			if (Count == 0)
				return string.Format("Empty {0} list", GetType().Name);

			StringBuilder sb = new StringBuilder();

			foreach (ICodeCompletionProviderItem item in this)
			{
				// This cast throws if the list holds an item that is not a VbListMember.
				VbListMember member = (VbListMember)item;

				sb.AppendFormat("{0}{1}{2}\n", member.Qualifier, member.Name, member.GetParamText(true));
			}

			return sb.ToString();
		}

		public override int GetHashCode()
		{
			if (Count == 0)
				return 0;

			// The hash uses only the last entry, which is part of ToString, so lists that are
			// equal always share a hash, and an empty list hashes to 0.
			return (this[Count - 1].Name + this[Count - 1].GetParamText(true)).GetHashCode();
		}
	}
}
