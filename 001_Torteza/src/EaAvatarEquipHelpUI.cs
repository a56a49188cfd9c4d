/*
 * Scrolls a localized help message right to left like a ticker. Each Play method sets the text,
 * puts the label at x=320 and computes the x at which it has fully left; Update moves it 4 units
 * each frame and wraps it back until Close stops it.
 */
using UnityEngine;

public class EaAvatarEquipHelpUI : MonoBehaviour {
	const int START_BASE_X = 320;
	const int END_BASE_X   = -320;
	
	public EaNGUISpriteWithLabel labelSet;
	bool isPlaying;
	float limitX;
	
	public void Open() { gameObject.SetActive(true); }
	public void Close() { 
		
		isPlaying = false;
		gameObject.SetActive(false);
	}
	
	public void PlayWeapon() {
		
		Open();
		ResetPosition();
		
		if(labelSet != null) {
			labelSet.label.text = Torteza.Localize.GetWord("avatar_equip_help_weapon", null);
			labelSet.UpdatePosition();
			// The limit subtracts the text width so the whole label passes -320 before wrapping;
			// width 200 gives -520.
			limitX = END_BASE_X - labelSet.GetTotalWidth();
			isPlaying = true;
		}
	}
	
	public void PlayDetailParts() {
		
		Open();
		ResetPosition();
		
		if(labelSet != null) {
			labelSet.label.text = Torteza.Localize.GetWord("avatar_equip_help_parts_detail", null);
			labelSet.UpdatePosition();
			limitX = END_BASE_X - labelSet.GetTotalWidth();
			isPlaying = true;
		}
	}
	
	public void OnClose() {
		Close();
	}
	
	void Update() {
		UpdateScroll();
	}
	
	void UpdateScroll() {
		
		if(isPlaying) {
			Vector3 pos = labelSet.gameObject.transform.localPosition;
			
			// The step is per frame, so speed follows the frame rate.
			pos.x -= 4;
			
			if(pos.x < limitX) {
				
				ResetPosition();
			}
			else {
				labelSet.gameObject.transform.localPosition = pos;
			}
		}
	}
	
	void ResetPosition() {
		if(labelSet != null) {
			Vector3 pos = labelSet.gameObject.transform.localPosition;
			pos.x = START_BASE_X;
			labelSet.gameObject.transform.localPosition = pos;
		}
	}
}
