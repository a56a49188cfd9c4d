// Stand-in for NGUI's UICamera: the touch that the UI events come from (no touch reaches the UI here).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		// Where the touch is on the screen, in pixels.
		public Vector2 pos;
	}

	static readonly MouseOrTouch[] mouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };

	// The touch whose event is being sent, null between events.
	public static MouseOrTouch currentTouch;

	// The object under the touch: where a drag is dropped.
	public static GameObject hoveredObject;

	// The touch of a mouse button (0 is the one that touches here).
	public static MouseOrTouch GetMouse(int button)
	{
		return mouse[button];
	}
}
