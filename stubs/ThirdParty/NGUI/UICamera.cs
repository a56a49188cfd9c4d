// Stand-in for NGUI's UICamera: the touch that the UI events come from, and the way the start or a test touches the UI.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		// Where the touch is on the screen, in pixels.
		public Vector2 pos;
		// The object the touch went down on, while it is held.
		public GameObject pressed;
		// The object being dragged by it, while it is.
		public GameObject dragged;
	}

	static readonly MouseOrTouch[] mouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };

	// The touch whose event is being sent, null between events.
	public static MouseOrTouch currentTouch;

	// The object under the touch: where a drag is dropped. The start or a test sets it before ending a drag.
	public static GameObject hoveredObject;

	// The touch of a mouse button (0 is the one that touches here).
	public static MouseOrTouch GetMouse(int button)
	{
		return mouse[button];
	}

	// Sends an event to an active object's scripts, with the touch as currentTouch while they run.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return;
		}
		MouseOrTouch previous = currentTouch;
		currentTouch = mouse[0];
		try
		{
			MessageSender.Send(go, funcName, obj);
		}
		finally
		{
			currentTouch = previous;
		}
	}

	// Whether a touch can reach the object: it is active and its collider, if it has one, is switched on.
	public static bool IsTouchable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return false;
		}
		Collider col = go.GetComponent<Collider>();
		return col == null || col.enabled;
	}

	// A finger goes down on the object at pos (OnPress(true)); false when the object cannot be touched.
	public static bool Press(GameObject go, Vector2 pos)
	{
		if (!IsTouchable(go))
		{
			return false;
		}
		MouseOrTouch touch = mouse[0];
		touch.pos = pos;
		touch.pressed = go;
		touch.dragged = null;
		Notify(go, "OnPress", true);
		return true;
	}

	// The held finger moves by delta: the first move starts a drag (OnDragStart), each sends OnDrag(delta).
	public static void Drag(Vector2 delta)
	{
		MouseOrTouch touch = mouse[0];
		GameObject go = touch.pressed;
		if (go == null)
		{
			return;
		}
		touch.pos += delta;
		if (touch.dragged == null)
		{
			touch.dragged = go;
			Notify(go, "OnDragStart", null);
		}
		Notify(go, "OnDrag", delta);
	}

	// The finger goes up: a drag ends (OnDragEnd, then OnDrop on hoveredObject), the object gets OnPress(false), and
	// a touch that did not drag is a click (OnClick).
	public static void Release()
	{
		MouseOrTouch touch = mouse[0];
		GameObject go = touch.pressed;
		if (go == null)
		{
			return;
		}
		GameObject dragged = touch.dragged;
		if (dragged != null)
		{
			Notify(dragged, "OnDragEnd", null);
		}
		Notify(go, "OnPress", false);
		if (dragged != null)
		{
			Notify(hoveredObject, "OnDrop", dragged);
		}
		else
		{
			Notify(go, "OnClick", null);
		}
		touch.pressed = null;
		touch.dragged = null;
	}

	// A tap on the object at the touch's last position: press, release, click. False when the object cannot be touched.
	public static bool Click(GameObject go)
	{
		if (!Press(go, mouse[0].pos))
		{
			return false;
		}
		Release();
		return true;
	}
}
