using System;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Linguistics;
using Paratext.SourceLanguageTools;
using PtxUtils;
using Regex = System.Text.RegularExpressions.Regex;
using SIL.Scripture;


namespace Paratext.ParallelPassages
{
	/// <summary>
	/// A word in an .ltg file
	/// </summary>
	public sealed class GlossedSLTWord
	{
		public readonly string Gloss;
		public readonly string Info;
		public readonly string Lemma;
		/// <summary>
		/// GlossedSLT overwrites this with the number of parsed text words the entry covers.
		/// </summary>
		public int WordsMatched;

		/// <summary>
		/// A mock word to create a one to one correspondence with text words
		/// </summary>
		public string Text;

		/// <summary>
		/// Create a word representing an "extra" (negative Strong number) gloss or one with unknown gloss 
		/// </summary>
		public GlossedSLTWord(bool isExtraGloss)
		{
			Gloss = isExtraGloss ? "..." : "???";
		}

		public GlossedSLTWord(string ltgFileEntry)
		{
			// The first character is a digit that is one less than the word count. Example: "2..."
			// gives 3. An empty entry would throw here.
			WordsMatched = ltgFileEntry[0] - '0' + 1;
			// remove the WordsMatched digit.
			ltgFileEntry = ltgFileEntry.Substring(1);
			var parts = ltgFileEntry.Split('|');

			var lemma = parts[0];
			// Remove any OSIS markup xml tags from the word such as
			// <seg type="x-cantillation">יָשַׁ֫עְתָּ</seg>.
			lemma = Regex.Replace(lemma, @"<.*?>", "");

			lemma = lemma.Replace('+', ' '); // Replaces GNT Word separators with whitespace

			// With fewer than three fields, Info and Gloss are "INVALID" and Lemma stays null.
			if (parts.Length > 2)
			{
				Info = parts[1];
				// An empty gloss becomes null, which GlossedSLT skips when marking Ketiv/Qere.
				Gloss = parts[2].Length > 0 ? parts[2] : null;
				Lemma = lemma;
			}
			else
			{
				Info = "INVALID";
				Gloss = "INVALID";
			}
		}

		public override string ToString()
		{
			return "Lemma: " + Lemma + ", Text: " + Text + ", Gloss: " + Gloss;
		}
	}
}
