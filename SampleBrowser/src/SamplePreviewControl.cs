/*
 * Preview pane for one sample: a caption and description above, and a bottom strip with a Run link
 * and two Visual Studio link labels. The parameterless constructor lays out the child controls.
 * The five-argument constructor then sets their text and attaches links, storing each target path
 * as the link's data. Each link is enabled only when its target file exists or ends in ".exe".
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.IO;

#endregion

namespace SampleBrowser
{
	/// <summary>
	/// Summary description for SamplePreviewControl.
	/// </summary>
	public class SamplePreviewControl : System.Windows.Forms.Control
	{
		const int cExeIndex = 0;
		Panel pnMain = new Panel();
		Splitter splitter = new Splitter();
		public Panel pnSample = new Panel();
		public Panel pnRun = new Panel();
		public Label laCaption = new Label();
		public Label laDescription = new Label();
		Label laOpen = new Label();
		Label laVisualStudio2003 = new Label();
		Label laVisualStudio2005 = new Label();
		public LinkLabel llRun = new LinkLabel();
		public LinkLabel llVisualStudio2003 = new LinkLabel();
		public LinkLabel llVisualStudio2005 = new LinkLabel();

		public SamplePreviewControl()
		{
			InitializeComponents();
		}

		void InitializeComponents()
		{
			Width = 500;
			Height = 300;
			// pnMain fills the whole control, so with Opaque set the control's own background is
			// never drawn; only the child panels show.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
			pnMain.Parent = this;
			pnMain.BackColor = SampleConsts.defaultBackColor;
			pnMain.Dock = DockStyle.Fill;
			pnMain.BorderStyle = BorderStyle.Fixed3D;
			pnSample.Parent = pnMain;
			pnSample.BackColor = SampleConsts.defaultBackColor;
			pnSample.Dock = DockStyle.Fill;
			// pnRun takes the bottom 80 pixels and pnSample fills the space above it.
			pnRun.Parent = pnMain;
			pnRun.BackColor = SampleConsts.defaultBackColor;
			pnRun.Dock = DockStyle.Bottom;
			pnRun.Height = 80;
			// The splitter sits inside pnRun, as a 3-pixel line across the top of the run strip.
			splitter.Dock = DockStyle.Top;
			splitter.Height = 3;
			splitter.BorderStyle = BorderStyle.FixedSingle;
			splitter.Parent = pnRun;
			laDescription.Parent = pnSample;
			laDescription.AutoSize = false;
			laDescription.BackColor = SampleConsts.defaultBackColor;
			laDescription.TextAlign = ContentAlignment.TopLeft;
			laDescription.Dock = DockStyle.Fill;
			laCaption.Parent = pnSample;
			laCaption.AutoSize = false;
			laCaption.BackColor = SampleConsts.defaultBackColor;
			laCaption.TextAlign = ContentAlignment.MiddleCenter;
			laCaption.Dock = DockStyle.Top;
			laCaption.Height = 28;
			laCaption.Font = new Font("Tahoma", 13);
			// Headers sit at y 16 and links at y 40, in columns at x 16, 136 and 280.
			laOpen.Parent = pnRun;
			laOpen.AutoSize = true;
			laOpen.BackColor = SampleConsts.defaultBackColor;
			laOpen.TextAlign = ContentAlignment.TopLeft;
			laOpen.Location = new Point(16, 16);
			laOpen.Text = "Open:";
			laVisualStudio2003.Parent = pnRun;
			laVisualStudio2003.AutoSize = true;
			laVisualStudio2003.BackColor = SampleConsts.defaultBackColor;
			laVisualStudio2003.TextAlign = ContentAlignment.TopLeft;
			laVisualStudio2003.Location = new Point(136, 16);
			laVisualStudio2003.Text = "Visual Studio 2003";
			laVisualStudio2005.Parent = pnRun;
			laVisualStudio2005.AutoSize = true;
			laVisualStudio2005.BackColor = SampleConsts.defaultBackColor;
			laVisualStudio2005.TextAlign = ContentAlignment.TopLeft;
			laVisualStudio2005.Location = new Point(280, 16);
			laVisualStudio2005.Text = "Visual Studio 2005";
			llRun.Parent = pnRun;
			llRun.AutoSize = true;
			llRun.BackColor = SampleConsts.defaultBackColor;
			llRun.TextAlign = ContentAlignment.TopLeft;
			llRun.Location = new Point(16, 40);
			llRun.Name = "Run";
			llVisualStudio2003.Parent = pnRun;
			llVisualStudio2003.AutoSize = true;
			llVisualStudio2003.BackColor = SampleConsts.defaultBackColor;
			llVisualStudio2003.TextAlign = ContentAlignment.TopLeft;
			llVisualStudio2003.Location = new Point(136, 40);
			llVisualStudio2003.Name = "VisualStudio2003";
			llVisualStudio2005.Parent = pnRun;
			llVisualStudio2005.AutoSize = true;
			llVisualStudio2005.BackColor = SampleConsts.defaultBackColor;
			llVisualStudio2005.TextAlign = ContentAlignment.TopLeft;
			llVisualStudio2005.Location = new Point(280, 40);
			llVisualStudio2005.Name = "VisualStudio2005";
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public SamplePreviewControl(string caption, string description, string runText, ArrayList links, string buildFile) : this()
		{
			laCaption.Text = caption;
			laDescription.Text = description;
			llRun.Text = "Run";
			llRun.Tag = buildFile;
			llVisualStudio2003.Text = SampleConsts.defaultVisualStudioText;
			llVisualStudio2005.Text = SampleConsts.defaultVisualStudioText;
			int index = 0;
			SetupLinks(llRun, runText, llRun.Text, ref index);
			SetupLinks(llVisualStudio2003, links);
			SetupLinks(llVisualStudio2005, links);
		}

		/// <summary>
		/// Splits the label text on '|' and pairs piece i with links[i]. Links beyond the pieces
		/// are ignored, and pieces without a link stay plain. links must not be null. Example: "C#
		/// | VB" gives "C# " and " VB".
		/// </summary>
		void SetupLinks(LinkLabel label, ArrayList links)
		{
			string labelText = label.Text;
			string[] labelSplit = labelText.Split('|');
			int index = 0;
			for (int i=0; i<links.Count; i++)
				if (i < labelSplit.Length)
					SetupLinks(label, (string)links[i], labelSplit[i], ref index);
		}

		/// <summary>
		/// index is where this piece starts in the full label text; the link skips leading
		/// whitespace and covers the trimmed piece. For " VB" in "C# | VB", index is 4 and leading
		/// is 1, so the link starts at 5 with length 2. link must be a non-empty path for FileInfo.
		/// </summary>
		void SetupLinks(LinkLabel label, string link, string labelText, ref int index)
		{
			int leading = labelText.Length - labelText.TrimStart(new char[]{}).Length;
			label.Links.Add(index + leading, labelText.Trim().Length, link);
			// The link starts disabled. The ".exe" check is case-sensitive, so ".EXE" only enables
			// the link if the file exists.
			label.Links[label.Links.Count-1].Enabled = false;
			FileInfo fi = new FileInfo(link);
			if (fi.Exists || fi.Extension.Equals(".exe"))
			{
				label.Links[label.Links.Count-1].Enabled = true;
			}
			// The +1 steps past the '|' separator, so after "C# " index goes from 0 to 4.
			index += labelText.Length + 1;
		}
	}
}
