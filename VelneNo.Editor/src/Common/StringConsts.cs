/*
 * Count format strings for overload labels, and the border styles an editor paints.
 */
namespace VelneNo.Common
{
	public static class StringConsts
	{
		public static string MethodOverloads = "(+ {0} overload(s))";
		public static string GenericTypesOverloads = "(+ {0} generic type(s))";
	}

	public enum EditBorderStyle
	{
		None,
		FixedSingle,
		Fixed3D
	}
}
