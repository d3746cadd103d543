using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VelneNo.Syntax.CodeCompletion
{
	[Flags]
	public enum MemberAttribute
	{
		None = 0,
		Readonly = 0x1,
		Read = 0x2,
		Write = 0x4,
		Shortkeys = 0x8
	}

	/// <summary>
	/// MemberAttribute flags under the names property members test them by.
	/// </summary>
	public static class PropertyAttributes
	{
		public const MemberAttribute HasGetter = MemberAttribute.Read;
		public const MemberAttribute HasSetter = MemberAttribute.Write;
		public const MemberAttribute RawDescription = MemberAttribute.Shortkeys;
	}

	/// <summary>
	/// Values of ListMember.MemberType shared by the languages.
	/// </summary>
	public static class ListMemberTypes
	{
		public const int Function = 10;
		public const int Property = 11;
	}

	public enum ListMemberType
	{
		Enum = 1,
		Constant = 4,
		Event = 7,
		Field = 8
	}

	/// <summary>
	/// The first icon of each group of four (public, internal, private, protected).
	/// </summary>
	public enum MemberImageIndex
	{
		Class = 1,
		Delegate = 11,
		Enum = 16,
		Interface = 36,
		Struct = 57
	}

	[Flags]
	public enum ParameterModifer
	{
		None = 0,
		ByVal = 0x1,
		ByRef = 0x2,
		Optional = 0x4,
		ByRef_ADO = 0x8
	}

	public interface IParameterMember
	{
		string Name { get; }
		string Text { get; }
		string Qualifier { get; }
		string DataType { get; }
		string Description { get; }
		ParameterModifer Modifiers { get; }
	}

	public class ParameterMember : IParameterMember
	{
		public ParameterMember(string name, string qualifier, string dataType, string description, ParameterModifer modifiers)
		{
			Name = name;
			Text = string.Empty;
			Qualifier = qualifier ?? string.Empty;
			DataType = dataType ?? string.Empty;
			Description = description ?? string.Empty;
			Modifiers = modifiers;
		}

		public string Name { get; private set; }
		public string Text { get; private set; }
		public string Qualifier { get; private set; }
		public string DataType { get; private set; }
		public string Description { get; private set; }
		public ParameterModifer Modifiers { get; private set; }
	}

	public interface IListMember : ICodeCompletionProviderItem
	{
		string Name { get; }
		string GetTemplate(bool compact);
		string GetParamText(bool useFormatting);
	}

	/// <summary>
	/// A completion list; the Show flags choose its columns.
	/// </summary>
	public interface IListMembers : ICodeCompletionProvider, IEnumerable
	{
		bool ShowDescriptions { get; set; }
		bool ShowResults { get; set; }
		bool ShowQualifiers { get; set; }
		bool ShowParams { get; set; }
		bool UseHtmlFormatting { get; }
		void Add(IListMember member);
	}

	/// <summary>
	/// One completion entry.
	/// </summary>
	public class ListMember : IListMember
	{
		private readonly List<IParameterMember> parameters = new List<IParameterMember>();
		private string description = string.Empty;

		public ListMember()
		{
			Name = string.Empty;
			DisplayText = string.Empty;
			Qualifier = string.Empty;
			DataType = string.Empty;
		}

		public ListMember(IListMembers owner)
			: this()
		{
			Owner = owner;
		}

		public IListMembers Owner { get; private set; }
		public string Name { get; set; }
		public string DisplayText { get; set; }
		public string Qualifier { get; set; }
		public string DataType { get; set; }
		public MemberAttribute Attributes { get; set; }
		public int ImageIndex { get; set; }
		public int MemberType { get; set; }
		public int Overloads { get; set; }

		public IList<IParameterMember> Parameters
		{
			get { return parameters; }
		}

		/// <summary>
		/// The argument the caret is in, when this entry is shown as parameter info; -1 otherwise.
		/// </summary>
		public int CurrentParamIndex
		{
			get
			{
				var info = Owner as ParameterInfo;
				return info != null ? info.CurrentParamIndex : -1;
			}
		}

		public string ParamText
		{
			get { return GetParamText(false); }
		}

		public virtual string Description
		{
			get { return description; }
			set { description = value ?? string.Empty; }
		}

		/// <summary>
		/// The text that replaces the typed word when the entry is chosen.
		/// </summary>
		public virtual string GetTemplate(bool compact)
		{
			return Name;
		}

		/// <summary>
		/// A plain entry has no parameter text; members with parameters build their own.
		/// </summary>
		public virtual string GetParamText(bool useFormatting)
		{
			return string.Empty;
		}

		public static string JoinWithSpace(params string[] parts)
		{
			var result = string.Empty;
			foreach (string part in parts)
			{
				if (!string.IsNullOrEmpty(part))
					result = result != string.Empty ? result + " " + part : part;
			}
			return result;
		}

		/// <summary>
		/// Removes each of words from s as a whole word.
		/// </summary>
		public static string RemoveStrings(string s, string[] words, bool ignoreCase)
		{
			var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			var kept = new List<string>();
			foreach (string part in s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!Array.Exists(words, w => string.Equals(w, part, comparison)))
					kept.Add(part);
			}
			return string.Join(" ", kept.ToArray());
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// A completion list.
	/// </summary>
	public class ListMembers : IListMembers
	{
		private readonly List<IListMember> items = new List<IListMember>();

		public ListMembers()
		{
			SelIndex = -1;
			ShowDescriptions = true;
			ShowQualifiers = true;
		}

		public event ClosePopupEvent ClosePopup;

		public int Count
		{
			get { return items.Count; }
		}

		public IListMember this[int index]
		{
			get { return items[index]; }
		}

		object ICodeCompletionProvider.this[int index]
		{
			get { return items[index]; }
		}

		public int SelIndex { get; set; }
		public ImageList Images { get; set; }
		public bool ShowDescriptions { get; set; }
		public bool ShowResults { get; set; }
		public bool ShowQualifiers { get; set; }
		public bool ShowParams { get; set; }
		public bool UseHtmlFormatting { get; set; }

		/// <summary>
		/// In focus mode the list selects the best match without completing it on its own.
		/// </summary>
		public bool FocusMode { get; set; }

		public void Add(IListMember member)
		{
			items.Add(member);
		}

		public void AddRange(IEnumerable<IListMember> members)
		{
			items.AddRange(members);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public virtual IListMember CreateListMember()
		{
			return new ListMember(this);
		}

		public virtual bool ColumnVisible(int column)
		{
			return true;
		}

		public virtual bool ColumnSpace(int column)
		{
			return true;
		}

		/// <summary>
		/// The text inserted for the entry at index.
		/// </summary>
		public virtual string GetText(int index)
		{
			return this[index].Name;
		}

		/// <summary>
		/// Closes the list on the selected entry: the handlers of ClosePopup may change the text
		/// to insert (GetText of the selection) and the range it replaces.
		/// </summary>
		public ClosingEventArgs Close(Point startPosition, Point endPosition)
		{
			string text = SelIndex >= 0 && SelIndex < Count ? GetText(SelIndex) : string.Empty;
			var e = new ClosingEventArgs(this, text, startPosition, endPosition);
			var handler = ClosePopup;
			if (handler != null)
				handler(this, e);
			return e;
		}
	}

	/// <summary>
	/// The overloads shown in a parameter-info tooltip; CurrentParamIndex is the argument the
	/// caret is in.
	/// </summary>
	public class ParameterInfo : ListMembers
	{
		public ParameterInfo()
		{
			CurrentParamIndex = -1;
		}

		public int CurrentParamIndex { get; set; }
	}
}
