/*
 * Decides which chapters of one book the current user may mark complete for a task, and reads or
 * writes their completion through that task. The constructor records which chapters are already
 * complete. From the user's assignment and the part of it still available, it then builds a fixed
 * set of enabled chapters that nothing updates later. Status reads add a Disabled flag for
 * chapters outside that set, and writes skip them, so bulk select and clear touch only enabled
 * chapters.
 */
using System;
using System.Collections.Generic;
using Paratext.Data.ProjectProgress;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
	public class ChapterCompletionHelper
	{
		readonly HashSet<int> completedChaptersSet = new HashSet<int>();
		readonly HashSet<int> assignedToUser = new HashSet<int>();
		readonly Task task;
		readonly ChapterAssignment assignment;
		readonly ChapterAssignment availableAssignment;
		// ReSharper disable once InconsistentNaming
		readonly int bookNum;
		readonly int numChapters;

		public ChapterCompletionHelper
		(
			int bookNum,
			int numChapters,
			Task task,
			ChapterAssignment assignment,
			ChapterAssignment availableAssignment
		) {
			this.task = task;
			this.assignment = assignment;
			this.availableAssignment = availableAssignment;
			this.bookNum = bookNum;
			this.numChapters = numChapters;

			for (var i = 1; i <= numChapters; i++)
			{
				if (task.IsComplete(bookNum, i))
				{
					completedChaptersSet.Add(i);
				}
			}

			// This block is skipped only when the user has an assignment, none of it is still
			// available and no chapter is complete, which leaves every chapter disabled. Example:
			// 5 chapters, assignment {2,3}, no available assignment, chapters 1 and 3 complete:
			// the second branch enables only 3. An empty assignment chapter list would enable both
			// 1 and 3.
			if (assignment == null || availableAssignment != null || completedChaptersSet.Count != 0)
			{
				if (assignment != null && availableAssignment != null)
				{
					// Assigned and still available
					foreach (var i in availableAssignment.Chapters)
					{
						assignedToUser.Add(i);
					}
				}
				else if (assignment != null)
				{
					// Assigned but not available, meaning it is completed
					foreach (var i in completedChaptersSet)
					{
						// show completed chapters assigned to the user
						if (assignment.Chapters.Count == 0 || assignment.Chapters.Contains(i))
						{
							assignedToUser.Add(i);
						}
					}
				}
				else
				{
					// Not assigned
					for (var i = 1; i <= numChapters; i++)
					{
						assignedToUser.Add(i);
					}
				}
			}
		}

		public bool IsDisabled(int chapterNum)
		{
			return !assignedToUser.Contains(chapterNum);
		}

		public ChapterStatus GetChapterStatus(int chapterNum)
		{
			task.GetStatus(bookNum, chapterNum, out _, out _, out var result);
			// The third out value of GetStatus decides Selected, and Disabled is OR'd in as a
			// separate bit, so callers test it with a bitwise AND.
			var status = result ? ChapterStatus.Selected : ChapterStatus.Unselected;

			if (!assignedToUser.Contains(chapterNum))
			{
				status |= ChapterStatus.Disabled;
			}

			return status;
		}

		public void SetChapterStatus(int chapterNum, ChapterStatus status)
		{
			if (assignedToUser.Contains(chapterNum))
			{
				// Only an exact Selected value marks the chapter complete; Unselected, or any
				// value also carrying Disabled, clears it.
				task.SetCompleteStatus(bookNum, chapterNum, status == ChapterStatus.Selected, null, new DateTimeOffset());
			}
		}

		public int AddNextChapter()
		{
			return task.SetNextChapterComplete(bookNum, numChapters, assignment, availableAssignment);
		}

		public int RemoveLastSelectedChapter()
		{
			return task.ClearLastCompletedChapter(bookNum, numChapters, assignment);
		}

		public void AddAllEligibleChapters()
		{
			for (var i = 1; i <= numChapters; i++)
			{
				if ((GetChapterStatus(i) & ChapterStatus.Disabled) == 0)
				{
					SetChapterStatus(i, ChapterStatus.Selected);
				}
			}
		}

		public void RemoveAllEligibleChapters()
		{
			for (var i = 1; i <= numChapters; i++)
			{
				if ((GetChapterStatus(i) & ChapterStatus.Disabled) == 0)
				{
					SetChapterStatus(i, ChapterStatus.Unselected);
				}
			}
		}
	}
}
