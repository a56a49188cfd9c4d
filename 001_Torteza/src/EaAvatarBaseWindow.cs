/*
 * Popup window driven by legacy animations. Open and Close play a clip and remember its name.
 * UpdateWindow, run from Update, waits for that clip to stop, runs any pending end callback once
 * and clears the name, so that a new Open or Close is accepted.
 */
using UnityEngine;

public class EaAvatarBaseWindow : MonoBehaviour {
	// アニメーション名設定
	private const string ANIME_NAME_OPEN = "avatar_window_base_open";
	private const string ANIME_NAME_CLOSE = "avatar_window_base_close";
	
	public GameObject filterObj;
	// プレイ中のアニメ名称
	private string playingAnimeName = string.Empty;
	private System.Action callbackEndAnime;

	private UIPanel panel;

	// ===================
	// エントリメソッド
	// ===================
	protected virtual void Initialize () {
		if( filterObj == null ) {
			filterObj = PrefabTools.Instantiate ( "avatar/AvatarWindowFilter", transform, true );
		}
		panel = transform.GetComponentInChildren< UIPanel >();
	}
	
	public virtual void Destroy()
	{
		Destroy( this.gameObject );
	}
	
	void Update() {
		UpdateWindow();
	}
	
	public virtual void Open () {
		// The call is ignored while any clip is playing, so Open during the close animation is
		// dropped.
		if( !string.IsNullOrEmpty( playingAnimeName ) ) return;
		gameObject.SetActive( true );
		playingAnimeName = ANIME_NAME_OPEN;
		animation.Play( playingAnimeName );
	}

	public virtual void Close () {
		if( !string.IsNullOrEmpty( playingAnimeName ) ) return;
		playingAnimeName = ANIME_NAME_CLOSE;
		animation.Play( playingAnimeName );
		// Set after Play, so deactivation waits for an Update in which the close clip has stopped.
		callbackEndAnime = OnEndClose;
	}

	private void OnEndClose() {
		gameObject.SetActive( false );
	}
	
	// ウィンドウ更新処理
	protected void UpdateWindow () {
		if ( ( !string.IsNullOrEmpty( playingAnimeName ) ) && ( !animation.IsPlaying( playingAnimeName ) ) ) {
			if ( callbackEndAnime != null ) {
				callbackEndAnime();
				callbackEndAnime = null;
			}
			playingAnimeName = string.Empty;
		}
	}
}
