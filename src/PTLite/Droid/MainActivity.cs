/*
 * Hosts the Forms App as the launcher activity and passes Android's lifecycle events to it. It
 * sets the platform flag and screen metrics before the App is built. It saves and restores the
 * App's global state when the activity is recreated, and relays orientation, keyboard, memory,
 * Back, activity results and permission answers.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Xamarin.Forms;

namespace PTLite.Droid
{
	/// <summary>
	/// The listed configuration changes don't recreate the activity; OnConfigurationChanged
	/// receives them instead.
	/// </summary>
	[Activity(Label = "Paratext Lite", MainLauncher = true,
		ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.Keyboard)]
	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		const string GlobalStateKey = "globalState";
		App _app;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			PtxUtils.Platform.IsAndroid = true;
			Forms.Init(this, savedInstanceState);
			DependencyService.Register<IContent, AndroidContentImplementation>();

			// Set before the App is created and loaded, so the values are in place when it starts.
			App.ScreenWidth = Resources.DisplayMetrics.WidthPixels;
			App.ScreenHeight = Resources.DisplayMetrics.HeightPixels;
			App.DPI = (int)Resources.DisplayMetrics.DensityDpi;
			_app = new App();
			// The callback restarts the app by finishing this activity and starting a fresh one.
			_app.Initialize(() =>
			{
				Finish();
				StartActivity(new Intent(this, typeof(MainActivity)));
			});
			LoadApplication(_app);
			// Saved state is applied only after LoadApplication; a first launch has a null bundle
			// and skips this.
			if (savedInstanceState?.GetString(GlobalStateKey) is string state)
				_app.SetGlobalState(state);
		}

		protected override void OnPause()
		{
			base.OnPause();
			_app.OnPause();
		}

		public override void OnBackPressed()
		{
			// base.OnBackPressed isn't called, so the App alone decides what Back does.
			_app.BackPressed();
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			_app.SetOrientation(newConfig.Orientation == Orientation.Landscape);
			_app.SetHardKeyboardHidden(newConfig.HardKeyboardHidden == HardKeyboardHidden.Yes);
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();
			_app.FreeMemory();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			outState.PutString(GlobalStateKey, _app.GetGlobalState(true));
			base.OnSaveInstanceState(outState);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);
			if (savedInstanceState.GetString(GlobalStateKey) is string state)
				_app.SetGlobalState(state);
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			ActivityResultHandler.HandleActivityResult(ContentResolver, requestCode, resultCode, data);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			// A storage-permission answer goes through the activity-result handler: Ok only when
			// at least one grant came back and all of them were granted.
			if (requestCode == ActivityResultHandler.AllowStorageAccess)
				ActivityResultHandler.HandleActivityResult(ContentResolver, requestCode,
					grantResults.Length > 0 && grantResults.All(g => g == Permission.Granted) ? Result.Ok : Result.Canceled, null);
		}
	}
}
