using UnityEngine;

public class EaNGUIFade : MonoBehaviour
{
	#region Public fields

	public UITexture fadeTexture;

	#endregion

	#region Private fields

	bool isPlaying = false;	// 再生中か

	private bool isActiveStart = false;
	private float fadeTime = 1.0f;
	private bool isEndActive = true;
	#endregion

	#region MonoBehaviour functions

	public void Start()
	{
		// The object is hidden at start unless FadeOutNow or FadeInNow was called, or a fade is playing, before Start;
		// the flag is then cleared so it applies only once.
		gameObject.SetActive(isActiveStart || isPlaying);
		isActiveStart = false;
	}

	public void Destroy()
	{
		Destroy(gameObject);
	}

	#endregion

	#region Public functions

	/// <summary>
	/// フェードアウトを一瞬でやる
	/// </summary>
	public void FadeOutNow()
	{
		// Alpha 1 means the screen is fully covered; any running tween is not stopped here.
		OnUpdatFade(1.0f);
		isPlaying = false;
		isActiveStart = true;
	}

	/// <summary>
	/// フェードインを一瞬でやる
	/// </summary>
	public void FadeInNow()
	{
		OnUpdatFade(0);
		isPlaying = false;
		isActiveStart = true;
	}
	/// <summary>
	/// フェードアウト開始
	/// </summary>
	public void PlayFadeOut(bool _isEndActive = true, float _fadeTime = 1.0f)
	{
		fadeTime = _fadeTime;

		if (fadeTexture != null)
		{
			//各値をアニメーションさせます
			gameObject.SetActive(true);
			// The object is activated first because a tween with callbacks on an inactive object
			// would not run.
			iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, 		// from value指定
												  "to", 1.0f,			// to vlaue指定
												  "time", fadeTime,		// 秒形
												  "easetype", iTween.EaseType.linear, 	// トゥイーンの形
												  "onupdate", "OnUpdatFade", 			// アニメーションの度に呼ばれます。引数には、tweenされた値が渡されます。
												  "onupdatetarget", gameObject,			// onUpdateを実行する対象
												  "oncomplete", "OnEndFade", 	// アニメーションが完了したときに呼ばれます。
												  "oncompletetarget", gameObject));		// oncompleteを実行する対象
			// Stored only when a tween starts; if fadeTexture is missing nothing happens and
			// isPlaying stays false.
			isEndActive = _isEndActive;
			isPlaying = true;
		}
	}

	/// <summary>
	/// フェードイン開始
	/// </summary>
	public void PlayFadeIn(bool _isEndActive = false, float _fadeTime = 1.0f)
	{
		fadeTime = _fadeTime;

		if (fadeTexture != null)
		{
			//各値をアニメーションさせます
			gameObject.SetActive(true);
			iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, 		// from value指定
												  "to", 0.0f,			// to vlaue指定
												  "time", fadeTime,		// 秒形
												  "easetype", iTween.EaseType.linear, 	// トゥイーンの形
												  "onupdate", "OnUpdatFade", 			// アニメーションの度に呼ばれます。引数には、tweenされた値が渡されます。
												  "onupdatetarget", gameObject,			// onUpdateを実行する対象
												  "oncomplete", "OnEndFade", 	// アニメーションが完了したときに呼ばれます。
												  "oncompletetarget", gameObject));		// oncompleteを実行する対象
			isEndActive = _isEndActive;
			isPlaying = true;
		}
	}

	/// <summary>
	/// 再生中か
	/// </summary>
	public bool IsPlaying()
	{
		return isPlaying;
	}
	#endregion

	#region Private functions

	/// <summary>
	/// フェード中に毎Frame呼ばれる
	/// </summary>
	private void OnUpdatFade(float value)
	{
		if (fadeTexture != null)
		{
			Color color = fadeTexture.color;
			color.a = value;
			fadeTexture.color = color;
		}
	}
	
	/// <summary>
	/// フェードが終わったときに呼ばれる
	/// </summary>
	private void OnEndFade()
	{
		// Out-fades leave the object active by default so the cover stays shown; in-fades hide it
		// by default.
		gameObject.SetActive(isEndActive);
		isPlaying = false;
	}

	#endregion
}
