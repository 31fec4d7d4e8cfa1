/*
 * Lists verses of the book whose interlinear glosses are not finished. Verse data that has
 * clusters but no Hash counts as an issue, and so does any text verse with no clustered verse data
 * at all. If interlinear setup is incomplete, every verse is marked as outstanding. The message
 * then names a missing model or export project when one can be identified.
 */
using System.Linq;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.Interlinear;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private sealed class InterlinearTaskResult : CheckResultBase
        {
            public InterlinearTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check)
              : base(cds, check)
            {
                var setup = new InterlinearSetup(InterlinearType.English, ScrText, null);
                if (!setup.SetupComplete)
                {
                    GenerateErrorsForAllVerses(cds.ScrText.Settings.Versification);
                    SetupNeeded = true;
                    // The model-project message takes priority. The export message applies only
                    // when ExportOnApprove is set; if neither applies, SetupMessage is not set
                    // here.
                    if (!string.IsNullOrEmpty(setup.MdlScrTextName) &&
                        !ScrTextCollection.IsPresent(setup.MdlScrTextName))
                        SetupMessage = string.Format(NetLoc.Localizer.Str("Model project {0} is missing"), setup.MdlScrTextName);
                    else if (setup.ExportOnApprove && !ScrTextCollection.IsPresent(setup.ExportScrTextName))
                        SetupMessage = string.Format(NetLoc.Localizer.Str("Export project {0} is missing"), setup.ExportScrTextName);
                    return;
                }
                var modelScr = ScrTextCollection.Get(ScrText.Settings.InterlinearModelText);
                var bookID = Canon.BookNumberToId(bookNum);
                // The interlinear file is keyed by the model project's language ID and the book
                // ID.
                var fileIl = InterlinearDataFile.Get(ScrText, modelScr.Settings.LanguageID.Id, bookID);
                // Verse data with no clusters is ignored. Keys are VerseRef strings so that the
                // token references below can be looked up by text. Each dictionary value is the
                // original key/value pair.
                var vdToCheck = fileIl.GetAllVerseData().Where(vd => vd.Value.Clusters.Count > 0)
                    .ToDictionary(vd => vd.Key.ToString());
                foreach (var kvpVd in vdToCheck.Values)
                {
                    if (kvpVd.Value.Hash == null && kvpVd.Key.VerseNum != 0)  // Do not report Heading paragraphs
                        issueRefs.Add(kvpVd.Key);
                }
                VerseRef lastRef = new VerseRef();
                // Each run of tokens from one verse is tested once. A verse with no clustered
                // verse data is reported as not yet glossed.
                foreach (var vTok in ScrText.Parser.GetTextTokens(bookNum, 0, true, true, true))
                {
                    if (lastRef.IsDefault || !lastRef.Equals(vTok.VerseRef))
                    {
                        if (!vdToCheck.ContainsKey(vTok.VerseRef.ToString()))
                            issueRefs.Add(vTok.VerseRef);
                        lastRef = vTok.VerseRef.Clone();
                    }
                }
                // The two passes append in different orders, so the list is sorted to put
                // references in sequence.
                issueRefs.Sort();
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }
    }
}
