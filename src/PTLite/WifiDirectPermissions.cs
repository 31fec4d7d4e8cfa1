using PTLite.jsonInterops;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PTLite
{
	/// <summary>
	/// Tracks one permission state per address and lets only one peer be pending or accepted at a
	/// time.
	/// </summary>
	public class WifiDirectPermissions
	{
		private readonly IHybridWebView _webView;
		private readonly uint _rejectedPermissionTimeoutSeconds;


		public enum State : byte
		{
			Unknown,
			Requested,
			Rejected,
			Accepted
		}

		private readonly Dictionary<string, State> _wifiDirectPermissionGranted = new Dictionary<string, State>();
		private readonly Dictionary<string, DateTime> _deniedTime = new Dictionary<string, DateTime>();

		public WifiDirectPermissions(IHybridWebView webView, uint rejectedPermissionTimeoutSeconds = 180)
		{
			_webView = webView;
			_rejectedPermissionTimeoutSeconds = rejectedPermissionTimeoutSeconds;
		}

		/// <summary>
		/// Returns true if accepted, false if recently rejected or another peer is busy, and null
		/// while an answer is awaited.
		/// </summary>
		public bool? IsPermissionGranted(string address, string deviceLabel)
		{
			_wifiDirectPermissionGranted.TryGetValue(address, out State permissionGranted);
			if (permissionGranted == State.Accepted)
			{
				// Already accepted
				return true;
			}
			else if (permissionGranted == State.Rejected)
			{
				// Already rejected, see if rejection as expired yet
				DateTime now = DateTime.Now;
				// With the default 180 seconds, a rejection at 10:00:00 blocks prompts until
				// 10:03:00; the check is strict, so at exactly 10:03:00 it prompts again.
				if (_deniedTime.TryGetValue(address, out DateTime deniedTime) && (now.Subtract(TimeSpan.FromSeconds(_rejectedPermissionTimeoutSeconds)) < deniedTime))
				{
					// Denied within timeout, don't prompt
					return false;
				}
				else
				{
					// Rejection timeout, allow prompt for approval again
					permissionGranted = State.Unknown;
				}
			}

			// An expired rejection is still stored as Rejected, so it does not count as busy here;
			// only Requested or Accepted entries for other addresses block.
			if (_wifiDirectPermissionGranted.Any(x => (x.Value == State.Requested || x.Value == State.Accepted) && x.Key != address))
			{
				// Ignore this request if we are busy asking or receiving a request to/from someone else
				return false;
			}

			// An address already Requested falls through to null, so repeated checks never open a
			// second prompt.
			if (permissionGranted == State.Unknown)
			{
				// Only request if previously unknown
				_webView.RunJavascript($"window.wifiDirectRequestPermission('{EscapeJsString(address)}', '{EscapeJsString(deviceLabel)}');");
				_wifiDirectPermissionGranted[address] = State.Requested;
			}
			return null;
		}

		/// <summary>
		/// Makes the value fit inside a single-quoted script literal; null stays null and
		/// interpolates as an empty string.
		/// </summary>
		private static string EscapeJsString(string value)
		{
			return value?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		public void GrantPermission(WifiDirectPermission permission)
		{
			// The state is set first and then removed on cancel, so a cancelled reply leaves no
			// entry and no stored rejection time.
			_wifiDirectPermissionGranted[permission.address] = permission.allow ? State.Accepted : State.Rejected;
			_deniedTime.Remove(permission.address);

			if (permission.cancel)
			{
				// No permission should be saved if cancelled, remove any state so future requests can be made
				_wifiDirectPermissionGranted.Remove(permission.address);
			}
			else if (!permission.allow)
			{
				// Store rejection time to enforce delay
				_deniedTime[permission.address] = DateTime.Now;
			}
		}

		/// <summary>
		/// Forgets the address whatever its state, freeing the single busy slot so the next check
		/// prompts again.
		/// </summary>
		public void EndGrantPermission([SimpleData]string address)
		{
			_wifiDirectPermissionGranted.Remove(address);
			_webView.RunJavascript("window.wifiDirectClosePermissionDialog();");
		}
	}
}
