/*
 * Represents a property. Fill records its kind, type, parameters, and whether it has a getter or a
 * setter as attribute flags. It uses image index 52 and the property member type.
 */
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	using System;
	using Microsoft.CodeAnalysis;
	using VelneNo.Syntax.CodeCompletion;

	internal sealed class VbPropertyListMember : VbListMember
	{
		public VbPropertyListMember(IListMembers owner, bool fullDescription)
			: base(owner, fullDescription)
		{
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);

			var member = symbol as IPropertySymbol;

			// A symbol that is not a property keeps only what base.Fill set.
			if (member != null)
			{
				Qualifier = symbol.Kind.ToString();
				MemberType = ListMemberTypes.Property;
				DataType = member.Type.ToString();

				FillParameters(member.Parameters);
				// The flags are combined with OR, so a read-write property carries both HasGetter
				// and HasSetter.
				if (member.GetMethod != null)
					Attributes |= PropertyAttributes.HasGetter;
				if (member.SetMethod != null)
					Attributes |= PropertyAttributes.HasSetter;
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
}
