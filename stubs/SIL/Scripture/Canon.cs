// Stand-in for SIL.Scripture's Canon (part of SIL's libraries): the book ids of the standard USFM canon and
// their numbers (GEN=1 .. REV=66, then the deuterocanon and extra books, then the non-scripture books).
using System;
using System.Collections.Generic;

namespace SIL.Scripture
{
	public static class Canon
	{
		private static readonly string[] _bookIds =
		{
			"GEN", "EXO", "LEV", "NUM", "DEU", "JOS", "JDG", "RUT", "1SA", "2SA", "1KI", "2KI", "1CH", "2CH",
			"EZR", "NEH", "EST", "JOB", "PSA", "PRO", "ECC", "SNG", "ISA", "JER", "LAM", "EZK", "DAN", "HOS",
			"JOL", "AMO", "OBA", "JON", "MIC", "NAM", "HAB", "ZEP", "HAG", "ZEC", "MAL",
			"MAT", "MRK", "LUK", "JHN", "ACT", "ROM", "1CO", "2CO", "GAL", "EPH", "PHP", "COL", "1TH", "2TH",
			"1TI", "2TI", "TIT", "PHM", "HEB", "JAS", "1PE", "2PE", "1JN", "2JN", "3JN", "JUD", "REV",
			"TOB", "JDT", "ESG", "WIS", "SIR", "BAR", "LJE", "S3Y", "SUS", "BEL", "1MA", "2MA", "3MA", "4MA",
			"1ES", "2ES", "MAN", "PS2", "ODA", "PSS", "JSA", "JDB", "TBS", "SST", "DNT", "BLT",
			"XXA", "XXB", "XXC", "XXD", "XXE", "XXF", "XXG", "FRT", "BAK", "OTH", "3ES", "EZA", "5EZ", "6EZ",
			"INT", "CNC", "GLO", "TDX", "NDX", "DAG", "PS3", "2BA", "LBA", "JUB", "ENO", "1MQ", "2MQ", "3MQ",
			"REP", "4BA", "LAO"
		};

		private static readonly Dictionary<string, int> _bookNumbers = CreateBookNumbers();

		private static Dictionary<string, int> CreateBookNumbers()
		{
			var numbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < _bookIds.Length; i++)
				numbers[_bookIds[i]] = i + 1;
			return numbers;
		}

		/// <summary>Number of the last book of the canon.</summary>
		public static int LastBook => _bookIds.Length;

		/// <summary>Book number (1-based) of a 3-letter book id, or 0 if the id is unknown.</summary>
		public static int BookIdToNumber(string id)
		{
			return id != null && _bookNumbers.TryGetValue(id.Trim(), out int number) ? number : 0;
		}

		/// <summary>3-letter book id of a book number, or "" if the number is outside the canon.</summary>
		public static string BookNumberToId(int number)
		{
			return number >= 1 && number <= _bookIds.Length ? _bookIds[number - 1] : "";
		}

		public static bool IsBookOT(int number) => number >= 1 && number <= 39;

		public static bool IsBookNT(int number) => number >= 40 && number <= 66;
	}
}
