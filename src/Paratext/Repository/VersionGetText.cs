using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Repository;
using SIL.Scripture;

namespace Paratext.Repository
{
    /// <summary>
    /// Quick implementation of IGetText on top of a versioned text, getting us a chapter of
    /// a revision of a book at a time.
    /// </summary>
    internal class VersionGetText : IGetText
    {
        private readonly VersionedText versionedText;
        private readonly string rev;
        private readonly bool useOptimizedMethod;
        private string bookUsfm = null;
        private List<string> chapters = null;
        /// <summary>
        /// The cached book is keyed on book number plus doMapIn. 0 means nothing has been loaded
        /// yet.
        /// </summary>
        private int loadedBookNum = 0;
        private bool loadedBookDoMapIn = false;

        public VersionGetText(VersionedText versionedText, string rev)
        {
            this.versionedText = versionedText;
            this.rev = rev;
            // For utf-8 projects, we don't need to use the robust method of getting the text. Mercurial
            // always checks text files out with the same line endings, and since it's already in utf-8,
            // there's no need to check for a UTF-8 BOM.
            this.useOptimizedMethod = versionedText.ScrText.Settings.Encoder == 65001;   // Utf-8 BOMless
        }

        public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
        {
            // The whole book is reloaded only when the book or doMapIn changes. Other calls reuse
            // the cached text.
            if (vref.BookNum != loadedBookNum || loadedBookDoMapIn != doMapIn)
            {
                loadedBookNum = vref.BookNum;
                loadedBookDoMapIn = doMapIn;    // USFMAtt: we can add this to the saved file if needed
                // Dropping the split chapters forces them to be rebuilt from the newly loaded
                // book.
                chapters = null;    // cheaper than a Clear()
                try
                {
                    bookUsfm = useOptimizedMethod ? GetBookUsfmOptimized(vref.BookNum) : GetBookUsfmRobust(vref.BookNum, doMapIn);
                    // Applied on both load paths, before any chapter split.
                    bookUsfm = versionedText.ScrText.FixNBSP(bookUsfm);
                }
                catch (HgFileNotFoundException)
                {
                    // A book absent at this revision is cached as empty text like any other book.
                    bookUsfm = "";
                }
            }

            if (singleChapter)
            {
                try
                {
                    // Chapters are split lazily, at most once per loaded book.
                    if (chapters == null)
                        chapters = ScrText.SplitIntoChapters(versionedText.ScrText.Name, vref.BookNum, bookUsfm);
                }
                catch (ChapterizationException) { chapters = new List<string>(); }
                // ChapterNum is 1-based. 0, or anything past the last chapter, returns "".
                if (vref.ChapterNum > 0 && vref.ChapterNum <= chapters.Count)
                    return chapters[vref.ChapterNum - 1];
                else
                    return "";
            }
            else
                return bookUsfm;
        }


        private string GetBookUsfmOptimized(int bookNum)
        {
            // If we don't need to do encoding conversion, it pays taking some time to get the
            // right case for the file before asking Mercurial. If we do need to transcode, we
            // need to cycle through the list to find out what the corresponding project file
            // name is, so it's easier just to ask Mercurial and let it do a case-sensitive look-up.
            // Bizarrely, when opening an x.17 repository in x.18,
            // Repository.GetSettingsFile() returns an extra Settings.xml_backup file in the
            // VersionedText's Files property, and when we ask for the revision of that item, we get
            // a weird exception. So we can't use repository.GetSettingsFile() to determine this
            // filename.
            string fileName = versionedText.ScrText.Settings.BookFileName(bookNum);
            try
            {
                return Hg.Default.GetTextFileRevision(versionedText.Repository, rev, fileName);
            }
            catch (HgFileNotFoundException)
            {
                // Fallback lookup among files at this revision. It returns "" when nothing
                // matches.
                var filePath = FindCorrectFileInRepository(fileName);
                return filePath == null ? "" : Hg.Default.GetTextFileRevision(versionedText.Repository, rev, filePath);
            }
        }

        private string GetBookUsfmRobust(int bookNum, bool doMapIn)
        {
            string fileName = versionedText.ScrText.Settings.BookFileName(bookNum);
            byte[] usfmData = null;
            try
            {
                usfmData = Hg.Default.GetFileRevision(versionedText.Repository, rev, fileName);
            }
            catch (HgFileNotFoundException)
            {
                var filePath = FindCorrectFileInRepository(fileName);
                if (filePath == null)
                    return "";
                usfmData = Hg.Default.GetFileRevision(versionedText.Repository, rev, filePath);
            }
            // The raw bytes are decoded with the project's own encoder, which the optimized path
            // skips.
            return versionedText.ScrText.Settings.Encoder.Convert(usfmData);
        }

        private string FindCorrectFileInRepository(string fileName)
        {
            // Only base names are compared, ignoring case and extension, and the first match in
            // the revision's file list wins.
            fileName = Path.GetFileNameWithoutExtension(fileName);
            return Hg.Default.GetFilesAvailableAtRevision(versionedText.Repository, rev)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(fileName,
                    StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Handlers are dropped, so this event never fires.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            add { }
            remove { }
        }
    }
}
