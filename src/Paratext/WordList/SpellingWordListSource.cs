/*
 * Builds a spell-check word list from a SpellingEngine of a chosen kind. The constructor picks the
 * engine factory and its localized label. Load creates the engine for the project, records its
 * initial results and asks for a first batch, and later GetMoreResults calls add further batches.
 * Each result is kept both in Words, in arrival order, and in SpellingResults keyed by word.
 */
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Checking.Spelling;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Linguistics;
using Paratext.Data.Words;

namespace Paratext.WordList
{
    public class SpellingWordListSource : WordListSource
    {
        #region Member Variables
        SpellingEngine spellingEngine;
        Dictionary<string, SpellingResult> spellingResults;
        List<string> words;
        bool hasMoreResults;
        readonly string engineType;
        readonly CreateSpellingEngineDelegate createDelegate;
        #endregion

        /// <summary>
        /// Has the signature of the engine factory methods chosen in the constructor, so Load can
        /// build every engine kind the same way.
        /// </summary>
        private delegate SpellingEngine CreateSpellingEngineDelegate(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs,
            ParatextLexicalAnalyser lexicalAnalyser, ISpellingStatuses spellingStatuses);

        #region IWordListSource implementation
        public SpellingWordListSource()
            : this(SpellingEngine.EngineTypes.AllChecks)
        { }

        public SpellingWordListSource(SpellingEngine.EngineTypes type)
        {
            switch (type)
            {
                // Types without their own case fall through to the all-checks engine and label.
                default:
                case SpellingEngine.EngineTypes.AllChecks:
                    createDelegate = SpellingEngine.CreateDefaultSpellingEngine;
                    engineType = Localizer.Str("All Checks");
                    break;

                case SpellingEngine.EngineTypes.CommonTypos:
                    createDelegate = SpellingEngine.CreateCommonTyposSpellingEngine;
                    engineType = Localizer.Str("Common Typos");
                    break;

                case SpellingEngine.EngineTypes.DiacriticErrors:
                    createDelegate = SpellingEngine.CreateDiacriticErrorsSpellingEngine;
                    engineType = Localizer.Str("Diacritic Errors");
                    break;

                case SpellingEngine.EngineTypes.MissingCapitals:
                    createDelegate = SpellingEngine.CreateMissingCapitalsSpellingEngine;
                    engineType = Localizer.Str("Missing Capitals");
                    break;

                case SpellingEngine.EngineTypes.SingleCharacterTypos:
                    createDelegate = SpellingEngine.CreateSingleCharacterTypoSpellingEngine;
                    engineType = Localizer.Str("Single Character Typos");
                    break;

                case SpellingEngine.EngineTypes.UnknownMorphology:
                    createDelegate = SpellingEngine.CreateUnknownMorphologySpellingEngine;
                    engineType = Localizer.Str("Unknown Morphology");
                    break;

                case SpellingEngine.EngineTypes.UnusualLetterCombinations:
                    createDelegate = SpellingEngine.CreateUnusualLetterComboSpellingEngine;
                    engineType = Localizer.Str("Unusual Letter Combinations");
                    break;
            }
        }

        public Dictionary<string, WordOccurrences> Load(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs)
        {
            if (LoadWithoutInitial(scrText, wordOccs))
            {
                AddSpellingResults(spellingEngine.GetInitialResults());
                GetMoreResults();
            }
            return wordOccs;
        }

        /// <summary>
        /// Makes fresh result stores and a new engine for the project without fetching any results,
        /// so a caller using it alone must call GetMoreResults to fill the list. It returns true in
        /// every case, which lets Load go on.
        /// </summary>
        public bool LoadWithoutInitial(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs)
        {
            ParatextLexicalAnalyser analyser = ParatextLexicalAnalyser.Get(scrText, false);
            spellingResults = new Dictionary<string, SpellingResult>();
            words = new List<string>();

            ISpellingStatuses ss = SpellingStatuses.Get(scrText);
            spellingEngine = createDelegate(scrText, wordOccs, analyser, ss);
            spellingResults.Clear();

            return true;
        }

        private void AddSpellingResults(IEnumerable<SpellingResult> results)
        {
            foreach (SpellingResult sr in results)
            {
                // Dictionary.Add throws on a repeated key, so the engine must never return the
                // same word twice across the initial results and the batches.
                spellingResults.Add(sr.Word, sr);
                words.Add(sr.Word);
            }
        }

        public List<string> Words { get { return words; } }

        public bool HasMoreResults { get { return hasMoreResults; } }

        /// <summary>
        /// The list counts as sortable only once no further batches are expected, because later
        /// batches are appended at the end.
        /// </summary>
        public bool Sortable { get { return !hasMoreResults; } }

        public ISpellingStatuses GetSpellingStatuses()
        {
            // The engine itself serves as the spelling statuses, so Load must run first.
            return spellingEngine;
        }

        /// <summary>
        /// Gets all known words, whether the spelling engine says they are correct or incorrect
        /// </summary>
        public HashSet<string> GetAllKnownWords()
        {
            return spellingEngine.GetAllKnownWords();
        }

        public List<string> GetMoreResults(System.Func<string, bool> acceptWord = null)
        {
            // Asks the engine with a count of 8 and treats a full batch as a sign that more may
            // follow: 8 results set HasMoreResults, 5 clear it. Only this batch's words are
            // returned, while Words gathers every batch.
            List<SpellingResult> results = spellingEngine.GetMoreResults(8, acceptWord);
            hasMoreResults = results.Count >= 8;
            AddSpellingResults(results);
            return results.Select(sr => sr.Word).ToList();
        }

        public string Title
        {
            get { return string.Format(Localizer.Str("Spell check ({0})"), engineType); }
        }

        public Dictionary<string, SpellingResult> SpellingResults { get { return spellingResults; } }
        #endregion
    }
}
