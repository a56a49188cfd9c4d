/*
 * One row of the mission list. SetInfo fills the title, the background and marks, and one icon
 * with a count for each bonus slot. Clicking a cleared row whose bonus is unclaimed sends a bonus
 * request, which Update polls every frame; when it finishes, the row marks itself received, may
 * hand the slot positions to BootCampHomeUI for a drop animation, and redraws. Clicking an
 * uncleared row opens a help window holding an enlarged copy of the row. Awake must run before
 * SetInfo, because it builds the icon and label lists that SetInfo indexes.
 */
using UnityEngine;
using System.Collections.Generic;


public class BootCampMissionListItem : MonoBehaviour
{
    private const string BG_ON_SPRITE = "bc_mission_00";
    private const string BG_OFF_SPRITE = "bc_mission_02";
    private const string BG_PICK_UP_SPRITE = "bc_mission_01";

    public GameObject rootObj;
    public UISprite bgSprite;
    public UILabel label;
    public UISprite markSprite;
    
    public GameObject completeObj;
    public GameObject loadingObj;
    public GameObject receivedObj;
    
    /// <summary>
    /// These slots are parallel to cardIconList and countLabelList. Awake fills those two lists at
    /// the same indices, in slot order.
    /// </summary>
    public List<GameObject> bonusItemObjList = new List<GameObject>();
    private List<EaCardIcon> cardIconList = new List<EaCardIcon>();
    private List<UILabel> countLabelList = new List<UILabel>();

    private EaMissionInfo info;
    private int index;

    private Transform baseTransform;

    /// <summary>
    /// Set from the request in OnClickItem until UpdateWaitGetBonusApi sees the call finish. While
    /// it is set, clicks are ignored.
    /// </summary>
    private bool isWaitBonusApi;

    private Torteza.Net.ApiConnect bonusItemApi;


    //--------------------------------------------------------------

    void Awake ()
    {
        foreach (GameObject obj in this.bonusItemObjList)
        {
            EaCardIcon icon = obj.GetComponentInChildren <EaCardIcon> ();
            // Each slot is expected to hold a child named LabelCount that carries a UILabel.
            UILabel label = obj.transform.FindChild ("LabelCount").GetComponent <UILabel> ();
               
            this.cardIconList.Add (icon);
            this.countLabelList.Add (label);
        }
        
        // The overlays start hidden. SetInfo and OpenLoading turn them on later.
        if (this.completeObj != null)
        {
            this.completeObj.SetActive (false);
        }
        
        if (this.loadingObj != null)
        {
            this.loadingObj.SetActive (false);
        }

        if (this.receivedObj != null)
        {
            this.receivedObj.SetActive (false);
        }
    }

    public void SetInfo (int _index, EaMissionInfo _info)
    {
        this.index = _index;
        this.info = _info;
        
        if (this.label != null)
        {
            this.label.text = _info.title;
        }
        
        if (this.bgSprite != null && this.markSprite != null)
        {
            // A row whose bonus was acquired or manually received gets the off background and no
            // mark. Otherwise the mark shows only when the mission is cleared, which means a bonus
            // is still waiting to be claimed.
            if (this.info.isAcquiredBonus || this.info.isManualReceivedBonus)
            {
                this.bgSprite.spriteName = BG_OFF_SPRITE;
                this.markSprite.gameObject.SetActive (false);
            }
            else
            {
                this.bgSprite.spriteName = BG_ON_SPRITE;
                this.markSprite.gameObject.SetActive (this.info.isCleared);
            }
        }

        if (this.completeObj != null)
        {
            this.completeObj.SetActive (this.info.isAcquiredBonus);
        }

        if (this.receivedObj != null)
        {
            this.receivedObj.SetActive (this.info.isManualReceivedBonus);
        }
        
        // Slots beyond the mission's bonus count are hidden, and bonuses beyond the slot count are
        // not shown. With 3 slots and 2 bonuses, slots 0 and 1 are filled and slot 2 is hidden.
        for (int i = 0; i < this.bonusItemObjList.Count; ++i)
        {
            if (i < this.info.bonusItemList.Count)
            {
                this.bonusItemObjList [i].SetActive (true);
                
                EaMissionInfo.BonusItemInfo bonusItemInfo = this.info.bonusItemList [i];
                
                // アイコン
                this.cardIconList [i].Load (bonusItemInfo.iconPattern, bonusItemInfo.iconFileName);
                
                // 個数
                this.countLabelList [i].text = bonusItemInfo.count.ToString ();
            }
            else
            {
                this.bonusItemObjList [i].SetActive (false);
            }
        }
    }

    /// <summary>
    /// Turns off every way the row reacts to input. It is used on the display copy inside the help
    /// window.
    /// </summary>
    public void SetEnabledTouch (bool _enabled)
    {
        UIEventTrigger eventTrigger = this.GetComponent <UIEventTrigger> ();
           
        UIDragScrollView dragScrollView = this.GetComponent <UIDragScrollView> ();
        
        BoxCollider boxCollider = this.GetComponent <BoxCollider> ();
        
        if (eventTrigger != null)
        {
            eventTrigger.enabled = _enabled;
        }
        
        if (dragScrollView != null)
        {
            dragScrollView.enabled = _enabled;
        }
        
        if (boxCollider != null)
        {
            boxCollider.enabled = _enabled;
        }
    }

    public void SetBaseTransfom (Transform tf)
    {
        this.baseTransform = tf;
    }
    
    /// <summary>
    /// This Destroy takes no arguments, so the call inside resolves to Object.Destroy and removes
    /// the whole row GameObject.
    /// </summary>
    public void Destroy ()
    {
        Destroy (this.gameObject);
    }

    void Update ()
    {
        this.UpdateWaitGetBonusApi ();
    }

    private void UpdateWaitGetBonusApi ()
    {
        // Process advances the request once per frame. Nothing else happens until IsDone becomes
        // true.
        if (this.isWaitBonusApi && this.bonusItemApi != null)
        {
            this.bonusItemApi.Process ();
            
            if (this.bonusItemApi.IsDone == true)
            {
                if (this.bonusItemApi.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
                {
                    // ボーナス受け取り完了
                    // 表示を更新
                    this.info.isManualReceivedBonus = true;
                    
                    // The response is parsed for presentBoxCount. A missing key yields -1, which
                    // skips the drop animation.
                    JSONObject resultData = new JSONObject (this.bonusItemApi.ResponseJson, -2, false, false);
                    
                    JSONObjectWrapper wrapper = new JSONObjectWrapper (resultData);
                    
                    int presentBoxCount = wrapper.GetInt ("presentBoxCount", -1);

                    if (presentBoxCount > 0)
                    {
                        // ドロップアニメ用座標
                        Vector3[] fromPosList = new Vector3 [this.bonusItemObjList.Count];
                               
                        for (int i = 0; i < this.bonusItemObjList.Count; ++i)
                        {
                            fromPosList [i] = this.bonusItemObjList [i].transform.position;
                        }
                        
                        BootCampHomeUI.GetInstance ().OnReceivedMissionBonusItem (fromPosList, info, presentBoxCount);
                    }
                }
                else if (this.bonusItemApi.ResponseCode == BootCampApi.ERROR_CODE_BONUS_ALREADY_ACQUIRED)
                {
                    // 受け取り済
                    AppDebug.Log.Warning ("Already acquired bonus");
                    // The server says the bonus was already taken, so the row is marked received
                    // just as on success.
                    info.isManualReceivedBonus = true;
                }
                else
                {
                    // 受け取り失敗
                }
                 
                // 表示更新
                this.SetInfo (this.index, info);
                
                // The SetInfo refresh above runs for success, already-acquired and failure alike.
                // On failure the flags are unchanged, so the row stays claimable and a later click
                // sends the request again.
                this.CloseLoading ();

                this.isWaitBonusApi = false;
            }
        }
    }

    public void OnClickItem ()
    {
        if (isWaitBonusApi)
        {
            // リクエスト中は何も受け付けない
            return;
        }
        
        CntlAudio.GetInstance ().PlaySeBasicOn ();
        
        // A cleared row with an unclaimed bonus sends the request. A cleared row that is already
        // claimed only plays the sound. An uncleared row opens the help window.
        if (this.info.isCleared)
        {
            if (!this.info.isAcquiredBonus && !this.info.isManualReceivedBonus)
            {
                // ボーナス受け取りAPIを叩く
                this.bonusItemApi = BootCampApi.GetInstance ().RequestGetMissionBonus (this.info.missionId);
                
                this.OpenLoading ();
                
                this.isWaitBonusApi = true;
            }
        }
        else
        {
            // ミッション説明を表示
            this.OpenMissionHelp (this.info.missionId);
        }
    }

    private void OpenLoading ()
    {
        if (this.loadingObj != null)
        {
            this.loadingObj.SetActive (true);
        }
    }

    private void CloseLoading ()
    {
        if (this.loadingObj != null)
        {
            this.loadingObj.SetActive (false);
        }
    }

    private void OpenMissionHelp (int missionId)
    {
        // クリア前ミッション説明ウィンドウを開く
        GameObject windowObj = PrefabTools.Instantiate ("boot-camp/BootCampMissionHelpWindow", this.baseTransform, true);
        // The window opens at the row's world position.
        windowObj.transform.position = this.transform.position;
        
        // 説明テキスト取得
        BootCampMissionHelpWindow window = windowObj.GetComponent <BootCampMissionHelpWindow> ();
        string helpString = BootCampMissionHelpTable.GetInstance ().GetHelpString (missionId);
        window.SetText (helpString);
        window.SetCallbackOnClose (this.OnCloseMissionHelp);
        
        // ミッションパネルをコピーして並び替え
        GameObject listItemObj = GameObject.Instantiate (this.gameObject) as GameObject;
        // A copy of this row is parented under the window, 8 units above its centre.
        listItemObj.transform.parent = windowObj.transform;
        listItemObj.transform.localPosition = new Vector3 (0.0f, 8.0f, 0.0f);
        // 新たにTweenAnimationを用意するのが容易ではないので
        listItemObj.transform.localScale = Vector3.zero;
        
        // The copy cannot be touched. It keeps the zero scale set above unless it has a background
        // sprite, in which case it switches to the pick-up sprite and is shown at 1.2 times size.
        BootCampMissionListItem listItem = listItemObj.GetComponent <BootCampMissionListItem> ();
        listItem.SetEnabledTouch (false);
        
        if (listItem.bgSprite != null)
        {
            listItem.bgSprite.spriteName = BG_PICK_UP_SPRITE;
            listItem.transform.localScale = new Vector3 (1.2f, 1.2f, 1.2f);
        }
    }

    /// <summary>
    /// Passed to the help window as its close callback; it does nothing.
    /// </summary>
    private void OnCloseMissionHelp ()
    {
    }
}
