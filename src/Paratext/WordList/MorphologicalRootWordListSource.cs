/*
 * Lists words that the morphology cannot yet account for. Load runs GetWords over the occurrence
 * keys and keeps the result sorted. A word qualifies when it has no existing analysis and none of
 * its guessed analyses is accepted. A guess is accepted when it has a root prefix or suffix, and
 * any prefix or suffix string it carries must already appear among the existing analyses of the
 * given words. GetWordsNoLongerInList reruns the same test to find listed words that would now
 * drop out.
 */
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Checking.Spelling;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Linguistics;
using Paratext.Data.Words;
using Paratext.LexicalContracts;

namespace Paratext.WordList
{
    public class MorphologicalRootWordListSource : WordListSource
    {
        #region Member Variables
        ScrText scrText;
        readonly ParatextLexicalAnalyser lexicalAnalyser;
        readonly List<string> words = new List<string>();
        #endregion

        #region Constructor
        public MorphologicalRootWordListSource(ParatextLexicalAnalyser lexicalAnalyser)
        {
            this.lexicalAnalyser = lexicalAnalyser;
        }
        #endregion

        #region IWordListSource implementation
        public Dictionary<string, WordOccurrences> Load(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs)
        {
            this.scrText = scrText;
            words.Clear();

            words.AddRange(GetWords(wordOccs));
            words.Sort();

            return wordOccs;
        }

        /// <summary>
        /// Except yields a distinct set difference and runs lazily, so GetWords and its analyser
        /// calls happen only when the result is enumerated.
        /// </summary>
        public IEnumerable<string> GetWordsNoLongerInList(Dictionary<string, WordOccurrences> wordOccs)
        {
            return words.Except(GetWords(wordOccs));
        }

        private IEnumerable<string> GetWords(Dictionary<string, WordOccurrences> wordOccs)
        {
            // First pass: joins each existing analysis's root-prefix lexemes, and separately its
            // root-suffix lexemes, and records the non-empty strings as combinations already
            // known.
            HashSet<string> prefixesFound = new HashSet<string>();
            HashSet<string> suffixesFound = new HashSet<string>();
            foreach (string word in wordOccs.Keys)
            {
                foreach (WordAnalysis analysis in lexicalAnalyser.GetWordAnalyses(word))
                {
                    string prefix = string.Join("", analysis.Where(lex => lex.Type == LexemeType.RootPrefix));
                    if (!string.IsNullOrEmpty(prefix))
                        prefixesFound.Add(prefix);
                    string suffix = string.Join("", analysis.Where(lex => lex.Type == LexemeType.RootSuffix));
                    if (!string.IsNullOrEmpty(suffix))
                        suffixesFound.Add(suffix);
                }
            }

            // Only include words that don't already have a morphological analysis.
            return wordOccs.Keys.Where(word => !lexicalAnalyser.GetWordAnalyses(word).Any() &&
                !AcceptAnalysis(lexicalAnalyser.GuessWordAnalyses(word), prefixesFound, suffixesFound));
        }

        /// <summary>
        /// Returns true at the first guess that carries a root prefix or suffix. A guess whose
        /// non-empty prefix or suffix string was not seen in the first pass is skipped. Example:
        /// with known prefixes {un}, a guess with prefix un is accepted, so the word leaves the
        /// list; a guess with prefix re is skipped.
        /// </summary>
        private bool AcceptAnalysis(IEnumerable<WordAnalysis> analysis, HashSet<string> prefixes, HashSet<string> suffixes)
        {
            bool hasAnalysis = false;
            bool hasRoot = false;
            foreach (WordAnalysis individualAnalysis in analysis)
            {
                hasAnalysis = true;
                // If either set is null, the seen-combination test is skipped and any guess with a
                // root prefix or suffix counts.
                if (prefixes != null && suffixes != null)
                {
                    string prefix = string.Join("", individualAnalysis.Where(lex => lex.Type == LexemeType.RootPrefix));
                    string suffix = string.Join("", individualAnalysis.Where(lex => lex.Type == LexemeType.RootSuffix));
                    if ((!string.IsNullOrEmpty(prefix) && !prefixes.Contains(prefix)) ||
                        (!string.IsNullOrEmpty(suffix) && !suffixes.Contains(suffix)))
                    {
                        continue;
                    }
                }
                if (individualAnalysis.Any(lexeme => lexeme.Type == LexemeType.RootPrefix ||
                    lexeme.Type == LexemeType.RootSuffix))
                {
                    hasRoot = true;
                    break;
                }
            }
            return hasAnalysis && hasRoot;
        }

        public List<string> Words { get { return words; } }

        public bool HasMoreResults { get { return false; } }

        public bool Sortable { get { return false; } }

        public ISpellingStatuses GetSpellingStatuses()
        {
            // Reads the statuses on each call, from the project stored by Load.
            return SpellingStatuses.Get(scrText);
        }

        public List<string> GetMoreResults(System.Func<string, bool> acceptWord = null)
        {
            throw new System.NotSupportedException();
        }

        public string Title
        {
            get { return Localizer.Str("Spell Check by Morphology"); }
        }

        public Dictionary<string, SpellingResult> SpellingResults { get { return null; } }
        #endregion
    }
}
