/*
 * Runs the boost screen in two view modes, build-up and evolution, over the shared
 * BoostPlayerItemData singleton. Awake resets that data and creates a hidden API loading window,
 * and StartUI parses the server JSON, applies the stored view mode and optionally preselects a
 * base item. Selection windows are instantiated from prefabs on first use, and their close
 * callbacks refresh the base and material panels. Execution goes from a confirm dialog to a
 * BoostApi request; Update then polls for completion, removes the used materials, plays the
 * production and, when it ends, stores the new gold and result item. The exit value set by
 * OnToGenieOrEgg is exposed through IsEndUI and GetExit, and DestroyUI tears the screen down.
 */
using UnityEngine;
using System;

/// <summary>
/// 強化画面のメイン UI
/// </summary>
public class BoostMainUI : MonoBehaviour
{
    //--- Const ---------------------------------------------------

    // ローカライズのキー
    private const string LOCALIZE_KEY_BUILDUP_EXE = "boost_buildup_execute";
    private const string LOCALIZE_KEY_BUILDUP_NAME = "boost_buildup_name";
    private const string LOCALIZE_KEY_EVOLUTION_EXE = "boost_evolution_execute";
    /// <summary>
    /// The evolution name key also serves as the switch button caption in build-up mode, and the
    /// build-up name key serves the same role in evolution mode.
    /// </summary>
    private const string LOCALIZE_KEY_EVOLUTION_NAME = "boost_evolution_name";

    //--- Enum ----------------------------------------------------

    // 閲覧モードの種類
    public enum ViewMode
    {
        /// <summary>
        /// For None, ChangeViewMode changes no labels but still stores the mode and clears
        /// selections, and OnConfirmExecute routes None to the evolution confirmation.
        /// </summary>
        None = 0,
        BuildUp,        // 強化
        Evolution,      // 進化
    }

    // イベント終了後の遷移先
    public enum Exit
    {
        None = 0,
        /// <summary>
        /// None means the screen is still running; any other value makes IsEndUI return true.
        /// </summary>
        Home,			// ホーム画面
        BuildupWeb,	    // 強化ページ(魔法生物)
        Error,          // エラー
    }

    // API 実行状態
    public enum ApiState
    {
        /// <summary>
        /// UpdateApiState acts only on ExecuteBuildUp and ExecuteEvolution; any other value goes to
        /// its default branch and does nothing.
        /// </summary>
        None = 0,
        ExecuteBuildUp,     // 強化を実行
        ExecuteEvolution,   // 進化を実行
        ExecuteSale,        // 売却を実行
        ExecuteSkill,       // スキル取得を実行
    }

    // 演出再生状態
    public enum ProductionState
    {
        /// <summary>
        /// Set when a production starts in UpdateApiState, and reset to None by the matching end
        /// callback.
        /// </summary>
        None = 0,
        BuildUp,            // 強化演出
        Evolution,          // 進化演出
    }

    //--- Fields --------------------------------------------------

    // ウインドウのルート
    public Transform windowRoot;

    // 所持アイテムUI
    public BoostBaseItemUI baseItemUI;

    // 選択アイテムUI
    public BoostSelectedMaterialItemUI selectedMaterialItemUI;

    // 強化画面の演出コントローラー
    public BoostProductionController productionCtrl;

    // 画面上部のラベル
    public UILabel titleLabel;

    // 実行ボタンのラベル
    public UILabel executeLabel;

    // 画面遷移ボタンのラベル
    public UILabel changeButtonLabel;

    // 背景
    public UISprite bgBuildup;
    public UISprite bgEvolution;

    /// <summary>
    /// These windows are created on first open, reused on later opens, and destroyed and nulled in
    /// DestroyUI.
    /// </summary>
    private BoostBaseItemWindow baseWindow;
    private BoostMaterialItemWindow materialWindow;
    private BoostSpecialItemWindow specialItemWindow;
    private BoostSaleItemWindow saleItemWindow;
    private BoostItemDetailWindow detailItemWindow;
    /// <summary>
    /// Created hidden in Awake and toggled by OpenApiLoadingWindow and CloseApiLoadingWindow.
    /// </summary>
    private GameObject apiWindowObj;

    // レベルアップ選択のセットアップ設定.
    private BoostPlayerItemData playerData;

    // イベント終了後の遷移先
    private BoostMainUI.Exit exit = BoostMainUI.Exit.None;
    private System.Object exitParams = null;

    // API
    private BoostApi api;
    /// <summary>
    /// Set by the confirm handlers after a request is sent, and polled every frame by
    /// UpdateApiState.
    /// </summary>
    private BoostMainUI.ApiState apiState = ApiState.None;

    // 演出再生状態
    private BoostMainUI.ProductionState prodState = ProductionState.None;

    // 外部から指定された初期状態
    private int initBaseItemType = 1;

    //-------------------------------------------------------------
    private static BoostMainUI instance = null;

    /// <summary>
    /// インスタンスを取得する.
    /// </summary>
    public static BoostMainUI GetInstance()
    {
        return instance;
    }

    //-------------------------------------------------------------
    private void Awake()
    {
        // The shared data is cleared on every Awake, so selections from an earlier screen are not
        // carried into this one.
        playerData = BoostPlayerItemData.GetInstance();
        playerData.Clear();

        // 通信中ウインドウ
        if( apiWindowObj == null )
        {
            // The loading window is created before any request can be made and stays hidden until
            // OpenApiLoadingWindow.
            apiWindowObj = PrefabTools.Instantiate( "boost/BoostApiLoading", windowRoot, true );
            apiWindowObj.SetActive(false);
        }

        instance = this;
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 初期化.
    /// </summary>
    private void Start()
    {
        // 一度アイテム情報の更新
        UpdateBaseItemInfo();
    }

    //-------------------------------------------------------------
    /// <summary>
    /// UIを開始する.
    /// </summary>
    public void StartUI( JSONObject jObj, int _initBaseItemType, string initBaseUniqueId )
    {
        // The API is fetched here rather than in Awake. The confirm handlers and UpdateApiState
        // call it, so StartUI has to run before anything is executed.
        api = BoostApi.GetInstance();

        // 詳細は2枚目のWindow_Cameraに作っておく
        if( detailItemWindow == null )
        {
            // Created only once; a second StartUI call reuses the existing window.
            GameObject obj = PrefabTools.Instantiate( "boost/BoostItemDetailWindow", windowRoot, true );
            detailItemWindow = obj.GetComponent<BoostItemDetailWindow>();
        }

        // 初期化済みか
        if( playerData != null )
        {
            // Kept so the base selection window can be filtered by this type when it is first
            // created.
            initBaseItemType = _initBaseItemType;

            // ここで初期化(jsonObjから取ってくる)
            playerData.Parse( jObj );

            // 初期タイプをセット
            playerData.SetHaveItemTypeFlag( initBaseItemType );

            // 現在の閲覧モードを反映
            ChangeViewMode( playerData.GetViewMode() );

            // 指定ベースアイテムが指定されているなら指定する
            if( !string.IsNullOrEmpty(initBaseUniqueId) )
            {
                // This lookup runs after ChangeViewMode, because that call clears the selected
                // base item. If no item matches the type and id, the result is null and nothing is
                // preselected.
                EaMaterialItemInfo info = playerData.GetHaveItemInfo( initBaseItemType, initBaseUniqueId );
                if( info != null )
                {
                    playerData.SetSelectedBaseItem( info );
                    UpdateBaseItemInfo();
                }
            }
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// UIを破棄する.
    /// </summary>
    public void DestroyUI()
    {
        // プレイヤーアイテム情報のクリア
        playerData = BoostPlayerItemData.GetInstance();
        // The singleton is fetched again and cleared, so the next screen starts from empty data.
        playerData.Clear();

        if( baseItemUI != null )
        {
            baseItemUI.Clear();
        }

        if( selectedMaterialItemUI != null )
        {
            selectedMaterialItemUI.Clear();
        }

        // Each window that exists is destroyed and its field is set to null, so a repeated
        // DestroyUI skips it.
        if( baseWindow != null )
        {
            baseWindow.Destroy();
            baseWindow = null;
        }

        if( materialWindow != null )
        {
            materialWindow.Destroy();
            materialWindow = null;
        }

        if( specialItemWindow != null )
        {
            specialItemWindow.Destroy();
            specialItemWindow = null;
        }

        if( saleItemWindow != null )
        {
            saleItemWindow.Destroy();
            saleItemWindow = null;
        }

        if( apiWindowObj != null )
        {
            GameObject.Destroy( apiWindowObj );
            apiWindowObj = null;
        }

        if( detailItemWindow != null )
        {
            detailItemWindow.Destroy();
            detailItemWindow = null;
        }

        // 開いていたら閉じておく
        EaSystemMessageWindow systemMassage = EaSystemMessageWindow.GetInstance();
        if( systemMassage != null )
        {
            // Any open system message window is destroyed along with the screen.
            systemMassage.Destroy();
        }

        // Unity defers Destroy to the end of the current frame, so the remaining lines of this
        // method still run.
        GameObject.Destroy( this.gameObject );

        systemMassage = null;
    }

    //------------------------------------------------------------------
    /// <summary>
    /// 終了したかどうか確認
    /// </summary>
    public bool IsEndUI()
    {
        // 終了状態になると実行されない
        return exit != Exit.None;
    }

    //------------------------------------------------------------------
    /// <summary>
    /// 終了状態を取得
    /// </summary>
    public Exit GetExit()
    {
        return exit;
    }

    /// <summary>
    /// 終了時に渡した情報を取得
    /// </summary>
    public System.Object GetExitParams()
    {
        return exitParams;
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 元アイテム情報を更新.
    /// </summary>
    private void UpdateBaseItemInfo()
    {
        if( playerData != null )
        {
            if( baseItemUI != null )
            {
                // Skipped when playerData is null or no base item panel is assigned.
                baseItemUI.UpdateInfo(true, false);
            }
        }
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 強化アイテム一覧の更新.
    /// </summary>
    private void UpdateMaterialItemInfo()
    {
        if( selectedMaterialItemUI != null )
        {
            // Refreshes the material panel from the current selection in the shared data.
            selectedMaterialItemUI.Refresh();
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// 通信中ウインドウを開く
    /// </summary>
    public void OpenApiLoadingWindow()
    {
        if( apiWindowObj != null )
        {
            apiWindowObj.SetActive(true);
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// 通信中ウインドウを閉じる
    /// </summary>
    public void CloseApiLoadingWindow()
    {
        if( apiWindowObj != null )
        {
            apiWindowObj.SetActive(false);
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// アイテム詳細ウインドウを開く
    /// </summary>
    public void OpenDetailItemWindow( EaMaterialItemInfo info, Action callbackClose = null )
    {
        if( detailItemWindow != null )
        {
            // Does nothing if StartUI has not yet created the detail window.
            detailItemWindow.Open( info, callbackClose );
        }
    }

    /// <summary>
    /// 閲覧モードの変更.
    /// </summary>
    public void ChangeViewMode(ViewMode _viewMode)
    {
        // アイテムタイプ
        switch(_viewMode)
        {
            case ViewMode.BuildUp: // 強化.
                // Sets the title and execute button to build-up, and the switch button to offer
                // evolution; only the build-up background is shown.
                titleLabel.text = Torteza.Localize.GetWord(LOCALIZE_KEY_BUILDUP_NAME);
                changeButtonLabel.text = Torteza.Localize.GetWord(LOCALIZE_KEY_EVOLUTION_NAME);
                executeLabel.text = Torteza.Localize.GetWord(LOCALIZE_KEY_BUILDUP_EXE);
                bgBuildup.gameObject.SetActive( true );
                bgEvolution.gameObject.SetActive( false );
                break;

            case ViewMode.Evolution: // 進化.
                // Mirror of the build-up case: the switch button now offers build-up, and only the
                // evolution background is shown.
                titleLabel.text = Torteza.Localize.GetWord(LOCALIZE_KEY_EVOLUTION_NAME);
                changeButtonLabel.text = Torteza.Localize.GetWord(LOCALIZE_KEY_BUILDUP_NAME);
                executeLabel.text = Torteza.Localize.GetWord(LOCALIZE_KEY_EVOLUTION_EXE);
                bgBuildup.gameObject.SetActive( false );
                bgEvolution.gameObject.SetActive( true );
                break;

                default:
                break;
        }
        
        // After the labels change, the mode is stored and all three selections are cleared, so
        // each mode switch starts with nothing selected. Both panels are then redrawn.
        playerData.SetViewMode( _viewMode );
        playerData.ClearSelectedBaseItem();
        playerData.ClearSelectedMaterialItems();
        playerData.ClearSelectedSaleItems();
        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 強化選択の実行を確認.
    /// </summary>
    public void ConfirmExecuteBuildup()
    {
        BoostPlayerItemData data = BoostPlayerItemData.GetInstance();
        if( data.CanExecuteBuildUp() )
        {
            // Confirmation uses an OK/Cancel dialog whose chosen index goes to
            // OnSelectedConfirmBuildup.
            EaSystemMessageWindow.Open( Torteza.Localize.GetWord("boost_confirm_buildup_execute"), EaSystemMessageWindow.WindowType.OkAndCancelRed, OnSelectedConfirmBuildup );
        }
        else
        {
            // When build-up is not allowed, an empty material selection shows the item error. Any
            // other refusal is reported as the gold error.
            if( !data.HasSelectedMaterialItems() )
            {
                EaSystemMessageWindow.Open( Torteza.Localize.GetWord("boost_error_item"), EaSystemMessageWindow.WindowType.OK );
            }
            else
            {
                EaSystemMessageWindow.Open( Torteza.Localize.GetWord("boost_error_gold"), EaSystemMessageWindow.WindowType.OK );
            }
        }
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 進化選択の実行を確認.
    /// </summary>
    public void ConfirmExecuteEvolution()
    {
        BoostPlayerItemData data = BoostPlayerItemData.GetInstance();
        if( data.CanExecuteEvolution() )
        {
            // The dialog result goes to OnSelectedConfirmEvolution.
            EaSystemMessageWindow.Open( Torteza.Localize.GetWord("boost_confirm_evolution_execute"), EaSystemMessageWindow.WindowType.OkAndCancelRed, OnSelectedConfirmEvolution );
        }
        else
        {
            // Same error choice as for build-up: no materials gives the item error, otherwise the
            // gold error is shown.
            if( !data.HasSelectedMaterialItems() )
            {
                EaSystemMessageWindow.Open( Torteza.Localize.GetWord("boost_error_item"), EaSystemMessageWindow.WindowType.OK );                
            }
            else
            {
                EaSystemMessageWindow.Open( Torteza.Localize.GetWord("boost_error_gold"), EaSystemMessageWindow.WindowType.OK );
            }
        }
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 更新処理.
    /// </summary>
    private void Update()
    {
        // API
        UpdateApiState();

        // 演出再生
        UpdateProduction();

    }

    //-------------------------------------------------------------
    /// <summary>
    /// API 処理
    /// </summary>
    private void UpdateApiState()
    {
        // Called every frame from Update, so it keeps checking until the request finishes.
        switch (apiState)
        {
            case ApiState.ExecuteBuildUp:
                // 通信完了
                if( api.IsDone() )
                {
                    // 選択したアイテムを所持アイテムから外す
                    playerData.RemoveHaveSelectedMaterialItems();

                    // メッセージウインドウを閉じる
                    EaSystemMessageWindow.Close();

                    CloseApiLoadingWindow();

                    // 通信完了したしシステムコール完了したら再生開始
                    if( productionCtrl != null )
                    {
                        // 演出を開始
                        productionCtrl.PlayBuildup( new System.Action( OnEndBuildupProduction ) );
                        prodState = ProductionState.BuildUp;
                    }

                    // Resetting the state makes this block run only once for each request.
                    apiState = ApiState.None;
                }
                break;

            case ApiState.ExecuteEvolution:
                // 通信完了
                if( api.IsDone() )
                {
                    // 選択したアイテムを所持アイテムから外す
                    playerData.RemoveHaveSelectedMaterialItems();

                    // メッセージウインドウを閉じる
                    EaSystemMessageWindow.Close();

                    CloseApiLoadingWindow();

                    // 通信完了したしシステムコール完了したら再生開始
                    if( productionCtrl != null )
                    {
                        // 演出を開始
                        productionCtrl.PlayEvolution( new System.Action( OnEndEvolutionProduction ) );
                        prodState = ProductionState.Evolution;
                    }

                    apiState = ApiState.None;
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// 演出アップデート
    /// </summary>
    void UpdateProduction()
    {
        // 演出再生中か
        switch( prodState )
        {
            // Neither production state has per-frame work here; completion arrives through the end
            // callbacks.
            case ProductionState.BuildUp:
            case ProductionState.Evolution:
                break;
        }

    }

    //-------------------------------------------------------------

    /// <summary>
    /// 元アイテムを選択するウインドウのオープン.
    /// </summary>
    public void OnOpenBaseSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        // The base item is backed up on every open, before the window can change the selection;
        // OnCloseBaseSelectWindow later checks IsChangedBaseItem.
        playerData.BackupBaseItem();
        
        if( baseWindow == null )
        {
            GameObject obj = PrefabTools.Instantiate("boost/BoostBaseItemWindow", windowRoot, true);
            baseWindow = obj.GetComponent<BoostBaseItemWindow>();

            // The type filter is applied only when the window is first created, so a later StartUI
            // with a different type does not change an existing window.
            baseWindow.SetFilterByItemType( initBaseItemType );
        }
        
        int sortIndex = 0;
        
        // Build-up uses its own saved sort order; any other mode, including None, uses the
        // evolution sort order.
        if( playerData.GetViewMode() == ViewMode.BuildUp)
        {
            sortIndex = Torteza.GameSetting.BuildupBaseSortIndex;
        }
        else
        {
            sortIndex = Torteza.GameSetting.EvolutionBaseSortIndex;
        }
        
        baseWindow.Open(OnCloseBaseSelectWindow, false, sortIndex);
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 元アイテム選択時の終了時.
    /// </summary>
    private void OnCloseBaseSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        
        // A new base item clears the chosen materials. The material window, if it exists, is then
        // reloaded so its list matches the new base.
        if (playerData.IsChangedBaseItem())
        {
            playerData.ClearSelectedMaterialItems();

            // 強化 / 進化対象のリスト更新
            if( materialWindow != null )
            {
                materialWindow.Reload();
            }
        }

        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 素材アイテムを選択するウインドウのオープン.
    /// </summary>
    public void OnOpenMaterialSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        // With no base item selected, the sound still plays but no window opens.
        if( playerData.baseItemInfo == null )
        {
            return;
        }

        if( materialWindow == null )
        {
            GameObject obj = PrefabTools.Instantiate("boost/BoostMaterialItemWindow", windowRoot, true);
            materialWindow = obj.GetComponent<BoostMaterialItemWindow>();
        }

        int sortIndex = 0;
        
        if( playerData.GetViewMode() == ViewMode.BuildUp )
        {
            sortIndex = Torteza.GameSetting.BuildupMaterialSortIndex;
        }
        else
        {
            sortIndex = Torteza.GameSetting.EvolutionMaterialSortIndex;
        }
        
        materialWindow.Open(OnCloseMaterialSelectWindow, false, sortIndex);
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 特殊アイテム(特殊効果付与アイテム)を選択するウインドウのオープン.
    /// </summary>
    public void OnOpenSpecialSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        // As for materials, special items can only be chosen once a base item is selected.
        if( playerData.baseItemInfo == null )
        {
            return;
        }
        
        if( specialItemWindow == null )
        {
            GameObject obj = PrefabTools.Instantiate("boost/BoostSpecialItemWindow", windowRoot, true);
            specialItemWindow = obj.GetComponent<BoostSpecialItemWindow>();
        }
        
        specialItemWindow.Open( OnCloseSpecialSelectWindow );
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 特殊アイテム選択時の終了時.
    /// </summary>
    private void OnCloseSpecialSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 選択したアイテム一覧をクリア.
    /// </summary>
    public void OnClickClearMaterialItems()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        
        playerData.ClearSelectedMaterialItems();

        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 素材アイテム選択時の終了時.
    /// </summary>
    private void OnCloseMaterialSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 売却アイテムを選択するウインドウのオープン.
    /// </summary>
    public void OnOpenSaleSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        
        if (saleItemWindow == null)
        {
            GameObject obj = PrefabTools.Instantiate( "boost/BoostSaleItemWindow", windowRoot, true);
            saleItemWindow = obj.GetComponent<BoostSaleItemWindow>();
        }

        // The sale selection is cleared each time the window opens, so every sale starts empty.
        playerData.ClearSelectedSaleItems();
        
        // Sale has one sort order shared by both view modes.
        int sortIndex = Torteza.GameSetting.SaleSortIndex;
        saleItemWindow.Open( OnCloseSaleSelectWindow, false, sortIndex );
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 売却アイテム選択時の終了時.
    /// </summary>
    public void OnCloseSaleSelectWindow()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 終了時に設定用のゲームシーンに移行.
    /// </summary>
    public void OnToGenieOrEgg()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        // From here on IsEndUI returns true and GetExit returns BuildupWeb.
        exit = BoostMainUI.Exit.BuildupWeb;
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 実行する.
    /// </summary>
    public void OnConfirmExecute()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        // Only BuildUp leads to the build-up confirmation; every other mode leads to the evolution
        // confirmation.
        switch(BoostPlayerItemData.GetInstance().GetViewMode())
        {
            case ViewMode.BuildUp:
            ConfirmExecuteBuildup();
            break;

            default:
            ConfirmExecuteEvolution();
            break;
        }
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 強化選択の実行を行うウインドウの選択結果.
    /// </summary>
    public void OnSelectedConfirmBuildup( int windowMenu )
    {
        // Index 0 is OK; any other index is treated as cancel.
        switch( windowMenu )
        {
            // OK
            case 0:
            // The loading window opens first and the request is sent. The state is set last, so
            // UpdateApiState starts polling on the following Update.
            OpenApiLoadingWindow();
            api.RequesExecuteBuildUp();
            
            apiState = ApiState.ExecuteBuildUp;
            break;

            // キャンセル
            default:
            EaSystemMessageWindow.Close();
            break;
        }
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 進化選択の実行を行うウインドウの選択結果.
    /// </summary>
    public void OnSelectedConfirmEvolution( int windowMenu )
    {
        switch( windowMenu )
        {
            // OK
            case 0:
                OpenApiLoadingWindow();
                // Same order as build-up: loading window, evolution request, then the polling
                // state.
                api.RequesExecuteEvolution();
                
                apiState = ApiState.ExecuteEvolution;
                break;

            // キャンセル
            default:
                EaSystemMessageWindow.Close();
                break;
        }
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 強化の動作が終了したときに呼ばれる.
    /// </summary>
    private void OnEndBuildupProduction()
    {
        // 更新されたGOLDの情報を受け取る
        playerData.gold = api.GetResultGold();

        // 作成した強化アイテムの情報をセットしてる
        JSONObject json = api.GetResultItemInfo();
        // A null result clears the base selection, so the panel shows no base item instead of the
        // item from before the request.
        if( json != null )
        {
            playerData.ReplaceSelectedBaseItem( json );
        }
        else
        {
            playerData.ClearSelectedBaseItem();
        }

        // 表示を更新
        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();
        
        // Returning to None marks the production as finished.
        prodState = ProductionState.None;
    }

    //-------------------------------------------------------------
    /// <summary>
    /// 進化の動作が終了したときに呼ばれる.
    /// </summary>
    private void OnEndEvolutionProduction()
    {
        // 更新されたGOLDの情報を受け取る
        playerData.gold = api.GetResultGold();

        // 作成した強化アイテムの情報をセットしてる
        JSONObject json = api.GetResultItemInfo();
        // Handled the same way as build-up: the result replaces the base item, or the base
        // selection is cleared when there is no result.
        if( json != null )
        {
            playerData.ReplaceSelectedBaseItem( json );
        }
        else
        {
            playerData.ClearSelectedBaseItem();
        }

        // 表示を更新
        UpdateBaseItemInfo();
        UpdateMaterialItemInfo();

        prodState = ProductionState.None;
    }

    //------------------------------------------------------------------
    /// <summary>
    /// 他方の閲覧モードに切り替える.
    /// </summary>
    public void OnChangeViewMode()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        ViewMode viewMode;

        // The mode toggles between the two modes: BuildUp becomes Evolution, and any other value,
        // None included, becomes BuildUp.
        switch(playerData.GetViewMode())
        {
        case ViewMode.BuildUp : viewMode = ViewMode.Evolution; break;
        default               : viewMode = ViewMode.BuildUp;   break;
        }

        // Switching through ChangeViewMode also clears every selection and redraws both panels.
        ChangeViewMode( viewMode );
    }
}
