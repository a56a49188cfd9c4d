using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Torteza;
using Torteza.Net;
using Torteza.Scene;
using Torteza.Resource.AssetLoader;
using Gui;
using AppDebug;
using MiniJSON;

using Torteza.Utility;




/// <summary>
/// メイン
/// </summary>
public class Main : MonoBehaviour
{
    /// <summary>
    /// クラスシングルトン
    /// </summary>
    static Main instance = null;

    /// <summary>
    /// GameObject使用可能時のエラー文字列
    /// </summary>
    private const string INVALID_OBJECT_ERROR = "An invalid object handle was used";
    
    /// <summary>
    /// 1回目起動日を保持するキー名
    /// </summary>
    private const string KEY_BOOT_FIRST_DATE = "boot_first_date";
    /// <summary>
    /// 初回起動報酬情報を保持するキー名
    /// </summary>
    private const string KEY_BOOT_CAREWARD = "boot_acreward";
    
    // フリパAppId
    private const int GOOGLE_FREE_PARTY_TRACK_APP_ID = 0;
    
    // フリパAppKey
    private const string GOOGLE_FREE_PARTY_TRACK_APP_KEY = "YOUR_PARTYTRACK_APP_KEY";

    /// <summary>
    /// 使用するカメラの情報
    /// </summary>
    public Camera[] cameraList;

    /// <summary>
    /// 初期化済みかどうか
    /// </summary>
    bool initialized = false;
    /// <summary>
    /// WebviewGUIが作成済みかどうか
    /// </summary>
    bool isCreatedWebViews = false;
    
    /// <summary>
    /// 何か処理する時に追加するコールバック
    /// </summary>
    static System.Func<bool> Processes;
        
    //=======================================
    
    /// <summary>
    /// クラスのインスタンスを取得する
    /// </summary>
    /// <returns></returns>
    public static Main GetInstance(){
        return instance;
    }
    
    public static string LogLastApiUrl = string.Empty;
    public static string LogLastApiParam = string.Empty;
    public static GUISkin FontSkin = null;
    
    /// <summary>
    /// update関数で処理したいものを登録する
    /// </summary>
    /// <param name="process"></param>
    public static void RegistProceses(System.Func<bool> process){
        Processes += process;
    }
    /// <summary>
    /// update関数で処理したいものを削除する
    /// </summary>
    /// <param name="process"></param>
    public static void DeleteProceses(System.Func<bool> process){
        try{
            Processes -= process;
        }
        catch(System.Exception) {}
    }
    
    public static void UpdateViewSetting(){
        if (instance != null && instance.initialized){
            instance.UpdateView();
        }
    }
    
    public static void SetReleaseVersion(int num) {
    }
    
    public static void SendErrorLog(string log, bool useLastApiInfo = true){
        if (instance != null){
            instance.CallbackLog(log, string.Empty, LogType.Error, useLastApiInfo);
        }
    }
    //=======================================
    
    Gui.LayoutManager lm;
    
    /// <summary>
    /// 直前に送信したログ
    /// </summary>
    string beforeLog;
    
    ApiConnect logApiConnect = new ApiConnect();

    
    /// <summary>
    /// 処理を呼ぶ
    /// </summary>
    void ExecProcessList(){
        if (Processes == null) return;
            
        //セーブその他処理
        Delegate[] list = Processes.GetInvocationList();
        List<Func<bool>> removeList = new List<Func<bool>>();
        foreach (Func<bool> func in list){
            //trueで帰って来たら登録削除
            if (func()) removeList.Add(func);
        }
        
        foreach (Func<bool> func in removeList){
            Processes -= func;
        }
    }
    //=======================================
    
    
    /// <summary>
    /// 使用するカメラのレイアウトを画面サイズへ
    /// </summary>
    /// <param name="cam"></param>
    public static void ViewportToMainCamera(Camera cam)
    {
        if (instance.cameraList.Length > 0)
            cam.rect = instance.cameraList[0].rect;
    }

    /// <summary>
    /// 使用するカメラのレイアウトを上下に黒帯
    /// </summary>
    /// <param name="cam"></param>
    public static void ViewportToBlank(Camera cam)
    {
        Rect viewport = cam.rect;
        Rect w_viewport = instance.cameraList[0].rect;
        
        float baseX = viewport.x;
        float baseY = viewport.y;
        
        viewport.x += w_viewport.x;
        viewport.y+= w_viewport.y/2;
        
        viewport.width -= w_viewport.x*2;
        viewport.height -= w_viewport.y;
        
        cam.rect = viewport;
    }
    
    /// <summary>
    /// 起動時の初期化
    /// </summary>
    void Awake()
    {
        Initialize.InitSystems();
        Initialize.InitDevices();
        Initialize.InitGame();
        Torteza.Scene.SceneManager.Awake();
        
        Application.RegisterLogCallback((logString, stackTrace, type) => CallbackLog(logString, stackTrace, type));
        
        FontSkin = Resources.Load("font/FontGuiSkin") as GUISkin;
        
        instance = this;
    }
    
    /// <summary>
    /// 開始
    /// </summary>
    void Start()
    {
        UpdateView();
        StartCoroutine(StartGame());
    }
    
    /// <summary>
    /// 画面設定を更新する
    /// </summary>
    public void UpdateView()
    {
        lm = Gui.LayoutManager.GetInstance();
        SetupViewToBaseAspect();
    }
    
    /// <summary>
    /// 画面の縦横比
    /// 9:16以外の場合は、上下に黒画面を入れる
    /// </summary>
    void SetupViewToBaseAspect(){
        // 画面サイズの取得
        LayoutManager lm = LayoutManager.GetInstance();
        float width  = lm.ScreenWidth;
        float height = lm.ScreenHeight;
        // 高さ/幅
        float baseScale = height/width;
        float top = 0;
        float bottom = 0;

        // 端末が横長の時
        if( 1.5f < baseScale ){
            bottom = (baseScale-1.5f)*width/2f;
        }
        // 端末が縦長の時
        else if( baseScale < 1.5f ){
            top = (width - height/1.5f)/2f;
        }

        float x = top/width;
        float y = bottom/height;
        float w = (width-top*2)/width;
        float h = (height-bottom*2)/height;

        Rect rect = new Rect(x,y,w,h);

        // カメラ配列へ適用
        foreach(Camera cam in cameraList){
            cam.rect = new Rect(rect);
        }

        DRLayer2D.DeviceScreenHeight = 0;
        DRLayer2D.Update();
        DRLayer2D.OrderSort();
    }

    /// <summary>
    /// オンライン画面のWebview表示サイズを図る
    /// </summary>
    /// <returns></returns>
    public Vector2 GetBankViewportSize()
    {
        Vector2 rect = Vector2.zero;

        // 画面サイズの取得
        LayoutManager lm = LayoutManager.GetInstance();
        float width = lm.ScreenWidth;
        float height = lm.ScreenHeight;
        // 高さ/幅
        float baseScale = height / width;
        float top = 0;
        float bottom = 0;

        // 端末が横長の時
        if (1.5f < baseScale)
        {
            bottom = (baseScale - 1.5f) * width / 2f;
        }
        // 端末が縦長の時
        else if (baseScale < 1.5f)
        {
            top = (width - height / 1.5f) / 2f;
        }

        rect.x = (top * 2) / width;
        rect.y = (bottom* 2) / height;

        return rect;
    }

    /// <summary>
    /// 画面の縦横比（PAD用）
    /// 9:16以外の場合は、上下か左右に黒画面を入れる
    /// </summary>
    void SetupViewToPadAspect(){
        // 画面サイズの取得
        float width  = lm.ScreenWidth;
        float height = lm.ScreenHeight;
        // 高さ/幅
        float baseScale = height/width;
        float left = 0;
        float top = 0;

        // 端末が横長の時
        if( 1.5f < baseScale ){
            top = (baseScale-1.5f)*width/2f;
        }
        // 端末が縦長の時
        else if( baseScale < 1.5f ){
            Gui.LayoutManager.Direction dir = Torteza.GameSetting.GetDirection();

            // 横持ちの時
            if (dir == Gui.LayoutManager.Direction.Landscape)
            {
                // 逆向きの計算
                float tnum = width;
                width = height;
                height = tnum;
                left = (height - width / 1.5f) / 2f;
            }
            // 縦持ちの時
            else
            {
                left = (width - height / 1.5f) / 2f;
            }
        }

        float x = left/width;
        float y = top/height;
        float w = (width-left*2)/width;
        float h = (height-top*2)/height;

        Rect rect = new Rect(x,y,w,h);

        // カメラ配列へ適用
        foreach(Camera cam in cameraList){
            cam.rect = new Rect(rect);
        }

        DRLayer2D.DeviceScreenHeight = 0;
        DRLayer2D.Update();
        DRLayer2D.OrderSort();
    }
    




    /// <summary>
    /// webviewをBankLayoutで作成する
    /// </summary>
    void CreateWebViews(){
        //Webviewの作成
        if (isCreatedWebViews)
            return;
        
        LayoutManager.GetInstance().CreateWebViews();
        
        //作成が終わったらフラグを立てる
        isCreatedWebViews = true;
    }

    //====================================
    //====================================

    /// <summary>
    /// ゲームを開始する
    /// </summary>
    IEnumerator StartGame()
    {
        Initialize.InitScenes();                       //シーンの初期化
        Torteza.Scene.SceneManager.Start();                     //シーンスタートの通知

        StartCoroutine(StartAds());
        StartCoroutine(CreateNotification());
        
        yield break;
    }
    
    //=======================================
    
    IEnumerator StartAds()
    {
        float waitSeconds = 1.0f;
        
        DateTime firstBootDate;
        if (PlayerPrefs.HasKey(KEY_BOOT_FIRST_DATE)) {
            firstBootDate = DateTime.Parse(PlayerPrefs.GetString(KEY_BOOT_FIRST_DATE));
        }
        else {
            firstBootDate = DateTime.Now;
            PlayerPrefs.SetString(KEY_BOOT_FIRST_DATE, firstBootDate.ToString());
            PlayerPrefs.Save();
            waitSeconds = 3.0f;
        }
        
        NativeSystemInfo.GetInstance( AppConfig.BuildTarget, -1 ).SetFinishActivityOnPause(true);
        
        // ここで友人紹介の初期化
        Partytrack.start(GOOGLE_FREE_PARTY_TRACK_APP_ID, GOOGLE_FREE_PARTY_TRACK_APP_KEY);
        
        yield return new WaitForSeconds(waitSeconds);
        
        // Chartboostの初期化
        yield return StartCoroutine(CreateChartboostASync(true));

        // Chartboost表示後のActivity再構築処理をオフ
        NativeSystemInfo.GetInstance( AppConfig.BuildTarget, -1 ).SetFinishActivityOnPause(false);
        
        // Webviewの作成
        CreateWebViews();
        
        initialized = true;
    }

    IEnumerator CreateNotification()
    {
        yield return new WaitForSeconds(10.0f);
        UnityEngine.Object srcObj = Resources.Load("prefabs/Notification");
        GameObject noahObj = UnityEngine.Object.Instantiate(srcObj) as GameObject;
        noahObj.name = "Notification";
    }
    /// <summary>
    /// NoaHの作成
    /// </summary>
    /// <returns></returns>
    IEnumerator CreateNoah()
    {
        yield return new WaitForSeconds(4.0f);
        EaNoahManager.SetConnected(false);
        
        UnityEngine.Object srcObj = Resources.Load("prefabs/Noah");
        GameObject noahObj = UnityEngine.Object.Instantiate(srcObj) as GameObject;
        noahObj.name = "Noah";
    }
    
    /// <summary>
    /// Chartboost開始コルーチン
    /// </summary>
    IEnumerator CreateChartboostASync(bool isWithStart)
    {
        EaChartboostManager.SetEnabled(true);
        
        yield return new WaitForSeconds(0.2f);
        
        if (isWithStart) StartChartboost();
    }


    /// <summary>
    /// Chartboost開始
    /// </summary>
    private void StartChartboost()
    {
        EaChartboostManager.Initialize();
    }

    //============================================================

    /// <summary>
    /// 毎フレーム
    /// </summary>
    void Update()
    {
        if (!initialized)
            return;
        
        ExecProcessList();

        SceneManager.Update();

        lm.Update();

        DRLayer2D.Update();
        DRLayer2D.OrderSort();
    }

    /// <summary>
    /// GUI描画
    /// </summary>
    void OnGUI()
    {
        SceneManager.OnGUI();
    }


    //============================================================

    /// <summary>
    /// アプリケーションに焦点が当たっている時
    /// </summary>
    /// <param name="focus"></param>
    void OnApplicationFocus(bool focus)
    {

    }

    /// <summary>
    /// アプリケーション終了
    /// </summary>
    void OnApplicationQuit()
    {
        SceneManager.Destroy();
    }

    /// <summary>
    /// アプリケーションポーズ時
    /// </summary>
    /// <param name="pause"></param>
    void OnApplicationPause(bool pause)
    {
        if (pause) {
            //-----------------------------------
            //ポーズ
            //-----------------------------------
            //Scene manager Pause
            SceneManager.Pause();
            
            PerformaneLog.SaveAll();
        }
        else {
            //-----------------------------------
            //再開
            //-----------------------------------
            NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1);
        }
    }

    /// <summary>
    /// メモリ警告
    /// </summary>
    /// <param name="message"></param>
    void MemoryWarning(string message)
    {
    }
    
    //=======================================
    
    /// <summary>
    /// Errorログキャッチ処理
    /// </summary>
    /// <param name="logString">ログ内容</param>
    /// <param name="stackTrace">実行場所</param>
    /// <param name="type">エラー種を表すenum</param>
    public void CallbackLog(string logString, string stackTrace, LogType type, bool useLastApiInfo = true)
    {
        if (type == LogType.Error && !string.IsNullOrEmpty(logString) && logString.IndexOf(INVALID_OBJECT_ERROR) != (-1))
        {
            return;
        }
        
        // ErrorとExceptionだけキャッチ
        if( type == LogType.Exception || type == LogType.Error )
        {
            //------------------------
            //送信項目の指定
            //------------------------
            //AppId
            int appId = DrateDor.ConnectPlatform.GetConnectAppId();
            string app_id = appId.ToString();
            
            //接続ユーザーID
            string user_id = DrateDor.Controller.LoginID;
            if( string.IsNullOrEmpty(user_id) ){
                user_id = GameSetting.BackUpLoginId;
            }

            //アプリのバージョン
            int appVersion = AppConfig.GetVersionCode();
            string app_version = appVersion.ToString();
            //OSのバージョン
            string ver = NativeSystemInfo.Version;

            //機種名
            string device = SystemInfo.deviceModel;
            //端末のOS
            string platform = SystemInfo.operatingSystem;
            
            string gen = string.Empty;
        #if UNITY_IOS || UNITY_ANDROID || UNITY_WP8 || UNITY_WP8_1
            {
                //for App BuildTarget
                #if UNITY_IOS
                gen = "iOS";
                #elif UNITY_ANDROID
                gen = "Android";
                #elif UNITY_WP8 || UNITY_WP8_1
                gen = "WinPhone";
                #endif
            }
        #else
            {
                gen = NativeSystemInfo.DeviceOs;
            }
        #endif

            if (string.IsNullOrEmpty(stackTrace))
                stackTrace += "\n";
            
            string date = "\n[date] "   + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff");
            string log = "\n[app]" + app_id + " " + app_version + " " + ver
                       + "\n[model]"  + device
                           + "\n[gen]"    + gen
                           + "\n[scene]"  + Torteza.Scene.SceneManager.CurrentSceneName
                           + "\n[platform]"  + platform
                           + "\n[connectId]"  + user_id
                           + "\n[logType] "   + type.ToString()
                           + "\n[logString] " + logString
                           + "\n[stackTrace] " + stackTrace;
            
            if (this.beforeLog != null && this.beforeLog.CompareTo(log) == 0)
                return;
            
            string beforeLogTemp = string.Copy(log);
            log = date + log;

            
            if (useLastApiInfo)
            {
                string lastParam = string.Copy(LogLastApiParam);
                if (lastParam.Length > 2048)
                {
                    // 2048文字を超える場合はサイズオーバーでエラー発生するため切り捨て
                    lastParam = lastParam.Substring(0, 2048);
                }
                log += "\n[lastApiUrl] " + LogLastApiUrl + "\n[lastApiParam] " + lastParam;
            }

            if (type == LogType.Error)
            {
                log += "\n[WebUnity3D] " + Torteza.Net.Http.LastUnity3DUrl + "\n";
                log += "\n[ObjUnity3D] " + ObjectAssetLoader.LastUnityName + "\n";
            }
            
            logApiConnect.Init(Web.ApiUrl.API_ID.ERROR_LOG, false, false, false);
            logApiConnect.AddPostParam("message", log);
            logApiConnect.SetAlertDisplay(false);
            logApiConnect.Start();
            
            beforeLog = string.Copy(beforeLogTemp);
        }
    }
}
