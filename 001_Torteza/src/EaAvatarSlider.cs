/*
 * Vertical slider with a draggable knob, two arrow buttons and a tappable bar. The knob's local y
 * is the slider's state and is kept between nobMoveMinY (negative) and 0. Start wires NGUI press
 * and release messages from each sprite to the handlers here and derives the travel range from the
 * bar collider. Arrow presses, bar taps, knob drags (handled in Update) and SetValue all end in
 * SetNobPositionY. That method clamps the position and reports the new 0 to 1 value through the
 * registered callback, except when it is called from SetValue.
 */
using UnityEngine;

/// <summary>
/// バーのスライダー.
/// </summary>
public class EaAvatarSlider : MonoBehaviour {
	/// <summary>
	/// Number of frames Update skips after an arrow press before hold-to-repeat movement begins.
	/// </summary>
	private const int BUTTON_WAIT_FRAME = 5;


	/// <summary>
	/// プラス方向の矢印スプライト.
	/// </summary>
	public UISprite plusSprite;
	/// <summary>
	/// マイナス方向の矢印スプライト.
	/// </summary>
	public UISprite minusSprite;
	/// <summary>
	/// バーベーススプライト.
	/// </summary>
	public UISprite baseBarSprite;
	/// <summary>
	/// ノブのスプライト.
	/// </summary>
	public UISprite nobSprite;

	private Vector3 beforeTouchPosition;
	// =========== 移動量Y座標[プラス方向] ============
	private float nobMoveMinY = 100; // min
	// マウス操作で移動した際の座標.
	public Vector3 baseSprite2dPosition;
	// 矢印にてプラス方向に移動させてる最中.
	private bool isPressedPlus;
	// 矢印にてマイナス方向に移動させてる最中.
	private bool isPressedMinus;
	private float buttonPressedMoveY;
	private int waitUpdateFrame;
	// 値が変更されたときに呼ばれるコールバック
	private System.Action< float > callbackChangeValue;
	// ノブを上下に移動してる最中かどうか.
	private bool isMovingNob;

	// ======================================================
	// Unity組み込み関数
	// ======================================================
	private void Start() {
		UIButtonMessage bm;
		if( plusSprite != null ) {
			bm = plusSprite.gameObject.AddComponent< UIButtonMessage >();
			bm.target = gameObject;
			bm.functionName = "OnPressPlus";
			bm.trigger = UIButtonMessage.Trigger.OnPress;

			bm = plusSprite.gameObject.AddComponent< UIButtonMessage >();
			bm.target = gameObject;
			bm.functionName = "OnReleasePlus";
			bm.trigger = UIButtonMessage.Trigger.OnRelease;
		}
		if( minusSprite != null ) {
			bm = minusSprite.gameObject.AddComponent< UIButtonMessage >();
			bm.target = gameObject;
			bm.functionName = "OnPressMinus";
			bm.trigger = UIButtonMessage.Trigger.OnPress;
			
			bm = minusSprite.gameObject.AddComponent< UIButtonMessage >();
			bm.target = gameObject;
			bm.functionName = "OnReleaseMinus";
			bm.trigger = UIButtonMessage.Trigger.OnRelease;
		}
		if( nobSprite != null ) {
			bm = nobSprite.gameObject.AddComponent< UIButtonMessage >();
			bm.target = gameObject;
			bm.functionName = "OnPressNob";
			bm.trigger = UIButtonMessage.Trigger.OnPress;
			
			bm = nobSprite.gameObject.AddComponent< UIButtonMessage >();
			bm.target = gameObject;
			bm.functionName = "OnReleaseNob";
			bm.trigger = UIButtonMessage.Trigger.OnRelease;
		}
		if( baseBarSprite != null ) {
			bm = baseBarSprite.gameObject.AddComponent< UIButtonMessage >();
			bm.target = gameObject;
			bm.functionName = "OnPressBaseBar";
			bm.trigger = UIButtonMessage.Trigger.OnPress;

			// 移動限界値を求める.
			BoxCollider col = baseBarSprite.GetComponent< BoxCollider >();
			if( col != null && nobSprite != null ) {
				// Travel runs from 0 down to minus the collider height plus half the knob height.
				// For example, a collider of 200 and a knob of 40 give -180.
				nobMoveMinY = - ( col.size.y ) + nobSprite.localSize.y / 2f;
			}

			// スケールがcommonであることを想定しておりUIRootに依存しないので注意.
			baseSprite2dPosition = WLNGUITools.GetDefaultCamera().WorldToScreenPoint( baseBarSprite.transform.position );
		}
		// The per-frame hold step is one twentieth of the range, for example -9 for a range of
		// -180, while a single press moves one fifth (36).
		buttonPressedMoveY = nobMoveMinY / 20;
	}

	// =============================================
	// エントリメソッド
	// =============================================
	// 値が変更されたときに呼ばれるコールバックの設定.
	public void SetCallbackChangeValue( System.Action< float > callback ) {
		callbackChangeValue = callback;
	}

	// 値の設定.
	public void SetValue( float value ) {
		if( value < 0f ) {
			value = 0f;
		} else if( value > 1f ) {
			value = 1f;
		}
		// Value 1 puts the knob at 0 and value 0 puts it at nobMoveMinY; for example, 0.25 with a
		// range of -180 gives y = -135. The callback is suppressed so that setting the value from
		// code does not echo back.
		float mY = nobMoveMinY * ( 1f - value );
		SetNobPositionY( mY, false );
	}

	// 値を取得.
	public float GetValue() {
		float mMinY = -nobMoveMinY;
		float nowY = - nobSprite.transform.localPosition.y;
		// Inverse of SetValue: v = 1 - y / nobMoveMinY, so y = -135 with a range of -180 returns
		// 0.25.
		float v = ( mMinY - nowY ) / mMinY;
		return v;
	}

	// =============================================
	// 内部メソッド
	// =============================================
	// プラス方向の矢印が押された.
	private void OnPressPlus() {
		isPressedPlus = true;
		// Plus raises the knob. With a negative range this adds one fifth of the range, +36 for
		// -180.
		MoveNobPositionY( - ( nobMoveMinY / 5f ) );
		waitUpdateFrame = BUTTON_WAIT_FRAME;

		CntlAudio.GetInstance().PlaySeBasicOn();
	}
	// プラス方向の矢印が入力をやめられた.
	private void OnReleasePlus() {
		isPressedPlus = false;
	}

	// マイナスの矢印が押された.
	private void OnPressMinus() {
		isPressedMinus = true;
		MoveNobPositionY( nobMoveMinY / 5f );
		waitUpdateFrame = BUTTON_WAIT_FRAME;

		CntlAudio.GetInstance().PlaySeBasicOn();
	}
	// マイナスの矢印が入力をやめられた.
	private void OnReleaseMinus() {
		isPressedMinus = false;
	}

	// バーのベースが押された.
	private void OnPressBaseBar() {
		if( UICamera.currentTouch != null ) {
			Vector3 v = UICamera.currentTouch.pos;
			v -= baseSprite2dPosition;
			// The touch's offset from the bar's screen position, captured in Start, is used
			// directly as the knob's local y and then clamped.
			SetNobPositionY( v.y ); // NowにおけるのY座標のサイズを取得.
		}
	}
	// ノブが押された.
	private void OnPressNob()
	{
		// Clearing the flags first stops a held arrow from moving the knob while it is being
		// dragged.
		ClearFlags();

		beforeTouchPosition = Input.mousePosition;
		isMovingNob = true;
	}
	// ノブの入力がやめられた.
	private void OnReleaseNob()
	{
		ClearFlags();

		// ノブ移動フラグ.
		isMovingNob = false;
	}

	/// <summary>
	/// ノブのY座標を設定する.
	/// </summary>
	/// <param name="posY">Position y.</param>
	/// <param name="usedCallback">Usedコールバック.</param>
	private void SetNobPositionY( float posY, bool usedCallback = true ) {
		if( nobSprite != null ) {
			Vector3 v = nobSprite.transform.localPosition;
			float backY = v.y;
			v.y = posY;
			
			if( v.y < nobMoveMinY ) {
				v.y = nobMoveMinY;
			} else if( v.y > 0 ) {
				v.y = 0;
			}
			
			nobSprite.transform.localPosition = v;
			// 値の更新に伴ってのコールバック処理.
			if( usedCallback && ( backY != v.y ) && callbackChangeValue != null ) {
				callbackChangeValue( GetValue() );
			}


		}
	}
	/// <summary>
	/// ノブのY座標に移動速度を与え移動させる.
	/// 正規化はここで行う.
	/// </summary>
	/// <param name="moveY">Move y.</param>
	private void MoveNobPositionY( float moveY ) {
		if( nobSprite != null ) {
			// Y座標を設定.
			Vector3 v = nobSprite.transform.localPosition;
			SetNobPositionY( v.y + moveY );
		}
	}
	// フラグをオールクリアしておく.
	private void ClearFlags() {
		isPressedMinus = false;
		isPressedPlus = false;
		isMovingNob = false;
	}

	// ■■■■アプデ
	private void Update() {
		// The countdown blocks all movement, knob dragging included, for the frames after an arrow
		// press.
		if( 0 < waitUpdateFrame ) {
			waitUpdateFrame--;
			return;
		}

		if( isMovingNob ) {
			// The knob follows the vertical mouse movement since the previous frame, one pixel to
			// one local unit.
			Vector3 diff = Input.mousePosition - beforeTouchPosition;
			MoveNobPositionY( diff.y );
			beforeTouchPosition = Input.mousePosition;
		} else if( isPressedPlus ) {
			MoveNobPositionY( - buttonPressedMoveY );
		} else if( isPressedMinus ) {
			MoveNobPositionY( buttonPressedMoveY );
		}
	}
}
