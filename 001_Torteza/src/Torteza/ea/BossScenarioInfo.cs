/*
 * Turns a MiniJSON scenario dictionary into an array of BossActionInfo, one per step, each holding
 * its parsed targets. Static helpers map character IDs to player or monster, and IsResultWin scans
 * the parsed actions for a defeated monster.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torteza.ea
{
	internal class BossScenarioInfo
	{
		public BossScenarioInfo()
		{
		}

		/// <summary>
		/// Steps are read under the keys "1" through Count, in that order. Single-target actions
		/// read their target fields from the action itself. Actions that target all read "targets"
		/// under the keys "index0" onward. Any other target type, or a missing "targets", leaves
		/// the action with an empty target array.
		/// </summary>
		public void Load( IDictionary miniJson)
		{
			List<BossActionInfo> actionList = new List<BossActionInfo>();
			IDictionary scenario = (IDictionary)miniJson["scenario"];
			for( int i=0; i<scenario.Count; ++i)
			{
				IDictionary action = (IDictionary)scenario[(i+1).ToString()];
				// Missing fields fall back to an invalid actor, a single target and a weapon
				// attack.
				CharacterID actorID = JsonAccessor.TryGetEnumJ<CharacterID>( action, "actor", CharacterID.invalid);
				TargetType targetType = JsonAccessor.TryGetEnumJ<TargetType>( action, "targetType", TargetType.single);
				AttackType atkType = JsonAccessor.TryGetEnumJ<AttackType>( action, "attackType", AttackType.weapon);
				BossActionInfo actionInfo = new BossActionInfo( actorID, atkType, targetType);
				
				List<ActionTargetInfo> targetList = new List<ActionTargetInfo>();
				if( targetType == TargetType.single)
				{
					ActionTargetInfo target = ParseTargetInfo( action);
					targetList.Add( target);
				}
				if( targetType == TargetType.all)
				{
					IDictionary targets = action["targets"] as IDictionary;
					if( targets != null)
					{
						for( int j=0; j<targets.Count; ++j)
						{
							IDictionary details = targets["index" + j] as IDictionary;
							ActionTargetInfo target = ParseTargetInfo( details);
							targetList.Add( target);
						}
					}
				}
				actionInfo.TargetInfo = targetList.ToArray();
				
				actionList.Add( actionInfo);
			}
			ActionInfo = actionList.ToArray();
		}
		
		private ActionTargetInfo ParseTargetInfo( IDictionary data)
		{
			CharacterID charaID = JsonAccessor.TryGetEnumJ<CharacterID>( data, "target", CharacterID.invalid);
			int damage = JsonAccessor.TryGetValueJ( data, "damage", 0);
			int damageType = JsonAccessor.TryGetValueJ( data, "damageType", 0);
			int damageAdd = JsonAccessor.TryGetValueJ( data, "damageAdditional", 0);
			int hp = JsonAccessor.TryGetValueJ( data, "targetHp", 0);
			float hpPercent = JsonAccessor.TryGetValueJ( data, "targetHpPercent", 0f);
			bool defeated = JsonAccessor.TryGetValueJ( data, "defeated", false);
			// The array order matches ActionTargetInfo's index constants. The percentage is turned
			// into a fraction: 40 becomes 0.4.
			ActionTargetInfo targetInfo = new ActionTargetInfo( charaID, defeated, new int[]{ damage, damageAdd, damageType}, hp, hpPercent/100f);
			
			return targetInfo;
		}

		public BossActionInfo[] ActionInfo
		{
			get;
			set;
		}
		
		public int CountAction
		{
			get { return ActionInfo == null ? 0 : ActionInfo.Length; }
		}
		
		/// <summary>
		/// サーバ定義のキャラクタIDから、クライアント用の引数に変換する
		/// </summary>
		/// <returns>クライアント用の引数</returns>
		public static CharacterID ToCharacterID( int serverCharaID)
		{
			return (CharacterID)serverCharaID;
		}
		
		/// <summary>
		/// enemy1 maps to -1; any other ID maps to its enum value.
		/// </summary>
		public static int ToPlayerIndex( CharacterID id)
		{
			return id == CharacterID.enemy1 ? -1 : (int)id;
		}
		
		/// <summary>
		/// Any ID other than enemy1 counts as a player, including invalid.
		/// </summary>
		public static bool IsPlayer( CharacterID id)
		{
			return id != CharacterID.enemy1;
		}
		
		public static bool IsMonster( CharacterID id)
		{
			return id == CharacterID.enemy1;
		}
		
		/// <summary>
		/// True as soon as any target of any action is a defeated enemy1. An empty scenario returns
		/// false.
		/// </summary>
		public bool IsResultWin
		{
			get
			{
				if( CountAction == 0)
				{
					return false;
				}
				
				foreach( BossActionInfo action in ActionInfo)
				{
					if( action.CountTarget > 0)
					{
						foreach( ActionTargetInfo target in action.TargetInfo)
						{
							if( target.Defeated && IsMonster( target.TargetID))
							{
								return true;
							}
						}
					}
				}
				
				return false;
			}
		}
	}
}
