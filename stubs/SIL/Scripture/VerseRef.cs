// Stand-in for SIL.Scripture's VerseRef (part of SIL's libraries): a reference to a verse ("GEN 1:1"), a verse
// bridge or sequence ("GEN 1:1-3", "GEN 1:1,3"), or a verse segment ("GEN 1:1a") in a versification.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SIL.Scripture
{
	public struct VerseRef : IComparable<VerseRef>, IComparable, IEquatable<VerseRef>
	{
		private int _bookNum;
		private int _chapterNum;
		private int _verseNum;
		private string _verse; // the verse text when it is more than the verse number (bridge, sequence, segment)

		public VerseRef(int bbbcccvvv) : this(bbbcccvvv, ScrVers.English)
		{
		}

		public VerseRef(int bbbcccvvv, ScrVers versification) :
			this(bbbcccvvv / 1000000, bbbcccvvv / 1000 % 1000, bbbcccvvv % 1000, versification)
		{
		}

		public VerseRef(int bookNum, int chapterNum, int verseNum) : this(bookNum, chapterNum, verseNum, ScrVers.English)
		{
		}

		public VerseRef(int bookNum, int chapterNum, int verseNum, ScrVers versification)
		{
			_bookNum = bookNum;
			_chapterNum = chapterNum;
			_verseNum = verseNum;
			_verse = null;
			Versification = versification;
		}

		public VerseRef(string book, string chapter, string verse, ScrVers versification) : this(0, 0, 0, versification)
		{
			_bookNum = Canon.BookIdToNumber(book);
			Chapter = chapter;
			Verse = verse;
		}

		/// <summary>Parses a reference such as "GEN 1:1", "GEN 1:1-3" or "GEN 1:1a" (English versification).</summary>
		public VerseRef(string text) : this(text, ScrVers.English)
		{
		}

		/// <summary>Parses a reference such as "GEN 1:1", "GEN 1:1-3" or "GEN 1:1a".</summary>
		public VerseRef(string text, ScrVers versification) : this(0, 0, 0, versification)
		{
			string[] bookAndRest = (text ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string[] chapterAndVerse = bookAndRest.Length == 2 ? bookAndRest[1].Trim().Split(':') : new string[0];
			_bookNum = bookAndRest.Length == 2 ? Canon.BookIdToNumber(bookAndRest[0]) : 0;
			if (_bookNum == 0 || chapterAndVerse.Length != 2)
				throw new ArgumentException("Invalid verse reference: " + text);
			Chapter = chapterAndVerse[0];
			Verse = chapterAndVerse[1];
			if (_chapterNum < 0 || _verseNum < 0)
				throw new ArgumentException("Invalid verse reference: " + text);
		}

		public int BookNum => _bookNum;

		public int ChapterNum
		{
			get { return _chapterNum; }
			set { _chapterNum = value; }
		}

		/// <summary>The (first) verse number; setting it makes the verse just that number.</summary>
		public int VerseNum
		{
			get { return _verseNum; }
			set
			{
				_verseNum = value;
				_verse = null;
			}
		}

		public string Book => Canon.BookNumberToId(_bookNum);

		/// <summary>The chapter number as text; setting text that isn't a number makes ChapterNum -1.</summary>
		public string Chapter
		{
			get { return _chapterNum.ToString(CultureInfo.InvariantCulture); }
			set { _chapterNum = int.TryParse(value?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int n) ? n : -1; }
		}

		/// <summary>The verse as text ("1", "1-3", "1,3", "1a"); VerseNum is its first number, or -1 if it has none.</summary>
		public string Verse
		{
			get { return _verse ?? _verseNum.ToString(CultureInfo.InvariantCulture); }
			set
			{
				string verse = value?.Trim() ?? "";
				_verseNum = LeadingNumber(verse, out _);
				_verse = _verseNum >= 0 && _verseNum.ToString(CultureInfo.InvariantCulture) == verse ? null : verse;
			}
		}

		public ScrVers Versification { get; set; }

		public int BBBCCC => _bookNum * 1000 + _chapterNum;

		public int BBBCCCVVV => GetBBBCCCVVV(_bookNum, _chapterNum, _verseNum);

		public bool IsDefault => _bookNum == 0 && _chapterNum == 0 && _verseNum == 0 && _verse == null && Versification == null;

		public static int GetBBBCCCVVV(int bookNum, int chapterNum, int verseNum)
		{
			return bookNum * 1000000 + chapterNum * 1000 + verseNum;
		}

		public VerseRef Clone() => this;

		/// <summary>Each verse of a bridge or sequence ("1-3" gives 1, 2 and 3); a single verse gives itself.</summary>
		public IEnumerable<VerseRef> AllVerses()
		{
			var verses = new List<VerseRef>();
			if (_verse == null)
			{
				verses.Add(this);
				return verses;
			}
			foreach (string part in _verse.Split(','))
			{
				string[] ends = part.Split('-');
				verses.Add(WithVerse(ends[0]));
				if (ends.Length != 2)
					continue;
				int first = LeadingNumber(ends[0], out _);
				int last = LeadingNumber(ends[1], out _);
				for (int verse = first + 1; verse < last; verse++)
					verses.Add(WithVerse(verse.ToString(CultureInfo.InvariantCulture)));
				if (ends[1] != ends[0] && last >= first)
					verses.Add(WithVerse(ends[1]));
			}
			return verses;
		}

		/// <summary>
		/// True if this reference lies from start to end (an end that is default means start only). With
		/// anyVerseOfBridge, a bridge or sequence is in range when any of its verses is; otherwise its first verse must be.
		/// </summary>
		public bool InRange(VerseRef start, VerseRef end, bool anyVerseOfBridge)
		{
			if (end.IsDefault)
				end = start;
			start = InVersificationOf(start, this);
			end = InVersificationOf(end, this);
			int first = start.BBBCCCVVV;
			int last = 0;
			foreach (VerseRef verse in end.AllVerses())
				last = Math.Max(last, verse.BBBCCCVVV);
			foreach (VerseRef verse in anyVerseOfBridge ? AllVerses() : new[] { this })
			{
				if (verse.BBBCCCVVV >= first && verse.BBBCCCVVV <= last)
					return true;
			}
			return false;
		}

		/// <summary>True if this reference shares a verse with any of the others.</summary>
		public bool OverlapsAny(params VerseRef[] others)
		{
			foreach (VerseRef other in others)
			{
				if (AreOverlappingVersesRanges(this, other))
					return true;
			}
			return false;
		}

		/// <summary>True if the two references share a verse (verse segments "1a" and "1b" don't overlap).</summary>
		public static bool AreOverlappingVersesRanges(VerseRef verseRef1, VerseRef verseRef2)
		{
			if (verseRef1.IsDefault || verseRef2.IsDefault)
				return false;
			verseRef2 = InVersificationOf(verseRef2, verseRef1);
			if (verseRef1.BBBCCC != verseRef2.BBBCCC)
				return false;
			foreach (VerseRef verse1 in verseRef1.AllVerses())
			{
				LeadingNumber(verse1.Verse, out string segment1);
				foreach (VerseRef verse2 in verseRef2.AllVerses())
				{
					LeadingNumber(verse2.Verse, out string segment2);
					if (verse1.VerseNum == verse2.VerseNum &&
						(segment1.Length == 0 || segment2.Length == 0 || segment1 == segment2))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>Changes this reference to the verse it is in another versification (bridges map each end).</summary>
		public void ChangeVersification(ScrVers target)
		{
			if (_verse != null && (_verse.Contains("-") || _verse.Contains(",")))
			{
				ChangeVersificationWithRanges(target);
				return;
			}
			MapFirstVerse(target);
		}

		/// <summary>
		/// Changes this reference, each end of its bridges and sequences, to the verses they are in another
		/// versification. Returns false if they don't all land in one chapter; then only the first verse is mapped.
		/// </summary>
		public bool ChangeVersificationWithRanges(ScrVers target)
		{
			if (_verse == null || Versification == null || target == null || Versification == target)
			{
				MapFirstVerse(target);
				return true;
			}
			var verse = new StringBuilder();
			int bbbccc = -1;
			int firstVerseNum = 0;
			foreach (char c in _verse)
			{
				if (c == '-' || c == ',')
					verse.Append(c);
			}
			string separators = verse.ToString();
			verse.Clear();
			string[] ends = _verse.Split('-', ',');
			for (int i = 0; i < ends.Length; i++)
			{
				int number = LeadingNumber(ends[i], out string segment);
				int mapped = Versification.ChangeVersification(GetBBBCCCVVV(_bookNum, _chapterNum, number), target);
				if (bbbccc != -1 && mapped / 1000 != bbbccc)
				{
					MapFirstVerse(target);
					return false;
				}
				bbbccc = mapped / 1000;
				if (i == 0)
					firstVerseNum = mapped % 1000;
				else
					verse.Append(separators[i - 1]);
				verse.Append(mapped % 1000).Append(segment);
			}
			_bookNum = bbbccc / 1000;
			_chapterNum = bbbccc % 1000;
			_verseNum = firstVerseNum;
			_verse = verse.ToString();
			Versification = target;
			return true;
		}

		/// <summary>Moves to verse 1 of the next chapter (of the next book after the last chapter); false at the end.</summary>
		public bool NextChapter()
		{
			ScrVers versification = Versification ?? ScrVers.English;
			if (_chapterNum < versification.GetLastChapter(_bookNum))
			{
				_chapterNum++;
				VerseNum = 1;
				return true;
			}
			for (int bookNum = _bookNum + 1; bookNum <= Canon.LastBook; bookNum++)
			{
				if (versification.GetLastChapter(bookNum) > 0)
				{
					_bookNum = bookNum;
					_chapterNum = 1;
					VerseNum = 1;
					return true;
				}
			}
			return false;
		}

		/// <summary>Orders by book, chapter, verse number, then verse text (the versification is not compared).</summary>
		public int CompareTo(VerseRef other)
		{
			int result = BBBCCCVVV.CompareTo(other.BBBCCCVVV);
			return result != 0 ? result : string.CompareOrdinal(Verse, other.Verse);
		}

		public int CompareTo(object obj) => CompareTo((VerseRef)obj);

		public bool Equals(VerseRef other)
		{
			return _bookNum == other._bookNum && _chapterNum == other._chapterNum && _verseNum == other._verseNum &&
				_verse == other._verse && Versification == other.Versification;
		}

		public override bool Equals(object obj) => obj is VerseRef other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(BBBCCCVVV, _verse, Versification?.Name);

		public override string ToString() => IsDefault ? "" : Book + " " + Chapter + ":" + Verse;

		/// <summary>The reference as text (as ToString gives it).</summary>
		public string Text => ToString();

		public static bool operator ==(VerseRef a, VerseRef b) => a.Equals(b);

		public static bool operator !=(VerseRef a, VerseRef b) => !a.Equals(b);

		public static bool operator <(VerseRef a, VerseRef b) => a.CompareTo(b) < 0;

		public static bool operator >(VerseRef a, VerseRef b) => a.CompareTo(b) > 0;

		public static bool operator <=(VerseRef a, VerseRef b) => a.CompareTo(b) <= 0;

		public static bool operator >=(VerseRef a, VerseRef b) => a.CompareTo(b) >= 0;

		private VerseRef WithVerse(string verse)
		{
			VerseRef result = this;
			result.Verse = verse;
			return result;
		}

		private void MapFirstVerse(ScrVers target)
		{
			if (Versification != null && target != null && Versification != target && !IsDefault)
			{
				LeadingNumber(Verse, out string segment);
				int mapped = Versification.ChangeVersification(BBBCCCVVV, target);
				_bookNum = mapped / 1000000;
				_chapterNum = mapped / 1000 % 1000;
				_verseNum = mapped % 1000;
				_verse = segment.Length == 0 ? null : _verseNum + segment;
			}
			Versification = target;
		}

		/// <summary>The reference in the versification of another reference (unchanged if either has none).</summary>
		private static VerseRef InVersificationOf(VerseRef verseRef, VerseRef other)
		{
			if (verseRef.Versification != null && other.Versification != null && verseRef.Versification != other.Versification)
				verseRef.ChangeVersificationWithRanges(other.Versification);
			return verseRef;
		}

		/// <summary>The number at the start of a verse text (-1 if none), and the segment text that follows it.</summary>
		private static int LeadingNumber(string verse, out string segment)
		{
			int length = 0;
			while (length < verse.Length && verse[length] >= '0' && verse[length] <= '9')
				length++;
			segment = verse.Substring(length);
			return length == 0 ? -1 : int.Parse(verse.Substring(0, length), CultureInfo.InvariantCulture);
		}
	}
}
