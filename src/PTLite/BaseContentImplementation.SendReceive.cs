using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NetLoc;
using Newtonsoft.Json.Linq;
using Paratext;
using Paratext.Data;
using Paratext.Data.Repository;
using PTLite.jsonInterops;
using PtxUtils;
using SharedNonPortable.Repository;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region Send/Receive
		/// <summary>The folder of a USB drive or SD card that holds the projects' repositories.</summary>
		const string RemovableRepositoriesFolder = "Paratext8Projects";

		CancellationTokenSource _progress;
		ProjectServe _projectServe;
		string _wifiServerAddress;

		/// <summary>
		/// What Send/Receive remembers (saved by OnSendReceived): "date:NAME" the last Send/Receive of a project, "tip:NAME"
		/// the changeset it ended at, "hidden:ID" a project hidden from the listing.
		/// </summary>
		SerializableStringDictionary SendReceiveMemento
		{
			get
			{
				string file = Path.Combine(Files, "settings", "SendReceiveMemento.xml");
				// The file is read only on the memento's first use. Later changes to the file
				// aren't read again.
				if (!lazyMemento.IsValueCreated && File.Exists(file))
				{
					foreach (KeyValuePair<string, string> item in Memento.FromXmlString<SerializableStringDictionary>(File.ReadAllText(file)))
						lazyMemento.Value[item.Key] = item.Value;
				}
				return lazyMemento.Value;
			}
		}

		public virtual List<RepoInfo> GetUSBRepos()
		{
			// Permission is asked before the mount point is looked up.
			RequestUSBWritePermissions();
			return RemovableRepos(GetUSBMountPoint(), "No USB drive was found.");
		}

		public virtual List<RepoInfo> GetSDCardRepos()
		{
			RequestSDCardWritePermissions();
			return RemovableRepos(GetSDCardMountPoint(), "No SD card was found.");
		}

		/// <summary>The projects of a USB drive or SD card and the projects of this device that aren't on it.</summary>
		List<RepoInfo> RemovableRepos(string mountPoint, string missing)
		{
			if (mountPoint == null)
				throw new DirectoryNotFoundException(Localizer.Str(missing));
			string folder = Path.Combine(mountPoint, RemovableRepositoriesFolder);
			// Only folders that are Mercurial repositories count. With no projects folder, the
			// listing holds only this device's projects.
			return Repos((Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0]).Where(Hg.IsRepository)
				.Select(repository => (Path.GetFileName(repository), RepositoryGuid(repository))));
		}

		/// <summary>The project id in the Settings.xml of a repository's tip.</summary>
		static string RepositoryGuid(string repository)
		{
			try
			{
				// Read from the tip revision, not the working folder. A missing settings file or
				// bad XML gives a null id.
				return XDocument.Parse(Hg.Default.GetTextFileRevision(repository, "tip", ProjectFileAccessSettingsFile)).Root?.Element("Guid")?.Value;
			}
			catch (Exception e) when (e is HgFileNotFoundException || e is System.Xml.XmlException)
			{
				return null;
			}
		}

		const string ProjectFileAccessSettingsFile = Paratext.Data.ProjectFileAccess.ProjectFileManager.SettingsFileName;

		/// <summary>The listing of the projects (name, id) of a Send/Receive source, with the projects of this device it lacks (local only).</summary>
		List<RepoInfo> Repos(IEnumerable<(string name, string id)> remote)
		{
			var repos = remote.Select(r => Repo(r.name, r.id, false)).ToList();
			// Names compare ignoring case, so a project the source lists isn't listed again as
			// local.
			repos.AddRange(ScrTextCollection.ScrTexts(IncludeProjects.ScriptureOnly)
				.Where(s => !repos.Any(r => r.name.Equals(s.Name, StringComparison.OrdinalIgnoreCase)))
				.Select(s => Repo(s.Name, s.Settings.Guid.ToString(), true)));
			return repos;
		}

		RepoInfo Repo(string name, string id, bool localOnly)
		{
			ScrText scrText = ScrTextCollection.Find(name);
			SendReceiveMemento.TryGetValue("date:" + name, out string date);
			SendReceiveMemento.TryGetValue("tip:" + name, out string tip);
			// A project never sent or received has no tip, so a project on this device counts as
			// modified.
			bool modified = scrText != null && (Hg.Default.HasUncommittedChanges(scrText.Directory) || tip != Hg.Default.TipId(scrText.Directory));
			// Parsed with RoundtripKind because the date is saved as a UTC "o" string, keeping it
			// UTC for the subtraction.
			string since = date == null ? null : ParatextUtils.FormatTimeSpan(DateTime.UtcNow - DateTime.Parse(date, null, System.Globalization.DateTimeStyles.RoundtripKind));
			// A project is new when it isn't on this device or has no date. Only a project with an
			// id can be hidden.
			return new RepoInfo(name, id, scrText == null || date == null, since, modified, localOnly,
				id != null && SendReceiveMemento.ContainsKey("hidden:" + id));
		}

		/// <summary>
		/// Sends and receives a project with a source ("usb", "sd", "wifi" after GetWiFiRepos, else the internet): a project
		/// this device lacks is got, one the source lacks is sent, else this device's changes are committed, the source's
		/// pulled and merged, and the result sent back. False when it was cancelled or the source could not be reached.
		/// </summary>
		public virtual bool GetRepo(string project, string source)
		{
			switch (source?.ToLowerInvariant())
			{
				case "usb":
				case "sd":
					// source is non-null here, since the switch matched it.
					string mountPoint = source.ToLowerInvariant() == "usb" ? GetUSBMountPoint() : GetSDCardMountPoint();
					if (mountPoint == null)
						return false;
					string repository = Path.Combine(mountPoint, RemovableRepositoriesFolder, project);
					// An empty repository is made on the drive only for a project this device has,
					// so that the project can be sent into it.
					if (!Hg.IsRepository(repository) && ScrTextCollection.Find(project) != null)
						Hg.Default.Init(repository);
					return SendReceive(project, repository);
				case "wifi":
					// _projectServe is set only by a GetWiFiRepos that the peer accepted. The
					// project is served just for this call.
					if (_projectServe == null || !_projectServe.Start(project))
						return false;
					try
					{
						string url = _peerToPeerSendReceivePortEncapsulator.Ask("url;", _wifiServerAddress);
						// An answer starting with "error" is a failure. Otherwise the trailing ';'
						// is trimmed to leave the URL.
						return url != null && !url.StartsWith("error") && SendReceive(project, url.TrimEnd(';'));
					}
					finally
					{
						_projectServe.Stop();
					}
				default:
					return SendReceive(project, GetInternetRepositoryUrl(project));
			}
		}

		bool SendReceive(string project, string remote)
		{
			// Without a progress token nothing can cancel.
			CancellationToken cancel = _progress?.Token ?? CancellationToken.None;
			ScrText scrText = ScrTextCollection.Find(project);
			// A project not on this device is cloned into a folder named after it.
			string local = scrText?.Directory ?? Path.Combine(ScrTextCollection.SettingsDirectory, project);
			try
			{
				if (scrText == null)
				{
					Hg.Default.Clone(remote, local);
					// Cancellation is checked only after the clone finishes. The folder is then
					// removed so it isn't taken for a project.
					if (cancel.IsCancellationRequested)
					{
						Directory.Delete(local, true);
						return false;
					}
				}
				else
				{
					new VersionedText(scrText).Commit("Send/Receive");
					// Cancellation is checked only before the pull and before the merge. Once
					// merging starts, the push always follows.
					cancel.ThrowIfCancellationRequested();
					Hg.Default.Pull(local, remote);
					cancel.ThrowIfCancellationRequested();
					Hg.Default.Merge(local, VersionedText.User);
					Hg.Default.Push(local, remote);
				}
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			// Refreshed so that a cloned project is found. The date and tip are recorded after
			// that, and OnSendReceived saves them.
			ScrTextCollection.RefreshScrTexts();
			SendReceiveMemento["date:" + project] = DateTime.UtcNow.ToString("o");
			SendReceiveMemento["tip:" + project] = Hg.Default.TipId(local);
			OnSendReceived();
			if (scrText != null)
				_cSharpObject?.EmitProjectChanged(project);
			return true;
		}

		/// <summary>Ends a series of GetRepo calls: a WiFi peer is told this device is done.</summary>
		public virtual void EndGetRepos()
		{
			if (_projectServe == null)
				return;
			_projectServe.Stop();
			// The peer is told to release only after serving has stopped. Clearing _projectServe
			// means WiFi needs GetWiFiRepos again.
			_peerToPeerSendReceivePortEncapsulator.Ask("release;", _wifiServerAddress);
			_projectServe = null;
		}

		public virtual bool IsPresent(string project) => ScrTextCollection.IsPresent(project);

		/// <summary>Hides (or shows again) a project, by its id, in the Send/Receive listing.</summary>
		public virtual void HideSRProject(string project, bool hide)
		{
			if (hide)
				SendReceiveMemento["hidden:" + project] = "T";
			else
				SendReceiveMemento.Remove("hidden:" + project);
			OnSendReceived();
		}

		/// <summary>A token for the Send/Receive about to start, which CancelProgress cancels.</summary>
		public virtual object GetProgressToken() => _progress = new CancellationTokenSource();

		public virtual void CancelProgress(object progressToken) => (progressToken as CancellationTokenSource)?.Cancel();

		public virtual void ResetProgress(object progressToken)
		{
			// Cleared only when this is still the current token, so resetting an older token
			// leaves a newer one in place.
			if (_progress == progressToken)
				_progress = null;
		}

		/// <summary>
		/// The projects of a WiFi peer (<paramref name="serverAddress"/>), once its user allows this device (asked again
		/// every second until then, or until cancelled), with this device's projects it lacks; null when refused.
		/// </summary>
		public virtual List<RepoInfo> GetWiFiRepos(string serverAddress, Func<bool> isCanceled, Action handleRejectedConnection)
		{
			while (true)
			{
				// The peer answers "rejected;", "ok;" followed by the JSON list, or anything else
				// while its user hasn't decided. Null means no answer.
				string answer = _peerToPeerSendReceivePortEncapsulator.Ask("list " + _peerToPeerSendReceivePortEncapsulator.DeviceLabel + ";", serverAddress);
				if (answer == null)
					throw new IOException(string.Format(Localizer.Str("The device {0} does not answer."), serverAddress));
				if (answer.StartsWith("rejected;"))
				{
					handleRejectedConnection();
					return null;
				}
				if (answer.StartsWith("ok;"))
				{
					_wifiServerAddress = serverAddress;
					_projectServe = new ProjectServe(_peerToPeerSendReceivePortEncapsulator, serverAddress);
					// Substring(3) drops the "ok;" prefix.
					return Repos(JArray.Parse(answer.Substring(3)).Select(p => ((string)p["name"], (string)p["id"])));
				}
				if (isCanceled())
					return null;
				// Asked once a second until an answer, a refusal or cancellation.
				Thread.Sleep(1000);
			}
		}

		/// <summary>The peers on the local (WiFi-Direct) network, as an array of <see cref="AddressAndLabel"/>.</summary>
		public virtual string QueryOtherDevices() => _peerToPeerSendReceivePortEncapsulator.QueryOtherDevices().ToString(Newtonsoft.Json.Formatting.None);

		public abstract void OpenWiFiSettings();

		/// <summary>Gets a project from the URL of its Mercurial repository into a folder named as the project.</summary>
		public virtual void ImportProjectFromURL(string url)
		{
			// Cloned into a unique folder first, because the project's name is only known from its
			// settings.
			string folder = Path.Combine(ScrTextCollection.SettingsDirectory, "import-" + Guid.NewGuid().ToString("N"));
			Hg.Default.Clone(url, folder);
			string name = File.Exists(Path.Combine(folder, ProjectFileAccessSettingsFile)) ? new ScrText(folder).Name : null;
			string target = name == null ? null : Path.Combine(ScrTextCollection.SettingsDirectory, name);
			// An existing project folder is never overwritten. The temporary clone is deleted
			// before throwing.
			if (target == null || Directory.Exists(target))
			{
				Directory.Delete(folder, true);
				throw new InvalidOperationException(name == null ? string.Format(Localizer.Str("{0} holds no project."), url)
					: string.Format(Localizer.Str("A project {0} is already on this device."), name));
			}
			Directory.Move(folder, target);
			ScrTextCollection.RefreshScrTexts();
			_cSharpObject?.UpdateNumberOfProjectsMeta();
		}

		/// <summary>
		/// The projects of the Send/Receive server (its "projects" list: name, id and the URL of each one's repository), with
		/// this device's projects it lacks. Only a registered user may Send/Receive over the internet: the registry is asked
		/// first (see IsRegistered), and the internet must be allowed.
		/// </summary>
		public virtual List<RepoInfo> GetInternetRepos()
		{
			if (InternetAccess.Status != InternetAccessStatus.Available)
				throw new InvalidOperationException(Localizer.Str("The use of the internet is turned off."));
			if (!IsRegistered)
				throw new UnauthorizedAccessException(Localizer.Str("Only a registered user can Send/Receive over the internet."));
			JArray projects = JArray.Parse(new RESTClient(InternetAccess.SendReceiveServer + "/", GetAppInfo().packageVersion).Get("projects"));
			// Kept for GetRepo's default source. ToDictionary throws when two names differ only in
			// case.
			_internetRepositoryUrls = projects.ToDictionary(p => (string)p["name"], p => (string)p["url"], StringComparer.OrdinalIgnoreCase);
			return Repos(projects.Select(p => ((string)p["name"], (string)p["id"])));
		}

		Dictionary<string, string> _internetRepositoryUrls = new Dictionary<string, string>();

		/// <summary>The URL of a project's repository on the Send/Receive server, as its last listing gave it.</summary>
		string GetInternetRepositoryUrl(string project) => _internetRepositoryUrls.TryGetValue(project, out string url) ? url
			: throw new InvalidOperationException(string.Format(Localizer.Str("{0} is not on the Send/Receive server."), project));
		#endregion
	}
}
