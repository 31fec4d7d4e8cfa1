/*
 * Collects open notes from another project named in the check, instead of from the current one.
 * Details take the form "projectName|tag|tag...". SetupCheck picks the project from the first
 * segment. GetNoteTags passes only the tag segments on to NoteTaskResult.
 */
using System.Collections.Generic;

using Paratext.Data;
using Paratext.Checks;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private class DerivedProjectNoteTaskResult : NoteTaskResult
        {
            public DerivedProjectNoteTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check) :
                base(cds, check)
            {
            }

            protected override void SetupCheck(Data.ProjectProgress.Check check)
            {
                // The base constructor reads notes from Project, so a name that matches no project
                // stops the check before any thread is read.
                Project = ScrTextCollection.Find(check.Details.Split('|')[0]);
                if (Project != null) return;
                // Project was deleted or otherwise not present.
                SetupNeeded = true;
                SetupMessage = string.Format(missingBackTranslationStr, check.Details.Split('|')[0]);
            }

            protected override List<int> GetNoteTags(string details)
            {
                var i = details.IndexOf('|');
                // With no '|' there are no tags, and a null list makes the base select every
                // thread.
                if (i < 0)
                    return null;
                return base.GetNoteTags(details.Substring(i + 1));
            }
        }
    }
}
