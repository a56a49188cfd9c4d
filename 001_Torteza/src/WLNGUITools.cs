using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Finds the NGUI foreground and background cameras and anchors by scene object name and caches
/// them in static fields.
/// </summary>
public class WLNGUITools {
	//Default
	private static string BASE_ATTACH_OBJECT = "NGUIAnchor";
	private static string BASE_CAMERA_NAME = "NGUICamera";
	private static Camera defaultCamera;
	private static UIAnchor defaultAnchor;
	private static int defaultMask;

	//BG
	private static string BG_ATTACH_OBJECT = "NGUIBackAnchor";
	private static string BG_CAMERA_NAME = "NGUIBackCamera";
	private static Camera bgCamera;
	private static UIAnchor bgAnchor;
	private static int bgMask;

	private static string BASE_LAYER = "2D UI";
	/// <summary>
	/// Gets the camera list.
	/// </summary>
	/// <returns>The camera list.</returns>
	public static List<Camera> GetCameraList()
	{
		return new List<Camera>{GetDefaultCamera(), GetBackgroundCamera()};
	}

	/// <summary>
	/// Gets the anchor list.
	/// </summary>
	/// <returns>The anchor list.</returns>
	public static List<UIAnchor> GetAnchorList()
	{
		return new List<UIAnchor>{GetDefaultAnchor(), GetBackgroundAnchor()};
	}

	/// <summary>
	/// Copies viewport rect, orthographic size and vertical pixel offset from the default camera
	/// and anchor onto the given pair; both default lookups must succeed or this throws.
	/// </summary>
	public static void SyncDefault(Camera _camera, UIAnchor _anchor)
	{
		Camera camera = GetDefaultCamera();
		UIAnchor anchor = GetDefaultAnchor();

		_camera.rect = camera.rect;
		_camera.orthographicSize = camera.orthographicSize;
		_anchor.pixelOffset.y = anchor.pixelOffset.y;
	}

	/// <summary>
	/// Gets the default camera.
	/// </summary>
	/// <returns>The default camera.</returns>
	public static Camera GetDefaultCamera()
	{
		// A Unity null check, so a cached camera that was destroyed is looked up again.
		if(defaultCamera == null) {
			GameObject goCam = GameObject.Find(BASE_CAMERA_NAME);
			if(goCam != null) {
				defaultCamera = goCam.camera;
				// The culling mask is captured at first lookup only, so GetDefaultCameraMask
				// returns zero until GetDefaultCamera has found the camera.
				defaultMask = defaultCamera.cullingMask;
			}
		}
		return defaultCamera;
	}

	/// <summary>
	/// Gets the default layer.
	/// </summary>
	/// <returns>The default layer.</returns>
	public static int GetDefaultLayer()
	{
		return LayerMask.NameToLayer(BASE_LAYER);
	}

	/// <summary>
	/// Gets the default camera mask.
	/// </summary>
	/// <returns>The default camera mask.</returns>
	public static int GetDefaultCameraMask()
	{
		return defaultMask;
	}

	/// <summary>
	/// Gets the default NGU icamera.
	/// </summary>
	/// <returns>The default NGU icamera.</returns>
	public static UICamera GetDefaultNGUICamera()
	{
		Camera camera = GetDefaultCamera();
		if(camera != null) {
			return camera.GetComponent<UICamera>();
		}
		return null;
	}
	
	/// <summary>
	/// Determines whether this instance is hit by default NGUIC amera the specified exceptionObj isPrintLog.
	/// </summary>
	/// <returns><c>true</c> if this instance is hit by default NGUIC amera the specified exceptionObj isPrintLog; otherwise, <c>false</c>.</returns>
	/// <param name="exceptionObj">Exception object.</param>
	/// <param name="isPrintLog">If set to <c>true</c> is print log.</param>
	public static bool IsHitByDefaultNGUICamera(GameObject exceptionObj = null, bool isPrintLog = false)
	{
		// Only touches in the Began phase count; with several, the last one in the array gives the
		// ray position.
		bool flg = false;
		bool isHit = false;
		Vector3 screenPos = Vector3.zero;
		if(Input.touchCount > 0) {
			foreach(Touch t in Input.touches) {
				if(t.phase == TouchPhase.Began) {
					flg = true;
					screenPos = new Vector3(t.position.x, t.position.y, 0f);
				}
			}
		}

		if(flg){
			Camera camera = GetDefaultCamera();

			// 画面のタッチ位置からレイを飛ばす
			Ray ray = camera.ScreenPointToRay (screenPos);
			RaycastHit hit = new RaycastHit ();
			// Converts the layer index to a bit mask so the raycast tests only the UI layer.
			int defaultLayer = 1 << LayerMask.NameToLayer (BASE_LAYER);
			if (Physics.Raycast (ray, out hit, Mathf.Infinity, defaultLayer)) {
				// A hit on exceptionObj is reported as no hit, letting a caller ignore its own
				// collider.
				if (exceptionObj != hit.collider.gameObject) {
					if (isPrintLog) {
						AppDebug.Log.Warning ("[WLNGUITools] hit object - " + hit.collider.name);
					}
					isHit = true;
				}
			}
		}

		return isHit;
	}

	/// <summary>
	/// Create the specified prefabPath and attachTransform.
	/// </summary>
	/// <param name="prefabPath">Prefab path.</param>
	/// <param name="attachTransform">Attach transform.</param>
	public static GameObject Create(string prefabPath, Transform attachTransform = null)
	{
		string resPath = GetFromResourcePath(prefabPath);

		// Without a parent the prefab goes under the default anchor, which must exist in the
		// scene.
		if(attachTransform == null) {
			attachTransform = GameObject.Find(BASE_ATTACH_OBJECT).transform;
		}

		GameObject prefab = Resources.Load(resPath) as GameObject;
		GameObject gameObj = Object.Instantiate(prefab) as GameObject;

		gameObj.transform.parent = attachTransform;
		// Scale and position are reset after reparenting so the instance sits at the anchor origin
		// at unit scale.
		gameObj.transform.localScale = Vector3.one;

		gameObj.transform.localPosition = Vector3.zero;

		return gameObj;
	}

	/// <summary>
	/// Delete the specified gameObj.
	/// </summary>
	/// <param name="gameObj">Game object.</param>
	public static void Delete(GameObject gameObj)
	{
		Object.Destroy(gameObj);
	}

	/// <summary>
	/// Gets from resource path.
	/// </summary>
	/// <returns>From resource path.</returns>
	/// <param name="path">Path.</param>
	public static string GetFromResourcePath(string path)
	{
		// All prefabs loaded through Create live under this Resources folder.
		return "prefabs/atlas/" + path;
	}

	/// <summary>
	/// Gets the attach transform.
	/// </summary>
	/// <returns>The attach transform.</returns>
	public static Transform GetDefaultAttachTransform()
	{
		return GameObject.Find(BASE_ATTACH_OBJECT).transform;
	}

	/// <summary>
	/// Gets the default anchor.
	/// </summary>
	/// <returns>The default anchor.</returns>
	public static UIAnchor GetDefaultAnchor()
	{
		// Throws if the anchor object is absent from the scene, unlike the camera lookups, which
		// return null.
		if(defaultAnchor == null) {
			defaultAnchor = GameObject.Find(BASE_ATTACH_OBJECT).GetComponent<UIAnchor>();
		}
		return defaultAnchor;
	}
	
	/// <summary>
	/// Gets the background camera.
	/// </summary>
	/// <returns>The background camera.</returns>
	public static Camera GetBackgroundCamera()
	{
		// Same caching as the default camera; the background mask is captured only on first
		// successful lookup.
		if(bgCamera == null) {
			GameObject goCam = GameObject.Find(BG_CAMERA_NAME);
			if(goCam != null) {
				bgCamera = goCam.camera;
				bgMask = bgCamera.cullingMask;
			}
		}
		return bgCamera;
	}

	/// <summary>
	/// Gets the background attach transform.
	/// </summary>
	/// <returns>The background attach transform.</returns>
	public static Transform GetBackgroundAttachTransform()
	{
		return GameObject.Find(BG_ATTACH_OBJECT).transform;
	}

	/// <summary>
	/// Gets the background anchor.
	/// </summary>
	/// <returns>The background anchor.</returns>
	public static UIAnchor GetBackgroundAnchor()
	{
		if(bgAnchor == null) {
			bgAnchor = GameObject.Find(BG_ATTACH_OBJECT).GetComponent<UIAnchor>();
		}
		return bgAnchor;
	}
}
