/*
 * Presents a zipped lexical resource as scripture text and as a lexicon. Book USX files are parsed
 * into tokens and split into per-chapter lists, which GetText renders back to USFM. Before the
 * split, each linked word gets its source-language surface form and part of speech from the
 * matching BHS or GNT resource, and linked tokens that share the same targets get a joined phrase
 * text. Lexicon entries come from a lazily built dictionary keyed by the FormD-normalized lemma,
 * and semantic domains are loaded from the SDBG or SDBH domain XML. The other classes hold a
 * selected sense, a source word and the deserialized domain XML.
 */
using Newtonsoft.Json;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using Paratext.SourceLanguageTools;
using PtxUtils;
using PtxUtils.Xml;
using SIL.Extensions;
using SIL.Scripture;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Paratext.Marble
{
	public class MarbleScrText : ResourceScrText
	{
		/// <summary>
		/// The two domain files and the lemma XML are read through FileManager, so this resource
		/// must be constructed before any of the lexicon or token methods are used.
		/// </summary>
		public MarbleScrText(ProjectName name, IZippedResourcePasswordProvider passwordProvider)
			: base(name, RegistrationInfo.DefaultUser, passwordProvider, false, false, true)
		{
		}

		/// <summary>
		/// Builds USFM by walking either one chapter's tokens or the whole book's tokens. For
		/// example, a Verse token with value "3" becomes "\v 3 " and a CharacterEnd token "w"
		/// becomes "\w*".
		/// </summary>
		public override string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			MarbleBookTokens markerTokens = singleChapter ? GetChapterTokens(vref) : GetBookTokens(vref.BookNum);
			if (markerTokens == null)
				return "";

			StringBuilder sb = new StringBuilder(10000);

			foreach (MarbleToken marker in markerTokens.Tokens)
			{
				switch(marker.Type)
				{
					// Book identification is written only when the requested reference is in
					// chapter 1, so a chapter-3 request never starts with \id.
					case MarbleTokenType.Book:
						if (vref.ChapterNum == 1)
							sb.AppendFormat("\\id {0} ", marker.Value);
						break;
					case MarbleTokenType.Chapter:
						sb.AppendFormat("\\c {0} ", marker.Value);
						break;
					case MarbleTokenType.ParagraphStart:
					case MarbleTokenType.CharacterStart:
						sb.AppendFormat("\\{0} ", marker.Value);
						break;
					case MarbleTokenType.CharacterEnd:
						sb.AppendFormat("\\{0}*", marker.Value);
						break;
					case MarbleTokenType.Verse:
						sb.AppendFormat("\\v {0} ", marker.Value);
						break;
					case MarbleTokenType.PlainText:
					case MarbleTokenType.TextLink:
						sb.Append(marker.Value);
						break;
					// Note tokens carry an XML fragment, and this converts it to USFM. A fragment
					// that fails to parse contributes nothing.
					case MarbleTokenType.Note:
						sb.Append(GetNoteUsfm(marker.Value));
						break;
					case MarbleTokenType.Reference:
						sb.Append(marker.Value);
						break;
					default:
						break;
				}
			}

			return sb.ToString();
		}

		protected override string GetZipPath()
		{
			return Path.Combine(ScrTextCollection.ResourcesDirectory,
				MarbleDataAccess.GetResourceFileName(Name));
		}

		/// <summary>
		/// Only the exact value "T" counts, so a missing setting (read as "") gives false.
		/// </summary>
		public bool ReviewCompleted => Settings.GetSetting("ReviewCompleted", "") == "T";

		/// <summary>
		/// The result is cached only when it is non-null. For names other than SDBG and SDBH, or
		/// when the domain file is absent, null is returned and the lexicon scan runs again on the
		/// next call.
		/// </summary>
		public SemanticDomains GetSemanticDomains()
		{
			if (semanticDomains != null)
				return semanticDomains;

			var strongsInUse = new HashSet<string>();
			var subDomainOfMap = new Dictionary<string, EntryCodeRange>();
			foreach (Lexicon_Entry entry in GetLemmaDictionary().Values)
			{
				foreach (Lexicon_BaseForm form in entry.BaseForms)
				{
					foreach (Lexicon_LexicalMeaning meaning in form.LEXMeanings)
					{
						// Each domain is reduced to the text after its last '>' or ':', so
						// "Animals > Birds" is recorded as "Birds".
						foreach (string lexDomain in meaning.LEXDomains.Select(HebrewLexicalDomain.GetLookupLabel))
							strongsInUse.Add(lexDomain);

						if (Name == "SDBG")
						{
							// NB: in Greek both domain and subdomain strongs numbers identify bottom-level domains; ours are hierarchical
							strongsInUse.AddRange(meaning.LEXSubDomains);

							// For example, "012.34a" becomes "012.34", while a code that yields
							// nothing is not recorded against any subdomain.
							string lexEntryCode = RemoveNonDigitsAtEnd(meaning.LEXEntryCode);
							if (!string.IsNullOrWhiteSpace(lexEntryCode))
							{
								foreach (string subDomain in meaning.LEXSubDomains)
								{
									EntryCodeRange range;
									// The first code seen for a subdomain starts a new
									// EntryCodeRange, and every later code for that subdomain is
									// passed to UpdateRange.
									if (subDomainOfMap.TryGetValue(subDomain, out range))
										range.UpdateRange(lexEntryCode);
									else
										subDomainOfMap[subDomain] = new EntryCodeRange(lexEntryCode);
								}
							}
						}
					}
				}
			}

			if (Name == "SDBG" && FileManager.Exists(greekDomainsFile))
				semanticDomains = new SemanticDomains(FileManager.ReadAllText(greekDomainsFile), strongsInUse, subDomainOfMap);
			else if (Name == "SDBH" && FileManager.Exists(hebrewDomainsFile))
				semanticDomains = new SemanticDomains(FileManager.ReadAllText(hebrewDomainsFile), strongsInUse, subDomainOfMap);
			return semanticDomains;
		}

		/// <summary>
		/// The cache is keyed by BBBCCC. A miss parses the whole book, which fills every chapter it
		/// contains. A chapter absent from the file stays uncached and returns null, so each later
		/// request for it parses the book again.
		/// </summary>
		public MarbleBookTokens GetChapterTokens(VerseRef verseRef)
		{
			if (!cachedChapterTokens.TryGetValue(verseRef.BBBCCC, out MarbleBookTokens markerTokens))
			{
				LoadChaptersForBook(verseRef);
				markerTokens = cachedChapterTokens.ContainsKey(verseRef.BBBCCC) ? cachedChapterTokens[verseRef.BBBCCC] : null;
			}

			return markerTokens;
		}

		/// <summary>
		/// Collects the matching verse token and everything after it up to, but not including, the
		/// next verse token. After the last verse this runs to the end of the chapter. The match is
		/// an exact string comparison, so a verse token "3-4" is not found by verse "3". An empty
		/// list means there is no chapter or no matching verse.
		/// </summary>
		public List<MarbleToken> GetVerseTokens(VerseRef verseRef)
		{
			List<MarbleToken> tokens = new List<MarbleToken>();
			MarbleBookTokens chapterTokens = GetChapterTokens(verseRef);
			if (chapterTokens != null)
			{
				bool foundVerse = false;
				foreach (MarbleToken token in chapterTokens.Tokens)
				{
					if (foundVerse)
					{
						if (token.Type == MarbleTokenType.Verse)
							break;

						tokens.Add(token);
					}
					else if (token.Type == MarbleTokenType.Verse && token.Value == verseRef.Verse)
					{
						foundVerse = true;
						tokens.Add(token);
					}
				}
			}

			return tokens;
		}

		/// <summary>
		/// Starts at chapter 1, verse 0 and concatenates chapter lists until NextChapter fails or
		/// moves to another book. Missing chapters are skipped, so the result is never null but can
		/// be empty.
		/// </summary>
		public MarbleBookTokens GetBookTokens(int bookNum)
		{
			MarbleBookTokens bookTokens = new MarbleBookTokens(new List<MarbleToken>());

			VerseRef verseRef = new VerseRef(bookNum, 1, 0, Settings.Versification);
			do
			{
				MarbleBookTokens chapterTokens = GetChapterTokens(verseRef);
				if (chapterTokens != null)
					bookTokens.Tokens.AddRange(chapterTokens.Tokens);
			}
			while (verseRef.NextChapter() && verseRef.BookNum == bookNum);

			return bookTokens;
		}

		/// <summary>
		/// A word reference has exactly 14 characters. The first nine are a BBBCCCVVV number in the
		/// original versification, and the last five are the word index used in AddSourceWords. For
		/// example, "040001002" followed by five more digits means book 40, chapter 1, verse 2,
		/// mapped into this project's versification.
		/// </summary>
		public MarbleToken FindToken(string wordRef)
		{
			if (wordRef?.Length != 14 || !int.TryParse(wordRef.Substring(0, 9), out int bbbccccvvv))
				return null;
			
			VerseRef verseRef = new VerseRef(bbbccccvvv, ScrVers.Original);
			verseRef.ChangeVersification(Settings.Versification);
			return FindToken(verseRef, wordRef);
		}

		public MarbleToken FindToken(VerseRef vref, string wordRef)
		{
			MarbleBookTokens markerTokens = GetChapterTokens(vref);
			// TargetLinks is a semicolon-separated string, so this is a substring test. The first
			// link token in the chapter that contains the reference wins.
			return markerTokens?.Tokens.FirstOrDefault(t => t.Type == MarbleTokenType.TextLink && (t.TargetLinks?.Contains(wordRef)??false));
		}

		public static SourceWord FindSourceWord(string wordRef)
		{
			// The first three characters give the book number, which selects the BHS or GNT
			// resource through GetSourceWords.
			if ((wordRef?.Length??0) < 14 || !int.TryParse(wordRef.Substring(0,3), out int bookNum))
				return null;

			return GetSourceWords(bookNum).TryGetValue(wordRef, out SourceWord sourceWord) ? sourceWord : null;
		}

		public Lexicon_Entry GetEntry(string lemma)
		{
			// Dictionary keys are FormD-normalized, so the lemma must be normalized the same way
			// to match.
			return GetLemmaDictionary().TryGetValue(lemma.Normalize(NormalizationForm.FormD), out var entry) ? entry : null;
		}

		/// <summary>
		/// An exact key match returns just that one entry. Otherwise every key containing the
		/// search term matches, in dictionary order. Transliteration keys are not normalized, so
		/// the term is only normalized for lemma searches.
		/// </summary>
		public List<Lexicon_Entry> FindMatchingEntries(string searchTerm, bool useTransliteration)
		{
			if (!useTransliteration)
				searchTerm = searchTerm.Normalize(NormalizationForm.FormD);

			List<Lexicon_Entry> matches = new List<Lexicon_Entry>();

			var searchDictionary = useTransliteration ? GetTransliterationDictionary() : GetLemmaDictionary();
			if (searchDictionary.TryGetValue(searchTerm, out var exactMatch))
				matches.Add(exactMatch);
			else
			{
				foreach(var kvp in searchDictionary.Where(kvp => kvp.Key.Contains(searchTerm)))
					matches.Add(kvp.Value);
			}
			return matches;
		}

		public List<SelectedSense> FindDomainEntries(SemanticDomain domain)
		{
			var senses = new List<SelectedSense>();
			foreach (Lexicon_Entry entry in GetLemmaDictionary().Values)
			{
				for (int homographIndex = 0; homographIndex < entry.BaseForms.Count; homographIndex++)
				{
					Lexicon_BaseForm form = entry.BaseForms[homographIndex];
					for (int senseIndex = 0; senseIndex < form.LEXMeanings.Count; senseIndex++)
					{
						Lexicon_LexicalMeaning meaning = form.LEXMeanings[senseIndex];
						List<string> domains = meaning.LEXDomains;
						// In SDBG a non-empty subdomain list replaces the domain list for
						// matching, because subdomains there name bottom-level domains too.
						if (Name == "SDBG" && meaning.LEXSubDomains != null && meaning.LEXSubDomains.Count() > 0)
							domains = meaning.LEXSubDomains;
						if (domains != null && domains.Any(d => domain.InDomain(d)))
							senses.Add(new SelectedSense(entry, homographIndex, senseIndex));
					}
				}
			}
			return senses;
		}

		/// <summary>
		/// Only chapter tokens are cleared. Lexicon, transliteration and source-word caches stay
		/// loaded.
		/// </summary>
		public void ClearCachedTokens()
		{
			cachedChapterTokens.Clear();
		}

		/// <summary>
		/// A code ending in a digit is returned unchanged. Otherwise the leading run of digits and
		/// dots is kept, so "1.2b" gives "1.2" and "a1b" gives "".
		/// </summary>
		public static string RemoveNonDigitsAtEnd(string code)
		{
			if (string.IsNullOrEmpty(code))
				return code;

			if (char.IsDigit(code.Last()))
				return code;

			int i;
			for (i = 0; char.IsDigit(code[i]) || code[i] == '.'; i++)
			{ }
			return code.Substring(0, i);
		}

		/// <summary>
		/// Double-checked locking on a static lock, so concurrent first calls load the XML once. A
		/// read failure is traced and an empty dictionary is cached, so it is not retried.
		/// </summary>
		private Dictionary<string, Lexicon_Entry> GetLemmaDictionary()
		{
			if (cachedLemmaToEntry != null)
				return cachedLemmaToEntry;

			lock (lexiconMutex)
			{
				if (cachedLemmaToEntry != null)
					return cachedLemmaToEntry;

				Lexicon_Main lemmaDictionary = null;
				try
				{
					if (Platform.IsAndroid)
					{
						using (TextReader reader = FileManager.OpenFileForRead(Name + ".XML"))
						{
							lemmaDictionary = MarbleDataAccess.LemmaDictionaryXmlParallelDeserializer.FromTextReader(reader);
						}
					}
					else
					{
						lemmaDictionary = FileManager.GetXml<Lexicon_Main>(Name + ".XML");
					}
				}
				catch (Exception e)
				{
					Trace.TraceError($"Unable to read Marble dictionary {Name}: {e}");
				}

				if (lemmaDictionary != null)
				{
					// Remove any duplicates
					var dupGroups = lemmaDictionary.GroupBy(e => e.Lemma.Normalize(NormalizationForm.FormD))
						.Where(g => g.Count() > 1).ToList();
					if (dupGroups.Count > 0)
					{
						foreach (var g in dupGroups)
							Trace.TraceError($"Duplicate key in {Name}: {g.Key}");
						var dupKeys = new HashSet<string>(dupGroups.Select(g => g.Key));
						lemmaDictionary.RemoveAll(e => dupKeys.Contains(e.Lemma.Normalize(NormalizationForm.FormD)));
						foreach (var g in dupGroups)
							lemmaDictionary.Add(g.First());
					}
				}

				var lemmaToEntry = lemmaDictionary?.ToDictionary(e => e.Lemma.Normalize(NormalizationForm.FormD)) ?? new Dictionary<string, Lexicon_Entry>();
				if (lemmaDictionary != null)
				{
					foreach (var entry in lemmaDictionary)
					{
						// Alternate lemmas are added only when the key is free. Main lemmas, and
						// alternates of earlier entries, therefore take precedence.
						foreach (var alternateLemma in entry.AlternateLemmas)
						{
							string normalizedLemma = alternateLemma.Normalize(NormalizationForm.FormD);
							if (!lemmaToEntry.ContainsKey(normalizedLemma))
								lemmaToEntry[normalizedLemma] = entry;
						}
					}
				}
				return cachedLemmaToEntry = lemmaToEntry;
			}
		}

		/// <summary>
		/// Built without the lexicon lock from every key of the lemma dictionary, including
		/// alternate lemmas. SDBH uses Hebrew transliteration, and any other name uses Greek. When
		/// two keys transliterate alike, the later one overwrites the earlier.
		/// </summary>
		private Dictionary<string, Lexicon_Entry> GetTransliterationDictionary()
		{
			if (cachedTransliterationToEntry != null)
				return cachedTransliterationToEntry;

			Dictionary<string, Lexicon_Entry> lemmaDictionary = GetLemmaDictionary();
			Func<string, string> fHBReplaceTransliterations;
			if (Name == "SDBH")
			{
				fHBReplaceTransliterations = modTransliteration.HebrewTrans;
			}
			else
			{
				fHBReplaceTransliterations = modTransliteration.GreekTrans;
			}

			var transliterationToEntry = new Dictionary<string, Lexicon_Entry>();
			foreach (var kvp in lemmaDictionary)
				transliterationToEntry[fHBReplaceTransliterations(kvp.Key)] = kvp.Value;

			return cachedTransliterationToEntry = transliterationToEntry;
		}

		/// <summary>
		/// Static, so one lock guards lexicon loading for every instance.
		/// </summary>
		private static readonly object lexiconMutex = new object();
		private Dictionary<string, Lexicon_Entry> cachedLemmaToEntry;
		private Dictionary<string, Lexicon_Entry> cachedTransliterationToEntry;
		/// <summary>
		/// Keyed by the BBBCCC value of each chapter.
		/// </summary>
		private Dictionary<int, MarbleBookTokens> cachedChapterTokens = new Dictionary<int, MarbleBookTokens>();
		/// <summary>
		/// Keyed by book number. It is filled on the BHS or GNT research project instance, not on
		/// the lexicon instance.
		/// </summary>
		private Dictionary<int, Dictionary<string, SourceWord>> cachedSourceWords = new Dictionary<int, Dictionary<string, SourceWord>> ();

		private const string greekDomainsFile = "SDBG-DOMAINS1.XML";
		private const string hebrewDomainsFile = "SDBH-DOMAINS1.XML";
		private SemanticDomains semanticDomains = null;

		/// <summary>
		/// Expects a file named by the book id with ".usx". Source words and phrase text are
		/// attached to the full token list before it is split, and because the chapter lists share
		/// those token objects, the data carries over.
		/// </summary>
		private void LoadChaptersForBook(VerseRef verseRef)
		{
			string markerFileName = verseRef.Book + ".usx";
			if (!FileManager.Exists(markerFileName))
				return;

			try
			{
				MarbleDataParser parser = new MarbleDataParser(FileManager.ReadAllText(markerFileName));
				AddSourceWords(verseRef.BookNum, parser.Tokens);
				AddPhraseText(parser.Tokens);

				VerseRef chapterRef = new VerseRef(verseRef.BookNum, 1, 0);
				var chapterTokens = new List<MarbleToken>();
				foreach(var marker in parser.Tokens)
				{
					// We assume a new chapter is the first verse in the list (verse 1)
					if (marker.Type == MarbleTokenType.Chapter && marker.Value != "1")
					{
						cachedChapterTokens[chapterRef.BBBCCC] = new MarbleBookTokens(chapterTokens);
						chapterTokens = new List<MarbleToken>();
						chapterRef.Chapter = marker.Value;
					}

					chapterTokens.Add(marker);
				}
				if (chapterTokens.Count > 0)
					cachedChapterTokens[chapterRef.BBBCCC] = new MarbleBookTokens(chapterTokens);
			}
			catch(Exception e)
			{
				// Chapters stored before the exception stay cached.
				Trace.TraceError("Error process USX for {0}: {1}", verseRef.Book, e);
			}
		}

		/// <summary>
		/// References missing from the source words are skipped. The first found sets the text and
		/// part of speech. Each later one appends its word and turns the part of speech into
		/// "phrase".
		/// </summary>
		private void AddSourceWords(int bookNum, List<MarbleToken> tokens)
		{
			var sourceWords = GetSourceWords(bookNum);
			foreach (MarbleToken token in tokens.Where(t => t.Type == MarbleTokenType.TextLink))
			{
				string[] refs = token.TargetLinks.Split(';');

				bool firstSourceWord = true;
				int newRefIndex = -1, prevRefIndex = -1;
				foreach (string sourceTokenRef in refs)
				{
					if (sourceWords.TryGetValue(sourceTokenRef, out var sourceWord))
					{
						// Characters 9 to 13 of the reference give the word index. With a previous
						// index of 10, a new index of 12 joins with a space, while 14 joins with "
						// … ".
						newRefIndex = int.Parse(sourceTokenRef.Substring(9, 5));
						if (firstSourceWord)
						{
							token.SourceText = sourceWord.Word;
							token.PartOfSpeech = sourceWord.POS;
							firstSourceWord = false;
						}
						else
						{
							// We'll use ellipsis between non-adjacent words
							string sep = (newRefIndex > prevRefIndex + 2) ? " … " : " ";
							token.SourceText += $"{sep}{sourceWord.Word}";
							token.PartOfSpeech = "phrase";
						}

						prevRefIndex = newRefIndex;
					}
				}
			}
		}

		/// <summary>
		/// Old Testament books use the "BHS" research project and others use "GNT". If that project
		/// is unavailable, a fresh empty dictionary is returned and nothing is cached.
		/// </summary>
		private static Dictionary<string, SourceWord> GetSourceWords(int bookNum)
		{
			var resourceName = Canon.IsBookOT(bookNum) ? "BHS" : "GNT";
			var researchProject = MarbleDataAccess.Default.GetResearchProject(resourceName);
			return researchProject?.GetSourceWordsFromResource(bookNum) ??
				new Dictionary<string, SourceWord>();
		}

		/// <summary>
		/// Loads every Word element of the book once per book. A missing file returns an empty
		/// dictionary without caching it. A parse error caches whatever was read before it. A
		/// repeated refid keeps the last one read.
		/// </summary>
		private Dictionary<String, SourceWord> GetSourceWordsFromResource(int bookNum)
		{ 
			if (cachedSourceWords.TryGetValue (bookNum, out var sourceWords))
				return sourceWords;

			sourceWords = new Dictionary<string, SourceWord>();
			string sourceFileName = $"{Canon.BookNumberToId(bookNum)}.xml";
			if (!FileManager.Exists (sourceFileName))
				return sourceWords;

			try
			{
				// The part-of-speech attribute differs: "tag" for BHS and "simpletag" otherwise.
				string posAttribute = Name == "BHS" ? "tag" : "simpletag";
				string sourceWordsStr = FileManager.ReadAllText(sourceFileName);
				XDocument doc = XDocument.Parse(sourceWordsStr);
				foreach (XElement wordData in doc.Descendants("Word"))
				{
					string refId = wordData.GetAttribute("refid");
					string surface = wordData.GetAttribute("surface");
					string pos = wordData.GetAttribute(posAttribute);
					// We currently load the entire book's words into the cache
					sourceWords[refId] = new SourceWord(surface, pos);
				}
			}
			catch(Exception e)
			{
				Trace.TraceError("Error getting source words from {0}: {1}", sourceFileName, e);
			}
			cachedSourceWords[bookNum] = sourceWords;
			return sourceWords;
		}

		/// <summary>
		/// Link tokens with identical TargetLinks inside one verse are treated as one split phrase.
		/// For example, tokens "A", then "B", then "C" sharing links all end with PhraseText "A … B
		/// … C", because each new one extends the first token's accumulated text.
		/// </summary>
		private void AddPhraseText(List<MarbleToken> tokens)
		{
			// We track and combine phrase markers via TargetLinks.
			var prevPhraseIndexes = new Dictionary<string, List<int>>();
			for(int i = 0; i < tokens.Count; i++)
			{
				MarbleToken token = tokens[i];
				if (token.Type == MarbleTokenType.TextLink)
				{
					if (prevPhraseIndexes.TryGetValue(token.TargetLinks, out var indexes))
					{
						// We'll connect this phrase to the earlier one(s) so they can all be found
						MarbleToken startToken = tokens[indexes[0]];
						string phraseText = $"{startToken.PhraseText ?? startToken.Value} … {token.Value}";
						indexes.Add(i);
						foreach (int index in indexes)
							tokens[index].PhraseText = phraseText;
					}
					else
					{
						indexes = new List<int>();
						indexes.Add(i);
						prevPhraseIndexes[token.TargetLinks] = indexes;
					}
				}
				else if (token.Type == MarbleTokenType.Chapter || token.Type == MarbleTokenType.Verse)
				{
					// No phrasing across chapter and verse boundaries
					prevPhraseIndexes.Clear();
				}
			}
		}

		/// <summary>
		/// Writes the note's style and caller, then each char child. Any other child, including
		/// bare text directly in the note, is dropped. It closes with the style plus '*', so style
		/// "f" gives "\f + … \f*". Any exception yields "".
		/// </summary>
		private string GetNoteUsfm(string noteXml)
		{
			var noteUsfm = new StringBuilder();
			try
			{
				XElement noteElem = XElement.Parse(noteXml);
				noteUsfm.AppendFormat("\\{0} {1}", noteElem.GetAttribute("style"), noteElem.GetAttribute("caller"));
				foreach (var charElem in noteElem.Elements())
				{
					if (charElem.Name != "char")
						continue;

					// Prevents running the caller into the next marker while avoiding a doubled
					// space.
					if (noteUsfm[noteUsfm.Length - 1] != ' ')
						noteUsfm.Append(' ');

					noteUsfm.Append(GetCharUsfm(charElem));
				}
				noteUsfm.AppendFormat("\\{0}*", noteElem.GetAttribute("style"));
			}
			catch(Exception)
			{
				return "";
			}
			return noteUsfm.ToString();
		}

		/// <summary>
		/// Only styles starting with '+' get a closing marker, such as "\+w text\+w*". Other char
		/// styles are left open until the next marker.
		/// </summary>
		private static string GetCharUsfm(XElement charElement)
		{
			var charUsfm = new StringBuilder();
			string style = charElement.GetAttribute("style");
			charUsfm.AppendFormat("\\{0} ", style);
			foreach (var child in charElement.Nodes())
				charUsfm.Append(FormatCharacterChild(child));
			if (style.StartsWith("+"))
				charUsfm.AppendFormat("\\{0}*", style);
			return charUsfm.ToString();
		}

		/// <summary>
		/// A ref element contributes only its inner text, and a char element recurses. Any other
		/// node, including text, contributes its ToString result, which is its XML form.
		/// </summary>
		private static string FormatCharacterChild(XNode childNode)
		{
			XElement childElement = childNode as XElement;
			if (childElement?.Name == "ref")
				return childElement.Value;
			if (childElement?.Name == "char")
				return GetCharUsfm(childElement);
			return childNode.ToString();
		}
	}

	public class SourceWord
	{
		/// <summary>
		/// Removes the Hebrew code points U+0591–U+05AF, U+05BD and U+05C3 from the surface text
		/// before storing it.
		/// </summary>
		public SourceWord(string word, string pos)
		{
			Word = regexCants.Replace(word, "");
			POS = pos;
		}

		public string Word { get; }
		public string POS { get; }

		private static readonly Regex regexCants = new Regex(@"[\u0591-\u05AF\u05BD\u05C3]",
			RegexOptions.Compiled);
	}

	/// <summary>
	/// Identifies one sense by entry, index into BaseForms and index into that form's LEXMeanings.
	/// The properties index into the entry on every access, so an out-of-range index throws there
	/// rather than in the constructor.
	/// </summary>
	public class SelectedSense
	{
		private Lexicon_Entry entry;
		private int homographIndex;
		private int senseIndex;

		public SelectedSense(Lexicon_Entry entry, int homographIndex, int senseIndex)
		{
			this.entry = entry;
			this.homographIndex = homographIndex;
			this.senseIndex = senseIndex;
		}

		public string Lemma => entry.Lemma;

		public Lexicon_Entry Entry => entry;

		public int HomographIndex => homographIndex;

		public int SenseIndex => senseIndex;

		public Lexicon_BaseForm BaseForm => entry.BaseForms[homographIndex];

		public Lexicon_LexicalMeaning Sense => entry.BaseForms[homographIndex].LEXMeanings[senseIndex];

		public string SenseReference => GetReferenceStr(entry, homographIndex, senseIndex);

		/// <summary>
		/// Builds a 1-based suffix only when needed to tell senses apart. One form with three
		/// meanings and sense 1 gives " -2". One form with one meaning gives "". Several forms,
		/// where form 1 has two meanings, give " 2-1" for (1, 0). A form with a single meaning
		/// among several gives " 2".
		/// </summary>
		public static string GetReferenceStr(Lexicon_Entry entry, int homographIndex, int senseIndex)
		{
			if (entry.BaseForms.Count == 1)
			{
				if (entry.BaseForms[0].LEXMeanings.Count != 1)
					return string.Format(" -{0}", senseIndex + 1);
			}
			else if (entry.BaseForms[homographIndex].LEXMeanings.Count != 1)
			{
				return string.Format(" {0}-{1}", homographIndex + 1, senseIndex + 1);
			}
			else
			{
				return string.Format(" {0}", homographIndex + 1);
			}
			return "";
		}

		public override string ToString()
		{
			// Indexes here are zero-based, unlike the suffix from GetReferenceStr.
			return string.Format("{0}:{1}:{2}", entry.Lemma, homographIndex, senseIndex);
		}
	}

	[Serializable]
	[XmlRoot("Domains")]
	public class HebrewLexicalDomains
	{
		[XmlElement("SemanticDomain", typeof(HebrewLexicalDomain))]
		public List<HebrewLexicalDomain> SemanticDomains;
	}

	/// <summary>
	/// These classes allow us to deserialize the XML that describes the domains project
	/// </summary>
	[Serializable]
	public class HebrewLexicalDomain : SemanticDomain
	{
		/// <summary>
		/// Parent, child and entry data are not read from the XML. They are filled after
		/// deserialization through SetValues and AddChildDomain.
		/// </summary>
		private List<HebrewLexicalDomain> childDomains = new List<HebrewLexicalDomain>();
		private HebrewLexicalDomain parentDomain;
		private bool hasEntries;

		[XmlArrayItem("SemanticDomainLocalization")]
		public List<HebrewDomainLocalization> SemanticDomainLocalizations;
		public string Level;
		public string Code;

		// This one keeps track of the LookupLabel, which normalizes the displayed value so we
		//  can look it up in the XML that holds the glosses in Hebrew dictionaries
		internal string LookupLabel;

		#region IDomain implementation
		[XmlIgnore]
		public SemanticDomain Parent => parentDomain;

		[XmlIgnore]
		public bool HasSubDomains => childDomains.Count > 0;

		public bool HasEntries => hasEntries;

		[XmlIgnore]
		public string Prefix => Code;

		[XmlIgnore]
		public string DomainId => Code;

		/// <summary>
		/// An unset LookupLabel is null and never matches, because GetLookupLabel always returns a
		/// string.
		/// </summary>
		public bool InDomain(string domainId)
		{
			return LookupLabel == GetLookupLabel(domainId);
		}

		public string GetDisplayName(string languageId)
		{
			return NetLoc.Localizer.GetBestLocalization(SemanticDomainLocalizations, languageId,
				l => l.LanguageCode).Label;
		}

		public IEnumerable<SemanticDomain> GetSubDomains()
		{
			return childDomains;
		}
		#endregion
		internal void SetValues(HebrewLexicalDomain parentDomain, bool hasEntries)
		{
			this.parentDomain = parentDomain;
			this.hasEntries = hasEntries;
		}

		internal void AddChildDomain(HebrewLexicalDomain chiidDomain)
		{
			childDomains.Add(chiidDomain);
		}

		/// <summary>
		/// Splits on '&gt;' and ':' and keeps the trimmed last part, so "1.2: Speech" gives
		/// "Speech". Without a separator, the whole trimmed string is returned.
		/// </summary>
		internal static string GetLookupLabel(string domainId)
		{
			string[] parts = domainId.Split('>', ':');
			return parts[parts.Length - 1].Trim();
		}
	}

	[Serializable]
	public class HebrewDomainLocalization
	{
		/// <summary>
		/// Serialized as an attribute, while the remaining fields are child elements.
		/// </summary>
		[XmlAttribute]
		public string LanguageCode;
		public string Label;
		public string Description;
		public string Opposite;
		public string Comment;
	}

	[Serializable]
	[XmlRoot("Domains")]
	public class SemanticLexicalDomains
	{
		[XmlElement("SemanticDomain", typeof(SemanticLexicalDomain))]
		public List<SemanticLexicalDomain> SemanticDomains;
	}

	/// <summary>
	/// These classes allow us to deserialize the XML that describes the domains project
	/// </summary>
	[Serializable]
	public class SemanticLexicalDomain : SemanticDomain
	{
		private List<SemanticLexicalDomain> childDomains = new List<SemanticLexicalDomain>();
		private SemanticLexicalDomain parentDomain;
		private bool hasEntries;

		[XmlArrayItem("SemanticDomainLocalization")]
		public List<SemanticDomainLocalization> SemanticDomainLocalizations;

		public string Level;
		public string Code;

		// This one keeps track of the LookupLabel, which normalizes the displayed value so we
		//  can look it up in the XML that holds the glosses in Hebrew dictionaries
		internal string LookupLabel;

		/// <summary>
		/// Holds the span of entry codes collected for this domain. It is not part of the XML.
		/// </summary>
		[XmlIgnore]
		internal EntryCodeRange DomainRangeCode;

		#region IDomain implementation
		[XmlIgnore]
		public SemanticDomain Parent => parentDomain;

		[XmlIgnore]
		public bool HasSubDomains => childDomains.Count > 0;

		public bool HasEntries => hasEntries;

		[XmlIgnore]
		public string Prefix => Code;

		[XmlIgnore]
		public string DomainId => Code;

		/// <summary>
		/// Empty when no entry codes were collected for this domain.
		/// </summary>
		[XmlIgnore]
		public string DomainRange => DomainRangeCode == null ? "" : DomainRangeCode.ToString();
		public bool InDomain(string domainId)
		{
			return LookupLabel == GetLookupLabel(domainId);
		}

		public string GetDisplayName(string languageId)
		{
			return NetLoc.Localizer.GetBestLocalization(SemanticDomainLocalizations, languageId,
				l => l.LanguageCode).Label;
		}

		public IEnumerable<SemanticDomain> GetSubDomains()
		{
			return childDomains;
		}
		#endregion
		internal void SetValues(SemanticLexicalDomain parentDomain, bool hasEntries)
		{
			this.parentDomain = parentDomain;
			this.hasEntries = hasEntries;
		}

		internal void AddChildDomain(SemanticLexicalDomain chiidDomain)
		{
			childDomains.Add(chiidDomain);
		}

		/// <summary>
		/// Same rule as the Hebrew version: the trimmed text after the last '&gt;' or ':'.
		/// </summary>
		internal static string GetLookupLabel(string domainId)
		{
			string[] parts = domainId.Split('>', ':');
			return parts[parts.Length - 1].Trim();
		}
	}
	[Serializable]
	public class SemanticDomainLocalization
	{
		[XmlAttribute]
		public string LanguageCode;
		public string Label;
		public string Description;
		public string Opposite;
		public string Comment;
	}
}
