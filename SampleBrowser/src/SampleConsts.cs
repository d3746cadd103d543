/*
 * Shared default sizes, font, link texts and colors for the sample browser; the preview control
 * takes its background color and the "C# | VB" link text from here.
 */
#region Using directives

using System.Drawing;

using VelneNo.Editor;

#endregion

namespace SampleBrowser
{
	public class SampleConsts
	{
		public const int defaultImageWidth = 300;
		public const int defaultSampleHeight = 300;
		public const int defaultPenWidth = 2;
		public const int defaultFontSize = 11;
		public const string defaultFontName = "Tahoma";
		public const string defaultRunText = "Run";
		public const string defaultVisualStudioText = "C# | VB";

		/// <summary>
		/// Color is a struct, which C# cannot declare const, so these color defaults are static
		/// fields.
		/// </summary>
		public static Color defaultStartGradientColor = Color.LightYellow;
		public static Color defaultEndGradientColor = Color.PowderBlue;
		public static Color defaultSelectedColor = Color.DarkCyan;
		public static Color defaultGradientBorderColor = Color.SkyBlue;
		public static Color defaultBackColor = Color.White;
		public static Color defaultForeColor = Color.Navy;
	}
}
