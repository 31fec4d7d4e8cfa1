using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.Users;
using Paratext.Marble;

namespace PTLite
{
	/// <summary>
	/// PTLite's projects: each folder of the projects folder that holds a Settings.xml, and the resources (.p8z) of the
	/// resources and dictionaries folders (a Marble resource as a MarbleScrText).
	/// </summary>
	public class PTLiteScrTextCollection : ScrTextCollection
	{
		protected override IEnumerable<ScrText> LoadScrTexts(string settingsDirectory)
		{
			// Only folders with a settings file count as projects.
			foreach (string folder in Directory.EnumerateDirectories(settingsDirectory)
				.Where(d => File.Exists(Path.Combine(d, ProjectFileManager.SettingsFileName))))
			{
				ScrText scrText;
				// C# allows no yield return inside a try that has a catch, so the project is built
				// here and yielded after. A project whose settings don't parse is logged and
				// skipped without ending the enumeration.
				try
				{
					scrText = new ScrText(folder);
				}
				catch (System.Xml.XmlException e)
				{
					Trace.TraceError($"Project in {folder} has unreadable settings: {e.Message}");
					continue;
				}
				yield return scrText;
			}
			// A missing resources or dictionaries folder is skipped. A Marble resource is opened
			// again by name as a MarbleScrText.
			foreach (string file in new[] { ResourcesDirectory, DictionariesDirectory }.Where(Directory.Exists)
				.SelectMany(folder => Directory.EnumerateFiles(folder, "*" + ResourceScrText.FileExtension)))
			{
				var resource = new ResourceScrText(Path.GetFileNameWithoutExtension(file), RegistrationInfo.DefaultUser, new PTLiteZippedResourcePasswordProvider());
				yield return resource.Settings.TranslationInfo.Type == ProjectType.MarbleResource
					? new MarbleScrText(resource.Name, new PTLiteZippedResourcePasswordProvider()) : resource;
			}
		}
	}
}
