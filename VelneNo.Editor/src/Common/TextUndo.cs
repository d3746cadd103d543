using System.Collections.Generic;
using System.Drawing;

namespace VelneNo.Common
{
	/// <summary>
	/// One edit: the text from Start to End is replaced by NewText.
	/// </summary>
	public class TextUndo
	{
		public TextUndo(Point start, Point end, string newText)
		{
			Start = start;
			End = end;
			NewText = newText;
		}

		public Point Start { get; private set; }
		public Point End { get; private set; }
		public string NewText { get; private set; }
	}

	/// <summary>
	/// A batch of edits that is applied and undone as one step.
	/// </summary>
	public interface ITextUndoList : IList<TextUndo>
	{
	}

	public class TextUndoList : List<TextUndo>, ITextUndoList
	{
	}
}
