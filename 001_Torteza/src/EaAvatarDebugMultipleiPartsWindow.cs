/*
 * Debug window that lists every part of one category on the edited avatar, with one input row per
 * part and a blank row at the end for adding another. Open binds the preview avatar, the avatar
 * info and the category, then RemakePartsInput rebuilds all rows. A row's Load or Remove button
 * calls back here and the request goes to AvatarEquipPreview; its completion callbacks rebuild the
 * rows again. partsInfoDictionary links each filled row to the part it shows. The button group and
 * background are then placed and sized from the row count.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarDebugMultipleiPartsWindow : MonoBehaviour
{
    /// <summary>
    /// This is the vertical step between rows in local units; it is negative so each new row sits
    /// below the previous one.
    /// </summary>
    private const float DEFAULT_MODEL_INPUT_Y = -100.0f;        // モデルインプットの高さ間隔の初期値

    public UILabel titleLabel;                                  // ウィンドウのタイトルテキスト
    public UISprite bgSprite;                                   // 黒背景

    public GameObject inputGroupObj;                            // インプットのグループオブジェクト
    public GameObject buttonGroupObj;                           // ボタンのグループオブジェクト

    protected AvatarObject avatarObj;                           // プレビュー用のアバターオブジェクト
    protected AvatarInfo avatarInfo;                            // 編集中のアバター情報
    protected AvatarInfo.PartsCategory category;                // パーツカテゴリ

    protected bool isOpened;                                    // 開いているかどうかのフラグ
    /// <summary>
    /// This is the local y of the first row; nothing in this class assigns it, so it stays 0.
    /// </summary>
    private float modelInputBaseY;                              // モデルインプットの基準の高さ

    private List<EaAvatarDebugPartsInput> partsInputList = new List<EaAvatarDebugPartsInput>();                                        // パーツインプットのリスト
    /// <summary>
    /// Only rows filled from existing parts are keys here; the blank trailing row is not.
    /// </summary>
    private Dictionary<EaAvatarDebugPartsInput, AvatarInfo.PartsInfo> partsInfoDictionary = new Dictionary<EaAvatarDebugPartsInput, AvatarInfo.PartsInfo>();    // パーツインプットと取得したパーツ情報の辞書リスト
    /// <summary>
    /// This is captured once in StartWindow, so each resize starts from the prefab's size instead
    /// of adding onto the previous resize.
    /// </summary>
    private Vector3 bgDefaultScale = Vector3.one;               // 黒背景の初期サイズ

    /// <summary>
    /// 開始時アクション
    /// </summary>
    void Start()
    {
        StartWindow();
    }

    /// <summary>
    /// 開始時アクション
    /// </summary>
    protected void StartWindow()
    {
        if (bgSprite != null)
        {
            bgDefaultScale = bgSprite.transform.localScale;
        }

        if (inputGroupObj != null)
        {
            // The input group placed in the prefab is removed; rows are built from a separate
            // prefab in RemakePartsInput.
            Destroy(inputGroupObj);
            inputGroupObj = null;
        }

        // The window stays hidden until Open, and isOpened matches that state.
        gameObject.SetActive(false);
        isOpened = false;
    }

    /// <summary>
    /// ウィンドウを開く
    /// </summary>
    /// <param name="_category">Category.</param>
    /// <param name="_avatarInfo">Avatar info.</param>
    public virtual void Open(
            AvatarInfo.PartsCategory _category,
            AvatarInfo _avatarInfo)
    {
        gameObject.SetActive(true);

        if(titleLabel != null)
        {
            titleLabel.text = AvatarInfo.GetPartsCategoryName(_category);
        }

        // The preview avatar is fetched on every Open and released on Close.
        avatarObj = AvatarEquipPreview.GetInstance().GetAvatarObject();
        this.avatarInfo = _avatarInfo;
        this.category = _category;

        // Rows are rebuilt before the window counts as open.
        RemakePartsInput();
        isOpened = true;
    }

    /// <summary>
    /// ウィンドウを閉じます。
    /// </summary>
    public void Close()
    {
        avatarObj = null;

        gameObject.SetActive(false);

        isOpened = false;
    }

    /// <summary>
    /// 閉まっているかどうかを返す
    /// </summary>
    /// <returns></returns>
    public bool IsClosed()
    {
        if (isOpened)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// IDの入力完了ハンドラ
    /// </summary>
    /// <param name="input">パーツインプット</param>
    public void OnSubmitPartsId(EaAvatarDebugPartsInput input)
    {
    }

    /// <summary>
    /// Loadボタンのハンドラ
    /// </summary>
    /// <param name="input">パーツインプット</param>
    public void OnLoadParts(EaAvatarDebugPartsInput input)
    {
        // The request uses the row's current ID and attach position. Rows are rebuilt only when
        // the preview reports through OnLoadFinishedParts.
        AvatarEquipPreview.GetInstance().AddParts(category, input.GetID(), input.GetAttachPositon(), OnLoadFinishedParts);
    }

    /// <summary>
    /// Removeボタンのハンドラ
    /// </summary>
    /// <param name="input">パーツインプット</param>
    public void OnRemoveParts(EaAvatarDebugPartsInput input)
    {
        // Rows without a dictionary entry, such as the blank trailing row, ignore Remove.
        if (partsInfoDictionary.ContainsKey(input))
        {
            AvatarEquipPreview.GetInstance().RemoveParts(partsInfoDictionary[input], OnRemoveFinishedParts);
        }
    }

    /// <summary>
    /// アタッチポジション変更ボタンのハンドラ
    /// </summary>
    /// <param name="input">パーツインプット</param>
    public void OnChangePosition(EaAvatarDebugPartsInput input)
    {
    }

    /// <summary>
    /// 閉じるボタンのハンドラ
    /// </summary>
    public void OnClose()
    {
        Close();
    }

    /// <summary>
    /// ロードの終了コールバック
    /// </summary>
    private void OnLoadFinishedParts(AvatarInfo.PartsInfo partsInfo)
    {
        RemakePartsInput();
    }

    /// <summary>
    /// リムーブの終了コールバック
    /// </summary>
    private void OnRemoveFinishedParts()
    {
        RemakePartsInput();
    }

    /// <summary>
    /// パーツ情報を作り直す
    /// </summary>
    private void RemakePartsInput()
    {
        // いったんパーツインプットをすべて削除
        foreach (EaAvatarDebugPartsInput input in partsInputList)
        {
            // Each row component sits on a child of its instantiated prefab, so destroying the
            // parent removes the whole row. Unity carries out Destroy at the end of the frame.
            Destroy(input.transform.parent.gameObject);
        }

        partsInputList.Clear();
        partsInfoDictionary.Clear();
        // The category's parts are read again from avatarInfo, so the rows reflect the latest load
        // or removal.
        AvatarInfo.PartsInfo[] partsArray = avatarInfo.FindPartsAllByCategory(category);

        int modelMax = 1;

        if (partsArray != null)
        {
            // There is always one extra row: for example, 2 existing parts give modelMax 3, and
            // the last row is blank for entering a new ID.
            modelMax = partsArray.Length + 1;
        }

        float modelInputY = modelInputBaseY;

        for (int i = 0; i < modelMax; i++)
        {
            var partsInputObj = Object.Instantiate (Resources.Load ("prefabs/avatar/debug/AvatarDebugPartsInput")) as GameObject;
            partsInputObj.transform.parent = transform;
            // With modelMax 3 the rows sit at local y 0, -100 and -200.
            partsInputObj.transform.localPosition = new Vector3(0.0f, modelInputY, 0.0f);
            partsInputObj.transform.localScale = Vector3.one;

            EaAvatarDebugPartsInput partsInput = partsInputObj.GetComponentInChildren<EaAvatarDebugPartsInput>();

            if (partsInput != null)
            {
                partsInput.Clear();
                partsInput.callbackLoad = OnLoadParts;
                partsInput.callbackRemove = OnRemoveParts;
                partsInput.callbackChangePosition = OnChangePosition;
                partsInputList.Add(partsInput);

                // Only the first partsArray.Length rows get an ID, a position and a dictionary
                // entry; the last row keeps the values from Clear.
                if (partsArray != null && i < partsArray.Length)
                {
                    partsInput.SetID(partsArray[i].PartsId);
                    partsInput.SetAttachPosition(partsArray[i].GetTopAttachPosition());
                    partsInfoDictionary.Add(partsInput, partsArray[i]);
                }
            }

            modelInputY += DEFAULT_MODEL_INPUT_Y;
		}

        if (buttonGroupObj != null)
        {
            // The buttons move down 60 units per row, so three rows put them at y -180.
            buttonGroupObj.transform.localPosition = new Vector3(0.0f, modelMax * -60, 0.0f);
        }

        UpdateBgScale(bgDefaultScale, modelMax);
    }

    /// <summary>
    /// 黒背景の大きさを変更する
    /// </summary>
    /// <param name="defaultScale">デフォルトの黒背景のスケール</param>
    /// <param name="modelMax">表示されているパーツ数</param>
    protected virtual void UpdateBgScale(Vector3 defaultScale, int modelMax)
    {
        if (bgSprite != null)
        {
            Vector3 bgScale = bgDefaultScale;
            // Height grows by 0.45 per row from the stored scale, so three rows add 1.35 to y.
            // This reads the bgDefaultScale field rather than the argument, and the call above
            // passes that same field.
            bgScale.y += 0.45f * modelMax;

            bgSprite.gameObject.transform.localScale = bgScale;
        }
    }
}
