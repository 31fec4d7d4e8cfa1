namespace Paratext.Data.Archiving
{
	/// <summary>A resource that the Digital Bible Library offers: listed from the library, downloaded when it is installed.</summary>
	public class InstallableDBLResource
	{
		/// <summary>
		/// Only keeps the values it is given; it reads nothing from the library.
		/// </summary>
		public InstallableDBLResource(string name, string fullName, string languageName, int revision, bool isDictionary)
		{
			IsDictionary = isDictionary;
			Name = name;
			FullName = fullName;
			LanguageName = languageName;
			Revision = revision;
		}

		public string Name { get; }

		public string FullName { get; }

		public string LanguageName { get; }

		/// <summary>The resource's revision in the library.</summary>
		public int Revision { get; }

		/// <summary>
		/// True for a dictionary rather than a Scripture text.
		/// </summary>
		public bool IsDictionary { get; }
	}
}
