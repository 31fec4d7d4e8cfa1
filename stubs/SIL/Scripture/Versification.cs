// Stand-in for SIL.Scripture's Versification (part of SIL's libraries): the verse counts of a versification,
// read from a .vrs text file, with its verse mappings to the Original versification; and the table that
// finds, loads and keeps the versifications (the app puts its own subclass in Versification.Table.Implementation).
//
// The .vrs format: "#" starts a comment (so does "#!"); a book line is the book id followed by
// chapter:lastVerse pairs ("GEN 1:31 2:25 ..."); a mapping line "GEN 31:55 = GEN 32:1" (or with verse ranges of the
// same length on both sides, "PSA 51:1-19 = PSA 51:3-21") says which Original verse a verse of this versification is.
// Other lines (excluded verses "-GEN 1:1", many-to-one mappings "&...") are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SIL.Scripture
{
	public sealed class Versification
	{
		private static readonly Regex _mappingRef = new Regex(@"^([0-9A-Z]{3}) +(\d+):(\d+)(?:-(\d+))?$");

		private readonly Dictionary<int, int[]> _lastVerses = new Dictionary<int, int[]>();
		private readonly Dictionary<int, int> _toOriginal = new Dictionary<int, int>();
		private readonly Dictionary<int, int> _fromOriginal = new Dictionary<int, int>();

		private Versification(string name, ScrVersType type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; }

		public ScrVersType Type { get; }

		/// <summary>Last chapter of the book, or 0 if the versification doesn't have the book.</summary>
		public int GetLastChapter(int bookNum)
		{
			return _lastVerses.TryGetValue(bookNum, out int[] chapters) ? chapters.Length : 0;
		}

		/// <summary>Last verse of the chapter, or 0 if the versification doesn't have the chapter.</summary>
		public int GetLastVerse(int bookNum, int chapterNum)
		{
			if (!_lastVerses.TryGetValue(bookNum, out int[] chapters) || chapterNum < 1 || chapterNum > chapters.Length)
				return 0;
			return chapters[chapterNum - 1];
		}

		/// <summary>The Original versification's verse (BBBCCCVVV) that is the given verse of this versification.</summary>
		internal int ToOriginal(int bbbcccvvv)
		{
			return _toOriginal.TryGetValue(bbbcccvvv, out int original) ? original : bbbcccvvv;
		}

		/// <summary>This versification's verse (BBBCCCVVV) that is the given verse of the Original versification.</summary>
		internal int FromOriginal(int bbbcccvvv)
		{
			return _fromOriginal.TryGetValue(bbbcccvvv, out int mapped) ? mapped : bbbcccvvv;
		}

		public override string ToString() => Name;

		private void Parse(TextReader reader, string fileName)
		{
			string line;
			int lineNumber = 0;
			while ((line = reader.ReadLine()) != null)
			{
				lineNumber++;
				int comment = line.IndexOf('#');
				line = (comment >= 0 ? line.Substring(0, comment) : line).Trim();
				if (line.Length == 0)
					continue;
				bool parsed = line.Contains("=") ? ParseMapping(line) : ParseBook(line);
				if (!parsed)
					throw new InvalidDataException($"Invalid line {lineNumber} in versification file {fileName}: {line}");
			}
		}

		private bool ParseBook(string line)
		{
			if (line[0] == '-' || line[0] == '&' || line[0] == '*')
				return true; // excluded verses, segments and many-to-one mappings are not used here
			string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			int bookNum = Canon.BookIdToNumber(parts[0]);
			if (bookNum == 0)
				return false;
			var chapters = new List<int>();
			for (int i = 1; i < parts.Length; i++)
			{
				string[] chapterVerse = parts[i].Split(':');
				if (chapterVerse.Length != 2 || !int.TryParse(chapterVerse[0], out int chapter) ||
					!int.TryParse(chapterVerse[1], out int lastVerse) || chapter != chapters.Count + 1)
				{
					return false;
				}
				chapters.Add(lastVerse);
			}
			_lastVerses[bookNum] = chapters.ToArray();
			return true;
		}

		private bool ParseMapping(string line)
		{
			string[] sides = line.Split('=');
			if (sides.Length != 2)
				return false;
			Match from = _mappingRef.Match(sides[0].Trim());
			Match to = _mappingRef.Match(sides[1].Trim());
			if (!from.Success || !to.Success)
				return true; // a mapping form that isn't used here
			int fromStart = RefNumber(from, 3);
			int toStart = RefNumber(to, 3);
			int count = (from.Groups[4].Success ? int.Parse(from.Groups[4].Value) : int.Parse(from.Groups[3].Value)) -
				int.Parse(from.Groups[3].Value);
			int toCount = (to.Groups[4].Success ? int.Parse(to.Groups[4].Value) : int.Parse(to.Groups[3].Value)) -
				int.Parse(to.Groups[3].Value);
			if (count != toCount || fromStart == 0 || toStart == 0)
				return false;
			for (int i = 0; i <= count; i++)
			{
				_toOriginal[fromStart + i] = toStart + i;
				_fromOriginal[toStart + i] = fromStart + i;
			}
			return true;
		}

		private static int RefNumber(Match match, int verseGroup)
		{
			int bookNum = Canon.BookIdToNumber(match.Groups[1].Value);
			return bookNum == 0 ? 0 : VerseRef.GetBBBCCCVVV(bookNum, int.Parse(match.Groups[2].Value),
				int.Parse(match.Groups[verseGroup].Value));
		}

		private Versification CopyAs(string name)
		{
			var copy = new Versification(name, Type);
			foreach (var pair in _lastVerses)
				copy._lastVerses[pair.Key] = pair.Value;
			foreach (var pair in _toOriginal)
				copy._toOriginal[pair.Key] = pair.Value;
			foreach (var pair in _fromOriginal)
				copy._fromOriginal[pair.Key] = pair.Value;
			return copy;
		}

		/// <summary>
		/// Finds, loads and keeps the versifications by name. The standard ones are named after their ScrVersType
		/// ("English", "Original", ...) and come from files named eng.vrs, org.vrs, ...; which folder those files
		/// are in is for the implementation to say (override FindVersificationFile).
		/// </summary>
		public class Table
		{
			private static Table _implementation = new Table();

			private readonly Dictionary<string, Versification> _versifications =
				new Dictionary<string, Versification>(StringComparer.OrdinalIgnoreCase);

			public static Table Implementation
			{
				get { return _implementation; }
				set { _implementation = value ?? new Table(); }
			}

			/// <summary>File name (without folder) of the .vrs file of a standard versification.</summary>
			public static string StandardFileName(ScrVersType type)
			{
				switch (type)
				{
					case ScrVersType.Original: return "org.vrs";
					case ScrVersType.Septuagint: return "lxx.vrs";
					case ScrVersType.Vulgate: return "vul.vrs";
					case ScrVersType.English: return "eng.vrs";
					case ScrVersType.RussianProtestant: return "rsc.vrs";
					case ScrVersType.RussianOrthodox: return "rso.vrs";
					default: throw new ArgumentException("Not a standard versification: " + type);
				}
			}

			public Versification Get(ScrVersType type) => Get(type.ToString());

			/// <summary>The versification of this name, loading it from its file the first time.</summary>
			public Versification Get(string name)
			{
				lock (_versifications)
				{
					if (_versifications.TryGetValue(name, out Versification versification))
						return versification;
				}
				ScrVersType type = StandardType(name);
				string fileName = FindVersificationFile(type != ScrVersType.Unknown ? StandardFileName(type) : name + ".vrs");
				if (fileName == null)
					throw new ArgumentException("No versification file found for versification " + name);
				return Load(fileName, name);
			}

			/// <summary>True if the versification is loaded or its file can be found.</summary>
			public bool Exists(string name)
			{
				lock (_versifications)
				{
					if (_versifications.ContainsKey(name))
						return true;
				}
				ScrVersType type = StandardType(name);
				return FindVersificationFile(type != ScrVersType.Unknown ? StandardFileName(type) : name + ".vrs") != null;
			}

			/// <summary>Loads a versification from a .vrs file and keeps it under the given name.</summary>
			public Versification Load(string fileName, string name)
			{
				using (var reader = new StreamReader(fileName))
					return Load(reader, fileName, name);
			}

			/// <summary>Loads a versification from .vrs text and keeps it under the given name.</summary>
			public Versification Load(TextReader reader, string fileName, string name)
			{
				var versification = new Versification(name, StandardType(name));
				versification.Parse(reader, fileName);
				return Keep(versification);
			}

			/// <summary>
			/// Loads a project's custom versification: the base versification with the books and mappings of the
			/// custom .vrs file (usually custom.vrs beside the project) on top, kept under the given name.
			/// </summary>
			public Versification Load(string customFileName, Versification baseVersification, string name)
			{
				var versification = baseVersification.CopyAs(name);
				using (var reader = new StreamReader(customFileName))
					versification.Parse(reader, customFileName);
				return Keep(versification);
			}

			/// <summary>
			/// Full path of the .vrs file of this file name (e.g. "eng.vrs"), or null if there is none.
			/// The table itself knows no folder; an implementation for the app says where its files are.
			/// </summary>
			protected virtual string FindVersificationFile(string fileName)
			{
				return null;
			}

			private Versification Keep(Versification versification)
			{
				lock (_versifications)
					_versifications[versification.Name] = versification;
				return versification;
			}

			private static ScrVersType StandardType(string name)
			{
				return Enum.TryParse(name, out ScrVersType type) && Enum.IsDefined(typeof(ScrVersType), type) &&
					type.ToString() == name ? type : ScrVersType.Unknown;
			}
		}
	}
}
