using System;

namespace PtxUtils.Progress
{
	/// <summary>A long operation's progress: how far it has come, and whether the user cancelled it.</summary>
	public interface IProgressSession : IDisposable
	{
		bool Cancelled { get; }

		void Incr(int amount);
	}

	/// <summary>Starts the sessions of long operations. PTLite's page shows no progress bar for them, and they can't be cancelled.</summary>
	public class Progress
	{
		/// <summary>
		/// A single shared instance.
		/// </summary>
		public static Progress Mgr { get; } = new Progress();

		/// <summary>
		/// start, end and title are ignored. The session only counts up from start.
		/// </summary>
		public IProgressSession StartTask(int start, int end, string title) => new Session { Value = start };

		class Session : IProgressSession
		{
			public int Value;

			/// <summary>
			/// Never cancelled, since nothing can cancel it.
			/// </summary>
			public bool Cancelled => false;

			public void Incr(int amount) => Value += amount;

			public void Dispose()
			{
			}
		}
	}
}
