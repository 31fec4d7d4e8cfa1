/*
 * Unit tests for the terms and interlinear rules, on projects built directly in a temporary
 * folder. They cover finding renderings in verse text by the language's word rules, showing a
 * term's occurrences across projects, counting denied occurrences as handled, hashing verses and
 * validating morpheme analyses. xUnit creates a new instance for each test, so the constructor
 * makes a fresh folder and Dispose deletes it with everything written there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Interlinear;
using Paratext.Data.Linguistics;
using Paratext.Data.Terms;
using Paratext.Data.Terms.Filters;
using Paratext.InternalShared.Terms;
using PTLite.AgendaContext;
using SharedNonPortable;
using SIL.Scripture;
using Xunit;

namespace PTLite.Tests
{
	public class TermsRulesTests : IDisposable
	{
		/// <summary>
		/// A unique folder per instance, so tests do not share project files.
		/// </summary>
		readonly string _folder = Path.Combine(Path.GetTempPath(), "ptlite-terms-" + Guid.NewGuid().ToString("N"));

		public TermsRulesTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose() => Directory.Delete(_folder, true);

		/// <summary>A project of language "tpi" with Genesis, and the language's LDML file when it is given.</summary>
		ScrText Project(string ldml = null)
		{
			// The naming settings make Genesis's file name 01GENRUL.SFM, and each call rewrites
			// the same files.
			File.WriteAllText(Path.Combine(_folder, "Settings.xml"), "<ScriptureText><Name>RUL</Name><LanguageIsoCode>tpi:::</LanguageIsoCode>" +
				"<Naming PrePart=\"\" PostPart=\"RUL.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>");
			File.WriteAllText(Path.Combine(_folder, "01GENRUL.SFM"), TermsTests.Genesis);
			// The LDML file is named tpi.ldml, after the project's language code.
			if (ldml != null)
				File.WriteAllText(Path.Combine(_folder, "tpi.ldml"), ldml);
			return new ScrText(_folder);
		}

		/// <summary>
		/// Builds a one-entry rendering, runs its matcher over the text and turns each found range
		/// back into the matched words.
		/// </summary>
		static string[] Found(ScrText scrText, string rendering, string text) =>
			new TermRendering { RenderingsEntries = { rendering } }.GetMatcher().FindRenderings(scrText, text).Select(r => r.Substring(text)).ToArray();

		[Fact]
		public void ARenderingWithAWildcard_IsFoundInAVerse_ByTheWordsOfTheLanguagesRules()
		{
			const string verse = "\\v 3 God's Spirit said \\f + \\ft lights\\f*, “Light,” and there were lights, delight.";
			// light* matches the quoted Light and the later lights. It does not match delight,
			// where light sits inside a word, or the footnote's lights, which comes before Light
			// in the verse but is not listed.
			Assert.Equal(new[] { "Light", "lights" }, Found(Project(), "light*", verse));
			Assert.Empty(Found(Project(), "god's spirit", verse));
			ScrText apostropheInWords = Project("<ldml><characters><exemplarCharacters type=\"wordMedial\">[']</exemplarCharacters></characters></ldml>");
			// The phrase matches only with an LDML that lets an apostrophe stand inside a word,
			// and the match keeps the verse's own case.
			Assert.Equal(new[] { "God's Spirit" }, Found(apostropheInWords, "god's spirit*", verse));
		}

		[Fact]
		public void ATermsOccurrences_InTwoProjects_ShowEachProjectsOwnVerse()
		{
			ScrText first = Project();
			string other = Path.Combine(_folder, "OTH");
			Directory.CreateDirectory(other);
			File.WriteAllText(Path.Combine(other, "Settings.xml"), "<ScriptureText><Name>OTH</Name><Naming PrePart=\"\" PostPart=\"OTH.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>");
			File.WriteAllText(Path.Combine(other, "01GENOTH.SFM"), "\\id GEN\n\\c 1\n\\p\n\\v 1 Long ago God made everything.\n");
			// The filter adapter for the first project allows every book and supplies the term's
			// verses to the builder.
			var adapter = new TermFilterSelectionAdapter(first, (_, __, ___) => null, new AllBooksFilter<Term>());
			adapter.InitializeFilters(new PTLiteBiblicalTermsTextProvider(), null, null);
			// For GEN 1:1 and the term God, the built JSON carries each project's own text of that
			// verse.
			string json = new BiblicalTermsHTMLBuilder(new List<ScrText> { first, new ScrText(other) }, new string[0], "red").Build(new JsonReferencesGenerator(),
				new List<VerseRef> { new VerseRef("GEN 1:1", ScrVers.English) }, "God", adapter, true, true, false, false);
			Assert.Contains("In the beginning", json);
			Assert.Contains("Long ago", json);
		}

		[Fact]
		public void ADeniedOccurrence_IsHandled_NotCountedAsMissing()
		{
			// The denial number is the one J18 stores when GEN 1:2 is denied.
			var rendering = new TermRendering { RenderingsEntries = { "light*" }, Denials = { 1001002 } };
			VerseRef[] verses = { new VerseRef("GEN 1:2", ScrVers.English), new VerseRef("GEN 1:3", ScrVers.English) };
			// GEN 1:2 has no light but is denied, and GEN 1:3 has lights, so both are handled and
			// the status is Denied. Adding GEN 1:1, which has neither, leaves 2 of 3 handled and
			// the status Missing.
			RenderingCounts counts = rendering.GetMatcher().RecheckItem(Project(), null, verses, null);
			Assert.Equal((2, 2, BiblicalTermStatus.Denied), (counts.Total, counts.Handled, counts.Status));
			counts = rendering.GetMatcher().RecheckItem(Project(), null, verses.Append(new VerseRef("GEN 1:1", ScrVers.English)), null);
			Assert.Equal((3, 2, BiblicalTermStatus.Missing), (counts.Total, counts.Handled, counts.Status));
		}

		[Fact]
		public void TheVerseHash_ChangesWithTheVersesText_NotWithTheSpaceThatEndsIt()
		{
			// A trailing newline does not change the hash, but a changed word does.
			Assert.Equal(InterlinearDataFile.ComputeHash("\\v 1 In the beginning.\n"), InterlinearDataFile.ComputeHash("\\v 1 In the beginning."));
			Assert.NotEqual(InterlinearDataFile.ComputeHash("\\v 1 In the beginning."), InterlinearDataFile.ComputeHash("\\v 1 In the start."));
		}

		[Fact]
		public void AnAnalysis_FailsValidation_WithoutOneStemBetweenItsPrefixesAndSuffixes_OrWhenItDoesNotSplitTheWord()
		{
			ParatextLexicalAnalyser analyser = ParatextLexicalAnalyser.Get(Project());
			// Prefixes end with a hyphen and suffixes start with one, with one stem between them.
			// Each of these is refused with its own message: no stem, a prefix after the stem, a
			// second stem, or a bare hyphen.
			Assert.Null(analyser.ValidateAnalysis("un- do -ing"));
			Assert.Equal("An analysis needs a stem", analyser.ValidateAnalysis("un- -ing"));
			Assert.Contains("out of place", analyser.ValidateAnalysis("do -ing un-"));
			Assert.Contains("out of place", analyser.ValidateAnalysis("un- do do"));
			Assert.Contains("is not a prefix, stem or suffix", analyser.ValidateAnalysis("un- - do"));
			// Adding an analysis whose parts join to undoing, not redoing, throws.
			Assert.Contains("does not split the word", Assert.Throws<ArgumentException>(() => analyser.AddWordAnalysis("redoing", "un- do -ing")).Message);
		}
	}
}
