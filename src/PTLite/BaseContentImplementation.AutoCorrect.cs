using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region AutoCorrect
		const string AutoCorrectFileName = "AutoCorrect.txt";
		const string AutoCorrectArrow = "-->";

		/// <summary>
		/// The project's AutoCorrect rules, the longest first: the lines of its AutoCorrect.txt, each "find-->replace" (what is typed,
		/// and what it becomes); a line without the arrow or with nothing to find is no rule.
		/// </summary>
		static List<string[]> AutoCorrectRules(IEnumerable<string> lines) => lines.Select(line => line.Split(AutoCorrectArrow, 2))
			.Where(rule => rule.Length == 2 && rule[0].Length > 0).OrderByDescending(rule => rule[0].Length).ToList();

		/// <summary>
		/// Lines are split on '\n' and lose a trailing '\r', so CRLF files read the same.
		/// </summary>
		static List<string[]> AutoCorrectRules(ScrText scrText) => AutoCorrectRules(scrText.FileManager.Exists(AutoCorrectFileName) ?
			scrText.FileManager.ReadAllText(AutoCorrectFileName).Split('\n').Select(line => line.TrimEnd('\r')) : Enumerable.Empty<string>());

		/// <summary>The text typed so far with the rule applied whose text it ends with (the longest), or as it is.</summary>
		public virtual string AutoCorrect(string project, string context)
		{
			context = context ?? "";
			string[] rule = AutoCorrectRules(ScrTextCollection.Get(project)).FirstOrDefault(r => context.EndsWith(r[0], StringComparison.Ordinal));
			return rule == null ? context : context.Substring(0, context.Length - rule[0].Length) + rule[1];
		}

		/// <summary>How much of the text before the cursor AutoCorrect needs: the length of the longest text a rule finds (0 without rules).</summary>
		public virtual int DetermineAutoCorrectContextNeeded(string project) =>
			AutoCorrectRules(ScrTextCollection.Get(project)).Select(rule => rule[0].Length).DefaultIfEmpty(0).Max();

		/// <summary>The project's AutoCorrect rules, each "find-->replace".</summary>
		public virtual IEnumerable<string> ReadAutoCorrect(string project) =>
			AutoCorrectRules(ScrTextCollection.Get(project)).Select(rule => rule[0] + AutoCorrectArrow + rule[1]).ToList();

		/// <summary>Keeps the entries that are rules as the project's AutoCorrect rules.</summary>
		public virtual void UpdateAutoCorrect(string project, IEnumerable<string> entries) => ScrTextCollection.Get(project).FileManager.WriteAllText(AutoCorrectFileName,
			string.Join("\n", AutoCorrectRules(entries ?? Enumerable.Empty<string>()).Select(rule => rule[0] + AutoCorrectArrow + rule[1])));
		#endregion
	}
}
