using System;
using System.IO;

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

		public virtual bool Exists(string fileName) => File.Exists(Path.Combine(Directory, fileName));

		public virtual string ReadAllText(string fileName) => File.ReadAllText(Path.Combine(Directory, fileName));

		public virtual void WriteAllText(string fileName, string text) => File.WriteAllText(Path.Combine(Directory, fileName), text);

		/// <summary>The folder that holds the project's figures.</summary>
		public string FiguresDirectory => Path.Combine(Directory, "figures");

		/// <summary>The full path of a figure of the project (its figures folder holds them).</summary>
		public virtual string MakeSureFigureIsAccessible(string figName) => Path.Combine(FiguresDirectory, figName);

		public virtual DateTime GetLastWriteTime(string fileName) => File.GetLastWriteTimeUtc(Path.Combine(Directory, fileName));
	}

	/// <summary>The files of a resource, zipped in one file.</summary>
	public abstract class ZippedProjectFileManagerBase : ProjectFileManager
	{
		protected ZippedProjectFileManagerBase(string directory)
			: base(directory)
		{
		}

		public DBLResourceSettings DBLResourceSettings => throw new NotImplementedException("J39");
	}

	/// <summary>The Digital Bible Library's details of a resource.</summary>
	public class DBLResourceSettings
	{
		public int Revision => throw new NotImplementedException("J39");
	}
}
