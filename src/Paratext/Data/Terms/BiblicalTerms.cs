using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Paratext.SourceLanguageTools;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// A list of biblical terms: an XML file among the shipped paratext files, each Term element with its Id, Lemma,
	/// Language, Category (ids separated by spaces) and Gloss, and its References (in the original versification, separated
	/// by semicolons).
	/// </summary>
	public class BiblicalTerms
	{
		/// <summary>
		/// One list per listInfo, kept for the life of the process. A file changed after its first
		/// read is not read again.
		/// </summary>
		static readonly Dictionary<string, BiblicalTerms> _lists = new Dictionary<string, BiblicalTerms>();

		BiblicalTerms(string path)
		{
			// Load throws when the file is missing or malformed. Nothing is cached then, so the
			// next call tries again.
			Terms = XDocument.Load(path).Root.Elements("Term").Select(t => new Term(t)).ToList();
		}

		/// <summary>The list a project's settings name (see ProjectSettings.BiblicalTermsListInfo), read once.</summary>
		public static BiblicalTerms GetBiblicalTerms(string listInfo)
		{
			lock (_lists)
			{
				// Loading happens inside the lock, so two threads never load the same list. The
				// key compares with case.
				if (!_lists.TryGetValue(listInfo, out BiblicalTerms terms))
					_lists[listInfo] = terms = new BiblicalTerms(Path.Combine(ParatextInfo.BaseFolder, listInfo));
				return terms;
			}
		}

		/// <summary>The list a project's settings name.</summary>
		public static BiblicalTerms GetBiblicalTerms(ProjectSettingsAccess.ProjectSettings settings) => GetBiblicalTerms(settings.BiblicalTermsListInfo);

		/// <summary>Whether the list the project's settings name is here.</summary>
		public static bool ListExists(ScrText scrText) => File.Exists(Path.Combine(ParatextInfo.BaseFolder, scrText.Settings.BiblicalTermsListInfo));

		public IEnumerable<Term> Terms { get; }

		/// <summary>The term with this id, or null.</summary>
		public Term GetIfPresent(string id) => Terms.FirstOrDefault(t => t.Id == id);
	}

	/// <summary>A biblical term: a lemma of the original text and the verses it stands in.</summary>
	public class Term
	{
		internal Term(XElement term)
		{
			Id = (string)term.Attribute("Id");
			// A term without a Lemma uses its Id.
			Lemma = (string)term.Attribute("Lemma") ?? Id;
			Language = (string)term.Attribute("Language");
			Gloss = (string)term.Attribute("Gloss");
			// Split on single spaces with empty pieces dropped: "PN  GOD" gives PN and GOD.
			CategoryIds = ((string)term.Attribute("Category") ?? "").Split(' ').Where(c => c.Length > 0).ToList();
			// "GEN 1:1; EXO 3:2;" gives two references, both in the original versification.
			References = ((string)term.Element("References") ?? "").Split(';').Where(r => r.Trim().Length > 0)
				.Select(r => new TermReference(new VerseRef(r.Trim(), ScrVers.Original))).ToList();
		}

		public string Id { get; }

		public string Lemma { get; }

		/// <summary>"Hebrew", "Greek" or "Aramaic".</summary>
		public string Language { get; }

		public string Gloss { get; }

		public List<string> CategoryIds { get; }

		/// <summary>The lemma in Latin letters.</summary>
		public string Transliteration => Language == "Greek" ? modTransliteration.GreekTrans(Lemma) : modTransliteration.HebrewTrans(Lemma);

		public List<TermReference> References { get; }

		public IEnumerable<VerseRef> VerseRefs() => References.Select(r => r.VerseRef);
	}

	/// <summary>A verse a term stands in.</summary>
	public class TermReference
	{
		public TermReference(VerseRef verseRef)
		{
			VerseRef = verseRef;
		}

		public VerseRef VerseRef { get; }
	}
}
