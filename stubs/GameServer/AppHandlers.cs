// Stands in for the game's server: the app paths (boot check, resource lists, start and first login, logs, notification schedule, campaign points, image post).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class AppHandlers
	{
		readonly GameState state;

		public AppHandlers(GameState state)
		{
			this.state = state;
		}

		public void Register(Server server)
		{
			server.Api("native-app/boot", Boot, true);
			server.Api("native-app/resource-list", request => state.Cdn.ResourceList(request), true);
			server.Api("native-app/performance-log", request => Log(state.PerformanceLogs, request), true);
			server.Api("native-app/error-log", request => Log(state.ErrorLogs, request), true);
			server.Api("native-app/start-game", StartGame);
			server.Api("native-app/first-login", FirstLogin);
			server.Api("native-app/local-notification-schedule", NotificationSchedule);
			server.Api("campaign_app-boot-api/point", BootPoint);
			server.Api("web-service_twitter-api/post", ImagePost);
		}

		JsonObject Boot(ApiRequest request)
		{
			if (request.Get("resourceVersion") != "1_4")
			{
				return Json.Error(426);
			}
			// The client says only that it has no list stored; the server remembers what each device was last told.
			string uuId = request.Get("uuId") ?? string.Empty;
			string current = state.Cdn.ListModified(1) + "|" + state.Cdn.ListModified(2);
			string known;
			state.DeviceListModified.TryGetValue(uuId, out known);
			bool nothingStored = request.Get("webResourceListModified") == string.Empty || request.Get("unityResourceListModified") == string.Empty;
			int resourceStatus = nothingStored || known != current ? 1 : 0;
			state.DeviceListModified[uuId] = current;
			bool clear = state.ClearCacheDisk;
			state.ClearCacheDisk = false;
			return new JsonObject
			{
				["resourceStatus"] = resourceStatus,
				["isReleaseVersion"] = 1,
				["bootInfoPageUrl"] = state.BootInfoPageUrl,
				["timeOverSeconds"] = 5,
				["isClearCacheDisk"] = clear ? 1 : 0,
				["isUsedAvatar"] = state.IsUsedAvatar ? 1 : 0,
				["isUsedNativeHome"] = state.IsUsedNativeHome ? 1 : 0
			};
		}

		JsonObject Log(List<string> log, ApiRequest request)
		{
			string message = request.Get("message");
			if (string.IsNullOrEmpty(message))
			{
				return Json.Error(400);
			}
			log.Add(message);
			return new JsonObject();
		}

		// The player record, with the avatar once one is made.
		JsonObject StartGame(ApiRequest request)
		{
			return Json.PlayerRecord(request.Player, state);
		}

		// Without avatars the tutorial ends here.
		JsonObject FirstLogin(ApiRequest request)
		{
			Player player = request.Player;
			player.FirstLoginDone = true;
			if (!state.IsUsedAvatar)
			{
				player.TutorialFinished = true;
			}
			return new JsonObject { ["isFirstLogin"] = player.AvatarMade ? 0 : 1 };
		}

		// Reminders the player's state calls for: stamina and battle points full again, raid bosses still alive.
		JsonObject NotificationSchedule(ApiRequest request)
		{
			Player player = request.Player;
			DateTime now = DateTime.Now;
			List<JsonNode> entries = new List<JsonNode>();
			if (player.Stamina < player.StaminaMax)
			{
				entries.Add(Entry("stamina", now.AddMinutes(3 * (player.StaminaMax - player.Stamina)), "Your stamina is full."));
			}
			if (player.Bp < player.BpMax)
			{
				entries.Add(Entry("bp", now.AddMinutes(20 * (player.BpMax - player.Bp)), "Your battle points are full."));
			}
			foreach (Boss boss in player.Bosses.Where(b => b.Hp > 0))
			{
				entries.Add(Entry("boss" + boss.SerialId, now.AddHours(2), boss.Name + " is still waiting."));
			}
			return new JsonObject { ["entries"] = Json.Array(entries) };
		}

		static JsonObject Entry(string id, DateTime date, string message)
		{
			return new JsonObject { ["id"] = id, ["date"] = Json.Date(date), ["message"] = message };
		}

		// Points for starting a partner app: once per app name.
		JsonObject BootPoint(ApiRequest request)
		{
			Player player = request.Player;
			string app = request.Get("app_name");
			if (string.IsNullOrEmpty(app))
			{
				return Json.Error(1000);
			}
			bool first = player.Stat("campaign:" + app) == 0;
			if (first)
			{
				player.Count("campaign:" + app);
				player.Coin += 10;
			}
			return new JsonObject { ["isSuccess"] = first ? 1 : 0 };
		}

		// Nothing leaves this machine: the post and its image size are only recorded; the tokens must be the account's.
		JsonObject ImagePost(ApiRequest request)
		{
			Account account = request.Account;
			byte[] image;
			request.Files.TryGetValue("image", out image);
			string token = Json.Unescape(request.Get("accessToken") ?? string.Empty);
			string secret = Json.Unescape(request.Get("accessTokenSecret") ?? string.Empty);
			if (account.TwitterToken == null || token != account.TwitterToken || secret != account.TwitterSecret || image == null || image.Length == 0)
			{
				return Json.Error(400);
			}
			state.SnsPosts.Add(account.ConnectId + ":" + Json.Unescape(request.Get("message") ?? string.Empty) + " [image " + image.Length + " bytes]");
			return new JsonObject();
		}
	}
}
