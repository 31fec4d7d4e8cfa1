/*
 * Combines spelling heuristics into one ranked list of words that may be misspelt. A factory
 * method builds the engine with all six heuristics or just one. On its first call, GetMoreResults
 * gathers every heuristic's results and keeps only words whose status is Unknown. It merges them
 * by word, weighting each heuristic's score by its InitialPerformance.Precision, and queues them
 * by falling score; later calls go on dequeuing. Status questions are forwarded to the given
 * ISpellingStatuses, and the two heuristics here compute their results once, in their
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Linguistics;
using Paratext.Data.Words;

namespace Paratext.Checking.Spelling
{
	/// <summary>
	/// Finds words of a project that may be misspelt with its heuristics: the words of unknown spelling they find, each scored by the
	/// sum of their scores weighed by how often each heuristic is right, the likeliest first. Spelling states are the project's.
	/// </summary>
	public class SpellingEngine : ISpellingStatuses
	{
		public enum EngineTypes
		{
			AllChecks,
			CommonTypos,
			DiacriticErrors,
			MissingCapitals,
			SingleCharacterTypos,
			UnknownMorphology,
			UnusualLetterCombinations
		}

		/// <summary>
		/// The source of known spellings; KnownSpellingEntries and GetSpellingStatus simply forward
		/// to it.
		/// </summary>
		readonly ISpellingStatuses _statuses;
		readonly List<SpellingHeuristic> _heuristics;
		/// <summary>
		/// Built on the first GetMoreResults call and then only consumed, so a status changed
		/// afterwards does not re-rank it, and a word that was handed out or rejected by acceptWord
		/// is gone for later calls.
		/// </summary>
		Queue<SpellingResult> _ranked;

		/// <summary>
		/// Private, so engines come only from the factory methods below, each fixing its
		/// heuristics.
		/// </summary>
		SpellingEngine(ISpellingStatuses statuses, params SpellingHeuristic[] heuristics)
		{
			_statuses = statuses;
			_heuristics = heuristics.ToList();
		}

		/// <summary>
		/// Uses all six heuristics, and the analyser only reaches UnknownMorphologyHeuristic. The
		/// single-heuristic factories below take the same parameters even where they ignore some.
		/// </summary>
		public static SpellingEngine CreateDefaultSpellingEngine(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
			ParatextLexicalAnalyser analyser, ISpellingStatuses statuses) =>
			new SpellingEngine(statuses, new CorrectionRuleHeuristic(statuses, wordOccs, scrText.CharacterCategorizer), new DiacriticHeuristic(statuses, wordOccs),
				new CaseConsistencyHeuristic(wordOccs), new EditDistanceHeuristic(scrText, statuses, wordOccs), new UnknownMorphologyHeuristic(analyser, wordOccs),
				new LetterCombinationHeuristic(wordOccs));

		public static SpellingEngine CreateCommonTyposSpellingEngine(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
			ParatextLexicalAnalyser analyser, ISpellingStatuses statuses) =>
			new SpellingEngine(statuses, new CorrectionRuleHeuristic(statuses, wordOccs, scrText.CharacterCategorizer));

		public static SpellingEngine CreateDiacriticErrorsSpellingEngine(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
			ParatextLexicalAnalyser analyser, ISpellingStatuses statuses) => new SpellingEngine(statuses, new DiacriticHeuristic(statuses, wordOccs));

		public static SpellingEngine CreateMissingCapitalsSpellingEngine(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
			ParatextLexicalAnalyser analyser, ISpellingStatuses statuses) => new SpellingEngine(statuses, new CaseConsistencyHeuristic(wordOccs));

		public static SpellingEngine CreateSingleCharacterTypoSpellingEngine(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
			ParatextLexicalAnalyser analyser, ISpellingStatuses statuses) => new SpellingEngine(statuses, new EditDistanceHeuristic(scrText, statuses, wordOccs));

		public static SpellingEngine CreateUnknownMorphologySpellingEngine(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
			ParatextLexicalAnalyser analyser, ISpellingStatuses statuses) => new SpellingEngine(statuses, new UnknownMorphologyHeuristic(analyser, wordOccs));

		public static SpellingEngine CreateUnusualLetterComboSpellingEngine(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
			ParatextLexicalAnalyser analyser, ISpellingStatuses statuses) => new SpellingEngine(statuses, new LetterCombinationHeuristic(wordOccs));

		public IEnumerable<SpellingStatus> KnownSpellingEntries => _statuses.KnownSpellingEntries;

		public SpellingStatus GetSpellingStatus(string word) => _statuses.GetSpellingStatus(word);

		/// <summary>The words known to be wrong, each with its correction.</summary>
		public IEnumerable<SpellingResult> GetInitialResults() => _statuses.KnownSpellingEntries.Where(s => s.State == SpellingStates.Wrong).Select(s =>
			new SpellingResult { Word = s.Word, Score = 1, Suggestions = s.Correction == null ? new List<SpellingSuggestion>() :
				new List<SpellingSuggestion> { new SpellingSuggestion { SuggestedWord = s.Correction, Score = 1 } } }).ToList();

		/// <summary>The next words the heuristics find (up to <paramref name="count"/> of those <paramref name="acceptWord"/> accepts).</summary>
		public List<SpellingResult> GetMoreResults(int count, Func<string, bool> acceptWord)
		{
			if (_ranked == null)
			{
				// Example: "teh" scored 1 by one heuristic and 0.5 by another, both with the
				// default precision 1/(1+1) = 0.5, gets 0.5 + 0.25 = 0.75. Suggestions are merged
				// by suggested word, keeping the highest score, best first. Words grouped here
				// differ only by exact (case-sensitive) equality.
				_ranked = new Queue<SpellingResult>(_heuristics.SelectMany(h => h.GetResults().Select(r => new { r, weight = h.InitialPerformance.Precision }))
					.Where(x => _statuses.GetSpellingStatus(x.r.Word).State == SpellingStates.Unknown).GroupBy(x => x.r.Word)
					.Select(g => new SpellingResult
					{
						Word = g.Key,
						Score = g.Sum(x => x.r.Score * x.weight),
						Suggestions = g.SelectMany(x => x.r.Suggestions).GroupBy(s => s.SuggestedWord)
							.Select(s => new SpellingSuggestion { SuggestedWord = s.Key, Score = s.Max(x => x.Score) }).OrderByDescending(s => s.Score).ToList(),
					}).OrderByDescending(r => r.Score));
			}
			var results = new List<SpellingResult>();
			// Stops after count accepted words or when the queue runs out. A count of zero or less
			// returns an empty list without dequeuing, and a null acceptWord accepts every word.
			while (results.Count < count && _ranked.Count > 0)
			{
				SpellingResult result = _ranked.Dequeue();
				if (acceptWord == null || acceptWord(result.Word))
					results.Add(result);
			}
			return results;
		}

		/// <summary>The words known to be right or wrong.</summary>
		public HashSet<string> GetAllKnownWords() => new HashSet<string>(_statuses.KnownSpellingEntries.Select(s => s.Word));
	}

	/// <summary>Finds the words that neither an analysis entered nor a guess from the analyses entered explains.</summary>
	class UnknownMorphologyHeuristic : SpellingHeuristic
	{
		readonly List<SpellingHeuristicResult> _results;

		public UnknownMorphologyHeuristic(ParatextLexicalAnalyser analyser, Dictionary<string, WordOccurrences> wordOccs)
		{
			// A word is kept only if the analyser has neither stored analyses nor guesses for it;
			// each such word scores 1.
			_results = wordOccs.Keys.Where(w => !analyser.GetWordAnalyses(w).Any() && !analyser.GuessWordAnalyses(w).Any())
				.Select(w => new SpellingHeuristicResult { Word = w, Score = 1 }).ToList();
		}

		public override string Id => "UnknownMorphology";

		public override IEnumerable<SpellingHeuristicResult> GetResults() => _results;
	}

	/// <summary>Finds the words with a pair of letters that no other word of the text has.</summary>
	class LetterCombinationHeuristic : SpellingHeuristic
	{
		readonly List<SpellingHeuristicResult> _results;

		public LetterCombinationHeuristic(Dictionary<string, WordOccurrences> wordOccs)
		{
			// For each letter pair, counts how many distinct words contain it; Distinct stops a
			// word like "aaa" from counting "aa" twice.
			var pairs = wordOccs.Keys.SelectMany(w => Pairs(w).Distinct()).GroupBy(p => p).ToDictionary(g => g.Key, g => g.Count());
			// A word is flagged when any of its pairs occurs in no other word, and it scores 1
			// divided by how often it occurs (4 occurrences give 0.25).
			_results = wordOccs.Values.Where(wo => Pairs(wo.Word).Any(p => pairs[p] == 1))
				.Select(wo => new SpellingHeuristicResult { Word = wo.Word, Score = 1.0 / wo.Count }).ToList();
		}

		/// <summary>
		/// Overlapping two-letter substrings, e.g. "abc" gives "ab" and "bc"; Math.Max keeps an
		/// empty word from producing a negative count, and words of length 0 or 1 give none.
		/// </summary>
		static IEnumerable<string> Pairs(string word) => Enumerable.Range(0, Math.Max(0, word.Length - 1)).Select(i => word.Substring(i, 2));

		public override string Id => "UnusualLetterCombination";

		public override IEnumerable<SpellingHeuristicResult> GetResults() => _results;
	}
}
