/*
 * Maps installed font family names to font file paths on Windows, Linux and macOS. The abstract
 * base fills one shared dictionary lazily: the first query calls the platform's PopulateDictionary
 * under a lock, and ClearCache empties it so the next query rebuilds it. Windows reads the machine
 * and user font registry entries, Linux parses the output of fc-match, and macOS scans fixed font
 * folders and reads family names from each file. GetFilesForFont then filters the stored paths by
 * re-reading each file's names, with a file-name prefix check as fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using PtxUtils;
using PtxUtils.Fonts;

namespace SharedNonPortable
{
    public abstract class CrossPlatformFontFileFinder : FontFileFinder
    {
        /// <summary>
        /// Shared by Initialize and ClearCache, so a subclass's PopulateDictionary always runs
        /// under this lock and never overlaps a clear.
        /// </summary>
        protected object _populateDictionaryLock = new object();
        /// <summary>
        /// Keys use the default case-sensitive string comparer; each value accumulates every path
        /// added for that name across PopulateDictionary's loop.
        /// </summary>
        protected readonly Dictionary<string, List<string>> _fontNameToFiles = new Dictionary<string, List<string>>(100); // maps from font name to font files
        /// <summary>
        /// Set only after PopulateDictionary returns, so if population throws the flag stays false
        /// and the next query tries again.
        /// </summary>
        private bool _init = false;

        private void Initialize()
        {
            // Fast path without locking; the second check inside the lock stops a thread that
            // waited from populating a second time.
            if (_init) return;

            lock (_populateDictionaryLock)
            {
                if (!_init)
                {
                    PopulateDictionary();
                    _init = true;
                }
            }
        }

        protected abstract void PopulateDictionary();

        /// <summary>
        /// Subclasses need not override anything to refresh; any later query sees the flag false
        /// and calls PopulateDictionary again.
        /// </summary>
        public void ClearCache()
        {
            lock (_populateDictionaryLock)
            {
                _fontNameToFiles.Clear();
                _init = false;
            }
        }

        #region FontFileFinder

        /// <summary>
        /// Returns the dictionary's live key view rather than a copy, so a later ClearCache changes
        /// what an unfinished enumeration sees.
        /// </summary>
        public IEnumerable<string> GetFontFamilies()
        {
            Initialize();
            return _fontNameToFiles.Keys;
        }

        public IEnumerable<string> FontFamiles()
        {
            Initialize();
            return _fontNameToFiles.Keys;
        }

        /// <summary>
        /// Returns nothing for a name that is not an exact key; otherwise the filter below is
        /// deferred, so each enumeration of the result re-reads the candidate files.
        /// </summary>
        public override IEnumerable<string> GetFilesForFont(string fontName)
        {
            Initialize();
            var filesFromInstalledFonts = new List<string>();
            if (!_fontNameToFiles.TryGetValue(fontName, out filesFromInstalledFonts))
                return Enumerable.Empty<string>();

            return filesFromInstalledFonts.Where(x =>
            {
                try
                {
                    TTFFile ttfFile = FontFileReader.ReadTTF(x);
                    if (ttfFile.FullName == fontName)
                        return true;
                    if (ttfFile.FamilyNames.Contains(fontName))
                        return true;
                }
                catch
                {
                }

                // Reached when the file's names differ or reading failed; e.g. fontName "Gentium"
                // still accepts "GentiumPlus-R.ttf" because the comparison ignores case and checks
                // only the start.
                if (new FileInfo(x).Name.StartsWith(fontName, System.StringComparison.OrdinalIgnoreCase))
                    return true;

                return false;
            });

        }

        /// <summary>
        /// Always yields no styles, whatever the inputs.
        /// </summary>
        public override IEnumerable<string> GetStylesForFont(List<string> knownFamilies, string fontName)
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// A missing folder gives an empty sequence instead of throwing; the extension test
        /// lowercases the path, so ".TTF" and ".Otf" also pass.
        /// </summary>
        protected IEnumerable<string> GetFontFilesFromDir(string fontdir)
        {
            return Directory.Exists(fontdir)
                ? Directory.EnumerateFiles(fontdir, "*.*").Where(s => s.ToLowerInvariant().EndsWith(".ttf") || s.ToLowerInvariant().EndsWith(".otf"))
                : Enumerable.Empty<string>();
        }
        #endregion
    }

    public class WindowsFontFileFinder : CrossPlatformFontFileFinder
    {
        private static readonly string fontsfolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts);
        /// <summary>
        /// Built on first use of FontsFromRegistry and reused until PopulateDictionary discards it.
        /// </summary>
        private List<FontInformation> cachedRegistryFonts;

        private IEnumerable<FontInformation> FontsFromRegistry
        {
            get
            {
                if (cachedRegistryFonts == null)
                    cachedRegistryFonts = BuildFontInfoList();
                return cachedRegistryFonts;
            }
        }

        protected override void PopulateDictionary()
        {
            cachedRegistryFonts = null; // read the registry again: fonts may have been installed or removed since ClearCache
            foreach (var fontInformation in FontsFromRegistry)
            {
                List<string> filesFromInstalledFonts;
                // Different registry entries sharing a simple name, such as "Arial (TrueType)" and
                // "Arial Bold (TrueType)", both reduce to "Arial", so their files collect under
                // one key.
                if (!_fontNameToFiles.TryGetValue(fontInformation.SimpleName, out filesFromInstalledFonts))
                    filesFromInstalledFonts = new List<string>();
                // Path.Combine returns the second argument unchanged when it is rooted, so entries
                // already holding a full path keep it.
                filesFromInstalledFonts.Add(Path.Combine(fontsfolder, fontInformation.FileName));
                _fontNameToFiles[fontInformation.SimpleName] = filesFromInstalledFonts;
            }
        }

        #region Private Types

        /// <summary>
        /// We want to keep track of more than just the name from the registry so we have a class
        /// that has the file reference and the simple name (without the file type).
        /// Note simple names from the registry might not match the simple name from the file (TTF tables).
        /// </summary>
        private sealed class FontInformation
        {
            /// <summary>
            /// The name group is lazy, so it grows only until the suffix can match: "Arial Bold
            /// Italic (TrueType)" gives name "Arial " (trimmed later) and suffix "Bold Italic
            /// (TrueType)".
            /// </summary>
            private static readonly Regex fontRegEx = new Regex(@"(?<name>(\s|\w)+?)(?<suffix>(Bold|Bold Italic|Italic)?\s?(\((TrueType|OpenType)\)))", RegexOptions.Compiled);

            public readonly string FileName;
            public readonly string SimpleNameLower;
            public readonly string SimpleName;
            public readonly string Name;
            public readonly string NameLower;
            public readonly List<string> FontFamilyNamesLower;

            public FontInformation(string registryFontName, string fileName, IEnumerable<string> fontFamilyNames)
            {
                Name = registryFontName;
                NameLower = Name.ToLowerInvariant();
                var match = fontRegEx.Match(registryFontName);
                // Entries the pattern cannot match get an empty simple name, so they all share the
                // empty-string key in the dictionary.
                SimpleName = match.Success ? match.Groups["name"].Value.Trim() : "";
                SimpleNameLower = SimpleName.ToLowerInvariant();
                FileName = fileName;
                FontFamilyNamesLower = fontFamilyNames.Select(fn => fn.ToLowerInvariant()).ToList();
            }

            public override string ToString()
            {
                return Name + " (" + FileName + ")";
            }
        }
        #endregion

        private static List<FontInformation> BuildFontInfoList()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Each listed string is split on '=' below, with the display name before it and the
            // file name after.
            List<String> localfonts = PtxUtils.RegistryU.List("hkey_local_machine", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", 0);
            StringList userfonts = PtxUtils.RegistryU.List("hkey_current_user", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", 0);
            localfonts.AddRange(userfonts);
            // Sorting fixes the order in which files are appended to each name's list.
            localfonts.Sort();
            List<FontInformation> fontInfos = new List<FontInformation>(localfonts.Count);
            foreach (var s in localfonts)
                {
                var parts = s.Split('=');
                if (parts.Length==1)
                        continue; // "If there is no display name then this font is an additional data file"
                var filename = parts[1];
                if (!filename.EndsWith("ttf", StringComparison.OrdinalIgnoreCase) && !filename.EndsWith("otf", StringComparison.OrdinalIgnoreCase))
                    continue; // "ignore fonts which are not TrueType or OpenType fonts! (*.fon or *.fnt or *.ttc etc)"
                if (filename.Any(c => Path.GetInvalidPathChars().Contains(c)))
                    continue; // "ignore fonts which have invalid chars in filename"

                var file = Path.Combine(fontsfolder, filename);
                // Family names come from the file's own tables only when it exists; a read failure
                // yields null, replaced by an empty list below.
                IEnumerable<string> fontFamilyNames = File.Exists(file) 
                        ? ErrorUtils.IgnoreErrors("Font may be corrupt or malformed", () => FontFileReader.ReadTTF(file), true)?.FamilyNames 
                        : Enumerable.Empty<string>();

                fontInfos.Add(new FontInformation(parts[0].Trim(), filename, fontFamilyNames ?? Enumerable.Empty<string>()));
                }

            stopwatch.Stop();
            Trace.TraceInformation($"Loading information for {fontInfos.Count} fonts took {stopwatch.ElapsedMilliseconds}ms");
            return fontInfos;
        }
    }

    public class LinuxFontFileFinder : CrossPlatformFontFileFinder
    {
        protected override void PopulateDictionary()
        {
            // Each yielded pair is family then file, so a family with several files gets one list
            // holding all of them.
            foreach (var fontInformation in FindFonts())
            {
                List<string> filesFromInstalledFonts;
                if (!_fontNameToFiles.TryGetValue(fontInformation.Key, out filesFromInstalledFonts))
                    filesFromInstalledFonts = new List<string>();
                filesFromInstalledFonts.Add(fontInformation.Value);
                _fontNameToFiles[fontInformation.Key] = filesFromInstalledFonts;
            }
        }

        /// <summary>
        /// An iterator, so fc-match starts only when the result is enumerated, and the using
        /// disposes the process once enumeration ends; if the program cannot start, nothing is
        /// yielded.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> FindFonts()
        {
            using var fc_process = new Process();
            fc_process.StartInfo.FileName = "fc-match";
            // The format prints one "family;file" line per font, e.g. "DejaVu
            // Sans;/usr/share/fonts/DejaVuSans.ttf" becomes key "DejaVu Sans" with that path.
            fc_process.StartInfo.Arguments = $"-f \"%{{family}};%{{file}}\n\" --all";
            fc_process.StartInfo.UseShellExecute = false;
            fc_process.StartInfo.RedirectStandardOutput = true;

            try
            {
                fc_process.Start();
            }
            catch
            {
                yield break;
            }

            var output = new System.Text.StringBuilder(100000);
            while (!fc_process.WaitForExit(1000))
                output.Append(fc_process.StandardOutput.ReadToEnd());
            output.Append(fc_process.StandardOutput.ReadToEnd());

            // Empty lines are dropped, so a trailing newline adds no entry.
            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var parts = line.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                yield return new KeyValuePair<string, string>(parts[0], parts[1]);
            }
        }
    }

    public class MacOSFontFileFinder : CrossPlatformFontFileFinder
    {
        /// <summary>
        /// Every .ttf or .otf in each folder is read; a file naming several families is listed
        /// under each, and files that fail to read contribute nothing.
        /// </summary>
        protected override void PopulateDictionary()
        {
            //http://stackoverflow.com/a/25589183
            //http://stackoverflow.com/a/27202151

            var fontDirs = new[]
            {
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts),
                "/Library/Fonts/",
                "/Network/Library/Fonts/",
                "/System/Library/Fonts/"
            };

            foreach (var fontdir in fontDirs)
            {
                foreach (var f in GetFontFilesFromDir(fontdir))
                {
                    var ttf = ErrorUtils.IgnoreErrors("Font may be corrupt or malformed", () => FontFileReader.ReadTTF(f), true);
                    foreach (var fontFamily in ttf?.FamilyNames ?? Enumerable.Empty<string>())
                    {
                        // Empty family names and names beginning with '.' are never added as keys.
                        if (!string.IsNullOrEmpty(fontFamily) && !fontFamily.StartsWith('.'))
                        {
                            List<string> files;
                            if (!_fontNameToFiles.TryGetValue(fontFamily, out files))
                                files = new List<string>();
                            files.Add(f);
                            _fontNameToFiles[fontFamily] = files;

                        }
                    }
                }
            }
        }
    }
}
