/*
 * Tests Paratext's checking, word-list, letter-case and find rules on small projects written to a
 * temporary folder. ProjectFolderRulesTests makes that folder, points the default stylesheet
 * folder at the build's Assets/paratext and swaps in a versification table built from it; Dispose
 * puts back the saved table and deletes the folder. Project writes Settings.xml, an ldml file and
 * the Ruth book file before it constructs the ScrText, so those files exist when the project is
 * opened. The class is in the Launcher collection, so xUnit never runs it in parallel with other
 * tests of that collection, which matters because the stylesheet folder and versification table
 * are static.
 */
using System;
using System.IO;
using System.Linq;
using Paratext.Checking;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.Find;
using Paratext.Data.Words;
using SIL.Scripture;
using Xunit;

namespace PTLite.Tests
{
	/// <summary>
	/// Rule tests on a project folder of their own, in the launcher's collection: the shipped stylesheet's and versifications'
	/// folder, which the program sets, are the test's own here.
	/// </summary>
	public abstract class ProjectFolderRulesTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new class instance for each test, so each test gets its own empty folder,
		/// and Dispose removes it with all its contents.
		/// </summary>
		protected readonly string _folder = Path.Combine(Path.GetTempPath(), "ptlite-rules-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Saved before the constructor replaces it, so Dispose can restore whatever table was in
		/// use before.
		/// </summary>
		readonly Versification.Table _versifications = Versification.Table.Implementation;

		protected ProjectFolderRulesTests()
		{
			Directory.CreateDirectory(_folder);
			ScrStylesheet.DefaultStylesheetDirectory = Path.Combine(AppContext.BaseDirectory, "Assets", "paratext");
			// Built from the same folder as the stylesheet, so versifications and stylesheet both
			// come from the shipped assets.
			Versification.Table.Implementation = new ModelRulesTests.FolderVersificationTable(ScrStylesheet.DefaultStylesheetDirectory);
		}

		public void Dispose()
		{
			// The table is restored before the folder is deleted, so it is put back even if the
			// delete throws.
			Versification.Table.Implementation = _versifications;
			Directory.Delete(_folder, true);
		}
	}

	[Collection("Launcher")]
	public class ChecksRulesTests : ProjectFolderRulesTests
	{
		/// <summary>A project with Ruth 1 of the verses given, its valid characters and punctuation listed.</summary>
		ScrText Project(string verses)
		{
			// The valid characters and punctuation are kept short so the Character and Punctuation
			// checks have something to flag: @, ! and ? are not listed. With PostPart CHK.SFM and
			// form 41MAT, Ruth is book 08 and its file is 08RUTCHK.SFM, the name written below.
			File.WriteAllText(Path.Combine(_folder, "Settings.xml"), "<ScriptureText><Name>CHK</Name><LanguageIsoCode>en:::</LanguageIsoCode>" +
				"<ValidCharacters>. , “ ” ’ ( )</ValidCharacters><ValidPunctuation>. , “ ”</ValidPunctuation><Naming PrePart=\"\" PostPart=\"CHK.SFM\" BookNameForm=\"41MAT\" /></ScriptureText>");
			File.WriteAllText(Path.Combine(_folder, "en.ldml"), WordListTests.Ldml);
			File.WriteAllText(Path.Combine(_folder, "08RUTCHK.SFM"), "\\id RUT\n\\c 1\n\\p\n" + verses);
			return new ScrText(_folder);
		}

		/// <summary>
		/// Each row runs one check on a text seeded with one error, for example a second \v 1 out
		/// of order, 'ruth' uncapitalized after a sentence end, \w never closed, 'went Went'
		/// repeated apart from case, 1,00 with a misplaced separator, and Rut 9:1, which is past
		/// Ruth's four chapters.
		/// </summary>
		[Theory]
		[InlineData("ChapterVerse", "\\v 1 Naomi went.\n\\v 1 Ruth went.", "CV_VerseOutOfOrder")]
		[InlineData("Capitalization", "\\v 1 Naomi went. ruth stayed.", "Cap_Uncapitalized")]
		[InlineData("Marker", "\\v 1 Naomi \\w went.", "Mark_NotClosed")]
		[InlineData("Marker", "\\v 1 Naomi \\wj went.\n\\v 2 Ruth stayed.", "Mark_NotClosed")]
		[InlineData("RepeatedWord", "\\v 1 Naomi went Went home.", "Rep_Word")]
		[InlineData("Character", "\\v 1 Naomi went @home.", "Char_CharacterInvalid")]
		[InlineData("MatchedPairs", "\\v 1 Naomi (went home.", "Pair_NotClosed")]
		[InlineData("Punctuation", "\\v 1 Naomi went home!?", "Punct_Invalid")]
		[InlineData("Quotation", "\\v 1 Naomi said, Go home.”", "Quot_CloserUnexpected")]
		[InlineData("Reference", "\\v 1 Naomi went.\\x - \\xo 1:1 \\xt Rut 9:1\\x*", "Ref_OutOfRange")]
		[InlineData("Number", "\\v 1 Naomi had 1,00 sheep.", "Num_Invalid")]
		[InlineData("QuotedText", "\\v 1 Naomi said \\qt “Go home.”\\qt*", "QText_QuoteInside")]
		public void EachBasicCheck_ReportsItsErrorAtItsVerse(string check, string verses, string messageId)
		{
			// Only the named check is selected, so no other check can add or mask results.
			var checks = new RunBasicChecks(Project(verses), RunBasicChecks.AvailableChecks.Where(c => c.CheckName == check).ToList());
			checks.Initialize(false);
			// Runs book 8 (Ruth) from chapter 1 to chapter 1. The test passes if any item has the
			// expected message id at RUT 1:1, so other messages are allowed.
			Assert.Contains(checks.Run(new BookSet(new[] { 8 }), 1, 1, out bool _), item => item.MessageID.InternalValue == messageId && item.VerseReference?.ToString() == "RUT 1:1");
		}

		[Fact]
		public void AWord_HoldsTheLanguagesWordMedialPunctuation_OnlyBetweenItsLetters()
		{
			// 'Naomi’s' keeps its apostrophe because it sits between letters, but in 'sons’' it
			// ends the word, so the word is 'sons'.
			ScrText scrText = Project("\\v 1 Naomi’s sons’ wives went.");
			WordOccurrences naomis = WordOccurrencesCache.Get(scrText).GetOccurrences(8)["naomi’s"];
			Assert.Equal(new[] { "naomi’s", "sons", "went", "wives" }, WordOccurrencesCache.Get(scrText).GetOccurrences(8).Keys.OrderBy(k => k, StringComparer.Ordinal));
			// Display keeps the casing of the text, and the only occurrence is capitalized, so
			// LowercaseCount is 0.
			Assert.Equal(("Naomi’s", 0), (naomis.Display, naomis.LowercaseCount));
		}

		[Fact]
		public void ALettersCase_FollowsTheCultureOfTheProjectsLanguage()
		{
			File.WriteAllText(Path.Combine(_folder, "Settings.xml"), "<ScriptureText><Name>TRK</Name><LanguageIsoCode>tr:::</LanguageIsoCode></ScriptureText>");
			File.WriteAllText(Path.Combine(_folder, "tr.ldml"), "<ldml><characters><exemplarCharacters>[a b ğ ı i k l n s t u]</exemplarCharacters></characters></ldml>");
			CharacterCategorizer categorizer = new ScrText(_folder).CharacterCategorizer;
			// Under Turkish casing, i uppercases to İ and dotless ı to I, so 'istanbul ılık'
			// becomes 'İSTANBUL ILIK'. Invariant casing would instead give 'ISTANBUL ILIK'.
			Assert.Equal(("İSTANBUL ILIK", true), (categorizer.ToUpper("istanbul ılık"), categorizer.IsUpper('İ') && categorizer.IsUpper('Ğ')));
		}

		/// <summary>
		/// A find source that only reads. Writing is never expected here, so PutText and
		/// GetTextLock throw.
		/// </summary>
		class BookFind : FindSource
		{
			public BookFind(ScrText scrText) : base(scrText)
			{
			}

			/// <summary>
			/// Returns the whole book's text, whatever verse is asked for.
			/// </summary>
			protected override string GetText(VerseRef vref) => _scrText.GetText(vref.BookNum);

			protected override void PutText(int bookNum, int chapterNum, string text, WriteLock textLock) => throw new NotSupportedException();

			protected override WriteLock GetTextLock(SelectedPassages selectedPassages) => throw new NotSupportedException();
		}

		[Fact]
		public void AFind_TakesANotesStartAndEndForWordBreaks()
		{
			var find = new BookFind(Project("\\v 1 the land\\f + \\ft Moab is east.\\f* of Moab"));
			var passages = new SelectedPassages(new BookSet(new[] { 8 }));
			// 'land' runs straight into \f, yet it is found once, so the note's start counts as a
			// word break.
			Assert.Single(find.Find(passages, "land", false, true, true, false));
			// 'Moab' is found twice, once inside the note and once after \f*, with these two start
			// positions.
			Assert.Equal(new[] { 9, 27 }, find.Find(passages, "Moab", false, true, true, false).Select(s => s.StartPosition));
		}
	}
}
