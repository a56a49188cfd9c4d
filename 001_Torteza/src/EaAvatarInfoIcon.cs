/*
 * An avatar job or sex choice icon, whose JobId and Sexs come from the inspector. Initialize
 * offsets every child widget's depth by baseDepth, finds the icon and equip sprites by name, and
 * builds commonInfo from JobId and Sexs. SyncCharInfo compares that info against a character: it
 * sets the thumbnail and shows the equip mark, with dragging off, when the sex or the job matches.
 * If it runs before Start, the character is kept and replayed in Initialize. A still press held
 * long enough ends the press and cancels the next drag start.
 */
using UnityEngine;
using Torteza;
using Torteza.ea;

public class EaAvatarInfoIcon : EaAvatarIconBase {

	public int JobId;
	public int Sexs;

	public int baseDepth;

	public EventDelegate equipEvent;

	/// <summary>
	/// Built once in Initialize from JobId and Sexs, unless already set.
	/// </summary>
	protected AvatarInfo.CommonInfo commonInfo = null;
	protected UISprite iconSprite;
	protected UISprite equipSprite;

	/// <summary>
	/// A press held for 15 update ticks without moving 16 pixels counts as a long press.
	/// </summary>
	private const int PRESSED_EVENT_FRAME = 15;
	private const float MOVE_MAGNITUDE = 16f;

	private bool isEnabledPressEvent = false;
	private Vector3 pressedStartPos;
	private bool isPressed = false;
	private int pressedFrame = 0;

	/// <summary>
	/// The last character synced, kept so that a sync arriving before Start can be applied once the
	/// sprites exist.
	/// </summary>
	private CharInfo syncCharInfo = null;

	private void Start(){
		Initialize();
	}

	private void Update(){
	
	}

	private void OnDestroy(){
		DestroyIcon();
	}

	protected override void Initialize(){
		base.Initialize();

		UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();
		foreach( UIWidget widget in widgets ){
			// For example, baseDepth 100 and a widget depth of 3 give 103.
			widget.depth = baseDepth + widget.depth;
		}
		UISprite[] sprites = gameObject.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites){
			// A sprite whose name contains "Icon" becomes the thumbnail. Otherwise one containing
			// "Equip" becomes the equip mark, hidden until a sync matches.
			if(sprite.name.Contains("Icon")){
				iconSprite = sprite;
			}else if(sprite.name.Contains("Equip")){
				equipSprite = sprite;
				equipSprite.gameObject.SetActive(false);
			}
		}
		if(commonInfo == null){
			commonInfo = new AvatarInfo.CommonInfo();
			commonInfo.Job = (CharInfo.Jobs)JobId;
			commonInfo.Sex = (CharInfo.Sexs)Sexs;
		}
		if(syncCharInfo != null){
			SyncCharInfo( syncCharInfo );
			syncCharInfo = null;
		}
	}
	public void SyncGameVariables(){
		CharInfo playerInfo = GameVariables.GetPlayerInfoAt(0);
		SyncCharInfo( playerInfo );
	}
	public void SyncAvatarInfo( AvatarInfo info ){
		SyncCharInfo( info.PlayerInfo );
	}
	private void SyncCharInfo( CharInfo currentInfo ){
		if(iconSprite != null && commonInfo.Job != CharInfo.Jobs.None){
			// The name is built from the character's sex string and this icon's JobId; JobId 3
			// gives "job_thumb_<sex>_3".
			iconSprite.spriteName = "job_thumb_" + CharInfo.GetSexString( currentInfo.Sex ) + "_" + JobId;
		}
		if(equipSprite != null){
			// A sex match is checked first, and the job only when that fails; a None value never
			// matches. While the mark shows, dragging is off, so an equipped choice cannot be
			// dropped again.
			if(commonInfo.Sex != CharInfo.Sexs.None && commonInfo.Sex == currentInfo.Sex){
				equipSprite.gameObject.SetActive( true );
				dropItem.enabled = false;
			}else if(commonInfo.Job != CharInfo.Jobs.None && commonInfo.Job == currentInfo.Job){
				equipSprite.gameObject.SetActive( true );
				dropItem.enabled = false;
			}else{
				equipSprite.gameObject.SetActive( false );
				dropItem.enabled = true;
			}
		}
		syncCharInfo = currentInfo;
	}

	public void DestroyIcon(){
		Clear();
	}

	public AvatarInfo.CommonInfo GetInfo(){
		return commonInfo;
	}

	public void SetBaseDepth(int depth){
		baseDepth = depth;
	}
	public void SetEnabledPressEvent(bool b){
		isEnabledPressEvent = b;
		CancelPressed();
	}

	public virtual void Clear(){
		commonInfo = null;
		isEnabledPressEvent = false;

		CancelPressed();
	}

	/// <summary>
	/// Each call while pressed either ends the press, on movement or release, or counts a frame. At
	/// 15 frames the press ends and the drag item skips its next start, so a long press does not
	/// also begin a drag.
	/// </summary>
	protected void UpdateTouch(){
		if(isPressed){
			if(IsMovedPress()){
				CancelPressed();
			}else{
				pressedFrame++;
				if(pressedFrame >= PRESSED_EVENT_FRAME){
					CancelPressed();
					if(dropItem != null){
						dropItem.CancelDragDrop();
					}
				}
			}
		}
	}

	/// <summary>
	/// A released mouse button counts as moved, so letting go also ends the press.
	/// </summary>
	private bool IsMovedPress(){
		if(Input.GetMouseButton(0)){
			if( (Input.mousePosition - pressedStartPos).magnitude >= MOVE_MAGNITUDE ){
				return true;
			}else{
				return false;
			}
		}else{
			return true;
		}
	}

	public Vector3 GetScreenPosition(){
		Camera cam = WLNGUITools.GetDefaultCamera();
		Vector3 screenPos = cam.WorldToScreenPoint( gameObject.transform.position );
		return screenPos;
	}

	// タッチすると呼ばれる
	public void OnPressed(){
		if(!isEnabledPressEvent){
			return;
		}
		pressedStartPos = Input.mousePosition;
		isPressed = true;
		pressedFrame = 0;
	}
	// タッチを外すと呼ばれる
	public void OnRelease(){
		if(!isEnabledPressEvent){
			return;
		}
		CancelPressed();
	}
	public virtual void OnPressedMark(){
    }
	private void CancelPressed(){
		isPressed = false;
		pressedFrame = 0;
	}

	/// <summary>
	/// The equip event runs only when it has a target.
	/// </summary>
	public override void OnEquip(){
		if(equipEvent != null && equipEvent.target != null){
			equipEvent.Execute();
		}
	}
	
}
