/*
 * Defines the Xamarin.Forms application that registers startup steps with a task manager and
 * drives a hybrid web view. The manager is obtained through DependencyService. The constructor
 * registers the steps, or re-registers only the web view step if steps already exist, and starts
 * them on a background thread. The web view step builds the view on the main thread and wires its
 * callbacks into a CallbacksHandler. Platform lifecycle calls are then forwarded to that handler's
 * C# object. Null checks cover calls that arrive before the view exists.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PTLite.jsonInterops;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace PTLite
{
	public class App : Application, IApp
	{
		public static int ScreenWidth = -1;
		public static int ScreenHeight = -1;
		public static int DPI;
		public static bool Landscape = false;
		public static bool DarkMode = false;
		readonly ContentPage _contentPage;
		readonly IContent _resources;
		HybridWebView _webView;
		CallbacksHandler _callbacksHandler;
		bool _hardwareKeyboardShown;
		Action _appRestarter;

		public Action VerseRefButtonStateChanged = () => { };

		public App ()
		{
			_resources = DependencyService.Get<IContent> ();
			// DependencyService.Get returns a shared instance by default, so a nonzero count means
			// an earlier App already registered and ran the steps.
			if (_resources.InitializationManager.NumberOfTasks == 0) {
				// The three install steps have no prerequisite and start together.
				// PreSetupParatext waits for the installed files, and collection init waits for
				// PreSetupParatext. SetupParatext waits for both assets and PreSetupParatext,
				// because the ORed flags are checked with All. The browser step waits only on the
				// bundle.
				_resources.InitializationManager.AddTask (InitTask.InstallBundle, _resources.InstallBundle, InitTask.None);
				_resources.InitializationManager.AddTask (InitTask.InstallParatextFiles, _resources.InstallParatextFiles, InitTask.None);
				_resources.InitializationManager.AddTask (InitTask.InstallAssets, () => _resources.InstallAssets (), InitTask.None);
				_resources.InitializationManager.AddTask (InitTask.PreSetupParatext, _resources.PreSetupParatext, InitTask.InstallParatextFiles);
				_resources.InitializationManager.AddTask (InitTask.InitializeScrTextCollection, _resources.InitializeScrTextCollection, InitTask.PreSetupParatext);
				_resources.InitializationManager.AddTask (InitTask.SetupParatext, _resources.SetupParatext, InitTask.InstallAssets | InitTask.PreSetupParatext);
				_resources.InitializationManager.AddTask (InitTask.StartWebBrowser, StartWebBrowser, InitTask.InstallBundle);
					Task.Run (() => _resources.InitializationManager.BeginInitialize (this));
			} else {
				// The earlier steps stay complete. The browser step is bound to the old App, so it
				// is removed first; adding it again without removing it would throw "already
				// added". It then starts at once if InstallBundle is already complete.
				_resources.InitializationManager.RemoveTask (InitTask.Ready);
				_resources.InitializationManager.RemoveTask (InitTask.AfterAllParaextSetup);
				_resources.InitializationManager.RemoveTask (InitTask.BeforeRender);
				_resources.InitializationManager.RemoveTask (InitTask.StartWebBrowser);
  
				_resources.InitializationManager.AddTask (InitTask.StartWebBrowser, StartWebBrowser, InitTask.InstallBundle);
				Task.Run (() => _resources.InitializationManager.BeginInitialize (this));
			}
			_contentPage = new ContentPage ();
			// Need a Main Page to get soft keyboard resizing to work nicely - but we will never show it I believe
			// Otherwise it goes full screen whenever soft keyboard shows (esp. in landscape)
			MainPage = _contentPage;

			// Resize mode shrinks the page when the soft keyboard opens, instead of letting it
			// cover the content.
			Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android> ().UseWindowSoftInputModeAdjust (WindowSoftInputModeAdjust.Resize);
		}

		public bool IsModalDialogShown { get; private set; }

		public void BackPressed ()
		{
			// IsModalDialogShown becomes true only through the event wired after _callbacksHandler
			// is created, so the handler exists whenever this passes.
			if (!IsModalDialogShown)
				return;
			_callbacksHandler._cSharpObject.BackButtonPressed ();
		}

		/// <summary>
		/// Width and Height read the web view, so they are valid only after StartWebBrowser has run
		/// on the main thread.
		/// </summary>
		public int Width => (int)_webView.Width;
		public int Height => (int)_webView.Height;

		public void Initialize (Action appRestarter)
		{
			_appRestarter = appRestarter;
		}

		public string GetGlobalState (bool setOSKilledAppFlag)
		{
			GlobalState s = _resources.GlobalState;
			// The flag is written into s before serializing, so the returned JSON carries it.
			s.osKilledApp = setOSKilledAppFlag;
			return JObject.FromObject (s).ToString ();
		}

		public void SetGlobalState (string state)
		{
			// This replaces the whole state object; malformed JSON throws from JObject.Parse.
			_resources.GlobalState = JObject.Parse (state).ToObject<GlobalState> ();
		}


		public void UpdateTitle (string title)
		{
			Device.BeginInvokeOnMainThread (() => _contentPage.Title = title);
		}

		public void DisplayAlert (string title, string message, string accept)
		{
			Device.BeginInvokeOnMainThread (() => {
				// Closing is checked inside the posted action, because the app may start closing
				// between posting and running.
				if (_resources.IsAppClosing ())
					return;
				MainPage.DisplayAlert (title, message, accept);
			});
		}

		public void FreeMemory ()
		{
			_resources.ClearCaches ();
		}

		public void OnPause ()
		{
			// The handler is null until the browser step finishes, and pause can arrive before
			// that.
			_callbacksHandler?._cSharpObject?.SaveAll ();
		}

		/// <summary>
		/// Set orientation in webState so controls react accordingly
		/// </summary>
		/// <param name="landscape">true - landscape, false for portrait</param>
		public void SetOrientation (bool landscape)
		{
			// The static is stored even when no web state exists yet.
			Landscape = landscape;
			State state = _callbacksHandler?._cSharpObject?.State;
			if (state == null)
				return;
			state.Orientation = landscape ? State.OrientationType.Landscape : State.OrientationType.Portrait;
			state.UpdateWebState (State.StateType.Orientation);
			state.UpdateWebState (State.StateType.DarkMode);
		}

		public void SetHardKeyboardHidden (bool b)
		{
			// The parameter means hidden. Trace: the field starts false, a call with false passes,
			// saves and sets it true; a repeated false then returns, so saving happens only on a
			// real change.
			if (_hardwareKeyboardShown != b)
				return;
			_callbacksHandler?._cSharpObject?.SaveAll ();
			_hardwareKeyboardShown = !b;
		}

		public void RestartMainActivity ()
		{
			_appRestarter?.Invoke ();
		}

		public ReadOnlyLockStateJSON ReadOnlyLockState {
			get => _resources.GlobalState.ReadOnlyLockState;
			set => _resources.GlobalState.ReadOnlyLockState = value;
		}

		void StartWebBrowser ()
		{
			// Views must be built on the main thread, so the work is posted there and this task
			// polls every 25 ms. The InstallBundle dependents therefore see this step complete
			// only once the handler exists.
			Device.BeginInvokeOnMainThread (() => {
				_webView = new HybridWebView {
					Html = _resources.GetHtmlTemplate (),
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
				};
				_callbacksHandler = new CallbacksHandler (_resources, _webView, this);
				_webView.RegisterAction (HandleCallbacksProtected);
				_contentPage.Content = _webView;
				_webView.Focus ();
				_callbacksHandler._cSharpObject.ModalDialogStateChanged += (b => IsModalDialogShown = b);
			});
			while (_callbacksHandler == null) {
				Task.Delay(25).Wait();
			}
		}

		/// <summary>
		/// This is the equivelent of C# TaskScheduler.TaskScheduleException and
		/// iOS UIApplication.Current.UnhandledException
		/// It catches exceptions from the callback and passes them to resource.ReportException
		/// </summary>
		/// <param name="paneName"></param>
		/// <param name="action"></param>
		/// <param name="simpleData"></param>
		/// <param name="data"></param>
		/// <param name="cancelId"></param>
		/// <param name="callbackid"></param>
		void HandleCallbacksProtected (string paneName, string action, string simpleData, string data, string cancelId, string callbackid = null)
		{
			// Callbacks can arrive from the web view before the handler is assigned inside the
			// posted action.
			if (_callbacksHandler == null)
				return;

		    try {
				_callbacksHandler.HandleCallbacks (paneName, action, simpleData, data, cancelId, callbackid);
			} catch (Exception e) {
				// HandleCallbacks rethrows when no callback id exists, and such exceptions end
				// here instead of escaping into the web view bridge.
				_resources.ReportException (e);
			}
		}

	}
}
