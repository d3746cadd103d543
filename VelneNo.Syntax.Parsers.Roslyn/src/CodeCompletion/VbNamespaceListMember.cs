/*
 * Represents a namespace in the completion list, with the symbol kind in lower case as its
 * qualifier, icon index 47 and member type code 2.
 */
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	using Microsoft.CodeAnalysis;
	using VelneNo.Syntax.CodeCompletion;

	internal sealed class VbNamespaceListMember : VbListMember
	{
		public VbNamespaceListMember(IListMembers owner, bool fullDescription)
			: base(owner, fullDescription)
		{
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);

			Qualifier = symbol.Kind.ToString().ToLower();
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			return GetImageIndex(symbol, 47);
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			return 2;
		}
	}
}
