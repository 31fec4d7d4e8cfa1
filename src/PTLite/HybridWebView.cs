using System;
using Xamarin.Forms;

namespace PTLite
{
	/// <summary>
	/// The page's web view: the renderer loads Html, runs the scripts set through ContentHtmlPane,
	/// and hands the page's calls to the registered action.
	/// </summary>
	public class HybridWebView : View, IHybridWebView
	{
		Action<string, string, string, string, string, string> _action;
		/// <summary>
		/// Each assignment raises PropertyChanged for ContentHtmlPane, even when the new value
		/// equals the old one.
		/// </summary>
		Tuple<string, string> _contentHtmlPane;
		int _scriptNumber;

		public string Html { get; set; }

		public string Title { get; set; }

		public Tuple<string, string> ContentHtmlPane
		{
			get => _contentHtmlPane;
			set
			{
				_contentHtmlPane = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Only one action is kept; registering another replaces it.
		/// </summary>
		public void RegisterAction(Action<string, string, string, string, string, string> callback)
		{
			_action = callback;
		}

		public void InvokeAction(string paneName, string action, string simpleData, string data, string cancelId, string callbackId)
		{
			_action?.Invoke(paneName, action, simpleData, data, cancelId, callbackId);
		}

		public void Cleanup()
		{
			// After Cleanup, InvokeAction does nothing until an action is registered again.
			_action = null;
		}

		public void RunJavascript(string js)
		{
			// The lock keeps the counter increment and the assignment together across threads. The
			// running number makes each value differ, e.g. "##INVOKEJS##3###" + js, so the same
			// script run twice is still a new value.
			lock (this)
				ContentHtmlPane = Tuple.Create("", "##INVOKEJS##" + _scriptNumber++ + "###" + js);
		}

		public void RefreshHeight()
		{
			RunJavascript("window.dispatchEvent(new Event('resize'));");
		}
	}
}
