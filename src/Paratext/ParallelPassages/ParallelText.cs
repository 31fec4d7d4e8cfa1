using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.SourceLanguageTools;
using SIL.Scripture;
using SIL.Xml;

namespace Paratext.ParallelPassages
{
	/// <summary>
	/// Represents one project in the DOM
	/// </summary>
	public class ParallelText
	{
		[System.Xml.Serialization.XmlAttribute("name")]
		public string ScrTextName;

		// Is this text project is editable, so that the parallel passage is editable?
		[System.Xml.Serialization.XmlAttribute("projectApprovable")]
		public bool ProjectApprovable;

		// Can all verses in this text project be approved?
		[System.Xml.Serialization.XmlAttribute("canApproveRow")]
		public bool CanApproveRow;

		// Are all verses in this text project ignored? Used in row approval UI.
		[System.Xml.Serialization.XmlAttribute("allIgnored")]
		public bool AllIgnored;

		// Are all verses in this text project ticked? Used in row approval UI.
		[System.Xml.Serialization.XmlAttribute("allChecked")]
		public bool AllChecked;

		// Are any verses in this text project outdated? Used in row approval UI.
		[System.Xml.Serialization.XmlAttribute("anyOutdated")]
		public bool AnyOutdated;

		/// <summary>Whether to show results comparing this project's versions with SLT in rows or columns.</summary>
		[System.Xml.Serialization.XmlAttribute("viewType")]
		public string TextViewType;

		// These must be public so that they can be serialized.
		public List<ParallelVerse> ParallelVerses;

		/// <summary>
		/// Used for serialization
		/// </summary>
		public ParallelText()
		{ }

		/// <summary>
		/// Create one text out of the given data. We take in the passage data as 
		/// well as the state for one project (scrTextName).
		/// </summary>
		/// <param name="scrTextName">Name of project that we want passage data for</param>
		/// <param name="indexOfHeadReference">This allows us to not create the ParallelText in the exact 
		/// same order as SLT gives us the data. However, it only works if this method is the one to return
		/// the reordered data. Since this code decides where the head reference is placed then the data
		/// can be given to the ParallelText in the correct order if this method does the reordering of the data.</param>
		/// <param name="verses">SLT's full version of the VerseReferences</param>
		/// <param name="parallelWords">Mapping of verses to the corresponding parallel words</param>
		public ParallelText(string scrTextName, int indexOfHeadReference, List<VerseRef> verses, 
			List<string> parallelWords)
		{
			ScrTextName = scrTextName;
			List<VerseRef> orderedVerses;
			List<string> orderedParallelWords;
			// && binds tighter than ||. HEB projects on passages mixing testaments, and LXX/GRK on
			// all Old Testament passages, get one blank word string per verse. This replaces the
			// local list without changing the caller's.
			if (scrTextName.StartsWith("HEB") && IsOTNTPassage(verses) || scrTextName == "LXX/GRK" && IsOTOTPassage(verses))
			{
				parallelWords = new List<string>();
				verses.ForEach(verse =>
				{
					parallelWords.Add("");
				});
			}
			// Puts the head first and the rest in their original order: verses A, B, C with head
			// index 2 become C, A, B. parallelWords needs at least as many entries as verses.
			CreateDisplayOrder(indexOfHeadReference, verses, parallelWords, out orderedVerses, out orderedParallelWords);
			// These three names take their words from SLT; every other project is built from its
			// own text.
			if (scrTextName == "LXX/GRK" || scrTextName == "HEB/GRK" || scrTextName == "HEB")
				ParallelTextFromSLT(scrTextName, orderedVerses, orderedParallelWords);
			else
			{
				ParallelVerses =
					orderedVerses.Select(verse => new ParallelVerse(ParallelVerse.PrimaryScrTextName(scrTextName, verse),
							verse, verses)).ToList();

				var allPopulatedParallels = new List<List<List<string>>>();
				foreach (var ppv in ParallelVerses)
				{
					allPopulatedParallels.Add(ppv.GetParallels());
				}

				// Each verse is marked against the parallels of every other verse but never its
				// own: n verses make n*(n-1) calls.
				for (int i = 0; i < allPopulatedParallels.Count; i++)
				{
					for (int j = 0; j < allPopulatedParallels.Count; j++)
					{
						if (i != j)
							ParallelVerses[i].MarkParallels(allPopulatedParallels[j]);
					}
				}
			}
		}

		public static bool IsOTNTPassage(List<VerseRef> verses)
		{
			return verses.Any(verse => Canon.IsBookNT(verse.BookNum)) && verses.Any(verse => Canon.IsBookOT(verse.BookNum));
		}

		public static bool IsOTOTPassage(List<VerseRef> verses)
		{
			// An empty list counts as all Old Testament, while IsOTNTPassage is false for it.
			return verses.All(verse => Canon.IsBookOT(verse.BookNum));
		}

		private static void CreateDisplayOrder(int indexOfHeadReference, IList<VerseRef> verses,
			IList<string> parallelWords, out List<VerseRef> orderedVerses, out List<string> orderedParallelWords)
		{
			// order the verses so that reference goes first, then the rest
			orderedVerses = new List<VerseRef>();
			orderedParallelWords = new List<string>();

			orderedVerses.Add(verses[indexOfHeadReference]);
			orderedParallelWords.Add(parallelWords[indexOfHeadReference]);

			for (int i = 0; i < verses.Count; ++i)
			{
				if (i != indexOfHeadReference)
				{
					orderedVerses.Add(verses[i]);
					orderedParallelWords.Add(parallelWords[i]);
				}
			}
		}

		/// <summary>
		/// This is called in cases where the parallel is coming from SLT ..
		/// </summary>
		private void ParallelTextFromSLT(string scrTextName, List<VerseRef> verses,
			List<string> parallelWords)
		{
			ParallelVerses = new List<ParallelVerse>();

			for (int i = 0; i < verses.Count(); i++)
			{
				// A blank word string after the first verse takes what is left of the previous
				// verse's string after its first Words.Count characters. If the previous string is
				// 10 characters long and its verse made 4 words, this verse gets characters 4 to
				// 9. The first verse's blank stays blank.
				if (parallelWords[i] == "" && i > 0)
				{
					int countOfSegments = ParallelVerses[i - 1].Words.Count;
					if (parallelWords[i - 1].Length > countOfSegments)
					{
						parallelWords[i] = parallelWords[i - 1].Substring(countOfSegments);
					}
				}
				// Every verse is given verses[0], which after ordering is the head.
				ParallelVerses.Add(new ParallelVerse(scrTextName, verses[i], parallelWords[i], verses[0]));
			}

		}

	}
}
