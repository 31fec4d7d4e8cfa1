/*
 * Sends the results of activities the app started to static callbacks, chosen by request code. The
 * storage-access result is always reported as a bool. The other codes are acted on only when the
 * result is Ok and data is non-null, and any other pick-folder outcome reports null. Picked
 * figures are copied into a cache folder, recorded in FigureNameToFullPath and announced through
 * FigurePicked. Picked fonts are copied into files/fonts, after which the font finder's cache is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Provider;
using PtxUtils;
using PtxUtils.Fonts;
using Xamarin.Forms;

namespace PTLite.Droid
{
    public static class ActivityResultHandler
    {
        // For installing new fonts
        public const int InstallFontCode = 33;
        public const int PickFolderCode = 34;
        public const int AllowStorageAccess = 35;
        public const int FigurePickerCode = 36;

        /// <summary>
        /// requestCode must be one of the constants above to have an effect; unknown codes with an
        /// Ok result are ignored.
        /// </summary>
        public static void HandleActivityResult(ContentResolver contentResolver, int requestCode, Result resultCode, Intent data)
        {
            Trace.TraceInformation($"Activity Result returned with: {requestCode} and data:  {data}");
            if (requestCode == AllowStorageAccess)
            {
                StorageAccessGranted(resultCode == Result.Ok);
            }
            else if (resultCode == Result.Ok && data != null )
            {
                if (requestCode == InstallFontCode)
                {
                    InstallFont(contentResolver, data);
                }
                else if ( requestCode == PickFolderCode)
                {
                    FolderPicker(contentResolver, data);
                }
                else if ( requestCode == FigurePickerCode)
                {
                    FigurePicker(contentResolver, data);
                }
                
            }
            else
            {
                // A cancelled or failed folder pick still raises FolderPicked with null, so a
                // waiting caller is always answered.
                if (requestCode == PickFolderCode)
                {
                    FolderPicked(null);
                }
            }
        }

        /// <summary>
        /// The callbacks start as no-op delegates so they can be invoked before anyone assigns
        /// them.
        /// </summary>
        public static Action<Android.Net.Uri?> FolderPicked = a => { };
        public static Action<bool> StorageAccessGranted = a => { };
        public static Action<Android.Net.Uri> FigurePicked = a => { };
        /// <summary>
        /// Maps a copied figure's file name to its full path in the cache folder.
        /// </summary>
        static Dictionary<string, string> figureNameToFullPath = new();
        internal static Dictionary<string, string> FigureNameToFullPath { get => figureNameToFullPath; private set => figureNameToFullPath = value; }

        private static void FigurePicker(ContentResolver contentResolver, Intent data)
        {
            Debug.Assert(data.Data != null, "data.Data != null");
            // If the query returns no cursor, the method returns without copying and FigurePicked
            // is not raised.
            var returnCursor = contentResolver.Query(data.Data, null, null, null, null, null);
            if (returnCursor == null)
            {
                return;
            }
            var cacheDir = Path.Combine(Forms.Context.CacheDir.AbsolutePath, "tempFileImporter");
            if (!Directory.Exists(cacheDir))
            {
                Directory.CreateDirectory(cacheDir);
            }
            returnCursor.MoveToFirst();
            // The name comes from the first row's OpenableColumns.DisplayName, the name the
            // content provider shows for the file.
            var displayName = returnCursor.GetString(returnCursor.GetColumnIndex(OpenableColumns.DisplayName));
            returnCursor.Close();
            using var output = contentResolver.OpenInputStream(data.Data);
            using var outputMemoryStream = new MemoryStream();
            output.CopyTo(outputMemoryStream);
            // Path.GetFileName keeps only the last segment, so a display name "a/b.png" is written
            // to <cache>/tempFileImporter/b.png.
            var localFilePath = Path.Combine(cacheDir, Path.GetFileName(displayName));
            if (File.Exists(localFilePath))
            {
                File.Delete(localFilePath);
            }
            File.WriteAllBytes(localFilePath, outputMemoryStream.ToArray());
            // The key is the file name, so picking a second file with the same name replaces the
            // earlier entry with the newest copy.
            FigureNameToFullPath[new FileInfo(localFilePath).Name] = localFilePath;
            // Raised only after the file is written and registered, so a subscriber can look it up
            // at once.
            FigurePicked(data.Data);
        }

        private static void FolderPicker(ContentResolver contentResolver, Intent data)
        {
            FolderPicked(data.Data);
        }

        private static void InstallFont(ContentResolver contentResolver, Intent data)
        {
            Debug.Assert(data.Data != null, "data.Data != null");
            var returnCursor = contentResolver.Query(data.Data, null, null, null, null, null);
            if (returnCursor == null)
            {
                return;
            }

            // The finally block closes the cursor and clears the font cache on every exit after
            // the query, including the early return for a bad extension.
            try
            {
                var filesDir = Path.Combine(Forms.Context.ApplicationInfo.DataDir, "files", "fonts");
                // /data/data/org.paratext.ptlite/files/fonts
                if (!Directory.Exists(filesDir))
                {
                    Directory.CreateDirectory(filesDir);
                }

                returnCursor.MoveToFirst();
                var displayName = returnCursor.GetString(returnCursor.GetColumnIndex(OpenableColumns.DisplayName));

                // The suffix check ignores case and has no dot, so "Font.TTF" is accepted and
                // anything else is skipped without writing a file.
                if (!displayName.EndsWith("ttf", StringComparison.OrdinalIgnoreCase) &&
                    !displayName.EndsWith("otf", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                using var output = contentResolver.OpenInputStream(data.Data);
                using var outputMemoryStream = new MemoryStream();

                output.CopyTo(outputMemoryStream);

                var localFilePath = Path.Combine(filesDir, Path.GetFileName(displayName));
                if (File.Exists(localFilePath))
                {
                    File.Delete(localFilePath);
                }

                File.WriteAllBytes(localFilePath, outputMemoryStream.ToArray());
            }
            finally
            {
                // only close the cursor if we opened it.
                returnCursor.Close();

                // This means that android install occured, so we need to clear the cache so that we see the
                // font in the combo list.
                var fileFinder = (AndroidFontFileFinder)FontFileFinder.Default;
                // The cache is cleared so the next lookup rescans both font folders and sees the
                // new file.
                fileFinder.ClearCache();
            }
        }
    }
}
