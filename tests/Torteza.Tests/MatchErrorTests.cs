/*
 * Runs EaMatchBattleRequest against a local GameServer, reached through a mapped debug domain with
 * a session token set on DrateDor.Controller. Each request is started, then Settle pumps
 * Http.Process until IsDone, and the error code and message are checked. The message text comes
 * from a json file written under the cache path first, and the finally block puts back the
 * session, drops pending requests and stops the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GameServer;
using Torteza.Net;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// The daily match's replies as EaMatchBattleRequest settles them: the server's codes below 3000 become the client's
	// 3001 (boss already beaten: 2000, 2001) or 3002 (the battle ends: any other), each with its message.
	public class MatchErrorTests
	{
		/// <summary>
		/// HostTable maps this name's port 443 to the local server's HTTPS port, so the client's
		/// calls to the name land there.
		/// </summary>
		const string Domain = "dev1.app-server.example";

		[Fact]
		public void ServerCodesBecomeBossDeadOrForcedEndWithTheirMessages()
		{
			EngineLoop.Reset();
			EngineLoop.DataFolder = Path.Combine(Path.GetTempPath(), "match-error-tests-" + Guid.NewGuid().ToString("N"));
			// The titles and messages asserted below are the ones written to this file under the
			// cache path.
			string messages = Torteza.Resource.ResourceManager.GetCachePath() + "json/daily-match-error-message.json";
			Directory.CreateDirectory(Path.GetDirectoryName(messages));
			System.IO.File.WriteAllText(messages, "{\"errorCommon\":{\"title\":\"Error\",\"message\":\"The match could not go on.\"},"
				+ "\"error3001\":{\"title\":\"Boss down\",\"message\":\"The boss was already beaten.\"},"
				+ "\"error3002\":{\"title\":\"Match over\",\"message\":\"The match has ended.\"}}");
			Http.CancelAllRequest();
			string session = DrateDor.Controller.ConnectSessionID;
			Server server = new Server();
			try
			{
				ServerAddresses addresses = server.Start();
				HostTable.Map(Domain, 443, addresses.HttpsPort);
				AppConfig.SetDebugDomain(Domain);
				GameServer.Account account = server.State.AddAccount("match-error", "pw");
				DrateDor.Controller.ConnectSessionID = server.State.NewSession(account).Token;
				// The match data is a shared instance; clearing it keeps an earlier test's state
				// out of these replies.
				EaMatchBattleData.GetInstance().GetCommonData().Clear();
				EaMatchBattleData.GetInstance().LastHistoryId = -1;
				EaMatchBattleRequest request = new EaMatchBattleRequest();
				request.Initialize();

				// no match going on (2100)
				request.RequestHistory();
				Settle(request);
				Assert.Equal(EaMatchBattleRequest.ERROR_CODE_FORCED_TERMINATION, request.GetErrorCode());
				Assert.Equal("Match over", request.GetCurrentErrorInfo().title);

				// MATCH_PREPARE sets up the match on the server, so its first team's boss serial
				// can be read next for a valid attack.
				ApiConnect prepare = new ApiConnect();
				prepare.Init(Web.ApiUrl.API_ID.MATCH_PREPARE, true, true, false);
				prepare.Start();
				Wait(() => prepare.IsDone);
				string boss = account.Player.Match.Teams[0].Boss.SerialId.ToString();

				request.RequestAttack(boss, 2);
				Settle(request);
				Assert.False(request.HasErrorCode());
				Assert.IsType<EaMatchBattleHistoryData.BestAttackAction>(request.GetPlayerAttackAction());

				// a boss that is not the standing one (2000): beaten already
				request.RequestAttack("999", 1);
				Settle(request);
				Assert.Equal(EaMatchBattleRequest.ERROR_CODE_BOSS_DIE, request.GetErrorCode());
				Assert.Equal("Boss down", request.GetCurrentErrorInfo().title);

				// too few TP (2002)
				account.Player.Match.Tp = 0;
				request.RequestAttack(boss, 1);
				Settle(request);
				Assert.Equal(EaMatchBattleRequest.ERROR_CODE_FORCED_TERMINATION, request.GetErrorCode());
				Assert.Equal("The match has ended.", request.GetCurrentErrorInfo().message);

				// the next request starts clear
				request.RequestCurrent();
				// The error left by the last attack does not carry over to this request.
				Settle(request);
				Assert.False(request.HasErrorCode());
				Assert.NotNull(request.GetMyTeamBossData());
			}
			finally
			{
				DrateDor.Controller.ConnectSessionID = session;
				Http.CancelAllRequest();
				server.Stop();
			}
		}

		static void Settle(EaMatchBattleRequest request)
		{
			Wait(request.IsDone);
		}

		static void Wait(Func<bool> done)
		{
			// Http.Process is called on each pass so that replies are handled on this thread while
			// waiting, and the loop fails with no reply after 20 seconds.
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "no reply");
				Http.Process();
				Thread.Sleep(5);
			}
		}
	}
}
