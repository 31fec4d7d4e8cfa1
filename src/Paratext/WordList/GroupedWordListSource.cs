/*
 * Declares a word source that reports which indexes start groups and filters words.
 */
using System.Collections.Generic;

namespace Paratext.WordList
{
    public interface GroupedWordListSource
    {
        bool IsGroupStart(int index);
        List<string> SetFilteredWords(List<string> filteredWords);
        bool MatchesFilter(string word);
    }
}
