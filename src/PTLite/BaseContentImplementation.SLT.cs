using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.ParallelPassages;
using Paratext.SourceLanguageTools;
using PTLite.jsonInterops;
using SIL.Scripture;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region source-language texts and dictionaries
		public virtual string GreekTrans(string word) => modTransliteration.GreekTrans(word);

		public virtual string HebrewTrans(string word) => modTransliteration.HebrewTrans(word);

		/// <summary>
		/// A chapter of the source-language text of the book's testament: its USFM, and the lemma, tag and gloss of each of its
		/// words by verse (from its LTG file, see GlossedSLT) with those of the additional glosses project; with search data,
		/// the lemmas and tags the chapter uses. Null when that text isn't installed.
		/// </summary>
		public virtual SLTData GetSLTData(SLTRequest request)
		{
			// A null book is looked up as an empty id. The book's testament picks the OT or NT
			// project.
			int bookNum = Canon.BookIdToNumber(request.book ?? "");
			ScrText slt = ScrTextCollection.Find(Canon.IsBookOT(bookNum) ? request.otProject : request.ntProject);
			if (slt == null)
				return null;
			var chapter = new VerseRef(request.book, request.chapter, "1", slt.Settings.Versification);
			// Listed once, so the verses are glossed only once for both the words and the JSON.
			var verses = GlossedVerses(slt, chapter).ToList();
			List<GlossedSLTWord> words = verses.SelectMany(verse => verse.Value).ToList();
			ScrText additional = ScrTextCollection.Find(request.additionalGlossesProject);
			return new SLTData
			{
				usfm = slt.GetText(chapter, true, false),
				lemmasTagsGlosses = GlossesJson(verses),
				additionalGlosses = additional == null ? null : GlossesJson(GlossedVerses(additional, chapter)),
				search = !request.includeSearchData ? null : new SLTDataSearch
				{
					lemmas = new JArray(words.Select(word => word.Lemma).Where(lemma => lemma != null).Distinct()).ToString(),
					tags = new JArray(words.Select(word => word.Info).Where(tag => tag != null).Distinct()).ToString(),
				},
			};
		}

		/// <summary>The glossed words of each verse of a chapter that has them.</summary>
		static IEnumerable<KeyValuePair<string, List<GlossedSLTWord>>> GlossedVerses(ScrText slt, VerseRef chapter)
		{
			var glossedSlt = new GlossedSLT(slt);
			// The last verse comes from the text's own versification. Verses without glossed words
			// are skipped, so the JSON keys can have gaps.
			for (int verse = 1; verse <= slt.Settings.Versification.GetLastVerse(chapter.BookNum, chapter.ChapterNum); verse++)
			{
				var verseRef = new VerseRef(chapter.BookNum, chapter.ChapterNum, verse, slt.Settings.Versification);
				List<GlossedSLTWord> words = glossedSlt.GetGlossedWords(verseRef);
				if (words.Count > 0)
					yield return new KeyValuePair<string, List<GlossedSLTWord>>(verseRef.Verse, words);
			}
		}

		/// <summary>The glossed words by verse as JSON: {"1": [{"text", "lemma", "tag", "gloss"}, ...], ...}.</summary>
		static string GlossesJson(IEnumerable<KeyValuePair<string, List<GlossedSLTWord>>> verses)
		{
			return new JObject(verses.Select(verse => new JProperty(verse.Key, new JArray(verse.Value.Select(word =>
				new JObject(new JProperty("text", word.Text), new JProperty("lemma", word.Lemma), new JProperty("tag", word.Info), new JProperty("gloss", word.Gloss))))))).ToString();
		}

		/// <summary>The installed dictionaries.</summary>
		static IEnumerable<ScrText> Dictionaries => ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible)
			.Where(scrText => scrText.Settings.TranslationInfo.Type == ProjectType.Dictionary);

		public virtual IEnumerable<Project> GetSLTDictionaries() => Dictionaries.Select(ProjectOf).ToList();

		/// <summary>A dictionary's data: the texts of its files NAME.dts, NAME.db and NAME.tags (null for those it hasn't); null for an unknown dictionary.</summary>
		public virtual SLTDictionaryData GetSLTDictionaryData(string name)
		{
			ScrText dictionary = Dictionaries.FirstOrDefault(scrText => scrText.Name == name);
			// Reads dictionary, which is only called after the null check below.
			string Read(string extension) => dictionary.FileManager.Exists(name + extension) ? dictionary.FileManager.ReadAllText(name + extension) : null;
			return dictionary == null ? null : new SLTDictionaryData { dts = Read(".dts"), db = Read(".db"), tags = Read(".tags") };
		}

		/// <summary>A file: URL of a figure of a dictionary (unzipped for the page), or null when it has no such figure.</summary>
		public virtual string GetSLTDictionaryFigure(string dictionary, string figure) =>
			Dictionaries.Any(scrText => scrText.Name == dictionary) ? GetProjectImageUrl(dictionary, figure) : null;
		#endregion
	}
}
