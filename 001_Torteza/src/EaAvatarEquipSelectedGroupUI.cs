/*
 * Shows the name of the coordinate being edited and marks whether the edit group is also the group
 * in use, and opens the coordinate group window. If there are unsaved changes, opening first asks
 * to save: saving opens the window 0.5 s after the save ends, while going back opens it once the
 * revert ends. Update polls for the window closing, writes the chosen edit and use groups into
 * AvatarEquipData, and reloads the preview to match.
 */
using UnityEngine;
using Torteza;

public class EaAvatarEquipSelectedGroupUI : EaBaseMonoBehaviour
{
    public UISprite currentGroupSprite;
    public UILabel labelSelected;

    // 編集グループを開くか.
    private EaAvatarEquipSetGroupWindow setGroupWindow;

    // ウィンドウを開いた直前の装備グループの番号.
    private int startEditGroup = 0;
    /// <summary>
    /// Snapshots taken in OpenWindow, compared after the window closes to decide what to reload.
    /// </summary>
    private int startUseGroup = 0;
    // 開いているか.
    private bool isOpened = false;

	// Use this for initialization
	void Start ()
    {
        this.UpdateSelectedLabel();
	}
	
	// Update is called once per frame
	void Update ()
    {
	    // グループ編集ウィンドウが開いているのであれば.
        if(this.setGroupWindow != null && this.isOpened && this.setGroupWindow.IsOpened() == false) {
            // データを更新する.
            int useGroup = this.setGroupWindow.GetUseGroupNumber();
            int editGroup = this.setGroupWindow.GetEditGroupNumber();
            bool changeUseGroup = (this.startUseGroup != useGroup ? true : false);
            bool changeEditGroup = (this.startEditGroup != editGroup ? true : false);
            AvatarEquipData.EditGroup = editGroup;
            // Written before the preview calls so the reload reads the new group numbers.
            AvatarEquipData.UseGroup = useGroup;

            // 使用系のグループを変更するか.
            if (changeUseGroup) {
                // A change of use group takes priority and also passes whether the edit group
                // changed. Example: start use 1, edit 1, end use 2, edit 1 gives
                // ChangeUseSetGroup(2, false).
                AvatarEquipPreview.GetInstance().ChangeUseSetGroup(useGroup, changeEditGroup);
            }
            else if(changeEditGroup) {
                // Only the edit group changed, so the avatar is reloaded for editing.
                AvatarEquipPreview.GetInstance().ReloadAvatar(true);
            }

            // ボタン描画の更新.
            this.UpdateSelectedLabel();

            this.isOpened = false;
        }
	}

    // グループウィンドウを開く.
    private void OpenWindow()
    {
        // グループ編集ウィンドウを開く.
        if (this.setGroupWindow != null) {
            // 編集グループウィンドウを開く前のグループ保持.
            this.startEditGroup = AvatarEquipData.EditGroup;
            this.startUseGroup = AvatarEquipData.UseGroup;
            this.setGroupWindow.Open(this.startEditGroup, AvatarEquipData.UseGroup);
            this.isOpened = true;
        }
    }

    // グループ編集を開く.
    public void OnOpen()
    {
        // SE再生.
        CntlAudio.GetInstance().PlaySeBasicOn();

        // セーブしていないデータがあるかどうか.
        if (AvatarEquipData.IsNeedSaveAvatar()) {
            // The reply comes back through OnSelectedSaveWindow, which opens the group window once
            // the save or revert finishes.
            EaAvatarMessageWindow.GetInstance().Open(Localize.GetWord(EaAvatarEquipUtility.WORD_KEY_CONFIRM_SAVE), EaAvatarMessageWindow.WindowType.SaveConfirm, this.OnSelectedSaveWindow);
        }
        else {
            this.OpenWindow();
        }
    }

    // グループのウィンドウを生成する.
    public void CreateGroupWindow(Transform tf)
    {
        // グループウィンドウ.
        GameObject prefab = PrefabTools.Instantiate("avatar/equip/AvatarEquipSetGroupWindow", tf, true);
        this.setGroupWindow = prefab.GetComponent<EaAvatarEquipSetGroupWindow>();
    }

    // 選択中の文字.
    public void UpdateSelectedLabel()
    {
        // 選択中のコーディネート名を変更する.
        if (this.labelSelected != null) {
            this.labelSelected.text = AvatarEquipData.GetEditAvatarName();
        }
        // グループの選択更新.
        if(this.currentGroupSprite != null) {
            // The marker shows only when the group being edited is the same as the group in use.
            if(AvatarEquipData.EditGroup == AvatarEquipData.UseGroup) {
                this.currentGroupSprite.gameObject.SetActive(true);
            }
            else {
                this.currentGroupSprite.gameObject.SetActive(false);
            }
        }
    }

    // セーブ確認ウィンドウ選択.
    private void OnSelectedSaveWindow(int index)
    {
        AvatarEquipPreview preview = AvatarEquipPreview.GetInstance();
        switch (index) {
        // 0 saves; any other index reverts to the committed group, so the window never opens over
        // unsaved edits.
        case 0:
            // 保存.
            preview.SaveAvatarInfo(this.OnEndSaveAvatar);
            break;
        default:
            // バック.
            preview.BackToCommitGroup(this.OnEndBackToAvatar);
            break;
        }

        // Closes right after the save or revert is started; it does not wait for it to finish.
        EaAvatarMessageWindow.GetInstance().Close();
    }

    // 保存終了.
    private void OnEndSaveAvatar()
    {
        // Opens the window 0.5 s after the save ends rather than at once.
        this.ExecutreDelayAction(this.OpenWindow, 0.5f);
    }

    // 元に戻す.
    private void OnEndBackToAvatar()
    {
        this.OpenWindow();
    }
}
