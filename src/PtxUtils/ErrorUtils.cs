using System;
using System.Diagnostics;
using System.Threading;

namespace PtxUtils
{
	/// <summary>Runs code whose failures are expected and may be passed over; the reason says why.</summary>
	public static class ErrorUtils
	{
		/// <summary>Runs <paramref name="action"/>, passing over exceptions of type <typeparamref name="TException"/> only.</summary>
		public static void IgnoreError<TException>(string reason, Action action) where TException : Exception
		{
			try
			{
				action();
			}
			catch (TException e)
			{
				// Exceptions of any other type pass on to the caller.
				Trace.TraceWarning($"Ignored error ({reason}): {e.Message}");
			}
		}

		/// <summary>Returns the result of <paramref name="function"/>, or the default value when it throws.</summary>
		public static T IgnoreErrors<T>(string reason, Func<T> function, bool traceErrors)
		{
			try
			{
				return function();
			}
			catch (Exception e)
			{
				if (traceErrors)
					Trace.TraceWarning($"Ignored error ({reason}): {e.Message}");
				// For value types this is 0 or false, so a caller cannot tell a failure from a
				// real default result.
				return default(T);
			}
		}

		/// <summary>
		/// Runs <paramref name="action"/> up to <paramref name="tries"/> times, waiting
		/// <paramref name="msBetween"/> ms between tries, until it succeeds; passes over the last failure.
		/// </summary>
		public static void IgnoreErrorsWithRetry(string reason, Action action, int tries, int msBetween)
		{
			// The action runs at least once, even when tries is 0 or less.
			for (int i = 1; ; i++)
			{
				try
				{
					action();
					return;
				}
				catch (Exception e)
				{
					if (i >= tries)
					{
						Trace.TraceWarning($"Ignored error after {i} tries ({reason}): {e.Message}");
						return;
					}
				}
				// Reached only after a failure that was not the last try.
				Thread.Sleep(msBetween);
			}
		}

		/// <summary>
		/// Calls <paramref name="function"/> up to <paramref name="tries"/> times, waiting <paramref name="msBetween"/> ms
		/// between tries, until it gives an answer (not null, no exception); default when it never does.
		/// </summary>
		public static T RetryFunction<T>(string reason, Func<T> function, int tries = 3, int msBetween = 100) where T : class
		{
			// With tries below 1, the function is never called and null is returned. With the
			// defaults, waiting totals at most 200 ms.
			for (int i = 1; i <= tries; i++)
			{
				try
				{
					T answer = function();
					// A null answer counts as a failed try, but it is not traced.
					if (answer != null)
						return answer;
				}
				catch (Exception e)
				{
					Trace.TraceWarning($"Try {i} failed ({reason}): {e.Message}");
				}
				if (i < tries)
					Thread.Sleep(msBetween);
			}
			return null;
		}
	}
}
