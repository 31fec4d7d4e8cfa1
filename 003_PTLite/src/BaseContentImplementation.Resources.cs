using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Archiving;
using Paratext.Data.ProjectFileAccess;
using PTLite.jsonInterops;
using SharedNonPortable;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region installing resources
		/// <summary>What the page shows of installable resources: whether each is installed, and has a later revision than the installed one.</summary>
		protected IEnumerable<ResourceInfo> InstallResourcesCollectionToResourceInfoCollection(IEnumerable<InstallableResource> resources)
		{
			return resources.Select(resource =>
			{
				ScrText installed = ScrTextCollection.Find(resource.Name);
				int installedRevision = (installed?.FileManager as ZippedProjectFileManagerBase)?.DBLResourceSettings.Revision ?? 0;
				return new ResourceInfo(resource.Name, resource.FullName, resource.Settings?.LanguageName, installed != null,
					installed != null && resource.Revision > installedRevision)
				{
					isDictionary = resource.Settings?.TranslationInfo.Type == ProjectType.Dictionary,
				};
			});
		}

		/// <summary>The resource files (.p8z) of a folder the user picks: the platform has the folder picker.</summary>
		public abstract void GetLocalResources(Action<List<ResourceInfo>> resourcesCallback);

		/// <summary>True when a project or resource of this name is on the device.</summary>
		public virtual bool IsPresent(string project) => ScrTextCollection.IsPresent(project);

		/// <summary>
		/// Installs a resource of the folder <see cref="GetLocalResources"/> last listed (a dictionary into the dictionaries
		/// folder); false when it has no such resource or the installation didn't take.
		/// </summary>
		public virtual bool InstallLocalResource(string project)
		{
			InstallableResource resource = _installableLocalResources?.FirstOrDefault(r => r.Name == project);
			if (resource?.Settings?.TranslationInfo.Type == ProjectType.Dictionary)
			{
				resource = new InstallableDictionary(resource.FilePath, new PTLiteProjectDeleter(), new PTLiteMigrationOperations(),
					new PTLiteZippedResourcePasswordProvider());
			}
			return resource != null && resource.Install();
		}
		#endregion
	}
}
