/*
 * Lists view kinds with explicit numbers, from None as 0 to ResultsList as 16, so reordering the
 * members does not change their values.
 */
namespace PTLite
{
	public enum ViewType
	{
		None = 0,
		Project = 1,
		Notes = 2,
		Find = 3,
		BiblicalTerms = 4,
		TextCollection = 5,
		WordList = 6,
		Tasks = 7,
		BasicChecks = 8,
		ParallelPassages = 9,
		SourceLanguageTools = 10,
		Dictionary = 11,
		Interlinearizer = 12,
		CompareVersions = 13,
		EnhancedResources = 14,
		OccurrencesList = 15,
		ResultsList = 16,
	}
}
