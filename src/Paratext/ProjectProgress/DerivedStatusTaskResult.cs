/*
 * Lists the verses of a derived translation whose derived-translation status is unfinished.
 * BackTranslationStatusTaskResult reuses the same walk on a back-translation data source resolved
 * from the check details. When that data source cannot be found, it marks every verse as
 * outstanding and flags setup. When the derived project's base translation is absent, no verses
 * are listed and setup is flagged.
 */
using System;
using Paratext.Base.DerivedTranslation;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.DerivedTranslation;
using SIL.Scripture;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private class DerivedStatusTaskResult : CheckResultBase
        {
            private Boolean missingBaseProject;

            public DerivedStatusTaskResult(ChecksDataSource cds, int bookNum, Data.ProjectProgress.Check check)
              : base(cds, bookNum, check)
            {
                // A null data source leaves no issues. BackTranslationStatusTaskResult relies on
                // this and then fills in its own errors and setup message.
                if (cds == null)
                    return;
                if (!ScrText.Settings.TranslationInfo.BaseTranslationExists)
                {
                    missingBaseProject = true;
                    SetupNeeded = true;
                    SetupMessage = string.Format(missingBaseTranslationStr, ScrText.Settings.TranslationInfo.BaseProjectName);
                    return;
                }

                var stati = new DerivedTranslationManager(ScrText);

                var lastRef = new VerseRef();
                // Tokens are returned in text order, and a verse usually spans several tokens. The
                // lastRef comparison asks for each verse's status only once per consecutive run of
                // its tokens.
                foreach (var vTok in ScrText.Parser.GetTextTokens(bookNum, 0, true, true, true))
                {
                    if (lastRef.IsDefault || !lastRef.Equals(vTok.VerseRef))
                    {
                        if (stati.GetStatus(vTok.VerseRef, null).IsUnfinished())
                            issueRefs.Add(vTok.VerseRef);
                        // Stored as a clone, so the comparison does not depend on the token's own
                        // VerseRef object.
                        lastRef = vTok.VerseRef.Clone();
                    }
                }
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }

        private sealed class BackTranslationStatusTaskResult : DerivedStatusTaskResult
        {
            private readonly bool missingScrText;
            private readonly string btScrTextName;

            public BackTranslationStatusTaskResult(ChecksDataSource baseCds, Data.ProjectProgress.Check check)
              : base(BackTranslationChapterVerseTaskResult.GetBtDataSourceFor(baseCds.ScrText, check.Details, baseCds.BookNum), baseCds.BookNum, check)
            {
                // True when GetBtDataSourceFor returned null, in which case the base constructor
                // has already returned without recording anything.
                missingScrText = cds == null;
                var details = check.Details.Split('|');
                btScrTextName = details[0]; // Actual name may differ from back translation details due to renaming
                if (missingScrText)
                {
                    // Uses the base project's versification because no back-translation project
                    // exists to supply one.
                    GenerateErrorsForAllVerses(baseCds.ScrText.Settings.Versification);
                    SetupNeeded = true;
                    SetupMessage = string.Format(missingBackTranslationStr, btScrTextName);
                }
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }
    }
}
