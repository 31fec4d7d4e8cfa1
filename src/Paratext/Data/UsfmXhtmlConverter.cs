using System;

namespace Paratext.Data
{
	/// <summary>Converts a book's USFM to XHTML for display, and edited XHTML back; a view's converter does the work.</summary>
	public abstract class UsfmXhtmlConverter
	{
	}

	/// <summary>Which kinds of notes a view shows.</summary>
	[Flags]
	public enum ShowNotes
	{
		/// <summary>
		/// Flags combine, e.g. Footnotes | CrossReferences is 3.
		/// </summary>
		None = 0,
		Footnotes = 1,
		CrossReferences = 2,
		ExtendedFootnotes = 4,
		ExtendedCrossReferences = 8,
	}
}
