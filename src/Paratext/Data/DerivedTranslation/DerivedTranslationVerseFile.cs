using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SIL.Scripture;

namespace Paratext.Data.DerivedTranslation
{
	/// <summary>How a verse of a derived translation (a back translation...) stands against its base.</summary>
	public enum TranslationStatus
	{
		/// <summary>The verse changed since it was marked finished.</summary>
		Unknown,
		/// <summary>The verse was never marked finished.</summary>
		Unfinished,
		/// <summary>The verse and its base are as they were when it was marked finished (or both have no text).</summary>
		Finished,
		/// <summary>The base changed since the verse was marked finished.</summary>
		Outdated,
	}

	/// <summary>
	/// IsUnfinished is true for Unknown and Outdated as well as Unfinished.
	/// </summary>
	public static class TranslationStatusExtensions
	{
		/// <summary>True when the verse needs the translator's work: it is not finished.</summary>
		public static bool IsUnfinished(this TranslationStatus status) => status != TranslationStatus.Finished;
	}

	/// <summary>
	/// The verses of a derived translation that were marked finished, each with its USFM and its base's USFM at that time, kept in
	/// the derived project's DerivedTranslationStatus.xml (a Verse element for each: Ref, with Derived and Base elements).
	/// </summary>
	public class DerivedTranslationVerseFile
	{
		public const string FileName = "DerivedTranslationStatus.xml";
		private readonly ScrText _scrText;
		private readonly XElement _verses;

		private DerivedTranslationVerseFile(ScrText scrText)
		{
			_scrText = scrText;
			// A missing file starts an empty root; nothing is written until Save.
			_verses = scrText.FileManager.ReadXml(FileName) ?? new XElement("DerivedTranslationStatus");
		}

		/// <summary>The finished verses of a derived project, read from its file.</summary>
		public static DerivedTranslationVerseFile Get(ScrText scrText) => new DerivedTranslationVerseFile(scrText);

		/// <summary>
		/// Verses match on the reference's string form, and only the first matching element is
		/// returned.
		/// </summary>
		private XElement Verse(VerseRef reference) => _verses.Elements("Verse").FirstOrDefault(v => (string)v.Attribute("Ref") == reference.ToString());

		public void Save() => _scrText.FileManager.WriteAllText(FileName, _verses.ToString());

		/// <summary>
		/// Does nothing when the verse isn't marked. The change stays in memory until Save.
		/// </summary>
		public void ClearStatus(VerseRef reference) => Verse(reference)?.Remove();

		/// <summary>Marks a verse finished with its USFM and its base's.</summary>
		public void MarkFinished(VerseRef reference, string derivedUsfm, string baseUsfm)
		{
			// Clearing first keeps at most one element per verse, since Verse finds only the
			// first.
			ClearStatus(reference);
			_verses.Add(new XElement("Verse", new XAttribute("Ref", reference.ToString()), new XElement("Derived", derivedUsfm), new XElement("Base", baseUsfm)));
		}

		/// <summary>
		/// The status of a verse whose USFM is <paramref name="derivedUsfm"/> and whose base's is <paramref name="baseUsfm"/> (null when
		/// the base doesn't have it). Whether the base has exactly that verse, or all of its verses, shows in its USFM.
		/// </summary>
		private TranslationStatus GetStatus(VerseRef reference, string derivedUsfm, string baseUsfm, bool exactReferenceInBase, bool foundAllReferencesInBase)
		{
			// A verse never marked is Finished only when it and its base are both null or empty. A
			// null USFM compares as "", matching an element stored empty.
			XElement verse = Verse(reference);
			if (verse == null)
				return string.IsNullOrEmpty(derivedUsfm) && string.IsNullOrEmpty(baseUsfm) ? TranslationStatus.Finished : TranslationStatus.Unfinished;
			// The derived text is checked before the base, so when both changed the status is
			// Unknown, not Outdated.
			if ((string)verse.Element("Derived") != (derivedUsfm ?? ""))
				return TranslationStatus.Unknown;
			return (string)verse.Element("Base") == (baseUsfm ?? "") ? TranslationStatus.Finished : TranslationStatus.Outdated;
		}

		/// <summary>The base's USFM of the finished verses of the reference's chapter (singleChapter) or book, in order.</summary>
		public IEnumerable<VerseUsfm> GetStoredBaseUsfm(VerseRef vref, bool singleChapter, ScrVers versification) =>
			_verses.Elements("Verse").Select(v => new VerseUsfm(new VerseRef((string)v.Attribute("Ref"), versification), (string)v.Element("Base")))
				.Where(v => v.VerseRef.BookNum == vref.BookNum && (!singleChapter || v.VerseRef.ChapterNum == vref.ChapterNum))
				.OrderBy(v => v.VerseRef).ToList();
	}
}
