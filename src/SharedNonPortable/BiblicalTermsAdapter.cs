/*
 * Keeps one adapter per project name in a static cache. Each adapter serves the project's biblical
 * terms as JSON and HTML and writes edits back to the project's term renderings. Get creates an
 * adapter, which finds the ScrText and registers for write-lock change events.
 * InitializeBiblicalTermsCache must run before the query and update methods, because they read the
 * renderings, terms list and selection adapters it builds. Each query stores the requested verse
 * in _biblicalTermsCurrentVerseRef, which the book, chapter and verse filters read back through
 * GetCurrentRefForBiblicalTerms. A write to the project clears the HTML verse cache, then either
 * notifies the listener or, if the project is gone, drops the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Linguistics;
using Paratext.Data.Terms;
using Paratext.Data.Terms.Filters;
using Paratext.Data.Filters;
using Paratext.InternalShared.Terms;
using PTLite.AgendaContext;
using PTLite.jsonInterops.biblicalTerms;
using SIL.Scripture;
using Term = Paratext.Data.Terms.Term;
using TermRendering = Paratext.Data.Terms.TermRendering;
using TermRenderings = Paratext.Data.Terms.TermRenderings;

namespace SharedNonPortable
{
	/// <summary>
	/// Adapter class for biblical terms
	/// </summary>
	class BiblicalTermsAdapter
	{
		/// <summary>
		/// Keyed by the project name given to Get; ChangeListenerEvent removes the entry under
		/// _scrText.Name when the project is no longer present.
		/// </summary>
		private static Dictionary<string, BiblicalTermsAdapter> _adapterCache = new Dictionary<string, BiblicalTermsAdapter>();
		
		private readonly ScrText _scrText;
		private readonly Action<string, string> _changeListener;
		private TermLocalizations _termLocalizations;
		private RenderingCountsProvider _currentChapterCountsProvider;
		private RenderingCountsProvider _currentVerseCountsProvider;
		private TermRenderings _renderings;
		private readonly object _lockObject = new object();

		private TermFilterSelectionAdapter _allBooksSelectionAdapter;
		private TermFilterSelectionAdapter _currentBookSelectionAdapter;
		private TermFilterSelectionAdapter _currentChapterSelectionAdapter;
		private TermFilterSelectionAdapter _currentVerseSelectionAdapter;
		private BiblicalTerms _biblicalTerms;
		private VerseRef _biblicalTermsCurrentVerseRef;
		private BiblicalTermsHTMLBuilder _biblicalTermsHTMLBuilder;
		/// <summary>
		/// Static, so every adapter shares it around the shared TermLocalizations.Localizations
		/// call in GetBiblicalTerms.
		/// </summary>
		private static readonly object _termLocalizationsLock = new object();

		/// <summary>
		/// A cached adapter is returned even when changeListener is null. Only the first call for a
		/// project needs a listener, and a first call without one throws before anything is cached.
		/// </summary>
		public static BiblicalTermsAdapter Get(string project, Action<string, string> changeListener = null)
		{
			lock (_adapterCache)
			{
				if (_adapterCache.ContainsKey(project))
					return _adapterCache[project];
				if (changeListener == null)
					throw new ArgumentNullException(nameof(changeListener));
				var adapter = new BiblicalTermsAdapter(project, changeListener);

				return _adapterCache[project] = adapter;
			}
		}

		public BiblicalTermsAdapter(string project, Action<string, string> changeListener)
		{
			_changeListener = changeListener;
			// If this is null, InitializeBiblicalTermsCache, GetBiblicalTerms,
			// GetBiblicalTermOccurrences, GetBiblicalTermNotes and ChangeListenerEvent return
			// early.
			_scrText = ScrTextCollection.Find(project);
			// Stays registered until ChangeListenerEvent finds the project no longer present.
			WriteLockManager.Default.AddChangeListener(ChangeListenerEvent);
		}

		protected TermLocalizations GetTermLocalizations()
		{
			return _termLocalizations ?? (_termLocalizations = TermLocalizations.Localizations);
		}

		public void InitializeBiblicalTermsCache()
		{
			if (_scrText == null)
				return;
			lock (_lockObject)
			{
				GetTermLocalizations();
				// A null chapter counts provider marks that the four selection adapters and two
				// counts providers are not built yet, so repeated calls build them only once.
				if (_currentChapterCountsProvider == null)
				{
					_allBooksSelectionAdapter = new TermFilterSelectionAdapter(_scrText, (_, __, ___) => null,  new AllBooksFilter<Term>());
					_currentBookSelectionAdapter = new TermFilterSelectionAdapter(_scrText, (_, __, ___) => null, new CurrentBookFilter<Term>(GetCurrentRefForBiblicalTerms));
					_currentChapterSelectionAdapter = new TermFilterSelectionAdapter(_scrText, (_, __, ___) => null,  new CurrentChapterFilter<Term>(GetCurrentRefForBiblicalTerms));
					_currentVerseSelectionAdapter = new TermFilterSelectionAdapter(_scrText, (_, __, ___) => null, new CurrentVerseFilter<Term>(GetCurrentRefForBiblicalTerms));
					ParatextLexicalAnalyser lexicalAnalyzer = ParatextLexicalAnalyser.Get(_scrText);
					_currentChapterCountsProvider = new RenderingCountsProvider(_scrText, lexicalAnalyzer, _currentChapterSelectionAdapter);
					_currentVerseCountsProvider = new RenderingCountsProvider(_scrText, lexicalAnalyzer, _currentVerseSelectionAdapter);
				}

				if (_renderings == null)
				{
					_renderings = TermRenderings.GetTermRenderings(_scrText);
				}

				// Filters are initialised only here, after the counts providers exist. The verse
				// adapter gets the verse counts provider; the all-books, book and chapter adapters
				// share the chapter one.
				if (_biblicalTerms == null)
				{
					var termsInfo = _scrText.Settings.BiblicalTermsListInfo;
					_biblicalTerms = BiblicalTerms.GetBiblicalTerms(termsInfo);
					var textProvider = new PTLiteBiblicalTermsTextProvider();
					_allBooksSelectionAdapter.InitializeFilters(textProvider, _currentChapterCountsProvider, _biblicalTerms);
					_currentBookSelectionAdapter.InitializeFilters(textProvider, _currentChapterCountsProvider, _biblicalTerms);
					_currentChapterSelectionAdapter.InitializeFilters(textProvider, _currentChapterCountsProvider, _biblicalTerms);
					_currentVerseSelectionAdapter.InitializeFilters(textProvider, _currentVerseCountsProvider, _biblicalTerms);
				}
			}
		}

		public string GetGloss(Term term)
		{
			return term.Gloss;
		}

		public string GetBiblicalTerms(string currentBook, string currentChapter, string currentVerse, int page, int pageSize, List<BiblicalTermsDataSortRequest> sorted, string filter, bool transliterateTerm)
		{
			if (_scrText == null)
			{
				return null;
			}

			lock (_termLocalizationsLock)
			{
				TermLocalizations.Localizations.GetTermLocalization(string.Empty);
			}
			lock (_lockObject)
			{
				// Built from the request's strings in the project's versification and stored so
				// the filters' current-reference callback returns it.
				var currentVerseRef = new VerseRef(currentBook, currentChapter, currentVerse, _scrText.Settings.SafeVersification());
				_biblicalTermsCurrentVerseRef = currentVerseRef;
				// Any filter value other than "currentVerse" uses the chapter counts provider and
				// chapter selection adapter.
				bool currentVerseOnly = filter == "currentVerse";
				var countsProvider = currentVerseOnly ? _currentVerseCountsProvider : _currentChapterCountsProvider;
				var selectionAdapter = currentVerseOnly ? _currentVerseSelectionAdapter : _currentChapterSelectionAdapter;
				selectionAdapter.Update(_biblicalTermsCurrentVerseRef, false);
				// Keeps terms with at least one reference that, converted to the project's
				// versification, lies in the current book and chapter, and also in the current
				// verse when filtering by verse.
				var data = _biblicalTerms.Terms.Where(term => term.References.Any(verse =>
				{
					var vr = verse.VerseRef.Clone();
					vr.ChangeVersification(_scrText.Settings.SafeVersification());
					return vr.BookNum == currentVerseRef.BookNum && vr.ChapterNum == currentVerseRef.ChapterNum &&
						(!currentVerseOnly || vr.VerseNum == currentVerseRef.VerseNum);
				})).Select(term =>
				{
					var rendering = _renderings.GetRendering(term.Id);
					var found = countsProvider.GetCountsFor(term);
					string foundImage;
					// A rendered term shows a question mark if its rendering is marked as a guess,
					// otherwise a checkmark. A denied term shows a checkmark with an X. Every
					// other status shows no image.
					switch (found.Status)
					{
						case BiblicalTermStatus.Rendered:
							foundImage = rendering.Guess ? "QuestionMark.png" : "checkmark.png";
							break;
						case BiblicalTermStatus.Denied:
							foundImage = "CheckmarkWithX.png";
							break;
						default:
							foundImage = "";
							break;
					}

					string category = "";
					// Only the first category id is localized; a term with no category gets an
					// empty string.
					var name = term.CategoryIds.FirstOrDefault();
					if (name != null)
					{
						category = GetTermLocalizations().GetCategoryLocalization(name);
					}

					// rtlTerm is true only when the lemma is shown and the term's language matches
					// "Hebrew" ignoring case.
					return new PTLite.jsonInterops.biblicalTerms.Term
					{
						id = term.Id,
						term = transliterateTerm ? term.Transliteration : term.Lemma,
						rtlTerm = !transliterateTerm && term.Language.ToLowerInvariant() == "Hebrew".ToLowerInvariant(),
						category = category,
						gloss = GetGloss(term),
						count = new Count
						{
							total = found.Total,
							handled = found.Handled
						},
						found = foundImage,
						renderings = rendering.RenderingsEntries.ToList(),
						guess = rendering.Guess
					};
				});
				countsProvider.Clear();
				// Only the first sort request is used; with none, terms keep the order of the
				// terms list.
				var sort = sorted?.FirstOrDefault();
				if (sort != null)
				{
					data = sort.desc ? data.OrderByDescending(x => GetCellSortValue(sort.id, x)) : data.OrderBy(x => GetCellSortValue(sort.id, x));
				}

				// A pageSize of zero or less returns every term. Pages are zero-based: with
				// pageSize 20, page 0 or any negative page gives items 1–20, and page 2 skips 40
				// and gives items 41–60.
				if (pageSize > 0)
				{
					if (page <= 0)
					{
						data = data.Take(pageSize);
					}
					else
					{
						data = data.Skip(page * pageSize).Take(pageSize);
					}
				}
				// The selection, sorting and paging above are deferred LINQ and all run here,
				// while _lockObject is still held.
				return JArray.FromObject(data).ToString();
			}
		}

		public string GetBiblicalTermOccurrences(TermOccurrence termOccurrence, string currentBook, string currentChapter, string currentVerse)
		{
			if (_scrText == null)
				return null;
			lock (_lockObject)
			{
				VerseRef verse = new VerseRef(currentBook, currentChapter, currentVerse, _scrText.Settings.SafeVersification());
				_biblicalTermsCurrentVerseRef = verse;
				// Built once for this project and reused by later calls.
				if (_biblicalTermsHTMLBuilder == null)
				{
					var scrTextList = new List<ScrText> { _scrText };
					_biblicalTermsHTMLBuilder = new BiblicalTermsHTMLBuilder(scrTextList, Enumerable.Empty<string>(), "rgb(153,50,204)");
				}

				// An unknown term id yields null.
				var term = _biblicalTerms.Terms.FirstOrDefault(x => x.Id == termOccurrence.termId);
				if (term == null)
				{
					return null;
				}
				var renderReferences = term.VerseRefs().ToList();
				var adapter = _allBooksSelectionAdapter;
				// Filter names not listed keep the all-books adapter.
				switch (termOccurrence.filter)
				{
					case "AllBooks":
						adapter = _allBooksSelectionAdapter;
						break;
					case "CurrentBook":
						adapter = _currentBookSelectionAdapter;
						break;
					case "CurrentChapter":
						adapter = _currentChapterSelectionAdapter;
						break;
					case "CurrentVerse":
						adapter = _currentVerseSelectionAdapter;
						break;
				}

				// Passes the requested verse so the book, chapter and verse filters restrict the
				// occurrences to it.
				adapter.Update(verse, false);

				return _biblicalTermsHTMLBuilder
					.Build(new JsonReferencesGenerator(), renderReferences, term.Id, adapter, false, false, false, true);
			}
		}

		public string GetBiblicalTermNotes(string termId)
		{
			if (_scrText == null)
			{
				return null;
			}

			lock (_lockObject)
			{
				// _termLocalizations is only set by GetTermLocalizations, so
				// InitializeBiblicalTermsCache must have run first.
				var localization = _termLocalizations.GetTermLocalization(termId);
				return localization.Notes;
			}
		}

		public string GetBiblicalTermDescription(string termId)
		{
			lock (_lockObject)
			{
				// Reads the project's own notes on the rendering, unlike GetBiblicalTermNotes,
				// which reads the localization's notes.
				var rendering = _renderings.GetRendering(termId);
				return rendering.Notes;
			}
		}

		/// <summary>
		/// A null list or description leaves that field unchanged, and a description is stored
		/// trimmed. The guess flag can only be cleared here, never set. Nothing is saved until Save
		/// or UpdateBiblicalTermOccurrence runs.
		/// </summary>
		public void UpdateBiblicalTermRenderings(string termId, List<string> renderings, string description, bool guess)
		{
			lock (_lockObject)
			{
				var rendering = _renderings.GetRendering(termId);
				if (renderings != null)
				{
					rendering.RenderingsEntries = renderings;
				}

				if (description != null)
				{
					rendering.Notes = description.Trim();
				}

				if (!guess && rendering.Guess)
				{
					rendering.Guess = false;
				}
			}
		}

		public void UpdateBiblicalTermOccurrence(string termId, string verseRef, bool doDeny)
		{
			// Uses the renderings' own update lock rather than _lockObject; the save runs after
			// that lock is released.
			using (_renderings.UpdateLock(true))
			{
				ParatextLexicalAnalyser analyser = ParatextLexicalAnalyser.Get(_scrText);
				VerseRef vref = new VerseRef(verseRef, _scrText.Settings.SafeVersification());
				TermRendering rendering = _renderings.GetRendering(termId);
				Term term = _biblicalTerms.Terms.FirstOrDefault(x => x.Id == termId);
				if (doDeny)
				{
					// Denials are stored as BBBCCCVVV numbers. Denying adds a verse only once, and
					// un-denying removes every copy.
					if (!rendering.Denials.Contains(vref.BBBCCCVVV))
					{
						rendering.Denials.Add(vref.BBBCCCVVV);
					}
				}
				else
				{
					rendering.Denials.RemoveAll(v => v == vref.BBBCCCVVV);
				}

				// Rechecks all of the term's references so its counts reflect the changed denial.
				rendering.GetMatcher().RecheckItem(_scrText, analyser, term.VerseRefs(), null);
			}

			_renderings.Save();
		}

		public void Save()
		{
			// The empty block only acquires and releases the renderings' update lock before
			// saving.
			using (_renderings.UpdateLock(true))
			{
			}
			_renderings.Save();
		}

		private void ChangeListenerEvent(WriteLock writeLock, WriteScope writeScope)
		{
			if (_scrText == null)
				return;
			if (writeScope == null)
				return;
			// Ignores writes to any other project.
			if (writeScope.Project == _scrText)
			{
				BiblicalTermsHTMLBuilder.RemoveVerseCache(_scrText);
				// If the project is gone, this adapter unregisters and leaves the cache, so a
				// later Get builds a new adapter. Otherwise the listener receives the project name
				// and the write scope's text.
				if (!ScrTextCollection.IsPresent(_scrText.Name, true))
				{
					WriteLockManager.Default.RemoveChangeListener(ChangeListenerEvent);

					// Remove from the biblical terms cache so that we don't show up next time
					lock (_adapterCache)
						_adapterCache.Remove(_scrText.Name);
				}
				else
				{
					_changeListener(_scrText.Name, writeScope.ToString());
				}
			}
		}

		/// <summary>
		/// Yields exactly one reference: the verse stored by the most recent GetBiblicalTerms or
		/// GetBiblicalTermOccurrences call.
		/// </summary>
		private IEnumerable<VerseRef> GetCurrentRefForBiblicalTerms(Term item)
		{
			yield return _biblicalTermsCurrentVerseRef;
		}

		/// <summary>
		/// The count column is negated, so an ascending sort puts larger totals first. Renderings
		/// sort by their first entry, or null if there is none. Any other column is looked up by
		/// reflection as a public field of that exact name. An unknown column sorts as an empty
		/// string.
		/// </summary>
		private object GetCellSortValue(string column, PTLite.jsonInterops.biblicalTerms.Term jsonTerm)
		{
			switch (column)
			{
				case "count":
					return (-jsonTerm.count.total);
				case "renderings":
					return jsonTerm.renderings.FirstOrDefault();
				default:
					var field = typeof(PTLite.jsonInterops.biblicalTerms.Term).GetField(column);
					if (field != null)
					{
						return field.GetValue(jsonTerm);
					}

					break;
			}

			return string.Empty;
		}
	}

}
