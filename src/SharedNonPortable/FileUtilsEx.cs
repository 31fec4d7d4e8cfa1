using System.IO;
using System.Linq;
using PtxUtils;

namespace SharedNonPortable
{
	public static class FileUtilsEx
	{
		/// <summary>
		/// Find a file in its folder ignoring the case of its name.
		/// </summary>
		public static FileInfo FindFile(string fullPath)
		{
			var fi = new FileInfo(fullPath);
			var di = fi.Directory;
			if (di is null || !di.Exists) return null;

			// If several names differ only by case, whichever the enumeration yields first is
			// returned.
			return di.EnumerateFiles().FirstOrDefault(x => x.Name.ToLowerInvariant() == fi.Name.ToLowerInvariant());
		}

		public static string FixCase(string fullPath)
		{
			if (Platform.IsWindows)
				return fullPath;
			// With no match, the path comes back unchanged.
			return FindFile(fullPath)?.FullName ?? fullPath; // Case sensitivity issue on Linux
		}


	}
}
