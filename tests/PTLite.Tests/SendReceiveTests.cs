/*
 * Runs Send/Receive end to end through launcher sessions. It goes over a USB drive simulated by a
 * mounts file and a folder, through a second launcher process acting as a WiFi peer, and from a
 * Mercurial server started with hg serve. Projects and drive folders are moved between temporary
 * store folders and device folders, so one project can pass from session to session. The temporary
 * folders created are deleted at the end. The last test calls the Mercurial wrapper and the
 * endpoint parser directly.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PTLite.Servers;
using Xunit;

namespace PTLite.Tests
{
	/// <summary>J33-J36 Send/Receive through the launcher: a USB drive, a WiFi peer (a second launcher), a Mercurial URL.</summary>
	[Collection("Launcher")]
	public class SendReceiveTests
	{
		const string UsbRepo = "{\"source\":\"usb\",\"scrTextName\":\"P\"}";

		static string TempFolder() => Path.Combine(Path.GetTempPath(), "ptlite-sr-" + Guid.NewGuid().ToString("N"));

		/// <summary>The device's mounts file lists a USB drive, the folder <paramref name="usb"/> plugged in (moved) if there is one.</summary>
		static void PlugIn(string deviceDir, string usb)
		{
			// The mounts line names a vfat drive at /mnt/media_rw/USB1, which Drive maps into the
			// device folder.
			Directory.CreateDirectory(Path.Combine(deviceDir, "proc"));
			File.WriteAllText(Path.Combine(deviceDir, "proc", "mounts"), "/dev/block/vold/public:8,1 /mnt/media_rw/USB1 vfat rw,dirsync 0 0\n");
			Directory.CreateDirectory(Path.Combine(deviceDir, "mnt", "media_rw"));
			// Moving in a drive folder left by an earlier session keeps its repository. Without
			// one, as with an empty path, the drive starts empty.
			if (Directory.Exists(usb))
				Directory.Move(usb, Drive(deviceDir));
			else
				Directory.CreateDirectory(Drive(deviceDir));
		}

		static string Drive(string deviceDir) => Path.Combine(deviceDir, "mnt", "media_rw", "USB1");

		[Fact]
		public void AnUnregisteredUserIsRefusedTheInternetAndAHiddenProjectIsListedHidden()
		{
			using (var session = new LauncherSession(d => { HistoryTests.MakeProject(d); PlugIn(d, ""); }))
			{
				// No registration is written in this test, so the internet is refused and the
				// named project is not found on the server.
				Assert.Contains("Only a registered user can Send/Receive over the internet.", session.CallFailing("getRepos", "", "{\"source\":\"internet\"}"));
				Assert.Contains("P is not on the Send/Receive server.", session.CallFailing("getRepo", "", "{\"source\":\"internet\",\"scrTextName\":\"P\"}"));
				session.Call("hideSRProject", "0123456789abcdef0123456789abcdef01234567");
				Assert.True((bool)JArray.Parse(session.Call("getRepos", "", "{\"source\":\"usb\"}")).Single()["isHidden"]);
				session.Call("unhideSRProject", "0123456789abcdef0123456789abcdef01234567");
				Assert.False((bool)JArray.Parse(session.Call("getRepos", "", "{\"source\":\"usb\"}")).Single()["isHidden"]);
			}
		}

		[Fact]
		public void ChangesToTwoVersesOfAChapterMeetThroughAUsbDrive()
		{
			string store = TempFolder(), usb = Path.Combine(store, "USB1"), project = Path.Combine(store, "P");
			Directory.CreateDirectory(store);
			using (var a = new LauncherSession(d => { HistoryTests.MakeProject(d); PlugIn(d, usb); }))
			{
				Assert.True((bool)JArray.Parse(a.Call("getRepos", "", "{\"source\":\"usb\"}")).Single()["localOnly"]);
				Assert.Equal("false", a.Call("getRepo", "", UsbRepo));
				// The drive and the project are moved out before the session ends, so later
				// sessions can take them.
				Directory.Move(Drive(a.DeviceDir), usb);
				Directory.Move(Path.Combine(a.ProjectsDir, "P"), project);
			}
			using (var b = new LauncherSession(d => PlugIn(d, usb)))
			{
				// The second device has no project. P reaches it from the drive as a new project,
				// and its change to verse 2 goes back to the drive.
				Assert.True((bool)JArray.Parse(b.Call("getRepos", "", "{\"source\":\"usb\"}")).Single()["newProject"]);
				Assert.Equal("true", b.Call("getRepo", "", UsbRepo));
				HistoryTests.SaveVerse(b, "P", "1", "2", "\\v 2 The earth was empty.\n");
				Assert.Equal("false", b.Call("getRepo", "", UsbRepo));
				Directory.Move(Drive(b.DeviceDir), usb);
			}
			// The first device gets back its own copy of P, without the verse 2 change, and edits
			// verse 1. The exchange merges both, so "created" becomes "made" and "formless"
			// becomes "empty" in one file.
			using (var a = new LauncherSession(d => { Directory.CreateDirectory(Path.Combine(d, "files", "Paratext8Projects"));
				Directory.Move(project, Path.Combine(d, "files", "Paratext8Projects", "P")); PlugIn(d, usb); }))
			{
				HistoryTests.SaveVerse(a, "P", "1", "1", "\\v 1 In the beginning God made the heavens.\n");
				Assert.Equal("false", a.Call("getRepo", "", UsbRepo));
				Assert.Equal(HistoryTests.Genesis.Replace("created", "made").Replace("formless", "empty"),
					File.ReadAllText(Path.Combine(a.ProjectsDir, "P", "01GEN.SFM")));
			}
			Directory.Delete(store, true);
		}

		[Fact]
		public void AProjectGoesToAWiFiPeerAndComesBack()
		{
			string group = TempFolder(), peerDir = TempFolder();
			HistoryTests.MakeProject(peerDir);
			// The two launchers find each other through the group folder named by this variable.
			// The peer is a separate launcher process on its own device folder.
			Environment.SetEnvironmentVariable(PeerToPeerSendReceivePortEncapsulator.GroupFolderVariable, group);
			var startInfo = new ProcessStartInfo("dotnet", $"\"{typeof(Launcher.Launcher).Assembly.Location}\" \"{peerDir}\"")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			var peerScripts = new BlockingCollection<string>();
			using (Process peer = Process.Start(startInfo))
			{
				// Each line the peer writes is a script for its page, collected for WaitFor. Its
				// error output is read and dropped so that redirected stream keeps draining.
				peer.OutputDataReceived += (sender, e) => { if (e.Data != null) peerScripts.Add(e.Data); };
				peer.ErrorDataReceived += (sender, e) => { };
				peer.BeginOutputReadLine();
				peer.BeginErrorReadLine();
				try
				{
					using (var session = new LauncherSession())
					{
						string address = null;
						// Polls up to 60 times at 500 ms, about 30 seconds, for the peer to
						// appear.
						for (int i = 0; i < 60 && address == null; i++, Thread.Sleep(500))
							address = (string)JArray.Parse(session.Call("queryOtherDevices")).FirstOrDefault()?["address"];
						// getRepos blocks until the peer grants permission, so it runs on a task
						// while the test answers the peer's request through its input.
						Task<string> repos = Task.Run(() => session.Call("getRepos", "", $"{{\"source\":\"wifi\",\"param\":\"{address}\"}}"));
						WaitFor(peerScripts, "window.wifiDirectRequestPermission('127.0.0.1'");
						peer.StandardInput.WriteLine("[\"wifiDirectGrantPermission\", null, {\"address\":\"127.0.0.1\",\"allow\":true}]");
						Assert.Equal("P", (string)JArray.Parse(repos.Result).Single()["name"]);
						// A name of two dots returns false and leaves no repository in the peer's
						// files folder.
						Assert.Equal("false", session.Call("getRepo", "", "{\"source\":\"wifi\",\"scrTextName\":\"..\"}"));
						Assert.False(Directory.Exists(Path.Combine(peerDir, "files", ".hg")));
						Assert.Equal("true", session.Call("getRepo", "", "{\"source\":\"wifi\",\"scrTextName\":\"P\"}"));
						HistoryTests.SaveVerse(session, "P", "1", "2", "\\v 2 The earth was empty.\n");
						Assert.Equal("false", session.Call("getRepo", "", "{\"source\":\"wifi\",\"scrTextName\":\"P\"}"));
						// Once the exchange ends, the peer's page reports P changed, and the
						// peer's file holds the verse 2 change.
						session.Call("endGetRepos");
						WaitFor(peerScripts, "window.views.emitProjectChanged('P'");
						Assert.Equal(HistoryTests.Genesis.Replace("formless", "empty"),
							File.ReadAllText(Path.Combine(peerDir, "files", "Paratext8Projects", "P", "01GEN.SFM")));
					}
				}
				finally
				{
					// Whatever the outcome, the peer's input is closed, and the peer gets 30
					// seconds to exit before it is killed.
					Environment.SetEnvironmentVariable(PeerToPeerSendReceivePortEncapsulator.GroupFolderVariable, null);
					peer.StandardInput.Close();
					if (!peer.WaitForExit(30000))
						peer.Kill();
				}
			}
			Directory.Delete(peerDir, true);
			Directory.Delete(group, true);
		}

		/// <summary>
		/// Takes the peer's lines in order, dropping those that do not start with text. It throws
		/// once 30 seconds pass with no new line.
		/// </summary>
		static void WaitFor(BlockingCollection<string> scripts, string text)
		{
			while (scripts.TryTake(out string script, TimeSpan.FromSeconds(30)))
			{
				if (script.StartsWith(text))
					return;
			}
			throw new TimeoutException("the peer's page got no " + text);
		}

		[Fact]
		public void AProjectComesFromAMercurialUrlAndAUrlWithoutOneIsRefused()
		{
			string served = TempFolder();
			HistoryTests.MakeProject(served);
			string repository = Path.Combine(served, "files", "Paratext8Projects", "P"), pidFile = Path.Combine(served, "hg.pid");
			SendReceiveServer.Hg(repository, "init");
			SendReceiveServer.Hg(repository, "commit -A -u tester -m first");
			// hg serve is asked for any free port and reports the one it took. The digits between
			// a colon and a closing parenthesis are the port, so a line ending ":8000)" gives
			// 8000. The pid file lets finally stop the daemon.
			string port = Regex.Match(SendReceiveServer.Hg(repository, $"serve -d -a 127.0.0.1 -p 0 --pid-file \"{pidFile}\""), @":(\d+)\)").Groups[1].Value;
			try
			{
				using (var session = new LauncherSession())
				{
					session.Call("importProjectFromURL", $"http://127.0.0.1:{port}/");
					Assert.Equal("P", (string)JArray.Parse(session.Call("getProjects", "", "{\"includeResources\":false}")).Single()["name"]);
					// A URL with no repository fails with the server's 404, and with no mounts
					// file there is no USB drive.
					Assert.Contains("404", session.CallFailing("importProjectFromURL", $"http://127.0.0.1:{port}/nothing"));
					Assert.Contains("No USB drive was found.", session.CallFailing("getRepos", "", "{\"source\":\"usb\"}"));
				}
			}
			finally
			{
				Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())).Kill();
				Directory.Delete(served, true);
			}
		}

		[Fact]
		public void TheTipIdIsTheWholeNodeId_AndAnIPv6AddressWithoutAPortTakesTheDefaultPort()
		{
			string repository = TempFolder();
			// The global runner factory is cleared for this test and restored in finally.
			Func<string, string, string, SharedNonPortable.BaseHgExeRunner> runners = Paratext.Data.Repository.Hg.DefaultRunnerCreationFunc;
			Paratext.Data.Repository.Hg.DefaultRunnerCreationFunc = null;
			try
			{
				var hg = new Paratext.Data.Repository.Hg("hg", null, null);
				hg.Init(repository);
				Assert.Equal("", hg.TipId(repository));
				File.WriteAllText(Path.Combine(repository, "a.txt"), "a\n");
				// The fixed date makes the node id the same on every run. It starts with 0, so its
				// equality with TipId shows the whole id, leading zero included.
				hg.Run(repository, "commit -A -u u -d \"0 0\" -m m2");
				string node = hg.GetRevisions(repository).Single().Id;
				Assert.StartsWith("0", node);
				Assert.Equal(node, hg.TipId(repository));
			}
			finally
			{
				Paratext.Data.Repository.Hg.DefaultRunnerCreationFunc = runners;
				Directory.Delete(repository, true);
			}

			Assert.Equal(new System.Net.IPEndPoint(System.Net.IPAddress.Parse("fe80::1"), 41720), PtxUtils.Networking.NetworkUtils.ParseEndPoint("fe80::1", 41720));
		}
	}
}
