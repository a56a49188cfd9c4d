/*
 * Holds the shared table of attack, ability and monster action configs and the static helpers that
 * look entries up and place effects for them. Find matches on effect ID, color and type,
 * FindByActionID goes through a dictionary cache built lazily from the same table, and
 * getWeaponEffectConfig maps a weapon type and combo step onto an ActionID before filling in scale
 * and scaleR from rarity. Each successful lookup returns a newly constructed ActionConfig. The
 * wrapper builders take a scale or such a config, create an empty GameObject under a given parent,
 * and size and offset it by weapon type.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
namespace Torteza.ea
{
	public partial class AbilityInfo
	{
		/// <summary>
		/// These are the same four values Find takes as arguments. Find matches the first three
		/// against a table entry and uses rarity only to set the scale.
		/// </summary>
		public int effectId{ get; set;}
		public int color{ get; set;}
		public int type{ get; set;}
		public int rarity{ get; set;}
		/// <summary>
		/// Array.Find searches linearly and returns the first entry in actions whose ID, color and
		/// type all match. Rarity plays no part in the match, and no match gives null. On a hit, a
		/// new ActionConfig built from the entry is returned rather than the entry itself, and the
		/// scale is assigned to that new object.
		/// </summary>
		public static ActionConfig Find(int effectId, int color, int type, int rarity)
		{
			ActionConfig ac = System.Array.Find<ActionConfig>(AbilityInfo.actions, delegate(ActionConfig a) {
				return a.ID == effectId && a.color == color && a.type == type;
			});
			if (ac == null) {
				return null;
			}
			ActionConfig config = new ActionConfig(ac);
			// rarity / 3 is integer division, so the scale moves in 0.25 steps every three rarity
			// levels. Rarity 1 or 2 gives 0.25, 3 to 5 gives 0.5, 6 to 8 gives 0.75, and 9 or more
			// clamps to 1. Rarity -3 gives 0.25 + (-1)/4 = 0, the lower clamp edge.
			config.scale = Mathf.Clamp01(0.25f + rarity / 3 / 4f);
			return config;
		}
		
		/// <summary>
		/// Builds an empty child scaled uniformly by scale and raised along local Y by 25.6 * (1 -
		/// scale), so a smaller wrapper sits higher. Scale 1 gives height 0, 0.5 gives 12.8 and 0
		/// gives 25.6. Unlike the other builders, it does not look at the weapon.
		/// </summary>
		public static GameObject createCastEffectWrapperA(string name, Transform parent, float scale)
		{
			GameObject container = new GameObject();
			container.name = name;
			// Assigning transform.parent keeps the world pose, so the local position, rotation and
			// scale are set only after parenting. Values set before it would be reinterpreted when
			// the parent changes.
			container.transform.parent = parent;
			container.transform.localPosition = new Vector3(0, 25.6f * (1 - scale), 0);
			container.transform.localRotation = Quaternion.identity;
			container.transform.localScale = new Vector3(scale, scale, scale);
			
			return container;
		}
		/// <summary>
		/// For a gun, the offset (-4.29, -22.1, -27) is multiplied by scale and the size becomes 1
		/// + scale on every axis, so scale 0.5 gives position (-2.145, -11.05, -13.5) and size 1.5.
		/// A spear keeps unit size at the origin whatever scale is. Every other type grows by 1 +
		/// scale on X and Z only, with Y left at 1.
		/// </summary>
		public static GameObject createCastEffectWrapper(string name, Transform parent, float scale, WeaponObject weapon)
		{
			GameObject container = new GameObject();
			container.name = name;
			container.transform.parent = parent;
			// The origin is the default, and only the gun branch moves it.
			container.transform.localPosition = Vector3.zero;
			container.transform.localRotation = Quaternion.identity;
			
			if (weapon.Type == WeaponObject.Types.Gun) {
				container.transform.localPosition = new Vector3(-4.29f, -22.1f, -27f) * scale;
				container.transform.localScale = new Vector3(1 + scale, 1 + scale, 1 + scale);
			} else if (weapon.Type == WeaponObject.Types.Spear) {
				container.transform.localScale = Vector3.one;
			} else {
				container.transform.localScale = new Vector3(1 + scale, 1, 1 + scale);
			}
			return container;
		}
		/// <summary>
		/// Guns get a uniform size of 0.5 + scale and an offset proportional to scale - 0.5. Scale
		/// 0.5 therefore leaves the wrapper at the origin, and scale 1 moves it to (0, -6.9, -4.77)
		/// with size 1.5 before the final factor. Other weapons ignore scale and take their size
		/// from the weapon's mesh bounds.
		/// </summary>
		public static GameObject createCastEffectWrapperR(string name, Transform parent, float scale, WeaponObject weapon)
		{
			GameObject container = new GameObject();
			container.name = name;
			container.transform.parent = parent;
			container.transform.localPosition = Vector3.zero;
			container.transform.localRotation = Quaternion.identity;
			

			if (weapon.Type == WeaponObject.Types.Gun) {
				container.transform.localScale = new Vector3(0.5f + scale, 0.5f + scale, 0.5f + scale);
				container.transform.localPosition = new Vector3(0, (scale - 0.5f) * -13.8f, (scale - 0.5f) * -9.54f);
			} else {
				// This requires weapon.obj to hold a MeshFilter with a shared mesh on itself or a
				// child, and the first one found is used. X and Z become 1 plus the bounds size
				// over 20 and 15. Y is the bounds height over 35.505 with no 1 added, so a mesh of
				// size (10, 35.505, 15) gives (1.5, 1, 2).
				MeshFilter mf = weapon.obj.GetComponentInChildren<MeshFilter>();
				container.transform.localScale = new Vector3(1 + mf.sharedMesh.bounds.size.x / 20f, mf.sharedMesh.bounds.size.y / 35.505f, 1 + mf.sharedMesh.bounds.size.z / 15f);
			}

			// The 0.75 factor applies after either branch, so the gun size 1.5 ends at 1.125 and
			// the mesh result (1.5, 1, 2) ends at (1.125, 0.75, 1.5).
			container.transform.localScale *= 0.75f;

			return container;
		}
		/// <summary>
		/// Sized by the config's scaleR rather than scale, and every type gets a uniform size of
		/// 0.5 + scaleR. The offset then depends on the weapon. For gun, punch and the default
		/// branch it is a fixed vector times (scaleR - 0.5), so at scaleR 0.5 those wrappers sit at
		/// the parent's origin. scaleR 0 gives size 0.5 and shifts the offset the opposite way.
		/// </summary>
		public static GameObject createImpactEffectWrapperR(string name, Transform parent, ActionConfig ac, WeaponObject weapon)
		{
			float scale = ac.scaleR;
			
			GameObject container = new GameObject();
			container.name = name;
			container.transform.parent = parent;
			container.transform.localPosition = Vector3.zero;
			container.transform.localRotation = Quaternion.identity;
			
			container.transform.localScale = new Vector3(0.5f + scale, 0.5f + scale, 0.5f + scale);
			
			if (weapon.Type == WeaponObject.Types.Gun) {
				// scaleR 1 gives roughly (-2.08, -10.60, -11.99).
				container.transform.localPosition = new Vector3(-4.165272f * (scale - 0.5f), -21.19281f * (scale - 0.5f), -23.97999f * (scale - 0.5f));
			} else if (weapon.Type == WeaponObject.Types.Wand || weapon.Type == WeaponObject.Types.Mace) {
				// Wand and mace keep a constant 32 on Z. scaleR 0.5 gives (0, 0, 32) and scaleR 1
				// gives (0, -16, 0).
				container.transform.localPosition = new Vector3(0, -32f * (scale - 0.5f), 32 - 64f * (scale - 0.5f));
			} else if (weapon.Type == WeaponObject.Types.Punch) {
				// scaleR 1 gives (0, -6.5, -32.5), and scaleR 0.5 gives the origin.
				container.transform.localPosition = new Vector3(0, -13f * (scale - 0.5f), -65f * (scale - 0.5f));
			} else if (weapon.Type == WeaponObject.Types.Spear) {
				Vector3 pos = Vector3.zero;
				Quaternion rot = Quaternion.identity;
				// The spear ignores scaleR for placement and takes its position and rotation
				// straight from the config's R adjustments. Its size still follows 0.5 + scaleR
				// from above. This is the only branch that overwrites the identity rotation set
				// earlier.
				getImpactEffectWrapperAdjustmentR(ac, out pos, out rot);
				container.transform.localPosition = pos;
				container.transform.localRotation = rot;
			} else {
				// Every type not matched above is offset along Z only. scaleR 1 gives about (0, 0,
				// -13.18).
				container.transform.localPosition = new Vector3(0, 0, -26.36606f * (scale - 0.5f));
			}
			return container;
		}
		/// <summary>
		/// Position and rotation of an impact wrapper as set on the action entry (the R
		/// adjustments).
		/// </summary>
		private static void getImpactEffectWrapperAdjustmentR(ActionConfig ac, out Vector3 pos, out Quaternion rot)
		{
			pos = ac.positionAdjustmentR;
			rot = ac.rotationAdjustmentR;
		}
		/// <summary>
		/// Values run consecutively from 900000. The five player attack groups take three each
		/// (900000 to 900014) and the two monster groups take six each (900015 to 900026).
		/// getWeaponEffectConfig adds a step to the hard-coded group starts 900000, 900003, 900006,
		/// 900009 and 900012, so inserting or reordering members moves those lookups onto different
		/// entries.
		/// </summary>
		public enum ActionID : int
		{
			Attack01_01 = 900000,
			Attack01_02,
			Attack01_03,
			Attack02_01,
			Attack02_02,
			Attack02_03,
			Attack03_01,
			Attack03_02,
			Attack03_03,
			Attack04_01,
			Attack04_02,
			Attack04_03,
			Attack05_01,
			Attack05_02,
			Attack05_03,
			MonsAttack1_0,
			MonsAttack1_1,
			MonsAttack1_2,
			MonsAttack1_3,
			MonsAttack1_4,
			MonsAttack1_5,
			MonsAttack2_0,
			MonsAttack2_1,
			MonsAttack2_2,
			MonsAttack2_3,
			MonsAttack2_4,
			MonsAttack2_5
		}
		/// <summary>
		/// Shared table read by Find, which takes the first match on ID, color and type, and by
		/// FindByActionID through the cache below. Entries use several constructor overloads. The
		/// player attack groups are keyed by ActionID, and only the Attack05 entries also get
		/// vectors and a rotation. Ability entries are built from three integers and a character
		/// motion, and monster entries are keyed by ActionID with CntlAudio.SE_ID.none as their
		/// second sound.
		/// </summary>
		private static ActionConfig[] actions = {
			new ActionConfig(ActionID.Attack01_01, "Attack01", "effect_a_0001_01", string.Empty, "effect_h_0001", "effect_a_1101_01", "effect_a_1201_01", CntlAudio.SE_ID.HIT_SLASH, CntlAudio.SE_ID.HIT_SLASH_R),
			new ActionConfig(ActionID.Attack01_02, "Attack02", "effect_a_0001_02", string.Empty, "effect_h_0001", "effect_a_1101_01", "effect_a_1201_01", CntlAudio.SE_ID.HIT_SLASH, CntlAudio.SE_ID.HIT_SLASH_R),
			new ActionConfig(ActionID.Attack01_03, "Attack03", "effect_a_0001_03", string.Empty, "effect_h_0001", "effect_a_1101_01", "effect_a_1201_01", CntlAudio.SE_ID.HIT_SLASH, CntlAudio.SE_ID.HIT_SLASH_R),
			
			new ActionConfig(ActionID.Attack02_01, "Attack01", "effect_a_0002_01", string.Empty, "effect_h_0001", "effect_a_1102_01", "effect_a_1202_01", CntlAudio.SE_ID.HIT_KNOCK, CntlAudio.SE_ID.HIT_KNOCK_R),
			new ActionConfig(ActionID.Attack02_02, "Attack02", "effect_a_0002_02", string.Empty, "effect_h_0001", "effect_a_1102_01", "effect_a_1202_01", CntlAudio.SE_ID.HIT_KNOCK, CntlAudio.SE_ID.HIT_KNOCK_R),
			new ActionConfig(ActionID.Attack02_03, "Attack03", "effect_a_0002_03", string.Empty, "effect_h_0001", "effect_a_1102_01", "effect_a_1202_01", CntlAudio.SE_ID.HIT_KNOCK, CntlAudio.SE_ID.HIT_KNOCK_R),

			new ActionConfig(ActionID.Attack03_01, "Attack01", "effect_a_0003_01", string.Empty, "effect_h_0001", "effect_a_1103_01", "effect_a_1203_01", CntlAudio.SE_ID.HIT_SHOOT, CntlAudio.SE_ID.HIT_SHOOT_R),
			new ActionConfig(ActionID.Attack03_02, "Attack02", "effect_a_0003_02", string.Empty, "effect_h_0001", "effect_a_1103_01", "effect_a_1203_01", CntlAudio.SE_ID.HIT_SHOOT, CntlAudio.SE_ID.HIT_SHOOT_R),
			new ActionConfig(ActionID.Attack03_03, "Attack03", "effect_a_0003_03", string.Empty, "effect_h_0001", "effect_a_1103_01", "effect_a_1203_01", CntlAudio.SE_ID.HIT_SHOOT, CntlAudio.SE_ID.HIT_SHOOT_R),
			
			new ActionConfig(ActionID.Attack04_01, "Attack01", "effect_a_0004_01", string.Empty, "effect_h_0001", string.Empty, "effect_a_1204_01", CntlAudio.SE_ID.HIT_PUNCH, CntlAudio.SE_ID.HIT_PUNCH_R),
			new ActionConfig(ActionID.Attack04_02, "Attack02", "effect_a_0004_02", string.Empty, "effect_h_0001", string.Empty, "effect_a_1204_01", CntlAudio.SE_ID.HIT_PUNCH, CntlAudio.SE_ID.HIT_PUNCH_R),
			new ActionConfig(ActionID.Attack04_03, "Attack03", "effect_a_0004_03", string.Empty, "effect_h_0001", string.Empty, "effect_a_1204_01", CntlAudio.SE_ID.HIT_PUNCH, CntlAudio.SE_ID.HIT_PUNCH_R),

			new ActionConfig(ActionID.Attack05_01, "Attack01", "effect_a_0005_01", string.Empty, "effect_h_0001", string.Empty, "effect_a_1205_01", CntlAudio.SE_ID.HIT_PIERCE, CntlAudio.SE_ID.HIT_PIERCE_R, new Vector3(0, -15f, -57f), new Vector3(1f, 1f, 1f), Vector3.zero, Quaternion.identity),
			new ActionConfig(ActionID.Attack05_02, "Attack02", "effect_a_0005_02", string.Empty, "effect_h_0001", string.Empty, "effect_a_1205_01", CntlAudio.SE_ID.HIT_PIERCE, CntlAudio.SE_ID.HIT_PIERCE_R, new Vector3(0, 0, -57f), new Vector3(1f, 0, 1f), Vector3.zero, Quaternion.identity),
			new ActionConfig(ActionID.Attack05_03, "Attack03", "effect_a_0005_03", string.Empty, "effect_h_0001", string.Empty, "effect_a_1205_01", CntlAudio.SE_ID.HIT_PIERCE, CntlAudio.SE_ID.HIT_PIERCE_R, new Vector3(0, 0, -57f), new Vector3(1f, 1f, 1f), new Vector3(0, 90, 20), Quaternion.Euler(60, 0, 0)),
			
			new ActionConfig(0, 0, 0, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0008_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 1, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0008_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 2, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0008_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 3, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0008_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 4, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0008_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 5, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0008_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire

			new ActionConfig(3, 1, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0003_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 2, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0003_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 3, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0003_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 4, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0003_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 5, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0003_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			
			new ActionConfig(4, 1, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0004_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 2, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0004_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 3, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0004_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 4, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0004_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 5, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0004_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
	
			new ActionConfig(5, 1, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0005_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 2, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0005_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 3, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0005_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 4, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0005_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 5, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0005_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
		
			new ActionConfig(16, 1, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0016_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 2, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0016_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 3, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0016_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 4, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0016_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 5, 1, CharObject.Motions.AttackSkill01, "effect_s_0001", "effect_0016_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark


			new ActionConfig(8, 1, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0008_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 2, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0008_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 3, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0008_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 4, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0008_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 5, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0008_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			
			new ActionConfig(3, 1, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0003_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 2, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0003_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 3, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0003_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 4, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0003_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 5, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0003_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			
			new ActionConfig(4, 1, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0004_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 2, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0004_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 3, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0004_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 4, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0004_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 5, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0004_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			
			new ActionConfig(5, 1, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0005_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 2, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0005_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 3, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0005_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 4, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0005_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 5, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0005_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			
			new ActionConfig(16, 1, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0016_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 2, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0016_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 3, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0016_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 4, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0016_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 5, 2, CharObject.Motions.AttackSkill01, "effect_s_0002", "effect_0016_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark

			new ActionConfig(8, 1, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0008_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 2, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0008_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 3, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0008_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 4, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0008_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			new ActionConfig(8, 5, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0008_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE),//fire
			
			new ActionConfig(3, 1, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0003_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 2, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0003_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 3, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0003_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 4, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0003_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			new ActionConfig(3, 5, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0003_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER),//water
			
			new ActionConfig(4, 1, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0004_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 2, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0004_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 3, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0004_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 4, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0004_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			new ActionConfig(4, 5, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0004_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER),//thunder
			
			new ActionConfig(5, 1, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0005_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 2, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0005_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 3, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0005_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 4, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0005_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			new ActionConfig(5, 5, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0005_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT),//light
			
			new ActionConfig(16, 1, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0016_01", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 2, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0016_02", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 3, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0016_03", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 4, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0016_04", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark
			new ActionConfig(16, 5, 3, CharObject.Motions.AttackSkill01, "effect_s_0003", "effect_0016_05", string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK),//dark 
			new ActionConfig(ActionID.MonsAttack1_0, MonsterObject.Motions.Attack1, string.Empty, "effect_0008_03", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE, CntlAudio.SE_ID.none),//fire
			new ActionConfig(ActionID.MonsAttack1_1, MonsterObject.Motions.Attack1, string.Empty, "effect_0008_03", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE, CntlAudio.SE_ID.none),//fire
			new ActionConfig(ActionID.MonsAttack1_2, MonsterObject.Motions.Attack1, string.Empty, "effect_0003_03", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER, CntlAudio.SE_ID.none),//water
			new ActionConfig(ActionID.MonsAttack1_3, MonsterObject.Motions.Attack1, string.Empty, "effect_0004_03", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER, CntlAudio.SE_ID.none),//thunder
			new ActionConfig(ActionID.MonsAttack1_4, MonsterObject.Motions.Attack1, string.Empty, "effect_0005_03", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT, CntlAudio.SE_ID.none),//light
			new ActionConfig(ActionID.MonsAttack1_5, MonsterObject.Motions.Attack1, string.Empty, "effect_0016_03", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK, CntlAudio.SE_ID.none),//dark
			
			new ActionConfig(ActionID.MonsAttack2_0, MonsterObject.Motions.Attack2, string.Empty, "effect_0008_02", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE, CntlAudio.SE_ID.none),//fire
			new ActionConfig(ActionID.MonsAttack2_1, MonsterObject.Motions.Attack2, string.Empty, "effect_0008_02", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_FIRE, CntlAudio.SE_ID.none),//fire
			new ActionConfig(ActionID.MonsAttack2_2, MonsterObject.Motions.Attack2, string.Empty, "effect_0003_02", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_WATER, CntlAudio.SE_ID.none),//water
			new ActionConfig(ActionID.MonsAttack2_3, MonsterObject.Motions.Attack2, string.Empty, "effect_0004_02", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_THUNDER, CntlAudio.SE_ID.none),//thunder
			new ActionConfig(ActionID.MonsAttack2_4, MonsterObject.Motions.Attack2, string.Empty, "effect_0005_02", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_LIGHT, CntlAudio.SE_ID.none),//light
			new ActionConfig(ActionID.MonsAttack2_5, MonsterObject.Motions.Attack2, string.Empty, "effect_0016_02", "effect_h_0001", string.Empty, string.Empty, CntlAudio.SE_ID.HIT_ABILITY_DARK, CntlAudio.SE_ID.none),//dark
			


		};
	
		/// <summary>
		/// Maps ID to table entry and stays null until the first FindByActionID call fills it from
		/// actions. It is filled by indexer assignment, so entries sharing an ID collapse to the
		/// last one in table order, whereas Find returns the first.
		/// </summary>
		private static Dictionary<int, ActionConfig> actionConfigActionIDHash = null;
		/// <summary>
		/// Picks a player attack entry from the weapon type plus the combo step no, then sets both
		/// scales from rarity. Because no is added to the group's first ID, steps 0 to 2 stay
		/// inside the group, while no 3 on a sword already lands on Attack02_01. The sum must name
		/// an entry in actions, because FindByActionID returns null for an unknown ID. Types
		/// without a case keep Attack01_01 and ignore no.
		/// </summary>
		public static ActionConfig getWeaponEffectConfig(WeaponObject.Types type, int rarity = 1, int no = 0)
		{
			// Both divisions by 2 are integer, so scale steps by 0.5 every two rarity levels.
			// Rarity 1 or 2 gives 0, 3 or 4 gives 0.5, and 5 or more clamps to 1.
			float scale = Mathf.Clamp01((rarity - 1) / 2 / 2f);
			// scaleR starts growing two levels later and is capped at 1.5 instead of 1. Rarity 3
			// or 4 gives 0, 5 or 6 gives 0.5, 7 or 8 gives 1, and 9 or more gives 1.5. Rarity 1
			// computes (-2)/2 = -1, then -0.5, which clamps to 0, and rarity 2 truncates -1/2 to
			// 0.
			float scaleR = Mathf.Clamp((rarity - 3) / 2 / 2f, 0, 1.5f);
			AbilityInfo.ActionID actionID = AbilityInfo.ActionID.Attack01_01;

			switch (type) {
				case (WeaponObject.Types.Sword):
				case (WeaponObject.Types.Dagger):
					actionID = (ActionID)(900000 + no);
					break;
				case (WeaponObject.Types.Mace):
				case (WeaponObject.Types.Wand):
					actionID = (ActionID)(900003 + no);
					break;
				case (WeaponObject.Types.Gun):
					actionID = (ActionID)(900006 + no);
					break;
				case (WeaponObject.Types.Punch):
					actionID = (ActionID)(900009 + no);
					break;
				case (WeaponObject.Types.Spear):
					actionID = (ActionID)(900012 + no);
					break;
				default:
					break;
			}
			// The lookup returns a newly constructed ActionConfig, so the two scales written next
			// go onto that object and not onto the entry in actions.
			ActionConfig ac = FindByActionID((int)actionID);
			ac.scale = scale;
			ac.scaleR = scaleR;
			return ac;
		}

		/// <summary>
		/// The first call builds the cache from every entry in actions, and later calls only read
		/// it. A hit returns a new ActionConfig constructed from the cached entry, so callers that
		/// set fields such as scale change that object rather than the shared entry. An unknown id
		/// returns null.
		/// </summary>
		public static ActionConfig FindByActionID(int id)
		{
			if (actionConfigActionIDHash == null) {
				actionConfigActionIDHash = new Dictionary<int, ActionConfig> ();
				foreach (ActionConfig a in actions) {
					actionConfigActionIDHash[a.ID] = a;
				}
			}
			// Checking ContainsKey first avoids the KeyNotFoundException that the Dictionary
			// indexer throws for a missing key.
			if(actionConfigActionIDHash.ContainsKey(id)){
				return new ActionConfig(actionConfigActionIDHash[id]);
			}
			return null;
		}
	}
}
