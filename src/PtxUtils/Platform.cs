using System;
using System.Runtime.InteropServices;

namespace PtxUtils
{
	/// <summary>Facts about the running application and where it keeps its data.</summary>
	public static class Platform
	{
		/// <summary>True when the application runs as an Android app (its start says so).</summary>
		public static bool IsAndroid { get; set; }

		/// <summary>PTLite is never built for iOS.</summary>
		public static bool IsIos => false;

		/// <summary>
		/// This depends on IsAndroid, which is false until the app's start sets it.
		/// </summary>
		public static bool IsWindows => !IsAndroid && OperatingSystem.IsWindows();

		/// <summary>True on the Mono runtime.</summary>
		public static bool IsMono => Type.GetType("Mono.Runtime") != null;

		/// <summary>True on Microsoft's .NET runtime.</summary>
		public static bool IsDotNet => !IsMono;

		/// <summary>
		/// The platform sets this; it is null until then.
		/// </summary>
		public static string PackageName { get; set; }

		/// <summary>
		/// The platform sets this; it is null until then.
		/// </summary>
		public static string PackageVersion { get; set; }

		/// <summary>The folder holding the projects.</summary>
		public static string BaseDirectory { get; set; }

		/// <summary>The architecture of this process, e.g. "X64" or "Arm64".</summary>
		public static string ApplicationArchitectureString => RuntimeInformation.ProcessArchitecture.ToString();
	}
}
