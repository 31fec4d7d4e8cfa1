using System;

namespace PTLite
{
	public class AsyncResult
	{
		public event Action<bool, string, string, string> Completed = (a, b, e, m) => { };
		public event Action<string> Cancel = (a) => { };
		public bool IsComplete { get; private set; }
		public bool IsSuccess { get; private set; }
		public bool Canceled { get; private set; }
		public string Result { get; set; }

		public void Success (string result = null)
		{
			Result = result;
			IsSuccess = true;
			IsComplete = true;
			Completed (true, result, null, null);
		}

		public void Fail (string failMessage = null, string stackTrace = null, string exceptionName = null)
		{
			Result = failMessage;
			IsSuccess = false;
			IsComplete = true;
			Completed (false, failMessage, stackTrace, exceptionName);
		}

		public void RequestCancel (string cancelId)
		{
			Canceled = true;
			Cancel (cancelId);
		}
	}
}
