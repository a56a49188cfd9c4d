/*
 * Plays a damage-number popup on the EaNGUISpriteNumber of the same object. Each digit hops up 10
 * units and back, each one starting 0.1 s after the previous. Then all digits rise and fade out
 * together. A Play call made before Start has found the component is remembered and replayed from
 * Start. A position from SetPosition applies only to the next play and then reverts to the one
 * captured in Start.
 */
using UnityEngine;

/**
 * @brief ダメージ数値のNGUISpriteNumber用アニメーションクラス
 */
public class EaMatchDamageNumberAnimation : MonoBehaviour
{
	/// <summary>
	/// Stays null until Start; PlayWithScaleAnime uses this to detect early calls.
	/// </summary>
	private EaNGUISpriteNumber spriteNumber;

	/**
	 * @brief キャッシュ
	 */
	private bool isPlayOnStart = false;
	private long damage = 0;
	private Vector3 defaultPosition = new Vector3();
	/// <summary>
	/// One-shot target position; it is reset to defaultPosition at the end of each play.
	/// </summary>
	private Vector3 viewPosition = new Vector3();

	private void Start()
	{
		spriteNumber = GetComponent<EaNGUISpriteNumber>();
		defaultPosition = transform.position;
		viewPosition = defaultPosition;
		if (isPlayOnStart) {
			Play(damage);
		} else {
			// The number stays hidden until a play is requested.
			spriteNumber.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// 表示する座標を指定します
	/// </summary>
	public void SetPosition(Vector3 pos)
	{
		viewPosition = pos;
	}

	public void Play(long _damage)
	{
		PlayWithScaleAnime(_damage, 1f);
	}

	public void PlayWithScaleAnime(long _damage, float scale)
	{
		float durationTime = 0.5f;
		damage = _damage;
		if (spriteNumber == null) {
			// Early calls only store the damage; Start then calls Play, so a scale passed early is
			// replaced by 1.
			isPlayOnStart = true;
			return;
		}
		/**
		 * @brief moveObjの初期化
		 */
		gameObject.transform.position = viewPosition;
		gameObject.transform.localScale = Vector3.one;
		spriteNumber.gameObject.SetActive(true);
		spriteNumber.SetNumber(damage,true);
		// Stops tweens on this object and its children, so a replay cancels the previous digit
		// hops before adding new ones.
		iTween.Stop(gameObject, true);
		// A scale above 1 grows the number over 0.2 s and shortens the final rise and fade to 0.2
		// s. Otherwise the rise and fade last 0.5 s.
		if (scale > 1f) {
			iTween.ScaleTo(gameObject, iTween.Hash(
				"x", scale,
				"y", scale,
				"z", scale,
				"islocal", true,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeOutQuad
			));
			durationTime = 0.2f;
		}

		float delayTime = 0f;
		// Digit d hops from y 0 to 10 over 0.2 s and back over the next 0.2 s, starting d × 0.1 s
		// later. With maxDigit 4, the last digit starts at 0.3 s and delayTime ends at 0.4.
		for (int d = 0; d < spriteNumber.maxDigit; d++) {
			// sprite
			UISprite sprite = spriteNumber.sprites[d];
			sprite.alpha = 1f;
			Vector3 startPos = sprite.gameObject.transform.localPosition;
			startPos.y = 0f;
			sprite.gameObject.transform.localPosition = startPos;
			// animation
			iTween.MoveTo(sprite.gameObject, iTween.Hash(
				"y", 10,
				"islocal", true,
				"time", 0.2f,
				"delay", delayTime,
				"easetype", iTween.EaseType.easeOutQuad
			));
			iTween.MoveTo(sprite.gameObject, iTween.Hash(
				"y", 0,
				"islocal", true,
				"time", 0.2f,
				"delay", delayTime+0.2f,
				"easetype", iTween.EaseType.easeInQuad
			));
			delayTime += 0.1f;
		}
		// With maxDigit 4 the rise and fade begin at 0.6 s.
		float hashDelayTime =  delayTime+ 0.2f;
		// One ValueTo moves all digits' y from 0 to 10, and the other fades their alpha from 1 to
		// 0 over the same span.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0f,
			"to", 10f,
			"time", durationTime,
			"delay", hashDelayTime,
			"onupdate", "UpdateFadeMove",
			"oncomplete", "EndAnimationMove"
		));

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1f,
			"to", 0f,
			"time", durationTime,
			"delay", hashDelayTime,
			"onupdate", "UpdateFadeAlpha",
			"oncomplete", "EndAnimationAlpha"
		));

		viewPosition = defaultPosition;
	}

	public void Stop()
	{
		spriteNumber.gameObject.SetActive(false);
		iTween.Stop(gameObject, true);
	}

	private void UpdateFadeMove(float value)
	{
		for (int d = 0; d < spriteNumber.maxDigit; d++) {
			// sprite
			UISprite sprite = spriteNumber.sprites[d];
			Vector3 pos = sprite.gameObject.transform.localPosition;
			pos.y = value;
			sprite.gameObject.transform.localPosition = pos;
		}
	}

	private void UpdateFadeAlpha(float value)
	{
		for (int d = 0; d < spriteNumber.maxDigit; d++) {
			UISprite sprite = spriteNumber.sprites[d];
			sprite.alpha = value;
		}
	}

	private void EndAnimationMove()
	{
	}

	private void EndAnimationAlpha()
	{
		// Returns the scale to 1 after a scaled-up play.
		gameObject.transform.localScale = Vector3.one;
	}
}
