using Paratext.Data.Themes;

namespace PTLite.Droid
{
	/// <summary>The colour theme on Android.</summary>
	public class AndroidTheme : Theme
	{
		/// <summary>
		/// Puts a new AndroidTheme in the process-wide Theme.Current each time it is called.
		/// </summary>
		public static void Initialize()
		{
			Theme.Current = new AndroidTheme();
		}
	}
}
