/*
 * Flags likely misspellings by looking for frequent words one edit away, and lists words close to
 * a given word. The constructor works on words whose spelling status is not False. It builds an
 * alphabet from the decomposed word list and generates each candidate's edits with GetEdits. It
 * keeps edits that occur at least five times, then scores each original by how rare it is next to
 * those edits. FindCloseWords gathers matches in rings: exact, diacritic-only, one edit, then two
 * edits. Each ring is ordered by count, and no word is listed twice.
 */
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Words;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Paratext.Checking.Spelling
{
	class EditDistanceHeuristic : SpellingHeuristic
	{
		/// <summary>
		/// Both the original word and its edit must have at least this many UTF-16 chars.
		/// </summary>
		private const int minLength = 6;
		/// <summary>
		/// Fallback count for a word that is not a key of wordOccs.
		/// </summary>
		private const int defaultWordCount = 100;
		/// <summary>
		/// An edit must occur at least this often to count as a probable correct spelling.
		/// </summary>
		private const int minWordCount = 5;

		readonly List<SpellingHeuristicResult> results;

		public EditDistanceHeuristic(ScrText scrText, ISpellingStatuses spellingStatuses, Dictionary<string, WordOccurrences> wordOccs)
		{
			PtxUtils.Profiling.Mark();
			results = new List<SpellingHeuristicResult>();
			var decomposedWords = CreateDecomposedWords(wordOccs);
			var alphabet = GetLetters(decomposedWords.Keys);
			// Edit count grows with alphabet size. A 6-char word over 30 letters already yields
			// 7*30 insertions plus 6*30 substitutions. Past 200 letters the results are left
			// empty.
			if (alphabet.Length > 200)
			{
				return;
			}
			// The ToList materializes the status lookups before the long lazy chain. Edits are
			// matched against decomposed keys because GetEdits emits FormD strings.
			var origEdits = (from wo in wordOccs.Values
				where spellingStatuses.GetSpellingStatus(wo.Word).State != TriState.False
				select wo.Word).ToList()
				.Select(orig => new { orig, origCount = wordOccs.ContainsKey(orig) ? wordOccs[orig].Count : defaultWordCount })
				.Where(a => a.orig.Length >= minLength)
				.SelectMany(a => GetEdits(a.orig, alphabet).Select(edit => new { a, edit }))
				.Where(a => a.edit.Length >= minLength && decomposedWords.ContainsKey(a.edit))
				.Select(a => new { a, editCount = decomposedWords[a.edit].Count })
				.Where(a => a.editCount >= minWordCount)
				.Select(a => new { Orig = a.a.a.orig, OrigCount = a.a.a.origCount, Edit = scrText.Normalize(a.a.edit, true), EditCount = a.editCount })
				.GroupBy(ed => ed.Orig);

			foreach (var ed in origEdits)
			{
				// Every item in a group shares the same Orig, so the first one's count stands for
				// all.
				var origCount = ed.First().OrigCount;
				var totalEditWordCount = ed.Sum(e => e.EditCount);
				// For example, origCount 2 with edits totalling 48 gives ratio 0.04 and 1-0.12 =
				// 0.88. Dividing by log10(2)+1 ≈ 1.301 gives about 0.68, which is kept. Any ratio
				// of 1/3 or more scores 0.
				var ratio = (double)origCount / (origCount + totalEditWordCount);
				var score = Math.Max(1 - (ratio * 3), 0.0);
				score *= (1 / (Math.Log10(origCount) + 1));
				if (score < 0.25)
					continue;

				var r = new SpellingHeuristicResult
				{
					Word = ed.Key,
					Score = score,
					Suggestions = ed.Select(e => new SpellingSuggestion
					{
						SuggestedWord = FixSuggestionCase(e.Edit, wordOccs),
						Score = (double)e.EditCount / totalEditWordCount
					}).Where(sug => sug.Score > .2).Take(4).ToList()
				};

				results.Add(r);
			}

			// Highest-scoring suspects come first.
			results = results.OrderByDescending(r => r.Score).ToList();
			PtxUtils.Profiling.Mark("EditDistance");
		}

		public override string Id => "EditDistance";
		public override IEnumerable<SpellingHeuristicResult> GetResults()
		{
			return results;
		}

		public static List<WordOccurrences> FindCloseWords(ScrText scrText, string word, Dictionary<string, WordOccurrences> wordOccurrences)
		{
			List<WordOccurrences> results = new List<WordOccurrences>();
			var chCat = scrText.CharacterCategorizer;
			var alphabet = GetLetters(wordOccurrences.Keys);
			var found = new Dictionary<string, WordOccurrences>();
			if (wordOccurrences.ContainsKey(word))
			{
				found[word] = wordOccurrences[word];
				results.Add(wordOccurrences[word]);
			}
			// The stripped forms are compared with the character-categorizer's diacritic class,
			// not with GetEdits' rules.
			foreach (var wo in FindDiacriticOnlyChanges(word, wordOccurrences, chCat.DiacriticCharacterRegex).OrderByDescending(wo => wo.Count))
			{
				found[wo.Word] = wo;
				results.Add(wo);
			}
			var decomposedWords = CreateDecomposedWords(wordOccurrences);
			foreach (var wo in GetEdits(word, alphabet).Where(decomposedWords.ContainsKey).Select(ed => decomposedWords[ed]).OrderByDescending(wo => wo.Count))
			{
				if (!found.ContainsKey(wo.Word))
				{
					results.Add(wo);
					found[wo.Word] = wo;
				}
			}
			// Edits of edits grow roughly as the square of the one-edit count, so this loop is the
			// costly one. Words found earlier are skipped.
			foreach (var wo in GetEdits(word, alphabet).SelectMany(ed => GetEdits(ed, alphabet)).Where(decomposedWords.ContainsKey).Select(ed => decomposedWords[ed]).OrderByDescending(wo => wo.Count))
			{
				if (!found.ContainsKey(wo.Word))
				{
					results.Add(wo);
					found[wo.Word] = wo;
				}
			}
			return results;
		}

		/// <summary>
		/// Keys that decompose to the same FormD string collide; the later entry replaces the
		/// earlier one.
		/// </summary>
		private static Dictionary<string, WordOccurrences> CreateDecomposedWords(Dictionary<string, WordOccurrences> wordOccs)
		{
			var result = new Dictionary<string, WordOccurrences>(wordOccs.Count);
			foreach (var kvp in wordOccs)
			{
				result[kvp.Key.Normalize(NormalizationForm.FormD)] = kvp.Value;
			}
			return result;
		}

		/// <summary>
		/// Returns sorted distinct text units, treating a surrogate pair as one unit. A trailing
		/// lone high surrogate and any lone low surrogate are dropped.
		/// </summary>
		private static string[] GetLetters(IEnumerable<string> words)
		{
			var letters = new HashSet<string>();
			foreach (var word in words)
			{
				for (int i = 0; i < word.Length; i++)
				{
					char c = word[i];
					if (char.IsHighSurrogate(c))
					{
						if (i < word.Length - 1)
						{
							letters.Add(word.Substring(i, 2));
						}
					}
					else if (!char.IsLowSurrogate(c))
					{
						letters.Add(c.ToString());
					}
				}
			}
			return letters.OrderBy(w => w).ToArray();
		}

		private static IEnumerable<string> GetEdits(string str, string[] alphabet)
		{
			// An empty word yields no edits at all.
			if (str.Length == 0) yield break;

			// Canonicalize the string, to prevent issues with different representations
			// of letters being counted as different characters (such as "ü" being either
			// a singe code point or two, "u" followed by a combining diacritic.)
			str = str.Normalize(NormalizationForm.FormD);
			var containsSurrogatePair = str.Any(char.IsHighSurrogate);
			// Insertions go at every position, including after the last char, but never between
			// the halves of a surrogate pair.
			for (int i = 0; i <= str.Length; i++)
			{
				if (!containsSurrogatePair || i >= str.Length || !char.IsLowSurrogate(str[i]))
				{
					foreach (string letter in alphabet)
					{
						yield return str.Substring(0, i) + letter + str.Substring(i);
					}
				}
			}
			// Deletions remove one unit at a time, two chars for a surrogate pair.
			for (int index = 0; index < str.Length; )
			{
				var len = 1;
				if (containsSurrogatePair && index < str.Length - 1 && char.IsHighSurrogate(str[index]))
				{
					len = 2;
				}
				yield return str.Remove(index, len);
				index += len;
			}
			// Adjacent units are swapped. Swapping two equal units reproduces the word, so that
			// case is filtered out.
			for (int index = 0; index < str.Length - 1; )
			{
				var firstLetter = str.Substring(index, char.IsHighSurrogate(str[index]) ? 2 : 1);
				if (index + firstLetter.Length >= str.Length)
				{
					// Reached the end of the word
					break;
				}
				var nextLetter = str.Substring(index + firstLetter.Length, char.IsHighSurrogate(str[index + firstLetter.Length]) ? 2 : 1);
				var edit = str.Substring(0, index) + nextLetter + firstLetter + str.Substring(index + firstLetter.Length + nextLetter.Length);
				if (edit != str)
					yield return edit;
				index += firstLetter.Length;
			}
			// Each unit is replaced by every alphabet letter, except the letter already there.
			for (int index = 0, len = 1; index < str.Length; index += len)
			{
				len = 1;
				if (containsSurrogatePair && index < str.Length - 1 && char.IsHighSurrogate(str[index]))
				{
					// We're on a surrogate pair.
					len = 2;
				}
				foreach (string letter in alphabet)
				{
					var edit = str.Substring(0, index) + letter + str.Substring(index + len);
					if (edit != str)
						yield return edit;
				}
			}
			{
				// The first unit is replaced by any alphabet letter whose diacritic-free form
				// starts with the same char as the diacritic-free word.
				var noDiacritic = PtxUtils.StringUtils.RemoveDiacritics(str);
				if (noDiacritic.Length > 0)
				{
					var numToSkip = char.IsHighSurrogate(str[0]) ? 2 : 1;
					var firstLetter = str.Substring(0, numToSkip);
					foreach (var letter in alphabet)
					{
						var letterNoDiacritic = PtxUtils.StringUtils.RemoveDiacritics(letter);
						if (letterNoDiacritic.Length > 0 && letterNoDiacritic[0] == noDiacritic[0] && letter != firstLetter)
						{
							var edit = letter + str.Substring(numToSkip);
							if (edit != str)
								yield return edit;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns every other word whose decomposed form, minus the diacritic characters, equals
		/// that of the given word.
		/// </summary>
		private static IEnumerable<WordOccurrences> FindDiacriticOnlyChanges(string word, Dictionary<string, WordOccurrences> wordOccurrences, string diacriticRegex)
		{
			var strippedWord = StripDiacritics(word, diacriticRegex);
			foreach (var wo in wordOccurrences.Values)
			{
				if (wo.Word != word && StripDiacritics(wo.Word, diacriticRegex) == strippedWord)
				{
					yield return wo;
				}
			}
		}

		static string StripDiacritics(string word, string diacriticRegex)
		{
			var decomposed = word.Normalize(NormalizationForm.FormD);
			// diacriticRegex is wrapped in brackets, so it must be valid as the contents of a
			// character class.
			return System.Text.RegularExpressions.Regex.Replace(decomposed, "[" + diacriticRegex + "]", "");
		}
	}
}
