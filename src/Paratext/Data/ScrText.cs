using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Paratext.Data.Languages;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Ruby;
using Paratext.Data.StudyBible;
using Paratext.Data.Users;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A Scripture project (or resource) on this device: its folder, its settings and its books' USFM.
	/// </summary>
	public class ScrText : IGetText
	{
		/// <summary>
		/// Group 1 is the chapter number; a \c without a number is not taken as a chapter marker.
		/// </summary>
		static readonly Regex _chapterMarker = new Regex(@"\\c\s+(\d+)");
		/// <summary>
		/// Group 1 is the number as written ("3-4", "5a"), group 2 the first verse, and group 3 a
		/// bridge's last: "\v 3-4" gives 3 and 4.
		/// </summary>
		static readonly Regex _verseMarker = new Regex(@"\\v\s+((\d+)\w*(?:-(\d+)\w*)?)");
		/// <summary>
		/// The match has no width, so Split cuts before each numbered \v and keeps every marker in
		/// its piece.
		/// </summary>
		static readonly Regex _verseStart = new Regex(@"(?=\\v\s+\d)");

		const string CustomStylesheetFileName = "custom.sty";
		ScrLanguage _language;
		ScrStylesheet _stylesheet;
		ProjectPermissionManager _permissions;
		ProjectFileManager _fileManager;
		BookNames _bookNames;

		public ScrText(string directory)
		{
			Directory = directory;
			// Reload reads the settings through FileManager, so a subclass's CreateFileManager
			// runs before its own constructor body.
			Reload();
		}

		public HexId Guid => Settings.Guid;

		/// <summary>The project's folder.</summary>
		public string Directory { get; }

		/// <summary>The project's short name (its folder's name when the settings don't give one).</summary>
		public string Name => Settings?.Name ?? Path.GetFileName(Directory);

		public ProjectSettings Settings { get; private set; }

		/// <summary>What reads the project's files (made anew when it has been set to null).</summary>
		public ProjectFileManager FileManager => _fileManager ?? (_fileManager = CreateFileManager());

		protected virtual ProjectFileManager CreateFileManager() => new ProjectFileManager(Directory);

		/// <summary>Changes what reads the project's files (null: lets go of them, until they are read again).</summary>
		public void SetFileManager(ProjectFileManager fileManager)
		{
			// With null, the next use of FileManager calls CreateFileManager again.
			_fileManager = fileManager;
		}

		/// <summary>Reads the project's settings again (after its files changed).</summary>
		public void Reload()
		{
			// FileManager is read before Settings is set, so on the first load Name is the
			// folder's name. _language and _stylesheet come from the settings, so they are made
			// again on next use.
			Settings = new ProjectSettings(FileManager);
			_language = null;
			_stylesheet = null;
		}

		/// <summary>Sets the books present (null: they are looked for again).</summary>
		public void SetBooksPresent(BookSet booksPresent)
		{
			Settings.BooksPresentSet = booksPresent;
		}

		/// <summary>A project keeps no file open, so there is nothing to release.</summary>
		public void Dispose()
		{
		}

		/// <summary>The folder that holds the project's folder.</summary>
		public string SettingsDirectory => Path.GetDirectoryName(Directory);

		/// <summary>How the project's language is written and shown.</summary>
		public ScrLanguage Language => _language ?? (_language = new ScrLanguage(Settings, Directory));

		public bool RightToLeft => Language.RightToLeft;

		/// <summary>How the project's language makes words.</summary>
		public CharacterCategorizer CharacterCategorizer => Language.CharacterCategorizer;

		/// <summary>
		/// The project's stylesheet: the one its StyleSheet setting names (in its folder, or else the shipped one of that
		/// name) or the shipped usfm.sty, with the markers of its custom.sty over it when it has one.
		/// </summary>
		public Paratext.Data.ScrStylesheet DefaultStylesheet
		{
			get
			{
				string name = Settings.GetSetting("StyleSheet");
				string path = (string.IsNullOrEmpty(name) ? null : new[] { Path.Combine(Directory, name),
					Path.Combine(Paratext.Data.ScrStylesheet.DefaultStylesheetDirectory ?? "", name) }.FirstOrDefault(File.Exists)) ??
					Paratext.Data.ScrStylesheet.Default.Path;
				string customPath = Path.Combine(Directory, CustomStylesheetFileName);
				// With the shipped sheet and no custom.sty, every such project shares
				// ScrStylesheet.Default, and _stylesheet is left alone.
				if (path == Paratext.Data.ScrStylesheet.Default.Path && !File.Exists(customPath))
					return Paratext.Data.ScrStylesheet.Default;
				// The sheet is kept while its path stays the same, so a custom.sty added or
				// changed later is read only after Reload or a change of sheet.
				if (_stylesheet == null || _stylesheet.Path != path)
					_stylesheet = new Paratext.Data.ScrStylesheet(path, customPath);
				return _stylesheet;
			}
		}

		/// <summary>The stylesheet of a book (every book of a project has the project's stylesheet).</summary>
		public Paratext.Data.ScrStylesheet ScrStylesheet(int bookNum) => DefaultStylesheet;

		/// <summary>PTLite projects have no ruby glosses.</summary>
		public bool SupportsRubyGlossing => false;

		public RubyGlossing RubyGlossing { get; } = new RubyGlossing();

		public StudyBibleOperations StudyBibleOperations { get; } = new StudyBibleOperations();

		/// <summary>A resource is a zipped, read-only project.</summary>
		public bool IsResourceProject => FileManager is ZippedProjectFileManagerBase;

		/// <summary>The books whose files are in the project's folder.</summary>
		public BookSet BooksPresentSet => Settings.BooksPresentSet;

		/// <summary>Who may edit what in the project (its users file).</summary>
		public ProjectPermissionManager Permissions => _permissions ?? (_permissions = new ProjectPermissionManager(this));

		ProjectProgress.ProjectProgressInfo _progress;

		/// <summary>The project's plan and its progress (its ProjectProgress.xml).</summary>
		public ProjectProgress.ProjectProgressInfo Progress => _progress ?? (_progress = ProjectProgress.ProjectProgressInfo.Load(this));

		/// <summary>The last chapter of a book that users may be given to edit: the versification's last.</summary>
		public int GetLastChapterEditableByAnyUser(int bookNum) => Settings.Versification.GetLastChapter(bookNum);

		/// <summary>The project's text cut into verses.</summary>
		public ScrParser Parser => new ScrParser(this);

		/// <summary>The project whose settings (checking settings among them) this one uses: its own.</summary>
		public ScrText SettingsScrText => this;

		/// <summary>The text a book is read from, with what is joined to it (a study Bible's additions; PTLite projects have none).</summary>
		public ScrText GetJoinedText(int bookNum) => this;

		/// <summary>The names its references give its books.</summary>
		public BookNames BookNames => _bookNames ?? (_bookNames = new BookNames(this));

		/// <summary>Writes the project's settings.</summary>
		public void Save() => Settings.Save();

		/// <summary>The text in Unicode's composed form (or with <paramref name="composed"/> false, its decomposed form).</summary>
		public string Normalize(string text, bool composed) => text.Normalize(composed ? System.Text.NormalizationForm.FormC : System.Text.NormalizationForm.FormD);

		/// <summary>A book's USFM, or "" when the project doesn't have the book.</summary>
		public string GetText(int bookNum)
		{
			string fileName = Settings.BookFileName(bookNum);
			return FileManager.Exists(fileName) ? FileManager.ReadAllText(fileName) : "";
		}

		/// <summary>
		/// The USFM of the reference's book, or with singleChapter of its chapter (see SplitIntoChapters); "" when the project
		/// doesn't have it. The reference is read in the project's versification; no text is mapped (doMapIn changes nothing here).
		/// </summary>
		public virtual string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			string usfm = GetText(vref.BookNum);
			if (!singleChapter)
				return usfm;
			List<string> chapters = SplitIntoChapters(Name, vref.BookNum, usfm);
			// Chapter 0, or one past the book's last, gives "". SplitIntoChapters throws
			// ChapterizationException for a book whose chapters go out of order.
			return vref.ChapterNum >= 1 && vref.ChapterNum <= chapters.Count ? chapters[vref.ChapterNum - 1] : "";
		}

		/// <summary>
		/// The USFM of the reference's verse: from the \v marker whose verse (or bridge) holds it up to the next \v or \c; for
		/// verse 0 what comes before the chapter's first verse. "" when the chapter has no such verse. With exact, a bridge or
		/// segment is found only by its own number ("3-4", "5a").
		/// </summary>
		public string GetVerseText(VerseRef vref, bool exact = false)
		{
			// For verse 0 of chapter 1 this includes the book's start: the \id line and headings
			// come before the first \v.
			string chapter = GetText(vref, true, false);
			return FindVerse(chapter, vref, exact, out int start, out int length) ? chapter.Substring(start, length) : "";
		}

		/// <summary>Replaces the reference's verse, as GetVerseText gives it, keeping what separated it from the next verse.</summary>
		public void PutVerseText(VerseRef vref, string text, WriteLock writeLock)
		{
			string chapter = GetText(vref, true, false);
			if (!FindVerse(chapter, vref, false, out int start, out int length))
				throw new ArgumentException($"{Name} has no {vref}");
			string old = chapter.Substring(start, length);
			// separator is the old verse's trailing white space, such as the line break before the
			// next \v.
			string separator = old.Substring(old.TrimEnd().Length);
			// The separator is added only when the new text ends without white space and another
			// verse follows; the chapter's last verse gets the text as given. So "\v 3 new"
			// replacing "\v 3 old" and a line break keeps that line break.
			if (text.TrimEnd().Length == text.Length && start + length < chapter.Length)
				text += separator;
			PutText(vref.BookNum, vref.ChapterNum, chapter.Substring(0, start) + text + chapter.Substring(start + length), writeLock);
		}

		static bool FindVerse(string chapter, VerseRef vref, bool exact, out int start, out int length)
		{
			string[] verses = SplitIntoVerses(chapter);
			start = 0;
			// Split always gives at least one piece, so verses[0] is there even for "".
			length = verses[0].Length;
			if (vref.VerseNum == 0)
				return true;
			foreach (string verse in verses.Skip(1))
			{
				// The pieces joined give the chapter, so adding their lengths gives each piece's
				// start.
				start += length;
				length = verse.Length;
				Match number = _verseMarker.Match(verse);
				int first = int.Parse(number.Groups[2].Value);
				int last = number.Groups[3].Success ? int.Parse(number.Groups[3].Value) : first;
				// Without exact, verse 4 is found in "\v 3-4", and verse 5 in the first of "\v 5a"
				// and "\v 5b". With exact, only "3-4" and "5a" find them.
				if (exact ? number.Groups[1].Value == vref.Verse : vref.VerseNum >= first && vref.VerseNum <= last)
					return true;
			}
			return false;
		}

		/// <summary>
		/// A chapter's USFM cut before each \v marker: what comes before the first verse, then each verse with what follows it
		/// up to the next. The pieces joined give the chapter back.
		/// </summary>
		public static string[] SplitIntoVerses(string usfm) => _verseStart.Split(usfm);

		/// <summary>
		/// Writes a book's USFM (chapterNum 0) or one chapter's (the chapter's text as GetText gives it, its \c marker included),
		/// holding a write lock that covers the book.
		/// </summary>
		public void PutText(int bookNum, int chapterNum, string text, WriteLock writeLock)
		{
			// Checked before anything is read or written, so a missing or released lock, or one
			// for other books, changes nothing.
			if (writeLock == null || writeLock.IsReleased || !writeLock.Scope.Covers(this, bookNum))
				throw new ArgumentException($"Writing {Canon.BookNumberToId(bookNum)} of {Name} needs a write lock that covers it");
			string usfm = text;
			if (chapterNum > 0)
			{
				// This can throw ChapterizationException, before the file is written.
				List<string> chapters = SplitIntoChapters(Name, bookNum, GetText(bookNum));
				// Writing past the last chapter pads with empty chapters: chapter 5 of a
				// three-chapter book leaves chapter 4 "".
				while (chapters.Count < chapterNum)
					chapters.Add("");
				// Each later chapter starts with its \c, so a text not ending in white space gets
				// a line break to keep that \c on its own line.
				if (chapterNum < chapters.Count && text.Length > 0 && !char.IsWhiteSpace(text[text.Length - 1]))
					text += Environment.NewLine;
				chapters[chapterNum - 1] = text;
				usfm = string.Concat(chapters);
			}
			FileManager.WriteAllText(Settings.BookFileName(bookNum), usfm);
			// Cleared so that the books present are looked for again and a newly written book
			// counts.
			Settings.ClearBooksPresent();
		}

		/// <summary>The text of the reference's chapter in a book's USFM, after its \c marker; "" when the book doesn't have it.</summary>
		public static string GetChapterFromBookText(string scrTextName, VerseRef vref, string bookText)
		{
			List<string> chapters = SplitIntoChapters(scrTextName, vref.BookNum, bookText);
			string chapter = vref.ChapterNum >= 1 && vref.ChapterNum <= chapters.Count ? chapters[vref.ChapterNum - 1] : "";
			Match marker = _chapterMarker.Match(chapter);
			// Everything up to the end of the marker's number is dropped, so "\c 3", a line break
			// and "\v 1" leaves the line break and "\v 1". For chapter 1 this drops the book's
			// start too. A chapter with no \c, such as a skipped one, comes back as it is.
			return marker.Success ? chapter.Substring(marker.Index + marker.Length) : chapter;
		}

		/// <summary>
		/// A book's USFM cut at its \c markers: item N-1 is chapter N, from its \c marker up to the next one; chapter 1 also has
		/// what comes before the first \c (the \id line, headings); a chapter that the book skips is "". The items joined give
		/// the book back. Throws ChapterizationException when a chapter number doesn't go up.
		/// </summary>
		public static List<string> SplitIntoChapters(string scrTextName, int bookNum, string usfm)
		{
			// The first item takes what comes before the first \c; a book without any \c is a
			// single chapter.
			var chapters = new List<string> { "" };
			int lastChapter = 0;
			int start = 0;
			foreach (Match match in _chapterMarker.Matches(usfm))
			{
				// A number too large for an int, a repeat or a step back all throw: \c 2 after \c
				// 2 fails.
				if (!int.TryParse(match.Groups[1].Value, out int chapter) || chapter <= lastChapter)
				{
					throw new ChapterizationException(
						$"{scrTextName} {Canon.BookNumberToId(bookNum)}: chapter {match.Groups[1].Value} comes after chapter {lastChapter}");
				}
				chapters[chapters.Count - 1] += usfm.Substring(start, match.Index - start);
				// \c 1 then \c 3 leaves chapter 2 as ""; a book starting at \c 2 has only its
				// opening in chapter 1.
				while (chapters.Count < chapter)
					chapters.Add("");
				lastChapter = chapter;
				start = match.Index;
			}
			chapters[chapters.Count - 1] += usfm.Substring(start);
			return chapters;
		}

		/// <summary>A book's USFM read from elsewhere (an earlier revision) as GetText gives it: PTLite keeps no-break spaces as
		/// they are written, so it is unchanged.</summary>
		public string FixNBSP(string usfm) => usfm;

		/// <summary>Nothing tells a project's readers of changes: the page is told by EmitProjectChanged.</summary>
		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			// Handlers are dropped, so subscribing has no effect.
			add { }
			remove { }
		}

		public override string ToString() => Name;
	}

	/// <summary>A book's chapters are out of order, so it can't be cut into chapters.</summary>
	public class ChapterizationException : Exception
	{
		public ChapterizationException(string message)
			: base(message)
		{
		}
	}
}
