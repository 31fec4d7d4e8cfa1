/*
 * Builds JavaScript snippets and sends them through the injectJs callback supplied by the caller,
 * always on the Xamarin.Forms main thread. SetPropery writes a text value into an element.
 * HandlePropertyChanges reacts to HybridWebView.ContentHtmlPane changes whose pane string begins
 * with a command marker.
 */
using PTLite.jsonInterops;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace PTLite
{
	public class SharedJavascriptUtils
	{
		private readonly Action<string> _injectJs;
		private readonly Action<Action, int> _invokeDelayed;

		public SharedJavascriptUtils(Action<string> injectJs, Action<Action, int> invokeDelayed)
		{
			_injectJs = injectJs ?? throw new ArgumentNullException(nameof(_injectJs));
			_invokeDelayed = invokeDelayed;
		}

		/// <summary>
		/// Prepares text for a JavaScript double-quoted literal. It first turns &amp;amp; back into
		/// &amp;, then doubles backslashes, gives newlines a line-continuation backslash, drops
		/// carriage returns and escapes quotes, so a"b\c becomes a\"b\\c. Null gives null.
		/// </summary>
		public static string EscapeHtml(string html)
		{
			string unescapeNBSPed = UnescapeNBSPAndQuoteChar(html);
			return unescapeNBSPed?.Replace("\\", "\\\\")? // must be first to avoid double replacement of \
				.Replace("\n", "\\\n")?
				.Replace("\r", "")? // \r breaks the HTML pane
				.Replace("\"", "\\\""); //escape quotes - why Ionic doesn't I don't know.
		}

		public static string UnescapeNBSPAndQuoteChar(string html)
		{
			return html?.Replace("&amp;", "&");
		}

		public void AddJavascriptFunctions()
		{
		}

		public void SetPropery(string id, string value)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				string escaped = SharedJavascriptUtils.EscapeHtml(value);
				_injectJs($"document.getElementById('{id}').innerText = \"{escaped}\"");
			});
		}

		public void HandlePropertyChanges(PropertyChangedEventArgs e, HybridWebView Element)
		{
			if (e.PropertyName == nameof(HybridWebView.ContentHtmlPane))
			{
				string paneName = Element.ContentHtmlPane.Item1;
				string pane = Element.ContentHtmlPane.Item2;
				if (pane?.StartsWith("##INVOKEJS##") == true)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// The injected script is whatever follows the first "###" in the pane
						// string.
						var index = pane.IndexOf("###", StringComparison.Ordinal);
						_injectJs(pane.Substring(index + "###".Length) ?? "");
					});
				}
				else if (pane?.StartsWith("##QUERYHTML##") == true)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						_injectJs($"invokeCSharpAction('{pane.Replace("##QUERYHTML##", "")}', 'async', document.getElementById('{paneName}').innerHTML);");
					});
				}
			}
		}
	}

    /// <summary>Used to allow use of complex types with javascript functions without annonymous objects</summary>
    public class SimpleDataAttribute : Attribute
    {
    }
}
