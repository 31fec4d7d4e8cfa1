/*
 * Caches rendered XHTML chapters and their CSS on disk for resource projects. A static instance
 * stays inactive until Initialize supplies a cache root. Files live under
 * root/name/guid/view/revision/book, with one chapter.xhtml per chapter and a raw.css per book
 * folder. The revision comes from the zipped resource's settings revision or the settings file's
 * write time, so a changed resource maps to a new folder. Set deletes the view folder whenever its
 * current revision subfolder is missing.
 */
using System;
using System.IO;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using PtxUtils.Files;
using SIL.Scripture;

namespace SharedNonPortable
{
    public class ResourceTransformCacher
    {
        private const string ExtXHTML = ".xhtml";
        private const string RawCSS = "raw.css";
        private readonly string _cachePath;
        /// <summary>
        /// Null until Initialize runs; while it is null, Get returns null, Set does nothing and
        /// Delete returns early.
        /// </summary>
        private static ResourceTransformCacher StaticInstance;

        public static string Get(ScrText scrText, VerseRef verseRef, out string rawcss, string view)
        {
            rawcss = null;
            // Non-resource projects are never read from the cache, and their null result looks the
            // same as a cache miss.
            if (StaticInstance == null || !scrText.IsResourceProject)
                return null;
            return StaticInstance.GetXHtml(scrText, verseRef, out rawcss, view);
        }

        public static void Set(ScrText scrText, VerseRef verseRef, string xhtml, string rawcss, string view)
        {
            if (StaticInstance == null || !scrText.IsResourceProject)
                return;
            StaticInstance.SetXHtml(scrText, verseRef, xhtml, rawcss, view);
        }

        public static void Delete()
        {
            if (StaticInstance == null)
                return;
            // http://stackoverflow.com/questions/2197096/quickest-way-to-clear-all-files-and-directories-in-a-folder-programmatically
            var dir = new DirectoryInfo(StaticInstance._cachePath);
            // Empties the cache root but leaves the root folder itself in place.
            foreach (var file in dir.GetFiles()) file.Delete();
            foreach (var subDir in dir.GetDirectories()) subDir.Delete(true);
        }

        public static void Initialize(string cachePath)
        {
            StaticInstance = new ResourceTransformCacher(cachePath);
        }

        public ResourceTransformCacher(string cachePath)
        {
            _cachePath = cachePath;
        }

        /// <summary>
        /// Returns null when the file manager is not a ZippedProjectFileManagerBase, and callers
        /// then use "0". When RequiresDBLCheck is set, the resource settings revision is used;
        /// otherwise the last-write ticks of the settings file are used.
        /// </summary>
        protected static string GetResourceProjectRev(ScrText scrText)
        {
            var zippedFileManager = scrText.FileManager as ZippedProjectFileManagerBase;
            if (scrText.Settings.RequiresDBLCheck)
            {
                return zippedFileManager?.DBLResourceSettings.Revision.ToString();
            }
            return zippedFileManager?.GetLastWriteTime(ProjectFileManager.SettingsFileName).Ticks.ToString();
        }

        protected string GetXHtml(ScrText scrText, VerseRef verseRef, out string rawcss, string view)
        {
            rawcss = null;
            string revision = GetResourceProjectRev(scrText) ?? "0";
            string chapterCacheDir = Path.Combine(_cachePath, scrText.Name, scrText.Settings.Guid.Id, view, revision,
                verseRef.Book);
            string cacheFile = Path.Combine(chapterCacheDir, verseRef.Chapter + ExtXHTML);
            string rawcssFile = Path.Combine(chapterCacheDir, RawCSS);
            // SetXHtml writes raw.css together with each chapter file, so raw.css is read here
            // without its own existence check.
            if (!File.Exists(cacheFile))
            {
                return null;
            }
            rawcss = File.ReadAllText(rawcssFile);
            return File.ReadAllText(cacheFile);
        }

        protected void SetXHtml(ScrText scrText, VerseRef verseRef, string xhtml, string rawcss, string view)
        {
            string revision = GetResourceProjectRev(scrText) ?? "0";
            string projectCacheDir = Path.Combine(_cachePath, scrText.Name, scrText.Settings.Guid.Id, view);
            // For example, with revision 5 cached and current revision 6, folder view/6 is
            // missing. The whole view folder, including view/5, is deleted before writing, so old
            // revisions do not pile up.
            if (Directory.Exists(projectCacheDir) && !Directory.Exists(Path.Combine(projectCacheDir, revision)))
            {
                Directory.Delete(projectCacheDir, true);
            }

            var chapterCacheDir = Path.Combine(projectCacheDir, revision, verseRef.Book);
            Directory.CreateDirectory(chapterCacheDir);

            BackupFileUtils.WriteFileCreatingBackup(Path.Combine(chapterCacheDir, verseRef.Chapter + ExtXHTML),
                                                      (file) =>
                                                      {
                                                          File.WriteAllText(file, xhtml);
                                                      });
            // raw.css is shared by all chapters of a book and is overwritten by each chapter's
            // Set.
            BackupFileUtils.WriteFileCreatingBackup(Path.Combine(chapterCacheDir, RawCSS),
                                                      (file) =>
                                                      {
                                                          File.WriteAllText(file, rawcss);
                                                      });
        }
    }
}
