using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using VelneNo.Common;
using VelneNo.Syntax;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Syntax.Lexer;
using VelneNo.Syntax.Parsers.Roslyn;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;

namespace ParserExample
{
	/// <summary>
	/// Usage: ParserExample FILE.cs|FILE.vb LINE COLUMN [CHAR|TYPE|AutoComplete|SnippetBody [ENTRY]]
	/// Sets up a parser as an editor does and prints what it finds in the file; LINE and COLUMN
	/// are one-based, CHAR is the character typed just before the position (default: a request
	/// for the word at the position); TYPE names a CodeCompletionType (QuickInfo...), AutoComplete and
	/// SnippetBody ask for the code that closes a block or fills a switch, ENTRY chooses a list entry.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: ParserExample FILE.cs|FILE.vb LINE COLUMN [CHAR|TYPE|AutoComplete|SnippetBody [ENTRY]]");
				return 2;
			}

			string fileName = args[0];
			var lines = File.ReadAllText(fileName).Replace("\r\n", "\n").Split('\n').ToList();
			var position = new Point(int.Parse(args[2]) - 1, int.Parse(args[1]) - 1);
			bool vb = fileName.EndsWith(".vb", StringComparison.OrdinalIgnoreCase);

			RoslynSolution solution = vb ? (RoslynSolution)VbSolution.DefaultSolution : CsSolution.DefaultSolution;
			// REFERENCE=path/Lib.dll registers that assembly; its Lib.xml beside it describes its members.
			string reference = Environment.GetEnvironmentVariable("REFERENCE");
			if (!string.IsNullOrEmpty(reference))
			{
				solution.BaseDirectory = Path.GetDirectoryName(Path.GetFullPath(reference));
				solution.RegisterAssembly(Path.GetFileNameWithoutExtension(reference));
			}
			RoslynParser parser = vb ? (RoslynParser)new VbParser(solution) : new CsParser(solution);
			parser.FileName = Path.GetFileName(fileName);
			parser.Strings = new Lines(lines);
			var parsed = new ParseListener();
			parser.AddNotifier(parsed);
			parser.Options |= ParserOptions.NeedNotifyTextParsed;
			parser.ReparseText();
			if (!parsed.Done.WaitOne(60000))
				Console.Error.WriteLine("the parse did not finish in time");

			Console.WriteLine("== colouring");
			for (int i = 0; i < lines.Count; i++)
				Console.WriteLine("{0,4}: {1}", i + 1, Colouring(parser, i, lines[i]));

			Console.WriteLine("== outline");
			var ranges = new List<IRange>();
			parser.Outline(ranges);
			foreach (OutlineRange range in ranges.OfType<OutlineRange>())
				Console.WriteLine("level {0} {1} \"{2}\"", range.Level, Format(range), range.Text);

			Console.WriteLine("== errors");
			var errors = new List<ISyntaxError>();
			parser.GetSyntaxErrors(errors);
			foreach (var error in errors)
				Console.WriteLine("{0} {1} {2}", error.ErrorType, Format(error.Range), error.Description);

			Console.WriteLine("== declaration at {0}:{1}", args[1], args[2]);
			var node = parser.FindDeclaration(string.Empty, position) as SyntaxNode;
			if (node != null)
			{
				var span = node.GetLocation().GetLineSpan();
				Console.WriteLine("{0} ({1},{2}): {3}", span.Path, span.StartLinePosition.Line + 1, span.StartLinePosition.Character + 1, node.ToString().Split('\n')[0].Trim());
				var references = new RangeList();
				parser.FindReferences(position, references);
				Console.WriteLine("references: {0}", string.Join(" ", references.Select(Format)));
			}
			else
				Console.WriteLine("none");

			string code;
			if (args.Length > 3 && (args[3] == "AutoComplete" || args[3] == "SnippetBody"))
			{
				bool done = args[3] == "AutoComplete" ? parser.ProcessAutoComplete(lines[position.Y], position, out code) : parser.ProcessSnippetBody(lines[position.Y], position, out code);
				Console.WriteLine("== {0}: {1}\r\n{2}", args[3], done, code);
				return 0;
			}
			var e = new CodeCompletionArgs();
			if (args.Length > 3 && args[3].Length == 1)
				e.KeyChar = args[3][0];
			else
				e.CompletionType = args.Length > 3 ? (CodeCompletionType)Enum.Parse(typeof(CodeCompletionType), args[3]) : CodeCompletionType.CompleteWord;
			parser.CodeCompletion(lines[position.Y], null, position, e);
			Console.WriteLine("== completion ({0}) {1}..{2}", e.CompletionType, Format(e.StartPosition), Format(e.EndPosition));
			var provider = e.Provider;
			if (provider is ParameterInfo)
				Console.WriteLine("overload {0} of {1}, argument {2}", provider.SelIndex, provider.Count, ((ParameterInfo)provider).CurrentParamIndex);
			// A word list shows, as an editor does, the entries that start with the word typed so far
			// (all entries when none does).
			bool words = e.CompletionType == CodeCompletionType.CompleteWord || e.CompletionType == CodeCompletionType.MembersCompletion;
			string typed = words && e.StartPosition.Y == position.Y && e.StartPosition.X < position.X ? lines[position.Y].Substring(e.StartPosition.X, position.X - e.StartPosition.X).Trim() : string.Empty;
			if (provider == null || !Enumerable.Range(0, provider.Count).Any(i => provider[i].ToString().StartsWith(typed, StringComparison.OrdinalIgnoreCase)))
				typed = string.Empty;
			for (int i = 0, shown = 0; provider != null && i < provider.Count && shown < 40; i++)
			{
				var member = provider[i] as ListMember;
				if (member != null && !member.Name.StartsWith(typed, StringComparison.OrdinalIgnoreCase))
					continue;
				shown++;
				Console.WriteLine(member != null ? string.Format("{0}{1} | {2} | {3} | {4} | +{5} | {6}", member.Name, member.GetParamText(false), member.DisplayText, member.Qualifier, member.DataType, member.Overloads, member.Description.Replace("\r\n", " ")) : Convert.ToString(provider[i]));
			}
			// A fifth argument chooses that entry as the user would and prints the text it inserts.
			var list = provider as ListMembers;
			if (list != null && args.Length > 4)
			{
				for (list.SelIndex = 0; list.SelIndex < list.Count && list[list.SelIndex].Name != args[4]; list.SelIndex++)
					;
				var closing = list.Close(e.StartPosition, e.EndPosition);
				Console.WriteLine("== chosen {0}..{1}:\r\n{2}", Format(closing.StartPosition), Format(closing.EndPosition), closing.Text);
			}
			return 0;
		}

		private static string Colouring(SyntaxParser parser, int line, string text)
		{
			var data = new StringItemInfo[text.Length];
			parser.ParseText(0, line, text, ref data);
			var result = new StringBuilder();
			for (int i = 0; i < text.Length;)
			{
				int j = i;
				while (j < text.Length && data[j].Data == data[i].Data)
					j++;
				if (data[i].Data > 0 && text.Substring(i, j - i).Trim() != string.Empty)
					result.AppendFormat("[{0}:{1}]", parser.Scheme.Styles[data[i].Data - 1].Name, text.Substring(i, j - i));
				i = j;
			}
			return result.ToString();
		}

		private static string Format(Point p)
		{
			return string.Format("({0},{1})", p.Y + 1, p.X == int.MaxValue ? "end" : (p.X + 1).ToString());
		}

		private static string Format(IRange range)
		{
			return Format(range.StartPoint) + "-" + Format(range.EndPoint);
		}

		/// <summary>
		/// Signals when the parser reports its semantic pass done, as an editor waits to repaint.
		/// </summary>
		private sealed class ParseListener : INotifier
		{
			public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

			public void Notification(object sender, EventArgs e)
			{
				var args = e as SyntaxParserEventArgs;
				if (args != null && args.Semantic)
					Done.Set();
			}
		}

		/// <summary>
		/// The file's lines as the parser reads them (joined with CR LF, as the parser counts line
		/// breaks).
		/// </summary>
		private sealed class Lines : IStrings
		{
			private readonly IList<string> lines;

			public Lines(IList<string> lines)
			{
				this.lines = lines;
			}

			public string Text
			{
				get { return string.Join("\r\n", lines); }
			}

			public int Count
			{
				get { return lines.Count; }
			}

			public string this[int index]
			{
				get { return lines[index]; }
			}
		}
	}
}
