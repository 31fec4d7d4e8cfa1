// Stand-in for Android.Webkit (the WebView that shows the app's page), Android.Views and Android.Graphics: plain, with
// only the members PTLite calls. There is no browser: the WebView keeps the page's html and the objects given to
// AddJavascriptInterface, and hands every script evaluated in the page to the ScriptEvaluated event (the launcher prints it).
// Every view fills the screen, and draws nothing: a screenshot is a blank (transparent) image of the screen's size.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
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

		public View RootView => this;

		public int Width => Context.Resources.DisplayMetrics.WidthPixels;

		public int Height => Context.Resources.DisplayMetrics.HeightPixels;

		/// <summary>Draws the view on the canvas: there is no renderer, so nothing is drawn.</summary>
		public void Draw(Canvas canvas)
		{
		}

		public void SetLayerType(LayerType layerType, Paint paint)
		{
			LayerType = layerType;
		}
	}

	/// <summary>An activity's window: its decor view is the whole screen.</summary>
	public class Window : Java.Lang.Object
	{
		public Window(Context context)
		{
			DecorView = new View(context);
		}

		public View DecorView { get; }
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

	public class Canvas : Java.Lang.Object
	{
		public Canvas(Bitmap bitmap)
		{
		}
	}

	/// <summary>An image; nothing draws on it, so it stays transparent.</summary>
	public class Bitmap : Java.Lang.Object
	{
		Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

		/// <summary>Writes the image as a PNG (8-bit RGBA); false for another format.</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (format != CompressFormat.Png)
				return false;
			var header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, Width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), Height);
			header[8] = 8; // bits a channel
			header[9] = 6; // RGBA
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
				zlib.Write(new byte[(1 + 4 * Width) * Height]); // each row: filter 0, then its transparent pixels
			stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			WriteChunk(stream, "IHDR", header);
			WriteChunk(stream, "IDAT", pixels.ToArray());
			WriteChunk(stream, "IEND", new byte[0]);
			return true;
		}

		static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte b in typed)
			{
				crc ^= b;
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			var number = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
			stream.Write(number);
			stream.Write(typed);
			BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
			stream.Write(number);
		}

		public enum Config
		{
			Argb8888
		}

		public enum CompressFormat
		{
			Jpeg,
			Png,
			Webp
		}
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

		/// <summary>A web view is about to load a page (it becomes <see cref="Current"/> right after).</summary>
		public static event EventHandler PageLoading;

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
			PageLoading?.Invoke(this, EventArgs.Empty);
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
