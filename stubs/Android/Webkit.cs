// Stand-in for Android.Webkit (the WebView that shows the app's page), Android.Views and Android.Graphics: plain, with
// only the members PTLite calls. There is no browser: the WebView keeps the page's html and the objects given to
// AddJavascriptInterface, and hands every script evaluated in the page to the ScriptEvaluated event (the launcher prints it).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public LayerType LayerType { get; private set; }

		public void SetLayerType(LayerType layerType, Paint paint)
		{
			LayerType = layerType;
		}
	}

	public enum LayerType
	{
		None = 0,
		Software = 1,
		Hardware = 2
	}
}

namespace Android.Graphics
{
	public class Paint : Java.Lang.Object
	{
	}
}

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		readonly Dictionary<string, Java.Lang.Object> _javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();

		public WebView(Context context) : base(context)
		{
		}

		/// <summary>Every script evaluated in a page, with its web view as sender.</summary>
		public static event EventHandler<string> ScriptEvaluated;

		/// <summary>The web view whose page was loaded last: the one on the screen.</summary>
		public static WebView Current { get; private set; }

		public WebSettings Settings { get; } = new WebSettings();

		public WebChromeClient WebChromeClient { get; private set; }

		/// <summary>The base URL of the loaded page.</summary>
		public string Url { get; private set; }

		/// <summary>The loaded page's html.</summary>
		public string Html { get; private set; }

		public static void SetWebContentsDebuggingEnabled(bool enabled)
		{
		}

		public void SetWebChromeClient(WebChromeClient client)
		{
			WebChromeClient = client;
		}

		public void AddJavascriptInterface(Java.Lang.Object @object, string name)
		{
			_javascriptInterfaces[name] = @object;
		}

		public void RemoveJavascriptInterface(string name)
		{
			_javascriptInterfaces.Remove(name);
		}

		/// <summary>The object the page reaches as window.<paramref name="name"/>, or null.</summary>
		public Java.Lang.Object GetJavascriptInterface(string name) => _javascriptInterfaces.TryGetValue(name, out Java.Lang.Object value) ? value : null;

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Url = baseUrl;
			Html = data;
			Current = this;
		}

		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
			ScriptEvaluated?.Invoke(this, script);
		}
	}

	public class WebSettings : Java.Lang.Object
	{
		bool _appCacheEnabled;
		bool _supportZoom = true;

		public bool JavaScriptEnabled { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool AllowContentAccess { get; set; }
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public ZoomDensity DefaultZoom { get; set; } = ZoomDensity.Medium;

		public void SetAppCacheEnabled(bool flag) => _appCacheEnabled = flag;

		public void SetSupportZoom(bool support) => _supportZoom = support;

		public bool SupportZoom() => _supportZoom;

		public enum ZoomDensity
		{
			Far,
			Medium,
			Close
		}
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;

		public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

		public abstract class FileChooserParams : Java.Lang.Object
		{
		}
	}

	public class ConsoleMessage : Java.Lang.Object
	{
	}

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	/// <summary>Marks a method that the page's JavaScript may call.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute
	{
	}
}
