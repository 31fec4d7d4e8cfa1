using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SIL.Scripture;

namespace Paratext.Data.ProjectComments
{
	public enum NoteStatus
	{
		Todo,
		Resolved,
	}

	public enum NoteType
	{
		Normal,
		/// <summary>A note that Send/Receive made where two users' changes to a verse met.</summary>
		Conflict,
	}

	/// <summary>
	/// One comment of a note thread, as a Comment element of a notes file: Thread, User, Date (UTC, round-trip format), and when it
	/// changes them the thread's Status ("todo", "resolved"), Tags (tag ids) and AssignedUser; its Contents element holds its text
	/// (HTML). A thread's first comment also anchors it: VerseRef, SelectedText, StartPosition and ContextBefore/ContextAfter in
	/// the verse's USFM (see Annotator), the verse's USFM then (VerseText element), and ConflictType for a conflict note.
	/// </summary>
	public class Comment
	{
		public Comment(XElement element)
		{
			Element = element;
		}

		public XElement Element { get; }

		public string Attribute(string name) => (string)Element.Attribute(name);

		public string Thread => Attribute("Thread");

		public string User => Attribute("User") ?? "";

		/// <summary>
		/// Throws when Date is missing or not a date. RoundtripKind keeps the UTC kind, so dates
		/// compare correctly.
		/// </summary>
		public DateTime Date => DateTime.Parse(Attribute("Date"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

		public string Contents => (string)Element.Element("Contents") ?? "";
	}

	/// <summary>A note: the comments of one thread, oldest first.</summary>
	public class CommentThread
	{
		public CommentThread(ScrText scrText, IEnumerable<Comment> comments)
		{
			ScrText = scrText;
			// The sort is stable, so comments with the same date keep their file order.
			Comments = comments.OrderBy(c => c.Date).ToList();
		}

		/// <summary>The project whose notes files hold the thread.</summary>
		public ScrText ScrText { get; }

		public List<Comment> Comments { get; }

		/// <summary>
		/// The id and the anchor come from the first comment. A thread is built from a group, so it
		/// always has one.
		/// </summary>
		public string Id => Comments[0].Thread;

		/// <summary>The last value a comment of the thread gave an attribute, or null.</summary>
		private string Last(string name) => Comments.Select(c => c.Attribute(name)).LastOrDefault(value => value != null);

		public VerseRef VerseRef => new VerseRef(Comments[0].Attribute("VerseRef"), ScrText.Settings.Versification);

		/// <summary>The text the note is about, in its verse's USFM (at the verse's start when StartPosition is 0).</summary>
		public ScriptureSelection ScriptureSelection => new ScriptureSelection(VerseRef, Comments[0].Attribute("SelectedText"),
			int.TryParse(Comments[0].Attribute("StartPosition"), out int start) ? start : 0, Comments[0].Attribute("ContextBefore"),
			Comments[0].Attribute("ContextAfter"));

		/// <summary>The verse's USFM when the note was made.</summary>
		public string VerseText => (string)Comments[0].Element.Element("VerseText");

		public NoteStatus Status => Last("Status") == "resolved" ? NoteStatus.Resolved : NoteStatus.Todo;

		public NoteType Type => string.IsNullOrEmpty(Comments[0].Attribute("ConflictType")) ? NoteType.Normal : NoteType.Conflict;

		/// <summary>
		/// Tag ids are separated by spaces. A tag that isn't a number makes int.Parse throw.
		/// </summary>
		public IEnumerable<int> TagIds => (Last("Tags") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);

		public string AssignedUser => Last("AssignedUser") ?? "";

		/// <summary>True for a note about a word's spelling (it has the spelling tag).</summary>
		public bool IsSpellingNote => TagIds.Contains(CommentTags.SpellingTagId);

		/// <summary>The biblical term a note is about (its BiblicalTerm attribute), or null.</summary>
		public string BiblicalTermId => Comments[0].Attribute("BiblicalTerm");

		/// <summary>True for a note about a biblical term's rendering.</summary>
		public bool IsBTNote => BiblicalTermId != null;
	}

	/// <summary>
	/// A project's notes: the comments of every user, each user's in the notes file of their own (Notes_USER.xml, Notes.xml for
	/// the unregistered user), which also notes when the user last read each thread (Read elements: Thread, Date). The files are
	/// read again when they change.
	/// </summary>
	public class CommentManager
	{
		/// <summary>
		/// Keyed by project folder. A different ScrText for the same folder replaces the manager
		/// and its cached files.
		/// </summary>
		private static readonly Dictionary<string, CommentManager> _managers = new Dictionary<string, CommentManager>();
		private readonly ScrText _scrText;
		private readonly Dictionary<string, XElement> _files = new Dictionary<string, XElement>();
		private string _filesRead;

		private CommentManager(ScrText scrText)
		{
			_scrText = scrText;
		}

		/// <summary>The notes of a project, up to date with its notes files.</summary>
		public static CommentManager Get(ScrText scrText)
		{
			CommentManager manager;
			lock (_managers)
			{
				if (!_managers.TryGetValue(scrText.Directory, out manager) || manager._scrText != scrText)
					_managers[scrText.Directory] = manager = new CommentManager(scrText);
			}
			manager.ReadChangedFiles();
			return manager;
		}

		/// <summary>
		/// For example, user "abc" gives Notes_abc.xml, and an empty or null user gives Notes.xml.
		/// </summary>
		private static string FileName(string user) => string.IsNullOrEmpty(user) ? "Notes.xml" : "Notes_" + user + ".xml";

		private void ReadChangedFiles()
		{
			lock (this)
			{
				// A missing project folder means no notes.
				string[] paths = Directory.Exists(_scrText.Directory) ? Directory.GetFiles(_scrText.Directory, "Notes*.xml") : new string[0];
				// Each path with its write time. Adding, removing or rewriting any notes file
				// changes this string, and then every file is read again.
				string filesNow = string.Join("|", paths.OrderBy(p => p).Select(p => p + File.GetLastWriteTimeUtc(p).Ticks));
				if (filesNow == _filesRead)
					return;
				_files.Clear();
				foreach (string path in paths)
					_files[Path.GetFileName(path)] = XElement.Parse(File.ReadAllText(path));
				_filesRead = filesNow;
			}
		}

		/// <summary>Every thread of the project.</summary>
		public IEnumerable<CommentThread> Threads
		{
			get
			{
				// Comments are grouped by thread id across every user's file, then sorted by verse
				// and by the date of the first comment.
				lock (this)
					return _files.Values.SelectMany(file => file.Elements("Comment")).Select(e => new Comment(e)).GroupBy(c => c.Thread)
						.Select(thread => new CommentThread(_scrText, thread)).OrderBy(t => t.VerseRef).ThenBy(t => t.Comments[0].Date).ToList();
			}
		}

		/// <summary>The threads that match.</summary>
		public IEnumerable<CommentThread> FindThreads(Func<CommentThread, bool> match) => Threads.Where(match).ToList();

		/// <summary>The threads that match, deleted ones among them when <paramref name="includeDeleted"/> (PTLite's notes files
		/// hold no deleted comments, so none is left out).</summary>
		public IEnumerable<CommentThread> FindThreads(Func<CommentThread, bool> match, bool includeDeleted) => FindThreads(match);

		/// <summary>The thread with this id, or null.</summary>
		public CommentThread FindThread(string threadId) => Threads.FirstOrDefault(t => t.Id == threadId);

		/// <summary>Adds a comment (made now) to the notes file of its user, and writes it.</summary>
		public void AddComment(string user, XElement comment)
		{
			// User and Date are always set here, overriding any the caller gave.
			comment.SetAttributeValue("User", user);
			comment.SetAttributeValue("Date", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
			Change(user, file => file.Add(comment));
		}

		/// <summary>True when the user has read the thread since its last comment, or wrote that comment.</summary>
		public bool IsRead(CommentThread thread, string user)
		{
			lock (this)
			{
				XElement read = _files.TryGetValue(FileName(user), out XElement file)
					? file.Elements("Read").FirstOrDefault(r => (string)r.Attribute("Thread") == thread.Id) : null;
				// A user never has unread comments that they wrote themselves.
				return thread.Comments.Last().User == user ||
					read != null && DateTime.Parse((string)read.Attribute("Date"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) >= thread.Comments.Last().Date;
			}
		}

		/// <summary>Notes that the user has read the thread now.</summary>
		public void MarkRead(CommentThread thread, string user)
		{
			Change(user, file =>
			{
				// Keeps one Read element per thread.
				file.Elements("Read").Where(r => (string)r.Attribute("Thread") == thread.Id).Remove();
				file.Add(new XElement("Read", new XAttribute("Thread", thread.Id), new XAttribute("Date", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture))));
			});
		}

		private void Change(string user, Action<XElement> change)
		{
			lock (this)
			{
				// Reading changes first means a file written meanwhile by someone else is changed,
				// not overwritten with old content.
				ReadChangedFiles();
				string fileName = FileName(user);
				if (!_files.TryGetValue(fileName, out XElement file))
					_files[fileName] = file = new XElement("Notes");
				change(file);
				_scrText.FileManager.WriteAllText(fileName, file.ToString());
				// Forces the next read to reload every file, including the one just written.
				_filesRead = null;
			}
		}
	}
}
