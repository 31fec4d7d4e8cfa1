using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// What the user's language says of the biblical terms: the names of their categories and each term's notes, from
	/// BiblicalTermsEn.xml beside the lists (Category elements with Id and the name, Term elements with Id and Notes).
	/// </summary>
	public class TermLocalizations
	{
		const string FileName = "BiblicalTermsEn.xml";
		/// <summary>
		/// Loaded on first use and kept for the process.
		/// </summary>
		static TermLocalizations _localizations;
		readonly Dictionary<string, string> _categories;
		readonly Dictionary<string, TermLocalization> _terms;

		TermLocalizations(XElement root)
		{
			// ToDictionary throws on a duplicate or missing Id, in both categories and terms.
			_categories = root.Elements("Category").ToDictionary(c => (string)c.Attribute("Id"), c => c.Value);
			// Notes is null for a term without a Notes element.
			_terms = root.Elements("Term").ToDictionary(t => (string)t.Attribute("Id"), t => new TermLocalization((string)t.Element("Notes")));
		}

		public static TermLocalizations Localizations =>
			_localizations ?? (_localizations = new TermLocalizations(XDocument.Load(Path.Combine(ParatextInfo.BaseFolder, FileName)).Root));

		/// <summary>A term's localization (one without notes for a term the file doesn't have).</summary>
		public TermLocalization GetTermLocalization(string termId) =>
			_terms.TryGetValue(termId ?? "", out TermLocalization localization) ? localization : new TermLocalization(null);

		/// <summary>The name of a category (its id when the file doesn't name it).</summary>
		public string GetCategoryLocalization(string categoryId) => _categories.TryGetValue(categoryId, out string name) ? name : categoryId;
	}

	public class TermLocalization
	{
		public TermLocalization(string notes)
		{
			Notes = notes;
		}

		public string Notes { get; }
	}
}
