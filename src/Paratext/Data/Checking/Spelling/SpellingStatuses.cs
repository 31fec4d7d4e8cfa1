using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Paratext.Data.Checking.Spelling
{
	/// <summary>Whether a word is spelt right (correct), wrong (incorrect) or not yet known to be either.</summary>
	public enum SpellingStates
	{
		Unknown,
		Right,
		Wrong,
		/// <summary>
		/// Correct and Incorrect share the values of Right and Wrong, so comparing against either
		/// name gives the same result.
		/// </summary>
		Correct = Right,
		Incorrect = Wrong
	}

	/// <summary>A spelling state read as the answer to "is it spelt right?".</summary>
	public static class TriState
	{
		public const SpellingStates True = SpellingStates.Right;
		public const SpellingStates False = SpellingStates.Wrong;
		public const SpellingStates Unknown = SpellingStates.Unknown;
	}

	/// <summary>A word's spelling state, and the word it should be when it is wrong (or null).</summary>
	public class SpellingStatus
	{
		public SpellingStatus(string word, SpellingStates state, string correction = null)
		{
			Word = word;
			State = state;
			// An empty correction is kept as null, so no Correction attribute is written for it.
			Correction = string.IsNullOrEmpty(correction) ? null : correction;
		}

		public string Word { get; }

		public SpellingStates State { get; }

		public string Correction { get; }
	}

	/// <summary>The spelling states of a project's words.</summary>
	public interface ISpellingStatuses
	{
		/// <summary>The words known to be right or wrong.</summary>
		IEnumerable<SpellingStatus> KnownSpellingEntries { get; }

		/// <summary>A word's spelling state (Unknown for a word not known).</summary>
		SpellingStatus GetSpellingStatus(string word);
	}

	/// <summary>
	/// A project's spelling states, kept in SpellingStatus.xml in its folder: a Status element for each word known to be right or
	/// wrong (attributes Word, State and, for a wrong word, Correction).
	/// </summary>
	public class SpellingStatuses : ISpellingStatuses
	{
		const string FileName = "SpellingStatus.xml";
		readonly ScrText _scrText;
		readonly Dictionary<string, SpellingStatus> _statuses;

		SpellingStatuses(ScrText scrText)
		{
			_scrText = scrText;
			// A missing file gives no statuses. ToDictionary throws on two Status elements with
			// the same Word, and Enum.Parse throws on a State that names no state.
			_statuses = (scrText.FileManager.ReadXml(FileName)?.Elements("Status") ?? Enumerable.Empty<XElement>())
				.Select(e => new SpellingStatus((string)e.Attribute("Word"), (SpellingStates)System.Enum.Parse(typeof(SpellingStates), (string)e.Attribute("State")),
					(string)e.Attribute("Correction"))).ToDictionary(s => s.Word);
		}

		/// <summary>The project's spelling states as its file has them now.</summary>
		public static SpellingStatuses Get(ScrText scrText) => new SpellingStatuses(scrText);

		public IEnumerable<SpellingStatus> KnownSpellingEntries => _statuses.Values;

		/// <summary>
		/// A word not in the file gets a new Unknown status on each call; it is not stored.
		/// </summary>
		public SpellingStatus GetSpellingStatus(string word) =>
			_statuses.TryGetValue(word, out SpellingStatus status) ? status : new SpellingStatus(word, SpellingStates.Unknown);

		/// <summary>Sets a word's state (Unknown forgets it) and writes the file.</summary>
		public void SetSpellingStatus(string word, SpellingStates state, string correction)
		{
			// Removing first means Unknown leaves the word out of the file. A correction is kept
			// only for Wrong.
			_statuses.Remove(word);
			if (state != SpellingStates.Unknown)
				_statuses[word] = new SpellingStatus(word, state, state == SpellingStates.Wrong ? correction : null);
			// The whole file is rewritten on every change, with the words sorted so its order
			// doesn't follow the dictionary's.
			_scrText.FileManager.WriteAllText(FileName, new XElement("SpellingStatus", _statuses.Values.OrderBy(s => s.Word).Select(s => new XElement("Status",
				new XAttribute("Word", s.Word), new XAttribute("State", s.State), s.Correction == null ? null : new XAttribute("Correction", s.Correction)))).ToString());
		}
	}
}
