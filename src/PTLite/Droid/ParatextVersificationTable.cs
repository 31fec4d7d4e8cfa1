using System.IO;
using SIL.Scripture;
using Xamarin.Forms;

namespace PTLite.Droid
{
	/// <summary>
	/// The versifications: the standard ones come with the app's Paratext files (assets copied to files/paratext).
	/// </summary>
	public class ParatextVersificationTable : Versification.Table
	{
		protected override string FindVersificationFile(string fileName)
		{
			// For example, DataDir/files/paratext/fileName. Null when the file isn't there.
			string path = Path.Combine(Forms.Context.ApplicationInfo.DataDir, "files", "paratext", fileName);
			return File.Exists(path) ? path : null;
		}
	}
}
