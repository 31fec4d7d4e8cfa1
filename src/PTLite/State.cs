/*
 * Holds values the hosted page shows and pushes them into the web view by running
 * window.updateState with a state name and a JSON value. The one-argument UpdateWebState picks the
 * current value for a state type and passes it to the two-argument overload, which builds and runs
 * the script.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PTLite.jsInterops;
using PTLite.jsonInterops;

namespace PTLite
{
	/// <summary>
	/// The application state that the page shows: each change is pushed to the web view.
	/// </summary>
	public class State
	{
		public enum StateType
		{
			ProjectMeta,
			AppInfo,
			UserInfo,
			Orientation,
			DarkMode,
			ReadOnlyLockState,
		}

		public enum OrientationType
		{
			Unknown,
			Portrait,
			Landscape,
		}

		/// <summary>
		/// Every update goes through this web view, which is set once in the constructor.
		/// </summary>
		readonly IHybridWebView _webView;

		public State(IHybridWebView webView)
		{
			_webView = webView;
		}

		public List<GlobalOption> GlobalOptions { get; set; }

		public ProjectMeta ProjectMeta { get; set; }

		public AppInfo AppInfo { get; set; }

		public RegistrationDetails RegistrationDetails { get; set; }

		/// <summary>
		/// Read from App.Landscape when the State is created; later changes reach the page only
		/// through UpdateWebState(StateType.Orientation).
		/// </summary>
		public OrientationType Orientation { get; set; } = App.Landscape ? OrientationType.Landscape : OrientationType.Portrait;

		/// <summary>
		/// Send the current value of one part of the state to the page.
		/// </summary>
		public void UpdateWebState(StateType type)
		{
			object value;
			switch (type)
			{
				case StateType.ProjectMeta:
					value = ProjectMeta;
					break;
				case StateType.AppInfo:
					value = AppInfo;
					break;
				case StateType.UserInfo:
					value = RegistrationDetails;
					break;
				case StateType.Orientation:
					// The page receives the result of Stringify, not the enum value.
					value = Orientation.Stringify();
					break;
				case StateType.DarkMode:
					// Dark mode is read from App, not held in this State.
					value = App.DarkMode;
					break;
				// ReadOnlyLockState has no case here, so it sends null; a caller with a value must
				// use the two-argument overload.
				default:
					value = null;
					break;
			}
			UpdateWebState(type, value);
		}

		public void UpdateWebState(StateType type, object value)
		{
			// The type name goes through ToLowerCC, then JsonConvert.ToString quotes and escapes
			// it as a string literal, and the value is serialized as JSON, with null sent as null.
			_webView.RunJavascript("window.updateState(" + JsonConvert.ToString(JSInteropsGenerator.ToLowerCC(type.ToString())) + ", " + JsonConvert.SerializeObject(value) + ");");
		}
	}
}
