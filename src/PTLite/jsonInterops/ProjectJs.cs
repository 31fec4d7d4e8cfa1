/*
 * Defines the JSON shapes for chapter HTML requests and results, and a per-project device state
 * record.
 */
using System.Collections.Generic;
using PTLite.jsInterops;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops {
	[Preserve (AllMembers = true)]
	public class ProjectVerseRef {
		public string project;
		public string book;
		public string chapter;
		public ProjectViewType projectViewType;
		public string verseRef;
		public bool exact;
	}
	[Preserve (AllMembers = true)]
	public class ProjectString {
		public string project;
		/// <summary>
		/// The @ prefix lets the keyword string serve as the field name, so its JSON key is plain
		/// string.
		/// </summary>
		public string @string;
	}
	[Preserve (AllMembers = true)]
	public class HtmlChapterRequest : ProjectVerseRef {
		public string pane;
		/// <summary>
		/// Nullable bools tell an option missing from the JSON (null) apart from an explicit false.
		/// </summary>
		public bool? forceReadonly;
		public bool? showFootnoteCallers;
		public bool? includeAnnotations;
		public bool? showDerivedStatus;
		public bool? includeSpellingAnnotations;
	}
	[Preserve (AllMembers = true)]
	public class HtmlChapter {
		public string html;
		public string css;
	}
	[Preserve (AllMembers = true)]
	public class DeviceOnlyPersistedScrTextState {
		public double zoomLevel;
		public string defaultInterlinearModel;
		public List<ProjectAndEnabled> consultantNotesProjectsStateForProject = new List<ProjectAndEnabled>();
		/// <summary>
		/// Defaults to true, so JSON lacking this key leaves autocorrect on; the list and
		/// dictionary start empty rather than null.
		/// </summary>
		public bool autoCorrectEnabled = true;
		public Dictionary<string, string> values = new Dictionary<string, string> ();
	}
}
