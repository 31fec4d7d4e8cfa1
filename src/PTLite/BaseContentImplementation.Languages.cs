using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using PTLite.jsonInterops;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region languages
		/// <summary>The language list that ships with the app's Paratext files: a line a language, its tag, ISO 639-3 code and name, tab-separated.</summary>
		const string LanguagesFileName = "languages.txt";

		List<Language> _knownLanguages;

		/// <summary>
		/// The list is read once and cached for the instance. Lines without exactly three
		/// tab-separated fields are skipped.
		/// </summary>
		List<Language> KnownLanguages => _knownLanguages ?? (_knownLanguages = File.ReadLines(Path.Combine(Files, "paratext", LanguagesFileName))
			.Select(line => line.Split('\t')).Where(parts => parts.Length == 3)
			.Select(parts => new Language { id = parts[0], iso6393Code = parts[1], displayName = parts[2] }).ToList());

		/// <summary>The ISO 639-3 code of a language tag's language: its first part when that has three letters, else the list's code for it (null when the list has none).</summary>
		string Iso6393Code(string languageTag)
		{
			// Only the first subtag counts. For example, "fra-CA" gives "fra", used as is, while
			// "en-US" gives "en", which is looked up in the list. A null tag gives "", which finds
			// no entry.
			string language = (languageTag ?? "").Split('-')[0];
			return language.Length == 3 ? language.ToLowerInvariant()
				: KnownLanguages.FirstOrDefault(l => string.Equals(l.id, language, StringComparison.OrdinalIgnoreCase))?.iso6393Code;
		}

		Language LanguageOf(ScrText scrText) => new Language
		{
			id = scrText.Settings.LanguageID.Id,
			displayName = scrText.Settings.LanguageName,
			iso6393Code = Iso6393Code(scrText.Settings.LanguageID.Id),
		};

		/// <summary>The language of a project (none for an unknown project).</summary>
		public virtual IEnumerable<Language> GetLanguages(string project)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			return scrText == null ? new List<Language>() : new List<Language> { LanguageOf(scrText) };
		}

		/// <summary>The languages of the projects on the device, each once.</summary>
		public virtual IEnumerable<Language> GetLanguages() => ScrTextCollection.ScrTextsWithUniqueLanguages(false).Select(LanguageOf).ToList();

		/// <summary>The languages of the list (1000 at most) whose tag or code starts with the text, or whose name holds it, case aside.</summary>
		public virtual IEnumerable<Language> SuggestLanguages(string text)
		{
			// Blank input gives no suggestions rather than the whole list.
			if (string.IsNullOrWhiteSpace(text))
				return new List<Language>();
			text = text.Trim();
			return KnownLanguages.Where(l => l.id.StartsWith(text, StringComparison.OrdinalIgnoreCase) ||
				l.iso6393Code.StartsWith(text, StringComparison.OrdinalIgnoreCase) ||
				l.displayName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Take(1000).ToList();
		}
		#endregion
	}
}
