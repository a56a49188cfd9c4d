/*
 * Shows or hides the skip explanation and, when it is shown, restarts the sprite's skip animation.
 */
using UnityEngine;

/// <summary>
/// E000128: 1on1_SKIP説明のUI実装
/// </summary>
public class EaMatchBattleSkipUI : MonoBehaviour
{
	/// <summary>
	/// アニメーション名
	/// </summary>
	const string SKIP_SPRITE_ANIM = "match_gui_battle_skip";

	public UISprite skipSprite;


	public void SetEnabled(bool _enabled)
	{
		base.gameObject.SetActive(_enabled);

		if (_enabled) {
			this.PlaySkipAnimation();
		}
	}

	private void PlaySkipAnimation()
	{
		if (this.skipSprite != null) {
			this.skipSprite.animation.Play( SKIP_SPRITE_ANIM );
		}
	}
}
