/*
 * Runs the launcher against projects laid out in a temporary device folder and checks what its
 * actions answer about projects, books and versification. Each test starts its own
 * LauncherSession, whose callback writes the project folders before the launcher starts. The
 * Launcher collection keeps these tests from running alongside the other launcher tests.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class ModelTests
	{
		const string WebSettings = "<ScriptureText><Name>WEB</Name><FullName>World English Bible</FullName><Copyright>Public domain</Copyright>" +
			"<Language>English</Language><Versification>4</Versification><Naming PrePart=\"\" PostPart=\"WEB.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>";

		/// <summary>
		/// WEB has no prefix, the 41MAT form and WEB.SFM after the code, so its Genesis and Matthew
		/// files are 01GENWEB.SFM and 41MATWEB.SFM.
		/// </summary>
		static void MakeWeb(string deviceDir) => LauncherSession.MakeProject(deviceDir, "WEB", WebSettings,
			("01GENWEB.SFM", "\\id GEN\n\\c 1\n\\p\n\\v 1 In the beginning...\n\\c 2\n\\p\n\\v 1 The heavens...\n"),
			("41MATWEB.SFM", "\\id MAT\n\\c 1\n\\p\n\\v 1 The book...\n"));

		[Fact]
		public void J02_ProjectsAreListedNamedAndDeleted()
		{
			using (var session = new LauncherSession(dir =>
			{
				MakeWeb(dir);
				LauncherSession.MakeProject(dir, "ABC", "<ScriptureText><Name>ABC</Name><FullName>Abc Translation</FullName></ScriptureText>");
			}))
			{
				var projects = JArray.Parse(session.Call("getProjects", "", "{\"includeResources\": false, \"activeProject\": \"WEB\"}"));
				Assert.Equal(new[] { "WEB", "ABC" }, projects.Select(p => (string)p["name"]));
				Assert.Equal("English", (string)projects[0]["language"]);
				Assert.Equal("World English Bible", session.Call("getProjectShortName", "WEB"));
				Assert.Equal("Public domain", session.Call("getProjectCopyrightNotice", "WEB"));
				// An unknown project answers success with null, not a failure.
				Assert.Null(session.Call("getProjectShortName", "NOPE"));

				session.Call("deleteProject", "ABC");
				Assert.False(Directory.Exists(Path.Combine(session.ProjectsDir, "ABC")));
				Assert.Equal("WEB", (string)JArray.Parse(session.Call("getProjects", "", "{}")).Single()["name"]);
			}
		}

		[Fact]
		public void J03_BooksVerseCountsAndBookNamesAndNumbers()
		{
			using (var session = new LauncherSession(MakeWeb))
			{
				var books = JArray.Parse(session.Call("getBooks", "WEB"));
				// Chapter counts come from the versification, not the files: GEN has two chapters
				// on disk yet reports 50, and MAT, book 40, reports 28.
				Assert.Equal(new[] { "GEN:Genesis:1:50", "MAT:Matthew:40:28" },
					books.Select(b => $"{b["bookCode"]}:{b["bookName"]}:{b["bookNum"]}:{b["chaptersInBook"]}"));
				Assert.Equal("[]", session.Call("getBooks", "NOPE"));
				Assert.Equal("31", session.Call("getVersesInChapter", "", "{\"project\": \"WEB\", \"book\": \"GEN\", \"chapter\": \"1\"}"));
				// A chapter past the book's last gives 0 verses rather than failing.
				Assert.Equal("0", session.Call("getVersesInChapter", "", "{\"project\": \"WEB\", \"book\": \"GEN\", \"chapter\": \"51\"}"));

				Assert.Equal("1 Corinthians", session.Call("bookIdToName", "1CO"));
				Assert.Equal("46", session.Call("bookNameToNumber", "1 corinthians"));
				Assert.Equal("1CO", session.Call("bookNumberToId", "46"));
				Assert.Equal("Revelation", session.Call("bookNumberToName", "66"));
				Assert.Equal("0", session.Call("bookNameToNumber", "Nothing"));
				Assert.Null(session.Call("bookNumberToId", "200"));
				var canon = JArray.Parse(session.Call("getCanon"));
				Assert.Equal(123, canon.Count);
				// Index 39 holds book 40, Matthew.
				Assert.True((bool)canon[39]["newTestament"]);
			}
		}

		[Fact]
		public void J04_VersificationFilesOfTheAppAndOfAProject()
		{
			using (var session = new LauncherSession(dir =>
			{
				MakeWeb(dir);
				LauncherSession.MakeProject(dir, "ABC", "<ScriptureText><Name>ABC</Name><Versification>1</Versification></ScriptureText>",
					("custom.vrs", "GEN 1:40 2:25\n"), ("01GENABC.SFM", "\\id GEN\n\\c 1\n\\v 1 Abc.\n"));
			}))
			{
				Assert.Contains("GEN 1:31 2:25", JToken.Parse(session.Call("getVersification", "eng")).ToString());
				Assert.Null(session.Call("getVersification", "nope"));
				Assert.Equal("GEN 1:40 2:25\n", JToken.Parse(session.Call("getCustomVersification", "ABC")).ToString());
				Assert.Null(session.Call("getCustomVersification", "WEB"));
				// ABC's custom.vrs sets GEN 1 to 40 verses, so the count is 40, not the 31
				// reported for WEB.
				Assert.Equal("40", session.Call("getVersesInChapter", "", "{\"project\": \"ABC\", \"book\": \"GEN\", \"chapter\": \"1\"}"));
			}
		}
	}
}
