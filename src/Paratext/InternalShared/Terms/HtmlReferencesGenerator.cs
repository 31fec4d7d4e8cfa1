using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Paratext.Data;
using Paratext.Data.WritingSystems;
using NetLoc;
using Paratext.Data.Themes;
using Paratext.InternalShared.ScriptureEditor;
using static PtxUtils.StringUtils;
using SIL.Scripture;

namespace Paratext.InternalShared.Terms
{
	/// <summary>
	/// Renders HTML output of the references of a term.
	/// </summary>
	public class HtmlReferencesGenerator : IReferencesGenerator
	{
		/// <summary>
		/// Created by Begin; every other method needs Begin to have been called first.
		/// </summary>
		private StringBuilder _builder;
		private int _projectNumber;
		/// <summary>
		/// Set by BeginProject. Cells, verse text, status links and edit links use the project of
		/// the last BeginProject call.
		/// </summary>
		private ScrText _scrText;

		public void Begin(List<ScrText> projects, IEnumerable<string> fontFamilies)
		{
			_builder = new StringBuilder();

			// Build and insert the CSS styles of the document
            _builder.Append("<html><head><meta charset='UTF-8'><style>");

			using StreamReader reader = new StreamReader(
                Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), "BiblicalTermsRenderings.css"));
			string htmCss = reader.ReadToEnd();
			// Theme tokens in the stylesheet are replaced with the current theme's values.
			_builder.Append(Theme.Current.ReplaceTokens(htmCss, true));

            _builder.Append(CSSCreator.CreateLanguagesCss(fontFamilies, projects, false, true));

            _builder.Append("</style></head>");

			// Define the body of the document
			_builder.Append("<body class='tool'>");
			_builder.Append("<table><colgroup>");

			// One column for each project
			for (int i = 0; i < projects.Count; i++)
			{
				// One col per project, matching the one cell per project that each row gets.
				_builder.Append("<col/>");
			}
			_builder.Append("</colgroup>");
			_builder.Append("<tbody>");
		}

		/// <summary>
		/// The counts only decide whether each link appears; their values are never shown.
		/// </summary>
		public void End(int outsideOfVerseRange, int outsideOfCreatedBooks, bool listOfReferencesTruncated)
		{
			_builder.Append("</tbody></table>");

			// This feature should only be implemented if displaying just references within
			// the Verse Range. That said, if the references are generated for reasons other than
			// displaying in a dictionary (like running a macro) then we can safely
			// default back to hyperlinking all references
			if (outsideOfVerseRange > 0)
			{
				_builder.Append(
					"<p><a href='verserange:'>" +
					Localizer.Str("Also show references in other books in this project") +
					"</a></p>");
			}

			// Even if this feature is implemented, if the references are generated for
			// reasons other than displaying in a dictionary (like running a macro) then we
			// can safely default back to generating all references
			if (outsideOfCreatedBooks > 0)
			{
				_builder.Append(
					"<p><a href='createdbooks:'>" +
					Localizer.Str("Also show references in books not yet created in this project") +
					"</a></p>");
			}

			if (listOfReferencesTruncated)
			{
				_builder.Append(
					"<p><a href='showall:'>" +
					Localizer.Str("Show All Occurrences") +
					"</a></p>");
			}

			_builder.Append("</body></html>");
		}

		public void BeginReference(VerseRef verseRef)
		{
			// The row id has spaces as underscores, the same form as VrefSafe: "GEN 1:1" becomes
			// "GEN_1:1".
			_builder.Append("<tr id='" + verseRef.ToString().Replace(' ', '_') + "'>");
		}

		public void EndReference()
		{
			_builder.Append("</tr>");
		}


		public void BeginProject(int projectNumber, ScrText scrText)
		{
			_projectNumber = projectNumber;
			_scrText = scrText;
		}

		public void BeginCell(VerseRef vref)
		{
			var quotedVerse = VrefSafe(vref);
			// Only the first project's cells allow dragging and dropping; every other cell blocks
			// both.
			var disableDnd = _projectNumber == 0
				? ""
				: " ondragstart='return false;' ondrop='return false;' ";
			_builder.Append($"<td dir='{(_scrText.RightToLeft ? "rtl" : "ltr")}'{disableDnd}>");
			// Carries the project name and reference, for example "projref=Name|GEN_1:1", for code
			// reading the HTML.
			_builder.Append($"<!-- projref={_scrText.Name}|{quotedVerse} -->");
		}

		public void EndCell()
		{
			_builder.Append("</td>");
		}

		public void BeginCellHeader()
		{
			_builder.Append("<div>");
		}

		public void EndCellHeader()
		{
			_builder.Append("</div>");
		}

		public void AddVerseText(string markedVerseText)
		{
			// The language id is made fit for a CSS class name: "language_" plus the safe id.
			var cssSafeLanguageId = _scrText.Settings.LanguageID.Id.ToSafeText();
			_builder.Append($"<p class='language_{cssSafeLanguageId}'>" +
				markedVerseText + "</p>");
		}

		public void AddReadonlyRenderingStatus(string status)
		{
			// The status becomes a second CSS class, so it must be a single word, such as "found".
			_builder.Append(
				"<span class='status " + status + "'>&#160;</span>");			// Non-breaking space
		}

		public void AddEditableRenderingStatus(VerseRef vref, string className)
		{
			var quotedVerse = VrefSafe(vref);
			// The class name is the link's scheme: "deny:Name|GEN_1:1" or "undeny:Name|GEN_1:1".
			_builder.Append("<a href='" + className + ':' + _scrText.Name + '|' +
				quotedVerse + "'>&#160;</a>");		// Non-breaking space
		}

		public void AddLink(VerseRef vref)
		{
			var quotedVerse = VrefSafe(vref);
			// Only the href uses underscores; the link text keeps the reference's spaces.
			_builder.Append("<a href='goto:" + quotedVerse + "'>" + vref + "</a>");
		}

		public void AddEditLink(VerseRef vref)
		{
			var quotedVerse = VrefSafe(vref);
			_builder.Append("<a href='edit:" + _scrText.Name + '|' + quotedVerse + "'>" +
				Localizer.Str("Edit") + "</a>");
		}

		/// <summary>
		/// Returns string suitable for a selectable document
		/// This value is used in the user interface directly
		/// </summary>
		public string ToOutputString()
		{
			return _builder.ToString();
		}

		private static string VrefSafe(VerseRef vref)
		{
			// Don't leave vrefs with spaces if they can't be quoted in some way since
			// they create parsing issues in some places which
			// deconstruct them with space delimiters
			return vref.ToString().Replace(' ', '_');
		}
	}
}
