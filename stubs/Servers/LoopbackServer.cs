// The HTTP server that each stand-in server of this folder is: it listens on this machine's loopback address only.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PTLite.Servers
{
	/// <summary>An HTTP server on 127.0.0.1 that answers each request through <see cref="Answer"/>, until it is disposed.</summary>
	public abstract class LoopbackServer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();

		/// <param name="port">the port to listen on; 0 for a free one</param>
		protected LoopbackServer(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Url = $"http://127.0.0.1:{port}";
			_listener.Prefixes.Add(Url + "/");
			_listener.Start();
			Task.Run(Serve);
		}

		/// <summary>The server's address, for the setting that points the program at it.</summary>
		public string Url { get; }

		async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				try
				{
					(int status, byte[] bytes) = AnswerBytes(context.Request);
					Console.Error.WriteLine($"{GetType().Name}: {context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
					context.Response.StatusCode = status;
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine($"{GetType().Name}: {e.Message}");
					context.Response.StatusCode = 500;
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		/// <summary>The status code and the JSON body of the answer to a request.</summary>
		protected abstract (int status, string body) Answer(HttpListenerRequest request);

		/// <summary>The status code and the body of the answer as bytes: the JSON body's, unless a server sends a file.</summary>
		protected virtual (int status, byte[] body) AnswerBytes(HttpListenerRequest request)
		{
			(int status, string body) = Answer(request);
			return (status, Encoding.UTF8.GetBytes(body));
		}

		public virtual void Dispose() => _listener.Close();
	}
}
