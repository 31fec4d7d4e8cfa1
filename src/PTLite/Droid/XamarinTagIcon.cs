using Paratext.Data.ProjectComments.TagIcons;

namespace PTLite.Droid
{
	/// <summary>A note tag icon that the page shows from its image file.</summary>
	public class XamarinTagIcon : TagIcon
	{
		/// <summary>
		/// Adds nothing of its own; name and file go to TagIcon unchanged.
		/// </summary>
		public XamarinTagIcon(string name, string file)
			: base(name, file)
		{
		}
	}
}
