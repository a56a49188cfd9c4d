// Stands in for the game's server: quests and their treasures, the quest boss, raid and tyrant battles, the daily match, the pet event.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class BattleHandlers
	{
		// Quest paths are prefixed by mode; the normal quest's have no prefix.
		static readonly string[] QuestPrefixes = { "", "tutorial_", "event_", "daily-match_", "boot-camp_", "daily-quest_", "emergency-quest_" };
		const int StepProgress = 25;
		// TP of a normal attack (attackNumber 1) and of a best attack (attackNumber 2), as the client's buttons count them.
		const int MatchNormalAttackTp = 2;
		const int MatchBestAttackTp = 5;
		// Bosses listed in the prepare: the team's boss and the ones that follow it (the client loads only these).
		const int MatchBossesListed = 10;
		static readonly int[] PetElementalTable = { 0, 100, 300, 600, 1000, 1500, 2100 };
		const int PartyElemental = 300;
		readonly GameState state;

		public BattleHandlers(GameState state)
		{
			this.state = state;
		}

		public void Register(Server server)
		{
			foreach (string init in new[] { "quest-progress-api/init", "tutorial_quest-progress-api/init", "raid-battle-api/init", "tutorial_raid-battle-api/init", "tyrant_battle-api/init", "daily-match_battle-api/init" })
			{
				server.Api(init, LoadingBackgrounds);
			}
			foreach (string prefix in QuestPrefixes)
			{
				string mode = prefix;
				server.Api(mode + "quest-progress-api/execute", request => Execute(request, mode));
				server.Api(mode + "quest-progress-api/resume", request => Resume(request, mode));
				server.Api(mode + "quest-progress-api/result-commit", ResultCommit);
				server.Api(mode + "quest-progress-api/treasure-try", TreasureTry);
				server.Api(mode + "quest-progress-api/treasure-inform", request => new JsonObject { ["treasureCount"] = request.Player.PendingTreasures, ["keyCount"] = request.Player.Keys });
				server.Api(mode + "quest-progress-api/potion-use", QuestPotion);
			}
			foreach (string prefix in new[] { "", "event_" })
			{
				string mode = prefix;
				server.Api(mode + "quest-progress-api/status", request => new JsonObject { ["questInfo"] = QuestInfo(request.Player, Quest(request), mode), ["status"] = Status(request.Player) });
			}
			foreach (string prefix in new[] { "", "daily-quest_", "emergency-quest_" })
			{
				server.Api(prefix + "present-treasure-api/receive", PresentReceive);
				server.Api(prefix + "present-treasure-api/try", TreasureTry);
			}
			server.Api("quest-boss-api/fight", QuestBossFight);

			server.Api("raid-battle-api/prepare", request => Prepare(request, RaidBoss(request), 9001));
			server.Api("tutorial_raid-battle-api/prepare", request => Prepare(request, RaidBoss(request), 9002));
			server.Api("raid-battle-api/fight", request => Fight(request, RaidBoss(request), false));
			server.Api("tutorial_raid-battle-api/fight", request => Fight(request, RaidBoss(request), false));
			server.Api("raid-battle-api/potion-use", request => Potion(request.Player, request.Arg(0, -1)));
			server.Api("raid-battle-api/equip-best", EquipBest);
			server.Api("raid-battle-api/rematch", Rematch);
			server.Api("tyrant_battle-api/prepare", request => Prepare(request, state.Tyrant, 9003));
			server.Api("tyrant_battle-api/fight", request => Fight(request, state.Tyrant, true));
			server.Api("tyrant_battle-api/equip-best", EquipBest);

			foreach (string prefix in new[] { "daily-match_battle-api/", "daily-match_debug-battle-api/" })
			{
				server.Api(prefix + "prepare", MatchPrepare);
				server.Api(prefix + "history", MatchHistory);
				server.Api(prefix + "current", request => WithMatch(request, match => new JsonObject { ["currentInfo"] = MatchCurrent(request.Player, match) }));
				server.Api(prefix + "attack", MatchAttack);
				server.Api(prefix + "use-skill", MatchSkill);
			}

			server.Api("event_pet_api/status", request => PetStatus(request, false));
			server.Api("event_pet_api/commit", request => PetStatus(request, true));
		}

		// ---- loading screen ----

		// The loading backgrounds of the maps the player can meet, and of the one asked for (m).
		JsonObject LoadingBackgrounds(ApiRequest request)
		{
			SortedSet<int> maps = new SortedSet<int>(state.Catalog.Quests.Select(q => q.MapModelId)) { 9001, 9002, 9003, 9008, 9009 };
			int asked;
			if (int.TryParse(request.Get("m"), out asked) && asked > 0)
			{
				maps.Add(asked);
			}
			List<JsonNode> list = new List<JsonNode>();
			foreach (int map in maps)
			{
				list.Add(new JsonObject { ["bgtype"] = "q", ["mapmodelid"] = map.ToString(), ["loadbgid"] = (map % 100).ToString() });
				list.Add(new JsonObject { ["bgtype"] = "b", ["mapmodelid"] = map.ToString(), ["loadbgid"] = (map % 100 + 50).ToString() });
			}
			return new JsonObject { ["bgList"] = Json.Array(list) };
		}

		// ---- quests ----

		QuestDef Quest(ApiRequest request)
		{
			int questId = request.Int("questId", request.Int("questid", request.Player.CurrentQuestId));
			return state.Catalog.Quest(questId);
		}

		bool IsOpen(Player player, QuestDef quest)
		{
			// An area is open when every quest of the areas before it is cleared.
			return state.Catalog.Quests.Where(q => q.AreaId < quest.AreaId).All(q => player.ClearedQuests.Contains(q.QuestId));
		}

		static JsonObject Status(Player player)
		{
			return new JsonObject { ["stamina"] = player.Stamina, ["staminaMax"] = player.StaminaMax, ["level"] = player.Level, ["exp"] = player.Exp, ["gold"] = player.Gold, ["bp"] = player.Bp };
		}

		JsonObject QuestInfo(Player player, QuestDef quest, string mode)
		{
			int progress;
			player.QuestProgress.TryGetValue(quest != null ? quest.QuestId : 0, out progress);
			JsonObject info = new JsonObject
			{
				["questId"] = quest != null ? quest.QuestId.ToString() : string.Empty,
				["isHintEtherBoss"] = false,
				["isApperanceBoss"] = player.Bosses.Any(b => b.Hp > 0) ? 1 : 0,
				["mapModelId"] = quest != null ? quest.MapModelId : 9001,
				["canUseSkill"] = false,
				["executeSkills"] = new JsonObject(),
				["progress"] = progress,
				// The quest's place in its area (the tower's floor)
				["questNumber"] = quest != null ? state.Catalog.Quests.Where(q => q.AreaId == quest.AreaId).ToList().FindIndex(q => q.QuestId == quest.QuestId) + 1 : 0
			};
			if (mode == "event_")
			{
				info["questPointCount"] = player.EventPoints;
			}
			return info;
		}

		JsonObject Mob(QuestDef quest, int addProgress, int subHp, int exp, int gold, List<int> finishEvents)
		{
			return new JsonObject
			{
				["eventType"] = 1,
				["monsterModelId"] = quest.MonsterModelId,
				["monsterName"] = "Monster " + quest.MonsterModelId,
				["monsterScale"] = 1.0,
				["monsterColor"] = 0,
				["addProgress"] = addProgress,
				["subHp"] = subHp,
				["addExp"] = exp,
				["addGameMoney"] = gold,
				["finishEvents"] = Json.Indexed("index", finishEvents.Select(e => (JsonNode)e))
			};
		}

		// One walk through a quest: stamina is spent, progress, experience and gold are gained; every fourth step clears the quest.
		JsonObject Execute(ApiRequest request, string mode)
		{
			Player player = request.Player;
			QuestDef quest = Quest(request);
			if (quest == null || !IsOpen(player, quest))
			{
				return Json.Error(1001);
			}
			player.CurrentQuestId = quest.QuestId;
			player.Stats.Remove("quest_boss");
			List<JsonNode> results = new List<JsonNode>();
			if (!string.IsNullOrEmpty(request.Get("treasureId")))
			{
				// A treasure kept earlier (present box), opened on the quest's map.
				if (player.PendingTreasures <= 0)
				{
					return Json.Error(1001);
				}
				results.Add(new JsonObject { ["eventType"] = 3, ["treasureType"] = 1, ["cnt"] = player.PendingTreasures, ["keyCnt"] = player.Keys });
			}
			else if (player.Stamina < quest.StaminaCost)
			{
				JsonObject shortage = Mob(quest, 0, 0, 0, 0, new List<int> { 4 });
				int potions;
				player.Potions.TryGetValue(21, out potions);
				shortage["potions"] = new JsonObject { ["1"] = new JsonObject { ["id"] = 21, ["name"] = "Stamina Potion", ["cnt"] = potions, ["availableCnt"] = Math.Min(potions, 1) } };
				results.Add(shortage);
			}
			else
			{
				int progress;
				player.QuestProgress.TryGetValue(quest.QuestId, out progress);
				progress = Math.Min(100, progress + StepProgress);
				player.Stamina -= quest.StaminaCost;
				player.Exp += quest.Exp;
				player.Gold += quest.Gold;
				if (mode == "event_")
				{
					player.EventPoints += 10;
				}
				List<int> finish = new List<int>();
				if (player.Exp >= 100L * player.Level)
				{
					player.Exp -= 100L * player.Level;
					player.Level++;
					player.Stamina = player.StaminaMax;
					finish.Add(1);
				}
				int step = progress / StepProgress;
				if (progress >= 100)
				{
					progress = 0;
					bool areaWasCleared = state.Catalog.Quests.Where(q => q.AreaId == quest.AreaId).All(q => player.ClearedQuests.Contains(q.QuestId));
					player.ClearedQuests.Add(quest.QuestId);
					player.Count("quest_clear");
					Boss boss = state.NewBoss(1 + player.Stat("quest_clear") % 3, "Golem " + player.Stat("quest_clear"), 1052, 1 + quest.AreaId % 4, 5 + 5 * quest.AreaId, 3000L * quest.AreaId, player.Stat("quest_clear") % 3 == 0);
					player.Bosses.Add(boss);
					player.BossAppeared = true;
					player.Stats["quest_boss"] = boss.SerialId;
					results.Add(new JsonObject { ["eventType"] = 4, ["bossType"] = 0, ["gateModelId"] = 6001, ["gateModelColor"] = boss.Rare ? 1 : 0, ["enableNextQuest"] = true });
					finish.Add(2);
					if (!areaWasCleared && state.Catalog.Quests.Where(q => q.AreaId == quest.AreaId).All(q => player.ClearedQuests.Contains(q.QuestId)))
					{
						player.NewlyClearedAreas.Add(quest.AreaId);
						finish.Add(3);
					}
					if (quest.AreaBossModelId > 0)
					{
						player.Stats["area_boss"] = quest.QuestId;
						finish.Add(5);
					}
					QuestDef next = state.Catalog.Quest(quest.QuestId + 1);
					if (next != null)
					{
						player.CurrentQuestId = next.QuestId;
					}
				}
				player.QuestProgress[quest.QuestId] = progress;
				JsonObject result = Mob(quest, StepProgress, quest.StaminaCost, quest.Exp, quest.Gold, finish);
				if (step == 2)
				{
					player.PendingTreasures++;
					results.Add(new JsonObject { ["eventType"] = 3, ["treasureType"] = 1, ["cnt"] = player.PendingTreasures, ["keyCnt"] = player.Keys });
				}
				else if (step == 3)
				{
					player.Bp = Math.Min(player.BpMax, player.Bp + 1);
					results.Add(new JsonObject { ["eventType"] = 5, ["bossItemType"] = 1, ["bossItemName"] = "Battle Point", ["addAp"] = 1 });
				}
				if (finish.Contains(5))
				{
					result["areaBossInfo"] = new JsonObject { ["monsterModelId"] = quest.AreaBossModelId, ["monsterScale"] = 1.5, ["monsterColor"] = 0 };
				}
				if (mode == "event_")
				{
					result["addPoint"] = 10;
					result["pointType"] = 1;
				}
				results.Add(result);
			}
			JsonObject questResults = Json.Indexed("index", results);
			player.LastQuestResults[quest.QuestId] = questResults.ToJsonString();
			return new JsonObject { ["questInfo"] = QuestInfo(player, quest, mode), ["questResults"] = questResults, ["status"] = Status(player) };
		}

		// The last walk again (or a standing step when there was none).
		JsonObject Resume(ApiRequest request, string mode)
		{
			Player player = request.Player;
			QuestDef quest = Quest(request);
			if (quest == null)
			{
				return Json.Error(1001);
			}
			string last;
			JsonNode results = player.LastQuestResults.TryGetValue(quest.QuestId, out last) ? JsonNode.Parse(last) : Json.Indexed("index", new JsonNode[] { Mob(quest, 0, 0, 0, 0, new List<int>()) });
			return new JsonObject { ["questInfo"] = QuestInfo(player, quest, mode), ["questResults"] = results, ["status"] = Status(player) };
		}

		// The walk is committed; a raid boss it made appear is reported (bossInfo).
		JsonObject ResultCommit(ApiRequest request)
		{
			Player player = request.Player;
			JsonObject reply = new JsonObject { ["status"] = Status(player) };
			int serial;
			if (player.Stats.TryGetValue("quest_boss", out serial))
			{
				Boss boss = player.Bosses.FirstOrDefault(b => b.SerialId == serial && b.Hp > 0);
				if (boss != null)
				{
					reply["bossInfo"] = Json.Boss(boss, new JsonObject { ["bossName"] = boss.Name, ["bossLevel"] = boss.Level });
				}
			}
			return reply;
		}

		// A found treasure opens with a key into the present box; no key is error 1000 (the client opens the item page).
		JsonObject TreasureTry(ApiRequest request)
		{
			Player player = request.Player;
			if (player.PendingTreasures <= 0)
			{
				return Json.Error(1001);
			}
			if (player.Keys <= 0)
			{
				return Json.Error(1000);
			}
			player.Keys--;
			player.PendingTreasures--;
			player.PresentBoxCount++;
			return new JsonObject { ["isSuccess"] = 1, ["keyCount"] = player.Keys, ["presentBoxCount"] = player.PresentBoxCount };
		}

		JsonObject PresentReceive(ApiRequest request)
		{
			Player player = request.Player;
			if (player.PendingTreasures <= 0)
			{
				return Json.Error(1001);
			}
			player.PresentBoxCount += player.PendingTreasures;
			player.PendingTreasures = 0;
			return new JsonObject { ["presentBoxCount"] = player.PresentBoxCount };
		}

		// A stamina potion (21 unless another is named) fills the stamina.
		JsonObject QuestPotion(ApiRequest request)
		{
			Player player = request.Player;
			int id = request.Int("potionId", request.Int("itemId", request.Int("id", 21)));
			int count;
			if (!player.Potions.TryGetValue(id, out count) || count <= 0)
			{
				return Json.Error(1000);
			}
			player.Potions[id] = count - 1;
			player.Stamina = player.StaminaMax;
			return new JsonObject { ["status"] = Status(player), ["potionCount"] = count - 1 };
		}

		// ---- boss battles ----

		static JsonObject Action(int actor, int targetType, int attackType)
		{
			return new JsonObject { ["actor"] = actor, ["targetType"] = targetType, ["attackType"] = attackType };
		}

		static JsonObject Target(JsonObject into, int target, long damage, int damageType, long hp, long maxHp, bool defeated)
		{
			into["target"] = target;
			into["damage"] = damage;
			into["damageAdditional"] = damageType == 1 ? damage / 10 : 0;
			into["damageType"] = damageType;
			into["targetHp"] = hp;
			into["targetHpPercent"] = maxHp > 0 ? (int)(hp * 100 / maxHp) : 0;
			into["defeated"] = defeated;
			return into;
		}

		// Up to three attackers hit the boss in turn (each blow times the points spent); a boss still standing then hits everyone.
		JsonObject Scenario(Player player, List<Member> partners, Boss boss, int points, bool forceLose)
		{
			JsonObject scenario = new JsonObject();
			int number = 1;
			for (int i = 0; i <= partners.Count && boss.Hp > 0; i++)
			{
				long atk = i == 0 ? player.AtkTotal : partners[i - 1].Atk;
				bool critical = state.Random.Next(5) == 0;
				long damage = atk * points * (critical ? 3 : 2) / 2;
				if (forceLose)
				{
					damage = Math.Min(damage, boss.Hp - 1);
				}
				boss.Hp = Math.Max(0, boss.Hp - damage - (critical ? damage / 10 : 0));
				scenario[(number++).ToString()] = Target(Action(i, 0, i == 0 && player.Equipped(2) != null ? 1 : 0), 3, damage, critical ? 1 : 0, boss.Hp, boss.MaxHp, boss.Hp == 0);
			}
			if (boss.Hp > 0)
			{
				JsonObject attack = Action(3, 1, 2);
				List<JsonNode> targets = new List<JsonNode>();
				for (int i = 0; i <= partners.Count; i++)
				{
					long def = i == 0 ? player.DefTotal : partners[i - 1].Def;
					long damage = Math.Max(1, boss.Level * 20 - def / 10);
					long hp;
					long maxHp;
					if (i == 0)
					{
						player.Hp = Math.Max(1, player.Hp - damage);
						hp = player.Hp;
						maxHp = player.HpMax;
					}
					else
					{
						maxHp = partners[i - 1].Def * 3;
						hp = Math.Max(1, maxHp - damage);
					}
					targets.Add(Target(new JsonObject(), i, damage, 0, hp, maxHp, false));
				}
				attack["targets"] = Json.Indexed("index", targets);
				scenario[(number++).ToString()] = attack;
			}
			return scenario;
		}

		Boss RaidBoss(ApiRequest request)
		{
			Player player = request.Player;
			string serial = request.Get("serialId");
			if (string.IsNullOrEmpty(serial))
			{
				return player.Bosses.LastOrDefault(b => b.Hp > 0);
			}
			return player.Bosses.FirstOrDefault(b => b.SerialId.ToString() == serial);
		}

		JsonObject Prepare(ApiRequest request, Boss boss, int mapModelId)
		{
			if (boss == null)
			{
				return Json.Error(2001);
			}
			if (boss.Hp <= 0)
			{
				return Json.Error(2000);
			}
			Player player = request.Player;
			List<JsonNode> players = new List<JsonNode> { Json.PlayerRecord(player, state) };
			players.AddRange(state.PartyMembers.Take(2).Select(m => (JsonNode)Json.MemberRecord(m, state)));
			JsonObject reply = Json.Boss(boss);
			reply["players"] = Json.Indexed("player", players, 1);
			reply["mapModelId"] = mapModelId;
			reply["bp"] = player.Bp;
			return reply;
		}

		// Points (1-3, from the path) are spent from the battle points; the tyrant drinks a potion (11) when they run short.
		JsonObject Fight(ApiRequest request, Boss boss, bool tyrant)
		{
			Player player = request.Player;
			int points = Math.Max(1, Math.Min(3, request.Arg(0, 1)));
			if (boss == null || boss.Hp <= 0)
			{
				return Json.Error(2010);
			}
			bool usedPotion = false;
			int potions;
			if (tyrant && player.Bp < points && player.Potions.TryGetValue(11, out potions) && potions > 0)
			{
				player.Potions[11] = potions - 1;
				player.Bp = player.BpMax;
				usedPotion = true;
			}
			if (player.Bp < points)
			{
				return Json.Error(2012);
			}
			player.Bp -= points;
			int attackers = Math.Max(1, Math.Min(3, request.Int("player", 3)));
			List<Member> partners = state.PartyMembers.Take(attackers - 1).ToList();
			JsonObject reply = new JsonObject { ["scenario"] = Scenario(player, partners, boss, points, false) };
			if (boss.Hp == 0)
			{
				player.Count(tyrant ? "tyrant_win" : "raid_win");
				player.Gold += 500L * boss.Level;
				player.Hp = player.HpMax;
			}
			Json.Boss(boss, reply);
			reply["bp"] = player.Bp;
			if (tyrant)
			{
				reply["usePotion"] = usedPotion ? 1 : 0;
			}
			return reply;
		}

		// 11: one battle point, 12: all of them, 21: full health.
		JsonObject Potion(Player player, int itemId)
		{
			int count;
			if (!player.Potions.TryGetValue(itemId, out count) || count <= 0)
			{
				return Json.Error(1000);
			}
			player.Potions[itemId] = count - 1;
			if (itemId == 11)
			{
				player.Bp = Math.Min(player.BpMax, player.Bp + 1);
			}
			else if (itemId == 12)
			{
				player.Bp = player.BpMax;
			}
			else
			{
				player.Hp = player.HpMax;
			}
			return new JsonObject { ["bp"] = player.Bp, ["hp"] = player.Hp, ["potionCount"] = count - 1 };
		}

		// The strongest weapon and ability are equipped.
		JsonObject EquipBest(ApiRequest request)
		{
			Player player = request.Player;
			foreach (int itemType in new[] { 1, 2 })
			{
				Item best = player.Items.Where(i => i.Def.ItemType == itemType).OrderByDescending(i => i.Atk + i.DefValue).FirstOrDefault();
				foreach (Item item in player.Items.Where(i => i.Def.ItemType == itemType))
				{
					item.EquipmentStatus = item == best ? item.EquipmentStatus | 1 : item.EquipmentStatus & ~1;
				}
			}
			return Json.PlayerRecord(player, state);
		}

		// Against a boss still standing the fight goes on in place (reload 0); a beaten one comes back as a new boss (reload 1).
		JsonObject Rematch(ApiRequest request)
		{
			Player player = request.Player;
			Boss boss = RaidBoss(request) ?? player.Bosses.LastOrDefault();
			if (boss == null)
			{
				return Json.Error(2001);
			}
			if (boss.Hp > 0)
			{
				return new JsonObject { ["reload"] = 0, ["serialId"] = boss.SerialId.ToString() };
			}
			Boss again = state.NewBoss(boss.BossId, boss.Name, boss.ModelId, boss.Element, boss.Level + 1, boss.MaxHp + boss.MaxHp / 5, boss.Rare);
			player.Bosses.Add(again);
			return new JsonObject { ["reload"] = 1, ["serialId"] = again.SerialId.ToString() };
		}

		// The area boss a cleared quest left: the player and two partners against it; debug-result 2 loses on purpose. A win gives an ability.
		JsonObject QuestBossFight(ApiRequest request)
		{
			Player player = request.Player;
			QuestDef quest = state.Catalog.Quest(player.Stat("area_boss"));
			if (quest == null)
			{
				return Json.Error(1001);
			}
			Boss boss = new Boss { BossId = quest.QuestId, Name = "Area Boss", ModelId = quest.AreaBossModelId, Element = 2, Level = 10 * quest.AreaId, MaxHp = 1500L * quest.AreaId };
			boss.Hp = boss.MaxHp;
			bool forceLose = request.Int("debug-result", 0) == 2;
			List<Member> partners = state.PartyMembers.Take(2).ToList();
			JsonObject scenario = new JsonObject();
			int number = 1;
			for (int round = 0; round < 3 && boss.Hp > 0; round++)
			{
				foreach (KeyValuePair<string, JsonNode> pair in Scenario(player, partners, boss, 1, forceLose).ToList())
				{
					scenario[(number++).ToString()] = pair.Value.DeepClone();
				}
			}
			JsonObject reply = new JsonObject
			{
				["scenario"] = scenario,
				["bossInfo"] = new JsonObject { ["maxHp"] = boss.MaxHp, ["abilityId"] = 2002, ["abilityRarity"] = 2 }
			};
			// A player with no party is sent no partners entry.
			if (partners.Count > 0)
			{
				reply["partners"] = Json.Indexed("partner", partners.Select(m => (JsonNode)Json.MemberRecord(m, state)), 1);
			}
			if (boss.Hp == 0)
			{
				player.Stats.Remove("area_boss");
				player.AddItem(state.Catalog.Item(2002));
				player.Count("area_boss_win");
			}
			return reply;
		}

		// ---- daily match ----

		JsonObject WithMatch(ApiRequest request, Func<MatchState, JsonObject> answer)
		{
			Player player = request.Player;
			MatchState match = player.Match;
			string identifier = request.Get("identifier");
			if (match == null || (!string.IsNullOrEmpty(identifier) && identifier != match.Identifier))
			{
				return Json.Error(2100);
			}
			Simulate(match);
			return answer(match);
		}

		MatchTeam Team(string name, int rank, IEnumerable<Member> members, int bossId)
		{
			MatchTeam team = new MatchTeam { Name = name, Rank = rank };
			team.Members.AddRange(members);
			team.Boss = state.NewBoss(bossId, "Match Beast " + bossId, 1060 + bossId % 3, 1 + bossId % 4, 20, 30000, false);
			return team;
		}

		static int Percent(Boss boss)
		{
			return boss.MaxHp > 0 ? (int)(boss.Hp * 100 / boss.MaxHp) : 0;
		}

		static JsonObject MatchBoss(Boss boss)
		{
			return new JsonObject { ["bossType"] = 1, ["bossName"] = boss.Name, ["bossSerial"] = boss.SerialId, ["bossCurrentHp"] = boss.Hp, ["bossMaxHp"] = boss.MaxHp, ["bossLevel"] = boss.Level, ["bossAttribute"] = boss.Element, ["bossId"] = boss.BossId };
		}

		JsonObject BattleInfo(MatchState match, MatchTeam team)
		{
			return new JsonObject
			{
				["teamName"] = team.Name,
				["teamRank"] = team.Rank,
				["heartsCount"] = team.Hearts,
				["combo"] = team.Combo,
				["comboTime"] = "0300",
				["atkUp"] = 1.0,
				["skills"] = team == match.Teams[0] ? new JsonObject { ["index0"] = new JsonObject { ["skillNumber"] = 1, ["skillCount"] = match.SkillCount } } : new JsonObject()
			};
		}

		JsonObject MemberStatus(MatchTeam team)
		{
			return Json.Indexed("index", team.Members.Select(m => (JsonNode)new JsonObject { ["playerStatus"] = 1 }), 0);
		}

		JsonObject Common(MatchState match)
		{
			return new JsonObject
			{
				["identifier"] = match.Identifier,
				["endDateTime"] = Json.Date(match.End),
				["remainingTime"] = Json.Hms(match.End - DateTime.Now),
				["currentTp"] = match.Tp,
				["maxTp"] = match.MaxTp,
				["subTpTime"] = "000000",
				["subAttackTp"] = 0,
				["newBbsCount"] = match.Talk.Count
			};
		}

		JsonObject MatchCurrent(Player player, MatchState match)
		{
			JsonObject current = new JsonObject { ["commonInfo"] = Common(match) };
			string[] keys = { "myTeam", "otherTeam" };
			for (int t = 0; t < 2; t++)
			{
				current[keys[t]] = new JsonObject { ["battleInfo"] = BattleInfo(match, match.Teams[t]), ["bossInfo"] = MatchBoss(match.Teams[t].Boss), ["memberStatus"] = MemberStatus(match.Teams[t]) };
			}
			return current;
		}

		// A new match against a rival guild (or the running one): both teams, their bosses, their members.
		JsonObject MatchPrepare(ApiRequest request)
		{
			Player player = request.Player;
			MatchState match = player.Match;
			if (match == null || match.End <= DateTime.Now)
			{
				player.Count("match_played");
				match = new MatchState { Identifier = "m" + player.UserId + "-" + player.Stat("match_played"), End = DateTime.Now.AddMinutes(30), Tp = 100, LastSimulated = DateTime.Now };
				Member self = new Member { UserId = player.UserId, Name = player.Name, Job = player.CurrentGroup.Job, Gender = player.CurrentGroup.Gender, Level = player.Level, Atk = (int)player.AtkTotal, Def = (int)player.DefTotal, WeaponModelId = 10000, WeaponType = 1 };
				match.Teams[0] = Team(state.PartyName, 3, new[] { self }.Concat(state.PartyMembers.Take(2)), 1);
				match.Teams[1] = Team("Rival Guild", 4, new[]
				{
					new Member { UserId = 3001, Name = "Dorn", Job = 2, Gender = 1, Level = 14, Atk = 500, Def = 350, WeaponModelId = 10100, WeaponType = 2 },
					new Member { UserId = 3002, Name = "Elsa", Job = 5, Gender = 2, Level = 13, Atk = 470, Def = 300, WeaponModelId = 10500, WeaponType = 5 },
					new Member { UserId = 3003, Name = "Fenn", Job = 6, Gender = 1, Level = 11, Atk = 420, Def = 280, WeaponModelId = 10600, WeaponType = 6 }
				}, 2);
				player.Match = match;
			}
			bool withAvatars = request.Get("avatarNone") != "1";
			JsonObject reply = new JsonObject { ["commonInfo"] = Common(match) };
			string[] keys = { "myTeam", "otherTeam" };
			for (int t = 0; t < 2; t++)
			{
				MatchTeam team = match.Teams[t];
				List<JsonNode> members = team.Members.Select(m => (JsonNode)(m.UserId == player.UserId ? Json.PlayerRecord(player, state) : Json.MemberRecord(m, state))).ToList();
				if (!withAvatars)
				{
					// The key stays (without its data): the client keeps the avatar it has built.
					foreach (JsonObject member in members)
					{
						if (member.ContainsKey("avatarInfo"))
						{
							member["avatarInfo"] = null;
						}
					}
				}
				reply[keys[t]] = new JsonObject
				{
					["battleInfo"] = BattleInfo(match, team),
					["bossInfo"] = MatchBoss(team.Boss),
					["members"] = Json.Indexed("index", members),
					["memberStatus"] = MemberStatus(team),
					["monsters"] = MatchMonsters(team.Boss)
				};
			}
			// The history so far: the client starts asking for the history after its last entry.
			JsonObject histories = Histories(match, 0);
			reply["battleHistorys"] = histories["battleHistorys"].DeepClone();
			reply["talkHistorys"] = histories["talkHistorys"].DeepClone();
			reply["players"] = Json.Indexed("player", match.Teams[0].Members.Take(3).Select(m => (JsonNode)(m.UserId == player.UserId ? Json.PlayerRecord(player, state) : Json.MemberRecord(m, state))), 1);
			Json.Boss(match.Teams[0].Boss, reply);
			reply["mapModelId"] = 9008;
			return reply;
		}

		// The boss that pops when this one falls (Hit gives it its serial).
		static Boss Following(Boss boss)
		{
			return new Boss { BossId = boss.BossId + 10, Name = "Match Beast " + (boss.BossId + 10), ModelId = boss.ModelId, Element = boss.Element, Level = boss.Level + 5, MaxHp = boss.MaxHp + 10000, Hp = boss.MaxHp + 10000 };
		}

		// The team's boss and the ones that follow it.
		static JsonObject MatchMonsters(Boss boss)
		{
			JsonObject monsters = new JsonObject();
			Boss next = boss;
			for (int i = 0; i < MatchBossesListed; i++)
			{
				JsonObject monster = Json.Boss(next);
				monster["bossId"] = next.BossId;
				monster["bossType"] = 1;
				monsters["index" + i] = monster;
				next = Following(next);
			}
			return monsters;
		}

		// A blow on a team's boss, written to the history; a boss that falls gives its team a heart and a new boss pops.
		Dictionary<string, object> Hit(MatchState match, int team, int member, long damage, int actionType, int usedTp)
		{
			MatchTeam side = match.Teams[team];
			Boss boss = side.Boss;
			long before = boss.Hp;
			boss.Hp = Math.Max(0, boss.Hp - damage);
			side.Combo++;
			Dictionary<string, object> entry = new Dictionary<string, object>
			{
				{ "historyId", (long)match.History.Count + 1 }, { "actionType", actionType }, { "teamNumber", team }, { "actionMember", member },
				{ "damage", damage }, { "isCritical", 0 }, { "combo", side.Combo }, { "atkUp", 1.0 }, { "bossBeforeHp", before }, { "bossAfterHp", boss.Hp },
				{ "bossSerial", boss.SerialId }, { "bossHearts", -1 }, { "usedTp", usedTp }
			};
			match.History.Add(entry);
			if (boss.Hp == 0)
			{
				side.Hearts++;
				entry["bossHearts"] = side.Hearts;
				Boss next = Following(boss);
				side.Boss = state.NewBoss(next.BossId, next.Name, next.ModelId, next.Element, next.Level, next.MaxHp, false);
				match.History.Add(new Dictionary<string, object>
				{
					{ "historyId", (long)match.History.Count + 1 }, { "actionType", 20 }, { "teamNumber", team }, { "actionMember", 0 }, { "bossInfo", MatchBoss(side.Boss) }
				});
			}
			return entry;
		}

		// The other members act on their own: one blow per ten seconds gone by, turn about.
		void Simulate(MatchState match)
		{
			DateTime now = DateTime.Now < match.End ? DateTime.Now : match.End;
			int steps = Math.Min(30, (int)((now - match.LastSimulated).TotalSeconds / 10));
			for (int i = 0; i < steps; i++)
			{
				int team = (match.History.Count + i) % 2;
				int member = team == 0 ? 1 + i % 2 : i % 3;
				Hit(match, team, member, match.Teams[team].Members[member].Atk, 0, 0);
			}
			if (steps > 0)
			{
				match.LastSimulated = match.LastSimulated.AddSeconds(10 * steps);
				match.Tp = Math.Min(match.MaxTp, match.Tp + steps);
			}
		}

		static JsonObject ToJson(Dictionary<string, object> entry)
		{
			JsonObject json = new JsonObject();
			foreach (KeyValuePair<string, object> pair in entry)
			{
				json[pair.Key] = pair.Value is JsonNode ? ((JsonNode)pair.Value).DeepClone() : JsonValue.Create(pair.Value);
			}
			return json;
		}

		// The entries after last (the last 20 when last is 0 or less), the talk, and the member statuses.
		JsonObject Histories(MatchState match, long last)
		{
			IEnumerable<Dictionary<string, object>> entries = match.History.Where(h => (long)h["historyId"] > last);
			if (last <= 0)
			{
				entries = entries.Skip(Math.Max(0, match.History.Count - 20));
			}
			return new JsonObject
			{
				["battleHistorys"] = Json.Indexed("history", entries.Select(h => (JsonNode)ToJson(h))),
				["talkHistorys"] = Json.Indexed("history", match.Talk.Select(c => (JsonNode)new JsonObject { ["playerName"] = c.UserName, ["talk"] = c.Text })),
				["myTeam"] = new JsonObject { ["memberStatus"] = MemberStatus(match.Teams[0]) },
				["otherTeam"] = new JsonObject { ["memberStatus"] = MemberStatus(match.Teams[1]) }
			};
		}

		JsonObject MatchHistory(ApiRequest request)
		{
			return WithMatch(request, match =>
			{
				long last;
				long.TryParse(request.Get("lastHistory"), out last);
				return Histories(match, last);
			});
		}

		// attackNumber 1 (normal) or 2 (best: two blows) on the player's own team boss (bossSerial must be the standing one).
		JsonObject MatchAttack(ApiRequest request)
		{
			return WithMatch(request, match =>
			{
				Player player = request.Player;
				int count = Math.Min(2, Math.Max(1, request.Int("attackNumber", 1)));
				if (DateTime.Now >= match.End)
				{
					return Json.Error(2100);
				}
				if (request.Get("bossSerial") != match.Teams[0].Boss.SerialId.ToString())
				{
					return Json.Error(2000);
				}
				int cost = count > 1 ? MatchBestAttackTp : MatchNormalAttackTp;
				if (match.Tp < cost)
				{
					return Json.Error(2002);
				}
				match.Tp -= cost;
				Dictionary<string, object> entry = Hit(match, 0, 0, player.AtkTotal * count, count > 1 ? 1 : 0, cost);
				player.Stats["match_point"] = player.Stat("match_point") + (int)Math.Min(int.MaxValue, player.AtkTotal * count / 10);
				return new JsonObject { ["attackInfo"] = ToJson(entry), ["currentInfo"] = MatchCurrent(player, match) };
			});
		}

		// Skill 1 takes a fifth of the rival boss's health; each match has two uses.
		JsonObject MatchSkill(ApiRequest request)
		{
			return WithMatch(request, match =>
			{
				Player player = request.Player;
				int skill = request.Int("useSkillId", 0);
				if (skill != 1 || match.SkillCount <= 0)
				{
					return Json.Error(2003);
				}
				match.SkillCount--;
				Boss boss = match.Teams[1].Boss;
				long before = boss.Hp;
				boss.Hp = Math.Max(1, boss.Hp - boss.MaxHp / 5);
				Dictionary<string, object> entry = new Dictionary<string, object>
				{
					{ "historyId", (long)match.History.Count + 1 }, { "actionType", 10 }, { "teamNumber", 0 }, { "actionMember", 0 },
					{ "skillNumber", skill }, { "skillLevel", 1 }, { "skillRarity", 2 }, { "isCritical", 0 }, { "usedTp", 0 },
					{ "skillUseMessage", player.Name + " used Quake" }, { "skillResultMessage", "The rival boss shook" },
					{ "beforeHearts", match.Teams[0].Hearts }, { "afterHearts", match.Teams[0].Hearts }, { "beforeBossHp", before }, { "afterBossHp", boss.Hp }
				};
				match.History.Add(entry);
				JsonObject skillInfo = ToJson(entry);
				skillInfo["skills"] = new JsonObject { ["index0"] = new JsonObject { ["skillNumber"] = skill, ["skillCount"] = match.SkillCount } };
				return new JsonObject { ["skillInfo"] = skillInfo, ["currentInfo"] = MatchCurrent(player, match) };
			});
		}

		// ---- pet event ----

		static int PetLevel(int given)
		{
			for (int i = 0; i < PetElementalTable.Length - 1; i++)
			{
				if (given >= PetElementalTable[i] && given < PetElementalTable[i + 1])
				{
					return i + 1;
				}
			}
			return PetElementalTable.Length;
		}

		static JsonObject PetModel(int index)
		{
			int[] from = { 1, 3, 6 };
			int[] to = { 2, 5, 7 };
			return new JsonObject { ["levelFrom"] = from[index], ["levelTo"] = to[index], ["modelId"] = 7023 + index, ["colorId"] = 1, ["scale"] = 2.0 + index, ["scaleMax"] = 3.0 + index, ["url"] = Json.Escape("event_pet/show?stage=" + index) };
		}

		// The pet's growth stage for the home screen.
		public static JsonObject PetStageInfo(Player player, GameState state)
		{
			int level = PetLevel(player.GiveElemental + PartyElemental);
			return PetModel(level >= 6 ? 2 : level >= 3 ? 1 : 0);
		}

		// Status of event 1 (scene top or show); commit gives elementals from the player's stock to the pet.
		JsonObject PetStatus(ApiRequest request, bool commit)
		{
			Player player = request.Player;
			if (request.Get("eventId") != "1")
			{
				return new JsonObject { ["intercept"] = 1, ["appcommand"] = Json.Escape("appcommand://page=mypage") };
			}
			if (commit)
			{
				int give = request.Int("elemental", 0);
				if (give < 1 || give > player.HaveElemental)
				{
					return Json.Error(1000);
				}
				int levelBefore = PetLevel(player.GiveElemental + PartyElemental);
				player.HaveElemental -= give;
				player.GiveElemental += give;
				player.PetLevelBonus += PetLevel(player.GiveElemental + PartyElemental) - levelBefore;
			}
			return new JsonObject
			{
				["intercept"] = 0,
				["playerInfo"] = new JsonObject
				{
					["partyName"] = Json.Escape(state.PartyName),
					["haveElemental"] = player.HaveElemental,
					["giveElemental"] = player.GiveElemental,
					["levelUpBonusCount"] = player.PetLevelBonus,
					["elementalBonusCount"] = player.GiveElemental / 500
				},
				["monsterInfo"] = new JsonObject
				{
					["name"] = Json.Escape("Fluffy"),
					["attribute"] = 2,
					["giveElemental"] = player.GiveElemental + PartyElemental,
					["elementalTable"] = Json.Indexed("index", PetElementalTable.Select(v => (JsonNode)v)),
					["growthStatus"] = Json.Indexed("index", new[] { "Sleepy", "Growing", "Grown" }.Select(s => (JsonNode)Json.Escape(s))),
					["modelInfo"] = Json.Indexed("index", Enumerable.Range(0, 3).Select(i => (JsonNode)PetModel(i))),
					["limitLevel"] = PetElementalTable.Length
				},
				["aboutUrl"] = Json.Escape("event_pet/about"),
				["scene"] = request.Get("scene") ?? "top"
			};
		}
	}
}
