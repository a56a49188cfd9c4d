/*
 * Computes once, and caches statically, how much taller the view is than a 2:3 width-to-height
 * layout, scaled to a 640-wide view; e.g. a 320x640 view gives (640-480)*2 = 320. Shorter views
 * give 0.
 */
using UnityEngine;

public class EaNGUIIphone5PositionScript : MonoBehaviour {

	public enum Align
	{
		Top,
		Center,
		Bottom
	}

	public Align align;
	public bool isWithBoxCollider;

	private float movePositionY;

	private static int diffHeight = -1;
	public static int ScreenDiffHeight { get { return GetDiffHieght(); } }

	
	// Use this for initialization
	void Start () {
	}

	private static int GetDiffHieght()
	{
		// -1 means not computed yet, so the value is never recomputed after the first call.
		if(diffHeight < 0)
		{
			Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
			float viewCorrectRetio = layout.ViewHeight / layout.ViewWidth;
			float DiffSizeRatio = 640 / layout.ViewWidth;
			
			if( viewCorrectRetio >= 1.5f)
			{
				diffHeight = (int)((layout.ViewHeight - (layout.ViewWidth) * 1.5f) * DiffSizeRatio);
			}
			else
			{
				diffHeight = 0;
			}
		}
		
		return diffHeight;
	}

	public float GetMovePositionY()
	{
		return movePositionY;
	}
}
