// Stand-in for the Unity engine (WWW): a download started at construction that runs in the background over real HTTP(S)
// (through the HostTable) or from a local file, polled by isDone or yielded by a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	public class WWW : IDisposable, IPendingYield
	{
		readonly string requestUrl;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly object sync = new object();

		volatile bool done;
		string errorText;
		byte[] body = new byte[0];
		Dictionary<string, string> headersReceived = new Dictionary<string, string>();
		long expectedLength = -1;
		long receivedLength;
		string charset;
		Texture2D textureMade;
		AssetBundle bundleMade;

		public WWW(string url)
			: this(url, null, (Hashtable)null)
		{
		}

		public WWW(string url, WWWForm form)
			: this(url, form.data, form.headers)
		{
		}

		// A POST when postData is given, else a GET; each header is sent as written.
		public WWW(string url, byte[] postData, Hashtable headers)
		{
			requestUrl = url;
			Task.Run(() => RunAsync(postData, headers));
		}

		public string url
		{
			get { return requestUrl; }
		}

		public bool isDone
		{
			get { return done; }
		}

		bool IPendingYield.IsPending
		{
			get { return !done; }
		}

		// null until done and while nothing went wrong; an HTTP error status reads as "404 Not Found".
		public string error
		{
			get { return done ? errorText : null; }
		}

		// The body received (also on an HTTP error status); empty until done.
		public byte[] bytes
		{
			get { return done ? body : new byte[0]; }
		}

		public string text
		{
			get
			{
				if (!done)
				{
					return string.Empty;
				}
				Encoding encoding = Encoding.UTF8;
				if (!string.IsNullOrEmpty(charset))
				{
					try
					{
						encoding = Encoding.GetEncoding(charset.Trim('"'));
					}
					catch (ArgumentException)
					{
					}
				}
				string s = encoding.GetString(body);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		// Response header names in upper case (SET-COOKIE, CONTENT-TYPE, ...), with STATUS holding the status line;
		// headers sent more than once are joined with ", ".
		public Dictionary<string, string> responseHeaders
		{
			get { return done ? headersReceived : new Dictionary<string, string>(); }
		}

		public float progress
		{
			get
			{
				if (done)
				{
					return 1f;
				}
				long expected = Interlocked.Read(ref expectedLength);
				if (expected <= 0)
				{
					return 0f;
				}
				return Math.Min(1f, (float)Interlocked.Read(ref receivedLength) / expected);
			}
		}

		// A placeholder texture made from the body (no pixels are decoded; the size is read from a PNG or JPEG
		// header, else 8x8 as the engine's "?" texture); null until done.
		public Texture2D texture
		{
			get
			{
				if (!done)
				{
					return null;
				}
				lock (sync)
				{
					if (textureMade == null)
					{
						int width;
						int height;
						if (!ImageSize.Read(body, out width, out height))
						{
							width = 8;
							height = 8;
						}
						textureMade = new Texture2D(width, height, TextureFormat.ARGB32, false);
					}
					return textureMade;
				}
			}
		}

		// A placeholder bundle named after the file of the URL when a body arrived without error, else null.
		public AssetBundle assetBundle
		{
			get
			{
				if (!done || errorText != null || body.Length == 0)
				{
					return null;
				}
				lock (sync)
				{
					if (bundleMade == null)
					{
						bundleMade = AssetBundle.FromBytes(body, NameOf(requestUrl));
					}
					return bundleMade;
				}
			}
		}

		// Stops a download still running; nothing read after this is meaningful.
		public void Dispose()
		{
			try
			{
				cancel.Cancel();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public static string EscapeURL(string s)
		{
			return EscapeURL(s, Encoding.UTF8);
		}

		public static string EscapeURL(string s, Encoding e)
		{
			return HttpUtility.UrlEncode(s, e);
		}

		public static string UnEscapeURL(string s)
		{
			return UnEscapeURL(s, Encoding.UTF8);
		}

		public static string UnEscapeURL(string s, Encoding e)
		{
			return HttpUtility.UrlDecode(s, e);
		}

		async Task RunAsync(byte[] postData, Hashtable headers)
		{
			string failure = null;
			try
			{
				string path = LocalPath(requestUrl);
				if (path != null)
				{
					failure = ReadFile(path);
				}
				else
				{
					failure = await DownloadAsync(postData, headers).ConfigureAwait(false);
				}
			}
			catch (OperationCanceledException) when (cancel.IsCancellationRequested)
			{
				failure = "Aborted";
			}
			catch (Exception ex)
			{
				Exception inner = ex;
				while (inner.InnerException != null)
				{
					inner = inner.InnerException;
				}
				failure = inner.Message;
			}
			errorText = failure;
			done = true;
		}

		async Task<string> DownloadAsync(byte[] postData, Hashtable headers)
		{
			Uri uri;
			if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return "<url> malformed";
			}
			using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
			{
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				if (headers != null)
				{
					foreach (DictionaryEntry entry in headers)
					{
						string name = Convert.ToString(entry.Key);
						string value = Convert.ToString(entry.Value);
						if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
						{
							request.Content.Headers.Remove(name);
							request.Content.Headers.TryAddWithoutValidation(name, value);
						}
					}
				}
				using (HttpResponseMessage response = await HostTable.Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
				{
					Dictionary<string, string> received = new Dictionary<string, string>();
					received["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					AddHeaders(received, response.Headers);
					AddHeaders(received, response.Content.Headers);
					headersReceived = received;
					if (response.Content.Headers.ContentLength.HasValue)
					{
						Interlocked.Exchange(ref expectedLength, response.Content.Headers.ContentLength.Value);
					}
					if (response.Content.Headers.ContentType != null)
					{
						charset = response.Content.Headers.ContentType.CharSet;
					}

					MemoryStream buffer = new MemoryStream();
					using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token).ConfigureAwait(false))
					{
						byte[] chunk = new byte[16384];
						int n;
						while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token).ConfigureAwait(false)) > 0)
						{
							buffer.Write(chunk, 0, n);
							Interlocked.Add(ref receivedLength, n);
						}
					}
					body = buffer.ToArray();

					if (!response.IsSuccessStatusCode)
					{
						return (int)response.StatusCode + " " + response.ReasonPhrase;
					}
					return null;
				}
			}
		}

		static void AddHeaders(Dictionary<string, string> received, System.Net.Http.Headers.HttpHeaders headers)
		{
			foreach (KeyValuePair<string, IEnumerable<string>> header in headers)
			{
				string key = header.Key.ToUpperInvariant();
				foreach (string value in header.Value)
				{
					string before;
					received[key] = received.TryGetValue(key, out before) ? before + ", " + value : value;
				}
			}
		}

		string ReadFile(string path)
		{
			if (!File.Exists(path))
			{
				return "Couldn't open file " + path;
			}
			byte[] read = File.ReadAllBytes(path);
			Interlocked.Exchange(ref expectedLength, read.Length);
			Interlocked.Exchange(ref receivedLength, read.Length);
			body = read;
			return null;
		}

		// The file a file:// URL (or a plain rooted path, as streamingAssetsPath gives) names, else null.
		static string LocalPath(string url)
		{
			if (url == null)
			{
				return null;
			}
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = url.Substring("file://".Length);
				if (path.IndexOf('%') >= 0)
				{
					path = Uri.UnescapeDataString(path);
				}
				return path;
			}
			if (url.IndexOf("://", StringComparison.Ordinal) < 0 && Path.IsPathRooted(url))
			{
				return url;
			}
			return null;
		}

		static string NameOf(string url)
		{
			string s = url;
			int cut = s.IndexOfAny(new char[] { '?', '#' });
			if (cut >= 0)
			{
				s = s.Substring(0, cut);
			}
			return s.Substring(s.LastIndexOf('/') + 1);
		}

		// Width and height from the header of a PNG or a JPEG (no pixel is decoded).
		static class ImageSize
		{
			public static bool Read(byte[] b, out int width, out int height)
			{
				width = 0;
				height = 0;
				if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
				{
					width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
					height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
					return width > 0 && height > 0;
				}
				if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
				{
					int i = 2;
					while (i + 9 < b.Length && b[i] == 0xFF)
					{
						int marker = b[i + 1];
						int length = (b[i + 2] << 8) | b[i + 3];
						// SOF0..SOF15, less DHT (C4), JPG (C8) and DAC (CC)
						if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						{
							height = (b[i + 5] << 8) | b[i + 6];
							width = (b[i + 7] << 8) | b[i + 8];
							return width > 0 && height > 0;
						}
						i += 2 + length;
					}
				}
				return false;
			}
		}
	}
}
