using UnityEngine;
using Torteza.ea;

namespace Torteza.ea
{	/// <summary>
	/// バトルで使用される攻撃値
	/// </summary>
	public enum AttackType
	{
		/// <summary>不明な攻撃値</summary>
		unknown = -1,

		/// <summary>通常武器攻撃</summary>
		weapon = 0,

		/// <summary>魔法攻撃</summary>
		ability = 1,

		/// <summary>ブレス攻撃</summary>
		breath = 2,
	}
}
