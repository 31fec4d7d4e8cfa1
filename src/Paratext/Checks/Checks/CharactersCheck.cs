/*
 * Finds the characters, or character combinations, in a book's text tokens and reports each one
 * that the inventory does not accept. GetReferencesInternal gathers substrings through
 * HandleSequences. HandleSequences walks the tokens with text, splits each one with
 * SequencesFromToken, and passes every sequence with its running offset to a callback. Run reports
 * each invalid substring with a message chosen by its length. Initialize must be called first,
 * because it sets the categorizer and data source that splitting and AlwaysValidItems read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using PtxUtils;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.CMS;
using Paratext.Data.Languages;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Terms;

namespace Paratext.Checks.Checks
{
	public class CharactersCheck : ScriptureInventoryBase
	{
		public const string validItemsParameter = "ValidCharacters";
		public const string invalidItemsParameter = "InvalidCharacters";
		private CharacterCategorizer categorizer;
		private LanguageCharacters characters;
		/// <summary>
		/// The {0} in both messages is filled with the offending substring wrapped in "||".
		/// </summary>
		private readonly string invalidCharMessage = Localizer.Str("Invalid or unknown character: {0}");
		private readonly string invalidDiacriticMessage = Localizer.Str("Invalid or unknown character diacritic combination: {0}");

		#region Public overridden methods

		public override Enum<CheckType> Type
		{
			get { return CheckType.Character; }
		}


		public override CheckDataFormat NeededFormat
		{
			get { return CheckDataFormat.TextTokens; }
		}


		public override string CheckMarkSettingsKey
		{
			get { return "Check_Characters"; }
		}


		public override string GetLocalizedCheckName(ChecksDataSource source)
		{
			if (source != null && source.CharacterShowCombinations)
				return Localizer.Str("Characters (Combinations)");
			return base.GetLocalizedCheckName(source);
		}

		public override string LocalizedSetupCommand
		{
			get { return Localizer.Str("'Tools > Checking inventories > Characters inventory'"); }
		}


		/// <summary>Do any processing necessary at the beginning of a check run.</summary>
		public override void Initialize(ChecksDataSource source)
		{
			// Run, HandleSequences and AlwaysValidItems all depend on the fields set here, so this
			// must run before them.
			categorizer = source.CharacterCategorizer;
			base.Initialize(source);
			checksDataSource = source;
			characters = checksDataSource.LanguageCharacters;
		}


		/// <summary>Run this check.</summary>
		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			foreach (TextTokenSubstring cref in GetReferences(source.TextTokens))
			{
				string subStr = cref.InventoryText;
				if (!IsValid(subStr))
				{
					// A sequence longer than one UTF-16 unit gets the combination message and
					// Char_CharComboInvalid. A single unit gets the plain character message and
					// Char_CharacterInvalid.
					var msg = subStr.Length > 1 ? invalidDiacriticMessage : invalidCharMessage;
					recordError.RecordError(cref.Token, cref.Offset, cref.Length, Type,
						string.Format(msg, "||" + subStr + "||"),
						subStr.Length > 1 ? MessageId.Char_CharComboInvalid : MessageId.Char_CharacterInvalid);
				}
			}
		}

		/// <summary>
		/// If the check uses an option list, this property returns the list of options.
		/// Otherwise null is returned.
		/// </summary>
		public override List<CMSOption> InventoryOptions
		{
			get { return null; }
		}


		public override string CheckName
		{
			get { return "Character"; }
		}

		public override string InventoryColumnHeader
		{
			get { return Localizer.Str("Character"); }
		}

		protected override string ValidItemsParameterName
		{
			get { return validItemsParameter; }
		}

		protected override string InvalidItemsParameterName
		{
			get { return invalidItemsParameter; }
		}

		public override bool ReloadProjectWhenInventoryItemsSaved
		{
			get { return true; }
		}

		protected override List<TextTokenSubstring> GetReferencesInternal(IEnumerable<ITextToken> tokens, string desiredKey)
		{
			List<TextTokenSubstring> characterSequences = new List<TextTokenSubstring>();
			// An empty desiredKey collects every sequence; otherwise only exact matches are kept.
			// In simple mode, key "a" in "banana" yields offsets 1, 3 and 5, each of length 1.
			bool lookingForASpecificKey = desiredKey != "";
			HandleSequences(tokens, (token, key, offset) =>
			{
				if (!lookingForASpecificKey || desiredKey == key)
				{
					var tsss = new TextTokenSubstring(token, offset, key.Length);
					characterSequences.Add(tsss);
				}
			});

			return characterSequences;
		}

		#endregion

		/// <summary>
		/// With CharacterShowCombinations set, the language engine splits the text into
		/// combinations; otherwise it is split one character or surrogate pair at a time.
		/// </summary>
		public IEnumerable<string> SequencesFromToken(ITextToken tok)
		{
			if (checksDataSource.CharacterShowCombinations)
				return CharacterSequences(tok.Text);
			return SimpleCharacterSequences(tok.Text);
		}

		public void HandleSequences(IEnumerable<ITextToken> tokens, Action<ITextToken, string, int> handleSequence)
		{
			foreach (var token in tokens)
			{
				// Formatting tokens and tokens with null text produce no sequences and are
				// skipped.
				if (token.TextType == TextType.MixedFormatting
					|| token.TextType == TextType.NormalFormatting
					|| token.Text == null)
					continue;

				var seqs = SequencesFromToken(token);
				// Each offset is the summed length of the earlier sequences in the same token, so
				// "ab" gives ("a", 0) then ("b", 1).
				int offset = 0;
				foreach (var seq in seqs)
				{
					handleSequence(token, seq, offset);
					offset += seq.Length;
				}
			}
		}

		private IEnumerable<string> CharacterSequences(string text)
		{
			return checksDataSource.LanguageEngine.CharacterSequences(text);
		}

		private static IEnumerable<string> SimpleCharacterSequences(string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				// A high surrogate followed by another unit is returned as one two-unit string,
				// and i++ skips the partner. A high surrogate in the last position is returned
				// alone. For "x" followed by a pair, the results are "x" and then the pair.
				if (CharacterCategorizer.IsHighSurrogate(text[i]) && i < text.Length - 1)
				{
					yield return text.Substring(i, 2);
					i++;
				}
				else
				{
					yield return text[i].ToString();
				}
			}
		}

		public override IEnumerable<string> AlwaysValidItems
		{
			get
			{
				List<string> list = new List<string>();
				// Space, CR and LF are always valid. So are the categorizer's letters and
				// word-medial punctuation, as long as they contain no control characters.
				list.AddRange(" \r\n".Select(ch => ch.ToString()));
				list.AddRange(categorizer.Letters.Where(l => l.All(c => !char.IsControl(c))));
				list.AddRange(categorizer.WordMedialPunctuation.Where(l => l.All(c => !char.IsControl(c))));
				return list;
			}
		}
	}
}
