using System.IO;
using System.Linq;
using Paratext.Data.FileTypes;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;

namespace Paratext.Data.Archiving
{
	/// <summary>A resource file (.p8z) that can be installed on this device: a zip of the resource's project folder.</summary>
	public class InstallableResource
	{
		protected readonly IProjectDeleter _projectDeleter;
		protected readonly IMigrationOperations _migrationOperations;
		protected readonly IZippedResourcePasswordProvider _passwordProvider;
		/// <summary>The folder that holds the resource file.</summary>
		protected readonly string sourceDirectory;
		readonly ZippedProjectFileManager _fileManager;

		/// <summary>Reads the resource's settings from the file (which throws when it isn't a zip).</summary>
		public InstallableResource(string filePath, IProjectDeleter projectDeleter, IMigrationOperations migrationOperations,
			IZippedResourcePasswordProvider passwordProvider)
		{
			_projectDeleter = projectDeleter;
			_migrationOperations = migrationOperations;
			_passwordProvider = passwordProvider;
			FilePath = filePath;
			sourceDirectory = Path.GetDirectoryName(filePath);
			Name = Path.GetFileNameWithoutExtension(filePath);
			_fileManager = new ZippedProjectFileManager(filePath);
			// Settings are read only when the zip holds a settings file. Otherwise Settings stays
			// null and IsInvalid is true.
			if (_fileManager.Exists(ProjectFileManager.SettingsFileName))
				Settings = new ProjectSettings(_fileManager);
		}

		/// <summary>The resource file.</summary>
		public string FilePath { get; }

		/// <summary>The resource's short name: its file's name.</summary>
		public string Name { get; }

		/// <summary>The resource's settings; null when the file holds none.</summary>
		public ProjectSettings Settings { get; }

		/// <summary>
		/// Null when the file holds no settings.
		/// </summary>
		public string FullName => Settings?.FullName;

		/// <summary>A file without the settings of a resource can't be installed.</summary>
		public bool IsInvalid => Settings == null;

		/// <summary>The resource's revision in the Digital Bible Library (0 when it says none).</summary>
		public int Revision => _fileManager.DBLResourceSettings.Revision;

		/// <summary>The resource already installed with this one's id (perhaps under another name), or null.</summary>
		public ScrText ExistingScrText => ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible)
			.FirstOrDefault(scrText => scrText.IsResourceProject && scrText.Settings.Guid.Id == Settings?.Guid.Id);

		/// <summary>Copies the resource file into the resources folder and finds the projects again; false when it isn't a resource.</summary>
		public virtual bool Install()
		{
			// The installed copy is named after this file, so installing a file whose name is
			// already installed overwrites that copy.
			string installedFile = Path.Combine(ScrTextCollection.ResourcesDirectory, Name + ResourceScrText.FileExtension);
			// A file that fails this test is left alone: nothing is deleted or copied.
			if (!ResourceScrText.CheckResource(FilePath, installedFile, _passwordProvider))
				return false;
			ScrText existing = ExistingScrText;
			// An installed resource with the same id under another name is deleted, so the id is
			// never installed twice. One with the same name is overwritten by the copy below.
			if (existing != null && existing.Name != Name)
				_projectDeleter.DeleteProject(existing);
			// Overwrites an installed file of the same name.
			FileUtils.CopyFileWithException(FilePath, installedFile, true);
			// Runs only after the copy, so the collection finds the new file.
			ScrTextCollection.RefreshScrTexts();
			return true;
		}
	}
}
