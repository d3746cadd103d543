/*
 * Drives the sample browser's main form through its private fields, found by reflection. Each test
 * gets a fresh instance whose constructor does the same setup. It makes a private temp folder,
 * provides the config file, points TMPDIR at the folder, sets the data directory and shows the
 * form. Dispose undoes all of it. Helper programs under stubs write their logs into that folder,
 * and Log waits for them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using SampleBrowser;
using VelneNo.Editor;
using Xunit;

namespace VelneNo.Tests
{
	// The SampleBrowser form as Program shows it, reading the repository's SampleBrowser data; the outside
	// programs are the stand-ins in stubs/, whose logs go to a private temp folder.
	public class SampleBrowserTests : IDisposable
	{
		/// <summary>
		/// Walks up from the test binaries until a directory holding a SampleBrowser folder is
		/// found.
		/// </summary>
		static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
		static readonly string Data = Path.Combine(Root, "SampleBrowser");
		/// <summary>
		/// A fresh GUID per instance keeps each test's logs apart.
		/// </summary>
		readonly string temp = Path.Combine(Path.GetTempPath(), "sbtest-" + Guid.NewGuid().ToString("N"));
		// Form1 asks for <ProductName>.cfg: under the test host ProductName is empty, so the test
		// gives it a copy of SampleBrowser.cfg beside the original, where the index paths resolve.
		readonly string cfg = Path.Combine(Data, Application.ProductName + ".cfg");
		/// <summary>
		/// True only when the constructor made the config copy, so Dispose deletes no file it did
		/// not create.
		/// </summary>
		readonly bool ownCfg;
		static readonly string[] Vars = { "TMPDIR", "PATH", "MONO_REGISTRY_PATH" };
		/// <summary>
		/// Field initializers run before the constructor body, so these are the values from before
		/// TMPDIR is changed; restoring a null removes the variable.
		/// </summary>
		readonly string[] saved = Vars.Select(Environment.GetEnvironmentVariable).ToArray();
		readonly Form1 form = new Form1();

		static string FindRoot(string dir)
		{
			while (!Directory.Exists(Path.Combine(dir, "SampleBrowser")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			return dir;
		}

		public SampleBrowserTests()
		{
			Directory.CreateDirectory(temp);
			ownCfg = !File.Exists(cfg);
			if (ownCfg)
				File.Copy(Path.Combine(Data, "SampleBrowser.cfg"), cfg);
			Environment.SetEnvironmentVariable("TMPDIR", temp);
			// Set before Show so the form is first shown with the repository's data directory.
			typeof(Form1).GetField("_dataDirectory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, Data);
			form.Show();
			// Lets queued window messages run before a test reads the controls.
			Application.DoEvents();
		}

		public void Dispose()
		{
			form.Dispose();
			for (int i = 0; i < Vars.Length; i++)
				Environment.SetEnvironmentVariable(Vars[i], saved[i]);
			if (ownCfg)
				File.Delete(cfg);
			Directory.Delete(temp, true);
		}

		/// <summary>
		/// Reads a private instance field of the form by name; an unknown name leaves GetField null
		/// and the cast call throws.
		/// </summary>
		T Get<T>(string name)
		{
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		string[] Log(string name)
		{
			string file = Path.Combine(temp, name);
			// The stand-in may have created the file before its line is written.
			for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).EndsWith("\n")); i++)
				System.Threading.Thread.Sleep(100);
			return File.ReadAllLines(file);
		}

		static bool Started(Process process, params string[] parts)
		{
			// Linux command line from /proc; each part must occur in it, and a process that has
			// gone away yields false.
			try { return parts.All(File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains); }
			catch (IOException) { return false; }
		}

		[Fact]
		public void StartShowsTheExpandedTreeWithTheFirstSampleSelected()
		{
			TreeView tree = Get<TreeView>("BrowserTreeView");
			// The first top-level node is "Demos", shown expanded with its first sample selected
			// and captioned.
			Assert.Equal("Demos", tree.Nodes[0].Text);
			Assert.True(tree.Nodes[0].IsExpanded);
			Assert.Equal("Multiple Documents", tree.Nodes[0].Nodes[0].Text);
			Assert.Same(tree.Nodes[0].Nodes[0], tree.SelectedNode);
			Assert.Equal("Multiple Documents", Get<Label>("laCaption").Text);
		}

		[Fact]
		public void SelectingShowsTheSampleAndAPageKeepsIt()
		{
			TreeView tree = Get<TreeView>("BrowserTreeView");
			TreeNode page = tree.Nodes[0], sample = page.Nodes[0];
			tree.SelectedNode = page;
			tree.SelectedNode = sample;
			// Expected texts come from the sample's own item file, so the test follows that data.
			XElement item = XDocument.Load(Path.Combine(Root, "MultiDocs", "samplebrowser_item.xml")).Root;
			SyntaxEdit note = Get<SyntaxEdit>("seNote");
			Assert.Equal(item.Element("description").Value, Get<Label>("laDescription").Text);
			Assert.Equal("Note:" + item.Element("note").Value, note.Text);
			Assert.True(note.ReadOnly && note.WordWrap && note.Visible);
			Assert.NotNull(Get<PictureBox>("pbSample").Image);
			// Pages use image 0 and samples image 2; selecting the page again leaves the sample's
			// image unchanged.
			Assert.Equal(new[] { 0, 2 }, new[] { page.ImageIndex, sample.ImageIndex });
			// Only the demo and the VS2012 C# project exist.
			string[] buttons = { "RunDemoButton", "cs2012Button", "vb2012Button", "cs2010Button", "vb2010Button", "cs2008Button", "vb2008Button", "cs2005Button", "vb2005Button" };
			Assert.Equal(new[] { true, true, false, false, false, false, false, false, false }, buttons.Select(b => Get<Button>(b).Enabled).ToArray());
			tree.SelectedNode = page;
			Assert.Equal(item.Element("caption").Value, Get<Label>("laCaption").Text);
			Assert.Equal(2, sample.ImageIndex);
		}

		[Fact]
		public void RunDemoStartsTheSampleExecutable()
		{
			// Snapshot of existing process ids, so only processes started by the click are
			// examined.
			int[] before = Process.GetProcesses().Select(p => p.Id).ToArray();
			Get<Button>("RunDemoButton").PerformClick();
			// Until the child has exec'd, its command line is still the test host's.
			Process demo = null;
			// Polls up to 50 × 100 ms for a new process whose command line names both the
			// repository root and MultiDocs.exe.
			for (int i = 0; i < 50 && demo == null; i++, System.Threading.Thread.Sleep(100))
				demo = Process.GetProcesses().Where(p => !before.Contains(p.Id)).FirstOrDefault(p => Started(p, Root, "MultiDocs.exe"));
			Assert.NotNull(demo);
			// Running, not failing to load its libraries beside it.
			Assert.False(demo.WaitForExit(5000));
			demo.Kill();
		}

		[Fact]
		public void VisualStudioButtonsOpenTheProjectInTheIdeFromTheRegistry()
		{
			// Mono reads MONO_REGISTRY_PATH at its first registry access.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", temp);
			// Before the IDE is registered, a click tells that it is not installed.
			string shown = null;
			// PerformClick blocks in the modal message box; this timer runs inside that loop,
			// records the box's title and closes it.
			var timer = new Timer { Interval = 100 };
			timer.Tick += delegate
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Modal);
				if (box != null)
				{
					shown = box.Text;
					box.Close();
				}
			};
			timer.Start();
			Get<Button>("cs2012Button").PerformClick();
			timer.Dispose();
			Assert.Equal(form.Text, shown);
			Assert.False(File.Exists(Path.Combine(temp, "devenv-stub.log")));
			Process.Start(new ProcessStartInfo("sh", Path.Combine(Root, "stubs", "register-devenv.sh")) { UseShellExecute = false }).WaitForExit();
			string[] buttons = { "cs2012Button", "vb2012Button", "cs2010Button", "vb2010Button", "cs2008Button", "vb2008Button", "cs2005Button", "vb2005Button" };
			foreach (string name in buttons)
			{
				Button button = Get<Button>(name);
				// Buttons for missing projects start disabled, so each is enabled by hand; its
				// click should log "devenv: open" followed by the button's Tag.
				button.Enabled = true;
				button.PerformClick();
				string[] log = Log("devenv-stub.log");
				Assert.Equal("devenv: open " + button.Tag, log[log.Length - 1]);
				// Deleting the log makes the next Log call wait for a new line.
				File.Delete(Path.Combine(temp, "devenv-stub.log"));
			}
		}

		[Fact]
		public void CompanyLinkOpensTheAddressAndCloseClosesTheWindow()
		{
			// Puts the stubs folder first on PATH so the link opens through the program found
			// there.
			Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
			LinkLabel link = Get<LinkLabel>("llCompanyInfo");
			// OnLinkClicked is protected, so it is invoked by reflection with the first link.
			typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
			Assert.Equal(new[] { "xdg-open: open http://www.editorvendor.example" }, Log("xdg-open-stub.log"));
			Get<Button>("btClose").PerformClick();
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void PreviewControlEnablesLinksWhoseTargetExistsOrIsAnExe()
		{
			string project = Path.Combine(Root, "MultiDocs", "MultiDocs2012.csproj");
			// One listed project exists and one does not; Demo.exe is not checked for existence.
			var control = new SamplePreviewControl("Caption", "Description", "Demo.exe", new ArrayList { project, "Missing.vbproj" }, project);
			form.Controls.Add(control);
			control.BringToFront();
			Application.DoEvents();
			Assert.Equal(new[] { "Caption", "Description", "Run" }, new[] { control.laCaption.Text, control.laDescription.Text, control.llRun.Text });
			Assert.True(control.llRun.Links[0].Enabled);
			// The 2005 label holds one link per project: the existing project's link is enabled,
			// the missing one's is not, starting at characters 0 and 5.
			Assert.Equal(new[] { true, false }, control.llVisualStudio2005.Links.Cast<LinkLabel.Link>().Select(l => l.Enabled).ToArray());
			Assert.Equal(new[] { 0, 5 }, control.llVisualStudio2005.Links.Cast<LinkLabel.Link>().Select(l => l.Start).ToArray());
		}
	}
}
