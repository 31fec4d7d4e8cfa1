using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>A verse's reference and its USFM.</summary>
	public class VerseUsfm
	{
		public VerseUsfm(VerseRef verseRef, string usfm)
		{
			VerseRef = verseRef;
			Usfm = usfm;
		}

		public VerseRef VerseRef { get; }

		public string Usfm { get; }
	}

	/// <summary>A verse's reference and its USFM tokens (its USFM is the tokens written back).</summary>
	public class VerseTokens : VerseUsfm
	{
		/// <summary>
		/// Usfm is written from the tokens once, here; a later change to Tokens leaves it as it
		/// was.
		/// </summary>
		public VerseTokens(VerseRef verseRef, List<UsfmToken> tokens)
			: base(verseRef, UsfmToken.ToUsfm(tokens))
		{
			Tokens = tokens;
		}

		public List<UsfmToken> Tokens { get; }
	}

	/// <summary>
	/// Cuts a project's text into verses: each verse from its \v marker up to the next \v or \c; what comes before a chapter's first
	/// verse is the chapter's verse 0 (for chapter 1 from the book's start). The flags that ask for a chapter's text mapped into the
	/// project's versification change nothing here (see <see cref="ScrText.GetText(VerseRef, bool, bool)"/>).
	/// </summary>
	public class ScrParser
	{
		private readonly ScrText _scrText;

		public ScrParser(ScrText scrText)
		{
			_scrText = scrText;
		}

		/// <summary>The parser keeps nothing between calls, so there is nothing to clear.</summary>
		public void ClearCaches()
		{
		}

		public string GetBookUsfm(int bookNum) => _scrText.GetText(bookNum);

		/// <summary>The text runs of tokens of the reference's book or chapter (see <see cref="ParatextTextToken.Make"/>).</summary>
		public List<ParatextTextToken> GetTextTokens(VerseRef vref, List<UsfmToken> tokens) => ParatextTextToken.Make(_scrText, vref, tokens);

		/// <summary>The text runs of a book (chapter 0) or of one of its chapters: its notes', headings' and other text's runs when asked for.</summary>
		public List<ParatextTextToken> GetTextTokens(int bookNum, int chapterNum, bool includeNotes, bool includeHeadings, bool includeOther)
		{
			var vref = new VerseRef(bookNum, chapterNum, 0, _scrText.Settings.Versification);
			// && binds tighter than ||, so without includeHeadings both titles and section heads
			// go, and with it neither test applies. Chapter 0 asks for the whole book.
			return GetTextTokens(vref, chapterNum == 0 ? GetUsfmTokens(bookNum) : GetUsfmTokens(vref, true, false)).Where(t =>
				(includeNotes || t.TextType != TextType.NoteText) && (includeOther || t.TextType != TextType.Other) &&
				(includeHeadings || t.TextType != TextType.Title && t.TextType != TextType.Section)).ToList();
		}

		/// <summary>The tokens of a book.</summary>
		public List<UsfmToken> GetUsfmTokens(int bookNum) => UsfmToken.Tokenize(_scrText, bookNum, _scrText.GetText(bookNum));

		/// <summary>The tokens of the reference's chapter (singleChapter) or book.</summary>
		public List<UsfmToken> GetUsfmTokens(VerseRef vref, bool singleChapter, bool doMapIn) =>
			UsfmToken.Tokenize(_scrText, vref.BookNum, _scrText.GetText(vref, singleChapter, doMapIn));

		/// <summary>The text of the reference's verse (see ScrText.GetVerseText) without its markers and notes.</summary>
		public string GetVerseText(VerseRef vref) => Linguistics.VerseParser.Markup.Replace(_scrText.GetVerseText(vref), "").Trim();

		/// <summary>The verse's text as GetVerseText gives it, or "" when the book's chapters can't be told apart (a chapter number doesn't go up).</summary>
		public string GetVerseTextSafe(VerseRef vref)
		{
			try
			{
				return GetVerseText(vref);
			}
			catch (ChapterizationException)
			{
				// Only the chapter-order error becomes ""; any other error reaches the caller.
				return "";
			}
		}

		/// <summary>The verses of a book's or chapter's tokens, in order.</summary>
		private IEnumerable<VerseTokens> Verses(List<UsfmToken> tokens, int bookNum)
		{
			// Starting at 1:0 puts what comes before the first \c (the \id line, headings) into
			// verse 1:0.
			var verseRef = new VerseRef(bookNum, 1, 0, _scrText.Settings.Versification);
			var verse = new List<UsfmToken>();
			foreach (UsfmToken token in tokens)
			{
				VerseRef next = verseRef;
				if (token.Type == UsfmTokenType.Chapter)
				{
					// A chapter's tokens up to its first \v become its verse 0.
					next.Chapter = token.Data;
					next.VerseNum = 0;
				}
				else if (token.Type == UsfmTokenType.Verse)
					next.Verse = token.Data;
				// A cut comes before every \v, even one repeating the current number, and before
				// any token that moves the reference. The first \c 1 leaves the reference at 1:0,
				// so the book's start and chapter 1's opening stay one piece. The count test keeps
				// an empty piece from being given.
				if ((token.Type == UsfmTokenType.Verse || !next.Equals(verseRef)) && verse.Count > 0)
				{
					// A fresh list follows, so a list once given is never added to.
					yield return new VerseTokens(verseRef, verse);
					verse = new List<UsfmToken>();
				}
				// The reference moves before the token is added, so each \v or \c token opens the
				// piece it names.
				verseRef = next;
				verse.Add(token);
			}
			if (verse.Count > 0)
				yield return new VerseTokens(verseRef, verse);
		}

		/// <summary>The verses of the tokens that share a verse with the range from start to end.</summary>
		public IEnumerable<VerseTokens> GetVerseTokensList(List<UsfmToken> tokens, VerseRef start, VerseRef end, bool exactMatch) =>
			Verses(tokens, start.BookNum).Where(verse => verse.VerseRef.InRange(start, end, true)).ToList();

		/// <summary>The verse of the tokens that shares a verse with the reference, or null.</summary>
		public VerseTokens GetVerseTokens(List<UsfmToken> tokens, VerseRef vref, bool exactMatch) =>
			Verses(tokens, vref.BookNum).FirstOrDefault(verse => verse.VerseRef.BBBCCC == vref.BBBCCC && VerseRef.AreOverlappingVersesRanges(verse.VerseRef, vref));

		/// <summary>The verse of the project's text that shares a verse with the reference, or null.</summary>
		public VerseTokens GetVerseTokens(VerseRef vref, bool singleChapter, bool doMapIn) => GetVerseTokens(GetUsfmTokens(vref, singleChapter, doMapIn), vref, true);

		/// <summary>The verses of the reference's chapter (singleChapter) or book.</summary>
		public IEnumerable<VerseUsfm> VerseUsfm(VerseRef vref, bool singleChapter, bool doMapIn) =>
			Verses(GetUsfmTokens(vref, singleChapter, doMapIn), vref.BookNum);

		/// <summary>The verses of the reference's book after it, in order.</summary>
		public IEnumerable<VerseUsfm> VerseUsfmAfter(VerseRef vref) =>
			Verses(GetUsfmTokens(vref.BookNum), vref.BookNum).Where(verse => verse.VerseRef.BBBCCCVVV > vref.BBBCCCVVV);

		/// <summary>The verses of the reference's book before it, the nearest first.</summary>
		public IEnumerable<VerseUsfm> VerseUsfmBefore(VerseRef vref) =>
			Verses(GetUsfmTokens(vref.BookNum), vref.BookNum).Where(verse => verse.VerseRef.BBBCCCVVV < vref.BBBCCCVVV).Reverse();
	}
}
