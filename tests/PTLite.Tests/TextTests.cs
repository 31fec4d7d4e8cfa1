/*
 * Tests that a launcher session serves the USFM or USX of a verse or a chapter, converts USFM to
 * USX, and writes saved verse, chapter and book text into the book file. Each test builds a
 * one-book project through MakeProject, then sends commands through session.Call with their
 * options as a JSON string.
 */
using System.IO;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class TextTests
	{
		const string Genesis = "\\id GEN\n\\c 1\n\\s1 The Creation\n\\p\n\\v 1 In the beginning.\n\\v 2 The earth was empty.\\f + \\fr 1:2 \\ft Or, void.\\f*\n\\c 2\n\\p\n\\v 1 Finished.\n";

		/// <summary>
		/// The naming settings match the file name given, 01GENWEB.SFM, so the project finds
		/// Genesis in it.
		/// </summary>
		static void MakeProject(string deviceDir) => LauncherSession.MakeProject(deviceDir, "WEB", "<ScriptureText><Name>WEB</Name>" +
			"<Versification>4</Versification><Naming PrePart=\"\" PostPart=\"WEB.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>",
			("01GENWEB.SFM", Genesis));

		[Fact]
		public void J06_UsfmAndUsxOfAVerseAndAChapter()
		{
			using (var session = new LauncherSession(MakeProject))
			{
				// A verse's USFM runs from its \v marker up to the next verse or chapter, with its
				// footnote and without the trailing newline.
				Assert.Equal("\\v 2 The earth was empty.\\f + \\fr 1:2 \\ft Or, void.\\f*",
					session.Call("getUsfm", "", "{\"project\": \"WEB\", \"verseRef\": \"GEN 1:2\"}"));
				// Chapter text comes back with the newlines between markers removed.
				Assert.Equal("\\c 2\\p\\v 1 Finished.", session.Call("getUsfm", "", "{\"project\": \"WEB\", \"book\": \"GEN\", \"chapter\": \"2\"}"));
				Assert.Contains("<note caller=\"+\" style=\"f\"><char style=\"fr\"",
					session.Call("getUsx", "", "{\"project\": \"WEB\", \"verseRef\": \"GEN 1:2\"}"));
				Assert.Equal("<usx version=\"3.0\"><para style=\"p\"><verse number=\"1\" style=\"v\" />Hi <char style=\"nd\">Lord</char></para></usx>",
					session.Call("usfmToUsx", "", "{\"project\": \"WEB\", \"usfm\": \"\\\\p \\\\v 1 Hi \\\\nd Lord\\\\nd*\"}"));
				// An unknown project gives null, while a verse missing from an existing book gives
				// an empty string.
				Assert.Null(session.Call("getUsfm", "", "{\"project\": \"NOPE\", \"verseRef\": \"GEN 1:1\"}"));
				Assert.Equal("", session.Call("getUsfm", "", "{\"project\": \"WEB\", \"verseRef\": \"GEN 1:9\"}"));
			}
		}

		[Fact]
		public void J07_SavingAVerseAChapterAndABookWritesTheBookFile()
		{
			using (var session = new LauncherSession(MakeProject))
			{
				string book = Path.Combine(session.ProjectsDir, "WEB", "01GENWEB.SFM");
				session.Call("saveProjectVerseUsfm", "\\v 1 In the start.", "{\"project\": \"WEB\", \"book\": \"GEN\", \"chapter\": \"1\", \"verse\": \"1\"}");
				// Only the verse changes, and the rest of the file stays as it was.
				Assert.Equal(Genesis.Replace("In the beginning.", "In the start."), File.ReadAllText(book));
				session.WaitFor("window.views.emitProjectChanged('WEB', 'GEN 1', undefined);");

				session.Call("saveProjectChapterUsfm", "\\c 2\n\\p\n\\v 1 Done.\n", "{\"project\": \"WEB\", \"book\": \"GEN\", \"chapter\": \"2\"}");
				Assert.Equal("\\c 2\\p\\v 1 Done.", session.Call("getUsfm", "", "{\"project\": \"WEB\", \"book\": \"GEN\", \"chapter\": \"2\"}"));

				session.Call("saveProjectBookUsfm", "\\id GEN\n\\c 1\n\\p\n\\v 1 New.\n", "{\"project\": \"WEB\", \"book\": \"GEN\"}");
				// A book save replaces the whole file, so the heading and chapter 2 are gone.
				Assert.Equal("\\id GEN\n\\c 1\n\\p\n\\v 1 New.\n", File.ReadAllText(book));
			}
		}
	}
}
