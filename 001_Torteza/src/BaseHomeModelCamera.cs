/*
 * Camera for the home 3D model view, working in two modes. With focusModelCtrl set, it moves in
 * world space around a point in front of that model. Without it, it moves in local space around
 * its starting position. SetFocusModelController toggles model visibility through the manager and
 * tweens the camera toward the model or back home. When the tween ends, OnEndAnimation stores the
 * new base and recomputes the zoom offset. Zoom is a 0..1 fraction placing the camera at base +
 * offset × fraction. MoveY shifts the camera vertically and then re-derives that fraction from the
 * forward Z offset. Every frame, touches not taken by NGUI are raycast against the avatar layer to
 * click a model.
 */
using UnityEngine;

/// <summary>
/// ホーム3DモデルのViewを制御するカメラ
/// </summary>
public class BaseHomeModelCamera : MonoBehaviour {
	
	/// <summary>
	/// Local-space limits for the unfocused view. MAX_Z − MIN_Z = −30 − (−150) = 120, which equals
	/// MYSELF_ZOOM_LENGTH_Z.
	/// </summary>
	private const float MYSELF_ZOOM_MAX_X = -38f;
	private const float MYSELF_ZOOM_MAX_Y = 160f;
	private const float MYSELF_ZOOM_MIN_Y = 20f;
	private const float MYSELF_ZOOM_DEFAULT_Y = 110f;
	private const float MYSELF_ZOOM_MIN_Z = -150f;
	private const float MYSELF_ZOOM_MAX_Z = -30f;
	private const float MYSELF_ZOOM_LENGTH_Z = 120f;

	// インスタンス
	private static BaseHomeModelCamera instance;

	// フォーカスするModelController
	public BaseHomeModelController focusModelCtrl;
	
	// Unityカメラ
	private Camera currentCamera;
	
	// デフォルトのグローバルPOS
	private Vector3 defaultGlobalPos = Vector3.zero;
	// デフォルトのローカルPOS
	private Vector3 defaultLocalPos = Vector3.zero;
	
	// フォーカス時の中心座標
	private Vector3 baseGlobalPos = Vector3.zero;
	// フォーカス時の中心座標
	private Vector3 baseLocalPos = Vector3.zero;

	// アニメーション中フラグ
	private bool isPlayingAnime = false;

	// 下にスクロールできる範囲
	private float minLocalPositionY;
	// 下にスクロールできる範囲下限
	private float minGlobalPositionY;

	// 上にスクロールできる範囲
	private float maxLocalPositionY = 160f;
	// 上にスクロールできる範囲寸法
	private float maxGlobalPositionY;
	
	// ズームパーセント
	private float zoomPercent;
	// ズーム値
	private Vector3 deltaZoomPosition;
	// ズームの長さ
	private float zoomLength = 120f;

	// 管理クラスを保存
	private BaseHomeModelManager mgr;

	public static BaseHomeModelCamera GetInstance()
	{
		return instance;
	}

	public void SetManager(BaseHomeModelManager _mgr)
	{
		this.mgr = _mgr;
	}

	void Start () {
		this.currentCamera = this.GetComponent<Camera>();
		Main.ViewportToBlank(this.currentCamera);
		
		// 初期のPosを記録
		this.defaultGlobalPos = this.transform.position;
		this.defaultLocalPos = this.transform.localPosition;
		
		// 現在の中心を保存
		this.baseGlobalPos = this.defaultGlobalPos;
		this.baseLocalPos = this.defaultLocalPos;
		
		Vector3 _zoomLocalVec = new Vector3(MYSELF_ZOOM_MAX_X, MYSELF_ZOOM_DEFAULT_Y, MYSELF_ZOOM_MAX_Z);
		// At full zoom, X and Y reach the target values, while Z always moves 120 forward (−30
		// minus −150) regardless of the default Z.
		this.deltaZoomPosition = new Vector3(_zoomLocalVec.x - this.defaultLocalPos.x, _zoomLocalVec.y - this.defaultLocalPos.y, _zoomLocalVec.z - MYSELF_ZOOM_MIN_Z);
		
		// カメラ画角をRetinaに合わせて調整
		Gui.LayoutManager _mgr = Gui.LayoutManager.GetInstance();
		this.currentCamera.fieldOfView = this.currentCamera.fieldOfView * _mgr.GetViewAspectScale();
		// Published only at the end of Start, so GetInstance returns null before then.
		instance = this;
	}
	
	/// <summary>
	/// 移動アニメーションを停止
	/// </summary>
	public void Destroy()
	{
		// Stops every iTween on the camera. OnEndAnimation will not run, so the base positions
		// keep their old values.
		iTween.Stop(this.gameObject);
		this.isPlayingAnime = false;
	}
	
	/// <summary>
	/// 焦点にするModelControllerを指定してカメラをフォーカスさせる
	/// </summary>
	public void SetFocusModelController(BaseHomeModelController ctrl)
	{
		// モデルを見えなくする &
		// フォーカスを合わせる
		Vector3 _focusPos;
		if(ctrl != null)
		{
			// Requires SetManager to have been called first.
			this.mgr.SetVisibleMyself(false);
			// ゲスト時の対応のためにMyself以外見えないように
			this.mgr.SetVisibleOtherThan(false, ctrl.GetAvatarObject());

			this.focusModelCtrl = ctrl;
			this.focusModelCtrl.PlayJump();
			this.focusModelCtrl.ChangeViewModeUI(BaseHomeModelUI.ViewMode.Focus);
			this.focusModelCtrl.SleepState();
			this.focusModelCtrl.ToFrontAngle();
			
			// The base is set to the target now and set again to the reached position in
			// OnEndAnimation.
			_focusPos = this.GetFocusCameraPosition();
			baseGlobalPos = _focusPos;
		}
		else
		{
			// モデルを再表示する
			_focusPos = this.defaultGlobalPos;
			
			if(this.focusModelCtrl != null)
			{
				this.focusModelCtrl.ChangeViewModeUI(BaseHomeModelUI.ViewMode.Default);
				this.focusModelCtrl.RestartState();
			}
			
			this.focusModelCtrl = null;
			// ゲスト時の対応
			this.mgr.SetVisibleMyself(true);
			this.mgr.SetVisiblePartyMember(true, 0.0f);  // パーティモデルの初期状態を設定
			baseGlobalPos = _focusPos;
		}
		
		// 初期座標から移動（iTweenで位置移動）
		iTween.MoveTo(this.gameObject, iTween.Hash(
			"x", _focusPos.x,
			"y", _focusPos.y,
			"z", _focusPos.z,
			"time", 0.5f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnEndAnimation",
			"oncompletetarget", this.gameObject));
		
		// アニメ中にフラグオン
		this.isPlayingAnime = true;
	}
	
	/// <summary>
	/// アニメーション中？
	/// </summary>
	public bool IsPlayingAnimation()
	{
		return this.isPlayingAnime;
	}
	
	/// <summary>
	/// ズームを設定（百分率）
	/// </summary>
	public void SetZoom(float percent)
	{
		percent = Mathf.Max(percent, 0);
		// Clamped to 0..1; for example, 1.3 becomes 1.
		percent = Mathf.Min(percent, 1);

		if(this.focusModelCtrl != null)
		{
			// フォーカスモードが有効ならガルマ座標を移動
			Vector3 _targetGlobalPos = this.baseGlobalPos + this.deltaZoomPosition * percent;
			// Focused: the world position is the base plus the offset times percent. The Y scroll
			// limits are left unchanged.
			this.transform.position = _targetGlobalPos;
		}
		else
		{
			// フォーカスモードが無効ならローカル座標を移動
			Vector3 _targetLocalPos = this.baseLocalPos + this.deltaZoomPosition * percent;
			this.transform.localPosition = _targetLocalPos;
			
			// ズーム後の最小値と最大値を更新
			this.minLocalPositionY = this.baseLocalPos.y + ( (MYSELF_ZOOM_MIN_Y - this.baseLocalPos.y) * percent);
			// The Y limits move toward the constants as zoom grows. For example, with base Y 110
			// and percent 0.5, min = 110 + (20−110)×0.5 = 65 and max = 110 + (160−110)×0.5 = 135.
			this.maxLocalPositionY = this.baseLocalPos.y + ( (MYSELF_ZOOM_MAX_Y - this.baseLocalPos.y) * percent);
		}
		
		// Stored after clamping, so AddZoom accumulates from a value always within 0..1.
		this.zoomPercent = percent;
	}
	
	/// <summary>
	/// ズームを設定（差分）
	/// </summary>
	public void AddZoom(float percent)
	{
		// ズーム中は無効
		if(this.isPlayingAnime){return;}
		
		// 現在位置を更新
		this.zoomPercent += percent;
		this.SetZoom(this.zoomPercent);
	}
	
	/// <summary>
	/// Yの移動を初期状態に戻す
	/// </summary>
	public void ResetMoveY()
	{
		Vector3 _pos = this.transform.localPosition;
		_pos.y = MYSELF_ZOOM_DEFAULT_Y;
		this.transform.localPosition = _pos;
		// Only local Y is set here. UpdateZoomPosition then re-derives the zoom from the new
		// offset, which moves the camera again.
		this.UpdateZoomPosition();
	}
	
	/// <summary>
	/// 上下移動
	/// </summary>
	public void MoveY(float moveY)
	{
		if(this.focusModelCtrl != null)
		{
			// フォーカスモードが有効ならガルマ座標を移動
			float _scale = moveY / 10;	// ガルマ座標系に変換
			Vector3 _pos = this.transform.position;
			_pos.y += _scale;
			this.transform.position = _pos;
			// Focused mode divides the input by 10 and shifts both the camera and the base by that
			// amount, so the zoom offset stays relative to the new base. No clamping applies in
			// this mode.
			this.baseGlobalPos.y += _scale;
		}
		else
		{
			// フォーカスモードが無効ならローカル座標を移動
			Vector3 _pos = new Vector3();
			_pos = this.transform.localPosition;
			
			// スクロールする余白領域を更新
			float _calcY = _pos.y + moveY;
			_calcY = Mathf.Max(_calcY, this.minLocalPositionY);
			// Keeps Y between the limits that SetZoom last derived.
			_calcY = Mathf.Min(_calcY, this.maxLocalPositionY);
			
			_pos.y = _calcY;
			this.transform.localPosition = _pos;
		}
		
		this.UpdateZoomPosition();
	}
	
	/// <summary>
	/// カメラHeightに現在の位置からズーム値を計算し更新
	/// </summary>
	private void UpdateZoomPosition()
	{
		if(this.focusModelCtrl != null)
		{
			// フォーカスモードが有効ならガルマ座標
			Vector3 _pos = this.transform.position;
			Vector3 _movePos = new Vector3(_pos.x - this.baseGlobalPos.x, _pos.y - this.baseGlobalPos.y, _pos.z - this.baseGlobalPos.z);
			
			if(_movePos.z > 0)
			{
				// Only a forward Z offset counts as zoom; zero or backward gives 0. For example, a
				// Z offset of 60 with zoomLength 120 gives 0.5.
				float _per = _movePos.z / this.zoomLength;
				this.SetZoom(_per);
			}
			else
			{
				this.SetZoom(0);
			}
		}
		else
		{
			// フォーカスモードが無効ならローカル座標
			Vector3 _pos = this.transform.localPosition;
			Vector3 _movePos = new Vector3(_pos.x - this.baseLocalPos.x, _pos.y - this.baseLocalPos.y, _pos.z - this.baseLocalPos.z);
			
			if(_movePos.z > 0)
			{
				// Scales the current offset up to full zoom length to find the Y offset at full
				// zoom, then clamps it to −90..50. For example, offset (x, 30, 60) with length 120
				// gives Y 60, which is clamped to 50.
				Vector3 _beforeMovePos = _movePos * (this.zoomLength / _movePos.z);
				_beforeMovePos.y = Mathf.Max(_beforeMovePos.y, -90);	// 最小値
				_beforeMovePos.y = Mathf.Min(_beforeMovePos.y, 50);	// 最大値
				this.deltaZoomPosition.y = _beforeMovePos.y;
				
				float _per = _movePos.z / this.zoomLength;
				this.SetZoom(_per);
			}
			else
			{
				this.SetZoom(0);
			}
		}
	}

	//Update is called once per frame
	void Update () {
		this.UpdateTouch();
	}
	
	/// <summary>
	/// タッチ処理を実装
	/// </summary>
	private void UpdateTouch()
	{
		if(WLNGUITools.IsHitByDefaultNGUICamera(null, false))
		{
			// Touches over NGUI are left to the UI.
			return;	// NGUI処理でイベントハンドリングされたら終了
		}
		
		float _rayDistance = float.PositiveInfinity;
		// Only colliders on the avatar layer are tested.
		int _layerMask = 1 << LayerMask.NameToLayer(EaUtility.LAYER_AVATAR);
		
		if(Input.touchCount > 0)
		{
			// タップされたか判定
			foreach (Touch _touch in Input.touches) {
				bool _hited = false;
				if (_touch.phase == TouchPhase.Began) {
					Vector3 _pos = new Vector3(_touch.position.x, _touch.position.y, 0);
					Ray _ray = this.currentCamera.ScreenPointToRay(_pos);
					
					// RaycastAll returns hits in no set order, so the first controller found in
					// the array is the one clicked, not necessarily the nearest.
					RaycastHit[] _hits = Physics.RaycastAll(_ray, _rayDistance, _layerMask);
					foreach(RaycastHit _hit in _hits)
					{
						GameObject _go = _hit.collider.gameObject;
						BaseHomeModelController _modelCtrl = _go.GetComponent<BaseHomeModelController>();
						
						if(_modelCtrl != null)
						{
							_hited = true;
							_modelCtrl.OnClickModel();
							break;
						}
					}
				}
				
				// ヒットしていた場合は終了
				if(_hited){break;}
			}
		}
	}

	/// <summary>
	/// フォーカス時のカメラppsiotionを計算
	/// </summary>
	private Vector3 GetFocusCameraPosition()
	{
		// モデルポジション
		Vector3 _targetPos = this.focusModelCtrl.GetAvatarObject().GetCenterPosition();
		
		// カメラモデル距離
		Vector3 _delta = this.defaultGlobalPos - _targetPos;
		_delta *= 0.4f;
		Vector3 _camPos = this.defaultGlobalPos;
		_camPos.x = _targetPos.x;
		_camPos.y = _targetPos.y + 0.03f; // + 0.03f　で胸の高さにする
		// All three axes are replaced, so the result depends only on the model center: same X,
		// slightly higher, and 0.3 units toward −Z.
		_camPos.z = _targetPos.z - 0.3f;
		
		return _camPos;
	}
	
	/// <summary>
	/// ズーム距離を更新する
	/// </summary>
	private void UpdateDeltaPosition()
	{
		if(this.focusModelCtrl != null)
		{
			// 胸の高さと顔の高さからズーム値を割り出す
			Vector3 _targetPos = this.focusModelCtrl.GetAvatarObject().GetCenterPosition();
			// The zoom target sits 0.05 below and 0.05 toward −Z from the model center.
			Vector3 _basePosition = new Vector3(_targetPos.x, _targetPos.y - 0.05f, _targetPos.z - 0.05f);
			
			// ズーム値を割り出す
			this.deltaZoomPosition = new Vector3(_basePosition.x - this.baseGlobalPos.x, _basePosition.y - this.baseGlobalPos.y, _basePosition.z - this.baseGlobalPos.z);
			this.deltaZoomPosition *= 0.5f;	// さらに半分にしとく
			
			// 下移動の最小値を計算
			GameObject _rootBone = this.focusModelCtrl.GetAvatarObject().GetRootGameObject();
			GameObject _headBone = this.focusModelCtrl.GetAvatarObject().GetBoneHeadObject();
			this.minGlobalPositionY = (_rootBone.transform.position.y);
			this.maxGlobalPositionY = (_headBone.transform.position.y);
			
			// ズームの長さを保存
			this.zoomLength = Mathf.Abs(this.deltaZoomPosition.z);
		}
		else
		{
			// デフォルトは上記と逆の値で
			Vector3 _zoomLocalVec = new Vector3(MYSELF_ZOOM_MAX_X, MYSELF_ZOOM_DEFAULT_Y, MYSELF_ZOOM_MAX_Z);
			this.deltaZoomPosition = new Vector3(_zoomLocalVec.x - this.defaultLocalPos.x, _zoomLocalVec.y - this.defaultLocalPos.y, _zoomLocalVec.z - MYSELF_ZOOM_MIN_Z);
			// Unfocused, the offset and length go back to the fixed local values.
			this.zoomLength = MYSELF_ZOOM_LENGTH_Z;
		}
	}

	/// <summary>
	/// 移動アニメーション終了
	/// </summary>
	private void OnEndAnimation()
	{
		// アニメ中フラグをオフ
		this.isPlayingAnime = false;
		
		// 中心点保持
		if(this.focusModelCtrl != null)
		{
			// Focused: the point the tween reached becomes the zoom base.
			this.baseGlobalPos = this.transform.position;
			this.baseLocalPos = this.transform.localPosition;
		}
		else
		{
			this.baseGlobalPos = this.defaultGlobalPos;
			this.baseLocalPos = this.defaultLocalPos;
		}
		
		// Runs after the base is stored, because focus mode measures the offset from
		// baseGlobalPos.
		this.UpdateDeltaPosition();
	}
}
