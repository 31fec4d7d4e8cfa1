using Paratext.Data.Users;

namespace Paratext.Data.RegistryServerAccess
{
	/// <summary>The registry server connection: the client that talks to it and the user it talks for.</summary>
	public static class RegistryServer
	{
		public static string Version { get; private set; }

		public static IRESTClient Client { get; private set; }

		public static RegistrationInfo User { get; private set; }

		/// <summary>
		/// Until this is called, Version, Client and User are null; calling it again replaces all
		/// three.
		/// </summary>
		public static void Initialize(string version, IRESTClient client, RegistrationInfo user)
		{
			Version = version;
			Client = client;
			User = user;
		}
	}
}
