using System;
using System.Collections.Generic;
using Paratext.Data.ProblemReporter;

namespace PTLite
{
	/// <summary>Sends exception reports of this app version to the bug-tracking service.</summary>
	public class ParatextLiteErrorReporter : ErrorReporter
	{
		readonly string _version;

		public ParatextLiteErrorReporter(string version)
		{
			_version = version;
		}

		public override void ReportException(Exception e, IEnumerable<string> attachments) => throw new NotImplementedException("J50");
	}

	/// <summary>The usage tracker that feedback goes through.</summary>
	public class PTLiteTrackerManager : Paratext.Data.Feedback.ITrackerManager
	{
	}
}
