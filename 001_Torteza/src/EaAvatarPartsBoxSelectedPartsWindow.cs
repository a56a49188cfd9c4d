/*
 * Singleton window for the list of selected parts: Awake initializes it, Start hides it and
 * registers the instance, and OnDestroy clears it, so GetInstance returns null before Start has
 * run.
 */
using UnityEngine;
using Torteza;

// パーツボックスの選択したパーツ一覧ウィンドウのクラス
public class EaAvatarPartsBoxSelectedPartsWindow : EaAvatarMessageWindow
{
    // シングルトン。
    private static EaAvatarPartsBoxSelectedPartsWindow instance = null;
    // インスタンスを取得
    public static EaAvatarPartsBoxSelectedPartsWindow GetInstance() {
        return EaAvatarPartsBoxSelectedPartsWindow.instance;
    }

    void Awake()
    {
        this.Initialize();
    }

    void Start()
    {
        this.gameObject.SetActive(false);
        EaAvatarPartsBoxSelectedPartsWindow.instance = this;
    }

    void OnDestroy()
    {
        EaAvatarPartsBoxSelectedPartsWindow.instance = null;
    }
}
