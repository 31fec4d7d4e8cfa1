using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Linguistics;
using Paratext.SourceLanguageTools;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.ParallelPassages
{
	/// <summary>
	/// Parses SLT (.ltg) data into GlossedSLTWords.
	/// </summary>
	public sealed class GlossedSLT
	{
		private readonly ScrText scrText;
		private readonly VerseParser verseParser;

		/// <summary>
		/// GlossedSLT constructor.
		/// </summary>
		/// <param name="scrText">This ScrText can be any actual text (for example, English), but it must use the correct versification and character categorizer.</param>
		public GlossedSLT(ScrText scrText)
		{
			this.scrText = scrText;
			// Only a project whose Name is exactly "HEB" gets this categorizer, built from the
			// listed characters. Every other text splits words with its own settings.
			if (scrText.Name == "HEB") // Special processing for SLTHEB
			{
				var hebrewScriptBreakingCategorizer = new CharacterCategorizer("", @"־ - *", "", "", "",
					new List<string>(), true);
				verseParser = new VerseParser(hebrewScriptBreakingCategorizer);
			}
			else
			{
				verseParser = new VerseParser(scrText);
			}

		}

		/// <summary>
		/// Gets the glossed words of the SLT source language text for the given VerseRef.
		/// </summary>
		public List<GlossedSLTWord> GetGlossedWords(VerseRef vref)
		{
			// An empty verse in the .ltg chapter yields an empty list before the verse text is
			// parsed at all.
			var ltgVerse = SLT.GetVerse(SLT.GetLTGChapter(scrText, vref), vref.Verse);

			// Split Gloss
			if (ltgVerse == "")
				return new List<GlossedSLTWord>(); // No words

			// Removes duplicate whitespace
			List<string> ltgWords = SplitLtgParts(ltgVerse);

			// Split Text
			var verseText = scrText.Parser.GetVerseText(vref);
			var orgWords = verseParser.ParseWords(verseText)
				.Select(sr => sr.Substring(verseText))
				.ToArray();

			// Words by original ltg file method.
			int[] parsedLtgWords = GetWordsByLtgMethod(verseText).Select(w => verseParser.ParseWords(w).Length).ToArray();

			// Each .ltg entry spans WordsMatched ltg-method words, and each of those may parse
			// into several words. The entry is followed by "..." placeholders so the result has
			// one item per parsed word. Example: WordsMatched 2, with pieces that parse into 1 and
			// 2 words, gives the entry plus 2 placeholders.
			var glossedWords = new List<GlossedSLTWord>();
			int ltgWordCount = 0;
			foreach (string ltgWord in ltgWords)
			{
				var glossedWord = new GlossedSLTWord(ltgWord);
				int endLtgWordCount = 0;
				for (int i = 0; i < glossedWord.WordsMatched; i++)
				{
					// If entries claim more words than the verse has, the extra iterations add
					// nothing.
					if (ltgWordCount < parsedLtgWords.Length)
					{
						endLtgWordCount += parsedLtgWords[ltgWordCount];
						ltgWordCount++;
					}
				}
				// An entry that got no words at all is dropped.
				if (endLtgWordCount > 0) // omit extra gloss words
					glossedWords.Add(glossedWord);
				for (int i = 1; i < endLtgWordCount; i++)
					glossedWords.Add(new GlossedSLTWord(true)); // It matches one parsed word from the original text
				// From here WordsMatched counts parsed words, not ltg-method words.
				glossedWord.WordsMatched = endLtgWordCount;
			}

			// On any count mismatch, every word gets a "???" gloss, so the result still has one
			// item per parsed word.
			if (orgWords.Length != glossedWords.Count)
				return orgWords.Select(w => new GlossedSLTWord(false)).ToList();

			for (var i = 0; i < orgWords.Length && i < glossedWords.Count; i++)
			{
				glossedWords[i].Text = orgWords[i];
				if (glossedWords[i].Gloss != null)
				{
					// Only Text is marked; Gloss keeps its "K:" or "Q:" prefix.
					if (glossedWords[i].Gloss.StartsWith("K:", StringComparison.Ordinal)) //Ketiv
						glossedWords[i].Text = glossedWords[i].Text + "*";
					else if (glossedWords[i].Gloss.StartsWith("Q:", StringComparison.Ordinal)) //Qere
						glossedWords[i].Text = glossedWords[i].Text + "**";
				}
			}


			return glossedWords;
		}

		/// <summary>
		/// Splits ltg text into ltg parts.
		/// </summary>
		private static List<string> SplitLtgParts(string ltgText)
		{
			// A well-formed entry has at least three '|' fields. Tokens are appended until it
			// does. A last entry that runs out of tokens stays short and becomes INVALID in
			// GlossedSLTWord.
			var ltgWords = ltgText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			// Merge ltg parts that have been split with spaces
			for (var i = 0; i < ltgWords.Count; i++)
				while (ltgWords[i].Split('|').Length < 3 && i + 1 < ltgWords.Count)
				{
					ltgWords[i] = ltgWords[i] + ltgWords[i + 1];
					ltgWords.RemoveAt(i + 1);
				}

			return ltgWords;
		}

		/// <summary>
		/// Gets the words in the same manner that the Strong generation .ltg file creation script split
		/// the words. This will allow us to figure out how many words matched each ltg word.
		/// </summary>
		/// <param name="verseText">Text of the verse</param>
		/// <returns>array of one word each</returns>
		private static string[] GetWordsByLtgMethod(string verseText)
		{
			// Standalone bracket, parenthesis, asterisk and ‡ tokens are not counted as words.
			var allwords = verseText.Split(new[]
			{
				' ', ',', '.', '·', '—', '–', '\uF0AF',
				'\uF0AE', '׀'
			}, StringSplitOptions.RemoveEmptyEntries);
			return allwords
				.Where(word => word != "" &&
								word != "[" &&
								word != "]" &&
								word != "(" &&
								word != ")" &&
								word != "*" &&
								word != "‡")
				.ToArray();
		}
	}
}
