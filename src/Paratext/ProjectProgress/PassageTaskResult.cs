/*
 * Lists the parallel passages in the book that the project-book filter accepts and whose state is
 * anything other than Match. Each such passage adds one reference, its Reference converted into
 * the project's versification.
 */
using System.Linq;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.ParallelPassages;
using Paratext.ParallelPassages;
using Paratext.ParallelPassages.Filter;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private sealed class PassageTaskResult : CheckResultBase
        {
            private readonly ParallelPassageStatuses statuses;

            public PassageTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check)
              : base(cds, check)
            {
                // Passage states are read from the project's stored statuses, using each passage's
                // full head reference and verses.
                statuses = ParallelPassageStatuses.Get(ScrText);

                var projectFilter = new PassageProjectBookFilter();
                projectFilter.Initialize(ScrText);
                var psgList = (from psg in ParallelPassageAccessor.GetAllPassages()
                              where psg.Reference.BookNum == bookNum
                              where projectFilter.Accept(psg)
                              where statuses.GetPassageState(psg.FullHeadReference, psg.Verses) != PassageStates.Match
                              select psg).ToList();
                var scrVers = ScrText.Settings.Versification;
                foreach (var pSum in psgList)
                {
                    // Cloned before conversion so that changing versification does not alter the
                    // passage's own reference.
                    VerseRef vr = pSum.Reference.Clone();
                    vr.ChangeVersification(scrVers);
                    issueRefs.Add(vr);
                }
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }
    }
}
