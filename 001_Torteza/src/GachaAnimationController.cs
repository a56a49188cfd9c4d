/*
 * Runs a gacha reveal as a per-frame state machine. SetWeaponModels stores the weapons and queues
 * setup; Update then opens the weapon root, links the camera's event receiver and waits.
 * PlayAnimationAll adds an Animator to the main camera, hangs the weapons on the first animation's
 * joints and starts playback. A "change" animation event moves the weapons to the second
 * animation's joints and hands the cut-in to weaponScript. Update polls weaponScript until the
 * cut-in ends, then adds rarity effects, starts auto-rotation and fires callbackEndAnimation.
 * Joint arrays are gathered once in Start, so attaching weapons depends on Start having run.
 */
using UnityEngine;
using System.Collections;

public class GachaAnimationController : EaBaseAnimationController
{
    /// <summary>
    /// Serves both as the upper clamp for door types and as the value at which the rare door
    /// replaces the normal one.
    /// </summary>
    private const int DOOR_TYPE_MAX = 5;
    private const int PARTICLE_TYPE_MAX = 2;

    private const int WEAPON_ANIME_MAX = 2;
    private const int WEAPON_OBJECT_MAX = 11;
    /// <summary>
    /// Local scale for weapons on the first animation's joints; the second animation uses each
    /// weapon's fit scale instead.
    /// </summary>
    private const float WEAPON_BASE_SCALE = 0.25f;

    //----- private -----
    // アニメーション状態
    private enum State : int
    {
        WaitStart,      // 開始待ち
        SetupProduction, // 演出の準備
        WaitProduction,  // 演出開始待ち
        PlayingPop,     // 武器出現演出再生中
        PlayingCutIn,   // カットイン再生中
        End,
    }
    // 武器の評価
    public enum Rarity : int
    {
        /// <summary>
        /// Values run from 1 to 10, with each base grade followed by its PLUS grade.
        /// </summary>
        N = 1,
        N_PLUS = 2,
        R = 3,
        R_PLUS = 4,
        SR = 5,
        SR_PLUS = 6,
        HR = 7,
        HR_PLUS = 8,
        LD = 9,
        UR = 10
    }

    private Animator animator;

    [SerializeField]
    public GachaWeapon3DScript weaponScript;// 3D武器用スクリプト
    public GameObject rootGameObject;      // 武器格納用ゲームオブジェクト
    public GameObject weaponAnime1Object;   // アニメーション１用武器オブジェクト
    public GameObject weaponAnime2Object;   // アニメーション２用武器オブジェクト
    public GameObject[] animationObjs;       // もつオブジェクト
    public GameObject particleFlashObs;     // 「閃光」パーティクルオブジェクト
    public GameObject[] particleObjs;        // 排出パーティクルたち
    public GameObject normalDoorObject;      // 通常ドア
    public GameObject rareDoorObject;      // レアドア
    public GameObject frameDoorObject;      // 外枠
    public System.Action callbackEndAnimation;  // 全アニメーション終了時コールバック
    public string weaponAnime1JointBaseName = "joint";       // 武器アニメーション用ジョイント先頭文字
    public string weaponAnime2JointBaseName = "joint";       // 武器アニメーション用ジョイント先頭文字
    public string weaponAnime2RareJointBaseName = "rare_joint";       // 武器アニメーション用ジョイント先頭文字

    /// <summary>
    /// Stays WaitStart until SetWeaponModels receives a non-null array.
    /// </summary>
    private State state = State.WaitStart;
    private Torteza.ea.WeaponObject[] weaponObjs;
    /// <summary>
    /// Parallel to weaponObjs: entry i is the scale used for weapon i on the second animation's
    /// joints.
    /// </summary>
    private float[] weaponFitScales;
    /// <summary>
    /// Element 0 holds the first animation's joint array and element 1 the second's, in the order
    /// InitializeJoint fills them; AttachWeaponModels uses the element index as its type.
    /// </summary>
    private System.Collections.ArrayList weaponJointTransformList;           //  武器アニメごとの武器の親ジョイントのリスト 
    /// <summary>
    /// Same length and order as the second animation's joints; an entry is null where no matching
    /// rare joint was found.
    /// </summary>
    private Transform[] weaponRareTransform; //  武器レアリティトランスフォーム配列(武器ジョイントと一致)

    void Start()
    {
        InitializeMainCamera();
        // AttachWeaponModels reads the joint lists built here, so PlayAnimationAll and the
        // "change" event must come after Start.
        InitializeJoint();
    }

    void Update()
    {
        // Only SetupProduction and PlayingCutIn do work each frame; the other states wait for a
        // public call or for the "change" animation event.
        switch (state)
        {
            case State.WaitStart:
                break;
            case State.SetupProduction:
                SetupProduction();
                break;
            case State.WaitProduction:
                break;
            case State.PlayingPop:
                break;
            case State.PlayingCutIn:
                // Polled every frame; without a weaponScript this stays false and the state
                // remains PlayingCutIn.
                if (IsEndCutInAnimation())
                {
                    EndAllAnimation();
                }
                break;
            case State.End:
                break;
        }
    }
    //  3Dweapon用カメラ変更
    public System.Action callbackEndAutoMoveWeapon
    {
        set
        {
            // The setter only forwards the callback, so it is dropped when weaponScript is null,
            // and there is no getter.
            if (weaponScript != null)
            {
                weaponScript.callbackEndAutoMoveWeapon = value;
            }
        }
    }

    // public methods
    // コントローラのデータを削除し削除リクエストを送る
    public void Delete()
    {
        Camera camera = Camera.main;

        // EaAnimationEventReceiverが動いてるので
        // AnimationEventが流れないように
        EaAnimationEventReceiver receiver = camera.gameObject.GetComponent<EaAnimationEventReceiver>();
        if (receiver != null)
        {
            receiver.SetController(null);
        }

        // EaSimpleAnimationが動いてるので
        // アタッチされてるAnimatorを削除
        if (animator != null)
        {
            // The Animator sits on the main camera, not on this object, so destroying this
            // gameObject alone would leave it in place.
            Destroy(animator);
            animator = null;
        }

        PopCameraInfo();

        // コントローラのデータを削除し削除リクエストを送る
        Destroy(this.gameObject);
    }

    // ドアのタイプとパーティクルのタイプをせしてする
    public void SetObjectTypes(int _doorType, int _particleType)
    {
        // If any door object is missing, nothing is changed, not even the flash particle texture.
        if (normalDoorObject == null ||
            rareDoorObject == null ||
            frameDoorObject == null)
        {
            return;
        }

        // Only upper bounds are applied: a door type of 7 becomes 5 and a particle type of 4
        // becomes 2, while smaller values pass through unchanged.
        _doorType = Mathf.Min(_doorType, DOOR_TYPE_MAX);
        _particleType = Mathf.Min(_particleType, PARTICLE_TYPE_MAX);

        // After clamping, this branch is taken only for exactly 5.
        if (_doorType >= DOOR_TYPE_MAX)
        {
            // レアドア
            normalDoorObject.SetActive(false);
            rareDoorObject.SetActive(true);
        }
        else
        {
            // 通常のドア
            normalDoorObject.SetActive(true);
            rareDoorObject.SetActive(false);
        }

        // Example: door type 3 gives the normal door gacha_doorbase03 and the frame
        // gacha_doorwaku03; type 5 changes only the frame, to gacha_doorwaku05.
        SetDoorTexture(_doorType);
        SetParticleTexture(_particleType);
    }

    // 武器モデル設定
    public void SetWeaponModels(Torteza.ea.WeaponObject[] _weaponObjs)
    {
        // A null array leaves the state as it was, so setup never starts.
        if (_weaponObjs != null)
        {
            this.weaponObjs = _weaponObjs;
            this.weaponFitScales = new float[this.weaponObjs.Length];
            for (int i = 0; i < this.weaponObjs.Length; ++i)
            {
                // GetWeaponModelScale returns 0.13 for every model, so every entry is 0.13.
                this.weaponFitScales[i] = GetWeaponModelScale(this.weaponObjs[i]);
            }
            // Update picks this up on the next frame and runs SetupProduction.
            state = State.SetupProduction;
        }
    }

    public bool IsSetupedProduction()
    {
        // True only between setup and PlayAnimationAll; once playback starts, the state moves on
        // and this returns false.
        if (state == State.WaitProduction)
            return true;
        return false;
    }

    // カットイン演出を含む、すべてのアニメーションを再生を再生する
    public void PlayAnimationAll()
    {
        // The Animator goes on the main camera with the inherited baseAnimatorController; the
        // "change" event or Delete removes it again.
        Camera cam = Camera.main;

        // アニメーター取得
        animator = cam.gameObject.AddComponent<Animator>();

        // ランタイムアニメーションコントローラをセット
        animator.runtimeAnimatorController = baseAnimatorController;

        // 武器取り付け
        AttachWeaponModels(0);

        // アニメーション実行
        for (int i = 0; i < animationObjs.Length; i++)
        {
            // These objects play through the legacy Animation component, alongside the camera's
            // Animator.
            animationObjs[i].animation.Play();
        }
        for (int i = 0; i < particleObjs.Length; i++)
        {
            // SetupProduction turned the particles off, and they come back on together with the
            // animations.
            particleObjs[i].SetActive(true);
        }

        // From here the state changes only when an animation event named "change" reaches
        // OnEndAnimation.
        state = State.PlayingPop;
    }

    public bool IsEndAnimationAll()
    {
        if (state == State.End)
            return true;
        else
            return false;
    }
    // 3D武器スクリプト側へ命令を送る関係
    // 武器ドラッグ開始
    public void StartMoveManualWeapon()
    {
        // Each command in this group is ignored when weaponScript is null.
        if (weaponScript != null)
            weaponScript.StartMoveManual();
    }
    // 武器ドラッグ終了
    public void EndMoveManualWeapon()
    {
        if (weaponScript != null)
            weaponScript.EndMoveManual();
    }
    // 指定武器ポジションへ移動（武器インデックス）
    public void SetWeaponPositionAtIndex(int index)
    {
        if (weaponScript != null)
            weaponScript.MovePositionAtIndex(index);
    }
    // 武器移動(移動量)
    public void MoveWeaponPosition(float x)
    {
        if (weaponScript != null)
            weaponScript.MovePositionX(x);
    }
    // 武器移動位置を移動位置へ設定
    public void BackWeaponPositionX()
    {
        if (weaponScript != null)
            weaponScript.BackPositionX();
    }
    // 現在の武器インデックス指定位置を移動先へ設定して移動開始
    public void MoveAutoWeaponPositionAtIndex(int weaponIndex = -1)
    {
        if (weaponScript != null)
            weaponScript.MoveAutoWeaponPosition(weaponIndex);
    }
    // 現在武器インデックス値
    public int GetCurrentWeaponIndex()
    {
        // Without a weaponScript, these queries return -1 for the index and the maximum, and 0 for
        // the position.
        if (weaponScript != null)
            return weaponScript.GetCurrentIndex();
        return -1;
    }
    // 現在武器横位置
    public float GetCurrentWeaponRelativePositionX()
    {
        if (weaponScript != null)
            return weaponScript.GetCurrentWeaponRelativePositionX();
        return 0.0f;
    }
    // 武器最大数
    public int GetWeaponMax()
    {
        if (weaponScript != null)
            return weaponScript.GetWeaponMax();
        return -1;
    }


    // Private purpose
    private void InitializeJoint()
    {
        // Animation 1 must be scanned first: each scan appends one array, and that position (0 or
        // 1) is the type AttachWeaponModels expects.
        weaponJointTransformList = new System.Collections.ArrayList();
        InitializeWeaponJointForAnimation1();
        InitializeWeaponJointForAnimation2();
    }
    //  アニメーションごとのジョイントを階層構造を探索して取得し配列へ格納
    private void InitializeWeaponJointForAnimation1()
    {
        int index = 1;
        System.Collections.ArrayList transforms = new System.Collections.ArrayList();
        while (true)
        {
            // Names are the base name plus a two-digit index from 1, e.g. "joint01", "joint02";
            // Find without a path looks only at direct children, and the scan stops at the first
            // missing number.
            string findName = string.Format("{0}{1:D2}", weaponAnime1JointBaseName, index);
            Transform trasform = weaponAnime1Object.transform.Find(findName);
            if (trasform == null)
            {
                // The array is added even when empty, so index 0 always belongs to this animation.
                weaponJointTransformList.Add(transforms.ToArray(typeof(Transform)));
                // 取得終了
                break;
            }
            transforms.Add(trasform);
            index += 1;
        }
    }
    //  アニメーションごとのジョイントを階層構造を探索して取得し配列へ格納
    private void InitializeWeaponJointForAnimation2()
    {
        int index = 1;
        System.Collections.ArrayList transforms = new System.Collections.ArrayList();
        System.Collections.ArrayList rareTransforms = new System.Collections.ArrayList();
        while (true)
        {
            string findName = string.Format("{0}{1:D2}", weaponAnime2JointBaseName, index);
            Transform trasform = weaponAnime2Object.transform.Find(findName);
            if (trasform == null)
            {
                weaponJointTransformList.Add(transforms.ToArray(typeof(Transform)));
                // ToArray(typeof(Transform)) builds a Transform[], so this cast yields the typed
                // array.
                weaponRareTransform = rareTransforms.ToArray(typeof(Transform)) as Transform[];
                // 取得終了
                break;
            }

            string findRareName = string.Format("{0}{1:D2}", weaponAnime2RareJointBaseName, index);
            // Each joint gets its rare partner by the same number, e.g. "rare_joint01" beside
            // "joint01"; a missing partner adds null, which keeps both arrays index-aligned.
            Transform rareTransform = weaponAnime2Object.transform.Find(findRareName);

            transforms.Add(trasform);
            rareTransforms.Add(rareTransform);
            index += 1;
        }
    }
    //  武器生成（とりつけ）
    private void ProcessLoadWeaponModels()
    {
        bool isDone = true;
        for (int i = 0; i < weaponObjs.Length; i++)
        {
            if (!weaponObjs[i].IsLoadDone)
            {
                isDone = false;
                break;
            }
        }
        if (isDone)
        {
            CreateWeaponModels();
            AttachWeaponModels(0);
            state = State.SetupProduction;
        }
    }
    private void CreateWeaponModels()
    {
        for (int i = 0; i < weaponObjs.Length; i++)
        {
            weaponObjs[i].Create();
        }
        // 規格化用のスケール値を配列へ格納
        weaponFitScales = new float[weaponObjs.Length];
        for (int i = 0; i < weaponObjs.Length; ++i)
        {
            weaponFitScales[i] = GetWeaponModelScale(weaponObjs[i]);
        }
    }
    private void AttachWeaponModels(int type)
    {
        // type selects the joint array: 0 for the first animation, 1 for the second.
        Transform[] transforms = weaponJointTransformList[type] as Transform[];
        for (int i = 0; i < weaponObjs.Length; ++i)
        {
            Torteza.ea.WeaponObject weaponObj = weaponObjs[i];
            float weaponFitScale = weaponFitScales[i];
            // Weapons whose obj is null are skipped and keep their current parent.
            if (weaponObj.obj != null)
            {
                // Weapon i goes onto joint i, and resetting the local position puts it exactly at
                // the joint.
                weaponObj.transform.parent = transforms[i];
                weaponObj.transform.localPosition = Vector3.zero;
                switch (type)
                {
                    case 0:
                        {
                            weaponObj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                            weaponObj.transform.localScale = new Vector3(WEAPON_BASE_SCALE, WEAPON_BASE_SCALE, WEAPON_BASE_SCALE);
                        }
                        break;
                    case 1:
                    // Any type other than 0 uses the fit scale, which is 0.13 for every weapon.
                    default:
                        {
                            weaponObj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                            weaponObj.transform.localScale = new Vector3(weaponFitScale, weaponFitScale, weaponFitScale);
                        }
                        break;

                }
            }
        }
    }
    private void AttachRareEffect(Transform attachTransform, int rareLevel)
    {
        // Only levels 3 to 9 load an effect; e.g. 5 loads production/Gacha/GachaParticleRare05,
        // and any other value returns without loading.
        if (rareLevel < 3 || rareLevel > 9)
            return;
        string resourcePath = string.Format("production/Gacha/GachaParticleRare{0:D2}", rareLevel);
        GameObject rareEffect = Instantiate(Resources.Load(resourcePath)) as GameObject;
        // Parenting with unit scale and zero offset places the effect at the joint and makes it
        // follow the joint's scale.
        rareEffect.transform.parent = attachTransform;
        rareEffect.transform.localScale = Vector3.one;
        rareEffect.transform.localPosition = Vector3.zero;
    }
    //  3Dweaponのカットイン演出
    private void PlayCutInAnimation()
    {
        if (weaponScript != null)
        {
            // The script is enabled here and told the weapon count before the cut-in starts.
            weaponScript.enabled = true;
            weaponScript.SetWeaponMax(weaponObjs.Length);
            weaponScript.PlayCutInAnimation();
        }
    }

    private bool IsEndCutInAnimation()
    {
        if (weaponScript != null)
            return !weaponScript.IsPlayingCutInAnimation();
        return false;
    }

    private void SetupProduction()
    {
        Camera camera = Camera.main;

        // Without a main camera, the state still advances to WaitProduction, but the root stays
        // inactive and no receiver is linked.
        if (camera != null)
        {
            // Animator のついていないゲームオブジェクトの操作をするのはメインのカメラから

            // 武器格納ゲームオブジェクトを開く
            rootGameObject.SetActive(true);

            // コントローラ接続
            EaAnimationEventReceiver receiver = camera.gameObject.GetComponent<EaAnimationEventReceiver>();
            if (receiver != null)
                receiver.SetController(this);

            for (int i = 0; i < particleObjs.Length; i++)
            {
                // The particles stay hidden until PlayAnimationAll turns them back on.
                particleObjs[i].SetActive(false);
            }
        }

        state = State.WaitProduction;
    }

    private void EndAllAnimation()
    {
        for (int i = 0; i < weaponObjs.Length; ++i)
        {
            var rarity = weaponObjs[i].rarity;
            // Even values drop to the odd value below: 4 becomes 3, 10 becomes 9, and 2 becomes 1,
            // which AttachRareEffect then ignores.
            if (rarity % 2 == 0)
                rarity--;
            // The effect goes on the rare joint that matches weapon i's joint in the second
            // animation.
            AttachRareEffect(weaponRareTransform[i], rarity);
        }

        if (weaponScript != null)
            weaponScript.PlayWeaponAutoRotation();

        // The state is set before the callback runs, so IsEndAnimationAll already returns true
        // inside callbackEndAnimation.
        state = State.End;
        if (callbackEndAnimation != null)
        {
            callbackEndAnimation();
        }
    }

    private void ChangeToCutInAnimation()
    {
        if (animator != null)
        {
            // The camera's Animator is destroyed when the cut-in begins, so Delete later finds
            // nothing to remove.
            Destroy(animator);
            animator = null;
        }
        // The weapons move from the first animation's joints to the second's, at fit scale.
        AttachWeaponModels(1);
        PlayCutInAnimation();
        state = State.PlayingCutIn;
    }

    // アニメーション取得イベント
    public override void OnEndAnimation(string name)
    {
        // Only the event named "change" is handled; any other name is ignored.
        if (name == "change")
        {
            ChangeToCutInAnimation();
        }
    }

    private float GetWeaponModelScale(Torteza.ea.WeaponObject obj)
    {
        // Returns the same value for every model; the argument is not read.
        return 0.13f;
    }

    // 指定のドアテクスチャへ変更
    /// GachaDriverからコピー (重複するが面倒なのでこのまま)
    private void SetDoorTexture(int doorType)
    {
        // For the rare door type this stays null, so the normal door keeps its current texture.
        string doorBaseTex = null;
        if (doorType < DOOR_TYPE_MAX)
        {
            doorBaseTex = string.Format("gacha_doorbase{0:D2}", doorType);
        }

        string doorFrameTex = string.Format("gacha_doorwaku{0:D2}", doorType);
        if (!string.IsNullOrEmpty(doorBaseTex))
        {
            SetTextureToObject(normalDoorObject, doorBaseTex);
        }
        if (!string.IsNullOrEmpty(doorFrameTex))
        {
            SetTextureToObject(frameDoorObject, doorFrameTex);
        }
    }

    // 指定の閃光パーティクルテクスチャへ変更
    private void SetParticleTexture(int particleType)
    {
        if (particleFlashObs == null) return;

        ParticleSystem particleObj = particleFlashObs.GetComponent<ParticleSystem>();

        if (particleObj != null)
        {
            // The texture name uses a two-digit particle type, e.g. 2 gives gacha_flasheff02.
            string particleTex = string.Format("production/Gacha/textures/gacha_flasheff{0:D2}", particleType);
            Texture texture = Resources.Load(particleTex) as Texture;

            // Renderer.materials returns this renderer's own material instances, and each one gets
            // the same texture.
            Material[] materials = particleObj.renderer.materials;
            foreach (Material mat in materials)
            {
                mat.mainTexture = texture;
            }
        }
    }

    /// GachaDriverからコピー (重複するが面倒なのでこのまま)
    // 引数のオブジェクト配下のmeshにテクスチャ指定
    private void SetTextureToObject(GameObject obj, string textureName)
    {
        // 同時に使わないからテクスチャをキャッシュに乗せる必要はなし
        string textureFilePath = "production/Gacha/textures/" + textureName;
        // Example: gacha_doorbase03 is loaded from production/Gacha/textures/gacha_doorbase03
        // under Resources, then set on every material of the object's renderer.
        Texture texture = Resources.Load(textureFilePath) as Texture;

        Material[] materials = obj.renderer.materials;
        foreach (Material mat in materials)
        {
            mat.mainTexture = texture;
        }
    }

    private Rarity ConvertRarity(int _rarity)
    {
        return (Rarity)(int)System.Enum.ToObject(typeof(Rarity), _rarity);
    }
}
