using SIL.WritingSystems;

namespace Paratext.Data.Languages
{
	/// <summary>The repository of writing systems that projects' languages use.</summary>
	public static class WritingSystemRepository
	{
		/// <summary>
		/// Null until Initialize sets it, and each call to Initialize replaces what was there
		/// before.
		/// </summary>
		public static IWritingSystemRepository<WritingSystemDefinition> Instance { get; private set; }

		public static void Initialize(IWritingSystemRepository<WritingSystemDefinition> repository)
		{
			Instance = repository;
		}
	}
}
