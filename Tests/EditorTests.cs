/*
 * Exercises SyntaxEdit on shown forms by feeding it key, key-press and mouse events directly. It
 * checks the resulting text, caret, bookmarks, search across documents, shared bookmarks and
 * painting. A stub lexer colours every character alike and logs each reparse and caret shift the
 * editor reports. Search and bookmark tests hook the static SearchManager and BookMarkManager and
 * unhook in finally blocks, because those managers outlive each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VelneNo.Editor;
using VelneNo.Editor.TextSource;
using VelneNo.Syntax;
using VelneNo.Syntax.Lexer;
using Xunit;

namespace VelneNo.Tests
{
	public class EditorTests
	{
		/// <summary>
		/// Calls the protected input handlers directly, so no window messages are needed; Type
		/// raises one KeyPress per character.
		/// </summary>
		private sealed class Edit : SyntaxEdit
		{
			public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
			public void Type(string text) { foreach (char c in text) OnKeyPress(new KeyPressEventArgs(c)); }
			public void RightClick(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, p.X, p.Y, 0)); }
		}

		// Colours every character as a keyword and logs what the editor tells it.
		private sealed class Lexer : SyntaxParser
		{
			public readonly List<string> Log = new List<string>();
			protected override void InitLanguage() { InitDefaultStyles(); }
			/// <summary>
			/// Logs the line count at each reparse.
			/// </summary>
			public override void ReparseText() { Log.Add("parse " + Strings.Count); }
			public override void PositionChanged(int x, int y, int deltaX, int deltaY)
			{
				// Only real shifts are logged, as x,y,deltaX,deltaY.
				if (deltaX != 0 || deltaY != 0)
					Log.Add(string.Format("{0},{1},{2},{3}", x, y, deltaX, deltaY));
			}
			public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
			{
				// Gives every character the same Data value, the keyword token type plus one, so
				// all text gets one style; the drawing test looks for its blue.
				for (int i = 0; i < str.Length; i++)
					colorData[i].Data = (byte)(LexTokenType.Keyword + 1);
				// The state is passed on unchanged, so no line affects the next.
				return state;
			}
		}

		/// <summary>
		/// The form is shown before the text is set. The file name is what the search and bookmark
		/// tests use to tell documents apart.
		/// </summary>
		private static Edit Show(Form form, string name, string text)
		{
			var edit = new Edit { Dock = DockStyle.Fill };
			form.Controls.Add(edit);
			form.Show();
			edit.Text = text;
			edit.Source.FileName = name;
			return edit;
		}

		[Fact]
		public void EditingChangesLinesBookmarksAndTellsLexer()
		{
			using (var form = new Form())
			{
				var edit = Show(form, "a", "ab\ncd");
				var lexer = new Lexer();
				edit.Source.Lexer = lexer;
				// Assigning the lexer hands it the editor's own Lines as its Strings.
				Assert.Same(edit.Lines, lexer.Strings);
				edit.Source.BookMarks.ToggleBookMark(1, int.MaxValue);
				edit.Position = new Point(1, 0);
				edit.Type("X");
				edit.Key(Keys.Enter);
				Assert.Equal("aX|b|cd", edit.Text.Replace(Environment.NewLine, "|"));
				Assert.Equal(new Point(0, 1), edit.Position);
				Assert.True(edit.Source.BookMarks.IsBookMark(2));
				edit.Key(Keys.Back);
				edit.Key(Keys.Delete);
				// Backspace at (0,1) joins "b" back into "aXb" with the caret at column 2, and
				// Delete then removes the b.
				Assert.Equal("aX|cd", edit.Text.Replace(Environment.NewLine, "|"));
				// Each edit logs its shift before the reparse. The first "parse 2" comes from
				// assigning the lexer, and inserting X shifts by one column. Enter at column 2
				// shifts by -2 columns and +1 line, leaving 3 lines, and the join reverses that.
				Assert.Equal(new[] { "parse 2", "1,0,1,0", "parse 2", "2,0,-2,1", "parse 3", "2,0,2,-1", "parse 2", "3,0,-1,0", "parse 2" }, lexer.Log);
				// While ReadOnly is set, typing and Backspace change nothing, yet setting Text
				// still replaces the text.
				edit.ReadOnly = true;
				edit.Type("Z");
				edit.Key(Keys.Back);
				Assert.Equal("aX", edit.Lines[0]);
				edit.Text = "new";
				Assert.Equal("new", edit.Text);
			}
		}

		[Fact]
		public void KeysMoveCaretAndRunBindings()
		{
			using (var form = new Form { ClientSize = new Size(300, 200) })
			{
				// Builds 200 lines of one x each.
				var edit = Show(form, "a", string.Join("\n", new string('x', 200).ToCharArray()));
				edit.Key(Keys.End);
				edit.Key(Keys.Down);
				// End puts the caret after the x, and Down keeps that column.
				Assert.Equal(new Point(1, 1), edit.Position);
				edit.Key(Keys.PageDown);
				// PageDown on a 200-pixel client moves more than five lines.
				Assert.True(edit.Position.Y > 5);
				edit.Key(Keys.Control | Keys.End);
				Assert.Equal(new Point(1, 199), edit.Position);
				// Ctrl+End reaches the last line, 199, and scrolls so the caret is inside the
				// client area.
				Assert.InRange(edit.TextToScreen(edit.Position).Y, 0, edit.ClientSize.Height);

				int found = 0;
				// The Ctrl+F binding is removed before a counting one is added. Removing F12 must
				// not touch it, and one key press runs the action once.
				edit.KeyList.Remove(Keys.F | Keys.Control);
				edit.KeyList.Add(Keys.F | Keys.Control, () => found++);
				edit.KeyList.Remove(Keys.F12);
				edit.Key(Keys.F | Keys.Control);
				Assert.Equal(1, found);
			}
		}

		[Fact]
		public void SearchContinuesInNextDocumentsAndWraps()
		{
			using (var form = new Form())
			{
				var edits = new List<SyntaxEdit>();
				// A throwaway editor primes the shared search before any document exists.
				ISearch search = new SyntaxEdit();
				SearchManager.SharedSearch.Init(ref search, SearchOptions.None);
				// doc0 has "foo" on both lines, doc1 has none, and doc2 has "Foo" at column 2.
				foreach (var text in new[] { "foo x\nfoo", "none", "y Foo" })
					edits.Add(Show(form, "doc" + edits.Count, text));
				SyntaxEdit active = edits[0];
				var asked = new List<string>();
				// Starts the search at the active editor, marks every editor global and lists all
				// file names as the documents to walk.
				InitSearchEventHandler init = (s, e) =>
				{
					e.Search = active;
					foreach (var edit in edits) { edit.SearchGlobal = true; e.SearchList.Add(edit.Source.FileName); }
				};
				// Called for each further document: records its name, makes that editor active and
				// re-initialises the shared search on it with its own options.
				GetSearchEventHandler get = (s, e) =>
				{
					asked.Add(e.FileName);
					active = edits.Find(edit => edit.Source.FileName == e.FileName);
					ISearch current = active;
					SearchManager.SharedSearch.Init(ref current, active.SearchOptions);
					e.Search = active;
				};
				SearchManager.SharedSearch.InitSearch += init;
				SearchManager.SharedSearch.GetSearch += get;
				try
				{
					var points = new List<string>();
					for (int i = 0; i < 4; i++)
					{
						Assert.True(edits[0].FindNext("foo"));
						points.Add(active.Source.FileName + active.Position);
					}
					// With default options the match is case-insensitive. Two hits in doc0 end at
					// column 3, doc1 is passed over, and doc2's Foo ends at column 5. The fourth
					// search wraps back to doc0's first hit.
					Assert.Equal(new[] { "doc0{X=3,Y=0}", "doc0{X=3,Y=1}", "doc2{X=5,Y=0}", "doc0{X=3,Y=0}" }, points);
					// Each document after doc0 is asked for once, and doc0 is asked for again on
					// the wrap.
					Assert.Equal(new[] { "doc1", "doc2", "doc0" }, asked);
					edits[0].SearchOptions = SearchOptions.CaseSensitive;
					// Case-sensitive, "Foo x" matches no document, since doc0 has "foo x".
					Assert.False(edits[0].FindNext("Foo x"));
				}
				finally
				{
					SearchManager.SharedSearch.InitSearch -= init;
					SearchManager.SharedSearch.GetSearch -= get;
				}
			}
		}

		[Fact]
		public void BookmarkKeysWalkSharedSources()
		{
			using (var form = new Form())
			{
				var a = Show(form, "a", "0\n1\n2\n3");
				var b = Show(form, "b", "0\n1");
				var activated = new List<string>();
				// Records each activation and gives back the source of the named document.
				ActivateEventHandler activate = (s, e) => { activated.Add(e.FileName); e.Source = e.FileName == "b" ? b.Source : a.Source; };
				foreach (var edit in new[] { a, b })
				{
					edit.Source.BookMarks.Shared = true;
					// The bookmarks are shared and registered so F2 can walk past the end of one
					// document into the next.
					BookMarkManager.Register(edit.Source);
				}
				a.Source.BookMarks.ToggleBookMark(2, int.MaxValue);
				b.Source.BookMarks.ToggleBookMark(1, int.MaxValue);
				BookMarkManager.SharedBookMarks.Activate += activate;
				try
				{
					a.Key(Keys.F2);
					Assert.Equal(2, a.Position.Y);
					a.Key(Keys.F2);
					Assert.Equal(1, b.Position.Y);
					b.Key(Keys.F2);
					a.Key(Keys.Shift | Keys.F2);
					Assert.Equal(new[] { "b", "a", "b" }, activated);
				}
				finally
				{
					BookMarkManager.SharedBookMarks.Activate -= activate;
					// Sharing is turned off so later tests do not walk into these documents.
					a.Source.BookMarks.Shared = b.Source.BookMarks.Shared = false;
				}
			}
		}

		[Fact]
		public void TextToScreenAndCustomDrawFollowGutterAndScrolling()
		{
			using (var form = new Form { ClientSize = new Size(300, 200) })
			{
				var edit = Show(form, "a", "\tab\n" + new string('\n', 98) + "0123456789");
				edit.Source.Lexer = new Lexer();
				Point origin = edit.TextToScreen(Point.Empty), tab = edit.TextToScreen(new Point(1, 0));
				// Text cell (0,0) is drawn at pixel (22,2), and the column after the tab is on the
				// same row.
				Assert.Equal(new Point(22, 2), origin);
				Assert.Equal(origin.Y, tab.Y);
				// Index 6 on "\tab" lies nine character widths in: four for the tab and five more.
				// So its offset is 9/4 of the tab's width, give or take a pixel of rounding.
				Assert.InRange(edit.TextToScreen(new Point(6, 0)).X - origin.X, 9 * (tab.X - origin.X) / 4 - 1, 9 * (tab.X - origin.X) / 4 + 1);

				edit.Position = new Point(9, 99);
				Point last = edit.TextToScreen(new Point(5, 99)), after = edit.TextToScreen(new Point(5, 100));
				Assert.Equal(last.X, after.X);
				Assert.Equal(edit.Font.Height, after.Y - last.Y);
				Assert.InRange(after.Y, 0, edit.ClientSize.Height);
				// A right-click just inside a cell moves the caret to that cell.
				edit.RightClick(new Point(last.X + 1, last.Y + 1));
				Assert.Equal(new Point(5, 99), edit.Position);

				EditSyntaxPaint sender = null;
				edit.CustomDraw += (s, e) =>
				{
					// Only the After stage of the whole control's drawing is used, once the text
					// is painted.
					if (e.DrawStage == DrawStage.After && e.DrawState == DrawState.Control)
					{
						sender = (EditSyntaxPaint)s;
						e.Painter.ForeColor = Color.Navy;
						e.Painter.DrawRectangle(last.X, last.Y, after.X - last.X + 10, after.Y - last.Y);
					}
				};
				using (var bitmap = new Bitmap(300, 200))
				{
					edit.DrawToBitmap(bitmap, new Rectangle(0, 0, 300, 200));
					Assert.Same(edit, sender.Owner);
					// The sender is the painter owned by this editor, and the rectangle's top edge
					// appears in the bitmap in Navy.
					Assert.Equal(Color.Navy.ToArgb(), bitmap.GetPixel(last.X + 5, last.Y).ToArgb());
					bool blue = false;
					for (int x = last.X - 40; x < last.X; x++)
						for (int y = last.Y; y < after.Y; y++)
							blue |= bitmap.GetPixel(x, y).B > 200 && bitmap.GetPixel(x, y).R < 100;
					Assert.True(blue, "keyword colour");
				}
			}
		}
	}
}
