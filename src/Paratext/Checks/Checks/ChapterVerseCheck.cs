/*
 * Walks a book's USFM tokens once against the project's versification, tracking the current
 * chapter, the highest accepted verse and the set of verses seen. A chapter marker first closes
 * the previous chapter, reporting its missing verses, then validates the new number and reports
 * any skipped chapters. Verse markers are parsed with the regex and checked for range and order.
 * After the last token, the final chapter's missing verses and any chapters after it are reported.
 * Initialize must run before Run, which reads the stored versification.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using PtxUtils;
using SIL.Extensions;
using SIL.Scripture;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks a book's chapter and verse numbers against its versification: each chapter and verse there once and in order, none
	/// past the end of its book or chapter, each verse number a number (a bridge "3-4", a segment "5a").
	/// </summary>
	public class ChapterVerseCheck : ScriptureCheckBase
	{
		/// <summary>
		/// Matches "3", "5a", "3-4" or "3a-4b" (lower-case letters only); group 1 is the first
		/// number and group 2 the optional last.
		/// </summary>
		static readonly Regex _verseNumber = new Regex(@"^(\d+)[a-z]?(?:-(\d+)[a-z]?)?$");
		ScrVers versification;

		public override Enum<CheckType> Type => CheckType.ChapterVerse;

		public override CheckDataFormat NeededFormat => CheckDataFormat.ChapterVerse;

		public override string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str("Chapter/Verse Numbers");

		public override void Initialize(ChecksDataSource source)
		{
			versification = source.ScrText.Settings.Versification;
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			// Chapter 0 means no valid chapter yet, so verse markers before the first good chapter
			// are ignored.
			int chapter = 0, lastVerse = 0;
			var verses = new HashSet<int>();
			void Error(int c, int v, string text, string message, Enum<MessageId> id) =>
				recordError.RecordError(new VerseRef(bookNum, c, v, versification), text, 0, message, Type, id);
			// Reports one error at verse 0 listing the numbers as ranges, or nothing when there
			// are none.
			void Missing(int c, IEnumerable<int> numbers, string message, Enum<MessageId> id)
			{
				var list = numbers.ToList();
				if (list.Count > 0)
					Error(c, 0, "", string.Format(message, list.CreateRangeString(n => n.ToString())), id);
			}
			void EndChapter()
			{
				if (chapter > 0)
					Missing(chapter, Enumerable.Range(1, versification.GetLastVerse(bookNum, chapter)).Where(v => !verses.Contains(v)),
						Localizer.Str("Missing verses: {0}"), MessageId.CV_MissingVerse);
			}

			foreach (UsfmToken token in source.UsfmTokens)
			{
				if (token.Type == UsfmTokenType.Chapter)
				{
					EndChapter();
					// A number that does not parse stays 0 and so fails the check below.
					int.TryParse(token.Data, out int number);
					// Here the chapter is unchanged, so the following verses are still checked
					// against the previous good chapter.
					if (number < 1 || number > versification.GetLastChapter(bookNum) || number <= chapter)
					{
						Error(chapter, lastVerse, "\\c " + token.Data, string.Format(Localizer.Str("Invalid or out of order chapter number: {0}"), token.Data),
							MessageId.CV_InvalidChapter);
						continue;
					}
					// Example: chapter 2 followed by \c 5 reports chapters 3–4; from chapter 0 to
					// \c 1 the range is empty.
					Missing(chapter, Enumerable.Range(chapter + 1, number - chapter - 1), Localizer.Str("Missing chapters: {0}"), MessageId.CV_MissingChapter);
					chapter = number;
					lastVerse = 0;
					verses.Clear();
				}
				else if (token.Type == UsfmTokenType.Verse && chapter > 0)
				{
					Match match = _verseNumber.Match(token.Data ?? "");
					// A verse that does not match becomes 0 and is reported as invalid.
					int first = match.Success ? int.Parse(match.Groups[1].Value) : 0;
					int last = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : first;
					// "4-3" fails because last < first, and so does a verse past the
					// versification's last verse of the chapter.
					if (first < 1 || last < first || last > versification.GetLastVerse(bookNum, chapter))
						Error(chapter, lastVerse, "\\v " + token.Data, string.Format(Localizer.Str("Invalid verse number: {0}"), token.Data), MessageId.CV_InvalidVerse);
					else if (first <= lastVerse)
						Error(chapter, first, "\\v " + token.Data, string.Format(Localizer.Str("Verse out of order or repeated: {0}"), token.Data), MessageId.CV_VerseOutOfOrder);
					else
					{
						// A bridge "3-5" marks verses 3, 4 and 5 as present.
						verses.UnionWith(Enumerable.Range(first, last - first + 1));
						lastVerse = last;
					}
				}
			}
			// Closes the last chapter; if no valid chapter was seen, chapter is 0, EndChapter does
			// nothing and every chapter is reported missing.
			EndChapter();
			Missing(chapter, Enumerable.Range(chapter + 1, versification.GetLastChapter(bookNum) - chapter), Localizer.Str("Missing chapters: {0}"),
				MessageId.CV_MissingChapter);
		}
	}
}
