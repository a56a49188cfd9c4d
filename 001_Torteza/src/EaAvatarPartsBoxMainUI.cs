/*
 * Runs the avatar parts box screen as a state machine that Update advances one step per frame.
 * Start builds the loading and message windows and then idles until StartUI begins a chain of
 * three loads: player avatar info, then closet, then repository. Each load is a request followed
 * by polling, and its result is parsed into AvatarPartsBoxData. After the last load, the menu
 * callbacks are wired and the state becomes Playing. Menu callbacks switch to sale or move states,
 * and success refreshes the menu. Any API error shows an alert and ends in Error; the shop and
 * equipment callbacks end in End. The owner polls IsEndView, IsErrorView and GetExit.
 */
using UnityEngine;
using Gui;

public class EaAvatarPartsBoxMainUI : MonoBehaviour
{
    #region property
    
    public EaAvatarPartsBoxMenu menu;
    public EaAvatarPartsBoxBgController bgCtrl;

    private AvatarApi api;
    private LayoutManager lm;
    #endregion
    
    /// <summary>
    /// States come in Start/Wait pairs. A Start state issues a single request and moves straight to
    /// its Wait state, and the Wait state then polls the API each frame.
    /// </summary>
    enum State
    {
        Start = 0,
        StartPlayerAvatarInfoApi,
        WaitPlayerAvatarInfoApi,

        StartClosetApi,
        WaitClosetApi,

        StartRepositoryApi,
        WaitRepositoryApi,

        UpdateUI,
        Playing,

        StartSaleApi,
        WaitSaleApi,
        StartMoveToRepositoryApi,
        WaitMoveToRepositoryApi,
        StartMoveToClosetApi,
        WaitMoveToClosetApi,

        WaitCloseErrorWindow,
        Error,
        End
    }
    
    /// <summary>
    /// Read by the owner through GetExit once the screen reaches End or Error. Error always sets
    /// Home.
    /// </summary>
    public enum Exit
    {
        Home = 0,
        Shop,
        Equipment,
    }
    
    /// <summary>
    /// Playing keeps Update idle until Start runs, and Start then sets Start, which also idles
    /// until StartUI is called.
    /// </summary>
    private State state = State.Playing;
    private Exit exit = Exit.Home;
    /// <summary>
    /// Number of whole frames Update skips before handling the state. For example, 2 skips two
    /// frames, and the state runs on the third.
    /// </summary>
    private int waitFrame = 0;
    private EaAvatarPartsBoxLoadingWindow loadingWindow;
    private EaAvatarMessageWindow messageWindow;
    
    void Start()
    {
        GameObject obj = null;
        // Loading
        obj = PrefabTools.Instantiate("avatar/box/AvatarPartsBoxLoadingWindow", transform);
        loadingWindow = obj.GetComponent<EaAvatarPartsBoxLoadingWindow>();
        // The loading window is closed in this class only after the repository data has loaded, or
        // when Destroy removes it.
        loadingWindow.Open(Torteza.Localize.GetWord("message_loading"));
        // Message
        obj = PrefabTools.Instantiate("avatar/box/AvatarPartsBoxMessageWindow", transform);
        messageWindow = obj.GetComponent<EaAvatarMessageWindow>();

        api = AvatarApi.GetInstance();
        lm = LayoutManager.GetInstance();

        // The parts data is initialized before any API response is parsed into it.
        AvatarPartsBoxData.Initialize();
        AvatarTableManager.Load();
        
        if (menu != null)
        {
            // The menu receives both windows and the background controller here, before StartMenu
            // is called once loading finishes.
            menu.SetMessageWindow(messageWindow);
            menu.SetLoadingWidnow(loadingWindow);
            if (bgCtrl != null) {
                menu.SetBgController(bgCtrl);            
            }
        }
        
        state = State.Start;
    }

    /// <summary>
    /// Removes the windows, the menu and the background, releases all icons, and finally destroys
    /// this GameObject. Destroy(gameObject) resolves to the inherited Object.Destroy overload, not
    /// to this parameterless method.
    /// </summary>
    public void Destroy()
    {
        if (loadingWindow != null)
        {
            Object.Destroy(loadingWindow.gameObject);
            loadingWindow = null;
        }
        if (messageWindow != null)
        {
            Object.Destroy(messageWindow.gameObject);
            messageWindow = null;
        }
        if (menu != null)
        {
            menu.Destroy();
            menu = null;
        }
        
        if (bgCtrl != null) {
            bgCtrl.Destroy();            
            bgCtrl = null;
        }
        
        EaAvatarPartsIconManager.GetInstance().ReleaseAll();

        Destroy(gameObject);
	}

    // Lifetime
    // 初期化〜更新〜終了まで、ループで回ってきます。
    void Update()
    {
        if (waitFrame > 0)
        {
            waitFrame--;
            return;
        }
        
        // Only the current state's handler runs. A new state set by a handler takes effect on the
        // next frame, so StartX and WaitX never run in the same frame.
        switch (state)
        {
            case State.Start:
                break;
                
            /**
             *  プレイヤーの現在のアイテム一覧を取得
             */
            case State.StartPlayerAvatarInfoApi:
                UpdateStartPlayerAvatarInfoApi();
                break;
                
            case State.WaitPlayerAvatarInfoApi:
                UpdateWaitPlayerAvatarInfoApi();
                break;
                
            /**
             *  魔法のロッカー初期化（クローゼット情報の取得）
             */
            case State.StartClosetApi:
                UpdateStartClosetApi();
                break;
                
            case State.WaitClosetApi:
                UpdateWaitClosetApi();
                break;
                
            /**
             *  魔法のロッカー初期化（全てのリポジトリ情報を取得）
             */
            case State.StartRepositoryApi:
                UpdateStartRepositoryApi();
                break;
                
            case State.WaitRepositoryApi:
                UpdateWaitRepositoryApi();
                break;
        
            case State.UpdateUI:
                UpdateUI();
                break;
                
            case State.Playing:
                break;
                
            /**
            * 売却
            */
            case State.StartSaleApi:
                UpdateStartSaleApi();
                break;
                
            case State.WaitSaleApi:
                UpdateWaitSaleApi();
                break;
                
            /**
            * リポジトリへ移動
            */
            case State.StartMoveToRepositoryApi:
                UpdateStartMoveToRepositoryApi();
                break;
                
            case State.WaitMoveToRepositoryApi:
                UpdateWaitMoveToRepositoryApi();
                break;
            
            /**
            * クローゼットへ移動
            */
            case State.StartMoveToClosetApi:
                UpdateStartMoveToClosetApi();
                break;
                
            case State.WaitMoveToClosetApi:
                UpdateWaitMoveToClosetApi();
                break;
            
                
            /**
            * エラー通知ウインドウが閉じるのを待つ
            */    
            case State.WaitCloseErrorWindow:
                UpdateWaitCloseErrorWindow();
                break;
                
            case State.Error:
                break;
                
            case State.End:
                break;
        }
    }
    
    #region public
    /// <summary>
    /// Optionally opens an info page first, then starts the load chain. Calling it again restarts
    /// the chain from player avatar info.
    /// </summary>
    public void StartUI(string infoUrl = null)
    {
        if (!string.IsNullOrEmpty(infoUrl))
        {
            lm.OpenInfo(infoUrl);
        }
        state = State.StartPlayerAvatarInfoApi;
    }
    
    public Exit GetExit()
    {
        return exit;
    }
    #endregion

    #region is
    // 終了したかどうかのフラグ。
    public bool IsEndView()
    {
        if (state == State.End)
        {
            return true;
        }
        return false;
    }

    // エラー画面。
    public bool IsErrorView()
    {
        if (state == State.Error)
        {
            return true;
        }
        return false;
    }
    #endregion

    #region private
    private void SetWaitFrame(int frame)
    {
        waitFrame = frame;
    }
    
    private void OpenErrorMessage(string message)
    {
        string newMessage = message;
        // Backslashes are escaped before quotes, so that message text can sit inside a
        // double-quoted script string without breaking it. For example, say "hi" becomes say
        // \"hi\". If quotes were escaped first, the added backslashes would be doubled as well.
        // Newlines then become <br>.
        newMessage = newMessage.Replace("\\", "\\\\").Replace("\"", "\\\"");
        newMessage = newMessage.Replace("\n","<br>");
        
        string url    = Web.LocalUrl.GetLocalUrl(Web.LayoutUrl.PARTS_URL.COMMON_MESSAGE);
        string script = "setValues(\""+newMessage+"\")";
        lm.OpenAlert(url, null, script);
        
        // The state machine stays here until the alert is dismissed, and then moves to Error.
        state = State.WaitCloseErrorWindow;
    }
    #endregion

    #region Start/WaitAPI
    /**
     *  次にやるべきAPIを実行したり
     */
    private void UpdateStartPlayerAvatarInfoApi()
    {
        api.RequestBoxAvatarInfo();
        state = State.WaitPlayerAvatarInfoApi;
    }
    
    // 次のAPIを待つだけ
    private void UpdateWaitPlayerAvatarInfoApi()
    {
        // Polls every frame until the request is done, with no timeout in this class. On success,
        // the response is parsed and the closet load follows.
        if (api.IsDone())
        {
            bool isError = api.IsError();
            if (isError)
            {
                string message = Torteza.Localize.GetWord("avatar_error_equip_info");
                OpenErrorMessage(message);
            }
            else
            {
                AvatarPartsBoxData.ParseAvatarInfos(api.GetJsonObject());
                state = State.StartClosetApi;
            }
        }
    }
    
    
    /**
     *  次にやるべきAPIを実行したり
     */
    private void UpdateStartClosetApi()
    {
        api.RequestBoxClosetInfo();
        state = State.WaitClosetApi;
    }
    
    // 次のAPIを待つだけ
    private void UpdateWaitClosetApi()
    {
        if (api.IsDone())
        {
            bool isError = api.IsError();
            if (isError)
            {
                string message = Torteza.Localize.GetWord("avatar_error_closet_info");
                OpenErrorMessage(message);
                return;
            }
            else
            {
                AvatarPartsBoxData.ParseClosetInfo(api.GetJsonObject());
                state = State.StartRepositoryApi;
            }
        }
    }
    
    /**
     *  次にやるべきAPIを実行したり
     */
    private void UpdateStartRepositoryApi()
    {
        api.RequestBoxRepositoryAllInfo();
        state = State.WaitRepositoryApi;
    }
    
    // 次のAPIを待つだけ
    private void UpdateWaitRepositoryApi()
    {
        if (api.IsDone())
        {
            bool isError = api.IsError();
            if (isError)
            {
                string message = Torteza.Localize.GetWord("avatar_error_box_info");
                OpenErrorMessage(message);
            }
            else
            {
                AvatarPartsBoxData.ParseRepositoryInfo(api.GetJsonObject());

                // Callbacks are wired only after all three loads succeed, so no menu action can
                // start a request before the data exists. StartMenu runs after the callbacks are
                // set.
                if (menu != null)
                {
                    menu.CallbackStartPartsSale = OnStartPartsSale;
                    menu.CallbackStartPartsMoveToRepository = OnStartPartsMoveToRepository;
                    menu.CallbackStartPartsMoveToCloset = OnStartPartsMoveToCloset;
                    menu.CallbackChangeToCoinShop = OnChangeToCoinShop;
                    menu.CallbackChangeToAvatarEquipment = OnChangeToAvatarEquipment;
                    menu.StartMenu();
                }
                
                // 更新が取りあえず終わったら、遷移します。
                loadingWindow.Close();
                state = State.Playing;
            }
        }
    }

	/**
     *  UIの更新
     */     
    private void UpdateUI()
    {
        // Reached after a successful sale or move. It refreshes the menu once and returns to
        // Playing.
        if (menu != null)
        {
            menu.UpdateMenu();
        }
        state = State.Playing;
    }

    /**
     *  売却
     */
    private void UpdateStartSaleApi()
    {
        // The indicator covers the request and is closed when it ends.
        lm.OpenIndicator();
        // The selected parts list is read when the request is sent, and it is removed locally only
        // after the server confirms.
        api.RequestBoxSale(AvatarPartsBoxData.GetSelectedPartsList());
        state = State.WaitSaleApi;
    }

    private void UpdateWaitSaleApi()
    {
        if (api.IsDone())
        {
            bool isError = api.IsError();
            if (isError)
            {
                string message = Torteza.Localize.GetWord("avatar_error_parts_sale");
                lm.CloseIndicator( "UpdateWaitSaleApi" );
                OpenErrorMessage(message);
            }
            else
            {
                // The indicator is closed on both branches before the next state.
                lm.CloseIndicator( "UpdateWaitSaleApi" );
                // サーバから持っているコインを上書き
                JSONObjectWrapper retData = new JSONObjectWrapper(api.GetJsonObject());
                // Coin is replaced only when the response contains "coin". Otherwise it keeps the
                // value already raised in OnStartPartsSale.
                if (retData.ContainsKey("coin"))
                {
                    AvatarPartsBoxData.Coin = retData.GetInt("coin");
                }
                AvatarPartsBoxData.RemoveSelectedPartsList();
                state = State.UpdateUI;
            }
        }
    }
    
    /**
     *  リポジトリへ移動
     */
    private void UpdateStartMoveToRepositoryApi()
    {
        lm.OpenIndicator();
        // The target is AvatarPartsBoxData.SelectedRepository, not the index checked in
        // OnStartPartsMoveToRepository.
        api.RequestBoxMoveToRepository(AvatarPartsBoxData.SelectedRepository, AvatarPartsBoxData.GetSelectedPartsList());
        state = State.WaitMoveToRepositoryApi;
    }
    
    private void UpdateWaitMoveToRepositoryApi()
    {
        if (api.IsDone())
        {
            bool isError = api.IsError();
            if (isError)
            {
                string message = Torteza.Localize.GetWord("avatar_error_parts_move");
                lm.CloseIndicator( "UpdateWaitMoveToRepositoryApi" );
                OpenErrorMessage(message);
            }
            else
            {
                lm.CloseIndicator( "UpdateWaitMoveToRepositoryApi" );
                // The local data moves the parts only after the server reports success, and the
                // menu is redrawn through UpdateUI.
                AvatarPartsBoxData.MoveSelectedPartsListToSelectedRepository();
                state = State.UpdateUI;
            }
        }
    }
    
     /**
     *  クローゼットへ移動
     */
    private void UpdateStartMoveToClosetApi()
    {
        lm.OpenIndicator();
        // The closet move also sends SelectedRepository together with the selected parts.
        api.RequestBoxMoveToCloset(AvatarPartsBoxData.SelectedRepository, AvatarPartsBoxData.GetSelectedPartsList());
        state = State.WaitMoveToClosetApi;
    }
    
    private void UpdateWaitMoveToClosetApi()
    {
        if (api.IsDone())
        {
            bool isError = api.IsError();
            if (isError)
            {
                string message = Torteza.Localize.GetWord("avatar_error_parts_move");
                lm.CloseIndicator( "UpdateWaitMoveToClosetApi" );
                OpenErrorMessage(message);
            }
            else
            {
                lm.CloseIndicator( "UpdateWaitMoveToClosetApi" );
                AvatarPartsBoxData.MoveSelectedPartsListToCloset();
                state = State.UpdateUI;
            }
        }
    }
    
    /**
    * エラー通知ウインドウが閉じるのを待つ
    */    
    private void UpdateWaitCloseErrorWindow()
    {
        // Checked every frame. Once the alert is hidden, the screen ends in Error and its exit is
        // Home.
        if (!lm.IsAlertVisibility())
        {
            exit = Exit.Home;
            state = State.Error;
        }
    }
    #endregion
    
    
    #region menu callback
    // パーツ売却
    public void OnStartPartsSale()
    {
        // 所持コインを反映しておく
        AvatarPartsBoxData.Coin += (int)AvatarPartsBoxData.GetSelectedPartsPriceSale();
        
        state = State.StartSaleApi;
    }
    
    // 倉庫へ移動
    public void OnStartPartsMoveToRepository(int repositoryIndex)
    {
        int partsCount           = AvatarPartsBoxData.GetSelectedPartsCount(); // 選択中のパーツ数
        int repositoryPartsCount = AvatarPartsBoxData.GetRepositoryInfoAt(repositoryIndex).GetSpaceCount(); // 選択中の倉庫の空きスペースの数
        // An equal count passes: 3 selected parts and 3 free slots proceed, while 5 parts and 3
        // slots open an OK message and leave the state at Playing.
        if (partsCount > repositoryPartsCount)
        {
            // エラー
            messageWindow.Open(Torteza.Localize.GetWord("avatar_error_move_to_repository_over"), EaAvatarMessageWindow.WindowType.OK, null);
        }
        else
        {
            state = State.StartMoveToRepositoryApi;
        }
    }
    
    // クローゼットへ移動
    public void OnStartPartsMoveToCloset()
    {
        int partsCount  = AvatarPartsBoxData.GetSelectedPartsCount(); // 選択中のパーツ数
        int closetPartsCount = AvatarPartsBoxData.GetClosetInfo().GetSpaceCount(); // クローゼットの空きスペースの数
        // Uses the same capacity rule as the repository move, applied to the closet's free slots.
        if (partsCount > closetPartsCount)
        {
            // エラー
            messageWindow.Open(Torteza.Localize.GetWord("avatar_error_move_to_closet_over"), EaAvatarMessageWindow.WindowType.OK, null);
        }
        else
        {
            state = State.StartMoveToClosetApi;
        }
    }
    
    /// <summary>
    /// Sets the exit before End so that the owner reads Shop when it sees IsEndView.
    /// </summary>
    public void OnChangeToCoinShop()
    {
        exit = Exit.Shop;
        state = State.End;
    }
    
    public void OnChangeToAvatarEquipment()
    {
        exit = Exit.Equipment;
        state = State.End;
    }
    #endregion
}
