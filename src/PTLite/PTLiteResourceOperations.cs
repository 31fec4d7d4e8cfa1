using System.IO;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;

namespace PTLite
{
	/// <summary>Removes a project from PTLite's projects folder.</summary>
	public class PTLiteProjectDeleter : IProjectDeleter
	{
		/// <summary>Deletes the project's folder (a resource's file too) holding its write lock, and takes it out of the list of projects.</summary>
		public void DeleteProject(ScrText scrText)
		{
			// The write lock is held until the project is also out of the collection, so no write
			// can reach it halfway through deletion.
			using (WriteLockManager.Default.ObtainLock(WriteScope.ProjectText(scrText)))
			{
				if (Directory.Exists(scrText.Directory))
					Directory.Delete(scrText.Directory, true);
				// A zipped resource's zip file is deleted apart from its folder.
				if (scrText.FileManager is ZippedProjectFileManager zipped)
					File.Delete(zipped.ZipPath);
				ScrTextCollection.Remove(scrText);
			}
		}
	}

	/// <summary>Brings PTLite's projects and resources up to date.</summary>
	public class PTLiteMigrationOperations : IMigrationOperations
	{
		/// <summary>PTLite reads its projects and resources as they are.</summary>
		public UnsupportedReason MigrateProjectIfNeeded(ScrText scrText) => UnsupportedReason.Supported;
	}

	/// <summary>Gives the passwords of PTLite's zipped resources.</summary>
	public class PTLiteZippedResourcePasswordProvider : IZippedResourcePasswordProvider
	{
	}
}
