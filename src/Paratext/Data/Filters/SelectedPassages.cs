using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>The passages chosen for a find or a check: books, each whole or some of its chapters.</summary>
	public class SelectedPassages
	{
		/// <summary>
		/// A null chapter set means the book is chosen whole. A book with no entry is not chosen,
		/// and SelectedChapters gives it an empty list.
		/// </summary>
		readonly Dictionary<int, HashSet<int>> _chapters = new Dictionary<int, HashSet<int>>();

		public SelectedPassages(BookSet books)
		{
			foreach (int bookNum in books.SelectedBookNumbers)
				_chapters[bookNum] = null;
		}

		/// <summary>Chooses some chapters of a book (the book is no longer chosen whole).</summary>
		public void SelectChapters(int bookNum, IEnumerable<int> chapters) => _chapters[bookNum] = new HashSet<int>(chapters);

		/// <summary>
		/// Ascending book numbers, copied so later changes don't disturb an enumeration.
		/// </summary>
		public IEnumerable<int> SelectedBookNumbers => _chapters.Keys.OrderBy(b => b).ToList();

		/// <summary>The chosen chapters of a book, or null when it is chosen whole.</summary>
		public IEnumerable<int> SelectedChapters(int bookNum) => _chapters.TryGetValue(bookNum, out var chapters) ? chapters?.OrderBy(c => c) : Enumerable.Empty<int>();

		/// <summary>
		/// A book chosen whole accepts any chapter, chapter 0 included.
		/// </summary>
		public bool IsChapterSelected(VerseRef vref) => _chapters.TryGetValue(vref.BookNum, out var chapters) && (chapters == null || chapters.Contains(vref.ChapterNum));
	}
}
