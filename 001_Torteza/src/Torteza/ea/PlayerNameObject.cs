/*
 * Builds a player name label from a prefab, scales its text and plate to the current view, and
 * projects a world point through a camera each time it is positioned. GameObject.Find searches the
 * whole scene for the fixed names PlayerTextName and Plate. The found objects are then renamed
 * with objName, so a later Create matches only children that have not yet been renamed. Create
 * must run before the other methods, and Destroy removes the instance.
 */
using System;
using UnityEngine;

using Gui;

namespace Torteza.ea
{
    /// <summary>
    /// プレイヤー名表示用のGUITextクラス
    /// </summary>
    class PlayerNameObject
    {
		GameObject mainGameObj = null;
		GameObject plateGameObj = null;
		Camera targetCamera = null;
		static float PLATE_BASE_WIDTH = 480f;

		GUIText nameText = null;

		bool visible = true;
		
	    public void Create(string objName, Camera camera)
	    {
	        targetCamera = camera;
	
	        UnityEngine.GameObject original = UnityEngine.Resources.Load("prefabs/text/PlayerNameObject") as UnityEngine.GameObject;
	        mainGameObj = UnityEngine.Object.Instantiate(original) as UnityEngine.GameObject;
	        mainGameObj.name = objName;
	
	        GameObject textNameGameObj = GameObject.Find("PlayerTextName");		
	        textNameGameObj.name = "Name_" + objName;
	        this.nameText = textNameGameObj.GetComponent<GUIText>();
			// The font size scales with the view scale and is truncated to int; for example, 20 at
			// scale 1.5 becomes 30.
			this.nameText.fontSize = (int)(this.nameText.fontSize * LayoutManager.GetInstance().ViewScale);
	
	        this.plateGameObj = GameObject.Find("Plate");
	        this.plateGameObj.name = "Plate_" + objName;
			// Example: view width 960 at scale 2 gives 480, a changeScale of 1, and no change.
			// Width 960 at scale 1 gives a changeScale of 2, which halves the plate's x and y
			// scale.
			float viewSize = LayoutManager.GetInstance().ViewWidth / LayoutManager.GetInstance().ViewScale;
			float changeScale = viewSize / PlayerNameObject.PLATE_BASE_WIDTH;
			Vector3 tempScale = this.plateGameObj.transform.localScale;
			tempScale.x /= changeScale; 
			tempScale.y /= changeScale;
			this.plateGameObj.transform.localScale = tempScale;
	    }
	
	    public void Destroy()
	    {
			this.nameText = null;
			this.targetCamera = null;

			// After Destroy, SetVisible and positioning do nothing because mainGameObj is null,
			// and SetPlayerName does nothing because nameText is null.
			if (mainGameObj != null) {
	        	UnityEngine.Object.Destroy(mainGameObj);
				this.mainGameObj = null;
			}
	    }
	
	    public void SetVisible(bool b)
		{
			visible = b;
			if (this.mainGameObj != null) {
	        	this.mainGameObj.SetActive(visible);
			}
	    }
	
	    public void SetWorldPositionWithScreenHeight(Vector3 pos, float addHeight)
	    {
	        if (this.mainGameObj == null || this.targetCamera == null) return;
	
	        Vector3 screenPos = this.targetCamera.WorldToScreenPoint(pos);
	        // The label is shown only when the point is beyond the near plane and SetVisible has
	        // not hidden it, so a point behind the camera hides it even while visible is true.
	        if (screenPos.z > this.targetCamera.near && this.visible)
	        {
	            this.mainGameObj.SetActive(true);
	        }
	        else
	        {
	            this.mainGameObj.SetActive(false);
	        }

			// The offset is added in screen space, then the point is converted to 0 to 1 viewport
			// coordinates and used directly as localPosition.
			screenPos.y += addHeight * DRLayer2D.ScreenRateY;
			
	        Vector3 pos2 = this.targetCamera.ScreenToViewportPoint(screenPos);
	        this.mainGameObj.transform.localPosition = pos2;
	    }
	
	    public void SetPlayerName(string name)
	    {
	        if (this.nameText != null)
	        {
	            this.nameText.text = name;
	        }
	    }
    }
}
