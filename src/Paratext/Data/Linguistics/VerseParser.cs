using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Paratext.Data.Linguistics
{
	/// <summary>Where a piece of a text starts and how long it is.</summary>
	public struct StringRange
	{
		public StringRange(int index, int length)
		{
			Index = index;
			Length = length;
		}

		public int Index { get; }

		public int Length { get; }

		/// <summary>
		/// Throws when the range runs past the end of the text.
		/// </summary>
		public string Substring(string text) => text.Substring(Index, Length);
	}

	/// <summary>
	/// Cuts a verse's text into words by the rules of its language's characters (see <see cref="CharacterCategorizer"/>).
	/// USFM in the text is not part of its words: a footnote or cross reference with its content, a chapter or verse marker
	/// with its number, any other marker.
	/// </summary>
	public class VerseParser
	{
		/// <summary>The USFM that is not the verse's own text: group "marker" names its marker, "data" a chapter or verse number.</summary>
		public static readonly Regex Markup = new Regex(@"\\(?<marker>f|fe|x)\s.*?\\\k<marker>\*\s?|\\(?<marker>[cv])\s+(?<data>\S+)\s?|\\(?<marker>\+?\w+\*?)\s?",
			RegexOptions.Singleline);

		/// <summary>A text without its markup (see <see cref="Markup"/>), each run of white space one space.</summary>
		public static string PlainText(string usfm) => Regex.Replace(Markup.Replace(usfm, " "), @"\s+", " ").Trim();

		readonly CharacterCategorizer _categorizer;

		public VerseParser(ScrText scrText)
			: this(scrText.CharacterCategorizer)
		{
		}

		public VerseParser(CharacterCategorizer categorizer)
		{
			_categorizer = categorizer;
		}

		/// <summary>
		/// The words of a text: each a run of word-forming characters, with the word-medial punctuation that stands between two
		/// of them.
		/// </summary>
		public StringRange[] ParseWords(string text)
		{
			var words = new List<StringRange>();
			Match markup = Markup.Match(text);
			int start = -1;
			// Runs to text.Length inclusive so a word that ends the text is still closed.
			for (int i = 0; i <= text.Length; i++)
			{
				// Markup only counts at the index where its match starts. The skip below moves i
				// past the rest of it.
				bool isMarkup = markup.Success && i == markup.Index;
				// Medial punctuation belongs to a word only when it follows a word character and
				// another one comes next. For example, "don't" is one word, but "end'" stops at
				// "end".
				bool inWord = !isMarkup && i < text.Length && (_categorizer.IsWordFormingCharacter(text[i]) ||
					start >= 0 && _categorizer.IsWordMedialPunctuation(text[i]) && i + 1 < text.Length && _categorizer.IsWordFormingCharacter(text[i + 1]));
				if (inWord && start < 0)
					start = i;
				else if (!inWord && start >= 0)
				{
					words.Add(new StringRange(start, i - start));
					start = -1;
				}
				if (isMarkup)
				{
					// The -1 is there because the loop's i++ then lands on the first character
					// after the markup.
					i = markup.Index + markup.Length - 1;
					markup = markup.NextMatch();
				}
			}
			return words.ToArray();
		}
	}
}
