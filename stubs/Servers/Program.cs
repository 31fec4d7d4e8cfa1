using System;
using System.Threading;

namespace PTLite.Servers
{
	/// <summary>
	/// dotnet run --project stubs/Servers -- registry PORT
	/// dotnet run --project stubs/Servers -- feedback PORT FOLDER
	/// dotnet run --project stubs/Servers -- sendreceive PORT FOLDER
	/// dotnet run --project stubs/Servers -- dbl PORT FOLDER
	/// Starts a stand-in server on 127.0.0.1:PORT (0: a free port) and serves until stopped.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			LoopbackServer server = null;
			if (args.Length >= 2 && int.TryParse(args[1], out int port))
			{
				if (args[0] == "registry" && args.Length == 2)
					server = new RegistryServer(port);
				else if (args[0] == "feedback" && args.Length == 3)
					server = new FeedbackServer(port, args[2]);
				else if (args[0] == "sendreceive" && args.Length == 3)
					server = new SendReceiveServer(port, args[2]);
				else if (args[0] == "dbl" && args.Length == 3)
					server = new DblServer(port, args[2]);
			}
			if (server == null)
			{
				Console.Error.WriteLine("usage: dotnet run --project stubs/Servers -- registry PORT | feedback PORT FOLDER | sendreceive PORT FOLDER | dbl PORT FOLDER");
				return 2;
			}
			Console.WriteLine($"{args[0]} stand-in on {server.Url}");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
