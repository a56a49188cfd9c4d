using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Gui;
using Torteza.Net;
using UnityEngine;
using Web;
using Xunit;

namespace Torteza.Tests
{
	// The game's ApiConnect and Http against the server stand-in on loopback, as the title, sign-in and pages use them.
	public class ApiConnectTests
	{
		const string Domain = "dev1.app-server.example";
		const string ConnectHost = "connect-dev.example";

		GameServer.Server server;
		GameServer.ServerAddresses addresses;
		LayoutManager lm;

		void Boot()
		{
			EngineLoop.Reset();
			AndroidDevice.Reset();
			EngineLoop.DataFolder = Path.Combine(Path.GetTempPath(), "torteza-api-" + Guid.NewGuid().ToString("N"));
			Http.CancelAllRequest();
			Http.Process();
			server = new GameServer.Server();
			addresses = server.Start();
			MapTo(addresses.HttpPort, addresses.HttpsPort);
			AppConfig.SetDebugDomain(Domain);
			// The layout manager lives as long as the process and holds the views of the world before the reset.
			typeof(LayoutManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			lm = LayoutManager.GetInstance();
			lm.CreateWebViews();
		}

		void End()
		{
			DrateDor.Controller.LoginID = null;
			DrateDor.Controller.ConnectSessionID = null;
			server.Stop();
		}

		static void MapTo(int httpPort, int httpsPort)
		{
			foreach (string host in new[] { Domain, ConnectHost })
			{
				HostTable.Map(host, 80, httpPort);
				HostTable.Map(host, 443, httpsPort);
			}
		}

		// A loopback port nothing listens on (none with "404" in it: Http reads that in an error text as not found).
		static int ClosedPort()
		{
			while (true)
			{
				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				listener.Stop();
				if (port.ToString().IndexOf("404") < 0)
				{
					return port;
				}
			}
		}

		// Frames run while the request is in flight, Http.Process among them as Main runs it.
		static void Pump(Func<bool> done, double seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Http.Process();
				EngineLoop.Frame();
				Thread.Sleep(5);
			}
		}

		static void Answered(ApiConnect api)
		{
			Pump(() => api.State != ApiConnect.STATE_CONNECTING);
			Assert.NotEqual(ApiConnect.STATE_CONNECTING, api.State);
		}

		int Requests(string path)
		{
			lock (server.State)
			{
				return server.State.Requests.Count(r => r == "POST " + path);
			}
		}

		static AndroidWebView View(int part)
		{
			AndroidWebView view = AndroidWebView.Find("LayoutManagerWebView" + part);
			Assert.NotNull(view);
			return view;
		}

		[Fact]
		public void ServerCodesOpenTheirPopupOnceAndCodesFrom1000EndTheExchange()
		{
			Boot();
			try
			{
				GameServer.Account account;
				string token;
				lock (server.State)
				{
					account = server.State.AddAccount("eaTortezaTest", "pw");
					token = server.State.NewSession(account).Token;
				}
				DrateDor.Controller.LoginID = account.ConnectId.ToString();
				DrateDor.Controller.ConnectSessionID = token;
				AndroidWebView alert = View(LayoutManager.PART_ALERT);
				ApiConnect api = new ApiConnect();

				api.Init(ApiUrl.API_ID.START_GAME);
				api.Start();
				Answered(api);
				api.Process();
				Assert.Equal((ApiConnect.STATE_SUCCESS, true, ApiConnect.RESPONSE_CODE_SUCCESS), (api.State, api.IsDone, api.ResponseCode));

				// an error code from 1000 ends the exchange as done; the caller reads the code, no popup opens
				api.Init(ApiUrl.API_ID.CAMPAIGN_APP_BOOT_POINT);
				api.Start();
				Answered(api);
				api.Process();
				Assert.Equal((ApiConnect.STATE_SUCCESS, true, 1000), (api.State, api.IsDone, api.ResponseCode));
				Assert.False(lm.IsAlertVisibility());

				Action<int, LayoutUrl.PARTS_URL> popupOnce = (code, popup) =>
				{
					api.Start();
					Answered(api);
					int loads = alert.LoadedUrls.Count;
					api.Process();
					api.Process();
					Assert.Equal((ApiConnect.STATE_ERROR, false, code), (api.State, api.IsDone, api.ResponseCode));
						Assert.Equal(LayoutUrl.GetUrl(popup), alert.Url);
					Assert.Equal(loads + 1, alert.LoadedUrls.Count);
					lm.CloseAlert("test");
				};

				api.Init(ApiUrl.API_ID.BOOT);
				api.AddPostParam("resourceVersion", "0_9");
				popupOnce(ApiConnect.RESPONSE_CODE_VERSIONUP, LayoutUrl.PARTS_URL.CONNECT_VERSIONUP);

				api.Init(ApiUrl.API_ID.ERROR_LOG);
				popupOnce(ApiConnect.RESPONSE_CODE_UNLAWFULACCESS, LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS);

				DrateDor.Controller.ConnectSessionID = "s-unknown";
				api.Init(ApiUrl.API_ID.START_GAME);
				popupOnce(ApiConnect.RESPONSE_CODE_SESSIONERROR, LayoutUrl.PARTS_URL.CONNECT_SESSIONERROR);

				lock (server.State)
				{
					DrateDor.Controller.ConnectSessionID = server.State.NewSession(account).Token;
					server.State.Maintenance = true;
				}
				api.Init(ApiUrl.API_ID.START_GAME);
				popupOnce(ApiConnect.RESPONSE_CODE_MAINTENANCE, LayoutUrl.PARTS_URL.CONNECT_MAINTENANCE);

				// with alerts off (the error log's way) an error ends at once, still an error
				lock (server.State)
				{
					server.State.Maintenance = false;
				}
				DrateDor.Controller.ConnectSessionID = token;
				api.Init(ApiUrl.API_ID.START_GAME);
				api.SetAlertDisplay(false);
				api.Start();
				Answered(api);
				api.Process();
				Assert.Equal((ApiConnect.STATE_ERROR, true, 410), (api.State, api.IsDone, api.ResponseCode));
				Assert.False(lm.IsAlertVisibility());

				// 410, signed in on another device: the page the server names opens, the exchange never ends
				api.SetAlertDisplay(true);
				api.Init(ApiUrl.API_ID.START_GAME);
				api.Start();
				Answered(api);
				api.Process();
				api.Process();
				Assert.Equal((ApiConnect.STATE_ERROR, false, ApiConnect.RESPONSE_CODE_SERVICEEND), (api.State, api.IsDone, api.ResponseCode));
				Assert.EndsWith("error/other-device", View(LayoutManager.PART_MAIN).Url);
				Assert.False(lm.IsAlertVisibility());
			}
			finally
			{
				End();
			}
		}

		// A pet event commit the server refuses (more elementals than the player has: code 1000) ends as an error.
		[Fact]
		public void APetCommitTheServerRefusesEndsAsAnError()
		{
			Boot();
			try
			{
				lock (server.State)
				{
					GameServer.Account account = server.State.AddAccount("eaTortezaTest", "pw");
					DrateDor.Controller.LoginID = account.ConnectId.ToString();
					DrateDor.Controller.ConnectSessionID = server.State.NewSession(account).Token;
				}
				EventPetRequest request = new EventPetRequest();
				request.ExecuteCommit("1", "show", 100000);
				Pump(() => { request.Process(); return request.IsDone || request.IsError; });
				Assert.Equal((false, true), (request.IsDone, request.IsError));
				Assert.Equal(1, Requests("event_pet_api/commit"));
			}
			finally
			{
				End();
			}
		}

		// Connect answers succeed on result true or 1, else on errCode 0, or when they carry neither key.
		[Fact]
		public void ConnectResultRuleAndRetriesAfterANetworkError()
		{
			Boot();
			try
			{
				Queue<JsonObject> answers = new Queue<JsonObject>();
				server.Connect("GetProfile", request => answers.Dequeue());
				var cases = new[]
				{
					(body: "{\"result\":true}", success: true),
					(body: "{\"result\":1}", success: true),
					(body: "{\"errCode\":0}", success: true),
					(body: "{\"100001\":{\"connectId\":\"100001\"}}", success: true),
					(body: "{\"result\":false,\"errCode\":0}", success: false),
					(body: "{\"result\":0}", success: false),
					(body: "{\"errCode\":3}", success: false),
				};
				ApiConnect connect = new ApiConnect();
				connect.SetAlertDisplay(false);
				foreach (var c in cases)
				{
					answers.Enqueue(JsonNode.Parse(c.body).AsObject());
					connect.Init(ApiUrl.API_ID.CONNECT_GET_PROFILE);
					connect.SetConnectApiMode(true);
					connect.Start();
					Answered(connect);
					connect.Process();
					Assert.True(connect.IsDone, c.body);
					Assert.True(c.success == (connect.State == ApiConnect.STATE_SUCCESS), c.body);
				}

				// the network is down: no automatic retry asked for, so the error popup opens; "retry" sends again
				AndroidWebView alert = View(LayoutManager.PART_ALERT);
				int closed = ClosedPort();
				MapTo(closed, closed);
				ApiConnect api = new ApiConnect();
				int retries = 0;
				api.Init(ApiUrl.API_ID.BOOT, false);
				api.AddPostParam("resourceVersion", "1_4");
				api.SetCallbackRetry(a => retries++);
				api.Start();
				Answered(api);
				api.Process();
				Assert.Equal((ApiConnect.STATE_ERROR, false, ApiConnect.RESPONSE_CODE_NETWORKERROR, HttpStatus.ERROR_SERVER), (api.State, api.IsDone, api.ResponseCode, api.ResponseStatus));
				Assert.Equal(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_ERROR), alert.Url);
				Assert.Equal(0, Requests("native-app/boot"));

				MapTo(addresses.HttpPort, addresses.HttpsPort);
				lm.WebViewInput = "retry";
				api.Process();
				Assert.Null(lm.WebViewInput);
				Answered(api);
				api.Process();
				Assert.Equal((ApiConnect.STATE_SUCCESS, true, 1, 1), (api.State, api.IsDone, retries, Requests("native-app/boot")));

				// "end" gives the exchange up: done, and still an error
				MapTo(closed, closed);
				api.Init(ApiUrl.API_ID.BOOT, false);
				api.Start();
				Answered(api);
				api.Process();
				lm.WebViewInput = "end";
				api.Process();
				Assert.Equal((ApiConnect.STATE_ERROR, true), (api.State, api.IsDone));
				lm.CloseAlert("test");

				// with automatic retry the failure is not reported: the request goes again after the wait and gets through
				api.Init(ApiUrl.API_ID.BOOT);
				api.AddPostParam("resourceVersion", "1_4");
				api.Start();
				Pump(() => false, 1);
				Assert.Equal(ApiConnect.STATE_CONNECTING, api.State);
				MapTo(addresses.HttpPort, addresses.HttpsPort);
				Answered(api);
				api.Process();
				Assert.Equal((ApiConnect.STATE_SUCCESS, true, 2), (api.State, api.IsDone, Requests("native-app/boot")));
				Assert.False(lm.IsAlertVisibility());
			}
			finally
			{
				End();
			}
		}
	}
}
