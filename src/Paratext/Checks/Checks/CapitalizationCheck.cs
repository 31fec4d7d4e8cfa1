using System.Linq;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.ProjectSettingsAccess;
using PtxUtils;

namespace Paratext.Checks.Checks
{
	/// <summary>
	/// Checks that sentences start with a capital letter: the first letter of a paragraph, and the first letter after sentence-final
	/// punctuation (the SentenceFinalPunctuation setting, ".?!" by default) and a space. Notes are not checked.
	/// </summary>
	public class CapitalizationCheck : ScriptureCheckBase
	{
		public override Enum<CheckType> Type => CheckType.Capitalization;

		public override CheckDataFormat NeededFormat => CheckDataFormat.TextTokens;

		public override void Initialize(ChecksDataSource source)
		{
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			string finals = source.GetParameterValue(Setting.SentenceFinalPunctuation) ?? ".?!";
			CharacterCategorizer categorizer = source.CharacterCategorizer;
			// expectCapital starts true, so the book's first letter must be a capital. Both flags
			// carry across tokens, so a final mark and the space after it may be in different
			// tokens.
			bool expectCapital = true, afterFinal = false;
			foreach (ITextToken token in source.TextTokens.Where(t => t.NoteMarker == null && t.TextType != TextType.Other))
			{
				expectCapital |= token.IsParagraphStart;
				string text = token.Text;
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					// A digit also begins a sentence, so "3 men" after a full stop is not
					// reported.
					if (categorizer.IsLetter(c) || char.IsDigit(c))
					{
						if (expectCapital && categorizer.IsLower(c))
						{
							int end = i;
							while (end < text.Length && categorizer.IsWordFormingCharacter(text[end]))
								end++;
							Record(recordError, token, i, end - i, string.Format(Localizer.Str("Sentence should begin with a capital letter: {0}"),
								text.Substring(i, end - i)), MessageId.Cap_Uncapitalized);
						}
						// Any letter or digit ends the wait. A final mark followed by a letter
						// with no space, as in "e.g", never sets expectCapital.
						expectCapital = afterFinal = false;
					}
					else if (finals.IndexOf(c) >= 0)
						afterFinal = true;
					else if (char.IsWhiteSpace(c))
						expectCapital |= afterFinal;
				}
			}
		}
	}
}
