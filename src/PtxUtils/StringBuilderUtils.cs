using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PtxUtils.Fonts;

namespace PtxUtils
{
	/// <summary>Writes CSS font rules into a StringBuilder.</summary>
	public static class StringBuilderUtils
	{
		/// <summary>
		/// Adds a @font-face rule for each file of <paramref name="fontName"/> when it is one of the installed
		/// <paramref name="fontFamilies"/>, so that the page can load the font from its file.
		/// </summary>
		public static void AppendCssFontFace(StringBuilder sb, string fontName, IEnumerable<string> fontFamilies)
		{
			// Nothing is added for an empty name, a font not among the families, or when no finder
			// is set.
			if (string.IsNullOrEmpty(fontName) || fontFamilies == null || !fontFamilies.Contains(fontName) || FontFileFinder.Default == null)
				return;
			foreach (string file in FontFileFinder.Default.GetFilesForFont(fontName))
				sb.AppendFormat("@font-face {{\n font-family: \"{0}\";\n src: url(\"file://{1}\");\n}}\n", fontName, file);
		}

		/// <summary>Adds the declarations of a font list (the first that is there is used), a size in points, OpenType features and a locale.</summary>
		public static void AppendPortableCssFontDetails(StringBuilder sb, string[] fonts, int fontSize, string fontFeatures, string lang)
		{
			// Null and empty names are dropped and each remaining name is quoted. With none left,
			// the value is empty.
			sb.AppendFormat(" font-family: {0};\n", string.Join(", ", fonts.Where(f => !string.IsNullOrEmpty(f)).Select(f => "\"" + f + "\"")));
			// The invariant culture keeps the number's format independent of the user's settings.
			sb.AppendFormat(CultureInfo.InvariantCulture, " font-size: {0}pt;\n", fontSize);
			if (!string.IsNullOrEmpty(fontFeatures))
				sb.AppendFormat(" font-feature-settings: {0};\n", fontFeatures);
			if (!string.IsNullOrEmpty(lang))
				sb.AppendFormat(" -webkit-locale: \"{0}\";\n", lang);
		}

		/// <summary>Adds the declarations of a font and, unless null, its size in points.</summary>
		public static void AppendCssFontDetails(StringBuilder sb, string fontName, int? fontSize)
		{
			// The name is quoted without any checking.
			sb.AppendFormat(" font-family: \"{0}\";\n", fontName);
			if (fontSize.HasValue)
				sb.AppendFormat(CultureInfo.InvariantCulture, " font-size: {0}pt;\n", fontSize.Value);
		}
	}
}
