using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PtxUtils;

namespace Paratext.Data.ProjectComments.TagIcons
{
	/// <summary>Knows the icons that note tags can use: one for each image file in <see cref="IconFolder"/>.</summary>
	public static class TagIconManager
	{
		private static readonly string[] _imageExtensions = { ".png", ".svg" };
		private static string _iconFolder;

		/// <summary>Makes the platform's icon from (name, file).</summary>
		public static Func<string, string, TagIcon> TagIconFactory { get; set; }

		/// <summary>
		/// The folder of tag icon files: the value set here, else html/Icon/TagIcons beside the projects folder
		/// (Platform.BaseDirectory).
		/// </summary>
		public static string IconFolder
		{
			get
			{
				// A folder set here wins even if it doesn't exist. With none set and no base
				// directory the result is null, and Initialize then finds no icons.
				if (_iconFolder != null || Platform.BaseDirectory == null)
					return _iconFolder;
				// Trimming the end separator makes GetDirectoryName give the base directory's
				// parent: "C:\Data\Projects\" gives "C:\Data".
				string parent = Path.GetDirectoryName(Path.GetFullPath(Platform.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar));
				return Path.Combine(parent ?? "", "html", "Icon", "TagIcons");
			}
			set => _iconFolder = value;
		}

		/// <summary>The icons found by the last <see cref="Initialize"/>, in file-name order.</summary>
		public static IReadOnlyList<TagIcon> Icons { get; private set; } = new List<TagIcon>();

		/// <summary>Makes an icon (through <see cref="TagIconFactory"/>) of each image file in <see cref="IconFolder"/>.</summary>
		public static void Initialize()
		{
			string folder = IconFolder;
			// Icons is replaced rather than kept from an earlier call when nothing can be made.
			if (TagIconFactory == null || folder == null || !Directory.Exists(folder))
			{
				Icons = new List<TagIcon>();
				return;
			}
			// Extensions match in any case, so ".PNG" counts. Ordinal order keeps the list the
			// same whatever the culture.
			Icons = Directory.EnumerateFiles(folder)
				.Where(file => _imageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
				.OrderBy(file => file, StringComparer.Ordinal)
				.Select(file => TagIconFactory(Path.GetFileNameWithoutExtension(file), file))
				.ToList();
		}
	}
}
