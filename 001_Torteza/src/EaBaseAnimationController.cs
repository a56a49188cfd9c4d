/*
 * Base for animation controllers that take over the main camera. InitializeMainCamera saves the
 * camera's current local transform and lens settings, then applies the inspector defaults.
 * PopCameraInfo writes the saved values back. OnEndAnimation is an empty virtual hook that
 * EaAnimationEventReceiver calls with the event name.
 */
using UnityEngine;

/// <summary>
/// アニメーション制御基底クラス
/// </summary>
public class EaBaseAnimationController : MonoBehaviour {
	#region field

	/// <summary>アニメーターコントローラ</summary>
	public RuntimeAnimatorController baseAnimatorController;

	/// <summary>カメラのデフォルト位置</summary>
	public Vector3 startCameraPosition = Vector3.zero;

	/// <summary>カメラのデフォルト回転</summary>
	public Vector3 startCamearaRotation = Vector3.zero;

	/// <summary>カメラのデフォルトスケール</summary>
	public Vector3 startCameraScale = Vector3.one;

	/// <summary>カメラのデフォルトのフレームの視野（パースの設定）</summary>
	public float fieldOfView = 40f;

	/// <summary>カメラのデフォルトのクリップ値（近）</summary>
	public float clipNear = 1f;

	/// <summary>カメラのデフォルトのクリップ値（遠）</summary>
	public float clipFar = 1000f;

	/// <summary>カメラのデフォルトの深さ</summary>
	public float depth = 5f;

	/// <summary>バックアップ位置</summary>
	private Vector3 backUpCameraPosition;

	/// <summary>バックアップ回転</summary>
	private Quaternion backUpCameraRotation;

	/// <summary>バックアップスケール</summary>
	private Vector3 backUpCameraScale;

	/// <summary>バックアップのフレームの視野（パースの設定）</summary>
	private float backUpFieldOfView;

	/// <summary>バックアップのクリップ値（近）</summary>
	private float backUpClipNear;

	/// <summary>バックアップのクリップ値（遠）</summary>
	private float backUpClipFar;

	/// <summary>バックアップの深さ</summary>
	private float backUpDepth;

	#endregion

	#region Monobehavior

	void Start() {
	}

	void Update() {
	}

	#endregion

	protected void InitializeMainCamera() {
		// Saving before overwriting lets PopCameraInfo restore the camera as it was before the
		// animation. A second InitializeMainCamera without a pop in between would save the
		// defaults instead, and the original camera state would be lost.
		PushCameraInfo();
		Camera camera = Camera.main;
		if (camera != null) {
			camera.transform.localPosition = startCameraPosition;
			// startCamearaRotation holds Euler angles in degrees and is converted here, while the
			// backup stores the Quaternion directly.
			camera.transform.localRotation = Quaternion.Euler(startCamearaRotation);
			camera.transform.localScale = startCameraScale;
			camera.fieldOfView = fieldOfView;
			camera.nearClipPlane = clipNear;
			camera.farClipPlane = clipFar;
			camera.depth = depth;
		}
	}
	
	/// <summary>
	/// Restores only what the last PushCameraInfo saved. If no push has run, the backup fields
	/// still hold their default zero values, so position, scale and the clip planes would all
	/// become zero.
	/// </summary>
	protected void PopCameraInfo() {
		Camera camera = Camera.main;
		if (camera != null) {
			camera.transform.localPosition = backUpCameraPosition;
			camera.transform.localRotation = backUpCameraRotation;
			camera.transform.localScale = backUpCameraScale;
			camera.fieldOfView = backUpFieldOfView;
			camera.nearClipPlane = backUpClipNear;
			camera.farClipPlane = backUpClipFar;
			camera.depth = backUpDepth;
		}
	}

	protected void PushCameraInfo() {
		Camera camera = Camera.main;
		if (camera != null) {
			backUpCameraPosition = camera.transform.localPosition;
			backUpCameraRotation = camera.transform.localRotation;
			backUpCameraScale = camera.transform.localScale;
			backUpFieldOfView = camera.fieldOfView;
			backUpClipNear = camera.nearClipPlane;
			backUpClipFar = camera.farClipPlane;
			backUpDepth = camera.depth;
		}
	}

	/// <summary>
	/// Subclasses override this to react when a named animation reports that it has ended.
	/// </summary>
	public virtual void OnEndAnimation(string name) {
		
	}
}
