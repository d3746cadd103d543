using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VelneNo.Editor
{
	[Flags]
	public enum SearchOptions
	{
		None = 0,
		CaseSensitive = 0x1
	}

	/// <summary>
	/// A searchable document, as the search dialog and SearchManager.SharedSearch see it.
	/// </summary>
	public interface ISearch
	{
		SearchOptions SearchOptions { get; set; }

		/// <summary>
		/// When set, a search that runs out of matches goes on in the next document of the shared
		/// search's list.
		/// </summary>
		bool SearchGlobal { get; set; }

		string FileName { get; }

		/// <summary>
		/// Selects the next match after the caret, through SearchManager.SharedSearch.
		/// </summary>
		bool FindNext(string text);

		/// <summary>
		/// Selects the next match in this document only, after the caret or from its start.
		/// </summary>
		bool Find(string text, bool fromStart);
	}

	public interface ISearchDialog
	{
		DialogResult Execute(ISearch search);
	}

	public class InitSearchEventArgs : EventArgs
	{
		private readonly List<string> searchList = new List<string>();

		/// <summary>
		/// The document the search starts in.
		/// </summary>
		public ISearch Search { get; set; }

		/// <summary>
		/// The file names of the documents a global search walks, in order.
		/// </summary>
		public IList<string> SearchList
		{
			get { return searchList; }
		}
	}

	public class GetSearchEventArgs : EventArgs
	{
		public GetSearchEventArgs(string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; private set; }

		/// <summary>
		/// Set by the handler: the document of FileName.
		/// </summary>
		public ISearch Search { get; set; }
	}

	public delegate void InitSearchEventHandler(object sender, InitSearchEventArgs e);

	public delegate void GetSearchEventHandler(object sender, GetSearchEventArgs e);

	/// <summary>
	/// One search running across documents. A search starts when another editor searches or
	/// the text or options change: InitSearch then names the starting document and the list of
	/// documents. A document without further matches hands on, through GetSearch, to the next
	/// one in the list, wrapping round to the first.
	/// </summary>
	public class SharedSearch
	{
		private ISearch current;
		private ISearch lastCaller;
		private string lastText;
		private SearchOptions lastOptions;
		private IList<string> searchList = new List<string>();

		public event InitSearchEventHandler InitSearch;

		public event GetSearchEventHandler GetSearch;

		/// <summary>
		/// Makes search the current document with the given options; a null search gets the
		/// current one. May be called from inside InitSearch/GetSearch.
		/// </summary>
		public void Init(ref ISearch search, SearchOptions options)
		{
			if (search == null)
				search = current;
			else
			{
				current = search;
				current.SearchOptions = options;
			}
		}

		/// <summary>
		/// The next search of caller starts anew (a search dialog was opened).
		/// </summary>
		internal void Restart()
		{
			lastText = null;
		}

		internal bool FindNext(ISearch caller, string text)
		{
			SearchOptions options = caller.SearchOptions;
			if (caller != lastCaller || text != lastText || options != lastOptions || current == null)
			{
				current = caller;
				var e = new InitSearchEventArgs();
				if (InitSearch != null)
					InitSearch(this, e);
				if (e.Search != null)
					current = e.Search;
				searchList = e.SearchList;
				lastCaller = caller;
				lastText = text;
				lastOptions = options;
			}
			ISearch start = current;
			start.SearchOptions = options;
			if (start.Find(text, false))
				return true;
			if (!start.SearchGlobal || searchList.Count == 0)
				return start.Find(text, true);
			int index = searchList.IndexOf(start.FileName);
			for (int n = 1; n <= searchList.Count; n++)
			{
				string name = searchList[(index + n) % searchList.Count];
				var e = new GetSearchEventArgs(name);
				if (GetSearch != null)
					GetSearch(this, e);
				ISearch next = e.Search ?? (name == start.FileName ? start : null);
				if (next == null)
					continue;
				current = next;
				next.SearchOptions = options;
				if (next.Find(text, true))
					return true;
			}
			return false;
		}
	}

	public static class SearchManager
	{
		private static readonly SharedSearch sharedSearch = new SharedSearch();

		public static SharedSearch SharedSearch
		{
			get { return sharedSearch; }
		}
	}
}
