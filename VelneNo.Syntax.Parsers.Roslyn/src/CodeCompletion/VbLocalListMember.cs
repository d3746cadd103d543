using Microsoft.CodeAnalysis;
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    internal sealed class VbLocalListMember : VbListMember
    {
        public VbLocalListMember(VelneNo.Syntax.CodeCompletion.IListMembers owner, bool fullDescription) : base(owner, fullDescription)
        {
        }
        public override void Fill(ISymbol symbol)
        {
            base.Fill(symbol);
            // Assigned after base.Fill, so this value is the one left on the entry.
            Qualifier = "(local variable)";
            if (symbol is ILocalSymbol)
            {
                var ls = (ILocalSymbol)symbol;
                // The type is shown without its namespaces, also inside type arguments, so
                // "System.Text.StringBuilder" becomes "StringBuilder" and a list of them
                // "List(Of StringBuilder)". For non-local symbols, DataType stays as base.Fill set it.
                DataType = ls.Type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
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
