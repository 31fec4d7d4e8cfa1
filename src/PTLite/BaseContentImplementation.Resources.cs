using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using NetLoc;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Archiving;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.Users;
using Paratext.Marble;
using PTLite.jsonInterops;
using PtxUtils;
using SharedNonPortable;

namespace PTLite
{
	public abstract partial class BaseContentImplementation
	{
		#region installing resources
		List<InstallableDBLResource> _dblResources = new List<InstallableDBLResource>();

		/// <summary>What the page shows of a resource: whether it is installed, and has a later revision than the installed one.</summary>
		static ResourceInfo Info(string name, string fullName, string languageName, int revision, bool isDictionary)
		{
			ScrText installed = ScrTextCollection.Find(name);
			// A resource that isn't installed, or isn't zipped, counts as revision 0. For example,
			// installed 3 and offered 5 is an update; installed 5 and offered 5 isn't.
			int installedRevision = (installed?.FileManager as ZippedProjectFileManagerBase)?.DBLResourceSettings.Revision ?? 0;
			return new ResourceInfo(name, fullName, languageName, installed != null, installed != null && revision > installedRevision) { isDictionary = isDictionary };
		}

		protected IEnumerable<ResourceInfo> InstallResourcesCollectionToResourceInfoCollection(IEnumerable<InstallableResource> resources)
		{
			return resources.Select(resource => Info(resource.Name, resource.FullName, resource.Settings?.LanguageName, resource.Revision,
				resource.Settings?.TranslationInfo.Type == ProjectType.Dictionary));
		}

		/// <summary>The Digital Bible Library (see InternetAccess.DBLServer), asked for the device's user; null when none is set.</summary>
		static RESTClient DBLClient()
		{
			// Null when no library is set or the internet isn't available. Callers must handle
			// null.
			if (InternetAccess.DBLServer == null || InternetAccess.Status != InternetAccessStatus.Available)
				return null;
			var client = new RESTClient(InternetAccess.DBLServer, Platform.PackageVersion);
			client.SetAuthentication(RegistrationInfo.DefaultUser.Name, RegistrationInfo.DefaultUser.RegistrationCode);
			return client;
		}

		/// <summary>
		/// The resources the Digital Bible Library offers. Only a registered user may have them: a user the registry doesn't
		/// accept (see <see cref="IsRegistered"/>) is told so, and gets none; so does a device that can't reach the library.
		/// </summary>
		protected void GetDBLResourcesInternal(Action<List<ResourceInfo>> resourcesCallback)
		{
			if (!IsRegistered)
			{
				Alert.Show(Localizer.Str("Only a registered user can install resources from the Digital Bible Library."), Localizer.Str("Paratext"));
				resourcesCallback(null);
				return;
			}
			try
			{
				// A null client is thrown as HttpRequestException, so it is handled as an
				// unreachable library. The "type" field decides between a Marble resource and a
				// DBL resource.
				_dblResources = JArray.Parse(DBLClient()?.Get("resources") ?? throw new HttpRequestException("No Digital Bible Library is set"))
					.Select(r => (string)r["type"] == nameof(ProjectType.MarbleResource)
						? new InstallableRemoteMarbleResource((string)r["name"], (string)r["fullName"], (string)r["languageName"], (int)r["revision"])
						: new InstallableDBLResource((string)r["name"], (string)r["fullName"], (string)r["languageName"], (int)r["revision"],
							(string)r["type"] == nameof(ProjectType.Dictionary))).ToList();
			}
			catch (HttpRequestException e)
			{
				TraceError("The Digital Bible Library can't be reached: {0}", e.Message);
				Alert.Show(Localizer.Str("The Digital Bible Library can't be reached."), Localizer.Str("Paratext"));
				resourcesCallback(null);
				return;
			}
			// _dblResources is replaced only on success. After a failure the previous listing
			// stays, and InstallResource still uses it.
			resourcesCallback(_dblResources.Select(r => Info(r.Name, r.FullName, r.LanguageName, r.Revision, r.IsDictionary)).ToList());
		}

		public virtual void GetDBLResources(Action<List<ResourceInfo>> resourcesCallback) => GetDBLResourcesInternal(resourcesCallback);

		/// <summary>Downloads a resource that the Digital Bible Library last listed, and installs it; false when it listed none of this name.</summary>
		public virtual bool InstallResource(string project)
		{
			// The name must match exactly; case counts.
			InstallableDBLResource resource = _dblResources.FirstOrDefault(r => r.Name == project);
			string file = Path.Combine(Files, "cache", "dbl", project + ResourceScrText.FileExtension);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// Short-circuits: nothing is downloaded for an unlisted name, and the download must
			// return true before installing. The file name is also the path asked of the library.
			return resource != null && DBLClient()?.GetFile("resources/" + Path.GetFileName(file), file) == true && Install(new InstallableResource(file,
				new PTLiteProjectDeleter(), new PTLiteMigrationOperations(), new PTLiteZippedResourcePasswordProvider()));
		}

		/// <summary>The resource files (.p8z) of a folder the user picks: the platform has the folder picker.</summary>
		public abstract void GetLocalResources(Action<List<ResourceInfo>> resourcesCallback);

		/// <summary>
		/// Installs a resource of the folder <see cref="GetLocalResources"/> last listed (a dictionary into the dictionaries
		/// folder); false when it has no such resource or the installation didn't take.
		/// </summary>
		public virtual bool InstallLocalResource(string project) => Install(_installableLocalResources?.FirstOrDefault(r => r.Name == project));

		/// <summary>Installs a resource (a dictionary into the dictionaries folder); false when there is none or the installation didn't take.</summary>
		static bool Install(InstallableResource resource)
		{
			// A dictionary is wrapped again from the same file so it installs into the
			// dictionaries folder. A null resource fails this test and gives false below.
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
