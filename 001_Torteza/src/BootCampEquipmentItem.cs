/*
 * Fills one equipment row, meaning its card icon, name, type sprite and attack and defence labels,
 * from one equipment info; Destroy releases the icon.
 */
using UnityEngine;

/// <summary>
/// ブートキャンプ・装備インフォ一個分.
/// </summary>
public class BootCampEquipmentItem : MonoBehaviour
{
// インスペクタ参照
	/// <summary>装備カード.</summary>
	public EaCardIcon icon;
	/// <summary>装備名.</summary>
	public UILabel nameLabel;
	/// <summary>タイプ.</summary>
	public UISprite typeSprite;
	/// <summary>攻撃力.</summary>
	public UILabel atkLabel;
	/// <summary>防御力.</summary>
	public UILabel defLabel;
	
///////////////////////////////////////////////////////
// メソッド

	/// <summary>
	/// インフォを設定する.
	/// </summary>
	public void SetItemInfo( EaEquipmentItemInfo _info )
	{
		// カード設定.
		if( icon != null ){
			string bonusParam = string.Empty;
			
			// A bonus is passed to the icon only when it is above zero; otherwise an empty string
			// goes in its place.
			if( _info.bonusParam > 0 ){
				bonusParam = _info.bonusParam.ToString();
			}
			
			icon.Load( _info.iconPattern, _info.iconFileName, bonusParam, -1 );
		}
		
		// 名前
		nameLabel.text = _info.name;
		
		// タイプ
		if( typeSprite != null ){
			// The sprite name is built from the item type, so a matching "wtype_" sprite must
			// exist in the atlas.
			typeSprite.spriteName = "wtype_" + _info.itemType;
		}
		
		// パラメータ
		atkLabel.text = _info.atk.ToString();
		defLabel.text = _info.def.ToString();
	}
	
	/// <summary>
	/// 後始末.
	/// </summary>
	public void Destroy()
	{
		if( icon != null ){
			icon.Destroy();
			// Clearing the reference makes a second Destroy call do nothing.
			icon = null;
		}
	}
}
