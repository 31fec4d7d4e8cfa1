/*
 * Holds the one-shot outcome of a long operation. Success or Fail stores the result under a lock,
 * then runs the Completed handlers outside it. A handler added after completion is run at once
 * with the stored values. RequestCancel sets Canceled and raises Cancel so the running work can
 * stop.
 */
using System;

namespace PTLite
{
	public class AsyncResult
	{
		Action<bool, string, string, string> _completed = (a, b, e, m) => { };
		string _stackTrace, _exceptionName;

		/// <summary>Raised when the result completes; a handler added after that is called at once, so no caller misses it.</summary>
		public event Action<bool, string, string, string> Completed
		{
			add
			{
				lock (this)
				{
					if (!IsComplete)
					{
						_completed += value;
						return;
					}
				}
				// The handler is invoked outside the lock, with the stored outcome.
				value (IsSuccess, Result, _stackTrace, _exceptionName);
			}
			remove
			{
				lock (this)
					_completed -= value;
			}
		}
		public event Action<string> Cancel = (a) => { };
		public bool IsComplete { get; private set; }
		public bool IsSuccess { get; private set; }
		public bool Canceled { get; private set; }
		public string Result { get; set; }

		public void Success (string result = null)
		{
			lock (this)
			{
				Result = result;
				IsSuccess = true;
				IsComplete = true;
			}
			// A handler added after IsComplete became true runs directly instead of joining
			// _completed, so none runs twice.
			_completed (true, result, null, null);
		}

		public void Fail (string failMessage = null, string stackTrace = null, string exceptionName = null)
		{
			lock (this)
			{
				Result = failMessage;
				IsSuccess = false;
				_stackTrace = stackTrace;
				_exceptionName = exceptionName;
				IsComplete = true;
			}
			_completed (false, failMessage, stackTrace, exceptionName);
		}

		public void RequestCancel (string cancelId)
		{
			Canceled = true;
			Cancel (cancelId);
		}
	}
}
