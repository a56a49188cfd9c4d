/*
 * Debug parts window for hair that adds a color bar. On Open it sets the bar from the preview
 * avatar's first material color at the first attach position, or to white if there is none. Every
 * frame after the avatar has loaded, it applies the bar's color to the avatar's hair.
 */
using UnityEngine;

public class EaAvatarDebugHairWindow : EaAvatarDebugPartsWindow
{
    public EaAvatarColorBar colorBar;                        // カラーバー

    /// <summary>
    /// 開始時アクション
    /// </summary>
    void Start()
    {
        StartWindow();
    }

    /// <summary>
    /// ウィンドウを開きます。
    /// </summary>
    /// <param name="_category">Category.</param>
    /// <param name="_positions">Positions.</param>
    /// <param name="avatarInfo">Avatar info.</param>
    /// <param name="isUseDefaultTitle">Title text at window.</param>
    public override void Open (
        AvatarInfo.PartsCategory _category,
        AvatarInfo.AttachPosition[] _positions,
        AvatarInfo avatarInfo,
        bool isUseDefaultTitle = true)
	{
        // The base Open always gets false for isUseDefaultTitle, whatever the caller passed.
        base.Open(_category, _positions, avatarInfo, false);

        // カラーバーに初期値をセットする
        if (colorBar != null)
        {
            // Only the first position and the first returned color are used, so _positions must be
            // non-empty. A null color array makes the bar start white.
            Color[] colors = avatarObj.GetMaterialColors(_positions[0]);

            if (colors != null)
            {
                colorBar.SetColor(colors[0]);
            }
            else
            {
                colorBar.SetColor(Color.white);
            }
        }

        isOpened = true;
    }

    /// <summary>
    /// カラーを取得する
    /// </summary>
    /// <returns>設定されているカラー</returns>
    public Color GetColor()
    {
        // There is no null check here, so colorBar must be assigned before this is called; Update
        // calls it every frame once loading is done.
        return colorBar.GetColor();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    void Update()
    {
        if (avatarObj != null && avatarObj.IsLoadDone())
        {
            // This runs every frame, so hair color follows the bar live without any submit step.
            avatarObj.SetHairColor(GetColor());
        }
    }
}
