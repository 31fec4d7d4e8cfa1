// Stand-in for SIL.IO's RobustFile (part of SIL's libraries): file operations that retry for a while when another
// process briefly holds the file.
using System;
using System.IO;
using System.Threading;

namespace SIL.IO
{
	public static class RobustFile
	{
		private const int Attempts = 10;

		public static void Delete(string path)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					File.Delete(path);
					return;
				}
				catch (Exception e) when ((e is IOException || e is UnauthorizedAccessException) && attempt < Attempts)
				{
					Thread.Sleep(100);
				}
			}
		}
	}
}
