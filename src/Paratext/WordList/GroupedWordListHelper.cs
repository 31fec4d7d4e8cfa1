/*
 * Holds two parallel lists, words and their group keys, in which equal keys sit next to each
 * other. A user filter is widened to cover whole groups: SetFilteredWords replaces the visible key
 * list that IsGroupStart reads, while MatchesFilter reports which words the user actually chose
 * inside those groups.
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
    public class GroupedWordListHelper : GroupedWordListSource
    {
        List<string> words;
        List<string> keys;

        /// <summary>
        /// Note: if this is null we don't have a filter
        /// </summary>
        HashSet<string> userFilteredWords;
        List<string> filteredWordsWholeGroups;
        List<string> filteredKeysWholeGroups;

        /// <summary>
        /// Stores the lists passed in rather than copies; keys[i] is the group key of words[i].
        /// </summary>
        public GroupedWordListHelper(List<string> words, List<string> keys)
        {
            this.words = words;
            this.keys = keys;
            filteredKeysWholeGroups = keys;
        }

        #region GroupedWordListSource implementation
        /// <summary>
        /// Index 0 counts as a group start even for an empty list, because it is checked before the
        /// range test.
        /// </summary>
        public bool IsGroupStart(int index)
        {
            if (index == 0)
                return true;
            if (index < 0 || index >= filteredKeysWholeGroups.Count)
                return false;
            return (filteredKeysWholeGroups[index - 1] != filteredKeysWholeGroups[index]);
        }

        public List<string> SetFilteredWords(List<string> filteredWords)
        {
            // Only the counts are compared: a filter as long as the full list is treated as no
            // filter, and the full lists become visible again.
            if (filteredWords.Count == words.Count)
            {
                userFilteredWords = null;
                filteredKeysWholeGroups = keys;
                return words;
            }
            userFilteredWords = new HashSet<string>(filteredWords);

            // Find the whole group of words that is relevant
            HashSet<string> relevantKeys = new HashSet<string>();
            for (int i = 0; i < words.Count; i++)
            {
                if (userFilteredWords.Contains(words[i]))
                    relevantKeys.Add(keys[i]);
            }

            // Example: words [aa, áa, b] with keys [a, a, b] and filter [áa] give the relevant key
            // a, so [aa, áa] is returned in its original order.
            filteredKeysWholeGroups = new List<string>();
            filteredWordsWholeGroups = new List<string>();
            for (int i = 0; i < words.Count; i++)
            {
                if (relevantKeys.Contains(keys[i]))
                {
                    filteredKeysWholeGroups.Add(keys[i]);
                    filteredWordsWholeGroups.Add(words[i]);
                }
            }


            return filteredWordsWholeGroups;
        }

        /// <summary>
        /// Returns whether the provided word matches the filter
        /// </summary>
        public bool MatchesFilter(string word)
        {
            // Null means no filter, so every word matches.
            if (userFilteredWords == null) return true;
            return userFilteredWords.Contains(word);
        }
        #endregion
    }
}
