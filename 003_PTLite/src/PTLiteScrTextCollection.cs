using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;

namespace PTLite
{
	/// <summary>
	/// PTLite's projects: each folder of the projects folder that holds a Settings.xml.
	/// </summary>
	public class PTLiteScrTextCollection : ScrTextCollection
	{
		protected override IEnumerable<ScrText> LoadScrTexts(string settingsDirectory)
		{
			foreach (string folder in Directory.EnumerateDirectories(settingsDirectory)
				.Where(d => File.Exists(Path.Combine(d, ProjectFileManager.SettingsFileName))))
			{
				ScrText scrText;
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
		}
	}
}
