// Stands in for the Connect sign-in and API service: accounts, sessions, profile, migration keys, push registration, the SNS post.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class ConnectHandlers
	{
		readonly GameState state;

		public ConnectHandlers(GameState state)
		{
			this.state = state;
		}

		public void Register(Server server)
		{
			server.Connect("EncodeAuth", Login);
			server.Connect("ManualRegisterFromApplication", NewLogin);
			server.Connect("PushRegister", PushRegister);
			server.Connect("Push", PushTouch);
			server.Connect("GetProfile", GetProfile);
			server.Connect("CreateMigrationKey", CreateMigrationKey);
			server.Connect("GetMigrationData", GetMigrationData);
			server.Connect("ExistsAccessToken", ExistsAccessToken);
			server.Connect("PostFeedApp", PostFeed);
		}

		static JsonObject Fail(int code)
		{
			return new JsonObject { ["result"] = false, ["errCode"] = code };
		}

		JsonObject SignedIn(Account account)
		{
			Session session = state.NewSession(account);
			return new JsonObject
			{
				["result"] = true,
				["sessionId"] = session.Token,
				["connectId"] = account.ConnectId.ToString(),
				["encId"] = account.AccountId,
				["encPw"] = account.Password
			};
		}

		// Sign-in with the stored (or migrated) credentials.
		JsonObject Login(ApiRequest request)
		{
			Account account = state.FindAccount(request.Get("account_id"));
			if (account == null || account.Password != request.Get("account_pw"))
			{
				return Fail(1);
			}
			return SignedIn(account);
		}

		// A new account from the generated id and password; an id already taken is refused, so the client's retry makes another.
		JsonObject NewLogin(ApiRequest request)
		{
			string id = request.Get("account_id");
			string password = request.Get("account_pw");
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
			{
				return Fail(2);
			}
			if (state.FindAccount(id) != null)
			{
				return Fail(3);
			}
			return SignedIn(state.AddAccount(id, password));
		}

		Account SessionAccount(ApiRequest request, string key)
		{
			Session session = state.FindSession(request.Get(key));
			return session != null && !session.Revoked ? session.Account : null;
		}

		JsonObject PushRegister(ApiRequest request)
		{
			Account account = SessionAccount(request, "connect_session_id");
			string device = request.Get("device_id");
			if (account == null || string.IsNullOrEmpty(device))
			{
				return Fail(401);
			}
			state.PushDevices.Add(account.ConnectId + ":" + device + ":" + request.Get("lang"));
			return new JsonObject { ["result"] = true };
		}

		JsonObject PushTouch(ApiRequest request)
		{
			state.PushTouches.Add((request.Query("push_id") ?? string.Empty) + ":" + request.Get("term_id"));
			return new JsonObject { ["result"] = true };
		}

		// Keyed by the connect id, as the client reads it.
		JsonObject GetProfile(ApiRequest request)
		{
			Account account = SessionAccount(request, "connect_session_id");
			if (account == null || account.ConnectId.ToString() != request.Get("connectId"))
			{
				return Fail(401);
			}
			return new JsonObject
			{
				[account.ConnectId.ToString()] = new JsonObject { ["mailAddress"] = account.MailAddress, ["connectId"] = account.ConnectId.ToString() }
			};
		}

		JsonObject CreateMigrationKey(ApiRequest request)
		{
			Account account = SessionAccount(request, "connectSessionId");
			if (account == null)
			{
				return Fail(401);
			}
			foreach (string old in state.MigrationKeys.Where(p => p.Value == account).Select(p => p.Key).ToList())
			{
				state.MigrationKeys.Remove(old);
			}
			string key = "K" + account.ConnectId + state.Random.Next(100000, 999999);
			state.MigrationKeys[key] = account;
			return new JsonObject { ["result"] = true, ["migrationKey"] = key };
		}

		// A key is good once: it hands the account's credentials to the new device.
		JsonObject GetMigrationData(ApiRequest request)
		{
			Account account;
			string key = request.Get("migrationKey") ?? string.Empty;
			if (!state.MigrationKeys.TryGetValue(key, out account))
			{
				return Fail(4);
			}
			state.MigrationKeys.Remove(key);
			return new JsonObject { ["result"] = true, ["encId"] = account.AccountId, ["encPw"] = account.Password };
		}

		Account ByConnectId(ApiRequest request)
		{
			return state.Accounts.FirstOrDefault(a => a.ConnectId.ToString() == request.Get("connect_id"));
		}

		// The account's SNS tokens, made the first time they are asked for.
		JsonObject ExistsAccessToken(ApiRequest request)
		{
			Account account = ByConnectId(request);
			if (account == null)
			{
				return Fail(1002);
			}
			if (account.TwitterToken == null)
			{
				account.TwitterToken = "tok" + account.ConnectId + state.Random.Next(1000, 9999);
				account.TwitterSecret = "sec" + account.ConnectId + state.Random.Next(1000, 9999);
			}
			return new JsonObject { ["result"] = true, ["access_token"] = account.TwitterToken, ["access_token_secret"] = account.TwitterSecret };
		}

		// Nothing leaves this machine: the post is only recorded.
		JsonObject PostFeed(ApiRequest request)
		{
			Account account = ByConnectId(request);
			string message = request.Get("message");
			if (account == null || string.IsNullOrEmpty(message))
			{
				return Fail(1001);
			}
			state.SnsPosts.Add(account.ConnectId + ":" + message);
			return new JsonObject { ["result"] = true };
		}
	}
}
