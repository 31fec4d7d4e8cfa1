using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Paratext.Data;
using Paratext.Data.Interlinear;
using Paratext.Data.Linguistics;
using Paratext.LexicalContracts;
using PTLite.jsonInterops;
using PTLite.jsonInterops.Interlinearizer;
using SharedNonPortable;
using SIL.Scripture;
using JsonLexeme = PTLite.jsonInterops.Interlinearizer.Lexeme;
using Lexeme = Paratext.LexicalContracts.Lexeme;
using Range = PTLite.jsonInterops.Interlinearizer.Range;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region interlinear
		/// <summary>
		/// Only the digits right after the first \v count, so a verse bridge such as "\v 3-4" is
		/// looked up as verse 3.
		/// </summary>
		static readonly Regex _verseNumber = new Regex(@"\\v\s+(\d+)");

		/// <summary>The language of an interlinear's glosses: that of the project it is named by.</summary>
		static string GlossLanguageId(string glossLanguage) => ScrTextCollection.Get(glossLanguage).Settings.LanguageID.Id;

		static ParatextLexicalAnalyser Analyser(string project) => ParatextLexicalAnalyser.Get(ScrTextCollection.Get(project));

		/// <summary>
		/// A verse's words for the interlinearizer: its USFM cut into ranges (see VerseRanges), a cluster for each word (the one
		/// saved for it, else one suggested from its analysis and the lexicon) and the punctuation between them; its hash once
		/// approved. Null for an unknown project.
		/// </summary>
		public virtual InterlinearVerseData GetInterlinearVerseWords(string project, string book, string chapter, string verse, string glossLanguage)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			if (scrText == null)
				return null;
			var vref = new VerseRef(book, chapter, verse, scrText.Settings.Versification);
			string language = GlossLanguageId(glossLanguage);
			string usfm = scrText.GetVerseText(vref);
			List<Range> ranges = VerseRanges(scrText, usfm);
			VerseData saved = InterlinearDataFile.Get(scrText, language, book).GetVerseData(vref);
			var comparer = new RangeExactPositionComparer();
			return new InterlinearVerseData
			{
				hash = saved?.Hash,
				ranges = ranges,
				clusters = ranges.OfType<TextRange>().Select(word =>
				{
					// A saved cluster belongs to a word only at exactly the same index and length.
					// A word that moved after an edit gets a new suggestion instead of its old
					// cluster.
					ClusterData cluster = saved?.Clusters.FirstOrDefault(c => comparer.Equals(new Range { index = c.Index, length = c.Length }, word));
					return cluster == null ? SuggestCluster(scrText, language, word) : new Cluster
					{
						range = word,
						excluded = cluster.Excluded,
						lexemes = cluster.Lexemes.Select(l => new JsonLexeme { id = l.Id, gloss = l.Gloss }).ToList(),
					};
				}).ToList(),
				punctuation = ranges.OfType<PunctuationRange>().Select(p =>
				{
					// The text between two words is split on whitespace. Its first piece sits
					// after the word before, and its last piece sits before the next word. For
					// example, ", (" gives beforeText "," and afterText "(". Leading whitespace
					// makes beforeText empty. With no whitespace at all, afterText is empty.
					string[] sides = Regex.Split(usfm.Substring(p.index, p.length), @"\s+");
					return new Punctuation { range = p, beforeText = sides[0], afterText = sides.Length > 1 ? sides[sides.Length - 1] : "" };
				}).ToList(),
			};
		}

		/// <summary>A word's cluster as its last analysis (or the whole word) makes it, each lexeme with its first gloss in the lexicon.</summary>
		static Cluster SuggestCluster(ScrText scrText, string language, TextRange word)
		{
			ParatextLexicalAnalyser analyser = ParatextLexicalAnalyser.Get(scrText);
			// Analyses are looked up by the form lowercased with the project's own character
			// rules, so a capitalised word finds the analyses of its lowercase form.
			string form = scrText.CharacterCategorizer.ToLower(word.text);
			// The last analysis entered wins. With none, the lowercased word becomes a single Word
			// lexeme.
			IEnumerable<Lexeme> lexemes = analyser.GetWordAnalyses(form).LastOrDefault() ?? (IEnumerable<Lexeme>)new[] { new Lexeme(LexemeType.Word, form) };
			return new Cluster
			{
				range = word,
				suggestion = true,
				lexemes = lexemes.Select(l => new JsonLexeme { id = l.Id, gloss = analyser.Lexicon.GetGlosses(l.Id, language).FirstOrDefault() }).ToList(),
			};
		}

		/// <summary>
		/// A verse's USFM cut into ranges: its markup hidden (with its marker, and a chapter or verse number as data), its words
		/// (TextRange) and the punctuation between them; each under the paragraph marker that the verse last opened.
		/// </summary>
		static List<Range> VerseRanges(ScrText scrText, string usfm)
		{
			// Markup and words are merged and sorted by start. The gap loop below needs them not
			// to overlap: an overlap would make range.index - end negative, and Substring would
			// throw.
			var ranges = VerseParser.Markup.Matches(usfm).Select(m => new Range
			{
				index = m.Index,
				length = m.Length,
				hidden = true,
				marker = m.Groups["marker"].Value,
				data = m.Groups["data"].Success ? m.Groups["data"].Value : null,
			}).Concat(new VerseParser(scrText).ParseWords(usfm).Select(w => new TextRange { index = w.Index, length = w.Length, text = w.Substring(usfm) }))
				.OrderBy(r => r.index).ToList();
			var result = new List<Range>();
			string paragraph = null;
			int end = 0;
			// An end marker at the text's length lets the loop add the punctuation after the last
			// word. The marker is removed again after the loop.
			foreach (Range range in ranges.Append(new Range { index = usfm.Length }))
			{
				string between = usfm.Substring(end, range.index - end);
				if (between.Trim().Length > 0)
					result.Add(new PunctuationRange { index = end, length = between.Length, punctuation = between.Trim(), paragraphMarker = paragraph });
				// Only hidden markup with a paragraph style changes the paragraph. The marker
				// applies to itself and to every range after it until the next paragraph marker.
				if (range.hidden && scrText.DefaultStylesheet.GetTag(range.marker).StyleType == ScrStyleType.Paragraph)
					paragraph = range.marker;
				range.paragraphMarker = paragraph;
				result.Add(range);
				end = range.index + range.length;
			}
			// Drops the end marker. Any trailing punctuation was already added before it.
			result.RemoveAt(result.Count - 1);
			return result;
		}

		/// <summary>
		/// Saves a verse's clusters and hash (a verse is approved with the hash of its text); the glosses of the clusters that
		/// changed go into the lexicon.
		/// </summary>
		public virtual void SetInterlinearVerseWords(string project, string book, string chapter, string verse, string glossLanguage,
			InterlinearVerseData interlinearVerseData)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			var vref = new VerseRef(book, chapter, verse, scrText.Settings.Versification);
			string language = GlossLanguageId(glossLanguage);
			Lexicon lexicon = ParatextLexicalAnalyser.Get(scrText).Lexicon;
			InterlinearDataFile file = InterlinearDataFile.Get(scrText, language, book);
			// The saved clusters are rebuilt from range and lexemes, and are compared with the
			// incoming ones below.
			var saved = file.GetVerseData(vref)?.Clusters.Select(c => new Cluster
			{
				range = new Range { index = c.Index, length = c.Length },
				lexemes = c.Lexemes.Select(l => new JsonLexeme { id = l.Id, gloss = l.Gloss }).ToList(),
			}) ?? Enumerable.Empty<Cluster>();
			// Clusters lacking a range or lexemes are dropped. They add no glosses to the lexicon
			// and are left out of the saved verse.
			var clusters = (interlinearVerseData.clusters ?? Enumerable.Empty<Cluster>()).Where(c => c.range != null && c.lexemes != null).ToList();
			// Only clusters that ClusterComparer finds among none of the saved ones are treated as
			// changed. Only their non-empty glosses are written to the lexicon.
			foreach (JsonLexeme lexeme in clusters.Except(saved, new ClusterComparer()).SelectMany(c => c.lexemes).Where(l => !string.IsNullOrEmpty(l.gloss)))
				lexicon.SetGloss(lexeme.id, language, null, lexeme.gloss);
			// The lexicon is saved before the interlinear file.
			lexicon.Save();
			file.PutVerseData(vref, new VerseData
			{
				Hash = interlinearVerseData.hash,
				Clusters = clusters.Select(c => new ClusterData
				{
					Index = c.range.index,
					Length = c.range.length,
					Excluded = c.excluded,
					Lexemes = c.lexemes.Select(l => new LexemeGloss { Id = l.id, Gloss = l.gloss }).ToList(),
				}).ToList(),
			});
			file.Save();
		}

		/// <summary>The hash of a verse's text; null for an unknown project.</summary>
		public virtual string ComputeHash(string project, string book, string chapter, string verse)
		{
			ScrText scrText = ScrTextCollection.Find(project);
			return scrText == null ? null : InterlinearDataFile.ComputeHash(scrText.GetVerseText(new VerseRef(book, chapter, verse, scrText.Settings.Versification)));
		}

		/// <summary>
		/// The first verse after the given one, in it and the following books, that is not approved (or whose text changed since);
		/// the given verse when there is none.
		/// </summary>
		public virtual ProjectBookChapterVerse FindNextUnapprovedVerse(string project, string book, string chapter, string verse, string glossLanguage)
		{
			ScrText scrText = ScrTextCollection.Get(project);
			string language = GlossLanguageId(glossLanguage);
			var start = new VerseRef(book, chapter, verse, scrText.Settings.Versification);
			// Books before the start's book are skipped. Within that book, verses up to the start
			// are skipped by the comparison below.
			foreach (int bookNum in scrText.BooksPresentSet.SelectedBookNumbers.Where(b => b >= start.BookNum).OrderBy(b => b))
			{
				InterlinearDataFile file = InterlinearDataFile.Get(scrText, language, Canon.BookNumberToId(bookNum));
				List<string> chapters = ScrText.SplitIntoChapters(scrText.Name, bookNum, scrText.GetText(bookNum));
				for (int chapterNum = 1; chapterNum <= chapters.Count; chapterNum++)
				{
					// Skip(1) drops the text before the chapter's first verse marker.
					foreach (string verseText in ScrText.SplitIntoVerses(chapters[chapterNum - 1]).Skip(1))
					{
						var vref = new VerseRef(bookNum, chapterNum, int.Parse(_verseNumber.Match(verseText).Groups[1].Value), scrText.Settings.Versification);
						// A verse counts as unapproved when it has no saved hash or when its hash
						// differs from its current text's. An edited verse therefore becomes
						// unapproved again.
						if (vref.CompareTo(start) > 0 && file.GetVerseData(vref)?.Hash != InterlinearDataFile.ComputeHash(verseText))
							return new ProjectBookChapterVerse { project = project, book = vref.Book, chapter = vref.Chapter, verse = vref.Verse };
					}
				}
			}
			// With no unapproved verse left, the given reference comes back unchanged.
			return new ProjectBookChapterVerse { project = project, book = book, chapter = chapter, verse = verse };
		}
		#endregion

		#region glossary and lexicon
		/// <summary>The lexicon's lexemes that have glosses in the gloss language, with those glosses.</summary>
		public virtual IEnumerable<GlossaryEntry> GetGlossaryEntries(string project, string glossLanguage)
		{
			string language = GlossLanguageId(glossLanguage);
			Lexicon lexicon = Analyser(project).Lexicon;
			// Lexeme ids are "type:form", split at the first colon. For example, "Word:house"
			// gives type "Word" and form "house"; a form may hold further colons.
			return lexicon.GetLexemeIds(language).Select(id => new GlossaryEntry
			{
				type = id.Substring(0, id.IndexOf(':')),
				form = id.Substring(id.IndexOf(':') + 1),
				gloss = lexicon.GetGlosses(id, language),
			}).ToList();
		}

		/// <summary>Puts a new gloss of a lexeme where its old one stands (an empty one removes it).</summary>
		public virtual void UpdateGlossaryEntry(string project, string glossLanguage, string form, string oldGloss, string type, string newGloss)
		{
			Lexicon lexicon = Analyser(project).Lexicon;
			// Replaces the old gloss of the "type:form" id with the new one.
			lexicon.SetGloss(type + ":" + form, GlossLanguageId(glossLanguage), oldGloss, newGloss);
			lexicon.Save();
		}

		/// <summary>The glosses of a lexeme (its type and form) in the gloss language.</summary>
		public virtual IEnumerable<string> GetLexiconEntries(string project, string glossLanguage, string word, string type) =>
			Analyser(project).Lexicon.GetGlosses(type + ":" + word, GlossLanguageId(glossLanguage));

		public virtual void RemoveLexiconEntry(string project, string glossLanguage, string word, string type, string gloss)
		{
			Lexicon lexicon = Analyser(project).Lexicon;
			// Replacing the gloss with null takes it out of the lexicon.
			lexicon.SetGloss(type + ":" + word, GlossLanguageId(glossLanguage), gloss, null);
			lexicon.Save();
		}
		#endregion

		#region word analyses
		/// <summary>Why a written analysis ("un- do -ing") is wrong, or null when it is right.</summary>
		public virtual string ValidateAnalysis(string project, string text) => Analyser(project).ValidateAnalysis(text);

		/// <summary>The lexemes of a written analysis, without glosses; throws when it is wrong.</summary>
		public virtual IEnumerable<JsonLexeme> ParseAnalysis(string project, string text) =>
			Analyser(project).ParseAnalysis(text).Select(l => new JsonLexeme { id = l.Id }).ToList();

		/// <summary>
		/// A word's analysis: of those entered, the one whose lexemes are the existing analysis's, else the last; with none, a
		/// guess when allowed; null when there is none.
		/// </summary>
		public virtual string GetWordAnalyses(string project, string word, IEnumerable<JsonLexeme> existingAnalysis, bool allowGuess)
		{
			ParatextLexicalAnalyser analyser = Analyser(project);
			var analyses = analyser.GetWordAnalyses(word).ToList();
			// Guesses are used only when no analysis was entered for the word.
			if (analyses.Count == 0 && allowGuess)
				analyses = analyser.GuessWordAnalyses(word).ToList();
			var ids = existingAnalysis?.Select(l => l.id).ToList();
			// Prefers the last analysis whose lexeme ids equal the existing ones, in order. With
			// no existing analysis, ids is null and the last analysis is taken.
			return (analyses.LastOrDefault(a => ids != null && a.Select(l => l.Id).SequenceEqual(ids)) ?? analyses.LastOrDefault())?.ToString();
		}

		public virtual IEnumerable<string> GetAllWordAnalyses(string project, string word) =>
			Analyser(project).GetWordAnalyses(word).Select(a => a.ToString()).ToList();

		public virtual void DeleteWordAnalysis(string project, string word, string analysis) => Analyser(project).RemoveWordAnalysis(word, analysis);

		/// <summary>Enters an analysis of a word; throws when it is wrong or doesn't split the word.</summary>
		public virtual void AddWordAnalysis(string project, string word, string analysis) => Analyser(project).AddWordAnalysis(word, analysis);
		#endregion

		#region device-only project state
		const string DeviceOnlyStatesFileName = "DeviceOnlyPersistedScrTextStates.json";

		/// <summary>What this device keeps of a project's view (a new state when it keeps nothing yet).</summary>
		public virtual DeviceOnlyPersistedScrTextState GetDeviceOnlyPersistedScrTextState(string project, ViewType viewType) =>
			ReadSettingsFile<DeviceOnlyPersistedScrTextState>(DeviceOnlyStatesFileName).TryGetValue(project + "/" + viewType, out var state)
				? state : new DeviceOnlyPersistedScrTextState();

		/// <summary>Keeps a project's view state on this device (in the app's settings folder).</summary>
		public virtual void SetDeviceOnlyPersistedScrTextState(string project, ViewType viewType, DeviceOnlyPersistedScrTextState state)
		{
			// The whole file is read and written again, so the other projects' and views' states
			// are kept.
			var states = ReadSettingsFile<DeviceOnlyPersistedScrTextState>(DeviceOnlyStatesFileName);
			states[project + "/" + viewType] = state;
			WriteSettingsFile(DeviceOnlyStatesFileName, states);
		}
		#endregion
	}
}
