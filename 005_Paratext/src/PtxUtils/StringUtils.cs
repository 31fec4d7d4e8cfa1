using System;
using System.Text;

namespace PtxUtils
{
	/// <summary>Helpers for strings.</summary>
	public static class StringUtils
	{
		/// <summary>The text with &amp;, &lt; and &gt; (and with <paramref name="escapeQuotes"/> the quotes) written as HTML entities.</summary>
		public static string EscapeHtml(string text, bool escapeQuotes)
		{
			var sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case '&': sb.Append("&amp;"); break;
					case '<': sb.Append("&lt;"); break;
					case '>': sb.Append("&gt;"); break;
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
			int end = Math.Min(text.Length, start + length);
			if (start > 0 && start < text.Length && char.IsLowSurrogate(text[start]) && char.IsHighSurrogate(text[start - 1]))
				start--;
			if (end > 0 && end < text.Length && char.IsLowSurrogate(text[end]) && char.IsHighSurrogate(text[end - 1]))
				end++;
			length = end - start;
			return text.Substring(start, length);
		}

		/// <summary>Finds a selection again in a verse's changed text by its context (for annotations of notes, job J12).</summary>
		public static bool MatchAndReviseContexts(string text, string contextBefore, string selectedText, string contextAfter,
			int startPosition, bool[] selectableText, bool maintainWordBoundaries, ref string newContextBefore, ref string newSelectedText,
			ref string newContextAfter, ref int offset, out int length) => throw new NotImplementedException("J12");
	}
}
