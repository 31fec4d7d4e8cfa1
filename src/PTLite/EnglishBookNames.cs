/*
 * Converts between SIL.Scripture book numbers and English book names by way of the three-character
 * book ids. Name turns the number into an id with Canon and looks it up in the table. Number scans
 * the table's names and turns the matching id back into a number with Canon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace PTLite
{
	/// <summary>
	/// The English names of the books of the canon (the names the USFM book identifiers stand for).
	/// </summary>
	public static class EnglishBookNames
	{
		/// <summary>
		/// The table is keyed by upper-case id with the default comparer, so lookups in Name are
		/// case-sensitive and must match Canon's id spelling exactly. A book added with a
		/// differently spelled id gives null from Name. Number compares against the values only,
		/// trimming the input and ignoring case, and takes the first match in enumeration order, so
		/// a new name should not equal an existing one apart from case. Example: Number(" genesis
		/// ") trims to "genesis", matches "Genesis", takes key "GEN", and Canon.BookIdToNumber
		/// turns that into Genesis's book number. The table holds the deuterocanonical books, the
		/// extra books and peripheral ids such as FRT and GLO as well.
		/// </summary>
		static readonly Dictionary<string, string> _names = new Dictionary<string, string>
		{
			{ "GEN", "Genesis" }, { "EXO", "Exodus" }, { "LEV", "Leviticus" }, { "NUM", "Numbers" }, { "DEU", "Deuteronomy" },
			{ "JOS", "Joshua" }, { "JDG", "Judges" }, { "RUT", "Ruth" }, { "1SA", "1 Samuel" }, { "2SA", "2 Samuel" },
			{ "1KI", "1 Kings" }, { "2KI", "2 Kings" }, { "1CH", "1 Chronicles" }, { "2CH", "2 Chronicles" }, { "EZR", "Ezra" },
			{ "NEH", "Nehemiah" }, { "EST", "Esther" }, { "JOB", "Job" }, { "PSA", "Psalms" }, { "PRO", "Proverbs" },
			{ "ECC", "Ecclesiastes" }, { "SNG", "Song of Songs" }, { "ISA", "Isaiah" }, { "JER", "Jeremiah" },
			{ "LAM", "Lamentations" }, { "EZK", "Ezekiel" }, { "DAN", "Daniel" }, { "HOS", "Hosea" }, { "JOL", "Joel" },
			{ "AMO", "Amos" }, { "OBA", "Obadiah" }, { "JON", "Jonah" }, { "MIC", "Micah" }, { "NAM", "Nahum" },
			{ "HAB", "Habakkuk" }, { "ZEP", "Zephaniah" }, { "HAG", "Haggai" }, { "ZEC", "Zechariah" }, { "MAL", "Malachi" },
			{ "MAT", "Matthew" }, { "MRK", "Mark" }, { "LUK", "Luke" }, { "JHN", "John" }, { "ACT", "Acts" }, { "ROM", "Romans" },
			{ "1CO", "1 Corinthians" }, { "2CO", "2 Corinthians" }, { "GAL", "Galatians" }, { "EPH", "Ephesians" },
			{ "PHP", "Philippians" }, { "COL", "Colossians" }, { "1TH", "1 Thessalonians" }, { "2TH", "2 Thessalonians" },
			{ "1TI", "1 Timothy" }, { "2TI", "2 Timothy" }, { "TIT", "Titus" }, { "PHM", "Philemon" }, { "HEB", "Hebrews" },
			{ "JAS", "James" }, { "1PE", "1 Peter" }, { "2PE", "2 Peter" }, { "1JN", "1 John" }, { "2JN", "2 John" },
			{ "3JN", "3 John" }, { "JUD", "Jude" }, { "REV", "Revelation" },
			{ "TOB", "Tobit" }, { "JDT", "Judith" }, { "ESG", "Esther Greek" }, { "WIS", "Wisdom of Solomon" }, { "SIR", "Sirach" },
			{ "BAR", "Baruch" }, { "LJE", "Letter of Jeremiah" }, { "S3Y", "Song of the 3 Young Men" }, { "SUS", "Susanna" },
			{ "BEL", "Bel and the Dragon" }, { "1MA", "1 Maccabees" }, { "2MA", "2 Maccabees" }, { "3MA", "3 Maccabees" },
			{ "4MA", "4 Maccabees" }, { "1ES", "1 Esdras (Greek)" }, { "2ES", "2 Esdras (Latin)" }, { "MAN", "Prayer of Manasseh" },
			{ "PS2", "Psalm 151" }, { "ODA", "Odes" }, { "PSS", "Psalms of Solomon" }, { "JSA", "Joshua A" }, { "JDB", "Judges B" },
			{ "TBS", "Tobit S" }, { "SST", "Susanna Th" }, { "DNT", "Daniel Th" }, { "BLT", "Bel Th" },
			{ "XXA", "Extra A" }, { "XXB", "Extra B" }, { "XXC", "Extra C" }, { "XXD", "Extra D" }, { "XXE", "Extra E" },
			{ "XXF", "Extra F" }, { "XXG", "Extra G" }, { "FRT", "Front Matter" }, { "BAK", "Back Matter" }, { "OTH", "Other Matter" },
			{ "3ES", "3 Ezra" }, { "EZA", "Apocalypse of Ezra" }, { "5EZ", "5 Ezra" }, { "6EZ", "6 Ezra" }, { "INT", "Introduction" },
			{ "CNC", "Concordance" }, { "GLO", "Glossary" }, { "TDX", "Topical Index" }, { "NDX", "Names Index" },
			{ "DAG", "Daniel Greek" }, { "PS3", "Psalms 152-155" }, { "2BA", "2 Baruch (Apocalypse)" }, { "LBA", "Letter of Baruch" },
			{ "JUB", "Jubilees" }, { "ENO", "Enoch" }, { "1MQ", "1 Meqabyan" }, { "2MQ", "2 Meqabyan" }, { "3MQ", "3 Meqabyan" },
			{ "REP", "Reproof" }, { "4BA", "4 Baruch" }, { "LAO", "Laodiceans" },
		};

		/// <summary>The English name of a book number, or null for a number outside the canon.</summary>
		public static string Name(int bookNum) => _names.TryGetValue(Canon.BookNumberToId(bookNum), out string name) ? name : null;

		/// <summary>The book number of an English name (any case), or 0 for a name that isn't a book's.</summary>
		public static int Number(string name) =>
			Canon.BookIdToNumber(_names.FirstOrDefault(pair => string.Equals(pair.Value, name?.Trim(), StringComparison.OrdinalIgnoreCase)).Key);
	}
}
