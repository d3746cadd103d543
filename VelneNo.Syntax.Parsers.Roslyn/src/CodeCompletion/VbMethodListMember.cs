/*
 * Shapes a completion entry for a method. After the base fill, the display text is cut at its
 * first '(' and the return type and parameters are filled from the method symbol. A generic
 * method's name is rebuilt with its type parameters in angle brackets.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    internal class VbMethodListMember : VbListMember
    {
        public VbMethodListMember(VelneNo.Syntax.CodeCompletion.IListMembers owner, bool fullDescription) : base(owner, fullDescription)
        {
        }
        public override void Fill(ISymbol symbol)
        {
            base.Fill(symbol);
            // Assumes base.Fill left a '(' in DisplayText; for "Add(x As Integer)", everything
            // from the parenthesis on is cut, leaving "Add".
            var openQuote = DisplayText.IndexOf('(');
            DisplayText = DisplayText.Remove(openQuote, DisplayText.Length - openQuote);
            if (symbol is IMethodSymbol)
            {
                var ms = (IMethodSymbol)symbol;
                MemberType = VelneNo.Syntax.CodeCompletion.ListMemberTypes.Function;
                DataType = ms.ReturnType.ToString();
                FillParameters(ms.Parameters);
                if (ms.IsGenericMethod)
                {
                    var name = GetGenericName(symbol);
                    // Each type parameter becomes "T," or, with variance, for example "out T,";
                    // the last comma is trimmed after joining.
                    var genericTypes = ms.TypeParameters
                        .Select(t =>
                            $"{(t.Variance == VarianceKind.None ? string.Empty : t.Variance.ToString().ToLower() + " ")}{t}," )
                        .ToArray();
                    DisplayText = $"{name}<{JoinWithSpace(genericTypes).TrimEnd(',')}>";
                }
            }
        }
        protected override int GetImageIndex(ISymbol symbol)
        {
            var method = symbol as IMethodSymbol;
            // Extension methods take their own image; all other symbols go through the base
            // overload with 42.
            if (method != null && method.IsExtensionMethod) return 41;
            return GetImageIndex(symbol, 42);
        }
        protected override int GetMemberType(ISymbol symbol)
        {
            return VelneNo.Syntax.CodeCompletion.ListMemberTypes.Function;
        }
    }
}
