/*
 * Shows the parts of the selected tab as a four-column grid of large icons inside a scroll view,
 * and loads them in batches as the view scrolls down. RemakeList fetches the sorted parts for the
 * tab. RemakeIcon then reuses pooled icon objects, creates new ones only as needed, and loads the
 * first batch. Each frame, Update works out the top visible index from the scroll position, loads
 * the next batch once the view reaches the last loaded icon, waits until every loaded icon reports
 * done, and then activates only the icons near the view. Selecting an icon toggles it in the
 * shared selection and redraws every icon.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Torteza;

public class EaAvatarPartsBoxScrollUI : MonoBehaviour
{
    /// <summary>
    /// Icons per grid row. The index math in this class assumes four columns, and SetupIcon and
    /// GetViewTopIconIndex also write the same figure literally as 4.
    /// </summary>
    private const int ICON_IN_VIEW_WIDTH_MAX = 4;
    private const int ICON_IN_VIEW_ONE_MAX = 12;        //１画面あたりのアイコンの最大数
    private const int ICON_ONE_LOAD_DEFAULT_MAX = 48;   //１読み込みあたりのアイコンの最大数（デフォルト）

    /// <summary>
    /// Clip region centre and height that Start applies when the screen is taller than the base
    /// layout.
    /// </summary>
    private const float IPHONE5_PANEL_CENTER_Y = -208f;
    private const float IPHONE5_PANEL_HEIGHT = 600f;

    public UIScrollView scrollView;             //スクロールビュー
    public GameObject iconParentGameObj;        //アイコンの親のゲームオブジェクト
    public GameObject arrowUpGameObj;   //上へ移動ボタン
    public GameObject arrowDownGameObj; //下へ移動ボタン

    public Action callbackOnLoad;               // 追加のアイコンの読み込み開始時に呼ばれるコールバック。
    public Action callbackOnEnd;                // アイコンを読み込み完了時に呼ばれるコールバック。

    private EaAvatarEquipMenu menu;             //装備メニュー
    
    private UIPanel scrollPanel;                //スクロールビューのパネルコンポーネント

    private List<EaAvatarPartsIconLargeBox> currentIconList = new List<EaAvatarPartsIconLargeBox>(); //アイコンのコンポーネント
    private List<AvatarInfo.PartsInfo> currentPartsInfoList = new List<AvatarInfo.PartsInfo>(); //パーツ情報一覧

    private EaAvatarBaseUtility.TabInfo tabInfo; //パーツタブごとの情報
    private UnityEngine.Object prefabIconObj;    //アイコンのプレハブ

    private bool isUsedArrow; //スクロールの矢印を使用するか
    /// <summary>
    /// Set to 0 in Awake and to -1 by ClearParams. Update overwrites it from the scroll position on
    /// the next frame.
    /// </summary>
    private int topIconIndex = -1; //アイコンの最上部のインデックス
    private int topLoadIconIndex;  //アイコンの読み込み最上部インデックス
    /// <summary>
    /// Index of the last icon that has been given data. LoadNextIcon continues from the index after
    /// it.
    /// </summary>
    private int lastLoadIconIndex; //アイコンの読み込み最終インデックス
    /// <summary>
    /// True while the list has more parts than have been loaded. UpdateIconPosition requests
    /// further batches only while it is set.
    /// </summary>
    private bool isDelayLoadIcon;  //アイコンを時間差で読み込むか
    /// <summary>
    /// Set by LoadNextIcon and cleared by UpdateIconNextLoading once every loaded icon is done.
    /// Visibility updates pause in the meantime.
    /// </summary>
    private bool isLoadingNextIcon;//次のアイコンを読み込み中かどうか。
    /// <summary>
    /// Bounds every per-icon loop, so entries in currentIconList past this count are pooled objects
    /// without current data.
    /// </summary>
    private int currentIconCount;  //現在の表示のアイコンの数（読み込んだアイコンの数）
    private int oldIViewTopIndex = -1; //以前のアイコンの最上部インデックス
    private int oldIViewLastIndex = -1; //以前のアイコンの最終インデックス
    /// <summary>
    /// Reset at the start of each Update, and set when the top row changes or when a batch finishes
    /// loading.
    /// </summary>
    private bool isChangedIconView; //アイコンの表示が変更になったか。

    private Action callbackUpdated; //装備が変更になったときに呼ばれるコールバック

    /// <summary>
    /// Set in Awake to 48, or to 24 on low-spec devices.
    /// </summary>
    private int iconOneLoadMax = ICON_ONE_LOAD_DEFAULT_MAX; //１読み込みあたりのアイコン最大数（環境依存）
    private int iconOneViewMax = ICON_IN_VIEW_ONE_MAX;      //１画面あたりのアイコンの最大数（環境依存）

	void Awake()
    {
        this.topIconIndex = 0;
        this.prefabIconObj = Resources.Load("prefabs/avatar/box/AvatarPartsLargeBoxIcon");

        this.iconOneLoadMax = ICON_ONE_LOAD_DEFAULT_MAX;
		if (GameSetting.IsLowSpecDevice()) {
            this.iconOneLoadMax = 24;
		}

        this.iconOneViewMax = ICON_IN_VIEW_ONE_MAX;
        if (EaNGUIIphone5PositionScript.ScreenDiffHeight > 0)
        {
            // Taller screens show one more row, so 12 icons per screen becomes 16.
            this.iconOneViewMax += ICON_IN_VIEW_WIDTH_MAX;
        }
    }

    void Start()
    {
        this.menu = EaAvatarEquipMenu.GetInstance();
        if(this.scrollView != null) {
            this.scrollPanel = this.scrollView.GetComponent<UIPanel>();
            // 画面が縦長の場合は描画範囲を広げて調整
            if (this.scrollPanel != null && EaNGUIIphone5PositionScript.ScreenDiffHeight > 0) {
                // Only the clip region's centre y and its height (w) change; x and width stay as
                // set on the panel.
                Vector4 clipRange = this.scrollView.panel.baseClipRegion;
                clipRange.y = IPHONE5_PANEL_CENTER_Y;
                clipRange.w = IPHONE5_PANEL_HEIGHT;
                this.scrollView.panel.baseClipRegion = clipRange;
            }
        }
    }
	void Update()
    {
        this.isChangedIconView = false;

        // アイコンの一番上のインデックスを更新
        int viewTopIndex = this.GetViewTopIconIndex();
        // The comparison happens before the field is overwritten, which lets UpdateIconViewEnabled
        // run only when the view has moved by at least one row.
        if (this.topIconIndex != viewTopIndex)
        {
            this.isChangedIconView = true;
        }
        this.topIconIndex = viewTopIndex;

        // アイコンの表示位置を更新
        this.UpdateIconPosition();

        // 次アイコンの読み込み中か確認
        this.UpdateIconNextLoading();

        // アイコンの表示を更新
        this.UpdateIconViewEnabled();
	}

    // アイコンの表示位置を更新
    private void UpdateIconPosition()
    {
        if (this.isDelayLoadIcon)
        {
            // Example with 48 per batch: icons 0 to 47 are loaded and lastLoadIconIndex is 47, so
            // the next batch is requested once the last visible index reaches 47.
            int tLastIconIndex = this.GetViewLastIconIndex();
            if (tLastIconIndex >= this.lastLoadIconIndex)
            {
                this.LoadNextIcon();
                if (!this.scrollView.isDragging)
                {
                    // Only done when no drag is in progress, so an ongoing drag is not cut short
                    // by the release.
                    this.scrollView.Press(false);
                }
            }
        }
    }

    // 次アイコンの読み込み中か確認
    private void UpdateIconNextLoading()
    {
        if (this.isLoadingNextIcon)
        {
            // Returns early while any loaded icon is still loading, so this check repeats every
            // frame until the whole batch is done.
            for (int i = 0; i < this.currentIconCount; i++)
            {
                if (!this.currentIconList[i].IsLoadDone())
                {
                    return;
                }
            }
            this.isLoadingNextIcon = false;
            // Once the batch is complete, every icon's view is refreshed, the end callback runs,
            // and a visibility pass is forced.
            this.UpdateInfo();
            if (this.callbackOnEnd != null)
            {
                this.callbackOnEnd();
            }
            this.isChangedIconView = true;
        }
    }

    // アイコンの表示を更新
    private void UpdateIconViewEnabled()
    {
        // Visibility is left alone while a batch loads; the flag set when loading finishes
        // triggers the pass later.
        if (this.isLoadingNextIcon)
        {
            return;
        }
        if (this.isChangedIconView)
        {
            // After ClearParams both old bounds are -1, so the first pass hides the whole loaded
            // range from 0 to currentIconCount - 1.
            if (this.oldIViewTopIndex == -1)
            {
                this.oldIViewTopIndex = 0;
            }
            if (this.oldIViewLastIndex == -1)
            {
                this.oldIViewLastIndex = this.currentIconCount - 1;
            }
            for (int i = this.oldIViewTopIndex; i <= this.oldIViewLastIndex; i++)
            {
                if (i < 0 || i >= this.currentIconCount)
                {
                    continue;
                }
                EaAvatarPartsIconLarge tIconCom = this.currentIconList[i];
                // Only icons that have finished loading are deactivated here, so an icon that is
                // still loading stays active.
                if (tIconCom.IsLoadDone())
                {
                    tIconCom.gameObject.SetActive(false);
                }
            }

            int viewTopIndex = this.topIconIndex;
            int tViewLastIndex = this.GetViewLastIconIndex();
            // One extra row is shown below the computed last index. Example with 12 per screen: a
            // top index of 8 gives a last index of 12 + 4 + 7 = 23, so icons 8 to 27 are
            // activated, clamped to currentIconCount - 1.
            int viewLastIndex = tViewLastIndex + ICON_IN_VIEW_WIDTH_MAX;
            if (viewLastIndex >= this.currentIconCount)
            {
                viewLastIndex = this.currentIconCount - 1;
            }
            // A negative top index, which occurs when the scroll y is at or below minus one row
            // height, is skipped by the bound check inside the loop.
            for (int i = viewTopIndex; i <= viewLastIndex; i++)
            {
                if (i < 0 || i >= this.currentIconCount)
                {
                    continue;
                }
                EaAvatarPartsIconLarge tIconCom = this.currentIconList[i];
                tIconCom.gameObject.SetActive(true);
            }
            // The first and last loaded icons stay active whatever the scroll position, so both
            // ends of the grid remain present under the icon parent.
            if (this.currentIconCount > 0)
            {
                this.currentIconList[0].gameObject.SetActive(true);
                this.currentIconList[this.currentIconCount - 1].gameObject.SetActive(true);
            }
            // The shown range is remembered so that the next pass hides exactly these icons before
            // it shows the new range.
            this.oldIViewTopIndex = viewTopIndex;
            this.oldIViewLastIndex = viewLastIndex;

        }
    }

    // アイコンが変更になったときのコールバックを設定
    public void SetCallbackUpdated(Action callback)
    {
        this.callbackUpdated = callback;
    }

    // 現在のタブと等しいか
    public bool IsSameTabInfo(EaAvatarBaseUtility.TabInfo _tabInfo)
    {
        return this.tabInfo == _tabInfo;
    }

    // 選択状況を更新
    public void UpdateSelectedTab()
    {
        // Does nothing until a tab has been set; otherwise the selection is cleared and the list
        // rebuilt even if the tab is unchanged.
        if (this.tabInfo == null)
        {
            return;
        }
        AvatarPartsBoxData.ClearSelectedParts();
        this.RemakeList();
    }

    // 選択されているタブを設定
    public void SetSelectedTab(EaAvatarBaseUtility.TabInfo _tabInfo)
    {
        // Passing the tab that is already shown leaves the list and the selection untouched.
        if (this.tabInfo != _tabInfo)
        {
            this.tabInfo = _tabInfo;
            AvatarPartsBoxData.ClearSelectedParts();
            this.RemakeList();
        }
    }

    // 最新の情報へ更新
    public void UpdateInfo()
    {
        // Refreshes every pooled icon, including those past currentIconCount.
        for (int i = 0; i < this.currentIconList.Count; i++)
        {
            EaAvatarPartsIconLargeBox icon = this.currentIconList[i];
            icon.UpdateView();
        }
    }

    // アイテムリストを上に動かした
    public void OnMoveUpScroll()
    {
    }

    // アイテムリストを下に動かした
    public void OnMoveDownScroll()
    {
    }

    private void OnOpenAvatarPartsInfo(AvatarInfo.PartsInfo partsInfo)
    {
        EaAvatarPartsInfoWindow tInfoWindow = EaAvatarPartsInfoWindow.GetInstance();
        if (tInfoWindow != null)
        {
            tInfoWindow.Open(partsInfo, AvatarPartsBoxData.GetSexs());
        }
    }
    private void OnCloseAvatarPartsInfo()
    {
        EaAvatarPartsInfoWindow tInfoWindow = EaAvatarPartsInfoWindow.GetInstance();
        if (tInfoWindow != null)
        {
            tInfoWindow.CloseWithAnimation();
        }
    }

    // パーツ情報が選択されたとき
    private void OnSelectedPartsInfo(AvatarInfo.PartsInfo partsInfo) {
        CntlAudio.GetInstance().PlaySeBasicOn();
        // Tapping toggles the part's membership in the shared selection held by
        // AvatarPartsBoxData, then all icons redraw to show the change.
        if (AvatarPartsBoxData.HasSelectedParts(partsInfo))
        {
            AvatarPartsBoxData.RemoveSelectedParts(partsInfo);
        }
        else
        {
            AvatarPartsBoxData.AddSelectedParts(partsInfo);
        }
        this.UpdateIconView();

        // 変更が加わったときのコールバックがあれば呼び出す。
        if (this.callbackUpdated != null)
        {
            this.callbackUpdated();
        }
    }

    // 現在のリストの状況を作成し直す。
    private void RemakeList()
    {
        // 作りなおす前に位置リセット
        this.scrollView.ResetPosition();
        // The scroll transform and the panel clip offset are zeroed together so the rebuilt grid
        // starts at the top and GetViewTopIconIndex reads 0.
        this.scrollView.transform.localPosition = Vector3.zero;
        this.scrollPanel.clipOffset = Vector2.zero;

        this.currentPartsInfoList = AvatarPartsBoxData.GetSortPartsInfoList(tabInfo);
        this.RemakeIcon(currentPartsInfoList);

        // 表示数が１画面よりも多い場合だけ、矢印を表示
        if (this.currentPartsInfoList.Count > this.iconOneViewMax)
        {
            this.SetVisibleArrow(true);
        }
        else
        {
            this.SetVisibleArrow(false);
        }
    }

    // アイコンを作り直す
    private void RemakeIcon(List<AvatarInfo.PartsInfo> partsList)
    {
        // Old icons have their loaded content released and are hidden first. They stay in
        // currentIconList as a pool that the loop below reuses.
        this.HiddenIcon();
        this.ClearParams();

        for (int i = 0; i < partsList.Count; i++)
        {
            AvatarInfo.PartsInfo tAvatarInfo = partsList[i];
                
            GameObject iconObj;
            EaAvatarPartsIconLargeBox iconCom = null;
            if (i == 0)
            {
                tAvatarInfo.Print();
            }

            // 既に作成したアイコンを利用して、データを読み込む
            if (i < this.currentIconList.Count)
            {
                iconObj = this.currentIconList[i].gameObject;
                iconCom = this.currentIconList[i];
                this.SetupIcon(i, iconCom);
            }
            // アイコンを作成
            else if (i < this.iconOneLoadMax)
            {  
                iconCom = this.CreateIcon(i);
                this.currentIconList.Add(iconCom);
            }

            // アイコンにデータを読み込ませる
            if (iconCom != null && i < this.iconOneLoadMax)
            {
                iconCom.LoadIcon(partsList[i], AvatarPartsBoxData.GetCurrentSexs());
                this.lastLoadIconIndex = i;
                this.currentIconCount++;
            }
        }

        // ある程度の表示数があればアイコン情報を時間差で読み込む
        if(partsList.Count > this.iconOneLoadMax)
        {
            this.isDelayLoadIcon = true;
        }

        // 余っているアイコンを無効化
        for (int i = this.currentIconCount; i < this.currentIconList.Count; i++)
        { 
            this.currentIconList[i].gameObject.SetActive(false);
        }

        if(this.currentIconCount > this.iconOneViewMax)
        {
            this.arrowUpGameObj.SetActive(true);
            this.arrowDownGameObj.SetActive(true);

            this.isUsedArrow = true;
        }
    }
    // パラメータをクリア
    private void ClearParams()
    {
        this.topIconIndex = -1;
        this.lastLoadIconIndex = 0;
        this.isDelayLoadIcon = false;
        this.currentIconCount = 0;
        this.oldIViewTopIndex = -1;
        this.oldIViewLastIndex = -1;
    }

    // アイコンを作成
    private EaAvatarPartsIconLargeBox CreateIcon(int index)
    {
        GameObject iconObj = (GameObject)Instantiate(this.prefabIconObj);
        iconObj.name = "Icon" + index;
        EaAvatarPartsIconLargeBox iconCom = iconObj.GetComponent<EaAvatarPartsIconLargeBox>();
        this.SetupIcon(index, iconCom);
        return iconCom;
    }

    // アイコンをセットアップ
    private void SetupIcon(int index, EaAvatarPartsIconLargeBox iconCom)
    {
        GameObject iconObj = iconCom.gameObject;
        iconCom.SetEnabledPressEvent(true);
        iconCom.SetCallbackInfo(this.OnOpenAvatarPartsInfo, this.OnCloseAvatarPartsInfo);
        iconCom.SetCallbackSelected(this.OnSelectedPartsInfo);
        iconCom.SetScrollView(this.scrollView);
        iconCom.SetMode(EaAvatarPartsIconLarge.Mode.Select);
        // The scale is saved before reparenting and written back afterwards.
        Vector3 tLocalScale = iconObj.transform.localScale;
        iconObj.transform.parent = this.iconParentGameObj.transform;
        // Grid placement comes from the index: the column is index % 4 and the row is index / 4.
        // Example with the default height of 140: index 5 sits at x 130, y -140.
        float posX = (index % 4) * EaAvatarPartsBoxUtility.ICON_LARGE_SPAN_WIDTH;
        float posY = (index / 4) * EaAvatarPartsBoxUtility.GetIconHeight() * -1;
        iconObj.transform.localPosition = new Vector3(posX, posY, 0);
        iconObj.transform.localScale = tLocalScale;
        iconObj.SetActive(true);
    }

    // 追加のアイコンを読み込む
    private void LoadNextIcon()
    {
        // Example: with lastLoadIconIndex 47, 48 per batch and 70 parts, maxIndex is min(95, 69) =
        // 69. Icons 48 to 69 load, currentIconCount becomes 70, and delay loading ends because 70
        // >= 70.
        int maxIndex = this.lastLoadIconIndex + this.iconOneLoadMax;
        maxIndex = Mathf.Min(maxIndex, this.currentPartsInfoList.Count - 1);
        for (int index = this.lastLoadIconIndex + 1; index <= maxIndex; index++)
        {
            EaAvatarPartsIconLargeBox iconCom;
            if (index >= this.currentIconList.Count)
            {
                iconCom = this.CreateIcon(index);
                this.currentIconList.Add(iconCom);
            }
            else
            {
                iconCom = this.currentIconList[index];
                this.SetupIcon(index, iconCom);
            }
            iconCom.LoadIcon(this.currentPartsInfoList[index], AvatarPartsBoxData.GetCurrentSexs());
        }
        this.topLoadIconIndex = this.lastLoadIconIndex + 1;
        this.lastLoadIconIndex = maxIndex;
        this.currentIconCount = maxIndex + 1;
        if (this.lastLoadIconIndex + 1 >= this.currentPartsInfoList.Count)
        {
            this.isDelayLoadIcon = false;
        }

        // Marks the batch as pending so UpdateIconNextLoading waits for it before visibility
        // updates resume.
        this.isLoadingNextIcon = true;

        // 下までスクロールを終了したときのコールバックがあれば呼び出す。
        if (this.callbackOnLoad != null)
        {
            this.callbackOnLoad();
        }
    }

    // アイコンを削除
    private void DeleteIcon()
    { 
        // Destroys the pooled objects and empties the list, so the next RemakeIcon creates every
        // icon anew.
        foreach (var icon in this.currentIconList)
        {
            UnityEngine.Object.Destroy(icon.gameObject);
        }
        this.currentIconList.Clear();
    }

    // アイコンを隠す
    private void HiddenIcon()
    {
        if (this.currentIconList == null)
        {
            return;
        }
        foreach (var icon in this.currentIconList)
        {
            // DestroyIcon is called before deactivation on every pooled icon, loaded or not.
            icon.DestroyIcon();
            icon.gameObject.SetActive(false);
        }
    }

    // アイコンの表示を更新
    private void UpdateIconView()
    {
        if (this.currentIconList == null)
        {
            return;
        }
        foreach (var icon in this.currentIconList) {
            icon.UpdateView();
        }
    }

    // 矢印を表示・非表示を設定する
    private void SetVisibleArrow(bool _visible)
    {
        if (this.arrowUpGameObj != null && this.arrowDownGameObj != null)
        {
            this.arrowUpGameObj.SetActive(_visible);
            this.arrowDownGameObj.SetActive(_visible);
        }
    }

    // 一番上のアイコンのインデックスを取得
    private int GetViewTopIconIndex()
    {
        float viewTopIconY = this.scrollView.transform.localPosition.y;
        float iconHeight = EaAvatarPartsBoxUtility.GetIconHeight() + EaAvatarPartsBoxUtility.ICON_LARGE_SPAN_MARGIN_Y;       //アイコンの高さ
        // A row is the icon height plus the margin. Example with the default height: 140 + 5 =
        // 145, so y 300 gives 300 / 145, truncated to 2, which becomes index 2 * 4 = 8. The cast
        // truncates toward zero, so any y strictly between -145 and 145 gives 0.
        int iconTopIndex = (int)(viewTopIconY / iconHeight);
        iconTopIndex *= 4; //横４列

        return iconTopIndex;
    }

    // 一番下のアイコンのインデックスを取得
    private int GetViewLastIconIndex()
    {
        // 一番上のアイコンのインデックスを取得
        int topIndex = this.GetViewTopIconIndex();

        // アイコンの数が0以下の場合は初期値を返す。
        if (this.currentIconList.Count <= 0)
        {
            // With no icons this returns 0, which UpdateIconPosition then compares against
            // lastLoadIconIndex.
            return 0;
        }

        // アイコンの数が画面あたりのアイコン数以下の場合は一番下として、数-1を返す。
        if (this.currentIconList.Count <= this.iconOneViewMax)
        {
            // When every pool entry fits on one screen, the last entry is the last index whatever
            // the scroll position.
            return this.currentIconList.Count - 1;
        }
        // Reaches one row beyond a screen's worth past the top index. Example with 16 per screen
        // and top index 0: 16 + 4 - 1 = 19. The count used is the whole pool, not only the loaded
        // icons.
        int iconIndexLast = this.iconOneViewMax + ICON_IN_VIEW_WIDTH_MAX + (topIndex - 1);

        // アイコンのインデックスが全体の数を超えた場合は、最後のインデックスを返す。
        if (iconIndexLast >= this.currentIconList.Count)
        {
            iconIndexLast = this.currentIconList.Count - 1;
        }

        return iconIndexLast;
    }
}
