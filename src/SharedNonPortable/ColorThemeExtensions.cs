using System.Dynamic;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Themes;
using SIL.Extensions;

namespace SharedNonPortable
{
	public static class ColorThemeExtensions
	{
		private static Dictionary<string, string> _effectiveCurrentThemeColorNames = null;
		public static Dictionary<string, string> CurrentThemeColorNames
		{
			get
			{
				// Built once and cached; later reads return the same dictionary.
				if (_effectiveCurrentThemeColorNames == null) {
					try {
						// Add the names from the current theme to the extra names.
						// The two should have no names in common.
						ExtraColorNames.AddRange(ColorTheme.CurrentThemeColorNames);
						// The cache is ExtraColorNames itself, now also holding the theme names,
						// so every caller shares one mutable instance.
						_effectiveCurrentThemeColorNames = ExtraColorNames;
					} catch (System.ArgumentException) {
						// Rarely and transiently theme colors have not been determined.
						return ExtraColorNames;
					}
				}
				return _effectiveCurrentThemeColorNames;
			}
		}
		private static readonly Dictionary<string, string> ExtraColorNames = new Dictionary<string, string>(
			new KeyValuePair<string, string>[] {
				new KeyValuePair<string, string>("marker_invalid", "red400"),
				new KeyValuePair<string, string>("link_text", "blue400"),
				new KeyValuePair<string, string>("marker_unknown", "red400"),
				new KeyValuePair<string, string>("window_background", "var(--window-background)"),
			}.ToDictionary(pair => pair.Key,
				pair => pair.Value));
	}
}
