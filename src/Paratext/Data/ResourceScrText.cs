using System.IO;
using System.IO.Compression;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.Users;

namespace Paratext.Data
{
	/// <summary>The short name of a project or resource.</summary>
	public class ProjectName
	{
		public ProjectName(string shortName)
		{
			ShortName = shortName;
		}

		public string ShortName { get; }

		/// <summary>
		/// Lets a short name be passed as a plain string wherever a ProjectName is asked for.
		/// </summary>
		public static implicit operator ProjectName(string shortName) => new ProjectName(shortName);
	}

	/// <summary>
	/// A resource: a read-only project read from its zip file (.p8z, see ZippedProjectFileManager), in the resources folder
	/// or, for a dictionary, the dictionaries folder.
	/// </summary>
	public class ResourceScrText : ScrText
	{
		public const string FileExtension = ".p8z";

		/// <param name="options">Options of the kind of resource (the Marble resources give theirs); every resource is read the same way.</param>
		public ResourceScrText(ProjectName name, RegistrationInfo user, IZippedResourcePasswordProvider passwordProvider, params bool[] options)
			: base(Path.Combine(ScrTextCollection.ResourcesDirectory, name.ShortName))
		{
		}

		/// <summary>The resource's zip file.</summary>
		protected virtual string GetZipPath()
		{
			string path = Path.Combine(ScrTextCollection.ResourcesDirectory, Name + FileExtension);
			// When the resources folder has no such file, the dictionaries folder's path is given
			// whether or not a file is there.
			return File.Exists(path) ? path : Path.Combine(ScrTextCollection.DictionariesDirectory, Name + FileExtension);
		}

		/// <summary>
		/// The base constructor reads the settings through this, so it runs before this class's
		/// constructor body. While it runs, Name is still the folder's name, the resource's short
		/// name.
		/// </summary>
		protected override ProjectFileManager CreateFileManager() => new ZippedProjectFileManager(GetZipPath());

		/// <summary>
		/// True when a resource file can be installed as <paramref name="installedFile"/>: it is a zip that holds the resource's
		/// settings, and not the installed file itself.
		/// </summary>
		public static bool CheckResource(string resourceFile, string installedFile, IZippedResourcePasswordProvider passwordProvider)
		{
			// The same file given twice is refused, however its two paths are spelled, as long as
			// they resolve alike.
			if (Path.GetFullPath(resourceFile) == Path.GetFullPath(installedFile))
				return false;
			try
			{
				// Only a file that isn't a valid zip is answered false here; other errors of
				// opening it, such as a missing file, reach the caller.
				using (ZipArchive zip = ZipFile.OpenRead(resourceFile))
					return zip.GetEntry(ProjectFileManager.SettingsFileName) != null;
			}
			catch (InvalidDataException)
			{
				return false;
			}
		}
	}
}
