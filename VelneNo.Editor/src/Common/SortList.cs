using System.Collections.Generic;

namespace VelneNo.Common
{
	/// <summary>
	/// A list kept in the order its items are added (callers add them sorted) and searched by a
	/// binary search with a caller's comparer.
	/// </summary>
	public class SortList<T> : List<T>
	{
		/// <summary>
		/// Finds the first item that compares equal to item; when none does, index is where item
		/// would be inserted.
		/// </summary>
		public bool FindFirst(T item, out int index, IComparer<T> comparer)
		{
			int lo = 0;
			int hi = Count - 1;
			bool found = false;
			while (lo <= hi)
			{
				int mid = lo + (hi - lo) / 2;
				int cmp = comparer.Compare(this[mid], item);
				if (cmp < 0)
					lo = mid + 1;
				else
				{
					if (cmp == 0)
						found = true;
					hi = mid - 1;
				}
			}
			index = lo;
			return found;
		}
	}
}
