using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using PTLite.Servers;
using Xunit;

namespace PTLite.Tests
{
	/// <summary>The registry's and the feedback service's stand-ins, started once on free loopback ports, and the settings that point the program at them.</summary>
	static class StandIns
	{
		public static readonly string Reports = Path.Combine(Path.GetTempPath(), "ptlite-reports-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Port 0 lets each server take a free port, and its Url carries the port it got.
		/// </summary>
		public static readonly RegistryServer Registry = new RegistryServer(0);
		public static readonly FeedbackServer Feedback = new FeedbackServer(0, Reports);

		public static void PointTheProgramAtThem()
		{
			Environment.SetEnvironmentVariable(InternetAccess.RegistryServerVariable, Registry.Url);
			Environment.SetEnvironmentVariable(InternetAccess.FeedbackServerVariable, Feedback.Url);
		}

		/// <summary>
		/// A minimal seed project named ABC in French, whose Guid is the one the licence tests ask
		/// about.
		/// </summary>
		public const string Settings = "<ScriptureText><Name>ABC</Name><Guid>00112233445566778899aabbccddeeff</Guid>" +
			"<Language>French</Language><LanguageIsoCode>fr:::</LanguageIsoCode></ScriptureText>";
	}

	[Collection("Launcher")]
	public class SetupTests
	{
		[Fact]
		public void J40_ANewProjectGetsItsBooks_AndItsSettingsAreChangedAndReadBack()
		{
			using (var session = new LauncherSession())
			{
				// A session with no seed starts with no projects, and the new project gets its two
				// books only when their USFM is saved.
				session.Call("createNewProject", null, "{\"shortName\":\"NEW\",\"fullName\":\"A New Project\",\"language\":\"Swahili\",\"languageId\":\"sw\",\"versification\":\"English\"}");
				session.Call("saveProjectBookUsfm", "\\id GEN\n\\c 1\n\\p\n\\v 1 Mwanzo.\n", "{\"project\":\"NEW\",\"book\":\"GEN\"}");
				session.Call("saveProjectBookUsfm", "\\id EXO\n\\usfm 3.0\n\\c 1\n\\p\n\\v 1 Kutoka.\n", "{\"project\":\"NEW\",\"book\":\"EXO\"}");
				// Books come back in the order the project keeps them, GEN before EXO.
				Assert.Equal(new[] { "GEN", "EXO" }, JArray.Parse(session.Call("getBooks", "NEW")).Select(b => (string)b["bookCode"]));
				// getProjects answers with indented JSON, hence the space after the colon.
				Assert.Contains("\"fullName\": \"A New Project\"", session.Call("getProjects", null, "{}"));

				session.Call("setProjectSettings", null, "{\"shortName\":\"NEW\",\"fullName\":\"Renamed\",\"fontFamily\":\"Charis SIL\",\"fontSize\":14}");
				JObject settings = JObject.Parse(session.Call("getProjectSettings", null, "{\"project\":\"NEW\",\"book\":\"EXO\"}"));
				Assert.Equal(("Renamed", "Charis SIL", 14, "Swahili", "sw", "English", "3.0"), ((string)settings["fullName"], (string)settings["fontFamily"],
					(int)settings["fontSize"], (string)settings["language"], (string)settings["languageId"], (string)settings["versification"], (string)settings["usfmVersion"]));

				// A second project with a short name already taken is refused with a message.
				Assert.Contains("A project named NEW already exists", session.CallFailing("createNewProject", null, "{\"shortName\":\"NEW\"}"));
			}
		}

		[Fact]
		public void J41_TheProjectsLanguages_AndSuggestionsByNameAndCode()
		{
			using (var session = new LauncherSession(device => LauncherSession.MakeProject(device, "ABC", StandIns.Settings)))
			{
				// An empty project name lists the languages of the projects present, here only
				// ABC's French with its three-letter code.
				Assert.Equal("[{\"id\":\"fr\",\"displayName\":\"French\",\"iso6393Code\":\"fra\"}]", JArray.Parse(session.Call("getLanguages", "")).ToString(Newtonsoft.Json.Formatting.None));
				Assert.Equal("French", (string)JArray.Parse(session.Call("getLanguages", "ABC")).Single()["displayName"]);
				// Suggestions match a name or a code regardless of case: fre gives fr, Swa gives
				// sw then ss, and TPI gives tpi.
				Assert.Equal(new[] { "fr" }, JArray.Parse(session.Call("suggestLanguages", "fre")).Select(l => (string)l["id"]));
				Assert.Equal(new[] { "sw", "ss" }, JArray.Parse(session.Call("suggestLanguages", "Swa")).Select(l => (string)l["id"]));
				Assert.Equal(new[] { "tpi" }, JArray.Parse(session.Call("suggestLanguages", "TPI")).Select(l => (string)l["id"]));
			}
		}

		[Fact]
		public void J42_TheRegistryRefusesAProjectsLicence()
		{
			using (var session = new LauncherSession(device => LauncherSession.MakeProject(device, "ABC", StandIns.Settings)))
			{
				JObject license = JObject.Parse(session.Call("getProjectLicense", "00112233445566778899aabbccddeeff"));
				Assert.True((bool)license["isInvalid"]);
				Assert.Equal("00112233445566778899aabbccddeeff", (string)license["projectId"]);
				// A refresh keeps the refusal, so the project still has no valid licence.
				session.Call("refreshLicense", "00112233445566778899aabbccddeeff");
				Assert.False((bool)JObject.Parse(session.Call("getProjectSettings", null, "{\"project\":\"ABC\"}"))["hasValidLicense"]);
			}
		}

		[Fact]
		public void J43_TheRegistryRefusesARegistration_AndAnEmptyNameIsNone()
		{
			using (var session = new LauncherSession())
			{
				// The answer is the text False both for a refused name and code and for an empty
				// name.
				Assert.Equal("False", session.Call("isValidRegistration", null, "{\"name\":\"Jane Doe\",\"code\":\"ABCDEF-123456\"}"));
				Assert.Equal("False", session.Call("isValidRegistration", null, "{\"name\":\"\",\"code\":\"ABCDEF-123456\"}"));
				// A refused update pushes the registration dialog in its error state and then a
				// second userInfo update with the name emptied. It writes no settings file.
				session.Call("updateUserInfo", null, "{\"name\":\"Jane Doe\",\"code\":\"ABCDEF-123456\"}");
				session.WaitFor("window.showRegDialog('error');");
				Assert.Contains("{\"name\":\"\",", session.WaitFor("window.updateState(\"userInfo\"", occurrence: 2));
				Assert.False(File.Exists(Path.Combine(session.DeviceDir, "files", "settings", "ParatextDataSettings.json")));
			}
		}

		[Fact]
		public void J44_OptionsAreSetAndReadBack_AndAResetRestartsWithoutThem()
		{
			using (var session = new LauncherSession())
			{
				// Each option is set by key with its current value, and several can go in one
				// call.
				session.Call("setGlobalOptions", null, "[{\"key\":\"Dark Mode Behaviour\",\"currentValue\":\"Dark\"},{\"key\":\"Interface language\",\"currentValue\":\"en\"}]");
				Assert.Equal("Dark", DarkMode(session.Call("getGlobalOptions")));

				// A reset restarts the start-up sequence, so readyDone is seen a second time. The
				// options file is then gone and dark mode is back to Light.
				session.Call("resetSettings");
				session.WaitFor("window.readyDone();", occurrence: 2);
				Assert.False(File.Exists(Path.Combine(session.DeviceDir, "files", "settings", "GlobalOptions.json")));
				Assert.Equal("Light", DarkMode(session.Call("getGlobalOptions")));
			}
		}

		/// <summary>
		/// Picks the one option with the dark-mode key; Single throws if the list has none or more
		/// than one.
		/// </summary>
		static string DarkMode(string options) => (string)JArray.Parse(options).Single(o => (string)o["key"] == "Dark Mode Behaviour")["currentValue"];

		[Fact]
		public void J48_TheInterfaceChangesToFrenchAndBack_AndThePageRendersAgain()
		{
			using (var session = new LauncherSession())
			{
				// English and French are the interface languages offered, in that order.
				Assert.Equal(new[] { "en", "fr" }, JArray.Parse(session.Call("getLocalizationLanguagesList")).Select(l => (string)l["code"]));
				// Switching sends the page a new localization table, the second since start-up,
				// and renders again. Switching back sends a third table, with English text.
				session.Call("changeLocalization", "fr");
				Assert.Contains("\"Choose directory\":\"Choisir un dossier\"", session.WaitFor("window.loc.initializeLocalization(", occurrence: 2));
				session.WaitFor("window.render();", occurrence: 2);
				Assert.Equal("fr", session.Call("getCurrentLocalization"));
				session.Call("changeLocalization", "en");
				Assert.Contains("\"Choose directory\":\"Choose directory\"", session.WaitFor("window.loc.initializeLocalization(", occurrence: 3));
				Assert.Equal("en", session.Call("getCurrentLocalization"));
			}
		}

		[Fact]
		public void J49_APickedFontInstalls_AndItsFilesAreFound()
		{
			using (var session = new LauncherSession())
			{
				string font = Path.Combine(session.DeviceDir, "TestSans.ttf");
				// The font file is built in memory, and its only name is Test Sans.
				File.WriteAllBytes(font, FontNamed("Test Sans"));
				// The install call opens a file picker, which PickFile answers with the font;
				// PickFile must return true.
				session.Call("requestInstallFont");
				Assert.True(session.PickFile(font));
				// The font is copied into files/fonts and found by the full name inside it, and an
				// unknown name gives an empty list.
				Assert.Equal(new[] { Path.Combine(session.DeviceDir, "files", "fonts", "TestSans.ttf") },
					JArray.Parse(session.Call("getFilesForFont", "Test Sans")).Select(f => (string)f));
				Assert.Equal("[]", session.Call("getFilesForFont", "No Such Font"));
			}
		}

		/// <summary>A font file with only a 'name' table, of one full name (name id 4, Windows Unicode, US English).</summary>
		static byte[] FontNamed(string name)
		{
			// The name is stored as big-endian UTF-16 bytes.
			byte[] text = Encoding.BigEndianUnicode.GetBytes(name);
			var font = new MemoryStream();
			// Writes each value as a big-endian 16-bit number, high byte first.
			void Write(params int[] shorts)
			{
				foreach (int value in shorts)
					font.Write(new[] { (byte)(value >> 8), (byte)value });
			}
			Write(1, 0, 1, 0, 0, 0); // version 1.0, one table
			font.Write(Encoding.ASCII.GetBytes("name"));
			// The name table starts at byte 28, after the 12-byte header and this 16-byte record.
			// Its length is its 18 bytes of header and record plus the name's bytes, and its
			// checksum is zero.
			Write(0, 0, 0, 28, 0, 18 + text.Length); // checksum, offset, length
			// Nine 16-bit values make 18 bytes, so the string offset field is 18 and the name's
			// bytes follow directly; the record's string offset within that area is 0.
			Write(0, 1, 18, 3, 1, 0x0409, 4, text.Length, 0);
			font.Write(text);
			return font.ToArray();
		}

		[Fact]
		public void J50_AnErrorAndFeedbackWithAScreenshotGoToTheService_AndTheLogIsRead()
		{
			using (var session = new LauncherSession())
			{
				// The error report sends no id back, so its folder is found by the message inside
				// report.txt; Single fails if no report, or more than one, holds it.
				session.Call("reportError", null, "{\"message\":\"TypeError: x is undefined\",\"stack\":\"at f (bundle.js:1:2)\"}");
				string error = Directory.GetDirectories(StandIns.Reports).Single(d => File.ReadAllText(Path.Combine(d, "report.txt")).Contains("TypeError: x is undefined"));
				Assert.True(File.Exists(Path.Combine(error, "ProblemReport.zip")));

				string html = Convert.ToBase64String(Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><script>x()</script></head><body>Hi</body></html>"));
				// The screenshot answer is the path of a file that starts with the first four
				// bytes of the PNG signature.
				string screenshot = session.Call("screenGrab", html);
				Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(screenshot).Take(4));

				// The feedback answer is the report's id, which names its folder under Reports.
				// With sendScreenshot set, the screenshot goes along as a PNG and as the page's
				// HTML with its script element removed.
				string id = session.Call("reportFeedback", null, "{\"title\":\"Verse jumps\",\"steps\":\"open GEN 1\",\"sendScreenshot\":true}");
				string feedback = Path.Combine(StandIns.Reports, id);
				Assert.StartsWith("Verse jumps", File.ReadAllText(Path.Combine(feedback, "report.txt")));
				Assert.True(File.Exists(Path.Combine(feedback, "screenshot.png")));
				Assert.Equal("<!DOCTYPE html><html><head></head><body>Hi</body></html>", File.ReadAllText(Path.Combine(feedback, "screenshot.html")));

				// The report calls are written to the log, and page 0 holds them.
				Assert.Contains("ReportError", Encoding.UTF8.GetString(Convert.FromBase64String(session.Call("getLogPageReverse", "0"))));
			}
		}

		[Fact]
		public void J51_TheFileExplorerListsReadsAndDeletesTheDataFolder()
		{
			// The seed writes files/notes.txt under the device folder, and the explorer's paths
			// are relative to that folder.
			using (var session = new LauncherSession(device => File.WriteAllText(Directory.CreateDirectory(Path.Combine(device, "files")).FullName + "/notes.txt", "hello")))
			{
				Assert.Contains("files", JObject.Parse(session.Call("getFilesAndFolders", ""))["folders"].Select(f => (string)f));
				Assert.Contains("notes.txt", JObject.Parse(session.Call("getFilesAndFolders", "files"))["files"].Select(f => (string)f));
				Assert.Equal("hello", (string)JObject.Parse(session.Call("readFile", "files/notes.txt"))["contents"]);
				session.Call("deleteFile", "files/notes.txt");
				// Reading a file that no longer exists gives null, while deleting it again fails
				// with FileNotFoundException.
				Assert.Null(session.Call("readFile", "files/notes.txt"));
				Assert.Contains("FileNotFoundException", session.CallFailing("deleteFile", "files/notes.txt"));
				// An empty path fails the same way, and the files folder is left in place.
				Assert.Contains("FileNotFoundException", session.CallFailing("deleteFile", ""));
				Assert.True(Directory.Exists(Path.Combine(session.DeviceDir, "files")));
			}
		}

		[Fact]
		public void J52_ALinkOpensInTheBrowser()
		{
			using (var session = new LauncherSession())
			{
				// openUrl reports the intent it sends on standard error, so the stream is caught
				// in a StringWriter. It is restored in finally even if the call throws, so later
				// tests still write to the real stream.
				TextWriter error = Console.Error;
				var log = new StringWriter();
				Console.SetError(log);
				try
				{
					session.Call("openUrl", "https://example.org/help");
				}
				finally
				{
					Console.SetError(error);
				}
				Assert.Contains("act=android.intent.action.VIEW dat=https://example.org/help", log.ToString());
			}
		}
	}
}
