// Stand-in for NGUI's UIWidget: the state of a drawn element (colour, alpha, depth, size); nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	[SerializeField]
	Color mColor = Color.white;
	[SerializeField]
	int mDepth = 0;
	[SerializeField]
	int mWidth = 100;
	[SerializeField]
	int mHeight = 100;

	// When set, the object's BoxCollider follows the widget's size.
	public bool autoResizeBoxCollider = false;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	// The alpha of the colour.
	public float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	// The drawing order among widgets: a higher depth is drawn on top.
	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	// The size in local units (the widget's pivot is its centre).
	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	public void SetDimensions(int w, int h)
	{
		mWidth = w;
		mHeight = h;
	}

	// Sizes the object's BoxCollider to the widget, centred on it, keeping the collider's depth.
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null)
		{
			box.center = new Vector3(0f, 0f, box.center.z);
			box.size = new Vector3(mWidth, mHeight, box.size.z);
		}
	}

	// Asks for a redraw. Nothing is drawn here and the widget's state is always current, so there is nothing to refresh.
	public void Invalidate(bool includeChildren)
	{
	}

	protected void Start()
	{
		if (autoResizeBoxCollider)
		{
			ResizeCollider();
		}
	}

	protected void Update()
	{
		if (autoResizeBoxCollider)
		{
			ResizeCollider();
		}
	}
}
