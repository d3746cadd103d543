using System.Drawing;
using System.Windows.Forms;

namespace VelneNo.Editor.Dialogs
{
	/// <summary>
	/// A plain modal search dialog: the text to find, Match case, Find Next and Close. Find Next
	/// selects the next match in the editor (through its shared search) or says that there is
	/// none.
	/// </summary>
	public class SearchModalDialog : Form, ISearchDialog
	{
		private readonly TextBox tbFind = new TextBox();
		private readonly CheckBox chMatchCase = new CheckBox();
		private readonly Label laStatus = new Label();
		private ISearch search;

		public SearchModalDialog()
		{
			Text = "Find";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 110);
			var laFind = new Label { Text = "Find what:", Location = new Point(10, 14), AutoSize = true };
			tbFind.SetBounds(80, 10, 170, 22);
			chMatchCase.Text = "Match case";
			chMatchCase.SetBounds(80, 40, 170, 22);
			laStatus.SetBounds(10, 80, 250, 22);
			var btFind = new Button { Text = "Find Next", Bounds = new Rectangle(265, 9, 85, 25) };
			var btClose = new Button { Text = "Close", Bounds = new Rectangle(265, 40, 85, 25), DialogResult = DialogResult.Cancel };
			btFind.Click += delegate { FindNext(); };
			Controls.AddRange(new Control[] { laFind, tbFind, chMatchCase, laStatus, btFind, btClose });
			AcceptButton = btFind;
			CancelButton = btClose;
		}

		/// <summary>
		/// Shows the dialog modally for search.
		/// </summary>
		public DialogResult Execute(ISearch search)
		{
			this.search = search;
			chMatchCase.Checked = (search.SearchOptions & SearchOptions.CaseSensitive) != 0;
			laStatus.Text = string.Empty;
			tbFind.SelectAll();
			return ShowDialog(search is Control ? ((Control)search).FindForm() : null);
		}

		internal bool FindNext()
		{
			search.SearchOptions = chMatchCase.Checked ? search.SearchOptions | SearchOptions.CaseSensitive
				: search.SearchOptions & ~SearchOptions.CaseSensitive;
			bool found = search.FindNext(tbFind.Text);
			laStatus.Text = found ? string.Empty : "\"" + tbFind.Text + "\" was not found.";
			if (search is Control)
				((Control)search).Invalidate();
			return found;
		}
	}
}
