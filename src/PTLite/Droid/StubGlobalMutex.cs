using System.IO;
using Paratext;
using SIL.Threading;

namespace PTLite.Droid
{
	/// <summary>
	/// An inter-process lock that marks itself as already initialized and
	/// keeps its lock in the given writable location.
	/// </summary>
	public class StubGlobalMutex : GlobalMutex {
		/// <summary>
		/// Marking _initialized true keeps the base class from running its own initialization. The
		/// lock name becomes a path, e.g. "locks" and "SldrCache" give "locks/SldrCache".
		/// </summary>
		public StubGlobalMutex(string name, string writableLockLocation):
			base(name)
		{
			object adapter = ReflectionHelperLite.GetField(this, "_adapter");
			ReflectionHelperLite.SetField(this, "_initialized", true);
			ReflectionHelperLite.SetField(adapter, "_name", Path.Combine(writableLockLocation, name));
		}
	}
}
