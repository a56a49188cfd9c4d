/*
 * Category tab button that plays an on animation when a click selects it from an unselected state,
 * and an off animation when SetSelected turns a selected tab off, fitting its sprite size on every
 * SetSelected.
 */
using UnityEngine;

// 装備種類選択ボタン.
public class EaAvatarEquipMainCategoryTabButton :
EaTabButton
{
    private const string ANIME_NAME_ON = "avatar_equip_category_on";
    private const string ANIME_NAME_OFF = "avatar_equip_category_off";

    // 選択.
    public override void OnClickTab()
    {
        // The state is read before the base call because the base call may change it; this way a
        // click on an already selected tab does not replay the animation.
        var isSelected = IsSelected();

        base.OnClickTab();

        if (isSelected == false)
            animation.Play(ANIME_NAME_ON);
    }
    
    public override void SetSelected( bool b )
    {
        var isSelected = IsSelected();

        base.SetSelected(b);
        this.FitSpriteSize();

        if(isSelected == true && b == false)
            animation.Play(ANIME_NAME_OFF);
    }
}
