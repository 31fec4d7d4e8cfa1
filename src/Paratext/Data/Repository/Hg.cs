using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SharedNonPortable;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// Mercurial: where the hg program and the merge script are, how to make a runner for a repository, and the hg commands
	/// the project's repositories are kept with (a project's repository is its folder).
	/// </summary>
	public class Hg
	{
		/// <summary>
		/// hg's log template separates fields with this character and records with the next one;
		/// file names within a record use '\x1d'.
		/// </summary>
		const char FieldSeparator = '\x1f';
		const char RecordSeparator = '\x1e';

		public static Hg Default { get; set; }

		/// <summary>Makes a runner from (hg install path, repository folder, merge path); when null, a BaseHgExeRunner.</summary>
		public static Func<string, string, string, BaseHgExeRunner> DefaultRunnerCreationFunc { get; set; }

		public Hg(string hgPath, string mergeScriptPath, string mergePath)
		{
			HgPath = hgPath;
			MergeScriptPath = mergeScriptPath;
			MergePath = mergePath;
		}

		public string HgPath { get; }

		public string MergeScriptPath { get; }

		public string MergePath { get; }

		/// <summary>An initialized runner of hg in the folder <paramref name="repository"/>.</summary>
		public BaseHgExeRunner CreateRunner(string repository)
		{
			BaseHgExeRunner runner = DefaultRunnerCreationFunc != null
				? DefaultRunnerCreationFunc(HgPath, repository, MergePath)
				: new BaseHgExeRunner(HgPath, repository, MergePath, false);
			// The runner is initialized before any caller gets it.
			runner.Initialize();
			return runner;
		}

		/// <summary>Runs hg in <paramref name="repository"/> and returns what it printed; an exit code other than 0 and
		/// <paramref name="allowedExitCodes"/> throws an HgException with what hg said.</summary>
		public string Run(string repository, string args, params int[] allowedExitCodes) =>
			Execute(repository, args, allowedExitCodes).StandardOutput;

		BaseHgExeRunner Execute(string repository, string args, params int[] allowedExitCodes)
		{
			BaseHgExeRunner runner = CreateRunner(repository);
			runner.RunHg(args);
			// Exit code 0 is always accepted; any other code is accepted only when it is listed.
			if (runner.ExitCode != 0 && !allowedExitCodes.Contains(runner.ExitCode))
				throw new HgException(runner.StandardError);
			return runner;
		}

		/// <summary>A command-line argument in quotes.</summary>
		public static string Quote(string arg) => "\"" + arg.Replace("\"", "\\\"") + "\"";

		/// <summary>True when the folder is a Mercurial repository.</summary>
		public static bool IsRepository(string folder) => Directory.Exists(Path.Combine(folder, ".hg"));

		/// <summary>Makes the folder (if needed) a repository.</summary>
		public void Init(string repository)
		{
			Directory.CreateDirectory(repository);
			if (!IsRepository(repository))
				Run(repository, "init");
		}

		/// <summary>Commits every change of the working folder (files added and removed too) as <paramref name="user"/>,
		/// making the folder a repository first if it isn't one; false when nothing changed.</summary>
		public bool Commit(string repository, string user, string message)
		{
			Init(repository);
			// The message is passed through a file (-l), so multi-line text and quotes need no
			// command-line quoting.
			string messageFile = Path.GetTempFileName();
			try
			{
				// A blank message becomes "-", so the commit always has text.
				File.WriteAllText(messageFile, string.IsNullOrWhiteSpace(message) ? "-" : message);
				// hg commit exits with 1 when nothing changed; that code is allowed and turned
				// into false.
				return Execute(repository, $"commit -A -u {Quote(user)} -l {Quote(messageFile)}", 1).ExitCode == 0;
			}
			finally
			{
				// The temporary file is removed even when the commit throws.
				File.Delete(messageFile);
			}
		}

		/// <summary>The id of the tip changeset ("" when there is none).</summary>
		public string TipId(string repository) =>
			IsRepository(repository) ? Regex.Replace(Run(repository, "log -r tip --template {node}").Trim(), "^0+$", "") : "";

		/// <summary>True when the working folder has changes not committed.</summary>
		public bool HasUncommittedChanges(string repository) => !IsRepository(repository) || Run(repository, "status").Length > 0;

		/// <summary>The repository's revisions (those <paramref name="revisions"/> names, all when null), newest first.</summary>
		public List<HgRevision> GetRevisions(string repository, string revisions = null)
		{
			if (!IsRepository(repository))
				return new List<HgRevision>();
			// A missing parent is given as -1 and dropped below; hgdate gives "seconds offset",
			// and only the seconds are used.
			string template = "{rev}\x1f{p1rev} {p2rev}\x1f{date|hgdate}\x1f{author}\x1f{files % '{file}\x1d'}\x1f{desc}\x1f{node}\x1e";
			string log = Run(repository, "log " + (revisions == null ? "" : "-r " + revisions + " ") + $"--template {Quote(template)}");
			// RemoveEmptyEntries drops the empty piece after the last record separator.
			return log.Split(new[] { RecordSeparator }, StringSplitOptions.RemoveEmptyEntries).Select(record =>
			{
				string[] fields = record.Split(FieldSeparator);
				string[] date = fields[2].Split(' ');
				return new HgRevision
				{
					Number = int.Parse(fields[0], CultureInfo.InvariantCulture),
					Parents = fields[1].Split(' ').Select(int.Parse).Where(p => p >= 0).ToArray(),
					Date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(date[0], CultureInfo.InvariantCulture)).LocalDateTime,
					User = fields[3],
					Files = fields[4].Split(new[] { '\x1d' }, StringSplitOptions.RemoveEmptyEntries),
					Summary = fields[5],
					Id = fields[6],
				};
			}).ToList();
		}

		/// <summary>The revisions the working folder's files stand on (none before the first commit).</summary>
		public List<HgRevision> GetParents(string repository) => GetRevisions(repository, ".").Where(r => r.Number >= 0).ToList();

		/// <summary>How a file of the working folder differs from its parent revision (Changed: modified).</summary>
		public enum FileStatus
		{
			/// <summary>
			/// Changed shares 0 with Modified. The order of the values must stay that of "MAR!?",
			/// since statuses are cast from an index into that string.
			/// </summary>
			Modified = 0, Changed = 0, Added = 1, Removed = 2, Missing = 3, Unknown = 4
		}

		/// <summary>The files of the working folder that differ from its parent revision (hg status's codes M, A, R, ! and ?, in
		/// the order of FileStatus), by their names in the folder; every file, unknown, in a folder that isn't a repository yet.</summary>
		public Dictionary<string, FileStatus> GetStatuses(string repository)
		{
			if (!IsRepository(repository))
				return Directory.GetFiles(repository).ToDictionary(Path.GetFileName, file => FileStatus.Unknown);
			// Example: "? notes.xml" gives ("notes.xml", Unknown). The '\r' of Windows line ends
			// is trimmed.
			return Run(repository, "status").Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(line => line.Length > 2 && "MAR!?".Contains(line[0]))
				.ToDictionary(line => line.Substring(2).TrimEnd('\r'), line => (FileStatus)"MAR!?".IndexOf(line[0]));
		}

		/// <summary>A text file as it was at a revision (its bytes read as UTF-8).</summary>
		public string GetTextFileRevision(string repository, string rev, string fileName) =>
			Cat(repository, rev, fileName, $"cat -r {rev} {Quote(fileName)}").StandardOutput;

		/// <summary>A file's bytes as they were at a revision.</summary>
		public byte[] GetFileRevision(string repository, string rev, string fileName)
		{
			string outputFile = Path.GetTempFileName();
			try
			{
				// With -o, hg writes the bytes to a file, so binary content is not read back as
				// text output.
				Cat(repository, rev, fileName, $"cat -r {rev} -o {Quote(outputFile)} {Quote(fileName)}");
				return File.ReadAllBytes(outputFile);
			}
			finally
			{
				File.Delete(outputFile);
			}
		}

		/// <summary>Runs hg cat; its exit code 1 says the file is not in the revision.</summary>
		BaseHgExeRunner Cat(string repository, string rev, string fileName, string args)
		{
			BaseHgExeRunner runner = Execute(repository, args, 1);
			// Exit code 1 is allowed by Execute only so that it can become this exception.
			if (runner.ExitCode == 1)
				throw new HgFileNotFoundException(fileName, rev);
			return runner;
		}

		/// <summary>The files of the repository at a revision.</summary>
		public IEnumerable<string> GetFilesAvailableAtRevision(string repository, string rev) =>
			Run(repository, $"files -r {rev}", 1).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Replace('\\', '/'));

		/// <summary>Brings the changesets of <paramref name="source"/> (a folder or URL) into the repository.</summary>
		public void Pull(string repository, string source) => Run(repository, "pull " + Quote(source));

		/// <summary>Sends the repository's changesets to <paramref name="destination"/> (nothing to send is no error).</summary>
		public void Push(string repository, string destination) => Run(repository, "push " + Quote(destination), 1);

		/// <summary>Brings the working folder to the tip.</summary>
		public void Update(string repository) => Run(repository, "update");

		/// <summary>Copies the repository at <paramref name="source"/> (a folder or URL) to the folder <paramref name="destination"/>.</summary>
		public void Clone(string source, string destination) =>
			Run(Path.GetDirectoryName(destination), $"clone {Quote(source)} {Quote(destination)}");

		/// <summary>
		/// Merges the other head into the working folder's, as <paramref name="user"/>. A file changed on both sides is merged
		/// verse by verse (see MergeVerses) when it can be; else lines changed on one side only take that change, and where both
		/// sides changed the same lines the working folder's side is kept. False when there was no other head.
		/// </summary>
		public bool Merge(string repository, string user)
		{
			// With fewer than two heads there is nothing to merge; the working folder is only
			// brought to the tip.
			if (Run(repository, "heads --template {rev}\\n").Split('\n').Count(h => h.Length > 0) < 2)
			{
				Update(repository);
				return false;
			}
			// internal:fail leaves every file changed on both sides unresolved; hg then exits with
			// 1, which is allowed.
			Run(repository, "merge --tool internal:fail", 1);
			// Lines starting "U " name the unresolved files.
			foreach (string file in Run(repository, "resolve --list").Split('\n').Where(l => l.StartsWith("U ")).Select(l => l.Substring(2).Trim()))
			{
				// The base is the common ancestor of the working folder's parent (p1) and the
				// other head (p2).
				string merged = MergeVerses(GetTextFileRevision(repository, "ancestor(p1(),p2())", file),
					GetTextFileRevision(repository, "p1()", file), GetTextFileRevision(repository, "p2()", file));
				if (merged != null)
				{
					File.WriteAllText(Path.Combine(repository, file), merged);
					Run(repository, "resolve --mark " + Quote(file));
				}
				else
					Run(repository, "resolve --tool internal:merge-local " + Quote(file));
			}
			// The merge is always committed, whichever way each file was resolved.
			Commit(repository, user, "Merge");
			return true;
		}

		/// <summary>
		/// A zero-width lookahead, so each \c or \v marker stays at the start of its own piece.
		/// </summary>
		static readonly Regex _verseOrChapter = new Regex(@"(?=\\[cv]\s+\S)");

		/// <summary>
		/// A three-way merge of USFM verse by verse (the text before the first \c or \v, each \c and each \v with what follows
		/// it): a verse changed on one side takes that change, a verse changed on both the local side. Null when the sides don't
		/// have the same verses in the same order (or the text has none).
		/// </summary>
		static string MergeVerses(string baseText, string local, string other)
		{
			List<(string key, string text)> Verses(string text)
			{
				// The last chapter marker is carried forward, so "\v 1" in different chapters gets
				// different keys. Example: "\c 2" then "\v 1" gives the key "\c 2 \v 1"; text
				// before any marker gets " ".
				string chapter = "";
				return _verseOrChapter.Split(text).Select(piece =>
				{
					string marker = Regex.Match(piece, @"^\\[cv]\s+\S+").Value;
					if (marker.StartsWith("\\c"))
						chapter = marker;
					return (chapter + " " + marker, piece);
				}).ToList();
			}
			List<(string key, string text)> b = Verses(baseText), l = Verses(local), o = Verses(other);
			// With fewer than two pieces there is no marker. A duplicated key also gives null, so
			// that each index stands for exactly one verse on all three sides.
			if (b.Count < 2 || !b.Select(v => v.key).SequenceEqual(l.Select(v => v.key)) || !b.Select(v => v.key).SequenceEqual(o.Select(v => v.key)) ||
				b.Select(v => v.key).Distinct().Count() != b.Count)
				return null;
			// A verse the local side left unchanged takes the other side's text; otherwise the
			// local text wins, even when the other side changed it too.
			return string.Concat(b.Select((verse, i) => l[i].text == verse.text ? o[i].text : l[i].text));
		}

		/// <summary>Serves the repository over HTTP on 127.0.0.1 (any free port; pushes allowed) in the background, its process
		/// id in <paramref name="pidFile"/>; returns its URL.</summary>
		public string Serve(string repository, string pidFile)
		{
			// -p 0 lets any free port be taken, and -d runs the server in the background; the port
			// is read from the "bound to host:port" text in the output.
			string output = Run(repository, $"serve -d -a 127.0.0.1 -p 0 --pid-file {Quote(pidFile)} --config web.push_ssl=False --config web.allow-push=*");
			Match port = Regex.Match(output, @"bound to [^:]+:(\d+)");
			if (!port.Success)
				throw new HgException(output);
			return $"http://127.0.0.1:{port.Groups[1].Value}/";
		}
	}

	/// <summary>One changeset of a repository.</summary>
	public class HgRevision
	{
		/// <summary>The local revision number (0 for the first).</summary>
		public int Number { get; set; }

		public int[] Parents { get; set; }

		public DateTime Date { get; set; }

		public string User { get; set; }

		/// <summary>The commit message.</summary>
		public string Summary { get; set; }

		/// <summary>The files the changeset changed.</summary>
		public string[] Files { get; set; }

		/// <summary>The changeset's id (its node).</summary>
		public string Id { get; set; }

		/// <summary>
		/// Date is converted using its own Kind; GetRevisions sets it as local time.
		/// </summary>
		public DateTimeOffset CommitTimeStamp => Date;
	}

	/// <summary>A repository's revisions, found by their id.</summary>
	public class HgRevisionCollection
	{
		readonly Dictionary<string, HgRevision> _revisions;

		public HgRevisionCollection(IEnumerable<HgRevision> revisions)
		{
			// Two revisions with the same id make ToDictionary throw.
			_revisions = revisions.ToDictionary(r => r.Id);
		}

		/// <summary>The revision with the id, or null.</summary>
		public HgRevision this[string id] => id != null && _revisions.TryGetValue(id, out HgRevision revision) ? revision : null;
	}

	/// <summary>hg failed; the message is what it said (its "abort:" line when it has one).</summary>
	public class HgException : Exception
	{
		public HgException(string message)
			: base(message.Split('\n').FirstOrDefault(line => line.StartsWith("abort:"))?.Trim() ?? message.Trim())
		{
		}
	}

	/// <summary>A file is not in the repository at a revision.</summary>
	public class HgFileNotFoundException : Exception
	{
		public HgFileNotFoundException(string fileName, string rev)
			: base($"{fileName} is not in revision {rev}")
		{
		}
	}
}
