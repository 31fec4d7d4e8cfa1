using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.ProjectSettingsAccess;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Checks.References
{
	/// <summary>An error in a reference text: the text it is about, where that starts in the reference text, the message and its id.</summary>
	public class ReferenceError
	{
		public ReferenceError(string errorText, int offset, string errorMessage, Enum<MessageId> messageId)
		{
			ErrorText = errorText;
			Offset = offset;
			ErrorMessage = errorMessage;
			MessageID = messageId;
		}

		public string ErrorText { get; }
		public int Offset { get; }
		public string ErrorMessage { get; }
		public Enum<MessageId> MessageID { get; }
	}

	/// <summary>
	/// What a list of references may hold: a chapter without verses, verse ranges, verse sequences; whether each reference needs its
	/// book; the separators (null for the project's).
	/// </summary>
	public class CrossRefScannerSettings
	{
		public CrossRefScannerSettings(bool allowChapterOnly, bool allowRanges, bool allowSequences, bool requireBook, string chapterVerseSeparator,
			string rangeIndicator, string sequenceIndicator)
		{
			AllowChapterOnly = allowChapterOnly;
			AllowRanges = allowRanges;
			AllowSequences = allowSequences;
			RequireBook = requireBook;
			ChapterVerseSeparator = chapterVerseSeparator;
			RangeIndicator = rangeIndicator;
			SequenceIndicator = sequenceIndicator;
		}

		public static CrossRefScannerSettings Default => new CrossRefScannerSettings(true, true, true, false, null, null, null);

		public bool AllowChapterOnly { get; }
		public bool AllowRanges { get; }
		public bool AllowSequences { get; }
		public bool RequireBook { get; }
		public string ChapterVerseSeparator { get; }
		public string RangeIndicator { get; }
		public string SequenceIndicator { get; }
	}

	/// <summary>
	/// Reads and checks the references of a project's text: a list separated by the ReferenceSeparator setting (";"), each an
	/// optional book name (see <see cref="BookNames"/>), a chapter and, after the ChapterVerseSeparator (":"), verses, ranges
	/// (RangeIndicator "-") and sequences (SequenceIndicator ","). A reference without a book is in the book before it, the first
	/// in the book of the verse it stands in (<see cref="CurrentRef"/>). Each must be in its book's versification.
	/// </summary>
	public class CrossReferenceScanner
	{
		/// <summary>
		/// The chapter and verse at the start of the text, split by ':', '.' or ',': "3:16" and
		/// "3.16" both give 3 and 16.
		/// </summary>
		static readonly Regex _origin = new Regex(@"^\s*(\d+)\s*[:.,]\s*(\d+)");
		protected readonly ScrText scrText;
		/// <summary>
		/// The book in force for a reference without a book name. A book name sets it for the later
		/// parts of the list, and StartNewReference resets it.
		/// </summary>
		int book;

		public CrossReferenceScanner(ScrText scrText)
		{
			this.scrText = scrText;
		}

		/// <summary>The verse that the reference text stands in.</summary>
		public VerseRef CurrentRef { get; set; }

		public void StartNewReference() => book = CurrentRef.BookNum;

		/// <summary>Checks the origin of a note (\xo, \fr): the chapter and verse of the verse it stands in.</summary>
		public ReferenceError ValidateXoMarkerText(string text, int offset)
		{
			Match origin = _origin.Match(text);
			// Valid when the chapter matches and the verse is any verse of CurrentRef: within
			// 3:16-17, "3:17" is accepted. The offset given is that of the text after leading
			// spaces.
			return origin.Success && int.Parse(origin.Groups[1].Value) == CurrentRef.ChapterNum &&
				CurrentRef.AllVerses().Any(v => v.VerseNum == int.Parse(origin.Groups[2].Value)) ? null :
				new ReferenceError(text.Trim(), offset + text.Length - text.TrimStart().Length,
					string.Format(Localizer.Str("The origin reference is not that of its verse ({0}): {1}"), CurrentRef, "||" + text.Trim() + "||"),
					MessageId.Ref_OriginMismatch);
		}

		/// <summary>Checks the references of a standalone \xt (in the text, not in a note).</summary>
		public ReferenceError ParseXtMarkerText(string text, bool inFootnote, int offset, string marker, bool inSidebar, bool allowParentheses,
			bool reportErrors, CrossRefScannerSettings settings) => Parse(text, offset, settings);

		/// <summary>Checks the references of a note's \xt, or with marker "xo" its origin.</summary>
		public ReferenceError ValidateRef(string text, string marker, bool inSidebar) =>
			marker == "xo" ? ValidateXoMarkerText(text, 0) : Parse(text, 0, CrossRefScannerSettings.Default);

		protected ReferenceError Parse(string text, int offset, CrossRefScannerSettings settings)
		{
			// The scanner settings come first, then the project's setting, then the default. The
			// value is escaped so it matches literally in the pattern.
			string Separator(string value, Setting setting, string defaultValue) => Regex.Escape(value ?? scrText.Settings.GetSetting(setting) ?? defaultValue);
			string verse = @"\d+[a-z]?", range = Separator(settings.RangeIndicator, Setting.RangeIndicator, "-"),
				sequence = Separator(settings.SequenceIndicator, Setting.SequenceIndicator, ",");
			// The book is an optional digit, then a non-digit that is not a space, then non-digits
			// up to a space. "1 Kings 3:4-6,8." gives book "1 Kings", chapter 3 and verses
			// "4-6,8", and a trailing point is allowed.
			var reference = new Regex($@"^\s*(?:(?<book>(?:\d\s*)?[^\d\s]\D*?)\s+)?(?<chapter>\d+)(?:{Separator(settings.ChapterVerseSeparator,
				Setting.ChapterVerseSeparator, ":")}(?<verses>{verse}(?:\s*(?<range>{range})?(?<sequence>{sequence})?\s*{verse})*))?\s*\.?\s*$");
			int start = 0;
			foreach (string part in text.Split(scrText.Settings.GetSetting(Setting.ReferenceSeparator) ?? ";"))
			{
				Match match = reference.Match(part);
				string trimmed = part.Trim();
				// The offset of the trimmed part: in "Gen 1:1; 2:3" the second part " 2:3" begins
				// after start 8 and one space, so at is offset + 9.
				int at = offset + start + part.Length - part.TrimStart().Length;
				start += part.Length + 1;
				// Empty parts, such as one after a trailing ";", are skipped.
				if (trimmed.Length == 0)
					continue;
				// The first part that fails returns its error, and the parts after it are not
				// checked.
				if (!match.Success || !settings.AllowChapterOnly && !match.Groups["verses"].Success || settings.RequireBook && !match.Groups["book"].Success ||
					!settings.AllowRanges && match.Groups["range"].Success || !settings.AllowSequences && match.Groups["sequence"].Success)
					return new ReferenceError(trimmed, at, string.Format(Localizer.Str("Invalid reference: {0}"), "||" + trimmed + "||"), MessageId.Ref_Invalid);
				if (match.Groups["book"].Success)
				{
					// 0 means the name is not one of the project's book names.
					book = scrText.BookNames.BookNumber(match.Groups["book"].Value);
					if (book == 0)
					{
						return new ReferenceError(match.Groups["book"].Value, at, string.Format(Localizer.Str("Unknown book: {0}"), "||" + match.Groups["book"].Value + "||"),
							MessageId.Ref_UnknownBook);
					}
				}
				ScrVers versification = scrText.Settings.Versification;
				// Every book is checked against the project's versification.
				int chapter = int.Parse(match.Groups["chapter"].Value);
				var verses = Regex.Matches(match.Groups["verses"].Value, @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToList();
				// A range must rise strictly: "4-4", "6-4" and "5a-5b" are out of range, because
				// the letters are ignored and 5 is not below 5.
				if (chapter < 1 || chapter > versification.GetLastChapter(book) || verses.Any(v => v < 1 || v > versification.GetLastVerse(book, chapter)) ||
					Regex.Matches(match.Groups["verses"].Value, $@"(\d+)[a-z]?\s*{range}\s*(\d+)").Cast<Match>().Any(m => int.Parse(m.Groups[1].Value) >= int.Parse(m.Groups[2].Value)))
					return new ReferenceError(trimmed, at, string.Format(Localizer.Str("Reference out of range: {0}"), "||" + trimmed + "||"), MessageId.Ref_OutOfRange);
			}
			return null;
		}
	}

	/// <summary>Reads and checks the parallel passage references of section heads (\r): references in parentheses.</summary>
	public class ParallelPassageReferenceScanner : CrossReferenceScanner
	{
		public ParallelPassageReferenceScanner(ScrText scrText)
			: base(scrText)
		{
		}

		public ReferenceError ValidateRef(string text, string marker)
		{
			int open = text.IndexOf('(');
			int close = text.LastIndexOf(')');
			// Only the text between the first "(" and the last ")" is parsed, at offset open + 1:
			// "(Mark 1:2-4)" parses "Mark 1:2-4" at 1. Text without a parenthesis pair is parsed
			// whole.
			return open < 0 || close < open ? Parse(text, 0, CrossRefScannerSettings.Default) : Parse(text.Substring(open + 1, close - open - 1), open + 1, CrossRefScannerSettings.Default);
		}
	}

	/// <summary>Finds the references in the text runs of a book's USFM tokens (see <see cref="ParatextTextToken"/>), with where each starts in its verse's USFM.</summary>
	public static class CrossReferencesManager
	{
		/// <summary>The text runs of a book's tokens, each after the scanner's CurrentRef is set to its verse.</summary>
		static IEnumerable<ParatextTextToken> Walk(ScrText scrText, int bookNum, CrossReferenceScanner scanner, List<UsfmToken> tokens)
		{
			foreach (ParatextTextToken token in ParatextTextToken.Make(scrText, new VerseRef(bookNum, 1, 0, scrText.Settings.Versification), tokens))
			{
				// CurrentRef is set as each token is pulled, so the scanner holds the token's
				// verse while the caller handles it.
				scanner.CurrentRef = token.VerseRef;
				yield return token;
			}
		}

		/// <summary>
		/// Reports the references of a book's notes (origins \fr and \xo, targets \xt) and its standalone \xt: offset in the verse,
		/// text, marker, whether a standalone \xt, whether a footnote's origin, whether in a sidebar (PTLite's stylesheet has none).
		/// </summary>
		public static void ParseProjectXRefs(ScrText scrText, int bookNum, CrossReferenceScanner crs, List<UsfmToken> tokens, bool addOffsetForMoveToMethod,
			Action<int, string, string, bool, bool, bool> reportReference)
		{
			foreach (ParatextTextToken token in Walk(scrText, bookNum, crs, tokens))
			{
				string character = token.CharMarker;
				// \xt is reported anywhere, while \xo and \fr are reported only inside a note; an
				// \xt outside a note is flagged as standalone.
				if (character == "xt" || token.NoteMarker != null && (character == "xo" || character == "fr"))
					reportReference(token.VerseOffset, token.Text, character, character == "xt" && token.NoteMarker == null, character == "fr", false);
			}
		}

		/// <summary>
		/// Reports the text of a book's parallel passage references (\r): offset in the verse, text, marker. References grafted
		/// from a parallel passages list are reported by <paramref name="reportGraftedReference"/>; the text holds none.
		/// </summary>
		public static void ParseProjectParallelRefs(ScrText scrText, int bookNum, ParallelPassageReferenceScanner pprs, List<UsfmToken> tokens,
			bool addOffsetForMoveToMethod, Action<int, string, string> reportReference, Action<VerseRef, int, string, string, Enum<MessageId>> reportGraftedReference,
			bool combineAdjacentReferences)
		{
			// Only \r paragraph text outside notes is reported.
			foreach (ParatextTextToken token in Walk(scrText, bookNum, pprs, tokens).Where(t => t.ParaMarker == "r" && t.NoteMarker == null))
				reportReference(token.VerseOffset, token.Text, token.ParaMarker);
		}
	}
}
