/*
 * Moves the avatar preview camera for zoom and vertical panning. Zoom is a fraction from 0 to 1:
 * it places the camera at defaultPosition plus that fraction of deltaZoomPosition and sets the
 * vertical pan range. MoveY pans within that range and then derives the zoom back from the new
 * position. Tweens to the default or face position derive zoom the same way when they end and pass
 * it to the caller's callback. Visibility is set through the culling mask, and a hide requested
 * before Initialize is kept until it runs.
 */
using UnityEngine;

public class EaAvatarPreviewCamera : MonoBehaviour
{
	protected Vector3 zoomFacePosition  = new Vector3(0, 320, 260);		// 拡大時の表示位置
	private Vector3 maxZoomPosition     = new Vector3(0, 210, 260);		// 最大拡大時の表示位置
	private const float ZOOM_MAX_Y      = 340;
	private const float ZOOM_MIN_Y      = 45;
	private const float ZOOM_DEFAULT_Y  = 210;
	private const float ZOOM_MIN_Z      = 1000;
	private const float ZOOM_MAX_Z      = 260;
	private const float ZOOM_LENGTH_Z   = -740;

	private Camera previewCamera;
	private Vector3 defaultPosition;
	private Vector3 deltaZoomPosition;
	private float minPositionY;
	private float   maxPositionY = ZOOM_MAX_Y;
	private float   zoomPercent;
	private int     startCullingMask = -1;
	private bool    visible          = true;
	private int     defaultCullingMask;

	// スライドアニメーション終了時のコールバック
	private System.Action<float> callbackEndAnimation;

	void Start()
	{
		Initialize();
	}

	private void Update()
	{

	}

	/// <summary>
	/// 初期化処理
	/// </summary>
	public void Initialize()
	{
		this.previewCamera = GetComponent<Camera>();
		
		defaultPosition = this.transform.localPosition;
		// X and Y run from the start position to maxZoomPosition. Z runs from the fixed 1000 to
		// 260, a depth change of −740 whatever the start depth.
		this.deltaZoomPosition = new Vector3(maxZoomPosition.x - this.defaultPosition.x, maxZoomPosition.y - this.defaultPosition.y, maxZoomPosition.z - ZOOM_MIN_Z);
		this.minPositionY = this.defaultPosition.y;
		this.maxPositionY = this.defaultPosition.y;
		
		Main.ViewportToMainCamera(this.previewCamera);
		
		this.defaultCullingMask = this.previewCamera.cullingMask;
		// Applies a hide requested before the camera was found; −1 means no mask is pending.
		if (this.startCullingMask >= 0)
		{
			this.previewCamera.cullingMask = this.startCullingMask;
			this.startCullingMask = -1;
		}
	}

	/// <summary>
	/// 表示・非表示設定
	/// </summary>
	/// <param name="_visible"> 表示・非表示 </param>
	public void SetVisible(bool _visible)
	{
		this.visible = _visible;
		
		if (this.previewCamera != null)
		{
			if (_visible)
			{
				this.previewCamera.cullingMask = this.defaultCullingMask;
			}
			else
			{
				this.previewCamera.cullingMask = 0;
			}
		}
		else
		{
			// ウインドウがActiveになる前に呼ばれた場合を考慮して表示非表示情報を保存しておく.
			if (_visible == false)
			{
				// Hiding stores an empty mask. Showing before initialisation clears it, because the
				// camera's own mask is kept as the default.
				this.startCullingMask = 0;
			}
			else
			{
				this.startCullingMask = -1;
			}
		}
	}

	/// <summary>
	/// 表示・非表示状態の取得
	/// </summary>
	/// <returns></returns>
	public bool IsVisible()
	{
		return this.visible;
	}

	/// <summary>
	/// カメラ拡大率設定
	/// </summary>
	/// <param name="percent"></param>
	public void SetZoom(float percent)
	{
		percent = Mathf.Max(percent, 0.0f);
		percent = Mathf.Min(percent, 1.0f);
		
		// The pan limits move from the start height toward 45 and 340. With a start y of 210 and
		// percent 0.5 they become 127.5 and 275.
		Vector3 pos = this.defaultPosition + this.deltaZoomPosition * percent;
		
		this.transform.localPosition = pos;
		this.minPositionY = this.defaultPosition.y + (ZOOM_MIN_Y - this.defaultPosition.y) * percent;
		this.maxPositionY = this.defaultPosition.y + (ZOOM_MAX_Y - this.defaultPosition.y) * percent;
		this.zoomPercent  = percent;
	}

	/// <summary>
	/// カメラ拡大率加算
	/// </summary>
	/// <param name="percent"></param>
	public void AddZoom(float percent)
	{
		// SetZoom stores zoomPercent clamped, so repeated additions past 1 don't build up.
		this.zoomPercent += percent;
		this.SetZoom(this.zoomPercent);
	}

	/// <summary>
	/// カメラYを移動させ, ズームの更新
	/// </summary>
	/// <param name="moveY"></param>
	public void MoveY(float moveY)
	{
		Vector3 pos;
		pos = new Vector3();
		pos = this.transform.localPosition;

		float y = pos.y + moveY;
		// Clamped to the limits set by the last SetZoom. At zoom 0 both limits equal the start
		// height, so there is no panning.
		y   = Mathf.Max(y, this.minPositionY);
		y   = Mathf.Min(y, this.maxPositionY);
		
		pos.y                        = y;
		this.transform.localPosition = pos;
		this.UpdateZoomPosition();
	}
		
	/// <summary>
	/// カメラを通常の位置に移動される.
	/// </summary>
	/// <param name="callback"></param>
	public void MoveToDefaultPosition(System.Action<float> callback)
	{
		iTween.MoveTo(this.gameObject, iTween.Hash(
			"islocal", true,
			"x", this.defaultPosition.x,
			"y", this.defaultPosition.y,
			"z", this.defaultPosition.z,
			"time", 0.3f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnEndMoveAnimation",
			"oncompletetarget", this.gameObject
		));
		
		// Stored after the tween starts, and a new move replaces any callback still pending.
		this.callbackEndAnimation = callback;
	}

	/// <summary>
	/// カメラを顔の位置に移動させる
	/// </summary>
	/// <param name="callback"></param>
	public void MoveToFacePosition(System.Action<float> callback)
	{
		iTween.MoveTo(this.gameObject, iTween.Hash(
			"islocal", true,
			"x", this.zoomFacePosition.x,
			"y", this.zoomFacePosition.y,
			"z", this.zoomFacePosition.z,
			"time", 0.3f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnEndMoveAnimation",
			"oncompletetarget", this.gameObject
		));

		this.callbackEndAnimation = callback;
	}

	/// <summary>
	/// カメラの拡大率の取得
	/// </summary>
	/// <returns></returns>
	public float GetZoomPercent()
	{
		return this.zoomPercent;
	}

	/// <summary>
	/// カメラの拡大表示位置を更新
	/// </summary>
	private void UpdateZoomPosition()
	{
		Vector3 pos = this.transform.localPosition;
		Vector3 diff = new Vector3(pos.x - this.defaultPosition.x, pos.y - this.defaultPosition.y, pos.z - this.defaultPosition.z);
		
		if (diff.z < 0)
		{
			// Scaling the offset to the full −740 depth gives the Y change a full zoom would have,
			// limited to −165..130. SetZoom then applies it times the same percent, so the camera
			// keeps its current height unless clamped. For example, diff (0, 40, −370) gives
			// percent 0.5 and zoom.y 80, putting y back at start + 40.
			Vector3 zoom = diff * (ZOOM_LENGTH_Z / diff.z);
			zoom.y         = Mathf.Max(zoom.y, -165);
			zoom.y         = Mathf.Min(zoom.y, 130);
			this.deltaZoomPosition.y = zoom.y;
			
			float percent = diff.z / ZOOM_LENGTH_Z;
			this.SetZoom(percent);
		}
		else
		{
			// At or behind the start depth, zoom resets to 0, which returns the camera to the
			// start position.
			this.SetZoom(0);
		}
	}

	/// <summary>
	/// カメラのアニメーション終了時にコールバックする関数
	/// </summary>
	private void OnEndMoveAnimation()
	{
		// Recomputes zoom from where the tween ended, so later MoveY and AddZoom start from the
		// actual position. The callback runs once and receives that zoom.
		this.UpdateZoomPosition();
		if (this.callbackEndAnimation != null)
		{
			this.callbackEndAnimation(this.zoomPercent);
			this.callbackEndAnimation = null;
		}
	}
}
