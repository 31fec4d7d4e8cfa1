using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using Paratext.Data;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectComments.TagIcons;
using Paratext.Data.ScriptureTextTreatment;
using Paratext.Data.Users;
using Paratext.DerivedTranslation;
using Paratext.InternalShared.ProjectComments;
using Paratext.InternalShared.ScriptureEditor;
using PTLite.jsonInterops;
using PtxUtils;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region notes, note tags and consultant-notes projects
		/// <summary>How many characters of the verse's text before and after a note's selection it keeps, to find it again.</summary>
		const int NoteContextLength = 20;

		static string CurrentUser => RegistrationInfo.DefaultUser.Name;

		static bool IsNoteOnly(ScrText scrText) => scrText.Settings.TranslationInfo.Type == ProjectType.ConsultantNotes;

		/// <summary>
		/// The annotations of a chapter of the project: with <paramref name="includeAnnotations"/> its unresolved notes (and those of
		/// the consultant-notes projects shown with it), and for a derived translation the status of its unfinished verses unless hidden.
		/// </summary>
		static List<AnnotationSource> ChapterAnnotationSources(ScrText scrText, bool includeAnnotations, bool hideDerivedStatus)
		{
			var sources = new List<AnnotationSource>();
			if (includeAnnotations)
				sources.Add(new CommentAnnotationSource());
			if (!hideDerivedStatus && DerivedTranslation(scrText) != null)
				sources.Add(new TranslationStatusAnnotationSource(DerivedTranslation(scrText)));
			return sources;
		}

		/// <summary>
		/// A selection in a verse as the chapter's annotations see it (see Annotator): in the verse's USFM made from the chapter's USX,
		/// the place whose text and surroundings best match <paramref name="selected"/> and the text before and after it, with the
		/// verse's text around it; the verse's start when the text isn't in the verse.
		/// </summary>
		static ScriptureSelection FindSelection(ScrText scrText, VerseRef verseRef, string before, string selected, string after)
		{
			var converter = new ViewUsfmUsxConverter(ScriptureViewSource.Instance.GetViewByName("BasicPlus"), scrText, verseRef.BookNum,
				new List<AnnotationSource>(), AllNotes);
			XPathNavigator usx = new XPathDocument(new StringReader(converter.UsfmToUsx(scrText.GetText(verseRef, true, false)))).CreateNavigator();
			Annotator.BreakUsxIntoVerses(usx, out List<XPathNavigator> nodes, out List<VerseRef> verses, verseRef.BookNum, scrText.Settings.Versification);
			// When the verse is not in the chapter, the index is -1. There are then no fragments,
			// usfm stays "" and nothing is selectable.
			int index = verses.FindIndex(verse => verse.ChapterNum == verseRef.ChapterNum && verse.Verse == verseRef.Verse);
			string usfm = "";
			List<IFragment> fragments = index < 0 ? new List<IFragment>() : Annotator.FindFragments(scrText.ScrStylesheet(verseRef.BookNum), nodes[index], ref usfm);
			// There is one flag per position plus one for the end, so a selection may end at the
			// text's end. Each fragment's positions from its offset through its range's end are
			// selectable.
			var selectable = new bool[usfm.Length + 1];
			foreach (IFragment fragment in fragments)
			{
				for (int i = fragment.Offset; i <= fragment.TextRange.End; i++)
					selectable[i] = true;
			}
			before = before ?? "";
			after = after ?? "";
			string contextBefore = "", selectedText = "", contextAfter = "";
			int offset = 0;
			// Only the 20 characters next to the selection are matched. For example, from a
			// 50-character before, characters 30 to 49 are kept.
			StringUtils.MatchAndReviseContexts(usfm, before.Substring(Math.Max(0, before.Length - NoteContextLength)), selected ?? "",
				after.Substring(0, Math.Min(after.Length, NoteContextLength)), 0, selectable, false, ref contextBefore, ref selectedText, ref contextAfter,
				ref offset, out int _);
			// An offset of 0 is taken as no match. A selection at the very start of the verse's
			// USFM therefore also falls back to an empty selection at the verse's start.
			return offset == 0 ? new ScriptureSelection(verseRef, "", 0) : new ScriptureSelection(verseRef, selectedText, offset, contextBefore, contextAfter);
		}

		static TagInfoJS TagJS(CommentTag tag) => new TagInfoJS
		{
			id = tag.Id,
			name = tag.Name,
			tagIcon = tag.Icon,
			tagIconColor = tag.IconColor,
			template = tag.Template,
			creatorResolve = tag.CreatorResolve,
		};

		/// <summary>A note of a project as the page shows it, without comments yet.</summary>
		static CommentsJS NoteJS(ScrText scrText, string threadId, ScriptureSelection selection) => new CommentsJS
		{
			verseRef = selection.VerseRef.ToString(),
			contextBefore = selection.ContextBefore,
			selectedText = selection.SelectedText,
			contextAfter = selection.ContextAfter,
			commentId = threadId,
			threadId = threadId,
			scrTextName = scrText.Name,
			userCanResolve = scrText.Permissions.HaveRoleNotObserver,
			isConsultantNote = IsNoteOnly(scrText),
			fontFamily = scrText.Language.FontName,
			fontSize = scrText.Language.FontSize.ToString(CultureInfo.InvariantCulture),
			allTags = CommentTags.Get(scrText).Tags.Select(TagJS).ToList(),
			assignableUsers = scrText.Permissions.UserNames.Select(user => new AssignableUserJS { value = user, primaryText = user }).ToList(),
			read = true,
		};

		/// <summary>A note thread as the page shows it: where it is, its tag, status, read state and comments.</summary>
		static CommentsJS ThreadJS(CommentThread thread)
		{
			CommentsJS note = NoteJS(thread.ScrText, thread.Id, thread.ScriptureSelection);
			// The tag is the first of the thread's tag ids that the project defines.
			TagInfoJS tag = thread.TagIds.Select(id => note.allTags.FirstOrDefault(t => t.id == id)).FirstOrDefault(t => t != null);
			note.tagName = tag?.name;
			// With a creatorResolve tag, only the writer of the first comment may resolve the
			// note, and it still takes a role other than observer.
			note.userCanResolve &= tag?.creatorResolve != true || thread.Comments[0].User == CurrentUser;
			note.read = CommentManager.Get(thread.ScrText).IsRead(thread, CurrentUser);
			note.isResolved = thread.Status == NoteStatus.Resolved;
			note.conflictType = thread.Comments[0].Attribute("ConflictType");
			note.comments = thread.Comments.Select(comment => new CommentJS
			{
				user = comment.User,
				date = comment.Attribute("Date"),
				unixTime = new DateTimeOffset(comment.Date).ToUnixTimeSeconds(),
				assignedUser = comment.Attribute("AssignedUser"),
				formattedHtml = comment.Contents,
			}).ToList();
			return note;
		}

		static CommentThread FindThread(string project, string threadId)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			return scrText == null ? null : CommentManager.Get(scrText).FindThread(threadId);
		}

		/// <summary>
		/// The notes of the projects, as a JSON array, by verse: those in the current chapter (locationFilter CurrentChapter) or
		/// verse (CurrentVerse), book (CurrentBook) or all (AllBooks); all notes (AllNotes) or the unresolved (UnresolvedNotes),
		/// resolved (ResolvedNotes) or unread (UnreadNotes) ones; of any tag (AllTags) or a tag's id or name; with the text anywhere
		/// in their comments or selected text.
		/// </summary>
		public virtual string GetComments(string[] projects, string currentBook, string currentChapter, string currentVerse, string filter,
			string locationFilter, string tagFilter, string textFilter)
		{
			// The filters nest. AllBooks matches everything; otherwise the book must match and
			// CurrentBook stops there. Any other value needs the chapter too, and only
			// CurrentVerse also checks the verse.
			bool InLocation(VerseRef verseRef) => locationFilter == "AllBooks" || verseRef.Book == currentBook &&
				(locationFilter == "CurrentBook" || verseRef.Chapter == currentChapter && (locationFilter != "CurrentVerse" || verseRef.Verse == currentVerse));
			// A numeric filter is a tag id; the conflict tag id also matches conflict notes that
			// lack the tag. Any other filter is compared with the names of the project's tags.
			bool HasTag(CommentThread thread, IEnumerable<CommentTag> tags) => tagFilter == "AllTags" || (int.TryParse(tagFilter, out int id)
				? thread.TagIds.Contains(id) || id == CommentTags.ConflictTagId && thread.Type == NoteType.Conflict
				: thread.TagIds.Any(tagId => tags.Any(tag => tag.Id == tagId && tag.Name == tagFilter)));
			var notes = new List<CommentsJS>();
			foreach (ScrText scrText in projects.Select(ScrTextCollection.Find).Where(scrText => scrText != null))
			{
				List<CommentTag> tags = CommentTags.Get(scrText).Tags;
				// The text is searched case-insensitively in the current culture, in each
				// comment's contents and in the selected text.
				notes.AddRange(CommentManager.Get(scrText).FindThreads(thread => InLocation(thread.VerseRef) && HasTag(thread, tags) &&
					(string.IsNullOrEmpty(textFilter) || thread.Comments.Any(c => c.Contents.IndexOf(textFilter, StringComparison.CurrentCultureIgnoreCase) >= 0) ||
						thread.ScriptureSelection.SelectedText.IndexOf(textFilter, StringComparison.CurrentCultureIgnoreCase) >= 0)).Select(ThreadJS)
					.Where(note => filter == "UnresolvedNotes" ? !note.isResolved : filter == "ResolvedNotes" ? note.isResolved : filter != "UnreadNotes" || !note.read));
			}
			// Notes of all projects are sorted together by their verse, parsed back from its
			// string.
			return JsonConvert.SerializeObject(notes.OrderBy(note => new VerseRef(note.verseRef)));
		}

		/// <summary>A note of the project by its thread id (JSON), or null when it has none.</summary>
		public virtual string GetComment(string project, string id)
		{
			CommentThread thread = FindThread(project, id);
			return thread == null ? null : JsonConvert.SerializeObject(ThreadJS(thread));
		}

		/// <summary>The note of an annotation of the project's chapter HTML (its id is the thread's), among the notes shown with it; or null.</summary>
		public virtual string GetCommentFromAnnotationId(string project, string annotationId)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			// Looks in the project and in the consultant-notes projects shown with it. The first
			// one holding the thread wins.
			CommentThread thread = scrText == null ? null : ParatextCommentManager.ProjectsShownWith(scrText)
				.Select(notes => CommentManager.Get(notes).FindThread(annotationId)).FirstOrDefault(found => found != null);
			return thread == null ? null : JsonConvert.SerializeObject(ThreadJS(thread));
		}

		/// <summary>Notes that the current user has read the note (nothing for a note that isn't there).</summary>
		public virtual void MarkThreadRead(string project, string commentId)
		{
			CommentThread thread = FindThread(project, commentId);
			if (thread != null)
				CommentManager.Get(thread.ScrText).MarkRead(thread, CurrentUser);
		}

		/// <summary>True when the USFM of a note's verse has changed since the note was made (the notes file keeps its line ends as \n).</summary>
		public virtual bool HasConflictNoteVerseChanged(string project, string threadId)
		{
			CommentThread thread = FindThread(project, threadId);
			// A note without recorded verse text never counts as changed. The current text's \r\n
			// become \n before comparing.
			return thread?.VerseText != null && thread.VerseText != thread.ScrText.GetVerseText(thread.VerseRef).Replace("\r\n", "\n");
		}

		/// <summary>True for a consultant-notes project (one that holds only notes on another project's text).</summary>
		public virtual bool IsNoteOnlyProject(string project)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			return scrText != null && IsNoteOnly(scrText);
		}

		/// <summary>True when the current user may add notes to the project: not a resource, and a role other than observer.</summary>
		public virtual bool CanInsertNote(string project)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			return scrText != null && !scrText.IsResourceProject && scrText.Permissions.HaveRoleNotObserver;
		}

		/// <summary>
		/// A new note (JSON, not saved until it has a comment) on a selection of the chapter HTML: the verse is the last one whose
		/// number comes in the HTML before the selection, and the selection is found in it by its text and the text around it.
		/// </summary>
		public virtual string StartCreateNewComment(string project, HtmlSelection htmlSelection)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			// With no verse number before the selection, verse "0" stands for the chapter's start.
			string verse = Regex.Matches(htmlSelection.htmlBefore ?? "", "data-verse=\"([^\"]*)\"").Cast<Match>().LastOrDefault()?.Groups[1].Value ?? "0";
			var verseRef = new VerseRef(htmlSelection.book, htmlSelection.chapter, verse, scrText.Settings.Versification);
			// The id is a new GUID as 32 hex digits without dashes. Nothing is saved here.
			return JsonConvert.SerializeObject(NoteJS(scrText, Guid.NewGuid().ToString("N"), FindSelection(scrText, verseRef,
				htmlSelection.textBefore, htmlSelection.textSelection, htmlSelection.textAfter)));
		}

		/// <summary>
		/// Saves a note's new comments (those without a date; empty ones are not saved) and its changes of status (isResolved) and
		/// tag, as comments of the current user or of the reviewer in review mode. A new note is saved with its first comment, at its
		/// selection. True when the note is resolved.
		/// </summary>
		public virtual bool UpdateComment(string project, CommentsJS comment, string reviewersName)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			CommentManager manager = CommentManager.Get(scrText);
			CommentThread thread = manager.FindThread(comment.threadId);
			// The id is the existing thread's, else the one the page got from
			// StartCreateNewComment, else a new one.
			string threadId = thread?.Id ?? comment.threadId ?? Guid.NewGuid().ToString("N");
			// The new comments are those sent with neither a unix time nor a date. Ones with blank
			// HTML are dropped.
			List<XElement> added = (comment.comments ?? new List<CommentJS>()).Where(c => c.unixTime == 0 && string.IsNullOrEmpty(c.date) &&
				!string.IsNullOrWhiteSpace(c.formattedHtml)).Select(c => new XElement("Comment", new XAttribute("Thread", threadId),
				string.IsNullOrEmpty(c.assignedUser) ? null : new XAttribute("AssignedUser", c.assignedUser), new XElement("Contents", c.formattedHtml))).ToList();
			bool resolved = thread?.Status == NoteStatus.Resolved;
			List<CommentTag> projectTags = CommentTags.Get(scrText).Tags;
			int? tagId = projectTags.FirstOrDefault(tag => tag.Name == comment.tagName)?.Id;
			if (thread == null)
			{
				// A new note needs a comment and a verse; without them nothing is saved and false
				// comes back.
				if (added.Count == 0 || string.IsNullOrEmpty(comment.verseRef))
					return false;
				var verseRef = new VerseRef(comment.verseRef, scrText.Settings.Versification);
				ScriptureSelection selection = FindSelection(scrText, verseRef, comment.contextBefore, comment.selectedText, comment.contextAfter);
				// The new note's place is stored on its first comment only.
				added[0].Add(new XAttribute("VerseRef", verseRef.ToString()), new XAttribute("SelectedText", selection.SelectedText),
					new XAttribute("StartPosition", selection.StartPosition), new XAttribute("ContextBefore", selection.ContextBefore),
					new XAttribute("ContextAfter", selection.ContextAfter), new XElement("VerseText", scrText.GetVerseText(verseRef)));
				// A new note whose tag name is unknown gets the project's first tag.
				tagId = tagId ?? projectTags.FirstOrDefault()?.Id;
			}
			string status = comment.isResolved != resolved ? (comment.isResolved ? "resolved" : "todo") : thread == null ? "todo" : null;
			// A tag is written only when the thread does not have it yet.
			string tags = tagId != null && thread?.TagIds.Contains(tagId.Value) != true ? tagId.ToString() : null;
			// A status or tag change without new text still needs a comment to carry it, so an
			// empty one is added.
			if (added.Count == 0 && (status != null || tags != null))
				added.Add(new XElement("Comment", new XAttribute("Thread", threadId)));
			if (added.Count == 0)
				return resolved;
			// Status and tags go on the last new comment, so they take effect after all the new
			// text. A null value leaves the attribute out.
			added.Last().SetAttributeValue("Status", status);
			added.Last().SetAttributeValue("Tags", tags);
			foreach (XElement element in added)
				manager.AddComment(string.IsNullOrEmpty(reviewersName) ? CurrentUser : reviewersName, element);
			return status == null ? resolved : status == "resolved";
		}

		/// <summary>The names of the icons that note tags can have (looked for again: setup may have looked before the assets were copied).</summary>
		public virtual IEnumerable<string> GetAllNoteTagIcons(string project)
		{
			TagIconManager.Initialize();
			return TagIconManager.Icons.Select(icon => icon.Name).ToList();
		}

		/// <summary>The note tags of the projects (one of each name), and if asked the tags of conflict, spelling and biblical term notes.</summary>
		public virtual IEnumerable<TagInfoJS> GetProjectTags(string[] project, bool includeConflict = false, bool includeSpelling = false, bool includeBiblicalTerm = false)
		{
			var tags = project.Select(ScrTextCollection.Find).Where(scrText => scrText != null).SelectMany(scrText => CommentTags.Get(scrText).Tags)
				.GroupBy(tag => tag.Name).Select(sameName => TagJS(sameName.First())).ToList();
			if (includeConflict)
				tags.Add(new TagInfoJS { id = CommentTags.ConflictTagId, name = "Conflict" });
			if (includeSpelling)
				tags.Add(new TagInfoJS { id = CommentTags.SpellingTagId, name = "Spelling" });
			if (includeBiblicalTerm)
				tags.Add(new TagInfoJS { id = CommentTags.BiblicalTermTagId, name = "Biblical Term" });
			return tags;
		}

		/// <summary>Saves changed tags of the project: a tag with id 0 (or an id the project hasn't) is a new tag, given the next id.</summary>
		public virtual void SetProjectTags(string project, List<TagInfoJS> tags)
		{
			CommentTags commentTags = CommentTags.Get(ScrTextCollection.Get(project));
			// Tags with negative ids are never saved.
			foreach (TagInfoJS tag in tags.Where(tag => tag.id >= 0))
			{
				CommentTag saved = commentTags.Get(tag.id);
				if (tag.id == 0 || saved == null)
					commentTags.Tags.Add(saved = new CommentTag { Id = commentTags.Tags.Select(t => t.Id).DefaultIfEmpty(0).Max() + 1 });
				saved.Name = tag.name;
				saved.Icon = tag.tagIcon;
				saved.IconColor = tag.tagIconColor;
				saved.Template = tag.template;
				saved.CreatorResolve = tag.creatorResolve;
			}
			commentTags.Save();
		}

		const string ConsultantNotesStateFileName = "ConsultantNotesProjects.json";

		/// <summary>The consultant-notes projects of a project (those made on its text) and whether each is shown with it (unless turned off).</summary>
		public virtual IEnumerable<ProjectAndEnabled> GetConsultantNotesProjectsStateForProject(string project)
		{
			// With no saved entry for the project, shown stays null and every consultant-notes
			// project is shown.
			ReadSettingsFile<Dictionary<string, bool>>(ConsultantNotesStateFileName).TryGetValue(project, out Dictionary<string, bool> shown);
			return ScrTextCollection.ScrTexts(IncludeProjects.ScriptureOnly)
				.Where(scrText => IsNoteOnly(scrText) && string.Equals(scrText.Settings.TranslationInfo.BaseProjectName, project, StringComparison.OrdinalIgnoreCase))
				.Select(scrText => new ProjectAndEnabled { project = scrText.Name, enabled = shown == null || !shown.TryGetValue(scrText.Name, out bool enabled) || enabled })
				.ToList();
		}

		/// <summary>Saves which consultant-notes projects are shown with a project.</summary>
		public virtual void SetConsultantNotesProjectsStateForProject(string project, IEnumerable<ProjectAndEnabled> consultantNotesProjectsState)
		{
			var state = ReadSettingsFile<Dictionary<string, bool>>(ConsultantNotesStateFileName);
			// Replaces the project's whole entry, keeping those of other projects.
			state[project] = consultantNotesProjectsState.ToDictionary(p => p.project, p => p.enabled);
			WriteSettingsFile(ConsultantNotesStateFileName, state);
		}

		/// <summary>Shows the notes of the consultant-notes projects chosen for a project with its chapters.</summary>
		public virtual void ApplyConsultantNotesProjectsStateForProject(string project)
		{
			ParatextCommentManager.SetConsultantNotesProjects(project,
				GetConsultantNotesProjectsStateForProject(project).Where(p => p.enabled).Select(p => p.project));
		}
		#endregion
	}
}
