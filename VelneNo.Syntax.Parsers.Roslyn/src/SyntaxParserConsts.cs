/*
 * Holds format strings for XML documentation tags, the C# and VB documentation comment prefixes
 * and default syntax options for .NET languages.
 */
namespace VelneNo.Syntax.Parsers.Roslyn
{
    public class SyntaxParserConsts
    {
        public static string XmlTag = "<{0}>";
        public static string XmlEndTag = "</{0}>";
        /// <summary>
        /// Takes tag, attribute and value: param, name and x give an empty param element with
        /// name="x" and its closing tag.
        /// </summary>
        public static string XmlComplexTag = "<{0} {1}=\"{2}\"></{0}>";
        public const string XmlCommentStart = "///";
        public const string XmlVbCommentStart = "'''";
        public const string ValueModifier = "value";

        public static SyntaxOptions DefaultNetSyntaxOptions =
            SyntaxOptions.Nodes |
            SyntaxOptions.UsageElements |
            SyntaxOptions.SemanticElements |
            SyntaxOptions.RelatedElements;

        /// <summary>
        /// VbParser.ResetOptions applies this set: the shared .NET options plus whitespace and
        /// line-continuation elements.
        /// </summary>
        public static SyntaxOptions DefaultVbSyntaxOptions =
            DefaultNetSyntaxOptions |
            SyntaxOptions.WspaceElements |
            SyntaxOptions.LineContElements;
    }
}
