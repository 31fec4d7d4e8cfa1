using System.Collections.Generic;

namespace Paratext.Data.Themes
{
	/// <summary>The colours of a theme by name, as style sheets name them in "(color:name)" tokens.</summary>
	public class ColorTheme
	{
		public static readonly ColorTheme Light = new ColorTheme(new Dictionary<string, string>
		{
			{ "background_window", "#ffffff" },
			{ "background_window_dimmed", "#e0e0e0" },
		});

		/// <summary>
		/// Light and Dark name the same colours; a name only one of them had would be replaced
		/// under that theme and left as a token under the other.
		/// </summary>
		public static readonly ColorTheme Dark = new ColorTheme(new Dictionary<string, string>
		{
			{ "background_window", "#202124" },
			{ "background_window_dimmed", "#000000" },
		});

		/// <summary>
		/// Never handed out: CurrentThemeColorNames gives a copy, so callers can't change a theme's
		/// colours.
		/// </summary>
		readonly Dictionary<string, string> _colors;

		ColorTheme(Dictionary<string, string> colors)
		{
			_colors = colors;
		}

		/// <summary>The theme in use (light until the user's options say otherwise).</summary>
		public static ColorTheme Current { get; set; } = Light;

		/// <summary>A copy of the current theme's colours by name.</summary>
		public static Dictionary<string, string> CurrentThemeColorNames => new Dictionary<string, string>(Current._colors);
	}
}
