using System.Collections.Generic;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// Gives the annotations (notes, spelling, status marks...) that a view shows in the text of a verse, and the CSS
	/// that styles them. Each kind of annotation has its own source.
	/// </summary>
	public abstract class AnnotationSource
	{
		/// <summary>Lets the source look at the verses about to be annotated, before it is asked about each one.</summary>
		public virtual void AssignVerses(ScrText scrText, List<VerseRef> verses)
		{
		}

		/// <summary>The annotations of a verse when the source needs no text to find them; null when it needs the verse's USFM.</summary>
		public virtual IEnumerable<Annotation> GetAnnotations(ScrText scrText, VerseRef verseRef) => null;

		/// <summary>The annotations of a verse, found in its USFM (<paramref name="verseUsfm"/>, whose offsets selections use).</summary>
		public abstract IEnumerable<Annotation> GetAnnotations(ScrText scrText, VerseRef verseRef, string verseUsfm);

		/// <summary>True when a selection whose text moved may only be found again on word boundaries.</summary>
		public virtual bool MaintainSelectionsOnWordBoundaries() => false;

		/// <summary>The CSS that styles this source's annotations at a zoom.</summary>
		public abstract string GetCss(double zoom);
	}

	/// <summary>One annotation: the text it selects, and how it looks (a style, an optional icon).</summary>
	public class Annotation
	{
		public Annotation(ScriptureSelection scriptureSelection, string style, string icon = null, string id = null)
		{
			ScriptureSelection = scriptureSelection;
			Style = style;
			Icon = icon;
			Id = id;
		}

		/// <summary>
		/// The selection as it stood when the annotation was made.
		/// </summary>
		public ScriptureSelection ScriptureSelection { get; }

		/// <summary>The selection found again after the text changed, or null.</summary>
		public ScriptureSelection RecalculatedScriptureSelection { get; set; }

		/// <summary>The class that styles the annotation.</summary>
		public string Style { get; }

		/// <summary>
		/// The annotation's icon, or null for none.
		/// </summary>
		public string Icon { get; }

		/// <summary>The annotation's id in the HTML, or null for a new one each time.</summary>
		public string Id { get; }
	}

	/// <summary>A piece of a verse's text: where it starts in the verse's USFM and the text around it (to find it after edits).</summary>
	public class ScriptureSelection
	{
		/// <summary>
		/// A null text or context becomes "", so readers of the selection need no null checks.
		/// </summary>
		public ScriptureSelection(VerseRef verseRef, string selectedText, int startPosition, string contextBefore = "", string contextAfter = "")
		{
			VerseRef = verseRef;
			// Starts as the start verse; a caller sets it for a selection that spans verses.
			EndVerseRef = verseRef;
			SelectedText = selectedText ?? "";
			StartPosition = startPosition;
			ContextBefore = contextBefore ?? "";
			ContextAfter = contextAfter ?? "";
		}

		/// <summary>
		/// The verse the selection starts in.
		/// </summary>
		public VerseRef VerseRef { get; }

		/// <summary>The verse the selection ends in (its start verse unless it spans verses).</summary>
		public VerseRef EndVerseRef { get; set; }

		public string SelectedText { get; }

		/// <summary>The offset of the selection in the verse's USFM; 0 for the start of the verse.</summary>
		public int StartPosition { get; }

		/// <summary>
		/// The text just before the selection ("" when not given), used to find it again after
		/// edits.
		/// </summary>
		public string ContextBefore { get; }

		/// <summary>
		/// The text just after the selection ("" when not given).
		/// </summary>
		public string ContextAfter { get; }
	}
}
