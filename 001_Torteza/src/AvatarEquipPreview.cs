/*
 * Runs the avatar equipment editing screen as a per-frame state machine. Update advances State
 * through a login check, fetching the avatar equipment and parts data, capturing an icon for any
 * set group that has none, building the 3D avatar and fading in, until it reaches Playing. Edit
 * calls such as AddParts, RemoveParts, SaveAvatarInfo and ChangeUseSetGroup push the current
 * AvatarInfo into the history or send a request, open the loading window and switch to a waiting
 * state. The matching Update step returns to Playing and fires a stored one-shot callback. Server
 * failures show an alert and then end in Error with Exit.Home; the owner polls IsEndView, IsError
 * and GetExit and then calls Destroy.
 */
using System;
using System.IO;
using File = System.IO.File;
using UnityEngine;

using Torteza;
using Torteza.Resource;

using Gui;

/// <summary>
/// AvatarEquipBaseSceneを管理
/// </summary>
public class AvatarEquipPreview : EaBaseMonoBehaviour
{
	//----------------------------------------
	// public
	//----------------------------------------
	// 終了方法
	public enum Exit
	{
		/// <summary>
		/// Read by the owner through GetExit once IsEndView or IsError reports true; closing the
		/// error alert always sets Home.
		/// </summary>
		Title,			// タイトルへ戻る
		PreviewServer,	// PreviewServerへ戻る
		Home,			// ホームへ戻る
		PartsBox,       // パーツBOXへ戻る
	}

	/// <summary>
	/// Transitions are assigned explicitly in Update and its helpers, so the order of the values
	/// does not drive the flow; None is never assigned here.
	/// </summary>
	private enum State
	{
		None,					// なし
		Start,					// 開始
		WaitNotice,				// お知らせ待ち

		StartAvatarEquipApi,	// アバター装備情報取得開始
		WaitAvatarEquipApi,		// アバター装備情報取得待ち
		StartPartsInfoApi,		// パーツ情報取得開始
		WaitPartsInfoApi,		// パーツ情報取得待ち

		/// <summary>
		/// For each set group without an icon file these three steps run in turn (build model, wait
		/// for it, capture), and then the loop moves to the next group.
		/// </summary>
		StartInitIconCreate,	// アイコン初期化開始
		WaitInitIconAvatarModel,// アイコン初期化アバター初期end待ち
		WaitInitIconCreate, 	// アイコン初期化End待ち

		StartAvatarModel,		// アバターモデルデータを生成
		LoadAvatarModel,		// アバターモデルデータのロード待ち
		WaitFadeIn,				// FadeInで表示完了を待つ
		Playing,				// 表示

		LoadParts,				// パーツ読込
		RemoveParts,			// パーツ削除

		CaptureIcon,			// アイコン画像生成
		UploadingIcon,			// アイコン画像アップロード中

		/// <summary>
		/// A save goes WaitSaveAvatarInfo, then WaitSaveIconCapture, then optionally
		/// WaitSaveIconUpload; a group change goes WaitChangeSetGroup, then WaitSaveIconUpload.
		/// </summary>
		WaitSaveAvatarInfo,		// Save状態
		WaitChangeSetGroup,		// ChangeUseGroup状態
		WaitSaveIconCapture,	// アバターIconDataUpload

		WaitSaveIconUpload,		// Save状態

		WaitCloseErrorWindow,	// Error状態
		/// <summary>
		/// Terminal state reached only after the error alert is closed; Update has no case for it,
		/// so nothing advances it.
		/// </summary>
		Error,					// アバター装備にて発生したなどのエラー状態
		End,					// 終了
	}

	public EaAvatarPreviewCamera previewCamera;
	public EaAvatarTouchView touchView;
	public UILabel logLabel;

	// パーツメニュー
	public EaAvatarBaseEquipMenu equipMenu;
	
	private GameObject bgViewObj;
	private EaAvatarIconCaptureView iconCaptureView;

	// ローディング
	private EaAvatarBaseEquipLoadingWindow loadingWindow;

	// 表示物
	private Transform root3dTransform;
	private AvatarObject avatarObj = null;

	// 編集情報
	private AvatarInfo avatarInfo;
	/// <summary>
	/// CreateAvatar applies this to every rebuilt model, so undo, reload and set-group changes keep
	/// the turn the user gave the avatar.
	/// </summary>
	private Quaternion beforeAvatarRotate = Quaternion.Euler(0f, 0f, 0f);	// 前回保存したアバターの回転情報

	// 各ステータスでのCallback
	private Action<AvatarInfo.PartsInfo> callbackLoadEnd;
	private Action callbackRemoveEnd;
	private Action callbackPlaying;

	// 状態
	private State state = State.Start;
	private Exit exit;

	// Debug用
	private bool isDebugView;
	private bool isDebugApi;

	/// <summary>
	/// Stays true until the first model load completes; only that load closes the full-screen
	/// loading, starts the menu and plays the fade-in.
	/// </summary>
	private bool isFirstPlaying = true;
	
	// ViewProcess
	private int waitFrame;

	// 管理
	private LayoutManager lm;
	private EaNGUIFade fadeScript;
	private AvatarApi api;
	private AvatarEquipHistory history;	// 履歴

	// 最終ロード要素
	private AvatarInfo.PartsCategory lastLoadPartsCategory;
	private int lastLoadPartsId;

	// アイコン作成用
	private int initializeIconGroup = EaAvatarBaseUtility.SET_GROUP1;
	private int captureSetGroup = EaAvatarBaseUtility.SET_GROUP1;	// アイコンをキャプチャしたSetID（正確には変更後のgroup）

	// 全画面ローディング
	private bool isUsedLoadingFullView;
	private int addFullViewPercent = 0;
	private int oldFullViewPercent = 0;

	/// <summary>
	/// Set by ChangeUseSetGroup and used once, after the icon upload succeeds, to rebuild the
	/// model.
	/// </summary>
	private bool isReloadAvatar = false;
	/// <summary>
	/// Set by SaveAvatarInfo only when the saved group is the group in use; decides whether the
	/// capture after a save is also uploaded.
	/// </summary>
	private bool isWithUploadIcon = false;

	/// <summary>
	/// Opened once, after the first fade-in, and then cleared.
	/// </summary>
	private string infoUrl = String.Empty;

	/// <summary>
	/// Stored by OpenLoadingEquip and shown by the next CloseLoadingEquip. Each open overwrites it,
	/// including with null.
	/// </summary>
	private string closeMessage = String.Empty;

	//====================================================
	// public メンバ関数
	//----------------------------------------------------
	// static メンバ関数
	private static AvatarEquipPreview instance = null;
	/// <summary>
	/// Null before Start has run and after Destroy.
	/// </summary>
	public static AvatarEquipPreview GetInstance()
	{
		return instance;
	}

	public void SetDebugView(bool _isDeubg)
	{
		isDebugView = _isDeubg;
	}

	public void SetDebugApi(bool _isDebug)
	{
		isDebugApi = _isDebug;
	}

	/// <summary>
	/// Start runs before the first Update, so flags set right after creation, such as SetDebugApi,
	/// SetDebugView and SetUsedLoadingFullView, take effect here and in the startup states.
	/// </summary>
	private void Start () 
	{
		// API
		api = AvatarApi.GetInstance();
		api.SetDebugMode(isDebugApi);
		
		lm = LayoutManager.GetInstance();

		// Resets the shared equipment data and the undo history left by any earlier session before
		// the tables are loaded.
		AvatarEquipData.Initialize(false);
		history = AvatarEquipHistory.GetInstance();
		history.Clear();

		// IconPathテーブルをロード
		ImageIconPathTable.GetInstance().Load();

		// Colorテーブル
		AvatarColorTable.GetInstance().Load();

		// Name管理
		AvatarEquipNameTable.GetInstance().Load();
		
		// The room and every avatar model are parented under this child.
		root3dTransform = transform.FindChild("View3D");

		if (touchView != null)
		{	// タッチはこのクラスで使用する
			touchView.OnZoom = OnZoomByTouch;
			touchView.OnMoveCameraY = OnMoveCameraY;
			touchView.OnRotateModel = OnRotateAvatarModel;
		}
		
		// アイコンキャプチャ
		GameObject iconCaptureViewObj = PrefabTools.Instantiate("avatar/AvatarIconCaptureView");
		iconCaptureView = iconCaptureViewObj.GetComponent<EaAvatarIconCaptureView>();

		// 部屋
		bgViewObj = PrefabTools.Instantiate("avatar/room/room", root3dTransform);

		// パーツメニュー
		if (equipMenu != null)
		{
			equipMenu.SetCallbackChangedZoomValue (OnZoomByMenu);
		}

		// ローディング
		if (isDebugView)
		{
			GameObject loadingWindowObj = PrefabTools.Instantiate("avatar/debug/AvatarDebugLoadingWindow", WLNGUITools.GetDefaultAttachTransform());
			loadingWindow = loadingWindowObj.GetComponent<EaAvatarDebugLoadingWindow>();
			// The loading window starts closed; OpenLoadingEquip opens it when the first request
			// goes out.
			loadingWindow.Close();

			SetVisiblePreview(true);
		}
		else
		{
			GameObject loadingWindowObj = PrefabTools.Instantiate("avatar/equip/AvatarEquipLoadingWindow", WLNGUITools.GetDefaultAttachTransform());
			loadingWindow = loadingWindowObj.GetComponent<EaAvatarEquipLoadingWindow>();
			loadingWindow.Close();

			// Outside debug mode the preview camera starts hidden and the default camera's culling
			// mask is zeroed, until the first model load shows the preview.
			SetVisiblePreview(false);
		}
		
		state = State.Start;

		// Published last, so GetInstance returns an instance only after its setup has finished.
		instance = this;
	}

	// メモリ破棄
	public void Destroy()
	{
		// 3D
		if (avatarObj != null)
		{
			avatarObj.Destroy();
			avatarObj = null;
		}

		// アイコン
		if (iconCaptureView != null)
		{
			iconCaptureView.Destroy();
			iconCaptureView = null;
		}

		// 部屋
		if (bgViewObj != null)
		{
			// This call takes one argument, so it is the one-argument Destroy and not this
			// parameterless method.
			Destroy(bgViewObj);
			bgViewObj = null;
		}

		// ローディング
		if (loadingWindow != null)
		{
			Destroy(loadingWindow.gameObject);
			loadingWindow = null;
		}

		// 編集メニュー
		if (equipMenu != null)
		{
			equipMenu.Destroy();
			equipMenu = null;
		}

		// カメラを表示に戻す
		Camera defCamera = WLNGUITools.GetDefaultCamera();
		// Restores the default camera mask that SetVisiblePreview(false) set to zero.
		defCamera.cullingMask = WLNGUITools.GetDefaultCameraMask();

		Destroy(this.gameObject);

		// Shared singletons are released after the scene objects, so the next session starts with
		// an empty icon cache, equipment data and history.
		EaAvatarPartsIconManager.GetInstance().ReleaseAll();

		AvatarEquipData.Clear();
		history.Clear();

		Loading.end();

		instance = null;
	}

	// avatarObj オブジェクトを取得
	public AvatarObject GetAvatarObject()
	{
		return avatarObj;
	}

	// 終了方法を取得
	public Exit GetExit()
	{
		return exit;
	}

	// カメラポジションをデフォルトに設定する
	public void SetCameraPositionToDefault()
	{
		if (previewCamera != null)
		{
			// The callback keeps the menu's zoom slider in step with the camera as it moves.
			previewCamera.MoveToDefaultPosition(OnChangedZoomValue);
		}
	}

	// カメラポジションを顔に合わせる
	public void SetCameraPositionToFace()
	{
		if (previewCamera != null)
		{
			previewCamera.MoveToFacePosition(OnChangedZoomValue);
		}
	}

	// パーツ追加
	// category ... パーツカテゴリ
	// partsId .... パーツID
	// overridePosition ... 指定があったら、装備位置を上書
	// callbackEnd ... 終了時コールバック
	public void AddParts(AvatarInfo.PartsCategory category, int partsId, AvatarInfo.AttachPosition overridePosition = AvatarInfo.AttachPosition.None, Action<AvatarInfo.PartsInfo> callbackEnd = null)
	{
		// The part loads asynchronously: state LoadParts makes Update wait for IsLoadDone, then
		// UpdateLoadParts closes the loading window and calls callbackEnd with the equipped
		// PartsInfo.
		SetLog ("AddParts");

		// 履歴にpush
		history.Push(avatarInfo);

		lastLoadPartsCategory = category;
		lastLoadPartsId = partsId;

		callbackLoadEnd = callbackEnd;

		avatarObj.AddPartsWithLoad(category, partsId, overridePosition);
		state = State.LoadParts;

		OpenLoadingEquip();
	}

	// 同じカテゴリで、同じものをパーツ箱に持っているか
	public bool HasSameParts(AvatarInfo.PartsInfo partsInfo)
	{
		// 高速化の都合上アバター側に実装
		return avatarObj.HasSameParts(partsInfo);
	}

	// アクセサリした時にアクセサリ上限を超えるか判定
	public bool IsOverEquipAccessories(AvatarInfo.PartsInfo partsInfo)
	{
		// Returns true only for an Accessories part that avatarObj.HasSameParts does not match,
		// that has no equipped part with the same attach info, and when IsAccessoriesMax holds; a
		// part that would replace an existing slot never counts as over the limit.
		if (!avatarObj.HasSameParts(partsInfo) && (partsInfo.Category == AvatarInfo.PartsCategory.Accessories))
		{	// アバターに同じパーツが装備されていない場合

			AvatarInfo info = avatarObj.GetInfo ();
			
			AvatarInfo.PartsInfo attachInfo = info.GetPartsSameAttachInfo (partsInfo);
			if ((attachInfo == null) && info.IsAccessoriesMax ())
			{	// 上限になっている
				return true;
			}
		}

		return false;
	}

	// パーツ差し替え
	public bool UpdateParts(AvatarInfo.PartsInfo partsInfo)
	{
		SetLog ("Start Update Parts");

		// 新規パーツではなくなったので更新
		partsInfo.IsNew = false;

		// 履歴にpush
		history.Push(avatarInfo);

		// AvatarObjectパーツ更新
		AvatarInfo.PartsInfo updataInfo = new AvatarInfo.PartsInfo(partsInfo);
		avatarObj.UpdateParts(updataInfo);
		state = State.LoadParts;

		OpenLoadingEquip();

		// Always returns true; the result of the load is seen later, when the state returns to
		// Playing.
		return true;
	}

	/// <summary>
	/// Follows the same path as AddParts, but UpdateRemoveParts fires callbackEnd with no argument
	/// once the model reports IsLoadDone.
	/// </summary>
	public void RemoveParts(AvatarInfo.PartsInfo partsInfo, Action callbackEnd = null)
	{
		// 履歴にpush
		history.Push(avatarInfo);

		// 削除は早いので終了コールバックは今は入れる
		callbackRemoveEnd = callbackEnd;

		avatarObj.RemovePartsByInfo(partsInfo);
		state = State.RemoveParts;

		OpenLoadingEquip();
	}

	// アバター情報を戻す
	public bool UndoAvatar()
	{
		// Undo is taken only from Playing. It pops the last snapshot, makes it the edit info and
		// rebuilds the model; with an empty history it returns false and changes nothing.
		if (state != State.Playing)
		{	// 許可しない場合
			return false;
		}
		
		if (history.Count > 0)
		{
			avatarInfo = history.Pop();

			AvatarEquipData.SetEditAvatarInfo(avatarInfo);
			ReloadAvatar();

			return true;
		}
		return false;
	}

	//----------------------------------------
	// アバター生成やアイコン生成
	//----------------------------------------
	// 存在しないアイコンがあれば作成
	private bool CreateInitIcon()
	{
		// 初期化処理を進めるグループを見つける
		bool isInit = false;
		// Scans upward from the cursor and builds the model for the first group whose icon file is
		// missing. For example, with the cursor at SET_GROUP1 and only that group's file present,
		// the next group is built and the cursor moves to it. Returns false when every group from
		// the cursor on has an icon.
		for (int i = initializeIconGroup; i <= EaAvatarBaseUtility.SET_GROUP_MAX; ++i)
		{
			if (!ExistsAvatarIconFile(i))
			{	// 存在しない
				// 生成する
				CreateAvatar(i);
				initializeIconGroup = i;

				isInit = true;

				break;
			}
		}

		return isInit;
	}

	// アバターロード開始
	// editGroup ... 編集データのグループ、-1 の場合は編集データ用のグループで生成する
	private void CreateAvatar(int editGroup = -1)
	{
		// A group at or above SET_GROUP1 builds from that stored group; any lower value, including
		// the default -1, builds from the edit copy.
		if (editGroup >= EaAvatarBaseUtility.SET_GROUP1)
		{	// 使用中のセットグループ情報で生成
			avatarInfo = AvatarEquipData.GetAvatarInfoAt(editGroup);
		}
		else
		{	// 編集中の情報で生成
			avatarInfo = AvatarEquipData.GetEditAvatarInfo();
		}

		avatarObj = new AvatarObject();
		avatarObj.LoadFromInfo(avatarInfo);	// ストレージには保存しない（アイコン作成のため）

		// Parents the model under View3D with a zero position and unit scale, and restores the
		// last rotation.
		avatarObj.gameObj.transform.parent = root3dTransform;
		avatarObj.gameObj.transform.localPosition = Vector3.zero;
		avatarObj.gameObj.transform.localScale = Vector3.one;
		avatarObj.gameObj.transform.localRotation = beforeAvatarRotate;
	}

	// アバターを破棄
	private void DestroyAvatar()
	{
		// avatarObj keeps the destroyed reference until CreateAvatar replaces it. The five-frame
		// wait holds off the next state step until the unload has run.
		if (avatarObj != null)
		{
			avatarObj.Destroy();
		}

		// UnLoadのLateUpdateが終わるまで待つ
		waitFrame = 5;
	}



	// アバター編集しなおし（3Dのみ、パーツが気に入らない時のやり直しなど）
	public void ReloadAvatar(bool withHistoryClear = false)
	{
		// A reload that clears the history also refreshes the menu's undo button, because there is
		// nothing left to undo.
		if (withHistoryClear)
		{
			history.Clear ();
			equipMenu.UpdateUndoSprite();
		}

		DestroyAvatar();
		OpenLoadingEquip();

		// The rebuild starts after the wait frames. isFirstPlaying is already false by then, so
		// the reload returns to Playing without a fade.
		state = State.StartAvatarModel;
	}

	// Commit Group の情報から上書きして3Dリロードを行う
	public void BackToCommitGroup(Action callbackEnd = null)
	{
		// Overwrites the edit group with its last committed info. The callback is stored after
		// ReloadAvatar, which only changes state, so it fires when the rebuild reaches Playing.
		AvatarEquipData.BackToCommitAvatarInfo(AvatarEquipData.EditGroup);
		ReloadAvatar();

		// リロード完了後に戻る
		callbackPlaying = callbackEnd;
	}

	//----------------------------------------
	// サーバーリクエスト
	//----------------------------------------
	// セットグループ変更
	public void ChangeUseSetGroup(int setGroup, bool withReload)
	{
		// Taken only from Playing. The group is also saved in captureSetGroup so that
		// UpdateWaitChangeSetGroup can upload that group's icon after the server accepts the
		// change.
		if (state != State.Playing)
		{	// 許可しない場合
			return;
		}

		api.RequestEquipmentChangeAvatarInfo(setGroup);
		OpenLoadingEquip(Localize.GetWord("message_equipment_changing"));

		state = State.WaitChangeSetGroup;

		isReloadAvatar = withReload;
		captureSetGroup = setGroup;
	}

	public bool IsEndView()
	{
		if (state == State.End)
		{
			return true;
		}
		return false;
	}

	public bool IsError()
	{
		if (state == State.Error)
		{
			return true;
		}
		return false;
	}

	//====================================================
	// private メンバ関数
	//----------------------------------------------------

	// カメラ表示
	private void SetVisiblePreview(bool _visible)
	{
		// 背景はWebだから非表示
		lm.SetBgGUITextureActive(false);
		
		// Preview visibility doubles as the full-screen loading flag: IsOpenedLoadingFullView
		// treats a hidden preview camera as the loading screen being up. Hiding also sets the
		// default camera mask to 0, so it renders nothing.
		if (_visible)
		{
			previewCamera.SetVisible(true);

			// ロードページからのカメラを非表示
			Camera camera = WLNGUITools.GetDefaultCamera();
			camera.cullingMask = WLNGUITools.GetDefaultCameraMask();
		}
		else
		{
			previewCamera.SetVisible(false);

			// ロードページからのカメラを表示
			Camera camera = WLNGUITools.GetDefaultCamera();
			camera.cullingMask = 0;
		}
	}
	
	// フェード開始
	public void SetFadeScript(EaNGUIFade _fadeScript)
	{
		fadeScript = _fadeScript;
	}

	// フェード開始
	private void PlayFadeIn()
	{
		// Without a fade script, IsPlayingFade returns false, so WaitFadeIn passes on the next
		// frame.
		if (fadeScript != null)
		{
			fadeScript.PlayFadeIn(false, 1.0f);
		}
	}

	// フェード中かどうか
	private bool IsPlayingFade()
	{
		if (fadeScript != null)
		{
			return fadeScript.IsPlaying ();
		}

		return false;
	}

	private void SetVisibleFade(bool _visible)
	{
		if (fadeScript != null)
		{
			fadeScript.gameObject.SetActive(_visible);
		}
	}

	// 全画面ローディングに割合加算を有効にする
	public void SetUsedLoadingFullView(bool b)
	{
		isUsedLoadingFullView = b;
	}

	public void SetInfoUrl(string _infoUrl)
	{
		infoUrl = _infoUrl;
	}

	// 全画面ローディングOpen
	private void OpenLoadingFullView()
	{
		// Hides the preview too; that hidden camera is the condition UpdateLoadingFullView checks
		// before it sends progress.
		Loading.beginWithType(Loading.Type.AvatarEquip, true);
		Loading.SetMessage();		// メッセージ非表示
		SetVisiblePreview(false);
	}

	// 全画面ローディングClose
	private void CloseLoadingFullView()
	{
		Loading.end();
		SetVisiblePreview (true);
	}

	// 全画面ローディング表示中
	private bool IsOpenedLoadingFullView()
	{
		if (!previewCamera.IsVisible())
		{	// カメラが見えない時は全画面ローディングのみの画面
			return true;
		}

		return false;
	}

	// 全画面ローディング（小）更新（webのjavascriptを叩く）
	private void UpdateLoadingFullView()
	{
		if (IsOpenedLoadingFullView())
		{
			if (addFullViewPercent > 0)
			{
				// Sends the running total, not the increment, to the page's progressIndicator
				// function, and only when an increment is pending.
				int percent = addFullViewPercent + oldFullViewPercent;
				lm.CallWebPartsJavaScript(LayoutManager.SCENE_LOADING , "progressIndicator(" + percent + ")");
				
				oldFullViewPercent += addFullViewPercent;
				addFullViewPercent = 0;
			}
		}
	}

	// ローディングOpen
	public void OpenLoadingEquip(string _openMessage = null, string _closeMessage = null)
	{
		// Does nothing without a loading window. A null or empty open message falls back to the
		// localized loading text.
		if (loadingWindow != null)
		{
			if (String.IsNullOrEmpty (_openMessage))
			{
				_openMessage = Localize.GetWord("message_loading");
			}

			loadingWindow.Open(_openMessage);

			// クローズ時のメッセージを設定
			closeMessage = _closeMessage;
		}
	}

	// ローディングがOpenしているか
	public bool IsOpenedLoadingEquip()
	{
		if (loadingWindow != null)
		{
			return loadingWindow.IsOpened ();
		}

		return false;
	}

	// ローディングClose
	public void CloseLoadingEquip()
	{
		if (loadingWindow != null)
		{
			// With no close message the window closes at once. Otherwise it stops animating, shows
			// the message for one second and clears it, so the next close is immediate.
			if (String.IsNullOrEmpty (closeMessage))
			{	// クローズメッセージがない
				loadingWindow.Close();
			}
			else
			{	// クローズメッセージがある
				loadingWindow.StopAnimation ();
				loadingWindow.SetMessage (closeMessage);
				loadingWindow.CloseDelay (1.0f);

				closeMessage = String.Empty;
			}
		}
	}

	//----------------------------------------
	// サーバーリクエスト
	//----------------------------------------
	// バーンIcon画像生成リクエスト
	private bool StartCaptureIcon(int group)
	{
		// アイコンキャプチャ
		if (iconCaptureView != null)
		{
			SetLog ("Start Capture Icon - " + group);
			// The capture finishes later; callers poll iconCaptureView.IsEndCapture.
			iconCaptureView.Capture(avatarObj, group);
			return true;
		}
		return false;
	}

	// アイコン画像作成完了リクエスト
	private bool IsEndCaptureIcon()
	{
		if (iconCaptureView.IsEndCapture())
		{
			return true;
		}
		return false;
	}

	// アイコン画像アップロードリクエスト
	// editGroup アイコン画像のファイルパスのグループを指定
	private bool StartUploadIcon(int editGroup)
	{
		// Returns false and sends nothing when there is no session ID or no icon file for the
		// group. Otherwise the whole file is read and sent, and completion is polled through the
		// shared api.
		if (String.IsNullOrEmpty(DrateDor.Controller.ConnectSessionID))
		{
			SetLog ("Not Login!");
			return false;
		}

		string iconPath = EaAvatarIconCaptureView.GetCaptureIconFullPath(editGroup);
		if (!File.Exists (iconPath))
		{
			return false;
		}

		// ファイルはここでロード
		byte[] iconDatas = File.ReadAllBytes(iconPath);

		api.RequestUploadAvatarIcon(iconDatas);

		SetLog ("Start Upload Icon");
		return true;
	}

	// アイコン画像アップロード完了リクエスト
	private bool IsEndUploadIcon()
	{
		// api.IsDone is also true after a failed request, so UpdateWaitSaveIconUpload checks
		// IsErrorUploadIcon after this.
		if (api.IsDone())
		{
			AddLogLine("Upload Icon Succes");
			return true;
		}
		return false;
	}

	// アイコン画像アップロード失敗リクエスト
	private bool IsErrorUploadIcon()
	{
		return api.IsError();
	}

	// アイコンが作成済みかどうか
	private bool ExistsAvatarIconFile(int group)
	{
		string iconPath = EaAvatarIconCaptureView.GetCaptureIconFullPath(group);
		return File.Exists (iconPath);
	}

	// テーブルをロード
	private void LoadTable()
	{
		AvatarTableManager.Load();
	}

	// テーブルをロードが完了したかどうか
	private bool IsEndLoadTable()
	{
		return AvatarTableManager.IsDone();
	}

	// 通常コマンドからセーブ
	public void SaveAvatarInfo(Action callbackEnd)
	{
		// Ignored outside Playing. The edit group is captured again after the save commits, and
		// that icon is uploaded only if the group is the one in use.
		if (state == State.Playing)
		{
			captureSetGroup = AvatarEquipData.EditGroup;
			OpenLoadingEquip(Localize.GetWord("message_equipment_saving"), Localize.GetWord("message_equipment_save_finish"));
			api.RequestEquipmentSubmitAvatarInfo(AvatarEquipData.GetEditAvatarInfo());

			state = State.WaitSaveAvatarInfo;

			// 更新なのでTopも変わるかもしれないので動いておく
			if (captureSetGroup == AvatarEquipData.UseGroup)
			{
				isWithUploadIcon = true;
			}
			else
			{
				isWithUploadIcon = false;
			}

			// 完了時のコールバックを立てる
			callbackPlaying = callbackEnd;
		}
	}
	//----------------------------------------
	// Action
	//----------------------------------------
	// エラーを表示（UIメッセージウィンドウ）
	private void OpenErrorMessage(string message)
	{
		string tmpMessage = message;
		// Newlines become <br>, and the text is placed inside a double-quoted JavaScript call for
		// the alert page. Update then waits in WaitCloseErrorWindow until the alert closes.
		tmpMessage = tmpMessage.Replace("\n", "<br>");
		string url = Web.LocalUrl.GetLocalUrl(Web.LayoutUrl.PARTS_URL.COMMON_MESSAGE);

		string javascript = "setValues(\"" + tmpMessage + "\")";
		lm.OpenAlert(url, null, javascript);

		state = State.WaitCloseErrorWindow;
	}

	// 外見情報を更新する必要があるか
	private bool IsUpdateIcon()
	{
		// Reading the global flag clears it, so a full refresh is reported only once. Otherwise an
		// update is needed only when the player's avatar info differs in sex from the stored
		// SET_GROUP1 info.
		if (Torteza.ea.GameVariables.IsUpdateAvatarIconAll)
		{	// ランダムボタンなどで全更新した
			Torteza.ea.GameVariables.IsUpdateAvatarIconAll = false;
			
			return true;
		}
		else
		{
			// というかGameVariableのアバター情報は、ランダムやサーバーから取得はしておらず
			// 個人ページで変更しないと、再取得が発生しないケースもあった気がするので発生しないと思うけど。

			// 性別が変わっていたら更新が必要
			AvatarInfo info = Torteza.ea.GameVariables.GetMyselfAvatarInfo();
			if (info != null)
			{
				AvatarInfo tmpInfo = AvatarEquipData.GetAvatarInfoAt(EaAvatarBaseUtility.SET_GROUP1);
				if (info.GetSex() != tmpInfo.GetSex())
				{
					return true;
				}
			}
		}
		
		return false;
	}

	//---------------
	// コールバック
	//---------------
	// 表示が完了したか
	private void OnEndView()
	{
		// ロードもあったのでモデルロード後に完了とする
		if (avatarObj.IsLoadDone())
		{
			state = State.End;
		}
	}

	private void OnChangedZoomValue(float value)
	{
		if (equipMenu != null)
		{
			equipMenu.ChangeZoomValue(value);
		}
	}

	// ズーム操作
	private void OnZoomByTouch(float z)
	{
		if (previewCamera != null)
		{
			// Touch distance is scaled down and inverted: z = 40 adds -1 to the zoom. The menu
			// slider then shows the camera's resulting percent.
			float value = z / 40f;
			value *= -1f;

			previewCamera.AddZoom(value);

			if (equipMenu != null)
			{
				equipMenu.ChangeZoomValue(previewCamera.GetZoomPercent());
			}
		}
	}

	private void OnZoomByMenu(float zoomPercent)
	{
		if (previewCamera != null)
		{
			previewCamera.SetZoom(zoomPercent);
		}
	}

	// カメラY移動
	private void OnMoveCameraY(float y)
	{
		if (previewCamera != null)
		{
			// Inverted so that the camera follows the direction of the drag.
			previewCamera.MoveY(-y);
		}
	}

	// アバターモデルを回転させる
	private void OnRotateAvatarModel(float rotateY)
	{
		if (avatarObj != null)
		{
			rotateY *= -1f;		// 見た目逆さま

			Transform traChara = avatarObj.gameObj.transform;
			Vector3 vecRotate = traChara.localRotation.eulerAngles;
			vecRotate.y += rotateY;

			// eulerAngles gives y in 0 to 360. Adding the drag and wrapping keeps it within about
			// ±180: 175 plus 10 gives 185, which becomes -175, the same facing.
			if (vecRotate.y >= 180f)
			{	// 回戦し過ぎているかも
				vecRotate.y -= 360f;
			}
			else if (vecRotate.y <= -180f)
			{
				vecRotate.y += 360f;
			}

			traChara.localRotation = Quaternion.Euler(vecRotate);

			// Stored so that the next CreateAvatar keeps this facing.
			beforeAvatarRotate = traChara.localRotation;
		}
	}

	// 画像生成
	private void OnCaptureIcon()
	{
		if (state != State.Playing)
		{	// 許可しない場合
			return;
		}
		
		if (StartCaptureIcon(AvatarEquipData.EditGroup))
		{
			state = State.CaptureIcon;
		}
	}

	// 画像アップロード
	private void OnUploadIcon()
	{
		if (state != State.Playing)
		{	// 許可しない場合
			return;
		}
		
		// 画像が存在する場合アップロードを行う
		StartUploadIcon(AvatarEquipData.EditGroup);
		state = State.UploadingIcon;
	}

	// アバタータッチ
	private void OnClickTouchView(GameObject obj)
	{
		// RaycastAll passes through every collider on the ray, so the avatar is hit even behind
		// other objects; a random motion plays for each hit on its collider.
		if (avatarObj != null && avatarObj.collider != null)
		{	// タッチカメラからRayを飛ばして、キャラのColliderに当たっているかをチェック
			Camera camera = previewCamera.GetComponent<Camera>();
			Ray ray = camera.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hitInfo = Physics.RaycastAll( ray, float.PositiveInfinity );
			foreach (RaycastHit hit in hitInfo)
			{
				if (hit.collider == avatarObj.collider)
				{
					avatarObj.PlayMotionRandom ();
				}
			}
		}
	}
	//------------
	// メニュー
	//------------
	// Homeに戻る
	public void OnChangeHome()
	{
		if (state == State.Playing)
		{
			CntlAudio.GetInstance().PlaySeBasicOn();

			EaAvatarMessageWindow msgWindow = EaAvatarMessageWindow.GetInstance ();
			if ((msgWindow != null) && AvatarEquipData.IsNeedSaveAvatar())
			{	// 保存が必要
				// exit is set before the confirm window answers, so OnExitConfirmSave only has to
				// finish the session.
				msgWindow.Open (Localize.GetWord(EaAvatarEquipUtility.WORD_KEY_CONFIRM_EXIT), EaAvatarMessageWindow.WindowType.ExitConfirm, OnExitConfirmSave);
				exit = Exit.Home;
			}
			else
			{	// 保存不要
				exit = Exit.Home;
				state = State.End;
			}
		}
	}

	// 保存
	public void OnSaveAvatar()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		// The sound plays even when SaveAvatarInfo ignores the call because the state is not
		// Playing.
		SaveAvatarInfo(null);
	}

	// 倉庫に戻る
	public void OnChangeWarehouse()
	{
		if (state == State.Playing)
		{
			CntlAudio.GetInstance().PlaySeBasicOn();

			EaAvatarMessageWindow msgWindow = EaAvatarMessageWindow.GetInstance ();
			if ((msgWindow != null) && AvatarEquipData.IsNeedSaveAvatar())
			{	// 保存が必要
				msgWindow.Open (Localize.GetWord(EaAvatarEquipUtility.WORD_KEY_CONFIRM_EXIT), EaAvatarMessageWindow.WindowType.ExitConfirm, OnExitConfirmSave);
				exit = Exit.PartsBox;
			}
			else
			{	// 保存不要
				exit = Exit.PartsBox;
				state = State.End;
			}
		}
	}

	// プレビューサーバに戻る
	private void OnPreviewServer()
	{
		if (state == State.Playing && avatarObj.IsLoadDone())
		{
			exit = Exit.PreviewServer;
			state = State.End;
		}
	}

	// アクションランダム
	private void OnActionRandom()
	{
		if (state == State.Playing)
		{
			if (avatarObj.IsLoadDone())
			{
				avatarObj.PlayAttack(true);		// ランダム再生
			}
		}
	}

	// 性別変える
	private void OnChangeSex()
	{
		switch (avatarInfo.GetSex())
		{
		case Torteza.ea.CharInfo.Sexs.Male:
			avatarInfo.SetSex (Torteza.ea.CharInfo.Sexs.Female);
			break;
		case Torteza.ea.CharInfo.Sexs.Female:
			avatarInfo.SetSex (Torteza.ea.CharInfo.Sexs.Male);
			break;
		default:
			break;
		}

		ReloadAvatar();

		SetLog ("Finish Change Sex");
	}

	// キャッシュクリア
	private void OnClearCache3d()
	{
		if (Torteza.Resource.StorageCache.cache != null)
		{
			Torteza.Resource.StorageCache.DeleteByType(4);
			SetLog ("Finish Clear Cache");
		}
	}

	// 確定ウィンドウの保存モードかどうか
	private void OnExitConfirmSave(int index)
	{
		EaAvatarMessageWindow msgWindow = EaAvatarMessageWindow.GetInstance ();

		switch (index)
		{
		// On OK the exit waits for the save: OnExitDelay is stored as callbackPlaying and runs
		// when the save flow returns to Playing. Any other answer ends at once and drops the
		// edits.
		case 0:
			// okの場合、保存完了待たないといけない
			SaveAvatarInfo(OnExitDelay);
			break;

		default:
			// それ以外なら、編集は破棄してそのまま終了
			state = State.End;
			break;
		}

		msgWindow.Close ();
	}

	// 終了
	private void OnExit()
	{
		state = State.End;
	}

	private void OnExitDelay()
	{
		// Reaching End is delayed by half a second after the save finishes.
		ExecutreDelayAction(OnExit, 0.5f);
	}

	//----------------
	// メインループ
	//----------------
	private void Update () 
	{
		//--------------------------------------------
		// 時間がかかるもの、リソースロードなど
		//--------------------------------------------
		if (UpdateWait ())
		{
			return;
		}

		switch (state)
		{
		case State.Start:
			// Polled every frame until the login check passes.
			if (DrateDor.Controller.CheckLogin())
			{	// ログイン
				state = State.StartAvatarEquipApi;
			}
			break;

		case State.StartAvatarEquipApi:
			UpdateStartAvatarEquipApi();
			break;

		case State.WaitAvatarEquipApi:
			UpdateWaitAvatarEquipApi();
			break;

		case State.StartPartsInfoApi:
			// 装備テーブルのロード
			api.RequestEquipmentPartsInfoAll();
			state = State.WaitPartsInfoApi;
			break;

		case State.WaitPartsInfoApi:
			// ロード待ち
			UpdateWaitPartsInfoApi();
			break;

		case State.StartInitIconCreate:
			bool isInit = CreateInitIcon();
			if (isInit)
			{	// 未作成のアイコンがあり、アイコン作成をするため、アバター初期化の完了を待つ
				state = State.WaitInitIconAvatarModel;
			}
			else
			{	// アバター初期化実施
				state = State.StartAvatarModel;
				// All icons already exist, so the startup goes straight to the edit model and adds
				// its progress step.
				addFullViewPercent = 20;
			}
			break;

		case State.WaitInitIconAvatarModel:
			if (avatarObj.IsLoadDone())
			{	// ロードが完了したのでアイコン化
				// The model is hidden once loaded and is then passed to the icon capture for the
				// group being initialized.
				avatarObj.SetVisible(false);
				StartCaptureIcon(initializeIconGroup);	// キャプチャするグループは初期化中のグループのアイコン
				state = State.WaitInitIconCreate;
			}
			break;

		case State.WaitInitIconCreate:
			// Each group's temporary model is destroyed after its capture, then the loop either
			// returns to StartInitIconCreate for the next group or builds the edit model.
			if (iconCaptureView.IsEndCapture())
			{
				// 一度破棄
				DestroyAvatar();

				// 次を初期化
				initializeIconGroup++;
				if (initializeIconGroup <= EaAvatarBaseUtility.SET_GROUP_MAX)
				{	// まだ作成するアイコンがある
					state = State.StartInitIconCreate;
				}
				else
				{	// アイコン全部完了
					state = State.StartAvatarModel;
					addFullViewPercent = 20;
				}
			}
			break;

		case State.StartAvatarModel:
			CreateAvatar();
			state = State.LoadAvatarModel;
			break;

		case State.LoadAvatarModel:
			UpdateLoadAvatarModel();
			break;
		
		// フェードイン待ち
		case State.WaitFadeIn:
			if (!IsPlayingFade())
			{
				// The info page opens once, after the first fade-in, and is then cleared.
				if (!string.IsNullOrEmpty(infoUrl))
				{
					lm.OpenInfo(infoUrl);
					infoUrl = String.Empty;		// ここに来たら消してOK、次回のEquipに引き継がない
				}

				SetVisibleFade(false);
				state = State.Playing;
			}
			break;

		case State.Playing:
			UpdatePlaying();
			break;

		case State.LoadParts:
			UpdateLoadParts ();
			break;

		case State.RemoveParts:
			UpdateRemoveParts ();
			break;

		case State.CaptureIcon:
			if (UpdateCaptureIcon())
			{
				state = State.Playing;
			}
			break;

		case State.UploadingIcon:
			if (IsEndUploadIcon())
			{
				state = State.Playing;
			}
			break;

		case State.WaitSaveAvatarInfo:
			UpdateWaitSaveAvatarInfo();
			break;

		case State.WaitChangeSetGroup:
			UpdateWaitChangeSetGroup ();
			break;

		case State.WaitSaveIconCapture:
			UpdateWaitSaveIconCapture();
			break;

		case State.WaitSaveIconUpload:
			UpdateWaitSaveIconUpload();
			break;

		case State.WaitCloseErrorWindow:
			UpdateWaitCloseErrorWindow ();
			break;

		default:
			break;
		}


		//--------------------------------------
		// 時間の掛かる場合はフルビューを使う
		//--------------------------------------
		if (IsOpenedLoadingFullView ())
		{
			UpdateLoadingFullView ();
		}
	}

	// 少量の待機処理
	private bool UpdateWait()
	{
		// Counts down one frame per Update call; returns true while frames remain.
		if (waitFrame > 0)
		{	// UnLoadのLateUpdateが終わるまで待つ
			waitFrame--;

			return true;
		}

		return false;
	}

	// アバター情報ロード開始
	private void UpdateStartAvatarEquipApi()
	{
		// The full-screen loading is used only when the owner asked for it with
		// SetUsedLoadingFullView before Start; otherwise the small window opens.
		if (isUsedLoadingFullView)
		{
			OpenLoadingFullView ();
		}
		else
		{
			OpenLoadingEquip();
		}

		api.RequestEquipmentAvatarInfo();
		state = State.WaitAvatarEquipApi;

		addFullViewPercent = 10;
	}

	// アバター情報ロード待ち
	private void UpdateWaitAvatarEquipApi()
	{
		// Parsed data is stored in AvatarEquipData. A failure shows the alert and ends the session
		// through the error path.
		if (api.IsDone())
		{
			bool isError = api.IsError ();
			if (isError)
			{	// ロードで失敗した時
				string message = Localize.GetWord("avatar_error_equip_info");
				OpenErrorMessage(message);
			}
			else
			{	// 成功した時
				AvatarEquipData.ParseAvatarInfos(api.GetJsonObject());

				state = State.StartPartsInfoApi;
				addFullViewPercent = 20;
			}
		}
	}

	// パーツ情報ロード待ち
	private void UpdateWaitPartsInfoApi()
	{
		if (api.IsDone())
		{
			bool isError = api.IsError ();
			if (isError)
			{	// ロードで失敗した時
				string message = Localize.GetWord("avatar_error_parts_info");
				OpenErrorMessage(message);
			}
			else
			{	// 成功した時

				// 見た目が変わっている可能性があるので、事前にアイコンＮＯの再取得ができるように事前にキャッシュを削除しておく
				// この処理を、すべてのアイコンを作り直すまで何回も実行してしまうと
				// 本来存在していて欲しいものがなくなってしまい2Dアイコンに変わってしまう結果がある
				if (IsUpdateIcon())
				{
					// The captured icons are deleted here, before the loop starts, so the loop
					// rebuilds each one exactly once.
					EaAvatarIconCaptureView.DeleteCaptureIcon();
				}

				if (equipMenu != null)
				{
					// The menu is created before ParsePartsInfos fills the parts data.
					equipMenu.CreateMenu();
				}
				// アイテム解析はここ
				AvatarEquipData.ParsePartsInfos(api.GetJsonObject());

				state = State.StartInitIconCreate;
				// Thirty wait frames pass before the icon loop starts.
				waitFrame = 30;

				addFullViewPercent = 10;
			}
		}
	}

	// アバターモデルロード
	private void UpdateLoadAvatarModel()
	{
		// Waits for both the model and AvatarTableManager before leaving this state.
		if (avatarObj.IsLoadDone() && IsEndLoadTable())
		{
			state = State.Playing;

			// The first load replaces Playing with WaitFadeIn, closes the full-screen loading or
			// shows the preview, and starts the menu. Later reloads stay in Playing.
			if (isFirstPlaying)
			{
				// ローディング
				if (isUsedLoadingFullView)
				{
					CloseLoadingFullView ();
				}
				else
				{
					SetVisiblePreview(true);
				}

				// メニュー操作
				if (equipMenu != null)
				{
					if (isFirstPlaying)
					{
						equipMenu.StartMenu();
					}
					else
					{
						equipMenu.UpdateMenu();
					}
				}

				// フェードイン
				isFirstPlaying = false;
				PlayFadeIn();
				state = State.WaitFadeIn;
			}

			// Every load path then shows the model, starts idling and refreshes the menu's avatar
			// and parts display.
			avatarObj.SetVisible(true);	// アバター表示
			avatarObj.PlayIdling(0f, false, 1f, false);	// idling待機モーション

			// メニュー情報更新
			if (equipMenu != null)
			{
				equipMenu.SetAvatarInfo(avatarInfo);
				equipMenu.UpdateAvatarStatus();
			}

			// パーツ情報更新
			if (equipMenu != null)
			{
				equipMenu.UpdatePartsInfoUI ();
			}

			CloseLoadingEquip();
		}
	}

	// プレイ中
	private void UpdatePlaying()
	{
		// Reaching Playing means the pending operation has finished, so the stored callback runs
		// once and is cleared.
		if (callbackPlaying != null)
		{	// 何らかのステート終了待ち Playingに来たという事で完了しているので発火
			callbackPlaying ();
			callbackPlaying = null;
		}
	}

	// パーツ読込中
	private void UpdateLoadParts()
	{
		if (avatarObj.IsLoadDone())
		{
			AddLogLine ("Finish Update Parts");
			state = State.Playing;

			CloseLoadingEquip();

			// メニュー情報更新
			if (equipMenu != null)
			{
				equipMenu.UpdatePartsInfoUI ();
			}

			// 終了時、ロードしたひとつのアイテムを通知
			if (callbackLoadEnd != null)
			{
				// まだ読み込んだアイテムの引数は取れていないので、最後にロードしたカテゴリ、分類の情報から取る
				AvatarInfo.PartsInfo[] partsInfos = avatarInfo.FindPartsInfo (lastLoadPartsCategory, lastLoadPartsId);
				if (partsInfos != null)
				{
					callbackLoadEnd (partsInfos[0]);
					callbackLoadEnd = null;
				}

				// ロード情報構造破棄
				lastLoadPartsCategory = AvatarInfo.PartsCategory.None;
				lastLoadPartsId = -1;
			}
		}
	}

	// パーツ削除中
	private void UpdateRemoveParts()
	{
		// 削除は更新できるもの待ちの仕様なし
		if (avatarObj.IsLoadDone())
		{
			SetLog ("Finish Remove Parts");
			state = State.Playing;

			CloseLoadingEquip();

			// メニュー情報更新
			if (equipMenu != null)
			{
				equipMenu.UpdatePartsInfoUI ();
			}

			// 終了時、ロードしたひとつのアイテムを通知
			if (callbackRemoveEnd != null)
			{
				// The remove callback fires once, after the menu has been refreshed.
				callbackRemoveEnd ();
				callbackRemoveEnd = null;
			}
		}
	}

	// アイコン画像生成待ち
	private bool UpdateCaptureIcon()
	{
		if (iconCaptureView.IsEndCapture())
		{
			AddLogLine("Finish Capture Icon");
			return true;
		}
		return false;
	}

	// アイコン画像アップロード中
	private bool UpdateUploadIcon()
	{
		if (api.IsDone())
		{
			AddLogLine ("Upload Icon Succes");
			return true;
		}
		return false;
	}

	// アバター保存中
	private void UpdateWaitSaveAvatarInfo()
	{
		if (api.IsDone())
		{
			bool isError = api.IsError ();
			if (isError)
			{	// ロードで失敗した場合
				string message = Localize.GetWord("avatar_error_save");
				OpenErrorMessage(message);
			}
			else
			{
				// データをコミット
				AvatarEquipData.CommitAvatarInfo();

				// ストレージに保存が必ずしも必要でないセーブを通知
				StartCaptureIcon(captureSetGroup);
				state = State.WaitSaveIconCapture;
			}
		}
	}

	// リクエスト終了したSETグループを変更
	private void UpdateWaitChangeSetGroup()
	{
		if (api.IsDone())
		{
			if (api.IsError())
			{	// リクエストに失敗した場合	
				string message = Localize.GetWord("avatar_error_change_group");
				OpenErrorMessage(message);
			}
			else
			{
				// 本来のcommit状態はここでセットするのではなく
				// Loginした時のAvatarInfoに記録されてるデータがそれなのでここでは何もしなくていい。


				// アイコンをアップロードする
				// 倉庫ではなく、アバター生成画面に通知する内容なのでキャプチャに役割を使わせてもらう
				StartUploadIcon(captureSetGroup);
				state = State.WaitSaveIconUpload;
			}
		}
	}

	// アイコンキャプチャリクエスト終了まち
	private void UpdateWaitSaveIconCapture()
	{
		if(IsEndCaptureIcon())
		{
			if (isWithUploadIcon)
			{	// アップロードなので送信
				// Uploads the group recorded by the capture view, which is the group that was just
				// captured.
				StartUploadIcon(iconCaptureView.GetCaptureSetGroupID());
				state = State.WaitSaveIconUpload;
				isWithUploadIcon = false;
			}
			else
			{
				CloseLoadingEquip();
				state = State.Playing;
			}
		}
	}

	// アイコンアップロードリクエスト終了まち
	private void UpdateWaitSaveIconUpload()
	{
		if (IsEndUploadIcon())
		{
			if (IsErrorUploadIcon())
			{	// エラー発生
				string message = Localize.GetWord ("avatar_error_upload_icon");
				OpenErrorMessage (message);
			}
			else
			{
				// On success, a requested reload keeps the loading window open and goes through
				// StartAvatarModel. Otherwise the window closes and the state returns to Playing.
				if (isReloadAvatar)
				{	// リロードしてあげるか
					ReloadAvatar ();
					isReloadAvatar = false;
				}
				else
				{
					CloseLoadingEquip ();
					state = State.Playing;
				}
			}
		}
	}

	// OKを押してエラーウィンドウを閉じる
	private void UpdateWaitCloseErrorWindow()
	{
		if (!lm.IsAlertVisibility())
		{	// 閉じる

			// どんなエラーでも終了したらHomeへ戻る状態になる
			exit = Exit.Home;
			state = State.Error;
		}
	}

	//---------------------------
	// テスト用ログ
	//---------------------------
	// ログ設定
	public void SetLog(string log)
	{
		// SetLog replaces the debug label text and AddLogLine appends a line to it; both do
		// nothing without a label.
		if (logLabel != null)
		{
			logLabel.text = log;
		}
	}

	// ログ行追加
	public void AddLogLine(string log)
	{
		if (logLabel != null)
		{
			logLabel.text += "\n" + log;
		}
	}
}
