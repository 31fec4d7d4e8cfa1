using System.Collections.Generic;

namespace PtxUtils.Fonts
{
	/// <summary>Finds the files of installed fonts. The platform sets <see cref="Default"/>.</summary>
	public abstract class FontFileFinder
	{
		/// <summary>
		/// This is null until the platform sets it. Callers such as AppendCssFontFace check for
		/// that and skip the work.
		/// </summary>
		public static FontFileFinder Default { get; set; }

		/// <summary>The files holding the font named <paramref name="fontName"/>.</summary>
		public abstract IEnumerable<string> GetFilesForFont(string fontName);

		/// <summary>The styles available for <paramref name="fontName"/>.</summary>
		public abstract IEnumerable<string> GetStylesForFont(List<string> knownFamilies, string fontName);
	}
}
