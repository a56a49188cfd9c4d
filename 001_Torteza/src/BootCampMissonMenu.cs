/*
 * A scrolling mission list with a progress label and bar. SetMissionInfoList clears old rows and
 * builds the first ten at once, then Update creates one more row every half second through
 * CreateNextItem until the list ends. Rows are stacked downward at a fixed spacing. The progress
 * count in SetMissionInfoList counts only acquired bonuses, while OnUpdateMissionInfo also counts
 * manually received ones.
 */
using UnityEngine;
using System.Collections.Generic;


public class BootCampMissonMenu : BootCampBasePanelMenu
{
    private const int INIT_ITEM_MAX = 10;
    /// <summary>
    /// Sets the row spacing: row i is placed at y = -95 * i, so row 3 sits at -285.
    /// </summary>
    private const int ITEM_HEIGHT = 95;
    private const float CREATE_SPAN_SECONDS = 0.5f;

    public UIScrollView scrollView;

    public UILabel numberLabel;
    public UISprite progressSprite;

    private List<BootCampMissionListItem> items = new List<BootCampMissionListItem> ();
    private List<EaMissionInfo> missionInfoList;

    /// <summary>
    /// The next row to build lazily. A value of -1 means no rows are pending; Clear sets this.
    /// </summary>
    private int nextItemIndex = 1;
    private float waitSeconds;


    //----------------------------------------------------

    public void Destroy ()
    {
        foreach (BootCampMissionListItem item in items)
        {
            item.Destroy ();
        }

        items.Clear ();
    }

    public override void SetPanelAlpha (float _alpha)
    {
        base.SetPanelAlpha (_alpha);

        // Scrolling and every row's collider are enabled only while the panel alpha is above zero.
        bool enabled = (panelAlpha > 0.0f) ? true : false;

        scrollView.enabled = enabled;

        foreach (BootCampMissionListItem item in this.items)
        {
            item.collider.enabled = enabled;
        }
    }

    public void Clear ()
    {
        this.missionInfoList = null;
        // -1 makes any timer still running end in CreateNextItem without building a row.
        this.nextItemIndex = -1;
        
        foreach (BootCampMissionListItem item in items)
        {
            item.Destroy ();
        }
        
        items.Clear ();
    }

    public void SetMissionInfoList (List<EaMissionInfo> list)
    {
        this.Clear ();

        this.missionInfoList = list;
        
        int numCleared = 0;
        int numMission = missionInfoList.Count;
        
        for (int i = 0; i < numMission; ++i)
        {
            EaMissionInfo info = missionInfoList [i];

            if (i < INIT_ITEM_MAX)
            {
                BootCampMissionListItem item = this.CreateListItem (i);
                item.SetInfo (i, info);
                items.Add (item);
            }
            
            if (info.isAcquiredBonus)
            {
                numCleared++;
            }
        }
        
        this.numberLabel.text = numCleared.ToString () + " / " + numMission.ToString ();
        // The fill is the cleared share of all missions, so 3 cleared out of 12 gives 0.25.
        this.progressSprite.fillAmount = (float) numCleared / (float) numMission;
        
        // With exactly 10 missions, the timer still starts. Its first tick finds index 10 at or
        // past Count and sets -1 without creating a row.
        if (missionInfoList.Count >= INIT_ITEM_MAX)
        {
            this.nextItemIndex = INIT_ITEM_MAX;
            
            this.waitSeconds = CREATE_SPAN_SECONDS;
        }
    }
    
    private BootCampMissionListItem CreateListItem (int index)
    {
        GameObject itemObj = PrefabTools.Instantiate ("boot-camp/BootCampMissionListItem", this.scrollView.transform, true);
        
        itemObj.transform.localPosition = new Vector3 (0.0f, index * -ITEM_HEIGHT, 0.0f);
        
        BootCampMissionListItem item = itemObj.GetComponent <BootCampMissionListItem> ();
        item.SetBaseTransfom (this.transform);
        
        return item;
    }

    void Start ()
    {
    }

    void Update ()
    {
        // The timer counts down only while it is positive. CreateNextItem re-arms it after each
        // row it builds, so rows keep appearing every 0.5 seconds until the list runs out.
        if (waitSeconds > 0.0f)
        {
            waitSeconds -= Time.deltaTime;
            
            if (waitSeconds <= 0.0f)
            {
                this.waitSeconds = 0.0f;
                this.CreateNextItem ();
            }
        }
    }

    private void CreateNextItem ()
    {
        if (nextItemIndex >= 0)
        {
            if (nextItemIndex >= missionInfoList.Count)
            {
                nextItemIndex = -1;
            }
            else
            {
                BootCampMissionListItem item = this.CreateListItem (nextItemIndex);
                EaMissionInfo info = missionInfoList [nextItemIndex];
                item.SetInfo (nextItemIndex, info);
                nextItemIndex++;
                items.Add (item);
                
                waitSeconds = CREATE_SPAN_SECONDS;
            }
        }
    }
    
    public void OnUpdateMissionInfo ()
    {
        int numCleared = 0;
        int numMission = missionInfoList.Count;
        
        for (int i = 0; i < numMission; ++i)
        {
            EaMissionInfo info = missionInfoList [i];
            
            // Unlike SetMissionInfoList, this count also includes bonuses received manually from a
            // row.
            if (info.isAcquiredBonus || info.isManualReceivedBonus)
            {
                numCleared++;
            }
        }
        
        this.numberLabel.text = numCleared.ToString () + " / " + numMission.ToString ();
        this.progressSprite.fillAmount = (float) numCleared / (float) numMission;
    }
}
