// Stands in for the game's server: home, profile, party, team and area paths, the native home and the boot camp home.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class HomeHandlers
	{
		readonly GameState state;

		public HomeHandlers(GameState state)
		{
			this.state = state;
		}

		public void Register(Server server)
		{
			server.Api("mypage-api/start", MyPage);
			server.Api("profile-api/start", Profile);
			server.Api("party-api/start", Party);
			server.Api("team-api/start", Team);
			server.Api("tutorial_team-api/start", TutorialTeam);
			server.Api("tyrant_display-api/start", request => Notice(request.Player, new JsonObject { ["tyrantHp"] = state.Tyrant.Hp }));
			server.Api("quest-area-interceptor-api", request => Notice(request.Player, new JsonObject()));
			server.Api("quest-area-api", QuestArea);

			server.Api("native-mypage_api/init", NativeHomeInit);
			server.Api("native-mypage_api/mission", request => new JsonObject { ["missionInfo"] = Missions(request.Player, state.Catalog.HomeMissions) });
			server.Api("native-mypage_api/members-info", Members);
			server.Api("native-mypage_api/ranking", request => new JsonObject { ["rankingInfo"] = Ranking(request.Player) });
			server.Api("native-mypage_api/user-menu", UserMenu);
			server.Api("native-mypage_api/get-mission-bonus", request => MissionBonus(request, state.Catalog.HomeMissions));
			server.Api("native-mypage_api/party-comment", request => new JsonObject { ["commentInfo"] = LatestComment() });
			server.Api("native-mypage_api/change-deck", ChangeDeck);

			server.Api("boot-camp_home-api/init", BootCampInit);
			server.Api("boot-camp_home-api/view-info", request => new JsonObject { ["homeInfo"] = new JsonObject { ["presentBoxCount"] = request.Player.PresentBoxCount, ["advPattern"] = FirstVisit(request.Player, "boot_camp_visit") ? 1 : -1, ["systemHelpPattern"] = 2, ["remainingSeconds"] = 3600 * 24 * 7, ["mapModelId"] = 9102 } });
			server.Api("boot-camp_home-api/members-info", Members);
			server.Api("boot-camp_home-api/get-mission-bonus", request => MissionBonus(request, state.Catalog.CampMissions));
			server.Api("boot-camp_home-api/party-comment", request => new JsonObject { ["commentInfo"] = LatestComment() });
		}

		// A pending notice is shown once (intercept), before the screen itself.
		static JsonObject Notice(Player player, JsonObject reply)
		{
			if (player.Notices.Count > 0)
			{
				Dictionary<string, string> notice = player.Notices[0];
				player.Notices.RemoveAt(0);
				reply["intercept"] = 1;
				foreach (KeyValuePair<string, string> pair in notice)
				{
					reply[pair.Key] = pair.Value;
				}
			}
			else
			{
				reply["intercept"] = 0;
			}
			return reply;
		}

		static string Command(string command)
		{
			return Json.Escape("appcommand://" + command);
		}

		JsonObject MyPage(ApiRequest request)
		{
			Player player = request.Player;
			JsonObject reply = Notice(player, new JsonObject());
			bool clear = state.ClearCacheDisk;
			state.ClearCacheDisk = false;
			reply["isClearCacheDisk"] = clear ? 1 : 0;
			reply["bgNumber"] = 1 + Math.Min(2, player.ClearedQuests.Count / 2);
			int claimable = state.Catalog.HomeMissions.Count(m => player.Stat(m.Stat) >= m.Max && !player.AcquiredMissions.Contains(m.MissionId));
			QuestDef quest = state.Catalog.Quest(player.CurrentQuestId);
			int progress;
			player.QuestProgress.TryGetValue(player.CurrentQuestId, out progress);
			Comment latest = state.PartyComments.LastOrDefault();
			if (!state.HomeUi)
			{
				return reply;
			}
			reply["uiInfo"] = new JsonObject
			{
				["messageText"] = latest != null ? latest.UserName + ": " + latest.Text : string.Empty,
				["messageLinkCommand"] = Command("page=party"),
				["apRecoverCount"] = player.Potions.Values.Sum(),
				["linkUrlApRecover"] = Command("page=shop"),
				["isAvailableApRecoverTwitter"] = false,
				["systemInfoCount"] = player.Notices.Count,
				["linkUrlSystemInfo"] = Command("page=webmain&url=" + Json.Escape("/mypage/news")),
				["missionCount"] = claimable,
				["linkUrlMission"] = Command("page=webmain&url=" + Json.Escape("/mission")),
				["treasureBoxCount"] = player.PresentBoxCount,
				["linkUrlTreasureBox"] = Command("page=webmain&url=" + Json.Escape("/present")),
				["isTutorialTreasureBox"] = !player.TutorialFinished,
				["gameInfoCount"] = player.Bosses.Count(b => b.Hp > 0),
				["linkUrlGameInfo"] = Command("page=guild"),
				["isEnabledSpecialQuest"] = quest != null,
				["linkUrlQuest"] = Command("page=quest"),
				["percentQuest"] = (double)progress,
				["isEnabledErrand"] = false,
				["isEnabledTyrant"] = state.Tyrant.Hp > 0,
				["linkUrlTyrant"] = Command("page=tyrant"),
				["buttonTextTyrant"] = state.Tyrant.Name,
				["buttonTextTyrantColor"] = "FFCC00",
				["remainingTimeTyrant"] = string.Empty,
				["isEnabledMatch"] = true,
				["linkUrlMatch"] = Command("page=daily-match-battle&serialId=1"),
				["buttonTextMatch"] = "Daily Match",
				["buttonTextMatchColor"] = "FFFFFF",
				["remainingTimeMatch"] = string.Empty
			};
			reply["petInfo"] = BattleHandlers.PetStageInfo(player, state);
			return reply;
		}

		// The player's own record, or a party member's (profile-api/start/<userId>).
		JsonObject Profile(ApiRequest request)
		{
			Player player = request.Player;
			int userId = request.Arg(0, player.UserId);
			if (userId == player.UserId)
			{
				return Json.PlayerRecord(player, state);
			}
			Member member = state.PartyMembers.FirstOrDefault(m => m.UserId == userId);
			return member != null ? Json.MemberRecord(member, state) : Json.Error(1000);
		}

		JsonObject Party(ApiRequest request)
		{
			if (request.Args.Length > 0 && request.Args[0] != "1")
			{
				return Json.Error(1000);
			}
			List<JsonNode> members = new List<JsonNode> { Json.PlayerRecord(request.Player, state) };
			members.AddRange(state.PartyMembers.Take(2).Select(m => (JsonNode)Json.MemberRecord(m, state)));
			return new JsonObject { ["members"] = Json.Indexed("member", members, 1), ["backgroundId"] = 1, ["partyName"] = state.PartyName };
		}

		JsonObject TeamReply(Player player, bool appearing)
		{
			JsonObject reply = Notice(player, new JsonObject());
			Boss found = player.Bosses.LastOrDefault(b => b.Hp > 0);
			if (appearing && found != null)
			{
				reply["scene"] = "appearing";
				reply["raidBossId"] = found.BossId;
			}
			else
			{
				reply["scene"] = "normal";
			}
			Json.PlayerRecord(player, state, reply);
			int normal = player.Bosses.Count(b => b.Hp > 0 && !b.Rare);
			int rare = player.Bosses.Count(b => b.Hp > 0 && b.Rare);
			reply["battleInfo"] = new JsonObject { ["normalBossCount"] = normal, ["rareBossCount"] = rare };
			reply["isNormalBossNone"] = normal + rare == 0 ? 1 : 0;
			reply["isMatchBossNone"] = player.Match == null || player.Match.Teams[0].Boss.Hp <= 0 ? 1 : 0;
			reply["isClearCacheDisk"] = 0;
			return reply;
		}

		// The raid boss list (or one boss's top, with serialId); coming from a quest that found a boss shows it appearing.
		JsonObject Team(ApiRequest request)
		{
			Player player = request.Player;
			string serial = request.Get("serialId");
			if (!string.IsNullOrEmpty(serial) && !player.Bosses.Any(b => b.SerialId.ToString() == serial))
			{
				return Json.Error(1000);
			}
			bool appearing = player.BossAppeared && request.Get("from") == "quest";
			player.BossAppeared = false;
			return TeamReply(player, appearing);
		}

		// The tutorial team page: the first visit shows the boss appearing.
		JsonObject TutorialTeam(ApiRequest request)
		{
			Player player = request.Player;
			int count = request.Arg(0, player.TeamApiCount);
			player.TeamApiCount = count + 1;
			return TeamReply(player, count == 0);
		}

		// Areas open one after another: an area opens once every quest of the one before is cleared.
		JsonObject QuestArea(ApiRequest request)
		{
			Player player = request.Player;
			Catalog catalog = state.Catalog;
			QuestDef current = catalog.Quest(player.CurrentQuestId);
			List<JsonNode> stages = new List<JsonNode>();
			List<JsonNode> areas = new List<JsonNode>();
			List<JsonNode> names = new List<JsonNode>();
			foreach (IGrouping<int, QuestDef> stage in catalog.Quests.GroupBy(q => q.StageId))
			{
				stages.Add(new JsonObject
				{
					["stageId"] = stage.Key,
					["stageName"] = "Stage " + stage.Key,
					["stageMapFileName"] = "stage_" + stage.Key,
					["worldMapFileName"] = "world_" + stage.Key,
					["isCurrent"] = current != null && current.StageId == stage.Key ? 1 : 0,
					["worldMapPositionX"] = 100.0 * stage.Key,
					["worldMapPositionY"] = 120.0
				});
				names.Add("Stage " + stage.Key);
			}
			bool previousCleared = true;
			foreach (IGrouping<int, QuestDef> area in catalog.Quests.GroupBy(q => q.AreaId))
			{
				if (!previousCleared)
				{
					break;
				}
				bool cleared = area.All(q => player.ClearedQuests.Contains(q.QuestId));
				QuestDef first = area.FirstOrDefault(q => !player.ClearedQuests.Contains(q.QuestId)) ?? area.First();
				areas.Add(new JsonObject
				{
					["questType"] = 1,
					["areaId"] = area.Key,
					["stageId"] = first.StageId,
					["areaName"] = "Area " + area.Key,
					["url"] = Json.Escape("quest-area/detail?areaId=" + area.Key + "&questId=" + first.QuestId),
					["isNew"] = area.Any(q => player.ClearedQuests.Contains(q.QuestId)) ? 0 : 1,
					["isLastVisited"] = current != null && current.AreaId == area.Key ? 1 : 0,
					["stsEvent"] = 0,
					["areaNamePositionX"] = 80.0 + 150 * area.Key,
					["areaNamePositionY"] = 60.0,
					["areaNameAlign"] = 0,
					["spotType"] = cleared ? 1 : 0,
					["spotPositionX"] = 100.0 + 150 * area.Key,
					["spotPositionY"] = 100.0,
					["spotDisplayOnTop"] = 0,
					["figurePositionX"] = 100.0 + 150 * area.Key,
					["figurePositionY"] = 140.0
				});
				previousCleared = cleared;
			}
			JsonObject reply = new JsonObject
			{
				["mapType"] = 1,
				["stages"] = Json.Indexed("index", stages),
				["areas"] = Json.Indexed("index", areas),
				["stageNames"] = Json.Indexed("index", names),
				["eventUrl"] = Json.Escape("event/top"),
				["dailyMatchUrl"] = Json.Escape("daily-match/top"),
				["dailyQuestUrl"] = Json.Escape("daily-quest/top"),
				["emergencyQuestUrl"] = Json.Escape("emergency-quest/top"),
				["clearAreaIds"] = Json.Indexed("index", player.NewlyClearedAreas.Select(a => (JsonNode)a)),
				["shortcutUrls"] = new JsonObject { ["promotion"] = Json.Escape("job"), ["equipmentExchange"] = Json.Escape("exchange/equipment"), ["medalExchange"] = Json.Escape("exchange/medal") },
				["isClearCacheDisk"] = 0
			};
			player.NewlyClearedAreas.Clear();
			return reply;
		}

		JsonObject Missions(Player player, List<Mission> missions)
		{
			return Json.Indexed("mission", missions.Select(m => (JsonNode)Json.Mission(m, player)));
		}

		// A cleared mission's bonus goes to the present box once; a second claim is error 1000.
		JsonObject MissionBonus(ApiRequest request, List<Mission> missions)
		{
			Player player = request.Player;
			int missionId = request.Int("missionId", -1);
			Mission mission = missions.FirstOrDefault(m => m.MissionId == missionId);
			if (mission == null || player.Stat(mission.Stat) < mission.Max)
			{
				return Json.Error(400);
			}
			if (!player.AcquiredMissions.Add(mission.MissionId))
			{
				return Json.Error(1000);
			}
			player.PresentBoxCount += mission.BonusCount;
			return new JsonObject { ["presentBoxCount"] = player.PresentBoxCount };
		}

		JsonObject LatestComment()
		{
			Comment latest = state.PartyComments.LastOrDefault();
			return latest != null ? Json.Comment(latest) : null;
		}

		JsonObject PartyInfo(Player player)
		{
			Member helper = state.PartyMembers.FirstOrDefault(m => m.Online);
			Boss boss = player.Bosses.LastOrDefault(b => b.Hp > 0);
			JsonObject party = new JsonObject { ["name"] = state.PartyName, ["commentInfo"] = LatestComment() };
			if (helper != null && boss != null)
			{
				party["assistedInfo"] = new JsonObject { ["userId"] = helper.UserId.ToString(), ["userName"] = helper.Name, ["bossIconPattern"] = Json.IconBoss, ["bossIconFileName"] = "boss_" + boss.BossId + ".png" };
			}
			return party;
		}

		// Everyone in the party by attack plus defence.
		JsonObject Ranking(Player player)
		{
			List<Tuple<string, string, int, long, int>> rows = state.PartyMembers.Select(m => Tuple.Create(m.UserId.ToString(), m.Name, m.Level, (long)(m.Atk + m.Def), m.Job)).ToList();
			rows.Add(Tuple.Create(player.UserId.ToString(), player.Name, player.Level, player.AtkTotal + player.DefTotal, player.CurrentGroup.Job));
			return new JsonObject
			{
				["userInfoList"] = Json.Indexed("user", rows.OrderByDescending(r => r.Item4).Select(r => (JsonNode)new JsonObject
				{
					["userId"] = r.Item1,
					["userName"] = r.Item2,
					["level"] = r.Item3,
					["totalParams"] = r.Item4,
					["jobId"] = r.Item5
				}))
			};
		}

		JsonObject DailyMatchInfo(Player player)
		{
			MatchState match = player.Match;
			return new JsonObject
			{
				["myPartyName"] = state.PartyName,
				["myPartyRank"] = 3,
				["myPartyRate"] = 50 + player.Stat("match_win") * 5,
				["otherPartyName"] = "Rival Guild",
				["otherPartyRank"] = 4,
				["isInSession"] = match != null && match.End > DateTime.Now ? 1 : 0,
				["nextBattleRound"] = 1 + player.Stat("match_played"),
				["nextBattleStartTime"] = Json.Date(DateTime.Today.AddHours(21)),
				["nextBattleEndTime"] = Json.Date(DateTime.Today.AddHours(21.5)),
				["nextBattleWinRate"] = 55,
				["nextBattleLoseRate"] = 45,
				["toRemainingSeconds"] = Math.Max(0, (int)(DateTime.Today.AddHours(21) - DateTime.Now).TotalSeconds),
				["myselfWinCount"] = player.Stat("match_win"),
				["myselfLoseCount"] = player.Stat("match_lose"),
				["myselfTotalPoint"] = player.Stat("match_point"),
				["myselfToBonus"] = Math.Max(0, 1000 - player.Stat("match_point")),
				["myselfBonusIconPattern"] = Json.IconItem,
				["myselfBonusIconFileName"] = "bonus.png"
			};
		}

		JsonObject NativeHomeInit(ApiRequest request)
		{
			Player player = request.Player;
			Boss boss = player.Bosses.LastOrDefault(b => b.Hp > 0);
			QuestDef quest = state.Catalog.Quest(player.CurrentQuestId);
			JsonObject commands = new JsonObject();
			if (quest != null)
			{
				commands["command0"] = new JsonObject { ["questType"] = 1, ["imageFullPath"] = Json.Escape("banner/quest_" + quest.QuestId + ".png"), ["title"] = quest.Name, ["remainingSeconds"] = -1, ["appCommand"] = Command("page=questaction&questid=" + quest.QuestId + "&questtype=&questlevel=1&treasureid=0&mapmodelid=" + quest.MapModelId) };
			}
			if (boss != null)
			{
				commands["command1"] = new JsonObject { ["questType"] = 2, ["imageFullPath"] = Json.Escape("banner/boss_" + boss.BossId + ".png"), ["title"] = boss.Name, ["remainingSeconds"] = 7200, ["appCommand"] = Command("page=raid&serialId=" + boss.SerialId) };
			}
			return new JsonObject
			{
				["homeInfo"] = new JsonObject
				{
					["newsCount"] = player.Notices.Count,
					["presentBoxCount"] = player.PresentBoxCount,
					["advPattern"] = FirstVisit(player, "native_home_visit") ? 1 : -1,
					["mapModelId"] = 9101,
					["bannerInfo"] = new JsonObject { ["banner0"] = new JsonObject { ["linkUrl"] = Json.Escape("appcommand://page=gacha"), ["imageFullPath"] = Json.Escape("banner/gacha.png"), ["text"] = "Gacha" } }
				},
				["myselfInfo"] = Json.HomeMember(player, state),
				["guestInfo"] = new JsonObject(),
				["questInfo"] = commands,
				["dailyMatchInfo"] = DailyMatchInfo(player),
				["partyInfo"] = PartyInfo(player),
				["missionInfo"] = Missions(player, state.Catalog.HomeMissions),
				["rankingInfo"] = Ranking(player),
				["linkAppcommandInfo"] = new JsonObject
				{
					["presentBox"] = Page("/present"),
					["quest"] = Command("page=quest"),
					["boss"] = Command("page=guild"),
					["premiumGacha"] = Page("/gacha/premium"),
					["avatarGacha"] = Page("/gacha/avatar"),
					["fairy"] = Page("/fairy"),
					["promoter"] = Page("/promoter"),
					["egg"] = Page("/egg"),
					["eggExchange"] = Page("/egg/exchange")
				}
			};
		}

		// The intro (advPattern 1) plays on the first visit only.
		static bool FirstVisit(Player player, string stat)
		{
			int visits = player.Stat(stat);
			player.Stats[stat] = visits + 1;
			return visits == 0;
		}

		// A web page, as a command of the home's links (linkAppcommandInfo) to pages the client has no screen for.
		static string Page(string path)
		{
			return Command("page=webmain&url=" + Json.Escape(path));
		}

		JsonObject Members(ApiRequest request)
		{
			int max = request.Int("memberMax", 10);
			return new JsonObject { ["members"] = Json.Indexed("member", state.PartyMembers.Take(max).Select(m => (JsonNode)Json.HomeMember(m, state))) };
		}

		JsonObject ItemInfo(Player player, int itemType)
		{
			List<Item> items = player.Items.Where(i => i.Def.ItemType == itemType).ToList();
			return new JsonObject
			{
				["buildup"] = new JsonObject { ["rarityN"] = items.Count(i => i.Def.Rarity == 1), ["rarityR"] = items.Count(i => i.Def.Rarity == 2), ["raritySR"] = items.Count(i => i.Def.Rarity >= 3) },
				["evolution"] = new JsonObject { ["total"] = items.Count(i => i.EvolutionCount < 4 && items.Count(o => o.Def.ItemId == i.Def.ItemId) > 1) },
				["promoter"] = new JsonObject { ["total"] = player.Specials.Sum(s => s.Count) },
				["skill"] = new JsonObject { ["total"] = items.Count(i => i.SkillLevel < 20) }
			};
		}

		JsonObject Deck(Player player, int type)
		{
			Item weapon = player.Equipped(1);
			Item ability = player.Equipped(2);
			JsonObject deck = new JsonObject
			{
				["type"] = type,
				["deckId"] = player.Decks.ContainsKey(type) ? player.Decks[type] : 1,
				["deckPageUrl"] = Json.Escape("equipment/deck?type=" + type),
				["totalAtk"] = player.AtkTotal,
				["totalDef"] = player.DefTotal
			};
			if (weapon != null)
			{
				deck["weaponInfo"] = new JsonObject { ["weaponId"] = weapon.Def.ItemId, ["type"] = weapon.Def.WeaponType, ["atk"] = weapon.Atk, ["def"] = weapon.DefValue, ["iconPattern"] = Json.IconWeapon, ["iconFileName"] = "w_" + weapon.Def.ItemId + ".png", ["bonusParam"] = weapon.BonusPercent, ["attribute"] = weapon.Def.Attribute };
			}
			if (ability != null)
			{
				deck["abilityInfo"] = new JsonObject { ["abilityId"] = ability.Def.ItemId, ["atk"] = ability.Atk, ["def"] = ability.DefValue, ["iconPattern"] = Json.IconAbility, ["iconFileName"] = "a_" + ability.Def.ItemId + ".png", ["bonusParam"] = ability.BonusPercent, ["attribute"] = ability.Def.Attribute };
			}
			return deck;
		}

		JsonObject EquipmentInfo(Player player)
		{
			return new JsonObject
			{
				["deckList"] = Json.Indexed("deck", player.Decks.Keys.Select(t => (JsonNode)Deck(player, t))),
				["typeInfo"] = Json.Indexed("type", player.Decks.Select(p => (JsonNode)new JsonObject { ["type"] = p.Key, ["deckId"] = p.Value }))
			};
		}

		JsonObject UserMenu(ApiRequest request)
		{
			Player player = request.Player;
			JsonObject itemInfo = Json.Indexed("index", player.Specials.Select(s => (JsonNode)new JsonObject { ["name"] = s.Name, ["iconPattern"] = Json.IconItem, ["iconFileName"] = "s_" + s.ItemId + ".png", ["count"] = s.Count }));
			itemInfo["gold"] = player.Gold;
			return new JsonObject
			{
				["userMenuInfo"] = new JsonObject
				{
					["itemInfo"] = itemInfo,
					["boostInfo"] = new JsonObject
					{
						["weaponItemInfo"] = ItemInfo(player, 1),
						["abilityItemInfo"] = ItemInfo(player, 2),
						["eggInfo"] = new JsonObject { ["weaponCount"] = 0, ["abilityCount"] = 0 }
					},
					["equipmentInfo"] = EquipmentInfo(player)
				}
			};
		}

		JsonObject ChangeDeck(ApiRequest request)
		{
			Player player = request.Player;
			int type = request.Int("deckType", -1);
			int deckId = request.Int("deckId", 0);
			if (!player.Decks.ContainsKey(type) || deckId < 1 || deckId > 3)
			{
				return Json.Error(400);
			}
			player.Decks[type] = deckId;
			return new JsonObject { ["equipmentInfo"] = EquipmentInfo(player) };
		}

		// The boot camp home: the native home's blocks plus the camp's quest, ranking, tickets and equipment; its view
		// (homeInfo) and members come from view-info and members-info.
		JsonObject BootCampInit(ApiRequest request)
		{
			Player player = request.Player;
			Boss boss = player.Bosses.LastOrDefault(b => b.Hp > 0);
			long dp = 100L * player.Stat("quest_clear") + 50L * player.Stat("raid_win");
			JsonObject tickets = new JsonObject { ["ticket0"] = new JsonObject { ["name"] = "Premium Ticket", ["iconPattern"] = Json.IconItem, ["iconFileName"] = "ticket.png", ["count"] = player.Keys } };
			// The equipped weapon (index0) and ability (index1).
			JsonObject equipment = new JsonObject();
			foreach (int itemType in new[] { 1, 2 })
			{
				Item item = player.Equipped(itemType);
				if (item != null)
				{
					equipment["index" + equipment.Count] = new JsonObject { ["name"] = item.Def.Name, ["itemType"] = itemType, ["nowExp"] = item.Exp, ["maxExp"] = item.ExpMax, ["level"] = 1 + item.EvolutionCount, ["atk"] = item.Atk, ["def"] = item.DefValue, ["iconPattern"] = itemType == 1 ? Json.IconWeapon : Json.IconAbility, ["iconFileName"] = (itemType == 1 ? "w_" : "a_") + item.Def.ItemId + ".png", ["bonusParam"] = item.BonusPercent, ["attribute"] = item.Def.Attribute };
				}
			}
			return new JsonObject
			{
				["myselfInfo"] = Json.HomeMember(player, state),
				["missionInfo"] = Missions(player, state.Catalog.CampMissions),
				["partyInfo"] = PartyInfo(player),
				["premiumGachaInfo"] = new JsonObject { ["bannerImageFullPath"] = Json.Escape("banner/premium.png"), ["ticketInfo"] = tickets },
				["avatarGachaInfo"] = new JsonObject { ["bannerImageFullPath"] = Json.Escape("banner/avatar.png"), ["ticketInfo"] = tickets.DeepClone() },
				["questInfo"] = new JsonObject
				{
					["oldRankNumber"] = 10,
					["nowRankNumber"] = Math.Max(1, 10 - player.Stat("quest_clear")),
					["oldRankLevel"] = 1,
					["nowRankLevel"] = 1 + player.Stat("quest_clear") / 3,
					["dp"] = dp.ToString(),
					["floorCount"] = player.ClearedQuests.Count,
					["normalBossCount"] = player.Bosses.Count(b => b.Hp > 0),
					["myselfBossSerialId"] = boss != null ? boss.SerialId : -1,
					["myselfBossModelId"] = boss != null ? boss.ModelId : -1
				},
				["rankingInfo"] = new JsonObject
				{
					["upperOneUserInfo"] = new JsonObject { ["userId"] = "2002", ["userName"] = "Borg", ["dp"] = (dp + 150).ToString() },
					["underOneUserInfo"] = new JsonObject { ["userId"] = "2003", ["userName"] = "Cyra", ["dp"] = Math.Max(0, dp - 150).ToString() }
				},
				["jobInfo"] = new JsonObject { ["nextJobItemLevel"] = 5, ["nextJobPercent"] = Math.Min(100, 20 * player.Stat("quest_clear")), ["bonusItems"] = new JsonObject() },
				["equipmentInfo"] = equipment,
				["linkAppcommandInfo"] = new JsonObject
				{
					["presentBox"] = Page("/present"),
					["premiumGacha"] = Page("/gacha/premium"),
					["avatarGacha"] = Page("/gacha/avatar"),
					["ranking"] = Page("/boot-camp_home/ranking"),
					["bonusList"] = Page("/boot-camp_home/bonus-list")
				}
			};
		}
	}
}
