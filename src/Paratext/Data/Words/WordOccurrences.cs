using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Linguistics;
using SIL.Scripture;

namespace Paratext.Data.Words
{
	/// <summary>
	/// Where a word of a project's text occurs: the word in lower case (by the language's rules) and each occurrence's verse and
	/// form (its case as written).
	/// </summary>
	public class WordOccurrences
	{
		/// <summary>
		/// Occurrences are kept in the order added, which is text order. A verse appears once for
		/// each occurrence in it.
		/// </summary>
		readonly List<KeyValuePair<VerseRef, string>> _occurrences = new List<KeyValuePair<VerseRef, string>>();

		public WordOccurrences(string word)
		{
			Word = word;
		}

		public string Word { get; }

		public void Add(VerseRef verseRef, string form) => _occurrences.Add(new KeyValuePair<VerseRef, string>(verseRef, form));

		public int Count => _occurrences.Count;

		/// <summary>How often the word is written in lower case.</summary>
		public int LowercaseCount => _occurrences.Count(o => o.Value == Word);

		/// <summary>The forms the word is written in, the lower-case form first, then the most frequent first.</summary>
		public IEnumerable<string> CaseForms => _occurrences.GroupBy(o => o.Value).OrderByDescending(g => g.Key == Word).ThenByDescending(g => g.Count())
			.Select(g => g.Key);

		/// <summary>The form the word is most often written in.</summary>
		public string Display => _occurrences.GroupBy(o => o.Value).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault() ?? Word;

		/// <summary>The verses it occurs in, in the order of the text.</summary>
		public IEnumerable<VerseRef> Verses => _occurrences.Select(o => o.Key).Distinct();

		/// <summary>How often it occurs in each verse.</summary>
		public Dictionary<VerseRef, int> AllVerseCounts => _occurrences.GroupBy(o => o.Key).ToDictionary(g => g.Key, g => g.Count());

		/// <summary>The occurrences of words in the verses that <paramref name="inVerse"/> accepts, merged by word.</summary>
		public static Dictionary<string, WordOccurrences> Select(IEnumerable<Dictionary<string, WordOccurrences>> wordOccs, System.Func<VerseRef, bool> inVerse)
		{
			// The same word from several books is merged into one entry. Words with no accepted
			// occurrence are left out.
			var result = new Dictionary<string, WordOccurrences>();
			foreach (WordOccurrences wo in wordOccs.SelectMany(d => d.Values))
			{
				foreach (var occurrence in wo._occurrences.Where(o => inVerse(o.Key)))
				{
					if (!result.TryGetValue(wo.Word, out WordOccurrences selected))
						result[wo.Word] = selected = new WordOccurrences(wo.Word);
					selected._occurrences.Add(occurrence);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// The words of a project's books, by book: those of its text (not of its \id, \rem and other text that isn't Scripture),
	/// cut by the language's word-forming and word-medial characters. A book's words are found again when its text changes.
	/// </summary>
	public class WordOccurrencesCache
	{
		static readonly Dictionary<string, WordOccurrencesCache> _caches = new Dictionary<string, WordOccurrencesCache>();
		readonly ScrText _scrText;
		readonly Dictionary<int, KeyValuePair<string, Dictionary<string, WordOccurrences>>> _books =
			new Dictionary<int, KeyValuePair<string, Dictionary<string, WordOccurrences>>>();

		WordOccurrencesCache(ScrText scrText)
		{
			_scrText = scrText;
		}

		public static WordOccurrencesCache Get(ScrText scrText)
		{
			lock (_caches)
			{
				// One cache is kept per project folder. A different ScrText for the same folder
				// replaces the cache and all its books.
				if (!_caches.TryGetValue(scrText.Directory, out WordOccurrencesCache cache) || cache._scrText != scrText)
					_caches[scrText.Directory] = cache = new WordOccurrencesCache(scrText);
				return cache;
			}
		}

		/// <summary>The words of a book, by their lower-case form.</summary>
		public Dictionary<string, WordOccurrences> GetOccurrences(int bookNum)
		{
			// The whole USFM is the cache key, so any change to the book makes it parse again.
			string usfm = _scrText.GetText(bookNum);
			lock (_books)
			{
				if (_books.TryGetValue(bookNum, out var cached) && cached.Key == usfm)
					return cached.Value;
			}
			CharacterCategorizer categorizer = _scrText.CharacterCategorizer;
			var parser = new VerseParser(categorizer);
			var wordOccs = new Dictionary<string, WordOccurrences>();
			var vref = new VerseRef(bookNum, 0, 0, _scrText.Settings.Versification);
			// Text of type Other or Unspecified is not scripture and is skipped.
			foreach (ParatextTextToken token in _scrText.Parser.GetTextTokens(vref, UsfmToken.Tokenize(_scrText, bookNum, usfm))
				.Where(t => t.TextType != TextType.Other && t.TextType != TextType.Unspecified))
			{
				foreach (StringRange range in parser.ParseWords(token.Text))
				{
					string form = range.Substring(token.Text);
					// The lower-cased form is the key, so the case forms of a word group together.
					string word = categorizer.ToLower(form);
					if (!wordOccs.TryGetValue(word, out WordOccurrences wo))
						wordOccs[word] = wo = new WordOccurrences(word);
					wo.Add(token.VerseRef, form);
				}
			}
			// Parsing happens outside the lock, so two callers may parse the same book; the later
			// result replaces the earlier.
			lock (_books)
				_books[bookNum] = new KeyValuePair<string, Dictionary<string, WordOccurrences>>(usfm, wordOccs);
			return wordOccs;
		}
	}
}
