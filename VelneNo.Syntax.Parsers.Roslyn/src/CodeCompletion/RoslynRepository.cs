/*
 * Provides Roslyn-backed code completion, snippet loading, outlining ranges, declaration and
 * reference lookup, smart formatting and smart indentation for a source editor. Text positions
 * come in as column/line Points and are turned into absolute offsets with GetPosFromPosition. The
 * work then runs on the current Roslyn Document, and results are turned back into Points with
 * GetPositionFromPos. Language-specific choices (which nodes are blocks, declarations or close
 * tokens, and how members are filled) go through protected virtual hooks that return neutral
 * defaults here. The current document is replaced through the registered IRoslynSolution, which
 * also notifies the repository so it can rebuild its document.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Options;
using VelneNo.Syntax;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Common;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    #region RoslynRepository

    /// <summary>
    /// Shared base for language repositories: public entry points do the position mapping and
    /// Roslyn formatting or symbol work, while subclasses supply the syntax rules through the
    /// virtual hooks below.
    /// </summary>
    public class RoslynRepository : CodeCompletionRepository, IRoslynRepository
    {
        #region Private members

        /// <summary>
        /// Current Roslyn document; AddDocument replaces it, Notification rebuilds it, and almost
        /// every query reads it either directly or through the Document property.
        /// </summary>
        private Microsoft.CodeAnalysis.Document document;
        /// <summary>
        /// Completion icons, shared with every snippet provider created by GetCodeSnippets and
        /// exposed by Images; Dispose(true) releases them and sets the field to null.
        /// </summary>
        private ImageList internalImages;
        /// <summary>
        /// Snippet providers cached by language key, so a language's resource is parsed only once
        /// per repository.
        /// </summary>
        private Hashtable codeSnippets;
        /// <summary>
        /// Solution that owns the document; the Solution setter keeps the notifier registration on
        /// it in step with this field.
        /// </summary>
        private IRoslynSolution roslynSolution;

        #endregion

        #region Constructors and Destructores

        /// <summary>
        /// Loads the icon strip from RoslynParser's resources and turns its white pixels into the
        /// editor's transparent color.
        /// </summary>
        public RoslynRepository(IRoslynSolution roslynSolution, bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            // Assigning through the property rather than the field registers this repository as a
            // notifier of the solution.
            Solution = roslynSolution;
            codeSnippets = new Hashtable();
            internalImages = new ImageList();
            // The size is set before ImageStream is assigned, so the loaded strip is read at 15 by
            // 15 pixels.
            internalImages.ImageSize = new Size(15, 15);
            try
            {
                // The manager is keyed on RoslynParser, so the lookup reads that class's resource
                // set rather than this class's.
                ResourceManager resources = new ResourceManager(typeof(RoslynParser));
                internalImages.ImageStream = (ImageListStreamer)resources.GetObject("RoslynImages.ImageStream");
                ImageAttributes attributes = new ImageAttributes();
                ColorMap map = new ColorMap();
                // Opaque white is the color mapped to SyntaxConsts.DefaultTransparentColor by the
                // remap table below.
                map.OldColor = Color.FromArgb(255, 255, 255, 255);
                map.NewColor = SyntaxConsts.DefaultTransparentColor;
                ColorMap[] maps = new ColorMap[] { map };
                attributes.SetRemapTable(maps, ColorAdjustType.Bitmap);
                for (int i = 0; i < internalImages.Images.Count; i++)
                {
                    // Images[i] hands out a copy and setting it copies b into the list, so both
                    // bitmaps are disposed here.
                    using (Image image = internalImages.Images[i])
                    using (Bitmap b = new Bitmap(image))
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        // Drawing the bitmap onto itself through the remap attributes rewrites its
                        // white pixels in place before it is stored back into the list.
                        g.DrawImage(b, new Rectangle(0, 0, b.Width, b.Height), 0, 0, b.Width, b.Height, GraphicsUnit.Pixel, attributes);
                        internalImages.Images[i] = b;
                    }
                }
                attributes.Dispose();
            }
            catch
            {
            }
            // Set outside the try block, so it applies even when the resource is missing and the
            // empty catch has swallowed the failure.
            internalImages.TransparentColor = SyntaxConsts.DefaultTransparentColor;
        }

        /// <summary>
        /// Dispose(false) does nothing, because all the cleanup in Dispose(bool) is guarded by the
        /// disposing flag.
        /// </summary>
        ~RoslynRepository()
        {
            Dispose(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Write-only. The setter drops the old solution's notifier registration before storing the
        /// new one, and null only unregisters, which is how Dispose detaches.
        /// </summary>
        protected IRoslynSolution Solution
        {
            set
            {
                if (roslynSolution != null)
                    roslynSolution.RemoveNotifier(this);
                roslynSolution = value;
                if (roslynSolution != null)
                    roslynSolution.AddNotifier(this);
            }
        }

        public ImageList Images
        {
            get { return internalImages; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the cached provider when there is one. Otherwise it builds a member-based or
        /// plain provider, depending on HasSnippetMembers, and fills it from resources. For
        /// language "cs" the text is read from the resource string "CodeSnippets.cs".
        /// </summary>
        public override VelneNo.Syntax.CodeCompletion.ICodeSnippetsProvider GetCodeSnippets(string language)
        {
            object x = codeSnippets[language];
            if (x != null) return (VelneNo.Syntax.CodeCompletion.ICodeSnippetsProvider)x;
            VelneNo.Syntax.CodeCompletion.ICodeSnippetsProvider provider;
            if (HasSnippetMembers(language))
                provider = new VelneNo.Syntax.CodeCompletion.CodeSnippetMembers();
            else
                provider = new VelneNo.Syntax.CodeCompletion.CodeSnippets();
            provider.Images = internalImages;
            ResourceManager resources = new ResourceManager(typeof(RoslynParser));
            // The "vb" snippets come from an embedded XML file instead of the resource set.
            if (language == "vb")
                GetResourceTextFile(provider, "VB.xml");
            else
            {
                x = resources.GetObject("CodeSnippets." + language);
                // A missing resource leaves the provider empty, but it is still cached and
                // returned.
                if (x != null)
                    provider.LoadStream(new StringReader((string)x));
                codeSnippets[language] = provider;
            }
            return provider;
        }

        /// <summary>
        /// Builds the manifest resource name from a fixed namespace prefix plus filename. A null
        /// stream leaves the provider unfilled, and the stream is disposed once LoadStream returns.
        /// </summary>
        private void GetResourceTextFile(VelneNo.Syntax.CodeCompletion.ICodeSnippetsProvider provider, string filename)
        {
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("VelneNo.Syntax.Parsers.Roslyn.RoslynParsers.Classes." + filename))
            {
                if (stream != null)
                    provider.LoadStream(new StreamReader(stream));
            }
        }

        /// <summary>
        /// Replaces the whole current line with the selected member's template: the start goes to
        /// column 0, the end goes to int.MaxValue on the same line, and the inserted text is
        /// formatted.
        /// </summary>
        protected virtual void CompleteBaseMember(object sender, ClosingEventArgs e)
        {
            if (e.Provider != null)
            {
                int idx = e.Provider.SelIndex;
                // Guards against no selection (-1) or an index past the provider's item count.
                if (idx >= 0 && idx < e.Provider.Count)
                {
                    IListMember m = e.Provider[idx] as IListMember;
                    e.Text = m.GetTemplate(false);
                    e.StartPosition = new Point(0, e.StartPosition.Y);
                    e.EndPosition = new Point(int.MaxValue, e.StartPosition.Y);
                    e.UseFormat = true;
                }
            }
        }

        protected virtual bool IsValidCodeCompletionPosition(SourceText text, TextSpan span, int position)
        {
            if (span.Start > position || position > span.End)
                return false;
            int l = GetPositionFromPos(text, position).Y;
            return GetPositionFromPos(text, span.Start).Y == l && GetPositionFromPos(text, span.End).Y == l;
        }

        /// <summary>
        /// Chooses between CodeSnippetMembers and CodeSnippets in GetCodeSnippets; the base answer
        /// picks the plain CodeSnippets provider.
        /// </summary>
        protected virtual bool HasSnippetMembers(string language)
        {
            return false;
        }

        /// <summary>
        /// Base completion hook returns null, so CodeCompletion leaves e.Provider unset. Overrides
        /// may move position and endPos and set name and isDelegate, which CodeCompletion uses to
        /// place the completion range.
        /// </summary>
        protected virtual IListMembers FillMembers(CodeCompletionType completionType, ref int position, ref int endPos, ref string name, ref bool isDelegate)
        {
            return null;
        }

        /// <summary>
        /// Parameter-info hook; like FillMembers it may adjust both offsets through ref, and null
        /// means no tooltip.
        /// </summary>
        protected virtual IListMembers ParameterInfo(ref int position, ref int endPos)
        {
            return null;
        }

        /// <summary>
        /// Quick-info hook taking an absolute offset; null here means CodeCompletion shows nothing.
        /// </summary>
        protected virtual IQuickInfo QuickInfo(int position)
        {
            return null;
        }

        /// <summary>
        /// Generic-parameter hook with the same ref offset contract as ParameterInfo.
        /// </summary>
        protected virtual IListMembers GenericParameterInfo(ref int position, ref int endPos)
        {
            return null;
        }

        /// <summary>
        /// Managed cleanup runs only when disposing. Nulling internalImages makes a second call
        /// skip the image dispose, and clearing Solution removes the notifier registration.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (internalImages != null)
                {
                    internalImages.Dispose();
                    internalImages = null;
                }
                Solution = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }

        public int GetPosFromPosition(SourceText text, Point position)
        {
            if (text != null && position.Y >= 0 && position.Y < text.Lines.Count)
            {
                int p = text.Lines.GetPosition(new LinePosition(position.Y, position.X));
                if (p >= 0 && p <= text.Length)
                    return p;
            }
            return -1;
        }

        /// <summary>
        /// Inverse of GetPosFromPosition: offset to Point(column, line), with no range check of its
        /// own.
        /// </summary>
        public Point GetPositionFromPos(SourceText text, int pos)
        {
            LinePosition p = text.Lines.GetLinePosition(pos);
            return new Point(p.Character, p.Line);
        }

        /// <summary>
        /// Default name span is empty at offset 0 for every node.
        /// </summary>
        public virtual TextSpan GetNodeNameSpan(SyntaxNode node)
        {
            return new TextSpan(0, 0);
        }

        protected virtual bool IsBlockSyntax(SyntaxNode node)
        {
            return false;
        }

        protected virtual bool IsBlockNode(SyntaxNode node)
        {
            return false;
        }

        protected virtual bool IsCloseToken(SyntaxToken token, int pos)
        {
            return false;
        }
        
        /// <summary>
        /// Returns the line/column range of the nearest enclosing block node, as chosen by
        /// GetBlockNode. Only the already-computed text and tree are used (TryGet), so it returns
        /// null when the document has not produced them yet.
        /// </summary>
        public virtual IRange GetRangeAt(Point position)
        {
            Document document = Document;
            if (document == null) return null;
            SourceText text;
            if (!document.TryGetText(out text)) return null;
            SyntaxTree tree;
            if (!document.TryGetSyntaxTree(out tree)) return null;
            SyntaxNode root = tree.GetRoot();
            // Looks one character to the left, clamped at column 0, so a caret just after a
            // closing token still falls inside that block.
            int pos = GetPosFromPosition(text, new Point(Math.Max(position.X - 1, 0), position.Y));
            // Offsets at or past the end of the root span have no node.
            if (pos < 0 || root.Span.End <= pos) return null;
            TextSpan span = new TextSpan(pos, 0);
            SyntaxNode node = root.FindNode(span, false, false);
            if (node != null)
                node = GetBlockNode(node);
            // Only blocks that start at or before the looked-up offset are reported.
            if (node != null && node.SpanStart <= span.Start)
            {
                Point start = GetPositionFromPos(text, node.Span.Start);
                Point end = GetPositionFromPos(text, node.Span.End);
                return new Range(start, end);
            }
            return null;
        }

        /// <summary>
        /// Column 0 stays 0 after the left-shift clamp in GetNodeAt(Point), so this returns the
        /// node at the start of the line.
        /// </summary>
        public virtual SyntaxNode GetNodeAt(int line)
        {
            return GetNodeAt(new Point(0, line));
        }

        /// <summary>
        /// Returns the node covering the character to the left of the position. The node is
        /// rejected when its start line lies after the requested line, and null is returned when
        /// the text or tree is not yet available.
        /// </summary>
        public virtual SyntaxNode GetNodeAt(Point position)
        {
            Document document = Document;
            if (document == null) return null;
            SourceText text;
            if (!document.TryGetText(out text)) return null;
            SyntaxTree tree;
            if (!document.TryGetSyntaxTree(out tree)) return null;
            SyntaxNode root = tree.GetRoot();
            int pos = GetPosFromPosition(text, new Point(Math.Max(position.X - 1, 0), position.Y));
            if (pos < 0 || root.Span.End <= pos) return null;
            TextSpan span = new TextSpan(pos, 0);
            SyntaxNode node = root.FindNode(span, false, false);
            Point start = GetPositionFromPos(text, node.SpanStart);
            return (start.Y <= position.Y) ? node : null;
        }

        /// <summary>
        /// Default auto-complete hook reports no change and outputs an empty string.
        /// </summary>
        public virtual bool ProcessAutoComplete(string text, Point position, out string code)
        {
            code = String.Empty;
            return false;
        }

        /// <summary>
        /// Default snippet-body hook, with the same no-change result as ProcessAutoComplete.
        /// </summary>
        public virtual bool ProcessSnippetBody(string text, Point position, out string code)
        {
            code = String.Empty;
            return false;
        }

        protected virtual bool IsSyntaxBlockNode(SyntaxNode node)
        {
            return false;
        }

        /// <summary>
        /// Walks from node up through its parents and returns the first one for which
        /// IsSyntaxBlockNode is true. The base IsSyntaxBlockNode is always false, so without an
        /// override this returns null.
        /// </summary>
        protected virtual SyntaxNode GetBlockNode(SyntaxNode node)
        {
            while (node != null)
            {
                if (IsSyntaxBlockNode(node))
                    return node;
                node = node.Parent;
            }
            return null;
        }
        
        /// <summary>
        /// Default: nothing is collapsible, and the outputs are the node's span with "..." as the
        /// outline text.
        /// </summary>
        public virtual bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements)
        {
            span = node.Span;
            outlineText = "...";
            return false;
        }

        /// <summary>
        /// The solution receives the previous document, which is null on first use, and returns its
        /// replacement. That replacement becomes the current document for every later query.
        /// </summary>
        public virtual Microsoft.CodeAnalysis.Document AddDocument(string fileName, string text)
        {
            document = roslynSolution.ReplaceDocument(document, fileName, text);
            return document;
        }

        /// <summary>
        /// Fills e for the requested completion type. Each branch turns the caret into an offset
        /// and calls the matching hook. The hook may move the start offset and set an end offset,
        /// and those are turned back into Points for e.
        /// </summary>
        public virtual void CodeCompletion(Point position, CodeCompletionArgs e)
        {
            if (e.CompletionType == CodeCompletionType.None)
                return;
            if (document == null)
                return;
            // Blocks on the asynchronous text load; the caller waits until the text is available.
            SourceText text = document.GetTextAsync().Result;
            if (text == null) return;
            int pos = -1, endPos = -1;
            string followSymbol = String.Empty;
            switch (e.CompletionType)
            {
                case CodeCompletionType.Dynamic:
                case CodeCompletionType.Class:
                case CodeCompletionType.Snippets:
                    pos = GetPosFromPosition(text, position);
                    bool isDelegate = false;
                    if (pos >= 0)
                    {
                        e.Provider = FillMembers(e.CompletionType, ref pos, ref endPos, ref followSymbol, ref isDelegate);
                        // The tooltip flag follows the hook's isDelegate output, while the other
                        // completion kinds always request a tooltip.
                        e.ToolTip = isDelegate;
                    }
                    break;
                case CodeCompletionType.Parameter:
                    pos = GetPosFromPosition(text, position);
                    if (pos >= 0)
                    {
                        e.Provider = ParameterInfo(ref pos, ref endPos);
                        e.ToolTip = true;
                    }
                    break;
                case CodeCompletionType.QuickInfo:
                    pos = GetPosFromPosition(text, position);
                    if (pos >= 0)
                    {
                        e.Provider = QuickInfo(pos);
                        e.ToolTip = true;
                    }
                    break;
                case CodeCompletionType.GenericParameter:
                    pos = GetPosFromPosition(text, position);
                    if (pos >= 0)
                    {
                        e.Provider = GenericParameterInfo(ref pos, ref endPos);
                        e.ToolTip = true;
                    }
                    break;
            }
            if (e.Provider != null)
            {
                Point start = GetPositionFromPos(text, pos);
                // An endPos left at -1 becomes the marker (-1, -1), which the default branch below
                // replaces with a computed end.
                Point end = endPos >= 0 ? GetPositionFromPos(text, endPos) : new Point(-1, -1);
                switch (e.CompletionType)
                {
                    case CodeCompletionType.Parameter:
                        e.StartPosition = start;
                        e.EndPosition = end;
                        break;
                    case CodeCompletionType.Snippets:
                        e.StartPosition = start;
                        e.EndPosition = end;
                        break;
                    default:
                        e.StartPosition = start;
                        // With caret (10,3), start (6,3), follow symbol "Cons" and no end set: if
                        // start equals the caret, the end is start plus 4 only when an item is
                        // selected, otherwise start itself; here start differs, so the end is
                        // (10,3).
                        if (start.Equals(position))
                            e.EndPosition = end.Y >= 0 ? end : new Point(start.X + (e.SelIndex >= 0 ? followSymbol.Length : 0), start.Y);
                        else
                            e.EndPosition = end.Y >= 0 ? end : new Point(start.X + followSymbol.Length, start.Y);
                        // Keeps the range from ending before the caret on its line: with follow
                        // symbol "Co" the end (8,3) lies left of caret (10,3) and is moved to the
                        // caret.
                        if (e.EndPosition.Y == position.Y && e.EndPosition.X < position.X)
                        {
                            e.EndPosition = position;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Non-blocking: succeeds only when both the semantic model and the syntax tree are already
        /// computed.
        /// </summary>
        public virtual bool TryGetModel(out SemanticModel model, out SyntaxTree tree)
        {
            bool ok = false;
            model = null;
            tree = null;
            if (Document != null)
                ok = Document.TryGetSemanticModel(out model) && Document.TryGetSyntaxTree(out tree);
            return ok;
        }

        /// <summary>
        /// Blocking counterpart of TryGetModel: waits for the model and tree to be computed and
        /// reports whether both were obtained.
        /// </summary>
        public virtual bool GetModel(out SemanticModel model, out SyntaxTree tree)
        {
            model = null;
            tree = null;
            if (Document != null)
            {
                model = Document.GetSemanticModelAsync().Result;
                tree = Document.GetSyntaxTreeAsync().Result;
            }
            return (model != null && tree != null);
        }

        /// <summary>
        /// Widens span to the parent of the nearest node that IsBlockNode accepts. When no node
        /// qualifies, the walk stops at the root, whose span is then used.
        /// </summary>
        private TextSpan GetBlockNodeSpan(SyntaxNode root, TextSpan span)
        {
            TextSpan textSpan = span;
            SyntaxNode node = root.FindNode(textSpan, false, false);
            while (node != null && node.Parent != null)
            {
                if (IsBlockNode(node))
                {
                    node = node.Parent;
                    break;
                }
                else
                    node = node.Parent;
            }
            textSpan = node.Span;
            return textSpan;
        }

        /// <summary>
        /// Formats the text between start and end and records each edit in operations as a TextUndo
        /// in the original document's line/column coordinates. end is moved to where the old end
        /// lands after formatting, and true is returned.
        /// </summary>
        public virtual bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            if (document != null)
            {
                SyntaxTree tree = document.GetSyntaxTreeAsync().Result;
                SourceText text = document.GetTextAsync().Result;
                if (tree != null && text != null)
                {
                    SyntaxNode root = tree.GetRootAsync().Result;
                    // The start is taken one character earlier, clamped to 0, so the token
                    // touching the start position is included in the range.
                    int st = Math.Max(GetPosFromPosition(text, start) - 1, 0);
                    // Despite its name, len holds the absolute end offset, and the span length is
                    // computed from it on the next lines.
                    int len = GetPosFromPosition(text, end);
                    if (st < 0 || len < 0 || st > len) return false;
                    // With extended set, the range grows to the enclosing block as found by
                    // GetBlockNodeSpan.
                    TextSpan textSpan = extended ? GetBlockNodeSpan(root, new TextSpan(st, len - st)) : new TextSpan(st, len - st);
                    OptionSet options = document.Project.Solution.Workspace.Options;
                    // Workspace options are copied with tab use and tab size taken from the editor
                    // settings for this tree's language.
                    options = options.WithChangedOption(FormattingOptions.UseTabs, root.Language, !useSpaces);
                    options = options.WithChangedOption(FormattingOptions.TabSize, root.Language, spacesInTab);
                    SyntaxNode formattedRoot = Formatter.Format(root, textSpan, document.Project.Solution.Workspace, options);
                    Document formattedDocument = document.WithSyntaxRoot(formattedRoot);
                    // Changes are the difference between the formatted and the original document,
                    // with spans in the original text's offsets.
                    IEnumerable<Microsoft.CodeAnalysis.Text.TextChange> changes = formattedDocument.GetTextChangesAsync(document).Result;
                    FileLinePositionSpan lineSpan;
                    int end_pos = len;
                    foreach (var change in changes)
                    {
                        lineSpan = tree.GetLineSpan(change.Span);
                        operations.Add(new TextUndo(new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                            change.NewText));
                        // Every change starting at or before the original end shifts it by its
                        // length delta. With the end at 50, replacing 4 characters at 20 with 1
                        // leaves the end at 47.
                        if (end_pos >= change.Span.Start)
                            len = len - change.Span.Length + change.NewText.Length;
                    }
                    tree = formattedDocument.GetSyntaxTreeAsync().Result;
                    if (tree != null)
                    {
                        // The shifted end offset is read in the formatted tree, so end reports the
                        // new location.
                        lineSpan = tree.GetLineSpan(new TextSpan(len, 0));
                        end = new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Capitalization hooks do nothing here.
        /// </summary>
        public virtual void SmartCapitalize(Point pos, ITextUndoList operations)
        {
        }

        public virtual void SmartCapitalize(Point start, Point end, ITextUndoList operations)
        {
        }

        /// <summary>
        /// Formats from the start of the syntax node holding the token before the caret up to the
        /// caret. The edits are recorded in operations, and position moves to where the caret lands
        /// in the formatted text.
        /// </summary>
        public virtual bool SmartFormat(ref Point position, bool useSpaces, int spacesInTab, ITextUndoList operations)
        {
            if (document != null)
            {
                SyntaxTree tree = document.GetSyntaxTreeAsync().Result;
                SourceText text = document.GetTextAsync().Result;
                if (tree != null && text != null)
                {
                    SyntaxNode root = tree.GetRootAsync().Result;
                    // The caret and the character left of it give the end and the probe offsets of
                    // the range.
                    int start = GetPosFromPosition(text, new Point(Math.Max(position.X - 1, 0), position.Y));
                    int end = GetPosFromPosition(text, position);
                    if (start < 0 || end < 0) return false;
                    if (start >= 0)
                    {
                        SyntaxToken token = root.FindToken(start);
                        if (token.Parent != null)
                        {
                            SyntaxNode node = token.Parent;
                            // When the token's parent is a block, its parent is formatted instead
                            // so the block's header line is included.
                            if (IsBlockSyntax(node) && node.Parent != null)
                                node = node.Parent;
                            // FullSpan starts at the node's leading trivia, so the indentation
                            // before the node is reformatted too.
                            TextSpan textSpan = new TextSpan(node.FullSpan.Start, end - node.FullSpan.Start);
                            OptionSet options = document.Project.Solution.Workspace.Options;
                            options = options.WithChangedOption(FormattingOptions.UseTabs, root.Language, !useSpaces);
                            options = options.WithChangedOption(FormattingOptions.TabSize, root.Language, spacesInTab);
                            // Unlike the range overload, this one also sets the indentation size
                            // to the tab width.
                            options = options.WithChangedOption(FormattingOptions.IndentationSize, root.Language, spacesInTab);
                            SyntaxNode formattedRoot = Formatter.Format(root, textSpan, document.Project.Solution.Workspace, options);
                            Document formattedDocument = document.WithSyntaxRoot(formattedRoot);
                            IEnumerable<Microsoft.CodeAnalysis.Text.TextChange> changes = formattedDocument.GetTextChangesAsync(document).Result;
                            // start now holds the original caret offset, which is the fixed
                            // reference for the shifts below while end moves.
                            start = end;
                            FileLinePositionSpan lineSpan;
                            foreach (var change in changes)
                            {
                                lineSpan = tree.GetLineSpan(change.Span);
                                operations.Add(new TextUndo(new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                                    new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                                    change.NewText));
                                if (start >= change.Span.Start)
                                    end = end - change.Span.Length + change.NewText.Length;
                            }
                            tree = formattedDocument.GetSyntaxTreeAsync().Result;
                            if (tree != null)
                            {
                                lineSpan = tree.GetLineSpan(new TextSpan(end, 0));
                                position = new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// index is a zero-based line number. Returns the whitespace for that line: the indentation
        /// of the enclosing block's first line, plus one level when autoIndent is set and the line
        /// does not start with a close token. Returns an empty string when no block encloses the
        /// line.
        /// </summary>
        public virtual string GetSmartIndent(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            if (document != null)
            {
                SyntaxTree tree = document.GetSyntaxTreeAsync().Result;
                SourceText text = document.GetTextAsync().Result;
                if (tree != null && text != null)
                {
                    SyntaxNode root = tree.GetRoot();
                    int start = GetPosFromPosition(text, new Point(0, index));
                    if (start >= 0)
                    {
                        // Looks at the token just before the line start, so the previous line's
                        // code decides the enclosing block.
                        SyntaxToken token = root.FindToken(start > 0 ? (start - 1) : start);
                        if (token.Parent != null)
                        {
                            SyntaxNode node = token.Parent;
                            for (; node != null; node = node.Parent)
                            {
                                // Stops at the first block node that strictly contains the line
                                // start; if the walk runs past the root, node ends up null.
                                if (IsBlockNode(node) && node.Span.Start <= start && node.Span.End > start)
                                    break;
                            }
                            if (node != null && node.Span.Start <= start && node.Span.End > start)
                            {
                                string space = string.Empty;
                                Point pos = GetPositionFromPos(text, node.SpanStart);
                                // Collects the whitespace trivia on the block's first line only:
                                // trivia on earlier lines is skipped, a comment or other
                                // non-whitespace trivia stops collection, and a line break ends it
                                // once some indentation has been gathered.
                                foreach (var syntaxTrivia in node.GetLeadingTrivia())
                                {
                                    Point t = GetPositionFromPos(text, syntaxTrivia.SpanStart);
                                    if (t.Y < pos.Y)
                                        continue;
                                    string s = syntaxTrivia.ToFullString();
                                    if (!string.IsNullOrWhiteSpace(s))
                                        break;
                                    if (s == "\r\n" && space != string.Empty)
                                        break;
                                    if (s != "\r\n" && s.Trim() == string.Empty)
                                        space += s;
                                }

                                if (autoIndent)
                                {
                                    token = root.FindToken(start);
                                    // A close token at the line start keeps the block's own
                                    // indent, so a closing brace lines up with its opening line.
                                    if (IsCloseToken(token, start))
                                        return space;
                                    // Otherwise one level is added in front: spacesInTab spaces,
                                    // or a tab. A block at 4 spaces with spacesInTab 4 gives 8
                                    // spaces.
                                    if (useSpaces)
                                        return new string(' ', spacesInTab) + space;
                                    return "\t" + space;
                                }
                                return space;
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Blocks for the semantic model, finds the innermost node at position, and looks up its
        /// declaration. The text argument is only checked against null.
        /// </summary>
        public virtual SyntaxNode FindDeclaration(string text, Point position)
        {
            SemanticModel model;
            SyntaxTree tree;
            if (!GetModel(out model, out tree)) return null;
            SourceText sourceText = tree.GetText();
            if (text == null) return null;
            SyntaxNode root = tree.GetRoot();
            int pos = GetPosFromPosition(sourceText, position);
            if (pos < 0 || pos > root.Span.End) return null;
            TextSpan span = new TextSpan(pos, 0);
            SyntaxNode node = root.FindNode(span, false, false);
            // The found node must cover the offset exactly; otherwise there is no declaration to
            // look up.
            if (node.Span.Start > span.Start || node.Span.End < span.End) return null;
            return (node != null) ? FindDeclaration(node, model) : null;
        }

        protected virtual bool IsDeclarationNode(ref SyntaxNode node)
        {
            return false;
        }

        /// <summary>
        /// A subclass may report node itself as a declaration, or swap it through ref. Otherwise
        /// the bound symbol's first declaring reference is resolved to its node, which may lie in
        /// another tree of the compilation. Exceptions from the semantic model yield null.
        /// </summary>
        public virtual SyntaxNode FindDeclaration(SyntaxNode node, SemanticModel model)
        {
            if (node != null && model != null)
            {
                if (IsDeclarationNode(ref node)) return node;

                try
                {
                    SymbolInfo symbol = model.GetSymbolInfo(node);
                    if (symbol.Symbol != null)
                    {
                        if (symbol.Symbol.DeclaringSyntaxReferences.Length > 0)
                        {
                            SyntaxReference syntaxReference = symbol.Symbol.DeclaringSyntaxReferences[0];
                            SyntaxNode root = syntaxReference.SyntaxTree.GetRoot();
                            SyntaxNode result = root.FindNode(syntaxReference.Span);
                            return result;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Seeds the list with node, then walks the whole tree for matching references. The count
        /// returned includes anything already in the list before the call.
        /// </summary>
        public virtual int FindReferences(SyntaxNode node, IList<SyntaxNode> references)
        {
            SemanticModel model;
            SyntaxTree tree;
            if (!GetModel(out model, out tree)) return 0;
            SourceText sourceText = tree.GetText();
            if (sourceText == null) return 0;
            SyntaxNode root = tree.GetRoot();
            references.Add(node);
            FindReferences(node, references, root, model);
            return references.Count;
        }

        /// <summary>
        /// Uses the node's full text with surrounding whitespace trimmed, so for a node with
        /// children the name is all of its source text.
        /// </summary>
        protected virtual string GetNodeName(SyntaxNode node)
        {
            return node.GetText(null).ToString().Trim();
        }

        /// <summary>
        /// Recursively visits root and every descendant through ChildNodes. A node whose text
        /// matches under the base CaseSensitive setting is added when its declaration is node or a
        /// child of node. The Contains check prevents duplicates, including the seed node.
        /// </summary>
        public virtual void FindReferences(SyntaxNode node, IList<SyntaxNode> references, SyntaxNode root, SemanticModel model)
        {
            string name = GetNodeName(node);
            string sourceName = GetNodeName(root);
            if (string.Compare(sourceName, name, !CaseSensitive) == 0)
            {
                object m = FindDeclaration(root, model);
                if (m != null && (m == node || (m is SyntaxNode && ((SyntaxNode)m).Parent == node)) && !references.Contains(root))
                    references.Add(root);
            }

            foreach (SyntaxNode n in root.ChildNodes())
            {
                FindReferences(node, references, n, model);
            }
        }

        /// <summary>
        /// GetRangeAt, GetNodeAt, TryGetModel and GetModel read this virtual property, while most
        /// other members read the field directly, so an override reaches only the former.
        /// </summary>
        public virtual Microsoft.CodeAnalysis.Document Document
        {
            get { return document; }
        }

        /// <summary>
        /// Default: no line is a content divider.
        /// </summary>
        public virtual bool IsContentDivider(int index)
        {
            return false;
        }

        protected virtual bool IsContentDivider(SyntaxNode node)
        {
            return false;
        }

        #endregion

        #region Notifiers and Handlers

        /// <summary>
        /// When the solution signals, the current text is re-added under the same name, so the
        /// document is rebuilt from the solution's current state; this blocks on the text load.
        /// </summary>
        public void Notification(object sender, System.EventArgs e)
        {
            if (sender is IRoslynSolution && document != null)
            {
                AddDocument(document.Name, document.GetTextAsync().Result.ToString());
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Non-blocking: null until the document's semantic model has been computed.
        /// </summary>
        public virtual SemanticModel Model
        {
            get
            {
                SemanticModel m;
                return document != null && document.TryGetSemanticModel(out m) ? m : null;
            }
        }

        /// <summary>
        /// Non-blocking, like Model: null until the syntax tree has been computed.
        /// </summary>
        public virtual SyntaxTree Tree
        {
            get
            {
                SyntaxTree t;
                return document != null && document.TryGetSyntaxTree(out t) ? t : null;
            }
        }

        /// <summary>
        /// Non-blocking: null until the source text is loaded.
        /// </summary>
        public virtual SourceText Text
        {
            get
            {
                SourceText t;
                return document != null && document.TryGetText(out t) ? t : null;
            }
        }

        #endregion

        #region GetDiagnostics

        /// <summary>
        /// Empty when no semantic model is computed yet, so this never forces analysis.
        /// </summary>
        public IEnumerable<Microsoft.CodeAnalysis.Diagnostic> GetDiagnostics()
        {
            return Model != null ? Model.GetDiagnostics() : ImmutableArray<Microsoft.CodeAnalysis.Diagnostic>.Empty;
        }

        #endregion
    }

    #endregion
}
