namespace Paratext.InternalShared.Terms
{
	/// <summary>The text of a term that a text filter matches.</summary>
	public enum TextFilterType
	{
		TermGreek,
		TermHebrew,
		TermOther,
		Renderings,
		Notes,
		Glossary
	}
}
