/*
 * Shows the equipment of the deck picked in a row of deck buttons. SetInfo stores the equipment
 * data and selects the first deck, and each button click selects the deck whose number is in the
 * button's name. Selecting a deck highlights one button, copies its label to the current-deck
 * label, fills the weapon, ability and total panels from that deck's entry, and records the index
 * that picks the destination when the equipment button is clicked.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ナティブホームのユーザ装備表示用
/// </summary>
public class NativeHomeEquipmentSubMenuOld : MonoBehaviour {

	private const string SELECTED_BUTTON_NAME = "pc_minibut1";
	private const string OFF_BUTTON_NAME= "pc_minibut2";

	/// <summary>
	/// Paired by index with deckLabelList; only the label at the selected index is read.
	/// </summary>
	public List<UISprite> deckButtonList = new List<UISprite>();
	public List<UILabel> deckLabelList = new List<UILabel>();
	private int selectedIndex = 0;
	/// <summary>
	/// Destination paths indexed by selectedIndex: deck 0 uses the first and deck 1 the second.
	/// </summary>
	private static List<string> urlList = new List<string>(){"/equipment-weapon/index", "/equipment-weapon-match-deck"};
	
	public UILabel currentDeckLabel;

	public UILabel titleLabel;

	/// <summary>メイン武器の属性アイコン</summary>
	public UISprite wepElement;
	/// <summary>メイン武器のアイコン</summary>
	public EaCardIcon wepIcon;
	/// <summary>メイン武器の名前</summary>
	public UILabel wepName;
	/// <summary>メイン武器の種類</summary>
	public UISprite wepType;
	/// <summary>メイン武器の攻撃力</summary>
	public UILabel wepAtk;
	/// <summary>メイン武器の防御力</summary>
	public UILabel wepDef;
	/// <summary>メイン特殊能力の属性アイコン</summary>
	public UISprite abiElement;
	/// <summary>メイン特殊能力のアイコン</summary>
	public EaCardIcon abiIcon;
	/// <summary>メイン特殊能力の名前</summary>
	public UILabel abiName;
	/// <summary>メイン特殊能力の攻撃力</summary>
	public UILabel abiAtk;
	/// <summary>メイン特殊能力の防御力</summary>
	public UILabel abiDef;
	/// <summary>トータルの攻撃力</summary>
	public UILabel totalAtk;
	/// <summary>トータルの防御力</summary>
	public UILabel totalDef;




	private NativeHomeUserEquipmentInfo equipmentInfo;


	public void SetActive(bool _active)
	{
		gameObject.SetActive(_active);

		if(_active == true)
		{
			// The title is localized each time the menu is shown, and left alone when it is
			// hidden.
			titleLabel.text = Torteza.Localize.GetWord("native_home_user_equipment", null);
		}
	}

	public void SetInfo(NativeHomeMainInfo homeInfo){
		equipmentInfo = homeInfo.userEquipmentInfo;
		// Each new info resets the selection to deck 0.
		SetSelectedDeck();
	}
	
	public void OnClickToEquipment(){

		NativeHomeMainUI.GetInstance().OnClickToEquipmentWithUrl(urlList[selectedIndex]);
	}
	
	
	public void OnSelectedDeck(GameObject btnObj){
		// Button object names carry the deck number, so a button named Deck1 selects index 1; a
		// name that leaves no number once Deck is removed is ignored.
		var numStr = btnObj.name.Replace("Deck", string.Empty);
		int index;
		if(int.TryParse(numStr, out index) == true){
			SetSelectedDeck(index);
		}
	}
	
	private void SetSelectedDeck(int index = 0){
		string num = string.Empty;
		for(int i = 0 ; i < deckButtonList.Count ; i++){
			// If index matches no button, every button is shown as off and the current-deck label
			// is emptied.
			if(i == index){
				deckButtonList[i].spriteName = SELECTED_BUTTON_NAME;
				num = deckLabelList[i].text;
			}else{
				deckButtonList[i].spriteName = OFF_BUTTON_NAME;
			}
		}
		currentDeckLabel.text = num;
		
		SetDeckInfoAt(index);
			
		selectedIndex = index;
	}

	

	private void SetDeckInfoAt(int index){
		// An index past the deck data leaves the panels showing the previous deck, while the
		// buttons and selectedIndex still change.
		if(index >= equipmentInfo.deckList.Count){
			return;
		}

		var info = equipmentInfo.deckList[index];
		// Sprite names are built from a prefix and the raw value, so attribute 3 selects the
		// sprite elm_3.
		wepElement.spriteName = "elm_" + info.mainWeaponAttribute;
		string wepBonusParam = string.Empty;
		// A bonus of 0 or less shows no bonus text on the icon.
		if(info.mainWeaponBonusParam > 0){
			wepBonusParam = info.mainWeaponBonusParam.ToString();
		}
		wepIcon.Load(info.mainWeaponIconPattern, info.mainWeaponIconFileName, wepBonusParam, -1);
		wepName.text = info.mainWeaponName;
		wepType.spriteName = "wtype2_" + info.mainWeaponType;
		wepAtk.text = info.mainWeaponAtk.ToString();
		wepDef.text = info.mainWeaponDef.ToString();
		
		abiElement.spriteName = "elm_" + info.mainAbilityAttribute;
		string abiBonusParam = string.Empty;
		if(info.mainAbilityBonusParam > 0){
			abiBonusParam = info.mainAbilityBonusParam.ToString();
		}
		abiIcon.Load(info.mainAbilityIconPattern, info.mainAbilityIconFileName, abiBonusParam, -1);
		abiName.text = info.mainAbilityName;
		abiAtk.text = info.mainAbilityAtk.ToString();
		abiDef.text = info.mainAbilityDef.ToString();
		totalAtk.text = info.totalAtk.ToString();
		totalDef.text = info.totalDef.ToString();
	}


}
