using System;
using System.Collections.Generic;
using System.Drawing;
using VelneNo.Common;
using VelneNo.Syntax;

namespace VelneNo.Editor.TextSource
{
	/// <summary>
	/// The document an editor shows: its lines, file name, caret, bookmarks and lexer. Every edit
	/// goes through InsertText/DeleteText, which move the bookmarks and tell the lexer.
	/// </summary>
	public class TextSource : INotifier
	{
		private readonly StringList lines = new StringList();
		private SyntaxParser lexer;
		private Point position;
		private string fileName = string.Empty;

		public TextSource()
		{
			BookMarks = new BookMarks(this);
		}

		/// <summary>
		/// Raised with true when the text changed, false when only its look did (bookmarks,
		/// parse results; then possibly on a worker thread).
		/// </summary>
		internal event Action<bool> Changed;

		internal event EventHandler PositionChanged;

		public IStringList Lines
		{
			get { return lines; }
		}

		public string Text
		{
			get { return lines.Text; }
			set
			{
				lines.Text = value;
				position = Point.Empty;
				BookMarks.Clear();
				TextReplaced();
			}
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value ?? string.Empty; }
		}

		public BookMarks BookMarks { get; private set; }

		/// <summary>
		/// Setting it hands the lexer these lines and listens to its parse notifications. The
		/// source may still be empty and unnamed then, so the lexer only parses once there is text.
		/// </summary>
		public SyntaxParser Lexer
		{
			get { return lexer; }
			set
			{
				if (lexer == value)
					return;
				if (lexer != null)
					lexer.RemoveNotifier(this);
				lexer = value;
				if (lexer != null)
				{
					lexer.Strings = lines;
					lexer.Options |= ParserOptions.NeedNotifyTextParsed;
					lexer.AddNotifier(this);
					if (lines.Count > 0)
						lexer.ReparseText();
				}
				OnChanged(true);
			}
		}

		/// <summary>
		/// The caret: X is the character index, Y the zero-based line; kept inside the text.
		/// </summary>
		public Point Position
		{
			get { return position; }
			set
			{
				int y = Math.Max(0, Math.Min(value.Y, lines.Count - 1));
				int x = Math.Max(0, Math.Min(value.X, y < lines.Count ? lines[y].Length : 0));
				position = new Point(x, y);
				if (lexer != null)
					lexer.PositionChanged(x, y, 0, 0);
				if (PositionChanged != null)
					PositionChanged(this, EventArgs.Empty);
			}
		}

		public void LoadFile(string fileName)
		{
			lines.LoadFile(fileName);
			FileName = fileName;
			position = Point.Empty;
			BookMarks.Clear();
			TextReplaced();
		}

		/// <summary>
		/// Inserts text (it may hold line breaks) at a position and returns the position after it.
		/// </summary>
		public Point InsertText(Point at, string text)
		{
			if (lines.Count == 0)
				lines.Add(string.Empty);
			string line = lines[at.Y];
			string[] parts = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
			string tail = line.Substring(at.X);
			lines[at.Y] = line.Substring(0, at.X) + parts[0];
			for (int i = 1; i < parts.Length; i++)
				lines.Insert(at.Y + i, parts[i]);
			int last = at.Y + parts.Length - 1;
			Point end = new Point(lines[last].Length, last);
			lines[last] += tail;
			BookMarks.LinesMoved(at.Y, parts.Length - 1);
			TextEdited(at.X, at.Y, end.X - at.X, end.Y - at.Y);
			return end;
		}

		/// <summary>
		/// Removes the text from start to end (end after start, both inside the text).
		/// </summary>
		public void DeleteText(Point start, Point end)
		{
			lines[start.Y] = lines[start.Y].Substring(0, start.X) + lines[end.Y].Substring(end.X);
			for (int i = end.Y; i > start.Y; i--)
				lines.RemoveAt(i);
			BookMarks.LinesMoved(start.Y, start.Y - end.Y);
			// Within a line the lexer takes the old end and a negative shift; across lines the
			// start and the number of joined lines.
			if (start.Y == end.Y)
				TextEdited(end.X, end.Y, start.X - end.X, 0);
			else
				TextEdited(start.X, start.Y, start.X - end.X, start.Y - end.Y);
		}

		public string GetText(Point start, Point end)
		{
			if (start.Y == end.Y)
				return lines[start.Y].Substring(start.X, end.X - start.X);
			var parts = new List<string> { lines[start.Y].Substring(start.X) };
			for (int i = start.Y + 1; i < end.Y; i++)
				parts.Add(lines[i]);
			parts.Add(lines[end.Y].Substring(0, end.X));
			return string.Join(Environment.NewLine, parts);
		}

		private void TextEdited(int x, int y, int deltaX, int deltaY)
		{
			if (lexer != null)
			{
				lexer.PositionChanged(x, y, deltaX, deltaY);
				// A parse of the older text still running must not publish its colours last.
				lexer.StopParsing();
				lexer.ReparseText();
			}
			OnChanged(true);
		}

		private void TextReplaced()
		{
			if (lexer != null)
				lexer.ReparseText();
			OnChanged(true);
			if (PositionChanged != null)
				PositionChanged(this, EventArgs.Empty);
		}

		internal void OnChanged(bool text)
		{
			var handler = Changed;
			if (handler != null)
				handler(text);
		}

		void INotifier.Notification(object sender, EventArgs e)
		{
			if (e is SyntaxParserEventArgs)
				OnChanged(false);
		}
	}

	/// <summary>
	/// The bookmarked lines of one source. Index is the bookmark's number (Int32.MaxValue for an
	/// unnumbered one); a numbered bookmark exists once per source.
	/// </summary>
	public class BookMarks
	{
		private readonly TextSource owner;
		private readonly SortedDictionary<int, int> marks = new SortedDictionary<int, int>();

		internal BookMarks(TextSource owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// With BookMarkManager.Register, the bookmarks of shared sources are walked as one list.
		/// </summary>
		public bool Shared { get; set; }

		internal IEnumerable<int> Lines
		{
			get { return marks.Keys; }
		}

		public bool IsBookMark(int line)
		{
			return marks.ContainsKey(line);
		}

		public void ToggleBookMark(int line, int index)
		{
			if (!marks.Remove(line))
			{
				if (index != int.MaxValue)
					foreach (var pair in new List<KeyValuePair<int, int>>(marks))
						if (pair.Value == index)
							marks.Remove(pair.Key);
				marks[line] = index;
			}
			owner.OnChanged(false);
		}

		internal void Clear()
		{
			marks.Clear();
		}

		/// <summary>
		/// Lines after line moved by delta; bookmarks on removed lines go to line itself.
		/// </summary>
		internal void LinesMoved(int line, int delta)
		{
			if (delta == 0)
				return;
			var old = new List<KeyValuePair<int, int>>(marks);
			marks.Clear();
			foreach (var pair in old)
				marks[pair.Key > line ? Math.Max(line, pair.Key + delta) : pair.Key] = pair.Value;
		}
	}

	public class ActivateEventArgs : EventArgs
	{
		public ActivateEventArgs(string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; private set; }

		/// <summary>
		/// Set by the handler: the source of FileName, now shown.
		/// </summary>
		public TextSource Source { get; set; }
	}

	public delegate void ActivateEventHandler(object sender, ActivateEventArgs e);

	/// <summary>
	/// The bookmarks of all registered shared sources, in registration order then by line.
	/// </summary>
	public class SharedBookMarks
	{
		internal readonly List<TextSource> Sources = new List<TextSource>();

		/// <summary>
		/// Raised when the next bookmark lies in another source: the handler shows that document
		/// and hands its source back.
		/// </summary>
		public event ActivateEventHandler Activate;

		/// <summary>
		/// Moves the caret to the next (or previous) bookmark after the caret of source, wrapping
		/// round. Returns the source moved in, null when there is none or the program did not
		/// hand back its source.
		/// </summary>
		internal TextSource GotoBookMark(TextSource source, bool forward)
		{
			var walk = source.BookMarks.Shared && Sources.Contains(source)
				? Sources.FindAll(s => s.BookMarks.Shared) : new List<TextSource> { source };
			var all = new List<KeyValuePair<TextSource, int>>();
			foreach (var s in walk)
				foreach (int line in s.BookMarks.Lines)
					all.Add(new KeyValuePair<TextSource, int>(s, line));
			if (all.Count == 0)
				return null;
			int here = walk.IndexOf(source), caret = source.Position.Y;
			Func<KeyValuePair<TextSource, int>, int> compare = m =>
			{
				int i = walk.IndexOf(m.Key);
				return i != here ? i.CompareTo(here) : m.Value.CompareTo(caret);
			};
			var target = forward ? all.Find(m => compare(m) > 0) : all.FindLast(m => compare(m) < 0);
			if (target.Key == null)
				target = forward ? all[0] : all[all.Count - 1];
			TextSource dest = target.Key;
			if (dest != source)
			{
				var e = new ActivateEventArgs(dest.FileName);
				if (Activate != null)
					Activate(this, e);
				dest = e.Source;
				if (dest == null)
					return null;
			}
			dest.Position = new Point(0, target.Value);
			return dest;
		}
	}

	public static class BookMarkManager
	{
		private static readonly SharedBookMarks sharedBookMarks = new SharedBookMarks();

		public static SharedBookMarks SharedBookMarks
		{
			get { return sharedBookMarks; }
		}

		public static void Register(TextSource source)
		{
			if (!sharedBookMarks.Sources.Contains(source))
				sharedBookMarks.Sources.Add(source);
		}
	}
}
