/*
 * Sets up the camera under the object named "DR2DBGCamera" as an orthographic view of the "2D"
 * layer that clears to black and draws first. It also hands out the assigned GUITexture through a
 * static accessor once Start has run.
 */
using UnityEngine;

/// <summary>
/// Middleware Main Loop
/// </summary>
public class BGMonoBehaviour : MonoBehaviour {
	
	/// <summary>
	/// Assigned only at the end of Start, so GetTexture returns null until this component has
	/// started.
	/// </summary>
	private static BGMonoBehaviour instance = null;
	
	public GUITexture bgGuiTexture;

	// Use this for initialization
	void Start ()
	{
	
	    // Camera setting
	   	GameObject dr2dCameraRoot = GameObject.Find("DR2DBGCamera");
	    dr2dCameraRoot.transform.localPosition = Vector3.zero;
	    dr2dCameraRoot.transform.localRotation = Quaternion.identity;
	    dr2dCameraRoot.transform.localScale = Vector3.one;
	    
	 	Camera cam = dr2dCameraRoot.GetComponentInChildren<Camera>();
	   	cam.clearFlags = CameraClearFlags.Color;
	   	cam.backgroundColor = Color.black;
	   	// The mask has a single bit, so this camera renders only objects on the "2D" layer, and
	   	// near 1 and far 2 limit it to a thin depth slice.
	   	cam.cullingMask = 1 << LayerMask.NameToLayer("2D");
	   	cam.orthographic = true;
	   	cam.orthographicSize = 100;
	   	cam.depth = 0;
	   	cam.nearClipPlane = 1;
	   	cam.farClipPlane = 2;

		instance = this;
    }
	
	/// <summary>
	/// Gets the texture.
	/// </summary>
	/// <returns>
	/// The texture.
	/// </returns>
	public static GUITexture GetTexture()
	{
		if (instance != null)
		{
			return instance.bgGuiTexture;
		}
		
		// Reached before any instance has run Start.
		return null;
	}
	
}
