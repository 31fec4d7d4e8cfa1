/*
 * Loads the shared list of parallel passages from an XML file under the program's base folder and
 * classifies passages by testament or by book. GetAllPassages reads the file once, turns every
 * verse of every set into the head of its own passage, drops duplicates by a text key and caches
 * the sorted result for later calls. CreateKey also backs IsSamePassage, and AcceptPassage answers
 * the category checks used when listing passages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Paratext.Data;
using Paratext.Data.ParallelPassages;
using PtxUtils;
using SIL.Scripture;
using ParallelPassageVerseRef = SIL.Scripture.VerseRef;
using ParallelPassageSetXml = global::Paratext.ParallelPassages.ParallelPassageSet;
using ParallelPassageReferenceXml = global::Paratext.ParallelPassages.ParallelPassageReference;

namespace Paratext.ParallelPassages
{
	public static class ParallelPassageAccessor
	{
		private const string fileName = "ParallelPassages.xml";
		private const string folder = "ParallelPassages";
		/// <summary>
		/// Filled by the first GetAllPassages call and returned as the same list instance
		/// afterwards.
		/// </summary>
		private static List<SLTParallelPassage> cachedPassages;

		#region Public static methods
		/// ------------------------------------------------------------------------------------
		public static List<SLTParallelPassage> GetAllPassages()
		{
			if (cachedPassages != null)
				return cachedPassages;
			// The file path is fixed as the ParallelPassages folder under ParatextInfo.BaseFolder
			// plus the file name.
			var parallelPassages = Memento.GetXml<ParallelPassagesList>(Path.Combine(ParatextInfo.BaseFolder, folder,
				fileName));
			var dict = new Dictionary<string, SLTParallelPassage>();
			foreach (ParallelPassageSetXml parallel in parallelPassages.SerializablePassages)
			{
				// Each verse in a set becomes the head of its own passage, so a set of three
				// verses yields three passages sharing the same verse list.
				for (int i = 0; i < parallel.VerseParallel.Count; i++)
				{
					ParallelPassageVerseRef headVerse = new ParallelPassageVerseRef(parallel.VerseParallel[i].VerseStr, ScrVers.Original);
					var verses = parallel.VerseParallel.Select(vp => new ParallelPassageVerseRef(vp.VerseStr, ScrVers.Original)).ToList();
					// Passages with the same head and verse sequence get the same key, so a later
					// one replaces an earlier one in the dictionary.
					var key = CreateKey(headVerse, verses);
					var list = parallel.VerseParallel.Select(
						vp => new SLTParallelPassage.VersesWithParallels(new ParallelPassageVerseRef(vp.VerseStr, ScrVers.Original), vp.HebParallel ?? vp.GrkParallel)).ToList();
					dict[key] = new SLTParallelPassage(headVerse, list);
				}
			}
			// Ordered by head reference, then by the first verse that is not the head, so the
			// passages of one head are listed by their first partner verse.
			cachedPassages = dict.Select(pm => pm.Value).OrderBy(passage => passage.Reference).ThenBy(passage => passage.Verses.First(verse => !verse.Equals(passage.FullHeadReference))).ToList();
			return cachedPassages;
		}

		#region Methods for determining if two passages are the same
		/// ------------------------------------------------------------------------------------
		private static string CreateKey(ParallelPassageVerseRef headVerse, List<ParallelPassageVerseRef> verses)
		{
			// The key is the head followed by each verse, all joined by ";"; for head A and verses
			// [A, B] it is "A;A;B".
			var key = new StringBuilder();
			key.Append(headVerse);
			foreach (var verse in verses)
				key.Append(";").Append(verse);
			return key.ToString();
		}

		/// ------------------------------------------------------------------------------------
		public static bool IsSamePassage(SLTParallelPassage p1, SLTParallelPassage p2)
		{
			if (p1 == null || p2 == null)
				return false;
			// Compares the keys built from Reference, not FullHeadReference, together with the
			// verse list in its stored order.
			return CreateKey(p1.Reference, p1.Verses) == CreateKey(p2.Reference, p2.Verses);
		}

		#endregion

		/// ------------------------------------------------------------------------------------
		public static bool AcceptPassage(SLTParallelPassage passage, ParallelPassageFilter filter)
		{
			// Unknown or unlisted filter values accept every passage.
			switch (filter)
			{
				case ParallelPassageFilter.NTtoNT:
					return passage.Verses.All(verse => Canon.IsBookNT(verse.BookNum));
				case ParallelPassageFilter.OTtoOT:
					return passage.Verses.All(verse => Canon.IsBookOT(verse.BookNum));
				case ParallelPassageFilter.NTtoOT:
					return IsOT_NT(passage);
				case ParallelPassageFilter.Gospels:
					// True only when every verse lies in book 40, 41 or 42.
					return passage.Verses.All(verse => AllReferencesInSynopticGospels(passage));
				default:
					return true;
			}
		}

		/// ------------------------------------------------------------------------------------
		private static bool IsOT_NT(SLTParallelPassage passage)
		{
			// Returns true only when the passage has at least one Old Testament verse and at least
			// one New Testament verse.
			bool oldTest = false;
			bool newTest = false;
			foreach (var verse in passage.Verses)
			{
				if (Canon.IsBookOT(verse.BookNum))
					oldTest = true;
				if (Canon.IsBookNT(verse.BookNum))
					newTest = true;
			}
			return oldTest && newTest;
		}

		/// ------------------------------------------------------------------------------------
		private static bool AllReferencesInSynopticGospels(SLTParallelPassage passage)
		{
			return passage.Verses.All(
				verse => verse.BookNum == 40
						|| verse.BookNum == 41
						|| verse.BookNum == 42);
		}
		#endregion
	}
}
