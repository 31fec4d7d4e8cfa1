using System.Collections.Generic;
using System.Linq;
using Paratext.Checking.Spelling;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Linguistics;
using Paratext.Data.ProjectComments;
using Paratext.Data.Words;
using Paratext.WordList;
using PTLite.jsonInterops;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region word list, spelling and character case
		/// <summary>
		/// Any state other than Right or Wrong reads as "Unknown"; these three names are the ones
		/// wordsFilter is compared with.
		/// </summary>
		static string SpellingStatusName(SpellingStates state) => state == SpellingStates.Right ? "Correct" : state == SpellingStates.Wrong ? "Incorrect" : "Unknown";

		/// <summary>Whether a request's versesFilter names all books (AllBooks, or no filter), not its book (CurrentBook) or chapter (CurrentChapter).</summary>
		static bool AllBooks(WordListRequest request) => request.versesFilter != "CurrentBook" && request.versesFilter != "CurrentChapter";

		/// <summary>
		/// The words of the verses that a request's versesFilter names: its book's (CurrentBook), its chapter's (CurrentChapter) or
		/// all books' (AllBooks, and without a filter).
		/// </summary>
		static Dictionary<string, WordOccurrences> WordOccurrencesFor(ScrText scrText, WordListRequest request)
		{
			// A missing book is read as an empty id. The book number only matters for CurrentBook
			// and CurrentChapter.
			int bookNum = Canon.BookIdToNumber(request.book ?? "");
			// A missing or unparsable chapter leaves 0, so with CurrentChapter only verses whose
			// chapter number is 0 are kept.
			int.TryParse(request.chapter, out int chapter);
			WordOccurrencesCache cache = WordOccurrencesCache.Get(scrText);
			// The book filter applies to CurrentBook and CurrentChapter; the verse filter below
			// applies only to CurrentChapter.
			return WordOccurrences.Select(scrText.BooksPresentSet.SelectedBookNumbers.Where(b => AllBooks(request) || b == bookNum).Select(cache.GetOccurrences),
				vref => request.versesFilter != "CurrentChapter" || vref.ChapterNum == chapter);
		}

		/// <summary>
		/// A word with no occurrences still gets an entry: the word as given, with count 0.
		/// </summary>
		static WordListEntry WordEntry(string word, Dictionary<string, WordOccurrences> wordOccs, ISpellingStatuses statuses)
		{
			// Keys are lower-cased words. Display is the form shown for a key.
			wordOccs.TryGetValue(word, out WordOccurrences wo);
			SpellingStatus status = statuses.GetSpellingStatus(word);
			return new WordListEntry { word = wo?.Display ?? word, count = wo?.Count ?? 0, spellingStatus = SpellingStatusName(status.State), correction = status.Correction };
		}

		/// <summary>
		/// The project's words in the request's verses (see WordOccurrencesFor; with all books also the words whose spelling is known),
		/// each with its count and spelling status, in order: only those of the status its wordsFilter names (Correct, Incorrect,
		/// Unknown), and those that contain its textFilter.
		/// </summary>
		public virtual WordListEntry[] GetWordList(WordListRequest wordListRequest)
		{
			ScrText scrText = ScrTextCollection.Get(wordListRequest.project);
			var source = new DefaultWordListSource();
			// The source's Words come from this load, so Load must run before Words is read below.
			Dictionary<string, WordOccurrences> wordOccs = source.Load(scrText, WordOccurrencesFor(scrText, wordListRequest));
			// Lowered by the project's own case rules to match the lower-cased keys. An empty
			// filter matches every word.
			string text = scrText.CharacterCategorizer.ToLower(wordListRequest.textFilter ?? "");
			// With one book or chapter, only words that occur there are kept. Ordinal order does
			// not change with the device's culture.
			return source.Words.Where(w => (AllBooks(wordListRequest) || wordOccs.ContainsKey(w)) && w.Contains(text)).OrderBy(w => w, System.StringComparer.Ordinal)
				.Select(w => WordEntry(w, wordOccs, source.GetSpellingStatuses()))
				.Where(e => string.IsNullOrEmpty(wordListRequest.wordsFilter) || e.spellingStatus == wordListRequest.wordsFilter).ToArray();
		}

		/// <summary>A word's verses in the request's verses, each with its text (without markers and notes).</summary>
		public virtual WordListVerseEntry[] GetWordOccurrence(WordOccurrenceRequest wordOccurrenceRequest)
		{
			ScrText scrText = ScrTextCollection.Get(wordOccurrenceRequest.project);
			// An unknown word gives no verses, not null.
			WordOccurrencesFor(scrText, wordOccurrenceRequest).TryGetValue(scrText.CharacterCategorizer.ToLower(wordOccurrenceRequest.word ?? ""), out WordOccurrences wo);
			return (wo?.Verses ?? Enumerable.Empty<VerseRef>()).Select(vref => new WordListVerseEntry
			{
				verseref = vref.ToString(),
				context = VerseParser.PlainText(scrText.GetVerseText(vref)),
			}).ToArray();
		}

		/// <summary>A word's entry in the request's verses (its count 0 when it isn't there).</summary>
		public virtual WordListEntry GetWordListSingleWord(WordOccurrenceRequest singleWordRequest)
		{
			ScrText scrText = ScrTextCollection.Get(singleWordRequest.project);
			return WordEntry(scrText.CharacterCategorizer.ToLower(singleWordRequest.word ?? ""), WordOccurrencesFor(scrText, singleWordRequest), SpellingStatuses.Get(scrText));
		}

		/// <summary>A word's spelling status: Correct, Incorrect or Unknown.</summary>
		public virtual string GetWordSpellingStatus(WordSpellingStatus WordSpellingStatus)
		{
			ScrText scrText = ScrTextCollection.Get(WordSpellingStatus.project);
			return SpellingStatusName(SpellingStatuses.Get(scrText).GetSpellingStatus(scrText.CharacterCategorizer.ToLower(WordSpellingStatus.word ?? "")).State);
		}

		/// <summary>Keeps a word's spelling status (Correct, Incorrect with its correction, or Unknown) in the project.</summary>
		public virtual void UpdateWordSpellingStatus(WordSpellingStatus updateWordSpellingStatus)
		{
			ScrText scrText = ScrTextCollection.Get(updateWordSpellingStatus.project);
			// Parsed by the enum's own member names, case-sensitive. An unparsable name leaves the
			// enum's default value.
			System.Enum.TryParse(updateWordSpellingStatus.spellingStatus, out SpellingStates state);
			SpellingStatuses.Get(scrText).SetSpellingStatus(scrText.CharacterCategorizer.ToLower(updateWordSpellingStatus.word ?? ""), state,
				updateWordSpellingStatus.correction);
		}

		/// <summary>The words of a phrase (by the language's word rules), each with its spelling status and correction.</summary>
		public virtual IEnumerable<WordSpellingStatus> WordListCheckPhraseSpelling(string project, string phrase)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			CharacterCategorizer categorizer = scrText.CharacterCategorizer;
			SpellingStatuses statuses = SpellingStatuses.Get(scrText);
			// Each range is cut from the phrase as given, so a word keeps its case. Only the
			// lookup below is lower-cased.
			return new VerseParser(categorizer).ParseWords(phrase ?? "").Select(range => range.Substring(phrase)).Select(word =>
			{
				SpellingStatus status = statuses.GetSpellingStatus(categorizer.ToLower(word));
				// ToList reads the statuses now, not when the caller enumerates.
				return new WordSpellingStatus { project = project, word = word, spellingStatus = SpellingStatusName(status.State), correction = status.Correction };
			}).ToList();
		}

		/// <summary>
		/// Words of the project that a word may have been meant to be: its correction first, then the words that differ from it only
		/// in diacritics, then by one edit, then by two, the commonest first; not those known to be wrong. A limit above 0 keeps that many.
		/// </summary>
		public virtual IEnumerable<SpellingSuggestionResult> GetSpellingSuggestions(string project, string word, int limit)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			CharacterCategorizer categorizer = scrText.CharacterCategorizer;
			string key = categorizer.ToLower(word ?? "");
			SpellingStatuses statuses = SpellingStatuses.Get(scrText);
			// A request with no filter covers all books.
			Dictionary<string, WordOccurrences> wordOccs = WordOccurrencesFor(scrText, new WordListRequest());
			string correction = statuses.GetSpellingStatus(key).Correction;
			var words = new List<string>();
			// The correction is lowered to match the keys, so the duplicate check below catches
			// it.
			if (correction != null)
				words.Add(categorizer.ToLower(correction));
			// Skips the word itself, the correction again, and words marked wrong. The correction
			// itself is not checked for Wrong.
			words.AddRange(EditDistanceHeuristic.FindCloseWords(scrText, key, wordOccs).Select(wo => wo.Word)
				.Where(w => w != key && !words.Contains(w) && statuses.GetSpellingStatus(w).State != SpellingStates.Wrong));
			// A limit of 0 or below keeps every word. A word not found in the project shows as the
			// stored correction, with count 0.
			return words.Take(limit > 0 ? limit : words.Count).Select(w => new SpellingSuggestionResult
			{
				word = wordOccs.TryGetValue(w, out WordOccurrences wo) ? wo.Display : correction,
				count = wo?.Count ?? 0,
				spellingStatus = SpellingStatusName(statuses.GetSpellingStatus(w).State),
			}).ToList();
		}

		/// <summary>The spelling note about a word (a note with the spelling tag on the word, in any case), or null.</summary>
		public virtual CommentsJS GetCommentForWord(ProjectAndWord projectAndWord)
		{
			ScrText scrText = ScrTextCollection.Get(projectAndWord.project);
			CharacterCategorizer categorizer = scrText.CharacterCategorizer;
			string word = categorizer.ToLower(projectAndWord.word ?? "");
			// Both sides are lowered, so the note's selected text matches in any case. Only the
			// first such thread is returned.
			CommentThread thread = CommentManager.Get(scrText).FindThreads(t => t.IsSpellingNote &&
				categorizer.ToLower(t.ScriptureSelection.SelectedText) == word).FirstOrDefault();
			return thread == null ? null : ThreadJS(thread);
		}

		/// <summary>True when the string's characters are upper-case letters of the project's language.</summary>
		public virtual bool IsUpper(string project, string str)
		{
			CharacterCategorizer categorizer = ScrTextCollection.Get(project).CharacterCategorizer;
			// A null or empty string is never upper case. Every char must pass.
			return !string.IsNullOrEmpty(str) && str.All(categorizer.IsUpper);
		}

		/// <summary>
		/// Null is treated as an empty string.
		/// </summary>
		public virtual string ToUpper(string project, string str) => ScrTextCollection.Get(project).CharacterCategorizer.ToUpper(str ?? "");
		#endregion
	}
}
