using System;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.Find;
using SIL.Scripture;

namespace SharedNonPortable
{
	/// <summary>
	/// FindInFiles detects source language text by virtue of subclassing FindSource
	/// with a GetText overload. Writing text back is not supported.
	/// </summary>
	internal class FindInFiles : FindSource
	{
		public FindInFiles(ScrText scrText) : base(scrText)
		{
		}

		protected override string GetText(VerseRef vref)
		{
			// Takes the whole chapter's text when the chapter is above 0 and selected in the
			// chosen passages. Otherwise it takes only the verse's text.
			return _scrText.GetJoinedText(vref.BookNum).GetText(vref, vref.ChapterNum > 0 && _chosenPassages.IsChapterSelected(vref), false);
		}

		/// <summary>
		/// Read-only source: writing text back or taking a write lock always throws.
		/// </summary>
		protected override void PutText(int bookNum, int chapterNum, string text, WriteLock textLock)
		{
			throw new NotSupportedException();
		}

		protected override WriteLock GetTextLock(SelectedPassages selectedPassages)
		{
			throw new NotSupportedException();
		}
	}
}
