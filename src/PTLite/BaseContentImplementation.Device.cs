using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PtxUtils.Fonts;
using PTLite.jsonInterops;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region the device: reset, localizations, fonts, files and links
		/// <summary>Drops the settings on the device (the app then restarts).</summary>
		public abstract void ResetSettings();

		/// <summary>The localizations that ship with the app.</summary>
		public abstract IEnumerable<LocLanguageInfo> GetLocalizationLanguages();

		/// <summary>
		/// A localization file's language: its code (the file's name), its name in that language, and the share of the
		/// file's strings that are translated (one that isn't wholly translated is a beta).
		/// </summary>
		protected static LocLanguageInfo LocFileToLocLanguageInfo(string xlfFile, Func<string, IEnumerable<string>> readLines)
		{
			string code = Path.GetFileNameWithoutExtension(xlfFile);
			// Elements are matched by local name, so the XLIFF namespace doesn't matter.
			XElement[] units = XDocument.Parse(string.Join("\n", readLines(xlfFile))).Descendants().Where(e => e.Name.LocalName == "trans-unit").ToArray();
			// A unit with a missing or empty target counts as untranslated.
			int translated = units.Count(unit => !string.IsNullOrEmpty(unit.Elements().FirstOrDefault(e => e.Name.LocalName == "target")?.Value));
			// Integer division rounds down, so 199 of 200 gives 99 and is a beta. A file with no
			// units gives 0.
			int percent = units.Length == 0 ? 0 : translated * 100 / units.Length;
			// The file name must be a culture code that GetCultureInfo knows; otherwise it throws
			// CultureNotFoundException.
			return new LocLanguageInfo(CultureInfo.GetCultureInfo(code).NativeName, code, percent < 100, percent);
		}

		/// <summary>Asks the user for a font file to install.</summary>
		public abstract void RequestInstallFont();

		/// <summary>The files of a font installed on the device (none for a font it doesn't have).</summary>
		public virtual IEnumerable<string> GetFilesForFont(string fontFamily) => FontFileFinder.Default.GetFilesForFont(fontFamily).ToList();

		/// <summary>The files and folders of a folder of the app's data folder.</summary>
		public abstract Folder GetFilesAndFolders(string relativePath);

		/// <summary>Deletes a file or folder of the app's data folder.</summary>
		public abstract void DeleteFile(string relativePath);

		/// <summary>The text of a file of the app's data folder.</summary>
		public abstract string ReadFile(string relativePath);

		/// <summary>Opens a web link in the device's browser.</summary>
		public abstract void OpenUrl(string url);
		#endregion
	}
}
