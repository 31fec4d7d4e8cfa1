namespace Paratext.Data
{
	/// <summary>The kinds of project (as the TranslationInfo setting names them).</summary>
	public enum ProjectType
	{
		Standard,
		Resource,
		BackTranslation,
		TransliterationWithEncoder,
		StudyBible,
		StudyBibleAdditions,
		ConsultantNotes,
	}
}
