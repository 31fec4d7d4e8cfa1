using System.Runtime.InteropServices;

namespace PtxUtils
{
	/// <summary>Facts about the running application and where it keeps its data.</summary>
	public static class Platform
	{
		public static string PackageName { get; set; }

		public static string PackageVersion { get; set; }

		/// <summary>The folder holding the projects.</summary>
		public static string BaseDirectory { get; set; }

		/// <summary>The architecture of this process, e.g. "X64" or "Arm64".</summary>
		public static string ApplicationArchitectureString => RuntimeInformation.ProcessArchitecture.ToString();
	}
}
