using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ParallelPassages;
using Paratext.Data.ProjectProgress;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.SourceLanguageTools;
using PtxUtils;
using Regex = System.Text.RegularExpressions.Regex;
using SIL.Scripture;

namespace Paratext.ParallelPassages
{
	/// <summary>
	/// A Parallel Passage represents a parallel passage in the SLT. It is just the stuff
	/// that SLT adds, not anything specific to ourselves (like ticks).
	/// </summary>
	public class ParallelPassage
	{
		public List<LocalizedVerseReference> Verses;
		public List<ParallelText> Texts;

		/// <summary>
		/// Serialization ctor
		/// </summary>
		private ParallelPassage() { }

		/// <summary>
		/// create a parallel passage
		/// </summary>
		/// <param name="passage">passage from SSLT</param>
		/// <param name="scrTextNames">ScrText names for projects we want to display</param>
		public ParallelPassage(SLTParallelPassage passage, List<string> scrTextNames)
		{
			Verses = new List<LocalizedVerseReference>();
			Verses.Add(new LocalizedVerseReference
			{
				Verse = passage.FullHeadReference.ToString(),
				LocalizedVerse = VerseRefX.ToLocalizedString(passage.FullHeadReference)
			});

			// The head is listed first using FullHeadReference; verses sharing Reference's
			// BBBCCCVVV are left out so it is not listed twice.
			foreach (VerseRef verseRef in passage.Verses.Where(verseRef => verseRef.BBBCCCVVV != passage.Reference.BBBCCCVVV))
				Verses.Add(new LocalizedVerseReference { Verse = verseRef.ToString(),
					LocalizedVerse = VerseRefX.ToLocalizedString(verseRef)});

			this.Texts = new List<ParallelText>();
			// passage.Verses must hold a verse with the head's BBBCCCVVV, or headIndex is -1 and
			// ParallelText fails when it indexes with it.
			int headIndex = passage.Verses.FindIndex(v => v.BBBCCCVVV == passage.Reference.BBBCCCVVV);
			// Every project gets the same verse list and words; each ParallelText reorders them
			// itself.
			foreach (string scrTextName in scrTextNames)
			{
				Texts.Add(new ParallelText(
					scrTextName,
					headIndex,
					passage.Verses,
					passage.ParallelWords));
			}
		}

		/// <summary>
		/// Serialize this object to an xml string
		/// </summary>
		/// <returns></returns>
		public string ToXml()
		{
			StringWriter w = new StringWriter();
			var namespaces = new System.Xml.Serialization.XmlSerializerNamespaces();
			// An empty prefix and namespace keep the default xsi and xsd declarations out of the
			// XML.
			namespaces.Add(string.Empty, string.Empty);
			serializer.Serialize(w, this, namespaces);
			return w.ToString();
		}

		private static readonly System.Xml.Serialization.XmlSerializer
			serializer = Memento.CreateXmlSerializer(typeof(ParallelPassage));
	}

	public class LocalizedVerseReference
	{
		[System.Xml.Serialization.XmlAttribute("verse")]
		public string Verse;
		public string LocalizedVerse;

		/// <summary>
		/// Gives the unlocalized reference.
		/// </summary>
		public override string ToString()
		{
			return Verse;
		}
	}

	/// <summary>
	/// SLT generates a <c>&lt;Passages&gt;</c> element with the results.
	/// </summary>
	[Serializable, System.Xml.Serialization.XmlRoot("Passages")]
	public class ParallelPassagesList
	{
		private readonly List<ParallelPassageSet> parallels = new List<ParallelPassageSet>();

		[System.Xml.Serialization.XmlElement("Passage")]
		public List<ParallelPassageSet> SerializablePassages
		{
			get
			{
				return parallels;
			}
			set
			{
				// The list instance never changes; the setter copies the items into it, and a null
				// value throws.
				parallels.Clear();
				foreach (var v in value)
				{
					parallels.Add(v);
				}
			}
		}
	}
}
