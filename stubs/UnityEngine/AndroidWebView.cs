// Stand-in for the device's web view plug-in (net.gree.unitywebview.WebViewPlugin): no page is shown; a page loaded
// over HTTP is fetched only for the cookies it sets; each view keeps what the game gives it and talks back to the game
// object it was made for, as the device does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
	public class AndroidWebView
	{
		static readonly List<AndroidWebView> views = new List<AndroidWebView>();

		// Every view initialised and not destroyed, oldest first.
		public static IList<AndroidWebView> All
		{
			get { return views.AsReadOnly(); }
		}

		// The newest live view made for the game object of that name, or null.
		public static AndroidWebView Find(string gameObjectName)
		{
			for (int i = views.Count - 1; i >= 0; i--)
			{
				if (views[i].GameObjectName == gameObjectName)
				{
					return views[i];
				}
			}
			return null;
		}

		internal static void Reset()
		{
			views.Clear();
			cookies = null;
		}

		// The cookies of the game's pages: one store for every view, kept on the device across runs, as the device's
		// web view keeps them.
		static List<string> cookies;

		public static List<string> Cookies
		{
			get
			{
				if (cookies == null)
				{
					string file = AndroidDevice.FileInFolder("cookies");
					cookies = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
				}
				return cookies;
			}
		}

		// "key=value" in place of any cookie of that key (attributes after ';' dropped).
		static void SetCookie(string cookie)
		{
			string pair = cookie.Split(';')[0].Trim();
			string key = pair.Split('=')[0] + "=";
			Cookies.RemoveAll(c => c.StartsWith(key, StringComparison.Ordinal));
			Cookies.Add(pair);
			File.WriteAllLines(AndroidDevice.FileInFolder("cookies"), Cookies);
		}

		// Given at Init.
		public string GameObjectName { get; private set; }
		public int Type { get; private set; }
		public bool UseWebCache { get; private set; }
		public bool Destroyed { get; private set; }

		// The page shown (the last URL loaded, or the one gone back to), and every URL loaded in order.
		public string Url { get; private set; }
		public string Gid { get; private set; }
		public string Sid { get; private set; }
		public readonly List<string> LoadedUrls = new List<string>();
		readonly List<string> history = new List<string>();

		public bool Visible { get; private set; }
		public bool TouchLock { get; private set; }
		public int MarginLeft { get; private set; }
		public int MarginTop { get; private set; }
		public int MarginRight { get; private set; }
		public int MarginBottom { get; private set; }
		public bool ScrollBar { get; private set; }
		public int BackgroundAlpha { get; private set; }

		// Scripts run in the page, in order.
		public readonly List<string> EvaluatedJS = new List<string>();
		// "key=value" cookies given for Connect's pages.
		public readonly List<string> ConnectCookies = new List<string>();

		public int NextViewsCreated { get; private set; }
		public int Swaps { get; private set; }
		public int CacheClears { get; private set; }
		public bool FinishedTutorial { get; private set; }
		public string PaymentObserverSid { get; private set; }
		public bool IndicatorOpen { get; private set; }
		// "in" or "out" while a fade was asked for, null after resetFade; FadeSeconds its length.
		public string Fade { get; private set; }
		public float FadeSeconds { get; private set; }
		public readonly Dictionary<int, string> FooterButtonImages = new Dictionary<int, string>();
		public readonly Dictionary<int, string> FooterButtonUrls = new Dictionary<int, string>();
		public readonly Dictionary<int, int> FooterButtonCounts = new Dictionary<int, int>();
		public readonly Dictionary<int, bool> FooterButtonMarks = new Dictionary<int, bool>();

		// A link followed in the page: the URL reaches WebViewObject.CallFromUrl (callback 2).
		public void SendUrl(string url)
		{
			Send("CallFromUrl", url);
		}

		// Any other message of the plug-in to the view's game object (CallFromPayment, CallFromSNS, ...).
		public void Send(string methodName, string message)
		{
			AndroidDevice.Post(GameObjectName, methodName, message, this);
		}

		// A page starts and ends loading: the plug-in reports it with the view's type (given at Init) as the parts id.
		void Load(string url)
		{
			Url = url;
			if (url.StartsWith("http", StringComparison.Ordinal))
			{
				Fetch(url);
			}
			AndroidDevice.Withdraw(this, "CallFromWebViewLoadFinish");
			Send("CallFromWebViewLoadStart", Type.ToString());
			Send("CallFromWebViewLoadFinish", Type.ToString());
			// The plug-in's own payment view: no store is reached from this machine, so nothing is paid and the
			// view reports it closed.
			if (url.StartsWith("view/connectpayment", StringComparison.Ordinal))
			{
				Debug.Log("store: not paid: " + url);
				Send("CallFromPaymentClose", "cancel");
			}
		}

		// The page's answer sets its cookies in the store; a page that can't be had sets none.
		static void Fetch(string url)
		{
			try
			{
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
				using (CancellationTokenSource limit = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
				{
					request.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", Cookies));
					using (HttpResponseMessage response = HostTable.Client.SendAsync(request, limit.Token).GetAwaiter().GetResult())
					{
						IEnumerable<string> set;
						if (response.Headers.TryGetValues("Set-Cookie", out set))
						{
							foreach (string cookie in set)
							{
								SetCookie(cookie);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("web view: " + url + ": " + e.Message);
			}
		}

		internal sealed class Peer : JavaPeer
		{
			AndroidWebView view;

			protected override object Invoke(string method, object[] args)
			{
				if (method == "Init")
				{
					view = new AndroidWebView();
					view.GameObjectName = Arg<string>(method, args, 3, 0);
					view.Type = Arg<int>(method, args, 3, 1);
					view.UseWebCache = Arg<bool>(method, args, 3, 2);
					views.Add(view);
					return null;
				}
				if (view == null || view.Destroyed)
				{
					throw new AndroidJavaException("java.lang.NullPointerException: the web view of " + ClassName + " is not initialised");
				}
				AndroidWebView v = view;
				switch (method)
				{
				case "Destroy":
					NoArgs(method, args);
					v.Destroyed = true;
					views.Remove(v);
					return null;
				case "CreateNextView":
					NoArgs(method, args);
					v.NextViewsCreated++;
					return null;
				case "SwapNextView":
					NoArgs(method, args);
					v.Swaps++;
					return null;
				case "SetMargins":
					v.MarginLeft = Arg<int>(method, args, 5, 0);
					v.MarginTop = Arg<int>(method, args, 5, 1);
					v.MarginRight = Arg<int>(method, args, 5, 2);
					v.MarginBottom = Arg<int>(method, args, 5, 3);
					v.ScrollBar = Arg<bool>(method, args, 5, 4);
					return null;
				case "SetVisibility":
					v.Visible = Arg<bool>(method, args, 2, 0);
					v.TouchLock = Arg<bool>(method, args, 2, 1);
					return null;
				case "LoadURL":
					v.Gid = Arg<string>(method, args, 3, 1);
					v.Sid = Arg<string>(method, args, 3, 2);
					string url = Arg<string>(method, args, 3, 0);
					v.LoadedUrls.Add(url);
					v.history.Add(url);
					v.Load(url);
					return null;
				case "CancelLoad":
					NoArgs(method, args);
					AndroidDevice.Withdraw(v, "CallFromWebViewLoadFinish");
					return null;
				case "goBack":
					NoArgs(method, args);
					if (v.history.Count > 1)
					{
						v.history.RemoveAt(v.history.Count - 1);
						v.Load(v.history[v.history.Count - 1]);
					}
					return null;
				case "PutSetCookie":
					SetCookie(Arg<string>(method, args, 1, 0));
					return null;
				case "PutSetCookieToConnect":
					v.ConnectCookies.Add(Arg<string>(method, args, 1, 0));
					return null;
				case "ClearCookie":
					string key = Arg<string>(method, args, 1, 0) + "=";
					Cookies.RemoveAll(c => c.StartsWith(key, StringComparison.Ordinal));
					File.WriteAllLines(AndroidDevice.FileInFolder("cookies"), Cookies);
					v.ConnectCookies.RemoveAll(c => c.StartsWith(key, StringComparison.Ordinal));
					return null;
				case "RequestCookie":
					// The cookies of the game's pages, as a Cookie header reads.
					NoArgs(method, args);
					v.Send("CallFromCookie", string.Join("; ", Cookies));
					return null;
				case "clearWebViewCache":
					NoArgs(method, args);
					v.CacheClears++;
					return null;
				case "setBackgroundAlpha":
					v.BackgroundAlpha = Arg<int>(method, args, 1, 0);
					return null;
				case "StartPaymentObserver":
					// Nothing is ever bought here: the observer reports no payment.
					v.PaymentObserverSid = Arg<string>(method, args, 1, 0);
					return null;
				case "EvaluateJS":
					v.EvaluatedJS.Add(Arg<string>(method, args, 1, 0));
					return null;
				case "setFinishedTutorialFlag":
					v.FinishedTutorial = Arg<bool>(method, args, 1, 0);
					return null;
				case "capture":
					// No screen to capture on this machine.
					NoArgs(method, args);
					v.Send("CallFromCaptureFailed", string.Empty);
					return null;
				case "hasPackage":
					// No other app is installed to open a scheme.
					Arg<string>(method, args, 1, 0);
					return false;
				case "openIndicator":
					NoArgs(method, args);
					v.IndicatorOpen = true;
					return null;
				case "closeIndicator":
					NoArgs(method, args);
					v.IndicatorOpen = false;
					return null;
				case "startFadeOut":
					v.FadeSeconds = Arg<float>(method, args, 1, 0);
					v.Fade = "out";
					return null;
				case "startFadeIn":
					v.FadeSeconds = Arg<float>(method, args, 1, 0);
					v.Fade = "in";
					return null;
				case "resetFade":
					NoArgs(method, args);
					v.Fade = null;
					v.FadeSeconds = 0f;
					return null;
				case "setFooterButtonImage":
					v.FooterButtonImages[Arg<int>(method, args, 2, 0)] = Arg<string>(method, args, 2, 1);
					return null;
				case "setFooterButtonUrl":
					v.FooterButtonUrls[Arg<int>(method, args, 2, 0)] = Arg<string>(method, args, 2, 1);
					return null;
				case "setFooterButtonCount":
					v.FooterButtonCounts[Arg<int>(method, args, 2, 0)] = Arg<int>(method, args, 2, 1);
					return null;
				case "setVisibilityFooterButtonMark":
					v.FooterButtonMarks[Arg<int>(method, args, 2, 0)] = Arg<bool>(method, args, 2, 1);
					return null;
				case "closeFooterMenu":
					NoArgs(method, args);
					return null;
				case "isOpenFooterMenu":
					// The player opens it on the device; nobody does here.
					NoArgs(method, args);
					return false;
				}
				return base.Invoke(method, args);
			}
		}
	}
}
