/*
 * Loading window that shows or hides itself and optionally sets a label. While it is open, it
 * spins markSprite.
 */
using UnityEngine;

public class EaAvatarPartsBoxLoadingWindow : EaAvatarBaseEquipLoadingWindow {

	public UISprite markSprite;	
	public UILabel label;

    bool isOpened = false;
	float rotZ = 0;

	public override void Open(string message){
		gameObject.SetActive(true);
        if (label != null)
        {
            label.text = message;
        }
		isOpened = true;
	}	

	public override void Close(){
		gameObject.SetActive(false);
		isOpened = false;
	}

	public override bool IsOpened(){
		return isOpened;
	}

	public override void SetMessage(string message){
        if (label != null)
        {
		    label.text = message;
        }
	}	

	public override void StopAnimation(){
	}

	void Update(){
		if( isOpened ){
			if( markSprite != null ){
				// The mark turns 10 degrees per frame, so its speed follows the frame rate. rotZ
				// keeps decreasing without limit, and Quaternion.Euler wraps the angle.
				rotZ -= 10;
				markSprite.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotZ));
			}
		}
	}	
}
