/*
 * Shows the name and count of the currently selected repository and offers a popup menu for
 * choosing another one. Start registers OnCloseMenu on the menu, hides the window and publishes
 * the singleton. Opening the window refreshes the labels from AvatarPartsBoxData. The menu is
 * rebuilt from the repository list each time it opens, and closing it writes the chosen index back
 * to the shared selection.
 */
using UnityEngine;
using Torteza;

public class EaAvatarPartsBoxSelectedRepositoryWindow : EaAvatarMessageWindow
{
    public UILabel selectedNameLabel;
    public UILabel selectedCountLabel;
    public EaAvatarPartsBoxPopMenu popMenu; //倉庫選択メニュー

    // シングルトン。
    private static EaAvatarPartsBoxSelectedRepositoryWindow instance = null;
    // インスタンスを取得
    public static EaAvatarPartsBoxSelectedRepositoryWindow GetInstance()
    {
        return EaAvatarPartsBoxSelectedRepositoryWindow.instance;
    }

    void Awake()
    {
        this.Initialize();
    }

    void Start()
    {
        if (popMenu != null)
        {
            // Without a menu, no close callback is registered and OnSelectedMenuButton does
            // nothing.
            popMenu.SetCallbackedClose(this.OnCloseMenu);
        }
        this.gameObject.SetActive(false);
        EaAvatarPartsBoxSelectedRepositoryWindow.instance = this;
    }

    void OnDestroy()
    {
        EaAvatarPartsBoxSelectedRepositoryWindow.instance = null;
    }

    // 最新の情報へ更新
    public void UpdateInfo()
    {
        // Labels change only when the menu and both labels exist and the stored index resolves to
        // repository info.
        if(this.popMenu != null && 
            this.selectedNameLabel != null && 
            this.selectedCountLabel != null) {
            int selectedMenu = AvatarPartsBoxData.SelectedRepository;
            var selectedRepoInfo = AvatarPartsBoxData.GetRepositoryInfoAt(selectedMenu);
            if (selectedRepoInfo != null)
            {
                this.selectedNameLabel.text = selectedRepoInfo.GetNameLabelText();
                this.selectedCountLabel.text = selectedRepoInfo.GetCountLabelText();
            }
        }
    }

    // メニューを開く
    private void OpenMenu()
    {
        if (this.popMenu != null)
        {
            this.popMenu.StartCustomMenuItem();

            int repositoryCount = AvatarPartsBoxData.GetRepositoryCount();
            // Repositories are numbered from 1 through the count; an index with no info adds no
            // menu item.
            for (int index = 1; index <= repositoryCount; index++)
            {
                var repositoryInfo = AvatarPartsBoxData.GetRepositoryInfoAt(index);
                if (repositoryInfo != null) {
                    string nameLabelString = repositoryInfo.GetNameLabelText();
                    string countLabelString = repositoryInfo.GetCountLabelText();
                    this.popMenu.AddMenuItem(nameLabelString, countLabelString);
                }
            }

            this.popMenu.FixCustomMenuItem();

            // The menu opens with the stored repository as its current item.
            this.popMenu.Open(AvatarPartsBoxData.SelectedRepository);
        }
    }
    // メニューを閉じる
    private void CloseMenu()
    {
        if (this.popMenu != null)
        {
            this.popMenu.Close();
        }
    }

    public override void OnOpenWindow()
    {
        base.OnOpenWindow();

        this.UpdateInfo();
    }

    // 倉庫選択のメニューボタンを押したときのイベント
    public void OnSelectedMenuButton()
    {
        if (this.popMenu != null)
        {
            CntlAudio.GetInstance().PlaySeBasicOn();
            if (this.popMenu.IsOpened())
            {
                this.CloseMenu();
            }
            else
            {
                this.OpenMenu();
            }
        }
    }

    // 倉庫選択メニューが閉じた際のイベント
    public void OnCloseMenu(int selectedIndex)
    {
        // The labels follow the index passed to the callback, while the stored selection is read
        // from the menu's own selected index.
        var selectedRepoInfo = AvatarPartsBoxData.GetRepositoryInfoAt(selectedIndex);
        if (selectedRepoInfo != null && selectedNameLabel != null && selectedCountLabel != null)
        {
            selectedNameLabel.text = selectedRepoInfo.GetNameLabelText();
            selectedCountLabel.text = selectedRepoInfo.GetCountLabelText();
        }
        AvatarPartsBoxData.SelectedRepository = popMenu.GetSelectedItemIndex();
    }
}
