/*
 * Runs an event pet top screen as a per-frame state machine. Init registers the mode handlers,
 * sets up both cameras and the BGM, and enters MODE_INIT, which moves straight on to
 * MODE_FIRST_API. That mode sends a status request and polls it each frame: an intercept hands
 * control to a command, a web scene or another layout, a failure goes to MODE_ERROR, and a plain
 * result leads to loading. MODE_OPEN_LAYOUT_WITH_MODEL loads the layout, pet model and farm
 * texture in parallel and enters MODE_HOME once all three are ready. Destory undoes the camera,
 * pet, map and background changes.
 */
using Gui;
using UnityEngine;
using Web;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using Torteza.Scene;

/**
 * SceneEventPetTop
 */
namespace Torteza.ea {
    public class SceneEventPetTop : SceneEaBase {

        public LayoutManager lm = LayoutManager.GetInstance();

        // モード.
        private enum Modes
        {
            MODE_INIT,
            MODE_FIRST_API,
            MODE_OPEN_LAYOUT_WITH_MODEL,
            MODE_HOME,
            MODE_ERROR,
            MODE_EXIT
	    }

        /// <summary>
        /// Read from the "eventId" scene parameter in Init and may be null. It is sent with the
        /// status request and appended to the layout URL.
        /// </summary>
        private string EventId;

        // 通信
        private EventPetRequest request = new EventPetRequest();

        // モンスターオブジェクト.
        private EventPetObject petObj;

        // ロード済みフラグ.
        private bool isDoneMonster;

        // マップロード
        private IAssetLoader mapLoader;
        /// <summary>
        /// Outlives mapLoader, which CreateMap releases, so Destory can still unload the bundle.
        /// </summary>
        private AssetBundle mapAssetBundle;

        // ロード済みフラグ.
        private bool isDoneMap;

        // プロセス遷移.
        private ProcessStateTransition<Modes> Processes;

        public SceneEventPetTop() {
        }

        //--------------------------------------------------
        // インタフェース
        //--------------------------------------------------
        public override void OnStart() {
            Init();
        }

        public override void OnResume() {
            // Resume rebuilds the state machine too, so the request and all loading run again from
            // MODE_INIT.
            Init();
        }

        public override void OnSuspend() {
        }

        public override void OnEnd() {
            Destory();
        }

        public override void OnProcess() {
            // Runs the process handler of the current mode. A mode advances only when its handler
            // calls Change.
            Processes.Process();
        }

        public override void OnDraw() {
        }

        //--------------------------------------------------
        // メソッド
        //--------------------------------------------------

        ////////////////////////
        // 初期化処理.
        ////////////////////////
        void Init() {
            // プロセス遷移初期化
            this.Processes = new ProcessStateTransition<Modes>();
            // Handlers are start, process and an optional end. Only MODE_INIT and MODE_HOME
            // register an end handler.
            this.Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
            this.Processes.Add(Modes.MODE_FIRST_API, ModeFirstApiStart, ModeFirstApiProcess);
            this.Processes.Add(Modes.MODE_OPEN_LAYOUT_WITH_MODEL, ModeOpenLayoutWithModelStart, ModeOpenLayoutWithModelProcess);
            this.Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);
            this.Processes.Add(Modes.MODE_ERROR, ModeErrorStart, ModeErrorProcess);

            // EventId is assigned below but is still ready in time. The request is sent from
            // ModeFirstApiStart, which runs only after ModeInitProcess switches modes during
            // OnProcess.
            this.Processes.Change(Modes.MODE_INIT);

            // カメラパースを調整.
            GameVariables.cameraManager.backupFov();
            // The FOV is backed up first so that Destory's revertFov can restore it.
            Camera.main.transform.position = new Vector3(0, 0, -300);
            GameVariables.cameraManager.setFov(60f, true);

            //イベントID.
            this.EventId = this.GetReceiveParam("eventId") as string;

            // Poses the ortho camera that shows the pet model. ResetCamera undoes this pose in
            // Destory.
            this.InitializeCamera();

            // サウンド制御.
            CntlAudio cntlAudio = CntlAudio.GetInstance();
            cntlAudio.setBgmNo(CntlAudio.BGM_ID.MYPAGE);
            cntlAudio.playBgm(true);
        }

        // ペットとマップローダーの解放.
        private void ReleasePetAndMap() {
            // The null checks let this run repeatedly. The asset bundle is not touched here,
            // because it stays in use until Destory.
            if (this.petObj != null) {
                this.petObj.Destroy();
                this.petObj = null;
            }
            if (this.mapLoader != null) {
                ResourceManager.RemoveActiveAssetLoader(this.mapLoader);
                this.mapLoader = null;
            }
        }

        ////////////////////////
        // 後処理.
        ////////////////////////
        void Destory() {
            GameVariables.cameraManager.revertFov();
            this.EventId = null;

            ReleasePetAndMap();

            // Set only once CreateMap has run, so an early exit skips the unload.
            if (mapAssetBundle != null) {
                ResourceManager.UnuseAssetBundleWithUnload(mapAssetBundle);
                mapAssetBundle = null;
            }

            // Hides the background texture that CreateMap turned on.
            lm.SetBgGUITextureActive(false);

            this.ResetCamera();
        }

        //////////////////
        /// モード別処理.
        //////////////////

        // モード[MODE_INIT].

        private void ModeInitStart() {}

        private void ModeInitProcess() {
            // MODE_INIT does no work and passes through on its first process call.
            this.Processes.Change(Modes.MODE_FIRST_API);
        }

        private void ModeInitEnd() {
        }

        // モード[MODE_FIRST_API].

        private void ModeFirstApiStart() {
            this.request.ExecuteStatus(this.EventId, "top", false);
            // The indicator stays open through loading and is closed only when MODE_HOME is
            // reached.
            lm.OpenIndicator();
        }

        private void ModeFirstApiProcess() {
            // Polled once per frame until it reports an error or completion.
            this.request.Process();

            // エラー.
            if (this.request.IsError) {
                this.Processes.Change(Modes.MODE_ERROR);
                return;
            }

            // 通信終了.
            if (this.request.IsDone) {
                // An intercept is checked in a fixed order: a command string first, then a layout
                // type other than -1 (1 opens the web main scene, any other value opens that
                // layout), and otherwise an error.
                if (this.request.HasIntercept) {
                    if (!string.IsNullOrEmpty(this.request.InterceptCommand)) {
                        // Command型.
                        LayoutManager.ExecuteAppCommand(this.request.InterceptCommand);
                    } else if (this.request.InterceptLayoutType != -1) {
                        if (this.request.InterceptLayoutType == 1) {
                            // WEBMAIN.
                            this.lm.ChangeSceneWebmain(this.request.InterceptUrl);
                        } else {
                            // LayoutType型.
                            this.lm.OpenLayout(this.request.InterceptLayoutType, this.request.InterceptUrl);
                        }
                    } else {
                        this.Processes.Change(Modes.MODE_ERROR);
                    }
                } else {
                    // No intercept means Result holds the monster data that the next mode reads.
                    this.Processes.Change(Modes.MODE_OPEN_LAYOUT_WITH_MODEL);
                }
            }
        }

        // モード[MODE_OPEN_LAYOUT_WITH_MODEL].

        private void ModeOpenLayoutWithModelStart() {
            // レイアウト開始.
            string url = LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.EVENT_PET_TOP);
            if (!string.IsNullOrEmpty(this.EventId)) {
                // For example, an event id of 5 appends "?eid=5" to the layout URL.
                url += "?eid=" + this.EventId;
            }
            this.lm.OpenLayout(1, url);

            // モンスターロード開始.
            ReleasePetAndMap();
            // Any earlier pet and loader are released and both flags are cleared, so each object
            // is built exactly once in the process step.
            this.isDoneMonster = false;
            this.isDoneMap = false;
            // The growth level picks the PetInfos entry, and the current level is passed alongside
            // it.
            int growthId = this.request.Result.Monster.GetGrowthLevel();
            int currentLevel = this.request.Result.Monster.GetCurrentLevel();
            this.petObj = new EventPetObject(this.request.Result.Monster.PetInfos[growthId], currentLevel, "pet");
            this.petObj.LoadASync();

            // マップのロード.
            this.mapLoader = ResourceManager.LoadAssetCacheOrDownload("/textures/event/pet/farm");
        }

        private void ModeOpenLayoutWithModelProcess() {
            //モンスターロード判定.
            if (!this.isDoneMonster && this.petObj.IsLoadDone()) {
                // The flag stops Create from running again on later frames.
                CreateMonster();
                this.isDoneMonster = true;
            }
            //マップのロードが終わったか.
            if (this.mapLoader != null && this.mapLoader.IsError) {
                // A failed map download leaves this scene for the network error scene.
                lm.ChangeSceneNetworkError();
            } else if (!this.isDoneMap && this.mapLoader.IsDone) {
                // CreateMap nulls mapLoader. After that, isDoneMap short-circuits the IsDone
                // check, and the null test above skips the error check.
                CreateMap();
                this.isDoneMap = true;
            }

            // レイアウト終了 & モンスター準備完了 & マップ準備済み.
            if (this.lm.IsLoadFinishedAll() && this.isDoneMonster && this.isDoneMap) {
                // This is reached only when the layout, pet and map are all finished.
                this.lm.CloseIndicator("[SceneEventPetTop] ModeOpenLayoutWithModelProcess");
                this.Processes.Change(Modes.MODE_HOME);
            }
        }

        // モード[MODE_HOME].

        private void ModeHomeStart() {
            this.lm.ResetFade();

            // The back action is allowed only while in MODE_HOME and is turned off again in
            // ModeHomeEnd.
            this.SetEnabledBackScene(true);
        }

        private void ModeHomeProcess() {
        }

        private void ModeHomeEnd() {
            this.SetEnabledBackScene(false);
        }

        // モード[MODE_ERROR].

        private void ModeErrorStart() {
            // Leaves for the API error scene, so ModeErrorProcess has nothing to do.
            LayoutManager.GetInstance().ChangeSceneApiError("pet", "");
        }

        private void ModeErrorProcess() {
        }

        /////////////
        // private

        // モンスター生成.
        private void CreateMonster() {
            // 作成.
            MonsterObject mobj = this.petObj.Create();
            // The pet goes onto the ortho 3D layer so that the camera posed in InitializeCamera
            // renders it.
            mobj.PlayIdling(0);

            mobj.SetLayer(LayerMask.NameToLayer(SceneBase.LAYER_ORTHO_3D));
            mobj.transform.localPosition = new Vector3(240f, 180f, 640f);
            mobj.transform.localRotation = Quaternion.Euler(0, 90, 0);
            mobj.SetShadowOffsetY(180f);

            // Dividing by the scale keeps the shadow size independent of model scale. With a scale
            // x of 2 and a model width of 100, the shadow is 27.5, or 60 at growth level 0.
            float clipSize = 0.55f / mobj.transform.localScale.x;
            if (this.request.Result.Monster.GetGrowthLevel() == 0) {
                clipSize = 1.2f / mobj.transform.localScale.x;
            }
            mobj.SetShadowBaseSize(mobj.GetModelWidth() * clipSize);
        }

        // 地面生成.
        private void CreateMap() {
            // テクスチャ.
            this.mapAssetBundle = this.mapLoader.GetAsset as AssetBundle;
            // The bundle is registered under the loader name and kept after the loader is removed
            // below.
            ResourceManager.UseAssetBundle(mapLoader.Name, mapAssetBundle);

            lm.SetBgGUITexture(this.mapAssetBundle.mainAsset as Texture);
            lm.SetBgLayoutPosition(0, 0);
            Vector3 pos = lm.GetBgLocalPosition();
            // Only y is changed, after the layout position is reset to the origin.
            pos.y = 0.8f;
            lm.SetBgLocalPosition(pos);

            lm.SetBgGUITextureActive(true);

            ResourceManager.RemoveActiveAssetLoader(this.mapLoader);
            this.mapLoader = null;
        }

        ////////////////////////
        // カメラパース調整.
        ////////////////////////
        void InitializeCamera() {
            Transform cameraTransform = SceneBase.GetOrthoCameraTransform();
            // Fixed pose for this scene. The far plane is raised to 3500 and restored to 1500 by
            // ResetCamera.
            cameraTransform.localPosition = new Vector3(687f, -80, 500f);
            cameraTransform.localRotation = Quaternion.Euler(2.2f, 260.8f, 360f);
            cameraTransform.localScale = new Vector3(1.72f, 1.0f, 1.0f);

            Camera camera = SceneBase.GetOrthoCamera();
            camera.nearClipPlane = 0.0f;
            camera.farClipPlane = 3500f;
        }

        void ResetCamera() {
            Transform cameraTransform = SceneBase.GetOrthoCameraTransform();
            // Restores the identity pose and default clip planes, but does not restore the main
            // camera position set in Init.
            cameraTransform.localPosition = new Vector3(0f, 0f, 0f);
            cameraTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            cameraTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            Camera camera = SceneBase.GetOrthoCamera();
            camera.nearClipPlane = 0.0f;
            camera.farClipPlane = 1500f;
        }
    }
}
