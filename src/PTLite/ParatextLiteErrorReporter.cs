using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Feedback;
using Paratext.Data.ProblemReporter;
using PtxUtils;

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

		/// <summary>Files the exception, with the product's and the platform's details, as an issue of the feedback service.</summary>
		public override void ReportException(Exception e, IEnumerable<string> attachments)
		{
			// When no details creator is set, the null concatenates as empty and only the
			// exception's text follows the newline.
			FeedbackManager.Tracker.CreateIssue($"Paratext Lite {_version}: {e.GetType().Name}: {e.Message}",
				ProblemReporter.ProblemReportDetailsCreator?.CreateDetails() + Environment.NewLine + e, attachments);
		}
	}

	/// <summary>
	/// The usage tracker that feedback goes through: the feedback service that PTLITE_FEEDBACK_SERVER names, to which a
	/// report is posted as JSON (its title, description and attachments by file name, base64-encoded) and which answers its issue id.
	/// </summary>
	public class PTLiteTrackerManager : ITrackerManager
	{
		public string CreateIssue(string title, string description, IEnumerable<string> attachments)
		{
			// Throws when the feedback server variable is unset, before any attachment is read.
			string server = InternetAccess.FeedbackServer ??
				throw new InvalidOperationException($"No feedback service: {InternetAccess.FeedbackServerVariable} is not set");
			// Each attachment is read whole into memory. Two attachments with the same file name
			// make ToDictionary throw.
			string report = JsonConvert.SerializeObject(new
			{
				title,
				description,
				attachments = attachments.ToDictionary(Path.GetFileName, path => Convert.ToBase64String(File.ReadAllBytes(path))),
			});
			// The answer must be a JSON object. Without an "id" the result is null.
			return (string)JObject.Parse(new RESTClient(server, Platform.PackageVersion).PostFormData(null, "issues", report))["id"];
		}
	}
}
