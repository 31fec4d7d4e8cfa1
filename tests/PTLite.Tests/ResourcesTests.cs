/*
 * Builds resource files by hand as zip archives and drives the launcher's resource commands. It
 * covers listing a folder the user picks, installing from it and reading the result as a read-only
 * project. It also covers the library's refusal of an unregistered user, source-language glosses,
 * dictionaries, and enhanced resources with their lexicon and domains. Settings, MakeResource and
 * Installed are shared with other test classes. Those write resources either straight into the
 * installed location before a session starts, or into a download folder for ListFolder and Install
 * to pick up.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using PTLite.Servers;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class ResourcesTests
	{
		internal const string Matthew = "\\id MAT\n\\c 1\n\\p\n\\v 1 The book of the genealogy.\n\\v 2 Abraham became the father of Isaac.\n";

		/// <summary>
		/// The type goes into TranslationInfo, so Dictionary or MarbleResource change how the
		/// launcher lists and reads the file. The guid is the name's string hash in hex, which is
		/// the same for a given name within one process.
		/// </summary>
		internal static string Settings(string name, string type = "Resource", string extra = "") =>
			$"<ScriptureText><Name>{name}</Name><FullName>{name} resource</FullName><Language>English</Language><Versification>4</Versification>" +
			$"<TranslationInfo>{type}::</TranslationInfo><Guid>{name.GetHashCode():x}</Guid>{extra}</ScriptureText>";

		/// <summary>Writes a resource file by hand: a zip of a project folder, its Settings.xml and files.</summary>
		internal static void MakeResource(string path, string settings, params (string file, string text)[] files)
		{
			// ZipFile.Open in Create mode refuses an existing file, so any earlier file is deleted
			// first.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Delete(path);
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				// Settings.xml goes first. A name with a slash, such as LTG/41MATGRK.LTG, becomes
				// an entry inside a folder of the archive.
				foreach (var (file, text) in files.Prepend(("Settings.xml", settings)))
				{
					using (var writer = new StreamWriter(zip.CreateEntry(file).Open()))
						writer.Write(text);
				}
			}
		}

		/// <summary>Where an installed resource's file is.</summary>
		internal static string Installed(string deviceDir, string name) => Path.Combine(deviceDir, "files", "Paratext8Projects", name + ".p8z");

		/// <summary>The resources of a folder the user picks (null: the picker is cancelled).</summary>
		internal static string ListFolder(LauncherSession session, string folder) =>
			session.Call("getResourcesList", "local", "", () => session.PickFolder(folder));

		internal static string Install(LauncherSession session, string name) =>
			session.Call("installResource", "", $"{{\"project\":\"{name}\",\"fromDBL\":false}}");

		[Fact]
		public void LocalResourceListedInstalledAndReadAsAReadOnlyProject()
		{
			using (var session = new LauncherSession())
			{
				string folder = Path.Combine(session.DeviceDir, "sdcard", "Download");
				MakeResource(Path.Combine(folder, "WEBR.p8z"), Settings("WEBR"), ("41MATWEBR.SFM", Matthew), ("42MRKWEBR.SFM", "\\id MRK\n\\c 1\n\\p\n\\v 1 The beginning.\n"));
				File.WriteAllText(Path.Combine(folder, "readme.txt"), "not a resource");
				JToken listed = JArray.Parse(ListFolder(session, folder)).Single();
				Assert.Equal(("WEBR", "WEBR resource", false), ((string)listed["name"], (string)listed["fullName"], (bool)listed["installed"]));
				Assert.Equal("True", Install(session, "WEBR"));

				// The installed resource opens like a project with two books, but saving edited
				// chapter HTML fails with a permission error.
				Assert.True((bool)JArray.Parse(session.Call("getProjects", "", "{\"includeResources\":true}")).Single()["isResourceProject"]);
				Assert.Equal(new[] { "MAT", "MRK" }, JArray.Parse(session.Call("getBooks", "WEBR")).Select(book => (string)book["bookCode"]));
				string html = (string)JObject.Parse(session.Call("getHtmlChapter", "",
					"{\"project\":\"WEBR\",\"book\":\"MAT\",\"chapter\":\"1\",\"projectViewType\":\"Basic\"}"))["html"];
				Assert.Contains("Abraham became the father", html);
				Assert.Contains("Permission error.", session.CallFailing("saveContentHtml", html.Replace("Abraham", "Sarah"),
					"{\"project\":\"WEBR\",\"book\":\"MAT\",\"chapter\":\"1\",\"view\":\"Basic\"}"));

				// The files folder holds the installed resource only in a subfolder and lists
				// nothing. A cancelled picker lists nothing too.
				Assert.Equal("[]", ListFolder(session, Path.Combine(session.DeviceDir, "files")));
				Assert.Equal("[]", ListFolder(session, null));

				// Cancelling a listing while the picker is still open answers the call at once
				// with an empty list. A folder picked afterwards must bring no second answer, so
				// waiting for one times out.
				string id = session.Start("getResourcesList", "local");
				session.Cancel(id);
				Assert.StartsWith($"window.csharp.callbacks['{id}success'](true && '[]')", session.WaitFor($"callbacks['{id}"));
				session.PickFolder(folder);
				Assert.Throws<System.TimeoutException>(() => session.WaitFor($"callbacks['{id}", 5, 2));
			}
		}

		[Fact]
		public void DigitalBibleLibraryStopsAtTheRegistrysRefusal()
		{
			// The library server serves resources from its own temporary folder, outside any
			// device folder.
			string folder = Path.Combine(Path.GetTempPath(), "ptlite-dbl-" + System.Guid.NewGuid().ToString("N"));
			MakeResource(Path.Combine(folder, "WEBR.p8z"), Settings("WEBR"), ("41MATWEBR.SFM", Matthew));
			using (var dbl = new DblServer(0, folder))
			using (var session = new LauncherSession(device =>
			{
				Directory.CreateDirectory(Path.Combine(device, "files", "settings"));
				// A registration name and code are written into the device's settings before the
				// session starts. The listing still comes back empty, with an alert that the user
				// is not taken as registered.
				File.WriteAllText(Path.Combine(device, "files", "settings", "ParatextDataSettings.json"), "{\"RegistrationName\":\"A User\",\"RegistrationCode\":\"ABC-123\"}");
			}))
			{
				// The environment variable points the launcher's library requests at the local
				// server.
				System.Environment.SetEnvironmentVariable(InternetAccess.DBLServerVariable, dbl.Url);
				Assert.Equal("[]", session.Call("getResourcesList", "dbl"));
				Assert.Contains("Only a registered user can install resources", session.WaitFor("window.displayAlert("));
				Assert.Equal("False", session.Call("installResource", "", "{\"project\":\"WEBR\",\"fromDBL\":true}"));
			}
		}

		[Fact]
		public void SourceLanguageChapterGlossedAndWordsTransliterated()
		{
			// The LTG file gives each verse's words as bar-separated fields ending in tag and
			// gloss, in the order of the verse's words.
			using (var session = new LauncherSession(device => MakeResource(Installed(device, "GRK"), Settings("GRK"),
				("41MATGRK.SFM", "\\id MAT\n\\c 1\n\\p\n\\v 1 Βίβλος γενέσεως\n\\v 2 Ἀβραὰμ ἐγέννησεν τὸν Ἰσαάκ\n"),
				("LTG/41MATGRK.LTG", "\\c 1\n\\v 1 0βίβλος|N-NSF|book 0γένεσις|N-GSF|of-origin\n\\v 2 0Ἀβραάμ|N-PRI|Abraham 0γεννάω|V-AAI-3S|fathered 0ὁ|T-ASM|the 0Ἰσαάκ|N-PRI|Isaac\n"))))
			{
				JObject data = JObject.Parse(session.Call("getSLTData", "", "{\"ntProject\":\"GRK\",\"book\":\"MAT\",\"chapter\":\"1\",\"includeSearchData\":true}"));
				Assert.Contains("\\v 2 Ἀβραὰμ ἐγέννησεν", (string)data["usfm"]);
				JToken verse2 = JObject.Parse((string)data["lemmasTagsGlosses"])["2"];
				// Each word of verse 2 pairs its surface form from the book with the lemma, tag
				// and gloss from the LTG file, in order.
				Assert.Equal(new[] { "Ἀβραὰμ|Ἀβραάμ|N-PRI|Abraham", "ἐγέννησεν|γεννάω|V-AAI-3S|fathered", "τὸν|ὁ|T-ASM|the", "Ἰσαάκ|Ἰσαάκ|N-PRI|Isaac" },
					verse2.Select(word => $"{word["text"]}|{word["lemma"]}|{word["tag"]}|{word["gloss"]}"));
				Assert.Contains("γεννάω", (string)data["search"]["lemmas"]);
				// Genesis is not in the resource, so its data is null.
				Assert.Null(session.Call("getSLTData", "", "{\"ntProject\":\"GRK\",\"book\":\"GEN\",\"chapter\":\"1\"}"));

				Assert.Equal("logos", session.Call("greekTrans", "λόγος"));
				Assert.Equal("šālôm", session.Call("hebrewTrans", "שָׁלוֹם"));
			}
		}

		[Fact]
		public void DictionaryInstalledWithItsDataAndFigure()
		{
			using (var session = new LauncherSession())
			{
				string folder = Path.Combine(session.DeviceDir, "sdcard", "Download");
				MakeResource(Path.Combine(folder, "DICT.p8z"), Settings("DICT", "Dictionary"), ("DICT.db", "{\"βίβλος\":\"book\",\"λόγος\":\"word\"}"),
					("DICT.tags", "{\"N-NSF\":\"noun\"}"), ("DictFont.ttf.font", "font"), ("figures/scroll.png", "png"));
				// The Dictionary type makes the listing flag the file as a dictionary.
				Assert.True((bool)JArray.Parse(ListFolder(session, folder)).Single()["isDictionary"]);
				Assert.Equal("True", Install(session, "DICT"));

				Assert.Equal("DICT", (string)JArray.Parse(session.Call("getDictionaries")).Single()["name"]);
				JObject data = JObject.Parse(session.Call("getDictionaryData", "DICT"));
				// db and tags come back as the files' texts. No dts file was packed, so dts is
				// null.
				Assert.Equal(("{\"βίβλος\":\"book\",\"λόγος\":\"word\"}", "{\"N-NSF\":\"noun\"}", null), ((string)data["db"], (string)data["tags"], (string)data["dts"]));
				string figure = session.Call("getDictionaryFigurePath", "", "{\"dictionary\":\"DICT\",\"figure\":\"scroll.png\"}");
				// The figure path is a file URI to the unpacked figure.
				Assert.Equal("png", File.ReadAllText(new System.Uri(figure).LocalPath));
				Assert.Null(session.Call("getDictionaryData", "NOPE"));
				Assert.Null(session.Call("getDictionaryFigurePath", "", "{\"dictionary\":\"NOPE\",\"figure\":\"scroll.png\"}"));
			}
		}

		[Fact]
		public void EnhancedResourceTokensLexiconAndDomains()
		{
			using (var session = new LauncherSession(device =>
			{
				// The naming form has no number and a .usx suffix, so Matthew's file is MAT.usx.
				// The w element links the word book to GNT's word with the same refid.
				MakeResource(Installed(device, "ENH"), Settings("ENH", "MarbleResource", "<Naming PrePart=\"\" PostPart=\".usx\" BookNameForm=\"MAT\" />"),
					("MAT.usx", "<usx><book code=\"MAT\" style=\"id\"/><chapter number=\"1\" style=\"c\"/><para style=\"p\"><verse number=\"1\" style=\"v\"/>The " +
						"<w targetLinks=\"04000100100001\">book</w> of the genealogy. <verse number=\"2\" style=\"v\"/>Abraham</para></usx>"));
				// SDBG holds the lexicon and its semantic domains. The entry for βίβλος has code
				// 33.38 and subdomain 033, and domain 033 is labelled Communication.
				MakeResource(Installed(device, "SDBG"), Settings("SDBG", "MarbleResource"),
					("SDBG.XML", "<Lexicon><Entry Id=\"1\"><Lemma>βίβλος</Lemma><BaseForms><BaseForm><LEXMeanings><LEXMeaning><LEXEntryCode>33.38</LEXEntryCode>" +
						"<LEXSubDomains><LEXSubDomain>033</LEXSubDomain></LEXSubDomains><LEXSenses><LEXSense LanguageCode=\"en\"><Glosses><Gloss>book</Gloss></Glosses>" +
						"</LEXSense></LEXSenses></LEXMeaning></LEXMeanings></BaseForm></BaseForms></Entry></Lexicon>"),
					("SDBG-DOMAINS1.XML", "<Domains><SemanticDomain><SemanticDomainLocalizations><SemanticDomainLocalization LanguageCode=\"en\"><Label>Communication" +
						"</Label></SemanticDomainLocalization></SemanticDomainLocalizations><Level>1</Level><Code>033</Code></SemanticDomain></Domains>"));
				MakeResource(Installed(device, "GNT"), Settings("GNT", "MarbleResource"), ("MAT.xml", "<Words><Word refid=\"04000100100001\" surface=\"Βίβλος\" simpletag=\"N\"/></Words>"));
			}))
			{
				Assert.Equal("ENH", (string)JArray.Parse(session.Call("getEnhancedResourcesList")).Single()["name"]);
				Assert.Equal("True", session.Call("isEnhancedResource", "ENH"));
				var tokens = JArray.Parse(session.Call("getMarbleTokens", "", "{\"project\":\"ENH\",\"book\":\"MAT\",\"chapter\":\"1\",\"verse\":\"1\"}"));
				// The w element splits verse 1 into plain text, a text link carrying GNT's surface
				// form, and plain text again. The double space comes from the separator before a
				// value that starts with a space.
				Assert.Equal(new[] { "Verse 1|", "PlainText The |", "TextLink book|Βίβλος", "PlainText  of the genealogy. |" },
					tokens.Select(token => $"{token["type"]} {token["value"]}|{token["sourceText"]}"));

				JObject entry = JObject.Parse(session.Call("getMarbleLexicalEntry", "βίβλος"));
				Assert.Equal("book", (string)entry["baseForms"][0]["lexMeanings"][0]["lexSenses"][0]["glosses"][0]);
				Assert.Equal("N", (string)JObject.Parse(session.Call("findMarbleSourceWord", "04000100100001"))["pos"]);
				Assert.Equal("book", (string)JObject.Parse(session.Call("findMarbleToken", "", "{\"project\":\"ENH\",\"wordRef\":\"04000100100001\"}"))["value"]);
				JObject domain = JObject.Parse(session.Call("getMarbleSemanticDomain", "", "{\"book\":\"MAT\",\"domainId\":\"033\"}"));
				// Domain 033 reports the label from the domains file and, as its range, the code
				// 33.38 of the lexicon meaning filed under it.
				Assert.Equal(("Communication", "33.38"), ((string)domain["semanticDomainLocalizations"][0]["label"], (string)domain["domainRange"]));
				Assert.Equal("βίβλος", (string)JArray.Parse(session.Call("findMarbleDomainEntries", "", "{\"book\":\"MAT\",\"domainId\":\"033\",\"languageCode\":\"en\"}")).Single()["lemma"]);
			}
		}
	}
}
