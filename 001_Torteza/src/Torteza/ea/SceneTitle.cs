/*
 * Runs the title scene's boot sequence as a state machine. Each Modes value is bound to start,
 * per-frame and end callbacks, and OnProcess advances whichever mode is current. The scene checks
 * free storage and calls the boot API to read server flags. It may send one queued time-over
 * performance log, then refreshes the Unity hash list. When the server reports a resource update,
 * it fetches the web, Unity and server-image file lists in that order and downloads what they
 * name. LoadObj and downloadFinishedList hold the active downloads, and loadingCount and
 * percentRemainder carry progress across the download modes. It ends by logging in, reporting game
 * start or opening a boot info page, then handing off to the tutorial or my page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gui;                              // LayoutManager
using MiniJSON;
using Torteza.Net;                     // Torteza.Net.Http, ApiConnect
using Web;
using Torteza.Resource;                // ResourceManager
using Torteza.Resource.AssetLoader;    // IAssetLoader
using static Torteza.Resource.FileCache; // FileInfo
using Torteza.Scene;
using Torteza.Utility;

namespace Torteza.ea
{

    /// <summary>
    /// タイトルシーン.
    /// </summary>
    public class SceneTitle : SceneEaBase
    {
        /// <summary>
        /// Nothing is set up here. Processes stays null until OnStart or OnResume calls Init, so an
        /// instance obtained through GetInstance cannot be driven before one of those runs.
        /// </summary>
        public SceneTitle()
        {
        }

        // 処理
        private enum Modes
        {
            /// <summary>
            /// These values are only keys into Processes. The order declared here does not define
            /// the boot flow; the Processes.Change calls inside each handler do.
            /// </summary>
            MODE_INIT = 0,
            MODE_CHECK_STORAGE,
            MODE_MAINTE,
            MODE_LOGIN,
            MODE_ERROR,
            MODE_TIME_OVER_LOG_TRANSFER,
            MODE_START_DOWNLOAD,
            MODE_UNITY_HASH_LIST_DOWNLOAD,
            MODE_WEB_LIST_DOWNLOAD,
            MODE_WEB_RESOURCE_DOWNLOAD,
            MODE_UNITY_CURRENT_LIST_DOWNLOAD,
            MODE_UNITY_RESOURCE_DOWNLOAD,
            MODE_IMAGES_LIST_DOWNLOAD,
            MODE_IMAGES_DATA_DOWNLOAD,
            MODE_LIST_DOWNLOAD,
            MODE_DATA_DOWNLOAD,
            MODE_WAIT_TIME_TO_LOGIN,
            MODE_START_GAME,
            MODE_BOOT_INFO_PAGE,
            MODE_EXIT,
        }

        /// <summary>
        /// リソース種別ID.
        /// </summary>
        public const int RESOURDE_ID_WEB = 1;
        /// <summary>
        /// These ids are sent as the resourceType post parameter of the list API. makeResourceList
        /// also uses them to choose which cached files to report and how to prefix their paths.
        /// </summary>
        public const int RESOURDE_ID_UNITY = 2;
        public const int RESOURDE_ID_ALL = 3;
        public const int RESOURDE_ID_IMAGES = 4;

        /// <summary>
        /// Captured once when the object is constructed, not in Init. Every indicator, webview,
        /// cookie and scene-change call in the class except the one in ModeGameProcess goes through
        /// this field.
        /// </summary>
        private LayoutManager lm = LayoutManager.GetInstance();
        /// <summary>
        /// Rebuilt by each Init call, so a resumed scene drops whatever mode it was in and starts
        /// again from MODE_INIT.
        /// </summary>
        private Torteza.Scene.ProcessStateTransition<Modes> Processes;
        /// <summary>
        /// Lazily filled by GetInstance and never cleared, so the same object, including its lazily
        /// loaded boot lists, is reused for every later GetInstance call.
        /// </summary>
        private static SceneTitle Instance;

        /// <summary>
        /// Shared by every API step. Each start callback calls Init, adds post params and calls
        /// Start, and the matching process callback calls Process until IsDone. Only one request is
        /// in flight at a time because only one mode is current.
        /// </summary>
        private Torteza.Net.ApiConnect ConnectApiTitle;                               // GPSタイトルAPI用

        private IAssetLoader assetBundleHashLoader;

        /// <summary>
        /// Static, so it survives Init and resumes. The first pass through ModeStartDownload routes
        /// to the log transfer step, which sets this false, so later passes in the same app session
        /// go straight to the hash or list steps.
        /// </summary>
        private static bool isFirstBootTimeOverTransfer = true;

        // Effect
        private GameObject particleBG;
        private Vector3 bgPos = new Vector3(0.5f, 0.5f, 0.0f);
        private Vector3 bgScale = new Vector3(1.0f, 1.186f, 0.0f);

        // リソース
        private int ResourceUpdataFlag;
        /// <summary>
        /// Set only when the boot API returns a nonzero resourceStatus. When it is false, the web,
        /// Unity and image list downloads are skipped and the flow goes directly to login.
        /// </summary>
        private bool IsUpdateResource;
        /// <summary>
        /// Count of finished items already turned into progress-bar movement. It is reset to 0 only
        /// in ModeWebResourcedlStart, and the Unity and image download modes continue from the
        /// value the previous mode left.
        /// </summary>
        private int loadingCount = 0;
        /// <summary>
        /// Fraction of a percent left over after the last whole-percent move. It is carried forward
        /// so small per-item steps still add up to full percents over time.
        /// </summary>
        private float percentRemainder = 0f;

        /// <summary>
        /// Frame countdown used by the wait-to-login mode, loaded from WAIT_TIME_REFRESH.
        /// </summary>
        private int WaitFrame;

        // ログインAPI用
        private bool ExistsAccountData;

        // ダウンロードリソース一時格納用
        private IAssetLoader[] LoadObj;

        /// <summary>
        /// ダウンロード済みFlag一時格納用.
        /// </summary>
        private List<bool> downloadFinishedList = new List<bool>();

        /// <summary>
        /// 解放用のローダーリスト
        /// </summary>
        private Dictionary<int, IAssetLoader> releaseLoderDic = new Dictionary<int, IAssetLoader>();

        /// <summary>
        /// Filtered web entries still to download. Null, never empty, means there is nothing of
        /// that kind, and the dispatch code tests for null.
        /// </summary>
        private List<IDictionary> webResInfoList;
        /// <summary>
        /// Filtered Unity bundle entries. Like the web list, null rather than an empty array
        /// signals that no download is needed.
        /// </summary>
        private IDictionary[] unityResInfoList;
        /// <summary>
        /// Server image entries from the image list API. Null means none are needed. Init does not
        /// reset this field, unlike the two lists above.
        /// </summary>
        private IDictionary[] serverImgInfoList;

        private int pushStartCnt;
        private int pushMigrationCnt;

        /// <summary>
        /// ログイン時に更新が必要なUnityファイルのリスト.
        /// </summary>
        private IList bootUnityNameList;
        /// <summary>
        /// Lazily loaded from a Resources text asset and kept for the lifetime of the object. Init
        /// does not clear it, so the JSON asset is parsed at most once.
        /// </summary>
        private IList bootImageNameList;
        /// <summary>
        /// Prefix list read by IsBootDownloadWebFile, loaded lazily on the first call just like the
        /// Unity and image boot lists.
        /// </summary>
        private IList bootWebExclusionList;

        /// <summary>
        /// Set from the boot API's bootInfoPageUrl, and null when that key is absent or empty.
        /// Login, game start and tutorial routing all test it before opening the boot page.
        /// </summary>
        private string bootPageUrl;
        /// <summary>
        /// Armed by OnReceivedParams and consumed by ModeBootInfoPageProcess. ModeBootInfoPageStart
        /// clears it so an older message cannot close a newly opened page.
        /// </summary>
        private bool isCloseBootPage;

        private int unloadCount = 0;

        /// <summary>
        /// Two uses: the number of finished loaders that must pile up before
        /// ProcessDownloadFromList releases them, and the full-scale value 100 used for percentages
        /// and the final progress move.
        /// </summary>
        private const int LOADER_RELEASE_COUNT = 100;

        /// <summary>
        /// RefreshModeProcess内を実行するためのFrame数.
        /// ※ Loading画面を描画するまでの時間を稼ぐ.
        /// </summary>
        private const int WAIT_TIME_REFRESH = 5;

        /// <summary>
        /// Builds the state machine, registers one handler set per mode, resets the download lists
        /// and counters, preloads the boot image list and creates a fresh API connection. Both
        /// OnStart and OnResume call it.
        /// </summary>
        private void Init()
        {
            Processes = new Torteza.Scene.ProcessStateTransition<Modes>();
            // Each Add binds a start, a per-frame process and an end callback. A null slot means
            // the mode takes no action in that phase.
            Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
            Processes.Add(Modes.MODE_CHECK_STORAGE, ModeCheckStorageStart, ModeCheckStorageProcess, null);
            Processes.Add(Modes.MODE_MAINTE, ModeMainteStart, ModeMainteProcess, ModeMainteEnd);
            Processes.Add(Modes.MODE_LOGIN, ModeLoginStart, ModeLoginProcess, ModeLoginEnd);
            Processes.Add(Modes.MODE_ERROR, ModeErrorStart, ModeErrorProcess, null);
            Processes.Add(Modes.MODE_TIME_OVER_LOG_TRANSFER, ModeTimeOverLogTransferStart, ModeTimeOverLogTransferProcess, null);
            // Only a start callback is given because ModeStartDownload picks the next mode at once
            // and never needs a per-frame step.
            Processes.Add(Modes.MODE_START_DOWNLOAD, ModeStartDownload, null, null);
            Processes.Add(Modes.MODE_UNITY_HASH_LIST_DOWNLOAD, ModeUnityHashListDownloadStart, ModeUnityHashListDownloadProcess, ModeUnityHashListDownloadEnd);
            Processes.Add(Modes.MODE_WEB_LIST_DOWNLOAD, ModeWebListDownloadStart, ModeWebListDownloadProcess, ModeWebListDownloadEnd);
            Processes.Add(Modes.MODE_WEB_RESOURCE_DOWNLOAD, ModeWebResourcedlStart, ModeWebResourcedlProcess, ModeWebResourcedlEnd);
            Processes.Add(Modes.MODE_UNITY_CURRENT_LIST_DOWNLOAD, ModeUnityListDownloadStart, ModeUnityListDownloadProcess, ModeUnityListDownloadEnd);
            Processes.Add(Modes.MODE_UNITY_RESOURCE_DOWNLOAD, ModeUnityResourceDownloadStart, ModeUnityResourceDownloadProcess, null);
            Processes.Add(Modes.MODE_IMAGES_LIST_DOWNLOAD, ModeImageListDownloadStart, ModeImageListDownloadProcess, null);
            Processes.Add(Modes.MODE_IMAGES_DATA_DOWNLOAD, ModeImageDataDownloadStart, ModeImageDataDownloadProcess, null);
            Processes.Add(Modes.MODE_LIST_DOWNLOAD, ModeListDownloadStart, ModeListDownloadProcess, null);
            Processes.Add(Modes.MODE_DATA_DOWNLOAD, ModeDataDownloadStart, ModeDataDownloadProcess, null);
            Processes.Add(Modes.MODE_WAIT_TIME_TO_LOGIN, ModeWaitTimeToLoginStart, ModeWaitTimeToLoginProcess, null);
            Processes.Add(Modes.MODE_START_GAME, ModeGameStart, ModeGameProcess, null);
            Processes.Add(Modes.MODE_BOOT_INFO_PAGE, ModeBootInfoPageStart, ModeBootInfoPageProcess, null);
            // The terminal mode gets a single empty callback, so the state machine idles here
            // after the scene has handed control to another layout.
            Processes.Add(Modes.MODE_EXIT, ModeExit);

            // Every Change call in this class passes 0 as the second argument.
            Processes.Change(Modes.MODE_INIT, 0);

            webResInfoList = null;
            unityResInfoList = null;
            pushStartCnt = 0;
            pushMigrationCnt = 0;
            // Loaded before any list download so that makeResourceList(RESOURDE_ID_IMAGES) can
            // walk bootImageNameList without a null check.
            LoadBootSeverImageList();

            this.ConnectApiTitle = new Torteza.Net.ApiConnect();
        }

        /// <summary>
        /// Returns the lazily created shared instance. It does not call Init; the scene lifecycle
        /// does.
        /// </summary>
        public static SceneTitle GetInstance()
        {
            if (Instance == null)
            {
                Instance = new SceneTitle();
            }
            return Instance;
        }

        /// <summary>
        /// シーン.開始.
        /// </summary>
        public override void OnStart()
        {
            // Sets the HTTP parallel count to 3 before the boot downloads begin. OnEnd sets the
            // same value again.
            Torteza.Net.Http.SetParallelCount(3);
			Init();
        }

        /// <summary>
        /// シーン.再開.
        /// </summary>
        public override void OnResume() {
            // A resume reruns the whole Init, so the boot flow starts over from the storage check
            // rather than continuing where it stopped.
            Init();
        }

        /// <summary>
        /// シーン.中断.
        /// </summary>
        public override void OnSuspend()
        {
        }

        /// <summary>
        /// シーン.終了.
        /// </summary>
        public override void OnEnd()
        {
            Torteza.Net.Http.SetParallelCount(3);
            // Unity's bool conversion is false for both a null and a destroyed GameObject, so
            // Destroy runs only on a live object. The field is cleared either way.
            if (particleBG)
            {
                GameObject.Destroy(particleBG);
            }
            particleBG = null;
        }

        /// <summary>
        /// シーン.Process.
        /// </summary>
        public override void OnProcess()
        {
            // Advances the current mode once per scene frame. All waiting in this class is done by
            // polling inside these per-frame callbacks, never by blocking.
            Processes.Process();
        }

        /// <summary>
        /// シーン.Draw.
        /// </summary>
        public override void OnDraw()
        {
        }

        /// <summary>
        /// OnBack.
        /// </summary>
        public override void OnBackScene()
        {
            // ダイアログを表示する.
            OpenApplicationQuitDialog();
        }

        /// <summary>
        /// Only the boot_page_close key matters here, and only while the boot info page mode is
        /// current. In any other mode the message is ignored, and the params are always forwarded
        /// to the base class.
        /// </summary>
        public override void OnReceivedParams(Dictionary<string, object> param)
        {
            foreach (string key in param.Keys)
            {
                if (key.Equals("boot_page_close") && Processes.Current.Equals(Modes.MODE_BOOT_INFO_PAGE))
                {
                    isCloseBootPage = true;
                }
            }
            base.OnReceivedParams(param);
        }

        //------------------------
        // 独自
        //------------------------
        private string makeResourceList(int rescourceId)
        {
            // Builds a JSON array by string concatenation. Each entry is an object with path and
            // modified strings, and isFirst decides whether a comma goes in front. With no
            // StorageCache, only image requests get entries; web, Unity and all-type requests
            // return "[]".
            bool isFirst = true;
            string resultList = "[";

            List<FileInfo> fileList = null;
            // キャッシュを取得
            if (StorageCache.cache != null)
            {
                // fileList stays null when there is no cache. The image branch below still runs
                // with that null, and GetBootServerImageList then treats every boot image as
                // missing.
                fileList = StorageCache.cache.GetFileList();

                bool useCache;
                foreach (FileInfo info in fileList)
                {
                    useCache = false;
                    string path = string.Empty;
                    // An index of 0 means the name starts with "server/". Such files are reported
                    // only for image requests, and only when they also start with
                    // ServerImagesDirectory.
                    if (info.Name.IndexOf("server/") == 0)
                    {
                        if (rescourceId == RESOURDE_ID_IMAGES && info.Name.IndexOf(ResourceManager.ServerImagesDirectory) == 0)
                        {
                            useCache = true;
                            // Strips the image directory and the slash after it. For example, with
                            // directory D, the name "D/a/b.png" is reported as "a/b.png".
                            path = info.Name.Substring(ResourceManager.ServerImagesDirectory.Length + 1);
                        }
                    }
                    else if (info.Name.IndexOf(".unity3d") != -1)
                    {
                        if (rescourceId == RESOURDE_ID_UNITY)
                        {
                            useCache = true;
                            // The path is rebuilt from the running Unity version with dots turned
                            // into underscores, then the platform folder, then the cached name.
                            // For example, version X.Y.Z gives "X_Y_Z/<platform>/<name>".
                            path = Application.unityVersion.Replace(".", "_") + "/" + AppConfig.GetPlatformFolderName() + "/" + info.Name;
                        }
                        else if (rescourceId == RESOURDE_ID_ALL)
                        {
                            useCache = true;
                            // The all-type list adds a "Unity/" prefix in front of the same
                            // version and platform path, so bundle and web entries can be told
                            // apart in one list.
                            path = "Unity/" + Application.unityVersion.Replace(".", "_") + "/" + AppConfig.GetPlatformFolderName() + "/" + info.Name;
                        }
                    }
                    else
                    {
                        if (rescourceId == RESOURDE_ID_WEB)
                        {
                            useCache = true;
                            // Web entries are reported under their plain cache name, with no
                            // version or platform prefix added.
                            path = info.Name;
                        }
                        else if (rescourceId == RESOURDE_ID_ALL)
                        {
                            useCache = true;
                            // For the all-type list, web files also get a "Web/" prefix plus the
                            // version and platform folders.
                            path = "Web/" + Application.unityVersion.Replace(".", "_") + "/" + AppConfig.GetPlatformFolderName() + "/" + info.Name;
                        }
                    }

                    if (useCache)
                    {
                        if (!isFirst)
                        {
                            resultList += ",";
                        }
                        resultList += "{";
                        resultList += "\"path\":" + "\"" + path + "\"";
                        resultList += ",";
                        resultList += "\"modified\":" + "\"" + info.Modified + "\"";
                        resultList += "}";
                        isFirst = false;
                    }
                }
            }

            // Image requests also list every boot image that is not in the cache, with an empty
            // modified value, alongside the cached server images found above.
            if (rescourceId == RESOURDE_ID_IMAGES)
            {
                List<string> bootServerImgList = GetBootServerImageList(fileList);
                foreach (string res in bootServerImgList)
                {
                    if (!isFirst)
                    {
                        resultList += ",";
                    }
                    resultList += "{";
                    resultList += "\"path\":" + "\"" + res + "\"";
                    resultList += ",";
                    resultList += "\"modified\":" + "\"\"";
                    resultList += "}";
                    isFirst = false;
                }
            }

            resultList += "]";
            return resultList;
        }

        /// <summary>
        /// 起動時のGPSチェック.
        /// </summary>
        private void ModeInitStart()
        {
            // Stops any background music and writes the tutorial data into cookies before the
            // webviews are checked.
            CntlAudio cntlAudio = CntlAudio.GetInstance();
            cntlAudio.stopBgm();

            GameVariables.tutorialData.SetToCookie();
        }
        private void ModeInitProcess()
        {
            // Polled each frame until the webviews exist. Only then are the webview cache cleared,
            // cookies requested and the indicator shown, because these calls act on the webviews.
            if (lm.IsCreatedWebViews())
            {
                lm.ClearCacheWebView();
                lm.RequestCookie();

                // インジケータ表示
                lm.OpenIndicator();

                Processes.Change(Modes.MODE_CHECK_STORAGE, 0);
            }
        }
        private void ModeInitEnd()
        {
        }
        // ストレージチェック
        private void ModeCheckStorageStart()
        {
            // When free space under the cache path is below the limit, the dialog opens and the
            // mode stays here. Otherwise the flow moves straight to the boot API call.
            NativeSystemInfo nativeSystemInfo = NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1);
            if (nativeSystemInfo.IsLowerLimitFreeStorage(ResourceManager.GetCachePath())) { OpenStorageLowerDialog(); }
            else {
                // モード更新
                Processes.Change(Modes.MODE_MAINTE, 0);
            }
        }
        private void ModeCheckStorageProcess()
        {
            // Once the dialog has closed, OK re-checks storage and may open the dialog again,
            // repeating until space is sufficient. Cancel quits the application.
            AlertDialog ad = AlertDialog.GetInstance();
            if (!ad.IsOpened())
            {
                NativeSystemInfo nativeSystemInfo = NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1);

                if (ad.IsSelectedOk())
                {
                    if (nativeSystemInfo.IsLowerLimitFreeStorage(ResourceManager.GetCachePath())) { OpenStorageLowerDialog(); }
                    else {// モード更新
                        Processes.Change(Modes.MODE_MAINTE, 0); 
                    }
                }
                else
                {
                    // 終了
                    Application.Quit();
                }
            }
        }
        // アラートダイアログ
        private void OpenStorageLowerDialog()
        {
            string msg = string.Format(Localize.GetWord("storage_lower_message"), 100d);
            AlertDialog.GetInstance().Open(Localize.GetWord("storage_lower_title"), msg, Localize.GetWord("storage_lower_ok"), Localize.GetWord("storage_lower_cancel"));
        }

        /// <summary>
        /// ログイン.
        /// </summary>
        private void ModeLoginStart()
        {
            // Reloads the avatar table when avatars are in use, and the icon path table in every
            // case, before deciding between the tutorial path and a server login.
            if (GameVariables.IsUsedAvatar)
            {
                AvatarTableManager.Reload();
            }
            // アバター画像アイコンデータを再生成
            ImageIconPathTable.Reload();

            // データが保存されているかのチェック
            this.ExistsAccountData = false;

            // Saved account data counts as present only when the returned array is non-null and
            // its first element is non-null.
            string[] param = DrateDor.Controller.LoadAccountData();
            if (null != param)
            {
                if (param[0] != null)
                    this.ExistsAccountData = true;
            }
            // Starts from the tutorial flag. An already completed login cancels it, and when
            // avatars are off, missing account data forces it back on regardless of the earlier
            // checks.
            bool tutorialCheck = lm.IsTutorial();

            if (tutorialCheck)
            {
                if (DrateDor.Controller.CheckLogin())
                    tutorialCheck = false;
            }
            if (!GameVariables.IsUsedAvatar) {
                if (!ExistsAccountData) {
                    tutorialCheck = true;
                }
            }

            // The tutorial path never logs in here. It either shows the boot info page first or
            // continues the tutorial and parks the state machine in MODE_EXIT.
            if (tutorialCheck)
            {
                if (!string.IsNullOrEmpty(bootPageUrl) && GameVariables.IsFirstBootPage)
                {
                    Processes.Change(Modes.MODE_BOOT_INFO_PAGE, 0);
                }
                else
                {
                    lm.ChangeTutorialContinue();
                    Processes.Change(Modes.MODE_EXIT, 0);
                }
            }
            else
            {
                // インジケータ表示
                lm.OpenIndicator();

                // Clears any previous login data and marks the tutorial finished before starting a
                // new login. ModeLoginProcess then polls CheckLogin for the result.
                DrateDor.Controller.ClearCurrentLoginData();
                lm.SetTutorialFinished(true);

                DrateDor.Controller.StartLogin();
            }
        }
        private void ModeLoginProcess()
        {
            // Polls every frame until CheckLogin reports success. No failure branch exists here,
            // so the mode keeps polling while the login is not complete.
            bool check = DrateDor.Controller.CheckLogin();
            if (check)
            {
                // With avatars on, the game-start report runs next and handles the boot page and
                // my page itself. Without avatars, the same routing is done here directly.
                if (GameVariables.IsUsedAvatar) {
                    Processes.Change(Modes.MODE_START_GAME, 0);
                } else {
                    // インジケータ非表示
                    lm.CloseIndicator("[SceneTitle] ModeGameProcess");

                    // 起動時にページが指定されているなら開く
                    if (!string.IsNullOrEmpty(bootPageUrl) && GameVariables.IsFirstBootPage)
                    {
                        Processes.Change(SceneTitle.Modes.MODE_BOOT_INFO_PAGE, 0);
                    }
                    else
                    {
                        // マイページへ
                        Processes.Change(Modes.MODE_EXIT, 0);
                        // The state machine is parked in MODE_EXIT before the layout switches to
                        // my page, so no later frame re-enters the login mode.
                        lm.ChangeSceneMypage();
                    }
                }
            }
        }
        private void ModeLoginEnd()
        {
        }

        /// <summary>
        /// Calls the boot API. The update flag and resource flag are reset first so that values
        /// from an earlier run cannot carry over into a resumed one.
        /// </summary>
        private void ModeMainteStart() {
            // インジケータ表示
            lm.OpenIndicator();

            ResourceUpdataFlag = 0;
            IsUpdateResource = false;

            if (ConnectApiTitle == null) {
                ConnectApiTitle = new ApiConnect();
            }
            ConnectApiTitle.Init(ApiUrl.API_ID.BOOT, true, true);
            // Dots in the resource version are replaced with underscores, the same form the list
            // API calls send.
            ConnectApiTitle.AddPostParam("resourceVersion", AppConfig.ResourceVersion.Replace(".", "_"));
            string sessionId = DrateDor.Controller.ConnectSessionID;
            // The session id is sent only when the controller already holds one.
            if (sessionId != null) {
                ConnectApiTitle.AddPostParam(DrateDor.Controller.COOKIE_GAME_SESSION, sessionId);
            }
            // These list-modified fields are posted, with empty values, only when nothing is
            // stored. When a timestamp is stored, no field is sent at all.
            if (string.IsNullOrEmpty(AppConfig.WebResourceLastModified))
            {
                ConnectApiTitle.AddPostParam("webResourceListModified", string.Empty);
            }
            if (string.IsNullOrEmpty(AppConfig.UnityResourceLastModified))
            {
                ConnectApiTitle.AddPostParam("unityResourceListModified", string.Empty);
            }
            string uuId = NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1).GetUUID();
            ConnectApiTitle.AddPostParam("uuId", uuId);
            ConnectApiTitle.Start();
        }
        private void ModeMainteProcess()
        {
            // The request is pumped each frame. A transport failure, or a resultCode other than 1
            // (a missing code reads as 0), sends the flow to the error scene.
            ConnectApiTitle.Process();
            if (ConnectApiTitle.IsDone)
            {
                if (ConnectApiTitle.State == ApiConnect.STATE_SUCCESS) {
                    string jsStr = ConnectApiTitle.ResponseJson;
                    IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(jsStr);
                    int resultCode = JsonAccessor.TryGetValueJ(dict, "resultCode", 0);
                    if (resultCode == 1) {
                        if (dict.Contains("resourceStatus")) {
                            ResourceUpdataFlag = JsonAccessor.TryGetValueJ(dict, "resourceStatus", 0);
                            if (ResourceUpdataFlag != 0) { // アセットを更新する
                                IsUpdateResource = true;
                            }
                        }
                        if (dict.Contains("isReleaseVersion"))
                        {
                            // A missing key never reaches here because of the Contains check, so
                            // the -1 default only applies when the stored value cannot be read.
                            int isRetossVer = JsonAccessor.TryGetValueJ(dict, "isReleaseVersion", -1);
                            Main.SetReleaseVersion(isRetossVer);
                        }
                        // 起動時に開くWebページがあるかをサーバーからのデータで確認.
                        bootPageUrl = null;
                        if (dict.Contains("bootInfoPageUrl")) {
                            string chk = JsonAccessor.TryGetValueJ(dict, "bootInfoPageUrl", (string)null);
                            if (!string.IsNullOrEmpty(chk)) {
                                bootPageUrl = chk;
                            }
                        }
                        // 制限時間越えたときのログ出力秒数.
                        if (dict.Contains("timeOverSeconds")) {
                            // Read as a double with a 0 default, and applied only when positive,
                            // so a zero or negative value leaves the current threshold unchanged.
                            double sec = JsonAccessor.TryGetValueJ(dict, "timeOverSeconds", 0f);
                            if (sec > 0) {
                                PerformaneLog.SetTimeOverSeconds(sec);
                            }
                        }

                        // キャッシュクリアのリクエストか否か.
                        if (dict.Contains("isClearCacheDisk")) {
                            // Only the value 1 triggers the disk cache clear. Any other value, or
                            // a missing key, leaves the cache alone.
                            int isClearCacheDisk = JsonAccessor.TryGetValueJ(dict, "isClearCacheDisk", 0);
                            if (isClearCacheDisk == 1) {
                                lm.ClearCacheDisk();
                            }
                        }

                        // Defaults to false. The flag becomes true only when the key is present
                        // and its value is 1, and the same rule holds for IsUsedNativeHome below.
                        GameVariables.IsUsedAvatar = false;
                        if (dict.Contains("isUsedAvatar")) {
                            int isUsed = JsonAccessor.TryGetValueJ(dict, "isUsedAvatar", 1);
                            GameVariables.IsUsedAvatar = (isUsed == 1) ? true : false;
                        } else {
                            GameVariables.IsUsedAvatar = false;
                        }

                        GameVariables.IsUsedNativeHome = false;
                        if (dict.Contains("isUsedNativeHome")) {
                            int isUse = JsonAccessor.TryGetValueJ(dict, "isUsedNativeHome", 1);
                            GameVariables.IsUsedNativeHome = (isUse == 1) ? true : false;
                        } else {
                            GameVariables.IsUsedNativeHome = false;
                        }

                        // セッションIDをCookieに設定.
                        if (!string.IsNullOrEmpty(DrateDor.Controller.cookies))
                        {
                            // Pushes the controller's cookie string into the webviews, but only
                            // when it is non-empty.
                            lm.SetCookie(DrateDor.Controller.cookies);
                        }

                        // Every successful boot response leads to ModeStartDownload, whatever the
                        // resource flags say. That mode decides whether any downloads happen.
                        Processes.Change(Modes.MODE_START_DOWNLOAD, 0);
                    } else {
                        Processes.Change(Modes.MODE_ERROR, 0);
                    }
                } else {
                    Processes.Change(Modes.MODE_ERROR, 0);
                }
            }
        }
        /// <summary>
        /// Registered as the end callback, so the indicator opened in ModeMainteStart closes
        /// whichever way the mode is left.
        /// </summary>
        private void ModeMainteEnd() {
            // インジケータを非表示
            lm.CloseIndicator("[SceneTitle] ModeMainteEnd");
        }

        private void ModeTimeOverLogTransferStart() {
            // Pops up to 200 of something from the time-over log; the unit is not shown. An empty
            // result skips the upload and routes on at once. Otherwise the text is posted with
            // alerts off.
            string message = PerformaneLog.PopTimeOverLog(200);
            if (string.IsNullOrEmpty(message))
            {
                PerformaneLog.ClearTimeOverLog();
                // Cleared here as well as after an upload, so an empty log still marks the
                // one-time transfer as done.
                isFirstBootTimeOverTransfer = false;
                // Same routing as the tail of ModeStartDownload: hash reload first, then resource
                // update, then login.
                if (lm.IsReloadUnityFileHash)
                {
                    Processes.Change(Modes.MODE_UNITY_HASH_LIST_DOWNLOAD, 0);
                }
                else if (IsUpdateResource)
                {
                    Processes.Change(Modes.MODE_WEB_LIST_DOWNLOAD, 0);
                }
                else
                {
                    Processes.Change(Modes.MODE_LOGIN, 0);
                }
            }
            else
            {
                ConnectApiTitle.Init(ApiUrl.API_ID.PERFORMANCE_LOG, false, true);
                ConnectApiTitle.AddPostParam("message", message);
                ConnectApiTitle.SetAlertDisplay(false);
                ConnectApiTitle.Start();
            }
        }
        private void ModeTimeOverLogTransferProcess() {
            // Routes on as soon as the request is done, without checking State. A failed upload
            // therefore never blocks the boot, and the log is cleared either way.
            ConnectApiTitle.Process();
            if (ConnectApiTitle.IsDone) {
                isFirstBootTimeOverTransfer = false;
                PerformaneLog.ClearTimeOverLog();
                if (lm.IsReloadUnityFileHash) {
                    Processes.Change(Modes.MODE_UNITY_HASH_LIST_DOWNLOAD, 0);
                }
                else if (IsUpdateResource) {
                    Processes.Change(Modes.MODE_WEB_LIST_DOWNLOAD, 0);
                } else {
                    Processes.Change(Modes.MODE_LOGIN, 0);
                }
            }
        }

        /// <summary>
        /// リソースダウンロードの準備.
        /// </summary>
        private void ModeStartDownload() {
            // ローディング画面を表示.
            Loading.begin("texture/Loading/loading_map_q_9001");
            // 一旦、webview(マイページ or ロード時の背景)を閉じる.
            lm.SetBgGUITextureActive(false);

            // インジケータを閉じる.
            lm.CloseIndicator("ModeWebListDownloadStart");

            // Routing priority: the one-time log transfer, then a Unity hash reload, then the
            // resource lists, and finally login when none of these apply.
            if (isFirstBootTimeOverTransfer)
            {
                Processes.Change(Modes.MODE_TIME_OVER_LOG_TRANSFER, 0);
            }
            else if (lm.IsReloadUnityFileHash)
            {
                Processes.Change(Modes.MODE_UNITY_HASH_LIST_DOWNLOAD, 0);
            }
            else if (IsUpdateResource)
            {
                Processes.Change(Modes.MODE_WEB_LIST_DOWNLOAD, 0);
            }
            else
            {
                Processes.Change(Modes.MODE_LOGIN, 0);
            }
        }

        private void ModeUnityHashListDownloadStart()
        {
            // Asks the list API for Unity entries with an empty cached-file list and the platform
            // folder name. The response supplies the md5 and modified values stored below.
            ConnectApiTitle.Init(ApiUrl.API_ID.RESOURCE_LIST, true, true);
            ConnectApiTitle.AddPostParam("resourceVersion", AppConfig.ResourceVersion.Replace(".", "_"));
            ConnectApiTitle.AddPostParam("resourceType", RESOURDE_ID_UNITY.ToString());
            ConnectApiTitle.AddPostParam("resourceList", "[]");
            ConnectApiTitle.AddPostParam("devicePlatform", AppConfig.GetPlatformFolderName());
            ConnectApiTitle.SetAlertDisplay(true);
            ConnectApiTitle.Start();
        }
        private void ModeUnityHashListDownloadProcess()
        {
            ConnectApiTitle.Process();

            if (ConnectApiTitle.IsDone)
            {
                if (ConnectApiTitle.State == ApiConnect.STATE_SUCCESS)
                {
                    string jsStr = ConnectApiTitle.ResponseJson;
                    IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(jsStr);
                    int resultCode = JsonAccessor.TryGetValueJ(dict, "resultCode", 0);
                    if (resultCode == 1)
                    {
                        // Both dictionaries are cleared before refilling, so after this step they
                        // hold only the entries from this response that match the platform.
                        ResourceManager.ClearHashDictionary();
                        ResourceManager.ClearModifiedDictionary();
                        IList resList = (IList)dict["resourceList"];
                        if (resList.Count > 0)
                        {
                            foreach (IDictionary res in resList)
                            {
                                string unEsc = WWW.UnEscapeURL(res["path"].ToString());
                                // IsSamePlatformFromListPath returns true only on iPhone and
                                // Android. On any other runtime platform no hash or modified value
                                // is registered here.
                                if (IsSamePlatformFromListPath(unEsc))
                                {
                                    string hashstr = string.Empty;
                                    string modified = string.Empty;
                                    if (res.Contains("md5"))
                                    {
                                        hashstr = res["md5"].ToString();
                                        ResourceManager.AddHash(unEsc, hashstr);
                                    }
                                    if (res.Contains("modified"))
                                    {
                                        modified = WWW.UnEscapeURL(res["modified"].ToString());
                                        ResourceManager.AddModified(unEsc, modified);
                                    }
                                }
                            }
                        }

                        // With no resource update pending, the freshly loaded hashes are the only
                        // work done, and login follows.
                        if (IsUpdateResource)
                        {
                            Processes.Change(Modes.MODE_WEB_LIST_DOWNLOAD, 0);
                        }
                        else
                        {
                            Processes.Change(Modes.MODE_LOGIN, 0);
                        }
                    }
                    else
                    {
                        // レスポンス異常
                        Processes.Change(Modes.MODE_ERROR, 0);
                    }
                }
                else
                {
                    // 通信エラー
                    Processes.Change(Modes.MODE_ERROR, 0);
                }
            }
        }
        /// <summary>
        /// Unityハッシュリスト取得 終了処理.
        /// </summary>
        private void ModeUnityHashListDownloadEnd()
        {
            // Clears the reload request so that later passes through ModeStartDownload skip this
            // step.
            lm.IsReloadUnityFileHash = false;

            // インジケータを非表示
            lm.CloseIndicator("SceneTitle.ModeUnityHashListDownloadEnd");
        }

        /// <summary>
        /// WebリストDL 開始処理. -
        /// </summary>
        private void ModeWebListDownloadStart()
        {
            // The cached web file list is attached only when a StorageCache exists. Without one,
            // no resourceList parameter is sent.
            ConnectApiTitle.Init(ApiUrl.API_ID.RESOURCE_LIST, true, true);
            ConnectApiTitle.AddPostParam("resourceVersion", AppConfig.ResourceVersion.Replace(".", "_"));
            ConnectApiTitle.AddPostParam("resourceType", RESOURDE_ID_WEB.ToString());

            if (StorageCache.cache != null)
            {
                string resList = makeResourceList(RESOURDE_ID_WEB);
                ConnectApiTitle.AddPostParam("resourceList", resList);
            }

            ConnectApiTitle.SetAlertDisplay(true);
            ConnectApiTitle.Start();
        }
        /// <summary>
        ///  WebリストDL 処理. 
        /// </summary>
        private void ModeWebListDownloadProcess()
        {
            ConnectApiTitle.Process();
            // Process is still called first so the request keeps moving. Reading the response
            // waits until lm.IsLoading(7) turns false.
            if (lm.IsLoading(7))
            {
                return;
            }

            if (ConnectApiTitle.IsDone)
            {
                if (ConnectApiTitle.State == ApiConnect.STATE_SUCCESS)
                {
					Loading.SetStatusText(Localize.GetWord("loading_list", "List Downloading ..."));
                    string jsStr = ConnectApiTitle.ResponseJson;
                    IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(jsStr);
                    int resultCode = JsonAccessor.TryGetValueJ(dict, "resultCode", 0);
                    if (resultCode == 1)
                    {
                        // Files named in deletedList are removed from the cache before the list of
                        // files to download is built.
                        IList delList = (IList)dict["deletedList"];
                        if (delList.Count > 0)
                        {
                            string unEsc;
                            for (int n = 0; n < delList.Count; n++)
                            {
                                unEsc = WWW.UnEscapeURL(delList[n].ToString());
                                StorageCache.cache.Delete(unEsc);
                            }
                        }

                        IList resList = (IList)dict["resourceList"];
                        if (resList.Count > 0)
                        {
                            // Only entries that pass IsBootDownloadWebFile are kept. A response
                            // that lists files but keeps none of them ends with null, the same as
                            // an empty response.
                            webResInfoList = new List<IDictionary>();
                            foreach (object res in resList)
                            {
                                IDictionary dic = res as IDictionary;
                                if (dic != null && IsBootDownloadWebFile(dic))
                                {
                                    webResInfoList.Add(dic);
                                }
                            }

                            if (webResInfoList.Count == 0)
                            {
                                webResInfoList = null;
                            }
                        }
                        else
                        {
                            webResInfoList = null;
                        }

                        // ダウンロードリスト最終更新日時を一時保存
                        AppConfig.WebResourceLastModified = dict["listModified"].ToString();

                        // Unity更新リストを一括DLする.
                        Processes.Change(Modes.MODE_UNITY_CURRENT_LIST_DOWNLOAD, 0);
                    }
                    else
                    {
                        // レスポンス異常
                        Processes.Change(Modes.MODE_ERROR, 0);
                    }
                }
                else
                {
                    // 通信エラー
                    Processes.Change(Modes.MODE_ERROR, 0);
                }
            }
        }
        /// <summary>
        /// WebリストDL 終了処理. -
        /// </summary>
        private void ModeWebListDownloadEnd()
        {
            // インジケータを非表示
            lm.CloseIndicator("[SceneTitle] ModeWebListDownloadEnd");
        }

        /// <summary>
        /// Webファイル 一括DL開始.
        /// </summary>
        private void ModeWebResourcedlStart()
        {
            // Reached only when webResInfoList is non-null. One loader per entry is stored in the
            // slot with the same index, and the finished flags are sized to match, as
            // ProcessDownloadFromList requires.
            LoadObj = new IAssetLoader[webResInfoList.Count];
            InitilizeDownoadFinishedList(webResInfoList.Count);
            for (int n = 0; n < webResInfoList.Count; n++)
            {
                IDictionary info = webResInfoList[n];

                string unEsc = WWW.UnEscapeURL(info["path"].ToString());
                string modified = WWW.UnEscapeURL(info["modified"].ToString());
                LoadObj[n] = ResourceManager.LoadWebContentsDownload(unEsc, modified);
            }
            ResourceManager.IsBootDownloading = true;
            // Progress accounting restarts here, which makes the web downloads the start of the
            // shared progress sequence.
            loadingCount = 0;
            Loading.showNeko();
        }

        private void ModeWebResourcedlProcess()
        {
            int count = 0;
            // count starts at 0 and is raised by one for each slot already marked finished on an
            // earlier frame, so it trails completion by a frame.
            bool success = ProcessDownloadFromList(ref count);
            if (success)
            {
                FinishDownloadFromList();
                ResourceManager.IsBootDownloading = false;

                // Hands off to the next non-null list. When there are no Unity bundles or images,
                // the completion display runs and the short wait before login begins.
                if (unityResInfoList != null)
                {
                    Processes.Change(Modes.MODE_UNITY_RESOURCE_DOWNLOAD, 0);
                }
                else if (serverImgInfoList != null)
                {
                    Processes.Change(Modes.MODE_IMAGES_DATA_DOWNLOAD, 0);
                }
                else
                {
                    // 正常終了
                    FinishDownload();
                    Processes.Change(Modes.MODE_WAIT_TIME_TO_LOGIN, 0);
                }
            }
            else
            {
                // Progress is updated only when more items have finished since the last move. The
                // total check also keeps the division below from using zero.
                if (count > loadingCount && GetDownloadResourceCount() > 0)
                {
                    // Example: 250 items in total and 3 newly finished with no remainder gives
                    // 0.4*3 = 1.2, so the bar moves 1 and 0.2 is kept. If only one more item
                    // finishes later, 0.4+0.2 = 0.6 moves nothing, and loadingCount stays behind
                    // until a whole percent builds up.
                    float tmpPercentage = (100f / GetDownloadResourceCount()) * (count - loadingCount) + percentRemainder;
                    int progress = (int)tmpPercentage;
                    if (progress > 0)
                    {
                        Loading.moveProgressIndicator(progress);
                        loadingCount = count;
                        percentRemainder = tmpPercentage - progress;
                    }

                    // The percent shown is count/total*100, capped at 100 once count reaches the
                    // total. For example, 6 of 250 shows "(2%)".
                    int cnt = LOADER_RELEASE_COUNT;
                    if (count < GetDownloadResourceCount())
                    {
                        cnt = (int)((float)count / (float)GetDownloadResourceCount() * 100f);
                    }
                    Loading.SetStatusText("Download " + count + " / " + GetDownloadResourceCount() + " (" + (cnt) + "%)");
                }
            }
        }

        private void ModeWebResourcedlEnd()
        {
        }

        // Unityリストダウンロードスタート.
        private void ModeUnityListDownloadStart()
        {
            ConnectApiTitle.Init(ApiUrl.API_ID.RESOURCE_LIST, true, true);
            ConnectApiTitle.AddPostParam("resourceVersion", AppConfig.ResourceVersion.Replace(".", "_"));
            ConnectApiTitle.AddPostParam("resourceType", RESOURDE_ID_UNITY.ToString());
            ConnectApiTitle.AddPostParam("devicePlatform", AppConfig.GetPlatformFolderName());

            if (StorageCache.cache != null)
            {
                string resList = makeResourceList(RESOURDE_ID_UNITY);
                ConnectApiTitle.AddPostParam("resourceList", resList);
            }

            ConnectApiTitle.SetAlertDisplay(true);
            ConnectApiTitle.Start();
        }
        // Unityリストダウンロードの処理
        private void ModeUnityListDownloadProcess()
        {
            ConnectApiTitle.Process();

            if (ConnectApiTitle.IsDone)
            {
                if (ConnectApiTitle.State == ApiConnect.STATE_SUCCESS)
                {
                    string jsStr = ConnectApiTitle.ResponseJson;
                    IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(jsStr);
                    int resultCode = JsonAccessor.TryGetValueJ(dict, "resultCode", 0);
                    if (resultCode == 1)
                    {
                        IList delList = (IList)dict["deletedList"];
                        if (delList.Count > 0)
                        {
                            string unEsc;
                            for (int n = 0; n < delList.Count; n++)
                            {
                                unEsc = WWW.UnEscapeURL(delList[n].ToString());
                                StorageCache.cache.Delete(unEsc);
                            }
                        }

                        IList resList = (IList)dict["resourceList"];
                        ArrayList arList = new ArrayList();
                        if (resList.Count > 0)
                        {
                            foreach (IDictionary res in resList)
                            {
                                if (IsBootDownloadUnityFile(res))
                                {
                                    arList.Add(res);
                                }
                            }

                            if (arList.Count > 0)
                            {
                                unityResInfoList = (IDictionary[])arList.ToArray(typeof(IDictionary));
                                foreach (IDictionary res in unityResInfoList)
                                {
                                    string unEsc = WWW.UnEscapeURL(res["path"].ToString());
                                    string hashstr = string.Empty;
                                    if (res.Contains("md5"))
                                    {
                                        hashstr = res["md5"].ToString();
                                        ResourceManager.AddHash(unEsc, hashstr);
                                    }
                                }
                            }
                        }
                        else
                        {
                            unityResInfoList = null;
                        }

                        // ダウンロードリスト最終更新日時を一時保存
                        AppConfig.UnityResourceLastModified = dict["listModified"].ToString();

                        // サーバー画像一覧を更新する。
                        Processes.Change(Modes.MODE_IMAGES_LIST_DOWNLOAD, 0);
                    }
                    else
                    {
                        // レスポンス異常
                        Processes.Change(Modes.MODE_ERROR, 0);
                    }
                }
                else
                {
                    // 通信エラー
                    Processes.Change(Modes.MODE_ERROR, 0);
                }
            }
        }
        // Unityリストダウンロードの終了処理
        private void ModeUnityListDownloadEnd()
        {
            // インジケータを非表示
            lm.CloseIndicator("[SceneTitle] ModeUnityListDownloadEnd");
        }

        // Unityファイル一括ダウンロードの開始処理
        private void ModeUnityResourceDownloadStart()
        {
            // Reached only when unityResInfoList is non-null. Each entry's list path is turned
            // into a cache key and a load URL, and any cached copy under that key is deleted
            // before the loader is created.
            IDictionary res;
            ArrayList arList = new ArrayList();
            for (int n = 0; n < unityResInfoList.Length; n++)
            {
                res = unityResInfoList[n];

                string unEsc = WWW.UnEscapeURL(res["path"].ToString());
                string cacheKey = GetCacheKeyNameFromListPath(unEsc);
                string loadUrl = GetLoadUrlFromListPath(unEsc);
                if (StorageCache.cache.Find(cacheKey) != null)
                {
                    StorageCache.cache.Delete(cacheKey);
                }

                string modified = res["modified"].ToString();
                // The modified value is unescaped only when it is passed to the loader, while the
                // path was unescaped above.
                IAssetLoader loder = ResourceManager.LoadAssetCacheOrDownload(loadUrl, WWW.UnEscapeURL(modified), null, 1);
                arList.Add(loder);
            }
            if (arList.Count == 0)
            {
                LoadObj = new IAssetLoader[0];
            }
            else
            {
                LoadObj = (IAssetLoader[])arList.ToArray(typeof(IAssetLoader));
            }
            // Sized from arList, which always has one loader per entry, so the finished flags line
            // up with LoadObj indexes.
            InitilizeDownoadFinishedList(arList.Count);
            ResourceManager.IsBootDownloading = true;
            Loading.showNeko();
            // Unused assets are unloaded once before these downloads start, and again after they
            // finish.
            Resources.UnloadUnusedAssets();
        }
        private void ModeUnityResourceDownloadProcess()
        {
            int count = 0;
            // Seeding count with the number of web items keeps the shared progress continuous.
            // Example: after 40 web files, loadingCount is at most 40 and the first finished
            // bundle makes count 41.
            if (webResInfoList != null)
            {
                count = webResInfoList.Count;
            }
            bool success = ProcessDownloadFromList(ref count);
            if (success)
            {
                FinishDownloadFromList();
                ResourceManager.IsBootDownloading = false;
                Resources.UnloadUnusedAssets();

                if (serverImgInfoList != null)
                {
                    Processes.Change(Modes.MODE_IMAGES_DATA_DOWNLOAD, 0);
                }
                else
                {
                    // 正常終了
                    FinishDownload();
                    Processes.Change(Modes.MODE_WAIT_TIME_TO_LOGIN, 0);
                }
            }
            else
            {
                if (count > loadingCount)
                {
                    float tmpPercentage = (100f / GetDownloadResourceCount()) * (count - loadingCount) + percentRemainder;
                    int progress = (int)tmpPercentage;
                    if (progress > 0)
                    {
                        Loading.moveProgressIndicator(progress);
                        loadingCount = count;
                        percentRemainder = tmpPercentage - progress;
                    }

                    int cnt = LOADER_RELEASE_COUNT;
                    if (count < GetDownloadResourceCount())
                    {
                        cnt = (int)((float)count / (float)GetDownloadResourceCount() * 100f);
                    }
                    Loading.SetStatusText("Download " + count + " / " + GetDownloadResourceCount() + " (" + (cnt) + "%)");
                }
            }
        }

        /// <summary>
        /// サーバー管理画像リストのダウンロード開始.
        /// </summary>
        private void ModeImageListDownloadStart()
        {
            // Unlike the other list calls, this one always sends resourceList, because
            // makeResourceList still lists the missing boot images when there is no cache.
            // updateFileOnly is posted as the integer 1.
            ConnectApiTitle.Init(ApiUrl.API_ID.RESOURCE_LIST, true, true);
            ConnectApiTitle.AddPostParam("resourceVersion", AppConfig.ResourceVersion.Replace(".", "_"));
            ConnectApiTitle.AddPostParam("resourceType", RESOURDE_ID_IMAGES.ToString());
            ConnectApiTitle.AddPostParam("updateFileOnly", 1);

            string resList = makeResourceList(RESOURDE_ID_IMAGES);
            ConnectApiTitle.AddPostParam("resourceList", resList);

            ConnectApiTitle.SetAlertDisplay(true);
            ConnectApiTitle.Start();
        }
        /// <summary>
        /// サーバー管理画像リストのダウンロード処理.
        /// </summary>
        private void ModeImageListDownloadProcess()
        {
            ConnectApiTitle.Process();
            if (ConnectApiTitle.IsDone)
            {
                if (ConnectApiTitle.State == ApiConnect.STATE_SUCCESS)
                {
                    string jsStr = ConnectApiTitle.ResponseJson;
                    IDictionary dict = (IDictionary)Json.Deserialize(jsStr);
                    int resultCode = JsonAccessor.TryGetValueJ(dict, "resultCode", 0);
                    if (resultCode == 1)
                    {
                        ///////////////////////////////
                        /// 不要になったダウンロードファイルの削除
                        ///////////////////////////////
                        IList delList = (IList)dict["deletedList"];
                        if (delList.Count > 0)
                        {
                            string unEsc;
                            for (int n = 0; n < delList.Count; n++)
                            {
                                unEsc = WWW.UnEscapeURL(delList[n].ToString());
                                StorageCache.cache.Delete(unEsc);
                            }
                        }

                        ///////////////////////////////
                        /// ダウンロードが必要なファイルの確認
                        ///////////////////////////////
                        IList resList = (IList)dict["resourceList"];
                        if (resList.Count > 0)
                        {
                            // Every returned entry is copied, with no boot filter applied as for
                            // web and Unity, and any md5 values are registered as hashes.
                            serverImgInfoList = new IDictionary[resList.Count];
                            resList.CopyTo(serverImgInfoList, 0);
                            foreach (IDictionary res in serverImgInfoList)
                            {
                                string unEsc = WWW.UnEscapeURL(res["path"].ToString());
                                string hashstr = string.Empty;
                                if (res.Contains("md5"))
                                {
                                    hashstr = res["md5"].ToString();
                                    ResourceManager.AddHash(unEsc, hashstr);
                                }
                            }
                        }
                        else
                        {
                            serverImgInfoList = null;
                        }

                        lm.CloseIndicator("ModeImageListDownloadProcess");

                        ///////////////////////////////
                        /// ダウンロード処理の振り分け
                        ///////////////////////////////
                        if (webResInfoList != null)
                        {
                            Processes.Change(Modes.MODE_WEB_RESOURCE_DOWNLOAD, 0);
                        }
                        else if (unityResInfoList != null)
                        {
                            Processes.Change(Modes.MODE_UNITY_RESOURCE_DOWNLOAD, 0);
                        }
                        else if (serverImgInfoList != null)
                        {
                            Processes.Change(Modes.MODE_IMAGES_DATA_DOWNLOAD, 0);
                        }
                        else
                        {
                            Loading.end();
                            Processes.Change(Modes.MODE_LOGIN, 0);
                        }
                    }
                    else
                    {
                        // レスポンス異常.
                        Processes.Change(Modes.MODE_ERROR, 0);
                    }
                }
                else
                {
                    // 通信エラー.
                    Processes.Change(Modes.MODE_ERROR, 0);
                }
            }
        }

        /// <summary>
        /// サーバー管理画像のダウンロード開始.
        /// </summary>
        private void ModeImageDataDownloadStart()
        {
            // Reached only when serverImgInfoList is non-null. Each cached copy under
            // ServerImagesDirectory plus the path is deleted, and a new loader is requested with
            // the unprefixed path.
            IDictionary res;
            ArrayList arList = new ArrayList();
            for (int n = 0; n < serverImgInfoList.Length; n++)
            {
                res = serverImgInfoList[n];

                string unEsc = WWW.UnEscapeURL(res["path"].ToString());
                string enc = ResourceManager.ServerImagesDirectory + "/" + unEsc;
                string loadUrl = unEsc;
                if (StorageCache.cache.Find(enc) != null)
                {
                    StorageCache.cache.Delete(enc);
                }

                string modified = res["modified"].ToString();
                IAssetLoader loder = ResourceManager.LoadImagesDownload(loadUrl, WWW.UnEscapeURL(modified), true);
                arList.Add(loder);
            }
            if (arList.Count == 0)
            {
                LoadObj = new IAssetLoader[0];
            }
            else
            {
                LoadObj = (IAssetLoader[])arList.ToArray(typeof(IAssetLoader));
            }
            InitilizeDownoadFinishedList(arList.Count);
            ResourceManager.IsBootDownloading = true;
            Loading.showNeko();
        }
        /// <summary>
        /// サーバー管理画像のダウンロード処理.
        /// </summary>
        private void ModeImageDataDownloadProcess()
        {
            // Seeded with the web and Unity item counts, so the image progress continues after
            // both earlier download modes.
            int count = 0;
            if (webResInfoList != null)
            {
                count += webResInfoList.Count;
            }
            if (unityResInfoList != null)
            {
                count += unityResInfoList.Length;
            }
            bool success = ProcessDownloadFromList(ref count);
            if (success)
            {
                FinishDownloadFromList();
                ResourceManager.IsBootDownloading = false;
                // 正常終了
                FinishDownload();
                Processes.Change(Modes.MODE_WAIT_TIME_TO_LOGIN, 0);
            }
            else
            {
                if (count > loadingCount)
                {
                    float tmpPercentage = (100f / GetDownloadResourceCount()) * (count - loadingCount) + percentRemainder;
                    int progress = (int)tmpPercentage;
                    if (progress > 0)
                    {
                        Loading.moveProgressIndicator(progress); // 95-100%：リソースダウンロード
                        loadingCount = count;
                        percentRemainder = tmpPercentage - progress;
                    }

                    int cnt = LOADER_RELEASE_COUNT;
                    if (count < GetDownloadResourceCount())
                    {
                        cnt = (int)((float)count / (float)GetDownloadResourceCount() * 100f);
                    }
                    Loading.SetStatusText("Download " + count + " / " + GetDownloadResourceCount() + " (" + (cnt) + "%)");
                }
            }
        }
#region Obsolate
        //Tips: Obsolate
        /// <summary>
        /// リストDL 開始処理.
        /// </summary>
        void ModeListDownloadStart()
        {
            // Requests the all-type list with a fixed listModified string, and the all-type cached
            // list when a cache exists.
            ConnectApiTitle.Init(ApiUrl.API_ID.RESOURCE_LIST_ALL, true, true);
            ConnectApiTitle.AddPostParam("resourceVersion", AppConfig.ResourceVersion.Replace(".", "_"));
            ConnectApiTitle.AddPostParam("listModified", "2012-03-19 10:20:51");

            if (StorageCache.cache != null)
            {
                string resList = makeResourceList(RESOURDE_ID_ALL);
                ConnectApiTitle.AddPostParam("resourceList", resList);
            }

            ConnectApiTitle.SetAlertDisplay(true);
            ConnectApiTitle.Start();
        }
        /// <summary>
        /// リストDL 処理.
        /// </summary>
        void ModeListDownloadProcess()
        {
            ConnectApiTitle.Process();

            if (ConnectApiTitle.IsDone)
            {
                if (ConnectApiTitle.State == ApiConnect.STATE_SUCCESS)
                {
                    string jsStr = ConnectApiTitle.ResponseJson;
                    IDictionary dict = (IDictionary)Json.Deserialize(jsStr);
                    int resultCode = JsonAccessor.TryGetValueJ(dict, "resultCode", 0);
                    if (resultCode == 1)
                    {
                        ///////////////////////////////
                        /// 不要になったキャッシュの削除
                        ///////////////////////////////
                        IList delList = (IList)dict["deletedList"];
                        if (delList.Count > 0)
                        {
                            string unEsc;
                            for (int n = 0; n < delList.Count; n++)
                            {
                                unEsc = WWW.UnEscapeURL(delList[n].ToString());
                                StorageCache.cache.Delete(unEsc);
                            }
                        }

                        ///////////////////////////////
                        /// ダウンロードが必要なリスト情報の取り出し
                        ///////////////////////////////
                        IList resList = (IList)dict["resourceList"];
                        if (resList.Count > 0)
                        {
                            // Results of this all-type request are kept in serverImgInfoList and
                            // then flow through ModeStartDownload again.
                            serverImgInfoList = new IDictionary[resList.Count];
                            resList.CopyTo(serverImgInfoList, 0);
                            foreach (IDictionary res in serverImgInfoList)
                            {
                                string unEsc = WWW.UnEscapeURL(res["path"].ToString());
                                string hashstr = string.Empty;
                                if (res.Contains("md5"))
                                {
                                    hashstr = res["md5"].ToString();
                                    ResourceManager.AddHash(unEsc, hashstr);
                                }
                            }
                        }
                        else
                        {
                            serverImgInfoList = null;
                        }

                        lm.CloseIndicator("ModeImageListDownloadProcess");
                        Processes.Change(Modes.MODE_START_DOWNLOAD, 0);
                    }
                    else
                    {
                        // レスポンス異常
                        Processes.Change(Modes.MODE_ERROR, 0);
                    }
                }
                else
                {
                    // 通信エラーキャンセル
                    Processes.Change(Modes.MODE_ERROR, 0);
                }
            }
        }
        /// <summary>
        /// リストから読み込み一括ダウンロードスタート
        /// </summary>
        void ModeDataDownloadStart()
        {
            // Deletes the cache entry for each listed image before creating its loader. Unlike the
            // newer image start, it does not size downloadFinishedList, and its process step does
            // not read it.
            IDictionary res;
            ArrayList arList = new ArrayList();
            for (int n = 0; n < serverImgInfoList.Length; n++)
            {
                res = serverImgInfoList[n];

                string unEsc = WWW.UnEscapeURL(res["path"].ToString());
                string enc = ResourceManager.ServerImagesDirectory + "/" + unEsc;
                string loadUrl = unEsc;
                // ダウンロードしたいアセットの強制ダウンロードの為のハッシュキー削除
                if (StorageCache.cache.Find(enc) != null)
                {
                    StorageCache.cache.Delete(enc);
                }

                // ダウンロードしたいアセットの展開を行い、リストに繋げる
                string modified = res["modified"].ToString();
                IAssetLoader loder = ResourceManager.LoadImagesDownload(loadUrl, WWW.UnEscapeURL(modified), true);
                arList.Add(loder);
            }
            if (arList.Count == 0)
            {
                LoadObj = new IAssetLoader[0];
            }
            else
            {
                LoadObj = (IAssetLoader[])arList.ToArray(typeof(IAssetLoader));
            }
            ResourceManager.IsBootDownloading = true;

            Loading.showNeko();
        }
        /// <summary>
        /// リストから読み込み一括ダウンロード処理
        /// </summary>
        void ModeDataDownloadProcess()
        {
            int count = 0;
            if (webResInfoList != null)
            {
                count += webResInfoList.Count;
            }
            if (unityResInfoList != null)
            {
                count += unityResInfoList.Length;
            }
            // ダウンロード状態の取得
            bool isDone = true;
            // Polls every loader directly each frame, counting all the finished ones. The per-slot
            // finished flags and the batch release are not used here.
            for (int n = 0; n < LoadObj.Length; n++)
            {
                IAssetLoader loder = LoadObj[n];
                if (!loder.IsDone)
                {
                    isDone = false;
                }
                else
                {
                    count++;
                }
            }

            if (isDone)// 完了時に行う処理
            {
                // Every loader is released only after all of them have finished, and then the
                // array is dropped.
                foreach (IAssetLoader ass in LoadObj)
                {
                    ResourceManager.RemoveActiveAssetLoader(ass, false);
                }
                LoadObj = null;
                ResourceManager.IsBootDownloading = false;

                FinishDownload();

                Processes.Change(Modes.MODE_WAIT_TIME_TO_LOGIN, 0);                // 正常終了！
            }
            else
            {
                if (count > loadingCount)
                {
                    float tmpPercentage = (100f / GetDownloadResourceCount()) * (count - loadingCount) + percentRemainder;
                    int progress = (int)tmpPercentage;
                    if (progress > 0)
                    {
                        Loading.moveProgressIndicator(progress); // 95-100%：リソースダウンロード
                        loadingCount = count;
                        percentRemainder = tmpPercentage - progress;
                    }

                    int cnt = LOADER_RELEASE_COUNT;
                    if (count < GetDownloadResourceCount())
                    {
                        cnt = (int)((float)count / (float)GetDownloadResourceCount() * 100f);
                    }
                    Loading.SetStatusText("Download " + count + " / " + GetDownloadResourceCount() + " (" + (cnt) + "%)");
                }
            }
        }
#endregion

        private void ModeWaitTimeToLoginStart()
        {
            // Example: starting at 5, the process step counts down through 4, 3, 2, 1 and 0. On
            // the fifth frame it closes the loading screen and starts login.
            WaitFrame = WAIT_TIME_REFRESH;
        }
        private void ModeWaitTimeToLoginProcess()
        {
            // Once WaitFrame is 0 this step does nothing, so the mode change happens only once.
            if (WaitFrame > 0)
            {
                WaitFrame--;
                if (WaitFrame <= 0)
                {
                    Loading.end();
                    Processes.Change(Modes.MODE_LOGIN, 0);
                    WaitFrame = 0;
                }
            }
        }

        private void ModeErrorStart()
        {
            // Hands control to the network error scene. The error process step is empty, so this
            // scene stays idle afterwards.
            lm.ChangeSceneNetworkError(string.Empty, null);
        }
        private void ModeErrorProcess()
        {
        }

        private void ModeExit()
        {
        }

        /// <summary>
        /// ゲーム起動をサーバーに報告する処理
        /// </summary>
        private void ModeGameStart()
        {
            // The boot time is recorded when the report starts, before the server has answered.
            GameSetting.LastBootTime = DateTime.Now;
            ConnectApiTitle.Init(ApiUrl.API_ID.START_GAME, true, true);
            ConnectApiTitle.SetAlertDisplay(true);
            ConnectApiTitle.Start();
        }
        private void ModeGameProcess()
        {
            ConnectApiTitle.Process();
            if (ConnectApiTitle.IsDone)
            {
                // dict stays null both on a failed request and on a response that is not a JSON
                // object. Both cases go to the error scene.
                IDictionary dict = null;
                if (ConnectApiTitle.State == ApiConnect.STATE_SUCCESS)
                {
                    dict = Json.Deserialize(ConnectApiTitle.ResponseJson) as IDictionary;
                }
                if (dict == null)
                {
                    // 通信エラー
                    Processes.Change(Modes.MODE_ERROR, 0);
                    return;
                }

                // Shared player data is updated only when the response carries avatarInfo.
                if (dict.Contains("avatarInfo"))
                {
                    GameVariables.updateSharedPlayer(dict, 0);
                }

                // インジケータを非表示
                lm.CloseIndicator("[SceneTitle] ModeGameProcess");

                // 起動時にページが指定されているなら開く
                if (!string.IsNullOrEmpty(bootPageUrl) && GameVariables.IsFirstBootPage)
                {
                    Processes.Change(Modes.MODE_BOOT_INFO_PAGE, 0);
                }
                else
                {
                    // マイページへ
                    Processes.Change(Modes.MODE_EXIT, 0);
                    // Parks the state machine in MODE_EXIT before switching to my page, the same
                    // order as in ModeLoginProcess.
                    Gui.LayoutManager.GetInstance().ChangeSceneMypage();
                }
            }
        }

        /// <summary>
        /// 起動時ページ開始.
        /// </summary>
        private void ModeBootInfoPageStart()
        {
            // Resets the close flag, then opens layout 4 with the resolved boot page URL plus
            // "?account=1" when saved account data was found, or "?account=0" otherwise.
            isCloseBootPage = false;
            string account = "?account=";
            if (ExistsAccountData)
            {
                account += "1";
            }
            else
            {
                account += "0";
            }
            lm.OpenLayout(4, Web.LayoutUrl.GetUrl(bootPageUrl) + account, false, null);
            lm.OpenIndicator();
        }

        /// <summary>
        /// 起動時ページ処理
        /// </summary>
        private void ModeBootInfoPageProcess()
        {
            // Nothing happens until every layout has finished loading. Only then is the indicator
            // closed and the close flag checked.
            if (lm.IsLoadFinishedAll())
            {
                if (lm.IsIndicatorVisibility())
                {
                    lm.CloseIndicator("ModeBootInfoPageProcess");
                }

                if (isCloseBootPage)
                {
                    // 閉じようとしてるならレイアウトを移動させて終了.
                    GameVariables.IsFirstBootPage = false;
                    isCloseBootPage = false;
                    if (!lm.IsTutorial())
                    {
                        lm.ChangeSceneMypage();
                    }
                    else
                    {
                        lm.ChangeTutorialContinue();
                    }
                    // シーン終了.
                    Processes.Change(Modes.MODE_EXIT, 0);
                }
            }
        }

        /// <summary>
        /// ダウンロード対象のリストを数える.
        /// </summary>
        private int GetDownloadResourceCount() {
            // Total count of the web, Unity and image items that will be downloaded, with null
            // lists counted as 0. Progress math in every download mode divides by this total.
            int count = 0;
            if (webResInfoList != null)
            {
                count += webResInfoList.Count;
            }
            if (unityResInfoList != null)
            {
                count += unityResInfoList.Length;
            }
            if (serverImgInfoList != null)
            {
                count += serverImgInfoList.Length;
            }
            return count;
        }

        /// <summary>
        /// 起動時にダウンロードが必要なUnityファイルかを判定する.
        /// </summary>
        private bool IsBootDownloadUnityFile(IDictionary res)
        {
            // A Unity entry must start with the running version in underscore form and contain
            // this platform's folder. It then qualifies if its load URL starts with any boot-list
            // entry or if it is already cached, so cached bundles are refreshed even when not in
            // the boot list.
            string unEsc = WWW.UnEscapeURL(res["path"].ToString());

            // Unityバージョン一致チェック
            bool checkUnityVer = unEsc.StartsWith(Application.unityVersion.Replace(".", "_"));
            if (!checkUnityVer)
            {
                return false;
            }

            // プラットフォーム一致チェック
            if (!IsSamePlatformFromListPath(unEsc))
            {
                return false;
            }

            string cacheKey = GetCacheKeyNameFromListPath(unEsc);
            string loadUrl = GetLoadUrlFromListPath(unEsc);

            // 起動時DLリストの取得.
            if (bootUnityNameList == null)
            {
                // AssetBundle名のみが記載されているリストは、キャッシュと非キャッシュのパス互換シフト対策用.
                TextAsset ta = Resources.Load("text/boot-unity-list") as TextAsset;
                // The boot list is parsed once from a bundled JSON text asset and reused for later
                // entries.
                bootUnityNameList = Json.Deserialize(ta.text) as IList;
            }

            // ダウンロードリストに含まれるかを判定.
            bool isContainList = false;
            // Prefix match: an index of 0 means the load URL starts with the query. For example,
            // the query "ui/" matches "ui/a" but not "x/ui/a".
            foreach (string query in bootUnityNameList) {
                if (0 == loadUrl.IndexOf(query)) {
                    isContainList = true;
                    break;
                }
            }

            // キャッシュ登録されているかを判定.
            if (!isContainList && StorageCache.cache.Find(cacheKey) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 起動時にダウンロードが必要なWebファイルかを判定する.
        /// </summary>
        private bool IsBootDownloadWebFile(IDictionary res)
        {
            // Every path is downloaded unless it starts with an exclusion prefix and is not yet
            // cached. Excluded files that are already cached are still updated.
            string unEsc = WWW.UnEscapeURL(res["path"].ToString());

            // 起動時DLリストの取得.
            if (bootWebExclusionList == null)
            {
                // ダウンロードリストに含まれるかを除外リストが記載されている。
                TextAsset ta = Resources.Load("text/boot-web-exclusion-list") as TextAsset;
                bootWebExclusionList = Json.Deserialize(ta.text) as IList;
            }

            // ダウンロードリストに除外リストに含まれるかを判定.
            foreach (string query in bootWebExclusionList) {
                if (0 == unEsc.IndexOf(query)) {
                    if (StorageCache.cache.Find(unEsc) == null) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 各種ファイルのダウンロード完了を演出する.
        /// </summary>
        private void FinishDownload()
        {
            // Moves the bar by the full 100 and shows the final text, then reloads the
            // localization dictionary now that the downloaded files are in place.
            Loading.moveProgressIndicator(LOADER_RELEASE_COUNT); // 95-100%：リソースダウンロード
            Loading.SetStatusText("Download 100%");
            Localize.ReloadDictionary();
        }

        private void LoadBootSeverImageList()
        {
            // Loaded only once per object, because bootImageNameList persists across Init calls.
            if (bootImageNameList == null)
            {
                // 起動時にダウンロードするサーバー画像のリストが記載されている。
                TextAsset ta = Resources.Load("text/boot-image-list") as TextAsset;
                bootImageNameList = Json.Deserialize(ta.text) as IList;
            }
        }

        private List<string> GetBootServerImageList(IList<FileInfo> fileList)
        {
            // A boot image counts as present if its name appears anywhere inside a cached file
            // name. For example, "a.png" is found in "D/a.png". A null fileList makes every boot
            // image count as missing.
            List<string> resultList = new List<string>();
            foreach (object res in bootImageNameList)
            {
                string target = res.ToString();
                bool fileExist = false;
                if (fileList != null)
                {
                    foreach (FileInfo info in fileList)
                    {
                        if (info.Name.IndexOf(target) != -1)
                        {
                            fileExist = true;
                            break;
                        }
                    }
                }
                if (!fileExist)
                {
                    resultList.Add(target);
                }
            }
            return resultList;
        }

        /// <summary>
        /// リストから取得したパスが、プラットフォーム固有のものであれば識別する.
        /// </summary>
        private bool IsSamePlatformFromListPath(string unEsc)
        {
            // Only iPhone and Android look for the platform folder. On other platforms the index
            // stays -1 and the answer is always false. On those two, any occurrence of the folder
            // name in the path counts as a match.
            string platform = string.Empty;
            int bundleCheckIndex = -1;
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                platform = AppConfig.GetPlatformFolderName();
                bundleCheckIndex = unEsc.LastIndexOf(platform);
            }
            if (bundleCheckIndex == -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 一時ダウンロードリストのロード完了処理.
        /// </summary>
        private bool ProcessDownloadFromList(ref int count)
        {
            // Slots finished on an earlier frame are counted and gathered for release, and slots
            // that finish now are only marked. isDone is therefore true once every loader is done,
            // and an empty LoadObj returns true at once. downloadFinishedList must be as long as
            // LoadObj.
            bool isDone = true;
            releaseLoderDic.Clear();
            for (int n = 0; n < LoadObj.Length; n++)
            {
                if (!IsDownloadFinished(n))
                {
                    IAssetLoader loder = LoadObj[n];
                    if (loder.IsDone)
                    {
                        SetDownloadFinished(n, true);
                    }
                    else
                    {
                        isDone = false;
                    }
                }
                else
                {
                    // Released slots are already null. They stay marked finished and are still
                    // counted, but they are not added again.
                    if (LoadObj[n] != null)
                    {
                        releaseLoderDic.Add(n, LoadObj[n]);
                    }
                    count++;
                }
            }

            // 一定数以上のローダーの解放.
            if (releaseLoderDic.Count >= LOADER_RELEASE_COUNT) {
                foreach (KeyValuePair<int, IAssetLoader> kv in releaseLoderDic) {
                    ResourceManager.RemoveActiveAssetLoader(kv.Value, false);
                    LoadObj[kv.Key] = null;
                }
                Resources.UnloadUnusedAssets();
            }

            return isDone;
        }

        /// <summary>
        /// 一時ダウンロードリストの解放.
        /// </summary>
        private void FinishDownloadFromList()
        {
            // Releases the loaders not freed in batches, skipping null slots, and drops the array.
            // LoadObj is null until the next download start rebuilds it.
            foreach (IAssetLoader ass in LoadObj)
            {
                if (ass != null)
                {
                    ResourceManager.RemoveActiveAssetLoader(ass, false);
                }
            }
            LoadObj = null;
        }

        /// <summary>
        /// Creates one false flag per loader slot, clearing the flags of the previous download
        /// mode.
        /// </summary>
        private void InitilizeDownoadFinishedList(int count)
        {
            downloadFinishedList.Clear();
            for (int n = 0; n < count; n++)
            {
                downloadFinishedList.Add(false);
            }
        }
        private void SetDownloadFinished(int index, bool isFinished)
        {
            downloadFinishedList[index] = isFinished;
        }
        private bool IsDownloadFinished(int index)
        {
            return downloadFinishedList[index];
        }

        /// <summary>
        /// Returns the part of the path after the last platform folder and its slash. Example:
        /// "v/plat/ui/a.unity3d" with folder "plat" gives index 2+4+1 = 7, so "ui/a.unity3d". On
        /// other platforms -1+0+1 = 0, so the whole path is returned.
        /// </summary>
        private string GetCacheKeyNameFromListPath(string unEsc)
        {
            string cacheKey;
            string platform = string.Empty;
            int bundleCheckIndex = -1;
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                platform = AppConfig.GetPlatformFolderName();
                bundleCheckIndex = unEsc.LastIndexOf(platform);
            }
            bundleCheckIndex += platform.Length + 1;
            cacheKey = unEsc.Substring(bundleCheckIndex, unEsc.Length - bundleCheckIndex);

            return cacheKey;
        }

        private string GetLoadUrlFromListPath(string unEsc)
        {
            string cacheKey = GetCacheKeyNameFromListPath(unEsc);
            // Every occurrence of the asset bundle extension is removed from the cache key. If
            // that extension is ".unity3d", for example, "ui/a.unity3d" becomes "ui/a".
            string loadUrl = cacheKey.Replace(AppConfig.AssetBundleExtension, string.Empty);

            return loadUrl;
        }

    }

}
