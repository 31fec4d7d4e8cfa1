/*
 * Builds the display model of one verse as a list of words, with each word later tagged by how
 * closely it matches a parallel verse. One constructor takes glossed words from the primary source
 * text and sets degrees from a string of digit codes; the other splits a project's verse text into
 * words and punctuation and records the passage status. GetParallels collects two-word sequences
 * and single-word entries from one verse, and MarkParallels marks this verse's words that match
 * another verse's collected entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data;
using Paratext.Data.ParallelPassages;
using PtxUtils;
using SIL.Scripture;
using ParallelPassageVerseRef = SIL.Scripture.VerseRef;

namespace Paratext.ParallelPassages
{
	public class ParallelVerse
	{
		[XmlAttribute("displayName")]
		public string DisplayName;

		[XmlAttribute("language")]
		public string Language;

		[XmlAttribute("status")]
		public string Status;
		/// <summary>
		/// Holds the status as a value for code; only the string Status goes into the XML.
		/// </summary>
		[XmlIgnore]
		public PassageStates SourceStatus;

		[XmlAttribute("canApproveColumn")]
		public bool CanApproveColumn;

		[XmlAttribute("edit")]
		public string EditLink;
		
		[XmlAttribute("verseEditable")]
		public bool VerseEditable;

		[XmlAttribute("verse")]
		public string Verse;

		[XmlAttribute("tooltip")]
		public string Tooltip;

		[XmlAttribute("isIgnored")]
		public bool Ignored;

		public List<ParallelWord> Words;

		/// <summary>
		/// Length of each word sequence collected and matched by the parallel methods.
		/// </summary>
		private const int numberOfWordsToMatch = 2;

		public ParallelVerse()
		{
		}

		/// <summary>
		/// Combined source names are mapped to one primary text, and the verse is converted to that
		/// text's versification before glossed words are read.
		/// </summary>
		public ParallelVerse(string scrTextName, ParallelPassageVerseRef verse, string parallelWords, ParallelPassageVerseRef baseVerse)
		{
			string primaryScrTextName = PrimaryScrTextName(scrTextName, verse);
			var scrText = ScrTextCollection.Get(primaryScrTextName);
			// The clone is converted so the verse passed in keeps its original versification.
			ParallelPassageVerseRef baseScrTextVerse = verse.Clone();
			baseScrTextVerse.ChangeVersificationWithRanges(scrText.Settings.Versification);
			DisplayName = scrText.GetJoinedText(baseScrTextVerse.BookNum).Name;
			Language = scrText.Settings.LanguageID.Id.ToSafeText();

			GlossedSLT gloss = new GlossedSLT(scrText);
			var glossedWords = gloss.GetGlossedWords(baseScrTextVerse);
			// With no glossed words the display name is blanked.
			if (glossedWords.Count() == 0)
				DisplayName = String.Empty;
			Words = glossedWords.Select(gw => new ParallelWord(gw)).ToList();

			if (String.IsNullOrEmpty(parallelWords))
				return;
			// The nth character of parallelWords sets the degree of the nth word; extra characters
			// or extra words are left alone.
			for (int i = 0; i < Words.Count && i < parallelWords.Length; i++)
			{
				var degree = TranslateDegree(parallelWords[i]);
				Words[i].SetDegree(degree);
			}

		}

		/// <summary>
		/// Reads a project's own verse text; status fields are only filled for projects that are
		/// not resources.
		/// </summary>
		public ParallelVerse(string scrTextName, ParallelPassageVerseRef verse, List<ParallelPassageVerseRef> verses)
		{
			ScrText scrText = ScrTextCollection.Get(scrTextName);
			DisplayName = scrTextName;
			Language = scrText.Settings.LanguageID.Id.ToSafeText();

			var cc = scrText.CharacterCategorizer;
			Words = new List<ParallelWord>();
			ParallelPassageVerseRef baseScrTextVerse = verse.Clone();
			baseScrTextVerse.ChangeVersificationWithRanges(scrText.Settings.Versification);
			if (!scrText.IsResourceProject)
			{
				// The state is looked up with the verse in its given versification, not the
				// converted one.
				PassageStates state = ParallelPassageStatuses.Get(scrText).GetPassageState(verse, verses);
				Ignored = !ParallelPassageStatuses.IsSettableState(state);
				Status = state.ToString();
				SourceStatus = state;
			}
			var text = scrText.Parser.GetVerseTextSafe(baseScrTextVerse);
			var wordBreaks = cc.WordAndPuncts(text, true, true);
			
			foreach (var wb in wordBreaks)
				Words.Add(new ParallelWord(wb.Word, wb.Punct));
		}

		// Link editable results to primary Biblical Text
		public static string PrimaryScrTextName(string scrTextName, ParallelPassageVerseRef verse)
		{
			// Example: "HEB/GRK" gives "GRK" for a New Testament verse and "HEB" otherwise;
			// "LXX/GRK" gives "GRK" or "LXX" the same way; any other name is returned as is.
			if (scrTextName == "HEB/GRK" && Canon.IsBookNT(verse.BookNum))
				return "GRK";
			if (scrTextName == "LXX/GRK" && Canon.IsBookNT(verse.BookNum))
				return "GRK";
			if (scrTextName == "LXX/GRK")
				return "LXX";
			if (scrTextName == "HEB/GRK")
				return "HEB";
			return scrTextName;
		}

		/// <summary>
		/// Example: words "a", "b." and "c" give [[a, b], [c, ""]]: the pair starting at "b." is
		/// skipped because it ends a sentence, and "c" follows a sentence end so it is added alone.
		/// </summary>
		public List<List<string>> GetParallels()
		{
			var parallels = new List<List<string>>();
			for (int i = 0; i < Words.Count - numberOfWordsToMatch + 1; i++)
			{
				AddParallel(i, parallels);
			}
			if (Words.Count == 1)
				AddOneWordParallel(0, parallels);
			else if (Words.Count > 1 && Words[Words.Count - numberOfWordsToMatch].HasSentenceFinalPunctuation)
				AddOneWordParallel(Words.Count - 1, parallels);
			return parallels;
		}

		/// <summary>
		/// Walks the words like GetParallels; when the last word neither stands alone nor follows a
		/// sentence end, it is still compared with the single-word entries.
		/// </summary>
		public void MarkParallels(List<List<string>> parallels)
		{
			for (int i = 0; i < Words.Count - numberOfWordsToMatch + 1; i++)
			{
				MarkParallels(i, parallels);
			}
			if (Words.Count == 1)
				MarkOneWordParallel(0, parallels);
			else if (Words.Count > 1 && Words[Words.Count - numberOfWordsToMatch].HasSentenceFinalPunctuation)
				MarkOneWordParallel(Words.Count - 1, parallels);
			else if (Words.Count > 1)
				MarkLastWordParallel(Words.Count - 1, parallels);
		}

		/// <summary>
		/// Characters other than the six listed give None.
		/// </summary>
		static DegreeOfParallelism TranslateDegree(char val)
		{
			if (val == '1' || val == '4' || val == '7')
				return DegreeOfParallelism.Some;
			if (val == '2' || val == '5' || val == '8')
				return DegreeOfParallelism.Exact;
			return DegreeOfParallelism.None;
		}

		/// <summary>
		/// An empty second element marks a single-word entry.
		/// </summary>
		void AddOneWordParallel(int i, List<List<string>> parallels)
		{
			parallels.Add(new List<string> { Words[i].Word, "" });
		}

		void AddParallel(int i, List<List<string>> parallels)
		{
			var words = new List<string>();
			for (int j = 0; j < numberOfWordsToMatch; j++)
			{
				// Only the first word of a pair is checked, so a pair never spans a sentence end.
				if (j + 1 < numberOfWordsToMatch && Words[i + j].HasSentenceFinalPunctuation)
				{
					// A single-word entry is added only when the word also starts a sentence, or
					// is the first word of the verse.
					if (i == 0 || Words[i - 1].HasSentenceFinalPunctuation)
						AddOneWordParallel(i, parallels);
					return;
				}
				words.Add(Words[i + j].Word);
			}
			parallels.Add(words);
		}

		void MarkOneWordParallel(int i, IEnumerable<List<string>> parallels)
		{
			foreach (var par in parallels)
			{
				var parallelism = Parallelism(Words[i].Word, par[0]);
				if (parallelism != DegreeOfParallelism.None)
					Words[i].SetDegree(parallelism);
			}
		}

		/// <summary>
		/// Only single-word entries, those with an empty second element, are compared with the last
		/// word.
		/// </summary>
		void MarkLastWordParallel(int i, IEnumerable<List<string>> parallels)
		{
			foreach (var par in parallels)
			{
				if (par[1] == "")
				{
					var parallelism = Parallelism(Words[i].Word, par[0]);
					if (parallelism != DegreeOfParallelism.None)
						Words[i].SetDegree(parallelism);
				}
			}
		}

		/// <summary>
		/// For a pair entry, each word is checked in turn and the loop stops at the first mismatch;
		/// once both words match, both are marked. A single-word entry is compared with word i
		/// alone.
		/// </summary>
		void MarkParallels(int i, List<List<string>> parallels)
		{
			foreach (var par in parallels)
			{
				if (par[1] != "")
				{
					for (int j = 0; j < numberOfWordsToMatch; j++)
					{
						if (j + 1 < numberOfWordsToMatch && Words[i + j].HasSentenceFinalPunctuation)
						{
							if (i == 0 || Words[i - 1].HasSentenceFinalPunctuation)
								MarkOneWordParallel(i, parallels);
							break;
						}

						if (Parallelism(Words[i + j].Word, par[j]) == DegreeOfParallelism.None)
						{
							break;
						}
						if (j >= 1)
						{
							for (int k = 0; k < numberOfWordsToMatch; k++)
							{
								Words[i + k].SetDegree(Parallelism(Words[i + k].Word, par[k]));
							}
						}
					}
				}
				else
				{
					Words[i].SetDegree(Parallelism(Words[i].Word, par[0]));
				}
			}
		}

		/// <summary>
		/// Returns Exact for a case-insensitive ordinal match and None otherwise, so marking by
		/// comparison never produces Some.
		/// </summary>
		static DegreeOfParallelism Parallelism(string word1, string word2)
		{
			if (word1.Equals(word2, StringComparison.OrdinalIgnoreCase))
				return DegreeOfParallelism.Exact;
			return DegreeOfParallelism.None;
		}
	}
}
