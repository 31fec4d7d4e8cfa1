using System;
using Android.Webkit;
using CustomRenderer.Droid;
using Java.Interop;

namespace PTLite.Droid
{
	/// <summary>
	/// The object the page sees as jsBridge: hands each call of the page to the web view's registered action.
	/// </summary>
	public class JSBridge : Java.Lang.Object
	{
		/// <summary>
		/// Held weakly, so the bridge object kept by the Java side does not keep the renderer
		/// alive.
		/// </summary>
		readonly WeakReference<HybridWebViewRenderer> _renderer;

		public JSBridge(HybridWebViewRenderer renderer)
		{
			_renderer = new WeakReference<HybridWebViewRenderer>(renderer);
		}

		/// <summary>
		/// Both attributes are needed for the page to see the method: Export gives its Java name,
		/// invokeAction. The WebView calls it on a background thread, not the UI thread.
		/// </summary>
		[JavascriptInterface]
		[Export("invokeAction")]
		public void InvokeAction(string paneName, string action, string simpleData, string json, string cancelid, string callbackid)
		{
			// A call that comes after the renderer is collected, or while it has no Element, is
			// dropped without notice.
			if (_renderer.TryGetTarget(out HybridWebViewRenderer renderer))
				renderer.Element?.InvokeAction(paneName, action, simpleData, json, cancelid, callbackid);
		}
	}
}
