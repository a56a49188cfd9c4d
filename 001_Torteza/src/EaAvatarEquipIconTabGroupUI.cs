/*
 * Manages one tab group per main equipment category, showing only the selected group and keeping a
 * current-equipment label and a scrolling icon list in step with the chosen tab. Start creates the
 * label and list from prefabs when they are not assigned, and hands the list the drop collider and
 * the load callbacks stored by SetCallbackLoadIcon, so that setter must run before Start to take
 * effect. A group's position in groups is also its MainTabCategory value, both for building tab
 * info and for numbering groups. The sub-weapon tab is disabled while the weapon category is open
 * and a two-handed weapon is equipped.
 */
using UnityEngine;

// 装備メニュータブグループ.
public class EaAvatarEquipIconTabGroupUI : MonoBehaviour
{
    /// <summary>
    /// Position in this array is cast to MainTabCategory, so the order must match that enum.
    /// </summary>
    public EaTabButtonGroup[] groups;
    public EaTabButton subWeaponTabButton;
    public EaAvatarEquipIconCurrentUI currentUI;
    public BoxCollider dropTargetCollider;

    private const string PREFAB_AVATAR_EQUIP_ICON_SCROLL_UI = "avatar/equip/AvatarEquipIconGroup";
    private const string PREFAB_AVATAR_EQUIP_ICON_CURRENT_UI = "avatar/equip/AvatarEquipIconCurrentUI";
    private EaAvatarEquipIconScrollUI iconScrollUI;     // カテゴリー毎の装備できる装飾品の一覧.
    /// <summary>
    /// Starts at 0 and is read by GetCurrentTabInfo to index groups, so it must stay within the
    /// array.
    /// </summary>
    private int selectedGroupIndex;                     // 選択中のカテゴリーID.
    // コールバック.
    private System.Action callbackOnLoadIcon;
    /// <summary>
    /// Both callbacks are copied into the scroll list only inside Start; setting them afterwards
    /// does not reach a list already created.
    /// </summary>
    private System.Action callbackOnEndIcon;

    // ロード中コールバック設定.
    public void SetCallbackLoadIcon(System.Action callbackOnLoad, System.Action callbackOnEnd)
    {
        callbackOnLoadIcon = callbackOnLoad;
        callbackOnEndIcon = callbackOnEnd;
    }

    /// <summary>
    /// Only the group at selected is activated; an index outside the array hides every group but is
    /// still stored.
    /// </summary>
    public void SetSelectedAtIndex(int selected)
    {
        if(this.groups != null) {
            this.selectedGroupIndex = selected;
            for(int i = 0; i < this.groups.Length; i++) {
                if(i == selected) {
                    this.groups[i].gameObject.SetActive(true);

                    // 情報の更新.
                    EaAvatarBaseUtility.TabInfo tabInfo = this.GetTabInfo(i, this.groups[i].GetSelectedIndex());
                    if (this.currentUI != null) {
                        this.currentUI.SetEquipTabInfo(tabInfo);
                    }
                    if (this.iconScrollUI != null) {
                        this.iconScrollUI.SetSelectedTab(tabInfo);
                    }
                } else {
                    this.groups[i].gameObject.SetActive(false);
                }
            }
            // Runs after the loop because it reads the newly stored selectedGroupIndex.
            this.UpdateTabButtonState();
        }
    }

    public int GetSelectedIndex()
    {
        return this.selectedGroupIndex;
    }

    // Use this for initialization
    void Start()
    {
        // 装備可能な装飾品一覧.
        if (this.iconScrollUI == null) {
            // Parented to this object's parent, so the list sits beside the tab groups rather than
            // under them.
            GameObject prefab = PrefabTools.Instantiate(PREFAB_AVATAR_EQUIP_ICON_SCROLL_UI, this.transform.parent, true);
            this.iconScrollUI = prefab.GetComponent<EaAvatarEquipIconScrollUI>();
            this.iconScrollUI.dropTargetColider = this.dropTargetCollider;
            this.iconScrollUI.callbackOnLoad = this.callbackOnLoadIcon;
            this.iconScrollUI.callbackOnEnd = this.callbackOnEndIcon;
        }

        // 現在の装飾品名.
        if (this.currentUI == null) {
            GameObject prefab = PrefabTools.Instantiate(PREFAB_AVATAR_EQUIP_ICON_CURRENT_UI, this.transform.parent, true);
            this.currentUI = prefab.GetComponent<EaAvatarEquipIconCurrentUI>();
        }

        // コールバック設定.
        int groupNumber = 0;
        // Numbers groups 0, 1, 2… in array order, so OnTabSelected can map a group back to its
        // category; the third group gets 2.
        foreach (EaTabButtonGroup group in this.groups) {
            group.SetGroupNumber(groupNumber);
            group.SetCallbackSelected(this.OnTabSelected);
            ++groupNumber;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// The label uses the group and index passed in, but the list refresh goes through
    /// GetCurrentTabInfo, which reads selectedGroupIndex and that group's GetSelectedIndex instead.
    /// The sound plays only when currentUI exists.
    /// </summary>
    private void OnTabSelected(EaTabButtonGroup group, int index)
    {
        if (this.currentUI != null) {
            EaAvatarBaseUtility.TabInfo tabInfo = this.GetTabInfo(group.GetGroupNumber(), index);
            this.currentUI.SetEquipTabInfo(tabInfo);

            // SE再生.
            CntlAudio.GetInstance().PlaySeBasicOn();
        }
        this.UpdateIconList();
    }

    // タブ情報を取得する.
    private EaAvatarBaseUtility.TabInfo GetTabInfo(int groupNumber, int tabIndex)
    {
        // メイン装備のタブ取得.
        EaAvatarBaseUtility.MainTabCategory mainTab = (EaAvatarBaseUtility.MainTabCategory)(groupNumber);
        // Example: group 1 with tab 2 becomes GetTabInfo((MainTabCategory)1, 2).
        return EaAvatarBaseUtility.GetTabInfo(mainTab, tabIndex);
    }

    // 現在のタブ情報を取得する.
    private EaAvatarBaseUtility.TabInfo GetCurrentTabInfo()
    {
        EaAvatarBaseUtility.MainTabCategory mainTab = (EaAvatarBaseUtility.MainTabCategory)(this.selectedGroupIndex);
        return EaAvatarBaseUtility.GetTabInfo(mainTab, this.groups[this.selectedGroupIndex].GetSelectedIndex());
    }

    // サブ装備ボタンの押下状態を更新する.
    private void UpdateTabButtonState()
    {
        // 現在の編集中のアバター情報を取得.
        AvatarInfo avatarInfo = AvatarEquipData.GetEditAvatarInfo();

        // 武器タブを開いており、
        if(this.selectedGroupIndex == (int)EaAvatarBaseUtility.MainTabCategory.Weapon) {
            // 武器が両頭タイプの場合、サブ武器の選択であるカテゴリーを非活性化する.
            if(avatarInfo.IsEquipmentTwoHandedWeapon()) {
                // A two-handed weapon fills both hands, so the sub-weapon tab cannot be chosen.
                this.subWeaponTabButton.SetEnabled(false);
            }
            else {
                this.subWeaponTabButton.SetEnabled(true);
            }
        } else {
            // Outside the weapon category the sub-weapon tab is always re-enabled.
            this.subWeaponTabButton.SetEnabled(true);
        }
    }

    // アイコン一覧を更新する.
    public void UpdateIconList()
    {
        // 一覧を更新.
        EaAvatarBaseUtility.TabInfo tabInfo = this.GetCurrentTabInfo();
        if (this.iconScrollUI != null) {
            this.iconScrollUI.SetSelectedTab(tabInfo);
        }
    }

    // 装備情報を更新する.
    public void UpdateIconInfo()
    {
        // Refreshes the sub-weapon tab first, because the equipment that was just changed may
        // switch a two-handed weapon on or off.
        this.UpdateTabButtonState();

        // 現在装備中の名前を更新.
        if (this.currentUI != null) {
            this.currentUI.SetEquipTabInfo(this.GetCurrentTabInfo());
        }

        // アイコンを更新する.
        if (this.iconScrollUI != null) {
            this.iconScrollUI.UpdateInfo();
        }
    }
}
