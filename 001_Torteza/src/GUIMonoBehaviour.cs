using UnityEngine;

/// <summary>
/// Middleware Main Loop
/// </summary>
public class GUIMonoBehaviour : MonoBehaviour
{
    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start()
    {
        
        // DR2D Camera setting
        GameObject dr2dCameraRoot = GameObject.Find("DR2DCamera");
        dr2dCameraRoot.transform.localPosition = Vector3.zero;
        dr2dCameraRoot.transform.localRotation = Quaternion.identity;
        dr2dCameraRoot.transform.localScale = Vector3.one;
        
        Camera cam2D = dr2dCameraRoot.GetComponentInChildren<Camera>();
        // It does not clear, so the 2D layer is drawn over the background camera's output.
        cam2D.clearFlags = CameraClearFlags.Nothing;
        cam2D.cullingMask = 1 << LayerMask.NameToLayer("2D");
        cam2D.orthographic = true;
        cam2D.orthographicSize = 100;
        // Depth 6 places this camera after the depth-0 background camera.
        cam2D.depth = 6;
        cam2D.nearClipPlane = 1;
        cam2D.farClipPlane = 100;
    }
    
	/// <summary>
	/// Raises the post render event.
	/// </summary>
	void OnPostRender()
	{
		//! GameObjectに貼り付けた場合は、以下のコードでやるのが良い
		// 3D オブジェクトの描画直後に　2D で 上書きして処理する
		Gui.DRLayer2D.Drawing();
	}
}
