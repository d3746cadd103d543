/*
 * Builds the tooltip for a method in a parameter-info list: the summary comment, HTML-escaped when
 * the owner uses HTML formatting, followed by the current parameter's name and description wrapped
 * in italic and bold tags.
 */
namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
	using System;
	using System.Linq;
	using System.Text;

	internal sealed class VbMethodParameterInfo : VbMethodListMember
	{
		public VbMethodParameterInfo(VelneNo.Syntax.CodeCompletion.IListMembers owner, bool fullDescription)
			: base(owner, fullDescription)
		{
		}

		private string ReplaceHtmlTag(string s)
		{
			// Ampersands are escaped first so that the entities added by the later replacements
			// are not escaped a second time.
			return s?.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		protected override string Desc
		{
			get
			{
				var result = new StringBuilder();

				result.Append(Owner.UseHtmlFormatting ? ReplaceHtmlTag(Comment?.SummaryText) : Comment?.SummaryText);

				if (Parameters != null && CurrentParamIndex >= 0 && CurrentParamIndex < Parameters.Count)
				{
					// The parameter line is added only when it has a description, and the break
					// tag is added only when a summary comes before it.
					if (!string.IsNullOrEmpty(Parameters[CurrentParamIndex].Description))
						result.AppendFormat("{0}{1}{2}{3}:{4} {5}{6}",
							string.IsNullOrEmpty(Comment?.SummaryText) ? "" : SyntaxConsts.DefaultBrTag,
							SyntaxConsts.DefaultItalicTag, SyntaxConsts.DefaultBoldTag, Parameters[CurrentParamIndex].Name,
							SyntaxConsts.DefaultBoldEndTag, Parameters[CurrentParamIndex].Description, SyntaxConsts.DefaultItalicEndTag);
				}

				return result.ToString();
			}
		}
	}
}
