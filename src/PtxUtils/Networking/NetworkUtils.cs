using System.Net;

namespace PtxUtils.Networking
{
	/// <summary>Addresses of devices on the local network.</summary>
	public static class NetworkUtils
	{
		/// <summary>An address written "host" or "host:port" (the port <paramref name="defaultPort"/> when it has none).</summary>
		public static IPEndPoint ParseEndPoint(string address, int defaultPort)
		{
			// Only a single colon, or one right after ']' as in "[::1]:80", introduces a port. A
			// bare IPv6 address gets defaultPort.
			int colon = address.LastIndexOf(':');
			if (colon > 0 && (address.IndexOf(':') == colon || address[colon - 1] == ']') && int.TryParse(address.Substring(colon + 1), out int port))
				return new IPEndPoint(IPAddress.Parse(address.Substring(0, colon)), port);
			return new IPEndPoint(IPAddress.Parse(address), defaultPort);
		}
	}
}
