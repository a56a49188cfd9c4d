/*
 * Turns a JSON payload into two lists: deck entries, each with a deck's totals plus optional
 * weapon and ability details, and per-type entries that record which deck id is selected for each
 * equipment type. Parse appends to both lists and never clears them, so calling it twice on one
 * instance keeps the earlier entries. The type accessors use the type value directly as a position
 * in typeList, while GetDeckInfoAt filters deckList by type and counts only the matches.
 */
using System.Collections.Generic;

public class NativeHomeUserEquipmentInfo {
	// 装備タイプ
	public const int TYPE_NORMAL = 0;
	public const int TYPE_DAILY_MATCH = 1;

	public class DeckInfo {
		// 装備タイプ
		public int	type;

		// デッキ番号
		public int	deckId;

		// デッキのurl
		public string deckPageUrl;

		// 装備武器名
		public string mainWeaponName;
		// 装備武器の種別
		public int mainWeaponType;
		// 装備武器の攻撃UP
		public int mainWeaponAtk;
		// 装備武器の防御UP
		public int mainWeaponDef;
		// 装備武器のアイコン種別
		public int mainWeaponIconPattern;
		// 装備武器のアイコンファイル名
		public string mainWeaponIconFileName;
		// 装備武器追加ボーナスパラメータ
		public int mainWeaponBonusParam;
		// 装備武器追加ボーナス属性(攻撃力増加している属性)
		public int mainWeaponAttribute;
		// 装備アビリティ名
		public string mainAbilityName;
		// 装備アビリティの攻撃UP
		public int mainAbilityAtk;
		// 装備アビリティの防御UP
		public int mainAbilityDef;
		// 装備アビリティのアイコン種別
		public int mainAbilityIconPattern;
		// 装備アビリティのアイコンファイル名
		public string mainAbilityIconFileName;
		// 装備アビリティ追加ボーナスパラメータ
		public int mainAbilityBonusParam;
		// 装備アビリティ追加ボーナス属性(攻撃力増加している属性)
		public int mainAbilityAttribute;
		// 合計攻撃力上昇
		public int totalAtk;
		// 合計防御力上昇
		public int totalDef;
		
		public DeckInfo(JSONObject jObj) {
			var jDec = new JSONObjectWrapper(jObj);
			// Missing fields fall back to the normal type and deck 1, the same defaults TypeInfo
			// uses.
			type = jDec.GetInt("type", TYPE_NORMAL);
			deckId = jDec.GetInt("deckId", 1);
			deckPageUrl = jDec.GetUrlEncodeString("deckPageUrl", null);
			totalAtk = jDec.GetInt("totalAtk", 0);
			totalDef = jDec.GetInt("totalDef", 0);
			
			// The weapon and ability blocks are optional. When one is absent, its fields keep the
			// C# defaults: 0 for numbers and null for names and icon file names.
			if(jDec.ContainsKey("weaponInfo")) {
				var jWeaponInfo = jDec.GetJsonWrapper("weaponInfo");
				var weaponId = jWeaponInfo.GetUlong("weaponId", 0);
				// Only the numeric weaponId is in the payload; the display name comes from a
				// lookup in the shared name table.
				mainWeaponName = WeaponNameTable.GetInstance().GetName(weaponId);
				mainWeaponType = jWeaponInfo.GetInt("type", 0);
				mainWeaponAtk = jWeaponInfo.GetInt("atk", 0);
				mainWeaponDef = jWeaponInfo.GetInt("def", 0);
				mainWeaponIconPattern = jWeaponInfo.GetInt("iconPattern", 0);
				mainWeaponIconFileName = jWeaponInfo.GetString("iconFileName");
				mainWeaponBonusParam = jWeaponInfo.GetInt("bonusParam", 0);
				mainWeaponAttribute = jWeaponInfo.GetInt("attribute", 0);
			}
			if(jDec.ContainsKey("abilityInfo")) {
				var jAbilityInfo = jDec.GetJsonWrapper("abilityInfo");
				var abilityId = jAbilityInfo.GetUlong("abilityId", 0);
				mainAbilityName = AbilityNameTable.GetInstance().GetName(abilityId);
				mainAbilityAtk = jAbilityInfo.GetInt("atk", 0);
				mainAbilityDef = jAbilityInfo.GetInt("def", 0);
				mainAbilityIconPattern = jAbilityInfo.GetInt("iconPattern", 0);
				mainAbilityIconFileName = jAbilityInfo.GetString("iconFileName");
				mainAbilityBonusParam = jAbilityInfo.GetInt("bonusParam", 0);
				mainAbilityAttribute = jAbilityInfo.GetInt("attribute", 0);
			}
		}
	}
	
	public class TypeInfo {
		public int	type;
		public int	deckId;
		
		public TypeInfo(int _type, int _deckId) {
			type = _type;
			deckId = _deckId;
		}
		
		public TypeInfo(JSONObject jObj) {
			var jDec = new JSONObjectWrapper(jObj);
			type = jDec.GetInt("type", 0);
			deckId = jDec.GetInt("deckId", 1);
		}
	}

	public List<DeckInfo>	deckList = new List<DeckInfo>();
	public List<TypeInfo> typeList = new List<TypeInfo>();

	// 装備デッキを使用中
	public bool IsUsedDeck() {
		if(typeList.Count > 0) return true;
		return false;
	}

	//指定タイプの装備デッキIDを保存
	public void SetEquipmentDeckIdOfType(int type, int deckId) {
		// type is a list position here, not matched against TypeInfo.type, so a value outside
		// typeList throws ArgumentOutOfRangeException.
		typeList[type].deckId = deckId;
	}
	
	//指定タイプの装備デッキIDを渡す
	public int GetEquipmentDeckIdOfType(int type) {
		return typeList[type].deckId;
	}
	
	//デッキの情報を渡す
	public DeckInfo GetDeckInfoAt(int type, int index) {
		// index counts only decks of the requested type. With deck types [0, 1, 0],
		// GetDeckInfoAt(0, 1) skips the type-1 deck and returns the third entry. It returns null
		// when there are too few matches.
		int idx = 0;
		foreach(var deck in deckList) {
			if(deck.type == type) {
				if(index == idx) {
					return deck;
				} else {
					idx++;
				}
			}
		}
		return null;
	}
	
	// JSON
	public void Parse(JSONObject jObj) {
		var jRoot = new JSONObjectWrapper(jObj);
		var jDeck = jRoot.GetJsonWrapper("deckList");
		if(jDeck != null) {
			// Each key under deckList becomes one DeckInfo, in the order GetKeys returns the keys.
			var keys = jDeck.GetKeys();
			foreach(string key in keys) {
				var element = jDeck.GetJsonObject(key);
				var deckInfo = new DeckInfo(element);
				deckList.Add(deckInfo);
			}
		}
		
		var jType = jRoot.GetJsonWrapper("typeInfo");
		if(jType != null) {
			var keys = jType.GetKeys();
			foreach(string key in keys) {
				var element = jType.GetJsonObject(key);
				var typeInfo = new TypeInfo(element);
				typeList.Add(typeInfo);
			}
		}
	}
}
