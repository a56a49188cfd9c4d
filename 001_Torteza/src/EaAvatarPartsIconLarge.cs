/*
 * Drives a large avatar-part icon that shows, over the loaded texture, an equip, new or ban mark
 * and an attack or defence value, in one of three modes chosen with SetMode before the view is
 * refreshed. Texture loading in the base class calls OnStartLoadTexture to hide the overlays and
 * OnFinishedLoadTexture to reset the shown parameter to attack and rebuild the view. Every frame,
 * Update polls the icon and follows the shared EaAvatarPartsIconBase.ViewParam. In remove mode the
 * mark becomes a close button: pressing it shrinks the texture, and when the tween ends the part
 * is removed from the equip preview.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;

public class EaAvatarPartsIconLarge : EaAvatarPartsIconBase
{
	public enum Mode
	{
		Default,
		Remove,
		Select
	}

	protected const string MARK_NAME_EQUIP = "icon_equip";
	protected const string MARK_NAME_NEW = "icon_new";
	protected const string MARK_NAME_NG_WEAPON_MAIN = "equip_ng_weapon2";
	protected const string MARK_NAME_NG_WEAPON_SUB = "equip_ng_weapon1";
	protected const string MARK_NAME_NG_SAME_EQUIP = "equip_ng";
	protected const string MARK_NAME_REMOVE = "close_btn";
	/// <summary>
	/// Local mark offsets: centred for the new mark, 50 units to the right for the equip and remove
	/// marks.
	/// </summary>
	protected static Vector3 MARK_CENTER_POSITION = new Vector3( 0.0f, 0.0f, 0.0f );
	protected static Vector3 MARK_RIGHT_POSITION = new Vector3( 50.0f, 0.0f, 0.0f );
	protected const string PARAM_NAME_ATK = "icon_itematk";
	protected const string PARAM_NAME_DEF = "icon_itemdef";

	public GameObject markGameObj = null;
	public UISprite markSprite = null;
	public GameObject paramGameObj = null;
	public EaNGUISpriteWithLabel paramSpriteWithLabel = null;
	public UISprite paramMarkSprite = null;
	public UILabel paramMarkLabel = null;
	public UISprite paramNameSprite = null;
	public UISprite markBanSprite = null;
	public UISprite emptySprite = null;

	protected AvatarInfo.Param currentParam;
	protected Mode mode;
	/// <summary>
	/// Collider on the mark sprite, looked up and switched off in Start; only remove mode turns it
	/// on, so the mark can only be pressed in that mode.
	/// </summary>
	protected BoxCollider markCollider;

	/// <summary>
	/// True while the remove tween runs, so repeated presses start only one animation and one
	/// removal; Clear resets it.
	/// </summary>
	protected bool isPlayingRemove = false;
	
	private void Start()
	{
		Initialize();

		if( markSprite != null ) {
			markCollider = markSprite.GetComponent<BoxCollider>();
			if( markCollider != null ) {
				markCollider.enabled = false;
			}
		}
	}

	protected override int GetSexsNumber()
	{
		AvatarInfo editAvatarInfo = AvatarEquipData.GetEditAvatarInfo();
		return editAvatarInfo.GetSexsNumber();
	}

	void Update()
	{
		UpdateIcon();
		UpdateChangeParams();
	}

	void OnDestroy()
	{
	}

	protected override void OnStartLoadTexture()
	{
		markGameObj.SetActive( false );
		paramGameObj.SetActive( false );
		markBanSprite.gameObject.SetActive( false );
	}

	protected override void OnFinishedLoadTexture()
	{
		base.OnFinishedLoadTexture();

		// Each finished load starts from attack, so if ViewParam is defence, UpdateChangeParams
		// switches the label on the next frame.
		currentParam = AvatarInfo.Param.Atk;

		if( partsInfo != null ) {
			SetVisibleInfo( true );
			UpdateView();
		}
		else {
			SetVisibleInfo( false );
		}
	}

	public override void Clear()
	{
		base.Clear();
		SetVisibleInfo( false );
		isPlayingRemove = false;
	}

	protected virtual void SetVisibleInfo( bool visible )
	{
		// Select mode has no case here, so this call neither shows nor hides anything in that
		// mode.
		switch( mode ) {
		case Mode.Default:
			markGameObj.SetActive( visible );
			paramGameObj.SetActive( visible );
			markBanSprite.gameObject.SetActive( visible );
			paramNameSprite.gameObject.SetActive( false );
			emptySprite.gameObject.SetActive( false );
			break;

		case Mode.Remove:
			if( visible ) {
				emptySprite.gameObject.SetActive( false );
				markGameObj.SetActive( true );
				paramGameObj.SetActive( false );
				markCollider.enabled = true;
			}
			else {
				emptySprite.gameObject.SetActive( true );
				markGameObj.SetActive( false );
				paramGameObj.SetActive( false );
				markCollider.enabled = false;
			}

			markBanSprite.gameObject.SetActive( false );
			paramNameSprite.gameObject.SetActive( true );
			// Dragging is off in remove mode whether or not a part is shown.
			dropItem.enabled = false;
			break;
		}
	}

	public void SetMode( Mode _mode )
	{
		mode = _mode;
	}

	public override void SetTypeNameSprite( string spriteName )
	{
		if( paramNameSprite != null ) {
			paramNameSprite.spriteName = spriteName;
			// Resizes the sprite to the atlas size of the new name, so names of different sizes
			// are not stretched.
			paramNameSprite.SetDimensions( paramNameSprite.GetAtlasSprite().width, paramNameSprite.GetAtlasSprite().height );
		}
	}

	public override void UpdateView()
	{
		switch( mode ) {
		case Mode.Default:
			UpdateViewModeDefault();
			break;
		
		case Mode.Remove:
			UpdateViewModeRemove();
			break;

		case Mode.Select:
			UpdateViewModeSelect();
			break;
		}
	}

	protected virtual void UpdateViewModeDefault()
	{
		UpdateViewMark();
		UpdateViewParams();

	}

	protected virtual void UpdateViewModeRemove()
	{
		// The mark is hidden while it is moved and renamed, then shown again; the ban mark and the
		// parameters stay hidden in this mode.
		markGameObj.SetActive( false );
		markBanSprite.gameObject.SetActive( false );
		markSprite.transform.localPosition = MARK_RIGHT_POSITION;
		markSprite.spriteName = MARK_NAME_REMOVE;
		markSprite.SetDimensions( markSprite.GetAtlasSprite().width, markSprite.GetAtlasSprite().height );
		markGameObj.SetActive( true );

		paramGameObj.SetActive( false );
	}

	protected virtual void UpdateViewModeSelect()
	{
	}

	protected virtual void UpdateViewMark()
	{
		AvatarInfo avatarInfo = AvatarEquipData.GetEditAvatarInfo();
		
		markGameObj.SetActive( false );
		markBanSprite.gameObject.SetActive( false );
		// The warning type is reset on each refresh and set again only by the same-equipment ban
		// below.
		warningType = WarningType.None;
		if( partsInfo == null ) {
			return;
		}

		bool isSameWeapon = avatarInfo.IsEquipmentSameWeapon( partsInfo );
		bool isCanEquipmentSameParts = avatarInfo.CanEquipmentSameParts( partsInfo );
		bool isSame = avatarInfo.HasSamePartsInfo( partsInfo );

		if( dropItem != null ) {
			// Dragging starts enabled and is turned off below for equipped or clashing parts.
			dropItem.enabled = true;
		}

		// Checks run in priority order, and only the first match applies: a part that cannot be
		// equipped twice gets the ban mark, an equipped part gets the equip mark, and a weapon
		// clash gets the weapon ban.
		if( !isCanEquipmentSameParts ) {
			markBanSprite.spriteName = MARK_NAME_NG_SAME_EQUIP;
			markBanSprite.gameObject.SetActive( true );
			warningType = WarningType.NotSameEquipment;
		}
		else if( isSame ) {
			// 装備している. ドラッグをかけない.
			markSprite.transform.localPosition = MARK_RIGHT_POSITION;
			markSprite.spriteName = MARK_NAME_EQUIP;
			markSprite.SetDimensions( markSprite.GetAtlasSprite().width, markSprite.GetAtlasSprite().height );
			markGameObj.SetActive( true );

			if( dropItem != null ) {
				dropItem.enabled = false;
			}
		}
		else if( isSameWeapon ) {
			// A main weapon gets the sprite named for the sub weapon, and any other category gets
			// the one named for the main weapon.
			if( partsInfo.Category == AvatarInfo.PartsCategory.WeaponMain ) {
				markBanSprite.spriteName = MARK_NAME_NG_WEAPON_SUB;
			}
			else {
				markBanSprite.spriteName = MARK_NAME_NG_WEAPON_MAIN;
			}
			
			markBanSprite.gameObject.SetActive( true );

			if( dropItem != null ) {
				dropItem.enabled = false;
			}
		}

		// The new mark shares markSprite with the equip mark, so it shows only when no equip mark
		// is active. A banned new part can still show it, because the ban uses a separate sprite.
		if( partsInfo.IsNew && markGameObj.activeSelf == false ) {
			// NEWのパーツ.
			markSprite.transform.localPosition = MARK_CENTER_POSITION;
			markSprite.spriteName = MARK_NAME_NEW;
			UISpriteData sprite = markSprite.GetAtlasSprite();
			// Unlike the other resizes, this one tolerates a missing atlas entry.
			if( sprite != null ) {
				markSprite.SetDimensions( sprite.width, sprite.height );
			}

			markGameObj.SetActive( true );
		}
	}

	protected virtual void UpdateViewParams()
	{
		// 選択できないパーツ.
		if( partsInfo == null || IsLoadDone() == false || !partsInfo.HasParameter() ) {
			paramGameObj.SetActive( false );
			return;
		}
		
		AvatarInfo avatarInfo = AvatarEquipData.GetEditAvatarInfo();
		// The comparison result with the currently equipped avatar picks the label colour through
		// EaAvatarBaseUtility.
		int compare = avatarInfo.CompareParam( partsInfo, currentParam );
		Color color = Color.white;

		color = EaAvatarBaseUtility.GetParamCompareColor( compare );
		
		switch( currentParam ) {
		case AvatarInfo.Param.Atk:
			paramMarkSprite.spriteName = PARAM_NAME_ATK;
			// A positive value shows as a percentage and anything else as "-%"; for example, Atk
			// 12 gives "12%" and Atk 0 gives "-%".
			if( partsInfo.Atk > 0 ) {
				paramMarkLabel.text = partsInfo.Atk + "%";
			}
			else {
				paramMarkLabel.text = "-%";
			}
			paramMarkLabel.color = color;
			break;
		case AvatarInfo.Param.Def:
			paramMarkSprite.spriteName = PARAM_NAME_DEF;
			if( partsInfo.Def > 0 ) {
				paramMarkLabel.text = partsInfo.Def + "%";
			}
			else {
				paramMarkLabel.text = "-%";
			}
			paramMarkLabel.color = color;
			break;
		default:
			// Any other parameter leaves the label as it was and skips the resize.
			return;
		}
		paramMarkSprite.SetDimensions( paramMarkSprite.GetAtlasSprite().width, paramMarkSprite.GetAtlasSprite().height );
	}

	public void UpdateChangeParams()
	{
		// Polled every frame; the label is rebuilt only when the shared value differs, so a single
		// change of ViewParam updates each large icon on its next Update.
		if( currentParam != EaAvatarPartsIconBase.ViewParam ) {
			currentParam = EaAvatarPartsIconBase.ViewParam;
			UpdateViewParams();
		}
	}

	public override void OnPressedMark()
	{
		switch( mode ) {
		case Mode.Remove:
			if( isPlayingRemove ) {
				return;
			}

			PlayRemoveAnimation();
			break;

		default:
			break;
		}
	}

	public void PlayRemoveAnimation()
	{
		emptySprite.gameObject.SetActive( true );
		// Shrinks the icon texture to zero over 0.4 seconds; iTween then calls
		// OnEndRemoveAnimation by name on this GameObject.
		iTween.ScaleTo( iconTexture.gameObject, iTween.Hash(
			"islocal", true,
			"x", 0.0f,
			"y", 0.0f,
			"z", 0.0f,
			"time", 0.40f,
			"easetype", iTween.EaseType.easeOutExpo,
			"oncomplete", "OnEndRemoveAnimation",
			"oncompletetarget", this.gameObject ) );

		isPlayingRemove = true;
	}

	private void OnEndRemoveAnimation()
	{
		// The part leaves the preview only after the shrink has finished.
		AvatarEquipPreview.GetInstance().RemoveParts( partsInfo );
		isPlayingRemove = false;
	}
}
