using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace SharedNonPortable
{
	/// <summary>
	/// Maps versioned asset folders to version numbers; the integer part of a number is its major
	/// version and its printed decimals the minor.
	/// </summary>
	public static class AssetVersionNumbers
	{
		public const string ProductVersionNumber = "9.5.16.30";
		//
		//************************  READ THIS BEFORE UPGRADING AN ASSET VERSION NUMBER (add, remove, update)  *******************************
		//
		// All assets are versioned, so they can be updated easily via repository without breaking high availability (e.g. documentation, help, setup, project, template, autocorrect, etc.)
		// We are currently using an "on Read and Write" upgrade strategy, but a "Load and Save" upgrade strategy will be better in the future. 
		//
		// Versioned files are in subdirectories where pathname contains the folder.
		//
		// IMPORTANT: When a file is being versioned, here are some questions to ask yourself:
		// 1. Is the file being version upgraded without any changes other than version numbers, then don't update anything in this file.
		// 2. How big (number of megabytes) is the file being versioned?
		// 3. Is it a text file or binary file?
		//
		// * Updating the minor number is a a LOT OF WORK since all installations will have to be updated from the beginning;
		//   usually very little would have to chnage, but the work is the same (and setup size will become large).
		// * Normally, if a text file is not too large, we prefer to pick the "on Read and Write" upgrade-strategy, but if the file
		//   is large or it is a binary file, we chose a different strategy.  It must be a deliberate decision since the performance impact could be huge.
		//   An example of a file being large is if it has about 150 megabytes.
		// 4. Type of upgrades:
		//    * Forwards-compatible upgrade: Software of the same major number can handle (must be able to read and write) any file (e.g. project) created with this major number.
		//    * Backwards-compatible upgrade: Software of one major number can handle any files (e.g. project) created with an older major number.
		//
		//  Getter (read)(call from anyway and always use, always available):
		//  * (forwards) static int GetMajorVersionNumber(string folder)
		//  * (forwards) static int GetMinorVersionNumber(string folder)
		//  * (forwards) static double GetVersionNumber(string folder)
		//
		// Setter (write):
		//  * (no upgrade support) directly in this file if your component only exists and is usedd in Paratext (e.g. HTML, Paratext, Paratext8Projects, Python27, HG (external libraries))
		//  * (backwards) DataFileVersion
		//  * (backwards) SettingsFileVersion
		//  * (backwards) CacheFileVersion
		//  
		// To see how to handle a change by an example, see commit for excuding Python 2.1 and upgrading Python 2.7.
		// For Prcjoect Templates and Autocorrect, the rules mostly stay, but we have moved the Setters to a 2 different places
		//

		public const double Html = 0.1627;
		/// <summary>
		/// The decimals as printed set the minor number, so 1.10 and 1.1 are the same value, both
		/// with minor 1.
		/// </summary>
		public const double Paratext = 1;
		public const double Paratext8Projects = 0.38;
		public const double Python27 = 3; // upgraded from 2.7 to 3
		public const double HG = 2.1;
		public const double Settings = 2.3;
		public const double Cache = 11;
		public const double FactoryTerms = 1.1;
		public const double FactoryParallelPassages = 1.1;
		public const double ProjectComments = 1;

		/// <summary>
		/// Folder names are matched case-insensitively by GetVersionNumber.
		/// </summary>
		public const string VersionedFolderHtml = "html";
		public const string VersionedFolderParatext = "paratext";
		public const string VersionedFolderParatext8Projects = "Paratext8Projects";
		public const string VersionedFolderPython27 = "python2.7";
		public const string VersionedFolderHG = "hg";
		public const string VersionedFolderSettings = "settings";
		public const string VersionedFolderCache = "cache";
		public const string VersionedFolderFactoryTerms = "Terms";
		public const string VersionedFolderFactoryParallelPassages = "ParallelPassages";
		public const string VersionedFolderProjectComments = "ProjectComments";

		public static int GetMajorVersionNumber(string folder)
		{
			// The cast truncates: Settings 2.3 gives 2, Html 0.1627 gives 0.
			return (int) GetVersionNumber(folder);
		}

		// For example, a minor version number is 1 for "1.5"
		public static int GetMinorVersionNumber(string folder)
		{
			double version = GetVersionNumber(folder);
			// Invariant culture keeps '.' as the separator under any locale; Html 0.1627 prints
			// "0.1627", giving minor 1627, while Cache 11 prints "11" and gives 0.
			string[] parts = version.ToString(CultureInfo.InvariantCulture).Split('.');
			if (parts.Length != 2)
				return 0; // e.g. "2.0" is a valid version number, but its string version doesn't have a separator "."
			return int.Parse(parts[1]);
		}

		[SuppressMessage("Gendarme.Rules.Smells", "AvoidLargeMethodsRule", Justification = "Simple methods of one kind.")]
		public static double GetVersionNumber(string folder)
		{
			// Case labels must be lowercase because the input is lowered, so folders whose
			// constant has capitals appear as lowercase literals and must be kept in step with
			// those constants. A null folder throws NullReferenceException here.
			switch (folder.ToLowerInvariant())
			{
				case VersionedFolderHtml:
					return Html;

				case VersionedFolderParatext:
					return Paratext;

				case "paratext8projects":
					return Paratext8Projects;

				case VersionedFolderPython27:
					return Python27;

				case VersionedFolderHG:
					return HG;

				case VersionedFolderSettings:
					return Settings;

				case VersionedFolderCache:
					return Cache;

				case "terms":
					return FactoryTerms;

				case "parallelpassages":
					return FactoryParallelPassages;

				case "projectcomments":
					return ProjectComments;

				default:
					//AssetVersionNumberPublish is checking that all case directories exists in this file...
					throw new System.NotImplementedException(folder);
			}
		}
	}
}
