using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Paratext.Data.UsfmDiff
{
	/// <summary>What a difference did to a token: nothing, added it or removed it.</summary>
	public enum DiffTokenOps
	{
		None,
		Add,
		Remove
	}

	/// <summary>A USFM token of the differences between two texts: kept, added or removed; a change has an id of its own.</summary>
	public class DiffToken : UsfmToken
	{
		/// <summary>
		/// Each match is a word with its trailing spaces, or leading spaces on their own. The
		/// matches cover the whole text, so the words join back into it.
		/// </summary>
		static readonly Regex _word = new Regex(@"\S+\s*|\s+");

		public DiffToken(UsfmToken token, DiffTokenOps op, string id)
			: base(token)
		{
			Op = op;
			Id = id;
		}

		public DiffTokenOps Op { get; }

		/// <summary>The change's id, null for a kept token.</summary>
		public string Id { get; }

		/// <summary>
		/// The tokens of two texts merged as their differences (the longest common sequence kept, the rest removed from the
		/// base or added from the new text, removals before additions); text is compared word by word.
		/// </summary>
		public static List<DiffToken> Diff(IEnumerable<UsfmToken> baseTokens, IEnumerable<UsfmToken> newTokens)
		{
			List<UsfmToken> a = Words(baseTokens), b = Words(newTokens);
			int prefix = 0;
			// The common prefix and suffix are kept as they are and left out of the table, which
			// spans only the middles.
			while (prefix < a.Count && prefix < b.Count && Same(a[prefix], b[prefix]))
				prefix++;
			int suffix = 0;
			// Bounded by count minus prefix so the suffix never overlaps the prefix: for two
			// identical texts of 2 words, prefix 2 and suffix 0.
			while (suffix < a.Count - prefix && suffix < b.Count - prefix && Same(a[a.Count - 1 - suffix], b[b.Count - 1 - suffix]))
				suffix++;
			int n = a.Count - prefix - suffix, m = b.Count - prefix - suffix;
			var common = new int[n + 1, m + 1];
			for (int i = n - 1; i >= 0; i--)
			{
				for (int j = m - 1; j >= 0; j--)
					common[i, j] = Same(a[prefix + i], b[prefix + j]) ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
			}

			var diff = a.Take(prefix).Select(t => new DiffToken(t, DiffTokenOps.None, null)).ToList();
			int x = 0, y = 0;
			while (x < n || y < m)
			{
				if (x < n && y < m && Same(a[prefix + x], b[prefix + y]))
				{
					diff.Add(new DiffToken(a[prefix + x], DiffTokenOps.None, null));
					x++;
					y++;
				}
				else if (x < n && (y == m || common[x + 1, y] >= common[x, y + 1]))
					diff.Add(new DiffToken(a[prefix + x++], DiffTokenOps.Remove, (diff.Count + 1).ToString()));
				else
					diff.Add(new DiffToken(b[prefix + y++], DiffTokenOps.Add, (diff.Count + 1).ToString()));
			}
			// Same means equal type and USFM, so the base's suffix tokens also stand for the new
			// text's.
			diff.AddRange(a.Skip(a.Count - suffix).Select(t => new DiffToken(t, DiffTokenOps.None, null)));
			return diff;
		}

		static bool Same(UsfmToken a, UsfmToken b) => a.Type == b.Type && a.ToUsfm() == b.ToUsfm();

		/// <summary>The tokens with each text token cut into its words (each with the spaces after it).</summary>
		static List<UsfmToken> Words(IEnumerable<UsfmToken> tokens) =>
			tokens.SelectMany(t => t.Type != UsfmTokenType.Text ? new[] { t }
				: _word.Matches(t.Text).Cast<Match>().Select(w => new UsfmToken(UsfmTokenType.Text, null, w.Value, null))).ToList();
	}
}
