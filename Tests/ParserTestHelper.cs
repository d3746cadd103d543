using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using VelneNo.Common;
using VelneNo.Syntax;
using VelneNo.Syntax.CodeCompletion;
using VelneNo.Syntax.Parsers.Roslyn;
using VelneNo.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace VelneNo.Tests
{
	/// <summary>
	/// A C# or VB parser set up as an editor sets it up: over its own solution (so tests stay
	/// independent), with a file name and the lines of the text, parsed and waited for until the
	/// semantic pass is done.
	/// </summary>
	public sealed class ParserFixture : INotifier, IStrings
	{
		private readonly ManualResetEvent parsed = new ManualResetEvent(false);
		private List<string> lines = new List<string>();

		public ParserFixture(bool vb, params string[] text)
			: this(vb ? (RoslynSolution)new VbSolution() : new CsSolution(), vb, text)
		{
		}

		public ParserFixture(RoslynSolution solution, bool vb, params string[] text)
		{
			Solution = solution;
			Parser = vb ? (RoslynParser)new VbParser(solution) : new CsParser(solution);
			Parser.FileName = vb ? "Test.vb" : "Test.cs";
			Parser.Options |= ParserOptions.NeedNotifyTextParsed;
			Parser.AddNotifier(this);
			SetText(text);
		}

		public RoslynSolution Solution { get; private set; }

		public RoslynParser Parser { get; private set; }

		public IList<string> Lines
		{
			get { return lines; }
		}

		/// <summary>
		/// Replaces the text (one string per line) and waits for the reparse.
		/// </summary>
		public void SetText(params string[] text)
		{
			lines = text.ToList();
			parsed.Reset();
			Parser.Strings = this;
			Parser.ReparseText();
			Assert.True(parsed.WaitOne(60000), "the parse did not finish");
		}

		/// <summary>
		/// The position (x = column, y = line) just after the first occurrence of marker, moved by
		/// offset characters.
		/// </summary>
		public Point After(string marker, int offset = 0)
		{
			for (int y = 0; y < lines.Count; y++)
			{
				int x = lines[y].IndexOf(marker, StringComparison.Ordinal);
				if (x >= 0)
					return new Point(x + marker.Length + offset, y);
			}
			throw new ArgumentException("not in the text: " + marker);
		}

		/// <summary>
		/// Asks for completion as an editor does after the character key was typed at position.
		/// </summary>
		public CodeCompletionArgs Complete(Point position, char key)
		{
			return Complete(position, new CodeCompletionArgs { KeyChar = key });
		}

		/// <summary>
		/// Asks for completion of the given type (CompleteWord, QuickInfo, SnippetsCompletion...).
		/// </summary>
		public CodeCompletionArgs Complete(Point position, CodeCompletionType type)
		{
			return Complete(position, new CodeCompletionArgs { CompletionType = type });
		}

		public CodeCompletionArgs Complete(Point position, CodeCompletionArgs e)
		{
			Parser.CodeCompletion(lines[position.Y], null, position, e);
			return e;
		}

		/// <summary>
		/// The names of the provider's entries (the text, for a tooltip); empty for no provider.
		/// </summary>
		public static List<string> Names(ICodeCompletionProvider provider)
		{
			var result = new List<string>();
			for (int i = 0; provider != null && i < provider.Count; i++)
			{
				var member = provider[i] as IListMember;
				result.Add(member != null ? member.Name : Convert.ToString(provider[i]));
			}
			return result;
		}

		void INotifier.Notification(object sender, EventArgs e)
		{
			var args = e as SyntaxParserEventArgs;
			if (args != null && args.Semantic)
				parsed.Set();
		}

		string IStrings.Text
		{
			get { return string.Join("\r\n", lines); }
		}

		int IStrings.Count
		{
			get { return lines.Count; }
		}

		string IStrings.this[int index]
		{
			get { return lines[index]; }
		}
	}
}
