using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Linguistics;
using Paratext.Data.Terms;
using Paratext.Data.Terms.Filters;
using SIL.Scripture;

namespace Paratext.InternalShared.Terms
{
	/// <summary>
	/// Builds the list of a term's occurrences in projects through a references generator: for each occurrence the filter
	/// lets through, each project's verse with its renderings marked in a colour, and the occurrence's status there.
	/// </summary>
	public class BiblicalTermsHTMLBuilder
	{
		/// <summary>
		/// Static, so every builder shares the verses read. Each project's verses stay until
		/// RemoveVerseCache; the cache is guarded by locking the dictionary itself.
		/// </summary>
		static readonly Dictionary<ScrText, Dictionary<string, string>> _verseCache = new Dictionary<ScrText, Dictionary<string, string>>();
		readonly List<ScrText> _scrTexts;
		readonly IEnumerable<string> _fontFamilies;
		readonly string _renderingColor;

		public BiblicalTermsHTMLBuilder(List<ScrText> scrTexts, IEnumerable<string> fontFamilies, string renderingColor)
		{
			_scrTexts = scrTexts;
			_fontFamilies = fontFamilies;
			_renderingColor = renderingColor;
		}

		/// <summary>Forgets the verses read from a project (it changed).</summary>
		public static void RemoveVerseCache(ScrText scrText)
		{
			lock (_verseCache)
				_verseCache.Remove(scrText);
		}

		/// <summary>
		/// The generator's output for the occurrences (in the original versification) of a term. Occurrences the filter
		/// doesn't let through, or in books a project doesn't have, are only counted unless shown; a project's status is one
		/// the user can change (deny, undeny) where no rendering is found.
		/// </summary>
		public string Build(IReferencesGenerator generator, List<VerseRef> references, string termId, TermFilterSelectionAdapter adapter,
			bool showOutsideFilter, bool showBooksNotCreated, bool addEditLinks, bool editableStatus)
		{
			int outsideOfFilter = 0, outsideOfCreatedBooks = 0;
			generator.Begin(_scrTexts, _fontFamilies);
			foreach (VerseRef reference in references)
			{
				if (!showOutsideFilter && !adapter.Accepts(null, reference))
				{
					outsideOfFilter++;
					continue;
				}
				// Only the first project's books decide. Hiding books not created therefore needs
				// at least one project in _scrTexts.
				if (!showBooksNotCreated && !_scrTexts[0].BooksPresentSet.IsSelected(reference.BookNum))
				{
					outsideOfCreatedBooks++;
					continue;
				}
				generator.BeginReference(reference);
				for (int i = 0; i < _scrTexts.Count; i++)
				{
					ScrText scrText = _scrTexts[i];
					// References come in the original versification; each project's verse is found
					// in its own versification.
					VerseRef vref = RenderingMatcher.InVersification(reference, scrText.Settings.Versification);
					RenderingMatcher matcher = TermRenderings.GetTermRenderings(scrText).GetRendering(termId).GetMatcher();
					string text = GetVerseText(scrText, vref, adapter);
					// The matcher gets the text already read through CachedText, so the verse
					// isn't read a second time.
					BiblicalTermStatus status = matcher.GetStatus(scrText, vref, new CachedText(text));
					generator.BeginProject(i, scrText);
					generator.BeginCell(vref);
					generator.BeginCellHeader();
					generator.AddLink(vref);
					if (addEditLinks)
						generator.AddEditLink(vref);
					// A rendered occurrence is never editable. Denied offers "undeny", any other
					// status "deny". Read-only statuses become CSS classes: "found" for rendered,
					// otherwise the lowercased enum name.
					if (editableStatus && status != BiblicalTermStatus.Rendered)
						generator.AddEditableRenderingStatus(vref, status == BiblicalTermStatus.Denied ? "undeny" : "deny");
					else
						generator.AddReadonlyRenderingStatus(status == BiblicalTermStatus.Rendered ? "found" : status.ToString().ToLowerInvariant());
					generator.EndCellHeader();
					generator.AddVerseText(MarkRenderings(text, matcher.FindRenderings(scrText, text)));
					generator.EndCell();
				}
				generator.EndReference();
			}
			// This builder never truncates the list, so no "show all" link is asked for.
			generator.End(outsideOfFilter, outsideOfCreatedBooks, false);
			return generator.ToOutputString();
		}

		static string GetVerseText(ScrText scrText, VerseRef vref, TermFilterSelectionAdapter adapter)
		{
			lock (_verseCache)
			{
				if (!_verseCache.TryGetValue(scrText, out var verses))
					_verseCache[scrText] = verses = new Dictionary<string, string>();
				// The first adapter to read a verse fixes its cached text. Later calls with
				// another adapter get that same text until RemoveVerseCache.
				if (!verses.TryGetValue(vref.ToString(), out string text))
					verses[vref.ToString()] = text = adapter.GetVerseText(scrText, null, vref);
				return text;
			}
		}

		/// <summary>The verse's text without its USFM, the renderings found in it in the rendering colour.</summary>
		string MarkRenderings(string text, IEnumerable<StringRange> renderings)
		{
			int end = text.Length;
			// Marking from the last range back keeps the earlier indexes valid while spans are
			// inserted. For "abcabc" with ranges at 3 and 0 (length 3), 3 is marked first, then
			// end is 3.
			foreach (StringRange found in renderings.OrderByDescending(r => r.Index))
			{
				// A range that runs into one already marked is skipped, so spans never overlap.
				if (found.Index + found.Length > end)
					continue;
				text = text.Substring(0, found.Index) + $"<span style='color:{_renderingColor}'>" + found.Substring(text) + "</span>" +
					text.Substring(found.Index + found.Length);
				end = found.Index;
			}
			return VerseParser.PlainText(text);
		}

		/// <summary>The verse text already read, for the matcher.</summary>
		class CachedText : IBiblicalTermsTextProvider
		{
			readonly string _text;

			public CachedText(string text)
			{
				_text = text;
			}

			public string GetVerseText(ScrText scrText, VerseRef vref) => _text;
		}
	}
}
