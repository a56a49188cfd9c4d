/*
 * Lets an avatar icon be dragged onto a target and dropped there. When a drag starts, it leaves a
 * faint copy at the icon's place and lifts the icon itself onto a high-depth panel under the drop
 * parent. On release, a raycast from the default camera checks whether the icon lies over
 * targetCollider; if it does, OnEquip runs on the icon component. The icon is then put back under
 * its original parent at the copy's transform. CancelDragDrop makes the next drag start do
 * nothing.
 */
using UnityEngine;

public class EaAvatarIconDropItem : UIDragDropItem {
	public int depth;
	
	public BoxCollider targetCollider;
	public Transform baseParent;

	/// <summary>
	/// The icon component on the same object, fetched in Start and told to equip on a successful
	/// drop.
	/// </summary>
	private EaAvatarIconBase iconCom;

	private GameObject parentGameObj;

	/// <summary>
	/// Scale used only while pressed, and only while this component is enabled; release restores
	/// Vector3.one.
	/// </summary>
	private static Vector3 PRESS_SCALE = new Vector3( 1.1f, 1.1f, 1.1f );

	private void Start(){
		iconCom = GetComponent<EaAvatarIconBase>();
		baseParent = gameObject.transform.parent;
	}

	private void Update(){
	}

	public void SetParentGameObject(GameObject obj){
		parentGameObj = obj;
	}

	/// <summary>
	/// When no parent has been set, the dragged icon goes under the default attach transform.
	/// </summary>
	private Transform GetDropParentTransform(){
		if(parentGameObj != null){
			return parentGameObj.transform;
		}
		return WLNGUITools.GetDefaultAttachTransform();
	}
		
	private void OnPress(bool isPressed){
		if(isPressed){
			mPressTime = RealTime.time;
		}
		if(enabled){
			if(isPressed){
				gameObject.transform.localScale = PRESS_SCALE;
			}else{
				gameObject.transform.localScale = Vector3.one;
			}
		}
	}

	private GameObject clone;

	private bool isCancel = false;

	public void CancelDragDrop(){
		isCancel = true;
	}


	protected override void OnDragDropStart(){
		// The cancel flag covers a single drag start and is reset here, so later drags work
		// normally.
		if(isCancel){
			isCancel = false;
			return;
		}
		mTrans = transform;
		// The copy stays in the icon's old place at alpha 0.3 on a depth-50 panel, as a
		// placeholder while the real icon is dragged.
		clone = NGUITools.AddChild( transform.parent.gameObject, gameObject );
		clone.transform.localPosition = transform.localPosition;
		clone.transform.localRotation = transform.localRotation;
		clone.transform.localScale = Vector3.one;
		clone.name = transform.gameObject.name;
		clone.layer = WLNGUITools.GetDefaultLayer();

		UIPanel clonePanel = clone.AddComponent<UIPanel>();
		clonePanel.depth = 50;
		clonePanel.alpha = 0.3f;

		// The icon's collider and scroll dragging are switched off for the drag, and a depth-10000
		// panel draws it above other widgets; release undoes all three.
		transform.parent = GetDropParentTransform();
		transform.gameObject.GetComponent<BoxCollider>().enabled = false;
		UIPanel panel = gameObject.AddComponent<UIPanel>();
		panel.depth = 10000;

		UIDragScrollView dScroll = gameObject.GetComponent<UIDragScrollView>();
		if(dScroll != null){
			dScroll.enabled = false;
		}
		base.OnDragDropStart();
	}

	protected override void OnDragDropMove( Vector3 delta ){
		base.OnDragDropMove( delta );
	}

	protected override void OnDragDropRelease( GameObject surface ){
		Vector3 worldPos = gameObject.transform.position;
		// Destroy is deferred until the end of the frame, so the clone's transform can still be
		// read below to restore the icon.
		Destroy( clone );
		if(InRectTargetCollider(worldPos)){
			if(iconCom != null){
				iconCom.OnEquip();
			}
		}
		base.OnDragDropRelease( surface );

		transform.gameObject.GetComponent<BoxCollider>().enabled = true;
		UIDragScrollView dRoll = transform.gameObject.GetComponent<UIDragScrollView>();
		if(dRoll != null){
			dRoll.enabled = true;
		}
		Destroy( transform.gameObject.GetComponent<UIPanel>() );
		Destroy( transform.gameObject.GetComponent<Rigidbody>() );
		// The icon goes back to baseParent, the parent recorded in Start, at the placeholder's
		// position, rotation and scale.
		transform.parent = baseParent;
		transform.localPosition = clone.transform.localPosition;
		transform.localRotation = clone.transform.localRotation;
		transform.localScale = clone.transform.localScale;
	}

	/// <summary>
	/// The icon's world position is converted to a viewport point and then to a camera ray through
	/// it. The result is true if any hit along the unbounded ray is targetCollider, and false when
	/// no target is set.
	/// </summary>
	private bool InRectTargetCollider(Vector3 worldPos){
		if(targetCollider == null){
			return false;
		}
		Camera cam = WLNGUITools.GetDefaultCamera();
		Vector3 viewportPos = cam.WorldToViewportPoint(worldPos);
		Ray ray = cam.ViewportPointToRay(viewportPos);
		foreach(RaycastHit hit in Physics.RaycastAll(ray, float.PositiveInfinity) ){
			if(targetCollider == hit.collider){
				return true;
			}
		}
		return false;
	}

}
