using System.Text.RegularExpressions;

namespace Paratext.Data.Themes
{
	/// <summary>The colour theme in use; a platform sets its own.</summary>
	public abstract class Theme
	{
		/// <summary>
		/// \w+ stops at the first character that isn't a letter, digit or underscore; only the name
		/// inside the brackets is looked up.
		/// </summary>
		static readonly Regex _colorToken = new Regex(@"\(color:(\w+)\)");

		public static Theme Current { get; set; }

		/// <summary>
		/// Replaces the colour tokens "(color:name)" in a text such as a style sheet with the colours the current colour
		/// theme gives those names; a name the theme doesn't know is left as it is. Colours are CSS colours either way.
		/// </summary>
		public virtual string ReplaceTokens(string text, bool forHtml)
		{
			// Null or empty text comes back as it was.
			if (string.IsNullOrEmpty(text))
				return text;
			return _colorToken.Replace(text, match =>
				ColorTheme.CurrentThemeColorNames.TryGetValue(match.Groups[1].Value, out string color) ? color : match.Value);
		}
	}
}
