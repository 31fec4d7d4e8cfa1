/*
 * One word of a displayed verse with its gloss, following punctuation and degree of match to a
 * parallel. SetDegree only raises the degree, and ToString prefixes a mark for it.
 */
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data;

namespace Paratext.ParallelPassages
{
	public sealed class ParallelWord
	{
		[XmlAttribute("word")]
		public string Word;
		
		[XmlAttribute("gloss")]
		public string Gloss;

		[XmlAttribute("degree")]
		public DegreeOfParallelism Degree;

		[XmlAttribute("punct")]
		public string Punctuation = " ";

		public ParallelWord() {}

		public ParallelWord(string word, string punctuation)
		{
			Word = word;
			Punctuation = punctuation;
		}

		public ParallelWord(GlossedSLTWord sltWord)
		{
			Word = sltWord.Text;
			Gloss = sltWord.Gloss;
		}

		/// <summary>
		/// True when any punctuation character counts as sentence-final to CharacterCategorizer.
		/// </summary>
		public bool HasSentenceFinalPunctuation => Punctuation != null && Punctuation.Any(CharacterCategorizer.IsSentenceFinalPunctuation);

	    /// <summary>
	    /// The degree never goes down: Exact always wins, and Some only replaces None.
	    /// </summary>
	    public void SetDegree(DegreeOfParallelism degree)
		{
			if (degree == DegreeOfParallelism.Exact)
				Degree = DegreeOfParallelism.Exact;
			else if (degree == DegreeOfParallelism.Some && Degree == DegreeOfParallelism.None)
				Degree = DegreeOfParallelism.Some;
		}

		/// <summary>
		/// Exact words are prefixed with "*", Some with "+"; the punctuation follows the word.
		/// </summary>
		public override string ToString()
		{
			return (Degree == DegreeOfParallelism.Exact ? "*" : "") +
				(Degree == DegreeOfParallelism.Some ? "+" : "") + Word + Punctuation;
		}
	}
}
