/*
 * Groups words that become identical once normalised: diacritics may be stripped, ignored letter
 * strings removed and equivalent letter strings mapped to one form. Load builds a key for each
 * sorted word and drops keys shared by only one word. It then hands the parallel word and key
 * lists to a GroupedWordListHelper, and the grouping and filter methods delegate to that helper,
 * so Load must run before them.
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
    public class SimilarWordListSource : WordListSource, GroupedWordListSource
    {
        #region Member Variables
        ScrText scrText;
        readonly string sameLetters;
        readonly string ignoreLetters;
        readonly bool ignoreDiacritics;
        List<string> words;
        List<string> keys;
        GroupedWordListHelper groupedListHelper;
        #endregion

        #region Constructor
        public SimilarWordListSource(string sameLetters, string ignoreLetters, bool ignoreDiacritics)
        {
            this.sameLetters = sameLetters;
            this.ignoreLetters = ignoreLetters;
            this.ignoreDiacritics = ignoreDiacritics;
        }
        #endregion

        #region IWordListSource implementation
        public Dictionary<string, WordOccurrences> Load(ScrText scrText, Dictionary<string, WordOccurrences> wordOccs)
        {
            this.scrText = scrText;

            // Find relevant words, and filter groups that aren't used
            words = wordOccs.Keys.OrderBy(w => w).ToList();
            // Keys start as copies of the sorted words, so keys[i] stays paired with words[i]
            // through every replacement.
            keys = new List<string>(words);
            // The order of normalisation matters. Diacritics go first, then ignored letters, then
            // letter mapping, so with ignore letter h a mapping ph/f no longer finds any ph.
            if (ignoreDiacritics)
            {
                for (int i = 0; i < keys.Count; i++)
                    keys[i] = PtxUtils.StringUtils.RemoveDiacritics(keys[i]);
            }

            foreach (string il in ignoreLetters.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                for (int i = 0; i < keys.Count; i++)
                    keys[i] = keys[i].Replace(il, "");
            }

            foreach (string sl in sameLetters.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each entry is a slash-separated set sorted longest first, and every form except
                // the last is replaced by the last. Example: sh/s/z sorts to sh, s, z, so sh and s
                // both become z; replacing s first would instead turn sh into zh.
                string[] sameLettersInfo = sl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).OrderByDescending(str => str.Length).ToArray();
                for (int i = 0; i < keys.Count; i++)
                {
                    for (int j = 0; j < sameLettersInfo.Length - 1; j++)
                        keys[i] = keys[i].Replace(sameLettersInfo[j], sameLettersInfo.Last());
                }
            }

            // GroupBy keeps groups in the order of each key's first word, which follows the sorted
            // list, and each group's words are sorted. Equal keys therefore end up next to each
            // other, as IsGroupStart needs.
            List<KeyValuePair<string, string>> keyValuePairs = Enumerable.Range(0, keys.Count).
                Select(i => new KeyValuePair<string, string>(keys[i], words[i])).
                GroupBy(kvp => kvp.Key).Where(g => g.Count() > 1). // We don't want a group with only one member
                SelectMany(g => g.OrderBy(kvp => kvp.Value)).ToList();

            keys = keyValuePairs.Select(kvp => kvp.Key).ToList();
            words = keyValuePairs.Select(kvp => kvp.Value).ToList();

            groupedListHelper = new GroupedWordListHelper(words, keys);
            return wordOccs;
        }

        public List<string> Words { get { return words; } }

        public bool HasMoreResults { get { return false; } }

        public bool Sortable { get { return false; } }

        public ISpellingStatuses GetSpellingStatuses()
        {
            return SpellingStatuses.Get(scrText);
        }

        public List<string> GetMoreResults(Func<string, bool> acceptWord = null)
        {
            throw new NotSupportedException();
        }

        public string Title { get { return Localizer.Str("Similar Words"); } }

        public Dictionary<string, SpellingResult> SpellingResults { get { return null; } }

        public bool IsGroupStart(int index)
        {
            return groupedListHelper.IsGroupStart(index);
        }

        public List<string> SetFilteredWords(List<string> filteredWords)
        {
            return groupedListHelper.SetFilteredWords(filteredWords);
        }

        public bool MatchesFilter(string word)
        {
            return groupedListHelper.MatchesFilter(word);
        }
        #endregion
    }
}
