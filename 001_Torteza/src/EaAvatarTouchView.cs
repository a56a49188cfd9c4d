/*
 * Turns input on a full-screen view into avatar camera and model events. NGUI drag deltas become
 * vertical camera moves or model rotation, two-finger pinches become zoom steps, and a quick press
 * and release on the target avatar's object becomes a click. Update checks for an avatar click
 * first and runs pinch handling only on frames without one. With isEnabledHitUI set, both checks
 * skip frames in which WLNGUITools reports a hit on this object. When isFitIphone5 is set, Start
 * applies a box collider stretched by EaNGUIIphone5PositionScript.ScreenDiffHeight.
 */
using UnityEngine;
using System;

public class EaAvatarTouchView : MonoBehaviour
{
	private const float CLICK_SPAN = 0.2f;
	
	// ピンチイン/アウト
	public System.Action<float> OnZoom;
	// Y軸の移動
	public System.Action<float> OnMoveCameraY;
	// X軸.
	public System.Action<float> OnRotateModel;
	// クリック
	public System.Action OnClickView;
	// アバタークリック.
	public System.Action<AvatarObject> OnClickTargetAvatar;
	/// <summary>
	/// ドラッグ処理の無効判定.
	/// シーンごとUIを有効に扱える時はtrue.
	/// シーンごとUIが無効の時などはfalse.
	/// </summary>
	public bool isEnabledHitUI;

	public bool isFitIphone5 = true;

	private UIEventListener listener;
	private float backDist;
	private bool isTouchDouble;
	/// <summary>
	/// Drops the first drag after all touches lift. UpdatePinchInOut sets this back to true
	/// whenever the touch count reaches zero.
	/// </summary>
	private bool isFirstDrag = true;
	// ======================================================
	// アバタータッチ用.
	// ======================================================
	private AvatarObject targetAvatarObj;
	private Camera targetAvatarCamera;
	private bool isDownInputTargetAvatar;
	// 時間管理用.
	private DateTime downInputTime = DateTime.MaxValue;


	private Vector3 boxStartCenter;
	private Vector3 boxStartSize;



	// ======================================================
	// Unity組み込み関数
	// ======================================================
	void Awake() {
		listener = UIEventListener.Get( gameObject );
		if( listener != null ) {
			listener.onDrag = OnDragView;
		}

		// ステージサイズをiPhone5サイズに変更.
		BoxCollider col = gameObject.GetComponent<BoxCollider>();
		if( col != null ) {
			boxStartCenter = new Vector3( col.center.x, col.center.y, col.center.z );
			// Lowering the center by half the extra height while adding the full height keeps the
			// top edge fixed and extends the bottom. For example, an extra 176 moves the center
			// down 88 and grows the size by 176.
			boxStartCenter.y -= EaNGUIIphone5PositionScript.ScreenDiffHeight / 2;
			boxStartSize = new Vector3( col.size.x, col.size.y, col.size.z );
			boxStartSize.y += EaNGUIIphone5PositionScript.ScreenDiffHeight;
		}

	}
	
	void Start() {
		// iPhone5対応.
		if( isFitIphone5 ) {
			BoxCollider col = collider as BoxCollider;
			if( col != null ) {
				col.center = boxStartCenter;
				col.size = boxStartSize;
			}
		}
	}

	void OnDestroy() {
		// Clears both the press and drag handlers, including any press handler set through
		// SetCallbackOnPress.
		listener = UIEventListener.Get( gameObject );
		if( listener != null ) {
			listener.onPress = null;
			listener.onDrag= null;
		}
	}
	// ======================================================
	// エントリメソッド
	// ======================================================
	/// <summary>
	/// 押下時のコールバック設定.
	/// 押し時と離し時が呼ばれます.
	/// 戻り値にて判別可能.
	/// </summary>
	public void SetCallbackOnPress( UIEventListener.BoolDelegate callback ) {
		// This has an effect only after Awake has fetched the listener.
		if( listener != null ) {
			listener.onPress = callback;
		}
	}

	/// <summary>
	/// クリック対象のアバター設定.
	/// </summary>
	public void SetTargetAvatarObject( AvatarObject _avatarObj, Camera _camera = null ) {
		targetAvatarObj = _avatarObj;
		targetAvatarCamera = _camera;
	}



	/// <summary>
	/// ピンチイン/アウトの処理中かどうか取得.
	/// </summary>
	public bool IsTouchDouble() {
		return isTouchDouble;
	}

	// ドラッグ中に呼ばれます
	protected void OnDragView( GameObject go, Vector2 delta ) {
		if( isTouchDouble ) return;

		// 起動時自動でドラッグが呼ばれたのを回避.
		// とりあえずこれで分けとく.
		if( isFirstDrag ) {
			isFirstDrag = false;
			return;
		}

		float xD = Mathf.Abs( delta.x );
		float yD = Mathf.Abs( delta.y );
		
		// 上下: ただし、上下は移動量が大きくないため、そこそこ傾けたと仮定し倍加えての計算を行う.
		if( yD >= ( xD * 2f ) ) {
			if( OnMoveCameraY != null ) {
				OnMoveCameraY( delta.y );
			}
		} else {
			// 左右の移動処理.
			if( OnRotateModel != null ) {
				OnRotateModel( delta.x );
			}
		}
	}

	// ======================================================
	// 内部メソッド
	// ======================================================
	private void Update() {
		if( IsClickTargetAvatar() ) {
			if( OnClickTargetAvatar != null ) {
				OnClickTargetAvatar( targetAvatarObj );
			}
		} else {
			UpdatePinchInOut();
		}


	}

	private void UpdatePinchInOut() {
		// ヒットの確認.
		if( isEnabledHitUI ) {
			// 対象がヒットしているかどうか.
			if( WLNGUITools.IsHitByDefaultNGUICamera( gameObject, false ) ) {
				return;
			}
		}
		// ピンチイン/アウト処理.
		if( 2 <= Input.touchCount ) {
			Touch touch0 = Input.GetTouch( 0 );
			Touch touch1 = Input.GetTouch( 1 );
			// When the second finger begins, the reference distance is reset, so the first move
			// frame measures from that point.
			if( touch1.phase == TouchPhase.Began ) {
				// ピンチイン：ピンチアウトの処理が始まった.
				isTouchDouble = true;
				backDist = Vector2.Distance( touch0.position, touch1.position );
			} else if( ( touch0.phase == TouchPhase.Moved ) && ( touch1.phase == TouchPhase.Moved ) ) {
				// 2本指の距離を計算.
				float distance = Vector2.Distance( touch0.position, touch1.position );
				// 今回のフレーム（1/60秒）で変化した距離を出す.
				float distanceDiff = ( backDist - distance ) / 10;
				// 前回のフレームと変化していなければ何もしない.
				if( distanceDiff != 0 ) {
					if( OnZoom != null ) {
						OnZoom( distanceDiff );
					}
				}
				// 現在取得した内容を次のフレームで参照するため.
				backDist = distance;
			}
		} else if( Input.touchCount == 0 ) {
			isFirstDrag = true;
			isTouchDouble = false;
		}
	}

	// 対象のアバターをクリックしたか.
	private bool IsClickTargetAvatar()
	{
		bool isHit = false;
		
		// ヒットの確認.
		// 対象がヒットしているかどうか.
		if( isEnabledHitUI && WLNGUITools.IsHitByDefaultNGUICamera( gameObject, false ) ) {
			return isHit;
		}

		if( targetAvatarObj != null ) {
			Camera cam = ( targetAvatarCamera != null ) ? targetAvatarCamera : Camera.main;
			// A press only records that the avatar was hit and when; it never reports a click.
			if( Input.GetMouseButtonDown( 0 ) ) {
				Ray r = cam.ScreenPointToRay( Input.mousePosition );
				// Hits are matched against the avatar's gameObj itself, so a collider on another
				// object does not count.
				RaycastHit[] hs = Physics.RaycastAll( r, float.PositiveInfinity );
				
				if( hs != null ) {
					foreach( RaycastHit h in hs ) {
						GameObject hitObject = h.collider.gameObject;
						if( targetAvatarObj.gameObj == hitObject ) {
							isDownInputTargetAvatar = true;
							downInputTime = System.DateTime.Now;
							return false;
						}
					}
				}
			} else if( Input.GetMouseButtonUp( 0 ) ) {
				Ray r = cam.ScreenPointToRay( Input.mousePosition );
				RaycastHit[] hs = Physics.RaycastAll( r, float.PositiveInfinity );
				
				if( hs != null ) {
					foreach( RaycastHit h in hs ) {
						GameObject hitObject = h.collider.gameObject;
						if( targetAvatarObj.gameObj == hitObject ) {
							if( isDownInputTargetAvatar ) {
								// A release on the avatar counts as a click only within 0.2
								// seconds of a press that also landed on it.
								if( (System.DateTime.Now - downInputTime).TotalSeconds < CLICK_SPAN ) {
									isHit = true;
								}
							}
							break;
						}
					}
				}

				// 後処理.
				isDownInputTargetAvatar = false;
				downInputTime = System.DateTime.MaxValue;
			}
		}
		return isHit;
	}



}
