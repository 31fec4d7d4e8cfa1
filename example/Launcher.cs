using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Webkit;
using PTLite.Droid;
using Xamarin.Forms;

namespace PTLite.Launcher
{
	/// <summary>
	/// The start: does the Android device's part (a device folder, the main thread, launching MainActivity)
	/// and the web page's (its opening calls, and calls through the bridge exactly as window.invokeCSharpAction makes them).
	/// </summary>
	public sealed class Launcher : IDisposable
	{
		readonly CancellationTokenSource _mainThread = new CancellationTokenSource();
		readonly Action<string> _pageOutput;
		readonly HashSet<string> _callsUnderWay = new HashSet<string>();
		JSBridge _bridge;
		volatile WebView _readyPage; // the last page that has had window.readyDone();
		int _lastCallbackId;

		Launcher(Action<string> pageOutput)
		{
			_pageOutput = pageOutput;
		}

		/// <summary>Starts the program on a device folder, once the page has had window.readyDone(); every script C# sends to the
		/// page goes to pageOutput.</summary>
		public static Launcher Start(string deviceDir, Action<string> pageOutput)
		{
			var launcher = new Launcher(pageOutput);
			WebView earlierWebView = WebView.Current; // an earlier start's page, in the same process
			Android.App.Application.Create(deviceDir);
			Paratext.Data.Repository.Hg.Default = null; // as in a new app process, Mercurial is set up for this device
			WebView.ScriptEvaluated += launcher.OnScriptEvaluated;
			WebView.PageLoading += launcher.OnPageLoading;
			new Thread(() => Device.PumpMainThread(launcher._mainThread.Token)) { IsBackground = true, Name = "main" }.Start();
			Device.BeginInvokeOnMainThread(() => Android.App.Activity.Launch(typeof(MainActivity), null));
			while (WebView.Current == earlierWebView ||
				(launcher._bridge = WebView.Current?.GetJavascriptInterface("jsBridge") as JSBridge) == null)
				Thread.Sleep(20);
			launcher.Call("beforeRender");
			launcher.Call("ready");
			launcher.WaitForPage();
			return launcher;
		}

		void OnScriptEvaluated(object sender, string script)
		{
			_pageOutput(script);
			if (script == "window.readyDone();")
				_readyPage = (WebView)sender;
			Match callback = Regex.Match(script, @"^window\.csharp\.callbacks\['(.*?)(success|fail)'\]");
			lock (_callsUnderWay)
			{
				if (callback.Success && _callsUnderWay.Remove(callback.Groups[1].Value))
					Monitor.PulseAll(_callsUnderWay);
			}
		}

		/// <summary>Waits until every call made through <see cref="Call"/> has had its callback.</summary>
		public void WaitForCalls()
		{
			lock (_callsUnderWay)
			{
				while (_callsUnderWay.Count > 0)
					Monitor.Wait(_callsUnderWay);
			}
		}

		/// <summary>Waits until the page on the screen has had window.readyDone(); (a page makes no other call before), also after
		/// a call that restarted the activity.</summary>
		void WaitForPage()
		{
			while (_readyPage != WebView.Current || ((Android.App.Activity)WebView.Current.Context).IsFinishing)
				Thread.Sleep(20);
		}

		/// <summary>A page after the first: the activity restarted, and the new page makes its opening calls through its bridge.</summary>
		void OnPageLoading(object sender, EventArgs e)
		{
			if (_bridge == null)
				return;
			_bridge = ((WebView)sender).GetJavascriptInterface("jsBridge") as JSBridge;
			System.Threading.Tasks.Task.Run(() =>
			{
				Call("beforeRender");
				Call("ready");
			});
		}

		/// <summary>Calls an action as the page does (a missing argument is '', a null one null), with a fresh callback id (also its
		/// cancel id), and returns that id.</summary>
		public string Call(string action, string simpleData = "", string json = "", string paneName = "")
		{
			if (action != "beforeRender" && action != "ready")
				WaitForPage();
			string callbackId = "launcher" + Interlocked.Increment(ref _lastCallbackId);
			lock (_callsUnderWay)
				_callsUnderWay.Add(callbackId);
			_bridge.InvokeAction(paneName, action, simpleData, json, callbackId, callbackId);
			return callbackId;
		}

		/// <summary>Cancels a call still under way (its callback id), as the page's cancel does.</summary>
		public void Cancel(string callbackId) => _bridge.InvokeAction("", "__cancel__", "", "", callbackId, null);

		/// <summary>
		/// The device's file picker hands back the file at <paramref name="path"/>: to the picker the app opened (the font
		/// picker) if one waits, once the app has it; else the user taps the page's image input, true once the input has it.
		/// </summary>
		public bool PickFile(string path)
		{
			var file = new Intent(Intent.ActionGetContent, Android.Net.Uri.Parse(new Uri(Path.GetFullPath(path)).AbsoluteUri));
			if (Android.App.Activity.AnswerWaitingRequest(file))
			{
				var answered = new ManualResetEventSlim();
				Device.BeginInvokeOnMainThread(answered.Set);
				return answered.Wait(TimeSpan.FromSeconds(10));
			}
			var picked = new PickedFiles();
			Android.App.Activity.ResultProvider = (intent, requestCode) => file;
			Device.BeginInvokeOnMainThread(() => WebView.Current.WebChromeClient.OnShowFileChooser(WebView.Current, picked, null));
			bool received = picked.Received.Wait(TimeSpan.FromSeconds(10));
			Android.App.Activity.ResultProvider = null;
			return received;
		}

		/// <summary>
		/// The user picks the folder at <paramref name="path"/> (a folder of the primary storage, as the device's document
		/// provider names it) in the folder picker the app opened (request 34), or with no path cancels it; false when no
		/// picker opens within 10 seconds.
		/// </summary>
		public bool PickFolder(string path)
		{
			Intent folder = string.IsNullOrEmpty(path) ? null : new Intent(Intent.ActionOpenDocumentTree,
				Android.Net.Uri.Parse("content://com.android.externalstorage.documents/tree/" + Uri.EscapeDataString("primary:" + Path.GetFullPath(path))));
			for (int waited = 0; !Android.App.Activity.AnswerWaitingRequest(folder); waited += 20)
			{
				if (waited > 10000)
					return false;
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>The page's input that gets the picked files.</summary>
		sealed class PickedFiles : Java.Lang.Object, IValueCallback
		{
			public ManualResetEventSlim Received { get; } = new ManualResetEventSlim();

			public void OnReceiveValue(Java.Lang.Object value)
			{
				Console.Error.WriteLine("picked: " + string.Join<Java.Lang.Object>(", ", (Java.Lang.Object[])value));
				Received.Set();
			}
		}

		public void Dispose()
		{
			WebView.ScriptEvaluated -= OnScriptEvaluated;
			WebView.PageLoading -= OnPageLoading;
			_mainThread.Cancel();
		}
	}
}
