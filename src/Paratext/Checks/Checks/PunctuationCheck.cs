/*
 * Finds each run of punctuation in a book's text tokens and reports every run that the project's
 * punctuation inventory does not accept. GetReferencesInternal walks each token one character at a
 * time and groups neighbouring punctuation characters into runs. Run then tests each whole run
 * with IsValid, so "?!" is looked up as one item. IsPunctuation uses the categorizer that
 * Initialize stores, so Initialize must come before Run.
 */
using System.Collections.Generic;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using PtxUtils;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks the punctuation of the text against the project's inventory (the ValidPunctuation and InvalidPunctuation settings):
	/// each run of characters that are neither word-forming, spaces nor digits (word-medial punctuation inside a word aside).
	/// </summary>
	public class PunctuationCheck : ScriptureInventoryBase
	{
		CharacterCategorizer categorizer;

		public override Enum<CheckType> Type => CheckType.Punctuation;

		public override CheckDataFormat NeededFormat => CheckDataFormat.TextTokens;

		public override string LocalizedSetupCommand => Localizer.Str("'Tools > Checking inventories > Punctuation inventory'");

		protected override string ValidItemsParameterName => "ValidPunctuation";

		protected override string InvalidItemsParameterName => "InvalidPunctuation";

		public override void Initialize(ChecksDataSource source)
		{
			categorizer = source.CharacterCategorizer;
			base.Initialize(source);
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			foreach (TextTokenSubstring punctuation in GetReferences(source.TextTokens))
			{
				if (!IsValid(punctuation.InventoryText))
				{
					Record(recordError, punctuation.Token, punctuation.Offset, punctuation.Length,
						string.Format(Localizer.Str("Invalid punctuation: {0}"), "||" + punctuation.Text + "||"), MessageId.Punct_Invalid);
				}
			}
		}

		bool IsPunctuation(string text, int i)
		{
			char c = text[i];
			// A word-medial mark counts as punctuation only when it does not stand between two
			// word-forming characters. For example, the mark inside "don't" is skipped, but in
			// "dogs' " it counts.
			return !char.IsWhiteSpace(c) && !char.IsDigit(c) && !categorizer.IsWordFormingCharacter(c) && !(categorizer.IsWordMedialPunctuation(c) &&
				IsInsideWord(categorizer, text, i, 1));
		}

		protected override List<TextTokenSubstring> GetReferencesInternal(IEnumerable<ITextToken> tokens, string desiredKey)
		{
			var runs = new List<TextTokenSubstring>();
			foreach (ITextToken token in tokens)
			{
				if (token.Text == null || token.TextType == TextType.Other)
					continue;
				// i goes up to Text.Length, where punctuation is false, so a run that reaches the
				// token's end is still closed. For "Hi!?", start becomes 2, and at i = 4 the run
				// (2, 2) "!?" is added.
				for (int start = -1, i = 0; i <= token.Text.Length; i++)
				{
					bool punctuation = i < token.Text.Length && IsPunctuation(token.Text, i);
					if (punctuation && start < 0)
						start = i;
					else if (!punctuation && start >= 0)
					{
						var run = new TextTokenSubstring(token, start, i - start);
						// An empty desiredKey keeps every run.
						if (desiredKey == "" || run.InventoryText == desiredKey)
							runs.Add(run);
						start = -1;
					}
				}
			}
			return runs;
		}
	}
}
