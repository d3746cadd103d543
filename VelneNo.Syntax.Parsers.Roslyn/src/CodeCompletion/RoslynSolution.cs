/*
 * Keeps a Roslyn project inside an ad hoc workspace and edits it for the C# code-completion
 * parsers. Roslyn projects are immutable, so each method that changes the project stores the new
 * project back in the field and then calls Update. Update raises the notify event for every
 * registered notifier, but only while no BeginUpdate or DisableUpdate is still open. A batch of
 * edits wrapped in BeginUpdate and EndUpdate therefore sends one notification at the end. Assembly
 * names are resolved to DLL files in the base directory or the search paths, and each reference
 * carries a documentation provider for the target framework.
 */
using System;
using System.Text;
using VelneNo.Common;
using System.IO;
using System.Linq;
using System.Collections.Immutable;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    public class RoslynSolution : IRoslynSolution, INotify, IUpdate
    {
        private event EventHandler notifyHandler;

        protected Workspace workspace;
        protected Microsoft.CodeAnalysis.Project project;
        protected string[] assemblySearchPaths = new string[] { };
        protected string baseDirectory = string.Empty;
        protected Microsoft.Build.Utilities.TargetDotNetFrameworkVersion targetFrameworkVersion = Microsoft.Build.Utilities.TargetDotNetFrameworkVersion.Version40;
        /// <summary>
        /// Nesting depth shared by BeginUpdate/EndUpdate and DisableUpdate/EnableUpdate.
        /// Notifications go out only while it is zero.
        /// </summary>
        int updateCount = 0;

        public RoslynSolution()
        {
            workspace = new AdhocWorkspace();
            // The base CreateDefaultProject returns null, so assembly registration below does
            // nothing unless a derived class supplies a project. A derived override runs here,
            // before the derived constructor's own body.
            project = CreateDefaultProject();

            // Both values must be set before RegisterDefaultAssemblies, because
            // ResolveAssemblyName reads them. The search path is the folder holding the runtime's
            // core library.
            assemblySearchPaths = new string[] { Path.GetDirectoryName(typeof(object).Assembly.Location) };
            baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            RegisterDefaultAssemblies();
        }

        public Document FindDocument(string fileName)
        {
            var document = (Document)null;
            // An exact file-path match is tried first, across the whole solution. The project is
            // taken from the id because the match may belong to another project.
            var documentIds = project.Solution.GetDocumentIdsWithFilePath(fileName);

            if (documentIds.Any())
            {
                var documentId = documentIds.First();
                document = project.Solution.GetProject(documentId.ProjectId).GetDocument(documentId);
            }
            else
            {
                // OrderBy puts false before true, so the current project is searched before the
                // others.
                foreach (var p in project.Solution.Projects.OrderBy(x => x != Project))
                {
                    // The first match is taken when one project holds two documents with the same
                    // base name.
                    document = p.Documents.FirstOrDefault(d => d.Name == fileName ||
                                  Path.GetFileNameWithoutExtension(d.Name) ==
                                  Path.GetFileNameWithoutExtension(fileName));

                    if (document != null)
                        break;
                }
            }

            return document;
        }

        public virtual Microsoft.CodeAnalysis.Project CreateDefaultProject()
        {
            return null;
        }

        public virtual string ResolveAssemblyName(string name)
        {
            // For example, "System" is checked first as System.dll in the base directory, then in
            // each search path in order. The first file that exists wins, and an empty string
            // means none was found.
            string fileName = Path.Combine(baseDirectory, name + ".dll");

            if (new FileInfo(fileName).Exists)
                return fileName;

            foreach (string s in assemblySearchPaths)
            {
                fileName = Path.Combine(s, name + ".dll");

                if (new FileInfo(fileName).Exists)
                    return fileName;
            }

            return string.Empty;
        }

        public virtual bool RegisterAssembly(string name)
        {
            if (project == null)
                return false;

            string assemblyName = ResolveAssemblyName(name);

            if (string.IsNullOrEmpty(assemblyName))
                return false;

            // The provider points at the reference-assemblies folder for TargetFrameworkVersion,
            // so changing that property affects only assemblies registered afterward.
            var documentationProvider = new RoslynDocumentationProvider(
                Microsoft.Build.Utilities.ToolLocationHelper.GetPathToDotNetFrameworkReferenceAssemblies(targetFrameworkVersion),
                assemblyName,
                name);
            // AddMetadataReference returns a new project, and later edits see the reference only
            // because it is stored back here.
            project = project.AddMetadataReference(MetadataReference.CreateFromFile(assemblyName, MetadataReferenceProperties.Assembly, documentationProvider));
            Update();
            return true;
        }

        public virtual void RegisterDefaultAssemblies()
        {
            // Each RegisterAssembly calls Update, but the count is held above zero, so those calls
            // are suppressed. The count goes 0→1, five suppressed updates follow, and EndUpdate
            // brings it back to 0 and notifies once. The finally block restores the count even if
            // a registration throws.
            BeginUpdate();

            try
            {
                RegisterAssembly("mscorlib");
                RegisterAssembly("System");
                RegisterAssembly("System.Core");
                RegisterAssembly("System.Drawing");
                RegisterAssembly("System.Windows.Forms");
            }
            finally
            {
                EndUpdate();
            }
        }

        public virtual bool RemoveDocument(Document document)
        {
            if (project == null)
                return false;

            // Update runs whether or not the document was present. The return value tells the
            // caller which case happened.
            var documentPresent = project.ContainsDocument(document.Id);
            if (documentPresent) project = project.RemoveDocument(document.Id);

            Update();
            return documentPresent;
        }

        public virtual Document AddDocument(string fileName, string text)
        {
            Document rc = project?.AddDocument(fileName, text);

            // rc.Project already contains the new document, so storing it lets later calls such as
            // FindDocument see it.
            project = rc.Project;
            Update();
            return rc;
        }

        public virtual Document ReplaceDocument(Document document, string fileName, string text)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                // With no file name, the given document gets the new text, or a document named
                // "temp.cs" is added when none was given. Either way the result is only returned.
                return document?.WithText(SourceText.From(text, System.Text.Encoding.Unicode)) ?? Project.AddDocument("temp.cs", text);
            }

            // A named file is looked up again here, so the document argument is not used on this
            // path.
            document = FindDocument(fileName);

            // The result is only returned. The project field is not reassigned and Update is not
            // called here.
            return document?.WithText(SourceText.From(text, System.Text.Encoding.Unicode)) ?? Project.AddDocument(fileName, text);
        }

        public Microsoft.Build.Utilities.TargetDotNetFrameworkVersion TargetFrameworkVersion { get => targetFrameworkVersion; set => targetFrameworkVersion = value; }
        public Workspace Workspace { get => workspace; }
        public Microsoft.CodeAnalysis.Project Project { get => project; }
        public string[] AssemblySearchPaths { get => assemblySearchPaths; set => assemblySearchPaths = value; }
        public string BaseDirectory { get => baseDirectory; set => baseDirectory = value; }

        #region INotifier

        public virtual void Notify(EventArgs e)
        {
            notifyHandler?.Invoke(this, e);
        }

        #endregion

        #region INotify

        public virtual void AddNotifier(INotifier sender)
        {
            // Removal works with a new delegate, because delegates with the same target and method
            // compare equal.
            notifyHandler += new EventHandler(sender.Notification);
        }

        public virtual void RemoveNotifier(INotifier sender)
        {
            notifyHandler -= new EventHandler(sender.Notification);
        }

        #endregion

        #region IUpdate

        public int BeginUpdate()
        {
            updateCount++;

            return updateCount;
        }

        public int EndUpdate()
        {
            updateCount--;

            // Only the call that brings the count to zero notifies. EnableUpdate decrements the
            // same counter without notifying, so changes made while updates were disabled raise
            // nothing until a later Update.
            if (updateCount == 0)
                Update();

            return updateCount;
        }

        public int DisableUpdate()
        {
            updateCount++;

            return updateCount;
        }

        public int EnableUpdate()
        {
            updateCount--;

            return updateCount;
        }

        public void Update()
        {
            // Any open BeginUpdate or DisableUpdate keeps the count above zero and suppresses the
            // notification.
            if (updateCount == 0)
                Notify(EventArgs.Empty);
        }

        public int UpdateCount
        {
            get { return updateCount; }
        }

        #endregion
    }
}
