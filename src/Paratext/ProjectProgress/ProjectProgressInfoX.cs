/*
 * Extension methods on project progress data. Two lazy enumerators yield the task or check results
 * of one stage, skipping nulls and advancing an optional progress session once per item.
 * CalculateProgress turns the chapters completed by a date into a percentage of the planned days.
 * Completed days are weighted verse counts taken from revision history.
 */
using System;
using System.Collections.Generic;
using Paratext.Checks;
using Paratext.Data.ProjectProgress;
using Paratext.Data.Repository;
using PtxUtils.Progress;
using SIL.Reflection;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
	/// <summary>
	/// Extensions to the ProjectProgressInfo class
	/// </summary>
	public static class ProjectProgressInfoX
	{
		/// <summary>
		/// Gets the task results found for the specified stage and book
		/// </summary>
		public static IEnumerable<TaskResultBase> GetTaskResults(this ProjectProgressInfo info, int stageIndex,
			int bookNum, IProgressSession progressSession)
		{
			// Nothing runs until the caller enumerates; the session advances after each yield
			// resumes, so stopping early skips the last tick.
			var stage = info.GetStage(stageIndex);
			foreach (Task task in stage.Tasks)
			{
				var results = task.GetResults(info.ScrText, bookNum);
				if (results != null)
					yield return results;
				progressSession?.Incr(1);
			}
		}

		/// <summary>
		/// Gets the check results found for the specified stage and book
		/// </summary>
		public static IEnumerable<CheckResultBase> GetCheckResults(this ProjectProgressInfo info, int stageIndex,
			ChecksDataSource cds, IProgressSession progressSession)
		{
			var stage = info.GetStage(stageIndex);
			foreach (Check check in stage.Checks)
			{
				var results = CheckX.GetResults(check, cds);
				if (results != null)
					yield return results;
				progressSession?.Incr(1);
			}
		}

		/// <summary>
		/// Both totals are rounded to 2 places, away from zero; 10 done of 40 planned gives 25.
		/// Zero or negative planned days return 0 instead of dividing.
		/// </summary>
		public static float CalculateProgress(this ProjectProgressInfo info, HgRevisionCollection hgRevisionCollection,
			DateTime endDate)
		{
			float doneDaysRounded =
				(float)Math.Round(CompletedDaysToDate(info, hgRevisionCollection, endDate), 2, MidpointRounding.AwayFromZero);
			float plannedDaysRounded = (float)Math.Round(info.TotalDays, 2, MidpointRounding.AwayFromZero);
			if (plannedDaysRounded > 0)
				return 100f * doneDaysRounded / plannedDaysRounded;
			return 0f;
		}

		/// <summary>
		/// Sums over every stage and selected book; each chapter counts only if its recorded
		/// revision is in the collection and was committed at or before endDate.
		/// </summary>
		private static float CompletedDaysToDate(ProjectProgressInfo info, HgRevisionCollection allRevisions, DateTime endDate)
		{
			var completedDays = 0f;
			var versification = info.ScrText.Settings.Versification;

			for (var stageNum = 0; stageNum < info.StageCount; stageNum++)
			{
				foreach (var bookNumber in info.PlannedBooks.SelectedBookNumbers)
				{
					var difficulty = info.GetCalculatedDifficultyForStage(bookNumber, stageNum);

					// Called by name through reflection, so a renamed GetBookProgress fails only
					// at run time.
					var completedChapters =
						(StageBookStatus) ReflectionHelper.GetResult(info, "GetBookProgress", new object[] { stageNum, bookNumber });

					// Index ch stands for chapter ch + 1; a null status list makes the comparison
					// false, so that book adds nothing.
					for (var ch = 0; ch < completedChapters.ChapterStatus?.Count; ch++)
					{
						var mercRevId = completedChapters.ChapterStatus[ch];
						var revision = allRevisions[mercRevId];
						if (revision != null && revision.CommitTimeStamp.DateTime <= endDate)
						{
							// The chapter's verse count from the project versification, divided by
							// the stage difficulty: 25 verses at difficulty 2 adds 12.5.
							completedDays += (float)versification.GetLastVerse(bookNumber, ch + 1) / difficulty;
						}
					}
				}
			}

			return completedDays;
		}
	}
}
