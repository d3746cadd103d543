/*
 * Completion-list entries for event and field symbols. Each Fill runs the base fill first, then
 * sets Qualifier to the symbol kind's enum name and DataType to the symbol's type. The image-index
 * and member-type overrides choose their values from the field's kind and the symbol's
 * accessibility. Fields fall into three cases: enum members, constants and ordinary fields.
 */
using System;
using Microsoft.CodeAnalysis;
using VelneNo.Common;
using VelneNo.Syntax;
using VelneNo.Syntax.CodeCompletion;


namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	#region Event

	sealed class CsEventListMember : CsListMember
	{
		public CsEventListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);
			// For an event this gives the SymbolKind name "Event".
			Qualifier = symbol.Kind.ToString();
			var s = symbol as IEventSymbol;
			if (s != null)
			{
				DataType = s.Type.ToString();
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			// The base overload adds 0 to 3 to this start by accessibility, so a public event gets
			// 26 and a private one 28.
			return GetImageIndex(symbol, 26);
		}
		protected override int GetMemberType(ISymbol symbol)
		{
			return (int)ListMemberType.Event;
		}
	}
	#endregion

	#region Field

	sealed class CsFieldListMember : CsListMember
	{
		public CsFieldListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription) { }

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);
			// Shows "Field" unless the field is a constant or an enum member.
			Qualifier = symbol.Kind.ToString();

			var field = symbol as IFieldSymbol;
			if (field != null)
			{
				// An enum member also loses its qualifier here, so only ordinary fields keep
				// "Field".
				if (field.IsConst || field.ContainingType.TypeKind == TypeKind.Enum)
					Qualifier = string.Empty;
				DataType = field.Type.ToString();
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			var field = symbol as IFieldSymbol;
			if (field != null)
			{
				// The enum check must come before IsConst, because Roslyn reports enum members as
				// constants too; swapping the order would give them the constant image.
				if (field.ContainingType.TypeKind == TypeKind.Enum)
					return GetImageIndex(symbol, 21);

				if (field.IsConst)
					return GetImageIndex(symbol, 6);
			}
			return GetImageIndex(symbol, 31);
		}
		protected override int GetMemberType(ISymbol symbol)
		{
			var field = symbol as IFieldSymbol;
			if (field != null)
			{
				// Same order as in GetImageIndex: enum members are tested before constants.
				if (field.ContainingType.TypeKind == TypeKind.Enum)
					return (int)ListMemberType.Enum;

				if (field.IsConst)
					return (int)ListMemberType.Constant;
			}

			return (int)ListMemberType.Field;
		}
	}
	#endregion
}
