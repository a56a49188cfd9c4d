// Stand-in for NGUI's UIScrollView: content moved under its panel's clipping region by drags and by the game.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	// The axes a drag moves the content along.
	public Movement movement = Movement.Horizontal;

	UIPanel mPanel;
	bool mPressed;
	bool mDragStarted;
	bool mStartKnown;
	Vector3 mStartPosition;
	Vector2 mStartClipOffset;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	// True while a touch that has moved the content is held.
	public bool isDragging
	{
		get { return mPressed && mDragStarted; }
	}

	void Awake()
	{
		RememberStart();
	}

	// Where the content starts: ResetPosition goes back there.
	void RememberStart()
	{
		if (mStartKnown)
		{
			return;
		}
		mStartKnown = true;
		mStartPosition = transform.localPosition;
		mStartClipOffset = panel != null ? panel.clipOffset : Vector2.zero;
	}

	// Puts the content back where it was when the scroll view started.
	public void ResetPosition()
	{
		RememberStart();
		transform.localPosition = mStartPosition;
		if (panel != null)
		{
			panel.clipOffset = mStartClipOffset;
		}
	}

	// Moves the content by the amount and the clipping region the other way, so the panel stays on the screen.
	public void MoveRelative(Vector3 relative)
	{
		RememberStart();
		transform.localPosition += relative;
		if (panel != null)
		{
			panel.clipOffset = panel.clipOffset - new Vector2(relative.x, relative.y);
		}
	}

	// A touch on the scroll view (or on an item forwarding to it) went down or up; a release ends the drag.
	public void Press(bool pressed)
	{
		if (!enabled)
		{
			return;
		}
		mPressed = pressed;
		if (!pressed)
		{
			mDragStarted = false;
		}
	}

	// A held touch moved: the content follows it along the scroll view's axes.
	internal void Drag(Vector2 delta)
	{
		if (!enabled || !mPressed)
		{
			return;
		}
		mDragStarted = true;
		if (movement == Movement.Horizontal)
		{
			delta.y = 0f;
		}
		else if (movement == Movement.Vertical)
		{
			delta.x = 0f;
		}
		MoveRelative(new Vector3(delta.x, delta.y, 0f));
	}
}
