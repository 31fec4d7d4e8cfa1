using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>Reads and writes the files of a project's folder.</summary>
	public class ProjectFileManager
	{
		public const string SettingsFileName = "Settings.xml";

		public ProjectFileManager(string directory)
		{
			Directory = directory;
		}

		public string Directory { get; }

		/// <summary>
		/// File names are relative to Directory and may name a subfolder, such as "figures/a.jpg".
		/// </summary>
		public virtual bool Exists(string fileName) => File.Exists(Path.Combine(Directory, fileName));

		public virtual string ReadAllText(string fileName) => File.ReadAllText(Path.Combine(Directory, fileName));

		/// <summary>The root element of an XML file of the project, or null when the project has no such file.</summary>
		public XElement ReadXml(string fileName) => Exists(fileName) ? XElement.Parse(ReadAllText(fileName)) : null;

		/// <summary>
		/// A resource's manager overrides this to throw, as a resource's files can't be written.
		/// </summary>
		public virtual void WriteAllText(string fileName, string text) => File.WriteAllText(Path.Combine(Directory, fileName), text);

		/// <summary>The folder that holds the project's figures.</summary>
		public string FiguresDirectory => Path.Combine(Directory, "figures");

		/// <summary>The full path of a figure of the project (its figures folder holds them).</summary>
		public virtual string MakeSureFigureIsAccessible(string figName) => Path.Combine(FiguresDirectory, figName);

		/// <summary>Whether the project's files may be written (a resource's may not).</summary>
		public bool IsWritable => !(this is ZippedProjectFileManagerBase);

		/// <summary>
		/// UTC, like the times the zipped manager gives for its entries.
		/// </summary>
		public virtual DateTime GetLastWriteTime(string fileName) => File.GetLastWriteTimeUtc(Path.Combine(Directory, fileName));

		/// <summary>The names of the files of the project's folder (not its subfolders) that match a pattern such as "*.font".</summary>
		public virtual IEnumerable<string> ProjectFiles(string searchPattern) => System.IO.Directory.Exists(Directory)
			? System.IO.Directory.EnumerateFiles(Directory, searchPattern).Select(Path.GetFileName).ToList() : new List<string>();

		/// <summary>A file of the project to read from the start.</summary>
		public virtual Stream OpenStream(string fileName) => File.OpenRead(Path.Combine(Directory, fileName));

		public BinaryReader OpenFileForByteRead(string fileName) => new BinaryReader(OpenStream(fileName));

		/// <summary>
		/// Disposing the reader closes the stream it wraps, so callers dispose only the reader.
		/// </summary>
		public TextReader OpenFileForRead(string fileName) => new StreamReader(OpenStream(fileName));

		/// <summary>A file of the project read as XML into the type it serializes.</summary>
		public T GetXml<T>(string fileName)
		{
			// The using closes the file even when Deserialize throws on XML that doesn't fit T.
			using (TextReader reader = OpenFileForRead(fileName))
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
		}
	}

	/// <summary>The files of a resource, zipped in one file.</summary>
	public abstract class ZippedProjectFileManagerBase : ProjectFileManager
	{
		/// <summary>
		/// Read through ReadXml, so a resource without this file gives settings over null, whose
		/// Revision is 0.
		/// </summary>
		const string DBLResourceSettingsFileName = "DBLResourceSettings.xml";

		protected ZippedProjectFileManagerBase(string directory)
			: base(directory)
		{
		}

		/// <summary>What the Digital Bible Library says of the resource: its DBLResourceSettings.xml.</summary>
		public DBLResourceSettings DBLResourceSettings =>
			new DBLResourceSettings(ReadXml(DBLResourceSettingsFileName));
	}

	/// <summary>The Digital Bible Library's details of a resource.</summary>
	public class DBLResourceSettings
	{
		/// <summary>
		/// May be null, and every read from it allows for that.
		/// </summary>
		readonly XElement _settings;

		public DBLResourceSettings(XElement settings)
		{
			_settings = settings;
		}

		/// <summary>The resource's revision in the library (its Revision element; 0 without one).</summary>
		public int Revision => int.TryParse(_settings?.Element("Revision")?.Value, out int revision) ? revision : 0;
	}
}
