using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Xunit;

namespace Torteza.Tests
{
	// The quests start from the home's quest link through the area select; the battle jobs from the raid top or the
	// tyrant top, which the home's link reaches at once.
	[Collection("game")]
	public class QuestJobTests
	{
		readonly GameRun run;

		public QuestJobTests(GameRun run)
		{
			this.run = run;
		}

		Player Player
		{
			get { return run.Server.State.Accounts[0].Player; }
		}

		// From the home: the first link, then at scene `at` the second; frames run on after it, up to a battle scene.
		// The requests the server got are returned as they were at the first exception after the second link.
		string[] Walk(string link, string at, string link2, int frames, out string log)
		{
			lock (run.Server.State) run.Server.State.Requests.Clear();
			string[] seen = null;
			bool reached = false;
			log = GameRun.Run(run.Addresses, run.Device, "--frames " + frames, line =>
			{
				if (reached && link2 != null && seen == null && line.StartsWith("[Exception]")) lock (run.Server.State) seen = run.Server.State.Requests.ToArray();
				reached |= line == at;
				if (line == "scene: SceneBossBattle" || line == "scene: SceneTyrantBattle") return "appcommand://state=application_quit";
				return line == "scene: SceneWebHome" ? link : line == at ? link2 : null;
			});
			lock (run.Server.State) return seen ?? run.Server.State.Requests.ToArray();
		}

		[Fact]
		public void AreaSelectAsksTheInterceptThenTheAreasAndLoadsTheMapsTheyName()
		{
			string log;
			string[] requests = Walk("appcommand://page=quest", "scene: SceneAreaSelect", null, 1500, out log);
			Assert.DoesNotContain("[Exception]", After(log, "scene: SceneAreaSelect"));
			InOrder(requests, "POST quest-area-interceptor-api", "POST quest-area-api", "GET appli/1_4/Unity/4_6_9f1/android/textures/areaselect/01/01_map_world.unity3d", "GET appli/1_4/Unity/4_6_9f1/android/textures/areaselect/01/01_stage_1.unity3d");
		}

		// Sends the page's commands in turn every 300 ms until done holds on the server (20 s at most): a command is
		// only taken once the quest waits for it.
		void SendUntil(Action<string> send, Func<bool> done, params string[] commands)
		{
			SendLinksUntil(send, done, commands.Select(command => "appcommand://state=" + command).ToArray());
		}

		void SendLinksUntil(Action<string> send, Func<bool> done, params string[] links)
		{
			var wait = System.Diagnostics.Stopwatch.StartNew();
			for (int i = 0; wait.ElapsedMilliseconds < 20000; i++)
			{
				lock (run.Server.State) if (done()) return;
				send(links[i % links.Length]);
				System.Threading.Thread.Sleep(300);
			}
		}

		// From the home as a player goes: the home's quest link once its page is loaded (the player's model made), then on
		// the area select the quest link its area page sends, again until the quest takes it (the map is first loaded and
		// shown, its page locked); then the driver.
		string FromAreaSelect(string questLink, Func<string, string> onLine, Action<Action<string>> then)
		{
			bool areaSelect = false, quest = false;
			return GameRun.Run(run.Addresses, run.Device, "--frames 100000", line =>
			{
				string link = onLine(line);
				quest |= line == "scene: SceneInitQuest";
				areaSelect |= line == "scene: SceneAreaSelect";
				return link;
			}, send =>
			{
				System.Threading.SpinWait.SpinUntil(() => { lock (run.Server.State) return run.Server.State.Requests.Contains("GET mypage/main"); }, 60000);
				send("appcommand://page=quest");
				System.Threading.SpinWait.SpinUntil(() => areaSelect, 60000);
				SendLinksUntil(send, () => quest, questLink);
				then(send);
			});
		}

		// From the home through the area select, four steps from the start: a monster, a treasure kept for later, a battle
		// point, and the quest's end with the raid boss it calls; the player then returns home.
		[Fact]
		public void ANormalQuestIsWalkedStepByStepToItsClearAndBackHome()
		{
			int treasures, bosses;
			lock (run.Server.State)
			{
				Player.QuestProgress[1] = 0;
				Player.ClearedQuests.Remove(1);
				Player.Stamina = Player.StaminaMax;
				Player.Bp = 0;
				treasures = Player.PendingTreasures;
				bosses = Player.Bosses.Count;
				run.Server.State.Requests.Clear();
			}
			bool walking = false, home = false;
			string log = FromAreaSelect("appcommand://page=questaction&questid=1&questtype=&questlevel=1&mapmodelid=9001", line =>
			{
				if (line == "scene: SceneWebHome" && walking) home = true;
				walking |= line == "scene: SceneNormalQuest";
				return home ? "appcommand://state=application_quit" : null;
			}, send =>
			{
				SendUntil(send, () => Player.QuestProgress[1] == 50, "questexecute");
				SendUntil(send, () => run.Server.State.Requests.Contains("POST quest-progress-api/treasure-inform"), "questtreasureinform");
				SendUntil(send, () => Player.QuestProgress[1] == 75, "questnext", "questexecute");
				SendUntil(send, () => Player.ClearedQuests.Contains(1), "questnext", "questexecute");
				SendUntil(send, () => home, "questnext", "questreturn");
			});
			After(After(log, "scene: SceneNormalQuest"), "scene: SceneWebHome");
			Assert.DoesNotContain("[Exception]", log);
			lock (run.Server.State)
			{
				Assert.Equal(0, Player.QuestProgress[1]);
				Assert.Equal(treasures + 1, Player.PendingTreasures);
				Assert.Equal(1, Player.Bp);
				Assert.Equal(bosses + 1, Player.Bosses.Count);
			}
		}

		// From the home: the top's link, then at the top the battle's link; in the battle the player spends a point
		// (raidapset) until the fight is sent, then leaves (raidreturn) until the scene `back` is reached, and quits.
		void PlayBattle(string topLink, string top, string battleLink, string battleScene, string fight, string back)
		{
			lock (run.Server.State)
			{
				Player.Bp = Player.BpMax;
				run.Server.State.Requests.Clear();
			}
			bool battle = false, left = false;
			string log = GameRun.Run(run.Addresses, run.Device, "--frames 100000", line =>
			{
				battle |= line == "scene: " + battleScene;
				left |= battle && line == "scene: " + back;
				if (line == "scene: SceneWebHome") return topLink;
				return line == "scene: " + top && !battle ? battleLink : null;
			}, send =>
			{
				SendUntil(send, () => battle && run.Server.State.Requests.Contains(fight), "raidapset&point=1");
				SendUntil(send, () => left, "raidreturn");
				send("appcommand://state=application_quit");
			});
			Assert.DoesNotContain("[Exception]", log);
			After(After(log, "scene: " + battleScene), "scene: " + back);
		}

		// The second quest's last step calls its area boss: the player and the partners of the fight reply play it out;
		// the boss falls, its ability is won, and the quest goes on to its end and home.
		[Fact]
		public void AQuestsAreaBossIsFoughtToItsEnd()
		{
			int wins, abilities;
			lock (run.Server.State)
			{
				Player.ClearedQuests.Add(1);
				Player.QuestProgress[2] = 75;
				Player.Stamina = Player.StaminaMax;
				wins = Player.Stat("area_boss_win");
				abilities = Player.Items.Count(i => i.Def.ItemId == 2002);
				run.Server.State.Requests.Clear();
			}
			bool fighting = false, home = false;
			string log = FromAreaSelect("appcommand://page=questaction&questid=2&questtype=&questlevel=1&mapmodelid=9001", line =>
			{
				if (line.StartsWith("[Exception]")) return "appcommand://state=application_quit";
				if (line == "scene: SceneWebHome" && fighting) home = true;
				fighting |= line == "scene: SceneNormalQuest";
				return home ? "appcommand://state=application_quit" : null;
			}, send =>
			{
				SendUntil(send, () => run.Server.State.Requests.Contains("POST quest-boss-api/fight"), "questnext", "quest-boss-start");
				SendUntil(send, () => run.Server.State.Requests.Contains("GET quest-boss/result-win3d"), "quest-boss-message-end");
				SendUntil(send, () => run.Server.State.Requests.LastIndexOf("GET quest-progress/head") > run.Server.State.Requests.IndexOf("GET quest-boss/result-win3d"), "quest-boss-win");
				SendUntil(send, () => home, "questnext", "questreturn");
			});
			Assert.DoesNotContain("[Exception]", log);
			After(After(log, "scene: SceneNormalQuest"), "scene: SceneWebHome");
			lock (run.Server.State)
			{
				InOrder(run.Server.State.Requests.ToArray(), "POST quest-boss-api/fight", "GET quest-boss/message-start", "GET quest-boss/message-win", "GET quest-boss/result-win3d", "GET quest-progress/head");
				Assert.Contains(2, Player.ClearedQuests);
				Assert.Equal(wins + 1, Player.Stat("area_boss_win"));
				Assert.Equal(abilities + 1, Player.Items.Count(i => i.Def.ItemId == 2002));
			}
		}

		// With no party the fight reply names no partners: the player fights alone, through to the result message.
		[Fact]
		public void AnAreaBossWithoutPartnersIsFoughtByThePlayerAlone()
		{
			List<Member> party;
			lock (run.Server.State)
			{
				Player.ClearedQuests.Add(1);
				Player.QuestProgress[2] = 75;
				Player.Stamina = Player.StaminaMax;
				party = new List<Member>(run.Server.State.PartyMembers);
				run.Server.State.PartyMembers.Clear();
				run.Server.State.Requests.Clear();
			}
			Func<bool> message = () => run.Server.State.Requests.Contains("GET quest-boss/message-win") || run.Server.State.Requests.Contains("GET quest-boss/message-lose");
			string log = FromAreaSelect("appcommand://page=questaction&questid=2&questtype=&questlevel=1&mapmodelid=9001", line => null, send =>
			{
				SendUntil(send, () => run.Server.State.Requests.Contains("POST quest-boss-api/fight"), "questnext", "quest-boss-start");
				System.Threading.SpinWait.SpinUntil(() => { lock (run.Server.State) return message(); }, 20000);
				send("appcommand://state=application_quit");
			});
			lock (run.Server.State)
			{
				run.Server.State.PartyMembers.AddRange(party);
				Player.Hp = Player.HpMax;
				Assert.DoesNotContain("[Exception]", log);
				Assert.True(message());
			}
		}

		// The background is the bgList entry keyed by "b" and the map for a battle ("q" and the map for a quest).
		[Fact]
		public void RaidLinkFromTheRaidTopPreparesTheBossBattleOnTheMapsLoadingBackground()
		{
			string log;
			int serial;
			lock (run.Server.State) serial = Player.Bosses.First(b => b.Hp > 0).SerialId;
			string[] requests = Walk("appcommand://page=raid-top&serialId=1", "scene: SceneRaidBossTop", "appcommand://page=raid&serialId=" + serial + "&mapmodelid=9008", 3000, out log);
			Assert.DoesNotContain("Exception", After(log, "scene: SceneRaidBossTop").Split("scene: SceneBossBattle")[0]);
			After(log, "scene: SceneInitBossBattle\nscene: SceneBossBattle");
			Assert.Contains("POST team-api/start", requests);
			InOrder(requests, "POST raid-battle-api/init", "GET appli/1_4/Unity/4_6_9f1/android/textures/loading/58.unity3d");
			InOrder(requests, "POST raid-battle-api/init", "POST raid-battle-api/prepare");
		}

		// The raid top, then the raid link its page sends: the fight plays to its result page, and the player returns to
		// the list of bosses met.
		[Fact]
		public void ARaidBattleIsPlayedToItsResultAndBackToTheBossList()
		{
			Boss boss;
			long hp;
			lock (run.Server.State)
			{
				boss = Player.Bosses.First(b => b.Hp > 0);
				hp = boss.Hp;
			}
			PlayBattle("appcommand://page=raid-top&serialId=" + boss.SerialId, "SceneRaidBossTop", "appcommand://page=raid&serialId=" + boss.SerialId, "SceneBossBattle", "POST raid-battle-api/fight/1", "SceneGuild");
			lock (run.Server.State)
			{
				InOrder(run.Server.State.Requests.ToArray(), "POST team-api/start", "POST raid-battle-api/init", "POST raid-battle-api/prepare", "POST raid-battle-api/fight/1", "GET raid/lose");
				Assert.Equal(Player.BpMax - 1, Player.Bp);
				Assert.True(boss.Hp < hp);
			}
		}

		// The tyrant top, then its battle: the fight against the server's tyrant plays to its result page, and the
		// player returns to the tyrant top.
		[Fact]
		public void TheTyrantBattleIsPlayedToItsResultAndBackToTheTop()
		{
			long hp;
			lock (run.Server.State) hp = run.Server.State.Tyrant.Hp;
			PlayBattle("appcommand://page=tyrant", "SceneTyrantTop", "appcommand://page=tyrant-battle&mapmodelid=9003", "SceneTyrantBattle", "POST tyrant_battle-api/fight/1", "SceneTyrantTop");
			lock (run.Server.State)
			{
				Assert.Contains("POST tyrant_display-api/start", run.Server.State.Requests);
				InOrder(run.Server.State.Requests.ToArray(), "POST tyrant_battle-api/init", "POST tyrant_battle-api/prepare", "POST tyrant_battle-api/fight/1", "GET tyrant_battle-view/lose");
				Assert.Equal(Player.BpMax - 1, Player.Bp);
				Assert.True(run.Server.State.Tyrant.Hp < hp);
			}
		}

		[Fact]
		public void DailyMatchBattleStartsAMatchOnTheServer()
		{
			lock (run.Server.State) Player.Match = null;
			string log;
			string[] requests = Walk("appcommand://page=raid-top&serialId=1", "scene: SceneRaidBossTop", "appcommand://page=daily-match-battle&serialId=1", 600, out log);
			After(log, "scene: SceneInitMatchBattle");
			InOrder(requests, "POST daily-match_battle-api/init", "POST daily-match_battle-api/prepare");
			lock (run.Server.State)
			{
				Assert.NotNull(Player.Match);
				Assert.Equal("Rival Guild", Player.Match.Teams[1].Name);
			}
		}

		static string After(string log, string scene)
		{
			int at = log.IndexOf(scene + "\n");
			Assert.True(at >= 0, log.Length > 4000 ? log.Substring(0, 4000) : log);
			return log.Substring(at);
		}

		static void InOrder(string[] requests, params string[] expected)
		{
			int from = 0;
			foreach (string request in expected)
			{
				int at = Array.IndexOf(requests, request, from);
				Assert.True(at >= 0, request + " not after " + from + " in:\n" + string.Join("\n", requests));
				from = at + 1;
			}
		}
	}
}
