// Stand-in for the Unity engine: Input, the device's touches, mouse and keys (set by the start or a test).
using System.Collections.Generic;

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
		public Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.phase = phase;
		}

		public int fingerId { get; private set; }

		public Vector2 position { get; private set; }

		public TouchPhase phase { get; private set; }
	}

	// Nothing is pressed unless the start or a test says so through the Set* methods; a change shows from the
	// next frame on.
	public static class Input
	{
		const int MouseButtons = 3;

		// What the start or a test set, and what the current and previous frames saw.
		static Touch[] touchesSet = new Touch[0];
		static Touch[] touchesNow = new Touch[0];
		static Vector3 mouseSet = Vector3.zero;
		static Vector3 mouseNow = Vector3.zero;
		static bool[] buttonsSet = new bool[MouseButtons];
		static bool[] buttonsNow = new bool[MouseButtons];
		static bool[] buttonsBefore = new bool[MouseButtons];
		static HashSet<KeyCode> keysSet = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysBefore = new HashSet<KeyCode>();

		// ---- read by the game ----

		public static int touchCount
		{
			get { return touchesNow.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])touchesNow.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return touchesNow[index];
		}

		public static Vector3 mousePosition
		{
			get { return mouseNow; }
		}

		public static bool GetMouseButton(int button)
		{
			return buttonsNow[button];
		}

		// True on the frame the button went down.
		public static bool GetMouseButtonDown(int button)
		{
			return buttonsNow[button] && !buttonsBefore[button];
		}

		// True on the frame the button went up.
		public static bool GetMouseButtonUp(int button)
		{
			return !buttonsNow[button] && buttonsBefore[button];
		}

		// True on the frame the key went up.
		public static bool GetKeyUp(KeyCode key)
		{
			return !keysNow.Contains(key) && keysBefore.Contains(key);
		}

		// ---- set by the start or a test (the device's side) ----

		// The touches of the frames to come, until set again (the caller gives each its phase).
		public static void SetTouches(params Touch[] touches)
		{
			touchesSet = touches == null ? new Touch[0] : (Touch[])touches.Clone();
		}

		// The pointer in screen pixels (origin at the bottom left).
		public static void SetMousePosition(Vector3 position)
		{
			mouseSet = position;
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			buttonsSet[button] = pressed;
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
			{
				keysSet.Add(key);
			}
			else
			{
				keysSet.Remove(key);
			}
		}

		// At the start of each frame: what was set becomes what the frame sees.
		internal static void NextFrame()
		{
			touchesNow = touchesSet;
			mouseNow = mouseSet;
			buttonsBefore = buttonsNow;
			buttonsNow = (bool[])buttonsSet.Clone();
			keysBefore = keysNow;
			keysNow = new HashSet<KeyCode>(keysSet);
		}

		internal static void Reset()
		{
			touchesSet = new Touch[0];
			touchesNow = new Touch[0];
			mouseSet = Vector3.zero;
			mouseNow = Vector3.zero;
			buttonsSet = new bool[MouseButtons];
			buttonsNow = new bool[MouseButtons];
			buttonsBefore = new bool[MouseButtons];
			keysSet = new HashSet<KeyCode>();
			keysNow = new HashSet<KeyCode>();
			keysBefore = new HashSet<KeyCode>();
		}
	}
}
