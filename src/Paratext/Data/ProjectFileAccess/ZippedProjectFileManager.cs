using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Enumeration;
using System.Linq;

namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>
	/// The files of a resource read from its zip file (.p8z), which holds the resource's project folder. A resource is
	/// read-only: its files can't be written. The zip is opened for each read, so that nothing keeps it open; the names of
	/// its files are read once.
	/// </summary>
	public class ZippedProjectFileManager : ZippedProjectFileManagerBase
	{
		/// <summary>
		/// Stays null until the zip is found, so a zip that appears later is still read.
		/// </summary>
		HashSet<string> _fileNames;

		/// <param name="zipPath">The zip file; the resource's folder (where its figures are unzipped) is beside it, of its name.</param>
		public ZippedProjectFileManager(string zipPath)
			: base(Path.ChangeExtension(zipPath, null))
		{
			ZipPath = zipPath;
		}

		public string ZipPath { get; }

		HashSet<string> FileNames
		{
			get
			{
				if (_fileNames == null && File.Exists(ZipPath))
				{
					using (ZipArchive zip = ZipFile.OpenRead(ZipPath))
						_fileNames = new HashSet<string>(zip.Entries.Select(entry => entry.FullName));
				}
				return _fileNames ?? new HashSet<string>();
			}
		}

		/// <summary>
		/// Zip entry names use '/', so "figures\a.jpg" is looked up as "figures/a.jpg". Names match
		/// case-sensitively.
		/// </summary>
		static string EntryName(string fileName) => fileName.Replace('\\', '/');

		public override bool Exists(string fileName) => FileNames.Contains(EntryName(fileName));

		public override Stream OpenStream(string fileName)
		{
			using (ZipArchive zip = ZipFile.OpenRead(ZipPath))
			using (Stream stream = zip.GetEntry(EntryName(fileName))?.Open() ??
				throw new FileNotFoundException($"{Path.GetFileName(ZipPath)} has no {fileName}"))
			{
				// The entry is copied whole into memory because its stream dies with the zip,
				// which is closed on return.
				var copy = new MemoryStream();
				stream.CopyTo(copy);
				copy.Position = 0;
				return copy;
			}
		}

		public override string ReadAllText(string fileName)
		{
			using (TextReader reader = OpenFileForRead(fileName))
				return reader.ReadToEnd();
		}

		public override void WriteAllText(string fileName, string text) =>
			throw new UnauthorizedAccessException($"{Path.GetFileName(ZipPath)} is a resource: {fileName} can't be written");

		/// <summary>The time the file was written into the zip.</summary>
		public override DateTime GetLastWriteTime(string fileName)
		{
			using (ZipArchive zip = ZipFile.OpenRead(ZipPath))
				return zip.GetEntry(EntryName(fileName))?.LastWriteTime.UtcDateTime ?? DateTime.MinValue;
		}

		/// <summary>
		/// Only top-level entries (no '/') are listed. The pattern matches ignoring case, unlike
		/// Exists.
		/// </summary>
		public override IEnumerable<string> ProjectFiles(string searchPattern) =>
			FileNames.Where(name => !name.Contains('/') && FileSystemName.MatchesSimpleExpression(searchPattern, name)).ToList();

		/// <summary>The path of a figure, unzipped (if the resource has it) from its figures folder into the figures folder beside the zip.</summary>
		public override string MakeSureFigureIsAccessible(string figName)
		{
			string path = base.MakeSureFigureIsAccessible(figName);
			// A figure already unzipped is kept as it is. The path is returned even when the
			// resource has no such figure.
			if (!File.Exists(path) && Exists("figures/" + figName))
			{
				System.IO.Directory.CreateDirectory(FiguresDirectory);
				using (Stream figure = OpenStream("figures/" + figName))
				using (FileStream file = File.Create(path))
					figure.CopyTo(file);
			}
			return path;
		}
	}
}
