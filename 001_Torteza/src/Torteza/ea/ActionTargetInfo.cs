/*
 * Immutable result for one target of a boss-battle action: who was hit, whether they were
 * defeated, their HP and HP fraction, and a three-slot int array read through the index constants.
 */
namespace Torteza.ea
{
	/// <summary>
	/// ボスバトルで行われる行動の対象
	/// </summary>
	internal class ActionTargetInfo
	{
		/// <summary>
		/// 通常攻撃でのダメージ（1番目に固定）
		/// </summary>
		public const int DAMAGE_TYPE_NORMAL = 0;
		/// <summary>
		/// 属性攻撃でのダメージ（2番目に固定）
		/// </summary>
		public const int DAMAGE_TYPE_ATTRIBUTE = 1;
		/// <summary>
		/// Third slot. BossScenarioInfo packs the array as damage, additional damage, damage type
		/// to match these indices.
		/// </summary>
		public const int DAMAGE_TYPE_TOLERANCE = 2;
		
		/// <summary>
		/// The array is stored as given, not copied. It needs at least three entries, or the damage
		/// getters throw IndexOutOfRangeException.
		/// </summary>
		public ActionTargetInfo( CharacterID charaId, bool defeated, int[] val, int hp, float hpPercent)
		{
			charaID = charaId;
			this.defeated = defeated;
			values = val;
			this.hp = hp;
			this.hpPercent = hpPercent;
		}
		
		public CharacterID TargetID
		{
			get{ return charaID; }
		}
		
		public bool Defeated
		{
			get{ return defeated; }
		}

		public int DamagePoint
		{
			get{ return values[DAMAGE_TYPE_NORMAL]; }
		}

		public int BonusDamagePoint
		{
			get{ return values[DAMAGE_TYPE_ATTRIBUTE]; }
		}
		
		public int DamageType
		{
			get{ return values[DAMAGE_TYPE_TOLERANCE]; }
		}

		/// <summary>
		/// Fraction rather than percent: BossScenarioInfo divides the server value by 100, so 75
		/// becomes 0.75.
		/// </summary>
		public float HpPercent
		{
			get { return hpPercent; }
		}
		
		public int Hp
		{
			get { return hp; }
		}
		
		//================================================
		
		private CharacterID charaID;
		private bool defeated;
		private int resultType;
		private int hp;
		private float hpPercent;
		
		private int[] values = new int[3];
	}
}
