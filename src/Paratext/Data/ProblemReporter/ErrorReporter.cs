using System;
using System.Collections.Generic;

namespace Paratext.Data.ProblemReporter
{
	/// <summary>Sends reports of unexpected exceptions. The application sets <see cref="Default"/>.</summary>
	public abstract class ErrorReporter
	{
		/// <summary>
		/// Null until the application sets it.
		/// </summary>
		public static ErrorReporter Default { get; set; }

		/// <summary>Reports <paramref name="exception"/> with the files at the paths in <paramref name="attachments"/>.</summary>
		public abstract void ReportException(Exception exception, IEnumerable<string> attachments);
	}
}
