/*
 * Checks project-progress rules on a one-book project written into the test folder. It covers
 * which chapters count as complete at each stage, that the plan's update lock is released after a
 * failed save, and how a parallel passage's recorded state moves from not checked to outdated.
 * Every test calls Project first, which rewrites the settings, versification, book and plan files.
 */
using System;
using System.IO;
using Paratext.Data;
using Paratext.Data.ParallelPassages;
using Paratext.Data.ProjectProgress;
using Paratext.ParallelPassages.Filter;
using Paratext.ProjectProgress;
using SharedNonPortableTests.ParallelPassages;
using SIL.Scripture;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class ProgressRulesTests : ProjectFolderRulesTests
	{
		/// <summary>
		/// Writes a project named PRR with one book file and the given plan, then opens it. The
		/// book file is named book plus PRR.SFM, so book must carry the naming form's number
		/// prefix, such as 42MRK.
		/// </summary>
		ScrText Project(string book, string usfm, string plan = "<ProjectProgress />")
		{
			File.WriteAllText(Path.Combine(_folder, "Settings.xml"), "<ScriptureText><Name>PRR</Name><LanguageIsoCode>en:::</LanguageIsoCode><Versification>4</Versification>" +
				"<Naming PrePart=\"\" PostPart=\"PRR.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>");
			// Mark gets two chapters of two verses each, four verses in all, which is the
			// denominator of the 50% figure below.
			File.WriteAllText(Path.Combine(_folder, "custom.vrs"), "MRK 1:2 2:2\n");
			File.WriteAllText(Path.Combine(_folder, book + "PRR.SFM"), usfm);
			File.WriteAllText(Path.Combine(_folder, "ProjectProgress.xml"), plan);
			return new ScrText(_folder);
		}

		[Fact]
		public void AChapterIsCompleteAtAStageOnceNoTaskOfItOrAnEarlierStageHasIssuesInIt()
		{
			// The plan and the progress calls number Mark 41, while the naming form names its file
			// 42MRK.
			const int MRK = 41;
			ScrText scrText = Project("42MRK", "\\id MRK\n\\c 1\n\\p\n\\v 1 A.\n\\v 2 B.\n\\c 2\n\\p\n\\v 1 C.\n\\v 2 D.\n", "<ProjectProgress PlannedBooks=\"MRK\">" +
				"<Stage Id=\"draft\"><Task Id=\"draft\" Type=\"ManualByChapter\"><Done Book=\"41\" Chapter=\"1\" /></Task></Stage>" +
				"<Stage Id=\"check\"><Task Id=\"check\" Type=\"ManualByBook\" /></Stage></ProjectProgress>");
			var progress = new TaskAndCheckProgress(scrText, MRK);
			// Only chapter 1 has a Done entry for draft. GetFailingStage therefore gives stage 1
			// (check) for chapter 1 and stage 0 (draft) for chapter 2.
			Assert.Equal((true, false, 1, 0), (progress.ChapterMayBeCompleted(0, 1), progress.ChapterMayBeCompleted(0, 2), progress.GetFailingStage(1), progress.GetFailingStage(2)));

			Assert.True(progress.RecordCompletedChapters("rev1"));
			Assert.Equal((true, false, false), (scrText.Progress.IsCompleteAtStage(0, MRK, 1), scrText.Progress.IsCompleteAtStage(0, MRK, 2),
				scrText.Progress.IsCompleteAtStage(1, MRK, 1)));
			// Chapter 1 holds two of the four verses: 2/4 gives 50%.
			Assert.Equal("50% = 2/4 verses", progress.GetPercentCompleteFormatted(0, out _, out _));

			var draft = (Paratext.Data.ProjectProgress.Task)scrText.Progress.GetTask("draft");
			// Chapter 2 is marked on the task itself, then UpdateResults and a second
			// RecordCompletedChapters run before completion is read back. After that the whole
			// book is complete at draft, but not at check, which has no Done entry.
			draft.SetCompleteStatus(MRK, 2, true);
			progress.UpdateResults(draft, "draft");
			Assert.True(progress.RecordCompletedChapters("rev2"));
			Assert.Equal((true, false), (scrText.Progress.IsCompleteAtStage("draft", MRK), scrText.Progress.IsCompleteAtStage("check", MRK)));
		}

		[Fact]
		public void ThePlanIsUnlockedWhenItsSaveFails()
		{
			ProjectProgressInfo plan = ProjectProgressInfo.Load(Project("41MAT", "\\id MAT\n"));
			// A folder taking the plan file's name makes writing that file fail.
			File.Delete(Path.Combine(_folder, ProjectProgressInfo.FileName));
			Directory.CreateDirectory(Path.Combine(_folder, ProjectProgressInfo.FileName));
			Assert.ThrowsAny<Exception>(() => plan.UpdateLock(true).Dispose());
			// If the failed save had left the lock held, this second lock would wait forever. As a
			// background thread it cannot keep the test process alive, and Join gives it five
			// seconds.
			var other = new System.Threading.Thread(() => plan.UpdateLock().Dispose()) { IsBackground = true };
			other.Start();
			Assert.True(other.Join(5000));
		}

		[Fact]
		public void APassageMarkedFinishedIsOutdatedOnceItsTextChanges_OneWithoutTextOrBookCanNotBeMarked()
		{
			ScrText scrText = Project("41MAT", "\\id MAT\n\\c 3\n\\p\n\\v 1 John came.\n\\v 2 \n");
			var passage = new jsonInterops.ParallelPassage { reference = "MAT 3:1", verses = new[] { "MAT 3:1", "MRK 1:4" }, parallelWords = new string[2] }.FromParallelPassage();
			var outdated = new PassageStatusFilter(PassageStates.OutOfDate, false);
			outdated.Initialize(scrText);
			Assert.Equal(PassageStates.NotChecked, ParallelPassageStatuses.Get(scrText).GetPassageState(passage.FullHeadReference, passage.Verses));

			ParallelPassageStatuses.Get(scrText).SetPassageState(passage.FullHeadReference, passage.Verses, PassageStates.Ignored);
			Assert.Equal(PassageStates.Match, ParallelPassageStatuses.Get(scrText).GetPassageState(passage.FullHeadReference, passage.Verses));
			// The rewrite changes verse 1 and drops verse 2. The filter is initialized again so it
			// sees the new text, and the finished text stays readable as the previous version.
			File.WriteAllText(Path.Combine(_folder, "41MATPRR.SFM"), "\\id MAT\n\\c 3\n\\p\n\\v 1 John the Baptist came.\n");
			outdated.Initialize(scrText);
			Assert.True(outdated.Accept(passage));
			Assert.Equal("John came.", ParallelPassageStatuses.Get(scrText).GetPreviousPassageVersion(passage.FullHeadReference, passage.Verses).GetText());

			// Verse 2 no longer exists in the book, and the project has no Mark for the passage's
			// second verse. Both give states that cannot be set.
			PassageStates missing = ParallelPassageStatuses.Get(scrText).GetPassageState(new VerseRef("MAT 3:2", ScrVers.Original), passage.Verses);
			PassageStates noBook = ParallelPassageStatuses.Get(scrText).GetPassageState(passage.Verses[1], passage.Verses);
			Assert.Equal((PassageStates.MissingText, PassageStates.Untrained), (missing, noBook));
			Assert.False(ParallelPassageStatuses.IsSettableState(missing) || ParallelPassageStatuses.IsSettableState(noBook));
		}
	}
}
