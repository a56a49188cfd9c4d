/*
 * Shows an event pet in a home panel. Initialize starts an asynchronous model load and parks the
 * panel off-screen, and Update then slides it in. Once the slide has finished and the model has
 * loaded, Update places the pet and narrows the shared orthographic camera to the pet's frame. The
 * State field sequences these steps, and the camera's earlier settings are kept on a stack so
 * Destroy can put them back.
 */
using UnityEngine;
using System.Collections;
using Torteza;
using Torteza.ea;
using Torteza.Scene;
using Torteza.Net;

public class PetHomeUIScript : MonoBehaviour, IEaTweenMotion
{
    public GameObject rootObj;
    
    public GameObject frameBgObj;

    private EventPetObject petObj               = null;

    /// <summary>
    /// Advances Default → StartCutIn (Initialize) → PlayingCutIn (Update) → LoadingModel
    /// (OnEndTweenMotion) → Playing (Update after the load).
    /// </summary>
    private State state                         = State.Default;

    /// <summary>
    /// Stack of PetCameraInfo: Push adds at the end and Pop takes from the end.
    /// </summary>
    private ArrayList backupCameraInfoList  = new ArrayList();

    private enum State
    {
        Default,
        StartCutIn,
        PlayingCutIn,

        LoadingModel,
        
        Playing,
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        switch (state) {

        case State.StartCutIn:
            StartCutIn();
            state   = State.PlayingCutIn;
            break;

        case State.PlayingCutIn:
            break;

        case State.LoadingModel:

            // The load may finish during the slide, but it is checked only after the slide ends,
            // so the pet never appears before the panel is in place.
            if (petObj.IsLoadDone())
            {
                CreatePet();

                InitializePetCamera();

                state       = State.Playing;
            }

            break;

        default:
            break;
        }
	}




    public void Initialize(EventPetInfo info)
    {
        petObj = new EventPetObject(info, -1, "pet");

        // モデルロード開始
        petObj.LoadASync();

        // 位置を元に戻す
        rootObj.transform.localPosition = new Vector3(-480.0f, 0.0f);

        // Setting this state is what starts the slide: Update calls StartCutIn on the next frame.
        state   = State.StartCutIn;
    }

    public void Destroy()
    {
        state   = State.Default;

        if (petObj != null)
        {
            petObj.Destroy();
            petObj  = null;
        }

        // If the camera was never pushed, for example when Destroy comes before the load finished,
        // Pop falls back to fixed default settings.
        PopPetCamera();
        Destroy(this.gameObject);
    }


    /*　TweenAnimation	 */
    public void OnEndTweenMotion (GameObject obj)
    {
        // Only a completion during the cut-in moves the state on; completions in other states are
        // ignored.
        switch (this.state)
        {
        case State.PlayingCutIn:
            state	= State.LoadingModel;
            break;
        }
    }

    private void StartCutIn()
    {


        // Slides the root from x = -480, set in Initialize, to 0 over one second.
        iTween.MoveTo(rootObj, iTween.Hash(
            "islocal"       ,   true,
            "x"             ,   0.0f,
            "time"          ,   1.0f,
            "easetype",iTween.EaseType.easeOutQuad,
            "oncomplete", "OnEndMotion"
        ));

    }

    private void CreatePet()
    {
        MonsterObject monsterObj    = petObj.Create("prefabs/event/EventPetHomeBg", SceneBase.GetOrthoCamera());
        monsterObj.PlayIdling();
        monsterObj.SetLayer(LayerMask.NameToLayer(SceneBase.LAYER_ORTHO_3D));

        monsterObj.transform.localPosition  = new Vector3(0.0f, -560.0f, 0.0f);
        monsterObj.transform.localRotation  = Quaternion.Euler(0.0f, 160.0f, 0.0f);

        // Dividing the model height by the current x scale gives its height at scale 1, and the
        // pet is sized from that. For example, a model 2 units tall at scale 1 gets 160 / 2 × 6.2
        // = 496.
        float scale                         = 160.0f / (monsterObj.GetModelHeight() / monsterObj.transform.localScale.x) * 6.2f;
        monsterObj.transform.localScale     = new Vector3(scale, scale, scale);
        if (frameBgObj != null) {
            frameBgObj.SetActive(false);
        }
    }

    private void InitializePetCamera()
    {
        // Settings are saved before they are changed so that PopPetCamera can restore them.
        PushPetCamera();

        Camera cam      = SceneBase.GetOrthoCamera();

        Rect orthoRect  = SceneBase.GetOrthoCamera().rect;
        
        float w         = orthoRect.width;
        float h         = orthoRect.height;


        // ペットの顔が映る枠の座標はその中心の座標
        float targetX   = 0;
        float targetY   = 0;

        // スプライト(background4_frame_pet)基準 
        targetX = 10f / (SceneBase.ORTHO_SIZE);
        targetY = 484f / (SceneBase.ORTHO_SIZE * 1.5f); 
        

        // ペットの顔の幅・高さ もスプライトを参考に
        float faceW     = 204f / (SceneBase.ORTHO_SIZE);
        float faceH     = 92f / (SceneBase.ORTHO_SIZE * 1.5f); 

        // Viewport上におけるペットの顔の幅・高さ を獲得
        float bgW       = faceW * orthoRect.width;
        float bgH       = faceH * orthoRect.height;

        // Viewport左上座標を現在のスプライトが示す基準点位置に調整
        float x         = orthoRect.x + targetX * w;
        // Viewport y grows upward, so subtracting half the height turns the face's centre into the
        // rect's bottom edge; x gets no such shift. For a full-screen ortho rect (0, 0, 1, 1), the
        // result is x = targetX, y = targetY − faceH / 2, width faceW, height faceH.
        float y         = orthoRect.y + targetY * h - bgH / 2.0f; 

        cam.transform.localPosition = new Vector3(0.0f, 0.0f, -1500.0f);
        cam.rect                    = new Rect(x, y, bgW, bgH);
        cam.nearClipPlane           = 0;
        cam.farClipPlane            = 2000.0f;
    }

    private void PushPetCamera()
    {
        Camera cam      = SceneBase.GetOrthoCamera();

        Rect orthoRect  = SceneBase.GetOrthoCamera().rect;

        PetCameraInfo data  = new PetCameraInfo();

        data.localPosition  = cam.transform.localPosition;
        data.rect           = cam.rect;
        data.far            = cam.farClipPlane;

        backupCameraInfoList.Add(data);
    }

    private void PopPetCamera()
    {
        Camera cam = SceneBase.GetOrthoCamera();

        int len = backupCameraInfoList.Count;

        if (len > 0)
        {
            int idx = len - 1;

            PetCameraInfo data = backupCameraInfoList[len - 1] as PetCameraInfo;

            // 元に戻す処理
            cam.transform.localPosition = data.localPosition;
            cam.rect                    = data.rect;
            cam.farClipPlane            = data.far;

            backupCameraInfoList.RemoveAt(idx);
        }
        else
        {
            // Without a saved entry, the camera is reset to fixed values: origin, full viewport,
            // and clip planes 0 and 1500.
            cam.transform.localPosition = Vector3.zero;
            cam.rect                    = new Rect(0, 0, 1, 1);
            cam.nearClipPlane           = 0;
            cam.farClipPlane            = 1500.0f;
        }
    }

    private class PetCameraInfo
    {
        public Rect     rect;
        public Vector3 localPosition;
        public float    far;
    }

}
