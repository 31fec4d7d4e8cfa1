/*
 * Reports a word that repeats the word just before it in the same token, when only whitespace lies
 * between them. The two words are compared after the language's categorizer lowercases them. Words
 * in different tokens are never compared.
 */
using System.Linq;
using NetLoc;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.Linguistics;
using PtxUtils;

namespace Paratext.Checks.Checks
{
	/// <summary>Finds a word written twice in a row, in any case, with only spaces between.</summary>
	public class RepeatedWordsCheck : ScriptureCheckBase
	{
		public override Enum<CheckType> Type => CheckType.RepeatedWord;

		public override CheckDataFormat NeededFormat => CheckDataFormat.TextTokens;

		public override string GetLocalizedCheckName(ChecksDataSource source) => Localizer.Str("Repeated Words");

		public override void Initialize(ChecksDataSource source)
		{
		}

		public override void Run(int bookNum, ChecksDataSource source, IRecordCheckError recordError)
		{
			CharacterCategorizer categorizer = source.CharacterCategorizer;
			var parser = new VerseParser(categorizer);
			foreach (ITextToken token in source.TextTokens.Where(t => t.TextType != TextType.Other && t.Text != null))
			{
				StringRange[] words = parser.ParseWords(token.Text);
				for (int i = 1; i < words.Length; i++)
				{
					string word = words[i].Substring(token.Text);
					int previousEnd = words[i - 1].Index + words[i - 1].Length;
					// The gap runs from the previous word's end to this word's start. For "the
					// the", previousEnd is 3, the gap is " ", and the error is recorded at offset
					// 4, length 3. In "the, the" the gap is ",", so nothing is reported.
					if (categorizer.ToLower(word) == categorizer.ToLower(words[i - 1].Substring(token.Text)) &&
						token.Text.Substring(previousEnd, words[i].Index - previousEnd).Trim().Length == 0)
					{
						Record(recordError, token, words[i].Index, words[i].Length, string.Format(Localizer.Str("Repeated word: {0}"), word), MessageId.Rep_Word);
					}
				}
			}
		}
	}
}
