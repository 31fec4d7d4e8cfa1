using System.Collections.Generic;
using System.Linq;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.Find;
using Paratext.Data.Users;
using PTLite.jsonInterops;
using SharedNonPortable;
using SIL.Scripture;
using BasicChecks = Paratext.Checking.RunBasicChecks;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region find and the basic checks
		/// <summary>
		/// Where the text stands in the project (see FindSource.Find): in the book's chapter (CurrentChapter), the book (CurrentBook),
		/// the books of bookList (SelectBooks), the chapters the current user may edit (ChaptersAssignedToMe) or all books; with the
		/// restriction, as a whole word or at a word's start or end. A limit of -1 gives all, else as many as it says; an empty text nothing.
		/// </summary>
		public virtual IEnumerable<SearchResult> Search(string searchProject, string searchText, SearchFilter filter, SearchRestriction restriction, string book,
			string chapter, bool matchCase, bool onlyVerseText, string[] bookList, int limit = 1000)
		{
			ScrText scrText = ScrTextCollection.Get(searchProject);
			BookSet present = scrText.BooksPresentSet;
			int bookNum = Canon.BookIdToNumber(book ?? "");
			// For the current chapter or book only that book is taken. For SelectBooks the listed
			// ids are taken. Every other filter takes all books present.
			IEnumerable<int> books = filter == SearchFilter.CurrentChapter || filter == SearchFilter.CurrentBook ? new[] { bookNum } :
				filter == SearchFilter.SelectBooks ? (bookList ?? new string[0]).Select(Canon.BookIdToNumber) : present.SelectedBookNumbers;
			// Books the project lacks are dropped, whatever the filter named.
			var passages = new SelectedPassages(new BookSet(books.Where(present.IsSelected)));
			foreach (int selected in passages.SelectedBookNumbers)
			{
				if (filter == SearchFilter.CurrentChapter)
					passages.SelectChapters(selected, new[] { int.TryParse(chapter, out int number) ? number : 0 });
				else if (filter == SearchFilter.ChaptersAssignedToMe)
				{
					passages.SelectChapters(selected, Enumerable.Range(1, ChaptersInBook(scrText, selected))
						.Where(c => scrText.Permissions.CanEdit(selected, c, CurrentUser, PermissionSet.Paratext)));
				}
			}
			// Beginning-of-word anchors only the match's start and end-of-word only its end; whole
			// word anchors both.
			IEnumerable<ScriptureSelection> found = new FindInFiles(scrText).Find(passages, searchText, matchCase,
				restriction == SearchRestriction.WholeWordOnly || restriction == SearchRestriction.BeginningOfWord,
				restriction == SearchRestriction.WholeWordOnly || restriction == SearchRestriction.EndOfWord, onlyVerseText);
			// Keys are the results' 0-based positions in the order found. ToList runs the search
			// before returning.
			return (limit < 0 ? found : found.Take(limit)).Select((s, i) => new SearchResult
			{
				key = i.ToString(),
				verseRef = s.VerseRef.ToString(),
				message = s.ContextBefore + s.SelectedText + s.ContextAfter,
				indexOfVerseStart = s.StartPosition,
			}).ToList();
		}

		/// <summary>
		/// The results of the named basic checks on the books (of those the project has), in the chapters from firstChapter to lastChapter
		/// (below 1: all), each check's after a message when its settings are incomplete; the results are recorded in the project.
		/// </summary>
		public virtual IEnumerable<CheckResult> RunBasicChecks(string project, string[] checks, string[] books, int firstChapter = -1, int lastChapter = -1)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			// Runs are serialized through the shared list of checks.
			lock (BasicChecks.AvailableChecks)
			{
				// Unknown check names are ignored, and null checks means none.
				var runner = new BasicChecks(scrText, BasicChecks.AvailableChecks.Where(c => (checks ?? new string[0]).Contains(c.CheckName)).ToList());
				runner.Initialize(true);
				var bookSet = new BookSet((books ?? new string[0]).Select(Canon.BookIdToNumber).Where(scrText.BooksPresentSet.IsSelected));
				// A chapter below 1 becomes -1 (no limit), and the out flag is discarded.
				return runner.Run(bookSet, firstChapter < 1 ? -1 : firstChapter, lastChapter < 1 ? -1 : lastChapter, out bool _).Select(item => new CheckResult
				{
					key = item.MessageID.ToString(),
					verseRef = item.VerseReference?.ToString(),
					message = item.Message,
				}).ToList();
			}
		}

		/// <summary>The basic checks, in the order of the checks menu: the name RunBasicChecks takes and the label the user sees.</summary>
		public virtual IEnumerable<CheckDefinition> GetAvailableChecksNames() =>
			BasicChecks.AvailableChecks.Select(check => new CheckDefinition { name = check.CheckName, label = check.GetLocalizedCheckName(null) }).ToList();
		#endregion
	}
}
