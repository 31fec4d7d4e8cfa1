using System;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data.ProjectFileAccess;

namespace Paratext.Data
{
	/// <summary>
	/// A project's settings: the elements of the Settings.xml file in its folder, each one a named setting.
	/// </summary>
	public class ProjectSettings
	{
		const string RootElement = "ScriptureText";
		readonly ProjectFileManager _fileManager;
		readonly XDocument _settings;

		public ProjectSettings(ProjectFileManager fileManager)
		{
			_fileManager = fileManager;
			_settings = fileManager.Exists(ProjectFileManager.SettingsFileName)
				? XDocument.Parse(fileManager.ReadAllText(ProjectFileManager.SettingsFileName))
				: new XDocument(new XElement(RootElement));
		}

		public string GetSetting(string name) => _settings.Root.Element(name)?.Value;

		public void SetSetting(string name, string value)
		{
			XElement element = _settings.Root.Element(name);
			if (element == null)
				_settings.Root.Add(element = new XElement(name));
			element.Value = value ?? "";
		}

		/// <summary>Writes the settings back to Settings.xml.</summary>
		public void Save()
		{
			_fileManager.WriteAllText(ProjectFileManager.SettingsFileName, _settings.ToString());
		}

		public string Name => GetSetting("Name");

		public string FullName
		{
			get => GetSetting("FullName");
			set => SetSetting("FullName", value);
		}

		public string Copyright
		{
			get => GetSetting("Copyright");
			set => SetSetting("Copyright", value);
		}

		/// <summary>The project's id; a project without one gets a new id when it is first read.</summary>
		public HexId Guid
		{
			get
			{
				if (string.IsNullOrEmpty(GetSetting("Guid")))
					SetSetting("Guid", HexId.CreateNew().Id);
				return new HexId(GetSetting("Guid"));
			}
		}

		/// <summary>Resources from the Digital Bible Library have their licence checked.</summary>
		public bool RequiresDBLCheck => GetSetting("ResourceProjectDBL") == "T";
	}

	/// <summary>An id written as hexadecimal digits, such as a project's guid.</summary>
	public class HexId
	{
		public HexId(string id)
		{
			Id = id.ToLowerInvariant();
		}

		public string Id { get; }

		public static HexId CreateNew() => new HexId(string.Concat(System.Guid.NewGuid().ToByteArray().Select(b => b.ToString("x2"))));

		public override string ToString() => Id;
	}
}
