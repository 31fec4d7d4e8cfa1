using System.Collections.Generic;
using System.IO;
using Paratext.Base.DerivedTranslation;
using Paratext.Data;
using Paratext.Data.DerivedTranslation;
using SIL.Scripture;

namespace Paratext.DerivedTranslation
{
	/// <summary>The mark shown on a verse of a derived translation for its status: its status's icon at the verse's start, with an id that names the verse ("derived:GEN 1:1").</summary>
	public class TranslationStatusAnnotation : Annotation
	{
		public const string IdPrefix = "derived:";

		public TranslationStatusAnnotation(VerseRef verseRef, TranslationStatus status)
			: base(new ScriptureSelection(verseRef, "", 0), "derivedStatus", Path.Combine(IconBasePath ?? "", status + ".svg"), IdPrefix + verseRef)
		{
			Status = status;
		}

		/// <summary>The folder holding the status icons.</summary>
		public static string IconBasePath { get; set; }

		public TranslationStatus Status { get; }
	}

	/// <summary>The status marks of the unfinished verses of a derived translation.</summary>
	public class TranslationStatusAnnotationSource : AnnotationSource
	{
		private readonly DerivedTranslationManager _manager;

		public TranslationStatusAnnotationSource(DerivedTranslationManager manager)
		{
			_manager = manager;
		}

		public override IEnumerable<Annotation> GetAnnotations(ScrText scrText, VerseRef verseRef)
		{
			TranslationStatus status = _manager.GetStatus(verseRef, null);
			// Only unfinished verses get a mark.
			return status.IsUnfinished() ? new[] { new TranslationStatusAnnotation(verseRef, status) } : new Annotation[0];
		}

		/// <summary>
		/// The verse's USFM isn't needed to find its status.
		/// </summary>
		public override IEnumerable<Annotation> GetAnnotations(ScrText scrText, VerseRef verseRef, string verseUsfm) => GetAnnotations(scrText, verseRef);

		public override string GetCss(double zoom) => ".annot.derivedStatus { cursor: pointer; }";
	}
}
