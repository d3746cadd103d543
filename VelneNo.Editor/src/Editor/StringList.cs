using System;
using System.Collections.Generic;
using System.IO;
using VelneNo.Syntax;

namespace VelneNo.Editor
{
	/// <summary>
	/// The lines of a text; a parser reads them through IStrings.
	/// </summary>
	public interface IStringList : IStrings
	{
		new string Text { get; set; }
		new string this[int index] { get; set; }
		void Insert(int index, string item);
		void RemoveAt(int index);
		void LoadFile(string fileName);
	}

	public class StringList : List<string>, IStringList
	{
		/// <summary>
		/// The lines joined by line breaks; setting it splits at "\r\n", "\n" or "\r". An empty
		/// text has no lines.
		/// </summary>
		public string Text
		{
			get { return string.Join(Environment.NewLine, this); }
			set
			{
				Clear();
				if (!string.IsNullOrEmpty(value))
					AddRange(value.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None));
			}
		}

		public void LoadFile(string fileName)
		{
			Text = File.ReadAllText(fileName);
		}
	}
}
