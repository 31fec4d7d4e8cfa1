using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A project's plan and its progress, kept in its ProjectProgress.xml: the books planned, the stages with their tasks and
	/// checks (who is assigned to which chapters, what is done) and, for each stage and book, the revision at which each
	/// chapter was recorded complete (empty while it isn't).
	/// </summary>
	[XmlRoot("ProjectProgress")]
	public class ProjectProgressInfo
	{
		public const string FileName = "ProjectProgress.xml";

		/// <summary>The books planned, their ids with spaces between ("MAT MRK LUK").</summary>
		[XmlAttribute("PlannedBooks")]
		public string PlannedBooksStr = "";

		[XmlElement("Stage")]
		public List<Stage> Stages = new List<Stage>();

		[XmlIgnore]
		public ScrText ScrText { get; private set; }

		/// <summary>The project's plan (an empty plan when it has none).</summary>
		public static ProjectProgressInfo Load(ScrText scrText)
		{
			string path = Path.Combine(scrText.Directory, FileName);
			// ScrText is XmlIgnore'd, so it is set after reading. A plan not made by Load has
			// none, yet Save and chapter counts need it.
			ProjectProgressInfo info = Memento.FromXmlString<ProjectProgressInfo>(File.Exists(path) ? File.ReadAllText(path) : null);
			info.ScrText = scrText;
			return info;
		}

		/// <summary>Writes the plan and its progress to the project's folder.</summary>
		public void Save() => Memento.SetXml(this, Path.Combine(ScrText.Directory, FileName));

		/// <summary>
		/// Derived each time from PlannedBooksStr, which is what is saved. Runs of spaces are
		/// allowed, as empty ids are dropped.
		/// </summary>
		[XmlIgnore]
		public BookSet PlannedBooks => new BookSet(PlannedBooksStr.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Canon.BookIdToNumber));

		[XmlIgnore]
		public int StageCount => Stages.Count;

		/// <summary>
		/// An index out of range throws. The id lookups below give null or -1 instead.
		/// </summary>
		public Stage GetStage(int stageIndex) => Stages[stageIndex];

		public Stage GetStage(string stageId) => Stages.FirstOrDefault(s => s.Id == stageId);

		public int GetStageIndex(string stageId) => Stages.FindIndex(s => s.Id == stageId);

		public int GetStageIndex(Stage stage) => Stages.IndexOf(stage);

		/// <summary>The index of the stage holding the task or check (-1 when none does).</summary>
		public int GetStageIndexForTask(string taskId) => Stages.FindIndex(s => s.AllTasks.Any(t => t.Id == taskId));

		/// <summary>
		/// Throws when no stage holds the task, as the index is then -1.
		/// </summary>
		public Stage GetStageFromTaskId(string taskId) => Stages[GetStageIndexForTask(taskId)];

		public TaskBase GetTask(string taskId) => Stages.SelectMany(s => s.AllTasks).FirstOrDefault(t => t.Id == taskId);

		/// <summary>The task before a stage's task.</summary>
		public Task GetPreviousTask(Stage stage, int taskIndex) => (Task)stage.Tasks[taskIndex - 1];

		/// <summary>Whether some task or check has someone assigned to chapters of the book.</summary>
		public bool HasAssignmentInBook(int bookNum) =>
			Stages.SelectMany(s => s.AllTasks).Any(t => t.GetBookAssignments(bookNum)?.ChapterAssignments.Count > 0);

		/// <summary>The chapters the project's book has in the plan.</summary>
		int ChapterCount(int bookNum) => ScrText.GetLastChapterEditableByAnyUser(bookNum);

		/// <summary>Where the stage's chapters of the book were recorded complete (an empty status when none was).</summary>
		StageBookStatus GetBookProgress(int stageIndex, int bookNum) =>
			GetStage(stageIndex).Books.FirstOrDefault(b => b.BookNum == bookNum) ?? new StageBookStatus { BookNum = bookNum };

		/// <summary>
		/// An unknown stage id gives -1 and so false. At a known stage, a book of no chapters
		/// counts as complete.
		/// </summary>
		public bool IsCompleteAtStage(string stageId, int bookNum) => IsCompleteAtStage(GetStageIndex(stageId), bookNum);

		/// <summary>Whether every chapter of the book is recorded complete at the stage.</summary>
		public bool IsCompleteAtStage(int stageIndex, int bookNum) =>
			stageIndex >= 0 && Enumerable.Range(1, ChapterCount(bookNum)).All(c => IsCompleteAtStage(stageIndex, bookNum, c));

		public bool IsCompleteAtStage(int stageIndex, int bookNum, int chapterNum)
		{
			// A stage with no entry for the book gives a new empty status that isn't stored, so
			// reading adds nothing.
			List<string> chapters = GetBookProgress(stageIndex, bookNum).ChapterStatus;
			// Chapters past the end of the list are incomplete. chapterNum must be 1 or more.
			return chapterNum <= chapters.Count && !string.IsNullOrEmpty(chapters[chapterNum - 1]);
		}

		/// <summary>Fills <paramref name="completedChapters"/> with the book's chapters complete at the stage and returns their
		/// verses; <paramref name="totalVerses"/> is the verses of the whole book.</summary>
		public int CalcCompletedChaptersAndVerses(int stageIndex, int bookNum, List<int> completedChapters, out int totalVerses)
		{
			ScrVers versification = ScrText.Settings.Versification;
			int completedVerses = 0;
			totalVerses = 0;
			// completedChapters is added to, not cleared. Example: chapters of 10, 12 and 8 verses
			// with 1 and 3 complete add 1 and 3, return 18 and set totalVerses to 30.
			for (int chapter = 1; chapter <= ChapterCount(bookNum); chapter++)
			{
				totalVerses += versification.GetLastVerse(bookNum, chapter);
				if (!IsCompleteAtStage(stageIndex, bookNum, chapter))
					continue;
				completedChapters.Add(chapter);
				completedVerses += versification.GetLastVerse(bookNum, chapter);
			}
			return completedVerses;
		}

		/// <summary>Records the revision at which a chapter became complete at the stage ("" when it no longer is).</summary>
		public void SetChapterRevision(int stageIndex, int bookNum, int chapterNum, string hgRevId)
		{
			Stage stage = GetStage(stageIndex);
			StageBookStatus status = GetBookProgress(stageIndex, bookNum);
			// The book's status is stored only once a chapter is set. Contains compares by
			// reference, so a status already in Books isn't added twice.
			if (!stage.Books.Contains(status))
				stage.Books.Add(status);
			// Pads with incomplete entries. Example: chapter 5 on a two-entry list keeps the two,
			// adds two "", then sets the revision.
			while (status.ChapterStatus.Count < chapterNum)
				status.ChapterStatus.Add("");
			status.ChapterStatus[chapterNum - 1] = hgRevId ?? "";
		}

		/// <summary>The days the plan takes: each stage's verses of the planned books over their difficulty.</summary>
		[XmlIgnore]
		public double TotalDays => Enumerable.Range(0, StageCount).Sum(stage => PlannedBooks.SelectedBookNumbers.Sum(book =>
			Enumerable.Range(1, ChapterCount(book)).Sum(c => (double)ScrText.Settings.Versification.GetLastVerse(book, c)) / GetCalculatedDifficultyForStage(book, stage)));

		/// <summary>How hard the book is at the stage: the verses that make a day's work (every verse a day's work, as the plan
		/// names no other difficulty).</summary>
		public float GetCalculatedDifficultyForStage(int bookNum, int stageIndex) => 1f;

		/// <summary>A lock on the plan while it is changed: the plan is saved when it is released if its data was modified.</summary>
		public PersistedFileLock UpdateLock(bool dataModified = false) => new PersistedFileLock(this, dataModified);
	}

	/// <summary>Held while a project's plan is changed; saves the plan when disposed if its data was marked modified.</summary>
	public sealed class PersistedFileLock : IDisposable
	{
		readonly ProjectProgressInfo _info;
		bool _modified;

		internal PersistedFileLock(ProjectProgressInfo info, bool modified)
		{
			_info = info;
			_modified = modified;
			// Blocks until other threads release the plan; the same thread may take it again.
			// Dispose must run on this thread, as Monitor.Exit requires.
			System.Threading.Monitor.Enter(info);
		}

		public void MarkDataModified() => _modified = true;

		public void Dispose()
		{
			try
			{
				// If Save throws, the finally still releases the lock, and the exception goes on
				// to the caller.
				if (_modified)
					_info.Save();
			}
			finally
			{
				_modified = false;
				System.Threading.Monitor.Exit(_info);
			}
		}
	}

	/// <summary>A stage of the plan: its tasks and checks, and where each book's chapters were recorded complete.</summary>
	public class Stage
	{
		[XmlAttribute]
		public string Id;

		[XmlAttribute]
		public string Name;

		/// <summary>The stage's tasks (each a Task).</summary>
		[XmlElement("Task", typeof(Task))]
		public List<TaskBase> Tasks = new List<TaskBase>();

		[XmlElement("Check")]
		public List<Check> Checks = new List<Check>();

		[XmlElement("Progress")]
		public List<StageBookStatus> Books = new List<StageBookStatus>();

		/// <summary>
		/// Tasks come before checks, so a lookup by id finds a task before a check with the same
		/// id.
		/// </summary>
		internal IEnumerable<TaskBase> AllTasks => Tasks.Concat(Checks);

		public int GetTaskIndex(string taskId) => Tasks.FindIndex(t => t.Id == taskId);
	}

	/// <summary>A book at a stage: the revision at which each chapter was recorded complete (empty while it isn't).</summary>
	public class StageBookStatus
	{
		[XmlAttribute("Book")]
		public int BookNum;

		[XmlElement("Chapter")]
		public List<string> ChapterStatus = new List<string>();
	}
}
