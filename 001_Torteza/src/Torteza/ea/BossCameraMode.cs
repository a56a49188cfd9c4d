namespace Torteza.ea
{
	/// <summary>
	/// レイドボスのカメラ制御
	/// </summary>
	public enum BossCameraMode
	{
		/// <summary>カメラ位置 共通</summary>
		CameraDefault = 0,

		/// <summary>カメラワープ</summary>
		CameraDemo1,

		/// <summary>カメラ回転</summary>
		CameraDemo2,

		/// <summary>カメラ回転最終位置</summary>
		CameraBattleStandby,

		/// <summary>キャラクター左右 L</summary>
		CameraPlayerAttackL,

		/// <summary>キャラクター左右 R</summary>
		CameraPlayerAttackR,

		// 以下、カットイン
		CameraMonsterIdling,
		/// <summary>
		/// Cut-in modes come after CameraPlayerAttackR. They have implicit values, so inserting a
		/// mode renumbers every mode after it.
		/// </summary>
		CameraMonsterAttack1,
		CameraMonsterAttack2,
		CameraMonsterAttack2_2,
		CameraMonsterDamage,
		CameraMonsterDamageL,
		CameraWin,
		CameraPartnerIn,

		/// <summary>Player action, slots 0 and 1 (boss battle)</summary>
		CameraActionLeft,
		/// <summary>Player action, slot 2 and later (boss battle)</summary>
		CameraActionRight,
		/// <summary>Player attack, slots 0 and 1 (tyrant battle)</summary>
		CameraAttack1,
		/// <summary>Turn to the boss after CameraAttack1</summary>
		CameraAttack1_2,
		/// <summary>Player attack, slot 2 and later (tyrant battle)</summary>
		CameraAttack2,
		/// <summary>Turn to the boss after CameraAttack2</summary>
		CameraAttack2_2,
	}
}
