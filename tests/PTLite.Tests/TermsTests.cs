/*
 * End-to-end tests of the biblical terms calls on seeded projects. They list a chapter's terms and
 * a term's occurrences under each filter, read notes and descriptions, and save renderings,
 * descriptions and denials. MakeProjects seeds each session's device folder with a project holding
 * Genesis 1-2 and Ruth 1, plus an ENG project. The helpers build the occurrence request and reduce
 * its answer to verse and status pairs. The Genesis text is shared with TermsRulesTests, whose
 * matches depend on which of its verses mention light and God.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Terms;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class TermsTests
	{
		internal const string Genesis = "\\id GEN\n\\c 1\n\\p\n\\v 1 In the beginning God created the heavens and the earth.\n" +
			"\\v 2 The earth was empty. God's Spirit was over the waters.\n\\v 3 God said, “Let there be light,” and there were lights.\n" +
			"\\c 2\n\\p\n\\v 1 The heavens and the earth were finished.\n\\v 2 On the seventh day God rested.\n";
		/// <summary>
		/// Term ids from the biblical terms list; the first one's gloss is light.
		/// </summary>
		const string Light = "אוֹר", God = "אֱלֹהִים";

		/// <summary>A project with Genesis 1-2 and Ruth 1, and ENG, whose language is the interlinear's glosses'.</summary>
		internal static void MakeProjects(string deviceDir, string name)
		{
			// The naming settings name each book file by number, code and project name, such as
			// 01GENTRA.SFM.
			LauncherSession.MakeProject(deviceDir, name, $"<ScriptureText><Name>{name}</Name><LanguageIsoCode>tpi:::</LanguageIsoCode>" +
				$"<Versification>4</Versification><Naming PrePart=\"\" PostPart=\"{name}.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>",
				($"01GEN{name}.SFM", Genesis), ($"08RUT{name}.SFM", "\\id RUT\n\\c 1\n\\p\n\\v 1 A man of Bethlehem went to Moab.\n\\v 16 Your God is my God.\n"));
			LauncherSession.MakeProject(deviceDir, "ENG", "<ScriptureText><Name>ENG</Name><LanguageIsoCode>en:::</LanguageIsoCode></ScriptureText>");
		}

		/// <summary>
		/// Builds the occurrence request for GEN 1, at verse 1 unless another verse is given, with
		/// the filter passed as written.
		/// </summary>
		static string Occurrences(string project, string termId, string filter, string verse = "1") =>
			$"{{\"scrTextName\": \"{project}\", \"termId\": \"{termId}\", \"filter\": \"{filter}\", \"book\": \"GEN\", \"chapter\": \"1\", \"verse\": \"{verse}\"}}";

		/// <summary>
		/// Reduces each occurrence to its verse reference and status, such as GEN 1:2 missing.
		/// </summary>
		static string[] Statuses(LauncherSession session, string json) =>
			JObject.Parse(session.Call("getTermOccurrencesList", "", json))["renderings"].Select(r => r["verseRef"] + " " + r["status"]).ToArray();

		[Fact]
		public void J17_TheTermsOfAChapterComeBackWithTheirOccurrencesByFilterNotesAndDescription()
		{
			using (var session = new LauncherSession(d => MakeProjects(d, "TRA")))
			{
				JArray terms = JArray.Parse(session.Call("getBiblicalTerms", "", "{\"scrTextName\": \"TRA\", \"book\": \"GEN\", \"chapter\": \"1\", \"verse\": \"1\"}"));
				// With no filter the request lists seven terms, and the currentVerse filter on GEN
				// 1:2 gives three. Light has three occurrences, none handled, and no found mark
				// because it has no rendering yet.
				Assert.Equal(7, terms.Count);
				JToken light = terms.Single(t => (string)t["id"] == Light);
				Assert.Equal(("light", "realia", 3, 0, ""), ((string)light["gloss"], (string)light["category"], (int)light["count"]["total"], (int)light["count"]["handled"], (string)light["found"]));
				Assert.Equal(3, JArray.Parse(session.Call("getBiblicalTerms", "", "{\"scrTextName\": \"TRA\", \"book\": \"GEN\", \"chapter\": \"1\", \"verse\": \"2\", \"filter\": \"currentVerse\"}")).Count);

				// God's occurrences shrink with the filter: 9 in all books, 8 in Genesis and 6 in
				// chapter 1. So one lies outside Genesis and two lie outside chapter 1.
				Assert.Equal(9, Statuses(session, Occurrences("TRA", God, "AllBooks")).Length);
				Assert.Equal(8, Statuses(session, Occurrences("TRA", God, "CurrentBook")).Length);
				Assert.Equal(6, Statuses(session, Occurrences("TRA", God, "CurrentChapter")).Length);
				// Without a rendering the occurrence is missing, and the answer also carries the
				// verse's text.
				Assert.Equal(new[] { "GEN 1:2 missing" }, Statuses(session, Occurrences("TRA", God, "CurrentVerse", "2")));
				Assert.Contains("God's Spirit was over the waters.", session.Call("getTermOccurrencesList", "", Occurrences("TRA", God, "CurrentVerse", "2")));

				Assert.StartsWith("Light as opposed to darkness", session.Call("getTermNotes", "", Occurrences("TRA", Light, "")));
				// An unset description comes back as a list of one empty string, and an unknown
				// term id gives null for both occurrences and notes.
				Assert.Equal("[\"\"]", session.Call("getTermDescription", "", Occurrences("TRA", Light, "")).Replace(" ", ""));
				Assert.Null(session.Call("getTermOccurrencesList", "", Occurrences("TRA", "nope", "AllBooks")));
				Assert.Null(session.Call("getTermNotes", "", Occurrences("TRA", "nope", "")));
			}
		}

		[Fact]
		public void J18_ARenderingShowsItsOccurrencesAsFound_ADenialAsDenied_BothKeptInTheProjectsFiles()
		{
			using (var session = new LauncherSession(d => MakeProjects(d, "TRB")))
			{
				// The blank second rendering is dropped, and the description is split at its
				// newline into two lines.
				session.Call("updateTerm", "", $"{{\"scrTextName\": \"TRB\", \"termId\": \"{Light}\", \"renderings\": [\"light*\", \" \"], \"description\": \"Shining.\\nLamp.\"}}");
				// Only GEN 1:3 mentions lights, so 1:4 and 1:5, which the project's text lacks,
				// stay missing.
				Assert.Equal(new[] { "GEN 1:3 found", "GEN 1:4 missing", "GEN 1:5 missing" }, Statuses(session, Occurrences("TRB", Light, "CurrentChapter")));
				Assert.Equal("[\"Shining.\",\"Lamp.\"]", session.Call("getTermDescription", "", Occurrences("TRB", Light, "")).Replace(" ", ""));

				// Denying God at GEN 1:2 announces a project change to the page before the status
				// is read back.
				session.Call("updateTermOccurrence", "", $"{{\"scrTextName\": \"TRB\", \"termId\": \"{God}\", \"verseRef\": \"GEN 1:2\", \"deny\": true}}");
				session.WaitFor("window.views.emitProjectChanged('TRB', 'TRB', undefined);");
				Assert.Equal(new[] { "GEN 1:2 denied" }, Statuses(session, Occurrences("TRB", God, "CurrentVerse", "2")));
				JToken light = JArray.Parse(session.Call("getBiblicalTerms", "", "{\"scrTextName\": \"TRB\", \"book\": \"GEN\", \"chapter\": \"1\", \"verse\": \"3\", \"filter\": \"currentVerse\"}"))
					.Single(t => (string)t["id"] == Light);
				// In the verse where light is found, the term shows the check-mark image and one
				// handled occurrence.
				Assert.Equal(("checkmark.png", 1, "light*"), ((string)light["found"], (int)light["count"]["handled"], (string)light["renderings"].Single()));

				// Reading the project's files directly shows the rendering and the denial were
				// saved, the denial as 1001002 for GEN 1:2.
				var renderings = TermRenderings.GetTermRenderings(new ScrText(Path.Combine(session.ProjectsDir, "TRB")));
				Assert.Equal(new[] { "light*" }, renderings.GetRendering(Light).RenderingsEntries);
				Assert.Equal(new[] { 1001002 }, renderings.GetRendering(God).Denials);
			}
		}
	}
}
