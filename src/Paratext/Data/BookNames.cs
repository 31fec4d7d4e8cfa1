using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// The names of a project's books that its Scripture references use: each book's id, and the names of its \toc1, \toc2 and
	/// \toc3 lines (long name, short name, abbreviation), which UpdateRefSettingsFromBookText reads from the books' text.
	/// </summary>
	public class BookNames
	{
		/// <summary>
		/// Takes the text after a \toc1, \toc2 or \toc3 marker up to the line's end or the next
		/// marker: "\toc2 Genesis\r\n" gives "Genesis".
		/// </summary>
		static readonly Regex _tocLine = new Regex(@"\\toc[123]\s+([^\r\n\\]+)");
		readonly ScrText _scrText;
		/// <summary>
		/// Names match without regard to case, as BookNumber looks them up.
		/// </summary>
		readonly Dictionary<string, int> _names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		public BookNames(ScrText scrText)
		{
			_scrText = scrText;
		}

		public void UpdateRefSettingsFromBookText()
		{
			// Clears first so names no longer in the books' text are dropped.
			_names.Clear();
			foreach (int bookNum in _scrText.BooksPresentSet.SelectedBookNumbers)
			{
				// A name that two books use ends up naming the later book read.
				foreach (Match toc in _tocLine.Matches(_scrText.GetText(bookNum)))
					_names[toc.Groups[1].Value.Trim()] = bookNum;
			}
		}

		/// <summary>The number of the book that a name or book id names; 0 for none.</summary>
		public int BookNumber(string name) => _names.TryGetValue(name.Trim(), out int bookNum) ? bookNum : Canon.BookIdToNumber(name.Trim().ToUpperInvariant());
	}
}
