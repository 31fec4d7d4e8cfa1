using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data.Checking;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>What a task or check of the plan is: a task done by hand (for each chapter, book or the whole project) or a
	/// check whose issues the project's data shows.</summary>
	public enum TaskType
	{
		/// <summary>
		/// ManualByChapter must stay first: it is default(TaskType), which Type gives for an
		/// unrecognized name. Names are stored, so renaming a member breaks existing plans.
		/// </summary>
		ManualByChapter, ManualByBook, ManualByProject, BasicCheck, SpellCheckUnknown, SpellCheckIncorrect, NoteCheck,
		DerivedProjectNoteCheck, SpellingNoteCheck, RenderingNoteCheck, NotesAssignedToMeCheck, BackTranslationChapterVerse,
		BackTranslationStatus, DerivedStatus, PassageCheck, InterlinearGlosses, BiblicalTermRenderings
	}

	/// <summary>When a task can be worked on.</summary>
	public enum AvailabilityType
	{
		/// <summary>
		/// Stored by name in the plan's XML, so renaming a member breaks reading existing plans.
		/// </summary>
		Immediately, WhenStageIsComplete, WhenStageIsCompleteByChapter, AfterPreviousTaskForChapter, AfterPreviousTaskForBook
	}

	/// <summary>What a task needs its users to be able to edit.</summary>
	public enum EditingRequiredType { ScriptureText }

	public static class TaskTypeExtensions
	{
		/// <summary>Whether a task of this type is done by hand (not a check).</summary>
		public static bool IsManual(this TaskType type) =>
			type == TaskType.ManualByChapter || type == TaskType.ManualByBook || type == TaskType.ManualByProject;

		/// <summary>Whether a task of this type is done chapter by chapter.</summary>
		public static bool AssignedByChapters(this TaskType type) => type == TaskType.ManualByChapter;

		public static bool CanStartImmediately(this AvailabilityType availability) => availability == AvailabilityType.Immediately;
	}

	/// <summary>A task or check of a stage: its id, name and type, who is assigned to which chapters of each book and what it
	/// needs its users to edit.</summary>
	public abstract class TaskBase
	{
		[XmlAttribute]
		public string Id;

		[XmlAttribute]
		public string Name;

		/// <summary>The type as the plan names it (a type this program doesn't know makes the task unrecognized).</summary>
		[XmlAttribute("Type")]
		public string TypeName;

		[XmlElement("Book")]
		public List<BookAssignments> BookAssignments = new List<BookAssignments>();

		[XmlElement("EditingRequired")]
		public List<EditingRequiredItem> EditingRequiredList = new List<EditingRequiredItem>();

		/// <summary>
		/// Enum.TryParse is case-sensitive here, so "manualByChapter" is unrecognized.
		/// </summary>
		[XmlIgnore]
		public bool IsUnrecognized => !System.Enum.TryParse(TypeName, out TaskType _);

		[XmlIgnore]
		public TaskType Type => System.Enum.TryParse(TypeName, out TaskType type) ? type : default;

		public BookAssignments GetBookAssignments(int bookNum) => BookAssignments.FirstOrDefault(b => b.BookNum == bookNum);

		/// <summary>
		/// The user's assignment in the book, with its chapters (all <paramref name="numChapters"/> when the user has the whole
		/// book); null when the user has none. A task of the whole project takes its assignment from any book when
		/// <paramref name="wholeProject"/>.
		/// </summary>
		public ChapterAssignment GetChapterAssignment(int bookNum, string userName, int numChapters, bool wholeProject = false)
		{
			// For a whole-project task asked with wholeProject, the first book's assignments serve
			// every book.
			BookAssignments book = wholeProject && Type == TaskType.ManualByProject ? BookAssignments.FirstOrDefault() : GetBookAssignments(bookNum);
			ChapterAssignment assignment = book?.ChapterAssignments.FirstOrDefault(a => a.ParatextUser == userName);
			// No chapters means the whole book, expanded into a new assignment: numChapters 3
			// gives chapters 1, 2 and 3. The stored assignment is unchanged.
			return assignment == null || assignment.Chapters.Count > 0 ? assignment : new ChapterAssignment(userName, numChapters);
		}

		public void RemoveChapterAssignment(int bookNum, string userName) =>
			GetBookAssignments(bookNum)?.ChapterAssignments.RemoveAll(a => a.ParatextUser == userName);
	}

	/// <summary>A task done by hand: when it can start, and the chapters (books, project) it was done for.</summary>
	public class Task : TaskBase
	{
		[XmlAttribute]
		public AvailabilityType Availability;

		/// <summary>The stage that must be complete first (for the availabilities that wait for a stage).</summary>
		[XmlAttribute]
		public string PrerequisiteStageId;

		[XmlElement("Done")]
		public List<CompletedChapter> Completed = new List<CompletedChapter>();

		/// <summary>Where a completion is kept: the chapter, the book (chapter 0) or the project (book 0) by the task's type.</summary>
		CompletedChapter Find(int bookNum, int chapterNum)
		{
			// Keys completions by type: ManualByProject as (0, 0), ManualByBook as (book, 0),
			// others as (book, chapter). A miss gives an unstored entry, so Contains tells done
			// from not done.
			if (Type == TaskType.ManualByProject)
				bookNum = 0;
			if (Type != TaskType.ManualByChapter)
				chapterNum = 0;
			return Completed.FirstOrDefault(c => c.BookNum == bookNum && c.ChapterNum == chapterNum) ??
				new CompletedChapter { BookNum = bookNum, ChapterNum = chapterNum };
		}

		/// <summary>
		/// Contains compares by reference; Find returns the stored instance when there is one.
		/// </summary>
		public bool IsComplete(int bookNum, int chapterNum = 0) => Completed.Contains(Find(bookNum, chapterNum));

		public void GetStatus(int bookNum, int chapterNum, out string user, out DateTime date, out bool complete)
		{
			CompletedChapter done = Find(bookNum, chapterNum);
			(user, date, complete) = (done.User, done.Date, Completed.Contains(done));
		}

		/// <summary>Marks the chapter (book, project) done or not, by whom and when (the current user now, unless told).</summary>
		public void SetCompleteStatus(int bookNum, int chapterNum, bool complete, string user = null, DateTimeOffset date = default)
		{
			CompletedChapter done = Find(bookNum, chapterNum);
			// Removing first keeps at most one entry per key. Removing an unstored entry does
			// nothing.
			Completed.Remove(done);
			if (complete)
			{
				// A given date keeps its clock time and drops its offset; with none, local now is
				// used. A book task's chapter marks the whole book.
				Completed.Add(new CompletedChapter { BookNum = done.BookNum, ChapterNum = done.ChapterNum, User = user ?? Users.RegistrationInfo.UserName,
					Date = date == default ? DateTime.Now : date.DateTime });
			}
		}

		public void SetCompleteStatus(int bookNum, bool complete) => SetCompleteStatus(bookNum, 0, complete);

		public void SetCompleteStatus(bool complete) => SetCompleteStatus(0, 0, complete);

		/// <summary>
		/// Completion is shared by all users, so this is IsComplete whoever asks.
		/// </summary>
		public bool IsCompleteForUser(int bookNum, int chapterNum, int numChapters, string userName) => IsComplete(bookNum, chapterNum);

		/// <summary>
		/// True for numChapters 0. For a book or project task every chapter maps to one entry, so
		/// the result is all or none.
		/// </summary>
		public bool IsCompleteForAllChapters(int bookNum, int numChapters) => Enumerable.Range(1, numChapters).All(c => IsComplete(bookNum, c));

		/// <summary>The chapters the user may mark now: those available, else (not assigned) all of the book.</summary>
		static IEnumerable<int> Eligible(int numChapters, ChapterAssignment assignment, ChapterAssignment availableAssignment) =>
			availableAssignment?.Chapters ?? (assignment == null ? Enumerable.Range(1, numChapters) : Enumerable.Empty<int>());

		/// <summary>The first chapter the user may mark that isn't done (-1 when none).</summary>
		public int FindNextChapterToComplete(BookPriority book, int numChapters, ChapterAssignment assignment, ChapterAssignment availableAssignment) =>
			Eligible(numChapters, assignment, availableAssignment).Where(c => !IsComplete(book.BookNum, c)).DefaultIfEmpty(-1).First();

		/// <summary>Marks the next chapter done and returns it (-1 when none is left).</summary>
		public int SetNextChapterComplete(int bookNum, int numChapters, ChapterAssignment assignment, ChapterAssignment availableAssignment)
		{
			// Chapters come from availableAssignment when given. Otherwise the whole book is used
			// if the user has no assignment, else none, giving -1.
			int chapterNum = FindNextChapterToComplete(new BookPriority(bookNum), numChapters, assignment, availableAssignment);
			if (chapterNum != -1)
				SetCompleteStatus(bookNum, chapterNum, true);
			return chapterNum;
		}

		/// <summary>Marks the last done chapter of the user's (all when none) not done and returns it (-1 when none was done).</summary>
		public int ClearLastCompletedChapter(int bookNum, int numChapters, ChapterAssignment assignment)
		{
			// Uses the user's assigned chapters when there are any, else the whole book. The
			// highest one done is cleared.
			int chapterNum = (assignment?.Chapters.Count > 0 ? assignment.Chapters : Enumerable.Range(1, numChapters))
				.Where(c => IsComplete(bookNum, c)).DefaultIfEmpty(-1).Max();
			if (chapterNum != -1)
				SetCompleteStatus(bookNum, chapterNum, false);
			return chapterNum;
		}

		/// <summary>The book's chapters not done yet, as the task's issues (all of them while the book or project isn't done).</summary>
		public TaskResultBase GetResults(ScrText scrText, int bookNum)
		{
			var results = new ManualTaskResult(this);
			// One issue at verse 1 of each chapter not done. For a book or project task that is
			// every chapter or none.
			for (int chapter = 1; chapter <= scrText.GetLastChapterEditableByAnyUser(bookNum); chapter++)
			{
				if (!IsComplete(bookNum, chapter))
					results.Add(new VerseRef(bookNum, chapter, 1, scrText.Settings.Versification));
			}
			return results;
		}

		sealed class ManualTaskResult : TaskResultBase
		{
			public ManualTaskResult(Task task) : base(task)
			{
			}

			public void Add(VerseRef vref) => issueRefs.Add(vref);

			public override string Description => Task.Name;
		}
	}

	/// <summary>A chapter (book, project) a task was done for, by whom and when.</summary>
	public class CompletedChapter
	{
		[XmlAttribute("Book")]
		public int BookNum;

		[XmlAttribute("Chapter")]
		public int ChapterNum;

		[XmlAttribute]
		public string User;

		[XmlAttribute]
		public DateTime Date;
	}

	/// <summary>A check of the plan: its details (the basic check, tags or project it looks at) and the books whose check was
	/// postponed to a later stage.</summary>
	public class Check : TaskBase
	{
		[XmlAttribute]
		public string Details = "";

		[XmlIgnore]
		public Dictionary<int, PostponedBook> PostponedBooks = new Dictionary<int, PostponedBook>();

		[XmlElement("Postponed")]
		public PostponedBook[] PostponedArray
		{
			get => PostponedBooks.Values.ToArray();
			// Keyed by book: two Postponed elements for one book make ToDictionary throw. A null
			// array gives none.
			set => PostponedBooks = (value ?? new PostponedBook[0]).ToDictionary(p => p.BookNum);
		}

		/// <summary>The basic check a check of type BasicCheck runs: the one its details name.</summary>
		[XmlIgnore]
		public Enum<CheckType> BasicCheckType => new Enum<CheckType>(Details);

		public string GetDescription(ScrText scrText) => string.IsNullOrEmpty(Name) ? TypeName : Name;
	}

	/// <summary>A book whose check waits for a later stage.</summary>
	public class PostponedBook
	{
		[XmlAttribute("Book")]
		public int BookNum;

		[XmlAttribute]
		public string StageId;
	}

	/// <summary>Who is assigned to a task or check in a book.</summary>
	public class BookAssignments
	{
		[XmlAttribute("Num")]
		public int BookNum;

		[XmlElement("Assign")]
		public List<ChapterAssignment> ChapterAssignments = new List<ChapterAssignment>();
	}

	/// <summary>A user (or "Team") assigned to chapters of a book (no chapters: the whole book).</summary>
	public class ChapterAssignment : ICloneable
	{
		[XmlAttribute("User")]
		public string ParatextUser;

		/// <summary>The chapters, in order.</summary>
		[XmlIgnore]
		public List<int> Chapters = new List<int>();

		public ChapterAssignment()
		{
		}

		/// <summary>An assignment of the chapters of a list such as "1 2 5".</summary>
		public ChapterAssignment(string paratextUser, string chaptersStr)
		{
			ParatextUser = paratextUser;
			ChaptersStr = chaptersStr;
		}

		/// <summary>An assignment of the chapters 1 to <paramref name="numChapters"/>.</summary>
		public ChapterAssignment(string paratextUser, int numChapters)
		{
			ParatextUser = paratextUser;
			// numChapters 0 gives no chapters, which elsewhere means the whole book. A negative
			// count throws.
			Chapters = Enumerable.Range(1, numChapters).ToList();
		}

		/// <summary>The chapters with spaces between, as the project's users file lists them.</summary>
		[XmlAttribute("Chapters")]
		public string ChaptersStr
		{
			get => string.Join(" ", Chapters);
			// Null gives none. Chapters are sorted with duplicates kept, so "3 1 3" gives 1, 3, 3.
			// A non-number makes int.Parse throw.
			set => Chapters = (value ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).OrderBy(c => c).ToList();
		}

		/// <summary>
		/// Built from the string, so the copy's chapter list is its own.
		/// </summary>
		public object Clone() => new ChapterAssignment(ParatextUser, ChaptersStr);
	}

	/// <summary>What a task needs its users to be able to edit.</summary>
	public class EditingRequiredItem
	{
		[XmlAttribute]
		public EditingRequiredType Type;
	}

	/// <summary>The book a task's next chapter is looked for in.</summary>
	public class BookPriority
	{
		public BookPriority(int bookNum)
		{
			BookNum = bookNum;
		}

		public int BookNum { get; }
	}

	/// <summary>The issues a task or check has in a book: one verse for each.</summary>
	public abstract class TaskResultBase
	{
		protected readonly List<VerseRef> issueRefs = new List<VerseRef>();

		protected TaskResultBase(TaskBase task)
		{
			Task = task;
		}

		public TaskBase Task { get; }

		public abstract string Description { get; }

		public IEnumerable<VerseRef> IssueRefs => issueRefs;

		public int IssueCount => issueRefs.Count;
	}
}
