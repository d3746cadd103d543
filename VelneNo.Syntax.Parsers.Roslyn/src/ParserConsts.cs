/*
 * Collects defaults shared by the Roslyn parsers: numeric indices for kinds of code element,
 * internal style names with default colours, smart-format and completion trigger characters for C#
 * and VB, interval settings and default syntax options.
 */
using System.Drawing;

namespace VelneNo.Syntax.Parsers.Roslyn
{
    public class ParserConsts
    {
        #region Public constants

        public const int EnumMemberIndex = 1;
        public const int NamespaceIndex = 2;
        public const int ClassIndex = 3;
        public const int ConstIndex = 4;
        public const int DelegateIndex = 5;
        public const int EnumIndex = 6;
        public const int EventIndex = 7;
        public const int FieldIndex = 8;
        public const int InterfaceIndex = 9;
        public const int MethodIndex = 10;
        public const int PropertyIndex = 11;
        public const int StructIndex = 12;
        public const int LocalIndex = 13;
        public const int KeywordIndex = 14;
        public const int SnippetIndex = 15;

        /// <summary>
        /// An alias, so types and classes share the value 3.
        /// </summary>
        public const int TypeIndex = ClassIndex;

        #endregion

        #region Internal names

        public const string TypeInternalName = "Types";
        public const string WarningsInternalName = "Warnings";
        public const string XmlParamsInternalName = "XmlParams";

        #endregion

        #region Default colors

        /// <summary>
        /// These defaults are static fields, not constants, so assigning them at run time changes
        /// what later readers get.
        /// </summary>
        public static Color DefaultTypeForeColor = Color.Teal;
        public static Color DefaultWarningsForeColor = Color.Navy;
        public static Color DefaultXmlParamsForeColor = Color.Black;

        #endregion

        #region Default formatting

        public static string DefaultCsSmartFormatChars = "};";
        /// <summary>
        /// Empty, so VbParser.ResetSmartFormatChars yields an empty array and VB has no
        /// smart-format characters by default.
        /// </summary>
        public static string DefaultVbSmartFormatChars = "";

        #endregion

        #region Auto completition chars

        /// <summary>
        /// Each ASCII letter and the space are included, so typing any of them can trigger
        /// completion; the VB list adds ',', '&gt;' and the apostrophe, which
        /// VbParser.GetCompletionType maps to triggers of their own.
        /// </summary>
        public static string DefaultCsCodeCompletionChars = ".(<[/abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ= ";
        public static string DefaultVbCodeCompletionChars = ".(=,<>'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ ";

        #endregion
        #region Parsing constants
        
        public static int DefaultSyntaxInterval = 200;
        public static int DefaultParseInterval = 1000;
        public static int MaxDiagnosticCount = -1;
        
        #endregion
        #region Syntax options

        public static SyntaxOptions DefaultSyntaxOptions =
            SyntaxOptions.Nodes |
            SyntaxOptions.SyntaxTokens |
            SyntaxOptions.SemanticTokens |
            SyntaxOptions.RelatedTokens;

        #endregion
    }
}
