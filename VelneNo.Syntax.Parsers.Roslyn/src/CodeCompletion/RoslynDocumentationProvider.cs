/*
 * Supplies Roslyn with XML documentation text for one assembly's symbols, keyed by documentation
 * member ID. For each culture asked for, a DescriptionInfo is built once and cached under a lock.
 * Its constructor finds the assembly's .xml file and maps each child of the members element to its
 * inner XML, with extra keys for parameters and type parameters and a table of filter priorities.
 * Lookups fall back from the preferred culture to the current culture and then the invariant
 * culture. The file is sought beside the assembly first, then in folders derived from mscorlib's
 * location and in reference-assembly folders under Program Files.
 */
using System;
using System.Collections.Generic;

namespace VelneNo.Syntax.Parsers.Roslyn.CodeCompletion
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml;
    using Microsoft.CodeAnalysis;

    public class RoslynDocumentationProvider : DocumentationProvider
    {
        #region Private members

        private string assemblyName;
        private string fullPath;
        private string systemPath;
        /// <summary>
        /// Filled lazily by LoadDescriptions; the dictionary itself is the lock object, so each
        /// culture's file is parsed at most once per provider.
        /// </summary>
        private IDictionary<CultureInfo, DescriptionInfo> descriptions = new Dictionary<CultureInfo, DescriptionInfo>();

        #endregion

        #region Constructors and destructors

        public RoslynDocumentationProvider(string systemPath, string fullPath, string assemblyName)
        {
            this.fullPath = fullPath;
            this.systemPath = systemPath;
            this.assemblyName = assemblyName;
        }

        #endregion

        #region Public properties

        public string AssemblyName
        {
            get { return this.assemblyName; }
        }

        public string FullPath
        {
            get { return this.fullPath; }
        }

        public string SystemPath
        {
            get { return this.systemPath; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Equality uses only the assembly name, compared ordinally and case-sensitively,
        /// regardless of paths; GetHashCode hashes the same name so the two agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            RoslynDocumentationProvider provider = obj as RoslynDocumentationProvider;
            return (provider != null) && this.assemblyName.Equals(provider.AssemblyName);
        }

        public override int GetHashCode()
        {
            return this.assemblyName.GetHashCode();
        }

        /// <summary>
        /// Returns the first non-empty text, with an empty string counted as not found. Example:
        /// preferred de-DE with current culture en-US searches de-DE, then en-US, then invariant. A
        /// null preferred culture skips the first step. When the current culture is itself
        /// invariant, the last step is skipped because an earlier step has already searched it.
        /// </summary>
        protected override string GetDocumentationForSymbol(string documentationMemberID, CultureInfo preferredCulture, CancellationToken cancellationToken)
        {
            string description = null;

            // preferred culture
            if (preferredCulture != null)
            {
                description = this.FindDescription(documentationMemberID, preferredCulture);
                if (!string.IsNullOrEmpty(description))
                {
                    return description;
                }
            }

            // current culture
            if (!CultureInfo.CurrentCulture.Equals(preferredCulture))
            {
                description = this.FindDescription(documentationMemberID, CultureInfo.CurrentCulture);
                if (!string.IsNullOrEmpty(description))
                {
                    return description;
                }
            }

            // invariant culture
            if (!CultureInfo.CurrentCulture.Equals(CultureInfo.InvariantCulture))
            {
                description = this.FindDescription(documentationMemberID, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(description))
                {
                    return description;
                }
            }

            return null;
        }

        #endregion

        #region Protected methods

        #region Private methods

        /// <summary>
        /// Construction, which reads and parses the file, runs inside the lock, so a caller for any
        /// culture waits while another culture is loading.
        /// </summary>
        private DescriptionInfo LoadDescriptions(CultureInfo cultureInfo)
        {
            lock (this.descriptions)
            {
                if (this.descriptions.ContainsKey(cultureInfo))
                    return this.descriptions[cultureInfo];
                var descriptionInfo = new DescriptionInfo(cultureInfo, systemPath, fullPath, assemblyName);
                this.descriptions.Add(cultureInfo, descriptionInfo);
                return descriptionInfo;
            }
        }

        #endregion

        /// <summary>
        /// The ID must match a name attribute exactly, e.g. M:System.String.Trim; parameter entries
        /// use that ID plus .param: and the parameter name. A missing key gives null.
        /// </summary>
        protected string FindDescription(string documentationMemberID, CultureInfo cultureInfo)
        {
            string description = null;
            var descriptionInfo = this.LoadDescriptions(cultureInfo);
            return descriptionInfo.Descriptions.TryGetValue(documentationMemberID, out description) ? description : null;
        }

        #endregion

        #region Protected classes

        /// <summary>
        /// All loading happens in the constructor; exceptions while locating or reading the file
        /// are swallowed by LoadDescriptions.
        /// </summary>
        protected internal class DescriptionInfo
        {
            #region Private members

            private CultureInfo cultureInfo;
            private string assemblyName;
            private string assemblyPath;
            private string systemPath;
            private IList<string> systemPaths;
            /// <summary>
            /// Holds inner XML with its tags, plus the parameter and type-parameter entries added
            /// by LoadParameters.
            /// </summary>
            private IDictionary<string, string> descriptions = new Dictionary<string, string>();
            /// <summary>
            /// Holds the filterpriority value minus one; members without a parseable value have no
            /// entry.
            /// </summary>
            private IDictionary<string, int> priorities = new Dictionary<string, int>();

            #endregion

            #region Constructors and destructors

            public DescriptionInfo(CultureInfo cultureInfo, string systemPath, string fullPath, string assemblyName)
            {
                this.cultureInfo = cultureInfo;
                this.assemblyName = assemblyName;
                this.systemPath = systemPath;
                // Must run before LoadDescriptions, which prefixes this folder to the file name;
                // the result ends with a backslash or is empty.
                this.assemblyPath = ResolveAssemblyPath(fullPath, this.assemblyName);
                LoadDescriptions();
            }

            #endregion

            #region Protected properties

            /// <summary>
            /// Built on first use and then reused. Candidates go in search order: mscorlib's folder
            /// and its language subfolder, the 32-bit Framework folder when that path runs through
            /// Framework64, then reference-assembly folders under Program Files and Program Files
            /// (x86), newer framework versions first. Only folders that exist are kept.
            /// </summary>
            protected IList<string> SystemPaths
            {
                get
                {
                    if (this.systemPaths == null)
                    {
                        this.systemPaths = new List<string>();

                        var p = string.IsNullOrEmpty(this.systemPath) ? string.Empty : Path.Combine(this.systemPath, "mscorlib.dll");
                        var path = ResolveAssemblyPath(p, "mscorlib");
                        if (!string.IsNullOrEmpty(path))
                        {
                            // Two-letter language code, for example de for de-DE; AddSystemPath
                            // then also keeps a subfolder of that name if it exists.
                            var locale = this.cultureInfo.TwoLetterISOLanguageName;
                            AddSystemPath(path, locale);

                            if (path.IndexOf("framework64\\", StringComparison.OrdinalIgnoreCase) >= 0)
                                AddSystemPath(Regex.Replace(path, @"(framework)64\\", @"$1\", RegexOptions.IgnoreCase), locale);
                        }

                        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        // These folders get no language subfolder. When ProgramFiles and
                        // ProgramFilesX86 resolve to the same folder, the duplicate check in
                        // AddSystemPath drops the second set.
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v4.5\"), string.Empty);
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v4.0\"), string.Empty);
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v3.5\"), string.Empty);
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v3.0\"), string.Empty);

                        programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v4.5\"), string.Empty);
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v4.0\"), string.Empty);
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v3.5\"), string.Empty);
                        AddSystemPath(Path.Combine(programFiles, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v3.0\"), string.Empty);
                    }

                    return this.systemPaths;
                }
            }

            #endregion

            #region Public properties

            public IDictionary<string, string> Descriptions
            {
                get { return this.descriptions; }
            }

            public IDictionary<string, int> Priorities
            {
                get { return this.priorities; }
            }

            #endregion

            #region Private methods

            /// <summary>
            /// The locale is appended directly, so path must end with a backslash; the subfolder is
            /// stored with one so LoadDescriptions can append the file name.
            /// </summary>
            private void AddSystemPath(string path, string locale)
            {
                if (this.systemPaths.Contains(path))
                    return;

                if (new DirectoryInfo(path).Exists)
                {
                    this.systemPaths.Add(path);
                    if (locale != string.Empty)
                    {
                        if (new DirectoryInfo(path + locale).Exists)
                            this.systemPaths.Add(path + locale + "\\");
                    }
                }
            }

            /// <summary>
            /// Depth-first pre-order search returning the first node, the start node included,
            /// whose name matches exactly, or null; for a member it finds filterpriority at any
            /// depth below.
            /// </summary>
            private XmlNode GetNodeByName(XmlNode node, string nodeName)
            {
                if (node != null)
                {
                    var result = node.Name == nodeName ? node : null;
                    if (result != null)
                        return result;

                    if (node.HasChildNodes)
                    {
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            result = this.GetNodeByName(child, nodeName);
                            if (result != null)
                                return result;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Non-element nodes, whose Attributes is null, and elements without a name attribute
            /// give an empty string, which LoadXmlDoc then uses as a key.
            /// </summary>
            private string GetNodeName(XmlNode node)
            {
                if (node.Attributes != null)
                {
                    foreach (XmlAttribute att in node.Attributes)
                    {
                        if (att.Name == "name")
                            return att.InnerText;
                    }
                }

                return string.Empty;
            }

            /// <summary>
            /// A filterpriority element with text 2 yields priority 1. Missing or non-numeric text
            /// returns false with priority 0, since the parse exception is caught.
            /// </summary>
            private bool GetNodePriority(XmlNode node, out int priority)
            {
                priority = 0;
                XmlNode filterNode = this.GetNodeByName(node, "filterpriority");
                if (filterNode != null)
                {
                    try
                    {
                        priority = int.Parse(filterNode.InnerText) - 1;
                        return true;
                    }
                    catch
                    {
                    }
                }

                return false;
            }

            /// <summary>
            /// An existing file yields its folder with a trailing backslash, e.g. C:\lib\Foo.dll
            /// gives C:\lib\. Otherwise the first loaded assembly whose simple name matches
            /// case-insensitively supplies its folder; failing both, the empty result makes
            /// LoadDescriptions resolve the bare file name against the working directory.
            /// </summary>
            private string ResolveAssemblyPath(string fullPath, string assemblyName)
            {
                if (!string.IsNullOrEmpty(fullPath) && new FileInfo(fullPath).Exists)
                    return string.Format(@"{0}\", Path.GetDirectoryName(fullPath));

                Assembly assembly;
                AssemblyName an;
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length; i++)
                {
                    assembly = assemblies[i];
                    an = assembly.GetName();
                    if ((an != null) && string.Compare(an.Name, assemblyName, true) == 0)
                        return string.Format(@"{0}\", Path.GetDirectoryName(assembly.Location));
                }

                return string.Empty;
            }

            private void LoadXmlFile(string fileName)
            {
                var doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities the file refers
                // to.
                doc.XmlResolver = null;
                doc.Load(fileName);
                this.LoadXmlDoc(doc);
            }

            /// <summary>
            /// A param x under M:N.C.F(System.Int32) is stored as M:N.C.F(System.Int32).param:x;
            /// only direct children with a name attribute count, and repeated names overwrite
            /// earlier ones.
            /// </summary>
            private void LoadParameters(string name, XmlNode node)
            {
                if (node.HasChildNodes)
                {
                    XmlAttribute att;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Name == "param")
                        {
                            att = child.Attributes["name"];
                            if (att != null)
                                this.descriptions[name + ".param:" + att.Value] = child.InnerXml;
                        }
                        else if (child.Name == "typeparam")
                        {
                            att = child.Attributes["name"];
                            if (att != null)
                                this.descriptions[name + ".typeparam:" + att.Value] = child.InnerXml;
                        }
                    }
                }
            }

            /// <summary>
            /// Only the first members element found is read; a later member with an already-seen
            /// name replaces the earlier text.
            /// </summary>
            private void LoadXmlDoc(XmlDocument doc)
            {
                XmlNode memberNode = this.GetNodeByName(doc, "members");
                if (memberNode != null)
                {
                    for (var child = memberNode.FirstChild; child != null; child = child.NextSibling)
                    {
                        string memberName = this.GetNodeName(child);
                        this.descriptions[memberName] = child.InnerXml;

                        int priority;
                        if (this.GetNodePriority(child, out priority))
                            this.priorities[memberName] = priority;

                        if (child.HasChildNodes)
                            this.LoadParameters(memberName, child);
                    }
                }
            }

            /// <summary>
            /// The assembly's own folder is tried first; SystemPaths, and with it the folder scan,
            /// is only built when that file is missing. Any exception, such as malformed XML,
            /// leaves this culture without the rest of its documentation.
            /// </summary>
            private void LoadDescriptions()
            {
                try
                {
                    // The name keeps its dots: "System.Core" reads "System.Core.xml".
                    var fileName = this.assemblyName + ".xml";

                    var fileInfo = new FileInfo(this.assemblyPath + fileName);
                    if (fileInfo.Exists)
                    {
                        this.LoadXmlFile(fileInfo.FullName);
                    }
                    else
                    {
                        // After the loop fileInfo refers to the last candidate checked, so the
                        // Exists test below decides; with no candidate folders it still refers to
                        // the missing file in the assembly folder.
                        foreach (string path in this.SystemPaths)
                        {
                            fileInfo = new FileInfo(path + fileName);
                            if (fileInfo.Exists)
                            {
                                break;
                            }
                        }

                        if (fileInfo.Exists)
                            LoadXmlFile(fileInfo.FullName);
                    }
                }
                catch
                {
                }
            }

            #endregion
        }

        #endregion
    }
}
