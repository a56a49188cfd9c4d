/*
 * Popup that shows one avatar part's icon, name, attach name and optional attack and defence
 * values. Start hides the window and publishes it as the static instance, and OnDestroy clears it.
 * Open fills the fields, shows the window and plays the in-animation after 0.2 s. Update watches
 * the tracked legacy animation and runs its stored callback when it stops. CloseWithAnimation
 * plays the out-animation and then Close, which fires the closed callback and hides the window.
 */
using UnityEngine;
using System;
using System.Collections;
using Torteza.ea;

public class EaAvatarPartsInfoWindow : MonoBehaviour {

	private const int LOADING_DEPTH = 5;

	private const string ANIME_IN = "avatar_equip_info_in";
	private const string ANIME_OUT = "avatar_equip_info_out";

	public EaAvatarPartsIconBase icon;
	public UILabel nameLabel;
	public UILabel attachLabel;
	public GameObject paramGameObj;
	public UILabel atkLabel;
	public UILabel defLabel;

	UIPanel panel;
	private	AvatarInfo.PartsInfo info;
	private	string animeName = string.Empty;

	private	Action callbackOpen;
	private	Action callbackClosed;
	private	Action callbackAnimeFinished;

	static
    EaAvatarPartsInfoWindow instance = null;

    /// <summary>
    /// インスタンスの取得
    /// </summary>
    public static EaAvatarPartsInfoWindow GetInstance() {
        return instance;
    }

    public void Start() {
		panel = GetComponent<UIPanel>();
		if( panel != null ) {
			panel.alpha = 0.0f;
		}
		gameObject.SetActive( false );
        // The instance is set only in Start, so GetInstance returns null before the first Start,
        // and again after destruction.
        instance = this;
    }

    public void Destroy() {
		Destroy( this.gameObject );
	}

    private void OnDestroy() {
        instance = null;
    }

	public void SetCallbackOpen( Action callback ) {
		callbackOpen = callback;
	}

	public void Open( AvatarInfo.PartsInfo _info, CharInfo.Sexs sex, Action _callbackClosed = null ) {
		info = _info;
		callbackClosed = _callbackClosed;

        icon.LoadIcon(info, sex);

        nameLabel.text = info.GetPartsName( sex );
        attachLabel.text = info.GetAttachName();

        if( info.HasParameter() ) {
			paramGameObj.SetActive( true );
			// Values of 0 or less show "-%", and 15 shows "15%".
			if( info.Atk > 0 ) {
				atkLabel.text = info.Atk.ToString() + "%";
			} else {
				atkLabel.text = "-%";
			}
			if( info.Def > 0 ) {
				defLabel.text = info.Def.ToString() + "%";
			} else {
				defLabel.text = "-%";
			}
		} else {
			paramGameObj.SetActive( false );
		}

		gameObject.SetActive( true );

		panel.alpha = 0.0f;
		// The in-animation starts after a 0.2 s coroutine delay, while callbackOpen fires at once,
		// before any animation plays.
		StartCoroutine( PlayAnimationDelay( 0.2f, ANIME_IN, null ) );

		if( callbackOpen != null ) {
			callbackOpen();
		}
	}

	public void Close() {
		if( callbackClosed != null ) {
			callbackClosed();
		}
		panel.alpha = 0.0f;
		gameObject.SetActive( false );
	}

	public void CloseWithAnimation() {
		PlayAniamtion( ANIME_OUT, Close );
	}

	public void OnClose() {
		// Ignored while a tracked animation is running. During Open's 0.2 s delay nothing is
		// tracked yet, so the window can still close.
		if( !string.IsNullOrEmpty( animeName ) ) {
			return;
		}
		CloseWithAnimation();
	}

	public void Update() {
		// Runs the finish callback once, clears it, and clears animeName. This is how Close
		// follows the out-animation.
		if( !string.IsNullOrEmpty( animeName ) && !animation.IsPlaying( animeName ) ) {
			if( callbackAnimeFinished != null ) {
				callbackAnimeFinished();
				callbackAnimeFinished = null;
			}
			animeName = string.Empty;
		}
	}

	private void PlayAniamtion( string name, Action callbackFinish ) {
		// Starting a new animation stops the tracked one and replaces its callback, so the earlier
		// callback never runs.
		if( !string.IsNullOrEmpty( animeName ) ) {
			animation.Stop( animeName );
		}
		animation.Play( name );
		animeName = name;
		callbackAnimeFinished = callbackFinish;
	}

	private IEnumerator PlayAnimationDelay( float delay, string name, Action callbackFinish ) {
		yield return new WaitForSeconds( delay );
		PlayAniamtion( name, callbackFinish );
	}

	public bool IsOpened() {
		return gameObject.activeSelf;
	}
}
