using System.Threading;

namespace PtxUtils.Progress
{
	/// <summary>Whether the user may cancel a long operation.</summary>
	public enum CancelModes
	{
		/// <summary>
		/// The operation runs to its end; no cancel is offered.
		/// </summary>
		NotCancelable,
		Cancelable
	}

	/// <summary>
	/// Runs long operations and work that must be on the user-interface thread. The platform sets
	/// <see cref="Implementation"/> and supplies the members below.
	/// </summary>
	public abstract class ProgressUtils
	{
		/// <summary>
		/// The platform sets this; it is null until then, so members can't be reached through it
		/// before that.
		/// </summary>
		public static ProgressUtils Implementation { get; set; }

		/// <summary>
		/// True when the calling thread is the main UI thread.
		/// </summary>
		protected abstract bool OnMainUiThreadInternal { get; }

		/// <summary>Runs <paramref name="action"/> on the UI thread and waits for it.</summary>
		protected abstract void InvokeOnUIThreadInternal(ThreadStart action, bool exclusively);

		/// <summary>Queues <paramref name="action"/> to run on the UI thread, without waiting.</summary>
		protected abstract void InvokeLaterOnUIThreadInternal(ThreadStart action);

		/// <summary>Runs a long operation, showing its progress under <paramref name="title"/>.</summary>
		protected abstract void ExecuteInternal(string title, CancelModes cancelMode, ThreadStart action, bool topMost);

		/// <summary>Runs a long operation on the calling thread.</summary>
		protected abstract void ExecuteOnSameThreadInternal(string title, CancelModes cancelMode, ThreadStart action);
	}
}
