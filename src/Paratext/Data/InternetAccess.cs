using System;

namespace Paratext.Data
{
	public enum InternetAccessStatus
	{
		Available,
		Disabled
	}

	/// <summary>Whether the internet may be used, and the servers to use.</summary>
	public static class InternetAccess
	{
		/// <summary>The environment variable that points the program at another registry server, e.g. http://127.0.0.1:8080.</summary>
		public const string RegistryServerVariable = "PTLITE_REGISTRY_SERVER";

		/// <summary>
		/// Used only when neither the set value nor the variable is non-empty.
		/// </summary>
		private const string DefaultRegistryServer = "https://registry.paratext.org";
		private static string _registryServer;

		/// <summary>
		/// Base URL of the registry server (no trailing slash): the value set here, else the
		/// PTLITE_REGISTRY_SERVER environment variable, else the public registry.
		/// </summary>
		public static string RegistryServer
		{
			get
			{
				// The set value comes first. An empty value, set here or in the variable, falls
				// through to the next source, so setting "" restores the default.
				string server = _registryServer;
				if (string.IsNullOrEmpty(server))
					server = Environment.GetEnvironmentVariable(RegistryServerVariable);
				if (string.IsNullOrEmpty(server))
					server = DefaultRegistryServer;
				return server.TrimEnd('/');
			}
			set => _registryServer = value;
		}

		/// <summary>The environment variable that points the program at the Send/Receive server, e.g. http://127.0.0.1:21310.</summary>
		public const string SendReceiveServerVariable = "PTLITE_SEND_RECEIVE_SERVER";

		/// <summary>Base URL of the Send/Receive server (no trailing slash), from PTLITE_SEND_RECEIVE_SERVER.</summary>
		public static string SendReceiveServer =>
			Environment.GetEnvironmentVariable(SendReceiveServerVariable)?.TrimEnd('/') ?? throw new InvalidOperationException("No Send/Receive server is set: " + SendReceiveServerVariable);

		/// <summary>The environment variable that gives the feedback and error-report service's base URL, e.g. http://127.0.0.1:8081.</summary>
		public const string FeedbackServerVariable = "PTLITE_FEEDBACK_SERVER";

		/// <summary>Base URL of the feedback and error-report service (no trailing slash), or null when none is set.</summary>
		public static string FeedbackServer => Environment.GetEnvironmentVariable(FeedbackServerVariable)?.TrimEnd('/');

		/// <summary>The environment variable that gives the Digital Bible Library's base URL, e.g. http://127.0.0.1:8082.</summary>
		public const string DBLServerVariable = "PTLITE_DBL_SERVER";

		/// <summary>Base URL of the Digital Bible Library (no trailing slash), or null when none is set.</summary>
		public static string DBLServer => Environment.GetEnvironmentVariable(DBLServerVariable)?.TrimEnd('/');

		/// <summary>
		/// Defaults to Available. None of the server URLs above depends on it.
		/// </summary>
		public static InternetAccessStatus Status { get; set; } = InternetAccessStatus.Available;
	}
}
