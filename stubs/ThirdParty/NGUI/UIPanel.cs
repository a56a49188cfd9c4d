// Stand-in for NGUI's UIPanel: the alpha, depth and clipping region of the widgets under it.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField]
	float mAlpha = 1f;
	[SerializeField]
	int mDepth = 0;
	[SerializeField]
	Vector2 mClipOffset = Vector2.zero;
	[SerializeField]
	Vector4 mClipRange;

	// The alpha applied to every widget of the panel, from 0 to 1.
	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	// The drawing order among panels.
	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	// How far the clipping region has been moved (a scroll view moves it opposite to its content).
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	// The clipping region before the offset: centre x, y and size z (width), w (height).
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	// The size of what the panel shows: its clipping region, or the screen when it does not clip.
	public Vector2 GetViewSize()
	{
		if (mClipRange.z > 0f && mClipRange.w > 0f)
		{
			return new Vector2(mClipRange.z, mClipRange.w);
		}
		return new Vector2(Screen.width, Screen.height);
	}
}
