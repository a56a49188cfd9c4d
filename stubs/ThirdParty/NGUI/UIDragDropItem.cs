// Stand-in for NGUI's UIDragDropItem: an object the player drags and drops, with steps a subclass extends.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	// The transform that moves with the drag.
	protected Transform mTrans;
	// When the current touch went down.
	protected float mPressTime = 0f;
	// Set by OnDragDropStart, cleared by OnDragDropRelease.
	protected bool mDragging = false;

	void OnDragStart()
	{
		if (enabled && !mDragging)
		{
			OnDragDropStart();
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && mDragging)
		{
			OnDragDropMove(new Vector3(delta.x, delta.y, 0f));
		}
	}

	// The drop goes to the object under the touch.
	void OnDragEnd()
	{
		if (mDragging)
		{
			OnDragDropRelease(UICamera.hoveredObject);
		}
	}

	// The drag begins.
	protected virtual void OnDragDropStart()
	{
		if (mTrans == null)
		{
			mTrans = transform;
		}
		mDragging = true;
	}

	// The touch moved by delta: the item follows it.
	protected virtual void OnDragDropMove(Vector3 delta)
	{
		if (mTrans == null)
		{
			mTrans = transform;
		}
		mTrans.localPosition += delta;
	}

	// The item was let go over surface (null when over nothing).
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mDragging = false;
	}
}
