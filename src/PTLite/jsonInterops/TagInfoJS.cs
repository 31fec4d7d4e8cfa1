/*
 * JSON shape of a note tag with its icon, colour, template and creator-resolve flag.
 */
using Xamarin.Forms.Internals;

namespace PTLite.jsonInterops
{
	[Preserve(AllMembers = true)]
	public class TagInfoJS
	{
		public int id;
		public string name;
		public string tagIcon;
		public string tagIconColor;
		public string template;
		public bool creatorResolve;
	}
}
