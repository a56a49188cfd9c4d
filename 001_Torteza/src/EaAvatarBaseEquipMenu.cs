/*
 * Base for avatar equipment menus. Initilize hooks the optional zoom slider so that each slider
 * change reaches OnChangedZoomValue, which passes the value on to the zoom callback registered
 * through SetCallbackChangedZoomValue. The other public members are empty virtual hooks for
 * subclasses, plus setters that store the avatar info and the set-group callback for them.
 */
using UnityEngine;

public class EaAvatarBaseEquipMenu : MonoBehaviour {
	public EaAvatarSlider zoomSlider;
	
	protected AvatarInfo avatarInfo;
	
	protected System.Action< float > callbackChangedZoom;
	protected System.Action< int > callbackChangedSetGroup;

	// ======================================================
	// 初期化系
	// ======================================================
	protected void Initilize() {
		// ズームスライダー.
		if( zoomSlider != null ) {
			// A subclass must call Initilize after zoomSlider is assigned, or slider moves will
			// not reach the zoom callback.
			zoomSlider.SetCallbackChangeValue( OnChangedZoomValue );
		}
	}

	public virtual void Destroy()
	{
		Object.Destroy( this.gameObject );
	}

	public virtual void CreateMenu() {
	}

	public void SetAvatarInfo( AvatarInfo info ) {
		this.avatarInfo = info;
	}

	public void SetCallbackChangedSetGroup( System.Action< int > callback ) {
		this.callbackChangedSetGroup = callback;
	}

	public void SetCallbackChangedZoomValue( System.Action< float > callback ) {
		this.callbackChangedZoom = callback;
	}

	public virtual void StartMenu() {

	}
	public virtual void UpdateMenu() {

	}
	
	/// <summary>
	/// アバターのステータス再取得系処理.
	/// 装備やメニューの表示状態に関連するステータスも含む.
	/// </summary>
	public virtual void UpdateAvatarStatus() {
	}
	
	public virtual void ChangeZoomValue( float value ) {
	}

	public virtual void UpdatePartsInfoUI() {
	}
	public virtual void UpdateUndoSprite() {
	}

	/// <summary>
	/// パーツ装備完了時.
	/// </summary>
	/// <param name="partsInfo">Parts info.</param>
	/// <param name="warningType">Warning type.</param>
	public virtual void OnEquipAvatarParts( AvatarInfo.PartsInfo partsInfo, EaAvatarPartsIconBase.WarningType warningType ) {
	}
	

	// 内部メソッド
	protected virtual void OnChangedZoomValue( float value ) {
		// The null check lets the menu run with no zoom listener. When there is one, the slider
		// value reaches it unchanged.
		if( callbackChangedZoom != null ) {
			callbackChangedZoom( value );
		}
	}
}
