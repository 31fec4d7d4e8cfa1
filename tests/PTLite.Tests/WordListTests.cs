/*
 * Tests the word list, spelling status and suggestions, spelling notes, letter case, autocorrect,
 * search and basic checks through a launcher session. Each test makes its own project, under a
 * name of its own, holding Genesis 1-2 and Ruth 1, an LDML of English letters with ’ allowed
 * inside words, and a spelling note on "begining".
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Xunit;

namespace PTLite.Tests
{
	[Collection("Launcher")]
	public class WordListTests
	{
		/// <summary>The English letters, and ’ inside words.</summary>
		internal static readonly string Ldml = "<ldml><characters><exemplarCharacters>[" + string.Join(" ", "abcdefghijklmnopqrstuvwxyz".ToCharArray()) +
			"]</exemplarCharacters><exemplarCharacters type=\"wordMedial\">[’]</exemplarCharacters></characters></ldml>";

		/// <summary>Genesis 1-2 with a word misspelt twice, Ruth 1 with a verse that has an unknown marker, an unclosed quotation and a character not valid; a spelling note.</summary>
		static void MakeProject(string deviceDir, string name) => LauncherSession.MakeProject(deviceDir, name,
			$"<ScriptureText><Name>{name}</Name><LanguageIsoCode>en:::</LanguageIsoCode><Versification>4</Versification><ValidCharacters>. , “ ”</ValidCharacters>" +
			$"<Naming PrePart=\"\" PostPart=\"{name}.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>",
			($"01GEN{name}.SFM", "\\id GEN\n\\c 1\n\\p\n\\v 1 In the begining God created the heavens and the earth.\n\\v 2 God’s Spirit was over the waters.\n" +
				"\\c 2\n\\p\n\\v 1 The heavens were finished in the beginnings.\n\\v 2 God rested from the begining of his work.\n"),
			($"08RUT{name}.SFM", "\\id RUT\n\\c 1\n\\p\n\\v 1 In the beginning a man went to Moab.\n\\v 16 Ruth said, “Your God is \\zz my God @.\n"),
			("en.ldml", Ldml), ("Notes.xml", "<Notes><Comment Thread=\"s1\" User=\"\" Date=\"2024-01-01T00:00:00Z\" VerseRef=\"GEN 1:1\" SelectedText=\"begining\" " +
				"StartPosition=\"12\" Tags=\"-2\" Status=\"todo\"><Contents>Two n's.</Contents></Comment></Notes>"));

		static string Json(object value) => JsonConvert.SerializeObject(value);

		[Fact]
		public void J22_TheWordListCountsTheWordsOfTheVersesChosen_AndGivesAWordsVerses()
		{
			using (var session = new LauncherSession(d => MakeProject(d, "WLA")))
			{
				JArray words = JArray.Parse(session.Call("getWordList", "", Json(new { project = "WLA", versesFilter = "AllBooks" })));
				// "God" counts 4: GEN 1:1, GEN 2:2 and twice in RUT 1:16. "God’s" is a word of its
				// own because ’ is word-medial. "begining" counts 2.
				Assert.Equal((4, 2), ((int)words.Single(w => (string)w["word"] == "God")["count"], (int)words.Single(w => (string)w["word"] == "begining")["count"]));
				JArray chapter = JArray.Parse(session.Call("getWordList", "", Json(new { project = "WLA", versesFilter = "CurrentChapter", book = "GEN", chapter = "2", textFilter = "Begin" })));
				// The text filter ignores case, and only GEN 2 is counted, so each word appears
				// once there.
				Assert.Equal(new[] { "begining 1", "beginnings 1" }, chapter.Select(w => w["word"] + " " + w["count"]));
				// The word lookup ignores case, and each verse comes back with its text as
				// context.
				Assert.Equal(new[] { "GEN 1:1 In the begining God created the heavens and the earth.", "GEN 2:2 God rested from the begining of his work." },
					JArray.Parse(session.Call("getWordOccurrence", "", Json(new { project = "WLA", word = "Begining" }))).Select(v => v["verseref"] + " " + v["context"]));
				// Both matches of "god" in Ruth are in 1:16.
				Assert.Equal(2, (int)JObject.Parse(session.Call("getWordListSingleWord", "", Json(new { project = "WLA", word = "god", versesFilter = "CurrentBook", book = "RUT" })))["count"]);
			}
		}

		[Fact]
		public void J23_AMisspeltWordIsMarkedIncorrectWithItsCorrection_KeptInTheProject_AndSuggestedWordsAreOneOrTwoEditsAway()
		{
			using (var session = new LauncherSession(d => MakeProject(d, "WLB")))
			{
				string Suggestions() => string.Join(" ", JArray.Parse(session.Call("getSpellingSuggestions", "", Json(new { project = "WLB", word = "Begining" }))).Select(s => s["word"]));
				// The two suggestions come from words in the project that are one or two edits
				// away from "begining".
				Assert.Equal("beginning beginnings", Suggestions());
				session.Call("updateWordListWordSpellingStatus", "", Json(new { project = "WLB", word = "begining", spellingStatus = "Incorrect", correction = "beginnings" }));
				// The correction that was just saved is now listed ahead of the other suggestion.
				Assert.Equal("beginnings beginning", Suggestions());
				// The status lookup ignores case.
				Assert.Equal("Incorrect", session.Call("getWordListWordSpellingStatus", "", Json(new { project = "WLB", word = "BEGINING" })));
				// The phrase is split into words and the comma is dropped. Words with no status
				// are Unknown and have an empty correction, which leaves the trailing space.
				Assert.Equal(new[] { "the Unknown ", "begining Incorrect beginnings", "God’s Unknown " }, JArray.Parse(session.Call("wordListCheckPhraseSpelling", "",
					Json(new { project = "WLB", phrase = "the begining, God’s" }))).Select(w => $"{w["word"]} {w["spellingStatus"]} {w["correction"]}"));
				// A fresh ScrText, read from the project folder, shows that the status was saved
				// in the project.
				Assert.Equal(SpellingStates.Wrong, SpellingStatuses.Get(new ScrText(Path.Combine(session.ProjectsDir, "WLB"))).GetSpellingStatus("begining").State);

				// The note whose selected text is "begining" is found for "Begining", and its
				// contents come back as formattedHtml.
				Assert.Equal("Two n's.", (string)JObject.Parse(session.Call("getSpellingWordComment", "", Json(new { project = "WLB", word = "Begining" })))["comments"][0]["formattedHtml"]);
				// A word without a note gives null.
				Assert.Null(session.Call("getSpellingWordComment", "", Json(new { project = "WLB", word = "God" })));
			}
		}

		[Fact]
		public void J24_ALettersCaseAndAWordInUpperCase_ByTheProjectsLanguage()
		{
			using (var session = new LauncherSession(d => MakeProject(d, "WLC")))
			{
				Assert.Equal(("True", "False"), (session.Call("isUpper", "", Json(new { project = "WLC", @string = "R" })), session.Call("isUpper", "", Json(new { project = "WLC", @string = "r" }))));
				Assert.Equal("MOAB’S", session.Call("toUpper", "", Json(new { project = "WLC", @string = "Moab’s" })));
			}
		}

		[Fact]
		public void J25_AutoCorrectRulesAreSavedReadAndApplied_TheLongestFirst_AndAutoCorrectTurnsOffAndOn()
		{
			using (var session = new LauncherSession(d => MakeProject(d, "WLD")))
			{
				string Correct(string context) => session.Call("autoCorrect", "", Json(new { project = "WLD", context }));
				// Entries take the form "from-->to". The empty entry and "-->x", which has nothing
				// to replace, are not kept.
				session.Call("updateAutoCorrect", "", Json(new { project = "WLD", entries = new[] { "<-->‹", "", "-->x", "<<-->«" } }));
				// The rules are read back longest first.
				Assert.Equal(new[] { "<<-->«", "<-->‹" }, JArray.Parse(session.Call("readAutoCorrect", "WLD")).Select(e => (string)e));
				// The context needed is the length of the longest left side, which is 2 for "<<".
				Assert.Equal("2", session.Call("determineAutoCorrectContextNeeded", "WLD"));
				// For "<<" the longer rule wins and gives «, text ending in a single < gets ‹, and
				// text with no match comes back unchanged.
				Assert.Equal(("He said «", "He said ‹", "He said"), (Correct("He said <<"), Correct("He said <"), Correct("He said")));

				string Enabled() => session.Call("getProjectAutoCorrectEnabled", "", Json(new { project = "WLD", type = "Standard" }));
				// Autocorrect is on before it has ever been set.
				Assert.Equal("True", Enabled());
				session.Call("setProjectAutoCorrectEnabled", "", Json(new { project = "WLD", type = "Standard", autoCorrectEnabled = false }));
				Assert.Equal("False", Enabled());
				session.Call("setProjectAutoCorrectEnabled", "", Json(new { project = "WLD", type = "Standard", autoCorrectEnabled = true }));
				Assert.Equal("True", Enabled());
			}
		}

		[Fact]
		public void J26_ASearchFindsAWholeWordInTwoBooks_AndAnEmptySearchNothing()
		{
			using (var session = new LauncherSession(d => MakeProject(d, "WLE")))
			{
				JArray found = JArray.Parse(session.Call("search", "", Json(new { project = "WLE", search = "god", filter = "AllBooks", restriction = "WholeWordOnly" })));
				// Without matchCase, "god" matches "God", and here "God’s" counts as a whole-word
				// match. The offsets are within the verse text with markers removed. In RUT 1:16,
				// "Ruth said, “Your God is my God @." puts the two matches at 17 and 27.
				Assert.Equal(new[] { "GEN 1:1 16", "GEN 1:2 0", "GEN 2:2 0", "RUT 1:16 17", "RUT 1:16 27" }, found.Select(r => r["verseRef"] + " " + r["indexOfVerseStart"]));
				Assert.Equal("Ruth said, “Your God is my God @.", (string)found.Last()["message"]);
				// Genesis has three matches of "God" with case kept, and the limit caps them at 2.
				Assert.Equal(2, JArray.Parse(session.Call("search", "", Json(new { project = "WLE", search = "God", filter = "CurrentBook", book = "GEN", matchCase = true, limit = 2 }))).Count);
				// An empty search gives an empty array.
				Assert.Equal("[]", session.Call("search", "", Json(new { project = "WLE", search = "", filter = "AllBooks" })));
			}
		}

		[Fact]
		public void J27_TheBasicChecksListTheirNames_AndReportTheMarkerQuotationAndCharacterAtTheirVerse()
		{
			using (var session = new LauncherSession(d => MakeProject(d, "WLF")))
			{
				Assert.Equal(11, JArray.Parse(session.Call("getAvailableChecksNames")).Count);
				JArray results = JArray.Parse(session.Call("runBasicChecks", "", Json(new { project = "WLF", checks = new[] { "Marker", "Quotation", "Character" }, books = new[] { "GEN", "RUT" } })));
				// Only RUT 1:16 is reported: \zz is unknown, @ is not a valid character, and the
				// opening “ is never closed.
				Assert.Equal(new[] { "RUT 1:16 Mark_Unknown", "RUT 1:16 Char_CharacterInvalid", "RUT 1:16 Quot_OpenerUnexpected" }, results.Select(r => r["verseRef"] + " " + r["key"]));
				// An unknown check name gives an empty result rather than an error.
				Assert.Equal("[]", session.Call("runBasicChecks", "", Json(new { project = "WLF", checks = new[] { "NoSuchCheck" }, books = new[] { "RUT" } })));
			}
		}
	}
}
