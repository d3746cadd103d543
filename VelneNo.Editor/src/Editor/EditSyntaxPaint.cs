using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VelneNo.Common;
using VelneNo.Syntax.Lexer;

namespace VelneNo.Editor
{
	/// <summary>
	/// When CustomDraw is raised: after the control has painted.
	/// </summary>
	public enum DrawStage
	{
		After
	}

	/// <summary>
	/// The part CustomDraw is raised for: the whole control.
	/// </summary>
	public enum DrawState
	{
		Control
	}

	public class CustomDrawEventArgs : EventArgs
	{
		public CustomDrawEventArgs(DrawStage drawStage, DrawState drawState, Painter painter)
		{
			DrawStage = drawStage;
			DrawState = drawState;
			Painter = painter;
		}

		public DrawStage DrawStage { get; private set; }
		public DrawState DrawState { get; private set; }
		public Painter Painter { get; private set; }
	}

	public delegate void CustomDrawEventHandler(object sender, CustomDrawEventArgs e);

	/// <summary>
	/// Draws on the editor's graphics: frames and text in ForeColor, fills in BackColor.
	/// </summary>
	public class Painter : IDisposable
	{
		private readonly Graphics graphics;
		private readonly Font font;
		private readonly StringFormat format;
		private SolidBrush textBrush;

		internal Painter(Graphics graphics, Font font, StringFormat format)
		{
			this.graphics = graphics;
			this.font = font;
			this.format = format;
		}

		public Color ForeColor { get; set; }
		public Color BackColor { get; set; }

		public void DrawRectangle(int x, int y, int width, int height)
		{
			using (var pen = new Pen(ForeColor))
				graphics.DrawRectangle(pen, x, y, width, height);
		}

		public void FillRectangle(int x, int y, int width, int height)
		{
			using (var brush = new SolidBrush(BackColor))
				graphics.FillRectangle(brush, x, y, width, height);
		}

		public void DrawText(string text, int x, int y)
		{
			if (textBrush == null || textBrush.Color != ForeColor)
			{
				if (textBrush != null)
					textBrush.Dispose();
				textBrush = new SolidBrush(ForeColor);
			}
			graphics.DrawString(text, font, textBrush, x, y, format);
		}

		/// <summary>
		/// Frees the text brush kept between DrawText calls.
		/// </summary>
		public void Dispose()
		{
			if (textBrush != null)
				textBrush.Dispose();
			textBrush = null;
		}
	}

	/// <summary>
	/// Paints an editor: background, gutter with bookmark marks, the visible rows coloured by the
	/// lexer, selection, caret and border. It is the sender of the editor's CustomDraw event.
	/// </summary>
	public class EditSyntaxPaint
	{
		internal EditSyntaxPaint(SyntaxEdit owner)
		{
			Owner = owner;
		}

		public SyntaxEdit Owner { get; private set; }

		internal void Paint(Graphics g)
		{
			using (var painter = new Painter(g, Owner.Font, SyntaxEdit.Format))
				Paint(g, painter);
		}

		private void Paint(Graphics g, Painter painter)
		{
			var edit = Owner;
			Rectangle textRect = edit.TextRect;
			painter.BackColor = edit.BackColor;
			painter.FillRectangle(0, 0, edit.ClientSize.Width, edit.ClientSize.Height);
			int rows = Math.Min(edit.VisibleRows + 1, edit.Rows.Count - edit.TopRow);
			if (edit.Gutter.Visible)
				PaintGutter(painter, new Rectangle(textRect.X, textRect.Y, edit.Gutter.Width, textRect.Height), rows);

			g.SetClip(new Rectangle(edit.TextLeft, textRect.Y, textRect.Right - edit.TextLeft, textRect.Height));
			var lines = edit.Source.Lines;
			var lexer = edit.Source.Lexer;
			var colorData = new Dictionary<int, StringItemInfo[]>();
			Point selStart, selEnd;
			bool selection = edit.GetSelection(out selStart, out selEnd);
			for (int i = 0; i < rows; i++)
			{
				var row = edit.Rows[edit.TopRow + i];
				string s = lines[row.Line];
				StringItemInfo[] data;
				if (!colorData.TryGetValue(row.Line, out data))
				{
					data = new StringItemInfo[s.Length];
					if (lexer != null)
						lexer.ParseText(0, row.Line, s, ref data);
					colorData[row.Line] = data;
				}
				int y = textRect.Y + i * edit.LineHeight;
				if (selection && row.Line >= selStart.Y && row.Line <= selEnd.Y)
				{
					// A selection that runs on past the line also covers one cell for the break.
					bool pastLine = row.Line < selEnd.Y;
					int from = Math.Max(row.Start, row.Line == selStart.Y ? selStart.X : 0);
					int to = pastLine ? row.End : Math.Min(row.End, selEnd.X);
					int left = edit.RowX(row, s, from);
					int right = edit.RowX(row, s, to) + (pastLine && row.End == s.Length ? (int)edit.CharWidth : 0);
					painter.BackColor = Color.LightSteelBlue;
					if (right > left)
						painter.FillRectangle(left, y, right - left, edit.LineHeight);
				}
				PaintRow(painter, edit, s, data, row, y);
			}
			if (!edit.ReadOnly)
			{
				Point caret = edit.TextToScreen(edit.Position);
				painter.BackColor = edit.ForeColor;
				painter.FillRectangle(caret.X, caret.Y, 2, edit.LineHeight);
			}
			g.ResetClip();

			var bounds = new Rectangle(Point.Empty, edit.ClientSize);
			if (edit.BorderStyle == EditBorderStyle.FixedSingle)
				ControlPaint.DrawBorder(g, bounds, SystemColors.ControlDark, ButtonBorderStyle.Solid);
			else if (edit.BorderStyle == EditBorderStyle.Fixed3D)
				ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.Sunken);
			painter.ForeColor = edit.ForeColor;
			painter.BackColor = edit.BackColor;
			edit.OnCustomDraw(this, new CustomDrawEventArgs(DrawStage.After, DrawState.Control, painter));
		}

		private void PaintGutter(Painter painter, Rectangle rect, int rows)
		{
			var edit = Owner;
			painter.BackColor = SystemColors.Control;
			painter.FillRectangle(rect.X, rect.Y, rect.Width, rect.Height);
			int size = Math.Min(rect.Width, edit.LineHeight) - 6;
			for (int i = 0; i < rows; i++)
			{
				var row = edit.Rows[edit.TopRow + i];
				if (row.Start == 0 && edit.Source.BookMarks.IsBookMark(row.Line))
				{
					int x = rect.X + (rect.Width - size) / 2, y = rect.Y + i * edit.LineHeight + (edit.LineHeight - size) / 2;
					painter.BackColor = Color.RoyalBlue;
					painter.ForeColor = Color.Navy;
					painter.FillRectangle(x, y, size, size);
					painter.DrawRectangle(x, y, size, size);
				}
			}
		}

		/// <summary>
		/// Draws each character of a row in its own cell (tabs reach the next tab stop), so the
		/// text stays on the columns TextToScreen gives whatever the font's drawn advance.
		/// </summary>
		private static void PaintRow(Painter painter, SyntaxEdit edit, string s, StringItemInfo[] data, SyntaxEdit.Row row, int y)
		{
			var styles = edit.Source.Lexer != null ? edit.Source.Lexer.Scheme.Styles : null;
			for (int i = row.Start; i < row.End; i++)
			{
				if (char.IsWhiteSpace(s[i]))
					continue;
				int style = i < data.Length ? data[i].Data - 1 : -1;
				painter.ForeColor = styles != null && style >= 0 && style < styles.Count ? styles[style].ForeColor : edit.ForeColor;
				painter.DrawText(s[i].ToString(), edit.RowX(row, s, i), y);
			}
		}
	}
}
