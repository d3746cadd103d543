/*
 * Hosts several C# code editors in tabs over one shared Roslyn solution and links them for
 * cross-file search, bookmarks, go-to-declaration and reference highlighting. On load, the
 * search-manager handlers are attached, then three documents from a Docs folder are added to the
 * solution and each gets its own tab, editor and parser. The editors Hashtable maps each TabPage
 * to its editor. Several handlers find the editor for a file name by walking its Values, then read
 * the page at the same index from Keys. Find Reference fills the shared references list, and
 * DoCustomDraw later outlines each entry in whichever editor shows its file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VelneNo.Editor;
using VelneNo.Editor.TextSource;
using VelneNo.Syntax.Parsers.Roslyn;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;
using VelneNo.Syntax;
using System.IO;
using System.Drawing;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis;
using System.Collections;
using MultiDocs.Properties;

namespace MultiDocs {
    public partial class Form1: Form {
        /// <summary>
        /// Key is the TabPage, value its editor; lookups by file name pair Values[i] with Keys[i],
        /// relying on Hashtable enumerating both in the same order.
        /// </summary>
        Hashtable editors = new Hashtable();
        /// <summary>
        /// Tried first; OpenProject falls back to two other folders when this one does not exist.
        /// </summary>
        string dir = System.Windows.Forms.Application.StartupPath + "\\..\\Docs\\";
        KeyEvent findEvent = null;
        IList<string> projectFiles = new List<string>();
        /// <summary>
        /// All documents are added to this one solution before any editor is opened.
        /// </summary>
        CsSolution sol = CsSolution.DefaultSolution;
        /// <summary>
        /// Filled by FindReferences and read on every repaint by DoCustomDraw; clearing it removes
        /// the outlines after the next invalidate.
        /// </summary>
        IList<SyntaxNode> references = new List<SyntaxNode>();

        public Form1() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns only the name part, e.g. "Docs\main.txt" gives "main.txt"; an empty string is
        /// returned as is, since FileInfo rejects an empty path.
        /// </summary>
        string ExtractFileName(string fileName) {
            if(fileName != String.Empty) {
                FileInfo fileInfo = new FileInfo(fileName);
                return fileInfo.Name;
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns null when no tab is selected, so callers must check before use.
        /// </summary>
        ISyntaxEdit GetActiveSyntaxEdit() {
            if(tcEditors.SelectedTab == null)
                return null;
            return (SyntaxEdit)editors[tcEditors.SelectedTab];
        }

        /// <summary>
        /// Points the shared search manager at the active editor and that editor's own search
        /// options.
        /// </summary>
        void UpdateSearch() {
            ISyntaxEdit edit = GetActiveSyntaxEdit();
            if(edit != null) {
                ISearch search = edit;
                SearchManager.SharedSearch.Init(ref search, edit.SearchOptions);
            }
        }

        /// <summary>
        /// Answers the search manager's request for a file: selects that file's tab, re-inits
        /// search on it and returns its editor; e.Search stays unset if no editor shows the file.
        /// Go-to-declaration also calls it to switch tabs.
        /// </summary>
        void DoGetSearch(object sender, GetSearchEventArgs e) {  
            ArrayList edits = new ArrayList(editors.Values);
            for(int i = 0; i < edits.Count; i++) {
                ISyntaxEdit edit = (ISyntaxEdit)edits[i];
                if(edit.Source.FileName == e.FileName) {
                    ArrayList pages = new ArrayList(editors.Keys);
                    TabPage page = (TabPage)pages[i];
                    tcEditors.SelectedTab = page;
                    UpdateSearch();
                    e.Search = edit;
                    break;
                }
            }
        }

        /// <summary>
        /// Marks every editor for global search and lists all their file names so one search spans
        /// all open documents, starting from the active one.
        /// </summary>
        void DoInitSearch(object sender, InitSearchEventArgs e) {
            e.Search = GetActiveSyntaxEdit();
            ArrayList edits = new ArrayList(editors.Values);
            for(int i = 0; i < edits.Count; i++) {
                ISyntaxEdit edit = (ISyntaxEdit)edits[i];
                edit.SearchGlobal = true;
                e.SearchList.Add(edit.Source.FileName);
            }
        }

        /// <summary>
        /// Called when a shared bookmark is activated; shows the tab holding the bookmark's file
        /// and hands back its text source.
        /// </summary>
        void DoActivate(object sender, ActivateEventArgs e) {
            ArrayList edits = new ArrayList(editors.Values);
            for(int i = 0; i < edits.Count; i++) {
                ISyntaxEdit edit = (ISyntaxEdit)edits[i];
                if(edit.Source.FileName == e.FileName) {
                    ArrayList pages = new ArrayList(editors.Keys);
                    TabPage page = (TabPage)pages[i];
                    tcEditors.SelectedTab = page;
                    e.Source = edit.Source;
                    break;
                }
            }
        }

        /// <summary>
        /// Bound to Ctrl+F in each editor.
        /// </summary>
        public void DoFind() {
            ISyntaxEdit edit = GetActiveSyntaxEdit();
            if(edit != null)
                edit.DisplayModalSearchDialog();
        }

        /// <summary>
        /// Adds the file's text to the shared solution under its full path; editors are later
        /// matched to syntax trees by comparing that path string with each editor's file name.
        /// </summary>
        void AddFileToSolution(string fileName) {
            IStringList lines = new StringList();
            lines.LoadFile(fileName);
            sol.AddDocument(fileName, lines.Text);
        }

        /// <summary>
        /// Each fallback folder is tried only when the previous one is missing; files go into the
        /// solution before editors open, and main.txt is opened last so its tab ends up selected.
        /// </summary>
        void OpenProject() {
            if(!new DirectoryInfo(dir).Exists) {
                dir = System.Windows.Forms.Application.StartupPath + "\\..\\..\\Docs\\";
            }
            if(!new DirectoryInfo(dir).Exists) {
                dir = System.Windows.Forms.Application.StartupPath + "\\Docs\\";
            }
            AddFileToSolution(dir + "child1.txt");
            AddFileToSolution(dir + "child2.txt");
            AddFileToSolution(dir + "main.txt");
            NewFile(dir + "child1.txt", false);
            NewFile(dir + "child2.txt", false);
            NewFile(dir + "main.txt", true);
        }

        /// <summary>
        /// Creates a tab and an editor with its own CsParser as lexer, then wires shared bookmarks,
        /// search, Ctrl+F and the context menu; the file is loaded only if it exists.
        /// </summary>
        void NewFile(string fileName, bool addSolution) {
            CsParser cs = new CsParser();
            TabPage page = new TabPage(ExtractFileName(fileName));
            tcEditors.TabPages.Add(page);
            ISyntaxEdit edit = new SyntaxEdit();
            TextSource src = new TextSource();
            editors.Add(page, edit);
            edit.Source = src;
            edit.Dock = DockStyle.Fill;
            edit.Bounds = new System.Drawing.Rectangle(0, 0, page.ClientRectangle.Width, page.ClientRectangle.Height);
            page.Controls.Add((System.Windows.Forms.Control)edit);
            edit.Source.Lexer = cs;
            // Shared bookmarks let activating any bookmark switch between documents through
            // DoActivate.
            edit.Source.BookMarks.Shared = true;
            BookMarkManager.Register(src);
            BookMarkManager.SharedBookMarks.Activate += DoActivate;
            edit.SearchDialog = new VelneNo.Editor.Dialogs.SearchModalDialog();
            UpdateSearch();
            findEvent = new KeyEvent(DoFind);
            // Removing the binding first keeps Add from meeting an existing Ctrl+F entry.
            edit.KeyList.Remove(Keys.F | Keys.Control);
            edit.KeyList.Add(Keys.F | Keys.Control, findEvent);
            FileInfo fi = new FileInfo(fileName);
            if(fi.Exists) {
                // Parser and source file names are both set to the full path, which DoGetSearch,
                // DoActivate and DoCustomDraw compare against.
                cs.FileName = fileName;
                edit.LoadFile(fileName);
                edit.Source.FileName = fileName;
            }
            Random ran = new Random();
            // Places a bookmark on a randomly chosen line: Next(n) returns 0 to n-1, so with 10
            // lines any line from 0 to 8 may be picked.
            edit.Source.BookMarks.ToggleBookMark(ran.Next(edit.Lines.Count - 1), Int32.MaxValue);
            edit.UseDefaultMenu = false;
            // Replaces the editor's built-in menu with the form's Find Declaration / Find
            // Reference menu.
            edit.ContextMenuStrip = contextMenuStrip1;
            ((SyntaxEdit)edit).CustomDraw += DoCustomDraw;
            tcEditors.SelectedTab = page;
        }

        void DoCustomDraw(object sender, CustomDrawEventArgs e) {
            if(references.Count > 0 && e.DrawStage == DrawStage.After && e.DrawState == DrawState.Control) {                
                e.Painter.ForeColor = Color.Navy;
                e.Painter.BackColor = Color.Navy;
                foreach(var reference in references) {
                    if(sender is EditSyntaxPaint) {
                        EditSyntaxPaint edit = (EditSyntaxPaint)sender;
                        if(edit.Owner.Source.FileName == reference.SyntaxTree.FilePath) {
                            int maxLen = 1;
                            var text = reference.SyntaxTree.GetTextAsync().Result;
                            Point start = GetPositionFromPos(text, reference.SpanStart);
                            Point end = GetPositionFromPos(text, reference.Span.End);
                            if(end.Y > start.Y) {
                                for(int n = start.Y; n <= end.Y; n++) {
                                    maxLen = System.Math.Max(maxLen, edit.Owner.Source.Lines[n].Length);
                                }
                            }
                            end.Y++;
                            end.X = System.Math.Max(end.X, maxLen);
                            start = edit.Owner.TextToScreen(start);
                            end = edit.Owner.TextToScreen(end);
                            e.Painter.DrawRectangle(start.X, start.Y, end.X - start.X, end.Y - start.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are attached before OpenProject creates the editors and first calls
        /// UpdateSearch.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e) {
            SearchManager.SharedSearch.InitSearch += DoInitSearch;
            SearchManager.SharedSearch.GetSearch += DoGetSearch;
            OpenProject();
        }

        /// <summary>
        /// Both items are enabled only when a declaration is found at the active editor's caret; no
        /// jump is made here.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            cmFindDeclaration.Enabled = UpdateGotoDeclaration(false);
            cmFindReference.Enabled = cmFindDeclaration.Enabled;
        }

        public Point GetPositionFromPos(SourceText text, int pos) {
            var loc = text.Lines.GetLinePosition(pos);
            return new Point(loc.Character, loc.Line);
        }

        /// <summary>
        /// Asks the active editor's parser for the declaration at the caret and returns whether one
        /// exists. When jump is true and the result is a SyntaxNode, it switches to the tab showing
        /// that node's file through DoGetSearch and moves the caret to the node's start.
        /// </summary>
        bool UpdateGotoDeclaration(bool jump) {
            bool result = false;
            ISyntaxEdit edit = GetActiveSyntaxEdit();
            if(edit != null) {
                if(edit.Lexer != null) {
                    if(edit.Lexer is ISyntaxParser) {
                        object decl = ((ISyntaxParser)edit.Lexer).FindDeclaration(String.Empty, edit.Position);
                        if(decl != null) {
                            result = true;
                            if(jump && decl is SyntaxNode) {
                                SyntaxNode syntaxNode = (SyntaxNode)decl;
                                var text = syntaxNode.SyntaxTree.GetTextAsync().Result;
                                Point pt = GetPositionFromPos(text, syntaxNode.SpanStart);
                                GetSearchEventArgs ga = new GetSearchEventArgs(syntaxNode.SyntaxTree.FilePath);
                                DoGetSearch(null, ga);
                                if(ga.Search != null && ga.Search is ISyntaxEdit) {
                                    ((ISyntaxEdit)ga.Search).Position = pt;
                                    ((ISyntaxEdit)ga.Search).Invalidate();
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Empties the shared list and repaints the active editor so old outlines vanish.
        /// </summary>
        void ClearReferences() {
            var edit = GetActiveSyntaxEdit();
            if(references != null && references.Count >= 0) {
                references.Clear();
                edit.Invalidate();
            }
        }

        void DoSearchRefs(object sender, GetSearchEventArgs e) {
            ArrayList edits = new ArrayList(editors.Values);
            for(int i = 0; i < edits.Count; i++) {
                ISyntaxEdit edit = (ISyntaxEdit)edits[i];
                if(edit.Source.FileName == e.FileName) {
                    ArrayList pages = new ArrayList(editors.Keys);
                    TabPage page = (TabPage)pages[i];
                    e.Search = edit;
                    break;
                }
            }
        }

        /// <summary>
        /// Clears previous results, then lets the parser's repository fill the references list for
        /// the declaration at the caret; the repaint makes DoCustomDraw outline them.
        /// </summary>
        void FindReferences() {
            ClearReferences();
            ISyntaxEdit edit = GetActiveSyntaxEdit();
            if(edit != null) {
                if(edit.Lexer != null) {
                    if(edit.Lexer is ISyntaxParser) {
                        object decl = ((ISyntaxParser)edit.Lexer).FindDeclaration(String.Empty, edit.Position);
                        if(decl != null) {
                            if(decl is SyntaxNode) {
                                SyntaxNode syntaxNode = (SyntaxNode)decl;
                                var text = syntaxNode.SyntaxTree.GetTextAsync().Result;
                                Point start = GetPositionFromPos(text, syntaxNode.SpanStart);
                                Point end = GetPositionFromPos(text, syntaxNode.Span.End);
                                ((RoslynParser)edit.Lexer).Repository.FindReferences(syntaxNode, references);
                                edit.Invalidate();
                            }
                        } else {
                            ClearReferences();
                        }
                    }
                }
            }
        }

        private void cmFindDeclaration_Click(object sender, EventArgs e) {
            UpdateGotoDeclaration(true);
        }

        private void cmFindReference_Click(object sender, EventArgs e) {
            FindReferences();
        }

        /// <summary>
        /// Repaints the newly shown editor so reference outlines are drawn for it.
        /// </summary>
        private void tcEditors_SelectedIndexChanged(object sender, EventArgs e) {
            ISyntaxEdit edit = GetActiveSyntaxEdit();
            if(edit != null)
                edit.Invalidate();
        }
    }
}
