/*
 * Runs one basic scripture check over one book and records the verse reference of every error it
 * reports in issueRefs. The check is looked up by its CheckType and run while its instance is
 * locked. Its errors are then filtered: "## " messages, headings, errors with no selection and
 * errors the project has denied are dropped. If the check cannot run for the book, no issues are
 * recorded.
 */
using System;
using System.Linq;

using Paratext.Data;
using Paratext.Checking;
using Paratext.Checks;
using Paratext.Data.Checking;

using PtxUtils;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private class BasicCheckTaskResult : CheckResultBase
        {
            private readonly Enum<CheckType> checkType;

            /// <summary>
            /// Reads cds.BookNum, so this overload needs a non-null data source. Callers that may
            /// pass null use the protected overload with an explicit book number.
            /// </summary>
            public BasicCheckTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check, Enum<CheckType> checkType)
              : this(cds, cds.BookNum, check, checkType)
            {
            }

            protected BasicCheckTaskResult(
                ChecksDataSource cds,
                int bookNum,
                Data.ProjectProgress.Check check,
                Enum<CheckType> checkType)
              : base(cds, bookNum, check)
            {
                this.checkType = checkType;
                // Get check
                ScriptureCheckBase spCheck = RunBasicChecks.AvailableChecks.FirstOrDefault(chk => chk.Type == checkType);
                // Leaves issueRefs empty when the check type is not available, when there is no
                // data source, or when checks should not run for this book.
                if (spCheck == null || cds == null || !TaskAndCheckProgressManager.ShouldRunChecksForBook(cds.ScrText, cds.BookNum))
                {
                    return;
                }
                // The check object comes from the shared AvailableChecks list, so the lock keeps
                // two results from running the same check instance at once.
                lock (spCheck)
                {
                    RunBasicChecks checkRunner = new RunBasicChecks(ScrText, CollectionUtils.ListOf(spCheck));
                    checkRunner.Initialize(false, cds);
                    bool finished;
                    var errors = checkRunner.RunSingleCheck(spCheck, cds, -1, -1, out finished);
                    // A run that did not finish is reported as needing setup, but any errors
                    // already returned are still recorded.
                    if (!finished)
                        SetupNeeded = true;

                    var denials = ErrorMessageDenials.Get(ScrText);
                    // Messages starting with "## " (compared ordinally) are dropped. So are
                    // heading items on the next line.
                    errors.RemoveAll(v => !string.IsNullOrEmpty(v.Message) && v.Message.StartsWith("## ", StringComparison.Ordinal));
                    errors.RemoveAll(v => v.Type == Data.Find.VerseListItemType.Heading);
                    // An error is kept only if it has a selection and is not denied for its
                    // message ID, verse, message and selected text. The result records one
                    // reference per surviving error, so a verse with several errors appears
                    // several times.
                    foreach (VerseRef? issueRef in (from err in errors where err.Selection != null let msg = err.Message let selmsg = err.Selection.SelectedText let vs = err.VerseReference.GetValueOrDefault() where !denials.IsDenied(err.MessageID, vs, msg, selmsg) select err.VerseReference))
                    {
                        issueRefs.Add(issueRef.Value);
                    }
                }
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
                RunBasicChecks.AvailableChecks.FirstOrDefault(c => c.Type == checkType);
            }
        }
    }
}
