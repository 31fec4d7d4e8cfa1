/*
 * Declares the JSON message shapes passed between C# and the web page: project and view requests,
 * footnotes, project listings and settings, licenses, folder listings, word lists and spelling,
 * project stages, task rows, parallel passages, user permissions and SLT data. Each member is a
 * public field with no logic. With Json.NET's default naming, the field names are the JSON keys,
 * so renaming one changes what the page must send or read. [Preserve(AllMembers = true)] keeps the
 * members through the Xamarin linker so that reflection-based serialization still finds them.
 */
using System.Collections.Generic;
using PTLite.jsInterops;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops {
	/// <summary>
	/// Base for requests naming a project and a view type; each subclass below adds one setting,
	/// such as zoom, a key/value state pair, a default interlinear model or the autocorrect flag.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class ProjectAndView {
		public string project;
		public string type;
	}
	/// <summary>
	/// Also derives from ProjectAndView, so it carries project and type along with the book's USFM
	/// text and the annotations flag.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class ProjectUsfm : ProjectAndView {
		public string usfm;
		public string book;
		public bool includeAnnotations;
	}
	[Preserve (AllMembers = true)]
	public class ProjectAndViewWithZoomValue : ProjectAndView {
		public double zoom;
	}
	[Preserve (AllMembers = true)]
	public class ProjectViewState : ProjectAndView {
		public string key;
		public string value;
	}
	[Preserve (AllMembers = true)]
	public class ProjectAndViewWithDefaultInterlinear : ProjectAndView {
		public string defaultInterlinear;
	}
	[Preserve (AllMembers = true)]
	public class ProjectAndViewWithAutoCorrectEnabled : ProjectAndView {
		public bool autoCorrectEnabled;
	}
	[Preserve (AllMembers = true)]
	public class ProjectMessage {
		public string project;
		public string message;
	}
	/// <summary>
	/// Both are empty subclasses of GenericProjectId, declared below them. They serialize the same
	/// project and id fields and differ only in C# type.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class ProjectAnnotationId : GenericProjectId { }
	[Preserve (AllMembers = true)]
	public class CommentId : GenericProjectId { }
	[Preserve (AllMembers = true)]
	public class GenericProjectId {
		public string project;
		public string id;
	}
	[Preserve (AllMembers = true)]
	public class FootnoteHtml {
		public string project;
		public string id;
		public string book;
		public string chapter;
		public string verse;
		public string html;
		public bool includeAnnotations;
	}
	[Preserve (AllMembers = true)]
	public class ProjectCollection {
		/// <summary>
		/// Starts as an empty list, so a new collection serializes as an empty array rather than
		/// null.
		/// </summary>
		public List<ProjectInfo> projects = new List<ProjectInfo>();
	}
	[Preserve (AllMembers = true)]
	public class ProjectInfo {
		public string name;
		public string id;
	}
	[Preserve (AllMembers = true)]
	public class AddressAndLabel {
		public string address;
		public string label;
	}
	[Preserve (AllMembers = true)]
	public class WifiDirectPermission {
		public string address;
		public bool allow;
		public bool cancel;
	}
	[Preserve (AllMembers = true)]
	public class ProjectSettingsRequest {
		public string project;
		public string book;
	}

	/// <summary>
	/// Inherits the identity and language fields of BaseProjectSettings and adds font,
	/// text-direction, format and permission flags. fontSize and fontSizeRaw are two separate ints,
	/// and nothing here ties them together.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class ScrTextSettings : BaseProjectSettings {
		public string fontFamily;
		public IEnumerable<string> allFontFamilies;
		public int fontSize;
		public int fontSizeRaw;
		public string fontFeatures;
		public string fallbackFontFamily;
		public string fontFullPath;
		public bool rightToLeft;
		public string usfmVersion;
		public string encoding;
		public string normalization;
		public bool editable;
		public bool amAdministrator;
		public bool isResourceProject;
		public bool hasValidLicense;
	}

	[Preserve (AllMembers = true)]
	public class BaseProjectSettings {
		public string fullName;
		public string shortName;
		public string guid;
		public string copyright;
		public string language;
		public string languageId;
		public string languageIso6393Code;
		public string versification;
		public string typeOfProject;
		public string baseProject;
	}

	[Preserve (AllMembers = true)]
	public class NewProjectSettings : BaseProjectSettings {
		public bool allowDerivedProjectRegistration;
	}

	[Preserve (AllMembers = true)]
	public class JSONProjectLicense {
		public bool isLimited;
		public bool isExpired;
		public bool isInvalid;
		public string projectId;
		public string registryId;
	}

	/// <summary>
	/// The folders and files arrays stay null unless the producer fills them, so readers must allow
	/// for a missing list.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class Folder {
		public string path;
		public string[] folders;
		public string[] files;
	}

	[Preserve (AllMembers = true)]
	public class WordListRequest {
		public string project;
		public string book;
		public string chapter;
		public string wordsFilter;
		public string versesFilter;
		public string textFilter;
	}

	/// <summary>
	/// Adds the target word to every WordListRequest field, so occurrences are requested under the
	/// same project, book, chapter and filters.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class WordOccurrenceRequest :WordListRequest {
		public string word;
	}

	[Preserve (AllMembers = true)]
	public class WordSpellingStatus {
		public string project;
		public string word;
		public string spellingStatus;
		public string correction;
	}

	[Preserve (AllMembers = true)]
	public class WordListEntry {
		public string spellingTagIcon;
		public string word;
		public int count;
		public string spellingStatus;
		public string correction;
	}

	[Preserve (AllMembers = true)]
	public class WordListVerseEntry {
		public string verseref;
		public string context;
	}

	/// <summary>
	/// A name and value paired with a list of stage options, each an id and a label.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class ProjectStages {
		public string name;
		public string value;
		public ProjectStage[] stages;
	}

	[Preserve (AllMembers = true)]
	public class ProjectStage {
		public string id;
		public string label;
	}

	/// <summary>
	/// Task rows share id, name and assignee. The subclasses record progress either as completed
	/// and assigned chapter int arrays against numberOfChapters, or as a single complete flag for a
	/// book or a project.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class MyTaskRowBase {
		public string id;
		public string name;
		public string assignedUserName;
	}

	[Preserve (AllMembers = true)]
	public class MyTaskRow :MyTaskRowBase {
		public string status;
		public string type;
		public string details;
	}

	[Preserve (AllMembers = true)]
	public class MyTaskRowManualByChapter : MyTaskRowBase {
		public int[] completedChapters;
		public int[] assignedChapters;
		public int numberOfChapters;
	}

	[Preserve (AllMembers = true)]
	public class MyTaskRowManualByBook : MyTaskRowBase {
		public bool complete;
	}

	[Preserve (AllMembers = true)]
	public class MyTaskRowManualByProject : MyTaskRowBase {
		public bool complete;
	}

	/// <summary>
	/// Extends ProjectBookChapterView with the task id, an action string and integer arguments for
	/// that action.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class UpdateTask : ProjectBookChapterView {
		public string id;
		public string action;
		public int[] actionArg;
	}

	[Preserve (AllMembers = true)]
	public class ParallelPassage {
		public string reference;
		public string fullHeadReference;
		public string[] verses;
		public string[] parallelWords;
	}

	[Preserve (AllMembers = true)]
	public class ParallelPassagesRequest {
		public string project;
		public string book;
		public string chapter;
		public string verse;
		public string versesFilter;
		public string passageStatusFilter;
	}

	/// <summary>
	/// This request pairs one passage with several projects; SingleParallelPassage below pairs one
	/// passage with a single project.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class ParallelPassageRequest {
		public string[] projects;
		public ParallelPassage passage;
	}

	public class SingleParallelPassage {
		public string project;
		public ParallelPassage passage;
	}

	public class ProjectImage {
		public string project;
		public string image;
	}

	[Preserve (AllMembers = true)]
	public class UserPermissions {
		public string regName;
		public string role;
		public bool allBooks;
		public string editableBooks;
		public string[] otherPermissions;
	}

	[Preserve (AllMembers = true)]
	public class ProjectUserPermissions {
		public string project;
		public UserPermissions[] permissions;
	}

	[Preserve (AllMembers = true)]
	public class ProjectUser {
		public string project;
		public string user;
	}

	[Preserve (AllMembers = true)]
	public class ProjectUserRole : ProjectUser {
		public string role;
	}

	/// <summary>
	/// Names separate NT and OT projects and a further glosses project for one book and chapter.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class SLTRequest {
		public string ntProject;
		public string otProject;
		public string book;
		public string chapter;
		public string additionalGlossesProject;
		public bool includeSearchData;
	}

	[Preserve (AllMembers = true)]
	public class SLTDataSearch {
		public string lemmaDB;
		public string lemmas;
		public string tagDB;
		public string tags;
	}

	/// <summary>
	/// Every payload field is a string, while search is a nested SLTDataSearch object left null
	/// unless set.
	/// </summary>
	[Preserve (AllMembers = true)]
	public class SLTData {
		public string usfm;
		public string lemmasTagsGlosses;
		public string textCommentary;
		public string tags;
		public string additionalGlosses;
		public SLTDataSearch search;
	}

	[Preserve (AllMembers = true)]
	public class SLTDictionaryData {
		public string dts;
		public string db;
		public string tags;
	}

	[Preserve (AllMembers = true)]
	public class SLTDictionaryFigure {
		public string dictionary;
		public string figure;
	}
}
