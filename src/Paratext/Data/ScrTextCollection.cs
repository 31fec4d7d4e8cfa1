using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data.Languages;

namespace Paratext.Data
{
	/// <summary>Which projects an enumeration of <see cref="ScrTextCollection"/> gives.</summary>
	public enum IncludeProjects
	{
		/// <summary>Scripture projects, no resources.</summary>
		ScriptureOnly,
		/// <summary>Projects and resources.</summary>
		AllAccessible,
		/// <summary>Every project whose settings loaded.</summary>
		Succeeded,
	}

	/// <summary>
	/// The projects on this device. A platform's implementation finds them in the projects folder.
	/// </summary>
	public abstract class ScrTextCollection
	{
		/// <summary>
		/// Names compare without regard to case, so "ABC" and "abc" are one project and the later
		/// one replaces the earlier.
		/// </summary>
		readonly Dictionary<string, ScrText> _scrTexts = new Dictionary<string, ScrText>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Must be set before Initialize or any other static member is used, since they all read
		/// its list.
		/// </summary>
		public static ScrTextCollection Implementation { get; set; }

		public static ILdmlAdapter LdmlAdapter { get; set; }

		/// <summary>The folder that holds the projects.</summary>
		public static string SettingsDirectory { get; private set; }

		/// <summary>The folder that holds the installed resources (.p8z): the projects folder.</summary>
		public static string ResourcesDirectory => SettingsDirectory;

		/// <summary>The folder that holds the installed dictionaries (.p8z) and their fonts.</summary>
		public static string DictionariesDirectory => Path.Combine(SettingsDirectory, "_Dictionaries");

		/// <summary>Finds the projects in the projects folder.</summary>
		public static void Initialize(string settingsDirectory)
		{
			// Set before the refresh, which loads from this folder.
			SettingsDirectory = settingsDirectory;
			// Does nothing when the folder exists, so loading always has a folder to read.
			Directory.CreateDirectory(settingsDirectory);
			RefreshScrTexts();
		}

		/// <summary>Finds the projects anew.</summary>
		public static void RefreshScrTexts()
		{
			lock (Implementation._scrTexts)
			{
				// Clearing and reloading under one lock means readers see either the old list or
				// the new one. When two loaded projects share a name, the later one wins.
				Implementation._scrTexts.Clear();
				foreach (ScrText scrText in Implementation.LoadScrTexts(SettingsDirectory))
					Implementation._scrTexts[scrText.Name] = scrText;
			}
		}

		/// <summary>
		/// The list is copied inside the lock, so callers can enumerate it while projects are added
		/// or removed. Only ScriptureOnly drops anything: AllAccessible and Succeeded give the same
		/// projects.
		/// </summary>
		public static IEnumerable<ScrText> ScrTexts(IncludeProjects include)
		{
			lock (Implementation._scrTexts)
				return Implementation._scrTexts.Values.Where(s => include != IncludeProjects.ScriptureOnly || !s.IsResourceProject)
					.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ToList();
		}

		/// <summary>One project of each language (the first by name), of projects only or of projects and resources.</summary>
		public static IEnumerable<ScrText> ScrTextsWithUniqueLanguages(bool includeResources)
		{
			// GroupBy keeps the order of first appearance, and ScrTexts is sorted by name, so
			// First is the first by name.
			return ScrTexts(includeResources ? IncludeProjects.AllAccessible : IncludeProjects.ScriptureOnly)
				.GroupBy(s => s.Settings.LanguageID.Id).Select(language => language.First()).ToList();
		}

		/// <summary>The project with this name, or null.</summary>
		public static ScrText Find(string name)
		{
			// A null name gives null here instead of the exception TryGetValue would throw.
			lock (Implementation._scrTexts)
				return name != null && Implementation._scrTexts.TryGetValue(name, out ScrText scrText) ? scrText : null;
		}

		/// <summary>The project with this name; throws when there is none.</summary>
		public static ScrText Get(string name) => Find(name) ?? throw new ProjectNotFoundException(name);

		public static bool IsPresent(string name) => Find(name) != null;

		/// <summary>The project with this name (not a resource unless <paramref name="includeResources"/>), or null.</summary>
		public static ScrText Find(string name, bool includeResources) =>
			Find(name) is ScrText scrText && (includeResources || !scrText.IsResourceProject) ? scrText : null;

		/// <summary>True when there is a project of this name (or a resource, with includeResources).</summary>
		public static bool IsPresent(string name, bool includeResources) => Find(name, includeResources) != null;

		/// <summary>Puts a project (or resource) in the list, in place of one of its name.</summary>
		public static void Add(ScrText scrText)
		{
			lock (Implementation._scrTexts)
				Implementation._scrTexts[scrText.Name] = scrText;
		}

		/// <summary>Takes a project out of the list, and with dispose lets go of its files.</summary>
		public static void Remove(ScrText scrText, bool dispose)
		{
			// The project leaves the list before it is disposed.
			Remove(scrText);
			if (dispose)
				scrText.Dispose();
		}

		/// <summary>Takes a project out of the list (when it has been deleted).</summary>
		public static void Remove(ScrText scrText)
		{
			// Removal is by name, so this also removes a different project of the same name that
			// took this one's place.
			lock (Implementation._scrTexts)
				Implementation._scrTexts.Remove(scrText.Name);
		}

		/// <summary>The projects found in a folder, each with its settings loaded.</summary>
		protected abstract IEnumerable<ScrText> LoadScrTexts(string settingsDirectory);
	}

	public class ProjectNotFoundException : Exception
	{
		public ProjectNotFoundException(string name)
			: base($"Project not found: {name}")
		{
		}
	}
}
