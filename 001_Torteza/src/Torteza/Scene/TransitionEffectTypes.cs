namespace Torteza.Scene
{
	/// <summary>
	/// トランジション時に使用するエフェクトのタイプ
	/// </summary>
	public enum TransitionEffectTypes:int
	{
		/// <summary>
		/// Zero means no transition effect.
		/// </summary>
		TYPE_NONE	= 0,	// UnityLogoと同じ処理

		TYPE_FADEOUT	= 1,
		TYPE_FADEIN		= 2,
	}
}
