using System.Diagnostics;

namespace PtxUtils
{
	/// <summary>Writes to the debug trace how long the work between two marks of a thread took.</summary>
	public static class Profiling
	{
		/// <summary>
		/// ThreadStatic, so each thread times only its own marks. A thread's first Mark writes
		/// nothing.
		/// </summary>
		[System.ThreadStatic]
		static Stopwatch _watch;

		/// <summary>Ends the work begun at the last mark (writing how long it took under <paramref name="what"/>), and begins the next.</summary>
		public static void Mark(string what = null)
		{
			// A null name only restarts the watch.
			if (what != null && _watch != null)
				Debug.WriteLine($"{what}: {_watch.ElapsedMilliseconds} ms");
			_watch = Stopwatch.StartNew();
		}
	}
}
