using Paratext.Base.DerivedTranslation;
using Paratext.Data;
using Paratext.Data.DerivedTranslation;
using Paratext.DerivedTranslation;
using PTLite.jsonInterops;
using SharedNonPortable.DerivedTranslation;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region derived translation status
		/// <summary>The manager of a derived translation (a project with a base project on the device, other than consultant notes), or null.</summary>
		static DerivedTranslationManager DerivedTranslation(ScrText scrText) =>
			scrText == null || IsNoteOnly(scrText) || scrText.Settings.TranslationInfo.BaseScrText == null ? null : DerivedTranslationManagerMultiton.GetInstance(scrText);

		/// <summary>The verse that a status annotation's id ("derived:GEN 1:1") names.</summary>
		static VerseRef AnnotatedVerse(ScrText scrText, string annotationId) =>
			new VerseRef(annotationId.Substring(TranslationStatusAnnotation.IdPrefix.Length), scrText.Settings.Versification);

		/// <summary>Clicking a verse's status annotation in a derived translation marks the verse finished.</summary>
		public virtual void ClickOnAnnotation(string project, string id)
		{
			// Find is used because an unknown project gives no manager and nothing happens.
			ScrText scrText = ScrTextCollection.Find(project);
			DerivedTranslationManager manager = DerivedTranslation(scrText);
			// A null id or one without the prefix is not a status annotation.
			if (manager == null || id?.StartsWith(TranslationStatusAnnotation.IdPrefix) != true)
				return;
			VerseRef verseRef = AnnotatedVerse(scrText, id);
			manager.MarkAsFinished(verseRef);
			// The chapter is announced as "GEN 1", so the view reloads that chapter.
			_cSharpObject?.EmitProjectChanged(project, verseRef.Book + " " + verseRef.Chapter);
		}

		/// <summary>The status of the verse of a status annotation in a derived translation, or null.</summary>
		public virtual TranslationStatusJS GetTranslationStatusFromAnnotationId(string project, string annotationId)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			DerivedTranslationManager manager = DerivedTranslation(scrText);
			if (manager == null || annotationId?.StartsWith(TranslationStatusAnnotation.IdPrefix) != true)
				return null;
			VerseRef verseRef = AnnotatedVerse(scrText, annotationId);
			// The context fields are left empty; only the status and its icon go to the page.
			var annotation = new TranslationStatusAnnotation(verseRef, manager.GetStatus(verseRef, null));
			return new TranslationStatusJS
			{
				verseRef = verseRef.ToString(),
				contextBefore = "",
				selectedText = "",
				contextAfter = "",
				status = annotation.Status.ToString(),
				icon = annotation.Icon,
			};
		}

		/// <summary>The next (or previous) verse of a derived translation's book that is unfinished or outdated, or null.</summary>
		public virtual VerseRefJS GetUnfinishedVerse(VerseRefJS verseRefJS, bool previous)
		{
			ScrText scrText = ScrTextCollection.Find(verseRefJS.project);
			DerivedTranslationManager manager = DerivedTranslation(scrText);
			if (manager == null)
				return null;
			// The verse is read in the project's versification.
			var verseRef = new VerseRef(verseRefJS.book, verseRefJS.chapter, verseRefJS.verse, scrText.Settings.Versification);
			VerseRef? found = previous ? manager.GetPrevUnfinishedVerse(verseRef) : manager.GetNextUnfinishedVerse(verseRef);
			return found == null ? null : new VerseRefJS { project = verseRefJS.project, book = found.Value.Book, chapter = found.Value.Chapter, verse = found.Value.Verse };
		}
		#endregion
	}
}
