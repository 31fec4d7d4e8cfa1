using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using Paratext.Data;
using Paratext.Data.ProjectProgress;
using PTLite.jsonInterops;
using PtxUtils;
using Paratext.ProjectProgress;
using SIL.Scripture;

namespace SharedNonPortable
{
	/// <summary>
	/// This class encapsulates code to
	/// 1. Identify the list of tasks that need to be displayed in ParatextLite MyTasks widget
	/// 2. Identify individual task item and needed properties
	/// 3. Sort and filter the items in view
	/// 4. Log task updates made through UpdateTask().
	///
	/// The class encapsulates task manager instances and member operations that are called by SharedNonPortable.WSClient. Callers
	/// interact with the class constructor to construct the instance object first, then call performs. Intermediate state data are
	/// stored between calls - minimizing the need to pass intermediate data structures between calls
	/// </summary>
    internal partial class MyTasksRowMapper
	{
		/// <summary> Paratext username</summary>
		protected string UserName { get; }
		/// <summary> Paratext project (guid)</summary>
		protected string Project { get; }
		/// <summary> Book number encoded as string</summary>
		protected string Book { get; }
		/// <summary> Paratext Book num for use in progress management</summary>
		protected int BookNum { get; }
		/// <summary> Project information</summary>
		protected ScrText ScrText { get; }
		/// <summary> Project progress instance</summary>
		protected ProjectProgressInfo Progress { get; }
		/// <summary> Manager for additional progress information</summary>
		protected TaskAndCheckProgressManager Manager { get; }
		/// <summary>Additional progress information</summary>
		protected TaskAndCheckProgress TaskAndCheckProgress { get; }
		/// <summary>Number of chapters in the requested book</summary>
		protected int NumChapters { get; }
		/// <summary>
		/// False if all tasks are to be reported; true if only incomplete tasks are to be reported
		/// </summary>
		protected bool HideCompletedTasks { get; }

		/// <summary>
		/// The object constructor for building internal data. The internal constructor referenced
		/// is part of PT8; this class makes the necessary calls to initialize progress management
		/// in the project and set up internal references in the Paratext DLLs.
		/// </summary>
		/// <param name="userName">Paratext username</param>
		/// <param name="project">Paratext project (guid)</param>
		/// <param name="book">Book number encoded as string</param>
        public MyTasksRowMapper(string userName, string project, string book)
		{
			UserName = userName;
			Project = project;
			Book = book;
			var stText = ScrTextCollection.Find(Project);
			// An unknown project leaves ScrText and the progress members unset, and
			// GetMyTasksAndChecks then yields nothing.
			if (stText == null)
			{
				return;
			}
			// Book is parsed as chapter 1 verse 1 in the project's versification only to get its
			// book number.
			BookNum = new VerseRef(Book, "1", "1", stText.Settings.Versification).BookNum;
			// Interning gives every mapper for the same project the same lock object, so progress
			// setup for one project runs one caller at a time.
			lock (String.Intern(project + "_myTasks"))
			{
				ScrText = stText;
				Progress = ScrText.Progress;
				Manager = TaskAndCheckProgressManager.Get(ScrText);
				TaskAndCheckProgress = Manager.GetOrCreate(BookNum);
				NumChapters = ScrText.GetLastChapterEditableByAnyUser(BookNum);
			}
			HideCompletedTasks = false;
		}

		/// <summary>
		/// Evaluates whether a particular local user's assignments are marked complete at the chapter level. This
		/// is needed for scenarios that claim some users are finished, then offers them the opportunity to add more
		/// work. This logic works slightly differently for by Book task work than it does for by chapter task work.
		/// </summary>
		/// <param name="taskAndCheckProgress"></param>
		/// <param name="task"></param>
		/// <returns></returns>
		private bool IsAssignedWorkComplete(TaskAndCheckProgress taskAndCheckProgress, Task task)
		{
			// By-chapter tasks count as complete when the user has no available assignment or
			// every chapter in it is complete for the user; other tasks use whole-book completion.
			if (task.Type == TaskType.ManualByChapter)
			{
				var stage = Progress.GetStageFromTaskId(task.Id);
				// Get user's next assignment in book (also depleted if user has no assignment)
				var assignment = taskAndCheckProgress.GetAvailableAssignment(stage, task, UserName);
				return assignment == null || assignment.Chapters.All(c => task.IsCompleteForUser(BookNum, c, NumChapters, UserName));
			}
			// By book task
			return task.IsComplete(BookNum);
		}

		private List<ChapterAssignment> GetMyTasksAssignments(TaskBase task)
		{
			if (task.IsUnrecognized)
				return null;

			// By-project tasks take their first book assignment for any book; other types need the
			// assignment for this book.
			var bookAssignments = task.Type == TaskType.ManualByProject
				? task.BookAssignments.FirstOrDefault()
				: task.BookAssignments.FirstOrDefault(b => b.BookNum == BookNum);

			// Keeps rows for this user or "Team". Null means there is no book assignment or it has
			// no chapter assignments.
			return (bookAssignments != null && bookAssignments.ChapterAssignments.Count != 0)
				? bookAssignments.ChapterAssignments.Where(a => a.ParatextUser == UserName || a.ParatextUser == "Team").ToList()
				: null;
		}

		/// <summary>
		/// True if user is waiting for more chapters to be added to a completed assignment
		/// </summary>
		/// <param name="taskAndCheckProgress"></param>
		/// <param name="task"></param>
		/// <returns></returns>
		private bool WaitingForChapters(TaskAndCheckProgress taskAndCheckProgress, Task task)
		{
			if (task.Type == TaskType.ManualByChapter && task.Availability == AvailabilityType.AfterPreviousTaskForChapter)
			{
				var stage = Progress.GetStageFromTaskId(task.Id);
				// Get user's next assignment in book
				var receivedAssignment = taskAndCheckProgress.GetAvailableAssignment(stage, task, UserName);
				// Get user's expected assignment in book
				var expectedAssignment = task.GetChapterAssignment(BookNum, UserName, NumChapters);
				// Waiting means an expected assignment exists but fewer chapters are available.
				// For example, 5 expected with 3 available counts as waiting.
				return expectedAssignment != null && (receivedAssignment == null || expectedAssignment.Chapters.Count > receivedAssignment.Chapters.Count);
			}
			return false;
		}

		private bool HasBlockedAssignments(TaskAndCheckProgress taskAndCheckProgress, List<TaskBase> availableItems)
		{
			var allAvailableTasks = availableItems.OfType<Task>().ToList();
			// Any unfinished work means nothing is blocked, so this check runs before the waiting
			// and stage scans.
			if (allAvailableTasks.Any(t => !IsAssignedWorkComplete(taskAndCheckProgress, t)))
				return false;  // User has assignments yet to be accessed
			if (allAvailableTasks.Any(t => WaitingForChapters(taskAndCheckProgress, t)))
				return true;
			// Scan all tasks (complete or not), looking for chapter level assignments. Incomplete chapter items will show
			// up in the available items list.
			foreach (var stage in Progress.Stages) // foreach stage
			{
				foreach (var task in stage.Tasks) // foreach task
				{
					// The task is absent from the shown list, but the user has a chapter
					// assignment in it, so that work is not yet reachable.
					if (allAvailableTasks.Find(t => t.Id == task.Id) == null  // not in list of tasks to show...
						&& task.GetChapterAssignment(BookNum, UserName, NumChapters) != null) // but user has a chapter assignment
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the task and check data of a project for a given verse ref and user name.
		/// </summary>
		public IEnumerable<MyTaskRowBase> GetMyTasksAndChecks()
		{
			if (ScrText == null)
				yield break;

			// The list is built inside a retry because null references have been logged while it
			// was being built.
			var availableTasks = ErrorUtils.RetryFunction(
				"NullRefs have been logged deep in ParatextData. Speculating this is caused by data changes while ToList is running.",
				() => TaskAndCheckProgress.GetTasksForUser(UserName).ToList());
			if (availableTasks.Count() > 0)
			{
				int completedTasks = 0;
				// iterate over all tasks that are assigned to the user and that are allowed according to the task list filters
				foreach (var taskbase in availableTasks)
				{
					var task = taskbase as Task;
					if (task != null)
					{
						var assignments = GetMyTasksAssignments(task);
						if (assignments == null || assignments.Count == 0)
							continue;
						// Completed tasks are counted but still shown unless HideCompletedTasks is
						// set, and the constructor sets it to false.
						if (IsAssignedWorkComplete(TaskAndCheckProgress, task))
						{
							completedTasks += 1;
							if (HideCompletedTasks)
								continue;
						}
						var stage = Progress.GetStageFromTaskId(taskbase.Id);
						int indexInGroup = 0;
						foreach (var chapterAssignment in assignments)
						{
							// indexInGroup numbers one task's rows from 0 in assignment order.
							yield return CreateMyTaskRow(stage, indexInGroup++, task, chapterAssignment.ParatextUser);
						}
					}
					else
					{
						var check = taskbase as Check;
						Debug.Assert(check != null); // Must be a Task or a Check
						PostponedBook pb;
						// A check postponed for this book is shown under the stage it was
						// postponed to.
						var stage = check.PostponedBooks.TryGetValue(BookNum, out pb)
							? Progress.GetStage(pb.StageId)
							: Progress.GetStageFromTaskId(check.Id);

						// per LT-18110 - Don't do the global fallback for Notes Check - we don't want to show an additional "waiting on chapters" entry for Notes Assigned to Me
						if (check.Type == TaskType.NotesAssignedToMeCheck)
						{
							// Notes-assigned-to-me checks give one row for the user with no
							// assignment lookup.
							yield return CreateMyTaskRow(stage, 0, check, UserName);
							continue;
						}


						var assignments = GetMyTasksAssignments(check);
						if (assignments == null)
							continue;

						int indexInGroup = 0;
						foreach (var chapterAssignment in assignments)
						{
							yield return CreateMyTaskRow(stage, indexInGroup++, check, chapterAssignment.ParatextUser);
						}
					}
					HasBlockedAssignments(TaskAndCheckProgress, availableTasks);
				}
			}
		}

		/// <summary>
		/// Update result to tasks that MyTasksrow returns
		/// </summary>
		/// <param name="id">task id</param>
		/// <param name="action">action to be executed</param>
		/// <param name="chapters">list of chapters to update on</param>
		/// <param name="viewNeedsReload">(output) true if caller should reload My Tasks widget</param>
		public MyTaskRowBase UpdateTask(string id, string action, int[] chapters, out bool viewNeedsReload)
		{
			viewNeedsReload = false;

			// Single throws unless exactly one task for the user has this id. A match that is not
			// a Task returns null.
			var task = TaskAndCheckProgress.GetTasksForUser(UserName).Single(x => x.Id == id) as Task;

			if (task == null)
			{
				return null;	//i.e. failed to but probably impossible either way
			}
			var stage = Progress.GetStageFromTaskId(task.Id);
			var userAssignment = task.GetChapterAssignment(BookNum, UserName, NumChapters);
			var availableAssignment = TaskAndCheckProgress.GetAvailableAssignment(stage, task, UserName);
			// All completion changes below happen while the progress update lock is held.
			using (Progress.UpdateLock())
			{
				switch (action)
				{
					case "addchapter":
						{
							int chapterToComplete = task.FindNextChapterToComplete(new BookPriority(BookNum), NumChapters, userAssignment, availableAssignment);
							// -1 means no chapter is left to complete, so nothing changes.
							if (chapterToComplete != -1)
							{
								task.SetCompleteStatus(BookNum, chapterToComplete, true);
								viewNeedsReload = Progress.IsCompleteAtStage(stage.Id, BookNum) || task.IsCompleteForAllChapters(BookNum, NumChapters);
							}

						}
						break;

					case "subtractchapter":
						{
							// Completion is measured before clearing, because reverting a finished
							// book or stage is what needs a reload.
							viewNeedsReload = Progress.IsCompleteAtStage(stage.Id, BookNum) || task.IsCompleteForAllChapters(BookNum, NumChapters);
							task.ClearLastCompletedChapter(BookNum, NumChapters, userAssignment);
						}
						break;

					case "addall":
						{
							var cc = new ChapterCompletionHelper(BookNum, NumChapters, task, userAssignment, availableAssignment);
							cc.AddAllEligibleChapters();

							viewNeedsReload = true;
						}
						break;

					case "removeall":
						{
							viewNeedsReload = Progress.IsCompleteAtStage(stage.Id, BookNum) || task.IsCompleteForAllChapters(BookNum, NumChapters);
							var cc = new ChapterCompletionHelper(BookNum, NumChapters, task, userAssignment, availableAssignment);
							cc.RemoveAllEligibleChapters();
						}
						break;

					case "selectchapters":
						{
							// Reload happens only if the selection changes overall completion. If
							// the task is complete both before and after, the result is false.
							bool wasComplete = Progress.IsCompleteAtStage(stage.Id, BookNum) || task.IsCompleteForAllChapters(BookNum, NumChapters);
							var cc = new ChapterCompletionHelper(BookNum, NumChapters, task, userAssignment, availableAssignment);
							// Clearing first makes the listed chapters replace the old selection.
							// chapters must not be null here.
							cc.RemoveAllEligibleChapters();
							foreach (var chapter in chapters)
								cc.SetChapterStatus(chapter, ChapterStatus.Selected);
							bool isComplete = Progress.IsCompleteAtStage(stage.Id, BookNum) || task.IsCompleteForAllChapters(BookNum, NumChapters);
							viewNeedsReload = wasComplete != isComplete;
						}
						break;
					case "uncompletetask":
						{
							viewNeedsReload = true;
							// By-book tasks change completion for this book only; other types
							// change it for the whole task.
							if (task.Type == TaskType.ManualByBook)
								task.SetCompleteStatus(BookNum, false);
							else
								task.SetCompleteStatus(false);
						}
						break;
					case "completetask":
						{
							viewNeedsReload = true;
							if (task.Type == TaskType.ManualByBook)
								task.SetCompleteStatus(BookNum, true);
							else
								task.SetCompleteStatus(true);
						}
						break;
					// Unknown actions change nothing, return the row and leave viewNeedsReload
					// false.
					default:
						break;
				}
			}

			return CreateMyTaskRow(stage, -1, task, UserName);
		}

		//Notifies TaskAndCheckProgress of updated task progress
		/// <summary>
		/// Refresh cache for TasksAndChecks
		/// </summary>
		/// <param name="taskId">task id</param>
		public void RefreshTasksAndChecksCaches(string taskId)
		{
			// First throws if no task for the user has this id. A match that is not a Task does
			// nothing.
			var task = TaskAndCheckProgress.GetTasksForUser(UserName).First(x => x.Id == taskId) as Task;
			if (task == null)
			{
				return;
			}
			HandleCompletedChaptersForTask(Progress, Manager, BookNum, task);
		}

		//Notifies TaskAndCheckProgress of updated task progress
		/// <summary>
		/// Refresh cache for TasksAndChecks
		/// </summary>
		/// <param name="progInfo">project progress</param>
		/// <param name="mgr">task and check progress manager</param>
		/// <param name="bookNum">book number</param>
		/// <param name="task">task that was updated</param>
		/// <returns>true if the book is complete</returns>
		public static bool HandleCompletedChaptersForTask(ProjectProgressInfo progInfo, TaskAndCheckProgressManager mgr, int bookNum, Task task)
		{
			/* the entity<children> pattern is a little klunky because the original pattern cannot be used from static classes
			 * (no accessible this pointer.
			 */

			int index = progInfo.GetStageIndexForTask(task.Id);
			var stage = progInfo.GetStage(index);
			var taskAndCheckProgress = mgr.GetOrCreate(bookNum);
			// Results are updated before completed chapters are recorded, and permissions are
			// updated last. The return value is what RecordCompletedChapters reports.
			taskAndCheckProgress.UpdateResults(task, stage.Id);
			bool bookComplete = taskAndCheckProgress.RecordCompletedChapters();
			taskAndCheckProgress.UpdatePermissionsForUsers();
			return bookComplete;
		}

		/// <returns>Prev or next book abbreviation with assignments in the project. Returns null if not found.</returns>
		private string SearchForBook(bool forward)
		{
			// Moves through the selected planned books forward or backward from this book.
			Func<int, int> traverse = b => forward ? Progress.PlannedBooks.NextSelected(b) : Progress.PlannedBooks.PreviousSelected(b);
			int nextBookNum = traverse(BookNum);
			int num;
			do
			{
				if (nextBookNum != BookNum && Progress.HasAssignmentInBook(nextBookNum))
					return Canon.BookNumberToId(nextBookNum);
				num = nextBookNum;
				nextBookNum = traverse(nextBookNum);
			} while (nextBookNum != num); // Detect a no-progress loop
			return null;
		}

		/// <returns>Next book abbreviation in my tasks across all projects. Returns null if not found.</returns>
		public string GetNextBookWithTasks()
		{
			return SearchForBook(true);
		}

		/// <returns>Previous book abbreviation in my tasks across all projects. Returns null if not found.</returns>
		public string GetPrevBookWithTasks()
		{
			return SearchForBook(false);
		}
	}
}
