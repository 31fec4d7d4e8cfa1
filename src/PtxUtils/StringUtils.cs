using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PtxUtils
{
	/// <summary>Helpers for strings.</summary>
	public static class StringUtils
	{
		/// <summary>The text with each character that can't stand in a CSS class name (other than a letter, digit, '-' or '_') made '_'.</summary>
		public static string ToSafeText(this string text) =>
			new string((text ?? "").Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_').ToArray());

		public const string Cr = "\r";

		public const string Lf = "\n";

		/// <summary>The text with &amp;, &lt; and &gt; (and with <paramref name="escapeQuotes"/> the quotes) written as HTML entities.</summary>
		public static string EscapeHtml(string text, bool escapeQuotes)
		{
			// Null text throws. The capacity is only a starting size; entities make the result
			// longer.
			var sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case '&': sb.Append("&amp;"); break;
					case '<': sb.Append("&lt;"); break;
					case '>': sb.Append("&gt;"); break;
					// Quotes are only escaped on request; the apostrophe uses the numeric entity.
					case '"' when escapeQuotes: sb.Append("&quot;"); break;
					case '\'' when escapeQuotes: sb.Append("&#39;"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The substring from <paramref name="start"/> of <paramref name="length"/> characters, both moved so that no
		/// surrogate pair is cut: a start inside a pair moves back to it, an end inside a pair moves past it.
		/// </summary>
		public static string SubstringWithSurrogates(this string text, ref int start, ref int length)
		{
			// The end is clamped to the text. For "a😀b" (a, high, low, b) with start 2 and length
			// 1: start becomes 1, end stays 3, length becomes 2, giving "😀".
			int end = Math.Min(text.Length, start + length);
			if (start > 0 && start < text.Length && char.IsLowSurrogate(text[start]) && char.IsHighSurrogate(text[start - 1]))
				start--;
			if (end > 0 && end < text.Length && char.IsLowSurrogate(text[end]) && char.IsHighSurrogate(text[end - 1]))
				end++;
			// The caller gets the adjusted length, and start through ref.
			length = end - start;
			return text.Substring(start, length);
		}

		/// <summary>
		/// Finds a selection again in a verse's (changed) text: of the places where <paramref name="selectedText"/> stands, starting
		/// and ending on selectable characters (and on word boundaries with <paramref name="maintainWordBoundaries"/>), the one whose
		/// text before and after shares most with the contexts, the nearest to <paramref name="startPosition"/> among equals.
		/// <paramref name="offset"/> is where it starts (0 when it is nowhere) and <paramref name="length"/> where it ends; the new
		/// contexts are the text around it, as long as the old ones. True when it moved or its contexts changed.
		/// </summary>
		public static bool MatchAndReviseContexts(string text, string contextBefore, string selectedText, string contextAfter,
			int startPosition, bool[] selectableText, bool maintainWordBoundaries, ref string newContextBefore, ref string newSelectedText,
			ref string newContextAfter, ref int offset, out int length)
		{
			// -1 means no acceptable place has been found so far.
			int best = -1;
			int bestScore = -1;
			// Ordinal search; moving on by one character also finds overlapping occurrences.
			for (int start = text.IndexOf(selectedText, StringComparison.Ordinal); start >= 0;
				start = start < text.Length ? text.IndexOf(selectedText, start + 1, StringComparison.Ordinal) : -1)
			{
				int end = start + selectedText.Length;
				// selectableText is read at end, which may be text.Length, so it needs one entry
				// more than the text.
				if (!selectableText[start] || !selectableText[end] || maintainWordBoundaries &&
					(start > 0 && char.IsLetterOrDigit(text[start - 1]) || end < text.Length && char.IsLetterOrDigit(text[end])))
					continue;
				// The score is the number of characters that match going back from start plus
				// those going forward from end. For example, context "in the " against "of the
				// word" scores 5 (" the ").
				int score = 0;
				while (score < contextBefore.Length && score < start && contextBefore[contextBefore.Length - 1 - score] == text[start - 1 - score])
					score++;
				for (int i = 0; i < contextAfter.Length && end + i < text.Length && contextAfter[i] == text[end + i]; i++)
					score++;
				// The first candidate always wins, since bestScore starts at -1. Later equal
				// scores win only when nearer to startPosition.
				if (score > bestScore || score == bestScore && Math.Abs(start - startPosition) < Math.Abs(best - startPosition))
				{
					best = start;
					bestScore = score;
				}
			}
			// When there is no match, the ref contexts are left as they were.
			if (best < 0)
			{
				offset = length = 0;
				return false;
			}
			// The new contexts are shorter than the old ones near either end of the text.
			string before = text.Substring(Math.Max(0, best - contextBefore.Length), Math.Min(best, contextBefore.Length));
			string after = text.Substring(best + selectedText.Length, Math.Min(contextAfter.Length, text.Length - best - selectedText.Length));
			// revised compares against the old contexts, before they are overwritten below.
			bool revised = best != startPosition || before != contextBefore || after != contextAfter;
			offset = best;
			length = best + selectedText.Length;
			newContextBefore = before;
			newSelectedText = selectedText;
			newContextAfter = after;
			return revised;
		}

		/// <summary>The text without its diacritics (the combining marks of its decomposed form).</summary>
		public static string RemoveDiacritics(this string text) => new string(text.Normalize(NormalizationForm.FormD)
			.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);

		/// <summary>The text followed by its characters' code points ("“ (U+201C)").</summary>
		public static string ToHexString(string text) => $"{text} ({string.Join(" ", text.Select(c => $"U+{(int)c:X4}"))})";

		/// <summary>The substring as much of it as the text has ("" past its end).</summary>
		public static string SubstringSafe(this string text, int start, int length)
		{
			// Start and length are clamped to the text. For example, "abc" from 2 for 5 gives "c",
			// and from 5 gives "".
			start = Math.Max(0, Math.Min(start, text.Length));
			return text.Substring(start, Math.Max(0, Math.Min(length, text.Length - start)));
		}

		/// <summary>The MD5 hash of the text's UTF-8 bytes, in hexadecimal.</summary>
		public static string FindHashHex(string text) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));

		/// <summary>
		/// Null or empty text gives false.
		/// </summary>
		public static bool StartsWith(string text, char c) => !string.IsNullOrEmpty(text) && text[0] == c;
	}
}
