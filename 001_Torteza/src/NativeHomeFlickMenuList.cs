/*
 * Lays out the flick menu items on every update. Starting at currentPositionY, each item is placed
 * at a running Y that then grows by the item's scaled height. The first item whose Y falls within
 * half an item height of zero becomes the selection at full scale. The other items are shrunk and
 * pushed along X according to their Y. When the selection changes, the old and new items are moved
 * to new X targets, OnChangeMenu is called, and a sound can play.
 */
using UnityEngine;

/// <summary>
/// Nativeホーム Flickメニューリスト
/// </summary>
public class NativeHomeFlickMenuList : BaseHomeFlickMenu
{
    /// <summary>
    /// 選択状態のポジションX
    /// </summary>
    public float selectedPosX = 0;
    /// <summary>
    /// Topのインデックス
    /// </summary>
    public float topIndexPosX = 20f;
    /// <summary>
    /// アイテムの幅
    /// </summary>
    public float itemWidthLength = 50f;
    /// <summary>
    /// ムーブのX
    /// </summary>
    public float moveScaleX = 0.2f;

    /// <summary>
    /// 毎フレーム更新時　現在位置のY通知
    /// </summary>
    protected override void UpdateItemTransform (bool isPlaySound = true)
    {
        float debugX;
        // An example with item height 100, an unselected scale of 0.8 and start Y -230: items sit
        // at -230, -150 and -70, which are all unselected and each step 80. The fourth item lands
        // at 10, inside [-50, 50), so it is selected.
        float posY = currentPositionY;
        // Holds the selection from before this pass so a change can be detected and animated
        // afterwards.
        int tmpIndex = menuIndex;
        // If no item's Y falls in the window, no item gets full scale and menuIndex keeps its old
        // value.
        int selectedIndex = -1;
        float selectedPosX = 0f;

        for (int i = 0; i < itemList.Count; ++i) {
            // 変更されたアイテムのインデックスを検知
            if (selectedIndex < 0) {
                // The window is half-open, so a Y of exactly half the height falls to the next
                // item.
                if (posY >= -baseItemHeight / 2 && posY < baseItemHeight / 2) {
                    selectedIndex = i;
                    // メニューの情報も変更しておく
                    menuIndex = selectedIndex;
                }
            }
            BaseHomeFlickMenuItem item = itemList [i];
            // transform.positionは貫通する場合あり
            // ローカルで移動させる
            Vector3 localPosition = item.transform.localPosition;
            float itemScale = 1.0f;
            float offsetSrcPosY = baseItemHeight;
            
            if (i == selectedIndex) {      
                // 選択アイテム
                localPosition.y = posY;
                item.transform.localPosition = localPosition;
                itemScale = 1.0f;
                posY += offsetSrcPosY;                
                item.SetSelected (true);
            }else {
                // 上下アイテム
                itemScale = notSelectedScale;
                float itemScaleX = GetItemScaleByPositionY(posY);
                // The X offset is width × (1 − scale), so a smaller scale pushes the item further
                // out. For example, a width of 200 and a scale of 0.9 give 20.
                debugX = baseItemWidth - baseItemWidth * itemScaleX;

                // The item that was selected before sits 15 closer than its normal offset, and
                // that offset is kept as its move target.
                if( i == tmpIndex ) {
                    selectedPosX = debugX;
                    localPosition.x = (debugX - 15);
                    localPosition.y = posY;
                    
                }else if (item.IsMoving()) {
                    localPosition.y = posY;
                }else {
                    localPosition.x = debugX;
                    localPosition.y = posY;
                }
                posY += offsetSrcPosY * itemScale;
                
                item.SetSelected (false);

                item.transform.localPosition = localPosition;
            }
            // Scales X and Y equally and leaves Z at 1.
            item.transform.localScale = new Vector3(itemScale, itemScale, 1.0f);
        }

        // パネル更新
        if (menuPanel != null) {
            menuPanel.SetPanelViewRate ((float)menuIndex);
        }
        
        // move Selected Item
        if (tmpIndex != menuIndex) {
            // The old item moves out to its computed offset and the new one moves to X 0. The two
            // calls use different durations.
            itemList[tmpIndex].MoveLocalTo( selectedPosX , 0.15f);
            itemList[menuIndex].MoveLocalTo( 0f , 0.25f);


            // The sound is skipped when isPlaySound is false. The change callback still runs.
            OnChangeMenu(tmpIndex, menuIndex);
            if (isPlaySound) {
                CntlAudio.GetInstance().PlaySeBasicOn();
            }
        }
    }    
}
