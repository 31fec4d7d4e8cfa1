/*
 * Pulls verse text out of chapter text in which each verse starts with a "\v N" marker, and loads
 * chapters from a project's LTG book files. GetVerse expands a reference list such as "3,5-7" into
 * single verses, fetches each through GetSingleVerse, strips their markers and turns line breaks
 * into spaces.
 */
using System.Linq;
using System.Text;
using Paratext.Data;
using Paratext.Data.ProjectSettingsAccess;
using PtxUtils;

namespace Paratext.SourceLanguageTools
{
	public class SLT
	{
		public static string GetLTGChapter(ScrText sltScrText, SIL.Scripture.VerseRef vr)
		{
			// The name is the book's number digits, the book code, the project name and ".LTG"; a
			// missing file passes empty text on.
			string tFile = ProjectSettings.BookFileNameDigits(vr.BookNum) + vr.Book + sltScrText.Name + ".LTG";

			// Because FileManager is relative:
			tFile = System.IO.Path.Combine("LTG", tFile);

			string ltgText = sltScrText.FileManager.Exists(tFile) ? sltScrText.FileManager.ReadAllText(tFile) : "";

			return ScrText.GetChapterFromBookText(sltScrText.Name + "LTG", vr, ltgText);
		}

		public static string GetVerse(string tChapter, string tVerseRefString, bool tIsLTG = false)
		{
			var verse = new StringBuilder();

			var parts = tVerseRefString.Split(',');
			foreach (var part in parts.Select(part => part.Split('-')))
			{
				var tVerseString = part[0];
				// int.Parse throws FormatException on a part that is not a plain number.
				int verseStart = int.Parse(tVerseString);

				verse.Append(GetSingleVerse(tChapter, tVerseString, tIsLTG).Replace("\\v " + tVerseString + " ", ""));

				if (part.Length > 1)
				{
					int verseEnd = int.Parse(part[1]);
					for (var verseNum = verseStart + 1; verseNum <= verseEnd; verseNum++)
						verse.Append(GetSingleVerse(tChapter, verseNum.ToString(), tIsLTG).Replace("\\v " + verseNum + " ", ""));
				}
			}

			return verse.Replace(System.Environment.NewLine, " ").ToString();
		}

		private static string GetSingleVerse(string tChapter, string tVerseString, bool tIsLTG = false)
		{
			// The space, CR or LF after the number keeps "\v 1" from matching "\v 12".
			int verseStart = tChapter.IndexOf("\\v " + tVerseString + " ");
			if (verseStart == -1)
			{
				verseStart = tChapter.IndexOf("\\v " + tVerseString + StringUtils.Cr);
			}
			if (verseStart == -1)
			{
				verseStart = tChapter.IndexOf("\\v " + tVerseString + StringUtils.Lf);
			}

			if (verseStart > -1)
			{
				// The end is found before verse 1's start is reset to 0, so verse 1 runs from the
				// chapter start to the next marker; the last verse runs to the chapter end.
				int verseEnd = tChapter.IndexOf("\\v ", verseStart + 1);

				// Outside LTG, verse 1 also includes the text before it.
				if (!tIsLTG && tVerseString == "1")
				{
					verseStart = 0;
				}
				return (verseEnd > -1)
					? tChapter.Substring(verseStart, verseEnd - verseStart)
					: tChapter.Substring(verseStart);
			}
			return "";
		}
	}
}
