using System;
using System.IO;

namespace PtxUtils.Files
{
	public static class BackupFileUtils
	{
		/// <summary>
		/// Writes <paramref name="file"/> safely: <paramref name="write"/> writes a temporary file beside it, which then
		/// replaces the file; the previous contents stay in "file.bak". If writing fails, the file is left as it was.
		/// </summary>
		public static void WriteFileCreatingBackup(string file, Action<string> write)
		{
			// The temporary file sits beside the target, so File.Replace and File.Move stay within
			// one folder.
			string tempFile = file + ".tmp";
			try
			{
				write(tempFile);
			}
			catch
			{
				// A failed write leaves no partial temporary file behind, and the original
				// exception is rethrown unchanged.
				if (File.Exists(tempFile))
					File.Delete(tempFile);
				throw;
			}

			// File.Replace needs an existing destination, so a first write is a plain move; any
			// older .bak is overwritten.
			if (File.Exists(file))
				File.Replace(tempFile, file, file + ".bak");
			else
				File.Move(tempFile, file);
		}
	}
}
