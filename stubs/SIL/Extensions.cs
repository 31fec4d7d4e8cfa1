// Stand-in for SIL.Extensions (part of SIL's libraries): the collection extension methods PTLite calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SIL.Extensions
{
	public static class EnumerableExtensions
	{
		/// <summary>Adds each item to the collection (a dictionary throws ArgumentException on a key it already has).</summary>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items)
				collection.Add(item);
		}

		/// <summary>The numbers as ranges, e.g. 1,2,3,5,7,8 gives "1-3, 5, 7-8".</summary>
		public static string CreateRangeString(this IEnumerable<int> numbers, Func<int, string> toString)
		{
			var result = new StringBuilder();
			int[] sorted = numbers.Distinct().OrderBy(n => n).ToArray();
			for (int i = 0; i < sorted.Length; i++)
			{
				int start = i;
				while (i + 1 < sorted.Length && sorted[i + 1] == sorted[i] + 1)
					i++;
				if (result.Length > 0)
					result.Append(", ");
				result.Append(toString(sorted[start]));
				if (i > start)
					result.Append('-').Append(toString(sorted[i]));
			}
			return result.ToString();
		}
	}
}
