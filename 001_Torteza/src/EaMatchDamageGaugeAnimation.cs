/*
 * Draws an HP gauge by setting the current-HP sprite's x scale to a fraction of the scale it had
 * in Awake. A damage sprite placed at the current HP's edge shrinks from the lost fraction to zero
 * through an iTween ValueTo. Play and PlayCurrentRaito stop any running tween on this object
 * first. isPlaying is cleared by EndAnimationGauge or Stop.
 */
using UnityEngine;

/**
 * @brief HPゲージアニメーション管理クラス
 */
public class EaMatchDamageGaugeAnimation : MonoBehaviour
{
	/**
	 * @brief 現在HPゲージ用スプライト
	 */
	public UISprite currentHpSprite;
	/**
	 * @brief ダメージゲージ用スプライト
	 */
	public UISprite damageHpSprite;
	/// <summary>
	/// True from the start of a ValueTo until its completion, so that the next Play or
	/// PlayCurrentRaito stops the running tween.
	/// </summary>
	private bool isPlaying;

	/**
	 * @brief ゲージのスケーリング元長さ
	 */
	private float baseObjScaleX;
	/// <summary>
	/// Full gauge length, equal to the base scale times the sprite width; Play places the damage
	/// sprite along it.
	/// </summary>
	private float maxGaugeWidth;

	public void Awake()
	{
		if (currentHpSprite != null) {
			// The scale present at Awake is treated as full HP.
			baseObjScaleX = currentHpSprite.transform.localScale.x;
			maxGaugeWidth = baseObjScaleX * currentHpSprite.width;
		}
	}

	public void SetRaito(float raito)
	{
		if (currentHpSprite != null) {
			// A ratio of 0.4 sets the scale to 0.4 × baseObjScaleX, and the damage bar is hidden.
			SetCurrentScaleX(baseObjScaleX * raito);
		}
		if (damageHpSprite != null) {
			SetDamageScaleX(0f);
		}
	}

	/**
	 * @brief HP set and damage animation
	 */
	public void Play(long currentHp, long maxHp, long damage)
	{
		if (isPlaying) {
			iTween.Stop (gameObject);
			isPlaying = false;
		}
		// currentHp 600, maxHp 1000 and damage 200 give 0.6 and 0.2. The damage sprite sits at 0.6
		// × maxGaugeWidth with a scale of 0.2 × base, and it shrinks to zero over 0.6 s after a
		// 0.3 s delay.
		float currentRaito = (float)((double)currentHp / (double)maxHp);
		float damageRaito = (float)((double)damage / (double)maxHp);

		if (currentHpSprite != null) {
			float startScaleX = baseObjScaleX * currentRaito;
			SetCurrentScaleX(startScaleX);
			if (damageHpSprite != null) {
				Vector3 pos = damageHpSprite.transform.localPosition;
				pos.x = maxGaugeWidth * currentRaito;
				damageHpSprite.transform.localPosition = pos;

				// timing
				float animationFrom = baseObjScaleX * damageRaito;
				SetDamageScaleX (animationFrom);

				// animation
				iTween.ValueTo(gameObject, iTween.Hash(
					"from", animationFrom,
					"to", 0f,
					"delay", 0.3f,
					"time", 0.6f,
					"easetype", iTween.EaseType.easeOutQuad,
					"onupdate", "UpdateAnimationDamageGauge",
					"onupdatetarget", gameObject,
					"oncomplete", "EndAnimationGauge",
					"oncompletetarget", gameObject
				));
				isPlaying = true;
			}
		}
	}

	/// <summary>
	/// from is applied directly as an x scale, while to is a ratio multiplied by baseObjScaleX.
	/// </summary>
	public void PlayCurrentRaito(float from, float to, float animeTime = 1f)
	{
		if (isPlaying) {
			iTween.Stop (gameObject);
			isPlaying = false;
		}
		/**
		 * @brief damageのは消しておく
		 */
		SetDamageScaleX(0f);
		float animeTo = baseObjScaleX * to;
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", from,
			"to", animeTo,
			"time", animeTime,
			"easetype", iTween.EaseType.easeOutQuad,
			"onupdate", "UpdateCurrentHpGaugeRaito",
			"onupdatetarget", gameObject,
			"oncomplete", "EndAnimationGauge",
			"oncompletetarget", gameObject
			));
		isPlaying = true;
	}

	/// <summary>
	/// Clears the damage bar and the flag without calling iTween.Stop.
	/// </summary>
	public void Stop()
	{
		if (isPlaying) {
			SetDamageScaleX(0f);
			isPlaying = false;
		}
	}

	private void UpdateAnimationDamageGauge(float value)
	{
		if (damageHpSprite != null) {
			SetDamageScaleX(value);
		}
	}

	private void UpdateCurrentHpGaugeRaito(float value)
	{
		if (currentHpSprite != null) {
			SetCurrentScaleX(value);
		}
	}

	private void EndAnimationGauge()
	{
		isPlaying = false;
	}

	private void SetCurrentScaleX(float _scaleX)
	{
		if (currentHpSprite != null) {
			Vector3 size = currentHpSprite.transform.localScale;
			// A positive scale gets an extra 1% of the base: with base 1 and ratio 0.5 the result
			// is 0.51. Zero or less gives 0.
			if(_scaleX>0f){
				size.x = _scaleX+baseObjScaleX*0.01f;
			}else{
				size.x = 0f;
			}
			currentHpSprite.transform.localScale = size;
		}
	}
	private void SetDamageScaleX(float _scaleX)
	{
		if (damageHpSprite != null) {
			Vector3 size = damageHpSprite.transform.localScale;
			size.x = _scaleX;
			damageHpSprite.transform.localScale = size;
		}
	}
}
