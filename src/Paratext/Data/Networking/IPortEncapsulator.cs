namespace Paratext.Data.Networking
{
	/// <summary>Talks to another device on the local network: one command (ending in ';') a call, one answer.</summary>
	public interface IPortEncapsulator
	{
		/// <summary>Sends a command to the device at <paramref name="serverAddress"/> and returns its answer, or null when it
		/// doesn't answer.</summary>
		string Ask(string command, string serverAddress);
	}
}
