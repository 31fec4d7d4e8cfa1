using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Words;
using PtxUtils;
// ReSharper disable LoopCanBeConvertedToQuery

namespace Paratext.Checking.Spelling
{
	/// <summary>
	/// This heuristic learns character replacement rules, and then applies them to future and past words to see
	/// if they become known.
	/// </summary>
	internal class CorrectionRuleHeuristic : SpellingHeuristic
	{
		private readonly ISpellingStatuses spellingStatuses;
		private readonly Dictionary<string, WordOccurrences> wordOccs;
		private readonly CharacterCategorizer characterCategorizer;
		private readonly StringChangeRuleEngine ruleEngine;

		public CorrectionRuleHeuristic(ISpellingStatuses spellingStatuses,
			Dictionary<string, WordOccurrences> wordOccs, CharacterCategorizer characterCategorizer)
		{
			Profiling.Mark();
			this.spellingStatuses = spellingStatuses;
			this.wordOccs = wordOccs;
			this.characterCategorizer = characterCategorizer;
			ruleEngine = new StringChangeRuleEngine();
			ruleEngine.CreateNoChangeRules = false;

			// Training uses a random sample of at most 5000 entries, so the learned rules can
			// differ between runs once more entries exist.
			var rand = new Random();
			// Take all spelling statuses
			var spellingStatuseses = spellingStatuses.KnownSpellingEntries
				.Where(ss => ss.State == SpellingStates.Right ||
					ss.State == SpellingStates.Wrong && ss.Correction != null)
					// Order them randomly
					.Select(ss => new { ss, rand = rand.NextDouble() })
					.OrderBy(x => x.rand)
					.Select(x => x.ss)
					.Take(5000)
			.ToList();

			foreach (var ss in spellingStatuseses)
			{
				// A Wrong entry with no correction was filtered out above, so Correction is
				// non-null here.
				if (ss.State == SpellingStates.Wrong)
				{
					// Compare the lower-cased versions: we don't want the engine
					// trying to learn case transformation rules from this.
					ruleEngine.Train(ss.Word, characterCategorizer.ToLower(ss.Correction));
				}
				else if (ss.State == SpellingStates.Right)
				{
					// Add no-change rule, so that if a string matches the case-less version of this word,
					// it will not be changed by other rules. For example, if we already know that "hadnt" is wrong,
					// and we learn in this heuristic that "Abel" is right, we don't want the heuristic
					// to change future instances "Hadnt" -> "Habel"
					ruleEngine.Train(ss.Word, ss.Word);
				}
			}
			// Rules are only usable after FinishTraining. NotifyStatus repeats this call after
			// every Train for the same reason.
			ruleEngine.FinishTraining();
			// Filter rules with a find string longer than 5; this may be due to small changes in the text,
			// which would result in many results appearing, which could be slow.
			ruleEngine.FilterRules(r => r.Find.Length <= 5);
			Profiling.Mark("CorrectionRule");
		}

		public override IEnumerable<SpellingHeuristicResult> GetResults()
		{
			Profiling.Mark();
			var results = new List<SpellingHeuristicResult>();
			// Apply rules to all UnknownWords.
			var unknownWos = wordOccs.Values.Where(
				wo=>wo.Count < 100 && spellingStatuses.GetSpellingStatus(wo.Word).State == SpellingStates.Unknown );
			// Only unknown words with fewer than 100 occurrences are checked, which bounds the
			// number of words the rules are applied to.
			foreach (var wo in unknownWos)
			{
				var corr = ruleEngine.ApplyRules(wo.Display);
				// Rules run on the display form, and a result is produced only when at least one
				// rule changed it.
				if (corr != wo.Display)
				{
					results.Add(new SpellingHeuristicResult
					{
						Word = wo.Word,
						Score = 1,
						Suggestions = new List<SpellingSuggestion>{ new SpellingSuggestion
						{
							SuggestedWord = corr,
							Score = 1
						} }
					});
				}
			}
			Profiling.Mark("CorrectionRuleGetResults");
			return results;
		}

		public override void NotifyStatus(string word, bool correct, string correction)
		{
			// A Wrong status with no correction teaches nothing. The correction is lower-cased, as
			// in the constructor, so no case rules are learned.
			if (correction != null && !correct)
			{
				ruleEngine.Train(word, characterCategorizer.ToLower(correction));
				ruleEngine.FinishTraining();
			}
			else if (correct)
			{
				ruleEngine.Train(word, word);
				ruleEngine.FinishTraining();
			}
		}

		public override string Id
		{
			get { return "CorrectionRule"; }
		}
	}
}
