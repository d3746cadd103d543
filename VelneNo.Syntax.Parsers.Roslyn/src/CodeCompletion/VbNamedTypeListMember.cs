/*
 * Turns a Roslyn named-type symbol into a completion entry. Fill takes the qualifier from the type
 * kind and, for generic types, builds a display text with the type parameters. GetImageIndex and
 * GetMemberType map class, enum, delegate, interface and struct to icon and type codes, and fall
 * back to the base for other kinds. Desc puts the qualifier, display text, overload count and data
 * type together.
 */
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	using System;
	using System.Linq;
	using System.Text;
	using Microsoft.CodeAnalysis;
	using VelneNo.Common;
	using VelneNo.Syntax.CodeCompletion;

	internal sealed class VbNamedTypeListMember : VbListMember
	{
		public VbNamedTypeListMember(IListMembers owner, bool fullDescription)
			: base(owner, fullDescription)
		{
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);

			var member = symbol as INamedTypeSymbol;

			if (member != null)
			{
				Qualifier = member.TypeKind.ToString().ToLower();

				if (member.IsGenericType)
				{
					StringBuilder name = GetGenericName(symbol);
					// Every parameter gets a trailing comma and a variance prefix when it has one,
					// for example "out T,". TrimEnd then removes the comma left after the last
					// parameter.
					var typeParams = member.TypeParameters.Select(t => $"{(t.Variance == VarianceKind.None ? string.Empty : t.Variance.ToString().ToLower() + " ")}{t},").ToArray();
					DisplayText = $"{name}<{JoinWithSpace(typeParams).TrimEnd(',')}>";
				}
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			// The base index is kept for type kinds that the switch does not list.
			MemberImageIndex res = (MemberImageIndex)base.GetImageIndex(symbol);

			// The direct cast throws unless the symbol is an INamedTypeSymbol, so callers must
			// pass only named types.
			var member = (INamedTypeSymbol)symbol;

			switch (member.TypeKind)
			{
				case TypeKind.Class:
					res = MemberImageIndex.Class;
					break;
				case TypeKind.Enum:
					res = MemberImageIndex.Enum;
					break;
				case TypeKind.Delegate:
					res = MemberImageIndex.Delegate;
					break;
				case TypeKind.Interface:
					res = MemberImageIndex.Interface;
					break;
				case TypeKind.Struct:
					res = MemberImageIndex.Struct;
					break;
			}

			return GetImageIndex(symbol, (int)res);
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			// The same named-type precondition applies here as in GetImageIndex.
			var member = (INamedTypeSymbol)symbol;

			switch (member.TypeKind)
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

		protected override string Desc
		{
			get
			{
				// A name containing "<>" selects the generic-type overload wording instead of the
				// method wording.
				string overLoadsText = Name.Contains("<>") ? StringConsts.GenericTypesOverloads : StringConsts.MethodOverloads;

				// Without a full description the result stays empty, and the overload count
				// appears only when it is above zero.
				string res = fullDescription ? JoinWithSpace(Capitalize(Qualifier), DisplayText, Overloads > 0 ? string.Format(overLoadsText, Overloads) : string.Empty) : string.Empty;

				// The VB-style "As" clause is left out for an empty data type and for "void" in
				// any letter case.
				if (fullDescription)
					if (DataType != string.Empty && string.Compare(DataType, "void", true) != 0)
						res += $" {"As"} {DataType}";

				return res;
			}
		}
	}
}
