using System;
using System.IO;

namespace Paratext.Data.FileTypes
{
	/// <summary>File and folder operations that report failure with an exception.</summary>
	public static class FileUtils
	{
		public static void CreateFolderWithException(string folder) => Directory.CreateDirectory(folder);

		/// <summary>True when a file can be written in the folder.</summary>
		public static bool FolderIsWritable(string folder)
		{
			// A new random name, so the probe can't overwrite or delete an existing file.
			string probe = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
			// Only IO and access errors count as not writable; other exceptions, such as from a
			// bad path, pass to the caller.
			try
			{
				File.WriteAllText(probe, "");
				File.Delete(probe);
				return true;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return false;
			}
		}

		public static void CopyFileWithException(string source, string destination, bool overwrite) => File.Copy(source, destination, overwrite);
	}
}
