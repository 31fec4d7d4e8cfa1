/*
 * Extension methods on a progress Check that give it a sort key and build the check-result object
 * for its task type. Both methods compare check.Type against each TaskType in turn. GetResults
 * returns null for any type it does not list.
 */
using System.Linq;
using Paratext.Checks;
using Paratext.Checking;
using Paratext.Data;
using Paratext.Data.Checking.Spelling;
using Paratext.Data.ProjectProgress;
using PtxUtils;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        /// <summary>
        /// Returns a number for ordering checks. Basic checks come first, followed by spelling
        /// checks, note checks and then the fixed-value types; unlisted types go last at 10000000.
        /// </summary>
        public static int GetSortOrderValue(this Data.ProjectProgress.Check check)
        {
            // The offset follows the check's position in AvailableChecks, e.g. index 2 gives 102.
            // A type missing from the list gives index -1, so 99.
            if (check.Type == TaskType.BasicCheck)
                return 100 + RunBasicChecks.AvailableChecks.FindIndex(sc => sc.Type == check.BasicCheckType);
            if (check.Type == TaskType.SpellCheckUnknown)
                return 200;
            if (check.Type == TaskType.SpellCheckIncorrect)
                return 300;
            if (check.Type == TaskType.NoteCheck)
            {
                // Details holding one tag id such as "7" give 407. Several tags such as "1|2" fail
                // to parse, leaving 0, so 400.
                int.TryParse(check.Details, out int shortTag);
                // A tag of -1 becomes 10000, giving 10400, after every ordinary tag id below
                // 10000.
                if (shortTag == -1)
                    shortTag = 10000;
                return 400 + shortTag;
            }
            if (check.Type == TaskType.DerivedProjectNoteCheck)
            {
                var normTag = 0;
                // Details are "project|tag". For "X|3" the result is 503; "X|-1" gives 11500;
                // details with no '|' give 500.
                if (check.Details.Contains('|'))
                {
                    int.TryParse(check.Details.Split('|')[1], out normTag);
                    if (normTag == -1)
                        normTag = 11000;
                }
                return 500 + normTag;
            }
            if (check.Type == TaskType.SpellingNoteCheck)
                return 10500;
            if (check.Type == TaskType.RenderingNoteCheck)
                return 10600;
            if (check.Type == TaskType.NotesAssignedToMeCheck)
                return 10700;
            if (check.Type == TaskType.BackTranslationChapterVerse)
                return 10800;
            if (check.Type == TaskType.BackTranslationStatus)
                return 10900;
            if (check.Type == TaskType.DerivedStatus)
                return 11000;
            if (check.Type == TaskType.PassageCheck)
                return 11100;
            if (check.Type == TaskType.InterlinearGlosses)
                return 11200;
            if (check.Type == TaskType.BiblicalTermRenderings)
                return 11300;

            return 10000000;
        }

        /// <summary>
        /// Builds the result for the check type and data source, or returns null for an unlisted
        /// type. The BasicCheck branch uses the overload that reads cds.BookNum, so cds must not be
        /// null there.
        /// </summary>
        public static CheckResultBase GetResults(this Data.ProjectProgress.Check check, ChecksDataSource cds)
        {
            if (check.Type == TaskType.BasicCheck)
                return new BasicCheckTaskResult(cds, check, check.BasicCheckType);
            // The two back-translation types receive the base project's data source and resolve
            // the back-translation project themselves.
            if (check.Type == TaskType.BackTranslationChapterVerse)
                return new BackTranslationChapterVerseTaskResult(cds, check);
            if (check.Type == TaskType.BackTranslationStatus)
                return new BackTranslationStatusTaskResult(cds, check);
            if (check.Type == TaskType.DerivedStatus)
                return new DerivedStatusTaskResult(cds, cds.BookNum, check);
            // Both spelling types share WordListTaskResult and differ only in the spelling state
            // they count.
            if (check.Type == TaskType.SpellCheckIncorrect)
                return new WordListTaskResult(cds, check, SpellingStates.Incorrect);
            if (check.Type == TaskType.SpellCheckUnknown)
                return new WordListTaskResult(cds, check, SpellingStates.Unknown);
            if (check.Type == TaskType.NoteCheck)
                return new NoteTaskResult(cds, check);
            if (check.Type == TaskType.DerivedProjectNoteCheck)
                return new DerivedProjectNoteTaskResult(cds, check);
            if (check.Type == TaskType.NotesAssignedToMeCheck)
                return new NotesAssignedToMeTaskResult(cds, check);
            if (check.Type == TaskType.SpellingNoteCheck)
                return new SpellingNoteTaskResult(cds, check);
            if (check.Type == TaskType.RenderingNoteCheck)
                return new RenderingNoteTaskResult(cds, check);
            if (check.Type == TaskType.PassageCheck)
                return new PassageTaskResult(cds, check);
            if (check.Type == TaskType.InterlinearGlosses)
                return new InterlinearTaskResult(cds, check);
            if (check.Type == TaskType.BiblicalTermRenderings)
                return new BiblicalTermRenderingsTaskResult(cds, check);

            return null;
        }
    }
}
