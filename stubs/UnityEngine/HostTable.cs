// Stand-in for the device's name resolution (a hosts table): sends the hosts and ports the game names to loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Set by the start or a test. A request whose host and port are mapped connects to the loopback port given
	// instead, keeping its URL: the Host header, the TLS server name and the path stay as written.
	// A host that is not mapped is resolved as usual. The certificate of a server reached on loopback is accepted.
	public static class HostTable
	{
		static readonly object sync = new object();
		static readonly Dictionary<string, IPEndPoint> entries = new Dictionary<string, IPEndPoint>(StringComparer.OrdinalIgnoreCase);
		// Rebuilt when the table changes, so no pooled connection keeps going where an old entry sent it.
		static HttpClient client;
		// Hosts that a connection reached on a non-loopback address: their certificates are checked as usual.
		static readonly HashSet<string> reachedOutside = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		// This port of the host goes to 127.0.0.1:targetPort.
		public static void Map(string host, int port, int targetPort)
		{
			lock (sync)
			{
				entries[Key(host, port)] = new IPEndPoint(IPAddress.Loopback, targetPort);
				client = null;
			}
		}

		// Where a connection to host:port goes, or null when the host is resolved as usual.
		static IPEndPoint Lookup(string host, int port)
		{
			lock (sync)
			{
				IPEndPoint ep;
				return entries.TryGetValue(Key(host, port), out ep) ? ep : null;
			}
		}

		static string Key(string host, int port)
		{
			return host.Trim('[', ']').ToLowerInvariant() + "|" + port;
		}

		static bool IsMappedHost(string host)
		{
			string prefix = host.Trim('[', ']').ToLowerInvariant() + "|";
			lock (sync)
			{
				foreach (string key in entries.Keys)
				{
					if (key.StartsWith(prefix, StringComparison.Ordinal))
					{
						return true;
					}
				}
				return false;
			}
		}

		static bool IsLoopbackName(string host)
		{
			IPAddress address;
			if (IPAddress.TryParse(host.Trim('[', ']'), out address))
			{
				return IPAddress.IsLoopback(address);
			}
			return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase);
		}

		// The client every WWW uses: no proxy, no cookie jar of its own (the game sends its own Cookie header),
		// no time limit (the game keeps its own), connections through the table.
		internal static HttpClient Client
		{
			get
			{
				lock (sync)
				{
					if (client == null)
					{
						client = new HttpClient(CreateHandler());
						client.Timeout = Timeout.InfiniteTimeSpan;
					}
					return client;
				}
			}
		}

		static HttpMessageHandler CreateHandler()
		{
			SocketsHttpHandler handler = new SocketsHttpHandler();
			handler.UseProxy = false;
			handler.UseCookies = false;
			handler.AllowAutoRedirect = true;
			handler.AutomaticDecompression = DecompressionMethods.All;
			handler.ConnectCallback = ConnectAsync;
			handler.SslOptions = new SslClientAuthenticationOptions();
			handler.SslOptions.RemoteCertificateValidationCallback = ValidateCertificate;
			return handler;
		}

		static async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken cancellationToken)
		{
			string host = context.DnsEndPoint.Host;
			EndPoint target = Lookup(host, context.DnsEndPoint.Port);
			if (target == null)
			{
				target = context.DnsEndPoint;
			}
			Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
			socket.NoDelay = true;
			try
			{
				await socket.ConnectAsync(target, cancellationToken).ConfigureAwait(false);
				IPEndPoint remote = socket.RemoteEndPoint as IPEndPoint;
				if (remote == null || !IPAddress.IsLoopback(remote.Address.IsIPv4MappedToIPv6 ? remote.Address.MapToIPv4() : remote.Address))
				{
					lock (sync)
					{
						reachedOutside.Add(host);
					}
				}
				return new NetworkStream(socket, true);
			}
			catch
			{
				socket.Dispose();
				throw;
			}
		}

		// Any certificate is accepted from a server reached on loopback; every other one must pass the usual checks.
		static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (errors == SslPolicyErrors.None)
			{
				return true;
			}
			SslStream stream = sender as SslStream;
			string host = stream != null ? stream.TargetHostName : null;
			if (string.IsNullOrEmpty(host))
			{
				return false;
			}
			lock (sync)
			{
				if (reachedOutside.Contains(host))
				{
					return false;
				}
			}
			return IsLoopbackName(host) || IsMappedHost(host);
		}
	}
}
