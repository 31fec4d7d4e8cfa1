/*
 * Lists the verses of the book where a biblical term occurs but the project's rendering for it is
 * missing. The project must have a biblical terms list, or the result only reports that setup is
 * needed. A term with no rendering entry counts as missing at every one of its references in the
 * book. A term with a rendering has each reference rechecked with the rendering's matcher.
 */
using System.Collections.Generic;
using System.Linq;

using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.Linguistics;
using Paratext.Data.Terms;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private sealed class BiblicalTermRenderingsTaskResult : CheckResultBase
        {
            private readonly TermRenderings renderings;

            public BiblicalTermRenderingsTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check)
              : base(cds, check)
            {
                if (!BiblicalTerms.ListExists(ScrText))
                {
                    SetupNeeded = true;
                    SetupMessage = biblicalTermsUnavailableStr;
                    return;
                }
                var terms = BiblicalTerms.GetBiblicalTerms(ScrText.Settings.BiblicalTermsListInfo);
                renderings = TermRenderings.GetTermRenderings(ScrText);
                var refs = new List<VerseRef>();
                var analyser = ParatextLexicalAnalyser.Get(ScrText, false);
                // Placeholder entry so the loop can overwrite refs[0]. This lets one single-item
                // list be reused for every recheck.
                refs.Add(new VerseRef());
                foreach (var term in terms.Terms)
                {
                    // Null here means the term has no rendering entry at all, so every reference
                    // to it below is an issue.
                    var rendering = renderings.HasEntry(term.Id) ? renderings.GetRendering(term.Id) : null;
                    // Only references in this result's book are examined. Each reference is tested
                    // on its own, so a verse holding several references can be added more than
                    // once.
                    foreach (VerseRef vr in from v in term.References where v.VerseRef.BookNum == bookNum select v.VerseRef)
                        if (rendering != null)
                        {
                            refs[0] = vr;
                            var status = rendering.GetMatcher().RecheckItem(ScrText, analyser, refs, null).Status;
                            // Only the Missing status counts as an issue; any other status leaves
                            // the verse unrecorded.
                            if (status == BiblicalTermStatus.Missing)
                                issueRefs.Add(vr);
                        }
                        else
                            issueRefs.Add(vr);
                }
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }
    }
}
