using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Graphics;
using Xamarin.Forms;

namespace PTLite.Droid
{
	/// <summary>The screenshot and page html that go with a feedback report, as files in the app's cache.</summary>
	public static class ScreenShotManager
	{
		/// <summary>
		/// Read from the current Forms context at each use.
		/// </summary>
		static string Folder => Forms.Context.CacheDir.AbsolutePath;

		/// <summary>The PNG file of the last screenshot (null before the first).</summary>
		public static string Screenshot { get; private set; }

		/// <summary>The file of the page's html given last (null before any).</summary>
		public static string HtmlAsFile { get; private set; }

		/// <summary>The page's whole document, base64-encoded: kept as a file, without its scripts and external style sheets.</summary>
		public static string Html
		{
			set
			{
				// Null is taken as empty, so an empty file is written. Invalid base64 throws
				// FormatException before any file is touched.
				string html = Encoding.UTF8.GetString(Convert.FromBase64String(value ?? ""));
				// The name is fixed, so each assignment overwrites the previous file.
				HtmlAsFile = System.IO.Path.Combine(Folder, "screenshot.html");
				// Singleline lets .*? run across newlines, and being lazy it ends each script at
				// its own first </script>. Every link tag is removed, whatever its rel.
				File.WriteAllText(HtmlAsFile, Regex.Replace(html, @"<script\b.*?</script>|<link\b[^>]*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase));
			}
		}

		/// <summary>Draws the activity's window into a PNG file.</summary>
		public static void Snap()
		{
			// Forms.Context must be an Activity, or the cast throws.
			Android.Views.View view = ((Activity)Forms.Context).Window.DecorView.RootView;
			// A view that hasn't been laid out has a width or height of 0, and CreateBitmap throws
			// for that.
			Bitmap bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
			view.Draw(new Canvas(bitmap));
			string path = System.IO.Path.Combine(Folder, "screenshot.png");
			using (FileStream stream = File.Create(path))
				bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
			// Set only after the file is written, so a failed write leaves the previous path in
			// place.
			Screenshot = path;
		}
	}
}
