using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Words;
using PtxUtils;

namespace Paratext.Checking.Spelling
{
	/// <summary>
	/// This spelling heuristic groups words that differ only in their diacritics and, for the less common
	/// forms in each group, suggests the more common forms.
	/// </summary>
	class DiacriticHeuristic : SpellingHeuristic
	{
		private readonly List<SpellingHeuristicResult> results;
		private const int defaultWordCount = 100;

		public DiacriticHeuristic(ISpellingStatuses spellingStatuses, Dictionary<string, WordOccurrences> wordOccs)
		{
			Profiling.Mark();
			results = new List<SpellingHeuristicResult>();
			// Pair each word with its count in Scripture.
			var countScripture = spellingStatuses.KnownSpellingEntries
				.Where(ss => ss.State == SpellingStates.Right)
				.Select(ss => ss.Word).ToList();
			// Candidates are every word not marked Wrong, plus every word marked Right, even if it
			// does not occur in the text.
			var countUnknown = wordOccs.Values.Where(wo=>spellingStatuses.GetSpellingStatus(wo.Word).State != SpellingStates.Wrong).Select(wo=>wo.Word);
			countScripture = countUnknown.Union(countScripture).ToList();
				// Right words that do not occur in the text get a count of 100, so they weigh as
				// common forms.
				var wordCounts = countScripture.Select(word => new {word, count = wordOccs.ContainsKey(word) ? wordOccs[word].Count : defaultWordCount});

			// Group matching words.
			var grouped = wordCounts
					.Select(wc => new { wc.word, wc.count, unDiacritic = wc.word.RemoveDiacritics() })
					// Group the words together with the same unDiacritics value.
					.GroupBy(a => a.unDiacritic)
					// Only where there are multiple words grouped. We will check one at a time.
					.Where(g => g.Count() > 1)
					.Select(g => new
						{
							Key = g.Key,
							TotalCount = g.Sum(wc => wc.count),
							Words = g.OrderByDescending(wc => wc.count).ToList()
						});

			// Go through each group.
			foreach (var grp in grouped)
			{
				// Go through each word.
				foreach (var wc in grp.Words)
				{
				  // Example: counts 10 and 90, total 100. For 10, score is 0.1, strength is (1 -
				  // 0.2) / (log10(10) + 1) = 0.4. For 90, strength is 0. Any word holding half the
				  // group or more is never reported.
				  double score = wc.count / (double) grp.TotalCount;
					// If dominant, this score will ~ 1. If mostly other options, this score will ~ 0.
				  double strength = Math.Max(1 - (score* 2), 0);

					// Words more common in Scripture should not be scored high.
					// ScoreWeight %= 1/(log10(Frequency) + 1)
					strength  *=  1 / (Math.Log10(wc.count) + 1);
					// Suggestions must hold more than a fifth of the group total, and at most four
					// are kept.
					if (strength < 0.1)
					{// probably not worth much of anything
						continue;
					}

					var res = new SpellingHeuristicResult
					{
						Word = wc.word,
						Score = strength,
						Suggestions = grp.Words.Where(wc2=>wc2.word != wc.word).Select(wc2 => 
							new SpellingSuggestion
							{
								// Fix the case on the suggested words
								SuggestedWord = FixSuggestionCase(wc2.word, wordOccs),
								Score = wc2.count / ((double) grp.TotalCount)
							}).Where(sug=>sug.Score > 0.2).Take(4).ToList()
					};
					results.Add(res);
				}
			}
			// Results are sorted by strength, strongest first.
			results = results.OrderByDescending(r => r.Score).ToList();
			Profiling.Mark("Diacritic");
		}

		public override string Id
		{
			get { return "Diacritic"; }
		}

		public override IEnumerable<SpellingHeuristicResult> GetResults()
		{
			return results;
		}
	}
}
