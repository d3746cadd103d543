using System.Collections.Generic;
using System.Drawing;

namespace VelneNo.Common
{
	/// <summary>
	/// A text range; X is the character index in a line, Y the zero-based line.
	/// </summary>
	public interface IRange
	{
		Point StartPoint { get; set; }
		Point EndPoint { get; set; }
	}

	public class Range : IRange
	{
		public Range(Point start, Point end)
		{
			StartPoint = start;
			EndPoint = end;
		}

		public Point StartPoint { get; set; }
		public Point EndPoint { get; set; }

		public override string ToString()
		{
			return string.Format("({0},{1})-({2},{3})", StartPoint.Y, StartPoint.X, EndPoint.Y, EndPoint.X);
		}
	}

	public interface IRangeList : IList<IRange>
	{
	}

	public class RangeList : List<IRange>, IRangeList
	{
	}
}
