using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Paratext.Data
{
	/// <summary>
	/// How a language's characters make words: its letters (those its settings list, with their upper case, or every Unicode
	/// letter when they list none), the other characters that form words, and the punctuation that may stand inside a word
	/// (as the apostrophe in "don't"). Combining marks always form words.
	/// </summary>
	public class CharacterCategorizer
	{
		readonly HashSet<char> _letters;
		readonly HashSet<char> _wordMedialPunctuation;
		readonly HashSet<char> _wordFormingCharacters;
		readonly CultureInfo _culture;

		/// <param name="letters">The letters, separated by spaces ("" for every Unicode letter).</param>
		/// <param name="wordMedialPunctuation">The punctuation that may stand between two letters of a word.</param>
		/// <param name="wordFormingCharacters">The characters other than letters that form words.</param>
		/// <param name="culture">The culture whose case rules the language follows (the invariant culture when null).</param>
		public CharacterCategorizer(string letters, string wordMedialPunctuation, string wordFormingCharacters, CultureInfo culture = null)
		{
			// A null culture falls back to the invariant culture, so ToLower and ToUpper never get
			// a null culture.
			_culture = culture ?? CultureInfo.InvariantCulture;
			_letters = Characters(letters);
			// Adds each listed letter's upper case, so a capitalized word's letters count as
			// letters. ToList copies them first, because adding to a set while enumerating it
			// throws.
			_letters.UnionWith(_letters.Select(c => char.ToUpper(c, _culture)).ToList());
			_wordMedialPunctuation = Characters(wordMedialPunctuation);
			_wordFormingCharacters = Characters(wordFormingCharacters);
		}

		/// <param name="otherSettings">The language's other character settings, which don't change how words are cut.</param>
		public CharacterCategorizer(string letters, string wordMedialPunctuation, string wordFormingCharacters, params object[] otherSettings)
			: this(letters, wordMedialPunctuation, wordFormingCharacters)
		{
		}

		/// <summary>
		/// A null list counts as empty, and white space is dropped. Each remaining character is one
		/// item, so a letter written with two characters is taken as two.
		/// </summary>
		static HashSet<char> Characters(string list) => new HashSet<char>((list ?? "").Where(c => !char.IsWhiteSpace(c)));

		/// <summary>
		/// Includes sentence ends of scripts other than Latin.
		/// </summary>
		const string SentenceFinalPunctuation = ".!?։؟۔।॥።。！？";

		/// <summary>True for punctuation that ends a sentence.</summary>
		public static bool IsSentenceFinalPunctuation(char c) => SentenceFinalPunctuation.IndexOf(c) >= 0;

		/// <summary>
		/// The words of a text (see VerseParser), each with what follows it up to the next word: spaces included when
		/// <paramref name="keepSpaces"/>, else trimmed; with <paramref name="keepLeading"/>, what comes before the first word is an
		/// entry of its own with an empty word.
		/// </summary>
		public List<WordAndPunct> WordAndPuncts(string text, bool keepSpaces, bool keepLeading)
		{
			var result = new List<WordAndPunct>();
			Linguistics.StringRange[] words = new Linguistics.VerseParser(this).ParseWords(text);
			// Starting at -1 takes what comes before the first word. For "Hi, you." the words are
			// "Hi" (0, 2) and "you" (4, 3). The leading text is "", so it is never added. The
			// entries are ("Hi", ",") and ("you", "."), or ("Hi", ", ") with keepSpaces.
			for (int i = -1; i < words.Length; i++)
			{
				int start = i < 0 ? 0 : words[i].Index + words[i].Length;
				string punct = text.Substring(start, (i + 1 < words.Length ? words[i + 1].Index : text.Length) - start);
				// The && binds first: the leading entry is added only with keepLeading, and only
				// when it is not empty.
				if (i >= 0 || keepLeading && punct.Length > 0)
					result.Add(new WordAndPunct(i < 0 ? "" : words[i].Substring(text), keepSpaces ? punct : punct.Trim()));
			}
			return result;
		}

		/// <summary>
		/// An empty letter list makes every Unicode letter a letter.
		/// </summary>
		public bool IsLetter(char c) => _letters.Count == 0 ? char.IsLetter(c) : _letters.Contains(c);

		/// <summary>True for a letter, a combining mark or another character that forms words.</summary>
		public bool IsWordFormingCharacter(char c)
		{
			// Combining marks form words even when the settings don't list them, so a word with
			// diacritics is not cut.
			UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(c);
			return IsLetter(c) || _wordFormingCharacters.Contains(c) ||
				category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark;
		}

		public bool IsWordMedialPunctuation(char c) => _wordMedialPunctuation.Contains(c);

		/// <summary>The letters its settings list, each with its upper case (none when every Unicode letter is a letter).</summary>
		public IEnumerable<string> Letters => _letters.Select(c => c.ToString());

		public IEnumerable<string> WordMedialPunctuation => _wordMedialPunctuation.Select(c => c.ToString());

		/// <summary>What a regular expression's character class holds to match a diacritic (a combining mark).</summary>
		public string DiacriticCharacterRegex => @"\p{Mn}";

		public static bool IsHighSurrogate(char c) => char.IsHighSurrogate(c);

		/// <summary>True for a letter of the language that is upper case.</summary>
		public bool IsUpper(char c) => IsLetter(c) && char.IsUpper(c);

		public bool IsLower(char c) => IsLetter(c) && char.IsLower(c);

		/// <summary>
		/// Uses the language's culture, so languages with their own case rules (as Turkish's dotted
		/// and dotless i) change case right.
		/// </summary>
		public string ToLower(string text) => text.ToLower(_culture);

		public string ToUpper(string text) => text.ToUpper(_culture);
	}

	/// <summary>A word of a text and the punctuation that follows it.</summary>
	public class WordAndPunct
	{
		public WordAndPunct(string word, string punct)
		{
			Word = word;
			Punct = punct;
		}

		public string Word { get; }

		public string Punct { get; }
	}
}
