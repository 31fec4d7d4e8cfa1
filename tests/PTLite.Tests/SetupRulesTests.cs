using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Xunit;

namespace PTLite.Tests
{
	/// <summary>
	/// xUnit runs the classes of one collection one after another, so their process-wide
	/// environment settings and sessions do not overlap.
	/// </summary>
	[Collection("Launcher")]
	public class SetupRulesTests
	{
		public SetupRulesTests()
		{
			StandIns.PointTheProgramAtThem();
		}

		[Fact]
		public void ANewProjectsSettingsNameItsLanguageVersificationAndBase_AndItsBookFilesItsName()
		{
			// The seed writes project ABC into the device folder, so the new back translation has
			// a base to name.
			using (var session = new LauncherSession(device => LauncherSession.MakeProject(device, "ABC", StandIns.Settings)))
			{
				session.Call("createNewProject", null, "{\"shortName\":\"BT\",\"fullName\":\"Back\",\"languageId\":\"sr-Latn\",\"versification\":\"Original\"," +
					"\"typeOfProject\":\"BackTranslation\",\"baseProject\":\"ABC\"}");
				session.Call("saveProjectBookUsfm", "\\id GEN\n\\c 1\n\\p\n\\v 1 In.\n", "{\"project\":\"BT\",\"book\":\"GEN\"}");
				string folder = Path.Combine(session.ProjectsDir, "BT");
				XElement settings = XDocument.Load(Path.Combine(folder, "Settings.xml")).Root;
				// LanguageIsoCode keeps the tag in colon-separated slots, so sr-Latn becomes
				// sr:Latn:: with the script in the second slot. Original versification is stored
				// as 1, and TranslationInfo joins the type, the base's name and the base's Guid
				// from StandIns.Settings.
				Assert.Equal(("BT", "Back", "sr:Latn::", "1", "BackTranslation:ABC:00112233445566778899aabbccddeeff", 32),
					((string)settings.Element("Name"), (string)settings.Element("FullName"), (string)settings.Element("LanguageIsoCode"),
					(string)settings.Element("Versification"), (string)settings.Element("TranslationInfo"), ((string)settings.Element("Guid")).Length));
				// The book file name is the book number and code followed by the project's name:
				// GEN in BT gives 01GENBT.SFM.
				Assert.True(File.Exists(Path.Combine(folder, "01GENBT.SFM")));
				Assert.Equal("sr-Latn", (string)JObject.Parse(session.Call("getProjectSettings", null, "{\"project\":\"BT\"}"))["languageId"]);

				// A short name with path parts is refused, and no OUT folder may appear under the
				// device's files folder.
				Assert.Contains("plain folder name", session.CallFailing("createNewProject", null, "{\"shortName\":\"../OUT\"}"));
				Assert.False(Directory.Exists(Path.Combine(session.DeviceDir, "files", "OUT")));
			}
		}

		[Fact]
		public void ALanguageWithARegionIsWrittenInItsSlot_AndReadBack()
		{
			using (var session = new LauncherSession(device => LauncherSession.MakeProject(device, "ABC", StandIns.Settings)))
			{
				session.Call("setProjectSettings", null, "{\"shortName\":\"ABC\",\"languageId\":\"pt-BR\"}");
				// A region goes to the third slot and leaves the script slot empty: pt-BR is
				// written pt::BR:, and getProjectSettings joins it back to pt-BR.
				Assert.Equal("pt::BR:", (string)XDocument.Load(Path.Combine(session.ProjectsDir, "ABC", "Settings.xml")).Root.Element("LanguageIsoCode"));
				Assert.Equal("pt-BR", (string)JObject.Parse(session.Call("getProjectSettings", null, "{\"project\":\"ABC\"}"))["languageId"]);
			}
		}

		[Fact]
		public void ALicenceIsUnknownWhenTheRegistryCantBeReachedOrTheInternetIsOff()
		{
			// Binding to port 0 takes a free loopback port, and stopping the listener at once
			// leaves an address that refuses connections, so the registry cannot be reached.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Environment.SetEnvironmentVariable(InternetAccess.RegistryServerVariable, "http://127.0.0.1:" + closedPort);
			using (var session = new LauncherSession(device => LauncherSession.MakeProject(device, "ABC", StandIns.Settings)))
			{
				// An unreachable registry gives no licence at all, not an invalid one as in J42,
				// and the project then reports no valid licence.
				Assert.Null(session.Call("getProjectLicense", "00112233445566778899aabbccddeeff"));
				Assert.False((bool)JObject.Parse(session.Call("getProjectSettings", null, "{\"project\":\"ABC\"}"))["hasValidLicense"]);

				StandIns.PointTheProgramAtThem();
				session.Call("setGlobalOptions", null, "[{\"key\":\"Allow Internet\",\"currentValue\":\"false\"}]");
				session.Call("refreshLicense", "00112233445566778899aabbccddeeff");
				Assert.Null(session.Call("getProjectLicense", "00112233445566778899aabbccddeeff"));
			}
		}

		[Fact]
		public void TheLogIsPagedFromItsEnd()
		{
			// The device gets an older log file beside the one the run writes, so there are two
			// pages.
			using (var session = new LauncherSession(device => File.WriteAllText(Directory.CreateDirectory(Path.Combine(device, "files")).FullName + "/PTLite.DroidLog.log.old", "the older log")))
			{
				// Each page comes back as base64 of UTF-8 text, or null when there is no such
				// page.
				string Page(string page)
				{
					string log = session.Call("getLogPageReverse", page);
					return log == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(log));
				}
				// Pages 0 and up count back from the newest log, so 0 is the current one. Negative
				// pages count from the oldest, so -1 is the older file. A page past either end, or
				// text that is not a number, gives null.
				Assert.Contains("SetupParatext", Page("0"));
				Assert.Equal("the older log", Page("1"));
				Assert.Equal("the older log", Page("-1"));
				Assert.Contains("SetupParatext", Page("-2"));
				Assert.Null(Page("2"));
				Assert.Null(Page("-3"));
				Assert.Null(Page("not a page"));
			}
		}
	}
}
