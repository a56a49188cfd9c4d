// Stand-in for NGUI's UIAnchor: the setting that pins an object to a side of the screen.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	// The offset from the anchored side, in pixels.
	public Vector2 pixelOffset = Vector2.zero;
}
