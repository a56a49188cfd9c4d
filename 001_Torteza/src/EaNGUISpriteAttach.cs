/*
 * Keeps a sprite floating above a target object each frame by projecting a point above the target
 * through the target's camera to the screen, then back through the default camera. Nothing happens
 * until SetTargetObjectWithCamera supplies both values; an inactive target or empty viewport hides
 * the sprite at zero scale.
 */
using UnityEngine;

public class EaNGUISpriteAttach : MonoBehaviour {
	private UISprite sprite;
	private GameObject targetObj = null;
	private Camera targetCamera = null;
	private float relativeHeight = 15;
	// Use this for initialization
	void Awake () {
		sprite = gameObject.GetComponent<UISprite>();	
	}
	
	// Update is called once per frame
	void Update () {
		if (targetObj == null || targetCamera == null) {
			return;
		}
		
		if (!targetObj.gameObject.activeSelf || targetCamera.rect.width <= 0 || targetCamera.rect.height <= 0) {
			gameObject.transform.localScale = Vector3.zero;
			return;
		}
		
		gameObject.transform.localScale = Vector3.one;
		Vector3 end = targetObj.transform.position;
		end.y += relativeHeight;
		Vector3 pos2d = targetCamera.WorldToScreenPoint(end);
		Vector3 pos3d = WLNGUITools.GetDefaultCamera().ScreenToWorldPoint(pos2d);
		// The screen point's z is the depth from the target camera, so it is reset to keep the
		// sprite at z zero.
		pos3d.z = 0f;
		transform.position = pos3d;
	}
	
	public void SetRelativeHeight(float height) {
		relativeHeight = height;
	}
	
	public void SetPriority(int priority) {
		// Without a UISprite on this object, the priority is ignored.
		if(sprite == null) return;
		sprite.depth = priority;
	}
	
	public void SetTargetObjectWithCamera(GameObject _obj, Camera _camera) {
		targetObj = _obj;
		targetCamera = _camera;
	}

	public void SetParentTransform(Transform tf){
		gameObject.transform.parent = tf;
	}
}
