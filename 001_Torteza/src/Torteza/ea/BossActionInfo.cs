/*
 * One action in a boss scenario. Actor, attack type and target range are fixed at construction;
 * Config and TargetInfo are set afterwards.
 */
namespace Torteza.ea
{
	/// <summary>
	/// ボスバトルで行われる行動の情報
	/// </summary>
	internal class BossActionInfo
	{
		public BossActionInfo( CharacterID actorId, AttackType action, TargetType targetType)
		{
			actorID = actorId;
			actionType = action;
			this.targetType = targetType;
		}
		
		public CharacterID ActorID
		{
			get { return actorID; }
		}
		
		public TargetType AttackRange
		{
			get { return targetType; }
		}

		public AttackType ActionType
		{
			get { return actionType; }
		}

		public ActionConfig Config
		{
			get;
			set;
		}
		
		/// <summary>
		/// Returns 0 while TargetInfo is unset, so callers can test it before iterating.
		/// </summary>
		public int CountTarget
		{
			get { return TargetInfo == null ? 0 : TargetInfo.Length; }
		}
		
		public ActionTargetInfo[] TargetInfo
		{
			get;
			set;
		}
		//================================================
		
		private CharacterID actorID;
		private AttackType actionType;
		private TargetType targetType;
	}
}
