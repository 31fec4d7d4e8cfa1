using System;
using System.Collections.Generic;
using System.Linq;

namespace Paratext.Checking.Spelling
{
	/// <summary>
	/// Learns replacement rules from pairs of a word and the word it should be (the part that differs, with a letter of what is
	/// around it), and applies them to other words. A pair of a word with itself protects that word (in any case) from the rules.
	/// </summary>
	public class StringChangeRuleEngine
	{
		readonly List<Tuple<string, string>> _pairs = new List<Tuple<string, string>>();
		/// <summary>
		/// Protection ignores case, so training "Cat" with itself also protects "cat".
		/// </summary>
		readonly HashSet<string> _protected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		List<Rule> _rules = new List<Rule>();

		/// <summary>A rule: replace Find by Replace; Count is how many pairs taught it.</summary>
		public class Rule
		{
			public string Find { get; set; }
			public string Replace { get; set; }
			public int Count { get; set; }
		}

		/// <summary>Whether a rule that changes nothing is kept (it then stops the other rules for what it finds).</summary>
		public bool CreateNoChangeRules { get; set; } = true;

		public void Train(string word, string correction)
		{
			// A pair of a word with itself both protects the word and, through its pair, may teach
			// a rule that changes nothing.
			if (word == correction)
				_protected.Add(word);
			// Rules are not updated here; they are rebuilt from all pairs only by FinishTraining.
			_pairs.Add(Tuple.Create(word, correction));
		}

		public void FinishTraining()
		{
			// The "\0" keeps "ab"+"c" and "a"+"bc" as different groups. Order is precedence for
			// ApplyRules: most taught first, then longer Find. Rebuilding also discards anything
			// FilterRules removed.
			_rules = _pairs.Select(p => MakeRule(p.Item1, p.Item2)).Where(r => CreateNoChangeRules || r.Find != r.Replace)
				.GroupBy(r => r.Find + "\0" + r.Replace).Select(g => new Rule { Find = g.First().Find, Replace = g.First().Replace, Count = g.Count() })
				.OrderByDescending(r => r.Count).ThenByDescending(r => r.Find.Length).ToList();
		}

		public void FilterRules(Func<Rule, bool> keep) => _rules = _rules.Where(keep).ToList();

		/// <summary>The word changed by the first rule that finds something in it (the word itself when it is protected or none does).</summary>
		public string ApplyRules(string word)
		{
			if (_protected.Contains(word))
				return word;
			// An empty Find would match every word, so it is skipped; it arises only from training
			// an empty word.
			Rule rule = _rules.FirstOrDefault(r => r.Find.Length > 0 && word.Contains(r.Find, StringComparison.Ordinal));
			if (rule == null)
				return word;
			int index = word.IndexOf(rule.Find, StringComparison.Ordinal);
			// Only the first occurrence of Find is replaced.
			return word.Substring(0, index) + rule.Replace + word.Substring(index + rule.Find.Length);
		}

		static Rule MakeRule(string word, string correction)
		{
			int start = 0;
			while (start < word.Length && start < correction.Length && word[start] == correction[start])
				start++;
			int end = 0;
			// end is bounded by what start left, so the common prefix and suffix never overlap.
			// For "aa" to "aaa", start is 2 and end is 0, giving Find "a", Replace "aa".
			while (end < word.Length - start && end < correction.Length - start && word[word.Length - 1 - end] == correction[correction.Length - 1 - end])
				end++;
			// A letter of context on each side, where there is one.
			int before = Math.Min(start, 1), after = Math.Min(end, 1);
			// For "ab" to "acb", start 1 and end 1 give Find "ab", Replace "acb". "cat" with
			// itself gives the no-change rule "t" to "t".
			return new Rule
			{
				Find = word.Substring(start - before, word.Length - start - end + before + after),
				Replace = correction.Substring(start - before, correction.Length - start - end + before + after),
			};
		}
	}
}
