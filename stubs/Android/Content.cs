// Stand-in for Android.Content (Context, Intent, ContentResolver), Android.Content.PM (the package manager, which reads
// the app's AndroidManifest.xml beside the running program), Android.Content.Res (the APK's assets, copied beside the
// running program into Assets/, and the screen's resources) and Android.Database: plain, with only the members PTLite calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.OS.Storage;
using Android.Provider;
using Android.Util;

namespace Android.Content
{
	/// <summary>The app's view of the device: every context shares the one app installed by Application.Create.</summary>
	public class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity";
		public const string StorageService = "storage";

		static readonly AssetManager _assets = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
		static readonly ContentResolver _contentResolver = new ContentResolver();
		static readonly Resources _resources = new Resources();
		static PackageManager _packageManager;

		internal static void InstallApp(string dataDir)
		{
			// Installing an app makes its private files folder.
			Directory.CreateDirectory(Path.Combine(dataDir, "files"));
			// The system tools that the app runs by their Android paths are this machine's.
			foreach (string tool in new[] { "chmod", "ln" })
			{
				try
				{
					if (!File.Exists("/system/bin/" + tool))
					{
						Directory.CreateDirectory("/system/bin");
						File.CreateSymbolicLink("/system/bin/" + tool, "/bin/" + tool);
					}
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					Console.Error.WriteLine($"The device has no /system/bin/{tool}: {e.Message}");
				}
			}
			_packageManager = new PackageManager(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"), dataDir);
			InstallMercurial(dataDir);
		}

		/// <summary>
		/// The app runs Mercurial as its native library folder's libexepython2.7.so on the hg asset under its Personal folder
		/// (on Android its files folder), with PYTHONHOME (python2.7) and PYTHONPATH (hg/lib/python) there too. Here HOME is the
		/// device folder, whose Documents (.NET's Personal) is a link to files, and those are links to this machine's Debian hg
		/// (package mercurial), the python it runs with, that python's standard library and where the mercurial modules are;
		/// python2.7/bin/python2.7, which the app makes executable, is a copy of that python.
		/// </summary>
		static void InstallMercurial(string dataDir)
		{
			string files = Path.Combine(dataDir, "files");
			System.Environment.SetEnvironmentVariable("HOME", dataDir);
			Link(Path.Combine(dataDir, "Documents"), files);
			string hg = (System.Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Select(d => Path.Combine(d, "hg")).FirstOrDefault(File.Exists);
			if (hg == null)
			{
				Console.Error.WriteLine("The device has no Mercurial: install Debian's mercurial.");
				return;
			}
			string python = File.ReadLines(hg).First().TrimStart('#', '!').Trim().Split(' ')[0];
			var paths = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(python, "-c \"import os, sysconfig, mercurial; " +
				"print(os.path.dirname(os.path.dirname(mercurial.__file__))); print(sysconfig.get_paths()['stdlib'])\"") { RedirectStandardOutput = true });
			string[] folders = paths.StandardOutput.ReadToEnd().Split('\n');
			paths.WaitForExit();
			Link(Path.Combine(dataDir, "lib", "libexepython2.7.so"), python);
			Link(Path.Combine(files, "hg", "bin", "hg"), hg);
			Link(Path.Combine(files, "hg", "lib", "python"), folders[0].Trim());
			Link(Path.Combine(files, "python2.7", "lib", Path.GetFileName(folders[1].Trim())), folders[1].Trim());
			string pythonAsset = Path.Combine(files, "python2.7", "bin", "python2.7"); // a copy: the app's chmod would change a link's target
			if (!File.Exists(pythonAsset))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(pythonAsset));
				File.Copy(python, pythonAsset);
			}
		}

		static void Link(string path, string target)
		{
			if (File.Exists(path) || Directory.Exists(path))
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.CreateSymbolicLink(path, target);
		}

		public Context ApplicationContext => Application.Context;

		public PackageManager PackageManager => _packageManager ?? throw new InvalidOperationException("No device yet: Android.App.Application.Create makes it.");

		public ApplicationInfo ApplicationInfo => PackageManager.Application;

		public string PackageName => PackageManager.Package.PackageName;

		public AssetManager Assets => _assets;

		public ContentResolver ContentResolver => _contentResolver;

		public Resources Resources => _resources;

		public Java.IO.File FilesDir => DataFolder("files");

		public Java.IO.File CacheDir => DataFolder("cache");

		Java.IO.File DataFolder(string name)
		{
			string path = Path.Combine(ApplicationInfo.DataDir, name);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		/// <summary>
		/// Any other service name gives null in this stub, unlike Android, which also returns
		/// services such as the window or connectivity manager for their names.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) => name switch
		{
			ActivityService => new ActivityManager(),
			StorageService => new StorageManager(),
			_ => null,
		};

		/// <summary>The permissions that the manifest asks for are granted.</summary>
		public Permission CheckSelfPermission(string permission) =>
			PackageManager.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;

		/// <summary>An intent for an activity type launches it on the main thread; any other is written to standard error.</summary>
		public virtual void StartActivity(Intent intent)
		{
			// An intent without an activity type is only written to standard error here, unlike
			// Android, which starts an activity that matches it or throws
			// ActivityNotFoundException when none does.
			if (intent.ComponentType != null)
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Activity.Launch(intent.ComponentType, null));
			else
				Console.Error.WriteLine($"StartActivity: {intent}");
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		readonly List<string> _categories = new List<string>();
		readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, System.Type type)
		{
			ComponentType = type;
		}

		public string Action { get; }

		public Android.Net.Uri Data { get; }

		public string Type { get; private set; }

		internal System.Type ComponentType { get; }

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser._extras[ExtraIntent] = target;
			chooser._extras[ExtraTitle] = title;
			return chooser;
		}

		public Intent AddCategory(string category)
		{
			_categories.Add(category);
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent PutStringArrayListExtra(string name, IList<string> value)
		{
			_extras[name] = value;
			return this;
		}

		public IList<string> GetStringArrayListExtra(string name) => _extras.TryGetValue(name, out object value) ? value as IList<string> : null;

		public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;

		public override string ToString() =>
			"Intent {" + (Action != null ? " act=" + Action : "") + (_categories.Any() ? " cat=[" + string.Join(",", _categories) + "]" : "")
			+ (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "") + (ComponentType != null ? " cmp=" + ComponentType.FullName : "")
			+ (_extras.Any() ? " (has extras)" : "") + " }";
	}

	/// <summary>The device has no content providers: only file: URIs resolve, to the file.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		/// <summary>
		/// A content: URI gives null in this stub, unlike Android, which queries the content
		/// provider the URI names.
		/// </summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder, CancellationSignal cancellationSignal)
		{
			string path = FilePath(uri);
			return path != null ? new FileCursor(Path.GetFileName(path)) : null;
		}

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			string path = FilePath(uri);
			// Any URI but a file: URI to an existing file throws here, unlike Android, which opens
			// content: URIs through their provider.
			return path != null ? File.OpenRead(path) : throw new Java.IO.FileNotFoundException("No content provider: " + uri);
		}

		static string FilePath(Android.Net.Uri uri) => uri.Scheme == "file" && File.Exists(uri.Path) ? uri.Path : null;

		sealed class FileCursor : Java.Lang.Object, ICursor
		{
			static readonly string[] _columns = { OpenableColumns.DisplayName };
			readonly string[] _row;

			public FileCursor(string displayName)
			{
				_row = new[] { displayName };
			}

			public bool MoveToFirst() => true;

			public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

			public string GetString(int columnIndex) => _row[columnIndex];

			/// <summary>
			/// Close does nothing in this stub, unlike Android, where closing a cursor frees what
			/// it holds.
			/// </summary>
			public void Close()
			{
			}
		}
	}
}

namespace Android.Content.PM
{
	public class PackageManager : Java.Lang.Object
	{
		static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

		internal PackageManager(string manifestPath, string dataDir)
		{
			XElement manifest = XDocument.Load(manifestPath).Root;
			Package = new PackageInfo
			{
				PackageName = (string)manifest.Attribute("package"),
				VersionName = (string)manifest.Attribute(_android + "versionName"),
				VersionCode = (int)manifest.Attribute(_android + "versionCode"),
			};
			Application = new ApplicationInfo
			{
				DataDir = dataDir,
				NativeLibraryDir = Path.Combine(dataDir, "lib"),
				TargetSdkVersion = (int?)manifest.Element("uses-sdk")?.Attribute(_android + "targetSdkVersion") ?? 0,
			};
			Permissions = manifest.Elements("uses-permission").Select(p => (string)p.Attribute(_android + "name")).ToList();
		}

		internal PackageInfo Package { get; }

		internal ApplicationInfo Application { get; }

		internal IList<string> Permissions { get; }

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
			packageName == Package.PackageName ? Package : throw new NameNotFoundException(packageName);

		public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) =>
			packageName == Package.PackageName ? Application : throw new NameNotFoundException(packageName);

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string DataDir { get; set; }
		public string NativeLibraryDir { get; set; }
		public int TargetSdkVersion { get; set; }
	}

	[Flags]
	public enum PackageInfoFlags
	{
		SharedLibraryFiles = 1024
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	[Flags]
	public enum ConfigChanges
	{
		Locale = 4,
		Keyboard = 16,
		KeyboardHidden = 32,
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024,
		SmallestScreenSize = 2048,
		Density = 4096
	}
}

namespace Android.Content.Res
{
	/// <summary>The APK's assets: the files under the given folder.</summary>
	public class AssetManager : Java.Lang.Object
	{
		readonly string _root;

		internal AssetManager(string root)
		{
			_root = root;
		}

		/// <summary>The names in an asset folder; none for a file or a missing folder.</summary>
		public string[] List(string path)
		{
			string folder = Path.Combine(_root, path);
			return Directory.Exists(folder)
				? Directory.EnumerateFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
				: new string[0];
		}

		public Stream Open(string fileName)
		{
			string file = Path.Combine(_root, fileName);
			return File.Exists(file) ? File.OpenRead(file) : throw new Java.IO.FileNotFoundException(fileName);
		}
	}

	public class Resources : Java.Lang.Object
	{
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
	}

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; }
		public HardKeyboardHidden HardKeyboardHidden { get; set; }
	}

	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
		Square = 3
	}

	public enum HardKeyboardHidden
	{
		Undefined = 0,
		No = 1,
		Yes = 2
	}
}

namespace Android.Database
{
	public interface ICursor
	{
		bool MoveToFirst();
		int GetColumnIndex(string columnName);
		string GetString(int columnIndex);
		void Close();
	}
}
