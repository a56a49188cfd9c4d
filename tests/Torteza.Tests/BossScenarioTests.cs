/*
 * Feeds a boss fight reply, parsed by MiniJSON, into BossScenarioInfo's Load, then reads the
 * result back by reflection through Get, Map, Target and Fields. Each expected array follows the
 * order of its actions or targets, so a parse that reorders them fails.
 */
using System;
using System.Collections;
using System.Reflection;
using Torteza.ea;
using Xunit;

namespace Torteza.Tests
{
	// The fight reply that the quest boss, the raid boss and the tyrant all play: scenario{"1".."N"}, one action each.
	public class BossScenarioTests
	{
		[Fact]
		public void ActionsAndTargetsAreReadInOrderAndOnlyADefeatedMonsterWins()
		{
			object info = Load(@"{""scenario"":{
				""1"":{""actor"":0,""targetType"":0,""attackType"":0,""target"":3,""damage"":120,""damageAdditional"":12,""damageType"":1,""targetHp"":880,""targetHpPercent"":88,""defeated"":false},
				""2"":{""actor"":3,""targetType"":1,""attackType"":2,""targets"":{
					""index0"":{""target"":0,""damage"":300,""damageType"":0,""targetHp"":0,""targetHpPercent"":0,""defeated"":true},
					""index1"":{""target"":1,""damage"":90,""damageType"":2,""targetHp"":360,""targetHpPercent"":40,""defeated"":false}}},
				""3"":{""actor"":1,""targetType"":0,""attackType"":1,""target"":3,""damage"":880,""damageType"":0,""targetHp"":0,""targetHpPercent"":0,""defeated"":true}}}");

			Array actions = (Array)Get(info, "ActionInfo");
			Assert.Equal(3, actions.Length);
			Assert.Equal(new object[] { CharacterID.player1, CharacterID.enemy1, CharacterID.player2 }, Map(actions, a => Get(a, "ActorID")));
			Assert.Equal(new object[] { AttackType.weapon, AttackType.breath, AttackType.ability }, Map(actions, a => Get(a, "ActionType")));
			// A targetType 1 action reads its targets dictionary, which has two entries here; the
			// other two actions hold a single target.
			Assert.Equal(new object[] { 1, 2, 1 }, Map(actions, a => Get(a, "CountTarget")));

			// Target 3 comes back as enemy1, damageAdditional 12 becomes BonusDamagePoint, and
			// targetHpPercent 88 becomes 0.88f.
			Assert.Equal(new object[] { CharacterID.enemy1, 120, 12, 1, 880, 0.88f, false }, Fields(Target(actions, 0, 0)));
			// a breath on all: each target as it is listed, the HP bar as a fraction
			Assert.Equal(new object[] { CharacterID.player1, 300, 0, 0, 0, 0f, true }, Fields(Target(actions, 1, 0)));
			// This target lists no damageAdditional, so BonusDamagePoint reads 0, and its 40
			// percent becomes 0.4f.
			Assert.Equal(new object[] { CharacterID.player2, 90, 0, 2, 360, 0.4f, false }, Fields(Target(actions, 1, 1)));
			// The third action defeats target 3, which maps to enemy1, so the fight counts as won.
			Assert.True((bool)Get(info, "IsResultWin"));

			// a party beaten, or a fight with no action, is lost
			Assert.False((bool)Get(Load(@"{""scenario"":{""1"":{""actor"":3,""targetType"":0,""attackType"":0,""target"":0,""damage"":999,""targetHp"":0,""defeated"":true}}}"), "IsResultWin"));
			// An empty scenario has no action at all, so it reads as lost.
			Assert.False((bool)Get(Load(@"{""scenario"":{}}"), "IsResultWin"));
		}

		static object Load(string json)
		{
			// The type is found by name in the assembly that holds CharacterID; the true flag
			// makes a missing type throw instead of giving null.
			Type type = typeof(CharacterID).Assembly.GetType("Torteza.ea.BossScenarioInfo", true);
			object info = Activator.CreateInstance(type);
			type.GetMethod("Load").Invoke(info, new object[] { (IDictionary)MiniJSON.Json.Deserialize(json) });
			return info;
		}

		static object Target(Array actions, int action, int target)
		{
			return ((Array)Get(actions.GetValue(action), "TargetInfo")).GetValue(target);
		}

		static object[] Fields(object target)
		{
			return Map(new[] { "TargetID", "DamagePoint", "BonusDamagePoint", "DamageType", "Hp", "HpPercent", "Defeated" }, name => Get(target, (string)name));
		}

		static object[] Map(IEnumerable items, Func<object, object> select)
		{
			ArrayList list = new ArrayList();
			foreach (object item in items)
			{
				list.Add(select(item));
			}
			return list.ToArray();
		}

		static object Get(object target, string name)
		{
			// Non-public instance properties are found too; an unknown name gives a null property,
			// which throws on GetValue.
			return target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}
	}
}
