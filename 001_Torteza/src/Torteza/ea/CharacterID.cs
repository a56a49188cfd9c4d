namespace Torteza.ea
{
	/// <summary>
	/// キャラクター識別子
	/// </summary>
	public enum CharacterID : int
	{
		/// <summary>無効</summary>
		invalid		= -1,

		/// <summary>PCのバトル位置-中央</summary>
		player1 = 0,

		/// <summary>PCのバトル位置-左</summary>
		player2 = 1,

		/// <summary>PCのバトル位置-右</summary>
		player3 = 2,

		/// <summary>モンスターバトル位置-左</summary>
		enemy1 = 3
	}

}
