/*
 * Base class for check results tied to one book. It keeps the checks data source and book number
 * for subclasses, and reaches the project through that source. It builds the description from the
 * task cast to a check. Subclasses report setup state through SetupNeeded and SetupMessage, and
 * can call GenerateErrorsForAllVerses to flag every verse of the book.
 */
using Paratext.Data.ProjectProgress;

namespace Paratext.ProjectProgress
{
	public abstract class CheckResultBase : TaskResultBase
	{
		#region Members
		protected readonly Checks.ChecksDataSource cds;

		protected readonly int bookNum;
		#endregion

		/// <summary>
		/// Abstract function for each inheriting class to display the
		/// list of places still needing marked(red)/unmarked(green)
		/// in BE source window
		/// </summary>
		/// <param name="chapterNum">Chapter number to display</param>
		public abstract void ShowRemainingWork(int chapterNum = 0);
		#region Constructor
		/// <summary>
		/// Takes the book number from the data source, so cds cannot be null here, unlike in the
		/// ScrText property.
		/// </summary>
		protected CheckResultBase(Checks.ChecksDataSource cds, Data.ProjectProgress.Check check)
			: this(cds, cds.BookNum, check)
		{ }

		protected readonly string missingBackTranslationStr = NetLoc.Localizer.Str("Back translation project {0} is missing");
		protected readonly string missingBaseTranslationStr = NetLoc.Localizer.Str("Base project {0} is missing");
		protected readonly string biblicalTermsUnavailableStr = NetLoc.Localizer.Str("Biblical Terms list for project not available");

		protected CheckResultBase(Checks.ChecksDataSource cds, int bookNum, Data.ProjectProgress.Check check)
			: base(check)
		{
			this.cds = cds;
			this.bookNum = bookNum;
			// This is the default text; subclasses can replace it through the protected setter.
			SetupMessage = NetLoc.Localizer.Str("Setup required");
		}
		#endregion

		#region Properties
		/// <summary>
		/// Null when no data source was given.
		/// </summary>
		protected Data.ScrText ScrText => cds?.ScrText;

		/// <summary>
		/// Sealed, so subclasses cannot override it; the cast throws if Task is not a Check.
		/// </summary>
		public sealed override string Description => ((Data.ProjectProgress.Check)Task).GetDescription(ScrText);

		public bool SetupNeeded { get; protected set; }

		public string SetupMessage { get; protected set; }
		#endregion

		#region Methods
		/// <summary>
		/// Chapters and verses both start at 1, so chapter 0 and verse 0 are skipped; a book of 3
		/// chapters with 10 verses each adds 30 references.
		/// </summary>
		protected void GenerateErrorsForAllVerses(SIL.Scripture.ScrVers versification)
		{
			for (int chapter = 1; chapter <= versification.GetLastChapter(bookNum); chapter++)
			{
				for (int verse = 1; verse <= versification.GetLastVerse(bookNum, chapter); verse++)
				{
					issueRefs.Add(new SIL.Scripture.VerseRef(bookNum, chapter, verse, versification));
				}
			}
		}
		#endregion
	}
}
