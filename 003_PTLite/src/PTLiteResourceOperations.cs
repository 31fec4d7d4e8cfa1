using Paratext.Data;
using Paratext.Data.ProjectFileAccess;

namespace PTLite
{
	/// <summary>Removes a project from PTLite's projects folder.</summary>
	public class PTLiteProjectDeleter : IProjectDeleter
	{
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
