/*
 * Checks the project model directly, without the launcher, on projects written into a fresh
 * temporary folder. The tests cover the versification a project reads, how book file names are
 * built and found, how book text is cut into chapters and verses and written back, and how write
 * locks wait on each other. Each project comes from Project, which wraps the given settings in a
 * ScriptureText element and opens the folder as a ScrText; the constructor makes the folder and
 * Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using SIL.Scripture;
using Xunit;

namespace PTLite.Tests
{
	public class ModelRulesTests : IDisposable
	{
		readonly string _folder = Path.Combine(Path.GetTempPath(), "ptlite-model-" + Guid.NewGuid().ToString("N"));

		public ModelRulesTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose() => Directory.Delete(_folder, true);

		/// <summary>A project folder with these settings and files.</summary>
		ScrText Project(string name, string settings, params (string file, string text)[] files)
		{
			string folder = Path.Combine(_folder, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, ProjectFileManager.SettingsFileName), "<ScriptureText>" + settings + "</ScriptureText>");
			foreach (var (file, text) in files)
				File.WriteAllText(Path.Combine(folder, file), text);
			return new ScrText(folder);
		}

		internal class FolderVersificationTable : Versification.Table
		{
			readonly string _folder;

			public FolderVersificationTable(string folder)
			{
				_folder = folder;
			}

			protected override string FindVersificationFile(string fileName)
			{
				string path = Path.Combine(_folder, fileName);
				return File.Exists(path) ? path : null;
			}
		}

		[Fact]
		public void Versification_IsTheSettingsStandardOneWithCustomVrsOnTop_OrEnglishWhenItsFileIsMissing()
		{
			File.WriteAllText(Path.Combine(_folder, "org.vrs"), "GEN 1:31 2:25\nEXO 1:22\n");
			File.WriteAllText(Path.Combine(_folder, "eng.vrs"), "GEN 1:31 2:25 3:24\n");
			// The table is one static setting shared by every test, so the old one is kept and put
			// back in finally, even when an assertion fails.
			Versification.Table previous = Versification.Table.Implementation;
			Versification.Table.Implementation = new FolderVersificationTable(_folder);
			try
			{
				// Worked example: custom.vrs's GEN line replaces org.vrs's whole GEN line, so GEN
				// has one chapter of 40 verses instead of two chapters, while EXO keeps org.vrs's
				// 22 verses.
				ScrVers custom = Project("ORG", "<Versification>1</Versification>", ("custom.vrs", "GEN 1:40\n")).Settings.Versification;
				Assert.Equal(40, custom.GetLastVerse(1, 1));
				Assert.Equal(1, custom.GetLastChapter(1));
				Assert.Equal(22, custom.GetLastVerse(2, 1));

				// Only org.vrs and eng.vrs exist in the folder, so this setting's file is not
				// found and the project gets English, whose GEN has three chapters from eng.vrs.
				ScrVers septuagint = Project("LXX", "<Versification>2</Versification>").Settings.Versification;
				Assert.Equal(ScrVers.English, septuagint);
				Assert.Equal(3, septuagint.GetLastChapter(1));
			}
			finally
			{
				Versification.Table.Implementation = previous;
			}
		}

		[Fact]
		public void BookFileName_FollowsTheNamingElement_AndBooksPresentAreTheFilesThatExist()
		{
			// With PrePart p, PostPart X.usfm and the 41MAT form, book 66 is named p67REVX.usfm;
			// MAT.usfm fits no name and is not counted, so only books 1 and 40 are present.
			ScrText numbered = Project("NUM", "<Naming PrePart=\"p\" PostPart=\"X.usfm\" BookNameForm=\"41MAT\" />",
				("p01GENX.usfm", ""), ("p41MATX.usfm", ""), ("MAT.usfm", ""));
			Assert.Equal("p67REVX.usfm", numbered.Settings.BookFileName(66));
			Assert.Equal(new[] { 1, 40 }, numbered.BooksPresentSet.SelectedBookNumbers);
			Assert.Equal("REV.usfm", Project("ID", "<Naming PrePart=\"\" PostPart=\".usfm\" BookNameForm=\"MAT\" />").Settings.BookFileName(66));
			Assert.Equal("01GENDEF.SFM", Project("DEF", "<Name>DEF</Name>").Settings.BookFileName(1));
			// From 40 up the digits are one higher than the number (67 gives 68), and past 99 a
			// letter leads (99 gives A0, 123 gives C4).
			Assert.Equal(new[] { "39", "68", "A0", "C4" },
				new[] { 39, 67, 99, 123 }.Select(ProjectSettings.BookFileNameDigits));
		}

		[Fact]
		public void Text_IsCutAtChapterAndVerseMarkers_AndAChapterIsWrittenBackUnderAWriteLock()
		{
			const string book = "\\id GEN\n\\c 1\n\\v 1 a\n\\v 2-3 b\n\\c 3\n\\v 1 c\n";
			ScrText scrText = Project("TXT", "<Name>TXT</Name>", ("01GENTXT.SFM", book));
			Assert.Equal(new[] { "\\id GEN\n\\c 1\n\\v 1 a\n\\v 2-3 b\n", "", "\\c 3\n\\v 1 c\n" }, ScrText.SplitIntoChapters("TXT", 1, book));
			// Verse 3 lies in the bridge 2-3, so a plain lookup returns the bridged verse, while
			// with exact only the reference 2-3 itself matches.
			Assert.Equal("\\v 2-3 b\n", scrText.GetVerseText(new VerseRef(1, 1, 3)));
			Assert.Equal("", scrText.GetVerseText(new VerseRef(1, 1, 3), exact: true));
			Assert.Equal("\\v 2-3 b\n", scrText.GetVerseText(new VerseRef("GEN", "1", "2-3", ScrVers.English), exact: true));
			Assert.Equal("\\id GEN\n\\c 1\n", scrText.GetVerseText(new VerseRef(1, 1, 0)));
			Assert.Equal("", scrText.GetVerseText(new VerseRef(1, 2, 1)));
			Assert.Throws<ChapterizationException>(() => ScrText.SplitIntoChapters("TXT", 1, "\\c 2\n\\c 1\n"));

			// Writing without a write lock is refused; the locked write fills the empty chapter 2
			// and ends it with Environment.NewLine before \c 3.
			Assert.Throws<ArgumentException>(() => scrText.PutText(1, 2, "\\c 2\n\\v 1 x", null));
			using (WriteLock writeLock = WriteLockManager.Default.ObtainLock(WriteScope.ProjectText(scrText, 1)))
				scrText.PutText(1, 2, "\\c 2\n\\v 1 x", writeLock);
			Assert.Equal(book.Replace("\\c 3", "\\c 2\n\\v 1 x" + Environment.NewLine + "\\c 3"), scrText.GetText(1));

			using (WriteLock writeLock = WriteLockManager.Default.ObtainLock(WriteScope.ProjectText(scrText, 1)))
			{
				scrText.PutVerseText(new VerseRef(1, 1, 1), "\\v 1 A", writeLock);
				Assert.Throws<ArgumentException>(() => scrText.PutVerseText(new VerseRef(1, 1, 9), "\\v 9 z", writeLock));
			}
			Assert.StartsWith("\\id GEN\n\\c 1\n\\v 1 A\n\\v 2-3 b\n", scrText.GetText(1));
		}

		[Fact]
		public void WriteLock_OfAllProjectsWaitsForAProjectsHolder_AndAPriorityListenerIsRemoved()
		{
			var manager = new WriteLockManager();
			ScrText scrText = Project("LCK", "<Name>LCK</Name>");
			int heard = 0;
			Action<WriteLock, WriteScope> listener = (writeLock, scope) => heard++;
			manager.AddPriorityChangeListener(listener, true, WriteScope.AllProjects());
			manager.RemoveChangeListener(listener);

			WriteLock all = null;
			// The all-projects lock is taken on its own thread because it blocks while one
			// project's text lock is held: Join(300) failing shows it waits, Join(5000) succeeding
			// shows it gets the lock after release.
			var thread = new System.Threading.Thread(() => all = manager.ObtainLock(WriteScope.AllProjects())) { IsBackground = true };
			using (manager.ObtainLock(WriteScope.ProjectText(scrText)))
			{
				thread.Start();
				Assert.False(thread.Join(300));
			}
			Assert.True(thread.Join(5000));
			all.Dispose();
			Assert.Equal(0, heard);
		}
	}
}
