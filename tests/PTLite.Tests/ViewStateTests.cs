/*
 * Tests that per-project view state persists across a new start. A second session is built from a
 * copy of the first session's settings folder and must read back the first one's local-state
 * values and zoom. The tests also check that named workspace layouts can be saved, listed, loaded
 * and deleted.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class ViewStateTests
	{
		const string Settings = "<ScriptureText><Name>VST</Name><LanguageIsoCode>en:::</LanguageIsoCode></ScriptureText>";

		/// <summary>A new start on the same device: the app's settings folder of a device copied to another.</summary>
		static void CopySettings(string fromDeviceDir, string deviceDir)
		{
			// Directory.GetFiles throws if the settings folder is missing, so this needs the first
			// session to have written its settings already.
			foreach (string file in Directory.GetFiles(Path.Combine(fromDeviceDir, "files", "settings")))
			{
				// The folder is only created when there is a file to copy into it, and creating it
				// again on later passes does nothing.
				Directory.CreateDirectory(Path.Combine(deviceDir, "files", "settings"));
				File.Copy(file, Path.Combine(deviceDir, "files", "settings", Path.GetFileName(file)));
			}
			// The project is made after the copy, so the new device has the same VST project that
			// the copied settings refer to.
			LauncherSession.MakeProject(deviceDir, "VST", Settings);
		}

		[Fact]
		public void J46_LocalStateAndZoomComeBackAfterANewStart()
		{
			using (var first = new LauncherSession(d => LauncherSession.MakeProject(d, "VST", Settings)))
			{
				// Before any zoom is set, the level reads as "1".
				Assert.Equal("1", first.Call("getProjectZoomLevel", "", "{\"project\": \"VST\", \"type\": \"Project\"}"));
				first.Call("setLocalState", "", "{\"project\": \"VST\", \"type\": \"Project\", \"key\": \"scroll\", \"value\": \"12\"}");
				first.Call("setProjectZoomLevel", "", "{\"project\": \"VST\", \"type\": \"Project\", \"zoom\": 1.5}");
				// The second session is built while the first one is still open, so the test
				// relies on the setters having written to disk already.
				using (var second = new LauncherSession(d => CopySettings(first.DeviceDir, d)))
				{
					Assert.Equal("12", second.Call("getLocalState", "", "{\"project\": \"VST\", \"type\": \"Project\", \"key\": \"scroll\"}"));
					// State is kept per view type as well, so the same key under Interlinear has
					// no value.
					Assert.Null(second.Call("getLocalState", "", "{\"project\": \"VST\", \"type\": \"Interlinear\", \"key\": \"scroll\"}"));
					Assert.Equal("1.5", second.Call("getProjectZoomLevel", "", "{\"project\": \"VST\", \"type\": \"Project\"}"));
				}
			}
		}

		[Fact]
		public void J47_TwoLayoutsSavedAndListed_OneLoaded_OneDeleted_AnUnsavedOneIsNull()
		{
			using (var session = new LauncherSession(d => LauncherSession.MakeProject(d, "VST", Settings)))
			{
				// The layout name goes in the second argument and the layout JSON in the third.
				session.Call("saveWorkspacesLayout", "Reading", "{\"activeWorkspace\": \"B\", \"workspaceState\": {\"B\": {\"activePanel\": \"second\", \"panelState\": [{\"projects\": [\"VST\"], \"book\": \"MRK\"}]}}}");
				session.Call("saveWorkspacesLayout", "Drafting", "{\"activeWorkspace\": \"C\"}");
				// Names are listed in the order the layouts were saved.
				Assert.Equal("[\"Reading\",\"Drafting\"]", session.Call("getUserWorkspaceLayoutNames"));

				JObject reading = JObject.Parse(session.Call("getWorkspacesLayout", "Reading"));
				Assert.Equal(("B", "second", "MRK"), ((string)reading["activeWorkspace"], (string)reading["workspaceState"]["B"]["activePanel"],
					(string)reading["workspaceState"]["B"]["panelState"][0]["book"]));

				session.Call("deleteWorkspaceLayout", "Drafting");
				Assert.Equal("[\"Reading\"]", session.Call("getUserWorkspaceLayoutNames"));
				// After the delete, the name is gone from the list and loading it gives null.
				Assert.Null(session.Call("getWorkspacesLayout", "Drafting"));
			}
		}
	}
}
