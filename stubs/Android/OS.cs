// Stand-in for Android.OS (the build, the shared-storage folders, bundles and the main looper), Android.OS.Storage,
// Android.Provider, Android.Net, Android.Util, Android.Runtime and the Android.Manifest/Android.Resource constants:
// plain, with only the members PTLite calls. The shared storage is <DataDir>/sdcard; removable media are the folders the device's mounts file lists.
// The main looper is the Xamarin.Forms main-thread queue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Android.OS
{
	public static class Build
	{
		public static string Manufacturer => "Stand-in";
		public static string Model => System.Environment.MachineName;
		public static string Brand => "stand-in";
		public static string Board => "stand-in";
		public static string Device => System.Environment.MachineName;
		public static string Hardware => RuntimeInformation.OSArchitecture.ToString();
		public static string Product => "stand-in";
		public static string Display => RuntimeInformation.OSDescription;

		public static IList<string> SupportedAbis => new[]
		{
			RuntimeInformation.ProcessArchitecture switch
			{
				Architecture.Arm64 => "arm64-v8a",
				Architecture.Arm => "armeabi-v7a",
				Architecture.X86 => "x86",
				_ => "x86_64",
			}
		};

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
			public static string Sdk => ((int)SdkInt).ToString();
		}
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		NMr1 = 25,
		O = 26,
		OMr1 = 27,
		P = 28,
		Q = 29,
		R = 30
	}

	public static class Environment
	{
		public const string DirectoryDocuments = "Documents";
		public const string DirectoryDownloads = "Download";

		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(Android.App.Application.Context.ApplicationInfo.DataDir, "sdcard"));

		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(ExternalStorageDirectory.Path, type));
	}

	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

		public void PutString(string key, string value) => _strings[key] = value;

		public string GetString(string key) => _strings.TryGetValue(key, out string value) ? value : null;
	}

	public sealed class Looper : Java.Lang.Object
	{
		Looper()
		{
		}

		public static Looper MainLooper { get; } = new Looper();

		public bool IsCurrentThread => !Xamarin.Forms.Device.IsInvokeRequired;
	}

	/// <summary>Posts work to the main looper (the only one on this device).</summary>
	public class Handler : Java.Lang.Object
	{
		public Handler() : this(Looper.MainLooper)
		{
		}

		public Handler(Looper looper)
		{
		}

		public bool Post(Action action)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Xamarin.Forms.Device.BeginInvokeOnMainThread(action));
			return true;
		}
	}

	public class CancellationSignal : Java.Lang.Object
	{
	}
}

namespace Android.OS.Storage
{
	/// <summary>
	/// Reached through Java reflection (getStorageVolumes): the primary shared storage, and the removable media that the
	/// device's mounts file (DataDir/proc/mounts, lines "DEVICE MOUNTPOINT TYPE OPTIONS 0 0") lists as vold public volumes:
	/// "/dev/block/vold/public:8,N" a USB drive, "public:179,N" an SD card, each the folder MOUNTPOINT under DataDir.
	/// </summary>
	public class StorageManager : Java.Lang.Object
	{
		public Java.Util.ArrayList GetStorageVolumes()
		{
			string dataDir = Android.App.Application.Context.ApplicationInfo.DataDir;
			string mounts = Path.Combine(dataDir, "proc", "mounts");
			var removable = (File.Exists(mounts) ? File.ReadAllLines(mounts) : new string[0])
				.Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				.Where(fields => fields.Length >= 2 && fields[0].StartsWith("/dev/block/vold/public:"))
				.Select(fields => new StorageVolume(Path.Combine(dataDir, fields[1].TrimStart('/')), Path.GetFileName(fields[1]),
					fields[0].Contains(":179,") ? "StorageVolume: SD card" : "StorageVolume: USB drive"));
			return new Java.Util.ArrayList(new[] { new StorageVolume(Android.OS.Environment.ExternalStorageDirectory.Path, null, null) }.Concat(removable));
		}
	}

	/// <summary>A storage volume (the primary shared storage when it has no uuid), with the methods that Java reflection calls.</summary>
	public class StorageVolume : Java.Lang.Object
	{
		readonly string _path;
		readonly string _uuid;
		readonly string _description;

		internal StorageVolume(string path, string uuid, string description)
		{
			_path = path;
			_uuid = uuid;
			_description = description ?? "StorageVolume: Internal shared storage";
		}

		public string GetPath() => _path;
		public string GetUuid() => _uuid;
		public string GetState() => Directory.Exists(_path) ? "mounted" : "unmounted";
		public bool IsPrimary() => _uuid == null;
		public bool IsEmulated() => _uuid == null;
		public bool IsRemovable() => _uuid != null;
		public override string ToString() => _description;
	}
}

namespace Android.Provider
{
	public static class OpenableColumns
	{
		public const string DisplayName = "_display_name";
	}

	public static class Settings
	{
		public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
	}

	public static class DocumentsContract
	{
		/// <summary>The document id of a tree URI (content://authority/tree/ID/...).</summary>
		public static string GetTreeDocumentId(Android.Net.Uri documentUri)
		{
			IList<string> segments = documentUri.PathSegments;
			return segments.Count >= 2 && segments[0] == "tree" ? segments[1] : throw new ArgumentException("Invalid URI: " + documentUri);
		}
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string _text;
		readonly System.Uri _uri;

		Uri(string text)
		{
			_text = text;
			System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public string Scheme => _uri?.Scheme;

		public string Host => _uri?.Host;

		public string Path => _uri == null ? null : System.Uri.UnescapeDataString(_uri.AbsolutePath);

		public IList<string> PathSegments =>
			_uri == null ? new string[0] : _uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToList();

		public override string ToString() => _text;
	}
}

namespace Android.Util
{
	/// <summary>Writes to standard error.</summary>
	public static class Log
	{
		public static int Debug(string tag, string msg) => Write("D", tag, msg);
		public static int Info(string tag, string msg) => Write("I", tag, msg);
		public static int Warn(string tag, string msg) => Write("W", tag, msg);
		public static int Error(string tag, string msg) => Write("E", tag, msg);

		static int Write(string level, string tag, string msg)
		{
			string line = $"{level}/{tag}: {msg}";
			Console.Error.WriteLine(line);
			return line.Length;
		}
	}

	/// <summary>The screen: set by the launcher if it likes.</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1280;
		public int HeightPixels { get; set; } = 800;
		public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Medium;
	}

	public enum DisplayMetricsDensity
	{
		Low = 120,
		Medium = 160,
		High = 240,
		Xhigh = 320,
		Xxhigh = 480
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		/// <summary>No Android resources (R ids) on this device: nothing to update.</summary>
		public static void UpdateIdValues()
		{
		}
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Attribute
		{
			public const int AlertDialogIcon = 16843605;
		}
	}
}
