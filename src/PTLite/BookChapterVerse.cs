/*
 * Immutable holder of a book, chapter and verse, each kept as a string.
 */
namespace PTLite
{
	public class BookChapterVerse
	{
		public readonly string Book;
		public readonly string Chapter;
		public readonly string Verse;
		public BookChapterVerse (string book, string chapter, string verse) {
			Book = book;
			Chapter = chapter;
			Verse = verse;
		}
	}
}
