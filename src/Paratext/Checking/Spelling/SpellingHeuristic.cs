using System.Collections.Generic;
using Paratext.Data.Words;

namespace Paratext.Checking.Spelling
{
	/// <summary>One way of finding words that may be misspelt, each with a score (how likely it is wrong) and suggestions.</summary>
	public abstract class SpellingHeuristic
	{
		public abstract string Id { get; }

		/// <summary>True when the heuristic tells words apart by their case.</summary>
		public virtual bool CaseSensitive => false;

		public abstract IEnumerable<SpellingHeuristicResult> GetResults();

		/// <summary>How often, before it has learned anything, the words it finds are wrong (see <see cref="SpellingHeuristicPerformance"/>).</summary>
		public virtual SpellingHeuristicPerformance InitialPerformance => new SpellingHeuristicPerformance { NI1 = 1, NI0 = 1, NC1 = 1, NC0 = 1 };

		/// <summary>Learns that a word was found right or wrong (with its correction).</summary>
		public virtual void NotifyStatus(string word, bool correct, string correction)
		{
		}

		/// <summary>A suggested word (in lower case) in the form the text most often writes it.</summary>
		protected static string FixSuggestionCase(string suggestion, Dictionary<string, WordOccurrences> wordOccs) =>
			wordOccs.TryGetValue(suggestion, out WordOccurrences wo) ? wo.Display : suggestion;
	}

	/// <summary>
	/// Counts of how a heuristic did: NI1 wrong words it found, NI0 wrong words it missed, NC1 right words it found, NC0 right words
	/// it let be.
	/// </summary>
	public class SpellingHeuristicPerformance
	{
		/// <summary>
		/// Precision uses only NI1 and NC1. The default of 1 each gives 0.5, and with none found it
		/// is 0 rather than a division by zero.
		/// </summary>
		public int NI1 { get; set; }
		public int NI0 { get; set; }
		public int NC1 { get; set; }
		public int NC0 { get; set; }

		/// <summary>How likely a word it finds is wrong.</summary>
		public double Precision => NI1 + NC1 == 0 ? 0 : (double)NI1 / (NI1 + NC1);
	}

	/// <summary>A word a heuristic found, its score and the words suggested for it.</summary>
	public class SpellingHeuristicResult
	{
		public string Word { get; set; }
		public double Score { get; set; }
		/// <summary>
		/// Starts as an empty list, so a result without suggestions need not set it.
		/// </summary>
		public List<SpellingSuggestion> Suggestions { get; set; } = new List<SpellingSuggestion>();
	}

	public class SpellingSuggestion
	{
		public string SuggestedWord { get; set; }
		public double Score { get; set; }
	}

	/// <summary>A word that the spelling engine finds may be wrong, with its score and suggestions.</summary>
	public class SpellingResult : SpellingHeuristicResult
	{
	}
}
