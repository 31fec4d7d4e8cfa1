using System.IO;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;

namespace PTLite
{
	/// <summary>Removes a project from PTLite's projects folder.</summary>
	public class PTLiteProjectDeleter : IProjectDeleter
	{
		/// <summary>Deletes the project's folder (holding its write lock) and takes it out of the list of projects.</summary>
		public void DeleteProject(ScrText scrText)
		{
			using (WriteLockManager.Default.ObtainLock(WriteScope.ProjectText(scrText)))
			{
				if (Directory.Exists(scrText.Directory))
					Directory.Delete(scrText.Directory, true);
				ScrTextCollection.Remove(scrText);
			}
		}
	}

	/// <summary>Brings PTLite's projects and resources up to date.</summary>
	public class PTLiteMigrationOperations : IMigrationOperations
	{
	}

	/// <summary>Gives the passwords of PTLite's zipped resources.</summary>
	public class PTLiteZippedResourcePasswordProvider : IZippedResourcePasswordProvider
	{
	}
}
