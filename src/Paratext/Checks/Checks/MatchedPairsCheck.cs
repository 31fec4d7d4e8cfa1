using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.ProjectSettingsAccess;
using PtxUtils;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks that each opening mark of a pair (the MatchedPairs setting: each pair its opening and closing mark, pairs separated by
	/// spaces; "() [] {}" by default) is closed in its paragraph, and that each closing mark closes one. Notes are not checked.
	/// </summary>
	public class MatchedPairsCheck : ScriptureCheckBase
	{
		public override Enum<CheckType> Type => CheckType.MatchedPairs;

		public override CheckDataFormat NeededFormat => CheckDataFormat.TextTokens;

		public override string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str("Matched Pairs");

		public override void Initialize(ChecksDataSource source)
		{
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			// Only entries of exactly two characters are pairs, so the default gives three pairs
			// and a longer or shorter entry is ignored.
			List<string> pairs = (source.GetParameterValue(Setting.MatchedPairs) ?? "() [] {}").Split(' ', StringSplitOptions.RemoveEmptyEntries)
				.Where(p => p.Length == 2).ToList();
			var open = new List<Tuple<ITextToken, int>>();
			void NotClosed()
			{
				foreach (var o in open)
				{
					Record(recordError, o.Item1, o.Item2, 1, string.Format(Localizer.Str("Opening mark without its closing mark: {0}"), o.Item1.Text[o.Item2]),
						MessageId.Pair_NotClosed);
				}
				open.Clear();
			}

			foreach (ITextToken token in source.TextTokens.Where(t => t.NoteMarker == null && t.TextType != TextType.Other))
			{
				// A new paragraph reports every mark still open; marks do not carry across
				// paragraphs.
				if (token.IsParagraphStart)
					NotClosed();
				for (int i = 0; i < token.Text.Length; i++)
				{
					char c = token.Text[i];
					string pair = pairs.FirstOrDefault(p => p[1] == c);
					// Opening is tested first, so a character that both opens one pair and closes
					// another always opens.
					if (pairs.Any(p => p[0] == c))
						open.Add(Tuple.Create(token, i));
					else if (pair != null)
					{
						// Closes the nearest open mark of its own pair only. In "( [ )" the "(" is
						// closed and the "[" stays open until the paragraph ends.
						int at = open.FindLastIndex(o => o.Item1.Text[o.Item2] == pair[0]);
						if (at < 0)
							Record(recordError, token, i, 1, string.Format(Localizer.Str("Closing mark without its opening mark: {0}"), c), MessageId.Pair_NotOpened);
						else
							open.RemoveAt(at);
					}
				}
			}
			// Marks still open at the book's end are reported.
			NotClosed();
		}
	}
}
