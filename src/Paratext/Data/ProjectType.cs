namespace Paratext.Data
{
	/// <summary>The kinds of project (as the TranslationInfo setting names them).</summary>
	public enum ProjectType
	{
		/// <summary>
		/// The names are matched against the TranslationInfo setting's text; Standard is used when
		/// nothing matches.
		/// </summary>
		Standard,
		Resource,
		BackTranslation,
		TransliterationWithEncoder,
		StudyBible,
		StudyBibleAdditions,
		ConsultantNotes,
		/// <summary>A source-language dictionary (resource).</summary>
		Dictionary,
		/// <summary>An enhanced (Marble) resource, or one of the lexicons and texts that enhanced resources read.</summary>
		MarbleResource,
	}
}
