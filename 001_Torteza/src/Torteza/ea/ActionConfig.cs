/*
 * Plain data for how one action looks and sounds: its cast motion, the names of its cast, impact
 * and hit effects, and its sound IDs. It also has an R-suffixed set with its own effect names,
 * sound ID, position and rotation adjustments. A copy constructor and a full base constructor
 * exist, and three shorter constructors chain to the base. Fields that no constructor touches keep
 * their defaults: no sound, zero vectors, identity rotation, zero scale.
 */
using UnityEngine;

namespace Torteza.ea
{
	public class ActionConfig
	{
		//==============================================================
		#region Constructor
		public ActionConfig(ActionConfig ac)
		{
			ID = ac.ID;
			color = ac.color;
			type = ac.type;
			attackType = ac.attackType;
			CastMotion = ac.CastMotion;
			CastEffectName = ac.CastEffectName;
			ImpactEffectID = ac.ImpactEffectID;
			ImpactEffectName = ac.ImpactEffectName;
			HitEffectName = ac.HitEffectName;
			
			scale = ac.scale;
			scaleR = ac.scaleR;
			castEffectNameR = ac.castEffectNameR;
			impactEffectNameR = ac.impactEffectNameR;
			seId = ac.seId;
			seId_R = ac.seId_R;
			positionAdjustment = ac.positionAdjustment;
			scaleAdjustment = ac.scaleAdjustment;
			positionAdjustmentR = ac.positionAdjustmentR;
			rotationAdjustmentR = ac.rotationAdjustmentR;
		}
		
		/// <summary>
		/// Sets only the nine core fields. Sound IDs, scales, R names and adjustments keep their
		/// field defaults.
		/// </summary>
		public ActionConfig( int id, int color, int type, AttackType attackType, object castMotion, string castEffectName, int impactEffectID, string impactEffectName, string hitEffectName)
		{
			ID = id;
			this.color = color;
			this.type = type;
			this.attackType = attackType;
			CastMotion = castMotion;
			CastEffectName = castEffectName;
			ImpactEffectID = impactEffectID;
			ImpactEffectName = impactEffectName;
			HitEffectName = hitEffectName;
		}
		
		/// <summary>
		/// Fixes attackType to unknown and ImpactEffectID to -1, and adds only the primary sound
		/// ID.
		/// </summary>
		public ActionConfig( int id, int color, int type, object castMotion, string castEffectName, string impactEffectName, string hitEffectName, CntlAudio.SE_ID seId)
			:this( id, color, type, AttackType.unknown, castMotion, castEffectName, -1, impactEffectName, hitEffectName)
		{
			this.seId = seId;
		}
		
		/// <summary>
		/// The ActionID is stored as its int value, with color and type 0. This is the only
		/// constructor besides the copy one that sets the four adjustment fields.
		/// </summary>
		public ActionConfig( AbilityInfo.ActionID id, object castMotion, string castEffectName, string impactEffectName, string hitEffectName, string castEffectNameR, string impactEffectNameR, CntlAudio.SE_ID seId, CntlAudio.SE_ID seId_R, Vector3 positionAdjustment, Vector3 scaleAdjustment, Vector3 positionAdjustmentR, Quaternion rotationAdjustmentR)
			:this( (int)id, 0, 0, AttackType.unknown, castMotion, castEffectName, -1, impactEffectName, hitEffectName)
		{
			this.castEffectNameR = castEffectNameR;
			this.impactEffectNameR = impactEffectNameR;
			this.seId = seId;
			this.seId_R = seId_R;
			this.positionAdjustment = positionAdjustment;
			this.scaleAdjustment = scaleAdjustment;
			this.positionAdjustmentR = positionAdjustmentR;
			this.rotationAdjustmentR = rotationAdjustmentR;
		}

		/// <summary>
		/// The R effect names default to empty strings rather than null, and the adjustments stay
		/// at their field defaults. Calls with five to nine arguments resolve here, since the
		/// overload above needs all thirteen.
		/// </summary>
		public ActionConfig( AbilityInfo.ActionID id, object castMotion, string castEffectName, string impactEffectName, string hitEffectName, string castEffectNameR="", string impactEffectNameR="", CntlAudio.SE_ID seId=CntlAudio.SE_ID.none, CntlAudio.SE_ID seId_R=CntlAudio.SE_ID.none)
			:this( (int)id, 0, 0, AttackType.unknown, castMotion, castEffectName, -1, impactEffectName, hitEffectName)
		{
			this.castEffectNameR = castEffectNameR;
			this.impactEffectNameR = impactEffectNameR;
			this.seId = seId;
			this.seId_R = seId_R;
		}
		#endregion Constructor
		//==============================================================
		#region Variable Definitions
		public int ID;
		
		public int color;
		public int type;
		public AttackType attackType;
		
		//発動エフェクト
		public object CastMotion;
		public string CastEffectName;
		
		//着弾エフェクト
		public int ImpactEffectID;
		public string ImpactEffectName;
		
		//ヒットエフェクト
		public string HitEffectName;
		
		/// <summary>
		/// Defaults to none, so constructors that skip the sound still leave a defined value.
		/// </summary>
		public CntlAudio.SE_ID seId = CntlAudio.SE_ID.none;
		public CntlAudio.SE_ID seId_R = CntlAudio.SE_ID.none;
		
		/// <summary>
		/// Only the copy constructor assigns these; every other constructor leaves them at 0.
		/// </summary>
		public float scale;
		public float scaleR;
		public string castEffectNameR;
		public string impactEffectNameR;
		public Vector3 positionAdjustment = Vector3.zero;
		public Vector3 scaleAdjustment = Vector3.zero;
		public Vector3 positionAdjustmentR = Vector3.zero;
		public Quaternion rotationAdjustmentR = Quaternion.identity;
		#endregion Variable Definitions
		//==============================================================
	}
}
