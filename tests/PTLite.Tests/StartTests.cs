/*
 * Checks the launched program's opening sequence and how it handles an unknown call. It also tests
 * two start-up helpers on their own. AssetUtils decides from a per-asset version file whether
 * assets must be copied again, and PTLiteLocalizer reads an XLIFF file and maps source texts to
 * their targets.
 */
using System.IO;
using PTLite.Droid;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class StartTests
	{
		[Fact]
		public void J01_OpeningCallsEndInReadyDone_AndAnUnknownActionFails()
		{
			using (var session = new LauncherSession())
			{
				// Opening pushes the localization table, then a render, then project metadata,
				// here showing no projects.
				Assert.Contains("window.loc.initializeLocalization(", session.WaitFor("window.loc.initializeLocalization("));
				session.WaitFor("window.render();");
				Assert.Contains("\"numberOfProjects\":0", session.WaitFor("window.updateState(\"projectMeta\""));
				Assert.Equal(Path.Combine(session.DeviceDir, "files", "html"), session.Call("getHtmlPath"));
				// toString answers with the callable methods as JSON, and an unknown name fails
				// with an Unknown Event message.
				Assert.Contains("\"name\": \"getBooks\"", session.Call("toString"));
				Assert.Contains("message: 'Unknown Event'", session.CallFailing("noSuchAction"));
			}
		}

		[Fact]
		public void AssetsAreCopiedOnlyWhenTheirVersionMarkerIsMissingOrOld()
		{
			string files = Path.Combine(Path.GetTempPath(), "ptlite-assets-" + System.Guid.NewGuid().ToString("N"));
			// A missing marker means copy. Once the html marker is written, only copyAll forces a
			// copy, and another asset name without a marker still needs one.
			Assert.True(AssetUtils.ShouldCopyAssets(files, "html"));
			AssetUtils.WriteVersionFile(files, "html");
			Assert.False(AssetUtils.ShouldCopyAssets(files, "html"));
			Assert.True(AssetUtils.ShouldCopyAssets(files, "html", copyAll: true));
			Assert.True(AssetUtils.ShouldCopyAssets(files, "settings"));

			// A marker holding an older version, or no marker at all, again means copy. The
			// temporary folder is removed at the end.
			File.WriteAllText(Path.Combine(files, "html.version"), "0.1");
			Assert.True(AssetUtils.ShouldCopyAssets(files, "html"));
			AssetUtils.DeleteVersionFile(files, "html");
			Assert.True(AssetUtils.ShouldCopyAssets(files, "html"));
			Directory.Delete(files, true);
		}

		[Fact]
		public void LocalizerLooksUpTheSourceTextAndFallsBackToIt()
		{
			const string xliff = "<xliff version='1.2' xmlns='urn:oasis:names:tc:xliff:document:1.2'><file><body>" +
				"<trans-unit id='a'><source>Choose directory</source><target>Choisir un dossier</target></trans-unit>" +
				"<trans-unit id='b'><source>Paratext</source></trans-unit>" +
				"</body></file></xliff>";
			var localizer = new PTLiteLocalizer(new StringReader(xliff), false);
			Assert.Equal("Choisir un dossier", localizer.Localize("Choose directory"));
			// A unit with no target and a text not in the file both come back unchanged, and
			// GetJSON holds only the units that have a target.
			Assert.Equal("Paratext", localizer.Localize("Paratext"));
			Assert.Equal("Not in the file", localizer.Localize("Not in the file"));
			Assert.Equal("{\"Choose directory\":\"Choisir un dossier\"}", localizer.GetJSON());
		}
	}
}
