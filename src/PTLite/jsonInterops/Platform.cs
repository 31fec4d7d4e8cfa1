/*
 * Defines the JSON shapes exchanged with the web view for global options, saved workspace and
 * panel state, projects, repositories, resources, languages, searches, checks, alerts and diff
 * requests. GlobalState is the root of the saved layout: its constructor builds three workspaces,
 * A, B and C, each holding panel states, and the ignored accessors read them back from the
 * workspaceState dictionary by key. SettingsAdapter reads and writes GlobalOption entries through
 * their key and currentValue.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	[Preserve(AllMembers = true)]
	public class GlobalOption
	{
		/// <summary>
		/// Matched by exact, case-sensitive string equality in SettingsAdapter.
		/// </summary>
		public string key;
		public string label;
		public string description;
		public GlobalOptionCategory category;
		public GlobalOptionContext context;
		/// <summary>
		/// Every option stores its value as a string, including booleans, which SettingsAdapter
		/// writes as "True" or "False".
		/// </summary>
		public string currentValue;
		public System.Collections.Generic.List<PTLite.jsonInterops.GlobalOptionValue> values;
		public GlobalOptionType type;
		public int priority;
	}

	public class GlobalOptionValue
	{
		public string label;
		public string value;
		public Dictionary<string, string> meta;
	}

	[Preserve(AllMembers = true)]
	public class GlobalState
	{
		public bool osKilledApp;
		public String activeWorkspace;

		/// <summary>
		/// Starts as an empty lock state, unlike WorkspaceState.readOnlyLockState, which starts
		/// null.
		/// </summary>
		public ReadOnlyLockStateJSON ReadOnlyLockState { get; set; } = new ReadOnlyLockStateJSON();

		public Dictionary<string, WorkspaceState> workspaceState = new Dictionary<string, WorkspaceState>();

		public GlobalState()
		{
			// The defaults are three workspaces named A, B and C with A active. Each has
			// activePanel "first", layout "2" and 15 panels set to MAT 1:1 with type "none".
			var workspaces = new[] { "A", "B", "C" };
			activeWorkspace = "A";
			foreach (string w in workspaces)
			{

				WorkspaceState ws = new WorkspaceState()
				{
					activePanel = "first",
					panelLayout = "2"
				};
				// Fifteen panel slots per workspace, so indexes 0 to 14 are valid on a new state.
				for (int p = 0; p < 15; p++)
				{

					ws.panelState.Add(new PanelStateJSON()
					{
						book = "MAT",
						chapter = "1",
						verse = "1",
						type = "none"
					});
				}
				workspaceState.Add(w, ws);
			}
		}

		/// <summary>
		/// Looks up activeWorkspace in the dictionary; a name not present throws
		/// KeyNotFoundException. JsonIgnore keeps these computed views out of the JSON.
		/// </summary>
		[JsonIgnore]
		public WorkspaceState CurrentActiveWorkspace => workspaceState[activeWorkspace];
		/// <summary>
		/// nameof(A) is the string "A", matching the key the constructor added.
		/// </summary>
		[JsonIgnore]
		public WorkspaceState A => workspaceState[nameof(A)];
		[JsonIgnore]
		public WorkspaceState B => workspaceState[nameof(B)];
		[JsonIgnore]
		public WorkspaceState C => workspaceState[nameof(C)];

	}

	[Preserve(AllMembers = true)]
	public class WorkspaceState
	{
		public String activePanel;
		public String panelLayout;

		public ReadOnlyLockStateJSON readOnlyLockState;

		public GridDimensions gridDimensions;

		public List<PanelStateJSON> panelState = new List<PanelStateJSON>();
	}

	[Preserve(AllMembers = true)]
	public class BookInfo
	{
		public string bookCode;
		public string bookName;

		public int bookNum;
		public int chaptersInBook;

		public BookInfo()
		{
		}

		/// <summary>
		/// Fills every field; the bookId argument is stored in bookCode.
		/// </summary>
		public BookInfo(string bookId, string bookName, int bookNum, int chaptersInBook)
		{
			bookCode = bookId;
			this.chaptersInBook = chaptersInBook;
			this.bookName = bookName;
			this.bookNum = bookNum;
		}
	}

	[Preserve(AllMembers = true)]
	public class Project
	{
		public String name;
		public String fullName;
		public String joinedName;
		public String joinedFullName;
		public bool isResourceProject;

		public String language;

		public Project()
		{
		}

		/// <summary>
		/// languageName is stored in the language field.
		/// </summary>
		public Project(string name, string fullName, string joinedName, string joinedFullName, bool isResourceProject,
			string languageName)
		{
			this.name = name;
			this.fullName = fullName;
			this.joinedName = joinedName;
			this.joinedFullName = joinedFullName;
			this.isResourceProject = isResourceProject;
			language = languageName;
		}
	}

	[Preserve(AllMembers = true)]
	public class RepoInfo : ProjectInfo
	{
		public bool newProject;
		public string lastSendReceiveDate;
		public bool isModified;
		public bool localOnly;
		public bool isHidden;

		public RepoInfo()
		{
		}

		/// <summary>
		/// name and id are inherited from ProjectInfo; newSR sets newProject and date sets
		/// lastSendReceiveDate.
		/// </summary>
		public RepoInfo(string projectName, string guid, bool newSR, string date, bool modified, bool localOnly,
			bool hidden)
		{
			this.name = projectName;
			this.id = guid;
			this.newProject = newSR;
			this.lastSendReceiveDate = date;
			this.isModified = modified;
			this.localOnly = localOnly;
			this.isHidden = hidden;
		}
	}

	[Preserve(AllMembers = true)]
	public class ResourceInfo
	{
		public string name;
		public string fullName;
		public string languageName;
		public bool installed;
		public bool hasUpdate;
		public string url;
		public bool isDictionary;

		public ResourceInfo()
		{
		}

		/// <summary>
		/// url and isDictionary keep their defaults, null and false, when this constructor is used.
		/// </summary>
		public ResourceInfo(string name, string fullName, string languageName, bool installed, bool hasUpdate)
		{
			this.name = name;
			this.fullName = fullName;
			this.languageName = languageName;
			this.installed = installed;
			this.hasUpdate = hasUpdate;
		}
	}
	[Preserve(AllMembers = true)]
	public class LocLanguageInfo
	{
		public string name;
		public string code;
		public bool beta;
		public int percentApproved;

		public LocLanguageInfo()
		{
		}

		public LocLanguageInfo(string name, string code, bool beta, int percentApproved)
		{
			this.name = name;
			this.code = code;
			this.beta = beta;
			this.percentApproved = percentApproved;
		}
	}

	[Preserve(AllMembers = true)]
	public class GridDimensions
	{
		public int[] rowHeights;
		public int[] colWidths;
	}

	[Preserve(AllMembers = true)]
	public class ReadOnlyLockStateJSON
	{
		public bool enabled;
		public long timestamp;
		public bool showNotes;
		public string password;
		public string reviewersName;
		public ProjectStageJSON[] restrictedStages;
	}

	[Preserve(AllMembers = true)]
	public class ProjectStageJSON
	{
		public string name;
		public string stage;
	}

	[Preserve(AllMembers = true)]
	public class PanelStateJSON
	{
		public string type;
		public string projectViewType;

		public string typeOfProject;
		public string versification;
		public String[] projects;

		/// <summary>
		/// A shortcut onto projects. Reading returns the first entry, or null when projects is null
		/// or empty. Setting replaces the whole array with a one-element array, so {"A","B"}
		/// becomes {"X"} after scrTextName = "X".
		/// </summary>
		[JsonIgnore]
		public String scrTextName
		{
			get
			{
				return projects?.FirstOrDefault();
			}
			set
			{
				projects = new[] { value };
			}
		}

		/// <summary>
		/// Write-only alias so incoming JSON with a scrTextName field still fills projects; for
		/// example, {"scrTextName":"ABC"} gives projects ["ABC"]. Having no getter, it adds nothing
		/// to serialized output.
		/// </summary>
		[JsonProperty(nameof(scrTextName))]
		private string scrTextNameAlternateSetter { set { scrTextName = value; } }

		public String fullName;
		public String book;
		public String chapter;
		public String verse;

		/// <summary>
		/// Typed as object, so it can carry any JSON value without a fixed C# type.
		/// </summary>
		public object projectFontInfo;

		public bool isResource;
		/// <summary>
		/// The @ prefix allows the C# keyword as a name; the JSON field is named readonly.
		/// </summary>
		public bool @readonly;
		public bool canEditNotes;
		public bool chapterPresent;
		public bool projectMissing;
		public bool loadingProject;
		public bool minimized;

		public object paneMeta;

		public double defaultZoom;
		public bool hideFootnoteCallers;
		public bool hideProjectNotes;
		public bool hideDerivedStatus;
		public bool hideSpellingStatus;
	}

	[Preserve(AllMembers = true)]
	public class SendReceiveRepo
	{
		public string source;
		public string scrTextName;
	}

	[Preserve(AllMembers = true)]
	public class Search
	{
		public String project;
		public String book;
		public String chapter;
		public String search;
		public SearchFilter filter;
		public SearchRestriction restriction;
		public bool matchCase;
		public bool onlyVerseText;
		public string[] bookList;
		public int limit;
	}


	[Preserve(AllMembers = true)]
	public class RunBasicChecks
	{
		public string project;
		public string[] checks;
		public string[] books;
		public int firstChapter;
		public int lastChapter;
	}

	/// <summary>
	/// Common fields for search and check results; CheckResult adds nothing to them.
	/// </summary>
	public class BaseResult
	{
		public string key;
		public string verseRef;
		public string message;
	}

	[Preserve(AllMembers = true)]
	public class SearchResult : BaseResult
	{
		public int indexOfVerseStart;
	}

	[Preserve(AllMembers = true)]
	public class CheckResult : BaseResult
	{
	}

	[Preserve(AllMembers = true)]
	public class CheckDefinition
	{
		public string name;
		public string label;
	}

	[Preserve(AllMembers = true)]
	public class AlertDetails
	{
		public string title;
		public string message;
		public string acceptLabel;
	}

	[Preserve(AllMembers = true)]
	public class InstallResource
	{
		public string project;
		public bool fromDBL;
	}

	/// <summary>
	/// Inherits project, book, chapter and view, and adds a target project and the two revision
	/// numbers to compare.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class UsxDiffRequest : ProjectBookChapterView
	{
		public string toProject;
		public int fromRev;
		public int toRev;
		public bool addIsDominant;
	}
}
