using System;
using System.IO;

namespace Paratext.InternalShared.Utils
{
	/// <summary>
	/// Relative paths resolve against the current directory before the URI is made.
	/// </summary>
	public static class UriHelper
	{
		/// <summary>The file: URI of a path.</summary>
		public static Uri CreateUri(string path) => new Uri(Path.GetFullPath(path));
	}
}
