/*
 * Represents a method parameter in the completion list, shown with the "(parameter)" qualifier,
 * its name and the last segment of its type name, using icon 31 and member type 13.
 */
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	using System;
	using Microsoft.CodeAnalysis;
	using VelneNo.Syntax.CodeCompletion;

	internal sealed class VbParameterListMember : VbListMember
	{
		public VbParameterListMember(IListMembers owner, bool fullDescription)
			: base(owner, fullDescription)
		{
		}

		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);

			Qualifier = "(parameter)";
			DisplayText = symbol.Name;

			var member = symbol as IParameterSymbol;
			if (member != null)
			{
				// Keeps only the text after the last dot, so "System.Int32" becomes "Int32".
				var args = member.Type.ToString().Split('.');
				DataType = args[args.Length - 1];
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			return 31;
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			return 13;
		}
	}
}
