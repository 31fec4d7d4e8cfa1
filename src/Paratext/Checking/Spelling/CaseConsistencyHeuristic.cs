/*
 * Flags words written in more than one capitalization that are rarely lowercase. All results are
 * built once in the constructor, and GetResults then returns that fixed list.
 */
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Words;
using PtxUtils;

namespace Paratext.Checking.Spelling
{
	internal class CaseConsistencyHeuristic : SpellingHeuristic
	{
		private readonly List<SpellingHeuristicResult> results = new List<SpellingHeuristicResult>();

		public CaseConsistencyHeuristic(Dictionary<string, WordOccurrences> wordOccs)
		{
			Profiling.Mark();
			foreach (var wo in wordOccs.Values)
			{
				if (wo.Count < 4)
					continue;
				// Integer division: with Count 10 the limit is 10/4 = 2, so a word with three
				// lowercase occurrences is skipped.
				if (wo.LowercaseCount > wo.Count / 4)
					continue;

				int caseFormsCount = wo.CaseForms.Count();
				// At least two distinct case forms are needed; when any lowercase occurrence
				// exists, the first case form is left out of the suggestions.
				if (caseFormsCount <= 1)
					continue;
				// Create an entry for a word that is used inconsistently
				results.Add(new SpellingHeuristicResult
				{
					Word = wo.Word,
					Score = 1,
					Suggestions = wo.CaseForms.Skip(wo.LowercaseCount > 0 ? 1 : 0)
						.Select(s => new SpellingSuggestion
						{
							SuggestedWord = s,
							Score = 1
						}).ToList()
				});
			}

			Profiling.Mark("CaseConsistency");
		}

		public override string Id
		{
			get { return "CaseConsistency"; }
		}

		public override bool CaseSensitive
		{
			get { return true; }
		}

		public override IEnumerable<SpellingHeuristicResult> GetResults()
		{
			return results;
		}

		public override SpellingHeuristicPerformance InitialPerformance
		{
			get { return new SpellingHeuristicPerformance { NI1 = 1, NI0 = 9, NC1 = 10, NC0 = 980 }; }
		}
	}
}
