using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// A project's lexicon, kept in Lexicon.xml in its folder: each lexeme, by its id ("Type:Form"), with its glosses in each
	/// gloss language, the first the one suggested.
	/// </summary>
	public class Lexicon
	{
		const string FileName = "Lexicon.xml";
		readonly ScrText _scrText;
		readonly Dictionary<string, Dictionary<string, List<string>>> _entries = new Dictionary<string, Dictionary<string, List<string>>>();

		public Lexicon(ScrText scrText)
		{
			_scrText = scrText;
			// A project with no lexicon file starts with an empty lexicon.
			if (!scrText.FileManager.Exists(FileName))
				return;
			// Each gloss is added after the others, so file order is kept. Empty glosses, and
			// repeats of one a lexeme already has in that language, are dropped.
			foreach (XElement entry in XDocument.Parse(scrText.FileManager.ReadAllText(FileName)).Root.Elements("Entry"))
			{
				foreach (XElement gloss in entry.Elements("Gloss"))
					SetGloss((string)entry.Attribute("Id"), (string)gloss.Attribute("Language"), null, gloss.Value);
			}
		}

		/// <summary>The lexemes that have glosses in a language, by id.</summary>
		public IEnumerable<string> GetLexemeIds(string language) =>
			_entries.Where(e => GetGlosses(e.Key, language).Any()).Select(e => e.Key).OrderBy(id => id).ToList();

		public IEnumerable<string> GetGlosses(string lexemeId, string language) =>
			_entries.TryGetValue(lexemeId, out var languages) && languages.TryGetValue(language, out var glosses) ? glosses.ToList() : new List<string>();

		/// <summary>
		/// Puts a gloss of a lexeme in a language where an old one stands, or after the others when the lexeme doesn't have the
		/// old one (null); an empty new gloss removes the old one.
		/// </summary>
		public void SetGloss(string lexemeId, string language, string oldGloss, string newGloss)
		{
			if (!_entries.TryGetValue(lexemeId, out var languages))
				_entries[lexemeId] = languages = new Dictionary<string, List<string>>();
			if (!languages.TryGetValue(language, out var glosses))
				languages[language] = glosses = new List<string>();
			// Stays -1 when there is no old gloss or the list doesn't have it, so the new gloss is
			// appended.
			int index = oldGloss == null ? -1 : glosses.IndexOf(oldGloss);
			// An empty new gloss, or one already in the list, only removes the old gloss, so the
			// list never holds a gloss twice. For example, with [a, b], replacing a by b leaves
			// [b]. When the new gloss equals the old one, nothing changes.
			if (string.IsNullOrEmpty(newGloss) || glosses.Contains(newGloss))
			{
				if (index >= 0 && newGloss != oldGloss)
					glosses.RemoveAt(index);
			}
			else if (index >= 0)
				glosses[index] = newGloss;
			else
				glosses.Add(newGloss);
		}

		public void Save()
		{
			// Entries are written in id order and glosses in list order, so the first (suggested)
			// gloss is still first when the file is read again.
			_scrText.FileManager.WriteAllText(FileName, new XElement("Lexicon", _entries.OrderBy(e => e.Key).Select(e => new XElement("Entry",
				new XAttribute("Id", e.Key), e.Value.SelectMany(l => l.Value.Select(g => new XElement("Gloss", new XAttribute("Language", l.Key), g)))))).ToString());
		}
	}
}
