using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectProgress;
using Paratext.Data.Users;
using PTLite.jsonInterops;
using SharedNonPortable;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region project progress and My Tasks
		/// <summary>The current user's tasks and checks in a book of a project.</summary>
		static MyTasksRowMapper MyTasks(string project, string book) => new MyTasksRowMapper(RegistrationInfo.DefaultUser.Name, project, book);

		/// <summary>The stages of the project's plan, each its id and name (null when the project has no plan).</summary>
		public virtual IEnumerable<Tuple<string, string>> GetProjectStages(string project)
		{
			// An unknown project, or a plan with no stages, gives null rather than an empty list.
			ProjectProgressInfo progress = ScrTextCollection.Find(project)?.Progress;
			return progress == null || progress.StageCount == 0 ? null : progress.Stages.Select(s => Tuple.Create(s.Id, s.Name)).ToList();
		}

		/// <summary>
		/// ToList reads the rows now.
		/// </summary>
		public virtual IEnumerable<MyTaskRowBase> GetMyTasksAndChecks(string project, string book) => MyTasks(project, book).GetMyTasksAndChecks().ToList();

		/// <summary>The next (or previous) planned book with assignments, or null.</summary>
		public virtual string GetNextBookWithMyTasks(string project, string book, bool forward) =>
			forward ? MyTasks(project, book).GetNextBookWithTasks() : MyTasks(project, book).GetPrevBookWithTasks();

		/// <summary>Marks chapters (the book, the project) of the user's task done or not by the action, and returns its row.</summary>
		public virtual MyTaskRowBase UpdateTask(string project, string book, string taskId, string action, int[] chapters) =>
			MyTasks(project, book).UpdateTask(taskId, action, chapters, out _);

		/// <summary>Counts the task's issues again and records the chapters it completes at their stage.</summary>
		public virtual void RefreshTasksAndChecksCaches(string project, string book, string taskId) => MyTasks(project, book).RefreshTasksAndChecksCaches(taskId);

		/// <summary>Writes the project's plan and its progress.</summary>
		public virtual void SaveTasks(string project) => ScrTextCollection.Get(project).Progress.Save();

		/// <summary>
		/// Whether the book is complete at the stage review mode restricts the project to (any book when review mode restricts it to
		/// no stage), or without a restriction at the plan's last stage.
		/// </summary>
		public virtual bool IsBookInCompletedStage(string project, string book, ReadOnlyLockStateJSON readonlyLockState)
		{
			ProjectProgressInfo progress = ScrTextCollection.Get(project).Progress;
			// The stage comes from the restriction naming this project. It is null when review
			// mode is off or has no entry for the project.
			string stage = readonlyLockState != null && readonlyLockState.enabled
				? readonlyLockState.restrictedStages?.FirstOrDefault(s => s.name == project)?.stage : null;
			// An empty stage means review mode restricts the project to no stage, so every book
			// counts as complete.
			if (stage == "")
				return true;
			// StageCount is checked before Last(), which throws on a plan with no stages; such a
			// plan never has a complete book.
			return progress.StageCount > 0 && progress.IsCompleteAtStage(stage ?? progress.Stages.Last().Id, Canon.BookIdToNumber(book));
		}
		#endregion
	}
}
