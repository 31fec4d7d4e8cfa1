using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Paratext.Data.Feedback;
using Paratext.Data.ProblemReporter;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region error reports, feedback, screenshots and the log
		/// <summary>Sends an error of the page (its message and stack) to the bug-tracking service, with the log.</summary>
		public abstract void ReportException(string message, string stack);

		/// <summary>Sends an exception to the bug-tracking service, with the log.</summary>
		public abstract void ReportException(System.Exception e);

		/// <summary>Takes a screenshot and keeps the page's html (base64) for feedback; gives the screenshot's file.</summary>
		public abstract string TakeScreenshot(string htmlDump);

		/// <summary>Zips files (the log as it is now) into the one attachment of a problem report, in the app's cache; gives its path.</summary>
		protected string CreateProblemReportAttachment(string[] files)
		{
			string zipPath = Path.Combine(Files, "cache", "ProblemReport.zip");
			Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
			// The zip is created anew, because Create mode fails on an existing file. File.Delete
			// doesn't throw when there is no file.
			File.Delete(zipPath);
			using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
			{
				// Files that don't exist are skipped, so the zip may have no entries.
				foreach (string file in files.Where(File.Exists))
				{
					// FileShare.ReadWrite lets the log be read while its writer still holds it
					// open.
					using (Stream entry = zip.CreateEntry(Path.GetFileName(file)).Open())
					using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						source.CopyTo(entry);
				}
			}
			return zipPath;
		}

		/// <summary>
		/// Files the user's feedback as an issue of the feedback service, with the last screenshot and the page's html when
		/// asked to send the screenshot; gives the issue's id.
		/// </summary>
		public virtual string ReportFeedback(string title, string severity, string project, string steps, string repeatable, string results,
			string expectedResults, string organization, bool sendScreenShot, string html, string screenshotdataurl)
		{
			string description = $"Severity: {severity}\r\nProject: {project}\r\nOrganization: {organization}\r\nRepeatable: {repeatable}\r\n\r\n" +
				$"Steps:\r\n{steps}\r\n\r\nResults:\r\n{results}\r\n\r\nExpected results:\r\n{expectedResults}\r\n\r\n" +
				ProblemReporter.ProblemReportDetailsCreator?.CreateDetails();
			// A screenshot or html that was never taken is left out, not attached as missing.
			List<string> attachments = sendScreenShot ? new[] { GetFeedbackScreenShot(), GetFeedbackHtml() }.Where(File.Exists).ToList() : new List<string>();
			return FeedbackManager.Tracker.CreateIssue(title, description, attachments);
		}

		/// <summary>
		/// A page of the log, whose pages are its files from the newest: 0 is the file being written, 1 the one before it; -1
		/// is the oldest, -2 the one after it. Null past either end.
		/// </summary>
		public virtual string GetLogPageReverse(int pageNum)
		{
			// Flushed first so that page 0 holds everything traced so far.
			TraceFlush();
			List<string> pages = new[] { _ptliteLogFilePath, _ptliteLogFilePath + ".old" }.Where(File.Exists).ToList();
			// With both files, -1 gives index 1 (".old") and -2 gives 0. With only the current
			// file, -1 and 0 both give it.
			int index = pageNum >= 0 ? pageNum : pages.Count + pageNum;
			if (index < 0 || index >= pages.Count)
				return null;
			using (var reader = new StreamReader(new FileStream(pages[index], FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return reader.ReadToEnd();
		}
		#endregion
	}
}
