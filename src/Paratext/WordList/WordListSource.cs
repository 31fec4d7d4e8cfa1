using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Words;
using Paratext.Checking.Spelling;

namespace Paratext.WordList
{
    public interface WordListSource
    {
        /// <summary>
        /// Takes the existing occurrence map and returns one, so callers should keep the returned
        /// dictionary.
        /// </summary>
        Dictionary<string, WordOccurrences> Load(
            ScrText scrText,
            Dictionary<string, WordOccurrences> wordOccs
        );

	    List<string> Words { get; }
	    bool HasMoreResults { get; }

	    /// <summary>
	    /// Gets a boolean value indicating whether or not the words in this
	    /// source can be sorted.
	    /// </summary>
	    bool Sortable { get; }
        ISpellingStatuses GetSpellingStatuses();
        /// <summary>
        /// acceptWord defaults to null, so callers may omit the filter; check HasMoreResults before
        /// asking for more.
        /// </summary>
        List<string> GetMoreResults(Func<string, bool> acceptWord = null);
        string Title { get; }
        Dictionary<string, SpellingResult> SpellingResults { get; }

    }

}
