// Stand-in for the feedback and error-report service (the issue tracker that users' feedback and the app's problem
// reports are sent to). A report posted to /issues as JSON ({"title", "description", "attachments": {name: base64}}) is
// written in its folder as a folder named by the issue id it answers ({"id": "1"}): report.txt (the title, then the
// description) and each attachment as a file of its name.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;

namespace PTLite.Servers
{
	/// <summary>The feedback service's stand-in: each report becomes a numbered folder of files.</summary>
	public sealed class FeedbackServer : LoopbackServer
	{
		readonly string _folder;
		readonly object _lock = new object();

		public FeedbackServer(int port, string folder)
			: base(port)
		{
			_folder = folder;
		}

		protected override (int status, string body) Answer(HttpListenerRequest request)
		{
			if (request.HttpMethod != "POST" || request.Url.AbsolutePath.TrimEnd('/') != "/issues")
				return (404, "{\"error\":\"not found\"}");
			var report = JsonSerializer.Deserialize<Report>(new StreamReader(request.InputStream).ReadToEnd());
			string folder;
			int id = 1;
			lock (_lock)
			{
				while (Directory.Exists(folder = Path.Combine(_folder, id.ToString())))
					id++;
				Directory.CreateDirectory(folder);
			}
			File.WriteAllText(Path.Combine(folder, "report.txt"), report.title + "\n\n" + report.description);
			foreach (KeyValuePair<string, string> attachment in report.attachments ?? new Dictionary<string, string>())
				File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(attachment.Key)), System.Convert.FromBase64String(attachment.Value));
			return (200, JsonSerializer.Serialize(new { id = id.ToString() }));
		}

		/// <summary>A report as the program posts it.</summary>
		public sealed class Report
		{
			public string title { get; set; }
			public string description { get; set; }
			public Dictionary<string, string> attachments { get; set; }
		}
	}
}
