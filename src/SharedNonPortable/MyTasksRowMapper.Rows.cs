using System.Linq;
using Paratext.Data.ProjectProgress;
using PTLite.jsonInterops;

namespace SharedNonPortable
{
	internal partial class MyTasksRowMapper
	{
		/// <summary>
		/// The row of My Tasks for a task or check of a stage assigned to a user: a check with its status, type and details; a
		/// task by chapter with the user's chapters and those done; a task by book or by project with whether it is done.
		/// </summary>
		private MyTaskRowBase CreateMyTaskRow(Stage stage, int indexInGroup, TaskBase taskBase, string userName)
		{
			MyTaskRowBase row;
			if (taskBase is Check check)
			{
				row = new MyTaskRow
				{
					status = TaskAndCheckProgress.GetStatusMessage(check, userName),
					type = check.TypeName,
					details = check.Details,
					name = check.GetDescription(ScrText),
				};
			}
			else
			{
				var task = (Task)taskBase;
				if (task.Type == TaskType.ManualByChapter)
				{
					// The user's own chapter assignment is tried first, then the "Team" one. With
					// neither, the row lists no chapters and keeps the given user name.
					ChapterAssignment assignment = task.GetChapterAssignment(BookNum, userName, NumChapters) ?? task.GetChapterAssignment(BookNum, "Team", NumChapters);
					// The shown user comes from the assignment found, so a Team assignment shows
					// its own user.
					userName = assignment?.ParatextUser ?? userName;
					int[] assigned = assignment?.Chapters.ToArray() ?? new int[0];
					row = new MyTaskRowManualByChapter
					{
						assignedChapters = assigned,
						completedChapters = assigned.Where(c => task.IsComplete(BookNum, c)).ToArray(),
						numberOfChapters = NumChapters,
					};
				}
				else if (task.Type == TaskType.ManualByBook)
					row = new MyTaskRowManualByBook { complete = task.IsComplete(BookNum) };
				else
					row = new MyTaskRowManualByProject { complete = task.IsComplete(BookNum) };
			}
			row.id = taskBase.Id;
			// Only check rows set a name above. Task rows fall back to the task's own name.
			row.name = row.name ?? taskBase.Name;
			row.assignedUserName = userName;
			return row;
		}
	}
}
