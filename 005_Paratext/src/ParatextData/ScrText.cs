using System.IO;
using Paratext.Data.ProjectFileAccess;

namespace Paratext.Data
{
	/// <summary>
	/// A Scripture project (or resource) on this device: its folder and its settings.
	/// </summary>
	public class ScrText
	{
		public ScrText(string directory)
		{
			Directory = directory;
			FileManager = new ProjectFileManager(directory);
			Settings = new ProjectSettings(FileManager);
		}

		/// <summary>The project's folder.</summary>
		public string Directory { get; }

		/// <summary>The project's short name (its folder's name when the settings don't give one).</summary>
		public string Name => Settings.Name ?? Path.GetFileName(Directory);

		public ProjectSettings Settings { get; }

		public ProjectFileManager FileManager { get; }

		/// <summary>A resource is a zipped, read-only project.</summary>
		public bool IsResourceProject => FileManager is ZippedProjectFileManagerBase;

		public override string ToString() => Name;
	}
}
