/*
 * Exercises a Roslyn-backed C# and VB parser through Parse, which builds a fixture from the given
 * lines, and reads per-line colouring back through Styles. The tests then check outlining,
 * diagnostics, declaration and reference lookup, smart indent, formatting and capitalizing. The
 * last test checks a solution's documents, with notifications held back during
 * BeginUpdate/EndUpdate. Counter is registered as a listener and tallies the notifications it
 * receives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.CodeAnalysis;
using VelneNo.Common;
using VelneNo.Syntax;
using VelneNo.Syntax.Lexer;
using VelneNo.Syntax.Parsers.Roslyn;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace VelneNo.Tests
{
	public class ParserTests
	{
		/// <summary>
		/// The text is split on '\n' only, so every Point below is (column, line) within those
		/// lines; a caller-supplied solution lets a test add other documents before the parsed one.
		/// </summary>
		private static RoslynParser Parse(string text, bool vb = false, RoslynSolution solution = null)
		{
			solution = solution ?? (vb ? (RoslynSolution)new VbSolution() : new CsSolution());
			return new ParserFixture(solution, vb, text.Split('\n')).Parser;
		}

		private static string Styles(SyntaxParser parser, int line)
		{
			string text = parser.Strings[line];
			// One entry per character; ParseText fills each Data with a style number where 0 means
			// unstyled and n means Scheme.Styles[n - 1].
			var data = new StringItemInfo[text.Length];
			parser.ParseText(0, line, text, ref data);
			var runs = new List<string>();
			for (int i = 0; i < text.Length; i++)
			{
				// Records one entry per run: the first non-blank character whose style differs
				// from its left neighbour or follows whitespace. For "using System;" that gives u,
				// S and ; with their style names.
				if (data[i].Data > 0 && !char.IsWhiteSpace(text[i]) && (i == 0 || data[i].Data != data[i - 1].Data || char.IsWhiteSpace(text[i - 1])))
					runs.Add(parser.Scheme.Styles[data[i].Data - 1].Name + ":" + text[i]);
			}
			// Space-joined so tests can either compare a whole line or look for one run inside it.
			return string.Join(" ", runs);
		}

		[Fact]
		public void CsColouring()
		{
			var parser = Parse("using System;\n/// <summary>Doc</summary>\nclass A { string s = \"x\"; int n = 42; // note\n}\n#region R\nclass B : A { }\n#endregion");
			Assert.Equal("Reserved Words:u Identifiers:S Operators:;", Styles(parser, 0));
			Assert.Contains("XML Comments:/", Styles(parser, 1));
			string line = Styles(parser, 2);
			Assert.Contains("Types:A", line);
			Assert.Contains("Strings:\"", line);
			Assert.Contains("Numbers:4", line);
			Assert.Contains("Comments:/", line);
			Assert.Contains("PreProcessor:#", Styles(parser, 4));
			Assert.Contains("Types:A Operators:{", Styles(parser, 5));

			// two reparses in quick succession: the earlier pass is cancelled and only the later
			// one publishes its semantic colours
			var semantic = new Counter();
			parser.AddNotifier(semantic);
			parser.ReparseText();
			parser.ReparseText();
			// Polls up to 600 × 100 ms for the first semantic notification, then waits two more
			// seconds so that a second, late publication would still be counted.
			for (int i = 0; i < 600 && semantic.Count == 0; i++)
				System.Threading.Thread.Sleep(100);
			System.Threading.Thread.Sleep(2000);
			Assert.Equal(1, semantic.Count);
		}

		[Fact]
		public void VbColouring()
		{
			var parser = Parse("Imports System\n''' <summary>Doc</summary>\nClass A\n    Dim s As String = \"x\" ' note\n    Dim n As Integer = 42\n#Region \"R\"\n    Dim b As A\n#End Region\nEnd Class", vb: true);
			Assert.Equal("Reserved Words:I Identifiers:S", Styles(parser, 0));
			Assert.Contains("XML Comments:'", Styles(parser, 1));
			Assert.Equal("Reserved Words:C Types:A", Styles(parser, 2));
			Assert.Contains("Strings:\"", Styles(parser, 3));
			Assert.Contains("Comments:'", Styles(parser, 3));
			Assert.Contains("Numbers:4", Styles(parser, 4));
			Assert.Contains("PreProcessor:#", Styles(parser, 5));
			Assert.EndsWith("Types:A", Styles(parser, 6));
		}

		[Theory]
		[InlineData(false, "#region Outer\nclass A\n{\n#region Inner\nint x;\n#endregion\n}\n#endregion\n#endregion", "Outer", "Inner")]
		[InlineData(true, "#Region \"Outer\"\nClass A\n#Region \"Inner\"\nDim x As Integer\n#End Region\nEnd Class\n#End Region\n#End Region", "Outer", "Inner")]
		public void OutlinesNestedRegions(bool vb, string text, string outer, string inner)
		{
			var ranges = new List<IRange>();
			Parse(text, vb).Outline(ranges);
			// Single also proves each region name is outlined exactly once.
			var o = ranges.OfType<OutlineRange>().Single(r => r.Text == outer);
			var i = ranges.OfType<OutlineRange>().Single(r => r.Text == inner);
			Assert.Equal(o.Level + 1, i.Level);
			Assert.Equal(new Point(0, 0), o.StartPoint);
			// the last line is a stray end, skipped
			Assert.Equal(text.Split('\n').Length - 2, o.EndPoint.Y);
			Assert.True(i.StartPoint.Y > o.StartPoint.Y && i.EndPoint.Y < o.EndPoint.Y);
			// the class block is outlined too
			Assert.Contains(ranges.OfType<OutlineRange>(), r => r.StartPoint.Y == 1 && r.Text == "...");
		}

		[Fact]
		public void SyntaxErrorsWithSeverityAndRange()
		{
			var errors = new List<ISyntaxError>();
			Parse("class A\n{\n    void M() { int unused; int x = 1 }\n}").GetSyntaxErrors(errors);
			var error = errors.Single(e => e.ErrorType == SyntaxErrorType.Error);
			Assert.Equal(new Point(37, 2), error.Range.StartPoint);
			// First, not Single, because more than one warning may be reported for this method.
			var warning = errors.First(e => e.ErrorType == SyntaxErrorType.Warning);
			Assert.Equal(new Point(19, 2), warning.Range.StartPoint);
			Assert.Equal(new Point(25, 2), warning.Range.EndPoint);

			errors.Clear();
			// The return value is the number of diagnostics added to the list.
			Assert.Equal(0, Parse("class A { }").GetSyntaxErrors(errors));
			Assert.Empty(((RoslynRepository)new CsParser(new CsSolution()).CompletionRepository).GetDiagnostics());
			// a VB module and CStr bind to the VB runtime
			Assert.Equal(0, Parse("Module M\nSub Main()\nDim s As String = CStr(1)\nSystem.Console.WriteLine(s)\nEnd Sub\nEnd Module", vb: true).GetSyntaxErrors(errors));
		}

		[Fact]
		public void FindsDeclarationAlsoInAnotherDocument()
		{
			var solution = new CsSolution();
			solution.AddDocument("other.cs", "class Other\n{\n    public static int Value;\n}");
			var parser = Parse("class A : Other\n{\n    int n = Other.Value;\n    int m;\n    int k = System.Math.Abs(Value);\n}", solution: solution);

			var node = (SyntaxNode)parser.FindDeclaration(string.Empty, new Point(20, 2));
			Assert.Equal("other.cs", node.SyntaxTree.FilePath);
			Assert.Equal(2, node.GetLocation().GetLineSpan().StartLinePosition.Line);

			node = (SyntaxNode)parser.FindDeclaration(string.Empty, new Point(8, 3));
			Assert.Equal("Test.cs", node.SyntaxTree.FilePath);
			Assert.Equal("m", node.ToString());

			// an argument naming a member declared in the other document
			node = (SyntaxNode)parser.FindDeclaration(string.Empty, new Point(29, 4));
			Assert.Equal(new object[] { "other.cs", "Value" }, new object[] { node.SyntaxTree.FilePath, node.ToString() });

			Assert.Null(parser.FindDeclaration(string.Empty, new Point(5, 40)));
		}

		[Fact]
		public void FindsReferences()
		{
			var parser = Parse("class A\n{\n    int count;\n    void M() { count = count + 1; }\n}");
			var references = new RangeList();
			Assert.Equal(3, parser.FindReferences(new Point(8, 2), references));
			Assert.Contains(references, r => r.StartPoint == new Point(15, 3) && r.EndPoint == new Point(20, 3));
			Assert.Contains(references, r => r.StartPoint == new Point(23, 3));

			var nodes = new List<SyntaxNode>();
			var declaration = (SyntaxNode)parser.FindDeclaration(string.Empty, new Point(8, 2));
			// The node overload finds the same three references as the point overload.
			Assert.Equal(3, parser.FindReferences(declaration, nodes));

			references.Clear();
			Assert.Equal(0, parser.FindReferences(new Point(0, 40), references));
		}

		[Fact]
		public void SmartIndentAndFormat()
		{
			var parser = Parse("class A\n{\nvoid M()\n{\nint x=1;\n}\n}");
			Assert.Equal("\t", parser.GetSmartIndentString(2, true, false, 4));
			Assert.Equal("    ", parser.GetSmartIndentString(2, true, true, 4));

			var edits = new TextUndoList();
			// Column 8 is the end of "int x=1;"; formatting the statement is expected to add
			// spaces.
			var position = new Point(8, 4);
			Assert.True(parser.SmartFormat(ref position, false, 4, edits));
			Assert.Contains(edits, e => e.NewText.Contains(" "));

			edits.Clear();
			var start = new Point(0, 0);
			var end = new Point(1, 6);
			Assert.True(parser.SmartFormat(ref start, ref end, false, 4, false, edits));
			Assert.Contains(edits, e => e.Start.Y == 2 && e.NewText.Contains("\t"));

			edits.Clear();
			position = new Point(3, 40);
			// A point past the last line formats nothing and returns false.
			Assert.False(parser.SmartFormat(ref position, false, 4, edits));
		}

		[Fact]
		public void VbSmartCapitalize()
		{
			var parser = Parse("Class A\nsub M()\ndim x as integer\nend sub\nEnd Class", vb: true);
			// With SmartCapitalize set, range formatting also emits keyword edits such as "dim" to
			// "Dim".
			parser.Options |= ParserOptions.SmartCapitalize;
			var edits = new TextUndoList();
			var start = new Point(0, 0);
			// Column 9 is the end of "End Class", so the range covers the whole text.
			var end = new Point(9, 4);
			parser.SmartFormat(ref start, ref end, false, 4, false, edits);
			Assert.Contains(edits, e => e.NewText == "Dim");
			Assert.Contains(edits, e => e.NewText == "Integer");
		}

		[Fact]
		public void SolutionRegistersDocumentsAndNotifiesOncePerBatch()
		{
			var solution = new CsSolution();
			// A new CsSolution starts with five metadata references; an assembly that cannot be
			// found is refused with false.
			Assert.Equal(5, solution.Project.MetadataReferences.Count);
			Assert.False(solution.RegisterAssembly("No.Such.Assembly"));

			var listener = new Counter();
			solution.AddNotifier(listener);
			// Between BeginUpdate and EndUpdate the two additions raise nothing; EndUpdate then
			// notifies exactly once.
			solution.BeginUpdate();
			var document = solution.AddDocument("a.cs", "class A { }");
			solution.AddDocument("b.cs", "class B { }");
			Assert.Equal(0, listener.Count);
			solution.EndUpdate();
			Assert.Equal(1, listener.Count);

			Assert.Equal(document.Id, solution.FindDocument("a.cs").Id);
			var replaced = solution.ReplaceDocument(document, "a.cs", "class A2 { }");
			Assert.Equal("class A2 { }", replaced.GetTextAsync().Result.ToString());
			Assert.True(solution.RemoveDocument(document));
			// After the replace and the remove the listener has counted two notifications in all.
			Assert.Equal(2, listener.Count);
			Assert.Null(solution.FindDocument("a.cs"));
			// Removing a document that is no longer there returns false.
			Assert.False(solution.RemoveDocument(document));
		}

		private sealed class Counter : INotifier
		{
			public int Count;
			// a parser's notifications count only when its semantic pass is done
			public void Notification(object sender, EventArgs e) { if (!(e is SyntaxParserEventArgs) || ((SyntaxParserEventArgs)e).Semantic) Count++; }
		}
	}
}
