namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>
	/// The functions the views' transforms call as "urn:extensions" (by their names): the HTML keeps
	/// the USFM of markers in comments "usfm:...", escaped so that they hold no "-" (a comment can't hold "--", and the
	/// converter merges neighbouring comments only when they have none).
	/// </summary>
	public class XsltExtensions
	{
		/// <summary>USFM made fit for a comment: "%" as "%25", "-" as "%2D".</summary>
		public static string EscapeComment(string usfm)
		{
			// Escape "%" before "-", so the "%" of a new "%2D" isn't escaped again. For example,
			// "a-%" becomes "a%2D%25".
			return usfm.Replace("%", "%25").Replace("-", "%2D");
		}

		/// <summary>The USFM of a comment made by <see cref="EscapeComment"/>.</summary>
		public static string UnescapeComment(string comment)
		{
			// Undo in reverse order. A literal "%2D" was escaped to "%252D", which holds no "%2D",
			// so it comes back whole.
			return comment.Replace("%2D", "-").Replace("%25", "%");
		}
	}
}
