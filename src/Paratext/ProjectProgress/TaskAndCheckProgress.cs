using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NetLoc;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.ProjectProgress;
using Paratext.Data.Repository;
using Paratext.Data.Users;
using PtxUtils;
using PtxUtils.Progress;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
	/// <summary>
	/// Processes ProjectProgressInfo to help the ProjectProgressViewer display each
	/// Task/Check's status, the number of chapters to an incomplete stage, user permissions,
	/// planned assignments, etc.
	/// </summary>
	public class TaskAndCheckProgress
	{
		#region Member Variables

		/// <summary>
		/// This is int.MaxValue when no stage is active, so no check is hidden by stage.
		/// </summary>
		private int maxActiveStageIndex;

		private readonly ProjectProgressInfo progressHelper;
		private readonly ProjectReferences referencesInProj;

		private readonly ScrText scrText;
		private readonly int bookNum;
		private readonly int numChapters;
		private readonly int totalVerses;

		/// <summary>
		/// Maps each chapter to the index of the earliest stage with an issue in it. It is rebuilt
		/// only by InitializeChapterVerseStatus.
		/// </summary>
		private readonly Dictionary<int, int> chapterToFirstFailingStage = new Dictionary<int, int>();
		private readonly HashSet<int> missingChapters = new HashSet<int>();
		private readonly HashSet<int> chaptersWithMissingVerses = new HashSet<int>();

		private readonly Dictionary<string, TaskResultBase> stageTaskIdToResultsMap =
			new Dictionary<string, TaskResultBase>();
		private readonly HashSet<string> checksNeedingSetup = new HashSet<string>();
		private Dictionary<string, string> checkSetupMessage = new Dictionary<string, string>();

		/// <summary>
		/// Maps stage id to task id to chapter to issue count. Chapter 0 holds the sum of the other
		/// chapters, but only after InitializeChapterVerseStatus has run.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, Dictionary<int,int>>> stageToTaskToChapterToIssueCountMap =
			new Dictionary<string, Dictionary<string, Dictionary<int, int>>>();

		private readonly Dictionary<int, int> stageToNumberVersesCompleted = new Dictionary<int, int>();
		private readonly Dictionary<int, List<int>> stageToCompletedChapters = new Dictionary<int, List<int>>();

		private readonly string chapterFailsTasksStr = Localizer.Str("Chapter {0} fails tasks and checks");
		private readonly string chapterMissingStr = Localizer.Str("Chapter {0} is not translated");
		private readonly string missingVersesInChapterStr = Localizer.Str("Chapter {0} has untranslated verses");

		#endregion

		#region Constructor

		public TaskAndCheckProgress(ScrText scrText, int bookNum)
		{
			this.bookNum = bookNum;
			this.scrText = scrText;
			// numChapters bounds every chapter loop in this class.
			numChapters = scrText.GetLastChapterEditableByAnyUser(bookNum);
			referencesInProj = new ProjectReferences(scrText, true, bookNum);

			// This needs numChapters and referencesInProj, so it must stay after them.
			FindMissingChaptersVerses();

			progressHelper = scrText.Progress;
			int totalTasks = progressHelper.Stages.Sum(s => s.Tasks.Count + s.Checks.Count);

			using (IProgressSession progress = Progress.Mgr.StartTask(0, totalTasks, null))
			{
				ChecksDataSource dataSource = new ChecksDataSource(scrText);
				dataSource.GetText(bookNum, 0, CheckDataFormat.UsxWithUsfmMarkers); // we need to load all the text up front

				List<KeyValuePair<string, TaskResultBase>> notesAssignedToMyResults =
					new List<KeyValuePair<string, TaskResultBase>>();

				// go through the stages and cache the results for each task and check
				for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
				{
					Stage stage = progressHelper.GetStage(stageIndex);

					// if task or check is unrecognized then we fail all chapters
					foreach (Task task in stage.Tasks.Where(t => t.IsUnrecognized))
					{
						MarkAllChaptersToFailAtStage(stage.Id, task.Id);
					}
					foreach (Check check in stage.Checks.Where(c => c.IsUnrecognized))
					{
						MarkAllChaptersToFailAtStage(stage.Id, check.Id);
					}

					foreach (TaskResultBase results in progressHelper.GetTaskResults(stageIndex, bookNum, progress)
						.Where(r => !r.Task.IsUnrecognized))
					{
						CacheResults(stage.Id, results);
					}

					foreach (CheckResultBase results in progressHelper.GetCheckResults(stageIndex, dataSource, progress)
						.Where(r => !r.Task.IsUnrecognized))
					{
						// Check results with issues at a stage already complete for the book are
						// held back. CacheResults moves them to the first active stage, and
						// ActiveStages reads chapter 0 totals, which exist only after the first
						// InitializeChapterVerseStatus below.
						if (results.IssueCount == 0 || !progressHelper.IsCompleteAtStage(stage.Id, bookNum))
						{
							CacheResults(stage.Id, results);
						}
						else
						{
							notesAssignedToMyResults.Add(new KeyValuePair<string, TaskResultBase>(stage.Id, results));
						}
					}
				}

				// totalVerses is the sum of the last verse numbers of chapters 1 through
				// numChapters.
				totalVerses = 0;
				for (int chapter = 1; chapter <= numChapters; chapter++)
					totalVerses += scrText.Settings.Versification.GetLastVerse(bookNum, chapter);

				InitializeChapterVerseStatus();

				if (notesAssignedToMyResults.Count > 0)
				{
					foreach (KeyValuePair<string, TaskResultBase> notesToMe in notesAssignedToMyResults)
						CacheResults(notesToMe.Key, notesToMe.Value);
					// This runs again so the relocated issues are included in the chapter totals
					// and failing stages.
					InitializeChapterVerseStatus();
				}
			}

			// This must follow the final InitializeChapterVerseStatus, because ActiveStages reads
			// the chapter 0 totals.
			UpdateActiveStages();
		}

		/// <summary>
		/// Counts tasks and checks that have cached results, not every task in the plan.
		/// </summary>
		public int TotalTasks { get { return stageTaskIdToResultsMap.Keys.Count(); } }

		#endregion

		#region Properties

		public IEnumerable<int> ActiveStages
		{
			get
			{
				// Yields, in order, the stages with a nonzero chapter 0 issue total. The first
				// such stage is yielded even if nobody is assigned to it; later stages need a task
				// or check with a named user assigned for this book.
				int firstIncompleteStageIndex = -1;

				for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
				{
					Stage stage = progressHelper.GetStage(stageIndex);
					if (GetNumberOfIssuesInStage(stage.Id) > 0)
					{
						foreach (TaskBase task in stage.Tasks.Concat(stage.Checks))
						{
							BookAssignments bookAssignments =
								task.BookAssignments.FirstOrDefault(b => b.BookNum == bookNum);

							// If there are no assignments for this task, move on to next task because
							// we never want to consider a stage active if no one can edit it
							if (bookAssignments == null || bookAssignments.ChapterAssignments.Count == 0 ||
								!bookAssignments.ChapterAssignments.Any(c => !string.IsNullOrEmpty(c.ParatextUser)))
							{
								// The first stage with issues is active even if no one is assigned to it
								if (firstIncompleteStageIndex != -1)
									continue;
							}

							firstIncompleteStageIndex = stageIndex;
							yield return stageIndex;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// A task is active when it has issues and any chapter assignment for the book. Unlike
		/// ActiveStages, this does not require the assignment to name a user.
		/// </summary>
		private IEnumerable<TaskBase> ActiveTasks
		{
			get
			{
				for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
				{
					Stage stage = progressHelper.GetStage(stageIndex);
					foreach (TaskBase task in stage.Tasks.Concat(stage.Checks)
						.Where(t => GetNumberOfIssuesForTask(t.Id) > 0))
					{
						BookAssignments bookAssignments =
							task.BookAssignments.FirstOrDefault(b => b.BookNum == bookNum);

						// If there are no assignments for this task, move on to next task because we
						// never want to consider a task active if no one can edit it
						if (bookAssignments == null || bookAssignments.ChapterAssignments.Count == 0)
							continue;

						yield return task;
					}
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Updates the maxActiveStageIndex (used to hide checks located after the active stages).
		/// </summary>
		public void UpdateActiveStages()
		{
			List<int> activeStages = ActiveStages.ToList();
			// int.MaxValue means no check is hidden for coming after the active stages.
			maxActiveStageIndex = activeStages.Count > 0 ? activeStages.Max() : int.MaxValue;
		}

		/// <summary>
		/// Re-reads task results (not checks) for every stage and then rebuilds the chapter status.
		/// </summary>
		public void UpdateAllManualTaskResults()
		{
			for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
			{
				Stage stage = progressHelper.GetStage(stageIndex);

				foreach (TaskResultBase results in progressHelper.GetTaskResults(stageIndex, bookNum, null)
					.Where(r => !r.Task.IsUnrecognized))
				{
					CacheResults(stage.Id, results);
				}
			}
			InitializeChapterVerseStatus();
		}

		/// <summary>
		/// Reviews ActiveTasks and updates the user's permissions to edit appropriate chapters
		/// </summary>
		public void UpdatePermissionsForUsers()
		{
			var permissions = scrText.Permissions;
			// Permissions are left untouched unless HaveRoleNotObserver holds.
			if (!permissions.HaveRoleNotObserver)
				return;

			List<TaskBase> activeTasksList = ActiveTasks.ToList();
			foreach (string userName in permissions.UserNames)
			{
				HashSet<int> requiredChapters = GetRequiredChapterAccess(userName, activeTasksList);

				// All chapters required grants the whole book. Some required makes each chapter's
				// permission match the required set exactly. None required revokes the book if any
				// chapter is still editable.
				if (requiredChapters.Count == numChapters
					&& !permissions.CanEdit(bookNum, 0, userName, PermissionSet.Paratext))
					permissions.SetPermission(userName, bookNum, PermissionSet.Paratext, true);
				else if (requiredChapters.Count > 0)
				{
					for (int chapter = 1; chapter <= numChapters; chapter++)
					{
						if (!permissions.CanEdit(bookNum, chapter, userName, PermissionSet.Paratext)
							&& requiredChapters.Contains(chapter))
							permissions.SetPermission(userName, bookNum, chapter, scrText.Settings.Versification,
								PermissionSet.Paratext, true);
						else if (permissions.CanEdit(bookNum, chapter, userName,
							PermissionSet.Paratext) && !requiredChapters.Contains(chapter))
							permissions.SetPermission(userName, bookNum, chapter, scrText.Settings.Versification,
								PermissionSet.Paratext, false);
					}
				}
				else if (requiredChapters.Count == 0
					&& permissions.GetEditableChapterCount(bookNum, PermissionSet.Paratext,
					userName) != 0)
					permissions.SetPermission(userName, bookNum, PermissionSet.Paratext, false);
			}

			// Check assignment runs after permissions are settled.
			HandleCheckAssignment();
		}

		public void UpdateStageMovedCheck(Check check, string stageId)
		{
			TaskResultBase results;

			// Reuse results if they're there
			if (stageTaskIdToResultsMap.TryGetValue(check.Id, out results))
				CacheResults(stageId, results);
			else
			{
				// The results were not cached, so build a new data source and get the results for this
				// stage
				ChecksDataSource dataSource = new ChecksDataSource(scrText);
				dataSource.GetText(bookNum, 0, CheckDataFormat.UsxWithUsfmMarkers); // we need to load all the text up front
				CacheResults(stageId, check.GetResults(dataSource));
			}

			InitializeChapterVerseStatus();
		}

		public void UpdateResults(Task task, string stageId)
		{
			CacheResults(stageId, task.GetResults(scrText, bookNum));
			InitializeChapterVerseStatus();
		}

		public bool CheckNeedsSetup(string checkId)
		{
			return checksNeedingSetup.Contains(checkId);
		}

		public string CheckSetupMessage(string checkId)
		{
			// Throws KeyNotFoundException for a check that was never flagged as needing setup.
			return checkSetupMessage[checkId];
		}

		public void ShowTaskRemainingWork(string taskId, int chapterNum = 0)
		{
			// Tasks without issues are ignored. Otherwise taskId must belong to a check, because
			// its results are cast to CheckResultBase.
			if (GetNumberOfIssuesForTask(taskId, chapterNum) == 0)
				return;

			if (!stageTaskIdToResultsMap.TryGetValue(taskId, out TaskResultBase results))
				throw new ArgumentException("Failed to find matching entry in results map for (" + taskId + ")");

			((CheckResultBase)results).ShowRemainingWork(chapterNum);
		}

		public string GetStatusTooltip(int stageIndex, int chapterNum)
		{
			// The order decides precedence: a missing chapter, then missing verses, then failing
			// tasks. An empty string means the chapter has no problem.
			if (ChapterMissing(chapterNum))
				return string.Format(chapterMissingStr, chapterNum);
			if (AnyPartOfChapterMissing(chapterNum))
				return string.Format(missingVersesInChapterStr, chapterNum);
			if (!ChapterMayBeCompleted(stageIndex, chapterNum))
				return string.Format(chapterFailsTasksStr, chapterNum);

			return "";
		}

		public string GetStatusMessage(TaskBase task, string userName = null)
		{
			int numIssues = userName != null ? GetNumberOfIssuesForTask(task, userName) :
				GetNumberOfIssuesForTask(task.Id);
			if (numIssues > 0)
			{
				return string.Format(numIssues == 1 ? Localizer.Str("{0} issue") : Localizer.Str("{0} issues"),
														 numIssues);
			}

			if (!(task is Check))
				return Localizer.Str("Done");

			return Localizer.Str("No issues");
		}

		public int GetFailingStage(int chapterNum)
		{
			// -1 is returned both for incomplete text and for a chapter with no failing stage.
			if (AnyPartOfChapterMissing(chapterNum))
				return -1;

			return !chapterToFirstFailingStage.TryGetValue(chapterNum, out int stageIndex) ? -1 : stageIndex;
		}

		public bool ChapterMissing(int chapterNum)
		{
			return missingChapters.Contains(chapterNum);
		}

		public bool AnyPartOfChapterMissing(int chapterNum)
		{
			return missingChapters.Contains(chapterNum) ||
				chaptersWithMissingVerses.Contains(chapterNum);
		}

		public bool ChapterMayBeCompleted(int stageIndex, int chapterNum)
		{
			// A chapter can be completed only at stages before its first failing stage. A chapter
			// with no failing stage can be completed at any stage.
			return !chapterToFirstFailingStage.ContainsKey(chapterNum) ||
				stageIndex < chapterToFirstFailingStage[chapterNum];
		}

		public bool HasIssues(string stageId, string taskId, int chapterNum = 0)
		{
			if (!stageToTaskToChapterToIssueCountMap.TryGetValue(stageId,
				out Dictionary<string, Dictionary<int, int>> taskChapterIssueMap))
				return false;

			if (!taskChapterIssueMap.TryGetValue(taskId, out Dictionary<int, int> chapterIssueMap))
				return false;

			// An absent chapter entry reads as 0 issues.
			chapterIssueMap.TryGetValue(chapterNum, out var issueCount);
			return issueCount > 0;
		}

		public int GetNumberOfIssuesForUser(string taskId, string userName)
		{
			TaskBase task = progressHelper.GetTask(taskId);
			ChapterAssignment assignment = task.GetChapterAssignment(bookNum, userName, numChapters, true);
			// The Notes Assigned to Me check counts without an assignment. It and whole-book
			// assignments use the chapter 0 total; other assignments sum their own chapters.
			if (assignment == null && task.Type != TaskType.NotesAssignedToMeCheck)
				return 0;

			// For notes assigned to me, or when the user is assigned the whole book, count the issues
			// of all chapters.
			if (task.Type == TaskType.NotesAssignedToMeCheck || assignment == null ||
				assignment.Chapters.Count == numChapters)
				return GetNumberOfIssuesForTask(taskId, 0);

			return assignment.Chapters.Sum(chapterNum => GetNumberOfIssuesForTask(taskId, chapterNum));
		}

		/// <summary>
		/// Returns the number of issues for all tasks and checks in the stage for the chapter
		/// </summary>
		public int GetNumberOfIssuesInStage(string stageId, int chapterNum = 0)
		{
			if (!stageToTaskToChapterToIssueCountMap.TryGetValue(stageId,
				out Dictionary<string, Dictionary<int, int>> taskChapterIssueMap))
				return 0;

			int totalIssues = 0;
			foreach (Dictionary<int, int> map in taskChapterIssueMap.Values)
			{
				map.TryGetValue(chapterNum, out int issues);
				totalIssues += issues;
			}

			return totalIssues;
		}

		/// <summary>
		/// Gets the number of issues for the task (summed over all chapters). If a userName is passed
		/// in then it adds only the chapters for the given user.
		/// </summary>
		public int GetNumberOfIssuesForTask(TaskBase taskBase, string userName = null)
		{
			ChapterAssignment assignment = userName != null ?
				taskBase.GetChapterAssignment(bookNum, userName, numChapters, true) : null;
			return assignment == null ? GetNumberOfIssuesForTask(taskBase.Id) :
				assignment.Chapters.Sum(chapter => GetNumberOfIssuesForTask(taskBase.Id, chapter));
		}

		/// <summary>
		/// Gets the number of issues for the task (chapter 0 holds the sum over all chapters).
		/// A specific chapter can be requested using chapterNum.
		/// </summary>
		public int GetNumberOfIssuesForTask(string taskId, int chapterNum = 0)
		{
			// If the task id appears under more than one stage, only the first stage found is
			// read.
			var map = stageToTaskToChapterToIssueCountMap.Values.FirstOrDefault(
				stageMap => stageMap.ContainsKey(taskId));
			if (map == null)
				return 0;

			if (!map.TryGetValue(taskId, out Dictionary<int, int> chapterIssueCount))
				return 0;

			chapterIssueCount.TryGetValue(chapterNum, out int numIssues);
			return numIssues;
		}

		/// <summary>
		/// Gets the user's assignment for the task, limited to the chapters for which the task is
		/// currently available. Returns null if the task is not available to the user.
		/// </summary>
		public ChapterAssignment GetAvailableAssignment(Stage stage, TaskBase taskBase, string userName)
		{
			// Checks and tasks that can start immediately get the full assignment.
			if (taskBase is Check || (taskBase is Task && (taskBase as Task).Availability.CanStartImmediately()))
				return taskBase.GetChapterAssignment(bookNum, userName, numChapters, true);

			Task task = taskBase as Task;
			ChapterAssignment assignment = task.GetChapterAssignment(bookNum, userName, numChapters, true);
			if (assignment == null)
				return null;

			switch (task.Availability)
			{
				case AvailabilityType.AfterPreviousTaskForChapter:
					int taskIndex = stage.Tasks.IndexOf(task);

					ChapterAssignment newAssignment = new ChapterAssignment(userName, 0);
					// BinarySearch expects assignment.Chapters sorted in ascending order.
					newAssignment.Chapters = GetCompletedChaptersInPreviousTask(stage, taskIndex)
						.Where(chapterNum => assignment.Chapters.BinarySearch(chapterNum) >= 0).ToList();

					return newAssignment.Chapters.Count > 0 ? newAssignment : null;
				case AvailabilityType.AfterPreviousTaskForBook:
					int taskIndex2 = stage.Tasks.IndexOf(task);

					// The whole assignment is available only when the previous task is complete
					// for every chapter.
					return GetCompletedChaptersInPreviousTask(stage, taskIndex2).Count() != numChapters
						? null : assignment;
				case AvailabilityType.WhenStageIsComplete:
					return progressHelper.IsCompleteAtStage(task.PrerequisiteStageId, bookNum)
						? assignment : null;
				case AvailabilityType.WhenStageIsCompleteByChapter:
					ChapterAssignment newAssignment2 = new ChapterAssignment(userName, 0);
					newAssignment2.Chapters = GetCompletedChaptersInStage(task.PrerequisiteStageId)
						.Where(chapterNum => assignment.Chapters.BinarySearch(chapterNum) >= 0).ToList();

					return newAssignment2.Chapters.Count > 0 ? newAssignment2 : null;
			}

			// Any other availability type makes the task unavailable.
			return null;
		}

		public void InitializeChapterVerseStatus()
		{
			// Issue counts are kept; only failing stages, completion caches and chapter 0 totals
			// are rebuilt.
			chapterToFirstFailingStage.Clear();

			stageToNumberVersesCompleted.Clear();
			stageToCompletedChapters.Clear();

			// go through the stages and cache the info that we'll need
			for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
			{
				Stage stage = progressHelper.GetStage(stageIndex);
				List<int> chaptersList = new List<int>();

				// calc completed chapters (this can be slow)
				stageToNumberVersesCompleted[stageIndex] = progressHelper.CalcCompletedChaptersAndVerses(
					stageIndex, bookNum, chaptersList, out int _);
				stageToCompletedChapters[stageIndex] = chaptersList;

				// find first failing stage for each chapter (chapterToFirstFailingStage) and update each
				//   task's chapter 0 issue count
				if (!stageToTaskToChapterToIssueCountMap.TryGetValue(stage.Id,
					out Dictionary<string, Dictionary<int, int>> taskChapterIssueMap))
					continue;
				foreach (KeyValuePair<string, Dictionary<int,int>> taskIssues in taskChapterIssueMap)
				{
					Dictionary<int, int> chapterIssueMap = taskIssues.Value;

					// update task's chapter 0 issues index to sum of all chapters
					int totalIssues = 0;
					TaskBase taskBase = progressHelper.GetTask(taskIssues.Key);
					foreach (KeyValuePair<int, int> chapterIssues in chapterIssueMap)
					{
						int chapterNum = chapterIssues.Key;
						// Chapter 0 is skipped so the old total is not added into the new one.
						if (chapterNum == 0)
							continue;

						int numIssues = chapterIssues.Value;
						// Stages are visited in order, so the first index recorded is the
						// earliest. The Notes Assigned to Me check never makes a chapter fail.
						if (numIssues > 0 && !chapterToFirstFailingStage.ContainsKey(chapterNum) &&
							taskBase.Type != TaskType.NotesAssignedToMeCheck)
						{
							chapterToFirstFailingStage[chapterNum] = stageIndex;
						}
						totalIssues += numIssues;
					}
					chapterIssueMap[0] = totalIssues;
				}
			}
		}

		/// <summary>
		/// Calculates the chapters that are complete and sets them as complete in the progress file.
		/// Returns true if the status of at least one chapter changed. If hgRevId is null, the book is
		/// committed if it was modified and the revision of the repository's parent is used.
		/// </summary>
		public bool RecordCompletedChapters(string hgRevId = null)
		{
			// Don't record anything if user can't write to the directory
			if (!scrText.FileManager.IsWritable)
				return false;

			bool changedStatuses = false;

			for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
			{
				for (int chapterNum = 1; chapterNum <= numChapters; chapterNum++)
				{
					// see if we need to make a change in the completed chapter status
					bool isCompleteAtStage = progressHelper.IsCompleteAtStage(stageIndex, bookNum, chapterNum);
					bool chapterMayBeCompleted = ChapterMayBeCompleted(stageIndex, chapterNum);
					if (chapterMayBeCompleted && !isCompleteAtStage)
					{
						// The revision is resolved only once and then reused for every later
						// chapter and stage in this call.
						if (hgRevId == null)
						{
							VersionedText versionedText = VersioningManager.Get(scrText);
							string chapterBookFileName = scrText.Settings.BookFileName(bookNum, false);
							var statuses = Hg.Default.GetStatuses(scrText.Directory);
							foreach (KeyValuePair<string, Hg.FileStatus> status in statuses)
							{
								// Modified or unknown book files are committed first so the
								// recorded revision includes them. A failed commit stops recording
								// and returns false.
								if ((status.Value == Hg.FileStatus.Modified || status.Value == Hg.FileStatus.Unknown)
									&& status.Key.Equals(chapterBookFileName, StringComparison.OrdinalIgnoreCase)
									&& !versionedText.Commit(
										Localizer.Str("Record progress."), false, false))
								{
									Trace.TraceWarning("Unable to commit to repository: {0}", scrText.Name);
									return false;
								}
							}

							List<HgRevision> parents = Hg.Default.GetParents(versionedText.Repository);
							if (parents == null || parents.Count == 0)
								throw new ApplicationException("No Parent for current Repository");
							// The first parent's revision is recorded.
							hgRevId = parents[0].Id;
						}

						using (PersistedFileLock writeLock = progressHelper.UpdateLock(true)) // write lock
							progressHelper.SetChapterRevision(stageIndex, bookNum, chapterNum, hgRevId);

						changedStatuses = true;
					}
					else if (!chapterMayBeCompleted && isCompleteAtStage)
					{
						using (PersistedFileLock writeLock = progressHelper.UpdateLock(true)) // write lock
							progressHelper.SetChapterRevision(stageIndex, bookNum, chapterNum, "");
						changedStatuses = true;
					}
				}
			}

			if (changedStatuses)
				InitializeChapterVerseStatus(); // the chapters completed might have changed

			return changedStatuses;
		}

		/// <summary>
		/// Gets the tasks and checks available to the user (or to the whole team)
		/// </summary>
		public IEnumerable<TaskBase> GetTasksForUser(string userName)
		{
			// Once the Notes Assigned to Me check is yielded, no further checks are yielded in
			// this or any later stage. Tasks are still yielded.
			bool addedNotesAssignedToMe = false;

			// go through the stages in order and return the tasks and checks that are available
			for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
			{
				Stage stage = progressHelper.GetStage(stageIndex);

				foreach (Task task in stage.Tasks)
				{
					// Assignments to "Team" make an item available to every user.
					if (IsAvailable(task, userName) || IsAvailable(task, "Team"))
						yield return task;
				}

				// Checks are returned in their sort order; once the Notes Assigned to Me check has been
				// returned no further checks are returned
				foreach (Check check in stage.Checks.OrderBy(c => c.GetSortOrderValue()))
				{
					if (IsAvailable(check, userName) || IsAvailable(check, "Team"))
					{
						if (!addedNotesAssignedToMe)
						{
							if (check.Type == TaskType.NotesAssignedToMeCheck)
								addedNotesAssignedToMe = true;

							yield return check;
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the postponement of the check can be undone. It can't once the check's
		/// original stage is complete for this book.
		/// </summary>
		public bool CanUndoPostpone(Check check)
		{
			int orgStageIndex = progressHelper.GetStageIndexForTask(check.Id);

			// A negative index means the check is in no stage, so undoing is allowed.
			if (orgStageIndex >= 0 && progressHelper.IsCompleteAtStage(orgStageIndex, bookNum))
				return false;

			return true;
		}

		/// <summary>
		/// Removes the postponement of the check for this book from the progress file
		/// </summary>
		public void UndoPostpone(Check check)
		{
			using (progressHelper.UpdateLock(true)) // write lock
			{
				check.PostponedBooks.Remove(bookNum);
			}
		}

		/// <summary>
		/// Gets the formatted percent complete, completed verses, and total number of verses for a stage
		/// </summary>
		public string GetPercentCompleteFormatted(int stageIndex, out int completedVerses, out int totalNumberVerses)
		{
			string strPercent, translatedVerses = Localizer.Str("verses");

			// This needs InitializeChapterVerseStatus to have filled the stage. For example, 30 of
			// 120 verses gives "25% = 30/120 verses".
			completedVerses = stageToNumberVersesCompleted[stageIndex];
			totalNumberVerses = totalVerses;

			// format percentage (as a string) to no decimal points
			if (completedVerses == 0)
				strPercent = string.Format("0% = 0/{0} {1}", totalNumberVerses, translatedVerses);
			else if (completedVerses == totalNumberVerses)
				strPercent = string.Format("100% = {0} {1}", totalNumberVerses, translatedVerses);
			else
				strPercent = string.Format("{0}% = {1}/{2} {3}", MathUtils.CalcPercent(completedVerses,
					totalNumberVerses), completedVerses, totalNumberVerses, translatedVerses);

			return strPercent;
		}

		public List<int> GetCompletedChapters(int stageIndex)
		{
			return stageToCompletedChapters[stageIndex];
		}

		/// <summary>
		/// Creates a dictionary of stage id to the checks located at that stage. Checks postponed to a later
		/// stage are located there; checks with issues at a complete stage are located at the next
		/// incomplete stage.
		/// </summary>
		public Dictionary<string, List<Check>> FindStageLocationForChecks()
		{
			Dictionary<string, List<Check>> stageIdToChecksMap = new Dictionary<string, List<Check>>();

			// Stages are walked from last to first. For a complete stage, lastActiveStageIndex is
			// the next incomplete stage after it, or the last stage if there is none.
			int lastActiveStageIndex = progressHelper.StageCount - 1;

			for (int stageIndex = progressHelper.StageCount - 1; stageIndex >= 0; stageIndex--)
			{
				Stage stage = progressHelper.GetStage(stageIndex);
				bool stageIsComplete = GetNumberOfIssuesInStage(stage.Id) == 0;
				if(!stageIsComplete)
					lastActiveStageIndex = stageIndex;

				stageIdToChecksMap[stage.Id] = new List<Check>();
				foreach (Check check in stage.Checks)
				{
					// If a check has been already postponed, set to the stage that it's been postponed at
					if (check.PostponedBooks.TryGetValue(bookNum, out PostponedBook postponedBook) &&
							stageIdToChecksMap.ContainsKey(postponedBook.StageId))
					{
						stageIdToChecksMap[postponedBook.StageId].Add(check);
					}
					else if (stageIsComplete && GetNumberOfIssuesForTask(check.Id) > 0)
					{
						stageIdToChecksMap[progressHelper.GetStage(lastActiveStageIndex).Id].Add(check);
					}
					else
					{
						stageIdToChecksMap[stage.Id].Add(check);
					}
				}
			}

			return stageIdToChecksMap;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// This method figures out the chapters that the user needs to be able to edit for the active tasks.
		/// Assignments of the user to checks at a complete stage that no longer have issues are removed.
		/// </summary>
		private HashSet<int> GetRequiredChapterAccess(string userName, List<TaskBase> activeTasks)
		{
			List<ChapterAssignment> assignments = new List<ChapterAssignment>();
			foreach (string taskId in activeTasks.Select(t => t.Id))
			{
				TaskBase taskBase = progressHelper.GetTask(taskId);
				EditingRequiredItem requiredItem = taskBase.EditingRequiredList.FirstOrDefault();
				// Manual tasks that do not require editing Scripture text need no chapter access.
				if ((taskBase.Type == TaskType.ManualByBook || taskBase.Type == TaskType.ManualByChapter) &&
					(requiredItem == null ||
					requiredItem.Type != EditingRequiredType.ScriptureText))
					continue;

				Stage stage = progressHelper.GetStageFromTaskId(taskId);
				string stageId = stage.Id;
				if (taskBase is Check)
					stageId = FindStageLocationForCheck((Check)taskBase);

				// Need to clone it since chapters without issues may be removed from it
				ChapterAssignment assignment = (GetAvailableAssignment(stage, taskBase, userName))?.
					Clone() as ChapterAssignment;

				// Don't add if the task or check is not available for chapters of the book
				if (assignment == null)
					continue;

				// Issues are looked up at the stage where the task or check is located
				if (taskBase.Type == TaskType.ManualByBook && HasIssues(stageId, taskId))
					assignments.Add(assignment);
				else if (taskBase.Type == TaskType.ManualByChapter)
				{
					// The loop goes backwards so that RemoveAt does not skip entries.
					for (int i = assignment.Chapters.Count - 1; i >= 0; i--)
					{
						int chapterNum = assignment.Chapters[i];
						if (!HasIssues(stageId, taskId, chapterNum))
							assignment.Chapters.RemoveAt(i);
					}
					assignments.Add(assignment);
				}
				else
				{
					// At a complete stage without issues, the user's assignment is removed from
					// the progress data under a write lock rather than counted.
					if (progressHelper.IsCompleteAtStage(stageId, bookNum) && !HasIssues(stageId, taskId))
					{
						using (progressHelper.UpdateLock(true)) // write lock
							taskBase.RemoveChapterAssignment(bookNum, userName);
						continue;
					}

					assignments.Add(assignment);
				}
			}

			HashSet<int> requiredChapters = new HashSet<int>();
			foreach (ChapterAssignment assignment in assignments)
			{
				if (assignment == null)
					continue;

				foreach (int chapterNum in assignment.Chapters)
				{
					if (!requiredChapters.Contains(chapterNum))
						requiredChapters.Add(chapterNum);
				}
			}

			return requiredChapters;
		}

		/// <summary>
		/// Returns the id of the stage at which the check is located for this book
		/// </summary>
		private string FindStageLocationForCheck(Check check)
		{
			// This uses the same placement rules as FindStageLocationForChecks. It returns null
			// when the check belongs to no stage.
			int lastActiveStageIndex = progressHelper.StageCount - 1;

			for (int stageIndex = progressHelper.StageCount - 1; stageIndex >= 0; stageIndex--)
			{
				Stage stage = progressHelper.GetStage(stageIndex);
				bool stageIsComplete = GetNumberOfIssuesInStage(stage.Id) == 0;
				if(!stageIsComplete)
					lastActiveStageIndex = stageIndex;

				if (!stage.Checks.Contains(check))
					continue;

				if (check.PostponedBooks.TryGetValue(bookNum, out PostponedBook postponedBook) &&
					progressHelper.GetStageIndex(postponedBook.StageId) >= stageIndex)
					return postponedBook.StageId;

				if (stageIsComplete && GetNumberOfIssuesForTask(check.Id) > 0)
					return progressHelper.GetStage(lastActiveStageIndex).Id;

				return stage.Id;
			}

			return null;
		}

		/// <summary>
		/// Assigns checks that have issues but no assignments at stages complete for this book to the users
		/// of incomplete editing tasks
		/// </summary>
		private void HandleCheckAssignment()
		{
			// Don't do anything if the user can't write to the directory
			if (!scrText.FileManager.IsWritable)
				return;

			using (PersistedFileLock writeLock = progressHelper.UpdateLock(false)) // write lock
			{
				for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
				{
					Stage stage = progressHelper.GetStage(stageIndex);
					if (!progressHelper.IsCompleteAtStage(stage.Id, bookNum))
						continue;

					foreach (Check check in stage.Checks)
					{
						BookAssignments assignment = check.GetBookAssignments(bookNum);
						if (assignment != null && GetNumberOfIssuesForTask(check.Id) != 0 &&
							assignment.ChapterAssignments.Count == 0)
						{
							// This is recomputed for each check. Overlapping chapters between
							// users give null, and then nothing is assigned.
							var nonoverlappingAssignments = CreateNonoverlappingChapterAssignments(
								FindAssignmentsForIncompleteEditingTasks().ToList());
							if (nonoverlappingAssignments != null && nonoverlappingAssignments.Count > 0)
							{
								foreach (ChapterAssignment newAssignment in nonoverlappingAssignments)
								{
									// An assignment without a chapter string becomes a whole-book
									// assignment.
									assignment.ChapterAssignments.Add(
										!string.IsNullOrEmpty(newAssignment.ChaptersStr) ?
										new ChapterAssignment(newAssignment.ParatextUser,
										newAssignment.ChaptersStr) : new ChapterAssignment(
										newAssignment.ParatextUser, numChapters));
								}
								// Data is marked modified only when assignments were actually
								// added.
								writeLock.MarkDataModified();
							}
						}
					}
				}
			}
		}

		private IEnumerable<ChapterAssignment> FindAssignmentsForIncompleteEditingTasks()
		{
			for (int stageIndex = 0; stageIndex < progressHelper.StageCount; stageIndex++)
			{
				Stage stage = progressHelper.GetStage(stageIndex);
				if (progressHelper.IsCompleteAtStage(stage.Id, bookNum))
					continue;

				foreach (TaskBase task in stage.Tasks.Concat(stage.Checks).Where(
					t => t.EditingRequiredList.Exists(
					r => r.Type == EditingRequiredType.ScriptureText) && HasIssues(stage.Id, t.Id)))
				{
					BookAssignments assignments = task.GetBookAssignments(bookNum);
					if (assignments == null)
						continue;

					foreach (ChapterAssignment assignment in assignments.ChapterAssignments)
					{
						ChapterAssignment newAssignment = GetAvailableAssignment(stage, task,
							assignment.ParatextUser);
						// Assignments that name no user are dropped.
						if (newAssignment != null && newAssignment.ParatextUser != null)
							yield return newAssignment;
					}
				}
			}
		}

		/// <summary>
		/// Combines the assignments into one assignment per user with all of the user's chapters.
		/// </summary>
		/// <remarks>Returns null if the assignments are null or if chapters assigned to different users
		/// overlap.</remarks>
		private static List<ChapterAssignment> CreateNonoverlappingChapterAssignments(
			List<ChapterAssignment> assignments)
		{
			// Chapters of one user are merged without duplicates. Any chapter shared by two users
			// returns null. For example, A{1,2} and A{2,3} give A{1,2,3}, but A{1,2} with B{2,3}
			// gives null.
			if (assignments == null)
				return null;

			var userChapterUsageMap = new Dictionary<string, HashSet<int>>();
			foreach (ChapterAssignment assignment in assignments)
			{
				if (!userChapterUsageMap.ContainsKey(assignment.ParatextUser))
					userChapterUsageMap[assignment.ParatextUser] = new HashSet<int>();

				// Collect the chapters assigned to each user
				foreach (int chapterNum in assignment.Chapters)
					userChapterUsageMap[assignment.ParatextUser].Add(chapterNum);
			}

			// Check for overlap in chapters
			foreach (string userName in userChapterUsageMap.Keys)
			{
				// Give up if another user is assigned any of the same chapters
				if (userChapterUsageMap.Keys.Where(compareUser => compareUser != userName).Any(
					compareUser => userChapterUsageMap[userName].Overlaps(
					userChapterUsageMap[compareUser])))
					return null;
			}

			var combinedAssignments = new List<ChapterAssignment>();
			// Each user gets one assignment with all of their chapters
			foreach (string userName in userChapterUsageMap.Keys)
			{
				ChapterAssignment newAssignment = new ChapterAssignment();
				newAssignment.ParatextUser = userName;
				newAssignment.Chapters = userChapterUsageMap[userName].ToList();
				combinedAssignments.Add(newAssignment);
			}

			return combinedAssignments;
		}

		/// <summary>
		/// Determines if this TaskBase is available to the user according to assignments and completed stages.
		/// </summary>
		private bool IsAvailable(TaskBase taskBase, string userName)
		{
			// Anything that is neither a Task nor a Check is always available.
			if (!(taskBase is Task task))
			{
				if (!(taskBase is Check check))
					return true;

				ChapterAssignment assignment = check.GetChapterAssignment(bookNum, userName, numChapters, true);
				// A check needs an assignment, except Notes Assigned to Me. It is hidden when its
				// stage or postponed stage lies past the active stages, and it is shown only when
				// the user has issues in it.
				if (assignment == null && check.Type != TaskType.NotesAssignedToMeCheck)
					return false;

				// Don't show it if its stage comes after the active stages.
				if (progressHelper.GetStageIndexForTask(check.Id) > maxActiveStageIndex)
					return false;

				if (check.PostponedBooks.TryGetValue(bookNum, out PostponedBook postponedBook) &&
					progressHelper.GetStageIndex(postponedBook.StageId) > maxActiveStageIndex)
					return false;

				return GetNumberOfIssuesForUser(check.Id, userName) > 0;
			}

			ChapterAssignment taskAssignment = task.GetChapterAssignment(bookNum, userName, numChapters, true);
			if (taskAssignment == null)
				return false; // tasks not assigned to the user don't show up at all

			if (task.Availability.CanStartImmediately())
				return true;

			switch (task.Availability)
			{
				case AvailabilityType.WhenStageIsComplete: // if stage is fully complete
					// A project-level task becomes available once any planned book is complete at
					// the prerequisite stage.
					return task.Type == TaskType.ManualByProject ?
						progressHelper.PlannedBooks.SelectedBookNumbers.Any(
						n => progressHelper.IsCompleteAtStage(task.PrerequisiteStageId, n)) :
						progressHelper.IsCompleteAtStage(task.PrerequisiteStageId, bookNum);

				case AvailabilityType.AfterPreviousTaskForChapter:
				case AvailabilityType.AfterPreviousTaskForBook:
					// if task's preceding task is complete for this chapter
					Stage stage = progressHelper.GetStage(progressHelper.GetStageIndexForTask(task.Id));
					int taskIndex = stage.GetTaskIndex(task.Id);

					if (task.Availability == AvailabilityType.AfterPreviousTaskForChapter)
					{
						return IsPreviousTaskIsCompleteForSomeChapters(
							stage, taskIndex, taskAssignment);
					}
					else
					{
						return GetCompletedChaptersInPreviousTask(stage, taskIndex).Count() ==
							numChapters;
					}

				case AvailabilityType.WhenStageIsCompleteByChapter:
					// if the prerequisite stage is complete for some assigned chapters
					return IsStageCompleteForSomeChapters(task.PrerequisiteStageId, taskAssignment);
			}

			return true;
		}

		private IEnumerable<int> GetCompletedChaptersInPreviousTask(Stage stage, int taskIndex)
		{
			Task previousTask = progressHelper.GetPreviousTask(stage, taskIndex);
			// A previous task not assigned by chapter yields all chapters or none, depending on
			// its book-level completion.
			if (!previousTask.Type.AssignedByChapters())
			{
				if (previousTask.IsComplete(bookNum, 0))
				{
					for (int chapterNum = 1; chapterNum <= numChapters; chapterNum++)
						yield return chapterNum;
				}
				yield break;
			}

			for (int chapterNum = 1; chapterNum <= numChapters; chapterNum++)
			{
				if (previousTask.IsComplete(bookNum, chapterNum))
					yield return chapterNum;
			}
		}

		private IEnumerable<int> GetCompletedChaptersInStage(string stageId)
		{
			Stage stage = progressHelper.GetStage(stageId);
			int stageIndex = progressHelper.GetStageIndex(stage);

			for (int chapterNum = 1; chapterNum <= numChapters; chapterNum++)
			{
				if (progressHelper.IsCompleteAtStage(stageIndex, bookNum, chapterNum))
					yield return chapterNum;
			}
		}

		private bool IsPreviousTaskIsCompleteForSomeChapters(Stage stage, int taskIndex,
			ChapterAssignment assignment)
		{
			_ = stage.Tasks[taskIndex];
			Task previousTask = progressHelper.GetPreviousTask(stage, taskIndex);

			// no early chapter handling necessary for previous tasks that do not have chapters
			if (previousTask.Type != TaskType.ManualByChapter)
				return GetCompletedChaptersInPreviousTask(stage, taskIndex).Count() == numChapters;

			foreach (int chapterNum in assignment.Chapters)
			{
				// A chapter of the previous task counts as done when it has no issues.
				if (GetNumberOfIssuesForTask(previousTask.Id, chapterNum) == 0)
					return true;
			}

			return false;
		}

		private bool IsStageCompleteForSomeChapters(string stageId,
			ChapterAssignment assignment)
		{
			return GetCompletedChaptersInStage(stageId).Any(
				chapNum => assignment.Chapters.Contains(chapNum));
		}

		private void ClearResultsForTask(string stageId, string taskId)
		{
			if (stageToTaskToChapterToIssueCountMap.TryGetValue(stageId,
				out var taskToChapterMap))
			{
				taskToChapterMap.Remove(taskId);
			}
		}

		/// <summary>
		/// Caches the results at the stage. Check results are cached at the stage they were postponed to
		/// or, if they have issues at a stage that is already complete, at the first active stage.
		/// </summary>
		private void CacheResults(string stageId, TaskResultBase results)
		{
			string taskId = results.Task.Id;
			// Counts are cleared before adding, here and at any relocated stage, so re-caching
			// replaces counts instead of accumulating them.
			ClearResultsForTask(stageId, taskId);

			// Only checks can be postponed or need setup
			if (!results.Task.Type.IsManual())
			{
				// If a check was postponed for a certain book, start from the postponed check
				if ((results.Task as Check).PostponedBooks.TryGetValue(bookNum, out PostponedBook postponedBook))
				{
					stageId = postponedBook.StageId;
					ClearResultsForTask(stageId, taskId);
				}
				else if (progressHelper.IsCompleteAtStage(stageId, bookNum) && results.IssueCount > 0)
				{
					// If the check has issues at a stage that is already complete, cache them at the
					// first active stage (or the last stage if none is active)
					List<int> activeStages = ActiveStages.ToList();
					if (activeStages.Count == 0)
						stageId = progressHelper.Stages.Last().Id;
					else
						stageId = progressHelper.GetStage(activeStages[0]).Id;
					ClearResultsForTask(stageId, taskId);
				}

				if (((CheckResultBase)results).SetupNeeded)
				{
					checksNeedingSetup.Add(taskId);
					checkSetupMessage[taskId] = ((CheckResultBase)results).SetupMessage;
				}
				else
					checksNeedingSetup.Remove(taskId);
			}

			stageTaskIdToResultsMap[taskId] = results;

			// track how many issues for each chapter and any chapters with any issues
			IEnumerable<VerseRef> issueRefs = results.IssueRefs;
			if (issueRefs != null)
			{
				// Issues in chapters beyond numChapters are dropped.
				foreach (VerseRef vref in issueRefs.Where(r => r.ChapterNum <= numChapters))
					AddTaskIssue(stageId, taskId, vref.ChapterNum);
			}
		}

		/// <summary>
		/// Increases the stageToTaskToChapterToIssueCountMap by 1.
		/// </summary>
		private void AddTaskIssue(string stageId, string taskId, int chapterNum)
		{
			if (!stageToTaskToChapterToIssueCountMap.TryGetValue(stageId, out var taskToChapterMap))
			{
				stageToTaskToChapterToIssueCountMap[stageId] =
					taskToChapterMap = new Dictionary<string, Dictionary<int, int>>();
			}

			if (!taskToChapterMap.TryGetValue(taskId, out Dictionary<int, int> chapterIssueMap))
			{
				taskToChapterMap[taskId] = chapterIssueMap = new Dictionary<int, int>();
			}

			chapterIssueMap.TryGetValue(chapterNum, out int numIssues);
			chapterIssueMap[chapterNum] = numIssues + 1;
		}

		private void FindMissingChaptersVerses()
		{
			for (int chapter = 1; chapter <= numChapters; chapter++)
			{
				bool foundVerse = false;
				int lastVerse = scrText.Settings.Versification.GetLastVerse(bookNum, chapter);
				// A chapter with any missing verse is recorded. If no verse exists it is also a
				// missing chapter, and a chapter with no verses at all is only a missing chapter.
				for (int verse = 1; verse <= lastVerse; verse++)
				{
					if (!referencesInProj.VerseExists(VerseRef.GetBBBCCCVVV(bookNum, chapter, verse)))
						chaptersWithMissingVerses.Add(chapter);
					else
						foundVerse = true;
				}
				if (!foundVerse)
					missingChapters.Add(chapter);
			}
		}

		private void MarkAllChaptersToFailAtStage(string failingStageId, string taskId)
		{
			// One issue is added per verse, so a chapter of 25 verses fails with 25 issues.
			for (int chapter = 1; chapter <= numChapters; chapter++)
			{
				int lastVerse = scrText.Settings.Versification.GetLastVerse(bookNum, chapter);
				for (int verse = 1; verse <= lastVerse; verse++)
				{
					AddTaskIssue(failingStageId, taskId, chapter);
				}
			}
		}

		#endregion
	}
}
