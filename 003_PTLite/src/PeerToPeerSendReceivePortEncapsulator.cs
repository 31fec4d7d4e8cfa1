using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PTLite
{
	/// <summary>
	/// Listens for other devices on the local (WiFi-Direct) network that ask this device to share its projects.
	/// A peer sends one command a connection, ending in ';', and gets one answer.
	/// </summary>
	public class PeerToPeerSendReceivePortEncapsulator
	{
		/// <summary>The port peers connect to.</summary>
		public static int Port = 41720;

		readonly string _deviceLabel;
		TcpListener _listener;

		public PeerToPeerSendReceivePortEncapsulator(string deviceLabel)
		{
			_deviceLabel = deviceLabel;
		}

		/// <summary>A peer (address, label) asks to share: true granted, false refused, null not yet answered.</summary>
		public event Func<string, string, bool?> RequestPermission;

		public event Action<string> ReleasePermission;

		public event Action NumberOfProjectsChanged;

		public event Action<string> ReloadProject;

		public void StartListening()
		{
			try
			{
				_listener = new TcpListener(IPAddress.Any, Port);
				_listener.Start();
			}
			catch (SocketException e)
			{
				Trace.TraceError($"Peer to peer listening on port {Port} failed: {e.Message}");
				_listener = null;
				return;
			}
			Task.Run(async () =>
			{
				while (_listener != null)
				{
					TcpClient client;
					try
					{
						client = await _listener.AcceptTcpClientAsync();
					}
					catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
					{
						return;
					}
					_ = Task.Run(() => Answer(client));
				}
			});
		}

		public void StopListening()
		{
			_listener?.Stop();
			_listener = null;
		}

		void Answer(TcpClient client)
		{
			using (client)
			using (var stream = client.GetStream())
			using (var reader = new StreamReader(stream))
			using (var writer = new StreamWriter(stream) { AutoFlush = true })
			{
				string command = reader.ReadLine()?.Trim() ?? "";
				string address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
				string answer;
				try
				{
					answer = HandleCommand(command.TrimEnd(';'), address);
				}
				catch (Exception e)
				{
					answer = "error: " + e.Message + ";";
				}
				writer.WriteLine(answer);
			}
		}

		string HandleCommand(string command, string address)
		{
			if (command == "label")
				return _deviceLabel + ";";
			throw new NotImplementedException("J35");
		}
	}
}
