// Stand-in for the Paratext registry, the licence and sign-in service that keeps projects' licences and users'
// registrations. It is not rebuilt: this stand-in refuses every request (403), so no licence or registration is ever
// accepted, whatever is asked.
using System.Net;

namespace PTLite.Servers
{
	/// <summary>The registry's stand-in: every licence and registration request is refused.</summary>
	public sealed class RegistryServer : LoopbackServer
	{
		public RegistryServer(int port)
			: base(port)
		{
		}

		protected override (int status, string body) Answer(HttpListenerRequest request) =>
			(403, "{\"error\":\"refused\",\"message\":\"The registry's stand-in accepts no licence and no registration.\"}");
	}
}
