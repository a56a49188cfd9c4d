/*
 * Maps a transition type to a new effect object. Each fade type gets a fresh two-second fade, and
 * every other type, TYPE_NONE included, yields null, which SceneManager swaps for its dummy
 * effect.
 */
namespace Torteza.Scene
{
	/// <summary>シーンエフェクトクリエーター</summary>
	public static class TransitionEffectCreator
	{
		/// <summary>[シーンエフェクトクリエーター初期化]</summary>
		/// <returns>bool</returns>
		public static bool Init()
		{
			return true;
		}

		/// <summary>エフェクトクラスの生成</summary>
		/// <param name="type">TransitionEffectTypes</param>
		/// <returns>TransitionEffectBase</returns>
		public static TransitionEffectBase Create(TransitionEffectTypes type)
		{
			switch (type)
			{
				case TransitionEffectTypes.TYPE_FADEOUT:
					return new TransitionEffect_FadeOut(2.0f);
				case TransitionEffectTypes.TYPE_FADEIN:
					return new TransitionEffect_FadeIn(2.0f);
			}
			return null;
		}
	}
}
