using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paratext.Base.UsfmDiff;
using Paratext.Data;
using Paratext.Data.Repository;
using Paratext.Data.UsfmDiff;
using Paratext.Repository;
using PTLite.jsonInterops;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region history and differences between revisions
		/// <summary>Commits the project's changes with the message of a <see cref="CommitMessage"/>.</summary>
		public virtual void MarkPointInHistory(string projectName, string jsonCommitMessage) =>
			Commit(projectName, JsonConvert.DeserializeObject<CommitMessage>(jsonCommitMessage).commitMessage);

		/// <summary>Commits the project's changes (its repository is made at the first commit); false when nothing changed.</summary>
		public virtual bool Commit(string projectName, string message) => new VersionedText(ScrTextCollection.Get(projectName)).Commit(message);

		/// <summary>The number of commits of the project; -1 for no project.</summary>
		public virtual int GetNumberOfRevs(string projectName)
		{
			ScrText scrText = ScrTextCollection.Find(projectName);
			return scrText == null ? -1 : new VersionedText(scrText).Revisions.Count;
		}

		/// <summary>The entry <paramref name="distanceFromTip"/> entries from the newest, of those that pass the filters; null past the first.</summary>
		public virtual HistoryEntry GetHistoryEntry(string projectName, string[] bookFilter, string[] chapterFilter, int distanceFromTip) =>
			GetHistoryEntries(projectName, bookFilter, chapterFilter, distanceFromTip, 1).FirstOrDefault();

		/// <summary>
		/// The project's commits, newest first, from <paramref name="distanceFromTip"/> on (at most
		/// <paramref name="maxNumberOfEntries"/>, -1 for all). With a book filter (book ids) only those that changed one of its
		/// books; with a chapter filter too, only those that changed one of its chapters of those books.
		/// </summary>
		public virtual IEnumerable<HistoryEntry> GetHistoryEntries(string projectName, string[] bookFilter, string[] chapterFilter,
			int distanceFromTip = 0, int maxNumberOfEntries = -1)
		{
			var versionedText = new VersionedText(ScrTextCollection.Get(projectName));
			ScrText scrText = versionedText.ScrText;
			// Each book's file name maps to its number, ignoring case, so revision file names
			// match whatever their case.
			var books = Enumerable.Range(1, Canon.LastBook).ToDictionary(b => scrText.Settings.BookFileName(b), b => b, StringComparer.OrdinalIgnoreCase);
			var wantedBooks = bookFilter?.Where(b => b != null).Select(Canon.BookIdToNumber).ToList();
			// A chapter that doesn't parse becomes 0.
			var wantedChapters = chapterFilter?.Select(c => int.TryParse(c, out int n) ? n : 0).ToList();
			IEnumerable<HistoryEntry> entries = versionedText.Revisions.Select(revision =>
			{
				// Files that aren't book files don't count, and each book is counted once.
				var changedBooks = revision.Files.Where(books.ContainsKey).Select(f => books[f]).Distinct().ToList();
				// The chapter filter applies only together with a book filter. Without a book
				// filter every commit is listed, even one that changed no book.
				if (wantedBooks != null && wantedBooks.Count > 0)
				{
					changedBooks = changedBooks.Intersect(wantedBooks).ToList();
					if (changedBooks.Count == 0 || (wantedChapters != null && wantedChapters.Count > 0 &&
						!ChaptersChanged(versionedText, revision, changedBooks, wantedChapters)))
						return null;
				}
				return new HistoryEntry
				{
					date = revision.Date.ToString("yyyy-MM-dd HH:mm:ss"),
					users = revision.User,
					changeDescription = revision.Summary,
					books = changedBooks.Select(GetBook).ToArray(),
					rev = new Rev { rev = revision.Number, parents = revision.Parents },
				};
			}).Where(entry => entry != null).Skip(distanceFromTip);
			// ToList reads the history now, before returning.
			return (maxNumberOfEntries < 0 ? entries : entries.Take(maxNumberOfEntries)).ToList();
		}

		/// <summary>Whether the revision changed one of the chapters of one of the books (each book read once a side).</summary>
		static bool ChaptersChanged(VersionedText versionedText, HgRevision revision, List<int> books, List<int> chapters)
		{
			// A commit without parents is compared against an empty text. Any other commit is
			// compared only against its first parent.
			IGetText before = revision.Parents.Length == 0 ? new EmptyIGetText() : new VersionGetText(versionedText, revision.Parents[0].ToString());
			IGetText after = new VersionGetText(versionedText, revision.Number.ToString());
			return books.Any(book => chapters.Any(chapter =>
			{
				var verseRef = new VerseRef(book, chapter, 1, versionedText.ScrText.Settings.Versification);
				// Reading at verse 1 in single-chapter mode compares whole chapters.
				return after.GetText(verseRef, true, false) != before.GetText(verseRef, true, false);
			}));
		}

		/// <summary>A project's text at a revision: -1 is the working folder, a revision it doesn't have an empty text.</summary>
		static IGetText TextAtRevision(ScrText scrText, int rev)
		{
			// -1 is the working folder; a number out of range reads as an empty text.
			if (rev == -1)
				return scrText;
			var versionedText = new VersionedText(scrText);
			return rev >= 0 && rev < versionedText.Revisions.Count ? new VersionGetText(versionedText, rev.ToString()) : new EmptyIGetText();
		}

		/// <summary>A chapter's USFM (the book's without a chapter) at a revision; null for no project.</summary>
		public virtual string GetVersionedProjectUsfm(string project, string book, string chapter, int rev)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			if (scrText == null)
				return null;
			// Without a chapter the whole book is read, starting from chapter 1.
			bool singleChapter = !string.IsNullOrEmpty(chapter);
			var verseRef = new VerseRef(book, singleChapter ? chapter : "1", "1", scrText.Settings.Versification);
			return TextAtRevision(scrText, rev).GetText(verseRef, singleChapter, false);
		}

		/// <summary>
		/// The differences between two USFM texts of a chapter as USX (see DiffToXml): with <paramref name="addIsDominant"/> the
		/// new text's structure with what was removed marked in it, else the base text's with what was added.
		/// </summary>
		public virtual string ConvertUsfmDiffToUsx(string project, string book, string chapter, string usfmBase, string usfmNew, bool addIsDominant)
		{
			ScrStylesheet stylesheet = ScrTextCollection.Get(project).ScrStylesheet(Canon.BookIdToNumber(book));
			// Null texts tokenize as empty, so a new chapter shows as all added and a deleted one
			// as all removed.
			List<DiffToken> diff = DiffToken.Diff(UsfmToken.Tokenize(stylesheet, usfmBase ?? ""), UsfmToken.Tokenize(stylesheet, usfmNew ?? ""));
			return new DiffToXml(addIsDominant).ConvertToXmlDocument(diff).OuterXml;
		}

		/// <summary>
		/// The chapters of a book (a <see cref="UsxDiffRequest"/>'s project and book) that differ between its fromRev and
		/// toRev, as an array of { chapter, usx } with the USX of their differences.
		/// </summary>
		public virtual string GetChaptersDiff(string jsonUsxDiffRequest)
		{
			var request = JsonConvert.DeserializeObject<UsxDiffRequest>(jsonUsxDiffRequest);
			ScrText scrText = ScrTextCollection.Get(request.project);
			// A revision of -1 reads the working folder.
			IGetText from = TextAtRevision(scrText, request.fromRev), to = TextAtRevision(scrText, request.toRev);
			var verseRef = new VerseRef(request.book, "1", "1", scrText.Settings.Versification);
			List<string> Chapters(IGetText text)
			{
				try
				{
					// A text that can't be split yields no chapters, so every chapter on the other
					// side counts as changed.
					return ScrText.SplitIntoChapters(scrText.Name, verseRef.BookNum, text.GetText(verseRef, false, false));
				}
				catch (ChapterizationException)
				{
					return new List<string>();
				}
			}
			List<string> fromChapters = Chapters(from), toChapters = Chapters(to);
			var diffs = new JArray();
			// The loop runs to the longer side, and a chapter missing on one side compares as "".
			// Chapter numbers are 1-based positions in the split lists.
			for (int chapter = 1; chapter <= Math.Max(fromChapters.Count, toChapters.Count); chapter++)
			{
				string before = chapter <= fromChapters.Count ? fromChapters[chapter - 1] : "";
				string after = chapter <= toChapters.Count ? toChapters[chapter - 1] : "";
				if (before != after)
				{
					diffs.Add(new JObject
					{
						["chapter"] = chapter,
						["usx"] = ConvertUsfmDiffToUsx(request.project, request.book, chapter.ToString(), before, after, request.addIsDominant),
					});
				}
			}
			// Formatting.None writes compact JSON.
			return diffs.ToString(Formatting.None);
		}
		#endregion
	}
}
