/*
 * Fills a Visual Basic completion entry for an event symbol, replacing the qualifier with the
 * symbol kind name and reporting a fixed image and the Event member type.
 */
using System;
using Microsoft.CodeAnalysis;

using VelneNo.Syntax.CodeCompletion;
using VelneNo.Syntax.Parsers.Roslyn;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	sealed class VbEventListMember : VbListMember
	{
		public VbEventListMember(IListMembers owner, bool fullDescription) : base(owner, fullDescription)
		{
		}
		
		public override void Fill(ISymbol symbol)
		{
			base.Fill(symbol);
			Qualifier = symbol.Kind.ToString();

			// Symbols that are not events keep whatever data type the base fill set.
			var evt = symbol as IEventSymbol;
			if (evt != null)
			{
				DataType = evt.Type.ToString();
			}
		}

		protected override int GetImageIndex(ISymbol symbol)
		{
			return GetImageIndex(symbol, 26);
		}

		protected override int GetMemberType(ISymbol symbol)
		{
			return (int)ListMemberType.Event;
		}
	}
}
