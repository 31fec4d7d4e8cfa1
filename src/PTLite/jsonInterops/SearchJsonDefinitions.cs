/*
 * Defines the search scope choices and word-position restrictions that IContent.Search takes.
 */
namespace PTLite.jsonInterops

{
	public enum SearchFilter
	{
		CurrentChapter,
		CurrentBook,
		ChaptersAssignedToMe,
		SelectBooks,
		AllBooks
	}

	public enum SearchRestriction
	{
		NoRestriction,
		WholeWordOnly,
		BeginningOfWord,
		EndOfWord,
	}
}
