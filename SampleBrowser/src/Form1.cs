/*
 * Builds a sample browser window. On load it looks for a .cfg file named after the product, first
 * in the startup folder and then two folders up. It reads the index XML file that the .cfg names
 * and fills a two-level tree with category pages and their sample items. Each sample's details
 * come from its own XML file and are stored as a SampleInfo in the tree node's Tag. Selecting a
 * node shows that sample's text and image and enables the buttons whose target files exist,
 * keeping each path in the button's Tag. A click later reads that Tag back and either starts the
 * executable or opens the project in the IDE found through the registry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using VelneNo.Demo.Common;

namespace SampleBrowser
{
    /// <summary>
    /// The main window, which is both the data loader and the UI. All tree and button state lives
    /// in its controls' Tag properties and in _selectedNode.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        // general methods

        #region environment variables helper

        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        public static extern bool SetEnvironmentVariable(string lpName, string lpValue);
        // Need to set the following MACROs
        private const string sVisualStudioIDEPath = @"Software\Microsoft\VisualStudio\";
        private const string sVisualStudioFrameworkPath = @"Software\Microsoft\.NETFramework\";
        private const string SystemEnvironmentRegistryKey = @"System\CurrentControlSet\Control\Session Manager\Environment";
        #endregion

        // member fields
        private string _dataDirectory = System.Windows.Forms.Application.StartupPath;
        private string _vs2008SdkPath = string.Empty;
        private string _vs2008FrameworkPath = string.Empty;
        private string _vs2008IdePath = string.Empty;
        private string _vs2005SdkPath = string.Empty;
        private string _vs2005FrameworkPath = string.Empty;
        private string _vs2005IdePath = string.Empty;

        /// <summary>
        /// Maps each IDE version to the full devenv.exe path already found for it. Only successful
        /// lookups are stored, so a version that is missing from the registry is looked up again on
        /// every request.
        /// </summary>
        private readonly Dictionary<VisualStudioVersion, string> _devEnvPathCache = new Dictionary<VisualStudioVersion, string>();


        #region BrowserTreeView Sample Item Properties
        /// <summary>
        /// Indexes into imageList1, which the tree uses. Categories switch between the open and
        /// closed folder images, and samples switch between the selected and plain images.
        /// RunDemoButton uses index 4 of the same list.
        /// </summary>
        private const int OpenFolderImageIndex = 0;
        private const int CloseFolderImageIndex = 1;
        private const int SampleNodeSelectedImageIndex = 2;
        private const int SampleNodeImageIndex = 3;
        private const string DefaultSampleImageFileName = "samplebrowser_preview.png";
        #endregion
        /// <summary>
        /// The sample node that was selected last. It stays set while the user clicks that sample's
        /// own category, so the sample keeps its highlight image; clicking any other category
        /// clears it.
        /// </summary>
        private System.Windows.Forms.TreeNode _selectedNode;


        #region Constructor
        /// <summary>
        /// Fonts are applied after InitializeComponent because the controls they change must
        /// already exist.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            FontsHelper.SetModernFont(this);
            FontsHelper.AlterControlFontStyle(this.laDescription, FontStyle.Bold);
            FontsHelper.SetMonospaceFont(this.seNote);
        }
        #endregion

        #region CompanyInfo logo stuff
        /// <summary>
        /// Puts the link label right after the "Visit our site" label. It makes the link's whole
        /// text clickable and stores the address as LinkData, which llCompanyInfo_LinkClicked reads
        /// back.
        /// </summary>
        private void InitializeCompanyInfo()
        {
            llCompanyInfo.Left = laVisitOurSite.Right;
            pbCompany.Image = ilEmblema.Images[0];
            llCompanyInfo.Links.Add(0, llCompanyInfo.Text.Length, "http://www.editorvendor.example");
        }
        #endregion

        #region event handlers
        /// <summary>
        /// If no .cfg file is found in the startup folder, the lookup is retried two folders
        /// higher, for example from bin\Debug back up to the project folder. The result of the
        /// second attempt is not checked, so if it also finds nothing the tree stays empty.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.InitializeCompanyInfo();
            if (LoadContent() == false)
            {
                _dataDirectory = _dataDirectory + @"\..\..";                
                LoadContent();
            }
        }
        #endregion

        #region LoadContent
        /// <summary>
        /// Returns true as soon as the .cfg file exists, even if it names no index file or a
        /// missing one. Only a missing .cfg triggers the caller's fallback. For a startup folder
        /// C:\App with product name SampleBrowser, the file sought is C:\App\SampleBrowser.cfg.
        /// </summary>
        private bool LoadContent()
        {
            string startUpCfgName = String.Format("{0}\\{1}.cfg", _dataDirectory, System.Windows.Forms.Application.ProductName);
            if (File.Exists(startUpCfgName))
            {
                //load content from cfg file
                string indexFileName = GetIndexFileNameFromCfgFile(startUpCfgName);
                //make a full path of  indexFileName
                indexFileName = String.Format("{0}\\{1}", _dataDirectory, indexFileName);
                LoadContentFromIndexFile(indexFileName);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Searches depth-first: it checks each node, then its descendants, then moves on to the
        /// next sibling. It returns the first node whose name matches nodeName, ignoring case, or
        /// null if none does. Because siblings are searched too, a call that starts at
        /// doc.FirstChild gets past a leading XML declaration to the document element. When called
        /// with a page node, though, the search also continues into the pages that follow it.
        /// </summary>
        private XmlNode FindChildNodeByTagName(XmlNode root, string nodeName)
        {
            XmlNode it = root;
            XmlNode rst = null;
            while (it != null)
            {
                if (it.Name.Equals(nodeName, StringComparison.OrdinalIgnoreCase))
                {
                    return it;
                }

                if (it.HasChildNodes)
                {
                    rst = FindChildNodeByTagName(it.FirstChild, nodeName);
                }

                if (rst != null && rst.Name.Equals(nodeName, StringComparison.OrdinalIgnoreCase))
                {
                    return rst;
                }

                it = it.NextSibling;
            }
            return null;
        }
        /// <summary>
        /// Returns the text of the first IndexFile element found anywhere in the .cfg, or an empty
        /// string if there is none. The caller treats that text as a path relative to
        /// _dataDirectory.
        /// </summary>
        private string GetIndexFileNameFromCfgFile(string cfgFileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, any external DTD or entity referenced in the file is not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(cfgFileName);

            string indexFile = string.Empty;
            XmlNode node = FindChildNodeByTagName(doc.FirstChild, "IndexFile");
            if (node != null)
            {
                indexFile = node.InnerText;
            }
            return indexFile;
        }
        /// <summary>
        /// Only the direct Page children of the first Pages element are loaded; other child nodes
        /// such as whitespace or comments are skipped. If the index file does not exist, nothing is
        /// added and no error is raised.
        /// </summary>
        private void LoadContentFromIndexFile(string indexFileName)
        {
            // Load the Index.XML File
            if (System.IO.File.Exists(indexFileName))
            {
                // Load All Pages
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(indexFileName);
                XmlNode pages = FindChildNodeByTagName(doc.FirstChild, "Pages");
                if (pages != null)
                {
                    pages = pages.FirstChild;
                    while (pages != null)
                    {
                        if (pages.Name.Equals("Page", StringComparison.OrdinalIgnoreCase))
                        {
                            LoadPageFromIndexXmlNode(pages);
                        }
                        pages = pages.NextSibling;
                    }
                }
                // Selecting the first sample of the first category raises AfterSelect, so the
                // detail panel is filled at startup. If there are no categories, or the first one
                // is empty, the panel stays hidden.
                BrowserTreeView.ExpandAll();
                if (BrowserTreeView.Nodes.Count > 0 && (BrowserTreeView.Nodes[0].Nodes.Count > 0))
                {
                    BrowserTreeView.SelectedNode = BrowserTreeView.Nodes[0].Nodes[0];
                }
            }
        }

        /// <summary>
        /// Adds one category node for a Page element. A page without a name attribute is skipped
        /// entirely, along with all of its items. The MainPath text, if present, is passed down as
        /// a semicolon-separated list of folders in which to look for each item.
        /// </summary>
        private void LoadPageFromIndexXmlNode(XmlNode root)
        {
            XmlNode node = root.Attributes.GetNamedItem("name");
            // Create PageItem Node then add it to the TreeView
            if (node != null)
            {
                TreeNode pageNode = new TreeNode(node.Value);
                pageNode.SelectedImageIndex = OpenFolderImageIndex;
                pageNode.ImageIndex = CloseFolderImageIndex;
                BrowserTreeView.Nodes.Add(pageNode);

                //check if it has "MainPath" element
                XmlNode mainpathNode = FindChildNodeByTagName(root, "MainPath");
                string mainpath = (mainpathNode != null ? mainpathNode.InnerText : string.Empty);

                XmlNode items = FindChildNodeByTagName(root, "Items");
                XmlNode sampleNode;
                if (items != null)
                {
                    sampleNode = items.FirstChild;
                    while (sampleNode != null)
                    {
                        if (sampleNode.Name.Equals("Item", StringComparison.OrdinalIgnoreCase))
                        {
                            LoadSampleFromIndexXmlNode(pageNode, sampleNode, mainpath);
                        }
                        sampleNode = sampleNode.NextSibling;
                    }
                }
            }
        }
        /// <summary>
        /// IntPtr is 8 bytes only in a 64-bit process.
        /// </summary>
        private bool Is64BitProcess()
        {
            return IntPtr.Size == 8;
        }


        
        /// <summary>
        /// Maps the version to its registry number and reads InstallDir under the HKLM VisualStudio
        /// key for that number. A 64-bit process reads the Wow6432Node branch directly, because the
        /// IDE registers in the 32-bit view that a 32-bit process is redirected to automatically.
        /// An enum value outside the four listed throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetDevEnvPath(VisualStudioVersion version)
        {
            string result;
            if (!_devEnvPathCache.TryGetValue(version, out result))
            {
                string verString;
                switch (version)
                {
                    case VisualStudioVersion.VS2005:
                        verString = "8.0";
                        break;
                    case VisualStudioVersion.VS2008:
                        verString = "9.0";
                        break;
                    case VisualStudioVersion.VS2010:
                        verString = "10.0";
                        break;
                    case VisualStudioVersion.VS2012:
                        verString = "11.0";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("version");
                }
                string executableDir;
                if (Is64BitProcess())
                {
                    executableDir = (string)Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\VisualStudio\{0}\", verString), "InstallDir", null);
                }
                else
                {
                    executableDir = (string)Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\{0}\", verString), "InstallDir", null);
                }
                // If the key or InstallDir value is absent, GetValue returns null and so does this.
                // Nothing is cached then, so the next call looks it up again.
                if (executableDir == null)
                    return null;
                result = System.IO.Path.Combine(executableDir, @"devenv.exe");
                _devEnvPathCache.Add(version, result);
            }
            return result;
        }

        

        /// <summary>
        /// Reads the per-sample XML file into a SampleInfo and adds it under the given category.
        /// SamplePath starts as the folder that holds the file. The child elements are read in
        /// document order, so their order matters. "executable" uses SamplePath and SampleName as
        /// they are at that moment, so it must come after "name" and "path". A "path" that comes
        /// after "image" resets the image to the default file. Element names are matched without
        /// regard to case, and unknown elements are ignored.
        /// </summary>
        private void LoadSampleFromSampleItemXmlFile(string sampleItemFileName, TreeNode treeViewParentNode)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(sampleItemFileName);
            XmlNode root = FindChildNodeByTagName(doc.FirstChild, "Item");
            if (root == null)
            {
                // A file without an Item element adds no node.
                return;
            }
            SampleInfo info = new SampleInfo();

            // default sample path 
            info.SamplePath = Path.GetDirectoryName(sampleItemFileName);
            info.ImageFileName = String.Format("{0}\\{1}", info.SamplePath, DefaultSampleImageFileName); //default sample image file

            string csharpPath = string.Empty;
            string vbPath = string.Empty;


            root = root.FirstChild;
            while (root != null)
            {
                switch (root.Name.ToLower())
                {
                    case "name":
                        info.SampleName = root.InnerText;
                        break;
                    case "path":
                        // Path text is appended to the item's own folder with no separator added
                        // at its end. For example, folder D:\S\Editor with path Demo gives
                        // D:\S\Editor\Demo.
                        info.SamplePath = String.Format("{0}\\{1}", info.SamplePath, root.InnerText);
                        info.ImageFileName = String.Format("{0}\\{1}", info.SamplePath, DefaultSampleImageFileName);
                        break;
                    case "executable":
                        // The element text is a subfolder prefix placed before the sample name.
                        // With SamplePath D:\S\Editor, text bin\ and name Viewer, this gives
                        // D:\S\Editor\bin\Viewer.exe.
                        info.ExecutablePath = String.Format("{0}\\{1}{2}.exe", info.SamplePath, root.InnerText, info.SampleName);
                        break;
                    case "csharp":
                        csharpPath = root.InnerText;
                        break;
                    case "vb.net":
                        vbPath = root.InnerText;
                        break;
                    case "caption":
                        info.Caption = root.InnerText;
                        break;
                    case "description":
                        info.Description = root.InnerText;
                        break;
                    case "note":
                        info.Note = root.InnerText;
                        break;
                    case "image":
                        info.ImageFileName = String.Format("{0}\\{1}", info.SamplePath, root.InnerText); ;
                        break;
                }

                root = root.NextSibling;
            }

            // Project paths are built once, after the loop, from the final SamplePath and
            // SampleName. The language folder text is inserted as a prefix, so it needs its own
            // trailing backslash. For example, D:\S\Editor, CSharp\ and Viewer give
            // D:\S\Editor\CSharp\Viewer2008.csproj. If a language element is absent, its prefix is
            // empty and the project is looked for directly in SamplePath.
            info.Cs2005ProjectPath = String.Format("{0}\\{1}{2}2005.csproj", info.SamplePath, csharpPath, info.SampleName);
            info.Vb2005ProjectPath = String.Format("{0}\\{1}{2}2005.vbproj", info.SamplePath, vbPath, info.SampleName);
            info.Cs2008ProjectPath = String.Format("{0}\\{1}{2}2008.csproj", info.SamplePath, csharpPath, info.SampleName);
            info.Vb2008ProjectPath = String.Format("{0}\\{1}{2}2008.vbproj", info.SamplePath, vbPath, info.SampleName);
            info.Cs2010ProjectPath = String.Format("{0}\\{1}{2}2010.csproj", info.SamplePath, csharpPath, info.SampleName);
            info.Vb2010ProjectPath = String.Format("{0}\\{1}{2}2010.vbproj", info.SamplePath, vbPath, info.SampleName);
            info.Cs2012ProjectPath = String.Format("{0}\\{1}{2}2012.csproj", info.SamplePath, csharpPath, info.SampleName);
            info.Vb2012ProjectPath = String.Format("{0}\\{1}{2}2012.vbproj", info.SamplePath, vbPath, info.SampleName);

            AddSample(treeViewParentNode, info);
        }

        /// <summary>
        /// Tries each MainPath entry in order and loads the first candidate file that exists. An
        /// empty MainPath splits into a single empty entry, so the item path is then tried directly
        /// under _dataDirectory. With MainPath Demos\;More\ and path Editor\, it tries
        /// _dataDirectory\Demos\Editor\samplebrowser_item.xml first. Nothing is added if no
        /// candidate exists, or if the Item has no path attribute.
        /// </summary>
        private void LoadSampleFromIndexXmlNode(TreeNode treeViewParentNode, XmlNode sampleNode, string suggestedDemoPaths)
        {
            XmlNode pathNode = sampleNode.Attributes.GetNamedItem("path");
            if (pathNode == null)
            {
                return;
            }
             
            //if suggestedDemoPaths is not empty, try fallowing suggested Demo paths
            String[] demoPathList = suggestedDemoPaths.Split(';');
            string sampleItemFileName = null;
            for (int i = 0; i < demoPathList.Length; i++)
            {
                string fileName = String.Format("{0}\\{1}{2}{3}", _dataDirectory, demoPathList[i], pathNode.Value, "samplebrowser_item.xml");

                if (System.IO.File.Exists(fileName))
                {
                    sampleItemFileName = fileName;
                    break;
                }
            }

            // Create SampleItem Node then add it to the parent node
            if (sampleItemFileName != null)
            {
                LoadSampleFromSampleItemXmlFile(sampleItemFileName, treeViewParentNode);
            }
        }
        // Add Sample to treeview.
        private void AddSample(TreeNode parentTreeViewNode, SampleInfo sampleInfo)
        {
            TreeNode newTreeViewNode = new TreeNode(sampleInfo.Caption);
            // The SampleInfo in Tag is what separates a sample node from a category node.
            // UpdateSamplePanel ignores nodes that have no SampleInfo.
            newTreeViewNode.Tag = sampleInfo;
            newTreeViewNode.SelectedImageIndex = SampleNodeSelectedImageIndex;
            newTreeViewNode.ImageIndex = SampleNodeImageIndex;
            parentTreeViewNode.Nodes.Add(newTreeViewNode);
        }
        #endregion

        // Update the UI
        private void UpdateSamplePanel(TreeNode node)
        {
            // Get the currently selected node on the 
            // tree view.
            if (node == null)
            {
                return;
            }

            // Get the tag belonging to the node.
            SampleInfo info = node.Tag as SampleInfo;
            if (info == null)
            {
                return;
            }

            // Show the UI
            this.seNote.Visible = true;
            this.splitter4.Visible = true;
            this.laDescription.Visible = true;
            this.splitter2.Visible = true;
            this.laCaption.Visible = true;

            // Set the UI with currently active node information
            laCaption.Text = info.Caption;
            laDescription.Text = info.Description;
            this.seNote.Text = "Note:" + info.Note;
            UpdateLaunchButtons(info);
            pbSample.Image = info.GetImage();
        }

        /// <summary>
        /// Each button gets its path even when the file is missing. The button is then simply
        /// disabled, so the click handlers only ever run for files that existed when the sample was
        /// shown.
        /// </summary>
        private void UpdateLaunchButtons(SampleInfo info)
        {
            UpdateLaunchButton(RunDemoButton, info.ExecutablePath);
            UpdateLaunchButton(cs2005Button, info.Cs2005ProjectPath);
            UpdateLaunchButton(vb2005Button, info.Vb2005ProjectPath);
            UpdateLaunchButton(cs2008Button, info.Cs2008ProjectPath);
            UpdateLaunchButton(vb2008Button, info.Vb2008ProjectPath);
            UpdateLaunchButton(cs2010Button, info.Cs2010ProjectPath);
            UpdateLaunchButton(vb2010Button, info.Vb2010ProjectPath);
            UpdateLaunchButton(cs2012Button, info.Cs2012ProjectPath);
            UpdateLaunchButton(vb2012Button, info.Vb2012ProjectPath);
        }

        /// <summary>
        /// File.Exists returns false for a null or empty path, so a path that was never set leaves
        /// the button disabled.
        /// </summary>
        private void UpdateLaunchButton(Button button, string fileName)
        {
            button.Tag = fileName;
            button.Enabled = File.Exists(fileName);
        }

        /// <summary>
        /// A node with a parent is a sample and becomes the remembered selection. Selecting a
        /// category keeps the remembered sample only if it belongs to that category, and otherwise
        /// clears it. The panel and the images are then refreshed in that order.
        /// </summary>
        private void tvBrowser_AfterSelect(object sender, TreeViewEventArgs e)
        {
            //only sample category node will be kept
            if (e.Node != null)
            {
                if (e.Node.Parent != null)
                {
                    _selectedNode = e.Node;
                }
                else
                {
                    _selectedNode = (_selectedNode != null && _selectedNode.Parent != null && _selectedNode.Parent.Equals(e.Node)
                                        ? _selectedNode
                                        : null);
                }
            }

            UpdateSamplePanel( e.Node );
            UpdateImages();
        }

        /// <summary>
        /// Walks up from the selected node to its category. That category gets the open folder
        /// image and every other category gets the closed one. Among the samples, only
        /// _selectedNode gets the selected image. Only ImageIndex changes here; the
        /// SelectedImageIndex values set when the nodes were created stay as they are.
        /// </summary>
        private void UpdateImages()
        {
            //update category image
            if (BrowserTreeView.SelectedNode != null)
            {
                //find current category node
                TreeNode categoryNode = BrowserTreeView.SelectedNode;
                while (categoryNode.Parent != null)
                {
                    categoryNode = categoryNode.Parent;
                }

                //update categoryNode image
                for (int i = 0; i < BrowserTreeView.Nodes.Count; ++i)
                {
                    if (categoryNode.Equals(BrowserTreeView.Nodes[i]))
                    {
                        BrowserTreeView.Nodes[i].ImageIndex = OpenFolderImageIndex;
                    }
                    else
                    {
                        BrowserTreeView.Nodes[i].ImageIndex = CloseFolderImageIndex;
                    }

                    for (int j = 0; j < BrowserTreeView.Nodes[i].Nodes.Count; ++j)
                    {
                        BrowserTreeView.Nodes[i].Nodes[j].ImageIndex = (_selectedNode != null && _selectedNode.Equals(BrowserTreeView.Nodes[i].Nodes[j])
                                                                            ? SampleNodeSelectedImageIndex
                                                                            : SampleNodeImageIndex);
                    }
                }
            }
        }


        /// <summary>
        /// Closes the form. btClose also has DialogResult set to Cancel.
        /// </summary>
        private void btClose_Click(object sender, EventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            this.Close();
        }

        /// <summary>
        /// Wired only to RunDemoButton, whose Tag holds the executable path set by
        /// UpdateLaunchButton.
        /// </summary>
        private void LaunchButton_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            string fileName = button.Tag as string;
            if (fileName != null)
            {
                FileInfo fileInfo = new FileInfo(fileName);
                // The file is checked again because it may have been removed since the sample was
                // shown. Process.Start opens it through the shell, so an .exe runs directly; the
                // native separators give Mono's runtime the exe's own folder as application base.
                if (fileInfo.Exists)
                {
                    Process.Start(fileName.Replace('\\', Path.DirectorySeparatorChar));
                }
            }
        }

        private void llCompanyInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData is the address that InitializeCompanyInfo attached to the link.
            string url = e.Link.LinkData as string;
            if (url != null)
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // Mono cannot shell-open an address; the desktop's opener does.
                    Process.Start("xdg-open", url);
                }
                else
                {
                    Process.Start(url);
                }
            }
        }

        /// <summary>
        /// The version chooses which installed IDE opens the project, and a failed lookup shows the
        /// enum name, for example "VS2010 is not installed."
        /// </summary>
        private void OpenProjectInVS(VisualStudioVersion version, string projectPath)
        {
            // The project path is quoted so a path with spaces reaches devenv as one argument. Its
            // existence is not checked again here; an IDE version that is not installed is named.
            string devEnvPath = GetDevEnvPath(version);
            if (devEnvPath == null)
            {
                MessageBox.Show(this, version + " is not installed.", Text);
                return;
            }
            // For a path such as D:\My Samples\Demo2010.csproj, the argument becomes "D:\My
            // Samples\Demo2010.csproj" including the quotes.
            ProcessStartInfo info = new ProcessStartInfo(devEnvPath, "\"" + projectPath + "\"");
            Process.Start(info);
        }

        /// <summary>
        /// Each of the eight project buttons pairs a fixed IDE version with the project path kept
        /// in its own Tag. C# and VB buttons of the same year open the IDE of that year.
        /// </summary>
        private void cs2010Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS( VisualStudioVersion.VS2010, (string)((Button)sender).Tag );
        }

        private void vb2010Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS(VisualStudioVersion.VS2010, (string)((Button)sender).Tag);
        }

        private void cs2008Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS(VisualStudioVersion.VS2008, (string)((Button)sender).Tag);
        }

        private void vb2008Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS(VisualStudioVersion.VS2008, (string)((Button)sender).Tag);
        }

        private void cs2005Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS(VisualStudioVersion.VS2005, (string)((Button)sender).Tag);
        }

        private void vb2005Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS(VisualStudioVersion.VS2005, (string)((Button)sender).Tag);
        }

        private void cs2012Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS(VisualStudioVersion.VS2012, (string)((Button)sender).Tag);
        }

        private void vb2012Button_Click(object sender, EventArgs e)
        {
            OpenProjectInVS(VisualStudioVersion.VS2012, (string)((Button)sender).Tag);
        }

        #region Designer generated code
        /// <summary>
        /// The components container owns the two image lists and the note editor, so disposing it
        /// releases them along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
#pragma warning disable 1591
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cs2008Button;
        private System.Windows.Forms.Label laVisualStudio2008;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button vb2005Button;
        private System.Windows.Forms.Button vb2008Button;
        private System.Windows.Forms.Panel pnRun;
        private System.Windows.Forms.GroupBox gbViewSource;
        private System.Windows.Forms.Label laVisualStudio2005;
        private System.Windows.Forms.Button cs2005Button;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Button RunDemoButton;
        /// <summary>
        /// Holds the tree's four folder and sample images at the indexes given by the constants
        /// above, plus the Run Demo icon at index 4.
        /// </summary>
        public System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Splitter splitter3;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.TreeView BrowserTreeView;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel pnBrowser;
        private System.Windows.Forms.PictureBox pbSample;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.PictureBox pbCompany;
        private System.Windows.Forms.Label laVisitOurSite;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.ImageList ilEmblema;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.LinkLabel llCompanyInfo;
        private System.Windows.Forms.Panel pnMain;
        private System.Windows.Forms.Panel pnSample;
        private VelneNo.Editor.SyntaxEdit seNote;
        private System.Windows.Forms.Splitter splitter4;
        private System.Windows.Forms.Label laDescription;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.Label laCaption;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button cs2010Button;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button vb2010Button;
        private System.Windows.Forms.Button cs2012Button;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button vb2012Button;
#pragma warning restore 1591

        /// <summary>
        /// Sets up the layout. The run and project buttons start disabled, and the caption,
        /// description and note controls start hidden, until a sample is selected. In each
        /// container the Fill control is added before the edge-docked ones, so it takes whatever
        /// space they leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.cs2008Button = new System.Windows.Forms.Button();
            this.laVisualStudio2008 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.vb2005Button = new System.Windows.Forms.Button();
            this.vb2008Button = new System.Windows.Forms.Button();
            this.pnRun = new System.Windows.Forms.Panel();
            this.gbViewSource = new System.Windows.Forms.GroupBox();
            this.cs2010Button = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.vb2010Button = new System.Windows.Forms.Button();
            this.laVisualStudio2005 = new System.Windows.Forms.Label();
            this.cs2005Button = new System.Windows.Forms.Button();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.RunDemoButton = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.splitter3 = new System.Windows.Forms.Splitter();
            this.panel5 = new System.Windows.Forms.Panel();
            this.BrowserTreeView = new System.Windows.Forms.TreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pnBrowser = new System.Windows.Forms.Panel();
            this.pbSample = new System.Windows.Forms.PictureBox();
            this.panel9 = new System.Windows.Forms.Panel();
            this.pbCompany = new System.Windows.Forms.PictureBox();
            this.laVisitOurSite = new System.Windows.Forms.Label();
            this.panel11 = new System.Windows.Forms.Panel();
            this.ilEmblema = new System.Windows.Forms.ImageList(this.components);
            this.panel3 = new System.Windows.Forms.Panel();
            this.llCompanyInfo = new System.Windows.Forms.LinkLabel();
            this.pnMain = new System.Windows.Forms.Panel();
            this.pnSample = new System.Windows.Forms.Panel();
            this.seNote = new VelneNo.Editor.SyntaxEdit(this.components);
            this.splitter4 = new System.Windows.Forms.Splitter();
            this.laDescription = new System.Windows.Forms.Label();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.laCaption = new System.Windows.Forms.Label();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel10 = new System.Windows.Forms.Panel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.btClose = new System.Windows.Forms.Button();
            this.panel12 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cs2012Button = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.vb2012Button = new System.Windows.Forms.Button();
            this.pnRun.SuspendLayout();
            this.gbViewSource.SuspendLayout();
            this.pnBrowser.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbSample)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCompany)).BeginInit();
            this.pnMain.SuspendLayout();
            this.pnSample.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel8.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cs2008Button
            // 
            this.cs2008Button.Enabled = false;
            this.cs2008Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cs2008Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cs2008Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cs2008Button.Location = new System.Drawing.Point(536, 18);
            this.cs2008Button.Name = "cs2008Button";
            this.cs2008Button.Size = new System.Drawing.Size(75, 23);
            this.cs2008Button.TabIndex = 1;
            this.cs2008Button.Text = "C#";
            this.cs2008Button.Click += new System.EventHandler(this.cs2008Button_Click);
            // 
            // laVisualStudio2008
            // 
            this.laVisualStudio2008.AutoSize = true;
            this.laVisualStudio2008.Location = new System.Drawing.Point(424, 21);
            this.laVisualStudio2008.Name = "laVisualStudio2008";
            this.laVisualStudio2008.Size = new System.Drawing.Size(98, 13);
            this.laVisualStudio2008.TabIndex = 5;
            this.laVisualStudio2008.Text = "Visual Studio 2008:";
            // 
            // panel4
            // 
            this.panel4.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel4.Location = new System.Drawing.Point(1101, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(16, 620);
            this.panel4.TabIndex = 6;
            // 
            // vb2005Button
            // 
            this.vb2005Button.Enabled = false;
            this.vb2005Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vb2005Button.Location = new System.Drawing.Point(732, 50);
            this.vb2005Button.Name = "vb2005Button";
            this.vb2005Button.Size = new System.Drawing.Size(75, 23);
            this.vb2005Button.TabIndex = 4;
            this.vb2005Button.Text = "VB";
            this.vb2005Button.Click += new System.EventHandler(this.vb2005Button_Click);
            // 
            // vb2008Button
            // 
            this.vb2008Button.Enabled = false;
            this.vb2008Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vb2008Button.Location = new System.Drawing.Point(536, 50);
            this.vb2008Button.Name = "vb2008Button";
            this.vb2008Button.Size = new System.Drawing.Size(75, 23);
            this.vb2008Button.TabIndex = 3;
            this.vb2008Button.Text = "VB";
            this.vb2008Button.Click += new System.EventHandler(this.vb2008Button_Click);
            // 
            // pnRun
            // 
            this.pnRun.Controls.Add(this.gbViewSource);
            this.pnRun.Controls.Add(this.splitter1);
            this.pnRun.Controls.Add(this.RunDemoButton);
            this.pnRun.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnRun.Location = new System.Drawing.Point(160, 480);
            this.pnRun.Name = "pnRun";
            this.pnRun.Size = new System.Drawing.Size(921, 120);
            this.pnRun.TabIndex = 0;
            // 
            // gbViewSource
            // 
            this.gbViewSource.Controls.Add(this.cs2012Button);
            this.gbViewSource.Controls.Add(this.label2);
            this.gbViewSource.Controls.Add(this.vb2012Button);
            this.gbViewSource.Controls.Add(this.cs2010Button);
            this.gbViewSource.Controls.Add(this.label1);
            this.gbViewSource.Controls.Add(this.cs2008Button);
            this.gbViewSource.Controls.Add(this.laVisualStudio2008);
            this.gbViewSource.Controls.Add(this.vb2010Button);
            this.gbViewSource.Controls.Add(this.vb2005Button);
            this.gbViewSource.Controls.Add(this.vb2008Button);
            this.gbViewSource.Controls.Add(this.laVisualStudio2005);
            this.gbViewSource.Controls.Add(this.cs2005Button);
            this.gbViewSource.Location = new System.Drawing.Point(94, 16);
            this.gbViewSource.Name = "gbViewSource";
            this.gbViewSource.Size = new System.Drawing.Size(817, 96);
            this.gbViewSource.TabIndex = 8;
            this.gbViewSource.TabStop = false;
            this.gbViewSource.Text = " View source";
            // 
            // cs2010Button
            // 
            this.cs2010Button.Enabled = false;
            this.cs2010Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cs2010Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cs2010Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cs2010Button.Location = new System.Drawing.Point(330, 18);
            this.cs2010Button.Name = "cs2010Button";
            this.cs2010Button.Size = new System.Drawing.Size(75, 23);
            this.cs2010Button.TabIndex = 1;
            this.cs2010Button.Text = "C#";
            this.cs2010Button.Click += new System.EventHandler(this.cs2010Button_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(218, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Visual Studio 2010:";
            // 
            // vb2010Button
            // 
            this.vb2010Button.Enabled = false;
            this.vb2010Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vb2010Button.Location = new System.Drawing.Point(330, 50);
            this.vb2010Button.Name = "vb2010Button";
            this.vb2010Button.Size = new System.Drawing.Size(75, 23);
            this.vb2010Button.TabIndex = 3;
            this.vb2010Button.Text = "VB";
            this.vb2010Button.Click += new System.EventHandler(this.vb2010Button_Click);
            // 
            // laVisualStudio2005
            // 
            this.laVisualStudio2005.AutoSize = true;
            this.laVisualStudio2005.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.laVisualStudio2005.Location = new System.Drawing.Point(628, 21);
            this.laVisualStudio2005.Name = "laVisualStudio2005";
            this.laVisualStudio2005.Size = new System.Drawing.Size(98, 13);
            this.laVisualStudio2005.TabIndex = 6;
            this.laVisualStudio2005.Text = "Visual Studio 2005:";
            // 
            // cs2005Button
            // 
            this.cs2005Button.Enabled = false;
            this.cs2005Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cs2005Button.Location = new System.Drawing.Point(732, 18);
            this.cs2005Button.Name = "cs2005Button";
            this.cs2005Button.Size = new System.Drawing.Size(75, 23);
            this.cs2005Button.TabIndex = 2;
            this.cs2005Button.Text = "C#";
            this.cs2005Button.Click += new System.EventHandler(this.cs2005Button_Click);
            // 
            // splitter1
            // 
            this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Enabled = false;
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(921, 4);
            this.splitter1.TabIndex = 7;
            this.splitter1.TabStop = false;
            // 
            // RunDemoButton
            // 
            this.RunDemoButton.Enabled = false;
            this.RunDemoButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.RunDemoButton.ImageIndex = 4;
            this.RunDemoButton.ImageList = this.imageList1;
            this.RunDemoButton.Location = new System.Drawing.Point(8, 24);
            this.RunDemoButton.Name = "RunDemoButton";
            this.RunDemoButton.Size = new System.Drawing.Size(80, 23);
            this.RunDemoButton.TabIndex = 0;
            this.RunDemoButton.Text = "Run Demo";
            this.RunDemoButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.RunDemoButton.Click += new System.EventHandler(this.LaunchButton_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Red;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "");
            this.imageList1.Images.SetKeyName(3, "");
            this.imageList1.Images.SetKeyName(4, "");
            // 
            // splitter3
            // 
            this.splitter3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitter3.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter3.Enabled = false;
            this.splitter3.Location = new System.Drawing.Point(7, 0);
            this.splitter3.Name = "splitter3";
            this.splitter3.Size = new System.Drawing.Size(1, 480);
            this.splitter3.TabIndex = 10;
            this.splitter3.TabStop = false;
            // 
            // panel5
            // 
            this.panel5.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel5.Location = new System.Drawing.Point(0, 16);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(16, 604);
            this.panel5.TabIndex = 8;
            // 
            // BrowserTreeView
            // 
            this.BrowserTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.BrowserTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BrowserTreeView.ImageIndex = 0;
            this.BrowserTreeView.ImageList = this.imageList1;
            this.BrowserTreeView.Location = new System.Drawing.Point(0, 0);
            this.BrowserTreeView.Name = "BrowserTreeView";
            this.BrowserTreeView.SelectedImageIndex = 0;
            this.BrowserTreeView.ShowLines = false;
            this.BrowserTreeView.ShowPlusMinus = false;
            this.BrowserTreeView.ShowRootLines = false;
            this.BrowserTreeView.Size = new System.Drawing.Size(160, 600);
            this.BrowserTreeView.TabIndex = 0;
            this.BrowserTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvBrowser_AfterSelect);
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1101, 16);
            this.panel2.TabIndex = 7;
            // 
            // pnBrowser
            // 
            this.pnBrowser.Controls.Add(this.BrowserTreeView);
            this.pnBrowser.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnBrowser.Location = new System.Drawing.Point(0, 0);
            this.pnBrowser.Name = "pnBrowser";
            this.pnBrowser.Size = new System.Drawing.Size(160, 600);
            this.pnBrowser.TabIndex = 9;
            // 
            // pbSample
            // 
            this.pbSample.BackColor = System.Drawing.SystemColors.Control;
            this.pbSample.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pbSample.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbSample.Location = new System.Drawing.Point(8, 8);
            this.pbSample.Name = "pbSample";
            this.pbSample.Size = new System.Drawing.Size(116, 464);
            this.pbSample.TabIndex = 4;
            this.pbSample.TabStop = false;
            // 
            // panel9
            // 
            this.panel9.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel9.Location = new System.Drawing.Point(8, 472);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(116, 8);
            this.panel9.TabIndex = 2;
            // 
            // pbCompany
            // 
            this.pbCompany.BackColor = System.Drawing.SystemColors.Control;
            this.pbCompany.Dock = System.Windows.Forms.DockStyle.Left;
            this.pbCompany.Location = new System.Drawing.Point(16, 0);
            this.pbCompany.Name = "pbCompany";
            this.pbCompany.Size = new System.Drawing.Size(182, 63);
            this.pbCompany.TabIndex = 7;
            this.pbCompany.TabStop = false;
            // 
            // laVisitOurSite
            // 
            this.laVisitOurSite.AutoSize = true;
            this.laVisitOurSite.Location = new System.Drawing.Point(232, 24);
            this.laVisitOurSite.Name = "laVisitOurSite";
            this.laVisitOurSite.Size = new System.Drawing.Size(66, 13);
            this.laVisitOurSite.TabIndex = 5;
            this.laVisitOurSite.Text = "Visit our site:";
            // 
            // panel11
            // 
            this.panel11.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel11.Location = new System.Drawing.Point(0, 0);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(16, 63);
            this.panel11.TabIndex = 3;
            // 
            // ilEmblema
            // 
            this.ilEmblema.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilEmblema.ImageStream")));
            this.ilEmblema.TransparentColor = System.Drawing.Color.Magenta;
            this.ilEmblema.Images.SetKeyName(0, "");
            // 
            // panel3
            // 
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 620);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1117, 8);
            this.panel3.TabIndex = 3;
            // 
            // llCompanyInfo
            // 
            this.llCompanyInfo.AutoSize = true;
            this.llCompanyInfo.Location = new System.Drawing.Point(304, 24);
            this.llCompanyInfo.Name = "llCompanyInfo";
            this.llCompanyInfo.Size = new System.Drawing.Size(117, 13);
            this.llCompanyInfo.TabIndex = 2;
            this.llCompanyInfo.TabStop = true;
            this.llCompanyInfo.Text = "http://www.editorvendor.example";
            this.llCompanyInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llCompanyInfo_LinkClicked);
            // 
            // pnMain
            // 
            this.pnMain.AutoScroll = true;
            this.pnMain.Controls.Add(this.pnSample);
            this.pnMain.Controls.Add(this.panel5);
            this.pnMain.Controls.Add(this.panel2);
            this.pnMain.Controls.Add(this.panel4);
            this.pnMain.Controls.Add(this.panel3);
            this.pnMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnMain.Location = new System.Drawing.Point(0, 0);
            this.pnMain.Name = "pnMain";
            this.pnMain.Size = new System.Drawing.Size(1117, 628);
            this.pnMain.TabIndex = 14;
            // 
            // pnSample
            // 
            this.pnSample.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnSample.Controls.Add(this.seNote);
            this.pnSample.Controls.Add(this.splitter4);
            this.pnSample.Controls.Add(this.laDescription);
            this.pnSample.Controls.Add(this.splitter2);
            this.pnSample.Controls.Add(this.laCaption);
            this.pnSample.Controls.Add(this.panel6);
            this.pnSample.Controls.Add(this.pnRun);
            this.pnSample.Controls.Add(this.pnBrowser);
            this.pnSample.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnSample.Location = new System.Drawing.Point(16, 16);
            this.pnSample.Name = "pnSample";
            this.pnSample.Size = new System.Drawing.Size(1085, 604);
            this.pnSample.TabIndex = 10;
            // 
            // seNote
            // 
            this.seNote.BackColor = System.Drawing.SystemColors.Control;
            this.seNote.BorderStyle = VelneNo.Common.EditBorderStyle.None;
            this.seNote.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.seNote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.seNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.65F);
            this.seNote.Gutter.Visible = false;
            this.seNote.Location = new System.Drawing.Point(292, 73);
            this.seNote.Name = "seNote";
            this.seNote.ReadOnly = true;
            this.seNote.Size = new System.Drawing.Size(789, 407);
            this.seNote.TabIndex = 14;
            this.seNote.Text = "Note:";
            this.seNote.Visible = false;
            this.seNote.WordWrap = true;
            // 
            // splitter4
            // 
            this.splitter4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitter4.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter4.Enabled = false;
            this.splitter4.Location = new System.Drawing.Point(292, 72);
            this.splitter4.Name = "splitter4";
            this.splitter4.Size = new System.Drawing.Size(789, 1);
            this.splitter4.TabIndex = 13;
            this.splitter4.TabStop = false;
            this.splitter4.Visible = false;
            // 
            // laDescription
            // 
            this.laDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.laDescription.Location = new System.Drawing.Point(292, 27);
            this.laDescription.Name = "laDescription";
            this.laDescription.Size = new System.Drawing.Size(789, 45);
            this.laDescription.TabIndex = 11;
            this.laDescription.Text = "Sample Description";
            this.laDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.laDescription.Visible = false;
            // 
            // splitter2
            // 
            this.splitter2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter2.Enabled = false;
            this.splitter2.Location = new System.Drawing.Point(292, 24);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(789, 3);
            this.splitter2.TabIndex = 9;
            this.splitter2.TabStop = false;
            this.splitter2.Visible = false;
            // 
            // laCaption
            // 
            this.laCaption.Dock = System.Windows.Forms.DockStyle.Top;
            this.laCaption.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.laCaption.Location = new System.Drawing.Point(292, 0);
            this.laCaption.Name = "laCaption";
            this.laCaption.Size = new System.Drawing.Size(789, 24);
            this.laCaption.TabIndex = 7;
            this.laCaption.Text = "Sample Caption";
            this.laCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.laCaption.Visible = false;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.pbSample);
            this.panel6.Controls.Add(this.panel10);
            this.panel6.Controls.Add(this.panel9);
            this.panel6.Controls.Add(this.panel8);
            this.panel6.Controls.Add(this.panel7);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel6.Location = new System.Drawing.Point(160, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(132, 480);
            this.panel6.TabIndex = 5;
            // 
            // panel10
            // 
            this.panel10.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel10.Location = new System.Drawing.Point(8, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(116, 8);
            this.panel10.TabIndex = 3;
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.splitter3);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel8.Location = new System.Drawing.Point(124, 0);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(8, 480);
            this.panel8.TabIndex = 1;
            // 
            // panel7
            // 
            this.panel7.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel7.Location = new System.Drawing.Point(0, 0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(8, 480);
            this.panel7.TabIndex = 0;
            // 
            // btClose
            // 
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Location = new System.Drawing.Point(1004, 14);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 0;
            this.btClose.Text = "Close";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // panel12
            // 
            this.panel12.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel12.Location = new System.Drawing.Point(0, 628);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(1117, 8);
            this.panel12.TabIndex = 12;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pbCompany);
            this.panel1.Controls.Add(this.laVisitOurSite);
            this.panel1.Controls.Add(this.panel11);
            this.panel1.Controls.Add(this.llCompanyInfo);
            this.panel1.Controls.Add(this.btClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 636);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1117, 63);
            this.panel1.TabIndex = 13;
            // 
            // cs2012Button
            // 
            this.cs2012Button.Enabled = false;
            this.cs2012Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cs2012Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cs2012Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cs2012Button.Location = new System.Drawing.Point(124, 21);
            this.cs2012Button.Name = "cs2012Button";
            this.cs2012Button.Size = new System.Drawing.Size(75, 23);
            this.cs2012Button.TabIndex = 7;
            this.cs2012Button.Text = "C#";
            this.cs2012Button.Click += new System.EventHandler(this.cs2012Button_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(98, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Visual Studio 2012:";
            // 
            // vb2012Button
            // 
            this.vb2012Button.Enabled = false;
            this.vb2012Button.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vb2012Button.Location = new System.Drawing.Point(124, 53);
            this.vb2012Button.Name = "vb2012Button";
            this.vb2012Button.Size = new System.Drawing.Size(75, 23);
            this.vb2012Button.TabIndex = 8;
            this.vb2012Button.Text = "VB";
            this.vb2012Button.Click += new System.EventHandler(this.vb2012Button_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1117, 699);
            this.Controls.Add(this.pnMain);
            this.Controls.Add(this.panel12);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sample Browser";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.pnRun.ResumeLayout(false);
            this.gbViewSource.ResumeLayout(false);
            this.gbViewSource.PerformLayout();
            this.pnBrowser.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbSample)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCompany)).EndInit();
            this.pnMain.ResumeLayout(false);
            this.pnSample.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The names appear in the not-installed message. GetDevEnvPath maps them to registry
        /// versions 8.0, 9.0, 10.0 and 11.0, in this order.
        /// </summary>
        private enum VisualStudioVersion
        {
            VS2005,
            VS2008,
            VS2010,
            VS2012
        }
    }
}
