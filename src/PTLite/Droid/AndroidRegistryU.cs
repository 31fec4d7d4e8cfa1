using PtxUtils;

namespace PTLite.Droid
{
	/// <summary>Android has no system registry: every key lists nothing.</summary>
	public class AndroidRegistryU : RegistryU
	{
		/// <summary>
		/// Every call returns a new empty list, whatever hive, key or depth is asked for.
		/// </summary>
		protected override StringList ListInternal(string hive, string key, int depth) => new StringList();
	}
}
