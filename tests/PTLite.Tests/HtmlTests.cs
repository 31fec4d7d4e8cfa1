/*
 * Tests turning a project's USFM into HTML and CSS through a launcher session, along with the
 * project and language CSS calls. It also tests the script that reads a pane's HTML back from the
 * page. MakeProject builds P with a heading, a footnote, poetry lines and a figure whose file
 * exists under figures, so each part of the rendering has something to show. Chapter 2 lets the
 * test see that a chapter request returns that chapter alone.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Paratext.InternalShared.ScriptureEditor;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class HtmlTests
	{
		const string Genesis = "\\id GEN\n\\h Genesis\n\\mt1 Genesis\n\\c 1\n\\s1 The Creation\n\\p\n" +
			"\\v 1 In the beginning God created the heavens and the earth.\\f + \\fr 1:1 \\ft Or: when God began.\\f*\n" +
			"\\v 2 The earth was formless.\n\\q1\n\\v 3 God said, “Let there be light,”\n\\q2 and there was light.\n" +
			"\\fig The light|src=\"light.jpg\" size=\"col\" ref=\"1:3\"\\fig*\n\\c 2\n\\p\n\\v 1 Thus the heavens were finished.\n";

		static void MakeProject(string deviceDir)
		{
			// The font is set so the CSS can be checked for its name. light.jpg is an empty file
			// whose only role is to exist under figures.
			LauncherSession.MakeProject(deviceDir, "P", "<ScriptureText><Name>P</Name><LanguageIsoCode>en:::</LanguageIsoCode>" +
				"<DefaultFont>Charis SIL</DefaultFont><DefaultFontSize>14</DefaultFontSize><Naming PrePart=\"\" PostPart=\"P.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>",
				("01GENP.SFM", Genesis), (Path.Combine("figures", "light.jpg"), ""));
		}

		[Fact]
		public void J05_ChapterAndUsfmAsHtmlWithTheProjectsCss()
		{
			// Without its views the program can't show a chapter (and a missing default view recurses without end).
			Assert.Contains("Paratext.InternalShared.ScriptureViews.BasicPlus.xslt", typeof(ScriptureView).Assembly.GetManifestResourceNames());
			using (var session = new LauncherSession(MakeProject))
			{
				var chapter = JObject.Parse(session.Call("getHtmlChapter", "", "{\"project\":\"P\",\"book\":\"GEN\",\"chapter\":\"1\",\"projectViewType\":\"Basic\"}"));
				string html = (string)chapter["html"];
				Assert.Contains("The Creation", html);
				Assert.Contains("In the beginning God created", html);
				Assert.Contains("and there was light.", html);
				Assert.Contains("when God began.", html);
				Assert.Contains("light.jpg", html);
				// Chapter 2's text must not appear in chapter 1's HTML.
				Assert.DoesNotContain("Thus the heavens", html);
				Assert.Contains(".usfm_q2", (string)chapter["css"]);
				Assert.Contains("Charis SIL", (string)chapter["css"]);
				// A verseRef can take the place of book and chapter.
				Assert.Contains("Thus the heavens", session.Call("getHtmlChapter", "", "{\"project\":\"P\",\"verseRef\":\"GEN 2:1\",\"projectViewType\":\"Basic\"}"));

				// The value pane1 scopes the rules under #pane1.
				Assert.Contains("#pane1 .usfm_p", session.Call("getProjectCSS", "", "{\"project\":\"P\",\"value\":\"pane1\"}"));
				Assert.Contains(".language_en {", session.Call("getProjectLanguagesCSS", "P"));
				Assert.Contains("Typed words", session.Call("usfmToHtml", "", "{\"project\":\"P\",\"usfm\":\"\\\\id GEN\\n\\\\p \\\\v 1 Typed words.\"}"));
				var figure = new JObject { ["project"] = "P", ["usfm"] = "\\id GEN\n\\p \\v 1 Words.\\fig The light|src=\"light.jpg\" size=\"col\" ref=\"1:1\"\\fig*" };
				// Without a type, usfmToHtml leaves the figure out. With type Formatted, the
				// figure is rendered.
				Assert.DoesNotContain("light.jpg", session.Call("usfmToHtml", "", figure.ToString()));
				figure["type"] = "Formatted";
				Assert.Contains("light.jpg", session.Call("usfmToHtml", "", figure.ToString()));

				string queried = null;
				var injected = new System.Threading.ManualResetEventSlim();
				// The ##QUERYHTML## value for pane1 makes HandlePropertyChanges send the callback
				// a script that reads pane1's innerHTML. The callback records the script and
				// signals the event.
				new SharedJavascriptUtils(js => { queried = js; injected.Set(); }, null).HandlePropertyChanges(new System.ComponentModel.PropertyChangedEventArgs(nameof(HybridWebView.ContentHtmlPane)),
					new HybridWebView { ContentHtmlPane = System.Tuple.Create("pane1", "##QUERYHTML##pane1") });
				// Waits up to ten seconds for the callback.
				Assert.True(injected.Wait(10000));
				Assert.Contains("document.getElementById('pane1').innerHTML", queried);
				// An unknown project fails with its name in the message.
				Assert.Contains("Project not found: NOPE",
					session.CallFailing("getHtmlChapter", "", "{\"project\":\"NOPE\",\"book\":\"GEN\",\"chapter\":\"1\",\"projectViewType\":\"Basic\"}"));
				session.Call("clearResourceCache");
			}
		}
	}
}
