/*
 * Fills a Visual Basic completion entry for a field symbol and classes it as enum member, constant
 * or plain field; the enum check runs before the const check, so a field that is both gets the
 * enum image and member type.
 */
using System;
using Microsoft.CodeAnalysis;

using VelneNo.Syntax.CodeCompletion;
using ListMemberType = VelneNo.Syntax.CodeCompletion.ListMemberType;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	sealed class VbFieldListMember : VbListMember
	{
		public VbFieldListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription)
		{
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);
			Qualifier = symbol.Kind.ToString();

			var fld = symbol as IFieldSymbol;
			if (fld != null)
			{
				// Constants and enum members show an empty qualifier, while other fields keep the
				// kind name set above.
				if (fld.IsConst || fld.ContainingType.TypeKind == TypeKind.Enum)
					Qualifier = string.Empty;

				DataType = fld.Type.ToString();
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			var fld = symbol as IFieldSymbol;
			if (fld != null)
			{
				if (fld.ContainingType.TypeKind == TypeKind.Enum)
					return GetImageIndex(symbol, 21);

				if (fld.IsConst)
					return GetImageIndex(symbol, 6);
			}

			return GetImageIndex(symbol, 31);
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			var fld = symbol as IFieldSymbol;
			if (fld != null)
			{
				if (fld.ContainingType.TypeKind == TypeKind.Enum)
					return (int)ListMemberType.Enum;

				if (fld.IsConst)
					return (int)ListMemberType.Constant;
			}

			return (int)ListMemberType.Field;
		}
	}
}
