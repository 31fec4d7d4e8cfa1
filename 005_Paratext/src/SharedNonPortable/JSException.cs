using System;

namespace SharedNonPortable
{
	public class JSException : Exception
	{
		public override string StackTrace { get; }

		public JSException(string message, string stackTrace)
			: base(message)
		{
			StackTrace = stackTrace;
		}
	}
}
