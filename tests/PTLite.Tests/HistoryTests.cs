/*
 * Tests the history calls through launcher sessions: revision counts, commits listed newest first,
 * and differences between revisions as USX. MakeProject builds P with a fixed Guid and two books.
 * MakeHistory marks a point and then commits a change to GEN 1:2, giving the two revisions the
 * tests read back.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PTLite.Tests
{
	/// <summary>J37 history and J38 differences between revisions, through the launcher, on a project with two books.</summary>
	[Collection("Launcher")]
	public class HistoryTests
	{
		/// <summary>
		/// Internal, so other tests can build the same project. Verse 1:2 is the one MakeHistory
		/// changes.
		/// </summary>
		internal const string Genesis = "\\id GEN\n\\c 1\n\\p\n\\v 1 In the beginning God created the heavens.\n\\v 2 The earth was formless.\n" +
			"\\c 2\n\\p\n\\v 1 The heavens were finished.\n";

		internal static void MakeProject(string deviceDir) =>
			LauncherSession.MakeProject(deviceDir, "P", "<ScriptureText><Name>P</Name><Guid>0123456789abcdef0123456789abcdef01234567</Guid>" +
				"<Naming PrePart=\"\" PostPart=\".SFM\" BookNameForm=\"41MAT\" /></ScriptureText>",
				("01GEN.SFM", Genesis), ("02EXO.SFM", "\\id EXO\n\\c 1\n\\p\n\\v 1 These are the names.\n"));

		/// <summary>A point marked in history, a verse changed and committed: two revisions, the commits newest first.</summary>
		static void MakeHistory(LauncherSession session)
		{
			// The marked point is the older entry, and it lists both books, GEN and EXO.
			session.Call("markPointInHistory", "P", "{\"commitMessage\":\"First draft\"}");
			// Changes 'formless' to 'empty'. The commit after it makes the second revision.
			SaveVerse(session, "P", "1", "2", "\\v 2 The earth was empty.\n");
			session.Call("forceCommit", "", "{\"project\":\"P\",\"message\":\"Verse 2\"}");
		}

		internal static void SaveVerse(LauncherSession session, string project, string chapter, string verse, string usfm) =>
			session.Call("saveProjectVerseUsfm", usfm, $"{{\"project\":\"{project}\",\"book\":\"GEN\",\"chapter\":\"{chapter}\",\"verse\":\"{verse}\"}}");

		[Fact]
		public void CommitsComeBackNewestFirstWithTheirBooks()
		{
			using (var session = new LauncherSession(MakeProject))
			{
				// A new project has no revisions until something is marked or committed.
				Assert.Equal("0", session.Call("getNumberOfRevs", "P"));
				MakeHistory(session);
				Assert.Equal("2", session.Call("getNumberOfRevs", "P"));
				JArray entries = JArray.Parse(session.Call("getHistoryEntries", "", "{\"project\":\"P\"}"));
				Assert.Equal(new[] { "Verse 2", "First draft" }, entries.Select(e => (string)e["changeDescription"]));
				Assert.Equal(new[] { "GEN", "EXO" }, entries[1]["books"].Select(b => (string)b["bookId"]));
				// The newest commit's only parent is revision 0.
				Assert.Equal(new[] { 0 }, entries[0]["rev"]["parents"].Select(p => (int)p));
				// Filtered to GEN 2, which the 'Verse 2' commit left alone, the entry at distance
				// 0 is 'First draft'.
				JObject chapter2 = JObject.Parse(session.Call("getHistoryEntry", "",
					"{\"project\":\"P\",\"bookFilter\":[\"GEN\"],\"chapterFilter\":[\"2\"],\"distanceFromTip\":0}"));
				Assert.Equal("First draft", (string)chapter2["changeDescription"]);
			}
		}

		[Fact]
		public void AChangedVerseIsMarkedInTheUsxOfItsChapter()
		{
			using (var session = new LauncherSession(MakeProject))
			{
				MakeHistory(session);
				// From revision 0 to revision 1 in chapter 1, verse 2's removed and added words
				// become paired diff elements, while verse 1 comes through unmarked.
				string usx = session.Call("getUsxDiff", "", "{\"project\":\"P\",\"toProject\":\"P\",\"book\":\"GEN\",\"chapter\":\"1\",\"fromRev\":0,\"toRev\":1,\"addIsDominant\":true}");
				Assert.Contains("<verse number=\"2\" style=\"v\" />The earth was <text diffid=\"", usx);
				Assert.Matches("diffop=\"remove\" difftext=\"formless.\" /><text diffop=\"add\" diffid=\"\\d+\">empty.</text>", usx);
				Assert.Contains("<verse number=\"1\" style=\"v\" />In the beginning God created the heavens. <verse", usx);
				// Only chapter 1 is listed because chapter 2 did not change. With addIsDominant
				// false, 'empty.' appears in a difftext attribute, whereas with true it was
				// element content.
				JArray chapters = JArray.Parse(session.Call("getChaptersDiffs", "", "{\"project\":\"P\",\"book\":\"GEN\",\"fromRev\":0,\"toRev\":-1,\"addIsDominant\":false}"));
				Assert.Equal(new[] { 1 }, chapters.Select(c => (int)c["chapter"]));
				Assert.Contains("<text diffid=\"", (string)chapters[0]["usx"]);
				Assert.Contains("difftext=\"empty.\"", (string)chapters[0]["usx"]);
			}
		}
	}
}
