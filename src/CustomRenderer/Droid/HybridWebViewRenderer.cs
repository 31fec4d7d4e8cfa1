/*
 * Shows a HybridWebView element as an Android WebView with JavaScript, file access and DOM storage
 * turned on, and loads the element's Html. The base URL for that load sits under the app's files
 * directory, so relative paths in the page resolve there. A JSBridge object is exposed to page
 * script as "jsBridge". When the Forms element is swapped, the bridge is removed and added again
 * on the same native view. SharedJavascriptUtils drives the page through the InjectJS and
 * InvokeDelayed delegates it is given. File inputs open a system picker through
 * FileChooserWebChromeClient, which completes the page's request when ActivityResultHandler raises
 * FigurePicked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using CustomRenderer.Droid;
using Java.Interop;
using PTLite;
using PTLite.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using File = System.IO.File;
using ValueCallback = Android.Webkit.IValueCallback;
using View = Android.Views.View;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]

namespace CustomRenderer.Droid
{
    /// <summary>
    /// Modified from Microsoft example https://github.com/xamarin/xamarin-forms-samples
    /// </summary>
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, global::Android.Webkit.WebView>
    {
        private const string JavaScriptFunctionCSharpCallback = "function invokeCSharpAction(paneName,action,ns,data,cancelid,callbackid){jsBridge.invokeAction(paneName,action,ns,data,cancelid,callbackid);}";
        Android.Webkit.WebView _webView;

        readonly SharedJavascriptUtils _sharedJavascriptUtils;
        public HybridWebViewRenderer()
        {
            // The delegates are bound to this renderer, and InjectJS does nothing until a native
            // control exists, so the shared helper can be built before OnElementChanged runs.
            _sharedJavascriptUtils = new SharedJavascriptUtils(InjectJS, InvokeDelayed);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Base handling runs first, then the shared helper reacts to the changed property
            // against the current Element.
            _sharedJavascriptUtils.HandlePropertyChanges(e, Element);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);
            // The native WebView is created once per renderer; later element changes reuse it and
            // only rebind the bridge and reload the HTML.
            if (Control == null)
            {
                global::Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
                _webView = new Android.Webkit.WebView(Context);
                _webView.Settings.JavaScriptEnabled = true;
                _webView.Settings.AllowFileAccess = true;
                _webView.Settings.AllowContentAccess = true;
                _webView.Settings.AllowFileAccessFromFileURLs = true;
                _webView.Settings.AllowUniversalAccessFromFileURLs = true;
                _webView.SetLayerType(LayerType.Hardware, null);
                _webView.Settings.SetAppCacheEnabled(true);
                _webView.Settings.DomStorageEnabled = true;
                // Forms.Context is cast to an Activity because the chooser needs
                // StartActivityForResult; the result comes back through ActivityResultHandler.
                _webView.SetWebChromeClient(new FileChooserWebChromeClient((global::Android.App.Activity)Forms.Context));

                _webView.Settings.BuiltInZoomControls = false;
                _webView.Settings.SetSupportZoom(false);
                _webView.Settings.DefaultZoom = WebSettings.ZoomDensity.Far;

                SetNativeControl(_webView);
            }

            if (e.OldElement != null)
            {
                // The old bridge is removed before a new one is added, so "jsBridge" only ever
                // names the bridge for the current element.
                Control.RemoveJavascriptInterface("jsBridge");
                var hybridWebView = e.OldElement;
                hybridWebView.Cleanup();
            }

            if (e.NewElement != null)
            {
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                Control.LoadDataWithBaseURL($"file:///{Forms.Context.ApplicationInfo.DataDir}/files/", Element.Html, "text/html", "utf8", "");
                // Called after the load is requested, so the helper's functions are set up for the
                // newly loaded page.
                _sharedJavascriptUtils.AddJavascriptFunctions();
            }
        }

        private void InjectJS(string script)
        {
            if (Control != null)
            {
                // A null script is sent as an empty script, and the null callback means the
                // script's result is discarded.
                _webView.EvaluateJavascript(script ?? "", null);
            }
        }

        private void InvokeDelayed(Action a, int msDelay)
        {
            // A Handler built without a Looper attaches to the calling thread's looper, so this
            // must be called on a thread that has one, such as the UI thread.
            new Android.OS.Handler().PostDelayed(a, msDelay);
        }

    }

    /// <summary>
    /// Answers WebView file-input requests with a system picker and hands the chosen URI back to
    /// the page.
    /// </summary>
    public class FileChooserWebChromeClient : WebChromeClient
    {
        private readonly Android.App.Activity _activity;

        public FileChooserWebChromeClient(Android.App.Activity activity)
        {
            _activity = activity;
        }

        public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
        {
            return base.OnConsoleMessage(consoleMessage);
        }

        /// <summary>
        /// Starts the picker activity and subscribes a one-shot handler that passes the picked URI
        /// to filePathCallback when ActivityResultHandler raises FigurePicked.
        /// </summary>
        public override bool OnShowFileChooser(WebView webView, ValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {

            var intent = new Intent(Intent.ActionGetContent);
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetType("*/*");
            intent.PutStringArrayListExtra(Intent.ExtraMimeTypes, new[] {"image/jpeg", "image/png"});
            var activityIntent = Intent.CreateChooser(intent, "Select image file.");
            intent.AddCategory(Intent.CategoryDefault);

            // FigurePickerCode makes HandleActivityResult route the result to FigurePicker, which
            // copies the file and then raises FigurePicked.
            _activity.StartActivityForResult(activityIntent, ActivityResultHandler.FigurePickerCode);

            Action<global::Android.Net.Uri> filePicker = null;
            // The variable is declared as null first so the lambda can refer to itself; it
            // unsubscribes before answering, so one pick completes only this request.
            filePicker = uri =>
            {
                ActivityResultHandler.FigurePicked -= filePicker;

                filePathCallback.OnReceiveValue( new[] {uri});
            };
            ActivityResultHandler.FigurePicked += filePicker;

            // Returning true tells the WebView the app has taken over the chooser and will answer
            // through filePathCallback.
            return true;
        }
    }
}
