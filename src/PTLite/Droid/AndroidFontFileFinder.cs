/*
 * Builds the font-name-to-files map by reading each font file in the app's files/fonts folder and
 * then in /system/fonts, keyed by the font's full name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Paratext.Data;
using PtxUtils;
using PtxUtils.Fonts;
using SharedNonPortable;
using Xamarin.Forms;

namespace PTLite.Droid
{
    class AndroidFontFileFinder : CrossPlatformFontFileFinder
    {
        private IEnumerable<string> GetFontFiles()
        {
            var files = new List<string>();
            // This is the same folder InstallFont in ActivityResultHandler writes to.
            var userInstalledFontsDefaultLocation = Path.Combine(Forms.Context.ApplicationInfo.DataDir, "files", "fonts");
            // /data/data/org.paratext.ptlite/files/fonts/

            files.AddRange(GetFontFilesFromDir(userInstalledFontsDefaultLocation));

            var mainFontLocation = Path.Combine("/system", "fonts");
            files.AddRange(GetFontFilesFromDir(mainFontLocation));

            return files;
        }
        /// <summary>
        /// User-installed files are read first, so when both folders hold a font with the same full
        /// name, its list has the user file before the system one.
        /// </summary>
        protected override void PopulateDictionary()
        {
            foreach (var file in GetFontFiles())
            {
                // A FileNotFoundException from one file is passed to IgnoreError with the reason
                // text, so that file's failure does not stop the loop.
                ErrorUtils.IgnoreError<FileNotFoundException>("Single font error shouldn't break font list", () =>
                {
                    var font = FontFileReader.ReadTTF(file);
                    var name = font.FullName;
                    // Fonts with no full name are left out because there is no key to store them
                    // under.
                    if (string.IsNullOrEmpty(name))
                    {
                        return;
                    }
                    List<string> files;
                    if (!_fontNameToFiles.TryGetValue(name, out files))
                        files = new List<string>();

                    files.Add(file);
                    _fontNameToFiles[name] = files;
                });
            }
        }
    }
}
