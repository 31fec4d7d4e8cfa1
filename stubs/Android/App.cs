// Stand-in for Android.App (the device's app process, activities, dialogs and the activity manager): plain, with only
// the members PTLite calls. The device has no screens of its own: a started activity is written to standard error,
// and a request for a result is answered on the main thread by ResultProvider (null: the user cancelled); without a
// ResultProvider it waits for the user's choice (AnswerWaitingRequest).
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
	/// <summary>The app's process on the device.</summary>
	public class Application : Context
	{
		Application()
		{
		}

		public static Context Context { get; private set; }

		/// <summary>Makes the device, with the app installed and its data folder at <paramref name="dataDir"/>: the launcher does this first.</summary>
		public static Context Create(string dataDir)
		{
			dataDir = Path.GetFullPath(dataDir);
			Directory.CreateDirectory(Path.Combine(dataDir, "sdcard")); // the device's shared storage, always there
			InstallApp(dataDir);
			Context = new Application();
			return Context;
		}
	}

	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1
	}

	public class Activity : Context
	{
		/// <summary>What the user picks in an activity started for a result (file or folder picker): the result's data,
		/// or null when the user cancels. Given the intent and the request code.</summary>
		public static Func<Intent, int, Intent> ResultProvider;

		public virtual bool IsFinishing { get; private set; }

		Android.Views.Window _window;

		public Android.Views.Window Window => _window ?? (_window = new Android.Views.Window(this));

		/// <summary>Creates an activity of the given type and runs its OnCreate, as the system does when the app is launched.</summary>
		public static Activity Launch(Type activityType, Bundle savedInstanceState)
		{
			var activity = (Activity)Activator.CreateInstance(activityType);
			activity.OnCreate(savedInstanceState);
			return activity;
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnPause()
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public virtual void OnLowMemory()
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		public virtual void Finish()
		{
			IsFinishing = true;
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			Console.Error.WriteLine($"StartActivityForResult {requestCode}: {intent}");
			Action<Intent> answer = data => OnActivityResult(requestCode, data != null ? Result.Ok : Result.Canceled, data);
			Func<Intent, int, Intent> provider = ResultProvider;
			if (provider == null)
				_waitingRequest = answer;
			else
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => answer(provider(intent, requestCode)));
		}

		static Action<Intent> _waitingRequest;

		/// <summary>
		/// The user makes their choice (data; null: cancels) in the activity that waits for it, if one does: its result is
		/// handed back on the main thread. False when none waits.
		/// </summary>
		public static bool AnswerWaitingRequest(Intent data)
		{
			Action<Intent> answer = System.Threading.Interlocked.Exchange(ref _waitingRequest, null);
			if (answer == null)
				return false;
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => answer(data));
			return true;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public string Theme { get; set; }
	}

	public class AlertDialog : Java.Lang.Object
	{
		AlertDialog()
		{
		}

		/// <summary>Shows the alert by writing it to standard error.</summary>
		public class Builder : Java.Lang.Object
		{
			string _title;
			string _message;

			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				_title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				_message = message;
				return this;
			}

			public Builder SetIconAttribute(int attrId) => this;

			public AlertDialog Show()
			{
				Console.Error.WriteLine($"Alert: {_title}: {_message}");
				return new AlertDialog();
			}
		}
	}

	public class ActivityManager : Java.Lang.Object
	{
		/// <summary>The machine's memory, from /proc/meminfo (given in kB).</summary>
		public void GetMemoryInfo(MemoryInfo outInfo)
		{
			foreach (string[] parts in File.ReadLines("/proc/meminfo").Select(l => l.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries)))
			{
				if (parts[0] == "MemTotal")
					outInfo.TotalMem = long.Parse(parts[1]) * 1024;
				else if (parts[0] == "MemAvailable")
					outInfo.AvailMem = long.Parse(parts[1]) * 1024;
			}
		}

		public static void GetMyMemoryState(RunningAppProcessInfo outState)
		{
		}

		public class MemoryInfo : Java.Lang.Object
		{
			public long TotalMem { get; set; }
			public long AvailMem { get; set; }
		}

		public class RunningAppProcessInfo : Java.Lang.Object
		{
		}
	}
}
