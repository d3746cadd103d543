/*
 * Shows and edits one TextSource as a Windows Forms control. Keys go through KeyList and mouse
 * events go to handlers; both call the editing helpers, which change the text only through the
 * source's InsertText and DeleteText and move the caret by setting the source's Position. The
 * source answers with Changed and PositionChanged: a text change rebuilds the display rows in
 * UpdateLayout and BuildRows, and a caret move scrolls it into view. The rows, lineRows, topRow
 * and leftCol values are the layout the painter reads through Rows, TopRow, LeftCol and RowX. A
 * selection is the anchor field together with the caret, and bookmark keys go through the shared
 * BookMarkManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VelneNo.Common;
using VelneNo.Editor.Dialogs;
using VelneNo.Editor.TextSource;
using VelneNo.Syntax;

namespace VelneNo.Editor
{
	/// <summary>
	/// A parameterless action bound to a key combination in KeyList.
	/// </summary>
	public delegate void KeyEvent();

	/// <summary>
	/// The editor's key bindings: a key (with its modifiers) runs the bound event.
	/// </summary>
	public class KeyList
	{
		/// <summary>
		/// Keys are whole KeyData values, so Keys.F2 and Keys.F2 | Keys.Shift are separate entries.
		/// </summary>
		private readonly Dictionary<Keys, KeyEvent> events = new Dictionary<Keys, KeyEvent>();

		public void Add(Keys key, KeyEvent keyEvent)
		{
			// Assigning through the indexer replaces an existing binding instead of throwing, so a
			// program can rebind a default key by adding it again.
			events[key] = keyEvent;
		}

		public void Remove(Keys key)
		{
			events.Remove(key);
		}

		public bool Contains(Keys key)
		{
			return events.ContainsKey(key);
		}

		/// <summary>
		/// Runs the event bound to key; false when none is.
		/// </summary>
		public bool Execute(Keys key)
		{
			KeyEvent keyEvent;
			if (!events.TryGetValue(key, out keyEvent))
				return false;
			keyEvent();
			return true;
		}
	}

	/// <summary>
	/// The strip left of the text that shows bookmark marks.
	/// </summary>
	public class Gutter
	{
		private readonly SyntaxEdit owner;
		private bool visible = true;
		private int width = 20;

		internal Gutter(SyntaxEdit owner)
		{
			this.owner = owner;
		}

		public bool Visible
		{
			get { return visible; }
			// Showing, hiding or resizing the gutter changes TextLeft and the visible column
			// count, so the owner lays its rows out again.
			set { visible = value; owner.UpdateLayout(); }
		}

		public int Width
		{
			get { return width; }
			set { width = value; owner.UpdateLayout(); }
		}
	}

	public interface ISyntaxEdit : ISearch
	{
		DockStyle Dock { get; set; }
		Rectangle Bounds { get; set; }
		ContextMenuStrip ContextMenuStrip { get; set; }
		void Invalidate();
		TextSource.TextSource Source { get; set; }
		IStringList Lines { get; }
		SyntaxParser Lexer { get; set; }
		Point Position { get; set; }
		ISearchDialog SearchDialog { get; set; }
		void DisplayModalSearchDialog();
		KeyList KeyList { get; }
		void LoadFile(string fileName);
		bool UseDefaultMenu { get; set; }
	}

	/// <summary>
	/// A code editor: shows its Source coloured by the source's lexer, with caret, selection,
	/// editing keys, bookmarks in a gutter, search and word wrap. Keys run through KeyList.
	/// </summary>
	public class SyntaxEdit : Control, ISyntaxEdit
	{
		/// <summary>
		/// One display row: Line indexes the source lines, and Start and End are the character
		/// range of that line drawn in the row.
		/// </summary>
		internal struct Row
		{
			public int Line, Start, End;
		}

		/// <summary>
		/// Tab stops fall every four columns, as counted by Column.
		/// </summary>
		internal const int TabSize = 4;
		internal static readonly StringFormat Format = CreateFormat();

		private TextSource.TextSource source = new TextSource.TextSource();
		private readonly List<Row> rows = new List<Row>();
		/// <summary>
		/// lineRows[y] is the index in rows of line y's first row; BuildRows rebuilds both lists
		/// together.
		/// </summary>
		private readonly List<int> lineRows = new List<int>();
		private readonly VScrollBar vScroll = new VScrollBar();
		private readonly HScrollBar hScroll = new HScrollBar();
		private readonly EditSyntaxPaint paint;
		private readonly KeyList keyList = new KeyList();
		private bool vScrollOn, hScrollOn, wordWrap, readOnly;
		/// <summary>
		/// topRow is the first display row shown, leftCol the first column shown when scrolled
		/// sideways, and maxCols the column width of the widest line.
		/// </summary>
		private int topRow, leftCol, maxCols;
		/// <summary>
		/// The fixed end of the selection; null means no selection, and the caret is the moving
		/// end.
		/// </summary>
		private Point? anchor;
		private EditBorderStyle borderStyle = EditBorderStyle.Fixed3D;
		private ContextMenuStrip defaultMenu;

		public SyntaxEdit()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			paint = new EditSyntaxPaint(this);
			// Gutter is created before the font is set, because a font change measures and lays
			// out, and UpdateLayout does nothing while Gutter is null.
			Gutter = new Gutter(this);
			UseDefaultMenu = true;
			BackColor = SystemColors.Window;
			Cursor = Cursors.IBeam;
			vScroll.Visible = hScroll.Visible = false;
			// The scroll bars drive the view. SetTopRow and UpdateLayout write back to Value, and
			// that raises ValueChanged only when the value actually differs.
			vScroll.ValueChanged += delegate { topRow = vScroll.Value; Invalidate(); };
			hScroll.ValueChanged += delegate { leftCol = hScroll.Value; Invalidate(); };
			Controls.Add(vScroll);
			Controls.Add(hScroll);
			Font = new Font(FontFamily.GenericMonospace, 10f);
			MeasureFont();
			AttachSource(true);
			InitKeys();
		}

		public SyntaxEdit(IContainer container)
			: this()
		{
			container.Add(this);
		}

		public event CustomDrawEventHandler CustomDraw;

		#region Properties

		public TextSource.TextSource Source
		{
			get { return source; }
			set
			{
				// A null source is ignored, and so is the same source, so handlers are never
				// attached twice; the old source is detached first so it no longer drives this
				// control.
				if (value == null || value == source)
					return;
				AttachSource(false);
				source = value;
				anchor = null;
				AttachSource(true);
				UpdateLayout();
			}
		}

		public IStringList Lines
		{
			get { return source.Lines; }
		}

		public SyntaxParser Lexer
		{
			get { return source.Lexer; }
			set { source.Lexer = value; }
		}

		/// <summary>
		/// The whole text; setting it works also when ReadOnly.
		/// </summary>
		public override string Text
		{
			get { return source.Text; }
			set
			{
				// TextSource.Text resets the caret and raises Changed and PositionChanged, so the
				// layout and the scrolling follow it.
				anchor = null;
				source.Text = value;
				OnTextChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// The caret: X is the character index, Y the zero-based line. Setting it clears the
		/// selection and scrolls the caret into view.
		/// </summary>
		public Point Position
		{
			get { return source.Position; }
			set
			{
				// The source clamps the value: on a five-character line, (99, 2) becomes (5, 2).
				anchor = null;
				source.Position = value;
			}
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; Invalidate(); }
		}

		public bool WordWrap
		{
			get { return wordWrap; }
			// leftCol is reset because wrapped rows never scroll sideways, and the horizontal bar
			// stays hidden while wrapping.
			set { wordWrap = value; leftCol = 0; UpdateLayout(); }
		}

		public EditBorderStyle BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; UpdateLayout(); }
		}

		public Gutter Gutter { get; private set; }

		public KeyList KeyList
		{
			get { return keyList; }
		}

		/// <summary>
		/// When false, a right click shows only the program's ContextMenuStrip.
		/// </summary>
		public bool UseDefaultMenu { get; set; }

		public SearchOptions SearchOptions { get; set; }

		public bool SearchGlobal { get; set; }

		public ISearchDialog SearchDialog { get; set; }

		string ISearch.FileName
		{
			get { return source.FileName; }
		}

		#endregion

		#region Layout

		internal List<Row> Rows
		{
			get { return rows; }
		}

		internal int TopRow
		{
			get { return topRow; }
		}

		internal int LeftCol
		{
			get { return leftCol; }
		}

		internal float CharWidth { get; private set; }

		internal int LineHeight { get; private set; }

		/// <summary>
		/// The client area inside the border and the scroll bars, gutter included.
		/// </summary>
		internal Rectangle TextRect
		{
			get
			{
				// The border takes 0 pixels per side for None, 1 for FixedSingle and 2 otherwise.
				// With Fixed3D, a client 200 wide and a 17-pixel scroll bar, the width is 200 - 4
				// - 17 = 179.
				int b = borderStyle == EditBorderStyle.None ? 0 : borderStyle == EditBorderStyle.FixedSingle ? 1 : 2;
				return new Rectangle(b, b, Math.Max(0, ClientSize.Width - 2 * b - (vScrollOn ? vScroll.Width : 0)),
					Math.Max(0, ClientSize.Height - 2 * b - (hScrollOn ? hScroll.Height : 0)));
			}
		}

		internal int TextLeft
		{
			get { return TextRect.X + (Gutter.Visible ? Gutter.Width : 0); }
		}

		internal int VisibleRows
		{
			// A partly shown bottom row is not counted, so a height of 100 with rows 15 high gives
			// 6. The minimum of 1 keeps paging and clamping away from zero.
			get { return Math.Max(1, TextRect.Height / LineHeight); }
		}

		private int VisibleCols
		{
			get { return Math.Max(1, (int)((TextRect.Right - TextLeft) / CharWidth)); }
		}

		private static StringFormat CreateFormat()
		{
			var format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return format;
		}

		/// <summary>
		/// The display column of character index x in s, tabs going to the next tab stop; an index
		/// past the end adds one column per character.
		/// </summary>
		internal static int Column(string s, int x)
		{
			// Example: for "a\tb" and x = 3, 'a' gives column 1, the tab jumps to (1/4 + 1) * 4 =
			// 4, and 'b' gives 5.
			int col = 0;
			for (int i = 0; i < x; i++)
				col = i < s.Length && s[i] == '\t' ? (col / TabSize + 1) * TabSize : col + 1;
			return col;
		}

		/// <summary>
		/// Splits the lines into display rows (several per line with WordWrap, broken after a
		/// space where there is one) and sets the scroll bars.
		/// </summary>
		internal void UpdateLayout()
		{
			// This is reached during construction, before the gutter exists or the font has been
			// measured.
			if (Gutter == null || LineHeight == 0)
				return;
			// Showing a scroll bar shrinks TextRect, which can change the wrapping or make the
			// other bar necessary. Layout repeats until the bars' states stop changing, for at
			// most three passes.
			for (int pass = 0; pass < 3; pass++)
			{
				BuildRows();
				bool v = rows.Count > VisibleRows;
				bool h = !wordWrap && maxCols > VisibleCols;
				if (v == vScrollOn && h == hScrollOn)
					break;
				vScrollOn = v;
				hScrollOn = h;
			}
			Rectangle r = TextRect;
			vScroll.SetBounds(r.Right, r.Y, vScroll.Width, r.Height);
			hScroll.SetBounds(r.X, r.Bottom, r.Width, hScroll.Height);
			vScroll.Visible = vScrollOn;
			hScroll.Visible = hScrollOn;
			// WinForms lets a user reach at most Maximum - LargeChange + 1. With 50 rows and 20
			// visible that is 30, the same limit SetTopRow uses.
			vScroll.Maximum = Math.Max(0, rows.Count - 1);
			vScroll.LargeChange = VisibleRows;
			hScroll.Maximum = Math.Max(0, maxCols);
			hScroll.LargeChange = VisibleCols;
			// The row count or the visible rows may have shrunk, so topRow and leftCol are clamped
			// again.
			SetTopRow(topRow);
			leftCol = Math.Max(0, Math.Min(leftCol, maxCols - VisibleCols + 1));
			hScroll.Value = Math.Min(leftCol, hScroll.Maximum);
			Invalidate();
		}

		private void BuildRows()
		{
			rows.Clear();
			lineRows.Clear();
			maxCols = 0;
			int width = VisibleCols;
			var lines = source.Lines;
			for (int y = 0; y < lines.Count; y++)
			{
				string s = lines[y];
				lineRows.Add(rows.Count);
				maxCols = Math.Max(maxCols, Column(s, s.Length));
				int start = 0;
				// A line wraps while its remaining part is wider than the text area.
				while (wordWrap && Column(s, s.Length) - Column(s, start) > width)
				{
					// The row takes at least one character, even one such as a tab that is wider
					// than the area on its own, so the loop always advances.
					int end = start + 1;
					while (Column(s, end + 1) - Column(s, start) <= width)
						end++;
					// The search covers indices end-1 back to start. Example with width 8: "hello
					// world foo" breaks into "hello ", "world " and "foo", so a space stays at the
					// end of its row.
					int space = s.LastIndexOf(' ', end - 1, end - start);
					if (space > start)
						end = space + 1;
					rows.Add(new Row { Line = y, Start = start, End = end });
					start = end;
				}
				// The last or only row runs to the line end, so an empty line still gets one row.
				rows.Add(new Row { Line = y, Start = start, End = s.Length });
			}
		}

		private void SetTopRow(int row)
		{
			// The upper limit is applied first, so a text with fewer rows than fit on screen gives
			// a top of 0.
			topRow = Math.Max(0, Math.Min(row, rows.Count - VisibleRows));
			vScroll.Value = Math.Min(topRow, vScroll.Maximum);
			Invalidate();
		}

		/// <summary>
		/// The display row of a text position; a line past the last gets a row past the last.
		/// </summary>
		private int RowOf(Point position)
		{
			if (position.Y >= lineRows.Count)
				return rows.Count + position.Y - lineRows.Count;
			int row = lineRows[position.Y];
			// A position that lies exactly on a wrap point belongs to the later row.
			while (row + 1 < rows.Count && rows[row + 1].Line == position.Y && rows[row + 1].Start <= position.X)
				row++;
			return row;
		}

		/// <summary>
		/// The client pixel of a text position's top-left, gutter and scrolling included; the
		/// position may lie past a line's end or one line past the last.
		/// </summary>
		public Point TextToScreen(Point position)
		{
			int row = RowOf(position);
			int y = TextRect.Y + (row - topRow) * LineHeight;
			if (row < rows.Count && position.Y < lineRows.Count)
				return new Point(RowX(rows[row], source.Lines[position.Y], position.X), y);
			// With no row to measure against, X counts as plain columns and tabs are not expanded.
			return new Point(TextLeft + (int)Math.Round((position.X - leftCol) * CharWidth), y);
		}

		/// <summary>
		/// The client x of character x of line s drawn in row.
		/// </summary>
		internal int RowX(Row row, string s, int x)
		{
			// Columns are counted from the row's start, so every wrapped row begins at TextLeft.
			return TextLeft + (int)Math.Round((Column(s, x) - Column(s, row.Start) - leftCol) * CharWidth);
		}

		/// <summary>
		/// The text position nearest to a client pixel.
		/// </summary>
		public Point ScreenToText(Point point)
		{
			if (rows.Count == 0)
				return Point.Empty;
			// A pixel above or below the rows is clamped to the first or last row.
			var row = rows[Math.Max(0, Math.Min(rows.Count - 1, topRow + (point.Y - TextRect.Y) / LineHeight))];
			string s = source.Lines[row.Line];
			// Rounding picks the nearer character boundary, and the walk below never goes past the
			// row's End.
			int col = Column(s, row.Start) + leftCol + (int)Math.Round((point.X - TextLeft) / CharWidth);
			int x = row.Start;
			while (x < row.End && Column(s, x + 1) <= col)
				x++;
			return new Point(x, row.Line);
		}

		private void ScrollToCaret()
		{
			int row = RowOf(Position);
			if (row < topRow)
				SetTopRow(row);
			else if (row >= topRow + VisibleRows)
				SetTopRow(row - VisibleRows + 1);
			// Horizontal scrolling into view happens only without word wrap.
			if (!wordWrap && Position.Y < Lines.Count)
			{
				int col = Column(Lines[Position.Y], Position.X);
				if (col < leftCol)
					leftCol = col;
				else if (col >= leftCol + VisibleCols)
					leftCol = col - VisibleCols + 1;
				hScroll.Value = Math.Min(leftCol, hScroll.Maximum);
			}
			Invalidate();
		}

		#endregion

		#region Source events

		private void AttachSource(bool attach)
		{
			if (attach)
			{
				source.Changed += SourceChanged;
				source.PositionChanged += SourcePositionChanged;
			}
			else
			{
				source.Changed -= SourceChanged;
				source.PositionChanged -= SourcePositionChanged;
			}
		}

		/// <summary>
		/// A text change lays the rows out again; a parse result (maybe from the lexer's worker
		/// thread) only repaints, on the control's thread.
		/// </summary>
		private void SourceChanged(bool text)
		{
			// Before the control has a handle, a look-only change is not repainted.
			if (text)
				UpdateLayout();
			else if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(Invalidate));
		}

		private void SourcePositionChanged(object sender, EventArgs e)
		{
			ScrollToCaret();
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			paint.Paint(e.Graphics);
		}

		internal void OnCustomDraw(EditSyntaxPaint sender, CustomDrawEventArgs e)
		{
			if (CustomDraw != null)
				CustomDraw(sender, e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			MeasureFont();
		}

		private void MeasureFont()
		{
			// A 1x1 bitmap gives a Graphics to measure with. Measuring twenty characters and
			// dividing by 20 keeps the fractional width of one character.
			using (var bitmap = new Bitmap(1, 1))
			using (var g = Graphics.FromImage(bitmap))
				CharWidth = g.MeasureString(new string('M', 20), Font, PointF.Empty, Format).Width / 20;
			LineHeight = Font.Height;
			UpdateLayout();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateLayout();
		}

		#endregion

		#region Selection and editing

		/// <summary>
		/// start always comes before end in the text. Example: an anchor at (4,2) with the caret at
		/// (1,2) gives start (1,2) and end (4,2).
		/// </summary>
		internal bool GetSelection(out Point start, out Point end)
		{
			start = end = Position;
			if (anchor == null || anchor.Value == Position)
				return false;
			bool before = anchor.Value.Y < Position.Y || (anchor.Value.Y == Position.Y && anchor.Value.X < Position.X);
			start = before ? anchor.Value : Position;
			end = before ? Position : anchor.Value;
			return true;
		}

		private void Select(Point start, Point end)
		{
			// This sets source.Position rather than this.Position, which would clear the anchor;
			// the anchor is set after the move.
			source.Position = end;
			anchor = start;
			Invalidate();
		}

		private void MoveTo(Point position, bool extend)
		{
			// A move without extend drops the selection; a move with extend keeps the existing
			// anchor, or starts one at the old caret.
			if (!extend)
				anchor = null;
			else if (anchor == null)
				anchor = Position;
			source.Position = position;
		}

		private bool DeleteSelection()
		{
			Point start, end;
			if (!GetSelection(out start, out end))
				return false;
			anchor = null;
			source.DeleteText(start, end);
			source.Position = start;
			return true;
		}

		private void InsertText(string text)
		{
			if (readOnly)
				return;
			DeleteSelection();
			// DeleteSelection has already moved the caret to the selection start, so typing
			// replaces the selection, and the caret ends after the inserted text.
			source.Position = source.InsertText(Position, text);
		}

		private void DeleteChar(bool back)
		{
			if (readOnly || DeleteSelection() || Lines.Count == 0)
				return;
			Point p = Position;
			if (back && (p.X > 0 || p.Y > 0))
			{
				Point start = p.X > 0 ? new Point(p.X - 1, p.Y) : new Point(Lines[p.Y - 1].Length, p.Y - 1);
				source.DeleteText(start, p);
				source.Position = start;
			}
			else if (!back && (p.X < Lines[p.Y].Length || p.Y < Lines.Count - 1))
				source.DeleteText(p, p.X < Lines[p.Y].Length ? new Point(p.X + 1, p.Y) : new Point(0, p.Y + 1));
		}

		private void Copy()
		{
			Point start, end;
			if (GetSelection(out start, out end))
				Clipboard.SetText(source.GetText(start, end));
		}

		private void Paste()
		{
			if (Clipboard.ContainsText())
				InsertText(Clipboard.GetText());
		}

		private void SelectAll()
		{
			if (Lines.Count > 0)
				Select(Point.Empty, new Point(Lines[Lines.Count - 1].Length, Lines.Count - 1));
		}

		public void LoadFile(string fileName)
		{
			anchor = null;
			source.LoadFile(fileName);
		}

		#endregion

		#region Search

		public void DisplayModalSearchDialog()
		{
			if (SearchDialog == null)
				SearchDialog = new SearchModalDialog();
			// The shared search is restarted before the dialog runs.
			SearchManager.SharedSearch.Restart();
			SearchDialog.Execute(this);
		}

		public bool FindNext(string text)
		{
			return SearchManager.SharedSearch.FindNext(this, text);
		}

		public bool Find(string text, bool fromStart)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			var comparison = (SearchOptions & SearchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			Point from = fromStart ? Point.Empty : Position;
			for (int y = from.Y; y < Lines.Count; y++)
			{
				// The search starts at the caret on its own line and at column 0 on later lines. A
				// match never spans lines and the search does not wrap, so a match ends with the
				// caret after it and the next call continues from there.
				int x = Lines[y].IndexOf(text, y == from.Y ? from.X : 0, comparison);
				if (x >= 0)
				{
					Select(new Point(x, y), new Point(x + text.Length, y));
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Keys and mouse

		/// <summary>
		/// The default bindings: caret keys (with Shift to select), editing keys, F2/Shift+F2 for
		/// the next/previous bookmark, Ctrl+F2 to toggle one, Ctrl+F for the search dialog and
		/// Ctrl+A/C/X/V.
		/// </summary>
		private void InitKeys()
		{
			var moves = new Dictionary<Keys, Func<Point>>
			{
				{ Keys.Left, () => Position.X > 0 ? new Point(Position.X - 1, Position.Y) : Position.Y > 0 ? new Point(Lines[Position.Y - 1].Length, Position.Y - 1) : Position },
				{ Keys.Right, () => Position.Y < Lines.Count && Position.X < Lines[Position.Y].Length ? new Point(Position.X + 1, Position.Y) : new Point(0, Position.Y + 1) },
				{ Keys.Up, () => new Point(Position.X, Position.Y - 1) },
				{ Keys.Down, () => new Point(Position.X, Position.Y + 1) },
				{ Keys.Home, () => new Point(0, Position.Y) },
				{ Keys.End, () => new Point(int.MaxValue, Position.Y) },
				{ Keys.PageUp, () => new Point(Position.X, Position.Y - VisibleRows) },
				{ Keys.PageDown, () => new Point(Position.X, Position.Y + VisibleRows) },
				{ Keys.Control | Keys.Home, () => Point.Empty },
				{ Keys.Control | Keys.End, () => new Point(int.MaxValue, int.MaxValue) }
			};
			// Each move is bound twice: alone it drops the selection, with Shift it extends it.
			// The function is copied to a local so each lambda keeps its own.
			foreach (var move in moves)
			{
				var target = move.Value;
				keyList.Add(move.Key, () => MoveTo(target(), false));
				keyList.Add(move.Key | Keys.Shift, () => MoveTo(target(), true));
			}
			keyList.Add(Keys.Back, () => DeleteChar(true));
			keyList.Add(Keys.Delete, () => DeleteChar(false));
			// InsertText splits at "\n", so Enter starts a new line.
			keyList.Add(Keys.Enter, () => InsertText("\n"));
			keyList.Add(Keys.F2, () => GotoBookMark(true));
			keyList.Add(Keys.F2 | Keys.Shift, () => GotoBookMark(false));
			// This toggles an unnumbered bookmark on the caret line.
			keyList.Add(Keys.F2 | Keys.Control, () => source.BookMarks.ToggleBookMark(Position.Y, int.MaxValue));
			keyList.Add(Keys.F | Keys.Control, DisplayModalSearchDialog);
			keyList.Add(Keys.A | Keys.Control, SelectAll);
			keyList.Add(Keys.C | Keys.Control, Copy);
			keyList.Add(Keys.X | Keys.Control, () => { Copy(); if (!readOnly) DeleteSelection(); });
			keyList.Add(Keys.V | Keys.Control, Paste);
		}

		/// <summary>
		/// Goes to the next or previous bookmark, dropping the selection; one in another source
		/// gets the focus to the editor on this form that shows that source.
		/// </summary>
		private void GotoBookMark(bool forward)
		{
			var dest = BookMarkManager.SharedBookMarks.GotoBookMark(source, forward);
			// The result is null when there is no bookmark, or when the program did not hand back
			// the other source. Otherwise it is this editor, or a visible editor on the same form
			// that shows the destination source.
			var edit = dest == source ? this : dest != null ? FindEditor(FindForm(), dest) : null;
			if (edit != null)
			{
				edit.anchor = null;
				edit.Focus();
			}
		}

		private static SyntaxEdit FindEditor(Control parent, TextSource.TextSource source)
		{
			// The search is depth first, and the first match in control order wins.
			if (parent != null)
				foreach (Control control in parent.Controls)
				{
					var edit = control as SyntaxEdit;
					if (edit != null && edit.source == source && edit.Visible)
						return edit;
					edit = FindEditor(control, source);
					if (edit != null)
						return edit;
				}
			return null;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Bound keys and Tab with any modifiers count as input, so they reach OnKeyDown and
			// OnKeyPress instead of form navigation.
			return keyList.Contains(keyData) || (keyData & Keys.KeyCode) == Keys.Tab || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// KeyDown subscribers run first and can set Handled to override a binding.
			base.OnKeyDown(e);
			if (!e.Handled && keyList.Execute(e.KeyData))
				e.Handled = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// Printable characters and tab are typed. Other control characters, such as Backspace
			// and Enter, are left to the KeyDown bindings, and the DEL character is ignored.
			if (!e.Handled && (e.KeyChar >= ' ' || e.KeyChar == '\t') && e.KeyChar != '\x7f')
			{
				InsertText(e.KeyChar.ToString());
				e.Handled = true;
			}
		}

		/// <summary>
		/// A left or right click moves the caret (a left drag selects) before any menu shows.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
			{
				Focus();
				MoveTo(ScreenToText(e.Location), false);
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				MoveTo(ScreenToText(e.Location), true);
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// The built-in menu appears only when UseDefaultMenu is set and the program gave no
			// menu. It is built once and reused, and Cut runs through KeyList, so rebinding Ctrl+X
			// changes it too.
			if (e.Button == MouseButtons.Right && UseDefaultMenu && ContextMenuStrip == null)
			{
				if (defaultMenu == null)
				{
					defaultMenu = new ContextMenuStrip();
					defaultMenu.Items.Add("Cut", null, delegate { keyList.Execute(Keys.X | Keys.Control); });
					defaultMenu.Items.Add("Copy", null, delegate { Copy(); });
					defaultMenu.Items.Add("Paste", null, delegate { Paste(); });
					defaultMenu.Items.Add("Select All", null, delegate { SelectAll(); });
				}
				defaultMenu.Show(this, e.Location);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// One notch, a Delta of MouseWheelScrollDelta, scrolls three rows, and a positive
			// Delta scrolls up. Integer division makes a delta smaller than one notch scroll
			// nothing.
			SetTopRow(topRow - e.Delta / SystemInformation.MouseWheelScrollDelta * 3);
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The source is unsubscribed so that, if it outlives this control, it no longer
				// calls into it.
				AttachSource(false);
				if (defaultMenu != null)
					defaultMenu.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
