// Stand-in for the Unity engine: Input, the device's touches, mouse and keys, of which none is pressed here.

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public enum KeyCode
	{
		Escape = 27,
	}

	public struct Touch
	{
		public int fingerId { get; private set; }

		public Vector2 position { get; private set; }

		public TouchPhase phase { get; private set; }
	}

	// Nothing touches the device here: no touch, the pointer at the origin, no button or key pressed.
	public static class Input
	{
		public static int touchCount
		{
			get { return 0; }
		}

		public static Touch[] touches
		{
			get { return new Touch[0]; }
		}

		// As with no touch on the device, any index is out of range.
		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return false;
		}
	}
}
