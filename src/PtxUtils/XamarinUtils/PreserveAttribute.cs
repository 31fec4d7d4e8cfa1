using System;

namespace PtxUtils.XamarinUtils
{
	/// <summary>Marks code that is only called by name (from XSLT, by reflection), so that the app's linker keeps it.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		/// <summary>
		/// Set as [Preserve(AllMembers = true)] where the attribute is used.
		/// </summary>
		public bool AllMembers;
	}
}
