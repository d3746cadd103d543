/*
 * Declares two contracts. IRoslynSolution exposes a shared Roslyn Workspace and replaces a
 * document's text. IRoslynRepository gathers the per-document services a parser calls: completion,
 * declaration and reference search, position conversion, outlining, formatting, capitalization,
 * indentation, auto-complete and snippets.
 */
using System.Collections.Generic;
using System.Drawing;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using VelneNo.Common;
using VelneNo.Syntax.CodeCompletion;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// A Roslyn workspace shared by the parsers of several documents; it notifies its listeners
    /// when its documents change.
    /// </summary>
    public interface IRoslynSolution : INotify
    {
        Workspace Workspace { get; }
        Document ReplaceDocument(Document document, string fileName, string text);
    }

    /// <summary>
    /// The Roslyn services a parser uses for its document.
    /// </summary>
    public interface IRoslynRepository : INotifier
    {
        Document Document { get; }
        Document AddDocument(string fileName, string text);
        void CodeCompletion(Point position, CodeCompletionArgs e);
        SyntaxNode FindDeclaration(string text, Point position);
        /// <summary>
        /// The overload below takes a syntax root and semantic model from the caller instead of
        /// returning a value.
        /// </summary>
        int FindReferences(SyntaxNode node, IList<SyntaxNode> references);
        void FindReferences(SyntaxNode node, IList<SyntaxNode> references, SyntaxNode root, SemanticModel model);
        /// <summary>
        /// These two convert in opposite directions between an editor Point and a character offset
        /// in the given SourceText.
        /// </summary>
        int GetPosFromPosition(SourceText text, Point position);
        Point GetPositionFromPos(SourceText text, int pos);
        TextSpan GetNodeNameSpan(SyntaxNode node);
        bool GetModel(out SemanticModel model, out SyntaxTree tree);
        bool IsContentDivider(int index);
        bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements);
        IRange GetRangeAt(Point position);
        /// <summary>
        /// Positions are passed by ref so that formatting can move the caller's points, and edits
        /// go through the supplied undo list.
        /// </summary>
        bool SmartFormat(ref Point position, bool useSpaces, int spacesInTab, ITextUndoList operations);
        bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations);
        void SmartCapitalize(Point pos, ITextUndoList operations);
        void SmartCapitalize(Point start, Point end, ITextUndoList operations);
        string GetSmartIndent(int index, bool autoIndent, bool useSpaces, int spacesInTab);
        /// <summary>
        /// Both methods return generated code through the out parameter, along with a bool result.
        /// </summary>
        bool ProcessAutoComplete(string text, Point position, out string code);
        bool ProcessSnippetBody(string text, Point position, out string code);
    }
}
