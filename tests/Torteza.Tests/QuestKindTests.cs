/*
 * Checks, for each quest kind, that SceneInitQuest builds the matching quest scene and that the
 * scene sends its first scenario request to the expected path on an in-process game server. The
 * test resets the engine loop and the HTTP queue, routes the debug domain to the server's HTTPS
 * port and opens a session for a fresh account. It then walks a case table, setting
 * LayoutManager's quest fields before each init. Answered pumps Http.Process until loadScenario
 * stops returning 0, then returns the one request the server logged meanwhile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using Gui;
using Torteza.ea;
using Torteza.Net;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// SceneInitQuest picks the quest scene by questType; the scene's loader sends each command to its own API, whose
	// first step spends stamina for exp and gold.
	public class QuestKindTests
	{
		const string Domain = "dev1.app-server.example";

		[Fact]
		public void QuestTypePicksTheSceneAndItsLoaderTheApiOfEachCommand()
		{
			EngineLoop.Reset();
			// A new Guid per run gives each run an empty data folder of its own.
			EngineLoop.DataFolder = Path.Combine(Path.GetTempPath(), "quest-kind-tests-" + Guid.NewGuid().ToString("N"));
			Http.CancelAllRequest();
			GameVariables.ClearParams();
			LayoutManager lm = LayoutManager.GetInstance();
			bool wasTutorial = lm.IsTutorial();
			string session = DrateDor.Controller.ConnectSessionID;
			Server server = new Server();
			try
			{
				ServerAddresses addresses = server.Start();
				// Port 443 of Domain is mapped to the server's HTTPS port, so the client's
				// requests to Domain reach this server.
				HostTable.Map(Domain, 443, addresses.HttpsPort);
				AppConfig.SetDebugDomain(Domain);
				Account account = server.State.AddAccount("quest-kind", "pw");
				Player player = account.Player;
				// The new account's session token goes on the controller, so the quest requests
				// are made as this player.
				DrateDor.Controller.ConnectSessionID = server.State.NewSession(account).Token;

				// questType, in the tutorial, resume: the scene, the scenario request, the status request (null: none)
				var cases = new[] {
					Tuple.Create("", false, false, typeof(SceneNormalQuest), "quest-progress-api/execute", "quest-progress-api/status"),
					Tuple.Create("", true, false, typeof(SceneTutorialQuest), "tutorial_quest-progress-api/execute", (string)null),
					Tuple.Create("daily-match", false, false, typeof(SceneMatchQuest), "daily-match_quest-progress-api/execute", (string)null),
					Tuple.Create("boot-camp", false, false, typeof(SceneBootCampQuest), "boot-camp_quest-progress-api/execute", (string)null),
					Tuple.Create("daily", false, false, typeof(SceneDailyQuest), "daily-quest_quest-progress-api/execute", (string)null),
					Tuple.Create("emergency", false, true, typeof(SceneEmergencyQuest), "emergency-quest_quest-progress-api/resume", (string)null),
					Tuple.Create("tower", false, false, typeof(SceneEventQuest), "event_quest-progress-api/execute", "event_quest-progress-api/status"),
				};
				for (int i = 0; i < cases.Length; i++)
				{
					var c = cases[i];
					// SetTutorialFinished takes the opposite of the case's "in the tutorial" flag.
					lm.SetTutorialFinished(!c.Item2);
					lm.questType = c.Item1;
					lm.QuestId = "1";
					lm.TreasureId = string.Empty;
					lm.questLevel = 2;
					lm.TreasureResume = c.Item3;
					long gold;
					int progress;
					lock (server.State)
					{
						player.Stamina = player.StaminaMax;
						player.Exp = 0;
						gold = player.Gold;
						// TryGetValue leaves progress at 0 when quest 1 has no entry yet, so the
						// first case expects 25.
						player.QuestProgress.TryGetValue(1, out progress);
					}
					SceneInitQuest init = new SceneInitQuest();
					init.OnStart();
					init.OnProcess();

					SceneBaseQuest scene = SceneBaseQuest.GetInstance(c.Item4);
					Assert.Equal("1", scene.questId);
					Assert.Equal(c.Item1, scene.questType);
					Assert.False(lm.TreasureResume);
					Assert.Equal("POST " + c.Item5, Answered(scene, server));
					// A resumed quest (the emergency case) is not checked for spending, so the
					// stamina, gold and exp checks run only for new starts.
					if (!c.Item3)
					{
						lock (server.State)
						{
							Assert.Equal(player.StaminaMax - 5, player.Stamina);
							Assert.Equal(gold + 100, player.Gold);
							Assert.Equal(10, player.Exp);
							// Progress moves on by 25 and wraps at 100: 75 becomes (75 + 25) % 100
							// = 0.
							Assert.Equal((progress + 25) % 100, player.QuestProgress[1]);
						}
					}

					scene.requestScenario(false);
					if (c.Item6 == null)
					{
						// For kinds with no status request, loadScenario returns -1 straight away
						// rather than 0 or 1.
						Assert.Equal(-1, scene.loadScenario(false));
					}
					else
					{
						Assert.Equal("POST " + c.Item6, Answered(scene, server));
					}
				}
			}
			finally
			{
				// The LayoutManager and controller are process-wide, so their fields are reset
				// here even when an assertion failed.
				lm.SetTutorialFinished(!wasTutorial);
				lm.questType = string.Empty;
				lm.QuestId = string.Empty;
				lm.questLevel = 1;
				DrateDor.Controller.ConnectSessionID = session;
				Http.CancelAllRequest();
				server.Stop();
			}
		}

		// Runs the scene's request to its reply; the path the server stand-in was asked for.
		static string Answered(SceneBaseQuest scene, Server server)
		{
			// The count is taken before polling, so Skip(count).Single() also asserts that exactly
			// one request arrived.
			int count = server.State.Requests.Count;
			Stopwatch watch = Stopwatch.StartNew();
			int result;
			while ((result = scene.loadScenario(false)) == 0)
			{
				// Polling stops with a failure after 20 s without a reply.
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "no reply");
				Http.Process();
				Thread.Sleep(5);
			}
			// 1 is the finished result; anything else fails here.
			Assert.Equal(1, result);
			lock (server.State)
			{
				return server.State.Requests.Skip(count).Single();
			}
		}
	}
}
