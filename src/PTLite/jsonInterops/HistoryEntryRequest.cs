/*
 * JSON shapes passed between the web view and C# for history queries, registration, app and
 * project metadata, project listing options, and notes, tag and send/receive requests. A
 * HistoryEntryRequest names a project, narrows it by book and chapter filter arrays and carries an
 * integer distanceFromTip. Each HistoryEntry describes one change with its date, users, books and
 * revision.
 */
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	[Preserve(AllMembers = true)]
	public class HistoryEntryRequest
	{
		public string project;
		public string[] bookFilter;
		public string[] chapterFilter;
		public int distanceFromTip;
	}

	[Preserve(AllMembers = true)]
	public class HistoryEntry
	{
		public string date;
		public string users;
		public string changeDescription;
		public Book[] books;
		public Rev rev;
	}

	[Preserve(AllMembers = true)]
	public class Book
	{
		public string bookName;
		public string bookId;
		public int bookNum;
		public bool oldTestament;
		public bool newTestament;
	}

	[Preserve(AllMembers = true)]
	public class Rev
	{
		public int rev;
		/// <summary>
		/// Holds the revision number plus an array of parent revision numbers.
		/// </summary>
		public int[] parents;
	}

	[Preserve(AllMembers = true)]
	public class RegistrationDetails
	{
		public string name;
		public string code;
		public string email;
		public bool translatorTier;
	}

	[Preserve(AllMembers = true)]
	public class AppInfo
	{
		public string packageName;
		public string packageVersion;
		public int webViewWidth;
		public int webViewHeight;
	}

	[Preserve(AllMembers = true)]
	public class ProjectMeta
	{
		public int numberOfProjects;
		public int numberOfProjectsAndResources;
		public bool readOnlyLockEnabled;
		public string readOnlyLockPassword;
	}

	/// <summary>
	/// The blank line below does not detach the attribute; it still applies to GetProjectsOptions.
	/// </summary>
	[Preserve(AllMembers = true)]

	public class GetProjectsOptions
	{
		public bool includeResources;
		public bool includeConsultantNotes;
		public bool includeMarbleResources;
		public bool preventJoin;
		public string activeProject;
	}

	[Preserve(AllMembers = true)]
	public class SendReceiveDataRequest
	{
		public string source;
		public string param;
	}

	[Preserve(AllMembers = true)]
	public class NotesDataRequest
	{
		public string filter;
		public string tagFilter;
		public string locationFilter;
		public string textFilter;
		/// <summary>
		/// Filters are plain strings, and book, chapter and verse are strings too rather than
		/// numbers.
		/// </summary>
		public string[] projects;
		public string book;
		public string chapter;
		public string verse;
	}

	[Preserve(AllMembers = true)]
	public class ProjectTagsDataRequest
	{
		public bool includeConflict;
		public bool includeSpelling;
		public bool includeBiblicalTerm;
		public string[] projects;
	}

	[Preserve(AllMembers = true)]
	public class NavigateAction
	{
		public string action;
		public string project;
	}
}
