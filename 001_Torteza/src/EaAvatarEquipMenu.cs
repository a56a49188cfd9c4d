/*
 * Drives the avatar equipment menu screen. It builds its sub-windows (sort group, parts info,
 * message and coordinate group windows), routes main category changes to the icon tab group, the
 * sort group and the preview camera, and passes equip, undo and help actions to the shared
 * preview, history and settings objects. The static instance is set at the end of Start and
 * cleared in Destroy. sortTabList is indexed by the main category tab index, which ties the
 * category tabs to the sort types.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;

public class EaAvatarEquipMenu : EaAvatarBaseEquipMenu
{
    private const string SPRITE_NAME_UNDO_ON = "undo_on";
    private const string SPRITE_NAME_UNDO_OFF = "undo_off";

    private const string PREFAB_PARTS_INFO_WINDOW = "avatar/equip/AvatarEquipPartsInfoWindow";
    private const string PREFAB_MESSAGE_WINDOW = "avatar/equip/AvatarEquipMessageWindow";

    public EaAvatarEquipStatusUI statusUI;
    public EaTabButtonGroup mainCategoryGroup; // カテゴリータブ選択.
    public EaAvatarEquipIconTabGroupUI equipGroupList;        // 各カテゴリ毎に装備できる装飾品一覧.
    public EaAvatarEquipSelectedGroupUI selectedGroupUI;  // 選択されている装備グループUI.
    public EaAvatarEquipHelpUI helpUI;                      // ヘルプ用画像.
    public GameObject itemGroupGameObj;                      // 項目選択項目のグループ.
    public UISprite undoSprite;                              // 元に戻す ボタン画像.

    private EaAvatarPartsInfoWindow partsInfoWindow;        // 大きいアイコン用.
    public EaAvatarEquipSortGroupUI itemSortGroupUI;
    private EaAvatarMessageWindow messageWindow;            // メッセージウィンドウ.

    // 現在のメイン装備に紐づいているソート種.
    private List<EaAvatarBaseUtility.SortTabType> sortTabList = new List<EaAvatarBaseUtility.SortTabType>
    {
        EaAvatarBaseUtility.SortTabType.Clothes,
        EaAvatarBaseUtility.SortTabType.Weapon,
        EaAvatarBaseUtility.SortTabType.Face
    };

    // オーバー挿げ替え警告ウィンドウ.
    private AvatarInfo.PartsInfo equipPartsInfo = null;        // 警告開催時に装備を一時保存する.

    /// <summary>
    /// Null before Start has run and after Destroy, so callers of GetInstance must check the
    /// result.
    /// </summary>
    private static EaAvatarEquipMenu instance = null;
    public static EaAvatarEquipMenu GetInstance()
    {
        return instance;
    }

    void Start()
    {
        this.Initilize();

        // データが来たかのコールバックを設定する.
        if (this.equipGroupList != null) {
            // Only reaches the scroll list if this runs before the icon tab group's Start, which
            // copies the callbacks into the list it creates.
            this.equipGroupList.SetCallbackLoadIcon(this.OnLoadIcon, this.OnEndIcon);
        }

        instance = this;
    }

    /// <summary>
    /// Coroutine that spreads window creation over several frames with 0.25 s pauses; each pause
    /// follows a step that ran. If every step runs, it takes about 1 s.
    /// </summary>
    private IEnumerator CreateWindow()
    {
        yield return new WaitForSeconds(0.25f);

        // 装備しているものを管理するウィンドウ. コストの関係によりリソース取得はすべて非同期でロードを考慮しない.
        if (this.selectedGroupUI != null) {
            this.selectedGroupUI.CreateGroupWindow(this.transform);
            yield return new WaitForSeconds(0.25f);
        }

        // 大きいアイコン用.
        if (this.partsInfoWindow == null) {
            GameObject prefab = PrefabTools.Instantiate(PREFAB_PARTS_INFO_WINDOW, this.transform, true);
            this.partsInfoWindow = prefab.GetComponent<EaAvatarPartsInfoWindow>();
            yield return new WaitForSeconds(0.25f);
        }

        // メッセージウィンドウ.
        if (this.messageWindow == null) {
            GameObject prefab = PrefabTools.Instantiate(PREFAB_MESSAGE_WINDOW, this.transform, true);
            this.messageWindow = prefab.GetComponent<EaAvatarMessageWindow>();
            yield return new WaitForSeconds(0.25f);
        }
    }
    
    /// <summary>
    /// Destroys child windows and nulls them so a later CreateMenu rebuilds them, then clears the
    /// static instance before the base teardown.
    /// </summary>
    public override void Destroy()
    {
        if (this.itemSortGroupUI != null) {
            this.itemSortGroupUI.Destroy();
            this.itemSortGroupUI = null;
        }
        if (this.partsInfoWindow != null) {
            this.partsInfoWindow.Destroy();
            this.partsInfoWindow = null;
        }
        if (this.messageWindow != null) {
            this.messageWindow.Destroy();
            this.messageWindow = null;
        }

        instance = null;
        base.Destroy();
    }

    public override void CreateMenu()
    {
        // カテゴリー変更時.
        if(this.mainCategoryGroup != null) {
            this.mainCategoryGroup.SetCallbackSelected(this.OnChangedMainCategory);
        }

        // 項目選択するグループ.
        if(this.itemSortGroupUI == null) {
            // Instantiated under itemGroupGameObj, so that field must be assigned before
            // CreateMenu.
            GameObject prefab = PrefabTools.Instantiate("avatar/equip/AvatarEquipSortGroup", this.itemGroupGameObj.transform, true);
            this.itemSortGroupUI = prefab.GetComponent<EaAvatarEquipSortGroupUI>();
            this.itemSortGroupUI.SetCallbackSelected(this.OnSelectedItemSort);
        }

        // undo.
        if (this.undoSprite != null) {
            this.undoSprite.spriteName = SPRITE_NAME_UNDO_OFF;
        }

        // ヘルプ.
        if(this.helpUI != null) {
            this.helpUI.Close();
        }
        // 装備しているものを管理するウィンドウ.
        if (this.selectedGroupUI != null) {
            // Unlike the other windows, this call is not guarded by a null check; each CreateMenu
            // makes a new group window.
            this.selectedGroupUI.CreateGroupWindow(this.transform);
        }

        // 大きいアイコン用.
        if (this.partsInfoWindow == null) {
            GameObject prefab = PrefabTools.Instantiate(PREFAB_PARTS_INFO_WINDOW, this.transform, true);
            this.partsInfoWindow = prefab.GetComponent<EaAvatarPartsInfoWindow>();
        }

        // メッセージウィンドウ.
        if (this.messageWindow == null) {
            GameObject prefab = PrefabTools.Instantiate(PREFAB_MESSAGE_WINDOW, this.transform, true);
            this.messageWindow = prefab.GetComponent<EaAvatarMessageWindow>();
        }
    }

    /// <summary>
    /// Every start opens on the Clothes category, which also resets the sort type and camera
    /// through SetSelectedMainCategory.
    /// </summary>
    public override void StartMenu()
    {
        this.statusUI.PlayAnimation();
        this.SetSelectedMainCategory((int)EaAvatarBaseUtility.MainTabCategory.Clothes);
        this.UpdateMenu();
    }

    public override void UpdateMenu()
    {
        this.UpdateAvatarStatus();

        if (this.selectedGroupUI != null) {
            this.selectedGroupUI.UpdateSelectedLabel();
        }
    }

    // アバターのステータスUIを更新する.
    public override void UpdateAvatarStatus()
    {
        this.statusUI.UpdateStatus();
    }

    // メッセージウィンドウを取得する.
    public EaAvatarMessageWindow GetMessageWindow()
    {
        return this.messageWindow;
    }

    // 現在のメニューのソートタイプを取得する.
    public EaAvatarBaseUtility.SortTabType GetCurrentSortTabType()
    {
        // Example: with the Weapon tab, index 1, this returns SortTabType.Weapon.
        return sortTabList[this.mainCategoryGroup.GetSelectedIndex()];
    }

    // ズームを更新する.
    public override void ChangeZoomValue(float value)
    {
        // ズーム用のスライダーを更新する.
        if (this.zoomSlider != null) {
            this.zoomSlider.SetValue(value);
        }
    }

    // パーツ情報UIを更新する.
    public override void UpdatePartsInfoUI()
    {
        if (this.equipGroupList != null) {
            this.equipGroupList.UpdateIconInfo();
        }
    }

    // UNDOスプライトを更新する.
    public override void UpdateUndoSprite()
    {
        AvatarEquipHistory history = AvatarEquipHistory.GetInstance();
        // Undo appears active only while the history holds at least one entry.
        if(history.Count > 0) {
            this.undoSprite.spriteName = SPRITE_NAME_UNDO_ON;
        }
        else {
            this.undoSprite.spriteName = SPRITE_NAME_UNDO_OFF;
        }
    }

    // 選択中のアバターパーツ装備.
    private void UpdatePreviewParts(AvatarInfo.PartsInfo partsInfo)
    {
        AvatarEquipPreview preview = AvatarEquipPreview.GetInstance();
        preview.UpdateParts(partsInfo);

        // Runs after the parts update so the sprite reflects the history after the change.
        this.UpdateUndoSprite();
    }

    // メインカテゴリーの切り替え.
    private void SetSelectedMainCategory(int index)
    {
        // Groupの更新.
        this.equipGroupList.SetSelectedAtIndex(index);

        // ソートを切り替える.
        if(this.itemSortGroupUI != null) {
            // Each category has its own default sort, and the sort window is closed so it does not
            // stay open on the previous category's options.
            this.itemSortGroupUI.ChangeDefaultSortType(this.sortTabList[index]);
            this.itemSortGroupUI.CloseWindow(true);
        }

        // カメラ位置変更.
        if(index == (int)(EaAvatarBaseUtility.MainTabCategory.Face)) {
            // Only the Face category moves the camera to the face; every other category uses the
            // default position.
            AvatarEquipPreview.GetInstance().SetCameraPositionToFace();
        }
        else {
            AvatarEquipPreview.GetInstance().SetCameraPositionToDefault();
        }
    }

    public void OpenHelpWeapon()
    {
        if(this.helpUI != null) {
            // The animation depends on the stored enable flag, but the time is saved whenever
            // helpUI exists, even if nothing played.
            if(AvatarEquipData.IsEnabledHelpWeapon) {
                this.helpUI.PlayWeapon();
            }
            // 日時保存.
            GameSetting.SaveAvatarEquipTimeByType(GameSetting.AvatarEquipTimeType.Weapon, System.DateTime.Now);
        }
    }

    public void CloseHelpWeapon()
    {
        if(this.helpUI != null) {
            this.helpUI.Close();
        }
    }

    public void OpenHelpPartsDetail()
    {
        if(this.helpUI != null) {
            if(AvatarEquipData.IsEnabledHelpPartsDetail) {
                this.helpUI.PlayDetailParts();
            }
            // 日時保存.
            GameSetting.SaveAvatarEquipTimeByType(GameSetting.AvatarEquipTimeType.DetailParts, System.DateTime.Now);
        }
    }

    public void CloseHelpPartsDetail()
    {
        if(this.helpUI != null) {
            this.helpUI.Close();
        }
    }

    // カテゴリーが変更された.
    private void OnChangedMainCategory(EaTabButtonGroup group, int index)
    {
        if(this.equipGroupList != null) {

            int currentIndex = this.equipGroupList.GetSelectedIndex();
            // Choosing the category that is already selected only plays the sound and rebuilds
            // nothing.
            if(currentIndex != index) {
                SetSelectedMainCategory(index);
            }

            // SE再生.
            CntlAudio.GetInstance().PlaySeBasicOn();
        }
    }

    // 並び変えボタンが押された.
    private void OnSelectedItemSort(int index)
    {
        int tableIndex = this.mainCategoryGroup.GetSelectedIndex();

        // 現在のソートタイプを取得する.
        EaAvatarBaseUtility.SortTabType sortTabType = this.sortTabList[tableIndex];
        // The sort button index is read relative to the current category's sort type and stored
        // globally; UpdateIconList then rebuilds the list with it.
        AvatarEquipData.SortCategory = EaAvatarBaseUtility.GetSortCategory(sortTabType, index);
        // 一覧を更新.
        if(this.equipGroupList != null) {
            this.equipGroupList.UpdateIconList();
        }

        // SE再生.
        CntlAudio.GetInstance().PlaySeBasicOn();
    }

    // 拡大率が変わった.
    protected override void OnChangedZoomValue(float value)
    {
        base.OnChangedZoomValue(value);
    }
    
    // 装備した.
    public override void OnEquipAvatarParts(AvatarInfo.PartsInfo partsInfo, EaAvatarPartsIconBase.WarningType warningType)
    {
        AvatarEquipPreview preview = AvatarEquipPreview.GetInstance();
        // Only None and NotSameEquipment are handled; any other warning type does nothing.
        switch(warningType) {
        case EaAvatarPartsIconBase.WarningType.None:
        case EaAvatarPartsIconBase.WarningType.NotSameEquipment:
            // The part is already worn, so nothing changes and no history is added.
            if(preview.HasSameParts(partsInfo)) {
                break; // 装備中.
            }
            // オーバー装備可能なアクセサリが装備されているか.
            if(preview.IsOverEquipAccessories(partsInfo)) {
                // messageWindow is created in CreateMenu, so that must have run before any equip
                // request.
                this.messageWindow.Open(Localize.GetWord(EaAvatarEquipUtility.WORD_KEY_ERROR_ACCESSORIES_MAX), EaAvatarMessageWindow.WindowType.OK);
            }
            else {
                // オーバー取り替えは問題ない.
                this.UpdatePreviewParts(partsInfo);
            }

            break;
        }
    }
    
    // UNDO.
    public void OnUndoAvatar()
    {
        AvatarEquipHistory history = AvatarEquipHistory.GetInstance();
        // The sprite refresh and the sound happen only when the history is not empty and the
        // preview reports that the undo succeeded.
        if(history.Count > 0) {
            // 元に戻す.
            if(AvatarEquipPreview.GetInstance().UndoAvatar()) {
                this.UpdateUndoSprite();

                // SE再生.
                CntlAudio.GetInstance().PlaySeBasicOn();
            }
        }
    }

    // 中縁アクセサリ警告ボタンが押された.
    private void OnSameEquipmentWarningWindow(int index)
    {
        // Index 0 applies the stored parts; any other index just closes the window.
        switch(index) {
        case 0: // YESの場合は、すべてのアクセサリを取り外す.
            this.UpdatePreviewParts(this.equipPartsInfo);
            break;
        case 1: // キャンセル.
            break;
        }

        this.messageWindow.Close();
        // Cleared so a later confirmation cannot reapply stale parts.
        this.equipPartsInfo = null;
    }

    // データが来たか.
    private void OnLoadIcon()
    {
        AvatarEquipPreview preview = AvatarEquipPreview.GetInstance();
        if (preview != null) {
            // Several loads may start at once, so the loading window opens only if it is not
            // already open.
            if (preview.IsOpenedLoadingEquip() == false) {
                preview.OpenLoadingEquip(null, null);
            }
        }
    }

    private void OnEndIcon()
    {
        AvatarEquipPreview preview = AvatarEquipPreview.GetInstance();
        if (preview != null) {
            preview.CloseLoadingEquip();
        }
    }
}
