using System;
using Paratext.Data.ProjectFileAccess;

namespace Paratext.Data.Archiving
{
	/// <summary>A resource file (.p8z) that can be installed on this device.</summary>
	public class InstallableResource
	{
		public InstallableResource(string filePath, IProjectDeleter projectDeleter, IMigrationOperations migrationOperations,
			IZippedResourcePasswordProvider passwordProvider) => throw new NotImplementedException("J39");

		public string Name => throw new NotImplementedException("J39");

		public string FullName => throw new NotImplementedException("J39");

		public bool IsInvalid => throw new NotImplementedException("J39");
	}
}
