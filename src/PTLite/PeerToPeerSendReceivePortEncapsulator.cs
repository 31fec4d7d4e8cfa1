using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Networking;
using Paratext.Data.Repository;
using PtxUtils.Networking;

namespace PTLite
{
	/// <summary>
	/// Listens for other devices on the local (WiFi-Direct) network that ask this device to share its projects, and asks
	/// other devices. A peer sends one command a connection, ending in ';', and gets one answer: "label;" (this device's
	/// label), "list LABEL;" (the projects, once this device's user allows the peer), "serve PROJECT;" (serves the
	/// project's repository with hg serve; a project it doesn't have gets an empty repository), "url;" (where it is served),
	/// "endserve;" (stops serving and takes in what the peer sent) and "release;" (the peer is done).
	/// </summary>
	public class PeerToPeerSendReceivePortEncapsulator : IPortEncapsulator
	{
		/// <summary>The port peers connect to.</summary>
		public static int Port = 41720;

		/// <summary>
		/// The environment variable naming a folder that stands in for the WiFi-Direct group: when it is set, a device listens
		/// on a free port of 127.0.0.1 and writes its label in the file PORT.peer there, and its peers are the other files.
		/// </summary>
		public const string GroupFolderVariable = "PTLITE_WIFI_DIRECT_GROUP";

		readonly string _deviceLabel;
		TcpListener _listener;
		string _groupFile;
		string _servedProject;
		string _servedFolder;
		string _serveUrl;
		string _servePidFile;
		/// <summary>
		/// The repository tip when serving began. EndServe compares against it to learn whether the
		/// peer pushed.
		/// </summary>
		string _tipBeforeServe;

		public PeerToPeerSendReceivePortEncapsulator(string deviceLabel)
		{
			_deviceLabel = deviceLabel;
		}

		/// <summary>A peer (address, label) asks to share: true granted, false refused, null not yet answered.</summary>
		public event Func<string, string, bool?> RequestPermission;

		public event Action<string> ReleasePermission;

		public event Action NumberOfProjectsChanged;

		public event Action<string> ReloadProject;

		public string DeviceLabel => _deviceLabel;

		/// <summary>
		/// Read on every use, so a change to the variable affects the next call.
		/// </summary>
		static string GroupFolder => Environment.GetEnvironmentVariable(GroupFolderVariable);

		public void StartListening()
		{
			try
			{
				bool inGroupFolder = !string.IsNullOrEmpty(GroupFolder);
				// In the group folder, port 0 lets the system pick a free port, which then names
				// this device's peer file. Otherwise every address is bound on Port.
				_listener = new TcpListener(inGroupFolder ? IPAddress.Loopback : IPAddress.Any, inGroupFolder ? 0 : Port);
				_listener.Start();
				if (inGroupFolder)
				{
					Directory.CreateDirectory(GroupFolder);
					_groupFile = Path.Combine(GroupFolder, ((IPEndPoint)_listener.LocalEndpoint).Port + ".peer");
					File.WriteAllText(_groupFile, _deviceLabel);
				}
			}
			catch (SocketException e)
			{
				Trace.TraceError($"Peer to peer listening on port {Port} failed: {e.Message}");
				// With no listener the accept loop below never starts.
				_listener = null;
				return;
			}
			Task.Run(async () =>
			{
				// Ends when StopListening clears _listener, or when Stop makes the pending accept
				// throw.
				while (_listener != null)
				{
					TcpClient client;
					try
					{
						client = await _listener.AcceptTcpClientAsync();
					}
					catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
					{
						return;
					}
					// Each connection is answered on its own task, so a slow peer doesn't hold up
					// the next accept.
					_ = Task.Run(() => Answer(client));
				}
			});
		}

		public void StopListening()
		{
			_listener?.Stop();
			_listener = null;
			// Removing the file takes this device out of the others' QueryOtherDevices.
			if (_groupFile != null)
				File.Delete(_groupFile);
		}

		/// <summary>The other devices of the group that answer, as "address" and "label".</summary>
		public JArray QueryOtherDevices()
		{
			var devices = new JArray();
			if (string.IsNullOrEmpty(GroupFolder) || !Directory.Exists(GroupFolder))
				return devices;
			// This device's own file is excluded. A file's name is its device's port. A device
			// that doesn't answer is left out.
			foreach (string file in Directory.GetFiles(GroupFolder, "*.peer").Where(f => f != _groupFile))
			{
				string address = "127.0.0.1:" + Path.GetFileNameWithoutExtension(file);
				string label = Ask("label;", address);
				if (label != null)
					devices.Add(new JObject { ["address"] = address, ["label"] = label.TrimEnd(';') });
			}
			return devices;
		}

		/// <summary>Sends a command to the device at <paramref name="serverAddress"/> ("host" or "host:port") and returns its
		/// answer, or null when it doesn't answer.</summary>
		public string Ask(string command, string serverAddress)
		{
			try
			{
				using (var client = new TcpClient())
				{
					// Port is used when the address gives none.
					client.Connect(NetworkUtils.ParseEndPoint(serverAddress, Port));
					using (var stream = client.GetStream())
					using (var reader = new StreamReader(stream))
					using (var writer = new StreamWriter(stream) { AutoFlush = true })
					{
						// One command line out, and the answer is the first line back.
						writer.WriteLine(command);
						return reader.ReadLine();
					}
				}
			}
			catch (Exception e) when (e is SocketException || e is IOException || e is FormatException)
			{
				Trace.TraceWarning($"{serverAddress} gave no answer to {command}: {e.Message}");
				return null;
			}
		}

		void Answer(TcpClient client)
		{
			using (client)
			using (var stream = client.GetStream())
			using (var reader = new StreamReader(stream))
			using (var writer = new StreamWriter(stream) { AutoFlush = true })
			{
				// Only the first line is read. A peer that closes without sending gets an
				// unknown-command error.
				string command = reader.ReadLine()?.Trim() ?? "";
				string address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
				string answer;
				try
				{
					answer = HandleCommand(command.TrimEnd(';'), address);
				}
				catch (Exception e)
				{
					// Newlines are replaced so the error fits the single line that Ask reads.
					answer = "error: " + e.Message.Replace('\n', ' ') + ";";
				}
				writer.WriteLine(answer);
			}
		}

		string HandleCommand(string command, string address)
		{
			int space = command.IndexOf(' ');
			string argument = space < 0 ? "" : command.Substring(space + 1).Trim();
			// "serve MyProj" gives the verb "serve" and the argument "MyProj".
			switch (space < 0 ? command : command.Substring(0, space))
			{
				case "label":
					return _deviceLabel + ";";
				case "list":
					// The argument is the peer's label. No handler, or no answer yet, gives null
					// and "wait;".
					bool? allowed = RequestPermission?.Invoke(address, argument);
					if (allowed != true)
						return allowed == null ? "wait;" : "rejected;";
					return "ok;" + new JArray(ScrTextCollection.ScrTexts(IncludeProjects.ScriptureOnly)
						.Select(s => new JObject { ["name"] = s.Name, ["id"] = s.Settings.Guid.ToString() })).ToString(Newtonsoft.Json.Formatting.None);
				case "serve":
					// Only an explicit true allows serving. The label passed here is empty.
					if (RequestPermission?.Invoke(address, "") != true)
						return "error: not allowed;";
					return Serve(argument);
				case "url":
					if (RequestPermission?.Invoke(address, "") != true)
						return "error: not allowed;";
					return _serveUrl == null ? "error: not serving;" : _serveUrl + ";";
				case "endserve":
					if (RequestPermission?.Invoke(address, "") != true)
						return "error: not allowed;";
					return EndServe();
				case "release":
					ReleasePermission?.Invoke(address);
					return "ok;";
				default:
					return "error: unknown command " + command + ";";
			}
		}

		/// <summary>Serves a project's repository (its changes committed first), or an empty one for a project this device doesn't have.</summary>
		string Serve(string project)
		{
			lock (this)
			{
				// One project is served at a time. The lock makes this check and the setting of
				// the fields below one step.
				if (_servedProject != null)
					return "error: serve already running;";
				// The name must be a single path segment, so the folder stays directly under the
				// settings folder.
				if (string.IsNullOrEmpty(project) || Path.GetFileName(project) != project || project == "." || project == "..")
					return "error: no project " + project + ";";
				ScrText scrText = ScrTextCollection.Find(project);
				string folder = scrText?.Directory ?? Path.Combine(ScrTextCollection.SettingsDirectory, project);
				// Changes are committed first so the peer pulls the current text. An unknown
				// project gets a new empty repository to push into.
				if (scrText != null)
					new VersionedText(scrText).Commit("Send/Receive");
				else
					Hg.Default.Init(folder);
				_tipBeforeServe = Hg.Default.TipId(folder);
				_servePidFile = Path.GetTempFileName();
				_serveUrl = Hg.Default.Serve(folder, _servePidFile);
				_servedFolder = folder;
				_servedProject = project;
				return "ok;";
			}
		}

		/// <summary>Stops serving; when the peer sent changes, the project's folder is brought to them and the page told.</summary>
		string EndServe()
		{
			lock (this)
			{
				// An endserve while nothing is served is still answered "ok;".
				if (_servedProject == null)
					return "ok;";
				try
				{
					// Covers a missing process (ArgumentException), an unreadable pid file
					// (FormatException) and a process that already exited
					// (InvalidOperationException).
					Process.GetProcessById(int.Parse(File.ReadAllText(_servePidFile).Trim())).Kill();
				}
				catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
				{
					Trace.TraceWarning($"hg serve of {_servedProject} had stopped: {e.Message}");
				}
				File.Delete(_servePidFile);
				string project = _servedProject;
				string folder = _servedFolder;
				// Checked before the refresh below, so a project that arrived with this serve
				// counts as new.
				bool isNew = ScrTextCollection.Find(project) == null;
				// Cleared before the update, so a new serve can start even when the update throws.
				_servedProject = _serveUrl = null;
				// An unchanged tip means the peer pushed nothing.
				if (Hg.Default.TipId(folder) == _tipBeforeServe)
					return "ok;";
				// The working folder takes the pushed changes, then the collection is refreshed so
				// a new project is found.
				Hg.Default.Update(folder);
				ScrTextCollection.RefreshScrTexts();
				if (isNew)
					NumberOfProjectsChanged?.Invoke();
				else
					ReloadProject?.Invoke(project);
				return "ok;";
			}
		}
	}
}
