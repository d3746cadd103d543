using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace VelneNo.Syntax.CodeCompletion
{
	public interface ICodeSnippetsProvider : ICodeCompletionProvider
	{
		ImageList Images { set; }
		void LoadStream(TextReader reader);
	}

	/// <summary>
	/// One snippet: its shortcut, description and code (the caret marker inside).
	/// </summary>
	public class CodeSnippetMember : ListMember
	{
		public CodeSnippetMember(IListMembers owner, string name, string description, string code)
			: base(owner)
		{
			Name = name;
			Description = description;
			Code = code;
		}

		public string Code { get; private set; }

		public override string GetTemplate(bool compact)
		{
			return Code;
		}
	}

	/// <summary>
	/// Snippets loaded from XML of the form
	/// &lt;CodeSnippets&gt;&lt;CodeSnippet Name="..." Description="..."&gt;code&lt;/CodeSnippet&gt;&lt;/CodeSnippets&gt;.
	/// XML reads line breaks as LF; the code gets CR LF, as the other templates have.
	/// </summary>
	public class CodeSnippets : ListMembers, ICodeSnippetsProvider
	{
		public void LoadStream(TextReader reader)
		{
			var document = new XmlDocument();
			document.Load(reader);
			foreach (XmlElement node in document.GetElementsByTagName("CodeSnippet"))
				Add(new CodeSnippetMember(this, node.GetAttribute("Name"), node.GetAttribute("Description"), node.InnerText.Trim('\r', '\n').Replace("\r\n", "\n").Replace("\n", "\r\n")));
		}

		public override string GetText(int index)
		{
			return this[index].GetTemplate(false);
		}
	}

	/// <summary>
	/// The snippets of a language that lists them among its members.
	/// </summary>
	public class CodeSnippetMembers : CodeSnippets
	{
	}
}
