using System.Collections.Generic;
using Paratext.Data;
using SIL.Scripture;

namespace Paratext.InternalShared.Terms
{
	/// <summary>
	/// Writes the occurrences of a term as BiblicalTermsHTMLBuilder walks them: a row per reference, in it a cell per project
	/// with a header (link, status) and the verse's text.
	/// </summary>
	public interface IReferencesGenerator
	{
		/// <summary>
		/// Call order is Begin; then, per reference, BeginReference, then per project BeginProject,
		/// BeginCell, the header, the verse text and EndCell; then EndReference. End comes before
		/// ToOutputString.
		/// </summary>
		void Begin(List<ScrText> projects, IEnumerable<string> fontFamilies);

		void End(int outsideOfVerseRange, int outsideOfCreatedBooks, bool listOfReferencesTruncated);

		void BeginReference(VerseRef verseRef);

		void EndReference();

		void BeginProject(int projectNumber, ScrText scrText);

		void BeginCell(VerseRef vref);

		void EndCell();

		void BeginCellHeader();

		void EndCellHeader();

		void AddVerseText(string verseText);

		void AddReadonlyRenderingStatus(string status);

		void AddEditableRenderingStatus(VerseRef vref, string className);

		void AddLink(VerseRef verseref);

		void AddEditLink(VerseRef verseref);

		string ToOutputString();
	}
}
