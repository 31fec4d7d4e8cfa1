/*
 * Lists the verses of open notes that match the check. NoteTaskResult's constructor follows a
 * fixed order: parse the tag filter from the details, let SetupCheck choose the project, and stop
 * if setup is needed. Then it calls BuildOccurrenceMap and passes each unresolved thread to
 * CheckForTaskType. Subclasses change behaviour only through these virtual hooks. Because the
 * hooks run inside the base constructor before any subclass constructor body, state they need must
 * be created in the hooks themselves, as the spelling and rendering subclasses do.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Paratext.Data;
using Paratext.Checks;
using Paratext.Data.ProjectComments;
using Paratext.Data.Users;

namespace Paratext.ProjectProgress
{
    public static partial class CheckX
    {
        private class NoteTaskResult : CheckResultBase
        {
            /// <summary>
            /// Tag IDs to match, with -1 standing for conflict notes. A null list means no filter.
            /// </summary>
            private readonly IList<int> selectedTags;

            public NoteTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check)
              : base(cds, check)
            {
                // Tags are parsed before SetupCheck runs, so GetNoteTags overrides cannot depend
                // on Project.
                selectedTags = !string.IsNullOrEmpty(check.Details) ? GetNoteTags(check.Details) : null;
                SetupCheck(check);
                // When setup is needed, no threads are read and issueRefs stays empty.
                if (SetupNeeded) return;
                BuildOccurrenceMap();
                var openThreads = CommentManager.Get(Project).FindThreads(t => t.Status != NoteStatus.Resolved, false);
                foreach (var t in openThreads)
                    CheckForTaskType(t);
            }

            protected ScrText Project { get; set; }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }

            protected virtual List<int> GetNoteTags(string details)
            {
                // "3|-1" yields [3, -1]. A non-numeric segment makes int.Parse throw a
                // FormatException.
                return details.Split('|').Select(int.Parse).ToList();
            }

            protected virtual void SetupCheck(Data.ProjectProgress.Check check)
            {
                Project = ScrText;
            }

            protected virtual void BuildOccurrenceMap()
            {
            }

            protected virtual void CheckForTaskType(CommentThread t)
            {
                // The base rule skips threads from other books, spelling notes and threads flagged
                // IsBTNote, then applies the tag filter. Each matching thread adds its own verse
                // once.
                if (t.VerseRef.BookNum == bookNum && !t.IsBTNote && !t.IsSpellingNote && IsThreadTagSelected(t))
                    issueRefs.Add(t.VerseRef);
            }

            private bool IsThreadTagSelected(CommentThread thread)
            {
                if (selectedTags == null)
                    // Select every thread
                    return true;
                if (thread.Type == NoteType.Conflict)
                    // Conflict notes have the fake tag ID -1.
                    return selectedTags.Contains(-1);
                // A thread matches if any one of its tags is in the selected list.
                return thread.TagIds.Any(id => selectedTags.Contains(id));
            }
        }

        private sealed class NotesAssignedToMeTaskResult : NoteTaskResult
        {
            public NotesAssignedToMeTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check) :
                base(cds, check)
            {
            }

            protected override void CheckForTaskType(CommentThread t)
            {
                // Tag selection and note kind are ignored here. Only the book and the assigned
                // user, compared with the registered user name, decide.
                if (t.VerseRef.BookNum == bookNum && t.AssignedUser == RegistrationInfo.UserName)
                    issueRefs.Add(t.VerseRef);
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }

        private sealed class SpellingNoteTaskResult : NoteTaskResult
        {
            private Data.Words.WordOccurrencesCache wordOccurs;
            private CharacterCategorizer charCat;

            public SpellingNoteTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check)
              : base(cds, check)
            {
            }

            protected override void BuildOccurrenceMap()
            {
                charCat = ScrText.Language.CharacterCategorizer;
                wordOccurs = Data.Words.WordOccurrencesCache.Get(ScrText);
                // The returned map is discarded at this point. CheckForTaskType calls
                // GetOccurrences again for each thread.
                wordOccurs.GetOccurrences(bookNum);
            }

            protected override void CheckForTaskType(CommentThread t)
            {
                if (!t.IsSpellingNote)
                    return;
                // The selected word is lowercased with the project's own character rules before
                // lookup.
                string lower = charCat.ToLower(t.ScriptureSelection.SelectedText);
                if (!wordOccurs.GetOccurrences(bookNum).TryGetValue(lower, out Data.Words.WordOccurrences word))
                    return;
                // The recorded verse is the first verse in the book where the word occurs, not the
                // note's own verse. Each note therefore adds at most one reference.
                var issueRef = word.Verses.FirstOrDefault(vr => vr.BookNum == bookNum);
                if (!issueRef.IsDefault)
                    issueRefs.Add(issueRef);
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }

        private sealed class RenderingNoteTaskResult : NoteTaskResult
        {
            private Data.Terms.BiblicalTerms terms;

            public RenderingNoteTaskResult(ChecksDataSource cds, Data.ProjectProgress.Check check)
              : base(cds, check)
            {
            }

            protected override void SetupCheck(Data.ProjectProgress.Check check)
            {
                // Leaving Project unset and SetupNeeded true makes the base constructor stop
                // before BuildOccurrenceMap runs.
                if (!Data.Terms.BiblicalTerms.ListExists(ScrText))
                {
                    SetupNeeded = true;
                    SetupMessage = biblicalTermsUnavailableStr;
                    return;
                }

                Project = ScrText;
            }

            protected override void BuildOccurrenceMap()
            {
                terms = Data.Terms.BiblicalTerms.GetBiblicalTerms(ScrText.Settings);
            }

            protected override void CheckForTaskType(CommentThread t)
            {
                if (!t.IsBTNote) return;
                // Notes whose term id is not in the list are skipped.
                var term = terms.GetIfPresent(t.BiblicalTermId);
                if (term == null) return;
                // Like spelling notes, the reference is the term's first occurrence in this book,
                // not the note's verse.
                var issueRef = term.VerseRefs().FirstOrDefault(vr => vr.BookNum == bookNum);
                if (!issueRef.IsDefault)
                    issueRefs.Add(issueRef);
            }

            public override void ShowRemainingWork(int chapterNum = 0)
            {
            }
        }
    }
}
