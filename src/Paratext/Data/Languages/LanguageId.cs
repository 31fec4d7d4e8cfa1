namespace Paratext.Data.Languages
{
	/// <summary>A language's tag, such as "en" or "sr-Latn".</summary>
	public class LanguageId
	{
		public LanguageId(string id)
		{
			// The tag is kept as given, not checked or normalised, so "EN" and "en" are different
			// ids.
			Id = id;
		}

		public string Id { get; }

		public override string ToString() => Id;
	}
}
