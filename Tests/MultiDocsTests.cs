/*
 * Opens the MultiDocs sample window once for a class of tests and reads its non-public fields by
 * reflection: the tab control, context menu items and reference list. Tests select tabs, place the
 * caret with At, and drive menus, keys and the search dialog. They then check tab text, caret
 * positions and painted pixels, polling with Find because parses finish on other threads. Dispose
 * unhooks the form's handlers from the static search and bookmark managers and turns off shared
 * bookmarks, so later test classes do not reach its documents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using VelneNo.Editor;
using VelneNo.Editor.TextSource;
using Xunit;

// The editor's search and bookmark managers are static and shared by every form; the UI tests
// must not meet each other's documents half-way.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelneNo.Tests
{
	/// <summary>
	/// One MultiDocs window for all its tests: its documents join the one default solution.
	/// </summary>
	public sealed class MultiDocsForm : IDisposable
	{
		public readonly MultiDocs.Form1 Form = new MultiDocs.Form1();

		public MultiDocsForm()
		{
			// Form1 looks for Docs next to Application.StartupPath, under the test host the SDK's
			// TestHostNetFramework folder; the documents are copied beside the tests instead.
			Field("dir").SetValue(Form, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Docs") + Path.DirectorySeparatorChar);
			// Showing the form opens its documents. The fixture is created once per test class, so
			// each test inherits whatever tab and caret state the previous one left.
			Form.Show();
		}

		public FieldInfo Field(string name)
		{
			// Returns null when Form1 has no non-public instance field of that name.
			return typeof(MultiDocs.Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
		}

		public T Get<T>(string name)
		{
			return (T)Field(name).GetValue(Form);
		}

		public TabControl Tabs { get { return Get<TabControl>("tcEditors"); } }

		public SyntaxEdit Select(int tab)
		{
			Tabs.SelectedIndex = tab;
			return Active;
		}

		/// <summary>
		/// The editor is taken to be the first control on the selected tab page.
		/// </summary>
		public SyntaxEdit Active { get { return (SyntaxEdit)Tabs.SelectedTab.Controls[0]; } }

		/// <summary>
		/// The first position of text (plus offset) in the editor's lines.
		/// </summary>
		public static Point At(SyntaxEdit edit, string text, int offset = 0)
		{
			// Scans lines from the top with no end check. For example, At(main, "new Circle(", 6)
			// puts the caret six characters after the n, on the r of Circle.
			for (int y = 0; ; y++)
				if (edit.Lines[y].Contains(text))
					return new Point(edit.Lines[y].IndexOf(text) + offset, y);
		}

		/// <summary>
		/// Paints the editor until a pixel matches or the seconds are over (parses end on other
		/// threads).
		/// </summary>
		public static bool Find(SyntaxEdit edit, Rectangle area, Func<Color, bool> match, int seconds = 30)
		{
			// A do-while loop, so even with seconds 0 the editor is painted and checked once.
			DateTime end = DateTime.Now.AddSeconds(seconds);
			do
				using (var bitmap = new Bitmap(edit.Width, edit.Height))
				{
					// DoEvents lets queued work, such as results posted from a parse, run before
					// painting.
					Application.DoEvents();
					edit.DrawToBitmap(bitmap, new Rectangle(Point.Empty, edit.Size));
					for (int x = area.Left; x < area.Right; x++)
						for (int y = area.Top; y < area.Bottom; y++)
							if (match(bitmap.GetPixel(x, y)))
								return true;
					// Waits between attempts rather than spinning.
					Thread.Sleep(100);
				}
			while (DateTime.Now < end);
			return false;
		}

		public void Dispose()
		{
			// Form1 never leaves the shared search and bookmarks.
			foreach (TabPage page in Tabs.TabPages)
				((SyntaxEdit)page.Controls[0]).Source.BookMarks.Shared = false;
			// Delegate.CreateDelegate builds handlers equal to the form's subscribed ones, so -=
			// finds and removes them; a missing method name makes it throw.
			SearchManager.SharedSearch.InitSearch -= (InitSearchEventHandler)Delegate.CreateDelegate(typeof(InitSearchEventHandler), Form, "DoInitSearch");
			SearchManager.SharedSearch.GetSearch -= (GetSearchEventHandler)Delegate.CreateDelegate(typeof(GetSearchEventHandler), Form, "DoGetSearch");
			// Three passes remove up to three DoActivate subscriptions; a -= with no match leaves
			// the event as it was.
			for (int i = 0; i < 3; i++)
				BookMarkManager.SharedBookMarks.Activate -= (ActivateEventHandler)Delegate.CreateDelegate(typeof(ActivateEventHandler), Form, "DoActivate");
			Form.Dispose();
		}
	}

	/// <summary>
	/// Shares one MultiDocsForm across these tests through xUnit's class fixture.
	/// </summary>
	public class MultiDocsTests : IClassFixture<MultiDocsForm>
	{
		private readonly MultiDocsForm md;

		public MultiDocsTests(MultiDocsForm md)
		{
			this.md = md;
		}

		[Fact]
		public void StartShowsThreeColouredDocumentsWithABookmarkEach()
		{
			// main.txt is selected after start-up, although it is the third tab.
			Assert.Equal("main.txt", md.Tabs.SelectedTab.Text);
			for (int i = 0; i < 3; i++)
			{
				var edit = md.Select(i);
				Assert.Equal(new[] { "child1.txt", "child2.txt", "main.txt" }[i], md.Tabs.SelectedTab.Text);
				// FileName is a path that ends with the tab's text.
				Assert.EndsWith(md.Tabs.SelectedTab.Text, edit.Source.FileName);
				var marks = new List<int>();
				for (int y = 0; y < edit.Lines.Count; y++)
					if (edit.Source.BookMarks.IsBookMark(y))
						marks.Add(y);
				// Each document holds exactly one bookmark.
				Assert.Single(marks);
				edit.Position = new Point(0, marks[0]);
				// rowY is the middle of the bookmarked line; the gutter strip from x 5 to 20 must
				// show RoyalBlue there.
				int rowY = edit.TextToScreen(edit.Position).Y + edit.Font.Height / 2;
				Assert.True(MultiDocsForm.Find(edit, new Rectangle(5, rowY, 15, 1), c => c.ToArgb() == Color.RoyalBlue.ToArgb()), "bookmark");
				// A strongly blue pixel between the 30-pixel side margins shows keyword colouring.
				Assert.True(MultiDocsForm.Find(edit, new Rectangle(30, 0, edit.Width - 60, edit.Height), c => c.B > 200 && c.R < 100 && c.G < 100), "keyword colour");
			}
		}

		[Fact]
		public void FindDeclarationSelectsTheDeclaringDocument()
		{
			var menu = md.Get<ContextMenuStrip>("contextMenuStrip1");
			var declaration = md.Get<ToolStripMenuItem>("cmFindDeclaration");
			var main = md.Select(2);
			foreach (var blank in new[] { false, true })
			{
				// At (0,4), Find Declaration and Find Reference are expected to be disabled; on
				// Circle in "new Circle(", both are enabled.
				main.Position = blank ? new Point(0, 4) : MultiDocsForm.At(main, "new Circle(", 6);
				menu.Show(main, Point.Empty);
				Assert.Equal(!blank, declaration.Enabled);
				Assert.Equal(!blank, md.Get<ToolStripMenuItem>("cmFindReference").Enabled);
				menu.Close();
			}
			main.Position = MultiDocsForm.At(main, "new Circle(", 6);
			menu.Show(main, Point.Empty);
			// Clicking Find Declaration switches to child2.txt and puts the caret at the start of
			// "public class Circle".
			declaration.PerformClick();
			menu.Close();
			Assert.Equal("child2.txt", md.Tabs.SelectedTab.Text);
			Assert.Equal(MultiDocsForm.At(md.Active, "public class Circle"), md.Active.Position);
		}

		[Fact]
		public void FindReferenceOutlinesUsesInTheActiveDocument()
		{
			// The list is read once, so the counts below rely on the form refilling this same
			// instance.
			var references = md.Get<IList<SyntaxNode>>("references");
			var find = md.Get<ToolStripMenuItem>("cmFindReference");
			var main = md.Select(2);
			// Offset 1 puts the caret inside shapes in "shapes.Add".
			main.Position = MultiDocsForm.At(main, "shapes.Add", 1);
			find.PerformClick();
			Assert.Equal(6, references.Count);
			Point box = main.TextToScreen(MultiDocsForm.At(main, "shapes.Add"));
			Func<Color, bool> navy = c => c.ToArgb() == Color.Navy.ToArgb();
			// A navy pixel two pixels right of that use's left edge shows its outline.
			Assert.True(MultiDocsForm.Find(main, new Rectangle(box.X + 2, box.Y, 1, 1), navy));

			var child2 = md.Select(1);
			child2.Position = MultiDocsForm.At(child2, "Radius * Radius");
			find.PerformClick();
			Assert.Equal(6, references.Count);
			// From Radius in child2.txt, all six references come from that file.
			Assert.All(references, r => Assert.Equal(child2.Source.FileName, r.SyntaxTree.FilePath));
			md.Select(2);
			// Back on main.txt the outline is gone; seconds 0 checks a single paint.
			Assert.False(MultiDocsForm.Find(main, new Rectangle(box.X + 2, box.Y, 1, 1), navy, 0));
		}

		[Fact]
		public void CtrlFFindsInAllDocumentsAndWraps()
		{
			var main = md.Select(2);
			main.Position = Point.Empty;
			var dialog = (Form)main.SearchDialog;
			var found = new List<string>();
			EventHandler shown = null;
			// Runs once the dialog is visible. It first unsubscribes itself so later dialogs are
			// not driven. It then puts "Bounds" in every text box and clicks Find Next four times,
			// noting the tab and line after each click.
			shown = (s, e) =>
			{
				dialog.Shown -= shown;
				foreach (Control c in dialog.Controls)
					if (c is TextBox)
						c.Text = "Bounds";
				for (int i = 0; i < 4; i++)
				{
					foreach (Control c in dialog.Controls)
						if (c.Text == "Find Next")
							((Button)c).PerformClick();
					found.Add(md.Tabs.SelectedTab.Text + ":" + md.Active.Position.Y);
				}
				dialog.Close();
			};
			dialog.Shown += shown;
			// The assertions run after Execute returns, so they rely on the handler having
			// finished by then.
			main.KeyList.Execute(Keys.Control | Keys.F);
			Assert.Equal(4, found.Count);
			Assert.Equal("main.txt:20", found[0]);
			Assert.Equal(new[] { "child1.txt:26", "child2.txt:18" }, new SortedSet<string>(found.GetRange(1, 2)));
			Assert.Equal("main.txt:20", found[3]);
		}

		[Fact]
		public void BookmarkKeyWalksAllDocuments()
		{
			var main = md.Select(2);
			// From main's last line, F2 moves on to child1, child2 and back to main, each time
			// landing on a bookmarked line.
			main.Position = new Point(0, main.Lines.Count - 1);
			var tabs = new List<string>();
			for (int i = 0; i < 3; i++)
			{
				md.Active.KeyList.Execute(Keys.F2);
				tabs.Add(md.Tabs.SelectedTab.Text);
				Assert.True(md.Active.Source.BookMarks.IsBookMark(md.Active.Position.Y));
			}
			Assert.Equal(new[] { "child1.txt", "child2.txt", "main.txt" }, tabs);
			// Shift+F2 from main goes back to child2.
			md.Active.KeyList.Execute(Keys.Shift | Keys.F2);
			Assert.Equal("child2.txt", md.Tabs.SelectedTab.Text);
		}
	}
}
