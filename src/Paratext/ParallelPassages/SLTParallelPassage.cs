/*
 * Holds one parallel passage: a head reference and a sorted list of verses, each with its own
 * parallel text. It is built either by parsing one line of text against a current verse, or from a
 * head and a prepared list. Verses and ParallelWords stay aligned by index, and equality, hashing
 * and ordering all use FullHeadReference and the verse list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.ParallelPassages;
using SIL.Scripture;
using ParallelPassageVerseRef = SIL.Scripture.VerseRef;
using ParallelPassageSetXml = global::Paratext.ParallelPassages.ParallelPassageSet;
using ParallelPassageReferenceXml = global::Paratext.ParallelPassages.ParallelPassageReference;

namespace Paratext.ParallelPassages
{
	#region class SLTParallelPassage
	/// ------------------------------------------------------------------------------------
	/// <summary>
	/// Class that represents a passage of scripture that has a parallel in the SLTs.
	/// </summary>
	/// ------------------------------------------------------------------------------------
	public sealed class SLTParallelPassage : IComparable<SLTParallelPassage>
	{
		/// ------------------------------------------------------------------------------------
		public SLTParallelPassage(string line, ParallelPassageVerseRef current)
		{
			Reference = current.Clone();
			// Characters 1 to 3 of the line hold the head's verse number; the book and chapter
			// come from current.
			Reference.VerseNum = int.Parse(line.Substring(1, 3));
			line = line.Substring(4).Trim();
			var extraVersesAndParallels = line.Split('|');
			var verseToParallels = new List<VersesWithParallels>();
			foreach (string extra in extraVersesAndParallels)
			{
				// Each part split on "}:" must give exactly two pieces, references and parallel
				// text, or it is skipped.
				var verses = extra.Split(new string[] { "}:" }, StringSplitOptions.RemoveEmptyEntries);
				if (verses.Length == 2)
				{
					// Example: "{mat 1.2 1:3}: abc" gives tokens MAT, 1:2 and 1:3, so MAT 1:2 gets
					// "abc" and MAT 1:3 gets an empty parallel.
					var br = verses[0].Trim(new[] { '{', '}', ' ' }).ToUpperInvariant().Replace(".", ":").Split(' ');
					verseToParallels.Add(new VersesWithParallels(new ParallelPassageVerseRef(br[0] + " " + br[1], ScrVers.Original), verses[1].Trim()));
					for (int i = 2; i < br.Length; i++)
						verseToParallels.Add(new VersesWithParallels(new ParallelPassageVerseRef(br[0] + " " + br[i], ScrVers.Original), ""));
				}
			}
			// Sorting the pairs before splitting them keeps each verse at the same index as its
			// parallel text.
			verseToParallels.Sort();
			Verses = verseToParallels.Select(vwp => vwp.VerseRef).ToList();
			ParallelWords = verseToParallels.Select(vwp => vwp.Parallels).ToList();
			// The first verse whose range contains the head becomes FullHeadReference; if none
			// does, First throws.
			FullHeadReference = Verses.First(v => v.AllVerses().Contains(Reference));
		}

		/// ------------------------------------------------------------------------------------
		public SLTParallelPassage(ParallelPassageVerseRef reference, List<VersesWithParallels> parallels)
		{
			Reference = reference.Clone();
			// Sorts the caller's list in place.
			parallels.Sort();
			Verses = parallels.Select(vwp => vwp.VerseRef).ToList();
			ParallelWords = parallels.Select(vwp => vwp.Parallels).ToList();
			FullHeadReference = reference;
		}

		/// ------------------------------------------------------------------------------------
		public int CompareTo(SLTParallelPassage other)
		{
			// Orders by head, then by first verse, then by verse count.
			int i = FullHeadReference.CompareTo(other.FullHeadReference);
			if (i != 0)
				return i;
			i = Verses[0].CompareTo(other.Verses[0]);
			if (i != 0)
				return i;
			return Verses.Count.CompareTo(other.Verses.Count);
		}

		/// ------------------------------------------------------------------------------------
		public override int GetHashCode()
		{
			// XOR of the packed verse numbers; equal passages have the same head and verses, so
			// they hash alike.
			int val = FullHeadReference.BBBCCCVVV;
			foreach (var verse in Verses)
				val ^= verse.BBBCCCVVV;
			return val;
		}

		/// ------------------------------------------------------------------------------------
		public override bool Equals(object obj)
		{
			var other = obj as SLTParallelPassage;
			if (other == null)
				return false;
			// Reference and ParallelWords are not part of equality.
			return FullHeadReference.Equals(other.FullHeadReference) && Verses.SequenceEqual(other.Verses);
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			return $"{FullHeadReference}: {String.Join(", ", Verses)}";
		}

		/// ------------------------------------------------------------------------------------
		public sealed class VersesWithParallels : IComparable<VersesWithParallels>
		{
			public readonly ParallelPassageVerseRef VerseRef;

			public readonly string Parallels;

			/// --------------------------------------------------------------------------------
			public VersesWithParallels(ParallelPassageVerseRef verseRef, string parallels)
			{
				VerseRef = verseRef;
				Parallels = parallels;
			}

			/// --------------------------------------------------------------------------------
			public int CompareTo(VersesWithParallels other)
			{
				// Ordered by verse reference only; the parallel text plays no part.
				return VerseRef.CompareTo(other.VerseRef);
			}

			/// ----------------------------------------------------------------------------
			public override string ToString()
			{
				return VerseRef + ": " + Parallels;
			}
		}

		#region Public Member Variables
		public readonly ParallelPassageVerseRef Reference;

		public readonly ParallelPassageVerseRef FullHeadReference;

		public readonly List<ParallelPassageVerseRef> Verses;

		/// <summary>
		/// One entry per verse in Verses, at the same index; empty when the verse has no parallel
		/// text.
		/// </summary>
		public readonly List<string> ParallelWords;
		#endregion
	}
	#endregion
}
