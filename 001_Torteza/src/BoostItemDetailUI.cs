/*
 * Fills a card detail panel from one EaMaterialItemInfo: SetInfo stores the item, and UpdateInfo
 * redraws the assigned widgets from that stored item through SetupSelectedInfo. Each label or
 * sprite is optional and is skipped when unassigned. Zero stats and empty skill names are shown as
 * dashes. The evolution counter follows the view mode kept in the shared BoostPlayerItemData, so
 * it changes with the screen's current mode.
 */
using UnityEngine;

/// <summary>
/// 強化アイテムの詳細を表示
/// </summary>
public class BoostItemDetailUI : MonoBehaviour
{
    //-------------------------------------------------------------
    //--- Public --------------------------------------------------
    //-------------------------------------------------------------

    //--- Fields --------------------------------------------------

    // オブジェクトを親でまとめる
    public GameObject itemRoot;

    // 所持カードのアイコン
    public EaCardIcon icon;

    // ステータス用ラベル
    public UILabel nameLabel;
    public UILabel atkLabel;
    public UILabel defLabel;
    public UISprite expBarBaseSprite;
    public UISprite expBarAddSprite;
    public UILabel expNumberLabel;
    public UILabel skillLabel;
    public UISprite raritySprite;
    public UISprite wizardSprite;
    public UILabel equipStatusLabel;
    public UILabel evolutionCountLabel;

    //-------------------------------------------------------------
    //--- Protected -----------------------------------------------
    //-------------------------------------------------------------

    //--- Fields --------------------------------------------------

    // 表示中のアイテム情報
    protected EaMaterialItemInfo currentInfo;

    //-------------------------------------------------------------
    //--- Public ======================================================================
    //-------------------------------------------------------------

    /// <summary>
    /// 所持カードの詳細情報を破棄.
    /// </summary>
    public void Clear()
    {
        // カードのアイコンを破棄
        if( icon != null )
        {
            // Only the icon is released here; labels and sprites keep their last values until the
            // next SetInfo.
            icon.Destroy();
        }
    }

    //-------------------------------------------------------------

    /// <summary>
    /// カード情報をセットする.
    /// </summary>
    public void SetInfo(EaMaterialItemInfo info)
    {
        // UpdateInfo reads this stored item rather than taking an argument, so SetInfo has to run
        // before any UpdateInfo call.
        currentInfo = info;

        UpdateInfo(true);
    }

    //-------------------------------------------------------------

    /// <summary>
    /// 表示情報の更新.
    /// </summary>
    public virtual void UpdateInfo(bool isUpdateIcon = true, bool isChangeViewMode = false)
    {
        // Passing false for isUpdateIcon redraws the text and bars but leaves the loaded icon as
        // it is.
        SetupSelectedInfo(currentInfo, isUpdateIcon);
    }

    //-------------------------------------------------------------
    //--- Private =====================================================================
    //-------------------------------------------------------------

    //-------------------------------------------------------------
    /// <summary>
    /// 選択しているアイテムのセットアップ.
    /// </summary>
    private void SetupSelectedInfo(EaMaterialItemInfo info, bool isUpdateIcon)
    {
        // オブジェクトの表示/非表示
        itemRoot.gameObject.SetActive( true );

        // アイコンのセットアップ
        if( icon != null && isUpdateIcon && info.iconPattern >= 0 )
        {
            // A negative iconPattern skips loading, so the icon from the previous item stays in
            // place.
            icon.Load(info.iconPattern, info.fileName, info.GetBonusName(), -1);
        }

        // 名前ラベル
        if( nameLabel != null )
        {
            nameLabel.text = info.itemName;
        }

        // 攻撃力
        if( atkLabel != null )
        {
            // Zero and negative values both show the dash placeholder instead of a number.
            if( info.atkCurrent > 0 )
            {
                atkLabel.text = info.atkCurrent.ToString();
            }
            else
            {
                atkLabel.text = "-----------";
            }
        }

        // 防御力
        if( defLabel != null )
        {
            if( info.defCurrent > 0 )
            {
                defLabel.text = info.defCurrent.ToString();
            }
            else
            {
                defLabel.text = "-----------";
            }
        }

        // Expバー
        if( expBarBaseSprite != null )
        {
            if( info.expCurrent > 0 )
            {
                // The cast makes this a float ratio: expCurrent 30 with expMax 120 fills a quarter
                // of the bar, 0.25.
                expBarBaseSprite.fillAmount = (float)info.expCurrent / info.expMax;
            }
            else
            {
                expBarBaseSprite.fillAmount = 0;
            }
        }

        // Expバー(加算部分)
        if( expBarAddSprite != null )
        {
            // The additive part of the bar is reset to empty on every redraw.
            expBarAddSprite.fillAmount = 0;
        }

        // Expの数値
        if( expNumberLabel != null )
        {
            // Shown as current over max, for example 30/120.
            expNumberLabel.text = info.expCurrent.ToString() + "/" + info.expMax.ToString();
        }

        // 特殊効果
        if( skillLabel != null )
        {
            if( string.IsNullOrEmpty( info.skillName) )
            {
                skillLabel.text = "-----------";
            }
            else
            {
                // A skill named Guard at level 2 shows as Guard Lv 2.
                skillLabel.text = info.skillName + " Lv " + info.skillLevel;
            }
        }

        // レアリティ
        if( raritySprite != null )
        {
            // The sprite name is built from the rarity value, for example rarity_3 for rarity 3.
            // The widget is then resized to that atlas sprite's own width and height, so sprites
            // of different sizes are not stretched.
            raritySprite.spriteName = "rarity_" + info.rarity;
            raritySprite.SetDimensions( raritySprite.GetAtlasSprite().width, raritySprite.GetAtlasSprite().height);
        }

        // 属性
        if( wizardSprite != null )
        {
            // A zero or negative value hides the attribute icon rather than leaving the previous
            // one visible.
            if( info.wizard > 0 )
            {
                wizardSprite.gameObject.SetActive( true );
                wizardSprite.spriteName = "icon_wis_" + info.wizard;
            }
            else
            {
                wizardSprite.gameObject.SetActive( false );
            }
        }

        // 装備ステータス
        if( equipStatusLabel != null )
        {
            //= 装備ステータスのフラグ
            //= bit 1 : 攻撃力
            //= bit 2 : 防御力
            //= bit 3 : スキル
            equipStatusLabel.text = string.Empty;
            if( info.equipmentStatus == 0 )
            {
                equipStatusLabel.text = "----------------";
            }
            else
            {
                // Bits 0 to 2 are tested in turn and map to the localize keys
                // boost_equipment_type1 to boost_equipment_type3. For equipmentStatus 5, which has
                // bits 0 and 2 set, the text becomes word 1, then a slash, then word 3.
                for( int i=1; i<4; i++ )
                {
                    int flag = info.equipmentStatus & (0x0001 << (i-1));
                    if( flag > 0 )
                    {
                        // The slash is written before every set flag except the one at the first
                        // bit position.
                        if( i > 1 )
                        {
                            equipStatusLabel.text += "/";
                        }

                        equipStatusLabel.text += Torteza.Localize.GetWord("boost_equipment_type" + i);
                    }
                }
            }
        }

        // 進化回数
        if( evolutionCountLabel != null )
        {
            // The mode is read from the shared BoostPlayerItemData, which
            // BoostMainUI.ChangeViewMode sets; in any other mode the label is blanked.
            if( BoostPlayerItemData.GetInstance().GetViewMode() == BoostMainUI.ViewMode.Evolution )
            {
                // The denominator is fixed at 4, so an item evolved three times shows the
                // localized name followed by 3/4.
                evolutionCountLabel.text = Torteza.Localize.GetWord("boost_evolution_name") + " " + info.evolutionCount + "/4";
            }
            else
            {
                evolutionCountLabel.text = string.Empty;
            }
        }
    }
}
