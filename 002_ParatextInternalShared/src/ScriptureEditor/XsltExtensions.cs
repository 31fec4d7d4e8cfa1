namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>Placeholder until the views' XsltExtensions lands.</summary>
	public class XsltExtensions
	{
		public static string UnescapeComment(string s) => s;
	}
}
