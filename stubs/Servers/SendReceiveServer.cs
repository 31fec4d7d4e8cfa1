// Stand-in for the Paratext Send/Receive server (the projects' shared repositories on the internet). GET /projects lists
// the Mercurial repositories of its folder ([{"name", "id", "url"}], the id from each one's Settings.xml at its tip), and
// Debian's hg serve serves them all, pushes allowed, at the URLs the list gives.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PTLite.Servers
{
	/// <summary>The Send/Receive server's stand-in: the repositories of a folder, listed and served by hg serve.</summary>
	public sealed class SendReceiveServer : LoopbackServer
	{
		readonly string _folder;
		readonly string _pidFile = Path.GetTempFileName();
		readonly string _repositoriesUrl;
		readonly PosixSignalRegistration[] _stopSignals;

		public SendReceiveServer(int port, string folder)
			: base(port)
		{
			_folder = Path.GetFullPath(folder);
			string config = Path.GetTempFileName();
			File.WriteAllText(config, $"[paths]\n/ = {_folder}/*\n[web]\npush_ssl = False\nallow-push = *\n");
			string output = Hg(_folder, $"serve -d -a 127.0.0.1 -p 0 --web-conf \"{config}\" --pid-file \"{_pidFile}\"");
			_repositoriesUrl = $"http://127.0.0.1:{Regex.Match(output, @"127\.0\.0\.1:(\d+)").Groups[1].Value}/";
			_stopSignals = new[] { PosixSignal.SIGTERM, PosixSignal.SIGINT }.Select(signal => PosixSignalRegistration.Create(signal, context => Dispose())).ToArray();
		}

		/// <summary>Runs Debian's hg in a folder and returns what it printed.</summary>
		public static string Hg(string folder, string args)
		{
			using (Process hg = Process.Start(new ProcessStartInfo("hg", args) { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true }))
			{
				string output = hg.StandardOutput.ReadToEnd();
				hg.WaitForExit();
				return output;
			}
		}

		protected override (int status, string body) Answer(HttpListenerRequest request)
		{
			if (request.HttpMethod != "GET" || request.Url.AbsolutePath.TrimEnd('/') != "/projects")
				return (404, "{\"error\":\"not found\"}");
			var projects = Directory.GetDirectories(_folder).Where(d => Directory.Exists(Path.Combine(d, ".hg"))).Select(d => new
			{
				name = Path.GetFileName(d),
				id = Regex.Match(Hg(d, "cat -r tip Settings.xml"), "<Guid>(.*?)</Guid>").Groups[1].Value,
				url = _repositoriesUrl + Path.GetFileName(d) + "/",
			});
			return (200, JsonSerializer.Serialize(projects));
		}

		/// <summary>Stops hg serve with the server (or the process).</summary>
		public override void Dispose()
		{
			base.Dispose();
			try
			{
				Process.GetProcessById(int.Parse(File.ReadAllText(_pidFile).Trim())).Kill();
			}
			catch (ArgumentException)
			{
			}
		}
	}
}
