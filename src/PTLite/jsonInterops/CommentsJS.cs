/*
 * Plain data shapes for project notes and translation-status annotations exchanged as JSON with
 * the web view. Preserve keeps their members from being stripped by the Xamarin linker.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	[Preserve(AllMembers = true)]
	public class BaseAnnotationJS
	{
		public string verseRef;
		public string contextBefore;
		public string selectedText;
		public string contextAfter;
	}

	[Preserve(AllMembers = true)]
	public class TranslationStatusJS : BaseAnnotationJS
	{
		public string status;
		public string icon;
	}

	[Preserve(AllMembers = true)]
	public class CommentsJS : BaseAnnotationJS
	{
		public string commentId;
		public string threadId;
		public string scrTextName;
		public bool userCanResolve;
		public bool isConsultantNote;
		public string fontFamily;
		public string fontSize;
		/// <summary>
		/// The lists start empty, so a newly built object serializes them as [] instead of null.
		/// </summary>
		public List<TagInfoJS> allTags = new List<TagInfoJS>();
		public string tagName;
		public List<AssignableUserJS> assignableUsers = new List<AssignableUserJS>();
		public bool read;
		public bool isResolved;
		public string conflictType;
		public string conflictResolution;
		public List<CommentJS> comments = new List<CommentJS>();
	}
}
