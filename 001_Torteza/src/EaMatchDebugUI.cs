using UnityEngine;

/// <summary>
/// Debug menu that slides between y 480 (closed) and y 360 (open) over half a second.
/// </summary>
public class EaMatchDebugUI : EaMatchBaseUI
{
	/// <summary>
	/// メニューの開始位置
	/// </summary>
	private const float START_POSITION_Y = 480f;
	/// <summary>
	/// メニューの終了位置
	/// </summary>
	private const float END_POSITION_Y = 360f;

	/// <summary>
	/// メニューのゲームオブジェクト
	/// </summary>
	public GameObject menuGameObj;
	/// <summary>
	/// アニメーション状態かどうか
	/// </summary>
	private bool isMenuOpend = false;
	/// <summary>
	/// アニメーションしてるかどうか
	/// アニメーションが終わるまでアニメーションさせない
	/// </summary>
	private bool isPlayingAnime = false;

	// Use this for initialization
	void Start ()
	{
		this.menuGameObj.transform.localPosition = new Vector3(0,START_POSITION_Y,0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// This Update hides the base Update, so uiDeltaTime is never refreshed here.
		return;
	}

	private void OnMenuTouch()
	{
		//アニメーション中は受け付けない
		if (this.isPlayingAnime) {
			return;
		}

		if (this.isMenuOpend) {
			iTween.MoveTo(this.menuGameObj,iTween.Hash("y",START_POSITION_Y,"islocal",true,"time",0.5,"easetype",iTween.EaseType.easeOutQuad,"oncomplete","OnEndAnimation","oncompletetarget",this.gameObject));
		} else {
			iTween.MoveTo(this.menuGameObj,iTween.Hash("y",END_POSITION_Y,"islocal",true,"time",0.5,"easetype",iTween.EaseType.easeOutQuad,"oncomplete","OnEndAnimation","oncompletetarget",this.gameObject));
		}
		// The open flag flips when the animation starts, not when it ends.
		this.isMenuOpend = !this.isMenuOpend;
		this.isPlayingAnime = true;
	}
	private void OnEndAnimation()
	{
		this.isPlayingAnime = false;
	}
}
