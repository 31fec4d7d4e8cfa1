using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.SourceLanguageTools;
using PtxUtils;
using SIL.Extensions;
using SIL.Scripture;
using Scr = SIL.Scripture.Canon;

namespace Paratext.ParallelPassages
{
	/// <summary>
	/// The data structures for serializing the SLT ParallelPassagesList
	/// </summary>
	public class ParallelPassageSet
	{
		private List<ParallelPassageReference> verseParallels =
			new List<ParallelPassageReference>();

		public ParallelPassageSet() { }

		/// <summary>
		/// Constructor from a single MasterParallelPassage from SLT.dll
		/// </summary>
		/// <param name="passage"></param>
		public ParallelPassageSet(SLTParallelPassage passage)
		{
			// ParallelWords is indexed with the same i as Verses, so it needs at least as many
			// items.
			for (int i = 0; i < passage.Verses.Count; ++i)
			{
				var verse = passage.Verses[i];
				var verseStr = verse.ToString();
				var parallel = new ParallelPassageReference();
				parallel.VerseStr = verseStr;
				// NT verses store the word in the GRK attribute; all others store it in HEB.
				if (Canon.IsBookNT(verse.BookNum))
				{
					parallel.GrkParallel = passage.ParallelWords[i];
				}
				else
				{
					parallel.HebParallel = passage.ParallelWords[i];
				}
				VerseParallel.Add(parallel);
			}
		}

		/// <summary>
		/// Serialized as repeated Verse elements. The setter replaces the whole list so
		/// XmlSerializer can assign it.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Verse")]
		public List<ParallelPassageReference> VerseParallel
		{
			get { return verseParallels; }
			set { verseParallels = value; }
		}
	}

	public class ParallelPassageReference
	{
		private VerseRef verse;

		/// <summary>
		/// The text of the Verse element;
		/// </summary>
		[System.Xml.Serialization.XmlText]
		public string VerseStr
		{
			get
			{
				return verse.ToString();
			}
			set
			{
				// Parsed with the Original versification. The getter reformats the reference, so
				// the stored text may not round-trip verbatim.
				verse = new VerseRef(value, ScrVers.Original);
			}
		}

		// Hebrew Attribute. If present, it is the unicode for the Hebrew form of
		// the word that "corresponds" to the Greek in the NT passage.


		[System.Xml.Serialization.XmlAttribute("HEB")]
		public string HebParallel { get; set; }

		// Greek Attribute. If present, it is the unicode for the Greek form of
		// the word that "corresponds" to the Hebrew form in the OT passage.

		[System.Xml.Serialization.XmlAttribute("GRK")]
		public string GrkParallel { get; set; }

		public override string ToString()
		{
			// HEB wins when both are set. If neither is set, the result ends with "|".
			String parallel = !String.IsNullOrEmpty(HebParallel) ? HebParallel : GrkParallel;
			return VerseStr + "|" + parallel;
		}
	}
}
