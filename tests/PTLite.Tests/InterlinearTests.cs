/*
 * Tests interlinear glossing, the glossary and lexicon, and word analyses through launcher
 * sessions, on projects made by TermsTests.MakeProjects. J19 glosses in one session, then opens a
 * second session on a copy of the first one's projects folder. That shows the glosses, the verse
 * hash and the default interlinear were written to disk. Requests are JSON strings built by hand,
 * and Regex strips whitespace from answers so they can be compared with compact JSON.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class InterlinearTests
	{
		/// <summary>
		/// The closing brace is left off so callers can add fields, such as verseData, before
		/// closing it.
		/// </summary>
		const string Verse3 = "{\"project\": \"ILA\", \"book\": \"GEN\", \"chapter\": \"1\", \"verse\": \"3\", \"glossLanguage\": \"ENG\"";

		/// <summary>Copies the projects of a device into another's projects folder (a new start on the same projects).</summary>
		static void CopyProjects(string fromProjectsDir, string deviceDir)
		{
			// Copies every file, keeping its path relative to the projects folder, into
			// files/Paratext8Projects of the new device folder. File.Copy throws if a target
			// already exists.
			foreach (string file in Directory.GetFiles(fromProjectsDir, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(deviceDir, "files", "Paratext8Projects", Path.GetRelativePath(fromProjectsDir, file));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
		}

		[Fact]
		public void J19_GlossesAndApprovalComeBackAfterANewStart_TheHashFollowsTheText_TheNextUnapprovedVerseIsFound()
		{
			string hash;
			using (var first = new LauncherSession(d => TermsTests.MakeProjects(d, "ILA")))
			{
				JObject words = JObject.Parse(first.Call("getInterlinearVerseWords", "", Verse3 + "}"));
				// The verse has no hash before any glossing; it comes back as JSON null.
				Assert.Equal(JValue.CreateNull(), words["hash"]);
				// One cluster per word of GEN 1:3, in order. 'there' occurs twice and has two
				// clusters.
				Assert.Equal(new[] { "God", "said", "Let", "there", "be", "light", "and", "there", "were", "lights" }, words["clusters"].Select(c => (string)c["range"]["text"]));
				Assert.Equal("Word:god", (string)words["clusters"][0]["lexemes"][0]["id"]);
				// Punctuation between words is kept apart, here ', “' after 'said'.
				Assert.Equal(", “", (string)words["punctuation"][0]["range"]["punctuation"]);

				// The hash is taken now and sent with the update, tying the glosses to this text
				// of the verse.
				hash = first.Call("computeHash", "", Verse3 + "}");
				JToken god = words["clusters"][0], light = words["clusters"][5];
				god["lexemes"][0]["gloss"] = "Dieu";
				light["lexemes"][0]["gloss"] = "lumière";
				// Only the God and light clusters (index 5) are sent. In the interpolated string,
				// '}}}}' gives two closing braces, one for verseData and one for the request.
				first.Call("updateInterlinearVerseWords", "", Verse3 + $", \"verseData\": {{\"hash\": \"{hash}\", \"clusters\": [{god}, {light}]}}}}");
				Assert.Equal("{\"verse\":\"1\",\"chapter\":\"2\",\"project\":\"ILA\",\"book\":\"GEN\"}",
					Regex(first.Call("findNextUnapprovedVerse", "", Verse3.Replace("\"3\"", "\"2\"") + "}")));

				first.Call("setProjectDefaultInterlinear", "", "{\"project\": \"ILA\", \"type\": \"Project\", \"defaultInterlinear\": \"ENG\"}");
				Assert.Equal("ENG", first.Call("getProjectDefaultInterlinear", "", "{\"project\": \"ILA\", \"type\": \"Project\"}"));

				// The second session starts on a copy of the first one's files, so everything it
				// reads back comes from disk.
				using (var second = new LauncherSession(d => CopyProjects(first.ProjectsDir, d)))
				{
					words = JObject.Parse(second.Call("getInterlinearVerseWords", "", Verse3 + "}"));
					Assert.Equal(hash, (string)words["hash"]);
					// suggestion is false, so the gloss is a stored one, not a guess.
					Assert.Equal(("Dieu", false), ((string)words["clusters"][0]["lexemes"][0]["gloss"], (bool)words["clusters"][0]["suggestion"]));
					Assert.Equal("lumière", (string)words["clusters"][5]["lexemes"][0]["gloss"]);

					// Changing verse 3's text makes its hash differ from the one saved with the
					// glosses.
					second.Call("saveProjectVerseUsfm", "\\v 3 God said, “Light!”", "{\"project\": \"ILA\", \"book\": \"GEN\", \"chapter\": \"1\", \"verse\": \"3\"}");
					Assert.NotEqual(hash, second.Call("computeHash", "", Verse3 + "}"));
					// After the change, the search from 1:2 stops in chapter 1, where before it
					// found 2:1.
					Assert.Contains("\"chapter\":\"1\"", Regex(second.Call("findNextUnapprovedVerse", "", Verse3.Replace("\"3\"", "\"2\"") + "}")));
				}
			}
		}

		/// <summary>
		/// Removes every whitespace character. The regex class is named in full because no using
		/// brings it in.
		/// </summary>
		static string Regex(string json) => System.Text.RegularExpressions.Regex.Replace(json, @"\s", "");

		[Fact]
		public void J20_AGlossaryEntryIsUpdated_ALexiconEntryRemoved()
		{
			using (var session = new LauncherSession(d =>
			{
				TermsTests.MakeProjects(d, "ILB");
				// Written before the session starts. light has two English glosses and one French,
				// and day has one English. With ENG, only the English glosses are listed.
				File.WriteAllText(Path.Combine(d, "files", "Paratext8Projects", "ILB", "Lexicon.xml"), "<Lexicon><Entry Id=\"Word:light\"><Gloss Language=\"en\">lumière</Gloss>" +
					"<Gloss Language=\"en\">clarté</Gloss><Gloss Language=\"fr\">Licht</Gloss></Entry><Entry Id=\"Stem:day\"><Gloss Language=\"en\">jour</Gloss></Entry></Lexicon>");
			}))
			{
				const string request = "{\"project\": \"ILB\", \"glossLanguage\": \"ENG\"";
				Assert.Equal("[{\"form\":\"day\",\"type\":\"Stem\",\"gloss\":[\"jour\"]},{\"form\":\"light\",\"type\":\"Word\",\"gloss\":[\"lumière\",\"clarté\"]}]",
					Regex(session.Call("getGlossaryEntries", "", request + "}")));
				// oldGloss picks which of light's glosses to replace, so 'lueur' takes the place
				// of 'lumière' and 'clarté' stays second.
				session.Call("updateGlossaryEntry", "", request + ", \"form\": \"light\", \"type\": \"Word\", \"oldGloss\": \"lumière\", \"updatedGloss\": \"lueur\"}");
				Assert.Equal("[\"lueur\",\"clarté\"]", Regex(session.Call("getLexiconEntries", "", request + ", \"word\": \"light\", \"lexemeType\": \"Word\"}")));
				// Removing day's only gloss removes the day entry from the glossary.
				session.Call("removeLexiconEntry", "", request + ", \"word\": \"day\", \"lexemeType\": \"Stem\", \"gloss\": \"jour\"}");
				Assert.Equal("[{\"form\":\"light\",\"type\":\"Word\",\"gloss\":[\"lueur\",\"clarté\"]}]", Regex(session.Call("getGlossaryEntries", "", request + "}")));
			}
		}

		[Fact]
		public void J21_AnAnalysisWithAPrefixAndAStem_IsValidatedParsedAddedListedGuessedAndDeleted()
		{
			using (var session = new LauncherSession(d => TermsTests.MakeProjects(d, "ILC")))
			{
				// null means valid. 'un-' is a prefix, marked by its trailing hyphen, and 'do' is
				// a stem.
				Assert.Null(session.Call("validateAnalysis", "", "{\"project\": \"ILC\", \"value\": \"un- do\"}"));
				// Parsed ids are lowercase, so 'Un-' gives Prefix:un.
				Assert.Equal("[{\"id\":\"Prefix:un\",\"gloss\":null},{\"id\":\"Stem:do\",\"gloss\":null}]",
					Regex(session.Call("parseAnalysis", "", "{\"project\": \"ILC\", \"value\": \"Un- do\"}")));
				session.Call("addWordAnalysis", "", "{\"project\": \"ILC\", \"word\": \"Undo\", \"analysis\": \"un- do\"}");
				session.Call("addWordAnalysis", "", "{\"project\": \"ILC\", \"word\": \"doing\", \"analysis\": \"do -ing\"}");
				// 're- do' does not build 'undo', so it is refused.
				Assert.Contains("does not split the word", session.CallFailing("addWordAnalysis", "", "{\"project\": \"ILC\", \"word\": \"undo\", \"analysis\": \"re- do\"}"));
				// The analysis stored for 'Undo' is found for 'undo' and listed joined as 'un-do'.
				Assert.Equal("[\"un-do\"]", Regex(session.Call("getAllWordAnalyses", "", "{\"project\": \"ILC\", \"word\": \"undo\"}")));
				// With guessing allowed, 'undoing' is built from the known 'un-' and '-ing' around
				// 'do'. Without guessing there is no analysis.
				Assert.Equal("un- do -ing", session.Call("getWordAnalysis", "", "{\"project\": \"ILC\", \"word\": \"undoing\", \"allowGuess\": true}"));
				Assert.Null(session.Call("getWordAnalysis", "", "{\"project\": \"ILC\", \"word\": \"undoing\", \"allowGuess\": false}"));
				session.Call("deleteWordAnalysis", "", "{\"project\": \"ILC\", \"word\": \"undo\", \"analysis\": \"un- do\"}");
				// Deleting the only analysis leaves an empty list.
				Assert.Equal("[]", session.Call("getAllWordAnalyses", "", "{\"project\": \"ILC\", \"word\": \"undo\"}"));
			}
		}
	}
}
