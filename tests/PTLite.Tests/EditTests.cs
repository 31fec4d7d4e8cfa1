/*
 * Tests, through launcher sessions, that chapter HTML saved back rewrites the book file, and
 * checks footnotes, footnote callers and picked figures. It also checks that a project with
 * Editable F refuses a save. MakeProjects gives P and RO the same Genesis text. ChapterHtml and
 * SaveHtml build the JSON requests for getHtmlChapter and saveContentHtml. Most tests fetch HTML,
 * change it as plain text, send it back, and then read 01GEN.SFM from disk to see what was
 * written.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class EditTests
	{
		// Verses 1, 3 and 4 have line breaks and spaces of their own, which the views' USFM writes otherwise.
		const string Genesis = "\\id GEN\n\\c 1\n\\p\n\\v 1 In the  beginning\n   God created.\\f + \\fr 1:1 \\ft Or: when.\\f*\n" +
			"\\v 2 The earth was formless.\n\\q1\n\\v 3 God said,\n\\q2 “Let there be light.”\n\\p \\v 4 God saw.\n\\c 2\n\\p\n\\v 1 Finished.\n";

		/// <summary>
		/// The settings are wrapped in a ScriptureText whose naming, PostPart .SFM with form 41MAT,
		/// matches the single book file 01GEN.SFM.
		/// </summary>
		static void MakeProject(string deviceDir, string name, string settings, string usfm) =>
			LauncherSession.MakeProject(deviceDir, name, $"<ScriptureText><Name>{name}</Name>{settings}" +
				"<Naming PrePart=\"\" PostPart=\".SFM\" BookNameForm=\"41MAT\" /></ScriptureText>", ("01GEN.SFM", usfm));

		static void MakeProjects(string deviceDir)
		{
			MakeProject(deviceDir, "P", "", Genesis);
			MakeProject(deviceDir, "RO", "<Editable>F</Editable>", Genesis);
		}

		/// <summary>
		/// Returns only the html member of the JSON answer. The chapter is sent as a JSON string.
		/// </summary>
		static string ChapterHtml(LauncherSession session, string project, string chapter, string view) =>
			(string)JObject.Parse(session.Call("getHtmlChapter", "",
				$"{{\"project\":\"{project}\",\"book\":\"GEN\",\"chapter\":\"{chapter}\",\"projectViewType\":\"{view}\"}}"))["html"];

		/// <summary>
		/// The request names its view under 'view', where getHtmlChapter takes 'projectViewType'.
		/// </summary>
		static string SaveHtml(LauncherSession session, string project, string chapter, string view, string html) =>
			session.Call("saveContentHtml", html, $"{{\"project\":\"{project}\",\"book\":\"GEN\",\"chapter\":\"{chapter}\",\"view\":\"{view}\"}}");

		[Fact]
		public void J07_SavingAChaptersHtmlWritesItsUsfmIntoTheBook()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				// Chapter 2 is edited, so chapter 1 keeps its own spacing. The whole file must
				// equal Genesis with only the one word changed.
				string html = ChapterHtml(session, "P", "2", "Basic");
				SaveHtml(session, "P", "2", "Basic", html.Replace("Finished.", "Done."));
				Assert.Equal(Genesis.Replace("Finished.", "Done."), File.ReadAllText(Path.Combine(session.ProjectsDir, "P", "01GEN.SFM")));
				// Waits until the session sees the script that announces P's change at GEN 2.
				session.WaitFor("window.views.emitProjectChanged('P', 'GEN 2'");
				// RO has Editable F, so the same HTML must be refused with a permission error.
				Assert.Contains("Permission error.", session.CallFailing("saveContentHtml", html, "{\"project\":\"RO\",\"book\":\"GEN\",\"chapter\":\"2\"}"));
			}
		}

		[Fact]
		public void HtmlRoundTripKeepsUnchangedVersesByteForByte()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				// Here chapter 1 is edited, the chapter whose verses 1, 3 and 4 have their own
				// spacing. Comparing the whole file shows those verses come back unchanged while
				// only verse 2 differs.
				SaveHtml(session, "P", "1", "Formatted", ChapterHtml(session, "P", "1", "Formatted").Replace("formless", "empty"));
				Assert.Equal(Genesis.Replace("formless", "empty"), File.ReadAllText(Path.Combine(session.ProjectsDir, "P", "01GEN.SFM")));
			}
		}

		[Fact]
		public void J08_TheFootnoteThePageShowsAndItsUpdate()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				// Cuts the footnote's span out of the page. It runs from the data-caller attribute
				// to the comment holding the closing \f* marker, and the lazy .*? stops at the
				// first such end.
				string note = Regex.Match(ChapterHtml(session, "P", "1", "Basic"), @"<span data-caller=.*?<!--usfm:\\f\*--></span>").Value;
				var request = new JObject { ["project"] = "P", ["id"] = "fn1", ["book"] = "GEN", ["chapter"] = "1", ["verse"] = "1", ["html"] = note };
				string footnote = session.Call("getFootnote", "", request.ToString());
				Assert.Equal("\\f + \\fr 1:1 \\ft Or: when.\\f*", (string)JObject.Parse(footnote)["usfm"]);
				// The fr char is marked closed="false" because \ft ends it, not an \fr*.
				Assert.Contains("<note caller=\"+\" style=\"f\"><char style=\"fr\" closed=\"false\">1:1 </char>", (string)JObject.Parse(footnote)["usx"]);
				Assert.True((bool)JObject.Parse(footnote)["editable"]);

				// Sends the footnote JSON back unchanged. The expected script passes id fn1, the
				// caller 'a', and then marker and text in turn, each marker prefixed 'usfm:'.
				session.Call("updateFootnote", "", footnote);
				session.WaitFor(@"window.updateFootnote('fn1', 'a', 'usfm:\\f + \\fr ', '1:1 ', 'usfm:\\ft ', 'Or: when.');");
			}
		}

		[Fact]
		public void FootnoteCallersFollowTheProjectsCallerSequence()
		{
			// C's caller sequence is * then †. Chapter 1 has three notes, so the third wraps back
			// to *. Chapter 2 starts again at *, giving '*†*' and '*'.
			using (var session = new LauncherSession(deviceDir => MakeProject(deviceDir, "C", "<FootnoteCallers>* †</FootnoteCallers>",
				"\\id GEN\n\\c 1\n\\p\n\\v 1 A\\f + \\ft a.\\f* B\\f + \\ft b.\\f* C\\f + \\ft c.\\f*\n\\c 2\n\\p\n\\v 1 D\\f + \\ft d.\\f*\n")))
			{
				// Joins the text of every caller span in the Basic HTML, in page order.
				string Callers(string chapter) => string.Concat(Regex.Matches(ChapterHtml(session, "C", chapter, "Basic"),
					"class=\"caller\" contenteditable=\"false\">([^<]*)<").Select(match => match.Groups[1].Value));
				Assert.Equal("*†*", Callers("1"));
				Assert.Equal("*", Callers("2"));
			}
		}

		[Fact]
		public void J09_APickedImageGoesIntoTheProjectsFigures()
		{
			using (var session = new LauncherSession(MakeProjects))
			{
				// The image is written in the device folder, outside any project, and then handed
				// to PickFile.
				string image = Path.Combine(session.DeviceDir, "light.png");
				File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
				Assert.True(session.PickFile(image));
				// The picked image is found by its name alone, and its bytes must match those
				// written.
				Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(session.Call("lookupFigureFullPath", "light.png")));

				session.Call("addProjectFigure", "", "{\"project\":\"P\",\"image\":\"light.png\"}");
				Assert.Equal(new[] { "light.png" }, JArray.Parse(session.Call("getProjectFigures", "P")).ToObject<string[]>());
				// After addProjectFigure, the image's URL is the file URI of light.png in P's
				// figures folder.
				Assert.Equal(new Uri(Path.Combine(session.ProjectsDir, "P", "figures", "light.png")).AbsoluteUri,
					session.Call("getProjectImageUrl", "", "{\"project\":\"P\",\"image\":\"light.png\"}"));
				// Bytes 1, 2, 3 are AQID in Base64, so the data URL carries the file's exact
				// content.
				Assert.Equal("data:image/png;base64,AQID", session.Call("getProjectFileContent", "", "{\"project\":\"P\",\"image\":\"light.png\"}"));
				// An image not in the project gives null, not a failure.
				Assert.Null(session.Call("getProjectImageUrl", "", "{\"project\":\"P\",\"image\":\"none.png\"}"));
			}
		}
	}
}
