using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PTLite.Tests
{
	/// <summary>
	/// The program started by the launcher's own start code on a temporary device folder, with what it sends to the page;
	/// the registry and the feedback service are their stand-ins, unless a test points the program elsewhere first.
	/// </summary>
	public sealed class LauncherSession : IDisposable
	{
		/// <summary>
		/// The launcher hands each script for the page to Add, and WaitFor blocks on this queue
		/// until one arrives.
		/// </summary>
		readonly BlockingCollection<string> _scripts = new BlockingCollection<string>();
		/// <summary>
		/// Every script taken from the queue is kept here, so a later wait can still find one that
		/// an earlier wait passed over.
		/// </summary>
		readonly List<string> _seen = new List<string>();
		readonly Launcher.Launcher _launcher;

		public LauncherSession(Action<string> prepareDevice = null)
		{
			DeviceDir = Path.Combine(Path.GetTempPath(), "ptlite-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DeviceDir);
			// This runs before the start, so the program finds the prepared projects and settings
			// when it starts.
			prepareDevice?.Invoke(DeviceDir);
			if (Environment.GetEnvironmentVariable(Paratext.Data.InternetAccess.RegistryServerVariable) == null)
				StandIns.PointTheProgramAtThem();
			_launcher = Launcher.Launcher.Start(DeviceDir, _scripts.Add);
			// The session can be used only once the page has got readyDone. Without it, the
			// constructor throws TimeoutException after 30 seconds.
			WaitFor("window.readyDone();");
		}

		public string DeviceDir { get; }

		public string ProjectsDir => Path.Combine(DeviceDir, "files", "Paratext8Projects");

		/// <summary>Makes a project folder with its Settings.xml and files under a device's projects folder.</summary>
		public static void MakeProject(string deviceDir, string name, string settings, params (string file, string text)[] files)
		{
			string folder = Path.Combine(deviceDir, "files", "Paratext8Projects", name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "Settings.xml"), settings);
			foreach (var (file, text) in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
				File.WriteAllText(Path.Combine(folder, file), text);
			}
		}

		/// <summary>Waits for a script that contains the text (the nth such script with <paramref name="occurrence"/>), and returns it.</summary>
		public string WaitFor(string text, int seconds = 30, int occurrence = 1)
		{
			// The lock is held while waiting, so waits from several threads run one after the
			// other.
			lock (_seen)
			{
				string found = _seen.Where(s => s.Contains(text)).Skip(occurrence - 1).FirstOrDefault();
				if (found != null)
					return found;
				// Earlier matches count toward occurrence. With one match already seen, occurrence
				// 2 returns the next match taken from the queue.
				int seen = _seen.Count(s => s.Contains(text));
				// The timeout restarts with each script taken, so a page that keeps sending other
				// scripts can stretch the wait well past seconds.
				while (_scripts.TryTake(out string script, TimeSpan.FromSeconds(seconds)))
				{
					_seen.Add(script);
					if (script.Contains(text) && ++seen == occurrence)
						return script;
				}
			}
			throw new TimeoutException($"the page got no script with {text}");
		}

		/// <summary>
		/// Calls an action and returns what its success callback carries (null for null); a fail callback throws. The user does
		/// <paramref name="meanwhile"/> (picks in a picker the call opens) before the answer comes.
		/// </summary>
		public string Call(string action, string simpleData = "", string json = "", Action meanwhile = null)
		{
			string id = _launcher.Call(action, simpleData, json);
			meanwhile?.Invoke();
			// The prefix stops at the id, so a fail answer also ends the wait, and the assertion
			// below then shows that script.
			string script = WaitFor($"window.csharp.callbacks['{id}");
			Assert.True(script.StartsWith($"window.csharp.callbacks['{id}success']"), script);
			// E.g. "...callbacks['7success'](true && 'It\'s');" gives "It's", and "(null && '')"
			// gives null. A success script of any other shape gives "".
			Match match = Regex.Match(script, @"^[^(]*\((null|true) && '((?:[^'\\]|\\.)*)'\);");
			return match.Groups[1].Value == "null" ? null : Regex.Unescape(match.Groups[2].Value.Replace("\\'", "'"));
		}

		/// <summary>Calls an action and returns its callback id (also its cancel id) without waiting for its answer.</summary>
		public string Start(string action, string simpleData = "", string json = "") => _launcher.Call(action, simpleData, json);

		/// <summary>Cancels a call under way, as the page's cancel does.</summary>
		public void Cancel(string id) => _launcher.Cancel(id);

		/// <summary>Calls an action that must fail, and returns its fail callback.</summary>
		public string CallFailing(string action, string simpleData = "", string json = "")
		{
			string id = _launcher.Call(action, simpleData, json);
			string script = WaitFor($"window.csharp.callbacks['{id}");
			Assert.StartsWith($"window.csharp.callbacks['{id}fail']", script);
			return script;
		}

		/// <summary>Picks a file for the page's image input in the device's file picker; true once the page has it.</summary>
		public bool PickFile(string path) => _launcher.PickFile(path);

		/// <summary>Picks a folder in the folder picker the app opened (null: cancels it).</summary>
		public void PickFolder(string path) => Assert.True(_launcher.PickFolder(path), "no folder picker opened");

		public void Dispose()
		{
			_launcher.Dispose();
			try
			{
				Directory.Delete(DeviceDir, true);
			}
			catch (IOException)
			{
			}
		}
	}

	/// <summary>
	/// The constructor reads a process-wide environment variable and each session starts its own
	/// launcher, so tests in this collection never run side by side.
	/// </summary>
	[CollectionDefinition("Launcher", DisableParallelization = true)]
	public class LauncherCollection
	{
	}
}
