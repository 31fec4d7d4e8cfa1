/*
 * Builds the plain word list for a project. Load caches the project's spelling statuses and makes
 * the list from every word that occurs plus every word that has a known spelling entry. The other
 * members then report that cached state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Checking.Spelling;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Words;

namespace Paratext.WordList
{
    public class DefaultWordListSource : WordListSource
    {
        #region Member Variables
        ISpellingStatuses spellingStatuses;
        List<string> words;
        #endregion

        #region IWordListSource implementation
        public Dictionary<string, WordOccurrences> Load(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs)
        {
            spellingStatuses = SpellingStatuses.Get(scrText);
            // Union drops duplicates, so a word that both occurs and has a status appears once.
            // Occurrence keys come first and status-only words follow them.
            words = wordOccs.Keys.Union(
                spellingStatuses.KnownSpellingEntries.Select(ss => ss.Word)).ToList();

            return wordOccs;
        }

        public ISpellingStatuses GetSpellingStatuses()
        {
            return spellingStatuses;
        }

        public List<string> Words { get { return words; } }

        public bool HasMoreResults { get { return false; } }

        public bool Sortable { get { return true; } }

        /// <summary>
        /// Load builds the whole list and HasMoreResults is false, so there are never further
        /// batches to fetch.
        /// </summary>
        public List<string> GetMoreResults(Func<string, bool> acceptWord = null)
        {
            throw new NotSupportedException();
        }

        public string Title { get { return Localizer.Str("Wordlist"); } }

        public Dictionary<string, SpellingResult> SpellingResults { get { return null; } }
        #endregion
    }
}
