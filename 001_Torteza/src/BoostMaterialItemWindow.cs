/*
 * Lets the player pick material items for the current base item, building on BoostBaseItemWindow.
 * Open reads the shared BoostPlayerItemData singleton to set the filter, item mode and sort list
 * type, and then hands off to base.Open. Selecting a list item toggles it in the singleton's
 * selected materials and refreshes the base item UI. The chosen sort index is saved separately for
 * build-up and for other view modes, and the window refreshes every frame.
 */
using System;
using UnityEngine;

public class BoostMaterialItemWindow : BoostBaseItemWindow
{
    public BoostBaseItemUI baseItemUI;

    private EaMaterialItemInfo currentInfo;

    /// <summary>
    ///  素材アイテムウィンドウの破棄
    /// </summary>
    public new void Destroy()
    {
        if (baseItemUI != null)
        {
            baseItemUI.Clear();
        }
        base.Destroy();
    }

    /// <summary>
    ///  素材アイテムウィンドウを開く
    /// </summary>
    /// <param name="_callbackClose">閉じた時処理</param>
    /// <param name="isResetScroll">スクロールリセット有無</param>
    /// <param name="_sortIndex">ソートインデックス</param>
    public override void Open(Action _callbackClose = null, bool isResetScroll = false, int _sortIndex = -1)
    {
        BoostPlayerItemData data = BoostPlayerItemData.GetInstance();

        // A weapon base item lists only weapons; every other item type falls back to the Ability
        // filter.
        if (data.baseItemInfo.itemType == EaMaterialItemInfo.ITEM_TYPE_WEAPON) //武器
        {
            currentFilter = EaBoostUtility.Filter.Weapon;
        }
        else
        {
            currentFilter = EaBoostUtility.Filter.Ability;
        }

        itemMode = BoostMaterialListItem.ItemMode.Material;
        isInBaseItem = false;

        // Build-up uses the default sort list, and any other view mode sorts for evolution
        // materials.
        switch (data.GetViewMode())
        {
            case BoostMainUI.ViewMode.BuildUp:
                sortListType = EaBoostUtility.SortListType.Default;
                break;
            default:
                sortListType = EaBoostUtility.SortListType.EvolutionMaterial;
                break;
        }

        if (baseItemUI != null)
        {
            baseItemUI.UpdateInfo(true, false);
        }

        // The filter, mode and sort settings are all assigned before delegating to base.Open.
        base.Open(_callbackClose, isResetScroll, _sortIndex);
    }

    /// <summary>
    ///  素材アイテムウィンドウを閉じる
    /// </summary>
    private void Close()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    ///  素材アイテムウィンドウが閉じた時の処理
    /// </summary>
    public void OnClose()
    {
        this.Close();

        if (callbackClose != null)
        {
            callbackClose();
            // Clearing the callback after it runs means a second OnClose without a new Open
            // invokes nothing.
            callbackClose = null;
        }

    }

    /// <summary>
    ///  素材アイテムが選択された際の処理
    /// </summary>
    /// <param name="selectedItem">選択されたアイテム</param>
    protected override void OnSelectedItem(BoostMaterialListItem selectedItem)
    {
        BoostPlayerItemData data = BoostPlayerItemData.GetInstance();
        EaMaterialItemInfo newInfo = selectedItem.info;
        // A selected item is removed on a second tap. A new item is added only while
        // CanAddSelectedMaterialItem allows it, and when that fails nothing changes, but the base
        // item UI still refreshes.
        if (data.IsSelectedMaterialItem(newInfo))
        {
            data.RemoveSelectedMaterialItem(newInfo);
            UpdateItemInfo(false);
        }
        else
        {
            if (data.CanAddSelectedMaterialItem())
            {
                data.AddSelectedMaterialItem(newInfo);
                UpdateItemInfo(false);
            }
        }

        if (baseItemUI != null)
        {
            baseItemUI.UpdateInfo(true, true);
        }
    }

    /// <summary>
    ///  素材ソートインデックスの設定
    /// </summary>
    /// <param name="index">ソートインデックス</param>
    protected override void SetSortIndex(int index)
    {
        sortIndex = index;
        BoostPlayerItemData data = BoostPlayerItemData.GetInstance();
        if (data.GetViewMode() == BoostMainUI.ViewMode.BuildUp)
        {
            // Build-up and evolution each keep their own saved sort index.
            Torteza.GameSetting.BuildupMaterialSortIndex = index;
        }
        else
        {
            Torteza.GameSetting.EvolutionMaterialSortIndex = index;
        }
    }

    /// <summary>
    /// UpdateWindow runs on every frame while the window is active.
    /// </summary>
    private void Update()
    {
        UpdateWindow();
    }
}
