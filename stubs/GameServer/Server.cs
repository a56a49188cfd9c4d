// Stands in for the game's server: the HTTP/HTTPS listener on 127.0.0.1, the request reader and the router of the game API, Connect, CDN and page paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
	public class ServerAddresses
	{
		public int HttpPort;
		public int HttpsPort;
		public string HttpUrl { get { return "http://127.0.0.1:" + HttpPort; } }
		public string HttpsUrl { get { return "https://127.0.0.1:" + HttpsPort; } }
	}

	public class Server
	{
		class Route
		{
			public Func<ApiRequest, JsonObject> Handler;
			public bool Open;
			public bool Upload;
		}

		readonly Dictionary<string, Route> routes = new Dictionary<string, Route>();
		readonly Dictionary<string, Func<ApiRequest, JsonObject>> connectRoutes = new Dictionary<string, Func<ApiRequest, JsonObject>>();
		WebApplication app;

		public GameState State { get; private set; }
		public ServerAddresses Addresses { get; private set; }
		public X509Certificate2 Certificate { get; private set; }

		public Server() : this(new GameState())
		{
		}

		public Server(GameState state)
		{
			State = state;
			new ConnectHandlers(state).Register(this);
			new AppHandlers(state).Register(this);
			new HomeHandlers(state).Register(this);
			new AvatarHandlers(state).Register(this);
			new BoostHandlers(state).Register(this);
			new BattleHandlers(state).Register(this);
		}

		// A game API path; open paths need no session (they are called before the sign-in).
		public void Api(string path, Func<ApiRequest, JsonObject> handler, bool open = false)
		{
			routes[path] = new Route { Handler = handler, Open = open };
		}

		// A multipart upload path: a refused session is an HTTP error, since the uploader reads only the transport result.
		public void Upload(string path, Func<ApiRequest, JsonObject> handler)
		{
			routes[path] = new Route { Handler = handler, Upload = true };
		}

		// A Connect path, keyed by its leafId.
		public void Connect(string leafId, Func<ApiRequest, JsonObject> handler)
		{
			connectRoutes[leafId] = handler;
		}

		public ServerAddresses Start(int httpPort = 0, int httpsPort = 0)
		{
			Certificate = MakeCertificate();
			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0], ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.ClearProviders();
			// No console lifetime: a test process keeps its own signal handling; the command line handles its signals itself.
			builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
			builder.WebHost.ConfigureKestrel(kestrel =>
			{
				kestrel.Limits.MaxRequestBodySize = 32 * 1024 * 1024;
				kestrel.Listen(IPAddress.Loopback, httpPort, listen => listen.Protocols = HttpProtocols.Http1);
				kestrel.Listen(IPAddress.Loopback, httpsPort, listen =>
				{
					listen.Protocols = HttpProtocols.Http1;
					listen.UseHttps(Certificate);
				});
			});
			app = builder.Build();
			app.Run(HandleAsync);
			app.StartAsync().GetAwaiter().GetResult();

			ServerAddresses addresses = new ServerAddresses();
			IServer server = app.Services.GetRequiredService<IServer>();
			foreach (string address in server.Features.Get<IServerAddressesFeature>().Addresses)
			{
				Uri uri = new Uri(address);
				if (uri.Scheme == "https")
				{
					addresses.HttpsPort = uri.Port;
				}
				else
				{
					addresses.HttpPort = uri.Port;
				}
			}
			Addresses = addresses;
			return addresses;
		}

		public void Stop()
		{
			if (app != null)
			{
				app.StopAsync().GetAwaiter().GetResult();
				((IDisposable)app).Dispose();
				app = null;
			}
		}

		class QuietLifetime : IHostLifetime
		{
			public Task WaitForStartAsync(CancellationToken cancellationToken)
			{
				return Task.CompletedTask;
			}

			public Task StopAsync(CancellationToken cancellationToken)
			{
				return Task.CompletedTask;
			}
		}

		static X509Certificate2 MakeCertificate()
		{
			using (RSA rsa = RSA.Create(2048))
			{
				CertificateRequest request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
				names.AddIpAddress(IPAddress.Loopback);
				names.AddDnsName("localhost");
				request.CertificateExtensions.Add(names.Build());
				request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
				request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
				{
					return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
				}
			}
		}

		async Task HandleAsync(HttpContext context)
		{
			ApiRequest request = await ApiRequest.ReadAsync(context);
			Reply reply;
			lock (State)
			{
				State.Requests.Add(request.Method + " " + request.Path);
				if (State.Requests.Count > 1000)
				{
					State.Requests.RemoveAt(0);
				}
				reply = Handle(request);
			}
			await reply.WriteAsync(context);
		}

		Reply Handle(ApiRequest request)
		{
			string path = request.Path;
			if (path.EndsWith("index.php") || path.EndsWith("index_api.php"))
			{
				Func<ApiRequest, JsonObject> connect;
				if (connectRoutes.TryGetValue(request.Query("leafId") ?? string.Empty, out connect))
				{
					return Reply.Json(connect(request), request);
				}
				return Reply.Json(new JsonObject { ["result"] = false, ["errCode"] = 404 }, request);
			}
			if (path.StartsWith("appli/") || path.StartsWith("images/") || path == "appli" || path == "images")
			{
				return State.Cdn.Serve(request);
			}

			Route route = FindRoute(request);
			if (route == null)
			{
				if (request.Method == "GET" || request.Method == "HEAD")
				{
					return State.Cdn.Page(request);
				}
				return new Reply { Status = 404, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("not found: " + path) };
			}

			if (State.Maintenance && !route.Open)
			{
				return Reply.Json(Json.Error(503), request);
			}
			Session session = State.FindSession(request.Get("connect_session_token") ?? request.Cookie("connect_session_token"));
			if (session != null && !session.Revoked)
			{
				request.Account = session.Account;
			}
			if (!route.Open)
			{
				string viewer = request.Get("opensocial_viewer_id");
				bool wrongViewer = session != null && !string.IsNullOrEmpty(viewer) && viewer != session.Account.ConnectId.ToString();
				if (session == null || wrongViewer || session.Revoked)
				{
					if (route.Upload)
					{
						return new Reply { Status = 401, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("session refused") };
					}
					if (session != null && session.Revoked && !wrongViewer)
					{
						// Signed in on another device: the client opens the page named by location.
						JsonObject takeover = Json.Error(410);
						takeover["location"] = Uri.EscapeDataString("error/other-device");
						return Reply.Json(takeover, request);
					}
					return Reply.Json(Json.Error(401), request);
				}
			}
			JsonObject result = route.Handler(request) ?? new JsonObject();
			if (!result.ContainsKey("resultCode"))
			{
				result["resultCode"] = 1;
			}
			// The client marks its tutorial done when an answer sets this cookie.
			if (request.Player != null && request.Player.TutorialFinished)
			{
				request.SetCookies.Add("tutorialFinished=1; path=/");
			}
			return Reply.Json(result, request);
		}

		Route FindRoute(ApiRequest request)
		{
			foreach (string candidate in new[] { request.Path, UnDebug(request.Path) })
			{
				Route route;
				if (routes.TryGetValue(candidate, out route))
				{
					return route;
				}
				// Trailing path segments are arguments: profile-api/start/<userId>, raid-battle-api/fight/<points>.
				string[] segments = candidate.Split('/');
				for (int length = segments.Length - 1; length >= 1; length--)
				{
					if (routes.TryGetValue(string.Join("/", segments, 0, length), out route))
					{
						request.Args = segments.Skip(length).ToArray();
						return route;
					}
				}
			}
			return null;
		}

		// The debug form of a path puts "debug-" after its last underscore (or at the start of its last segment).
		static string UnDebug(string path)
		{
			int index = path.LastIndexOf("_debug-", StringComparison.Ordinal);
			if (index >= 0)
			{
				return path.Remove(index + 1, "debug-".Length);
			}
			index = path.LastIndexOf("/debug-", StringComparison.Ordinal);
			if (index >= 0)
			{
				return path.Remove(index + 1, "debug-".Length);
			}
			return path.StartsWith("debug-") ? path.Substring("debug-".Length) : path;
		}
	}

	// One request: the path (no leading slash), the query and form values together, the uploaded files, the cookies.
	public class ApiRequest
	{
		public string Method;
		public string Host;
		public string Path;
		public string[] Args = new string[0];
		public readonly Dictionary<string, string> Params = new Dictionary<string, string>();
		public readonly Dictionary<string, string> QueryParams = new Dictionary<string, string>();
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();
		public readonly List<string> SetCookies = new List<string>();
		public int Status = 200;
		public Account Account;

		public Player Player { get { return Account != null ? Account.Player : null; } }

		public string Get(string key)
		{
			string value;
			return Params.TryGetValue(key, out value) ? value : null;
		}

		public string Query(string key)
		{
			string value;
			return QueryParams.TryGetValue(key, out value) ? value : null;
		}

		public string Cookie(string key)
		{
			string value;
			return Cookies.TryGetValue(key, out value) ? value : null;
		}

		public int Int(string key, int defaultValue = 0)
		{
			int value;
			return int.TryParse(Get(key), out value) ? value : defaultValue;
		}

		public int Arg(int index, int defaultValue)
		{
			int value;
			return index < Args.Length && int.TryParse(Args[index], out value) ? value : defaultValue;
		}

		// A JSON value posted as text; a value wrapped as {"key":{...}} (the client's habit) is unwrapped.
		public JsonNode JsonParam(string key)
		{
			string text = Get(key);
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			JsonNode node;
			try
			{
				node = JsonNode.Parse(text);
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
			JsonObject wrapper = node as JsonObject;
			if (wrapper != null && wrapper.Count == 1 && wrapper.ContainsKey(key))
			{
				return wrapper[key];
			}
			return node;
		}

		public static async Task<ApiRequest> ReadAsync(HttpContext context)
		{
			HttpRequest http = context.Request;
			ApiRequest request = new ApiRequest();
			request.Method = http.Method;
			request.Host = http.Host.Host;
			request.Path = (http.Path.Value ?? string.Empty).TrimStart('/');
			foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in http.Query)
			{
				request.QueryParams[pair.Key] = pair.Value.ToString();
				request.Params[pair.Key] = pair.Value.ToString();
			}
			if (http.HasFormContentType)
			{
				IFormCollection form = await http.ReadFormAsync();
				foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in form)
				{
					request.Params[pair.Key] = pair.Value.ToString();
				}
				foreach (IFormFile file in form.Files)
				{
					using (MemoryStream memory = new MemoryStream())
					{
						await file.CopyToAsync(memory);
						request.Files[file.Name] = memory.ToArray();
					}
				}
			}
			foreach (KeyValuePair<string, string> pair in http.Cookies)
			{
				request.Cookies[pair.Key.Trim()] = pair.Value;
			}
			return request;
		}
	}

	public class Reply
	{
		public int Status = 200;
		public string ContentType = "application/json; charset=utf-8";
		public byte[] Body = new byte[0];
		public List<string> SetCookies = new List<string>();

		public static Reply Json(JsonObject json, ApiRequest request)
		{
			Reply reply = new Reply { Status = request.Status, Body = Encoding.UTF8.GetBytes(json.ToJsonString()) };
			reply.SetCookies.AddRange(request.SetCookies);
			return reply;
		}

		public async Task WriteAsync(HttpContext context)
		{
			context.Response.StatusCode = Status;
			context.Response.ContentType = ContentType;
			foreach (string cookie in SetCookies)
			{
				context.Response.Headers.Append("Set-Cookie", cookie);
			}
			context.Response.ContentLength = Body.Length;
			if (!HttpMethods.IsHead(context.Request.Method))
			{
				await context.Response.Body.WriteAsync(Body, 0, Body.Length);
			}
		}
	}
}
