namespace Paratext.DerivedTranslation
{
	/// <summary>The mark shown on a verse of a derived translation for its status.</summary>
	public class TranslationStatusAnnotation
	{
		/// <summary>The folder holding the status icons.</summary>
		public static string IconBasePath { get; set; }
	}
}
