using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.CodeAnalysis;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// The parts of a symbol's XML documentation that the completion lists show.
    /// </summary>
    public class DocumentationComment
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public string SummaryText { get; private set; }

        public string ReturnsText { get; private set; }

        public string GetParameterText(string name)
        {
            string text;
            return parameters.TryGetValue(name, out text) ? text : string.Empty;
        }

        /// <summary>
        /// Parses documentation XML (a member element or a bare fragment); null when it holds none.
        /// </summary>
        public static DocumentationComment FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;

            var document = new XmlDocument();
            try
            {
                document.LoadXml("<doc>" + xml + "</doc>");
            }
            catch (XmlException)
            {
                return null;
            }

            var comment = new DocumentationComment();
            comment.SummaryText = GetText(document.SelectSingleNode("//summary"));
            comment.ReturnsText = GetText(document.SelectSingleNode("//returns"));
            foreach (XmlElement param in document.SelectNodes("//param"))
                comment.parameters[param.GetAttribute("name")] = GetText(param);
            return comment;
        }

        /// <summary>
        /// The node's text with references (see, paramref, typeparamref) replaced by the names they
        /// point at and white space folded.
        /// </summary>
        private static string GetText(XmlNode node)
        {
            if (node == null)
                return null;

            foreach (XmlElement reference in node.SelectNodes(".//see|.//seealso|.//paramref|.//typeparamref"))
            {
                string name = reference.GetAttribute("cref");
                if (name == string.Empty)
                    name = reference.GetAttribute("name");
                if (name == string.Empty)
                    name = reference.GetAttribute("langword");
                int colon = name.IndexOf(':');
                if (colon >= 0)
                    name = name.Substring(colon + 1);
                reference.ParentNode.ReplaceChild(node.OwnerDocument.CreateTextNode(name), reference);
            }

            return Regex.Replace(node.InnerText, @"\s+", " ").Trim();
        }
    }

    public static class DocumentationCommentExtensions
    {
        /// <summary>
        /// The symbol's documentation, from its source comment or, for metadata symbols, from the
        /// documentation provider of its reference; null when it has none.
        /// </summary>
        public static DocumentationComment GetDocumentationComment(this ISymbol symbol)
        {
            return DocumentationComment.FromXml(symbol.GetDocumentationCommentXml());
        }
    }
}
