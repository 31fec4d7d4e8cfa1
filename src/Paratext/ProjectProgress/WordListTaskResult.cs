/*
 * Turns the spelling status of the book's words into verse references for one spelling state,
 * Incorrect or Unknown as chosen by GetResults. Word occurrences for the book are loaded into a
 * default word-list source, which supplies the spelling statuses. Every word in the wanted state
 * adds its verses.
 */
using System.Collections.Generic;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.Words;
using Paratext.WordList;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private sealed class WordListTaskResult : CheckResultBase
        {
            private readonly SpellingStates wantedState;

            public WordListTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check, SpellingStates wantedState)
              : base(cds, check)
            {
                this.wantedState = wantedState;
                var wordOccurCache = WordOccurrencesCache.Get(ScrText);
                var defaultWordListSource = new DefaultWordListSource();
                var occurrences = wordOccurCache.GetOccurrences(bookNum);
                defaultWordListSource.Load(ScrText, occurrences);
                ISpellingStatuses spellingStatuses = defaultWordListSource.GetSpellingStatuses();
                foreach (WordOccurrences occurrence in occurrences.Values)
                {
                    // Status is looked up per word, so every occurrence of a word shares one
                    // state.
                    if (spellingStatuses.GetSpellingStatus(occurrence.Word).State == wantedState)
                    {
                        foreach (KeyValuePair<VerseRef, int> allVerseCount in occurrence.AllVerseCounts)
                        {
                            // A verse is added once per occurrence. For example, a word occurring
                            // 3 times in one verse adds that verse 3 times, so the issue count
                            // follows occurrences rather than verses.
                            for (int index = 0; index < allVerseCount.Value; ++index)
                                issueRefs.Add(allVerseCount.Key);
                        }
                    }
                }
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }
    }
}
