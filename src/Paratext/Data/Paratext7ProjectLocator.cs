using System.IO;

namespace Paratext.Data
{
	/// <summary>Knows where projects of Paratext 7 are kept, if there are any.</summary>
	public static class Paratext7ProjectLocator
	{
		/// <summary>The Paratext 7 projects folder; null when there is none.</summary>
		public static string ProjectsDirectory { get; private set; }

		/// <summary>Uses <paramref name="projectsDirectory"/> if it exists; null means there are no Paratext 7 projects.</summary>
		public static void Initialize(string projectsDirectory)
		{
			// A folder that doesn't exist at Initialize counts as none.
			ProjectsDirectory = projectsDirectory != null && Directory.Exists(projectsDirectory) ? projectsDirectory : null;
		}
	}
}
