using System.Globalization;
using System.IO;
using SharedNonPortable;

namespace PTLite
{
	/// <summary>
	/// Each folder of assets copied out of the app package has a version marker beside it,
	/// so a folder is copied again only when its AssetVersionNumbers version changes.
	/// </summary>
	public static class AssetUtils
	{
		static string VersionFile(string files, string folder) => Path.Combine(files, folder + ".version");

		public static bool ShouldCopyAssets(string files, string folder, bool copyAll = false)
		{
			string versionFile = VersionFile(files, folder);
			// Assets are copied when forced, when there is no marker, or when the marker differs
			// from the current version. Trim tolerates a trailing newline, and the invariant
			// culture makes the text compare the same in any locale.
			return copyAll || !File.Exists(versionFile) ||
				File.ReadAllText(versionFile).Trim() != AssetVersionNumbers.GetVersionNumber(folder).ToString(CultureInfo.InvariantCulture);
		}

		public static void WriteVersionFile(string files, string folder)
		{
			// The folder is created first so the marker can be written on a fresh install.
			Directory.CreateDirectory(files);
			File.WriteAllText(VersionFile(files, folder), AssetVersionNumbers.GetVersionNumber(folder).ToString(CultureInfo.InvariantCulture));
		}

		public static void DeleteVersionFile(string files, string folder)
		{
			// Without the marker the next ShouldCopyAssets returns true. File.Delete doesn't throw
			// for a missing file.
			File.Delete(VersionFile(files, folder));
		}
	}

	/// <summary>The app package's assets.</summary>
	public interface IAssetManager
	{
		/// <summary>Names of the entries of an asset folder; none for a file or a missing folder.</summary>
		string[] List(string path);

		Stream Open(string path);
	}
}
