using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.ProjectSettingsAccess;
using PtxUtils;
using Msg = Paratext.Checks.QuoteMessages.Msg;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks a book's quotation marks (the QuotationMarks setting: the opening and closing mark of each level in turn, separated by
	/// spaces; "“ ” ‘ ’" by default; a quote deeper than the levels takes their marks again). A quote opens with its level's opening
	/// mark and closes with its closing mark. A quote still open at a paragraph's end goes on when the next paragraph starts with its
	/// opening mark again (a continuer), else it was not closed; a heading and the book's end close every quote. A closing mark inside
	/// a word that the language counts as word-medial punctuation is an apostrophe. Notes are not checked.
	/// </summary>
	public class QuotationCheck : ScriptureCheckBase
	{
		List<string[]> levels;
		CharacterCategorizer categorizer;

		public override Enum<CheckType> Type => CheckType.Quotation;

		public override CheckDataFormat NeededFormat => CheckDataFormat.TextTokens;

		public override string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str("Quotations");

		/// <summary>
		/// The check can run only when the setting gives at least one pair of marks.
		/// </summary>
		public override bool SetupComplete => levels.Count > 0;

		/// <summary>The project's quotation marks: for each level its opening and closing mark.</summary>
		public static List<string[]> QuotationMarks(ChecksDataSource source)
		{
			string[] marks = (source.GetParameterValue(Setting.QuotationMarks) ?? "“ ” ‘ ’").Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// A trailing odd mark is ignored: "“ ” ‘ ’" gives [“ ”] and [‘ ’], and "“ ” ‘" gives
			// only [“ ”].
			return Enumerable.Range(0, marks.Length / 2).Select(i => new[] { marks[2 * i], marks[2 * i + 1] }).ToList();
		}

		public override void Initialize(ChecksDataSource source)
		{
			levels = QuotationMarks(source);
			categorizer = source.CharacterCategorizer;
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			if (levels.Count == 0)
				return;
			// Each quote's Level equals its index in this list, because a quote is only ever
			// removed together with every quote after it.
			var open = new List<QuotationMarkToken>();
			void Report(ITextToken token, int offset, int length, Msg msg, params object[] details)
			{
				InventoryMessage message = QuoteMessages.Text(msg, details);
				Record(recordError, token, offset, length, message.Message, message.MessageId);
			}
			void NotClosed(int from)
			{
				foreach (QuotationMarkToken quote in open.Skip(from))
					Report(quote.Tts.Token, quote.Tts.Offset, quote.Tts.Length, Msg.NoCloser);
				open.RemoveRange(from, open.Count - from);
			}
			// Depths beyond the levels cycle: with two levels, depth 2 uses level 0's marks again.
			string[] Level(int depth) => levels[depth % levels.Count];

			foreach (ITextToken token in source.TextTokens.Where(t => t.NoteMarker == null && t.TextType != TextType.Other && t.Text != null))
			{
				string text = token.Text;
				bool At(int i, string mark) => string.CompareOrdinal(text, i, mark, 0, mark.Length) == 0;
				// Only a single-character mark can be an apostrophe.
				bool IsApostrophe(int i, string mark) => mark.Length == 1 && categorizer.IsWordMedialPunctuation(mark[0]) && IsInsideWord(categorizer, text, i, 1);
				void Open(int i, int length) => open.Add(new QuotationMarkToken(new TextTokenSubstring(token, i, length), open.Count));

				int start = 0;
				if (token.IsParagraphStart && open.Count > 0)
				{
					int continued = 0;
					// Continuers are the openers of depth 0, 1 and on, in order, at the start of a
					// verse text paragraph. Quotes deeper than the last continuer stay open, but a
					// paragraph with no continuer, such as a heading, reports every open quote.
					while (token.TextType == TextType.VerseText && continued < open.Count && At(start, Level(continued)[0]))
						start += Level(continued++)[0].Length;
					if (continued == 0)
						NotClosed(0);
				}
				for (int i = start; i < text.Length; i++)
				{
					string opener = Level(open.Count)[0];
					// Closing is tested before opening, so a mark that is both a closer and the
					// next opener closes an open quote at its level.
					int outer = open.FindLastIndex(q => At(i, Level(q.Level)[1]));
					int level = levels.FindIndex(l => At(i, l[0]));
					string otherCloser = levels.Select(l => l[1]).FirstOrDefault(c => At(i, c));
					if (outer >= 0)
					{
						// The closing mark of the innermost quote, or of one further out: the quotes inside it were not closed.
						string mark = Level(open[outer].Level)[1];
						if (IsApostrophe(i, mark))
							continue;
						NotClosed(outer + 1);
						open.RemoveAt(outer);
						i += mark.Length - 1;
					}
					else if (At(i, opener))
					{
						Open(i, opener.Length);
						i += opener.Length - 1;
					}
					else if (level >= 0)
					{
						// The opening mark of a quote further out: the quote open at its level was not closed.
						int openAtLevel = open.FindIndex(q => q.Level % levels.Count == level);
						if (openAtLevel >= 0)
						{
							NotClosed(openAtLevel);
							// The new quote opens at openAtLevel, the depth that the quote just
							// reported held.
							Open(i, levels[level][0].Length);
						}
						else
							Report(token, i, levels[level][0].Length, level == 1 ? Msg.QuoteMissing : Msg.QuoteOrQuoteQuoteMissing);
						i += levels[level][0].Length - 1;
					}
					else if (otherCloser != null && !IsApostrophe(i, otherCloser))
					{
						// A closing mark of a level with no open quote is reported one way inside
						// a word and another way elsewhere; the second also tells whether a
						// word-forming character comes before it.
						if (IsInsideWord(categorizer, text, i, otherCloser.Length))
							Report(token, i, otherCloser.Length, Msg.WrongUseOfClosingQuote, otherCloser);
						else
						{
							Report(token, i, otherCloser.Length, Msg.NoOpener, i > 0 && categorizer.IsWordFormingCharacter(text[i - 1]),
								new QuotationMarkToken(new TextTokenSubstring(token, i, otherCloser.Length), 0));
						}
						i += otherCloser.Length - 1;
					}
				}
			}
			// Every quote still open at the book's end is reported.
			NotClosed(0);
		}
	}
}

namespace Paratext.Checks
{
	/// <summary>A quotation mark in the text, and the depth of the quote it opens (0 for a quote that no other holds).</summary>
	public class QuotationMarkToken
	{
		public QuotationMarkToken(TextTokenSubstring tts, int level)
		{
			Tts = tts;
			Level = level;
		}

		public TextTokenSubstring Tts { get; }

		public int Level { get; }
	}
}
