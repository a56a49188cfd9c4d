/*
 * Runs an event scene where the player spends a HaveElemental balance on a pet monster, which is
 * shown as a 3D model in front of a map background, with a web layout and a UI prefab around it.
 * Every mode is driven by a ProcessStateTransition over Modes. OnProcess steps it once per frame:
 * a mode's start handler runs on entry, and its process handler polls until it calls Change. The
 * usual path is init, status request, asset loading, home, then give, level-up, monster change and
 * commit. Giving changes request.Result on the device, and the commit sends the total in
 * giveElementalCount. SyncApiResult then compares ResultOld with Result to pick the next mode.
 * Destory releases what Init and the loading modes created.
 */
namespace Torteza.ea
{
    using System.Collections.Generic;
    using Gui;
    using Resource;
    using Resource.AssetLoader;
    using Scene;
    using UnityEngine;
    using Web;

    public class SceneEventPetShow : SceneEaBase
    {
        /// <summary>
        /// Number of MODE_GIVE frames a press must outlast to count as a hold. A release while
        /// delayFrame is still above zero is treated as a tap that gives exactly one.
        /// </summary>
        private const int DELAY_FRAME_DEFAULT = 5;

        /// <summary>
        /// Sub-steps of MODE_CHANGE_MONSTER, walked in the order FadeOut, Loading, FadeIn, then
        /// back to None.
        /// </summary>
        private enum ChangeMonsterStatus
        {
            None,
            FadeOut,
            Loading,
            FadeIn
        }

        private enum Modes
        {
            MODE_INIT = 0,
            MODE_FIRST_API,
            MODE_OPEN_LAYOUT_WITH_LOAD_MONSTER,
            MODE_OPEN_LAYOUT_WITH_SETUP_MODEL,
            MODE_HOME,
            MODE_GIVE,
            MODE_LEVEL_UP,
            MODE_CHANGE_MONSTER,
            MODE_COMMIT_API,
            MODE_OPEN_SUBMAIN,
            MODE_UPDATE_API,
            MODE_ERROR,
            MODE_EXIT
        }

        public Gui.LayoutManager lm = LayoutManager.GetInstance();
        /// <summary>
        /// One request object serves the first status call, the commits and the later status
        /// updates. Its Result is also edited locally by GiveElementalToMonster before any commit.
        /// </summary>
        private EventPetRequest request = new EventPetRequest();
        /// <summary>
        /// Countdown that MODE_GIVE uses to tell a tap from a hold. It is reset to
        /// DELAY_FRAME_DEFAULT only when the give parameters are not locked.
        /// </summary>
        private int delayFrame = DELAY_FRAME_DEFAULT;
        private string EventId;

        EventPetObject petObj;
        /// <summary>
        /// Set once the downloaded monster bundles are released and petObj has started loading, so
        /// that step runs only once.
        /// </summary>
        private bool isDoneLoadModel = false;
        /// <summary>
        /// Set once CreateMonster has run. Together with isDoneMap it gates the move to MODE_HOME.
        /// </summary>
        private bool isDoneMonster = false;
        /// <summary>
        /// Asset paths of monster models missing from the storage cache. A non-empty list sends
        /// loading through the download path.
        /// </summary>
        private List<string> haveNotModelNameList = new List<string>();
        private List<IAssetLoader> monsterAssetLoaderList = new List<IAssetLoader>();

        private IAssetLoader mapLoader;
        private AssetBundle mapAssetBundle;
        private bool isDoneMap = false;

        private GameObject uiObj;
        private PetShowUIScript uiScript;

        private GameObject effectObj;
        private PetEffectControlScript effectScript;

        /// <summary>
        /// Row index into countSpeedData, derived from pressCount.
        /// </summary>
        private int pressLevel;
        /// <summary>
        /// Frames of holding that passed the hold check; they drive the speed ramp.
        /// </summary>
        private int pressCount;
        /// <summary>
        /// Total given since the last give reset; this amount is sent with the commit.
        /// </summary>
        private int giveElementalCount;

        /// <summary>
        /// Set before moving to MODE_LEVEL_UP, so that coming back to MODE_GIVE keeps the counters
        /// and delay instead of restarting the press. ModeGiveStart clears it after honouring it
        /// once.
        /// </summary>
        private bool isLockedGiveParam = false;

        private ChangeMonsterStatus changeMonsterStatus;
        /// <summary>
        /// Level snapshots written by GiveElementalToMonster or SyncApiResult. ModeLevelUpProcess
        /// compares the growth pair to decide whether the model must be swapped.
        /// </summary>
        private int oldMonsterLevel;
        private int oldGrowthLevel;
        private int currentMonsterLevel;
        private int currentGrowthLevel;

        /// <summary>
        /// Set when a give ends with HaveElemental at zero; cleared only in OnReleaseLimitPlate.
        /// </summary>
        private bool isPressedEmpty = false;

        private Torteza.Scene.ProcessStateTransition<Modes> Processes;

        /// <summary>
        /// Each row is {frame interval, amount}: while holding, a frame whose pressCount is a
        /// multiple of the interval gives that amount. The rows speed up from one point every four
        /// frames to 1024 points every frame, and GetGiveElementalCount moves down one row every 30
        /// counted frames.
        /// </summary>
        private static int[][] countSpeedData =
        {
            new int[]{4, 1},
            new int[]{3, 1},
            new int[]{3, 1},
            new int[]{2, 1},
            new int[]{1, 1},
            new int[]{1, 2},
            new int[]{1, 4},
            new int[]{1, 8},
            new int[]{1, 32},
            new int[]{1, 64},
            new int[]{1, 128},
            new int[]{1, 256},
            new int[]{1, 512},
            new int[]{1, 1024},
        };

        /// <summary>
        /// Both start and resume rebuild the state machine and camera setup through Init.
        /// </summary>
        public override void OnStart()
        {
            Init();
        }

        public override void OnResume()
        {
            Init();
        }

        public override void OnSuspend()
        {
        }

        public override void OnEnd()
        {
            Destory();
        }

        public override void OnProcess()
        {
            Processes.Process();
        }

        public override void OnDraw()
        {
        }

        /// <summary>
        /// Clears the load flags and drops any previous pet. It then registers each mode's handlers
        /// (MODE_OPEN_SUBMAIN has only a process handler) and enters MODE_INIT. EventId is read
        /// here, before any Process call can reach MODE_FIRST_API, whose request needs it.
        /// </summary>
        private void Init()
        {
            isDoneLoadModel = false;
            isDoneMonster = false;
            isDoneMap = false;
            if (petObj != null)
            {
                petObj.Destroy();
                petObj = null;
            }

            Processes = new Torteza.Scene.ProcessStateTransition<Modes>();
            Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
            Processes.Add(Modes.MODE_FIRST_API, ModeFirstApiStart, ModeFirstApiProcess);
            Processes.Add(Modes.MODE_OPEN_LAYOUT_WITH_LOAD_MONSTER, ModeOpenLayoutWithLoadMonsterStart, ModeOpenLayoutWithLoadMonsterProcess);
            Processes.Add(Modes.MODE_OPEN_LAYOUT_WITH_SETUP_MODEL, ModeOpenLayoutWithSetupModelStart, ModeOpenLayoutWithModelSetupProcess);
            Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);
            Processes.Add(Modes.MODE_GIVE, ModeGiveStart, ModeGiveProcess, ModeGiveEnd);
            Processes.Add(Modes.MODE_LEVEL_UP, ModeLevelUpStart, ModeLevelUpProcess);
            Processes.Add(Modes.MODE_CHANGE_MONSTER, ModeChangeMonsterStart, ModeChangeMonsterProcess);
            Processes.Add(Modes.MODE_COMMIT_API, ModeCommitApiStart, ModeCommitApiProcess);
            Processes.Add(Modes.MODE_OPEN_SUBMAIN, ModeOpenSubMainProcess);
            Processes.Add(Modes.MODE_UPDATE_API, ModeUpdateApiStart, ModeUpdateApiProcess);
            Processes.Add(Modes.MODE_ERROR, ModeErrorStart, ModeErrorProcess);
            Processes.Change(Modes.MODE_INIT);

            // カメラ移動
            GameVariables.cameraManager.backupFov();
            // backupFov comes first so that Destory's revertFov can restore the field of view that
            // was in use before the 60 set here.
            Camera.main.transform.position = new Vector3(0, 0, -300);
            GameVariables.cameraManager.setFov(60, true);

            EventId = GetReceiveParam("eventId") as string;
            InitializeCamera();
        }

        /// <summary>
        /// Undoes Init and the loading modes. It restores the fov and destroys the pet, then
        /// removes a map loader still pending (CreateMap nulls it once it has run) and unloads the
        /// map bundle. It destroys the UI and effect objects, which CreateUI and CreateEffects
        /// would otherwise find by name and reuse, and puts the ortho camera back.
        /// </summary>
        private void Destory()
        {
            GameVariables.cameraManager.revertFov();

            EventId = null;
            if (petObj != null)
            {
                petObj.Destroy();
                petObj = null;
            }

            if (mapLoader != null)
            {
                ResourceManager.RemoveActiveAssetLoader(mapLoader);
                mapLoader = null;
            }
            if (mapAssetBundle != null)
            {
                ResourceManager.UnuseAssetBundleWithUnload(mapAssetBundle, string.Empty);
                mapAssetBundle = null;
            }

            if (uiObj != null)
            {
                GameObject.Destroy(uiObj);
                uiObj = null;
                uiScript = null;
            }

            if (effectObj != null)
            {
                GameObject.Destroy(effectObj);
                effectObj = null;
                effectScript = null;
            }

            ResetCamera();
        }

        private void ModeInitStart()
        {
        }

        /// <summary>
        /// MODE_INIT only forwards to the first status request on its first process call.
        /// </summary>
        private void ModeInitProcess()
        {
            Processes.Change(Modes.MODE_FIRST_API);
        }

        private void ModeInitEnd()
        {
        }

        /// <summary>
        /// Asks for the "top" status and shows the indicator. One of the open-layout modes closes
        /// it when loading completes.
        /// </summary>
        private void ModeFirstApiStart()
        {
            request.ExecuteStatus(this.EventId, "top");
            lm.OpenIndicator();
        }

        /// <summary>
        /// Polls the request. An error goes to MODE_ERROR. An intercepting response runs its app
        /// command if there is one. Otherwise a layout type of 1 changes to the webmain scene and
        /// any other value except -1 opens that layout; in these cases the mode itself is left
        /// unchanged. An intercept with neither a command nor a layout is an error.
        /// </summary>
        private void ModeFirstApiProcess()
        {
            request.Process();
            if (request.IsError == true)
            {
                Processes.Change(Modes.MODE_ERROR);
            }
            else if (request.IsDone == true)
            {
                if (request.HasIntercept == true)
                {
                    if (string.IsNullOrEmpty(request.InterceptCommand) == false)
                    {
                        LayoutManager.ExecuteAppCommand(request.InterceptCommand);
                    }
                    else if (request.InterceptLayoutType != -1)
                    {
                        if (request.InterceptLayoutType == 1)
                        {
                            lm.ChangeSceneWebmain(request.InterceptUrl);
                        }
                        else
                        {
                            lm.OpenLayout(request.InterceptLayoutType, request.InterceptUrl);
                        }
                    }
                    else
                    {
                        Processes.Change(Modes.MODE_ERROR);
                    }
                }
                else
                {
                    // With no intercept, any uncached model sends loading through the download
                    // path first; otherwise the model is built straight away.
                    GetCacheNotMonsterModelFileNames(ref haveNotModelNameList);
                    if (haveNotModelNameList.Count > 0)
                    {
                        Processes.Change(Modes.MODE_OPEN_LAYOUT_WITH_LOAD_MONSTER);
                    }
                    else
                    {
                        Processes.Change(Modes.MODE_OPEN_LAYOUT_WITH_SETUP_MODEL);
                    }
                }
            }
        }

        /// <summary>
        /// Download path: opens the web view, UI and effects, then starts one cache-or-download
        /// loader per missing model plus one for the map. The HTTP parallel count goes up to 3 here
        /// and back to 1 once everything is ready.
        /// </summary>
        private void ModeOpenLayoutWithLoadMonsterStart()
        {
            OpenWebView();

            CreateUI();
            CreateEffects();

            for (int i = 0; i < haveNotModelNameList.Count; i++)
            {
                IAssetLoader loader = ResourceManager.LoadAssetCacheOrDownload(haveNotModelNameList[i].ToString());
                monsterAssetLoaderList.Add(loader);
            }

            mapLoader = ResourceManager.LoadAssetCacheOrDownload("textures/event/pet/farm");

            /* 事前get対応のためHTTPライブラリの並行処理数を調整 */
            Torteza.Net.Http.SetParallelCount(3);
        }

        /// <summary>
        /// Advances three independent tracks each frame: monster bundles then model, map, and
        /// layout manager. An error on any bundle leaves for MODE_ERROR at once. When every loader
        /// is done, they are all removed and unused assets are unloaded. petObj is then built from
        /// PetInfos indexed by the growth level, so that level must be a valid index. Home is
        /// entered only when layouts, monster and map are all finished.
        /// </summary>
        private void ModeOpenLayoutWithLoadMonsterProcess()
        {
            if (isDoneMonster == false)
            {
                if (isDoneLoadModel == false)
                {
                    bool allDownload = true;
                    for (int i = 0; i < monsterAssetLoaderList.Count; i++)
                    {
                        IAssetLoader loader = monsterAssetLoaderList[i];
                        if (loader.IsError == true)
                        {
                            Processes.Change(Modes.MODE_ERROR);
                            return;
                        }
                        if ((loader.IsDone == false) ||
                            (loader.IsError == true))
                        {
                            allDownload = false;
                        }
                    }

                    if (allDownload == true)
                    {
                        for (int i = 0; i < monsterAssetLoaderList.Count; i++)
                        {
                            IAssetLoader loader = monsterAssetLoaderList[i];
                            ResourceManager.RemoveActiveAssetLoader(loader);
                        }
                        monsterAssetLoaderList.Clear();
                        Resources.UnloadUnusedAssets();

                        //アセットバンドル終わり
                        int growthLevel = request.Result.Monster.GetGrowthLevel();
                        int currentLevel = request.Result.Monster.GetCurrentLevel();
                        petObj = new EventPetObject(request.Result.Monster.PetInfos[growthLevel], currentLevel, "pet");
                        petObj.LoadASync();
                        isDoneLoadModel = true;
                    }
                }
                else
                {
                    if (petObj.IsLoadDone() == true)
                    {
                        CreateMonster();
                        isDoneMonster = true;
                    }
                }
            }

            // The map track runs alongside the monster track and does not wait for it.
            if ((isDoneMap == false) &&
                (mapLoader.IsDone == true))
            {
                CreateMap();
                isDoneMap = true;
            }

            if ((lm.IsLoadFinishedAll() == true) &&
                (isDoneMonster == true) &&
                (isDoneMap == true))
            {
                UpdateEffectScaleHeight();

                /* 事前get対応のためHTTPライブラリの並行処理数を戻す */
                Torteza.Net.Http.SetParallelCount(1);

                lm.CloseIndicator("[SceneEventPetTop] ModeOpenLayoutWithModelProcess");
                Processes.Change(Modes.MODE_HOME);
            }
        }

        /// <summary>
        /// Cached path: same setup as the download path, but the pet starts loading at once and the
        /// HTTP parallel count is left alone.
        /// </summary>
        private void ModeOpenLayoutWithSetupModelStart()
        {
            OpenWebView();

            CreateUI();
            CreateEffects();

            int growthLevel = request.Result.Monster.GetGrowthLevel();
            int currentLevel = request.Result.Monster.GetCurrentLevel();
            petObj = new EventPetObject(request.Result.Monster.PetInfos[growthLevel], currentLevel, "pet");
            petObj.LoadASync();

            mapLoader = ResourceManager.LoadAssetCacheOrDownload("textures/event/pet/farm");
        }

        /// <summary>
        /// Same finishing rules as the download path, without the bundle stage.
        /// </summary>
        private void ModeOpenLayoutWithModelSetupProcess()
        {
            if ((isDoneMonster == false) &&
                (petObj.IsLoadDone() == true))
            {
                CreateMonster();
                isDoneMonster = true;
            }

            if ((isDoneMap == false) &&
                (mapLoader.IsDone == true))
            {
                CreateMap();
                isDoneMap = true;
            }

            if ((lm.IsLoadFinishedAll() == true) &&
                (isDoneMonster == true) &&
                (isDoneMap == true))
            {
                UpdateEffectScaleHeight();

                lm.CloseIndicator("[SceneEventPetTop] ModeOpenLayoutWithModelProcess");
                Processes.Change(Modes.MODE_HOME);
            }
        }

        /// <summary>
        /// Back navigation is enabled only while in home; ModeHomeEnd turns it off on leaving.
        /// </summary>
        private void ModeHomeStart()
        {
            lm.ResetFade();
            SetEnabledBackScene(true);
        }

        /// <summary>
        /// Holding the elemental button enters giving. Otherwise, a touch on the pet plays one of
        /// two reaction motions.
        /// </summary>
        private void ModeHomeProcess()
        {
            if (uiScript.IsPressedElemental() == true)
            {
                Processes.Change(Modes.MODE_GIVE);
            }
            else
            {
                bool touchPet = IsTouchPet();
                if (touchPet == true)
                {
                    PlayRandomTouchMotionForPet();
                }
            }
        }

        private void ModeHomeEnd()
        {
            SetEnabledBackScene(false);
        }

        /// <summary>
        /// A fresh press resets the ramp, the total and the countdown, and shows the pop-up. A
        /// locked return from level-up keeps them, and the lock is then cleared.
        /// </summary>
        private void ModeGiveStart()
        {
            if (isLockedGiveParam == false)
            {
                pressCount = 0;
                pressLevel = 0;
                giveElementalCount = 0;
                delayFrame = DELAY_FRAME_DEFAULT;
                uiScript.SetVisiblePopElemental(true);
            }
            isLockedGiveParam = false;
        }

        /// <summary>
        /// Each call first counts delayFrame down. A release, or an empty balance, while it is
        /// still above zero is a tap: one point is given, then the mode moves to MODE_LEVEL_UP on a
        /// level rise, otherwise to MODE_COMMIT_API, or home if nothing was left. A release after
        /// the countdown commits what the hold gave. For example, a press released on the third
        /// call still has delayFrame 2 and gives one point.
        /// </summary>
        private void ModeGiveProcess()
        {
            if (delayFrame > 0)
            {
                delayFrame--;
            }

            if ((uiScript.IsPressedElemental() == false) ||
                (request.Result.Player.HaveElemental == 0))
            {
                uiScript.ResetPressedElemental();
                uiScript.SetVisiblePopElemental(false);

                if (delayFrame > 0)
                {
                    if (request.Result.Player.HaveElemental > 0)
                    {
                        bool result = false;
                        result = result || GiveElementalToMonster(1);

                        effectScript.PlayGiveEffect();

                        if (result == true)
                        {
                            isLockedGiveParam = true;
                            // With delayFrame at 0, returning here after the level-up routes a
                            // release to the commit branch instead of giving another tap point.
                            delayFrame = 0;
                            Processes.Change(Modes.MODE_LEVEL_UP);
                        }
                        else
                        {
                            Processes.Change(Modes.MODE_COMMIT_API);
                        }
                    }
                    else
                    {
                        Processes.Change(Modes.MODE_HOME);
                    }
                }
                else
                {
                    Processes.Change(Modes.MODE_COMMIT_API);
                }

                // Records that the balance ran out; the limit-plate release handler later clears
                // it.
                if (request.Result.Player.HaveElemental == 0)
                {
                    isPressedEmpty = true;
                }
            }
            else
            {
                // Hold branch. pressCount grows only on frames that pass this check, so the speed
                // ramp pauses while a level-up animation plays.
                if ((delayFrame <= 0) &&
                    (uiScript.IsPlayingLevelUp() == false))
                {
                    bool result = false;

                    int count = GetGiveElementalCount();
                    if (count > 0)
                    {
                        result = result || GiveElementalToMonster(count);
                        effectScript.PlayGiveEffect();
                    }

                    // On a level rise the counters are locked so the ramp resumes where it stopped
                    // after MODE_LEVEL_UP. pressCount still increments on this frame.
                    if (result == true)
                    {
                        isLockedGiveParam = true;
                        Processes.Change(Modes.MODE_LEVEL_UP);
                    }

                    pressCount++;
                }
            }
        }

        private void ModeGiveEnd()
        {
        }

        private void ModeLevelUpStart()
        {
            uiScript.ShowLevelUp();
        }

        /// <summary>
        /// Waits for the level-up animation. A growth rise swaps the model; otherwise the pet is
        /// rescaled for its new level, the effects are resized, and giving resumes.
        /// </summary>
        private void ModeLevelUpProcess()
        {
            if (uiScript.IsPlayingLevelUp() == false)
            {
                if (oldGrowthLevel < currentGrowthLevel)
                {
                    Processes.Change(Modes.MODE_CHANGE_MONSTER);
                }
                else
                {
                    petObj.SetScaleByLevel(request.Result.Monster.GetCurrentLevel());
                    UpdateEffectScaleHeight();
                    Processes.Change(Modes.MODE_GIVE);
                }
            }
        }

        private void ModeChangeMonsterStart()
        {
            effectScript.PlayFadeOut();
            changeMonsterStatus = ChangeMonsterStatus.FadeOut;
        }

        /// <summary>
        /// FadeOut waits for the fade, then destroys the old pet and loads the one for the new
        /// growth level. Loading creates it when ready and fades in. FadeIn resizes the effects and
        /// returns to MODE_GIVE.
        /// </summary>
        private void ModeChangeMonsterProcess()
        {
            switch (changeMonsterStatus)
            {
                case ChangeMonsterStatus.FadeOut:
                {
                    if (effectScript.IsEndFade() == true)
                    {
                        petObj.Destroy();
                        int growthLevel = request.Result.Monster.GetGrowthLevel();
                        int currentLevel = request.Result.Monster.GetCurrentLevel();
                        petObj = new EventPetObject(request.Result.Monster.PetInfos[growthLevel], currentLevel, "pet");
                        petObj.LoadASync();
                        changeMonsterStatus = ChangeMonsterStatus.Loading;
                    }
                }
                break;

                case ChangeMonsterStatus.Loading:
                {
                    if (petObj.IsLoadDone() == true)
                    {
                        CreateMonster();
                        effectScript.PlayFadeIn();
                        changeMonsterStatus = ChangeMonsterStatus.FadeIn;
                    }
                }
                break;

                case ChangeMonsterStatus.FadeIn:
                {
                    if (effectScript.IsEndFade() == true)
                    {
                        UpdateEffectScaleHeight();
                        Processes.Change(Modes.MODE_GIVE);
                        changeMonsterStatus = ChangeMonsterStatus.None;
                    }
                }
                break;
            }
        }

        private void ModeCommitApiStart()
        {
            // Sends the amount accumulated by GiveElementalToMonster since the last give reset.
            request.ExecuteCommit(this.EventId, "show", giveElementalCount);
            lm.OpenIndicator();
        }

        /// <summary>
        /// Polls the commit; on success SyncApiResult chooses between level-up and home.
        /// </summary>
        private void ModeCommitApiProcess()
        {
            request.Process();
            if (request.IsError == true)
            {
                Processes.Change(Modes.MODE_ERROR);
            }
            else if (request.IsDone == true)
            {
                SyncApiResult();
            }
        }

        private void ModeCommitApiEnd()
        {
        }

        /// <summary>
        /// Waits until the submain opened by a box click is hidden, then requests a fresh status.
        /// </summary>
        private void ModeOpenSubMainProcess()
        {
            if (lm.IsSubMainVisibility() == false)
            {
                Processes.Change(Modes.MODE_UPDATE_API);
            }
        }

        /// <summary>
        /// Same as the commit flow but with a "show" status request, finished by SyncApiResult.
        /// </summary>
        private void ModeUpdateApiStart()
        {
            request.ExecuteStatus(this.EventId, "show");
            lm.OpenIndicator();
        }

        private void ModeUpdateApiProcess()
        {
            request.Process();
            if (request.IsError == true)
            {
                Processes.Change(Modes.MODE_ERROR);
            }
            else if (request.IsDone == true)
            {
                SyncApiResult();
            }
        }

        /// <summary>
        /// Switches to the API error scene; this mode's process then does nothing.
        /// </summary>
        private void ModeErrorStart()
        {
            LayoutManager.GetInstance().ChangeSceneApiError("pet");
        }

        private void ModeErrorProcess()
        {
        }

        /// <summary>
        /// Builds the model, places it on the ortho 3D layer and sizes its shadow. The shadow
        /// factor is 0.55 divided by the model's x scale, or 1.2 divided by it at growth level 0.
        /// For example, an x scale of 0.5 at growth 0 gives a factor of 2.4, so a model 100 wide
        /// gets a shadow base of 240.
        /// </summary>
        private void CreateMonster()
        {
            MonsterObject modelOb = petObj.Create();
            modelOb.PlayIdling();

            modelOb.SetLayer(LayerMask.NameToLayer(Torteza.Scene.SceneBase.LAYER_ORTHO_3D));
            modelOb.transform.localPosition = new Vector3(240, 180, 660);
            modelOb.transform.localRotation = Quaternion.Euler(0, 104, 0);

            modelOb.SetShadowOffsetY(180);
            float scale = 0.55f / modelOb.transform.localScale.x;
            if (request.Result.Monster.GetGrowthLevel() == 0)
            {
                scale = 1.2f / modelOb.transform.localScale.x;
            }

            modelOb.SetShadowBaseSize(modelOb.GetModelWidth() * scale);
        }

        /// <summary>
        /// Uses the bundle's main asset as the background texture when the asset is an AssetBundle.
        /// The loader is removed and nulled either way, which also keeps Destory from removing it a
        /// second time.
        /// </summary>
        private void CreateMap()
        {
            mapAssetBundle = mapLoader.GetAsset as AssetBundle;
            if (mapAssetBundle != null)
            {
                ResourceManager.UseAssetBundle(mapLoader.Name, mapAssetBundle);
                lm.SetBgGUITexture(mapAssetBundle.mainAsset as Texture);
                lm.SetBgLayoutPosition(0, 42);
                lm.SetBgGUITextureActive(true);
            }

            ResourceManager.RemoveActiveAssetLoader(mapLoader);
            mapLoader = null;
        }

        /// <summary>
        /// Aims the ortho camera at the scene and extends its far clip to 3500. ResetCamera undoes
        /// this.
        /// </summary>
        private void InitializeCamera()
        {
            Transform ortho = Torteza.Scene.SceneBase.GetOrthoCameraTransform();
            ortho.localPosition = new Vector3(687, 95, 734);
            ortho.localRotation = Quaternion.Euler(2.2f, 260.8f, 360);
            ortho.localScale = new Vector3(1.72f, 1, 1);

            Camera cam = Torteza.Scene.SceneBase.GetOrthoCamera();
            cam.nearClipPlane = 0;
            cam.farClipPlane = 3500;
        }

        /// <summary>
        /// Restores an identity ortho transform and a far clip of 1500.
        /// </summary>
        private void ResetCamera()
        {
            Transform ortho = Torteza.Scene.SceneBase.GetOrthoCameraTransform();
            ortho.localPosition = new Vector3(0, 0, 0);
            ortho.localRotation = Quaternion.Euler(0, 0, 0);
            ortho.localScale = new Vector3(1, 1, 1);

            Camera cam = Torteza.Scene.SceneBase.GetOrthoCamera();
            cam.nearClipPlane = 0;
            cam.farClipPlane = 1500;
        }

        /// <summary>
        /// Scales the effects by model height over 120, clamped to 1 through 1.5. A height of 240
        /// gives 2, clamped to 1.5; a height of 60 gives 1.
        /// </summary>
        private void UpdateEffectScaleHeight()
        {
            if ((petObj != null) &&
                (effectObj != null))
            {
                MonsterObject monObj = petObj.GetMonsterObject();
                float scaleHeight = Mathf.Max(1, monObj.GetModelHeight() / 120);
                scaleHeight = Mathf.Min(scaleHeight, 1.5f);
                effectScript.SetScaleHeight(scaleHeight);
            }
        }

        /// <summary>
        /// Reuses an object named EventPetShowUI if one exists; otherwise it instantiates the
        /// prefab under the NGUI anchor with that name, so a later call finds it. The callbacks are
        /// wired only when the component is present.
        /// </summary>
        private void CreateUI()
        {
            uiObj = GameObject.Find("EventPetShowUI");
            if (uiObj == null)
            {
                GameObject prefab = Resources.Load("prefabs/atlas/pet/EventPetShowUI") as GameObject;
                uiObj = GameObject.Instantiate(prefab) as GameObject;
                uiObj.transform.parent = GameObject.Find(Torteza.Scene.SceneBase.NGUI_ANCHOR).transform;
                uiObj.transform.localScale = Vector3.one;
                uiObj.transform.localPosition = Vector3.zero;
                uiObj.name = "EventPetShowUI";
            }

            uiScript = uiObj.GetComponent<PetShowUIScript>();
            if (uiScript != null)
            {
                uiScript.SetStatusData(request.Result);

                uiScript.clickBoxSelfAction = OnClickBoxSelf;
                uiScript.clickBoxLevelUpAction = OnClickBoxLevelUp;
                uiScript.releaseLimitPlateAction = OnReleaseLimitPlate;
            }
        }

        /// <summary>
        /// Same find-or-instantiate rule as CreateUI, for the effects object.
        /// </summary>
        private void CreateEffects()
        {
            effectObj = GameObject.Find("EventPetEffects");
            if (effectObj == null)
            {
                GameObject prefab = Resources.Load("prefabs/atlas/pet/EventPetEffects") as GameObject;
                effectObj = GameObject.Instantiate(prefab) as GameObject;
                effectObj.transform.parent = GameObject.Find(Torteza.Scene.SceneBase.NGUI_ANCHOR).transform;
                effectObj.transform.localScale = Vector3.one;
                effectObj.transform.localPosition = Vector3.zero;
                effectObj.name = "EventPetEffects";
            }

            effectScript = effectObj.GetComponent<PetEffectControlScript>();
        }

        /// <summary>
        /// pressLevel follows pressCount / 30 until it reaches the last row, then stays there, so
        /// the index never leaves the table. For pressCount 45 the row is 1, {3,1}: 45 % 3 is 0, so
        /// it returns 1, while 46 returns 0. From pressCount 150, row 5 {1,2} gives 2 on every
        /// frame.
        /// </summary>
        private int GetGiveElementalCount()
        {
            if (pressLevel < (countSpeedData.Length - 1))
            {
                pressLevel = pressCount / 30;
            }

            if (pressCount % countSpeedData[pressLevel][0] == 0)
            {
                return countSpeedData[pressLevel][1];
            }

            return 0;
        }

        /// <summary>
        /// Caps count at the balance and snapshots the levels. It moves count from the player's
        /// balance to both given totals, refreshes the UI and adds count to giveElementalCount. It
        /// returns true only when the monster's current level, read again after the change, is
        /// higher than before.
        /// </summary>
        private bool GiveElementalToMonster(int count)
        {
            EventPetRequest.ResponceResult result = request.Result;

            if (count > result.Player.HaveElemental)
            {
                count = result.Player.HaveElemental;
            }

            oldMonsterLevel = result.Monster.GetCurrentLevel();
            oldGrowthLevel = result.Monster.GetGrowthLevel();

            result.Player.HaveElemental -= count;
            result.Player.GiveElemental += count;

            result.Monster.GiveElemental += count;
            uiScript.SetStatusData(result);

            giveElementalCount += count;

            currentMonsterLevel = result.Monster.GetCurrentLevel();
            currentGrowthLevel = result.Monster.GetGrowthLevel();

            if (oldMonsterLevel < currentMonsterLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only from home: it opens the reward submain with EventId appended to the URL and
        /// waits in MODE_OPEN_SUBMAIN.
        /// </summary>
        private void OnClickBoxSelf()
        {
            if (Processes.Current == Modes.MODE_HOME)
            {
                string url = LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.EVENT_PET_REWARD_ELEMENTAL);
                url = url + "/" + EventId;
                lm.OpenSubmain(url, 200); 
                Processes.Change(Modes.MODE_OPEN_SUBMAIN);
            }
        }

        /// <summary>
        /// Same as OnClickBoxSelf, for the level-up reward page.
        /// </summary>
        private void OnClickBoxLevelUp()
        {
            if (Processes.Current == Modes.MODE_HOME)
            {
                string url = LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.EVENT_PET_REWARD_LEVEL_UP);
                url = url + "/" + EventId;
                lm.OpenSubmain(url, 200); 
                Processes.Change(Modes.MODE_OPEN_SUBMAIN);
            }
        }

        /// <summary>
        /// Clears the empty flag. From home, it leaves for the webmain scene when the result
        /// carries an about URL.
        /// </summary>
        private void OnReleaseLimitPlate()
        {
            if (isPressedEmpty == true)
            {
                isPressedEmpty = false;
            }

            if ((Processes.Current == Modes.MODE_HOME) &&
                (string.IsNullOrEmpty(request.Result.AboutUrl) == false))
            {
                lm.ChangeSceneWebmain(request.Result.AboutUrl);
            }
        }

        /// <summary>
        /// Appends (without clearing) the path of each pet model whose bundle file is not in the
        /// storage cache. ModelId 12 formats as "monster/m0012"; the extension is added only for
        /// the cache lookup.
        /// </summary>
        private void GetCacheNotMonsterModelFileNames(ref List<string> list)
        {
            foreach (EventPetInfo petInfo in request.Result.Monster.PetInfos)
            {
                string assetBundlePath = string.Format("monster/m{0:0000}", petInfo.ModelId);
                string cachePath = assetBundlePath + AppConfig.AssetBundleExtension;
                if (StorageCache.cache.Find(cachePath) == null)
                {
                    list.Add(assetBundlePath);
                }
            }
        }

        /// <summary>
        /// Closes the indicator and refreshes the UI. It then takes old levels from ResultOld and
        /// new ones from Result, so MODE_LEVEL_UP can see a growth change reported by the server.
        /// </summary>
        private void SyncApiResult()
        {
            lm.CloseIndicator("SyncApiResult");

            uiScript.SetStatusData(request.Result);

            oldMonsterLevel = request.ResultOld.Monster.GetCurrentLevel();
            oldGrowthLevel = request.ResultOld.Monster.GetGrowthLevel();

            currentMonsterLevel = request.Result.Monster.GetCurrentLevel();
            currentGrowthLevel = request.Result.Monster.GetGrowthLevel();

            if (oldMonsterLevel < currentMonsterLevel)
            {
                Processes.Change(Modes.MODE_LEVEL_UP);
            }
            else
            {
                Processes.Change(Modes.MODE_HOME);
            }
        }

        /// <summary>
        /// Casts a ray up to 2000 units from the ortho camera for each touch that began this frame.
        /// It returns true if any ray's first hit is the pet model's object.
        /// </summary>
        private bool IsTouchPet()
        {
            Camera cam = Torteza.Scene.SceneBase.GetOrthoCamera();
            const float DISTANCE = 2000.0f;

            bool result = false;

            if (Input.touchCount > 0)
            {
                foreach (Touch t in Input.touches)
                {
                    if (t.phase == TouchPhase.Began)
                    {
                        Vector3 pos = new Vector3(t.position.x, t.position.y, 0);
                        Ray ray = cam.ScreenPointToRay(pos);
                        RaycastHit hit = new RaycastHit();

                        if (Physics.Raycast(ray, out hit, DISTANCE) == true)
                        {
                            GameObject targetObj = hit.collider.gameObject;

                            if (targetObj == petObj.GetMonsterObject().obj)
                            {
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        private void PlayRandomTouchMotionForPet()
        {
            // Random.Range with int bounds excludes the upper bound, so this yields 0 or 1, and
            // the default shares case 1.
            int random = Random.Range(0, 2);

            //ペットのランダムモーション（2種類）
            switch (random)
            {
                case 0:
                    petObj.GetMonsterObject().PlayDamage1(false);
                    break;
                case 1:
                default:
                    petObj.GetMonsterObject().PlayDamage2(false);
                    break;
            }
        }

        /// <summary>
        /// Opens the event's web layout, passing EventId as the eid parameter.
        /// </summary>
        private void OpenWebView()
        {
            System.Collections.Generic.Dictionary<string, string> param =
                new System.Collections.Generic.Dictionary<string, string>();
            param.Add("eid", EventId);
            lm.OpenLayoutWithGetParams(50, param);
        }
    }
}
