using Android.Graphics;

namespace Elvevik.Utility
{
	/// <summary>
	/// The status colours shared by the screens.
	/// </summary>
	static class ColorHelper
	{
		public static Color Grey => Color.ParseColor("#9E9E9E");
		public static Color Red => Color.ParseColor("#D32F2F");
		public static Color Yellow => Color.ParseColor("#FFEB3B");
		public static Color Green => Color.ParseColor("#388E3C");

		public static Color ParseColor(string color)
		{
			return Color.ParseColor(color);
		}
	}
}
