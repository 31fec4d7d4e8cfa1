/*
 * Builds the chapter-and-verse check result for a back translation of the current project. The
 * constructor first resolves the back-translation project from the check's "name|guid" details
 * through GetBtDataSourceFor. It then hands that data source to BasicCheckTaskResult, which runs
 * the ChapterVerse check on it. When no matching back translation is found, every verse is marked
 * as outstanding and the result is flagged as needing setup.
 */
using System.Linq;
using Paratext.Checks;
using Paratext.Data;
using Paratext.Data.Checking;
using PtxUtils;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private sealed class BackTranslationChapterVerseTaskResult : BasicCheckTaskResult
        {
            /// <summary>
            /// Records whether the inherited data source is null, which is the case when
            /// GetBtDataSourceFor found no usable back translation.
            /// </summary>
            private readonly bool missingScrText;
            private readonly string btScrTextName;

            public BackTranslationChapterVerseTaskResult(ChecksDataSource baseCds, Data.ProjectProgress.Check check)
              : base(GetBtDataSourceFor(baseCds.ScrText, check.Details, baseCds.BookNum), baseCds.BookNum, check, CheckType.ChapterVerse)
            {
                missingScrText = cds == null;
                // Splitting a details string that has no '|' still yields one element, so
                // details[0] is always available here.
                var details = check.Details.Split('|');
                btScrTextName = details[0]; // Actual name may differ from back translation details due to renaming
                if (!missingScrText)
                    return;
                // The base project's versification is used because there is no back-translation
                // project to supply one.
                GenerateErrorsForAllVerses(baseCds.ScrText.Settings.Versification);
                SetupNeeded = true;
                SetupMessage = string.Format(missingBackTranslationStr, btScrTextName);
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
                // With no back translation the normal check view has nothing to show, so the user
                // gets the setup message instead.
                if (missingScrText)
                {
                    Alert.Show(string.Format(missingBackTranslationStr, btScrTextName),
                        NetLoc.Localizer.Str("Paratext"));
                    return;
                }

                base.ShowRemainingWork(chapterNum);
            }

            public static ChecksDataSource GetBtDataSourceFor(ScrText baseScrText, string details, int bookNum)
            {
                // Details must be exactly "name|guid"; any other shape means no data source.
                var detailsArray = details.Split('|');
                if (detailsArray.Length != 2)
                    return null;
                var backTransName = detailsArray[0];

                var backTransGuid = detailsArray[1];
                // A project matches only if both its name and its GUID id agree with the details.
                var btScrText = ScrTextCollection.ScrTexts(IncludeProjects.Succeeded)
                    .FirstOrDefault(scr => scr.Name == backTransName && scr.Settings.Guid.Id == backTransGuid);

                if (btScrText == null) return null;

                // The found project must name this base project as its own base. If it has no
                // base, the ?. yields null and the candidate is rejected.
                if (baseScrText.Settings.Guid != btScrText.Settings.TranslationInfo.BaseScrText?.Settings.Guid)
                    return null;

                var cds = new ChecksDataSource(btScrText);
                // Loads the book's text in ChapterVerse format before the data source is handed to
                // the check.
                cds.GetText(bookNum, 0, CheckDataFormat.ChapterVerse);
                return cds;
            }
        }
    }
}
