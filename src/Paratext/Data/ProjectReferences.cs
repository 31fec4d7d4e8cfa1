using System.Collections.Generic;
using Paratext.Data.Linguistics;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>The verses a book of a project has (with <c>withTextOnly</c>, those that have text), by their BBBCCCVVV.</summary>
	public class ProjectReferences
	{
		readonly HashSet<int> _verses = new HashSet<int>();

		public ProjectReferences(ScrText scrText, bool withTextOnly, int bookNum)
		{
			// Verse 0 of chapter 1 is where the walk starts.
			foreach (VerseUsfm verse in scrText.Parser.VerseUsfm(new VerseRef(bookNum, 1, 0, scrText.Settings.Versification), false, false))
			{
				// A verse whose USFM is only markup and white space counts as having no text.
				if (withTextOnly && VerseParser.Markup.Replace(verse.Usfm, "").Trim() == "")
					continue;
				// A verse bridge adds each verse it spans.
				foreach (VerseRef vref in verse.VerseRef.AllVerses())
					_verses.Add(vref.BBBCCCVVV);
			}
		}

		public bool VerseExists(int bbbcccvvv) => _verses.Contains(bbbcccvvv);
	}
}
