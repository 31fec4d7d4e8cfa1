using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data;
using Paratext.Data.ProjectProgress;
using Paratext.Data.Repository;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
	/// <summary>
	/// Manager for caching and and accessing the task and check progress of a ScrText.
	/// </summary>
	public class TaskAndCheckProgressManager
	{
		/// <summary>
		/// List of files that if changed want cause the task/check progress to be invalidated.
		/// </summary>
		private static readonly HashSet<string> filesToIgnoreChanges = new HashSet<string>
		{
			"Canons.xml",
			"CheckingStatus.xml",
			"CommentTags.xml", // Not really counted as a check but it is something we count
			"hyphenatedWords.txt",
			"ProjectProgress.xml"
		};

		/// <summary>
		/// Keep the last used TaskAndCheckProgressManager as long as it is being used.
		/// All the TaskAndCheckProgress's created by this manager only keep weak links to it.
		/// If a user holds on to a TaskAndCheckProgress for too long after they have released
		/// the manager, eventually the weak manager link will fail causing an exception when a
		/// change event occurs. 
		/// The advantage of this is that the time to create a new manager and thus new
		/// TaskAndCheckProgress for each book is extremely quick and
		/// the time to get them once loaded is reduced a lot by using this cache.
		/// </summary>
		private static readonly WeakMRUCache<string, TaskAndCheckProgressManager> managerCache =
			new WeakMRUCache<string, TaskAndCheckProgressManager>(1);

		/// <summary>
		/// For each book we hold a progress cache. This progress cache has all the information
		/// about a single book so having all books cached is not a lot of data and this time
		/// implementation can just cache on a per book basis.
		/// </summary>
		private readonly Dictionary<int, TaskAndCheckProgress> bookNumToTaskAndCheckProgress =
			new Dictionary<int, TaskAndCheckProgress>(Canon.LastBook);

		/// <summary>
		/// Reference to the project we have cached.
		/// </summary>
		private readonly ScrText scrText;

		/// <summary>
		/// Constructor will cache the manager and add a listener.
		/// </summary>
		/// <param name="scrText">Project</param>
		private TaskAndCheckProgressManager(ScrText scrText)
		{
			this.scrText = scrText;

			// Listens to all projects because writes to an attached back translation must also
			// clear this cache (see ChangeListener).
			WriteLockManager.Default.AddPriorityChangeListener(ChangeListener, true,
				WriteScope.AllProjects());
		}
		
		/// <summary>
		/// Get the cached manager for a given project.
		/// </summary>
		/// <param name="scrText">Project</param>
		/// <returns>Cached manager</returns>
		public static TaskAndCheckProgressManager Get(ScrText scrText)
		{
			// Managers are cached by project name, so a second call for the same name returns the
			// cached manager.
			return managerCache.Get(scrText.Name, scr => new TaskAndCheckProgressManager(scrText));
		}

		/// <summary>
		/// Get the task and check progress for a given book. It may already be cached, otherwise
		/// it will be created.
		/// </summary>
		/// <param name="bookNum">Book to get.</param>
		/// <returns>Task and check progress for the book</returns>
		public TaskAndCheckProgress GetOrCreate(int bookNum)
		{
			// Progress is built lazily on first request and reused until ClearCache removes it.
			if (!bookNumToTaskAndCheckProgress.TryGetValue(bookNum, out TaskAndCheckProgress btp))
				bookNumToTaskAndCheckProgress[bookNum] = btp = new TaskAndCheckProgress(scrText, bookNum);
			return btp;
		}

		/// <summary>
		/// A change has occured for either one book or all books. Clear one book or all.
		/// </summary>
		/// <param name="bookNum">Book to clear, or 0 for all</param>
		public void ClearCache(int bookNum = 0)
		{
			// Book numbers start at 1, so 0 is free to mean all books.
			if (bookNum == 0)
				bookNumToTaskAndCheckProgress.Clear();
			else
				bookNumToTaskAndCheckProgress.Remove(bookNum);
		}

		public void UpdateAllManualTaskResultsForAllBooks()
		{
			// Only books already cached are updated; uncached books are skipped.
			foreach (TaskAndCheckProgress taskAndCheckProgress in bookNumToTaskAndCheckProgress.Values)
				taskAndCheckProgress.UpdateAllManualTaskResults();
		}

		public void RecordCompletedChaptersForAllBooks()
		{
			var progressInfo = scrText.Progress;
			var versionedText = VersioningManager.Get(scrText);

			// Only commit if something was modified in any of the books in scope.
			Dictionary<string, Hg.FileStatus> statuses =
				Hg.Default.GetStatuses(scrText.Directory);
			// A commit happens only if a planned book file is Changed or Added. File names are
			// compared ignoring case.
			bool somethingModified = false;
			foreach (int bookNum in progressInfo.PlannedBooks.SelectedBookNumbers)
			{
				string file = scrText.Settings.BookFileName(bookNum);
				foreach (var pair in statuses)
				{
					if (pair.Value == Hg.FileStatus.Changed ||
						pair.Value == Hg.FileStatus.Added)
						if (pair.Key.Equals(file, StringComparison.OrdinalIgnoreCase))
						{
							somethingModified = true;
							// Ends the scan of statuses; the check below ends the scan of books.
							break;
						}
				}

				if (somethingModified)
					break;
			}

			if (somethingModified)
				versionedText.Commit(Localizer.Str("Record progress."));

			// Read after the optional commit so chapters are recorded against the revision that
			// includes it. A repository with no parent throws.
			List<HgRevision> parents = Hg.Default.GetParents(versionedText.Repository);
			if (parents == null || parents.Count == 0)
				throw new ApplicationException("No Parent for current Repository");
			string latestHgRevisionId = parents[0].Id;

			// Creates progress for every planned book, cached or not.
			foreach (int bookNum in progressInfo.PlannedBooks.SelectedBookNumbers)
				GetOrCreate(bookNum).RecordCompletedChapters(latestHgRevisionId);
		}

		/// <summary>
		/// If a check belongs to a book that has NO real verse text, return false
		/// else return true
		/// </summary>
		/// <param name="bookNum">Book number (SIL.Scriptures.Canon)</param>
		public bool ShouldRunChecksForBook(int bookNum)
		{
			return ShouldRunChecksForBook(scrText, bookNum);
		}

		/// <summary>
		/// Return true if we want to run checks
		/// </summary>
		public static bool ShouldRunChecksForBook(ScrText scrText, int bookNum)
		{
			// Books not present always return false.
			if (!scrText.Settings.BooksPresentSet.IsSelected(bookNum))
				return false;
			// Only chapters up to the last one editable by any user are scanned, and the scan
			// stops at the first non-empty verse. A result of 0 chapters gives false.
			int chapters = scrText.GetLastChapterEditableByAnyUser(bookNum);
			for (int chapter = 1; chapter <= chapters; chapter++)
			{
				int verses = scrText.Settings.Versification.GetLastVerse(bookNum, chapter);
				for (int verse = 1; verse <= verses; verse++)
					if (!String.IsNullOrEmpty(scrText.GetVerseText(
						new VerseRef(bookNum, chapter, verse, scrText.Settings.Versification))))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Called every time the specified scope is changed in mercurial.
		/// Will force the give book or all books to recompute next time it is needed.
		/// </summary>
		private void ChangeListener(WriteLock writeLock, WriteScope writeScope)
		{
			//If it is a file that we are not concerned about then just exit
			if (filesToIgnoreChanges.Contains(writeScope.LastPathPart))
				return;

			// Once the project is gone, the manager drops itself from the cache and ignores the
			// change.
			if (!ScrTextCollection.IsPresent(scrText.Name))
			{
				managerCache.RemoveKey(scrText.Name);
				return;
			}

			// A BookNum of 0 clears every cached book.
			int bookNum = writeScope.BookNum;
			// Recheck this book (barring special circumstances below)
			if (writeScope.Project.Name != scrText.Name)
			{
				// We may have written something to a different project. Check whether the project is a back translation that
				// is attached to the current project. We'll only clear the cache in that case.
				var project = ScrTextCollection.Find(writeScope.Project.Name, false);
				// Writes to another project count only if it is a back translation whose base is
				// this same ScrText instance.
				if (project == null || project.Settings.TranslationInfo.Type != ProjectType.BackTranslation ||
					project.Settings.TranslationInfo.BaseScrText != scrText)
					return;
			}

			ClearCache(bookNum);
		}
	}
}
