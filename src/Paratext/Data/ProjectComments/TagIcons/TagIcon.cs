namespace Paratext.Data.ProjectComments.TagIcons
{
	/// <summary>An icon that note tags can show; the platform's subclass draws it.</summary>
	public abstract class TagIcon
	{
		/// <summary>
		/// TagIconManager makes icons through its factory, passing the file name without extension
		/// and then the full path.
		/// </summary>
		protected TagIcon(string name, string file)
		{
			Name = name;
			File = file;
		}

		/// <summary>The icon's name (its file name without extension).</summary>
		public string Name { get; }

		/// <summary>The full path of the icon's image file.</summary>
		public string File { get; }
	}
}
