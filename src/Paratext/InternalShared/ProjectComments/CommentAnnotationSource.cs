using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectComments;
using SIL.Scripture;

namespace Paratext.InternalShared.ProjectComments
{
	/// <summary>
	/// The unresolved notes of a project and of the consultant-notes projects shown with it, as annotations of their verses: each
	/// marks its selected text (its verse's start when it has none) with its tag's icon, and its id is the note's thread id.
	/// </summary>
	public class CommentAnnotationSource : AnnotationSource
	{
		private List<Annotation> _annotations = new List<Annotation>();

		public override void AssignVerses(ScrText scrText, List<VerseRef> verses)
		{
			// Every unresolved thread of the project and of its consultant-notes projects is
			// collected here, at once.
			_annotations = ParatextCommentManager.ProjectsShownWith(scrText).SelectMany(notes =>
			{
				CommentTags tags = CommentTags.Get(notes);
				return CommentManager.Get(notes).FindThreads(thread => thread.Status != NoteStatus.Resolved).Select(thread =>
					new Annotation(thread.ScriptureSelection, "note", thread.TagIds.Select(id => tags.Get(id)?.Icon).FirstOrDefault(icon => !string.IsNullOrEmpty(icon)), thread.Id));
			}).ToList();
		}

		public override IEnumerable<Annotation> GetAnnotations(ScrText scrText, VerseRef verseRef, string verseUsfm) =>
			_annotations.Where(annotation => annotation.ScriptureSelection.VerseRef.ToString() == verseRef.ToString()).ToList();

		public override string GetCss(double zoom) => ".annot.note { border-bottom: 2px dotted; }";
	}
}
