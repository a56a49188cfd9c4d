/*
 * A base for an avatar part icon that loads its texture asynchronously and handles long presses
 * and equipping. A static cycle shared by every instance steps ViewParam every 60 frames. LoadIcon
 * resolves a path from ImageIconPathTable; if none is available yet, Update retries each frame.
 * StartLoad then gets a loader from EaAvatarPartsIconManager, shows a loading indicator and
 * releases the previous loader. Update polls the loader until it can attach the texture. The drop
 * settings must be set before Start, because Initialize copies them to the drag item.
 */
using System;
using UnityEngine;
using Torteza;
using Torteza.ea;

public class EaAvatarPartsIconBase : EaAvatarIconBase {

	public enum ParamType{
		AtkDef,
		AtkDefSale,
	};

	public enum WarningType{
		None,
		NotSameEquipment,
	}

	private const int PRESSED_EVENT_FRAME = 15;
	private const float MOVE_MAGNITUDE = 16f;

	/// <summary>
	/// A value of -1 means the cycle is stopped; otherwise it is the number of frames left before
	/// ViewParam advances.
	/// </summary>
	protected static int ViewFrame = -1;
	protected static AvatarInfo.Param ViewParam;
	private static AvatarInfo.Param ViewLastParam = AvatarInfo.Param.Def;
	public static void StartParams(AvatarInfo.Param lastParam){
		ViewParam = AvatarInfo.Param.Atk;
		ViewFrame = 60;
		ViewLastParam = lastParam;
	}
	public static void StopParams(){
		ViewParam = AvatarInfo.Param.Atk;
		ViewFrame = -1;
	}
	/// <summary>
	/// With a running cycle, each call takes one frame off. When the count reaches zero, ViewParam
	/// steps to the next enum value, wrapping to Atk once it passes ViewLastParam. Because the
	/// state is static, each extra call per frame speeds up the cycle for all icons.
	/// </summary>
	public static void UpdateParams(){
		if(ViewFrame >= 0){
			ViewFrame--;
			if(ViewFrame <= 0){
				ViewParam = ViewParam + 1;
				if(ViewParam > ViewLastParam){
					ViewParam = AvatarInfo.Param.Atk;
				}
				ViewFrame = 60;
			}
		}
	}

	public UITexture iconTexture = null;

	public int baseDepth;

	/// <summary>
	/// A value of -1 means no index has been assigned.
	/// </summary>
	protected int iconIndex = -1;
	protected AvatarInfo.PartsInfo partsInfo = null;

	protected Texture texture = null;
	protected bool isLoadingIcon = false;
	/// <summary>
	/// True while the path table cannot yet give a path; iconPattern and fileName are kept so
	/// UpdateIcon can retry.
	/// </summary>
	protected bool isLoadingTable = false;
	protected string loadingPrefabPath = null;
	protected WarningType warningType = WarningType.None;

	private UIDragScrollView dragScrollView;

	private EaNativeIconLoader loader;
	private string fileName = string.Empty;
	private int iconPattern = 0;

	private GameObject dropParentGameObj;
	private BoxCollider dropTargetCollider;

	private bool isEnabledPressEvent = false;
	private Vector3 pressedStartPos;
	private bool isPressed = false;
	private int pressedFrame = 0;

	private Action<AvatarInfo.PartsInfo, WarningType> callbackEquip = null;
	private Action<AvatarInfo.PartsInfo> callbackOpenInfo = null;
	private Action callbackCloseInfo = null;

	private EaAvatarPartsIconLoading iconLoading;

	private void Start () {
		Initialize();
	}

	private void Update () {
		UpdateIcon();
	}

	private void OnDestroy(){
	}

	/// <summary>
	/// The drop parent and target collider reach dropItem only here, so their setters have to be
	/// called before Start.
	/// </summary>
	protected override void Initialize(){
		base.Initialize();

		dragScrollView = GetComponent<UIDragScrollView>();

		if(dropItem != null){
			dropItem.targetCollider = dropTargetCollider;
			dropItem.SetParentGameObject( dropParentGameObj );
		}

		UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();
		foreach( UIWidget widget in widgets ){
			widget.depth = baseDepth + widget.depth;
		}
		UpdateView();
	}

	public void DestroyIcon(){
		if(loader != null){
			// The texture is handed back to the manager only on low-spec devices; otherwise only
			// the reference is dropped.
			if(GameSetting.IsLowSpecDevice()){
				EaAvatarPartsIconManager.GetInstance().ReleaseTexture(loader);
			}
			loader = null;
		}
		Clear();
		DestroyLoading();
	}

	public void SetIconIndex(int index){
		iconIndex = index;
	}

	public int GetIconIndex(){
		return iconIndex;
	}

	public AvatarInfo.PartsInfo GetInfo(){
		return partsInfo;
	}

	private void DestroyLoading(){
		if(iconLoading != null){
			Destroy( iconLoading.gameObject );
			iconLoading = null;
		}
	}

	public void SetDropItemParent(GameObject obj){
		dropParentGameObj = obj;
	}
	public void SetDropItemTargetCollider( BoxCollider col ){
		dropTargetCollider = col;
	}

	public void SetCallbackEquip( Action<AvatarInfo.PartsInfo, WarningType> callback ){
		callbackEquip = callback;
	}
	public void SetCallbackInfo( Action<AvatarInfo.PartsInfo> callbackOpen, Action callbackClose ){
		callbackOpenInfo = callbackOpen;
		callbackCloseInfo = callbackClose;
	}

	public void SetBaseDepth(int depth){
		baseDepth = depth;
	}
	public void SetEnabledPressEvent(bool b){
		isEnabledPressEvent = b;
		CancelPressed();
	}

	public virtual void Clear(){
		partsInfo = null;
		isLoadingIcon = false;
		isLoadingTable = false;
		texture = null;
		iconTexture.mainTexture = null;
		iconTexture.material = null;
		iconTexture.gameObject.SetActive(false);
		isEnabledPressEvent = false;
		CancelPressed();
		DestroyLoading();
	}

	/// <summary>
	/// The icon's sex index is zero-based. With no sex given, it comes from GetSexsNumber() minus
	/// 1, so the default 1 gives index 0; otherwise it is (int)sex minus 1, so 2 gives 1. With no
	/// IconList, partsInfo is still stored but nothing loads.
	/// </summary>
	public void LoadIcon( AvatarInfo.PartsInfo _partsInfo, CharInfo.Sexs sex = CharInfo.Sexs.None ){
		partsInfo = _partsInfo;
		int sexsNumber;
		if( sex == CharInfo.Sexs.None ){
			sexsNumber = GetSexsNumber() - 1;
		}else{
			sexsNumber = (int)sex - 1;
		}
		if(partsInfo.IconList != null){
			AvatarInfo.IconInfo iconInfo = partsInfo.GetIconInfoAt(sexsNumber);
			LoadIcon(iconInfo.PatternNumber, iconInfo.FileName);
		}
	}
	public void LoadIcon(int _iconPattern, string _fileName){
		iconPattern = _iconPattern;
		fileName = _fileName;
		string path = ImageIconPathTable.GetInstance().GetIconFullPath( iconPattern, fileName );
		// An empty path means the table is not ready, so the icon waits in the table state and
		// Update retries.
		if(string.IsNullOrEmpty(path)){
			isLoadingTable = true;
			isLoadingIcon = false;
		}else{
			StartLoad(path);
		}
	}
	/// <summary>
	/// This is also true after a loader error, because the error clears isLoadingIcon.
	/// </summary>
	public bool IsLoadDone(){
		return !isLoadingIcon && !isLoadingTable;
	}

	protected void UpdateIcon(){
		if(isLoadingTable){
			string path = ImageIconPathTable.GetInstance().GetIconFullPath( iconPattern, fileName );
			if(!string.IsNullOrEmpty(path)){
				StartLoad(path);
			}
		}else if(isLoadingIcon){
			// A finished load attaches the texture, removes the indicator and runs the subclass
			// hook; an error only ends the wait, with no texture attached.
			if(loader.IsDone()){
				AttachTexture(loader.GetTexture(), loader.GetMaterial());

				isLoadingIcon = false;
				DestroyLoading();
				OnFinishedLoadTexture();
			}else if(loader.IsError()){
				isLoadingIcon = false;
			}
		}

		UpdateTouch();
	}

	protected void UpdateTouch(){
		if(isPressed){
			if(IsMovedPress()){
				CancelPressed();
			}else{
				pressedFrame++;
				// A long press also cancels the pending drag and opens the info callback with the
				// current parts info.
				if(pressedFrame >= PRESSED_EVENT_FRAME){
					CancelPressed();
					if(dropItem != null){
						dropItem.CancelDragDrop();
					}
					if(callbackOpenInfo != null){
						callbackOpenInfo( partsInfo );
					}
				}
			}
		}
	}

	/// <summary>
	/// The previous loader is released only after the new one has been requested.
	/// </summary>
	private void StartLoad(string path){
		EaNativeIconLoader oldLoader = loader;
		loader = EaAvatarPartsIconManager.GetInstance().LoadTexture(path);
		isLoadingIcon = true;
		isLoadingTable = false;

		// The indicator is shown only when the texture is not ready at once, one depth above the
		// icon; an icon at depth 10 puts it at 11. A loader that is already done is attached on
		// the next UpdateIcon.
		if(!loader.IsDone()){
			if(iconLoading == null){
				iconLoading = EaAvatarPartsIconLoading.CreateObject(gameObject.transform);
			}
			iconLoading.Open(iconTexture.depth + 1);
		}

		OnStartLoadTexture();

		if(oldLoader != null){
			EaAvatarPartsIconManager.GetInstance().ReleaseTexture(oldLoader);
			oldLoader = null;
		}
	}

	/// <summary>
	/// A released mouse button counts as moved, so letting go ends the press.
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

	public bool HasIcon(){
		return texture != null;
	}

	/// <summary>
	/// Subclasses override this to choose which entry of IconList is used when no sex is given.
	/// </summary>
	protected virtual int GetSexsNumber(){
		return 1;
	}

	public virtual void UpdateView(){
	}
	protected virtual void OnStartLoadTexture(){
	}
	protected virtual void OnFinishedLoadTexture(){
	}

	private void AttachTexture(Texture2D tex, Material mat){
		texture = tex;
		// A null texture clears and hides the icon instead of showing an empty widget.
		if( texture != null ){
			iconTexture.mainTexture = texture;
			iconTexture.material = mat;
			iconTexture.transform.localScale = Vector3.one;
			iconTexture.gameObject.SetActive( true );
		}else{
			iconTexture.mainTexture = null;
			iconTexture.material = null;
			iconTexture.gameObject.SetActive( false );
		}
	}

	public void SetScrollView( UIScrollView scrollView ){
		// dragScrollView is fetched in Initialize, so calls made before Start have no effect.
		if(dragScrollView != null){
			dragScrollView.scrollView = scrollView;
		}
	}

	public override void OnEquip(){
		if(callbackEquip != null){
			// warningType is passed as stored; this class leaves it at None.
			callbackEquip(partsInfo, warningType);
		}
	}
	public Vector3 GetScreenPosition(){
		Camera cam = WLNGUITools.GetDefaultCamera();
		Vector3 screenPos = cam.WorldToScreenPoint( gameObject.transform.position );
		return screenPos;
	}

	public virtual void SetTypeNameSprite(string spriteName){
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

}
