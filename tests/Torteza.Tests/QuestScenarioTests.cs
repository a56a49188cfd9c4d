/*
 * Feeds quest step replies, written as JSON strings, through MiniJSON and then, by reflection,
 * through the parse method of the QuestScenario type, and checks the ResultPack it returns. The
 * first test covers one step of each kind and what the pack derives from them; the second checks
 * the fallbacks when fields are missing. Members that Result does not expose are read by name
 * through Get, as a property first and as a field otherwise.
 */
using System;
using System.Collections;
using System.Reflection;
using Torteza.ea;
using Torteza.ea.QuestResult;
using Xunit;

namespace Torteza.Tests
{
	// The scenario of a quest step (the execute reply) as QuestScenario reads it: questInfo and questResults.indexN.
	public class QuestScenarioTests
	{
		/// <summary>
		/// Eight steps in index order; the result array keeps that order, so the assertions below
		/// address each step by its index.
		/// </summary>
		const string Scenario = @"{""resultCode"":1,
			""questInfo"":{""questId"":""12"",""questEtherCount"":500,""isApperanceBoss"":1,""mapModelId"":9003},
			""questResults"":{
				""index0"":{""eventType"":3,""treasureType"":2,""cnt"":3,""keyCnt"":1},
				""index1"":{""eventType"":4,""bossType"":2,""gateModelId"":6002,""gateModelColor"":1,""enableNextQuest"":false},
				""index2"":{""eventType"":1,""monsterModelId"":1052,""monsterScale"":1.5,""monsterColor"":2,
					""addProgress"":25,""subHp"":3,""addExp"":10,""addGameMoney"":50,""addPoint"":5,""pointType"":1,
					""finishEvents"":{""index0"":1,""index1"":4},
					""potions"":{""1"":{""id"":21,""name"":""Stamina Potion"",""cnt"":2,""availableCnt"":0},""2"":{""id"":22,""name"":""Elixir"",""cnt"":1,""availableCnt"":1}}},
				""index3"":{""eventType"":5,""bossItemType"":5,""bossItemName"":""Ether"",""addEther"":30},
				""index4"":{""eventType"":6,""partyMemberInfo"":{""userId"":2001}},
				""index5"":{""eventType"":7,""monsterModelId"":7001,""monsterScale"":2.0,""monsterColor"":2},
				""index6"":{""eventType"":1002,""bossItemType"":2,""bossItemName"":""Fairy Stone""},
				""index7"":{""eventType"":1,""monsterModelId"":1053,""addPoint"":1,""finishEvents"":{""index0"":2}}}}";

		[Fact]
		public void EachStepKindIsReadAndTheModelsToLoadFollowFromThem()
		{
			ResultPack pack = Parse(Scenario);

			Assert.Equal("12", pack.questId);
			// No questPointCount is sent here, so the pack keeps -1; the second test sends 0 and
			// reads 0.
			Assert.Equal(-1, pack.questPointCount);
			Assert.Equal(500L, pack.questEtherCount);
			Assert.True(pack.isApperanceBoss);
			Assert.Equal(9003, pack.mapInfo.mapModelId);
			// The eventType values map to step classes as 3 Treasure, 4 RaidBoss, 1 Enemy, 5
			// RaidBossItem, 6 PartyMember and 7 AreaBoss, and 1002 also yields a RaidBossItem.
			Assert.Equal(new[] { "Treasure", "RaidBoss", "Enemy", "RaidBossItem", "PartyMember", "AreaBoss", "RaidBossItem", "Enemy" },
				Array.ConvertAll(pack.result, r => r.GetType().Name));

			// treasure: the chest model in the colour of its type, with its count
			Assert.Equal(6000, pack.treasureInfo.monsterModelId);
			// treasureType 2 gives colour 1 here, and treasureType 3 gives colour 2 in the second
			// test.
			Assert.Equal(1, pack.treasureInfo.colorId);
			Assert.Equal(3, pack.treasureNum);
			Assert.Equal(1, Get(pack.result[0], "keyCnt"));
			// raid boss pop: the gate
			RaidBoss gate = (RaidBoss)pack.result[1];
			Assert.Equal(2, gate.bossType);
			Assert.False(gate.enableNextQuest);
			Assert.Equal(6002, pack.raidGateInfo.monsterModelId);
			Assert.Equal(1, pack.raidGateInfo.colorId);

			// enemy in HP shortage: progress, and every potion offered (keys "1".."N")
			Result enemy = pack.result[2];
			Assert.Equal(new[] { 25, 3, 10, 50, 5, 1 }, new[] { enemy.addProgress, enemy.subHp, enemy.addExp, enemy.addGameMoney, enemy.addPoint, enemy.pointType });
			// finishEvents arrive as an object keyed index0, index1 and come out as an int array
			// in that order.
			Assert.Equal(new[] { 1, 4 }, (int[])Get(enemy, "finishEvents"));
			Array potions = (Array)Get(enemy, "potions");
			Assert.Equal(2, potions.Length);
			Assert.Equal(new object[] { 21, "Stamina Potion", 0 }, new[] { Get(potions.GetValue(0), "id"), Get(potions.GetValue(0), "name"), Get(potions.GetValue(0), "availableCnt") });
			Assert.Equal(new object[] { 22, "Elixir", 1 }, new[] { Get(potions.GetValue(1), "id"), Get(potions.GetValue(1), "name"), Get(potions.GetValue(1), "availableCnt") });

			// boss item (ether) then the seamless fairy stone: the pot shows the last, the ether stays for the page
			Assert.Equal(30, ((RaidBossItem)pack.result[3]).addEther);
			Assert.Equal(30, pack.questEtherAdd);
			Assert.Equal("setParams(30)", pack.GetPotEtherJS());
			Assert.Equal(1078, pack.magicPotInfo.monsterModelId);
			Assert.Equal(1, pack.magicPotInfo.colorId);
			Assert.Equal(2, ((RaidBossItem)pack.result[6]).bossItemType);
			// MiniJSON reads whole numbers as long, so userId is compared with 2001L rather than
			// an int.
			Assert.Equal(2001L, pack.partyMemberInfo["userId"]);
			// The area boss model, colour and scale come from step 5, yet monsterInfo[5] below
			// stays null.
			Assert.Equal(7001, pack.areaBossInfo.monsterModelId);
			Assert.Equal(2, pack.areaBossInfo.colorId);
			Assert.Equal(2f, pack.areaBossInfo.scale);

			// a model for each step that shows a monster, none for the rest; the last enemy clears the quest
			Assert.Equal(new[] { false, false, true, false, false, false, false, true }, Array.ConvertAll(pack.monsterInfo, m => m != null));
			Assert.Equal(1052, pack.monsterInfo[2].monsterModelId);
			Assert.Equal(1.5f, pack.monsterInfo[2].scale);
			Assert.Equal(2, pack.monsterInfo[2].colorId);
			// The last step is an enemy whose finish events hold 2, and the flag is set; in the
			// second test the last enemy holds 3, or no finish events at all, and the flag stays
			// false.
			Assert.True(pack.hasQuestClearEvent);
		}

		[Fact]
		public void PotionsAreReadOnlyInHpShortageAndAQuestWithoutIdOrClearKeepsTheDefaults()
		{
			ResultPack pack = Parse(@"{""questInfo"":{""questPointCount"":0},""questResults"":{
				""index0"":{""eventType"":1,""monsterModelId"":1052,""finishEvents"":{""index0"":1},""potions"":{""1"":{""id"":21}}},
				""index1"":{""eventType"":1000,""treasureType"":3,""cnt"":2},
				""index2"":{""eventType"":1,""finishEvents"":{""index0"":3}}}}");

			// questId, questEtherCount and isApperanceBoss are absent and fall back to empty, -1
			// and false, and mapModelId falls back to 9001.
			Assert.Equal(string.Empty, pack.questId);
			Assert.Equal(0, pack.questPointCount);
			Assert.Equal(-1L, pack.questEtherCount);
			Assert.False(pack.isApperanceBoss);
			Assert.Equal(9001, pack.mapInfo.mapModelId);
			// Potions are sent for this enemy, but with finish event 1 alone and no 4 they are not
			// read.
			Assert.Null(Get(pack.result[0], "potions"));
			Assert.Equal(0, pack.result[0].addProgress);
			// eventType 1000 yields a step with isSeamless set, and its treasureType and cnt still
			// fill treasureInfo and treasureNum.
			Assert.True((bool)Get(pack.result[1], "isSeamless"));
			Assert.Equal(2, pack.treasureInfo.colorId);
			Assert.Equal(2, pack.treasureNum);
			// an enemy step without a model id gets the default monster
			Assert.Equal(1000, pack.monsterInfo[2].monsterModelId);
			Assert.Null(pack.monsterInfo[1]);
			Assert.False(pack.hasQuestClearEvent);
			// a last enemy sent without finish events
			Assert.False(Parse(@"{""questInfo"":{},""questResults"":{""index0"":{""eventType"":1}}}").hasQuestClearEvent);
		}

		static ResultPack Parse(string json)
		{
			// With throwOnError set, a missing type throws here instead of returning null.
			Type scenario = typeof(ResultPack).Assembly.GetType("Torteza.ea.QuestScenario", true);
			IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(json);
			// The parser is built with its parameterless constructor; an exception thrown inside
			// parse surfaces wrapped in a TargetInvocationException.
			return (ResultPack)scenario.GetMethod("parse").Invoke(Activator.CreateInstance(scenario), new object[] { data });
		}

		static object Get(object target, string name)
		{
			PropertyInfo property = target.GetType().GetProperty(name);
			// A member that is neither a property nor a field makes GetField return null, and the
			// GetValue call then throws and fails the test.
			return property != null ? property.GetValue(target) : target.GetType().GetField(name).GetValue(target);
		}
	}
}
