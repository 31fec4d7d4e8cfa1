using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// Works with English book names, not the project's own names.
	/// </summary>
	public static class CanonX
	{
		/// <summary>A book's English name.</summary>
		public static string BookNumberToName(int bookNum) => PTLite.EnglishBookNames.Name(bookNum);
	}

	/// <summary>
	/// Compares the book numbers in order. An empty set while no books are present also gives "All
	/// books".
	/// </summary>
	public static class BookSetX
	{
		/// <summary>"All books" when the set has all the books present, else the ids of its books.</summary>
		public static string Summary(BookSet books, BookSet present) =>
			books.SelectedBookNumbers.SequenceEqual(present.SelectedBookNumbers) ? NetLoc.Localizer.Str("All books") :
				string.Join(", ", books.SelectedBookNumbers.Select(Canon.BookNumberToId));
	}
}
