using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Paratext.Data;
using Paratext.Data.Themes;
using PtxUtils;
using PtxUtils.CSS;

namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>
	/// Creates CSS for formatting Scripture text, using ScrStylesheet or a ScrText.
	/// </summary>
	public static class CSSCreator
	{
		/// <summary>
		/// Adds a line under the top of the screen in dark mode that consists of two linear gradients.
		/// </summary>
		public const string bodyBeforeCss = @"
body::before {
    background-image: linear-gradient(to top, (color:background_window_dimmed) 0%, (color:background_window));
    content: '';
    position: fixed;
    top: 0px;
    width: 100%;
    height: 4px;
}";

		/// <summary>
		/// Creates CSS for the given view of this project. The CSS determines how font formatting appears in the
		/// specified view.
		/// </summary>
		/// <param name="scrText">Text whose CSS to create for this view</param>
		/// <param name="zoom">The zoom percentage to implement in USFM form</param>
		/// <param name="fontFamilies">Font families to use</param>
		/// <param name="includeFontFaces">Whether to create font-face rules for fonts used</param>
		/// <returns>the CSS string based on the given formatting properties and including all the styles
		/// defined in the given stylesheet</returns>
		public static string CreateDefaultCSS(ScrText scrText, double zoom, IEnumerable<string> fontFamilies,
			bool includeFontFaces = true)
		{
			// The project's own font is the only default font, and the project's default
			// stylesheet supplies the styles.
			return CreateCSS(scrText.DefaultStylesheet, new []{ scrText.Language.FontName }, scrText.Language.FontFeatures,
				scrText.Language.HtmlLang, scrText.Language.FontSize,
				scrText.RightToLeft, zoom, scrText.Settings.Vertical, fontFamilies, includeFontFaces);
		}

		/// <summary>
		/// Creates CSS for the given stylesheet. The CSS determines how font formatting appears in the
		/// specified view.
		/// </summary>
		/// <param name="scrStylesheet">ScrStylesheet to utilize</param>
		/// <param name="defaultFonts">Fonts to use first</param>
		/// <param name="defaultFontFeature">default font feature</param>
		/// <param name="defaultLang">defaut language</param>
		/// <param name="defaultFontSize">default font size</param>
		/// <param name="rtl">true to lay text out in right to left order</param>
		/// <param name="zoom">the percentage to use for formatting</param>
		/// <param name="vertical">true if Vertical property is turned on</param>
		/// <param name="fontFamilies">Fonts to use if available</param>
		/// <param name="includeFontFaces">Whether to create font-face rules for fonts used</param>
		/// <returns>the CSS string based on the given formatting properties and including all the styles
		/// defined in the given stylesheet</returns>
		public static string CreateCSS(ScrStylesheet scrStylesheet, string[] defaultFonts, string defaultFontFeature,
			string defaultLang, int defaultFontSize, bool rtl, double zoom, bool vertical, IEnumerable<string> fontFamilies,
			bool includeFontFaces = true)
		{
			var sb = new StringBuilder();
			sb.AppendLine("body {");
			// Vertical RTL needs both direction and vertical-rl, vertical LTR needs only
			// vertical-lr, and horizontal RTL needs only direction.
			if (vertical)
			{
				if (rtl)
				{
					sb.AppendLine("direction: rtl;");
					sb.AppendLine("writing-mode: vertical-rl;");
				}
				else
					sb.AppendLine($"writing-mode: vertical-lr;");
			} else if (rtl)
			{
				sb.AppendLine("direction: rtl;");
			}
			sb.AppendLine("}");

			// The helper classes map logical start and end onto physical sides, swapping left and
			// right when rtl is set.
			sb.AppendLine(".leadingFloat");
			sb.AppendLine("{");
			sb.AppendLine(rtl ? "float:right;" : "float:left;");
			sb.AppendLine("}");

			sb.AppendLine(".clearFloat {");
			sb.AppendLine(" clear:both;");
			sb.AppendLine("}");

			sb.AppendLine(".align_start");
			sb.AppendLine("{");
			sb.AppendLine(rtl ? "text-align:right;" : "text-align:left;");
			sb.AppendLine("}");

			sb.AppendLine(".align_center");
			sb.AppendLine("{");
			sb.AppendLine("text-align:center;");
			sb.AppendLine("}");

			sb.AppendLine(".align_end");
			sb.AppendLine("{");
			sb.AppendLine(rtl ? "text-align:left;" : "text-align:right;");
			sb.AppendLine("}");

			// A null language name keeps the style class names free of a language suffix, e.g.
			// ".usfm_p".
			sb.Append(CreateUsfmCss(scrStylesheet, defaultFonts, defaultFontFeature, defaultLang, defaultFontSize,
				rtl, zoom, vertical, null, includeFontFaces, fontFamilies));

			return sb.ToString();
		}

		/// <summary>
		/// Creates CSS for USFM based on the given stylesheet.
		/// </summary>
		/// <param name="scrText">given stylesheet</param>
		/// <param name="zoom">Amount to scale fonts by</param>
		/// <param name="appendLanguageName">true to create names with language appended</param>
		/// <param name="fontFamilies">Fonts to use if available</param>
		/// <param name="includeFontFaces">Whether to create font-face rules for fonts used</param>
		/// <returns>USFM CSS</returns>
		public static string CreateUsfmCss(ScrText scrText, double zoom, bool appendLanguageName,
			IEnumerable<string> fontFamilies, bool includeFontFaces = true)
		{
			return CreateUsfmCss(scrText.DefaultStylesheet,
				new[] { scrText.Language.FontName }, scrText.Language.FontFeatures, scrText.Language.HtmlLang,
				scrText.Language.FontSize,
				scrText.RightToLeft, zoom, scrText.Settings.Vertical, appendLanguageName ? scrText.Settings.LanguageID.Id : null,
				includeFontFaces, fontFamilies);
		}

		/// <summary>
		/// Creates CSS for USFM based on the given stylesheet.
		/// </summary>
		/// <param name="scrStylesheet">ScrStylesheet to utilize</param>
		/// <param name="defaultFonts">Fonts to use first</param>
		/// <param name="defaultFontFeature">default font feature</param>
		/// <param name="defaultLang">deafult language</param>
		/// <param name="defaultFontSize">default font size, in points</param>
		/// <param name="rtl">true to lay text out in right to left order</param>
		/// <param name="zoom">Amount to scale fonts by</param>
		/// <param name="vertical">true if Vertical property is turned on</param>
		/// <param name="languageName">Language ID (if null, variables will not be appended with language)</param>
		/// <param name="fontFamilies">Fonts to use if available</param>
		/// <param name="includeFontFaces">Whether to create font-face rules for fonts used</param>
		/// <returns>USFM CSS</returns>
		private static string CreateUsfmCss(ScrStylesheet scrStylesheet, string[] defaultFonts, string defaultFontFeature,
			string defaultLang, int defaultFontSize, bool rtl, double zoom, bool vertical, string languageName,
			bool includeFontFaces,
			IEnumerable<string> fontFamilies)
		{
			var sb = new StringBuilder();
			var tags = scrStylesheet.Tags.ToArray();

			if (includeFontFaces)
			{
				// Font-face rules are emitted only on Windows or Android, even when
				// includeFontFaces is true.
				if (Platform.IsWindows || Platform.IsAndroid)
				{
					foreach (var defaultFont in defaultFonts)
					{
						StringBuilderUtils.AppendCssFontFace(sb, defaultFont, fontFamilies);
					}

					// These are the fonts that tags name, distinct and non-empty, less the first
					// default font, which already got a rule above.
					var modifiedFontList = tags.Select(x => x.Fontname).Where(f => !string.IsNullOrEmpty(f)).Distinct()
						.ToList().Where(x => x != defaultFonts.FirstOrDefault());

					foreach (var fontFamilyStr in modifiedFontList)
					{
						StringBuilderUtils.AppendCssFontFace(sb, fontFamilyStr, fontFamilies);
					}
				}
			}

			// There is no stylesheet entry for ".usfm", so we must emit a rule here.
			sb.AppendLine(".usfm {");
			// Zoom is a multiplier and the size is truncated to whole points, e.g. 11 at zoom 1.1
			// gives 12.1, emitted as 12.
			StringBuilderUtils.AppendPortableCssFontDetails(
				sb, defaultFonts, (int) (defaultFontSize * zoom), defaultFontFeature, defaultLang);
			sb.AppendLine("}");

			foreach (var tag in tags)
			{
				// exclude deleted and unfiltered styles
				if (tag.StyleType == ScrStyleType.Deleted ||
					tag.StyleType == ScrStyleType.Unfiltered)
					continue;

				// XMLTag takes precedence over Marker when it is non-empty, and "{{" is an escaped
				// brace; with language "en" this gives ".usfm_p_en {".
				sb.AppendFormat(".usfm_{0}{1} {{ \n", (tag.XMLTag.Length > 0 ? tag.XMLTag : tag.Marker),
					(!string.IsNullOrEmpty(languageName)? "_" + languageName : ""));

				if (tag.Bold)
					sb.AppendLine(" font-weight:bold;");

				// Color is emitted only when its ARGB differs from that of RgbColor(0, 0, 0, 255).
				if (tag.Color.ARGB != new RgbColor(0, 0, 0, 255).ARGB)
					sb.AppendFormat(" color:{0};\n", ColorTranslator.ToHtml(tag.Color)); // foreground color

				// Indents are in thousandths of an inch and scaled by zoom, e.g. 250 at zoom 1.0
				// gives "0.250in"; a negative value still emits a rule.
				if (tag.FirstLineIndent != 0)
					sb.AppendFormat(" text-indent:{0}in;\n", FormatScaledIntForIN(tag.FirstLineIndent, zoom));
					

				if (tag.Fontname.Length > 0)
					sb.AppendFormat(" font-family:\"{0}\";\n", tag.Fontname);

				// The size is a percentage of a 12-point base, e.g. 18 gives 150%, so it follows
				// the inherited size rather than applying zoom again.
				if (tag.FontSize > 0)
					sb.AppendFormat(CultureInfo.InvariantCulture, " font-size:{0}%;\n", tag.FontSize * 100 / 12);

				if (tag.SmallCaps)
					sb.AppendLine(" font-variant: small-caps;");

				if (tag.Italic)
					sb.AppendLine(" font-style:italic;");

				// Left and right swap under rtl so they follow reading direction; other
				// justification types emit nothing.
				switch (tag.JustificationType)
				{
					case ScrJustificationType.JUSTIFY_LEFT:
						if (!rtl)
							sb.AppendLine(" text-align:left;");
						else
							sb.AppendLine(" text-align:right;");
						break;
					case ScrJustificationType.JUSTIFY_RIGHT:
						if (!rtl)
							sb.AppendLine(" text-align:right;");
						else
							sb.AppendLine(" text-align:left;");
						break;
					case ScrJustificationType.JUSTIFY_CENTER:
						sb.AppendLine(" text-align:center;");
						break;
					case ScrJustificationType.JUSTIFY_BLOCK:
						sb.AppendLine(" text-align:justify;");
						break;
				}

				// In vertical mode the left margin becomes the top margin whatever rtl is;
				// otherwise it goes on the start side.
				if (tag.LeftMargin > 0)
				{
					if (vertical)
						sb.AppendFormat(" margin-top:{0}in;\n", FormatScaledInt(tag.LeftMargin, zoom));
					else if (!rtl)
						sb.AppendFormat(" margin-left:{0}in;\n", FormatScaledIntForIN(tag.LeftMargin, zoom));
					else
						sb.AppendFormat(" margin-right:{0}in;\n", FormatScaledIntForIN(tag.LeftMargin, zoom));
				}

				// Only 1 (1.5 lines) and 2 (double) are mapped; any other value leaves the
				// inherited line height.
				switch (tag.LineSpacing)
				{
					case 1:
						sb.AppendLine(" line-height:1.5;");
						break;
					case 2:
						sb.AppendLine(" line-height:2;");
						break;
				}

				if (tag.RightMargin > 0)
				{
					if (vertical)
						sb.AppendFormat(" margin-bottom:{0}in;\n", FormatScaledInt(tag.RightMargin, zoom));
					else if (!rtl)
						sb.AppendFormat(" margin-right:{0}in;\n", FormatScaledIntForIN(tag.RightMargin, zoom));
					else
						sb.AppendFormat(" margin-left:{0}in;\n", FormatScaledIntForIN(tag.RightMargin, zoom));
				}

				// Spacing is in points times zoom, e.g. 6 at 1.5 gives 9pt; invariant culture
				// keeps "." as the decimal mark. Coming after the margins, these win in vertical
				// mode over the margin-top and margin-bottom set there.
				if (tag.SpaceAfter > 0)
				{
					sb.AppendFormat(CultureInfo.InvariantCulture, " margin-bottom:{0}pt;\n", tag.SpaceAfter * zoom);
				}

				if (tag.SpaceBefore > 0)
				{
					sb.AppendFormat(CultureInfo.InvariantCulture, " margin-top:{0}pt;\n", tag.SpaceBefore * zoom);
				}

				if (tag.Subscript)
				{
					sb.AppendLine(" vertical-align: text-bottom;");
					sb.AppendLine(" font-size: 66%;");
				}

				// When both subscript and superscript are set, these later declarations win.
				if (tag.Superscript)
				{
					sb.AppendLine(" vertical-align: text-top;");
					sb.AppendLine(" font-size: 66%;");
				}

				if (tag.Underline)
					sb.AppendLine(" text-decoration:underline;");

				// Text marked do-not-hyphenate is kept on one line.
				if ((tag.TextProperties & TextProperties.scrDoNotHyphen13) != 0)
				{
					sb.AppendLine(" white-space:nowrap;");
					sb.AppendLine(" unicode-bidi: embed;");
				}

				sb.AppendLine("}");
				sb.AppendLine();
			}

			// The "(color:...)" tokens in this rule are replaced only when a current theme exists;
			// otherwise they pass through unchanged.
			sb.AppendLine(bodyBeforeCss);

			return Theme.Current?.ReplaceTokens(sb.ToString(), true) ?? sb.ToString();
		}

		/// <summary>
		/// Create the CSS for usfm mode with the given formatting.
		/// </summary>
		/// <param name="primaryTexts">list of projects that are currently loaded in the program; the
		/// programer may specify null or an empty list, but failing to specify OTHER primary texts could
		/// cause wrong formatting.</param>
		/// <param name="excludeFontSize">If set to true we don't include the font size, so that css
		/// would make missing words to not change fonts sizes.</param>
		/// <param name="defineAsClass">
		/// If true, the CSS will be defined as 'language_id' class, which is the format
		/// used in Paratext internals. If false, the CSS will be generated using the
		/// language attribute (lang="lang_id") which is the format used in Paratext
		/// published products.
		/// </param>
		/// <param name="fontFamilies">Fonts to use if available</param>
		/// <returns>the CSS string</returns>
		public static string CreateLanguagesCss(IEnumerable<string> fontFamilies,
			List<ScrText> primaryTexts = null, bool excludeFontSize = false, bool defineAsClass = true)
		{
			// Null is treated as an empty list, so only the non-primary project loop adds rules.
			if (primaryTexts == null)
				primaryTexts = new List<ScrText>();

			// Primary texts use Settings.DefaultFont and DefaultFontSize; other projects use
			// Language.FontName and FontSize, and are added only if their language differs from
			// every primary text's.
			var cssBuilder = new StringBuilder();

			// add styles for all of the primary texts
			foreach (ScrText primaryText in primaryTexts)
				cssBuilder.Append(CreateCssForLanguage(primaryText.Language.LanguageId.Id, primaryText.Settings.DefaultFont,
					primaryText.Settings.DefaultFontSize, primaryText.RightToLeft, fontFamilies, excludeFontSize, defineAsClass));

			// add styles for the project texts that are not primary (e.g. backtranslation and notes projects)
			foreach (ScrText projectText in ScrTextCollection.ScrTextsWithUniqueLanguages(true)
				.Where(s => primaryTexts.All(p => p != s && p.Settings.LanguageID.Id != s.Settings.LanguageID.Id)))
				cssBuilder.Append(CreateCssForLanguage(projectText.Language.LanguageId.Id, projectText.Language.FontName,
					projectText.Language.FontSize, projectText.RightToLeft, fontFamilies, excludeFontSize, defineAsClass));

			// UI language classes always use Arial, whatever the projects use.
			cssBuilder.Append(@"
.UILanguage {
 font-family: Arial;
 font-size: 10pt;
}

.UILanguageSmall {
 font-family: Arial;
 font-size: 7pt;
}
");

			return cssBuilder.ToString();
		}

		/// <summary>
		/// Creates the CSS for the given language.
		/// </summary>
		/// <param name="languageId">language id used in the class name or lang attribute</param>
		/// <param name="fontName">font to use for the language</param>
		/// <param name="fontSize">font size to use for the language</param>
		/// <param name="rightToLeft">true to lay text out in right to left order</param>
		/// <param name="fontFamilies">Fonts to use if available</param>
		/// <param name="excludeFontSize">If set to true we don't include the font size, so that css
		/// would make missing words to not change fonts sizes.</param>
		/// <param name="defineAsClass">See description for CreateLanguagesCss().</param>
		public static string CreateCssForLanguage(
			string languageId, string fontName, int fontSize, bool rightToLeft, IEnumerable<string> fontFamilies,
			bool excludeFontSize = false, bool defineAsClass = true)
		{
			StringBuilder cssBuilder = new StringBuilder();

			// As in CreateUsfmCss, font-face rules are emitted only on Windows and Android.
			if (Platform.IsWindows || Platform.IsAndroid)
			{
				StringBuilderUtils.AppendCssFontFace(cssBuilder, fontName, fontFamilies);
			}

			// The class form matches class="language_xx"; the attribute form matches lang="xx"
			// markup.
			if (defineAsClass)
				cssBuilder.AppendFormat(".language_{0} {{\n", languageId);
			else
				cssBuilder.AppendFormat("[lang=\"{0}\"] {{\n", languageId);

			// A null size omits font-size, so text in this language keeps the surrounding size.
			StringBuilderUtils.AppendCssFontDetails(cssBuilder, fontName, excludeFontSize ? (int?)null : fontSize);

			// Left-to-right languages force left alignment so they do not inherit right alignment
			// from RTL surroundings.
			if (rightToLeft)
				cssBuilder.AppendLine("direction: rtl;");
			else
				cssBuilder.AppendLine("text-align: left;");

			cssBuilder.AppendLine("}");
			return cssBuilder.ToString();
		}

		/// <summary>
		/// The value is in thousandths and scaled, with exactly three decimals in invariant
		/// culture, e.g. 1500 at zoom 0.8 gives "1.200".
		/// </summary>
		private static string FormatScaledInt(int value, double zoom)
		{
			return ((value / (double)1000) * zoom).ToString("0.000", CultureInfo.InvariantCulture);
		}

		private static string FormatScaledIntForIN(int value, double zoom)
		{
			return ((value / (double)1000) * zoom).ToString("0.000", CultureInfo.InvariantCulture);
		}
	}
}
