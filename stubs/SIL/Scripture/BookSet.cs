// Stand-in for SIL.Scripture's BookSet (part of SIL's libraries): a set of books by book number.
using System.Collections.Generic;
using System.Linq;

namespace SIL.Scripture
{
	public sealed class BookSet
	{
		private readonly SortedSet<int> _bookNums;

		public BookSet(IEnumerable<int> bookNums)
		{
			_bookNums = new SortedSet<int>(bookNums.Where(bookNum => bookNum >= 1 && bookNum <= Canon.LastBook));
		}

		public BookSet(BookSet other) : this(other._bookNums)
		{
		}

		public static BookSet Empty => new BookSet(new int[0]);

		public int Count => _bookNums.Count;

		/// <summary>The selected book numbers in canon order.</summary>
		public IEnumerable<int> SelectedBookNumbers => _bookNums.ToList();

		/// <summary>The first selected book number, or 0 if none is selected.</summary>
		public int FirstSelectedBookNum => _bookNums.Count == 0 ? 0 : _bookNums.Min;

		public bool IsSelected(int bookNum) => _bookNums.Contains(bookNum);

		/// <summary>The first selected book after the book (the book itself when none is).</summary>
		public int NextSelected(int bookNum) => _bookNums.Where(b => b > bookNum).DefaultIfEmpty(bookNum).First();

		/// <summary>The last selected book before the book (the book itself when none is).</summary>
		public int PreviousSelected(int bookNum) => _bookNums.Where(b => b < bookNum).DefaultIfEmpty(bookNum).Last();
	}
}
