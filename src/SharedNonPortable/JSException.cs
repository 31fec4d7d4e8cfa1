/*
 * Carries a JavaScript error's message and stack as a .NET exception, with lowercase aliases.
 */
using System;

namespace SharedNonPortable
{
	public class JSException : Exception
	{
		public override string StackTrace { get; }

		public JSException(string message, string stack)
			: base(message)
		{
			StackTrace = stack;
		}

		public string message => Message;

		public string stack => StackTrace;
	}
}
