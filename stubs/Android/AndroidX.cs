// Stand-in for AndroidX.Core (ActivityCompat, ContextCompat): plain, with only the members PTLite calls.
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
	public class ContextCompat
	{
		/// <summary>The app's folders on each shared storage: only the primary one on this device.</summary>
		public static Java.IO.File[] GetExternalFilesDirs(Context context, string type)
		{
			string path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", context.PackageName, "files", type ?? "");
			Directory.CreateDirectory(path);
			return new[] { new Java.IO.File(path) };
		}
	}
}

namespace AndroidX.Core.App
{
	public class ActivityCompat : AndroidX.Core.Content.ContextCompat
	{
		/// <summary>The user answers on the main thread: what the manifest asks for is granted.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			// Unlike AndroidX, no dialog is shown: the results are the permissions' current
			// states.
			Permission[] results = permissions.Select(activity.CheckSelfPermission).ToArray();
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}
	}
}
