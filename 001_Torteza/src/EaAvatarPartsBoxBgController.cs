/*
 * Shows exactly one of the bgSprites at a time. The first Update selects Bg0, and later Change
 * calls can switch to another index.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarPartsBoxBgController : MonoBehaviour {

	public enum BgNumber {
		Bg0 = 0,
		Bg1
	}

	enum State {
		Initialize = 0,
		Playing,
	}

	public static List<EaNGUIManager.AtlasInfo> AtlasInfoList = new List<EaNGUIManager.AtlasInfo>(){
		new EaNGUIManager.AtlasInfo("avatar/closet/AvatarClosetBg0", "avatar-closet-bg0"),
		new EaNGUIManager.AtlasInfo("avatar/closet/AvatarClosetBg1", "avatar-closet-bg1")
	};
	
	public UISprite[] bgSprites;
	private int currentNumber = 0;
	private State state = State.Initialize;

    private void Awake()
    {

    }
    
	private void Update() {
		switch (state) {
			case State.Initialize:
	        	Change(BgNumber.Bg0);
				break;
			case State.Playing:
				break;
		}
	}
	
	public void Destroy(){
	}

	public void Change(BgNumber bgNumber) {
		int next = (int)bgNumber;
		// An index past the end of bgSprites is ignored and leaves the state unchanged. If
		// bgSprites is empty, Update therefore retries Bg0 every frame. For example, Bg1 with two
		// sprites shows index 1 and hides index 0.
		if (next < bgSprites.Length) {
			currentNumber = next;
			for (int i=0; i<bgSprites.Length; ++i) {
				if (i == currentNumber) {
					bgSprites[i].gameObject.SetActive(true);
				} else {
					bgSprites[i].gameObject.SetActive(false);
				}
			}
			state = State.Playing;
		}
	} 
}
