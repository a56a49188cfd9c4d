// Stand-in for NGUI's UIDragScrollView: passes the touches on an item to the scroll view holding it.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	// The scroll view to drive; when not set, the nearest one above the item.
	public UIScrollView scrollView;

	UIScrollView FindScrollView()
	{
		if (scrollView != null)
		{
			return scrollView;
		}
		for (Transform t = transform; t != null; t = t.parent)
		{
			UIScrollView found = t.GetComponent<UIScrollView>();
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	void OnPress(bool pressed)
	{
		UIScrollView sv = FindScrollView();
		if (enabled && sv != null)
		{
			sv.Press(pressed);
		}
	}

	void OnDrag(Vector2 delta)
	{
		UIScrollView sv = FindScrollView();
		if (enabled && sv != null)
		{
			sv.Drag(delta);
		}
	}
}
