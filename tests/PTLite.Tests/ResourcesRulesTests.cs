/*
 * Checks resource rules: Greek and Hebrew transliteration, and that an installed resource refuses
 * any write while its file stays byte for byte the same. It also checks that a chapter view cached
 * for one resource revision is replaced when a newer revision is installed.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Paratext.SourceLanguageTools;
using Xunit;
using static PTLite.Tests.ResourcesTests;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class ResourcesRulesTests
	{
		[Fact]
		public void TransliterationReadsBreathingsAccentsAndVowelPoints()
		{
			Assert.Equal("hamartia", modTransliteration.GreekTrans("ἁμαρτία"));
			Assert.Equal("Iēsous", modTransliteration.GreekTrans("Ἰησοῦς"));
			Assert.Equal("bǝrēʾšît", modTransliteration.HebrewTrans("בְּרֵאשִׁית"));
			Assert.Equal("rûaḥ", modTransliteration.HebrewTrans("רוּחַ"));
		}

		[Fact]
		public void ResourceCantBeWritten()
		{
			using (var session = new LauncherSession(device => MakeResource(Installed(device, "WEBR"), Settings("WEBR"), ("41MATWEBR.SFM", Matthew))))
			{
				// The installed file's bytes are kept so they can be compared after the refused
				// save.
				byte[] before = File.ReadAllBytes(Installed(session.DeviceDir, "WEBR"));
				Assert.Equal("False", session.Call("canSaveChapter", "", "{\"project\":\"WEBR\",\"book\":\"MAT\",\"chapter\":\"1\"}"));
				Assert.Contains("UnauthorizedAccessException", session.CallFailing("saveProjectChapterUsfm", "\\c 1\n\\p\n\\v 1 Changed.\n",
					"{\"project\":\"WEBR\",\"book\":\"MAT\",\"chapter\":\"1\"}"));
				Assert.Equal(before, File.ReadAllBytes(Installed(session.DeviceDir, "WEBR")));
			}
		}

		[Fact]
		public void CachedChaptersClearedWhenTheResourceRevisionChanges()
		{
			string settings = Settings("DBLR", extra: "<ResourceProjectDBL>T</ResourceProjectDBL>");
			(string, string)[] Files(int revision, string text) => new[] { ("41MATDBLR.SFM", $"\\id MAT\n\\c 1\n\\p\n\\v 1 {text}\n"),
				("DBLResourceSettings.xml", $"<DBLResourceSettings><Revision>{revision}</Revision></DBLResourceSettings>") };
			using (var session = new LauncherSession(device => MakeResource(Installed(device, "DBLR"), settings, Files(1, "First"))))
			{
				string Chapter() => session.Call("getHtmlChapter", "", "{\"project\":\"DBLR\",\"book\":\"MAT\",\"chapter\":\"1\",\"projectViewType\":\"Basic\"}");
				Assert.Contains("First", Chapter());
				// The chapter cache sits two single folders below files/cache/DBLR, with one
				// subfolder per resource revision. Reading chapter 1 at revision 1 leaves only the
				// folder 1.
				string viewCache = Directory.GetDirectories(Directory.GetDirectories(Path.Combine(session.DeviceDir, "files", "cache", "DBLR")).Single()).Single();
				Assert.Equal(new[] { "1" }, Directory.GetDirectories(viewCache).Select(Path.GetFileName));

				string folder = Path.Combine(session.DeviceDir, "sdcard", "Download");
				// The same resource at revision 2, with new text, is offered in the Download
				// folder, and the listing reports it as an update.
				MakeResource(Path.Combine(folder, "DBLR.p8z"), settings, Files(2, "Second"));
				Assert.True((bool)JArray.Parse(ListFolder(session, folder)).Single()["hasUpdate"]);
				Assert.Equal("False", Install(session, "DBLR"));
				Assert.Contains("Second", Chapter());
				// After the install, the chapter reads with the new text, and the revision 1
				// folder has been replaced by 2.
				Assert.Equal(new[] { "2" }, Directory.GetDirectories(viewCache).Select(Path.GetFileName));
			}
		}
	}
}
