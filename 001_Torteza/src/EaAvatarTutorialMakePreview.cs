/*
 * Runs the tutorial's avatar-making preview as a state machine that Update advances once per
 * frame. StartPreview builds the capture view, background, loading window and touch callbacks,
 * then sets Start; Update then requests tutorial parts info from AvatarApi, waits for it, waits
 * for the edit data's sex to differ from currentSex, builds and loads the AvatarObject, fades in
 * and reaches Playing. Public calls such as AddParts, UpdateParts, RemoveParts, SaveAvatarInfo and
 * ReloadAvatar move state into a loading or waiting state and open the loading window. The
 * matching Update handler returns to Playing once the avatar or API finishes, then runs the stored
 * one-shot callback. Callers poll IsEndView and GetExit, then call Destroy, which also clears the
 * static instance set in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

using Torteza;
using Torteza.ea;
using Gui;
using Web;

// アバター制作プレビュー
public class EaAvatarTutorialMakePreview : MonoBehaviour
{
    /// <summary>
    /// Destination read through GetExit once state is End. OnChangeHome sets Home,
    /// OnChangeWarehouse sets PartsBox and OnPreviewServer sets PreviewServer. When End is reached
    /// any other way, exit keeps its default value, the first member Title.
    /// </summary>
    public enum Exit
    {
        Title,
        PreviewServer,
        Home,
        PartsBox,
    }

    /// <summary>
    /// Steps run by Update. Start through LoadAvatarModel and WaitFadeIn make up the first-load
    /// path. The parts, capture and save states are entered from public calls and lead back to
    /// Playing. None has no case in Update, so nothing advances before StartPreview.
    /// </summary>
    private enum State
    {
        None, // 無

        Start, // 開始
        StartPartsInfoApi, // パーツ情報Api
        WaitPartsInfoApi, // Api待
        WaitFixSexInfo, // エディット性別変更待
        StartAvatarModel, // アバターモデル
        LoadAvatarModel, // アバターモデルロード

        WaitFadeIn, // フェードイン待

        Playing, // プレイ中

        LoadParts, // パーツ装着
        RemoveParts, // パーツ取り外し

        CaptureIcon, // アイコンキャプチャ

        WaitSaveAvatarInfo, // アバター保存待

        WaitSaveIconCapture, // アバター保存後のアイコンキャプチャ待

        WaitCloseErrorWindow, // エラー表示ダイアログ閉じ待

        End, // 終了
    }
    
    public EaAvatarPreviewCamera previewCamera; // プレビューカメラ

    public EaAvatarTouchView touchView; // タッチビュー
    
    public UILabel logLabel;    // ログのテキストフィールド
    
    public EaAvatarBaseEquipMenu equipMenu;     // メニュー

    private GameObject bgViewObj; // 背景のスフィア
    private EaAvatarIconCaptureView iconCaptureView; // アイコンキャプチャビュー
    private EaAvatarBaseEquipLoadingWindow loadingWindow; // ローディングウインドウ

    /// <summary>
    /// Set to the "View3D" child in StartPreview; CreateAvatar parents each new avatar here.
    /// </summary>
    private Transform root3dTransform; // アバター等のオブジェクトをアタッチするトランスフォーム

    private AvatarObject avatarObj; // アバターオブジェクト

    private AvatarInfo avatarInfo;  // アバター情報

    /// <summary>
    /// One-shot callback stored by AddParts. UpdateLoadParts calls it with the PartsInfo found for
    /// lastLoadPartsCategory and lastLoadPartsId, then clears it.
    /// </summary>
    private System.Action<AvatarInfo.PartsInfo> callbackLoadEnd; // ロードエンドのコールバック

    private System.Action callbackRemoveEnd; // 取り外しエンドのコールバック

    /// <summary>
    /// Run once by UpdatePlaying on the first Playing frame after it is set, then cleared.
    /// SaveAvatarInfo and BackToCommitGroup store it, so their caller hears back only after the
    /// save or reload has finished.
    /// </summary>
    private System.Action callbackPlaying; // プレイ中のコールバック

    /// <summary>
    /// OnRotateAvatarModel keeps this updated and CreateAvatar applies it, so a reloaded avatar
    /// faces the way the previous one did.
    /// </summary>
    private Quaternion beforeAvatarRotate = Quaternion.Euler(0, 0f, 0); // アバターの前方向

    /// <summary>
    /// Only the first completed avatar load starts the menu and the fade-in; later reloads go
    /// straight to Playing.
    /// </summary>
    private bool isFirstPlaying = true; // 初めてのプレイ状態

    private State state = State.None; // 状態

    private Exit exit; // 終了

    private bool isDebugView = false; // デバッグビュー表示用

    private bool isDebugApi = false; // デバッグAPI

    /// <summary>
    /// Number of frames Update skips entirely. It is set to 30 after the parts API finishes and to
    /// 5 by DestroyAvatar.
    /// </summary>
    private int waitFrame = 0; // ウエイトフレーム
    
    // API
    private Gui.LayoutManager lm;
    private EaNGUIFade fadeScript;
    private AvatarApi api;

    /// <summary>
    /// Recorded by AddParts and reset to None and -1 once UpdateLoadParts has handled the callback.
    /// </summary>
    private AvatarInfo.PartsCategory lastLoadPartsCategory = AvatarInfo.PartsCategory.None; // 最後にロードしたパーツのカテゴリ
    private int lastLoadPartsId = -1; // 最後にロードしたパーツのID

    /// <summary>
    /// Captured in CreateAvatar. Before any avatar exists it holds the enum's default value, which
    /// WaitFixSexInfo compares against.
    /// </summary>
    private CharInfo.Sexs currentSex; // 現在適用されている性別
    private CharInfo.Jobs currentJob; // 現在適用されている職業

    private static EaAvatarTutorialMakePreview instance = null;

    public static EaAvatarTutorialMakePreview GetInstance()
    {
        return instance;
    }


    // Use this for initialization
    void Start()
    {
        // GetInstance returns null until this runs and again after Destroy.
        instance = this;
    }

    // デバッグ表示設定
    public void SetDebugView( bool _isDeubg )
    {
        isDebugView = _isDeubg;
    }

    // デバッグApi設定
    public void SetDebugApi( bool _isDebug )
    {
        isDebugApi = _isDebug;
    }

    // プレビュー開始
    public void StartPreview()
    {
        // Every object later states depend on is assigned here before state becomes Start on the
        // last line, so Update stays idle until this method has run. The tables loaded here are
        // checked by IsEndLoadTable before the avatar can reach Playing.
        api = AvatarApi.GetInstance();
        api.SetDebugMode( isDebugApi );

        lm = Gui.LayoutManager.GetInstance();

        // 装備データ初期化
        AvatarEquipData.Initialize( true );
        // テーブルロード開始
        AvatarTableManager.Load();

        // ルートトランスフォーム設定
        root3dTransform = transform.FindChild("View3D");

        // タッチビュー設定
        if ( touchView != null )
        {
            // Touch gestures drive camera zoom, camera height and avatar rotation through the
            // handlers near the end of the class.
            touchView.OnZoom = OnZoomByTouch;
            touchView.OnMoveCameraY = OnMoveCameraY;
            touchView.OnRotateModel = OnRotateAvatarModel;
        }

        // アイコンキャプチャビュー
        {
            // The capture view is created unconditionally; StartCaptureIcon still checks it for
            // null.
            GameObject capturePrefab = PrefabTools.Instantiate( "avatar/AvatarIconCaptureView" );
            iconCaptureView = capturePrefab.GetComponent<EaAvatarIconCaptureView>();
        }

        // 背景
	    bgViewObj = PrefabTools.Instantiate( "avatar/tutorial/TutorialAvatarMakeBgModel" );

        // メニュー
        if (equipMenu != null)
        {
            equipMenu.SetCallbackChangedZoomValue(OnZoomByMenu);
        }

        // ローディングウインドウの生成
        if (isDebugView == true)
        {
            // The debug and tutorial windows are different components stored in the same field,
            // and both start closed.
            GameObject loadingWindowObj = PrefabTools.Instantiate("avatar/debug/AvatarDebugLoadingWindow", WLNGUITools.GetDefaultAttachTransform());
            loadingWindow = loadingWindowObj.GetComponent<EaAvatarDebugLoadingWindow>();
            loadingWindow.Close();
        }
        else
        {
            // 通常アバター制作用
            GameObject loadingWindowObj = PrefabTools.Instantiate("avatar/tutorial/TutorialAvatarLoadingWindow", WLNGUITools.GetDefaultAttachTransform());
            loadingWindow = loadingWindowObj.GetComponent<EaAvatarEquipLoadingWindow>();
            loadingWindow.Close();
        }

        state = State.Start;
    }

    // アバターの破棄
    public void Destroy()
    {
        // アバター破棄
        if (avatarObj != null)
        {
            // The loaded pieces are destroyed before this component's own GameObject.
            // GameObject.Destroy only takes effect at the end of the frame, so the release and
            // clear calls below still run.
            avatarObj.Destroy();
            avatarObj = null;
        }

        // キャプチャビュー破棄
        if (iconCaptureView != null)
        {
            iconCaptureView.Destroy();
            iconCaptureView = null;
        }

        // バックオブジェクト破棄
        if (bgViewObj != null)
        {
			GameObject.Destroy( bgViewObj );
			bgViewObj = null;
        }

        // ローディングウインドウ削除
        if (loadingWindow != null)
        {
            loadingWindow.Destroy();
            loadingWindow = null;
        }

        // アバターUI破棄
        GameObject.Destroy(gameObject);


        // パーツアイコンマネージャを初期化
        EaAvatarPartsIconManager.GetInstance().ReleaseAll();

        // 装備データクリア
        AvatarEquipData.Clear();

        instance = null;
    }

    public AvatarObject GetAvatarObject()
    {
        return avatarObj;
    }

    // 終了状態取得
    public Exit GetExit()
    {
        return exit;
    }

    // プレビュー再生状態かどうか
    public bool IsPlayingState()
    {
        // Only Playing counts; loading, capture, save and error states all return false.
        if ( state == State.Playing )
        {
            return true;
        }
        return false;
    }

    // カメラの位置をＺ０にする状態
    public void SetCameraPositionToDefault()
    {
        if ( previewCamera != null )
        {
            // The camera reports its new zoom through OnChangedZoomValue, which keeps the menu
            // slider in step.
            previewCamera.MoveToDefaultPosition( OnChangedZoomValue );
        }
    }

    // カメラの位置をフェイスの位置に移動する状態
    public void SetCameraPositionToFace()
    {
        if ( previewCamera != null )
        {
            previewCamera.MoveToFacePosition( OnChangedZoomValue );
        }
    }
    
    // アバターにパーツを装着する
    public void AddParts( AvatarInfo.PartsCategory category, int partsId, AvatarInfo.AttachPosition overridePosition = AvatarInfo.AttachPosition.None, System.Action<AvatarInfo.PartsInfo> callbackEnd = null )
    {
        // avatarObj is used without a null check, so this needs CreateAvatar to have run. A second
        // call before loading ends overwrites the recorded category, id and callback.
        SetLog( "AddParts" );

        lastLoadPartsCategory = category;
        lastLoadPartsId = partsId;
        callbackLoadEnd = callbackEnd;

        // 新たに追加
        avatarObj.AddPartsWithLoad(category, partsId, overridePosition);
        state = State.LoadParts;
        OpenLoadingEquip();
    }
    
    // アバター情報内に同じパーツ情報があるかどうか
    public bool HasSameParts( AvatarInfo.PartsInfo partsInfo )
    {
        return avatarObj.HasSameParts( partsInfo );
    }

    // アクセサリーの装着数限度数を超えている状態かどうか
    public bool IsOverEquipAccessories( AvatarInfo.PartsInfo partsInfo )
    {
        // Returns true only when the part is not already on the avatar, is an accessory,
        // GetPartsSameAttachInfo finds nothing for it, and the avatar's accessory count is at its
        // maximum. A non-accessory, or a part already equipped, always gives false.
        if ( avatarObj.HasSameParts( partsInfo ) == false )
        {
            if ( partsInfo.Category == AvatarInfo.PartsCategory.Accessories )
            {
                AvatarInfo info = avatarObj.GetInfo();
                var samePos = info.GetPartsSameAttachInfo( partsInfo );
                if ( samePos == null && info.IsAccessoriesMax() )
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    // アバターの状態をアップデートさせる
    public void UpdateParts( AvatarInfo.PartsInfo partsInfo, float delay = 0f )
    {
        // A positive delay reruns this method after that many seconds through a coroutine with
        // delay 0; a delay of zero or less applies at once.
        if (delay > 0f)
        {
            StartCoroutine(UpdatePartsDelay(partsInfo, delay));
        }
        else
        {
            SetLog("Start Update Parts");

            // IsNew is cleared on the caller's object, but avatarObj receives a newly constructed
            // PartsInfo built from it rather than the caller's instance.
            partsInfo.IsNew = false;

            // データコピー作成
            AvatarInfo.PartsInfo dummyParts = new AvatarInfo.PartsInfo(partsInfo);

            avatarObj.UpdateParts(dummyParts);

            state = State.LoadParts;
            OpenLoadingEquip();
        }
    }

    /// <summary>
    /// The coroutine belongs to this MonoBehaviour, so it stops if the GameObject is destroyed
    /// before the delay ends.
    /// </summary>
    private IEnumerator UpdatePartsDelay(AvatarInfo.PartsInfo partsInfo, float seconds) {
        yield return new WaitForSeconds(seconds);

        UpdateParts(partsInfo, 0f);
    }
    
    // アバターにパーツを取り外す
    public void RemoveParts( AvatarInfo.PartsInfo partsInfo, System.Action callbackEnd = null )
    {
        // Loading finishes in UpdateRemoveParts, which calls this callback once and clears it.
        callbackRemoveEnd = callbackEnd;

        // アバターからもパーツを取り外す
        avatarObj.RemovePartsByInfo(partsInfo);

        state = State.RemoveParts;
        OpenLoadingEquip();
    }

    // アバターを戻す
    public bool UndoAvatar()
    {
        if ( state != State.Playing )
        {
            return false;
        }
        return false;
    }

    // アバターを生成する
    private void CreateAvatar( int editGroup = -1 )
    {
        // アバター情報の取得
        if ( editGroup >= 1 )
        {
            // Values of 1 or more read that saved group's info. The only call in this class passes
            // nothing, so it uses the current edit info.
            avatarInfo = AvatarEquipData.GetAvatarInfoAt( editGroup );
        }
        else
        {
            avatarInfo = AvatarEquipData.GetEditAvatarInfo();
        }

        // アバターオブジェクトを作成
        avatarObj = new AvatarObject();
        avatarObj.LoadFromInfo(avatarInfo, false, false, true);

        // アバターオブジェクトの親指定
        avatarObj.gameObj.transform.parent = root3dTransform;
        // Resetting the local transform after parenting places the avatar at the View3D origin
        // with unit scale and the last rotation the user set.
        avatarObj.gameObj.transform.localPosition = Vector3.zero;
        avatarObj.gameObj.transform.localScale = Vector3.one;
        avatarObj.gameObj.transform.localRotation = beforeAvatarRotate;

        // アバター情報保持
        currentSex = avatarInfo.GetSex();
        currentJob = avatarInfo.GetJob();

		// プレイヤーのアバターとして登録
		GameVariables.SetPlayerAvatarObjectAt( 0, avatarObj );
    }

    // アバターを削除
    private void DestroyAvatar()
    {
        if ( avatarObj != null )
        {
            avatarObj.Destroy();
        }

        // The pause gives five frames before Update reaches StartAvatarModel and builds the
        // replacement.
        waitFrame = 5;
    }

    // アバターを再生成する
    public void ReloadAvatar( bool withHistoryClear = false )
    {
        // The new avatar is built later by Update's StartAvatarModel case. The loading window
        // stays open until UpdateLoadAvatarModel closes it.
        DestroyAvatar();

        OpenLoadingEquip();
        state = State.StartAvatarModel;
    }

    // 指定されたグループの保存済みアバター情報に戻す
    public void BackToCommitGroup( System.Action callbackEnd = null )
    {
        // Restores the saved info for the current EditGroup before rebuilding. The callback is
        // stored after the reload starts, so it fires once state is back in Playing.
        AvatarEquipData.BackToCommitAvatarInfo( AvatarEquipData.EditGroup );
        ReloadAvatar( false );
        callbackPlaying = callbackEnd;
    }

    // 終了した状態かどうか
    public bool IsEndView()
    {
        if ( state == State.End )
        {
            return true;
        }
        return false;
    }

    // プレビュー表示ON/OFF
    private void SetVisiblePreview( bool _visible )
    {
        // The background GUI texture is switched off in both cases. A culling mask of 0 makes the
        // default camera render no layers.
        lm.SetBgGUITextureActive( false );

        if ( _visible )
        {
            previewCamera.SetVisible( true );
            // デフォルトカメラのレンダリングスイッチON
            Camera cam = WLNGUITools.GetDefaultCamera();
            cam.cullingMask = WLNGUITools.GetDefaultCameraMask();
        }
        else
        {
            previewCamera.SetVisible( false );
            // デフォルトカメラのレンダリングスイッチOFF
            Camera cam = WLNGUITools.GetDefaultCamera();
            cam.cullingMask = 0;
        }
    }

    // フェードスクリプト設定
    public void SetFadeScript( EaNGUIFade _fadeScript )
    {
        fadeScript = _fadeScript;
    }

    // フェードイン
    private void PlayFadeIn()
    {
        if ( fadeScript != null )
        {
            fadeScript.PlayFadeIn( false, 1f );
        }
    }

    // フェード中
    private bool IsPlayingFade()
    {
        // Without a fade script this reports false, so WaitFadeIn passes on its first frame.
        if ( fadeScript != null )
        {
            return fadeScript.IsPlaying();
        }
        return false;
    }

    // フェードスクリプトの表示切替
    private void SetVisibleFade( bool _visible )
    {
        if ( fadeScript != null )
        {
            fadeScript.gameObject.SetActive( _visible );
        }
    }
    
    // ローディングウインドウを開く
    private void OpenLoadingEquip( string message = null )
    {
        if ( loadingWindow != null )
        {
            // A null or empty message falls back to the localized "message_loading" word.
            if ( string.IsNullOrEmpty( message ) )
            {
                message = Localize.GetWord( "message_loading" );
            }
            loadingWindow.Open( message );
        }
    }
    
    // ローディングウインドウを閉じる
    private void CloseLoadingEquip()
    {
        if ( loadingWindow != null )
        {
            loadingWindow.Close();
        }
    }

    // アイコンキャプチャ開始
    public void PlayCaptureIcon()
    {
        // If StartCaptureIcon fails because there is no capture view, state is left unchanged.
        if ( StartCaptureIcon() )
        {
            state = State.CaptureIcon;
        }
    }

    // アイコンキャプチャ開始
    private bool StartCaptureIcon()
    {
        if ( iconCaptureView != null )
        {
            int editGroup = AvatarEquipData.EditGroup;
            SetLog( "Start Capture Icon - " + editGroup );
            iconCaptureView.Capture( avatarObj, editGroup );
            return true;
        }
        return false;
    }
    
    // アイコンキャプチャ終了待ち
    private bool IsEndCaptureIcon()
    {
        if ( iconCaptureView.IsEndCapture() )
        {
            return true;
        }
        return false;
    }

    // アバターアイコンがあるかどうか
    private bool ExistsAvatarIconFile( int group )
    {
       // Looks for the file at the capture path that EaAvatarIconCaptureView gives for the group.
       string path = EaAvatarIconCaptureView.GetCaptureIconFullPath( group );
       return File.Exists( path );
    }

    // アバター制作用テーブルロード
    private void LoadTable()
    {
        AvatarTableManager.Load();
    }

    // アバター制作用テーブルロード終了待ち
    private bool IsEndLoadTable()
    {
        return AvatarTableManager.IsDone();
    }

    // アバター情報の保存
    public void SaveAvatarInfo(System.Action callbackEnd)
    {
        // Calls made outside Playing are ignored, and their callbackEnd is neither stored nor run.
        // On success UpdateWaitSaveAvatarInfo commits the info and captures an icon before
        // returning to Playing. The callback then fires from UpdatePlaying.
        if ( state == State.Playing )
        {
            OpenLoadingEquip( "保存中" );
            api.RequestEquipmentSubmitAvatarInfo( AvatarEquipData.GetEditAvatarInfo() );

            state = State.WaitSaveAvatarInfo;
            callbackPlaying = callbackEnd;
        }
    }

    // アバターのロードが完了したかどうか
    public bool IsEndLoadAvatar()
    {
        if ( avatarObj != null && avatarObj.IsLoadDone() )
        {
            return true;
        }
        return false;
    }

    // エラーメッセージ
    private void OpenErrorMessage( string message )
    {
        string url = LocalUrl.GetLocalUrl( LayoutUrl.PARTS_URL.COMMON_MESSAGE );
        // Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        // are not doubled again. For example, a"b becomes setValues("a\"b") and a\b becomes
        // setValues("a\\b"); null is treated as empty.
        string escaped = ( message ?? "" ).Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" );
        string apiCommand = "setValues(\"" + escaped + "\")";
        lm.OpenAlert( url, null, apiCommand );
        // UpdateWaitCloseErrorWindow moves to End once the alert is no longer visible.
        state = State.WaitCloseErrorWindow;
    }

    // 性別から再ロードの必要がある状態かどうか
    private bool IsChangedSex()
    {
        AvatarInfo info = AvatarEquipData.GetEditAvatarInfo();
        // Compares the edit data against the sex captured at the last CreateAvatar.
        if ( info.GetSex() != currentSex )
        {
            return true;
        }
        return false;
    }

    // 職業から再ロードの必要がある状態かどうか
    private bool IsChangedJob()
    {
        AvatarInfo info = AvatarEquipData.GetEditAvatarInfo();
        if (info.GetJob() != currentJob)
        {
            return true;
        }
        return false;
    }

    // 終了準備が出来たかどうか
    private void OnEndView()
    {
        // アバターのロードが終わったら終了状態へ
        if ( avatarObj.IsLoadDone() )
        {
            state = State.End;
        }
    }

	private void OnChangedZoomValue( float value )
	{
        if ( equipMenu != null )
        {
		    equipMenu.ChangeZoomValue( value );
        }
	}

    // ズーム倍率を変化
    private void OnZoomByTouch( float z )
    {
        if ( previewCamera != null )
        {
            // The touch value is scaled and inverted. For example, z = 20 gives AddZoom(-0.5) and
            // z = -40 gives AddZoom(1).
            float add = z / 40f;
            add *= -1f;
            previewCamera.AddZoom(add);

            if ( equipMenu != null )
            {
                // The menu is given the camera's resulting percent, so it stays in step after
                // clamping or other adjustment inside the camera.
                equipMenu.ChangeZoomValue( previewCamera.GetZoomPercent() );
            }
        }
    }

    // メニューからのズーム変更
    private void OnZoomByMenu( float zoomPercent )
    {
        if ( previewCamera != null )
        {
            // Only the camera is updated here, because the value already comes from the menu.
            previewCamera.SetZoom( zoomPercent );
        }
    }

    // カメラの位置を動かす
    private void OnMoveCameraY( float y )
    {
        if ( previewCamera != null )
        {
            // The touch delta is inverted before moving the camera.
            previewCamera.MoveY( -y );
        }
    }

    // アバターを回転する
    private void OnRotateAvatarModel( float rotateY )
    {
        if ( avatarObj != null )
        {
            rotateY *= -1;
            Transform objTransform = avatarObj.gameObj.transform;
            Vector3 euler = objTransform.localRotation.eulerAngles;
            euler.y += rotateY;
            // eulerAngles gives y in [0, 360), and this folds one step back into (-180, 180). For
            // example, y = 170 with rotateY = -20 becomes 190 and then -170. With y = 0 and
            // rotateY = 200, it becomes -200 and then 160.
            if ( euler.y >= 180 )
            {
                euler.y -= 360;
            }
            else if ( euler.y <= -180 )
            {
                euler.y += 360;
            }
            objTransform.localRotation = Quaternion.Euler( euler );

            // Saved so that CreateAvatar restores this facing after a reload.
            beforeAvatarRotate = objTransform.localRotation;
        }
    }

    // キャプチャ
    private void OnCaptureIcon()
    {
        if ( state != State.Playing )
        {
            return;
        }

        PlayCaptureIcon();
    }

    // アイコンを送信
    private void OnUploadIcon()
    {

    }

    // アバターに対してタッチが行なわれた
    private void OnClickTouchView( GameObject obj )
    {
        // Casts from the preview camera through the mouse position and plays a random motion for
        // each hit whose collider is the avatar's own.
        if ( avatarObj != null && avatarObj.collider != null )
        {
            Camera cam = previewCamera.GetComponent<Camera>();
            Ray ray = cam.ScreenPointToRay( Input.mousePosition );
            RaycastHit[] hits = Physics.RaycastAll( ray, Mathf.Infinity );

            foreach ( RaycastHit hit in hits )
            {
                if ( hit.collider == avatarObj.collider )
                {
                    // 当たり判定に当たってる
                    avatarObj.PlayMotionRandom();
                }
            }
        }
    }

    // ホーム行きのアクション
    public void OnChangeHome()
    {
        // Outside Playing this does nothing. When a save is needed and a message window exists,
        // exit is set to Home but state stays Playing until OnExitConfirmSave answers. Otherwise
        // it ends immediately.
        if ( state == State.Playing )
        {
            // 保存するかどうか確認してから
            EaAvatarMessageWindow messageWnd = EaAvatarMessageWindow.GetInstance();
            if ( messageWnd != null && AvatarEquipData.IsNeedSaveAvatar() == true )
            {
                string word = Localize.GetWord( EaAvatarEquipUtility.WORD_KEY_CONFIRM_SAVE );
                messageWnd.Open( word, EaAvatarMessageWindow.WindowType.SaveConfirm, OnExitConfirmSave );
                exit = Exit.Home;
            }
            else
            {
                exit = Exit.Home;
                state = State.End;
            }
        }
    }

    // アバターを保存
    public void OnSaveAvatar()
    {
        SaveAvatarInfo( null );
    }

    // 倉庫行きのアクション
    public void OnChangeWarehouse()
    {
        if ( state == State.Playing )
        {
            exit = Exit.PartsBox;
            state = State.End;
        }
    }

    // プレビューサーバ
    private void OnPreviewServer()
    {
        // Leaving for the preview server also requires the avatar to have finished loading.
        if ( state == State.Playing && avatarObj.IsLoadDone() == true )
        {
            exit = Exit.PreviewServer;
            state = State.End;
        }
    }

    // ランダムモーション
    private void OnActionRandom()
    {
        if ( state == State.Playing && avatarObj.IsLoadDone() == true )
        {
            avatarObj.PlayMotionRandom();
        }
    }

    // 終了時の保存
    private void OnExitConfirmSave( int index )
    {
        EaAvatarMessageWindow messageWnd = EaAvatarMessageWindow.GetInstance();
        // Choice 0 saves and passes OnExit as callbackPlaying. UpdateWaitSaveAvatarInfo returns to
        // Playing whether or not the API reports an error, so OnExit then runs and sets End. Any
        // other index ends without saving. The window is closed in both cases.
        switch( index)
        {
        case 0:
            SaveAvatarInfo( OnExit );
            break;

        default:
            state = State.End;
            break;
        }
        messageWnd.Close();
    }

    // 終了
    private void OnExit()
    {
        state = State.End;
    }

    // Update is called once per frame
    void Update()
    {
        // ウエイト中なら何もしない
        if ( UpdateWait() )
        {
            return;
        }
        
        switch( state )
        {
        case State.Start: // 開始
            state = State.StartPartsInfoApi;
            break;

        case State.StartPartsInfoApi: // パーツ情報Api
            api.RequestTutorialEquipmentPartsInfoAll();
            state = State.WaitPartsInfoApi;
            break;

        case State.WaitPartsInfoApi: // Api待
	        {
                if ( api.IsDone() )
                {
                    // The same JSON feeds both the tutorial data and the equipment parts data.
                    GameVariables.tutorialData.ParseApiJson( api.GetJsonObject() );
                    // パーツ情報ロード完了
                    AvatarEquipData.ParsePartsInfos( api.GetJsonObject() );

                    // Apiが裏で走り続けているゲームオブジェクトが削除したときに動いたのでちょっとだけ待つ
                    waitFrame = 30;

                    state = State.WaitFixSexInfo;
	            }
            }
            break;

        case State.WaitFixSexInfo: // エディット性別変更待
            // Waits here until the edit data's sex differs from currentSex, which before
            // CreateAvatar is the enum's default.
            if ( IsChangedSex() == true )
            {
                OpenLoadingEquip();
                state = State.StartAvatarModel;
            }
            break;

        case State.StartAvatarModel: // アバターモデル
            CreateAvatar();
            state = State.LoadAvatarModel;
            break;

        case State.LoadAvatarModel: // アバターモデルロード
            UpdateLoadAvatarModel();
            break;

        case State.WaitFadeIn: // フェードイン待
            // If there is no fade script, this passes at once. The fade object is hidden once the
            // fade ends.
            if ( IsPlayingFade() == false )
            {
                CloseLoadingEquip();
                SetVisibleFade( false );
                state = State.Playing;
            }
            break;

        case State.Playing: // プレイ中
            UpdatePlaying();
            break;

        case State.LoadParts: // パーツ装着
            UpdateLoadParts();
            break;

        case State.RemoveParts: // パーツ取り外し
            UpdateRemoveParts();
            break;

        case State.CaptureIcon: // アイコンキャプチャ
            // Capture started from Playing returns to Playing once the view reports it has ended.
            if ( UpdateCaptureIcon() )
            {
                state = State.Playing;
            }
            break;

        case State.WaitSaveAvatarInfo: // アバター保存待
            UpdateWaitSaveAvatarInfo();
            break;

        case State.WaitSaveIconCapture: // アバター保存後のアイコンキャプチャ待
            UpdateWaitSaveIconCapture();
            break;

        case State.WaitCloseErrorWindow: // エラー表示ダイアログ閉じ待
            UpdateWaitCloseErrorWindow();
            break;
        }
    }

    // ウエイト
    private bool UpdateWait()
    {
        // For example, with waitFrame = 5 the next five frames return true (5→4→3→2→1→0), and the
        // sixth frame runs the state switch.
        if ( waitFrame > 0 )
        {
            waitFrame--;
            return true;
        }

        return false;
    }

    // アバターモデルロード
    private void UpdateLoadAvatarModel()
    {
        // Waits for both the avatar's parts and the tables loaded in StartPreview. On the first
        // pass, Playing is immediately replaced by WaitFadeIn so the menu starts and the fade runs
        // first.
        if ( avatarObj.IsLoadDone() && IsEndLoadTable() )
        {
            state = State.Playing;

            // 初回にメニューのスタートを行なう
            if ( isFirstPlaying == true )
            {
                if ( equipMenu != null )
                {
                    equipMenu.StartMenu();
                }
                isFirstPlaying = false;

                // フェードイン
                PlayFadeIn();
                state = State.WaitFadeIn;
            }

            avatarObj.SetVisible( true ); // 表示
            avatarObj.PlayIdling( 0f, false, 1f, false );   // 通常アイドル

            if ( equipMenu != null )
            {
                // The menu receives the same avatarInfo object that UpdateLoadParts later
                // searches.
                equipMenu.SetAvatarInfo( avatarInfo );
                equipMenu.UpdateAvatarStatus();
            }
            
            if ( equipMenu != null )
            {
                equipMenu.UpdatePartsInfoUI();
            }
            CloseLoadingEquip();
        }
    }

    // プレイ中更新
    private void UpdatePlaying()
    {
        // 性別・職業切り替えがあるかどうか
        if ( IsChangedSex() || IsChangedJob() )
        {
            // A sex or job change in the edit data rebuilds the avatar, and currentSex and
            // currentJob are captured again in CreateAvatar.
            ReloadAvatar( false );  // 再リロード
        }

        if (callbackPlaying != null)
        {
            // Cleared after the call, so each stored callback runs once.
            callbackPlaying();
            callbackPlaying = null;
        }
    }

    // パーツ装着更新
    private void UpdateLoadParts()
    {
        // Returns to Playing and closes the loading window before the callback runs, so the
        // callback may start another load.
        if ( avatarObj.IsLoadDone() )
        {
            AddLogLine( "Finish Update Parts" );

            state = State.Playing;
            CloseLoadingEquip();
            if ( equipMenu != null )
            {
                equipMenu.UpdatePartsInfoUI();
            }

            if ( callbackLoadEnd != null )
            {
                // Only the first match is passed. When nothing is found, the callback is not
                // called and stays stored, while the recorded category and id are still reset.
                AvatarInfo.PartsInfo[] partsInfo = avatarInfo.FindPartsInfo(lastLoadPartsCategory, lastLoadPartsId );
                if ( partsInfo != null )
                {
                    callbackLoadEnd( partsInfo[0] );
                    callbackLoadEnd = null;
                }

                lastLoadPartsCategory = AvatarInfo.PartsCategory.None;
                lastLoadPartsId = -1;
            }
        }
    }

    // パーツ取り外し更新
    private void UpdateRemoveParts()
    {
        // Finishes like UpdateLoadParts, but the callback takes no arguments.
        if ( avatarObj.IsLoadDone() )
        {
            SetLog( "Finish Remove Parts" );

            state = State.Playing;
            CloseLoadingEquip();
            if ( equipMenu != null )
            {
                equipMenu.UpdatePartsInfoUI();
            }

            if ( callbackRemoveEnd != null )
            {
                callbackRemoveEnd();
                callbackRemoveEnd = null;
            }
        }
    }

    // アイコンキャプチャ更新
    private bool UpdateCaptureIcon()
    {
        if ( iconCaptureView.IsEndCapture() )
        {
            AddLogLine( "Finish Capture Icon" );
            return true;
        }
        return false;
    }

    // アイコンを送信
    private bool UpdateUploadIcon()
    {
        if ( api.IsDone() )
        {
            AddLogLine( "Upload Icon Succes" );
            return true;
        }
        return false;
    }

    // アバター保存待
    private void UpdateWaitSaveAvatarInfo()
    {
        // On an API error, the loading window closes and state returns to Playing without
        // committing. On success, the info is committed and the icon is captured while the loading
        // window stays open.
        if ( api.IsDone() )
        {
            if ( api.IsError() )
            {
                CloseLoadingEquip();
                state = State.Playing;
            }
            else
            {
                AvatarEquipData.CommitAvatarInfo();

                StartCaptureIcon();
                state = State.WaitSaveIconCapture;
            }
        }
    }

    // アバター保存後のアイコンキャプチャ待
    private void UpdateWaitSaveIconCapture()
    {
        // The loading window opened by SaveAvatarInfo closes only here, after the icon capture has
        // ended.
        if ( IsEndCaptureIcon() )
        {
            CloseLoadingEquip();
            state = State.Playing;
        }
    }

    // エラー表示ダイアログ閉じ待
    private void UpdateWaitCloseErrorWindow()
    {
        // An error always leads to End once the dialog is dismissed.
        if ( lm.IsAlertVisibility() == false )
        {
            state = State.End;
        }
    }

    // ログ設定
    public void SetLog( string log )
    {
        if ( logLabel != null )
        {
            // Replaces the whole label text; AddLogLine appends a new line instead.
            logLabel.text = log;
        }
    }

    // ログ追加
    public void AddLogLine( string log )
    {
        if ( logLabel != null )
        {
            logLabel.text += "\n" + log;
        }
    }
}
