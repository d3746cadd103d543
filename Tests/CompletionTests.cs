/*
 * Checks what the C# and VB parsers offer when an editor asks for completion. Each test builds a
 * small source with Cs or Vb (or raw lines), parses it in its own ParserFixture and asks at
 * positions found with After. A null Provider means nothing is offered at that spot; otherwise
 * Names and Entry read the entries. Most tests cover member lists, keywords, overrides, event
 * handlers, parameter and quick info, XML doc templates and snippets. The last two call the
 * parser's ProcessAutoComplete and ProcessSnippetBody directly to get the text of a block body.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace VelneNo.Tests
{
	/// <summary>
	/// Code completion as an editor asks the C# and VB parsers for it.
	/// </summary>
	public class CompletionTests
	{
		private static string[] Cs(params string[] members)
		{
			return new[] { "using System;", "using System.Windows.Forms;", "namespace Demo {", "public enum Colour { Red, Green, Blue }",
				"public class Base {", "/// <summary>Describes the item.</summary>", "public virtual string Describe(int depth) { return \"\"; }", "}",
				"public class Form1 : Base {", "Button button1 = new Button();", "Colour colour;" }.Concat(members).Concat(new[] { "}", "}" }).ToArray();
		}

		private static string[] Vb(params string[] members)
		{
			return new[] { "Imports System", "Public Class Base", "''' <summary>Describes the item.</summary>",
				"Public Overridable Function Describe(depth As Integer) As String", "Return \"\"", "End Function", "End Class",
				"Public Class Form1", "Inherits Base" }.Concat(members).Concat(new[] { "End Class" }).ToArray();
		}

		/// <summary>
		/// Returns the first entry with exactly that name as a ListMember, or null when the list
		/// lacks it; an entry of another type would make the cast throw.
		/// </summary>
		private static ListMember Entry(ICodeCompletionProvider provider, string name)
		{
			return ParserFixture.Names(provider).Contains(name) ? (ListMember)provider[ParserFixture.Names(provider).IndexOf(name)] : null;
		}

		[Fact]
		public void MemberListAfterDot()
		{
			var cs = new ParserFixture(false, Cs("void Run(string text) {", "text.", "// text.", "text = text.Trim();", "}"));
			var e = cs.Complete(cs.After("text."), '.');
			var substring = Entry(e.Provider, "Substring");
			// Substring is public, returns string and has overloads, and its Description names it.
			Assert.Equal(new object[] { "public", "string", true }, new object[] { substring.Qualifier, substring.DataType, substring.Overloads > 0 });
			Assert.Contains("Substring", substring.Description);
			// The list starts at the column right after the dot, not at the start of text.
			Assert.Equal(cs.After("text."), e.StartPosition);
			// The same dot inside a line comment yields no list.
			Assert.Null(cs.Complete(cs.After("// text."), '.').Provider);
			// A '.' reported after the "Tr" of Trim, in the middle of an identifier, offers no
			// list either.
			Assert.Null(cs.Complete(cs.After("text = text.Tr"), '.').Provider);

			var vb = new ParserFixture(true, Vb("Sub Run(text As String)", "text.", "End Sub"));
			// In VB the same member's type is spelled the VB way, String.
			Assert.Equal("String", Entry(vb.Complete(vb.After("text."), '.').Provider, "Substring").DataType);
		}

		[Fact]
		public void KeywordsAndCompleteWord()
		{
			var cs = new ParserFixture(false, Cs("void ShowDemo() { }", "void Run(string text) {", "whi", "// whi", "}", "pub"));
			// CompleteWord inside a method body mixes keywords with names in scope, such as the
			// parameter text.
			var provider = cs.Complete(cs.After("whi"), CodeCompletionType.CompleteWord).Provider;
			var names = ParserFixture.Names(provider);
			Assert.Contains("while", names);
			Assert.Contains("text", names);
			// only the leading namespace and type are cut from a member's display text
			Assert.Equal("ShowDemo", Entry(provider, "ShowDemo").DisplayText);
			// a field of an enum type is a field, not an enum member
			Assert.Equal(new object[] { "Field", 8 }, new object[] { Entry(provider, "colour").Qualifier, Entry(provider, "colour").MemberType });
			// Even at the very start of the first using line, a word list is still returned.
			Assert.NotNull(cs.Complete(new Point(0, 0), CodeCompletionType.CompleteWord).Provider);
			// Typing the identifier character 'i' asks for the same list.
			Assert.Contains("while", ParserFixture.Names(cs.Complete(cs.After("whi"), 'i').Provider));
			// At class member level, "pub" offers modifiers such as public but no statement
			// keyword such as while.
			var members = ParserFixture.Names(cs.Complete(cs.After("pub"), CodeCompletionType.CompleteWord).Provider);
			Assert.Contains("public", members);
			Assert.DoesNotContain("while", members);
			Assert.Null(cs.Complete(cs.After("// whi"), CodeCompletionType.CompleteWord).Provider);

			var vb = new ParserFixture(true, Vb("Sub Run()", "Whi", "Dim s As str", "End Sub"));
			names = ParserFixture.Names(vb.Complete(vb.After("Whi"), CodeCompletionType.CompleteWord).Provider);
			// Inside the Sub, the statement keywords while, next and redim are offered, and
			// namespace is not.
			Assert.Equal(new[] { true, true, true, false }, new[] { "while", "next", "redim", "namespace" }.Select(names.Contains).ToArray());
			// VB names are case-insensitive: the keyword and the type are one entry
			Assert.Single(ParserFixture.Names(vb.Complete(vb.After("As str"), CodeCompletionType.CompleteWord).Provider), n => string.Equals(n, "String", StringComparison.OrdinalIgnoreCase));

			vb = new ParserFixture(true, "Imports System", "Namespace Demo", "Nam", "Class Form1", "Private day As DayOfWeek", "Sub ShowDemo()", "End Sub", "Sub Run()",
				"Dim items As New System.Collections.Generic.List(Of System.Text.StringBuilder)", "Whi", "End Sub", "End Class", "End Namespace");
			provider = vb.Complete(vb.After("Whi"), CodeCompletionType.CompleteWord).Provider;
			// The Sub's display text carries the Public it has by default, and the field reads
			// like the C# one. The generic type drops the namespaces from both the list and its
			// argument.
			Assert.Equal(new object[] { "Public Sub ShowDemo", "Field", 8, "List(Of StringBuilder)" }, new object[] { Entry(provider, "ShowDemo").DisplayText, Entry(provider, "day").Qualifier, Entry(provider, "day").MemberType, Entry(provider, "items").DataType });
			// in a namespace, after "Nam" on the third line
			names = ParserFixture.Names(vb.Complete(new Point(3, 2), CodeCompletionType.CompleteWord).Provider);
			// There namespace is offered, but the statement keyword next is not.
			Assert.Equal(new[] { true, false }, new[] { "namespace", "next" }.Select(names.Contains).ToArray());
			// As in C#, the very first position still yields a list.
			Assert.NotNull(vb.Complete(new Point(0, 0), CodeCompletionType.CompleteWord).Provider);
		}

		[Fact]
		public void OverrideList()
		{
			var cs = new ParserFixture(false, Cs("override ", "int x = 1;"));
			var list = (ListMembers)cs.Complete(cs.After("override "), ' ').Provider;
			Assert.Contains("Describe", ParserFixture.Names(list));
			// Closing the list with Describe selected by its index produces the text to insert.
			list.SelIndex = ParserFixture.Names(list).IndexOf("Describe");
			var closing = list.Close(cs.After("override "), cs.After("override "));
			// The override is written out with the access and return type from Base.
			Assert.StartsWith("public override string Describe(", closing.Text);
			// The text starts at column 0, so it replaces the typed keyword rather than following
			// it, and UseFormat is true.
			Assert.Equal(new object[] { 0, true }, new object[] { closing.StartPosition.X, closing.UseFormat });
			Assert.Null(cs.Complete(cs.After("int "), ' ').Provider);

			var vb = new ParserFixture(true, Vb("Protected Overridable ReadOnly Property Legs As Integer", "Get", "Return 4", "End Get", "End Property")
				.Concat(new[] { "Public Class Derived", "Inherits Form1", "Overrides ", "End Class" }).ToArray());
			list = (ListMembers)vb.Complete(vb.After("Overrides "), ' ').Provider;
			list.SelIndex = ParserFixture.Names(list).IndexOf("Describe");
			// The VB text begins with a lower-case "overrides", adds ByVal to the parameter and
			// returns MyBase.Describe(depth), with a '|' before that line's Return.
			Assert.Equal("overrides Function Describe(ByVal depth As Integer) As String\r\n\t|Return MyBase.Describe(depth)\r\nEnd Function", list.Close(vb.After("Overrides "), vb.After("Overrides ")).Text);
			list.SelIndex = ParserFixture.Names(list).IndexOf("Legs");
			// For the ReadOnly property only a Get block is generated, and it returns MyBase.Legs.
			Assert.Equal("overrides Property Legs As Integer\r\n\tGet\r\n\t|Return MyBase.Legs\r\n\tEnd Get\r\nEnd Property", list.Close(vb.After("Overrides "), vb.After("Overrides ")).Text);
		}

		[Fact]
		public void EventHandlerName()
		{
			var cs = new ParserFixture(false, Cs("void Run() {", "button1.Click += ", "button1.GotFocus += ", "}", "void Other() {", "colour = ", "}"));
			// After "+= " on an event, the one entry is a handler name built from the field and
			// event names, ending in a semicolon.
			Assert.Equal(new[] { "button1_Click;" }, ParserFixture.Names(cs.Complete(cs.After("Click += "), ' ').Provider));
			Assert.Equal(new[] { "button1_GotFocus;" }, ParserFixture.Names(cs.Complete(cs.After("GotFocus += "), ' ').Provider));
			// A plain assignment to a field that is not an event offers nothing.
			Assert.Null(cs.Complete(cs.After("colour = "), ' ').Provider);
		}

		[Fact]
		public void ParameterInfoOfCall()
		{
			var cs = new ParserFixture(false, Cs("void Run() {", "Math.Max(1, ", "}", "void Other() {", "if (", "}", "void Note() {", "Math.Max(1, // one,", "2); }"));
			var info = (ParameterInfo)cs.Complete(cs.After("Max(1, "), ',').Provider;
			// Each overload of Math.Max is its own entry under the same name.
			Assert.True(info.Count > 1 && ParserFixture.Names(info).All(n => n == "Max"));
			// The first overload is selected, and after one comma the second parameter (index 1)
			// is current.
			Assert.Equal(new[] { 0, 1 }, new[] { info.SelIndex, info.CurrentParamIndex });
			// Right after the opening parenthesis, the first parameter (index 0) is current.
			Assert.Equal(0, ((ParameterInfo)cs.Complete(cs.After("Max("), '(').Provider).CurrentParamIndex);
			// The parenthesis of an if is not a call, so no parameter info is given.
			Assert.Null(cs.Complete(cs.After("if ("), '(').Provider);
			// nor at the end of a comment after code
			Assert.Null(cs.Complete(cs.After("one,"), ',').Provider);

			var vb = new ParserFixture(true, Vb("Sub Run()", "Math.Max(1, ", "End Sub"));
			info = (ParameterInfo)vb.Complete(vb.After("Max(1, "), ',').Provider;
			// VB counts the comma the same way.
			Assert.Equal(new[] { 0, 1 }, new[] { info.SelIndex, info.CurrentParamIndex });
		}

		[Fact]
		public void GenericParameterInfo()
		{
			var cs = new ParserFixture(false, Cs("void Run(int a, int b) {", "var list = new System.Collections.Generic.List<", "}", "void Other(int a, int b) { bool c = a < b; }"));
			var e = cs.Complete(cs.After("List<"), '<');
			// The generic type is shown with its namespace and type parameter.
			Assert.Equal("System.Collections.Generic.List<T>", ((ListMember)e.Provider[0]).DisplayText);
			// A '<' that is a less-than operator gives no list.
			Assert.Null(cs.Complete(cs.After("a <"), '<').Provider);

			var vb = new ParserFixture(true, Vb("Sub Run()", "Dim d As System.Collections.Generic.Dictionary(Of String, ", "End Sub"));
			// VB asks for GenericParameter explicitly; after the comma inside (Of ...), the single
			// entry is the type name Dictionary.
			Assert.Equal("Dictionary", ParserFixture.Names(vb.Complete(vb.After("(Of String, "), CodeCompletionType.GenericParameter).Provider).Single());
		}

		[Fact]
		public void QuickInfoAtPosition()
		{
			var cs = new ParserFixture(false, Cs("void Run(string s) {", "s = Describe(s.Length);", "}"));
			// Quick info on the name Describe is one string: the qualified signature, then "<br>",
			// then the XML summary from Base.
			Assert.Equal("Demo.Base.Describe(int)<br>Describes the item.", cs.Complete(cs.After("s = De"), CodeCompletionType.QuickInfo).Provider[0]);
			Assert.Null(cs.Complete(cs.After("void R"), CodeCompletionType.QuickInfo).Provider);

			var vb = new ParserFixture(true, Vb("Sub Run(s As String)", "s = Describe(s.Length)", "End Sub"));
			// The VB signature text differs, but it ends with the same summary.
			Assert.EndsWith("<br>Describes the item.", (string)vb.Complete(vb.After("s = De"), CodeCompletionType.QuickInfo).Provider[0]);
		}

		[Fact]
		public void XmlDocumentationTemplate()
		{
			var cs = new ParserFixture(false, Cs("  ///", "public int Add(int a, int b) { return a + b; }", "\t///", "void Run() {", "\t\t///", "Run();", "}"));
			var e = cs.Complete(cs.After("  ///"), '/');
			// Typing the third '/' before Add yields a summary with a '|' line, one param element
			// per parameter and a returns element for the int result.
			Assert.Equal("/// <summary>\r\n/// |\r\n/// </summary>\r\n/// <param name=\"a\"></param>\r\n/// <param name=\"b\"></param>\r\n/// <returns></returns>", e.Provider[0]);
			// The template replaces columns 2 to 5, which are the three slashes after the
			// two-space indent.
			Assert.Equal(new object[] { 2, 5 }, new object[] { e.StartPosition.X, e.EndPosition.X });
			// Run returns void, so its template has no returns element.
			Assert.DoesNotContain("returns", (string)cs.Complete(cs.After("\t///"), '/').Provider[0]);
			// Inside a method body, before a statement, no template is offered.
			Assert.Null(cs.Complete(cs.After("\t\t///"), '/').Provider);

			var vb = new ParserFixture(true, Vb("  '''", "Sub Run(x As Integer)", "End Sub"));
			// VB builds the same shape with ''' and, for a Sub, no returns element.
			Assert.Equal("''' <summary>\r\n''' |\r\n''' </summary>\r\n''' <param name=\"x\"></param>", vb.Complete(vb.After("  '''"), '\'').Provider[0]);
			Assert.Null(vb.Complete(vb.After("''' <summary>"), '\'').Provider);
		}

		[Fact]
		public void CodeSnippets()
		{
			var cs = new ParserFixture(false, Cs());
			var snippets = (ListMembers)cs.Complete(cs.After("Colour colour;"), CodeCompletionType.SnippetsCompletion).Provider;
			snippets.SelIndex = ParserFixture.Names(snippets).IndexOf("for");
			// The for snippet's text puts a '|' where the loop bound goes.
			Assert.Equal("for (int i = 0; i < |; i++)\r\n{\r\n}", snippets.Close(default, default).Text);

			var vb = new ParserFixture(true, Vb());
			// The VB snippets include If.
			Assert.Contains("If", ParserFixture.Names(vb.Complete(vb.After("Inherits Base"), CodeCompletionType.SnippetsCompletion).Provider));
		}

		[Fact]
		public void DescriptionFromXmlDocumentationFile()
		{
			// Compiles a small library with Roslyn into a temp folder, writing Doc.Lib.dll with
			// its XML documentation file Doc.Lib.xml beside it. Only Turn has a summary.
			string dir = Path.Combine(Path.GetTempPath(), "DocLibTest");
			Directory.CreateDirectory(dir);
			var tree = CSharpSyntaxTree.ParseText("namespace DocLib { public class Widget { /// <summary>Turns the widget.</summary>\r\npublic void Turn() { }\r\npublic void Stop() { } } }");
			var compilation = CSharpCompilation.Create("Doc.Lib", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
			using (var dll = File.Create(Path.Combine(dir, "Doc.Lib.dll")))
			using (var xml = File.Create(Path.Combine(dir, "Doc.Lib.xml")))
				Assert.True(compilation.Emit(dll, xmlDocumentationStream: xml).Success);

			// A fresh C# solution searches that folder and loads the assembly by name, so the test
			// source can use DocLib.Widget.
			var solution = new CsSolution();
			solution.AssemblySearchPaths = new[] { dir };
			Assert.True(solution.RegisterAssembly("Doc.Lib"));
			var cs = new ParserFixture(solution, false, "class C {", "void Run(DocLib.Widget w) {", "w.", "}", "}");
			var provider = cs.Complete(cs.After("w."), '.').Provider;
			// Turn's description ends with a line break followed by the summary read from the XML
			// file.
			Assert.EndsWith("\r\nTurns the widget.", Entry(provider, "Turn").Description);
			// Stop has no documentation, so its description stays on one line.
			Assert.DoesNotContain("\r\n", Entry(provider, "Stop").Description);
		}

		[Fact]
		public void VbBlockCompletion()
		{
			var vb = new ParserFixture(true, "Module M", "Sub Run(x As Boolean)", "If x Then", "End Sub", "End Module");
			string code;
			// ProcessAutoComplete gets a line's text and a position at its end. Lines[2] is "If x
			// Then" inside a Sub, and the returned code adds an empty line and the closing End If.
			Assert.True(vb.Parser.ProcessAutoComplete(vb.Lines[2], vb.After("If x Then"), out code));
			Assert.Equal("\r\n\r\nEnd If", code);

			// SetText swaps in new lines and waits for the new parse before the next call.
			vb.SetText("Module M", "Sub Run()", "End Module");
			Assert.True(vb.Parser.ProcessAutoComplete(vb.Lines[1], vb.After("Sub Run()"), out code));
			Assert.Equal("\r\n\r\nEnd Sub", code);

			vb.SetText("Module M", "Function Done() As Boolean", "Return True", "End Function", "End Module");
			// A plain statement such as Return True yields false.
			Assert.False(vb.Parser.ProcessAutoComplete(vb.Lines[2], vb.After("Return True"), out code));
		}

		[Fact]
		public void CsSwitchBody()
		{
			var cs = new ParserFixture(false, Cs("void Run() {", "switch (colour)", "{", "}", "DayOfWeek day = 0;", "switch (day)", "}"));
			string code;
			// Inside the parentheses of "switch (colour", the body lists one case per Colour
			// member in declaration order, each with break, then default.
			Assert.True(cs.Parser.ProcessSnippetBody(cs.Lines[12], cs.After("switch (colour"), out code));
			Assert.Equal("case Colour.Red: \r\nbreak;\r\ncase Colour.Green: \r\nbreak;\r\ncase Colour.Blue: \r\nbreak;\r\ndefault:\r\nbreak;", code);
			// Right after the switch keyword, before any expression, no body is produced.
			Assert.False(cs.Parser.ProcessSnippetBody(cs.Lines[12], cs.After("switch"), out code));
			Assert.True(cs.Parser.ProcessSnippetBody(cs.Lines[16], cs.After("switch (day"), out code));
			// Framework enums work as well: DayOfWeek's members become cases.
			Assert.Contains("case DayOfWeek.Monday: \r\nbreak;\r\n", code);
		}
	}
}
