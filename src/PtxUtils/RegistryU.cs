using System.Collections.Generic;

namespace PtxUtils
{
	/// <summary>A list of strings.</summary>
	public class StringList : List<string>
	{
		public StringList()
		{
		}

		/// <summary>
		/// The List constructor copies the items, so later changes to the source don't show here.
		/// </summary>
		public StringList(IEnumerable<string> items) : base(items)
		{
		}
	}

	/// <summary>
	/// Access to a settings registry (hives of keys holding named values). The platform sets
	/// <see cref="Implementation"/>.
	/// </summary>
	public abstract class RegistryU
	{
		/// <summary>
		/// The platform sets this. Until then, List returns empty lists.
		/// </summary>
		public static RegistryU Implementation { get; set; }

		/// <summary>
		/// Lists the values under <paramref name="key"/> in <paramref name="hive"/> as "name=value" strings,
		/// descending <paramref name="depth"/> levels of sub-keys (0: the key's own values only).
		/// Empty when there is no such key.
		/// </summary>
		public static StringList List(string hive, string key, int depth)
		{
			// Having no implementation, or getting null from it, gives an empty list, the same as
			// a missing key.
			return Implementation?.ListInternal(hive, key, depth) ?? new StringList();
		}

		protected abstract StringList ListInternal(string hive, string key, int depth);
	}
}
