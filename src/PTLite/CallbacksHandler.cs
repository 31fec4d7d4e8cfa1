using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Xamarin.Forms;

namespace PTLite
{
	public class CancelID : Attribute
	{
	}

	/// <summary>
	/// This handles the events from the IHybridWebView object's Action delegate.
	/// It creates Success and Fail callbacks to the browser
	/// It catches exceptions generally, and results in Fail callback.
	/// </summary>
	/// <param name="resources">IContent C# interface to host OS for content changes or to execute paratext code.</param>
	/// <param name="webView">object returned as IHybridWebView from webView build</param>
	public class CallbacksHandler : ICallbacksHandler
	{
		public bool ShowDebugTimings { get; set; }

		/// <summary>
		/// A map of CancelID's to asynhcronous, cancelable actions.
		/// Adding new items to the dictionary is protected at C# end by
		/// " lock (_cancelable) ". Although this is locked, no GUI work is to be done as the AsyncResult callbacks are not 
		/// on GUI thread.
		/// The entry we handle here is __cancel__(cancelId) - that is browser requesting cancellation of a C# long process.
		/// The call backs are only told the result, not which item had finished. But the C# code removes the CancelID when the
		/// function is finished or canceled
		/// </summary>
		readonly Dictionary<string, AsyncResult> _cancelable = new Dictionary<string, AsyncResult> ();

		readonly IApp _app;
		internal CSharpObject _cSharpObject;
		readonly IContent _resources;
		IHybridWebView _webView;

		public CallbacksHandler (IContent resources, IHybridWebView webView, IApp app)
		{
			_resources = resources;
			_webView = webView;
			_app = app;
			_cSharpObject = new CSharpObject (_resources, _webView, _app);
		}

		public State State => _cSharpObject.State;

		string CallbackFailObject (string callbackid) => "window.csharp.callbacks['" + CallbackFailID (callbackid) + "']";
		string CallbackSuccessObject (string callbackid) => "window.csharp.callbacks['" + CallbackSuccessID (callbackid) + "']";
		string CallbackSuccessID (string callbackid) => callbackid + "success";
		string CallbackFailID (string callbackid) => callbackid + "fail";
		string CallbackToDeleteObject (string callbackid) => "window.csharp.toDeleteCallbacks";

		void Fail (string callbackid, string failMessage, string failStacktrace, string exceptionName)
		{
			// A null or "undefined" callbackid means the browser expects no reply, so nothing is
			// sent.
			if (callbackid == null || callbackid == "undefined")
				return;
			string detail = "{name: '" + Escape (exceptionName) 
			                + "', message: '" + Escape (failMessage) 
			                + "', stack: '" + Escape (failStacktrace) 
			                + "' ,toString: function(){ return this.name + ': ' + this.message;} }";
			// Both the success and fail IDs are queued for deletion, whichever one fired, because
			// the browser registered the pair together.
			_webView.RunJavascript (CallbackFailObject (callbackid) + "(" + detail + ");" +
					CallbackToDeleteObject (callbackid) + ".push('" + CallbackSuccessID (callbackid) + "');" +
					CallbackToDeleteObject (callbackid) + ".push('" + CallbackFailID (callbackid) + "');");
		}

		void Success (string callbackid, object retval)
		{
			if (callbackid == null || callbackid == "undefined")
				return;

			// A null result reaches the browser as null. Any other result is sent as "true &&
			// 'text'", which evaluates to the escaped string, so 42 arrives as '42'.
			Action action = () => _webView.RunJavascript (CallbackSuccessObject (callbackid) 
					+ "(" + (retval==null ? "null" : "true") + " && '" + Escape(retval?.ToString()) + "');" +
					CallbackToDeleteObject (callbackid) + ".push('" + CallbackSuccessID (callbackid) + "');" +
			        CallbackToDeleteObject (callbackid) + ".push('" + CallbackFailID (callbackid) + "');" +
					"window.cancelIdleCallback(window.csharp.idleCallback);" +
					"window.csharp.idleCallback = window.requestIdleCallback(window.csharp.cleanup);");

			// RunJavascript sometimes throws an exception -
			// even though works fine if retry a fraction of a second later.
			try {
				action ();
			} catch (Exception e) {
				_resources.TraceError($"RunJavascript on Success callback threw exception {e}");
				// Only one retry is made. A second failure is not caught here and propagates to
				// the caller.
				action ();
				_resources.TraceError ("RunJavascript Success worked - on second attempt.");
			}
		}

		/// <summary>
		/// Backslashes are escaped before quotes. In the reverse order the backslash added for a
		/// quote would itself be doubled. For example, it's becomes it\'s. Null or empty input
		/// becomes an empty string.
		/// </summary>
		string Escape (string str)
		{
			if (!string.IsNullOrEmpty (str))
				// replace all slashes, quotes and newlines
				return str.Replace ("\r", "")
						.Replace ("\n", "")
						.Replace ("\\", "\\\\")
						.Replace ("'", "\\'");
			return string.Empty;
		}

		void OutputTiming (string methodName, DateTime start)
		{
			if (!ShowDebugTimings)
				return;
			_resources.TraceInformation ($"{methodName} Took {(DateTime.Now - start).TotalMilliseconds}ms");
		}

		public void HandleCallbacks (string paneName, string action, string simpleData, string data, string cancelId, string callbackid = null)
		{
			// A cancel request is handled before any method lookup. The entry is removed under the
			// same lock as Add, so a later completion finds nothing to remove. An unknown or
			// already finished cancelId is ignored.
			if ("__cancel__" == action) {
				lock (_cancelable) {
					if (_cancelable.TryGetValue (cancelId, out AsyncResult ar)) {
						_cancelable.Remove (cancelId);
						ar.RequestCancel (cancelId);
					}
				}
				return;
			}
			// The action is matched against each method name converted by ToLowerCC, and the first
			// match wins.
			var classMethods = JSInteropsGenerator.GetJSCallableMethods<CSharpObject>();

			MethodInfo method = classMethods.FirstOrDefault (m => JSInteropsGenerator.ToLowerCC (m.Name) == action);
			if (null == method) {
				_app.DisplayAlert ("Unknown Event", action + "_" + simpleData + "_" + data, "OK");
				Fail (callbackid, "Unknown Event", null, null);
				return;
			}
			var methodparams = new List<object>();
			// Arguments are always added in the order pane, simpleData, json, cancelId, and only
			// for the parameters the method declares.
			JSInteropsGenerator.GetParamaters(method.GetParameters(), out string paneParam, out string simpleDataParam, out string jsonParam, out string cancelIdParam );
			if (paneParam != null)
				methodparams.Add( paneName );
			if (simpleDataParam != null)
				methodparams.Add( simpleData );
			if (jsonParam != null)
				methodparams.Add( data == "null" ? null : data );
			if (cancelIdParam != null)
				methodparams.Add( cancelId );
			try {
				var gottenParams = methodparams.ToArray();
				// Arguments longer than 10 characters are logged as "..." to keep the trace short.
				string logparams = gottenParams.Select(x => x!=null && x.ToString()?.Length > 10 ? "..." : x ).Aggregate("", (s, o) => s + "," + (o != null ? o.ToString() : null));
				_resources.TraceInformation ("{0} : {1}", method.Name, logparams );

				DateTime start = DateTime.Now;

				object output = method.Invoke (_cSharpObject, gottenParams);
				if (output is AsyncResult ar) {
					if (ar.IsComplete) {
						OutputTiming (method.Name, start);
						if (ar.IsSuccess) {
							Success (callbackid, ar.Result);
						} else {
							Fail (callbackid, ar.Result, null, null);
						}
					} else {
						// An empty cancelId leaves the call uncancelable, because it is never
						// registered.
						lock (_cancelable) {
							if (!string.IsNullOrEmpty (cancelId))
								_cancelable.Add (cancelId, ar);
						}
						ar.Completed += (b, s, failStacktrace, exceptionName) => {
							lock (_cancelable)
								if (!string.IsNullOrEmpty (cancelId))
									_cancelable.Remove (cancelId);
							OutputTiming (method.Name, start);
							if (b) {
								Success (callbackid, s);
							} else {
								Fail (callbackid, s, failStacktrace, exceptionName);
							}
						};
					}
				} else {
					OutputTiming (method.Name, start);
					Success (callbackid, output);
				}
			} catch (Exception e) {
				// Exceptions from Invoke arrive wrapped, so the inner exception supplies the name.
				// With no callbackid there is no browser to tell, so the inner exception is
				// rethrown.
				if (callbackid != null)
					Fail (callbackid, $"{e.Message} : {e.InnerException}", e.StackTrace, e.InnerException?.GetType ().Name);
				else
					throw e.InnerException ?? e;
			}
		}
	}
}
