using System.Collections.Generic;

namespace PtxUtils
{
	/// <summary>
	/// ListOf copies the items, so later changes to the array do not show in the list.
	/// </summary>
	public static class CollectionUtils
	{
		/// <summary>A list of the items given.</summary>
		public static List<T> ListOf<T>(params T[] items) => new List<T>(items);
	}
}
