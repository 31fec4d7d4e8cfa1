using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using PtxUtils;

namespace Paratext.InternalShared.ScriptureEditor
{
	/// <summary>
	/// Base for sources of scripture views. Views can be stored in directories or inside the assembly.
	/// </summary>
	public abstract class ViewSourceBase
	{
		protected readonly Dictionary<string, ScriptureView> cachedViews = new Dictionary<string, ScriptureView>();
		protected object _cachedViewsLock = new object();
		private readonly List<string> resourcePaths;
		private readonly List<string> directories;
		private readonly List<ScriptureView> extraViews;
		private ScriptureView defaultView;

		protected ViewSourceBase(bool includeStandardViews, List<string> resourcePaths, List<string> directories,
			params ScriptureView[] extraViews)
		{
			this.resourcePaths = resourcePaths;
			// The standard prefix is added to the caller's own list, which this keeps. It is
			// searched after the caller's paths.
			if (includeStandardViews)
				resourcePaths.Add("Paratext.InternalShared.ScriptureViews.");
			this.directories = directories;
			this.extraViews = new List<ScriptureView>(extraViews);
		}

		protected abstract string DefaultViewName { get; }

		private ScriptureView DefaultView => defaultView ?? (defaultView = GetViewByName(DefaultViewName));

		/// <summary>Return the names of all known views, in no particular order</summary>
		public List<string> GetAllViewNames()
		{
			var result = new List<string>();
			result.AddRange(GetViewNamesFromFileList(GetFileList()));
			// A name can appear twice, once from the files and once from an extra view.
			result.AddRange(extraViews.Select(view => view.Name));
			return result;
		}

		/// <summary>Return all known views, in some stable order</summary>
		public IEnumerable<ScriptureView> GetAllViews()
		{
			// OrderBy is stable, so views with equal DisplayOrder keep the order of their names.
			return GetAllViewNames().Select(GetViewByName).ToList().
				OrderBy(v => v.Settings.DisplayOrder).ToList();
		}

		/// <summary>Look up a view by its Name. Falls back to an extra view or the default view.</summary>
		public ScriptureView GetViewByName(string name)
		{
			ScriptureView result;
			lock (_cachedViewsLock)
			{
				// A null result is cached too, so a name with no files is not looked up again. It
				// then falls back to an extra view or the default view each time.
				if (!cachedViews.TryGetValue(name, out result))
					cachedViews[name] = result = CreateByName(name);
			}
			
			if (result != null)
				return result;

			foreach (var extraView in extraViews)
			{
				if (extraView.Name == name)
					return extraView;
			}
			return DefaultView;
		}

		/// <summary>
		/// Opens a stream to the given file, looking first in the resources and then in the directories,
		/// and returns the stream. The caller is responsible for closing the stream properly.
		/// </summary>
		public Stream GetFileStream(string name)
		{
			// Resources are searched before directories, and the first file found wins.
			foreach (var resourcePath in resourcePaths)
			{
				var resourceStream = GetResourceStream(resourcePath, name);
				if (resourceStream != null)
					return resourceStream;
			}
			foreach (var directory in directories)
			{
				var directoryStream = GetFileStream(directory, name);
				if (directoryStream != null)
					return directoryStream;
			}
			return null;
		}

		public string LoadFile(string name)
		{
			Stream stream = GetFileStream(name);
			if (stream == null)
				return null;
			// Disposing the reader closes the stream too.
			using (StreamReader reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}

		private ScriptureView CreateByName(string name)
		{
			// Load all files, even if some don't exist.
			string forwardTransform = LoadFile(name + ".xslt");
			string reverseTransform = LoadFile(name + "-Reverse.xslt");
			// CSS gets special processing
			string cssText = ProcessImports(LoadFile(name + ".css"));       // Check for "@import "filename";"
			string settings = LoadFile(name + ".xml");

			// A view needs a forward transform, CSS or settings. A reverse transform alone does
			// not make one.
			if (forwardTransform == null && cssText == null && settings == null)
				return null;

			var scriptureSettings = PtxUtils.Memento.FromXmlString<ScriptureViewSettings>(settings);

			// The default view's transforms are used only when both are missing. If one is
			// present, the other stays null.
			if (forwardTransform == null && reverseTransform == null)
			{
				if (DefaultView == null)
					return null;
				// Fall back to the default view's transforms
				forwardTransform = DefaultView.XsltForward;
				reverseTransform = DefaultView.XsltReverse;
			}

			return new ScriptureView(name, forwardTransform, reverseTransform, cssText, scriptureSettings)
			{
				XmlResolver = new ScriptureViewXmlResolver(this),
				ViewSource = this,
			};
		}

		/// <summary>
		/// Check for "@import "filename";" in the text, and include the referenced file in the css.
		/// </summary>
		public string ProcessImports(string css)
		{
			if (string.IsNullOrEmpty(css))
				return css;

			// Matches are taken from the CSS as passed in, so "@import" lines inside imported
			// files stay as written. An import whose file isn't found is left in place.
			Regex importRegex = new Regex("@import \"(.*?)\";");
			for (Match importMatch = importRegex.Match(css); importMatch.Success; importMatch = importMatch.NextMatch())
			{
				var fullMatchValue = importMatch.Groups[0].Value;
				var fileImportName = importMatch.Groups[1].Value;
				var importTyped = LoadFile(fileImportName);
				if (importTyped != null)
				{
					// Replace swaps every copy of the same "@import" line.
					css = css.Replace(fullMatchValue, importTyped);
				}
			}
			return css;
		}

		private List<string> GetFileList()
		{
			List<string> result = new List<string>();
			foreach (var resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
			{
				foreach (var resourcePath in resourcePaths)
				{
					if (resourceName.StartsWith(resourcePath, StringComparison.Ordinal))
						result.Add(resourceName.Substring(resourcePath.Length));
				}
			}
			foreach (var directory in directories.Where(Directory.Exists))
			{
				// These are full paths. GetFileNameWithoutExtension later drops the folder.
				result.AddRange(Directory.GetFiles(directory));
			}
			return result;
		}

		private static List<string> GetViewNamesFromFileList(List<string> fileNames)
		{
			List<string> names = new List<string>();
			foreach (var name in fileNames)
			{
				// Reverse transforms and template files name no view. A view is listed by its .css
				// or .xml file, not by its .xslt alone.
				if (name.Contains("-Reverse") || name.Contains(".template."))
					continue;
				var viewName = Path.GetFileNameWithoutExtension(name);
				if (name.EndsWith(".css", StringComparison.Ordinal) && !names.Contains(viewName) ||
					name.EndsWith(".xml", StringComparison.Ordinal) && !names.Contains(viewName))
				{
					names.Add(viewName);
				}
			}
			return names;
		}

		private static Stream GetResourceStream(string path, string name)
		{
			try
			{
				// The platform returns null for a resource that doesn't exist.
				return Assembly.GetExecutingAssembly().GetManifestResourceStream(path + name);
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		private static Stream GetFileStream(string path, string name)
		{
			if (!File.Exists(Path.Combine(path, name)))
				return null;
			return new FileStream(Path.Combine(path, name), FileMode.Open, FileAccess.Read);
		}
	}
}
